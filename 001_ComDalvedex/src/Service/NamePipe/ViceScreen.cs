/*
 * Client for the second-screen program FastExt, reached over the "ViceScreen" pipe; Show and Hide
 * send a one-word command only when a FastExt process exists and never launch it, and Exit does
 * nothing.
 */
using Com.Dalvedex.Common;
using System.Diagnostics;
using System.IO;

namespace Com.Dalvedex.Service.NamePipe
{
    public class ViceScreen : NamePipeClient
    {
        public ViceScreen()
        {
            this.PipeName = "ViceScreen";
            this.ProcessName = "FastExt";
            // The executable path is built from the application root and logged at construction,
            // unlike TimeFee's bare file name.
            this.FileName = Settings.ApplicationRootPath + Path.DirectorySeparatorChar + "FastExt.exe";
            Log.WriteLog("FastExt:"+this.FileName);
            this.AppName = "客显";
        }

        public override void Exit()
        {
        }

        public HandleResult<T> Show<T>()
        {
            var result = new HandleResult<T>();
            Process[] process = Process.GetProcessesByName(ProcessName);
            if (process == null || process.Length == 0)
            {
                result.Message = "未启动" + AppName + "程序！";
                return result;
            }
           return this.CallRemote<T>("show");
        }
        public HandleResult<T> Hide<T>()
        {
            var result = new HandleResult<T>();
            Process[] process = Process.GetProcessesByName(ProcessName);
            if (process == null || process.Length == 0)
            {
                result.Message = "未启动" + AppName + "程序！";
                return result;
            }
            return this.CallRemote<T>("hide");
        }
    } 
}
