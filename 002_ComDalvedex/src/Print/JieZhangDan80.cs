/*
 * Builds the printer text for an 80 mm settlement slip of one order, and returns an empty string
 * when no order row matches the ID. Generate first gives unset options on the shared param object
 * their defaults. It then runs string-built SQL queries with the order ID passed through
 * EscapeSql, and appends the header, dish, refund, gift, total, discount, payment, member and
 * picture sections to one StringBuilder in a fixed order. Dish lines come from
 * PrintJieZhangDan80Dish, or from PrintJieZhangDan80DishForPeiCai when the
 * PeiCaiPrintModelFor80ZhangDan setting is "1". Both read param.selDishFont, so Generate defaults
 * it before calling either of them. The finished text goes through PrintDanJuNum before it is
 * returned.
 */
using Com.Dalvedex.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Com.Dalvedex.Print
{   
    /// <summary>
    /// 80mm宽度的结账单
    /// </summary>
    public class JieZhangDan80 : JieZhangDan
    {
        /// <summary>
        /// Both constructors set paperType to 八十毫米. The only difference between them is whether an
        /// IDbCommand is handed to the base constructor.
        /// </summary>
        public JieZhangDan80() 
        {
            this.paperType = E_PAPER_TYPE.八十毫米;
        }

        /// <summary>
        /// The paper type is assigned after the base constructor has run, so any value the base set
        /// for paperType is replaced by 八十毫米.
        /// </summary>
        public JieZhangDan80(IDbCommand cmd) : base(cmd)
        {
            this.paperType = E_PAPER_TYPE.八十毫米;
        }


        /// <summary>
        /// Supplies the stored configuration string for this slip from the JieZhangDan80 system
        /// setting. The value is an empty string when the setting is absent.
        /// </summary>
        protected override  string GetDanJuParam()
        {
            return Settings.GetSystemConfig("JieZhangDan80", "");
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles every single quote so the value can sit inside a '...'-quoted SQL literal;
            // for example O'Neil becomes O''Neil. A null input is returned as null, and string
            // concatenation or interpolation then turns it into an empty fragment.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// isBuDa adds (补) to the title and is forwarded with isWeiXin to PrintDanJuNum. isWaiMai
        /// swaps the dine-in header for the delivery-address block and allows the secure-card
        /// picture. isOpenQianXiang appends PrintQianXiang output after the page cut. isPrintFaPiao
        /// enables the invoice picture when the order has an invoice amount.
        /// </summary>
        public override string Generate(string orderid, bool isOpenQianXiang, bool isWeiXin, bool isWaiMai, bool isBuDa,bool isPrintFaPiao = false)
        {
            
            // 每次生成时，刷新下配置属性
            param.showDishTypeName = param.showDishTypeName == null ? false : param.showDishTypeName;
            // Each of these assignments keeps a set value and replaces null with a default, and
            // the defaults differ. showYHQType, showMemberPoints, showPrintThirdPartyVoucherCode
            // and showRemark default to true, selWMTitleFont and selPrintOption to "0",
            // selRemarkPosition to "1", and the rest to false. The sections below read these
            // options with no further null checks, so this block must run before them.
            param.showDishStatisticsTypeName = param.showDishStatisticsTypeName == null ? false : param.showDishStatisticsTypeName;
            param.selWMTitleFont = param.selWMTitleFont == null ? "0" : param.selWMTitleFont;
            param.showYHQType = param.showYHQType == null ? true :param.showYHQType;
            param.showZuoFaAddPrice = param.showZuoFaAddPrice == null ? false : param.showZuoFaAddPrice;
            param.showHuiYuanJiaZongJia = param.showHuiYuanJiaZongJia == null ? false :param.showHuiYuanJiaZongJia;
            param.showCallNumberCode = param.showCallNumberCode == null ? false : param.showCallNumberCode;
            param.showHYNameJM = param.showHYNameJM == null ? false : param.showHYNameJM;
            param.showJieSuanTime = param.showJieSuanTime == null ? false : param.showJieSuanTime;
            param.showConsumptionTotalAddZSMoney = param.showConsumptionTotalAddZSMoney == null ? false : param.showConsumptionTotalAddZSMoney;
            param.showServiceFee = param.showServiceFee == null ? false : param.showServiceFee;
            param.showMemberPoints = param.showMemberPoints == null ? true : param.showMemberPoints;
            param.showMergeSameTaoCan = param.showMergeSameTaoCan == null ? false : param.showMergeSameTaoCan;
            param.showPhone = param.showPhone == null ? false : param.showPhone;
            // selRemarkPosition "0" prints the order remark just under the table names, and "1"
            // prints it after the closing welcome text near the end. Any other value prints the
            // remark in neither place.
            param.selRemarkPosition = param.selRemarkPosition == null ? "1" : param.selRemarkPosition;
            param.showOrderSource = param.showOrderSource == null ? false : param.showOrderSource;
            param.showPrintThirdPartyVoucherCode = param.showPrintThirdPartyVoucherCode == null ? true : param.showPrintThirdPartyVoucherCode;
            // selPrintOption chooses the column set. With "1", the dish printers and headings use
            // the longer layout. Any other value uses the shorter one. The option is also passed
            // to every PrintSeparatedLineNew call.
            param.selPrintOption = param.selPrintOption == null ? "0" : param.selPrintOption;
            param.showDishTotalNum = param.showDishTotalNum == null ? false : param.showDishTotalNum;
            param.showRemark = param.showRemark == null ? true : param.showRemark;


            #region 定义查询语句
            //是否是配菜模式
            bool isPeiCai = Settings.GetSystemConfig("PeiCaiPrintModelFor80ZhangDan", "0") == "1";

            //订单
            string baseSql = "SELECT * FROM HisOrderInfo with(nolock) WHERE UID='" + EscapeSql(orderid) + "'";

            //桌台
            string orderZhuoTaiSql = "SELECT * FROM HisOrderZhuoTai with(nolock) WHERE OrderID='" + EscapeSql(orderid) + "'";

            //点菜
            string orderZhuoTaiDishSql = "";

            //判断是否有备注为不打印的菜
            string isHideSql = $" select * from HisOrderZhuoTaiDish with(nolock) where OrderID= '{EscapeSql(orderid)}' and Memo8!='' and Memo8  is not NULL  and Memo8!='('''')'  ";
            // The dish layout is chosen by whether any dish row of the order has a Memo8 value
            // that is neither empty, NULL nor the literal text (''). If at least one such row
            // exists, dishes print grouped by Memo8 from a plain per-row query. Otherwise the
            // merged or sorted queries below are used.
            DataTable isHideDt = ExecuteQuery(isHideSql);
            // Without Memo8 labels, showMergeSameDishPrint decides between listing every order
            // line and summing matching lines into one.
            if (isHideDt.Rows.Count <= 0)
            {
                //整合搜索条件
                if (param.showMergeSameDishPrint == false)
                {
                    string orderByStr = "";
                    // selDishDisplay "0" keeps the order in which dishes were entered: display
                    // order, then add time. Any other value sorts by dish-type print order and
                    // then dish display order. Type headings are printed only when this value is
                    // "1".
                    if (param.selDishDisplay.Equals("0"))
                    {
                        orderByStr = " t.DishDisplayOrder,t.AddTime ";
                    }
                    else
                    {
                        orderByStr = " BaseDishType.PrintOrder,BaseDish.DisplayOrder ";
                    }
                    // The UNION ALL combines top-level non-package rows (ParentID empty), which
                    // get the placeholder UID '-1', with package rows, which keep their real UID.
                    // The set-meal content lookup later matches OrderZhuoTaiDishID against that
                    // UID, so placeholder rows never find contents. Dishes without a statistics
                    // type get '系统类型' as both StatisticsTypeUID and StatisticsName.
                    orderZhuoTaiDishSql = "select t.*,BaseDish.Memo,BaseDish.SalePrice,BaseDishType.TypeName ,IFNULL(BaseDishStatisticsType.UID,'系统类型') as StatisticsTypeUID,IFNULL(BaseDishStatisticsType.StatisticsName,'系统类型') as StatisticsName from (SELECT '-1' AS UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishTotalMoney DishTotalMoney,DishZuoFaMoney DishZuoFaMoney,DishNum DishNum,DishTuiCaiNum DishTuiCaiNum,DishZengSongNum DishZengSongNum,DishZheKouMoney DishZheKouMoney,DishPaidMoney DishPaidMoney,IsPackage,DishTypeID,IsTeJia,Memo6,AddTime,DishDisplayOrder  FROM HisOrderZhuoTaiDish with(nolock) WHERE  OrderID='" + EscapeSql(orderid) + "' AND IsPackage <> 1 AND IFNULL(ParentID,'')= ''   UNION ALL  SELECT UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishTotalMoney,DishZuoFaMoney,DishNum,DishTuiCaiNum,DishZengSongNum,DishZheKouMoney,DishPaidMoney,IsPackage,DishTypeID,IsTeJia,Memo6,AddTime,DishDisplayOrder FROM HisOrderZhuoTaiDish with(nolock) WHERE OrderID='" + EscapeSql(orderid) + "' AND IsPackage = 1)  as t INNER JOIN BaseDish with(nolock) ON BaseDish.UID = t.DishID INNER JOIN BaseDishType with(nolock) ON BaseDishType.UID = t.DishTypeID  LEFT JOIN BaseDishStatisticsType on BaseDishStatisticsType.UID=BaseDish.StatisticsTypeID ORDER BY  " + orderByStr;
                }
                else
                {
                    // In the merged form, non-package rows are grouped on dish, name, options,
                    // price, VIP price, unit, type, special-price flag and Memo6, and their money
                    // and quantity columns are summed. For example, separate lines of 2 and 1
                    // portions at the same price print as one line of 3. Package rows stay one per
                    // order line. This query always sorts by type print order and dish display
                    // order, whatever selDishDisplay says.
                    orderZhuoTaiDishSql = "select t.*,BaseDish.Memo,BaseDish.SalePrice,BaseDishType.TypeName ,IFNULL(BaseDishStatisticsType.UID,'系统类型') as StatisticsTypeUID,IFNULL(BaseDishStatisticsType.StatisticsName,'系统类型') as StatisticsName from (SELECT '-1' AS UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,SUM(DishTotalMoney) DishTotalMoney,SUM(DishZuoFaMoney) DishZuoFaMoney,SUM(DishNum) DishNum,SUM(DishTuiCaiNum) DishTuiCaiNum,SUM(DishZengSongNum) DishZengSongNum,SUM(DishZheKouMoney) DishZheKouMoney,SUM(DishPaidMoney) DishPaidMoney,IsPackage,DishTypeID,IsTeJia,IFNULL(Memo6,'') AS Memo6  FROM HisOrderZhuoTaiDish with(nolock) WHERE  OrderID='" + EscapeSql(orderid) + "' AND IsPackage <> 1 AND IFNULL(ParentID,'')= '' GROUP BY DishID,DishName,ZuoFaNames,KouWeiNames,DishPrice,DishVIPPrice,UnitName,IsPackage,DishTypeID,IsTeJia,IFNULL(Memo6,'')  UNION  SELECT UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishTotalMoney,DishZuoFaMoney,DishNum,DishTuiCaiNum,DishZengSongNum,DishZheKouMoney,DishPaidMoney,IsPackage,DishTypeID,IsTeJia,Memo6 FROM HisOrderZhuoTaiDish with(nolock) WHERE OrderID='" + EscapeSql(orderid) + "' AND IsPackage = 1)  as t INNER JOIN BaseDish with(nolock) ON BaseDish.UID = t.DishID INNER JOIN BaseDishType with(nolock) ON BaseDishType.UID = t.DishTypeID LEFT JOIN BaseDishStatisticsType on BaseDishStatisticsType.UID=BaseDish.StatisticsTypeID ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder";
                    // With showMergeSameTaoCan also on, top-level package rows are grouped too.
                    // Their ZuoFaNames and KouWeiNames are blanked and excluded from the grouping,
                    // and their UID becomes '-1', so identical set meals collapse into one line
                    // with a summed quantity. OrderID is selected so that PrintJieZhangDan80Dish
                    // can look up contents by order and package DishID instead of by UID.
                    if (param.showMergeSameTaoCan)
                    {
                       orderZhuoTaiDishSql= "select t.*,BaseDish.Memo,BaseDish.SalePrice,BaseDishType.TypeName ,IFNULL(BaseDishStatisticsType.UID,'系统类型') as StatisticsTypeUID,IFNULL(BaseDishStatisticsType.StatisticsName,'系统类型') as StatisticsName  from(" +
                        @"      SELECT '-1' AS UID,OrderID, DishID, DishName, ZuoFaNames, KouWeiNames, UnitName, DishPrice, DishVIPPrice, SUM(DishTotalMoney) DishTotalMoney, SUM(DishZuoFaMoney) DishZuoFaMoney, SUM(DishNum) DishNum, SUM(DishTuiCaiNum) DishTuiCaiNum, SUM(DishZengSongNum) DishZengSongNum, SUM(DishZheKouMoney) DishZheKouMoney, SUM(DishPaidMoney) DishPaidMoney, IsPackage, DishTypeID, IsTeJia, IFNULL(Memo6,'') AS Memo6    FROM HisOrderZhuoTaiDish WHERE  OrderID = '" + EscapeSql(orderid) + "' AND IsPackage <> 1 AND IFNULL(ParentID, '') = ''   GROUP BY DishID, DishName, ZuoFaNames, KouWeiNames, DishPrice, DishVIPPrice, UnitName, IsPackage, DishTypeID, IsTeJia, IFNULL(Memo6,''),OrderID" +
                        "   UNION" +
                        "    SELECT '-1' as UID,OrderID, DishID, DishName,'' as ZuoFaNames,'' as KouWeiNames, UnitName, DishPrice, DishVIPPrice, SUM(DishTotalMoney) DishTotalMoney, SUM(DishZuoFaMoney) DishZuoFaMoney, SUM(DishNum) DishNum, SUM(DishTuiCaiNum) DishTuiCaiNum, SUM(DishZengSongNum) DishZengSongNum, SUM(DishZheKouMoney) DishZheKouMoney, SUM(DishPaidMoney) DishPaidMoney, IsPackage, DishTypeID, IsTeJia, IFNULL(Memo6,'') AS Memo6   FROM HisOrderZhuoTaiDish WHERE OrderID = '" + EscapeSql(orderid) + "' AND IsPackage = 1 AND IFNULL(ParentID, '') = ''   GROUP BY DishID, DishName, DishPrice, DishVIPPrice, UnitName, IsPackage, DishTypeID, IsTeJia, IFNULL(Memo6,''),OrderID" +
                        "  ) as t" +
                        "  INNER JOIN BaseDish ON BaseDish.UID = t.DishID" +
                        "  INNER JOIN BaseDishType ON BaseDishType.UID = t.DishTypeID" +
                        "  LEFT JOIN BaseDishStatisticsType on BaseDishStatisticsType.UID=BaseDish.StatisticsTypeID" +
                        "  ORDER BY BaseDishType.PrintOrder, BaseDish.DisplayOrder ";
                    }
                        
                }
                
            }
            else
            {
                //注意：有带*的菜 就不能 按菜品类型分部打印
                orderZhuoTaiDishSql = "select HisOrderZhuoTaiDish.*,BaseDish.Memo,BaseDish.SalePrice,BaseDishType.TypeName ,IFNULL(BaseDishStatisticsType.UID,'系统类型') as StatisticsTypeUID,IFNULL(BaseDishStatisticsType.StatisticsName,'系统类型') as StatisticsName from HisOrderZhuoTaiDish with(nolock) inner join BaseDish with(nolock) on BaseDish.UID=HisOrderZhuoTaiDish.DishID inner join BaseDishType ON BaseDishType.UID = HisOrderZhuoTaiDish.DishTypeID  LEFT JOIN BaseDishStatisticsType on BaseDishStatisticsType.UID=BaseDish.StatisticsTypeID where HisOrderZhuoTaiDish.OrderID='" + EscapeSql(orderid) + "' order by BaseDishType.PrintOrder,BaseDish.DisplayOrder ";
                
            }

            //是否是配菜模式
            if (isPeiCai)
            {
                // PeiCai mode replaces whichever dish query was built above with one that lists
                // top-level order lines individually (ParentID empty). Child rows are read later
                // inside PrintJieZhangDan80DishForPeiCai by their ParentID. The replacement also
                // happens when Memo8 labels exist, and the Memo8 layout then works on these rows.
                string orderByStr = "";
                if (param.selDishDisplay.Equals("0"))
                {
                    orderByStr = " HisOrderZhuoTaiDish.DishDisplayOrder,HisOrderZhuoTaiDish.AddTime  ";
                }
                else
                {
                    orderByStr = " BaseDishType.PrintOrder,BaseDish.DisplayOrder ";
                }

                orderZhuoTaiDishSql = "select HisOrderZhuoTaiDish.*,BaseDish.Memo,BaseDish.SalePrice,BaseDishType.TypeName ,IFNULL(BaseDishStatisticsType.UID,'系统类型') as StatisticsTypeUID,IFNULL(BaseDishStatisticsType.StatisticsName,'系统类型') as StatisticsName from HisOrderZhuoTaiDish with(nolock) inner join BaseDish with(nolock) on BaseDish.UID=HisOrderZhuoTaiDish.DishID inner join BaseDishType with(nolock) ON BaseDishType.UID = HisOrderZhuoTaiDish.DishTypeID  LEFT JOIN BaseDishStatisticsType on BaseDishStatisticsType.UID=BaseDish.StatisticsTypeID where HisOrderZhuoTaiDish.OrderID='" + EscapeSql(orderid) + "' AND IFNULL(HisOrderZhuoTaiDish.ParentID,'')= ''  order by  " + orderByStr;
            }

            //桌台优惠明细
            string orderZheKouSql = "SELECT HisOrderZheKou.*,BaseZheKouTemplate.IsHuiYuanPrice FROM HisOrderZheKou with(nolock) LEFT JOIN BaseZheKouTemplate with(nolock) ON HisOrderZheKou.ZKID = BaseZheKouTemplate.UID WHERE HisOrderZheKou.OrderID='" + EscapeSql(orderid) + "' AND HisOrderZheKou.BAK2 <> '0'";

            //结算
            string orderJieSuanSql = "SELECT HisOrderJieSuan.*,BaseCaiWuKeMu.IfShiShou FROM HisOrderJieSuan with(nolock) INNER JOIN BaseCaiWuKeMu with(nolock) ON HisOrderJieSuan.CWKMID = BaseCaiWuKeMu.UID WHERE HisOrderJieSuan.OrderID='" + EscapeSql(orderid) + "' AND HisOrderJieSuan.IsValid = 1 ORDER BY HisOrderJieSuan.JieSuanOrder";


            //当前登陆用户
            string currentUserID = UserManager.CurrentUserID;

            //登录用户
            string userSql = "SELECT * FROM SysGroupUser with(nolock) WHERE UID='" + EscapeSql(currentUserID) + "'";
            #endregion

            #region 执行查询语句
            //执行查询
            DataTable baseDt = ExecuteQuery(baseSql);

            //如果为NULL
            if (baseDt.Rows.Count <= 0)
            {
                // An unknown order ID produces an empty string. At this point only the Memo8 check
                // has run; the other queries have been built but not executed.
                return "";
            }

            //订单
            DataRow drOrder = baseDt.Rows[0];

            //统计类型表
            DataTable dtStatisticsType = null;
            // The statistics summary is queried only when it will be printed. The inner query
            // removes '#' from StatisticsCode and casts the rest to int, so groups sort
            // numerically; for example '#9' comes before '#10'. Dishes with no statistics type are
            // grouped under '其它'.
            if (param.showStatisticsType)
            {
                //统计菜金额
                string dishStatisticsTypeSql = "SELECT IFNULL(sum(DishTotalMoney),0) as DishTotalMoney,IFNULL(sum(DishPaidMoney),0) as DishPaidMoney,IFNULL(StatisticsName,'其它') as StatisticsName FROM (" +
                    "  SELECT HisOrderZhuoTaiDish.DishTotalMoney,HisOrderZhuoTaiDish.DishPaidMoney,BaseDishStatisticsType.StatisticsName,CAST(replace(BaseDishStatisticsType.StatisticsCode,'#','') AS int) as StatisticsCode from HisOrderZhuoTaiDish with(nolock) " +
                    " INNER JOIN BaseDish with(nolock) ON BaseDish.UID = HisOrderZhuoTaiDish.DishID " +
                    " LEFT JOIN BaseDishStatisticsType with(nolock) ON BaseDish.StatisticsTypeID = BaseDishStatisticsType.UID " +
                    " WHERE HisOrderZhuoTaiDish.OrderID = '" + EscapeSql(orderid) + "') as t GROUP BY StatisticsCode,StatisticsName order by StatisticsCode";
                dtStatisticsType = ExecuteQuery(dishStatisticsTypeSql);
              
            }
            //桌台表
            DataTable dtZT = ExecuteQuery(orderZhuoTaiSql);

            //菜品表
            List<Dictionary<string, object>> dtDishRows = EntityTool.ToDictionaryList(ExecuteQuery(orderZhuoTaiDishSql));

            //折扣表
            DataTable dtZheKou = ExecuteQuery(orderZheKouSql);

            //结算记录表
            DataTable jiesuanDt = ExecuteQuery(orderJieSuanSql);
           
            //登陆用户
            ExecuteQuery(userSql);
            #endregion

            // The order discount is labelled with the ZKName of the first discount row whose BAK2
            // is not '0'. The loop stops after one row, and '折扣' stays when the order has no such
            // rows.
            string zhekouName = "折扣";
            for (int i = 0; i < dtZheKou.Rows.Count; i++)
            {
                zhekouName = dtZheKou.Rows[i]["ZKName"].ToString();
                break;
            }

            StringBuilder jieZhangDanText = new StringBuilder();

            //只有小票模板有LOGO
            if (param.showLogo && param.showLogoPosition == "0")
            {
                // The logo goes at the top only when showLogoPosition is "0". Position "1" or null
                // puts it near the end instead, so it never prints twice, and any other value
                // prints it nowhere.
                jieZhangDanText.Append(PrintPic("logo.png"));
            }

            // Reprints carry (补), and a positive FanJieSuanNum appends (反) after it. For example,
            // a reprinted, re-settled order is titled 结账单(补)(反).
            string tip = isBuDa ? "结账单(补)" : "结账单";
            //是否是负结账单
            if (int.Parse(drOrder["FanJieSuanNum"].ToString()) > 0)
            {
                tip = tip + "(反)";
            }
            //是否带顺序号
            if (Settings.GetSystemConfig("IsGenerateOrderCodeForWebOrder", "0") == "1")
            {
                // When IsGenerateOrderCodeForWebOrder is "1", the GetOrderIndex output for
                // OrderCode is printed before the first welcome text and the title.
                jieZhangDanText.Append(GetOrderIndex(drOrder["OrderCode"].ToString()));
            }

            //打印欢迎语
            SetPositionWelcome(jieZhangDanText, "0");
            //打印标题
            SetTitle(jieZhangDanText, tip, param);

            //打印欢迎语
            SetPositionWelcome(jieZhangDanText, "1");
            // SetPositionWelcome is called with the keys "0", "1" and "2": before the title, after
            // it, and after the payment and member sections. This blank line separates the heading
            // from the table-name line.
            jieZhangDanText.Append(PrintBlank());
            //拼接桌台字符串
            string zhuoTaiStr = "";
            string waiter = "";
            // All table names are joined with commas, and the trailing comma is trimmed
            // afterwards; for example, tables A1 and A2 give "A1,A2". The waiter is taken from the
            // first table row whose WaiterName converts to a non-empty string. A DBNull value
            // gives an empty string, so the search moves on to the next row.
            for (int i = 0; i < dtZT.Rows.Count; i++)
            {
                zhuoTaiStr += dtZT.Rows[i]["ZhuoTaiName"] + ",";
                if (string.IsNullOrEmpty(waiter))
                {
                    waiter = dtZT.Rows[i]["WaiterName"] == null ? "" : dtZT.Rows[i]["WaiterName"].ToString();
                }

            }

            //去掉最后一个','
            zhuoTaiStr = zhuoTaiStr.TrimEnd(',');

            int font = 3;
            int.TryParse(param.ztFont, out font);

            // The joined table names are printed centered, in the font size read from ztFont just
            // above.
            jieZhangDanText.Append(DanJu.GetPrintLine(zhuoTaiStr,DanJu.ALIGN_CENTER, font));
            jieZhangDanText.Append(PrintBlank());
            // This is the top remark position ("0"). The remark text is passed through
            // RemoveNewlineSymbol, and a null selRemarkFont prints it at size 0.
            if (param.showRemark && drOrder["OrderDesc"] != null && !string.IsNullOrEmpty(drOrder["OrderDesc"].ToString()) && param.selRemarkPosition == "0")
            {
                jieZhangDanText.Append(DanJu.GetPrintLine("备注:" + RemoveNewlineSymbol(drOrder["OrderDesc"].ToString()), 0, param.selRemarkFont == null ? 0 : Convert.ToInt32(param.selRemarkFont)));
                jieZhangDanText.Append(PrintBlank());
            }

            // A row column holding DBNull is not null, so a missing cashier name prints as an
            // empty string after 收银员：.
            string userName = drOrder["JieSuanUserName"] == null ? "" : drOrder["JieSuanUserName"].ToString();
            //收银员
            param.showPeople1 = param.showPeople1 == false && (param.showPeople1 == null || param.showPeople1 != null) ? false : true;
            param.showCashier1 = param.showCashier1 == false && (param.showCashier1 == null || param.showCashier1 != null) ? false : true;
            param.showKaiTaiTime1 = param.showKaiTaiTime1 == false && (param.showKaiTaiTime1 == null || param.showKaiTaiTime1 != null) ? false : true;

            // The order source is printed before the cashier line and applies to both dine-in and
            // delivery slips.
            if (param.showOrderSource)
            {
                printOrderSourceForJieZhangDan(jieZhangDanText, drOrder);
            }

            if (param.showCashier1)
            {
                jieZhangDanText.Append(DanJu.GetPrintLine("收银员："+ userName, 0, 0));
            }
            // Dine-in and delivery headers differ. The dine-in block prints the waiter, people
            // count, meal period, member, phone, order code and times, each under its own option.
            // The delivery block instead reads HisOrderWaiMaiAddress and prints the order code and
            // customer contact details.
            if (!isWaiMai)
            {
                //服务员
                if (param.showWaiter)
                {
                    jieZhangDanText.Append(DanJu.GetPrintLine("服务员："+ waiter, 0, 0));
                }
                //人数
                if (param.showPeople1)
                {
                    jieZhangDanText.Append(DanJu.GetPrintLine("人数："+ drOrder["TotalPeopleNum"]?.ToString(), 0, 0));
                }

                //餐别
                if (param.showCanBie)
                {
                    // The meal period is looked up from the open time, which is formatted as
                    // yyyy-MM-ddTHH:mm:ss text before it is passed in.
                    jieZhangDanText.Append(DanJu.GetPrintLine("餐别："+ GetCanBieByAddTime(Convert.ToDateTime(drOrder["AddTime"]).ToString("yyyy-MM-ddTHH:mm:ss")),0,0));
                }
                //会员名称
                if (param.showRelatedMemberInfo && drOrder["MemberName"] != null && !string.IsNullOrEmpty(drOrder["MemberName"].ToString()))
                {
                    // The member name prints only when showRelatedMemberInfo is on and MemberName
                    // converts to a non-empty string.
                    jieZhangDanText.Append(DanJu.GetPrintLine("会员名称："+ drOrder["MemberName"].ToString(), 0, 0));
                }

                //联系电话
                if (param.showPhone && drOrder["BAK3"] != null && !string.IsNullOrEmpty(drOrder["BAK3"].ToString()))
                {
                    // For dine-in orders, the contact phone is read from the order's BAK3 column.
                    jieZhangDanText.Append(DanJu.GetPrintLine("联系电话："+ drOrder["BAK3"].ToString(), 0, 0));
                }

                //单据号
                if (param.showZhangDanHao||param.showZhangDanHao==null)
                {
                    // The order code prints when showZhangDanHao is true or null. With
                    // showOrderCodeBigger, the code is split before its last four characters, and
                    // those four are printed at DanJu.SIZE_NORMAL_BIG through GetAnotherPrintCmd;
                    // for example, A1230007 prints A123 normally and 0007 larger.
                    if (param.showOrderCodeBigger)
                    {
                        jieZhangDanText.Append(DanJu.GetPrintLine("账单号："+ drOrder["OrderCode"].ToString().Substring(0, drOrder["OrderCode"].ToString().Length - 4) + GetAnotherPrintCmd(drOrder["OrderCode"].ToString().Substring(drOrder["OrderCode"].ToString().Length - 4, 4), 0, DanJu.SIZE_NORMAL_BIG), 0, 0));
                    }
                    else
                    {
                        jieZhangDanText.Append(DanJu.GetPrintLine("账单号："+ drOrder["OrderCode"]?.ToString(), 0, 0));
                    }
                }
                //开台时间
                if (param.showKaiTaiTime1)
                {
                    // The open time comes from the order's AddTime, while the settlement time
                    // below is printed only when it has a value.
                    jieZhangDanText.Append(DanJu.GetPrintLine("开台时间：" + Convert.ToDateTime(drOrder["AddTime"]).ToString("yyyy-MM-dd HH:mm:ss"), 0, 0));
                }
                //结算时间
                if (param.showJieSuanTime && drOrder["JieSuanTime"] != null && !Convert.IsDBNull(drOrder["JieSuanTime"]))
                {
                    // DataRow returns DBNull rather than null, so a missing JieSuanTime is skipped
                    // by the DBNull check.
                    jieZhangDanText.Append(DanJu.GetPrintLine("结算时间："+ ((DateTime)drOrder["JieSuanTime"]).ToString("yyyy-MM-dd HH:mm:ss"), 0, 0));
                }
            }
            else
            {
                // A delivery order takes its customer details from the first address row. With no
                // address row, neither the order code nor any contact line is printed.
                string orderWaiMaiAddressSql = "SELECT * FROM HisOrderWaiMaiAddress with(nolock) WHERE OrderId = '" + EscapeSql(orderid) + "'";

                DataTable orderWaiMaiAddressDataTable = ExecuteQuery(orderWaiMaiAddressSql);

                if (orderWaiMaiAddressDataTable.Rows.Count > 0)
                {

                    DataRow drOrderWaiMaiAddress = orderWaiMaiAddressDataTable.Rows[0];
                    if (param.showOrderCodeBigger)
                    {
                        jieZhangDanText.Append(DanJu.GetPrintLine("账单号："+ drOrder["OrderCode"].ToString().Substring(0, drOrder["OrderCode"].ToString().Length - 4) + GetAnotherPrintCmd(drOrder["OrderCode"].ToString().Substring(drOrder["OrderCode"].ToString().Length - 4, 4), 0, DanJu.SIZE_NORMAL_BIG), 0, 0));
                    }
                    else
                    {
                        jieZhangDanText.Append(DanJu.GetPrintLine("账单号："+ drOrder["OrderCode"]?.ToString(), 0, 0));
                    }
                    // The customer name, phone and address use the selWMTitleFont size, which
                    // defaults to "0" above. The appointment time stays at size 0.
                    jieZhangDanText.Append(DanJu.GetPrintLine("顾客："+ drOrderWaiMaiAddress["LinkName"]?.ToString(), 0, Convert.ToInt32(param.selWMTitleFont)));
                    jieZhangDanText.Append(DanJu.GetPrintLine("联系电话："+ drOrderWaiMaiAddress["LinkTel"]?.ToString(), 0, Convert.ToInt32(param.selWMTitleFont)));
                    jieZhangDanText.Append(DanJu.GetPrintLine("地址："+ drOrderWaiMaiAddress["Address"]?.ToString(), 0, Convert.ToInt32(param.selWMTitleFont)));
                    // ArriveTime is read as text, its T separator is replaced by a space, and the
                    // result is parsed and reformatted as yyyy-MM-dd HH:mm:ss. A blank value
                    // prints the label with no time.
                    jieZhangDanText.Append(DanJu.GetPrintLine("预约时间："+ (string.IsNullOrWhiteSpace(drOrderWaiMaiAddress["ArriveTime"].ToString()) ? "" : DateTime.Parse(drOrderWaiMaiAddress["ArriveTime"].ToString().Replace("T", " ")).ToString("yyyy-MM-dd HH:mm:ss")), 0, 0));
                }
            }

            // This uses the same normalization as the other options ending in 1: null becomes
            // true, so the print time shows unless it is disabled.
            param.showPrintTime1 = param.showPrintTime1 == false && (param.showPrintTime1 == null || param.showPrintTime1 != null) ? false : true;
            if (param.showPrintTime1)
            {
                jieZhangDanText.Append(DanJu.GetPrintLine("打印时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 0, 0));
            }

            // This separator closes the header and opens the dish section.
            jieZhangDanText.Append(PrintSeparatedLineNew(param.selPrintOption));

            // CZ is the label of the price column shown beside the original price. It is 折扣价 by
            // default, 会员价 when the first discount row's template is a member-price one, and later
            // 折后价 in layouts with a total column when it is not 会员价.
            string CZ = "折扣价";
            //计算会员价
            if (param.showHuiYuanJia)
            {
                if (dtZheKou.Rows.Count > 0)
                {
                    CZ = CommonTool.ConvertToBool(dtZheKou.Rows[0]["IsHuiYuanPrice"]) ? "会员价" : "折扣价";
                }
                else
                {
                    // When the order has no discount rows, a non-empty HYZhekouForOrder setting
                    // passes dtDishRows through CalDishVipPrice so the member-price column has
                    // values. Any exception leaves both the rows and the label unchanged, because
                    // CZ is assigned only after that call returns.
                    try
                    {
                        string HYZhekouForOrder = Settings.GetSystemConfig("HYZhekouForOrder", "");
                        if (HYZhekouForOrder != "")
                        {
                            dtDishRows = CalDishVipPrice(HYZhekouForOrder, dtDishRows);
                            CZ = "会员价";
                        }
                    }
                    catch(Exception)
                    {

                    }
                    
                }
            }




            //菜品信息
            if (isHideDt.Rows.Count <= 0)
            {   
                //节标题
                if (param.selPrintOption == "1")
                {
                    
                    
                    // The heading labels pair with the column widths that the dish printers choose
                    // for the same option combination. PeiCai mode shows the member column only
                    // when both showHuiYuanJia and showHuiYuanJiaZongJia are on. The standard
                    // printer distinguishes member layouts with and without the total column.
                    if (isPeiCai)
                    {
                        if (param.showHuiYuanJia && param.showHuiYuanJiaZongJia)
                        {
                            // In layouts with a total column, the last column holds the paid
                            // amount. A label other than 会员价 therefore becomes 折后价.
                            CZ = CZ.Equals("会员价")?CZ:"折后价";
                            jieZhangDanText.Append(DanJu.GetPrintLine("品名                 数量  单价   小计    "+ CZ, 0, 0));
                        }
                        else
                        {
                            jieZhangDanText.Append(DanJu.GetPrintLine("品名                      数量    单价      金额", 0, 0));
                        }
                    }
                    else
                    {
                        if (param.showHuiYuanJia)
                        {
                            if (param.showHuiYuanJiaZongJia)
                            {
                                CZ = CZ.Equals("会员价") ? CZ : "折后价";
                                jieZhangDanText.Append(DanJu.GetPrintLine("品名                 数量  单价   小计    "+ CZ, 0, 0));
                            }
                            else
                            {
                                // Without the total column, the member layout shows the original
                                // price, the CZ price and the line total. This matches the
                                // zheKouPrice column in PrintJieZhangDan80Dish.
                                jieZhangDanText.Append(DanJu.GetPrintLine("品名                 数量  原价    "+ CZ + "   小计", 0, 0));
                            }
                        }
                        else
                        {
                            jieZhangDanText.Append(DanJu.GetPrintLine("品名                      数量    单价      金额", 0, 0));
                        }
                    }
                    
                }
                else
                {
                    
                    // These headings use the same rules as above with shorter spacing, for any
                    // selPrintOption other than "1".
                    if (isPeiCai)
                    {
                        if (param.showHuiYuanJia && param.showHuiYuanJiaZongJia)
                        {
                            CZ = CZ.Equals("会员价") ? CZ : "折后价";
                            jieZhangDanText.Append(DanJu.GetPrintLine("品名              数量  单价   小计 "+ CZ, 0, 0));
                        }
                        else
                        {
                            jieZhangDanText.Append(DanJu.GetPrintLine("品名                    数量   单价   金额", 0, 0));
                        }
                        
                    }
                    else
                    {
                        if (param.showHuiYuanJia)
                        {
                            if (param.showHuiYuanJiaZongJia)
                            {
                                CZ = CZ.Equals("会员价") ? CZ : "折后价";
                                jieZhangDanText.Append(DanJu.GetPrintLine("品名              数量  单价   小计 "+ CZ, 0, 0));
                            }
                            else
                            {
                                jieZhangDanText.Append(DanJu.GetPrintLine("品名              数量  原价 "+ CZ + "   小计", 0, 0));
                            }
                        }
                        else
                        {
                            jieZhangDanText.Append(DanJu.GetPrintLine("品名                    数量   单价   金额", 0, 0));
                        }
                    }
                }
                jieZhangDanText.Append(PrintSeparatedLineNew(param.selPrintOption));

                //打印菜品
                param.selDishFont = param.selDishFont == null ? "0" : param.selDishFont;
                // Group headings print only when dishes are sorted by type (selDishDisplay "1")
                // and either heading option is on. When both options are on, showDishTypeName
                // decides which column the rows are filtered by.
                if ((param.showDishTypeName || param.showDishStatisticsTypeName) && param.selDishDisplay.Equals("1"))
                {
                    //按菜品类型打印
                    List<string> listDishType = new List<string>();

                    // Group keys are collected in first-seen order. Because the rows are already
                    // sorted by type print order, the groups come out in that order.
                    for (int i = 0; i < dtDishRows.Count; i++)
                    {
                        string dishTypeID = dtDishRows[i]["DishTypeID"].ToString();
                        string statisticsTypeUID = dtDishRows[i]["StatisticsTypeUID"].ToString();

                        if (param.showDishTypeName && listDishType.IndexOf(dishTypeID) == -1)
                        {
                            listDishType.Add(dishTypeID);
                        }
                        else if (param.showDishStatisticsTypeName && listDishType.IndexOf(statisticsTypeUID) == -1)
                        {
                            listDishType.Add(statisticsTypeUID);
                        }
                    }

                    // Each group takes the rows whose DishTypeID equals the key, or whose
                    // StatisticsTypeUID does when type names are off, keeping the rows' sorted
                    // order.
                    for (int i = 0; i < listDishType.Count; i++)
                    {
                        List<Dictionary<string, object>> listTmpDishType = new List<Dictionary<string, object>>();
                        if (param.showDishTypeName)
                        {
                            listTmpDishType = dtDishRows.Where(p => p["DishTypeID"].ToString().Equals(listDishType[i])).ToList();
                        }
                        else
                        {
                            listTmpDishType = dtDishRows.Where(p => p["StatisticsTypeUID"].ToString().Equals(listDishType[i])).ToList();
                        }

                        // JudgeIfPrintTypeName decides, with showServiceFee, whether a group is
                        // printed at all. When it returns false, both the heading and that group's
                        // dishes are skipped.
                        if (JudgeIfPrintTypeName(listTmpDishType, param.showServiceFee))
                        {
                            //菜品类型
                            string typeName = listTmpDishType.Count > 0 ? (param.showDishTypeName ? listTmpDishType[0]["TypeName"].ToString() : listTmpDishType[0]["StatisticsName"].ToString()) : "";

                            // The heading carries the group's summed DishTotalMoney. Rows named
                            // 服务费 are left out when the service fee is shown separately; for
                            // example, dishes of 30 and 20 plus a 5 fee give a heading total of
                            // 50.
                            try
                            {
                                decimal DishTotalMoney = 0;
                                if (param.showServiceFee)
                                {
                                    DishTotalMoney = listTmpDishType.Where(p => p["DishName"].ToString() != "服务费").Sum(p => Convert.ToDecimal(p["DishTotalMoney"].ToString()));
                                }
                                else
                                {
                                    DishTotalMoney = listTmpDishType.Sum(p => Convert.ToDecimal(p["DishTotalMoney"].ToString()));
                                }

                                jieZhangDanText.Append(DanJu.GetPrintLine(DishTypePrintToZhangDanText(typeName, DanJu.WORD_WIDTH, int.Parse(param.selDishFont), Formatter.DecimalFormatter(DishTotalMoney)), 0, int.Parse(param.selDishFont)));

                            }
                            catch (Exception e)
                            {
                                // If summing or formatting throws, the error is logged and a plain
                                // --name-- heading is printed instead, so the group's dishes still
                                // follow.
                                Log.WriteLog("结账单 菜品类型打印，错误原因:" + e.ToString());
                                jieZhangDanText.Append(DanJu.GetPrintLine("--" + typeName + "--", 0, int.Parse(param.selDishFont)));
                            }
                            //配菜模式
                            if (isPeiCai)
                            {
                                // The printer receives only this group's rows. The PeiCai printer
                                // also needs orderid, and it reruns its order-wide child queries
                                // on each call, once per group.
                                PrintJieZhangDan80DishForPeiCai(listTmpDishType, jieZhangDanText, orderid);
                            }
                            else
                            {
                                PrintJieZhangDan80Dish(listTmpDishType, jieZhangDanText);
                            }
                        }
                    }
                }
                else
                {
                    //配菜模式
                    if (isPeiCai)
                    {
                        // Without headings, all dish rows go to the printer in one call.
                        PrintJieZhangDan80DishForPeiCai(dtDishRows, jieZhangDanText, orderid);
                    }
                    else
                    {
                        PrintJieZhangDan80Dish(dtDishRows, jieZhangDanText);
                    }
                }
               
            }
            else
            {
                // Memo8 grouping collects distinct non-empty labels in first-seen order, and a row
                // with no label, or with (''), sets isHasNoMemo8. If both kinds of row exist, an
                // empty key is added last so unlabelled rows print under --其他费用--. For example,
                // labels A and B plus one unlabelled row give the groups A, B, then 其他费用.
                List<string> Memo8List = new List<string>();
                bool isHasNoMemo8 = false;
                for (int i = 0; i < dtDishRows.Count; i++)
                {
                    Dictionary<string, object> dr = dtDishRows[i];
                    string Memo8 = dr.ContainsKey("Memo8")&& dr["Memo8"]!=null?dr["Memo8"].ToString():"";

                    if (!string.IsNullOrEmpty(Memo8) && "('')"!= Memo8)
                    {
                        if (!Memo8List.Contains(Memo8))
                        {
                            Memo8List.Add(Memo8);
                        }
                    }
                    if (string.IsNullOrEmpty(Memo8) || "('')".Equals(Memo8))
                    {
                        isHasNoMemo8 = true;
                    }

                }
                // If no row in dtDishRows carries a label, Memo8List stays empty and this layout
                // prints no dish lines.
                if (Memo8List.Count > 0&& isHasNoMemo8 ==true)
                {
                    Memo8List.Add("");
                }

                param.selDishFont = param.selDishFont == null ? "0" : param.selDishFont;
                // For each key, the whole row list is scanned again, and only rows whose Memo8
                // text equals the key are printed under that key's heading.
                for (int k = 0; k < Memo8List.Count; k++)
                {
                    if (string.IsNullOrEmpty(Memo8List[k]))
                    {
                        if (isHasNoMemo8)
                        {
                            jieZhangDanText.Append(DanJu.GetPrintLine("--其他费用--", DanJu.ALIGN_CENTER, 0));
                        }
                           
                    }
                    else
                    {
                        jieZhangDanText.Append(DanJu.GetPrintLine("--" + Memo8List[k] + "--", DanJu.ALIGN_CENTER, 0));
                    }

                    for (int i = 0; i < dtDishRows.Count; i++)
                    {
                        Dictionary<string, object> drv = dtDishRows[i];
                        string Memo8 = drv.ContainsKey("Memo8") && drv["Memo8"] != null ? drv["Memo8"].ToString() : "";

                        if (Memo8List[k].Equals(Memo8))
                        {
                            // Rows with zero or negative DishNum are skipped here, but they still
                            // count toward the quantity total printed later.
                            if (decimal.Parse(drv["DishNum"].ToString()) <= 0)
                            {
                                continue;
                            }

                            // Name prefixes stack as ↓ for any discount, then (特), then (套). For
                            // example, a discounted special-price package prints as ↓(特)(套)Name.
                            string dishName = CommonTool.ConvertToBool(drv["IsPackage"]) ? "(套)" + drv["DishName"].ToString().Trim() : drv["DishName"].ToString().Trim();

                            //是否是特价
                            if (CommonTool.ConvertToBool(drv["IsTeJia"]))
                            {
                                dishName = "(特)" + dishName;
                            }

                            //是否有折扣
                            if (decimal.Parse(drv["DishZheKouMoney"].ToString()) > 0)
                            {
                                dishName = "↓" + dishName;
                            }

                            //做法、口味名称
                            if (drv["ZuoFaNames"] != null && !string.IsNullOrEmpty(drv["ZuoFaNames"].ToString().Trim()) && param.showZuoFa)
                            {
                                // Options and tastes are appended with commas only when their show
                                // options are on.
                                dishName = dishName + "," + drv["ZuoFaNames"].ToString().Trim();
                            }
                            if (drv["KouWeiNames"] != null && !string.IsNullOrEmpty(drv["KouWeiNames"].ToString().Trim()) && param.showKouWei)
                            {
                                dishName = dishName + "," + drv["KouWeiNames"].ToString().Trim();
                            }

                            //打印特殊做法
                            string Memo6 = "";
                            if (drv.ContainsKey("Memo6") && drv["Memo6"] != null && !string.IsNullOrEmpty(drv["Memo6"].ToString().Trim()))
                            {
                                Memo6 = drv["Memo6"].ToString().Trim();
                            }

                            // In this layout, the Memo6 parts are appended to the name with
                            // commas. The standard printer instead prints each part on its own (配)
                            // line.
                            if (!string.IsNullOrEmpty(Memo6))
                            {
                                var sploStr = Memo6.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (var str in sploStr)
                                {
                                    dishName = dishName + "," + str;
                                }

                            }

                            //超出宽度,换行显示
                            if (GetStrLength(dishName, 1) <= 26)
                            {
                                // The layout is name 26, quantity 9 and amount 7, which is 42
                                // characters. When GetStrLength(dishName, 1) exceeds 26, the name
                                // takes its own line and the figures follow on a second line
                                // padded with 26 blanks.
                                string content = FixStringLength(dishName, 26) +
                                    FixLeftStringLength(("x" + GetUnitFormatter(decimal.Parse(drv["DishNum"].ToString()), drv["UnitName"].ToString())), 9) +
                                    FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drv["DishTotalMoney"].ToString())), 7);
                                jieZhangDanText.Append(DanJu.GetPrintLine(content, 0, int.Parse(param.selDishFont)));

                                // The BaseDish Memo line is printed only when IsHandleDishData()
                                // returns true and the row has a non-empty Memo.
                                if (IsHandleDishData() && drv.ContainsKey("Memo") && !string.IsNullOrEmpty(drv["Memo"].ToString().Trim()))
                                {
                                    jieZhangDanText.Append(DanJu.GetPrintLine(drv["Memo"].ToString(),0,0));
                                }

                            }
                            else
                            {
                                jieZhangDanText.Append(DanJu.GetPrintLine(dishName, 0, int.Parse(param.selDishFont)));
                                string content = FixStringLength(" ", 26) +
                                   FixLeftStringLength(("x" + GetUnitFormatter(decimal.Parse(drv["DishNum"].ToString()), drv["UnitName"].ToString())), 9) +
                                   FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drv["DishTotalMoney"].ToString())), 7);
                                jieZhangDanText.Append(DanJu.GetPrintLine(content, 0, int.Parse(param.selDishFont)));
                                if (IsHandleDishData() && drv.ContainsKey("Memo") && !string.IsNullOrEmpty(drv["Memo"].ToString().Trim()))
                                {
                                    jieZhangDanText.Append(DanJu.GetPrintLine(drv["Memo"].ToString(), 0, 0));
                                }
                            }

                            //套餐情况
                            if (param.showTaoCanDish && CommonTool.ConvertToBool(drv["IsPackage"]))
                            {
                                
                                // Set-meal contents follow entry order only in unmerged mode with
                                // selDishDisplay "0". Otherwise they are sorted by type print
                                // order and dish display order.
                                string orderBy = " ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder ";
                                if (!param.showMergeSameDishPrint && param.selDishDisplay.Equals("0"))
                                {
                                    orderBy = " ORDER BY HisOrderPackageDishDetail.DishDisplayOrder,HisOrderPackageDishDetail.AddTime ";
                                }

                                // Contents are fetched per package line by its UID, and only those
                                // with DishStatusID 1, so each package row costs one query.
                                string TaoCanDishSql = @"SELECT HisOrderPackageDishDetail.*,BaseDish.Memo FROM HisOrderPackageDishDetail with(nolock) INNER JOIN BaseDish with(nolock) ON BaseDish.UID = HisOrderPackageDishDetail.DishID  inner join BaseDishType with(nolock) on BaseDishType.UID=BaseDish.TypeID  WHERE HisOrderPackageDishDetail.OrderZhuoTaiDishID = '" + EscapeSql(drv["UID"]?.ToString()) + "' AND HisOrderPackageDishDetail.DishStatusID = 1 " + orderBy;
                                DataTable taoCanDishDt = ExecuteQuery(TaoCanDishSql);
                                for (int j = 0; j < taoCanDishDt.Rows.Count; j++)
                                {
                                    DataRow taocanDishDr = taoCanDishDt.Rows[j];

                                    // With showTaoCanDishNum, the printed count is the package
                                    // quantity × (content count + gifted count), minus TuiCaiSum.
                                    // When that product is 0, TuiCaiSum itself is shown. For
                                    // example, 2 packages × (1 + 0) − 1 refunded gives 1. A DBNull
                                    // TuiCaiSum counts as 0.
                                    decimal UI_Deposit_Num = decimal.Parse(taocanDishDr["DishNum"].ToString());
                                    if (param.showTaoCanDishNum)
                                    {
                                        decimal TuiCaiSum = (taocanDishDr["TuiCaiSum"] == null || Convert.IsDBNull(taocanDishDr["TuiCaiSum"]) ? 0 : Convert.ToDecimal(taocanDishDr["TuiCaiSum"].ToString()));
                                        UI_Deposit_Num = decimal.Parse(drv["DishNum"].ToString()) * (decimal.Parse(taocanDishDr["DishZengSongNum"].ToString()) + UI_Deposit_Num);

                                        UI_Deposit_Num = (UI_Deposit_Num == 0 ? TuiCaiSum : UI_Deposit_Num - TuiCaiSum);
                                    }

                                    // Content lines have a name of 26 and a quantity of 9 with no
                                    // amount. The width test measures the name before the * prefix
                                    // is added.
                                    if (GetStrLength(taocanDishDr["DishName"].ToString().Trim()) <= 26)
                                    {
                                        jieZhangDanText.Append(DanJu.GetPrintLine(FixStringLength("*" + taocanDishDr["DishName"].ToString().Trim(), 26) + FixLeftStringLength("x" + GetUnitFormatter(UI_Deposit_Num, taocanDishDr["UnitName"].ToString()), 9), 0, int.Parse(param.selDishFont)));
                                    }
                                    else
                                    {
                                        jieZhangDanText.Append(DanJu.GetPrintLine("*" + taocanDishDr["DishName"].ToString().Trim(), 0, int.Parse(param.selDishFont)));
                                        jieZhangDanText.Append(DanJu.GetPrintLine(FixStringLength(" ", 26) + FixLeftStringLength("x" + GetUnitFormatter(UI_Deposit_Num, taocanDishDr["UnitName"].ToString()), 9), 0, int.Parse(param.selDishFont)));
                                    }
                                    // Content memos follow the same IsHandleDishData rule as the
                                    // main dish memo.
                                    if (IsHandleDishData() && !string.IsNullOrEmpty(taocanDishDr["Memo"].ToString().Trim()))
                                    {
                                        jieZhangDanText.Append(DanJu.GetPrintLine(taocanDishDr["Memo"].ToString(), 0, 0));
                                    }
                                }
                            }

                        }
                    }
                }
                
            }
            
            //打印菜品
            jieZhangDanText.Append(PrintSeparatedLineNew(param.selPrintOption));

            //菜品数量
            if (param.showDishTotalNum)
            {
                // The quantity total adds DishNum over every row in dtDishRows, including rows the
                // dish printers skipped. Rows named 服务费 are left out only when the service fee is
                // shown separately.
                decimal dishTotalnum = 0;
                
                for (int i = 0; i < dtDishRows.Count; i++)
                {
                    if (param.showServiceFee && "服务费".Equals(dtDishRows[i]["DishName"].ToString().Trim()))
                    {
                        continue;
                    }
                    dishTotalnum += decimal.Parse(dtDishRows[i]["DishNum"].ToString());
                }

                // The total is right-aligned at DanJu.SIZE_BIG_HEIHT and is followed by its own
                // separator.
                jieZhangDanText.Append(DanJu.GetPrintLine("数量合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(dishTotalnum), 10), DanJu.ALIGN_RIGHT, DanJu.SIZE_BIG_HEIHT));
                jieZhangDanText.Append(PrintSeparatedLineNew(param.selPrintOption));
            }
            #region 退菜打印
            // WriteTuiCaiInfo works from the dish rows, and WriteTuiCaiInfoForDetail queries by
            // order ID. Both always run when showTuiCai is on.
            if (param.showTuiCai)
            {   
                //是否有点菜已退菜
                bool isExistYiTanCai = WriteTuiCaiInfo(dtDishRows,jieZhangDanText);
                //是否已经打印一次已退菜
                bool isExist = WriteTuiCaiInfoForDetail(jieZhangDanText, orderid);
                // A closing separator is added only if either call returned true. Its style
                // depends on selPrintOption: PrintSeparatedLineNew for "1", PrintSeparatedLine
                // otherwise.
                if (isExistYiTanCai || isExist)
                {
                    if (param.selPrintOption == "1")
                    {
                        jieZhangDanText.Append(PrintSeparatedLineNew(param.selPrintOption));
                    }
                    else
                    {
                        jieZhangDanText.Append(PrintSeparatedLine());
                    }
                }
            }
            #endregion

            #region 赠送打印
            
            // WriteZengSongInfo is called unconditionally. Its returned amount is added to the
            // consumption total only when showConsumptionTotalAddZSMoney is on.
            decimal ZengSongMoney = WriteZengSongInfo(dtDishRows,jieZhangDanText);
            #endregion

            //消费合计
            decimal consumptionTotal = 0;
            // The consumption total starts from OrderShiJiMoney when showConsumptionTotal is on,
            // or from OrderYuanShiMoney otherwise. The gift amount is added if configured; for
            // example, 90 + 10 gives 100.
            if (param.showConsumptionTotalAddZSMoney)
            {
                if (param.showConsumptionTotal)
                {
                    consumptionTotal = (decimal.Parse(drOrder["OrderShiJiMoney"].ToString()) + ZengSongMoney);
                }
                else
                {
                    consumptionTotal = (decimal.Parse(drOrder["OrderYuanShiMoney"].ToString()) + ZengSongMoney);
                }
               
            }
            else
            {
                if (param.showConsumptionTotal)
                {
                    consumptionTotal = decimal.Parse(drOrder["OrderShiJiMoney"].ToString());
                }
                else
                {
                    consumptionTotal = decimal.Parse(drOrder["OrderYuanShiMoney"].ToString());
                }
               
            }
            // With the service fee split out, the fee is summed from rows named 服务费 on the same
            // basis as the total: DishPaidMoney with OrderShiJiMoney, and DishTotalMoney
            // otherwise.
            if (param.showServiceFee)
            {
                decimal fuwufei = 0;
                if (param.showConsumptionTotal)
                {
                    fuwufei = dtDishRows.Where(p => p["DishName"].ToString().Equals("服务费")).Sum(p => Convert.ToDecimal(p["DishPaidMoney"].ToString()));
                }
                else
                {
                    fuwufei = dtDishRows.Where(p => p["DishName"].ToString().Equals("服务费")).Sum(p => Convert.ToDecimal(p["DishTotalMoney"].ToString()));
                }
                // 品项合计 is the consumption total minus the fee, so a total of 100 with a fee of 10
                // prints 90, then 服务费 10, then 消费合计 100.
                jieZhangDanText.Append(DanJu.GetPrintLine("品项合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(consumptionTotal - fuwufei), 10), DanJu.ALIGN_RIGHT, 1));
                jieZhangDanText.Append(DanJu.GetPrintLine("服务费:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(fuwufei), 10), DanJu.ALIGN_RIGHT, 1));
            }
            jieZhangDanText.Append(DanJu.GetPrintLine("消费合计:" +FixLeftStringLength(Formatter.DecimalMoneyFormatter(consumptionTotal), 10), DanJu.ALIGN_RIGHT, 1));
            //会员卡号
            if (Convert.ToBoolean(drOrder["IsMember"]) && !string.IsNullOrWhiteSpace(drOrder["MemberID"].ToString()))
            {
                // The card line appears for member orders with a non-blank MemberID, and the ID is
                // formatted through HYCardIsEncrypt.
                jieZhangDanText.Append(DanJu.GetPrintLine("会员卡:" + HYCardIsEncrypt(drOrder["MemberID"].ToString())));
            }
            //优惠金额
            List<string> dishZheKouList = DanXiangZheKou(orderid, 80);
            // showYouHuiInfoDetail defaults to true. When DanXiangZheKou returns a non-empty list,
            // element 0 is text appended later and element 1 is the single-item discount amount,
            // which is printed negated.
            param.showYouHuiInfoDetail = param.showYouHuiInfoDetail == null ? true : param.showYouHuiInfoDetail;
            // The discount block appears only when the discount, exemption and rounding amounts do
            // not sum to zero. For example, 10 + 0 + (−10) hides the block even though two of the
            // amounts are set.
            if (param.showYouHuiInfo && (decimal.Parse(drOrder["OrderZheKouMoney"].ToString()) + decimal.Parse(drOrder["OrderYouMianMoney"].ToString())+ decimal.Parse(drOrder["OrderMoLingMoney"].ToString())!= 0))
            {
                jieZhangDanText.Append(PrintSeparatedLineNew(param.selPrintOption));
                jieZhangDanText.Append(DanJu.GetPrintLine("优惠金额:"));
                if (param.showYouHuiInfoDetail)
                {
                    // When the order has discount rows, the order discount prints under the first
                    // row's name, with the single-item part in parentheses. Without discount rows,
                    // only a 单品折扣 line can print.
                    if (dtZheKou.Rows.Count > 0)
                    {
                        if (decimal.Parse(drOrder["OrderZheKouMoney"].ToString()) != 0)
                        {
                            jieZhangDanText.Append(DanJu.GetPrintLine(zhekouName + ":" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-decimal.Parse(drOrder["OrderZheKouMoney"].ToString())), 10), DanJu.ALIGN_RIGHT));
                        }
                         if(param.showItemDiscount&& dishZheKouList.Count>0)
                                    jieZhangDanText.Append(DanJu.GetPrintLine("(其中单品折扣:"+FixLeftStringLength(Formatter.DecimalMoneyFormatter(-decimal.Parse(dishZheKouList[1]))+")",10), DanJu.ALIGN_RIGHT));
                        
                    }
                    else
                    {
                        if (dishZheKouList.Count > 0)
                            jieZhangDanText.Append(DanJu.GetPrintLine("单品折扣:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-decimal.Parse(dishZheKouList[1])), 10), DanJu.ALIGN_RIGHT));
                    }

                    // The last argument tells ShiTeJiaZheKou whether the order has discount rows.
                    ShiTeJiaZheKou(jieZhangDanText, orderid, 80, dtZheKou.Rows.Count > 0);

                    if (decimal.Parse(drOrder["OrderYouMianMoney"].ToString()) != 0)
                    {
                        jieZhangDanText.Append(DanJu.GetPrintLine("优免:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-decimal.Parse(drOrder["OrderYouMianMoney"].ToString())), 10), DanJu.ALIGN_RIGHT));
                    }
                    // The sign of the MoLing amount picks its label: positive prints 抹零 and
                    // negative prints 四舍五入, both negated. The 合计 then includes it. With
                    // showMoLingMoney off, the 合计 leaves it out; for example, discount 10,
                    // exemption 5 and MoLing 0.5 give −15.5 with the option and −15 without it.
                    if (param.showMoLingMoney)
                    {
                        if (decimal.Parse(drOrder["OrderMoLingMoney"].ToString()) > 0)
                        {
                            jieZhangDanText.Append(DanJu.GetPrintLine("抹零:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-decimal.Parse(drOrder["OrderMoLingMoney"].ToString())), 10), DanJu.ALIGN_RIGHT));
                        }
                        else if (decimal.Parse(drOrder["OrderMoLingMoney"].ToString()) < 0)
                        {
                            jieZhangDanText.Append(DanJu.GetPrintLine("四舍五入:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-decimal.Parse(drOrder["OrderMoLingMoney"].ToString())), 10), DanJu.ALIGN_RIGHT));
                        }
                        jieZhangDanText.Append(DanJu.GetPrintLine("合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-(decimal.Parse(drOrder["OrderZheKouMoney"].ToString()) + decimal.Parse(drOrder["OrderYouMianMoney"].ToString())+ decimal.Parse(drOrder["OrderMoLingMoney"].ToString()))), 10), DanJu.ALIGN_RIGHT, DanJu.SIZE_BIG_HEIHT));
                    }
                    else
                    {
                        jieZhangDanText.Append(DanJu.GetPrintLine("合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-(decimal.Parse(drOrder["OrderZheKouMoney"].ToString()) + decimal.Parse(drOrder["OrderYouMianMoney"].ToString()))), 10), DanJu.ALIGN_RIGHT, DanJu.SIZE_BIG_HEIHT));
                    }

       
                }
                else
                {
                    // Without the detail lines, this 合计 always includes the MoLing amount,
                    // whatever showMoLingMoney says.
                    jieZhangDanText.Append(DanJu.GetPrintLine("合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-(decimal.Parse(drOrder["OrderZheKouMoney"].ToString()) + decimal.Parse(drOrder["OrderYouMianMoney"].ToString()) + decimal.Parse(drOrder["OrderMoLingMoney"].ToString()))), 10), DanJu.ALIGN_RIGHT,DanJu.SIZE_BIG_HEIHT));
                }

            }

            // The per-item discount text is appended whenever showItemDiscount is on and the list
            // is non-empty, even if the discount block above was hidden.
            if (param.showItemDiscount&& dishZheKouList.Count > 0)
            {
               jieZhangDanText.Append(dishZheKouList[0]);
            }

            //根据统计类型打印统计费用
            if (param.showStatisticsType && dtStatisticsType != null && dtStatisticsType.Rows.Count > 0)
            {
                jieZhangDanText.Append(PrintSeparatedLineNew(param.selPrintOption));
                jieZhangDanText.Append(DanJu.GetPrintLine("统计类型:"));
                // The statistics total adds DishTotalMoney over every group row. For example,
                // groups of 120 and 30 print a 合计 of 150.
                decimal statisticsFoodCostTotal = 0;
                foreach (DataRow drST in dtStatisticsType.Rows)
                {
                    statisticsFoodCostTotal += decimal.Parse(drST["DishTotalMoney"].ToString());
                    jieZhangDanText.Append(DanJu.GetPrintLine(drST["StatisticsName"].ToString().Trim() + ":" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(drST["DishTotalMoney"].ToString())), 10), DanJu.ALIGN_RIGHT));
                }
                jieZhangDanText.Append(DanJu.GetPrintLine("合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(statisticsFoodCostTotal), 10), DanJu.ALIGN_RIGHT, DanJu.SIZE_BIG_HEIHT));
            }

            //自会卡打印
            GetZaiHuiDiscountForJieZhangDan(jieZhangDanText, orderid, decimal.Parse(drOrder["OrderYuanShiMoney"].ToString()));

            //实收合计
            decimal totalMoney = 0;
            //支付方式
            if (param.showPayManner)
            {
                // totalMoney, printed as 实收金额, is the sum of ShiShouMoney over settlement rows
                // whose account has IfShiShou set. The else branch below computes it the same way,
                // so the paid line is correct even when payment methods are hidden.
                if (jiesuanDt.Rows.Count > 0)
                {
                    // Rows whose CWKMName is in cwkmArrTmp are collected here and printed after
                    // the loop as one summed line per name.
                    List<CWKMGroupSumModel> groudSumModels = new List<CWKMGroupSumModel>();

                    jieZhangDanText.Append(PrintSeparatedLineNew(param.selPrintOption));
                    jieZhangDanText.Append(DanJu.GetPrintLine("支付方式:"));
                    decimal zhaolingMoney = 0;
                    bool zhaoLingFlag = false;
                    for (int i = 0; i < jiesuanDt.Rows.Count; i++)
                    {
                        DataRow drJieSuan = jiesuanDt.Rows[i];
                        if (CommonTool.ConvertToBool(drJieSuan["IfShiShou"]))
                        {
                            totalMoney += decimal.Parse(drJieSuan["ShiShouMoney"].ToString());
                        }
                        // Cash-type rows print ShouDaoMoney instead of ShiShouMoney, and their
                        // ZhaoLingMoney values are summed into one 找零 line printed negated after
                        // all methods. For example, 100 handed over with 12 change prints 100 and
                        // −12.
                        string cwkmId = drJieSuan["CWKMID"].ToString().Trim();
                        //不包含现金
                        if (!IsSpecialPayMannerInclude(cwkmId, "现金"))
                        {
                            //会员卡
                            if ((IsSpecialPayMannerInclude(cwkmId, "会员卡")) && drJieSuan["Memo3"] != null && drJieSuan["Memo3"].ToString().Trim() != "")
                            {
                                // For member-card payments, Memo3 is decoded as Base64 JSON so the
                                // card number can be shown through HYCardIsEncrypt. If decoding or
                                // the cardNo lookup throws, the catch prints the plain method name
                                // and amount. A null dictionary prints nothing for the row.
                                try
                                {
                                    Dictionary<string, object> memo3Dic = (Dictionary<string, object>)JsonTool.ToDictionary(EncryptorManager.DecodeBase64(drJieSuan["Memo3"].ToString().Trim()));
                                    if (memo3Dic != null)
                                    {
                                        jieZhangDanText.Append(DanJu.GetPrintLine(drJieSuan["CWKMName"]?.ToString() + "(" + HYCardIsEncrypt(memo3Dic["cardNo"].ToString()) + "):" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(drJieSuan["ShiShouMoney"].ToString())), 10), DanJu.ALIGN_RIGHT));
                                    }
                                }
                                catch (Exception)
                                {
                                    jieZhangDanText.Append(DanJu.GetPrintLine(drJieSuan["CWKMName"]?.ToString() + ":" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(drJieSuan["ShiShouMoney"].ToString())), 10), DanJu.ALIGN_RIGHT));
                                }
                            }
                            //抵用券
                            else if (IsSpecialPayManner(cwkmId, "抵用券") && drJieSuan["Memo1"] != null && drJieSuan["Memo1"].ToString().Trim() != "")
                            {
                                // Voucher payments show the Memo1 count beside the method name,
                                // for example 代金券(2张).
                                jieZhangDanText.Append(DanJu.GetPrintLine(drJieSuan["CWKMName"]?.ToString() + "(" + drJieSuan["Memo1"]?.ToString() + "张):" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(drJieSuan["ShiShouMoney"].ToString())), 10), DanJu.ALIGN_RIGHT));
                            }
                            else if (IsSpecialPayManner(cwkmId, "优惠券") && drJieSuan["Memo3"] != null && drJieSuan["Memo3"].ToString().Trim() != "")
                            {
                                // Coupon payments need Memo3 JSON with type and usecount keys.
                                // With showYHQType, the converted type name replaces the account
                                // name. Any failure prints nothing for that payment, unlike the
                                // member-card case.
                                try
                                {
                                    Dictionary<string, object> memo3Dic = (Dictionary<string, object>)JsonTool.ToDictionary(EncryptorManager.DecodeBase64(drJieSuan["Memo3"].ToString().Trim()));
                                    if (memo3Dic != null)
                                    {
                                        //打印优惠券类型
                                        if(param.showYHQType)
                                            jieZhangDanText.Append(DanJu.GetPrintLine(CommonConvertMethod.QuanNameConvertToChineseName(memo3Dic["type"].ToString()) + "(" + memo3Dic["usecount"].ToString() + "张):" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(drJieSuan["ShiShouMoney"].ToString())), 10), DanJu.ALIGN_RIGHT));
                                        else
                                            jieZhangDanText.Append(DanJu.GetPrintLine(drJieSuan["CWKMName"]?.ToString() + "(" + memo3Dic["usecount"].ToString() + "张):" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(drJieSuan["ShiShouMoney"].ToString())), 10), DanJu.ALIGN_RIGHT));

                                    }
                                }
                                catch (Exception)
                                {

                                }
                            }
                            else
                            {
                                string cWKMName = drJieSuan["CWKMName"].ToString().Trim();
                                // A name listed in cwkmArrTmp is deferred so repeated payments
                                // collapse into one line. For example, two rows of 20 and 30 under
                                // the same name print one line of 50. Other names print
                                // immediately.
                                if (cwkmArrTmp.Contains(cWKMName))//渠道付款合并
                                    groudSumModels.Add(new CWKMGroupSumModel { CWKMName = cWKMName, ShiShouMoney = decimal.Parse(drJieSuan["ShiShouMoney"].ToString()) });
                                else
                                    jieZhangDanText.Append(DanJu.GetPrintLine(drJieSuan["CWKMName"]?.ToString() + ":" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(drJieSuan["ShiShouMoney"].ToString())), 10), DanJu.ALIGN_RIGHT));
                            }
                        }
                        //包含现金
                        else
                        {
                            //打印收款
                            jieZhangDanText.Append(DanJu.GetPrintLine(drJieSuan["CWKMName"]?.ToString() + ":" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(drJieSuan["ShouDaoMoney"].ToString())), 10), DanJu.ALIGN_RIGHT));
                            //累计找零
                            zhaolingMoney += decimal.Parse(drJieSuan["ZhaoLingMoney"].ToString());

                            zhaoLingFlag = true;
                        }

                    }
                    if (groudSumModels.Count > 0)//汇总 付款方式
                    {
                        // Grouping keeps the first-seen order of the names, so the deferred lines
                        // appear in the order their first payment appeared.
                        foreach (var group in groudSumModels.GroupBy(item => item.CWKMName)
                            .Select(group => new
                            {
                                CWKMName = group.Key,
                                total = group.Sum(item => item.ShiShouMoney)
                            }))
                        {
                            jieZhangDanText.Append(DanJu.GetPrintLine(group.CWKMName + ":" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(group.total), 10), DanJu.ALIGN_RIGHT));
                        }
                    }
                    if (zhaoLingFlag)
                    {

                        jieZhangDanText.Append(DanJu.GetPrintLine("找零:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-zhaolingMoney), 10), DanJu.ALIGN_RIGHT));
                    }

                    // The payment 合计 shows OrderShiJiMoney from the order row, not the sum of the
                    // payment lines above it.
                    jieZhangDanText.Append(DanJu.GetPrintLine("合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(drOrder["OrderShiJiMoney"].ToString())), 10), DanJu.ALIGN_RIGHT, DanJu.SIZE_BIG_HEIHT));
                }
               

            }
            else
            {
                // With payment methods hidden, only the paid total is accumulated, from the same
                // IfShiShou rows.
                if (jiesuanDt.Rows.Count > 0)
                {
                    for (int i = 0; i < jiesuanDt.Rows.Count; i++)
                    {
                        DataRow drJieSuan = jiesuanDt.Rows[i];
                        if (CommonTool.ConvertToBool(drJieSuan["IfShiShou"]))
                        {
                            totalMoney += decimal.Parse(drJieSuan["ShiShouMoney"].ToString());
                        }

                    }
                }
              


            }
          


            // endFlag records that the paid section has already drawn a separator. The invoice
            // amount then follows a blank line instead of a second separator.
            bool endFlag = false;
            //实收金额
            if (param.showPaidInfo)
            {
                jieZhangDanText.Append(PrintSeparatedLineNew(param.selPrintOption));
                jieZhangDanText.Append(DanJu.GetPrintLine("实收金额:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(totalMoney), 10), DanJu.ALIGN_RIGHT, DanJu.SIZE_BIG_HEIHT));

                try
                {
                    // 如果押金模式开启 那么打印押金
                    if (Settings.GetSystemConfig("YaJinMode", "0").Equals("1"))
                    {
                        // With YaJinMode "1", deposits for the order are summed from StoreDeposit.
                        // A non-zero sum prints 押金 and a 合计 of deposit plus paid amount; for
                        // example, 50 + 200 gives 250.
                        string sql = $" select IFNULL(SUM(PayMoney),0) as TotalDepositMoney from StoreDeposit with(nolock)  where OrderID='{EscapeSql(orderid)}' ";
                        DataTable yajinDataTable = ExecuteQuery(sql);
                        if (yajinDataTable.Rows.Count > 0)
                        {
                            decimal yajin = Convert.ToDecimal(yajinDataTable.Rows[0][0].ToString());
                            if (yajin != 0)
                            {
                                jieZhangDanText.Append(DanJu.GetPrintLine("押金:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(yajin), 10), DanJu.ALIGN_RIGHT, DanJu.SIZE_BIG_HEIHT));
                                jieZhangDanText.Append(DanJu.GetPrintLine("合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(yajin+totalMoney), 10), DanJu.ALIGN_RIGHT, DanJu.SIZE_BIG_HEIHT));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A deposit error is logged, and the rest of the slip is still built.
                    Log.WriteLine(string.Empty,"结账单押金打印错误，错误原因:"+ex.ToString());
                }
             

                endFlag = true;
            }
            //发票金额
            param.showFPMoney = param.showFPMoney == null ? param.showPaidInfo : param.showFPMoney;
            // showFPMoney defaults to showPaidInfo, so the invoice amount follows the paid-amount
            // setting unless it is set separately. Only a positive FaPiaoMoney prints.
            if (param.showFPMoney && decimal.Parse(drOrder["FaPiaoMoney"].ToString()) > 0)
            {
                if (endFlag)
                {
                    jieZhangDanText.Append(PrintBlank());
                    jieZhangDanText.Append(DanJu.GetPrintLine("发票金额:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(drOrder["FaPiaoMoney"].ToString())), 10), DanJu.ALIGN_RIGHT));
                }
                else
                {
                    jieZhangDanText.Append(PrintSeparatedLineNew(param.selPrintOption));
                    jieZhangDanText.Append(DanJu.GetPrintLine("发票金额:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(decimal.Parse(drOrder["FaPiaoMoney"].ToString())), 10), DanJu.ALIGN_RIGHT));
                }

            }
            //打印会员卡/签单/积分信息
            if (param.showHYInfo)
            {
                // Each settlement row is handled inside its own try. A malformed row loses only
                // its own member or sign-bill lines.
                for (int i = 0; i < jiesuanDt.Rows.Count; i++)
                {
                    DataRow drJieSuan = jiesuanDt.Rows[i];
                    try
                    {
                        //会员卡信息
                        if (IsSpecialPayMannerInclude(drJieSuan["CWKMID"].ToString(), "会员卡") && !string.IsNullOrEmpty(drJieSuan["Memo3"].ToString()))
                        {
                            try
                            {
                                Dictionary<string, object> memo3Dic = (Dictionary<string, object>)JsonTool.ToDictionary(EncryptorManager.DecodeBase64(drJieSuan["Memo3"].ToString()));

                                if (memo3Dic != null)
                                {
                                    if (!string.IsNullOrEmpty(memo3Dic["memeberName"].ToString()))
                                    {
                                        jieZhangDanText.Append(PrintBlank());
                                        // showHYNameJM keeps only the first character of the
                                        // member name and adds ***. For example, a three-character
                                        // name prints its first character followed by ***.
                                        if (param.showHYNameJM)
                                        {
                                            jieZhangDanText.Append(DanJu.GetPrintLine("会员:" + memo3Dic["memeberName"].ToString().Substring(0, 1) + "***", 0, 0));
                                        }
                                        else
                                        {
                                            jieZhangDanText.Append(DanJu.GetPrintLine("会员:" + memo3Dic["memeberName"].ToString(), 0, 0));
                                        }
                                        jieZhangDanText.Append(DanJu.GetPrintLine("会员卡卡号:" + HYCardIsEncrypt(memo3Dic["cardNo"].ToString()), 0, 0));
                                        // A missing cardLevelName key throws into this local
                                        // catch, so the card level line still prints, empty.
                                        string cardLevelText = string.Empty;
                                        try
                                        {
                                            cardLevelText = memo3Dic["cardLevelName"] == null ? "" : memo3Dic["cardLevelName"].ToString();
                                        }
                                        catch (Exception)
                                        {
                                            cardLevelText = "";
                                        }
                                        jieZhangDanText.Append(DanJu.GetPrintLine("卡等级:" + cardLevelText, 0, 0));
                                    }

                                    jieZhangDanText.Append(DanJu.GetPrintLine(memo3Dic["payManner"].ToString() + "消费:" + Formatter.DecimalMoneyFormatter(decimal.Parse(memo3Dic["payMoney"].ToString())), 0, 0));
                                    // The recharge and gift split lines appear only when
                                    // zsHisMoney, czMoney and zsMoney are non-null and the option
                                    // is on. The recharge part is payMoney − zsHisMoney; for
                                    // example, 80 − 20 gives 60, with a gift part of 20.
                                    bool showZCZSFlag = memo3Dic["zsHisMoney"] != null && memo3Dic["czMoney"] != null && memo3Dic["zsMoney"] != null && param.showHuiYuanZengSongForDanJu;
                                    if (showZCZSFlag)
                                    {
                                        jieZhangDanText.Append(DanJu.GetPrintLine("(充值部分:" + Formatter.DecimalMoneyFormatter((decimal.Parse(memo3Dic["payMoney"].ToString()) - decimal.Parse(memo3Dic["zsHisMoney"].ToString()))) + " 赠送部分:" + Formatter.DecimalMoneyFormatter(decimal.Parse(memo3Dic["zsHisMoney"].ToString())) + ")", 0, 0));
                                    }

                                    // The remaining balance is czMoney + zsMoney, printed beside
                                    // beforeMoney, for example 300 and 220.
                                    jieZhangDanText.Append(DanJu.GetPrintLine("原金额:" + Formatter.DecimalMoneyFormatter(decimal.Parse(memo3Dic["beforeMoney"].ToString())) + "剩余金额:" + Formatter.DecimalMoneyFormatter(decimal.Parse(memo3Dic["czMoney"].ToString()) + decimal.Parse(memo3Dic["zsMoney"].ToString())), 0, 0));
                                    if (showZCZSFlag)
                                    {
                                        jieZhangDanText.Append(DanJu.GetPrintLine("(充值余额:" + Formatter.DecimalMoneyFormatter(decimal.Parse(memo3Dic["czMoney"].ToString())) + " 赠送余额:" + Formatter.DecimalMoneyFormatter(decimal.Parse(memo3Dic["zsMoney"].ToString())) + ")", 0, 0));
                                    }
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }
                        //签单打印
                        else if (IsSpecialPayManner(drJieSuan["CWKMID"].ToString(), "签单"))
                        {
                            // Sign-bill rows keep the signer and the unit comma-separated in
                            // Memo3, at index 0 and index 1.
                            string[] memo3Array = drJieSuan["Memo3"].ToString().Split(',');

                            jieZhangDanText.Append(PrintBlank());
                            jieZhangDanText.Append(DanJu.GetPrintLine("签单人:" + memo3Array[0] + "签单金额:" + Formatter.DecimalMoneyFormatter(decimal.Parse(drJieSuan["ShiShouMoney"].ToString())), 0, 0));
                            jieZhangDanText.Append(DanJu.GetPrintLine("签单单位:" + memo3Array[1], 0, 0));
                        }
                    }
                    catch (Exception)
                    {

                    }
                }

                //积分
                try
                {
                    // BAK1 is used only when it splits into exactly three comma parts: previous
                    // points, points gained and new total. For example, 100,20,120 prints 获得积分:20
                    // and then 原有积分:100 积分总计:120.
                    if (param.showMemberPoints && drOrder["BAK1"] != null)
                    {
                        var bak1 = drOrder["BAK1"].ToString().Split(',');
                        if (bak1.Count() == 3)
                        {
                            jieZhangDanText.Append(PrintBlank());
                            jieZhangDanText.Append(DanJu.GetPrintLine("获得积分:" + bak1[1]));
                            jieZhangDanText.Append(DanJu.GetPrintLine("原有积分:" + bak1[0] + " 积分总计:" + bak1[2]));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine(string.Empty, "结账单积分打印错误，错误原因:" + ex.ToString());
                }

            }

            //打印欢迎语
            SetPositionWelcome(jieZhangDanText, "2");

            //打印备注
            if (param.showRemark && drOrder["OrderDesc"] != null && !string.IsNullOrEmpty(drOrder["OrderDesc"].ToString()) && param.selRemarkPosition == "1")
            {
                // This is the bottom remark position ("1"), the default set at the top of
                // Generate.
                jieZhangDanText.Append(DanJu.GetPrintLine("备注:" + RemoveNewlineSymbol(drOrder["OrderDesc"].ToString()), 0, param.selRemarkFont == null ? 0 : Convert.ToInt32(param.selRemarkFont)));
            }

            //打印第三方订单码
            if (param.showPrintThirdPartyVoucherCode)
            {
                // The third-party order codes are printed by order ID, after the closing welcome
                // text and the remark.
                PrintMeiTuanQuanMaForJieZhangDan(jieZhangDanText, orderid);
            }

            //是否打印Logo
            if (param.showLogo)
            {
                // A null logo position counts as "1" here, which matches its absence from the
                // top-logo check.
                if (param.showLogoPosition == "1" || param.showLogoPosition == null)
                {
                    jieZhangDanText.Append(PrintPic("logo.png"));
                }
            }

            //是否显示首次关注二维码
            if (param.showQrcode)
            {
                // The QR picture is printed after the bottom logo whenever showQrcode is on.
                jieZhangDanText.Append(PrintPic("公众号.png"));
            }

            //发票打印
            if (isPrintFaPiao)
            {
                try
                {
                    // The invoice picture needs a positive FaPiaoMoney, WXIsEnableInvoice set to
                    // "1", and non-zero group and store IDs. Any exception is swallowed, and the
                    // slip carries on without the picture.
                    decimal faPiaoMoney = Convert.ToDecimal(drOrder["FaPiaoMoney"].ToString());
                    if (faPiaoMoney > 0)
                    {
                        if (Settings.GetSystemConfig("WXIsEnableInvoice", "0").Equals("1"))
                        {
                            int groupidTmp = UserManager.CurrentGroupID;
                            int storeidTmp = UserManager.CurrentStoreID;

                            if (groupidTmp != 0 && storeidTmp != 0)
                            {
                                string imgName = DanJu.GenerateFPImage(drOrder["UID"].ToString(), drOrder["OrderCode"].ToString(), faPiaoMoney.ToString(), groupidTmp, storeidTmp);

								// The printed picture path is built from today's yyyyMMdd folder
								// and the order UID. The returned name only has to be non-empty.
								if (!string.IsNullOrEmpty(imgName))
								{
									jieZhangDanText.Append(PrintPic(DateTime.Now.ToString("yyyyMMdd")+"\\"+ drOrder["UID"].ToString()+".png"));
								}
							}
                            else
                            {
                                Log.WriteLog("结账单生成发票条码 groupidTmp=" + groupidTmp.ToString() + "|storeidTmp=" + storeidTmp.ToString());
                            }
                        }
                    }
                }
                catch (Exception)
                {

                }

            }

            // The secure-card picture applies to delivery slips only, under the IsPrintSecureCard
            // setting.
            if (isWaiMai && Settings.GetSystemConfig("IsPrintSecureCard", "0").Equals("1"))
            {
                jieZhangDanText.Append(PrintPic("80axk.bmp"));
            }

            //打印自定义取餐码
            if (param.showCallNumberCode)
            {
                // The call-number QR encodes "cmm-" followed by the order UID, centered, at size
                // 10.
                jieZhangDanText.Append(PrintQrCodeSize("cmm-"+drOrder["UID"].ToString(),DanJu.ALIGN_CENTER,10));
            }

            // RememberPrintCount is called on every generation, even when showPrintCount is off.
            // Its return value is the n shown in 第n次打印.
            int printCount = RememberPrintCount(1, orderid, "", "", "","");
            //打印打印次数
            if (param.showPrintCount)
            {
                jieZhangDanText.Append(DanJu.GetPrintLine("第" + printCount.ToString() + "次打印", DanJu.ALIGN_CENTER, 0));
            }

            // The page cut comes after the print count. PrintQianXiang output and the invoice
            // vouchers follow it, so they come after the cut.
            jieZhangDanText.Append(PrintCutPage());
            if (isOpenQianXiang)
            {
                jieZhangDanText.Append(PrintQianXiang());
            }

            //打印凭证
            PayVoucher payVoucher = new PayVoucher(E_PAPER_TYPE.八十毫米);
            // The PayVoucher output for the same paper width is appended after the slip's cut, so
            // it follows on the same output text.
            jieZhangDanText.Append(payVoucher.GenerateFaPiaoVouchers(orderid));
            
            // The assembled text passes through PrintDanJuNum together with the reprint and WeiXin
            // flags before it is returned.
            return PrintDanJuNum(jieZhangDanText.ToString(), isBuDa, isWeiXin);
        }

        /// <summary>
        /// 80mm的打印菜品
        /// </summary>
        private void PrintJieZhangDan80Dish(List<Dictionary<string, object>> orderZhuoTaiDishList, StringBuilder jieZhangDanText)
        {
            // The five widths are name, quantity, unit price, amount and paid. Member layouts
            // under option "1" use 15+10+6+7+10 = 48 with the total column, or 15+10+6+10+7 = 48
            // without it. Other member layouts keep these defaults, which total 42.
            int dishNameLen = 15;
            int dishNumLen = 7;
            int dishUnitPriceLen = 6;
            int dishTotalLen = 7;
            int dishPayLen = 7;

            if (param.showHuiYuanJia)
            {
                if (param.selPrintOption == "1")
                {
                    dishNameLen = 15;
                    dishNumLen = 10;
                    dishUnitPriceLen = 6;
                    if (param.showHuiYuanJiaZongJia)
                    {
                        dishTotalLen = 7;
                        dishPayLen = 10;
                    }
                    else
                    {
                        dishTotalLen = 10;
                        dishPayLen = 7;
                    }
                }
                
            }
            else
            {
                // Plain layouts use 19+11+8+10 = 48 under option "1", or 19+9+7+7 = 42. dishPayLen
                // is 0, and the fifth column is never appended for them.
                if (param.selPrintOption == "1")
                {
                    dishNameLen = 19;
                    dishNumLen = 11;
                    dishUnitPriceLen = 8;
                    dishTotalLen = 10;
                    dishPayLen = 0;
                }
                else
                {
                    dishNameLen = 19;
                    dishNumLen = 9;
                    dishUnitPriceLen = 7;
                    dishTotalLen = 7;
                    dishPayLen = 0;
                }
            }
           
            // Each row prints a dish line, then either the option-price line or the options
            // appended to the name, then the memo, the (配) parts and any set-meal contents.
            for (int i = 0; i < orderZhuoTaiDishList.Count; i++)
            {
                Dictionary<string, object> drv = orderZhuoTaiDishList[i];

                // Skipping rows with non-positive DishNum also keeps the unit-price division below
                // from dividing by zero.
                if (decimal.Parse(drv["DishNum"].ToString()) <= 0)
                {
                    continue;
                }

                // Rows named 服务费 are left out when the fee has its own line in the totals.
                if (param.showServiceFee&& "服务费".Equals(drv["DishName"].ToString().Trim()))
                {
                    continue;
                }

                // The prefixes stack as ↓ for a discount, then (特), then (套), the same as in the
                // Memo8 layout.
                string dishName = CommonTool.ConvertToBool(drv["IsPackage"]) ? "(套)" + drv["DishName"].ToString().Trim() : drv["DishName"].ToString().Trim();

                //是否是特价
                if (CommonTool.ConvertToBool(drv["IsTeJia"]))
                {
                    dishName = "(特)" + dishName;
                }

                //是否有折扣
                if (decimal.Parse(drv["DishZheKouMoney"].ToString()) > 0)
                {
                    dishName = "↓" + dishName;
                }

                // With showZuoFaAddPrice, options are not added to the name. They are printed
                // instead on a separate indented line with the option price after the dish line.
                if (param.showZuoFaAddPrice == false)
                {
                    //做法、口味名称
                    if (drv["ZuoFaNames"] != null && !string.IsNullOrEmpty(drv["ZuoFaNames"].ToString().Trim()) && param.showZuoFa)
                    {
                        dishName = dishName + "," + drv["ZuoFaNames"].ToString().Trim();
                    }
                    if (drv["KouWeiNames"] != null && !string.IsNullOrEmpty(drv["KouWeiNames"].ToString().Trim()) && param.showKouWei)
                    {
                        dishName = dishName + "," + drv["KouWeiNames"].ToString().Trim();
                    }
                }

                // The PeiCai amount enters only the member-price column through zheKouPrice.
                decimal showPeiCaiPrice = GetPeiCaiMoneyForDuiZhangDan(drv);

                //原价
                decimal dishPrice = param.showYuanJia ? decimal.Parse(drv["DishPrice"].ToString()) : decimal.Parse(drv["DishTotalMoney"].ToString()) / decimal.Parse(drv["DishNum"].ToString());
                if (param.showHuiYuanJia)
                {
                    // With no discount, the column shows DishPrice. Otherwise it shows VIP price +
                    // option money per unit + PeiCai amount; for example, VIP 20, option money 6
                    // over 3 units and PeiCai 1 give 23.
                    decimal zheKouPrice = decimal.Parse(drv["DishZheKouMoney"].ToString()) == 0 ? decimal.Parse(drv["DishPrice"].ToString()) : decimal.Parse(drv["DishVIPPrice"].ToString()) + decimal.Parse(drv["DishZuoFaMoney"].ToString()) / decimal.Parse(drv["DishNum"].ToString()) + showPeiCaiPrice;
                   
                    //原价 数量 单价 金额
                    if (param.showHuiYuanJiaZongJia)
                    {
                        // The total-column layout is quantity with unit, unit price,
                        // DishTotalMoney and DishPaidMoney. A name wider than dishNameLen moves to
                        // its own line first.
                        if (GetStrLength(dishName, 1) <= dishNameLen)
                        {
                            string content = FixStringLength(dishName, dishNameLen) +
                                FixLeftStringLength((GetUnitFormatter(decimal.Parse(drv["DishNum"].ToString()), drv["UnitName"].ToString()) + drv["UnitName"].ToString()), dishNumLen) + FixLeftStringLength(Formatter.DecimalFormatter(dishPrice), dishUnitPriceLen) +
                                FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drv["DishTotalMoney"].ToString())), dishTotalLen) +
                                FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drv["DishPaidMoney"].ToString())), dishPayLen);
                            jieZhangDanText.Append(DanJu.GetPrintLine(content, 0, int.Parse(param.selDishFont)));
                        }
                        else
                        {
                            jieZhangDanText.Append(DanJu.GetPrintLine(dishName, 0, int.Parse(param.selDishFont)));
                            string content = FixStringLength(" ", dishNameLen) +
                                 FixLeftStringLength((GetUnitFormatter(decimal.Parse(drv["DishNum"].ToString()), drv["UnitName"].ToString()) + drv["UnitName"].ToString()), dishNumLen) + FixLeftStringLength(Formatter.DecimalFormatter(dishPrice), dishUnitPriceLen) +
                                 FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drv["DishTotalMoney"].ToString())), dishTotalLen) +
                                 FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drv["DishPaidMoney"].ToString())), dishPayLen);
                            jieZhangDanText.Append(DanJu.GetPrintLine(content, 0, int.Parse(param.selDishFont)));
                        }
                        
                    } 
                    else//原价 数量 单价 折
                    {
                        // The layout without the total column puts zheKouPrice in the amount slot
                        // and DishTotalMoney in the last slot.
                        if (GetStrLength(dishName, 1) <= dishNameLen)
                        {
                            string content = FixStringLength(dishName, dishNameLen) +
                               FixLeftStringLength((GetUnitFormatter(decimal.Parse(drv["DishNum"].ToString()), drv["UnitName"].ToString()) + drv["UnitName"].ToString()), dishNumLen) + FixLeftStringLength(Formatter.DecimalFormatter(dishPrice), dishUnitPriceLen) +
                               FixLeftStringLength(Formatter.DecimalFormatter(zheKouPrice), dishTotalLen) +
                               FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drv["DishTotalMoney"].ToString())), dishPayLen);
                            jieZhangDanText.Append(DanJu.GetPrintLine(content, 0, int.Parse(param.selDishFont)));
                        }
                        else
                        {
                            jieZhangDanText.Append(DanJu.GetPrintLine(dishName, 0, int.Parse(param.selDishFont)));
                            string content = FixStringLength(" ", dishNameLen) +
                                FixLeftStringLength((GetUnitFormatter(decimal.Parse(drv["DishNum"].ToString()), drv["UnitName"].ToString()) + drv["UnitName"].ToString()), dishNumLen) + FixLeftStringLength(Formatter.DecimalFormatter(dishPrice), dishUnitPriceLen) +
                                FixLeftStringLength(Formatter.DecimalFormatter(zheKouPrice), dishTotalLen) +
                                FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drv["DishTotalMoney"].ToString())), dishPayLen);
                            jieZhangDanText.Append(DanJu.GetPrintLine(content, 0, int.Parse(param.selDishFont)));
                        }
                    }
                   
                }
                else
                {
                    //超出宽度,换行显示
                    if (GetStrLength(dishName, 1) <= dishNameLen)
                    {
                        string content = FixStringLength(dishName, dishNameLen) +
                            FixLeftStringLength((GetUnitFormatter(decimal.Parse(drv["DishNum"].ToString()), drv["UnitName"].ToString()) + drv["UnitName"].ToString()), dishNumLen) + FixLeftStringLength(Formatter.DecimalFormatter(dishPrice), dishUnitPriceLen) +
                            FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drv["DishTotalMoney"].ToString())), dishTotalLen);
                        jieZhangDanText.Append(DanJu.GetPrintLine(content, 0, int.Parse(param.selDishFont)));
                    }
                    else
                    {
                        jieZhangDanText.Append(DanJu.GetPrintLine(dishName, 0, int.Parse(param.selDishFont)));
                        string content = FixStringLength(" ", dishNameLen) +
                             FixLeftStringLength((GetUnitFormatter(decimal.Parse(drv["DishNum"].ToString()), drv["UnitName"].ToString()) + drv["UnitName"].ToString()), dishNumLen) + FixLeftStringLength(Formatter.DecimalFormatter(dishPrice), dishUnitPriceLen) +
                            FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drv["DishTotalMoney"].ToString())), dishTotalLen);
                        jieZhangDanText.Append(DanJu.GetPrintLine(content, 0, int.Parse(param.selDishFont)));
                    }
                }
                // The option line joins ZuoFaNames and KouWeiNames with a comma and indents them
                // by two spaces. It prints in widths 28 + 10, with the summed option money after a
                // plus sign; for example, "  辣,大份" followed by +6.
                if (param.showZuoFaAddPrice)
                {
                    string newDianName = string.Empty;
                    if (drv["ZuoFaNames"] != null && !string.IsNullOrEmpty(drv["ZuoFaNames"].ToString().Trim()))
                    {
                        newDianName = drv["ZuoFaNames"].ToString().Trim();
                    }

                    if (drv["KouWeiNames"] != null && !string.IsNullOrEmpty(drv["KouWeiNames"].ToString().Trim()))
                    {
                        if (string.IsNullOrEmpty(newDianName))
                        {
                            newDianName = drv["KouWeiNames"].ToString().Trim();
                        }
                        else
                        {
                            newDianName = newDianName + "," + drv["KouWeiNames"].ToString().Trim();
                        }

                    }
                    decimal zuofaPrice = decimal.Parse(drv["DishZuoFaMoney"].ToString());
                    if (!string.IsNullOrEmpty(newDianName))
                    {
                        newDianName = "  " + newDianName;
                        if (GetStrLength(newDianName, 1) <= 28)
                        {
                            string content = FixStringLength(newDianName, 28) + FixLeftStringLength("+" + Formatter.DecimalFormatter(zuofaPrice), 10);
                            jieZhangDanText.Append(DanJu.GetPrintLine(content, 0, int.Parse(param.selDishFont)));
                        }
                        else
                        {
                            jieZhangDanText.Append(DanJu.GetPrintLine(newDianName, 0, int.Parse(param.selDishFont)));
                            string content = FixStringLength(" ", 28) + FixLeftStringLength("+" + Formatter.DecimalFormatter(zuofaPrice), 10);
                            jieZhangDanText.Append(DanJu.GetPrintLine(content, 0, int.Parse(param.selDishFont)));
                        }
                    }
                }
                // The dish memo prints after the dish and option lines but before the (配) parts.
                if (IsHandleDishData() && drv.ContainsKey("Memo") && !string.IsNullOrEmpty(drv["Memo"].ToString().Trim()))
                {
                    jieZhangDanText.Append(DanJu.GetPrintLine(drv["Memo"].ToString(), 0, 0));
                }
                //打印特殊做法
                string Memo6 = "";
                if (drv.ContainsKey("Memo6") && drv["Memo6"] != null && !string.IsNullOrEmpty(drv["Memo6"].ToString().Trim()))
                {
                    Memo6 = drv["Memo6"].ToString().Trim();
                }

                // Each non-empty comma part of Memo6 prints on its own (配) line.
                if (!string.IsNullOrEmpty(Memo6))
                {
                    var sploStr = Memo6.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var str in sploStr)
                    {
                        jieZhangDanText.Append(DanJu.GetPrintLine("(配)" + str, 0, int.Parse(param.selDishFont)));
                    }
                }

                if (param.showTaoCanDish && CommonTool.ConvertToBool(drv["IsPackage"]))
                {
                    // Set-meal content widths are name 26 and quantity 9, or 32 and 12 under
                    // option "1".
                    int orderBeyondPrintLength = 26;
                    int numberOfCharsPrinted = 9;
                    if (param.selPrintOption == "1")
                    {
                        orderBeyondPrintLength = 32;
                        numberOfCharsPrinted = 12;
                    }


                    string orderBy = "  ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder ";
                    if (!param.showMergeSameDishPrint && param.selDishDisplay.Equals("0"))
                    {
                        orderBy = " ORDER BY HisOrderPackageDishDetail.DishDisplayOrder,HisOrderPackageDishDetail.AddTime ";
                    }

                    // By default, contents are fetched by this order line's UID with DishStatusID
                    // 1.
                    string TaoCanDishSql = @"SELECT HisOrderPackageDishDetail.*,BaseDish.Memo FROM HisOrderPackageDishDetail with(nolock) INNER JOIN BaseDish with(nolock) ON BaseDish.UID = HisOrderPackageDishDetail.DishID inner join BaseDishType with(nolock) on BaseDishType.UID=BaseDish.TypeID   WHERE HisOrderPackageDishDetail.OrderZhuoTaiDishID = '" + EscapeSql(drv["UID"]?.ToString()) + "' AND HisOrderPackageDishDetail.DishStatusID = 1  " + orderBy;

                    // When both merge options are on, package rows carry UID '-1'. Contents are
                    // then looked up by order ID and package DishID. With showTaoCanDishNum, the
                    // quantity is summed in SQL as line count × (content count + gifted count);
                    // for example, two lines of 1 package with 2 each give 4.
                    if (param.showMergeSameTaoCan && param.showMergeSameDishPrint)
                    {
                        if (param.showTaoCanDishNum)
                        {
                            TaoCanDishSql = $@" SELECT d.PackageID,d.DishID,d.DishName,sum( dish.DishNum * (d.DishZengSongNum + d.DishNum)) as DishNum,d.ZuoFaNames,d.KouWeiNames,BaseDish.Memo,d.UnitName,d.Memo6  FROM HisOrderZhuoTaiDish dish  inner join HisOrderPackageDishDetail d on dish.UID = d.OrderZhuoTaiDishID  inner join BaseDish on BaseDish.UID = d.DishID  inner join BaseDishType on BaseDishType.UID = BaseDish.TypeID  where d.OrderID = '{EscapeSql(drv["OrderID"].ToString())}' and d.PackageID = '{EscapeSql(drv["DishID"].ToString())}' and IFNULL(d.ParentID, '') = ''  group by d.PackageID, d.DishID,d.DishName, d.ZuoFaNames, d.KouWeiNames, BaseDishType.PrintOrder, BaseDish.DisplayOrder, BaseDish.Memo,d.UnitName,d.Memo6  ORDER BY BaseDishType.PrintOrder, BaseDish.DisplayOrder  ";

                        }else
                        {
                            // Without showTaoCanDishNum, the per-package DishNumber comes from the
                            // BasePackageDish definition, with no options and no Memo6.
                            TaoCanDishSql = $@" select d.PackageID,d.DishID,d.DishName,d.DishNumber as DishNum,'' as ZuoFaNames,'' as KouWeiNames,BaseDish.Memo,d.UnitName,'' as Memo6  from BasePackageDish d  inner join BaseDish on BaseDish.UID = d.DishID  inner join BaseDishType on BaseDishType.UID = BaseDish.TypeID  where PackageID = '{EscapeSql(drv["DishID"].ToString())}'  ORDER BY BaseDishType.PrintOrder, BaseDish.DisplayOrder  ";

                        }

                    }

                    DataTable taoCanDishDt = ExecuteQuery(TaoCanDishSql);

                    for (int j = 0; j < taoCanDishDt.Rows.Count; j++)
                    {
                        DataRow taocanDishDr = taoCanDishDt.Rows[j];

                        decimal UI_Deposit_Num = decimal.Parse(taocanDishDr["DishNum"].ToString());
                        // The per-row formula runs only for the unmerged query. The merged queries
                        // already give the final count and have no TuiCaiSum or DishZengSongNum
                        // columns.
                        if (param.showTaoCanDishNum&&!(param.showMergeSameTaoCan && param.showMergeSameDishPrint))
                        {
                            decimal TuiCaiSum = (taocanDishDr["TuiCaiSum"] == null || Convert.IsDBNull(taocanDishDr["TuiCaiSum"]) ? 0 : Convert.ToDecimal(taocanDishDr["TuiCaiSum"].ToString()));
                            UI_Deposit_Num = decimal.Parse(drv["DishNum"].ToString()) * (decimal.Parse(taocanDishDr["DishZengSongNum"].ToString()) + UI_Deposit_Num);

                            UI_Deposit_Num = (UI_Deposit_Num == 0 ? TuiCaiSum : UI_Deposit_Num - TuiCaiSum);
                        }

                        // Contents whose computed quantity is zero or negative are not printed.
                        if (UI_Deposit_Num <= 0) { continue; }

                        string dishNameStr = "* " + taocanDishDr["DishName"].ToString().Trim();


                        string dishZuoFa = taocanDishDr["ZuoFaNames"].ToString().Trim();
                        string dishKouWei = taocanDishDr["KouWeiNames"].ToString().Trim();

                        if (!string.IsNullOrEmpty(dishZuoFa))
                        {
                            // A null showZuoFa or showKouWei counts as on for set-meal contents.
                            if (param.showZuoFa||param.showZuoFa==null)
                            {
                                dishNameStr = dishNameStr + "," + dishZuoFa;
                            }
                           
                        }

                        if (!string.IsNullOrEmpty(dishKouWei))
                        {
                            if (param.showKouWei||param.showKouWei == null)
                            {
                                dishNameStr = dishNameStr + "," + dishKouWei;
                            }
                        }

                        // The width test uses the full "* name,options" string, unlike the Memo8
                        // layout, which measures the bare name.
                        if (GetStrLength(dishNameStr) <= orderBeyondPrintLength)
                        {
                            jieZhangDanText.Append(DanJu.GetPrintLine(FixStringLength(dishNameStr, orderBeyondPrintLength) + FixLeftStringLength((GetUnitFormatter(UI_Deposit_Num, taocanDishDr["UnitName"].ToString()) + taocanDishDr["UnitName"]?.ToString()), numberOfCharsPrinted), 0, int.Parse(param.selDishFont)));
                        }
                        else
                        {
                            jieZhangDanText.Append(DanJu.GetPrintLine(dishNameStr, 0, int.Parse(param.selDishFont)));
                            jieZhangDanText.Append(DanJu.GetPrintLine(FixStringLength(" ", orderBeyondPrintLength) + FixLeftStringLength((GetUnitFormatter(UI_Deposit_Num, taocanDishDr["UnitName"].ToString()) + taocanDishDr["UnitName"]?.ToString()), numberOfCharsPrinted), 0, int.Parse(param.selDishFont)));
                        }



                        if (IsHandleDishData()  && !string.IsNullOrEmpty(taocanDishDr["Memo"].ToString().Trim()))
                        {
                            jieZhangDanText.Append(DanJu.GetPrintLine(taocanDishDr["Memo"].ToString(), 0, 0));
                            
                        }
                        //打印特殊做法
                        string taocanMemo6 = "";
                        // Content Memo6 parts print as (配) lines under their content.
                        if (!object.Equals(taocanDishDr["Memo6"], null) && !string.IsNullOrEmpty(taocanDishDr["Memo6"].ToString().Trim()))
                        {
                            taocanMemo6 = taocanDishDr["Memo6"].ToString().Trim();
                        }

                        if (!string.IsNullOrEmpty(taocanMemo6))
                        { 
                            var sploStr = taocanMemo6.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (var str in sploStr)
                            {
                                jieZhangDanText.Append(DanJu.GetPrintLine("(配)" + str, 0, int.Parse(param.selDishFont)));
                            }
                        }

                    }
                }
            }


        }


        /// <summary>
        /// 80mm的打印配菜菜品(多加了依赖项)
        /// </summary>
        private void PrintJieZhangDan80DishForPeiCai(List<Dictionary<string, object>> orderZhuoTaiDishList, StringBuilder jieZhangDanText,string orderid)
        {
            // Only the member layout with the total column under option "1" widens to 15+10+6+7+10
            // = 48. Plain layouts use the same widths as PrintJieZhangDan80Dish.
            int dishNameLen = 15;
            int dishNumLen = 7;
            int dishUnitPriceLen = 6;
            int dishTotalLen = 7;
            int dishPayLen = 7;

            if (param.showHuiYuanJia && param.showHuiYuanJiaZongJia)
            {
                if (param.selPrintOption == "1")
                {
                    dishNameLen = 15;
                    dishNumLen = 10;
                    dishUnitPriceLen = 6;
                    dishTotalLen = 7;
                    dishPayLen = 10;
                }
            }
            else
            {
                if (param.selPrintOption == "1")
                {
                    dishNameLen = 19;
                    dishNumLen = 11;
                    dishUnitPriceLen = 8;
                    dishTotalLen = 10;
                    dishPayLen = 0;
                }
                else
                {
                    dishNameLen = 19;
                    dishNumLen = 9;
                    dishUnitPriceLen = 7;
                    dishTotalLen = 7;
                    dishPayLen = 0;
                }
            }

            #region 配菜API
            // Three order-wide tables are loaded on each call: child order lines (ParentID set),
            // top-level set-meal contents with status 1, and set-meal children by add time. Rows
            // are then matched in memory with DataTable.Select.
            string getOrderPeiCai = $"SELECT * FROM HisOrderZhuoTaiDish with(nolock) WHERE IFNULL(ParentID,'')!= '' and OrderID='{EscapeSql(orderid)}' ";

            DataTable peiCaiDt = ExecuteQuery(getOrderPeiCai);
            #endregion

            // Content ordering follows the same rule as the standard printer: entry order only
            // when unmerged with selDishDisplay "0".
            string orderBy = "  ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder ";
            if (!param.showMergeSameDishPrint && param.selDishDisplay.Equals("0"))
            {
                orderBy = "   ORDER BY HisOrderPackageDishDetail.DishDisplayOrder,HisOrderPackageDishDetail.AddTime  ";
            }

            string getHisOrderPackageDishSqlStr = $@"SELECT HisOrderPackageDishDetail.*, BaseDish.Memo  FROM HisOrderPackageDishDetail with(nolock) INNER JOIN BaseDish with(nolock) on BaseDish.UID=HisOrderPackageDishDetail.DishID  inner join BaseDishType with(nolock) on BaseDishType.UID=BaseDish.TypeID WHERE HisOrderPackageDishDetail.DishStatusID = 1 AND HisOrderPackageDishDetail.OrderID='{EscapeSql(orderid)}' AND IFNULL(HisOrderPackageDishDetail.ParentID,'') = ''  "+ orderBy;

            DataTable PackageDt = ExecuteQuery(getHisOrderPackageDishSqlStr);

            string getPackageDishSqlStr = $" SELECT * FROM HisOrderPackageDishDetail with(nolock) WHERE IFNULL(ParentID,'')!= '' and OrderID='{EscapeSql(orderid)}' order by AddTime asc ";

            DataTable PackagePeiCaiDt = ExecuteQuery(getPackageDishSqlStr);

            for (int i = 0; i < orderZhuoTaiDishList.Count; i++)
            {
                Dictionary<string, object> drv = orderZhuoTaiDishList[i];
                if (decimal.Parse(drv["DishNum"].ToString()) <= 0)
                {
                    continue;
                }

                if (param.showServiceFee&& "服务费".Equals(drv["DishName"].ToString().Trim()))
                {
                    continue;
                }

                string dishName = CommonTool.ConvertToBool(drv["IsPackage"]) ? "(套)" + drv["DishName"].ToString().Trim() : drv["DishName"].ToString().Trim();

                //是否是特价
                if (CommonTool.ConvertToBool(drv["IsTeJia"]))
                {
                    dishName = "(特)" + dishName;
                }

                //是否有折扣
                if (decimal.Parse(drv["DishZheKouMoney"].ToString()) > 0)
                {
                    dishName = "↓" + dishName;
                }

                //做法、口味名称
                if (drv["ZuoFaNames"] != null && !string.IsNullOrEmpty(drv["ZuoFaNames"].ToString().Trim())&& param.showZuoFa)
                {
                    dishName = dishName + "," + drv["ZuoFaNames"].ToString().Trim();
                }
                if (drv["KouWeiNames"] != null && !string.IsNullOrEmpty(drv["KouWeiNames"].ToString().Trim())&& param.showKouWei)
                {
                    dishName = dishName + "," + drv["KouWeiNames"].ToString().Trim();
                }


                decimal hjPeiCaiMoney = 0;
                decimal hjPeiCaiMoney1 = 0;
                // The children of this line are the rows whose ParentID equals its UID.
                DataRow[] tmpRowPeiCai = peiCaiDt.Select("ParentID='" + drv["UID"].ToString().Trim() + "'");

                System.Text.StringBuilder sbPeiCai = new System.Text.StringBuilder();
                for (int j = 0; j < tmpRowPeiCai.Count(); j++)
                {
                    DataRow drvPeiCai = tmpRowPeiCai[j];

                    decimal price = Convert.ToDecimal(drvPeiCai["DishPrice"]);
                    decimal vipPrice = Convert.ToDecimal(drvPeiCai["DishVIPPrice"]);

                    decimal peicaiCount = Convert.ToDecimal(drvPeiCai["DishNum"]);
                    // A ZheKouParam below 100 prices children at DishPrice, otherwise at
                    // DishVIPPrice, and the result is scaled by ZheKouParam/100. For example,
                    // price 5, VIP 4, child count 2 and parent count 3 give an original 30, and 27
                    // at ZheKouParam 90.
                    decimal peicaiSinglePirce = Convert.ToDecimal(drv["ZheKouParam"]) < 100 ? price : vipPrice;

                    decimal peicai_OrginTotalMoney = price * peicaiCount * Convert.ToDecimal(drv["DishNum"]);
                    // At ZheKouParam 100, the same child gives 4 × 2 × 3 × 1 = 24 against an
                    // original 30.
                    decimal peicai_DishTotalMoney = peicaiSinglePirce * peicaiCount * Convert.ToDecimal(drv["DishNum"]) * (Convert.ToDecimal(drv["ZheKouParam"]) / 100);

                    hjPeiCaiMoney += peicai_OrginTotalMoney;
                    hjPeiCaiMoney1 += peicai_DishTotalMoney;

                    // Child lines are buffered in sbPeiCai and appended after the parent line and
                    // its memo, because the parent's amounts need the children's totals first.
                    string showName = "(配)" + drvPeiCai["DishName"].ToString();
                    if (param.showHuiYuanJia && param.showHuiYuanJiaZongJia)
                    {
                        if (GetStrLength(showName, 1) <= dishNameLen)
                        {
                            string content = FixStringLength(showName, dishNameLen) +
                                           FixLeftStringLength((GetUnitFormatter(decimal.Parse(drvPeiCai["DishNum"].ToString()) * decimal.Parse(drv["DishNum"].ToString()), drvPeiCai["UnitName"].ToString()) + drvPeiCai["UnitName"].ToString()), dishNumLen) + FixLeftStringLength(Formatter.DecimalFormatter(price), dishUnitPriceLen) +
                                           FixLeftStringLength(Formatter.DecimalFormatter(peicai_OrginTotalMoney), dishTotalLen) +
                                           FixLeftStringLength(Formatter.DecimalFormatter(peicai_DishTotalMoney), dishPayLen);
                            sbPeiCai.Append(DanJu.GetPrintLine(content, 0, int.Parse(param.selDishFont)));
                        }
                        else
                        {
                            sbPeiCai.Append(DanJu.GetPrintLine(showName, 0, int.Parse(param.selDishFont)));
                            string content = FixStringLength(" ", dishNameLen) +
                                   FixLeftStringLength((GetUnitFormatter(decimal.Parse(drvPeiCai["DishNum"].ToString()) * decimal.Parse(drv["DishNum"].ToString()), drvPeiCai["UnitName"].ToString()) + drvPeiCai["UnitName"].ToString()), dishNumLen) + FixLeftStringLength(Formatter.DecimalFormatter(price), dishUnitPriceLen) +
                                   FixLeftStringLength(Formatter.DecimalFormatter(peicai_OrginTotalMoney), dishTotalLen) +
                                   FixLeftStringLength(Formatter.DecimalFormatter(peicai_DishTotalMoney), dishPayLen);

                            sbPeiCai.Append(DanJu.GetPrintLine(content, 0, int.Parse(param.selDishFont)));
                        }
                    }
                    else
                    {
                        if (GetStrLength(showName, 1) <= dishNameLen)
                        {
                            string content = FixStringLength(showName, dishNameLen) +
                                           FixLeftStringLength((GetUnitFormatter(decimal.Parse(drvPeiCai["DishNum"].ToString()) * decimal.Parse(drv["DishNum"].ToString()), drvPeiCai["UnitName"].ToString()) + drvPeiCai["UnitName"].ToString()), dishNumLen) + FixLeftStringLength(Formatter.DecimalFormatter(price), dishUnitPriceLen) +
                                           FixLeftStringLength(Formatter.DecimalFormatter(peicai_OrginTotalMoney), dishTotalLen);
                            sbPeiCai.Append(DanJu.GetPrintLine(content, 0, int.Parse(param.selDishFont)));
                        }
                        else
                        {
                            sbPeiCai.Append(DanJu.GetPrintLine(showName, 0, int.Parse(param.selDishFont)));
                            string content = FixStringLength(" ", dishNameLen) +
                                   FixLeftStringLength((GetUnitFormatter(decimal.Parse(drvPeiCai["DishNum"].ToString()) * decimal.Parse(drv["DishNum"].ToString()), drvPeiCai["UnitName"].ToString()) + drvPeiCai["UnitName"].ToString()), dishNumLen) + FixLeftStringLength(Formatter.DecimalFormatter(price), dishUnitPriceLen) +
                                   FixLeftStringLength(Formatter.DecimalFormatter(peicai_OrginTotalMoney), dishTotalLen);

                            sbPeiCai.Append(DanJu.GetPrintLine(content, 0, int.Parse(param.selDishFont)));
                        }
                    }


                }
                if (param.showHuiYuanJia && param.showHuiYuanJiaZongJia)
                {
                    //超出宽度,换行显示
                    if (GetStrLength(dishName, 1) <= dishNameLen)
                    {
                        // The parent's amounts subtract its children. For example, a
                        // DishTotalMoney of 90 with child originals of 30 prints 60, and a
                        // DishPaidMoney of 81 with discounted children of 27 prints 54.
                        string content = FixStringLength(dishName, dishNameLen) +
                            FixLeftStringLength((GetUnitFormatter(decimal.Parse(drv["DishNum"].ToString()), drv["UnitName"].ToString()) + drv["UnitName"].ToString()), dishNumLen) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drv["DishPrice"].ToString())), dishUnitPriceLen) +
                            FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drv["DishTotalMoney"].ToString()) - hjPeiCaiMoney), dishTotalLen) +
                            FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drv["DishPaidMoney"].ToString()) - hjPeiCaiMoney1), dishPayLen);
                        jieZhangDanText.Append(DanJu.GetPrintLine(content, 0, int.Parse(param.selDishFont)));
                    }
                    else
                    {
                        jieZhangDanText.Append(DanJu.GetPrintLine(dishName, 0, int.Parse(param.selDishFont)));
                        string content = FixStringLength(" ", dishNameLen) +
                             FixLeftStringLength((GetUnitFormatter(decimal.Parse(drv["DishNum"].ToString()), drv["UnitName"].ToString()) + drv["UnitName"].ToString()), dishNumLen) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drv["DishPrice"].ToString())), dishUnitPriceLen) +
                             FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drv["DishTotalMoney"].ToString()) - hjPeiCaiMoney), dishTotalLen) +
                              FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drv["DishPaidMoney"].ToString()) - hjPeiCaiMoney1), dishPayLen);
                        jieZhangDanText.Append(DanJu.GetPrintLine(content, 0, int.Parse(param.selDishFont)));
                    }
                }
                else
                {

                    //超出宽度,换行显示
                    if (GetStrLength(dishName, 1) <= dishNameLen)
                    {
                        // Without the member total column, only DishTotalMoney minus the
                        // children's original totals is shown.
                        string content = FixStringLength(dishName, dishNameLen) +
                            FixLeftStringLength((GetUnitFormatter(decimal.Parse(drv["DishNum"].ToString()), drv["UnitName"].ToString()) + drv["UnitName"].ToString()), dishNumLen) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drv["DishPrice"].ToString())), dishUnitPriceLen) +
                            FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drv["DishTotalMoney"].ToString()) - hjPeiCaiMoney), dishTotalLen);
                        jieZhangDanText.Append(DanJu.GetPrintLine(content, 0, int.Parse(param.selDishFont)));
                    }
                    else
                    {
                        jieZhangDanText.Append(DanJu.GetPrintLine(dishName, 0, int.Parse(param.selDishFont)));
                        string content = FixStringLength(" ", dishNameLen) +
                             FixLeftStringLength((GetUnitFormatter(decimal.Parse(drv["DishNum"].ToString()), drv["UnitName"].ToString()) + drv["UnitName"].ToString()), dishNumLen) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drv["DishPrice"].ToString())), dishUnitPriceLen) +
                            FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drv["DishTotalMoney"].ToString()) - hjPeiCaiMoney), dishTotalLen);
                        jieZhangDanText.Append(DanJu.GetPrintLine(content, 0, int.Parse(param.selDishFont)));
                    }
                }

                if (IsHandleDishData() && drv.ContainsKey("Memo") && !string.IsNullOrEmpty(drv["Memo"].ToString().Trim()))
                {
                    jieZhangDanText.Append(DanJu.GetPrintLine(drv["Memo"].ToString(), 0, 0));
                }
                // The buffered child lines are added only when at least one child line was
                // produced.
                if (!string.IsNullOrEmpty(sbPeiCai.ToString()))
                {
                    jieZhangDanText.Append(sbPeiCai);
                }

                if (param.showTaoCanDish && CommonTool.ConvertToBool(drv["IsPackage"]))
                {
                    int orderBeyondPrintLength = 26;
                    int numberOfCharsPrinted = 9;
                    if (param.selPrintOption == "1")
                    {
                        orderBeyondPrintLength = 32;
                        numberOfCharsPrinted = 12;
                    }
                    // Set-meal contents come from the preloaded table by OrderZhuoTaiDishID equal
                    // to this line's UID.
                    DataRow[] drs = PackageDt.Select("OrderZhuoTaiDishID='" + drv["UID"].ToString() + "'");
                    for (int j = 0; j < drs.Count(); j++)
                    {
                        DataRow drTaoCan = drs[j];

                        decimal UI_Deposit_Num = decimal.Parse(drTaoCan["DishNum"].ToString());
                        // This uses the same count formula as the standard printer: package
                        // quantity × (content + gifted) − TuiCaiSum, or TuiCaiSum when the product
                        // is 0.
                        if (param.showTaoCanDishNum)
                        {
                            decimal TuiCaiSum = (drTaoCan["TuiCaiSum"] == null || Convert.IsDBNull(drTaoCan["TuiCaiSum"]) ? 0 : Convert.ToDecimal(drTaoCan["TuiCaiSum"].ToString()));
                            UI_Deposit_Num = decimal.Parse(drv["DishNum"].ToString()) * (decimal.Parse(drTaoCan["DishZengSongNum"].ToString()) + UI_Deposit_Num);

                            UI_Deposit_Num = (UI_Deposit_Num == 0 ? TuiCaiSum : UI_Deposit_Num - TuiCaiSum);
                        }

                        if (UI_Deposit_Num <= 0) { continue; }

                        string taocanDishName = "*" + drTaoCan["DishName"].ToString().Trim();

                        // The width test measures the content name without its * prefix.
                        if (GetStrLength(drTaoCan["DishName"].ToString().Trim()) <= orderBeyondPrintLength)
                        {
                            jieZhangDanText.Append(DanJu.GetPrintLine(FixStringLength(taocanDishName, orderBeyondPrintLength) + FixLeftStringLength(GetUnitFormatter(UI_Deposit_Num, drTaoCan["UnitName"].ToString()) + drTaoCan["UnitName"]?.ToString(), numberOfCharsPrinted), 0, int.Parse(param.selDishFont)));
                        }
                        else
                        {
                            jieZhangDanText.Append(DanJu.GetPrintLine(taocanDishName, 0, int.Parse(param.selDishFont)));
                            jieZhangDanText.Append(DanJu.GetPrintLine(FixStringLength(" ", orderBeyondPrintLength) + FixLeftStringLength(GetUnitFormatter(UI_Deposit_Num, drTaoCan["UnitName"].ToString()) + drTaoCan["UnitName"]?.ToString(), numberOfCharsPrinted), 0, int.Parse(param.selDishFont)));
                        }

                        if (IsHandleDishData() && !string.IsNullOrEmpty(drTaoCan["Memo"].ToString().Trim()))
                        {
                            jieZhangDanText.Append(DanJu.GetPrintLine(drTaoCan["Memo"].ToString(), 0, 0));
                        }

                        //打印特殊做法
                        string taocanMemo6 = "";
                        if (!object.Equals(drTaoCan["Memo6"], null) && !string.IsNullOrEmpty(drTaoCan["Memo6"].ToString().Trim()))
                        {
                            taocanMemo6 = drTaoCan["Memo6"].ToString().Trim();
                        }

                        // Set-meal children print only when the content row has Memo6 text. They
                        // are taken from the child table by ParentID equal to the content UID.
                        if (!string.IsNullOrEmpty(taocanMemo6))
                        {

                            DataRow[] drsPeiCai = PackagePeiCaiDt.Select("ParentID='" + drTaoCan["UID"].ToString().Trim() + "'");
                            for (int k = 0; k < drsPeiCai.Count(); k++)
                            {
                                DataRow drTaoCanPeiCai = drsPeiCai[k];

                                string taocanPeicaiDishName = " (配)" + drTaoCanPeiCai["DishName"].ToString().Trim();

                                // A child's quantity is parent count × content count × child
                                // count; for example, 2 × 1 × 3 gives 6.
                                decimal UI_Deposit_Num_Peicai = Convert.ToDecimal(drv["DishNum"].ToString()) * Convert.ToDecimal(drTaoCan["DishNum"].ToString()) * Convert.ToDecimal(drTaoCanPeiCai["DishNum"].ToString());

                                if (GetStrLength(taocanPeicaiDishName) <= orderBeyondPrintLength)
                                {
                                    jieZhangDanText.Append(DanJu.GetPrintLine(FixStringLength(taocanPeicaiDishName, orderBeyondPrintLength) + FixLeftStringLength(GetUnitFormatter(UI_Deposit_Num_Peicai, drTaoCanPeiCai["UnitName"].ToString()) + drTaoCanPeiCai["UnitName"]?.ToString(), numberOfCharsPrinted), 0, int.Parse(param.selDishFont)));
                                }
                                else
                                {
                                    jieZhangDanText.Append(DanJu.GetPrintLine(taocanPeicaiDishName, 0, int.Parse(param.selDishFont)));
                                    jieZhangDanText.Append(DanJu.GetPrintLine(FixStringLength(" ", orderBeyondPrintLength) + FixLeftStringLength(GetUnitFormatter(UI_Deposit_Num_Peicai, drTaoCanPeiCai["UnitName"].ToString()) + drTaoCanPeiCai["UnitName"]?.ToString(), numberOfCharsPrinted), 0, int.Parse(param.selDishFont)));
                                }


                            }




                        }
                    }
                }
            }

        }

    }
}
