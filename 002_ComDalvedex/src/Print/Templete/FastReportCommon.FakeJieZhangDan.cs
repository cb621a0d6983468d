/*
 * Builds the data set for the settlement bill (结账单) of one order and hands it to
 * PrintForFastReport under the report name "结账单". When type is "design" it sends only empty, named
 * tables so the layout can be edited without a real order. Otherwise it runs a series of queries
 * keyed by the order id and reshapes the results into string-valued tables: dishes, cooking ways
 * and tastes, returned dishes, gifts, discounts, per-item discounts, statistics types, payment
 * lines and sign lines. It also builds a single-row baseInfoTable of header and total fields and a
 * configTable of report settings. Any exception anywhere in the method is written to the log, and
 * nothing is printed.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;

namespace Com.Dalvedex.Print.Templete
{
    public partial class FastReportCommon : DanJu
    {
        /// <summary>
        /// 结账单生成Dataset
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="isBuDa"></param>
        public void FakeJieZhangDanFastReport(string orderId,bool isBuDa,string type,string printTime)
        {
            //如果是设计 使用fake数据

            try
            {
                // Design mode is chosen by an exact, case-sensitive match on "design". A null type
                // throws here, and the outer catch logs the exception, so nothing is printed in
                // that case either.
                if (type.Equals("design"))
                {
                    //Fake数据
                    DataSet fakeDataSet = new DataSet();
                    // The fake data set only has to carry the table names the report template
                    // binds to. Each table is empty and has no columns. baseInfoTable and
                    // configTable, which the real path adds, are not part of this set.
                    DataTable fakeItemTable = new DataTable();
                    fakeItemTable.TableName = "dishTable";
                    fakeDataSet.Tables.Add(fakeItemTable);
                    DataTable fakeItemTable2 = new DataTable();
                    fakeItemTable2.TableName = "dishZuoFaGroupTable";
                    fakeDataSet.Tables.Add(fakeItemTable2);
                    DataTable fakeItemTable3 = new DataTable();
                    fakeItemTable3.TableName = "dishTCTable";
                    fakeDataSet.Tables.Add(fakeItemTable3);
                    DataTable fakeItemTable4 = new DataTable();
                    fakeItemTable4.TableName = "dishZSTable";
                    fakeDataSet.Tables.Add(fakeItemTable4);
                    DataTable fakeItemTable6 = new DataTable();
                    fakeItemTable6.TableName = "yhTable";
                    fakeDataSet.Tables.Add(fakeItemTable6);
                    DataTable fakeItemTable7 = new DataTable();
                    fakeItemTable7.TableName = "itemDiscountTable";
                    fakeDataSet.Tables.Add(fakeItemTable7);
                    DataTable fakeItemTable8 = new DataTable();
                    fakeItemTable8.TableName = "statisticsTable";
                    fakeDataSet.Tables.Add(fakeItemTable8);
                    DataTable fakeItemTable10 = new DataTable();
                    fakeItemTable10.TableName = "cwkmTable";
                    fakeDataSet.Tables.Add(fakeItemTable10);
                    DataTable fakeItemTable11 = new DataTable();
                    fakeItemTable11.TableName = "signTable";
                    fakeDataSet.Tables.Add(fakeItemTable11);

                    //Fake数据
                    PrintForFastReport("结账单", fakeDataSet, new Dictionary<string, object>() { { "action", "design" } });

                    // Returning here skips every database query, so design mode works even when no
                    // order exists.
                    return;
                }

                // A null order id becomes an empty string, and each single quote is doubled so the
                // value can sit inside the quoted SQL literals below. For example, O'1 becomes
                // O''1. RememberPrintCount further down receives the original orderId, not this
                // escaped copy.
                string sqlOrderId = (orderId ?? string.Empty).Replace("'", "''");

                //餐费标记[00000000000000000000000000011111]
                string caiFeiFlag = DataManager.Instance.ExecuteQueryReturnTable("select UID from SysStoreInfo ", null).Rows[0]["UID"].ToString() + "11111";

                //计时费
                DataTable dtBaseDishJiShiFei = DataManager.Instance.ExecuteQueryReturnTable("select DishName, DishTotalMoney from OrderZhuoTaiDish where OrderID='" + sqlOrderId + "' and DishTypeID ='" + caiFeiFlag + "'", null);

                // The LEFT JOIN keeps the order row even when it has no delivery address, leaving
                // Address, LinkName and LinkTel empty in that case. Everything below reads Rows[0]
                // of this table as the one order row.
                DataTable dtForMainItem = DataManager.Instance.ExecuteQueryReturnTable("SELECT OrderInfo.*,OrderWaiMaiAddress.Address,OrderWaiMaiAddress.LinkName,OrderWaiMaiAddress.LinkTel FROM OrderInfo LEFT JOIN OrderWaiMaiAddress on OrderInfo.UID = OrderWaiMaiAddress.OrderId WHERE OrderInfo.UID = '" + sqlOrderId + "'", null);
                // A null result ends the method without printing or logging.
                if (object.Equals(dtForMainItem, null))
                {
                    return;
                }
                // One row per table the order occupies. These rows are used only to build the
                // table-name list and the waiter name.
                DataTable dtForZhuoTai = DataManager.Instance.ExecuteQueryReturnTable("SELECT * FROM OrderZhuoTai WHERE OrderID = '" + sqlOrderId + "'", null);
                if (object.Equals(dtForZhuoTai, null))
                {
                    return;
                }

                // The first half of the UNION groups the top-level non-package dishes that share
                // the same name, price, cooking ways, tastes, unit and so on into one line with
                // summed amounts. Those grouped lines get the constant UID '-1'. The second half
                // returns package dishes one row each with their real UID, which the package child
                // lookup below needs. Rows of the fee dish type (caiFeiFlag) are excluded from
                // both halves. The inner joins drop any dish whose BaseDish or BaseDishType row is
                // missing. Results are ordered by type PrintOrder, then by dish DisplayOrder.
                string sqlForItem = "select t.*,BaseDish.Memo,BaseDish.SalePrice,BaseDish.DishName2 from (SELECT '-1' AS UID,DishID,DishName,ZuoFaIDs,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,SUM(DishTotalMoney) DishTotalMoney,SUM(DishZuoFaMoney) DishZuoFaMoney,SUM(DishNum) DishNum,SUM(DishTuiCaiNum) DishTuiCaiNum,SUM(DishZengSongNum) DishZengSongNum,SUM(DishZheKouMoney) DishZheKouMoney,SUM(DishPaidMoney) DishPaidMoney,IsPackage,DishTypeID,IsTeJia,Memo6,OriginPrice"
                               + "  FROM OrderZhuoTaiDish WHERE  OrderID='" + sqlOrderId + "' AND IsPackage <> 1 AND IFNULL(ParentID,'')= '' and DishTypeID<>'" + caiFeiFlag + "' GROUP BY DishID,DishName,ZuoFaIDs,ZuoFaNames,KouWeiNames,DishPrice,DishVIPPrice,UnitName,IsPackage,DishTypeID,IsTeJia,Memo6,OriginPrice "
                               + " UNION "
                               + " SELECT UID,DishID,DishName,ZuoFaIDs,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishTotalMoney,DishZuoFaMoney,DishNum,DishTuiCaiNum,DishZengSongNum,DishZheKouMoney,DishPaidMoney,IsPackage,DishTypeID,IsTeJia,Memo6,OriginPrice FROM OrderZhuoTaiDish WHERE OrderID='" + sqlOrderId + "' AND IsPackage = 1 and DishTypeID<>'" + caiFeiFlag + "')"
                               + " as t INNER JOIN BaseDish ON BaseDish.UID = t.DishID INNER JOIN BaseDishType ON BaseDishType.UID = t.DishTypeID ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder";
                // This table drives the main dish list, the gift table, the returned-dish table
                // and the gift total.
                DataTable dtForItem = DataManager.Instance.ExecuteQueryReturnTable(sqlForItem, null);

                //套菜
                string sqlForSubItem = "SELECT OrderPackageDishDetail.*, BaseDish.Memo,BaseDish.DishName2  FROM OrderPackageDishDetail "
                    + " INNER JOIN BaseDish on BaseDish.UID=OrderPackageDishDetail.DishID "
                    + " inner join BaseDishType on BaseDishType.UID=BaseDish.TypeID "
                    + " WHERE OrderPackageDishDetail.OrderID = '" + sqlOrderId + "' AND OrderPackageDishDetail.DishStatusID = 1 AND IFNULL(OrderPackageDishDetail.ParentID,'') = '' "
                    + " ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder ";
                // Package child dishes of this order with DishStatusID = 1 and no ParentID. They
                // are matched to their package through OrderZhuoTaiDishID further down.
                DataTable dtForSubItem = DataManager.Instance.ExecuteQueryReturnTable(sqlForSubItem, null);

                //结账
                string sqlForJieZhang = "SELECT OrderJieSuan.*,BaseCaiWuKeMu.IfShiShou FROM OrderJieSuan "
                    + " INNER JOIN BaseCaiWuKeMu ON OrderJieSuan.CWKMID = BaseCaiWuKeMu.UID WHERE OrderJieSuan.OrderID='" + sqlOrderId + "' AND OrderJieSuan.IsValid = 1 ORDER BY OrderJieSuan.JieSuanOrder";
                // Only valid settlement rows are read, in JieSuanOrder order, which is also the
                // order of the payment lines on the bill. The join adds IfShiShou, which decides
                // whether an amount counts as received.
                DataTable dtForJieZhang = DataManager.Instance.ExecuteQueryReturnTable(sqlForJieZhang, null);

                //菜品折扣
                string sqlForItemDishCount = " select DishName||'(-'||cast((100-ZheKouParam) as varchar(10) )||')' as 单品折扣名称,DishZheKouMoney as 单品折扣金额 from ( select DishName,ZheKouParam,IFNULL(DishZheKouMoney,0) as DishZheKouMoney,AddTime  "
                                   + " from OrderZhuoTaiDish with(nolock)  where OrderID='" + sqlOrderId + "' and ZheKouParam<100    UNION "
                                   + " select DishName,ZheKouParam,IFNULL(DishZheKouMoney,0) as DishZheKouMoney,AddTime from OrderZhuoTaiDish with(nolock)  where OrderID='" + sqlOrderId + "' and ZheKouParam<100 )  "
                                   + " as t order by t.AddTime asc ";

                // Each dish with ZheKouParam below 100 yields a label of the form name(-x), where
                // x is 100 minus ZheKouParam. For example, a dish named 鱼 with ZheKouParam 80
                // gives 鱼(-20). Because both halves of the UNION select the same rows, UNION keeps
                // only distinct rows. Two rows with the same name, parameter, amount and AddTime
                // therefore appear once.
                DataTable dtForItemDishCount = DataManager.Instance.ExecuteQueryReturnTable(sqlForItemDishCount, null);
                // The name must match the template's table name, because this table is later
                // copied into the data set as it is.
                dtForItemDishCount.TableName = "itemDiscountTable";

                //统计类型
                string sqlForStatisticsType = "SELECT IFNULL(sum(DishTotalMoney),0) as 统计类型菜品金额, StatisticsName as 统计类型菜品名称 FROM("
                                    + " SELECT OrderZhuoTaiDish.DishTotalMoney,OrderZhuoTaiDish.DishPaidMoney,BaseDishStatisticsType.StatisticsName,CAST(replace(BaseDishStatisticsType.StatisticsCode,'#','') AS int) as StatisticsCode"
                                    + " from OrderZhuoTaiDish "
                                    + " INNER JOIN BaseDish ON BaseDish.UID = OrderZhuoTaiDish.DishID "
                                    + " INNER JOIN BaseDishStatisticsType ON BaseDish.StatisticsTypeID = BaseDishStatisticsType.UID "
                                    + " WHERE OrderZhuoTaiDish.OrderID = '" + sqlOrderId + "') as t GROUP BY StatisticsCode,StatisticsName order by StatisticsCode";
                // Dish totals are grouped per statistics type. Types are ordered by their code
                // with '#' removed and cast to int, so "#10" sorts after "#9".
                DataTable dtForStatisticsType = DataManager.Instance.ExecuteQueryReturnTable(sqlForStatisticsType, null);
                dtForStatisticsType.TableName = "statisticsTable";
                for (int i = 0; i < dtForStatisticsType.Rows.Count; i++)
                {
                    // Each summed amount is replaced in place by its money-formatted form. The
                    // same column is summed again later for 统计类型总金额.
                    dtForStatisticsType.Rows[i]["统计类型菜品金额"] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(dtForStatisticsType.Rows[i]["统计类型菜品金额"].ToString()));
                }


                //优免
                string sqlForYouMian = "SELECT OrderZheKou.*,BaseZheKouTemplate.IsHuiYuanPrice FROM OrderZheKou LEFT JOIN BaseZheKouTemplate ON OrderZheKou.ZKID = BaseZheKouTemplate.UID WHERE OrderZheKou.OrderID='" + sqlOrderId + "' AND OrderZheKou.BAK2 <> '0'";
                // Discount records whose BAK2 is not '0'. Further down, only the number of rows
                // and the ZKName of the last row are used.
                DataTable dtForYouMian = DataManager.Instance.ExecuteQueryReturnTable(sqlForYouMian, null);

                //桌台
                string tmpZhuoWei = string.Empty;
                string tmpWaiter = string.Empty;//增加服务员打印
                for (int i = 0; i < dtForZhuoTai.Rows.Count; i++)
                {
                    // Names are trimmed. An empty name is skipped but does not change how later
                    // names are joined.
                    string zhuotai = dtForZhuoTai.Rows[i]["ZhuoTaiName"].ToString().Trim();
                    string waiter = dtForZhuoTai.Rows[i]["WaiterName"].ToString().Trim();
                    if (!string.IsNullOrEmpty(zhuotai))
                    {
                        // A comma follows a name unless its row is the last one, so tables A and B
                        // give "A,B".
                        tmpZhuoWei += zhuotai + ((i == dtForZhuoTai.Rows.Count - 1) ? "" : ",");
                    }
                    if (!string.IsNullOrEmpty(waiter))
                    {
                        // When several tables have a waiter, the last non-empty waiter name wins.
                        tmpWaiter = waiter;
                    }
                }
                //餐别
                string tmpCanbie = string.Empty;
                // The meal period is looked up from the order's AddTime, cast directly to
                // DateTime. If no period is found, 餐别 stays empty.
                BaseCanBie canbie = CanBieHandler.Instance.GetCurrentCanBieByTime((DateTime)dtForMainItem.Rows[0]["AddTime"]);
                if (!object.Equals(canbie, null))
                {
                    tmpCanbie = canbie.CBName;
                }

                //赠菜金额合计
                decimal zengCaiMoneyTotal = 0;
                // Gift total: for each dish line with a gift quantity, quantity times DishPrice.
                // For example, 2 gifted at 15.00 adds 30.00.
                for (int i = 0; i < dtForItem.Rows.Count; i++)
                {
                    DataRow row = dtForItem.Rows[i];
                    if (Convert.ToDecimal(row["DishZengSongNum"].ToString()) > 0)
                    {
                        zengCaiMoneyTotal += Convert.ToDecimal(row["DishZengSongNum"].ToString()) * Convert.ToDecimal(row["DishPrice"].ToString());
                    }
                }
                // The raw sum goes through the shared money formatter before it is rounded and
                // printed as 赠送合计.
                zengCaiMoneyTotal = Com.Dalvedex.Common.Formatter.GetMoneyFormatter(zengCaiMoneyTotal);

                //会员信息
                string tmpHuiYuanMoney = string.Empty;
                // Builds the multi-line member and sign-bill text for 会员消费信息, one block per
                // settlement row, each line ending in "\r\n". A failure on one row is swallowed
                // and the next row continues. Any text already added for the failed row stays in
                // the result.
                for (int i = 0; i < dtForJieZhang.Rows.Count; i++)
                {
                    DataRow row = dtForJieZhang.Rows[i];
                    try
                    {
                        // A member-card row with a non-empty Memo3 is decoded. Sign-bill rows go
                        // to the else branch instead.
                        if (IsSpecialPayMannerInclude(row["CWKMID"].ToString(), "会员卡") && !string.IsNullOrEmpty(row["Memo3"].ToString()))
                        {
                            try
                            {
                                // Memo3 holds Base64 text that decodes to a JSON object. The keys
                                // read below must exist: a missing key throws
                                // KeyNotFoundException, the catch swallows it, and the block stops
                                // partway through.
                                Dictionary<string, object> outputData = JsonTool.ToDictionary(EncryptorManager.DecodeBase64(row["Memo3"].ToString()));
                                if (!object.Equals(outputData, null))
                                {
                                    // The name, card number and card level lines are printed only
                                    // when memeberName is non-empty. The consumption and balance
                                    // lines below are printed in either case.
                                    if ( !string.IsNullOrEmpty(outputData["memeberName"].ToString()))
                                    {
                                        tmpHuiYuanMoney = tmpHuiYuanMoney + "会员:" + outputData["memeberName"].ToString() + "\r\n";
                                        // The card number is printed through
                                        // HYCardIsEncryptForRMReport rather than as stored.
                                        tmpHuiYuanMoney = tmpHuiYuanMoney + "会员卡卡号:" + HYCardIsEncryptForRMReport(outputData["cardNo"].ToString()) + "\r\n";
                                        string cardLevelName = string.Empty;
                                        try
                                        {
                                            // A null cardLevelName, or a missing key caught below,
                                            // prints an empty card level rather than dropping the
                                            // block.
                                            cardLevelName = outputData["cardLevelName"] == null ? "" : outputData["cardLevelName"].ToString();
                                        }
                                        catch (Exception ex)
                                        {
                                            cardLevelName = "";
                                        }
                                        tmpHuiYuanMoney = tmpHuiYuanMoney + "卡等级:" + cardLevelName + "\r\n";
                                    }

                                    // The line reads as payManner followed by 消费 and the formatted
                                    // payMoney.
                                    tmpHuiYuanMoney = tmpHuiYuanMoney + outputData["payManner"].ToString() + "消费:" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(outputData["payMoney"].ToString())) + "\r\n";
                                    // The recharge share is payMoney minus zsHisMoney. With
                                    // payMoney 100 and zsHisMoney 20, the line shows 充值部分 80 and
                                    // 赠送部分 20.
                                    tmpHuiYuanMoney = tmpHuiYuanMoney + "(充值部分:" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(outputData["payMoney"].ToString()) - decimal.Parse(outputData["zsHisMoney"].ToString())) + " 赠送部分: " + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(outputData["zsHisMoney"].ToString())) + ")\r\n";
                                    // The remaining balance is the recharge balance plus the gift
                                    // balance. With czMoney 150 and zsMoney 30, 剩余金额 shows 180.
                                    tmpHuiYuanMoney = tmpHuiYuanMoney + "原金额:" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(outputData["beforeMoney"].ToString())) + "剩余金额:" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(outputData["czMoney"].ToString()) + decimal.Parse(outputData["zsMoney"].ToString())) + "\r\n";
                                    tmpHuiYuanMoney = tmpHuiYuanMoney + "(充值余额:" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(outputData["czMoney"].ToString())) + " 赠送余额:" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(outputData["zsMoney"].ToString())) + ")\r\n";
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        else if (IsSpecialPayManner(row["CWKMID"].ToString(), "签单"))
                        {
                            // For a sign bill, Memo3 is "signer,unit". If there is no comma,
                            // outputData[1] throws. The catch at the end of the row swallows it,
                            // leaving the signer line without the unit line.
                            string[] outputData = row["Memo3"].ToString().Split(',');
                            tmpHuiYuanMoney = tmpHuiYuanMoney + "签单人:" + outputData[0] + "签单金额:" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(row["ShiShouMoney"].ToString())) + "\r\n";
                            tmpHuiYuanMoney = tmpHuiYuanMoney + "签单单位:" + outputData[1] + "\r\n";
                        }

                    }
                    catch (Exception ex)
                    {
                    }
                }

                //有积分信息
                string tmpJiFenInfo = string.Empty;
                // BAK1 holds "previous,earned,total" points. Any other number of parts, including
                // an empty value, prints no points block.
                string[] tmpMembAccInfoArray = dtForMainItem.Rows[0]["BAK1"].ToString().Split(',');
                if (tmpMembAccInfoArray.Length == 3)
                {
                    // Earned points print first, then previous points, then the total, even though
                    // earned is the second stored part.
                    tmpJiFenInfo = tmpJiFenInfo + "获得积分:" + tmpMembAccInfoArray[1] + "\r\n";
                    tmpJiFenInfo = tmpJiFenInfo + "原有积分:" + tmpMembAccInfoArray[0] + "\r\n";
                    tmpJiFenInfo = tmpJiFenInfo + "积分总计:" + tmpMembAccInfoArray[2] + "\r\n";
                }

                //计时费
                decimal jishifei = 0m, feiwufei = 0m, dishTotalMoneyTotal = 0m;
                //餐费[计算菜品金额不算餐费]
                if (dtBaseDishJiShiFei.Rows.Count > 0)
                {
                    // Sums the fee rows selected by caiFeiFlag. Rows named 服务费 go to the service
                    // fee and rows named 计时费 go to the time fee. Every fee row, whatever its name,
                    // also goes into dishTotalMoneyTotal, which is later subtracted from the order
                    // totals to give dish-only totals.
                    for (int i = 0; i < dtBaseDishJiShiFei.Rows.Count; i++)
                    {
                        string dishName = dtBaseDishJiShiFei.Rows[i]["DishName"].ToString();
                        decimal dishTotalMoney = Convert.ToDecimal(dtBaseDishJiShiFei.Rows[i]["DishTotalMoney"]);
                        if (dishName.Equals("服务费"))
                        {
                            feiwufei += Convert.ToDecimal(dishTotalMoney);
                        }

                        if (dishName.Equals("计时费"))
                        {
                            jishifei += Convert.ToDecimal(dishTotalMoney);
                        }
                        // Example: a 20.00 service fee and a 10.00 time fee give
                        // dishTotalMoneyTotal 30.00. An order whose original total is 200.00 then
                        // shows 170.00 as 折前菜品金额合计.
                        dishTotalMoneyTotal += dishTotalMoney;
                    }
                }
                //订单信息
                DataTable tableForOrderItem = new DataTable();
                tableForOrderItem.TableName = "dishTable";
                // The column order is fixed because every row below is filled by index 0 to 17,
                // not by name. Inserting or moving a column here shifts all those assignments.
                tableForOrderItem.Columns.Add("品名", typeof(string));
                tableForOrderItem.Columns.Add("别名", typeof(string));
                tableForOrderItem.Columns.Add("数量", typeof(string));
                tableForOrderItem.Columns.Add("单价", typeof(string));
                tableForOrderItem.Columns.Add("单价2", typeof(string));
                tableForOrderItem.Columns.Add("会员价", typeof(string));
                tableForOrderItem.Columns.Add("折扣价", typeof(string));
                tableForOrderItem.Columns.Add("小计", typeof(string));
                tableForOrderItem.Columns.Add("金额", typeof(string));
                tableForOrderItem.Columns.Add("金额2", typeof(string));
                tableForOrderItem.Columns.Add("菜品简介", typeof(string));
                tableForOrderItem.Columns.Add("单位", typeof(string));
                tableForOrderItem.Columns.Add("口味", typeof(string));
                tableForOrderItem.Columns.Add("做法", typeof(string));
                tableForOrderItem.Columns.Add("原价", typeof(string));
                tableForOrderItem.Columns.Add("做法加价", typeof(string));
                tableForOrderItem.Columns.Add("折前减做法", typeof(string));
                tableForOrderItem.Columns.Add("DishID", typeof(string));


                //做法
                DataTable tableForOrderItemCookWay = new DataTable();
                // The cooking-way and taste rows are keyed by DishID so the template can link them
                // to dishTable rows through its own DishID column.
                tableForOrderItemCookWay.TableName = "dishZuoFaGroupTable";
                tableForOrderItemCookWay.Columns.Add("DishID", typeof(string));
                tableForOrderItemCookWay.Columns.Add("做法类型", typeof(string));
                tableForOrderItemCookWay.Columns.Add("做法", typeof(string));

                //套菜
                bool isPrintPackageDish = Settings.GetSystemConfig("IsPrintPackageDishForZhangDan", "0").Equals("1");

                for (int i = 0; i < dtForItem.Rows.Count; i++)
                {
                    DataRow row = dtForItem.Rows[i];
                    string dishName = "";
                    string dishName2 = "";
                    // Prefixes stack in a fixed order: (特) is added first, then (套) in front of
                    // it, then ↓ in front of everything. A discounted special package named 鱼
                    // therefore prints as ↓(套)(特)鱼. The second-name column uses (s) and (p) in
                    // place of (特) and (套).
                    dishName = Convert.ToBoolean(row["IsTeJia"]) ? "(特)" + row["DishName"].ToString() : row["DishName"].ToString();
                    dishName = (Convert.ToBoolean(row["IsPackage"]) ? "(套)" : "") + dishName;
                    dishName = Convert.ToDecimal(row["DishZheKouMoney"]) > 0 ? "↓" + dishName : dishName;
                    dishName2 = Convert.ToBoolean(row["IsTeJia"]) ? "(s)" + row["DishName2"].ToString() : row["DishName2"].ToString();
                    dishName2 = (Convert.ToBoolean(row["IsPackage"]) ? "(p)" : "") + dishName2;
                    dishName2 = Convert.ToDecimal(row["DishZheKouMoney"]) > 0 ? "↓" + dishName2 : dishName2;


                    // A line whose quantity formats to "0" is skipped entirely, together with its
                    // cooking ways, tastes, delivery lines and package children. The gift and
                    // returned-dish tables below still read such lines from dtForItem.
                    if (!Com.Dalvedex.Common.Formatter.DecimalFormatter(Convert.ToDecimal(row["DishNum"])).Equals("0"))
                    {
                        DataRow addRow = tableForOrderItem.NewRow();
                        addRow[0] = dishName;
                        addRow[1] = dishName2;
                        // This setting is read again for every dish line. With "1", the quantity
                        // is formatted with precision 3.
                        if (Com.Dalvedex.Common.Settings.GetSystemConfig("IsShowPrecisionForWeightUnit", "0").Equals("1"))
                        {
                            addRow[2] = Com.Dalvedex.Common.Formatter.DecimalFormatter(Convert.ToDecimal(row["DishNum"]), 3);
                        }
                        else
                        {
                            string numStr = row["DishNum"].ToString();
                            // Trailing zeros and then the dot are trimmed only when the text
                            // contains a dot. For example, "2.500" becomes "2.5" and "3.00"
                            // becomes "3". A value like "10" is left as it is, because trimming
                            // zeros from it would give "1".
                            addRow[2] = numStr.IndexOf(".") > -1 ? numStr.TrimEnd("0".ToCharArray()).TrimEnd(".".ToCharArray()) : numStr;
                        }
                        // 单价 and 金额 use the money formatter, while 单价2 and 金额2 use the plain
                        // decimal formatter on the same values. This gives the template two
                        // renderings to choose from.
                        addRow[3] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Convert.ToDecimal(row["DishPrice"].ToString()));
                        addRow[4] = Com.Dalvedex.Common.Formatter.DecimalFormatter(Convert.ToDecimal(row["DishPrice"].ToString()));
                        addRow[5] = "";
                        addRow[6] = Com.Dalvedex.Common.Formatter.DecimalFormatter(Convert.ToDecimal(row["DishVIPPrice"].ToString()));
                        addRow[7] = "";
                        addRow[8] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Convert.ToDecimal(row["DishTotalMoney"].ToString()));
                        addRow[9] = Com.Dalvedex.Common.Formatter.DecimalFormatter(Convert.ToDecimal(row["DishTotalMoney"].ToString()));
                        addRow[10] = row["Memo"].ToString();
                        addRow[11] = row["UnitName"].ToString();
                        addRow[12] = row["KouWeiNames"].ToString();
                        addRow[13] = row["ZuoFaNames"].ToString();
                        addRow[14] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Convert.ToDecimal(row["OriginPrice"].ToString()));
                        addRow[15] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Convert.ToDecimal(row["DishZuoFaMoney"].ToString()));
                        // 折前减做法 is the line total minus the cooking-way surcharge. A 58.00 line
                        // with 8.00 of surcharge shows 50.00.
                        addRow[16] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Convert.ToDecimal(row["DishTotalMoney"].ToString()) - Convert.ToDecimal(row["DishZuoFaMoney"].ToString()));
                        addRow[17] = row["DishID"].ToString();
                        tableForOrderItem.Rows.Add(addRow);
                        // Called with the line's ZuoFaIDs, the cooking-way table and the DishID,
                        // which is the same key the taste row below uses.
                        DealWithDishZuoFaForGroup(row["ZuoFaIDs"].ToString(), tableForOrderItemCookWay, row["DishID"].ToString());

                        //口味
                        if (!row["KouWeiNames"].ToString().Equals(""))
                        {
                            // Non-empty tastes get their own row with type 口味, next to the
                            // cooking-way rows for the same DishID.
                            DataRow addRowku = tableForOrderItemCookWay.NewRow();
                            addRowku[0] = row["DishID"].ToString();
                            addRowku[1] = "口味";
                            addRowku[2] = row["KouWeiNames"].ToString();
                            tableForOrderItemCookWay.Rows.Add(addRowku);
                        }

                        //配送菜品显示
                        if (!Object.Equals(row["Memo6"], null) && !string.IsNullOrEmpty(row["Memo6"].ToString().Trim()))
                        {
                            // Memo6 is a comma-separated list. Each part becomes a (配) row with
                            // only the two name columns filled. An empty part, as in "a,,b", still
                            // yields a bare (配) row.
                            string[] sArray = row["Memo6"].ToString().Trim().Split(',');
                            for (int v = 0; v < sArray.Count(); v++)
                            {
                                DataRow addRowpeisong = tableForOrderItem.NewRow();
                                addRowpeisong[0] = "(配)" + sArray[v];
                                addRowpeisong[1] = "(配)" + sArray[v];
                                addRowpeisong[2] = "";
                                addRowpeisong[3] = "";
                                addRowpeisong[4] = "";
                                addRowpeisong[5] = "";
                                addRowpeisong[6] = "";
                                addRowpeisong[7] = "";
                                addRowpeisong[8] = "";
                                addRowpeisong[9] = "";
                                addRowpeisong[10] = "";
                                addRowpeisong[11] = "";
                                addRowpeisong[12] = "";
                                addRowpeisong[13] = "";
                                addRowpeisong[14] = "";
                                addRowpeisong[15] = "";
                                addRowpeisong[16] = "";
                                addRowpeisong[17] = "";
                                tableForOrderItem.Rows.Add(addRowpeisong);
                            }
                        }

                        // The single & evaluates both booleans. The result is the same as && here.
                        if (Convert.ToBoolean(row["IsPackage"]) & isPrintPackageDish)
                        {
                            //套菜
                            for (int j = 0; j < dtForSubItem.Rows.Count; j++)
                            {
                                DataRow rowpackage = dtForSubItem.Rows[j];
                                // Only package lines carry their real UID from the query's second
                                // UNION half. Grouped lines have '-1'. Children are matched by
                                // comparing that UID with OrderZhuoTaiDishID, and every child row
                                // is scanned for each package line.
                                if (row["UID"].ToString().Equals(rowpackage["OrderZhuoTaiDishID"].ToString()))
                                {
                                    DataRow addRow2 = tableForOrderItem.NewRow();
                                    // Children are marked with "* " and show only quantity, memo,
                                    // unit, taste and cooking way. Their price and amount columns
                                    // are left empty.
                                    addRow2[0] = "* " + rowpackage["DishName"].ToString();
                                    addRow2[1] = "* " + rowpackage["DishName2"].ToString();
                                    if (Com.Dalvedex.Common.Settings.GetSystemConfig("IsShowPrecisionForWeightUnit", "0").Equals("1"))
                                    {
                                        addRow2[2] = Com.Dalvedex.Common.Formatter.DecimalFormatter(Convert.ToDecimal(rowpackage["DishNum"]), 3);
                                    }
                                    else
                                    {
                                        string numStr = rowpackage["DishNum"].ToString();
                                        addRow2[2] = numStr.IndexOf(".") > -1 ? numStr.TrimEnd("0".ToCharArray()).TrimEnd(".".ToCharArray()) : numStr;
                                    }
                                    addRow2[3] = "";
                                    addRow2[4] = "";
                                    addRow2[5] = "";
                                    addRow2[6] = "";
                                    addRow2[7] = "";
                                    addRow2[8] = "";
                                    addRow2[9] = "";
                                    addRow2[10] = rowpackage["Memo"].ToString();
                                    addRow2[11] = rowpackage["UnitName"].ToString();
                                    addRow2[12] = rowpackage["KouWeiNames"].ToString();
                                    addRow2[13] = rowpackage["ZuoFaNames"].ToString();
                                    addRow2[14] = "";
                                    addRow2[15] = "";
                                    addRow2[16] = "";
                                    addRow2[17] = "";
                                    rowpackage["UID"].ToString();
                                    tableForOrderItem.Rows.Add(addRow2);
                                    // The child's cooking-way and taste rows are keyed by the
                                    // child's UID, not by a DishID.
                                    DealWithDishZuoFaForGroup(row["ZuoFaIDs"].ToString(), tableForOrderItemCookWay, rowpackage["UID"].ToString());
                                    //口味
                                    if (!rowpackage["KouWeiNames"].ToString().Equals(""))
                                    {
                                        DataRow addRowku2 = tableForOrderItemCookWay.NewRow();
                                        addRowku2[0] = rowpackage["UID"].ToString();
                                        addRowku2[1] = "口味";
                                        addRowku2[2] = rowpackage["KouWeiNames"].ToString();
                                        tableForOrderItemCookWay.Rows.Add(addRowku2);
                                    }
                                }
                            }//套菜
                        }//IsPackage
                    }//DishNum
                }//主菜

                //赠菜
                DataTable tableForOrderItemGifts = new DataTable();
                // One gift row per dish line with a positive gift quantity, including lines
                // skipped above because their quantity formatted to "0". The amount uses the same
                // quantity-times-DishPrice formula as the gift total. Columns 5 and 6 both receive
                // the money-formatted value.
                tableForOrderItemGifts.TableName = "dishZSTable";
                tableForOrderItemGifts.Columns.Add("赠菜菜名", typeof(string));
                tableForOrderItemGifts.Columns.Add("赠菜别名", typeof(string));
                tableForOrderItemGifts.Columns.Add("赠菜单价", typeof(string));
                tableForOrderItemGifts.Columns.Add("赠菜单价2", typeof(string));
                tableForOrderItemGifts.Columns.Add("赠菜数量", typeof(string));
                tableForOrderItemGifts.Columns.Add("赠菜金额", typeof(string));
                tableForOrderItemGifts.Columns.Add("赠菜金额2", typeof(string));
                tableForOrderItemGifts.Columns.Add("赠菜单位", typeof(string));
                tableForOrderItemGifts.Columns.Add("赠菜类型", typeof(string));
                for (int i = 0; i < dtForItem.Rows.Count; i++)
                {
                    if (Convert.ToDecimal(dtForItem.Rows[i]["DishZengSongNum"].ToString()) > 0)
                    {
                        DataRow row = tableForOrderItemGifts.NewRow();
                        row[0] = dtForItem.Rows[i]["DishName"].ToString();
                        row[1] = dtForItem.Rows[i]["DishName2"].ToString();
                        row[2] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter((Convert.ToDecimal(dtForItem.Rows[i]["DishPrice"].ToString())));
                        row[3] = Com.Dalvedex.Common.Formatter.DecimalFormatter((Convert.ToDecimal(dtForItem.Rows[i]["DishPrice"].ToString())));
                        // The quantity text goes through RemovePoit before printing.
                        row[4] = RemovePoit(dtForItem.Rows[i]["DishZengSongNum"].ToString());
                        row[5] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Convert.ToDecimal(dtForItem.Rows[i]["DishZengSongNum"].ToString()) * Convert.ToDecimal(dtForItem.Rows[i]["DishPrice"].ToString()));
                        row[6] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Convert.ToDecimal(dtForItem.Rows[i]["DishZengSongNum"].ToString()) * Convert.ToDecimal(dtForItem.Rows[i]["DishPrice"].ToString()));
                        row[7] = dtForItem.Rows[i]["UnitName"].ToString();
                        row[8] = "赠送";
                        tableForOrderItemGifts.Rows.Add(row);
                    }
                }

                //退菜
                DataTable tableForOrderItemDelDish = new DataTable();
                // One returned-dish row per dish line with a positive return quantity, with the
                // type fixed to 退菜.
                tableForOrderItemDelDish.TableName = "dishTCTable";
                tableForOrderItemDelDish.Columns.Add("退菜菜名", typeof(string));
                tableForOrderItemDelDish.Columns.Add("退菜数量", typeof(string));
                tableForOrderItemDelDish.Columns.Add("退菜单位", typeof(string));
                tableForOrderItemDelDish.Columns.Add("退菜类型", typeof(string));
                for (int i = 0; i < dtForItem.Rows.Count; i++)
                {
                    if (Convert.ToDecimal(dtForItem.Rows[i]["DishTuiCaiNum"].ToString()) > 0)
                    {
                        DataRow row = tableForOrderItemDelDish.NewRow();
                        row[0] = dtForItem.Rows[i]["DishName"].ToString();
                        row[1] = RemovePoit(dtForItem.Rows[i]["DishTuiCaiNum"].ToString());
                        row[2] = dtForItem.Rows[i]["UnitName"].ToString();
                        row[3] = "退菜";
                        tableForOrderItemDelDish.Rows.Add(row);
                    }
                }

                //支付方式统计
                //订单实收金额
                float totalShouldPay = 0;
                //是否显示额外信息
                string isExtraInof = "1";

                // Filled only by sign-bill payments, one row each with signer, unit and amount.
                DataTable tableForSign = new DataTable();
                tableForSign.TableName = "signTable";
                tableForSign.Columns.Add("签单人", typeof(string));
                tableForSign.Columns.Add("签单单位", typeof(string));
                tableForSign.Columns.Add("签单金额", typeof(string));

                DataTable tableForOrderCall = new DataTable();
                // Payment lines: a name, the formatted amount, and the same amount with a leading
                // "-" when IfShiShou is false. For example, 50 with IfShiShou false gives "-"
                // followed by the formatted 50.
                tableForOrderCall.TableName = "cwkmTable";
                tableForOrderCall.Columns.Add("支付方式名称", typeof(string));
                tableForOrderCall.Columns.Add("支付方式金额", typeof(string));
                tableForOrderCall.Columns.Add("支付方式金额2", typeof(string));

                // Every branch adds at most one payment line per settlement row. Cash may add a
                // change line as well. The received total and the extra-info flag are updated for
                // every row, whichever branch ran.
                for (int i = 0; i < dtForJieZhang.Rows.Count; i++)
                {
                    DataRow row = dtForJieZhang.Rows[i];
                    string tmpCWKMID = row["CWKMID"].ToString().Trim();
                    DataRow addRow = tableForOrderCall.NewRow();
                    // Cash rows take the else branch at the bottom. The other branches handle
                    // member card, voucher, coupon and sign bill, and the final else handles any
                    // other payment type.
                    if (!IsSpecialPayMannerInclude(tmpCWKMID, "现金"))
                    {
                        if (IsSpecialPayMannerInclude(tmpCWKMID, "会员卡") && row["Memo3"] != null && (row["Memo3"].ToString().Trim() != ""))
                        {
                            try
                            {
                                // When decoding or parsing Memo3 fails, the catch adds the same
                                // line anyway. Only a null dictionary leaves the member-card
                                // payment out of the list.
                                Dictionary<string, object> outputData = JsonTool.ToDictionary(EncryptorManager.DecodeBase64(row["Memo3"].ToString().Trim()));
                                if (!Object.Equals(outputData, null))
                                {
                                    addRow[0] = row["CWKMName"];
                                    addRow[1] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(row["ShiShouMoney"].ToString()));
                                    addRow[2] = (bool.Parse(row["IfShiShou"].ToString()) ? Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(row["ShiShouMoney"].ToString())) : "-" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(row["ShiShouMoney"].ToString())));
                                    tableForOrderCall.Rows.Add(addRow);
                                }
                            }
                            catch (Exception ex)
                            {
                                addRow[0] = row["CWKMName"];
                                addRow[1] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(row["ShiShouMoney"].ToString()));
                                addRow[2] = (bool.Parse(row["IfShiShou"].ToString()) ? Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(row["ShiShouMoney"].ToString())) : "-" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(row["ShiShouMoney"].ToString())));
                                tableForOrderCall.Rows.Add(addRow);
                            }
                        }
                        else if (IsSpecialPayManner(tmpCWKMID, "抵用券") && row["Memo1"] != null && (row["Memo1"].ToString().Trim() != ""))
                        {
                            // For a voucher, Memo1 holds the number of vouchers, so a name X with
                            // Memo1 3 prints as X(3张).
                            addRow[0] = row["CWKMName"] + "(" + row["Memo1"] + "张)";
                            addRow[1] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(row["ShiShouMoney"].ToString()));
                            addRow[2] = (bool.Parse(row["IfShiShou"].ToString()) ? Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(row["ShiShouMoney"].ToString())) : "-" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(row["ShiShouMoney"].ToString())));
                            tableForOrderCall.Rows.Add(addRow);
                        }
                        else if (IsSpecialPayManner(tmpCWKMID, "优惠券") && row["Memo3"] != null && (row["Memo3"].ToString().Trim() != ""))
                        {

                            try
                            {
                                Dictionary<string, object> outputData = JsonTool.ToDictionary(EncryptorManager.DecodeBase64(row["Memo3"].ToString().Trim()));
                                if (!Object.Equals(outputData, null))
                                {
                                    // For a coupon, the name comes from
                                    // QuanNameConvertToChineseName on the decoded type, plus the
                                    // usecount. If decoding fails or a key is missing, the empty
                                    // catch leaves this payment out of cwkmTable.
                                    addRow[0] = CommonConvertMethod.QuanNameConvertToChineseName(outputData["type"].ToString()) + "(" + outputData["usecount"].ToString() + "张)";
                                    addRow[1] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(row["ShiShouMoney"].ToString()));
                                    addRow[2] = (bool.Parse(row["IfShiShou"].ToString()) ? Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(row["ShiShouMoney"].ToString())) : "-" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(row["ShiShouMoney"].ToString())));
                                    tableForOrderCall.Rows.Add(addRow);
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        else if (IsSpecialPayManner(tmpCWKMID, "签单"))
                        {
                            // Memo3 is split on commas. The unit falls back to empty when there is
                            // only one part, and the signer is always part 0.
                            string[] tmpPayDetails = row["Memo3"].ToString().Split(',');

                            DataRow addRowqiandan = tableForSign.NewRow();
                            addRowqiandan[0] = tmpPayDetails[0];
                            addRowqiandan[1] = tmpPayDetails.Length > 1 ? tmpPayDetails[1] : "";
                            addRowqiandan[2] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(row["ShiShouMoney"].ToString()));
                            tableForSign.Rows.Add(addRowqiandan);

                            addRow[0] = row["CWKMName"];
                            addRow[1] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(row["ShiShouMoney"].ToString()));
                            addRow[2] = (bool.Parse(row["IfShiShou"].ToString()) ? Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(row["ShiShouMoney"].ToString())) : "-" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(row["ShiShouMoney"].ToString())));
                            tableForOrderCall.Rows.Add(addRow);
                        }
                        else
                        {
                            addRow[0] = row["CWKMName"];
                            addRow[1] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(row["ShiShouMoney"].ToString()));
                            addRow[2] = (bool.Parse(row["IfShiShou"].ToString()) ? Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(row["ShiShouMoney"].ToString())) : "-" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(row["ShiShouMoney"].ToString())));
                            tableForOrderCall.Rows.Add(addRow);
                        }
                    }
                    else
                    {
                        addRow[0] = row["CWKMName"];
                        addRow[1] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(row["ShiShouMoney"].ToString()));
                        addRow[2] = (bool.Parse(row["IfShiShou"].ToString()) ? Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(row["ShiShouMoney"].ToString())) : "-" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(row["ShiShouMoney"].ToString())));
                        tableForOrderCall.Rows.Add(addRow);

                        // After a cash line, a separate 找零 line shows the change when it is
                        // positive, in both amount columns and without a sign.
                        if (decimal.Parse(row["ZhaoLingMoney"].ToString()) > 0)
                        {
                            DataRow addRow1 = tableForOrderCall.NewRow();
                            addRow1[0] = "找零";
                            addRow1[1] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(row["ZhaoLingMoney"].ToString()));
                            addRow1[2] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decimal.Parse(row["ZhaoLingMoney"].ToString()));
                            tableForOrderCall.Rows.Add(addRow1);
                        }
                    }

                    // Only rows flagged IfShiShou add to the received total. bool.Parse accepts
                    // only true/false text in any case. Any other text throws, and the whole bill
                    // is abandoned through the outer catch.
                    if (bool.Parse(row["IfShiShou"].ToString()))
                    {
                        totalShouldPay += float.Parse(row["ShiShouMoney"].ToString());
                    }

                    string cwkmname = row["CWKMName"].ToString();
                    // Once any payment name equals 会员卡, 宴请 or 挂账, the flag becomes "0" and stays
                    // "0" for the rest of the loop.
                    if (cwkmname.Equals("会员卡") || cwkmname.Equals("宴请") || cwkmname.Equals("挂账"))
                    {
                        isExtraInof = "0";
                    }
                }

                //优惠
                string tmpYouHuiZongMoney = "0";

                DataTable tableForYouHui = new DataTable();
                // Discount lines are built only when order discount, exemption and rounding do not
                // net to zero. In that case the total is "0". For example, a discount of 10 and
                // rounding of -10 net to 0, so no lines are printed.
                tableForYouHui.TableName = "yhTable";
                tableForYouHui.Columns.Add("优惠名称", typeof(string));
                tableForYouHui.Columns.Add("优惠金额", typeof(string));

                //打折，优免，抹零
                decimal decZheKou = decimal.Parse(dtForMainItem.Rows[0]["OrderZheKouMoney"].ToString());
                decimal decYouMian = decimal.Parse(dtForMainItem.Rows[0]["OrderYouMianMoney"].ToString());
                decimal decMoLingZhaoLing = decimal.Parse(dtForMainItem.Rows[0]["OrderMoLingMoney"].ToString());
                // The 0.001 threshold treats tiny decimal remainders as zero.
                if (Math.Abs(decZheKou + decYouMian + decMoLingZhaoLing) > 0.001m)
                {
                    // The per-item discount total is the sum of the item-discount amounts. It is
                    // computed only when that table has rows, because Compute on no rows does not
                    // give a number.
                    decimal dpMoney = (dtForItemDishCount.Rows.Count > 0) ? Convert.ToDecimal(dtForItemDishCount.Compute("sum(单品折扣金额)", "TRUE")) : 0;
                    // When discount records exist, the order discount line is named after the last
                    // record's ZKName. The item discounts then follow as a bracketed "of which"
                    // line: the label opens the bracket and the amount closes it. With no records,
                    // item discounts appear as a standalone 单品折扣 line.
                    if (dtForYouMian.Rows.Count > 0)
                    {
                        if (Math.Abs(decZheKou) >= 0.001m)
                        {
                            DataRow addrowyh = tableForYouHui.NewRow();
                            addrowyh[0] = dtForYouMian.Rows.Count > 0 ? dtForYouMian.Rows[dtForYouMian.Rows.Count - 1]["ZKName"].ToString() : "折扣";
                            addrowyh[1] = "-" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decZheKou);
                            tableForYouHui.Rows.Add(addrowyh);
                        }
                        if (dtForItemDishCount.Rows.Count > 0)
                        {
                            DataRow addrowyh = tableForYouHui.NewRow();
                            addrowyh[0] = "(其中单品折扣";
                            addrowyh[1] = "-" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(dpMoney) + ")";
                            tableForYouHui.Rows.Add(addrowyh);
                        }
                    }
                    else
                    {
                        if (dtForItemDishCount.Rows.Count > 0)
                        {
                            DataRow addrowyh = tableForYouHui.NewRow();
                            addrowyh[0] = "单品折扣";
                            addrowyh[1] = "-" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(dpMoney);
                            tableForYouHui.Rows.Add(addrowyh);
                        }
                    }

                    // Exemption is printed only when it is positive.
                    if (decYouMian >= 0.001m)
                    {
                        DataRow addrowyh = tableForYouHui.NewRow();
                        addrowyh[0] = "优免";
                        addrowyh[1] = "-" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decYouMian);
                        tableForYouHui.Rows.Add(addrowyh);
                    }
                    // A positive rounding amount prints as 抹零. A negative one prints as 四舍五入, with
                    // "-" placed before the formatted negative value.
                    if (decMoLingZhaoLing >= 0.001m)//抹零
                    {
                        DataRow addrowyh = tableForYouHui.NewRow();
                        addrowyh[0] = "抹零";
                        addrowyh[1] = "-" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decMoLingZhaoLing);
                        tableForYouHui.Rows.Add(addrowyh);
                    }
                    else if (decMoLingZhaoLing <= -0.001m)
                    {
                        DataRow addRowSiShe = tableForYouHui.NewRow();
                        addRowSiShe[0] = "四舍五入";
                        addRowSiShe[1] = "-" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decMoLingZhaoLing);
                        tableForYouHui.Rows.Add(addRowSiShe);
                    }

                    // The total is the three order amounts summed and negated for display. For
                    // example, 10 + 5 + 0.5 gives "-" followed by the formatted 15.5.
                    tmpYouHuiZongMoney = "-" + Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(decZheKou + decYouMian + decMoLingZhaoLing);
                }

                //基本信息
                DataTable baseInfoTable = new DataTable();
                // A single-row table holding every header, total and footer field the template
                // reads by column name.
                baseInfoTable.TableName = "baseInfoTable";
                baseInfoTable.Columns.Add("单据标题名称", typeof(string));
                baseInfoTable.Columns.Add("门店名称", typeof(string));
                baseInfoTable.Columns.Add("收银员", typeof(string));
                baseInfoTable.Columns.Add("人数", typeof(string));
                baseInfoTable.Columns.Add("服务员", typeof(string));
                baseInfoTable.Columns.Add("桌台号", typeof(string));
                baseInfoTable.Columns.Add("餐别", typeof(string));
                baseInfoTable.Columns.Add("订单号", typeof(string));
                baseInfoTable.Columns.Add("开台时间", typeof(string));
                baseInfoTable.Columns.Add("会员名称", typeof(string));
                baseInfoTable.Columns.Add("会员卡号", typeof(string));
                baseInfoTable.Columns.Add("加密会员卡号", typeof(string));
                baseInfoTable.Columns.Add("打印时间", typeof(string));
                baseInfoTable.Columns.Add("赠送合计", typeof(string));
                baseInfoTable.Columns.Add("折前菜品金额合计", typeof(string));
                baseInfoTable.Columns.Add("菜品金额合计", typeof(string));
                baseInfoTable.Columns.Add("消费实际金额合计", typeof(string));
                baseInfoTable.Columns.Add("消费原始金额合计", typeof(string));
                baseInfoTable.Columns.Add("发票金额", typeof(string));
                baseInfoTable.Columns.Add("整单备注", typeof(string));
                baseInfoTable.Columns.Add("打印次数", typeof(string));
                // This is the only non-string column. It keeps the print count numeric alongside
                // the 第…次打印 text.
                baseInfoTable.Columns.Add("打印次数数字", typeof(Int16));
                baseInfoTable.Columns.Add("会员消费信息", typeof(string));
                baseInfoTable.Columns.Add("积分信息", typeof(string));
                baseInfoTable.Columns.Add("欢迎语1", typeof(string));
                baseInfoTable.Columns.Add("欢迎语2", typeof(string));
                baseInfoTable.Columns.Add("欢迎语3", typeof(string));
                baseInfoTable.Columns.Add("优惠总金额", typeof(string));
                baseInfoTable.Columns.Add("单品折扣总金额", typeof(string));
                baseInfoTable.Columns.Add("统计类型总金额", typeof(string));
                baseInfoTable.Columns.Add("logo路径", typeof(string));
                baseInfoTable.Columns.Add("服务费", typeof(string));
                baseInfoTable.Columns.Add("计时费", typeof(string));
                baseInfoTable.Columns.Add("地址", typeof(string));
                baseInfoTable.Columns.Add("联系人", typeof(string));
                baseInfoTable.Columns.Add("联系电话", typeof(string));
                baseInfoTable.Columns.Add("订单实收金额", typeof(string));
                baseInfoTable.Columns.Add("是否显示额外信息", typeof(string));
                DataRow baseInfoRow = baseInfoTable.NewRow();
                // isBuDa marks a reprint by appending (补) to the title.
                baseInfoRow["单据标题名称"] = isBuDa ? "结账单(补)" : "结账单";
                baseInfoRow["门店名称"] = Com.Dalvedex.Common.UserManager.StoreName;
                baseInfoRow["收银员"] = dtForMainItem.Rows[0]["JieSuanUserName"].ToString();
                baseInfoRow["人数"] = dtForMainItem.Rows[0]["TotalPeopleNum"].ToString();
                baseInfoRow["服务员"] = tmpWaiter;
                baseInfoRow["桌台号"] = tmpZhuoWei;
                baseInfoRow["餐别"] = tmpCanbie;
                baseInfoRow["订单号"] = dtForMainItem.Rows[0]["OrderCode"].ToString();
                // Any "T" separator in the AddTime text is replaced with a space.
                baseInfoRow["开台时间"] = dtForMainItem.Rows[0]["AddTime"].ToString().Replace("T", " ");
                baseInfoRow["会员名称"] = dtForMainItem.Rows[0]["MemberName"].ToString();
                baseInfoRow["会员卡号"] = dtForMainItem.Rows[0]["MemberID"].ToString();
                baseInfoRow["加密会员卡号"] = HYCardIsEncryptForRMReport(dtForMainItem.Rows[0]["MemberID"].ToString());
                // A null printTime falls back to the current local time. An empty string is kept
                // as it is.
                baseInfoRow["打印时间"] = (printTime == null) ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : printTime;
                // The gift total is rounded to 2 places and printed with ToString, not with the
                // money formatter.
                baseInfoRow["赠送合计"] = Math.Round(zengCaiMoneyTotal, 2).ToString();
                // The fee rows are removed from both the original and the actual order totals to
                // give dish-only totals. The 消费 totals below keep the fees.
                baseInfoRow["折前菜品金额合计"] = (Convert.ToDecimal(dtForMainItem.Rows[0]["OrderYuanShiMoney"]) - dishTotalMoneyTotal).ToString("#0.00");
                baseInfoRow["菜品金额合计"] = (Convert.ToDecimal(dtForMainItem.Rows[0]["OrderShiJiMoney"]) - dishTotalMoneyTotal).ToString("#0.00");
                baseInfoRow["消费实际金额合计"] = (Convert.ToDecimal(dtForMainItem.Rows[0]["OrderShiJiMoney"])).ToString("#0.00");
                baseInfoRow["消费原始金额合计"] = (Convert.ToDecimal(dtForMainItem.Rows[0]["OrderYuanShiMoney"])).ToString("#0.00");
                baseInfoRow["发票金额"] = (Convert.ToDecimal(dtForMainItem.Rows[0]["FaPiaoMoney"])).ToString("#0.00");
                baseInfoRow["整单备注"] = dtForMainItem.Rows[0]["OrderDesc"].ToString();
                // The text and the numeric count each come from their own call to
                // RememberPrintCount with the same arguments.
                baseInfoRow["打印次数"] = "第" + RememberPrintCount(1, orderId, "", "", "", "").ToString() + "次打印";
                baseInfoRow["打印次数数字"] = RememberPrintCount(1, orderId, "", "", "", "");
                baseInfoRow["会员消费信息"] = tmpHuiYuanMoney;
                baseInfoRow["积分信息"] = tmpJiFenInfo;
                // Three greeting lines come from system config, with an empty default, and are
                // trimmed.
                baseInfoRow["欢迎语1"] = Com.Dalvedex.Common.Settings.GetSystemConfig("Greeting", "").Trim();
                baseInfoRow["欢迎语2"] = Com.Dalvedex.Common.Settings.GetSystemConfig("Greeting2", "").Trim();
                baseInfoRow["欢迎语3"] = Com.Dalvedex.Common.Settings.GetSystemConfig("Greeting3", "").Trim();
                baseInfoRow["优惠总金额"] = tmpYouHuiZongMoney;
                // The logo path is a fixed value, not derived from the order or from settings.
                baseInfoRow["logo路径"] = "http://localhost:51008/ReportWeb/images/alipay_icon.png";
                // This is the same sum as dpMoney, but computed regardless of whether the discount
                // block above ran. With no rows it prints "0.00".
                baseInfoRow["单品折扣总金额"] = dtForItemDishCount.Rows.Count <= 0 ? "0.00" : Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Convert.ToDecimal(dtForItemDishCount.Compute("sum(单品折扣金额)", "TRUE")));
                // This sums the statistics amounts after the loop above replaced them with
                // formatted values.
                baseInfoRow["统计类型总金额"] = dtForStatisticsType.Rows.Count <= 0 ? "0.00" : Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Convert.ToDecimal(dtForStatisticsType.Compute("sum(统计类型菜品金额)", "TRUE")));
                baseInfoRow["服务费"] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(feiwufei);
                baseInfoRow["计时费"] = Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(jishifei);
                // A missing address from the LEFT JOIN comes back as DBNull, whose ToString is
                // empty, so the field prints empty either way.
                baseInfoRow["地址"] = dtForMainItem.Rows[0]["Address"] == null ? "" : dtForMainItem.Rows[0]["Address"].ToString();
                baseInfoRow["联系人"] = dtForMainItem.Rows[0]["LinkName"] == null ? "" : dtForMainItem.Rows[0]["LinkName"].ToString();
                baseInfoRow["联系电话"] = dtForMainItem.Rows[0]["LinkTel"] == null ? "" : dtForMainItem.Rows[0]["LinkTel"].ToString();
                // The received total was accumulated as float and is converted to decimal only
                // here, for two-place output.
                baseInfoRow["订单实收金额"] = Convert.ToDecimal(totalShouldPay).ToString("#0.00");
                baseInfoRow["是否显示额外信息"] = isExtraInof;
                baseInfoTable.Rows.Add(baseInfoRow);
                // The table order here differs from the design set. The template binds by table
                // name.
                DataSet tableDatasey = new DataSet();
                tableDatasey.Tables.Add(tableForOrderItem);
                tableDatasey.Tables.Add(tableForOrderItemCookWay);
                tableDatasey.Tables.Add(tableForOrderItemDelDish);
                tableDatasey.Tables.Add(tableForOrderItemGifts);
                tableDatasey.Tables.Add(tableForYouHui);
                // The query tables are added as copies.
                tableDatasey.Tables.Add(dtForItemDishCount.Copy());
                tableDatasey.Tables.Add(dtForStatisticsType.Copy());
                tableDatasey.Tables.Add(tableForOrderCall);
                tableDatasey.Tables.Add(baseInfoTable);
                tableDatasey.Tables.Add(tableForSign);

                // Report settings stored under "jiezhangSettings" are renamed to configTable
                // before being added.
                DataTable tableForSetting = FastReportSettingUtil.GetReportSetting("jiezhangSettings");
                tableForSetting.TableName = "configTable";
                tableDatasey.Tables.Add(tableForSetting);

                // The caller's type is passed through as the action, so the same data set serves
                // every non-design action.
                PrintForFastReport("结账单", tableDatasey, new Dictionary<string, object>() { { "action", type } });
            }
            catch (Exception ex)
            {
                // The log entry carries the full exception text. The caller gets no signal that
                // printing failed.
                Com.Dalvedex.Common.Log.WriteLog("", "JieZhangDanFastReport 错误原因:" + ex.ToString());
            }
        }
    }
}
