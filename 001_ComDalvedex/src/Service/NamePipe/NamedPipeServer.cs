/*
 * Runs a named-pipe server called "AlsaTec" that receives JSON messages from helper programs and
 * turns them into actions in the desktop app. Start configures the server through
 * NamedPipeServerFactory with a handler that picks a command from each message and passes it to
 * EvalFunc, whose HandleResult is serialized back as the reply. The static isRunning flag is
 * shared by Start, Pause, Stop and the handler: Pause only clears it, so the pipe stays open but
 * each message gets an error reply, while Stop also shuts the factory down.
 */
using Com.Dalvedex.Common;
using System;
using System.IO.Pipes;
using System.Text.Encodings.Web;
using System.Threading;
using Com.Dalvedex.Windows.Common;
using Com.Dalvedex.Print;

namespace Com.Dalvedex.Service.NamePipe
{
    public class NamedPipeServer
    {
        static bool isRunning = false;
        const string PipeName = "AlsaTec";
        public static void Start()
        {
            // A second Start while the flag is set does nothing, so the server is configured once.
            if (isRunning)
            {
                return;
            }
            isRunning = true;

            NamedPipeServerFactory.Start((NamedPipeServerOption options) =>
            {
                // Up to 10 server instances, with 15-second limits on receiving, handling and
                // sending each message.
                options.MaxServerInstance = 10;
                options.PipeName = PipeName;
                options.ReciveWaitTimeOut = TimeSpan.FromSeconds(15);
                options.InvokeMessageTimeOut = TimeSpan.FromSeconds(15);
                options.SendTimeOut = TimeSpan.FromSeconds(15);
                options.OnMessageRecived = (NamedPipeBaseServer server, string msg) =>
                {
                    // False after Pause or Stop; the reply is then ResultCode 1 with "Name Pipe
                    // Stop" and nothing is logged or run.
                    if (!isRunning)
                    {
                        return JsonTool.Serialize(new HandleResult { ResultCode = 1, Message = "Name Pipe Stop" });
                    }
                    Log.WriteLog("[NamePipe]AlsaTec:" + msg.ToString().Trim());
                    HandleResult result;
                    if (!string.IsNullOrEmpty(msg))
                    {
                        var objResult = JsonTool.Deserialize<OperatorResult>(msg);
                        // A message with an Operator is a command whose payload is in result; any
                        // other non-empty message is read as a timer status update and routed to
                        // the "TimeFee" case with ResultCode 0.
                        if (!object.Equals(null, objResult.Operator))
                        {

                            result = EvalFunc(objResult.Operator, objResult.result);
                        }
                        else
                        {
                            var item = JsonTool.Deserialize<TimeFeeResult>(msg);
                            HandleResult handleResult = new HandleResult();
                            handleResult.Data = item;
                            handleResult.ResultCode = 0;
                            result = EvalFunc("TimeFee", handleResult);
                        }
                    }
                    else
                    {
                        result = new HandleResult() { ResultCode = 1, Message = "缺少参数" };
                    }
                    return JsonTool.Serialize<HandleResult>(result);

                };
            });
        }
        public static void Pause()
        {
            if (!isRunning)
            {
                return;
            }
            isRunning = false;
        }
        public static void Stop()
        {
            NamedPipeServerFactory.Stop();
            isRunning = false;
        }
        class OperatorResult
        {
            public string Operator { get; set; }
            public HandleResult result { get; set; }
        }
        class TimeFeeResult
        {
            public int MsgType { get; set; }
            public string ZhuoTaiUID { get; set; }
            public string OrderID { get; set; }
            public int Status { get; set; }
            public string StatusMsg { get; set; }
            public string PrintText { get; set; }
            public string TimeLineNode { get; set; }
            public int TimeLineType { get; set; }
            public string TimeLineNodeNote { get; set; }
        }
        /// <summary>
        /// Only "ADD" leaves the switch and reaches the camera update code after it; "SEARCH",
        /// "TimeFee" and unknown commands return from inside the switch.
        /// </summary>
        private static HandleResult EvalFunc(string commandor, HandleResult result)
        {
            switch (commandor)
            {
                case "ADD":

                    break;
                case "SEARCH":
                    // Hands the serialized result to a page script as an escaped single-quoted
                    // string argument.
                    DesktopInterop.LoadUrl("javascript:SetCameraSearchMember('" + ToScriptLiteral(JsonTool.Serialize(result)) + "')");
                    return new HandleResult
                    {
                        ResultCode = 0,
                        Message = "",
                        Data = "",
                    };
                case "TimeFee":
                    // The work runs on a thread-pool thread, so the reply returns ResultCode 0 at
                    // once and any failure is only logged.
                    ThreadPool.QueueUserWorkItem(o =>
                    {
                        try
                        {
                        var timeFeeResult = result.Data as TimeFeeResult;
                        // MsgType 1 raises the timer status event, 2 shows TimeLineNodeNote when
                        // it is not blank, 3 prints PrintText on the local printer; other values
                        // do nothing.
                        switch (timeFeeResult.MsgType)
                        {
                            case 1:
                                TimeFee.OnStatusChanged((E_TIME_FEE_STATUS)timeFeeResult.Status, timeFeeResult.OrderID, timeFeeResult.ZhuoTaiUID);
                                break;
                            case 2:
                                if (!string.IsNullOrWhiteSpace(timeFeeResult.TimeLineNodeNote))
                                {
                                    DesktopInterop.ShowMessageBox(timeFeeResult.TimeLineNodeNote, "提示");
                                }
                                break;
                            case 3:
                                Printer.PrintContents(new PrintMethod().GetLocalPrinterID(), new string[] { timeFeeResult.PrintText }, "");
                                break;
                        }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLog("NamePiperServer TimeFee:\r\n" + ex.ToString());
                        }
                    });
                    return new HandleResult
                    {
                        ResultCode = 0,
                        Message = "",
                        Data = "",
                    };
                default:
                    return new HandleResult()
                    {
                        ResultCode = 1,
                        Message = "未知的参数",
                    };
            }

            // Reached only for "ADD": the result goes to the camera tab's page script whether or
            // not it succeeded.
            DesktopInterop.LoadUrlSpecialType(E_TAB_TYPE.Camera, "javascript:SetCameraUpdateMember('" + ToScriptLiteral(JsonTool.Serialize(result)) + "')");
            if (result.CompleteSuccess)
            {
                // On success the second screen is shown and camera recognition hidden in the
                // background, each through a new pipe client; errors there are only logged and do
                // not change the reply.
                ThreadPool.QueueUserWorkItem(o =>
                {
                    try
                    {
                        ((NamePipeClient.GetInstance(E_NAME_PIPE_TYPE.ViceScreen)) as ViceScreen).Show<string>();
                        ((NamePipeClient.GetInstance(E_NAME_PIPE_TYPE.CameraAPI)) as CameraRecognition).Hide<string>();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog("NamePiperServer EvalFunc:\r\n" + ex.ToString());
                    }
                });
            }
            return new HandleResult
            {
                ResultCode = 0,
                Message = "",
                Data = "",
            };
        }

        private static string ToScriptLiteral(string value)
        {
            return JavaScriptEncoder.Default.Encode(value ?? string.Empty).Replace("%", "\\u0025");
        }

        private class PipeConnection
        {
            public int Num { get; set; }
            public NamedPipeServerStream PiperServer { get; set; }
        }

    }
}
