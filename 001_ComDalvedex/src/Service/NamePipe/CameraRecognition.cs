/*
 * Drives an external camera recognition process over a named pipe by sending operator messages.
 * The constructor sets the pipe name, process name, executable path and display name that the
 * NamePipeClient base uses. Each public method first looks the process up by name and, if it is
 * absent, returns a HandleResult without contacting it. Only Show launches the process, so it has
 * to run before Search, Update, Delete, SetMemberInfo or Hide can reach it. Every call builds an
 * OperatorMsg, serializes it with JsonTool and returns what CallRemoteProcedure gives back for
 * that string.
 */
using Com.Dalvedex.Common;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Com.Dalvedex.Service.NamePipe
{
    public class CameraRecognition : NamePipeClient
    {
        public CameraRecognition()
        {
            this.PipeName = "Camera";
            this.ProcessName = "CameraAPI";
            // The executable lives in a Camera subfolder under the application root. The root
            // string is concatenated as is, so it must already end with a separator for this path
            // to resolve.
            this.FileName = Settings.ApplicationRootPath + "Camera" + Path.DirectorySeparatorChar + "CameraAPI.exe";
            this.AppName = "摄像头识别";
        }

        /// <summary>
        /// 显示摄像头
        /// </summary>
        /// <returns>固定结果</returns>
        public HandleResult<T> Show<T>()
        {
            // Used only on the failure path below, where Message is the only value set.
            HandleResult<T> result = new HandleResult<T>();
            var process = Process.GetProcessesByName(ProcessName);
            // GetProcessesByName returns an empty array when nothing matches, so the Length check
            // is what detects a stopped process.
            if ((process == null || process.Length == 0))
            {
                // Calls the base Start with an empty argument string, then sleeps one second so
                // the new process can appear in the process list before the second lookup.
                this.Start("");
                Thread.Sleep(1000);
            }

            // If the process still is not listed after the one-second wait, the call fails with
            // the not-started message built from AppName and skips the pipe.
            process = Process.GetProcessesByName(ProcessName);
            if ((process == null || process.Length == 0))
            {
                result.Message = $"未启动{AppName}程序！";
                return result;
            }
            // SHOW carries no payload, so data stays null in the message.
            OperatorMsg operatorMsg = new OperatorMsg { Operator = "SHOW" };
            return this.CallRemoteProcedure<T>(JsonTool.Serialize(operatorMsg));
        }
        /// <summary>
        /// 搜索特征值
        /// </summary>
        /// <param name="groupID">组ID</param>
        /// <returns></returns>
        public HandleResult<T> Search<T>(string groupID)
        {
            HandleResult<T> result = new HandleResult<T>();

            var process = Process.GetProcessesByName(ProcessName);
            if ((process == null || process.Length == 0))
            {
                result.Message = $"未启动{AppName}程序！";
                return result;
            }

            // SEARCH sends only the group id, leaving uid and info null.
            OperatorMsg operatorMsg = new OperatorMsg
            {
                Operator = "SEARCH",
                data = (new MsgData { groupId = groupID })
            };
            return this.CallRemoteProcedure<T>(JsonTool.Serialize(operatorMsg));
        }

        /// <summary>
        /// 添加特征值
        /// </summary>
        /// <param name="characteristicValue">特征值</param>
        /// <param name="groupID">组ID</param>
        /// <returns></returns>
        public HandleResult<T> Update<T>(string characteristicValue, string groupID)
        {
            HandleResult<T> result = new HandleResult<T>();

            var process = Process.GetProcessesByName(ProcessName);
            if ((process == null || process.Length == 0))
            {
                result.Message = $"未启动{AppName}程序！";
                return result;
            }
            // Despite the method name, this sends the ADD operator. uid carries the characteristic
            // value and groupId the group.
            OperatorMsg operatorMsg = new OperatorMsg
            {
                Operator = "ADD",
                data = (new MsgData { uid = characteristicValue, groupId = groupID })
            };
            return this.CallRemoteProcedure<T>(JsonTool.Serialize(operatorMsg));
        }

        /// <summary>
        /// 删除特征值
        /// </summary>
        /// <param name="characteristicValue">特征值</param>
        /// <param name="groupID">组ID</param>
        /// <returns></returns>
        public HandleResult<T> Delete<T>(string characteristicValue, string groupID)
        {
            HandleResult<T> result = new HandleResult<T>();
            var process = Process.GetProcessesByName(ProcessName);
            if ((process == null || process.Length == 0))
            {
                result.Message = $"未启动{AppName}程序！";
                return result;
            }
            // DELETE sends the same uid and groupId pair as ADD, so a value is addressed by the
            // group it was added under.
            OperatorMsg operatorMsg = new OperatorMsg
            {
                Operator = "DELETE",
                data = (new MsgData { uid = characteristicValue, groupId = groupID })
            };
            return this.CallRemoteProcedure<T>(JsonTool.Serialize(operatorMsg));
        }

        /// <summary>
        /// 设置会员信息
        /// </summary>
        /// <param name="cardInfo">验证结果</param>
        /// <returns></returns>
        public HandleResult<T> SetMemberInfo<T>(string cardInfo, string groupID)
        {
            // Unlike the other calls, a missing process returns this result with no Message set.
            HandleResult<T> result = new HandleResult<T>();
            var process = Process.GetProcessesByName(ProcessName);
            if ((process == null || process.Length == 0))
            {
                return result;
            }
            // MEMBERINFO carries the card information in info only.
            OperatorMsg operatorMsg = new OperatorMsg
            {
                Operator = "MEMBERINFO",
                data = (new MsgData { info = cardInfo })
            };
            return this.CallRemoteProcedure<T>(JsonTool.Serialize(operatorMsg));
        }

        /// <summary>
        /// 隐藏摄像头
        /// </summary>
        /// <returns></returns>
        public HandleResult<T> Hide<T>()
        {
            HandleResult<T> result = new HandleResult<T>();
            var process = Process.GetProcessesByName(ProcessName);
            if ((process == null || process.Length == 0))
            {
                result.Message = $"未启动{AppName}程序！";
                return result;
            }
            OperatorMsg operatorMsg = new OperatorMsg { Operator = "HIDE" };
            return this.CallRemoteProcedure<T>(JsonTool.Serialize(operatorMsg));
        }

        /// <summary>
        /// Sends EXIT only while the process is running. The reply is requested as a string and
        /// discarded, so the caller gets nothing back.
        /// </summary>
        public override void Exit()
        {
            var process = Process.GetProcessesByName(ProcessName);
            if ((process == null || process.Length == 0))
            {
                return;
            }
            OperatorMsg operatorMsg = new OperatorMsg { Operator = "EXIT" };
            this.CallRemoteProcedure<string>(JsonTool.Serialize(operatorMsg));
        }
        #region 服务端调用相关方法
        /// <summary>
        /// This envelope is serialized for every request: Operator names the action and data holds
        /// the optional payload.
        /// </summary>
        public class OperatorMsg
        {
            /// <summary>
            /// 操作类型
            /// </summary>
            public string Operator { get; set; }
            /// <summary>
            /// 消息体
            /// </summary>
            public MsgData data { get; set; }
        }
        /// <summary>
        /// Payload fields; each operator fills only the fields it needs and leaves the rest null.
        /// </summary>
        public class MsgData
        {
            /// <summary>
            /// 组ID
            /// </summary>
            public string groupId { get; set; }
            /// <summary>
            /// 特征值
            /// </summary>
            public string uid { get; set; }
            /// <summary>
            /// 会员信息
            /// </summary>
            public string info { get; set; }

        }

        #endregion
    }
}
