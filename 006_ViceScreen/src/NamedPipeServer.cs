using System.IO.Pipes;
using System.Text.Json;

namespace ViceScreen;

class NamedPipeServer
{
    private static NamedPipeServerStream pipeServer;

    private static bool isRunning;

    public static void Start()
    {
        isRunning = true;
        BeginOneConnect();
    }

    private static void BeginOneConnect()
    {
        // Up to three attempts to open the pipe, stopping early once Stop has run. If all three
        // fail, nothing listens and no further commands are served.
        for (var i = 1; isRunning && i <= 3; i++)
        {
            try
            {
                // At most one instance may exist, so creating one while an earlier instance of
                // this name is still open throws.
                pipeServer = new NamedPipeServerStream("ViceScreen", PipeDirection.InOut, 1,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

                // The stream is passed as state so the callback uses this instance even after the
                // field is replaced.
                pipeServer.BeginWaitForConnection(MessagCallBack, pipeServer);
                break;
            }
            catch (Exception ex)
            {
                Log.WriteLog("NamedPipeServer BeginOneConnect():\r\n" + ex);
            }
        }
    }

    public static void Stop()
    {
        // Cleared first so the connect loop opens no new server after shutdown.
        isRunning = false;
        try
        {
            pipeServer.Disconnect();
            pipeServer.Dispose();
        }
        catch
        {
        }
    }

    static HandleResult EvalFunc(string commandor, List<string> args)
    {
        switch (commandor)
        {
            case "hide":
                // Runs on the UI thread: a call from this pipe thread deadlocks Mono's X11 driver.
                MainForm.Instance.BeginInvoke(new Action(MainForm.Instance.Hide));
                return new HandleResult { ResultCode = 0, Message = "", Data = "" };
            case "show":
                MainForm.Instance.BeginInvoke(new Action(MainForm.Instance.Show));
                return new HandleResult { ResultCode = 0, Message = "", Data = "" };
            default:
                return new HandleResult { ResultCode = 1, Message = "未知的参数" };
        }
    }

    static void MessagCallBack(IAsyncResult o)
    {
        HandleResult result;
        NamedPipeServerStream serverListener = (NamedPipeServerStream)o.AsyncState;
        try
        {
            serverListener.EndWaitForConnection(o);
            // Only the first line of the message is read.
            string text = new StreamReader(serverListener).ReadLine();
            if (!string.IsNullOrEmpty(text))
            {
                // Matched before lowercasing and splitting, so only lowercase "exit" exits, and
                // "exit:x" also does. A reply is still attempted afterwards.
                if (text.StartsWith("exit"))
                {
                    result = new HandleResult { ResultCode = 0, Message = "" };
                    Application.Exit();
                }
                else
                {
                    // For example, "Show:1 2" gives the command "show" with args ["1","2"].
                    var args = text.Split(new char[] { ':', ' ' });
                    result = EvalFunc(args.FirstOrDefault()?.ToLower(), args.Skip(1).ToList());
                }
            }
            else
            {
                // Code 1 is returned when the line is empty or the client sent nothing.
                result = new HandleResult { ResultCode = 1, Message = "缺少参数" };
            }
        }
        catch (System.Exception ex2)
        {
            result = new HandleResult { ResultCode = 1, Message = ex2.Message };
        }
        try
        {
            if (serverListener.IsConnected && serverListener.CanWrite)
            {
                // Disposing the writer also closes the pipe stream.
                using (StreamWriter streamWriter = new StreamWriter(serverListener))
                {
                    streamWriter.Write(JsonSerializer.Serialize(result));
                    streamWriter.Flush();
                }
            }
        }
        catch
        {
        }

        try
        {
            if (serverListener.IsConnected)
            {
                serverListener.Disconnect();
                serverListener.Dispose();
            }
        }
        catch
        {
        }

        // Re-arms the listener, so each connection carries exactly one command.
        BeginOneConnect();
    }
}
