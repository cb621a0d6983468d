using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace UpgradeTool
{
    /// <summary>
    /// 日志：写到程序目录 Log 文件夹（每天一个文件）
    /// </summary>
    public static class Log
    {
        private static readonly object lockObj = new object();

        /// <summary>
        /// 写日志
        /// </summary>
        public static void WriteLog(string content)
        {
            try
            {
                lock (lockObj)
                {
                    string folder = Application.StartupPath + @"\Log";
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(folder + @"\" + DateTime.Now.ToString("yyyy-MM-dd") + ".log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [UpgradeTool] " + content + Environment.NewLine, Encoding.UTF8);
                }
            }
            catch
            {
                //写日志失败不影响升级
            }
        }
    }
}
