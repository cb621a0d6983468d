/*
 * Pulls mini-program orders and payment records for the current store from the server and turns
 * them into local orders, settlement rows and ThirdChildOrderRecords entries, then confirms the
 * handled keys back to the server. HandleOrderNow passes each fetched order to HandleSpecialOrder.
 * That method checks finance subjects, dishes and sold-out limits, then does one of three things:
 * accepts remotely and writes the order through SetOrder in one transaction, refuses it, or stores
 * it as pending for a later AcceptOrder call. HandlePayInfo books payments that arrive for orders
 * already stored locally, and may close, finish and reprint those orders. The batch handlers and
 * AcceptOrder all run under the shared lockObj, and SetOrder also holds the data-layer lock while
 * its transaction is open.
 */
using Com.Dalvedex.Business;
using Com.Dalvedex.Business.Plugin;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Print;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;

namespace Com.Dalvedex.API.ZaiHui
{
    /// <summary>
    /// 再惠美食小程序订单处理类
    /// </summary>
    public class ZaiHuiOrderHandler : ThirdOrderHandler
    {
        /// <summary>
        /// 再惠处理状态
        /// </summary>
        public enum E_HANDLED_STATE
        {
            /// <summary>
            /// Written by HandleSpecialOrder when an order is stored without being accepted, so
            /// AcceptOrder can pick it up later.
            /// </summary>
            未处理 = 0,
            /// <summary>
            /// Set by SetOrder, either in a new record on the automatic path or by updating the
            /// stored record when an order is accepted by hand.
            /// </summary>
            已接单 = 1,
            /// <summary>
            /// Written by both AutoRefuseOrder and RefuseOrder, and only after the remote refusal
            /// succeeds.
            /// </summary>
            已拒单 = 2,
            /// <summary>
            /// GetZaiHuiRelatedOrderID only looks at records in this state when it maps a parent
            /// order code to a local order ID.
            /// </summary>
            收银机上传 = 3,
        }

        /// <summary>
        /// The store ID is read once here and built into all four URLs, so a handler created before
        /// the current store changes keeps querying and confirming for the earlier store.
        /// </summary>
        public ZaiHuiOrderHandler()
        {
            Type = E_THIRD_DEVELOPER.再惠;
            HandlerName = "ZaiHuiOrderHandler";
            RequestOrderUrl = Settings.ApiUrl + "/AjaxHandler.ashx?methodName=QueryZaiHuiOrderHandler&storeid=" + UserManager.CurrentStoreID;
            ConfirmOrderUrl = Settings.ApiUrl + "/AjaxHandler.ashx?methodName=UpdateReceivedZaiHuiOrder&storeid=" + UserManager.CurrentStoreID;
            RequestPayUrl = Settings.ApiUrl + "/AjaxHandler.ashx?methodName=QueryZaiHuiPayHandler&storeid=" + UserManager.CurrentStoreID;
            ConfirmPayUrl = Settings.ApiUrl + "/AjaxHandler.ashx?methodName=UpdateReceivedZaiHuiPay&storeid=" + UserManager.CurrentStoreID;
        }

        /// <summary>
        /// 处理特殊订单
        /// </summary>
        /// <param name="needConfirm">是否需要确认</param>
        /// <param name="zaiHuiOrder"></param>
        /// <returns></returns>
        protected bool HandleSpecialOrder(bool needConfirm, Dictionary<string, object> zaiHuiOrder, out string errorMsg)
        {
            errorMsg = "";
            if (Equals(null, zaiHuiOrder)) return false;
            // The dictionary indexer throws when UID, ParentOrderCode, ChildOrderCode or
            // ZhuoTaiUID is absent, and ToString throws when a value is null, so the order passed
            // in must carry all of these keys.
            var orderKey = zaiHuiOrder["UID"].ToString();
            var parentOrderCode = zaiHuiOrder["ParentOrderCode"].ToString();
            var zaiHuiOrderCode = zaiHuiOrder["ChildOrderCode"].ToString();
            var zuoTaiUid = zaiHuiOrder["ZhuoTaiUID"].ToString();
            // 是否已存在
            var isExist = !needConfirm && JudgeExistZaiHuiOrder(orderKey);
            var orderStatus = zaiHuiOrder["OrderStatus"].ToString();
            var isTangShi = Equals(zaiHuiOrder["DinnerType"].ToString(), "1");
            var curUser = UserManager.CurrentUser;
            // The base dish table is read from the cache once and shared by ValidDish and
            // SetOrder, so both see the same rows.
            var baseDishTable = Cache.Instance.GetBaseData("BaseDish");
            // Only the automatic path (needConfirm false) checks for an existing record. Returning
            // true lets HandleOrderNow confirm the duplicate without writing it again. A manual
            // accept always goes on, because its pending record is expected to exist.
            if (isExist) return true;
            // Content may arrive as an already parsed dictionary or as JSON text; the fallback
            // parses the text form so both shapes give the same dictionary.
            Dictionary<string, object> content = zaiHuiOrder["Content"] as Dictionary<string, object>;
            if (Equals(null, content))
            {
                content = JsonTool.ToDictionary(zaiHuiOrder["Content"].ToString());
            }
            List<Dictionary<string, object>> orderDishRoList = new List<Dictionary<string, object>>();
            // A missing dish list leaves an empty list, which passes both dish checks and makes
            // SetOrder add no dish rows.
            if (content.ContainsKey("order_dish_ro_list"))
            {
                orderDishRoList = ToZaiHuiList(content["order_dish_ro_list"]);
            }
            Dictionary<string, object> paymentInfo = new Dictionary<string, object>();
            // payment_info gets the same two-shape handling as Content; when it is absent, the
            // empty dictionary makes every later do_paid test false.
            if (content.ContainsKey("payment_info"))
            {
                paymentInfo = content["payment_info"] as Dictionary<string, object>;
                if (Equals(null, paymentInfo))
                {
                    paymentInfo = JsonTool.ToDictionary(content["payment_info"].ToString());
                }
            }
            bool isAccept = false;
            // Acceptance is tried for a manual accept, or automatically when the system config
            // IsAutoReceiveOrderForZaiHui is "1". Otherwise the order is only stored as pending
            // further down.
            if (needConfirm || Equals(Settings.GetSystemConfig("IsAutoReceiveOrderForZaiHui", "0"), "1"))
            {
                // Finance subjects are checked only for orders already paid, because only paid
                // orders make SetOrder write settlement rows that need them.
                if (paymentInfo.Count > 0 && CommonTool.ConvertToBool(paymentInfo["do_paid"]))
                {
                    if (!ValidJieSuan(out errorMsg))
                    {
                        Log.WriteLog("ZaiHuiOrderHandler HandleSpecialOrder():\r\n" + errorMsg);
                        // On the automatic path a failed check refuses the order remotely, and the
                        // refusal result becomes the return value. A successful refusal is
                        // therefore confirmed to the server like a handled order, while a manual
                        // accept just reports the failure.
                        if (!needConfirm)
                            return AutoRefuseOrder(zaiHuiOrder, errorMsg, out errorMsg);
                        else
                            return false;
                    }
                }
                // ValidDish runs first and && short-circuits. So errorMsg holds the unknown-dish
                // message when that check fails, and the sold-out message only when every dish is
                // known.
                if (!(ValidDish(baseDishTable, orderDishRoList, out errorMsg) && JudgeGuQingCanGo(orderDishRoList, out errorMsg)))
                {
                    if (!needConfirm)
                        return AutoRefuseOrder(zaiHuiOrder, errorMsg, out errorMsg);
                    else
                        return false;
                }
                // The remote accept comes before any local write. If SetOrder fails afterwards,
                // the order is accepted remotely but not stored locally, and the false return
                // keeps its key out of the confirmation list.
                isAccept = ZaiHuiUtil.AcceptOrder(zaiHuiOrderCode, out errorMsg);
                if (!isAccept)
                {
                    Log.WriteLog("账单" + parentOrderCode + "(" + zaiHuiOrderCode + ")接单失败，原因：" + errorMsg);
                    return false;
                }
            }
            bool hasSuccess = false;
            if (isAccept)
            {
                // SetOrder writes the order, settlement rows and record in one transaction and
                // prints; its errorMsg is passed straight back to the caller.
                if (SetOrder(zaiHuiOrder, orderDishRoList, paymentInfo, curUser, baseDishTable, needConfirm, out errorMsg))
                {
                    Log.WriteLog("再惠账单" + parentOrderCode + "(" + zaiHuiOrderCode + ")处理成功");
                    hasSuccess = true;
                }
            }
            else if (!needConfirm) //添加到历史单
            {
                // Stores the whole order, serialized and Base64-encoded, in state 未处理 (0) with UID
                // as the key, which is the form AcceptOrder decodes. Placeholders 10 and 11 are
                // reused, so add and update time and user are equal. ParentOrderID and
                // ChildOrderID hold the platform codes while the local code columns stay empty.
                string sql = string.Format("INSERT INTO ThirdChildOrderRecords(UID, StoreID, ParentOrderID, ParentOrderCode, ChildOrderID, ChildOrderCode, [Content], Source, Status, Memo, AddTime, AddUser,UpdateTime,UpdateUser,RelatedBatch,OrderStatus,ZhuoTaiID) VALUES('{0}',{1},'{2}','{3}','{4}','{5}','{6}',{7},{8},'{9}','{10}','{11}','{10}','{11}','{12}',{13},'{14}')",
                  SqlText(orderKey), Convert.ToInt32(zaiHuiOrder["StoreID"]), SqlText(zaiHuiOrder["ParentOrderCode"]), "", SqlText(zaiHuiOrder["ChildOrderCode"]), "", EncryptorManager.EncodeBase64(JsonTool.Serialize(zaiHuiOrder)), 55, (int)E_HANDLED_STATE.未处理, "", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), curUser.UID, "", 0, SqlText(zuoTaiUid));
                if (DataManager.Instance.ExecuteNonQuery(sql))
                {
                    Log.WriteLog("再惠账单" + parentOrderCode + "(" + zaiHuiOrderCode + ")处理成功,待审核");
                    hasSuccess = true;
                }
                else
                {
                    errorMsg = "操作不成功";
                }
            }
            else
            {
                // Any errorMsg already set by an earlier step is kept; the generic text is only a
                // fallback.
                if (string.IsNullOrWhiteSpace(errorMsg))
                {
                    errorMsg = "操作不成功";
                }
                return false;
            }
            return hasSuccess;
        }

        /// <summary>
        /// 立即抓单
        /// </summary>
        /// <param name="manner"></param>
        /// <param name="jsonStr"></param>
        /// <returns>返回成功抓取的订单数量</returns>
        protected override int HandleOrderNow(E_GET_ORDER_MANNER manner, string jsonStr)
        {
            // The returned count is the number of records received, taken before any is handled,
            // so it includes orders that failed.
            int result = 0;
            lock (lockObj)
            {
                // Nothing is done when the response is not CompleteSuccess or carries no array;
                // the early return inside the lock still releases it.
                var js = JsonTool.Deserialize<HandleResult>(jsonStr);
                if (js.CompleteSuccess)
                {
                    object[] bizData = js.Data as object[];
                    if (Equals(null, bizData) || bizData.Length == 0)
                        return 0;
                    result = bizData.Length;
                    List<string> confirmList = new List<string>();
                    foreach (var order in bizData)
                    {
                        var orderData = order as Dictionary<string, object>;
                        // The log line reads ParentOrderCode and ChildOrderCode directly. An
                        // element that is not a dictionary or lacks those keys throws here, which
                        // ends the whole batch before any confirmation is sent.
                        Log.WriteLog("开始" + manner.ToString() + "处理" + Type.ToString() + "的账单\r\nparent:" + orderData["ParentOrderCode"].ToString() + " child:" + orderData["ChildOrderCode"].ToString());
                        string errorMsg = "";
                        // Only orders for which HandleSpecialOrder returned true are confirmed:
                        // duplicates, pending stores, accepted orders and successful
                        // auto-refusals. Failed ones are only logged and left out of the
                        // confirmation.
                        if (HandleSpecialOrder(false, order as Dictionary<string, object>, out errorMsg))
                        {
                            confirmList.Add(orderData["UID"].ToString());
                        }
                        else
                            Log.WriteLog("再惠账单处理失败，" + errorMsg);
                    }
                    // Builds a comma-separated key list, e.g. keys a, b and c give "a,b,c"; the
                    // blank check keeps a leading comma out.
                    string confirmKeys = "";
                    foreach (var key in confirmList)
                    {
                        if (!string.IsNullOrWhiteSpace(confirmKeys))
                            confirmKeys += ",";
                        confirmKeys += key;
                    }
                    if (!string.IsNullOrWhiteSpace(confirmKeys))
                    {
                        // One confirmation call covers the whole batch, then the handle-list tab
                        // is told to refresh its list of unhandled orders.
                        ConfirmOrder(confirmKeys);
                        DesktopInterop.LoadUrlSpecialType(E_TAB_TYPE.HANDLE_LIST, "javascript:refreshNoHandledZaiHuiOrder()");
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 处理支付信息
        /// </summary>
        /// <param name="manner"></param>
        /// <param name="jsonStr"></param>
        protected override void HandlePayInfo(E_GET_ORDER_MANNER manner, string jsonStr)
        {
            lock (lockObj)
            {
                // Follows the same pattern as HandleOrderNow (same lockObj, response check and
                // comma-joined confirmation) but for payment records arriving after an order
                // exists.
                var js = JsonTool.Deserialize<HandleResult>(jsonStr);
                if (js.CompleteSuccess)
                {
                    object[] bizData = js.Data as object[];
                    if (Equals(null, bizData) || bizData.Length == 0)
                        return;
                    List<string> confirmList = new List<string>();
                    foreach (var biz in bizData)
                    {
                        var payRecord = biz as Dictionary<string, object>;
                        if (Equals(null, payRecord)) continue;
                        // HuiPayNum is optional. It is trimmed for the duplicate check, but the
                        // later BAK6 update reads it again untrimmed.
                        string huiPayNum = payRecord.ContainsKey("HuiPayNum") && !Equals(null, payRecord["HuiPayNum"]) ? payRecord["HuiPayNum"].ToString().Trim() : "";
                        // A payment counts as already booked when a settlement row carries its UID
                        // in Memo3, where the insert below stores it, or carries its HuiPayNum in
                        // Memo5. Either way it is confirmed and skipped.
                        var strSql = "SELECT count() FROM OrderJieSuan WHERE IFNULL(CAST(OrderJieSuan.Memo3 AS varchar(2000)),'') = '" + SqlText(payRecord["UID"].ToString()) + "' ";
                        if (!string.IsNullOrWhiteSpace(huiPayNum))
                            strSql += " OR IFNULL(Memo5,'') = '" + SqlText(huiPayNum) + "'";
                        var count = int.Parse(DataManager.Instance.ExecuteScalar(strSql).ToString());
                        if (count > 0)
                        {
                            confirmList.Add(payRecord["UID"].ToString());
                            continue;
                        }
                        var parentOrderCode = payRecord["OrderCode"].ToString();
                        var childOrderCode = payRecord["PlatOrderCode"].ToString();
                        // OrderCode from the payment record is used both as the local order ID for
                        // this lookup and in the OrderID column. An order found only in history is
                        // confirmed without any writes; one found in neither place is left
                        // unconfirmed.
                        var orderInfo = QianTai.GetOrderInfo(parentOrderCode);
                        if (Equals(null, orderInfo))
                        {
                            if (!Equals(null, QianTai.GetHisOrderInfo(parentOrderCode)))
                            {
                                confirmList.Add(payRecord["UID"].ToString());
                            }
                        }
                        else
                        {
                            var orderCode = orderInfo["OrderCode"].ToString();
                            var storeId = Convert.ToInt32(payRecord["StoreID"]);
                            // Amounts go through the money formatter before use. The discount is
                            // the gap between total and real pay, e.g. TotalMoney 100 and RealPay
                            // 85 give 15.
                            var totalMoney = Formatter.GetMoneyFormatter(Convert.ToDecimal(payRecord["TotalMoney"]));
                            var realMoney = Formatter.GetMoneyFormatter(Convert.ToDecimal(payRecord["RealPay"]));
                            var discountMoney = Formatter.GetMoneyFormatter(totalMoney - realMoney);

                            var noDiscountAmount = Formatter.GetMoneyFormatter(Convert.ToDecimal(payRecord["NoDiscountAmount"]));
                            var memo = "";
                            // A NoDiscountAmount of -1 takes the pay info fetched by order code.
                            // Otherwise Memo1 becomes the discountable part and the
                            // non-discountable part joined by ';', e.g. RealPay 85 with
                            // NoDiscountAmount 20 gives 65 and 20.
                            if (noDiscountAmount == -1)
                                //老款，未适配无优惠金额
                                memo = ZaiHuiUtil.GetZaiHuiPayInfo(parentOrderCode);
                            else
                                memo = Formatter.DecimalMoneyFormatter(realMoney - noDiscountAmount) + ";" + Formatter.DecimalMoneyFormatter(noDiscountAmount);
                            // DiscountType 10 appends the real pay amount as a third ';' field of
                            // the memo.
                            if (Convert.ToInt32(payRecord["DiscountType"]) == 10)
                            {
                                memo = memo + ";" + realMoney.ToString();
                            }

                            var lastSqls = new List<string>();
                            // When both real pay and discount are zero or less, nothing is written
                            // and the payment is not confirmed.
                            if (realMoney > 0 || discountMoney > 0)
                            {
                                var tempUser = UserManager.CurrentUser.UID;
                                var tempTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                                // relateKey is both the UID of the payment row and the Related
                                // value of the discount row, which ties the two settlement rows
                                // together.
                                var relateKey = Guid.NewGuid().ToString("N");
                                if (realMoney > 0)
                                {
                                    // This path looks subjects up by base name, unlike
                                    // ValidJieSuan and SetOrder. A missing subject throws out of
                                    // HandlePayInfo, so no confirmation is sent for the rest of
                                    // the batch.
                                    var caiWuKeMu = BaseDataHandler.Instance.GetBaseCaiWuKeMuBaseName("再惠小程序");
                                    if (Equals(null, caiWuKeMu))
                                        throw new Exception("未找到财务科目【再惠小程序】");
                                    // The payment row is written with JieSuanOrder 1 and the
                                    // discount row with 2. Memo3 carries the payment record UID
                                    // that the duplicate query above looks for.
                                    var sql = "  INSERT INTO OrderJieSuan(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime)  VALUES ('" + relateKey + "'," + storeId + ",'" + SqlText(parentOrderCode) + "','" + SqlText(orderCode) + "','" + caiWuKeMu.UID + "','" + caiWuKeMu.CWKMName + "'," + realMoney + ",0," + realMoney + ",0,'',1,1,'" + SqlText(memo) + "','0','" + SqlText(payRecord["UID"].ToString()) + "','" + tempUser + "','" + tempTime + "','" + tempUser + "','" + tempTime + "')";
                                    lastSqls.Add(sql);
                                }
                                if (discountMoney > 0)
                                {
                                    var caiWuKeMu = BaseDataHandler.Instance.GetBaseCaiWuKeMuBaseName("再惠优惠");
                                    if (Equals(null, caiWuKeMu))
                                        throw new Exception("未找到财务科目【再惠优惠】");
                                    var sql = "  INSERT INTO OrderJieSuan(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime,Related)  VALUES ('" + Guid.NewGuid().ToString("N") + "'," + storeId + ",'" + SqlText(parentOrderCode) + "','" + SqlText(orderCode) + "','" + caiWuKeMu.UID + "','" + caiWuKeMu.CWKMName + "'," + discountMoney + ",0," + discountMoney + ",0,'',2,1,'','0','','" + tempUser + "','" + tempTime + "','" + tempUser + "','" + tempTime + "','" + relateKey + "')";
                                    lastSqls.Add(sql);
                                }
                                // Order totals and BAK6 are set only while BAK6 is empty. The
                                // first payment sets both original and actual amount to TotalMoney
                                // with no discount; later payments leave the order amounts alone.
                                if (Equals(null, orderInfo["BAK6"]) || string.IsNullOrWhiteSpace(orderInfo["BAK6"].ToString()))
                                {
                                    huiPayNum = payRecord.ContainsKey("HuiPayNum") && !Equals(null, payRecord["HuiPayNum"]) ? payRecord["HuiPayNum"].ToString() : "";
                                    strSql = "UPDATE OrderInfo SET OrderYuanShiMoney = " + totalMoney + ",OrderShiJiMoney=" + totalMoney + ",OrderYouMianMoney=0,BAK6='" + SqlText(huiPayNum) + "' WHERE UID = '" + SqlText(orderInfo["UID"]) + "'";
                                    lastSqls.Add(strSql);
                                }
                            }
                            if (lastSqls.Count > 0)
                            {
                                // The inserts and the update run as one batch. On failure the
                                // payment is neither confirmed nor followed up, and nothing is
                                // logged.
                                if (DataManager.Instance.ExecuteBatch(lastSqls.ToArray()))
                                {
                                    Log.WriteLog("ZaiHuiOrderHandler HandlePayInfo():添加再惠支付成功，账单号" + orderCode);
                                    confirmList.Add(payRecord["UID"].ToString());
                                    // After booking, when CheckJieSuan holds, an order whose
                                    // actual amount was zero is first closed remotely.
                                    // OrderShiJiMoney here is the value read before the update
                                    // above. Finishing and printing the checkout slip happen only
                                    // if that close succeeded or was not needed.
                                    if (QianTai.CheckJieSuan(parentOrderCode))
                                    {
                                        bool isClose = true;
                                        if (Formatter.GetMoneyFormatter(Convert.ToDecimal(orderInfo["OrderShiJiMoney"])) == 0)
                                        {
                                            //关单
                                            isClose = ZaiHuiUtil.CloseOrder(parentOrderCode, false, out string errorMsg);
                                            if (!isClose)
                                                Log.WriteLog("HandlePayInfo小程序关单失败，原因：\r\n" + errorMsg);
                                        }
                                        //自动反结账
                                        if (isClose && QianTai.FinishOrderAndContinuation(parentOrderCode, "", true))
                                        {
                                            //打印
                                            var printObj = new PrintMethod();
                                            // The checkout slip is built on a new PrintMethod, not
                                            // tied to any transaction, after the order is
                                            // finished.
                                            printObj.GenerateJieZhangDan(parentOrderCode, false, false, false, false, false);
                                            printObj.PrintIt();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    string confirmKeys = "";
                    foreach (var key in confirmList)
                    {
                        if (!string.IsNullOrWhiteSpace(confirmKeys))
                            confirmKeys += ",";
                        confirmKeys += key;
                    }
                    if (!string.IsNullOrWhiteSpace(confirmKeys))
                    {
                        // Confirms every payment that was booked now, was already booked, or
                        // belongs to an order in history.
                        ConfirmPay(confirmKeys);
                    }
                }
            }
        }

        /// <summary>
        /// 验证对账科目
        /// </summary>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        private bool ValidJieSuan(out string errorMsg)
        {
            // Both subjects are checked even when the first is missing, so errorMsg can hold both
            // messages, joined without a separator.
            errorMsg = "";
            bool result = true;
            var huifuMeiShi = BaseDataHandler.Instance.GetSpecialCaiWuKeMu("再惠小程序", "再惠");
            if (Equals(null, huifuMeiShi))
            {
                result = false;
                errorMsg = "未找到财务科目【再惠小程序】";
            }
            var huifuYouhui = BaseDataHandler.Instance.GetSpecialCaiWuKeMu("再惠优惠", "再惠");
            if (Equals(null, huifuYouhui))
            {
                result = false;
                errorMsg += "未找到财务科目【再惠优惠】";
            }
            return result;
        }

        /// <summary>
        /// 品项全匹配
        /// </summary>
        /// <param name="dishList"></param>
        /// <returns></returns>
        private bool ValidDish(DataTable baseDishTable, List<Dictionary<string, object>> dishList, out string errorMsg)
        {
            // A dish passes when any base-dish row has its partner_dish_uid as UID, enabled or
            // not. SetOrder applies the stricter enabled, non-package filter and otherwise falls
            // back to a temporary dish.
            bool result = true;
            errorMsg = "";
            foreach (var dish in dishList)
            {
                if (baseDishTable.Select("UID = '" + SqlText(dish["partner_dish_uid"]) + "'").Length == 0)
                {
                    if (!string.IsNullOrWhiteSpace(errorMsg))
                        errorMsg += "、";
                    // Each unknown dish adds name(uid), joined by '、', and the suffix is added
                    // once at the end; an empty dish list passes.
                    errorMsg += dish["name"] + "(" + dish["partner_dish_uid"] + ")";
                }
            }
            if (!string.IsNullOrWhiteSpace(errorMsg))
            {
                result = false;
                errorMsg = errorMsg + "未能在客户端找到对应品项";
            }
            return result;
        }

        /// <summary>
        /// 判断沽清逻辑
        /// </summary>
        /// <param name="dishList"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        private bool JudgeGuQingCanGo(List<Dictionary<string, object>> dishList, out string errorMsg)
        {
            bool result = true;
            errorMsg = "";
            // GetGuQingList is keyed by dish UID; dishes absent from it have no limit.
            var guQingList = QianTai.GetGuQingList();
            foreach (var dish in dishList)
            {
                if (guQingList.ContainsKey(dish["partner_dish_uid"].ToString()))
                {
                    var dishNum = Convert.ToDecimal(guQingList[dish["partner_dish_uid"].ToString()]["DishNumber"]);
                    // Fails when the ordered amount exceeds what is left. For example, 3 ordered
                    // with DishNumber 2 adds the dish name followed by 只剩2, and DishNumber 0 or
                    // less adds the name followed by 已沽清. Messages are joined by ','.
                    if (Convert.ToDecimal(dish["amount"]) > dishNum)
                    {
                        result = false;
                        if (!string.IsNullOrWhiteSpace(errorMsg))
                        {
                            errorMsg += ",";
                        }
                        if (dishNum <= 0)
                            errorMsg += dish["name"] + "已沽清";
                        else
                            errorMsg += dish["name"] + "只剩" + dishNum;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 获取再惠关联的餐厅订单号（因为再惠订单号可能重复，所以需要加码成为餐厅的订单号）
        /// </summary>
        /// <param name="zaiHuiParentOrderID">再惠关联的父单号</param>
        /// <returns>若不存在则为再惠父单号，若存在则为再惠的子单号</returns>
        private string GetZaiHuiRelatedOrderID(string zaiHuiParentOrderID)
        {
            // Defaults to the platform parent code. When a record in state 收银机上传 exists for that
            // code, the first such row's ChildOrderID becomes the local order ID instead, so new
            // items join that order.
            string result = zaiHuiParentOrderID;
            string sql = "SELECT UID,ParentOrderID,ChildOrderID FROM ThirdChildOrderRecords with(nolock) WHERE ParentOrderID = '" + SqlText(zaiHuiParentOrderID) + "' AND Status = " + (int)E_HANDLED_STATE.收银机上传;
            var dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
            if (dt.Rows.Count > 0)
            {
                result = dt.Rows[0]["ChildOrderID"].ToString();
            }
            return result;
        }

        /// <summary>
        /// Writes one platform order into the local tables inside a single transaction, on a
        /// connection it opens and always closes. It either creates a new order (table row,
        /// OrderInfo row and a "ZH" code) or adds to the order stored under the mapped parent ID.
        /// It then adds dish rows, settlement rows for a paid order, the ThirdChildOrderRecords
        /// entry and a cleanup delete. After the batch it dispatches, prints, may finish and close
        /// the order, and commits; a false step or exception rolls back.
        /// </summary>
        private bool SetOrder(Dictionary<string, object> zhOrder, List<Dictionary<string, object>> dishList, Dictionary<string, object> payInfo, SysGroupUser curUser, DataTable dishTable, bool needConfirm, out string errorMsg)
        {
            bool result = false;
            errorMsg = "";
            // The data-layer lock is held for the whole transaction, including printing and the
            // remote close, so other users of that lock wait until this order is done.
            lock (DataManager.GetLockedDataObject())
            {
                IDbConnection conn = null;
                IDbTransaction sqlTran = null;
                try
                {
                    var storeId = Convert.ToInt32(zhOrder["StoreID"]);
                    // parentOrderID is the local order UID used in every insert and in the
                    // existence check below.
                    string parentOrderID = GetZaiHuiRelatedOrderID(zhOrder["ParentOrderCode"].ToString());
                    int dinnerType = Convert.ToInt32(zhOrder["DinnerType"]);
                    //商户实际支付金额
                    decimal totalMoney = 0;
                    //订单原始金额，优惠前金额
                    decimal originalMoney = 0;
                    //优惠减免金额
                    decimal discountMoney = 0;
                    //存在totalMoney情况
                    bool hasMoneyInfo = false;
                    string payMemo = "";
                    var nowTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                    var tempUser = curUser.UID;
                    var tempName = curUser.TrueName;
                    var childOrderCode = zhOrder["UID"].ToString();
                    var chuangJianShiJian = DateTime.Now;

                    conn = DataManager.Instance.GetConnection();
                    sqlTran = DataManager.Instance.BeginTrans(conn);
                    IDbCommand cmd = conn.CreateCommand();
                    cmd.Transaction = sqlTran;
                    // An existing order keeps its OrderCode; otherwise a new code is generated
                    // with the "ZH" prefix.
                    var dataTable = QianTai.GetOrderInfo(parentOrderID);
                    var isExistOrder = !Equals(null, dataTable);
                    string orderCode = "";
                    if (!isExistOrder)
                        orderCode = QianTai.GenSpecialOrderCode("ZH");
                    else
                        orderCode = dataTable["OrderCode"].ToString();
                    var zuoTaiUid = zhOrder["ZhuoTaiUID"].ToString();
                    string zuoTaiName = "";
                    string tiaMaLeiChuangID = "";
                    // A known table supplies its name and TMLCID. DinnerType "0" requires a known
                    // table and throws otherwise; for other types the ZhuoTaiUID value is kept as
                    // the table name and the table ID is cleared.
                    var dtZhuoTai = Cache.Instance.GetBaseDataRows("BaseZhuoTai", "UID = '" + SqlText(zuoTaiUid) + "'", "");
                    if (dtZhuoTai.Length > 0)
                    {
                        zuoTaiName = dtZhuoTai[0]["ZTName"].ToString();
                        tiaMaLeiChuangID = dtZhuoTai[0]["TMLCID"].ToString();
                    }
                    else if (Equals(zhOrder["DinnerType"].ToString(), "0"))
                    {
                        throw new Exception("找不到下单的桌台");
                    }
                    else
                    {
                        //外卖单取消桌号
                        zuoTaiName = zuoTaiUid;
                        zuoTaiUid = "";
                    }
                    // The batch ID is the time as hhmmssfff with a 12-hour hour, e.g. 15:42:07.123
                    // gives 34207123. It stays at or below 125959999, so it fits an int, and it
                    // tags the dish rows, the record and the dispatch.
                    var batchID = int.Parse(DateTime.Now.ToString("hhmmssfff"));
                    List<string> sql = new List<string>();
                    string orderZhuoTaiId = Guid.NewGuid().ToString("N");
                    var peopleNum = Convert.ToInt32(zhOrder["CustomerCount"]);
                    // A new order gets a new table row. An added order reuses the first existing
                    // table row and throws if there is none.
                    if (!isExistOrder)
                    {
                        sql.Add("INSERT INTO [OrderZhuoTai]([UID],[StoreID],[OrderID],[ZhuoTaiID],[ZhuoTaiName],[ZTPeopleNum],[ZhuoTaiDishOrder],[Memo],[AddUser],[AddTime],[UpdateUser],[UpdateTime],[WaiterID],[WaiterName],[BAK1],[BAK2])  VALUES('" + orderZhuoTaiId + "'," + storeId + ",'" + SqlText(parentOrderID) + "','" + SqlText(zuoTaiUid) + "','" + SqlText(zuoTaiName) + "'," + peopleNum + ",0,'','" + tempUser + "','" + nowTime + "','" + tempUser + "','" + nowTime + "','" + tempUser + "','" + tempName + "','','')");
                    }
                    else
                    {
                        var orders = QianTai.GetOrderZhuoTaiList(parentOrderID);
                        if (orders.Count <= 0)
                            throw new Exception("未找到加单的桌台");
                        orderZhuoTaiId = orders[0].UID;
                    }

                    //本单品项合计
                    decimal totalDishMoney = 0;
                    string orderDishIdStr = "";
                    //品项生成
                    if (dishList.Count > 0)
                    {
                        foreach (var dish in dishList)
                        {
                            // isNormal stays false, so both lookups below only match rows with
                            // IsPackage = 0.
                            bool isNormal = false;
                            DataRow[] rows = null;
                            if (!Equals(null, dish["partner_dish_uid"]) && !string.IsNullOrWhiteSpace(dish["partner_dish_uid"].ToString()))
                            {
                                rows = dishTable.Select("UID = '" + SqlText(dish["partner_dish_uid"].ToString()) + "'  AND IsEnable = 1 AND IsPackage = " + (isNormal ? 1 : 0));
                            }
                            // A dish with no partner UID, or with no enabled match, falls back to
                            // the first enabled temporary dish outside the listed names. Having
                            // none throws, which rolls the whole order back.
                            if (Equals(null, rows) || rows.Length == 0)
                            {
                                //处理特殊菜
                                rows = dishTable.Select("IsTemp = 1  AND IsEnable = 1 AND IsPackage = " + (isNormal ? 1 : 0) + " AND DishName NOT IN ('饿了么外卖临时菜','饿了么外卖打包费','饿了么外卖配送费','美团外卖临时菜','美团外卖打包费','美团外卖配送费')");
                                if (rows.Length == 0)
                                    throw new Exception("未找到品项【" + dish["name"] + "】");
                            }
                            var biz = rows[0];
                            var orderDishUid = Guid.NewGuid().ToString("N");
                            if (!string.IsNullOrWhiteSpace(orderDishIdStr))
                                orderDishIdStr += ",";
                            // Each new dish UID is added in quotes, e.g. 'a','b', to form the IN
                            // list used to read back exactly these dishes after the batch.
                            orderDishIdStr += "'" + orderDishUid + "'";
                            //合计数
                            var bizTotalFee = Formatter.GetMoneyFormatter(Convert.ToDecimal(dish["total_fee"].ToString()));
                            totalDishMoney = Formatter.GetMoneyFormatter(totalDishMoney + bizTotalFee);
                            //折扣金额
                            var zheKouMoney = Formatter.GetMoneyFormatter(bizTotalFee - Convert.ToDecimal(dish["price"].ToString()) * Convert.ToDecimal(dish["amount"].ToString()));
                            //sku解析
                            string zuoFangIds = "";
                            string zuoFangNames = "";
                            if (dish.ContainsKey("order_sku_ro_list"))
                            {
                                var skus = ToZaiHuiList(dish["order_sku_ro_list"]);
                                foreach (var sku in skus)
                                {
                                    // Only SKUs with a non-blank spec count. The spec joins the
                                    // names, and the second '_'-separated part of partnerSkuUid
                                    // joins the IDs, e.g. "x_12_y" gives 12. A UID with fewer than
                                    // two parts adds a name but no ID, so the two lists can differ
                                    // in length.
                                    if (!string.IsNullOrWhiteSpace(sku["spec"].ToString()))
                                    {
                                        if (!string.IsNullOrWhiteSpace(zuoFangNames))
                                            zuoFangNames += ",";
                                        zuoFangNames += sku["spec"].ToString();
                                        string[] skuParts = sku["partnerSkuUid"].ToString().Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                                        if (skuParts.Length >= 2)
                                        {
                                            if (!string.IsNullOrWhiteSpace(zuoFangIds))
                                                zuoFangIds += ",";
                                            zuoFangIds += skuParts[1];
                                        }
                                    }
                                }
                            }

                            //插入品项
                            string sqlDish = "INSERT INTO  OrderZhuoTaiDish(UID, StoreID, OrderID, OrderZhuoTaiID, DishID,DishName, DishTypeID, DishTypeName,UnitID, UnitName, DishNum, DishTuiCaiNum, DishZengSongNum, DishNumOK, DishTZS, DishPrice, DishVIPPrice, DishWebPrice, DishTotalMoney, DishZheKouMoney, DishPaidMoney,DishZuoFaMoney, DishCostMoney,DishTiChengMoney, DishStatusDesc, DishStatusID, WaiterID, WaiterName,IsPackage,BatchID,DishDisplayOrder, ShangCaiShiJian, IsHuaCai,HuaCaiNum, IsTemp, ZuoFaIDs, ZuoFaNames, KouWeiIDS,KouWeiNames, Memo1, Memo2, Memo3, Memo4,Memo5,Memo6, AddUser, AddTime, UpdateUser, UpdateTime,SongDanUserName,SongDanTime,IsTeJia,OriginPrice,ShiTeJiaParam,ActivityMode,ActivityParam,ActivityTimes)VALUES ('" + orderDishUid + "'," + storeId + ",'" + SqlText(parentOrderID) + "','" + orderZhuoTaiId + "','" + biz["UID"].ToString() + "','" + dish["name"].ToString().Replace("'", "''") + "','" + biz["TypeID"].ToString() + "','" + biz["TypeName"].ToString() + "','" + biz["UnitID"].ToString() + "','" + biz["UnitName"].ToString() + "'," + Convert.ToDecimal(dish["amount"].ToString()) + ",0,0,1,0," + Convert.ToDecimal(dish["price"].ToString()) + "," + biz["MemberPrice"].ToString() + "," + biz["WebPrice"].ToString() + "," + bizTotalFee + ",0," + bizTotalFee + "," + zheKouMoney + "," + biz["CostMoney"].ToString() + ",0,'',0,'" + tempUser + "','" + tempName + "'," + (isNormal ? 1 : 0) + "," + batchID + ",1,'" + nowTime + "',0,'" + (QianTai.GenerateHuaCaiNumWithCMD(cmd, out string huaCaiNum, out string huaCaiError) ? huaCaiNum : "0000") + "'," + (CommonTool.ConvertToBool(biz["IsTemp"]) ? 1 : 0) + ",'" + SqlText(zuoFangIds) + "','" + SqlText(zuoFangNames) + "','','','','" + (CommonTool.ConvertToBool(biz["ChangeZuofa"]) ? "1" : "0") + "','','','','','" + tempUser + "','" + nowTime + "','" + tempUser + "','" + nowTime + "','" + tempName + "','" + nowTime + "',0," + biz["SalePrice"].ToString() + ",'',1,'',0)";
                            sql.Add(sqlDish);
                        }
                    }
                    //优惠验证
                    string payProof = "";
                    // Settlement rows are written only for a paid order, using the same subject
                    // lookup as ValidJieSuan. For example, original_amount 100 and total_amount 85
                    // give a payment row of 85 and a discount row of 15, linked through
                    // consumesKey.
                    if (payInfo.Count > 0 && CommonTool.ConvertToBool(payInfo["do_paid"]))
                    {
                        payProof = ZaiHuiUtil.GetZaiHuiPayNum(parentOrderID);
                        totalMoney = Formatter.GetMoneyFormatter(Convert.ToDecimal(payInfo["total_amount"]));
                        originalMoney = Formatter.GetMoneyFormatter(Convert.ToDecimal(payInfo["original_amount"]));
                        discountMoney = Formatter.GetMoneyFormatter(originalMoney - totalMoney);
                        hasMoneyInfo = true;
                        var consumesKey = Guid.NewGuid().ToString("N");
                        //收银
                        if (totalMoney > 0)
                        {
                            var caiWuKeMu = BaseDataHandler.Instance.GetSpecialCaiWuKeMu("再惠小程序", "再惠");
                            if (Equals(null, caiWuKeMu))
                                throw new Exception("未找到财务科目【再惠小程序】");
                            var caiWuSql = "  INSERT INTO OrderJieSuan(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime)  VALUES ('" + consumesKey + "'," + storeId + ",'" + SqlText(parentOrderID) + "','" + SqlText(orderCode) + "','" + caiWuKeMu.UID + "','" + caiWuKeMu.CWKMName + "'," + totalMoney + ",0," + totalMoney + ",0,'',1,1,'" + SqlText(ZaiHuiUtil.GetZaiHuiPayInfo(parentOrderID)) + "','0','','" + tempUser + "','" + nowTime + "','" + tempUser + "','" + nowTime + "')";
                            sql.Add(caiWuSql);
                        }
                        //优惠
                        if (discountMoney > 0)
                        {
                            var caiWuKeMu = BaseDataHandler.Instance.GetSpecialCaiWuKeMu("再惠优惠", "再惠");
                            if (Equals(null, caiWuKeMu))
                                throw new Exception("未找到财务科目【再惠优惠】");
                            var caiWuSql = "  INSERT INTO OrderJieSuan(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3,AddUser, AddTime, UpdateUser, UpdateTime,Related)  VALUES ('" + Guid.NewGuid().ToString("N") + "'," + storeId + ",'" + SqlText(parentOrderID) + "','" + SqlText(orderCode) + "','" + caiWuKeMu.UID + "','" + caiWuKeMu.CWKMName + "'," + discountMoney + ",0," + discountMoney + ",0,'',2,1,'','0','','" + tempUser + "','" + nowTime + "','" + tempUser + "','" + nowTime + "','" + consumesKey + "')";
                            sql.Add(caiWuSql);
                        }
                    }
                    //订单生成
                    if (dinnerType == 1 || !isExistOrder)
                    {
                        if (!hasMoneyInfo)
                            originalMoney = totalDishMoney;
                        string sqlOrderInfo = "INSERT INTO [OrderInfo]([UID],[StoreID],[OrderCode],[TMLCID],[IsMember],[IsFromWeb],[PriceType],[TotalPeopleNum],[MemberID],[MemberName],[MemberLevel],[OrderStatus],[PreordainTypeID],[PreordainID],[OrderYuanShiMoney],[OrderCostMoney],[OrderShiJiMoney],[OrderZheKouMoney],[OrderYouMianMoney],[OrderMoLingMoney],[OrderMemberMoney],[FaPiaoMoney],[OrderDesc],[IsMerge] ,[MergeTag],[BeginTime],[EndTime],[FanJieSuanNum],[AddUser],[AddTime],[AddName],[UpdateUser],[UpdateTime],[Memo],[TaiKaHao],[JieSuanUserID],[JieSuanUserName],[JieSuanTime],[BanCiHaoID],[LianTaiMark],[IsWaiMai],[BAK1],[BAK2],[BAK3],[ManagerID],[ManagerName],[IsEnterPayQueue],[BAK4],[BAK5],[OrderFenTanShiShouMoney],[ReportFormat],[Source],[BAK6]) VALUES('" + SqlText(parentOrderID) + "'," + storeId + ",'" + SqlText(orderCode) + "','" + tiaMaLeiChuangID + "',0,1,1," + peopleNum + ",'','',0,0,'','',"
                            + originalMoney + ",0," + originalMoney + ",0,0,0,0,0,'" + payMemo + "',0,'','" + chuangJianShiJian.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + chuangJianShiJian.ToString("yyyy-MM-ddTHH:mm:ss") + "',0,'" + tempUser + "','" + nowTime + "','" + tempName + "','" + tempUser + "','" + nowTime + "','',"
                            + "'" + (Equals(zhOrder["DinnerType"].ToString(), "1") ? SqlText(zuoTaiName) : "") + "'," + "'" + tempUser + "','" + tempName + "','" + nowTime + "','','',0,'','','','','',0,'','',0,0," + 55 + ",'" + SqlText(payProof) + "')";
                        sql.Add(sqlOrderInfo);
                    }
                    else
                    {
                        // Adding to an existing order accumulates amounts. For example, stored
                        // values of 50 original and 45 actual plus unpaid dishes of 30 give 80, 75
                        // and a discount of 5.
                        if (!hasMoneyInfo)
                        {
                            originalMoney = totalDishMoney;
                            totalMoney = totalDishMoney;
                        }
                        originalMoney = Formatter.GetMoneyFormatter(originalMoney + Convert.ToDecimal(dataTable["OrderYuanShiMoney"].ToString()));
                        totalMoney = Formatter.GetMoneyFormatter(totalMoney + Convert.ToDecimal(dataTable["OrderShiJiMoney"].ToString()));
                        discountMoney = Formatter.GetMoneyFormatter(originalMoney - totalMoney);
                        //更新订单金额
                        if (!string.IsNullOrWhiteSpace(payProof) && (!Equals(null, dataTable["BAK6"]) && !string.IsNullOrWhiteSpace(dataTable["BAK6"].ToString())))
                        {
                            payProof = "";
                        }
                        string sqlUpdateOrder = "UPDATE OrderInfo SET OrderYuanShiMoney = " + originalMoney + ",OrderShiJiMoney = " + totalMoney + ",OrderYouMianMoney = " + discountMoney + ",UpdateTime = '" + nowTime + "',UpdateUser='" + tempUser + "' WHERE UID = '" + SqlText(parentOrderID) + "'";
                        if (!string.IsNullOrWhiteSpace(payProof))
                        {
                            sqlUpdateOrder = "UPDATE OrderInfo SET OrderYuanShiMoney = " + originalMoney + ",OrderShiJiMoney = " + totalMoney + ",OrderYouMianMoney = " + discountMoney + ",BAK6='" + SqlText(payProof) + "',UpdateTime = '" + nowTime + "',UpdateUser='" + tempUser + "' WHERE UID = '" + SqlText(parentOrderID) + "'";
                        }
                        sql.Add(sqlUpdateOrder);
                    }

                    if (sql.Count > 0)
                    {
                        // The automatic path inserts a new record in state 已接单, keyed by the
                        // order's UID; the manual path updates the stored pending record. Both
                        // store the local order code and the batch ID in ParentOrderCode and
                        // ChildOrderCode.
                        if (!needConfirm)
                        {
                            //自动接单
                            string recordSql = string.Format("INSERT INTO ThirdChildOrderRecords(UID,StoreID, ParentOrderID, ParentOrderCode, ChildOrderID, ChildOrderCode, [Content], Source, Status, Memo, AddTime, AddUser,UpdateTime,UpdateUser,RelatedBatch,OrderStatus,ZhuoTaiID) VALUES('{0}',{1},'{2}','{3}','{4}','{5}','{6}',{7},{8},'{9}','{10}','{11}','{10}','{11}','{12}',{13},'{14}')",
                                SqlText(childOrderCode), storeId, SqlText(zhOrder["ParentOrderCode"]), SqlText(orderCode), SqlText(zhOrder["ChildOrderCode"]), batchID, EncryptorManager.EncodeBase64(JsonTool.Serialize(zhOrder)), 55, (int)E_HANDLED_STATE.已接单, "", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), curUser.UID, batchID, 0, SqlText(zuoTaiUid));
                            sql.Add(recordSql);
                        }
                        else
                        {
                            //已接单
                            string recordSql = "UPDATE ThirdChildOrderRecords SET Status = " + (int)E_HANDLED_STATE.已接单 + ",ParentOrderCode = '" + SqlText(orderCode) + "',ChildOrderCode='" + batchID + "',RelatedBatch = '" + batchID + "',UpdateTime = '" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "',UpdateUser='" + curUser.UID + "' WHERE UID = '" + SqlText(childOrderCode) + "'";
                            sql.Add(recordSql);
                        }

                        //临时再惠记录完成后删除，避免临时再惠数据的积累导致数据过多
                        sql.Add("DELETE FROM ThirdChildOrderRecords WHERE AddTime <= '" + DateTime.Now.AddDays(-15).ToString("yyyy-MM-ddTHH:mm:ss") + "'");
                        // The delete of records older than 15 days runs in the same batch, so it
                        // is rolled back together with the order if anything fails.
                        if (DataManager.Instance.ExecuteBatch(cmd, sql.ToArray()))
                        {
                            //打印
                            var printDishList = EntityTool.ToDictionaryList(DataManager.Instance.ExecuteQuery(cmd, "SELECT * FROM OrderZhuoTaiDish WHERE OrderID = '" + SqlText(parentOrderID) + "' AND DishStatusID = 0 AND UID IN (" + orderDishIdStr + ")", null));
                            var packageDishList = EntityTool.ToDictionaryList(DataManager.Instance.ExecuteQuery(cmd, "SELECT * FROM OrderPackageDishDetail WHERE OrderID = '" + SqlText(parentOrderID) + "'  AND DishStatusID = 0 AND OrderZhuoTaiDishID IN (" + orderDishIdStr + ")", null));
                            // The rows just written are read back through the same transaction
                            // with DishStatusID 0. If dispatch returns false, result stays false
                            // and everything is rolled back.
                            if (QianTai.SongDanForWeiXin(cmd, printDishList, packageDishList, "再惠", batchID.ToString()))
                            {
                                // Dispatch slips for the new dishes are prepared on a PrintMethod
                                // tied to the transaction's command, and printed only after
                                // commit.
                                PrintMethod pm = new PrintMethod(cmd);
                                //打印派单单据
                                QianTai.SetSongDanDanJu(pm, parentOrderID, orderZhuoTaiId, printDishList, packageDishList, "再惠", true, 1);
                                //判断是否存在结算，不存在则自动生成结算单
                                if (QianTai.CheckJieSuan(cmd, parentOrderID))
                                {
                                    //修改为已完成
                                    if (QianTai.FinishOrder(cmd, parentOrderID, ""))
                                    {
                                        bool isClose = true;
                                        // Only a zero actual amount on DinnerType 0 closes the
                                        // order remotely. A failed close is logged and the order
                                        // still commits, but it then goes to the upload queue
                                        // instead of being uploaded and printed.
                                        if (totalMoney == 0 && dinnerType == 0)
                                        {
                                            //关单
                                            isClose = ZaiHuiUtil.CloseOrder(parentOrderID, false, out string closeError);
                                            if (!isClose)
                                                Log.WriteLog("SetOrder小程序关单失败，原因：\r\n" + closeError);
                                        }
                                        // The commit comes before printing, so print output only
                                        // follows committed data.
                                        DataManager.Instance.CommitTrans(sqlTran);
                                        pm.PrintIt();
                                        result = true;
                                        if (isClose)
                                        {
                                            //异步上传
                                            ThreadPool.QueueUserWorkItem(o =>
                                            {
                                                // The upload runs on a thread-pool thread after
                                                // commit, once result is already true.
                                                ThirdPlatformUpload.Instance.UploadData(parentOrderID);
                                            });

                                            //外部打印
                                            var pp = new PrintMethod();
                                            pp.GenerateJieZhangDan(parentOrderID, false, false, false, false, false);
                                            pp.PrintIt();
                                        }
                                        else
                                        {
                                            //未关单传入队列
                                            UploadDeskState.GetInstance().AddToUploadList(parentOrderID);
                                        }
                                    }
                                    else
                                    {
                                        DataManager.Instance.CommitTrans(sqlTran);
                                        pm.PrintIt();
                                        result = true;
                                        //未关单传入队列
                                        UploadDeskState.GetInstance().AddToUploadList(parentOrderID);
                                    }
                                }
                                else
                                {
                                    DataManager.Instance.CommitTrans(sqlTran);
                                    pm.PrintIt();
                                    result = true;
                                    //未关单传入队列
                                    UploadDeskState.GetInstance().AddToUploadList(parentOrderID);
                                }
                                // Runs whenever dispatch succeeded, whichever branch committed.
                                if (QianTai.CheckUploadGuQing(printDishList, packageDishList))
                                {
                                    //如果有沽清菜需要再次上传一次，解决反结沽清菜上传有问题的情况
                                    ThreadPool.QueueUserWorkItem(o =>
                                    {
                                        new UploadClass().UploadGuQingData("");
                                    });
                                }
                            }
                        }
                    }
                    //自动接单失败，清空缓存
                    if (!result)
                    {
                        // Reached when the batch or dispatch failed; the transaction is rolled
                        // back and a generic message is returned.
                        errorMsg = "操作不成功";
                        DataManager.Instance.RollbackTrans(sqlTran);
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLog("ShangYouOrderHandler AddTangShi():" + e.ToString());
                    // An exception rolls back only once a transaction exists; one thrown before
                    // that leaves errorMsg empty and result false.
                    if (!Equals(null, sqlTran))
                    {
                        errorMsg = ("操作不成功,原因：\r\n" + e.Message);
                        DataManager.Instance.RollbackTrans(sqlTran);
                    }
                }
                finally
                {
                    // The connection is closed in every case, after commit or rollback.
                    if (!Equals(null, conn))
                        DataManager.Instance.CloseConnection(conn);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns a running number kept in the local parameter ZHTaiKa. It is 1 when the parameter
        /// is missing or was last updated in an earlier meal-period date, otherwise the stored
        /// value plus one, e.g. 7 gives 8. Each call stores the new value.
        /// </summary>
        private int GenerateTaiKa()
        {
            var taiKa = Settings.GetLocalParam("ZHTaiKa");
            if (Equals(null, taiKa))
            {
                Settings.SetLocalParam("ZHTaiKa", "1");
                return 1;
            }
            //获取这个时间所在的餐别时间
            DateTime old = CanBieHandler.Instance.GetCanBieDate(taiKa.UpdateTime);
            DateTime now = CanBieHandler.Instance.GetCanBieDate(DateTime.Now);
            if (old.CompareTo(now) < 0)
            {
                Settings.SetLocalParam("ZHTaiKa", "1");
                return 1;
            }
            int addOne = 1;
            // A stored value that does not parse sets addOne to 0, so the result is 1.
            int.TryParse(taiKa.Value, out addOne);
            addOne++;
            Settings.SetLocalParam("ZHTaiKa", addOne.ToString());
            return addOne;
        }

        // 接单
        public bool AcceptOrder(string recordsID, out string errorMsg)
        {
            // Holds lockObj like the batch handlers, so a manual accept cannot interleave with
            // automatic order handling. The stored Content is decoded from Base64 and handled with
            // needConfirm true.
            lock (lockObj)
            {
                string orderSql = "SELECT UID,Content FROM ThirdChildOrderRecords WHERE UID = '" + recordsID?.Replace("'", "''") + "'";
                List<Dictionary<string, object>> resultList = EntityTool.ToDictionaryList(DataManager.Instance.ExecuteQueryReturnTable(orderSql, null));

                if (resultList.Count > 0)
                {
                    return HandleSpecialOrder(true, (Dictionary<string, object>)EntityTool.ToDictionary(StringTool.DecodeBase64(resultList[0]["Content"].ToString())), out errorMsg);
                }
                else
                {
                    // An unknown record ID returns false without contacting the server.
                    errorMsg = "未找到再惠账单记录";
                    return false;
                }
            }
        }

        /// <summary>
        /// 拒单
        /// </summary>
        private bool AutoRefuseOrder(Dictionary<string, object> zaiHuiOrder, string reason, out string errorMsg)
        {
            // The local record is written only after the remote refusal succeeds. A failed insert
            // is just logged, so the method still returns true.
            var result = ZaiHuiUtil.RefuseOrder(zaiHuiOrder["ChildOrderCode"].ToString(), reason, out errorMsg);
            if (result)
            {
                Log.WriteLog("AutoRefuseOrder() 再惠小程序自动拒单(" + zaiHuiOrder["ParentOrderCode"]?.ToString() + ")，原因：" + reason);
                // The reason is cut to 23 characters before storing, e.g. a 30-character message
                // keeps its first 23, and its quotes are doubled afterwards.
                if (reason.Length > 23)
                    reason = reason.Substring(0, 23);
                string addJiLuSql = string.Format("INSERT INTO ThirdChildOrderRecords(UID, StoreID, ParentOrderID, ParentOrderCode, ChildOrderID, ChildOrderCode, [Content], Source, Status, Memo, AddTime, AddUser,UpdateTime,UpdateUser,RelatedBatch,OrderStatus,ZhuoTaiID) VALUES('{0}',{1},'{2}','{3}','{4}','{5}','{6}',{7},{8},'{9}','{10}','{11}','{10}','{11}','{12}',{13},'{14}')",
                    SqlText(zaiHuiOrder["UID"]), Convert.ToInt32(zaiHuiOrder["StoreID"]), SqlText(zaiHuiOrder["ParentOrderCode"]), "", SqlText(zaiHuiOrder["ChildOrderCode"]), "", EncryptorManager.EncodeBase64(JsonTool.Serialize(zaiHuiOrder)), 55, (int)E_HANDLED_STATE.已拒单, reason.Replace("'", "''"), DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), UserManager.CurrentUserID, "", 0, SqlText(zaiHuiOrder["ZhuoTaiUID"].ToString()));
                if (!DataManager.Instance.ExecuteNonQuery(addJiLuSql))
                {
                    Log.WriteLog("再惠小程序自动拒单成功，但插入ThirdChildOrderRecords数据失败");
                }
            }
            return result;
        }

        //拒单
        public bool RefuseOrder(string childOrderNo, string reason, out string errorMsg)
        {
            // Updates every record whose ChildOrderID matches, with the same 23-character cut of
            // the reason. The update's result is ignored and the remote result is returned.
            var result = ZaiHuiUtil.RefuseOrder(childOrderNo, reason, out errorMsg);
            if (result)
            {
                if (reason.Length > 23)
                    reason = reason.Substring(0, 23);
                string sql = "UPDATE ThirdChildOrderRecords SET Status = " + (int)E_HANDLED_STATE.已拒单 + ",Memo='" + reason.Replace("'", "''") + "',UpdateTime = '" + (DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")) + "',UpdateUser='" + UserManager.CurrentUserID + "' WHERE ChildOrderID = '" + childOrderNo?.Replace("'", "''") + "'";
                DataManager.Instance.ExecuteNonQuery(sql);
            }
            return result;
        }

        /// <summary>
        /// 再惠通知退单：本地账单退单后在再惠退款
        /// </summary>
        protected override bool SetOrderRefund(string orderCode, bool isPrint, out string errorMsg)
        {
            // The local refund runs first and the platform refund only after it succeeds, so a
            // failed local refund never reaches the platform.
            if (!QianTai.Refund(orderCode, out errorMsg))
            {
                return false;
            }
            return ZaiHuiUtil.RefundOrder(orderCode, out errorMsg);
        }

        protected bool JudgeExistZaiHuiOrder(string orderKey)
        {
            // Existence is checked by record UID, the same key HandleSpecialOrder and SetOrder
            // write.
            string sql = string.Format("SELECT count(*) C FROM ThirdChildOrderRecords WHERE uid='{0}'", SqlText(orderKey));
            return Convert.ToInt32(DataManager.Instance.ExecuteScalar(sql)) > 0;
        }

        private List<Dictionary<string, object>> ToZaiHuiList(object data)
        {
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            try
            {
                string rs = "";
                // A JArray is turned back into its JSON text; any other value is serialized first,
                // and both are parsed into a list. Parse failures are logged and give an empty
                // list.
                if (!Equals(null, data as JArray))
                {
                    rs = data.ToString();
                }
                else
                {
                    rs = JsonTool.Serialize(data);
                }
                result = JsonTool.ToDictionaryList(rs);
            }
            catch (Exception e)
            {
                Log.WriteLog("ZaiHuiOrderHandler ToZaiHuiList():" + e.ToString());
            }
            return result;
        }

        private static string SqlText(object value)
        {
            // Doubles single quotes for SQL literals. Null stays null, and concatenating null into
            // a query string yields an empty value.
            return value?.ToString()?.Replace("'", "''");
        }

    }


}
