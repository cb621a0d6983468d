/*
 * Builds the data for a FastReport statement (对账单) print of one order and hands it to
 * PrintForFastReport. In design mode it passes only empty, named tables, so the template can be
 * edited without any order data and without touching the database. Otherwise it first decides
 * whether the order is in the live tables or the His-prefixed tables, then runs one query per data
 * source against that table family. It turns the results into string-column DataTables for dishes,
 * gifts, returns, discounts, item discounts, statistics types, payments and a single header row,
 * and adds the stored layout settings. Table and column names are what the report template binds
 * to, so renaming one changes what the template can show. Any exception inside is caught and only
 * logged, and the caller never sees it.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BarcodeLib;
using Newtonsoft.Json;
using System.Data;


namespace Com.Dalvedex.Print.Templete
{
    /// <summary>
    /// 使用FastReport打印辅助类
    /// </summary>
    public partial class FastReportCommon : DanJu
    {

        /// <summary>
        /// 打印对账单（ FastReport版本）
        /// </summary>
        public void DuiZhangDanFastReport(string orderId, string type, string templateId) {
            // Every failure below ends up in the catch at the end of the method and is only
            // logged. This includes a null type, an empty query result read through Rows[0], an
            // unparsable number or a failed print call.
            try
            {

                // Design mode returns before any database access. The tables get names but no
                // columns or rows. A null type throws on this Equals call and goes to the outer
                // catch.
                if (type.Equals("design"))
                {
                    #region 构造数据源
                    // These names are the same ones the real print uses further down: dishTable,
                    // dishTCTable, dishZSTable, yhTable, itemDiscountTable, statisticsTable and
                    // cwkmTable. The real print also adds baseInfoTable and configTable, which
                    // this set does not contain.
                    DataSet designSet = new DataSet();
                    DataTable designDishTable = new DataTable();
                    designDishTable.TableName = "dishTable";
                    designSet.Tables.Add(designDishTable);

                    DataTable tcDataTable = new DataTable();
                    tcDataTable.TableName = "dishTCTable";
                    designSet.Tables.Add(tcDataTable);

                    DataTable zsDataTable = new DataTable();
                    zsDataTable.TableName = "dishZSTable";
                    designSet.Tables.Add(zsDataTable);

                    DataTable yhDataTable = new System.Data.DataTable();
                    yhDataTable.TableName = "yhTable";
                    designSet.Tables.Add(yhDataTable);

                    System.Data.DataTable itemDiscountDataTable = new System.Data.DataTable();
                    itemDiscountDataTable.TableName = "itemDiscountTable";
                    designSet.Tables.Add(itemDiscountDataTable);

                    System.Data.DataTable statisticsDataTable = new System.Data.DataTable();
                    statisticsDataTable.TableName = "statisticsTable";
                    designSet.Tables.Add(statisticsDataTable);

                    DataTable designCwkmTable = new System.Data.DataTable();
                    designCwkmTable.TableName = "cwkmTable";
                    designSet.Tables.Add(designCwkmTable);
                    #endregion

                    // An empty, null or literal "undefined" template id selects the plain template
                    // name. Any other id is appended after a hyphen, so id 3 gives "对账单-3".
                    // "".Equals(null) returns false without throwing, which is why the null test
                    // can come second.
                    if ("".Equals(templateId) || templateId == null || "undefined".Equals(templateId))
                    {
                        // Only the action "design" is passed in this mode, together with the table
                        // shells built above.
                        PrintForFastReport("对账单", designSet, new Dictionary<string, object> { { "action", "design" } });
                    }
                    else
                    {
                        PrintForFastReport("对账单-" + templateId, designSet, new Dictionary<string, object> { { "action", "design" } });
                    }

                    // Nothing below runs in design mode.
                    return;
                }

                // Single quotes are doubled because the id is pasted into single-quoted SQL
                // literals in every query below. A null id stays null, and string concatenation
                // then inserts it as an empty string.
                orderId = orderId?.Replace("'", "''");

                // 获取对账单存储的排版和单品折扣属性字段
                string duiZhangDanConfig = Com.Dalvedex.Common.Settings.GetSystemConfig("DuiZhangDan80", "");
                // The layout and item-discount options come from the DuiZhangDan80 system config
                // as JSON, with every "^" removed before parsing. An empty value or a parse error
                // both fall back to a default Param, so the print goes on with default options
                // instead of stopping.
                DuiZhangDan.Param info;
                if (!string.IsNullOrEmpty(duiZhangDanConfig))
                {
                    try
                    {
                        info = Newtonsoft.Json.JsonConvert.DeserializeObject<DuiZhangDan.Param>(duiZhangDanConfig.Replace("^", ""));
                    }
                    catch (Exception)
                    {
                        info = new DuiZhangDan.Param();
                    }
                }
                else
                {
                    info = new DuiZhangDan.Param();
                }

                // Fee rows are stored under a dish type id made of the store's UID with "11111"
                // appended. The dish queries exclude this type id and the fee query selects only
                // it. Rows[0] requires SysStoreInfo to hold at least one row; otherwise the outer
                // catch ends the print.
                var otherDishTypeId = Com.Dalvedex.Common.DataManager.Instance.ExecuteQueryReturnTable("select UID from SysStoreInfo ", null).Rows[0]["UID"]?.ToString() + "11111";

                // This decides the table family for the whole method. If the live OrderInfo has no
                // row for this UID, every later query reads the His-prefixed table instead. For
                // that reason each query is written twice, and the live text is replaced when
                // readFromHis is true.
                bool readFromHis = Com.Dalvedex.Common.DataManager.Instance.ExecuteQueryReturnTable("SELECT * FROM OrderInfo WHERE UID ='" + orderId + "'", null).Rows.Count == 0;
                //消费套餐数据源
                string queryPackageFinalFeeDish = "select DishName, DishTotalMoney from OrderZhuoTaiDish where OrderID='" + orderId + "' and DishTypeID ='" + otherDishTypeId + "'";
                // History variant of the fee query, with the same columns and the same type
                // filter.
                if (readFromHis)
                {
                    queryPackageFinalFeeDish = "select DishName, DishTotalMoney from HisOrderZhuoTaiDish where OrderID='" + orderId + "' and DishTypeID ='" + otherDishTypeId + "'";
                }
                // Holds the name and total of each fee row of the order. These rows are summed
                // further down into a service fee, a time fee and an overall fee total, and that
                // total is subtracted from the order amounts.
                var packageFinalFeeDish = Com.Dalvedex.Common.DataManager.Instance.ExecuteQueryReturnTable(queryPackageFinalFeeDish, null);
                //订单信息数据源
                string queryOrderInfo = "SELECT * FROM OrderInfo WHERE UID = '" + orderId + "'";
                // The header fields, totals and discount amounts below all come from the first row
                // of this result.
                if (readFromHis)
                {
                    queryOrderInfo = "SELECT * FROM HisOrderInfo WHERE UID = '" + orderId + "'";
                }
                var orderInfo = Com.Dalvedex.Common.DataManager.Instance.ExecuteQueryReturnTable(queryOrderInfo, null);
                // Only a null result stops here. An empty table passes this check, and the first
                // Rows[0] access on it throws into the outer catch.
                if (object.Equals(orderInfo, null))
                {
                    return;
                }
                //订单桌台数据源
                string queryOrderZhuoTaiInfo = "SELECT * FROM OrderZhuoTai WHERE OrderID = '" + orderId + "'";
                // Holds one row per table linked to the order. Table names and waiters are folded
                // into two strings further down.
                if (readFromHis)
                {
                    queryOrderZhuoTaiInfo = "SELECT * FROM HisOrderZhuoTai WHERE OrderID = '" + orderId + "'";
                }
                // A null result stops the print quietly, the same way as for the order info.
                var orderZhuoTaiInfo = Com.Dalvedex.Common.DataManager.Instance.ExecuteQueryReturnTable(queryOrderZhuoTaiInfo, null);
                if (object.Equals(orderZhuoTaiInfo, null))
                {
                    return;
                }

                //订单菜品数据源--是否合并赠送退菜菜品（是否合并单品折扣）[根据参数配置]
                string queryOrderDish = "";
                // showMergeSameDishPrint chooses between two layouts. One shows one row per
                // ordered line. The other shows one row per identical dish, with quantities and
                // money summed.
                if (!info.showMergeSameDishPrint)
                {
                    //不合并
                    //消费菜品
                    string orderBy = "";
                    // selDishDisplay "0" orders by the time each line was added, then by line
                    // display order. Any other value, including null, orders by dish type print
                    // order and then by dish display order.
                    if (string.Equals(info.selDishDisplay, "0"))
                    {
                        orderBy = " t.AddTime,t.DishDisplayOrder ";
                    }
                    else
                    { //按出菜单设置

                        orderBy = " BaseDishType.PrintOrder,BaseDish.DisplayOrder ";
                    }
                    // Two parts are joined with UNION ALL. Top-level non-package lines (no
                    // ParentID) get UID '-1'. Package lines keep their real UID, which the package
                    // detail rows are matched against further down. Both parts read only
                    // DishStatusID 1 lines and leave out fee rows. The outer filter drops dishes
                    // whose BaseDish.Memo equals '起菜专用菜品'. Under SQL comparison rules a NULL Memo
                    // also fails <>, so those dishes are left out as well.
                    queryOrderDish = "select t.*,BaseDish.Memo,BaseDishType.TypeName,BaseDish.SalePrice,BaseDish.DishName2 from (SELECT '-1' AS UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishZuoFaMoney,DishTotalMoney,DishNum DishNum,DishTuiCaiNum DishTuiCaiNum,DishZengSongNum DishZengSongNum,DishZheKouMoney DishZheKouMoney,DishPaidMoney DishPaidMoney,IsPackage,DishStatusID,DishTypeID,IsTeJia,DishDisplayOrder,AddTime,Memo6 ,OriginPrice FROM OrderZhuoTaiDish "
                        + " WHERE OrderID='" + orderId + "' AND IsPackage <> 1 "
                        + " AND DishStatusID=1 "
                     + " AND IFNULL(ParentID,'')= ''  and DishTypeID<>'" + otherDishTypeId + "'"
                        + " UNION ALL "
                        + " SELECT UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishZuoFaMoney,DishTotalMoney,DishNum,DishTuiCaiNum,DishZengSongNum,DishZheKouMoney,DishPaidMoney,IsPackage,DishStatusID,DishTypeID,IsTeJia,DishDisplayOrder,AddTime,Memo6,OriginPrice FROM OrderZhuoTaiDish"
                    + " WHERE OrderID='" + orderId + "' AND IsPackage = 1  "
                        + " AND DishStatusID=1"
                    + " and DishTypeID<>'" + otherDishTypeId + "'"
                        + ")  as t "
                        + " INNER JOIN BaseDish ON BaseDish.UID = t.DishID"
                    + " INNER JOIN BaseDishType ON BaseDishType.UID = t.DishTypeID"

                    + " LEFT JOIN BaseDishStatisticsType on BaseDishStatisticsType.UID=BaseDish.StatisticsTypeID"
                    + " where BaseDish.Memo<>'起菜专用菜品' " + " ORDER BY " + orderBy;

                    // History counterpart that reads HisOrderZhuoTaiDish and reuses the ORDER BY
                    // chosen above.
                    if (readFromHis)
                    {
                        queryOrderDish = "select t.*,BaseDish.Memo,BaseDishType.TypeName,BaseDish.SalePrice,BaseDish.DishName2 from (SELECT '-1' AS UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishZuoFaMoney,DishTotalMoney,DishNum DishNum,DishTuiCaiNum DishTuiCaiNum,DishZengSongNum DishZengSongNum,DishZheKouMoney DishZheKouMoney,DishPaidMoney DishPaidMoney,IsPackage,DishStatusID,DishTypeID,IsTeJia,DishDisplayOrder,AddTime,Memo6 ,OriginPrice FROM HisOrderZhuoTaiDish "
                            + " WHERE OrderID='" + orderId + "' AND IsPackage <> 1 "
                            + " AND DishStatusID=1  "
                          + " AND IFNULL(ParentID,'')= ''  and DishTypeID<>'" + otherDishTypeId + "'"
                              + " UNION ALL "
                              + " SELECT UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishZuoFaMoney,DishTotalMoney,DishNum,DishTuiCaiNum,DishZengSongNum,DishZheKouMoney,DishPaidMoney,IsPackage,DishStatusID,DishTypeID,IsTeJia,DishDisplayOrder,AddTime,Memo6,OriginPrice FROM HisOrderZhuoTaiDish"
                          + " WHERE OrderID='" + orderId + "' AND IsPackage = 1  "
                              + " AND DishStatusID=1"
                          + " and DishTypeID<>'" + otherDishTypeId + "'"
                              + ")  as t "
                              + " INNER JOIN BaseDish ON BaseDish.UID = t.DishID"
                          + " INNER JOIN BaseDishType ON BaseDishType.UID = t.DishTypeID"
                          + " LEFT JOIN BaseDishStatisticsType on BaseDishStatisticsType.UID=BaseDish.StatisticsTypeID"
                          + " where BaseDish.Memo<>'起菜专用菜品' " + " ORDER BY " + orderBy;
                    }
                }
                else
                {
                    //合并
                    queryOrderDish = "select t.*,BaseDish.Memo,BaseDish.SalePrice, BaseDish.DishName2 from "
                        + "(SELECT '-1' AS UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,SUM(DishTotalMoney) DishTotalMoney,SUM(DishZuoFaMoney) DishZuoFaMoney,SUM(DishNum) DishNum,SUM(DishTuiCaiNum) DishTuiCaiNum,SUM(DishZengSongNum) DishZengSongNum,SUM(DishZheKouMoney) DishZheKouMoney,SUM(DishPaidMoney) DishPaidMoney,IsPackage,DishTypeID,IsTeJia,Memo6,OriginPrice "
                    + " FROM OrderZhuoTaiDish WHERE "
                     + " OrderID='" + orderId + "' AND IsPackage <> 1 "
                             + " AND DishStatusID=1 AND IFNULL(ParentID,'')= ''  and DishTypeID<>'" + otherDishTypeId + "'"
                        + "  GROUP BY DishID,DishName,ZuoFaNames,KouWeiNames,DishPrice,DishVIPPrice,UnitName,IsPackage,DishTypeID,IsTeJia,Memo6,OriginPrice "
                        + " UNION "
                        + " SELECT UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishTotalMoney,DishZuoFaMoney,DishNum,DishTuiCaiNum,DishZengSongNum,DishZheKouMoney,DishPaidMoney,IsPackage,DishTypeID,IsTeJia,Memo6,OriginPrice "
                        + " FROM OrderZhuoTaiDish WHERE "
                + " OrderID='" + orderId + "' AND IsPackage = 1 "
                        + " AND DishStatusID=1"
                 + " and DishTypeID<>'" + otherDishTypeId + "'" + ")  as t "
                        + " INNER JOIN BaseDish ON BaseDish.UID = t.DishID"
                        + " INNER JOIN BaseDishType ON BaseDishType.UID = t.DishTypeID"
                    + " where BaseDish.Memo<>'起菜专用菜品' "
                        + " ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder";
                    // In merged mode, non-package lines are grouped when they share dish, name,
                    // tastes, methods, prices, unit, type, special flag, Memo6 and original price,
                    // and their quantities and money are summed. For example, two lines of 1 × 18
                    // become one line of 2 with 36. Package lines are not grouped and keep their
                    // UID. UNION removes duplicate rows. The order is always print order. This
                    // query does not return TypeName, DishStatusID or AddTime.
                    if (readFromHis)
                    {
                        // History counterpart of the merged query, built from HisOrderZhuoTaiDish
                        // in both parts.
                        queryOrderDish = "select t.*,BaseDish.Memo,BaseDish.SalePrice,BaseDish.DishName2 from "
                       + "(SELECT '-1' AS UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,SUM(DishTotalMoney) DishTotalMoney,SUM(DishZuoFaMoney) DishZuoFaMoney,SUM(DishNum) DishNum,SUM(DishTuiCaiNum) DishTuiCaiNum,SUM(DishZengSongNum) DishZengSongNum,SUM(DishZheKouMoney) DishZheKouMoney,SUM(DishPaidMoney) DishPaidMoney,IsPackage,DishTypeID,IsTeJia,Memo6,OriginPrice "
                       + " FROM HisOrderZhuoTaiDish WHERE "
                        + " OrderID='" + orderId + "' AND IsPackage <> 1 "
                                + " AND DishStatusID=1 AND IFNULL(ParentID,'')= ''  and DishTypeID<>'" + otherDishTypeId + "'"
                           + "  GROUP BY DishID,DishName,ZuoFaNames,KouWeiNames,DishPrice,DishVIPPrice,UnitName,IsPackage,DishTypeID,IsTeJia,Memo6,OriginPrice "
                           + " UNION "
                           + " SELECT UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishTotalMoney,DishZuoFaMoney,DishNum,DishTuiCaiNum,DishZengSongNum,DishZheKouMoney,DishPaidMoney,IsPackage,DishTypeID,IsTeJia,Memo6,OriginPrice "
                           + " FROM HisOrderZhuoTaiDish WHERE "
                   + " OrderID='" + orderId + "' AND IsPackage = 1 "
                           + " AND DishStatusID=1"
                    + " and DishTypeID<>'" + otherDishTypeId + "'" + ")  as t "
                           + " INNER JOIN BaseDish ON BaseDish.UID = t.DishID"
                           + " INNER JOIN BaseDishType ON BaseDishType.UID = t.DishTypeID"
                    + " where BaseDish.Memo<>'起菜专用菜品' "
                           + " ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder";
                    }
                }
                // orderDishList feeds the dish table, the gift and return totals, and the gift and
                // return tables. All of them read columns by name, so a column dropped from any of
                // the four query texts breaks every one of them.
                var orderDishList = Com.Dalvedex.Common.DataManager.Instance.ExecuteQueryReturnTable(queryOrderDish, null);

                //套餐子菜排序
                string queryPackage = "  ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder ";
                // Package detail rows follow the dish order. Add time is used only when lines are
                // not merged and selDishDisplay is "0"; print order is used otherwise. The history
                // variant needs its own text because this ORDER BY names the detail table.
                if (!info.showMergeSameDishPrint)
                {
                    //不合并
                    if (string.Equals(info.selDishDisplay, "0"))
                    {
                        //按加菜顺序
                        queryPackage = "  ORDER BY OrderPackageDishDetail.AddTime,OrderPackageDishDetail.DishDisplayOrder ";
                        if (readFromHis)
                        {
                            queryPackage = "  ORDER BY HisOrderPackageDishDetail.AddTime,HisOrderPackageDishDetail.DishDisplayOrder ";
                        }

                    }
                }

                //套餐子菜 明细菜品获取
                string queryPackageDishDetail = "SELECT OrderPackageDishDetail.*, BaseDish.Memo ,BaseDish.DishName2 FROM OrderPackageDishDetail INNER JOIN BaseDish on BaseDish.UID=OrderPackageDishDetail.DishID  inner join BaseDishType on BaseDishType.UID=BaseDish.TypeID WHERE OrderPackageDishDetail.OrderID = '" + orderId + "' AND OrderPackageDishDetail.DishStatusID = 1 AND IFNULL(OrderPackageDishDetail.ParentID,'') = '' " + queryPackage;
                // History variant of the package detail query, combined with the same ORDER BY
                // suffix.
                if (readFromHis)
                {
                    queryPackageDishDetail = "SELECT HisOrderPackageDishDetail.*, BaseDish.Memo ,BaseDish.DishName2 FROM HisOrderPackageDishDetail INNER JOIN BaseDish on BaseDish.UID=HisOrderPackageDishDetail.DishID  inner join BaseDishType on BaseDishType.UID=BaseDish.TypeID WHERE HisOrderPackageDishDetail.OrderID = '" + orderId + "' AND HisOrderPackageDishDetail.DishStatusID = 1 AND IFNULL(HisOrderPackageDishDetail.ParentID,'') = '' " + queryPackage;
                }
                // Holds all top-level detail rows with status 1 for the order in a single table.
                // Each printed package line scans this table for rows whose OrderZhuoTaiDishID
                // equals its UID.
                var packageDishDetail = Com.Dalvedex.Common.DataManager.Instance.ExecuteQueryReturnTable(queryPackageDishDetail, null);

                //结算方式数据源
                string queryOrderJieSuan = "SELECT OrderJieSuan.*,BaseCaiWuKeMu.IfShiShou FROM OrderJieSuan INNER JOIN BaseCaiWuKeMu ON OrderJieSuan.CWKMID = BaseCaiWuKeMu.UID WHERE OrderJieSuan.OrderID='" + orderId + "' AND OrderJieSuan.IsValid = 1 ORDER BY BaseCaiWuKeMu.IfShiShou, OrderJieSuan.JieSuanOrder";
                if (readFromHis)
                {
                    queryOrderJieSuan = "SELECT HisOrderJieSuan.*,BaseCaiWuKeMu.IfShiShou FROM HisOrderJieSuan INNER JOIN BaseCaiWuKeMu ON HisOrderJieSuan.CWKMID = BaseCaiWuKeMu.UID WHERE HisOrderJieSuan.OrderID='" + orderId + "' AND HisOrderJieSuan.IsValid = 1 ORDER BY BaseCaiWuKeMu.IfShiShou,HisOrderJieSuan.JieSuanOrder";
                }
                // Only valid settlement rows are read. They are ordered by the subject's IfShiShou
                // flag and then by settlement order. IfShiShou also decides further down whether
                // the payment amount gets a minus sign.
                var orderJieSuan = Com.Dalvedex.Common.DataManager.Instance.ExecuteQueryReturnTable(queryOrderJieSuan, null);

                // 单品折扣数据源
                string queryItemDiscount =
                        " select DishName||'(-'||cast((100-ZheKouParam) as varchar(10) )||')' as 单品折扣名称,DishZheKouMoney as 单品折扣金额 from ( "
                        + " select DishName,ZheKouParam,IFNULL(DishZheKouMoney,0) as DishZheKouMoney,AddTime "
                        + " from OrderZhuoTaiDish with(nolock)  where OrderID='" + orderId + "' and ZheKouParam<100 "
                        + " UNION "
                        + " select DishName,ZheKouParam,IFNULL(DishZheKouMoney,0) as DishZheKouMoney,AddTime "
                        + " from OrderZhuoTaiDish with(nolock)  where OrderID='" + orderId + "' and ZheKouParam<100 "
                        + " ) as t "
                        + " order by t.AddTime asc ";
                // The history text unions HisOrderZhuoTaiDish with OrderZhuoTaiDish, using the
                // same columns and filter on both sides.
                if (readFromHis)
                {
                    queryItemDiscount =
                        " select DishName||'(-'||cast((100-ZheKouParam) as varchar(10) )||')' as 单品折扣名称,DishZheKouMoney as 单品折扣金额 from ( "
                        + " select DishName,ZheKouParam,IFNULL(DishZheKouMoney,0) as DishZheKouMoney,AddTime "
                        + " from HisOrderZhuoTaiDish with(nolock)  where OrderID='" + orderId + "' and ZheKouParam<100 "
                        + " UNION "
                        + " select DishName,ZheKouParam,IFNULL(DishZheKouMoney,0) as DishZheKouMoney,AddTime "
                        + " from OrderZhuoTaiDish with(nolock)  where OrderID='" + orderId + "' and ZheKouParam<100 "
                        + " ) as t "
                        + " order by t.AddTime asc ";
                }
                // Each line with ZheKouParam below 100 gives one row. Its name is the dish name
                // followed by "(-", then 100 minus ZheKouParam, then ")". For example, ZheKouParam
                // 85 adds "(-15)" after the name. A missing discount amount counts as 0, and rows
                // are sorted by AddTime.
                var itemDiscountTable = Com.Dalvedex.Common.DataManager.Instance.ExecuteQueryReturnTable(queryItemDiscount, null);
                // Uses the same name as the item discount shell in the design data set.
                itemDiscountTable.TableName = "itemDiscountTable";

                // 统计类型
                string queryStatisticsType = "SELECT IFNULL(sum(DishTotalMoney),0) as 统计类型菜品金额, StatisticsName as 统计类型菜品名称 FROM(  " +
                                            "SELECT OrderZhuoTaiDish.DishTotalMoney,OrderZhuoTaiDish.DishPaidMoney,BaseDishStatisticsType.StatisticsName,CAST(replace(BaseDishStatisticsType.StatisticsCode,'#','') AS int) as StatisticsCode from OrderZhuoTaiDish " +
                                            " INNER JOIN BaseDish ON BaseDish.UID = OrderZhuoTaiDish.DishID " +
                                            " INNER JOIN BaseDishStatisticsType ON BaseDish.StatisticsTypeID = BaseDishStatisticsType.UID " +
                                            " WHERE OrderZhuoTaiDish.OrderID = '" + orderId + "') as t GROUP BY StatisticsCode,StatisticsName order by StatisticsCode";
                // History variant of the statistics query, joined through HisOrderZhuoTaiDish.
                if (readFromHis)
                {
                    queryStatisticsType = "SELECT IFNULL(sum(DishTotalMoney),0) as 统计类型菜品金额, StatisticsName as 统计类型菜品名称 FROM(  " +
                                            "SELECT HisOrderZhuoTaiDish.DishTotalMoney,HisOrderZhuoTaiDish.DishPaidMoney,BaseDishStatisticsType.StatisticsName,CAST(replace(BaseDishStatisticsType.StatisticsCode,'#','') AS int) as StatisticsCode from HisOrderZhuoTaiDish " +
                                            " INNER JOIN BaseDish ON BaseDish.UID = HisOrderZhuoTaiDish.DishID " +
                                            " INNER JOIN BaseDishStatisticsType ON BaseDish.StatisticsTypeID = BaseDishStatisticsType.UID " +
                                            " WHERE HisOrderZhuoTaiDish.OrderID = '" + orderId + "') as t GROUP BY StatisticsCode,StatisticsName order by StatisticsCode";
                }

                // Dish totals of the order are grouped per statistics type. Groups are ordered by
                // the numeric code after '#' is removed, so "#3" sorts as 3 before "#12" as 12. A
                // missing sum becomes 0.
                System.Data.DataTable statisticsTable = Com.Dalvedex.Common.DataManager.Instance.ExecuteQueryReturnTable(queryStatisticsType, null);
                statisticsTable.TableName = "statisticsTable";
                // The extra column holds the plain decimal text, while the original column is
                // rewritten in money format.
                statisticsTable.Columns.Add("统计类型菜品金额2", Type.GetType("System.String"));
                for (int i = 0; i < statisticsTable.Rows.Count; i++)
                {
                    statisticsTable.Rows[i]["统计类型菜品金额"] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Convert.ToDecimal(statisticsTable.Rows[i]["统计类型菜品金额"].ToString()));
                    // This reads the cell after the previous line has rewritten it, so it parses
                    // the money-formatted text rather than the raw sum.
                    statisticsTable.Rows[i]["统计类型菜品金额2"] = Com.Dalvedex.Common.Formatter.DecimalFormatter(Convert.ToDecimal(statisticsTable.Rows[i]["统计类型菜品金额"].ToString()));
                }

                //整单折扣数据源
                string queryOrderZheKou = "SELECT OrderZheKou.*,BaseZheKouTemplate.IsHuiYuanPrice FROM OrderZheKou LEFT JOIN BaseZheKouTemplate ON OrderZheKou.ZKID = BaseZheKouTemplate.UID WHERE OrderZheKou.OrderID='" + orderId + "' AND OrderZheKou.BAK2 <> '0'";
                // History variant of the whole-order discount query.
                if (readFromHis)
                {
                    queryOrderZheKou = "SELECT HisOrderZheKou.*,BaseZheKouTemplate.IsHuiYuanPrice FROM HisOrderZheKou LEFT JOIN BaseZheKouTemplate ON HisOrderZheKou.ZKID = BaseZheKouTemplate.UID WHERE HisOrderZheKou.OrderID='" + orderId + "' AND HisOrderZheKou.BAK2 <> '0'";
                }

                // Holds whole-order discount records whose BAK2 is not '0'. The LEFT JOIN keeps
                // records that have no matching template. Further down only the row count and the
                // last row's ZKName are used.
                var orderZheKouList = Com.Dalvedex.Common.DataManager.Instance.ExecuteQueryReturnTable(queryOrderZheKou, null);

                //餐台数据源
                string zhuotaiStr = "";
                // Gets the last non-empty waiter name from the table rows, e.g. waiters X, empty,
                // Y give "Y".
                string waiterStr = "";
                // Table names are joined with commas, and no comma is added after the last row, so
                // rows A and B give "A,B". Rows whose trimmed name is empty add nothing.
                for (int i = 0; i < orderZhuoTaiInfo.Rows.Count; i++)
                {
                    string zhuotai = orderZhuoTaiInfo.Rows[i]["ZhuoTaiName"].ToString().Trim();
                    string waiter = orderZhuoTaiInfo.Rows[i]["WaiterName"].ToString().Trim();
                    if (!string.IsNullOrEmpty(zhuotai))
                    {
                        zhuotaiStr += zhuotai + (i == orderZhuoTaiInfo.Rows.Count - 1 ? "" : ",");
                    }
                    if (!string.IsNullOrEmpty(waiter))
                    {
                        waiterStr = waiter;
                    }
                }
                string canBieStr = ""; //餐别
                // The meal period is looked up from the order's AddTime. Replacing "T" with a
                // space lets text of the form yyyy-MM-ddTHH:mm:ss parse. If no period is found,
                // the field stays empty.
                var repastType = Com.Dalvedex.Data.CanBieHandler.Instance.GetCurrentCanBieByTime(DateTime.Parse(orderInfo.Rows[0]["AddTime"].ToString().Replace("T", " ")));
                if (!object.Equals(repastType, null))
                {
                    canBieStr = repastType.CBName;
                }
                //赠送合计
                decimal zengSongHeJi = 0;
                // The gift total is gift quantity times unit price, summed over every dish row,
                // e.g. 2 × 18 plus 1 × 30 = 66. In merged mode the quantities are already summed
                // per dish.
                for (int i = 0; i < orderDishList.Rows.Count; i++)
                {
                    if (Convert.ToDecimal(orderDishList.Rows[i]["DishZengSongNum"].ToString()) > 0)
                    {
                        zengSongHeJi += (Convert.ToDecimal(orderDishList.Rows[i]["DishZengSongNum"].ToString()) * Convert.ToDecimal(orderDishList.Rows[i]["DishPrice"].ToString()));
                    }
                }
                // The result is rounded again to two places when it is written into the header
                // row.
                zengSongHeJi = Com.Dalvedex.Common.Formatter.GetMoneyFormatter(zengSongHeJi);
                //退菜合计
                decimal tuicaoHeJi = 0;
                // The return total works the same way with the returned quantity, e.g. 1 × 25 =
                // 25.
                for (int i = 0; i < orderDishList.Rows.Count; i++)
                {
                    if (Convert.ToDecimal(orderDishList.Rows[i]["DishTuiCaiNum"].ToString()) > 0)
                    {
                        tuicaoHeJi += (Convert.ToDecimal(orderDishList.Rows[i]["DishTuiCaiNum"].ToString()) * Convert.ToDecimal(orderDishList.Rows[i]["DishPrice"].ToString()));
                    }
                }
                tuicaoHeJi = Com.Dalvedex.Common.Formatter.GetMoneyFormatter(tuicaoHeJi);                //会员消费信息
                string Huiyuanxinxi = "";
                // This loop builds the member consumption text from the payment rows. For a member
                // card row, Memo3 is decoded from Base64 into a JSON dictionary. For a 签单 row,
                // Memo3 is split on commas. An error in any row only affects that row, because
                // both the inner and the outer catch swallow it.
                for (int i = 0; i < orderJieSuan.Rows.Count; i++)
                {
                    DataRow dr = orderJieSuan.Rows[i];
                    try
                    {
                        // Card rows always end with continue, so they are never also tested as 签单
                        // rows.
                        if (IsSpecialPayMannerInclude(dr["CWKMID"].ToString(), "会员卡") && !string.IsNullOrEmpty(dr["Memo3"].ToString()))
                        {
                            try
                            {
                                Dictionary<string, object> memoDict = Com.Dalvedex.Common.JsonTool.ToDictionary(EncryptorManager.DecodeBase64(dr["Memo3"].ToString()));
                                if (!object.Equals(memoDict, null))
                                {
                                    // Name, card number and level are written only when
                                    // memeberName is non-empty. The consumption and balance lines
                                    // below are written either way.
                                    if (!string.IsNullOrEmpty(memoDict["memeberName"].ToString()))
                                    {
                                        Huiyuanxinxi += "会员:" + memoDict["memeberName"].ToString() + "\r\n";
                                        Huiyuanxinxi +=
                                            "会员卡卡号:" + HYCardIsEncryptForRMReport(memoDict["cardNo"].ToString()) + "\r\n";
                                        string cardLevelName = string.Empty;
                                        try
                                        {
                                            // A missing cardLevelName key makes the dictionary
                                            // indexer throw KeyNotFoundException. The catch turns
                                            // that, like a null value, into an empty level.
                                            cardLevelName = memoDict["cardLevelName"] == null ? "" : memoDict["cardLevelName"].ToString();
                                        }
                                        catch (Exception)
                                        {
                                            cardLevelName = "";
                                        }
                                        Huiyuanxinxi +=
                                             "卡等级:" + cardLevelName + "\r\n";
                                    }
                                    // If payManner, payMoney, zsHisMoney, beforeMoney, czMoney or
                                    // zsMoney is missing or unparsable, the inner catch skips the
                                    // rest of the row. Lines already appended for that row stay in
                                    // the text.
                                    Huiyuanxinxi += memoDict["payManner"].ToString() + "消费:" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Decimal.Parse(memoDict["payMoney"].ToString())) + "\r\n";
                                    // The recharge part is payMoney minus zsHisMoney, and the gift
                                    // part is zsHisMoney. For example, 100 paid with 20 taken from
                                    // gift balance prints 80 and 20.
                                    Huiyuanxinxi += "(充值部分:" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Decimal.Parse(memoDict["payMoney"].ToString()) - Decimal.Parse(memoDict["zsHisMoney"].ToString())) + " 赠送部分: " + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(memoDict["zsHisMoney"].ToString())) + ")\r\n";
                                    // The remaining balance is czMoney plus zsMoney, e.g. 50 + 10
                                    // = 60. The next line splits it again into its two parts.
                                    Huiyuanxinxi += "原金额:" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Decimal.Parse(memoDict["beforeMoney"].ToString())) + "剩余金额:" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Decimal.Parse(memoDict["czMoney"].ToString()) + Decimal.Parse(memoDict["zsMoney"].ToString())) + "\r\n";
                                    Huiyuanxinxi += "(充值余额:" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Decimal.Parse(memoDict["czMoney"].ToString())) + " 赠送余额:" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Decimal.Parse(memoDict["zsMoney"].ToString())) + ")\r\n";
                                }
                            }
                            catch (Exception)
                            {
                                continue;
                            }

                            continue;
                        }
                        // The 签单 test only runs for rows that did not take the member card branch.
                        if (this.IsSpecialPayManner(dr["CWKMID"].ToString(), "签单"))
                        {
                            // Memo3 is read as signer,unit. With fewer than two parts, indexing
                            // the second part throws, so the unit line is lost while the signer
                            // line that was already added stays.
                            string[] qiandanBeizhu = dr["Memo3"].ToString().Split(',');
                            Huiyuanxinxi += "签单人:" + qiandanBeizhu[0] + "签单金额:" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(dr["ShiShouMoney"].ToString())) + "\r\n";
                            Huiyuanxinxi += "签单单位:" + qiandanBeizhu[1] + "\r\n";
                        }
                    }
                    catch (Exception)
                    { }
                }
                //积分信息
                string _MemberJiFeiInfo = "";
                // BAK1 holds points as original,earned,total. The text is filled only when there
                // are exactly three comma parts, so "100,20,120" prints earned 20, original 100
                // and total 120, in that order.
                string[] jifenInfo = orderInfo.Rows[0]["BAK1"].ToString().Split(',');
                if (jifenInfo.Length == 3)
                {
                    _MemberJiFeiInfo += "获得积分:" + jifenInfo[1] + "\r\n";
                    _MemberJiFeiInfo += "原有积分:" + jifenInfo[0] + "\r\n";
                    _MemberJiFeiInfo += "积分总计:" + jifenInfo[2] + "\r\n";
                }

                decimal serviceFee = 0;
                decimal timeFee = 0;
                decimal heyeji = 0;
                // Every fee row adds to heyeji. Only rows named exactly 服务费 or 计时费 also add to
                // their own totals. For example, service 30, time 20 and other 10 give 30, 20 and
                // 60.
                if (packageFinalFeeDish.Rows.Count > 0)
                {
                    for (int i = 0; i < packageFinalFeeDish.Rows.Count; i++)
                    {
                        string feeName = packageFinalFeeDish.Rows[i]["DishName"].ToString();
                        decimal feeMoney = Convert.ToDecimal(packageFinalFeeDish.Rows[i]["DishTotalMoney"]);
                        if (feeName.Equals("服务费"))
                        {
                            serviceFee += Convert.ToDecimal(feeMoney);
                        }
                        if (feeName.Equals("计时费"))
                        {
                            timeFee += Convert.ToDecimal(feeMoney);
                        }
                        heyeji += feeMoney;
                    }
                }

                // dishHeji sums DishPaidMoney over the dish rows that actually get printed. Rows
                // whose quantity formats to "0" are not counted.
                decimal dishHeji = 0;
                #region 设置菜品信息数据源
                // The name dishTable is what the template binds to, and it matches the design
                // shell.
                System.Data.DataTable dishDataTable = new System.Data.DataTable();
                dishDataTable.TableName = "dishTable";
                //菜品字段名称
                dishDataTable.Columns.Add("品名", Type.GetType("System.String"));
                dishDataTable.Columns.Add("别名", Type.GetType("System.String"));
                dishDataTable.Columns.Add("数量", Type.GetType("System.String"));
                dishDataTable.Columns.Add("单价", Type.GetType("System.String"));
                dishDataTable.Columns.Add("单价2", Type.GetType("System.String"));
                dishDataTable.Columns.Add("会员价", Type.GetType("System.String"));
                dishDataTable.Columns.Add("折扣价", Type.GetType("System.String"));
                dishDataTable.Columns.Add("小计", Type.GetType("System.String"));
                dishDataTable.Columns.Add("金额", Type.GetType("System.String"));
                dishDataTable.Columns.Add("金额2", Type.GetType("System.String"));
                dishDataTable.Columns.Add("菜品简介", Type.GetType("System.String"));
                dishDataTable.Columns.Add("单位", Type.GetType("System.String"));
                dishDataTable.Columns.Add("口味", Type.GetType("System.String"));
                dishDataTable.Columns.Add("做法", Type.GetType("System.String"));
                dishDataTable.Columns.Add("原价", Type.GetType("System.String")); ;
                dishDataTable.Columns.Add("做法加价", Type.GetType("System.String")); ;
                dishDataTable.Columns.Add("折前减做法", Type.GetType("System.String")); ;

                // When IsPrintPackageDishForZhangDan is "1", each printed package line is followed
                // by its detail rows.
                bool showPackageDish = Settings.GetSystemConfig("IsPrintPackageDishForZhangDan", "0").Equals("1");

                for (int i = 0; i < orderDishList.Rows.Count; i++)
                {
                    System.Data.DataRow dr = orderDishList.Rows[i];
                    //菜名
                    string cainame = "";
                    string cainamebie = "";
                    // The prefixes stack in this order: special first, then package in front of
                    // it, then the down arrow outermost when the line has a discount amount. A
                    // discounted special package therefore prints "↓(套)(特)" before the name. The
                    // alias uses (s) and (p) in the same positions.
                    cainame = Convert.ToBoolean(dr["IsTeJia"]) ? "(特)" + dr["DishName"].ToString() : dr["DishName"].ToString();
                    cainame = (Convert.ToBoolean(dr["IsPackage"]) ? "(套)" : "") + cainame;
                    cainame = Convert.ToDecimal(dr["DishZheKouMoney"]) > 0 ? "↓" + cainame : cainame;

                    cainamebie = Convert.ToBoolean(dr["IsTeJia"]) ? "(s)" + dr["DishName2"].ToString() : dr["DishName2"].ToString();
                    cainamebie = (Convert.ToBoolean(dr["IsPackage"]) ? "(p)" : "") + cainamebie;
                    cainamebie = Convert.ToDecimal(dr["DishZheKouMoney"]) > 0 ? "↓" + cainamebie : cainamebie;

                    // A line whose quantity formats to "0" gets no dish row, no condiment rows and
                    // no package rows, and it is not added to dishHeji. The gift and return tables
                    // below still read it.
                    if (!Com.Dalvedex.Common.Formatter.DecimalFormatter(Convert.ToDecimal(dr["DishNum"])).Equals("0"))
                    {
                        DataRow drdish = dishDataTable.NewRow();
                        drdish[0] = cainame;
                        drdish[1] = cainamebie;
                        // When IsShowPrecisionForWeightUnit is "1", the quantity shows three
                        // decimals. Otherwise trailing zeros are trimmed only if the text contains
                        // a dot: "2.500" becomes "2.5" and "3.00" becomes "3", while "10" stays
                        // "10". This config is read again for every row.
                        if (Settings.GetSystemConfig("IsShowPrecisionForWeightUnit", "0").Equals("1"))
                        {
                            drdish[2] = Com.Dalvedex.Common.Formatter.DecimalFormatter(Convert.ToDecimal(dr["DishNum"]), 3);

                        }
                        else
                        {
                            string dishNum = dr["DishNum"].ToString();
                            drdish[2] = (dishNum.IndexOf(".") > -1 ? dishNum.TrimEnd("0".ToCharArray()).TrimEnd(".".ToCharArray()) : dishNum);
                        }
                        // Price and amount each appear twice, once through the money formatter and
                        // once through the plain decimal formatter, so a template can pick either.
                        drdish[3] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Convert.ToDecimal(dr["DishPrice"].ToString()));
                        drdish[4] = Com.Dalvedex.Common.Formatter.DecimalFormatter(Convert.ToDecimal(dr["DishPrice"].ToString()));
                        drdish[5] = "";
                        drdish[6] = Com.Dalvedex.Common.Formatter.DecimalFormatter(Convert.ToDecimal(dr["DishVIPPrice"].ToString()));
                        drdish[7] = "";
                        drdish[8] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Convert.ToDecimal(dr["DishTotalMoney"].ToString()));
                        drdish[9] = Com.Dalvedex.Common.Formatter.DecimalFormatter(Convert.ToDecimal(dr["DishTotalMoney"].ToString()));
                        drdish[10] = dr["Memo"].ToString();
                        drdish[11] = dr["UnitName"].ToString();
                        drdish[12] = dr["KouWeiNames"].ToString();
                        drdish[13] = dr["ZuoFaNames"].ToString();
                        drdish[14] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Convert.ToDecimal(dr["OriginPrice"].ToString()));
                        drdish[15] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Convert.ToDecimal(dr["DishZuoFaMoney"].ToString()));
                        // This is the amount before the method surcharge, i.e. DishTotalMoney
                        // minus DishZuoFaMoney, e.g. 38 - 5 = 33.
                        drdish[16] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Convert.ToDecimal(dr["DishTotalMoney"].ToString()) - Convert.ToDecimal(dr["DishZuoFaMoney"].ToString()));
                        dishDataTable.Rows.Add(drdish);
                        // Memo6 is a comma list. Each entry becomes its own "(配)" row with all
                        // other columns blank, placed right after the dish row and before any
                        // package detail rows.
                        if (!object.Equals(dr["Memo6"], null) && !string.IsNullOrEmpty(dr["Memo6"].ToString().Trim()))
                        {
                            string[] peiLiaoArr = dr["Memo6"].ToString().Trim().Split(',');
                            for (int n = 0; n < peiLiaoArr.Count(); n++)
                            {
                                DataRow peiliaoRow = dishDataTable.NewRow();
                                peiliaoRow[0] = "(配)" + peiLiaoArr[n];
                                peiliaoRow[1] = "(配)" + peiLiaoArr[n];
                                peiliaoRow[2] = "";
                                peiliaoRow[3] = "";
                                peiliaoRow[4] = "";
                                peiliaoRow[5] = "";
                                peiliaoRow[6] = "";
                                peiliaoRow[7] = "";
                                peiliaoRow[8] = "";
                                peiliaoRow[9] = "";
                                peiliaoRow[10] = ""; //菜品简介
                                peiliaoRow[11] = "";
                                peiliaoRow[12] = (""); //口味
                                peiliaoRow[13] = ("");//做法
                                peiliaoRow[14] = ("");//原价
                                peiliaoRow[15] = ("");//做法加价
                                peiliaoRow[16] = ("");//折前减做法
                                dishDataTable.Rows.Add(peiliaoRow);
                            }
                        }
                        // & evaluates both operands, but the detail scan still runs only for
                        // package lines while showPackageDish is on. Detail rows print with "* "
                        // before the name and carry quantity, unit, tastes and methods but no
                        // money. The quantity follows the same precision rule as the dish row.
                        if (Convert.ToBoolean(dr["IsPackage"]) & showPackageDish)
                        {
                            // Every package line scans all detail rows, so the work grows with the
                            // number of packages times the number of details.
                            for (int j = 0; j < packageDishDetail.Rows.Count; j++)
                            {
                                DataRow drdetail = packageDishDetail.Rows[j];
                                if (dr["UID"].ToString().Equals(drdetail["OrderZhuoTaiDishID"].ToString()))
                                {
                                    DataRow drdish2 = dishDataTable.NewRow();
                                    drdish2[0] = "* " + drdetail["DishName"].ToString();
                                    drdish2[1] = "* " + drdetail["DishName2"].ToString();
                                    if (Settings.GetSystemConfig("IsShowPrecisionForWeightUnit", "0").Equals("1"))
                                    {
                                        drdish2[2] = Com.Dalvedex.Common.Formatter.DecimalFormatter(Convert.ToDecimal(drdetail["DishNum"]), 3);

                                    }
                                    else
                                    {
                                        string dishNum = drdetail["DishNum"].ToString();
                                        drdish2[2] = (dishNum.IndexOf(".") > -1 ? dishNum.TrimEnd("0".ToCharArray()).TrimEnd(".".ToCharArray()) : dishNum);
                                    }
                                    drdish2[3] = ""; //单价
                                    drdish2[4] = "";//单价2
                                    drdish2[5] = ""; //会员价
                                    drdish2[6] = "";//折扣价
                                    drdish2[7] = ""; //小计
                                    drdish2[8] = "";//DishTotalMoney
                                    drdish2[9] = "";//DishTotalMoney
                                    drdish2[10] = drdetail["Memo"].ToString();//菜品简介                            
                                    drdish2[11] = drdetail["UnitName"].ToString();
                                    drdish2[12] = drdetail["KouWeiNames"].ToString();//口味
                                    drdish2[13] = drdetail["ZuoFaNames"].ToString();//做法
                                    drdish2[14] = "";//原价
                                    drdish2[15] = "";//做法加价
                                    drdish2[16] = "";//折前减做法
                                    dishDataTable.Rows.Add(drdish2);
                                }
                            }
                        }
                        // Only printed lines add their paid amount. Condiment and detail rows add
                        // nothing.
                        dishHeji += Convert.ToDecimal(dr["DishPaidMoney"]);
                    }
                }
                #endregion

                #region 设置赠菜信息数据源
                //创建赠菜表
                System.Data.DataTable dishZSDataTable = new System.Data.DataTable();
                // The gift table columns are filled by position in the order they are added here.
                dishZSDataTable.TableName = "dishZSTable";
                dishZSDataTable.Columns.Add("赠菜菜名", Type.GetType("System.String"));
                dishZSDataTable.Columns.Add("赠菜别名", Type.GetType("System.String"));
                dishZSDataTable.Columns.Add("赠菜单价", Type.GetType("System.String"));
                dishZSDataTable.Columns.Add("赠菜单价2", Type.GetType("System.String"));
                dishZSDataTable.Columns.Add("赠菜数量", Type.GetType("System.String"));
                dishZSDataTable.Columns.Add("赠菜金额", Type.GetType("System.String"));
                dishZSDataTable.Columns.Add("赠菜金额2", Type.GetType("System.String"));
                dishZSDataTable.Columns.Add("赠菜单位", Type.GetType("System.String"));
                dishZSDataTable.Columns.Add("赠菜类型", Type.GetType("System.String"));
                // One gift row is added per dish row with a positive gift quantity. Its amount is
                // quantity times price, e.g. 2 × 18 = 36, and its type column is the fixed text
                // 赠送.
                for (int i = 0; i < orderDishList.Rows.Count; i++)
                {
                    if (Convert.ToDecimal(orderDishList.Rows[i]["DishZengSongNum"].ToString()) > 0)
                    {
                        DataRow drdish = dishZSDataTable.NewRow();
                        drdish[0] = orderDishList.Rows[i]["DishName"].ToString();
                        drdish[1] = orderDishList.Rows[i]["DishName2"].ToString();
                        drdish[2] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Convert.ToDecimal(orderDishList.Rows[i]["DishPrice"].ToString()));
                        drdish[3] = Com.Dalvedex.Common.Formatter.DecimalFormatter(Convert.ToDecimal(orderDishList.Rows[i]["DishPrice"].ToString()));
                        drdish[4] = RemovePoit(orderDishList.Rows[i]["DishZengSongNum"].ToString());
                        drdish[5] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Convert.ToDecimal(orderDishList.Rows[i]["DishZengSongNum"].ToString()) * Convert.ToDecimal(orderDishList.Rows[i]["DishPrice"].ToString()));
                        drdish[6] = Com.Dalvedex.Common.Formatter.DecimalFormatter(Convert.ToDecimal(orderDishList.Rows[i]["DishZengSongNum"].ToString()) * Convert.ToDecimal(orderDishList.Rows[i]["DishPrice"].ToString()));
                        drdish[7] = orderDishList.Rows[i]["UnitName"].ToString();
                        drdish[8] = "赠送";
                        dishZSDataTable.Rows.Add(drdish);
                    }
                }
                #endregion

                #region 设置退菜信息数据源
                //退菜菜品
                System.Data.DataTable dishTCDataTable = new System.Data.DataTable();
                // The return table columns are filled by position in the order they are added
                // here.
                dishTCDataTable.TableName = "dishTCTable";
                dishTCDataTable.Columns.Add("退菜菜名", Type.GetType("System.String"));
                dishTCDataTable.Columns.Add("退菜别名", Type.GetType("System.String"));
                dishTCDataTable.Columns.Add("退菜数量", Type.GetType("System.String"));
                dishTCDataTable.Columns.Add("退菜单位", Type.GetType("System.String"));
                dishTCDataTable.Columns.Add("退菜类型", Type.GetType("System.String"));
                dishTCDataTable.Columns.Add("退菜单价", Type.GetType("System.String"));
                dishTCDataTable.Columns.Add("退菜单价2", Type.GetType("System.String"));
                dishTCDataTable.Columns.Add("退菜金额", Type.GetType("System.String"));
                dishTCDataTable.Columns.Add("退菜金额2", Type.GetType("System.String"));
                // Return rows follow the same pattern, with the returned quantity and the fixed
                // type 退菜. A line skipped from the dish table because its quantity formats to "0"
                // still appears here when its returned quantity is positive.
                for (int i = 0; i < orderDishList.Rows.Count; i++)
                {
                    if (Convert.ToDecimal(orderDishList.Rows[i]["DishTuiCaiNum"].ToString()) > 0)
                    {
                        DataRow drdish = dishTCDataTable.NewRow();
                        drdish[0] = orderDishList.Rows[i]["DishName"].ToString();
                        drdish[1] = orderDishList.Rows[i]["DishName2"].ToString();
                        drdish[2] = RemovePoit(orderDishList.Rows[i]["DishTuiCaiNum"].ToString());
                        drdish[3] = orderDishList.Rows[i]["UnitName"].ToString();
                        drdish[4] = "退菜";
                        drdish[5] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Convert.ToDecimal(orderDishList.Rows[i]["DishPrice"].ToString()));
                        drdish[6] = Com.Dalvedex.Common.Formatter.DecimalFormatter(Convert.ToDecimal(orderDishList.Rows[i]["DishPrice"].ToString()));
                        drdish[7] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Convert.ToDecimal(orderDishList.Rows[i]["DishTuiCaiNum"].ToString()) * Convert.ToDecimal(orderDishList.Rows[i]["DishPrice"].ToString()));
                        drdish[8] = Com.Dalvedex.Common.Formatter.DecimalFormatter(Convert.ToDecimal(orderDishList.Rows[i]["DishTuiCaiNum"].ToString()) * Convert.ToDecimal(orderDishList.Rows[i]["DishPrice"].ToString()));
                        dishTCDataTable.Rows.Add(drdish);
                    }
                }
                #endregion
                #region 支付方式部分
                //创建支付方式表
                System.Data.DataTable cwkmDataTable = new System.Data.DataTable();
                // The payment table has a name, the amount, and the amount signed by IfShiShou.
                cwkmDataTable.TableName = "cwkmTable";
                cwkmDataTable.Columns.Add("支付方式名称", Type.GetType("System.String"));
                cwkmDataTable.Columns.Add("支付方式金额", Type.GetType("System.String"));
                cwkmDataTable.Columns.Add("支付方式金额2", Type.GetType("System.String"));
                // Each valid settlement row gives at most one payment row, and cash rows with
                // change get an extra row. The third column repeats the amount, with a minus sign
                // in front when IfShiShou is false; for example, 50 then shows as "-" followed by
                // the formatted 50. An IfShiShou value that Boolean.Parse cannot read throws into
                // the outer catch.
                for (int i = 0; i < orderJieSuan.Rows.Count; i++)
                {
                    System.Data.DataRow dr = orderJieSuan.Rows[i];
                    string targetCwkmID = dr["CWKMID"].ToString().Trim();
                    System.Data.DataRow drorder = cwkmDataTable.NewRow();
                    if (!IsSpecialPayMannerInclude(targetCwkmID, "现金"))
                    {
                        // A member card row with Memo3 shows the card number from the decoded JSON
                        // in brackets after the subject name. If decoding or the cardNo lookup
                        // throws, the row falls back to the plain name. If the decoded dictionary
                        // is null, no row is added.
                        if (IsSpecialPayMannerInclude(targetCwkmID, "会员卡") && dr["Memo3"] != null && dr["Memo3"].ToString().Trim() != "")
                        {
                            try
                            {
                                Dictionary<string, object> memoDict = Com.Dalvedex.Common.JsonTool.ToDictionary(EncryptorManager.DecodeBase64(dr["Memo3"].ToString().Trim()));
                                if (!object.Equals(memoDict, null))
                                {
                                    drorder[0] = dr["CWKMName"]?.ToString() + "(" + memoDict["cardNo"].ToString() + ")";
                                    drorder[1] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Decimal.Parse(dr["ShiShouMoney"].ToString()));
                                    drorder[2] = Boolean.Parse(dr["IfShiShou"].ToString()) ? Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Decimal.Parse(dr["ShiShouMoney"].ToString())) : "-" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Decimal.Parse(dr["ShiShouMoney"].ToString()));
                                    cwkmDataTable.Rows.Add(drorder);
                                }
                            }
                            catch (Exception)
                            {
                                drorder[0] = dr["CWKMName"];
                                drorder[1] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Decimal.Parse(dr["ShiShouMoney"].ToString()));
                                drorder[2] = Boolean.Parse(dr["IfShiShou"].ToString()) ? Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Decimal.Parse(dr["ShiShouMoney"].ToString())) : "-" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Decimal.Parse(dr["ShiShouMoney"].ToString()));
                                cwkmDataTable.Rows.Add(drorder);
                            }
                        }
                        else
                        if (this.IsSpecialPayManner(targetCwkmID, "抵用券") && dr["Memo1"] != null && dr["Memo1"].ToString().Trim() != "")
                        {
                            // A 抵用券 row with Memo1 shows Memo1 as the count, so Memo1 "2" gives
                            // the name followed by "(2张)".
                            drorder[0] = dr["CWKMName"]?.ToString() + "(" + dr["Memo1"]?.ToString() + "张)";
                            drorder[1] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Decimal.Parse(dr["ShiShouMoney"].ToString()));
                            drorder[2] = Boolean.Parse(dr["IfShiShou"].ToString()) ? Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Decimal.Parse(dr["ShiShouMoney"].ToString())) : "-" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Decimal.Parse(dr["ShiShouMoney"].ToString()));
                            cwkmDataTable.Rows.Add(drorder);
                        }
                        else if (this.IsSpecialPayManner(targetCwkmID, "优惠券") && dr["Memo3"] != null && dr["Memo3"].ToString().Trim() != "")
                        {
                            // A 优惠券 row is named by converting the JSON type through
                            // QuanNameConvertToChineseName, with usecount as the count. Unlike the
                            // card branch, a failure here skips the row completely through
                            // continue.
                            try
                            {
                                Dictionary<string, object> memoDict = Com.Dalvedex.Common.JsonTool.ToDictionary(EncryptorManager.DecodeBase64(dr["Memo3"].ToString().Trim()));
                                if (!object.Equals(memoDict, null))
                                {
                                    drorder[0] = CommonConvertMethod.QuanNameConvertToChineseName(memoDict["type"].ToString()) + "(" + memoDict["usecount"].ToString() + "张)";
                                    drorder[1] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Decimal.Parse(dr["ShiShouMoney"].ToString()));
                                    drorder[2] = Boolean.Parse(dr["IfShiShou"].ToString()) ? Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Decimal.Parse(dr["ShiShouMoney"].ToString())) : "-" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Decimal.Parse(dr["ShiShouMoney"].ToString()));
                                    cwkmDataTable.Rows.Add(drorder);
                                }
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            drorder[0] = dr["CWKMName"];
                            drorder[1] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Decimal.Parse(dr["ShiShouMoney"].ToString()));
                            drorder[2] = Boolean.Parse(dr["IfShiShou"].ToString()) ? Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Decimal.Parse(dr["ShiShouMoney"].ToString())) : "-" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Decimal.Parse(dr["ShiShouMoney"].ToString()));
                            cwkmDataTable.Rows.Add(drorder);
                        }
                    }
                    else
                    {
                        drorder[0] = dr["CWKMName"];
                        drorder[1] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Decimal.Parse(dr["ShiShouMoney"].ToString()));
                        drorder[2] = Boolean.Parse(dr["IfShiShou"].ToString()) ? Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Decimal.Parse(dr["ShiShouMoney"].ToString())) : "-" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Decimal.Parse(dr["ShiShouMoney"].ToString()));
                        cwkmDataTable.Rows.Add(drorder);
                        //现金支付方式的时候，显示出找零
                        if (Decimal.Parse(dr["ZhaoLingMoney"].ToString()) > 0)
                        {
                            // Change is shown only when ZhaoLingMoney is above zero. It gets its
                            // own row directly after the cash row and has no minus sign.
                            DataRow drorderzhaoling = cwkmDataTable.NewRow();
                            drorderzhaoling[0] = "找零";
                            drorderzhaoling[1] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Decimal.Parse(dr["ZhaoLingMoney"].ToString()));
                            drorderzhaoling[2] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Decimal.Parse(dr["ZhaoLingMoney"].ToString()));
                            cwkmDataTable.Rows.Add(drorderzhaoling);
                        }
                    }
                }

                #endregion

                #region 验证是否有优惠，包括整单折扣和抹零
                string youhuiStr = "0";
                // The name yhTable matches the design shell. The table has only a name and an
                // amount column.
                System.Data.DataTable youhuiTable = new System.Data.DataTable();
                youhuiTable.TableName = "yhTable";
                youhuiTable.Columns.Add("优惠名称", Type.GetType("System.String"));
                youhuiTable.Columns.Add("优惠金额", Type.GetType("System.String"));
                // All three order amounts must parse as decimals; otherwise the outer catch ends
                // the print.
                decimal OrderZheKouMoney = decimal.Parse(orderInfo.Rows[0]["OrderZheKouMoney"].ToString());
                decimal OrderYouMianMoney = decimal.Parse(orderInfo.Rows[0]["OrderYouMianMoney"].ToString());
                decimal OrderMoLingMoney = decimal.Parse(orderInfo.Rows[0]["OrderMoLingMoney"].ToString());
                // The discount table is filled only when whole-order discount, free amount and
                // rounding together differ from zero by more than 0.001, e.g. 20 + 0 + 0.5 = 20.5.
                // Otherwise youhuiStr stays "0" and yhTable has no rows, even when item discounts
                // exist.
                if (Math.Abs(OrderZheKouMoney + OrderYouMianMoney + OrderMoLingMoney) > new Decimal(0.001))
                {
                    // This sums every item discount amount; the filter "TRUE" selects all rows.
                    // With no rows the value is 0 and Compute is not called.
                    decimal spheji = itemDiscountTable.Rows.Count > 0 ? Convert.ToDecimal(itemDiscountTable.Compute("sum(单品折扣金额)", "TRUE")) : 0;

                    // When discount records exist, the label is the last record's ZKName, and item
                    // discounts are listed as part of it. That row is split across the two columns
                    // as "(其中单品折扣" and the amount followed by ")". Without records, item discounts
                    // get their own 单品折扣 row.
                    if (orderZheKouList.Rows.Count > 0)
                    {
                        if (Math.Abs(OrderZheKouMoney) >= new Decimal(0.001))
                        {
                            //有折扣
                            DataRow zhekouRow = youhuiTable.NewRow();
                            zhekouRow[0] = orderZheKouList.Rows.Count > 0 ? orderZheKouList.Rows[orderZheKouList.Rows.Count - 1]["ZKName"].ToString() : "折扣";
                            zhekouRow[1] = "-" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(OrderZheKouMoney);
                            youhuiTable.Rows.Add(zhekouRow);
                        }

                        if (itemDiscountTable.Rows.Count > 0)
                        {
                            DataRow zhekouRow2 = youhuiTable.NewRow(); ;
                            zhekouRow2[0] = "(其中单品折扣";
                            zhekouRow2[1] = "-" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(spheji) + ")";
                            youhuiTable.Rows.Add(zhekouRow2);
                        }
                    }
                    else if (itemDiscountTable.Rows.Count > 0)
                    {
                        //有单品折扣
                        DataRow spTaiRow = youhuiTable.NewRow();
                        spTaiRow[0] = "单品折扣";
                        spTaiRow[1] = "-" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(spheji);
                        youhuiTable.Rows.Add(spTaiRow);
                    }
                    // 优免 is listed only when it is at least 0.001.
                    if (OrderYouMianMoney >= new Decimal(0.001))
                    {
                        //有优免
                        DataRow youmianRow = youhuiTable.NewRow();
                        youmianRow[0] = "优免";
                        youmianRow[1] = "-" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(OrderYouMianMoney);
                        youhuiTable.Rows.Add(youmianRow);
                    }
                    // A rounding amount of at least 0.001 prints as 抹零. An amount at or below
                    // -0.001 prints as 四舍五入. Anything in between prints nothing.
                    if (OrderMoLingMoney >= new Decimal(0.001))
                    {
                        //有抹零
                        DataRow molingRow = youhuiTable.NewRow();
                        molingRow[0] = "抹零";
                        molingRow[1] = "-" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(OrderMoLingMoney);
                        youhuiTable.Rows.Add(molingRow);
                    }
                    else if (OrderMoLingMoney <= new Decimal(-0.001))
                    {
                        //有抹零
                        DataRow molingRow = youhuiTable.NewRow();
                        molingRow[0] = "四舍五入";
                        molingRow[1] = "-" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(OrderMoLingMoney);
                        youhuiTable.Rows.Add(molingRow);
                    }
                    // The total discount text is the sum of the three order amounts with a minus
                    // sign in front, e.g. 20 + 0 + 0.5 gives "-" followed by 20.5 formatted.
                    youhuiStr = "-" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(OrderZheKouMoney + OrderYouMianMoney + OrderMoLingMoney);
                }
                #endregion

                // baseInfoTable holds exactly one row of header and total fields. Its column names
                // are the field names the template reads.
                System.Data.DataTable baseInfoTable = new System.Data.DataTable();
                baseInfoTable.TableName = "baseInfoTable";
                baseInfoTable.Columns.Add("单据标题名称", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("门店名称", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("收银员", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("人数", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("服务员", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("桌台号", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("餐别", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("订单号", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("开台时间", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("会员名称", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("会员卡号", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("加密会员卡号", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("打印时间", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("赠送合计", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("退菜合计", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("折前菜品金额合计", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("菜品金额合计", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("消费实际金额合计", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("消费原始金额合计", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("消费原始金额合计含赠送", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("发票金额", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("整单备注", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("打印次数", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("打印次数数字", Type.GetType("System.Int16"));
                baseInfoTable.Columns.Add("会员消费信息", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("积分信息", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("欢迎语1", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("欢迎语2", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("欢迎语3", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("优惠总金额", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("单品折扣总金额", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("统计类型总金额", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("logo路径", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("服务费", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("计时费", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("还需支付", Type.GetType("System.String"));
                baseInfoTable.Columns.Add("客户经理", Type.GetType("System.String"));

                baseInfoTable.Columns.Add("菜品合计金额含未发送", Type.GetType("System.String"));

                DataRow drbase = baseInfoTable.NewRow();
                drbase["单据标题名称"] = "对账单";
                drbase["门店名称"] = Com.Dalvedex.Common.UserManager.StoreName;
                drbase["收银员"] = orderInfo.Rows[0]["JieSuanUserName"].ToString();
                drbase["人数"] = orderInfo.Rows[0]["TotalPeopleNum"].ToString();
                drbase["服务员"] = waiterStr;
                drbase["桌台号"] = zhuotaiStr;
                drbase["餐别"] = canBieStr;
                drbase["订单号"] = orderInfo.Rows[0]["OrderCode"].ToString();
                drbase["开台时间"] = orderInfo.Rows[0]["AddTime"].ToString().Replace("T", " ");
                drbase["会员名称"] = orderInfo.Rows[0]["MemberName"].ToString();
                drbase["会员卡号"] = orderInfo.Rows[0]["MemberID"].ToString();
                drbase["加密会员卡号"] = HYCardIsEncryptForRMReport(orderInfo.Rows[0]["MemberID"].ToString());
                drbase["打印时间"] = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                drbase["赠送合计"] = Math.Round(zengSongHeJi, 2).ToString();
                drbase["退菜合计"] = Math.Round(tuicaoHeJi, 2).ToString();
                // Both dish totals subtract the fee total from the order amounts, e.g. an original
                // amount of 300 with fees of 60 gives 240.00. "#0.00" always prints two decimals
                // and at least one integer digit, so 0.5 gives 0.50.
                drbase["折前菜品金额合计"] = (Convert.ToDecimal(orderInfo.Rows[0]["OrderYuanShiMoney"]) - heyeji).ToString("#0.00");
                drbase["菜品金额合计"] = (Convert.ToDecimal(orderInfo.Rows[0]["OrderShiJiMoney"]) - heyeji).ToString("#0.00");
                drbase["消费实际金额合计"] = Convert.ToDecimal(orderInfo.Rows[0]["OrderShiJiMoney"]).ToString("#0.00");
                drbase["消费原始金额合计"] = Convert.ToDecimal(orderInfo.Rows[0]["OrderYuanShiMoney"]).ToString("#0.00");
                // This is the original amount plus the rounded gift total, e.g. 300 + 66 = 366.00.
                drbase["消费原始金额合计含赠送"] = (Convert.ToDecimal(orderInfo.Rows[0]["OrderYuanShiMoney"]) + Math.Round(zengSongHeJi, 2)).ToString("#0.00");
                drbase["发票金额"] = Convert.ToDecimal(orderInfo.Rows[0]["FaPiaoMoney"]).ToString("#0.00");
                drbase["整单备注"] = orderInfo.Rows[0]["OrderDesc"].ToString();
                // RememberPrintCount is called once for the text field and once for the numeric
                // field, with the same arguments both times.
                drbase["打印次数"] = "第" + RememberPrintCount(1, orderId, "", "", "", "").ToString() + "次打印";
                drbase["打印次数数字"] = RememberPrintCount(1, orderId, "", "", "", "");
                drbase["会员消费信息"] = Huiyuanxinxi;
                drbase["积分信息"] = _MemberJiFeiInfo;
                // The three greeting lines are read from system config and trimmed. A missing key
                // gives an empty line.
                drbase["欢迎语1"] = Com.Dalvedex.Common.Settings.GetSystemConfig("Greeting", "").Trim();
                drbase["欢迎语2"] = Com.Dalvedex.Common.Settings.GetSystemConfig("Greeting2", "").Trim();
                drbase["欢迎语3"] = Com.Dalvedex.Common.Settings.GetSystemConfig("Greeting3", "").Trim();
                drbase["优惠总金额"] = youhuiStr;
                drbase["logo路径"] = "http://localhost:51008/ReportWeb/images/alipay_icon.png";
                // Both totals become "0.00" when their table has no rows. The statistics sum runs
                // over the money-formatted column.
                drbase["单品折扣总金额"] = itemDiscountTable.Rows.Count <= 0 ? "0.00" : Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Convert.ToDecimal(itemDiscountTable.Compute("sum(单品折扣金额)", "TRUE")));
                drbase["统计类型总金额"] = statisticsTable.Rows.Count <= 0 ? "0.00" : Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Convert.ToDecimal(statisticsTable.Compute("sum(统计类型菜品金额)", "TRUE")));
                drbase["服务费"] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(serviceFee);
                drbase["计时费"] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(timeFee);
                // payMoney adds up ShiShouMoney from every valid settlement row, including rows
                // whose IfShiShou is false.
                decimal payMoney = 0;
                //统计已经付的金额
                for (int i = 0; i < orderJieSuan.Rows.Count; i++)
                {
                    payMoney += Convert.ToDecimal(orderJieSuan.Rows[i]["ShiShouMoney"]);
                }
                // 还需支付 is the actual order amount minus payMoney, e.g. 300 - 250 = 50.00.
                // Overpayment gives a negative value.
                drbase["还需支付"] = (Convert.ToDecimal(orderInfo.Rows[0]["OrderShiJiMoney"]) - payMoney).ToString("#0.00");
                drbase["客户经理"] = orderInfo.Rows[0]["ManagerName"].ToString();
                // This total covers printed dish lines only, and fees are not included.
                drbase["菜品合计金额含未发送"] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(dishHeji);

                baseInfoTable.Rows.Add(drbase);

                // The report data is the eight built tables plus configTable. The item discount
                // and statistics tables are added as copies.
                DataSet baseSet = new DataSet();
                baseSet.Tables.Add(dishDataTable);
                baseSet.Tables.Add(dishTCDataTable);
                baseSet.Tables.Add(dishZSDataTable);
                baseSet.Tables.Add(youhuiTable);
                baseSet.Tables.Add(itemDiscountTable.Copy());
                baseSet.Tables.Add(statisticsTable.Copy());
                baseSet.Tables.Add(cwkmDataTable);
                baseSet.Tables.Add(baseInfoTable);
                // The layout settings stored under duizhangSettings are renamed configTable before
                // they are added.
                var duiZhangSettingTable = FastReportSettingUtil.GetReportSetting("duizhangSettings");
                duiZhangSettingTable.TableName = "configTable";
                baseSet.Tables.Add(duiZhangSettingTable);  // 排版配置

                // The template choice follows the same rule as design mode, and the caller's type
                // is passed on as the action.
                if ("".Equals(templateId) || templateId == null || "undefined".Equals(templateId))
                {
                    PrintForFastReport("对账单", baseSet, new Dictionary<string, object> { { "action", type } });
                }
                else
                {
                    PrintForFastReport("对账单-" + templateId, baseSet, new Dictionary<string, object> { { "action", type } });
                }
            }
            catch (Exception e)
            {
                // The full exception text is logged together with the method name, and the caller
                // gets no exception.
                Com.Dalvedex.Common.Log.WriteLog("", "DuiZhangDanFastReport 错误原因:" + e.ToString());
            }            
        }
    }
}
