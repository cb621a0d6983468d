/*
 * Reads and updates order data for the front end: orders, their OrderZhuoTai rows, dishes and
 * package details, discounts, payment rows, bills and print history. Most methods build SQL text
 * with EscapeSql and pass it to EntityTool or DataManager. Composite readers such as
 * GetLastOrderInfo and GetOrderRelatedInfo chain the smaller getters in a fixed order: order, its
 * first OrderZhuoTai, that row's top-level dishes, discount, then payments. A few methods call
 * remote AjaxHandler endpoints through WebTool and, for dish display order, mirror the result into
 * the local BaseDish table and clear the dish caches. The class holds no instance fields, so all
 * state lives in the database, settings, caches and the other handlers it calls.
 */
using System.Net.Sockets;
using System.Linq;
using Newtonsoft.Json;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Service;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO.Pipes;
using System.IO;
using System.Linq.Expressions;
using Com.Dalvedex.Business;
using Com.Dalvedex.Print;
using System.Net.NetworkInformation;

namespace  Com.Dalvedex.Handlers 
{
    public class BusinessHandler
    {
        /// <summary>
        /// Shared instance used by callers and by GetPeiCaiDishesTotalMoney. Because the class
        /// keeps no per-instance fields, every call through it reads and writes only external
        /// state.
        /// </summary>
        public static  BusinessHandler Instance = new BusinessHandler();

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal; for example
        /// O'Neil becomes O''Neil. A null input returns null, and concatenating null into the query
        /// text yields an empty literal '', so a null ID matches rows whose key is empty rather
        /// than failing.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Rows come back with status-1 rows first when their status is the highest value, then by
        /// AddTime, with Memo5 breaking ties. The fresh list on the line before is replaced by
        /// whatever EntityTool returns.
        /// </summary>
        public List<OrderZhuoTaiDish> GetOrderZhuoTaiDishes(string orderID)
        {
            List<OrderZhuoTaiDish> resultList = new List<OrderZhuoTaiDish>();
            resultList = EntityTool.GetEntityList<OrderZhuoTaiDish>("OrderID='" + EscapeSql(orderID) + "'", "", "DishStatusID desc,AddTime,Memo5");
            return resultList;
        }


        /// <summary>
        /// Same ordering as GetOrderZhuoTaiDishes. The isSongDan flag splits the order's dishes
        /// into two disjoint sets: rows with DishStatusID exactly 1, or all other rows. Calling it
        /// once with each flag covers every row whose status is not null.
        /// </summary>
        public List<OrderZhuoTaiDish> GetOrderZhuoTaiDishesExtra(string orderID, bool isSongDan)
        {
            List<OrderZhuoTaiDish> resultList = new List<OrderZhuoTaiDish>();

            resultList = EntityTool.GetEntityList<OrderZhuoTaiDish>("OrderID='" + EscapeSql(orderID) + "' AND  " + (isSongDan ? "DishStatusID = 1" : "DishStatusID <> 1"), "", "DishStatusID desc,AddTime,Memo5");


            return resultList;
        }

        /// <summary>
        /// Scopes dishes to one OrderZhuoTai row instead of a whole order. The ordering matches the
        /// order-level readers, so lists from both stay comparable.
        /// </summary>
        public List<OrderZhuoTaiDish> GetOrderZhuoTaiDishesBaseZhuoTai(string orderZhuoTaiID)
        {
            List<OrderZhuoTaiDish> resultList = new List<OrderZhuoTaiDish>();

            resultList = EntityTool.GetEntityList<OrderZhuoTaiDish>("OrderZhuoTaiID='" + EscapeSql(orderZhuoTaiID) + "'", "", "DishStatusID desc,AddTime,Memo5");


            return resultList;
        }
        /// <summary>
        /// Package detail rows for a whole OrderZhuoTai, split on DishStatusID 1 the same way as
        /// the dish readers. The sort has no Memo5 tie-breaker, unlike the dish queries.
        /// </summary>
        public List<OrderPackageDishDetail> GetOrderPackageDishesBaseZhuoTai(string orderZhuoTaiID,  bool isSongDan)
        {
            List<OrderPackageDishDetail> resultList = new List<OrderPackageDishDetail>();

            resultList = EntityTool.GetEntityList<OrderPackageDishDetail>("OrderZhuoTaiID='" + EscapeSql(orderZhuoTaiID) + "' AND  " + (isSongDan ? "DishStatusID = 1" : "DishStatusID <> 1"), "", "DishStatusID desc,AddTime");


            return resultList;
        }

        /// <summary>
        /// Only detail rows with IsSelect = 0 are returned, ordered by AddTime, for one ordered
        /// package dish.
        /// </summary>
        public List<OrderPackageDishDetail> GetRegularOrderPackageDishesOrderZhuoTaiDish(string orderZhuoTaiDishID)
        {
            List<OrderPackageDishDetail> resultList = new List<OrderPackageDishDetail>();

            resultList = EntityTool.GetEntityList<OrderPackageDishDetail>("OrderZhuoTaiDishID='" + EscapeSql(orderZhuoTaiDishID)+"' and  IsSelect=0", "", "AddTime");
            return resultList;
        }


        /// <summary>
        /// Unfiltered counterpart of GetRegularOrderPackageDishesOrderZhuoTaiDish: every detail row
        /// of the package dish, whatever its IsSelect or status.
        /// </summary>
        public List<OrderPackageDishDetail> GetOrderPackageDishesOrderZhuoTaiDish(string orderZhuoTaiDishID)
        {
            List<OrderPackageDishDetail> resultList = new List<OrderPackageDishDetail>();

            resultList = EntityTool.GetEntityList<OrderPackageDishDetail>("OrderZhuoTaiDishID='" + EscapeSql(orderZhuoTaiDishID) + "'", "", "AddTime");


            return resultList;
        }

        /// <summary>
        /// Combines the OrderZhuoTai scope with the isSongDan status split. Rows with status 1 go
        /// one way and every other status goes the other.
        /// </summary>
        public List<OrderZhuoTaiDish> GetOrderZhuoTaiDishesBaseZhuoTaiExtra(string orderZhuoTaiID, bool isSongDan)
        {
            List<OrderZhuoTaiDish> resultList = new List<OrderZhuoTaiDish>();

            resultList = EntityTool.GetEntityList<OrderZhuoTaiDish>("OrderZhuoTaiID='" + EscapeSql(orderZhuoTaiID) + "' AND  " + (isSongDan ? "DishStatusID = 1" : "DishStatusID <> 1"), "", "DishStatusID desc,AddTime,Memo5");


            return resultList;
        }

        /// <summary>
        /// Returns only top-level dishes: IFNULL turns a null ParentID into '' so both null and
        /// empty parents pass. The inner join drops any ordered dish whose DishID has no BaseDish
        /// row, and it adds BaseDish.ChangePrice to each returned entity.
        /// </summary>
        public List<OrderZhuoTaiDish> GetOrderZhuoTaiDishesBaseZhuoTaiWithoutPeiCai(string orderZhuoTaiID)
        {
            List<OrderZhuoTaiDish> resultList = new List<OrderZhuoTaiDish>();

            // GetEntityListExtra takes a complete statement, unlike GetEntityList's
            // condition/order pair, because the join and the extra column cannot be expressed as a
            // plain WHERE.
            resultList = EntityTool.GetEntityListExtra<OrderZhuoTaiDish>("SELECT OrderZhuoTaiDish.*,BaseDish.ChangePrice FROM OrderZhuoTaiDish INNER JOIN BaseDish ON BaseDish.UID = OrderZhuoTaiDish.DishID  where OrderZhuoTaiDish.OrderZhuoTaiID='" + EscapeSql(orderZhuoTaiID) + "' AND IFNULL(ParentID,'') = '' order by OrderZhuoTaiDish.DishStatusID desc,OrderZhuoTaiDish.AddTime,OrderZhuoTaiDish.Memo5");


            return resultList;
        }

        /// <summary>
        /// Top-level detail rows of one package dish, with child rows excluded by the same
        /// IFNULL(ParentID,'') test used for ordered dishes.
        /// </summary>
        public List<OrderPackageDishDetail> GetOrderPackageDishesOrderZhuoTaiDishWithoutPeiCai(string orderZhuoTaiDishID)
        {
            List<OrderPackageDishDetail> resultList = new List<OrderPackageDishDetail>();

            resultList = EntityTool.GetEntityList<OrderPackageDishDetail>("OrderZhuoTaiDishID='" + EscapeSql(orderZhuoTaiDishID) + "' AND IFNULL(ParentID,'') = ''", "", "DishStatusID desc,AddTime,Memo5");


            return resultList;
        }

        /// <summary>
        /// Archived dishes are grouped by OrderZhuoTaiID first, then by AddTime and Memo5. Status
        /// is not part of this sort.
        /// </summary>
        public List<HisOrderZhuoTaiDish> GetHisOrderZhuoTaiDishes(string orderID)
        {
            List<HisOrderZhuoTaiDish> resultList = new List<HisOrderZhuoTaiDish>();

            resultList = EntityTool.GetEntityList<HisOrderZhuoTaiDish>("OrderID='" + EscapeSql(orderID) + "'", "", "OrderZhuoTaiID,AddTime,Memo5");


            return resultList;
        }
        /// <summary>
        /// The object created here is discarded. The caller receives GetEntity's result for the
        /// matching UID.
        /// </summary>
        public OrderZhuoTaiDish GetOrderZhuoTaiDish(string orderDishID)
        {
            OrderZhuoTaiDish obj = new OrderZhuoTaiDish();

            obj = EntityTool.GetEntity<OrderZhuoTaiDish>("UID='" + EscapeSql(orderDishID) + "'", "");

            return obj;

        }
        /// <summary>
        /// Looks up one package detail row by its own UID, as opposed to the detail lists keyed by
        /// the parent dish.
        /// </summary>
        public OrderPackageDishDetail GetOrderPackageDishDetail(string orderPackageDishID)
        {
            OrderPackageDishDetail obj = new OrderPackageDishDetail();

            obj = EntityTool.GetEntity<OrderPackageDishDetail>("UID ='" + EscapeSql(orderPackageDishID) + "'");


            return obj;

        }
        /// <summary>
        /// Archived payment rows marked IsValid = 1, enriched with the subject's IfShiShou and its
        /// type name and ID. The inner join drops rows whose CWKMID has no BaseCaiWuKeMu entry. The
        /// left join keeps subjects without a type, leaving CWKMTypeName and CWKMTypeID empty. Rows
        /// are sorted by JieSuanOrder, then by the subject's DisplayOrder.
        /// </summary>
        public List<HisOrderJieSuan> GetHisOrderJieSuanList(string orderID)
        {
            List<HisOrderJieSuan> resultList = new List<HisOrderJieSuan>();

            resultList = EntityTool.GetEntityListExtra<HisOrderJieSuan>("SELECT HisOrderJieSuan.*,BaseCaiWuKeMu.IfShiShou,BaseCaiWuKeMuType.Name as CWKMTypeName,BaseCaiWuKeMuType.UID as CWKMTypeID FROM HisOrderJieSuan with(nolock) INNER JOIN BaseCaiWuKeMu with(nolock) ON HisOrderJieSuan.CWKMID = BaseCaiWuKeMu.UID LEFT JOIN BaseCaiWuKeMuType ON BaseCaiWuKeMu.CWKMTypeID =BaseCaiWuKeMuType.UID WHERE HisOrderJieSuan.OrderID='" + EscapeSql(orderID) + "' AND HisOrderJieSuan.IsValid = 1 ORDER BY HisOrderJieSuan.JieSuanOrder,BaseCaiWuKeMu.DisplayOrder");

            return resultList;
        }


        /// <summary>
        /// Finds the child dish row that hangs under an ordered dish (ParentID) and refers to a
        /// given base dish (DishID).
        /// </summary>
        public OrderZhuoTaiDish GetPeiDish(string orderDishID, string peiDishID)
        {
            OrderZhuoTaiDish obj = new OrderZhuoTaiDish();

            obj = EntityTool.GetEntity<OrderZhuoTaiDish>("ParentID='" + EscapeSql(orderDishID) + "' AND DishID = '" + EscapeSql(peiDishID) + "'", "");

            return obj;

        }

        /// <summary>
        /// Package-detail counterpart of GetPeiDish: the same ParentID plus DishID lookup against
        /// OrderPackageDishDetail.
        /// </summary>
        public OrderPackageDishDetail GetPakagePeiDish(string orderDishID, string peiDishID)
        {
            OrderPackageDishDetail obj = new OrderPackageDishDetail();

            obj = EntityTool.GetEntity<OrderPackageDishDetail>("ParentID='" + EscapeSql(orderDishID) + "' AND DishID = '" + EscapeSql(peiDishID) + "'", "");

            return obj;

        }

        /// <summary>
        /// 根据当前时间获取应该应用的整单优惠方式 
        /// </summary>
        /// <param name="orderInfo"></param>
        /// <returns></returns>
        public OrderZheKou GetNewAutoZheKouObj(OrderInfo orderInfo)
        {
            // The template ID comes from ZheKouHandler. A missing template ends the method with
            // null, so callers must handle null.
            String ZKID = ZheKouHandler.Instance.GetAutoZheKouID();
            BaseZheKouTemplate zkObj = BaseDataHandler.Instance.GetBaseZheKou(ZKID);
            if (object.Equals(null, zkObj))
            {
                return null;
            }
            DateTime dtNow = System.DateTime.Now;
            // Builds the discount row in memory only. Nothing here writes it to the database.
            OrderZheKou objOrderZheKou = new OrderZheKou();
            objOrderZheKou.UID = System.Guid.NewGuid().ToString("N");
            objOrderZheKou.StoreID = UserManager.CurrentStoreID;
            objOrderZheKou.OrderID = orderInfo.UID;
            objOrderZheKou.OrderCode = orderInfo.OrderCode;
            objOrderZheKou.ZKID = zkObj.UID;
            objOrderZheKou.ZKName = zkObj.TempName;
            objOrderZheKou.ZKZiDingYi = decimal.Zero;
            // ZheKouType starts at 0. NeedMember is tested first, so a template with both
            // NeedMember and IsHuiYuanPrice set gets the Member type, never HuiYuanJia.
            objOrderZheKou.ZheKouType = 0;
            if (zkObj.NeedMember)
            {
                objOrderZheKou.ZheKouType = Convert.ToByte(ZheKouType.Member);
            }
            else if (zkObj.IsHuiYuanPrice)
            {
                objOrderZheKou.ZheKouType = Convert.ToByte(ZheKouType.HuiYuanJia);
            }
            objOrderZheKou.AddUser = UserManager.CurrentUserID;
            objOrderZheKou.AddUserName = UserManager.CurrentUserName;
            objOrderZheKou.ShouQuanRenID = "";
            // AddTime and UpdateTime share one captured DateTime so the two stamps are identical.
            objOrderZheKou.AddTime = dtNow;
            objOrderZheKou.UpdateUser = UserManager.CurrentUserID;
            objOrderZheKou.UpdateTime = dtNow;
            objOrderZheKou.ZheKouSource = Convert.ToInt32(OrderZhekouSource.SystemChoice);
            // BAK2 is set to an empty string. GetOrderZheKou only skips rows whose BAK2 is '0', so
            // a row built here and stored as-is would be found by that reader.
            objOrderZheKou.BAK1 = "1";
            objOrderZheKou.BAK2 = "";
            objOrderZheKou.AttachZheKouID = "";
            return objOrderZheKou;
        }

        /// <summary>
        /// Blank or whitespace IDs return null without touching the database. Otherwise the result
        /// is GetEntity's answer for the UID.
        /// </summary>
        public OrderInfo GetOrderInfo(string orderID)
        {
            if (String.IsNullOrWhiteSpace(orderID))
            {
                return null;
            }
            OrderInfo obj = new OrderInfo();

            obj = EntityTool.GetEntity<OrderInfo>("UID = '" + EscapeSql(orderID) + "'", "");

            return obj;
        }

        /// <summary>
        /// Same guard as GetOrderInfo, applied to the archived order table.
        /// </summary>
        public HisOrderInfo GetHisOrderInfo(string orderID)
        {
            if (String.IsNullOrWhiteSpace(orderID))
            {
                return null;
            }
            return EntityTool.GetEntity<HisOrderInfo>("UID = '" + EscapeSql(orderID) + "'", "");
        }


        /// <summary>
        /// Picks the current user's latest open quick-service order and returns it with its
        /// OrderZhuoTai, top-level dishes, discount and payments. If no order qualifies, Data is
        /// null but CompleteSuccess is still true.
        /// </summary>
        public HandleResult GetLastOrderInfo()
        {
            HandleResult result = new HandleResult();

            // Candidates are orders the user added and nobody has settled yet, or orders the user
            // is settling. The query excludes the held orders marked Memo 'G', takeaway orders and
            // four external sources. Only orders whose OrderZhuoTai has an empty or '0' ZhuoTaiID
            // qualify. The sort puts higher FanJieSuanNum first and then the newest OrderZhuoTai,
            // so First() prefers an order that has been reopened.
            List<OrderInfo> orderList = EntityTool.GetEntityListExtra<OrderInfo>("SELECT OrderInfo.* FROM OrderInfo INNER JOIN OrderZhuoTai ON OrderInfo.UID = OrderZhuoTai.OrderID  WHERE ((OrderInfo.AddUser = '" + UserManager.CurrentUserID + "' AND OrderInfo.JieSuanUserID = '') OR OrderInfo.JieSuanUserID = '" + UserManager.CurrentUserID + "') AND OrderInfo.Memo <> 'G' AND OrderInfo.IsWaiMai <> 1 AND OrderInfo.Source <> " + Convert.ToInt32(OrderSource.FWY).ToString() + "  AND OrderInfo.Source <> " + Convert.ToInt32(OrderSource.SZ).ToString() + " AND OrderInfo.Source <> " + Convert.ToInt32(OrderSource.HGMall).ToString() + " AND OrderInfo.Source <> " + Convert.ToInt32(OrderSource.ZJMall).ToString() + "  AND (OrderZhuoTai.ZhuoTaiID = '' OR OrderZhuoTai.ZhuoTaiID = '0')  ORDER BY OrderInfo.FanJieSuanNum DESC,OrderZhuoTai.AddTime DESC").Distinct().ToList();

            result.CompleteSuccess = true;
            if (orderList.Count > 0)
            {
                OrderInfo objOrderInfo = orderList.First();
                // Stale-order refresh and automatic discount run only for orders never reopened
                // (FanJieSuanNum of 0 or less). A reopened order is returned exactly as stored.
                if (objOrderInfo.FanJieSuanNum <= 0)
                {
                    DateTime dtBaseMinTime = CanBieHandler.Instance.GetCanBieStartTimeToday();
                    // An order added before today's meal-period start is moved into the current
                    // period: its AddTime becomes now and it receives a freshly generated
                    // OrderCode. Both values are changed in memory first so the returned object
                    // matches the database.
                    if (objOrderInfo.AddTime.CompareTo(dtBaseMinTime) < 0)
                    {
                        //把订单的时间更改为当前时间，保证不超过系统时间
                        objOrderInfo.AddTime = DateTime.Now;
                        //同时更新订单号
                        objOrderInfo.OrderCode = Com.Dalvedex.Business.QianTai.GenOrderCode();
                        List<string> updateSqlList = new List<string>();
                        // The AddTime literal uses the same yyyy-MM-ddTHH:mm:ss text as the other
                        // queries. The 'T' is not a format specifier, so .NET copies it into the
                        // string unchanged.
                        updateSqlList.Add("UPDATE OrderInfo SET AddTime = '" + (objOrderInfo.AddTime.ToString("yyyy-MM-ddTHH:mm:ss")) + "',OrderCode = '" + objOrderInfo.OrderCode + "' WHERE UID = '" + objOrderInfo.UID + "'");
                        updateSqlList.Add("UPDATE OrderZhuoTai SET AddTime = '" + (System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")) + "' WHERE OrderID = '" + objOrderInfo.UID + "'");
                        // Both updates go to ExecuteBatch together, and the OrderZhuoTai rows of
                        // the order also get the current time. The batch's return value is not
                        // checked here.
                        DataManager.Instance.ExecuteBatch(updateSqlList);
                    }
                    //自动应用整单优惠
                    String autoZheKouID = ZheKouHandler.Instance.GetAutoZheKouID();
                    // The discount is applied only when an automatic template ID is configured and
                    // BaseDataHandler can still resolve it. This repeats the checks
                    // GetNewAutoZheKouObj makes, but the write here goes through
                    // ZheKouHandler.ApplyZheKou.
                    if (!String.IsNullOrWhiteSpace(autoZheKouID))
                    {
                        BaseZheKouTemplate objZK = BaseDataHandler.Instance.GetBaseZheKou(autoZheKouID);
                        if (!object.Equals(null, objZK))
                        {
                            ZheKouHandler.Instance.ApplyZheKou(objOrderInfo.UID, autoZheKouID, -1, "", Convert.ToInt32(OrderZhekouSource.SystemChoice));
                        }
                    }
                }
                // Index 0 is always present here because the order query inner-joins OrderZhuoTai,
                // so the chosen order has at least one such row. Rows come back by AddTime, so
                // this is the earliest one.
                OrderZhuoTai objOrderZhuoTai = GetOrderZhuoTais(objOrderInfo.UID)[0];
                List<OrderZhuoTaiDish> dishList = GetOrderZhuoTaiDishesBaseZhuoTaiWithoutPeiCai(objOrderZhuoTai.UID);

                // When IsDianCaiBySequence is "1", the default status-first sort is replaced by
                // newest-first AddTime order. OrderByDescending is stable, so dishes with equal
                // AddTime keep their earlier relative order.
                if (string.Equals(Settings.GetSystemConfig("IsDianCaiBySequence", "0"), "1"))
                {
                    dishList = dishList.OrderByDescending(p => p.AddTime).ToList();
                }
                // Discount and payments are read from the database after any ApplyZheKou call
                // above, so they include what that call stored. objOrderInfo itself is not
                // re-read.
                OrderZheKou objOrderZheKou = GetOrderZheKou(objOrderInfo.UID);
                List<OrderJieSuan> jieSuanList = GetOrderJieSuanList(objOrderInfo.UID);
                // The anonymous object's property names (orderInfo, zhuoTai, dishList,
                // orderZhekou, jieSuanList) form the payload shape. GetOrderRelatedInfo produces
                // the same shape.
                result.Data = new { orderInfo = objOrderInfo, zhuoTai = objOrderZhuoTai, dishList = dishList, orderZhekou = objOrderZheKou, jieSuanList = jieSuanList };
            }
            else
            {
                result.Data = null;
            }

            return result;

        }


        /// <summary>
        /// Builds the same payload as GetLastOrderInfo for a known order ID, without the stale-time
        /// refresh or the automatic discount.
        /// </summary>
        public HandleResult GetOrderRelatedInfo(string orderID)
        {
            HandleResult result = new HandleResult();
            // Only a blank ID counts as a failure. An ID that matches no order returns success
            // with null Data, so callers must check Data, not just CompleteSuccess.
            if (String.IsNullOrWhiteSpace(orderID))
            {
                result.SetFail("未获取到订单号");
                return result;
            }

            OrderInfo objOrderInfo = EntityTool.GetEntity<OrderInfo>("UID = '" + EscapeSql(orderID) + "'", "");
            if (object.Equals(null, objOrderInfo))
            {
                result.CompleteSuccess = true;
                result.Data = null;
                return result;
            }
            // Unlike GetLastOrderInfo, the order query here does not join OrderZhuoTai. Indexing
            // [0] therefore requires the order to own at least one OrderZhuoTai row.
            OrderZhuoTai objOrderZhuoTai = GetOrderZhuoTais(objOrderInfo.UID)[0];
            List<OrderZhuoTaiDish> dishList = GetOrderZhuoTaiDishesBaseZhuoTaiWithoutPeiCai(objOrderZhuoTai.UID);

            OrderZheKou objOrderZheKou = GetOrderZheKou(objOrderInfo.UID);
            List<OrderJieSuan> jieSuanList = GetOrderJieSuanList(objOrderInfo.UID);
            result.CompleteSuccess = true;
            result.Data = new { orderInfo = objOrderInfo, zhuoTai = objOrderZhuoTai, dishList = dishList, orderZhekou = objOrderZheKou, jieSuanList = jieSuanList };
            return result;
        }


        /// <summary>
        /// 获取订单下的座台信息
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public List<OrderZhuoTai> GetOrderZhuoTais(string orderID)
        {
            // Blank IDs give null instead of an empty list. Callers that index the result, as the
            // two payload builders do, rely on a real ID.
            if (String.IsNullOrWhiteSpace(orderID))
            {
                return null;
            }

            List<OrderZhuoTai> resultList = new List<OrderZhuoTai>();
            // Rows are sorted by AddTime, so element 0 is the earliest OrderZhuoTai row of the
            // order.
            resultList = EntityTool.GetEntityList<OrderZhuoTai>("OrderID = '" + EscapeSql(orderID) + "'", "", "AddTime");
            return resultList;
        }

        /// <summary>
        /// Archived OrderZhuoTai rows for an order, with no explicit sort. A blank ID returns null.
        /// </summary>
        public List<HisOrderZhuoTai> GetHisOrderZhuoTais(string orderID)
        {
            if (String.IsNullOrWhiteSpace(orderID))
            {
                return null;
            }

            return EntityTool.GetEntityList<HisOrderZhuoTai>("OrderID = '" + EscapeSql(orderID) + "'");
        }

        /// <summary>
        /// Both IDs must be non-blank, otherwise the method returns null before querying. The pair
        /// identifies one OrderZhuoTai row.
        /// </summary>
        public OrderZhuoTai GetOrderZhuoTai(String orderID, String zhuoTaiID)
        {
            if (String.IsNullOrWhiteSpace(orderID) || String.IsNullOrWhiteSpace(zhuoTaiID))
            {
                return null;
            }

            OrderZhuoTai resultObj = new OrderZhuoTai();
            resultObj = EntityTool.GetEntity<OrderZhuoTai>("OrderID = '" + EscapeSql(orderID) + "' AND ZhuoTaiID = '" + EscapeSql(zhuoTaiID) + "'", "");
            return resultObj;
        }

        /// <summary>
        /// Looks up an OrderZhuoTai by its own UID. Blank IDs return null.
        /// </summary>
        public OrderZhuoTai GetOrderZhuoTaiBaseUID(String orderZhuoTaiID)
        {
            if (String.IsNullOrWhiteSpace(orderZhuoTaiID))
            {
                return null;
            }

            OrderZhuoTai resultObj = new OrderZhuoTai();
            resultObj = EntityTool.GetEntity<OrderZhuoTai>("UID = '" + EscapeSql(orderZhuoTaiID) + "'", "");
            return resultObj;
        }
        /// <summary>
        /// Returns the order's discount row whose BAK2 is anything except '0'. Rows with BAK2 '0'
        /// are treated as absent.
        /// </summary>
        public OrderZheKou GetOrderZheKou(string orderID)
        {
            if (String.IsNullOrWhiteSpace(orderID))
            {
                return null;
            }
            OrderZheKou resultObj = new OrderZheKou();
            resultObj = EntityTool.GetEntity<OrderZheKou>("OrderID = '" + EscapeSql(orderID) + "' AND BAK2 <> '0'", "");
            return resultObj;
        }

        /// <summary>
        /// Child rows of an ordered dish. A blank parent ID returns null. For a real ID, IFNULL
        /// only stops rows with a null ParentID from being compared as null.
        /// </summary>
        public List<OrderZhuoTaiDish> GetPeiCaiDishesRelatedOrder(String parentDishID)
        {
            if (String.IsNullOrWhiteSpace(parentDishID))
            {
                return null;
            }

            List<OrderZhuoTaiDish> resultList = new List<OrderZhuoTaiDish>();
            resultList = EntityTool.GetEntityList<OrderZhuoTaiDish>("IFNULL(ParentID,'') ='" + EscapeSql(parentDishID) + "'");
            return resultList;

        }

        /// <summary>
        /// Package-detail counterpart of GetPeiCaiDishesRelatedOrder, with the same null-on-blank
        /// rule.
        /// </summary>
        public List<OrderPackageDishDetail> GetPackagePeiCaiDishesRelatedOrder(String parentDishID)
        {
            if (String.IsNullOrWhiteSpace(parentDishID))
            {
                return null;
            }

            List<OrderPackageDishDetail> resultList = new List<OrderPackageDishDetail>();
            resultList = EntityTool.GetEntityList<OrderPackageDishDetail>("IFNULL(ParentID,'') ='" + EscapeSql(parentDishID) + "'");
            return resultList;

        }

        /// <summary>
        /// Reads the parent dish through the shared instance and returns zero when it is missing.
        /// Otherwise the amount comes entirely from QianTai.GetPeiCaiMoney applied to that dish
        /// row.
        /// </summary>
        public decimal GetPeiCaiDishesTotalMoney(String parentDishID)
        {
            OrderZhuoTaiDish parentDishObj = Instance.GetOrderZhuoTaiDish(parentDishID);
            if (parentDishObj == null)
            {
                return decimal.Zero;
            }
            return QianTai.GetPeiCaiMoney(parentDishObj);
        }

        /// <summary>
        /// True when at least one IsValid = 1 payment row exists for the order. It loads the rows
        /// and counts them.
        /// </summary>
        public bool HasAddJieSuan(string orderID)
        {
            List<OrderJieSuan> list = EntityTool.GetEntityList<OrderJieSuan>("OrderID ='" + EscapeSql(orderID) + "' AND IsValid = 1");
            return list.Count > 0;
        }

        /// <summary>
        /// Filters the order's valid payment rows to those whose settlement name parses as an
        /// E_MOBILE_PAY_TYPE member.
        /// </summary>
        public List<OrderJieSuan> GetOrderJieSuanMobileList(String orderID)
        {
            List<OrderJieSuan> resultList0 = EntityTool.GetEntityListExtra<OrderJieSuan>("SELECT OrderJieSuan.*,BaseCaiWuKeMuType.Name as CWKMTypeName FROM OrderJieSuan with(nolock) INNER JOIN BaseCaiWuKeMu with(nolock) ON OrderJieSuan.CWKMID = BaseCaiWuKeMu.UID LEFT JOIN BaseCaiWuKeMuType ON BaseCaiWuKeMu.CWKMTypeID =BaseCaiWuKeMuType.UID WHERE OrderJieSuan.OrderID='" + EscapeSql(orderID) + "' AND OrderJieSuan.IsValid = 1 ORDER BY OrderJieSuan.JieSuanOrder,BaseCaiWuKeMu.DisplayOrder");

            List<OrderJieSuan> resultList = new List<OrderJieSuan>();
            foreach (OrderJieSuan tempOjs in resultList0)
            {
                string settlementType = "";
                // The type name takes precedence. The subject's own CWKMName is used only when the
                // row's subject has no type name.
                if (string.IsNullOrWhiteSpace(tempOjs.CWKMTypeName))
                {
                    settlementType = tempOjs.CWKMName;
                }
                else
                {
                    settlementType = tempOjs.CWKMTypeName;
                }
                // Enum.TryParse without ignoreCase is case-sensitive, so the name must match a
                // member's spelling exactly. It also accepts numeric strings. Rows that fail to
                // parse are dropped, and the relative order of the query is preserved.
                if (Enum.TryParse(settlementType, out E_MOBILE_PAY_TYPE ePayType))
                {
                    resultList.Add(tempOjs);
                }
            }

            return resultList;

        }
        /// <summary>
        /// Valid payment rows with the subject's type name joined in, sorted by JieSuanOrder and
        /// then the subject's DisplayOrder. GetLastOrderInfo, GetOrderRelatedInfo and
        /// GetOrderJieSuanListExtra all use this.
        /// </summary>
        public List<OrderJieSuan> GetOrderJieSuanList(string orderID)
        {
            List<OrderJieSuan> resultList = new List<OrderJieSuan>();
            resultList = EntityTool.GetEntityListExtra<OrderJieSuan>("SELECT OrderJieSuan.*,BaseCaiWuKeMuType.Name as CWKMTypeName FROM OrderJieSuan with(nolock) INNER JOIN BaseCaiWuKeMu with(nolock) ON OrderJieSuan.CWKMID = BaseCaiWuKeMu.UID LEFT JOIN BaseCaiWuKeMuType ON BaseCaiWuKeMu.CWKMTypeID =BaseCaiWuKeMuType.UID WHERE OrderJieSuan.OrderID='" + EscapeSql(orderID) + "' AND OrderJieSuan.IsValid = 1 ORDER BY OrderJieSuan.JieSuanOrder,BaseCaiWuKeMu.DisplayOrder");
            return resultList;

        }

        /// <summary>
        /// Runs the same SQL text as the overload above, but passes the caller's IDbCommand to
        /// EntityTool so the read uses that command.
        /// </summary>
        public List<OrderJieSuan> GetOrderJieSuanList(System.Data.IDbCommand cmd, string orderID)
        {   
            string sql = "SELECT OrderJieSuan.*,BaseCaiWuKeMuType.Name as CWKMTypeName FROM OrderJieSuan with(nolock) INNER JOIN BaseCaiWuKeMu with(nolock) ON OrderJieSuan.CWKMID = BaseCaiWuKeMu.UID LEFT JOIN BaseCaiWuKeMuType ON BaseCaiWuKeMu.CWKMTypeID =BaseCaiWuKeMuType.UID WHERE OrderJieSuan.OrderID='" + EscapeSql(orderID) + "' AND OrderJieSuan.IsValid = 1 ORDER BY OrderJieSuan.JieSuanOrder,BaseCaiWuKeMu.DisplayOrder";
            return EntityTool.GetEntityListExtra<OrderJieSuan>(cmd, sql);

        }

        /// <summary>
        /// Delegates directly to GetOrderJieSuanList(string) and adds no filtering of its own.
        /// </summary>
        public List<OrderJieSuan> GetOrderJieSuanListExtra(String orderID)
        {
            return GetOrderJieSuanList(orderID);
        }

        /// <summary>
        /// Fetches one payment row by UID with the type name joined in. The row must have IsValid =
        /// 1 to be returned.
        /// </summary>
        public OrderJieSuan GetOrderJieSuan(String jieSuanID)
        {
            return EntityTool.GetEntityExtra<OrderJieSuan>("SELECT OrderJieSuan.*,BaseCaiWuKeMuType.Name as CWKMTypeName FROM OrderJieSuan with(nolock) INNER JOIN BaseCaiWuKeMu with(nolock) ON OrderJieSuan.CWKMID = BaseCaiWuKeMu.UID LEFT JOIN BaseCaiWuKeMuType ON BaseCaiWuKeMu.CWKMTypeID =BaseCaiWuKeMuType.UID WHERE OrderJieSuan.UID='" + EscapeSql(jieSuanID) + "' AND OrderJieSuan.IsValid = 1");
        }
        /// <summary>
        /// 获取当前挂单
        /// </summary>
        public List<Dictionary<string, object>> FindGuaDan()
        {

            // Held orders are those with Memo 'G', listed oldest first. The left join yields one
            // entry per OrderZhuoTai row of an order, with a null ZhuoTaiName when an order has
            // none.
            List<Dictionary<string, object>> resultList = EntityTool.ToDictionaryList("select OrderInfo.*,OrderZhuoTai.ZhuoTaiName from OrderInfo left join OrderZhuoTai on OrderInfo.UID = OrderZhuoTai.OrderID where  OrderInfo.Memo='G' order by OrderInfo.AddTime asc");

            return resultList;
        }

        /// <summary>
        /// Counts open, non-takeaway orders that were never reopened, plus reopened ones being
        /// settled by the current user.
        /// </summary>
        public int GetNonCompleteOrderCount(bool isDinner)
        {
            // COUNT(OrderInfo.UID) counts joined rows, so an order with two OrderZhuoTai rows adds
            // two to the total.
            string sql = "SELECT COUNT(OrderInfo.UID) C FROM OrderInfo with(nolock) INNER JOIN OrderZhuoTai with(nolock) ON OrderZhuoTai.OrderID = OrderInfo.UID WHERE OrderInfo.IsWaiMai = 0 AND (OrderInfo.FanJieSuanNum = 0 OR JieSuanUserID = '" + UserManager.CurrentUserID + "')";
            // With isDinner set, only orders attached to a real ZhuoTaiID are counted. Otherwise
            // held orders (Memo 'G') are left out and ZhuoTaiID is not checked.
            if (isDinner)
            {
                sql = sql + " AND OrderZhuoTai.ZhuoTaiID <> '' ";
            }
            else
            {
                sql = sql + " AND OrderInfo.Memo <> 'G'";
            }


            return Convert.ToInt32(DataManager.Instance.ExecuteScalar(sql));
        }

        /// <summary>
        /// Returns zero for a blank or unknown order. Otherwise it returns OrderZheKouMoney plus
        /// OrderYouMianMoney, passed through the money formatter; for example, 5 plus 2.5 gives 7.5
        /// before formatting.
        /// </summary>
        public decimal GetYouHuiMoney(String orderID)
        {
            OrderInfo orderinfo = GetOrderInfo(orderID);
            if (object.Equals(null, orderinfo))
            {
                return decimal.Zero;
            }
            return Formatter.GetMoneyFormatter(orderinfo.OrderZheKouMoney + orderinfo.OrderYouMianMoney);
        }

        /// <summary>
        /// Sums ShiShouMoney over the order's valid payment rows. IFNULL turns the SQL NULL from an
        /// empty set into 0, so an order with no payments yields 0 instead of a conversion error.
        /// </summary>
        public decimal GetPaidMoney(OrderInfo orderInfo)
        {
            String strSql = "SELECT IFNULL(SUM(ShiShouMoney),0) as sum FROM OrderJieSuan with(nolock) WHERE OrderID = '" + EscapeSql(orderInfo.UID) + "' AND IsValid = 1";
            return Convert.ToDecimal(DataManager.Instance.ExecuteScalar(strSql));
        }

        public decimal GetLeftMoney(OrderInfo orderInfo)
        {
            // Remaining amount is OrderShiJiMoney minus the paid sum; for example, 100 minus 60
            // gives 40. Nothing clamps the result, so it turns negative when payments exceed the
            // amount.
            return Formatter.GetMoneyFormatter(orderInfo.OrderShiJiMoney - GetPaidMoney(orderInfo));
        }

        /// <summary>
        /// Resolves which dishes a pre-verified coupon may redeem. The platform mapping is found by
        /// DealID equal to skuid and PlatformType equal to couponType, and only the first match is
        /// used.
        /// </summary>
        public HandleResult GetPrepositiveCouponRelatedDish(string skuid, int couponType)
        {
            HandleResult handleResult = new HandleResult();
            List<BaseDishPlatform> platformList = BaseDataHandler.Instance.GetBaseDishPlatformList().Where(o => string.Equals(o.DealID, skuid) && o.PlatformType == couponType).ToList();
            if (platformList.Count <= 0)
            {
                // With no mapping, a fallback temporary dish is offered only when
                // IsAllowTempDishForCoupon is "1". With any other value, the untouched result
                // object is returned as-is.
                if (Settings.GetSystemConfig("IsAllowTempDishForCoupon", "0") == "1")
                {
                    // The fallback must be a temporary dish with the fixed name shown. The dish
                    // whose UID is the store ID followed by "11111" is excluded; for store 12 that
                    // is "1211111".
                    List<BaseDish> tempDishResult = BaseDataHandler.Instance.GetBaseDishList().Where(o => string.Equals(o.DishName, "验券临时菜") && o.IsTemp && !string.Equals(o.UID, UserManager.CurrentStoreID.ToString() + "11111")).ToList();
                    if (tempDishResult.Count <= 0)
                    {
                        handleResult.SetFail("请先维护【验券临时菜】");
                        return handleResult;
                    }
                    // The IsTemp filter above already guarantees this test. Only element 0 of the
                    // matches is used.
                    if (tempDishResult[0].IsTemp)
                    {

                        // The two engines return different payloads. The non-SQL Server path
                        // returns BaseDish entities from the cached list. The SQL Server path
                        // returns the deserialized JSON of a query that also carries the dish's
                        // TypeName.
                        if (!DataManager.UsingSqlServer)
                        {
                            List<BaseDish> tempDishList = BaseDataHandler.Instance.GetBaseDishList().Where(o => o.UID.Equals(tempDishResult[0].UID)).ToList();
                            handleResult.CompleteSuccess = true;
                            handleResult.Data = tempDishList;
                        }
                        else
                        {
                            String strSql = "SELECT BaseDish.*,BaseDishType.TypeName FROM BaseDish with(nolock) INNER JOIN BaseDishType with(nolock) ON BaseDish.TypeID = BaseDishType.UID WHERE BaseDish.UID='" + tempDishResult[0].UID + "'";
                            string result = JavaScriptInterop.Instance.executeQuery(strSql);
                            handleResult.CompleteSuccess = true;
                            handleResult.Data = JsonTool.Deserialize<object>(result);
                        }

                    }
                }

                return handleResult;
            }

            List<Dictionary<String, Object>> dataList = new List<Dictionary<String, Object>>();
            BaseDishPlatform platformRecord = platformList.First();
            // Memo1 "1" allows a mapping to list several dishes. Every BaseDish whose UID appears
            // in the comma-separated DishUIDs is returned, and the single-dish checks below are
            // skipped.
            if (platformRecord.Memo1 != null && platformRecord.Memo1.Equals("1"))
            {
                string[] dishIDArray = platformRecord.DishUIDs.Split(new[] { ',' }, StringSplitOptions.None);
                List<BaseDish> dishList = BaseDataHandler.Instance.GetBaseDishList().Where(o => dishIDArray.Contains(o.UID)).ToList();
                for (int i = 0; i < dishList.Count; i++)
                {
                    BaseDish tempDish = dishList[i];
                    Dictionary<String, Object> tempDishAttr = tempDish.ToDictionary();
                    // IfSelect is true only for a package dish that has at least one
                    // BasePackageDish entry with IfSelect set. Non-package dishes always get
                    // false.
                    tempDishAttr.Add("IfSelect", tempDish.IsPackage && BaseDataHandler.Instance.GetBasePackageDishList().Any(d => string.Equals(d.PackageID, tempDish.UID) && d.IfSelect));
                    dataList.Add(tempDishAttr);
                }
                handleResult.CompleteSuccess = true;
                handleResult.Data = dataList;
                return handleResult;
            }
            // Without the Memo1 flag, a mapping by dish type is rejected. A DishUIDs list with two
            // or more entries (for example "A,B") is also rejected, with the same message.
            if (platformRecord.DishTypeUIDs != null && !"".Equals(platformRecord.DishTypeUIDs))
            {
                handleResult.SetFail("前置验券仅支持单个菜品");
                return handleResult;
            }
            if (platformRecord.DishUIDs != null && !"".Equals(platformRecord.DishUIDs) && platformRecord.DishUIDs.Split(new[] { ',' }, StringSplitOptions.None).Length > 1)
            {
                handleResult.SetFail("前置验券仅支持单个菜品");
                return handleResult;
            }
            // Matching compares the whole DishUIDs string with each UID, which is a single ID
            // after the checks above. An empty DishUIDs matches nothing and returns success with
            // an empty list.
            List<BaseDish> tempDishListAll = BaseDataHandler.Instance.GetBaseDishList().Where(o => o.UID.Equals(platformRecord.DishUIDs)).ToList();
            for (int index = 0; index < tempDishListAll.Count; index++)
            {
                BaseDish tempDish = tempDishListAll[index];
                Dictionary<String, Object> tempDishAttr = tempDish.ToDictionary();
                tempDishAttr.Add("IfSelect", tempDish.IsPackage && BaseDataHandler.Instance.GetBasePackageDishList().Any(d => string.Equals(d.PackageID, tempDish.UID) && d.IfSelect));
                dataList.Add(tempDishAttr);
            }
            handleResult.CompleteSuccess = true;
            handleResult.Data = dataList;

            return handleResult;
        }

        public String GetPrinterState()
        {
            // Returns Printer.GetPrintersStatus unchanged, with no extra work.
            return Printer.GetPrintersStatus();

        }

        /// <summary>
        /// Lists print history for one meal-period day, with optional printer, content and status
        /// filters, newest first.
        /// </summary>
        public HandleResult GetPrintHistory(String selectedDateString, String printerID, String printContent, String printerState)
        {
            HandleResult result = new HandleResult();
            // Convert.ToDateTime parses with the current culture and throws on text it cannot
            // read.
            DateTime selectedDate = Convert.ToDateTime(selectedDateString);
            // Fails early when the meal-period setup gives no interval for the date. Both bounds
            // of the range are inclusive.
            if (!CanBieHandler.Instance.GetDayIntervalBaseCanBie(selectedDate, out DateTime tempStart, out DateTime tempEnd))
            {
                result.SetFail("请先设置餐别");
                return result;
            }
            String strCondition = " AddTime>= '" + tempStart.ToString("yyyy-MM-ddTHH:mm:ss") + "' and AddTime <='" + tempEnd.ToString("yyyy-MM-ddTHH:mm:ss") + "'";

            if (!String.IsNullOrEmpty(printerID))
            {
                strCondition = strCondition + " and PrinterID = '" + EscapeSql(printerID) + "'";

            }

            if (!String.IsNullOrEmpty(printContent))
            {
                // Content matches as a substring because the escaped text is wrapped in %
                // wildcards.
                strCondition = strCondition + " and PrintContent like '%" + EscapeSql(printContent) + "%'";
            }

            // The status value "9" disables the status filter. Any other value, including null or
            // empty, is compared to PrintStatus as a literal.
            if (!string.Equals(printerState, "9"))
            {
                strCondition = strCondition + " AND PrintStatus = '" + EscapeSql(printerState) + "'";
            }
            List<PrintHistory> list = EntityTool.GetEntityList<PrintHistory>(strCondition, "", "AddTime desc");
            result.CompleteSuccess = true;
            result.Data = list;
            return result;
        }

        /// <summary>
        /// True when the order has any valid payment whose subject is the fixed cash name with no
        /// type, or whose type carries that name. The IFNULL wrappers let a null type ID or type
        /// name count as empty.
        /// </summary>
        public bool IsExistCashJieSuan(String orderID)
        {
            String qrySql = "select OrderJieSuan.* from OrderJieSuan INNER JOIN BaseCaiWuKeMu ON OrderJieSuan.CWKMID = BaseCaiWuKeMu.UID LEFT JOIN BaseCaiWuKeMuType ON BaseCaiWuKeMu.CWKMTypeID = BaseCaiWuKeMuType.UID  WHERE OrderJieSuan.IsValid = 1 AND OrderJieSuan.OrderID = '" + EscapeSql(orderID) + "' AND ((BaseCaiWuKeMu.CWKMName = '现金' AND IFNULL(BaseCaiWuKeMu.CWKMTypeID,'') = '') OR IFNULL(BaseCaiWuKeMuType.Name,'') = '现金')";
            DataTable dtMoney = DataManager.Instance.ExecuteQueryReturnTable(qrySql);
            return dtMoney.Rows.Count > 0;
        }

        /// <summary>
        /// Lists archived bills for a selected day and meal period, optionally filtered by order
        /// code or ZhuoTai name.
        /// </summary>
        public HandleResult QueryBill(DateTime selectDate, String canBieID, String condition)
        {
            HandleResult result = new HandleResult();

            DateTime tempStart = new DateTime();
            DateTime tempEnd = new DateTime();
            // "-1" selects the whole day as derived from meal periods. The boolean result of
            // GetDayIntervalBaseCanBie is ignored, so the range is whatever the out values hold.
            if (canBieID == "-1")
            {
                CanBieHandler.Instance.GetDayIntervalBaseCanBie(selectDate, out tempStart, out tempEnd);
            }
            else
            {

                // A specific meal period's StartTime and EndTime are placed on the selected date.
                // Only their time-of-day part is used.
                BaseCanBie tempCanbie = CanBieHandler.Instance.GetBaseCanBie(canBieID);

                tempStart = DateTime.Parse(selectDate.ToString("yyyy-MM-dd") + tempCanbie.StartTime.ToString(" HH:mm:ss"));
                tempEnd = DateTime.Parse(selectDate.ToString("yyyy-MM-dd") + tempCanbie.EndTime.ToString(" HH:mm:ss"));
                // A period that crosses midnight, for example 22:00 to 02:00, would end before it
                // starts. The end is therefore moved to 02:00 on the following day.
                if (tempStart.CompareTo(tempEnd) > 0)
                {
                    tempEnd = tempEnd.AddDays(1);
                }
            }

            String qrySql = "";

            if (condition == "")
            {
                qrySql = "SELECT HisOrderInfo.*,HisOrderZhuoTai.ZhuoTaiName FROM HisOrderZhuoTai with(nolock) \r\nINNER JOIN HisOrderInfo with(nolock) ON HisOrderZhuoTai.OrderID = HisOrderInfo.UID \r\nWHERE HisOrderInfo.AddTime between '" + tempStart.ToString("yyyy-MM-ddTHH:mm:ss") + "' AND '" + tempEnd.ToString("yyyy-MM-ddTHH:mm:ss") + "' ORDER BY HisOrderInfo.AddTime";
            }
            else
            {
                // The condition is tested as a substring of the order code, or of any archived
                // ZhuoTai name of the order through the subquery. The join still returns one row
                // per HisOrderZhuoTai of each matching order.
                qrySql = "SELECT HisOrderInfo.*,HisOrderZhuoTai.ZhuoTaiName FROM HisOrderZhuoTai with(nolock) \r\nINNER JOIN HisOrderInfo with(nolock) ON HisOrderZhuoTai.OrderID = HisOrderInfo.UID \r\nWHERE HisOrderInfo.AddTime between '" + tempStart.ToString("yyyy-MM-ddTHH:mm:ss") + "' AND '" + tempEnd.ToString("yyyy-MM-ddTHH:mm:ss") + "' AND (HisOrderInfo.OrderCode like '%" + EscapeSql(condition) + "%' OR HisOrderInfo.UID IN (SELECT OrderID FROM HisOrderZhuoTai WHERE ZhuoTaiName like '%" + EscapeSql(condition) + "%')) ORDER BY HisOrderInfo.AddTime";
            }

            result.CompleteSuccess = true;
            // BETWEEN includes both bounds. Result rows are turned into a dictionary list before
            // being placed in Data.
            result.Data = JsonTool.ToDictionaryList(DataManager.Instance.ExecuteQuery(qrySql));

            return result;
        }
        public HandleResult IsSpecificWaiMaiMachine()
        {
            int storeid = UserManager.CurrentStoreID;
            String serialNum = Settings.GetLocalSetting("SerialNum", "");
            // Store ID and the locally stored SerialNum go to the takeaway service as query-string
            // parameters on a GET request.
            String requestUrl = Settings.WaiMaiUrl + "/AjaxHandler.ashx?methodName=IsSpecificWaiMaiMachine&StoreID=" + storeid.ToString() + "&SerialNum=" + serialNum;
            ResponsedResult resultObj = WebTool.GetHttp(requestUrl);
            // On transport failure the method returns ResultCode 1 with WebTool's error text and
            // null Data.
            if (!resultObj.Result)
            {
                return new HandleResult
                {
                    ResultCode = 1,
                    Data = null,
                    Message = resultObj.ErrorInfo
                };
            }

            // On success the response body is taken as a serialized HandleResult and returned as
            // the service produced it.
            return JsonTool.Deserialize<HandleResult>(resultObj.Value.ToString());
        }


        /// <summary>
        /// 赠送的套餐菜可能存在套餐明细没做的情况，导致反结账出现异常。该验单方法用于校验赠送的套餐菜是否套餐明细没做
        /// </summary>
        /// <param name="orderZhuoTaiID"></param>
        /// <returns></returns>
        public HandleResult JudgeSongDanPackage(string orderZhuoTaiID)
        {
            HandleResult handleResult = new HandleResult();
            // Finds package dishes in this OrderZhuoTai that still count (DishNum plus
            // DishZengSongNum above 0) but have no detail rows. The left join leaves the detail
            // UID null in that case, and IFNULL makes it ''. For example, a package with DishNum
            // 0, DishZengSongNum 1 and no details is caught.
            string dishNameSql = "select orderzhuotaidish.DishName from orderzhuotaidish left join orderpackagedishdetail on orderpackagedishdetail.OrderZhuoTaiDishID = orderzhuotaidish.UID  where orderzhuotaidish.IsPackage = 1 AND orderzhuotaidish.OrderZhuoTaiID = '" + EscapeSql(orderZhuoTaiID) + "' AND (orderzhuotaidish.DishNum + orderzhuotaidish.DishZengSongNum > 0) AND IFNULL(orderpackagedishdetail.UID,'') = ''";
            DataTable dtDishList = DataManager.Instance.ExecuteQueryReturnTable(dishNameSql);

            // Only the first offending dish name is reported, even when several rows match.
            if (dtDishList.Rows.Count > 0)
            {
                handleResult.SetFail("【" + dtDishList.Rows[0]["DishName"].ToString() + "】未设置套餐内菜品");
                return handleResult;
            }
            handleResult.CompleteSuccess = true;
            return handleResult;
        }
        /// <summary>
        /// 根据支付类型名称判断该类型支付是否需要联网支付（如消费卡、微信、支付宝等收款方式）
        /// </summary>
        /// <param name="cwkmTypeName"></param>
        /// <returns></returns>
        public bool NeedLoginOnLineForCWKMType(string cwkmTypeName)
        {
            // True when some configured payment type has exactly this name and is not one of the
            // three fixed offline names. It is also true when the trimmed name contains the fixed
            // card keyword; the second test runs only when the first is false.
            return BaseDataHandler.Instance.GetBaseCaiWuKeMuTypeList().Where(o => string.Equals(o.Name, cwkmTypeName) && !string.Equals("现金", o.Name) && !string.Equals("银行卡", o.Name) && !string.Equals("抵用券", o.Name)).ToList().Count > 0 || cwkmTypeName.Trim().IndexOf("会员卡") > -1;
        }


        public HandleResult GetCurrentDate()
        {
            // The date string uses the yyyy-MM-dd form taken from the local clock.
            return new HandleResult { Data = DateTime.Now.ToString("yyyy-MM-dd"), CompleteSuccess = true };
        }


        /// <summary>
        /// 获取订单KDS状态
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public String GetOrderKDSState(string orderID)
        {
            // The SQLite catalog query is the default. It is replaced for SQL Server, because the
            // process table may not exist and querying a missing table would fail.
            String qryTableSql = "SELECT count(*) c FROM sqlite_master WHERE type='table' AND name='OrderHuaDanPartProcess'";
            if (DataManager.UsingSqlServer)
            {
                // 判断表是否存在
                qryTableSql = "SELECT count(*) c FROM dbo.sysobjects WHERE id = OBJECT_ID(N'[OrderHuaDanPartProcess]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1";
            }
            // With no process table, the method returns an empty string instead of running the
            // grouped query.
            if (Convert.ToInt32(DataManager.Instance.ExecuteScalar(qryTableSql)) <= 0)
            {
                return "";
            }

            // Produces one row per DishUID, holding its latest HuaDanTime and highest Status. A
            // fixed fallback time stands in for a null HuaDanTime, and 0 for a null Status.
            qryTableSql = "SELECT DishUID,IFNULL(max(HuaDanTime),'2000-01-01') OpTime,IFNULL(max(Status),0) Status FROM OrderHuaDanPartProcess WHERE OrderID = '" + EscapeSql(orderID) + "' Group By DishUID";

            // The caller receives the string form of ExecuteQuery's result without further
            // parsing.
            return DataManager.Instance.ExecuteQuery(qryTableSql).ToString();
        }


        public HandleResult UpdateOrderPeopleNum(string UID, int PeopleNum)
        {
            HandleResult handleResult = new HandleResult();

            // Loads the order by UID. FirstOrDefault yields null when nothing matches, and then
            // the method reports failure.
            OrderInfo orderInfo = EntityTool.GetEntityList<OrderInfo>("UID ='" + EscapeSql(UID) + "'").FirstOrDefault();
            if (orderInfo != null)
            {
                List<string> commandList = new List<string>();
                commandList.Add("UPDATE OrderInfo SET UpdateTime = '" + (System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")) + "',TotalPeopleNum = " + PeopleNum.ToString() + " WHERE UID = '" + orderInfo.UID + "'");
                // Every OrderZhuoTai row of the order gets the same people count as the order, and
                // its AddTime is reset to now.
                commandList.Add("UPDATE OrderZhuoTai SET AddTime = '" + (System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")) + "',ZTPeopleNum = " + PeopleNum.ToString() + " WHERE OrderID = '" + orderInfo.UID + "'");

                // The batch result is not checked, so CompleteSuccess reflects only that the order
                // was found.
                DataManager.Instance.ExecuteBatch(commandList);

                handleResult.CompleteSuccess = true;
            }
            else
            {
                handleResult.CompleteSuccess = false;
            }
            return handleResult;

        }


        /// <summary>
        /// 查询菜品排序
        /// </summary>
        /// <returns></returns>
        public HandleResult GetClientDishDisplayOrder(string isHot)
        {
            HandleResult result = new HandleResult();
            // The local dish type ID string is sent to the server as the exclusion list.
            string notInTypeIdString = BaseDataHandler.Instance.GetLocalDishTypeIDs();

            // The quotes are stripped before splitting on commas, so "'a','b'" becomes the list a,
            // b.
            List<string> notInUidList = (BaseDataHandler.Instance.GetCurrentHotGuQingDishIDs().Replace("'", "")).Split(',').ToList();

            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("notInTypeId", notInTypeIdString);
            dic.Add("notInUid", notInUidList);
            String requestUrl = Settings.BaseDataUrl + "/AjaxHandler.ashx?methodName=GetClientDishDisplayOrder&type=&isSortByType=0&isHot=" + isHot;
            // The request body is the type ID string followed by a '|' separator. isHot travels in
            // the query string unencoded.
            ResponsedResult resultObj = WebTool.PostHttp(requestUrl, notInTypeIdString + "|");
            if (!resultObj.Result)
            {
                result.SetFail(resultObj.ErrorInfo);
                return result;
            }

            // The server's response body is deserialized and returned as the final HandleResult.
            return JsonTool.Deserialize<HandleResult>(resultObj.Value.ToString());
        }

        /// <summary>
        /// 保存菜品展示顺序
        /// </summary>
        /// <param name="dishOrders"></param>
        /// <returns></returns>
        public HandleResult SaveClientDishDishplayOrder(string dishOrders)
        {
            HandleResult result = new HandleResult();

            // The new display order is saved on the server first. Local BaseDish rows are touched
            // only after the server reports success.
            ResponsedResult resultObj = WebTool.PostHttp(Settings.BaseDataUrl + "/AjaxHandler.ashx?methodName=SaveClientDishDishplayOrder", dishOrders);

            if (!resultObj.Result)
            {
                result.SetFail(resultObj.ErrorInfo);
                return result;
            }

            // A transport success with a failed server response still fails here, carrying the
            // server's message.
            HandleResult<string> resultHandle = JsonTool.Deserialize<HandleResult<string>>(resultObj.Value.ToString());

            if (!resultHandle.CompleteSuccess)
            {
                result.SetFail(resultHandle.Message);
                return result;
            }

            // The same JSON posted to the server is parsed locally. An empty array ends with
            // success and leaves the database and caches unchanged.
            var dishOrder = JsonTool.ToDictionaryList(dishOrders);
            if (dishOrder.Count == 0)
            {
                result.CompleteSuccess = true;
                return result;
            }

            // If this local step fails, the server already holds the new order, so the failure
            // message asks for a local cache refresh.
            return ApplyDishOrderResult(dishOrder);

        } // end SaveClientDishDishplayOrder

        /// <summary>
        /// 应用展示顺序
        /// </summary>
        /// <param name="dishOrder"></param>
        /// <returns></returns>
        private HandleResult ApplyDishOrderResult(List<Dictionary<String, Object>> dishOrder)
        {

            HandleResult result = new HandleResult();
            // One timestamp is captured up front so every updated row gets the same UpdateTime.
            string updateTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            List<String> sqlList = new List<String>();
            for (int i = 0; i < dishOrder.Count; i++)
            {
                // Each entry must carry "UID" and "UpDisplayOrder" keys; a missing key throws
                // KeyNotFoundException from the indexer. The update sets the dish and every spec
                // dish whose SpecsDishUID points at it, limited to the current store.
                string updatesql = "UPDATE BaseDish Set UpdateTime='" + updateTime + "',UpdateUser='" + UserManager.CurrentUserID + "',DisplayOrder='" + EscapeSql(dishOrder[i]["UpDisplayOrder"].ToString()) + "'  where (UID='" + EscapeSql(dishOrder[i]["UID"].ToString()) + "' OR SpecsDishUID='" + EscapeSql(dishOrder[i]["UID"].ToString()) + "') and StoreID=" + UserManager.CurrentStoreID.ToString() + "";
                sqlList.Add(updatesql);
            }
            // Both cache entries are cleared only after a successful batch, so later reads reload
            // BaseDish with the new DisplayOrder. A failed batch leaves the cached order in place.
            if (DataManager.Instance.ExecuteBatch(sqlList))
            {
                Cache.RemoveData("BaseDish_EntityList");
                Cache.Instance.Clear(nameof(BaseDish));
                result.CompleteSuccess = true;
            }
            else
            {
                result.SetFail("保存成功，请更新本地缓存");
            }

            return result;
        }

        /// <summary>
        /// 应用热门菜品顺序
        /// </summary>
        /// <param name="hotDishUIDs"></param>
        /// <returns></returns>
        public HandleResult ApplyHotDishOrder(string hotDishUIDs)
        {
            HandleResult result = new HandleResult();

            // Sent as a name/value pair that sets the QianTaiBaseHotDish system config on the
            // server to the given hot-dish UID string.
            var configDic = new Dictionary<string, object>()
            {
                { "systemConfigName", "QianTaiBaseHotDish" },
                { "systemConfigValue", hotDishUIDs },
            };

                string stringConfigDic = JsonTool.Serialize(configDic);

            // Only the server is updated. No local table or cache is changed here, unlike
            // SaveClientDishDishplayOrder.
            ResponsedResult resultObj = WebTool.PostHttp(Settings.BaseDataUrl + "/AjaxHandler.ashx?methodName=UpdateSystemConfig", stringConfigDic);

            if (!resultObj.Result)
            {
                result.SetFail(resultObj.ErrorInfo);
                return result;
            }

            // A successful transport whose payload reports failure is turned into a failure with
            // the server's message.
            HandleResult<string> resultHandle = JsonTool.Deserialize<HandleResult<string>>(resultObj.Value.ToString());

            if (!resultHandle.CompleteSuccess)
            {
                result.SetFail(resultHandle.Message);
                return result;
            }

            result.CompleteSuccess = true;
            return result;

        } // end ApplyHotDishOrder

        public HandleResult syncDishImage()
        {
            HandleResult result = new HandleResult();
            // Images are read from image\dish under the process's current working directory.
            var di = new DirectoryInfo(Environment.CurrentDirectory + @"\image\dish");
            List<string> commands = new List<string>();
            // A missing or empty folder returns ResultCode 1 before any database work.
            if (!di.Exists || di.GetFiles().Length == 0)
            {
                result.ResultCode = 1;
                result.Message = "没有菜品图片";
                return result;
            }

            // Each file name without its extension is used as the ItemID; for example, "A100.jpg"
            // gives ItemID "A100".
            foreach (FileInfo fi in di.GetFiles())
            {
                var itemId = Path.GetFileNameWithoutExtension(fi.Name);
                var dishItemBg = EntityTool.GetEntity<DishItemBg>(@"ItemID = '" + EscapeSql(itemId) + "'");
                // Only items with no DishItemBg row get an insert. Existing rows are not updated,
                // so replacing an image file does not change an item's stored BmpPath.
                if (dishItemBg == null)
                {
                    dishItemBg = new DishItemBg();
                    dishItemBg.UID = Guid.NewGuid().ToString();
                    dishItemBg.ItemID = itemId;
                    dishItemBg.Mode = 2;
                    dishItemBg.ForeColor = "#000000";
                    dishItemBg.BgColor = "";
                    dishItemBg.BmpPath = fi.Name;
                    dishItemBg.AddTime = DateTime.Now ;
                    dishItemBg.UpdateTime = DateTime.Now;

                    // BmpPath stores just the file name. The path is joined with the folder
                    // elsewhere.
                    commands.Add(dishItemBg.InsertSql);
                }
            }
            // All inserts run as one batch. On failure only Message is set, and ResultCode is left
            // as the result object had it.
            if (DataManager.Instance.ExecuteBatch(commands))
            {
                result.ResultCode = 0 ;

            }
            else
            {
                result.Message = "数据库操作失败";
            }
            return result;
        }
        /// <summary>
        /// 获取套餐明细作法
        /// </summary>
        /// <param name="orderZhuoTaiDishID"></param>
        /// <returns></returns>
        public HandleResult GetOrderPackageDishesOrderZhuoTaiDishWithChangeZuoFa(string orderZhuoTaiDishID)
        {
            HandleResult result = new HandleResult();
            // The returned UID is BaseDish's UID, which equals the detail's DishID. That is the
            // key UpdatePackageDishZuoFa expects in orderDishID. Rows are sorted by ChangeZuofa
            // descending, then by detail AddTime.
            var qrySql = @"SELECT b.UID,a.DishName,b.ChangeZuofa
                        FROM OrderPackageDishDetail a
                        join BaseDish b
                        on a.DishID = b.UID 
                        WHERE a.OrderZhuoTaiDishID = '" + EscapeSql(orderZhuoTaiDishID) + "' Order By b.ChangeZuofa desc,a.AddTime";
            result.CompleteSuccess = true;
            result.Data = JsonTool.ToDictionaryList(DataManager.Instance.ExecuteQuery(qrySql));
            return result;
        }

        /// <summary>
        /// 作法更新
        /// </summary>
        /// <param name="orderZhuoTaiDishID"></param>
        /// <param name="strDishZuoFas"></param>
        /// <returns></returns>
        public HandleResult UpdatePackageDishZuoFa(string orderZhuoTaiDishID, string strDishZuoFas)
        {
            // Newtonsoft matches JSON property names to DishZuoFa case-insensitively by default.
            List<DishZuoFa> objDishZhuoFas = JsonConvert.DeserializeObject<List<DishZuoFa>>(strDishZuoFas);
            HandleResult result = new HandleResult();
            var lstSql = new List<string>();
            foreach (var item in objDishZhuoFas)
            {
                // Each entry updates every detail row of the package dish that has the given
                // DishID. Rows with DishStatusID 1 are left unchanged, and two details sharing a
                // DishID both receive the same values.
                lstSql.Add("UPDATE OrderPackageDishDetail SET ZuoFaIDs='" + EscapeSql(item.zuoFaIds)
                    + "',ZuoFaNames='" + EscapeSql(item.zuoFaNames)
                    + "',UpdateUser='" + UserManager.CurrentUserID
                    + "',Memo3='" + EscapeSql(item.memo)
                    + "',UpdateTime='" + System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")
                    + "' WHERE DishStatusID<>1 AND OrderZhuoTaiDishID='"
                    + EscapeSql(orderZhuoTaiDishID) + "' AND DishID='" + EscapeSql(item.orderDishID) + "'");
            }
            // The batch result is ignored, so the method reports success even if no row changed.
            DataManager.Instance.ExecuteBatch(lstSql);
            result.CompleteSuccess = true;
            return result;
        }

        /// <summary>
        /// 套餐作法
        /// </summary>
        public class DishZuoFa
        {
            /// <summary>
            /// Base dish ID of a package detail, matched against OrderPackageDishDetail.DishID in
            /// UpdatePackageDishZuoFa.
            /// </summary>
            public string orderDishID { get; set; }
            /// <summary>
            /// Stored into ZuoFaIDs verbatim after quote escaping. ZuoFaNames below is stored the
            /// same way.
            /// </summary>
            public string zuoFaIds { get; set; }
            public string zuoFaNames { get; set; }

            /// <summary>
            /// Written to the detail row's Memo3 column.
            /// </summary>
            public string memo { get; set; }
        }

        // 仅仅测试网络开销
        public HandleResult TestCallHandler()
        {
            // Start and end log lines carry millisecond timestamps, so the gap between them
            // measures the handler's own time.
            Log.WriteLog("TestCallHandler Begin==="+System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"));

            HandleResult result = new HandleResult();
            result.CompleteSuccess = true;
            // Data is true when IsShowSumMoneyForDigitalKeXian is "0" or not configured, because
            // the default is "0".
            result.Data = Settings.GetSystemConfig("IsShowSumMoneyForDigitalKeXian", "0") == "0";
            Log.WriteLog("TestCallHandler End==="+System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"));

            return result;
        }

    }
}
