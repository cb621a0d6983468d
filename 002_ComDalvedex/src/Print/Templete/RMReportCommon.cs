/*
 * Prints the checkout bill for one finished order through a report template. JieZhangDanRMReport
 * reads the order, its tables, dish lines, package details, payments, discounts and statistics
 * from the history tables. It reshapes them into seven named DataTables plus a dictionary of
 * header values, then hands everything to printForRMReport. printForRMReport builds the report on
 * the main form's UI thread, loads the .rmf template from basePath\reports, and registers the
 * header values both as variables and as a one-row dataset "dt". It then prints, shows or opens
 * the designer according to the "action" option. A "design" call skips the database and passes
 * empty tables, so the template can be edited.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;


namespace Com.Dalvedex.Print.Templete
{
    /// <summary>
    /// Extends DanJu, whose inherited helpers (payment-type checks, card masking, RemovePoit,
    /// RememberPrintCount) are used throughout the bill building.
    /// </summary>
    public class RMReportCommon : DanJu
    {
        #region 结账单
        /// <summary>
        /// type becomes the "action" option, so "print", "show" and "design" are the values
        /// printForRMReport acts on. A null type throws at the first Equals and is only logged.
        /// isBuDa only switches the title to the reprint wording. Every failure, including an order
        /// with no rows, is caught at the end and logged, and no report is produced.
        /// </summary>
        public void JieZhangDanRMReport(string orderId, bool isBuDa, string type)
        {
            try
            {
                if (type.Equals("design"))
                {
                    // The design branch registers the same seven dataset names as the real run
                    // below, so fields laid out in the designer bind to the same names at print
                    // time.
                    Dictionary<string, DataTable> dataTables = new Dictionary<string, DataTable>();
                    dataTables.Add("dishTable", new DataTable());
                    dataTables.Add("dishTCTable", new DataTable());
                    dataTables.Add("dishZSTable", new DataTable());
                    dataTables.Add("yhTable", new DataTable());
                    dataTables.Add("itemDiscountTable", new DataTable());
                    dataTables.Add("statisticsTable", new DataTable());
                    dataTables.Add("cwkmTable", new DataTable());
                    printForRMReport("结账单", dataTables, new Dictionary<string, object>(), new Dictionary<string, object>() { { "action", "design" } });
                    return;
                }

                // Doubles each single quote so the id can sit inside the quoted SQL literals
                // below; a null id becomes an empty string rather than throwing.
                string safeOrderId = (orderId ?? "").Replace("'", "''");
                DataTable dt = DataManager.Instance.ExecuteQueryReturnTable("SELECT * FROM HisOrderInfo WHERE UID = '" + safeOrderId + "'", null);
                // Only a null table ends the method quietly here; an order with zero rows goes on
                // and fails later at dt.Rows[0], landing in the outer catch.
                if (Object.Equals(dt, null)) return;
                DataTable tables = DataManager.Instance.ExecuteQueryReturnTable("SELECT * FROM HisOrderZhuoTai WHERE OrderID = '" + safeOrderId + "'", null);
                if (Object.Equals(tables, null)) return;

                //查询OrderZhuoTaiDish表
                string sqlDish = "select t.*,BaseDish.Memo,BaseDish.SalePrice from (SELECT '-1' AS UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,SUM(DishTotalMoney) DishTotalMoney,SUM(DishZuoFaMoney) DishZuoFaMoney,SUM(DishNum) DishNum,SUM(DishTuiCaiNum) DishTuiCaiNum,SUM(DishZengSongNum) DishZengSongNum,SUM(DishZheKouMoney) DishZheKouMoney,SUM(DishPaidMoney) DishPaidMoney,IsPackage,DishTypeID,IsTeJia,Memo6  FROM HisOrderZhuoTaiDish WHERE  OrderID='"
                    + safeOrderId + "' AND IsPackage <> 1 AND IFNULL(ParentID,'')= '' GROUP BY DishID,DishName,ZuoFaNames,KouWeiNames,DishPrice,DishVIPPrice,UnitName,IsPackage,DishTypeID,IsTeJia,Memo6  UNION  SELECT UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishTotalMoney,DishZuoFaMoney,DishNum,DishTuiCaiNum,DishZengSongNum,DishZheKouMoney,DishPaidMoney,IsPackage,DishTypeID,IsTeJia,Memo6 FROM HisOrderZhuoTaiDish WHERE OrderID='"
                    + safeOrderId + "' AND IsPackage = 1)  as t INNER JOIN BaseDish ON BaseDish.UID = t.DishID INNER JOIN BaseDishType ON BaseDishType.UID = t.DishTypeID ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder";
                DataTable tableDish = DataManager.Instance.ExecuteQueryReturnTable(sqlDish, null);

                //查询套餐用料明细
                string sqlPackageDetail = "SELECT HisOrderPackageDishDetail.*, BaseDish.Memo  FROM HisOrderPackageDishDetail INNER JOIN BaseDish on BaseDish.UID=HisOrderPackageDishDetail.DishID  inner join BaseDishType on BaseDishType.UID=BaseDish.TypeID WHERE HisOrderPackageDishDetail.OrderID = '" + safeOrderId + "' AND HisOrderPackageDishDetail.DishStatusID = 1 AND IFNULL(HisOrderPackageDishDetail.ParentID,'') = '' ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder ";
                DataTable tablePD = DataManager.Instance.ExecuteQueryReturnTable(sqlPackageDetail, null);

                //查询结算方式
                string sqlJieSuan = "SELECT HisOrderJieSuan.*,BaseCaiWuKeMu.IfShiShou FROM HisOrderJieSuan " +
                                    "INNER JOIN BaseCaiWuKeMu ON HisOrderJieSuan.CWKMID = BaseCaiWuKeMu.UID " +
                                    "WHERE HisOrderJieSuan.OrderID='" + safeOrderId + "' AND HisOrderJieSuan.IsValid = 1 " +
                                    "ORDER BY HisOrderJieSuan.JieSuanOrder";
                DataTable tableJieSuan = DataManager.Instance.ExecuteQueryReturnTable(sqlJieSuan, null);

                //新增数据源  查询折扣单品明细
                var sql11 = " select DishName||'(-'||cast((100-ZheKouParam) as varchar(10) )||')' as 单品折扣名称,DishZheKouMoney as 单品折扣金额 from ( select DishName,ZheKouParam,IFNULL(DishZheKouMoney,0) as DishZheKouMoney,AddTime from HisOrderZhuoTaiDish with(nolock)  where OrderID='" + safeOrderId + "' and ZheKouParam<100 "+
                            " UNION "+
                            " select DishName,ZheKouParam,IFNULL(DishZheKouMoney,0) as DishZheKouMoney,AddTime from OrderZhuoTaiDish with(nolock)  where OrderID='" + safeOrderId + "' and ZheKouParam<100 ) as t order by t.AddTime asc ";
                DataTable tableItemDiscount = DataManager.Instance.ExecuteQueryReturnTable(sql11, null);

                //新增数据源 统计菜品类型总额
                string sql12 = "SELECT IFNULL(sum(DishTotalMoney),0) as 统计类型菜品金额, StatisticsName as 统计类型菜品名称 FROM("+
                            " SELECT HisOrderZhuoTaiDish.DishTotalMoney,HisOrderZhuoTaiDish.DishPaidMoney,BaseDishStatisticsType.StatisticsName,CAST(replace(BaseDishStatisticsType.StatisticsCode,'#','') AS int) as StatisticsCode from HisOrderZhuoTaiDish "+
                            " INNER JOIN BaseDish ON BaseDish.UID = HisOrderZhuoTaiDish.DishID "+
                            " INNER JOIN BaseDishStatisticsType ON BaseDish.StatisticsTypeID = BaseDishStatisticsType.UID "+
                            " WHERE HisOrderZhuoTaiDish.OrderID = '"+safeOrderId+ "') as t GROUP BY StatisticsCode,StatisticsName order by StatisticsCode";
                DataTable tableStatistics = DataManager.Instance.ExecuteQueryReturnTable(sql12, null);
                for (int i = 0; i < tableStatistics.Rows.Count; i++)
                {
                    tableStatistics.Rows[i]["统计类型菜品金额"] = Formatter.DecimalMoneyFormatter(decimal.Parse(tableStatistics.Rows[i]["统计类型菜品金额"].ToString()));
                }

                //新增数据源 折扣信息
                string sqlZK = "SELECT HisOrderZheKou.*,BaseZheKouTemplate.IsHuiYuanPrice FROM HisOrderZheKou LEFT JOIN BaseZheKouTemplate ON HisOrderZheKou.ZKID = BaseZheKouTemplate.UID WHERE HisOrderZheKou.OrderID='" + safeOrderId + "' AND HisOrderZheKou.BAK2 <> '0'";
                DataTable tableZHK = DataManager.Instance.ExecuteQueryReturnTable(sqlZK, null);
                /*--------------------------  查询外键信息  --------------------*/
                //就餐桌台
                string zhuotainame = string.Empty;
                string waitername = string.Empty;
                // Table names are joined with commas, for example tables A and B give "A,B". The
                // waiter shown is the last non-empty WaiterName met.
                for (int j = 0; j < tables.Rows.Count; j++)
                {
                    DataRow row = tables.Rows[j];
                    string name = row["ZhuoTaiName"].ToString().Trim();
                    string name1 = row["WaiterName"].ToString().Trim();
                    if (!string.IsNullOrEmpty(name))
                    {
                        zhuotainame += (name + (j == tables.Rows.Count - 1 ? "" : ","));
                    }

                    if (!string.IsNullOrEmpty(name1))
                    {
                        waitername = name1;
                    }
                }
                //查询餐别
                string cb = string.Empty;
                // The meal period is looked up from the order's AddTime, with the 'T' date/time
                // separator turned into a space so DateTime.Parse accepts it. A null result leaves
                // the period blank.
                BaseCanBie canBie = CanBieHandler.Instance.GetCurrentCanBieByTime(System.DateTime.Parse(dt.Rows[0]["AddTime"].ToString().Replace("T", " ")));
                if (!Object.Equals(canBie, null))
                {
                    cb = canBie.CBName;
                }
                //求出总赠送金额
                decimal zsMoney = 0;
                // Gift value is the free quantity times the list price, for example 2 free at
                // 18.00 adds 36.00. It is printed later with plain decimal ToString, not the money
                // formatter.
                for (int i = 0; i < tableDish.Rows.Count; i++)
                {
                    DataRow row = tableDish.Rows[i];
                    if (Convert.ToDecimal(row["DishZengSongNum"].ToString()) > 0)
                    {
                        zsMoney += Convert.ToDecimal(row["DishZengSongNum"].ToString()) * Convert.ToDecimal(row["DishPrice"].ToString());
                    }
                }

                //查询会员 
                string hyDesc = string.Empty;
                // Builds a multi-line text of member-card and sign-off payment details. Each row
                // has its own try, so one bad row does not stop the others.
                for (int i = 0; i < tableJieSuan.Rows.Count; i++)
                {
                    DataRow row = tableJieSuan.Rows[i];
                    try
                    {
                        //如果支付方式是会员卡支付，备注中 Memo3存储会员操作信息
                        if (IsSpecialPayMannerInclude(row["CWKMID"].ToString(), "会员卡") && !string.IsNullOrEmpty(row["Memo3"].ToString()))
                        {
                            try
                            {
                                Dictionary<string, object> obj = JsonTool.ToDictionary(EncryptorManager.DecodeBase64(row["Memo3"].ToString()));
                                if (!Object.Equals(obj, null))
                                {
                                    //新增会员名
                                    if (!string.IsNullOrEmpty(obj["memeberName"].ToString()))
                                    {
                                        hyDesc += "会员:" + obj["memeberName"].ToString() + "\r\n";
                                        hyDesc += "会员卡卡号:" + HYCardIsEncryptForRMReport(obj["cardNo"].ToString()) + "\r\n";
                                        string hyJibie = string.Empty;
                                        // cardLevelName is read inside its own try, so an absent
                                        // key gives an empty level instead of dropping the whole
                                        // member block.
                                        try
                                        {
                                            hyJibie = obj["cardLevelName"] == null ? "" : obj["cardLevelName"].ToString();
                                        }
                                        catch (Exception)
                                        {
                                            hyJibie = "";
                                        }
                                        hyDesc += "卡等级:" + hyJibie + "\r\n";
                                    }
                                    hyDesc += obj["payManner"].ToString() + "消费:" + Formatter.DecimalMoneyFormatter(decimal.Parse(obj["payMoney"].ToString())) + "\r\n";
                                    hyDesc += "(充值部分:" + Formatter.DecimalMoneyFormatter(decimal.Parse(obj["payMoney"].ToString()) - decimal.Parse(obj["zsHisMoney"].ToString())) + " 赠送部分: " + Formatter.DecimalMoneyFormatter(decimal.Parse(obj["zsHisMoney"].ToString())) + ")\r\n";
                                    hyDesc += "原金额:" + Formatter.DecimalMoneyFormatter(decimal.Parse(obj["beforeMoney"].ToString())) + "剩余金额:" + Formatter.DecimalMoneyFormatter(decimal.Parse(obj["czMoney"].ToString()) + decimal.Parse(obj["zsMoney"].ToString())) + "\r\n";
                                    hyDesc += "(充值余额:" + Formatter.DecimalMoneyFormatter(decimal.Parse(obj["czMoney"].ToString())) + " 赠送余额:" + Formatter.DecimalMoneyFormatter(decimal.Parse(obj["zsMoney"].ToString())) + ")\r\n";
                                }
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                            continue;
                        }
                        //签单
                        if (IsSpecialPayManner(row["CWKMID"].ToString(), "签单"))
                        {
                            // For sign-off payments, Memo3 is read as "signer,unit". With fewer
                            // than two parts, index 1 throws after the signer line is already
                            // appended, and the empty catch below absorbs it.
                            string[] strArr = row["Memo3"].ToString().Split(',');
                            hyDesc = hyDesc + "签单人:" + strArr[0] + "签单金额:" + Formatter.DecimalMoneyFormatter(decimal.Parse(row["ShiShouMoney"].ToString())) + "\r\n";
                            hyDesc = hyDesc + "签单单位:" + strArr[1] + "\r\n";
                            continue;
                        }

                    }
                    catch (Exception)
                    {
                    }
                }

                //积分情况
                string jfDesc = string.Empty;
                // BAK1 is read as "previous,earned,total", for example "100,25,125". Any other
                // part count, including an empty value, leaves the points text empty.
                string[] strJifen = dt.Rows[0]["BAK1"].ToString().Split(',');
                if (strJifen.Length == 3)
                {
                    jfDesc += "获得积分:" + strJifen[1] + "\r\n";
                    jfDesc += "原有积分:" + strJifen[0] + "\r\n";
                    jfDesc += "积分总计:" + strJifen[2] + "\r\n";
                }
                // Rows are filled by column index, so this column order is the contract for every
                // row type added below. 会员价, 折扣价 and 小计 are always left blank.
                DataTable dishTable = new DataTable();
                dishTable.Columns.Add("品名", typeof(string));
                dishTable.Columns.Add("数量", typeof(string));
                dishTable.Columns.Add("单价", typeof(string));
                dishTable.Columns.Add("会员价", typeof(string));
                dishTable.Columns.Add("折扣价", typeof(string));
                dishTable.Columns.Add("小计", typeof(string));
                dishTable.Columns.Add("金额", typeof(string));
                dishTable.Columns.Add("菜品简介", typeof(string));
                dishTable.Columns.Add("单位", typeof(string));
                dishTable.Columns.Add("口味", typeof(string));
                dishTable.Columns.Add("做法", typeof(string));

                for (int i = 0; i < tableDish.Rows.Count; i++)
                {
                    DataRow row = tableDish.Rows[i];

                    //菜品折扣后 菜品名称前标记↓
                    String dishNameStr = Convert.ToBoolean(row["IsTeJia"]) ? "(特)" + row["DishName"].ToString() : row["DishName"].ToString();
                    dishNameStr = (Convert.ToBoolean(row["IsPackage"]) ? "(套)" + dishNameStr : dishNameStr + "");
                    dishNameStr = (Convert.ToDecimal(row["DishZheKouMoney"]) > 0) ? "↓" + dishNameStr : dishNameStr;


                    DataRow dishRow = dishTable.NewRow();
                    dishRow[0] = dishNameStr;  //菜品名称
                    dishRow[1] = RemovePoit(row["DishNum"].ToString()); //数量
                    dishRow[2] = RemovePoit(row["DishPrice"].ToString()); //单价
                    dishRow[3] = "";
                    dishRow[4] = "";
                    dishRow[5] = "";
                    dishRow[6] = RemovePoit(row["DishTotalMoney"].ToString());  //菜品金额
                    dishRow[7] = row["Memo"].ToString();        //菜品简介
                    dishRow[8] = row["UnitName"].ToString();    //菜品单位
                    dishRow[9] = row["KouWeiNames"].ToString(); //口味
                    dishRow[10] = row["ZuoFaNames"].ToString(); //做法
                    dishTable.Rows.Add(dishRow);
                    
                    //点菜配料
                    if (!Object.Equals(row["Memo6"], null) && !string.IsNullOrEmpty(row["Memo6"].ToString().Trim()))
                    {
                        string[] peiliao = row["Memo6"].ToString().Trim().Split(',');
                        for (int i1 = 0; i1 < peiliao.Count(); i1++)
                        {
                            DataRow peiliaoRow = dishTable.NewRow();
                            peiliaoRow[0] = "(配)" + peiliao[i1];    //配料名称
                            peiliaoRow[1] = ""; //数量
                            peiliaoRow[2] = "";
                            peiliaoRow[3] = "";
                            peiliaoRow[4] = "";
                            peiliaoRow[5] = "";
                            peiliaoRow[6] = "";
                            peiliaoRow[7] = "";
                            peiliaoRow[8] = "";
                            peiliaoRow[9] = "";
                            peiliaoRow[10] = "";
                            dishTable.Rows.Add(peiliaoRow);
                        }
                    }


                    // Package components follow the garnish rows, prefixed with "* ". The nested
                    // scan is over all package details for every package line, matching on the
                    // line's real UID.
                    if (Convert.ToBoolean(row["IsPackage"]))
                    {
                        for (int j = 0; j < tablePD.Rows.Count; j++)
                        {
                            DataRow packageRow = tablePD.Rows[j];
                            if (row["UID"].ToString().Equals(packageRow["OrderZhuoTaiDishID"].ToString()))
                            {
                                DataRow dishRowPack = dishTable.NewRow();
                                dishRowPack[0] = "* " + packageRow["DishName"].ToString();    //套餐明细名称加上*
                                dishRowPack[1] = RemovePoit(packageRow["DishNum"].ToString()); //数量
                                dishRowPack[2] = "";
                                dishRowPack[3] = "";
                                dishRowPack[4] = "";
                                dishRowPack[5] = "";
                                dishRowPack[6] = "";
                                dishRowPack[7] = packageRow["Memo"].ToString();        //菜品简介
                                dishRowPack[8] = packageRow["UnitName"].ToString();    //菜品单位
                                dishRowPack[9] = packageRow["KouWeiNames"].ToString(); //口味
                                dishRowPack[10] = packageRow["ZuoFaNames"].ToString(); //做法
                                dishTable.Rows.Add(dishRowPack);
                            }
                        }
                    }
                }

                DataTable zsTable = new DataTable();
                zsTable.Columns.Add("赠菜菜名", typeof(string));
                zsTable.Columns.Add("赠菜数量", typeof(string));
                zsTable.Columns.Add("赠菜单位", typeof(string));
                zsTable.Columns.Add("赠菜类型", typeof(string));
                // Only lines with a free quantity above zero appear in the gift table, each marked
                // with the fixed type 赠送.
                for (int i = 0; i < tableDish.Rows.Count; i++)
                {
                    if (Convert.ToDecimal(tableDish.Rows[i]["DishZengSongNum"].ToString()) > 0)
                    {
                        DataRow zsRow = zsTable.NewRow();
                        zsRow[0] = tableDish.Rows[i]["DishName"].ToString();    //菜品名称
                        // The quantity column takes DishZengSongNum, the free quantity of the
                        // line.
                        zsRow[1] = RemovePoit(tableDish.Rows[i]["DishZengSongNum"].ToString()); //赠菜菜品数量
                        zsRow[2] = tableDish.Rows[i]["UnitName"].ToString();    //菜品单位
                        zsRow[3] = "赠送";
                        zsTable.Rows.Add(zsRow);
                    }
                }

                //特别要注意，影响打印模板排版
                DataTable tcTable = new DataTable();
                tcTable.Columns.Add("退菜菜名", typeof(string));
                tcTable.Columns.Add("退菜数量", typeof(string));
                tcTable.Columns.Add("退菜单位", typeof(string));
                tcTable.Columns.Add("退菜类型", typeof(string));
                // Returned-dish rows mirror the gift table: only lines with a returned quantity
                // above zero, marked with the fixed type 退菜.
                for (int i = 0; i < tableDish.Rows.Count; i++)
                {
                    if (Convert.ToDecimal(tableDish.Rows[i]["DishTuiCaiNum"].ToString()) > 0)
                    {
                        DataRow zsRow = tcTable.NewRow();
                        zsRow[0] = tableDish.Rows[i]["DishName"].ToString();    //菜品名称
                        zsRow[1] = RemovePoit(tableDish.Rows[i]["DishTuiCaiNum"].ToString()); //退菜菜品数量
                        zsRow[2] = tableDish.Rows[i]["UnitName"].ToString();    //菜品单位
                        zsRow[3] = "退菜";
                        tcTable.Rows.Add(zsRow);
                    }
                }

                /*
                支付方式使用表格展示，表格头部分别是“支付方式名称”和“支付方式金额”
                 */
                DataTable cwkmTable = new DataTable();
                cwkmTable.Columns.Add("支付方式名称", typeof(string));
                cwkmTable.Columns.Add("支付方式金额", typeof(string));
                // One display row per settlement row, chosen by payment type. Cash adds a second
                // row with the change amount. Card payments add the masked card number, vouchers
                // add their count from Memo1, coupons take name and count from decoded Memo3, and
                // the rest print name and amount.
                for (int i = 0; i < tableJieSuan.Rows.Count; i++)
                {
                    DataRow row = tableJieSuan.Rows[i];
                    string cwkmId = row["CWKMID"].ToString().Trim();
                    DataRow cwkmRow = cwkmTable.NewRow();
                    // The cash and card tests use the inherited "Include" helper, while the
                    // voucher, coupon and sign-off tests use IsSpecialPayManner.
                    if (!IsSpecialPayMannerInclude(cwkmId, "现金"))
                    {
                        if (IsSpecialPayMannerInclude(cwkmId, "会员卡") && row["Memo3"] != null && row["Memo3"].ToString().Trim() != "")
                        {
                            try
                            {
                                Dictionary<string, object> obj = JsonTool.ToDictionary(EncryptorManager.DecodeBase64(row["Memo3"].ToString().Trim()));
                                if (!Object.Equals(obj, null))
                                {
                                    // The card number here comes from the decoded Memo3 and is masked.
                                    cwkmRow[0] = row["CWKMName"]?.ToString() + "(" + HYCardIsEncryptForRMReport(obj["cardNo"].ToString()) + ")";
                                    cwkmRow[1] = Formatter.DecimalMoneyFormatter(decimal.Parse(row["ShiShouMoney"].ToString()));
                                    cwkmTable.Rows.Add(cwkmRow);
                                }
                            }
                            catch (Exception)
                            {
                                // If the card JSON cannot be read, the row still prints, with the
                                // plain payment name and amount.
                                cwkmRow[0] = row["CWKMName"];
                                cwkmRow[1] = Formatter.DecimalMoneyFormatter(decimal.Parse(row["ShiShouMoney"].ToString()));
                                cwkmTable.Rows.Add(cwkmRow);
                                continue;
                            }

                        }
                        else if (IsSpecialPayManner(cwkmId, "抵用券") && row["Memo1"] != null && row["Memo1"].ToString().Trim() != "")
                        {
                            // Memo1 is taken as the voucher count, printed like "Name(3张)".
                            cwkmRow[0] = row["CWKMName"]?.ToString() + "(" + row["Memo1"]?.ToString() + "张)";
                            cwkmRow[1] = Formatter.DecimalMoneyFormatter(decimal.Parse(row["ShiShouMoney"].ToString()));
                            cwkmTable.Rows.Add(cwkmRow);
                        }
                        else if (IsSpecialPayManner(cwkmId, "优惠券") && row["Memo3"] != null && row["Memo3"].ToString().Trim() != "")
                        {
                            try
                            {
                                Dictionary<string, object> yhqObj = JsonTool.ToDictionary(EncryptorManager.DecodeBase64(row["Memo3"].ToString().Trim()));
                                if (!Object.Equals(yhqObj, null))
                                {
                                    //打印优惠券的中文名称
                                    cwkmRow[0] = CommonConvertMethod.QuanNameConvertToChineseName(yhqObj["type"].ToString()) + "(" + yhqObj["usecount"].ToString() + "张)";
                                    cwkmRow[1] = Formatter.DecimalMoneyFormatter(decimal.Parse(row["ShiShouMoney"].ToString()));
                                    cwkmTable.Rows.Add(cwkmRow);
                                }
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            cwkmRow[0] = row["CWKMName"];
                            cwkmRow[1] = Formatter.DecimalMoneyFormatter(decimal.Parse(row["ShiShouMoney"].ToString()));
                            cwkmTable.Rows.Add(cwkmRow);
                        }
                    }
                    else
                    {
                        cwkmRow[0] = row["CWKMName"];   //现金
                        // The amount comes from the settlement row's ShiShouMoney, so each cash
                        // row carries its own change line below it.
                        cwkmRow[1] = Formatter.DecimalMoneyFormatter(decimal.Parse(row["ShiShouMoney"].ToString()));  //结账金额，不从tableOrder表的OrderShiJiMoney字段取值
                        cwkmTable.Rows.Add(cwkmRow);
                        DataRow cwkmRow1 = cwkmTable.NewRow();
                        cwkmRow1[0] = "找零";
                        cwkmRow1[1] = Formatter.DecimalMoneyFormatter(decimal.Parse(row["ZhaoLingMoney"].ToString()));
                        cwkmTable.Rows.Add(cwkmRow1);
                    }

                }


                //优惠信息
                string youhui = "0";
                DataTable yhTable = new DataTable();
                yhTable.Columns.Add("优惠名称", typeof(string));
                yhTable.Columns.Add("优惠金额", typeof(string));


                // These three order-level totals are the discount, the exemption and the rounding
                // adjustment. The breakdown table is built only when their sum is not zero within
                // 0.001.
                decimal zkmoney = decimal.Parse(dt.Rows[0]["OrderZheKouMoney"].ToString());
                decimal yqImoney = decimal.Parse(dt.Rows[0]["OrderYouMianMoney"].ToString());
                decimal mlmoney = decimal.Parse(dt.Rows[0]["OrderMoLingMoney"].ToString());
                if (Math.Abs(zkmoney + yqImoney + mlmoney) > 0.001m)
                {
                    // mldsum is the sum of the per-item discount amounts, or 0 when there are
                    // none.
                    decimal mldsum =  tableItemDiscount.Rows.Count > 0 ? Convert.ToDecimal(tableItemDiscount.Compute("sum(单品折扣金额)", "TRUE")) : 0;

                    // With order-level discount rows present, the discount is labelled with the
                    // last discount name, followed by a "(其中单品折扣 … )" row whose text is split
                    // across the two cells. Without them, only the per-item discount total is
                    // shown.
                    if (tableZHK.Rows.Count > 0)
                    {
                        if (Math.Abs(zkmoney) >= 0.001m)
                        {
                            DataRow row = yhTable.NewRow();
                            row[0] = tableZHK.Rows.Count > 0 ? tableZHK.Rows[tableZHK.Rows.Count-1]["ZKName"].ToString() : "折扣";
                            row[1] = "-" + Formatter.DecimalMoneyFormatter(zkmoney);
                            yhTable.Rows.Add(row);
                        }
                        if (tableItemDiscount.Rows.Count > 0)
                        {
                            DataRow row2 = yhTable.NewRow();
                            row2[0] = "(其中单品折扣";
                            row2[1] = "-" + Formatter.DecimalMoneyFormatter(mldsum) + ")";
                            yhTable.Rows.Add(row2);
                        }
                    }
                    else if (tableItemDiscount.Rows.Count > 0)
                    {
                        DataRow row = yhTable.NewRow();
                        row[0] = "单品折扣";
                        row[1] = "-" + Formatter.DecimalMoneyFormatter(mldsum);
                        yhTable.Rows.Add(row);
                    }   

                    if (yqImoney >= 0.001m)
                    {
                        DataRow row = yhTable.NewRow();
                        row[0] = "优免";
                        row[1] = "-" + Formatter.DecimalMoneyFormatter(yqImoney);
                        yhTable.Rows.Add(row);
                    }

                    // A positive adjustment prints as 抹零 and a negative one as 四舍五入. Values within
                    // 0.001 of zero add no row.
                    if (mlmoney >= 0.001m)
                    {
                        DataRow row = yhTable.NewRow();
                        row[0] = "抹零";
                        row[1] = "-" + Formatter.DecimalMoneyFormatter(mlmoney);
                        yhTable.Rows.Add(row);
                    }
                    else if (mlmoney <= -0.001m)
                    {
                        DataRow row = yhTable.NewRow();
                        row[0] = "四舍五入";
                        row[1] = "-" + Formatter.DecimalMoneyFormatter(mlmoney);
                        yhTable.Rows.Add(row);
                    }
                    // The overall figure is a minus sign before the formatted sum, for example
                    // discount 10, exemption 5 and rounding 0.50 give "-" before 15.50. It stays
                    // "0" when the block is skipped.
                    youhui = "-" + Formatter.DecimalMoneyFormatter(zkmoney + yqImoney + mlmoney);
                }

                // The keys are the field names the template binds to, so renaming one breaks that
                // field. Money totals read straight from the order row print exactly as their
                // ToString returns them.
                Dictionary<string, object> dicDep = new Dictionary<string, object>();
                dicDep.Add("单据标题名称", isBuDa ? "结账单(补)" : "结账单");
                dicDep.Add("门店名称", UserManager.StoreName);
                dicDep.Add("收银员", dt.Rows[0]["JieSuanUserName"].ToString());
                dicDep.Add("人数", dt.Rows[0]["TotalPeopleNum"].ToString());
                dicDep.Add("服务员", waitername);
                dicDep.Add("桌台号", zhuotainame);
                dicDep.Add("餐别", cb);
                dicDep.Add("订单号", dt.Rows[0]["OrderCode"].ToString());
                dicDep.Add("开台时间", dt.Rows[0]["AddTime"].ToString().Replace("T", " "));
                dicDep.Add("会员名称", dt.Rows[0]["MemberName"].ToString());
                dicDep.Add("会员卡号", dt.Rows[0]["MemberID"].ToString());
                dicDep.Add("加密会员卡号", HYCardIsEncryptForRMReport(dt.Rows[0]["MemberID"].ToString()));
                dicDep.Add("打印时间", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                dicDep.Add("赠送合计", zsMoney.ToString());
                dicDep.Add("消费实际金额合计", dt.Rows[0]["OrderShiJiMoney"].ToString());
                dicDep.Add("消费原始金额合计", dt.Rows[0]["OrderYuanShiMoney"].ToString());
                dicDep.Add("发票金额", dt.Rows[0]["FaPiaoMoney"].ToString());
                dicDep.Add("整单备注", dt.Rows[0]["OrderDesc"].ToString());
                // The print count comes from the inherited RememberPrintCount, called with the
                // original orderId, and is wrapped as "第N次打印".
                dicDep.Add("打印次数", "第" + RememberPrintCount(1, orderId, "", "", "", "") + "次打印");
                dicDep.Add("会员消费信息", hyDesc);
                dicDep.Add("积分信息", jfDesc);
                dicDep.Add("欢迎语1", Settings.GetSystemConfig("Greeting", "").Trim());
                dicDep.Add("欢迎语2", Settings.GetSystemConfig("Greeting2", "").Trim());
                dicDep.Add("欢迎语3", Settings.GetSystemConfig("Greeting3", "").Trim());
                dicDep.Add("优惠总金额", youhui);
                // This recomputes the same per-item discount sum as mldsum, giving "0.00" when
                // there are no rows.
                dicDep.Add("单品折扣总金额", tableItemDiscount.Rows.Count <= 0 ? "0.00" : Formatter.DecimalMoneyFormatter(Convert.ToDecimal(tableItemDiscount.Compute("sum(单品折扣金额)", "TRUE"))));
                dicDep.Add("统计类型总金额", tableStatistics.Rows.Count <= 0 ? "0.00" : Formatter.DecimalMoneyFormatter(Convert.ToDecimal(tableStatistics.Compute("sum(统计类型菜品金额)", "TRUE"))));

                // These seven names must stay identical to those in the design branch.
                Dictionary<string, DataTable> dicDataTable = new Dictionary<string, DataTable>();
                dicDataTable.Add("dishTable", dishTable);
                dicDataTable.Add("dishTCTable", tcTable);
                dicDataTable.Add("dishZSTable", zsTable);
                dicDataTable.Add("yhTable", yhTable);
                dicDataTable.Add("itemDiscountTable", tableItemDiscount);
                dicDataTable.Add("statisticsTable", tableStatistics);
                dicDataTable.Add("cwkmTable", cwkmTable);
                printForRMReport("结账单", dicDataTable, dicDep, new Dictionary<string, object>() { { "action", type } });
            }
            catch (Exception ex)
            {
                Log.WriteLog("", "JieZhangDanRMReport 错误原因:" + ex.ToString());
            }
        }


       


        /// <summary>
        /// Turns the header dictionary into a one-row table with one string column per key, so the
        /// template can also read the values as dataset "dt". On error it logs and returns whatever
        /// was built so far. An empty dictionary gives one row with no columns.
        /// </summary>
        private DataTable DicToTable(Dictionary<string, object> dicDep)
        {
            DataTable dt = new DataTable();
            try
            {

                foreach (String key in dicDep.Keys)
                {
                    dt.Columns.Add(key, typeof(string));
                }
                DataRow dr = dt.NewRow();
                foreach (KeyValuePair<String, object> kv in dicDep)
                {
                    dr[kv.Key] = kv.Value;
                }
                dt.Rows.Add(dr);
            }
            catch (Exception ex)
            {
                Log.WriteLog("", "RMReportCommon 错误原因:" + ex.ToString());
            }
            return dt;
        }


        #endregion

        /// <summary>
        /// The report work is queued with BeginInvoke onto the main form's thread, so this method
        /// returns before printing. The catch below covers only errors raised while queueing;
        /// errors inside the delegate are not caught here.
        /// </summary>
        public void printForRMReport(string tmplName, Dictionary<string, DataTable> dicDataTable, Dictionary<string, object> vars, Dictionary<string, object> options)
        {
            try
            {
                DesktopInterop.FormInstance.BeginInvoke(new MethodInvoker(delegate
                {
                    // 创建并配置报表
                    RMReportEngine.RMReport report = new RMReportEngine.RMReport();
                    // The report prints straight to the default printer without a progress window
                    // or print dialog. The printer name is read from a fresh PrintDialog's default
                    // page settings.
                    report.ModifyPrepared = true;
                    report.ShowProgress = false; 
                    report.Init(DesktopInterop.FormInstance, default(RM.Interop.ReportMachine.TxRMReportType));
                    report.SetUserInfo("report-user@mail.example", "YOUR_RM_LICENSE_KEY");
                    report.ShowPrintDialog = false;

                    PrintDialog pd = new PrintDialog();
                    report.PrinterName = pd.PrinterSettings.DefaultPageSettings.PrinterSettings.PrinterName;

                    // A missing template stops the job with a message naming the full path;
                    // nothing is printed or designed.
                    string TmplePath = basePath + "\\reports\\" + tmplName + ".rmf";
                    if (!System.IO.File.Exists(TmplePath))
                    {
                        DesktopInterop.ShowMessage("打印失败！\r\n缺少打印模板文件：\r\n" + TmplePath);
                        return;
                    }
                    // The preview's design button is hidden unless options carries "showDesignBtn"
                    // set to true.
                    if (options == null || !options.ContainsKey("showDesignBtn") || options["showDesignBtn"] == null || !(bool)options["showDesignBtn"])
                    {
                        report.PreviewOptions.BtnDesignVisible = false;
                    }
                    report.LoadFromFile(basePath + "\\reports\\" + tmplName + ".rmf");
                    if (vars != null)
                    {
                        foreach (KeyValuePair<string, object> kv in vars)
                        {
                            report.AddVariable(kv.Key, kv.Value, true);
                        }
                    }
                    report.AddDataSet(DicToTable(vars), "dt");
                    if (dicDataTable != null)
                    {
                        foreach (KeyValuePair<string, DataTable> kv in dicDataTable)
                        {
                            report.AddDataSet(kv.Value, kv.Key);
                        }
                    }
                    // A null options, a missing or null "action", or "print" all print. "design"
                    // opens the designer, "show" previews, and any other value is reported and
                    // logged.
                    if ((options == null) || !options.ContainsKey("action") || (options["action"] == null) || options["action"].ToString().Equals("print"))
                    {
                        report.PrintReport();
                    }
                    else if (options["action"].ToString().Equals("design"))
                    {
                        report.DesignReport();
                    }
                    else if (options["action"].ToString().Equals("show"))
                    {
                        report.ShowReport();
                    }
                    else
                    {
                        DesktopInterop.ShowMessage("打印参数不合法");
                        Log.WriteLog("JavaScriptInterop print(): 打印参数（action:" + options["action"].ToString() + "）不合法");
                    }
                }));
            }
            catch (Exception ex)
            {
                DesktopInterop.ShowMessage("打印失败");
                Log.WriteLog("JavaScriptInterop print():\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Captured when the instance is created, so templates are looked up under the process's
        /// working directory at that moment, which may differ from the executable's folder.
        /// </summary>
        private string basePath = System.IO.Directory.GetCurrentDirectory();
    }
}
