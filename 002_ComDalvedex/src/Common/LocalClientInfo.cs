using Com.Dalvedex.Data;
using System;

namespace Com.Dalvedex.Common
{
    /// <summary>
    /// 本机客户端信息：客户端码校验，启动、登录、退出记录（SysLocalLog）
    /// </summary>
    public static class LocalClientInfo
    {
        /// <summary>
        /// SysLocalLog.Source：4 启动程序日志
        /// </summary>
        private const int SOURCE_START = 4;

        /// <summary>
        /// SysLocalLog.Source：5 登录日志
        /// </summary>
        private const int SOURCE_LOGIN = 5;

        /// <summary>
        /// SysLocalLog.Source：6 关闭程序日志
        /// </summary>
        private const int SOURCE_LOGOUT = 6;

        /// <summary>
        /// 客户端码是否已在本机生成：客户端码不为空，且记录的网卡地址与计算机名与本机一致
        /// </summary>
        public static bool HasCreateSerialNum()
        {
            return !string.IsNullOrWhiteSpace(Settings.GetLocalSetting<string>("SerialNum", ""))
                && string.Equals(Settings.GetLocalSetting<string>("MacAddress", ""), CommonTool.GetMacByNetworkInterface(), StringComparison.OrdinalIgnoreCase)
                && string.Equals(Settings.GetLocalSetting<string>("ClientName", ""), CommonTool.GetMachineName(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 记录客户端启动
        /// </summary>
        public static void RecordClientStartInfo()
        {
            Record(SOURCE_START, "客户端启动，版本" + CommonTool.GetLocalVersion() + "，IP " + CommonTool.GetLocalIP() + "，系统 " + CommonTool.GetOSVersion());
        }

        /// <summary>
        /// 记录用户登录
        /// </summary>
        public static void RecordClientLoginInfo()
        {
            Record(SOURCE_LOGIN, "用户【" + UserManager.CurrentUserName + "】登录");
        }

        /// <summary>
        /// 记录用户退出
        /// </summary>
        public static void RecordClientLogoutInfo()
        {
            Record(SOURCE_LOGOUT, "用户【" + UserManager.CurrentUserName + "】退出");
        }

        private static void Record(int source, string content)
        {
            try
            {
                new SysLocalLog
                {
                    UID = CommonTool.GetGuid(),
                    StoreID = UserManager.CurrentStoreID,
                    Source = source,
                    ClientName = CommonTool.GetMachineName(),
                    Content = content,
                    Memo = Settings.GetLocalSetting<string>("SerialNum", ""),
                    AddTime = DateTime.Now,
                    AddUser = UserManager.CurrentUserID ?? ""
                }.Insert();
                Log.WriteLog("LocalClientInfo", content);
            }
            catch (Exception ex)
            {
                Log.WriteLog("LocalClientInfo Record():" + ex.ToString());
            }
        }
    }
}
