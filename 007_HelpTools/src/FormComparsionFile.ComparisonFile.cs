/*
 * Restores local files against a server list: it fetches the standard list by HTTP POST, parses it
 * as a JSON array and passes it to ComparisonFolder, then reads currList as the files to recover.
 * If currList holds more entries than the configured threshold, it downloads one zip from the
 * server; otherwise it downloads each entry on its own. All UI updates go through Invoke, so the
 * method is meant to run off the UI thread.
 */
using Newtonsoft.Json.Linq;

using System;





using System.Windows.Forms;



namespace HelpTools

{
    public partial class FormComparsionFile : Form

    {

        private void ComparisonFile()

        {

            
            // Clearing first keeps entries from an earlier run out of the count below.
            currList.Clear();
            SynchronousData sd = new SynchronousData();

            string url = HelpTools.Manage.Common.getLocalSettings("defaulturl", "http://testv2.example");

            comparsionCnt = Convert.ToInt32(HelpTools.Manage.Common.getLocalSettings("comparsionCnt", "10") );

            cstandard = HttpPost(url);

            if (string.IsNullOrWhiteSpace(cstandard))

            {

                this.Invoke(new MethodInvoker(delegate ()

                {

                    MessageBox.Show(@"未找到服务器标准文件", @"提示", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    labelMessage.Visible = false;

                    return;



                }));

                // The return inside the delegate only leaves the delegate, so this return is what
                // stops the method.
                return;

            }

            JArray listInfo = Newtonsoft.Json.JsonConvert.DeserializeObject(cstandard) as JArray;



            this.Invoke(new MethodInvoker(delegate ()

            {

                progressBar1.Maximum = listInfo.Count;

                progressBar1.Value = 0;

                labelMessage.Text = "正在比对文件。。。";



            }));

            try

            {

                ComparisonFolder(listInfo);
                bool isDownLoad = true;
                // With the default threshold of 10, eleven entries take the zip path and ten take
                // the per-file path.
                if(currList.Count>comparsionCnt)
                {
                    this.Invoke(new MethodInvoker(delegate ()
                    {
                        progressBar1.Maximum = 100;

                        progressBar1.Value = 0;

                        labelMessage.Text = @"缺失文件太多，正在下载服务器标准文件。。。";
                    }));

                        
                    isDownLoad = this.DownLoadZip($@"{url}{standardPath}");
                }
                else
                {
                    
                    Com.Dalvedex.Business.Comparison.DataComparison dc = new Com.Dalvedex.Business.Comparison.DataComparison();
                    this.Invoke(new MethodInvoker(delegate ()

                    {

                        progressBar1.Maximum = currList.Count;

                        progressBar1.Value = 0;

                        labelMessage.Text = @"正在恢复文件。。。";
                    }));
                    // Each entry needs at least one comma, or itemInfo[1] throws and the catch
                    // below reports it. The bar's Maximum equals the entry count, so one step per
                    // entry ends exactly full.
                    foreach (string item in currList)
                    {
                        var itemInfo = item.Split(',');
                        dc.DownLoad(itemInfo[0], itemInfo[1]);
                        this.Invoke(new MethodInvoker(delegate () { progressBar1.Value += 1; }));
                    }
                }

                // The per-file path leaves this true, so only a failed zip download skips the
                // message.
                if(isDownLoad)
                {
                    this.Invoke(new MethodInvoker(delegate ()
                    {
                        MessageBox.Show("恢复成功！", @"提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }));
                }
               

            }

            catch (Exception err)

            {

                this.Invoke(new MethodInvoker(delegate ()

                {

                    MessageBox.Show($"恢复出错：{err.Message}", @"提示", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return;

                }));

            }

        }
    }
}
