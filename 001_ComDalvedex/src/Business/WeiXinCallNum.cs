/*
 * Builds a per-store summary of settled orders and how many of their dishes have been called, then
 * sends it as JSON to a WeChat call-number service. InformMiniProgram posts the string from
 * GetCallNumForWeiXin. That method takes its time window from GetStartTimeForCallNum and appends,
 * to both of its queries, the SQL filter that GetDishTypeAndDishShowCondition builds from two
 * LocalParams settings. EntityTool maps the query rows onto orderDishForCallNumber for top-level
 * dishes and OrderDishDetailForCallNumber for package contents; their property names match the
 * column aliases. InformMiniProgram, GetDishTypeAndDishShowCondition and GetCallNumForWeiXin catch
 * and log their own exceptions, and the last two return an empty string instead of throwing.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Com.Dalvedex.Business
{
    /// <summary>
    /// 微信叫号业务
    /// </summary>
    public class WeiXinCallNum
    {

        /// <summary>
        /// 叫号成功通知微信小程序
        /// </summary>
        public static void InformMiniProgram()
        {
            // Any exception from building the URL or from the request is logged rather than
            // thrown, so a failed notification never interrupts the caller.
            try
            {
                // Store and group IDs come from the current user session as query parameters, and
                // the body is the JSON from GetCallNumForWeiXin. When that method returns an empty
                // string, because there are no orders or it hit an error, the empty string is
                // still passed to PostHttp.
                var responsedResult = WebTool.PostHttp(Dalvedex.Common.Settings.WeiXinUrl + "/AjaxHandler.ashx?methodName=UpdateHuaDan"
            + "&StoreID=" + UserManager.CurrentStoreID + "&GroupID=" + UserManager.CurrentGroupID, GetCallNumForWeiXin(), false, "", "application/json");
                // A false Result means the request did not succeed; only ErrorInfo is logged and
                // no retry is made.
                if (!responsedResult.Result)
                {
                    Log.WriteLog("WeiXinCallNum InformMiniProgram AfterNumber responsedResult ,错误原因:" + responsedResult.ErrorInfo);
                }
            }
            catch (Exception E)
            {
                //写日志，方便查错
                Log.WriteLog("WeiXinCallNum InformMiniProgram 系统错误，错误原因:" + E.ToString());
            }
        }

        /// <summary>
        /// 获得营业开始时间
        /// </summary>
        /// <returns></returns>
        public static DateTime GetStartTimeForCallNum()
        {
            DateTime start, end;
            // Only the start of the interval is used. GetCallNumForWeiXin derives its own end as
            // start plus one day minus one second instead of using the end returned here.
            CanBieHandler.Instance.GetDayIntervalBaseCanBie(out start, out end);
            return start;
        }

        /// <summary>
        /// 获得要显示出来的菜品类别和菜品类别过滤条件
        /// </summary>
        /// <returns></returns>
        public static string GetDishTypeAndDishShowCondition()
        {
            // Returns a SQL fragment of two IN conditions on BaseDish.UID and BaseDishType.UID, to
            // be appended to a WHERE clause that joins those tables under exactly those names; an
            // empty string means no restriction.
            try
            {
                //获得显示在微信叫号系统的菜品类别,逗号分割
                List<string> callNumberDishTypeList = new List<string>();
                //获得后厨打印机打印内容,逗号分割
                List<string> callNumberDishList = new List<string>();
                //获得显示在微信叫号系统的菜品类别
                string sqlText = "select UID,IFNULL(value,'') as value from LocalParams where Name='CallNumberDishType'";
                // IFNULL turns a null value into '', and only the first row is read if the name
                // appears more than once. Entries are compared exactly as stored, so spaces around
                // the commas stop an ID from matching.
                var dt = DataManager.Instance.ExecuteQueryReturnTable(sqlText, null);
                if (dt.Rows.Count > 0)
                {
                    callNumberDishTypeList = dt.Rows[0]["value"].ToString().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                //获得获得后厨打印机打印内容
                sqlText = "select UID,IFNULL(value,'') as value from LocalParams where Name='CallNumberDish'";
                // The meaning of CallNumberDish depends on each dish's type: for a dish whose type
                // is listed, the entry removes that dish; for a dish of any other type, the entry
                // adds it.
                dt = DataManager.Instance.ExecuteQueryReturnTable(sqlText, null);
                if (dt.Rows.Count > 0)
                {
                    callNumberDishList = dt.Rows[0]["value"].ToString().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                if (callNumberDishTypeList.Count <= 0
                    && callNumberDishList.Count <= 0)
                {
                    // Empty entries are dropped when splitting, so a stored empty value gives a count of 0.
                    // So this early return happens when both parameters are missing or empty, and
                    // then no extra filter is added and every enabled dish is reported.
                    return "";
                }
                // The candidates are every enabled, non-self-help dish of an enabled,
                // non-self-help type. IDs in the settings that match no candidate have no effect
                // on the result.
                sqlText = @" select dish.UID,dish.TypeID,dish.DishName  from BaseDish dish inner join BaseDishType dtype on dtype.UID=dish.TypeID  where (dtype.IsSelfHelp is null or dtype.IsSelfHelp=0) and dtype.IsEnable=1 
                                                    and (dish.IsSelfHelp is null or dish.IsSelfHelp=0) and dish.IsEnable=1 
                                                    order by dtype.PrintOrder,dish.DisplayOrder ";
                var baseDishTable = DataManager.Instance.ExecuteQueryReturnTable(sqlText, null);
                List<string> typeUIDLst = new List<string>();
                List<string> dishUIDLst = new List<string>();
                // Worked example: types "T1", dishes "D2,D3"; D1 and D2 have type T1, D3 has type
                // T2. D1 is added along with T1, D2 is skipped as excluded, and D3 is added and
                // brings in T2, giving BaseDish.UID in ('D1', 'D3') and BaseDishType.UID in ('T1',
                // 'T2').
                for (int i = 0; i < baseDishTable.Rows.Count; i++)
                {
                    //获取菜品的类别和UID
                    string dishTypeUID = baseDishTable.Rows[i]["TypeID"] == null ? "" : baseDishTable.Rows[i]["TypeID"].ToString();
                    string dishUID = baseDishTable.Rows[i]["UID"] == null ? "" : baseDishTable.Rows[i]["UID"].ToString();
                    //大于0表示菜品的类别存在于显示在微信叫号系统的菜品类别里
                    if (callNumberDishTypeList.IndexOf(dishTypeUID) >= 0)
                    {
                        // Type IDs are deduplicated because many dishes share a type; dish IDs are
                        // added without a duplicate check.
                        if (typeUIDLst.IndexOf(dishTypeUID) < 0)
                        {
                            typeUIDLst.Add(dishTypeUID);
                        }
                        //如果菜品不存在后厨打印机打印内容里，则插入
                        if (callNumberDishList.IndexOf(dishUID) < 0)
                        {
                            // A listed type whose every dish is excluded still contributes its
                            // type ID but no dish ID, so none of its dishes pass the combined
                            // condition.
                            dishUIDLst.Add(dishUID);
                        }
                    }
                    //小于0，表示菜品的类别不存在于显示在微信叫号系统的菜品类别里
                    else
                    {
                        //大于0表示菜品存在于后厨打印内容中
                        if (callNumberDishList.IndexOf(dishUID) >= 0)
                        {
                            // The dish's type is added even though the type itself is not listed,
                            // so a single listed dish is enough for its type to pass the type
                            // condition.
                            if (typeUIDLst.IndexOf(dishTypeUID) < 0)
                            {
                                typeUIDLst.Add(dishTypeUID);
                            }
                            //如果菜品存在于后厨打印内容中，则插入
                            if (callNumberDishList.IndexOf(dishUID) >= 0)
                            {
                                // When the settings name only IDs that match no candidate, both
                                // lists stay empty and the fragment becomes IN (''). That
                                // restricts the queries to rows with an empty UID rather than
                                // lifting the filter.
                                dishUIDLst.Add(dishUID);
                            }
                        }
                    }
                }
                //菜品类别过滤条件
                return " and BaseDish.UID in ('" + string.Join("', '", dishUIDLst) + "') "
                    + " and BaseDishType.UID in ('" + string.Join("', '", typeUIDLst) + "') ";
            }
            catch (Exception E)
            {
                //写日志，方便查错
                Log.WriteLog("WeiXinCallNum GetDishTypeAndDishShowCondition 系统错误，错误原因:" + E.ToString());
                // On an error the filter is dropped entirely, so every enabled dish is reported
                // rather than none.
                return "";
            }
        }

        /// <summary>
        /// 获取叫号系统要求的信息
        /// </summary>
        /// <returns></returns>
        public static string GetCallNumForWeiXin()
        {

            // Any failure is logged and yields "", the same value returned when there are no
            // matching dishes, so callers cannot tell the two cases apart.
            try
            {
                //获取营业开始时间
                var theDate = GetStartTimeForCallNum();
                // Both bounds are formatted without a time zone and compared with BETWEEN, which
                // includes both ends; a start of 06:00:00 gives a window that runs to 05:59:59 on
                // the next day.
                string theTimeFrom = theDate.ToString("yyyy-MM-ddTHH:mm:ss");
                string theTimeTo = theDate.AddDays(1).AddSeconds(-1).ToString("yyyy-MM-ddTHH:mm:ss");
                // The first query returns one row per top-level ordered dish (ParentID empty or
                // null) of orders settled in the window. It skips any order that has a
                // JiaoHaoRecord updated in the window with IsCallNumber 2 or 3, or with an empty
                // dish UID. The left join sets IsCallNumner to the dish's UID when a call record
                // exists and to '' otherwise, so a non-empty value marks a called dish.
                List<orderDishForCallNumber> ListOrderDish = new List<orderDishForCallNumber>();
                List<OrderDishDetailForCallNumber> ListOrderDetail = new List<OrderDishDetailForCallNumber>();


                /// 获取的是单品的信息
                var sqlIsCallNumber = " select info.UID as OrderID,info.OrderCode,info.IsMember,info.BAK2 as MemberID,zt.ZhuoTaiName, " +
                    "              dish.UID as DishUID,dish.DishName,(dish.DishNum + dish.DishZengSongNum) as DishNum,dish.ZuoFaNames,dish.KouWeiNames,dish.Memo6 as pl,dish.IsPackage,info.MemberName,IFNULL(jh.OrderZhuoTaiDishUID,'') as IsCallNumner " +
                "                from HisOrderInfo info " +
                "                inner join HisOrderZhuoTai zt on info.UID=zt.OrderID " +
                "                inner join HisOrderZhuoTaiDish dish on zt.UID = dish.OrderZhuoTaiID " +
                "                inner join BaseDish on BaseDish.UID = dish.DishID " +
                "                inner join BaseDishType on BaseDishType.UID = BaseDish.TypeID " +
                "                left join JiaoHaoRecord jh on jh.OrderZhuoTaiDishUID=dish.UID " +
                "               where BaseDish.IsEnable = 1 and BaseDishType.IsEnable = 1 " +
                "                and info.StoreID = " + UserManager.CurrentStoreID +
                "                and info.UID NOT IN(SELECT OrderID " +
                "                                    FROM JiaoHaoRecord " +
                "                                    WHERE (IsCallNumber = 2 OR IsCallNumber = 3 OR OrderZhuoTaiDishUID='') " +
                "                and UpdateTime BETWEEN '" + theTimeFrom + "' and '" + theTimeTo + "') " +
                "                and info.JieSuanTime BETWEEN '" + theTimeFrom + "' and '" + theTimeTo + "' " +
                "                and(dish.ParentID = '' or dish.ParentID is null) " + GetDishTypeAndDishShowCondition() +
                " order by info.AddTime asc ";
                // GetDishTypeAndDishShowCondition is evaluated once per query, so its settings and
                // dish tables are read twice per call. Its fragment names BaseDish and
                // BaseDishType directly, which is why both queries join those tables without
                // aliases.
                ListOrderDish = EntityTool.ToList<orderDishForCallNumber>(DataManager.Instance.ExecuteQueryReturnTable(sqlIsCallNumber, null));
                // With no top-level dishes there is no order to report, so the package query is
                // skipped and an empty string is returned.
                if (ListOrderDish.Count <= 0)
                {
                    return "";
                }

                /// 获取的是套餐明细的信息
                sqlIsCallNumber = " select info.UID as OrderID, detail.UID as DishUID,detail.DishName,(detail.DishNum + detail.DishZengSongNum) as DishNum,detail.ZuoFaNames,detail.KouWeiNames,detail.Memo6 as pl,detail.OrderZhuoTaiDishID,(detail.DishNum + detail.DishZengSongNum)*(dish.DishNum + dish.DishZengSongNum) as DishPackageTotalNum,IFNULL(jh.OrderZhuoTaiDishUID,'') as IsCallNumner " +
                "                from HisOrderInfo info " +
                "                inner join HisOrderZhuoTaiDish dish on info.UID = dish.OrderID " +
                "                inner join HisOrderPackageDishDetail detail on dish.UID = detail.OrderZhuoTaiDishID " +
                "                inner join BaseDish on BaseDish.UID = detail.DishID " +
                "                inner join BaseDishType on BaseDishType.UID = BaseDish.TypeID " +
                "                left join JiaoHaoRecord jh on jh.OrderZhuoTaiDishUID=dish.UID " +
                "                where BaseDish.IsEnable = 1 and BaseDishType.IsEnable = 1 " +
                "                and info.StoreID = " + UserManager.CurrentStoreID +
                "                and info.UID NOT IN(SELECT OrderID " +
                "                FROM JiaoHaoRecord " +
                "                WHERE(IsCallNumber = 2 OR IsCallNumber = 3 OR OrderZhuoTaiDishUID='') " +
                "                and UpdateTime BETWEEN '" + theTimeFrom + "' and '" + theTimeTo + "') " +
                "                and info.JieSuanTime BETWEEN '" + theTimeFrom + "' and '" + theTimeTo + "' " +
                "                and dish.IsPackage = 1 " +
                "                and(detail.ParentID = '' or detail.ParentID is null) " + GetDishTypeAndDishShowCondition() +
                " order by info.AddTime asc";
                // The second query lists the top-level contents of package dishes (IsPackage = 1),
                // with the same order exclusions and window, and with the filter applied to each
                // content dish rather than to the package. DishPackageTotalNum multiplies the
                // content quantity by the package quantity, each including DishZengSongNum: 3 of a
                // dish in a package ordered twice gives 6. Call status is joined on the package
                // row's UID, so all contents share their package's called state.
                ListOrderDetail = EntityTool.ToList<OrderDishDetailForCallNumber>(DataManager.Instance.ExecuteQueryReturnTable(sqlIsCallNumber, null));

                // 找出实际订单数量
                var listTemp = ListOrderDish.Select(p => p.OrderID).Distinct().ToList();
                // 实际的数据
                JArray Listtemp = new JArray();

                //生成返回给微信叫号系统的数据
                for (int i = 0; i < listTemp.Count; i++)
                {
                    // Order IDs keep the order of their first appearance in ListOrderDish, which
                    // is sorted by AddTime.
                    var orderID = listTemp[i];
                    var OrderOp = ListOrderDish.Where(p => p.OrderID == orderID).ToList();
                    var OrderD2 = ListOrderDetail.Where(p => p.OrderID == orderID).ToList();

                    JObject JsonDetail = new JObject();
                    // SerialNumber is 1-based and follows that AddTime order, so the earliest
                    // order gets 1.
                    JsonDetail.Add("SerialNumber", i + 1);
                    JsonDetail.Add("OrderID", orderID);
                    // Package rows from ListOrderDish are left out because their contents are
                    // counted through DishPackageTotalNum. For example, an order with plain dishes
                    // of quantity 1 and 3 and a package ordered twice that holds one dish has a
                    // DishNum of 1 + 3 + 2 = 6.
                    JsonDetail.Add("DishNum", OrderOp.Where(p => p.IsPackage != true && p.OrderID == orderID).Sum(p => p.DishNum) + OrderD2.Where(p => p.OrderID == orderID).Sum(p => p.DishPackageTotalNum));
                    // Only rows with a non-empty IsCallNumner count as called. In the same
                    // example, if the quantity-3 dish and the package have call records,
                    // DishNumCall is 3 + 2 = 5.
                    JsonDetail.Add("DishNumCall", OrderOp.Where(p => p.IsPackage != true && p.OrderID == orderID && p.IsCallNumner != "").Sum(p => p.DishNum) + OrderD2.Where(p => p.OrderID == orderID && p.IsCallNumner != "").Sum(p => p.DishPackageTotalNum));

                    Listtemp.Add(JsonDetail);
                }


                JObject JsonFinal = new JObject();
                JsonFinal.Add("TotalOrderNum", listTemp.Count());
                // The totals are summed over the full row lists with the same package rule as each
                // order, not by adding up the OrderDetail entries.
                JsonFinal.Add("TotalDishNum", ListOrderDish.Where(p => p.IsPackage != true).Sum(p => p.DishNum) + ListOrderDetail.Sum(p => p.DishPackageTotalNum));
                JsonFinal.Add("TotalDishNumCall", ListOrderDish.Where(p => p.IsPackage != true && p.IsCallNumner != "").Sum(p => p.DishNum) + ListOrderDetail.Where(p => p.IsCallNumner != "").Sum(p => p.DishPackageTotalNum));
                JsonFinal.Add("OrderDetail", Listtemp);
                // JObject.ToString() produces indented JSON holding TotalOrderNum, TotalDishNum,
                // TotalDishNumCall and the OrderDetail array.
                return JsonFinal.ToString();
            }
            catch (Exception ex)
            {
                Log.WriteLog("WeiXinCallNum GetCallNumForWeiXin 系统错误,错误原因:" + ex.ToString());
                return "";
            }
        }
    }

    /// <summary>
    /// 叫号订单
    /// </summary>
    public class OrderInfoForCallNumber
    {
        /// <summary>
        /// 订单id
        /// </summary>
        public string OrderID { get; set; }
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderCode { get; set; }
        /// <summary>
        /// 桌台编号
        /// </summary>
        public string ZhuoTaiName { get; set; }
        /// <summary>
        /// 结算时间
        /// </summary>
        public DateTime JieSuanTime { get; set; }
        /// <summary>
        /// 菜品Id
        /// </summary>
        public string DishID { get; set; }
        /// <summary>
        /// 菜品名称
        /// </summary>
        public string DishName { get; set; }
        /// <summary>
        /// 菜品UID
        /// </summary>
        public string DishUID { get; set; }
        /// <summary>
        /// 菜品数量
        /// </summary>
        public decimal DishNum { get; set; }
    }

    /// <summary>
    /// 叫号菜品
    /// </summary>
    public class orderDishForCallNumber
    {
        /// <summary>
        /// 订单id
        /// </summary>
        public string OrderID { get; set; }
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderCode { get; set; }
        /// <summary>
        /// 是否会员
        /// </summary>
        public bool IsMember { get; set; }
        /// <summary>
        /// 会员id
        /// </summary>
        public string MemberID { get; set; }
        /// <summary>
        /// 菜品UID
        /// </summary>
        public string DishUID { get; set; }
        /// <summary>
        /// 菜品名称
        /// </summary>
        public string DishName { get; set; }
        /// <summary>
        /// 菜品数量
        /// </summary>
        public decimal DishNum { get; set; }
        /// <summary>
        /// 做法
        /// </summary>
        public string ZuoFaNames { get; set; }
        /// <summary>
        /// 口味
        /// </summary>
        public string KouWeiNames { get; set; }
        /// <summary>
        /// 备注菜品
        /// </summary>
        public string pl { get; set; }
        /// <summary>
        /// 是否套餐
        /// </summary>
        public bool IsPackage { get; set; }
        /// <summary>
        /// 桌台名称
        /// </summary>
        public string ZhuoTaiName { get; set; }
        /// <summary>
        /// 会员名称
        /// </summary>
        public string MemberName { get; set; }
        /// <summary>
        /// 叫套状态以及时间
        /// </summary>
        public string IsCallNumner { get; set; }
    }

    /// <summary>
    /// 叫号套餐明细
    /// </summary>
    public class OrderDishDetailForCallNumber
    {
        /// <summary>
        /// 订单id
        /// </summary>
        public string OrderID { get; set; }
        /// <summary>
        /// 菜品UID
        /// </summary>
        public string DishUID { get; set; }
        /// <summary>
        /// 菜品名称
        /// </summary>
        public string DishName { get; set; }
        /// <summary>
        /// 菜品数量
        /// </summary>
        public decimal DishNum { get; set; }
        /// <summary>
        /// 做法
        /// </summary>
        public string ZuoFaNames { get; set; }
        /// <summary>
        /// 口味
        /// </summary>
        public string KouWeiNames { get; set; }
        /// <summary>
        /// 备注菜品
        /// </summary>
        public string pl { get; set; }
        /// <summary>
        /// 订单菜品UID
        /// </summary>
        public string OrderZhuoTaiDishID { get; set; }
        /// <summary>
        /// 乘以套餐的菜品数量
        /// </summary>
        public decimal DishPackageTotalNum { get; set; }
        /// <summary>
        /// 叫套状态以及时间
        /// </summary>
        public string IsCallNumner { get; set; }
    }
}
