/*
 * Handles third-party platform coupons on an order. It looks a coupon up through a platform
 * subclass, works out how many coupons the order can take and what they offset, redeems them, and
 * then writes the local settlement rows, dish splits and redemption records. The static coupon
 * field holds the subclass picked by GetCouponInstance, and the public methods call through it, so
 * GetCouponInstance must run first. The usual flow is GetCouponInfo, which fills orderMaxNum, then
 * CheckCoupon with that coupon serialized back, then ConfirmCoupon. ConfirmCoupon splits the
 * offset into paid and discount money and books it through OperateJieSuan or
 * OperateJieSuanForVocher, each in one SQL batch. RefundCoupon reverses a settlement by its UID,
 * and SupplementCoupon books coupons the server reports as redeemed that have no local settlement.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Handlers;
using Com.Dalvedex.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Com.Dalvedex.Business.Coupon
{
    /// <summary>
    /// Subclasses supply the platform calls: lookup, rule check, redemption, refund, supplement and
    /// conversion. The methods here do the shared local bookkeeping over OrderZhuoTaiDish,
    /// OrderJieSuan and CouponVerifyRecord, and several of them go through the static instance
    /// rather than this.
    /// </summary>
    public abstract class ThirdPlatformCoupon
    {
        /// <summary>
        /// Shared by every instance and caller. GetCouponInstance sets it and DoSupplement
        /// reassigns it. The public methods read it, and so do the settlement writers, which take
        /// the finance subject properties from it. After a supplement run it points at the instance
        /// of the last platform type that needed a local settlement.
        /// </summary>
        public static ThirdPlatformCoupon coupon;//券实例

        #region 抽象方法

        /// <summary>
        /// 获取第三方平台券信息
        /// </summary>
        protected abstract HandleResult GetThirdPlatformCouponInfo(string orderID,string queryCouponCode);



        /// <summary>
        /// 验证第三方平台券规则 
        /// </summary>
        /// <param name="convertedCoupon"></param>
        /// <returns></returns>
        protected abstract HandleResult ValidateTrirdPlatformCouponRules(ConvertedTrirdPlatformCoupon convertedCoupon);

        /// <summary>
        /// 验券
        /// </summary>
        /// <param name="queryCouponCode"></param>
        /// <returns></returns>
        protected abstract HandleResult CheckThirdPlatformCoupon(string orderID, string queryCouponCode, ConvertedTrirdPlatformCoupon coupon, out int successNum, out string errorMsg);


        /// <summary>
        /// 退款
        /// </summary>
        /// <returns></returns>
        protected abstract HandleResult RefundThirdPlatformCoupon(string orderID,string queryCouponCode);


        /// <summary>
        /// 补单
        /// </summary>
        /// <returns></returns>
        protected abstract HandleResult SupplementThirdPlatformCoupon(string orderID);



        /// <summary>
        /// 转换成第三方券
        /// </summary>
        /// <param name="coupon"></param>
        /// <returns></returns>
        protected abstract object ConvertCustomCoupon(ConvertedTrirdPlatformCoupon coupon);

        #endregion 抽象方法


        #region 属性



        /// <summary>
        /// 相关实收财务科目
        /// </summary>
        public BaseCaiWuKeMu relatedShiShouBaseCaiWuKeMu { get; set; }

        /// <summary>
        /// 相关优惠财务科目
        /// </summary>
        public BaseCaiWuKeMu relatedYouHuiBaseCaiWuKeMu { get; set; }
        #endregion 属性

        #region 公有方法

        /// <summary>
        /// 获取券实例
        /// </summary>
        /// <param name="couponType"></param>
        /// <returns></returns>
        public static ThirdPlatformCoupon GetCouponInstance(int couponType)
        {
            // Types 1, 3 and 4 map to the three platform singletons. Any other value leaves the
            // static field unchanged, so an unknown type returns the instance selected earlier, or
            // null if none was ever selected.
            switch (couponType)
            {
                case 1:
                    coupon = MeituanCoupon.getInstance();
                    break;
                case 3:
                    coupon = DouyinCoupon.getInstance();
                    break;
                case 4:
                    coupon = KwaiCoupon.getInstance();
                    break;
                default:
                    break;
            }
            // The returned value is the same object now held in the static field.
            return coupon;
        }


        /// <summary>
        /// 获取平台券信息
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="queryCouponCode"></param>
        /// <param name="couponType"></param>
        /// <returns></returns>
        public HandleResult GetCouponInfo(string orderID, string queryCouponCode, int couponType, bool isPrepositive)
        {
            // The null check is on the static instance, not on this. couponType is used only for
            // the dish-mapping lookup below and does not choose the platform.
            if (coupon == null)
            {
                return new HandleResult() { ResultCode = 1, Data = null, Message = "非法的券类型参数" };
            }
            // The subclass returns the coupon already converted to ConvertedTrirdPlatformCoupon in
            // Data.
            HandleResult result = coupon.GetThirdPlatformCouponInfo(orderID, queryCouponCode);
            // A nonzero ResultCode from the platform lookup is passed back unchanged.
            if (result.ResultCode != 0)
            {
                return result;
            }
            // 预验券，只做基本校验
            if (isPrepositive)
            {
                // 验证配置项
                ConvertedTrirdPlatformCoupon convertedCoupon = (ConvertedTrirdPlatformCoupon)result.Data;
                // Pre-check path: the coupon only needs a BaseDishPlatform mapping for its skuID
                // under this platform type. Without a mapping it still passes when the
                // IsAllowTempDishForCoupon config (default "0") is "1" and the coupon is not a
                // cash voucher (group type 2). Otherwise it fails and the message names the sku.
                if (GetPlatformDishRecord(convertedCoupon.skuID, couponType).Count <= 0)
                {
                    if (Settings.GetSystemConfig("IsAllowTempDishForCoupon", "0").Equals("1") && (convertedCoupon.couponGroupType != 2))
                    {
                        return new HandleResult() { ResultCode = 0, Message = "成功", Data = (ConvertedTrirdPlatformCoupon)result.Data };
                    }
                    else
                    {
                        return new HandleResult() { ResultCode = 1, Data = null, Message = "未维护的的项目编号【" + convertedCoupon.skuID + "】" };
                    }
                }
                // A mapping exists, so the coupon is returned as fetched, without any
                // order-specific limits filled in.
                return new HandleResult() { ResultCode = 0, Message = "成功", Data = (ConvertedTrirdPlatformCoupon)result.Data };
            }
            else
            {
                // Full path: CalcDeductInfo checks the order's dishes and sets orderMaxNum on this
                // same coupon object before returning it in Data.
                return CalcDeductInfo((ConvertedTrirdPlatformCoupon)result.Data,couponType, orderID);
            }
            
        }


        /// <summary>
        /// 计算券可抵金额
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public HandleResult CalcOffsetMoney(string orderID,decimal verifyCount,ConvertedTrirdPlatformCoupon couponData)
        {
            // Returns in Data the money that verifyCount coupons would offset on this order. The
            // non-voucher branch reads only dishes not yet tied to a settlement (empty Memo7), so
            // it has to run before the settlement SQL marks them, which is the order ConfirmCoupon
            // uses.
            decimal offsetMoney = new decimal();
            // This is the quoted, comma-separated DishID list used in the IN clauses below.
            string finalDishCondition = GetFinalDishCondition(couponData);
            // 代金券计算逻辑
            if (couponData.couponGroupType == 2)
            {
                // Cash voucher: the face value is multiplied by the count, e.g. 2 coupons at 50
                // give 100, and the result is then capped by the money still open to vouchers.
                offsetMoney = verifyCount * couponData.couponMarketPrice;
                // 平台优惠和线下操作的优惠可能存在交集，代金券抵扣金额，不能超过混合使用优惠所剩金额
                decimal cashCouponDeductMoney = CalcCashCouponDeductMoney(orderID, finalDishCondition);
                // For example, 100 of face value against 80 still open gives 80.
                offsetMoney = Math.Min(offsetMoney, cashCouponDeductMoney);
            }else
            {
                //  优惠券计算逻辑
                string sql = "select  DishID ,IFNULL(sum(DishNum),0) as DishNum,Max(DishPrice) as DishPrice from OrderZhuoTaiDish "
                  + "WHERE OrderZhuoTaiDish.OrderID = '" + orderID + "' AND DishID IN ("+ finalDishCondition+ ") and IFNULL(Memo7,'') = ''  AND DishNum > 0  AND IFNULL(ParentID,'') = ''  and  DishPrice >=" + couponData.couponBuyPrice.ToString();
                // The query above groups eligible dishes by DishID, with summed quantity and the
                // highest unit price. It keeps top-level rows (no ParentID) that have no
                // settlement marker and cost at least the buy price. With the
                // IsPlatformCouponJudgeOriginPrice flag on (the default), the price must also not
                // exceed the market price.
                if (Settings.GetSystemConfig("IsPlatformCouponJudgeOriginPrice", "1").Equals("1"))
                {
                    sql += "  and DishPrice <=" + couponData.couponMarketPrice.ToString();
                }
                // Ascending price order makes the loop below spend coupons on the cheapest
                // eligible dishes first.
                sql += " group by DishID ORDER BY DishPrice";
                DataTable dtRelatedDish = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
                // Greedy allocation, e.g. verifyCount 3 with rows A (2 at 20) and B (5 at 30). A
                // is fully covered, giving 40 with 1 coupon left. B takes that 1, for a total of
                // 70. If the rows run out first, the offset covers only what was found.
                for (int i = 0; i < dtRelatedDish.Rows.Count; i++)
                {
                    DataRow row = dtRelatedDish.Rows[i];
                    decimal dishNum = Convert.ToDecimal(row["DishNum"]);
                    decimal dishPrice = Convert.ToDecimal(row["DishPrice"]);
                    // The SQL already requires DishNum > 0, but the summed value is checked again
                    // before it is used.
                    if (dishNum <= 0)
                    {
                        continue;
                    }
                    // The test is strictly greater. When the remaining count equals the dish
                    // quantity, the else branch takes it and stops, which gives the same total.
                    if (verifyCount - dishNum > 0)
                    {
                        offsetMoney += dishNum * dishPrice;
                        verifyCount -= dishNum;
                    }
                    else
                    {
                        offsetMoney += verifyCount * dishPrice;
                        break;
                    }
                }
            }              
            
            // Whenever this method returns, ResultCode is 0; callers read Data as a decimal.
            return new HandleResult() { ResultCode = 0, Data = offsetMoney, Message = "" };
        }


        /// <summary>
        /// 验券
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="queryCouponCode"></param>
        /// <param name="couponInfoString"></param>
        /// <returns></returns>
        public HandleResult CheckCoupon(string orderID, string queryCouponCode,string couponInfoString)
        {
            // 基本校验
            if (string.IsNullOrEmpty(orderID))
            {
                // Guards run in order: order ID, coupon code, then the static platform instance.
                // Each failure returns ResultCode 1 with no Data.
                return new HandleResult() { ResultCode = 1, Data = null, Message = "非法的订单ID" };
            }
            if (string.IsNullOrEmpty(queryCouponCode))
            {
                return new HandleResult() { ResultCode = 1, Data = null, Message = "非法的券号" };
            }
            if (coupon == null)
            {
                return new HandleResult() { ResultCode = 1, Data = null, Message = "非法的券类型参数" };
            }
            HandleResult result = new HandleResult();
            // couponInfoString is the JSON of a coupon from GetCouponInfo. It carries useNum,
            // couponMaxNum and the orderMaxNum computed there.
            ConvertedTrirdPlatformCoupon convertedCoupon = JsonTool.Deserialize<ConvertedTrirdPlatformCoupon>(couponInfoString);
            // The local count limits are checked before the subclass rules, so a bad useNum fails
            // before any platform call.
            result = ValidateSelfCouponRules(convertedCoupon);
            if (result.ResultCode != 0)
            {
                return result;
            }
            // Platform-specific rules go through the static instance.
            result = coupon.ValidateTrirdPlatformCouponRules(convertedCoupon);
            if (result.ResultCode !=0)
            {
                return result;
            }
            int successNum;
            string errorMsg;
            // Redemption is called on this instance, not through the static field. successNum
            // reports how many of useNum went through, and errorMsg says why the rest failed.
            result = CheckThirdPlatformCoupon(orderID, queryCouponCode, convertedCoupon,out successNum,out errorMsg);
            if (result.ResultCode != 0)
            {
                // A platform failure is logged and returned; nothing local has been written yet.
                Log.WriteLog("第三方券验券失败，错误信息：" + result.Message);
                return result;
            }
            // This message stays empty when every requested coupon was redeemed.
            string errorShowMsg = "";
            // 实际成功核销数量与用户输入核销数量不一致,提示用户
            if (successNum != convertedCoupon.useNum)
            {
                // Partial success still returns ResultCode 0. For example, useNum 3 with
                // successNum 2 gives a message reporting 2 succeeded and 1 failed, followed by
                // errorMsg.
                errorShowMsg = "本次验券成功" + successNum.ToString() + "张,失败" + (convertedCoupon.useNum - successNum).ToString() + "张,失败原因:" + errorMsg;
            }
            // The settlement UID is the text of the platform result Data when that text is not
            // empty, otherwise a new GUID. It becomes the UID of the paid settlement row and the
            // marker written into dishes' Memo7.
            string jieSuanUID = string.IsNullOrEmpty(result.Data.ToString())?CommonTool.GetGuid():result.Data.ToString();
            try
            {
                // Only successNum coupons are booked locally, not the requested useNum.
                ConfirmCoupon(orderID, successNum, jieSuanUID, convertedCoupon);  // 验券成功，扣减库存数量  
            }
            catch (Exception e)
            {
                // The platform redemption has already happened here. The result still carries
                // successNum, and the message says the coupons are redeemed but the local
                // settlement failed.
                return new HandleResult() { ResultCode = 1, Data = successNum, Message = "券已核销" + successNum.ToString() + "张，本地结算写入失败：" + e.Message };
            }
            // On success Data is the redeemed count, and Message is empty unless some coupons
            // failed.
            return new HandleResult() { ResultCode = 0, Data = successNum, Message = errorShowMsg };
        }


        /// <summary>
        /// 退单操作退平台券
        /// </summary>
        /// <returns></returns>
        public HandleResult RefundCoupon(OrderJieSuan jieSuan, string refundCouponCodes)
        {
            // Reverses the coupons on the platform only, through the static instance; no local
            // rows change.
            return coupon.RefundThirdPlatformCoupon(jieSuan.OrderID, refundCouponCodes);
        }


        /// <summary>
        /// 退单操作退平台券
        /// </summary>
        public HandleResult RefundCoupon(string orderID,string jieSuanUID, string refundCouponCodes)
        {
            // The platform refund runs first, and only ResultCode 1 stops here. Any other code
            // goes on to the local reversal.
            HandleResult result = coupon.RefundThirdPlatformCoupon(orderID,refundCouponCodes);
            //  第三方退款失败，直接返回
            if (result.ResultCode == 1)
            {
                return result;
            }
            // 第三方退款成功，修改界面结算状态

            List<string> sqlList = new List<string>();
            // The current user is recorded as the updater on the invalidated settlement rows.
            string staffID = UserManager.CurrentUserID;
            // Loads the settlement row by UID. Its Related column holds the UID of the discount
            // row written with it, so both are invalidated.
            Dictionary<string, object> jieSuan = QianTai.GetOrderJieSuan(jieSuanUID);
            sqlList.Add("UPDATE OrderJieSuan SET IsValid = 0,UpdateTime = '" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "',UpdateUser='" + staffID + "' WHERE UID = '" + jieSuan["UID"].ToString() + "'");
            // Discount rows and rows from other sources may have an empty Related, in which case
            // only one row is invalidated.
            if (!string.IsNullOrEmpty(jieSuan["Related"].ToString()))
            {
                sqlList.Add("UPDATE OrderJieSuan SET IsValid = 0,UpdateTime = '" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "',UpdateUser='" + staffID + "' WHERE UID = '" + jieSuan["Related"].ToString() + "'");
            }
            // Dishes bound to this settlement are found by a substring match on Memo7, which can
            // hold several comma-separated settlement UIDs.
            string querySql = "select * from OrderZhuoTaiDish where Memo7 like '%" + jieSuanUID + "%'";
            DataTable dtOrderDish = DataManager.Instance.ExecuteQueryReturnTable(querySql, null);
            for (int i = 0; i < dtOrderDish.Rows.Count; i++)
            {
                string dishUID = dtOrderDish.Rows[i]["UID"].ToString();
                string Memo7 = dtOrderDish.Rows[i]["Memo7"].ToString();
                // Removes the UID wherever it sits: ",uid" when it is in the middle or last,
                // "uid," when it is first, and a bare "uid" when it is alone. For example, "a,b,c"
                // without b gives "a,c".
                Memo7 = Memo7.Replace("," + jieSuanUID, "").Replace(jieSuanUID + ",", "").Replace(jieSuanUID, "");

                // A dish stays special-priced (IsTeJia 1) only while other settlement UIDs remain
                // in Memo7.
                string updateSql = "UPDATE OrderZhuoTaiDish SET IsTeJia = " + (Memo7 == "" ? 0 : 1) + ", Memo7 = '" + Memo7 + "' WHERE UID='" + dishUID + "' ";
                sqlList.Add(updateSql);
            }
            // Redemption records for the settlement are disabled, not deleted. This removes them
            // from the IsEnable=1 sums that the voucher calculations use.
            sqlList.Add("UPDATE CouponVerifyRecord SET IsEnable=0 where OrderJieSuanID='" + jieSuanUID + "'");
            // All the updates go in one batch. Discounts are then reapplied to the order's dishes
            // and the order totals are refreshed.
            DataManager.Instance.ExecuteBatch(sqlList.ToArray());
            QianTai.ApplyZheKouToDish(orderID, true);
            QianTai.UpdateOrderInfo(orderID);
            // The platform refund result is returned, whatever happened in the local updates.
            return result;

        }


        /// <summary>
        /// 补单
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public HandleResult SupplementCoupon(string orderID)
        {
            // Asks the server which coupons were redeemed for this order on the platforms, then
            // writes local settlements for any that have none. Store and group IDs come from the
            // current user.
            int storeID = Dalvedex.Common.UserManager.CurrentStoreID;
            int groupID = Dalvedex.Common.UserManager.CurrentGroupID;
            // 基本校验
            if (string.IsNullOrEmpty(orderID))
            {
                return new HandleResult() { ResultCode = 1, Data = null, Message = "非法的订单ID" };
            }
            ResponsedResult responseResult = WebTool.GetHttp(Dalvedex.Common.Settings.ServerUrl + "/AjaxHandler.ashx?methodName=ThirdPlatfromCouponCheckOrder&storeID=" + storeID + " &groupID=" + groupID + "&orderID=" + orderID);
            // A transport failure returns the error text from the HTTP helper.
            if (!responseResult.Result)
            {
                return new HandleResult() { ResultCode = 1, Data = null, Message = responseResult.ErrorInfo };
            }
            // The response body is a JSON HandleResult; a nonzero ResultCode from the server is
            // turned into ResultCode 1 with its message.
            HandleResult<object> response = Newtonsoft.Json.JsonConvert.DeserializeObject<HandleResult<object>>(responseResult.Value.ToString());
            if (response.ResultCode != 0)
            {
                return new HandleResult() { ResultCode = 1, Data = null, Message =  response.Message };
            }
            // Data is itself a JSON string. Its meiTuanCheckOrders, douYinCheckOrders and
            // kwaiCheckOrders arrays hold AlreadyCouponInfo entries for types 1, 3 and 4.
            JObject checkOrders = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(response.Data.ToString());
            List<AlreadyCouponInfo> meiTuanCouponInfo = JsonConvert.DeserializeObject<List<AlreadyCouponInfo>>(checkOrders["meiTuanCheckOrders"].ToString());
            List<AlreadyCouponInfo> douyinCouponInfo = JsonConvert.DeserializeObject<List<AlreadyCouponInfo>>(checkOrders["douYinCheckOrders"].ToString());
            List<AlreadyCouponInfo> kwaiCouponInfo = JsonConvert.DeserializeObject<List<AlreadyCouponInfo>>(checkOrders["kwaiCheckOrders"].ToString());
            //美团团购实收
            HandleResult meituanResult = DoSupplement(meiTuanCouponInfo, 1, orderID);
            HandleResult douyinResult = DoSupplement(douyinCouponInfo, 3, orderID);
            HandleResult kwaiResult = DoSupplement(kwaiCouponInfo, 4, orderID);
            // All three types are processed before any result is checked, so a failure in one does
            // not stop the others. The first failure is returned, in type order 1, 3, 4.
            if (meituanResult.ResultCode == 1)
            {
                return meituanResult;
            }
            if (douyinResult.ResultCode == 1)
            {
                return douyinResult;
            }
            if (kwaiResult.ResultCode == 1)
            {
                return kwaiResult;
            }
            return new HandleResult() { ResultCode = 0, Data = null, Message = "补单成功" };
        }
        #endregion


        #region 私有方法


        /// <summary>
        /// 操作一类券的补单
        /// </summary>
        /// <param name="alreadyCouponInfoList"></param>
        /// <param name="couponType"></param>
        /// <param name="orderID"></param>
        /// <returns></returns>
        private HandleResult DoSupplement(List<AlreadyCouponInfo> alreadyCouponInfoList, int couponType, string orderID)
        {
            // Maps the platform type to the settlement name used to find its existing local
            // settlements. An unknown type leaves the name empty.
            string jieSuanName = "";
            switch (couponType)
            {
                case 1:
                    jieSuanName = "美团团购实收";
                    break;
                case 3:
                    jieSuanName = "抖音团购实收";
                    break;
                case 4:
                    jieSuanName = "快手团购实收";
                    break;
                default:
                    break;
            }
            List<AlreadyCouponItem> alreadyCouponItems = new List<AlreadyCouponItem>();
            // Flattens the Details of every platform order into one list of coupon items.
            for (int i = 0; i < alreadyCouponInfoList.Count; i++)
            {
                for (int j = 0; j < alreadyCouponInfoList[i].Details.Count; j++)
                {
                    alreadyCouponItems.Add(alreadyCouponInfoList[i].Details[j]);
                }
            }
            //  查询已进行的结算
            List<OrderJieSuan> jieSuanList = BusinessHandler.Instance.GetOrderJieSuanList(orderID);
            //  以结算编号为维度循环所有已成功核销的团购券，判断本地是否已操作结算
            for (int i = 0; i < alreadyCouponItems.Count; i++)
            {
                // Items with state 1 are skipped; every other state is a candidate for supplement.
                AlreadyCouponItem item = alreadyCouponItems[i];
                if (alreadyCouponItems[i].state == 1)
                {
                    continue;
                }
                // An item counts as already booked when a settlement with this platform's name has
                // ValidateCodes containing the item's origin_code, read from the Base64-encoded
                // JSON in its Memo3. The check is a substring match.
                bool flag = true;
                for (int j = 0; j < jieSuanList.Count; j++)
                {
                    OrderJieSuan jieSuan = jieSuanList[j];
                    if (jieSuan.CWKMName == jieSuanName)
                    {
                        // Memo3 is decoded only for settlements whose CWKMName equals the platform
                        // name found above.
                        ConvertedTrirdPlatformCoupon convertedTrirdPlatformCoupon = JsonConvert.DeserializeObject<ConvertedTrirdPlatformCoupon>(EncryptorManager.DecodeBase64(jieSuan.Memo3));
                        if (convertedTrirdPlatformCoupon.ValidateCodes.Contains(item.origin_code))
                        {
                            flag = false;
                            break;
                        }
                    }
                }
                if (flag)
                {
                    //   非已退款订单，本地系统未操作相关结算，已被核销的需执行补单操作
                    string jieSuanID = string.IsNullOrEmpty(item.jieSuanID) ? JavaScriptInterop.Instance.getGuid() : item.jieSuanID;
                    // Rebuilds a single-coupon ConvertedTrirdPlatformCoupon from the item: the use
                    // count, order limit and coupon limit are all 1.
                    ConvertedTrirdPlatformCoupon convertedCoupon = new ConvertedTrirdPlatformCoupon();
                    convertedCoupon.couponType = couponType;
                    convertedCoupon.couponGroupType = item.groupon_type;
                    convertedCoupon.skuID = item.sku_id;
                    convertedCoupon.couponTitle = item.title;
                    string couponGroupTypeName = "";
                    // The group type name mirrors groupon_type 1, 2 or 3. Any other value leaves
                    // it empty, while couponGroupType keeps the raw value.
                    if (item.groupon_type == 1)
                    {
                        couponGroupTypeName = "团购券";
                    }
                    else if (item.groupon_type == 2)
                    {
                        couponGroupTypeName = "代金券";
                    }
                    else if (item.groupon_type == 3)
                    {
                        couponGroupTypeName = "次卡";
                    }
                    convertedCoupon.couponGroupTypeName = couponGroupTypeName;
                    // Platform amounts arrive in cents; e.g. coupon_pay_amount 2990 becomes a buy
                    // price of 29.90.
                    convertedCoupon.couponBuyPrice = (decimal)item.coupon_pay_amount / 100;
                    convertedCoupon.couponMarketPrice = (decimal)item.market_price / 100;
                    // The origin code becomes ValidateCodes. OperateJieSuan later stores it in the
                    // paid row's Memo3, so a rerun sees this item as booked.
                    convertedCoupon.ValidateCodes = item.origin_code;
                    convertedCoupon.useNum = 1;
                    convertedCoupon.orderMaxNum = 1;
                    convertedCoupon.couponMaxNum = 1;
                    // Switches the shared static instance to this type. The rule check and the
                    // finance subjects read in the settlement writers then belong to the item's
                    // platform.
                    coupon = GetCouponInstance(couponType);
                    HandleResult result = coupon.ValidateTrirdPlatformCouponRules(convertedCoupon);
                    if (result.ResultCode != 0)
                    {
                        return result;
                    }
                    // These are the same dish checks as CalcDeductInfo with mixing disallowed.
                    // Mapped dishes must exist, and the order must contain a top-level row of them
                    // with no special-price parameter and discount 100.
                    string finalDishCondition = GetFinalDishCondition(convertedCoupon);
                    if (GetRelatedBaseDishRecord(finalDishCondition).Count <= 0)
                    {
                        return result = new HandleResult() { ResultCode = 1, Data = null, Message = "未匹配到券【" + convertedCoupon.couponTitle + "】对应品项" };
                    }
                    // 是否存在菜品与优惠共存情况
                    string checkSql = "SELECT * FROM OrderZhuoTaiDish "
                     + " WHERE OrderID = '" + orderID + "' "
                     + " AND DishID IN (" + finalDishCondition + ") "
                     + " AND DishNum > 0 "
                     + " AND IFNULL(ParentID,'') = '' "
                     + " and IFNULL(ShiTeJiaParam,'') = '' "
                     + " and ZheKouParam=100";
                    DataTable filterTable = DataManager.Instance.ExecuteQueryReturnTable(checkSql, null);
                    if (filterTable.Rows.Count <= 0)
                    {
                        return result = new HandleResult() { ResultCode = 1, Data = null, Message = "已点菜品中未找到可使用券【'" + convertedCoupon.couponTitle + "】的品项" };
                    }
                    try
                    {
                        // Each missing item is booked as one coupon. A failure returns at once,
                        // and items booked earlier in this loop stay written.
                        ConfirmCoupon(orderID, 1, jieSuanID, convertedCoupon);  // 确认补单扣减库存
                    }
                    catch (Exception e)
                    {
                        return new HandleResult() { ResultCode = 1, Data = null, Message = "券【" + convertedCoupon.couponTitle + "】补单本地结算写入失败：" + e.Message };
                    }
                }
            }
            // Reached only when every candidate item was either already booked or booked now.
            return new HandleResult() { ResultCode = 0, Data = null, Message = "补单成功" };
        }

        /// <summary>
        /// 计算抵扣信息
        /// </summary>
        /// <param name="coupon"></param>
        /// <param name="couponType"></param>
        /// <param name="orderID"></param>
        /// <returns></returns>
        private HandleResult CalcDeductInfo(ConvertedTrirdPlatformCoupon coupon,int couponType, string orderID)
        {
            // Sets coupon.orderMaxNum for this order and returns the same coupon in Data. When the
            // order has nothing the coupon can apply to, it returns ResultCode 1 with a reason.
            string finalDishCondition = GetFinalDishCondition(coupon);
            // An empty dish condition, or one matching no base dish, fails here. This also keeps
            // an empty IN () list out of the queries below.
            if (GetRelatedBaseDishRecord(finalDishCondition).Count <= 0)
            {
                return new HandleResult() { ResultCode = 1, Data = null, Message = "未匹配到券【" + coupon.couponTitle + "】对应品项" };
            }
            string sql = "";
            // With ifAllowUseBothCouponAndDiscount at "1" (the default), any top-level row of the
            // mapped dishes counts. Otherwise rows with a special-price parameter or a discount
            // other than 100 are left out.
            if (object.Equals(Settings.GetSystemConfig("ifAllowUseBothCouponAndDiscount", "1"), "1")) // 是否允许使用优惠券和优惠
            {
                sql = "SELECT * FROM OrderZhuoTaiDish "
                 + "WHERE OrderID = '" + orderID + "' "
                 + "AND DishID IN (" + finalDishCondition + ") "
                 + "AND DishNum > 0 "
                 + "AND IFNULL(ParentID,'') = ''";
            }
            else
            {
                sql = "SELECT * FROM OrderZhuoTaiDish "
                 + "WHERE OrderID = '" + orderID + "' "
                 + "AND DishID IN (" + finalDishCondition + ") "
                 + "AND DishNum > 0 "
                 + "AND IFNULL(ParentID,'') = '' "
                 + " and IFNULL(ShiTeJiaParam,'') = '' "
                 + " and ZheKouParam=100";
            }
            DataTable couponRelateDishes = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
            // Both the coupon JSON and the query are logged before the method fails, to show why
            // nothing matched.
            if (couponRelateDishes.Rows.Count <= 0)
            {
                Log.WriteLog("ThirdPlatformCoupon CalcDeductInfo 未找到可使用券品项，券信息如下如下:" + "\r\nl" + JsonTool.Serialize(coupon));
                Log.WriteLog("ThirdPlatformCoupon CalcDeductInfo 未找到可使用券品项，查询SQL如下:" + "\r\nl" + sql);
                return new HandleResult() { ResultCode = 1, Data = null, Message = "已点菜品中未找到可使用券【" + coupon.couponTitle + "】的品项" };
            }
            //  校验券最低购买价,优惠券需存在价格大于购买价的品项
            //  非代金券，才需要做此判断
            if (coupon.couponGroupType != 2)
            {
                // A non-voucher coupon needs at least one candidate priced at or above the buy
                // price. With the origin-price flag on, it also needs at least one priced at or
                // below the market price. The two checks can be met by different dishes.
                bool existEligibleItem = false;
                for (int i = 0; i < couponRelateDishes.Rows.Count; i++)
                {
                    if (decimal.Parse(couponRelateDishes.Rows[i]["DishPrice"].ToString()) >= coupon.couponBuyPrice)
                    {
                        existEligibleItem = true;
                        break;
                    }
                }
                if (!existEligibleItem)
                {
                    return new HandleResult() { ResultCode = 1, Data = null, Message = "可抵用菜品金额小于券购买价【" + coupon.couponBuyPrice.ToString() + "】" };
                }
                if (Settings.GetSystemConfig("IsPlatformCouponJudgeOriginPrice", "1").Equals("1"))
                {
                    bool existEligibleItemForPlatformCoupon = false;
                    for (int i = 0; i < couponRelateDishes.Rows.Count; i++)
                    {
                        if (decimal.Parse(couponRelateDishes.Rows[i]["DishPrice"].ToString()) <= coupon.couponMarketPrice)
                        {
                            existEligibleItemForPlatformCoupon = true;
                            break;
                        }
                    }
                    if (!existEligibleItemForPlatformCoupon)
                    {
                        return new HandleResult() { ResultCode = 1, Data = null, Message = "可抵用菜品金额大于券抵用价【" + coupon.couponMarketPrice.ToString() + "】，请修改菜品金额或关闭系统参数【平台验券是否判断菜品原价】" };
                    }
                }
                
            }
            // 团购券及次卡单位券计算ordermaxNum
            if (coupon.couponGroupType == 1 || coupon.couponGroupType == 3)
            {
                // Per-dish eligible quantities, using the stricter filters of
                // CalcDishCouponDeductInfo.
                DataTable mixCouponRelatedDishes = CalcDishCouponDeductInfo(orderID, finalDishCondition, coupon);
                decimal allRelatedDishUseNum = 0.00m;
                for (int i = 0; i < mixCouponRelatedDishes.Rows.Count; i++)
                {
                    allRelatedDishUseNum += decimal.Parse(mixCouponRelatedDishes.Rows[i]["DishNum"].ToString());
                }
                // For group coupons and times cards, the limit is the smaller of the coupon's own
                // maximum and the eligible quantity, truncated by the int cast. For example, a
                // maximum of 5 with quantities 2 and 1.5 gives 3.
                decimal orderMaxNum = Math.Min(coupon.couponMaxNum, allRelatedDishUseNum);
                coupon.orderMaxNum = (int)orderMaxNum;
            }
            else
            {
                // 代金券计算ordermaxNum          
                CalcCashCouponDeductInfo(orderID, finalDishCondition, coupon);
            }
            // Having no usable quantity is not an error here. The coupon comes back with
            // orderMaxNum 0, and ValidateSelfCouponRules later rejects any useNum against it.
            if (coupon.orderMaxNum <= 0)
            {
                return new  HandleResult() { ResultCode = 0, Data = coupon, Message = "" };
            }
            HandleResult calcOffsetMoneyResult = CalcOffsetMoney(orderID, 1, coupon);
            if (calcOffsetMoneyResult.ResultCode == 1)
            {
                return calcOffsetMoneyResult;
            }
            Dictionary<string, object> couponInfo = new Dictionary<string, object>();
            couponInfo.Add("couponInfo", coupon);
            couponInfo.Add("offsetMoney",calcOffsetMoneyResult.Data);
            return new HandleResult() { ResultCode = 0, Data = coupon, Message = "" };
        }



        /// <summary>
        /// Per-dish eligible quantity for group coupons and times cards. It uses the non-voucher
        /// filters of CalcOffsetMoney and also leaves out special-price and discounted rows,
        /// grouped by DishID in ascending price order. couponRelatedDishUIDs is the quoted list
        /// from GetFinalDishCondition.
        /// </summary>
        private DataTable CalcDishCouponDeductInfo(string orderID,string couponRelatedDishUIDs, ConvertedTrirdPlatformCoupon coupon)
        {
            string sql = "select  DishID ,IFNULL(sum(DishNum),0) as DishNum,Max(DishPrice) as DishPrice from OrderZhuoTaiDish "
                    + "WHERE OrderZhuoTaiDish.OrderID = '" + orderID + "' "
                    + "AND DishID IN (" + couponRelatedDishUIDs + ") "
                    + "AND DishNum > 0 "
                    + "and IFNULL(Memo7,'') = '' "
                    + "AND IFNULL(ParentID,'') = '' "
                    + "and IFNULL(ShiTeJiaParam,'') = '' "
                    + "and ZheKouParam=100 "
                     + "and  DishPrice >=" + coupon.couponBuyPrice.ToString();
            if (Settings.GetSystemConfig("IsPlatformCouponJudgeOriginPrice", "1").Equals("1"))
            {
                sql += "  and DishPrice <=" + coupon.couponMarketPrice.ToString();
            }
            sql += " group by DishID ORDER BY DishPrice";
            return DataManager.Instance.ExecuteQueryReturnTable(sql, null);
        }

        /// <summary>
        /// Sets orderMaxNum for a cash voucher from the open money M, the market price P and the
        /// buy price B. n is the ceiling of M / P, reduced by one when the last partial coupon
        /// would cover less than B. For example, M 250, P 100, B 80 gives n 3, but the remainder 50
        /// is below 80, so n is 2; with M 290 the remainder 90 keeps 3. A P of zero throws
        /// DivideByZeroException.
        /// </summary>
        private void CalcCashCouponDeductInfo(string orderID, string couponRelatedDishUIDs, ConvertedTrirdPlatformCoupon coupon)
        {
            decimal cashCouponDeductMoney = CalcCashCouponDeductMoney(orderID, couponRelatedDishUIDs);
            decimal ordercouponOutNum1 = Math.Ceiling(cashCouponDeductMoney / coupon.couponMarketPrice);
            //  如最后一笔，所剩金额小于券购买价，则可用最后一笔可抵用金额不计算入内
            if (cashCouponDeductMoney - ((ordercouponOutNum1 - 1) * coupon.couponMarketPrice) < coupon.couponBuyPrice)
            {
                ordercouponOutNum1 -= 1;
            }
            decimal orderMaxNum = Math.Min(coupon.couponMaxNum, ordercouponOutNum1);
            // The ceiling gives a whole decimal, so the smaller of it and couponMaxNum formats as
            // an integer string that int.Parse accepts.
            coupon.orderMaxNum = int.Parse(orderMaxNum.ToString());
        }
        /// <summary>
        /// 计算代金券可抵用金额
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="couponRelatedDishUIDs"></param>
        /// <returns></returns>
        private decimal CalcCashCouponDeductMoney(string orderID,string couponRelatedDishUIDs)
        {
            // Money still open to cash vouchers on the mapped dishes. With mixing allowed, it is
            // the sum of paid money. Otherwise it is the full money of rows with no special-price
            // parameter and discount 100. What enabled redemption records already credit to those
            // dishes is subtracted.
            string calcSql = ""; // 判断混用优惠券和优惠，计算优惠券什么金额进行抵用
            if (object.Equals(Settings.GetSystemConfig("ifAllowUseBothCouponAndDiscount", "1"), "1"))
            {
                calcSql = "SELECT IFNULL(sum(DishPaidMoney),0) AS c FROM OrderZhuoTaiDish"
                + "  WHERE OrderID = '" + orderID + "'"
                + "  AND DishID IN (" + couponRelatedDishUIDs + ") "
                + "  AND DishNum > 0 "
                + "  AND IFNULL(ParentID,'') = ''";
            }
            else
            {
                calcSql = "SELECT IFNULL(sum(DishTotalMoney),0) AS c FROM OrderZhuoTaiDish"
                + "  WHERE OrderID = '" + orderID + "'"
                + "  AND DishID IN (" + couponRelatedDishUIDs + ") "
                + "  AND DishNum > 0 "
                + "  and IFNULL(ShiTeJiaParam,'') = '' "
                + "  and ZheKouParam=100 "
                + "  AND IFNULL(ParentID,'') = ''";
            }
                
            // IFNULL makes an order with no matching rows yield 0 instead of null.
            decimal totalMoney = Convert.ToDecimal(DataManager.Instance.ExecuteScalar(calcSql).ToString());
            //  所有品项已核销总金额
            decimal checkVoucherMoney = GetOrderCheckedVoucherMoney(orderID, couponRelatedDishUIDs);
            decimal cashCouponDeductMoney = 0.00m;
            // 系统参数第三方平台券是否允许与优惠同享

            if (object.Equals(Settings.GetSystemConfig("ifAllowUseBothCouponAndDiscount", "1"), "1"))
            {
                // With mixing, the result is also capped by the order's remaining balance. For
                // example, 300 on the dishes with 120 credited and 150 left on the order gives
                // min(180, 150) = 150.
                cashCouponDeductMoney = Formatter.GetMoneyFormatter(totalMoney - checkVoucherMoney);
                cashCouponDeductMoney = Math.Min(cashCouponDeductMoney, BusinessHandler.Instance.GetLeftMoney(BusinessHandler.Instance.GetOrderInfo(orderID)));
            }
            else
            {
                // Without mixing, no cap by order balance is applied.
                cashCouponDeductMoney = Formatter.GetMoneyFormatter(totalMoney - checkVoucherMoney);
            }
            return cashCouponDeductMoney;
        }

        /// <summary>
        /// 已核销代金券总金额
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        private decimal GetOrderCheckedVoucherMoney(string orderID, string couponRelatedDishUIDs)
        {
            // Sums CreditMoney over enabled redemption records on the given dishes for this order.
            // The aggregate yields one row, which is 0 when nothing matches.
            decimal checkedVoucherMoney = 0.00m;
            string sql = "select IFNULL(sum(CreditMoney),0) as totalMoney from CouponVerifyRecord "
                       + " where IsEnable=1 "
                       + " and  DishID in (" + couponRelatedDishUIDs + ")" 
                       + " and OrderID='" + orderID + "'";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
            if (dt.Rows.Count > 0)
            {
                checkedVoucherMoney = Convert.ToDecimal(dt.Rows[0]["totalMoney"].ToString());
            }
            return checkedVoucherMoney;
        }


        /// <summary>
        /// 确认验券
        /// </summary>
        /// <param name="orderID"></param>

        private void ConfirmCoupon(string orderID,int verifyCount,string jieSuanUID,ConvertedTrirdPlatformCoupon couponData)
        {
            // Books verifyCount redeemed coupons locally. Any exception is logged and rethrown so
            // callers decide how to report it.
            try
            {

                // 计算可抵金额
                HandleResult calcOffsetMoneyResult = this.CalcOffsetMoney(orderID, verifyCount, couponData);
                // The offset has to be computed before the settlement SQL marks dishes in Memo7,
                // because the offset query skips marked rows.
                decimal offSetMoney = Convert.ToDecimal(calcOffsetMoneyResult.Data);

                // 计算应收，优惠
                decimal shiShouMoney = Formatter.GetMoneyFormatter(couponData.couponBuyPrice * verifyCount);
                // The paid part is the buy price times the count, and the discount is whatever the
                // offset exceeds it by. For example, 29.90 × 2 = 59.80 against an offset of 80
                // gives a discount of 20.20.
                decimal youHuiMoney = Formatter.GetMoneyFormatter(offSetMoney - shiShouMoney);
                //   可抵金额小于券购买金额，即 优惠大于0 
                if (offSetMoney < shiShouMoney)
                {
                    // When the offset falls short, e.g. 50 against 59.80, the paid part becomes 50
                    // and the discount 0, so paid plus discount never exceeds the offset.
                    shiShouMoney = offSetMoney;
                    youHuiMoney = 0.00m;
                }

                // Group types 1 and 3 book against whole or split dish rows. Every other type,
                // including vouchers (2), goes through the voucher path, which spreads credit over
                // dishes by money.
                if (couponData.couponGroupType == 1 || couponData.couponGroupType == 3)
                {
                    OperateJieSuan(orderID, verifyCount, shiShouMoney, youHuiMoney, jieSuanUID, couponData);
                }
                else
                {
                    OperateJieSuanForVocher(orderID, verifyCount, shiShouMoney, youHuiMoney, jieSuanUID, couponData);
                    
                }
                // 订单重算
                QianTai.CalculateOrder(orderID, false);
            }
            catch (Exception e)
            {
               // The full exception is logged with the method name, and the original exception is
               // rethrown.
               Log.WriteLog("ThirdPlatformCoupon ConfirmCoupon():" + "\r\nl" + e.ToString());
               throw;
            }
        }


        /// <summary>
        /// 验证第三方平台券规则这
        /// </summary>
        /// <param name="convertedCoupon"></param>
        /// <returns></returns>
        private HandleResult ValidateSelfCouponRules(ConvertedTrirdPlatformCoupon convertedCoupon)
        {
            // The checks run in order: useNum must be positive, then no more than couponMaxNum,
            // then no more than orderMaxNum. The first failing check sets the message.
            if (convertedCoupon.useNum <= 0)
            {
                 return new HandleResult()
                 {
                    ResultCode = 1,
                    Data = null,
                    Message = "请设置需要使用的张数"
                };
            }
            if (convertedCoupon.useNum > convertedCoupon.couponMaxNum)
            {
                 return new HandleResult()
                 {
                     ResultCode = 1,
                     Data = null,
                     Message = "已超过最大使用张数【" + convertedCoupon.couponMaxNum.ToString() + "张】"
                 };
            }
            if (convertedCoupon.useNum > convertedCoupon.orderMaxNum)
            {
                 return new HandleResult()
                 {
                     ResultCode = 1,
                     Data = null,
                     Message = "已超过本单可使用张数【" + convertedCoupon.orderMaxNum.ToString() + "张】"
                 };
            }
            return new HandleResult() { ResultCode = 0, Data = null, Message = "" };
        }



        /// <summary>
        /// 根据sku_Id获取映射的菜品和券
        /// </summary>
        /// <returns></returns>
        private List<BaseDishPlatform> GetPlatformDishRecord(string skuid, int couponType)
        {
            // A mapping matches when its DealID equals the sku ID and its PlatformType equals the
            // coupon type. Several mappings may match; callers use the first.
            return BaseDataHandler.Instance.GetBaseDishPlatformList().Where(o => string.Equals(o.DealID, skuid) && o.PlatformType == couponType).ToList();
        }

        private List<BaseDish> GetRelatedBaseDishRecord(string dishCondition)
        {
            // An empty condition returns no dishes. Otherwise a base dish matches when its UID
            // appears anywhere in the condition string, as a substring.
            if (string.IsNullOrEmpty(dishCondition))
            {
                return new List<BaseDish>(); 
            }
            return BaseDataHandler.Instance.GetBaseDishList().Where(o => dishCondition.Contains(o.UID)).ToList();
        }

        /// <summary>
        /// Builds the quoted, comma-separated DishID list a coupon applies to, for use in IN (...)
        /// clauses. With a mapping, the first mapping's dish and dish-type lists decide. Without
        /// one, the coupon title is matched to a dish name, with fallbacks for vouchers and
        /// temporary dishes. An empty string means nothing applies, and CalcDeductInfo and
        /// DoSupplement check for that through GetRelatedBaseDishRecord.
        /// </summary>
        private string GetFinalDishCondition(ConvertedTrirdPlatformCoupon couponData)
        {
            List<BaseDishPlatform> dishPlatformList = GetPlatformDishRecord(couponData.skuID, couponData.couponType);
            if (dishPlatformList.Count > 0)
            {
                BaseDishPlatform dishPlatform = dishPlatformList[0];
                // Null lists become empty strings. Splitting an empty string still yields one
                // empty entry, which quotes to ''.
                string dishCondition = dishPlatform.DishUIDs == null ? "" : dishPlatform.DishUIDs;
                string dishTypeCondition = dishPlatform.DishTypeUIDs == null ? "" : dishPlatform.DishTypeUIDs;
                string[] dishConditionArray = dishCondition.Split(',');
                StringBuilder dishConditionForFilter = new StringBuilder();
                // Wraps each ID in single quotes and joins them with commas, e.g. 'a','b'.
                for (int i = 0; i < dishConditionArray.Length; i++)
                {
                    if (!string.IsNullOrEmpty(dishConditionForFilter.ToString()))
                    {
                        dishConditionForFilter.Append(",");
                    }
                    dishConditionForFilter.Append("'");
                    dishConditionForFilter.Append(dishConditionArray[i]);
                    dishConditionForFilter.Append("'");
                }
                string[] dishTypeConditionArray = dishTypeCondition.Split(',');
                StringBuilder dishTypeConditionForFilter = new StringBuilder();
                for (int i = 0; i < dishTypeConditionArray.Length; i++)
                {
                    if (!string.IsNullOrEmpty(dishTypeConditionForFilter.ToString()))
                    {
                        dishTypeConditionForFilter.Append(",");
                    }
                    dishTypeConditionForFilter.Append("'");
                    dishTypeConditionForFilter.Append(dishTypeConditionArray[i]);
                    dishTypeConditionForFilter.Append("'");
                }
                // 根据菜品ID和菜品类型计算菜品最后范围
                List<BaseDish> baseDishes = BaseDataHandler.Instance.GetBaseDishList().Where(o =>
                dishTypeConditionForFilter.ToString().Contains(o.TypeID) && (!dishConditionForFilter.ToString().Contains(o.UID)) ||
                (!dishTypeConditionForFilter.ToString().Contains(o.TypeID) && dishConditionForFilter.ToString().Contains(o.UID)))
                .ToList();
                // The filter above keeps a dish when exactly one of its type and its UID is
                // listed. That means dishes of listed types except those also listed by UID, plus
                // listed dishes whose type is not listed. For example, types {T} and dishes {d1 of
                // T, d2 of U} give T's dishes without d1, plus d2. Both tests are substring
                // matches on the quoted strings.
                StringBuilder finalDishCondition = new StringBuilder();
                foreach (var finalDishFilter in baseDishes)
                {
                    if (!string.IsNullOrEmpty(finalDishCondition.ToString()))
                    {
                        finalDishCondition.Append(",");
                    }
                    finalDishCondition.Append("'");
                    finalDishCondition.Append(finalDishFilter.UID);
                    finalDishCondition.Append("'");
                }
                // The result is empty when no base dish passes the filter.
                return finalDishCondition.ToString();
            }
            else
            {
                // 无映射关系，根据品项名称匹配
                List<BaseDish> baseDishes = BaseDataHandler.Instance.GetBaseDishList().Where(o => string.Equals(o.DishName, couponData.couponTitle)).ToList();
                // Without a mapping, a base dish whose name equals the coupon title is used,
                // taking the first one if there are several.
                if (baseDishes.Count<=0)
                {
                    //  代金券无需匹配菜品
                    if (couponData.couponGroupType ==2)
                    {
                        // A voucher with no name match applies to every base dish.
                        baseDishes = BaseDataHandler.Instance.GetBaseDishList();
                        StringBuilder finalDishCondition = new StringBuilder();
                        for (int i = 0; i < baseDishes.Count; i++)
                        {
                            if (!string.IsNullOrEmpty(finalDishCondition.ToString()))
                            {
                                finalDishCondition.Append(",");
                            }
                            finalDishCondition.Append("'");
                            finalDishCondition.Append(baseDishes[i].UID);
                            finalDishCondition.Append("'");
                        }
                        return finalDishCondition.ToString();
                    }
                    else if (Settings.GetSystemConfig("IsAllowTempDishForCoupon", "0").Equals("1"))
                    {
                        // Non-voucher fallback when IsAllowTempDishForCoupon is "1": the first
                        // temporary dish with the literal name, skipping the one whose UID is the
                        // store ID followed by a fixed suffix. If none is found the condition is
                        // empty.
                        baseDishes = BaseDataHandler.Instance.GetBaseDishList().Where(o => string.Equals(o.DishName, "验券临时菜") && o.IsTemp && !string.Equals(o.UID, UserManager.CurrentStoreID.ToString() + "11111")).ToList();
                        if (baseDishes.Count <= 0)
                        {
                            return "";
                        }
                        return "'" + baseDishes[0].UID + "'";
                    }
                    else
                    {
                        // Not a voucher and temporary dishes not allowed: nothing applies.
                        return "";
                    }
                    
                }
                return "'" + baseDishes[0].UID + "'";
            }
        }

       

        /// <summary>
        /// 操作结算，打折金额部分对应菜品置为特价菜品，写入优惠表
        /// </summary>
        /// <param name="shiShouMoney"></param>
        /// <param name="youHuiMoney"></param>
        private void OperateJieSuan(string orderID, int verifyCount, decimal shiShouMoney, decimal youHuiMoney, string jieSuanUID, ConvertedTrirdPlatformCoupon couponData)
        {
            // Books group coupons and times cards. GetOffsetSql ties verifyCount units of eligible
            // dishes to jieSuanUID, then the paid settlement row and its discount row are
            // inserted, all in one batch. If no dish qualifies, nothing is written.
            string finalDishCondition = GetFinalDishCondition(couponData);
            //  按菜品单价从高至低排序
            string whereSql = "DishID IN (" + finalDishCondition + ") "
                        + "  AND DishNum > 0 "
                        + "  AND OrderID = '" + orderID + "' "
                        + "  and IFNULL(Memo7,'') = '' "
                        + " and IFNULL(ParentID,'') = ''" 
                        + " and IFNULL(ShiTeJiaParam,'') = ''" 
                        + " and ZheKouParam=100" 
                         + " AND DishPrice >=" + couponData.couponBuyPrice.ToString();

            if (Settings.GetSystemConfig("IsPlatformCouponJudgeOriginPrice", "1").Equals("1"))
            {
                whereSql += "  and DishPrice <=" + couponData.couponMarketPrice.ToString();
            }
            // Uses the same filters as CalcDishCouponDeductInfo but returns individual rows rather
            // than per-dish sums, ordered by DishPrice.
            List<OrderZhuoTaiDish> finalOrderDishes = Dalvedex.Common.EntityTool.GetEntityList<OrderZhuoTaiDish>(whereSql, "", "DishPrice");
            string day = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            // Counts how many coupon units have been bound to rows so far.
            decimal totalOffSetNum = 0.00m;
            //   执行更新菜品以及生成结算，优惠，菜品记录的SQL
            List<string> finalSqlList = new List<string>();
            for (int i = 0; i < finalOrderDishes.Count; i++)
            {
                OrderZhuoTaiDish orderDish = finalOrderDishes[i];
                //数量小于需抵扣数量，循环抵扣
                if (totalOffSetNum >= verifyCount)
                {
                    break;
                }
                // A row with no more than the remaining count is taken whole. Otherwise only the
                // remaining count is taken, which makes GetOffsetSql split the row. For example, a
                // count of 3 over rows of 2 and 4 takes the first row whole and then 1 of the
                // second, and the loop stops once 3 are covered.
                decimal remainOffSetNum = Formatter.GetMoneyFormatter(verifyCount - totalOffSetNum);
                decimal diYongNum = 0.00m;
                //  还需抵用数量大于等于菜品数量同级当前菜品进行全部抵扣
                //  还需抵用数量小于菜品数，按需抵扣
                if (remainOffSetNum >= orderDish.DishNum)
                {
                    diYongNum = orderDish.DishNum;
                }
                else
                {
                    diYongNum = remainOffSetNum;
                }
                // Each row adds its own update, insert and redemption-record statements to the
                // batch.
                List<string> offsetSql = GetOffsetSql(orderDish, diYongNum, jieSuanUID, couponData);
                finalSqlList = finalSqlList.Concat(offsetSql).ToList();
                totalOffSetNum += diYongNum;
            }
            // An empty list means no row qualified, so neither settlement row is written.
            if (finalSqlList.Count > 0)
            {
                string staffID = UserManager.CurrentUserID;
                //  插入实收记录SQL
                string shiShouName = "";
                int shiShouType = 0;
                // Each platform type maps to a fixed description and JieSuanType code. An unknown
                // type leaves an empty description and 0.
                switch (couponData.couponType)
                {
                    case 1:
                        shiShouName = "美团团购券";
                        shiShouType = 4;
                        break;
                    case 3:
                        shiShouName = "抖音团购券";
                        shiShouType = 13;
                        break;
                    case 4:
                        shiShouName = "快手团购券";
                        shiShouType = 17;
                        break;
                    default:
                        break;
                }
                // 生成新结算序号
                int orderIndex = QianTai.GetMaxJieSuanOrder(orderID) + 1;
                Dictionary<string, object> orderInfo = QianTai.GetOrderInfo(orderID);
                // A UID is generated ahead for the discount row and stored in the paid row's
                // Related column, so RefundCoupon can invalidate both rows.
                string jieSuanID = CommonTool.GetGuid();
                // Paid row: its UID is jieSuanUID, and received and paid money are both
                // shiShouMoney. Memo1 holds verifyCount and Memo3 the Base64 JSON of the coupon,
                // which DoSupplement decodes to find codes already booked. The finance subject
                // comes from relatedShiShouBaseCaiWuKeMu on the static instance.
                string shiShouSql = "INSERT INTO OrderJieSuan("
                             + "UID, "//1
                             + "StoreID, "//2
                             + "OrderID, "//3
                             + "OrderCode, "//4
                             + "CWKMID, "//5
                             + "CWKMName, "//6
                             + "ShouDaoMoney, "//7
                             + "ZhaoLingMoney, "//8
                             + "ShiShouMoney, "//9
                             + "JieSuanType, "//10
                             + "JieSuanDesc, "//11
                             + "JieSuanOrder, "//12
                             + "IsValid, "//13
                             + "Memo1,"//15
                             + "Memo2, "//16
                             + "Memo3,"//17
                             + "Memo4, "//18
                             + "AddUser, "//19
                             + "AddTime, "//20
                             + "UpdateUser, "//21
                             + "UpdateTime,"//22
                             + "Related"//23
                             + ")  VALUES (" +
                             "'" + jieSuanUID + "'," +
                             Convert.ToInt32(Dalvedex.Common.UserManager.CurrentStoreID) + ",'" +
                             orderID + "','" +
                             orderInfo["OrderCode"].ToString() + "','" +
                             coupon.relatedShiShouBaseCaiWuKeMu.UID + "','" +
                             coupon.relatedShiShouBaseCaiWuKeMu.CWKMName + "'," +
                             shiShouMoney + "," +
                             0 + "," +
                             shiShouMoney + "," +
                             shiShouType + ",'" +
                             shiShouName + "'," +
                             orderIndex + "," +
                            "1,'" +
                            verifyCount + "','','" +
                            EncryptorManager.EncodeBase64(JsonConvert.SerializeObject(couponData)) + "','','" +
                            staffID + "','" +
                            day + "','" +
                            staffID + "','" +
                            day + "','" +
                            jieSuanID +
                             "')";
                finalSqlList.Add(shiShouSql);

                // Discount row under relatedYouHuiBaseCaiWuKeMu, inserted here even when
                // youHuiMoney is 0. It has Memo2 set to '0', an empty Memo3, and no Related.
                string youHuiSql = "INSERT INTO OrderJieSuan("
                           + "UID, "//1
                           + "StoreID, "//2
                           + "OrderID, "//3
                           + "OrderCode, "//4
                           + "CWKMID, "//5
                           + "CWKMName, "//6
                           + "ShouDaoMoney, "//7
                           + "ZhaoLingMoney, "//8
                           + "ShiShouMoney, "//9
                           + "JieSuanType, "//10
                           + "JieSuanDesc, "//11
                           + "JieSuanOrder, "//12
                           + "IsValid, "//13
                           + "Memo1, "//14
                           + "Memo2, "//15
                           + "Memo3, "//17
                           + "Memo4, "//18
                           + "AddUser, "//20
                           + "AddTime, "//21
                           + "UpdateUser, "//22
                           + "UpdateTime)"//23
                           + " VALUES ("
                            + "'" + jieSuanID + "'," //1  
                            + Convert.ToInt32(Dalvedex.Common.UserManager.CurrentStoreID) + ",'"//2
                            + orderID + "','"//3
                            + orderInfo["OrderCode"].ToString() + "','"//4
                            + coupon.relatedYouHuiBaseCaiWuKeMu.UID+ "','"//5
                            + coupon.relatedYouHuiBaseCaiWuKeMu.CWKMName + "',"//6
                            + youHuiMoney + ","//7
                            + 0 + ","//8
                            + youHuiMoney + ","//9
                            + shiShouType + ",'"//10
                            + shiShouName + "',"//11
                            + (orderIndex + 1) + ","//12
                            + "1,'" //13
                            + verifyCount + "','0','','','" //16 18
                            + staffID + "','"  //20
                            + day + "','" //21
                            + staffID + "','"  //22
                            + day
                            + "')";
                finalSqlList.Add(youHuiSql);
                // 8.22日新增团购券，需生成核销记录
                DataManager.Instance.ExecuteBatch(finalSqlList.ToArray());
            }
        }

        /// <summary>
        /// 扣减库存，写入平台券代金券操作相关数据
        /// </summary>
        /// <param name="verifyCount"></param>
        /// <param name="jieSuanUID"></param>
        /// <param name="couponData"></param>
        private void OperateJieSuanForVocher(string orderID, int verifyCount, decimal shiShouMoney, decimal youHuiMoney, string jieSuanUID, ConvertedTrirdPlatformCoupon couponData)
        {
            // Books cash vouchers. It writes the paid row, a discount row only when the discount
            // is positive, and redemption records spread over dishes by GenCouponVerifyRecordSQL,
            // all sent as one batch.
            List<string> finalSqlList = new List<string>();
            string day = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            //  场景验券操作是 实收和优惠均按代金券经营科目操作，后台实收优惠分开操作，暂保持一致
            int orderIndex = QianTai.GetMaxJieSuanOrder(orderID) + 1;
            Dictionary<string, object> orderInfo = QianTai.GetOrderInfo(orderID);
            string shiShouName = "";
            int shiShouType = 0;
            // The description and JieSuanType code per platform match those in OperateJieSuan.
            switch (couponData.couponType)
            {
                case 1:
                    shiShouName = "美团团购券";
                    shiShouType = 4;
                    break;
                case 3:
                    shiShouName = "抖音团购券";
                    shiShouType = 13;
                    break;
                case 4:
                    shiShouName = "快手团购券";
                    shiShouType = 17;
                    break;
                default:
                    break;
            }
            // UID for the discount row, stored in the paid row's Related column. It is generated
            // even when no discount row is written.
            string shiShouJieSuanUID = CommonTool.GetGuid();
            // Paid row, laid out as in OperateJieSuan: the UID is jieSuanUID, Memo1 holds
            // verifyCount and Memo3 the Base64 JSON of the coupon.
            string shiShouSql = "INSERT INTO OrderJieSuan("
                         + "UID, "//1
                         + "StoreID, "//2
                         + "OrderID, "//3
                         + "OrderCode, "//4
                         + "CWKMID, "//5
                         + "CWKMName, "//6
                         + "ShouDaoMoney, "//7
                         + "ZhaoLingMoney, "//8
                         + "ShiShouMoney, "//9
                         + "JieSuanType, "//10
                         + "JieSuanDesc, "//11
                         + "JieSuanOrder, "//12
                         + "IsValid, "//13
                         + "Memo1,"//15
                         + "Memo2, "//16
                         + "Memo3,"//17
                         + "Memo4, "//18
                         + "AddUser, "//19
                         + "AddTime, "//20
                         + "UpdateUser, "//21
                         + "UpdateTime,"//22
                         + "Related"//23
                         + ")  VALUES (" +
                         "'" + jieSuanUID + "'," +
                         Dalvedex.Common.UserManager.CurrentStoreID + ",'" +
                         orderID + "','" +
                         orderInfo["OrderCode"].ToString() + "','" +
                         coupon.relatedShiShouBaseCaiWuKeMu.UID + "','" +
                         coupon.relatedShiShouBaseCaiWuKeMu.CWKMName + "'," +
                         shiShouMoney + "," +
                         0 + "," +
                         shiShouMoney + "," +
                         shiShouType + ",'" +
                         shiShouName + "'," +
                         orderIndex + "," +
                        "1,'" +
                        verifyCount + "','" +
                        "" + "','" +
                        EncryptorManager.EncodeBase64(JsonConvert.SerializeObject(couponData)) + "','" +
                        "" + "','" +
                        UserManager.CurrentUserID + "','" +
                        day + "','" +
                        UserManager.CurrentUserID + "','" +
                        day + "','" +
                        shiShouJieSuanUID +
                         "')";
            finalSqlList.Add(shiShouSql);
            //  优惠存在，插入优惠结算数据
            if (youHuiMoney > 0.00m)
            {
                // The discount row reuses the pre-generated UID, so it matches the paid row's
                // Related value.
                string youHuiSql = "INSERT INTO OrderJieSuan("
                        + "UID, "//1
                        + "StoreID, "//2
                        + "OrderID, "//3
                        + "OrderCode, "//4
                        + "CWKMID, "//5
                        + "CWKMName, "//6
                        + "ShouDaoMoney, "//7
                        + "ZhaoLingMoney, "//8
                        + "ShiShouMoney, "//9
                        + "JieSuanType, "//10
                        + "JieSuanDesc, "//11
                        + "JieSuanOrder, "//12
                        + "IsValid, "//13
                        + "Memo1, "//14
                        + "Memo2, "//15
                        + "Memo3, "//17
                        + "Memo4, "//18
                        + "AddUser, "//20
                        + "AddTime, "//21
                        + "UpdateUser, "//22
                        + "UpdateTime)"//23
                        + " VALUES ("
                         + "'" + shiShouJieSuanUID + "'," //1  
                         + Convert.ToInt32(Dalvedex.Common.UserManager.CurrentStoreID) + ",'"//2
                         + orderID + "','"//3
                         + orderInfo["OrderCode"].ToString() + "','"//4
                         + coupon.relatedYouHuiBaseCaiWuKeMu.UID + "','"//5
                         + coupon.relatedYouHuiBaseCaiWuKeMu.CWKMName + "',"//6
                         + youHuiMoney + ","//7
                         + 0 + ","//8
                         + youHuiMoney + ","//9
                         + shiShouType + ",'"//10
                         + shiShouName + "',"//11
                         + (orderIndex + 1) + ","//12
                         + "1,'" //13
                         + verifyCount + "','0','','','" //16 18
                         + UserManager.CurrentUserID + "','"  //20
                         + day + "','" //21
                         + UserManager.CurrentUserID + "','"  //22
                         + day
                         + "')";
                finalSqlList.Add(youHuiSql);
            }

            //  核销记录表
            decimal creditMoney = shiShouMoney + youHuiMoney;
            // The total credited is paid plus discount, which equals the offset whenever the
            // offset is at least the paid amount. Single quotes in the coupon codes are doubled
            // for the SQL literal.
            List<string> couponVerifyRecordSQL = GenCouponVerifyRecordSQL(creditMoney, jieSuanUID, (couponData.ValidateCodes ?? "").Replace("'", "''"), verifyCount, orderID, couponData);
            // Settlement rows and redemption records commit in one batch call.
            DataManager.Instance.ExecuteBatch(finalSqlList.Concat(couponVerifyRecordSQL).ToArray());
        }

        /// <summary>
        /// 根据菜品是否有做法，是否有总时间，判断扣减数量
        /// </summary>
        /// <param name="orderDish"></param>
        /// <param name="diYongNum"></param>
        /// <param name="jieSuanUID"></param>
        /// <param name="coupon"></param>
        /// <returns></returns>
        private List<string> GetOffsetSql(OrderZhuoTaiDish orderDish, decimal diYongNum, string jieSuanUID, ConvertedTrirdPlatformCoupon coupon)
        {
            // Returns SQL that binds diYongNum units of one order dish to jieSuanUID; nothing runs
            // here. One GUID is created up front for the redemption record of whichever branch
            // runs.
            string staffID = UserManager.CurrentUserID;
            string day = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            List<string> finalSql = new List<string>();
            string uid = CommonTool.GetGuid();
            //  菜品数小于等于抵用数，扣减所有菜品数量
            if (orderDish.DishNum <= diYongNum)
            {
                // 大于等于抵用数，直接变更为特价菜
                string sql = "UPDATE OrderZhuoTaiDish SET IsTeJia=1,Memo7='" + jieSuanUID + "',DishZheKouMoney=0,DishPaidMoney=DishTotalMoney,UpdateTime='" + day + "',UpdateUser='" + staffID + "'  WHERE  UID = '" + orderDish.UID + "'";
                // Whole-row case: the row becomes special-priced with its discount cleared, paid
                // money set to total, and Memo7 set to jieSuanUID.
                finalSql.Add(sql);
                //  插入核销表
                string dishVerifyRecordSQL = "INSERT INTO CouponVerifyRecord(UID,OrderID,OrderJieSuanID,CouponCode,UseNum,CreditMoney,Source,IsEnable,DishID,DealID) values"
                                            + "(" + "'" + uid + "',"
                                            + "'" + orderDish.OrderID + "','"
                                            + "" + jieSuanUID + "','"
                                            + (coupon.ValidateCodes ?? "").Replace("'", "''") + "',"
                                            + orderDish.DishNum + "," + orderDish.DishTotalMoney + ","
                                            + "1,1," + "'" + orderDish.DishID + "'" + ",'')";
                // A single redemption record credits the row's full quantity and DishTotalMoney.
                finalSql.Add(dishVerifyRecordSQL);
                return finalSql;
            }

            //  根据需要抵扣的数量，生成更新,拆分的特价菜对应sql
            List<OrderZhuoTaiDish> packageSubDishes = Dalvedex.Common.EntityTool.GetEntityList<OrderZhuoTaiDish>("ParentID = '" + orderDish.UID + "'");
            //  菜品的菜品数量为原数量减去扣除数量
            orderDish.DishNum = Convert.ToDecimal(Formatter.GetUnitFormatter(orderDish.DishNum - diYongNum, orderDish.UnitName));
            // The remaining quantity is formatted by its unit. Then the preparation (ZuoFa) money
            // and the total are recomputed, and paid money is reset to the total.
            decimal dishZuoFaMoney = QianTai.CalPriceBaseZuoFa(orderDish, orderDish.ZuoFaIDs);
            orderDish.DishZuoFaMoney = dishZuoFaMoney;
            orderDish.DishTotalMoney = Formatter.GetMoneyFormatter((
                (orderDish.DishPrice * orderDish.DishNum) + orderDish.DishZuoFaMoney + QianTai.GetPeiCaiMoney(orderDish, packageSubDishes)));
            orderDish.DishPaidMoney = orderDish.DishTotalMoney;
            //###  更新该菜品
            string dishSql = "UPDATE OrderZhuoTaiDish Set DishNum=" + orderDish.DishNum + ",DishZuoFaMoney="
                +orderDish.DishZuoFaMoney + ",DishTotalMoney="+orderDish.DishTotalMoney
                +",DishPaidMoney=" + orderDish.DishPaidMoney
                +",UpdateTime='"+day+"',UpdateUser='"+ staffID 
                + "' WHERE UID = '" + orderDish.UID + "'";
            // The original row keeps its UID, Memo7 and discount settings; only quantity and money
            // change.
            finalSql.Add(dishSql);

            // 在处理其它属性
            // 复制当前菜品并减去需要抵扣的数量作为新数量记录到表中
            OrderZhuoTaiDish newOrderDish = JsonConvert.DeserializeObject<OrderZhuoTaiDish>(JsonConvert.SerializeObject(orderDish));
            // The copy is a JSON round trip of the already reduced original, so it starts from the
            // updated values before its own UID, quantity and money are set.
            newOrderDish.UID = CommonTool.GetGuid();
            // OriginPrice records the unit price at the time of the split.
            newOrderDish.OriginPrice = orderDish.DishPrice;
            newOrderDish.DishNum = diYongNum;
            // Return and gift quantities stay on the original row; the copy starts at zero for
            // both.
            newOrderDish.DishTuiCaiNum = 0.00m;
            newOrderDish.DishZengSongNum = 0.00m;
            dishZuoFaMoney = QianTai.CalPriceBaseZuoFa(newOrderDish, newOrderDish.ZuoFaIDs);
            newOrderDish.DishZuoFaMoney = dishZuoFaMoney;
            // The copy's total uses its own quantity, its recomputed ZuoFa money and the side-dish
            // money of the original's children.
            newOrderDish.DishTotalMoney = Formatter.GetMoneyFormatter((
                (newOrderDish.DishPrice * newOrderDish.DishNum) + newOrderDish.DishZuoFaMoney + QianTai.GetPeiCaiMoney(orderDish, packageSubDishes)));
            newOrderDish.DishPaidMoney = newOrderDish.DishTotalMoney;
            
            // The copy is reset to no discount, special-price parameter or activity. Its Memo7,
            // written as jieSuanUID in the insert below, keeps it out of the queries that need an
            // empty Memo7.
            newOrderDish.DishZheKouMoney = 0.00m;
            newOrderDish.ZheKouParam = 100;
            newOrderDish.IsTeJia = true;
            newOrderDish.ShiTeJiaParam = "";
            newOrderDish.ActivityMode = 1;
            newOrderDish.ActivityParam = "";
            newOrderDish.ActivityTimes = 0;
            //### 插入新菜品到表中
            string newOrderDishSql = "INSERT INTO  OrderZhuoTaiDish(UID, StoreID, OrderID, OrderZhuoTaiID, DishID,"
                        + "DishName, DishTypeID, DishTypeName,UnitID, UnitName, DishNum, DishTuiCaiNum, DishZengSongNum, "
                        + "DishNumOK, DishTZS, DishPrice, DishVIPPrice, DishWebPrice, DishTotalMoney, DishZheKouMoney, "
                        + " DishPaidMoney,DishZuoFaMoney, DishCostMoney,DishTiChengMoney, DishStatusDesc, DishStatusID, "
                        + "WaiterID, WaiterName,IsPackage,BatchID,DishDisplayOrder, ShangCaiShiJian, IsHuaCai,HuaCaiNum, "
                        + "IsTemp, ZuoFaIDs, ZuoFaNames, KouWeiIDS,KouWeiNames, Memo1, Memo2, Memo3, Memo4,Memo5,Memo6,"
                        + "Memo7,Memo8,AddUser, AddTime, UpdateUser, UpdateTime,SongDanUserName,SongDanTime,IsTeJia,OriginPrice,"
                        + "ShiTeJiaParam,ActivityMode,ActivityParam,ActivityTimes,ParentID)"
                        + "VALUES ("
                        + "'" + newOrderDish.UID + "'," //1  
                        + newOrderDish.StoreID + ",'"//2
                        + newOrderDish.OrderID + "','"//3
                        + newOrderDish.OrderZhuoTaiID + "','"//4
                        + newOrderDish.DishID + "','"//5
                        + newOrderDish.DishName + "','"//6
                        + newOrderDish.DishTypeID + "','"//7
                        + newOrderDish.DishTypeName + "','"//8
                        + newOrderDish.UnitID + "','"//9
                        + newOrderDish.UnitName + "',"//10
                        + newOrderDish.DishNum + ",0,0,"//13
                        + (newOrderDish.DishNumOK ? 1 : 0) + ",0," //15
                        + newOrderDish.DishPrice + "," +  newOrderDish.DishVIPPrice + "," + newOrderDish.DishWebPrice + "," + newOrderDish.DishTotalMoney+"," + newOrderDish.DishZheKouMoney+ "," //20
                        + newOrderDish.DishPaidMoney + "," + newOrderDish.DishZuoFaMoney +"," + newOrderDish.DishCostMoney + "," + newOrderDish.DishTiChengMoney + ",'',"//25
                        + orderDish.DishStatusID + ",'" //27
                        + newOrderDish.WaiterID + "','" +newOrderDish.WaiterName + "'," //29
                        + (newOrderDish.IsPackage ? 1 : 0) +  ",1,1,'" + newOrderDish.ShangCaiShiJian.ToString("yyyy-MM-ddTHH:mm:ss") +"'," //33
                        + (newOrderDish.IsHuaCai ? 1 : 0) + ",'" + newOrderDish.HuaCaiNum + "'," //36
                        + (newOrderDish.IsTemp ? 1 : 0) + ",'" + newOrderDish.ZuoFaIDs 
                        + "','" + newOrderDish.ZuoFaNames + "','" + newOrderDish.KouWeiIDS + "','" + newOrderDish.KouWeiNames
                        + "','" + newOrderDish.Memo1 + "','" + newOrderDish.Memo2 + "','" + newOrderDish.Memo3 + "','" + newOrderDish.Memo4 + "','" + newOrderDish.Memo5 + "','" + (newOrderDish.Memo6 != null ? newOrderDish.Memo6 : "")
                        + "','"+ jieSuanUID + "','" + newOrderDish.Memo8+"','" + newOrderDish.AddUser+"','" + newOrderDish.AddTime.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + newOrderDish.UpdateUser+"','" + newOrderDish.UpdateTime.ToString("yyyy-MM-ddTHH:mm:ss") 
                        + "','" + newOrderDish.SongDanUserName + "','" + newOrderDish.SongDanTime.ToString("yyyy-MM-ddTHH:mm:ss")+"',1,"+ newOrderDish.OriginPrice+",'"+ newOrderDish.ShiTeJiaParam+"',"+ newOrderDish.ActivityMode+ ",'"+ newOrderDish.ActivityParam+"'," + newOrderDish.ActivityTimes + ",'')";
            // The insert writes IsTeJia as 1, BatchID and DishDisplayOrder as 1, and an empty
            // ParentID, making the copy a top-level row.
            finalSql.Add(newOrderDishSql);
            //  处理子菜
            //### 插入新的子项信息
             for (int i = 0; i < packageSubDishes.Count; i++)
            {
                // Each child row is duplicated unchanged through INSERT ... SELECT, with a new UID
                // and a ParentID pointing at the copy. Both the original and the copy then keep a
                // full set of children with their stored quantities.
                string packageSubDishSql = "INSERT INTO  OrderZhuoTaiDish(UID, StoreID, OrderID, OrderZhuoTaiID, DishID,"
                        + "DishName, DishTypeID, DishTypeName,UnitID, UnitName, DishNum, DishTuiCaiNum, DishZengSongNum, "
                        + "DishNumOK, DishTZS, DishPrice, DishVIPPrice, DishWebPrice, DishTotalMoney, DishZheKouMoney, "
                        + " DishPaidMoney,DishZuoFaMoney, DishCostMoney,DishTiChengMoney, DishStatusDesc, DishStatusID, "
                        + "WaiterID, WaiterName,IsPackage,BatchID,DishDisplayOrder, ShangCaiShiJian, IsHuaCai,HuaCaiNum, "
                        + "IsTemp, ZuoFaIDs, ZuoFaNames, KouWeiIDS,KouWeiNames, Memo1, Memo2, Memo3, Memo4,Memo7,Memo8,"
                        + "AddUser, AddTime, UpdateUser, UpdateTime,SongDanUserName,SongDanTime,IsTeJia,OriginPrice,"
                        + "ShiTeJiaParam,ActivityMode,ActivityParam,ActivityTimes,ParentID)"
                         + " SELECT '" + CommonTool.GetGuid() + "',StoreID, OrderID, OrderZhuoTaiID, DishID,"
                        + "DishName, DishTypeID, DishTypeName,UnitID, UnitName, DishNum, DishTuiCaiNum, DishZengSongNum, "
                        + "DishNumOK, DishTZS, DishPrice, DishVIPPrice, DishWebPrice, DishTotalMoney, DishZheKouMoney, "
                        + " DishPaidMoney,DishZuoFaMoney, DishCostMoney,DishTiChengMoney, DishStatusDesc, DishStatusID, "
                        + "WaiterID, WaiterName,IsPackage,BatchID,DishDisplayOrder, ShangCaiShiJian, IsHuaCai,HuaCaiNum, "
                        + "IsTemp, ZuoFaIDs, ZuoFaNames, KouWeiIDS,KouWeiNames, Memo1, Memo2, Memo3, Memo4,Memo7,Memo8,"
                        + "AddUser, AddTime, UpdateUser, UpdateTime,SongDanUserName,SongDanTime,IsTeJia,OriginPrice,"
                        + "ShiTeJiaParam,ActivityMode,ActivityParam,ActivityTimes,"
                        + "'" + newOrderDish.UID + "'"
                        + " FROM OrderZhuoTaiDish WHERE UID = '" + packageSubDishes[i].UID + "'";
                finalSql.Add(packageSubDishSql);
            }
            //插入核销记录表
            string couponVerifyRecordSQL = "INSERT INTO CouponVerifyRecord(UID,OrderID,OrderJieSuanID,CouponCode,UseNum,CreditMoney,Source,IsEnable,DishID,DealID) values"
                                  + "(" + "'" + uid + "',"
                                  + "'" + newOrderDish.OrderID + "','"
                                  + "" + jieSuanUID + "','"
                                  + (coupon.ValidateCodes ?? "").Replace("'", "''") + "',"
                                  + newOrderDish.DishNum + "," + newOrderDish.DishTotalMoney + ","
                                  + "1,1," + "'" + newOrderDish.DishID + "'" + ",'')";
            // The redemption record for the split credits only the copy's quantity and total
            // money.
            finalSql.Add(couponVerifyRecordSQL);
            // 套餐处理
            try
            {
                // For packages, top-level package detail rows are copied to the new dish UID, and
                // their children are copied under the new detail UID. Errors in this part are only
                // logged, and the SQL gathered so far is still returned.
                if (orderDish.IsPackage)
                {
                    List<OrderPackageDishDetail> packageDishDetailList = Dalvedex.Common.EntityTool.GetEntityList<OrderPackageDishDetail>("OrderZhuoTaiDishID = '" + orderDish.UID+ "'");
                    for (int i = 0; i < packageDishDetailList.Count; i++)
                    {
                        OrderPackageDishDetail packageDish = packageDishDetailList[i];
                        if (packageDish.ParentID==null || packageDish.ParentID.Trim().Equals(""))
                        {
                            string ziUid = CommonTool.GetGuid();

                            string ziSql = "INSERT INTO  OrderPackageDishDetail(UID, OrderID, StoreID, OrderZhuoTaiDishID, PackageID,OrderZhuoTaiID, DishID, DishName, DishTypeID, DishTypeName, UnitID, "
                           + "UnitName, DishNum, IsSelect, DishTuiCaiNum, DishZengSongNum, DishNumOK, DishTZS, DishPrice, DishVIPPrice, DishWebPrice, "
                           + "DishTotalMoney, DishZheKouMoney, DishPaidMoney, DishCostMoney,DishTiChengMoney, DishStatusDesc, DishStatusID, WaiterID, WaiterName, "
                           + "DishDisplayOrder, ShangCaiShiJian, IfHuaCai,HuaCaiNum, IsTemp, ZuoFaIDs, ZuoFaNames, KouWeiIDS,KouWeiNames, Memo1, Memo2,Memo3, "
                           + "Memo4,Memo5, AddUser, AddTime, UpdateUser, UpdateTime,SongDanUserName,SongDanTime)" +
                           " SELECT '" + ziUid + "',OrderID, StoreID, '" + newOrderDish.UID + "', PackageID,OrderZhuoTaiID, DishID, DishName, DishTypeID, DishTypeName, UnitID, " +
                           "UnitName, DishNum, IsSelect, DishTuiCaiNum, DishZengSongNum, DishNumOK, DishTZS, DishPrice, DishVIPPrice, DishWebPrice, " +
                           "DishTotalMoney, DishZheKouMoney, DishPaidMoney, DishCostMoney,DishTiChengMoney, DishStatusDesc, DishStatusID, WaiterID, WaiterName, " +
                           "DishDisplayOrder, ShangCaiShiJian, IfHuaCai,HuaCaiNum, IsTemp, ZuoFaIDs, ZuoFaNames, KouWeiIDS,KouWeiNames, Memo1, Memo2,Memo3, " +
                           "Memo4,Memo5, AddUser, AddTime, UpdateUser, UpdateTime,SongDanUserName,SongDanTime FROM OrderPackageDishDetail WHERE UID = '" + packageDish.UID + "'";
                            finalSql.Add(ziSql);
                            // Searches the same detail list for children of the current top-level
                            // detail.
                            for (int h = 0; h < packageDishDetailList.Count; h++)
                            {
                                OrderPackageDishDetail packageSubDish = packageDishDetailList[h];
                                if (packageSubDish.ParentID != null && packageSubDish.ParentID.Trim().Equals(packageDish.UID) && (!packageSubDish.Memo3.Equals(1)))
                                {
                                    ziSql = "INSERT INTO  OrderPackageDishDetail(UID, OrderID, StoreID, OrderZhuoTaiDishID, PackageID,OrderZhuoTaiID, DishID, DishName, DishTypeID, DishTypeName, UnitID, "
                                    + "UnitName, DishNum, IsSelect, DishTuiCaiNum, DishZengSongNum, DishNumOK, DishTZS, DishPrice, DishVIPPrice, DishWebPrice, "
                                    + "DishTotalMoney, DishZheKouMoney, DishPaidMoney, DishCostMoney,DishTiChengMoney, DishStatusDesc, DishStatusID, WaiterID, WaiterName, "
                                    + "DishDisplayOrder, ShangCaiShiJian, IfHuaCai,HuaCaiNum, IsTemp, ZuoFaIDs, ZuoFaNames, KouWeiIDS,KouWeiNames, Memo1, Memo2,Memo3, "
                                    + "Memo4,Memo5, AddUser, AddTime, UpdateUser, UpdateTime,SongDanUserName,SongDanTime,ParentID)" +
                                    " SELECT '" + CommonTool.GetGuid() + "',OrderID, StoreID, '" + newOrderDish.UID + "', PackageID,OrderZhuoTaiID, DishID, DishName, DishTypeID, DishTypeName, UnitID, " +
                                    "UnitName, DishNum, IsSelect, DishTuiCaiNum, DishZengSongNum, DishNumOK, DishTZS, DishPrice, DishVIPPrice, DishWebPrice, " +
                                    "DishTotalMoney, DishZheKouMoney, DishPaidMoney, DishCostMoney,DishTiChengMoney, DishStatusDesc, DishStatusID, WaiterID, WaiterName, " +
                                    "DishDisplayOrder, ShangCaiShiJian, IfHuaCai,HuaCaiNum, IsTemp, ZuoFaIDs, ZuoFaNames, KouWeiIDS,KouWeiNames, Memo1, Memo2,Memo3, " +
                                    "Memo4,Memo5, AddUser, AddTime, UpdateUser, UpdateTime,SongDanUserName,SongDanTime,'" + ziUid +
                                    "' FROM OrderPackageDishDetail WHERE UID = '" + packageSubDish.UID + "'";
                                    finalSql.Add(ziSql);
                                    
                                }
                            }
                        }
                    }
                }


            }
            catch(Exception e)
            {
                // A failure here drops the remaining package statements but keeps the dish split
                // and its redemption record.
                Log.WriteLog("ThirdPlatformCoupon GetOffsetSq():" + "\r\nl" + e.ToString());
            }
            return finalSql;
        }

        /// <summary>
        /// 生成核销记录SQL，根据团购券结算已产生的结算情况，代金券中的已核销数量
        /// </summary>
        /// <param name="totalCreditMoney"></param>
        /// <param name="jieSuanUID"></param>
        /// <param name="couponCode"></param>
        /// <param name="verifyCount"></param>
        /// <param name="orderid"></param>
        /// <returns></returns>
        private List<string> GenCouponVerifyRecordSQL(decimal totalCreditMoney, string jieSuanUID, string couponCode, int verifyCount, string orderid, ConvertedTrirdPlatformCoupon coupon)
        {
            // Spreads totalCreditMoney over the mapped dishes as CouponVerifyRecord inserts, and
            // tags the order rows it covers with jieSuanUID in Memo7. Dishes are visited in
            // ascending order of their summed money.
            string finalDishCondition = GetFinalDishCondition(coupon);

            List<string> finalList = new List<string>();
            //优惠券已使用数量
            string sql = "";
            // Per-dish money is the summed paid money when mixing is allowed. Otherwise it is the
            // full money of rows with no special-price parameter and discount 100. The join to
            // BaseDish keeps only dishes still present there.
            if (object.Equals(Settings.GetSystemConfig("ifAllowUseBothCouponAndDiscount", "1"), "1"))
            {
                sql = "SELECT "
                    + "OrderZhuoTaiDish.DishID,IFNULL(sum(OrderZhuoTaiDish.DishPaidMoney),0) AS c "
                    + "FROM OrderZhuoTaiDish "
                    + "INNER JOIN BaseDish on BaseDish.UID = OrderZhuoTaiDish.DishID "
                    + "WHERE OrderZhuoTaiDish.OrderID = '" + orderid + "' "
                    + "AND BaseDish.UID IN (" + finalDishCondition + ") "
                    + "AND OrderZhuoTaiDish.DishNum > 0 "
                    + "AND IFNULL(ParentID,'') = '' GROUP BY OrderZhuoTaiDish.DishID order by c";
            }
            else
            {
                sql = "SELECT "
                    + "OrderZhuoTaiDish.DishID,IFNULL(sum(OrderZhuoTaiDish.DishTotalMoney),0) AS c "
                    + "FROM OrderZhuoTaiDish "
                    + "INNER JOIN BaseDish on BaseDish.UID = OrderZhuoTaiDish.DishID "
                    + "WHERE OrderZhuoTaiDish.OrderID = '" + orderid + "' "
                    + "AND BaseDish.UID IN (" + finalDishCondition + ") "
                    + "AND OrderZhuoTaiDish.DishNum > 0 "
                    + "AND IFNULL(ParentID,'') = '' "
                    + "and IFNULL(ShiTeJiaParam,'') = '' "
                    + "and ZheKouParam=100 GROUP BY OrderZhuoTaiDish.DishID order by c";
            }        
            DataTable selfRelatedDishTable = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
            //代金券已使用数量
            string finalSql = "select  DishID ,IFNULL(sum(CreditMoney),0) as CreditMoney from CouponVerifyRecord where OrderID='" + orderid + "' and IsEnable=1 group by DishID";
            // Credit already recorded per dish, across all enabled records of the order.
            DataTable dishCheckedVoucherMoneyTable = DataManager.Instance.ExecuteQueryReturnTable(finalSql, null);

            // Top-level rows of the mapped dishes with no special-price parameter and discount
            // 100, cheapest paid money first. They are used below to set Memo7.
            string packageDishSql = "select * from OrderZhuoTaiDish where OrderID='" + orderid + "' and DishNum > 0  AND IFNULL(ParentID,'') = '' and IFNULL(ShiTeJiaParam,'') = '' and ZheKouParam=100 AND DishID IN (" + finalDishCondition + ") order by DishPaidMoney";
            DataTable orderPackageDishTable = DataManager.Instance.ExecuteQueryReturnTable(packageDishSql, null);
            for (int i = 0; i < selfRelatedDishTable.Rows.Count; i++)
            {
                // Stops once all the money has been credited.
                if (totalCreditMoney <= 0)
                {
                    break;
                }
                decimal dishTotalMoney = Convert.ToDecimal(selfRelatedDishTable.Rows[i]["c"]);
                string dishID = selfRelatedDishTable.Rows[i]["DishID"].ToString();
                // The open money per dish is its sum minus what is already credited; e.g. 60 with
                // 20 credited leaves 40.
                decimal dishCanCreditMoney = dishTotalMoney;
                for (int j = 0; j < dishCheckedVoucherMoneyTable.Rows.Count; j++)
                {
                    if (selfRelatedDishTable.Rows[i]["DishID"].ToString().Equals(dishCheckedVoucherMoneyTable.Rows[j]["DishID"].ToString()))
                    {
                        decimal checkedVoucherMoney = Convert.ToDecimal(dishCheckedVoucherMoneyTable.Rows[j]["CreditMoney"]);
                        dishCanCreditMoney = dishTotalMoney - checkedVoucherMoney;
                        break;
                    }
                }
                // Dishes with nothing open get no record and no Memo7 change.
                if (dishCanCreditMoney <= 0)
                {
                    continue;
                }
                string uid = CommonTool.GetGuid();
                // Each dish gets one record for the smaller of its open money and the money left
                // to credit. For example, 50 to credit over dish A (30 open) and dish B (40 open)
                // gives records of 30 and 20.
                if (totalCreditMoney >= dishCanCreditMoney)
                {
                    string sqlA = "INSERT INTO CouponVerifyRecord(UID,OrderID,OrderJieSuanID,CouponCode,UseNum,CreditMoney,Source,IsEnable,DishID,DealID) values" 
                                + "(" + "'" + uid + "'," 
                                +"'" + orderid+"','"
                                + "" +jieSuanUID + "','"
                                + couponCode + "','"
                                + verifyCount.ToString() + "',"
                                + dishCanCreditMoney + "," 
                                + "1,1," + "'" + dishID + "'" + ",'')";
                    finalList.Add(sqlA);
                    totalCreditMoney -= dishCanCreditMoney;
                }
                else
                {
                    string sqlB = "INSERT INTO CouponVerifyRecord(UID,OrderID,OrderJieSuanID,CouponCode,UseNum,CreditMoney,Source,IsEnable,DishID,DealID) values"
                                + "(" + "'" + uid + "'," 
                                + "'" + orderid + "','"
                                + "" + jieSuanUID + "','" 
                                + couponCode + "','" 
                                + verifyCount.ToString() + "'," 
                                + totalCreditMoney + "," 
                                + "1,1," + "'" + dishID + "'" + ",'')";
                    finalList.Add(sqlB);
                    // From here on dishCanCreditMoney is the amount just credited to this dish,
                    // and it is used up across the dish's rows below.
                    dishCanCreditMoney = totalCreditMoney;
                    totalCreditMoney = 0.00m;
                }
                // Walks this dish's rows until the credited amount is used up.
                for (int k = 0; k < orderPackageDishTable.Rows.Count; k++)
                {
                    if (dishCanCreditMoney <= 0)
                    {
                        break;
                    }
                    DataRow row = orderPackageDishTable.Rows[k];
                    if (row["DishID"].ToString().Equals(dishID))
                    {
                        string dishMemo7 = row["Memo7"].ToString();
                        // Existing Memo7 UIDs are quoted into an IN list, used to find what those
                        // settlements already credited to this dish.
                        string[] memo7Array = string.IsNullOrEmpty(dishMemo7) ? new string[] { } : dishMemo7.Split(',');
                        string jieSuanUids = "";
                        for (int j = 0; j < memo7Array.Length; j++)
                        {
                            if (string.IsNullOrEmpty(jieSuanUids))
                            {
                                jieSuanUids = "'" + memo7Array[j] + "'";
                            }
                            else
                            {
                                jieSuanUids = jieSuanUids + ",'" + memo7Array[j] + "'";
                            }
                        }
                        string staffID = UserManager.CurrentUserID;
                        string day = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                        // An untagged row gets jieSuanUID and has its discount cleared, and then
                        // its money is subtracted. When the remaining credit is not more than the
                        // row's money, the walk stops after tagging it. For example, 45 credited
                        // over rows of 20 and 30: the first row leaves 25, and the second is
                        // tagged and ends the walk.
                        if (string.IsNullOrEmpty(jieSuanUids))
                        {
                            string sqlC = "UPDATE OrderZhuoTaiDish SET Memo7='" + jieSuanUID + "',DishZheKouMoney=0,DishPaidMoney=DishTotalMoney,UpdateTime='" + day + "',UpdateUser='" + staffID + "'  WHERE  UID = '" + row["UID"].ToString() + "'";
                            finalList.Add(sqlC);
                            
                            // 顶级菜品，有套餐子项但 子项也已生成核销记录，父项金额不加上子项相关金额
                            if (object.Equals(Settings.GetSystemConfig("ifAllowUseBothCouponAndDiscount", "1"), "1"))
                            {
                                if (dishCanCreditMoney > Convert.ToDecimal(row["DishPaidMoney"]))
                                {
                                    dishCanCreditMoney -= Convert.ToDecimal(row["DishPaidMoney"]);
                                }
                                else
                                {
                                    break;
                                }
                            }
                            else
                            {
                                if (dishCanCreditMoney > Convert.ToDecimal(row["DishTotalMoney"]))
                                {
                                    dishCanCreditMoney -= Convert.ToDecimal(row["DishTotalMoney"]);
                                }
                                else
                                {
                                    break;
                                }
                            }

                            
                        }
                        else
                        {
                            // A row that is already tagged is appended to only when its money
                            // exceeds what its existing settlements credited to this dish. The
                            // difference is then consumed, and rows already covered are left
                            // alone.
                            string checkedVoucherSql = "select IFNULL(sum(CreditMoney),0) as CreditMoney from CouponVerifyRecord where OrderID='" + orderid+"' and IsEnable=1 and OrderJieSuanID in (" + jieSuanUids+ ") and DishID='"+dishID+"'";
                            decimal checkedVoucherNum = Convert.ToDecimal(DataManager.Instance.ExecuteScalar(checkedVoucherSql).ToString());
                            if (object.Equals(Settings.GetSystemConfig("ifAllowUseBothCouponAndDiscount", "1"), "1"))
                            {
                                if (Convert.ToDecimal(row["DishPaidMoney"]) > checkedVoucherNum)
                                {
                                    // Appends ",uid" to Memo7 with the || operator; SQL Server
                                    // needs + instead.
                                    string sqlD = "UPDATE OrderZhuoTaiDish SET Memo7=Memo7 || '," + jieSuanUID + "',DishZheKouMoney=0,DishPaidMoney=DishTotalMoney,UpdateTime='" + day + "',UpdateUser='" + staffID + "'  WHERE  UID = '" + row["UID"].ToString() + "'";
                                    //SqlServer 语句处理
                                    if (DataManager.UsingSqlServer)
                                    {
                                        sqlD = "UPDATE OrderZhuoTaiDish SET Memo7=Memo7 + '," + jieSuanUID + "',DishZheKouMoney=0,DishPaidMoney=DishTotalMoney,UpdateTime='" + day + "',UpdateUser='" + staffID + "'  WHERE  UID = '" + row["UID"].ToString() + "'";

                                    }

                                    // Only the part of the row not yet credited counts against
                                    // this coupon's credit.
                                    dishCanCreditMoney -= (Convert.ToDecimal(row["DishPaidMoney"]) - checkedVoucherNum);
                                    finalList.Add(sqlD);
                                }
                            }
                            else
                            {

                                if (Convert.ToDecimal(row["DishTotalMoney"]) > checkedVoucherNum)
                                {
                                    string sqlD = "UPDATE OrderZhuoTaiDish SET Memo7=Memo7 || '," + jieSuanUID + "',DishZheKouMoney=0,DishPaidMoney=DishTotalMoney,UpdateTime='" + day + "',UpdateUser='" + staffID + "'  WHERE  UID = '" + row["UID"].ToString() + "'";
                                    //SqlServer 语句处理
                                    if (DataManager.UsingSqlServer)
                                    {
                                        sqlD = "UPDATE OrderZhuoTaiDish SET Memo7=Memo7 + '," + jieSuanUID + "',DishZheKouMoney=0,DishPaidMoney=DishTotalMoney,UpdateTime='" + day + "',UpdateUser='" + staffID + "'  WHERE  UID = '" + row["UID"].ToString() + "'";

                                    }
                                    dishCanCreditMoney -= (Convert.ToDecimal(row["DishTotalMoney"]) - checkedVoucherNum);
                                    finalList.Add(sqlD);
                                }
                            }
                        }
                    }
                }
            }
            // Redemption inserts and Memo7 updates come back in one list, which the caller runs in
            // the same batch as the settlement rows.
            return finalList;
        }
        #endregion
    }
}
