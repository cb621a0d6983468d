/*
 * Gives each helper program a client that talks to it over a named pipe and can launch it.
 * GetInstance maps an enum value to one of three subclasses, which fill in the pipe, process, file
 * and display names in their constructors. A request goes from CallRemote, which builds a one-line
 * command text, into CallRemoteProcedure, which sends it, reads the whole reply and parses it as
 * JSON into a HandleResult. Start and StartProcess launch the program when no process of that name
 * is running.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Windows.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;

namespace Com.Dalvedex.Service.NamePipe
{
    public abstract class NamePipeClient : INamePipeClient
    {
        public string ServerName { get; set; }
        public string PipeName { get; set; }
        public string ProcessName { get; set; }
        public string FileName { get; set; }
        public string AppName { get; set; }

        public NamePipeClient()
        {
            // "." addresses the local machine; subclasses keep it and set only the other names.
            this.ServerName = ".";
        }
        /// <summary>
        /// Returns null for any enum value other than the three handled, so callers that cast the
        /// result must be ready for null.
        /// </summary>
        public static NamePipeClient GetInstance(E_NAME_PIPE_TYPE type)
        {

            switch (type)
            {
                case E_NAME_PIPE_TYPE.TimeFee:
                    return new TimeFee();
                case E_NAME_PIPE_TYPE.ViceScreen:
                    return new ViceScreen();
                case E_NAME_PIPE_TYPE.CameraAPI:
                    return new CameraRecognition();
                default:
                    return null;
            }
        }

        /// <summary>
        /// The command is lowercased and joined to its arguments by a colon, the arguments by
        /// single spaces: ("Order", "A1", "U7") gives "order:A1 U7", and no arguments gives just
        /// "order".
        /// </summary>
        protected HandleResult<T> CallRemote<T>(string commandor, params string[] args)
        {
            string param = "";
            if (args.Length > 0)
            {
                param = string.Format("{0}:{1}", commandor.ToLower(), string.Join(" ", args));
            }
            else
            {
                param = string.Format("{0}", commandor.ToLower());
            }
            return CallRemoteProcedure<T>(param);
        }
        protected HandleResult<T> CallRemoteProcedure<T>(string param)
        {
            HandleResult<T> result = new HandleResult<T>();
            System.IO.Pipes.NamedPipeClientStream NPClient = null;
            try
            {
                NPClient = new System.IO.Pipes.NamedPipeClientStream(this.ServerName, this.PipeName, System.IO.Pipes.PipeDirection.InOut, System.IO.Pipes.PipeOptions.Asynchronous, TokenImpersonationLevel.None);
                // Waits up to 5000 ms for the server end to exist, which gives a just-launched
                // program time to create its pipe.
                NPClient.Connect(5000);
                StreamWriter sw = new StreamWriter(NPClient);
                sw.WriteLine(param);
                sw.Flush();
                // ReadToEnd returns only once the server closes its end, so the whole reply is
                // read as one JSON document.
                using (StreamReader sr = new StreamReader(NPClient))
                {
                    try
                    {
                        result = JsonTool.Deserialize<HandleResult<T>>(sr.ReadToEnd());
                    }
                    catch (Exception ex)
                    {
                        result = new HandleResult<T>();
                        result.ResultCode = 1;
                        result.Message = "软件异常:" + ex.Message;
                        Log.WriteLog("NamePipeClient CallRemoteProcedure():\r\n" + ex.ToString());
                    }
                    finally
                    {
                        sr.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Connection, write or read failures become ResultCode 1 with the exception text,
                // so callers get a result object in place of the exception.
                result = new HandleResult<T>();
                result.ResultCode = 1;
                result.Message = "软件异常:" + ex.Message;
                Log.WriteLog("NamePipeClient CallRemoteProcedure():\r\n" + ex.ToString());
            }
            finally
            {
                if (!object.Equals(null, NPClient))
                {
                    NPClient.Close();
                    NPClient.Dispose();
                }
            }
            return result;
        }
        public virtual bool Start(string arguments = "")
        {
            bool result = true;
            var process = Process.GetProcessesByName(ProcessName);

            // Launches only when no process with ProcessName exists; otherwise it returns true
            // without contacting the running one.
            if (process == null || process.Length == 0)
            {
                try
                {
                    StartProcess(arguments);
                }
                catch (Exception e)
                {
                    result = false;
                    Log.WriteLog("启动" + AppName + "模块失败:\r\n" + e.ToString());
                    DesktopInterop.ShowMessage("启动" + AppName + "模块失败！\r\n缺少必要的文件。\r\n" + e.Message);
                }
            }
            return result;
        }
        protected Process StartProcess(string arguments)
        {
            var process = System.Diagnostics.Process.Start(this.FileName, arguments);
            WindowsCommon.SetForegroundWindow(process.MainWindowHandle);
            return process;
        }
        public abstract void Exit();
    }
}
