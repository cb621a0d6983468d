using Com.Dalvedex.Data;
using System;
using System.IO;
using System.Text;

namespace Com.Dalvedex.Common
{
    /// <summary>
    /// 日志：文本日志写到程序目录 Log 文件夹（每天一个文件），操作日志写到 SysLocalLog 表
    /// </summary>
    public static class Log
    {
        private static readonly object lockObj = new object();

        /// <summary>
        /// SysLocalLog.Source：2 业务操作日志
        /// </summary>
        private const int OPERATION_LOG_SOURCE = 2;

        /// <summary>
        /// 日志文件夹
        /// </summary>
        public static string LogFolder
        {
            get { return Settings.ApplicationRootPath + "Log" + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// 指定日期的日志文件
        /// </summary>
        public static string GetLogFile(DateTime date)
        {
            return LogFolder + date.ToString("yyyy-MM-dd") + ".log";
        }

        /// <summary>
        /// 写日志
        /// </summary>
        public static void WriteLog(string content)
        {
            WriteLog("", content);
        }

        /// <summary>
        /// 写日志（带标签）
        /// </summary>
        public static void WriteLog(string tag, string content)
        {
            try
            {
                lock (lockObj)
                {
                    Directory.CreateDirectory(LogFolder);
                    string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + (string.IsNullOrEmpty(tag) ? "" : "[" + tag + "] ") + content + Environment.NewLine;
                    File.AppendAllText(GetLogFile(DateTime.Now), line, Encoding.UTF8);
                }
            }
            catch
            {
                //写日志失败不影响业务
            }
        }

        /// <summary>
        /// 写一行日志（带标签）
        /// </summary>
        public static void WriteLine(string tag, string content)
        {
            WriteLog(tag, content);
        }

        /// <summary>
        /// 写操作日志
        /// </summary>
        public static void WriteOperationLog(E_LOG_SOURCE source, string content)
        {
            WriteOperationLog(source, content, "", "");
        }

        /// <summary>
        /// 写操作日志：memo 为空时记来源，addUser 为空时记当前用户
        /// </summary>
        public static void WriteOperationLog(E_LOG_SOURCE source, string content, string memo, string addUser)
        {
            WriteLog("Operation " + source.ToString(), content);
            try
            {
                var log = new SysLocalLog
                {
                    UID = CommonTool.GetGuid(),
                    StoreID = UserManager.CurrentStoreID,
                    Source = OPERATION_LOG_SOURCE,
                    ClientName = CommonTool.GetMachineName(),
                    Content = content ?? "",
                    Memo = string.IsNullOrEmpty(memo) ? source.ToString() : memo,
                    AddTime = DateTime.Now,
                    AddUser = string.IsNullOrEmpty(addUser) ? (UserManager.CurrentUserID ?? "") : addUser
                };
                // 调用方可能正在写事务中（如结算、建班次），另一连接的写入要等它提交，所以放到线程池上写
                System.Threading.Tasks.Task.Run(() => log.Insert());
            }
            catch (Exception ex)
            {
                WriteLog("Log WriteOperationLog():" + ex.ToString());
            }
        }

        /// <summary>
        /// 上传指定日期的日志文件到服务器
        /// </summary>
        public static HandleResult UploadLog(DateTime date)
        {
            var result = new HandleResult();
            try
            {
                string file = GetLogFile(date);
                if (!File.Exists(file))
                {
                    result.SetFail("没有" + date.ToString("yyyy-MM-dd") + "的日志");
                    return result;
                }
                string content;
                lock (lockObj)
                {
                    content = File.ReadAllText(file, Encoding.UTF8);
                }
                string postData = "StoreID=" + UserManager.CurrentStoreID + "&GroupID=" + UserManager.CurrentGroupID +
                    "&ClientID=" + WebTool.UrlEncode(Settings.ClientID) + "&LogDate=" + date.ToString("yyyy-MM-dd") +
                    "&Content=" + WebTool.UrlEncode(content);
                result = WebTool.PostHttpResult<string>(Settings.ServerUrl + "/AjaxHandler.ashx?methodName=UploadClientLog", postData, true, "", "application/x-www-form-urlencoded").ToHandleResult();
            }
            catch (Exception ex)
            {
                result.SetFail(ex.Message);
            }
            return result;
        }
    }
}
