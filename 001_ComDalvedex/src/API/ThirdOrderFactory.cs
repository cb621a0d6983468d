/*
 * Fetches order and payment data from third-party order sources over HTTP and keeps a record of
 * which orders have already been received. ThirdOrderFactory hands out one cached
 * IThirdOrderHandler per developer enum value. ThirdOrderHandler supplies the shared flow: a
 * subclass sets the URLs, then GetAndHandleOrderData or GetAndHandlePayData posts to the request
 * URL with the user cookie and passes the returned JSON to the subclass's HandleOrderNow or
 * HandlePayInfo. Subclasses post acknowledgements through ConfirmOrder and ConfirmPay. They use
 * JudgeExistOrder and RecordReceivedOrder to keep a WXOrder table of seen order IDs, which is
 * pruned to the last two days.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using Com.Dalvedex.Data;
using Com.Dalvedex.Common;
using System.IO;
using System.Threading;
using System.Data;


namespace Com.Dalvedex.API
{
    /// <summary>
    /// Creates handlers lazily and then reuses them, so every caller asking for the same developer
    /// gets the same handler instance.
    /// </summary>
    public class ThirdOrderFactory
    {
        /// <summary>
        /// Cache keyed by the enum value's name string. It is guarded by locking the list itself.
        /// </summary>
        private static SortedList<string, IThirdOrderHandler> instanceList = new SortedList<string, IThirdOrderHandler>();

        public static IThirdOrderHandler GetInstance(E_THIRD_DEVELOPER dev)
        {
            IThirdOrderHandler handler = null;


            // The key check and the Add must happen under one lock. Otherwise two threads could
            // both miss the key, and the second Add would throw on the duplicate key.
            lock (instanceList)
            {
                if (!instanceList.ContainsKey(dev.ToString()))
                {
                    // Only the four listed developers have handlers. Any other value leaves
                    // handler null, caches nothing, and the caller receives null.
                    switch (dev)
                    {
                        case E_THIRD_DEVELOPER.商有:
                            handler = new ShangYou.ShangYouOrderHandler();
                            instanceList.Add(dev.ToString(), handler);
                            break;
                        case E_THIRD_DEVELOPER.再惠:
                            handler = new ZaiHui.ZaiHuiOrderHandler();
                            instanceList.Add(dev.ToString(), handler);
                            break;
                        case E_THIRD_DEVELOPER.企迈:
                            handler = new Business.API.QiMai.QiMaiOrderHandler();
                            instanceList.Add(dev.ToString(), handler);
                            break;
                        case E_THIRD_DEVELOPER.喜姐:
                            handler = new Business.API.XiJie.XiJieOrderHandler();
                            instanceList.Add(dev.ToString(), handler);
                            break;
                    }
                }
                else
                {
                    handler = instanceList[dev.ToString()];
                }
            }


            return handler;
        }
    }

    /// <summary>
    /// 订单数据源接口处理器   抽象类
    /// </summary>
    public abstract class ThirdOrderHandler : IThirdOrderHandler
    {
        protected static readonly object lockObj = new object();
        protected string HandlerName { get; set; }
        /// <summary>
        /// Nothing in this class assigns the URL properties. GetWebOrders, ConfirmOrder and
        /// ConfirmPay read them, so they must be set before those calls run.
        /// </summary>
        protected string RequestOrderUrl { get; set; }
        protected string ConfirmOrderUrl { get; set; }

        protected string RequestPayUrl { get; set; }
        protected string ConfirmPayUrl { get; set; }

        public E_THIRD_DEVELOPER Type { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public ThirdOrderHandler()
        {
        }

        /// <summary>
        /// 对外函数
        /// </summary>
        /// <param name="manner"></param>
        /// <returns></returns>
        public int GetAndHandleOrderData(E_GET_ORDER_MANNER manner)
        {
            // Tries the fetch up to three times and stops at the first non-empty body.
            // GetWebOrders returns null after logging any exception, so a timeout or network error
            // also counts as a failed attempt and leads to the next try.
            int i = 1;
            string jsonStr = "";
            for (; i <= 3; i++)
            {
                jsonStr = GetWebOrders(RequestOrderUrl);
                if (!string.IsNullOrEmpty(jsonStr))
                {
                    break;
                }
            }
            // If all three attempts came back empty, the method reports zero handled orders
            // without calling the subclass.
            if (string.IsNullOrEmpty(jsonStr))
            {
                return 0;
            }

            // Any exception from the subclass's parsing or database work is logged with the
            // handler name and turned into a result of 0, so callers never see it.
            try
            {
                return HandleOrderNow(manner, jsonStr);
            }
            catch (Exception e)
            {
                Log.WriteLog(HandlerName + "  GetAndHandleOrderData():\r\n" + e.ToString());
                return 0;
            }
        }

        /// <summary>
        /// Same three-attempt fetch as GetAndHandleOrderData, but against RequestPayUrl. It returns
        /// nothing, so failures show up only in the log. The base HandlePayInfo is empty, so a
        /// handler that does not override it ignores the fetched data.
        /// </summary>
        public void GetAndHandlePayData(E_GET_ORDER_MANNER manner)
        {
            int i = 1;
            string jsonStr = "";
            for (; i <= 3; i++)
            {
                jsonStr = GetWebOrders(RequestPayUrl);
                if (!string.IsNullOrEmpty(jsonStr))
                {
                    break;
                }
            }
            if (string.IsNullOrEmpty(jsonStr))
            {
                return;
            }

            try
            {
                HandlePayInfo(manner, jsonStr);
            }
            catch (Exception e)
            {
                Log.WriteLog(HandlerName + "  GetAndHandleOrderData():\r\n" + e.ToString());
            }
        }


        /// <summary>
        /// 取得网络订单数据
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        protected string GetWebOrders(string url)
        {
            // Returns the response body as text, or null if any step of the request fails. Callers
            // treat null and empty alike.
            string jsonStr = null;
            try
            {
                // The request body is always this fixed string, encoded as UTF-8, for every
                // handler and URL.
                string param = "2000-01-01 00:00:00";

                WebRequest webRequest = WebRequest.Create(url);
                // 20-second timeout for fetching; ConfirmOrder and ConfirmPay use 10 seconds.
                webRequest.Timeout = 20000;
                webRequest.Method = "Post";
                // Every request carries UserManager.EncryptedUserCookie as its cookie header, so
                // these calls depend on whatever cookie UserManager holds at that moment.
                webRequest.Headers.Add("cookie", UserManager.EncryptedUserCookie);

                using (Stream s = webRequest.GetRequestStream())
                {
                    byte[] bs = Encoding.UTF8.GetBytes(param);
                    s.Write(bs, 0, bs.Length);
                    s.Close();
                }

                using (HttpWebResponse res = (HttpWebResponse)webRequest.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(res.GetResponseStream(), Encoding.UTF8))
                    {
                        jsonStr = sr.ReadToEnd().ToString();
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLog(HandlerName + " GetWebOrders():\r\n" + url + "\r\n" + e.ToString());
            }
            return jsonStr;
        }

        /// <summary>
        /// The default returns an empty string and does no confirmation unless a handler overrides
        /// it.
        /// </summary>
        public virtual string ConfirmWebOrder(E_GET_ORDER_MANNER manner, Dictionary<string, object> webOrder)
        {
            return "";
        }

        protected virtual void HandlePayInfo(E_GET_ORDER_MANNER manner, string jsonStr)
        {

        }

        /// <summary>
        /// HTTP POST方式向第三方软件确认已接单
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        protected HandleResult ConfirmOrder(string param)
        {
            // CompleteSuccess is set only after the whole response body has been read. On any
            // exception the result keeps its default state and carries the exception message.
            HandleResult hr = new HandleResult();

            try
            {
                WebRequest webRequest = WebRequest.Create(ConfirmOrderUrl);
                webRequest.Timeout = 10000;
                webRequest.Method = "Post";
                webRequest.Headers.Add("cookie", UserManager.EncryptedUserCookie);

                using (Stream s = webRequest.GetRequestStream())
                {
                    byte[] bs = Encoding.UTF8.GetBytes(param);
                    s.Write(bs, 0, bs.Length);
                    s.Close();
                }
                string jsonStr = null;
                using (HttpWebResponse res = (HttpWebResponse)webRequest.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(res.GetResponseStream(), Encoding.UTF8))
                    {
                        jsonStr = sr.ReadToEnd().ToString();
                        hr.CompleteSuccess = true;
                        hr.Data = jsonStr;
                    }
                }
            }
            catch (Exception e)
            {
                hr.Message = e.Message;
                Log.WriteLog(HandlerName + " ConfirmOrder():\r\n" + ConfirmOrderUrl + "\r\n" + e.ToString());
            }

            return hr;
        }

        /// <summary>
        /// Same request and result handling as ConfirmOrder, but posted to ConfirmPayUrl and logged
        /// under ConfirmPay.
        /// </summary>
        protected HandleResult ConfirmPay(string param)
        {
            HandleResult hr = new HandleResult();

            try
            {
                WebRequest webRequest = WebRequest.Create(ConfirmPayUrl);
                webRequest.Timeout = 10000;
                webRequest.Method = "Post";
                webRequest.Headers.Add("cookie", UserManager.EncryptedUserCookie);

                using (Stream s = webRequest.GetRequestStream())
                {
                    byte[] bs = Encoding.UTF8.GetBytes(param);
                    s.Write(bs, 0, bs.Length);
                    s.Close();
                }
                string jsonStr = null;
                using (HttpWebResponse res = (HttpWebResponse)webRequest.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(res.GetResponseStream(), Encoding.UTF8))
                    {
                        jsonStr = sr.ReadToEnd().ToString();
                        hr.CompleteSuccess = true;
                        hr.Data = jsonStr;
                    }
                }
            }
            catch (Exception e)
            {
                hr.Message = e.Message;
                Log.WriteLog(HandlerName + " ConfirmPay():\r\n" + ConfirmPayUrl + "\r\n" + e.ToString());
            }

            return hr;
        }

        /// <summary>
        /// 处理取得的订单数据
        /// </summary>
        /// <param name="manner"></param>
        /// <param name="jsonStr"></param>
        /// <returns></returns>
        protected abstract int HandleOrderNow(E_GET_ORDER_MANNER manner, string jsonStr);


        /// <summary>
        /// The default refuses partial refunds: it returns false with an empty error message unless
        /// a handler overrides it.
        /// </summary>
        protected virtual bool SetOrderPartRefund(string orderCode, Dictionary<string, object> data, bool isPrint, out string errorMsg)
        {
            errorMsg = "";
            return false;
        }

        protected abstract bool SetOrderRefund(string orderCode, bool isPrint, out string errorMsg);

        /// <summary>
        /// Opens its own connection for a one-off lookup. The whole lookup runs inside the
        /// DataManager lock object, and the connection is closed in finally even when the query
        /// throws.
        /// </summary>
        protected bool JudgeExistOrder(string orderid)
        {
            lock (DataManager.GetLockedDataObject())
            {
                IDbConnection conn = DataManager.Instance.GetConnection();
                IDbCommand cmd = conn.CreateCommand();
                try
                {
                    return JudgeExistOrder(cmd, orderid);
                }
                finally
                {
                    DataManager.Instance.CloseConnection(conn);
                }
            }

        }


        /// <summary>
        /// Counts WXOrder rows with this ID after making sure the table and its ParentID column
        /// exist. A null key is looked up as an empty string. Parameters are cleared before and
        /// after, so the caller's command can be reused for later statements.
        /// </summary>
        protected bool JudgeExistOrder(IDbCommand cmd, string orderKey)
        {
            this.createWXOrderTable(cmd);
            bool isExist = false;
            cmd.Parameters.Clear();
            cmd.CommandText = "SELECT count(*) C FROM WXOrder WHERE OrderID=@OrderID";
            IDbDataParameter orderParam = cmd.CreateParameter();
            orderParam.ParameterName = "@OrderID";
            orderParam.Value = orderKey ?? "";
            cmd.Parameters.Add(orderParam);
            IDataReader dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                if (dr.GetInt32(0) > 0)
                {
                    isExist = true;
                }
            }
            dr.Close();
            cmd.Parameters.Clear();
            return isExist;
        }


        /// <summary>
        /// Brings the WXOrder table up to date on either SQLite or SQL Server. If the table is
        /// missing, it is created with OrderID, ParentID and AddTime; if it exists without
        /// ParentID, that column is added as nullable.
        /// </summary>
        protected void createWXOrderTable(IDbCommand cmd)
        {
            bool isExist = false;
            cmd.Parameters.Clear();
            cmd.CommandText = "SELECT count(*) C FROM sqlite_master WHERE type='table' AND name='WXOrder'";
            if (DataManager.UsingSqlServer)
            {
                cmd.CommandText = "SELECT count(*) FROM dbo.sysobjects WHERE id = OBJECT_ID(N'[WXOrder]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1";
            }

            IDataReader dr = cmd.ExecuteReader();
            // A failure while reading the count is swallowed and leaves isExist false, so the code
            // goes on to run CREATE TABLE.
            try
            {
                if (dr.Read())
                {
                    if (dr.GetInt32(0) > 0)
                    {
                        isExist = true;
                    }
                }
            }
            catch
            {
            }
            finally
            {
                dr.Close();
            }
            if (!isExist)
            {
                string sql = "CREATE TABLE WXOrder (OrderID     VARCHAR (32)  NOT NULL,ParentID     VARCHAR (32)  NOT NULL,AddTime     DATETIME   NOT NULL)";
                DataManager.Instance.ExecuteNonQuery(cmd, sql);
            }
            else
            {
                // The SQLite check searches the stored CREATE statement text for ParentID; the SQL
                // Server check looks in syscolumns directly.
                string sql = "select count(*) from sqlite_master where name = 'WXOrder' and sql like '%ParentID%'";
                if (DataManager.UsingSqlServer)
                {
                    sql = "SELECT  count(*) FROM  syscolumns WHERE id = OBJECT_ID('WXOrder') AND name = 'ParentID' ";
                }

                if (Convert.ToInt32(DataManager.Instance.ExecuteScalar(cmd, sql)) <= 0)
                {
                    sql = "ALTER TABLE WXOrder ADD  ParentID  varchar(32) NULL";
                    DataManager.Instance.ExecuteNonQuery(cmd, sql);
                }
            }
        }

        /// <summary>
        /// Works on a command whose connection the caller already holds. It stores the order ID
        /// with an empty ParentID and the current time, then prunes old rows in the same call.
        /// </summary>
        protected void RecordReceivedOrder(IDbCommand cmd, string orderKey)
        {
            this.createWXOrderTable(cmd);

            string sql = "INSERT INTO WXOrder(OrderID,ParentID,AddTime) VALUES('{0}','','{1}')";

            // Values are placed into the SQL text rather than passed as parameters. The ID goes
            // through EscapeSql, and the time uses the fixed-width yyyy-MM-ddTHH:mm:ss format.
            sql = String.Format(sql, EscapeSql(orderKey), DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
            DataManager.Instance.ExecuteNonQuery(cmd, sql);

            // The cutoff is formatted exactly like the stored AddTime values. For example, a row
            // added 49 hours ago is older than now minus 48 hours and is removed, while one added
            // 47 hours ago stays.
            sql = "DELETE FROM WXOrder WHERE AddTime <= '" + DateTime.Now.AddDays(-2).ToString("yyyy-MM-ddTHH:mm:ss") + "'";//删除两天前的订单的记录
            DataManager.Instance.ExecuteNonQuery(cmd, sql);
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its quoted SQL literal, e.g. a'b
        /// becomes a''b; null becomes an empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

    }
}
