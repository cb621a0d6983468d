/*
 * Keeps outgoing HTTP requests in a local RequestQueue table so they can be retried until they
 * succeed. AddRequestToQueue writes a row stamped with the current user, store, group, time and
 * the local SerialNum setting. CallInterface reads the rows for that same SerialNum that have not
 * succeeded, sends each one that is due through CallMethod, and records either success or a higher
 * error count. The constructor first deletes old successful rows, then subscribes to UploadClass's
 * completion event so that each finished upload starts an extra pass on a thread-pool thread. The
 * passes share the isHandling flag.
 */
using Com.Dalvedex.Common;
using System;
using System.Data;
using System.Linq;
using System.Threading;

namespace Com.Dalvedex.Business
{
    public class RequestQueue
    {
        /// <summary>
        /// Created on first GetInstance access, but the constructor is public, so every other
        /// instance also clears old rows and adds its own event subscription.
        /// </summary>
        private static RequestQueue _instance = null;

        /// <summary>
        /// //是否正在处理队列
        /// </summary>
        private bool isHandling = false;

        /// <summary>
        /// Guards only the check-and-set of isHandling in CallInterface.
        /// </summary>
        private readonly object handlingLock = new object();

        public static RequestQueue GetInstance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new RequestQueue();
                }
                return _instance;
            }
        }

        public RequestQueue()
        {
            //初始化队列
            ClearQueue();
            //监听上传接口方法类
            UploadClass.UploadCompletedEvent += new UploadClass.UploadCompletedEventHandler(UploadClass_UploadCompletedEvent);
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {

        }

        /// <summary>
        /// 上传完成后主动异步调用一次，减小间隔时间
        /// </summary>
        private void UploadClass_UploadCompletedEvent()
        {
            // Handing the pass to the thread pool keeps the event's caller from waiting on HTTP
            // calls; if a pass is already running, the new one returns at once.
            CallInterfaceAsync();
        }

        /// <summary>
        /// 添加一个HTTP请求到队列
        /// </summary>
        /// <param name="interfaceAddress">接口地址</param>
        /// <param name="interfaceType">POST、GET、PUT、DELETE</param>
        /// <param name="paramString">POST接口参数为JSON字符串</param>
        /// <param name="contentType">默认为：application/x-www-form-urlencoded</param>
        public void AddRequestToQueue(string interfaceAddress, string interfaceType, string contentType, string paramString)
        {
            try
            {
                // The "N" format gives 32 hex digits without dashes, and this value is the key
                // later UPDATE statements match on.
                string uid = Guid.NewGuid().ToString("N");
                string uName = UserManager.CurrentUserID;
                int storeID = UserManager.CurrentStoreID;
                int groupID = UserManager.CurrentGroupID;
                // Every timestamp in the table uses this yyyy-MM-ddTHH:mm:ss text format, which
                // ClearQueue relies on when it compares dates as strings.
                string date = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                // Null is stored as an empty string, and CallMethod turns empty into the
                // form-urlencoded default.
                contentType = contentType == null || contentType.Equals("") ? "" : contentType;

                string paramText = paramString;

                // Text values pass through EscapeSql, while storeID and groupID are written
                // unquoted as integers. BAK1 stores SerialNum, and CallInterface filters on it, so
                // rows queued under another serial number are never sent here.
                string sql = "insert into RequestQueue (UID,AddUser,AddTime,StoreID,GroupID,InterfaceAddress,InterfaceType,ContentType,Params,BAK1) values('" + uid + "','" + EscapeSql(uName) + "','" + date + "'," + storeID + "," + groupID + ",'" + EscapeSql(interfaceAddress) + "','" + EscapeSql(interfaceType) + "','" + EscapeSql(contentType) + "','" + EscapeSql(paramText) + "','" + EscapeSql(Settings.GetLocalSetting("SerialNum", "")) + "')";
                DataManager.Instance.ExecuteNonQuery(sql);
            }
            catch (Exception ex)
            {
                // The failure is logged with the request details and swallowed, so the caller
                // cannot tell that nothing was queued.
                Log.WriteLog("RequestQueue AddRequestToQueue():" + ex.ToString() + "\r\ninterfaceAddress:" + interfaceAddress + ",interfaceType:" + interfaceType + ",contentType:" + contentType + ",paramString:" + paramString);
            }
        }

        /// <summary>
        /// 异步调用接口
        /// </summary>
        public void CallInterfaceAsync()
        {
            ThreadPool.QueueUserWorkItem(o => CallInterface());
        }

        /// <summary>
        /// 循环调用接口
        /// </summary>
        public void CallInterface()
        {
            // The check-and-set is done under a lock, so only one pass runs at a time even when
            // the upload-completed event and other callers start passes concurrently.
            lock (handlingLock)
            {
                if (isHandling == true)
                {
                    return;
                }
                isHandling = true;
            }
            try
            {
                // The wait grows linearly with failures: a row is due errorCount × 10 minutes
                // after its last call. For example, 0 errors means it is due now, and 3 errors
                // means 30 minutes later.
                int interval = 10;//最小调用间隔时间10分钟
                // Read once per pass and used both for the due check and as the LastCallTime
                // written for every row sent in this pass.
                DateTime now = DateTime.Now;
                string sql = @"select * from RequestQueue where IsSuccess = 0 AND IFNULL(BAK1,'') = '" + EscapeSql(Settings.GetLocalSetting("SerialNum", "")) + "'";

                DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
                if (Object.Equals(null, dt))
                {
                    return;
                }
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Each row has its own try, so one bad row is logged and the loop moves on to
                    // the next.
                    try
                    {
                        DataRow row = dt.Rows[i];
                        string rowid = row["UID"].ToString();
                        // When LastCallTime is null, DBNull or blank, the wait is measured from
                        // AddTime instead.
                        DateTime lastCallTime = !Object.Equals(row["LastCallTime"], null) && !Object.Equals(row["LastCallTime"], DBNull.Value) && !string.IsNullOrWhiteSpace(row["LastCallTime"].ToString()) ? (DateTime)row["LastCallTime"] : (DateTime)row["AddTime"];
                        int errorCount = int.Parse(row["ErrorCount"] == null ? "0" : row["ErrorCount"].ToString());
                        int intervalMinute = errorCount * interval;
                        // A row is due when its last call plus the wait is at or before now.
                        if (lastCallTime.AddMinutes(intervalMinute).CompareTo(now) <= 0)
                        {
                            //开始调用指定类型接口方法
                            ResponsedResult responsed = CallMethod(row);
                            string updSql = "";
                            if (responsed.Result)
                            {
                                // Setting IsSuccess to 1 drops the row from later passes' SELECT;
                                // ErrorCount is left as it was.
                                updSql = string.Format("update RequestQueue set IsCalled={0},IsSuccess={1},LastCallTime='{2}',ReturnValue='{3}' where UID='{4}'", 1, 1, now.ToString("yyyy-MM-ddTHH:mm:ss"), EscapeSql(Convert.ToString(responsed.Value)), EscapeSql(rowid));
                            }
                            else
                            {
                                // Raising ErrorCount by one adds 10 minutes to the next wait, and
                                // ErrorInfo keeps only the latest error.
                                updSql = string.Format("update RequestQueue set IsCalled={0},IsSuccess={1},LastCallTime='{2}',ErrorInfo='{3}',ErrorCount={4} where UID='{5}'", 1, 0, now.ToString("yyyy-MM-ddTHH:mm:ss"), EscapeSql(responsed.ErrorInfo), errorCount + 1, EscapeSql(rowid));
                            }

                            DataManager.Instance.ExecuteNonQuery(updSql);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog("RequestQueue CallInterface():" + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("RequestQueue CallInterface():" + ex.ToString());
            }
            finally
            {
                // Runs on every exit, including the early return when the table is null, so later
                // passes are not blocked.
                isHandling = false;
            }
        }

        /// <summary>
        /// 初始化队列，删掉全调用成功的队列数据
        /// </summary>
        private void ClearQueue()
        {
            // Deletes only rows that succeeded more than seven days ago; rows that never succeeded
            // stay no matter how old they are.
            DataManager.Instance.ExecuteNonQuery("DELETE FROM RequestQueue WHERE IsSuccess = 1 AND AddTime < '" + DateTime.Now.AddDays(-7).ToString("yyyy-MM-ddTHH:mm:ss") + "'");
        }

        private static string EscapeSql(string value)
        {
            // Doubles each single quote so the value fits inside a quoted SQL literal; null is
            // returned unchanged.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 调用指定类型的HTTP接口·方法
        /// </summary>
        /// <param name="interfaceRow">接口数据行</param>
        /// <returns></returns>
        private ResponsedResult CallMethod(DataRow interfaceRow)
        {
            string rowid = interfaceRow["UID"].ToString();
            string interfaceAddress = interfaceRow["InterfaceAddress"] == null ? "" : interfaceRow["InterfaceAddress"].ToString();
            // Upper-casing lets "post" or "Post" match the case labels below.
            string interfaceType = interfaceRow["InterfaceType"] == null ? "" : interfaceRow["InterfaceType"].ToString().ToUpper();
            string paramString = interfaceRow["Params"] == null ? "" : interfaceRow["Params"].ToString();
            // The form-urlencoded default applies when the column value is null or empty.
            string contentType = string.IsNullOrEmpty(Convert.ToString(interfaceRow["ContentType"])) ? "application/x-www-form-urlencoded" : interfaceRow["ContentType"].ToString();

            // Set only when the address contains this host fragment, compared in lower case.
            bool useDefaultProxy = interfaceAddress.ToLower().Contains("dalvedex.example");

            // Only POST and GET receive the proxy flag; PUT sends the params without a content
            // type, and DELETE sends neither.
            switch (interfaceType)
            {
                case "POST":
                    return WebTool.PostHttp(interfaceAddress, paramString, useDefaultProxy, "", contentType);
                case "GET":
                    return WebTool.GetHttp(interfaceAddress, useDefaultProxy, "");
                case "PUT":
                    return WebTool.PutHttp(interfaceAddress, paramString);
                case "DELETE":
                    return WebTool.DeleteHttp(interfaceAddress);
                default:
                    // For any other method, a result is returned whose ErrorInfo names the
                    // unmatched type and the row's UID.
                    return new ResponsedResult() { ErrorInfo = "未找到对应的HTTP协议方法类型：---" + interfaceType + "UID----" + rowid };
            }
        }
    }
}
