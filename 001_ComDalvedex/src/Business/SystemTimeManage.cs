using System;
using System.Runtime.InteropServices;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Business
{
    /// <summary>
    /// 校准本机系统时间
    /// </summary>
    public static class SystemTimeManage
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct SYSTEMTIME
        {
            public ushort wYear;
            public ushort wMonth;
            public ushort wDayOfWeek;
            public ushort wDay;
            public ushort wHour;
            public ushort wMinute;
            public ushort wSecond;
            public ushort wMilliseconds;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetLocalTime(ref SYSTEMTIME time);

        /// <summary>
        /// 设置系统时间（本地时间），需要管理员权限
        /// </summary>
        public static bool setSystemTime(DateTime time)
        {
            SYSTEMTIME st = new SYSTEMTIME
            {
                wYear = (ushort)time.Year,
                wMonth = (ushort)time.Month,
                wDayOfWeek = (ushort)time.DayOfWeek,
                wDay = (ushort)time.Day,
                wHour = (ushort)time.Hour,
                wMinute = (ushort)time.Minute,
                wSecond = (ushort)time.Second,
                wMilliseconds = (ushort)time.Millisecond
            };
            try
            {
                return SetLocalTime(ref st);
            }
            catch (Exception e)
            {
                Log.WriteLog("SystemTimeManage setSystemTime():" + e.Message);
                return false;
            }
        }
    }
}
