using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Windows.Forms
{
    static partial class Program
    {
        private const int SW_SHOW = 5;
        private const int SW_RESTORE = 9;
        private const int SW_SHOWMINIMIZED = 2;

        /// <summary>
        /// 显示已经运行的主程序窗口（最小化时还原）
        /// </summary>
        /// <param name="windowTitle">主窗口标题</param>
        private static void ShowProcess(string windowTitle)
        {
            try
            {
                foreach (Process process in GetRunningPrograms(windowTitle))
                {
                    IntPtr hWnd = process.MainWindowHandle;
                    WINDOWPLACEMENT placement = new WINDOWPLACEMENT();
                    placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
                    GetWindowPlacement(hWnd, out placement);
                    ShowWindow(hWnd, placement.showCmd == SW_SHOWMINIMIZED ? SW_RESTORE : SW_SHOW);
                }
            }
            catch (Exception ex)
            {
                // 非Windows系统（Mono）的user32没有这些函数
                Log.WriteLog("ShowProcess:" + ex.Message);
            }
        }

        /// <summary>
        /// 关闭已经运行的主程序，等它退出后本程序再启动本地服务
        /// </summary>
        /// <param name="windowTitle">主窗口标题</param>
        private static void CloseCurrentRunningProgram(string windowTitle)
        {
            try
            {
                foreach (Process process in GetRunningPrograms(windowTitle))
                {
                    SendMessage(process.MainWindowHandle, WM_CLOSE, 0, null);
                    if (!process.WaitForExit(10000))
                    {
                        Log.WriteLog("CloseCurrentRunningProgram: 进程" + process.Id + "未在10秒内退出");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("CloseCurrentRunningProgram:" + ex.Message);
            }
        }

        /// <summary>
        /// 获取其他同名进程中标题含主窗口标题或记录在process.ini中的主程序
        /// </summary>
        private static List<Process> GetRunningPrograms(string windowTitle)
        {
            Process current = Process.GetCurrentProcess();
            string mainID = INIOperationClass.INIGetStringValue(Application.StartupPath + "\\process.ini", "PList", "Main", "-1");
            List<Process> result = new List<Process>();
            foreach (Process process in Process.GetProcessesByName(current.ProcessName))
            {
                if (process.Id != current.Id
                    && (process.MainWindowTitle.Contains(windowTitle) || string.Equals(mainID, process.Id.ToString())))
                {
                    result.Add(process);
                }
            }
            return result;
        }
    }
}
