/*
 * Pulls pending Koubei order notifications from the store server, records each order and its state
 * changes in the local KouBeiOrder table, and reports accept and status actions back to the Alipay
 * open platform. Incoming XML goes from GetOrders to HandleOrderNow under one static lock; a new
 * order is inserted and may go through AutoAcceptOrder. That path checks stock, accepts the order
 * remotely via AcceptKouBeiOrder and SyncState, then SetTableAndSongDan builds the local order,
 * dish and payment rows in one transaction. State changes on known orders follow the transition
 * tables built in SetupStateList, and refund states can run SetOrderRefund first. The shop ID and
 * app auth token arrive with notifications, are saved as local settings, and are read later by
 * CheckOrder and SyncState.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Aop.Api;
using Aop.Api.Request;
using Aop.Api.Response;
using Newtonsoft.Json;
using Com.Dalvedex.Print;
using System.Collections;
using Newtonsoft.Json.Linq;
using Com.Dalvedex.Business;
using System.Threading;

namespace Com.Dalvedex.API.KouBei
{
    /// <summary>
    /// The shared Instance is used internally for take-number generation and remote state sync, so
    /// those calls always use Instance's credentials even when a method runs on a separately
    /// constructed object.
    /// </summary>
    public class KouBeiOrderHandler
    {
        /// <summary>
        /// Static, so every instance, including the temporary one made in GetOrderManual, shares it
        /// and HandleOrderNow never runs on two notifications at once.
        /// </summary>
        private static readonly object lockObj = new object();

        /// <summary>
        /// Shared handler; AcceptKouBeiOrder and AutoAcceptOrder call through it rather than
        /// through the current object.
        /// </summary>
        public static KouBeiOrderHandler Instance = new KouBeiOrderHandler();

        #region 参数

        #region 订单状态集合

        /// <summary>
        /// Order-state transition table: key is the stored current state, value lists the states an
        /// incoming notification may move it to; an empty list makes the key a terminal state. A
        /// stored empty state is read as PUSH before the lookup.
        /// </summary>
        private Dictionary<string, List<string>> _orderStates;

        #endregion

        #region 支付状态集合

        /// <summary>
        /// Payment-state transition table, used the same way as _orderStates but for the PayState
        /// column; only states accepted by IsPayState are looked up here.
        /// </summary>
        private Dictionary<string, List<string>> _payStates;

        #endregion

        #region 生产 非正式

        /// <summary>
        /// Application ID passed to DefaultAopClient in SyncState and CheckOrder; replaced in the
        /// constructor for SIT and UAT environments.
        /// </summary>
        public string appId = "YOUR_APP_ID";

        /// <summary>
        /// Merchant signing key handed to DefaultAopClient for RSA2 request signatures; replaced in
        /// the constructor for SIT and UAT.
        /// </summary>
        public string merchant_private_key =
            "YOUR_MERCHANT_PRIVATE_KEY";


        /// <summary>
        /// Platform public key handed to DefaultAopClient for verifying responses; reassigned in
        /// the constructor for SIT and UAT.
        /// </summary>
        public string alipay_public_key =
            "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAlY5tIkGggeXCuflWpOQzEBfpN3XdKTqDR1W9rieQqPkOTDo7Us/B7CVE/7l86ieeLO+mGvXQvEa5K0J8nm3xwTPV+ZugZfOheXEBcRILEqatDbWISsygGDY2KwWmqe+EaiCYxu9glxIqvxcM7Wu+uaiZ/72CbjeTdkMjtAJr/xXoNAC/np5pYoxPTSsl/lIhSVat+hPjO2nr10qB2egNT1J/wWcIaBh3l2aFYUqnoFg1M3K5o3+hhOWgi4ps9Wleu8zUliBsnsJetPByOO1/lFWDzg7n+rdRRjbFwqEIaRR+SXyWrgkPSivb5DjpRXz4rTmHSUjpYChIQvUsWruckwIDAQAB";
        #endregion

        #endregion

        #region 构造函数

        /// <summary>
        /// Credentials are chosen once per object at construction, so a change of runtime
        /// environment only affects objects created afterwards.
        /// </summary>
        public KouBeiOrderHandler()
        {
            // Both sides are cast to int, so the comparison is on the underlying enum values.
            if((int)Settings.GetRuntimeEnvironment == (int)E_Runtime_Environment.SIT||
                (int)Settings.GetRuntimeEnvironment == (int)E_Runtime_Environment.UAT)
            {
                merchant_private_key =
                    "YOUR_SANDBOX_PRIVATE_KEY";
                alipay_public_key =
                    "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAlY5tIkGggeXCuflWpOQzEBfpN3XdKTqDR1W9rieQqPkOTDo7Us/B7CVE/7l86ieeLO+mGvXQvEa5K0J8nm3xwTPV+ZugZfOheXEBcRILEqatDbWISsygGDY2KwWmqe+EaiCYxu9glxIqvxcM7Wu+uaiZ/72CbjeTdkMjtAJr/xXoNAC/np5pYoxPTSsl/lIhSVat+hPjO2nr10qB2egNT1J/wWcIaBh3l2aFYUqnoFg1M3K5o3+hhOWgi4ps9Wleu8zUliBsnsJetPByOO1/lFWDzg7n+rdRRjbFwqEIaRR+SXyWrgkPSivb5DjpRXz4rTmHSUjpYChIQvUsWruckwIDAQAB";
                appId = "YOUR_SANDBOX_APP_ID";//沙箱APPID
            }
            // Must run before HandleOrderNow, which indexes both transition tables directly.
            SetupStateList();
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// Builds both transition tables. Example: an order stored as RECEIPT accepts DELIVER or
        /// FINISH, while a later CANCEL is not in its list and is ignored by HandleOrderNow.
        /// </summary>
        private void SetupStateList()
        {

            _orderStates = new Dictionary<string, List<string>>();

            //订单状态
            _orderStates.Add("PUSH", new List<string>() { "CANCEL", "CLOSE", "RECEIPT", "REJECT","FINISH" });
            // CANCEL, CLOSE, REJECT and FINISH have empty lists, so once an order reaches any of
            // them no further order-state notification changes it.
            _orderStates.Add("CANCEL", new List<string>());
            _orderStates.Add("CLOSE", new List<string>());
            _orderStates.Add("RECEIPT", new List<string> { "PREPARE", "DELIVER", "FINISH" });
            _orderStates.Add("REJECT", new List<string>());
            _orderStates.Add("PREPARE", new List<string>() { "DELIVER", "FINISH" });
            _orderStates.Add("DELIVER", new List<string>() { "FINISH" });
            _orderStates.Add("FINISH", new List<string>());

            // PUSH is the starting key here too; a stored empty PayState is read as PUSH in
            // HandleOrderNow.
            _payStates = new Dictionary<string, List<string>>();

            //支付状态
            _payStates.Add("PUSH", new List<string>() { "REFUND", "REFUND_CANCEL", "APPLY_REFUND", "REFUNDED", "REJECT_REFUND" });
            // REFUND and REFUNDED are terminal for payment state.
            _payStates.Add("REFUND", new List<string>());
            _payStates.Add("APPLY_REFUND", new List<string>() { "REFUND", "REFUND_CANCEL", "REFUNDED", "REJECT_REFUND" });
            // REFUND_CANCEL and REJECT_REFUND list themselves as well, so the same notification
            // repeated is applied again rather than skipped.
            _payStates.Add("REFUND_CANCEL", new List<string>() { "REFUND", "REFUND_CANCEL", "APPLY_REFUND", "REFUNDED", "REJECT_REFUND" });
            _payStates.Add("REFUNDED", new List<string>());
            _payStates.Add("REJECT_REFUND", new List<string>() { "REFUND", "REFUND_CANCEL", "APPLY_REFUND", "REFUNDED", "REJECT_REFUND" });

        }
        /// <summary>
        /// Exactly these five values are payment states; everything else, including PUSH, an empty
        /// string and ACCEPT_REFUND, is treated as an order state by callers.
        /// </summary>
        private bool IsPayState(string state)
        {
            return object.Equals(state, "REFUND") || object.Equals(state, "REFUND_CANCEL")
                || object.Equals(state, "APPLY_REFUND") || object.Equals(state, "REFUNDED")
                || object.Equals(state, "REJECT_REFUND");
        }
        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal; null becomes an
        /// empty string. Example: O'Neil becomes O''Neil.
        /// </summary>
        private static string EscapeSql(object value)
        {
            return value == null ? "" : value.ToString().Replace("'", "''");
        }
        /// <summary>
        /// Renders a numeric value with a period decimal separator regardless of the machine
        /// culture, so it can go unquoted into SQL. Non-numeric text makes Convert.ToDecimal throw;
        /// a null object gives 0.
        /// </summary>
        private static string SqlNumber(object value)
        {
            return Convert.ToDecimal(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// 处理订单通知
        /// </summary>
        /// <param name="notifyNode"></param>
        public void HandleOrderNow(XmlNode notifyNode)
        {
            // Held for the whole notification, including the database writes, the automatic accept
            // and the confirm call, so notifications are processed one at a time.
            lock (lockObj)
            {
                // A notification with no child elements is neither processed nor confirmed.
                if (notifyNode.ChildNodes.Count <= 0)
                {
                    return;
                }
                // Maps each child element name to the JSON object in its text; scalar fields are
                // read back as firstDic[name][name], while OrderInfo holds the order's fields
                // directly.
                Dictionary<string, Dictionary<string, object>> firstDic = new Dictionary<string, Dictionary<string, object>>();

                foreach (XmlNode singleNode in notifyNode.ChildNodes)
                {
                    string key = singleNode.Name;
                    // Each child's inner text must be a JSON object, otherwise deserialization
                    // fails and the exception propagates to the caller.
                    Dictionary<string, object> sdic = JsonTool.Deserialize<Dictionary<string, object>>(singleNode.InnerText);

                    // Add throws on a repeated element name, so each child name may appear once
                    // per notification.
                    firstDic.Add(key, sdic);

                }



                // Without a Notify_id the notification cannot be confirmed, so it is dropped with
                // no changes.
                if (!firstDic.ContainsKey("Notify_id"))
                {
                    return;
                }

                // Kept for ConfirmNotify at the end; every early return below leaves the
                // notification unconfirmed.
                string notifyID = firstDic["Notify_id"]["Notify_id"].ToString();

                string state = "";//订单状态或支付状态
                string actionRemark = "";
                // State is optional; an empty state is not a payment state, so for an existing
                // order it matches no transition and only the confirm runs.
                if (firstDic.ContainsKey("KouBei_Status"))
                {
                    state = firstDic["KouBei_Status"]["KouBei_Status"].ToString();
                }
                if (firstDic.ContainsKey("Action_Remark"))
                {
                    actionRemark = firstDic["Action_Remark"]["Action_Remark"].ToString();
                }

                // The token is refreshed whenever a notification carries a different one;
                // SyncState and CheckOrder read the stored KouBeiToken.
                if (firstDic.ContainsKey("AppAuthToken"))
                {

                    object tmpToken2 = firstDic["AppAuthToken"]["AppAuthToken"];
                    if (!object.Equals(null, tmpToken2))
                    {
                        // The stored value is compared with the trimmed token, but the untrimmed
                        // text is what gets saved.
                        if (!object.Equals(Settings.GetLocalParamValue("KouBeiToken", ""), tmpToken2.ToString().Trim()))
                        {
                            Settings.SetLocalParam("KouBeiToken", firstDic["AppAuthToken"]["AppAuthToken"].ToString());
                        }
                    }
                }

                string uid = "";

                // Only notifications with OrderInfo touch the KouBeiOrder table; others are just
                // confirmed, and the UI refresh then gets an empty uid.
                if (firstDic.ContainsKey("OrderInfo"))
                {
                    Dictionary<string, object> orderInfo = firstDic["OrderInfo"];

                    // OrderId is the platform order number and serves as UID both here and later
                    // as the local OrderInfo UID in SetTableAndSongDan.
                    uid = orderInfo["OrderId"].ToString();

                    // Decides between inserting a new order and applying a state transition to the
                    // existing row.
                    string sql = "SELECT * FROM KouBeiOrder WHERE UID = '" + EscapeSql(uid) + "'";

                    DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);

                    // First sighting of this order: insert it with the incoming state.
                    if (dt.Rows.Count <= 0)
                    {
                        // PUSH is stored as an empty state; later reads turn empty back into PUSH,
                        // so both mean the initial state.
                        if (object.Equals(state, "PUSH"))
                        {
                            state = "";
                        }
                        // The last seen shop ID is saved for CheckOrder, which sends it as
                        // shop_id.
                        string lastKoubei = Settings.GetLocalParamValue("KouBeiShopID", "");
                        if (!object.Equals(orderInfo["ShopId"], lastKoubei))
                        {
                            Settings.SetLocalParam("KouBeiShopID", orderInfo["ShopId"].ToString());
                        }
                        string orderState = "";
                        string payState = "";
                        // The single state value lands in either PayState or OrderState, leaving
                        // the other column empty.
                        if (IsPayState(state))
                        {
                            payState = state;
                        }
                        else
                        {
                            orderState = state;
                        }


                        // Orders without PayStyle are stored as ADVANCE_PAYMENT, which later
                        // drives table lookup, immediate settlement and refund handling.
                        string extUIDs = orderInfo.ContainsKey("PayStyle") ? orderInfo["PayStyle"].ToString() : "ADVANCE_PAYMENT";
                        // Placeholders {27} and {28} are reused for both the add and update user
                        // and time. OrderCode and RelatedOrderID start empty and NeedSupplement
                        // starts at 1; SetTableAndSongDan later fills the first two and clears the
                        // flag. Dish details, pay channels and ext info are stored as Base64, and
                        // AutoAcceptOrder and SetTableAndSongDan decode them again. PeopleNum must
                        // parse as an int and both times as dates, or the insert is never
                        // attempted.
                        sql = string.Format(@"INSERT INTO KouBeiOrder(UID, StoreID, BusinessType, DinnerType, OrderStyle, Channel, PeopleNum, TakeStyle, TakeNo, BillAmount,ReceiptAmount, TradeAmount, PayAmount, ServiceAmount, PackingAmount, OtherAmount, TableTime, OrderTime,UserMobile, Memo, DishDetail, MemberFlag, PayChannels,ExtInfo,ActionRemark,OrderState, PayState, AddUser, AddTime, UpdateUser,UpdateTime,OrderCode,NeedSupplement,RelatedOrderID,PayStyle,Bak1,Bak2) VALUES('{0}',{1},'{2}','{3}','{4}','{5}',{6},'{7}','{8}',{9},{10},{11},{12},{13},{14},{15},'{16}','{17}','{18}','{19}','{20}',{21},'{22}','{23}','{24}','{25}','{26}','{27}','{28}','{27}','{28}','',1,'','{29}','','')",
                    EscapeSql(uid), SqlNumber(orderInfo["StoreID"]), EscapeSql(orderInfo["BusinessType"]), EscapeSql(orderInfo["DinnerType"]), EscapeSql(orderInfo["OrderStyle"]), EscapeSql(orderInfo["Channel"]),
                    int.Parse(orderInfo["PeopleNum"].ToString()), EscapeSql(orderInfo["TakeStyle"]), EscapeSql(orderInfo["TakeNo"]), SqlNumber(orderInfo["BillAmount"]),
                    SqlNumber(orderInfo["ReceiptAmount"]), SqlNumber(orderInfo["TradeAmount"]), SqlNumber(orderInfo["PayAmount"]), SqlNumber(orderInfo["ServiceAmount"]),
                    SqlNumber(orderInfo["PackingAmount"]), SqlNumber(orderInfo["OtherAmount"]), DateTime.Parse(orderInfo["TableTime"].ToString()).ToString("yyyy-MM-ddTHH:mm:ss"), DateTime.Parse(orderInfo["OrderTime"].ToString()).ToString("yyyy-MM-ddTHH:mm:ss"),
                        EscapeSql(orderInfo["UserMobile"]), EscapeSql(orderInfo["Memo"]), EncryptorManager.EncodeBase64(JsonTool.Serialize(orderInfo["DishDetails"])), CommonTool.ConvertToBool(orderInfo["MemberFlag"]) == true ? 1 : 0,
                        EncryptorManager.EncodeBase64(JsonTool.Serialize(orderInfo["PayChannels"])),
                        EncryptorManager.EncodeBase64(orderInfo["ExtInfo"].ToString()), EscapeSql(actionRemark),
                        EscapeSql(orderState), EscapeSql(payState), UserManager.CurrentUserID, DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), EscapeSql(extUIDs));
                        // The row must exist before AutoAcceptOrder runs, because that method
                        // reloads the order from this table.
                        bool bResult = DataManager.Instance.ExecuteNonQuery(sql);

                        // A failed insert returns before ConfirmNotify, so the notification stays
                        // pending and is delivered again by a later GetOrders call.
                        if (!bResult)
                        {
                            return;
                        }
                        //预下单TakeNo不为空
                        string takeNo = "";
                        // A non-empty TakeNo from the platform counts as a pre-placed order and
                        // triggers automatic acceptance.
                        if (!object.Equals(null, orderInfo["TakeNo"]) && !string.IsNullOrEmpty(orderInfo["TakeNo"].ToString()))
                        {
                            takeNo = orderInfo["TakeNo"].ToString();
                        }
                        //符合条件自动接单
                        if (!string.IsNullOrEmpty(takeNo) || object.Equals(orderInfo["TakeStyle"], "NO") || object.Equals(orderInfo["TakeStyle"], "NO_BOOK"))
                        {
                            string errorMsg = "";
                            // Acceptance failures with a message are logged and shown, but
                            // processing goes on: the sound plays and the notification is still
                            // confirmed. An order already in RECEIPT returns false with no message
                            // and stays silent.
                            if (!AutoAcceptOrder(uid, takeNo, true, out errorMsg))
                            {
                                if (!string.IsNullOrEmpty(errorMsg))
                                {
                                    Log.WriteLog("KouBeiOrderHandler HandleOrderNow():口碑账单【" + uid + "】,原因：\r\n" + errorMsg);

                                    DesktopInterop.ShowMessage("口碑账单【" + uid + "】：\r\n" + errorMsg);
                                }


                            }

                        }
                        //声音
                        SoundManager.GetSoundPlayer().Sound(E_ORDER_SOUND.订单来了);

                    }
                    else
                    {
                        // Existing order: current stored states decide whether the incoming state
                        // is applied.
                        Dictionary<string, object> dataInfo = EntityTool.ToDictionary(dt.Rows[0]);

                        string currentOrderState = dataInfo["OrderState"].ToString();
                        string currentPayState = dataInfo["PayState"].ToString();

                        // An empty stored state means the initial PUSH state, matching the insert
                        // branch.
                        if (currentOrderState.Trim() == "")
                        {
                            currentOrderState = "PUSH";
                        }
                        if (currentPayState.Trim() == "")
                        {
                            currentPayState = "PUSH";
                        }
                        // Pay states go through _payStates and update PayState; all others go
                        // through _orderStates and update OrderState. Stored values must be keys
                        // of the matching table.
                        if (IsPayState(state))
                        {
                            //支付状态转移
                            if (_payStates[currentPayState].Contains(state))
                            {
                                // Only these two refund states run the local refund before
                                // PayState changes.
                                if (object.Equals(state, "REFUND") || object.Equals(state, "REFUNDED"))
                                {
                                    string errorMessage = "";
                                    // When the local refund fails, the log records it and the
                                    // method returns before updating PayState and before
                                    // confirming, so the notification is retried on a later fetch.
                                    if (!SetOrderRefund(uid, out errorMessage))
                                    {
                                        Log.WriteLog("【" + uid + "】退款失败，原因：" + errorMessage);
                                        return;
                                    }
                                }
                                // Disallowed transitions skip this update entirely but still reach
                                // ConfirmNotify below.
                                bool bResult = DataManager.Instance.ExecuteNonQuery("UPDATE KouBeiOrder SET PayState = '" + EscapeSql(state) + "',ActionRemark='" + EscapeSql(actionRemark) + @"',UpdateTime='" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + @"' WHERE UID = '" + EscapeSql(uid) + "'");
                                if (!bResult)
                                {
                                    return;
                                }
                            }
                        }
                        else
                        {
                            //订单状态转移
                            if (_orderStates[currentOrderState].Contains(state))
                            {
                                // Same pattern for order state: only a listed transition is
                                // written, and a failed write returns without confirming.
                                bool bResult = DataManager.Instance.ExecuteNonQuery("UPDATE KouBeiOrder SET OrderState = '" + EscapeSql(state) + "',ActionRemark='" + EscapeSql(actionRemark) + @"',UpdateTime='" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + @"' WHERE UID = '" + EscapeSql(uid) + "'");
                                if (!bResult)
                                {
                                    return;
                                }

                            }
                        }
                    }
                }

                // Marks the notification handled on the server; its bool result is ignored.
                ConfirmNotify(notifyID);

                // Asks the desktop tab to refresh the row for this order.
                DesktopInterop.LoadUrlSpecialType(E_TAB_TYPE.快软, "javascript:refreshOrderSpecify('" + uid + @"')");
            }
        }

        #endregion

        #region 外部工具

        /// <summary>
        /// Fetches every pending notification, not one order, and processes them in order.
        /// </summary>
        public void HandleOrderDataFromMq(string orderid)
        {
            string errorInfo = "";

            // An empty result covers both a server failure and no pending data; errorInfo is not
            // logged here.
            string retVal = GetOrders(out errorInfo);

            if (string.IsNullOrEmpty(retVal))
            {
                return;
            }

            // Any exception, from parsing or from a single notification, is logged and stops the
            // rest of the batch; unprocessed notifications stay pending on the server.
            try
            {
                XmlDocument xDoc = new XmlDocument();

                xDoc.LoadXml(retVal);

                XmlNodeList nodeList = xDoc.DocumentElement.ChildNodes;
                // Each child of the root element is one notification passed to HandleOrderNow.
                foreach (XmlNode notifyNode in nodeList)
                {
                    HandleOrderNow(notifyNode);
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("KouBeiOrderHandler  HandleOrderDataFromMq():\r\n" + e.ToString());
            }
        }
        /// <summary>
        /// 定时处理
        /// </summary>
        public void GetOrderFromTimer()
        {
            // Timer entry point; same flow as HandleOrderDataFromMq.
            string errorMsg;

            // Up to three HTTP attempts happen inside GetOrders before this returns.
            string retVal = GetOrders(out errorMsg);

            if (string.IsNullOrEmpty(retVal))
            {
                return;
            }

            try
            {
                XmlDocument xDoc = new XmlDocument();

                xDoc.LoadXml(retVal);

                XmlNodeList nodeList = xDoc.DocumentElement.ChildNodes;
                foreach (XmlNode notifyNode in nodeList)
                {
                    HandleOrderNow(notifyNode);
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("KouBeiOrderHandler  GetOrderFromTimer():\r\n" + e.ToString());
            }
        }
        /// <summary>
        /// 口碑账单手动定时
        /// </summary>
        public void GetOrderManual()
        {
            // A fresh handler is built, but HandleOrderNow still serializes on the static lock,
            // and acceptance calls go through Instance.
            KouBeiOrderHandler kouBeiOrderHandler = new KouBeiOrderHandler();

            string errorMsg;
            // Empty means the server failed or nothing is pending.
            string xmlOrders = kouBeiOrderHandler.GetOrders(out errorMsg);

            //服务器错误 或 返回结果为空
            if (string.IsNullOrEmpty(xmlOrders))
            {
                return;
            }

            XmlDocument xmlDoc = new XmlDocument();

            // Only parsing is guarded here; exceptions thrown while handling a notification below
            // reach this method's caller.
            try
            {
                xmlDoc.LoadXml(xmlOrders);
            }
            catch (Exception exception)
            {
                Log.WriteLog("KouBeiOrderHandler GetOrderManual():LoadXml\r\n" + exception.ToString());
                return;
            }

            // Each child of the root is one notification.
            XmlNodeList notifyNodeList = xmlDoc.DocumentElement.ChildNodes;

            if (notifyNodeList.Count > 0)
            {
                foreach (XmlNode node in notifyNodeList)
                {
                    kouBeiOrderHandler.HandleOrderNow(node);
                }
            }
        }

        /// <summary>
        /// 获取未处理的订单
        /// </summary>
        /// <param name="errorInfo"></param>
        /// <returns></returns>
        public string GetOrders(out string errorInfo)
        {
            // Attempt counter; the loop runs with values 1, 2 and 3, so at most three requests.
            int tryTimes = 1;



            string stringResult = "";

            errorInfo = "";

            // Server endpoint that returns notifications not yet confirmed through ConfirmNotify.
            string url = Settings.ServerUrl + @"/AjaxHandler.ashx?methodName=GetNoHandledKBOrderInfoHandler";

            // Retries only on transport failure; a successful response with a business error is
            // not retried.
            while (tryTimes <= 3)
            {
                ResponsedResult result = WebTool.GetHttp(url, true, "");

                // The first successful response ends the loop.
                if (result.Result)
                {
                    stringResult = result.Value.ToString();
                    break;
                }
                else
                {
                    // Overwritten on each failed attempt, so after three failures it holds the
                    // last error.
                    errorInfo = result.ErrorInfo;
                }


                ++tryTimes;
            }

            string xmlOrders = "";

            // Skipped when all attempts failed, leaving the empty result and the last transport
            // error.
            if (!string.IsNullOrEmpty(stringResult))
            {
                // The body is a JSON envelope; its Data carries the XML with the notifications.
                HandleResult handleResult = JsonTool.Deserialize<HandleResult>(stringResult);

                // A business failure yields an empty string with the server's message.
                if (!handleResult.CompleteSuccess)
                {
                    errorInfo = handleResult.Message;
                    xmlOrders = "";
                }
                else
                {
                    // XML text with a root element whose children are individual notifications.
                    xmlOrders = handleResult.Data.ToString();
                }
            }

            // Callers treat empty as nothing to process.
            return xmlOrders;
        }
        /// <summary>
        /// 确认处理
        /// </summary>
        /// <param name="notifyID"></param>
        /// <returns></returns>
        private bool ConfirmNotify(string notifyID)
        {

            // Tells the server the notification is handled so GetOrders no longer returns it;
            // returns the HTTP success flag.
            return WebTool.GetHttp(Settings.ServerUrl + @"/AjaxHandler.ashx?methodName=UpdateKBNotifySingleHandler&notifyId=" + notifyID, true, "").Result;
        }

        /// <summary>
        /// 状态更新
        /// </summary>
        /// <param name="kouBeiOrderID"></param>
        /// <param name="state"></param>
        /// <param name="actionInfo"></param>
        public bool SyncState(string kouBeiOrderID, string state, string actionInfo, out string errorMsg)
        {
            errorMsg = "";
            // Client built per call with this object's credentials, JSON format, API version 1.0,
            // RSA2 signing and GBK charset.
            IAopClient defClient = new DefaultAopClient("https://openapi.alipay.com/gateway.do", appId, merchant_private_key, "json", "1.0", "RSA2", alipay_public_key, "GBK", false);
            KoubeiCateringOrderInfoSyncRequest request = new KoubeiCateringOrderInfoSyncRequest();

            // The biz content carries order_id, action and, when given, action_info.
            JObject bizContent = new JObject();
            bizContent.Add("order_id", kouBeiOrderID);
            bizContent.Add("action", state.ToString());
            if (!string.IsNullOrEmpty(actionInfo))
            {
                // Omitted when empty; AcceptKouBeiOrder passes a JSON object with either tableNo
                // or no.
                bizContent.Add("action_info", actionInfo);
            }

            request.BizContent = bizContent.ToString();
            Log.WriteLog("开始同步状态【" + state + "】【" + kouBeiOrderID + "】");

            // The call is made on behalf of the merchant using the stored KouBeiToken.
            KoubeiCateringOrderInfoSyncResponse response = defClient.Execute(request, null, Settings.GetLocalParamValue("KouBeiToken", ""));

            // Success is the exact string "Success" in Msg; anything else is treated as failure.
            if (object.Equals(response.Msg, "Success"))
            {

                Log.WriteLog("同步状态【" + state + "】成功【" + kouBeiOrderID + "】");
                return true;
            }
            else
            {
                // SubMsg carries the platform's detailed reason and is returned to the caller.
                errorMsg = response.SubMsg;
                Log.WriteLog("同步状态【" + state + "】失败【" + kouBeiOrderID + "】，原因：" + errorMsg);
                return false;
            }

        }
        /// <summary>
        /// 验票并核销
        /// 验票并核销时的核销码（即二维码的条形码）。格式为：±[7位数字门店号]+24位数字券码。
        /// 门店号位数不足7位时，左侧补充0。中间无分割。券码内含￥符号，进行传输时需进行UrlEncode。
        /// </summary>
        /// <param name="verifyOrderID">核销码（即二维码的条形码）</param>
        public bool CheckOrder(string verifyOrderID, out string kbOrderID, out string errorMsg)
        {
            kbOrderID = "";
            errorMsg = "";


            // Same client settings as SyncState.
            DefaultAopClient defClient = new DefaultAopClient("https://openapi.alipay.com/gateway.do", appId, merchant_private_key, "json", "1.0", "RSA2", alipay_public_key, "GBK", false);
            KoubeiCateringOrderInfoVerifyRequest request = new KoubeiCateringOrderInfoVerifyRequest();

            JObject bizContent = new JObject();
            bizContent.Add("verify_order_id", verifyOrderID);
            // Uses the shop ID saved when new orders arrived in HandleOrderNow.
            bizContent.Add("shop_id", Settings.GetLocalParamValue("KouBeiShopID", ""));

            request.BizContent = bizContent.ToString();

            // Runs on behalf of the merchant with the stored KouBeiToken.
            KoubeiCateringOrderInfoVerifyResponse response = ((IAopClient)defClient).Execute(request, null, Settings.GetLocalParamValue("KouBeiToken", ""));


            // Success is judged on Msg alone; the order ID is extracted afterwards on a
            // best-effort basis.
            if (object.Equals(response.Msg, "Success"))
            {
                var model = JsonConvert.DeserializeObject(response.Body) as JObject;

                // A body missing the expected nodes throws here and is swallowed, so the method
                // can return true with an empty kbOrderID.
                try
                {
                    if (!object.Equals(null, model["koubei_catering_order_info_verify_response"]["order_id"]))
                    {
                        kbOrderID = model["koubei_catering_order_info_verify_response"]["order_id"].ToString();
                    }
                }
                catch
                {

                }

                // True means the platform accepted the verification even if no order ID was read.
                return true;
            }
            errorMsg = response.SubMsg;
            return false;
        }

        /// <summary>
        /// Computes the next pickup number as K plus five digits. Example: last KouBeiTakeNo K00041
        /// on the same business date gives K00042. The new number is not saved here;
        /// AcceptKouBeiOrder saves it after a successful sync.
        /// </summary>
        public string GenerteTakeNo()
        {
            // Defaults apply on first use: K00001 as the last number and an early business date.
            string lastCallNo = Settings.GetLocalParamValue("KouBeiTakeNo", "K00001");

            string DateOfTakeNo = Settings.GetLocalParamValue("KouBeiDateForTakeNo", "2015-01-01");

            // The business date comes from CanBieHandler, which may differ from the calendar date.
            DateTime canBieDate = CanBieHandler.Instance.GetCanBieDate(DateTime.Now);

            // On a new business date the counter restarts: the date and K00001 are saved and
            // K00001 is returned.
            if (canBieDate.CompareTo(DateTime.Parse(DateOfTakeNo)) > 0)
            {
                Settings.SetLocalParam("KouBeiDateForTakeNo", canBieDate.ToString("yyyy-MM-dd"));
                Settings.SetLocalParam("KouBeiTakeNo", "K00001");
                return "K00001";
            }

            int iTakeNo = 0;

            // The leading letter is dropped before parsing; unparsable text leaves 0, so the
            // result is K00001.
            int.TryParse(lastCallNo.Substring(1), out iTakeNo);

            // PadLeft only adds zeros, so after K99999 the result grows to K100000.
            return "K" + (iTakeNo + 1).ToString().PadLeft(5, '0');
        }

        #endregion

        #region 接单处理


        #region 核心

        /// <summary>
        /// 接单
        /// </summary>
        /// <param name="kouBeiOrder"></param>
        /// <returns></returns>
        private bool AcceptKouBeiOrder(Dictionary<string, object> kouBeiOrder, out string takeNo, out string errorMsg)
        {

            // Stays false unless the remote RECEIPT sync succeeds.
            bool result = false;
            // Starts from the row's TakeNo, which AutoAcceptOrder may already have replaced.
            takeNo = kouBeiOrder["TakeNo"].ToString();
            string action_info = "";
            //桌台号
            if (object.Equals(kouBeiOrder["TakeStyle"], "TABLE")
                || object.Equals(kouBeiOrder["TakeStyle"], "TABLE_BOOK"))
            {
                // Table orders need the table number, sent as tableNo; without one the order is
                // not accepted.
                if (string.IsNullOrEmpty(takeNo))
                {
                    errorMsg = "未设置桌台号";
                    return result;
                }
                // Table orders send tableNo; other styles send no.
                action_info = JsonTool.Serialize(new Dictionary<string, object>()
                {
                    {"tableNo",takeNo }
                });
            }
            else
            {
                // Pickup-number orders without a number get the next generated one.
                if (string.IsNullOrEmpty(takeNo))
                {
                    // Always generated through Instance, whichever object is running.
                    takeNo = Instance.GenerteTakeNo();
                }
                action_info = JsonTool.Serialize(new Dictionary<string, object>()
                {
                    {"no",takeNo }
                });
            }


            // The order is accepted on the platform first; local changes happen only after it
            // succeeds.
            if (Instance.SyncState(kouBeiOrder["UID"].ToString(), E_KOUBEI_STATE.RECEIPT.ToString(), action_info, out errorMsg))
            {
                //取餐号接单后更新取餐号
                if (object.Equals(kouBeiOrder["TakeStyle"], "NO") || object.Equals(kouBeiOrder["TakeStyle"], "NO_BOOK"))
                {
                    // Saves the used pickup number so GenerteTakeNo continues from it.
                    Settings.SetLocalParam("KouBeiTakeNo", takeNo);
                }
                // Records the used number and RECEIPT locally; the write result is ignored, and
                // AutoAcceptOrder treats a stored RECEIPT as already accepted.
                DataManager.Instance.ExecuteNonQuery(@"UPDATE KouBeiOrder SET TakeNo = '" + EscapeSql(takeNo) + "',OrderState='RECEIPT' WHERE UID = '" + EscapeSql(kouBeiOrder["UID"]) + "'");
                result = true;
            }

            return result;
        }

        public bool SyncKouBeiOrder(string kouBeiOrderID, string state, string actionInfo, out string errorMsg)
        {
            // Local state changes only after the platform accepts the action.
            bool result = false;
            if (SyncState(kouBeiOrderID, state, actionInfo, out errorMsg))
            {
                // ACCEPT_REFUND is sent to the platform as is but stored locally as REFUNDED,
                // which is a payment state.
                if (state == "ACCEPT_REFUND")
                {
                    state = "REFUNDED";
                }
                // Pay states go to PayState and everything else to OrderState, matching the split
                // in HandleOrderNow.
                if (IsPayState(state))
                {
                    DataManager.Instance.ExecuteNonQuery(@"UPDATE KouBeiOrder SET PayState='" + EscapeSql(state)
                      + "' WHERE UID = '" + EscapeSql(kouBeiOrderID) + "'");
                }
                else
                {
                    DataManager.Instance.ExecuteNonQuery(@"UPDATE KouBeiOrder SET OrderState='" + EscapeSql(state)
                        + "' WHERE UID = '" + EscapeSql(kouBeiOrderID) + "'");
                }
                // True once the remote sync succeeded, whatever the local update returned.
                result = true;
            }
            return result;
        }

        /// <summary>
        /// 完成单据(完成时才写入口碑实收、优惠)
        /// </summary>
        /// <param name="kouBeiOrderID"></param>
        public void AutoFinishOrder(string kouBeiOrderID)
        {
            //需重新结算，清除掉回写的结算方式，如果有多种支付方式的情况下，
            //口碑单传过来的结算方式不全，需要重新结算
            if (!QianTai.CheckJieSuan(kouBeiOrderID))
            {
                // CheckJieSuan must pass before finishing; otherwise nothing is done.
                return;
            }
            // The order is finished through QianTai; printing happens only after it succeeds.
            if (!QianTai.FinishOrderAndContinuation(kouBeiOrderID, "", true))
            {
                return;
            }
            // The settlement slip is generated and printed only when a local printer exists.
            PrintMethod pmd = new PrintMethod();

            BasePrinter printer;
            if ((printer = pmd.GetLocalPrinter()) != null)
            {
                pmd.GenerateJieZhangDan(kouBeiOrderID, false, true);
                pmd.PrintIt();
            }
        }

        /// <summary>
        /// 自动接单
        /// </summary>
        /// <param name="kouBeiOrderID"></param>
        /// <param name="takeNo"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public bool AutoAcceptOrder(string kouBeiOrderID, string takeNo, bool isPrint, out string errorMessage)
        {
            // Empty on early return for an already accepted order, which HandleOrderNow then does
            // not report.
            errorMessage = "";

            //获取口碑账单详情
            List<Dictionary<string, object>> kouBeiOrderList = DataTool.GetDataEntityList("KouBeiOrder", "UID = '" + EscapeSql(kouBeiOrderID) + "'");

            // The order must already be in KouBeiOrder, as HandleOrderNow inserts it first.
            if (kouBeiOrderList.Count <= 0)
            {
                errorMessage = "未找到口碑账单，编号：" + kouBeiOrderID;
                return false;
            }

            // First matching row; UID is the platform order ID.
            Dictionary<string, object> kouBeiOrder = kouBeiOrderList[0];

            //非退款单此时已经处于已处理的状态,且不符合重新下单状态
            if (object.Equals(kouBeiOrder["OrderState"], "RECEIPT"))
            {
                // An order already in RECEIPT is not accepted again.
                return false;
            }

            //临时改变取餐号
            if (!string.IsNullOrEmpty(takeNo))
            {
                // Overrides the stored TakeNo in the in-memory row only, for AcceptKouBeiOrder to
                // use.
                kouBeiOrder["TakeNo"] = takeNo;
            }


            // Both payment methods must be set up before accepting, since SetTableAndSongDan reads
            // their rows for the payment records.
            if (object.Equals(QianTai.GetSpecialQianTaiPayManner("口碑实收"), null))
            {
                errorMessage = "未维护类型为【口碑实收】的结算方式";
                Log.WriteLog("AutoAcceptOrder():请先维护类型为【口碑实收】的结算方式");
                return false;
            }

            if (object.Equals(QianTai.GetSpecialQianTaiPayManner("口碑优惠"), null))
            {
                errorMessage = "未维护类型为【口碑优惠】的结算方式";
                Log.WriteLog("AutoAcceptOrder():请先维护类型为【口碑优惠】的结算方式");
                return false;
            }

            // The stock check runs before the remote accept, so an order short on stock is never
            // accepted on the platform.
            if (!JudgeGuQingForKouBeiOrder(EncryptorManager.DecodeBase64(kouBeiOrder["DishDetail"].ToString()), out errorMessage))
            {
                return false;
            }

            bool result = false;

            // Remote accept; on success takeNo holds the number actually used.
            if (Instance.AcceptKouBeiOrder(kouBeiOrder, out takeNo, out errorMessage))
            {
                DesktopInterop.ShowToast("接单成功");

                //判断订单是否已经存在
                if (!object.Equals(null, QianTai.GetOrderInfo(kouBeiOrderID))
                    || !object.Equals(null, QianTai.GetOrderInfo(kouBeiOrderID)))
                {
                    //退款单-订单已经存在,不需要再次成立订单
                    result = true;
                    return result;
                }
                // The final number goes into the row so the table name in SetTableAndSongDan uses
                // it.
                kouBeiOrder["TakeNo"] = takeNo;

                // Builds the local order only when none exists yet; result is its success.
                result = SetTableAndSongDan(kouBeiOrder, isPrint, out errorMessage);
            }
            return result;
        }
        /// <summary>
        /// 判断菜品沽清
        /// </summary>
        /// <param name="dishdetails"></param>
        /// <returns></returns>
        public bool JudgeGuQingForKouBeiOrder(string dishdetails, out string errorMessage)
        {
            // Returns true when every dish in the list is within its remaining stock, otherwise
            // false with a message for the first shortage.
            errorMessage = "";
            // Input is the decoded DishDetail JSON array.
            List<Dictionary<string, object>> dishList = JsonTool.ToDictionaryList(dishdetails);
            SortedList<string, decimal> dishDic = new SortedList<string, decimal>();
            // Totals the ordered quantity per DishId; entries with a null DishId are skipped.
            for (int i = 0; i < dishList.Count; i++)
            {
                Dictionary<string, object> dishInfo = dishList[i];
                if (!object.Equals(null, dishInfo["DishId"]))
                {
                    if (dishDic.ContainsKey(dishInfo["DishId"].ToString()))
                    {
                        decimal dNumber = dishDic[dishInfo["DishId"].ToString()];
                        // Repeated dishes add up. Example: two entries of one dish with 1 and 2
                        // give 3.
                        dishDic[dishInfo["DishId"].ToString()] = decimal.Parse(dishInfo["DishNum"].ToString()) + dNumber;
                    }
                    else
                    {
                        dishDic.Add(dishInfo["DishId"].ToString(), decimal.Parse(dishInfo["DishNum"].ToString()));
                    }
                }

            }
            // Stock list keyed by dish ID; dishes not in it are not limited.
            SortedList<string, DataRow> dishGuQingList = QianTai.GetGuQingList();
            foreach (string key in dishDic.Keys)
            {
                // Checked in the sorted key order of dishDic, so the message names the first short
                // dish in that order.
                if (dishGuQingList.ContainsKey(key))
                {
                    decimal dishNumber = decimal.Parse(dishGuQingList[key]["DishNumber"].ToString());
                    // Example: remaining 2 against ordered 3 fails with only 2 left; remaining 3
                    // passes.
                    if (dishNumber < decimal.Parse(dishDic[key].ToString()))
                    {
                        string dishName = "";
                        // Finds the display name of the first entry with this ID for the message.
                        foreach (Dictionary<string, object> dishInfo in dishList)
                        {
                            if (!object.Equals(dishInfo["DishId"], key))
                            {
                                continue;
                            }
                            dishName = dishInfo["DishName"].ToString();
                            break;
                        }
                        // Zero remaining is reported as sold out, anything above as insufficient
                        // with the count.
                        if (dishNumber == decimal.Zero)
                        {
                            errorMessage = "【" + dishName + "】已沽清";
                        }
                        else
                        {
                            errorMessage = "【" + dishName + "】数量不足，仅剩" + dishNumber.ToString() + "份";
                        }

                        return false;
                    }
                }
            }

            // No shortage for any dish.
            return true;
        }

        /// <summary>
        /// 设置okorder，orderzhuotai,orderzhuotaidish，消费记录，送单
        /// </summary>
        /// <param name="kouBeiOrder"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public bool SetTableAndSongDan(Dictionary<string, object> kouBeiOrder, bool isPrint, out string errorMessage)
        {
            // Builds the local order for an accepted Koubei order in one transaction: order
            // header, table row, dish rows, combo details and payment rows, then sends the order
            // and may settle it at once.
            errorMessage = "";

            var OperatorUID = UserManager.CurrentUserID;
            var OperatorName = UserManager.CurrentUserName;
            var StoreUID = UserManager.CurrentStoreID;


            //设置orderinfo
            var OrderUID = kouBeiOrder["UID"].ToString();
            // Order code shared by the order header, the payment rows and the KouBeiOrder update.
            string orderCode = QianTai.GenOrderCodeForKouBei();

            // Both payment-method rows were checked for existence in AutoAcceptOrder.
            DataRow shiShouQtpm = QianTai.GetSpecialQianTaiPayManner("口碑实收");

            DataRow youHuiQtpm = QianTai.GetSpecialQianTaiPayManner("口碑优惠");

            // Only enabled dishes in enabled types are loaded; every dish lookup below uses this
            // table, so a disabled dish ends the method with false.
            string sqlBaseDish = @"SELECT BaseDish.UID,BaseDish.TypeID,BaseDishType.TypeName,BaseDish.DishName,BaseDish.SalePrice,BaseDish.UnitID,BaseDish.UnitName,BaseDish.ChangeWeight,BaseDish.ChangeZuofa,BaseDish.IsTemp,BaseDish.IsPackage,BaseDish.MemberPrice,BaseDish.TiChengPrice,BaseDish.WebPrice,BaseDish.CostMoney FROM BaseDish INNER JOIN BaseDishType ON BaseDishType.UID = BaseDish.TypeID WHERE BaseDish.IsEnable = 1 AND BaseDishType.IsEnable = 1";
            DataTable dtBaseDish = DataManager.Instance.ExecuteQueryReturnTable(sqlBaseDish, null);

            // Stays empty unless a table with the TakeNo name is found for an advance-payment
            // order.
            string zhuotaiuid = "";

            //查询桌台id
            if (object.Equals(kouBeiOrder["PayStyle"], "ADVANCE_PAYMENT"))
            {
                // For advance-payment orders TakeNo is matched against table names.
                string sqlZhuoTai = "SELECT UID FROM BaseZhuoTai WHERE ZTName ='" + EscapeSql(kouBeiOrder["TakeNo"]) + "'";

                DataTable dtZhuoTai = DataManager.Instance.ExecuteQueryReturnTable(sqlZhuoTai, null);

                if (dtZhuoTai.Rows.Count > 0)
                {
                    zhuotaiuid = dtZhuoTai.Rows[0]["UID"].ToString();
                }
            }

            // Shared database transaction lock, held until commit or rollback and the connection
            // close.
            lock (DataManager.GetLockedTransObject())
            {
                IDbConnection conn = null;
                IDbTransaction trans = null;
                try
                {

                    // All inserts, the send and the optional settlement use this one connection
                    // and transaction through cmd.
                    conn = DataManager.Instance.GetConnection();
                    trans = DataManager.Instance.BeginTrans(conn);

                    IDbCommand cmd = conn.CreateCommand();
                    cmd.Transaction = trans;

                    // One timestamp for every row written in this transaction.
                    DateTime currentTime = DateTime.Now;
                    string updateTime = currentTime.ToString("yyyy-MM-ddTHH:mm:ss");
                    List<string> commandSqlList = new List<string>();
                    string memo = kouBeiOrder["Memo"].ToString();

                    // Booked orders get the booking time appended to the memo, separated by a
                    // space when a memo already exists.
                    if (object.Equals(kouBeiOrder["TakeStyle"], "NO_BOOK") || object.Equals(kouBeiOrder["TakeStyle"], "TABLE_BOOK"))
                    {
                        if (!string.IsNullOrEmpty(memo))
                        {
                            memo += " ";
                        }
                        memo += "预约时间：" + Convert.ToDateTime(kouBeiOrder["TableTime"]).ToString("yyyy-MM-dd HH:mm:ss");
                    }


                    // Header with Source 4; BillAmount goes into both the original and actual
                    // money fields, and people count and bill amount are inserted as stored.
                    string sqlOrderInfo = @"INSERT INTO [OrderInfo]([UID],[StoreID],[OrderCode],[TMLCID],[IsMember],[IsFromWeb],[PriceType],[TotalPeopleNum],[MemberID],[MemberName],[MemberLevel],[OrderStatus],[PreordainTypeID],[PreordainID],[OrderYuanShiMoney],[OrderCostMoney],[OrderShiJiMoney],[OrderZheKouMoney],[OrderYouMianMoney],[OrderMoLingMoney],[OrderMemberMoney],[FaPiaoMoney],[OrderDesc],[IsMerge] ,[MergeTag],[BeginTime],[EndTime],[FanJieSuanNum],[AddUser],[AddTime],[AddName],[UpdateUser],[UpdateTime],[Memo],[TaiKaHao],[JieSuanUserID],[JieSuanUserName],[JieSuanTime],[BanCiHaoID],[LianTaiMark],[IsWaiMai],[BAK1],[BAK2],[BAK3],[ManagerID],[ManagerName],[IsEnterPayQueue],[BAK4],[BAK5],[OrderFenTanShiShouMoney],[ReportFormat],[Source]) VALUES('" + EscapeSql(OrderUID) + "'," + StoreUID.ToString() + ",'" + orderCode + "','',0,1,1," + kouBeiOrder["PeopleNum"] + ",'','',0,0,'',''," + kouBeiOrder["BillAmount"] + ",0," + kouBeiOrder["BillAmount"] + ",0,0,0,0,0,'" + EscapeSql(memo) + "',0,'','" + updateTime + "','" + updateTime + "',0,'" + OperatorUID + "','" + updateTime + "','" + OperatorName + "','" + OperatorUID + "','" + updateTime + "','','','" + OperatorUID + "','" + OperatorName + "','" + updateTime + "','','',0,'','','','','',0,'','',0,0,4)";

                    //OrderZhuoTai
                    string ztUid = CommonTool.GetGuid();

                    // Table name shown locally is TakeNo, prefixed for take-out and to-go orders.
                    string zhuotai = kouBeiOrder["TakeNo"].ToString();
                    if (object.Equals(kouBeiOrder["DinnerType"], "TAKE_OUT"))
                    {
                        zhuotai = "外卖" + zhuotai;
                    }
                    else if (object.Equals(kouBeiOrder["DinnerType"], "TO_GO"))
                    {
                        zhuotai = "外带" + zhuotai;
                    }
                    // Links the order to the matched table UID, or an empty table ID when none was
                    // found.
                    string sqlOrderZhuoTai = "INSERT INTO [OrderZhuoTai]([UID],[StoreID],[OrderID],[ZhuoTaiID],[ZhuoTaiName],[ZTPeopleNum],[ZhuoTaiDishOrder],[Memo],[AddUser],[AddTime],[UpdateUser],[UpdateTime],[WaiterID],[WaiterName],[BAK1],[BAK2])  VALUES('" + ztUid + "'," + StoreUID.ToString() + ",'" + EscapeSql(OrderUID) + "','" + zhuotaiuid + "','" + EscapeSql(zhuotai) + "'," + kouBeiOrder["PeopleNum"] + ",0,'','" + OperatorUID + "','" + updateTime + "','" + OperatorUID + "','" + updateTime + "','" + OperatorUID + "','" + OperatorName + "','','')";

                    commandSqlList.Add(sqlOrderInfo);
                    commandSqlList.Add(sqlOrderZhuoTai);


                    //OrderZhuoTaiDish
                    List<Dictionary<string, object>> kouBeiDishList = JsonTool.ToDictionaryList(EncryptorManager.DecodeBase64(kouBeiOrder["DishDetail"].ToString()));

                    // Dishes without a DishId are mapped to a local dish so each entry can be
                    // inserted.
                    for (int i = 0; i < kouBeiDishList.Count; i++)
                    {
                        Dictionary<string, object> kouBeiDish = kouBeiDishList[i];
                        // Dishes without an ID prefer a dish named 口碑临时菜, then any temporary dish.
                        if (object.Equals(null, kouBeiDish["DishId"]))
                        {
                            // Ends with false and a message when neither kind of dish exists.
                            DataRow[] rows = dtBaseDish.Select("DishName = '口碑临时菜'");
                            if (rows.Count() <= 0)
                            {
                                rows = dtBaseDish.Select("IsTemp = 1");
                            }
                            if (rows.Count() <= 0)
                            {
                                errorMessage = "未找到菜品【" + kouBeiDish["DishName"] + "】";
                                return false;
                            }
                            kouBeiDish["DishId"] = rows[0]["UID"];
                        }
                    }

                    // Side dishes grouped by the detail number of their main dish.
                    SortedList<string, List<Dictionary<string, object>>> peiCaiList = GetPeiCaiList(kouBeiDishList);

                    // Reused as the out value of each GenerateHuaCaiNumWithCMD call; 0000 is used
                    // when a call fails.
                    string huaCaiNum = "0000";

                    for (int i = 0; i < kouBeiDishList.Count; i++)
                    {
                        Dictionary<string, object> kouBeiDish = kouBeiDishList[i];

                        // Only main entries produce OrderZhuoTaiDish rows; non-main entries appear
                        // only as side rows or combo details.
                        if (CommonTool.ConvertToBool(kouBeiDish["MainFlag"]))
                        {
                            // Main dish must exist among enabled dishes, else rollback and false.
                            DataRow[] rows = dtBaseDish.Select("UID = '" + EscapeSql(kouBeiDish["DishId"]) + "'");

                            if (rows.Count() <= 0)
                            {
                                errorMessage = "未找到对应菜品【" + kouBeiDish["DishName"] + "】";
                                DataManager.Instance.RollbackTrans(trans);
                                return false;
                            }

                            // UID of the main row, pre-generated so side rows can use it as
                            // ParentID and combo details as OrderZhuoTaiDishID.
                            string otdUid = CommonTool.GetGuid();
                            decimal totalPracticeMoney = decimal.Zero;
                            string practiceInfo = "";
                            // Side dishes are found by this entry's OutDetailNo.
                            if (peiCaiList.ContainsKey(kouBeiDish["OutDetailNo"].ToString()))
                            {
                                List<Dictionary<string, object>> peicaiDishList = peiCaiList[kouBeiDish["OutDetailNo"].ToString()];

                                foreach (Dictionary<string, object> peicaiDishInfo in peicaiDishList)
                                {
                                    DataRow[] peicaiRow = dtBaseDish.Select("UID = '"
                                        + EscapeSql(peicaiDishInfo["DishId"]) + "'");

                                    if (peicaiRow.Count() <= 0)
                                    {
                                        errorMessage = "未找到对应菜品【" + peicaiDishInfo["DishName"] + "】";
                                        DataManager.Instance.RollbackTrans(trans);
                                        return false;
                                    }

                                    DataRow peicaiDish = peicaiRow[0];

                                    // Builds name*count pairs separated by commas for the main
                                    // row's Memo6. Example: two sides give Rice*1,Egg*2.
                                    if (!string.IsNullOrEmpty(practiceInfo))
                                    {
                                        practiceInfo += ",";
                                    }
                                    practiceInfo += peicaiDishInfo["DishName"] + "*" + peicaiDishInfo["DishNum"];
                                    // Sums side money as SellPrice times DishNum; this total is
                                    // taken off the main dish unit price.
                                    totalPracticeMoney += Formatter.GetMoneyFormatter(decimal.Parse(peicaiDishInfo["SellPrice"].ToString())
                                        * decimal.Parse(peicaiDishInfo["DishNum"].ToString()));
                                    // Side unit price excludes its practice price.
                                    decimal unitPracticePrice = Formatter.GetMoneyFormatter(decimal.Parse(peicaiDishInfo["SellPrice"].ToString())
                                        - decimal.Parse(peicaiDishInfo["PracticePrice"].ToString()));

                                    // Side practice money is PracticePrice times DishNum.
                                    decimal practicePrice = Formatter.GetMoneyFormatter(decimal.Parse(peicaiDishInfo["PracticePrice"].ToString())
                                        * decimal.Parse(peicaiDishInfo["DishNum"].ToString()));

                                    // Side row: ParentID links to the main row, and total,
                                    // discount and paid money are zero. A dish number is drawn
                                    // inside the transaction for each row.
                                    string sqlPeicaiOrderZhuoTaiDish = @"INSERT INTO  OrderZhuoTaiDish(UID, StoreID, OrderID, OrderZhuoTaiID, DishID,DishName, DishTypeID, DishTypeName,UnitID, UnitName, DishNum, DishTuiCaiNum, DishZengSongNum, DishNumOK, DishTZS, DishPrice, DishVIPPrice, DishWebPrice, DishTotalMoney, DishZheKouMoney, DishPaidMoney,DishZuoFaMoney, DishCostMoney,DishTiChengMoney, DishStatusDesc, DishStatusID, WaiterID, WaiterName,IsPackage,BatchID,DishDisplayOrder, ShangCaiShiJian, IsHuaCai,HuaCaiNum, IsTemp, ZuoFaIDs, ZuoFaNames, KouWeiIDS,KouWeiNames, Memo1, Memo2, Memo3, Memo4,Memo5,Memo6,AddUser, AddTime, UpdateUser, UpdateTime,SongDanUserName,SongDanTime,IsTeJia,OriginPrice,ShiTeJiaParam,ActivityMode,ActivityParam,ActivityTimes,ParentID)VALUES ('" + CommonTool.GetGuid() + "'," + StoreUID.ToString() + ",'" + EscapeSql(OrderUID) + "','" + ztUid + "','" + EscapeSql(peicaiDishInfo["DishId"]) + "','" + EscapeSql(peicaiDishInfo["DishName"]) + "','" + peicaiDish["TypeID"].ToString() + "','" + peicaiDish["TypeName"].ToString() + "','" + peicaiDish["UnitID"].ToString() + "','" + peicaiDish["UnitName"].ToString() + "'," + SqlNumber(peicaiDishInfo["DishNum"]) + ",0,0," + (CommonTool.ConvertToBool(peicaiDish["ChangeWeight"])
                                            ? 0 : 1) + ",0," + unitPracticePrice.ToString() + "," + peicaiDish["MemberPrice"].ToString() + "," + peicaiDish["WebPrice"].ToString() + ",0,0,0," + practicePrice.ToString() + "," + peicaiDish["CostMoney"].ToString() + ",0,'',0,'" + OperatorUID + "','" + OperatorName + "'," + (CommonTool.ConvertToBool(peicaiDish["IsPackage"]) ? 1 : 0) + ",1,1,'" + updateTime + "',0,'" + (QianTai.GenerateHuaCaiNumWithCMD(cmd, out huaCaiNum, out errorMessage) ? huaCaiNum : "0000") + "'," + (CommonTool.ConvertToBool(peicaiDish["IsTemp"]) ? 1 : 0) + ",'','','','','','" + (CommonTool.ConvertToBool(peicaiDish["ChangeZuofa"]) ? "1" : "0") + "','','','','','" + OperatorUID + "','" + updateTime + "','" + OperatorUID + "','" + updateTime + "','" + OperatorName + "','" + updateTime + "',0," + peicaiDish["SalePrice"].ToString() + ",'',1,'',0,'" + otdUid + "')";

                                    commandSqlList.Add(sqlPeicaiOrderZhuoTaiDish);

                                }
                            }

                            // Rounded again with the money formatter before use.
                            totalPracticeMoney = Formatter.GetMoneyFormatter(totalPracticeMoney);

                            DataRow DishInfo = rows[0];

                            // Main unit price is SellPrice minus PracticePrice minus side money.
                            // Example: 30 − 2 − 5 gives 23.
                            decimal unitPrice = Formatter.GetMoneyFormatter(decimal.Parse(kouBeiDish["SellPrice"].ToString())
                                - decimal.Parse(kouBeiDish["PracticePrice"].ToString()) - totalPracticeMoney);

                            // Practice money of the main dish, stored as DishZuoFaMoney.
                            decimal subTotalPrice = Formatter.GetMoneyFormatter(decimal.Parse(kouBeiDish["PracticePrice"].ToString())
                                * decimal.Parse(kouBeiDish["DishNum"].ToString()));

                            // SellPrice times DishNum, stored as both total and paid money.
                            // Example: 30 × 2 gives 60.
                            decimal totalPrice = Formatter.GetMoneyFormatter(decimal.Parse(kouBeiDish["SellPrice"].ToString())
                                * decimal.Parse(kouBeiDish["DishNum"].ToString()));


                            // Main row: PracticeInfo goes into ZuoFaNames and the side summary
                            // into Memo6.
                            string sqlOrderZhuoTaiDish = @"INSERT INTO  OrderZhuoTaiDish(UID, StoreID, OrderID, OrderZhuoTaiID, DishID,DishName, DishTypeID, DishTypeName,UnitID, UnitName, DishNum, DishTuiCaiNum, DishZengSongNum, DishNumOK, DishTZS, DishPrice, DishVIPPrice, DishWebPrice, DishTotalMoney, DishZheKouMoney, DishPaidMoney,DishZuoFaMoney, DishCostMoney,DishTiChengMoney, DishStatusDesc, DishStatusID, WaiterID, WaiterName,IsPackage,BatchID,DishDisplayOrder, ShangCaiShiJian, IsHuaCai,HuaCaiNum, IsTemp, ZuoFaIDs, ZuoFaNames, KouWeiIDS,KouWeiNames, Memo1, Memo2, Memo3, Memo4,Memo5,Memo6, AddUser, AddTime, UpdateUser, UpdateTime,SongDanUserName,SongDanTime,IsTeJia,OriginPrice,ShiTeJiaParam,ActivityMode,ActivityParam,ActivityTimes)VALUES ('" + otdUid + "'," + StoreUID.ToString() + ",'" + EscapeSql(OrderUID) + "','" + ztUid + "','" + EscapeSql(kouBeiDish["DishId"]) + "','" + EscapeSql(kouBeiDish["DishName"]) + "','" + DishInfo["TypeID"].ToString() + "','" + DishInfo["TypeName"].ToString() + "','" + DishInfo["UnitID"].ToString() + "','" + DishInfo["UnitName"].ToString() + "'," + SqlNumber(kouBeiDish["DishNum"]) + ",0,0," + (CommonTool.ConvertToBool(DishInfo["ChangeWeight"])
                                        ? 0 : 1) + ",0," + unitPrice.ToString() + "," + DishInfo["MemberPrice"].ToString() + "," + DishInfo["WebPrice"].ToString() + "," + totalPrice.ToString() + ",0," + totalPrice.ToString() + "," + subTotalPrice.ToString() + "," + DishInfo["CostMoney"].ToString() + ",0,'',0,'" + OperatorUID + "','" + OperatorName + "'," + (CommonTool.ConvertToBool(DishInfo["IsPackage"]) ? 1 : 0) + ",1,1,'" + updateTime + "',0,'" + (QianTai.GenerateHuaCaiNumWithCMD(cmd, out huaCaiNum, out errorMessage) ? huaCaiNum : "0000") + "'," + (CommonTool.ConvertToBool(DishInfo["IsTemp"]) ? 1 : 0) + ",'','" + EscapeSql(kouBeiDish["PracticeInfo"]) + "','','','','" + (CommonTool.ConvertToBool(DishInfo["ChangeZuofa"]) ? "1" : "0") + "','','','','" + EscapeSql(practiceInfo) + "','" + OperatorUID + "','" + updateTime + "','" + OperatorUID + "','" + updateTime + "','" + OperatorName + "','" + updateTime + "',0," + DishInfo["SalePrice"].ToString() + ",'',1,'',0)";

                            commandSqlList.Add(sqlOrderZhuoTaiDish);


                            // For combos, every non-main entry whose MainOutDetailNo equals this
                            // OutDetailNo becomes a package detail row.
                            if (object.Equals(kouBeiDish["Type"], "COMBO"))
                            {
                                for (int k = 0; k < kouBeiDishList.Count; k++)
                                {
                                    // Combo parts are matched by detail number, whatever their
                                    // Type.
                                    if (!CommonTool.ConvertToBool(kouBeiDishList[k]["MainFlag"])
                                        && object.Equals(kouBeiDishList[k]["MainOutDetailNo"], kouBeiDish["OutDetailNo"]))
                                    {

                                        Dictionary<string, object> comboDish = kouBeiDishList[k];

                                        rows = dtBaseDish.Select("UID = '" + EscapeSql(comboDish["DishId"]) + "'");

                                        if (rows.Count() <= 0)
                                        {
                                            errorMessage = "未找到对应菜品【" + comboDish["DishName"] + "】";
                                            DataManager.Instance.RollbackTrans(trans);
                                            return false;
                                        }

                                        DataRow comboDishInfo = rows[0];

                                        // Prices for the part follow the same formulas as a main
                                        // dish without sides.
                                        unitPrice = Formatter.GetMoneyFormatter(decimal.Parse(comboDish["SellPrice"].ToString())
                                            - decimal.Parse(comboDish["PracticePrice"].ToString()));

                                        subTotalPrice = Formatter.GetMoneyFormatter(decimal.Parse(comboDish["PracticePrice"].ToString())
                                            * decimal.Parse(comboDish["DishNum"].ToString()));

                                        totalPrice = Formatter.GetMoneyFormatter(decimal.Parse(comboDish["SellPrice"].ToString())
                                            * decimal.Parse(comboDish["DishNum"].ToString()));


                                        // Detail row: PackageID is the main dish ID,
                                        // DishDisplayOrder is the main dish's list position plus
                                        // one, and SongDanUserName is fixed to 口碑.
                                        string sqlPackageDishDetail = @"INSERT INTO  OrderPackageDishDetail(UID, OrderID, StoreID, OrderZhuoTaiDishID, PackageID,OrderZhuoTaiID, DishID, DishName, DishTypeID, DishTypeName, UnitID, UnitName, DishNum, IsSelect, DishTuiCaiNum, DishZengSongNum, DishNumOK, DishTZS, DishPrice, DishVIPPrice, DishWebPrice, DishTotalMoney, DishZheKouMoney, DishPaidMoney, DishCostMoney,DishTiChengMoney, DishStatusDesc, DishStatusID, WaiterID, WaiterName, DishDisplayOrder, ShangCaiShiJian, IfHuaCai,HuaCaiNum, IsTemp, ZuoFaIDs, ZuoFaNames, KouWeiIDS,KouWeiNames, Memo1, Memo2,Memo3, Memo4,Memo5, AddUser, AddTime, UpdateUser, UpdateTime,SongDanUserName,SongDanTime) VALUES ('" + CommonTool.GetGuid() + "','" + EscapeSql(OrderUID) + "'," + StoreUID.ToString() + ",'" + otdUid + "','" + EscapeSql(kouBeiDish["DishId"]) + "','" + ztUid + "','" + EscapeSql(comboDish["DishId"]) + "','" + EscapeSql(comboDish["DishName"]) + "','" + comboDishInfo["TypeID"].ToString() + "','" + comboDishInfo["TypeName"].ToString() + "','" + comboDishInfo["UnitID"].ToString() + "','" + comboDishInfo["UnitName"].ToString() + "'," + SqlNumber(comboDish["DishNum"]) + ",0,0,0," + (CommonTool.ConvertToBool(comboDishInfo["ChangeWeight"])
                                            ? 0 : 1) + ",0," + unitPrice.ToString() + "," + comboDishInfo["MemberPrice"].ToString() + "," + comboDishInfo["WebPrice"].ToString() + "," + totalPrice.ToString() + ",0," + totalPrice.ToString() + "," + comboDishInfo["CostMoney"].ToString() + "," + (!object.Equals(comboDishInfo["TiChengPrice"], null) ? comboDishInfo["TiChengPrice"] : 0).ToString() + ",'',0,'" + OperatorUID + "','" + OperatorName + "'," + ((i + 1).ToString()) + ",'" + updateTime + "',0,'" + (QianTai.GenerateHuaCaiNumWithCMD(cmd, out huaCaiNum, out errorMessage) ? huaCaiNum : "0000") + "'," + (CommonTool.ConvertToBool(comboDishInfo["IsTemp"]) ? 1 : 0) + ",'','" + EscapeSql(comboDish["PracticeInfo"]) + "','','','0','" + (CommonTool.ConvertToBool(comboDishInfo["ChangeZuofa"]) ? "1" : "0") + "','','','" + comboDishInfo["UID"].ToString() + "','" + OperatorUID + "','" + updateTime + "','" + OperatorUID + "','" + updateTime + "','口碑','" + updateTime + "')";

                                        commandSqlList.Add(sqlPackageDishDetail);
                                    }
                                }
                            }
                        }
                    }

                    // Refunded orders still get payment rows, but with IsValid set to 0.
                    bool isValid = true;
                    //退款的时候不添加结算方式，只修改单头的退款金额
                    if (object.Equals(kouBeiOrder["PayState"], "REFUND")
                        || object.Equals(kouBeiOrder["PayState"], "REFUNDED"))
                    {
                        isValid = false;
                    }

                    // Pay channels stored as Base64 JSON in HandleOrderNow.
                    List<Dictionary<string, object>> payChannels = JsonTool.ToDictionaryList(EncryptorManager.DecodeBase64(kouBeiOrder["PayChannels"].ToString()));


                    for (int i = 0; i < payChannels.Count; i++)
                    {
                        Dictionary<string, object> payChannel = payChannels[i];

                        decimal changedMoney = decimal.Zero;
                        // Whatever was paid above the received amount is booked as a Koubei
                        // discount. Example: PayAmount 50 and ReceiptAmount 45 give 5.
                        if (decimal.Parse(payChannel["PayAmount"].ToString()) > decimal.Parse(payChannel["ReceiptAmount"].ToString()))
                        {
                            changedMoney = Formatter.GetMoneyFormatter(decimal.Parse(payChannel["PayAmount"].ToString())
                                - decimal.Parse(payChannel["ReceiptAmount"].ToString()));
                        }

                        // Pre-generated UID for the discount row, also written into the received
                        // row's Memo1 when there is a discount.
                        string uid = CommonTool.GetGuid();

                        // Received row: ReceiptAmount into ShouDao and ShiShou, JieSuanOrder 1,
                        // PayNo in Memo3.
                        string sqlOrderJieSuan = @"  INSERT INTO OrderJieSuan(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime)  VALUES ('" + CommonTool.GetGuid() + "'," + StoreUID.ToString() + ",'" + EscapeSql(OrderUID) + "','" + orderCode + "','" + shiShouQtpm["UID"].ToString() + "','" + shiShouQtpm["CWKMName"].ToString() + "'," + SqlNumber(payChannel["ReceiptAmount"]) + ",0," + SqlNumber(payChannel["ReceiptAmount"]) + ",0,'',1," + (isValid ? 1 : 0).ToString() + ",'" + (changedMoney > decimal.Zero ? uid : "") + "','1','" + EscapeSql(payChannel["PayNo"]) + "','" + OperatorUID + "','" + updateTime + "','" + OperatorUID + "','" + updateTime + "')";

                        commandSqlList.Add(sqlOrderJieSuan);

                        // The discount row exists only when PayAmount exceeds ReceiptAmount.
                        if (changedMoney > decimal.Zero)
                        {
                            // Discount row with JieSuanOrder 2 under the 口碑优惠 payment method.
                            string sqlOrderJieSuanYouHui = @"  INSERT INTO OrderJieSuan(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime)  VALUES ('" + uid + "'," + StoreUID.ToString() + ",'" + EscapeSql(OrderUID) + "','" + orderCode + "','" + youHuiQtpm["UID"].ToString() + "','" + youHuiQtpm["CWKMName"].ToString() + "'," + changedMoney.ToString() + ",0," + changedMoney.ToString() + ",0,'',2," + (isValid ? 1 : 0).ToString() + ",'','0','','" + OperatorUID + "','" + updateTime + "','" + OperatorUID + "','" + updateTime + "')";

                            commandSqlList.Add(sqlOrderJieSuanYouHui);
                        }

                    }

                    // KouBeiOrder gets its order code and related order ID, which equals its own
                    // UID, and NeedSupplement is cleared.
                    commandSqlList.Add(@"UPDATE KouBeiOrder Set OrderCode = '" + orderCode + "',NeedSupplement=0,RelatedOrderID='" + EscapeSql(OrderUID) + "' WHERE UID = '" + EscapeSql(OrderUID) + "'");

                    bool isSuccess = false;
                    bool isJieSuan = false;
                    // All statements run through the transaction command; any failure leads to
                    // rollback below.
                    if (DataManager.Instance.ExecuteBatch(cmd, commandSqlList))
                    {
                        // Rows are read back through the same command, so uncommitted inserts are
                        // visible.
                        List<Dictionary<string, object>> dishInfoList = EntityTool.
                            ToDictionaryList(DataManager.Instance.ExecuteQuery(cmd, "SELECT * FROM OrderZhuoTaiDish WHERE OrderID = '" + EscapeSql(OrderUID) + "'", null));

                        List<Dictionary<string, object>> comboDishInfoList = EntityTool.
                    ToDictionaryList(DataManager.Instance.ExecuteQuery(cmd, "SELECT * FROM OrderPackageDishDetail WHERE OrderID = '" + EscapeSql(OrderUID) + "'", null));

                        // Sends the order within the transaction; failure rolls back everything.
                        if (QianTai.SongDanForWeiXin(cmd, dishInfoList, comboDishInfoList, "", ""))
                        {
                            PrintMethod pmd = new PrintMethod(cmd);

                            // The send slip is only queued on the print object here; it prints
                            // after commit.
                            if (isPrint)
                            {
                                QianTai.SetSongDanDanJu(pmd, OrderUID, ztUid, dishInfoList, comboDishInfoList, "口碑", true, 1);
                            }
                            //判断是否要马上结算

                            if (object.Equals(kouBeiOrder["BusinessType"], "SNACK")
                                    || object.Equals(kouBeiOrder["PayStyle"], "ADVANCE_PAYMENT"))
                            {

                                // Snack and advance-payment orders are settled at once within the
                                // same transaction; a failure rolls back the whole order.
                                if (QianTai.FinishOrder(cmd, OrderUID, ""))
                                {
                                    isJieSuan = true;
                                    isSuccess = true;
                                }
                                else
                                {
                                    errorMessage = "完成结算时发生错误";
                                }
                            }
                            else
                            {
                                // Other orders stay open after sending.
                                isSuccess = true;
                            }

                            if (isSuccess)
                            {
                                // Commit comes before the post-settlement handling, slip
                                // generation and printing, so those work on committed data.
                                DataManager.Instance.CommitTrans(trans);

                                // Settled orders also get the post-settlement handling and a
                                // settlement slip.
                                if (isJieSuan)
                                {
                                    //结帐
                                    QianTai.HandleAfterFinishOrder(OrderUID, true);

                                    //结账单
                                    pmd.GenerateJieZhangDan(OrderUID, false, true);
                                }

                                // Prints everything queued on this print object, including the
                                // send slip when isPrint was set.
                                pmd.PrintIt();

                                //沽清上传APP

                                if (QianTai.CheckUploadGuQing(dishInfoList, comboDishInfoList))
                                {
                                    // Stock upload runs on a thread-pool thread so it does not
                                    // hold the transaction lock.
                                    ThreadPool.QueueUserWorkItem(o =>
                                  {
                                      UploadClass uploadClass = new UploadClass();

                                      uploadClass.UploadGuQingData("");
                                  });
                                }
                            }

                        }
                        else
                        {
                            errorMessage = "送单不成功";

                        }
                    }
                    else
                    {
                        errorMessage = "数据库操作失败";
                    }

                    // Any failure after the transaction started rolls back every insert.
                    if (!isSuccess)
                    {
                        DataManager.Instance.RollbackTrans(trans);
                    }

                    return isSuccess;

                }
                catch (Exception exception)
                {
                    // Unexpected exceptions roll back and return the full exception text as the
                    // message.
                    errorMessage = exception.ToString();
                    Log.WriteLog("KouBeiOrderHandler SetTableAndSongDan():" + exception.ToString());
                    DataManager.Instance.RollbackTrans(trans);
                    return false;
                }
                finally
                {
                    // Runs on every exit path from the try block, including the early returns.
                    DataManager.Instance.CloseConnection(conn);
                }
            }
        }

        /// <summary>
        /// 结构 key：主菜明细号 MainOutDetailNo，value：配菜明细列表
        /// </summary>
        /// <param name="dishList"></param>
        /// <returns></returns>
        private SortedList<string, List<Dictionary<string, object>>> GetPeiCaiList(List<Dictionary<string, object>> dishList)
        {
            // Groups entries that are not main and have Type SIDE by their MainOutDetailNo,
            // keeping input order in each list.
            SortedList<string, List<Dictionary<string, object>>> result = new SortedList<string, List<Dictionary<string, object>>>();


            foreach (Dictionary<string, object> kouBeiDish in dishList)
            {
                // Combo parts and other non-side entries are left out.
                if (!CommonTool.ConvertToBool(kouBeiDish["MainFlag"]) && object.Equals(kouBeiDish["Type"], "SIDE"))
                {
                    // The first side for a main dish creates its list; later ones append.
                    if (!result.ContainsKey(kouBeiDish["MainOutDetailNo"].ToString()))
                    {
                        List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();

                        list.Add(kouBeiDish);

                        result.Add(kouBeiDish["MainOutDetailNo"].ToString(), list);
                    }
                    else
                    {
                        result[kouBeiDish["MainOutDetailNo"].ToString()].Add(kouBeiDish);
                    }
                }
            }

            // Empty when the order has no side dishes.
            return result;
        }

        /// <summary>
        /// 退款处理
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public bool SetOrderRefund(string orderID, out string errorMsg)
        {
            // True only when the whole refund sequence for a snack or advance-payment order
            // succeeds.
            errorMsg = "";
            bool result = false;
            //判断订单是否存在
            string sql = "SELECT  UID,BusinessType,PayStyle  FROM KouBeiOrder WHERE UID = '" + EscapeSql(orderID) + "'";
            DataTable dtOrder = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
            // Without a KouBeiOrder row nothing is refunded.
            if (dtOrder.Rows.Count <= 0)
            {
                errorMsg = "未找到口碑账单";
                return false;
            }

            Dictionary<string, object> orderInfo = EntityTool.ToDictionary(dtOrder.Rows[0]);
            //快餐立即处理

            bool isImmediateTuiCai = false;

            // Only snack or advance-payment orders are refunded here; for any other order the
            // method returns false with an empty message, so HandleOrderNow neither updates
            // PayState nor confirms.
            if (object.Equals(orderInfo["BusinessType"], "SNACK") || object.Equals(orderInfo["PayStyle"], "ADVANCE_PAYMENT"))
            {
                isImmediateTuiCai = true;
            }

            // Steps run in order: reverse settlement, refund, return all dishes, print the return
            // notice, update the header, then settle again; the first failing step ends it.
            if (isImmediateTuiCai)
            {
                //反结算
                if (!QianTai.FanJieSuan(orderID, "口碑退款", out errorMsg))
                {
                    return false;
                }

                //退款
                if (!QianTai.Refund(orderID, out errorMsg))
                {
                    return false;
                }

                //退菜
                if (!QianTai.TuiCaiAll(orderID, "口碑退款"))
                {
                    errorMsg = "退菜失败";
                    return false;
                }

                //退菜小单
                QianTai.PrintTuiCaiTongZhi(orderID, "口碑退款");



                //更新单头金额
                if (QianTai.UpdateOrderInfo(orderID))
                {
                    // The final settlement runs only when the header update and CheckJieSuan both
                    // pass; otherwise result stays false.
                    if (QianTai.CheckJieSuan(orderID))
                    {
                        errorMsg = "数据异常";
                        result = QianTai.FinishOrderAndContinuation(orderID, "", true);
                    }
                }
            }
            // False also covers orders that were not refunded immediately.
            return result;
        }
        #endregion
        #endregion
    }
}
