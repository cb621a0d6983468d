/*
 * Builds the full text of an 80 mm statement receipt for one order and returns it as a string.
 * Generate first fills unset option flags on the inherited param object. It then builds and runs
 * SQL queries for the order head, tables, dish lines, discounts, settlements and statistics,
 * embedding the order id only after EscapeSqlValue has doubled its quotes. Sections are appended
 * to one StringBuilder in a fixed order: header, order details, column header, dish lines, totals,
 * discounts, payments, paid info, remarks, tips, images and QR code, print count and page cut.
 * Dish lines come from one of the two private helpers, chosen by the PeiCai config; each returns
 * three running sums under fixed keys that Generate adds into its own totals.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Com.Dalvedex.Print
{
    /// <summary>
    /// Subclass of DuiZhangDan for the 80 mm paper size; it supplies its own template key and
    /// overrides Generate, while helpers such as ExecuteQuery, PrintSeparatedLineNew,
    /// FixStringLength and the param object come from the base.
    /// </summary>
    public class DuiZhangDan80 : DuiZhangDan
    {
        /// <summary>
        /// The base constructor runs before this body, so the 80 mm paper type set here replaces
        /// any value the base assigned.
        /// </summary>
        public DuiZhangDan80()
        {
            paperType = E_PAPER_TYPE.八十毫米;
        }
        /// <summary>
        /// The command goes to the base constructor unchanged; paperType is set after the base
        /// constructor finishes, so the 80 mm value is the one that remains.
        /// </summary>
        public DuiZhangDan80(IDbCommand cmd) : base(cmd)
        {
            paperType = E_PAPER_TYPE.八十毫米;
        }
        /// <summary>
        /// 获取单据打印模板
        /// </summary>
        /// <returns></returns>
        protected override string GetDanJuParam()
        {
            // Reads the receipt template under the key "DuiZhangDan80" and falls back to an empty
            // string when the setting is absent.
            return Settings.GetSystemConfig("DuiZhangDan80", "");
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            // Doubles every single quote so the value can sit inside a quoted SQL literal; for
            // example ab'c becomes ab''c. A null input stays null, and C# string concatenation
            // then turns it into an empty literal ''.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 生成打印模板
        /// </summary>
        /// <param name="orderid">订单UID</param>
        /// <param name="isWeiXin"></param>
        /// <param name="isWaiMai"></param>
        /// <returns>打印模板内容</returns>
        public override string Generate(string orderid, bool isWeiXin, bool isWaiMai)
        {
            //是否显示菜品分类名称
            param.showDishTypeName = !object.Equals(param.showDishTypeName, null) && param.showDishTypeName;
            //是否显示菜品统计类型
            param.showDishStatisticsTypeName = !object.Equals(param.showDishStatisticsTypeName, null) && param.showDishStatisticsTypeName;
            //外卖打印的内容字体大小
            param.selWMTitleFont = object.Equals(param.selWMTitleFont, null) ? "0" : param.selWMTitleFont;
            //是否显示优惠券的类型
            param.showYHQType = object.Equals(param.showYHQType, null) || param.showYHQType;
            //是否在菜品明细中显示菜品原价
            param.showYuanJia = !object.Equals(param.showYuanJia, null) && param.showYuanJia;
            //是否显示做法加价
            param.showZuoFaAddPrice = !object.Equals(param.showZuoFaAddPrice, null) && param.showZuoFaAddPrice;
            //是否显示备注
            param.showRemark = !object.Equals(param.showRemark, null) && param.showRemark;
            //备注信息字体
            int remarkFont = object.Equals(null, param.selRemarkFont) ? 0 : Convert.ToInt32(param.selRemarkFont);
            //会员价大于折扣金额 增加显示
            param.showHuiYuanJiaChaJia = !object.Equals(param.showHuiYuanJiaChaJia, null) && param.showHuiYuanJiaChaJia;
            //增加显示折扣后金额
            param.showHuiYuanJiaZongJia = !object.Equals(param.showHuiYuanJiaZongJia, null) && param.showHuiYuanJiaZongJia;
            //小票打印增加显示优惠统计栏
            param.showYouHuiStatistics = !object.Equals(param.showYouHuiStatistics, null) && param.showYouHuiStatistics;
            //消费总计中的金额_金额加上赠送金额
            param.showConsumptionTotalAddZSMoney = !object.Equals(param.showConsumptionTotalAddZSMoney, null) && param.showConsumptionTotalAddZSMoney;
            //显示服务费
            param.showServiceFee = !object.Equals(param.showServiceFee, null) && param.showServiceFee;
            //显示最低消费
            param.showTableMinConsume = !object.Equals(param.showTableMinConsume, null) && param.showTableMinConsume;
            //显示打印人
            param.showPrinter = !object.Equals(param.showPrinter, null) && param.showPrinter;
            //选择打印方式：1传统打印 0新增打印
            param.selPrintOption = object.Equals(param.selPrintOption, null) ? "0" : param.selPrintOption;
            //显示数量合计
            param.showDishTotalNum = !object.Equals(param.showDishTotalNum, null) && param.showDishTotalNum;
            //配菜定制二维码开关
            bool showPeiCai = object.Equals(Settings.GetSystemConfig("PeiCaiPrintModelFor80ZhangDan", "0"), "1");
            // The order id is escaped once here, and this escaped copy is the one placed between
            // quotes in every query below; the unescaped orderid is only passed on to helper
            // methods.
            string sqlOrderId = EscapeSqlValue(orderid);
            //订单父表查询语句
            string orderHeadSql = @"SELECT * FROM OrderInfo with(nolock) WHERE UID='" + sqlOrderId + @"'";
            //订单子表查询语句
            string orderTableSql = @"SELECT * FROM OrderZhuoTai with(nolock) WHERE OrderID='" + sqlOrderId + @"'";
            //订单菜品查询语句
            string orderDishSql = string.Empty;
            // Without merging, each top-level dish line (empty ParentID) becomes one result row.
            // Non-package lines get the placeholder UID '-1' and package lines keep their real
            // UID, so later code can tell a real package row from a placeholder.
            if (!param.showMergeSameDishPrint)
            {
                string orderby = "";
                // A selDishDisplay of "0" orders lines by add time and then serving order; any
                // other value orders them by type print order and then dish display order.
                // selDishDisplay must not be null here, because Equals is called on it directly.
                if (param.selDishDisplay.Equals("0"))
                {
                    // Serving order: lines are sorted by when they were added, and lines added at
                    // the same time are sorted by DishDisplayOrder.
                    orderby = " t.AddTime,t.DishDisplayOrder ";//出菜顺序
                }
                else
                {
                    // Definition order: lines are sorted by the print order of their dish type,
                    // then by the dish's DisplayOrder.
                    orderby = " BaseDishType.PrintOrder,BaseDish.DisplayOrder ";//菜品分类/菜品定义
                }
                // The inner union joins non-package and package top-level lines. The inner joins
                // to BaseDish and BaseDishType drop any line whose dish or type row is missing.
                // The left join to the statistics type keeps such lines and puts '系统类型' in place
                // of a missing UID and name, and MinZheKou falls back to 0.
                orderDishSql = @"select t.*,BaseDish.Memo,BaseDishType.TypeName,BaseDish.DisplayOrder,BaseDish.SalePrice,IFNULL(BaseDish.MinZheKou,0) as MinZheKou ,IFNULL(BaseDishStatisticsType.UID,'系统类型') as StatisticsTypeUID,IFNULL(BaseDishStatisticsType.StatisticsName,'系统类型') as StatisticsName from (SELECT '-1' AS UID,DishID,DishName,OrderID,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishZuoFaMoney,DishTotalMoney DishTotalMoney,DishNum DishNum,DishTuiCaiNum DishTuiCaiNum,DishZengSongNum DishZengSongNum,DishZheKouMoney DishZheKouMoney,DishPaidMoney DishPaidMoney,IsPackage,DishStatusID,DishTypeID,IsTeJia,DishDisplayOrder,AddTime,Memo6  FROM OrderZhuoTaiDish with(nolock)  WHERE OrderID='" + sqlOrderId + @"' AND IsPackage <> 1
    AND IFNULL(ParentID,'')= ''
 UNION ALL SELECT UID,DishID,DishName,OrderID,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishZuoFaMoney,DishTotalMoney,DishNum,DishTuiCaiNum,DishZengSongNum,DishZheKouMoney,DishPaidMoney,IsPackage,DishStatusID,DishTypeID,IsTeJia,DishDisplayOrder,AddTime,Memo6 FROM OrderZhuoTaiDish with(nolock) WHERE OrderID='" + sqlOrderId + @"' AND IsPackage = 1
    AND IFNULL(ParentID,'')= '')  as t INNER JOIN BaseDish with(nolock) ON BaseDish.UID = t.DishID INNER JOIN BaseDishType with(nolock) ON BaseDishType.UID = t.DishTypeID 
 LEFT JOIN BaseDishStatisticsType on BaseDishStatisticsType.UID=BaseDish.StatisticsTypeID ORDER BY " + orderby + "";
            }
            else
            {
                // In merge mode, non-package lines are grouped on dish, name, method and taste
                // names, prices, unit, status, type, special-price flag and Memo6, with quantities
                // and money summed. For example, two orders of the same dish with 2 and 1 portions
                // and identical attributes print as one line of 3. Package lines stay separate
                // with their real UID. The result is always sorted by type and definition order,
                // whatever selDishDisplay says.
                orderDishSql = @"select t.*,BaseDish.Memo,BaseDishType.TypeName,BaseDish.DisplayOrder,BaseDish.SalePrice,IFNULL(BaseDish.MinZheKou,0) as MinZheKou ,IFNULL(BaseDishStatisticsType.UID,'系统类型') as StatisticsTypeUID,IFNULL(BaseDishStatisticsType.StatisticsName,'系统类型') as StatisticsName from (SELECT '-1' AS UID,DishID,DishName,OrderID,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishZuoFaMoney,SUM(DishTotalMoney) DishTotalMoney,SUM(DishNum) DishNum,SUM(DishTuiCaiNum) DishTuiCaiNum,SUM(DishZengSongNum) DishZengSongNum,SUM(DishZheKouMoney) DishZheKouMoney,SUM(DishPaidMoney) DishPaidMoney,IsPackage,DishStatusID,DishTypeID,IsTeJia,IFNULL(Memo6,'') AS Memo6  FROM OrderZhuoTaiDish with(nolock)  WHERE OrderID='" + sqlOrderId + @"' AND IsPackage <> 1
    AND IFNULL(ParentID,'')= '' GROUP BY DishID,DishName,OrderID,ZuoFaNames,KouWeiNames,DishPrice,DishVIPPrice,DishZuoFaMoney,UnitName,IsPackage,DishStatusID,DishTypeID,IsTeJia,IFNULL(Memo6,'')  
   UNION  SELECT UID,DishID,DishName,OrderID,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishZuoFaMoney,DishTotalMoney,DishNum,DishTuiCaiNum,DishZengSongNum,DishZheKouMoney,DishPaidMoney,IsPackage,DishStatusID,DishTypeID,IsTeJia,Memo6 FROM OrderZhuoTaiDish with(nolock) WHERE OrderID='" + sqlOrderId + @"' AND IsPackage = 1
    AND IFNULL(ParentID,'')= '' )  as t INNER JOIN BaseDish with(nolock) ON BaseDish.UID = t.DishID INNER JOIN BaseDishType with(nolock) ON BaseDishType.UID = t.DishTypeID 
 LEFT JOIN BaseDishStatisticsType on BaseDishStatisticsType.UID=BaseDish.StatisticsTypeID ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder";

                // When same packages are also merged, package lines are grouped as well, with
                // their method and taste names blanked and UID set to '-1'. Two identical packages
                // with different method notes therefore collapse into one line.
                if (param.showMergeSameTaoCan)
                {
                    orderDishSql = @"select t.*,BaseDish.Memo,BaseDishType.TypeName,BaseDish.DisplayOrder,BaseDish.SalePrice,IFNULL(BaseDish.MinZheKou,0) as MinZheKou,IFNULL(BaseDishStatisticsType.UID,'系统类型') as StatisticsTypeUID,IFNULL(BaseDishStatisticsType.StatisticsName,'系统类型') as StatisticsName from (SELECT '-1' AS UID,DishID,DishName,OrderID,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishZuoFaMoney,SUM(DishTotalMoney) DishTotalMoney,SUM(DishNum) DishNum,SUM(DishTuiCaiNum) DishTuiCaiNum,SUM(DishZengSongNum) DishZengSongNum,SUM(DishZheKouMoney) DishZheKouMoney,SUM(DishPaidMoney) DishPaidMoney,IsPackage,DishStatusID,DishTypeID,IsTeJia,IFNULL(Memo6,'') AS Memo6  FROM OrderZhuoTaiDish with(nolock)  WHERE OrderID='" + sqlOrderId + @"' AND IsPackage <> 1
    AND IFNULL(ParentID,'')= ''  GROUP BY DishID,DishName,OrderID,ZuoFaNames,KouWeiNames,DishPrice,DishVIPPrice,DishZuoFaMoney,UnitName,IsPackage,DishStatusID,DishTypeID,IsTeJia,IFNULL(Memo6,'')  
UNION  SELECT '-1' AS UID,DishID,DishName,OrderID,'' AS ZuoFaNames,'' AS KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishZuoFaMoney,SUM(DishTotalMoney) DishTotalMoney,SUM(DishNum) DishNum,SUM(DishTuiCaiNum) DishTuiCaiNum,SUM(DishZengSongNum) DishZengSongNum,SUM(DishZheKouMoney) DishZheKouMoney,SUM(DishPaidMoney) DishPaidMoney,IsPackage,DishStatusID,DishTypeID,IsTeJia,IFNULL(Memo6,'') AS Memo6  FROM OrderZhuoTaiDish with(nolock)  WHERE OrderID='" + sqlOrderId + @"' AND IsPackage = 1
    AND IFNULL(ParentID,'')= ''  GROUP BY DishID,DishName,OrderID,DishPrice,DishVIPPrice,DishZuoFaMoney,UnitName,IsPackage,DishStatusID,DishTypeID,IsTeJia,IFNULL(Memo6,'') )  as t INNER JOIN BaseDish with(nolock) ON BaseDish.UID = t.DishID INNER JOIN BaseDishType with(nolock) ON BaseDishType.UID = t.DishTypeID
 LEFT JOIN BaseDishStatisticsType on BaseDishStatisticsType.UID=BaseDish.StatisticsTypeID ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder";
                }
            }

            // When the PeiCai config is "1", this query replaces whichever dish query was chosen
            // above. It reads OrderZhuoTaiDish rows directly, with no grouping or union, so each
            // line keeps its real UID and every column, including ZheKouParam, which the PeiCai
            // helper reads and looks up by ParentID.
            if (showPeiCai)
            {
                string orderby = "";
                // Same ordering choice as in the non-merged branch, but with columns qualified by
                // OrderZhuoTaiDish, since there is no derived table t in this query.
                if (param.selDishDisplay.Equals("0"))
                {
                    orderby = " OrderZhuoTaiDish.AddTime,OrderZhuoTaiDish.DishDisplayOrder  ";//出菜顺序
                }
                else
                {
                    orderby = " BaseDishType.PrintOrder,BaseDish.DisplayOrder ";//菜品分类/菜品定义
                }
                // Only top-level lines are read here (empty ParentID); their add-on child rows are
                // fetched separately inside PrintDuiZhangDan80DishForPeiCai and matched by
                // ParentID.
                orderDishSql = @"select OrderZhuoTaiDish.*,BaseDish.Memo,BaseDish.DisplayOrder,BaseDish.SalePrice,BaseDishType.TypeName,BaseDish.DisplayOrder,IFNULL(BaseDish.MinZheKou,0) as MinZheKou ,IFNULL(BaseDishStatisticsType.UID,'系统类型') as StatisticsTypeUID,IFNULL(BaseDishStatisticsType.StatisticsName,'系统类型') as StatisticsName from OrderZhuoTaiDish with(nolock) inner join BaseDish with(nolock) on BaseDish.UID=OrderZhuoTaiDish.DishID inner join BaseDishType with(nolock) ON BaseDishType.UID = OrderZhuoTaiDish.DishTypeID 
 LEFT JOIN BaseDishStatisticsType on BaseDishStatisticsType.UID=BaseDish.StatisticsTypeID where OrderZhuoTaiDish.OrderID='" + sqlOrderId + @"' AND IFNULL(OrderZhuoTaiDish.ParentID,'')= ''
 order by  " + orderby + @"";
            }

            //订单折扣查询语句
            string orderZheKouSql = @"SELECT OrderZheKou.*,BaseZheKouTemplate.IsHuiYuanPrice FROM OrderZheKou with(nolock)
LEFT JOIN BaseZheKouTemplate with(nolock) ON OrderZheKou.ZKID = BaseZheKouTemplate.UID
 WHERE OrderZheKou.OrderID='" + sqlOrderId + @"' AND OrderZheKou.BAK2 <> '0'";
            //订单结算查询语句
            string orderJieSuanSql = @"SELECT * FROM OrderJieSuan with(nolock) WHERE OrderID='" + sqlOrderId + @"' AND IsValid = 1";
            //小票打印统计类型
            string orderStatisticsTypeSql = "SELECT IFNULL(sum(DishTotalMoney),0) as DishTotalMoney,IFNULL(sum(DishPaidMoney),0) as DishPaidMoney,IFNULL(StatisticsName,'其它') as StatisticsName FROM ( " +
"  SELECT OrderZhuoTaiDish.DishTotalMoney,OrderZhuoTaiDish.DishPaidMoney,BaseDishStatisticsType.StatisticsName,CAST(replace(BaseDishStatisticsType.StatisticsCode,'#','') AS int) as StatisticsCode from OrderZhuoTaiDish with(nolock)  " +
"  INNER JOIN BaseDish with(nolock) ON BaseDish.UID = OrderZhuoTaiDish.DishID  LEFT JOIN BaseDishStatisticsType with(nolock) ON BaseDish.StatisticsTypeID = BaseDishStatisticsType.UID " +
"  WHERE OrderZhuoTaiDish.OrderID = '" + sqlOrderId + @"') as t GROUP BY StatisticsCode,StatisticsName order by StatisticsCode ";
            string userID = UserManager.CurrentUserID;
            string sqlUser = @"SELECT * FROM SysGroupUser with(nolock) WHERE UID='" + EscapeSqlValue(userID) + "'";
            // The order head is queried first. If it has no row, Generate returns an empty string
            // before any other query runs, so nothing is printed and no print count is recorded.
            DataTable dtOrderMain = ExecuteQuery(orderHeadSql, null);
            //如果订单不存在返回空
            if (dtOrderMain.Rows.Count <= 0) return "";
            // Only the first head row is used for every order-level field below.
            DataRow orderRow = dtOrderMain.Rows[0];
            // Table rows supply the table names, the waiter and, for the pay QR code, the
            // ZhuoTaiID of the first row.
            DataTable dtOrderZhuoTai = ExecuteQuery(orderTableSql, null);
            // This table drives the dish section, the quantity total, refunded and gift info, and
            // the service fee. It may be replaced below by the result of CalDishVipPrice.
            DataTable dtOrderZhuoTaiDish = ExecuteQuery(orderDishSql, null);
            // Discount rows are those with BAK2 other than '0'. Each carries IsHuiYuanPrice from
            // its template through a left join, so the flag is null when the template is missing.
            DataTable dtOrderZheKou = ExecuteQuery(orderZheKouSql, null);
            // Only settlement rows with IsValid = 1 are read; their ShiShouMoney values make up
            // the paid total used in the payment and paid-info sections.
            DataTable dtOrderJieSuan = ExecuteQuery(orderJieSuanSql, null);
            DataTable dtOrderStatisticsType = null;
            // The statistics query runs only when that section is enabled; otherwise
            // dtOrderStatisticsType stays null, and the later section checks for that before
            // reading it.
            if (param.showStatisticsType)
            {
                dtOrderStatisticsType = ExecuteQuery(orderStatisticsTypeSql, null);
            }
            DataTable dtUser = ExecuteQuery(sqlUser, null);
            // The discount label starts as "折扣". The loop reads the ZKName of the first discount
            // row and breaks at once, so with several discount rows only the first name is used,
            // and with none the default remains.
            string zhekouText = "折扣";
            for (int zk = 0; zk < dtOrderZheKou.Rows.Count; zk++)
            {
                zhekouText = dtOrderZheKou.Rows[zk]["ZKName"].ToString();
                break;
            }
            StringBuilder duiZhangDanText = new StringBuilder();
            // The top logo prints only for position "0"; the bottom logo check further down
            // accepts "1" or null, so a given position prints the logo at most once.
            if (param.showLogo && param.showLogoPosition == "0")
            {
                duiZhangDanText.Append(PrintPic("logo.png", 1));
            }

            // SetPositionWelcome is called with "0" before the title, "1" after it and "2" near
            // the end of the receipt, so it can be asked for text at each of those three points.
            SetPositionWelcome(duiZhangDanText, "0");

            SetTitle(duiZhangDanText, param);

            SetPositionWelcome(duiZhangDanText, "1");

            // A blank line separates the title block from the table line.
            duiZhangDanText.Append(PrintBlank());

            string strWaiter = "";
            string zt = "";
            // Table names are joined with trailing commas; tables A1 and A2 give "A1,A2," and then
            // "A1,A2" after the trim. The waiter comes from the first table whose WaiterName
            // yields a non-empty string. A DBNull value converts to "", so the search moves on to
            // the next table.
            for (int bb = 0; bb < dtOrderZhuoTai.Rows.Count; bb++)
            {
                zt += dtOrderZhuoTai.Rows[bb]["ZhuoTaiName"]?.ToString() + ",";
                if (string.IsNullOrEmpty(strWaiter))
                {
                    strWaiter = object.Equals(dtOrderZhuoTai.Rows[bb]["WaiterName"], null) ? "" : dtOrderZhuoTai.Rows[bb]["WaiterName"].ToString();
                }

            }
            // Removes the trailing comma; with no table rows the line stays an empty string.
            zt = zt.TrimEnd(',');
            // int.TryParse always writes its out argument, and writes 0 when parsing fails, so
            // ztFont ends up as either the parsed param.ztFont or 0.
            int ztFont = 3;//桌台字体大小
            int.TryParse(param.ztFont, out ztFont);
            // The joined table names are printed as a single line using the table font chosen
            // above.
            duiZhangDanText.Append(DanJu.GetPrintLine(zt, 1, ztFont));

            duiZhangDanText.Append(PrintBlank());
            // The current user is read once and only used for the printer line.
            SysGroupUser currentUser = UserManager.CurrentUser;
            // A dine-in order prints its code, waiter, guest count, optional meal period, member
            // name, printer and opening time. A takeout order prints delivery contact details
            // instead.
            if (!isWaiMai)
            {
                // Order code and waiter come from different tables: the code from the order head
                // and the waiter from the first table that has one.
                duiZhangDanText.Append(DanJu.GetPrintLine("账单号：" + orderRow["OrderCode"]?.ToString(), 0, 0));
                duiZhangDanText.Append(DanJu.GetPrintLine("服务员：" + strWaiter + " " + "人数：" + orderRow["TotalPeopleNum"]?.ToString(), 0, 0));
                // The meal period is derived from the order's AddTime, formatted as
                // yyyy-MM-ddTHH:mm:ss before it is handed to GetCanBieByAddTime.
                if (param.showCanBie)
                {
                    duiZhangDanText.Append(DanJu.GetPrintLine("餐别：" + GetCanBieByAddTime(Convert.ToDateTime(orderRow["AddTime"]).ToString("yyyy-MM-ddTHH:mm:ss")), 0, 0));
                }

                // The member name prints only when the option is on and the column is neither null
                // nor an empty string; a DBNull value converts to "" and is skipped.
                if (param.showRelatedMemberInfo && !object.Equals(orderRow["MemberName"], null) && !string.IsNullOrEmpty(orderRow["MemberName"].ToString()))
                {
                    duiZhangDanText.Append(DanJu.GetPrintLine("会员名称：" + orderRow["MemberName"].ToString(), 0, 0));
                }

                // When no current user is set, the printer line is still printed with an empty
                // name.
                if (param.showPrinter)
                {
                    duiZhangDanText.Append(DanJu.GetPrintLine("打印人:" + (object.Equals(currentUser, null) ? "" : currentUser.TrueName.Trim()), 0, 0));
                }

                // The direct (DateTime) cast requires AddTime to hold a DateTime value; a DBNull
                // there would throw InvalidCastException.
                duiZhangDanText.Append(DanJu.GetPrintLine("开台时间：" + ((DateTime)orderRow["AddTime"]).ToString("yyyy-MM-dd HH:mm:ss"), 0, 0));
            }
            else
            {
                // For takeout, the delivery address row is looked up by order id. If none exists,
                // neither the order code nor any contact line is printed.
                string wmSql = @"SELECT * FROM OrderWaiMaiAddress with(nolock) WHERE OrderId = '" + sqlOrderId + "'";
                DataTable dtwm = ExecuteQuery(wmSql, null);
                if (dtwm.Rows.Count > 0)
                {
                    DataRow drWaiMaiAddress = dtwm.Rows[0];
                    duiZhangDanText.Append(DanJu.GetPrintLine("账单号：" + orderRow["OrderCode"]?.ToString(), 0, 0));
                    // selWMTitleFont was defaulted to "0" at the start, so Convert.ToInt32 always
                    // gets a string here rather than null.
                    duiZhangDanText.Append(DanJu.GetPrintLine("顾客：" + drWaiMaiAddress["LinkName"]?.ToString(), 0, Convert.ToInt32(param.selWMTitleFont)));
                    duiZhangDanText.Append(DanJu.GetPrintLine("联系电话：" + (drWaiMaiAddress["LinkTel"])?.ToString(), 0, Convert.ToInt32(param.selWMTitleFont)));
                    duiZhangDanText.Append(DanJu.GetPrintLine("地址：" + drWaiMaiAddress["Address"]?.ToString(), 0, Convert.ToInt32(param.selWMTitleFont)));
                    // The 'T' in ArriveTime is replaced by a space before parsing, so a value in
                    // the form yyyy-MM-ddTHH:mm:ss parses the same way as yyyy-MM-dd HH:mm:ss. A
                    // DBNull value would give an empty string, and DateTime.Parse would throw.
                    duiZhangDanText.Append(DanJu.GetPrintLine("预约时间：" + DateTime.Parse(drWaiMaiAddress["ArriveTime"].ToString().Replace("T", " ")).ToString("yyyy-MM-dd HH:mm:ss"), 0, 0));
                }
            }

            // The print time comes from the inherited PrintTime, formatted to the second.
            duiZhangDanText.Append(DanJu.GetPrintLine("打印时间：" + PrintTime.ToString("yyyy-MM-dd HH:mm:ss"), 0, 0));

            // The separator style follows selPrintOption, which was defaulted to "0" when unset.
            // The same argument is passed to every separator below.
            duiZhangDanText.Append(PrintSeparatedLineNew(param.selPrintOption));
            // strHuiYuanJia is the column heading for the member or discounted price; it starts as
            // "折扣价" and is changed only in the branches below.
            bool showHuiYuanJia = param.showHuiYuanJia;//会员价优先
            string strHuiYuanJia = "折扣价";

            // Stays false unless member pricing has priority, the order has no discount rows, the
            // HYZhekouForOrder setting is non-empty and CalDishVipPrice completes without an
            // exception.
            bool showCalHYPrice = false;//针对使用旧版折扣业务 计算 会员价

            //判断是否会员价优先
            if (showHuiYuanJia)
            {
                // With discount rows present, the heading follows the first row's IsHuiYuanPrice:
                // true gives "会员价", anything else gives "折扣价".
                if (dtOrderZheKou.Rows.Count > 0)
                {
                    //折扣模式
                    strHuiYuanJia = CommonTool.ConvertToBool(dtOrderZheKou.Rows[0]["IsHuiYuanPrice"]) ? "会员价" : "折扣价";//判断当前折扣是否是会员价
                }
                else
                {
                    // Any exception from reading the setting or from CalDishVipPrice is swallowed.
                    // The dish table, the heading and showCalHYPrice then keep their earlier
                    // values, because the assignments come after the call.
                    try
                    {
                        //单品折扣活动 参赛会员价判断
                        string useHYZhekouForOrder = Settings.GetSystemConfig("HYZhekouForOrder", "");
                        if (useHYZhekouForOrder != "")
                        {
                            // The recalculated table replaces dtOrderZhuoTaiDish for every later
                            // step, including grouping, quantity totals and refund and gift info.
                            dtOrderZhuoTaiDish = CalDishVipPrice(useHYZhekouForOrder, dtOrderZhuoTaiDish);
                            strHuiYuanJia = "会员价";
                            showCalHYPrice = true;
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }

            // The column heading depends on selPrintOption ("1" uses wider spacing), on PeiCai
            // mode and on the member-price flags. Its spacing lines up with the column widths set
            // in the two dish helpers.
            if (param.selPrintOption == "1")
            {
                if (showPeiCai)
                {
                    // In PeiCai mode the member column appears only when both flags are on. Its
                    // heading keeps "会员价" if already chosen and otherwise becomes "折后价".
                    if (showHuiYuanJia && param.showHuiYuanJiaZongJia)
                    {
                        strHuiYuanJia = "会员价".Equals(strHuiYuanJia) ? strHuiYuanJia : "折后价";
                        duiZhangDanText.Append(DanJu.GetPrintLine("品名                 数量  单价   小计    " + strHuiYuanJia, 0, 0));
                    }
                    else
                    {
                        duiZhangDanText.Append(DanJu.GetPrintLine("品名                      数量    单价      金额", 0, 0));
                    }
                }
                else
                {
                    //判断是否会员价优先
                    if (showHuiYuanJia)
                    {
                        // With the total-price option, the columns are quantity, unit price,
                        // subtotal and the member or discounted total. Without it, the columns are
                        // original price, member or discounted unit price and subtotal.
                        if (param.showHuiYuanJiaZongJia)
                        {
                            // Only the value "会员价" survives; "折扣价" is relabelled "折后价" because
                            // this column holds a total rather than a unit price.
                            strHuiYuanJia = "会员价".Equals(strHuiYuanJia) ? strHuiYuanJia : "折后价";
                            duiZhangDanText.Append(DanJu.GetPrintLine("品名                 数量  单价   小计    " + strHuiYuanJia, 0, 0));
                        }
                        else
                        {
                            // This heading matches the helper's layout for this case, where the
                            // fourth field is the discounted unit price and the fifth is
                            // DishTotalMoney.
                            duiZhangDanText.Append(DanJu.GetPrintLine("品名                 数量  原价    " + strHuiYuanJia + "   小计", 0, 0));
                        }
                    }
                    else
                    {
                        //需要判断 是打印出菜金额还是 折后金额
                        duiZhangDanText.Append(DanJu.GetPrintLine("品名                      数量    单价      金额", 0, 0));
                    }
                }

            }
            else
            {
                // For option "0" the same choices apply, with narrower spacing that fits the
                // smaller column widths in the helpers.
                if (showPeiCai)
                {
                    if (showHuiYuanJia && param.showHuiYuanJiaZongJia)
                    {
                        strHuiYuanJia = "会员价".Equals(strHuiYuanJia) ? strHuiYuanJia : "折后价";
                        duiZhangDanText.Append(DanJu.GetPrintLine("品名              数量  单价   小计 " + strHuiYuanJia, 0, 0));
                    }
                    else
                    {
                        duiZhangDanText.Append(DanJu.GetPrintLine("品名                    数量   单价   金额", 0, 0));
                    }
                }
                else
                {
                    //判断是否会员价优先
                    if (showHuiYuanJia)
                    {
                        if (param.showHuiYuanJiaZongJia)
                        {
                            strHuiYuanJia = "会员价".Equals(strHuiYuanJia) ? strHuiYuanJia : "折后价";
                            duiZhangDanText.Append(DanJu.GetPrintLine("品名              数量  单价   小计 " + strHuiYuanJia, 0, 0));
                        }
                        else
                        {
                            duiZhangDanText.Append(DanJu.GetPrintLine("品名              数量  原价 " + strHuiYuanJia + "   小计", 0, 0));
                        }
                    }
                    else
                    {
                        //需要判断 是打印出菜金额还是 折后金额
                        duiZhangDanText.Append(DanJu.GetPrintLine("品名                    数量   单价   金额", 0, 0));
                    }
                }
            }

            // selDishFont is defaulted to "0" here, after the header and before any dish line,
            // because both helpers and the type lines call int.Parse on it.
            duiZhangDanText.Append(PrintSeparatedLineNew(param.selPrintOption));
            param.selDishFont = object.Equals(param.selDishFont, null) ? "0" : param.selDishFont;
            // These three totals collect the member-price sum, the plain line-total sum and the
            // sum for unsent lines from each helper's returned dictionary.
            decimal dishHYJTotal = 0;//打印会员价菜品金额总计
            decimal dishTotaol = 0;//打印菜品金额总计
            decimal dishWeiSongDanTotal = 0;//打印划菜单金额总计
            //判断菜品是否按分类打印
            if (param.showDishTypeName || param.showDishStatisticsTypeName)
            {
                //判断是按照分类排序打印还是按照菜品定义顺序打印
                if (param.selDishDisplay.Equals("1"))
                {
                    //将类型保存到集合
                    List<string> allType = new List<string>();
                    // Group keys are collected in first-seen order, so groups print in the order
                    // their first line appears in the query result; rows typed T1, T2, T1 give the
                    // groups T1 then T2.
                    for (int k = 0; k < dtOrderZhuoTaiDish.Rows.Count; k++)
                    {
                        string tId = dtOrderZhuoTaiDish.Rows[k]["DishTypeID"].ToString();
                        string statisticsId = dtOrderZhuoTaiDish.Rows[k]["StatisticsTypeUID"].ToString();
                        //判断菜品分类
                        if (param.showDishTypeName && allType.IndexOf(tId) == -1)
                        {
                            allType.Add(tId);
                        }
                        else if (param.showDishStatisticsTypeName && allType.IndexOf(statisticsId) == -1)
                        {
                            allType.Add(statisticsId);
                        }

                    }
                    for (int j = 0; j < allType.Count; j++)
                    {
                        DataRow[] drTypeDishs = null;
                        //根据菜品分类查找
                        if (param.showDishTypeName)
                        {
                            // Each group's rows are found with a DataTable filter on the quoted
                            // key and sorted by DisplayOrder in ascending order, whatever order
                            // the query used.
                            drTypeDishs = dtOrderZhuoTaiDish.Select("DishTypeID='" + allType[j] + "'", "DisplayOrder asc");
                        }
                        else
                        {
                            //根据统计类型查找
                            drTypeDishs = dtOrderZhuoTaiDish.Select("StatisticsTypeUID='" + allType[j] + "'", "DisplayOrder asc");
                        }

                        // Clone copies only the schema. ImportRow then copies the matched rows, so
                        // the helper below sees only this group's lines.
                        DataTable dtTemp = dtOrderZhuoTaiDish.Clone();
                        for (int m = 0; m < drTypeDishs.Length; m++)
                        {
                            dtTemp.ImportRow(drTypeDishs[m]);
                        }
                        //判断是否打印菜品类型名称
                        if (JudgeIfPrintTypeNameForDZD(dtTemp, param.showServiceFee))
                        {
                            // The heading text is the first row's type name or statistics name,
                            // depending on the flag; an empty group gives an empty name.
                            string typeName = drTypeDishs.Length > 0 ? (param.showDishTypeName ? drTypeDishs[0]["TypeName"].ToString() : drTypeDishs[0]["StatisticsName"].ToString()) : "";
                            try
                            {
                                // The group subtotal sums DishTotalMoney, leaving out rows named
                                // "服务费" when the service fee is shown separately. Lines of 12.00
                                // and 8.50 give a heading amount of 20.50.
                                decimal typePrice = 0;
                                if (param.showServiceFee)
                                {
                                    typePrice = drTypeDishs.Where(p => p["DishName"].ToString() != "服务费").Sum(p => Convert.ToDecimal(p["DishTotalMoney"].ToString()));
                                }
                                else
                                {
                                    typePrice = drTypeDishs.Sum(p => Convert.ToDecimal(p["DishTotalMoney"].ToString()));
                                }

                                // DishTypePrintToZhangDanText receives the name, a width of 32,
                                // the dish font and the formatted subtotal.
                                duiZhangDanText.Append(DanJu.GetPrintLine(DishTypePrintToZhangDanText(typeName, 32, int.Parse(param.selDishFont), Formatter.DecimalFormatter(typePrice)), 0, int.Parse(param.selDishFont)));

                            }
                            catch (Exception e)
                            {
                                // If the subtotal or font parsing fails, the error is logged and
                                // the heading falls back to "--name--" with no amount.
                                Log.WriteLog("对账单 菜品类型打印，错误原因:" + e.ToString());
                                duiZhangDanText.Append(DanJu.GetPrintLine("--" + typeName + "--", 0, int.Parse(param.selDishFont)));
                            }


                        }
                        //根据打印方式
                        Dictionary<string, decimal> dishTotalMap = new Dictionary<string, decimal>();
                        if (showPeiCai)
                        {
                            dishTotalMap = PrintDuiZhangDan80DishForPeiCai(dtTemp, duiZhangDanText, showHuiYuanJia, showCalHYPrice, orderid);//打印配菜模式
                        }
                        else
                        {
                            dishTotalMap = PrintDuiZhangDan80Dish(dtTemp, duiZhangDanText, showHuiYuanJia, showCalHYPrice);
                        }

                        // Group results are added with +=, so the totals cover all groups. The key
                        // names must match the ones the helpers put in their return dictionaries.
                        dishHYJTotal += dishTotalMap["sumHYMoney"];
                        dishTotaol += dishTotalMap["sumYuanTotal"];
                        dishWeiSongDanTotal += dishTotalMap["sumWeiSongDan"];
                    }
                }
                else
                {
                    //根据打印方式
                    Dictionary<string, decimal> dishTotalMap = new Dictionary<string, decimal>();
                    if (showPeiCai)
                    {
                        dishTotalMap = PrintDuiZhangDan80DishForPeiCai(dtOrderZhuoTaiDish, duiZhangDanText, showHuiYuanJia, showCalHYPrice, orderid);//打印配菜模式
                    }
                    else
                    {
                        dishTotalMap = PrintDuiZhangDan80Dish(dtOrderZhuoTaiDish, duiZhangDanText, showHuiYuanJia, showCalHYPrice);
                    }
                    dishHYJTotal += dishTotalMap["sumHYMoney"];
                    dishTotaol = dishTotalMap["sumYuanTotal"];
                    dishWeiSongDanTotal = dishTotalMap["sumWeiSongDan"];

                }
            }
            else
            {
                // Without type or statistics grouping, the whole table is printed by a single
                // helper call.
                Dictionary<string, decimal> dishTotalMap = new Dictionary<string, decimal>();
                //根据打印方式
                if (showPeiCai)
                {
                    dishTotalMap = PrintDuiZhangDan80DishForPeiCai(dtOrderZhuoTaiDish, duiZhangDanText, showHuiYuanJia, showCalHYPrice, orderid);//打印配菜模式
                }
                else
                {
                    dishTotalMap = PrintDuiZhangDan80Dish(dtOrderZhuoTaiDish, duiZhangDanText, showHuiYuanJia, showCalHYPrice);
                }

                dishHYJTotal += dishTotalMap["sumHYMoney"];
                dishTotaol = dishTotalMap["sumYuanTotal"];
                dishWeiSongDanTotal = dishTotalMap["sumWeiSongDan"];
            }
            //打印数量合计
            if (param.showDishTotalNum)
            {
                // The quantity total sums DishNum over every row of the dish table, skipping rows
                // named "服务费" (compared after trimming) only when the service fee is shown
                // separately. Quantities of 2 and 1.5 give 3.5.
                duiZhangDanText.Append(PrintSeparatedLineNew(param.selPrintOption));
                decimal dishNumTotal = 0;
                for (int k = 0; k < dtOrderZhuoTaiDish.Rows.Count; k++)
                {
                    // The condition is true for every row when showServiceFee is off; when it is
                    // on, it is true only for rows whose trimmed name is not "服务费".
                    if (!param.showServiceFee || (param.showServiceFee && !("服务费".Equals(dtOrderZhuoTaiDish.Rows[k]["DishName"].ToString().Trim()))))
                    {
                        dishNumTotal += decimal.Parse(dtOrderZhuoTaiDish.Rows[k]["DishNum"].ToString());
                    }

                }
                duiZhangDanText.Append(DanJu.GetPrintLine("数量合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(dishNumTotal), 10, 0), 2, 1));
            }
            //退菜菜品需要打印
            if (param.showTuiCai)
            {
                // WriteTuiCaiInfo writes the refunded lines from the dish table and returns a
                // flag, which is passed on as the last argument of WriteTuiCaiInfoForDetail.
                bool isShowTuiCaiTitle=WriteTuiCaiInfo(dtOrderZhuoTaiDish, duiZhangDanText);
                WriteTuiCaiInfoForDetail(duiZhangDanText, orderid,false, isShowTuiCaiTitle);
            }

           //统计赠送菜品金额
            decimal zengsongTotalMoney = WriteZengSongInfo(dtOrderZhuoTaiDish, duiZhangDanText);

            // The gift section above both writes its lines and returns the gift amount, which the
            // consumption total below can include.
            duiZhangDanText.Append(PrintSeparatedLineNew(param.selPrintOption));

            // The member-price total line appears only when member prices were computed from the
            // HYZhekouForOrder setting.
            if (showCalHYPrice)
            {
                duiZhangDanText.Append(DanJu.GetPrintLine("会员价合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter((dishHYJTotal)), 10, 0), 2, 1));
            }

            //genghuan计算
            decimal total = 0;
            // The consumption total combines two switches. The base is OrderShiJiMoney when
            // showConsumptionTotal is on, otherwise the printed line total, and the gift amount is
            // added when showConsumptionTotalAddZSMoney is on. With OrderShiJiMoney 100 and gifts
            // 15, both switches on gives 115.
            if (param.showConsumptionTotalAddZSMoney)
            {
                if (param.showConsumptionTotal)
                {
                    total = decimal.Parse(orderRow["OrderShiJiMoney"].ToString()) + zengsongTotalMoney;//原价金额
                }
                else
                {
                    total = dishTotaol + zengsongTotalMoney;//原价金额
                }

            }
            else
            {
                if (param.showConsumptionTotal)
                {
                    total = decimal.Parse(orderRow["OrderShiJiMoney"].ToString());//原价金额
                }
                else
                {
                    total = dishTotaol;//原价金额
                }
            }

            // With the service fee shown, the total is split into an items line and a fee line; a
            // total of 110 with a fee of 10 prints 100 and 10.
            if (param.showServiceFee)
            {
                decimal serviceFeeTotal = CalculateServiceFee(dtOrderZhuoTaiDish);
                duiZhangDanText.Append(DanJu.GetPrintLine("品项合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(total - serviceFeeTotal), 10, 0), 2, 1));
                duiZhangDanText.Append(DanJu.GetPrintLine("服务费:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(serviceFeeTotal), 10, 0), 2, 1));
            }

            // This line prints the total chosen above, which includes any service fee.
            duiZhangDanText.Append(DanJu.GetPrintLine("消费合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(total), 10, 0), 2, 1));

            //订单菜品单项折扣
            List<string> danXiangZheKouResult = DanXiangZheKou(orderid, 80);

            // When showYouHuiInfoDetail is null it defaults to true, unlike most flags, which
            // default to false.
            param.showYouHuiInfoDetail = object.Equals(param.showYouHuiInfoDetail, null) || param.showYouHuiInfoDetail;
            if (param.showYouHuiInfo)//优惠明细
            {
                // The discount section prints only when discount, exemption and rounding money add
                // up to a non-zero amount; 8.90 + 6.03 + 0.07 = 15.00 qualifies.
                if (decimal.Parse(orderRow["OrderZheKouMoney"].ToString()) + decimal.Parse(orderRow["OrderYouMianMoney"].ToString()) + decimal.Parse(orderRow["OrderMoLingMoney"].ToString()) != 0)
                {
                    //添加单品折扣打印
                    duiZhangDanText.Append(PrintSeparatedLineNew(param.selPrintOption));
                    duiZhangDanText.Append(DanJu.GetPrintLine("优惠金额", 0, 0));
                    if (param.showYouHuiInfoDetail)
                    {
                        // With order-level discount rows, the order discount prints under its
                        // first name and any item discount is shown in parentheses as part of it.
                        // Without such rows, the item discount prints as a line of its own.
                        if (dtOrderZheKou.Rows.Count > 0)
                        {
                            //折扣模式
                            if (decimal.Parse(orderRow["OrderZheKouMoney"].ToString()) != 0)
                            {
                                //xx:-¥8.90
                                duiZhangDanText.Append(DanJu.GetPrintLine(zhekouText + ":" + FixLeftStringLength((Formatter.DecimalMoneyFormatter(-(decimal.Parse(orderRow["OrderZheKouMoney"].ToString())))), 10, 0), 2, 0));
                            }
                            if (param.showItemDiscount && danXiangZheKouResult.Count > 0)
                            {
                                //单品折扣:10 -8.90
                                duiZhangDanText.Append(DanJu.GetPrintLine("(其中单品折扣" + ":" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-(decimal.Parse(danXiangZheKouResult[1]))) + ")", 10, 0), 2, 0));
                            }
                        }
                        else
                        {
                            if (danXiangZheKouResult.Count > 0)
                            {
                                //单品折扣:10 -8.90
                                duiZhangDanText.Append(DanJu.GetPrintLine("单品折扣" + ":" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-(decimal.Parse(danXiangZheKouResult[1]))), 10, 0), 2, 0));
                            }
                        }

                        //市特价组件直接优惠
                        ShiTeJiaZheKou(duiZhangDanText, orderid, 80, dtOrderZheKou.Rows.Count > 0);

                        // The exemption line prints only for a positive amount and shows it
                        // negated.
                        if (decimal.Parse(orderRow["OrderYouMianMoney"].ToString()) > 0)
                        {
                            //优免:-6.03
                            duiZhangDanText.Append(DanJu.GetPrintLine("优免" + ":" + FixLeftStringLength((Formatter.DecimalMoneyFormatter(-(decimal.Parse(orderRow["OrderYouMianMoney"].ToString())))), 10, 0), 2, 0));
                        }
                        //20211213 增加显示抹零金额
                        if (param.showMoLingMoney)
                        {
                            if (decimal.Parse(orderRow["OrderMoLingMoney"].ToString()) > 0)
                            {
                                duiZhangDanText.Append(DanJu.GetPrintLine("抹零" + ":" + FixLeftStringLength((Formatter.DecimalMoneyFormatter(-(decimal.Parse(orderRow["OrderMoLingMoney"].ToString())))), 10, 0), 2, 0));
                            }
                            else if (decimal.Parse(orderRow["OrderMoLingMoney"].ToString()) < 0)
                            {
                                duiZhangDanText.Append(DanJu.GetPrintLine("四舍五入" + ":" + FixLeftStringLength((Formatter.DecimalMoneyFormatter(-(decimal.Parse(orderRow["OrderMoLingMoney"].ToString())))), 10, 0), 2, 0));
                            }
                            duiZhangDanText.Append(DanJu.GetPrintLine("合计:" + FixLeftStringLength((Formatter.DecimalMoneyFormatter(-(decimal.Parse(orderRow["OrderZheKouMoney"].ToString()) + decimal.Parse(orderRow["OrderYouMianMoney"].ToString()) + decimal.Parse(orderRow["OrderMoLingMoney"].ToString())))), 10, 0), 2, 1));
                        }
                        else
                        {
                            //合计:-15.03
                            duiZhangDanText.Append(DanJu.GetPrintLine("合计:" + FixLeftStringLength((Formatter.DecimalMoneyFormatter(-(decimal.Parse(orderRow["OrderZheKouMoney"].ToString()) + decimal.Parse(orderRow["OrderYouMianMoney"].ToString())))), 10, 0), 2, 1));
                        }

                    }
                    else
                    {
                        //合计:-15.03
                        duiZhangDanText.Append(DanJu.GetPrintLine("合计:" + FixLeftStringLength((Formatter.DecimalMoneyFormatter(-(decimal.Parse(orderRow["OrderZheKouMoney"].ToString()) + decimal.Parse(orderRow["OrderYouMianMoney"].ToString()) + decimal.Parse(orderRow["OrderMoLingMoney"].ToString())))), 10, 0), 2, 1));
                    }
                }
            }

            //添加单品折扣打印
            if (param.showItemDiscount && danXiangZheKouResult.Count > 0)
            {
                duiZhangDanText.Append(danXiangZheKouResult[0]);
            }

            //显示统计类型
            if (param.showStatisticsType)
            {
                // Each statistics row prints its name and DishTotalMoney, and the closing total is
                // the running sum of those amounts.
                if (!object.Equals(dtOrderStatisticsType, null) && dtOrderStatisticsType.Rows.Count > 0)
                {
                    duiZhangDanText.Append(PrintSeparatedLineNew(param.selPrintOption));
                    duiZhangDanText.Append(DanJu.GetPrintLine("统计类型", 0, 0));
                    decimal statisticsTotal = 0m;
                    foreach (DataRow drOrderStatisticsType in dtOrderStatisticsType.Rows)
                    {
                        statisticsTotal += decimal.Parse(drOrderStatisticsType["DishTotalMoney"].ToString());
                        duiZhangDanText.Append(DanJu.GetPrintLine(drOrderStatisticsType["StatisticsName"].ToString() + ":" + FixLeftStringLength((Formatter.DecimalMoneyFormatter(decimal.Parse(drOrderStatisticsType["DishTotalMoney"].ToString()))), 10, 0), 2, 0));
                    }
                    duiZhangDanText.Append(DanJu.GetPrintLine("合计:" + FixLeftStringLength((Formatter.DecimalMoneyFormatter(statisticsTotal)), 10, 0), 2, 1));
                }
            }

            // jieSuanMoney sums ShiShouMoney over the valid settlements in both branches, because
            // the paid-info section needs it even when payment lines are hidden.
            decimal jieSuanMoney = 0;
            if (param.showPayManner)
            {
                if (dtOrderJieSuan.Rows.Count > 0)
                {
                    duiZhangDanText.Append(PrintSeparatedLineNew(param.selPrintOption));
                    duiZhangDanText.Append(DanJu.GetPrintLine("支付方式", 0, 0));
                    for (int js = 0; js < dtOrderJieSuan.Rows.Count; js++)
                    {
                        DataRow drJieSuanRow = dtOrderJieSuan.Rows[js];
                        jieSuanMoney += decimal.Parse(drJieSuanRow["ShiShouMoney"].ToString());
                        // Cash rows print the amount received and the change as a negative amount.
                        // Every other payment type prints ShiShouMoney with extra details for
                        // member cards, vouchers and coupons.
                        if (!IsSpecialPayMannerInclude(drJieSuanRow["CWKMID"].ToString().Trim(), "现金"))
                        {
                            string payMannerUID = drJieSuanRow["CWKMID"].ToString().Trim();
                            // For a member card, Memo3 is Base64-decoded and parsed as JSON to get
                            // cardNo. Any failure (bad encoding, bad JSON, missing key) is
                            // swallowed, so the row prints nothing, but its amount is already in
                            // the total.
                            if (IsSpecialPayMannerInclude(payMannerUID, "会员卡") && drJieSuanRow["Memo3"] != null && drJieSuanRow["Memo3"].ToString().Trim() != "")
                            {
                                //会员卡
                                try
                                {
                                    Dictionary<string, object> memberCardPay = JsonTool.ToDictionary(EncryptorManager.DecodeBase64(drJieSuanRow["Memo3"].ToString().Trim()));
                                    if (!object.Equals(memberCardPay, null))
                                    {
                                        duiZhangDanText.Append(DanJu.GetPrintLine(drJieSuanRow["CWKMName"]?.ToString() + "(" + memberCardPay["cardNo"].ToString() + ")" + ":" + FixLeftStringLength((Formatter.DecimalMoneyFormatter(decimal.Parse(drJieSuanRow["ShiShouMoney"].ToString()))), 10, 0), 2, 0));
                                    }

                                }
                                catch (Exception)
                                {

                                }
                            }
                            else if (IsSpecialPayManner(payMannerUID, "抵用券") && drJieSuanRow["Memo1"] != null && drJieSuanRow["Memo1"].ToString().Trim() != "")
                            {
                                //抵用券
                                duiZhangDanText.Append(DanJu.GetPrintLine(drJieSuanRow["CWKMName"]?.ToString() + "(" + drJieSuanRow["Memo1"]?.ToString() + "张)" + ":" + FixLeftStringLength((Formatter.DecimalMoneyFormatter(decimal.Parse(drJieSuanRow["ShiShouMoney"].ToString()))), 10, 0), 2, 0));
                            }
                            else if (IsSpecialPayManner(payMannerUID, "优惠券") && drJieSuanRow["Memo3"] != null && drJieSuanRow["Memo3"].ToString().Trim() != "")
                            {
                                //优惠券
                                try
                                {
                                    Dictionary<string, object> couponPay = JsonTool.ToDictionary(EncryptorManager.DecodeBase64(drJieSuanRow["Memo3"].ToString().Trim()));
                                    if (!object.Equals(couponPay, null))
                                    {
                                        //优惠券打印类型
                                        if (param.showYHQType)
                                        {
                                            duiZhangDanText.Append(DanJu.GetPrintLine(CommonConvertMethod.QuanNameConvertToChineseName(couponPay["type"].ToString()) + "(" + couponPay["usecount"].ToString() + "张)" + ":" + FixLeftStringLength((Formatter.DecimalMoneyFormatter(decimal.Parse(drJieSuanRow["ShiShouMoney"].ToString()))), 10, 0), 2, 0));
                                        }
                                        else
                                        {
                                            duiZhangDanText.Append(DanJu.GetPrintLine(drJieSuanRow["CWKMName"]?.ToString() + "(" + couponPay["usecount"].ToString() + "张)" + ":" + FixLeftStringLength((Formatter.DecimalMoneyFormatter(decimal.Parse(drJieSuanRow["ShiShouMoney"].ToString()))), 10, 0), 2, 0));
                                        }

                                    }

                                }
                                catch (Exception)
                                {

                                }
                            }
                            else
                            {
                                // Any other non-cash type, or a card or coupon row with an empty
                                // memo, prints just its name and amount.
                                duiZhangDanText.Append(DanJu.GetPrintLine(drJieSuanRow["CWKMName"]?.ToString() + ":" + FixLeftStringLength((Formatter.DecimalMoneyFormatter(decimal.Parse(drJieSuanRow["ShiShouMoney"].ToString()))), 10, 0), 2, 0));
                            }

                        }
                        else
                        {
                            // For cash, ShouDaoMoney is shown with the change (ZhaoLingMoney)
                            // negated beneath it, so 100 received with 19 change prints 100.00 and
                            // -19.00.
                            duiZhangDanText.Append(DanJu.GetPrintLine(drJieSuanRow["CWKMName"]?.ToString() + ":" + FixLeftStringLength((Formatter.DecimalMoneyFormatter(decimal.Parse(drJieSuanRow["ShouDaoMoney"].ToString()))), 10, 0), 2, 0));
                            duiZhangDanText.Append(DanJu.GetPrintLine("找零" + ":" + FixLeftStringLength((Formatter.DecimalMoneyFormatter(-(decimal.Parse(drJieSuanRow["ZhaoLingMoney"].ToString())))), 10, 0), 2, 0));
                        }

                    }
                    // The payment total is ShiShouMoney summed over all valid settlements,
                    // including rows whose detail line was skipped.
                    duiZhangDanText.Append(DanJu.GetPrintLine("合计:" + FixLeftStringLength((Formatter.DecimalMoneyFormatter(jieSuanMoney)), 10, 0), 2, 1));
                }
            }
            else
            {
                // With the payment section hidden, the paid amount is still summed so the
                // outstanding balance below can be computed.
                for (int js = 0; js < dtOrderJieSuan.Rows.Count; js++)
                {
                    DataRow drJieSuanRow = dtOrderJieSuan.Rows[js];
                    jieSuanMoney += decimal.Parse(drJieSuanRow["ShiShouMoney"].ToString());
                }
            }


            // The payable amount prints when CommonTool.HandleNum(OrderShiJiMoney, 2, 0) is
            // non-zero. The remaining balance prints when anything has been paid; 120 payable with
            // 39 paid gives 81.00.
            if (param.showPaidInfo)
            {
                duiZhangDanText.Append(PrintSeparatedLineNew(param.selPrintOption));
                if (CommonTool.HandleNum(decimal.Parse(orderRow["OrderShiJiMoney"].ToString()), 2, 0) != 0)
                {
                    duiZhangDanText.Append(DanJu.GetPrintLine("应付金额:" + FixLeftStringLength((Formatter.DecimalMoneyFormatter(decimal.Parse(orderRow["OrderShiJiMoney"].ToString()))), 10, 0), 2, 1));
                }
                if (CommonTool.HandleNum(jieSuanMoney, 2, 0) != 0)
                {
                    //还需支付:81.00
                    duiZhangDanText.Append(DanJu.GetPrintLine("还需支付:" + FixLeftStringLength((Formatter.DecimalMoneyFormatter(decimal.Parse(orderRow["OrderShiJiMoney"].ToString()) - jieSuanMoney)), 10, 0), 2, 1));
                }

                //待送金额 纯时价商品 未送单的菜品总金额
                if (CommonTool.HandleNum(dishWeiSongDanTotal, 2, 0) != 0)
                {
                    duiZhangDanText.Append(DanJu.GetPrintLine("未送单:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(dishWeiSongDanTotal), 10, 0), 2, 1));
                }

            }



            //增加显示备注
            if (param.showRemark)
            {
                // The remark prints only when OrderDesc is non-empty. It goes through
                // RemoveNewlineSymbol and uses the remark font parsed at the top (0 when unset).
                if (!object.Equals(orderRow["OrderDesc"], null) && !string.IsNullOrEmpty(orderRow["OrderDesc"].ToString()))
                {
                    duiZhangDanText.Append(PrintBlank());
                    duiZhangDanText.Append(DanJu.GetPrintLine("备注:" + RemoveNewlineSymbol(orderRow["OrderDesc"].ToString()), 0, remarkFont));
                }
            }

            // The tips banner prints when either the member-savings message or the discount
            // statistics will follow, so it never appears with nothing under it.
            if ((showCalHYPrice && param.showHuiYuanJiaChaJia && (dishTotaol - dishHYJTotal) > 0) || param.showYouHuiStatistics)
            {
                duiZhangDanText.Append(PrintBlank());
                duiZhangDanText.Append(DanJu.GetPrintLine("-----温馨提示-----", 1, 0));
            }

            //添加优惠统计 显示金额的折扣优惠统计计算 20190228
            if (param.showYouHuiStatistics)
            {
                // Discount statistics for the tips area are written by
                // CalculateDiscountAmountForDZD from the order id.
                CalculateDiscountAmountForDZD(duiZhangDanText, orderid);
            }
            //增加显示最低消费
            if (param.showTableMinConsume)
            {
                // The table's minimum-spend info is written by CalculateTableMinConsume from the
                // order id.
                CalculateTableMinConsume(duiZhangDanText, orderid);
            }

            // Savings are the plain line total minus the member-price total; 100 minus 92 prints
            // an invitation to save 8.
            if (showCalHYPrice && param.showHuiYuanJiaChaJia && (dishTotaol - dishHYJTotal) > 0)
            {
                duiZhangDanText.Append(DanJu.GetPrintLine("邀请您成为会员,本次可以节省" + Formatter.DecimalMoneyFormatter(dishTotaol - dishHYJTotal) + "元", 0, 1));
            }


            // Welcome text for position "2" goes after the tips and before the closing images.
            SetPositionWelcome(duiZhangDanText, "2");

            if (param.showLogo)
            {
                // A logo position of "1" or null prints the logo here. "0" was already handled at
                // the top, and any other value prints no logo.
                if (param.showLogoPosition == "1" || object.Equals(param.showLogoPosition, null))
                {
                    duiZhangDanText.Append(PrintPic("logo.png", 1));
                }
            }

            if (param.showQrcode)
            {
                // The QR image is printed from a fixed file name when showQrcode is on.
                duiZhangDanText.Append(PrintPic("公众号.png", 1));
            }

            // The pay code caption always prints when enabled. The QR content depends on
            // showZTPayCodeType, which defaults to "0". The link is built from WeiXinUrl, a page
            // name and pipe-separated key/value pairs joined by '^'.
            if (param.showZTPayCode)
            {
                duiZhangDanText.Append(DanJu.GetPrintLine("扫我付款", 1, 0));
                param.showZTPayCodeType = param.showZTPayCodeType == null ? "0" : param.showZTPayCodeType;
                if (param.showZTPayCodeType.Equals("0"))
                {
                    // Type "0": the DishTransfer page with group, store and the first table's
                    // ZhuoTaiID, or an empty id when there are no tables.
                    duiZhangDanText.Append(PrintQrCode(Settings.WeiXinUrl + "/Stage/DishTransfer.html?GroupID|" + UserManager.CurrentGroupID.ToString()
                        + "^StoreID|" + UserManager.CurrentStoreID.ToString() + "^ZhuoTaiUID|" + (dtOrderZhuoTai.Rows.Count > 0 ? dtOrderZhuoTai.Rows[0]["ZhuoTaiID"].ToString() : ""), 1));
                }
                else if (param.showZTPayCodeType.Equals("1"))
                {
                    // Type "1": the OrderZhuoTaiPay page, with the same group, store and table
                    // parameters.
                    duiZhangDanText.Append(PrintQrCode(Settings.WeiXinUrl + "/Stage/OrderZhuoTaiPay.html?GroupID|" + UserManager.CurrentGroupID.ToString()
                        + "^StoreID|" + UserManager.CurrentStoreID.ToString() + "^ZhuoTaiUID|" + (dtOrderZhuoTai.Rows.Count > 0 ? dtOrderZhuoTai.Rows[0]["ZhuoTaiID"].ToString() : ""), 1));
                }
                else if (param.showZTPayCodeType.Equals("2"))
                {
                    // Type "2": the MiniTransfer page, with the same parameters.
                    duiZhangDanText.Append(PrintQrCode(Settings.WeiXinUrl + "/Stage/MiniTransfer.html?GroupID|" + UserManager.CurrentGroupID.ToString()
                        + "^StoreID|" + UserManager.CurrentStoreID.ToString() + "^ZhuoTaiUID|" + (dtOrderZhuoTai.Rows.Count > 0 ? dtOrderZhuoTai.Rows[0]["ZhuoTaiID"].ToString() : ""), 1));
                }
                else if (param.showZTPayCodeType.Equals("3"))
                {
                    //聚合支付二维码参数
                    var aggregatePayBelong = Settings.GetLocalParamValue("Belong", "");
                    // Type "3" needs a non-empty local "Belong" value, which names the page and is
                    // added as a parameter along with IsWaiMai 0. Without it, and for any unknown
                    // type, only the caption prints.
                    if (!string.IsNullOrEmpty(aggregatePayBelong))
                    {
                        duiZhangDanText.Append(PrintQrCode(Settings.WeiXinUrl + "/Stage/Aggregate/" + aggregatePayBelong + ".html?GroupID|" + UserManager.CurrentGroupID.ToString()
                         + "^StoreID|" + UserManager.CurrentStoreID.ToString() + "^ZhuoTaiUID|" + (dtOrderZhuoTai.Rows.Count > 0 ? dtOrderZhuoTai.Rows[0]["ZhuoTaiID"].ToString() : "")
                         + "^IsWaiMai|0" + "^belong|" + aggregatePayBelong, 1));
                    }
                }
            }
            //外卖单最后添加守护者标志
            if (isWaiMai && Settings.GetSystemConfig("IsPrintSecureCard", "0").Equals("1"))
            {
                // Takeout receipts get a fixed image at the end when the IsPrintSecureCard setting
                // is "1".
                duiZhangDanText.Append(PrintPic("80axk.bmp", 1));
            }
            //打印次数+1
            int printCount = RememberPrintCount(2, orderid, "", "", "", "");
            if (param.showPrintCount)
            {
                duiZhangDanText.Append(DanJu.GetPrintLine("第" + printCount.ToString() + "次打印", 1, 0));
            }

            //走纸多少行
            duiZhangDanText.Append(PrintCutPage());
            return duiZhangDanText.ToString();
        }

        /// <summary>
        /// 打印对账单菜品信息方法
        /// </summary>
        /// <param name="dtOrderZhuoTaiDish">菜品数据集</param>
        /// <param name="duiZhangDanText">写到小票打印的文本内容</param>
        /// <param name="isShowPriceForZheKou">会员价优先打</param>
        /// <param name="showCalHYPrice"></param>
        /// <returns></returns>
        private Dictionary<string, decimal> PrintDuiZhangDan80Dish(DataTable dtOrderZhuoTaiDish, StringBuilder duiZhangDanText, bool isShowPriceForZheKou, bool showCalHYPrice)
        {
            // Column widths for name, quantity, price, fourth and fifth fields. Member layout with
            // option "0" keeps the defaults (15+7+6+7+7 = 42); member with option "1" gives
            // 15+10+6+7+10 = 48 (or 10/7 without the total option); non-member gives 19+11+8+10 =
            // 48 for option "1" and 19+9+7+7 = 42 for option "0".
            int length = 15;
            int dishNumLenth = 7;
            int priceLenth = 6;
            int dishTotalMoneyLenth = 7;
            int dishPaidMoneyLenth = 7;
            // The layout follows param.showHuiYuanJia, not the isShowPriceForZheKou argument;
            // Generate passes the same value for both.
            if (param.showHuiYuanJia)
            {
                if (param.selPrintOption == "1")
                {
                    length = 15;
                    dishNumLenth = 10;
                    priceLenth = 6;
                    if (param.showHuiYuanJiaZongJia)
                    {
                        dishTotalMoneyLenth = 7;
                        dishPaidMoneyLenth = 10;
                    }
                    else
                    {
                        dishTotalMoneyLenth = 10;
                        dishPaidMoneyLenth = 7;
                    }

                }
            }
            else if (param.selPrintOption == "1")
            {
                length = 19;
                dishNumLenth = 11;
                priceLenth = 8;
                dishTotalMoneyLenth = 10;
                dishPaidMoneyLenth = 0;
            }
            else
            {
                length = 19;
                dishNumLenth = 9;
                priceLenth = 7;
                dishTotalMoneyLenth = 7;
                dishPaidMoneyLenth = 0;
            }
            // The three sums are returned under the keys sumHYMoney, sumYuanTotal and
            // sumWeiSongDan, which Generate reads back by name.
            decimal sumHYMoney = 0;
            decimal sumYuanTotal = 0;
            decimal sumWeiSongDan = 0;
            //打印
            for (int i = 0; i < dtOrderZhuoTaiDish.Rows.Count; i++)
            {
                DataRow drDish = dtOrderZhuoTaiDish.Rows[i];
                // Lines with zero or negative quantity are skipped entirely and count toward no
                // sum; this also keeps the later division by DishNum away from zero.
                if (decimal.Parse(drDish["DishNum"].ToString()) <= 0) continue;
                //计算配菜费用
                decimal dichPCfei = GetPeiCaiMoneyForDuiZhangDan(drDish);

                //判断是否是服务费
                if (param.showServiceFee && "服务费".Equals(drDish["DishName"].ToString().Trim()))
                {
                    sumYuanTotal += decimal.Parse(drDish["DishTotalMoney"].ToString());
                    //20210720 纯时价统计未送单
                    if (drDish["DishStatusID"].ToString().Equals("0"))
                    {
                        sumWeiSongDan += decimal.Parse(drDish["DishTotalMoney"].ToString());
                    }
                    if (isShowPriceForZheKou && showCalHYPrice)
                    {
                        // Member sum per line: VIP price times quantity, plus method money, plus
                        // add-on cost; 18 × 2 + 3 + 0 gives 39.
                        sumHYMoney += Convert.ToDecimal(drDish["DishVIPPrice"].ToString()) * Convert.ToDecimal(drDish["DishNum"].ToString()) + Convert.ToDecimal(drDish["DishZuoFaMoney"].ToString()) + dichPCfei;
                    }
                    continue;
                }
                //菜品名
                string dishName = CommonTool.ConvertToBool(drDish["IsPackage"]) ? "(套)" + drDish["DishName"].ToString().Trim() : drDish["DishName"].ToString().Trim();
                //是否折扣菜
                if (CommonTool.ConvertToBool(drDish["IsTeJia"]))
                {
                    dishName = "(特)" + dishName;
                }
                if (decimal.Parse(drDish["DishZheKouMoney"].ToString()) > 0)
                {
                    dishName = "↓" + dishName;
                }
                // Method and taste names are appended to the dish name only when they are not
                // printed on their own priced line further down.
                if (!param.showZuoFaAddPrice)
                {
                    if (!object.Equals(drDish["ZuoFaNames"], null) && !string.IsNullOrEmpty(drDish["ZuoFaNames"].ToString().Trim()) && param.showZuoFa)
                    {
                        dishName = dishName + "," + drDish["ZuoFaNames"].ToString().Trim();
                    }

                    if (!object.Equals(drDish["KouWeiNames"], null) && !string.IsNullOrEmpty(drDish["KouWeiNames"].ToString().Trim()) && param.showKouWei)
                    {
                        dishName = dishName + "," + drDish["KouWeiNames"].ToString().Trim();
                    }
                }

                // With showYuanJia, the unit price is DishPrice; otherwise it is the line total
                // divided by quantity, so 25.50 over 3 prints 8.50.
                decimal price = param.showYuanJia ? decimal.Parse(drDish["DishPrice"].ToString()) : decimal.Parse(drDish["DishTotalMoney"].ToString()) / decimal.Parse(drDish["DishNum"].ToString());
                string memoStr;
                if (isShowPriceForZheKou)
                {
                    if (showCalHYPrice)
                    {
                        sumHYMoney += Convert.ToDecimal(drDish["DishVIPPrice"].ToString()) * Convert.ToDecimal(drDish["DishNum"].ToString()) + Convert.ToDecimal(drDish["DishZuoFaMoney"].ToString()) + dichPCfei;
                    }

                    // Without discount money, the discounted unit price is simply DishPrice.
                    // Otherwise it is VIP price plus method money per unit plus add-on cost; 18 +
                    // 4/2 + 1 gives 21.
                    decimal zheKouPrice = decimal.Parse(drDish["DishZheKouMoney"].ToString()) == 0 ? decimal.Parse(drDish["DishPrice"].ToString()) : decimal.Parse(drDish["DishVIPPrice"].ToString()) + (decimal.Parse(drDish["DishZuoFaMoney"].ToString()) / decimal.Parse(drDish["DishNum"].ToString())) + dichPCfei;
                    if (param.showHuiYuanJiaZongJia)
                    {
                        // A name that fits the name column shares the line with the figures; a
                        // longer name prints alone, and the figures follow on a line whose name
                        // column is blank.
                        if (GetStrLength(dishName, 1) <= length)
                        {
                            // Total-price layout: quantity with unit, unit price, DishTotalMoney
                            // and then DishPaidMoney in the member column.
                            string strDishInfo = FixStringLength(dishName, length, 0) + FixLeftStringLength((GetUnitFormatter(decimal.Parse(drDish["DishNum"].ToString()), drDish["UnitName"].ToString()) + drDish["UnitName"].ToString()), dishNumLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(price), priceLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drDish["DishTotalMoney"].ToString())), dishTotalMoneyLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drDish["DishPaidMoney"].ToString())), dishPaidMoneyLenth, 0);
                            duiZhangDanText.Append(DanJu.GetPrintLine(strDishInfo, 0, int.Parse(param.selDishFont)));
                        }
                        else
                        {
                            duiZhangDanText.Append(DanJu.GetPrintLine(dishName, 0, int.Parse(param.selDishFont)));
                            string strDishInfo = FixStringLength(" ", length, 0) + FixLeftStringLength((GetUnitFormatter(decimal.Parse(drDish["DishNum"].ToString()), drDish["UnitName"].ToString()) + drDish["UnitName"].ToString()), dishNumLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(price), priceLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drDish["DishTotalMoney"].ToString())), dishTotalMoneyLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drDish["DishPaidMoney"].ToString())), dishPaidMoneyLenth, 0);
                            duiZhangDanText.Append(DanJu.GetPrintLine(strDishInfo, 0, int.Parse(param.selDishFont)));
                        }
                    }
                    else
                    {
                        if (GetStrLength(dishName, 1) <= length)
                        {
                            // Unit-price layout: quantity, original or average price, discounted
                            // unit price and then DishTotalMoney as the subtotal.
                            string strDishInfo = FixStringLength(dishName, length, 0) + FixLeftStringLength((GetUnitFormatter(decimal.Parse(drDish["DishNum"].ToString()), drDish["UnitName"].ToString()) + drDish["UnitName"].ToString()), dishNumLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(price), priceLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(zheKouPrice), dishTotalMoneyLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drDish["DishTotalMoney"].ToString())), dishPaidMoneyLenth, 0);
                            duiZhangDanText.Append(DanJu.GetPrintLine(strDishInfo, 0, int.Parse(param.selDishFont)));
                        }
                        else
                        {
                            duiZhangDanText.Append(DanJu.GetPrintLine(dishName, 0, int.Parse(param.selDishFont)));
                            string strDishInfo = FixStringLength(" ", length, 0) + FixLeftStringLength((GetUnitFormatter(decimal.Parse(drDish["DishNum"].ToString()), drDish["UnitName"].ToString()) + drDish["UnitName"].ToString()), dishNumLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(price), priceLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(zheKouPrice), dishTotalMoneyLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drDish["DishTotalMoney"].ToString())), dishPaidMoneyLenth, 0);
                            duiZhangDanText.Append(DanJu.GetPrintLine(strDishInfo, 0, int.Parse(param.selDishFont)));
                        }
                    }
                }
                else
                {
                    if (GetStrLength(dishName, 1) <= length)
                    {
                        // Plain layout: quantity, price and DishTotalMoney; the fifth width is
                        // unused here.
                        string strDishInfo = FixStringLength(dishName, length, 0) + FixLeftStringLength((GetUnitFormatter(decimal.Parse(drDish["DishNum"].ToString()), drDish["UnitName"].ToString()) + drDish["UnitName"].ToString()), dishNumLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(price), priceLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drDish["DishTotalMoney"].ToString())), dishTotalMoneyLenth, 0);
                        duiZhangDanText.Append(DanJu.GetPrintLine(strDishInfo, 0, int.Parse(param.selDishFont)));
                    }
                    else
                    {
                        duiZhangDanText.Append(DanJu.GetPrintLine(dishName, 0, int.Parse(param.selDishFont)));
                        string strDishInfo = FixStringLength(" ", length, 0) + FixLeftStringLength((GetUnitFormatter(decimal.Parse(drDish["DishNum"].ToString()), drDish["UnitName"].ToString()) + drDish["UnitName"].ToString()), dishNumLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(price), priceLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drDish["DishTotalMoney"].ToString())), dishTotalMoneyLenth, 0);
                        duiZhangDanText.Append(DanJu.GetPrintLine(strDishInfo, 0, int.Parse(param.selDishFont)));
                    }
                }

                //增加显示做法加价
                if (param.showZuoFaAddPrice)
                {
                    // Method and taste names are joined with a comma into one string, and the line
                    // prints only when that string is non-empty.
                    string zuofaKouweiNameStr = string.Empty;
                    if (!object.Equals(drDish["ZuoFaNames"], null) && !string.IsNullOrEmpty(drDish["ZuoFaNames"].ToString().Trim()))
                    {
                        zuofaKouweiNameStr = drDish["ZuoFaNames"].ToString().Trim();
                    }

                    if (!object.Equals(drDish["KouWeiNames"], null) && !string.IsNullOrEmpty(drDish["KouWeiNames"].ToString().Trim()))
                    {
                        if (string.IsNullOrEmpty(zuofaKouweiNameStr))
                        {
                            zuofaKouweiNameStr = drDish["KouWeiNames"].ToString().Trim();
                        }
                        else
                        {
                            zuofaKouweiNameStr = zuofaKouweiNameStr + "," + drDish["KouWeiNames"].ToString().Trim();
                        }

                    }
                    // DishZuoFaMoney is printed with a plus sign even when it is zero.
                    decimal zuofaKouweiPrice = decimal.Parse(drDish["DishZuoFaMoney"].ToString());
                    if (!string.IsNullOrEmpty(zuofaKouweiNameStr))
                    {
                        //20210917 增加此空格，方便后继被拆分为一行时，避免首字符被消耗掉
                        zuofaKouweiNameStr = "  " + zuofaKouweiNameStr;
                        // The line is indented by two spaces, padded to 28 and followed by
                        // "+amount" right-aligned in 10, making 38 columns in all; longer text
                        // gets a line of its own above the amount.
                        if (GetStrLength(zuofaKouweiNameStr, 1) <= 28)
                        {
                            string strZuoFaInfo = FixStringLength(zuofaKouweiNameStr, 28, 0) + FixLeftStringLength("+" + Formatter.DecimalFormatter(zuofaKouweiPrice), 10, 0);
                            duiZhangDanText.Append(DanJu.GetPrintLine(strZuoFaInfo, 0, int.Parse(param.selDishFont)));
                        }
                        else
                        {
                            duiZhangDanText.Append(DanJu.GetPrintLine(zuofaKouweiNameStr, 0, int.Parse(param.selDishFont)));
                            string strZuoFaInfo = FixStringLength(" ", 28, 0) + FixLeftStringLength("+" + Formatter.DecimalFormatter(zuofaKouweiPrice), 10, 0);
                            duiZhangDanText.Append(DanJu.GetPrintLine(strZuoFaInfo, 0, int.Parse(param.selDishFont)));
                        }

                    }
                }

                // The BaseDish memo is printed only when IsHandleDishData allows it and the memo
                // is non-empty.
                if (IsHandleDishData() && !object.Equals(null, drDish["Memo"]) && !string.IsNullOrEmpty(drDish["Memo"].ToString().Trim()))
                {
                    duiZhangDanText.Append(DanJu.GetPrintLine(drDish["Memo"].ToString(), 0, 0));
                }

                //配菜信息
                memoStr = "";
                // Memo6 is split on commas with empty entries removed, so "a,,b" prints two add-on
                // lines, each prefixed "(配)".
                if (!object.Equals(drDish["Memo6"], null) && !string.IsNullOrEmpty(drDish["Memo6"].ToString().Trim()))
                {
                    memoStr = drDish["Memo6"].ToString().Trim();
                }
                //配菜
                if (!string.IsNullOrEmpty(memoStr))
                {
                    string[] memo6Arr = memoStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string memo6Str in memo6Arr)
                    {
                        duiZhangDanText.Append(DanJu.GetPrintLine("(配)" + memo6Str, 0, int.Parse(param.selDishFont)));
                    }
                }

                // Every printed line adds its DishTotalMoney to the plain total, and lines with
                // status "0" also add it to the unsent sum.
                sumYuanTotal += decimal.Parse(drDish["DishTotalMoney"].ToString());
                //20210720 纯时价统计未送单
                if (drDish["DishStatusID"].ToString().Equals("0"))
                {
                    sumWeiSongDan += decimal.Parse(drDish["DishTotalMoney"].ToString());
                }
                if (param.showTaoCanDish && CommonTool.ConvertToBool(drDish["IsPackage"]))
                {
                    // Package detail layout: name width 26 and quantity width 9 (35 columns), or
                    // 32 and 12 (44 columns) for option "1".
                    int carry = 26;
                    int space = 9;
                    if (param.selPrintOption == "1")
                    {
                        carry = 32;
                        space = 12;
                    }
                    // GetOrderPackageDishDetailList returns the package contents for this line as
                    // a list of dictionaries.
                    List<Dictionary<string, object>> packageDetailList = GetOrderPackageDishDetailList(drDish);
                    for (int j = 0; j < packageDetailList.Count; j++)
                    {
                        Dictionary<string, object> packageDetailRow = packageDetailList[j];
                        decimal dishPackageNum = decimal.Parse(packageDetailRow["DishNum"].ToString());
                        // With showTaoCanDishNum, the quantity is parent quantity times (gift +
                        // detail quantity) minus refunds, or just the refunds when that product is
                        // zero. Parent 2, detail 1, gift 0 and refund 1 give 2 × 1 − 1 = 1.
                        if (param.showTaoCanDishNum)
                        {
                            //退菜数量
                            decimal dishTuicaiNum = object.Equals(packageDetailRow["TuiCaiSum"], null) || Convert.IsDBNull(packageDetailRow["TuiCaiSum"])
                                ? decimal.Zero
                                : Convert.ToDecimal(packageDetailRow["TuiCaiSum"].ToString());
                            dishPackageNum = decimal.Parse(drDish["DishNum"].ToString()) * (decimal.Parse(packageDetailRow["DishZengSongNum"].ToString()) + dishPackageNum);
                            dishPackageNum = dishPackageNum == 0
                                ? dishTuicaiNum
                                : dishPackageNum - dishTuicaiNum;
                        }
                        // Details with zero or negative quantity after that calculation are not
                        // printed.
                        if (dishPackageNum <= decimal.Zero) { continue; }
                        // The width check includes the leading "*", so the marker counts toward
                        // the 26- or 32-column limit.
                        if (GetStrLength("*" + packageDetailRow["DishName"].ToString().Trim()) <= carry)
                        {
                            duiZhangDanText.Append(DanJu.GetPrintLine(FixStringLength("*" + packageDetailRow["DishName"].ToString().Trim(), carry) + FixLeftStringLength(GetUnitFormatter(dishPackageNum, packageDetailRow["UnitName"].ToString()) + packageDetailRow["UnitName"], space, 0), 0, int.Parse(param.selDishFont)));
                        }
                        else
                        {
                            duiZhangDanText.Append(DanJu.GetPrintLine("*" + packageDetailRow["DishName"].ToString().Trim(), 0, int.Parse(param.selDishFont)));
                            duiZhangDanText.Append(DanJu.GetPrintLine(FixStringLength("*", carry) + FixLeftStringLength(GetUnitFormatter(dishPackageNum, packageDetailRow["UnitName"].ToString()) + packageDetailRow["UnitName"], space, 0), 0, int.Parse(param.selDishFont)));
                        }

                        // The detail's memo follows its line under the same IsHandleDishData
                        // condition as the parent.
                        if (IsHandleDishData() && !object.Equals(null, packageDetailRow["Memo"]) && !string.IsNullOrEmpty(packageDetailRow["Memo"].ToString().Trim()))
                        {
                            duiZhangDanText.Append(DanJu.GetPrintLine(packageDetailRow["Memo"].ToString().Trim(), 0, 0));
                        }
                    }
                }
            }
            return new Dictionary<string, decimal>() { { "sumHYMoney", sumHYMoney }, { "sumYuanTotal", sumYuanTotal }, { "sumWeiSongDan", sumWeiSongDan } };
        }

        /// <summary>
        /// 打印对账单菜品信息方法_配菜
        /// </summary>
        /// <param name="dtOrderZhuoTaiDish">菜品数据集</param>
        /// <param name="duiZhangDanText">写到小票打印的文本内容</param>
        /// <param name="isShowPriceForZheKou">会员价优先打</param>
        /// <param name="showCalHYPrice"></param>
        /// <returns></returns>
        private Dictionary<string, decimal> PrintDuiZhangDan80DishForPeiCai(DataTable dtOrderZhuoTaiDish, StringBuilder duiZhangDanText, bool isShowPriceForZheKou, bool showCalHYPrice, string orderid)
        {
            // In this helper, the member layout (15+10+6+7+10) applies only when both member flags
            // are on and the option is "1". With both flags on and option "0" the defaults stay;
            // every other case uses the 19-wide name column.
            int length = 15;
            int dishNumLenth = 7;
            int priceLenth = 6;
            int dishTotalMoneyLenth = 7;
            int dishPaidMoneyLenth = 7;
            if (param.showHuiYuanJia && param.showHuiYuanJiaZongJia)
            {
                if (param.selPrintOption == "1")
                {
                    length = 15;
                    dishNumLenth = 10;
                    priceLenth = 6;
                    dishTotalMoneyLenth = 7;
                    dishPaidMoneyLenth = 10;
                }
            }
            else if (param.selPrintOption == "1")
            {
                length = 19;
                dishNumLenth = 11;
                priceLenth = 8;
                dishTotalMoneyLenth = 10;
                dishPaidMoneyLenth = 0;
            }
            else
            {
                length = 19;
                dishNumLenth = 9;
                priceLenth = 7;
                dishTotalMoneyLenth = 7;
                dishPaidMoneyLenth = 0;
            }
            decimal sumHYMoney = 0;
            decimal sumYuanTotal = 0;
            decimal sumWeiSongDan = 0;
            // Each call runs three more queries for the whole order; in grouped mode Generate
            // calls this helper once per group, so they run again for each group.
            string sqlOrderId = EscapeSqlValue(orderid);
            // Add-on rows of ordinary lines are the rows with a non-empty ParentID; they are
            // matched below to their parent's UID.
            string sqlPeiCaiDish = @"SELECT * FROM OrderZhuoTaiDish with(nolock) WHERE IFNULL(ParentID,'')!= '' and OrderID='" + sqlOrderId + "' ";
            DataTable dtPeiCaiDish = ExecuteQuery(sqlPeiCaiDish, null);


            // Package contents are the top-level detail rows with DishStatusID 1. The inner joins
            // drop any detail whose dish or dish type row is missing.
            string strSqlOrderPacakgeDishDetail = @"SELECT OrderPackageDishDetail.*, BaseDish.Memo  FROM OrderPackageDishDetail with(nolock) INNER JOIN BaseDish with(nolock) on BaseDish.UID=OrderPackageDishDetail.DishID " +
            " inner join BaseDishType with(nolock) on BaseDishType.UID=BaseDish.TypeID WHERE OrderPackageDishDetail.DishStatusID = 1 AND OrderPackageDishDetail.OrderID='" + sqlOrderId + "' AND IFNULL(OrderPackageDishDetail.ParentID,'') = '' ";
            string orderbyDish = " ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder ";
            // Detail rows follow serving order only when lines are not merged and selDishDisplay
            // is "0"; otherwise they follow type and definition order.
            if (!param.showMergeSameDishPrint && param.selDishDisplay.Equals("0"))
            {
                orderbyDish = "   ORDER BY OrderPackageDishDetail.DishDisplayOrder,OrderPackageDishDetail.AddTime  ";
            }
            strSqlOrderPacakgeDishDetail = strSqlOrderPacakgeDishDetail + orderbyDish;
            DataTable dtOrderPacakgeDishDetail = ExecuteQuery(strSqlOrderPacakgeDishDetail, null);

            // Add-ons of package details are read in add-time order and matched later by ParentID
            // to the detail's UID.
            string sqlPkgPeiCaiDish = @"SELECT * FROM OrderPackageDishDetail with(nolock) WHERE IFNULL(ParentID,'')!= '' and OrderID='" + sqlOrderId + "' order by AddTime asc ";
            DataTable dtPkgPeiCaiDish = ExecuteQuery(sqlPkgPeiCaiDish, null);

            //打印
            for (int i = 0; i < dtOrderZhuoTaiDish.Rows.Count; i++)
            {
                DataRow drDish = dtOrderZhuoTaiDish.Rows[i];
                // Lines with zero or negative quantity are skipped before any sum is touched.
                if (decimal.Parse(drDish["DishNum"].ToString()) <= 0) continue;
                //计算配菜费用
                decimal dichPCfei = GetPeiCaiMoneyForDuiZhangDan(drDish);
                //判断是否是服务费
                if (param.showServiceFee && "服务费".Equals(drDish["DishName"].ToString().Trim()))
                {
                    sumYuanTotal += decimal.Parse(drDish["DishTotalMoney"].ToString());
                    //20210720 纯时价统计未送单
                    if (drDish["DishStatusID"].ToString().Equals("0"))
                    {
                        sumWeiSongDan += decimal.Parse(drDish["DishTotalMoney"].ToString());
                    }
                    if (isShowPriceForZheKou && showCalHYPrice)
                    {
                        sumHYMoney += Convert.ToDecimal(drDish["DishVIPPrice"].ToString()) * Convert.ToDecimal(drDish["DishNum"].ToString()) + Convert.ToDecimal(drDish["DishZuoFaMoney"].ToString()) + dichPCfei;
                    }
                    continue;
                }

                //菜品名
                string dishName = CommonTool.ConvertToBool(drDish["IsPackage"]) ? "(套)" + drDish["DishName"].ToString().Trim() : drDish["DishName"].ToString().Trim();
                //是否折扣菜
                if (CommonTool.ConvertToBool(drDish["IsTeJia"]))
                {
                    dishName = "(特)" + dishName;
                }
                if (decimal.Parse(drDish["DishZheKouMoney"].ToString()) > 0)
                {
                    dishName = "↓" + dishName;
                }

                // Here method and taste names are appended whenever their own flags allow, with no
                // check on showZuoFaAddPrice, because this helper prints no separate method line.
                if (!object.Equals(drDish["ZuoFaNames"], null) && !string.IsNullOrEmpty(drDish["ZuoFaNames"].ToString().Trim()) && param.showZuoFa)
                {
                    dishName = dishName + "," + drDish["ZuoFaNames"].ToString().Trim();
                }

                if (!object.Equals(drDish["KouWeiNames"], null) && !string.IsNullOrEmpty(drDish["KouWeiNames"].ToString().Trim()) && param.showKouWei)
                {
                    dishName = dishName + "," + drDish["KouWeiNames"].ToString().Trim();
                }
                decimal price = param.showYuanJia ? decimal.Parse(drDish["DishPrice"].ToString()) : decimal.Parse(drDish["DishTotalMoney"].ToString()) / decimal.Parse(drDish["DishNum"].ToString());
                // Member, plain and unsent sums are collected before the add-on rows are read,
                // using the full line amounts.
                if (isShowPriceForZheKou && showCalHYPrice)
                {
                    sumHYMoney += Convert.ToDecimal(drDish["DishVIPPrice"].ToString()) * Convert.ToDecimal(drDish["DishNum"].ToString()) + Convert.ToDecimal(drDish["DishZuoFaMoney"].ToString()) + dichPCfei;
                }
                sumYuanTotal += decimal.Parse(drDish["DishTotalMoney"].ToString());
                //20210720 纯时价统计未送单
                if (drDish["DishStatusID"].ToString().Equals("0"))
                {
                    sumWeiSongDan += decimal.Parse(drDish["DishTotalMoney"].ToString());
                }
                decimal sumAoumtMoney = 0;
                decimal sumAoumtMoneyHuiYuanZheKou = 0;
                // Add-on rows are matched by ParentID to this line's UID, which the PeiCai query
                // keeps as the real id.
                DataRow[] drPeiCaiDish = dtPeiCaiDish.Select("ParentID='" + drDish["UID"].ToString().Trim() + "'");
                StringBuilder peicaiStrBuilder = new StringBuilder();
                for (int p = 0; p < drPeiCaiDish.Count(); p++)
                {
                    DataRow drPeiCaiDishRow = drPeiCaiDish[p];
                    decimal dishPrice = Convert.ToDecimal(drPeiCaiDishRow["DishPrice"]);
                    decimal dishVIPPrice = Convert.ToDecimal(drPeiCaiDishRow["DishVIPPrice"]);
                    decimal dishNum = Convert.ToDecimal(drPeiCaiDishRow["DishNum"]);
                    // With ZheKouParam below 100, the discount starts from the add-on's own price;
                    // otherwise it starts from its VIP price. Price 5, add-on qty 2, parent qty 3
                    // and param 80 give a total of 30 and a discounted amount of 5 × 2 × 3 × 0.8 =
                    // 24.
                    decimal discountBasePrice = Convert.ToDecimal(drDish["ZheKouParam"]) < 100 ? dishPrice : dishVIPPrice;
                    decimal dichTotal = dishPrice * dishNum * Convert.ToDecimal(drDish["DishNum"]);
                    decimal discountPrice = discountBasePrice * dishNum * Convert.ToDecimal(drDish["DishNum"]) * (Convert.ToDecimal(drDish["ZheKouParam"]) / 100);
                    sumAoumtMoney += dichTotal;
                    sumAoumtMoneyHuiYuanZheKou += discountPrice;
                    // Add-on lines go into a separate builder so they can be appended after the
                    // parent line and its memo.
                    string peicaiStr = "(配)" + drPeiCaiDishRow["DishName"].ToString();
                    if (param.showHuiYuanJia && param.showHuiYuanJiaZongJia)
                    {
                        if (GetStrLength(peicaiStr, 1) <= length)
                        {
                            // The add-on quantity shown is the add-on quantity times the parent
                            // quantity.
                            string strPeiCaiInfo = FixStringLength(peicaiStr, length, 0) + FixLeftStringLength((GetUnitFormatter(decimal.Parse(drPeiCaiDishRow["DishNum"].ToString()) * decimal.Parse(drDish["DishNum"].ToString()), drPeiCaiDishRow["UnitName"].ToString()) + drPeiCaiDishRow["UnitName"].ToString()), dishNumLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(dishPrice), priceLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(dichTotal), dishTotalMoneyLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(discountPrice), dishPaidMoneyLenth, 0);
                            peicaiStrBuilder.Append(DanJu.GetPrintLine(strPeiCaiInfo, 0, int.Parse(param.selDishFont)));
                        }
                        else
                        {
                            peicaiStrBuilder.Append(DanJu.GetPrintLine(peicaiStr, 0, int.Parse(param.selDishFont)));
                            string strPeiCaiInfo = FixStringLength(" ", length, 0) + FixLeftStringLength((GetUnitFormatter(decimal.Parse(drPeiCaiDishRow["DishNum"].ToString()) * decimal.Parse(drDish["DishNum"].ToString()), drPeiCaiDishRow["UnitName"].ToString()) + drPeiCaiDishRow["UnitName"].ToString()), dishNumLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(dishPrice), priceLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(dichTotal), dishTotalMoneyLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(discountPrice), dishPaidMoneyLenth, 0);
                            peicaiStrBuilder.Append(DanJu.GetPrintLine(strPeiCaiInfo, 0, int.Parse(param.selDishFont)));
                        }
                    }
                    else
                    {
                        if (GetStrLength(peicaiStr, 1) <= length)
                        {
                            string strPeiCaiInfo = FixStringLength(peicaiStr, length, 0) + FixLeftStringLength((GetUnitFormatter(decimal.Parse(drPeiCaiDishRow["DishNum"].ToString()) * decimal.Parse(drDish["DishNum"].ToString()), drPeiCaiDishRow["UnitName"].ToString()) + drPeiCaiDishRow["UnitName"].ToString()), dishNumLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(dishPrice), priceLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(dichTotal), dishTotalMoneyLenth, 0);
                            peicaiStrBuilder.Append(DanJu.GetPrintLine(strPeiCaiInfo, 0, int.Parse(param.selDishFont)));
                        }
                        else
                        {
                            peicaiStrBuilder.Append(DanJu.GetPrintLine(peicaiStr, 0, int.Parse(param.selDishFont)));
                            string strPeiCaiInfo = FixStringLength(" ", length, 0) + FixLeftStringLength((GetUnitFormatter(decimal.Parse(drPeiCaiDishRow["DishNum"].ToString()) * decimal.Parse(drDish["DishNum"].ToString()), drPeiCaiDishRow["UnitName"].ToString()) + drPeiCaiDishRow["UnitName"].ToString()), dishNumLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(dishPrice), priceLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(dichTotal), dishTotalMoneyLenth, 0);
                            peicaiStrBuilder.Append(DanJu.GetPrintLine(strPeiCaiInfo, 0, int.Parse(param.selDishFont)));
                        }
                    }
                }
                // The parent line shows DishPrice and its total minus the add-on totals, so the
                // parent and add-on lines add up to the stored amount; a line total of 100 with
                // add-ons of 30 prints 70. The member column subtracts the discounted add-on
                // amounts from DishPaidMoney.
                if (param.showHuiYuanJia && param.showHuiYuanJiaZongJia)
                {
                    if (GetStrLength(dishName, 1) <= length)
                    {
                        string strDishInfo = FixStringLength(dishName, length, 0) + FixLeftStringLength((GetUnitFormatter(decimal.Parse(drDish["DishNum"].ToString()), drDish["UnitName"].ToString()) + drDish["UnitName"].ToString()), dishNumLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drDish["DishPrice"].ToString())), priceLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drDish["DishTotalMoney"].ToString()) - sumAoumtMoney), dishTotalMoneyLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drDish["DishPaidMoney"].ToString()) - sumAoumtMoneyHuiYuanZheKou), dishPaidMoneyLenth, 0);
                        duiZhangDanText.Append(DanJu.GetPrintLine(strDishInfo, 0, int.Parse(param.selDishFont)));
                    }
                    else
                    {
                        duiZhangDanText.Append(DanJu.GetPrintLine(dishName, 0, int.Parse(param.selDishFont)));
                        string strDishInfo = FixStringLength(" ", length, 0) + FixLeftStringLength((GetUnitFormatter(decimal.Parse(drDish["DishNum"].ToString()), drDish["UnitName"].ToString()) + drDish["UnitName"].ToString()), dishNumLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drDish["DishPrice"].ToString())), priceLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drDish["DishTotalMoney"].ToString()) - sumAoumtMoney), dishTotalMoneyLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drDish["DishPaidMoney"].ToString()) - sumAoumtMoneyHuiYuanZheKou), dishPaidMoneyLenth, 0);
                        duiZhangDanText.Append(DanJu.GetPrintLine(strDishInfo, 0, int.Parse(param.selDishFont)));
                    }
                }
                else
                {
                    if (GetStrLength(dishName, 1) <= length)
                    {
                        string strDishInfo = FixStringLength(dishName, length, 0) + FixLeftStringLength((GetUnitFormatter(decimal.Parse(drDish["DishNum"].ToString()), drDish["UnitName"].ToString()) + drDish["UnitName"].ToString()), dishNumLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drDish["DishPrice"].ToString())), priceLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drDish["DishTotalMoney"].ToString()) - sumAoumtMoney), dishTotalMoneyLenth, 0);
                        duiZhangDanText.Append(DanJu.GetPrintLine(strDishInfo, 0, int.Parse(param.selDishFont)));
                    }
                    else
                    {
                        duiZhangDanText.Append(DanJu.GetPrintLine(dishName, 0, int.Parse(param.selDishFont)));
                        string strDishInfo = FixStringLength(" ", length, 0) + FixLeftStringLength((GetUnitFormatter(decimal.Parse(drDish["DishNum"].ToString()), drDish["UnitName"].ToString()) + drDish["UnitName"].ToString()), dishNumLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drDish["DishPrice"].ToString())), priceLenth, 0) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drDish["DishTotalMoney"].ToString()) - sumAoumtMoney), dishTotalMoneyLenth, 0);
                        duiZhangDanText.Append(DanJu.GetPrintLine(strDishInfo, 0, int.Parse(param.selDishFont)));
                    }
                }

                if (IsHandleDishData() && !object.Equals(null, drDish["Memo"]) && !string.IsNullOrEmpty(drDish["Memo"].ToString().Trim()))
                {
                    duiZhangDanText.Append(DanJu.GetPrintLine(drDish["Memo"].ToString(), 0, 0));
                }

                // The add-on lines are appended only if at least one was built.
                if (!String.IsNullOrEmpty(peicaiStrBuilder.ToString()))
                {
                    duiZhangDanText.Append(peicaiStrBuilder);
                }


                if (param.showTaoCanDish && CommonTool.ConvertToBool(drDish["IsPackage"]))
                {
                    int carry = 26;
                    int space = 9;
                    if (param.selPrintOption == "1")
                    {
                        carry = 32;
                        space = 12;
                    }
                    DataRow[] drPackageDetail;
                    // A real UID finds the details by OrderZhuoTaiDishID; the placeholder '-1'
                    // finds them by PackageID instead, which covers every detail of that package
                    // in the order.
                    if (!object.Equals("-1", drDish["UID"].ToString()))
                    {
                        drPackageDetail = dtOrderPacakgeDishDetail.Select("OrderZhuoTaiDishID='" + drDish["UID"].ToString() + "'");
                    }
                    else
                    {
                        drPackageDetail = dtOrderPacakgeDishDetail.Select("PackageID='" + drDish["DishID"].ToString() + "'");
                    }

                    for (int j = 0; j < drPackageDetail.Count(); j++)
                    {
                        DataRow packageDetailRow = drPackageDetail[j];
                        decimal dishPackageNum = decimal.Parse(packageDetailRow["DishNum"].ToString());
                        // The same quantity rule as in the plain helper: parent × (gift + detail)
                        // minus refunds, or the refunds alone when the product is zero.
                        if (param.showTaoCanDishNum)
                        {
                            //退菜数量
                            decimal dishTuicaiNum = object.Equals(packageDetailRow["TuiCaiSum"], null) || Convert.IsDBNull(packageDetailRow["TuiCaiSum"])
                                ? decimal.Zero
                                : Convert.ToDecimal(packageDetailRow["TuiCaiSum"].ToString());
                            dishPackageNum = decimal.Parse(drDish["DishNum"].ToString()) * (decimal.Parse(packageDetailRow["DishZengSongNum"].ToString()) + dishPackageNum);
                            dishPackageNum = dishPackageNum == 0
                                ? dishTuicaiNum
                                : dishPackageNum - dishTuicaiNum;
                        }
                        if (dishPackageNum <= decimal.Zero) { continue; }
                        // The width check here measures the name without the "*" marker.
                        if (GetStrLength(packageDetailRow["DishName"].ToString().Trim()) <= carry)
                        {
                            duiZhangDanText.Append(DanJu.GetPrintLine(FixStringLength("*" + packageDetailRow["DishName"].ToString().Trim(), carry) + FixLeftStringLength(GetUnitFormatter(dishPackageNum, packageDetailRow["UnitName"].ToString()) + packageDetailRow["UnitName"], space, 0), 0, int.Parse(param.selDishFont)));
                        }
                        else
                        {
                            duiZhangDanText.Append(DanJu.GetPrintLine("*" + packageDetailRow["DishName"].ToString().Trim(), 0, int.Parse(param.selDishFont)));
                            duiZhangDanText.Append(DanJu.GetPrintLine(FixStringLength(" ", carry) + FixLeftStringLength(GetUnitFormatter(dishPackageNum, packageDetailRow["UnitName"].ToString()) + packageDetailRow["UnitName"], space, 0), 0, int.Parse(param.selDishFont)));
                        }

                        if (IsHandleDishData() && !string.IsNullOrEmpty(packageDetailRow["Memo"].ToString().Trim()))
                        {
                            duiZhangDanText.Append(DanJu.GetPrintLine(packageDetailRow["Memo"].ToString(), 0, 0));
                        }

                        // A non-empty Memo6 on the detail is what triggers the add-on lookup; the
                        // add-on rows themselves are read from the package add-on table by
                        // ParentID.
                        string memoStr = "";
                        if (!object.Equals(packageDetailRow["Memo6"], null) && !string.IsNullOrEmpty(packageDetailRow["Memo6"].ToString().Trim()))
                        {
                            memoStr = packageDetailRow["Memo6"].ToString().Trim();
                        }
                        if (!string.IsNullOrEmpty(memoStr))
                        {
                            DataRow[] drPeiCailist = dtPkgPeiCaiDish.Select("ParentID='" + packageDetailRow["UID"].ToString().Trim() + "'");
                            for (int p = 0; p < drPeiCailist.Count(); p++)
                            {
                                DataRow drPeiCair = drPeiCailist[p];
                                string peicaiStr = " (配)" + drPeiCair["DishName"].ToString().Trim();
                                // The add-on quantity is the detail quantity times the add-on
                                // quantity, and it is not multiplied by the parent line's
                                // quantity.
                                decimal dishAllNum = Convert.ToDecimal(packageDetailRow["DishNum"].ToString()) * Convert.ToDecimal(drPeiCair["DishNum"].ToString());
                                if (GetStrLength(peicaiStr) <= carry)
                                {
                                    duiZhangDanText.Append(DanJu.GetPrintLine(FixStringLength(peicaiStr, carry) + FixLeftStringLength(GetUnitFormatter(dishAllNum, drPeiCair["UnitName"].ToString()) + drPeiCair["UnitName"], space, 0), 0, int.Parse(param.selDishFont)));
                                }
                                else
                                {
                                    duiZhangDanText.Append(DanJu.GetPrintLine(peicaiStr, 0, int.Parse(param.selDishFont)));
                                    duiZhangDanText.Append(DanJu.GetPrintLine(FixStringLength(" ", carry) + FixLeftStringLength(GetUnitFormatter(dishAllNum, drPeiCair["UnitName"].ToString()) + drPeiCair["UnitName"], space, 0), 0, int.Parse(param.selDishFont)));
                                }

                            }
                        }
                    }
                }
            }
            // Returns the same three keys as the plain helper, so Generate can treat both helpers'
            // results the same way.
            return new Dictionary<string, decimal>() { { "sumHYMoney", sumHYMoney }, { "sumYuanTotal", sumYuanTotal }, { "sumWeiSongDan", sumWeiSongDan } };
        }
    }
}
