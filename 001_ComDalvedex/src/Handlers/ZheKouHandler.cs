/*
 * Applies and removes discounts on orders, and answers two questions: which activity applies
 * automatically at the current time, and whether an order's settlement entries rule out a given
 * discount. ApplyZheKou goes through AddOrderZheKou, which validates the order and the template.
 * It then either rewrites the order's existing OrderZheKou row via GetOrderZheKouObj or inserts
 * one built by GetNewOrderZheKou, after which OperationHandler recalculates the order.
 * DeleteZheKou resets dish prices and removes or flags the discount row in one batch, then
 * recalculates through QianTai. Failures come back in HandleResult, except a negative
 * free-discount value, which throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Business;

namespace Com.Dalvedex.Handlers
{
    public class ZheKouHandler
    {
        /// <summary>
        /// The single shared instance that all callers use. The class keeps no per-instance state.
        /// </summary>
        public static ZheKouHandler Instance = new ZheKouHandler();

        /// <summary>
        /// 应用折扣
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="zkID"></param>
        /// <param name="zdyZheKouVal"></param>
        /// <returns></returns>
        public HandleResult ApplyZheKou(string orderID, string zkID, decimal zdyZheKouVal, string shouQuanUserID,int source)
        {
            // The int source is cast straight to E_ORDER_ZHEKOU_SOURCE, and the discount is
            // recorded under the current user. A negative free-discount value makes the helper
            // throw, and that exception is not caught here.
            HandleResult hr = AddOrderZheKou(orderID, zkID, zdyZheKouVal, UserManager.CurrentUserID, shouQuanUserID,(E_ORDER_ZHEKOU_SOURCE)source);
            if(hr.CompleteSuccess)
            {
                // Order totals are recalculated only after the discount row is written. If
                // recalculation fails, the result is turned into a failure with its own message.
                if (!OperationHandler.Instance.UpdateOrderInfo(orderID))
                {
                    hr.SetFail("更新订单数据操作失败");
                }
            }
            return hr;
        }

        /// <summary>
        /// 撤销订单的所有折扣
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public HandleResult DeleteZheKou(string orderID)
        {
            // The result starts in its default state, so each early return carries only a message.
            // Success is signalled by setting ResultCode to 0 at the end.
            HandleResult hr = new HandleResult();

            //验证订单是否存在
            OrderInfo oi = BusinessHandler.Instance.GetOrderInfo(orderID);
            if (object.Equals(null, oi))
            {
                hr.Message = "未找到对应的账单";
                return hr;
            }

            OrderZheKou orderZheKou = BusinessHandler.Instance.GetOrderZheKou(orderID);
            if (object.Equals(null, orderZheKou))
            {
                hr.Message = "该账单并未应用折扣";
                return hr;
            }

            string updateTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            List<string> list = new List<string>();
            // Undoes price effects on every dish of the order except those with IsTeJia set. The
            // VIP price returns to DishPrice, the discount money becomes 0, and the paid money
            // equals the dish total.
            list.Add(string.Format("UPDATE OrderZhuoTaiDish SET DishVIPPrice=DishPrice,DishZheKouMoney = 0,DishPaidMoney=DishTotalMoney,UpdateUser='{0}',UpdateTime='{1}' WHERE OrderID='{2}' AND IsTeJia = 0", EscapeSql(UserManager.CurrentUserID), updateTime, EscapeSql(orderID)));
            // When FanJieSuanNum is zero or less, every discount row for the order is deleted.
            // Otherwise only the row just read is touched: if its BAK2 is "1" it is kept with BAK2
            // set to '0', and otherwise it is deleted by UID.
            if (oi.FanJieSuanNum <= 0)
            {
                list.Add("DELETE FROM OrderZheKou WHERE OrderID = '" + EscapeSql(orderID) + "'");
            }
            else
            {
                if (string.Equals(orderZheKou.BAK2, "1"))
                {
                    list.Add("UPDATE OrderZheKou SET BAK2 = '0',UpdateUser='" + EscapeSql(UserManager.CurrentUserID) + "',UpdateTime='" + updateTime + "' WHERE UID = '" + EscapeSql(orderZheKou.UID) + "'");
                }
                else
                {
                    list.Add("DELETE FROM OrderZheKou WHERE UID = '" + EscapeSql(orderZheKou.UID) + "'");
                }
            }

            // The && chain runs in order and stops at the first false: first the batch of
            // statements, then UpdateOrderInfo, then CalMoLingJieSuanMoney. If the batch fails,
            // nothing is recalculated.
            if (DataManager.Instance.ExecuteBatch(list.ToArray())
                && QianTai.UpdateOrderInfo(orderID)
                && QianTai.CalMoLingJieSuanMoney(orderID, false, false))
            {
                hr.ResultCode = 0;
            }
            else
            {
                hr.Message = "数据库操作失败";
            }

            return hr;
        }

        /// <summary>
        /// 开单使用
        /// </summary>
        /// <returns></returns>
        public string GetAutoZheKouID()
        {
            // Returns empty unless the IsUseActivity setting is exactly "1"; the default is "0".
            if (Settings.GetSystemConfig("IsUseActivity", "0") != "1")
            {
                return "";
            }

            DateTime curTime = DateTime.Now;
            // DayOfWeek numbers Sunday as 0. Remapping it to 7 gives Monday to Sunday as 1 to 7,
            // so a Sunday is matched against "7" in Weeks.
            short day_of_week = Convert.ToInt16(curTime.DayOfWeek);
            if (0 == day_of_week)
            {
                day_of_week = 7;
            }

            BaseCanBie curCanBie = BaseDataHandler.Instance.GetCurrentCanBie();
            if (object.Equals(null, curCanBie))
            {
                return "";
            }

            // Keeps type-8 activities that have started and, unless long-term, have not yet ended,
            // with both bounds inclusive. The activity's Weeks must also contain today's number,
            // and its CanBieIDs must contain the current CanBie UID.
            List<BaseActivity> list = BaseDataHandler.Instance.GetBaseActivityList().Where(o =>
            {
                if (o.ActivityType == 8)
                {
                    if ((o.IsLongTerm && o.StartTime.CompareTo(curTime) <= 0)
                        || (!o.IsLongTerm && o.StartTime.CompareTo(curTime) <= 0 && o.EndTime.CompareTo(curTime) >= 0))
                    {
                        if (o.Weeks.Contains(day_of_week.ToString()))
                        {
                            return o.CanBieIDs.Contains(curCanBie.UID);
                        }
                    }
                }
                return false;
            }).ToList();

            // The first matching activity in list order wins. Its DishTypeIDs is what gets
            // returned, not an activity ID; if nothing matches, the result is empty.
            if (list.Count > 0)
            {
                return list[0].DishTypeIDs;
            }

            return "";
        }

        #region 私有方法

        private static string EscapeSql(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Validates and writes the discount row but does not recalculate the order; ApplyZheKou
        /// does that afterwards.
        /// </summary>
        private HandleResult AddOrderZheKou(string orderID, string zkID, decimal zdyZheKouVal, string userID, string shouQuanUserID, E_ORDER_ZHEKOU_SOURCE source = E_ORDER_ZHEKOU_SOURCE.前台)
        {

            HandleResult hr = new HandleResult();

            OrderInfo orderInfo = BusinessHandler.Instance.GetOrderInfo(orderID);
            if (object.Equals(null, orderInfo))
            {
                hr.Message = "未找到订单";
                return hr;
            }

            //是否已应用过折扣
            OrderZheKou oldOrderZheKou = BusinessHandler.Instance.GetOrderZheKou(orderID);
            // An existing row with AttachZheKouID set already holds two stacked discounts, so a
            // third is refused until the old one is removed.
            if (!object.Equals(null, oldOrderZheKou) && !String.IsNullOrEmpty(oldOrderZheKou.AttachZheKouID))
            {
                hr.Message = "已存在双重折扣，请先删除原有折扣";
                return hr;
            }


            BaseZheKouTemplate baseZheKou = null;
            // An empty or whitespace zkID means a free discount given by zdyZheKouVal. Otherwise
            // the template must exist, and if it requires a member, the order must be a member
            // order.
            if (!string.IsNullOrWhiteSpace(zkID))
            {
                baseZheKou = BaseDataHandler.Instance.GetBaseZheKou(zkID);
                if (object.Equals(null, baseZheKou))
                {
                    hr.Message = "未找到对应折扣";
                    return hr;
                }

                if (baseZheKou.NeedMember)
                {
                    if (!orderInfo.IsMember)
                    {
                        hr.Message = "本折扣只有会员才能使用";
                        return hr;
                    }
                }
            }

            bool dbOpResult = false;
            OrderZheKou orderZheKou = null;

            if (!object.Equals(null, oldOrderZheKou))
            {
                // Stacking is chosen only when three things hold: the
                // isAllowApplyOtherZheKouOnMemberPrice setting is "1", the new discount is free or
                // a template that is not member-price, and the current row is of member-price
                // type. In every other case the new discount replaces the old one in the same row.
                if (Settings.GetSystemConfig("isAllowApplyOtherZheKouOnMemberPrice", "0") == "1"
                    && (null == baseZheKou || !baseZheKou.IsHuiYuanPrice) && oldOrderZheKou.ZheKouType == (int)E_ZHEKOU_TYPE.会员价
                    )
                {
                    orderZheKou = GetOrderZheKouObj(oldOrderZheKou, baseZheKou, zdyZheKouVal, true, userID, shouQuanUserID, source);
                }
                else
                {
                    orderZheKou = GetOrderZheKouObj(oldOrderZheKou, baseZheKou, zdyZheKouVal, false, userID, shouQuanUserID, source);
                }
                // The existing row object is modified in place and saved through its UpdateSql; no
                // new row is created.
                dbOpResult = DataManager.Instance.ExecuteNonQuery(orderZheKou.UpdateSql);
            }
            else
            {
                orderZheKou = GetNewOrderZheKou(baseZheKou, zdyZheKouVal, orderInfo, userID, shouQuanUserID, source);
                dbOpResult = DataManager.Instance.ExecuteNonQuery(orderZheKou.InsertSql);
            }

            if (!dbOpResult)
            {
                hr.Message = "数据操作失败";
            }
            else
            {
                hr.ResultCode = 0;
                hr.Data = orderZheKou;
            }

            return hr;
        }

        /// <summary>
        /// Overwrites fields of the given row object and returns that same object. The old ZKID is
        /// captured first because ZKID gets overwritten; when stacking, the old ID is kept in
        /// AttachZheKouID.
        /// </summary>
        private OrderZheKou GetOrderZheKouObj(OrderZheKou orderZheKou, BaseZheKouTemplate baseZheKou, decimal zdyZheKouVal, bool IsAttach, string userID, string shouQuanUserID, E_ORDER_ZHEKOU_SOURCE source = E_ORDER_ZHEKOU_SOURCE.前台)
        {
            string attachZheKouID = orderZheKou.ZKID;
            if (!object.Equals(null, baseZheKou))
            {
                orderZheKou.ZKID = baseZheKou.UID;
                if (!IsAttach)
                {
                    orderZheKou.ZKName = baseZheKou.TempName;
                }
                else
                {
                    orderZheKou.ZKName = orderZheKou.ZKName + " " + baseZheKou.TempName;
                }
                // Type precedence: a members-only template counts as a member discount even if it
                // is also member-price. Member-price applies only when membership is not required,
                // and otherwise the type is an ordinary discount.
                orderZheKou.ZheKouType = (byte)E_ZHEKOU_TYPE.普通折扣;
                if (baseZheKou.NeedMember)
                {
                    orderZheKou.ZheKouType = (byte)E_ZHEKOU_TYPE.会员折扣;
                }
                else if (baseZheKou.IsHuiYuanPrice)
                {
                    orderZheKou.ZheKouType = (byte)E_ZHEKOU_TYPE.会员价;
                }
            }
            else
            {
                //自由折扣
                if (zdyZheKouVal < 0)
                {
                    // A negative free-discount value throws instead of returning a failed
                    // HandleResult. Zero is accepted.
                    throw new Exception("非法的自由折扣比例");
                }

                orderZheKou.ZKID = "";
                if (!IsAttach)
                {
                    // For example, zdyZheKouVal 85 gives the name 自由折扣85%. When stacking, the new
                    // text is appended after the old name with a space.
                    orderZheKou.ZKName = "自由折扣" + zdyZheKouVal.ToString() + "%";
                }
                else
                {
                    orderZheKou.ZKName = orderZheKou.ZKName + " 自由折扣" + zdyZheKouVal.ToString() + "%";
                }
                orderZheKou.ZheKouType = (byte)E_ZHEKOU_TYPE.自由折扣;
                orderZheKou.ZKZiDingYi = zdyZheKouVal;
            }

            if (!string.IsNullOrWhiteSpace(shouQuanUserID))
            {
                orderZheKou.ShouQuanRenID = shouQuanUserID;
            }
            else
            {
                orderZheKou.ShouQuanRenID = "";
            }
            orderZheKou.UpdateUser = UserManager.CurrentUserID;
            orderZheKou.UpdateTime = DateTime.Now;
            orderZheKou.ZheKouSource = (int)source;
            orderZheKou.BAK1 = "1";
            orderZheKou.AttachZheKouID = IsAttach ? attachZheKouID : "";

            return orderZheKou;
        }

        private OrderZheKou GetNewOrderZheKou(BaseZheKouTemplate baseZheKou, decimal zdyZheKouVal, OrderInfo orderInfo, string userID, string shouQuanUserID, E_ORDER_ZHEKOU_SOURCE source = E_ORDER_ZHEKOU_SOURCE.前台)
        {
            OrderZheKou obj = new OrderZheKou();
            // A fresh 32-hex-digit ID without hyphens for the new row. The order ID and code come
            // from the loaded order.
            obj.UID = Guid.NewGuid().ToString("N");
            obj.StoreID = UserManager.CurrentStoreID;
            obj.OrderID = orderInfo.UID;
            obj.OrderCode = orderInfo.OrderCode;

            if (!object.Equals(null, baseZheKou))
            {
                obj.ZKID = baseZheKou.UID;
                obj.ZKName = baseZheKou.TempName;
                obj.ZKZiDingYi = 0;
                obj.ZheKouType = (byte)E_ZHEKOU_TYPE.普通折扣;
                if (baseZheKou.NeedMember)
                {
                    obj.ZheKouType = (byte)E_ZHEKOU_TYPE.会员折扣;
                }
                else if (baseZheKou.IsHuiYuanPrice)
                {
                    obj.ZheKouType = (byte)E_ZHEKOU_TYPE.会员价;
                }
            }
            else
            {
                //自由折扣
                if (zdyZheKouVal < 0)
                {
                    throw new Exception("非法的自由折扣比例");
                }

                obj.ZKID = "";
                obj.ZKName = "自由折扣" + zdyZheKouVal.ToString() + "%";
                obj.ZheKouType = (byte)E_ZHEKOU_TYPE.自由折扣;
                obj.ZKZiDingYi = zdyZheKouVal;
            }

            obj.AddUser = UserManager.CurrentUserID;
            obj.AddUserName = UserManager.CurrentUserName;
            if (!string.IsNullOrWhiteSpace(shouQuanUserID))
            {
                obj.ShouQuanRenID = shouQuanUserID;
            }
            else
            {
                obj.ShouQuanRenID = "";
            }
            obj.AddTime = DateTime.Now;
            obj.UpdateUser = UserManager.CurrentUserID;
            obj.UpdateTime = DateTime.Now;
            obj.ZheKouSource = (int)source;
            obj.BAK1 = "1";
            // New rows start with an empty BAK2 and no attached discount, so DeleteZheKou deletes
            // such a row rather than flagging it.
            obj.BAK2 = "";
            obj.AttachZheKouID = "";

            return obj;
        }

        #endregion

        /// <summary>
        /// 判读结算方式是否允许使用本折扣
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="zheKouID"></param>
        /// <returns></returns>
        public HandleResult CheckJsfsForZheKou(string orderID, string zheKouID)
        {
            // Starts as allowed and turns into a failure only when one of the order's settlement
            // entries uses a CWKM linked to this discount.
            HandleResult hr = new HandleResult();
            hr.CompleteSuccess = true;

            List<BaseZheKouCWKM> zheKouCWKMList = BaseDataHandler.Instance.GetBaseZheKouCWKMList().Where(o => string.Equals(o.ZheKouID, zheKouID)).ToList();
            // A discount with no linked CWKM entries is allowed for any settlement.
            if (zheKouCWKMList.Count <= 0)
            {
                return hr;
            }

            List<OrderJieSuan> jieSuanList = BusinessHandler.Instance.GetOrderJieSuanListExtra(orderID);
            for (int i = 0; i < jieSuanList.Count; i++)
            {
                for (int j = 0; j < zheKouCWKMList.Count; j++)
                {
                    if (jieSuanList[i].CWKMID == zheKouCWKMList[j].CWKMID)
                    {
                        hr.CompleteSuccess = false;
                        hr.SetFail(jieSuanList[i].CWKMName.Trim());
                        // This break leaves only the inner loop and the outer loop continues.
                        // SetFail therefore runs again for each further matching settlement entry,
                        // each time with that entry's trimmed CWKMName.
                        break;
                    }

                }
            }

            return hr;
        }
    }
}
