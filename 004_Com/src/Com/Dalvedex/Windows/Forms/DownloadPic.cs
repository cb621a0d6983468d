/*
 * Once loaded, downloads the default image of every enabled dish in an enabled dish type and saves
 * each one under image\dish in the current directory. The Load handler starts a background thread.
 * That thread queries the rows, fetches each file over HTTP and writes it to disk, and it updates
 * the controls through synchronous Invoke calls, since controls change only on the form thread. A
 * failed image is counted and logged without stopping the loop, and the final message depends on
 * that count. The form closes itself after the no-rows case, after the loop ends, and after any
 * error inside the try.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Service;
using System;
using System.Linq;
using System.Net;
using System.Windows.Forms;

namespace Com.Dalvedex.Windows.Forms
{
    public partial class DownloadPic : Form
    {
        public DownloadPic()
        {
            InitializeComponent();
        }

        private void DownloadPic_Load(object sender, EventArgs e)
        {
            try
            {
                //线程
                System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(ThreadFuntion));
                // A background thread does not keep the process alive if the application exits
                // mid-download.
                thread.IsBackground = true;
                thread.Start();
            }
            catch (Exception ex)
            {
                // Catches only failures to create or start the thread; errors during the download
                // are handled inside ThreadFuntion.
                Log.WriteLog(ex.ToString());
            }
        }

        private void ThreadFuntion()
        {
            //默认最小值为0，最大值为1000（控件只在窗体线程上改）
            Invoke((Action)(() => { progressBar1.Minimum = 0; progressBar1.Maximum = 1000; }));

            try
            {
                string imgPath = System.IO.Directory.GetCurrentDirectory() + "\\image\\dish\\";
                // DISTINCT together with SysMedias.IsDefault = 1 limits the result to the default
                // media rows.
                string sql = "SELECT distinct BaseDish.UID,BaseDish.DishCode,BaseDish.DishName,SysMedias.FilePath as FilePath FROM SysMedias INNER JOIN BaseDish ON SysMedias.ParentID = BaseDish.UID INNER JOIN BaseDishType ON BaseDishType.UID = BaseDish.TypeID where BaseDish.IsEnable=1 AND BaseDishType.IsEnable=1 AND SysMedias.IsDefault = 1";

                var dt = JavaScriptInterop.Instance.executeQueryReturnTable(sql);
                int count = dt.Rows.Count;
                //没有图片的提示
                if (count == 0)
                {
                    MessageBox.Show("当前没有图片可下载");
                    Invoke((Action)base.Close);
                    return;
                }
                int val = 0;
                // Integer step over a fixed range of 1000. With 3 rows, val is 333 and the bar
                // reaches 999 before the final set to 1000. With more than 1000 rows, val is 0 and
                // the bar stays empty until the end.
                val = 1000 / count;


                //设置滚动条当前所处的位置
                Invoke((Action)(() => progressBar1.Value = 0));
                int errorCount = 0;

                //操作的事件
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    //滚动条当前所处的位置增加
                    Invoke((Action)(() =>
                    {
                        // Because Invoke is synchronous, the captured i is still the current
                        // iteration's value. The bar advances before the image is fetched.
                        progressBar1.Value += val;
                        lblmsg.Text = "当前正在下载第" + (i + 1).ToString() + "张,共" + dt.Rows.Count.ToString() + "张";
                    }));
                    string picDownUrl = (Com.Dalvedex.Common.Settings.ServerUrl + '/' + dt.Rows[i]["FilePath"].ToString());
                    WebResponse webresponse = null;
                    try
                    {
                        HttpWebRequest httprequest = (HttpWebRequest)WebRequest.Create(picDownUrl);
                        httprequest.UserAgent = "Mozilla/5.0 (Windows NT 6.2; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/31.0.1650.57 Safari/537.36";
                        httprequest.Headers.Add("Accept-Encoding", "gzip");
                        webresponse = httprequest.GetResponse();
                        System.IO.Stream stream = webresponse.GetResponseStream();
                        // The buffer is sized from ContentLength. The loop stops once that many
                        // bytes are read or Read returns 0.
                        int size = (int)webresponse.ContentLength;
                        int offset = 0;
                        byte[] buffer = new byte[size];
                        while (size > 0)
                        {
                            int readNum = stream.Read(buffer, offset, size);
                            if (readNum == 0)
                            {
                                break;
                            }
                            size -= readNum;
                            offset += readNum;
                        }

                        if (!System.IO.Directory.Exists(imgPath))
                        {
                            System.IO.Directory.CreateDirectory(imgPath);
                        }
                        var fileInfo = new System.IO.FileInfo(dt.Rows[i]["FilePath"].ToString().Split(new char[] { '/' }).Last());
                        // Named by UID by default, or by DishName when the setting is "1";
                        // FileMode.Create below replaces any existing file with the same name.
                        var fileName = dt.Rows[i]["UID"]?.ToString() + ".jpg";
                        if (object.Equals(Settings.GetLocalSetting("IsDownloadDishPicToDishNameFile", "0"), "1"))
                        {
                            fileName = dt.Rows[i]["DishName"]?.ToString() + ".jpg";
                        }
                        System.IO.FileStream fs = new System.IO.FileStream(imgPath + fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                        fs.Write(buffer, 0, buffer.Length);
                        fs.Flush();
                        fs.Close();
                    }
                    catch (Exception exception)
                    {
                        // Counts the failure and moves on to the next row; the finally block still
                        // closes the response.
                        errorCount++;
                        Log.WriteLog("下载单独图片失败：" + picDownUrl + " - " + exception.ToString());
                    }
                    finally
                    {
                        // 每张图片下载后关闭响应，释放到服务器的连接
                        webresponse?.Close();
                    }
                }

                Invoke((Action)(() => progressBar1.Value = 1000));
                // The message depends on whether no images failed, all of them failed, or only
                // some did.
                if (errorCount == 0)
                {
                    MessageBox.Show("下载成功");
                }
                else if (errorCount == dt.Rows.Count)
                {
                    MessageBox.Show("下载失败，请检查图片服务器地址！");
                }
                else
                {
                    MessageBox.Show("下载成功! 其中" + errorCount.ToString() + "张图片下载失败！");
                }
                Invoke((Action)base.Close);
            }
            catch (Exception ex)
            {
                // Covers failures in the query and in the Invoke calls, which are outside the
                // per-image try.
                Log.WriteLog("下载图片失败：" + ex.ToString());
                MessageBox.Show("下载失败");
                Invoke((Action)base.Close);
            }
        }
    }
}
