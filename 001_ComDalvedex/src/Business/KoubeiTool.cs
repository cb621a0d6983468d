/*
 * Reports restaurant orders to the Alipay open platform's offline user-action record API. An
 * instance's constructor sets the shared static credentials and kbStoreID. It picks test
 * credentials when the server URL matches a test host, then overrides them from a Base64 JSON
 * local parameter. The static OrderDishes reads those statics, so the constructor must run first
 * for a store's own settings to apply. KouBeiDataUpLoad drives the flow: GetOrderInfo and
 * GetOrderInfoFinishPay read open and recently settled orders into OrderDishesInput objects, each
 * is sent twice under two order types, and settled orders accepted both times are marked in
 * OrderInfoForKouBei so later runs skip them.
 */
using Aop.Api;
using Aop.Api.Request;
using Aop.Api.Response;
using Com.Dalvedex.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Com.Dalvedex.Business
{
    /// <summary>
    /// The credentials and store ID are static, so every OrderDishes call in the process shares
    /// them, and constructing a new instance changes them for all later calls.
    /// </summary>
    public class KoubeiTool
    {
        //应用签名 私钥(需手工更换)
        public static string merchant_private_key = "YOUR_MERCHANT_PRIVATE_KEY";
        //支付宝公钥(需手工更换)
        public static string alipay_public_key = "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAnMN9B3/Dmjc6r5WJjiumknY1SGaIDBuYgvoa2HjTMewQp15HYI57ujOOhGNj4+UATZCMBKW3j5FCH6A5NG7cRMaqF4ygCeE+CY9ntoX2KVDcQ92+veBFF+ulaQtzFFGNkjfApISjoRdnYaJKx9G98V0QfWwdc78wYI7c9j/JkzO8U7uWuTbdEvNvVSCEcQ1dTuTbDTx0QjkJhcIi9kZYk+OiZRE6aYhQ98nVR1b2MCwmLzLDR8lDL8wZQ6bp5698PwaGBOdf2+EvQeEQOZ3KTE1fYvj3PICLskdmxXiNQmJ02wWGvzYrJ7PypgVnayHar6p5xSXPIQghite6/6g4PwIDAQAB";
        //应用ID
        public static string appId = "YOUR_APP_ID";

        //域名
        public static string domain =Settings.GetLocalSetting<string>("defaulturl", "");
        /// <summary>
        /// Koubei shop ID sent as shop_id. It stays empty unless the constructor finds a
        /// KouBeiParam setting, and both order readers copy it into each input they build.
        /// </summary>
        public static string kbStoreID = "";

        /// <summary>
        /// One dish line of an order. The queries produce price as DishPrice times 100, and
        /// UpdateDataTable makes price and num integers before the rows are mapped here.
        /// </summary>
        public class DishDetail
        {
            //菜品ID
            public string goodsId { get; set; }
            // goodsId标识的菜品总价，单位分必须大于0 
            public int price { get; set; }
            //菜品个数
            public int num { get; set; }
            //菜品名称
            public string goodsName { get; set; }
        }

        /// <summary>
        /// Everything OrderDishes needs for one upload. Type 0 builds an open-order record with pay
        /// and add-dish links, and any other value builds a settled record with a single reorder
        /// link. All amounts are in fen.
        /// </summary>
        public class OrderDishesInput
        {
            //下单类型 0 下单 1 结单 
            public int Type { get; set; }
            //口碑集团ID
            public string KoBeiShopId { get; set; }
            //优化惠集团ID
            public string GroupId { get; set; }
            //优化惠门店ID
            public string StoreId { get; set; }
            //菜品详情
            public List<DishDetail> DishDetailList { get; set; }

            //台位号
            public string TableNum { get; set; }
            //台位ID
            public string TableId { get; set; }
            //订单总价
            public int TotalPrice { get; set; }
            //订单实收金额
            public int RealPrice { get; set; }
            //订单折扣金额
            public int DiscountPrice { get; set; }
            //用餐人数
            public string PeopleNum { get; set; }
            //订单ID
            public string OutOrderId { get; set; }
            //下单人ID
            public string PushOrderUserId { get; set; }
            //付款人ID 此值取最后结账人、如果结单标志则上传空串
            public string PayUserId { get; set; }
            //下单人手机号
            public string Mobile { get; set; }
            //渠道
            public string Channel { get; set; }
            //支付时间
            public long PayTime { get; set; }
            //支付宝交易号
            public string PayOrderNo { get; set; }

            //下单类型 ，online_pay下单结单，order_dish 下单
            public string Order_Type { get; set; }
        }

        /// <summary>
        /// Its fields match the keys that GetOrderInfoFinishPay reads from the Base64 JSON in a
        /// settlement's JieSuanDesc: pay, payTime and payOrderNo.
        /// </summary>
        public class AliJieSuan
        {
            //支付时间	时间戳
            public long payTime { get; set; }
            //支付人ID
            public string pay { get; set; }
            //支付宝交易号
            public string payOrderNo { get; set; }
        }
        /// <summary>
        /// Loads the static credentials and kbStoreID for this server and store. It returns quietly
        /// when the KouBeiParam setting is empty, leaving the current values in place.
        /// </summary>
        public KoubeiTool()
        {
            //测试环境
            if (Settings.ServerUrl.IndexOf("http://v2.dalvedex.com") >= 0)
            {
                // These test credentials replace the production defaults in the static fields. A
                // KouBeiParam setting with a non-empty AppID still overrides them below.
                appId = "YOUR_TEST_APP_ID";
                merchant_private_key = "YOUR_TEST_MERCHANT_PRIVATE_KEY"; ;
                alipay_public_key = "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAlY5tIkGggeXCuflWpOQzEBfpN3XdKTqDR1W9rieQqPkOTDo7Us/B7CVE/7l86ieeLO+mGvXQvEa5K0J8nm3xwTPV+ZugZfOheXEBcRILEqatDbWISsygGDY2KwWmqe+EaiCYxu9glxIqvxcM7Wu+uaiZ/72CbjeTdkMjtAJr/xXoNAC/np5pYoxPTSsl/lIhSVat+hPjO2nr10qB2egNT1J/wWcIaBh3l2aFYUqnoFg1M3K5o3+hhOWgi4ps9Wleu8zUliBsnsJetPByOO1/lFWDzg7n+rdRRjbFwqEIaRR+SXyWrgkPSivb5DjpRXz4rTmHSUjpYChIQvUsWruckwIDAQAB";
            }
            try
            {
                // The setting holds Base64-encoded JSON shaped like the example below.
                string tmpkbStoreID = Settings.GetLocalParamValue("KouBeiParam", "");
                if (string.IsNullOrEmpty(tmpkbStoreID) == true)
                {
                    return;
                }
                else
                {
                    //{"StoreID":null,"AppID":"","PrivteKey":"","PublicKey":""}
                    JObject tmpJObject = (JObject)JsonConvert.DeserializeObject(StringTool.DecodeBase64(tmpkbStoreID));
                    // StoreID is taken whenever the setting parses, even when the credentials are
                    // kept. A key missing from the JSON makes the indexer return null, so ToString
                    // throws and the catch logs it; fields assigned before that point keep their
                    // new values.
                    kbStoreID = tmpJObject["StoreID"].ToString();
                    // An empty AppID keeps the current credentials, so a setting may carry only a
                    // store ID.
                    if (string.IsNullOrEmpty(tmpJObject["AppID"].ToString())==false)
                    {
                        appId = tmpJObject["AppID"].ToString();
                        merchant_private_key = tmpJObject["PrivteKey"].ToString();
                        alipay_public_key = tmpJObject["PublicKey"].ToString();
                    }
                }
            }
            catch (Exception ekx)
            {
                // The failure is logged and swallowed. The object stays usable with whatever
                // credentials the static fields already hold.
                Log.WriteLog("口碑取值失败,失败原因:" + ekx.ToString());
            }
        }


        /// <summary>
        /// Builds the biz_content JSON for one order, sends it synchronously and returns the SDK
        /// response without checking it; KouBeiDataUpLoad inspects it only for settled orders.
        /// DishDetailList must not be null, because it is enumerated without a check.
        /// </summary>
        public static AlipayOfflineProviderUseractionRecordResponse OrderDishes(OrderDishesInput input)
        {
            // The client signs with RSA2 using merchant_private_key, verifies with
            // alipay_public_key and uses the GBK charset. It reads the static fields at call time,
            // so it uses whatever the last constructor set.
            IAopClient client = new DefaultAopClient("https://openapi.alipay.com/gateway.do", appId, merchant_private_key, "json", "1.0", "RSA2", alipay_public_key, "GBK", false);

            // Random.Next excludes the upper bound, so the suffix ranges from 1000 to 9998. The
            // same value goes into all three action links of this call.
            int myRan = new Random().Next(1000, 9999);
            //下单或者结单模板

            JObject OrderOrder = new JObject();
            // Customer action link that opens payment for the table identified by TableId.
            OrderOrder.Add("name", "去付款");
            OrderOrder.Add("actionUrl", domain + "/WeiXinWeb/Stage/OrderZhuoTaiPay.html?GroupID=" + input.GroupId + "&StoreID=" + input.StoreId + "&ZhuoTaiUID=" + input.TableId + "&Ran=" + myRan);
            OrderOrder.Add("type", "pay");

            JObject PrintOrder = new JObject();
            // Add-dish link. It points to the same page as the reorder link below but is labelled
            // differently and typed pay.
            PrintOrder.Add("name", "加菜");
            PrintOrder.Add("actionUrl", domain + "/WeiXinWeb/Stage/Dish.html?IsWaiMai=0&GroupID=" + input.GroupId + "&StoreID=" + input.StoreId + "&zt=" + input.TableId + "&Ran=" + myRan);
            PrintOrder.Add("type", "pay");

            JObject CancerOrder = new JObject();
            CancerOrder.Add("name", "再下一单");
            CancerOrder.Add("actionUrl", domain + "/WeiXinWeb/Stage/Dish.html?IsWaiMai=0&GroupID=" + input.GroupId + "&StoreID=" + input.StoreId + "&zt=" + input.TableId + "&Ran=" + myRan);
            CancerOrder.Add("type", "");
            // Type 0 shows the pay and add-dish links, and any other type shows only the reorder
            // link.
            JArray tmpJArray = new JArray();
            if (input.Type == 0)
            {
                tmpJArray.Add(OrderOrder);
                tmpJArray.Add(PrintOrder);
            }
            else
            {
                tmpJArray.Add(CancerOrder);
            }

            // Identifies the store on both sides: the Koubei shop ID and this system's StoreID.
            JObject shopDo = new JObject();
            shopDo.Add("shop_id", input.KoBeiShopId);
            shopDo.Add("outer_id", input.StoreId);
            shopDo.Add("type", domain);
            // Each DishDetail is copied field by field into the dish array in list order, and an
            // empty list sends an empty array.
            JArray tmpDishDetail = new JArray();
            foreach (DishDetail tmpDishDetailItem in input.DishDetailList)
            {
                JObject tmpDishDetailJObject = new JObject();
                tmpDishDetailJObject.Add("goodsId", tmpDishDetailItem.goodsId);
                tmpDishDetailJObject.Add("goodsName", tmpDishDetailItem.goodsName);
                tmpDishDetailJObject.Add("num", tmpDishDetailItem.num);
                tmpDishDetailJObject.Add("price", tmpDishDetailItem.price);
                tmpDishDetail.Add(tmpDishDetailJObject);
            }

            // hasClosed, statusDesc and status all follow Type. A value of 0 gives 0, the ordered
            // text and 13; any other value gives 1, the paid text and 14.
            JObject actionDetail = new JObject();
            if (input.Type == 0)
            {
                actionDetail.Add("hasClosed", 0);
            }
            else
            {
                actionDetail.Add("hasClosed", 1);
            }
            if (input.Type == 0)
            {
                actionDetail.Add("statusDesc", "已下单");
            }
            else
            {
                actionDetail.Add("statusDesc", "已支付");
            }
            actionDetail.Add("totalPrice", input.TotalPrice);
            actionDetail.Add("realPrice", input.RealPrice);
            actionDetail.Add("discountPrice", input.DiscountPrice);
            // Channel is sent only for settled records. payTime and payOrderNo also need the
            // channel to be alipay, which GetOrderInfoFinishPay sets only when it decodes payment
            // data from JieSuanDesc.
            if (input.Type == 1)
            {
                actionDetail.Add("channel", input.Channel);
            }
            if (input.Type == 1 && input.Channel == "alipay")
            {
                actionDetail.Add("payTime", input.PayTime);
                actionDetail.Add("payOrderNo", input.PayOrderNo);
            }
            actionDetail.Add("tableCode", input.TableNum);
            actionDetail.Add("people", input.PeopleNum);
            actionDetail.Add("outOrderId", input.OutOrderId);
            // The detail link identifies the order by OutOrderId, which the readers fill from the
            // order code rather than the internal UID.
            actionDetail.Add("detailUrl", domain + "/WeiXinWeb/Stage/OrderDetail.html?GroupID=" + input.GroupId + "&StoreID=" + input.StoreId + "&OrderUID=" + input.OutOrderId);
            if (input.Type == 0)//下单
            {
                actionDetail.Add("status", 13);
            }
            else
            {
                actionDetail.Add("status", 14);
            }
            actionDetail.Add("actionUrlList", tmpJArray);
            actionDetail.Add("dish", tmpDishDetail);

            // Related users are pushOrder for whoever placed the order and pay for the payer. Each
            // is added only when its ID is non-empty, and the key is left out entirely when both
            // are empty.
            JArray tmpRealtionUserList = new JArray();
            if (!string.IsNullOrEmpty(input.PushOrderUserId))
            {
                JObject tmpPush = new JObject();
                tmpPush.Add("type", "pushOrder");
                tmpPush.Add("userId", input.PushOrderUserId);
                tmpRealtionUserList.Add(tmpPush);
            }

            if (!string.IsNullOrEmpty(input.PayUserId))
            {
                JObject tmpRealtion = new JObject();
                tmpRealtion.Add("type", "pay");
                tmpRealtion.Add("userId", input.PayUserId);
                tmpRealtionUserList.Add(tmpRealtion);
            }

            if (tmpRealtionUserList.Count > 0)
            {
                actionDetail.Add("realtionUserList", tmpRealtionUserList);
            }

            // Top-level request body. date_time is local server time at the moment the record is
            // built, not the order or payment time.
            JObject Biz_Contend = new JObject();
            Biz_Contend.Add("source", domain);
            Biz_Contend.Add("action_type", "order_dishes");
            Biz_Contend.Add("industry", "REPAST");
            Biz_Contend.Add("order_type", input.Order_Type);
            Biz_Contend.Add("date_time", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            Biz_Contend.Add("entity", "user");
            Biz_Contend.Add("action_outer_id", input.OutOrderId);
            Biz_Contend.Add("order_channel", "isv");
            Biz_Contend.Add("action_detail", actionDetail);
            Biz_Contend.Add("outer_shop_do", shopDo);
            // user_id prefers the payer over the person who placed the order. mobile is sent only
            // alongside a user_id, and when neither ID is set both keys are omitted.
            if (!string.IsNullOrEmpty(input.PayUserId))
            {
                Biz_Contend.Add("user_id", input.PayUserId);
                Biz_Contend.Add("mobile", input.Mobile);
            }
            else if (!string.IsNullOrEmpty(input.PushOrderUserId))
            {
                Biz_Contend.Add("user_id", input.PushOrderUserId);
                Biz_Contend.Add("mobile", input.Mobile);
            }



            // BizContent takes the JSON text, and the request type decides which API method the
            // client calls.
            AlipayOfflineProviderUseractionRecordRequest myRequest = new AlipayOfflineProviderUseractionRecordRequest();
            myRequest.BizContent = Biz_Contend.ToString();
            return client.Execute(myRequest);
        }

        /// <summary>
        /// Uploads open orders, then settled orders, then writes one database batch: a purge of old
        /// markers plus a marker for each settled order that both calls accepted. Any exception
        /// stops the rest of the run and is only logged; if it happens before ExecuteBatch, nothing
        /// is written.
        /// </summary>
        public void KouBeiDataUpLoad()
        {
            try
            {
                // Open orders are sent under both order types and their responses are ignored, so
                // they are sent again on every run.
                List<OrderDishesInput> tmpOrderDishes = GetOrderInfo();
                foreach (OrderDishesInput input in tmpOrderDishes)
                {
                    // Order_Type is set on the same input object right before each call, because
                    // OrderDishes reads it while building the body.
                    input.Order_Type = "online_pay";
                    OrderDishes(input);
                    input.Order_Type = "order_dish";
                    OrderDishes(input);
                }
                // The purge is queued first so it runs in the same batch as the new markers.
                List<string> tmpSql = new List<string>();
                // Removes markers older than three days. A purged marker belongs to an order
                // settled long before the three-hour window that GetOrderInfoFinishPay searches.
                tmpSql.Add("delete from OrderInfoForKouBei where AddTime <'" + DateTime.Now.AddDays(-3).ToString("yyyy-MM-ddTHH:mm:ss") + "'");
                List<OrderDishesInput> tmpJieSuanOrderDishes = GetOrderInfoFinishPay();
                foreach (OrderDishesInput input in tmpJieSuanOrderDishes)
                {
                    input.Order_Type = "online_pay";
                    AlipayOfflineProviderUseractionRecordResponse payResponse = OrderDishes(input);
                    input.Order_Type = "order_dish";
                    AlipayOfflineProviderUseractionRecordResponse dishResponse = OrderDishes(input);
                    // A marker is written only when both calls returned a non-null, non-error
                    // response. Otherwise the order is skipped and picked up again by a later run
                    // while it is still within three hours of settlement.
                    if (payResponse == null || payResponse.IsError || dishResponse == null || dishResponse.IsError)
                    {
                        continue;
                    }
                    // The marker stores the order code, which the NOT IN filters in
                    // GetOrderInfoFinishPay compare against. Quotes in the code and user ID are
                    // doubled so they stay inside the SQL literals.
                    tmpSql.Add("INSERT INTO OrderInfoForKouBei(UID,StoreID,OrderCode,AddUser,AddTime) VALUES('"
                        + Guid.NewGuid().ToString("N") + "'," + Convert.ToInt32(UserManager.CurrentStoreID) + ",'" + (input.OutOrderId ?? "").Replace("'", "''") + "','" + (UserManager.CurrentUserID ?? "").Replace("'", "''") + "','" + DateTime.Now.ToString() + "')");
                }
                // Runs the delete and all inserts together, after every upload has finished.
                DataManager.Instance.ExecuteBatch(tmpSql);
            }
            catch (Exception ex)
            {
                Log.WriteLog("KouBeiDataUpLoad 错误原因:" + ex.ToString());
            }

        }

        /// <summary>
        /// Builds Type 0 inputs for every order in OrderInfo that has a table row. Errors are
        /// logged rather than rethrown, and the list built so far is returned, which is empty when
        /// nothing matched.
        /// </summary>
        public List<OrderDishesInput> GetOrderInfo()
        {
            List<OrderDishesInput> tmpLIstOrderDishesInput = new List<OrderDishesInput>();
            try
            {
                // There is no WHERE clause, so every open order is read, and an order on several
                // tables yields one row per table.
                string sqlStr = " select OrderInfo.UID as OrderID,OrderInfo.OrderCode,OrderInfo.TotalPeopleNum,OrderZhuoTai.ZhuoTaiID,OrderZhuoTai.ZhuoTaiName" +
                                "  ,OrderInfo.OrderYuanShiMoney,OrderInfo.OrderShiJiMoney,OrderInfo.OrderZheKouMoney,OrderInfo.OrderYouMianMoney,OrderInfo.OrderMoLingMoney,orderinfo.BAK2 PushOrderUserId " +
                                " from OrderInfo with(nolock)" +
                                " INNER JOIN OrderZhuoTai with(nolock) on OrderInfo.UID=OrderZhuoTai.OrderID ";
                DataTable tmpOrderInfoData = DataManager.Instance.ExecuteQueryReturnTable(sqlStr, null);
                if (tmpOrderInfoData.Rows.Count > 0)
                {
                    List<string> orderCodeList = new List<string>();
                    foreach (DataRow itemRow in tmpOrderInfoData.Rows)
                    {
                        // Collects distinct order UIDs in the order they first appear, so an order
                        // with several table rows is uploaded once.
                        if (!object.Equals(itemRow["OrderID"], null) && !orderCodeList.Contains(itemRow["OrderID"].ToString()))
                        {
                            orderCodeList.Add(itemRow["OrderID"].ToString());
                        }
                    }
                    if (orderCodeList.Count <= 0)
                    {
                        return tmpLIstOrderDishesInput;
                    }

                    // All dish rows are read, not only those of the listed orders. price comes
                    // back multiplied by 100, so a DishPrice of 12.50 gives 1250.
                    string sqlOrderDishStr = " select OrderID,DishID as goodsId,DishName as goodsName,DishNum as num,DishPrice*100  as price from OrderZhuoTaiDish ";
                    DataTable tmpOrderDish = DataManager.Instance.ExecuteQueryReturnTable(sqlOrderDishStr, null);
                    List<DishDetailExtend> tmpDishDetailExtendList = new List<DishDetailExtend>();
                    if (!object.Equals(tmpOrderDish, null) && tmpOrderDish.Rows.Count > 0)
                    {
                        // UpdateDataTable first turns num and price into integers so the rows map
                        // onto DishDetailExtend.
                        tmpDishDetailExtendList = UpdateDataTable(tmpOrderDish).ToList<DishDetailExtend>();
                    }
                    for (int i = 0; i < orderCodeList.Count; i++)
                    {
                        // Dishes are matched to the order by UID and upcast to DishDetail. An
                        // order with no dish rows gets an empty list.
                        List<DishDetail> tmpdishDetailList = tmpDishDetailExtendList.Where(p => p.OrderID.Equals(orderCodeList[i])).ToList<DishDetail>();
                        // Only the first row returned supplies the table and amount fields, so a
                        // multi-table order reports its first table.
                        DataRow[] tmpOrderInfo = tmpOrderInfoData.Select("OrderID= '" + orderCodeList[i] + "' ", "");
                        // Group and store IDs come from the current session, not from the order
                        // row.
                        OrderDishesInput orderDishes = new OrderDishesInput { Type = 0, KoBeiShopId = kbStoreID, GroupId = UserManager.CurrentGroupID.ToString(), StoreId = UserManager.CurrentStoreID.ToString() };
                        if (tmpOrderInfo.Count() > 0)
                        {
                            orderDishes.TableNum = object.Equals(tmpOrderInfo[0]["ZhuoTaiName"], null) ? "" : tmpOrderInfo[0]["ZhuoTaiName"].ToString();
                            orderDishes.TableId = object.Equals(tmpOrderInfo[0]["ZhuoTaiID"], null) ? "" : tmpOrderInfo[0]["ZhuoTaiID"].ToString();
                            // Money columns are in yuan and converted to fen, for example 88.80
                            // becomes 8880. A DBNull value is taken as 0.
                            orderDishes.TotalPrice = tmpOrderInfo[0]["OrderYuanShiMoney"] == DBNull.Value ? 0 : Convert.ToInt32(Convert.ToDecimal(tmpOrderInfo[0]["OrderYuanShiMoney"].ToString()) * 100);
                            orderDishes.RealPrice = tmpOrderInfo[0]["OrderShiJiMoney"] == DBNull.Value ? 0 : Convert.ToInt32(Convert.ToDecimal(tmpOrderInfo[0]["OrderShiJiMoney"].ToString()) * 100);
                            orderDishes.PeopleNum = object.Equals(tmpOrderInfo[0]["TotalPeopleNum"], null) ? "" : tmpOrderInfo[0]["TotalPeopleNum"].ToString();
                            orderDishes.OutOrderId = object.Equals(tmpOrderInfo[0]["OrderCode"], null) ? "" : tmpOrderInfo[0]["OrderCode"].ToString();
                        }
                        else
                        {
                            // Fallback values used when no row matches the UID.
                            orderDishes.TableNum = "";
                            orderDishes.TableId = "";
                            orderDishes.TotalPrice = 0;
                            orderDishes.RealPrice = 0;
                            orderDishes.PeopleNum = "0";
                            orderDishes.OutOrderId = "";
                        }
                        orderDishes.DishDetailList = tmpdishDetailList;
                        // The discount is derived rather than read: a total of 10000 fen and a
                        // real price of 8880 give 1120.
                        orderDishes.DiscountPrice = orderDishes.TotalPrice - orderDishes.RealPrice;
                        //下单人ID设置
                        orderDishes.PushOrderUserId = object.Equals(tmpOrderInfo[0]["PushOrderUserId"], null) ? "" : tmpOrderInfo[0]["PushOrderUserId"].ToString();
                        // Mobile is always empty here, so OrderDishes sends an empty mobile
                        // whenever it sends a user_id.
                        orderDishes.Mobile = "";
                        tmpLIstOrderDishesInput.Add(orderDishes);
                    }
                }
                return tmpLIstOrderDishesInput;
            }
            catch (Exception ex)
            {
                Log.WriteLog("GetOrderInfo 错误信息:" + ex.ToString());
                return tmpLIstOrderDishesInput;
            }
        }

        //获取已经结账的账单 带支付方式
        public List<OrderDishesInput> GetOrderInfoFinishPay()
        {
            // Builds Type 1 inputs for orders settled in the last three hours that have no marker
            // in OrderInfoForKouBei. It also decodes payment data from the settlement description
            // where present.
            List<OrderDishesInput> tmpLIstOrderDishesInput = new List<OrderDishesInput>();
            try
            {
                // Every time filter below uses this one cutoff, so the order query and the dish
                // query cover the same window.
                DateTime tmpWhereTime = DateTime.Now.AddHours(-3);
                // The first half of the UNION returns orders with a settlement line whose
                // accounting subject name contains 支付宝, or whose type's name does when a type is
                // set. The second half returns the other orders in the window, with Memo1 blanked.
                // Both halves exclude order codes that already have a marker.
                string sqlStr = " select HisOrderInfo.UID as OrderID,HisOrderInfo.OrderCode,HisOrderInfo.TotalPeopleNum,HisOrderZhuoTai.ZhuoTaiID,HisOrderZhuoTai.ZhuoTaiName" +
                                "  ,HisOrderInfo.OrderYuanShiMoney,HisOrderInfo.OrderShiJiMoney,HisOrderInfo.OrderZheKouMoney,HisOrderInfo.OrderYouMianMoney,HisOrderInfo.OrderMoLingMoney,HisOrderInfo.BAK2 PushOrderUserId," +
                                "HisOrderJieSuan.Memo1 as Memo1,HisOrderJieSuan.JieSuanDesc as JieSuanDesc   " +
                                " from HisOrderInfo with(nolock)" +
                                " INNER JOIN HisOrderZhuoTai with(nolock) on HisOrderInfo.UID=HisOrderZhuoTai.OrderID" +
                                "  Left JOIN HisOrderJieSuan with(nolock) on HisOrderJieSuan.OrderID=HisOrderInfo.UID " +
                                " INNER JOIN BaseCaiWuKeMu with(nolock) on BaseCaiWuKeMu.UID=HisOrderJieSuan.CWKMID " +
                                " LEFT JOIN BaseCaiWuKeMuType with(nolock) on BaseCaiWuKeMuType.UID=BaseCaiWuKeMu.CWKMTypeID" +
                                "  WHERE (((BaseCaiWuKeMu.CWKMTypeID IS Null or BaseCaiWuKeMu.CWKMTypeID='') and BaseCaiWuKeMu.CWKMName like '%支付宝%' ) " +
                                " or (BaseCaiWuKeMu.CWKMTypeID IS not Null and BaseCaiWuKeMu.CWKMTypeID!='' and BaseCaiWuKeMuType.Name  like '%支付宝%'  ))  " +
                                " and  HisOrderInfo.JieSuanTime>='" + tmpWhereTime.ToString("yyyy-MM-dd HH:mm:ss") + "'" +
                                " and HisOrderInfo.OrderCode not in(select OrderCode from OrderInfoForKouBei  with(nolock) )  " +
                                " union " +
                                " select HisOrderInfo.UID as OrderID,HisOrderInfo.OrderCode,HisOrderInfo.TotalPeopleNum,HisOrderZhuoTai.ZhuoTaiID,HisOrderZhuoTai.ZhuoTaiName  ,HisOrderInfo.OrderYuanShiMoney,HisOrderInfo.OrderShiJiMoney,HisOrderInfo.OrderZheKouMoney,HisOrderInfo.OrderYouMianMoney,HisOrderInfo.OrderMoLingMoney,HisOrderInfo.BAK2 PushOrderUserId,'' as Memo1 ,HisOrderJieSuan.JieSuanDesc as JieSuanDesc " +
                                " from HisOrderInfo   with(nolock)     " +
                                " INNER JOIN HisOrderZhuoTai  with(nolock)   on HisOrderInfo.UID=HisOrderZhuoTai.OrderID    " +
                                " Left JOIN HisOrderJieSuan with(nolock) on HisOrderJieSuan.OrderID=HisOrderInfo.UID  where HisOrderInfo.UID not in(  " +
                                " select OrderID from HisOrderJieSuan  with(nolock)   " +
                                " INNER JOIN HisOrderInfo  with(nolock) on HisOrderInfo.UID=HisOrderJieSuan.OrderID" +
                                " INNER JOIN BaseCaiWuKeMu  with(nolock)   on BaseCaiWuKeMu.UID=HisOrderJieSuan.CWKMID     " +
                                " LEFT JOIN BaseCaiWuKeMuType  with(nolock)   on BaseCaiWuKeMuType.UID=BaseCaiWuKeMu.CWKMTypeID     " +
                                " where (((BaseCaiWuKeMu.CWKMTypeID IS Null or BaseCaiWuKeMu.CWKMTypeID='') and BaseCaiWuKeMu.CWKMName like '%支付宝%') or (BaseCaiWuKeMu.CWKMTypeID IS not Null and BaseCaiWuKeMu.CWKMTypeID!='' and BaseCaiWuKeMuType.Name like '%支付宝%'))" +
                                " and  HisOrderInfo.JieSuanTime>='" + tmpWhereTime.ToString("yyyy-MM-dd HH:mm:ss") + "'" +
                                "  )  and  HisOrderInfo.JieSuanTime>='" + tmpWhereTime.ToString("yyyy-MM-dd HH:mm:ss") + "'" +
                                " and HisOrderInfo.OrderCode not in(select OrderCode from OrderInfoForKouBei  with(nolock) )  ";
                DataTable tmpOrderInfoData = DataManager.Instance.ExecuteQueryReturnTable(sqlStr, null);
                if (tmpOrderInfoData.Rows.Count > 0)
                {
                    // An order with several tables or settlement lines returns several rows, and
                    // only distinct UIDs are kept.
                    List<string> orderCodeList = new List<string>();
                    foreach (DataRow itemRow in tmpOrderInfoData.Rows)
                    {
                        if (!object.Equals(itemRow["OrderID"], null) && !orderCodeList.Contains(itemRow["OrderID"].ToString()))
                        {
                            orderCodeList.Add(itemRow["OrderID"].ToString());
                        }
                    }
                    if (orderCodeList.Count <= 0)
                    {
                        return tmpLIstOrderDishesInput;
                    }

                    // Dish rows are limited to the same window and the same marker filter, so they
                    // belong to the orders above. price is again DishPrice times 100.
                    string sqlOrderDishStr = " select HisOrderZhuoTaiDish.OrderID,HisOrderZhuoTaiDish.DishID as goodsId,HisOrderZhuoTaiDish.DishName as goodsName,HisOrderZhuoTaiDish.DishNum as num,HisOrderZhuoTaiDish.DishPrice*100 as price from HisOrderZhuoTaiDish " +
                                             " INNER JOIN HisOrderInfo ON HisOrderInfo.UID=HisOrderZhuoTaiDish.OrderID where HisOrderInfo.JieSuanTime>='" + tmpWhereTime.ToString("yyyy-MM-dd HH:mm:ss") + "'" +
                                             " and HisOrderInfo.OrderCode not in(select OrderCode from OrderInfoForKouBei)  ";
                    DataTable tmpOrderDish = DataManager.Instance.ExecuteQueryReturnTable(sqlOrderDishStr, null);
                    List<DishDetailExtend> tmpDishDetailExtendList = new List<DishDetailExtend>();
                    if (!object.Equals(tmpOrderDish, null) && tmpOrderDish.Rows.Count > 0)
                    {
                        tmpDishDetailExtendList = UpdateDataTable(tmpOrderDish).ToList<DishDetailExtend>();
                    }
                    for (int i = 0; i < orderCodeList.Count; i++)
                    {
                        List<DishDetail> tmpdishDetailList = tmpDishDetailExtendList.Where(p => p.OrderID.Equals(orderCodeList[i])).ToList<DishDetail>();
                        DataRow[] tmpOrderInfo = tmpOrderInfoData.Select("OrderID= '" + orderCodeList[i] + "' ", "");
                        // One upload record is built per order from its first joined row, so an
                        // order with several tables or settlement lines produces one record.
                        // orderCodeList is de-duplicated here, as in GetOrderInfo.
                        for (int j = 0; j < tmpOrderInfo.Count() && j < 1; j++)
                        {
                            // Type 1 makes OrderDishes build a settled record with channel data
                            // and the reorder link.
                            OrderDishesInput orderDishes = new OrderDishesInput { Type = 1, KoBeiShopId = kbStoreID, GroupId = UserManager.CurrentGroupID.ToString(), StoreId = UserManager.CurrentStoreID.ToString() };
                            if (tmpOrderInfo.Count() > 0)
                            {
                                orderDishes.TableNum = object.Equals(tmpOrderInfo[j]["ZhuoTaiName"], null) ? "" : tmpOrderInfo[j]["ZhuoTaiName"].ToString();
                                orderDishes.TableId = object.Equals(tmpOrderInfo[j]["ZhuoTaiID"], null) ? "" : tmpOrderInfo[j]["ZhuoTaiID"].ToString();
                                orderDishes.TotalPrice = tmpOrderInfo[j]["OrderYuanShiMoney"] == DBNull.Value ? 0 : Convert.ToInt32(Convert.ToDecimal(tmpOrderInfo[j]["OrderYuanShiMoney"].ToString()) * 100);
                                orderDishes.RealPrice = tmpOrderInfo[j]["OrderShiJiMoney"] == DBNull.Value ? 0 : Convert.ToInt32(Convert.ToDecimal(tmpOrderInfo[j]["OrderShiJiMoney"].ToString()) * 100);
                                orderDishes.PeopleNum = object.Equals(tmpOrderInfo[j]["TotalPeopleNum"], null) ? "" : tmpOrderInfo[j]["TotalPeopleNum"].ToString();
                                orderDishes.OutOrderId = object.Equals(tmpOrderInfo[j]["OrderCode"], null) ? "" : tmpOrderInfo[j]["OrderCode"].ToString();
                            }
                            else
                            {
                                orderDishes.TableNum = "";
                                orderDishes.TableId = "";
                                orderDishes.TotalPrice = 0;
                                orderDishes.RealPrice = 0;
                                orderDishes.PeopleNum = "0";
                                orderDishes.OutOrderId = "";
                            }
                            orderDishes.DishDetailList = tmpdishDetailList;
                            // Derived the same way as in GetOrderInfo: total minus real price, in
                            // fen.
                            orderDishes.DiscountPrice = orderDishes.TotalPrice - orderDishes.RealPrice;

                            //下单人ID设置
                            orderDishes.PushOrderUserId = object.Equals(tmpOrderInfo[j]["PushOrderUserId"], null) ? "" : tmpOrderInfo[j]["PushOrderUserId"].ToString();
                            orderDishes.Mobile = "";
                            // Payment parsing has its own try block. A failure is logged with the
                            // store and order UID, and the order is still added, keeping any
                            // payment fields set before the failure.
                            try
                            {
                                string jsjData = object.Equals(tmpOrderInfo[j]["JieSuanDesc"], null) ? "" : tmpOrderInfo[j]["JieSuanDesc"].ToString();
                                // Blank values and the values fromweixin and fromapp, in any
                                // letter case, carry no payment data. Anything else is decoded as
                                // Base64 JSON holding pay, payTime and payOrderNo.
                                if (string.IsNullOrEmpty(jsjData.Trim()) == false && "fromweixin".Equals(jsjData.ToLower()) == false && "fromapp".Equals(jsjData.ToLower()) == false)
                                {
                                    JObject itemJo = (JObject)JsonConvert.DeserializeObject(StringTool.DecodeBase64(jsjData.Trim()));
                                    if (!object.Equals(itemJo, null))
                                    {
                                        // Setting Channel to alipay is what makes OrderDishes send
                                        // payTime and payOrderNo. PayUserId also becomes the
                                        // request's user_id and the pay entry in the related
                                        // users.
                                        orderDishes.PayUserId = Convert.ToString(itemJo["pay"]);
                                        orderDishes.Channel = "alipay";
                                        // payTime must be integer text, because Convert.ToInt64
                                        // parses its string form.
                                        orderDishes.PayTime = Convert.ToInt64(itemJo["payTime"].ToString());
                                        orderDishes.PayOrderNo = itemJo["payOrderNo"].ToString();
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLog(" GetOrderInfoFinishPay StoreId =" + UserManager.CurrentStoreID.ToString() + "|orderID" + orderCodeList[i] + "错误信息:" + ex.ToString());
                            }

                            // The order is added whether or not payment data was found.
                            tmpLIstOrderDishesInput.Add(orderDishes);
                        }
                    }
                }
                return tmpLIstOrderDishesInput;
            }
            catch (Exception ex)
            {
                // The outer catch logs under the GetOrderInfo label and returns whatever was built
                // before the failure.
                Log.WriteLog("GetOrderInfo 错误信息:" + ex.ToString());
                return tmpLIstOrderDishesInput;
            }
        }

        /// <summary>
        /// Adds the order UID so the flat dish table can be split per order. Instances are passed
        /// on as plain DishDetail.
        /// </summary>
        public class DishDetailExtend : DishDetail
        {
            public string OrderID { get; set; }
        }

        /// <summary>
        /// Returns a copy of a dish table with num and price retyped to int. Only OrderID, goodsId,
        /// goodsName, num and price are copied, so the input must have those columns.
        /// </summary>
        private DataTable UpdateDataTable(DataTable argDataTable)
        {
            DataTable newDataTable = new DataTable();
            // Clone copies the schema without rows, and column types can be changed only while the
            // table has no data.
            newDataTable = argDataTable.Clone();
            foreach (DataColumn columnItem in newDataTable.Columns)
            {
                if (object.Equals(columnItem.ColumnName, "price"))
                {
                    columnItem.DataType = typeof(int);
                }
                if (object.Equals(columnItem.ColumnName, "num"))
                {
                    columnItem.DataType = typeof(int);
                }
            }
            foreach (DataRow Row in argDataTable.Rows)
            {
                DataRow tmpRow = newDataTable.NewRow();
                // The row is added first and then filled. Values are converted on assignment to
                // the new column types.
                newDataTable.Rows.Add(tmpRow);
                tmpRow["OrderID"] = Row["OrderID"];
                tmpRow["goodsId"] = Row["goodsId"];
                tmpRow["goodsName"] = Row["goodsName"];
                // Convert.ToInt32 rounds a fractional value to the nearest integer, sending halves
                // to the even one: a price of 1234.5 becomes 1234 and 1235.5 becomes 1236.
                tmpRow["num"] = object.Equals(Row["num"], null) ? 0 : Convert.ToInt32(Row["num"]);
                tmpRow["price"] = object.Equals(Row["price"], null) ? 0 : Convert.ToInt32(Row["price"]);

            }
            return newDataTable;
        }
    }
}
