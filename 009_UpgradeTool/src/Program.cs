using System;
using System.IO;
using System.Windows.Forms;

namespace UpgradeTool
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点：参数为主程序的进程名，服务器上有比 version.ini 新的版本时显示升级窗口
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                string processName = args.Length > 0 ? args[0] : "";

                //本地版本号（升级成功后由本程序写入 version.ini）
                string localVersion = "1.0.0";
                if (File.Exists(Application.StartupPath + @"\version.ini"))
                {
                    localVersion = File.ReadAllText(Application.StartupPath + @"\version.ini").Trim();
                }

                //服务器版本：客户端版本号;客户端升级文件;升级工具版本号;升级工具文件[;是否强制升级]
                string url = Common.DefaultUrl + "/qiantaiweb/clientfile/v8/";
                ResponsedResult rr = Common.GetHttp(url + "clientversion.ashx");
                if (!rr.result)
                {
                    Log.WriteLog("UpgradeTool Main() 获取服务器版本失败:" + rr.errorInfo);
                    return;
                }
                Log.WriteLog("UpgradeTool Main() 本地版本:" + localVersion + " 服务器版本:" + rr.value);

                string[] vl = rr.value.ToString().Split(';');
                if (vl.Length < 2 || new Version(vl[0]).CompareTo(new Version(localVersion)) <= 0)
                {
                    return;
                }
                bool isForceUpdate = vl.Length > 4 && vl[4].Trim() == "1";

                Application.Run(new Form1(processName, vl[1], url + vl[1], vl[0], localVersion, isForceUpdate));
            }
            catch (Exception ex)
            {
                Log.WriteLog("UpgradeTool Main():\r\n" + ex.ToString());
            }
        }
    }
}
