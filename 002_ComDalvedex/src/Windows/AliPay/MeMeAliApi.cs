/*
 * Drives an ABCP payment service through the AbcpInvoke wrapper, keeping only static state. The
 * static constructor points AbcpInvoke at the API library. Init checks that two folders under
 * C:\opt exist and starts initialisation, and FinishInit sets InitSuccess, which StartPay,
 * CancelPay and StopService each require before sending anything. ProcessStart stores the traceId
 * from progress results, and FinishStart and FinishStop clear it, so StopService only acts while a
 * started service has not finished. The two download methods fetch an installer on a background
 * task, verify its MD5 and start it without a window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Com.Dalvedex.Common;
using Com.Dalvedex.Windows.Common;

namespace Com.Dalvedex.Windows.AliPay
{
    public class MeMeAliApi
    {
        private const string AppID = "YOUR_APP_ID";
        private const string AppVersion = "1.0.0.0";
        private const string CheckSign = "YOUR_BPAAS_SIGN";
        private const string ServiceCode = "BPaaSCashier";
        private const string FileUrl = @"https://mdn.alipayobjects.com/biometric_face/afts/file/A*S3JwToC1lxsAAAAAAAAAAAAAAbowAQ/abcp-6.4.105.1.exe";
        /// <summary>
        /// Compared, ignoring case, with the output of GetMd5Hash, which is upper-case hex.
        /// </summary>
        private const string InstallFileMD5 = "a4e7024449ce06a776c08debd5e9921b";

        /// <summary>
        /// Set by ProcessInit and cleared by FinishInit; while it is set, Init returns without
        /// starting another initialisation.
        /// </summary>
        private static bool IsInitting { get; set; }
        private static bool IsDownloading { get;set; }
        /// <summary>
        /// No code in this class clears it, so after one successful initialisation every later Init
        /// call returns at once.
        /// </summary>
        private static bool InitSuccess { get; set; }
        private static string CurTraceID { get; set; }

        static MeMeAliApi()
        {
            AbcpInvoke.SetAPIPathFile(@"C:\opt\ant-abcp\bpaas_api.dll");
        }
        public static void Init()
        {
            if (!CheckEnvironment())
            {
                DesktopInterop.ShowToast("未部署支付宝碰一碰环境");
                return;
            }
            if (IsInitting || InitSuccess)
                return;
            string json = "{"
            + String.Format("\"bpaasSign\": \"{0}\"",
                    CheckSign)
            + ",\"encode_sys_ansi\": 0}";
            AbcpInvoke.AbcpInit(AppID, AppVersion, json, ProcessInit, FinishInit);
        }

        /// <summary>
        /// Does nothing until initialisation has succeeded. The amount is formatted with the
        /// invariant culture, so 12.5m is always sent as "12.5".
        /// </summary>
        public static void StartPay(decimal amount)
        {
            if (!InitSuccess)
            {
                return;
            }
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic["bpaasExecutor"] = "nfc";
            dic["__bpaas_ipc_timeout__"] = 300000L;
            dic["page"] = "cashier";
            dic["operateType"] = E_ALI_OPERATE_TYPE.show.ToString();
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            dictionary["amount"] = amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
            dictionary["enableSendHid"] = true;
            // params is serialised on its own first, so it travels as a JSON string inside the
            // outer object rather than as a nested object.
            dic["params"] = JsonTool.Serialize(dictionary);
            AbcpInvoke.AbcpStartService(AppID, ServiceCode, JsonTool.Serialize(dic), ProcessStart, FinishStart);
        }

        public static void CancelPay()
        {
            if (!InitSuccess)
            {
                return;
            }
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic["bpaasExecutor"] = "nfc";
            dic["__bpaas_ipc_timeout__"] = 300000L;
            dic["page"] = "cashier";
            dic["operateType"] = E_ALI_OPERATE_TYPE.pop.ToString();
            // Cancelling reuses the start-service call with operateType pop and an empty params
            // string.
            dic["params"] = "";
            AbcpInvoke.AbcpStartService(AppID, ServiceCode, JsonTool.Serialize(dic), ProcessStart, FinishStart);
        }

        public static void StopService()
        {
            if (!InitSuccess)
            {
                return;
            }
            // Without a stored traceId there is nothing to stop. That is the case before any
            // progress result and after either finish callback.
            if (string.IsNullOrWhiteSpace(CurTraceID))
                return;
            string json = "{"
            + String.Format("\"traceId\": \"{0}\"", CurTraceID)
            + "}";
            AbcpInvoke.AbcpStopService(AppID, ServiceCode, json, ProcessStop, FinishStop);
        }

        public static void ProcessInit(int code, string subCode, string subMsg,
            string result)
        {
            IsInitting = true;
        }
        public static void FinishInit(int code, string subCode, string subMsg,
            string result)
        {
            IsInitting = false;
            // Codes 0 and 1000 both count as success. Any other code is logged with subCode and
            // subMsg and leaves InitSuccess false, so a later Init call tries again.
            if(code == 0 || code == 1000)
            {
                InitSuccess = true;
                Log.WriteLog("支付宝碰一碰ABCP SDK初始化成功");
            }
            else
            {
                Log.WriteLog("支付宝碰一碰ABCP SDK初始化失败，原因:subCode--"+ subCode+"   subMsg--"+subMsg);
            }
        }

        public static void ProcessStart(int code, string subCode, string subMsg,
            string result)
        {
            // If result has no traceId or deserialises to null, CurTraceID keeps its previous
            // value.
            Dictionary<string,object> dic = JsonTool.Deserialize<Dictionary<string, object>>(result);
            if (dic!=null && dic.ContainsKey("traceId"))
            {
                CurTraceID = dic["traceId"].ToString();
            }
        }
        public static void FinishStart(int code, string subCode, string subMsg,
            string result)
        {
            CurTraceID = "";
        }

        public static void ProcessStop(int code, string subCode, string subMsg,
            string result)
        {
        }
        public static void FinishStop(int code, string subCode, string subMsg,
            string result)
        {
            CurTraceID = "";
        }

        //检查环境文件是否部署
        public static bool CheckEnvironment()
        {
            // Both folders must exist; the ant-abcp folder is where the static constructor expects
            // the API library.
            return FileProcessor.DirectoryExist(@"C:\opt\ant-abcp\") && FileProcessor.DirectoryExist(@"C:\opt\pos\");
        }

        public static void AutoDownloadFileAndInstall()
        {
            // With the environment present, initialisation runs on a thread pool thread and
            // nothing is downloaded.
            if (CheckEnvironment())
            {
                Log.WriteLog("异步初始化支付宝碰一碰");
                ThreadPool.QueueUserWorkItem(t => {
                    Init();
                });
                return;
            }

            Task.Factory.StartNew(() =>
            {
                // Deletes the whole C:\opt\ folder first, including both folders CheckEnvironment
                // looks for, then removes any earlier installer copy from the temp folder.
                FileProcessor.DeleteDirectory(@"C:\opt\");
                string tempFile = Path.GetTempPath() + @"abcp-6.4.105.1.exe";
                FileProcessor.DeleteFile(tempFile);
                Log.WriteLog("开始自动下载部署文件...");
                if (FileProcessor.DownLoadFile(tempFile, FileUrl, null, out string msg))
                {
                    if (String.Equals(GetMd5Hash(tempFile), InstallFileMD5, StringComparison.CurrentCultureIgnoreCase))
                    {
                        Log.WriteLog("部署文件已自动下载完成");
                        // The installer is only started. Init is not called here, so
                        // initialisation waits for a later Init or AutoDownloadFileAndInstall
                        // call.
                        WindowsCommon.StartProcessNoWindow(Path.GetTempPath(), @"abcp-6.4.105.1.exe");
                    }
                    else
                    {
                        Log.WriteLog("自动下载的部署文件校验失败");
                    }
                }
            });
        }

        public static void DownloadFileAndInstall()
        {
            // Prevents overlapping manual downloads; the automatic variant above has no such flag.
            if (IsDownloading)
                return;
            IsDownloading = true;
            Task.Factory.StartNew(() => {
                FileProcessor.DeleteDirectory(@"C:\opt\");
                string tempFile = Path.GetTempPath() + @"abcp-6.4.105.1.exe";
                FileProcessor.DeleteFile(tempFile);
                DesktopInterop.ShowToast("开始下载部署文件...");
                if (FileProcessor.DownLoadFile(tempFile, FileUrl, null, out string msg))
                {
                    if (String.Equals(GetMd5Hash(tempFile), InstallFileMD5, StringComparison.CurrentCultureIgnoreCase))
                    {
                        DesktopInterop.ShowToast("部署文件已下载完成");
                        Log.WriteLog("部署文件已下载完成");
                        WindowsCommon.StartProcessNoWindow(Path.GetTempPath(), @"abcp-6.4.105.1.exe");
                    }
                    else
                    {
                        DesktopInterop.ShowToast("下载的部署文件校验失败");
                        Log.WriteLog("下载的部署文件校验失败");
                    }
                }
                // Cleared when the task reaches its end, whether or not the download and hash
                // check succeeded.
                IsDownloading = false;
            });

        }

        private static string GetMd5Hash(string FilePath)
        {
            using (MD5 md5 = MD5.Create())
            {
                using (var stream = File.OpenRead(FilePath))
                {
                    byte[] hash = md5.ComputeHash(stream);

                    // BitConverter gives pairs such as "0A-FF"; removing the dashes and
                    // upper-casing yields "0AFF".
                    string hashString = BitConverter.ToString(hash).Replace("-", "").ToUpperInvariant();

                    return hashString;
                }
            }
        }
    }
}
