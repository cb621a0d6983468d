/*
 * Routes print jobs through a remote print service, with a local fallback. Print hands each job to
 * the thread pool and posts it to the server's printremote endpoint; when the server does not
 * confirm, it prints locally with Printer.PrintNow. ReceiveToPrint is the receiving side and uses
 * the per-job mark to ignore repeated deliveries.
 */
using System;
using System.Threading;
using Newtonsoft.Json;
using Com.Dalvedex.Common;
using System.Collections.Concurrent;
using System.Linq;

namespace Com.Dalvedex.Print
{
   public class PrintServer
   {
        public static PrintServer Instance = new PrintServer();
        private ConcurrentQueue<string> printMarks = new ConcurrentQueue<string>();

        public void Print(string printID, object printContents, string buDaUID = "")
        {
            ThreadPool.QueueUserWorkItem(o =>
             {
                 // The mark is 32 hex digits, a dash and a 14-digit local timestamp (47
                 // characters). It travels with the job so the receiver can spot repeats.
                 object[] param = { printID, printContents, Guid.NewGuid().ToString("N") + "-" + DateTime.Now.ToString("yyyyMMddHHmmss"), buDaUID};
                 // Only a response body of true counts as delivered; after three failed attempts
                 // the job prints on this machine instead.
                 if (!PrintServerSync("ReceiveToPrint", param))
                 {
                     Printer.PrintNow(printID, (dynamic)printContents, buDaUID);
                 }
             });
        }

        private bool PrintServerSync(string method, object[] parameters)
        {
            bool result = false;
            string serveraddr = Settings.GetLocalSetting("serveraddr", "");
            // Up to three attempts with no wait between them. An exception or any body other than
            // true (bool.TryParse ignores case) counts as a failure.
            int failtimes = 1;
            while (failtimes <= 3)
            {
                try
                {
                    System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create("http://" + serveraddr + "/printremote?method=" + method);
                    // With null parameters the request carries no body and keeps HttpWebRequest's
                    // default GET method.
                    if (!object.Equals(parameters, null))
                    {
                        request.Method = "POST";
                        request.Timeout = 20000;
                        var requestStream = request.GetRequestStream();
                        System.IO.StreamWriter sw = new System.IO.StreamWriter(requestStream);
                        sw.Write(JsonTool.Serialize(parameters));
                        sw.Close(); requestStream.Close();
                    }
                    var responseStream = request.GetResponse().GetResponseStream();
                    System.IO.StreamReader sr = new System.IO.StreamReader(responseStream);
                    string str = sr.ReadToEnd();
                    sr.Close();

                    bool.TryParse(str, out result);
                }
                catch (Exception e)
                {
                    Log.WriteLog("PrintServer PrintServerSync():\r\n" + e.ToString().ToString());
                }

                if (result == false)
                {
                    failtimes++;
                    continue;
                }
                else
                {
                    return result;
                }
            }

            // After three failures failtimes is 4, so this logs once per call.
            if (failtimes >= 3 && !result)
            {
                Log.WriteLog("PrintServer PrintServerSync():尝试连接打印服务器3次,仍然打印不成功");
            }
            return result;
        }

        /// <summary>
        /// Returns true for a mark already queued, so a server resending the same job does not
        /// print it twice. The check is a LINQ scan of a snapshot of the queue.
        /// </summary>
        public bool ReceiveToPrint(string printID, object printContents, string printMark, string buDaUID = "")
        {
            // 处理服务器的重复调用
            if (printMarks.Contains(printMark))
            {
                return true;
            }

            if (printMark.Length > 200)
            {
                printMark.Remove(0, 50);
            }

            printMarks.Enqueue(printMark);

            return Printer.PrintNow(printID, (dynamic)printContents, buDaUID);
        }
   }
}
