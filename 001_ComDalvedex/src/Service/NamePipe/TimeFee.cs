/*
 * Drives the separate timing program TimeFeeTool over its named pipe and relays its status changes
 * to the rest of the app. Each instance method first checks whether a TimeFeeTool process exists,
 * launches it in some cases, then sends one lowercase command such as "order", "begintimer",
 * "getfee", "getdetail", "show" or "exit" with the order and user IDs as arguments. Status updates
 * come the other way, through the pipe server, which calls OnStatusChanged; that invokes the
 * handlers added by SetStatusChangedEvent until ClearAllEvent removes them.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Windows.Common;
using System;
using System.Collections.Generic;

namespace Com.Dalvedex.Service.NamePipe
{
    public class TimeFee : NamePipeClient
    {
        /// <summary>
        /// Static, so the handlers are shared by every TimeFee instance and by the server's static
        /// calls.
        /// </summary>
        static event StatusChangedHandler statusChangedEvent;
        public TimeFee()
        {
            this.PipeName = "TimeFeeTool";
            this.ProcessName = "TimeFeeTool";
            this.FileName = "TimeFeeTool.exe";
            this.AppName = "计时费";
        }
        public static void SetStatusChangedEvent(StatusChangedHandler handler)
        {
            // Adding the same handler twice makes it run twice per status change.
            statusChangedEvent += handler;
        }
        public static void OnStatusChanged(E_TIME_FEE_STATUS status, string orderID, string zhuoTaiID)
        {
            if (!object.Equals(null, statusChangedEvent))
            {
                // Handlers run synchronously on the caller's thread, which for pipe messages is a
                // thread-pool thread.
                statusChangedEvent(status, orderID, zhuoTaiID);
            }
        }
        public static void ClearAllEvent()
        {
            if (object.Equals(null, statusChangedEvent))
            {
                return;
            }
            // Takes a snapshot of the invocation list so each handler can be removed while
            // looping; afterwards the event is null.
            var arrDelegate = statusChangedEvent.GetInvocationList();
            foreach (var delegateObj in arrDelegate)
            {
                statusChangedEvent -= delegateObj as StatusChangedHandler;
            }
        }
        /// <summary>
        /// Opens an order in the timing program: a fresh launch receives the IDs as command-line
        /// arguments, order ID first, while a running program gets an "order" command instead.
        /// </summary>
        public void StartAndOrder(string userID, string orderID)
        {
            var process = System.Diagnostics.Process.GetProcessesByName(ProcessName);
            // Processes are matched by name alone, so any process called TimeFeeTool counts as the
            // running tool.
            if (process == null || process.Length == 0)
            {
                try
                {
                    StartProcess(orderID + " " + userID);
                }
                catch (Exception e)
                {
                    Log.WriteLog("启动" + AppName + "模块失败:\r\n" + e.ToString());
                    DesktopInterop.ShowMessage("启动" + AppName + "模块失败！\r\n缺少必要的文件。\r\n" + e.Message);
                }
            }
            else
            {
                try
                {
                    var result = this.CallRemote<Dictionary<string, object>>
                        ("order", orderID, userID);
                    // A failed reply is logged, and its message is shown only when it is not
                    // blank.
                    if (!result.CompleteSuccess)
                    {
                        Log.WriteLog("打开计时模块失败:\r\n" + result.Message);
                        if (!string.IsNullOrWhiteSpace(result.Message))
                        {
                            DesktopInterop.ShowMessage(result.Message);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLog("打开计时模块失败:\r\n" + e.ToString());
                    DesktopInterop.ShowMessage("打开计时模块失败！\r\n" + e.Message);
                }
            }
        }
        public HandleResult<T> BeginTimer<T>(string userID, string orderID)
        {
            var result = new HandleResult<T>();
            var process = System.Diagnostics.Process.GetProcessesByName(ProcessName);
            if (process == null || process.Length == 0)
            {
                try
                {
                    // The command is sent right after launch; the pipe connect's 5-second wait is
                    // what gives the new process time to open its pipe.
                    StartProcess(orderID + " " + userID);
                    return this.CallRemote<T>("begintimer", orderID, userID);
                }
                catch (Exception e)
                {
                    Log.WriteLog("启动" + AppName + "模块失败:\r\n" + e.ToString());
                    DesktopInterop.ShowMessage("启动" + AppName + "模块失败！\r\n缺少必要的文件。\r\n" + e.Message);
                    // On launch failure the caller gets a new result carrying only this message,
                    // after the error has been logged and shown.
                    result.Message = "未启动" + AppName + "模块！";
                }
            }
            else
            {
                try
                {
                    result = this.CallRemote<T>("begintimer", orderID, userID);
                    if (!result.CompleteSuccess)
                    {
                        Log.WriteLog("启动计时失败BeginTimer:\r\n" + result.Message);
                        if (!string.IsNullOrWhiteSpace(result.Message))
                        {
                            DesktopInterop.ShowMessage(result.Message);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLog("启动计时失败:\r\n" + e.ToString());
                    DesktopInterop.ShowMessage("启动计时失败！\r\n" + e.Message);
                    result.Message = "启动计时失败," + e.Message;
                }
            }
            return result;
        }
        public HandleResult<T> GetFee<T>(string userID, string orderID)
        {
            var result = new HandleResult<T>();
            var process = System.Diagnostics.Process.GetProcessesByName(ProcessName);
            if (process == null || process.Length == 0)
            {
                try
                {
                    // Unlike BeginTimer, the launch passes no arguments, so the IDs reach the
                    // program only through the "getfee" command.
                    StartProcess("");
                    return this.CallRemote<T>("getfee", orderID, userID);
                }
                catch (Exception e)
                {
                    Log.WriteLog("启动" + AppName + "模块失败:\r\n" + e.ToString());
                    DesktopInterop.ShowMessage("未启动" + AppName + "模块！");
                    result.Message = "未启动" + AppName + "模块！";
                    return result;
                }
            }
            else
            {
                try
                {
                    return this.CallRemote<T>("getfee", orderID, userID);
                }
                catch (Exception e)
                {
                    Log.WriteLog("获取桌台计时费报错:\r\n" + e.ToString());
                    result.Message = "获取桌台计时费报错，错误信息:" + e.Message;
                    return result;
                }
            }
        }
        /// <summary>
        /// Same flow as GetFee with the "getdetail" command, but a launch failure is only logged,
        /// with no message shown.
        /// </summary>
        public HandleResult<T> GetStatus<T>(string userID, string orderID)
        {
            var result = new HandleResult<T>();
            var process = System.Diagnostics.Process.GetProcessesByName(ProcessName);
            if (process == null || process.Length == 0)
            {
                try
                {
                    StartProcess("");
                    return this.CallRemote<T>("getdetail", orderID, userID);
                }
                catch (Exception e)
                {
                    Log.WriteLog("启动" + AppName + "模块失败:\r\n" + e.ToString());
                    result.Message = "未启动" + AppName + "模块！";
                    return result;
                }
            }
            else
            {
                try
                {
                    return this.CallRemote<T>("getdetail", orderID, userID);
                }
                catch (Exception e)
                {
                    Log.WriteLog("获取桌台计时费状态报错:\r\n" + e.ToString());
                    result.Message = "获取桌台计时费状态报错，错误信息:" + e.Message;
                    return result;
                }
            }
        }
        /// <summary>
        /// Never launches the program: when it is not running the caller gets a result with just a
        /// message set.
        /// </summary>
        public HandleResult<T> ShowForm<T>(string userID, string orderID)
        {
            var result = new HandleResult<T>();
            var process = System.Diagnostics.Process.GetProcessesByName(ProcessName);
            if (process == null || process.Length == 0)
            {
                result.Message = "未启动" + AppName + "模块！";
                return result;
            }

            try
            {
                return this.CallRemote<T>("show", orderID, userID);
            }
            catch (Exception e)
            {
                Log.WriteLog("显示桌台计时费界面报错:\r\n" + e.ToString());
                result.Message = "显示桌台计时费界面报错，错误信息:" + e.Message;
                return result;
            }
        }
        /// <summary>
        /// Sends "exit" only when the program is running; failures are logged and not shown.
        /// </summary>
        public override void Exit()
        {
            string userID = UserManager.CurrentUserID;
            var process = System.Diagnostics.Process.GetProcessesByName(ProcessName);
            if (process == null || process.Length == 0)
            {
                return;
            }
            try
            {
                this.CallRemote<Dictionary<string, object>>("exit");
            }
            catch (Exception e)
            {
                Log.WriteLog("退出计时费界面报错:\r\n" + e.ToString());
            }
        }
    }
}
