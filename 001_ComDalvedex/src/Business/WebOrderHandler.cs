/*
 * Pulls pending online orders from the server and routes each one to a concrete handler.
 * GetAndHandleOrderData fetches an XML order list, and HandleAllServerOrders gives each child
 * order node to either the KouBei after-pay handler or the WeiXin handler. An order marked as
 * awaiting confirmation is stored through RecordNeedConfirmOrder instead, and
 * HandleToBeConfirmedOrderNow later replays it from HandlingWeiXinOrder. The static lockObj
 * serializes both of these paths. The WXOrder table records order IDs that were already processed,
 * and timer and manual entry points also poll the third-party order sources that settings enable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Net;
using System.IO;
using Com.Dalvedex.Data;
using Com.Dalvedex.Common;
using Com.Dalvedex.API;
using System.Data;
using System.Xml;
using System.Threading;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using KouBei = Com.Dalvedex.API.KouBei;

namespace Com.Dalvedex.Business
{
    /// <summary>
    /// Base for order handlers that share the static fetch-and-route logic below. Subclasses supply
    /// RecordNeedConfirmOrder and HandleOrderData, and the static dispatcher picks the subclass
    /// instance per order.
    /// </summary>
    public abstract class WebOrderHandler
    {
        /// <summary>
        /// Member values are set explicitly, so any integer stored or compared elsewhere depends on
        /// these exact numbers, including the gap between 2 and 98; renumbering a member changes
        /// what existing values mean.
        /// </summary>
        public enum E_ZHUOTAI_PAY_STATE
        {
            账单金额不足 = 0,
            账单完成 = 1,
            账单多付 = 2,
            异常结算 = 98,
            账单未成功接收 = 99
        }

        public static object lockTimer = new object();
        /// <summary>
        /// Held by both HandleAllServerOrders and HandleToBeConfirmedOrderNow, so a polled batch
        /// and a manual confirmation never write the same order data at the same time.
        /// </summary>
        protected static readonly object lockObj = new object();
        protected static bool isHandling = false;

        // 最近一次处理线上订单的时间，用于轮询线上订单
        public static DateTime LastHandledTime = DateTime.Now.AddMilliseconds(-Settings.WxQueryInterval);

        /// <summary>
        /// Called by HandleAllServerOrders with the whole order node, not its children, when
        /// confirmation is enabled and the order status is 待确认; the order is not handled further in
        /// that pass.
        /// </summary>
        public abstract void RecordNeedConfirmOrder(XmlNode root);

        /// <summary>
        /// Receives the order key with "WX" and "KB" removed and the order's child nodes.
        /// isFromConfirmed is true only on the HandleToBeConfirmedOrderNow path.
        /// </summary>
        public abstract bool HandleOrderData(string orderid, E_GETWEBORDER_MANNER manner, XmlNodeList nodes, bool needSongDan, bool isFromConfirmed);

        /// <summary>
        /// 更新其他服务器的座台账单信息
        /// </summary>
        protected abstract bool UpdateAddedDishForZhuoTai(IDbCommand cmd, string originOrderID, Dictionary<string, object> addedOrderInfo, string originOrderZhuoTaiID);

        /// <summary>
        /// An order counts as a KouBei order only when GetOrderBatchNo finds a non-empty batch
        /// number, so a KouBeiOrderInfo node with an empty batch_no is routed like any other order.
        /// </summary>
        protected static bool IsKouBeiOrder(XmlNodeList nodes)
        {
            var batchNo = GetOrderBatchNo(nodes);
            var result = false;

            if (!string.IsNullOrEmpty(batchNo))
            {
                result = true;
            }
            return result;
        }


        /// <summary>
        /// Returns "" when no KouBeiOrderInfo node exists. The loop does not break, so if several
        /// such nodes exist the last one wins.
        /// </summary>
        public static string GetOrderBatchNo(XmlNodeList nodes)
        {
            var result = "";

            foreach (XmlNode node in nodes)
            {
                if (node.Name == "KouBeiOrderInfo")
                {
                    // The dictionary indexer throws KeyNotFoundException when batch_no is absent;
                    // in HandleAllServerOrders that exception is caught per order and only that
                    // order is skipped.
                    result = node.InnerText.Deserialize<Dictionary<string, object>>()["batch_no"].ToString();
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the first OrderZhuoTai node only, because the loop breaks after it, and returns ""
        /// when there is no such node or its list is empty.
        /// </summary>
        public static string GetZhuoTaiID(XmlNodeList nodes)
        {
            var result = "";

            foreach (XmlNode node in nodes)
            {
                if (node.Name == "OrderZhuoTai")
                {
                    var list = node.InnerText.Deserialize<List<Dictionary<string, object>>>();
                    // An empty list leaves result as "" but still breaks, so a later OrderZhuoTai
                    // node is never looked at.
                    if (list.Count > 0)
                        result = list[0]["ZhuoTaiID"].ToString();
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Checks only the first row of each OrderInfo list; an empty list makes list[0] throw
        /// ArgumentOutOfRangeException, which the caller's per-order catch absorbs.
        /// </summary>
        protected static bool NeedConfirmOrderInfo(XmlNode root)
        {
            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.Name == "OrderInfo")
                {
                    var list = node.InnerText.Deserialize<List<Dictionary<string, object>>>();
                    if (int.Parse(list[0]["OrderStatus"].ToString()) == (int)E_PREORDER_STATE.待确认)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Shortcut used by the polling path, where the order did not come through manual
        /// confirmation, so isFromConfirmed is passed as false.
        /// </summary>
        protected bool HandleOrderData(string orderid, E_GETWEBORDER_MANNER manner, XmlNodeList nodes, bool needSongDan)
        {
            return HandleOrderData(orderid, manner, nodes, needSongDan, false);
        }



        /// <summary>
        /// 获取微信外卖提醒文字
        /// </summary>
        /// <returns>提示信息</returns>
        protected string GetAlertWeiXInWaiMaiOrderContent()
        {
            var content = "";

            // 微信外卖订单
            var sqlwx = "SELECT Count(OrderId) AS c FROM OrderWaiMaiAddress with(nolock) WHERE hasAccept = 0 AND hasRefused = 0 AND IFNULL(Source,0) = 0";
            // Counts rows not yet accepted or refused whose Source is null or 0. A COUNT query
            // returns a row even when nothing matches, so a zero count still produces the message
            // with 0 in it.
            var ov = DataManager.Instance.ExecuteScalar(sqlwx);
            if (!Equals(null, ov))
            {
                if (!string.IsNullOrEmpty(content))
                {
                    content += "\r\n,";
                }

                content = "您有" + ov.ToString() + "笔微信外卖账单尚未处理";
            }

            return content;
        }

        /// <summary>
        /// 发送通知
        /// </summary>
        /// <param name="type"></param>
        /// <param name="orderID"></param>
        protected void SendWXNotice(int type, string orderID)
        {
            // Looks in history first and falls back to the current order; if neither has the
            // order, no notice is sent.
            var irow = QianTai.GetHisOrderInfo(orderID);
            if (Equals(null, irow))
                irow = QianTai.GetOrderInfo(orderID);
            if (Equals(null, irow))
                return;

            // Only orders flagged IsFromWeb are notified. OrderShiJiMoney and StoreID are parsed
            // without a catch, so bad values throw to the caller.
            if (!CommonTool.ConvertToBool(irow["IsFromWeb"]))
                return;

            var data = new WeiXinNotice<int, string, decimal, string, string, int>(type, irow["OrderCode"].ToString(),
                decimal.Parse(irow["OrderShiJiMoney"].ToString()), irow["BAK2"].ToString(), "", int.Parse(irow["StoreID"].ToString()));

            var sData = data.Serialize();

            var res = new ResponsedResult();
            // Posts at most three times and stops at the first response whose Result is true;
            // after three failures the notice is dropped silently.
            for (var i = 1; !res.Result && i <= 3; i++)
            {
                res = WebTool.PostHttp(Settings.WeiXinUrl + "/AjaxHandler.ashx?methodName=SendForQianTai", sData);
            }
        }


        /// <summary>
        /// 检查套餐完整
        /// </summary>
        protected bool JudgePackageDish(List<Dictionary<string, object>> dicOrderDishes, List<Dictionary<string, object>> dicOrderPackageDishes, out string errorMessage)
        {
            bool result = true;
            errorMessage = "";
            // Each dish flagged IsPackage must have at least one package detail whose
            // OrderZhuoTaiDishID equals its UID. Every failing package is named, comma-joined, in
            // errorMessage. An empty dish list returns true.
            foreach (var dish in dicOrderDishes)
            {
                if (CommonTool.ConvertToBool(dish["IsPackage"]))
                {
                    var found = false;
                    foreach (var packDish in dicOrderPackageDishes)
                    {
                        // Equals on boxed values needs the same runtime type as well as the same
                        // value, so a string UID never matches a numeric OrderZhuoTaiDishID.
                        if (Equals(packDish["OrderZhuoTaiDishID"], dish["UID"]))
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        if (!string.IsNullOrEmpty(errorMessage))
                        {
                            errorMessage += ",";
                        }
                        errorMessage += "套餐【" + dish["DishName"] + "】内无菜品";
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 判断账单支付金额是否合法
        /// </summary>
        protected bool JudgeFinishOrder(Dictionary<string, object> orderInfo, List<Dictionary<string, object>> dicOrderJieSuans)
        {
            // A null order or null payment list is treated as not payable rather than throwing.
            if ((orderInfo == null) || (dicOrderJieSuans == null))
            {
                return false;
            }
            // The total and each payment are passed through DecimalMoneyFormatter before
            // comparing, so both sides are rounded the same way. For example, a total of 100 with
            // payments 60 and 40 returns true, while 60 and 30 returns false.
            var orderShiJiMoney = decimal.Parse(Formatter.DecimalMoneyFormatter(decimal.Parse(orderInfo["OrderShiJiMoney"].ToString())));

            var sumOfPay = 0.0M;
            foreach (var payInfo in dicOrderJieSuans)
            {
                sumOfPay += decimal.Parse(Formatter.DecimalMoneyFormatter(decimal.Parse(payInfo["ShiShouMoney"].ToString())));
            }

            // Exact equality is required: overpaying fails just like underpaying. An empty payment
            // list sums to 0 and passes only for a zero total.
            return (orderShiJiMoney == sumOfPay);
        }

        /// <summary>
        /// 获取、账单信息、处理账单
        /// </summary>
        /// <param name="orderid">收银系统订单ID</param>
        /// <param name="manner">获取方式</param>
        /// <returns>可处理账单数量</returns>
        public static int GetAndHandleOrderData(string orderid, E_GETWEBORDER_MANNER manner)
        {
            // 可处理账单数量
            int result = 0;

            var retryTimes = 1;
            var orderString = "";

            // Tries the download up to three times and stops at the first non-empty reply;
            // GetWebOrders returns null on any network error.
            for (; retryTimes <= 3; retryTimes++)
            {
                orderString = GetWebOrders();

                if (!string.IsNullOrEmpty(orderString))
                    break;
            }

            // No reply after three tries returns 0 without touching any order.
            if (string.IsNullOrEmpty(orderString))
            {
                return result;
            }

            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(orderString);

                var nodes = doc.DocumentElement.ChildNodes;
                // The returned count is the number of order nodes in the reply, set after
                // handling, so orders that failed inside HandleAllServerOrders are still counted.
                // A LoadXml failure leaves the result at 0.
                if (nodes.Count > 0)
                {
                    HandleAllServerOrders(doc, manner);
                }

                // 可处理账单数量
                result = nodes.Count;
            }
            catch (Exception ex)
            {
                Log.WriteLog("WebOrderHandler  GetAndHandleOrderData():" + manner.ToString() + "\r\n" + ex.ToString());
            }

            return result;
        }


        /// <summary>
        /// Opens its own connection for the schema check and closes it in finally even if table
        /// creation throws.
        /// </summary>
        public void CreateWXOrderTable()
        {
            var conn = DataManager.Instance.GetConnection();
            var cmd = conn.CreateCommand();

            try
            {
                CreateWXOrderTable(cmd);
            }
            finally
            {
                DataManager.Instance.CloseConnection(conn);
            }
        }

        /// <summary>
        /// 保存已处理微信账单表
        /// </summary>
        protected void CreateWXOrderTable(IDbCommand cmd)
        {
            var isTableExist = false;
            var sqlIsWXOrderTableExist = "SELECT count(*) C FROM sqlite_master WHERE type='table' AND name='WXOrder'";
            // The existence check reads sqlite_master by default and the system catalog when
            // UsingSqlServer is set, so the same code serves both stores.
            if (DataManager.UsingSqlServer)
            {
                sqlIsWXOrderTableExist = "SELECT count(*) FROM dbo.sysobjects WHERE id = OBJECT_ID(N'[WXOrder]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1";
            }
            if (Convert.ToInt32(DataManager.Instance.ExecuteScalar(cmd, sqlIsWXOrderTableExist)) > 0)
            {
                isTableExist = true;
            }
            // A new table is created with ParentID already present; only an existing table needs
            // the column check below.
            if (!isTableExist)
            {
                var sqlCreateWXOrderTable = "CREATE TABLE WXOrder (OrderID     VARCHAR (32)  NOT NULL,ParentID     VARCHAR (32)  NOT NULL,AddTime     DATETIME   NOT NULL)";

                DataManager.Instance.ExecuteNonQuery(cmd, sqlCreateWXOrderTable);
            }
            else
            {
                // On SQLite the check looks for the text ParentID in the table's stored CREATE
                // statement, which adds the column once to tables created without it; the column
                // is nullable so existing rows stay valid.
                var sqlstrB = "select count(*) from sqlite_master where name = 'WXOrder' and sql like '%ParentID%'";
                if (DataManager.UsingSqlServer)
                {
                    sqlstrB = "SELECT  count(*) FROM  syscolumns WHERE id = OBJECT_ID('WXOrder') AND name = 'ParentID' ";
                }
                if (Convert.ToInt32(DataManager.Instance.ExecuteScalar(cmd, sqlstrB)) <= 0)
                {
                    sqlstrB = "ALTER TABLE WXOrder ADD  ParentID  varchar(32) NULL";
                    DataManager.Instance.ExecuteNonQuery(cmd, sqlstrB);
                }
            }
        }
        /// <summary>
        /// Wraps the check in the shared DataManager lock and always closes its own connection,
        /// even when the query throws.
        /// </summary>
        protected bool JudgeWeiXinOrder(string orderid)
        {
            lock (DataManager.GetLockedDataObject())
            {
                var conn = DataManager.Instance.GetConnection();
                var cmd = conn.CreateCommand();

                try
                {
                    return JudgeWeiXinOrder(cmd, orderid);
                }
                finally
                {
                    DataManager.Instance.CloseConnection(conn);
                }
            }
        }
        /// <summary>
        /// Returns true when WXOrder already holds a row for this order ID, meaning it was recorded
        /// as processed. The table is ensured first so the query never meets a missing table.
        /// </summary>
        protected bool JudgeWeiXinOrder(IDbCommand cmd, string orderid)
        {
            CreateWXOrderTable(cmd);

            var result = false;
            // The command object is reused by the caller, so leftover parameters are cleared
            // before the new text runs; single quotes are doubled to keep the ID inside the SQL
            // string literal.
            cmd.Parameters.Clear();
            cmd.CommandText = String.Format("SELECT count(*) C FROM WXOrder WHERE OrderID='{0}'", orderid?.Replace("'", "''"));

            var dr = cmd.ExecuteReader();

            if (dr.Read())
            {
                if (dr.GetInt32(0) > 0)
                {
                    result = true;
                }
            }

            // The reader is closed before returning, because the same command and connection are
            // used for later statements.
            dr.Close();

            return result;
        }
        /// <summary>
        /// Inserts the processed order with its parent ID and the current time, then deletes rows
        /// whose AddTime is two days old or older. The fixed-width, largest-unit-first time format
        /// keeps text comparison in time order. Running at any moment therefore removes every row
        /// stamped at or before the same clock time two days earlier.
        /// </summary>
        protected void RecordWeiXinOrder(IDbCommand cmd, string orderid, string parentID = "")
        {
            CreateWXOrderTable(cmd);
            var sql = "INSERT INTO WXOrder(OrderID,ParentID,AddTime) VALUES('{0}','{1}','{2}')";
            sql = string.Format(sql, orderid?.Replace("'", "''"), parentID?.Replace("'", "''"), DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));

            DataManager.Instance.ExecuteNonQuery(cmd, sql);

            //删除过时的记录
            sql = "DELETE FROM WXOrder WHERE AddTime <= '" + DateTime.Now.AddDays(-2).ToString("yyyy-MM-ddTHH:mm:ss") + "'";
            sql = string.Format(sql);
            DataManager.Instance.ExecuteNonQuery(cmd, sql);
        }

        /// <summary>
        /// Posts to the server's single-order update method with the user's encrypted cookie and a
        /// fixed date string as body. It has a 10 second timeout. The response is read and
        /// discarded, and any failure is only logged, so callers cannot tell whether it succeeded.
        /// </summary>
        protected void UpdateOrderFromServer(string orderKey)
        {
            try
            {
                var url = Settings.ServerUrl + "/AjaxHandler.ashx?methodName=UpdateWXOrderSingleHandler&orderID=" + orderKey;

                var data = "2000-01-01 00:00:00";

                var req = System.Net.WebRequest.Create(url);
                req.Timeout = 10000;

                req.Method = "Post";
                req.Headers.Add("cookie", UserManager.EncryptedUserCookie);
                using (var reqStream = req.GetRequestStream())
                {
                    var postData = System.Text.Encoding.UTF8.GetBytes(data);
                    reqStream.Write(postData, 0, postData.Length);
                    reqStream.Close();
                }
                using (var res = (HttpWebResponse)req.GetResponse())
                {
                    using (var sr = new StreamReader(res.GetResponseStream(), System.Text.Encoding.UTF8))
                    {
                        // Reading the body to the end makes sure the whole response is consumed
                        // before the using blocks dispose it.
                        sr.ReadToEnd().ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("WebOrderHandler UpdateOrderFromServer():\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// 确认微信账单已处理结束(不更新微信账单处理表，客户端关闭后从服务器删除)
        /// </summary>
        public void DeleteWeiXinOrder()
        {
            // Same request shape as UpdateOrderFromServer, but no Timeout is set, so the
            // HttpWebRequest default of 100 seconds applies.
            try
            {
                var url = Settings.ServerUrl + "/AjaxHandler.ashx?methodName=DeleteWXOrderHandler";

                var data = "2000-01-01 00:00:00";
                var req = System.Net.WebRequest.Create(url);
                req.Method = "Post";
                req.Headers.Add("cookie", UserManager.EncryptedUserCookie);
                using (var reqStream = req.GetRequestStream())
                {
                    var postData = System.Text.Encoding.UTF8.GetBytes(data);
                    reqStream.Write(postData, 0, postData.Length);
                    reqStream.Close();
                }
                using (var res = (HttpWebResponse)req.GetResponse())
                {
                    using (var sr = new StreamReader(res.GetResponseStream(), System.Text.Encoding.UTF8))
                    {
                        sr.ReadToEnd().ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("WebOrderHandler DeleteWeiXinOrder():" + ex.ToString());
            }
        }

        /// <summary>
        /// 取回来的格式为：<?xmlversion="1.0"?><OrderList type="0"><WX170203152322028></WX170203152322028></OrderList>
        /// </summary>
        /// <returns></returns>
        public static string GetWebOrders()
        {
            // Stays null unless the whole response is read, so any exception, including a timeout,
            // leads to a null return, which GetAndHandleOrderData treats as "retry".
            string result = null;
            try
            {
                string url = Settings.ServerUrl + "/AjaxHandler.ashx?methodName=GetNoHandledWXOrderInfoHandler&oldString=1";

                var data = "2000-01-01 00:00:00";
                var req = System.Net.WebRequest.Create(url);
                // A 20 second timeout per attempt means a failed three-try fetch in
                // GetAndHandleOrderData can block for about a minute.
                req.Timeout = 20000;
                req.Method = "Post";
                req.Headers.Add("cookie", UserManager.EncryptedUserCookie);
                using (var reqStream = req.GetRequestStream())
                {
                    var postData = System.Text.Encoding.UTF8.GetBytes(data);
                    reqStream.Write(postData, 0, postData.Length);
                    reqStream.Close();
                }
                using (var res = (HttpWebResponse)req.GetResponse())
                {
                    using (var sr = new StreamReader(res.GetResponseStream(), System.Text.Encoding.UTF8))
                    {
                        result = sr.ReadToEnd().ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("GetWebOrders():\r\n" + ex.ToString());
                return result;
            }

            return result;
        }

        /// <summary>
        /// Manual refresh. RetryGetOrder runs on a pool thread at the same time as the synchronous
        /// steps below, then every enabled source is queried in turn. Only the server orders and
        /// four third-party sources feed the count shown to the user; the KouBei and preorder
        /// queries run without being counted.
        /// </summary>
        public static void GetWebOrderManual()
        {
            // The queued work is not awaited, so it may still be running, or not yet started, when
            // the result message is shown.
            ThreadPool.QueueUserWorkItem(h => { WeiXinOrderHandler.Instance.RetryGetOrder(); });
            var result = GetAndHandleOrderData("", E_GETWEBORDER_MANNER.手动获取);
            WeiXinOrderHandler.Instance.QueryHasPayOrder();
            WeiXinOrderHandler.QueryWeiXinPreordainOrder();
            WeiXinOrderHandler.QueryWeiXinPreorderDish();



            // KouBei paid orders are queried only when a KouBeiToken local parameter is set.
            if (!string.IsNullOrEmpty(Settings.GetLocalParamValue("KouBeiToken", "")))
            {
                KouBei.KouBeiAfterPayHandler.Instance.QueryHasPayKouBeiOrder();
            }

            if (Settings.GetSystemConfig("IsAllowPreorderOnline", "0").Equals("1") || Settings.GetSystemConfig("EnableNewPreordain", "0").Equals("1"))
                PreorderDataHandler.GetDataOnline(E_PREORDER_MANNER.手动);


            var resultShangYou = 0;
            if (!string.IsNullOrEmpty(Settings.GetLocalParamValue("ShangYouStoreID", "")))
                resultShangYou = ThirdOrderFactory.GetInstance(E_THIRD_DEVELOPER.商有).GetAndHandleOrderData(E_GET_ORDER_MANNER.手动);

            var resultQiMai = 0;
            if (Settings.GetSystemConfig("IsQiMaiReadCardConsume", "0").Equals("1"))
                resultQiMai = ThirdOrderFactory.GetInstance(E_THIRD_DEVELOPER.企迈).GetAndHandleOrderData(E_GET_ORDER_MANNER.手动);

            //喜姐
            var resultXiJie = 0;
            if (Settings.GetSystemConfig("IsUseXiJie", "0").Equals("1"))
                resultXiJie = ThirdOrderFactory.GetInstance(E_THIRD_DEVELOPER.喜姐).GetAndHandleOrderData(E_GET_ORDER_MANNER.手动);

            //再惠
            var resultZaiHui = 0;
            if (CommonTool.IsUseZaiHuiOldVersion)
            {
                resultZaiHui = ThirdOrderFactory.GetInstance(E_THIRD_DEVELOPER.再惠).GetAndHandleOrderData(E_GET_ORDER_MANNER.手动);
                (ThirdOrderFactory.GetInstance(E_THIRD_DEVELOPER.再惠) as Com.Dalvedex.API.ZaiHui.ZaiHuiOrderHandler).GetAndHandlePayData(E_GET_ORDER_MANNER.手动);
            }

            // The text is built by concatenation. For example, 2 server orders and 1 ZaiHui order
            // give "获取到2个账单1个再惠账单". A source with a zero count adds nothing.
            if (result > 0 || resultShangYou > 0 || resultZaiHui > 0 || resultQiMai > 0||resultXiJie>0)
            {
                var alertText = "获取到";
                alertText += result > 0 ? result.ToString() + "个账单" : "";
                if (resultZaiHui > 0)
                {
                    if (string.IsNullOrWhiteSpace(alertText))
                        alertText += ",";

                    alertText += resultZaiHui.ToString() + "个再惠账单";
                }
                if (resultShangYou > 0)
                {
                    if (string.IsNullOrWhiteSpace(alertText))
                        alertText += ",";

                    alertText += resultShangYou.ToString() + "个商友账单";
                }

                if (resultQiMai > 0)
                {
                    if (string.IsNullOrWhiteSpace(alertText))
                        alertText += ",";

                    alertText += resultQiMai.ToString() + "个企迈账单";
                }
                if (resultXiJie > 0)
                {
                    if (string.IsNullOrWhiteSpace(alertText))
                        alertText += ",";

                    alertText += resultXiJie.ToString() + "个喜姐账单";
                }
               
                // The text goes to the desktop page as the argument of setWXOrderResult inside a
                // single-quoted JavaScript string.
                DesktopInterop.LoadUrl("javascript:" + "setWXOrderResult" + "('" + alertText + "')");
            }
            else
            {
                DesktopInterop.LoadUrl("javascript:" + "setWXOrderResult" + "('" + "服务器没有未处理的账单" + "')");
            }
        }


        /// <summary>
        /// 处理服务器的订单
        /// </summary>
        protected static void HandleAllServerOrders(XmlDocument doc, E_GETWEBORDER_MANNER manner)
        {
            // Runs every order of one download under lockObj. Each order has its own try block, so
            // one failing order is logged and the loop moves on to the next.
            lock (lockObj)
            {
                foreach (XmlNode nodeOrder in doc.DocumentElement.ChildNodes)
                {
                    var orderid = "";

                    try
                    {
                        // The handler is chosen per order: a non-empty batch number selects the
                        // KouBei after-pay handler, anything else the WeiXin handler.
                        WebOrderHandler handler = null;

                        // 是否同一批次账单
                        var isKouBeiOrder = IsKouBeiOrder(nodeOrder.ChildNodes);
                        if (isKouBeiOrder)
                        {
                            handler = KouBei.KouBeiAfterPayHandler.Instance;
                        }
                        else
                        {
                            handler = WeiXinOrderHandler.Instance;
                        }

                        // Kept outside the per-order work so the catch block can name the node
                        // that failed.
                        orderid = nodeOrder.Name;

                        // Replace removes every "WX" and "KB" anywhere in the node name, not only
                        // a prefix. For example, "WX170203152322028" becomes "170203152322028".
                        var mOrderKey = nodeOrder.Name.Replace("WX", "").Replace("KB", "");
                        // Confirmation is checked before the KouBei branch, so a KouBei order
                        // awaiting confirmation is also only recorded here and is not accepted
                        // until it is confirmed.
                        if ((Settings.GetSystemConfig("IsConfirmNoCashedWXOrder", "0").Equals("1")) && NeedConfirmOrderInfo(nodeOrder))
                        {
                            //需要确认时，记录数据，调用户确认
                            handler.RecordNeedConfirmOrder(nodeOrder);

                            // When enabled, the bound table is looked up and matching users are
                            // notified through the local message center; an unknown table skips
                            // the notification.
                            if (Settings.GetSystemConfig("IsPushToAppWhenReceivedNoConfirmedOrder", "0").Equals("1"))
                            {
                                var id = GetZhuoTaiID(nodeOrder.ChildNodes);

                                var zhuoTai = QianTai.GetBaseZhuoTai(id);

                                if (!Equals(null, zhuoTai))
                                {
                                    var tmlcID = zhuoTai.TMLCID;
                                    var safeID = id?.Replace("'", "''");
                                    var safeTmlcID = tmlcID?.Replace("'", "''");
                                    // SQL AND binds tighter than OR, so this selects users whose
                                    // ZhuoTaiIDs contain the table ID but whose TMLCIDs do not
                                    // contain the table's TMLCID, or the reverse: exactly one of
                                    // the two matches. LIKE with % on both sides is a substring
                                    // test, so an ID contained in a longer ID also matches.
                                    var bUserZhuoTai = DataManager.Instance.ExecuteQueryReturnTable("SELECT BaseZhuoTaiRelatedUser.UID, SysGroupUser.UserID FROM BaseZhuoTaiRelatedUser JOIN SysGroupUser ON SysGroupUser.UID = BaseZhuoTaiRelatedUser.UserID WHERE(BaseZhuoTaiRelatedUser.ZhuoTaiIDs LIKE '%" + safeID + "%') AND(BaseZhuoTaiRelatedUser.TMLCIDs NOT LIKE '%" + safeTmlcID + "%') OR(BaseZhuoTaiRelatedUser.ZhuoTaiIDs NOT LIKE '%" + safeID + "%') AND(BaseZhuoTaiRelatedUser.TMLCIDs LIKE '%" + safeTmlcID + "%')", null);

                                    var notice = new MessageCenterNotice<string, string>("neworder ", mOrderKey);
                                    foreach (DataRow row in bUserZhuoTai.Rows)
                                    {
                                        Com.Dalvedex.Common.WebTool.PostHttp("http://" + Com.Dalvedex.Common.Settings.GetLocalSetting<string>("LocalMessageCenterUrl", "127.0.0.1:8088") + "/?methodName=SendMessage&userID=" + row["UserID"]?.ToString(), notice.Serialize());
                                    }
                                }
                            }

                        }
                        else if (isKouBeiOrder)
                        {
                            // 增加口碑账单逻辑
                            // 增加自动退单
                            var zhuoTaiInfo = QianTai.GetOrderZhuoTaiBaseZhuoTaiID(GetZhuoTaiID(nodeOrder.ChildNodes));
                            // When the table has no current order, the KouBei key itself stands in
                            // as the table order ID passed to JudgeAcceptOrder and AcceptOrder.
                            var zhuotaiOrderID = mOrderKey;
                            var zhuotaiName = "";
                            if (!Equals(null, zhuoTaiInfo))
                            {
                                zhuotaiOrderID = zhuoTaiInfo["OrderID"].ToString();
                                zhuotaiName = zhuoTaiInfo["ZhuoTaiName"].ToString();
                            }

                            // A rejected check skips the order with a log entry and a message but
                            // sends no refusal to the server.
                            if (!KouBei.KouBeiAfterPayManager.Instance.JudgeAcceptOrder(mOrderKey, zhuotaiOrderID))
                            {
                                Log.WriteLog("WebOrderHandler handleAllServerOrders():口碑账单(" + mOrderKey + ")接单失败，\r\n原因：与已存在账单关联的口碑账单不一致，不能再加菜" + zhuotaiName);
                                DesktopInterop.ShowMessage("口碑账单(" + mOrderKey + ")接单失败，\r\n原因：与已存在账单关联的口碑账单不一致，不能再加菜");
                                continue;
                            }

                            var batchNo = GetOrderBatchNo(nodeOrder.ChildNodes);
                            // For example, key "123" with batch "2" gives "123_2". This combined
                            // key is what UpdateOrderFromServer receives after a refusal.
                            var orderKey = string.IsNullOrWhiteSpace(batchNo) ? mOrderKey : mOrderKey + "_" + batchNo;
                            // A sold-out dish makes the order be refused as SELL_OUT. The server
                            // copy is updated only when that refusal succeeds; either way the
                            // order is skipped.
                            if (!CheckGuQingDishes(nodeOrder.ChildNodes))
                            {
                                Log.WriteLog("WebOrderHandler HandleAllServerOrders():口碑账单(" + mOrderKey + ")菜品已售完");

                                string error;
                                if (KouBei.KouBeiAfterPayManager.Instance.RefuseOrder(mOrderKey, batchNo, "SELL_OUT", "菜品售完", out error))
                                {
                                    KouBei.KouBeiAfterPayHandler.Instance.UpdateOrderFromServer(orderKey);
                                }

                                continue;
                            }

                            string acceptMsg;
                            // Only a successful accept goes on to local handling, with needSongDan
                            // true and the stripped node name as key.
                            if (KouBei.KouBeiAfterPayManager.Instance.AcceptOrder(mOrderKey, batchNo, zhuotaiOrderID, out acceptMsg))
                            {
                                handler.HandleOrderData(nodeOrder.Name.Replace("WX", "").Replace("KB", ""), manner, nodeOrder.ChildNodes, true);
                            }
                            else
                            {
                                Log.WriteLog("WebOrderHandler handleAllServerOrders():口碑账单(" + nodeOrder.Name.Replace("WX", "").Replace("KB", "") + ")接单失败，\r\n原因：" + acceptMsg);
                                DesktopInterop.ShowMessage("口碑账单(" + nodeOrder.Name.Replace("WX", "").Replace("KB", "") + ")接单失败，\r\n原因：" + acceptMsg);
                                var error = "";
                                // A failed accept is refused with OTHER_REASON, and again the
                                // server copy is updated only when the refusal itself succeeds.
                                if (KouBei.KouBeiAfterPayManager.Instance.RefuseOrder(mOrderKey, batchNo, "OTHER_REASON", "其他原因", out error))
                                {
                                    KouBei.KouBeiAfterPayHandler.Instance.UpdateOrderFromServer(orderKey);
                                }
                            }
                        }
                        else
                        {
                            // 以非同一批次形式接受账单
                            handler.HandleOrderData(mOrderKey, manner, nodeOrder.ChildNodes, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The logged order ID is the raw node name, still including any "WX" or
                        // "KB" prefix.
                        Log.WriteLog("HandleAllServerOrders():\r\n" + ex.ToString() + "\n问题账单:" + orderid);
                    }
                }
            }
        }

        /// <summary>
        /// Replays an order stored in HandlingWeiXinOrder under the given UID, using lockObj like
        /// the polling path. It returns false when the record is missing, its XML cannot be loaded,
        /// or a KouBei check fails.
        /// </summary>
        public static bool HandleToBeConfirmedOrderNow(string recordID, bool needSongDan)
        {
            lock (lockObj)
            {
                // Single quotes in recordID are doubled so the ID stays inside the SQL string
                // literal.
                var sql = "SELECT OrderID,OrderDetail,ZhuoTaiID FROM HandlingWeiXinOrder with(nolock) WHERE UID = '" + recordID?.Replace("'", "''") + "'";
                var data = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
                if (!Equals(null, data) && data.Rows.Count > 0)
                {
                    var doc = new XmlDocument();
                    try
                    {
                        // OrderDetail must hold a full XML document; its root's children are the
                        // same order nodes the polling path passes to handlers.
                        doc.LoadXml(data.Rows[0]["OrderDetail"].ToString());
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog("WebOrderHandler HandleToBeConfirmedOrderNow():LoadXml\r\n" + ex.ToString());
                        return false;
                    }
                    var nodes = doc.DocumentElement.ChildNodes;

                    // 是否微信订单
                    if (!IsKouBeiOrder(nodes))
                    {
                        // Non-KouBei orders go straight to the WeiXin handler with manner 手动确认 and
                        // isFromConfirmed true, and its result is returned as is.
                        return WeiXinOrderHandler.Instance.HandleOrderData(data.Rows[0]["OrderID"].ToString(), E_GETWEBORDER_MANNER.手动确认, nodes, needSongDan, true);
                    }

                    string acceptMsg;

                    // The stored OrderID is used as the KouBei key without appending the batch
                    // number.
                    var orderKey = data.Rows[0]["OrderID"].ToString();

                    //增加口碑账单逻辑
                    //增加自动退单
                    var zhuoTaiInfo = QianTai.GetOrderZhuoTaiBaseZhuoTaiID(data.Rows[0]["ZhuoTaiID"].ToString());
                    var zhuotaiOrderID = orderKey;
                    var zhuotaiName = "";
                    if (!Equals(null, zhuoTaiInfo))
                    {
                        zhuotaiOrderID = zhuoTaiInfo["OrderID"].ToString();
                        zhuotaiName = zhuoTaiInfo["ZhuoTaiName"].ToString();
                    }

                    if (!KouBei.KouBeiAfterPayManager.Instance.JudgeAcceptOrder(orderKey, zhuotaiOrderID))
                    {
                        Log.WriteLog("WebOrderHandler HandleToBeConfirmedOrderNow():口碑账单(" + orderKey + ")接单失败，\r\n原因：与已存在账单关联的口碑账单不一致，不能再加菜" + zhuotaiName);
                        DesktopInterop.ShowMessage("口碑账单(" + orderKey + ")接单失败，\r\n原因：与已存在账单关联的口碑账单不一致，不能再加菜");
                        return false;
                    }

                    var batchNo = GetOrderBatchNo(nodes);

                    // Unlike HandleAllServerOrders, a sold-out order here only shows a message and
                    // returns false; RefuseOrder is not called.
                    if (!CheckGuQingDishes(nodes))
                    {
                        Log.WriteLog("WebOrderHandler HandleToBeConfirmedOrderNow():口碑账单(" + orderKey + ")菜品售完");
                        DesktopInterop.ShowMessage("口碑账单(" + orderKey + ")接单失败，\r\n原因：菜品已售完");

                        return false;
                    }

                    // A failed accept likewise returns false after a message, with no refusal sent
                    // and no server update.
                    if (KouBei.KouBeiAfterPayManager.Instance.AcceptOrder(orderKey, batchNo, zhuotaiOrderID, out acceptMsg))
                    {
                        return KouBei.KouBeiAfterPayHandler.Instance.HandleOrderData(orderKey, E_GETWEBORDER_MANNER.手动确认, nodes, needSongDan, true);
                    }
                    else
                    {
                        Log.WriteLog("WebOrderHandler HandleToBeConfirmedOrderNow():口碑账单(" + orderKey + ")接单失败，\r\n原因：" + acceptMsg);
                        DesktopInterop.ShowMessage("口碑账单(" + orderKey + ")接单失败，\r\n原因：" + acceptMsg);

                        return false;
                    }

                }

                return false;
            }
        }
        /// <summary>
        /// Returns false when the combined quantity of any dish in the order exceeds its remaining
        /// count in the sold-out list. Dishes not in that list are unlimited.
        /// </summary>
        public static bool CheckGuQingDishes(XmlNodeList nodes)
        {
            List<Dictionary<string, object>> lstDish = null;
            List<Dictionary<string, object>> lstpackDish = null;
            // If a node name occurs more than once, the last node's list replaces the earlier one.
            foreach (XmlNode node in nodes)
            {
                string name = node.Name;
                if (name == "OrderZhuoTaiDish")//在这里面找菜
                {
                    lstDish = node.InnerText.Deserialize<List<Dictionary<string, object>>>();

                }
                else if (name == "OrderPackageDishDetail")//套餐内菜
                {
                    lstpackDish = node.InnerText.Deserialize<List<Dictionary<string, object>>>();
                }
            }

            var gudingdics = QianTai.GetGuQingList();
            // An empty sold-out list allows every order, so the dish nodes are never summed.
            if (gudingdics.Count <= 0)
            {
                return true;
            }
            var result = new SortedList<string, decimal>();
            if (lstDish != null)
            {
                // Quantities are summed per DishID across the order's dishes and package contents.
                // For example, DishID A with 2 in the order and 1 in a package totals 3.
                foreach (var dish in lstDish)
                {
                    if (result.ContainsKey(dish["DishID"].ToString()))
                    {
                        var num = decimal.Parse(dish["DishNum"].ToString());
                        var n1 = result[dish["DishID"].ToString()];
                        result[dish["DishID"].ToString()] = n1 + num;
                    }
                    else
                    {
                        var num = decimal.Parse(dish["DishNum"].ToString());
                        result[dish["DishID"].ToString()] = num;
                    }
                }
            }
            if (lstpackDish != null)
            {
                foreach (var dish in lstpackDish)
                {
                    if (result.ContainsKey(dish["DishID"].ToString()))
                    {
                        var num = decimal.Parse(dish["DishNum"].ToString());
                        var n1 = result[dish["DishID"].ToString()];
                        result[dish["DishID"].ToString()] = n1 + num;
                    }
                    else
                    {
                        var num = decimal.Parse(dish["DishNum"].ToString());
                        result[dish["DishID"].ToString()] = num;
                    }
                }
            }

            //这部分收尾工作，逐一进行比较

            if (result.Count <= 0)
            {
                return true;
            }
            // Continuing the example, a remaining DishNumber of 2 for A gives 3 > 2 and returns
            // false, while 3 would pass because equality is allowed.
            foreach (var id in result.Keys)
            {
                if (gudingdics.ContainsKey(id))
                {
                    if (result[id] > Convert.ToDecimal(gudingdics[id]["DishNumber"].ToString()))
                    {
                        return false;
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// 根据服务器账单同步本地电脑账单
        /// </summary>
        public static void HandleWeiXinByTimer(bool isSystemGet = false)
        {
            // 登录之后才有效
            if (!(UserManager.IsLogin)) { return; }

            // 在线模式且拉取微信账单
            if (!(UserManager.IsLoginOnLine
                && Equals(Settings.GetLocalSetting<string>("useweixin", "0"), "1"))) { return; }

            //如果有新的自动轮询间隔时间，若自动轮询时位于3分钟之内，则返回
            TimeSpan interval;
            {
                // The absolute time since LastHandledTime is taken, so a clock earlier than that
                // value still gives a positive span.
                var time = DateTime.Now;
                var timespan = new TimeSpan(time.Ticks);
                timespan = timespan.Subtract(new TimeSpan(LastHandledTime.Ticks));
                interval = timespan.Duration();
            }
            // Timer calls are skipped only when the query interval is at least one minute. Minutes
            // is the minutes component of the span, not its total, so a gap of 1 h 2 min gives 2
            // and is skipped too. isSystemGet bypasses the check entirely.
            if (!isSystemGet
                && interval.Minutes < 3
                && Settings.WxQueryInterval >= 60000)
            {
                return;
            }

            // Runs the same sources as the manual refresh, in sequence and uncounted. It does not
            // queue RetryGetOrder or query preorder dishes, but it adds the KouBeiOrderHandler
            // pull and the FeiMa queries.
            GetAndHandleOrderData("", E_GETWEBORDER_MANNER.轮询);

            WeiXinOrderHandler.Instance.QueryHasPayOrder();
            WeiXinOrderHandler.QueryWeiXinPreordainOrder();

            // With a KouBeiToken set, orders are pulled through KouBeiOrderHandler before paid
            // KouBei orders are queried.
            if (!string.IsNullOrEmpty(Settings.GetLocalParamValue("KouBeiToken", "")))
            {
                // 口碑账单
                KouBei.KouBeiOrderHandler.Instance.GetOrderManual();
                KouBei.KouBeiAfterPayHandler.Instance.QueryHasPayKouBeiOrder();

            }
            if (Equals(Settings.GetSystemConfig("IsAllowPreorderOnline", "0"), "1")
                || Equals(Settings.GetSystemConfig("EnableNewPreordain", "0"), "1"))
                PreorderDataHandler.GetDataOnline(E_PREORDER_MANNER.轮询);
            if (!string.IsNullOrEmpty(Settings.GetLocalParamValue("ShangYouStoreID", "")))
                ThirdOrderFactory.GetInstance(E_THIRD_DEVELOPER.商有).GetAndHandleOrderData(E_GET_ORDER_MANNER.轮询);

            if (Equals(Settings.GetSystemConfig("IsQiMaiReadCardConsume", "0"), "1"))
                ThirdOrderFactory.GetInstance(E_THIRD_DEVELOPER.企迈).GetAndHandleOrderData(E_GET_ORDER_MANNER.轮询);
            //喜姐
            if (Settings.GetSystemConfig("IsUseXiJie", "0").Equals("1"))
                ThirdOrderFactory.GetInstance(E_THIRD_DEVELOPER.喜姐).GetAndHandleOrderData(E_GET_ORDER_MANNER.轮询);

            //再惠
            if (CommonTool.IsUseZaiHuiOldVersion)
            {
                ThirdOrderFactory.GetInstance(E_THIRD_DEVELOPER.再惠).GetAndHandleOrderData(E_GET_ORDER_MANNER.轮询);
                (ThirdOrderFactory.GetInstance(E_THIRD_DEVELOPER.再惠) as Com.Dalvedex.API.ZaiHui.ZaiHuiOrderHandler).GetAndHandlePayData(E_GET_ORDER_MANNER.轮询);
            }

            // FeiMa orders and refund orders are pulled only when a FeiMaToken local parameter is
            // set.
            if (!string.IsNullOrEmpty(Settings.GetLocalParamValue("FeiMaToken", "")))
            {
                API.FeiMa.FeiMaOrderHandler.Instance.GetOrderManual();
                API.FeiMa.FeiMaOrderHandler.Instance.GetRefoundOrderManual();
            }
        }
    }
}
