/*
 * Builds the printable text of a 对账单 receipt for one order on 58mm paper. Generate reads its
 * switches from param, runs SQL queries keyed by the escaped order id, and appends header, dish
 * lines, totals, discounts, payments, notes and footer to a single StringBuilder.
 * PrintDuiZhangDan58Dish writes the dish lines, either once for the whole dish table or once per
 * type group. It returns three sums: member-price total, original total, and the total of rows
 * whose DishStatusID is "0". Generate adds these up and uses them in its later total and reminder
 * lines. The result is the finished printer text, or an empty string when no OrderInfo row matches
 * the id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Com.Dalvedex.Common;
using System.Windows.Forms;
using System.Text;
using System.Linq;
using Newtonsoft.Json;
using Microsoft.Data.SqlClient;
using Com.Dalvedex.Data;

namespace Com.Dalvedex.Print
{
    /// <summary>
    /// Specialises DuiZhangDan for 58mm paper: both constructors fix paperType, GetDanJuParam reads
    /// this receipt's own system setting, and Generate lays out dish lines in columns sized for a
    /// name of at most 16 width units.
    /// </summary>
    public class DuiZhangDan58 : DuiZhangDan
    {
        #region 初始化

        /// <summary>
        /// Builds the receipt without a command object; only the paper type is set here.
        /// </summary>
        public DuiZhangDan58()
        {
            paperType = E_PAPER_TYPE.五十八毫米;
        }

        /// <summary>
        /// Passes cmd to the base constructor before fixing the paper type, so an instance built
        /// either way ends up with the 58mm type.
        /// </summary>
        public DuiZhangDan58(IDbCommand cmd)
            : base(cmd)
        {
            paperType = E_PAPER_TYPE.五十八毫米;
        }

        #endregion

        /// <summary>
        /// Returns the stored system setting under the key "DuiZhangDan58", or an empty string when
        /// none is stored.
        /// </summary>
        protected override string GetDanJuParam()
        {
            return Settings.GetSystemConfig("DuiZhangDan58", "");
        }

        /// <summary>
        /// Produces the whole receipt text for orderid. It returns "" when the order header row is
        /// missing. isWaiMai swaps the table and waiter header for the delivery address block and
        /// enables the secure-card image at the end. Every section is appended in a fixed order, so
        /// moving a block moves it on paper.
        /// </summary>
        public override string Generate(string orderid, bool isWeiXin, bool isWaiMai)
        {
            // Each of these lines writes the normalised value back into param, so the change
            // persists on the shared settings object after Generate returns. The expression turns
            // a null flag into false; showYHQType below is the one that turns null into true.
            param.showDishTypeName = !object.Equals(param.showDishTypeName, null) && param.showDishTypeName;
            param.showDishStatisticsTypeName = !object.Equals(param.showDishStatisticsTypeName, null) && param.showDishStatisticsTypeName;
            // A missing delivery title font becomes "0", because the delivery header later runs
            // Convert.ToInt32 on this string.
            param.selWMTitleFont = object.Equals(param.selWMTitleFont, null) ? @"0" : param.selWMTitleFont;
            param.showHuiYuanJia = !object.Equals(param.showHuiYuanJia, null) && param.showHuiYuanJia;
            // Unlike its neighbours, a null showYHQType counts as true, so coupon rows show the
            // converted coupon type name unless the flag is explicitly false.
            param.showYHQType = object.Equals(param.showYHQType, null) || param.showYHQType;
            param.showRemark = !object.Equals(param.showRemark, null) && param.showRemark;
            // Remark font size is 0 when unset; a non-numeric setting makes Convert.ToInt32 throw
            // before any query runs.
            int selRemarkFontSize = object.Equals(null, param.selRemarkFont) ? 0 : Convert.ToInt32(param.selRemarkFont);
            param.showHuiYuanJiaChaJia = !object.Equals(param.showHuiYuanJiaChaJia, null) && param.showHuiYuanJiaChaJia;
            param.showYouHuiStatistics = !object.Equals(param.showYouHuiStatistics, null) && param.showYouHuiStatistics;
            param.showConsumptionTotalAddZSMoney = !object.Equals(param.showConsumptionTotalAddZSMoney, null) && param.showConsumptionTotalAddZSMoney;
            param.showServiceFee = !object.Equals(param.showServiceFee, null) && param.showServiceFee;
            param.showTableMinConsume = !object.Equals(param.showTableMinConsume, null) && param.showTableMinConsume;
            param.showPrinter = !object.Equals(param.showPrinter, null) && param.showPrinter;
            param.showDishTotalNum = !object.Equals(param.showDishTotalNum, null) && param.showDishTotalNum;
            // Every query below inlines the order id inside single quotes, so quotes are doubled
            // first (O'1 becomes O''1). A null id becomes an empty string, which matches no
            // OrderInfo row and leads to the early empty return.
            string sqlOrderId = (orderid ?? "").Replace("'", "''");
            // Order header row; only its first row is read later, as dr.
            string sqlOrderInfo = "SELECT * FROM OrderInfo with(nolock) WHERE UID='" + sqlOrderId + "'";

            // All table rows of the order; used for the table list, the waiter name and the
            // pay-code table id.
            string sqlOrderZhuoTai = "SELECT * FROM OrderZhuoTai with(nolock) WHERE OrderID='" + sqlOrderId + "'";

            // The dish query takes one of three shapes, chosen by showMergeSameDishPrint and, when
            // merging, by showMergeSameTaoCan.
            string sqlOrderZhuoTaiDish = "";
            // Without merging, each top-level order line (empty ParentID) stays its own row.
            if (!param.showMergeSameDishPrint)
            {
                string orderbysql = "";
                // selDishDisplay "0" sorts by the time dishes were added; any other value sorts by
                // type print order, then dish display order. A null selDishDisplay would throw on
                // Equals.
                if (param.selDishDisplay.Equals("0"))
                {
                    orderbysql = " t.AddTime,t.DishDisplayOrder ";
                }
                else
                {
                    orderbysql = " BaseDishType.PrintOrder,BaseDish.DisplayOrder ";
                }

                // Non-package rows get UID '-1', while package rows keep their own UID, so a
                // package row still carries its order-line identifier into
                // GetOrderPackageDishDetailList. Inner joins drop rows without a matching BaseDish
                // or BaseDishType. A missing statistics type falls back to '系统类型' for both UID and
                // name, so grouping by StatisticsTypeUID never sees an empty key.
                sqlOrderZhuoTaiDish = "select t.*,BaseDish.Memo,BaseDishType.TypeName,BaseDish.DisplayOrder,BaseDish.SalePrice,IFNULL(BaseDish.MinZheKou,0) as MinZheKou ,IFNULL(BaseDishStatisticsType.UID,'系统类型') as StatisticsTypeUID,IFNULL(BaseDishStatisticsType.StatisticsName,'系统类型') as StatisticsName from (SELECT '-1' AS UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishZuoFaMoney,DishTotalMoney DishTotalMoney,DishNum DishNum,DishTuiCaiNum DishTuiCaiNum,DishZengSongNum DishZengSongNum,DishZheKouMoney DishZheKouMoney,DishPaidMoney DishPaidMoney,IsPackage,DishStatusID,DishTypeID,IsTeJia,DishDisplayOrder,AddTime,Memo6  FROM OrderZhuoTaiDish with(nolock)  WHERE OrderID='" + sqlOrderId + "' AND IsPackage <> 1  AND IFNULL(ParentID,'')= '' " +
                                     " UNION ALL " +
                                     "SELECT UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishZuoFaMoney,DishTotalMoney,DishNum,DishTuiCaiNum,DishZengSongNum,DishZheKouMoney,DishPaidMoney,IsPackage,DishStatusID,DishTypeID,IsTeJia,DishDisplayOrder,AddTime,Memo6 FROM OrderZhuoTaiDish with(nolock) WHERE OrderID='" + sqlOrderId + "' AND IsPackage = 1  AND IFNULL(ParentID,'')= '')  as t" +
                                    " INNER JOIN BaseDish with(nolock) ON BaseDish.UID = t.DishID INNER JOIN BaseDishType with(nolock) ON BaseDishType.UID = t.DishTypeID " +
                                    " LEFT JOIN BaseDishStatisticsType on BaseDishStatisticsType.UID=BaseDish.StatisticsTypeID " +
                                    "ORDER BY " + orderbysql;
            }
            else
            {
                // Merged mode groups non-package lines that agree on dish, price, 做法, 口味, unit,
                // status, type, special flag and Memo6, and sums the money and count columns. For
                // example, two lines of the same dish with DishNum 1 and 2 become one row with
                // DishNum 3. Package lines stay ungrouped, and the order is always by type print
                // order, whatever selDishDisplay says.
                sqlOrderZhuoTaiDish = "select t.*,BaseDish.Memo,BaseDishType.TypeName,BaseDish.DisplayOrder,BaseDish.SalePrice,IFNULL(BaseDish.MinZheKou,0) as MinZheKou ,IFNULL(BaseDishStatisticsType.UID,'系统类型') as StatisticsTypeUID,IFNULL(BaseDishStatisticsType.StatisticsName,'系统类型') as StatisticsName from (SELECT '-1' AS UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishZuoFaMoney,SUM(DishTotalMoney) DishTotalMoney,SUM(DishNum) DishNum,SUM(DishTuiCaiNum) DishTuiCaiNum,SUM(DishZengSongNum) DishZengSongNum,SUM(DishZheKouMoney) DishZheKouMoney,SUM(DishPaidMoney) DishPaidMoney,IsPackage,DishStatusID,DishTypeID,IsTeJia,IFNULL(Memo6,'') AS Memo6  FROM OrderZhuoTaiDish with(nolock)  WHERE OrderID='" + sqlOrderId + @"' AND IsPackage <> 1  AND IFNULL(ParentID,'')= '' GROUP BY DishID,DishName,ZuoFaNames,KouWeiNames,DishPrice,DishVIPPrice,DishZuoFaMoney,UnitName,IsPackage,DishStatusID,DishTypeID,IsTeJia,IFNULL(Memo6,'')
                                    
                                    UNION 
                                    
                                    SELECT UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishZuoFaMoney,DishTotalMoney,DishNum,DishTuiCaiNum,DishZengSongNum,DishZheKouMoney,DishPaidMoney,IsPackage,DishStatusID,DishTypeID,IsTeJia,Memo6 FROM OrderZhuoTaiDish with(nolock) WHERE OrderID='" + sqlOrderId + "' AND IsPackage = 1  AND IFNULL(ParentID,'')= '')  as t" +
                                    " INNER JOIN BaseDish with(nolock) ON BaseDish.UID = t.DishID INNER JOIN BaseDishType with(nolock) ON BaseDishType.UID = t.DishTypeID " +
                                    " LEFT JOIN BaseDishStatisticsType on BaseDishStatisticsType.UID=BaseDish.StatisticsTypeID " +
                                    "ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder";
                // Package lines are also grouped here, with UID '-1' and blanked ZuoFaNames and
                // KouWeiNames, so packages that differ only in 做法 or 口味 collapse into one row.
                // OrderID is part of both groupings.
                if (param.showMergeSameTaoCan)
                {
                    sqlOrderZhuoTaiDish = "select t.*,BaseDish.Memo,BaseDishType.TypeName,BaseDish.DisplayOrder,BaseDish.SalePrice,IFNULL(BaseDish.MinZheKou,0) as MinZheKou ,IFNULL(BaseDishStatisticsType.UID,'系统类型') as StatisticsTypeUID,IFNULL(BaseDishStatisticsType.StatisticsName,'系统类型') as StatisticsName from (SELECT '-1' AS UID,DishID,DishName,OrderID,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishZuoFaMoney,SUM(DishTotalMoney) DishTotalMoney,SUM(DishNum) DishNum,SUM(DishTuiCaiNum) DishTuiCaiNum,SUM(DishZengSongNum) DishZengSongNum,SUM(DishZheKouMoney) DishZheKouMoney,SUM(DishPaidMoney) DishPaidMoney,IsPackage,DishStatusID,DishTypeID,IsTeJia,IFNULL(Memo6,'') AS Memo6  FROM OrderZhuoTaiDish with(nolock)  WHERE OrderID='" + sqlOrderId + @"' AND IsPackage <> 1  AND IFNULL(ParentID,'')= ''  GROUP BY DishID,DishName,OrderID,ZuoFaNames,KouWeiNames,DishPrice,DishVIPPrice,DishZuoFaMoney,UnitName,IsPackage,DishStatusID,DishTypeID,IsTeJia,IFNULL(Memo6,'') 
                                    
                                    UNION 
                                    
                                    SELECT '-1' AS UID,DishID,DishName,OrderID,'' AS ZuoFaNames,'' AS KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishZuoFaMoney,SUM(DishTotalMoney) DishTotalMoney,SUM(DishNum) DishNum,SUM(DishTuiCaiNum) DishTuiCaiNum,SUM(DishZengSongNum) DishZengSongNum,SUM(DishZheKouMoney) DishZheKouMoney,SUM(DishPaidMoney) DishPaidMoney,IsPackage,DishStatusID,DishTypeID,IsTeJia,IFNULL(Memo6,'') AS Memo6  FROM OrderZhuoTaiDish with(nolock)  WHERE OrderID='" + sqlOrderId + @"' AND IsPackage = 1  AND IFNULL(ParentID,'')= ''  GROUP BY DishID,DishName,OrderID,DishPrice,DishVIPPrice,DishZuoFaMoney,UnitName,IsPackage,DishStatusID,DishTypeID,IsTeJia,IFNULL(Memo6,'') )  as t" +
                                     " INNER JOIN BaseDish with(nolock) ON BaseDish.UID = t.DishID INNER JOIN BaseDishType with(nolock) ON BaseDishType.UID = t.DishTypeID " +
                                     " LEFT JOIN BaseDishStatisticsType on BaseDishStatisticsType.UID=BaseDish.StatisticsTypeID " +
                                     "ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder";
                }
            }

            // Order-level discount rows, skipping those whose BAK2 is '0'. IsHuiYuanPrice comes
            // from the matching template when one exists. The row count decides whether member
            // pricing is recalculated and which discount lines are printed.
            string sqlOrderZheKou = "SELECT OrderZheKou.*,BaseZheKouTemplate.IsHuiYuanPrice FROM OrderZheKou with(nolock) LEFT JOIN BaseZheKouTemplate with(nolock) ON OrderZheKou.ZKID = BaseZheKouTemplate.UID WHERE OrderZheKou.OrderID='" + sqlOrderId + "' AND OrderZheKou.BAK2 <> '0'";

            // Only settlement rows with IsValid = 1 count toward paid totals and payment lines.
            string sqlOrderJieSuan = "SELECT * FROM OrderJieSuan with(nolock) WHERE OrderID='" + sqlOrderId + "' AND IsValid = 1";

            // Sums dish money per statistics type, with '其它' as the name for dishes without a
            // type. Rows are ordered by the numeric code once any '#' characters are stripped.
            string sqlOrderZhuoTaiStatisticsType = "SELECT IFNULL(sum(DishTotalMoney),0) as DishTotalMoney,IFNULL(sum(DishPaidMoney),0) as DishPaidMoney,IFNULL(StatisticsName,'其它') as StatisticsName FROM (" +
                                 "  SELECT OrderZhuoTaiDish.DishTotalMoney,OrderZhuoTaiDish.DishPaidMoney,BaseDishStatisticsType.StatisticsName,CAST(replace(BaseDishStatisticsType.StatisticsCode,'#','') AS int) as StatisticsCode " +
                                 "  from OrderZhuoTaiDish with(nolock)  INNER JOIN BaseDish with(nolock) ON BaseDish.UID = OrderZhuoTaiDish.DishID " +
                                 "  LEFT JOIN BaseDishStatisticsType with(nolock) ON BaseDish.StatisticsTypeID = BaseDishStatisticsType.UID " +
                                 "  WHERE OrderZhuoTaiDish.OrderID = '" + sqlOrderId + @"') as t GROUP BY StatisticsCode,StatisticsName order by StatisticsCode";
            // The current user's id is also quoted and escaped before it is put into its query.
            string userID = UserManager.CurrentUserID;

            string sqlSysGroupUser = "SELECT * FROM SysGroupUser with(nolock) WHERE UID='" + (userID ?? "").Replace("'", "''") + "'";


            // The header query runs first, and the remaining queries run only once the order is
            // known to exist.
            DataTable dtOrderInfo = ExecuteQuery(sqlOrderInfo);
            if (dtOrderInfo.Rows.Count <= 0)
            {
                return "";
            }

            // Only the first header row is used; the id is expected to match at most one order.
            DataRow dr = dtOrderInfo.Rows[0];

            // The dish table may later be replaced by the member-price recalculation, so every
            // later use reads the variable, not this first result.
            DataTable dtOrderZhuoTai = ExecuteQuery(sqlOrderZhuoTai);
            DataTable dtOrderZhuoTaiDish = ExecuteQuery(sqlOrderZhuoTaiDish);
            DataTable dtOrderZheKou = ExecuteQuery(sqlOrderZheKou);
            DataTable dtOrderJieSuan = ExecuteQuery(sqlOrderJieSuan);
            DataTable dtOrderZhuoTaiStatisticsType = null;
            // The statistics query runs only when its section will print; otherwise the table
            // stays null, and the statistics section checks for that.
            if (param.showStatisticsType)
            {
                dtOrderZhuoTaiStatisticsType = ExecuteQuery(sqlOrderZhuoTaiStatisticsType);
            }
            DataTable dtSysGroupUser = ExecuteQuery(sqlSysGroupUser);

            // Default discount label, replaced by the ZKName of the first discount row if any; the
            // loop breaks after one pass, so later rows never change it.
            string strZhekou = "折扣";

            for (int i = 0; i < dtOrderZheKou.Rows.Count; i++)
            {
                strZhekou = dtOrderZheKou.Rows[i]["ZKName"].ToString();
                break;
            }


            #region 拼接对账单
            // All receipt output accumulates here, and the same builder is passed to helper
            // methods that append their own sections.
            StringBuilder duiZhangDanText = new StringBuilder();

            // Logo at the top only when its position is "0"; the bottom logo uses "1" or null, so
            // a logo never prints twice.
            if (param.showLogo && param.showLogoPosition == "0")
            {
                duiZhangDanText.Append(PrintPic("logo.png", 1));
            }
            // SetPositionWelcome is called with "0" before the title, "1" after it and "2" near
            // the end, each placing the welcome text at that spot.
            SetPositionWelcome(duiZhangDanText, "0");
            SetTitle(duiZhangDanText, param);

            SetPositionWelcome(duiZhangDanText, @"1");


            duiZhangDanText.Append(PrintBlank());


            // Waiter name taken from the first table row whose WaiterName gives a non-empty
            // string.
            string servicePerson = "";

            string tables = "";
            // Table names are joined with commas, and the trailing comma is trimmed after the
            // loop, so tables A1 and A2 print as "A1,A2".
            for (int i = 0; i < dtOrderZhuoTai.Rows.Count; i++)
            {
                tables += dtOrderZhuoTai.Rows[i]["ZhuoTaiName"]?.ToString() + ",";
                if (string.IsNullOrEmpty(servicePerson))
                {
                    // A DBNull WaiterName passes the null check but gives "" from ToString, so
                    // servicePerson stays empty and the next row is tried.
                    servicePerson = object.Equals(dtOrderZhuoTai.Rows[i]["WaiterName"], null) ? "" : dtOrderZhuoTai.Rows[i]["WaiterName"].ToString();
                }
            }

            tables = tables.TrimEnd(',');
            // The table line uses the font number parsed from ztFont.
            int ztFonts = 3;
            int.TryParse(param.ztFont, out ztFonts);
            duiZhangDanText.Append(DanJu.GetPrintLine(tables, 1, ztFonts));
            duiZhangDanText.Append(PrintBlank());

            // Current user record, read only for the printer-name line.
            SysGroupUser suUser = UserManager.CurrentUser;
            // Dine-in orders print order code, waiter, guest count and open time; delivery orders
            // print the address block instead.
            if (!isWaiMai)
            {
                duiZhangDanText.Append(DanJu.GetPrintLine("账单号：" + dr["OrderCode"]?.ToString(), 0, 0));
                duiZhangDanText.Append(DanJu.GetPrintLine("服务员：" + servicePerson + " 人数：" + dr["TotalPeopleNum"]?.ToString(), 0, 0));
                if (param.showCanBie)
                {
                    // 餐别 is derived from the order's AddTime, passed to GetCanBieByAddTime as a
                    // sortable date-time string.
                    duiZhangDanText.Append(DanJu.GetPrintLine("餐别：" + GetCanBieByAddTime(Convert.ToDateTime(dr["AddTime"]).ToString("yyyy-MM-ddTHH:mm:ss")), 0, 0));
                }
                // The member name line needs the setting and a non-empty name; a DBNull name gives
                // "" and is skipped.
                if (param.showRelatedMemberInfo && !object.Equals(dr["MemberName"], null) && !string.IsNullOrEmpty(dr["MemberName"].ToString()))
                {
                    duiZhangDanText.Append(DanJu.GetPrintLine("会员名称：" + dr["MemberName"].ToString(), 0, 0));
                }
                if (param.showPrinter)
                {
                    duiZhangDanText.Append(DanJu.GetPrintLine("打印人:" + (object.Equals(suUser, null) ? "" : suUser.TrueName.Trim()), 0, 0));
                }
                // The direct cast requires AddTime to hold a DateTime value; DBNull would throw
                // here.
                duiZhangDanText.Append(DanJu.GetPrintLine("开台时间：" + ((DateTime)dr["AddTime"]).ToString("yyyy-MM-dd HH:mm:ss"), 0, 0));
            }
            else
            {
                // When no address row exists, the delivery header, order code included, is left
                // out entirely.
                string sqlWaiMaiAddress = "SELECT * FROM OrderWaiMaiAddress with(nolock) WHERE OrderId = '" + sqlOrderId + "'";
                DataTable dtWaiMaiAddress = ExecuteQuery(sqlWaiMaiAddress);
                if (dtWaiMaiAddress.Rows.Count > 0)
                {
                    DataRow drWaiMaiAddress = dtWaiMaiAddress.Rows[0];
                    duiZhangDanText.Append(DanJu.GetPrintLine("账单号：" + dr["OrderCode"]?.ToString(), 0, 0));
                    // Customer name, phone and address use the delivery title font normalised at
                    // the top of Generate.
                    duiZhangDanText.Append(DanJu.GetPrintLine("顾客：" + drWaiMaiAddress["LinkName"]?.ToString(), 0, Convert.ToInt32(param.selWMTitleFont)));
                    duiZhangDanText.Append(DanJu.GetPrintLine("联系电话：" + drWaiMaiAddress["LinkTel"]?.ToString(), 0, Convert.ToInt32(param.selWMTitleFont)));
                    duiZhangDanText.Append(DanJu.GetPrintLine("地址：" + drWaiMaiAddress["Address"]?.ToString(), 0, Convert.ToInt32(param.selWMTitleFont)));
                    // Replacing 'T' with a space lets a stored ISO-style value and a
                    // space-separated one parse the same way.
                    duiZhangDanText.Append(DanJu.GetPrintLine("预约时间：" + DateTime.Parse(drWaiMaiAddress["ArriveTime"].ToString().Replace("T", " ")).ToString("yyyy-MM-dd HH:mm:ss"), 0, 0));
                }
            }





            // Member prices are recalculated only when showHuiYuanJia is on, the order has no
            // discount rows, and HYZhekouForOrder is set. CalDishVipPrice then returns a new dish
            // table. Any exception leaves the original table and showCalHYPrice false, so member
            // totals and the saving reminder are skipped.
            bool isShowPriceForZheKou = param.showHuiYuanJia;
            bool showCalHYPrice = false;
            if (isShowPriceForZheKou)
            {
                if (dtOrderZheKou.Rows.Count <= 0)
                {
                    try
                    {
                        string hyzhekoufororder = Settings.GetSystemConfig("HYZhekouForOrder", "");
                        if (hyzhekoufororder != "")
                        {
                            //是否有固定会员折扣 用结算重新算
                            dtOrderZhuoTaiDish = CalDishVipPrice(hyzhekoufororder, dtOrderZhuoTaiDish);

                            showCalHYPrice = true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

            }

            //打印时间
            duiZhangDanText.Append(DanJu.GetPrintLine("打印时间：" + PrintTime.ToString("yyyy-MM-dd HH:mm:ss"), 0, 0));
            // Separator between the header and the dish section.
            duiZhangDanText.Append(PrintSeparatedLine());
            // These sums come from PrintDuiZhangDan58Dish and feed the member total, the
            // consumption total, the 未送单 line and the saving reminder.
            decimal sumHYMoney = 0;

            decimal sumYuanTotal = 0;

            decimal sumWeiSongDan = 0;
            #region 打印菜品
            // The two printer layouts differ only in header spacing and in the quantity column
            // width used inside PrintDuiZhangDan58Dish.
            if (DanJu.isAiBaoPrinter)
            {
                duiZhangDanText.Append(DanJu.GetPrintLine("品名              数量   金额", 0, 0));
                duiZhangDanText.Append(PrintSeparatedLine());
                // Grouping needs a type-name flag and selDishDisplay "1"; in every other case the
                // whole table is printed in one call.
                if (param.showDishTypeName || param.showDishStatisticsTypeName)
                {

                    if (param.selDishDisplay.Equals("1"))//按菜品类型分类打印
                    {
                        // Collects distinct group keys in the order rows first appear: DishTypeID
                        // when showDishTypeName is on, otherwise StatisticsTypeUID.
                        List<string> masterKeyList = new List<string>();
                        for (int i = 0; i < dtOrderZhuoTaiDish.Rows.Count; i++)
                        {

                            string DishTypeID = dtOrderZhuoTaiDish.Rows[i]["DishTypeID"].ToString();
                            string StatisticsTypeUID = dtOrderZhuoTaiDish.Rows[i]["StatisticsTypeUID"].ToString();
                            if (param.showDishTypeName && masterKeyList.IndexOf(DishTypeID) == -1)
                            {
                                masterKeyList.Add(DishTypeID);
                            }
                            else if (param.showDishStatisticsTypeName && masterKeyList.IndexOf(StatisticsTypeUID) == -1)
                            {
                                masterKeyList.Add(StatisticsTypeUID);
                            }
                        }

                        // Each group prints an optional header with its subtotal, then its dishes,
                        // and adds its three sums to the running totals.
                        for (int i = 0; i < masterKeyList.Count; i++)
                        {
                            DataRow[] drZhuoTaiDish;
                            if (param.showDishTypeName)
                            {
                                // The key sits inside a quoted DataTable filter literal, so its
                                // quotes are doubled; rows are sorted by DisplayOrder within the
                                // group.
                                drZhuoTaiDish = dtOrderZhuoTaiDish.Select("DishTypeID='" + masterKeyList[i].Replace("'", "''") + "'", "DisplayOrder asc");
                            }
                            else
                            {
                                drZhuoTaiDish = dtOrderZhuoTaiDish.Select("StatisticsTypeUID='" + masterKeyList[i].Replace("'", "''") + "'", "DisplayOrder asc");
                            }
                            // Clone copies only the schema, and ImportRow fills it with this
                            // group's rows, so the dish printer sees just one group.
                            DataTable tmpDataTable = dtOrderZhuoTaiDish.Clone();
                            for (int j = 0; j < drZhuoTaiDish.Length; j++)
                            {
                                tmpDataTable.ImportRow(drZhuoTaiDish[j]);
                            }
                            // JudgeIfPrintTypeNameForDZD decides from the group's rows, and the
                            // service-fee flag, whether a header line is printed.
                            if (JudgeIfPrintTypeNameForDZD(tmpDataTable, param.showServiceFee))
                            {
                                // The header text comes from the first row: TypeName when grouping
                                // by dish type, StatisticsName when grouping by statistics type.
                                string strDishTypeName = drZhuoTaiDish.Length == 0 ? "" : (param.showDishTypeName ? drZhuoTaiDish[0]["TypeName"].ToString() : drZhuoTaiDish[0]["StatisticsName"].ToString());
                                try
                                {
                                    decimal dcSumMoney = 0;
                                    if (param.showServiceFee)
                                    {
                                        // With service fee shown separately, rows named "服务费" are
                                        // left out of the subtotal. For example, 30 + 20 + a fee
                                        // row of 5 gives 50.
                                        dcSumMoney = drZhuoTaiDish.Where(p => p["DishName"].ToString() != "服务费").Sum(p => Convert.ToDecimal(p["DishTotalMoney"].ToString()));
                                    }
                                    else
                                    {
                                        dcSumMoney = drZhuoTaiDish.Sum(p => Convert.ToDecimal(p["DishTotalMoney"].ToString()));
                                    }
                                    // The header and subtotal are fitted into 24 units at the dish
                                    // font size read from selDishFont.
                                    duiZhangDanText.Append(DanJu.GetPrintLine(DishTypePrintToZhangDanText(strDishTypeName, 24, int.Parse(param.selDishFont), Formatter.DecimalFormatter(dcSumMoney)), 0, int.Parse(param.selDishFont)));
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteLog("对账单 菜品类型打印，错误原因:" + ex.ToString());
                                    duiZhangDanText.Append(DanJu.GetPrintLine("--" + strDishTypeName + "--", 0, int.Parse(param.selDishFont)));
                                }
                            }
                            // Group results are added with +=, because each group covers only part
                            // of the table.
                            Dictionary<string, decimal> resultDictionary = PrintDuiZhangDan58Dish(tmpDataTable, duiZhangDanText, isShowPriceForZheKou, showCalHYPrice);
                            sumHYMoney += resultDictionary["sumHYMoney"];
                            sumYuanTotal += resultDictionary["sumYuanTotal"];
                            sumWeiSongDan += resultDictionary["sumWeiSongDan"];

                        }
                    }
                    else
                    {

                        // A single call covers the whole table, so its sums are assigned directly.
                        Dictionary<string, decimal> resultDictionary = PrintDuiZhangDan58Dish(dtOrderZhuoTaiDish, duiZhangDanText, isShowPriceForZheKou, showCalHYPrice);
                        sumHYMoney = resultDictionary["sumHYMoney"];
                        sumYuanTotal = resultDictionary["sumYuanTotal"];
                        sumWeiSongDan = resultDictionary["sumWeiSongDan"];
                    }
                }
                else
                {

                    Dictionary<string, decimal> resultDictionary = PrintDuiZhangDan58Dish(dtOrderZhuoTaiDish, duiZhangDanText, isShowPriceForZheKou, showCalHYPrice);
                    sumHYMoney = resultDictionary["sumHYMoney"];
                    sumYuanTotal = resultDictionary["sumYuanTotal"];
                    sumWeiSongDan = resultDictionary["sumWeiSongDan"];
                }
            }
            else
            {
                // Same grouping logic as the branch above; only the column header spacing differs
                // here.
                duiZhangDanText.Append(DanJu.GetPrintLine("品名                数量    金额", 0, 0));
                duiZhangDanText.Append(PrintSeparatedLine());
                if (param.showDishTypeName || param.showDishStatisticsTypeName)
                {

                    // Grouping applies only when selDishDisplay is "1", exactly as in the other
                    // printer branch.
                    if (param.selDishDisplay.Equals("1"))//按菜品类型分类打印
                    {
                        List<string> masterKeyList = new List<string>();
                        for (int i = 0; i < dtOrderZhuoTaiDish.Rows.Count; i++)
                        {

                            string DishTypeID = dtOrderZhuoTaiDish.Rows[i]["DishTypeID"].ToString();
                            string StatisticsTypeUID = dtOrderZhuoTaiDish.Rows[i]["StatisticsTypeUID"].ToString();

                            if (param.showDishTypeName && masterKeyList.IndexOf(DishTypeID) == -1)
                            {
                                masterKeyList.Add(DishTypeID);
                            }
                            else if (param.showDishStatisticsTypeName && masterKeyList.IndexOf(StatisticsTypeUID) == -1)
                            {
                                masterKeyList.Add(StatisticsTypeUID);
                            }
                        }

                        // Per-group header, subtotal and dish output, identical to the other
                        // printer branch.
                        for (int i = 0; i < masterKeyList.Count; i++)
                        {
                            DataRow[] drZhuoTaiDish;
                            if (param.showDishTypeName)
                            {
                                drZhuoTaiDish = dtOrderZhuoTaiDish.Select("DishTypeID='" + masterKeyList[i].Replace("'", "''") + "'", "DisplayOrder asc");
                            }
                            else
                            {
                                drZhuoTaiDish = dtOrderZhuoTaiDish.Select("StatisticsTypeUID='" + masterKeyList[i].Replace("'", "''") + "'", "DisplayOrder asc");
                            }
                            DataTable tmpDataTable = dtOrderZhuoTaiDish.Clone();
                            for (int j = 0; j < drZhuoTaiDish.Length; j++)
                            {
                                tmpDataTable.ImportRow(drZhuoTaiDish[j]);
                            }
                            if (JudgeIfPrintTypeNameForDZD(tmpDataTable, param.showServiceFee))
                            {
                                string strDishTypeName = drZhuoTaiDish.Length == 0 ? "" : (param.showDishTypeName ? drZhuoTaiDish[0]["TypeName"].ToString() : drZhuoTaiDish[0]["StatisticsName"].ToString());
                                try
                                {
                                    decimal dcSumMoney = 0;
                                    if (param.showServiceFee)
                                    {
                                        dcSumMoney = drZhuoTaiDish.Where(p => p["DishName"].ToString() != "服务费").Sum(p => Convert.ToDecimal(p["DishTotalMoney"].ToString()));
                                    }
                                    else
                                    {
                                        dcSumMoney = drZhuoTaiDish.Sum(p => Convert.ToDecimal(p["DishTotalMoney"].ToString()));
                                    }
                                    duiZhangDanText.Append(DanJu.GetPrintLine(DishTypePrintToZhangDanText(
                                    strDishTypeName, 24, int.Parse(param.selDishFont), Formatter.DecimalFormatter(dcSumMoney)), 0, int.Parse(param.selDishFont)));
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteLog("对账单 菜品类型打印，错误原因:" + ex.ToString());
                                    duiZhangDanText.Append(DanJu.GetPrintLine("--" + strDishTypeName + "--", 0, int.Parse(param.selDishFont)));
                                }
                            }
                            // Group sums are added, as in the other branch.
                            Dictionary<string, decimal> resultDictionary = PrintDuiZhangDan58Dish(tmpDataTable, duiZhangDanText, isShowPriceForZheKou, showCalHYPrice);
                            sumHYMoney += resultDictionary["sumHYMoney"];
                            sumYuanTotal += resultDictionary["sumYuanTotal"];
                            sumWeiSongDan += resultDictionary["sumWeiSongDan"];

                        }
                    }
                    else
                    {

                        // Whole-table call; its sums are assigned directly.
                        Dictionary<string, decimal> resultDictionary = PrintDuiZhangDan58Dish(dtOrderZhuoTaiDish, duiZhangDanText, isShowPriceForZheKou, showCalHYPrice);
                        sumHYMoney = resultDictionary["sumHYMoney"];
                        sumYuanTotal = resultDictionary["sumYuanTotal"];
                        sumWeiSongDan = resultDictionary["sumWeiSongDan"];
                    }
                }
                else
                {

                    Dictionary<string, decimal> resultDictionary = PrintDuiZhangDan58Dish(dtOrderZhuoTaiDish, duiZhangDanText, isShowPriceForZheKou, showCalHYPrice);
                    sumHYMoney = resultDictionary["sumHYMoney"];
                    sumYuanTotal = resultDictionary["sumYuanTotal"];
                    sumWeiSongDan = resultDictionary["sumWeiSongDan"];
                }
            }
            #endregion 打印菜品

            // Total quantity is summed over every row of the dish table, including rows with
            // DishNum 0 that the dish printer skips. Rows named "服务费" are excluded only when the
            // service fee is shown separately; for example, 2 + 1 + a fee row of 1 gives 3.
            if (param.showDishTotalNum)
            {//是否打印菜品数量合计
                duiZhangDanText.Append(PrintSeparatedLine());
                decimal dishTotalNum = 0;

                for (int i = 0; i < dtOrderZhuoTaiDish.Rows.Count; i++)
                {
                    if (!param.showServiceFee || !"服务费".Equals(dtOrderZhuoTaiDish.Rows[i]["DishName"].ToString().Trim()))
                    {
                        dishTotalNum += decimal.Parse(dtOrderZhuoTaiDish.Rows[i]["DishNum"].ToString());
                    }
                }

                duiZhangDanText.Append(DanJu.GetPrintLine("数量合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(dishTotalNum), 10, 0), 2, 1));
            }

            // WriteTuiCaiInfo reports whether refund lines were written, and that result is passed
            // on to the detailed refund section.
            if (param.showTuiCai)
            {//是否打印退菜信息
                bool isTuiCai = WriteTuiCaiInfo(dtOrderZhuoTaiDish, duiZhangDanText);
                WriteTuiCaiInfoForDetail(duiZhangDanText, orderid, false, isTuiCai);
            }

            // The gift total returned here can be added to the consumption total below.
            decimal sumZengSong = WriteZengSongInfo(dtOrderZhuoTaiDish, duiZhangDanText);

            duiZhangDanText.Append(PrintSeparatedLine());

            // The member price total prints only when member prices were actually recalculated.
            if (showCalHYPrice)
            {
                duiZhangDanText.Append(DanJu.GetPrintLine("会员价合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(sumHYMoney), 10, 0), 2, 1));
            }

            // The shown total starts from OrderShiJiMoney when showConsumptionTotal is on, or from
            // the dish sum otherwise, and adds the gift total if showConsumptionTotalAddZSMoney is
            // on. For example, a dish sum of 100 with 20 in gifts gives 120.
            decimal sumShowPrice = 0m;
            if (param.showConsumptionTotalAddZSMoney)
            {
                if (param.showConsumptionTotal)
                {
                    sumShowPrice = decimal.Parse(dr["OrderShiJiMoney"].ToString()) + sumZengSong;
                }
                else
                {
                    sumShowPrice = sumYuanTotal + sumZengSong;
                }
            }
            else
            {
                if (param.showConsumptionTotal)
                {
                    sumShowPrice = decimal.Parse(dr["OrderShiJiMoney"].ToString());
                }
                else
                {
                    sumShowPrice = sumYuanTotal;
                }
            }
            // The service fee is taken out of the shown total for the 品项合计 line: 120 with a fee of
            // 10 prints 110 and then the fee of 10.
            if (param.showServiceFee)
            {
                decimal totalFwÓfei = CalculateServiceFee(dtOrderZhuoTaiDish);
                duiZhangDanText.Append(DanJu.GetPrintLine("品项合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(sumShowPrice - totalFwÓfei), 10, 0), 2, 1));
                duiZhangDanText.Append(DanJu.GetPrintLine("服务费:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(totalFwÓfei), 10, 1), 2, 1));
            }
            // The consumption total always prints, with or without the service fee split.
            duiZhangDanText.Append(DanJu.GetPrintLine("消费合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(sumShowPrice), 10, 1), 2, 1));

            // Element 0 of this result is ready-made text, printed near the end of the discount
            // block; element 1 is the single-item discount amount, parsed and negated below.
            List<string> danXiangZheKouResult = DanXiangZheKou(orderid, 58);

            // A null showYouHuiInfoDetail counts as true, so detail lines print unless the flag is
            // explicitly false.
            param.showYouHuiInfoDetail = object.Equals(param.showYouHuiInfoDetail, null) || param.showYouHuiInfoDetail;
            //优惠金额
            if (param.showYouHuiInfo && (decimal.Parse(dr["OrderZheKouMoney"].ToString()) + decimal.Parse(dr["OrderYouMianMoney"].ToString()) + decimal.Parse(dr["OrderMoLingMoney"].ToString())) > 0)
            {
                // The discount block needs showYouHuiInfo and a positive sum of discount, 优免 and
                // 抹零. For example, 10 + 0 + (-0.5) = 9.5 prints the block.
                duiZhangDanText.Append(PrintSeparatedLine());
                duiZhangDanText.Append(DanJu.GetPrintLine("优惠金额", 0, 0));
                if (param.showYouHuiInfoDetail)
                {
                    // With order-level discount rows, the order discount prints under the first
                    // discount's name, and the single-item part can be shown as a subset of it.
                    if (dtOrderZheKou.Rows.Count > 0)
                    {
                        if (decimal.Parse(dr["OrderZheKouMoney"].ToString()) != 0)
                        {
                            duiZhangDanText.Append(DanJu.GetPrintLine(strZhekou + ":" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-decimal.Parse(dr["OrderZheKouMoney"].ToString())), 10, 0), 2, 0));
                        }

                        if (param.showItemDiscount && danXiangZheKouResult.Count > 0)
                        {
                            duiZhangDanText.Append(DanJu.GetPrintLine("(其中单品折扣:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-decimal.Parse(danXiangZheKouResult[1])) + ")", 10, 0), 2, 0));
                        }
                    }
                    else
                    {
                        // Without order-level discounts, the single-item discount prints on its
                        // own line.
                        if (danXiangZheKouResult.Count > 0)
                        {
                            duiZhangDanText.Append(DanJu.GetPrintLine("单品折扣:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-decimal.Parse(danXiangZheKouResult[1])), 10, 0), 2, 0));
                        }
                    }
                    // ShiTeJiaZheKou is told whether order-level discount rows exist.
                    ShiTeJiaZheKou(duiZhangDanText, orderid, 58, (dtOrderZheKou.Rows.Count > 0));
                    // 优免 prints only when positive, negated so it reads as a deduction.
                    if (decimal.Parse(dr["OrderYouMianMoney"].ToString()) > 0)
                    {
                        duiZhangDanText.Append(DanJu.GetPrintLine("优免:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-decimal.Parse(dr["OrderYouMianMoney"].ToString())), 10, 0), 2, 0));
                    }
                    // Index 0 of this result is appended as ready-made text.
                    List<string> yhinfo = DanXiangZheKou(orderid, 58);
                    if (yhinfo.Count > 0)
                    {
                        duiZhangDanText.Append(yhinfo[0]);
                    }
                    // A positive 抹零 amount prints under "抹零" and a negative one under "四舍五入", each
                    // with its sign flipped. The 合计 line then includes 抹零; when showMoLingMoney is
                    // off, the total below leaves it out.
                    if (param.showMoLingMoney)
                    {
                        if (decimal.Parse(dr["OrderMoLingMoney"].ToString()) > 0)
                        {
                            duiZhangDanText.Append(DanJu.GetPrintLine("抹零:" + FixLeftStringLength(Formatter.DecimalFormatter(-decimal.Parse(dr["OrderMoLingMoney"].ToString())), 10, 0), 2, 0));
                        }
                        else if (decimal.Parse(dr["OrderMoLingMoney"].ToString()) < 0)
                        {
                            duiZhangDanText.Append(DanJu.GetPrintLine("四舍五入:" + FixLeftStringLength(Formatter.DecimalFormatter(-decimal.Parse(dr["OrderMoLingMoney"].ToString())), 10, 0), 2, 0));
                        }
                        duiZhangDanText.Append(DanJu.GetPrintLine("合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-(decimal.Parse(dr["OrderZheKouMoney"].ToString()) + decimal.Parse(dr["OrderYouMianMoney"].ToString()) + decimal.Parse(dr["OrderMoLingMoney"].ToString()))), 10, 0), 2, 1));
                    }
                    else
                    {
                        duiZhangDanText.Append(DanJu.GetPrintLine("合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-(decimal.Parse(dr["OrderZheKouMoney"].ToString()) + decimal.Parse(dr["OrderYouMianMoney"].ToString()))), 10, 0), 2, 1));
                    }
                }
                else
                {
                    // Without detail lines, the total still includes 抹零, whatever showMoLingMoney
                    // says.
                    duiZhangDanText.Append(DanJu.GetPrintLine("合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-(decimal.Parse(dr["OrderZheKouMoney"].ToString()) + decimal.Parse(dr["OrderYouMianMoney"].ToString()) + decimal.Parse(dr["OrderMoLingMoney"].ToString()))), 10, 0), 2, 1));
                }

            }

            // The single-item discount text depends only on showItemDiscount and a non-empty
            // result, so it can print even when the discount block was skipped.
            if (param.showItemDiscount && danXiangZheKouResult.Count > 0)
            {
                duiZhangDanText.Append(danXiangZheKouResult[0]);
            }

            //统计类型打印
            if (param.showStatisticsType && !object.Equals(dtOrderZhuoTaiStatisticsType, null) && dtOrderZhuoTaiStatisticsType.Rows.Count > 0)
            {
                // Lists each statistics type's dish money and ends with the sum of all of them.
                duiZhangDanText.Append(PrintSeparatedLine());
                duiZhangDanText.Append(DanJu.GetPrintLine("统计类型", 0, 0));

                decimal sumTotalMoney = 0m;
                foreach (DataRow drOrderZhuoTaiStatisticsType in dtOrderZhuoTaiStatisticsType.Rows)
                {
                    sumTotalMoney += decimal.Parse(drOrderZhuoTaiStatisticsType["DishTotalMoney"].ToString());
                    duiZhangDanText.Append(DanJu.GetPrintLine(drOrderZhuoTaiStatisticsType["StatisticsName"].ToString() + ":" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(drOrderZhuoTaiStatisticsType["DishTotalMoney"].ToString())), 10, 0), 2, 0));
                }
                duiZhangDanText.Append(DanJu.GetPrintLine("合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(sumTotalMoney), 10, 0), 2, 1));
            }

            // Paid money is summed in both branches below, so the 还需支付 line works even when
            // payment lines are hidden.
            decimal sumShiShouMoney = 0m;
            //支付方式
            if (param.showPayManner)
            {
                if (dtOrderJieSuan.Rows.Count > 0)
                {
                    duiZhangDanText.Append(PrintSeparatedLine());

                    duiZhangDanText.Append(
                        DanJu.GetPrintLine("支付方式", 0, 0));
                    for (int i = 0; i < dtOrderJieSuan.Rows.Count; i++)
                    {
                        DataRow drOrderJieSuan = dtOrderJieSuan.Rows[i];
                        sumShiShouMoney += decimal.Parse(drOrderJieSuan["ShiShouMoney"].ToString());

                        // Cash rows print the received amount and the change (negated); all other
                        // rows print ShiShouMoney, possibly with card or coupon detail. For
                        // example, 100 received with 12 change prints 100 and -12, while the sum
                        // adds ShiShouMoney.
                        if (!IsSpecialPayMannerInclude(drOrderJieSuan["CWKMID"].ToString().Trim(), "现金"))
                        {
                            string cwkmId = drOrderJieSuan["CWKMID"].ToString().Trim();
                            // Member card rows decode Memo3 from Base64 into a JSON dictionary and
                            // show its cardNo. A DBNull Memo3 passes the null check but gives ""
                            // and falls to a later branch. A decoding failure prints nothing for
                            // that row, though its money is already in the sum.
                            if (IsSpecialPayMannerInclude(cwkmId, "会员卡") && drOrderJieSuan["Memo3"] != null && drOrderJieSuan["Memo3"].ToString().Trim() != "")
                            {
                                try
                                {
                                    Dictionary<string, object> memberCardPay = JsonTool.ToDictionary(EncryptorManager.DecodeBase64(drOrderJieSuan["Memo3"].ToString().Trim()));
                                    if (!object.Equals(memberCardPay, null))
                                    {
                                        duiZhangDanText.Append(DanJu.GetPrintLine(drOrderJieSuan["CWKMName"]?.ToString() + "(" + memberCardPay["cardNo"].ToString() + "):" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(drOrderJieSuan["ShiShouMoney"].ToString())), 10, 0), 2, 0));
                                    }
                                }
                                catch (Exception)
                                {
                                    //解析有异常啥也不输出
                                }
                            }
                            else if (IsSpecialPayManner(cwkmId, "抵用券") && drOrderJieSuan["Memo1"] != null && drOrderJieSuan["Memo1"].ToString().Trim() != "")
                            {
                                // Voucher rows show the count stored in Memo1 next to the payment
                                // name.
                                duiZhangDanText.Append(DanJu.GetPrintLine(drOrderJieSuan["CWKMName"]?.ToString() + "(" + drOrderJieSuan["Memo1"]?.ToString() + "张):" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(drOrderJieSuan["ShiShouMoney"].ToString())), 10, 0), 2, 0));
                            }
                            else if (IsSpecialPayManner(cwkmId, "优惠券") && drOrderJieSuan["Memo3"] != null && drOrderJieSuan["Memo3"].ToString().Trim() != "")
                            {
                                // Coupon rows decode Memo3 the same way, show usecount, and label
                                // the line with the converted coupon type when showYHQType is on,
                                // otherwise with CWKMName.
                                try
                                {
                                    Dictionary<string, object> memberCardPay = JsonTool.ToDictionary(EncryptorManager.DecodeBase64(drOrderJieSuan["Memo3"].ToString().Trim()));
                                    if (!object.Equals(memberCardPay, null))
                                    {
                                        if(param.showYHQType)
                                        {
                                            duiZhangDanText.Append(DanJu.GetPrintLine(CommonConvertMethod.QuanNameConvertToChineseName(memberCardPay["type"].ToString()) + "(" + memberCardPay["usecount"].ToString() + "张):" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(drOrderJieSuan["ShiShouMoney"].ToString())), 10, 0), 2, 0));

                                        }
                                        else
                                        {
                                            duiZhangDanText.Append(DanJu.GetPrintLine(drOrderJieSuan["CWKMName"]?.ToString() + "(" + memberCardPay["usecount"].ToString() + "张):" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(drOrderJieSuan["ShiShouMoney"].ToString())), 10, 0), 2, 0));

                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    //解析有异常啥也不输出
                                }
                            }
                            else
                            {
                                // Any other payment prints its name and ShiShouMoney.
                                duiZhangDanText.Append(DanJu.GetPrintLine(drOrderJieSuan["CWKMName"]?.ToString() + ":" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(drOrderJieSuan["ShiShouMoney"].ToString())), 10, 0), 2, 0));
                            }
                        }
                        else
                        {
                            duiZhangDanText.Append(DanJu.GetPrintLine(drOrderJieSuan["CWKMName"]?.ToString() + ":" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(drOrderJieSuan["ShouDaoMoney"].ToString())), 10, 0), 2, 0));
                            duiZhangDanText.Append(DanJu.GetPrintLine("找零:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-decimal.Parse(drOrderJieSuan["ZhaoLingMoney"].ToString())), 10, 0), 2, 0));
                        }

                    }
                    // The payment total equals the sum of ShiShouMoney over all valid settlement
                    // rows, including rows whose detail line was skipped.
                    duiZhangDanText.Append(DanJu.GetPrintLine("合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(sumShiShouMoney), 10, 0), 2, 1));
                }
            }
            else
            {
                // With payment lines hidden, the paid sum is still built for the 还需支付 line.
                for (int i = 0; i < dtOrderJieSuan.Rows.Count; i++)
                {
                    DataRow drOrderJieSuan = dtOrderJieSuan.Rows[i];
                    sumShiShouMoney += decimal.Parse(drOrderJieSuan["ShiShouMoney"].ToString());
                }
            }

            //打印实付款
            if (param.showPaidInfo)
            {
                duiZhangDanText.Append(PrintSeparatedLine());
                // Each line prints only when its amount, passed through CommonTool.HandleNum, is
                // non-zero. 还需支付 is OrderShiJiMoney minus what was paid: 100 due with 60 paid
                // prints 40.
                if (CommonTool.HandleNum(decimal.Parse(dr["OrderShiJiMoney"].ToString()), 2, 0) != 0)
                {
                    duiZhangDanText.Append(DanJu.GetPrintLine("应付金额:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(dr["OrderShiJiMoney"].ToString())), 10, 0), 2, 1));
                }
                if (CommonTool.HandleNum(sumShiShouMoney, 2, 0) != 0)
                {
                    duiZhangDanText.Append(DanJu.GetPrintLine("还需支付:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(dr["OrderShiJiMoney"].ToString()) - sumShiShouMoney), 10, 0), 2, 1));
                }
                if (CommonTool.HandleNum(sumWeiSongDan, 2, 0) != 0)
                {
                    duiZhangDanText.Append(DanJu.GetPrintLine("未送单:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(sumWeiSongDan), 10, 0), 2, 1));
                }
            }

            //打印备注
            if (param.showRemark && !object.Equals(dr["OrderDesc"], null) && !string.IsNullOrEmpty(dr["OrderDesc"].ToString()))
            {
                // The remark is printed with its line breaks removed, at the remark font size.
                duiZhangDanText.Append(PrintBlank());
                duiZhangDanText.Append(DanJu.GetPrintLine("备注:" + RemoveNewlineSymbol(dr["OrderDesc"].ToString()), 0, selRemarkFontSize));


            }

            // The reminder heading prints when either the member-saving message or the discount
            // statistics will follow, so this condition mirrors the two checks below.
            if ((showCalHYPrice && param.showHuiYuanJiaChaJia && sumYuanTotal - sumHYMoney > 0) || param.showYouHuiStatistics)
            {
                duiZhangDanText.Append(PrintBlank());
                duiZhangDanText.Append(DanJu.GetPrintLine("-----温馨提示-----", 1, 0));
            }

            //优惠统计打印
            if (param.showYouHuiStatistics)
            {
                // Discount statistics are appended by CalculateDiscountAmountForDZD from the order
                // id.
                CalculateDiscountAmountForDZD(duiZhangDanText, orderid);
            }

            //桌位最低消费打印
            if (param.showTableMinConsume)
            {
                // The table minimum-consumption text follows, and it is not part of the heading
                // condition above.
                CalculateTableMinConsume(duiZhangDanText, orderid);
            }

            if (showCalHYPrice && param.showHuiYuanJiaChaJia && sumYuanTotal - sumHYMoney > 0)
            {
                // The saving is the original dish total minus the member total: 120 - 105 prints
                // 15.00 (the exact text depends on Formatter).
                duiZhangDanText.Append(DanJu.GetPrintLine("邀请您成为会员,本次可以节省" + Formatter.DecimalMoneyFormatter(sumYuanTotal - sumHYMoney) + "元", 0, 1));
            }

            // Welcome text at position "2", after all totals and reminders.
            SetPositionWelcome(duiZhangDanText, "2");

            if (param.showLogo)
            {
                // The bottom logo prints for position "1" or an unset position.
                if (param.showLogoPosition == "1" || object.Equals(param.showLogoPosition, null))
                {
                    duiZhangDanText.Append(PrintPic("logo.png", 1));
                }
            }
            if (param.showQrcode)
            {
                duiZhangDanText.Append(PrintPic("公众号.png", 1));
            }

            //打印台位付款二维码
            if (param.showZTPayCode)
            {
                // The pay code type defaults to "0" and is written back to param. Types "0" to "2"
                // pick different pages, and "3" builds its page from the local Belong setting.
                // With type "3" and no Belong value, or with any other type, only the "扫我付款"
                // heading prints. The URL carries key|value pairs joined by '^', and the table id
                // comes from the first table row or is empty.
                duiZhangDanText.Append(DanJu.GetPrintLine("扫我付款", 1, 0));
                param.showZTPayCodeType = param.showZTPayCodeType == null ? "0" : param.showZTPayCodeType;
                if (param.showZTPayCodeType.Equals("0"))
                {
                    duiZhangDanText.Append(PrintQrCode(Settings.WeiXinUrl + "/Stage/DishTransfer.html?GroupID|" + UserManager.CurrentGroupID.ToString() +
                    "^StoreID|" + UserManager.CurrentStoreID.ToString() + "^ZhuoTaiUID|" + (dtOrderZhuoTai.Rows.Count > 0 ? dtOrderZhuoTai.Rows[0]["ZhuoTaiID"].ToString() : ""), 1));
                }
                else if (param.showZTPayCodeType.Equals("1"))
                {
                    duiZhangDanText.Append(PrintQrCode(Settings.WeiXinUrl + "/Stage/OrderZhuoTaiPay.html?GroupID|" + UserManager.CurrentGroupID.ToString() +
                    "^StoreID|" + UserManager.CurrentStoreID.ToString() + "^ZhuoTaiUID|" + (dtOrderZhuoTai.Rows.Count > 0 ? dtOrderZhuoTai.Rows[0]["ZhuoTaiID"].ToString() : ""), 1));
                }
                else if (param.showZTPayCodeType.Equals("2"))
                {
                    duiZhangDanText.Append(PrintQrCode(Settings.WeiXinUrl + "/Stage/MiniTransfer.html?GroupID|" + UserManager.CurrentGroupID.ToString() +
                    "^StoreID|" + UserManager.CurrentStoreID.ToString() + "^ZhuoTaiUID|" + (dtOrderZhuoTai.Rows.Count > 0 ? dtOrderZhuoTai.Rows[0]["ZhuoTaiID"].ToString() : ""), 1));
                }
                else if (param.showZTPayCodeType.Equals("3"))
                {
                    string belong = Settings.GetLocalParamValue("Belong", "");
                    if(!string.IsNullOrEmpty(belong))
                    {
                        duiZhangDanText.Append(PrintQrCode(Settings.WeiXinUrl + "/Stage/Aggregate/"+ belong + ".html?GroupID|" + UserManager.CurrentGroupID.ToString() +
                        "^StoreID|" + UserManager.CurrentStoreID.ToString() + "^ZhuoTaiUID|" + (dtOrderZhuoTai.Rows.Count > 0 ? dtOrderZhuoTai.Rows[0]["ZhuoTaiID"].ToString() : "")+ "^IsWaiMai|0^belong|"+ belong, 1));
                    }
                }
            }

            // Delivery receipts add the secure-card image when the system setting
            // IsPrintSecureCard is "1".
            if (isWaiMai && Settings.GetSystemConfig("IsPrintSecureCard", "0").Equals("1"))
            {
                duiZhangDanText.Append(PrintPic("58axk.bmp", 1));
            }
            // The print count is recorded on every call, even when it is not shown; the returned
            // number is printed only if showPrintCount is on.
            int printNum = RememberPrintCount(2, orderid, "", "", "", "");
            if (param.showPrintCount)
            {
                duiZhangDanText.Append(DanJu.GetPrintLine("第" + printNum.ToString() + "次打印", 1, 0));
            }
            // The cut command comes last, so nothing should be appended after it.
            duiZhangDanText.Append(PrintCutPage());
            #endregion

            return duiZhangDanText.ToString();
        }

        /// <summary>
        /// Writes the dish lines of the given table into duiZhangDanText and returns the three sums
        /// under fixed keys ("sumHYMoney", "sumYuanTotal", "sumWeiSongDan") that Generate reads by
        /// name. The two printer branches run the same steps; only the quantity column width
        /// differs.
        /// </summary>
        private Dictionary<string, decimal> PrintDuiZhangDan58Dish(DataTable dtOrderZhuoTaiDish, StringBuilder duiZhangDanText,
         bool isShowPriceForZheKou, bool showCalHYPrice)
        {
            // Sums start at zero on every call; Generate decides whether to add them to a running
            // total or assign them directly.
            decimal sumHYMoney = 0;

            decimal sumYuanTotal = 0;

            decimal sumWeiSongDan = 0;

            if (DanJu.isAiBaoPrinter)
            {
                for (int k = 0; k < dtOrderZhuoTaiDish.Rows.Count; k++)
                {
                    DataRow dataRow = dtOrderZhuoTaiDish.Rows[k];
                    // Rows with DishNum 0 or less are skipped entirely: no output and no
                    // contribution to any sum.
                    if (decimal.Parse(dataRow["DishNum"].ToString()) <= 0)
                    {
                        continue;
                    }
                    // Side-dish money enters only the member-price sum.
                    decimal dishTotalPeiCaiMoney = GetPeiCaiMoneyForDuiZhangDan(dataRow);
                    // Service fee rows go into the original and unsent totals but print no dish
                    // line; Generate shows the fee in its totals block.
                    if (param.showServiceFee && "服务费".Equals(dataRow["DishName"].ToString().Trim()))
                    {

                        sumYuanTotal += decimal.Parse(dataRow["DishTotalMoney"].ToString());
                        if (dataRow["DishStatusID"].ToString().Equals("0"))
                        {
                            sumWeiSongDan += decimal.Parse(dataRow["DishTotalMoney"].ToString());
                        }


                        // `&` on two bools gives the same result as `&&`, evaluating both sides.
                        // The member sum adds VIP price times quantity, plus 做法 money, plus
                        // side-dish money; for example 12 × 2 + 3 + 5 = 32.
                        if (isShowPriceForZheKou & showCalHYPrice)
                        {

                            sumHYMoney += Convert.ToDecimal(dataRow["DishVIPPrice"].ToString()) *
                                              Convert.ToDecimal(dataRow["DishNum"].ToString()) + Convert.ToDecimal(dataRow["DishZuoFaMoney"].ToString()) + dishTotalPeiCaiMoney;

                        }
                        continue;
                    }
                    string strDishName;
                    // Markers are prepended in order: "(套)" for packages, then "(特)" for
                    // special-price dishes, then "↓" when the dish discount is positive. A
                    // discounted special package A therefore prints as "↓(特)(套)A".
                    if (Com.Dalvedex.Common.CommonTool.ConvertToBool(dataRow["IsPackage"]))
                    {
                        strDishName = "(套)" + dataRow["DishName"].ToString().Trim();
                    }
                    else
                    {
                        strDishName = dataRow["DishName"].ToString().Trim();
                    }
                    if (Com.Dalvedex.Common.CommonTool.ConvertToBool(dataRow["IsTeJia"]))
                    {
                        strDishName = "(特)" + strDishName;
                    }
                    if (decimal.Parse(dataRow["DishZheKouMoney"].ToString()) > 0)
                    {
                        strDishName = "↓" + strDishName;
                    }

                    // 做法 and 口味 are appended after commas only when the matching setting is on, so
                    // they can push the name past the one-line limit.
                    if (!object.Equals(dataRow["ZuoFaNames"], null) && !string.IsNullOrEmpty(dataRow["ZuoFaNames"].ToString().Trim()) && param.showZuoFa)
                    {//做法
                        strDishName += "," + dataRow["ZuoFaNames"].ToString().Trim();
                    }
                    if (!object.Equals(dataRow["KouWeiNames"], null) && !string.IsNullOrEmpty(dataRow["KouWeiNames"].ToString().Trim()) && param.showKouWei)
                    {//口味
                        strDishName += "," + dataRow["KouWeiNames"].ToString().Trim();
                    }


                    if (isShowPriceForZheKou & showCalHYPrice)
                    {

                        sumHYMoney += Convert.ToDecimal(dataRow["DishVIPPrice"].ToString()) *
                                          Convert.ToDecimal(dataRow["DishNum"].ToString()) + Convert.ToDecimal(dataRow["DishZuoFaMoney"].ToString()) + dishTotalPeiCaiMoney;

                    }
                    // A name of up to 16 width units shares a line with quantity (6 wide,
                    // right-aligned) and money (7 wide). A longer name gets its own line, followed
                    // by 16 blank units and then the same columns.
                    if (GetStrLength(strDishName, 1) <= 16)//默认58mm版一行能打印16个中文 1个英文
                    {
                        string strDishInfo =
                            FixStringLength(strDishName, 16, 0) +
                            FixLeftStringLength(GetUnitFormatter(decimal.Parse(dataRow["DishNum"].ToString()), dataRow["UnitName"].ToString()) + dataRow["UnitName"].ToString(), 6, 0) + FixLeftStringLength(
                                Formatter.DecimalFormatter(decimal.Parse(dataRow["DishTotalMoney"].ToString())), 7, 0);

                        duiZhangDanText.Append(DanJu.GetPrintLine(strDishInfo, 0, 0));
                        // The dish Memo prints under the dish only when IsHandleDishData allows it
                        // and the memo is not empty.
                        if (IsHandleDishData() && !object.Equals(null, dataRow["Memo"]) && !string.IsNullOrEmpty(dataRow["Memo"].ToString().Trim()))
                        {
                            duiZhangDanText.Append(DanJu.GetPrintLine(dataRow["Memo"].ToString().Trim(), 0, 0));
                        }
                    }
                    else
                    {
                        duiZhangDanText.Append(DanJu.GetPrintLine(strDishName, 0, 0));
                        string strDishInfo =
                           FixStringLength(" ", 16, 0) +
                           FixLeftStringLength(GetUnitFormatter(decimal.Parse(dataRow["DishNum"].ToString()), dataRow["UnitName"].ToString()) + dataRow["UnitName"].ToString(), 6, 0) + FixLeftStringLength(
                               Formatter.DecimalFormatter(decimal.Parse(dataRow["DishTotalMoney"].ToString())), 7, 0);

                        duiZhangDanText.Append(DanJu.GetPrintLine(strDishInfo, 0, 0));
                        if (IsHandleDishData() && !object.Equals(null, dataRow["Memo"]) && !string.IsNullOrEmpty(dataRow["Memo"].ToString().Trim()))
                        {
                            duiZhangDanText.Append(DanJu.GetPrintLine(dataRow["Memo"].ToString().Trim(), 0, 0));
                        }
                    }
                    // Memo6 holds comma-separated side-dish names; each non-empty entry prints as
                    // its own "(配)" line at the dish font size.
                    string peiCaiText = "";
                    if (!object.Equals(dataRow["Memo6"], null) && !string.IsNullOrEmpty(dataRow["Memo6"].ToString().Trim()))
                    {//配菜
                        peiCaiText = dataRow["Memo6"].ToString().Trim();
                    }

                    if (!string.IsNullOrEmpty(peiCaiText))
                    {
                        var listPeiCaiText = peiCaiText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var pcxmText in listPeiCaiText)
                        {
                            duiZhangDanText.Append(DanJu.GetPrintLine("(配)" + pcxmText, 0, int.Parse(param.selDishFont)));
                        }
                    }

                    // Original and unsent totals are added after printing; only rows with
                    // DishStatusID "0" count as unsent.
                    sumYuanTotal += decimal.Parse(dataRow["DishTotalMoney"].ToString());
                    if (dataRow["DishStatusID"].ToString().Equals("0"))
                    {
                        sumWeiSongDan += decimal.Parse(dataRow["DishTotalMoney"].ToString());
                    }
                    // Package contents are listed only when showTaoCanDish is on;
                    // GetOrderPackageDishDetailList receives the package row itself.
                    if (param.showTaoCanDish && Com.Dalvedex.Common.CommonTool.ConvertToBool(dataRow["IsPackage"]))
                    {
                        List<Dictionary<string, Object>> tcList = GetOrderPackageDishDetailList(dataRow);
                        for (int n = 0; n < tcList.Count; n++)
                        {
                            Dictionary<string, Object> taoCanDish = tcList[n];
                            // By default a child line shows its own DishNum. With
                            // showTaoCanDishNum, the child quantity is the parent quantity times
                            // (gifted + own quantity), less refunds: parent 2, child 1, gifted 0,
                            // refunded 1 gives 2 - 1 = 1. When the product is 0, the refunded
                            // count is shown instead.
                            decimal dcTaoCanNum = decimal.Parse(taoCanDish["DishNum"].ToString());
                            if (param.showTaoCanDishNum)
                            {
                                decimal tuicaiNum = object.Equals(taoCanDish["TuiCaiSum"], null) || Convert.IsDBNull(taoCanDish["TuiCaiSum"]) ? 0M : Convert.ToDecimal(taoCanDish["TuiCaiSum"].ToString());
                                dcTaoCanNum = decimal.Parse(dataRow["DishNum"].ToString()) * (decimal.Parse(taoCanDish["DishZengSongNum"].ToString()) + dcTaoCanNum);
                                dcTaoCanNum = dcTaoCanNum == 0 ? tuicaiNum : dcTaoCanNum - tuicaiNum;
                            }

                            // Children whose resulting quantity is 0 or less print nothing.
                            if (dcTaoCanNum <= 0)
                            {
                                continue;
                            }

                            // Child names with their "*" prefix get 18 width units and a 10-wide
                            // quantity column; longer names wrap, with the quantity on the next
                            // line after a "*" pad.
                            if (GetStrLength("*" + taoCanDish["DishName"].ToString().Trim()) <= 18)//默认58mm版一行最多能打印18个中文 1个英文
                            {
                                duiZhangDanText.Append(DanJu.GetPrintLine(FixStringLength("*" + taoCanDish["DishName"].ToString().Trim(), 18) +
                                    FixLeftStringLength(GetUnitFormatter(dcTaoCanNum, taoCanDish["UnitName"].ToString()) + taoCanDish["UnitName"]?.ToString(), 10, 0), 0, 0));

                            }
                            else
                            {
                                duiZhangDanText.Append(DanJu.GetPrintLine("*" + taoCanDish["DishName"].ToString().Trim(), 0, 0));
                                duiZhangDanText.Append(DanJu.GetPrintLine(FixStringLength("*", 18) + FixLeftStringLength(GetUnitFormatter(dcTaoCanNum, taoCanDish["UnitName"].ToString()) + taoCanDish["UnitName"]?.ToString(), 10, 0), 0, 0));

                            }
                            // A child memo follows under the same IsHandleDishData rule as dish
                            // memos.
                            if (IsHandleDishData() && !object.Equals(null, taoCanDish["Memo"]) && !string.IsNullOrEmpty(taoCanDish["Memo"].ToString().Trim()))
                            {
                                duiZhangDanText.Append(DanJu.GetPrintLine(taoCanDish["Memo"].ToString().Trim(), 0, 0));
                            }
                        }
                    }
                }
            }
            else
            {
                // Same steps as the branch above, except that the quantity column is 9 wide
                // instead of 6, matching this layout's wider column header.
                for (int k = 0; k < dtOrderZhuoTaiDish.Rows.Count; k++)
                {
                    DataRow dataRow = dtOrderZhuoTaiDish.Rows[k];

                    // Non-positive quantities are skipped here too, before any sum.
                    if (decimal.Parse(dataRow["DishNum"].ToString()) <= 0)
                    {
                        continue;
                    }

                    decimal dishTotalPeiCaiMoney = GetPeiCaiMoneyForDuiZhangDan(dataRow);
                    // Service fee rows are counted but not printed, as in the other branch.
                    if (param.showServiceFee && "服务费".Equals(dataRow["DishName"].ToString().Trim()))
                    {

                        sumYuanTotal += decimal.Parse(dataRow["DishTotalMoney"].ToString());
                        if (dataRow["DishStatusID"].ToString().Equals("0"))
                        {
                            sumWeiSongDan += decimal.Parse(dataRow["DishTotalMoney"].ToString());
                        }

                        if (isShowPriceForZheKou & showCalHYPrice)
                        {

                            sumHYMoney += Convert.ToDecimal(dataRow["DishVIPPrice"].ToString()) *
                                              Convert.ToDecimal(dataRow["DishNum"].ToString()) + Convert.ToDecimal(dataRow["DishZuoFaMoney"].ToString()) + dishTotalPeiCaiMoney;

                        }
                        continue;
                    }

                    string strDishName;
                    // The same marker order applies: "(套)", then "(特)", then "↓".
                    if (Com.Dalvedex.Common.CommonTool.ConvertToBool(dataRow["IsPackage"]))
                    {
                        strDishName = "(套)" + dataRow["DishName"].ToString().Trim();
                    }
                    else
                    {
                        strDishName = dataRow["DishName"].ToString().Trim();
                    }

                    if (Com.Dalvedex.Common.CommonTool.ConvertToBool(dataRow["IsTeJia"]))
                    {
                        strDishName = "(特)" + strDishName;
                    }
                    if (decimal.Parse(dataRow["DishZheKouMoney"].ToString()) > 0)
                    {
                        strDishName = "↓" + strDishName;
                    }

                    if (!object.Equals(dataRow["ZuoFaNames"], null) && !string.IsNullOrEmpty(dataRow["ZuoFaNames"].ToString().Trim()) && param.showZuoFa)
                    {//做法
                        strDishName += "," + dataRow["ZuoFaNames"].ToString().Trim();
                    }
                    if (!object.Equals(dataRow["KouWeiNames"], null) && !string.IsNullOrEmpty(dataRow["KouWeiNames"].ToString().Trim()) && param.showKouWei)
                    {//口味
                        strDishName += "," + dataRow["KouWeiNames"].ToString().Trim();
                    }

                    // Member-price sum with the same formula as the other branch.
                    if (isShowPriceForZheKou & showCalHYPrice)
                    {

                        sumHYMoney += Convert.ToDecimal(dataRow["DishVIPPrice"].ToString()) *
                                          Convert.ToDecimal(dataRow["DishNum"].ToString()) + Convert.ToDecimal(dataRow["DishZuoFaMoney"].ToString()) + dishTotalPeiCaiMoney;

                    }
                    // Fits in 16 units: one line of name, 9-wide quantity and 7-wide money.
                    // Otherwise the name prints alone and the numbers follow on a padded line.
                    if (GetStrLength(strDishName, 1) <= 16)//默认58mm版一行能打印16个中文 1个英文
                    {
                        string strDishInfo = FixStringLength(strDishName, 16, 0)
                                             + FixLeftStringLength(GetUnitFormatter(decimal.Parse(dataRow["DishNum"].ToString()), dataRow["UnitName"].ToString()) + dataRow["UnitName"].ToString(), 9, 0) +
                                             FixLeftStringLength(
                            Formatter.DecimalFormatter(
                                decimal.Parse(dataRow["DishTotalMoney"].ToString())), 7, 0);

                        duiZhangDanText.Append(DanJu.GetPrintLine(strDishInfo, 0, 0));
                        if (IsHandleDishData() && !object.Equals(null, dataRow["Memo"]) && !string.IsNullOrEmpty(dataRow["Memo"].ToString().Trim()))
                        {
                            duiZhangDanText.Append(DanJu.GetPrintLine(dataRow["Memo"].ToString().Trim(), 0, 0));
                        }
                    }
                    else
                    {
                        duiZhangDanText.Append(DanJu.GetPrintLine(strDishName, 0, 0));
                        string strDishInfo = FixStringLength(" ", 16, 0)
                           + FixLeftStringLength(GetUnitFormatter(decimal.Parse(dataRow["DishNum"].ToString()), dataRow["UnitName"].ToString()) + dataRow["UnitName"].ToString(), 9, 0) +
                           FixLeftStringLength(
                               Formatter.DecimalFormatter(
                                   decimal.Parse(dataRow["DishTotalMoney"].ToString())), 7, 0);

                        duiZhangDanText.Append(DanJu.GetPrintLine(strDishInfo, 0, 0));
                        if (IsHandleDishData() && !object.Equals(null, dataRow["Memo"]) && !string.IsNullOrEmpty(dataRow["Memo"].ToString().Trim()))
                        {
                            duiZhangDanText.Append(DanJu.GetPrintLine(dataRow["Memo"].ToString().Trim(), 0, 0));
                        }
                    }
                    // Side-dish lines come from the comma-split Memo6, as in the other branch.
                    string peiCaiText = "";
                    if (!object.Equals(dataRow["Memo6"], null) && !string.IsNullOrEmpty(dataRow["Memo6"].ToString().Trim()))
                    {//配菜
                        peiCaiText = dataRow["Memo6"].ToString().Trim();
                    }

                    if (!string.IsNullOrEmpty(peiCaiText))
                    {
                        var listPeiCaiText = peiCaiText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var pcxmText in listPeiCaiText)
                        {
                            duiZhangDanText.Append(DanJu.GetPrintLine("(配)" + pcxmText, 0, int.Parse(param.selDishFont)));
                        }
                    }

                    // Totals and the unsent sum are added after the dish lines.
                    sumYuanTotal += decimal.Parse(dataRow["DishTotalMoney"].ToString());
                    if (dataRow["DishStatusID"].ToString().Equals("0"))
                    {
                        sumWeiSongDan += decimal.Parse(dataRow["DishTotalMoney"].ToString());
                    }
                    if (param.showTaoCanDish && Com.Dalvedex.Common.CommonTool.ConvertToBool(dataRow["IsPackage"]))
                    {
                        // Package children, with the same quantity rule and 18-unit name limit as
                        // the other branch.
                        List<Dictionary<string, Object>> tcList = GetOrderPackageDishDetailList(dataRow);
                        for (int n = 0; n < tcList.Count; n++)
                        {
                            Dictionary<string, Object> taoCanDish = tcList[n];
                            decimal dcTaoCanNum = decimal.Parse(taoCanDish["DishNum"].ToString());
                            if (param.showTaoCanDishNum)
                            {
                                decimal tuicaiNum = object.Equals(taoCanDish["TuiCaiSum"], null) || Convert.IsDBNull(taoCanDish["TuiCaiSum"]) ? 0M : Convert.ToDecimal(taoCanDish["TuiCaiSum"].ToString());
                                dcTaoCanNum = decimal.Parse(dataRow["DishNum"].ToString()) * (decimal.Parse(taoCanDish["DishZengSongNum"].ToString()) + dcTaoCanNum);
                                dcTaoCanNum = dcTaoCanNum == 0 ? tuicaiNum : dcTaoCanNum - tuicaiNum;
                            }

                            if (dcTaoCanNum <= 0)
                            {
                                continue;
                            }

                            if (GetStrLength("*" + taoCanDish["DishName"].ToString().Trim()) <= 18)//默认58mm版一行最多能打印18个中文 1个英文
                            {
                                duiZhangDanText.Append(DanJu.GetPrintLine(FixStringLength("*" + taoCanDish["DishName"].ToString().Trim(), 18) + FixLeftStringLength(GetUnitFormatter(dcTaoCanNum, taoCanDish["UnitName"].ToString()) + taoCanDish["UnitName"]?.ToString(), 10, 0), 0, 0));
                            }
                            else
                            {
                                duiZhangDanText.Append(DanJu.GetPrintLine("*" + taoCanDish["DishName"].ToString().Trim(), 0, 0));
                                duiZhangDanText.Append(DanJu.GetPrintLine(FixStringLength("*", 18) + FixLeftStringLength(GetUnitFormatter(dcTaoCanNum, taoCanDish["UnitName"].ToString()) + taoCanDish["UnitName"]?.ToString(), 10, 0), 0, 0));
                            }

                            if (IsHandleDishData() && !object.Equals(null, taoCanDish["Memo"]) && !string.IsNullOrEmpty(taoCanDish["Memo"].ToString().Trim()))
                            {
                                duiZhangDanText.Append(DanJu.GetPrintLine(taoCanDish["Memo"].ToString().Trim(), 0, 0));
                            }
                        }
                    }
                }
            }

            // The key names must match the lookups in Generate; a renamed key would make those
            // lookups throw.
            return new Dictionary<string, decimal> { { "sumHYMoney", sumHYMoney }, { "sumYuanTotal", sumYuanTotal }, { "sumWeiSongDan", sumWeiSongDan } };
        }
    }
}
