/*
 * Spreads an order's amount to distribute over its dish rows, turning it into reduced
 * FenTanDishPaidMoney and FenTanDishPrice values, and runs the steps that follow finishing an
 * order. HandleOrderFenTan computes the amount from OrderYouMianMoney, OrderMoLingMoney and
 * settlements whose account has IfShiShou = 0. It then splits the dishes into a configured set and
 * the rest and calls FenTanOrderDishes, which builds proportional UPDATE statements; these run in
 * one batch with the order total refresh. HandleAfterFinishOrder posts member points through
 * PostJiFen, either before or inside a thread-pool work item, then runs the coupon activity and
 * HandleAfterFinishOrderInCommonUse. The remaining methods read or set the daily balance record
 * and check, before settlement, that every dish has DishStatusID 1 and that the order exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using System.Data;
using System.Threading;
using System.Collections;
using Newtonsoft.Json;
using Com.Dalvedex.Business.Activity;
using Com.Dalvedex.Business.Plugin;

namespace Com.Dalvedex.Business
{
    public partial class QianTai
    {
        /// <summary>
        /// Splits needFenTanMoney over package dish rows held as dictionaries, in proportion to
        /// each row's DishPaidMoney, and returns UPDATE statements for OrderPackageDishDetail
        /// without running them. In the proportional path the dictionaries themselves also receive
        /// FenTanDishPaidMoney and FenTanDishPrice. The keys UID, DishNum and DishPaidMoney must be
        /// present and parse as decimals.
        /// </summary>
        protected static List<string> FenTanOrderPackageDishes(List<Dictionary<string, object>> orderPackageDishes, decimal needFenTanMoney)
        {
            // Total of DishPaidMoney over every row, zero-quantity rows included; it is the
            // denominator of each row's share below.
            decimal yingFenTanMoney = decimal.Zero;
            for (int i = 0; i < orderPackageDishes.Count; i++)
            {
                Dictionary<string, object> orderPackageDish = orderPackageDishes[i];
                yingFenTanMoney += decimal.Parse(orderPackageDish["DishPaidMoney"].ToString());
            }
            List<string> sqlList = new List<string>();
            // When the amount to spread reaches or exceeds the total, or the total is at most
            // 0.001, every row gets zeros and no proportional split happens; for example, rows
            // totalling 50 with needFenTanMoney 50 are all zeroed.
            if (needFenTanMoney >= yingFenTanMoney || yingFenTanMoney <= 0.001M)//不用分摊，为负单，将所有非实收重置为0
            {
                for (int i = 0; i < orderPackageDishes.Count; i++)
                {
                    Dictionary<string, object> orderPackageDish = orderPackageDishes[i];
                    sqlList.Add("UPDATE OrderPackageDishDetail SET FenTanDishPaidMoney=0,FenTanDishPrice=0 WHERE UID = '" + orderPackageDish["UID"] + "'");
                }
                return sqlList;
            }
            // Rows whose quantity or paid money is effectively zero are zeroed here and left out
            // of the split, so they never receive a share and are never divided by DishNum below.
            List<Dictionary<string, object>> yingFenTanOrderPackageDishes = new List<Dictionary<string, object>>();
            for (int i = 0; i < orderPackageDishes.Count; i++)
            {
                Dictionary<string, object> orderPackageDish = orderPackageDishes[i];
                if (Math.Abs(decimal.Parse(orderPackageDish["DishNum"].ToString())) <= 0.0001M || Math.Abs(decimal.Parse(orderPackageDish["DishPaidMoney"].ToString())) <= 0.001M)//份数或者金额等于0的菜品处理方式为置零，不参与否决分配
                {
                    sqlList.Add("UPDATE OrderPackageDishDetail SET FenTanDishPaidMoney=0,FenTanDishPrice=0 WHERE UID = '" + orderPackageDish["UID"] + "'");
                    continue;
                }
                yingFenTanOrderPackageDishes.Add(orderPackageDish);
            }
            // Running total of shares already given out; the last row takes needFenTanMoney minus
            // this, so the shares add up exactly to needFenTanMoney even after each share is
            // formatted.
            decimal hasFenTan = decimal.Zero;
            for (int i = 0; i < yingFenTanOrderPackageDishes.Count; i++)
            {
                Dictionary<string, object> orderPackageDish = yingFenTanOrderPackageDishes[i];
                if (Math.Abs(decimal.Parse(orderPackageDish["DishNum"].ToString())) <= 0.0001M || Math.Abs(decimal.Parse(orderPackageDish["DishPaidMoney"].ToString())) <= 0.001M)//份数或者金额等于0的菜品处理方式为置零，不参与否决分配
                {
                    continue;
                }
                decimal fenTanMoney = decimal.Zero;
                // Every row except the last gets needFenTanMoney times its part of the total.
                // Example: paid 60 and 40, total 100, need 10: the first row gets 10 × 0.6 = 6 and
                // hasFenTan becomes 6, and the last row gets 10 − 6 = 4.
                if (i != (yingFenTanOrderPackageDishes.Count - 1))
                {
                    decimal zhanBi = decimal.Parse(orderPackageDish["DishPaidMoney"].ToString()) / yingFenTanMoney;
                    fenTanMoney = Formatter.GetMoneyFormatter(needFenTanMoney * zhanBi);
                    // If the running total would pass needFenTanMoney in absolute value, this row
                    // gets only what is left and hasFenTan is pinned to needFenTanMoney, so every
                    // later row, the last included, gets zero.
                    if (Math.Abs(hasFenTan + fenTanMoney) > Math.Abs(needFenTanMoney))
                    {
                        fenTanMoney = Formatter.GetMoneyFormatter(needFenTanMoney - hasFenTan);
                        hasFenTan = needFenTanMoney;
                    }
                    else
                    {
                        hasFenTan = Formatter.GetMoneyFormatter(hasFenTan + fenTanMoney);
                    }
                }
                else
                {
                    fenTanMoney = Formatter.GetMoneyFormatter(needFenTanMoney - hasFenTan);
                }
                // New paid money is the old paid money minus the share, and the unit price divides
                // it by DishNum, which is nonzero here because zero-quantity rows were filtered
                // out above.
                orderPackageDish["FenTanDishPaidMoney"] = Formatter.GetMoneyFormatter(decimal.Parse(orderPackageDish["DishPaidMoney"].ToString()) - fenTanMoney);
                orderPackageDish["FenTanDishPrice"] = Formatter.GetMoneyFormatter(decimal.Parse(orderPackageDish["FenTanDishPaidMoney"].ToString()) / decimal.Parse(orderPackageDish["DishNum"].ToString()));
                sqlList.Add("UPDATE OrderPackageDishDetail SET FenTanDishPaidMoney=" + orderPackageDish["FenTanDishPaidMoney"] + ",FenTanDishPrice=" + orderPackageDish["FenTanDishPrice"] + " WHERE UID = '" + orderPackageDish["UID"] + "'");
            }
            return sqlList;
        }

        /// <summary>
        /// Recomputes FenTanDishPaidMoney and FenTanDishPrice for the top-level dishes of an order
        /// and refreshes OrderInfo.OrderFenTanShiShouMoney, running every query and the final batch
        /// on the supplied cmd. Returns false when orderInfo is null, when no top-level dish has
        /// DishStatusID other than 0, or on any exception, which is logged; otherwise it returns
        /// the ExecuteBatch result.
        /// </summary>
        public static bool HandleOrderFenTan(IDbCommand cmd, Dictionary<string, object> orderInfo)
        {
            try
            {
                if (Equals(orderInfo, null))
                {
                    return false;
                }
                //1.获取非实收金额
                DataManager manager = DataManager.Instance;
                string orderID = orderInfo["UID"].ToString();
                // SUM without GROUP BY yields one row even with no matching settlements, and
                // IFNULL turns that case into 0, so Rows[0] is always present.
                string sql = "SELECT IFNULL(SUM(OrderJieSuan.ShiShouMoney),0) as fssMoney FROM OrderJieSuan with(nolock) INNER JOIN BaseCaiWuKeMu with(nolock) ON OrderJieSuan.CWKMID = BaseCaiWuKeMu.UID WHERE (OrderJieSuan.IsValid = 1) AND (BaseCaiWuKeMu.IfShiShou = 0) AND(OrderJieSuan.OrderID = '" + orderID + "')";
                decimal feiShiShou = decimal.Parse(manager.ExecuteQuery(cmd, sql, null).Rows[0]["fssMoney"].ToString());
                // Example: OrderYouMianMoney 5, OrderMoLingMoney 0.5 and a settlement sum of 20
                // give an amount to spread of 25.5.
                decimal needFenTanMoney = Formatter.GetMoneyFormatter(decimal.Parse(orderInfo["OrderYouMianMoney"].ToString()) + decimal.Parse(orderInfo["OrderMoLingMoney"].ToString()) + feiShiShou);

                //2.重置非实收，刷新最终非实收订单金额
                List<string> sqlList = new List<string>();
                // With nothing to spread, every dish row of the order, child rows included since
                // ParentID is not filtered here, gets its full paid money and price back, and the
                // order total is refreshed.
                if (Math.Abs(needFenTanMoney) <= 0.0001M)
                {
                    sqlList.Add("UPDATE OrderZhuoTaiDish SET FenTanDishPaidMoney=DishPaidMoney,FenTanDishPrice=DishPrice WHERE OrderID = '" + orderID + "'");
                    sqlList.Add("UPDATE OrderInfo SET OrderFenTanShiShouMoney=IFNULL((SELECT SUM(FenTanDishPaidMoney) FROM OrderZhuoTaiDish WHERE OrderZhuoTaiDish.OrderID=OrderInfo.UID),0) WHERE UID='" + orderID + "'");
                    return manager.ExecuteBatch(cmd, sqlList);
                }
                //3.获取应分摊的菜品
                List<OrderZhuoTaiDish> orderDishes = EntityTool.GetEntityList<OrderZhuoTaiDish>(cmd, "OrderID = '" + orderID + "' AND IFNULL(ParentID,'') = '' AND DishStatusID <> 0");
                // Only rows without ParentID and with DishStatusID other than 0 take part; if
                // there are none the method returns false without writing anything.
                if (orderDishes.Count <= 0)
                {
                    return false;
                }
                List<OrderZhuoTaiDish> yingFenTanDishes = new List<OrderZhuoTaiDish>();
                List<OrderZhuoTaiDish> feiFenTanDishes = new List<OrderZhuoTaiDish>();
                // Only the first row of BaseFeiShiShouFenTan is used; with no row at all, every
                // loaded dish goes into the spread set and the other set stays empty.
                sql = "SELECT * FROM BaseFeiShiShouFenTan with(nolock)";
                DataTable dataTable = manager.ExecuteQuery(cmd, sql, null);
                if (dataTable.Rows.Count <= 0)
                {
                    yingFenTanDishes = orderDishes;
                }
                else
                {
                    DataRow dataRow = dataTable.Rows[0];

                    for (int i = 0; i < orderDishes.Count; i++)
                    {
                        OrderZhuoTaiDish dish = orderDishes[i];
                        // A dish enters the spread set when exactly one of two substring tests
                        // holds: its DishTypeID occurs in CaipinTypeIds, or its DishID occurs in
                        // CaipinIds. A listed dish inside a listed type is therefore excluded,
                        // while a listed dish outside the listed types is added. Dishes that pass
                        // but have paid money within 0.001 of zero fall into the other set.
                        if ((dataRow["CaipinTypeIds"].ToString().Contains(dish.DishTypeID) && !dataRow["CaipinIds"].ToString().Contains(dish.DishID))
                            || (!dataRow["CaipinTypeIds"].ToString().Contains(dish.DishTypeID) && dataRow["CaipinIds"].ToString().Contains(dish.DishID)))
                        {
                            if (Math.Abs(dish.DishPaidMoney) > 0.001M)
                            {
                                yingFenTanDishes.Add(dish);
                                continue;
                            }
                        }
                        feiFenTanDishes.Add(dish);
                    }
                }

                //4.计算应分摊菜品总额
                decimal yingFenTanMoney = decimal.Zero;
                for (int i = 0; i < yingFenTanDishes.Count; i++)
                {
                    OrderZhuoTaiDish dish = yingFenTanDishes[i];
                    yingFenTanMoney = Formatter.GetMoneyFormatter(yingFenTanMoney + dish.DishPaidMoney);
                }

                // If the amount exceeds the spread set's total in absolute value, or the set is
                // empty, the spread dishes are zeroed and only the excess is split over the other
                // set. Example: need 30 and spread total 20 give the spread dishes 0, and 10 is
                // split over the rest.
                if (Math.Abs(needFenTanMoney) > Math.Abs(yingFenTanMoney) || yingFenTanDishes.Count == 0)
                {
                    for (int i = 0; i < yingFenTanDishes.Count; i++)
                    {
                        OrderZhuoTaiDish dish = yingFenTanDishes[i];
                        sqlList.Add("UPDATE OrderZhuoTaiDish SET FenTanDishPaidMoney=0,FenTanDishPrice=0 WHERE UID = '" + dish.UID + "'");
                    }
                    decimal yingFenTan = Formatter.GetMoneyFormatter(needFenTanMoney - yingFenTanMoney);
                    List<string> fenTanSql = FenTanOrderDishes(feiFenTanDishes, yingFenTan);
                    for (int i = 0; i < fenTanSql.Count; i++)
                    {
                        sqlList.Add(fenTanSql[i]);
                    }
                }
                else
                {
                    // Otherwise the whole amount is split over the spread set, and every other
                    // dish keeps its paid money and price unchanged.
                    List<string> fenTanSql = FenTanOrderDishes(yingFenTanDishes, needFenTanMoney);
                    for (int i = 0; i < fenTanSql.Count; i++)
                    {
                        sqlList.Add(fenTanSql[i]);
                    }
                    for (int i = 0; i < feiFenTanDishes.Count; i++)
                    {
                        OrderZhuoTaiDish dish = feiFenTanDishes[i];
                        sqlList.Add("UPDATE OrderZhuoTaiDish SET FenTanDishPaidMoney=DishPaidMoney,FenTanDishPrice=DishPrice WHERE UID = '" + dish.UID + "'");
                    }
                }
                // The order total update is placed after every dish update in the list, so the sum
                // reads the FenTanDishPaidMoney values written earlier in the batch.
                sql = "UPDATE OrderInfo SET OrderFenTanShiShouMoney=IFNULL((SELECT SUM(FenTanDishPaidMoney) FROM OrderZhuoTaiDish WHERE OrderZhuoTaiDish.OrderID=OrderInfo.UID),0) WHERE UID='" + orderID + "'";
                sqlList.Add(sql);
                return manager.ExecuteBatch(cmd, sqlList);
            }
            catch (Exception exc)
            {
                Log.WriteLog("HandleOrderFenTan():计算非实收菜品数据失败\r\n" + exc.ToString());
                return false;
            }
        }

        /// <summary>
        /// Splits needFenTanMoney over OrderZhuoTaiDish entities in proportion to DishPaidMoney,
        /// sets FenTanDishPaidMoney and FenTanDishPrice on the entities, and returns UPDATE
        /// statements for the caller to execute. needFenTanMoney may be negative, and the caps
        /// below compare absolute values.
        /// </summary>
        public static List<string> FenTanOrderDishes(List<OrderZhuoTaiDish> orderDishes, decimal needFenTanMoney)
        {
            List<string> sqlList = new List<string>();
            List<OrderZhuoTaiDish> yingFenTanDishes = new List<OrderZhuoTaiDish>();
            decimal yingFenTanMoney = decimal.Zero;
            for (int i = 0; i < orderDishes.Count; i++)
            {
                OrderZhuoTaiDish dish = orderDishes[i];
                // Dishes with quantity or paid money within 0.001 of zero get FenTanDishPaidMoney
                // 0 but keep DishPrice as their price, and they are excluded from both the total
                // and the split.
                if (Math.Abs(dish.DishNum) <= 0.001M || Math.Abs(dish.DishPaidMoney) <= 0.001M)
                {
                    sqlList.Add("UPDATE OrderZhuoTaiDish SET FenTanDishPaidMoney=0,FenTanDishPrice=DishPrice WHERE UID = '" + dish.UID + "'");
                    continue;
                }
                yingFenTanDishes.Add(dish);
                yingFenTanMoney = Formatter.GetMoneyFormatter(yingFenTanMoney + dish.DishPaidMoney);
            }
            // An exact match means the whole paid money is taken away, so every remaining dish
            // gets zero for both values and the proportional loop is skipped.
            if (yingFenTanMoney == needFenTanMoney)
            {
                for (int i = 0; i < yingFenTanDishes.Count; i++)
                {
                    OrderZhuoTaiDish dish = yingFenTanDishes[i];
                    sqlList.Add("UPDATE OrderZhuoTaiDish SET FenTanDishPaidMoney=0,FenTanDishPrice=0 WHERE UID = '" + dish.UID + "'");
                }
                return sqlList;
            }

            // hasZhanBi stops the handed-out proportions from exceeding 1, and hasFenTan stops the
            // handed-out money from exceeding needFenTanMoney in absolute value; the last dish
            // takes needFenTanMoney − hasFenTan, so the shares sum exactly.
            decimal hasZhanBi = decimal.Zero;
            decimal hasFenTan = decimal.Zero;
            for (int i = 0; i < yingFenTanDishes.Count; i++)
            {
                OrderZhuoTaiDish dish = yingFenTanDishes[i];

                decimal fenTanMoney = decimal.Zero;
                if (i != (yingFenTanDishes.Count - 1))
                {
                    decimal zhanBi = dish.DishPaidMoney / yingFenTanMoney;
                    // If the accumulated proportions would pass 1, this dish takes only the rest
                    // up to 1, and any later non-last dish with a positive proportion then gets 1
                    // − 1 = 0.
                    if (hasZhanBi + zhanBi > 1)
                    {
                        zhanBi = 1.0M - hasZhanBi;
                        hasZhanBi = 1.0M;
                    }
                    else
                    {
                        hasZhanBi += zhanBi;
                    }
                    // Example: paid 30, 30 and 40 with need 9: the first two dishes get 9 × 0.3 =
                    // 2.7 each, hasFenTan reaches 5.4, and the last gets 9 − 5.4 = 3.6.
                    fenTanMoney = Formatter.GetMoneyFormatter(needFenTanMoney * zhanBi);
                    if (Math.Abs(Formatter.GetMoneyFormatter(hasFenTan + fenTanMoney)) > Math.Abs(needFenTanMoney))
                    {
                        fenTanMoney = Formatter.GetMoneyFormatter(needFenTanMoney - hasFenTan);
                        hasFenTan = needFenTanMoney;
                    }
                    else
                    {
                        hasFenTan = Formatter.GetMoneyFormatter(hasFenTan + fenTanMoney);
                    }
                }
                else
                {
                    fenTanMoney = Formatter.GetMoneyFormatter(needFenTanMoney - hasFenTan);
                }
                dish.FenTanDishPaidMoney = Formatter.GetMoneyFormatter(dish.DishPaidMoney - fenTanMoney);
                decimal shareZkmoney = decimal.Zero;
                // When the new paid money is zero the ratio below would divide by zero, so the
                // discount share stays 0 and the price becomes 0 divided by DishNum.
                if(dish.FenTanDishPaidMoney != decimal.Zero)
                {
                    // The discount share scales DishTotalMoney − DishPaidMoney − DishZheKouMoney
                    // down by the absolute ratio of old to new paid money and is subtracted before
                    // dividing by DishNum. Example: total 120, paid 100, ZheKou 0, share 20:
                    // FenTanDishPaidMoney 80, bl 1.25, shareZkmoney 20 / 1.25 = 16, and with
                    // DishNum 2 the price is (80 − 16) / 2 = 32.
                    decimal bl = Math.Abs(dish.DishPaidMoney / dish.FenTanDishPaidMoney);
                    shareZkmoney = Formatter.GetMoneyFormatter((dish.DishTotalMoney- dish.DishPaidMoney- dish.DishZheKouMoney) / bl);
                }
                dish.FenTanDishPrice = Formatter.GetMoneyFormatter((dish.FenTanDishPaidMoney -shareZkmoney)/ dish.DishNum); 
                sqlList.Add("UPDATE OrderZhuoTaiDish SET FenTanDishPaidMoney=" + dish.FenTanDishPaidMoney.ToString() + 
                    ",FenTanDishPrice=" + dish.FenTanDishPrice.ToString() + " WHERE UID = '" + dish.UID + "'");
            }
            return sqlList;
        }

        /// <summary>
        /// 完成账单后的处理
        /// </summary>
        /// <param name="orderID">账单ID</param>
        public static void HandleAfterFinishOrder(string orderID, bool syncJiFen = true)
        {
            // Looks up the finished order in HisOrderInfo by UID and does nothing when it is not
            // found; otherwise it hands off to the entity overload with the same syncJiFen flag.
            HisOrderInfo entity = EntityTool.GetEntity<HisOrderInfo>("UID='" + orderID + "'", "");
            if (Equals(null, entity))
            {
                return;
            }
            HandleAfterFinishOrder(entity, syncJiFen);
        }

        /// <summary>
        /// 完成账单后的处理
        /// </summary>
        public static void HandleAfterFinishOrder(HisOrderInfo hisOrderInfo, bool syncJiFen = true)
        {//完成账单后执行的操作，能同步做的先同步做，不能同步做的，开异步做。
            // With syncJiFen true, the points post finishes on the calling thread before this
            // method returns; with false it runs inside the work item. Either way it comes before
            // ApplyZengQuanActivity and the common handling.
            if (syncJiFen)//同步积分的场合
            {
                PostJiFen(hisOrderInfo.UID);//积分
            }
            // Work queued here runs on a thread-pool thread after this method has returned, in
            // this order: optional points post, ApplyZengQuanActivity, then
            // HandleAfterFinishOrderInCommonUse; the caller gets no result from it.
            ThreadPool.QueueUserWorkItem((o) =>
            {
                if (!syncJiFen)//会员积分放在此方法开头的场合，会员积分需要用到此账单的赠券活动信息，因此此处需要判断该账单是否已经执行过了积分操作
                {
                    PostJiFen(hisOrderInfo.UID);//会员积分
                }
                BusinessActivity.Instance.ApplyZengQuanActivity(hisOrderInfo);
                HandleAfterFinishOrderInCommonUse(hisOrderInfo);// 公用系统统一处理的部分
            });
        }

        /// <summary>
        /// 完成账单后的处理(公用部分)
        /// </summary>
        public static void HandleAfterFinishOrderInCommonUse(HisOrderInfo hisOrderInfo)
        {
            //完成账单后执行的操作，能同步做的先同步做，不能同步做的，开异步做。
            if (!string.IsNullOrWhiteSpace(hisOrderInfo.PreordainID))
            {
                //预订账单上云
                new UploadClass().UploadPreorder(hisOrderInfo.PreordainID.Trim());
            }
            UploadDeskState.GetInstance().AddToClearList(hisOrderInfo.UID);//上传餐桌清空信息
            OnOrderChanged(hisOrderInfo.UID, true);
            // Each flag is read at call time and compared with the string "1"; here the second
            // argument is "0", while the WxIsPingLun check below passes "1".
            if (Equals("1", Settings.GetSystemConfig("IsUploadCallNumInfo", "0")))
            {
                WeiXinCallNum.InformMiniProgram();//更新微信小程序叫号数据
            }
            ThirdPlatformUpload.Instance.UploadData(hisOrderInfo.UID);//第三方平台数据上传 
            OverWriteOrderCodeToPayCenter(hisOrderInfo.UID);//订单号推送到支付中心
            OverWriteOrderCodeToMemberWeb(hisOrderInfo.UID);//订单号推送到会员中心
            OverWriteOrderIDToCouponVerifyRecord(hisOrderInfo.UID);//订单号推送到优惠券核销记录
            if (Equals("1", Settings.GetSystemConfig("WxIsPingLun", "1")))
            {
                PlaceOrderComment(hisOrderInfo);//微信订单点评
            }
            // WXOrder child orders are cleared only for member orders.
            if (hisOrderInfo.IsMember)
            {
                DeleteWXOrderFromMongoAfterFinishOrder(hisOrderInfo.UID);
            }
            if (String.Equals(Settings.GetSystemConfig("IsUploadOrderImmediately", "0"), "1"))
            {
                new UploadClass().UploadData(true);
            }
        }


        /// <summary>
        /// 账单积分
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public static bool PostJiFen(string orderID)
        {
            // Convenience overload that discards the error message and returns the same result as
            // the out overload.
            string message = "";
            return PostJiFen(orderID, out message);
        }

        /// <summary>
        /// 账单积分
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public static bool PostJiFen(string orderID, out string errorMessage)
        {
            errorMessage = "";
            //判断账单是否存在
            Dictionary<string, object> hisOrderInfo = GetHisOrderInfo(orderID);
            // An order that is not found, or whose IsMember value does not convert to true, counts
            // as success with nothing to post, so callers see true and an empty message.
            if (Equals(null, hisOrderInfo) || !CommonTool.ConvertToBool(hisOrderInfo["IsMember"].ToString().Trim()))
            {
                return true;
            }

            return PostJiFen(hisOrderInfo, out errorMessage);
        }

        /// <summary>
        /// 账单积分
        /// </summary>
        /// <param name="hisOrderInfo"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public static bool PostJiFen(Dictionary<string, object> hisOrderInfo, out string errorMessage)
        {
            // Posts the order's valid settlements, per-dish totals and discount id to the member
            // service's CardPayJiFen handler, then stores the returned points in
            // HisOrderInfo.BAK1. Returns true only when the service reports CompleteSuccess and no
            // exception follows. Every failure that does not throw queues the same request in
            // RequestQueue.
            bool result = false;
            errorMessage = "";
            try
            {
                string orderID = hisOrderInfo["UID"].ToString();
                //查询结算
                string sql = "SELECT CWKMID,CWKMName,ShiShouMoney FROM HisOrderJieSuan WHERE OrderID = '" + orderID + "' AND IsValid = 1";
                List<Dictionary<string, object>> maps = EntityTool.ToDictionaryList(DataManager.Instance.ExecuteQueryReturnTable(sql,null));
                //查询菜品
                sql = "SELECT sum(DishPaidMoney) as Money,DishID,sum(DishNum) as DishNum FROM HisOrderZhuoTaiDish  WHERE OrderID='" + orderID + "' GROUP BY DishID";
                // Dish rows are grouped by DishID, so a dish ordered on several rows is sent once
                // with its summed money and quantity.
                List<Dictionary<string, object>> dishMaps = EntityTool.ToDictionaryList(DataManager.Instance.ExecuteQueryReturnTable(sql, null));
                sql = "SELECT IFNULL(ZKID,'') AS ZKID FROM HisOrderZheKou WHERE OrderID = '" + orderID + "'  AND BAK2 <> '0'";
                string zkid = "";
                // A null scalar leaves zkid as an empty string, which is then sent as ZkID.
                object zkidValue = DataManager.Instance.ExecuteScalar(sql);
                if (!Equals(null, zkidValue))
                {
                    zkid = zkidValue.ToString();
                }
                var items = new { MaindDetails = maps, OrderDishDetails = dishMaps };
                int source = Convert.ToInt32(hisOrderInfo["Source"]);
                int jiFenSource = 1;//积分来源方式，根据订单方式改变，默认为1————小程序
                // Source 11–15 maps to 2, 16–25 to 3, and anything else stays 1; for example,
                // Source 12 gives 2 and Source 30 gives 1.
                if (source >= 11 && source <= 15)
                {
                    jiFenSource = 2;
                }
                else if (source >= 16 && source <= 25)
                {
                    jiFenSource = 3;
                }
                // The payload is built once, so every retry and the queued fallback carry the same
                // PlatformOrderCode GUID.
                var parammeters = new
                {
                    MemberID = Equals(null, hisOrderInfo["MemberID"]) ? "" : hisOrderInfo["MemberID"].ToString(),
                    YuanJia = Formatter.DecimalFormatter(decimal.Parse(hisOrderInfo["OrderYuanShiMoney"].ToString())),//订单的原价
                    ShiJiJine = Formatter.DecimalFormatter(decimal.Parse(hisOrderInfo["OrderShiJiMoney"].ToString())),//实际金额
                    OrderCode = hisOrderInfo["UID"].ToString(),
                    items,//主类别及菜品
                    UserID = UserManager.CurrentUserID,
                    FaPiaoMoney = Equals(null, hisOrderInfo["FaPiaoMoney"]) ? 0.00M : decimal.Parse(hisOrderInfo["FaPiaoMoney"].ToString()),
                    OrderSource = Equals(null, hisOrderInfo["BAK2"]) ? "" : hisOrderInfo["BAK2"].ToString(),
                    PlatformOrderCode = Guid.NewGuid().ToString("N"),
                    ZkID = zkid,
                    PayTime = Convert.ToDateTime(hisOrderInfo["AddTime"]).ToString("yyyy-MM-ddTHH:mm:ss"),
                    JiFenSource = jiFenSource
                };
                ResponsedResult jiFenResponse = new ResponsedResult();
                // times starts at 1 and the loop stops on a successful response or after the third
                // attempt, so there are at most three POSTs, sent back to back with no delay.
                int times = 1;
                while (!jiFenResponse.Result && times <= 3)
                {
                    jiFenResponse = WebTool.PostHttp(Settings.MemberUrl + "/AjaxHandler.ashx?methodName=CardPayJiFen", JsonTool.Serialize(parammeters), true, "", "application/x-www-form-urlencoded");
                    times++;
                }
                if (jiFenResponse.Result)
                {
                    HandleResult<Dictionary<string, object>> handleResult =
                     JsonTool.Deserialize<HandleResult<Dictionary<string, object>>>(jiFenResponse.Value.ToString());
                    // result becomes true on CompleteSuccess even when Data is null; BAK1 is
                    // written only when Data is present.
                    if (handleResult.CompleteSuccess)
                    {
                        result = true;
                        if (!Equals(null, handleResult.Data))
                        {
                            IDictionary jifenMap = (IDictionary)handleResult.Data;
                            if (Equals(null, jifenMap))
                            {
                                jifenMap = JsonTool.Deserialize<Dictionary<string, object>>(handleResult.Data.ToString());
                            }
                            //保存积分分数
                            string bak1 = Formatter.DecimalMoneyFormatter(decimal.Parse(jifenMap["beforeJiFen"].ToString()))
                                + "," + Formatter.DecimalMoneyFormatter(decimal.Parse(jifenMap["curJiFen"].ToString()))
                                + "," + Formatter.DecimalMoneyFormatter(decimal.Parse(jifenMap["afterJiFen"].ToString()));
                            // BAK1 holds the before, current and after points as three
                            // comma-separated formatted values, and the order's UploadedData row
                            // is deleted in the same batch as this update.
                            string updateOrder = "UPDATE HisOrderInfo SET BAK1 = '" + bak1 + "',UpdateTime = '" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "',UpdateUser = '" + UserManager.CurrentUserID + "' WHERE UID = '" + orderID + "'";
                            string removeUpload = "DELETE FROM UploadedData WHERE UID = '" + orderID + "'";
                            DataManager.Instance.ExecuteBatch(new string[] { updateOrder,removeUpload });
                        }
                    }
                    else
                    {
                        errorMessage = handleResult.Message;
                    }
                }
                else
                {
                    errorMessage = jiFenResponse.ErrorInfo;
                }
                // Any failure that did not throw, on the transport or on the service side, is
                // queued for later delivery; an exception, including one raised while parsing a
                // successful reply, skips the queue and returns false.
                if (!result)
                {
                    RequestQueue.GetInstance.AddRequestToQueue(Settings.MemberUrl + "/AjaxHandler.ashx?methodName=CardPayJiFen", "POST", "application/x-www-form-urlencoded", JsonTool.Serialize(parammeters));
                }
            }
            catch (Exception exc)
            {
                Log.WriteLog("QianTai PostJiFen():\r\n" + exc.ToString());
                errorMessage = exc.Message;
                result = false;
            }

            return result;
        }

        public static void DeleteWXOrderFromMongoAfterFinishOrder(string orderID)
        {
            // Collects the OrderID of WXOrder rows whose ParentID equals this order, with a null
            // ParentID compared as empty.
            string sql0 = "Select OrderID FROM WXOrder Where IFNULL(ParentID,'') = '" + orderID + "'";
            DataTable childWXOrder = DataManager.Instance.ExecuteQueryReturnTable(sql0, null);
            string param = "";
            // Ids are joined with commas; for example, child orders a and b give "a,b".
            foreach (DataRow dr in childWXOrder.Rows)
            {
                if (!string.IsNullOrWhiteSpace(param))
                {
                    param += ",";
                }
                param +=dr["OrderID"]?.ToString();
            }
            // With no child orders no request is queued; otherwise the id list is the POST body,
            // and the current group and store go in the query string.
            if(string.IsNullOrWhiteSpace(param))
            {
                return;
            }
            RequestQueue.GetInstance.AddRequestToQueue(Settings.WeiXinUrl + "/AjaxHandler.ashx?methodName=DelWxMongoOrder&GroupID=" + UserManager.CurrentGroupID + "&StoreID=" + UserManager.CurrentStoreID,
                "POST", "application/x-www-form-urlencoded", param);
        }

        /// <summary>
        /// 是否完成当日日结
        /// </summary>
        /// <returns>true表示已经完成日结</returns>
        public static bool IsFinishDailyBalance()
        {
            // Checks today with needRecord true, so a missing record counts as not finished.
            return IsFinishDailyBalance(DateTime.Now, true);
        }

        /// <summary>
        /// 是否完成当日日结
        /// </summary>
        /// <returns>true表示已经完成日结</returns>
        public static bool IsFinishDailyBalance(DateTime SettleDate, bool needRecord)
        {
            // While IfDailyBalance is "0" the answer is always false, whatever records exist.
            if (Settings.GetSystemConfig("IfDailyBalance", "0").Equals("0"))
            {
                //未开启日结功能
                return false;
            }
            // Only the date part is compared, formatted as yyyy-MM-dd.
            String sql = "SELECT * FROM DailyBalanceRecord WHERE SettleDate = '" + SettleDate.ToString("yyyy-MM-dd") + "'";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
            // With no record for the date the result is the negation of needRecord: false when a
            // record is needed, true otherwise.
            if (dt.Rows.Count <= 0)
            {
                if (needRecord)//需要标记
                {
                    return false;
                }
                else//不需要进行标记
                {
                    return true;
                }
            }
            // Only the first matching row is read, and any status other than Finished gives false.
            return int.Parse(dt.Rows[0]["Status"].ToString()) == (int)E_DAILY_BALANCE_STATUS.Finished;
        }

        /// <summary>
        /// 设置日结状态
        /// </summary>
        /// <param name="cmd">数据库连接对象</param>
        /// <param name="date">日结日期</param>
        /// <param name="status">日结状态</param>
        /// <returns>true表示成功</returns>
        private static bool SetDailyBalanceStatus(IDbCommand cmd, DateTime date, E_DAILY_BALANCE_STATUS status)
        {
            // Updates the date's Processing record to the given status with the settle time and
            // current user, deleting its UploadedData row in the same batch. Without a Processing
            // record it inserts a new record instead, so a record for that date in any other
            // status does not match. Both paths run on the supplied cmd.
            string now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            string sql = "SELECT * FROM DailyBalanceRecord WHERE SettleDate = '" + date.ToString("yyyy-MM-dd") + "' AND Status = " + ((int)E_DAILY_BALANCE_STATUS.Processing).ToString();
            DataTable dataTable = DataManager.Instance.ExecuteQuery(cmd, sql, null);
            bool result = false;
            if (dataTable.Rows.Count > 0)
            {
                DataRow dataRow = dataTable.Rows[0];
                string updateSql = "UPDATE DailyBalanceRecord SET Status = " + ((int)status).ToString() + ",SettleTime='" + now + "',SettleUserID='" + UserManager.CurrentUserID + "',SettleUserName='" + UserManager.CurrentUserName + "',UpdateTime='" + now + "' WHERE UID='" + dataRow["UID"] + "'";
                string removeUpload = "DELETE FROM UploadedData WHERE UID = '" + dataRow["UID"] + "'";
                result = DataManager.Instance.ExecuteBatch(cmd, new string[] { updateSql, removeUpload });
            }
            else
            {
                //拼日结记录对象
                DailyBalanceRecord dailyBalanceRecord = new DailyBalanceRecord();
                // The new record gets a fresh UID plus the current store and user, and SettleTime,
                // AddTime and UpdateTime all take the current time.
                dailyBalanceRecord.UID = CommonTool.GetGuid();

                dailyBalanceRecord.StoreID = UserManager.CurrentStoreID;
                dailyBalanceRecord.SettleDate = date.ToString("yyyy-MM-dd");
                dailyBalanceRecord.Status = (int)status;
                dailyBalanceRecord.SettleTime = DateTime.Now;
                dailyBalanceRecord.SettleUserID = UserManager.CurrentUserID;
                dailyBalanceRecord.SettleUserName = UserManager.CurrentUserName;
                dailyBalanceRecord.BAK1 = "";
                dailyBalanceRecord.BAK2 = "";
                dailyBalanceRecord.AddTime = DateTime.Now;
                dailyBalanceRecord.UpdateTime = DateTime.Now;

                result = DataManager.Instance.ExecuteNonQuery(cmd, dailyBalanceRecord.InsertSql);
            }
            return result;
        }

        /// <summary>
        /// 检查账单结算是是否有菜品没有送单
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public static bool CheckJieSuan(string orderID)
        {
            // Runs the check on its own connection and discards the message.
            string errorMessage = "";
            return CheckJieSuan(orderID, out errorMessage);
        }

        /// <summary>
        /// Same check on the caller's command, discarding the message.
        /// </summary>
        public static bool CheckJieSuan(IDbCommand cmd, string orderID)
        {
            string errorMessage = "";
            return CheckJieSuan(cmd, orderID, out errorMessage);
        }

        /// <summary>
        /// 检查账单结算是是否有菜品没有送单
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public static bool CheckJieSuan(string orderID, out string errorMessage)
        {
            errorMessage = "";
            // Any dish row of the order with DishStatusID other than 1 fails the check before the
            // order is loaded; child rows count as well, since ParentID is not filtered.
            if (EntityTool.GetEntityList<OrderZhuoTaiDish>("OrderID = '" + orderID + "' AND DishStatusID <> 1").Count > 0)
            {
                errorMessage = "存在未送单菜品";
                return false;
            }
            // A null result from GetOrderInfo fails the check with a message instead of
            // delegating.
            Dictionary<string, object> orderInfo = GetOrderInfo(orderID);
            if (!Equals(null, orderInfo))
            {
                return CheckJieSuan(orderInfo, out errorMessage);
            }
            errorMessage = "未找到账单信息";
            return false;
        }

        /// <summary>
        /// 检查账单结算是是否有菜品没有送单
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public static bool CheckJieSuan(IDbCommand cmd, string orderID, out string errorMessage)
        {
            errorMessage = "";
            // Same two checks as the overload without cmd, but every read goes through the
            // supplied command.
            if (EntityTool.GetEntityList<OrderZhuoTaiDish>(cmd, "OrderID = '" + orderID + "' AND DishStatusID <> 1").Count > 0)
            {
                errorMessage = "存在未送单菜品";
                return false;
            }
            Dictionary<string, object> orderInfo = GetOrderInfo(cmd, orderID);
            if (!Equals(null, orderInfo))
            {
                return CheckJieSuan(cmd, orderInfo, out errorMessage);
            }
            errorMessage = "未找到账单信息";
            return false;
        }

        /// <summary>
        /// 检查账单的结算情况
        /// </summary>
        /// <param name="orderInfo"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public static bool CheckJieSuan(Dictionary<string, object> orderInfo, out string errorMessage)
        {
            errorMessage = "";
            // Holds the shared lock from DataManager.GetLockedDataObject for the whole check and
            // opens a dedicated connection, which is closed in finally even if the check throws;
            // an exception is logged and gives false.
            lock (DataManager.GetLockedDataObject())
            {
                IDbConnection conn = null;
                try
                {
                    conn = DataManager.Instance.GetConnection();
                    return CheckJieSuan(conn.CreateCommand(), orderInfo, out errorMessage);
                }
                catch (Exception exc)
                {
                    Log.WriteLog("QianTai checkJieSuan() : \r\n" + exc.ToString());
                    return false;
                }
                finally
                {
                    DataManager.Instance.CloseConnection(conn);
                }
            }
        }
    }
}
