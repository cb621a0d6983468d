using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Com.Dalvedex.Common;
using Com.Dalvedex.Windows.Common;

namespace Com.Dalvedex.Service
{
    /// <summary>
    /// 食方AI识别插件：本机设置 IsUseShiFangAi=1 时登录后启动插件程序（路径取本机设置 ShiFangAiPath），
    /// 识别结果由插件通过 SFAiHandler.AddDishes 写入账单；退出登录时关闭
    /// </summary>
    public class ShiFangHandler
    {
        private const int SW_HIDE = 0;
        private const int SW_SHOWNORMAL = 1;

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        public static readonly ShiFangHandler Instance = new ShiFangHandler();

        private Process process;

        private ShiFangHandler()
        {
        }

        private static string FileName
        {
            get { return Settings.GetLocalSetting<string>("ShiFangAiPath", ""); }
        }

        /// <summary>
        /// 插件进程（未启动或已退出时为 null）
        /// </summary>
        private Process GetProcess()
        {
            if (process != null && !process.HasExited)
            {
                return process;
            }
            process = null;
            if (!string.IsNullOrWhiteSpace(FileName))
            {
                Process[] list = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(FileName));
                if (list.Length > 0)
                {
                    process = list[0];
                }
            }
            return process;
        }

        /// <summary>
        /// 启动插件（已运行时不重复启动）
        /// </summary>
        public void Start()
        {
            if (GetProcess() != null)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(FileName))
            {
                Log.WriteLog("ShiFangHandler Start():未设置食方AI插件路径ShiFangAiPath");
                return;
            }
            process = WindowsCommon.StartProcess(FileName);
        }

        /// <summary>
        /// 关闭插件
        /// </summary>
        public void Stop()
        {
            Process p = GetProcess();
            if (p == null)
            {
                return;
            }
            try
            {
                p.Kill();
            }
            catch (Exception ex)
            {
                Log.WriteLog("ShiFangHandler Stop():" + ex.Message);
            }
            process = null;
        }

        /// <summary>
        /// 显示/隐藏插件窗口（结账后显示，以便识别下一单）
        /// </summary>
        public void SetPluginVisible(bool visible)
        {
            Process p = GetProcess();
            if (p == null)
            {
                return;
            }
            try
            {
                p.Refresh();
                ShowWindow(p.MainWindowHandle, visible ? SW_SHOWNORMAL : SW_HIDE);
                if (visible)
                {
                    WindowsCommon.SetForegroundWindow(p.MainWindowHandle);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("ShiFangHandler SetPluginVisible():" + ex.Message);
            }
        }
    }
}
