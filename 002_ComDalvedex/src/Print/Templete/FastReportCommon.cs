/*
 * Builds the settlement receipt for one order and hands it to a FastReport template through
 * PrintForFastReport. JieZhangDanFastReport does one of two things. For "design" it sends empty
 * tables that carry the right names. Otherwise it reads the order, its dishes, package items,
 * settlement subjects, discounts and statistics using SQL built from the escaped order id. The
 * rows are reshaped into string-column tables, plus a one-row baseInfoTable of header and total
 * fields and a configTable from the report settings. Print options come from the JieZhangDan80
 * JSON setting and control dish merging and sort order. Any exception is caught and logged, and
 * nothing is printed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Newtonsoft.Json;

namespace Com.Dalvedex.Print.Templete
{
    /// <summary>
    /// 收据打印模板
    /// </summary>
    public partial class FastReportCommon : DanJu
    {
        /// <summary>
        /// 结账单打印
        /// </summary>
        /// <param name="orderId">订单ID</param>
        /// <param name="isBuDa">是否补打，true表示补打，false不是补打</param>
        public void JieZhangDanFastReport(string orderId, bool isBuDa, string type, string printTime)
        {
            // Everything, including the final print call, runs inside this try. Any exception is
            // logged at the bottom, and the method returns without printing or rethrowing.
            try
            {
                // A null type throws here and lands in the outer catch. The "design" action gets
                // empty tables so the template can bind to its data sources without an order.
                // Their names must match the TableName values set on the print path below.
                if (type.Equals("design"))
                {
                    DataSet designDataSet = new DataSet();
                    //菜品金额
                    DataTable designDishTable = new DataTable();
                    designDishTable.TableName = "dishTable";
                    designDataSet.Tables.Add(designDishTable);
                    DataTable designZuoFaGroupTable = new DataTable();
                    designZuoFaGroupTable.TableName = "dishZuoFaGroupTable";
                    designDataSet.Tables.Add(designZuoFaGroupTable);
                    //退菜
                    DataTable designTCTable = new DataTable();
                    designTCTable.TableName = "dishTCTable";
                    designDataSet.Tables.Add(designTCTable);
                    //赠菜
                    DataTable designZSTable = new DataTable();
                    designZSTable.TableName = "dishZSTable";
                    designDataSet.Tables.Add(designZSTable);
                    //优惠金额
                    DataTable designYhTable = new DataTable();
                    designYhTable.TableName = "yhTable";
                    designDataSet.Tables.Add(designYhTable);
                    // The design set offers both yhTable and yhTableCus, the two discount layouts
                    // that the print path fills differently.
                    DataTable designYhTableCus = new DataTable();
                    designYhTableCus.TableName = "yhTableCus";
                    designDataSet.Tables.Add(designYhTableCus);
                    //单品折扣
                    DataTable designItemDiscountTable = new DataTable();
                    designItemDiscountTable.TableName = "itemDiscountTable";
                    designDataSet.Tables.Add(designItemDiscountTable);
                    //统计类型菜品
                    DataTable designStatisticsTable = new DataTable();
                    designStatisticsTable.TableName = "statisticsTable";
                    designDataSet.Tables.Add(designStatisticsTable);
                    //结账科目
                    DataTable designCwkmTable = new DataTable();
                    // Both payment tables are offered. On the print path they differ in member
                    // balance lines and signing lines.
                    designCwkmTable.TableName = "cwkmTable";
                    designDataSet.Tables.Add(designCwkmTable);
                    DataTable designCwkmTableWithMemberBalance = new DataTable();
                    designCwkmTableWithMemberBalance.TableName = "cwkmTableWithMemberBalance";
                    designDataSet.Tables.Add(designCwkmTableWithMemberBalance);
                    DataTable designSignTable = new DataTable();
                    designSignTable.TableName = "signTable";
                    designDataSet.Tables.Add(designSignTable);

                    // The design call returns right after, so no settings or database queries are
                    // touched in this mode.
                    PrintForFastReport("结账单", designDataSet, new Dictionary<string, object> { { "action", "design" } });
                    return;
                }

                #region 获取参数
                // The print options are stored as JSON under the JieZhangDan80 key. Every '^' is
                // stripped before parsing. Empty or unparsable text falls back to a default
                // JieZhangDan.Param, so printing still goes ahead with default options.
                var jsonStr = Settings.GetSystemConfig("JieZhangDan80", "");
                JieZhangDan.Param param;
                if (!string.IsNullOrEmpty(jsonStr))
                {
                    try
                    {
                        param = JsonConvert.DeserializeObject<JieZhangDan.Param>(jsonStr.Replace("^", ""));
                    }
                    catch (Exception e)
                    {
                        param = new JieZhangDan.Param();
                    }
                }
                else
                {
                    param = new JieZhangDan.Param();
                }
                #endregion

                // A null orderId becomes an empty string, and each single quote is doubled so the
                // id can sit inside the quoted SQL literals below; O'1 becomes O''1. An empty id
                // matches no rows.
                string safeOrderId = (orderId ?? string.Empty).Replace("'", "''");

                string sqlCanHeChargeId = "select UID from SysStoreInfo ";
                var dtSqlCanHeChargeId = DataManager.Instance.ExecuteQueryReturnTable(sqlCanHeChargeId, null);
                // Only the first store row is read, so an empty SysStoreInfo throws on Rows[0] and
                // ends in the outer catch. The UID with "11111" appended is the DishTypeID that
                // the dish and package queries exclude and that dtJieSuanCHFei selects on its own.
                string CanHeChargeId = dtSqlCanHeChargeId.Rows[0]["UID"]?.ToString() + "11111"; //餐盒

                //查询订单餐盒的数据
                string sqlJieSuanCHFei = "select DishName, DishTotalMoney from HisOrderZhuoTaiDish where OrderID='" + safeOrderId + "' and DishTypeID ='" + CanHeChargeId + "'";
                // These excluded-type rows feed the service and timing fee sums and dishTotalFee.
                // dishTotalFee is later subtracted from the order totals so the dish subtotals
                // leave these lines out.
                DataTable dtJieSuanCHFei = DataManager.Instance.ExecuteQueryReturnTable(sqlJieSuanCHFei, null);

                #region 订单信息
                // The LEFT JOIN keeps the order even when it has no delivery address row; Address,
                // LinkName and LinkTel then come back as DBNull.
                string orderInfoSql = "SELECT HisOrderInfo.*,HisOrderWaiMaiAddress.Address,HisOrderWaiMaiAddress.LinkName,HisOrderWaiMaiAddress.LinkTel FROM HisOrderInfo LEFT JOIN HisOrderWaiMaiAddress on HisOrderInfo.UID = HisOrderWaiMaiAddress.OrderId WHERE HisOrderInfo.UID = '" + safeOrderId + "'";
                DataTable orderInfoTable = DataManager.Instance.ExecuteQueryReturnTable(orderInfoSql, null);
                // Only a null table stops here. An empty result passes, and the first
                // orderInfoTable.Rows[0] read below throws and is logged.
                if (Equals(orderInfoTable, null))
                    return;
                #endregion
                #region 获取桌台信息
                // One order can span several table rows. All of them are read so their names can
                // be joined further down.
                string zhuoTaiSql = "SELECT * FROM HisOrderZhuoTai WHERE OrderID = '" + safeOrderId + "'";
                DataTable zhuoTaiTable = DataManager.Instance.ExecuteQueryReturnTable(zhuoTaiSql, null);
                if (Equals(zhuoTaiTable, null))
                    return;
                #endregion
                #region 获取菜品信息
                String dishSql = "";
                // With merging off, each ordered line prints as its own row. Non-package lines get
                // the constant UID '-1', while package lines keep their real UID, which the
                // package detail loop matches against OrderZhuoTaiDishID. Only the non-package
                // part is filtered to an empty ParentID.
                if (!param.showMergeSameDishPrint)
                {
                    String sortStr = "";
                    // selDishDisplay "0" sorts by the order's own display order and add time. Any
                    // other value sorts by dish type PrintOrder, then dish DisplayOrder.
                    if (string.Equals(param.selDishDisplay, "0"))
                    {
                        sortStr = " t.DishDisplayOrder,t.AddTime  ";
                    }
                    else
                    {
                        sortStr = " BaseDishType.PrintOrder,BaseDish.DisplayOrder ";
                    }
                    dishSql = @"select t.*,BaseDish.Memo,BaseDish.SalePrice,BaseDish.DishName2 from (SELECT '-1' AS UID,DishID,DishName,ZuoFaIDs,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishTotalMoney DishTotalMoney,DishZuoFaMoney DishZuoFaMoney,DishNum DishNum,DishTuiCaiNum DishTuiCaiNum,DishZengSongNum DishZengSongNum,DishZheKouMoney DishZheKouMoney,DishPaidMoney DishPaidMoney,IsPackage,DishTypeID,IsTeJia,Memo6,OriginPrice,AddTime,DishDisplayOrder  FROM HisOrderZhuoTaiDish WHERE  OrderID='" + safeOrderId + "' AND IsPackage <> 1 AND IFNULL(ParentID,'')= '' and DishTypeID<>'" + CanHeChargeId + @"'  UNION ALL  SELECT UID,DishID,DishName,ZuoFaIDs,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishTotalMoney,DishZuoFaMoney,DishNum,DishTuiCaiNum,DishZengSongNum,DishZheKouMoney,DishPaidMoney,IsPackage,DishTypeID,IsTeJia,Memo6,OriginPrice,AddTime,DishDisplayOrder FROM HisOrderZhuoTaiDish WHERE OrderID='" + safeOrderId + "' AND IsPackage = 1 and DishTypeID<> '" + CanHeChargeId + "')  as t INNER JOIN BaseDish ON BaseDish.UID = t.DishID INNER JOIN BaseDishType ON BaseDishType.UID = t.DishTypeID  LEFT JOIN BaseDishStatisticsType on BaseDishStatisticsType.UID=BaseDish.StatisticsTypeID where BaseDish.Memo<>'起菜专用菜品' ORDER BY " + sortStr;
                }
                else
                {
                    // With merging on, non-package lines with identical name, options, prices,
                    // unit and flags are grouped and their counts and money summed. Two identical
                    // lines with DishNum 1 and 2 become one row with DishNum 3. Package lines are
                    // not grouped, and the sort is fixed to type PrintOrder then DisplayOrder. In
                    // both modes, dishes whose BaseDish.Memo is '起菜专用菜品' are left out.
                    dishSql = @"select t.*,BaseDish.Memo,BaseDish.SalePrice,BaseDish.DishName2 from (SELECT '-1' AS UID,DishID,DishName,ZuoFaIDs,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,SUM(DishTotalMoney) DishTotalMoney,SUM(DishZuoFaMoney) DishZuoFaMoney,SUM(DishNum) DishNum,SUM(DishTuiCaiNum) DishTuiCaiNum,SUM(DishZengSongNum) DishZengSongNum,SUM(DishZheKouMoney) DishZheKouMoney,SUM(DishPaidMoney) DishPaidMoney,IsPackage,DishTypeID,IsTeJia,Memo6,OriginPrice  FROM HisOrderZhuoTaiDish WHERE  OrderID='" + safeOrderId + "' AND IsPackage <> 1 AND IFNULL(ParentID,'')= '' and DishTypeID<>'" + CanHeChargeId + @"' GROUP BY DishID,DishName,ZuoFaIDs,ZuoFaNames,KouWeiNames,DishPrice,DishVIPPrice,UnitName,IsPackage,DishTypeID,IsTeJia,Memo6,OriginPrice  UNION  SELECT UID,DishID,DishName,ZuoFaIDs,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishTotalMoney,DishZuoFaMoney,DishNum,DishTuiCaiNum,DishZengSongNum,DishZheKouMoney,DishPaidMoney,IsPackage,DishTypeID,IsTeJia,Memo6,OriginPrice FROM HisOrderZhuoTaiDish WHERE OrderID='" + safeOrderId + "' AND IsPackage = 1 and DishTypeID<>'" + CanHeChargeId + "')  as t INNER JOIN BaseDish ON BaseDish.UID = t.DishID INNER JOIN BaseDishType ON BaseDishType.UID = t.DishTypeID where BaseDish.Memo<>'起菜专用菜品' ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder";
                }

                // dishTable drives the printed dish rows, the gift total, the gift table and the
                // returned-dish table below.
                DataTable dishTable = DataManager.Instance.ExecuteQueryReturnTable(dishSql, null);
                #endregion
                #region 套餐菜品信息
                string packageDishOrderBy = "  ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder ";
                // Package detail rows follow the main list's order. Placement order applies only
                // when merging is off and selDishDisplay is "0".
                if (!param.showMergeSameDishPrint && string.Equals(param.selDishDisplay, "0"))
                {
                    packageDishOrderBy = "   ORDER BY HisOrderPackageDishDetail.DishDisplayOrder,HisOrderPackageDishDetail.AddTime  ";
                }
                // Only detail rows with DishStatusID 1 and an empty ParentID are read. The dish
                // loop attaches them to their package through OrderZhuoTaiDishID.
                string packageDishSql = "SELECT HisOrderPackageDishDetail.*, BaseDish.Memo,BaseDish.DishName2  FROM HisOrderPackageDishDetail INNER JOIN BaseDish on BaseDish.UID=HisOrderPackageDishDetail.DishID  inner join BaseDishType on BaseDishType.UID=BaseDish.TypeID WHERE HisOrderPackageDishDetail.OrderID = '" + safeOrderId + "' AND HisOrderPackageDishDetail.DishStatusID = 1 AND IFNULL(HisOrderPackageDishDetail.ParentID,'') = '' " + packageDishOrderBy;
                DataTable packageDishTable = DataManager.Instance.ExecuteQueryReturnTable(packageDishSql, null);
                #endregion
                #region 结账科目获取
                // Only valid settlement rows are read, sorted by IfShiShou ascending and then
                // JieSuanOrder, which fixes the order of payment lines on the receipt. IfShiShou
                // is later read with bool.Parse, so its text must parse as a boolean.
                string cwkmSql = "SELECT HisOrderJieSuan.*,BaseCaiWuKeMu.IfShiShou FROM HisOrderJieSuan INNER JOIN BaseCaiWuKeMu ON HisOrderJieSuan.CWKMID = BaseCaiWuKeMu.UID WHERE HisOrderJieSuan.OrderID='" + safeOrderId + "' AND HisOrderJieSuan.IsValid = 1 ORDER BY BaseCaiWuKeMu.IfShiShou, HisOrderJieSuan.JieSuanOrder";
                DataTable cwkmTable = DataManager.Instance.ExecuteQueryReturnTable(cwkmSql, null);

                #endregion
                #region 单品折扣

                // Lines with ZheKouParam under 100 from the history and current dish tables are
                // combined with UNION, which drops exact duplicates. The label is the dish name
                // plus the percentage off: a dish named A with ZheKouParam 80 becomes A(-20).
                // Compute and the template read the Chinese column aliases.
                string itemDiscountSql = " select DishName||'(-'||cast((100-ZheKouParam) as varchar(10) )||')' as 单品折扣名称,DishZheKouMoney as 单品折扣金额 from ( select DishName,ZheKouParam,IFNULL(DishZheKouMoney,0) as DishZheKouMoney,AddTime from HisOrderZhuoTaiDish with(nolock)  where OrderID='" + safeOrderId + "' and ZheKouParam<100   UNION  select DishName,ZheKouParam,IFNULL(DishZheKouMoney,0) as DishZheKouMoney,AddTime from OrderZhuoTaiDish with(nolock)  where OrderID='" + safeOrderId + "' and ZheKouParam<100 ) as t order by t.AddTime asc ";
                DataTable itemDiscountTable = DataManager.Instance.ExecuteQueryReturnTable(itemDiscountSql, null);
                // The template binds to the name itemDiscountTable, and the copy added to the
                // DataSet keeps this name.
                itemDiscountTable.TableName = "itemDiscountTable";
                #endregion
                #region 统计类型菜品

                // Dish money is summed per statistics type. StatisticsCode has its '#' removed and
                // is cast to int, so '#03' groups as 3 and sorts numerically, placing 3 before 10.
                string statisticsSql = "SELECT IFNULL(sum(DishTotalMoney),0) as 统计类型菜品金额, StatisticsName as 统计类型菜品名称 FROM(  SELECT HisOrderZhuoTaiDish.DishTotalMoney,HisOrderZhuoTaiDish.DishPaidMoney,BaseDishStatisticsType.StatisticsName,CAST(replace(BaseDishStatisticsType.StatisticsCode,'#','') AS int) as StatisticsCode from HisOrderZhuoTaiDish  INNER JOIN BaseDish ON BaseDish.UID = HisOrderZhuoTaiDish.DishID  INNER JOIN BaseDishStatisticsType ON BaseDish.StatisticsTypeID = BaseDishStatisticsType.UID  WHERE HisOrderZhuoTaiDish.OrderID = '" + safeOrderId + "') as t GROUP BY StatisticsCode,StatisticsName order by StatisticsCode";
                DataTable statisticsTable = DataManager.Instance.ExecuteQueryReturnTable(statisticsSql, null);
                statisticsTable.TableName = "statisticsTable";
                // Each sum is overwritten in place with its formatted text. The later Compute for
                // 统计类型总金额 works on the values left here.
                for (int i = 0; i < statisticsTable.Rows.Count; i++)
                {
                    statisticsTable.Rows[i]["统计类型菜品金额"] = Formatter.DecimalMoneyFormatter(decimal.Parse(statisticsTable.Rows[i]["统计类型菜品金额"].ToString()));
                }

                #endregion


                #region 优惠信息
                // Discount rows whose BAK2 is '0' are left out. The ZKName of the last returned
                // row labels the order discount line.
                string orderZheKouSql = "SELECT HisOrderZheKou.*,BaseZheKouTemplate.IsHuiYuanPrice FROM HisOrderZheKou LEFT JOIN BaseZheKouTemplate ON HisOrderZheKou.ZKID = BaseZheKouTemplate.UID WHERE HisOrderZheKou.OrderID='" + safeOrderId + "' AND HisOrderZheKou.BAK2 <> '0'";
                DataTable orderZheKouTable = DataManager.Instance.ExecuteQueryReturnTable(orderZheKouSql, null);
                #endregion
                #region 获取桌台名称
                string zhuoTaiName = string.Empty;
                string waiterName = string.Empty;
                // Names are comma-joined, with the separator skipped only after the last row, so
                // rows A and B give "A,B". The waiter is the last non-empty WaiterName found.
                for (int i = 0; i < zhuoTaiTable.Rows.Count; i++)
                {
                    string temp = zhuoTaiTable.Rows[i]["ZhuoTaiName"].ToString().Trim();
                    string temp1 = zhuoTaiTable.Rows[i]["WaiterName"].ToString().Trim();
                    if (!string.IsNullOrEmpty(temp))
                    {
                        zhuoTaiName += temp + (i == zhuoTaiTable.Rows.Count - 1 ? "" : ",");
                    }
                    if (!string.IsNullOrEmpty(temp1))
                    {
                        waiterName = temp1;
                    }
                }
                #endregion
                #region 获取餐别信息
                string cbName = string.Empty;
                // The meal period is chosen from the order's AddTime, so the cast needs a DateTime
                // value in that column. A null result leaves the period blank.
                BaseCanBie cb = CanBieHandler.Instance.GetCurrentCanBieByTime((DateTime)orderInfoTable.Rows[0]["AddTime"]);
                if (!Equals(cb, null))
                {
                    cbName = cb.CBName;
                }
                #endregion
                #region 计算赠送金额
                // The gift total is DishZengSongNum times DishPrice, summed over dishTable rows.
                // Two gifted at 18 plus one at 10 gives 46. Package detail items are not included.
                decimal zengSongMoney = 0M;
                for (int i = 0; i < dishTable.Rows.Count; i++)
                {
                    DataRow dr = dishTable.Rows[i];
                    if (Convert.ToDecimal(dr["DishZengSongNum"].ToString()) > 0)
                    {
                        zengSongMoney = zengSongMoney + Convert.ToDecimal(dr["DishZengSongNum"].ToString()) *
                            Convert.ToDecimal(dr["DishPrice"].ToString());
                    }
                }
                zengSongMoney = Formatter.GetMoneyFormatter(zengSongMoney);
                #endregion
                #region 计算支付类型
                // customerInfo collects member card and signing details as CRLF-separated lines
                // for the 会员消费信息 field.
                string customerInfo = string.Empty;
                for (int i = 0; i < cwkmTable.Rows.Count; i++)
                {
                    DataRow cwkmRow = cwkmTable.Rows[i];
                    // A failure on one settlement row is swallowed so the other rows still add
                    // their text.
                    try
                    {
                        #region 获取会员卡消费信息

                        // Memo3 of a member card payment holds Base64 text that decodes to a JSON
                        // object. Its keys are read below spelled exactly as in the code.
                        if (IsSpecialPayMannerInclude(cwkmRow["CWKMID"].ToString(), "会员卡") && !string.IsNullOrEmpty(cwkmRow["Memo3"].ToString()))
                        {
                            try
                            {
                                var memberCardInfoJsonStr = cwkmRow["Memo3"].ToString();

                                var memberCardInfoDict = JsonTool.ToDictionary(EncryptorManager.DecodeBase64(memberCardInfoJsonStr));
                                if (!Equals(memberCardInfoDict, null))
                                {
                                    // Name, card number and level lines are written only when
                                    // memeberName is not empty. The spend and balance lines below
                                    // are written either way.
                                    if (!string.IsNullOrEmpty(memberCardInfoDict["memeberName"].ToString()))
                                    {
                                        customerInfo = customerInfo + "会员:" + memberCardInfoDict["memeberName"].ToString() + "\r\n";
                                        customerInfo = customerInfo + "会员卡卡号:" + HYCardIsEncryptForRMReport(memberCardInfoDict["cardNo"].ToString()) + "\r\n";

                                        String tmpCardLevel = String.Empty;
                                        try
                                        {
                                            // A missing cardLevelName key throws inside this small
                                            // try and leaves the level blank, so the member lines
                                            // are not dropped.
                                            tmpCardLevel = memberCardInfoDict["cardLevelName"] == null ? "" : memberCardInfoDict["cardLevelName"].ToString();
                                        }
                                        catch (Exception ce)
                                        {
                                            tmpCardLevel = "";
                                        }
                                        customerInfo = customerInfo + "卡等级:" + tmpCardLevel + "\r\n";
                                    }
                                    // Lines are appended one at a time. If a later key is missing
                                    // or fails to parse, the lines already added stay, and the
                                    // inner catch moves on to the next row.
                                    customerInfo = customerInfo + memberCardInfoDict["payManner"].ToString() + "消费:" + Formatter.DecimalMoneyFormatter(decimal.Parse(memberCardInfoDict["payMoney"].ToString())) + "\r\n";
                                    // The stored-value part is payMoney minus zsHisMoney, and the
                                    // gift part is zsHisMoney. payMoney 100 with zsHisMoney 30
                                    // prints 70 and 30.
                                    customerInfo = customerInfo + "(充值部分:" + Formatter.DecimalMoneyFormatter(decimal.Parse(memberCardInfoDict["payMoney"].ToString()) - decimal.Parse(memberCardInfoDict["zsHisMoney"].ToString())) + " 赠送部分: " + Formatter.DecimalMoneyFormatter(decimal.Parse(memberCardInfoDict["zsHisMoney"].ToString())) + ")\r\n";
                                    // The remaining balance is czMoney plus zsMoney, so 50 and 20
                                    // print 70; the next line shows the split.
                                    customerInfo = customerInfo + "原金额:" + Formatter.DecimalMoneyFormatter(decimal.Parse(memberCardInfoDict["beforeMoney"].ToString())) + "剩余金额:" + Formatter.DecimalMoneyFormatter(decimal.Parse(memberCardInfoDict["czMoney"].ToString()) + decimal.Parse(memberCardInfoDict["zsMoney"].ToString())) + "\r\n";
                                    customerInfo = customerInfo + "(充值余额:" + Formatter.DecimalMoneyFormatter(decimal.Parse(memberCardInfoDict["czMoney"].ToString())) + " 赠送余额:" + Formatter.DecimalMoneyFormatter(decimal.Parse(memberCardInfoDict["zsMoney"].ToString())) + ")\r\n";
                                }

                                continue;
                            }
                            catch (Exception ee)
                            {
                                continue;
                            }
                        }
                        #endregion
                        #region 签单记录获取
                        else if (IsSpecialPayManner(cwkmRow["CWKMID"].ToString(), "签单"))
                        {
                            // Memo3 of a signing payment is split at commas into signer and unit.
                            // With no comma, signInfo[1] throws after the first line is already
                            // appended, and the per-row catch swallows it.
                            var signInfo = cwkmRow["Memo3"].ToString().Split(',');
                            customerInfo = customerInfo + "签单人:" + signInfo[0] + "签单金额:" + Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString())) + "\r\n";
                            customerInfo = customerInfo + "签单单位:" + signInfo[1] + "\r\n";
                        }
                        #endregion
                    }
                    catch (Exception e)
                    {

                    }

                }
                #endregion

                #region 积分
                string jifenInfo = string.Empty;
                // BAK1 must hold exactly three comma-separated values, printed as earned [1],
                // previous [0] and total [2]. "100,20,120" prints earned 20, previous 100 and
                // total 120. Any other count leaves the points text empty.
                string[] tmps = orderInfoTable.Rows[0]["BAK1"].ToString().Split(',');
                if (tmps.Length == 3)
                {
                    jifenInfo = jifenInfo + "获得积分:" + tmps[1] + "\r\n";
                    jifenInfo = jifenInfo + "原有积分:" + tmps[0] + "\r\n";
                    jifenInfo = jifenInfo + "积分总计:" + tmps[2] + "\r\n";
                }
                #endregion
                // dishTotalFee adds every excluded-type line, not only the two named fees. A
                // service fee of 10, a timing fee of 5 and another line of 3 give 10, 5 and a
                // total of 18.
                decimal fuwufeiMoney = 0.00M,
                     jishifeiMoney = 0.00M,
                     dishTotalFee = 0.00M;
                //菜品金额,服务费，计时费
                if (dtJieSuanCHFei.Rows.Count > 0)
                {
                    for (int i = 0; i < dtJieSuanCHFei.Rows.Count; i++)
                    {
                        String chargeName = dtJieSuanCHFei.Rows[i]["DishName"].ToString();
                        decimal chargeMoney = Convert.ToDecimal(dtJieSuanCHFei.Rows[i]["DishTotalMoney"]);
                        if (chargeName.Equals("服务费"))
                        {
                            fuwufeiMoney += Convert.ToDecimal(chargeMoney);
                        }
                        if (chargeName.Equals("计时费"))
                        {
                            jishifeiMoney += Convert.ToDecimal(chargeMoney);
                        }
                        dishTotalFee += chargeMoney;
                    }
                }

                #region 构造临时的数据表准备导入插入模板
                // Rows of this table are filled by column position 0 to 17. Adding, removing or
                // reordering a column here shifts every indexed write below, including the
                // ingredient and package rows.
                DataTable tmpDishTable1 = new DataTable();
                tmpDishTable1.TableName = "dishTable";
                tmpDishTable1.Columns.Add("品名", typeof(String));
                tmpDishTable1.Columns.Add("别名", typeof(String));
                tmpDishTable1.Columns.Add("数量", typeof(String));
                tmpDishTable1.Columns.Add("单价", typeof(String));
                tmpDishTable1.Columns.Add("单价2", typeof(String));
                tmpDishTable1.Columns.Add("会员价", typeof(String));
                tmpDishTable1.Columns.Add("折扣价", typeof(String));
                tmpDishTable1.Columns.Add("小计", typeof(String));
                tmpDishTable1.Columns.Add("金额", typeof(String));
                tmpDishTable1.Columns.Add("金额2", typeof(String));
                tmpDishTable1.Columns.Add("菜品简介", typeof(String));
                tmpDishTable1.Columns.Add("单位", typeof(String));
                tmpDishTable1.Columns.Add("口味", typeof(String));
                tmpDishTable1.Columns.Add("做法", typeof(String));
                tmpDishTable1.Columns.Add("原价", typeof(String));
                tmpDishTable1.Columns.Add("做法加价", typeof(String));
                tmpDishTable1.Columns.Add("折前减做法", typeof(String));
                tmpDishTable1.Columns.Add("DishID", typeof(String));

                // A side table of per-dish options keyed by DishID, or by the detail UID for
                // package items, so each option row points at its printed dish row.
                DataTable dishZuoFaGroupTable = new DataTable();
                dishZuoFaGroupTable.TableName = "dishZuoFaGroupTable";
                dishZuoFaGroupTable.Columns.Add("DishID", typeof(String));
                dishZuoFaGroupTable.Columns.Add("做法类型", typeof(String));
                dishZuoFaGroupTable.Columns.Add("做法", typeof(String));
                // Package contents print under their package only when
                // IsPrintPackageDishForZhangDan is "1".
                bool isPackagePingli = Settings.GetSystemConfig("IsPrintPackageDishForZhangDan", "0").Equals("1") ? true : false;
                for (int i = 0; i < dishTable.Rows.Count; i++)
                {
                    var temp = dishTable.Rows[i];
                    string dishNameTemp = "";
                    string dishAliasName = "";

                    // Prefixes stack from the inside out. A special-price, package, discounted
                    // dish prints as ↓(套)(特)Name, and its alias as ↓(p)(s)Alias.
                    dishNameTemp = Convert.ToBoolean(temp["IsTeJia"]) ? "(特)" + temp["DishName"].ToString() : temp["DishName"].ToString();
                    dishNameTemp = Convert.ToBoolean(temp["IsPackage"]) ? "(套)" + dishNameTemp : dishNameTemp;
                    dishNameTemp = Convert.ToDecimal(temp["DishZheKouMoney"]) > 0 ? "↓" + dishNameTemp : dishNameTemp;

                    dishAliasName = Convert.ToBoolean(temp["IsTeJia"]) ? "(s)" + temp["DishName2"].ToString() : temp["DishName2"].ToString();
                    dishAliasName = Convert.ToBoolean(temp["IsPackage"]) ? "(p)" + dishAliasName : dishAliasName;
                    dishAliasName = Convert.ToDecimal(temp["DishZheKouMoney"]) > 0 ? "↓" + dishAliasName : dishAliasName;
                    // Lines whose count formats to "0" are skipped, together with their option,
                    // ingredient and package rows. They can still reach the gift and returned
                    // tables, whose loops read dishTable directly.
                    if (!Formatter.DecimalFormatter(Convert.ToDecimal(temp["DishNum"])).Equals("0"))
                    {
                        DataRow tmpDishRow = tmpDishTable1.NewRow();
                        tmpDishRow[0] = dishNameTemp;
                        tmpDishRow[1] = dishAliasName;
                        //是否需要打印重量单位的精度数据
                        if (Settings.GetSystemConfig("IsShowPrecisionForWeightUnit", "0").Equals("1"))
                        {
                            tmpDishRow[2] = Formatter.DecimalFormatter(Convert.ToDecimal(temp["DishNum"]), 3);
                        }
                        else
                        {
                            String tempDishNum = temp["DishNum"].ToString();
                            tmpDishRow[2] = (tempDishNum.IndexOf(".") > -1 ? tempDishNum.TrimEnd("0".ToCharArray()).TrimEnd(".".ToCharArray()) : tempDishNum);
                        }

                        // The columns with a 2 suffix carry the same price or amount through
                        // DecimalFormatter instead of DecimalMoneyFormatter. 会员价 and 小计 stay
                        // empty.
                        tmpDishRow[3] = Formatter.DecimalMoneyFormatter(Convert.ToDecimal(temp["DishPrice"].ToString()));
                        tmpDishRow[4] = Formatter.DecimalFormatter(Convert.ToDecimal(temp["DishPrice"].ToString()));
                        tmpDishRow[5] = "";
                        tmpDishRow[6] = Formatter.DecimalFormatter(Convert.ToDecimal(temp["DishVIPPrice"].ToString()));
                        tmpDishRow[7] = "";
                        tmpDishRow[8] = Formatter.DecimalMoneyFormatter(Convert.ToDecimal(temp["DishTotalMoney"].ToString()));
                        tmpDishRow[9] = Formatter.DecimalFormatter(Convert.ToDecimal(temp["DishTotalMoney"].ToString()));
                        tmpDishRow[10] = temp["Memo"].ToString();
                        tmpDishRow[11] = temp["UnitName"].ToString();
                        tmpDishRow[12] = temp["KouWeiNames"].ToString();
                        tmpDishRow[13] = temp["ZuoFaNames"].ToString();
                        tmpDishRow[14] = Formatter.DecimalMoneyFormatter(Convert.ToDecimal(temp["OriginPrice"].ToString()));
                        tmpDishRow[15] = Formatter.DecimalMoneyFormatter(Convert.ToDecimal(temp["DishZuoFaMoney"].ToString()));
                        // 折前减做法 is the line total less the option surcharge: a total of 38 with 3
                        // of option money gives 35.
                        tmpDishRow[16] = Formatter.DecimalMoneyFormatter(Convert.ToDecimal(temp["DishTotalMoney"].ToString()) - Convert.ToDecimal(temp["DishZuoFaMoney"].ToString()));
                        tmpDishRow[17] = temp["DishID"].ToString();
                        tmpDishTable1.Rows.Add(tmpDishRow);
                        // The option rows for this dish use DishID as their key, the same value
                        // written to column 17 of the dish row.
                        DealWithDishZuoFaForGroup(temp["ZuoFaIDs"].ToString(), dishZuoFaGroupTable, temp["DishID"].ToString());
                        // A flavor, when present, is added to the same side table under the group
                        // name 口味.
                        if (!temp["KouWeiNames"].ToString().Equals(""))
                        {
                            DataRow tmpDishGroupRow = dishZuoFaGroupTable.NewRow();
                            tmpDishGroupRow[0] = temp["DishID"].ToString();
                            tmpDishGroupRow[1] = "口味";
                            tmpDishGroupRow[2] = temp["KouWeiNames"].ToString();
                            dishZuoFaGroupTable.Rows.Add(tmpDishGroupRow);
                        }
                        //配料集合
                        if (!Equals(temp["Memo6"], null) && !string.IsNullOrEmpty(temp["Memo6"].ToString().Trim()))
                        {
                            String[] peiLiaoSetArr = temp["Memo6"].ToString().Trim().Split(",".ToCharArray());
                            for (int p = 0; p < peiLiaoSetArr.Count(); p++)
                            {
                                DataRow TepTmpDishRow = tmpDishTable1.NewRow();
                                TepTmpDishRow[0] = "(配)" + peiLiaoSetArr[p];
                                TepTmpDishRow[1] = "(配)" + peiLiaoSetArr[p];
                                TepTmpDishRow[2] = "";
                                TepTmpDishRow[3] = "";
                                TepTmpDishRow[4] = "";
                                TepTmpDishRow[5] = "";
                                TepTmpDishRow[6] = "";
                                TepTmpDishRow[7] = "";
                                TepTmpDishRow[8] = "";
                                TepTmpDishRow[9] = "";
                                TepTmpDishRow[10] = "";
                                TepTmpDishRow[11] = "";
                                TepTmpDishRow[12] = "";
                                TepTmpDishRow[13] = "";
                                TepTmpDishRow[14] = "";
                                TepTmpDishRow[15] = "";
                                TepTmpDishRow[16] = "";
                                TepTmpDishRow[17] = "";
                                tmpDishTable1.Rows.Add(TepTmpDishRow);
                            }
                        }
                        #region 打印套餐
                        // Only package lines can match, since other lines carry UID '-1'. Each
                        // package line scans the whole detail table, so cost grows with packages
                        // times detail rows. Sub-items print with a "* " prefix and no prices.
                        if (Convert.ToBoolean(temp["IsPackage"]) & isPackagePingli)
                        {
                            for (int j = 0; j < packageDishTable.Rows.Count; j++)
                            {
                                DataRow tempPackage = packageDishTable.Rows[j];
                                if (temp["UID"].ToString().Equals(tempPackage["OrderZhuoTaiDishID"].ToString()))
                                {
                                    tmpDishRow = tmpDishTable1.NewRow();
                                    tmpDishRow[0] = "* " + tempPackage["DishName"].ToString();
                                    tmpDishRow[1] = "* " + tempPackage["DishName2"].ToString();
                                    // Sub-item counts use the same precision or trimming rule as
                                    // the main dish rows.
                                    if (Settings.GetSystemConfig("IsShowPrecisionForWeightUnit", "0").Equals("1"))
                                    {
                                        tmpDishRow[2] = Formatter.DecimalFormatter(Convert.ToDecimal(tempPackage["DishNum"]), 3);
                                    }
                                    else
                                    {
                                        String tempDishNum = tempPackage["DishNum"].ToString();
                                        tmpDishRow[2] = (tempDishNum.IndexOf(".") > -1 ? tempDishNum.TrimEnd("0".ToCharArray()).TrimEnd(".".ToCharArray()) : tempDishNum);
                                    }
                                    tmpDishRow[3] = "";
                                    tmpDishRow[4] = "";
                                    tmpDishRow[5] = "";
                                    tmpDishRow[6] = "";
                                    tmpDishRow[7] = "";
                                    tmpDishRow[8] = "";
                                    tmpDishRow[9] = "";
                                    tmpDishRow[10] = tempPackage["Memo"].ToString();
                                    tmpDishRow[11] = tempPackage["UnitName"].ToString();
                                    tmpDishRow[12] = tempPackage["KouWeiNames"].ToString();
                                    tmpDishRow[13] = tempPackage["ZuoFaNames"].ToString();
                                    tmpDishRow[14] = "";
                                    tmpDishRow[15] = "";
                                    tmpDishRow[16] = "";
                                    tmpDishRow[17] = "";
                                    string packageDishID = tempPackage["UID"].ToString();
                                    tmpDishTable1.Rows.Add(tmpDishRow);
                                    DealWithDishZuoFaForGroup(temp["ZuoFaIDs"].ToString(), dishZuoFaGroupTable, tempPackage["UID"].ToString());
                                    // Sub-item flavors go into the side table under the detail
                                    // row's UID, the same key passed for its option rows.
                                    if (!tempPackage["KouWeiNames"].ToString().Equals(""))
                                    {
                                        DataRow tmpDishGroupRow = dishZuoFaGroupTable.NewRow();
                                        tmpDishGroupRow[0] = tempPackage["UID"].ToString();
                                        tmpDishGroupRow[1] = "口味";
                                        tmpDishGroupRow[2] = tempPackage["KouWeiNames"].ToString();
                                        dishZuoFaGroupTable.Rows.Add(tmpDishGroupRow);
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                }
                #endregion
                #region 赠送菜品
                // Gift rows list every dishTable line with a positive DishZengSongNum. The amount
                // is count times price, so 2 at 18 gives 36, written into both 赠菜金额 and 赠菜金额2.
                DataTable dishZSTable = new DataTable();
                dishZSTable.TableName = "dishZSTable";
                dishZSTable.Columns.Add("赠菜菜名", typeof(String));
                dishZSTable.Columns.Add("赠菜别名", typeof(String));
                dishZSTable.Columns.Add("赠菜单价", typeof(String));
                dishZSTable.Columns.Add("赠菜单价2", typeof(String));
                dishZSTable.Columns.Add("赠菜数量", typeof(String));
                dishZSTable.Columns.Add("赠菜金额", typeof(String));
                dishZSTable.Columns.Add("赠菜金额2", typeof(String));
                dishZSTable.Columns.Add("赠菜单位", typeof(String));
                dishZSTable.Columns.Add("赠菜类型", typeof(String));
                for (int i = 0; i < dishTable.Rows.Count; i++)
                {
                    if (Convert.ToDecimal(dishTable.Rows[i]["DishZengSongNum"].ToString()) > 0)
                    {
                        DataRow tmpDishZSRow = dishZSTable.NewRow();
                        tmpDishZSRow[0] = dishTable.Rows[i]["DishName"].ToString();
                        tmpDishZSRow[1] = dishTable.Rows[i]["DishName2"].ToString();
                        tmpDishZSRow[2] = Formatter.DecimalMoneyFormatter(Convert.ToDecimal(dishTable.Rows[i]["DishPrice"].ToString()));
                        tmpDishZSRow[3] = Formatter.DecimalFormatter(Convert.ToDecimal(dishTable.Rows[i]["DishPrice"].ToString()));
                        tmpDishZSRow[4] = RemovePoit(dishTable.Rows[i]["DishZengSongNum"].ToString());
                        tmpDishZSRow[5] = Formatter.DecimalMoneyFormatter(Convert.ToDecimal(dishTable.Rows[i]["DishZengSongNum"].ToString()) * Convert.ToDecimal(dishTable.Rows[i]["DishPrice"].ToString()));
                        tmpDishZSRow[6] = Formatter.DecimalMoneyFormatter(Convert.ToDecimal(dishTable.Rows[i]["DishZengSongNum"].ToString()) * Convert.ToDecimal(dishTable.Rows[i]["DishPrice"].ToString()));
                        tmpDishZSRow[7] = dishTable.Rows[i]["UnitName"].ToString();
                        tmpDishZSRow[8] = "赠送";
                        dishZSTable.Rows.Add(tmpDishZSRow);
                    }
                }
                #endregion

                #region 退菜
                // Returned rows list every dishTable line with a positive DishTuiCaiNum, labeled
                // 退菜. In merge mode the count is the summed value of the grouped lines.
                DataTable dishTCTable = new DataTable();
                dishTCTable.TableName = "dishTCTable";
                dishTCTable.Columns.Add("退菜菜名", typeof(String));
                dishTCTable.Columns.Add("退菜数量", typeof(String));
                dishTCTable.Columns.Add("退菜单位", typeof(String));
                dishTCTable.Columns.Add("退菜类型", typeof(String));
                for (int i = 0; i < dishTable.Rows.Count; i++)
                {
                    if (Convert.ToDecimal(dishTable.Rows[i]["DishTuiCaiNum"].ToString()) > 0)
                    {
                        DataRow tmpDishTCRow = dishTCTable.NewRow();
                        tmpDishTCRow[0] = dishTable.Rows[i]["DishName"].ToString();
                        tmpDishTCRow[1] = RemovePoit(dishTable.Rows[i]["DishTuiCaiNum"].ToString());
                        tmpDishTCRow[2] = dishTable.Rows[i]["UnitName"].ToString();
                        tmpDishTCRow[3] = "退菜";
                        dishTCTable.Rows.Add(tmpDishTCRow);
                    }
                }
                #endregion
                #region 计算支付信息
                // shiShouMoney sums ShiShouMoney for every row whose IfShiShou is true, whatever
                // branch below the row takes. ifShowBiaojiFt drops to "0" once any subject named
                // 会员卡, 宴请 or 挂账 appears.
                float shiShouMoney = 0.0f;
                string ifShowBiaojiFt = "1";
                #region 签单记录
                // signTable gets one row per signing payment with signer, unit and amount. The
                // unit is blank when Memo3 has no comma.
                DataTable recordTableForSign = new DataTable();
                recordTableForSign.TableName = "signTable";
                recordTableForSign.Columns.Add("签单人", typeof(String));
                recordTableForSign.Columns.Add("签单单位", typeof(String));
                recordTableForSign.Columns.Add("签单金额", typeof(String));
                #endregion
                DataTable recordTable = new DataTable();
                recordTable.TableName = "cwkmTable";
                recordTable.Columns.Add("支付方式名称", typeof(String));
                recordTable.Columns.Add("支付方式金额", typeof(String));
                recordTable.Columns.Add("支付方式金额2", typeof(String));
                // Each settlement row normally becomes one line in cwkmTable. 支付方式金额 is unsigned,
                // and 支付方式金额2 is prefixed "-" when IfShiShou is false. A parse failure outside a
                // local try stops the whole print through the outer catch.
                for (int i = 0; i < cwkmTable.Rows.Count; i++)
                {
                    DataRow cwkmRow = cwkmTable.Rows[i];
                    //判断是否是现金，需要做特殊处理
                    String CWKMID = cwkmRow["CWKMID"].ToString().Trim();
                    DataRow row = recordTable.NewRow();
                    String temQuanName;
                    // Cash is handled in the else branch. There a positive ZhaoLingMoney adds a
                    // separate 找零 line right after the payment.
                    if (!IsSpecialPayMannerInclude(CWKMID, "现金"))
                    {
                        // A member card row prints its plain amount. When decoding Memo3 returns
                        // null, no line is added; when decoding throws, the catch adds the same
                        // line anyway.
                        if (IsSpecialPayMannerInclude(CWKMID, "会员卡") && cwkmRow["Memo3"] != null && cwkmRow["Memo3"].ToString().Trim() != "")
                        {
                            try
                            {
                                var jsonData = JsonTool.ToDictionary(EncryptorManager.DecodeBase64(cwkmRow["Memo3"].ToString().Trim()));
                                if (!Equals(jsonData, null))
                                {
                                    row[0] = cwkmRow["CWKMName"];
                                    row[1] = Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()));
                                    row[2] = bool.Parse(cwkmRow["IfShiShou"].ToString())
                                             ? Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()))
                                             : "-" + Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()));
                                    recordTable.Rows.Add(row);
                                }
                            }
                            catch (Exception ee)
                            {
                                row[0] = cwkmRow["CWKMName"];
                                row[1] = Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()));
                                row[2] = bool.Parse(cwkmRow["IfShiShou"].ToString())
                                         ? Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()))
                                         : "-" + Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()));
                                recordTable.Rows.Add(row);
                            }
                        }
                        else if (IsSpecialPayManner(CWKMID, "抵用券") && cwkmRow["Memo1"] != null && cwkmRow["Memo1"].ToString().Trim() != "")
                        {
                            temQuanName = cwkmRow["CWKMName"].ToString() + "(" + cwkmRow["Memo1"].ToString() + "张)";
                            row[0] = temQuanName;
                            row[1] = Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()));
                            row[2] = bool.Parse(cwkmRow["IfShiShou"].ToString())
                                               ? Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()))
                                               : "-" + Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()));
                            recordTable.Rows.Add(row);
                        }
                        else if (IsSpecialPayManner(CWKMID, "优惠券") && cwkmRow["Memo3"] != null && cwkmRow["Memo3"].ToString().Trim() != "")
                        {
                            try
                            {
                                var dataJson = JsonTool.ToDictionary(EncryptorManager.DecodeBase64(cwkmRow["Memo3"].ToString().Trim()));
                                if (!Equals(dataJson, null))
                                {
                                    temQuanName = CommonConvertMethod.QuanNameConvertToChineseName(dataJson["type"].ToString()) +
                                                  "(" + dataJson["usecount"].ToString() + "张)";
                                    row[0] = temQuanName;
                                    row[1] = Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()));
                                    row[2] = bool.Parse(cwkmRow["IfShiShou"].ToString())
                                                      ? Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()))
                                                      : "-" + Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()));
                                    recordTable.Rows.Add(row);
                                }
                            }
                            catch (Exception ee)
                            {
                            }
                        }
                        else if (IsSpecialPayManner(CWKMID, "签单"))
                        {
                            #region 签单信息获取
                            // Signing rows add both a signTable row and a normal payment line.
                            // Here signInfo[1] is read only when it exists.
                            var signInfo = cwkmRow["Memo3"].ToString().Split(',');
                            DataRow tmpSignRow = recordTableForSign.NewRow();
                            tmpSignRow[0] = signInfo[0];
                            tmpSignRow[1] = signInfo.Length > 1 ? signInfo[1] : "";
                            tmpSignRow[2] = Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()));
                            recordTableForSign.Rows.Add(tmpSignRow);

                            row[0] = cwkmRow["CWKMName"];
                            row[1] = Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()));
                            row[2] = bool.Parse(cwkmRow["IfShiShou"].ToString())
                                     ? Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()))
                                     : "-" + Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()));
                            recordTable.Rows.Add(row);
                            #endregion
                        }
                        else
                        {
                            row[0] = cwkmRow["CWKMName"];
                            row[1] = Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()));
                            row[2] = bool.Parse(cwkmRow["IfShiShou"].ToString())
                                     ? Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()))
                                     : "-" + Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()));
                            recordTable.Rows.Add(row);
                        }
                    }
                    else
                    {
                        row[0] = cwkmRow["CWKMName"];
                        row[1] = Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()));
                        row[2] = bool.Parse(cwkmRow["IfShiShou"].ToString())
                                 ? Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()))
                                 : "-" + Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()));
                        recordTable.Rows.Add(row);
                        // 找零 is written unsigned in both amount columns and is not added to
                        // shiShouMoney.
                        if (decimal.Parse(cwkmRow["ZhaoLingMoney"].ToString()) > 0)
                        {
                            DataRow zhaolingRow = recordTable.NewRow();
                            zhaolingRow[0] = "找零";
                            zhaolingRow[1] = Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ZhaoLingMoney"].ToString()));
                            zhaolingRow[2] = Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ZhaoLingMoney"].ToString()));
                            recordTable.Rows.Add(zhaolingRow);
                        }
                    }
                    //付款金额
                    if (bool.Parse(cwkmRow["IfShiShou"].ToString()))
                    {
                        shiShouMoney = shiShouMoney + float.Parse(cwkmRow["ShiShouMoney"].ToString());
                    }

                    //是否显示★
                    String biaojiName = cwkmRow["CWKMName"].ToString();
                    // The match is on the exact CWKMName text, not on CWKMID.
                    if (biaojiName.Equals("会员卡") || biaojiName.Equals("宴请") || biaojiName.Equals("挂账"))
                    {
                        ifShowBiaojiFt = "0";
                    }
                }




                #region 构造临时的数据表准备导入插入模板_带会员消费余额的
                // cwkmTableWithMemberBalance repeats the payment lines with three differences. A
                // decoded member card adds a 会员卡剩余 line. Signing payments are left out entirely.
                // This loop does not touch shiShouMoney or the flag.
                DataTable recordTableWithMemberBalance = new DataTable();
                recordTableWithMemberBalance.TableName = "cwkmTableWithMemberBalance";
                recordTableWithMemberBalance.Columns.Add("支付方式名称", typeof(String));
                recordTableWithMemberBalance.Columns.Add("支付方式金额", typeof(String));
                recordTableWithMemberBalance.Columns.Add("支付方式金额2", typeof(String));
                for (int i = 0; i < cwkmTable.Rows.Count; i++)
                {
                    DataRow cwkmRow = cwkmTable.Rows[i];
                    //判断是否是现金，需要做特殊处理
                    String CWKMID = cwkmRow["CWKMID"].ToString().Trim();
                    DataRow row = recordTableWithMemberBalance.NewRow();
                    String temQuanName;
                    if (!IsSpecialPayMannerInclude(CWKMID, "现金"))
                    {
                        if (IsSpecialPayMannerInclude(CWKMID, "会员卡") && cwkmRow["Memo3"] != null && cwkmRow["Memo3"].ToString().Trim() != "")
                        {
                            try
                            {
                                var jsonData = JsonTool.ToDictionary(EncryptorManager.DecodeBase64(cwkmRow["Memo3"].ToString().Trim()));
                                if (!Equals(jsonData, null))
                                {
                                    row[0] = cwkmRow["CWKMName"];
                                    row[1] = Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()));
                                    row[2] = bool.Parse(cwkmRow["IfShiShou"].ToString())
                                             ? Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()))
                                             : "-" + Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()));
                                    recordTableWithMemberBalance.Rows.Add(row);
                                    row = recordTableWithMemberBalance.NewRow();
                                    row[0] = "会员卡剩余";
                                    // The remaining balance is czMoney plus zsMoney, so 50 and 20
                                    // give a 会员卡剩余 line of 70 in both columns.
                                    row[1] = Formatter.DecimalMoneyFormatter(decimal.Parse(jsonData["czMoney"].ToString()) + decimal.Parse(jsonData["zsMoney"].ToString()));
                                    row[2] = Formatter.DecimalMoneyFormatter(decimal.Parse(jsonData["czMoney"].ToString()) + decimal.Parse(jsonData["zsMoney"].ToString()));
                                    recordTableWithMemberBalance.Rows.Add(row);
                                }
                                continue;
                            }
                            catch (Exception ee)
                            {
                                row[0] = cwkmRow["CWKMName"];
                                row[1] = Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()));
                                row[2] = bool.Parse(cwkmRow["IfShiShou"].ToString())
                                         ? Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()))
                                         : "-" + Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()));
                                recordTableWithMemberBalance.Rows.Add(row);
                                continue;
                            }
                        }
                        else if (IsSpecialPayManner(CWKMID, "抵用券") && cwkmRow["Memo1"] != null && cwkmRow["Memo1"].ToString().Trim() != "")
                        {
                            temQuanName = cwkmRow["CWKMName"].ToString() + "(" + cwkmRow["Memo1"].ToString() + "张)";
                            row[0] = temQuanName;
                            row[1] = Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()));
                            row[2] = bool.Parse(cwkmRow["IfShiShou"].ToString())
                                               ? Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()))
                                               : "-" + Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()));
                            recordTableWithMemberBalance.Rows.Add(row);
                        }
                        else if (IsSpecialPayManner(CWKMID, "优惠券") && cwkmRow["Memo3"] != null && cwkmRow["Memo3"].ToString().Trim() != "")
                        {
                            try
                            {
                                var dataJson = JsonTool.ToDictionary(EncryptorManager.DecodeBase64(cwkmRow["Memo3"].ToString().Trim()));
                                if (!Equals(dataJson, null))
                                {
                                    temQuanName = CommonConvertMethod.QuanNameConvertToChineseName(dataJson["type"].ToString()) +
                                                  "(" + dataJson["usecount"].ToString() + "张)";
                                    row[0] = temQuanName;
                                    row[1] = Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()));
                                    row[2] = bool.Parse(cwkmRow["IfShiShou"].ToString())
                                                      ? Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()))
                                                      : "-" + Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()));
                                    recordTableWithMemberBalance.Rows.Add(row);
                                }
                                continue;
                            }
                            catch (Exception ee)
                            {
                                continue;
                            }
                        }
                        else if (!IsSpecialPayManner(CWKMID, "签单"))
                        {
                            row[0] = cwkmRow["CWKMName"];
                            row[1] = Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()));
                            row[2] = bool.Parse(cwkmRow["IfShiShou"].ToString())
                                     ? Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()))
                                     : "-" + Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()));
                            recordTableWithMemberBalance.Rows.Add(row);
                        }
                    }
                    else
                    {
                        row[0] = cwkmRow["CWKMName"];
                        row[1] = Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()));
                        row[2] = bool.Parse(cwkmRow["IfShiShou"].ToString())
                                 ? Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()))
                                 : "-" + Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ShiShouMoney"].ToString()));
                        recordTableWithMemberBalance.Rows.Add(row);
                        if (decimal.Parse(cwkmRow["ZhaoLingMoney"].ToString()) > 0)
                        {
                            DataRow zhaolingRow = recordTableWithMemberBalance.NewRow();
                            zhaolingRow[0] = "找零";
                            zhaolingRow[1] = Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ZhaoLingMoney"].ToString()));
                            zhaolingRow[2] = Formatter.DecimalMoneyFormatter(decimal.Parse(cwkmRow["ZhaoLingMoney"].ToString()));
                            recordTableWithMemberBalance.Rows.Add(zhaolingRow);
                        }
                    }
                }
                #endregion


                #endregion

                #region 优惠金额
                // rq, the total discount text, stays "0" unless discount, exemption and rounding
                // together exceed 0.001 in magnitude. The test is on their sum, so 0.5 of discount
                // with -0.5 of rounding gives 0 and skips the whole section.
                string rq = "0";
                DataTable youhuiTable = new DataTable();
                youhuiTable.TableName = "yhTable";
                youhuiTable.Columns.Add("优惠名称", typeof(String));
                youhuiTable.Columns.Add("优惠金额", typeof(String));
                decimal zheKouMoney = decimal.Parse(orderInfoTable.Rows[0]["OrderZheKouMoney"].ToString());
                decimal youMianMoney = decimal.Parse(orderInfoTable.Rows[0]["OrderYouMianMoney"].ToString());
                decimal moLingMoney = decimal.Parse(orderInfoTable.Rows[0]["OrderMoLingMoney"].ToString());
                if (Math.Abs(zheKouMoney + youMianMoney + moLingMoney) > 0.001M)
                {
                    decimal dpzk_All = 0.000M;
                    if (itemDiscountTable.Rows.Count > 0)
                    {
                        // The item discount total comes from DataTable.Compute over the 单品折扣金额
                        // alias.
                        dpzk_All = Convert.ToDecimal(itemDiscountTable.Compute("sum(单品折扣金额)", "TRUE"));
                    }

                    // When order discount rows exist, the discount line shows the last ZKName, and
                    // item discounts follow as a bracketed breakdown. Without them, item discounts
                    // print as their own 单品折扣 line.
                    if (orderZheKouTable.Rows.Count > 0)
                    {
                        if (Math.Abs(zheKouMoney) >= 0.001M)
                        {
                            DataRow tmpRow = youhuiTable.NewRow();
                            tmpRow[0] = orderZheKouTable.Rows.Count > 0 ? orderZheKouTable.Rows[orderZheKouTable.Rows.Count - 1]["ZKName"].ToString() : "折扣";
                            tmpRow[1] = "-" + Formatter.DecimalMoneyFormatter(zheKouMoney);
                            youhuiTable.Rows.Add(tmpRow);
                        }
                        if (itemDiscountTable.Rows.Count > 0)
                        {
                            DataRow tmpRow1 = youhuiTable.NewRow();
                            tmpRow1[0] = "(其中单品折扣";
                            tmpRow1[1] = "-" + Formatter.DecimalMoneyFormatter(dpzk_All) + ")";
                            youhuiTable.Rows.Add(tmpRow1);
                        }
                    }
                    else
                    {
                        if (itemDiscountTable.Rows.Count > 0)
                        {
                            DataRow tmpRow2 = youhuiTable.NewRow();
                            tmpRow2[0] = "单品折扣";
                            tmpRow2[1] = "-" + Formatter.DecimalMoneyFormatter(dpzk_All);
                            youhuiTable.Rows.Add(tmpRow2);
                        }
                    }
                    // Exemption and rounding lines appear only from 0.001 upward. A negative
                    // rounding amount of -0.001 or below is labeled 四舍五入 instead of 抹零.
                    if (youMianMoney >= 0.001M)
                    {
                        DataRow tmpRow = youhuiTable.NewRow();
                        tmpRow[0] = "优免";
                        tmpRow[1] = "-" + Formatter.DecimalMoneyFormatter(youMianMoney);
                        youhuiTable.Rows.Add(tmpRow);
                    }
                    if (moLingMoney >= 0.001M)
                    {
                        DataRow tmpRow = youhuiTable.NewRow();
                        tmpRow[0] = "抹零";
                        tmpRow[1] = "-" + Formatter.DecimalMoneyFormatter(moLingMoney);
                        youhuiTable.Rows.Add(tmpRow);
                    }
                    else if (moLingMoney <= -0.001M)
                    {
                        DataRow tmpRow1 = youhuiTable.NewRow();
                        tmpRow1[0] = "四舍五入";
                        tmpRow1[1] = "-" + Formatter.DecimalMoneyFormatter(moLingMoney);
                        youhuiTable.Rows.Add(tmpRow1);
                    }
                    // With discount 10, exemption 5 and rounding 0.4, the lines show 10, 5 and 0.4
                    // each with a leading "-". rq becomes "-" followed by the formatted 15.4.
                    rq = "-" + Formatter.DecimalMoneyFormatter(zheKouMoney + youMianMoney + moLingMoney);
                }
                #endregion
                #region 优惠金额_收银员端
                // yhTableCus differs from yhTable in its discount line, which shows
                // OrderYuanShiMoney minus OrderZheKouMoney without a sign: 200 and 20 give 180. It
                // has no item discount lines.
                DataTable youhuiTableCus = new DataTable();
                youhuiTableCus.TableName = "yhTableCus";
                youhuiTableCus.Columns.Add("优惠名称", typeof(String));
                youhuiTableCus.Columns.Add("优惠金额", typeof(String));
                decimal yuanShiMoney = decimal.Parse(orderInfoTable.Rows[0]["OrderYuanShiMoney"].ToString());
                if (Math.Abs(zheKouMoney + youMianMoney + moLingMoney) > 0.001M)
                {
                    if (orderZheKouTable.Rows.Count > 0)
                    {
                        if (Math.Abs(zheKouMoney) >= 0.001M)
                        {
                            DataRow tmpRow = youhuiTableCus.NewRow();
                            tmpRow[0] = orderZheKouTable.Rows.Count > 0 ? orderZheKouTable.Rows[orderZheKouTable.Rows.Count - 1]["ZKName"].ToString() : "折扣";
                            tmpRow[1] = Formatter.DecimalMoneyFormatter(yuanShiMoney - zheKouMoney);
                            youhuiTableCus.Rows.Add(tmpRow);
                        }
                    }
                    if (youMianMoney >= 0.001M)
                    {
                        DataRow tmpRow = youhuiTableCus.NewRow();
                        tmpRow[0] = "优免";
                        tmpRow[1] = "-" + Formatter.DecimalMoneyFormatter(youMianMoney);
                        youhuiTableCus.Rows.Add(tmpRow);
                    }
                    if (moLingMoney >= 0.001M)
                    {
                        DataRow tmpRow = youhuiTableCus.NewRow();
                        tmpRow[0] = "抹零";
                        tmpRow[1] = "-" + Formatter.DecimalMoneyFormatter(moLingMoney);
                        youhuiTableCus.Rows.Add(tmpRow);
                    }
                    else if (moLingMoney <= -0.001M)
                    {
                        DataRow tmpRow1 = youhuiTableCus.NewRow();
                        tmpRow1[0] = "四舍五入";
                        tmpRow1[1] = "-" + Formatter.DecimalMoneyFormatter(moLingMoney);
                        youhuiTableCus.Rows.Add(tmpRow1);
                    }
                }
                #endregion

                #region 基础信息
                // baseInfoTable holds one row of header, total and footer fields. Every column is
                // text except 打印次数数字, which is short.
                DataTable baseInfoTable = new DataTable();
                baseInfoTable.TableName = "baseInfoTable";
                baseInfoTable.Columns.Add("单据标题名称", typeof(String));
                baseInfoTable.Columns.Add("门店名称", typeof(String));
                baseInfoTable.Columns.Add("收银员", typeof(String));
                baseInfoTable.Columns.Add("人数", typeof(String));
                baseInfoTable.Columns.Add("服务员", typeof(String));
                baseInfoTable.Columns.Add("桌台号", typeof(String));
                baseInfoTable.Columns.Add("餐别", typeof(String));
                baseInfoTable.Columns.Add("订单号", typeof(String));
                baseInfoTable.Columns.Add("开台时间", typeof(String));
                baseInfoTable.Columns.Add("会员名称", typeof(String));
                baseInfoTable.Columns.Add("会员卡号", typeof(String));
                baseInfoTable.Columns.Add("加密会员卡号", typeof(String));
                baseInfoTable.Columns.Add("打印时间", typeof(String));
                baseInfoTable.Columns.Add("赠送合计", typeof(String));
                baseInfoTable.Columns.Add("折前菜品金额合计", typeof(String));
                baseInfoTable.Columns.Add("菜品金额合计", typeof(String));
                baseInfoTable.Columns.Add("消费实际金额合计", typeof(String));
                baseInfoTable.Columns.Add("消费原始金额合计", typeof(String));
                baseInfoTable.Columns.Add("消费原始金额合计含赠送", typeof(String));
                baseInfoTable.Columns.Add("发票金额", typeof(String));
                baseInfoTable.Columns.Add("整单备注", typeof(String));
                baseInfoTable.Columns.Add("打印次数", typeof(String));
                baseInfoTable.Columns.Add("打印次数数字", typeof(short));
                baseInfoTable.Columns.Add("会员消费信息", typeof(String));
                baseInfoTable.Columns.Add("积分信息", typeof(String));
                baseInfoTable.Columns.Add("欢迎语1", typeof(String));
                baseInfoTable.Columns.Add("欢迎语2", typeof(String));
                baseInfoTable.Columns.Add("欢迎语3", typeof(String));
                baseInfoTable.Columns.Add("优惠总金额", typeof(String));
                baseInfoTable.Columns.Add("单品折扣总金额", typeof(String));
                baseInfoTable.Columns.Add("统计类型总金额", typeof(String));
                baseInfoTable.Columns.Add("logo路径", typeof(String));
                //服务费
                baseInfoTable.Columns.Add("服务费", typeof(String));
                //计时费
                baseInfoTable.Columns.Add("计时费", typeof(String));
                //地址
                baseInfoTable.Columns.Add("地址", typeof(String));
                //联系人
                baseInfoTable.Columns.Add("联系人", typeof(String));
                //联系电话
                baseInfoTable.Columns.Add("联系电话", typeof(String));
                baseInfoTable.Columns.Add("订单实收金额", typeof(String));
                baseInfoTable.Columns.Add("客户经理", typeof(String));
                baseInfoTable.Columns.Add("是否显示额外信息", typeof(string));
                baseInfoTable.Columns.Add("发票二维码", typeof(string));
                DataRow baseInfoRow = baseInfoTable.NewRow();
                // FanJieSuanNum above 0 adds (反) and a reprint adds (补), so both together give
                // 结账单(反)(补). FanJieSuanNum must parse as an int.
                baseInfoRow["单据标题名称"] = "结账单" + (int.Parse(orderInfoTable.Rows[0]["FanJieSuanNum"].ToString()) > 0 ? "(反)" : "") + (isBuDa ? "(补)" : "");
                baseInfoRow["门店名称"] = UserManager.StoreName;
                baseInfoRow["收银员"] = orderInfoTable.Rows[0]["JieSuanUserName"].ToString();
                baseInfoRow["人数"] = orderInfoTable.Rows[0]["TotalPeopleNum"].ToString();
                baseInfoRow["服务员"] = waiterName;
                baseInfoRow["桌台号"] = zhuoTaiName;
                baseInfoRow["餐别"] = cbName;
                baseInfoRow["订单号"] = orderInfoTable.Rows[0]["OrderCode"].ToString();
                baseInfoRow["开台时间"] = orderInfoTable.Rows[0]["AddTime"].ToString().Replace("T", " ");
                baseInfoRow["会员名称"] = orderInfoTable.Rows[0]["MemberName"].ToString();
                baseInfoRow["会员卡号"] = orderInfoTable.Rows[0]["MemberID"].ToString();
                baseInfoRow["加密会员卡号"] = HYCardIsEncryptForRMReport(orderInfoTable.Rows[0]["MemberID"].ToString());
                // A null printTime stamps the current local time as yyyy-MM-dd HH:mm:ss. Any other
                // value, including an empty one, is printed as given.
                baseInfoRow["打印时间"] = (printTime == null ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : printTime);
                // zengSongMoney already went through GetMoneyFormatter and is rounded to 2 places
                // here as well.
                baseInfoRow["赠送合计"] = Math.Round(zengSongMoney, 2).ToString();
                // Both dish totals drop the excluded-type fees: OrderYuanShiMoney 215 with
                // dishTotalFee 15 gives 200.00. The #0.00 pattern always yields two decimals.
                baseInfoRow["折前菜品金额合计"] = (Convert.ToDecimal(orderInfoTable.Rows[0]["OrderYuanShiMoney"]) - dishTotalFee).ToString("#0.00");
                baseInfoRow["菜品金额合计"] = (Convert.ToDecimal(orderInfoTable.Rows[0]["OrderShiJiMoney"]) - dishTotalFee).ToString("#0.00");
                baseInfoRow["消费实际金额合计"] = Convert.ToDecimal(orderInfoTable.Rows[0]["OrderShiJiMoney"]).ToString("#0.00");
                baseInfoRow["消费原始金额合计"] = Convert.ToDecimal(orderInfoTable.Rows[0]["OrderYuanShiMoney"]).ToString("#0.00");
                // Adds the rounded gift total to the original amount, so 200 plus 36 gives 236.00.
                baseInfoRow["消费原始金额合计含赠送"] = (Convert.ToDecimal(orderInfoTable.Rows[0]["OrderYuanShiMoney"]) + Math.Round(zengSongMoney, 2)).ToString("#0.00");
                baseInfoRow["发票金额"] = Convert.ToDecimal(orderInfoTable.Rows[0]["FaPiaoMoney"]).ToString("#0.00");
                baseInfoRow["整单备注"] = orderInfoTable.Rows[0]["OrderDesc"].ToString();
                // The two print count fields come from separate RememberPrintCount calls with
                // identical arguments. The first is wrapped as 第N次打印, and the second goes into the
                // short column.
                baseInfoRow["打印次数"] = "第" + RememberPrintCount(1, orderId, "", "", "", "") + "次打印";
                baseInfoRow["打印次数数字"] = RememberPrintCount(1, orderId, "", "", "", "");
                baseInfoRow["会员消费信息"] = customerInfo;
                baseInfoRow["积分信息"] = jifenInfo;
                baseInfoRow["欢迎语1"] = Settings.GetSystemConfig("Greeting", "").Trim();
                baseInfoRow["欢迎语2"] = Settings.GetSystemConfig("Greeting2", "").Trim();
                baseInfoRow["欢迎语3"] = Settings.GetSystemConfig("Greeting3", "").Trim();
                baseInfoRow["优惠总金额"] = rq;
                baseInfoRow["logo路径"] = "http://localhost:51008/ReportWeb/images/alipay_icon.png";
                // The item discount and statistics totals are 0.00 when their tables are empty;
                // otherwise Compute sums the column.
                baseInfoRow["单品折扣总金额"] = itemDiscountTable.Rows.Count <= 0 ? "0.00" : Formatter.DecimalMoneyFormatter(Convert.ToDecimal(itemDiscountTable.Compute("sum(单品折扣金额)", "TRUE")));
                baseInfoRow["统计类型总金额"] = statisticsTable.Rows.Count <= 0 ? "0.00" : Formatter.DecimalMoneyFormatter(Convert.ToDecimal(statisticsTable.Compute("sum(统计类型菜品金额)", "TRUE")));
                //计费
                baseInfoRow["服务费"] = Formatter.DecimalMoneyFormatter(fuwufeiMoney);
                baseInfoRow["计时费"] = Formatter.DecimalMoneyFormatter(jishifeiMoney);
                // A missing delivery address row yields DBNull rather than null, so the null test
                // fails and ToString returns an empty string.
                baseInfoRow["地址"] = orderInfoTable.Rows[0]["Address"] == null ? "" : orderInfoTable.Rows[0]["Address"].ToString();
                baseInfoRow["联系人"] = orderInfoTable.Rows[0]["LinkName"] == null ? "" : orderInfoTable.Rows[0]["LinkName"].ToString();
                baseInfoRow["联系电话"] = orderInfoTable.Rows[0]["LinkTel"] == null ? "" : orderInfoTable.Rows[0]["LinkTel"].ToString();
                // The float sum is converted to decimal here and printed with two decimals.
                baseInfoRow["订单实收金额"] = Convert.ToDecimal(shiShouMoney).ToString("#0.00");
                baseInfoRow["客户经理"] = orderInfoTable.Rows[0]["ManagerName"].ToString();
                baseInfoRow["是否显示额外信息"] = ifShowBiaojiFt;
                // The invoice QR image is generated only for reprints, and a first print leaves
                // the path empty. The path is the executable's folder, then image, then today's
                // yyyyMMdd folder, then the file name returned by GenerateFPImage.
                if (!isBuDa)
                {
                    baseInfoRow["发票二维码"] = "";
                }
                else
                {
                    //发票二维码
                    string FpErCodeImg = GenerateFPImage(orderId, orderInfoTable.Rows[0]["OrderCode"].ToString(),
                        Formatter.DecimalMoneyFormatter(decimal.Parse(orderInfoTable.Rows[0]["FaPiaoMoney"].ToString()))
                        , UserManager.CurrentGroupID, UserManager.CurrentStoreID);
                    string erCodePath = DateTime.Now.ToString("yyyyMMdd") + "\\" + FpErCodeImg;
                    string erCodePath2 = Path.GetDirectoryName(Application.ExecutablePath) + "\\image\\" + erCodePath;
                    baseInfoRow["发票二维码"] = erCodePath2;
                }



                baseInfoTable.Rows.Add(baseInfoRow);
                #endregion
                // The DataSet holds 13 tables whose names are the template's data sources. The
                // design branch offers all of them except baseInfoTable and configTable.
                DataSet dataSet = new DataSet();
                dataSet.Tables.Add(tmpDishTable1);
                dataSet.Tables.Add(dishZuoFaGroupTable);
                dataSet.Tables.Add(dishTCTable);
                dataSet.Tables.Add(dishZSTable);
                dataSet.Tables.Add(youhuiTable);
                dataSet.Tables.Add(youhuiTableCus);
                // Copies are added so these tables have no other owner, because DataSet.Tables.Add
                // throws for a table that already belongs to another DataSet.
                dataSet.Tables.Add(itemDiscountTable.Copy());
                dataSet.Tables.Add(statisticsTable.Copy());
                dataSet.Tables.Add(recordTable);
                dataSet.Tables.Add(recordTableWithMemberBalance);
                dataSet.Tables.Add(baseInfoTable);
                dataSet.Tables.Add(recordTableForSign);
                // The report settings stored under jiezhangSettings are renamed to configTable so
                // the template can read them.
                var configTable = FastReportSettingUtil.GetReportSetting("jiezhangSettings");
                configTable.TableName = "configTable";
                dataSet.Tables.Add(configTable);

                // The caller's type is passed as the action, so any value other than "design"
                // reaches PrintForFastReport unchanged.
                PrintForFastReport("结账单", dataSet, new Dictionary<string, object> { { "action", type } });
            }
            catch (Exception ex)
            {
                // Errors are only logged, with the full exception text. The caller gets neither a
                // result nor an exception.
                Log.WriteLog("", "JieZhangDanFastReport 错误原因:" + ex.ToString());
            }
        }
    }
}
