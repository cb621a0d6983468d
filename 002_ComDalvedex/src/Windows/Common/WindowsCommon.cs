using Com.Dalvedex.Business;
using Com.Dalvedex.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Com.Dalvedex.Windows.Common
{
    /// <summary>
    /// 进程、窗口和系统时间操作
    /// </summary>
    public static class WindowsCommon
    {
        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetForegroundWindowNative(IntPtr hWnd);

        /// <summary>
        /// 窗口置前
        /// </summary>
        public static bool SetForegroundWindow(IntPtr hWnd)
        {
            try
            {
                return hWnd != IntPtr.Zero && SetForegroundWindowNative(hWnd);
            }
            catch (Exception ex)
            {
                Log.WriteLog("WindowsCommon SetForegroundWindow():" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 结束指定名称（不含 .exe）的全部进程
        /// </summary>
        public static void KillProcess(string processName)
        {
            if (string.IsNullOrWhiteSpace(processName))
            {
                return;
            }
            foreach (Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(processName)))
            {
                try
                {
                    process.Kill();
                }
                catch (Exception ex)
                {
                    Log.WriteLog("WindowsCommon KillProcess() " + processName + ":" + ex.Message);
                }
            }
        }

        /// <summary>
        /// 启动程序，文件不存在或启动失败时返回 null
        /// </summary>
        public static Process StartProcess(string fileName)
        {
            try
            {
                if (!File.Exists(fileName))
                {
                    Log.WriteLog("WindowsCommon StartProcess() 文件不存在:" + fileName);
                    return null;
                }
                return Process.Start(new ProcessStartInfo(fileName) { WorkingDirectory = Path.GetDirectoryName(fileName) });
            }
            catch (Exception ex)
            {
                Log.WriteLog("WindowsCommon StartProcess() " + fileName + ":" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 在指定目录无窗口启动程序，启动失败时返回 null
        /// </summary>
        public static Process StartProcessNoWindow(string folder, string fileName)
        {
            try
            {
                return Process.Start(new ProcessStartInfo(Path.Combine(folder, fileName))
                {
                    WorkingDirectory = folder,
                    UseShellExecute = false,
                    CreateNoWindow = true
                });
            }
            catch (Exception ex)
            {
                Log.WriteLog("WindowsCommon StartProcessNoWindow() " + fileName + ":" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 按服务器时间校准本机时间（相差超过 2 分钟才校准），取到服务器时间时返回 true
        /// </summary>
        public static bool AjudgeLocalTimeBaseServer(out DateTime serverTime)
        {
            serverTime = DateTime.Now;
            if (!CommonTool.GetServerTime(ref serverTime))
            {
                return false;
            }
            DateTime localTime = serverTime.ToLocalTime();
            if (Math.Abs((localTime - DateTime.Now).TotalMinutes) > 2)
            {
                if (!SystemTimeManage.setSystemTime(localTime))
                {
                    Log.WriteLog("WindowsCommon AjudgeLocalTimeBaseServer() 校准时间失败:" + Marshal.GetLastWin32Error());
                }
            }
            return true;
        }
    }
}
