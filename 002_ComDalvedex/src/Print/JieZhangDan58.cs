/*
 * Builds the text of a checkout bill for the 五十八毫米 paper type from an order's history tables.
 * Generate runs its queries first. It then appends sections to one StringBuilder in a fixed order:
 * header, dish lines, totals, discounts, statistics, payments, member and points details, images,
 * print count, page cut, PrintQianXiang output and invoice vouchers. The result is returned
 * through PrintDanJuNum. Whether any dish row has a Memo8 value decides the dish path: grouping by
 * Memo8 inside Generate, or PrintJieZhangDan58Dish, optionally split by dish or statistics type.
 * The param settings steer nearly every section, and EscapeSqlValue wraps every value spliced into
 * SQL.
 */
using Com.Dalvedex.Common;
namespace Com.Dalvedex.Print
{
    using Com.Dalvedex.Common;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// Bill generator that fixes the paper type to 五十八毫米, reads its settings from the
    /// "JieZhangDan58" config key and replaces Generate. Query execution, the param settings, the
    /// fixed-width text helpers and the print helpers it calls are defined outside this class.
    /// </summary>
    public class JieZhangDan58 : JieZhangDan
    {
        /// <summary>
        /// Sets paperType after the implicit base constructor call, so every instance of this class
        /// carries the 五十八毫米 type.
        /// </summary>
        public JieZhangDan58()
        {
            this.paperType = E_PAPER_TYPE.五十八毫米;
        }

        /// <summary>
        /// Hands the command to the base constructor first, so paperType is assigned after base
        /// initialisation and replaces any value set there.
        /// </summary>
        public JieZhangDan58(IDbCommand cmd) : base(cmd)
        {
            this.paperType = E_PAPER_TYPE.五十八毫米;
        }

        /// <summary>
        /// Returns the stored settings string for this bill layout from the "JieZhangDan58" system
        /// config key, or an empty string when the key is absent.
        /// </summary>
        protected override string GetDanJuParam()
        {
            return Settings.GetSystemConfig("JieZhangDan58", "");
        }

        /// <summary>
        /// Produces the whole bill for orderid, or "" when no HisOrderInfo row has that UID.
        /// isWaiMai swaps the dine-in header for the delivery address block and enables the
        /// secure-card image. isBuDa adds "(补)" to the title and is passed on to PrintDanJuNum
        /// together with isWeiXin. isOpenQianXiang appends PrintQianXiang output after the page
        /// cut, and isPrintFaPiao enables the invoice QR image. Several param fields are reassigned
        /// while the text is built, so their values after the call can differ from before.
        /// </summary>
        public override string Generate(string orderid, bool isOpenQianXiang, bool isWeiXin, bool isWaiMai, bool isBuDa, bool isPrintFaPiao = false)
        {
            #region  判断配置是否为空，为空则赋值

            // Each line keeps the current setting unless Equals(null) reports it as null, and then
            // falls back to the literal shown. That is false for most switches, true for
            // showYHQType, showMemberPoints, showPrintThirdPartyVoucherCode and showRemark, "0"
            // for the two font selectors and "1" for selRemarkPosition, which puts the order
            // remark at the bottom of the bill.
            param.showDishTypeName = !param.showDishTypeName.Equals(null) ? param.showDishTypeName : false;
            param.showDishStatisticsTypeName = !param.showDishStatisticsTypeName.Equals(null) ? param.showDishStatisticsTypeName : false;
            param.selWMTitleFont = object.Equals(param.selWMTitleFont, null) ? "0" : param.selWMTitleFont;
            param.showYHQType = param.showYHQType.Equals(null) ? true : param.showYHQType;
            param.showZuoFaAddPrice = !param.showZuoFaAddPrice.Equals(null) ? param.showZuoFaAddPrice : false;
            param.showCallNumberCode = !param.showCallNumberCode.Equals(null) ? param.showCallNumberCode : false;
            param.showHYNameJM = !param.showHYNameJM.Equals(null) ? param.showHYNameJM : false;

            param.showJieSuanTime = !param.showJieSuanTime.Equals(null) ? param.showJieSuanTime : false;
            param.showConsumptionTotalAddZSMoney = !param.showConsumptionTotalAddZSMoney.Equals(null) ? param.showConsumptionTotalAddZSMoney : false;
            param.showServiceFee = !param.showServiceFee.Equals(null) ? param.showServiceFee : false;
            param.showMemberPoints = param.showMemberPoints.Equals(null) ? true : param.showMemberPoints;
            param.showMergeSameTaoCan = !param.showMergeSameTaoCan.Equals(null) ? param.showMergeSameTaoCan : false;
            param.showPhone = !param.showPhone.Equals(null) ? param.showPhone : false;
            param.selDishFont = object.Equals(param.selDishFont, null) ? "0" : param.selDishFont;
            param.selRemarkPosition = object.Equals(param.selRemarkPosition, null) ? "1" : param.selRemarkPosition;
            param.showOrderSource = !param.showOrderSource.Equals(null) ? param.showOrderSource : false;
            param.showPrintThirdPartyVoucherCode = param.showPrintThirdPartyVoucherCode.Equals(null) ? true : param.showPrintThirdPartyVoucherCode;
            param.showDishTotalNum = !param.showDishTotalNum.Equals(null) ? param.showDishTotalNum : false;
            param.showRemark = param.showRemark.Equals(null) ? true : param.showRemark;

            #endregion

            #region 查询SQL生成

            // Header and table queries filter on the order id. Like every value spliced into SQL
            // here, it passes through EscapeSqlValue, which doubles single quotes so a quote in
            // the id stays inside the string literal.
            string sql = "SELECT * FROM HisOrderInfo with(nolock) WHERE UID='" + EscapeSqlValue(orderid) + "'";
            string sqlZhuoTai = "SELECT * FROM HisOrderZhuoTai with(nolock) WHERE OrderID='" + EscapeSqlValue(orderid) + "'";

            string sqlDish = "";

            // Finds dish rows whose Memo8 is set: not NULL, not empty and not the literal ('')
            // that the doubled quotes in the SQL spell out. Its row count picks both the dish
            // query below and, later, the printing path. No rows means the typed or merged query
            // plus PrintJieZhangDan58Dish; any row means the plain query grouped by Memo8.
            string sqlMemo8 = "select * from HisOrderZhuoTaiDish with(nolock) where OrderID= '" + EscapeSqlValue(orderid) + "' and Memo8!='' and Memo8  is not NULL  and Memo8!='('''')' ";
            DataTable tmp = ExecuteQuery(sqlMemo8);
            if (tmp.Rows.Count <= 0)
            {

                // Without merging, each dish row is kept as it is. selDishDisplay "0" orders by
                // the row's own DishDisplayOrder then AddTime; any other value orders by dish type
                // PrintOrder then dish DisplayOrder.
                if (!this.param.showMergeSameDishPrint)
                {
                    String pa = "";
                    if (param.selDishDisplay.Equals("0"))
                    {
                        pa = "  t.DishDisplayOrder,t.AddTime ";
                    }
                    else
                    {
                        pa = " BaseDishType.PrintOrder,BaseDish.DisplayOrder ";
                    }

                    // The inner union combines top-level non-package rows, with UID forced to
                    // '-1', and package rows with their real UID. The real UID matters because the
                    // package detail lookup matches HisOrderPackageDishDetail.OrderZhuoTaiDishID
                    // against it. Rows without a statistics type get '系统类型' for both
                    // StatisticsTypeUID and StatisticsName, so grouping by statistics type still
                    // has a key.
                    sqlDish = "select t.*,BaseDish.Memo,BaseDish.SalePrice,BaseDishType.TypeName,IFNULL(BaseDishStatisticsType.UID,'系统类型') as StatisticsTypeUID,IFNULL(BaseDishStatisticsType.StatisticsName,'系统类型') as StatisticsName from (SELECT '-1' AS UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishTotalMoney DishTotalMoney,DishZuoFaMoney DishZuoFaMoney,DishNum DishNum,DishTuiCaiNum DishTuiCaiNum,DishZengSongNum DishZengSongNum,DishZheKouMoney DishZheKouMoney,DishPaidMoney DishPaidMoney,IsPackage,DishTypeID,IsTeJia,Memo6,AddTime,DishDisplayOrder  FROM HisOrderZhuoTaiDish with(nolock) WHERE  OrderID='" + EscapeSqlValue(orderid) + "' AND IsPackage <> 1 AND IFNULL(ParentID,'')= '' " +
                         "  UNION ALL SELECT UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishTotalMoney,DishZuoFaMoney,DishNum,DishTuiCaiNum,DishZengSongNum,DishZheKouMoney,DishPaidMoney,IsPackage,DishTypeID,IsTeJia,Memo6,AddTime,DishDisplayOrder FROM HisOrderZhuoTaiDish with(nolock) WHERE OrderID='" + EscapeSqlValue(orderid) + "' AND IsPackage = 1)  as t INNER JOIN BaseDish with(nolock) ON BaseDish.UID = t.DishID INNER JOIN BaseDishType with(nolock) ON BaseDishType.UID = t.DishTypeID  LEFT JOIN BaseDishStatisticsType on BaseDishStatisticsType.UID=BaseDish.StatisticsTypeID ORDER BY  " + pa + "";
                }
                else
                {
                    // Merging sums quantity and money columns over non-package rows that agree on
                    // dish, names, unit, prices, type, special flag and Memo6. Two rows of one
                    // dish with DishNum 1 and 2 and DishTotalMoney 10 and 20 become one row with
                    // DishNum 3 and DishTotalMoney 30. Package rows are still listed one by one,
                    // UNION removes exact duplicate rows, and the order is type PrintOrder then
                    // dish DisplayOrder whatever selDishDisplay says.
                    sqlDish = "select t.*,BaseDish.Memo,BaseDish.SalePrice,BaseDishType.TypeName,IFNULL(BaseDishStatisticsType.UID,'系统类型') as StatisticsTypeUID,IFNULL(BaseDishStatisticsType.StatisticsName,'系统类型') as StatisticsName from (SELECT '-1' AS UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,"
                   + "SUM(DishTotalMoney) DishTotalMoney,"
                   + "SUM(DishZuoFaMoney) DishZuoFaMoney,"
                   + "SUM(DishNum) DishNum,"
                   + "SUM(DishTuiCaiNum) DishTuiCaiNum,"
                   + "SUM(DishZengSongNum) DishZengSongNum,"
                   + "SUM(DishZheKouMoney) DishZheKouMoney,"
                   + "SUM(DishPaidMoney) DishPaidMoney,"
                   + "IsPackage,DishTypeID,IsTeJia,IFNULL(Memo6,'') AS Memo6"
                   + "  FROM HisOrderZhuoTaiDish with(nolock) WHERE  OrderID='" + EscapeSqlValue(orderid) + "' AND IsPackage <> 1 AND IFNULL(ParentID,'')= '' "
                     + "  GROUP BY  DishID,DishName,ZuoFaNames,KouWeiNames,DishPrice,DishVIPPrice,UnitName,IsPackage,DishTypeID,IsTeJia,IFNULL(Memo6,'') "
                  + " UNION SELECT UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishTotalMoney,DishZuoFaMoney,DishNum,DishTuiCaiNum,DishZengSongNum,DishZheKouMoney,DishPaidMoney,IsPackage,DishTypeID,IsTeJia,Memo6"
                   + " FROM HisOrderZhuoTaiDish with(nolock) WHERE OrderID='" + EscapeSqlValue(orderid) + "' AND IsPackage = 1)  as t INNER JOIN BaseDish with(nolock) ON BaseDish.UID = t.DishID INNER JOIN BaseDishType with(nolock) ON BaseDishType.UID = t.DishTypeID  LEFT JOIN BaseDishStatisticsType on BaseDishStatisticsType.UID=BaseDish.StatisticsTypeID ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder";

                    /*是否合并套餐下相同的菜品打印的方法*/
                    if (this.param.showMergeSameTaoCan)
                    {
                        #region 是否合并套餐下相同的菜品打印的SQL

                        // With showMergeSameTaoCan, top-level package rows are also summed, with
                        // ZuoFaNames and KouWeiNames blanked so packages that differ only there
                        // merge into one row. Every row now has UID '-1' and carries OrderID. That
                        // is why, for exactly this pair of settings, the package detail lookup
                        // switches to a query keyed on OrderID and PackageID instead of UID.
                        sqlDish = " select t.*,BaseDish.Memo,BaseDish.SalePrice,BaseDishType.TypeName ,IFNULL(BaseDishStatisticsType.UID,'系统类型') as StatisticsTypeUID,IFNULL(BaseDishStatisticsType.StatisticsName,'系统类型') as StatisticsName  from("
                   + " SELECT '-1' AS UID,OrderID, DishID, DishName, ZuoFaNames, KouWeiNames, UnitName, DishPrice, DishVIPPrice, SUM(DishTotalMoney) DishTotalMoney, "
                   + "  SUM(DishZuoFaMoney) DishZuoFaMoney,   SUM(DishNum) DishNum,   SUM(DishTuiCaiNum) DishTuiCaiNum,   SUM(DishZengSongNum) DishZengSongNum,   SUM(DishZheKouMoney) DishZheKouMoney,   SUM(DishPaidMoney) DishPaidMoney,   IsPackage,   DishTypeID,   IsTeJia,   IFNULL(Memo6,'') AS Memo6   "
                   + "  FROM HisOrderZhuoTaiDish WHERE  OrderID = '" + EscapeSqlValue(orderid) + "' AND IsPackage <> 1 AND IFNULL(ParentID, '') = ''   "
                   + "  GROUP BY DishID, DishName, ZuoFaNames, KouWeiNames, DishPrice, DishVIPPrice, UnitName, IsPackage, DishTypeID, IsTeJia, IFNULL(Memo6,''),OrderID  "
                   + "  UNION   "
                   + "  SELECT '-1' as UID,OrderID, DishID, DishName,'' as ZuoFaNames,'' as KouWeiNames, UnitName, DishPrice, DishVIPPrice, "
                   + " SUM(DishTotalMoney) DishTotalMoney, SUM(DishZuoFaMoney) DishZuoFaMoney, SUM(DishNum) DishNum, SUM(DishTuiCaiNum) DishTuiCaiNum, "
                   + " SUM(DishZengSongNum) DishZengSongNum, SUM(DishZheKouMoney) DishZheKouMoney, SUM(DishPaidMoney) DishPaidMoney, IsPackage, DishTypeID, "
                   + " IsTeJia, IFNULL(Memo6,'') AS Memo6   FROM HisOrderZhuoTaiDish WHERE OrderID = '" + EscapeSqlValue(orderid) + "' AND IsPackage = 1 AND IFNULL(ParentID, '') = ''   "
                   + " GROUP BY DishID, DishName, DishPrice, DishVIPPrice, UnitName, IsPackage, DishTypeID, IsTeJia, IFNULL(Memo6,''),OrderID  "
                   + ") as t  INNER JOIN BaseDish ON BaseDish.UID = t.DishID  INNER JOIN BaseDishType ON BaseDishType.UID = t.DishTypeID  LEFT JOIN BaseDishStatisticsType on BaseDishStatisticsType.UID=BaseDish.StatisticsTypeID  ORDER BY BaseDishType.PrintOrder, BaseDish.DisplayOrder";

                        #endregion
                    }
                }

            }
            else
            {
                // In the Memo8 case every dish row of the order is read unmerged, including rows
                // that have a ParentID. All HisOrderZhuoTaiDish columns come through, so Memo8,
                // UID and OrderID are available to the printing loop, which groups these rows by
                // Memo8.
                sqlDish = "select HisOrderZhuoTaiDish.*,BaseDish.Memo,BaseDish.SalePrice,BaseDishType.TypeName ,IFNULL(BaseDishStatisticsType.UID,'系统类型') as StatisticsTypeUID,IFNULL(BaseDishStatisticsType.StatisticsName,'系统类型') as StatisticsName from HisOrderZhuoTaiDish with(nolock) inner join BaseDish with(nolock) on BaseDish.UID=HisOrderZhuoTaiDish.DishID inner join BaseDishType with(nolock) ON BaseDishType.UID = HisOrderZhuoTaiDish.DishTypeID  LEFT JOIN BaseDishStatisticsType on BaseDishStatisticsType.UID=BaseDish.StatisticsTypeID where HisOrderZhuoTaiDish.OrderID='" + EscapeSqlValue(orderid) + "' order by BaseDishType.PrintOrder,BaseDish.DisplayOrder ";
            }

            // Discount rows whose BAK2 is not '0'; the LEFT JOIN keeps rows that have no template.
            // Only the row count and the first row's ZKName are read below.
            string sqlZheKou = "SELECT HisOrderZheKou.*,BaseZheKouTemplate.IsHuiYuanPrice FROM HisOrderZheKou with(nolock) LEFT JOIN BaseZheKouTemplate with(nolock) ON HisOrderZheKou.ZKID = BaseZheKouTemplate.UID WHERE HisOrderZheKou.OrderID='" + EscapeSqlValue(orderid) + "' AND HisOrderZheKou.BAK2 <> '0'";
            // Returns only valid settlement rows whose CWKMID matches a BaseCaiWuKeMu row, in
            // JieSuanOrder order, which is the order payment lines print in. IfShiShou from the
            // join decides which rows count toward the received amount.
            string sqlJieSuan = "SELECT HisOrderJieSuan.*,BaseCaiWuKeMu.IfShiShou FROM HisOrderJieSuan with(nolock) INNER JOIN BaseCaiWuKeMu with(nolock) ON HisOrderJieSuan.CWKMID = BaseCaiWuKeMu.UID WHERE HisOrderJieSuan.OrderID='" + EscapeSqlValue(orderid) + "' AND HisOrderJieSuan.IsValid = 1 ORDER BY HisOrderJieSuan.JieSuanOrder";
            // The current login's id selects the user row; like the order id, it passes through
            // EscapeSqlValue.
            string loginID = UserManager.CurrentUserID;
            string sqlUser = "SELECT * FROM SysGroupUser WHERE UID='" + EscapeSqlValue(loginID) + "'";

            #endregion

            #region 查询数据库并判断结果集是否为空

            // The header row is looked up first. When it is missing, the method returns "" before
            // any other query except the Memo8 check has run. dr is the order's header row for the
            // rest of the method.
            DataTable dt = this.ExecuteQuery(sql);
            if (0 >= dt.Rows.Count)
            {
                return "";
            }
            DataRow dr = dt.Rows[0];

            /*是否重新查询统计类型统计数据的方法*/
            #region  是否重新查询统计类型统计数据
            DataTable dtstatisticsTypeData = null;
            // The statistics summary is queried only when showStatisticsType is on, and its later
            // use tests showStatisticsType first, so the null table is not touched otherwise. Rows
            // are summed per statistics type, types missing from BaseDishStatisticsType are
            // labelled '其它', and groups sort by StatisticsCode read as an integer after removing
            // '#', so '#12' sorts as 12.
            if (param.showStatisticsType)
            {
                string sd = "SELECT IFNULL(sum(DishTotalMoney),0) as DishTotalMoney,IFNULL(sum(DishPaidMoney),0) as DishPaidMoney,IFNULL(StatisticsName,'其它') as StatisticsName FROM (  SELECT HisOrderZhuoTaiDish.DishTotalMoney,HisOrderZhuoTaiDish.DishPaidMoney,BaseDishStatisticsType.StatisticsName,CAST(replace(BaseDishStatisticsType.StatisticsCode,'#','') AS int) as StatisticsCode from HisOrderZhuoTaiDish with(nolock)  INNER JOIN BaseDish with(nolock) ON BaseDish.UID = HisOrderZhuoTaiDish.DishID  LEFT JOIN BaseDishStatisticsType with(nolock) ON BaseDish.StatisticsTypeID = BaseDishStatisticsType.UID  WHERE HisOrderZhuoTaiDish.OrderID = '" + EscapeSqlValue(orderid) + "') as t GROUP BY StatisticsCode,StatisticsName order by StatisticsCode";
                dtstatisticsTypeData = this.ExecuteQuery(sd);
            }

            #endregion

            DataTable dtZhuoTai = this.ExecuteQuery(sqlZhuoTai);
            // The dish rows become a list of column-name dictionaries. Every later dish, subtotal,
            // quantity, service-fee, refund and giveaway step reads this list, so column names
            // from the dish queries such as StatisticsTypeUID, TypeName and DishPaidMoney must
            // stay as they are.
            List<Dictionary<string, object>> orderZhuoTaiDishList = EntityTool.ToDictionaryList(this.ExecuteQuery(sqlDish));
            DataTable dtZheKou = this.ExecuteQuery(sqlZheKou);
            DataTable dtJieSuan = this.ExecuteQuery(sqlJieSuan);
            DataTable dtUser = this.ExecuteQuery(sqlUser);

            #region 方法调整


            // Default label for the order discount line. The loop reads ZKName from the first
            // discount row only and stops; with no discount rows, "折扣" stays.
            string ZKName = "折扣";
            for (int i = 0; i < dtZheKou.Rows.Count; i++)
            {
                ZKName = dtZheKou.Rows[i]["ZKName"].ToString();
                break;
            }

            #endregion

            #region 生成打印字符串

            // Collects all print text and commands in print order. Each section only appends, so
            // moving a block moves where it prints.
            StringBuilder jieZhangDanText = new StringBuilder();
            /*打印logo*/
            if (param.showLogo && param.showLogoPosition == "0")
            {
                // Top logo only for position "0"; the bottom logo near the end prints for "1" or a
                // null position.
                jieZhangDanText.Append(PrintPic("logo.png"));
            }
            /*结账单版本元显示「结账单」，补打显示「结账单(补)」，已反结显示「结账单（反）」*/
            string titleTmp = isBuDa ? "结账单(补)" : "结账单";
            // A settled-then-reversed order gets "(反)" after the title, so a reprint of such an
            // order reads "结账单(补)(反)". int.Parse throws if FanJieSuanNum is not an integer string.
            if (int.Parse(dr["FanJieSuanNum"].ToString()) > 0)
            {
                titleTmp = titleTmp + "(反)";
            }
            // Prints the order index from OrderCode only when IsGenerateOrderCodeForWebOrder is
            // "1"; any other value, including the "0" default, skips it.
            if (string.Equals(Settings.GetSystemConfig("IsGenerateOrderCodeForWebOrder", "0"), "1"))
            {
                jieZhangDanText.Append(GetOrderIndex(dr["OrderCode"].ToString()));
            }
            /*打印 ：门店欢迎标语*/
            this.SetPositionWelcome(jieZhangDanText, "0");
            // The welcome slogan helper is called with position "0" before the title and "1" after
            // it; position "2" is used later, before the bottom remark.
            SetTitle(jieZhangDanText, titleTmp, param);
            this.SetPositionWelcome(jieZhangDanText,"1");
            jieZhangDanText.Append(PrintBlank());
            /*打印桌台列表*/
            string waiterNameTmp = "";
            string zhuoTaiNames = "";
            // Table names are joined with commas in query order. The waiter comes from the first
            // row with a non-empty WaiterName. Rows A1 and A2 give "A1,A2" once TrimEnd drops the
            // last comma.
            for (int i = 0; i < dtZhuoTai.Rows.Count; i++)
            {
                zhuoTaiNames += dtZhuoTai.Rows[i]["ZhuoTaiName"] != null ? dtZhuoTai.Rows[i]["ZhuoTaiName"].ToString() + "," : "";
                if (string.IsNullOrEmpty(waiterNameTmp))
                {
                    waiterNameTmp = dtZhuoTai.Rows[i]["WaiterName"] == null ? "" : dtZhuoTai.Rows[i]["WaiterName"].ToString();
                }
            }

            zhuoTaiNames = zhuoTaiNames.TrimEnd(',');

            // int.TryParse assigns ztFont even when parsing fails, so a null or non-numeric ztFont
            // setting prints the table line with font 0, not 3.
            int ztFont = 3;
            int.TryParse(param.ztFont, out ztFont);

            jieZhangDanText.Append(DanJu.GetPrintLine(zhuoTaiNames, 1, ztFont));
            jieZhangDanText.Append(PrintBlank());
            /*打印账单备注*/
            if (param.showRemark && !dr["OrderDesc"].Equals(null) && !string.IsNullOrEmpty(dr["OrderDesc"].ToString()) && param.selRemarkPosition == "0")
            {
                // Prints the remark at the top only when selRemarkPosition is "0".
                // RemoveNewlineSymbol strips line breaks from OrderDesc, and selRemarkFont picks
                // the font, 0 when it is null. Convert.ToInt32 throws on a non-numeric font value.
                jieZhangDanText.Append(DanJu.GetPrintLine("备注:" + RemoveNewlineSymbol(dr["OrderDesc"].ToString()), 0, object.Equals(param.selRemarkFont, null) ? 0 : Convert.ToInt32(param.selRemarkFont)));
                jieZhangDanText.Append(PrintBlank());
            }

            /*打印参看单据设置 = false*/
            string cashierNameTmp = dr["JieSuanUserName"].Equals(null) ? "" : dr["JieSuanUserName"].ToString();
            // The expression gives false only when the setting is false and not reported as null,
            // and true otherwise. A false setting stays false and one reported as null turns on.
            // The same rule applies to showCashier1, showKaiTaiTime1 and later showPrintTime1.
            param.showPeople1 = (bool)(!param.showPeople1 && !param.showPeople1.Equals(null)) ? false : true;
            param.showCashier1 = (bool)(!param.showCashier1 && !param.showCashier1.Equals(null)) ? false : true;
            param.showKaiTaiTime1 = (bool)(!param.showKaiTaiTime1 && !param.showKaiTaiTime1.Equals(null)) ? false : true;

            /* 打印订单来源*/
            if (param.showOrderSource)
            {
                // Order source goes before the cashier line and prints for dine-in and delivery
                // orders alike.
                this.printOrderSourceForJieZhangDan(jieZhangDanText, dr);
            }

            if (param.showCashier1)
            {
                // The cashier name comes from JieSuanUserName of the header row and prints for
                // dine-in and delivery orders.
                jieZhangDanText.Append(DanJu.GetPrintLine("收银员：" + cashierNameTmp, 0, 0));
            }
            // Dine-in orders print waiter, people count, meal period, member name, phone, bill
            // number, opening time and settlement time, each behind its own switch. Delivery
            // orders instead read the address row and print bill number and customer details.
            if (!isWaiMai)
            {
                if (param.showWaiter)
                {
                    jieZhangDanText.Append(DanJu.GetPrintLine("服务员：" + waiterNameTmp, 0, 0));
                }
                if (param.showPeople1)
                {
                    jieZhangDanText.Append(DanJu.GetPrintLine("人数：" + dr["TotalPeopleNum"], 0, 0));
                }
                //餐别方法
                if (param.showCanBie)
                {
                    // The meal period is looked up from the order's AddTime, passed as text in the
                    // "yyyy-MM-ddTHH:mm:ss" form.
                    jieZhangDanText.Append(DanJu.GetPrintLine("餐别：" + GetCanBieByAddTime(Convert.ToDateTime(dr["AddTime"]).ToString("yyyy-MM-ddTHH:mm:ss")), 0, 0));
                }
                if (param.showRelatedMemberInfo && !dr["MemberName"].Equals(null) && !string.IsNullOrEmpty(dr["MemberName"].ToString()))
                {
                    jieZhangDanText.Append(DanJu.GetPrintLine("会员名称：" + dr["MemberName"].ToString(), 0, 0));
                }
                // Contact phone comes from the header's BAK3 column and is printed only when it is
                // not empty.
                if (param.showPhone && !dr["BAK3"].Equals(null) && !string.IsNullOrEmpty(dr["BAK3"].ToString()))
                {
                    jieZhangDanText.Append(DanJu.GetPrintLine("联系电话：" + dr["BAK3"].ToString(), 0, 0));
                }
                if (param.showZhangDanHao || param.showZhangDanHao.Equals(null))
                {
                    if (param.showOrderCodeBigger)
                    {
                        // The last four characters of OrderCode print in DanJu.SIZE_NORMAL_BIG and
                        // the rest in normal size, so "A00012345" prints "A0001" normally and
                        // "2345" large. OrderCode must be at least four characters long; a shorter
                        // one makes Substring throw.
                        jieZhangDanText.Append(DanJu.GetPrintLine("账单号：" + dr["OrderCode"].ToString().Substring(0, dr["OrderCode"].ToString().Length - 4) + GetAnotherPrintCmd(dr["OrderCode"].ToString().Substring(dr["OrderCode"].ToString().Length - 4, 4), 0, DanJu.SIZE_NORMAL_BIG), 0, 0));
                    }
                    else
                    {
                        jieZhangDanText.Append(DanJu.GetPrintLine("账单号：" + dr["OrderCode"], 0, 0));
                    }
                }
                if (param.showKaiTaiTime1)
                {
                    jieZhangDanText.Append(DanJu.GetPrintLine("开台时间：" + Convert.ToDateTime(dr["AddTime"]).ToString("yyyy-MM-dd HH:mm:ss"), 0, 0));
                }
                // Settlement time uses the same format as the opening time and prints only when
                // showJieSuanTime is on.
                if (param.showJieSuanTime && !dr["JieSuanTime"].Equals(null))
                {
                    jieZhangDanText.Append(DanJu.GetPrintLine("结算时间：" + Convert.ToDateTime(dr["JieSuanTime"]).ToString("yyyy-MM-dd HH:mm:ss"), 0, 0));
                }
            }
            else
            {
                // Delivery details come from the first HisOrderWaiMaiAddress row of the order.
                // Without such a row, no bill number or customer lines print for a delivery order.
                string sql1 = "SELECT * FROM HisOrderWaiMaiAddress with(nolock) WHERE OrderId = '" + EscapeSqlValue(orderid) + "'";
                DataTable dt1 = ExecuteQuery(sql1);
                if (dt1.Rows.Count > 0)
                {
                    DataRow dr1 = dt1.Rows[0];
                    if (param.showOrderCodeBigger)
                    {
                        jieZhangDanText.Append(DanJu.GetPrintLine("账单号：" + dr["OrderCode"].ToString().Substring(0, dr["OrderCode"].ToString().Length - 4) + GetAnotherPrintCmd(dr["OrderCode"].ToString().Substring(dr["OrderCode"].ToString().Length - 4, 4), 0, DanJu.SIZE_NORMAL_BIG), 0, 0));
                    }
                    else
                    {
                        jieZhangDanText.Append(DanJu.GetPrintLine("账单号：" + dr["OrderCode"], 0, 0));
                    }
                    // Customer, phone and address lines use selWMTitleFont, defaulted to "0"
                    // above; Convert.ToInt32 throws if it is not numeric.
                    jieZhangDanText.Append(DanJu.GetPrintLine("顾客：" + dr1["LinkName"], 0, Convert.ToInt32(param.selWMTitleFont)));
                    jieZhangDanText.Append(DanJu.GetPrintLine("联系电话：" + dr1["LinkTel"], 0, Convert.ToInt32(param.selWMTitleFont)));
                    jieZhangDanText.Append(DanJu.GetPrintLine("地址：" + dr1["Address"], 0, Convert.ToInt32(param.selWMTitleFont)));
                    // ArriveTime is read as text, its "T" replaced by a space and reparsed into
                    // "yyyy-MM-dd HH:mm:ss". A blank value prints the label with nothing after it.
                    jieZhangDanText.Append(DanJu.GetPrintLine("预约时间：" + (string.IsNullOrWhiteSpace(dr1["ArriveTime"].ToString()) ? "" : DateTime.Parse(dr1["ArriveTime"].ToString().Replace("T", " ")).ToString("yyyy-MM-dd HH:mm:ss")), 0, 0));
                }
            }
            param.showPrintTime1 = (bool)(!param.showPrintTime1 && !param.showPrintTime1.Equals(null)) ? false : true;
            if (param.showPrintTime1)
            {
                // Print time is the local clock at the moment the text is built, not the
                // settlement time.
                jieZhangDanText.Append(DanJu.GetPrintLine("打印时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 0, 0));
            }
            // This separator closes the header, whichever of the dine-in or delivery blocks
            // printed.
            jieZhangDanText.Append(this.PrintSeparatedLine());

            #endregion


            #region 菜品打印信息
            // Repeats the Memo8 test from the query stage, so the printing path always matches the
            // dish query that ran: the Memo8 path needs the Memo8 and UID columns of the plain
            // query.
            if (tmp.Rows.Count <= 0)
            {
                //58专用打印
                if (DanJu.isAiBaoPrinter)
                {
                    // Column header for the AiBao layout (item name, quantity, amount), spaced to
                    // match the 16, 6 and 7 character widths used in PrintJieZhangDan58Dish.
                    jieZhangDanText.Append(DanJu.GetPrintLine("品名              数量   金额", 0, 0));
                    jieZhangDanText.Append(PrintSeparatedLine());
                    // Dishes are split into titled groups only when selDishDisplay is "1" and one
                    // of the type switches is on; otherwise the whole list goes to
                    // PrintJieZhangDan58Dish in query order.
                    if (this.param.showDishTypeName || param.showDishStatisticsTypeName)
                    {
                        if (this.param.selDishDisplay.Equals("1"))
                        {
                            // Builds group keys in order of first appearance: DishTypeID when
                            // showDishTypeName is on, StatisticsTypeUID when only
                            // showDishStatisticsTypeName is on. Rows of types T1, T2, T1 give the
                            // keys T1 then T2.
                            List<string> listDishType = new List<string>();
                            for (int i = 0; i < orderZhuoTaiDishList.Count; i++)
                            {
                                string sDishTypeTmp = orderZhuoTaiDishList[i]["DishTypeID"].ToString();
                                string sStatisticsTypeTmp = orderZhuoTaiDishList[i]["StatisticsTypeUID"].ToString();
                                if (this.param.showDishTypeName && listDishType.IndexOf(sDishTypeTmp) == -1)
                                {
                                    listDishType.Add(sDishTypeTmp);
                                }
                                else if (param.showDishStatisticsTypeName && listDishType.IndexOf(sStatisticsTypeTmp) == -1)
                                {
                                    listDishType.Add(sStatisticsTypeTmp);
                                }
                            }

                            for (int i = 0; i < listDishType.Count; i++)
                            {
                                List<Dictionary<string, object>> orderZhuoTaiDishListTmp = new List<Dictionary<string, object>>();
                                if (this.param.showDishTypeName)
                                {
                                    // Each group takes, in query order, the rows whose type or
                                    // statistics key equals the current key, using the same switch
                                    // that built the keys.
                                    orderZhuoTaiDishListTmp = orderZhuoTaiDishList.Where(p => p["DishTypeID"].ToString().Equals(listDishType[i])).ToList();
                                }
                                else
                                {
                                    orderZhuoTaiDishListTmp = orderZhuoTaiDishList.Where(p => p["StatisticsTypeUID"].ToString().Equals(listDishType[i])).ToList();
                                }

                                // A group prints neither heading nor dishes unless
                                // JudgeIfPrintTypeName accepts the group's rows under the current
                                // showServiceFee setting.
                                if (JudgeIfPrintTypeName(orderZhuoTaiDishListTmp, this.param.showServiceFee))
                                {
                                    //菜品第一项必有
                                    String typeNameTmp = orderZhuoTaiDishListTmp.Count > 0 ? (this.param.showDishTypeName ? orderZhuoTaiDishListTmp[0]["TypeName"].ToString() : orderZhuoTaiDishListTmp[0]["StatisticsName"].ToString()) : "";
                                    // The heading name comes from the group's first row: TypeName
                                    // or StatisticsName, to match the key kind. An empty group
                                    // gives an empty name.
                                    try
                                    {
                                        decimal sumMony = 0;

                                        // With showServiceFee on, rows named "服务费" are left out of
                                        // the subtotal, matching PrintJieZhangDan58Dish, which
                                        // does not list them. Rows of 30 and 12 plus a 服务费 of 5
                                        // give 42.
                                        if (this.param.showServiceFee)
                                        {
                                            sumMony = orderZhuoTaiDishListTmp.Where(p => p["DishName"].ToString() != "服务费").Sum(p => Convert.ToDecimal(p["DishTotalMoney"].ToString()));
                                        }
                                        else
                                        {
                                            sumMony = orderZhuoTaiDishListTmp.Sum(p => Convert.ToDecimal(p["DishTotalMoney"].ToString()));
                                        }
                                        // DishTypePrintToZhangDanText lays out the heading and
                                        // subtotal over 24 characters in the selDishFont font. A
                                        // parse or layout failure is logged and replaced by a
                                        // plain "--name--" heading, so the dishes still print.
                                        jieZhangDanText.Append(DanJu.GetPrintLine(DishTypePrintToZhangDanText(typeNameTmp, 24, int.Parse(this.param.selDishFont), Com.Dalvedex.Common.Formatter.DecimalFormatter(sumMony)), 0, int.Parse(this.param.selDishFont)));
                                    }
                                    catch (Exception e)
                                    {
                                        Common.Log.WriteLog("结账单 菜品类型打印，错误原因:" + e.ToString());
                                        jieZhangDanText.Append(DanJu.GetPrintLine("--" + typeNameTmp + "--", 0, int.Parse(this.param.selDishFont)));
                                    }

                                    // Only the group's own rows go to the shared dish routine, so
                                    // each dish prints under the heading of its key.
                                    this.PrintJieZhangDan58Dish(orderZhuoTaiDishListTmp, jieZhangDanText);
                                }
                            }
                        }
                        else
                        {
                            this.PrintJieZhangDan58Dish(orderZhuoTaiDishList, jieZhangDanText);
                        }
                    }
                    else
                    {
                        this.PrintJieZhangDan58Dish(orderZhuoTaiDishList, jieZhangDanText);
                    }
                }
                else
                {

                    // Column header for other printers. With showDishPrice it includes a unit
                    // price column, matching the 8, 7, 8 and 9 widths in PrintJieZhangDan58Dish;
                    // otherwise it shows name, quantity and amount at 18, 7 and 7.
                    if (param.showDishPrice)
                    {
                        jieZhangDanText.Append(DanJu.GetPrintLine("品名       数量    单价     金额", 0, 0));
                    }
                    else
                    {
                        jieZhangDanText.Append(DanJu.GetPrintLine("品名                 数量   金额", 0, 0));
                    }
                    jieZhangDanText.Append(PrintSeparatedLine());

                    // Same grouping, subtotal and fallback steps as the AiBao branch; only the
                    // column header above differs.
                    if (this.param.showDishTypeName || param.showDishStatisticsTypeName)
                    {

                        if (this.param.selDishDisplay.Equals("1"))
                        {
                            List<string> listDishType = new List<string>();
                            for (int i = 0; i < orderZhuoTaiDishList.Count; i++)
                            {
                                string sDishTypeTmp = orderZhuoTaiDishList[i]["DishTypeID"].ToString();
                                string sStatisticsTypeTmp = orderZhuoTaiDishList[i]["StatisticsTypeUID"].ToString();
                                if (this.param.showDishTypeName && listDishType.IndexOf(sDishTypeTmp) == -1)
                                {
                                    listDishType.Add(sDishTypeTmp);
                                }
                                else if (param.showDishStatisticsTypeName && listDishType.IndexOf(sStatisticsTypeTmp) == -1)
                                {
                                    listDishType.Add(sStatisticsTypeTmp);
                                }
                            }

                            for (int i = 0; i < listDishType.Count; i++)
                            {
                                List<Dictionary<string, object>> orderZhuoTaiDishListTmp = new List<Dictionary<string, object>>();
                                if (this.param.showDishTypeName)
                                {
                                    orderZhuoTaiDishListTmp = orderZhuoTaiDishList.Where(p => p["DishTypeID"].ToString().Equals(listDishType[i])).ToList();
                                }
                                else
                                {
                                    orderZhuoTaiDishListTmp = orderZhuoTaiDishList.Where(p => p["StatisticsTypeUID"].ToString().Equals(listDishType[i])).ToList();
                                }

                                if (JudgeIfPrintTypeName(orderZhuoTaiDishListTmp, this.param.showServiceFee))
                                {
                                    //菜品第一项必有
                                    String typeNameTmp = orderZhuoTaiDishListTmp.Count > 0 ? (this.param.showDishTypeName ? orderZhuoTaiDishListTmp[0]["TypeName"].ToString() : orderZhuoTaiDishListTmp[0]["StatisticsName"].ToString()) : "";
                                    try
                                    {
                                        decimal sumMony = 0;

                                        if (this.param.showServiceFee)
                                        {
                                            sumMony = orderZhuoTaiDishListTmp.Where(p => p["DishName"].ToString() != "服务费").Sum(p => Convert.ToDecimal(p["DishTotalMoney"].ToString()));
                                        }
                                        else
                                        {
                                            sumMony = orderZhuoTaiDishListTmp.Sum(p => Convert.ToDecimal(p["DishTotalMoney"].ToString()));
                                        }
                                        jieZhangDanText.Append(DanJu.GetPrintLine(DishTypePrintToZhangDanText(typeNameTmp, 24, int.Parse(this.param.selDishFont), Com.Dalvedex.Common.Formatter.DecimalFormatter(sumMony)), 0, int.Parse(this.param.selDishFont)));
                                    }
                                    catch (Exception e)
                                    {
                                        Common.Log.WriteLog("结账单 菜品类型打印，错误原因:" + e.ToString());
                                        jieZhangDanText.Append(DanJu.GetPrintLine("--" + typeNameTmp + "--", 0, int.Parse(this.param.selDishFont)));
                                    }


                                    this.PrintJieZhangDan58Dish(orderZhuoTaiDishListTmp, jieZhangDanText);
                                }
                            }
                        }
                        else
                        {
                            this.PrintJieZhangDan58Dish(orderZhuoTaiDishList, jieZhangDanText);
                        }
                    }
                    else
                    {
                        this.PrintJieZhangDan58Dish(orderZhuoTaiDishList, jieZhangDanText);
                    }
                }
            }
            else
            {
                // Memo8 path: gathers distinct non-empty Memo8 values in order of first appearance
                // and notes whether any row has an empty Memo8 or the literal ('').
                List<string> listMemo8 = new List<string>();
                bool isExistsOtherFee = false;
                for (int i = 0; i < orderZhuoTaiDishList.Count; i++)
                {
                    Dictionary<string, object> orderZhuoTaiDish = orderZhuoTaiDishList[i];
                    // A DBNull Memo8 does not equal null and its ToString gives "", so such a row
                    // counts as having no Memo8.
                    string Memo8 = orderZhuoTaiDish.ContainsKey("Memo8") && !orderZhuoTaiDish["Memo8"].Equals(null) ? orderZhuoTaiDish["Memo8"].ToString() : "";
                    if (!string.IsNullOrEmpty(Memo8) && @"('')".Equals(Memo8) == false && !listMemo8.Contains(Memo8))
                    {
                        listMemo8.Add(Memo8);
                    }
                    if (string.IsNullOrEmpty(Memo8) || @"('')".Equals(Memo8))
                    {
                        isExistsOtherFee = true;
                    }
                }
                // When there are named groups and also rows without Memo8, "" is added last as the
                // catch-all group. Memo8 values X, empty, Y, X give the groups X, Y and then "".
                if (listMemo8.Count > 0 & isExistsOtherFee)
                {
                    listMemo8.Add("");
                }

                if (DanJu.isAiBaoPrinter)
                {
                    // Each group prints its heading, "--X--" or "--其他费用--" for the catch-all, then
                    // scans the whole dish list for its rows, so the work grows with groups times
                    // rows.
                    for (int i = 0; i < listMemo8.Count; i++)
                    {
                        if (string.IsNullOrEmpty(listMemo8[i]))
                        {
                            if (isExistsOtherFee)
                            {
                                jieZhangDanText.Append(DanJu.GetPrintLine("--其他费用--", 1, 0));
                            }
                        }
                        else
                        {
                            jieZhangDanText.Append(DanJu.GetPrintLine("--" + listMemo8[i] + "--", 1, 0));
                        }
                        for (int j = 0; j < orderZhuoTaiDishList.Count; j++)
                        {
                            Dictionary<string, object> orderZhuoTaiDish = orderZhuoTaiDishList[j];
                            string Memo8 = orderZhuoTaiDish.ContainsKey("Memo8") && !orderZhuoTaiDish["Memo8"].Equals(null) ? orderZhuoTaiDish["Memo8"].ToString() : "";

                            // A row belongs to a group when its Memo8 equals the key, or to the
                            // catch-all "" when Memo8 is empty or (''). Rows with DishNum 0 or
                            // less are not printed.
                            if ((Memo8.Equals(listMemo8[i]) || (string.IsNullOrEmpty(listMemo8[i]) && @"('')".Equals(Memo8))) && decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()) > 0m)
                            {

                                // The amount column shows the discounted DishPaidMoney when
                                // showZheHouJia is on, otherwise the undiscounted DishTotalMoney.
                                String DishPaidMoney = param.showZheHouJia ? orderZhuoTaiDish["DishPaidMoney"].ToString() : orderZhuoTaiDish["DishTotalMoney"].ToString();//打印时折后价格和折前价格选择

                                // Name markers stack from the inside out: "(套)" for a package,
                                // then "(特)" for a special price, then "↓" when DishZheKouMoney is
                                // above zero. A discounted special package "汤" becomes "↓(特)(套)汤".
                                // Cooking methods, tastes and Memo6 items are then appended,
                                // comma-separated.
                                string dishNameTemp = CommonTool.ConvertToBool(orderZhuoTaiDish["IsPackage"]) ? "(套)" + orderZhuoTaiDish["DishName"].ToString().Trim() : orderZhuoTaiDish["DishName"].ToString().Trim();
                                if (CommonTool.ConvertToBool(orderZhuoTaiDish["IsTeJia"]))
                                {
                                    dishNameTemp = "(特)" + dishNameTemp;
                                }
                                if (decimal.Parse(orderZhuoTaiDish["DishZheKouMoney"].ToString()) > 0m)
                                {
                                    dishNameTemp = "↓" + dishNameTemp;
                                }
                                if (!orderZhuoTaiDish["ZuoFaNames"].Equals(null) && !string.IsNullOrEmpty(orderZhuoTaiDish["ZuoFaNames"].ToString().Trim()) && param.showZuoFa)
                                {
                                    dishNameTemp = dishNameTemp + "," + orderZhuoTaiDish["ZuoFaNames"].ToString().Trim();
                                }
                                if (!orderZhuoTaiDish["KouWeiNames"].Equals(null) && !string.IsNullOrEmpty(orderZhuoTaiDish["KouWeiNames"].ToString().Trim()) && param.showKouWei)
                                {
                                    dishNameTemp = dishNameTemp + "," + orderZhuoTaiDish["KouWeiNames"].ToString().Trim();
                                }

                                string memo6TempDish = "";
                                if (orderZhuoTaiDish.ContainsKey("Memo6") && !(orderZhuoTaiDish["Memo6"].Equals(null)) && !(string.IsNullOrEmpty(orderZhuoTaiDish["Memo6"].ToString().Trim())))
                                {
                                    memo6TempDish = orderZhuoTaiDish["Memo6"].ToString().Trim();
                                }
                                if (!(string.IsNullOrEmpty(memo6TempDish)))
                                {
                                    // Memo6 is split on commas with empty parts dropped, and each
                                    // part is appended with a leading comma, so "A,,B" adds ",A,B"
                                    // to the name.
                                    var arrMemo = memo6TempDish.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);//StringSplitOptions.RemoveEmptyEntries为不返回空元素
                                    foreach (var item in arrMemo)
                                    {
                                        dishNameTemp = dishNameTemp + "," + item;
                                    }

                                }
                                //菜品品名判断是否大于16个字符，大于两行，小于1行
                                if (GetStrLength(dishNameTemp, 1) <= 16)
                                {
                                    // A name up to 16 display units shares the quantity line: the
                                    // name padded to 16, then "x" plus quantity and unit
                                    // right-aligned in 6, then the amount right-aligned in 7. A
                                    // longer name gets its own line, and the numbers follow on a
                                    // line led by 16 blanks.
                                    string dishStrTmp = FixStringLength(dishNameTemp, 16) + FixLeftStringLength("x" + GetUnitFormatter(decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()), orderZhuoTaiDish["UnitName"].ToString()), 6) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(DishPaidMoney)), 7);
                                    jieZhangDanText.Append(DanJu.GetPrintLine(dishStrTmp, 0, 0));

                                    //菜品的规格备注
                                    if (IsHandleDishData() && orderZhuoTaiDish.ContainsKey("Memo") && !string.IsNullOrEmpty(orderZhuoTaiDish["Memo"].ToString().Trim()))
                                    {
                                        // The dish's BaseDish.Memo prints on its own line under
                                        // the dish only when IsHandleDishData() returns true and
                                        // the memo is not blank.
                                        jieZhangDanText.Append(DanJu.GetPrintLine(orderZhuoTaiDish["Memo"].ToString().Trim(), 0, 0));
                                    }
                                }
                                else
                                {
                                    jieZhangDanText.Append(DanJu.GetPrintLine(dishNameTemp, 0, 0));

                                    string dishStrTmp = FixStringLength(" ", 16) + FixLeftStringLength("x" + GetUnitFormatter(decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()), orderZhuoTaiDish["UnitName"].ToString()), 6) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(DishPaidMoney)), 7);

                                    jieZhangDanText.Append(DanJu.GetPrintLine(dishStrTmp, 0, 0));

                                    //菜品的规格备注
                                    if (IsHandleDishData() && orderZhuoTaiDish.ContainsKey("Memo") && !string.IsNullOrEmpty(orderZhuoTaiDish["Memo"].ToString().Trim()))
                                    {
                                        jieZhangDanText.Append(DanJu.GetPrintLine(orderZhuoTaiDish["Memo"].ToString().Trim(), 0, 0));
                                    }
                                }

                                // For a package row with showTaoCanDish on, children are read from
                                // HisOrderPackageDishDetail by this row's UID, keeping only
                                // DishStatusID 1. They follow the detail rows' own display order
                                // when merging is off and selDishDisplay is "0", otherwise type
                                // and dish order.
                                if (param.showTaoCanDish && CommonTool.ConvertToBool(orderZhuoTaiDish["IsPackage"]))
                                {
                                    String paixu = "  ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder ";
                                    if (!this.param.showMergeSameDishPrint && param.selDishDisplay.Equals("0"))
                                    {
                                        paixu = " ORDER BY HisOrderPackageDishDetail.DishDisplayOrder,HisOrderPackageDishDetail.AddTime ";
                                    }
                                    string sqlGroup = "SELECT HisOrderPackageDishDetail.*,BaseDish.Memo FROM HisOrderPackageDishDetail with(nolock) INNER JOIN BaseDish with(nolock) ON BaseDish.UID = HisOrderPackageDishDetail.DishID inner join BaseDishType with(nolock) on BaseDishType.UID=BaseDish.TypeID  WHERE HisOrderPackageDishDetail.OrderZhuoTaiDishID = '" + EscapeSqlValue(orderZhuoTaiDish["UID"].ToString()) + "' AND HisOrderPackageDishDetail.DishStatusID = 1  " + paixu + "";

                                    /*是否合并套餐下相同的菜品打印的方法*/
                                    if (param.showMergeSameTaoCan)
                                    {
                                        // With showMergeSameTaoCan and showTaoCanDishNum, the
                                        // child query sums, over every instance of this package in
                                        // the order, parent quantity times (given plus ordered
                                        // child quantity): parent 2 and child 1 with none given
                                        // gives 2. Without showTaoCanDishNum, quantities come from
                                        // the package definition in BasePackageDish, not from the
                                        // order.
                                        if (param.showTaoCanDishNum)
                                        {
                                            #region 是否合并套餐下相同的菜品打印的方法SQL

                                            sqlGroup = " SELECT d.PackageID,d.DishID,d.DishName,sum( dish.DishNum * (d.DishZengSongNum + d.DishNum)) as DishNum,d.ZuoFaNames,d.KouWeiNames,BaseDish.Memo,d.UnitName,d.Memo6  FROM HisOrderZhuoTaiDish dish "
                                                         + " inner join HisOrderPackageDishDetail d on dish.UID = d.OrderZhuoTaiDishID "
                                                         + " inner join BaseDish on BaseDish.UID = d.DishID "
                                                         + " inner join BaseDishType on BaseDishType.UID = BaseDish.TypeID "
                                                         + " where d.OrderID = '" + EscapeSqlValue(orderZhuoTaiDish["OrderID"].ToString()) + "' and d.PackageID = '" + EscapeSqlValue(orderZhuoTaiDish["DishID"].ToString()) + "' and IFNULL(d.ParentID, '') = ''"
                                                         + " group by d.PackageID, d.DishID,d.DishName, d.ZuoFaNames, d.KouWeiNames, BaseDishType.PrintOrder, BaseDish.DisplayOrder, BaseDish.Memo,d.UnitName,d.Memo6 "
                                                         + " ORDER BY BaseDishType.PrintOrder, BaseDish.DisplayOrder  ";

                                            #endregion
                                        }

                                        else
                                        {
                                            #region 是否合并套餐下相同的菜品打印的方法SQL

                                            sqlGroup = " select d.PackageID,d.DishID,d.DishName,d.DishNumber as DishNum,'' as ZuoFaNames,'' as KouWeiNames,BaseDish.Memo,d.UnitName,'' as Memo6  from BasePackageDish d "
                                                         + " inner join BaseDish on BaseDish.UID = d.DishID "
                                                         + " inner join BaseDishType on BaseDishType.UID = BaseDish.TypeID "
                                                         + " where PackageID = '" + EscapeSqlValue(orderZhuoTaiDish["DishID"].ToString()) + "' "
                                                         + " ORDER BY BaseDishType.PrintOrder, BaseDish.DisplayOrder  ";

                                            #endregion
                                        }
                                    }

                                    DataTable dtGroup = ExecuteQuery(sqlGroup);

                                    for (int y = 0; y < dtGroup.Rows.Count; y++)
                                    {
                                        DataRow drGroup = dtGroup.Rows[y];
                                        decimal DishNum = decimal.Parse(drGroup["DishNum"].ToString());
                                        // For unmerged detail rows, the shown quantity is parent
                                        // quantity times (given plus ordered child quantity) minus
                                        // TuiCaiSum; when that product is zero, TuiCaiSum itself
                                        // is shown. Parent 2, given 0, child 1 and TuiCaiSum 1
                                        // give 2 × 1 − 1 = 1. DishZengSongNum and TuiCaiSum exist
                                        // only in the detail-table query, so merged queries skip
                                        // this step.
                                        if (param.showTaoCanDishNum && !this.param.showMergeSameTaoCan)
                                        {
                                            decimal tuiCaiNum = (drGroup["TuiCaiSum"].Equals(null) || Convert.IsDBNull(drGroup["TuiCaiSum"])) ? 0m : Convert.ToDecimal(drGroup["TuiCaiSum"].ToString());
                                            DishNum = (decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()) * (decimal.Parse(drGroup["DishZengSongNum"].ToString()) + DishNum))==0m ? tuiCaiNum : (decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()) * (decimal.Parse(drGroup["DishZengSongNum"].ToString()) + DishNum)) - tuiCaiNum;//增送*数量 + 点的数量
                                        }
                                        // Child lines start with "* " and append cooking methods
                                        // and tastes when their switch is on or reported null. In
                                        // this layout the name column is 20 wide, then "x",
                                        // quantity and unit padded to 9.
                                        string dishNameTemp2 = "* " + drGroup["DishName"].ToString().Trim();
                                        string ZuoFaNames = drGroup["ZuoFaNames"].ToString().Trim();
                                        string KouWeiNames = drGroup["KouWeiNames"].ToString().Trim();
                                        if (!string.IsNullOrEmpty(ZuoFaNames))
                                        {
                                            if (param.showZuoFa || param.showZuoFa.Equals(null))
                                            {
                                                dishNameTemp2 = dishNameTemp2 + "," + ZuoFaNames;
                                            }
                                        }
                                        if (!string.IsNullOrEmpty(KouWeiNames))
                                        {
                                            if (param.showKouWei || param.showKouWei.Equals(null))
                                            {
                                                dishNameTemp2 = dishNameTemp2 + "," + KouWeiNames;
                                            }

                                        }
                                        //菜品品名判断是否大于20个字符，大于两行，小于1行
                                        if (GetStrLength(dishNameTemp2) <= 20)
                                        {
                                            string dishStrTmp = FixStringLength(dishNameTemp2, 20) + FixStringLength("x" + GetUnitFormatter(DishNum, drGroup["UnitName"].ToString()), 9);
                                            jieZhangDanText.Append(DanJu.GetPrintLine(dishStrTmp, 0, 0));
                                        }
                                        else
                                        {
                                            jieZhangDanText.Append(DanJu.GetPrintLine(dishNameTemp2, 0, 0));

                                            string dishStrTmp = FixStringLength(" ", 20) + FixStringLength("x" + GetUnitFormatter(DishNum, drGroup["UnitName"].ToString()), 9);

                                            jieZhangDanText.Append(DanJu.GetPrintLine(dishStrTmp, 0, 0));
                                        }

                                        //套餐下的规格备注
                                        if (IsHandleDishData() && !string.IsNullOrEmpty(drGroup["Memo"].ToString().Trim()))
                                        {
                                            jieZhangDanText.Append(DanJu.GetPrintLine(drGroup["Memo"].ToString().Trim(), 0, 0));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Same grouping and row scan as the AiBao branch, with the wider layout used
                    // by the other printers.
                    for (int i = 0; i < listMemo8.Count; i++)
                    {
                        if (string.IsNullOrEmpty(listMemo8[i]))
                        {
                            if (isExistsOtherFee)
                            {
                                #region 打印--其他费用--
                                jieZhangDanText.Append(DanJu.GetPrintLine("--其他费用--", 1, 0));
                                #endregion
                            }
                        }
                        else
                        {
                            jieZhangDanText.Append(DanJu.GetPrintLine("--" + listMemo8[i] + "--", 1, 0));
                        }
                        for (int j = 0; j < orderZhuoTaiDishList.Count; j++)
                        {
                            Dictionary<string, object> orderZhuoTaiDish = orderZhuoTaiDishList[j];
                            string Memo8 = orderZhuoTaiDish.ContainsKey("Memo8") && !orderZhuoTaiDish["Memo8"].Equals(null) ? orderZhuoTaiDish["Memo8"].ToString() : "";

                            if ((Memo8.Equals(listMemo8[i]) || (string.IsNullOrEmpty(listMemo8[i]) && @"('')".Equals(Memo8))) && decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()) > 0m)
                            {

                                String DishPaidMoney = param.showZheHouJia ? orderZhuoTaiDish["DishPaidMoney"].ToString() : orderZhuoTaiDish["DishTotalMoney"].ToString();//打印时折后价格和折前价格选择

                                string dishNameTemp = CommonTool.ConvertToBool(orderZhuoTaiDish["IsPackage"]) ? "(套)" + orderZhuoTaiDish["DishName"].ToString().Trim() : orderZhuoTaiDish["DishName"].ToString().Trim();
                                if (CommonTool.ConvertToBool(orderZhuoTaiDish["IsTeJia"]))
                                {
                                    dishNameTemp = "(特)" + dishNameTemp;
                                }
                                if (decimal.Parse(orderZhuoTaiDish["DishZheKouMoney"].ToString()) > 0m)
                                {
                                    dishNameTemp = "↓" + dishNameTemp;
                                }
                                if (!orderZhuoTaiDish["ZuoFaNames"].Equals(null) && !string.IsNullOrEmpty(orderZhuoTaiDish["ZuoFaNames"].ToString().Trim()) && param.showZuoFa)
                                {
                                    dishNameTemp = dishNameTemp + "," + orderZhuoTaiDish["ZuoFaNames"].ToString().Trim();
                                }
                                if (!orderZhuoTaiDish["KouWeiNames"].Equals(null) && !string.IsNullOrEmpty(orderZhuoTaiDish["KouWeiNames"].ToString().Trim()) && param.showKouWei)
                                {
                                    dishNameTemp = dishNameTemp + "," + orderZhuoTaiDish["KouWeiNames"].ToString().Trim();
                                }

                                string memo6TempDish = "";
                                if (orderZhuoTaiDish.ContainsKey("Memo6") && !(orderZhuoTaiDish["Memo6"].Equals(null)) && !(string.IsNullOrEmpty(orderZhuoTaiDish["Memo6"].ToString().Trim())))
                                {
                                    memo6TempDish = orderZhuoTaiDish["Memo6"].ToString().Trim();
                                }
                                if (!(string.IsNullOrEmpty(memo6TempDish)))
                                {
                                    var arrMemo = memo6TempDish.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);//StringSplitOptions.RemoveEmptyEntries为不返回空元素
                                    foreach (var item in arrMemo)
                                    {
                                        dishNameTemp = dishNameTemp + "," + item;
                                    }

                                }
                                //菜品品名判断是否大于18个字符，大于两行，小于1行
                                if (GetStrLength(dishNameTemp, 1) <= 18)
                                {
                                    // Other printers give the name 18 units, then "x" with
                                    // quantity and unit right-aligned in 7 and the amount
                                    // right-aligned in 7, 32 characters in all. Longer names move
                                    // the numbers to a second line led by 18 blanks.
                                    string dishStrTmp = FixStringLength(dishNameTemp, 18) + FixLeftStringLength("x" + GetUnitFormatter(decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()), orderZhuoTaiDish["UnitName"].ToString()), 7) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(DishPaidMoney)), 7);
                                    jieZhangDanText.Append(DanJu.GetPrintLine(dishStrTmp, 0, 0));

                                    //菜品的规格备注
                                    if (IsHandleDishData() && orderZhuoTaiDish.ContainsKey("Memo") && !string.IsNullOrEmpty(orderZhuoTaiDish["Memo"].ToString().Trim()))
                                    {
                                        jieZhangDanText.Append(DanJu.GetPrintLine(orderZhuoTaiDish["Memo"].ToString().Trim(), 0, 0));
                                    }
                                }
                                else
                                {
                                    jieZhangDanText.Append(DanJu.GetPrintLine(dishNameTemp, 0, 0));

                                    string dishStrTmp = FixStringLength(" ", 18) + FixLeftStringLength("x" + GetUnitFormatter(decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()), orderZhuoTaiDish["UnitName"].ToString()), 7) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(DishPaidMoney)), 7);

                                    jieZhangDanText.Append(DanJu.GetPrintLine(dishStrTmp, 0, 0));

                                    //菜品的规格备注
                                    if (IsHandleDishData() && orderZhuoTaiDish.ContainsKey("Memo") && !string.IsNullOrEmpty(orderZhuoTaiDish["Memo"].ToString().Trim()))
                                    {
                                        jieZhangDanText.Append(DanJu.GetPrintLine(orderZhuoTaiDish["Memo"].ToString().Trim(), 0, 0));
                                    }
                                }

                                // Package children are handled as in the AiBao branch; only the
                                // child line widths differ, with 18 name units and a right-aligned
                                // quantity of 7.
                                if (param.showTaoCanDish && CommonTool.ConvertToBool(orderZhuoTaiDish["IsPackage"]))
                                {
                                    String paixu = "  ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder ";
                                    if (!this.param.showMergeSameDishPrint && param.selDishDisplay.Equals("0"))
                                    {
                                        paixu = " ORDER BY HisOrderPackageDishDetail.DishDisplayOrder,HisOrderPackageDishDetail.AddTime ";
                                    }
                                    string sqlGroup = "SELECT HisOrderPackageDishDetail.*,BaseDish.Memo FROM HisOrderPackageDishDetail with(nolock) INNER JOIN BaseDish with(nolock) ON BaseDish.UID = HisOrderPackageDishDetail.DishID  inner join BaseDishType with(nolock) on BaseDishType.UID=BaseDish.TypeID   WHERE HisOrderPackageDishDetail.OrderZhuoTaiDishID = '" + EscapeSqlValue(orderZhuoTaiDish["UID"].ToString()) + "' AND HisOrderPackageDishDetail.DishStatusID = 1  " + paixu + "";

                                    /*是否合并套餐下相同的菜品打印的方法*/
                                    if (param.showMergeSameTaoCan)
                                    {
                                        if (param.showTaoCanDishNum)
                                        {
                                            #region 是否合并套餐下相同的菜品打印的方法SQL

                                            sqlGroup = " SELECT d.PackageID,d.DishID,d.DishName,sum( dish.DishNum * (d.DishZengSongNum + d.DishNum)) as DishNum,d.ZuoFaNames,d.KouWeiNames,BaseDish.Memo,d.UnitName,d.Memo6  FROM HisOrderZhuoTaiDish dish "
                                                         + " inner join HisOrderPackageDishDetail d on dish.UID = d.OrderZhuoTaiDishID "
                                                         + " inner join BaseDish on BaseDish.UID = d.DishID "
                                                         + " inner join BaseDishType on BaseDishType.UID = BaseDish.TypeID "
                                                         + " where d.OrderID = '" + EscapeSqlValue(orderZhuoTaiDish["OrderID"].ToString()) + "' and d.PackageID = '" + EscapeSqlValue(orderZhuoTaiDish["DishID"].ToString()) + "' and IFNULL(d.ParentID, '') = ''"
                                                         + " group by d.PackageID, d.DishID,d.DishName, d.ZuoFaNames, d.KouWeiNames, BaseDishType.PrintOrder, BaseDish.DisplayOrder, BaseDish.Memo,d.UnitName,d.Memo6 "
                                                         + " ORDER BY BaseDishType.PrintOrder, BaseDish.DisplayOrder  ";

                                            #endregion
                                        }

                                        else
                                        {
                                            #region 是否合并套餐下相同的菜品打印的方法SQL

                                            sqlGroup = " select d.PackageID,d.DishID,d.DishName,d.DishNumber as DishNum,'' as ZuoFaNames,'' as KouWeiNames,BaseDish.Memo,d.UnitName,'' as Memo6  from BasePackageDish d "
                                                         + " inner join BaseDish on BaseDish.UID = d.DishID "
                                                         + " inner join BaseDishType on BaseDishType.UID = BaseDish.TypeID "
                                                         + " where PackageID = '" + EscapeSqlValue(orderZhuoTaiDish["DishID"].ToString()) + "' "
                                                         + " ORDER BY BaseDishType.PrintOrder, BaseDish.DisplayOrder  ";

                                            #endregion
                                        }
                                    }

                                    DataTable dtGroup = ExecuteQuery(sqlGroup);

                                    for (int y = 0; y < dtGroup.Rows.Count; y++)
                                    {
                                        DataRow drGroup = dtGroup.Rows[y];
                                        decimal DishNum = decimal.Parse(drGroup["DishNum"].ToString());
                                        if (param.showTaoCanDishNum && !this.param.showMergeSameTaoCan)
                                        {
                                            decimal tuiCaiNum = (drGroup["TuiCaiSum"].Equals(null) || Convert.IsDBNull(drGroup["TuiCaiSum"])) ? 0m : Convert.ToDecimal(drGroup["TuiCaiSum"].ToString());
                                            DishNum = (decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()) * (decimal.Parse(drGroup["DishZengSongNum"].ToString()) + DishNum))==0m ? tuiCaiNum : (decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()) * (decimal.Parse(drGroup["DishZengSongNum"].ToString()) + DishNum)) - tuiCaiNum;//增送*数量 + 点的数量
                                        }

                                        string dishNameTemp2 = "* " + drGroup["DishName"].ToString().Trim();
                                        string ZuoFaNames = drGroup["ZuoFaNames"].ToString().Trim();
                                        string KouWeiNames = drGroup["KouWeiNames"].ToString().Trim();
                                        if (!string.IsNullOrEmpty(ZuoFaNames))
                                        {
                                            if (param.showZuoFa || param.showZuoFa.Equals(null))
                                            {
                                                dishNameTemp2 = dishNameTemp2 + "," + ZuoFaNames;
                                            }
                                        }
                                        if (!string.IsNullOrEmpty(KouWeiNames))
                                        {
                                            if (param.showKouWei || param.showKouWei.Equals(null))
                                            {
                                                dishNameTemp2 = dishNameTemp2 + "," + KouWeiNames;
                                            }

                                        }
                                        //菜品品名判断是否大于18个字符，大于两行，小于1行
                                        if (GetStrLength(dishNameTemp2) <= 18)
                                        {
                                            string dishStrTmp = FixStringLength(dishNameTemp2, 18) + FixLeftStringLength("x" + GetUnitFormatter(DishNum, drGroup["UnitName"].ToString()), 7);
                                            jieZhangDanText.Append(DanJu.GetPrintLine(dishStrTmp, 0, 0));
                                        }
                                        else
                                        {
                                            jieZhangDanText.Append(DanJu.GetPrintLine(dishNameTemp2, 0, 0));

                                            string dishStrTmp = FixStringLength(" ", 18) + FixLeftStringLength("x" + GetUnitFormatter(DishNum, drGroup["UnitName"].ToString()), 7);

                                            jieZhangDanText.Append(DanJu.GetPrintLine(dishStrTmp, 0, 0));
                                        }

                                        //套餐下的规格备注
                                        if (IsHandleDishData() && !string.IsNullOrEmpty(drGroup["Memo"].ToString().Trim()))
                                        {
                                            jieZhangDanText.Append(DanJu.GetPrintLine(drGroup["Memo"].ToString().Trim(), 0, 0));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }
            #endregion
            // Closes the dish section with a separator, whichever path printed it.
            jieZhangDanText.Append(PrintSeparatedLine());

            #region 打印数量合计

            // Sums DishNum over the dish list as queried, skipping "服务费" rows when showServiceFee
            // is on. Rows of 2 and 1 plus a 服务费 of 1 total 3.
            if (param.showDishTotalNum)
            {
                decimal tatolNums = 0;
                for (int i = 0; i < orderZhuoTaiDishList.Count; i++)
                {
                    if (!param.showServiceFee || !"服务费".Equals(orderZhuoTaiDishList[i]["DishName"].ToString().Trim()))//是否需要打印服务费
                    {
                        tatolNums += decimal.Parse(orderZhuoTaiDishList[i]["DishNum"].ToString());
                    }
                }
                jieZhangDanText.Append(DanJu.GetPrintLine("数量合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(tatolNums), 10), 2, 1));
                jieZhangDanText.Append(PrintSeparatedLine());
            }
            #endregion

            /*打印退菜信息*/
            if (param.showTuiCai)
            {
                // Both refund writers are called before the test, so each writes its part. A
                // separator follows only when at least one reports output, using the variant for
                // selPrintOption "1".
                bool iswmed = this.WriteTuiCaiInfo(orderZhuoTaiDishList, jieZhangDanText);
                bool isdetail = this.WriteTuiCaiInfoForDetail(jieZhangDanText, orderid);
                if (iswmed || isdetail)
                {
                    if (this.param.selPrintOption == "1")
                    {
                        jieZhangDanText.Append(PrintSeparatedLineNew(this.param.selPrintOption));
                    }
                    else
                    {
                        jieZhangDanText.Append(PrintSeparatedLine());
                    }
                }
            }

            /*打印增送方法信息*/
            decimal zengSongMoney = WriteZengSongInfo(orderZhuoTaiDishList, jieZhangDanText);

            // The consumption total is OrderShiJiMoney when showConsumptionTotal is on, else
            // OrderYuanShiMoney. With showConsumptionTotalAddZSMoney, the giveaway amount from
            // WriteZengSongInfo is added, so a YuanShi of 100 with 20 given away prints 120.
            decimal consumptionTotal = 0;
            if (param.showConsumptionTotalAddZSMoney)
            {
                if (param.showConsumptionTotal)
                {
                    consumptionTotal = decimal.Parse(dr["OrderShiJiMoney"].ToString()) + zengSongMoney;

                }
                else
                {
                    consumptionTotal = decimal.Parse(dr["OrderYuanShiMoney"].ToString()) + zengSongMoney;

                }

            }
            else if (param.showConsumptionTotal)
            {
                consumptionTotal = decimal.Parse(dr["OrderShiJiMoney"].ToString());
            }
            else
            {
                consumptionTotal = decimal.Parse(dr["OrderYuanShiMoney"].ToString());
            }
            // With showServiceFee, the total is split into items and 服务费. The fee sums
            // DishPaidMoney when showConsumptionTotal is on and DishTotalMoney otherwise, matching
            // the total chosen above. A total of 110 with a fee of 10 prints 100 and 10, then 消费合计
            // 110.
            if (param.showServiceFee)
            {
                decimal serviceFeeMoney = 0;
                if (param.showConsumptionTotal)
                {
                    serviceFeeMoney = orderZhuoTaiDishList.Where(p => p["DishName"].ToString().Equals("服务费")).Sum(p => Convert.ToDecimal(p["DishPaidMoney"].ToString()));

                }
                else
                {
                    serviceFeeMoney = orderZhuoTaiDishList.Where(p => p["DishName"].ToString().Equals("服务费")).Sum(p => Convert.ToDecimal(p["DishTotalMoney"].ToString()));

                }

                jieZhangDanText.Append(DanJu.GetPrintLine("品项合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(consumptionTotal - serviceFeeMoney), 10), 2, 1));
                jieZhangDanText.Append(DanJu.GetPrintLine("服务费:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(serviceFeeMoney), 10), 2, 1));
            }

            jieZhangDanText.Append(DanJu.GetPrintLine("消费合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(consumptionTotal), 10), 2, 1));

            // The member card line prints when IsMember is true and MemberID is not blank; the
            // number passes through HYCardIsEncrypt before printing.
            if (Convert.ToBoolean(dr["IsMember"]) && !string.IsNullOrWhiteSpace(dr["MemberID"].ToString()))
            {
                jieZhangDanText.Append(DanJu.GetPrintLine("会员卡:" + HYCardIsEncrypt(dr["MemberID"].ToString()), 0, 0));
            }



            /* 获取单项优惠/菜品击折 ：统计菜品级的折扣与*/
            List<string> danXiangZheKouResult = this.DanXiangZheKou(orderid, 58);
            // showYouHuiInfoDetail ends true when it is true or reported null, and false
            // otherwise.
            param.showYouHuiInfoDetail = (bool)(param.showYouHuiInfoDetail.Equals(null) || param.showYouHuiInfoDetail) ? true : false;
            // The discount block prints when showYouHuiInfo is on and discount, exemption and
            // rounding add up to anything but zero, so 5 + 0 + (−5) skips it. Amounts print
            // negated: a discount of 10 shows as −10.
            if (param.showYouHuiInfo && (decimal.Parse(dr["OrderZheKouMoney"].ToString()) + decimal.Parse(dr["OrderYouMianMoney"].ToString()) + decimal.Parse(dr["OrderMoLingMoney"].ToString())) != 0.0m)
            {
                jieZhangDanText.Append(this.PrintSeparatedLine());
                jieZhangDanText.Append(DanJu.GetPrintLine("优惠金额:", 0, 0));
                if (param.showYouHuiInfoDetail)
                {
                    // With discount rows, the order discount prints under ZKName, plus, with
                    // showItemDiscount, the item-discount part from danXiangZheKouResult[1] in
                    // brackets. Without discount rows but with item discounts, only a "单品折扣" line
                    // prints. danXiangZheKouResult[1] must be a decimal string. ShiTeJiaZheKou is
                    // then told whether discount rows exist.
                    if (dtZheKou.Rows.Count > 0)
                    {

                        if (decimal.Parse(dr["OrderZheKouMoney"].ToString()) != 0.0m)
                        {
                            jieZhangDanText.Append(DanJu.GetPrintLine(ZKName + ":" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-decimal.Parse(dr["OrderZheKouMoney"].ToString())), 10), 2, 0));
                        }
                        if (param.showItemDiscount && danXiangZheKouResult.Count > 0)
                        {
                            jieZhangDanText.Append(DanJu.GetPrintLine("(其中单品折扣:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-decimal.Parse(danXiangZheKouResult[1])) + ")", 10), 2, 0));
                        }
                    }
                    else if (danXiangZheKouResult.Count > 0)
                    {
                        jieZhangDanText.Append(DanJu.GetPrintLine("单品折扣:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-decimal.Parse(danXiangZheKouResult[1])), 10), 2, 0));
                    }

                    /*打印市场特价方法且强制特价优惠金额一同打印*/
                    this.ShiTeJiaZheKou(jieZhangDanText, orderid, 58, dtZheKou.Rows.Count > 0);

                    if (decimal.Parse(dr["OrderYouMianMoney"].ToString()) != 0.0m)
                    {
                        jieZhangDanText.Append(DanJu.GetPrintLine("优免:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-decimal.Parse(dr["OrderYouMianMoney"].ToString())), 10), 2, 0));
                    }
                    // A MoLing above zero prints as "抹零" and one below zero as "四舍五入", both
                    // negated; zero prints nothing. The block total includes MoLing only under
                    // showMoLingMoney: discount 10 and MoLing 0.5 give −10.5 with it and −10
                    // without.
                    if (param.showMoLingMoney)
                          {
                          if (decimal.Parse(dr["OrderMoLingMoney"].ToString()) > 0.0m)
                            {
                                jieZhangDanText.Append(DanJu.GetPrintLine("抹零:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-decimal.Parse(dr["OrderMoLingMoney"].ToString())), 10), 2, 0));

                            }
                            else if (decimal.Parse(dr["OrderMoLingMoney"].ToString()) < 0.0m)
                            {
                                jieZhangDanText.Append(DanJu.GetPrintLine("四舍五入:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-decimal.Parse(dr["OrderMoLingMoney"].ToString())), 10), 2, 0));

                            }
                            jieZhangDanText.Append(DanJu.GetPrintLine("合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-(decimal.Parse(dr["OrderZheKouMoney"].ToString()) + decimal.Parse(dr["OrderYouMianMoney"].ToString()) + decimal.Parse(dr["OrderMoLingMoney"].ToString()))), 10), 2, 1));
                          }
                        else
                          {
                            jieZhangDanText.Append(DanJu.GetPrintLine("合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-(decimal.Parse(dr["OrderZheKouMoney"].ToString()) + decimal.Parse(dr["OrderYouMianMoney"].ToString()))), 10), 2, 1));
                          }
                }
                else
                {
                    // Without details, only the combined total of discount, exemption and rounding
                    // prints.
                    jieZhangDanText.Append(DanJu.GetPrintLine("合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-(decimal.Parse(dr["OrderZheKouMoney"].ToString()) + decimal.Parse(dr["OrderYouMianMoney"].ToString()) + decimal.Parse(dr["OrderMoLingMoney"].ToString()))), 10), 2, 1));
                }
            }
            // The item-discount text from danXiangZheKouResult[0] is appended whenever
            // showItemDiscount is on and a result exists, even when the discount block above was
            // skipped.
            if (param.showItemDiscount && danXiangZheKouResult.Count > 0)
            {
                jieZhangDanText.Append(danXiangZheKouResult[0]);
            }

            // Prints DishTotalMoney per statistics type and their sum, in the StatisticsCode order
            // of the earlier query.
            if (param.showStatisticsType && !dtstatisticsTypeData.Equals(null) && dtstatisticsTypeData.Rows.Count > 0)
            {
                jieZhangDanText.Append(this.PrintSeparatedLine());
                jieZhangDanText.Append(DanJu.GetPrintLine("统计类型:", 0, 0));
                decimal totalNums = 0;
                foreach (DataRow itemtotalNums in dtstatisticsTypeData.Rows)
                {
                    totalNums = totalNums + Convert.ToDecimal(itemtotalNums["DishTotalMoney"].ToString());
                    jieZhangDanText.Append(DanJu.GetPrintLine(itemtotalNums["StatisticsName"].ToString().Trim() + ":" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(itemtotalNums["DishTotalMoney"].ToString())), 10), 2, 0));
                }
                jieZhangDanText.Append(DanJu.GetPrintLine("合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(totalNums), 10), 2, 1));

            }

            #region 7.1.3 在惠支付现场版优惠金额打印

            /*在惠支付优惠金额统计打印方法*/
            GetZaiHuiDiscountForJieZhangDan(jieZhangDanText, orderid, decimal.Parse(dr["OrderYuanShiMoney"].ToString()));

            #endregion

            // The received amount sums ShiShouMoney over settlement rows whose IfShiShou is true.
            // Both branches below compute it the same way, so 实收金额 does not depend on
            // showPayManner.
            decimal shouDaoAmounts = 0.0m;
            if (param.showPayManner)
            {
                if (dtJieSuan.Rows.Count > 0)
                {
                    List<CWKMGroupSumModel> cwkmGroupSingleLinq = new List<CWKMGroupSumModel>();
                    #region 支付方式小计信息
                    //是否打印支付方式小计信息
                    jieZhangDanText.Append(this.PrintSeparatedLine());
                    jieZhangDanText.Append(DanJu.GetPrintLine("支付方式:", 0, 0));
                    decimal zhaoLingMoney = 0;
                    bool isFindZhaoLing = false;
                    // Each settlement row is classified in turn. Cash types print the tendered
                    // amount. Member card, voucher and coupon rows with their memo fields get
                    // special forms. Any other row is printed with ShiShouMoney or, if its name is
                    // in cwkmArrTmp, held for a summed line.
                    for (int i = 0; i < dtJieSuan.Rows.Count; i++)
                    {
                        DataRow drJieSuan = dtJieSuan.Rows[i];
                        if (CommonTool.ConvertToBool(drJieSuan["IfShiShou"]))
                        {
                            shouDaoAmounts += decimal.Parse(drJieSuan["ShiShouMoney"].ToString());
                        }
                        /*判断是否现金类型的方法*/
                        if (!IsSpecialPayMannerInclude(drJieSuan["CWKMID"].ToString().Trim(), "现金"))
                        {
                            string CWKMID = drJieSuan["CWKMID"].ToString().Trim();
                            // A member card payment with Memo3 shows the card number. Memo3 holds
                            // Base64 text that decodes to JSON with a cardNo key. Any decode,
                            // parse or missing-key error is swallowed and the row prints nothing.
                            if (IsSpecialPayMannerInclude(CWKMID, "会员卡") && drJieSuan["Memo3"] != null && drJieSuan["Memo3"].ToString().Trim() != "")
                            {
                                #region 会员卡特殊打印

                                try
                                {

                                    Dictionary<string, object> resultModel = JsonTool.ToDictionary(EncryptorManager.DecodeBase64(drJieSuan["Memo3"].ToString().Trim()));
                                    if (!object.Equals(resultModel, null))
                                    {
                                        jieZhangDanText.Append(DanJu.GetPrintLine(drJieSuan["CWKMName"].ToString() + "(" + HYCardIsEncrypt(resultModel["cardNo"].ToString()) + "):" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(drJieSuan["ShiShouMoney"].ToString())), 10), 2, 0));
                                    }
                                }
                                catch (Exception eg)
                                {

                                }

                                #endregion
                            }
                            else if (IsSpecialPayManner(CWKMID, "抵用券") && drJieSuan["Memo1"] != null && drJieSuan["Memo1"].ToString().Trim() != "")
                            {
                                // A voucher payment with Memo1 shows Memo1 as the count, in the
                                // form "name(N张):amount".
                                jieZhangDanText.Append(DanJu.GetPrintLine(drJieSuan["CWKMName"].ToString() + "(" + drJieSuan["Memo1"].ToString() + "张):" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(drJieSuan["ShiShouMoney"].ToString())), 10), 2, 0));
                            }
                            else if (IsSpecialPayManner(CWKMID, "优惠券") && drJieSuan["Memo3"] != null && drJieSuan["Memo3"].ToString().Trim() != "")
                            {
                                #region 优惠券特殊打印

                                try
                                {

                                    // Coupon Memo3 decodes the same way, and usecount gives the
                                    // count. With showYHQType, the label is the coupon type
                                    // converted by QuanNameConvertToChineseName instead of the
                                    // payment name. Errors skip the row.
                                    Dictionary<string, object> dataTemp = JsonTool.ToDictionary(EncryptorManager.DecodeBase64(drJieSuan["Memo3"].ToString().Trim()));
                                    if (!object.Equals(dataTemp, null))
                                    {
                                        if (this.param.showYHQType)
                                        {
                                            jieZhangDanText.Append(DanJu.GetPrintLine(CommonConvertMethod.QuanNameConvertToChineseName(dataTemp["type"].ToString()) + "(" + dataTemp["usecount"].ToString() + "张):" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(drJieSuan["ShiShouMoney"].ToString())), 10), 2, 0));

                                        }
                                        else
                                        {
                                            jieZhangDanText.Append(DanJu.GetPrintLine(drJieSuan["CWKMName"].ToString() + "(" + dataTemp["usecount"].ToString() + "张):" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(drJieSuan["ShiShouMoney"].ToString())), 10), 2, 0));

                                        }
                                    }
                                }
                                catch (Exception eg)
                                {

                                }

                                #endregion
                            }
                            else
                            {
                                //是否需要打印汇总的方式
                                string CWKMCode = drJieSuan["CWKMName"].ToString().Trim();
                                // Payment names listed in cwkmArrTmp are collected instead of
                                // printed, then printed once per name with their sum after all
                                // rows. Two rows of one such name with 20 and 30 print a single
                                // line of 50, and GroupBy keeps the order of first appearance.
                                if (cwkmArrTmp.Contains(CWKMCode))
                                {
                                    CWKMGroupSumModel model = new CWKMGroupSumModel() { CWKMName = CWKMCode, ShiShouMoney = decimal.Parse(drJieSuan["ShiShouMoney"].ToString()) };
                                    cwkmGroupSingleLinq.Add(model);
                                }
                                else
                                {
                                    jieZhangDanText.Append(DanJu.GetPrintLine(drJieSuan["CWKMName"].ToString() + ":" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(drJieSuan["ShiShouMoney"].ToString())), 10), 2, 0));
                                }
                            }
                        }
                        else
                        {
                            // Cash rows print the tendered ShouDaoMoney and add ZhaoLingMoney to
                            // the change, so tendered 100 with change 12 prints 100 here and "找零"
                            // −12 after all rows.
                            jieZhangDanText.Append(DanJu.GetPrintLine(drJieSuan["CWKMName"].ToString() + ":" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(drJieSuan["ShouDaoMoney"].ToString())), 10), 2, 0));
                            zhaoLingMoney = zhaoLingMoney + decimal.Parse(drJieSuan["ZhaoLingMoney"].ToString());
                            isFindZhaoLing = true;
                        }
                    }


                    if (cwkmGroupSingleLinq.Count > 0)
                    {
                        var listTmp = cwkmGroupSingleLinq.GroupBy(x => x.CWKMName).Select(group => new { CWKMName = group.Key, total = group.Sum(item => item.ShiShouMoney) });

                        foreach (var item in listTmp)
                        {
                            jieZhangDanText.Append(DanJu.GetPrintLine(item.CWKMName + ":" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(item.total), 10), 2, 0));
                        }
                    }

                    // Change prints once, negated and summed over all cash rows, and only if a
                    // cash row was found.
                    if (isFindZhaoLing)
                    {
                        jieZhangDanText.Append(DanJu.GetPrintLine("找零:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-zhaoLingMoney), 10), 2, 0));
                    }

                    // The payment total is the order's OrderShiJiMoney, not the sum of the lines
                    // printed above.
                    jieZhangDanText.Append(DanJu.GetPrintLine("合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(dr["OrderShiJiMoney"].ToString())), 10), 2, 1));
                    #endregion
                }
            }
            else
            {
                // When the payment list is off, the received amount is still accumulated but
                // nothing is printed.
                if (dtJieSuan.Rows.Count > 0)
                {
                    for (int i = 0; i < dtJieSuan.Rows.Count; i++)
                    {
                        DataRow drJieSuan = dtJieSuan.Rows[i];
                        if (CommonTool.ConvertToBool(drJieSuan["IfShiShou"]))
                        {
                            shouDaoAmounts = shouDaoAmounts + decimal.Parse(drJieSuan["ShiShouMoney"].ToString());
                        }
                    }
                }
            }
            // Records whether the received-amount section printed, so the invoice amount line
            // below uses a blank line instead of a second separator.
            bool haveFPMomeyAndPaidinfo = false;
            if (param.showPaidInfo)
            {
                jieZhangDanText.Append(this.PrintSeparatedLine());
                // Prints the received amount summed above; the deposit lines, when present, follow
                // it.
                jieZhangDanText.Append(DanJu.GetPrintLine("实收金额:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(shouDaoAmounts), 10), 2, 1));                
                #region 判断配置是否开启押金模式，打印押金信息

                try
                {
                    // In deposit mode ("YaJinMode" is "1"), the order's StoreDeposit payments are
                    // summed. A non-zero sum prints the deposit and a total of deposit plus
                    // received amount, e.g. 50 and 200 give 250. Failures are logged and the bill
                    // continues.
                    string IsOpenYaJin = Settings.GetSystemConfig("YaJinMode", "0");//是否开启押金模式
                    if (IsOpenYaJin.Equals("1"))
                    {
                        string sqlDeposit = " select IFNULL(SUM(PayMoney),0) as TotalDepositMoney from StoreDeposit with(nolock) where OrderID='" + EscapeSqlValue(orderid) + "' ";
                        DataTable dt_Deposit = this.ExecuteQuery(sqlDeposit);
                        if (dt_Deposit.Rows.Count > 0)
                        {
                            decimal TotalDepositMoney = Convert.ToDecimal(dt_Deposit.Rows[0][0].ToString());
                            if (TotalDepositMoney != 0)
                            {
                                jieZhangDanText.Append(DanJu.GetPrintLine("押金:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(TotalDepositMoney), 10), 2, 1));
                                jieZhangDanText.Append(DanJu.GetPrintLine("合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(TotalDepositMoney + shouDaoAmounts), 10), 2, 1));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine("", "结账单押金打印错误，错误原因:" + ex.ToString());
                }
                #endregion
                haveFPMomeyAndPaidinfo = true;
            }
            // The assignment inside the condition stores its result back in param: a value
            // reported as null takes showPaidInfo, otherwise the setting stays. The invoice line
            // then also needs FaPiaoMoney above zero.
            if (param.showFPMoney = param.showFPMoney.Equals(null) ? param.showPaidInfo : param.showFPMoney)
            {
                // The invoice amount comes from the header's FaPiaoMoney. After a received-amount
                // section, only a blank line separates it; otherwise a separator opens it.
                if (decimal.Parse(dr["FaPiaoMoney"].ToString()) > 0.0m)
                {
                    if (haveFPMomeyAndPaidinfo)
                    {
                        jieZhangDanText.Append(PrintBlank());
                        jieZhangDanText.Append(DanJu.GetPrintLine("发票金额:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(dr["FaPiaoMoney"].ToString())), 10), 2, 0));
                    }
                    else
                    {
                        jieZhangDanText.Append(this.PrintSeparatedLine());
                        jieZhangDanText.Append(DanJu.GetPrintLine("发票金额:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(dr["FaPiaoMoney"].ToString())), 10), 2, 0));
                    }
                }
            }
            // For each settlement row, member card payments with Memo3 print the decoded member,
            // card, level, spend and balance lines, and signed-bill payments print signer, amount
            // and unit. An error in one row is caught, so later rows still print.
            if (param.showHYInfo)
            {
                for (int i = 0; i < dtJieSuan.Rows.Count; i++)
                {
                    DataRow drJieSuan = dtJieSuan.Rows[i];
                    try
                    {
                        if (IsSpecialPayMannerInclude(drJieSuan["CWKMID"].ToString(), "会员卡") && !string.IsNullOrEmpty(drJieSuan["Memo3"].ToString()))
                        {
                            try
                            {
                                Dictionary<string, object> resultModel = JsonTool.ToDictionary(EncryptorManager.DecodeBase64(drJieSuan["Memo3"].ToString()));
                                if (!object.Equals(resultModel, null))
                                {
                                    // The name block prints only when "memeberName" is not empty.
                                    // With showHYNameJM only the first character is kept, followed
                                    // by "***".
                                    if (!string.IsNullOrEmpty(resultModel["memeberName"].ToString()))
                                    {
                                        jieZhangDanText.Append(PrintBlank());
                                        if (param.showHYNameJM)
                                        {
                                            jieZhangDanText.Append(DanJu.GetPrintLine("会员:" + resultModel["memeberName"].ToString().Substring(0, 1) + "***", 0, 0));

                                        }
                                        else
                                        {
                                            jieZhangDanText.Append(DanJu.GetPrintLine("会员:" + resultModel["memeberName"].ToString(), 0, 0));

                                        }
                                        jieZhangDanText.Append(DanJu.GetPrintLine("会员卡卡号:" + HYCardIsEncrypt(resultModel["cardNo"].ToString()), 0, 0));
                                        string cardLevelTmp = string.Empty;
                                        try
                                        {
                                            // A missing key makes the lookup throw, so this inner
                                            // try turns an absent cardLevelName into an empty
                                            // level instead of losing the rest of the member
                                            // block.
                                            cardLevelTmp = resultModel["cardLevelName"] == null ? "" : resultModel["cardLevelName"].ToString();
                                        }
                                        catch (Exception e)
                                        {
                                            cardLevelTmp = "";
                                        }
                                        jieZhangDanText.Append(DanJu.GetPrintLine("卡等级:" + cardLevelTmp, 0, 0));
                                    }
                                    // The spend line uses payManner and payMoney from the same
                                    // JSON. The remaining balance is czMoney plus zsMoney, e.g. 80
                                    // and 20 give 100.
                                    jieZhangDanText.Append(DanJu.GetPrintLine(resultModel["payManner"].ToString() + "消费:" + Formatter.DecimalMoneyFormatter(decimal.Parse(resultModel["payMoney"].ToString())), 0, 0));

                                    /*是否打印会员充值赠送消费的方法*/
                                    bool flag = (resultModel["zsHisMoney"] != null && resultModel["czMoney"] != null && resultModel["zsMoney"] != null && param.showHuiYuanZengSongForDanJu);
                                    if (flag)
                                    {
                                        // With the three keys present and
                                        // showHuiYuanZengSongForDanJu on, the spend is split into
                                        // a recharge part, payMoney − zsHisMoney, and a given
                                        // part, zsHisMoney. A spend of 50 with 10 given prints 40
                                        // and 10.
                                        jieZhangDanText.Append(DanJu.GetPrintLine("(充值部分:" + Formatter.DecimalMoneyFormatter(decimal.Parse(resultModel["payMoney"].ToString()) - decimal.Parse(resultModel["zsHisMoney"].ToString())) + " 赠送部分:" + Formatter.DecimalMoneyFormatter(decimal.Parse(resultModel["zsHisMoney"].ToString())) + ")", 0, 0));
                                    }
                                    jieZhangDanText.Append(DanJu.GetPrintLine("原金额:" + Formatter.DecimalMoneyFormatter(decimal.Parse(resultModel["beforeMoney"].ToString())) + "剩余金额:" + Formatter.DecimalMoneyFormatter(decimal.Parse(resultModel["czMoney"].ToString()) + decimal.Parse(resultModel["zsMoney"].ToString())), 0, 0));
                                    if (flag)
                                    {
                                        jieZhangDanText.Append(DanJu.GetPrintLine("(充值余额:" + Formatter.DecimalMoneyFormatter(decimal.Parse(resultModel["czMoney"].ToString())) + " 赠送余额:" + Formatter.DecimalMoneyFormatter(decimal.Parse(resultModel["zsMoney"].ToString())) + ")", 0, 0));
                                    }
                                }
                            }
                            catch (Exception eg)
                            {
                            }
                        }
                        else if (IsSpecialPayManner(drJieSuan["CWKMID"].ToString(), "签单"))
                        {
                            // Signed-bill Memo3 is "signer,unit", split on commas. Without a
                            // comma, arrSign[1] throws and the outer catch ends that row after the
                            // blank and signer lines are appended.
                            string[] arrSign = drJieSuan["Memo3"].ToString().Split(',');
                            jieZhangDanText.Append(PrintBlank());
                            jieZhangDanText.Append(DanJu.GetPrintLine("签单人:" + arrSign[0] + "签单金额:" + Formatter.DecimalMoneyFormatter(decimal.Parse(drJieSuan["ShiShouMoney"].ToString())), 0, 0));
                            jieZhangDanText.Append(DanJu.GetPrintLine("签单单位:" + arrSign[1], 0, 0));
                        }
                    }
                    catch (Exception es)
                    {
                    }
                }
                #region 7.1.1 在惠支付会员打印

                /* 本次积分，重新定义一个try块,防止当前脚点击打印后没有传积分导致代码不走*/
                try
                {
                    // BAK1 holds "original,gained,total" points. Only a value with exactly three
                    // parts prints, in the order gained, original, total, so "100,20,120" prints
                    // 20, 100, 120. Errors are logged and the bill continues.
                    if (param.showMemberPoints && dr["BAK1"] != null)
                    {
                        string[] arr = dr["BAK1"].ToString().Split(',');

                        if (arr.Count() == 3)
                        {
                            jieZhangDanText.Append(PrintBlank());
                            jieZhangDanText.Append(DanJu.GetPrintLine("获得积分:" + arr[1], 0, 0));
                            jieZhangDanText.Append(DanJu.GetPrintLine("原有积分:" + arr[0], 0, 0));
                            jieZhangDanText.Append(DanJu.GetPrintLine("积分总计:" + arr[2], 0, 0));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine("", "结账单积分打印错误，错误原因:" + ex.ToString());
                }

                #endregion
            }

            /*打印 ：门店欢迎标语*/
            SetPositionWelcome(jieZhangDanText, "2");

            //打印账单备注
            if (param.showRemark && !dr["OrderDesc"].Equals(null) && !string.IsNullOrEmpty(dr["OrderDesc"].ToString()) && param.selRemarkPosition == "1")
            {
                // Bottom position of the remark, used when selRemarkPosition is "1", the default
                // set at the start.
                jieZhangDanText.Append(DanJu.GetPrintLine("备注:" + RemoveNewlineSymbol(dr["OrderDesc"].ToString()), 0, object.Equals(param.selRemarkFont, null) ? 0 : Convert.ToInt32(param.selRemarkFont)));
            }
            //是否打印第三方优惠金额
            if (param.showPrintThirdPartyVoucherCode)
            {
                // Third-party voucher codes print when showPrintThirdPartyVoucherCode is on, which
                // the start of the method sets when the value is reported null.
                this.PrintMeiTuanQuanMaForJieZhangDan(jieZhangDanText, orderid);
            }
            /*配置logo是否打印*/
            if (param.showLogo)
            {
                // Bottom logo for position "1" or null; position "0" was printed at the top
                // instead.
                if (param.showLogoPosition == "1" || object.Equals(param.showLogoPosition, null))
                {
                    jieZhangDanText.Append(PrintPic("logo.png"));
                }
            }
            /*是否打印二维码配置*/
            if (param.showQrcode)
            {
                jieZhangDanText.Append(PrintPic("公众号.png"));
            }

            #region 生成发票二维码
            /*是否打印发票的方法*/
            if (isPrintFaPiao == true)
            {
                try
                {
                    // The invoice QR needs FaPiaoMoney above zero, WXIsEnableInvoice set to "1"
                    // and non-zero group and store ids. The image prints only if GenerateFPImage
                    // returns a non-empty result, from a path built from today's "yyyyMMdd" folder
                    // and the order UID. Errors are swallowed.
                    decimal fpMoneyTmp1 = Convert.ToDecimal(dr["FaPiaoMoney"].ToString());
                    if (fpMoneyTmp1 > 0m && Settings.GetSystemConfig("WXIsEnableInvoice", "0").Equals("1"))

                    {
                        int groupidTmp = UserManager.CurrentGroupID;
                        int storeidTmp = UserManager.CurrentStoreID;
                        if (groupidTmp != 0 && storeidTmp != 0)
                        {

                            if (!string.IsNullOrEmpty(DanJu.GenerateFPImage(dr["UID"].ToString(), dr["OrderCode"].ToString(), fpMoneyTmp1.ToString(), groupidTmp, storeidTmp)))
                            {
                                jieZhangDanText.Append(PrintPic(DateTime.Now.ToString("yyyyMMdd") + "\\" + dr["UID"].ToString() + ".png"));
                            }
                        }
                        else
                        {
                            Com.Dalvedex.Common.Log.WriteLog("结账单生成发票条码 groupidTmp=" + groupidTmp + "|storeidTmp=" + storeidTmp);
                        }
                    }
                }
                catch (Exception e)
                {
                }
            }
            #endregion

            #region 生成隐私安全卡
            /*是否生成隐私安全卡二维码*/
            if (isWaiMai && Settings.GetSystemConfig("IsPrintSecureCard", "0").Equals("1"))
            {
                // Delivery orders print the secure card image only when IsPrintSecureCard is "1".
                jieZhangDanText.Append(PrintPic("58axk.bmp"));

            }
            #endregion

            if (param.showCallNumberCode)
            {
                // The call-number QR encodes "cmm-" followed by the order UID.
                jieZhangDanText.Append(PrintQrCodeSize("cmm-" + dr["UID"].ToString(), 1, 10));
            }


            /*是否打印打印次数的方法*/
            int printcount = RememberPrintCount(1, orderid, "", "", "", "");
            // RememberPrintCount is called on every generation, whether or not the count is shown;
            // its result prints as the Nth print only with showPrintCount.
            if (param.showPrintCount)
            {
                jieZhangDanText.Append(DanJu.GetPrintLine("第" + printcount + "次打印", 1, 0));
            }
            // The page cut comes before the PrintQianXiang output and the vouchers, so those
            // follow the cut.
            jieZhangDanText.Append(this.PrintCutPage());

            if (isOpenQianXiang)
            {
                jieZhangDanText.Append(PrintQianXiang());
            }
            // A PayVoucher of the same paper type builds the order's invoice vouchers, which are
            // appended after the cut.
            PayVoucher pv= new PayVoucher(E_PAPER_TYPE.五十八毫米);
            jieZhangDanText.Append( pv.GenerateFaPiaoVouchers(orderid));
            // The finished text goes through PrintDanJuNum with the reprint and isWeiXin flags,
            // and its result is what Generate returns.
            return PrintDanJuNum(jieZhangDanText.ToString(), isBuDa,isWeiXin);
            #endregion
        }

        /// <summary>
        /// Prints the given dish rows in list order, skipping DishNum 0 or less and, with
        /// showServiceFee, rows named "服务费". AiBao printers get a 16/6/7 layout; others get 8/7/8/9
        /// with a unit price column under showDishPrice, or 18/7/7. Memo and Memo6 lines follow
        /// each dish, then package children under showTaoCanDish. Quantities show as the formatted
        /// number followed by the unit name, without the "x" used in the Memo8 path.
        /// </summary>
        private void PrintJieZhangDan58Dish(List<Dictionary<string, object>> orderZhuoTaiDishList, StringBuilder jieZhangDanText)
        {

            if (DanJu.isAiBaoPrinter)
            {
                for (int i = 0; i < orderZhuoTaiDishList.Count; i++)
                {
                    Dictionary<string, object> orderZhuoTaiDish = orderZhuoTaiDishList[i];
                    //如果打印菜品的数量为小于0 不打印改菜品
                    if (decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()) <= 0m)
                    {
                        continue;
                    }

                    if (param.showServiceFee && "服务费".Equals(orderZhuoTaiDish["DishName"].ToString().Trim()))//是否需要打印服务费判断
                    {
                        continue;
                    }
                    // Amount column choice as in the Memo8 path: DishPaidMoney under
                    // showZheHouJia, else DishTotalMoney.
                    String DishPaidMoney = param.showZheHouJia ? orderZhuoTaiDish["DishPaidMoney"].ToString() : orderZhuoTaiDish["DishTotalMoney"].ToString();//打印时折后价格和折前价格选择
                    string dishNameTemp = CommonTool.ConvertToBool(orderZhuoTaiDish["IsPackage"]) ? "(套)" + orderZhuoTaiDish["DishName"].ToString().Trim() : orderZhuoTaiDish["DishName"].ToString().Trim();
                    if (CommonTool.ConvertToBool(orderZhuoTaiDish["IsTeJia"]))
                    {
                        dishNameTemp = "(特)" + dishNameTemp;
                    }
                    if (decimal.Parse(orderZhuoTaiDish["DishZheKouMoney"].ToString()) > 0m)
                    {
                        dishNameTemp = "↓" + dishNameTemp;
                    }
                    if (!orderZhuoTaiDish["ZuoFaNames"].Equals(null) && !string.IsNullOrEmpty(orderZhuoTaiDish["ZuoFaNames"].ToString().Trim()) && param.showZuoFa)
                    {
                        dishNameTemp = dishNameTemp + "," + orderZhuoTaiDish["ZuoFaNames"].ToString().Trim();
                    }
                    if (!orderZhuoTaiDish["KouWeiNames"].Equals(null) && !string.IsNullOrEmpty(orderZhuoTaiDish["KouWeiNames"].ToString().Trim()) && param.showKouWei)
                    {
                        dishNameTemp = dishNameTemp + "," + orderZhuoTaiDish["KouWeiNames"].ToString().Trim();
                    }

                    //菜品品名判断是否大于16个字符，大于两行，小于1行
                    if (GetStrLength(dishNameTemp, 1) <= 16)
                    {
                        // Dish lines use selDishFont while the Memo line below uses font 0;
                        // int.Parse throws if selDishFont is not numeric.
                        string dishStrTmp = FixStringLength(dishNameTemp, 16) + FixLeftStringLength(GetUnitFormatter(decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()), orderZhuoTaiDish["UnitName"].ToString()) + orderZhuoTaiDish["UnitName"].ToString(), 6) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(DishPaidMoney)), 7);
                        jieZhangDanText.Append(DanJu.GetPrintLine(dishStrTmp, 0, int.Parse(this.param.selDishFont)));

                        //菜品的规格备注
                        if (IsHandleDishData() && orderZhuoTaiDish.ContainsKey("Memo") && !string.IsNullOrEmpty(orderZhuoTaiDish["Memo"].ToString().Trim()))
                        {
                            jieZhangDanText.Append(DanJu.GetPrintLine(orderZhuoTaiDish["Memo"].ToString().Trim(), 0, 0));
                        }
                    }
                    else
                    {
                        jieZhangDanText.Append(DanJu.GetPrintLine(dishNameTemp, 0, int.Parse(this.param.selDishFont)));

                        string dishStrTmp = FixStringLength(" ", 16) + FixLeftStringLength(GetUnitFormatter(decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()), orderZhuoTaiDish["UnitName"].ToString()) + orderZhuoTaiDish["UnitName"].ToString(), 6) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(DishPaidMoney)), 7);

                        jieZhangDanText.Append(DanJu.GetPrintLine(dishStrTmp, 0, int.Parse(this.param.selDishFont)));

                        //菜品的规格备注
                        if (IsHandleDishData() && orderZhuoTaiDish.ContainsKey("Memo") && !string.IsNullOrEmpty(orderZhuoTaiDish["Memo"].ToString().Trim()))
                        {
                            jieZhangDanText.Append(DanJu.GetPrintLine(orderZhuoTaiDish["Memo"].ToString().Trim(), 0, 0));
                        }
                    }
                    // Memo6 items print after the dish as separate "(配)" lines, one per non-empty
                    // comma-separated part, instead of being joined to the name.
                    string memo6TempDish = "";
                    if (orderZhuoTaiDish.ContainsKey("Memo6") && !(orderZhuoTaiDish["Memo6"].Equals(null)) && !(string.IsNullOrEmpty(orderZhuoTaiDish["Memo6"].ToString().Trim())))
                    {
                        memo6TempDish = orderZhuoTaiDish["Memo6"].ToString().Trim();
                    }
                    if (!(string.IsNullOrEmpty(memo6TempDish)))
                    {
                        var arrMemo = memo6TempDish.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);//StringSplitOptions.RemoveEmptyEntries为不返回空元素
                        foreach (var item in arrMemo)
                        {
                            jieZhangDanText.Append(DanJu.GetPrintLine("(配)" + item, 0, int.Parse(this.param.selDishFont)));
                        }

                    }
                    if (param.showTaoCanDish && CommonTool.ConvertToBool(orderZhuoTaiDish["IsPackage"]))
                    {

                        String paixu = "  ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder ";
                        if (!this.param.showMergeSameDishPrint && param.selDishDisplay.Equals("0"))
                        {
                            paixu = " ORDER BY HisOrderPackageDishDetail.DishDisplayOrder,HisOrderPackageDishDetail.AddTime ";
                        }
                        // The merged child queries below apply only when both merge switches are
                        // on, the same pair under which the dish query gives package rows UID
                        // '-1'. Otherwise packages keep their real UID, and this lookup by
                        // OrderZhuoTaiDishID applies.
                        string sqlGroup = "SELECT HisOrderPackageDishDetail.*,BaseDish.Memo FROM HisOrderPackageDishDetail with(nolock) INNER JOIN BaseDish with(nolock) ON BaseDish.UID = HisOrderPackageDishDetail.DishID  inner join BaseDishType with(nolock) on BaseDishType.UID=BaseDish.TypeID   WHERE HisOrderPackageDishDetail.OrderZhuoTaiDishID = '" + EscapeSqlValue(orderZhuoTaiDish["UID"].ToString()) + "' AND HisOrderPackageDishDetail.DishStatusID = 1  " + paixu + "";

                        /*是否合并套餐下相同的菜品打印的方法*/
                        if (param.showMergeSameTaoCan && this.param.showMergeSameDishPrint)
                        {
                            if (param.showTaoCanDishNum)
                            {
                                #region 是否合并套餐下相同的菜品打印的方法SQL

                                sqlGroup = " SELECT d.PackageID,d.DishID,d.DishName,sum( dish.DishNum * (d.DishZengSongNum + d.DishNum)) as DishNum,d.ZuoFaNames,d.KouWeiNames,BaseDish.Memo,d.UnitName,d.Memo6  FROM HisOrderZhuoTaiDish dish "
                                             + " inner join HisOrderPackageDishDetail d on dish.UID = d.OrderZhuoTaiDishID "
                                             + " inner join BaseDish on BaseDish.UID = d.DishID "
                                             + " inner join BaseDishType on BaseDishType.UID = BaseDish.TypeID "
                                             + " where d.OrderID = '" + EscapeSqlValue(orderZhuoTaiDish["OrderID"].ToString()) + "' and d.PackageID = '" + EscapeSqlValue(orderZhuoTaiDish["DishID"].ToString()) + "' and IFNULL(d.ParentID, '') = ''"
                                             + " group by d.PackageID, d.DishID,d.DishName, d.ZuoFaNames, d.KouWeiNames, BaseDishType.PrintOrder, BaseDish.DisplayOrder, BaseDish.Memo,d.UnitName,d.Memo6 "
                                             + " ORDER BY BaseDishType.PrintOrder, BaseDish.DisplayOrder  ";

                                #endregion
                            }

                            else
                            {
                                #region 是否合并套餐下相同的菜品打印的方法SQL

                                sqlGroup = " select d.PackageID,d.DishID,d.DishName,d.DishNumber as DishNum,'' as ZuoFaNames,'' as KouWeiNames,BaseDish.Memo,d.UnitName,'' as Memo6  from BasePackageDish d "
                                             + " inner join BaseDish on BaseDish.UID = d.DishID "
                                             + " inner join BaseDishType on BaseDishType.UID = BaseDish.TypeID "
                                             + " where PackageID = '" + EscapeSqlValue(orderZhuoTaiDish["DishID"].ToString()) + "' "
                                             + " ORDER BY BaseDishType.PrintOrder, BaseDish.DisplayOrder  ";

                                #endregion
                            }
                        }
                        DataTable dtGroup = ExecuteQuery(sqlGroup);

                        for (int y = 0; y < dtGroup.Rows.Count; y++)
                        {
                            DataRow drGroup = dtGroup.Rows[y];
                            decimal DishNum = decimal.Parse(drGroup["DishNum"].ToString());
                            // The quantity is recomputed from parent quantity, given quantity and
                            // TuiCaiSum only for detail-table rows, the only ones carrying those
                            // columns.
                            if (param.showTaoCanDishNum && !(this.param.showMergeSameTaoCan && this.param.showMergeSameDishPrint))
                            {
                                decimal tuiCaiNum = (drGroup["TuiCaiSum"].Equals(null) || Convert.IsDBNull(drGroup["TuiCaiSum"])) ? 0m : Convert.ToDecimal(drGroup["TuiCaiSum"].ToString());
                                DishNum = (decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()) * (decimal.Parse(drGroup["DishZengSongNum"].ToString()) + DishNum))==0m ? tuiCaiNum : (decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()) * (decimal.Parse(drGroup["DishZengSongNum"].ToString()) + DishNum)) - tuiCaiNum;//增送*数量 + 点的数量
                            }
                            // Children whose result is 0 or less are skipped: parent 2 × child 1
                            // with TuiCaiSum 2 gives 0, and that child does not print.
                            if (DishNum <= 0m)//如果0的话 那就套餐内所有菜品退菜 只需要退掉点的菜就行了 
                            {
                                continue;
                            }
                            string dishNameTemp2 = "* " + drGroup["DishName"].ToString().Trim();
                            string ZuoFaNames = drGroup["ZuoFaNames"].ToString().Trim();
                            string KouWeiNames = drGroup["KouWeiNames"].ToString().Trim();
                            if (!string.IsNullOrEmpty(ZuoFaNames))
                            {
                                if (param.showZuoFa || param.showZuoFa.Equals(null))
                                {
                                    dishNameTemp2 = dishNameTemp2 + "," + ZuoFaNames;
                                }
                            }
                            if (!string.IsNullOrEmpty(KouWeiNames))
                            {
                                if (param.showKouWei || param.showKouWei.Equals(null))
                                {
                                    dishNameTemp2 = dishNameTemp2 + "," + KouWeiNames;
                                }

                            }
                            //菜品品名判断是否大于20个字符，大于两行，小于1行
                            if (GetStrLength(dishNameTemp2) <= 20)
                            {
                                string dishStrTmp = FixStringLength(dishNameTemp2, 20) + FixStringLength(GetUnitFormatter(DishNum, drGroup["UnitName"].ToString()) + drGroup["UnitName"].ToString(), 9);
                                jieZhangDanText.Append(DanJu.GetPrintLine(dishStrTmp, 0, int.Parse(this.param.selDishFont)));
                            }
                            else
                            {
                                jieZhangDanText.Append(DanJu.GetPrintLine(dishNameTemp2, 0, int.Parse(this.param.selDishFont)));

                                string dishStrTmp = FixStringLength(" ", 20) + FixStringLength(GetUnitFormatter(DishNum, drGroup["UnitName"].ToString()) + drGroup["UnitName"].ToString(), 9);

                                jieZhangDanText.Append(DanJu.GetPrintLine(dishStrTmp, 0, int.Parse(this.param.selDishFont)));
                            }

                            //套餐下的规格备注
                            if (IsHandleDishData() && !string.IsNullOrEmpty(drGroup["Memo"].ToString().Trim()))
                            {
                                jieZhangDanText.Append(DanJu.GetPrintLine(drGroup["Memo"].ToString().Trim(), 0, 0));
                            }
                            string memo6Tmp = "";
                            // Child Memo6 items print as "(配)" lines. The BasePackageDish query
                            // supplies '' for Memo6, so nothing prints in that case.
                            if (!(drGroup["Memo6"].Equals(null)) && !(string.IsNullOrEmpty(drGroup["Memo6"].ToString().Trim())))
                            {
                                memo6Tmp = drGroup["Memo6"].ToString().Trim();
                            }
                            if (!(string.IsNullOrEmpty(memo6Tmp)))
                            {
                                var arrMemo = memo6Tmp.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);//StringSplitOptions.RemoveEmptyEntries为不返回空元素
                                foreach (var item in arrMemo)
                                {
                                    jieZhangDanText.Append(DanJu.GetPrintLine("(配)" + item, 0, int.Parse(this.param.selDishFont)));
                                }

                            }
                        }

                    }
                }

            }
            else
            {
                for (int i = 0; i < orderZhuoTaiDishList.Count; i++)
                {
                    Dictionary<string, object> orderZhuoTaiDish = orderZhuoTaiDishList[i];
                    //如果打印菜品的数量为小于0 不打印改菜品
                    if (decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()) <= 0m)
                    {
                        continue;
                    }

                    if (param.showServiceFee && "服务费".Equals(orderZhuoTaiDish["DishName"].ToString().Trim()))//是否需要打印服务费判断
                    {
                        continue;
                    }
                    String DishPaidMoney = param.showZheHouJia ? orderZhuoTaiDish["DishPaidMoney"].ToString() : orderZhuoTaiDish["DishTotalMoney"].ToString();//打印时折后价格和折前价格选择
                    string dishNameTemp = CommonTool.ConvertToBool(orderZhuoTaiDish["IsPackage"]) ? "(套)" + orderZhuoTaiDish["DishName"].ToString().Trim() : orderZhuoTaiDish["DishName"].ToString().Trim();
                    if (CommonTool.ConvertToBool(orderZhuoTaiDish["IsTeJia"]))
                    {
                        dishNameTemp = "(特)" + dishNameTemp;
                    }
                    if (decimal.Parse(orderZhuoTaiDish["DishZheKouMoney"].ToString()) > 0m)
                    {
                        dishNameTemp = "↓" + dishNameTemp;
                    }
                    // With showDishPrice, the layout adds a unit price column. With
                    // showZuoFaAddPrice, cooking methods and tastes stay off the name and print on
                    // their own line with the add-on money instead.
                    if (param.showDishPrice)//是否要打印菜品单价
                    {
                        //判断是否打印规格做法和口味的价格，格式：蒜香绣花鱼头-多人,-￥20.00，如果配置无法打印规格做法和口味的价格
                        if (!param.showZuoFaAddPrice)
                        {
                            if (!orderZhuoTaiDish["ZuoFaNames"].Equals(null) && !string.IsNullOrEmpty(orderZhuoTaiDish["ZuoFaNames"].ToString().Trim()) && param.showZuoFa)
                            {
                                dishNameTemp = dishNameTemp + "," + orderZhuoTaiDish["ZuoFaNames"].ToString().Trim();
                            }
                            if (!orderZhuoTaiDish["KouWeiNames"].Equals(null) && !string.IsNullOrEmpty(orderZhuoTaiDish["KouWeiNames"].ToString().Trim()) && param.showKouWei)
                            {
                                dishNameTemp = dishNameTemp + "," + orderZhuoTaiDish["KouWeiNames"].ToString().Trim();
                            }
                        }
                        // The unit price is DishPrice under showYuanJia, else DishTotalMoney
                        // divided by DishNum, e.g. 45 / 3 = 15. The DishNum skip above keeps the
                        // divisor above zero.
                        decimal DishPrice = (param.showYuanJia) ? decimal.Parse(orderZhuoTaiDish["DishPrice"].ToString()) : decimal.Parse(orderZhuoTaiDish["DishTotalMoney"].ToString()) / decimal.Parse(orderZhuoTaiDish["DishNum"].ToString());
                        //菜品品名判断是否大于8个字符，大于两行，小于1行
                        if (GetStrLength(dishNameTemp, 1) <= 8)
                        {
                            // Short names share the line: 8 for the name, 7 for quantity and unit,
                            // 8 for unit price and 9 for the amount, with all numbers
                            // right-aligned.
                            string dishStrTmp = FixStringLength(dishNameTemp, 8) + FixLeftStringLength(GetUnitFormatter(decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()), orderZhuoTaiDish["UnitName"].ToString()) + orderZhuoTaiDish["UnitName"].ToString(), 7) + FixLeftStringLength(Formatter.DecimalFormatter(DishPrice), 8) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(DishPaidMoney)), 9);
                            jieZhangDanText.Append(DanJu.GetPrintLine(dishStrTmp, 0, int.Parse(this.param.selDishFont)));
                        }
                        else
                        {
                            jieZhangDanText.Append(DanJu.GetPrintLine(dishNameTemp, 0, int.Parse(this.param.selDishFont)));

                            string dishStrTmp = FixStringLength(" ", 8) + FixLeftStringLength(GetUnitFormatter(decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()), orderZhuoTaiDish["UnitName"].ToString()) + orderZhuoTaiDish["UnitName"].ToString(), 7) + FixLeftStringLength(Formatter.DecimalFormatter(DishPrice), 8) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(DishPaidMoney)), 9);
                            jieZhangDanText.Append(DanJu.GetPrintLine(dishStrTmp, 0, int.Parse(this.param.selDishFont)));
                        }
                        //是否打印规格做法和口味的价格，格式：蒜香绣花鱼头-多人,-￥20.00
                        if (param.showZuoFaAddPrice)
                        {
                            string namesTmp = string.Empty;
                            // The add-on line joins cooking methods and tastes regardless of
                            // showZuoFa and showKouWei, with a two-space indent that counts toward
                            // the 16 limit. "+" and DishZuoFaMoney are right-aligned in 10, e.g. "
                            // 多人,辣" then "+20".
                            if (!orderZhuoTaiDish["ZuoFaNames"].Equals(null) && !string.IsNullOrEmpty(orderZhuoTaiDish["ZuoFaNames"].ToString().Trim()))
                            {
                                namesTmp = orderZhuoTaiDish["ZuoFaNames"].ToString().Trim();
                            }
                            if (!orderZhuoTaiDish["KouWeiNames"].Equals(null) && !string.IsNullOrEmpty(orderZhuoTaiDish["KouWeiNames"].ToString().Trim()))
                            {
                                if (string.IsNullOrEmpty(namesTmp))
                                {
                                    namesTmp = orderZhuoTaiDish["KouWeiNames"].ToString().Trim();
                                }
                                else
                                {
                                    namesTmp = namesTmp + "," + orderZhuoTaiDish["KouWeiNames"].ToString().Trim();
                                }
                            }

                            decimal DishZuoFaMoney = decimal.Parse(orderZhuoTaiDish["DishZuoFaMoney"].ToString());

                            //菜品品名判断是否大于16个字符，大于两行，小于1行
                            if (!string.IsNullOrEmpty(namesTmp))
                            {
                                namesTmp = "  " + namesTmp;
                                if (GetStrLength(namesTmp, 1) <= 16)
                                {
                                    string dishStrTmp = FixStringLength(namesTmp, 16) + FixLeftStringLength("+" + Formatter.DecimalFormatter(DishZuoFaMoney), 10);
                                    jieZhangDanText.Append(DanJu.GetPrintLine(dishStrTmp, 0, int.Parse(this.param.selDishFont)));
                                }
                                else
                                {
                                    jieZhangDanText.Append(DanJu.GetPrintLine(namesTmp, 0, int.Parse(this.param.selDishFont)));

                                    string dishStrTmp = FixStringLength(" ", 16) + FixLeftStringLength("+" + Formatter.DecimalFormatter(DishZuoFaMoney), 10);
                                    jieZhangDanText.Append(DanJu.GetPrintLine(dishStrTmp, 0, int.Parse(this.param.selDishFont)));
                                }
                            }
                        }
                    }
                    else
                    {
                        if (!orderZhuoTaiDish["ZuoFaNames"].Equals(null) && !string.IsNullOrEmpty(orderZhuoTaiDish["ZuoFaNames"].ToString().Trim()) && param.showZuoFa)
                        {
                            dishNameTemp = dishNameTemp + "," + orderZhuoTaiDish["ZuoFaNames"].ToString().Trim();
                        }
                        if (!orderZhuoTaiDish["KouWeiNames"].Equals(null) && !string.IsNullOrEmpty(orderZhuoTaiDish["KouWeiNames"].ToString().Trim()) && param.showKouWei)
                        {
                            dishNameTemp = dishNameTemp + "," + orderZhuoTaiDish["KouWeiNames"].ToString().Trim();
                        }
                        //菜品品名判断是否大于18个字符，大于两行，小于1行
                        if (GetStrLength(dishNameTemp, 1) <= 18)
                        {
                            // Without unit price, the name gets 18 characters and quantity and
                            // amount get 7 each, right-aligned.
                            string dishStrTmp = FixStringLength(dishNameTemp, 18) + FixLeftStringLength(GetUnitFormatter(decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()), orderZhuoTaiDish["UnitName"].ToString()) + orderZhuoTaiDish["UnitName"].ToString(), 7) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(DishPaidMoney)), 7);
                            jieZhangDanText.Append(DanJu.GetPrintLine(dishStrTmp, 0, int.Parse(this.param.selDishFont)));
                        }
                        else
                        {
                            jieZhangDanText.Append(DanJu.GetPrintLine(dishNameTemp, 0, int.Parse(this.param.selDishFont)));

                            string dishStrTmp = FixStringLength(" ", 18) + FixLeftStringLength(GetUnitFormatter(decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()), orderZhuoTaiDish["UnitName"].ToString()) + orderZhuoTaiDish["UnitName"].ToString(), 7) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(DishPaidMoney)), 7);

                            jieZhangDanText.Append(DanJu.GetPrintLine(dishStrTmp, 0, int.Parse(this.param.selDishFont)));

                        }
                    }

                    //菜品的规格备注
                    if (IsHandleDishData() && orderZhuoTaiDish.ContainsKey("Memo") && !string.IsNullOrEmpty(orderZhuoTaiDish["Memo"].ToString().Trim()))
                    {
                        // In this layout, the Memo line prints once after whichever dish lines
                        // were written.
                        jieZhangDanText.Append(DanJu.GetPrintLine(orderZhuoTaiDish["Memo"].ToString().Trim(), 0, 0));
                    }
                    string memo6TempDish = "";
                    if (orderZhuoTaiDish.ContainsKey("Memo6") && !(orderZhuoTaiDish["Memo6"].Equals(null)) && !(string.IsNullOrEmpty(orderZhuoTaiDish["Memo6"].ToString().Trim())))
                    {
                        memo6TempDish = orderZhuoTaiDish["Memo6"].ToString().Trim();
                    }
                    if (!(string.IsNullOrEmpty(memo6TempDish)))
                    {
                        var arrMemo = memo6TempDish.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);//StringSplitOptions.RemoveEmptyEntries为不返回空元素
                        foreach (var item in arrMemo)
                        {
                            jieZhangDanText.Append(DanJu.GetPrintLine("(配)" + item, 0, int.Parse(this.param.selDishFont)));
                        }

                    }
                    // Package children are handled as in the AiBao branch.
                    if (param.showTaoCanDish && CommonTool.ConvertToBool(orderZhuoTaiDish["IsPackage"]))
                    {

                        String paixu = "  ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder ";
                        if (!this.param.showMergeSameDishPrint && param.selDishDisplay.Equals("0"))
                        {
                            paixu = " ORDER BY HisOrderPackageDishDetail.DishDisplayOrder,HisOrderPackageDishDetail.AddTime ";
                        }
                        string sqlGroup = "SELECT HisOrderPackageDishDetail.*,BaseDish.Memo FROM HisOrderPackageDishDetail with(nolock) INNER JOIN BaseDish with(nolock) ON BaseDish.UID = HisOrderPackageDishDetail.DishID  inner join BaseDishType with(nolock) on BaseDishType.UID=BaseDish.TypeID  WHERE HisOrderPackageDishDetail.OrderZhuoTaiDishID = '" + EscapeSqlValue(orderZhuoTaiDish["UID"].ToString()) + "' AND HisOrderPackageDishDetail.DishStatusID = 1  " + paixu + "";

                        /*是否合并套餐下相同的菜品打印的方法*/
                        if (param.showMergeSameTaoCan && this.param.showMergeSameDishPrint)
                        {
                            if (param.showTaoCanDishNum)
                            {
                                #region 是否合并套餐下相同的菜品打印的方法SQL

                                sqlGroup = " SELECT d.PackageID,d.DishID,d.DishName,sum( dish.DishNum * (d.DishZengSongNum + d.DishNum)) as DishNum,d.ZuoFaNames,d.KouWeiNames,BaseDish.Memo,d.UnitName,d.Memo6  FROM HisOrderZhuoTaiDish dish "
                                             + " inner join HisOrderPackageDishDetail d on dish.UID = d.OrderZhuoTaiDishID "
                                             + " inner join BaseDish on BaseDish.UID = d.DishID "
                                             + " inner join BaseDishType on BaseDishType.UID = BaseDish.TypeID "
                                             + " where d.OrderID = '" + EscapeSqlValue(orderZhuoTaiDish["OrderID"].ToString()) + "' and d.PackageID = '" + EscapeSqlValue(orderZhuoTaiDish["DishID"].ToString()) + "' and IFNULL(d.ParentID, '') = ''"
                                             + " group by d.PackageID, d.DishID,d.DishName, d.ZuoFaNames, d.KouWeiNames, BaseDishType.PrintOrder, BaseDish.DisplayOrder, BaseDish.Memo,d.UnitName,d.Memo6 "
                                             + " ORDER BY BaseDishType.PrintOrder, BaseDish.DisplayOrder  ";

                                #endregion
                            }

                            else
                            {
                                #region 是否合并套餐下相同的菜品打印的方法SQL

                                sqlGroup = " select d.PackageID,d.DishID,d.DishName,d.DishNumber as DishNum,'' as ZuoFaNames,'' as KouWeiNames,BaseDish.Memo,d.UnitName,'' as Memo6  from BasePackageDish d "
                                             + " inner join BaseDish on BaseDish.UID = d.DishID "
                                             + " inner join BaseDishType on BaseDishType.UID = BaseDish.TypeID "
                                             + " where PackageID = '" + EscapeSqlValue(orderZhuoTaiDish["DishID"].ToString()) + "' "
                                             + " ORDER BY BaseDishType.PrintOrder, BaseDish.DisplayOrder  ";

                                #endregion
                            }
                        }
                        DataTable dtGroup = ExecuteQuery(sqlGroup);

                        for (int y = 0; y < dtGroup.Rows.Count; y++)
                        {
                            DataRow drGroup = dtGroup.Rows[y];
                            decimal DishNum = decimal.Parse(drGroup["DishNum"].ToString());
                            if (param.showTaoCanDishNum && !(this.param.showMergeSameTaoCan && this.param.showMergeSameDishPrint))
                            {
                                decimal tuiCaiNum = (drGroup["TuiCaiSum"].Equals(null) || Convert.IsDBNull(drGroup["TuiCaiSum"])) ? 0m : Convert.ToDecimal(drGroup["TuiCaiSum"].ToString());
                                DishNum = (decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()) * (decimal.Parse(drGroup["DishZengSongNum"].ToString()) + DishNum))==0m ? tuiCaiNum : (decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()) * (decimal.Parse(drGroup["DishZengSongNum"].ToString()) + DishNum)) - tuiCaiNum;//增送*数量 + 点的数量
                            }
                            if (DishNum <= 0m)//如果0的话 那就套餐内所有菜品退菜 只需要退掉点的菜就行了 
                            {
                                continue;
                            }
                            string dishNameTemp2 = "* " + drGroup["DishName"].ToString().Trim();
                            string ZuoFaNames = drGroup["ZuoFaNames"].ToString().Trim();
                            string KouWeiNames = drGroup["KouWeiNames"].ToString().Trim();
                            if (!string.IsNullOrEmpty(ZuoFaNames))
                            {
                                if (param.showZuoFa || param.showZuoFa.Equals(null))
                                {
                                    dishNameTemp2 = dishNameTemp2 + "," + ZuoFaNames;
                                }
                            }
                            if (!string.IsNullOrEmpty(KouWeiNames))
                            {
                                if (param.showKouWei || param.showKouWei.Equals(null))
                                {
                                    dishNameTemp2 = dishNameTemp2 + "," + KouWeiNames;
                                }

                            }
                            //菜品品名判断是否大于20个字符，大于两行，小于1行
                            if (GetStrLength(dishNameTemp2) <= 20)
                            {
                                string dishStrTmp = FixStringLength(dishNameTemp2, 20) + FixStringLength(GetUnitFormatter(DishNum, drGroup["UnitName"].ToString()) + drGroup["UnitName"].ToString(), 9);
                                jieZhangDanText.Append(DanJu.GetPrintLine(dishStrTmp, 0, int.Parse(this.param.selDishFont)));
                            }
                            else
                            {
                                jieZhangDanText.Append(DanJu.GetPrintLine(dishNameTemp2, 0, 0));

                                string dishStrTmp = FixStringLength(" ", 20) + FixStringLength(GetUnitFormatter(DishNum, drGroup["UnitName"].ToString()) + drGroup["UnitName"].ToString(), 9);

                                jieZhangDanText.Append(DanJu.GetPrintLine(dishStrTmp, 0, int.Parse(this.param.selDishFont)));
                            }

                            //套餐下的规格备注
                            if (IsHandleDishData() && !string.IsNullOrEmpty(drGroup["Memo"].ToString().Trim()))
                            {
                                jieZhangDanText.Append(DanJu.GetPrintLine(drGroup["Memo"].ToString().Trim(), 0, 0));
                            }
                            string memo6Tmp = "";
                            if (!(drGroup["Memo6"].Equals(null)) && !(string.IsNullOrEmpty(drGroup["Memo6"].ToString().Trim())))
                            {
                                memo6Tmp = drGroup["Memo6"].ToString().Trim();
                            }
                            if (!(string.IsNullOrEmpty(memo6Tmp)))
                            {
                                var arrMemo = memo6Tmp.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);//StringSplitOptions.RemoveEmptyEntries为不返回空元素
                                foreach (var item in arrMemo)
                                {
                                    jieZhangDanText.Append(DanJu.GetPrintLine("(配)" + item, 0, int.Parse(this.param.selDishFont)));
                                }

                            }
                        }

                    }
                }

            }
        }

        /// <summary>
        /// Doubles every single quote so the value stays inside a quoted SQL literal, e.g. "A'B"
        /// becomes "A''B". A null value stays null, and concatenating null into the SQL adds
        /// nothing, leaving an empty literal.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }

}
