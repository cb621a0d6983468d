/*
 * Bridges calls from the embedded browser page to the desktop side and hands results back to the
 * page. paramForThread bundles a URL, an optional body, a callback name, a tab type and an
 * optional extra value. Its handler methods send a GET, POST, DELETE or PUT through WebTool, then
 * load a javascript: URL that calls the named page function with the ResponsedResult. The public
 * instance methods forward page requests to coupon services, QianTai minimum-consume figures, the
 * Cache store, printing, log upload and online settings, and most return a JsonTool-serialized
 * string. GetTimeCard is static and wraps the member server's reply in a HandleResult.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;
using Com.Dalvedex.Common;
using Com.Dalvedex.Business;
using Com.Dalvedex.Business.Coupon;
using Com.Dalvedex.Print;

namespace Com.Dalvedex.Service
{
    /// <summary>
    /// 与WebBrowser交互的类
    /// </summary>
    public partial class JavaScriptInterop
    {
        /// <summary>
        /// Per-instance card number that the page stores with setRechargeCardNum and reads back
        /// with getRechargeCardNum; it stays an empty string until set.
        /// </summary>
        protected string CardNumForRecharge = "";
        /// <summary>
        /// Holds every input of one HTTP request so the parameterless handle* methods can run it
        /// using only the fields a constructor filled. Each handler sends the request; only when
        /// callbackFunc is non-empty does it push the result into the page tab chosen by type.
        /// </summary>
        private class paramForThread
        {
            public string url { get; set; }
            public string callbackFunc { get; set; }
            public string postData { get; set; }
            private string _extraData;

            public string extraData
            {
                // Null is read as an empty string, so the *WithChildCallBack handlers always emit
                // a quoted second argument; a null extraData yields ,'' in the script.
                get { return string.IsNullOrEmpty(_extraData) ? "" : _extraData; }
                set { _extraData = value; }
            }

            /// <summary>
            /// Defaults to MEMBER; constructors without a type argument keep this, so their
            /// callbacks run in the member tab.
            /// </summary>
            protected E_TAB_TYPE type = E_TAB_TYPE.MEMBER;

            /// <summary>
            /// For GET or DELETE requests; postData stays null and extraData reads as empty.
            /// </summary>
            public paramForThread(string url, string callbackFunc)
            {
                this.url = url;
                this.callbackFunc = callbackFunc;
            }

            public paramForThread(string url, string callbackFunc, E_TAB_TYPE type)
            {
                this.url = url;
                this.callbackFunc = callbackFunc;
                this.type = type;
            }

            /// <summary>
            /// Three strings are read as url, postData, callbackFunc, while the (string, string,
            /// E_TAB_TYPE) overload reads its second string as the callback, so argument order
            /// decides which field gets which value.
            /// </summary>
            public paramForThread(string url, string postData, string callbackFunc)
            {
                this.url = url;
                this.callbackFunc = callbackFunc;
                this.postData = postData;
            }

            public paramForThread(string url, string postData, string callbackFunc, E_TAB_TYPE type)
            {
                this.url = url;
                this.callbackFunc = callbackFunc;
                this.postData = postData;
                this.type = type;
            }

            /// <summary>
            /// The only constructor that sets extraData, which is used only by the
            /// *WithChildCallBack handlers.
            /// </summary>
            public paramForThread(string url, string postData, string extraData, string callbackFunc, E_TAB_TYPE type)
            {
                this.url = url;
                this.postData = postData;
                this.extraData = extraData;
                this.callbackFunc = callbackFunc;
                this.type = type;
            }

            public void handleGetHttp()
            {
                if (!string.IsNullOrEmpty(callbackFunc))
                {
                    // The response is turned into a script argument by ToWebResult, so the tab
                    // runs callbackFunc(result); the GET happens before the page is touched.
                    DesktopInterop.LoadUrlSpecialType(type, "javascript:" + callbackFunc + "(" + WebTool.GetHttp(url).ToWebResult() + ")");
                }
                else
                {
                    // With no callback the request is still sent for its server-side effect and
                    // the response is discarded.
                    WebTool.GetHttp(url);
                }
            }

            public void handlePostHttp()
            {
                if (!string.IsNullOrEmpty(callbackFunc))
                {
                    // Same pattern as handleGetHttp, with postData as the request body.
                    DesktopInterop.LoadUrlSpecialType(type, "javascript:" + callbackFunc + "(" + WebTool.PostHttp(url, postData).ToWebResult() + ")");
                }
                else
                {
                    WebTool.PostHttp(url, postData);
                }
            }

            public void handleDeleteHttp()
            {
                if (!string.IsNullOrEmpty(callbackFunc))
                {
                    DesktopInterop.LoadUrlSpecialType(type, "javascript:" + callbackFunc + "(" + WebTool.DeleteHttp(url).ToWebResult() + ")");
                }
                else
                {
                    WebTool.DeleteHttp(url);
                }
            }

            public void handlePutHttp()
            {
                if (!string.IsNullOrEmpty(callbackFunc))
                {
                    // PUT sends postData as the body, like the POST handler; the DELETE handler
                    // above sends no body.
                    DesktopInterop.LoadUrlSpecialType(type, "javascript:" + callbackFunc + "(" + WebTool.PutHttp(url, postData).ToWebResult() + ")");
                }
                else
                {
                    WebTool.PutHttp(url, postData);
                }
            }

            public void handleGetHttpWithChildCallBack()
            {
                if (!string.IsNullOrEmpty(callbackFunc))
                {
                    ResponsedResult result = WebTool.GetHttp(url);
                    // Adds extraData as a second, single-quoted argument, so the page receives
                    // callbackFunc(result,'extra') and can match the reply to the value given at
                    // construction.
                    DesktopInterop.LoadUrlSpecialType(type, "javascript:" + callbackFunc + "(" + result.ToWebResult() + ",'" + extraData + "')");
                }
                else
                {
                    WebTool.GetHttp(url);
                }
            }

            public void handlePostHttpWithChildCallBack()
            {
                if (!string.IsNullOrEmpty(callbackFunc))
                {
                    ResponsedResult result = WebTool.PostHttp(url, postData);
                    DesktopInterop.LoadUrlSpecialType(type, "javascript:" + callbackFunc + "(" + result.ToWebResult() + ",'" + extraData + "')");
                }
                else
                {
                    WebTool.PostHttp(url, postData);
                }
            }

            public void handlePostHttpWithChildCallBack2()
            {
                if (!string.IsNullOrEmpty(callbackFunc))
                {
                    // Differs from handlePostHttpWithChildCallBack only in calling
                    // WebTool.PostHttp2 instead of PostHttp.
                    ResponsedResult result = WebTool.PostHttp2(url, postData);
                    DesktopInterop.LoadUrlSpecialType(type, "javascript:" + callbackFunc + "(" + result.ToWebResult() + ",'" + extraData + "')");
                }
                else
                {
                    WebTool.PostHttp2(url, postData);
                }
            }

            public void handleDeleteHttpWithChildCallBack()
            {
                if (!string.IsNullOrEmpty(callbackFunc))
                {
                    ResponsedResult result = WebTool.DeleteHttp(url);
                    DesktopInterop.LoadUrlSpecialType(type, "javascript:" + callbackFunc + "(" + result.ToWebResult() + ",'" + extraData + "')");
                }
                else
                {
                    WebTool.DeleteHttp(url);
                }
            }

            public void handlePutHttpWithChildCallBack()
            {
                if (!string.IsNullOrEmpty(callbackFunc))
                {
                    ResponsedResult result = WebTool.PutHttp(url, postData);
                    DesktopInterop.LoadUrlSpecialType(type, "javascript:" + callbackFunc + "(" + result.ToWebResult() + ",'" + extraData + "')");
                }
                else
                {
                    WebTool.PutHttp(url, postData);
                }
            }
        }
        /// <summary>
        /// Static, so this one lock object is shared by every instance of the class.
        /// </summary>
        private static readonly object lockObj = new object();

        /// <summary>
        /// Loads one historical order at construction: its order info, its valid settlement rows
        /// and the paid money summed per dish, kept in fields for the instance's methods.
        /// </summary>
        class JFOperate
        {

            List<Dictionary<string, object>> jieSuanList;
            List<Dictionary<string, object>> dishList;
            Dictionary<string, object> orderInfo;
            string orderID;
            public JFOperate(string orderID)
            {
                build(orderID);
            }

            /// <summary>
            /// Assigned after build runs, so nothing in build can see it; the one-argument
            /// constructor leaves it false.
            /// </summary>
            bool isTuiCai = false;
            public JFOperate(string orderID, bool isTuiCai)
            {
                build(orderID);
                this.isTuiCai = isTuiCai;
            }
            private void build(string orderID)
            {
                this.orderID = orderID;
                // A null orderID throws at orderID.ToString() before any query runs.
                orderInfo = DataTool.GetHisOrderInfo(orderID.ToString());
                // Single quotes in orderID are doubled before it goes into the SQL literal, so a'b
                // becomes a''b; only settlement rows with IsValid = 1 are read.
                jieSuanList = EntityTool.ToDictionaryList(DataManager.Instance.ExecuteQueryReturnTable("SELECT CWKMID,CWKMName,ShiShouMoney FROM HisOrderJieSuan WHERE OrderID = '" + orderID.Replace("'", "''") + "' AND IsValid = 1", null));
                // Groups by DishID, so two rows of the same dish paid 10 and 15 come back as one
                // row with Money 25.
                dishList = EntityTool.ToDictionaryList(DataManager.Instance.ExecuteQueryReturnTable("SELECT sum(DishPaidMoney) as Money,DishID FROM HisOrderZhuoTaiDish  WHERE OrderID='" + orderID.Replace("'", "''") + "' GROUP BY DishID", null));
            }

            public void jFOperationForGND()
            {
            }

            public void setJFForGND(int jiFen, Dictionary<string, object> orderInfo)
            {
            }
        }
        /// <summary>
        /// Calls the base constructor and does nothing more; CardNumForRecharge starts as an empty
        /// string.
        /// </summary>
        public JavaScriptInterop() : base() { }

        /// <summary>
        /// 获取时间卡及消费记录
        /// </summary>
        ///<param name="content">时间卡编号</param>
        /// <returns></returns>
        public static HandleResult GetTimeCard(string content)
        {
            try
            {
                // content is posted unchanged as a JSON body to the member server's handler
                // endpoint.
                string webUrl = Settings.MemberUrl + "/AjaxHandler.ashx?methodName=GetTimeCardInfoByTimeCardNoForQT";
                ResponsedResult res = null;
                string webBack = HttpHelper.PostHttp(webUrl, content, "", "application/json");
                res = JsonConvert.DeserializeObject<ResponsedResult>(webBack);
                // Success is checked on two levels: first the transport flag res.Result, then the
                // server's own ResultCode inside res.Value, where only 0 counts as found.
                if (res.Result)
                {
                    Dictionary<string, object> dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(res.Value.ToString());
                    if (Convert.ToInt32(dic["ResultCode"]) != 0)
                    {
                        // Any nonzero server code is reported with the server's Message and
                        // ResultCode 1.
                        return new HandleResult() { ResultCode = 1, Message = dic["Message"].ToString(), Data = "" };
                    }
                    else
                    {
                        // Data is passed on as a string via Convert.ToString; a missing Data,
                        // ResultCode or Message key throws and is reported by the catch.
                        var timeCardInfo = Convert.ToString(dic["Data"]);
                        return new HandleResult() { ResultCode = 0, Message = "次卡查询成功", Data = timeCardInfo };
                    }
                }
                // Reached when res.Result is false; the service's ErrorInfo is appended to the
                // failure text.
                return new HandleResult() { ResultCode = 1, Message = "次卡查询失败" + res.ErrorInfo, Data = "" };
            }
            catch (Exception ex)
            {
                // Every exception, including a failed connection or a reply that deserializes to
                // null or cannot be parsed, becomes ResultCode 1 with the exception message, so
                // the caller never sees an exception.
                return new HandleResult() { ResultCode = 1, Message = "次卡查询连接失败 " + ex.Message, Data = "" };
            }
        }
        /// <summary>
        /// 餐悠立方获取优惠券信息
        /// </summary>
        /// <param name="orderID">订单ID</param>
        /// <returns></returns>
        public string getCanYouQuanList(string orderID, string mobilePhone)
        {
            // Builds the coupon query from the current store, the phone number and the order's
            // dishes, and returns the service reply serialized as JSON.
            CouponInput input = new CouponInput();
            input.shop_id = UserManager.CurrentStoreID.ToString();
            input.user_mobile = mobilePhone;
            List<GoodsInfo> goodsInfos = new List<GoodsInfo>();
            // Only rows whose ParentID is null or empty are read; a null orderID is queried as an
            // empty string instead of throwing.
            string orderDishSql = "SELECT OrderZhuoTaiDish.*,BaseDish.DishCode FROM OrderZhuoTaiDish INNER JOIN BaseDish ON BaseDish.UID = OrderZhuoTaiDish.DishID WHERE OrderZhuoTaiDish.OrderID ='" + (orderID ?? "").Replace("'", "''") + "' AND IFNULL(ParentID,'') = ''";
            DataTable orderDishTable = DataManager.Instance.ExecuteQueryReturnTable(orderDishSql, null);
            // With no matching rows, goods becomes the serialization of an empty list and the
            // request is still sent.
            if (!Equals(null, orderDishTable) && orderDishTable.Rows.Count > 0)
            {
                // 订单信息
                var ds = EntityTool.ToDictionaryList(orderDishTable);
                foreach (var row in ds)
                {

                    GoodsInfo goods = new GoodsInfo();
                    goods.goods_id = row["DishCode"].ToString();//菜品唯一ID, 目前与菜品编号、菜品ID相同，后续如果菜品ID会变化，请使用菜品编号，不会改动
                    // An empty DishPaidMoney, DishNum or DishZengSongNum makes decimal.Parse throw
                    // here, and nothing in this method catches it.
                    goods.money = Formatter.GetMoneyFormatter(decimal.Parse(row["DishPaidMoney"].ToString()));// 菜品小计金额，单位：元，金额与品项会影响优惠券可用门槛与优惠
                    // Ordered and gifted quantities are added: DishNum 2 and DishZengSongNum 1
                    // give qty 3, while money stays the paid subtotal.
                    goods.qty = decimal.Parse(row["DishNum"].ToString()) + decimal.Parse(row["DishZengSongNum"].ToString());// 菜品数量，确保：goods_item.money/goods_item.qty=菜品单价
                    goodsInfos.Add(goods);
                }
            }
            // goods is sent as a JSON string nested inside the input rather than as a list object.
            input.goods = JsonTool.Serialize(goodsInfos);

            CanYouLFHttp http = new CanYouLFHttp();
            return JsonTool.Serialize(http.GetCanYouLFCoupons(input));
        }
        /// <summary>
        /// 餐悠立方请求使用优惠券
        /// </summary>
        /// <param name="orderID">订单ID</param>
        /// <returns></returns>
        public string applyQuanForCanYou(string orderID, string mobilePhone, string couponID)
        {
            //传订单菜品信息
            CheckCouponInput input = new CheckCouponInput();
            // Same shop, phone and dish fields as getCanYouQuanList, plus order_id and coupon_id
            // so the service checks one coupon against this order.
            input.shop_id = UserManager.CurrentStoreID.ToString();
            input.user_mobile = mobilePhone;
            input.order_id = orderID;
            input.coupon_id = couponID;
            List<GoodsInfo> goodsInfos = new List<GoodsInfo>();
            string orderDishSql = "SELECT OrderZhuoTaiDish.*,BaseDish.DishCode FROM OrderZhuoTaiDish INNER JOIN BaseDish ON BaseDish.UID = OrderZhuoTaiDish.DishID WHERE OrderZhuoTaiDish.OrderID ='" + (orderID ?? "").Replace("'", "''") + "' AND IFNULL(ParentID,'') = ''";
            // Unlike getCanYouQuanList, the rows are read through
            // JavaScriptInterop.Instance.executeQueryReturnTable rather than DataManager directly.
            DataTable orderDishTable = JavaScriptInterop.Instance.executeQueryReturnTable(orderDishSql, null);
            if (!Equals(null, orderDishTable) && orderDishTable.Rows.Count > 0)
            {
                // 订单信息
                var ds = EntityTool.ToDictionaryList(orderDishTable);
                foreach (var row in ds)
                {

                    GoodsInfo goods = new GoodsInfo();
                    goods.goods_id = row["DishCode"].ToString();//菜品唯一ID, 目前与菜品编号、菜品ID相同，后续如果菜品ID会变化，请使用菜品编号，不会改动
                    goods.money = Formatter.GetMoneyFormatter(decimal.Parse(row["DishPaidMoney"].ToString()));// 菜品小计金额，单位：元，金额与品项会影响优惠券可用门槛与优惠
                    goods.qty = decimal.Parse(row["DishNum"].ToString()) + decimal.Parse(row["DishZengSongNum"].ToString());// 菜品数量，确保：goods_item.money/goods_item.qty=菜品单价
                    goodsInfos.Add(goods);
                }
            }
            input.goods = JsonTool.Serialize(goodsInfos);

            CanYouLFHttp http = new CanYouLFHttp();
            return JsonTool.Serialize(http.CanYouLFCheckCoupon(input));
        }



        /// <summary>
        /// 餐悠立方取消使用优惠券
        /// </summary>
        /// <param name="orderID">订单ID</param>
        /// <returns></returns>
        public string cancelQuanForCanYou(string orderID, string mobilePhone, string couponID)
        {
            // Cancelling sends no dish list, only the store, phone, order and coupon ids.
            CancleCouponInput input = new CancleCouponInput();
            input.shop_id = UserManager.CurrentStoreID.ToString();
            input.user_mobile = mobilePhone;
            input.order_id = orderID;
            input.coupon_id = couponID;
            CanYouLFHttp http = new CanYouLFHttp();
            return JsonTool.Serialize(http.CanYouLFCancleCoupon(input));
        }



        /// <summary>
        /// 获取订单菜品与指定小票相关的菜品之和用于餐饮最低消费
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public double getOrderMoneyRelatedMinConsume(string orderID)
        {
            return Convert.ToDouble(QianTai.GetOrderMoneyRelatedMinConsume(orderID));
        }
        /// <summary>
        /// 获取订单菜品总金额
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public double getCurrentDishMoneyForMinConsume(string orderID)
        {
            return Convert.ToDouble(QianTai.GetCurrentDishMoneyForMinConsume(orderID));
        }

        /// <summary>
        /// 餐厅最低消费 根据纠错查询剩余最低消费金额
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public double getRemainMinConsume(string orderID)
        {
            return Convert.ToDouble(QianTai.GetRemainMinConsume(orderID));
        }

        /// <summary>
        /// 从缓存中获取数据
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string getCacheData(string key)
        {
            // getCacheData, setCacheData and containsDataFromCache all use the same Cache store,
            // so a value set from the page under a key can be read back later under that key.
            return Cache.GetData<string>(key, "");
        }

        /// <summary>
        /// 缓存数据
        /// </summary>
        /// <param name="key"></param>
        /// <param name="data"></param>
        public void setCacheData(string key, string data)
        {
            Cache.SetData(key, data);
        }

        /// <summary>
        /// 是否包含某数据
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool containsDataFromCache(string key)
        {
            return Cache.ContainsData(key);
        }

        /// <summary>
        /// 订单结账补打明细过服务员
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        public bool confirmOrderDetailPrint(string uid)
        {
            try
            {
                // The confirmation slip must be generated before PrintIt is called on the same
                // PrintMethod instance.
                PrintMethod print = new PrintMethod();
                print.GenerateConfirmWXOrderDan(uid);
                print.PrintIt();
                return true;
            }
            catch (Exception ex)
            {
                // A failure is logged with its full exception text and reported as false instead
                // of being thrown to the page.
                Log.WriteLog("JavaScriptInterop confirmOrderDetailPrint() : \r\n" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 称重上秤后返回重量信息
        /// </summary>
        public virtual string getDishInfoFromZhiPan()
        {
            // Returns a serialized default HandleResult; the method is virtual so a subclass can
            // override it, as can the methods below.
            return JsonTool.Serialize(new HandleResult() { });
        }

        /// <summary>
        /// 获取原始重量 方便校准用
        /// </summary>
        public virtual string getDishRawInfoFromZhiPan()
        {
            return JsonTool.Serialize(new HandleResult() { });
        }

        /// <summary>
        /// 异步获取原始重量 方便校准用
        /// </summary>
        public virtual void getDishRawInfoFromZhiPanAsync(bool isAuto)
        {
        }

        /// <summary>
        /// 设置称重上秤的菜品（到此菜品时）;传递菜品编号,根据编号在配置文件里面配置PLU
        /// </summary>
        /// <param name="dishCode">菜品编号</param>
        /// <returns></returns>
        public virtual string setDishInfoFromZhiPan(string dishCode)
        {
            return JsonTool.Serialize(new HandleResult() { });
        }

        /// <summary>
        /// 关闭称重打印
        /// </summary>
        public virtual void closeZhiPan()
        {

        }

        /// <summary>
        /// 上传日志
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public string uploadLog(string date)
        {
            // The date string is parsed with Convert.ToDateTime, so an unparsable value throws
            // here and is not caught.
            var result = Log.UploadLog(Convert.ToDateTime(date));
            // An empty string tells the page the upload fully succeeded; any other return value is
            // the failure message.
            if (result.CompleteSuccess) return string.Empty;
            else return result.Message;
        }

        /// <summary>
        /// 根据券码获取第三方平台的优惠券信息
        /// </summary>
        ///  <param name="orderID">订单ID</param>
        /// <param name="queryCouponCode">查询券码</param>
        /// <param name="couponType">1.美团版本 | 2.抖音</param>
        /// <returns></returns>
        public string getThirdPlatformCouponInfo(string orderID, string queryCouponCode, int couponType, string isPrepositive)
        {
            // couponType selects the implementation through GetCouponInstance; isPrepositive
            // counts as true only when it equals "1" exactly, so "true" gives false and a null
            // value throws.
            return JsonTool.Serialize(ThirdPlatformCoupon.GetCouponInstance(couponType).GetCouponInfo(orderID, queryCouponCode, couponType, isPrepositive.Equals("1")));
        }

        /// <summary>
        /// 计算第三方平台优惠券的抵扣金额
        /// </summary>
        /// <param name="orderID">订单ID</param>
        /// <param name="verifyCount">核销数量</param>
        /// <param name="couponInfoString">第三方平台的优惠券信息</param>
        /// <returns></returns>
        public string calcThirdPlatformOffsetMoney(string orderID, int verifyCount, string couponInfoString, int couponType)
        {
            // couponInfoString must be JSON matching ConvertedTrirdPlatformCoupon; it is parsed
            // here before the offset money is calculated.
            var couponInfo = JsonConvert.DeserializeObject<ConvertedTrirdPlatformCoupon>(couponInfoString);
            return JsonTool.Serialize(ThirdPlatformCoupon.GetCouponInstance(couponType).CalcOffsetMoney(orderID, verifyCount, couponInfo));
        }

        /// <summary>
        /// 校验第三方操作优惠券
        /// </summary>
        /// <param name="orderID">订单ID</param>
        /// <param name="queryCouponCode">查询券码</param>
        /// <param name="couponInfoString">第三方平台的优惠券信息</param>
        /// <returns></returns>
        public string checkThirdPlatformCoupon(string orderID, string queryCouponCode, string couponInfoString, int couponType)
        {
            // Unlike calcThirdPlatformOffsetMoney, the coupon info is passed on as the raw string
            // without being parsed here.
            return JsonTool.Serialize(ThirdPlatformCoupon.GetCouponInstance(couponType).CheckCoupon(orderID, queryCouponCode, couponInfoString));
        }

        /// <summary>
        /// 退款第三方操作优惠券
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="jieSuanUID"></param>
        /// <param name="refundCouponCodes">逗号分隔的verificationToken</param>
        /// <returns></returns>
        public string refundThirdPlatformCoupon(string orderID, string jieSuanUID, string refundCouponCodes, string couponType)
        {
            // couponType arrives as a string and goes through Convert.ToInt32, so "2" works while
            // a non-numeric value throws.
            return JsonTool.Serialize(ThirdPlatformCoupon.GetCouponInstance(Convert.ToInt32(couponType)).RefundCoupon(orderID, jieSuanUID, refundCouponCodes));
        }

        /// <summary>
        /// 补单券解析
        /// </summary>
        /// <param name="orderID">订单ID</param>
        /// <returns></returns>
        public string supplementCoupon(string orderID)
        {
            // The implementation is always GetCouponInstance(1), whatever the order.
            return JsonTool.Serialize(ThirdPlatformCoupon.GetCouponInstance(1).SupplementCoupon(orderID));
        }

        /// <summary>
        /// 隐藏卡数据加载窗体
        /// </summary>
        public void hideMemberLoading()
        {
            // Tells the member tab to run the page's hideMemberLoading function.
            loadUrlSpecialType(E_TAB_TYPE.MEMBER, "javascript:hideMemberLoading()");
        }

        /// <summary>
        /// 设置储值卡号
        /// </summary>
        /// <param name="cardNum"></param>
        public void setRechargeCardNum(string cardNum)
        {
            CardNumForRecharge = cardNum;
        }

        /// <summary>
        /// 获取储值卡号
        /// </summary>
        /// <returns></returns>
        public string getRechargeCardNum()
        {
            return CardNumForRecharge;
        }

        /// <summary>
        /// 获取线上系统配置
        /// </summary>
        /// <param name="configKey"></param>
        public string getSystemConfigOnline(string configKey)
        {
            // Store and group come from the current UserManager session; the method below lets the
            // page pass them explicitly instead.
            return JsonTool.Serialize(Settings.GetSystemConfigOnline(UserManager.CurrentStoreID, UserManager.CurrentGroupID, configKey));
        }

        /// <summary>
        /// 获取线上系统配置
        /// </summary>
        /// <param name="configKey"></param>
        public string getSystemConfigOnlineBaseStoreID(int storeID, int groupID, string configKey)
        {
            return JsonTool.Serialize(Settings.GetSystemConfigOnline(storeID, groupID, configKey));
        }
    }
}
