/*
 * Serves the store side of mini-program orders saved in ThirdWebOrderRecords. GetOrderDetail
 * reshapes a record's stored Content JSON for display. Accept, make-finished, refuse, finish and
 * refund each send the step to the remote platform first, through ThirdOrderFactory or XiJieUtil.
 * Each writes the matching local status column only when that call succeeds, and finish-type steps
 * may also queue a HeSiLing notice in the background. Refund additionally reverses the linked
 * local bill in one database transaction through SetOrderRefund. SQL text is built by
 * concatenating IDs passed through EscapeSql.
 */
using Com.Dalvedex.Business.API.XiJie;
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Print;
using System;
using System.Collections.Generic;
using System.Data;
using Com.Dalvedex.API;
using Com.Dalvedex.Business.API.HeSiLing;

namespace Com.Dalvedex.Handlers
{
    public class XiJieHandler
    {
        /// <summary>
        /// Doubles each single quote so the value stays inside a quoted SQL literal, e.g. ab'c
        /// becomes ab''c; null becomes an empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// 查看订单详情
        /// </summary>
        /// <param name="thirdWebOrderUID">小程序订单记录ID</param>
        public string GetOrderDetail(string thirdWebOrderUID)
        {
            string orderDetailString = "";
            // Content holds the order JSON with optional OrderDetail, DishDetails and
            // TakeOutDetails sections; a blank value makes the method return an empty string.
            string content = DataManager.Instance.ExecuteScalar("select Content from  ThirdWebOrderRecords where UID='" + EscapeSql(thirdWebOrderUID) + "'").ToString();
            if (!string.IsNullOrWhiteSpace(content))
            {
                Dictionary<string, object> keyValue = JsonTool.ToDictionary(content);
                // Sections missing from Content stay null (order, take-out) or empty (payments,
                // dishes) in the output.
                OrderDetail orderDetail = null;
                List<PayDetail> payDetails = new List<PayDetail>();
                List<DishDetail<PackageDishDetail>> dishDetails = new List<DishDetail<PackageDishDetail>>();
                TakeOutDetail takeOutDetail = null;
                if (keyValue.ContainsKey("OrderDetail"))
                {
                    // orderDetailString briefly holds only the OrderDetail section; it is
                    // overwritten with the combined JSON at the end.
                    orderDetailString = keyValue["OrderDetail"].ToString();
                    orderDetail = JsonTool.Deserialize<OrderDetail>(orderDetailString);
                    if (orderDetail != null)
                    {
                        decimal couponPayMoney = 0M;//优惠券支付金额
                        decimal actualPayMoney = 0M;//非优惠券支付金额
                        // PayList is itself a JSON string nested inside the order section, so it
                        // is parsed separately.
                        payDetails = JsonTool.Deserialize<List<PayDetail>>(orderDetail.PayList);
                        foreach (PayDetail paydetail in payDetails)
                        {
                            // The display name is the enum member name; a code not defined in
                            // E_PAY_MANNER shows up as its number.
                            paydetail.jieSuanName = ((E_PAY_MANNER)paydetail.jieSuanCode).ToString();
                            // Three coupon-style payment codes count as discount, and every other
                            // payment counts as money actually received. Example: a coupon payment
                            // of 10 and another payment of 25.5 give OrderYouHuiMoney 10 and
                            // OrderShiJiMoney 25.5.
                            if (paydetail.jieSuanCode == (int)E_PAY_MANNER.优惠券 || paydetail.jieSuanCode == (int)E_PAY_MANNER.听呗优惠券 || paydetail.jieSuanCode == (int)E_PAY_MANNER.券核销)
                            {
                                couponPayMoney = Formatter.GetMoneyFormatter(couponPayMoney + paydetail.payMoney);
                            }
                            else
                            {
                                actualPayMoney = Formatter.GetMoneyFormatter(actualPayMoney + paydetail.payMoney);
                            }
                        }
                        // The raw payment and coupon strings are cleared because the payments are
                        // returned as the parsed PayDetails list instead; the totals from the loop
                        // replace whatever the stored JSON held.
                        orderDetail.PayList = "";
                        orderDetail.CouponDetail = "";
                        orderDetail.OrderShiJiMoney = actualPayMoney;
                        orderDetail.OrderYouHuiMoney = couponPayMoney;
                    }
                }
                if (keyValue.ContainsKey("DishDetails"))
                {
                    dishDetails = JsonTool.Deserialize<List<DishDetail<PackageDishDetail>>>(keyValue["DishDetails"].ToString());
                    // Each dish is adjusted in place before the list is serialized.
                    foreach (DishDetail<PackageDishDetail> dish in dishDetails)
                    {
                        // The local base-dish name replaces the stored one when the code is known;
                        // otherwise the stored name is kept.
                        BaseDish? baseDish = BaseDataHandler.Instance.GetBaseDishBaseCode(dish.DishCode);
                        if (baseDish != null)
                        {
                            dish.DishName = baseDish.DishName;
                        }
                        if (!string.IsNullOrWhiteSpace(dish.ZuoFaName))
                        {
                            // The cooking method is appended after a space, e.g. name Fish and
                            // method Spicy give "Fish Spicy".
                            dish.DishName = dish.DishName + " " + dish.ZuoFaName.Trim();
                        }
                        // Package children get the same name treatment as top-level dishes.
                        if (dish.IsPackage == true && dish.packageDetail != null)
                        {
                            //套餐子项
                            foreach (PackageDishDetail packageDish in dish.packageDetail)
                            {
                                BaseDish? subBaseDish = BaseDataHandler.Instance.GetBaseDishBaseCode(packageDish.dishCode);
                                if (subBaseDish != null)
                                {
                                    packageDish.dishName = subBaseDish.DishName;
                                }
                                if (!string.IsNullOrWhiteSpace(packageDish.zuoFaName))
                                {
                                    packageDish.dishName = packageDish.dishName + " " + packageDish.zuoFaName.Trim();
                                }
                            }
                        }
                        else
                        {
                            // Non-package dishes, and packages without a child list, are returned
                            // with packageDetail null.
                            dish.packageDetail = null;
                        }
                    }
                }
                // Take-out details are passed through unchanged.
                if (keyValue.ContainsKey("TakeOutDetails"))
                {
                    takeOutDetail = JsonTool.Deserialize<TakeOutDetail>(keyValue["TakeOutDetails"].ToString());
                }

                //组装在一起 返回
                orderDetailString = JsonTool.Serialize(new
                {
                    OrderDetail = orderDetail,
                    PayDetails = payDetails,
                    DishDetails = dishDetails,
                    TakeOutDetails = takeOutDetail
                });
            }
            // The result is a JSON object with OrderDetail, PayDetails, DishDetails and
            // TakeOutDetails keys, or empty text when Content was blank.
            return orderDetailString;
        }

        /// <summary>
        /// （店家已接）
        /// 接受订单
        /// </summary>
        /// <param name="thirdWebOrderID">小程序订单记录ID</param>
        public HandleResult ReceiveOrder(string thirdWebOrderID)
        {
            HandleResult result = new HandleResult();

            //根据记录ID查找信息
            ThirdWebOrderRecords? webOrder = EntityTool.GetEntity<ThirdWebOrderRecords>("UID = '" + EscapeSql(thirdWebOrderID) + "'", "");
            // A missing record fails before any remote call is made.
            if (object.Equals(null, webOrder))
            {
                result.SetFail("未找到订单");
                return result;
            }
            Dictionary<string, object>? keyValue = JsonTool.ToDictionary(webOrder.Content);
            // Confirmation goes through the factory instance for this developer, using the review
            // manner; a blank return string is treated as failure.
            if (string.IsNullOrWhiteSpace(ThirdOrderFactory.GetInstance(E_THIRD_DEVELOPER.喜姐).ConfirmWebOrder(E_GET_ORDER_MANNER.审核, keyValue)))
            {
                result.SetFail("接单操作失败");
            }
            else
            {
                result.CompleteSuccess = true;
                // AcceptStatus 1 is written only after the platform confirmed; on failure the
                // record is left untouched.
                DataManager.Instance.ExecuteNonQuery("UPDATE ThirdWebOrderRecords SET AcceptStatus = 1 WHERE UID = '" + EscapeSql(thirdWebOrderID) + "'");
            }
            return result;
        }

        /// <summary>
        /// 订单产品制作完成
        /// </summary>
        /// <param name="thirdWebOrderID">小程序订单记录ID</param>
        public HandleResult MakeFinish(string thirdWebOrderID)
        {
            HandleResult result = new HandleResult();
            //根据记录ID查找信息
            ThirdWebOrderRecords? webOrder = EntityTool.GetEntity<ThirdWebOrderRecords>("UID = '" + EscapeSql(thirdWebOrderID) + "'", "");
            if (object.Equals(null, webOrder))
            {
                result.SetFail("未找到订单");
                return result;
            }
            // The remote call's HandleResult replaces the local one, so its message reaches the
            // caller.
            result = (new XiJieUtil()).Request(E_OPERATION.制作完成, webOrder);
            if (result.CompleteSuccess == true)
            {
                // KitchenStatus 1 marks the order as made.
                DataManager.Instance.ExecuteNonQuery("UPDATE ThirdWebOrderRecords SET KitchenStatus = 1 WHERE UID = '" + EscapeSql(thirdWebOrderID) + "'");

                // The pickup notice is sent only when the local IsUseHeSiLing setting is "1"; it
                // runs on a separate task that is not awaited, so its outcome does not affect the
                // returned result.
                if (Settings.GetLocalSetting<string>("IsUseHeSiLing", "0").Equals("1"))
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        // 调用贺司令工厂模式的公开函数
                        return HeSiLing.Instance.SendNotice(webOrder.OrderCode, webOrder.TaiKa, E_CHANNEL.小程序, E_PRODUCT_STATUS.制作完成请取餐);
                    });
                }
            }
            else
            {
                // The failure is marked again with the remote message and logged.
                result.SetFail(result.Message);
                Log.WriteLog("XiJieHandler MakeFinish() 发起小程序订单制作完成失败，原因:\r\n" + result.Message);
            }
            return result;
        }

        /// <summary>
        /// 拒单
        /// </summary>
        /// <param name="thirdWebOrderID">小程序订单记录ID</param>
        public HandleResult RefuseOrder(string thirdWebOrderID)
        {

            // Refusal sends the record ID string itself rather than a loaded record, and uses the
            // same E_OPERATION member as Refund; no local lookup happens first.
            HandleResult result = (new XiJieUtil()).Request(E_OPERATION.退单, thirdWebOrderID);
            if (result.CompleteSuccess == true)
            {
                // AcceptStatus 2 marks the order as refused.
                DataManager.Instance.ExecuteNonQuery("UPDATE ThirdWebOrderRecords SET AcceptStatus = 2 WHERE UID = '" + EscapeSql(thirdWebOrderID) + "'");
            }
            else
            {
                result.SetFail(result.Message);
                Log.WriteLog("XiJieHandler RefuseOrder() 发起小程序拒单失败，原因:\r\n" + result.Message);
            }
            return result;
        }
        #region 订单状态流转
        /// <summary>
        /// （正常完成）
        /// 顾客已到本店取走产品，订单状态变为“已完成”；
        /// 调用此接口告知我们，我们会回传已完成通知。
        /// </summary>
        /// <param name="thirdWebOrderID">小程序订单记录ID</param>
        public HandleResult FinishOrder(string thirdWebOrderID)
        {
            HandleResult result = new HandleResult();

            //根据记录ID查找信息
            ThirdWebOrderRecords? webOrder = EntityTool.GetEntity<ThirdWebOrderRecords>("UID = '" + EscapeSql(thirdWebOrderID) + "'", "");
            if (object.Equals(null, webOrder))
            {
                result.SetFail("未找到订单");
                return result;
            }
            // Same flow as MakeFinish, but it writes OrderStatus instead of KitchenStatus and
            // sends a different notice status.
            result = (new XiJieUtil()).Request(E_OPERATION.订单完成, webOrder);
            if (result.CompleteSuccess == true)
            {
                // OrderStatus is stored as the integer value of the enum member.
                DataManager.Instance.ExecuteNonQuery("UPDATE ThirdWebOrderRecords SET OrderStatus = " + ((int)E_SYSTEM_WEB_ORDER_STATUS.订单已完成).ToString() + " WHERE UID = '" + EscapeSql(thirdWebOrderID) + "'");

                if (Settings.GetLocalSetting<string>("IsUseHeSiLing", "0").Equals("1"))
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        // 调用贺司令工厂模式的公开函数
                        return HeSiLing.Instance.SendNotice(webOrder.OrderCode, webOrder.TaiKa, E_CHANNEL.小程序, E_PRODUCT_STATUS.已完成);
                    });
                }
            }
            else
            {
                result.SetFail(result.Message);
                Log.WriteLog("XiJieHandler FinishOrder() 发起完成小程序订单失败，原因:\r\n" + result.Message);
            }
            return result;
        }
        /// <summary>
        /// 退单
        /// </summary>
        /// <param name="thirdWebOrderID">小程序订单记录ID</param>
        public HandleResult Refund(string thirdWebOrderID)
        {
            HandleResult result = new HandleResult();

            ThirdWebOrderRecords? webOrder = EntityTool.GetEntity<ThirdWebOrderRecords>("UID = '" + EscapeSql(thirdWebOrderID) + "'", "");
            if (object.Equals(null, webOrder))
            {
                result.SetFail("未找到订单");
                return result;
            }
            // Refund needs the local order linked to the record, because SetOrderRefund reverses
            // that bill.
            if (string.IsNullOrWhiteSpace(webOrder.OrderID))
            {
                result.SetFail("接单记录数据异常");
                return result;
            }
            // The remote refund is requested before any local change; if the local reversal then
            // fails, the result is a failure carrying the local error, and the record's
            // OrderStatus is not updated.
            result = (new XiJieUtil()).Request(E_OPERATION.退单, webOrder);
            if (result.CompleteSuccess == true)
            {
                if (!SetOrderRefund(webOrder.OrderID, true, out string errMsg))
                {
                    result.SetFail(errMsg);
                    Log.WriteLog("XiJieHandler Refund() 发起退单失败，原因:\r\n" + errMsg);
                    return result;
                }
                // The status is written only after both the remote refund and the local reversal
                // have succeeded.
                DataManager.Instance.ExecuteNonQuery("UPDATE ThirdWebOrderRecords SET OrderStatus = " + ((int)E_SYSTEM_WEB_ORDER_STATUS.顾客已退单).ToString() + " WHERE UID = '" + EscapeSql(thirdWebOrderID) + "'");

                if (Settings.GetLocalSetting<string>("IsUseHeSiLing", "0").Equals("1"))
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        // 调用贺司令工厂模式的公开函数
                        return HeSiLing.Instance.SendNotice(webOrder.OrderCode, webOrder.TaiKa, E_CHANNEL.小程序, E_PRODUCT_STATUS.取消订单);
                    });
                }
            }
            else
            {
                result.SetFail(result.Message);
                Log.WriteLog("XiJieHandler Refund() 发起退单失败，原因:\r\n" + result.Message);
            }
            return result;
        }
        /// <summary>
        /// Reverses a settled local order inside one transaction: undo settlement, mark it
        /// refunded, return all dishes, update order fields, then check and finish settlement
        /// again. Any step returning false stops with errorMsg set, and the finally block rolls
        /// back; only a full run commits and returns true.
        /// </summary>
        protected bool SetOrderRefund(string orderID, bool isPrint, out string errorMsg)
        {
            errorMsg = "";
            bool isSuccessed = false;
            // The bill is read from HisOrderInfo with a NOLOCK hint; its BanCiHaoID is used after
            // commit to refresh the shift cache.
            Dictionary<string, object>? orderInfo = EntityTool.ToDictionary("SELECT  *  FROM HisOrderInfo with(nolock) WHERE UID = '" + EscapeSql(orderID) + "'");
            if (object.Equals(null, orderInfo))
            {
                errorMsg = "未找到账单";
                return false;
            }
            // The shared lock object from DataManager keeps this transaction from running
            // alongside others that take the same lock.
            lock (DataManager.GetLockedTransObject())
            {
                //获取连接对象
                IDbConnection? con = null;
                //获取事务对象
                IDbTransaction? tran = null;

                try
                {
                    con = DataManager.Instance.GetConnection();
                    // All steps share this command and transaction, so their writes commit or roll
                    // back together.
                    tran = DataManager.Instance.BeginTrans(con);
                    IDbCommand command = con.CreateCommand();
                    command.Transaction = tran;
                    //（前提是已经有结算账单的情况下）
                    //0、进行反结算操作，账单信息回滚到未结算状态
                    if (!QianTai.FanJieSuan(command, orderInfo, "喜姐退单", out errorMsg))
                    {
                        // FanJieSuan and Refund fill errorMsg themselves through their out
                        // parameter.
                        return false;
                    }
                    //1、修改主单状态为退单
                    if (!QianTai.Refund(command, orderID, out errorMsg))
                    {
                        return false;
                    }
                    // The printer is built on the same command, and PrintIt is reached only after
                    // commit.
                    PrintMethod printer = new PrintMethod(command);
                    //2、整单退菜  退款，修改账单
                    if (QianTai.TuiCaiAll(command, orderID, "喜姐退单"))
                    {
                        if (isPrint)
                        {
                            QianTai.PrintTuiCaiTongZhi(printer, command, orderID, "喜姐退单");
                        }
                    }
                    else
                    {
                        // TuiCaiAll returns no message, so a fixed text is used.
                        errorMsg = "退菜失败";
                        return false;
                    }
                    //3、修改主单字段，清空台卡
                    if (QianTai.UpdateOrderInfo(command, orderID) && QianTai.CheckJieSuan(command, orderID))
                    {
                        //4、完成订单并重新结算
                        if (QianTai.FinishOrder(command, orderID, ""))
                        {
                            // Commit happens before any printing, so a later print failure cannot
                            // undo the refund.
                            DataManager.Instance.CommitTrans(tran);
                            isSuccessed = true;
                            // After commit the queued output is printed, then a fresh checkout
                            // bill for the order is generated and printed.
                            printer.PrintIt();
                            PrintMethod printMethod = new PrintMethod();
                            printMethod.GenerateJieZhangDan(orderID, false, true, true, false, false);
                            printMethod.PrintIt();
                            //5、修改班次缓存
                            QianTai.UpdateHasJieBanData(orderInfo["BanCiHaoID"].ToString());
                            //重新通知平台
                            System.Threading.ThreadPool.QueueUserWorkItem((o) =>
                            {
                                // The platform upload runs on the thread pool, so the caller does
                                // not wait for it.
                                Business.Plugin.ThirdPlatformUpload.Instance.UploadData(orderID);
                            });
                        }
                        else
                        {
                            errorMsg = "未能完成结算";
                        }
                    }
                    else
                    {
                        errorMsg = "数据异常";
                    }
                }
                catch (Exception err)
                {
                    // The exception is logged and its message returned; if it comes after commit
                    // (for example while printing), isSuccessed is already true, so there is no
                    // rollback and the method still returns true.
                    Log.WriteLog("XiJieHandler SetOrderRefund() : \r\n" + err.ToString());
                    errorMsg = err.Message;
                }
                finally
                {
                    //最终关闭数据库
                    if (!isSuccessed && !object.Equals(null, tran))
                    {
                        // Rollback runs for every path that did not reach commit, including the
                        // early returns above; the connection is closed in all cases.
                        DataManager.Instance.RollbackTrans(tran);
                    }
                    DataManager.Instance.CloseConnection(con);
                }
            }

            return isSuccessed;
        }
        #endregion

        #region Private Classes
        /// <summary>
        /// “订单详情(OrderDetail)”结构
        /// </summary>
        class OrderDetail
        {
            /// <summary>
            /// 原系统订单号
            /// </summary>
            public string OrderCode { get; set; }
            /// <summary>
            ///台主显示号
            /// </summary>
            public string TaiKa { get; set; }
            /// <summary>
            /// 订单总金额
            /// </summary>
            public decimal OrderTotalMoney { get; set; }
            /// <summary>
            /// 订单实收金额
            /// </summary>
            public decimal OrderShiJiMoney { get; set; }
            /// <summary>
            /// 订单优惠金额
            /// </summary>
            public decimal OrderYouHuiMoney { get; set; }
            /// <summary>
            /// 支付状态
            /// </summary>
            public int PayStatus { get; set; }
            /// <summary>
            /// 支付方式
            /// </summary>
            public string PayList { get; set; }
            /// <summary>
            /// 优惠券使用情况
            /// </summary>
            public string CouponDetail { get; set; }
            /// <summary>
            /// 下单时间
            /// </summary>
            public DateTime OrderTime { get; set; }
            /// <summary>
            /// 用餐人数
            /// </summary>
            public int DinnerNumber { get; set; }
            /// <summary>
            /// 会员姓名
            /// </summary>
            public string MemberName { get; set; }
            /// <summary>
            /// 备注
            /// </summary>
            public string Memo { get; set; }
            /// <summary>
            /// '// 就餐类型（0：堂食 1：自取 2：外卖）',
            /// </summary>
            public int DinnerType { get; set; }
            /// <summary>
            /// 上菜方式
            /// </summary>
            public int ReceiveMethod { get; set; }
            /// <summary>
            /// 订单服务渠道  点的呗——1   堂食——2   外卖——3 
            /// </summary>
            public int OrderChannel { get; set; }
        }
        /// <summary>
        /// “支付信息(PayDetail)”结构
        /// </summary>
        class PayDetail
        {
            /// <summary>
            /// 支付方式
            /// </summary>
            public int jieSuanCode { get; set; }
            /// <summary>
            /// 支付方式名称
            /// </summary>
            public string jieSuanName { get; set; }
            /// <summary>
            /// 实际支付金额
            /// </summary>
            public decimal payMoney { get; set; }
        }

        /// <summary>
        /// “菜品信息(DishDetail)”结构
        /// </summary>
        class DishDetail<T>
        {
            /// <summary>
            /// 菜品标识
            /// </summary>
            public string DishCode { get; set; }
            /// <summary>
            /// 菜品名称
            /// </summary>
            public string DishName { get; set; }
            /// <summary>
            /// 菜品数量
            /// </summary>
            public decimal DishNum { get; set; }
            /// <summary>
            /// 菜品原价
            /// </summary>
            public decimal DishPrice { get; set; }
            /// <summary>
            /// 是否套餐
            /// </summary>
            public bool IsPackage { get; set; }
            /// <summary>
            /// 做法
            /// </summary>
            public string ZuoFaName { get; set; }
            /// <summary>
            /// 做法加价
            /// </summary>
            public decimal ZuoFaJiaJia { get; set; }
            /// <summary>
            /// '实际支付金额',
            /// </summary>
            public decimal DishPaidMoney { get; set; }
            /// <summary>
            /// 套餐明细列表
            /// </summary>
            public List<T> packageDetail { get; set; }

        }
        /// <summary>
        /// One child item of a package dish inside the DishDetails JSON; the lower-case property
        /// names follow that JSON's keys.
        /// </summary>
        class PackageDishDetail
        {
            /// <summary>
            /// Looked up in base data so that dishName can be replaced for display.
            /// </summary>
            public string dishCode { get; set; }
            public string dishName { get; set; }
            public decimal dishNum { get; set; }
            /// <summary>
            /// 菜品原价
            /// </summary>
            public decimal dishPrice { get; set; }
            /// <summary>
            /// 做法
            /// </summary>
            public string zuoFaName { get; set; }
            /// <summary>
            /// 做法加价
            /// </summary>
            public decimal zuoFaJiaJia { get; set; }
            /// <summary>
            /// '实际支付金额',
            /// </summary>
            public decimal dishPaidMoney { get; set; }
        }

        /// <summary>
        /// “外卖详情(TakeOutDetail)”结构
        /// </summary>
        class TakeOutDetail
        {
            /// <summary>
            /// 送餐地址
            /// </summary>
            public string Address { get; set; }
            /// <summary>
            /// 收货人姓名
            /// </summary>
            public string CustomerName { get; set; }
            /// <summary>
            /// 配送费
            /// </summary>
            public decimal DeliverFee { get; set; }
            /// <summary>
            /// 配送方式
            /// </summary>
            public int DeliveryType { get; set; }
            /// <summary>
            /// 餐盒费
            /// </summary>
            public decimal PackageFee { get; set; }
            /// <summary>
            /// 收货人电话
            /// </summary>
            public string RecipientPhone { get; set; }
            /// <summary>
            /// 预计送达时间
            /// </summary>
            public DateTime ArriveTime { get; set; }
        }
        /// <summary>
        /// “订单信息(RefundDetail)”结构
        /// </summary>
        class RefundDetail
        {
            /// <summary>
            /// 原订单号
            /// </summary>
            public string OrderCode { get; set; }
            /// <summary>
            /// 退款总金额
            /// </summary>
            public decimal RefundMoney { get; set; }
            /// <summary>
            /// 备注
            /// </summary>
            public string Memo { get; set; }
        }
        /// <summary>
        /// One dish line of a refund: its code, refunded quantity and refunded money.
        /// </summary>
        public class RefunDishDetail
        {
            /// <summary>
            /// 菜品标识
            /// </summary>
            public string DishCode { get; set; }
            /// <summary>
            /// 退款数量
            /// </summary>
            public decimal DishNum { get; set; }
            /// <summary>
            /// 退款金额
            /// </summary>
            public decimal DishMoney { get; set; }
        }
        /// <summary>
        /// “退款支付方式信息(RefundPayDetail)”结构
        /// </summary>
        class RefundPayDetail
        {
            /// <summary>
            /// 退款支付方式
            /// </summary>
            public int PayManner { get; set; }
            /// <summary>
            /// 退款金额
            /// </summary>
            public decimal RefundMoney { get; set; }
        }
        #endregion
    }
}
