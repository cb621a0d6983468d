using Com.Dalvedex.Common;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace HelpTools
{
    public partial class FormComparsionFile : Form
    {
        /// <summary>
        /// 服务器标准文件列表（JSON 数组，每项 FilePath：相对程序目录的路径，MD5：文件的MD5）
        /// </summary>
        string cstandard = "";

        /// <summary>
        /// 单个标准文件在服务器上的目录
        /// </summary>
        const string standardFolder = "/QiantaiWeb/ClientFile/soft/";

        /// <summary>
        /// 向服务器请求标准文件列表，失败返回空字符串
        /// </summary>
        /// <param name="url">服务器地址</param>
        /// <returns></returns>
        private string HttpPost(string url)
        {
            return HttpHelper.PostHttp(url + "/QiantaiWeb/AjaxHandler.ashx?methodName=GetClientStandardFile", "", null, "application/x-www-form-urlencoded");
        }

        /// <summary>
        /// 比对程序目录：缺失或MD5不同的文件记入 currList（"服务器相对路径,本地文件"）
        /// </summary>
        /// <param name="listInfo">标准文件列表</param>
        private void ComparisonFolder(JArray listInfo)
        {
            foreach (JToken item in listInfo)
            {
                string filePath = item["FilePath"].ToString().Replace('\\', '/');
                string localFile = Path.Combine(Application.StartupPath, filePath.Replace('/', Path.DirectorySeparatorChar));
                if (!File.Exists(localFile) || !GetFileMD5(localFile).Equals(item["MD5"].ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    currList.Add(standardFolder + filePath + "," + localFile);
                }
                this.Invoke(new MethodInvoker(delegate ()
                {
                    progressBar1.Value += 1;
                }));
            }
        }

        /// <summary>
        /// 文件的MD5（十六进制）
        /// </summary>
        private static string GetFileMD5(string fileName)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream fs = File.OpenRead(fileName))
            {
                return BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", "");
            }
        }

        /// <summary>
        /// 下载标准文件压缩包并解压到程序目录，进度显示在进度条（0~100）
        /// </summary>
        /// <param name="url">压缩包地址</param>
        /// <returns>是否成功</returns>
        private bool DownLoadZip(string url)
        {
            string zipFile = Path.Combine(Path.GetTempPath(), "soft.zip");
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (FileStream fs = new FileStream(zipFile, FileMode.Create, FileAccess.Write))
                {
                    long total = response.ContentLength;
                    long read = 0;
                    int percent = 0;
                    byte[] buffer = new byte[8192];
                    int count;
                    while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        fs.Write(buffer, 0, count);
                        read += count;
                        if (total > 0 && read * 100 / total != percent)
                        {
                            percent = (int)(read * 100 / total);
                            this.Invoke(new MethodInvoker(delegate ()
                            {
                                progressBar1.Value = percent;
                            }));
                        }
                    }
                }
                this.Invoke(new MethodInvoker(delegate ()
                {
                    labelMessage.Text = @"正在解压服务器标准文件。。。";
                }));
                new FastZip().ExtractZip(zipFile, Application.StartupPath, null);
                File.Delete(zipFile);
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLog("FormComparsionFile DownLoadZip():\r\n" + ex.ToString());
                this.Invoke(new MethodInvoker(delegate ()
                {
                    MessageBox.Show($"下载服务器标准文件出错：{ex.Message}", @"提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }));
                return false;
            }
        }
    }
}
