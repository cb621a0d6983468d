/*
 * Starts the desktop client after a single-instance check. When another copy is found, Main either
 * passes the window title to ShowProcess and quits, or, if the first argument is "restart" and the
 * user agrees, closes the running copy and carries on. Startup then writes this process Id to
 * process.ini, starts the shared HttpServer with JavaScriptInteropWithForm as its remote object,
 * and shows InitSettingForm; cancelling that form stops the server and ends. After that,
 * UpgradeTool.exe is launched and MainForm runs. JudgeStart reads the Id stored by an earlier run
 * before Main overwrites it, so this order matters.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Com.Dalvedex.Service;
using Com.Dalvedex.Common;
using System.Data;
using Com.Dalvedex.Windows.Common;
using Com.Dalvedex.Browser;
using Com.Dalvedex.Windows.Forms;
using System.Drawing;
using System.Web;
using System.Net;
using System.Data.SQLite;
using System.Text;
using System.Text.Json;
using Com.Dalvedex.Windows.Modle;

namespace Com.Dalvedex.Windows.Forms
{
    static partial class Program
    {
        /// <summary>
        /// Sequential layout keeps the fields in their declared order so the struct can be
        /// marshalled to GetWindowPlacement.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public Point ptMinPosition;
            public Point ptMaxPosition;
            public Rectangle rcNormalPosition;
        }
        /// <summary>
        /// Standard Win32 message number for closing a window.
        /// </summary>
        private const int WM_CLOSE = 0x10;
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, string lParam);
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            ApplicationConfiguration.Initialize();
            //方法1：添加system.Text引用.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

            // False means another process of the same name already counts as this program.
            if (!JudgeStart(args))
            {
                string oemName = "好味道";
                // The built-in name is kept unless the OEM ini file exists under the working
                // directory.
                if (File.Exists(Directory.GetCurrentDirectory() + "\\oem\\info.ini"))
                {
                    oemName = IniFileHelper.GetIniFile(E_INI_FILE.OEM).GetIniString("oem", "simplename", "").ToString();
                }
                // Any launch whose first argument is not "restart" defers to the running copy and
                // stops here.
                if (args == null || args.Length == 0 || !"restart".Equals(args[0]))
                {
                    ShowProcess(oemName + "餐饮管理系统");
                    return;
                }
                else
                {
                    // Yes closes the running copy and falls through to a normal start; No leaves
                    // it running and exits.
                    if (MessageBox.Show(oemName + "餐饮管理客户端已在运行,需要重启程序吗？", "退出程序", MessageBoxButtons.YesNo, MessageBoxIcon.Hand) == System.Windows.Forms.DialogResult.Yes)
                    {
                        CloseCurrentRunningProgram(oemName + "餐饮管理系统");
                    }
                    else
                    {
                        return;
                    }
                }
            }
            try
            {
                //写入本进程Id,用于其他应用程序与本应用程序交互使用
                INIOperationClass.INIWriteValue(Application.StartupPath + "\\process.ini", "PList", "Main", "" + Process.GetCurrentProcess().Id);
                //启动本地服务用于H5交互调用
                try
                {
                    HttpServer.Instance.RemoteObj = JavaScriptInteropWithForm.Instance;
                    HttpServer.Instance.Start();
                }
                catch (HttpListenerException e)
                {
                    MessageBox.Show(e.Message);
                    // Exit alone does not leave Main; the return is what ends startup here.
                    Application.Exit();
                    return;
                }

                InitSettingForm settingForm = new InitSettingForm();
                DialogResult result = settingForm.ShowDialog();
                if (result == DialogResult.Cancel)
                {
                    // The server started above is stopped because MainForm never runs on this
                    // path.
                    HttpServer.Instance.Stop();
                    return;
                }

                try
                {
                    string processName = Process.GetCurrentProcess().ProcessName;
                    // The current process name is passed as the argument; a failed launch is only
                    // logged, so startup continues.
                    Process.Start("UpgradeTool.exe", processName);
                }
                catch (Exception e)
                {
                    Log.WriteLog("Main:" + e.ToString());
                }
                // Blocks until MainForm closes.
                Application.Run(new MainForm());
            }
            catch (Exception e)
            {
                // Errors from setup or from the message loop are only logged, after which Main
                // returns.
                Log.WriteLog("Main:" + e.ToString());
            }

        }

        /// <summary>
        /// 判断程序是否已经启动过了
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private static bool JudgeStart(string[] args)
        {
            string processWindowTitle = "";
            int originMainProcessID = -1;
            string orginMainProcessIDStr = "";
            // Only an argument-less launch uses the fixed title and the stored Id; the key falls
            // back to "-1" when absent.
            if (args == null || args.Length == 0)
            {
                processWindowTitle = "好味道餐饮管理系统";
                orginMainProcessIDStr = INIOperationClass.INIGetStringValue(Application.StartupPath + "\\process.ini", "PList", "Main", "-1");
            }

            if (!string.IsNullOrEmpty(orginMainProcessIDStr))
            {
                try
                {
                    // A non-numeric value is ignored and leaves -1, which matches no process Id.
                    originMainProcessID = int.Parse(orginMainProcessIDStr);//主壳进程Id
                }
                catch
                {

                }
            }
            bool flag = true;
            int ProcessCount = 0;

            // Candidates are matched by process name, compared case-insensitively, so only copies
            // of this executable are considered.
            string actionProcessName = Process.GetCurrentProcess().ProcessName;//获取当前进程名称
            //获取所有相同进程名称的进程
            var others = Process.GetProcesses().Where(p => string.Equals(p.ProcessName, actionProcessName, StringComparison.InvariantCultureIgnoreCase)).ToArray();
            if (others.Length > 0)
            {
                foreach (var o in others)
                {
                    // With arguments the title is empty, which every title contains, so every
                    // other same-named process counts; this one is skipped.
                    if (o.Id != Process.GetCurrentProcess().Id && (o.MainWindowTitle.Contains(processWindowTitle) || o.Id == originMainProcessID))
                    {
                        // For example, if process.ini holds 4120 from an earlier run and a
                        // same-named process 4120 is alive, it counts even when its window title
                        // differs.
                        ProcessCount++;
                    }
                }
            }

            // A single matching process is enough to report the program as already started.
            if (ProcessCount > 0)
            {
                flag = false;
            }
            return flag;
        }
    }
}
