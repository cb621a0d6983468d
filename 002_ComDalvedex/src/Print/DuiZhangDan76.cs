/*
 * Builds the printable text of a bill statement for an order on 80 mm paper by reading the order
 * and its tables, dishes, discounts, settlements and optional statistics from the database and
 * appending formatted lines to one StringBuilder. Generate drives the whole layout: it fills in
 * defaults for the print flags, runs the queries, writes the header, hands the dish rows to
 * PrintDuiZhangDan76Dish, and then writes the totals, discounts, payments, notes, pictures and QR
 * codes. PrintDuiZhangDan76Dish writes one block per dish and returns the member-price, original
 * and not-sent sums in a dictionary. Generate adds these into the footer totals. The inherited
 * param object is read throughout and is also written back, since several flags are normalised in
 * place. The finished string ends with a cut-page command.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace Com.Dalvedex.Print;

/// <summary>
/// Bill statement for 80 mm paper that keeps the base DuiZhangDan behaviour and replaces the
/// settings source and the whole text generation.
/// </summary>
public class DuiZhangDan76 : DuiZhangDan
{
    /// <summary>
    /// Parameterless construction only fixes the paper type; any database command comes from the
    /// base class defaults.
    /// </summary>
    public DuiZhangDan76()
    {
        this.paperType = E_PAPER_TYPE.八十毫米;
    }

    /// <summary>
    /// The command is handed to the base constructor, which is what ExecuteQuery in this class
    /// relies on for every query.
    /// </summary>
    public DuiZhangDan76(IDbCommand cmd)
        : base(cmd)
    {
        this.paperType = E_PAPER_TYPE.八十毫米;
    }


    /// <summary>
    /// Layout settings come from the system configuration key "DuiZhangDan80", and an empty string
    /// is returned when that key is not set.
    /// </summary>
    protected override string GetDanJuParam()
    {
        return Settings.GetSystemConfig("DuiZhangDan80", "");
    }


    /// <summary>
    /// Returns the complete print text for orderid, or an empty string when no OrderInfo row
    /// matches it. isWaiMai switches the header from table details to the delivery address, and
    /// isWeiXin is not read in this method.
    /// </summary>
    public override string Generate(string orderid, bool isWeiXin, bool isWaiMai)
    {
        // The null tests read a missing flag as false. The exception is showYHQType, which is read
        // as true, and selWMTitleFont defaults to "0" because it is later passed to
        // Convert.ToInt32.
        this.param.showDishTypeName = !object.Equals(this.param.showDishTypeName, null) && this.param.showDishTypeName;
        this.param.showDishStatisticsTypeName = !object.Equals(this.param.showDishStatisticsTypeName, null) && this.param.showDishStatisticsTypeName;
        this.param.selWMTitleFont = object.Equals(this.param.selWMTitleFont, null) ? "0" : this.param.selWMTitleFont;
        this.param.showYHQType = object.Equals(this.param.showYHQType, null) || this.param.showYHQType;
        this.param.showYuanJia = !object.Equals(this.param.showYuanJia, null) && this.param.showYuanJia;
        this.param.showZuoFaAddPrice = !object.Equals(this.param.showZuoFaAddPrice, null) && this.param.showZuoFaAddPrice;
        this.param.showRemark = !object.Equals(this.param.showRemark, null) && this.param.showRemark;
        // The remark font is resolved once here and used only when the order description is
        // printed near the end.
        int selRemarkFont = (object.Equals(null, this.param.selRemarkFont)) ? 0 : Convert.ToInt32(this.param.selRemarkFont);
        this.param.showHuiYuanJiaChaJia = !object.Equals(this.param.showHuiYuanJiaChaJia, null) && this.param.showHuiYuanJiaChaJia;
        this.param.showHuiYuanJiaZongJia = !object.Equals(this.param.showHuiYuanJiaZongJia, null) && this.param.showHuiYuanJiaZongJia;
        this.param.showYouHuiStatistics = !object.Equals(this.param.showYouHuiStatistics, null) && this.param.showYouHuiStatistics;
        this.param.showConsumptionTotalAddZSMoney = !object.Equals(this.param.showConsumptionTotalAddZSMoney, null) && this.param.showConsumptionTotalAddZSMoney;
        this.param.showServiceFee = !object.Equals(this.param.showServiceFee, null) && this.param.showServiceFee;
        this.param.showTableMinConsume = !object.Equals(this.param.showTableMinConsume, null) && this.param.showTableMinConsume;
        this.param.showPrinter = !object.Equals(this.param.showPrinter, null) && this.param.showPrinter;
        this.param.showDishTotalNum = !object.Equals(this.param.showDishTotalNum, null) && this.param.showDishTotalNum;
        // A null id becomes an empty string and each single quote is doubled, because every query
        // below embeds the id inside a quoted SQL literal.
        string safeOrderId = (orderid ?? "").Replace("'", "''");
        string orderHeadSql = "SELECT * FROM OrderInfo with(nolock) WHERE UID='" + safeOrderId + "'";
        string orderTableSql = "SELECT * FROM OrderZhuoTai with(nolock) WHERE OrderID='" + safeOrderId + "'";
        var orderDishSql = "";
        // The order head is loaded first so that an unknown order returns before any other query
        // or print text is produced.
        DataTable dtOrderMain = ExecuteQuery(orderHeadSql);
        if (dtOrderMain.Rows.Count <= 0)
        {
            return "";
        }
        DataRow orderRow = dtOrderMain.Rows[0];



        // The inner if/else has no braces, so the first else pairs with the selDishDisplay test
        // and the second else pairs with the showMergeSameDishPrint test. A merged print therefore
        // always takes the grouped query, whatever the display mode is.
        if (!param.showMergeSameDishPrint)
            if (param.selDishDisplay.Equals("0"))
            {
                // For display mode "0", dishes are listed in the order they were added. Only
                // top-level rows are read, those with an empty ParentID. Non-package rows get UID
                // '-1' and package rows keep their own UID. The inner joins drop rows whose dish
                // or dish type is missing. A dish without a statistics type reports '系统类型' as both
                // its statistics UID and its name.
                orderDishSql =
                    "select t.*,BaseDish.Memo,BaseDishType.TypeName,BaseDish.DisplayOrder,BaseDish.SalePrice,IFNULL(BaseDish.MinZheKou,0) as MinZheKou,IFNULL(BaseDishStatisticsType.UID,'系统类型') as StatisticsTypeUID,IFNULL(BaseDishStatisticsType.StatisticsName,'系统类型') as StatisticsName from (" +
                    "SELECT '-1' AS UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishZuoFaMoney,DishTotalMoney DishTotalMoney,DishNum DishNum,DishTuiCaiNum DishTuiCaiNum,DishZengSongNum DishZengSongNum,DishZheKouMoney DishZheKouMoney,DishPaidMoney DishPaidMoney,IsPackage,DishStatusID,DishTypeID,IsTeJia,DishDisplayOrder,AddTime,Memo6 " +
                    " FROM OrderZhuoTaiDish with(nolock) " +
                    " WHERE OrderID='" + safeOrderId + "' AND IsPackage <> 1 " +
                    "   AND IFNULL(ParentID,'')= '' " +
                    " UNION ALL " +
                    "SELECT UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishZuoFaMoney,DishTotalMoney,DishNum,DishTuiCaiNum,DishZengSongNum,DishZheKouMoney,DishPaidMoney,IsPackage,DishStatusID,DishTypeID,IsTeJia,DishDisplayOrder,AddTime,Memo6" +
                    " FROM OrderZhuoTaiDish with(nolock)" +
                    " WHERE OrderID='" + safeOrderId + "' AND IsPackage = 1 " +
                    "   AND IFNULL(ParentID,'')= '')" +
                    " as t INNER JOIN BaseDish with(nolock) ON BaseDish.UID = t.DishID INNER JOIN BaseDishType with(nolock) ON BaseDishType.UID = t.DishTypeID " +
                    " LEFT JOIN BaseDishStatisticsType on BaseDishStatisticsType.UID=BaseDish.StatisticsTypeID ORDER BY "
                    + " t.AddTime,t.DishDisplayOrder ";
            }
            else
            {
                // This query is the same as the one above except for its sort: dishes follow their
                // type's PrintOrder and then the dish DisplayOrder, which suits printing grouped
                // by category.
                orderDishSql =
                    "select t.*,BaseDish.Memo,BaseDishType.TypeName,BaseDish.DisplayOrder,BaseDish.SalePrice,IFNULL(BaseDish.MinZheKou,0) as MinZheKou,IFNULL(BaseDishStatisticsType.UID,'系统类型') as StatisticsTypeUID,IFNULL(BaseDishStatisticsType.StatisticsName,'系统类型') as StatisticsName from (" +
                    "SELECT '-1' AS UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishZuoFaMoney,DishTotalMoney DishTotalMoney,DishNum DishNum,DishTuiCaiNum DishTuiCaiNum,DishZengSongNum DishZengSongNum,DishZheKouMoney DishZheKouMoney,DishPaidMoney DishPaidMoney,IsPackage,DishStatusID,DishTypeID,IsTeJia,DishDisplayOrder,AddTime,Memo6 " +
                    " FROM OrderZhuoTaiDish with(nolock) " +
                    " WHERE OrderID='" + safeOrderId + "' AND IsPackage <> 1 " +
                    "   AND IFNULL(ParentID,'')= '' " +
                    " UNION ALL " +
                    "SELECT UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishZuoFaMoney,DishTotalMoney,DishNum,DishTuiCaiNum,DishZengSongNum,DishZheKouMoney,DishPaidMoney,IsPackage,DishStatusID,DishTypeID,IsTeJia,DishDisplayOrder,AddTime,Memo6" +
                    " FROM OrderZhuoTaiDish with(nolock)" +
                    " WHERE OrderID='" + safeOrderId + "' AND IsPackage = 1 " +
                    "   AND IFNULL(ParentID,'')= '')" +
                    " as t INNER JOIN BaseDish with(nolock) ON BaseDish.UID = t.DishID INNER JOIN BaseDishType with(nolock) ON BaseDishType.UID = t.DishTypeID " +
                    " LEFT JOIN BaseDishStatisticsType on BaseDishStatisticsType.UID=BaseDish.StatisticsTypeID ORDER BY "
                    + " BaseDishType.PrintOrder,BaseDish.DisplayOrder ";
            }
        else
        {
            // Merged mode sums the quantities and money of non-package rows that share a dish,
            // price, method, flavour, unit, status and side-dish text. For example, two rows of
            // the same dish with quantities 2 and 1 become one row with DishNum 3. Package rows
            // stay separate. Plain UNION also removes fully identical rows, and this result has no
            // AddTime or DishDisplayOrder columns.
            orderDishSql =
                "select t.*,BaseDish.Memo,BaseDishType.TypeName,BaseDish.DisplayOrder,BaseDish.SalePrice,IFNULL(BaseDish.MinZheKou,0) as MinZheKou ,IFNULL(BaseDishStatisticsType.UID,'系统类型') as StatisticsTypeUID,IFNULL(BaseDishStatisticsType.StatisticsName,'系统类型') as StatisticsName from (" +
                "SELECT '-1' AS UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishZuoFaMoney,SUM(DishTotalMoney) DishTotalMoney,SUM(DishNum) DishNum,SUM(DishTuiCaiNum) DishTuiCaiNum,SUM(DishZengSongNum) DishZengSongNum,SUM(DishZheKouMoney) DishZheKouMoney,SUM(DishPaidMoney) DishPaidMoney,IsPackage,DishStatusID,DishTypeID,IsTeJia,IFNULL(Memo6,'') AS Memo6 " +
                " FROM OrderZhuoTaiDish with(nolock) " +
                " WHERE OrderID='" + safeOrderId + "' AND IsPackage <> 1 " +
                "   AND IFNULL(ParentID,'')= '' GROUP BY DishID,DishName,ZuoFaNames,KouWeiNames,DishPrice,DishVIPPrice,DishZuoFaMoney,UnitName,IsPackage,DishStatusID,DishTypeID,IsTeJia,IFNULL(Memo6,'')  " +
                " UNION " +
                "SELECT UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishZuoFaMoney,DishTotalMoney,DishNum,DishTuiCaiNum,DishZengSongNum,DishZheKouMoney,DishPaidMoney,IsPackage,DishStatusID,DishTypeID,IsTeJia,Memo6" +
                " FROM OrderZhuoTaiDish with(nolock)" +
                " WHERE OrderID='" + safeOrderId + "' AND IsPackage = 1 " +
                "   AND IFNULL(ParentID,'')= '')" +
                " as t INNER JOIN BaseDish with(nolock) ON BaseDish.UID = t.DishID INNER JOIN BaseDishType with(nolock) ON BaseDishType.UID = t.DishTypeID " +
                " LEFT JOIN BaseDishStatisticsType on BaseDishStatisticsType.UID=BaseDish.StatisticsTypeID ORDER BY "
                + " BaseDishType.PrintOrder,BaseDish.DisplayOrder ";
        }

        // Only discount rows whose BAK2 is not '0' are read. IsHuiYuanPrice comes from the
        // discount template and is null when no template matches.
        string orderZheKouSql = "SELECT OrderZheKou.*,BaseZheKouTemplate.IsHuiYuanPrice FROM OrderZheKou with(nolock) LEFT JOIN BaseZheKouTemplate with(nolock) ON OrderZheKou.ZKID = BaseZheKouTemplate.UID WHERE OrderZheKou.OrderID='" + safeOrderId + "' AND OrderZheKou.BAK2 <> '0'";
        // Only settlements marked IsValid = 1 are counted as payments.
        string orderJieSuanSql = "SELECT * FROM OrderJieSuan with(nolock) WHERE OrderID='" + safeOrderId + "' AND IsValid = 1";
        // Dish totals and paid totals are summed per statistics type and sorted by the numeric
        // value of the code once '#' is removed. Dishes without a type are grouped under '其它'.
        string orderStatisticsTypeSql = "SELECT IFNULL(sum(DishTotalMoney),0) as DishTotalMoney,IFNULL(sum(DishPaidMoney),0) as DishPaidMoney,IFNULL(StatisticsName,'其它') as StatisticsName FROM (" +
                              " SELECT OrderZhuoTaiDish.DishTotalMoney,OrderZhuoTaiDish.DishPaidMoney,BaseDishStatisticsType.StatisticsName,CAST(replace(BaseDishStatisticsType.StatisticsCode,'#','') AS int) as StatisticsCode " +
                              " from OrderZhuoTaiDish with(nolock) " +
                              " INNER JOIN BaseDish with(nolock) ON BaseDish.UID = OrderZhuoTaiDish.DishID " +
                              " LEFT JOIN BaseDishStatisticsType with(nolock) ON BaseDish.StatisticsTypeID = BaseDishStatisticsType.UID " +
                              " WHERE OrderZhuoTaiDish.OrderID = '" + safeOrderId + "') as t " +
                              " GROUP BY StatisticsCode,StatisticsName order by StatisticsCode";
        // text first holds the current user id for the user query. It is later reused to hold each
        // category heading.
        string text = UserManager.CurrentUserID;
        string sqlUser = "SELECT * FROM SysGroupUser with(nolock) WHERE UID='" + (text ?? "").Replace("'", "''") + "'";
        DataTable dtOrderZhuoTai = ExecuteQuery(orderTableSql);
        DataTable dtOrderZhuoTaiDish = ExecuteQuery(orderDishSql);
        DataTable dtOrderZheKou = ExecuteQuery(orderZheKouSql);
        DataTable dtOrderJieSuan = ExecuteQuery(orderJieSuanSql);
        // The statistics table stays null unless showStatisticsType is set, which is why the
        // statistics section checks for null before reading it.
        DataTable dtOrderStatisticsType = null;
        if (param.showStatisticsType)
        {
            dtOrderStatisticsType = ExecuteQuery(orderStatisticsTypeSql);
        }
        DataTable dtUser = ExecuteQuery(sqlUser);
        // The heading for the order discount line is the ZKName of the first discount row. The
        // loop breaks after one row, and "折扣" remains when there are no discount rows.
        string zhekouText = "折扣";
        for (int i = 0; i < dtOrderZheKou.Rows.Count; i++)
        {
            zhekouText = dtOrderZheKou.Rows[i]["ZKName"].ToString(); //记录整单折扣
            break;
        }

        StringBuilder stringBuilder = new StringBuilder();
        // A showLogoPosition of "0" puts the logo at the top. The bottom logo is drawn when the
        // position is "1" or null.
        if (param.showLogo && param.showLogoPosition == "0") //头
        {
            stringBuilder.Append(PrintPic("logo.png"));
        }

        // Welcome text is placed at position "0" before the title, "1" after it, and "2" at the
        // end of the bill.
        this.SetPositionWelcome(stringBuilder, "0");
        this.SetTitle(stringBuilder, param);
        this.SetPositionWelcome(stringBuilder, "1");
        // 空行
        stringBuilder.Append(PrintBlank());

        string strWaiter = "";
        string zt = "";
        // Table names are joined with commas. The waiter is taken from the first table row with a
        // non-empty WaiterName, because a DBNull name becomes "" and leaves the search open. For
        // tables A and B, the text "A,B," is trimmed to "A,B".
        for (int j = 0; j < dtOrderZhuoTai.Rows.Count; j++)
        {
            zt = zt + dtOrderZhuoTai.Rows[j]["ZhuoTaiName"]?.ToString() + ",";
            if (string.IsNullOrEmpty(strWaiter))
            {
                strWaiter = (object.Equals(dtOrderZhuoTai.Rows[j]["WaiterName"], null) ? "" : dtOrderZhuoTai.Rows[j]["WaiterName"].ToString());
            }
        }

        zt = zt.TrimEnd(',');

        // If ztFont does not parse, TryParse sets ztFont to 0, not 3, so the default only survives
        // when parsing is skipped.
        int ztFont = 3;
        int.TryParse(param.ztFont, out ztFont);
        stringBuilder.Append(DanJu.GetPrintLine(zt, 1, ztFont));
        stringBuilder.Append(PrintBlank());

        // The current user is read here for the "打印人" line.
        SysGroupUser currentUser = UserManager.CurrentUser;
        // Dine-in bills print the bill number, waiter, guest count, optional meal period, member
        // name and printer, and the opening time. Delivery bills print the address block instead.
        if (!isWaiMai)
        {
            stringBuilder.Append(DanJu.GetPrintLine("账单号：" + (orderRow["OrderCode"]?.ToString()), 0, 0));
            stringBuilder.Append(DanJu.GetPrintLine("服务员：" + strWaiter + " 人数：" + (orderRow["TotalPeopleNum"]?.ToString()), 0, 0));
            if (this.param.showCanBie)
            {
                // The meal period is derived from the order's AddTime, passed to the base helper
                // as a yyyy-MM-ddTHH:mm:ss string.
                stringBuilder.Append(DanJu.GetPrintLine("餐别：" + base.GetCanBieByAddTime(Convert.ToDateTime(orderRow["AddTime"]).ToString("yyyy-MM-ddTHH:mm:ss")), 0, 0));
            }
            // The member line is printed only when the option is on and the order row has a
            // non-empty MemberName.
            if (this.param.showRelatedMemberInfo && !object.Equals(orderRow["MemberName"], null) && !string.IsNullOrEmpty(orderRow["MemberName"].ToString()))
            {
                stringBuilder.Append(DanJu.GetPrintLine("会员名称：" + orderRow["MemberName"].ToString(), 0, 0));
            }

            if (param.showPrinter)
            {
                stringBuilder.Append(DanJu.GetPrintLine("打印人:" + (object.Equals(currentUser, null) ? "" : currentUser.TrueName.Trim()), 0, 0));
            }

            stringBuilder.Append(DanJu.GetPrintLine("开台时间：" + ((DateTime)orderRow["AddTime"]).ToString("yyyy-MM-dd HH:mm:ss"), 0, 0));
        }
        else
        {
            // The delivery header is printed only when an OrderWaiMaiAddress row exists; without
            // it, even the bill number line is left out. The customer name, phone and address use
            // the selWMTitleFont size.
            string wmSql = "SELECT * FROM OrderWaiMaiAddress with(nolock) WHERE OrderId = '" + safeOrderId + "'";
            DataTable dtwm = ExecuteQuery(wmSql);
            if (dtwm.Rows.Count > 0)
            {
                DataRow drWaiMaiAddress = dtwm.Rows[0];
                stringBuilder.Append(DanJu.GetPrintLine("账单号：" + (orderRow["OrderCode"]?.ToString()), 0, 0));
                stringBuilder.Append(DanJu.GetPrintLine("顾客：" + (drWaiMaiAddress["LinkName"]?.ToString()), 0, Convert.ToInt32(this.param.selWMTitleFont)));
                stringBuilder.Append(DanJu.GetPrintLine("联系电话：" + (drWaiMaiAddress["LinkTel"]?.ToString()), 0, Convert.ToInt32(this.param.selWMTitleFont)));
                stringBuilder.Append(DanJu.GetPrintLine("地址：" + (drWaiMaiAddress["Address"]?.ToString()), 0, Convert.ToInt32(this.param.selWMTitleFont)));
                // ArriveTime has its 'T' replaced by a space before parsing, so
                // "2020-01-02T18:30:00" prints as "2020-01-02 18:30:00".
                stringBuilder.Append(DanJu.GetPrintLine("预约时间：" + DateTime.Parse(drWaiMaiAddress["ArriveTime"].ToString().Replace("T", " ")).ToString("yyyy-MM-dd HH:mm:ss"), 0, 0));
            }
        }

        stringBuilder.Append(DanJu.GetPrintLine("打印时间：" + this.PrintTime.ToString("yyyy-MM-dd HH:mm:ss"), 0, 0));

        // 分割行
        stringBuilder.Append(PrintSeparatedLine());
        bool showHuiYuanJia = param.showHuiYuanJia;
        String price_type = "折扣价";
        decimal sumHYMoney = 0;
        bool showCalHYPrice = false;
        // With no discount row, a member discount is computed from the HYZhekouForOrder setting
        // and showCalHYPrice marks that member prices were calculated; any failure is swallowed and the
        // bill prints with the plain discount heading.
        if (showHuiYuanJia)
        {
            // When the order has discount rows, the first row's template flag decides whether the
            // price column is headed as member price or discounted price.
            if (dtOrderZheKou.Rows.Count > 0)
            {
                price_type = CommonTool.ConvertToBool(dtOrderZheKou.Rows[0]["IsHuiYuanPrice"]) ? "会员价" : "折扣价";
            }
            else
            {
                try
                {
                    string transForOrder = Settings.GetSystemConfig("HYZhekouForOrder", "");
                    //会员折算，如果常规处理没有处理菜品会员折扣信息，进一步处理
                    if (transForOrder != "")
                    {
                        // The recalculated table replaces dtOrderZhuoTaiDish for everything that
                        // follows, including the quantity total and the refund and gift summaries.
                        // showCalHYPrice is set only after the call returns, so a throw leaves it
                        // false.
                        dtOrderZhuoTaiDish = base.CalDishVipPrice(transForOrder, dtOrderZhuoTaiDish);
                        price_type = "会员价";
                        showCalHYPrice = true;
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        // The three headings match the column widths used in PrintDuiZhangDan76Dish. In
        // member-price mode those widths are 11+7+6+7+7, and in plain mode they are 15+9+7+7, 38
        // columns each way.
        if (showHuiYuanJia)
        {
            if (param.showHuiYuanJiaZongJia)
            {
                // With the member total layout, the last column is headed as member price only
                // when member prices were detected. Otherwise it is headed "折后价".
                price_type = "会员价".Equals(price_type) ? price_type : "折后价";
                // 菜品名称+数量+单价+小计+折扣价，菜品数量显示是实际数量,单价显示的是原价，因为单价跟折后价相加大于小计
                stringBuilder.Append(DanJu.GetPrintLine("品名          数量  单价   小计 " + price_type, 0, 0));
            }
            else
            {
                // 菜品名称+数量+原价+折扣价+小计，菜品数量显示是实际数量，不需要扩大倍数
                stringBuilder.Append(DanJu.GetPrintLine("品名          数量  原价 " + price_type + "   小计", 0, 0));
            }
        }
        else
        {
            stringBuilder.Append(DanJu.GetPrintLine("品名                数量   单价   金额", 0, 0));
        }

        // 分割行
        stringBuilder.Append(PrintSeparatedLine());
        // The dish font defaults to "0" because every dish line below passes it through int.Parse.
        param.selDishFont = object.Equals(param.selDishFont, null) ? "0" : param.selDishFont;

        decimal sumYuanTotal = 0; //记录原总价，用于优化折扣使用
        decimal sumWeiSongDan = 0; //记录未送单菜品总金额
        // Dishes are printed in category groups only when display mode is "1" and a type or
        // statistics name is to be shown. Every other case prints one flat list.
        if ((this.param.showDishTypeName || this.param.showDishStatisticsTypeName) && param.selDishDisplay.Equals("1"))
        {
            // Keys are collected in order of first appearance. A row's dish type id is added when
            // showDishTypeName is on and that id is new. Otherwise its statistics type id is added
            // when showDishStatisticsTypeName is on and that id is new.
            List<string> allType = new List<string>();
            for (int j = 0; j < dtOrderZhuoTaiDish.Rows.Count; j++)
            {
                DataRow drDish = dtOrderZhuoTaiDish.Rows[j];
                string tId = drDish["DishTypeID"].ToString();
                string statisticsId = drDish["StatisticsTypeUID"].ToString();
                if (base.param.showDishTypeName && allType.IndexOf(tId) == -1)
                {
                    allType.Add(tId);
                }
                else if (base.param.showDishStatisticsTypeName && allType.IndexOf(statisticsId) == -1)
                {
                    allType.Add(statisticsId);
                }
            }

            for (int k = 0; k < allType.Count; k++)
            {
                DataRow[] drTypeDishs;
                if (this.param.showDishTypeName)
                {
                    // DataTable.Select filters by the quoted key and sorts by the base dish
                    // DisplayOrder, so each category prints in its own display order.
                    drTypeDishs = dtOrderZhuoTaiDish.Select("DishTypeID='" + allType[k] + "'", "DisplayOrder asc");

                }
                else
                {
                    drTypeDishs = dtOrderZhuoTaiDish.Select("StatisticsTypeUID='" + allType[k] + "'", "DisplayOrder asc");
                }

                // Clone copies only the schema, and ImportRow then fills a separate table holding
                // just this category, for the heading check and the dish printer.
                DataTable printDishDt = dtOrderZhuoTaiDish.Clone();
                for (int l = 0; l < drTypeDishs.Length; l++)
                {
                    printDishDt.ImportRow(drTypeDishs[l]);
                }

                // The heading for this category is written only when JudgeIfPrintTypeNameForDZD
                // approves the group, given the service-fee flag.
                if (base.JudgeIfPrintTypeNameForDZD(printDishDt, param.showServiceFee))
                {
                    // The heading uses the type name or the statistics name of the group's first
                    // row, and is empty when the group has no rows.
                    text = ((drTypeDishs.Length != 0) ? (this.param.showDishTypeName ? drTypeDishs[0]["TypeName"].ToString() : drTypeDishs[0]["StatisticsName"].ToString()) : "");

                    decimal typeMoney;
                    try
                    {
                        // The category subtotal is the sum of DishTotalMoney. When service fees
                        // are shown, rows named "服务费" are left out. For example, dishes at 12.5
                        // and 30 give 42.5.
                        if (this.param.showServiceFee)
                        {
                            //有服务费时，品项合计不取服务费的金额
                            typeMoney = drTypeDishs.Where(p => p["DishName"].ToString() != "服务费").Sum((p) =>
                            {
                                return Convert.ToDecimal(p["DishTotalMoney"].ToString());
                            });
                        }
                        else
                        {
                            typeMoney = drTypeDishs.Sum((p) => { return Convert.ToDecimal(p["DishTotalMoney"].ToString()); });
                        }

                        // The heading and subtotal are laid out 30 wide in the dish font by
                        // DishTypePrintToZhangDanText.
                        stringBuilder.Append(DanJu.GetPrintLine(DishTypePrintToZhangDanText(text, 30,
                                int.Parse(this.param.selDishFont), Formatter.DecimalFormatter(typeMoney)), 0,
                            int.Parse(this.param.selDishFont)));
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog("对账单 菜品类型打印，错误原因:" + ex.ToString());
                        stringBuilder.Append(DanJu.GetPrintLine("--" + text + "--", 0, int.Parse(this.param.selDishFont)));
                    }

                }

                // Each category's sums are added to the bill totals, so the footer totals cover
                // every printed category.
                Dictionary<string, decimal> dishTotalMap = PrintDuiZhangDan76Dish(printDishDt, stringBuilder, showHuiYuanJia, showCalHYPrice);
                sumHYMoney += dishTotalMap["sumHYMoney"];
                sumYuanTotal += dishTotalMap["sumYuanTotal"];
                sumWeiSongDan += dishTotalMap["sumWeiSongDan"];
            }
        }
        else
        {
            // In the flat list one call covers all rows, so its sums become the bill totals
            // directly.
            Dictionary<string, decimal> dishTotalMap = PrintDuiZhangDan76Dish(dtOrderZhuoTaiDish, stringBuilder, showHuiYuanJia, showCalHYPrice);
            sumHYMoney += dishTotalMap["sumHYMoney"];
            sumYuanTotal = dishTotalMap["sumYuanTotal"];
            sumWeiSongDan = dishTotalMap["sumWeiSongDan"];
        }


        // The total quantity adds DishNum from every row in the dish table, including rows the
        // dish printer skips for having no quantity. Service-fee rows are excluded only when
        // service fees are shown.
        if (this.param.showDishTotalNum) //合计数量
        {
            stringBuilder.Append(PrintSeparatedLine());
            decimal totalNum = 0;
            for (int j = 0; j < dtOrderZhuoTaiDish.Rows.Count; j++)
            {
                if (!param.showServiceFee || !"服务费".Equals(dtOrderZhuoTaiDish.Rows[j]["DishName"].ToString().Trim()))
                {
                    totalNum += decimal.Parse(dtOrderZhuoTaiDish.Rows[j]["DishNum"].ToString());
                }
            }

            stringBuilder.Append(DanJu.GetPrintLine("数量合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(totalNum), 10), 2, 1));
        }

        if (this.param.showTuiCai)
        {
            // The refund summary reports whether it wrote its heading, and that flag is passed on
            // to the refund detail writer for this order.
            bool isShowTuiCaiTitle = this.WriteTuiCaiInfo(dtOrderZhuoTaiDish, stringBuilder); //退菜汇总信息
            this.WriteTuiCaiInfoForDetail(stringBuilder, orderid, false, isShowTuiCaiTitle); //退菜明细行，根据参数判断是否显示
        }
        // The gift summary's returned money is needed below when the consumption total is to
        // include gifts.
        decimal zengsongTotalMoney = this.WriteZengSongInfo(dtOrderZhuoTaiDish, stringBuilder); //赠送汇总信息

        stringBuilder.Append(PrintSeparatedLine());
        // The member price total line appears only when member prices were calculated from the
        // HYZhekouForOrder setting.
        if (showCalHYPrice)
        {
            stringBuilder.Append(DanJu.GetPrintLine("会员价合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(sumHYMoney), 10), 2, 1));
        }
        // There are four ways to set the total. With both flags on, OrderShiJiMoney 88 plus gifts
        // 12 gives 100. With only the gift flag, the dish sum plus gifts is used. With only
        // showConsumptionTotal, OrderShiJiMoney is used alone. With neither, the dish sum is used.
        decimal total = 0;
        if (param.showConsumptionTotalAddZSMoney)
        {
            if (param.showConsumptionTotal)
            {
                total = decimal.Parse(orderRow["OrderShiJiMoney"].ToString()) + zengsongTotalMoney;
            }
            else
            {
                total = sumYuanTotal + zengsongTotalMoney;
            }
        }
        else if (param.showConsumptionTotal)
        {
            total = decimal.Parse(orderRow["OrderShiJiMoney"].ToString());
        }
        else
        {
            total = sumYuanTotal;
        }
        // The service fee is shown as its own line, and the item total is what remains. A total of
        // 110 with a fee of 10 prints an item total of 100 and a fee of 10.
        if (this.param.showServiceFee)
        {
            //计算服务费
            decimal tempServiceFee = CalculateServiceFee(dtOrderZhuoTaiDish);
            stringBuilder.Append(DanJu.GetPrintLine("品项合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(total - tempServiceFee), 10), 2, 1));
            stringBuilder.Append(DanJu.GetPrintLine("服务费:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(tempServiceFee), 10), 2, 1));
        }
        stringBuilder.Append(DanJu.GetPrintLine("消费合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(total), 10), 2, 1));

        // Single-item discount data is built for an 80-wide layout. Its text element is appended
        // after the discount section whenever showItemDiscount is on, even if the section itself
        // is skipped.
        List<string> danXiangZheKouResult = base.DanXiangZheKou(orderid, 80);
        // A missing detail flag is read as true, so the breakdown is shown by default.
        this.param.showYouHuiInfoDetail = object.Equals(this.param.showYouHuiInfoDetail, null) || this.param.showYouHuiInfoDetail;
        // The discount section appears only when the order discount, youmian and moling amounts do
        // not add up to zero. All amounts in it are printed negated, so a 10 discount shows as
        // -10.00.
        if (this.param.showYouHuiInfo && decimal.Parse(orderRow["OrderZheKouMoney"].ToString()) + decimal.Parse(orderRow["OrderYouMianMoney"].ToString()) + decimal.Parse(orderRow["OrderMoLingMoney"].ToString()) != 0m)
        {
            stringBuilder.Append(PrintSeparatedLine());
            stringBuilder.Append(DanJu.GetPrintLine("优惠金额", 0, 0));
            if (this.param.showYouHuiInfoDetail)
            {
                // With order discount rows, the order discount is printed under the first
                // discount's name, and the single-item part is shown in brackets as a share of it.
                // Without such rows, any single-item discount gets its own line.
                if (dtOrderZheKou.Rows.Count > 0)
                {
                    if (decimal.Parse(orderRow["OrderZheKouMoney"].ToString()) != 0m)
                    {
                        stringBuilder.Append(DanJu.GetPrintLine(zhekouText + ":" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-decimal.Parse(orderRow["OrderZheKouMoney"].ToString())), 10), 2, 0));
                    }

                    if (this.param.showItemDiscount && danXiangZheKouResult.Count > 0)
                    {
                        // danXiangZheKouResult[1] holds the single-item discount amount and danXiangZheKouResult[0] holds the
                        // prepared detail text appended further down.
                        stringBuilder.Append(DanJu.GetPrintLine("(其中单品折扣:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-decimal.Parse(danXiangZheKouResult[1])) + ")", 10), 2, 0));
                    }

                }
                else if (danXiangZheKouResult.Count > 0)
                {
                    stringBuilder.Append(DanJu.GetPrintLine("单品折扣:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-decimal.Parse(danXiangZheKouResult[1])), 10), 2, 0));
                }

                // Special-price discounts are written next, told whether the order carries
                // discount rows.
                this.ShiTeJiaZheKou(stringBuilder, orderid, 80, dtOrderZheKou.Rows.Count > 0);
                // The youmian line is printed only for a positive amount.
                if (decimal.Parse(orderRow["OrderYouMianMoney"].ToString()) > 0m)
                {
                    stringBuilder.Append(DanJu.GetPrintLine("优免:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-decimal.Parse(orderRow["OrderYouMianMoney"].ToString())), 10), 2, 0));
                }

                // A positive moling prints as "抹零" and a negative one as "四舍五入". For example,
                // -0.20 prints as 0.20. The section total then includes moling. When moling
                // display is off, the total covers only the discount and youmian amounts.
                if (this.param.showMoLingMoney)
                {
                    if (decimal.Parse(orderRow["OrderMoLingMoney"].ToString()) > 0m)
                    {
                        stringBuilder.Append(DanJu.GetPrintLine("抹零:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-decimal.Parse(orderRow["OrderMoLingMoney"].ToString())), 10), 2, 0));
                    }
                    else if (decimal.Parse(orderRow["OrderMoLingMoney"].ToString()) < 0m)
                    {
                        stringBuilder.Append(DanJu.GetPrintLine("四舍五入:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-decimal.Parse(orderRow["OrderMoLingMoney"].ToString())), 10), 2, 0));
                    }

                    stringBuilder.Append(DanJu.GetPrintLine("合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-(decimal.Parse(orderRow["OrderZheKouMoney"].ToString()) + decimal.Parse(orderRow["OrderYouMianMoney"].ToString()) + decimal.Parse(orderRow["OrderMoLingMoney"].ToString()))), 10), 2, 1));
                }
                else
                {
                    stringBuilder.Append(DanJu.GetPrintLine("合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-(decimal.Parse(orderRow["OrderZheKouMoney"].ToString()) + decimal.Parse(orderRow["OrderYouMianMoney"].ToString()))), 10), 2, 1));
                }

            }
            else
            {
                // Without the detail breakdown, one total line covers the discount, youmian and
                // moling amounts together.
                stringBuilder.Append(DanJu.GetPrintLine("合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-(decimal.Parse(orderRow["OrderZheKouMoney"].ToString()) + decimal.Parse(orderRow["OrderYouMianMoney"].ToString()) + decimal.Parse(orderRow["OrderMoLingMoney"].ToString()))), 10), 2, 1));
            }


        }

        if (this.param.showItemDiscount && danXiangZheKouResult.Count > 0)
        {
            stringBuilder.Append(danXiangZheKouResult[0]);
        }
        // Statistics lines print each type's dish total and then their sum. The section is skipped
        // when the query was not run or returned no rows.
        if (this.param.showStatisticsType && !object.Equals(dtOrderStatisticsType, null) && dtOrderStatisticsType.Rows.Count > 0)
        {
            stringBuilder.Append(PrintSeparatedLine());
            stringBuilder.Append(DanJu.GetPrintLine("统计类型", 0, 0));
            decimal statisticsTotal = 0m;
            foreach (DataRow drOrderStatisticsType in dtOrderStatisticsType.Rows)
            {
                statisticsTotal += decimal.Parse(drOrderStatisticsType["DishTotalMoney"].ToString());
                stringBuilder.Append(DanJu.GetPrintLine(drOrderStatisticsType["StatisticsName"].ToString() + ":" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(drOrderStatisticsType["DishTotalMoney"].ToString())), 10), 2, 0));
            }

            stringBuilder.Append(DanJu.GetPrintLine("合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(statisticsTotal), 10), 2, 1));
        }
        // Received money is summed in both branches so that the "还需支付" line works even when the
        // payment list is hidden.
        decimal jieSuanMoney = 0m;
        if (this.param.showPayManner)
        {
            if (dtOrderJieSuan.Rows.Count > 0)
            {
                stringBuilder.Append(PrintSeparatedLine());
                stringBuilder.Append(DanJu.GetPrintLine("支付方式", 0, 0));
                for (int j = 0; j < dtOrderJieSuan.Rows.Count; j++)
                {
                    DataRow drJieSuanRow = dtOrderJieSuan.Rows[j];
                    // The amount is added before the line is formatted, so a payment whose detail
                    // cannot be decoded is still counted even though its line is not printed.
                    jieSuanMoney += decimal.Parse(drJieSuanRow["ShiShouMoney"].ToString());
                    // Cash is handled in the last branch. Other payments are checked in turn for
                    // member card, voucher and coupon details, and fall back to a plain name and
                    // amount line.
                    if (!base.IsSpecialPayMannerInclude(drJieSuanRow["CWKMID"].ToString().Trim(), "现金"))
                    {
                        string cwkmid = drJieSuanRow["CWKMID"].ToString().Trim();
                        if (base.IsSpecialPayMannerInclude(cwkmid, "会员卡") && drJieSuanRow["Memo3"] != null && drJieSuanRow["Memo3"].ToString().Trim() != "")
                        {
                            try
                            {
                                // Memo3 holds Base64 text that decodes to JSON. Its cardNo value
                                // is shown beside the payment name. Any decode or lookup failure
                                // silently drops this payment's line.
                                Dictionary<string, object> memberCardPay = JsonTool.ToDictionary(EncryptorManager.DecodeBase64(drJieSuanRow["Memo3"].ToString().Trim()));
                                if (!object.Equals(memberCardPay, null))
                                {
                                    stringBuilder.Append(DanJu.GetPrintLine(drJieSuanRow["CWKMName"]?.ToString() + "(" + memberCardPay["cardNo"] + "):" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(drJieSuanRow["ShiShouMoney"].ToString())), 10), 2, 0));
                                }
                            }
                            catch (Exception)
                            {
                            }

                        }
                        else if (base.IsSpecialPayManner(cwkmid, "抵用券") && drJieSuanRow["Memo1"] != null && drJieSuanRow["Memo1"].ToString().Trim() != "")
                        {
                            // For vouchers, Memo1 is printed as the number of sheets used.
                            stringBuilder.Append(DanJu.GetPrintLine(drJieSuanRow["CWKMName"]?.ToString() + "(" + drJieSuanRow["Memo1"]?.ToString() + "张):" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(drJieSuanRow["ShiShouMoney"].ToString())), 10), 2, 0));
                        }
                        else if (base.IsSpecialPayManner(cwkmid, "优惠券") && drJieSuanRow["Memo3"] != null && drJieSuanRow["Memo3"].ToString().Trim() != "")
                        {
                            try
                            {
                                // For coupons, Memo3 is decoded the same way. The coupon type is
                                // shown by its converted name when showYHQType is on, and by the
                                // payment name otherwise, followed by usecount sheets.
                                Dictionary<string, object> couponPay = JsonTool.ToDictionary(EncryptorManager.DecodeBase64(drJieSuanRow["Memo3"].ToString().Trim()));
                                if (!object.Equals(couponPay, null))
                                {
                                    if (this.param.showYHQType)
                                    {
                                        stringBuilder.Append(DanJu.GetPrintLine(CommonConvertMethod.QuanNameConvertToChineseName(couponPay["type"].ToString()) + "(" + couponPay["usecount"] + "张):" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(drJieSuanRow["ShiShouMoney"].ToString())), 10), 2, 0));
                                    }
                                    else
                                    {
                                        stringBuilder.Append(DanJu.GetPrintLine(drJieSuanRow["CWKMName"]?.ToString() + "(" + couponPay["usecount"] + "张):" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(drJieSuanRow["ShiShouMoney"].ToString())), 10), 2, 0));
                                    }

                                }
                            }
                            catch (Exception)
                            {
                            }

                        }
                        else
                        {
                            stringBuilder.Append(DanJu.GetPrintLine(drJieSuanRow["CWKMName"]?.ToString() + ":" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(drJieSuanRow["ShiShouMoney"].ToString())), 10), 2, 0));
                        }
                    }
                    else
                    {
                        // Cash shows the amount handed over and the change negated. Received 100
                        // with change 12 prints 100.00 and -12.00, while jieSuanMoney still adds
                        // ShiShouMoney.
                        stringBuilder.Append(DanJu.GetPrintLine(drJieSuanRow["CWKMName"]?.ToString() + ":" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(drJieSuanRow["ShouDaoMoney"].ToString())), 10), 2, 0));
                        stringBuilder.Append(DanJu.GetPrintLine("找零:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-decimal.Parse(drJieSuanRow["ZhaoLingMoney"].ToString())), 10), 2, 0));
                    }
                }

                stringBuilder.Append(DanJu.GetPrintLine("合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(jieSuanMoney), 10), 2, 1));
            }
        }
        else
        {
            // With the payment list hidden, only the received total is accumulated.
            for (int j = 0; j < dtOrderJieSuan.Rows.Count; j++)
            {
                DataRow drJieSuanRow = dtOrderJieSuan.Rows[j];
                jieSuanMoney += decimal.Parse(drJieSuanRow["ShiShouMoney"].ToString());
            }
        }

        if (this.param.showPaidInfo)
        {
            stringBuilder.Append(PrintSeparatedLine());
            //应付金额
            if (CommonTool.HandleNum(decimal.Parse(orderRow["OrderShiJiMoney"].ToString()), 2, 0) != 0m)
            {
                stringBuilder.Append(DanJu.GetPrintLine("应付金额:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(orderRow["OrderShiJiMoney"].ToString())), 10), 2, 1));
            }

            //还需支付
            if (CommonTool.HandleNum(jieSuanMoney, 2, 0) != 0m)
            {
                stringBuilder.Append(DanJu.GetPrintLine("还需支付:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(orderRow["OrderShiJiMoney"].ToString()) - jieSuanMoney), 10), 2, 1));
            }

            //未送单菜品总金额
            if (CommonTool.HandleNum(sumWeiSongDan, 2, 0) != 0m)
            {
                stringBuilder.Append(DanJu.GetPrintLine("未送单:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(sumWeiSongDan), 10), 2, 1));
            }
        }

        // The order description is printed with its line breaks removed, in the remark font.
        if (this.param.showRemark && !object.Equals(orderRow["OrderDesc"], null) && !string.IsNullOrEmpty(orderRow["OrderDesc"].ToString()))
        {
            stringBuilder.Append(PrintBlank());
            stringBuilder.Append(DanJu.GetPrintLine("备注:" + this.RemoveNewlineSymbol(orderRow["OrderDesc"].ToString()), 0, selRemarkFont));
        }

        // Because && binds tighter than ||, the tip heading is printed either when member savings
        // exist and are to be shown, or when discount statistics are on.
        if (showCalHYPrice && this.param.showHuiYuanJiaChaJia && sumYuanTotal - sumHYMoney > 0m || this.param.showYouHuiStatistics)
        {
            stringBuilder.Append(PrintBlank());
            stringBuilder.Append(DanJu.GetPrintLine("-----温馨提示-----", 1, 0));
        }

        if (this.param.showYouHuiStatistics)
        {
            base.CalculateDiscountAmountForDZD(stringBuilder, orderid);
        }

        if (this.param.showTableMinConsume)
        {
            base.CalculateTableMinConsume(stringBuilder, orderid);
        }

        // The savings are the original sum minus the member price sum. For example, 150 minus 132
        // invites the guest to save 18.
        if (showCalHYPrice && this.param.showHuiYuanJiaChaJia && sumYuanTotal - sumHYMoney > 0m)
        {
            stringBuilder.Append(DanJu.GetPrintLine("邀请您成为会员,本次可以节省" + Formatter.DecimalMoneyFormatter(sumYuanTotal - sumHYMoney) + "元", 0, 1));
        }

        this.SetPositionWelcome(stringBuilder, "2");
        // A null logo position counts as bottom, matching the top-logo test, which needs exactly
        // "0".
        if (this.param.showLogo && (this.param.showLogoPosition == "1" || object.Equals(this.param.showLogoPosition, null)))
        {
            stringBuilder.Append(PrintPic("logo.png"));
        }

        if (this.param.showQrcode)
        {
            stringBuilder.Append(PrintPic("公众号.png"));
        }

        // 打印扫描付款二维码
        if (this.param.showZTPayCode)
        {
            // The "扫我付款" label is printed for any pay code type, but only types "0" to "3" add a
            // code, and type "3" adds one only when Belong is set.
            stringBuilder.Append(DanJu.GetPrintLine("扫我付款", 1, 0));
            // A null pay code type is stored back as "0", which selects the DishTransfer page.
            this.param.showZTPayCodeType = this.param.showZTPayCodeType == null ? "0" : this.param.showZTPayCodeType;
            if (this.param.showZTPayCodeType.Equals("0"))
            {
                // The page query uses "|" between name and value and "^" between pairs. The table
                // id comes from the first table row and is empty when the order has no table.
                stringBuilder.Append(PrintQrCode(Settings.WeiXinUrl + "/Stage/DishTransfer.html?GroupID|" + UserManager.CurrentGroupID.ToString() + "^StoreID|" + UserManager.CurrentStoreID.ToString() + "^ZhuoTaiUID|" + (dtOrderZhuoTai.Rows.Count > 0 ? dtOrderZhuoTai.Rows[0]["ZhuoTaiID"].ToString() : "")));
            }
            else if (this.param.showZTPayCodeType.Equals("1"))
            {
                stringBuilder.Append(PrintQrCode(Settings.WeiXinUrl + "/Stage/OrderZhuoTaiPay.html?GroupID|" + UserManager.CurrentGroupID.ToString() + "^StoreID|" + UserManager.CurrentStoreID.ToString() + "^ZhuoTaiUID|" + (dtOrderZhuoTai.Rows.Count > 0 ? dtOrderZhuoTai.Rows[0]["ZhuoTaiID"].ToString() : "")));
            }
            else if (this.param.showZTPayCodeType.Equals("2"))
            {
                stringBuilder.Append(PrintQrCode(Settings.WeiXinUrl + "/Stage/MiniTransfer.html?GroupID|" + UserManager.CurrentGroupID.ToString() + "^StoreID|" + UserManager.CurrentStoreID.ToString() + "^ZhuoTaiUID|" + (dtOrderZhuoTai.Rows.Count > 0 ? dtOrderZhuoTai.Rows[0]["ZhuoTaiID"].ToString() : "")));
            }
            else if (this.param.showZTPayCodeType.Equals("3"))
            {

                // Type "3" builds the page name from the local Belong parameter and also passes
                // IsWaiMai|0 and belong in the query.
                String belong = Settings.GetLocalParamValue("Belong", "");
                if (!string.IsNullOrEmpty(belong))
                {
                    stringBuilder.Append(PrintQrCode(Settings.WeiXinUrl + "/Stage/Aggregate/"
                    + belong + ".html?GroupID|"
                    + UserManager.CurrentGroupID.ToString()
                    + "^StoreID|" + UserManager.CurrentStoreID.ToString()
                    + "^ZhuoTaiUID|" + (dtOrderZhuoTai.Rows.Count > 0 ? dtOrderZhuoTai.Rows[0]["ZhuoTaiID"].ToString() : "")
                    + "^IsWaiMai|0^belong|" + belong));
                }

            }
        }

        // The security card picture is added only to delivery bills, and only when the
        // IsPrintSecureCard setting is "1".
        if (isWaiMai && Settings.GetSystemConfig("IsPrintSecureCard", "0").Equals("1"))
        {
            stringBuilder.Append(PrintPic("80axk.bmp"));
        }

        // The print count is recorded on every generation, whether or not it is shown, so hidden
        // prints still advance it.
        var printCount = RememberPrintCount(2, orderid, "", "", "", "");
        if (this.param.showPrintCount)
        {
            stringBuilder.Append(DanJu.GetPrintLine("第" + printCount.ToString() + "次打印", 1, 0));
        }

        // The cut command must come last so that everything above is on the same slip.
        stringBuilder.Append(PrintCutPage());
        return stringBuilder.ToString();
    }


    /// <summary> 对账单菜品打印
    /// 
    /// </summary>
    /// <param name="dtOrderZhuoTaiDish"></param>
    /// <param name="duiZhangDanText"></param>
    /// <param name="isShowPriceForZheKou">True，显示折后价，False，不显示折后价</param>
    /// <returns></returns>
    private Dictionary<string, decimal> PrintDuiZhangDan76Dish(DataTable dtOrderZhuoTaiDish, StringBuilder duiZhangDanText, bool isShowPriceForZheKou, bool showCalHYPrice)
    {
        // The three sums are returned under fixed keys that Generate reads back by name.
        // isShowPriceForZheKou receives Generate's showHuiYuanJia flag and selects the
        // member-price column layouts.
        decimal sumHYMoney = 0; //记录会员菜价，用于优化折扣使用
        decimal sumYuanTotal = 0; //记录原总价，用于优化折扣使用
        decimal sumWeiSongDan = 0; //记录未送单菜品总金额
        for (int i = 0; i < dtOrderZhuoTaiDish.Rows.Count; i++)
        {
            DataRow drDish = dtOrderZhuoTaiDish.Rows[i];
            // Rows with zero or negative quantity print nothing and add nothing to the sums. This
            // also keeps the per-unit divisions below away from a zero DishNum.
            if (decimal.Parse(drDish["DishNum"].ToString()) <= 0)
            {
                continue;
            }

            #region 配菜计算
            // The side-dish money of this row is added to the member sum and to the discounted
            // unit price.
            decimal peiCaiMoney = GetPeiCaiMoneyForDuiZhangDan(drDish);//单个菜品配菜价格
            #endregion

            // Service-fee rows are not printed as dish lines when fees are shown separately, but
            // they still count toward the original total and the not-sent total. They count toward
            // the member total too, when member prices were calculated.
            if (this.param.showServiceFee && "服务费".Equals(drDish["DishName"].ToString().Trim()))
            {
                sumYuanTotal += decimal.Parse(drDish["DishTotalMoney"].ToString());
                if (drDish["DishStatusID"].ToString().Equals("0"))
                {
                    sumWeiSongDan += decimal.Parse(drDish["DishTotalMoney"].ToString());
                }
                if (isShowPriceForZheKou & showCalHYPrice)  //折后价
                {
                    sumHYMoney += Convert.ToDecimal(drDish["DishVIPPrice"].ToString()) * Convert.ToDecimal(drDish["DishNum"].ToString())
                        + Convert.ToDecimal(drDish["DishZuoFaMoney"].ToString()) + peiCaiMoney;
                }
            }
            else
            {
                // The prefixes build up from the inside out: package, then special price, then a
                // down arrow for a discounted dish. A discounted special package prints as
                // "↓(特)(套)Name".
                string dishName = CommonTool.ConvertToBool(drDish["IsPackage"]) ? "(套)" + drDish["DishName"].ToString().Trim() : drDish["DishName"].ToString().Trim();

                if (CommonTool.ConvertToBool(drDish["IsTeJia"]))
                {
                    dishName = "(特)" + dishName;
                }
                if (decimal.Parse(drDish["DishZheKouMoney"].ToString()) > 0)
                {
                    dishName = "↓" + dishName;
                }
                // Without the method-price line, method and flavour names are appended to the dish
                // name, each gated by its own flag. With that line, they are printed separately
                // further down along with their price.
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
                // The unit price is either the recorded DishPrice or the line total divided by the
                // quantity. A total of 45 over 3 gives 15.
                decimal dishPrice = this.param.showYuanJia ? decimal.Parse(drDish["DishPrice"].ToString()) : decimal.Parse(drDish["DishTotalMoney"].ToString()) / decimal.Parse(drDish["DishNum"].ToString());




                if (isShowPriceForZheKou)
                {
                    if (showCalHYPrice)
                    {
                        // Each dish adds its VIP price times its quantity, plus its method money
                        // and side-dish money, to the member total.
                        sumHYMoney = sumHYMoney + Convert.ToDecimal(drDish["DishVIPPrice"].ToString()) * Convert.ToDecimal(drDish["DishNum"].ToString())
                        + Convert.ToDecimal(drDish["DishZuoFaMoney"].ToString()) + peiCaiMoney; //总会员价
                    }
                    // An undiscounted dish shows DishPrice. Otherwise the price is the VIP price,
                    // plus the method money spread per unit, plus the side-dish money. With VIP
                    // 20, method money 6, quantity 3 and no side dishes, this gives 22.
                    decimal zheKouPrice = decimal.Parse(drDish["DishZheKouMoney"].ToString()) == 0 ? decimal.Parse(drDish["DishPrice"].ToString()) : decimal.Parse(drDish["DishVIPPrice"].ToString()) + decimal.Parse(drDish["DishZuoFaMoney"].ToString()) / decimal.Parse(drDish["DishNum"].ToString()) + peiCaiMoney;
                    if (this.param.showHuiYuanJiaZongJia)//显示折后价，并且折后价合计之和与小计的总金额等于原总金额
                    {
                        // A name that fits in 11 columns shares its line with the figures. A
                        // longer name goes on its own line in the default font, and the figures
                        // follow under 11 blank columns.
                        if (base.GetStrLength(dishName, 1) <= 11)
                        {
                            // The columns are quantity with unit, unit price, line total and paid
                            // amount, so the paid column is the amount after discount.
                            string textForzhekou = base.FixStringLength(dishName, 11) + base.FixLeftStringLength(GetUnitFormatter(decimal.Parse(drDish["DishNum"].ToString()), drDish["UnitName"].ToString()) + drDish["UnitName"].ToString(), 7) + base.FixLeftStringLength(Formatter.DecimalFormatter(dishPrice), 6) + base.FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drDish["DishTotalMoney"].ToString())), 7) + base.FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drDish["DishPaidMoney"].ToString())), 7);
                            duiZhangDanText.Append(DanJu.GetPrintLine(textForzhekou, 0, int.Parse(param.selDishFont)));
                        }
                        else
                        {
                            duiZhangDanText.Append(DanJu.GetPrintLine(dishName, 0, 0));
                            string textForzhekou = base.FixStringLength(" ", 11) + base.FixLeftStringLength(GetUnitFormatter(decimal.Parse(drDish["DishNum"].ToString()), drDish["UnitName"].ToString()) + drDish["UnitName"].ToString(), 7) + base.FixLeftStringLength(Formatter.DecimalFormatter(dishPrice), 6) + base.FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drDish["DishTotalMoney"].ToString())), 7) + base.FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drDish["DishPaidMoney"].ToString())), 7);
                            duiZhangDanText.Append(DanJu.GetPrintLine(textForzhekou, 0, int.Parse(param.selDishFont)));
                        }

                    }
                    else
                    {
                        if (base.GetStrLength(dishName, 1) <= 11)
                        {
                            // The columns are quantity with unit, unit price, discounted unit
                            // price and line total.
                            string strDishInfo = base.FixStringLength(dishName, 11) + base.FixLeftStringLength(GetUnitFormatter(decimal.Parse(drDish["DishNum"].ToString()), drDish["UnitName"].ToString()) + drDish["UnitName"].ToString(), 7) + base.FixLeftStringLength(Formatter.DecimalFormatter(dishPrice), 6) + base.FixLeftStringLength(Formatter.DecimalFormatter(zheKouPrice), 7) + base.FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drDish["DishTotalMoney"].ToString())), 7);
                            duiZhangDanText.Append(DanJu.GetPrintLine(strDishInfo, 0, int.Parse(param.selDishFont)));
                        }
                        else
                        {
                            duiZhangDanText.Append(DanJu.GetPrintLine(dishName, 0, 0));
                            string strDishInfo = base.FixStringLength(" ", 11) + base.FixLeftStringLength(GetUnitFormatter(decimal.Parse(drDish["DishNum"].ToString()), drDish["UnitName"].ToString()) + drDish["UnitName"].ToString(), 7) + base.FixLeftStringLength(Formatter.DecimalFormatter(dishPrice), 6) + base.FixLeftStringLength(Formatter.DecimalFormatter(zheKouPrice), 7) + base.FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drDish["DishTotalMoney"].ToString())), 7);
                            duiZhangDanText.Append(DanJu.GetPrintLine(strDishInfo, 0, int.Parse(param.selDishFont)));
                        }
                    }

                }
                else
                {
                    // The plain layout gives the name 15 columns and the quantity 9, again
                    // totalling 38 columns with price and amount.
                    if (base.GetStrLength(dishName, 1) <= 15)
                    {
                        string strDishInfo = base.FixStringLength(dishName, 15) + base.FixLeftStringLength(GetUnitFormatter(decimal.Parse(drDish["DishNum"].ToString()), drDish["UnitName"].ToString()) + drDish["UnitName"].ToString(), 9) + base.FixLeftStringLength(Formatter.DecimalFormatter(dishPrice), 7) + base.FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drDish["DishTotalMoney"].ToString())), 7);
                        duiZhangDanText.Append(DanJu.GetPrintLine(strDishInfo, 0, int.Parse(param.selDishFont)));
                    }
                    else
                    {
                        duiZhangDanText.Append(DanJu.GetPrintLine(dishName, 0, 0));
                        string strDishInfo = base.FixStringLength(" ", 15) + base.FixLeftStringLength(GetUnitFormatter(decimal.Parse(drDish["DishNum"].ToString()), drDish["UnitName"].ToString()) + drDish["UnitName"].ToString(), 9) + base.FixLeftStringLength(Formatter.DecimalFormatter(dishPrice), 7) + base.FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drDish["DishTotalMoney"].ToString())), 7);
                        duiZhangDanText.Append(DanJu.GetPrintLine(strDishInfo, 0, int.Parse(param.selDishFont)));
                    }
                }
                // Method and flavour names are joined by a comma and indented by two spaces, with
                // the method money right-aligned as "+6.00" in 10 columns. A text longer than 20
                // columns takes its own line first.
                if (this.param.showZuoFaAddPrice)
                {
                    string zuoFaText = string.Empty;
                    if (!object.Equals(drDish["ZuoFaNames"], null) && !string.IsNullOrEmpty(drDish["ZuoFaNames"].ToString().Trim()))
                    {
                        zuoFaText = drDish["ZuoFaNames"].ToString().Trim();
                    }
                    if (!object.Equals(drDish["KouWeiNames"], null) && !string.IsNullOrEmpty(drDish["KouWeiNames"].ToString().Trim()))
                    {
                        if (string.IsNullOrEmpty(zuoFaText))
                        {
                            zuoFaText = drDish["KouWeiNames"].ToString().Trim();
                        }
                        else
                        {
                            zuoFaText = zuoFaText + "," + drDish["KouWeiNames"].ToString().Trim();
                        }
                    }
                    decimal zuofaKouweiPrice = decimal.Parse(drDish["DishZuoFaMoney"].ToString());
                    if (!string.IsNullOrEmpty(zuoFaText))
                    {
                        zuoFaText = "  " + zuoFaText;
                        if (base.GetStrLength(zuoFaText, 1) <= 20)
                        {
                            string strZuoFaInfo = base.FixStringLength(zuoFaText, 20) + base.FixLeftStringLength("+" + Formatter.DecimalFormatter(zuofaKouweiPrice), 10);
                            duiZhangDanText.Append(DanJu.GetPrintLine(strZuoFaInfo, 0, int.Parse(param.selDishFont)));
                        }
                        else
                        {
                            duiZhangDanText.Append(DanJu.GetPrintLine(zuoFaText, 0, int.Parse(param.selDishFont)));
                            string strZuoFaInfo = base.FixStringLength(" ", 20) + base.FixLeftStringLength("+" + Formatter.DecimalFormatter(zuofaKouweiPrice), 10);
                            duiZhangDanText.Append(DanJu.GetPrintLine(strZuoFaInfo, 0, int.Parse(param.selDishFont)));
                        }

                    }
                }
                // The dish memo gets its own line when IsHandleDishData allows it.
                if (IsHandleDishData() && !object.Equals(null, drDish["Memo"]) && !string.IsNullOrEmpty(drDish["Memo"].ToString().Trim()))
                {
                    duiZhangDanText.Append(DanJu.GetPrintLine(drDish["Memo"].ToString().Trim(), 0, 0));
                }


                //添加备菜内容
                string peicai = "";
                // The Memo6 side-dish text is split on commas with empty entries dropped, so
                // "a,,b" prints two "(配)" lines.
                if (!object.Equals(drDish["Memo6"], null) && !string.IsNullOrEmpty(drDish["Memo6"].ToString().Trim()))
                {
                    peicai = drDish["Memo6"].ToString().Trim();
                }

                if (!string.IsNullOrEmpty(peicai))
                {
                    foreach (var memo6Str in peicai.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList())
                    {
                        duiZhangDanText.Append(DanJu.GetPrintLine("(配)" + memo6Str, 0, int.Parse(param.selDishFont)));
                    }
                }

                // Only printed rows add to the original total. Rows with DishStatusID "0" also add
                // to the not-sent sum that Generate prints as "未送单".
                sumYuanTotal += decimal.Parse(drDish["DishTotalMoney"].ToString());

                if (drDish["DishStatusID"].ToString().Equals("0"))
                {
                    sumWeiSongDan += decimal.Parse(drDish["DishTotalMoney"].ToString());
                }
                // Package contents are listed under the package row when showTaoCanDish is on,
                // using the detail rows returned for this package.
                if (this.param.showTaoCanDish && CommonTool.ConvertToBool(drDish["IsPackage"]))
                {
                    List<Dictionary<string, object>> orderPackageDishDetailList = base.GetOrderPackageDishDetailList(drDish);
                    for (int k = 0; k < orderPackageDishDetailList.Count; k++)
                    {
                        Dictionary<string, object> packageDetailRow = orderPackageDishDetailList[k];
                        decimal dishPackageNum = decimal.Parse(packageDetailRow["DishNum"].ToString());
                        // With child quantities enabled, the quantity is the parent quantity times
                        // the child's gift and ordered counts, minus its refunds. Parent 2 with
                        // child count 1 and one refund gives 1. When the product is 0, the refund
                        // count itself is shown.
                        if (this.param.showTaoCanDishNum)
                        {
                            decimal dishTuicaiNum = object.Equals(packageDetailRow["TuiCaiSum"], null) || Convert.IsDBNull(packageDetailRow["TuiCaiSum"]) ? 0m : Convert.ToDecimal(packageDetailRow["TuiCaiSum"].ToString());
                            dishPackageNum = decimal.Parse(drDish["DishNum"].ToString()) * (decimal.Parse(packageDetailRow["DishZengSongNum"].ToString()) + dishPackageNum);
                            dishPackageNum = ((dishPackageNum == 0m) ? dishTuicaiNum : (dishPackageNum - dishTuicaiNum));
                        }
                        // Children whose final quantity is zero or less are not printed.
                        if (!(dishPackageNum <= 0m))
                        {
                            // A child line gives the "*" name 24 columns and the quantity 10. A
                            // longer name is printed alone, with the quantity on the next line.
                            if (base.GetStrLength("*" + packageDetailRow["DishName"].ToString().Trim()) <= 24)
                            {
                                duiZhangDanText.Append(DanJu.GetPrintLine(base.FixStringLength("*" + packageDetailRow["DishName"].ToString().Trim(), 24) + base.FixLeftStringLength(GetUnitFormatter(dishPackageNum, packageDetailRow["UnitName"].ToString()) + packageDetailRow["UnitName"]?.ToString(), 10), 0, int.Parse(param.selDishFont)));
                            }
                            else
                            {
                                duiZhangDanText.Append(DanJu.GetPrintLine("*" + packageDetailRow["DishName"].ToString().Trim(), 0, int.Parse(param.selDishFont)));
                                duiZhangDanText.Append(DanJu.GetPrintLine(base.FixStringLength("*", 24) + base.FixLeftStringLength(GetUnitFormatter(dishPackageNum, packageDetailRow["UnitName"].ToString()) + packageDetailRow["UnitName"]?.ToString(), 10), 0, int.Parse(param.selDishFont)));
                            }
                            // Child memos follow the same IsHandleDishData rule as the dish memo.
                            if (IsHandleDishData() && !object.Equals(null, packageDetailRow["Memo"]) && !string.IsNullOrEmpty(packageDetailRow["Memo"].ToString().Trim()))
                            {
                                duiZhangDanText.Append(DanJu.GetPrintLine(packageDetailRow["Memo"].ToString().Trim(), 0, 0));
                            }
                        }
                    }
                }
            }
        }

        return new Dictionary<string, decimal>() {
                { "sumHYMoney", sumHYMoney }, { "sumYuanTotal", sumYuanTotal },{ "sumWeiSongDan",sumWeiSongDan}
            };
    }
}
