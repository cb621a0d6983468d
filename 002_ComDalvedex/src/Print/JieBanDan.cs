/*
 * Builds the full text of a shift-close slip (结班单) for one HisOrderBanCi record, ready for a
 * receipt printer. Construction runs Init, which loads a Param object either from a JSON config
 * string or from separate system-config keys. Generate reads those flags to choose which sections
 * to print, and runs SQL aggregates filtered by the shift's UID. Each section is added to one
 * StringBuilder through the DanJu base helpers, and the slip ends with a cut-page command. Figures
 * computed early in Generate, such as gift money, package difference, type statistics, order
 * totals and member cash amounts, are reused by later sections, so the order of its steps matters.
 */
using Com.Dalvedex.Common;
namespace Com.Dalvedex.Print
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using Com.Dalvedex.Common;
    using Com.Dalvedex.Data;

    /// <summary>
    /// 结班单
    /// </summary>
    public class JieBanDan : DanJu
    {
        /// <summary>
        /// 结班单参数
        /// </summary>
        protected JieBanDan.Param param;

        /// <summary>
        /// 单据标题
        /// </summary>
        protected string danJuName = "结班单";

        /// <summary>
        /// 初始化一个<see cref="JieBanDan"/>类的新实例
        /// </summary>
        public JieBanDan()
        {
            // Init must run here because Generate and the private helpers read param fields
            // without checking for null. A JieBanDan built by any constructor is therefore ready
            // to call Generate.
            this.Init();
        }

        /// <summary>
        /// 初始化一个<see cref="JieBanDan"/>类的新实例
        /// </summary>
        /// <param name="cmd">
        /// 标准数据库访问命令
        /// </param>
        public JieBanDan(IDbCommand cmd) : base(cmd)
        {
            // Same set-up as the parameterless constructor, except the database command is handed
            // to the DanJu base first. Init runs after the base constructor has finished.
            this.Init();
        }

        /// <summary>
        /// 结班单打印参数
        /// </summary>
        /// <value>参数对象</value>
        public JieBanDan.Param ParamObj
        {
            get
            {
                // Returns the live Param instance, not a copy. A caller that changes its fields
                // changes what the next Generate call prints, because Generate reads these fields
                // directly.
                return param;
            }
        }

        /// <summary>
        /// 初始化结班单参数
        /// </summary>
        public void InitParam()
        {
            // Starts from a fresh Param, so any field not assigned below keeps its initializer in
            // the Param class. For example, showDishStatisticsType stays true, titleFont stays 3,
            // and showYongJiaoXianJin, showAllPaymentTotal and showPrintCount stay false.
            param = new JieBanDan.Param();
            string titleShowMode = Settings.GetSystemConfig("DanJuTitleMode", "0");
            // The config value and the internal mode are swapped on purpose to match Generate's
            // branches. Config "1" becomes mode 2, which prints only the store name. Config "2"
            // becomes mode 1, which prints the store name and the slip title. Any other value,
            // including the default "0", becomes mode 0, which prints only the title.
            if (titleShowMode == "1")
            {
                param.titleShowMode = 2;
            }
            else if (titleShowMode == "2")
            {
                param.titleShowMode = 1;
            }
            else
            {
                param.titleShowMode = 0;
            }

            // Each flag is true only when its config value is exactly "1". A missing key falls
            // back to the given default, so these flags start off.
            param.showUseMember = Settings.GetSystemConfig("UseMember", "0") == "1" ? true : false;
            param.showPrintBanCiDetail = Settings.GetSystemConfig("IsPrintBanCiDetail", "0") == "1" ? true : false;
            param.showIfBlind = Settings.GetSystemConfig("IfBlind", "0") == "1" ? true : false;
            param.showFenTanFeiShiShou = Settings.GetSystemConfig("IsFenTanFeiShiShou", "0") == "1" ? true : false;
            param.showPrintBanCiXiaoShou = Settings.GetSystemConfig("IsPrintBanCiXiaoShou", "0") == "1" ? true : false;
            param.showXiaoShouDanTypeMode = Settings.GetSystemConfig("XiaoShouDanTypeMode","0") == "1" ? true : false;
            // Unlike the flags above, this one defaults to "1". Package splitting in the
            // item-sales section is therefore on unless the config sets it to something else.
            param.showXiaoShouDanChaiFenTaoCan = Settings.GetSystemConfig("XiaoShouDanChaiFenTaoCan", "1") == "1" ? true : false;
        }

        /// <summary>
        /// 获取单据参数
        /// </summary>
        /// <returns>
        /// 单据参数
        /// </returns>
        protected virtual string GetDanJuParam()
        {
            // Virtual, so a subclass can supply its own parameter string. An empty result, which
            // is the default when the key is missing, makes Init fall back to InitParam.
            return Settings.GetSystemConfig("JieBanDan", "");
        }

        /// <summary>
        /// 结班单属性初始化
        /// </summary>
        protected void Init()
        {
            // Chooses where the parameters come from. A non-empty JSON string wins, and InitParam
            // is the fallback both for an empty string and for one that throws while parsing.
            string danJuParamString = this.GetDanJuParam();
            if (!string.IsNullOrEmpty(danJuParamString))
            {
                try
                {
                    // The stored string uses '^' wherever JSON needs a double quote, so every '^'
                    // is turned back into '"' before parsing. For example, {^showCanBie^:true}
                    // becomes {"showCanBie":true}.
                    param = JsonTool.Deserialize<JieBanDan.Param>(danJuParamString.Replace('^', '"'));
                }
                catch
                {
                    // Any exception from parsing is swallowed here, and the individual config keys
                    // rebuild param instead. The slip can still print when the stored JSON is
                    // malformed.
                    this.InitParam();
                }
            }
            else
            {
                this.InitParam();
            }
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value">原始值</param>
        /// <returns>转义后的值</returns>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote so the value can sit inside a '...' SQL literal, which is
            // how every query in this class embeds shift and account IDs. For example, ab'c
            // becomes ab''c. A null input is returned as null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 生成结班单内容
        /// </summary>
        /// <param name="banci">班次对象</param>
        /// <param name="sumInfo">银行结算情况统计信息</param>
        /// <param name="paperType">小票纸张规格</param>
        /// <param name="ifZhenDa">结班单纸张是否为76mm</param>
        /// <returns>结班单内容</returns>
        public string Generate(HisOrderBanCi banci, Dictionary<string, object> sumInfo, E_PAPER_TYPE paperType, bool ifZhenDa)
        {
            param.showGroupPurchaseCoupon = object.Equals(param.showGroupPurchaseCoupon, null) || param.showGroupPurchaseCoupon;
            param.showShiShouMoneyGroupPurchaseCoupon = object.Equals(param.showShiShouMoneyGroupPurchaseCoupon, null) || param.showShiShouMoneyGroupPurchaseCoupon;
            // All sections of the slip are appended to this builder in print order, and the
            // builder's text is the return value. The sections are: header, table count, invoices,
            // blind amount, optional detail and item sales, type and statistics-type tables,
            // financial and payment statistics, deposits, takeout, refunds and gifts,
            // re-settlement count, channels, member data, fund summary, cash to hand in,
            // all-payment totals, per-cashier totals, coupon checks and print count.
            StringBuilder strBuilder = new StringBuilder();
            // Mode 1 prints the store name and the title, mode 2 prints only the store name, and
            // any other value prints only the title. Every branch uses param.titleFont for the
            // size and ends with a blank line.
            int titleShowMode = param.titleShowMode;
            if (titleShowMode == 1)
            {
                strBuilder.Append(GetPrintLine(UserManager.StoreName, 1, param.titleFont));
                strBuilder.Append(GetPrintLine("结班单", 1, param.titleFont));
                strBuilder.Append(PrintBlank());
            }
            else if (titleShowMode == 2)
            {
                strBuilder.Append(GetPrintLine(UserManager.StoreName, 1, param.titleFont));
                strBuilder.Append(PrintBlank());
            }
            else
            {
                strBuilder.Append(GetPrintLine("结班单", 1, param.titleFont));
                strBuilder.Append(PrintBlank());
            }

            strBuilder.Append(GetPrintLine("收银员：" + banci.UserName, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            strBuilder.Append(GetPrintLine("班次号：" + banci.BanCiHao, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            // When showCanBie is set, the meal-period name that CanBieHandler returns for the
            // shift's start time is added in brackets. The end-time line below does the same for
            // the end time.
            strBuilder.Append(GetPrintLine("开班时间：" + banci.StartTime.ToString("yyyy-MM-dd HH:mm:ss") + (param.showCanBie? "(" + CanBieHandler.Instance.GetCurrentCanBieByTime(banci.StartTime).CBName + ")":""), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            strBuilder.Append(GetPrintLine("结班时间：" + banci.EndTime.ToString("yyyy-MM-dd HH:mm:ss") + (param.showCanBie ? "(" + CanBieHandler.Instance.GetCurrentCanBieByTime(banci.EndTime).CBName + ")" : ""), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            //桌台数
            string zhuotaiCountSql = "SELECT COUNT(HisOrderZhuoTai.ZhuoTaiID) AS zt, IFNULL(SUM(HisOrderZhuoTai.ZTPeopleNum),0) AS pnum FROM " + " HisOrderZhuoTai with(nolock) INNER JOIN " + "HisOrderInfo with(nolock) ON HisOrderZhuoTai.OrderID = HisOrderInfo.UID " + "WHERE (HisOrderInfo.BanCiHaoID = '" + EscapeSql(banci.UID) + "')";
            List<Dictionary<string, object>> zhuotaiCountList = EntityTool.ToDictionaryList(zhuotaiCountSql);
            if (zhuotaiCountList.Count > 0)
            {
                // Prints the table count followed by 桌 and the people count followed by 人. For
                // example, 5 tables and 18 people print as 桌台人数：5桌 18人.
                strBuilder.Append(GetPrintLine("桌台人数：" + zhuotaiCountList[0]["zt"]?.ToString() + "桌 " + zhuotaiCountList[0]["pnum"]?.ToString() + "人", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            }
            else
            {
                strBuilder.Append(GetPrintLine("桌台人数：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            }
            // Prints the number of this shift's orders with a non-zero invoice amount, and the sum
            // of those amounts to two decimals. For example, 3 invoiced orders totalling 420 print
            // as 已开发票：3单 followed by the formatted 420 and 元.
            if (param.showFPMoney == true) {
                List<Dictionary<string, object>> fapiaoCountList = EntityTool
                    .ToDictionaryList("select count(info.UID) as CS,IFNULL(SUM(info.FaPiaoMoney),0) as " +
                                      "FPTotalMoney from HisOrderInfo info where info.BanCiHaoID='" +
                                      EscapeSql(banci.UID) + "' and info.FaPiaoMoney<>0 ");
                if (fapiaoCountList.Count > 0)
                {
                    strBuilder.Append(GetPrintLine("已开发票：" + fapiaoCountList[0]["CS"]?.ToString() + "单 " + Formatter.DecimalFormatter(Convert.ToDecimal(fapiaoCountList[0]["FPTotalMoney"]), 2) + "元", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                }
                else
                {
                    strBuilder.Append(GetPrintLine("已开发票：0单 0元", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                }
            }
            // In blind-close mode, the amount the cashier typed in is kept in banci.Memo2. It is
            // printed only when the current user lacks the 查看班次明细 right and Memo2 is not blank, so
            // a user who holds that right never sees this line.
            if (param.showIfBlind == true)
            {
                if (!BaseDataHandler.Instance.HasRight(UserManager.CurrentUser, E_SYSTEM_RIGHT.查看班次明细)
                    && !string.IsNullOrWhiteSpace(banci.Memo2))
                {
                    strBuilder.Append(GetPrintLine("自输金额：" + banci.Memo2, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                }
            }
            

            // The per-order detail section needs the flag and at least one table in this shift.
            // The table count is read from the first row of the table-count result above.
            if (param.showPrintBanCiDetail == true && Convert.ToDecimal(zhuotaiCountList[0]["zt"]) > 0)
            {
                strBuilder.Append(this.GenerateJieBanDetail(banci, paperType, ifZhenDa));
            }

            if (param.showPrintBanCiXiaoShou == true)
            {
                // Item sales use the same param instance that Generate reads. Its type-mode and
                // package-split flags choose the query inside GetXiaoShouDishesForBanCi.
                strBuilder.Append(this.GenerateBanCiXiaoShou(banci.UID, paperType, this.param, ifZhenDa));
            }

            // zsAmount is the gift value for the shift: for each dish row with a positive gift
            // quantity, gift quantity times price is added. It is printed under 退赠统计, and when
            // ifDiffAsYouHui is on it is also shown as a deduction in the financial section.
            decimal zsAmount = 0.0M;
            // The query returns table-level dish rows that have refunds or gifts. Package detail
            // rows are not included. Rows with only a refund quantity are skipped by the test
            // below.
            List<Dictionary<string, object>> zsDishList = EntityTool.ToDictionaryList(" SELECT HisOrderZhuoTaiDish.DishTuiCaiNum,HisOrderZhuoTaiDish.DishZengSongNum,HisOrderZhuoTaiDish.DishPrice " + " FROM HisOrderInfo with(nolock) " + " INNER JOIN HisOrderZhuoTai with(nolock) on HisOrderZhuoTai.OrderID=HisOrderInfo.UID " + " INNER JOIN HisOrderZhuoTaiDish with(nolock) on HisOrderZhuoTai.UID=HisOrderZhuoTaiDish.OrderZhuoTaiID " + " WHERE (HisOrderZhuoTaiDish.DishTuiCaiNum>0 or HisOrderZhuoTaiDish.DishZengSongNum>0) and HisOrderInfo.BanCiHaoID ='" + EscapeSql(banci.UID) + "'");
            for (int i = 0; i < zsDishList.Count; i++)
            {
                if (Convert.ToDecimal(zsDishList[i]["DishZengSongNum"]) > 0.0M)
                {
                    // The running total goes through GetMoneyFormatter after every addition. For
                    // example, 2 gifts at 18 and then 1 at 5.5 give 36 and then 41.5.
                    zsAmount = Formatter.GetMoneyFormatter(zsAmount + Convert.ToDecimal(zsDishList[i]["DishZengSongNum"]) * Convert.ToDecimal(zsDishList[i]["DishPrice"]));
                }
            }

            // When this config key is "1", package price differences and gifts are counted as
            // discounts. This replaces both statistics queries, switches 应收 to the type-table
            // total, and adds the 套餐优惠 and 赠送 lines to the financial total.
            bool ifDiffAsYouHui = Settings.GetSystemConfig("IsZsAndPackageDifferenceShowAsYouHui", "0") == "1" ? true : false;
            decimal packageDisAmount2 = 0;
            if(ifDiffAsYouHui == true)
            {
                // The zhuotaiCountSql variable is reused only to hold this new query text; the
                // table count it held earlier has already run. For each valid package line and its
                // valid detail rows, the query adds up the detail's charged money minus package
                // quantity times detail quantity times detail price. For example, a package
                // ordered 2 times with 1 item priced 10 and charged 16 gives 16 − 20 = −4.
                zhuotaiCountSql = " select IFNULL(sum(detail.DishTotalMoney-dish.DishNum*detail.DishNum*detail.DishPrice),0) as packageDiscountAmount " +
                                  " from HisOrderInfo with(nolock) " +
                                  " inner join HisOrderZhuoTaiDish dish with(nolock) on dish.OrderID=HisOrderInfo.UID " +
                                  " inner join HisOrderPackageDishDetail detail with(nolock) on dish.UID=detail.OrderZhuoTaiDishID " +
                                  " where dish.IsPackage=1 and dish.DishStatusID =1 and detail.DishStatusID =1 and detail.OrderID in (select uid from HisOrderInfo where bancihaoid = '"+ EscapeSql(banci.UID) + "') ";
                // The scalar result is converted to decimal and kept in packageDisAmount2. It is
                // used in the financial section only when ifDiffAsYouHui is on, where it is added
                // to the total as it stands, so a negative difference lowers the total.
                packageDisAmount2 = Formatter.GetMoneyFormatter(Convert.ToDecimal(DataManager.Instance.ExecuteScalar(zhuotaiCountSql)));
            }          

            // The default type statistics: a UNION of non-package dish rows and package detail
            // rows for this shift, grouped by type name and print order. totalMoney is the sum of
            // charged money, and num is ordered quantity plus gifted quantity. Each row carries
            // its own UID, so UNION only removes exact duplicates. A dish with no matching type
            // gets an empty PrintOrder.
            string dishTypeStatisticsSql = "SELECT IFNULL(sum(DishTotalMoney),0) as totalMoney,IFNULL(sum(DishPaidMoney),0) as totalPaid,TypeName,sum(num) as num " +
                        "FROM (" +
                        "SELECT HisOrderZhuoTaiDish.UID,HisOrderZhuoTaiDish.DishTotalMoney,HisOrderZhuoTaiDish.DishPaidMoney," +
                        "(HisOrderZhuoTaiDish.DishNum + HisOrderZhuoTaiDish.DishZengSongNum) as num," +
                        "HisOrderZhuoTaiDish.DishZengSongNum * HisOrderZhuoTaiDish.DishPrice as DishZengSongMoney," +
                        "HisOrderZhuoTaiDish.DishTypeName as TypeName,IFNULL(BaseDishType.PrintOrder,'') PrintOrder "+
                        "from HisOrderZhuoTaiDish " +
                        " LEFT JOIN BaseDishType ON HisOrderZhuoTaiDish.DishTypeID = BaseDishType.UID " +
                        " WHERE HisOrderZhuoTaiDish.IsPackage <> 1 AND HisOrderZhuoTaiDish.OrderID in (select uid from HisOrderInfo where bancihaoid = '" + EscapeSql(banci.UID) + "') " +
                        " UNION " +
                        "SELECT HisOrderPackageDishDetail.UID,HisOrderPackageDishDetail.DishTotalMoney,HisOrderPackageDishDetail.DishPaidMoney," +
                        "(HisOrderPackageDishDetail.DishNum + HisOrderPackageDishDetail.DishZengSongNum) as num,"+
                        "HisOrderPackageDishDetail.DishZengSongNum * HisOrderPackageDishDetail.DishPrice as DishZengSongMoney," +
                        "HisOrderPackageDishDetail.DishTypeName as TypeName,IFNULL(BaseDishType.PrintOrder,'') PrintOrder " +
                        "from HisOrderPackageDishDetail " +
                        " LEFT JOIN BaseDishType ON HisOrderPackageDishDetail.DishTypeID = BaseDishType.UID "+
                        " WHERE  HisOrderPackageDishDetail.OrderID in (select uid from HisOrderInfo where bancihaoid = '" + EscapeSql(banci.UID) + "') "+
                        " ) as t " +
                        " GROUP BY TypeName,PrintOrder ORDER BY PrintOrder";
            // In apportioned non-received mode, the same query is used but totalMoney sums
            // FenTanDishPaidMoney instead of DishTotalMoney. The type table then shows each type's
            // apportioned paid share.
            if(param.showFenTanFeiShiShou == true)
            {
                dishTypeStatisticsSql = "SELECT IFNULL(sum(FenTanDishPaidMoney),0) as totalMoney,IFNULL(sum(DishPaidMoney),0) as totalPaid,TypeName,sum(num) as num " +
                        "FROM (" +
                        "SELECT HisOrderZhuoTaiDish.UID,HisOrderZhuoTaiDish.FenTanDishPaidMoney,HisOrderZhuoTaiDish.DishPaidMoney," +
                        "(HisOrderZhuoTaiDish.DishNum + HisOrderZhuoTaiDish.DishZengSongNum) as num," +
                        "HisOrderZhuoTaiDish.DishZengSongNum * HisOrderZhuoTaiDish.DishPrice as DishZengSongMoney," +
                        "HisOrderZhuoTaiDish.DishTypeName as TypeName,IFNULL(BaseDishType.PrintOrder,'') PrintOrder " +
                        "from HisOrderZhuoTaiDish " +
                        " LEFT JOIN BaseDishType ON HisOrderZhuoTaiDish.DishTypeID = BaseDishType.UID " +
                        " WHERE HisOrderZhuoTaiDish.IsPackage <> 1 AND HisOrderZhuoTaiDish.OrderID in (select uid from HisOrderInfo where bancihaoid = '" + EscapeSql(banci.UID) + "') " +
                        " UNION " +
                        "SELECT HisOrderPackageDishDetail.UID,HisOrderPackageDishDetail.FenTanDishPaidMoney,HisOrderPackageDishDetail.DishPaidMoney," +
                        "(HisOrderPackageDishDetail.DishNum + HisOrderPackageDishDetail.DishZengSongNum) as num," +
                        "HisOrderPackageDishDetail.DishZengSongNum * HisOrderPackageDishDetail.DishPrice as DishZengSongMoney," +
                        "HisOrderPackageDishDetail.DishTypeName as TypeName,IFNULL(BaseDishType.PrintOrder,'') PrintOrder " +
                        "from HisOrderPackageDishDetail " +
                        " LEFT JOIN BaseDishType ON HisOrderPackageDishDetail.DishTypeID = BaseDishType.UID " +
                        " WHERE  HisOrderPackageDishDetail.OrderID in (select uid from HisOrderInfo where bancihaoid = '" + EscapeSql(banci.UID) + "') " +
                        " ) as t " +
                        " GROUP BY TypeName,PrintOrder ORDER BY PrintOrder";
            }
            // This variant overrides both queries above whenever ifDiffAsYouHui is on. It is a
            // UNION ALL of three parts: non-package dishes at their charged money, package details
            // at list value (package quantity × detail quantity × detail price), and gifted dishes
            // at gift quantity × price. Types that cannot be found are shown as '无'. The totals
            // therefore include the package differences and gifts, which the financial section
            // then takes off again as discounts.
            if (ifDiffAsYouHui == true)
            {
                dishTypeStatisticsSql = " SELECT S.UID, S.TypeName, SUM(S.M) as totalMoney,SUM(num) as num FROM " +
                        "(" +
                        " select IFNULL(dtype.UID, '') UID,IFNULL(dtype.TypeName, '无') as TypeName,sum(dish.DishNum + dish.DishZengSongNum) as num,IFNULL(dtype.PrintOrder,'') as PrintOrder,SUM(dish.DishTotalMoney) as M " +
                        "  from HisOrderInfo info " +
                        "  inner join HisOrderZhuoTaiDish dish on info.UID=dish.OrderID " +
                        "  left join BaseDishType dtype on dtype.UID=dish.DishTypeID " +
                        " WHERE dish.IsPackage <> 1 AND dish.OrderID in (select uid from HisOrderInfo where bancihaoid = '" + EscapeSql(banci.UID) + "') " +
                        " GROUP BY dtype.UID, dtype.TypeName,dtype.PrintOrder " +
                        " union all " +
                        " select IFNULL(dtype.UID, '') UID,IFNULL(dtype.TypeName, '无') as TypeName,sum(dish.DishNum + dish.DishZengSongNum) as num,IFNULL(dtype.PrintOrder,'') as PrintOrder,SUM(dish.DishNum* detail.DishNum*detail.DishPrice) as M " +
                        "  from HisOrderInfo info " +
                        "  inner join HisOrderZhuoTaiDish dish on info.UID=dish.OrderID " +
                        "  inner join HisOrderPackageDishDetail detail on detail.OrderZhuoTaiDishID=dish.UID " +
                        "  left join BaseDishType dtype on dtype.UID=detail.DishTypeID " +
                        " WHERE dish.IsPackage=1 and detail.OrderID in (select uid from HisOrderInfo where bancihaoid = '" + EscapeSql(banci.UID) + "') " +
                        " GROUP BY dtype.UID, dtype.TypeName,dtype.PrintOrder " +
                        " union all " +
                        " select IFNULL(dtype.UID, '') UID,IFNULL(dtype.TypeName, '无') as TypeName,sum(dish.DishNum + dish.DishZengSongNum) as num,IFNULL(dtype.PrintOrder,'') as PrintOrder,SUM(dish.DishZengSongNum * dish.DishPrice) as M " +
                        "  from HisOrderInfo info " +
                        "  inner join HisOrderZhuoTaiDish dish on info.UID=dish.OrderID " +
                        "  left join BaseDishType dtype on dtype.UID=dish.DishTypeID " +
                        " WHERE dish.DishZengSongNum>0 AND dish.OrderID in (select uid from HisOrderInfo where bancihaoid = '" + EscapeSql(banci.UID) + "') " +
                        " GROUP BY dtype.UID, dtype.TypeName,dtype.PrintOrder " +
                        " ) S" +
                        " GROUP BY S.UID, S.TypeName,S.PrintOrder " +
                        " ORDER BY S.PrintOrder ";
            }

            // This list is read twice: once for the type table below, and again in the financial
            // section, where its totalMoney values are summed as 应收 when ifDiffAsYouHui is on.
            List<Dictionary<string, object>> dishTypeStatisticsList = EntityTool.ToDictionaryList(dishTypeStatisticsSql);

            // The same column widths and header are used for both the type table and the
            // statistics-type table.
            JieBanDan.TitleModel titleModel = GetPrintTextForJieBanDan(paperType, ifZhenDa);
            if (param.showDishStatisticsType == true)
            {
                strBuilder.Append(PrintBlank());
                strBuilder.Append(GetPrintLine("类型统计：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                strBuilder.Append(GetPrintLine(titleModel.Title, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                decimal totalMoney = 0;
                for (int i = 0; i < dishTypeStatisticsList.Count; i++)
                {
                    Dictionary<string, object> dishTypeRow = dishTypeStatisticsList[i];
                    // The quantity is passed through GetFormattedNum with 3 places before
                    // printing. Column 2 is right-aligned to SecondColumn width and column 3 to
                    // ThirdColumn width.
                    decimal dishNum = Formatter.GetFormattedNum(Convert.ToDecimal(dishTypeRow["num"]), 3);
                    string tName = dishTypeRow["TypeName"].ToString();
                    // A name that fits in FirstColumn shares a line with its numbers. A longer
                    // name gets its own line, and the numbers go on the next line after a blank
                    // first column. For example, with FirstColumn 12 on 58mm paper, a 16-unit name
                    // wraps this way.
                    if (this.GetStrLength(tName, 1) <= titleModel.FirstColumn)
                    {
                        string nameAndFiguresLine = this.FixStringLength(tName, titleModel.FirstColumn) + this.FixLeftStringLength(Formatter.DecimalFormatter(dishNum), titleModel.SecondColumn) + this.FixLeftStringLength(Formatter.DecimalFormatter(Convert.ToDecimal(dishTypeRow["totalMoney"])), titleModel.ThirdColumn);
                        strBuilder.Append(GetPrintLine(nameAndFiguresLine, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    }
                    else
                    {
                        strBuilder.Append(GetPrintLine(tName, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        string figuresLine = this.FixStringLength(" ", titleModel.FirstColumn) + this.FixLeftStringLength(Formatter.DecimalFormatter(dishNum), titleModel.SecondColumn) + this.FixLeftStringLength(Formatter.DecimalFormatter(Convert.ToDecimal(dishTypeRow["totalMoney"])), titleModel.ThirdColumn);
                        strBuilder.Append(GetPrintLine(figuresLine, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    }

                    // The total adds the raw totalMoney values rather than the formatted text. It
                    // is printed after the loop as a double-height, right-aligned 合计 line padded
                    // to 10.
                    totalMoney = totalMoney + Convert.ToDecimal(dishTypeRow["totalMoney"]);
                }
                strBuilder.Append(GetPrintLine("合计：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(totalMoney), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
            }
           

            // Works like the type query, but groups by the statistics type of each dish in
            // BaseDish. The inner join to BaseDish drops sold rows whose dish ID has no BaseDish
            // record. A dish with no statistics type is shown as '无品项统计类型' with code '9999', and
            // the rows are ordered by StatisticsCode.
            string dishStatisticTypeStatisticsSql = "SELECT IFNULL(sum(DishTotalMoney),0) as totalMoney,IFNULL(sum(DishPaidMoney),0) as totalPaid,StatisticsName,sum(num) as num " +
                        "FROM (" +
                        "SELECT HisOrderZhuoTaiDish.UID,HisOrderZhuoTaiDish.DishTotalMoney,HisOrderZhuoTaiDish.DishPaidMoney," +
                        "(HisOrderZhuoTaiDish.DishNum + HisOrderZhuoTaiDish.DishZengSongNum) as num," +
                        "HisOrderZhuoTaiDish.DishZengSongNum * HisOrderZhuoTaiDish.DishPrice as DishZengSongMoney," +
                        "IFNULL(BaseDishStatisticsType.StatisticsName,'无品项统计类型') StatisticsName,IFNULL(BaseDishStatisticsType.StatisticsCode,'9999') StatisticsCode "+
                        "from HisOrderZhuoTaiDish " +
                        "INNER JOIN BaseDish ON BaseDish.UID = HisOrderZhuoTaiDish.DishID "+
                        " LEFT JOIN BaseDishStatisticsType ON BaseDish.StatisticsTypeID = BaseDishStatisticsType.UID " +
                        " WHERE HisOrderZhuoTaiDish.IsPackage <> 1 AND HisOrderZhuoTaiDish.OrderID in (select uid from HisOrderInfo where bancihaoid = '" + EscapeSql(banci.UID) + "') " +
                        " UNION " +
                        "SELECT HisOrderPackageDishDetail.UID,HisOrderPackageDishDetail.DishTotalMoney,HisOrderPackageDishDetail.DishPaidMoney," +
                        "(HisOrderPackageDishDetail.DishNum + HisOrderPackageDishDetail.DishZengSongNum) as num," +
                        "HisOrderPackageDishDetail.DishZengSongNum * HisOrderPackageDishDetail.DishPrice as DishZengSongMoney," +
                        "IFNULL(BaseDishStatisticsType.StatisticsName,'无品项统计类型') StatisticsName,IFNULL(BaseDishStatisticsType.StatisticsCode,'9999') StatisticsCode " +
                        "from HisOrderPackageDishDetail " +
                        "INNER JOIN BaseDish ON BaseDish.UID = HisOrderPackageDishDetail.DishID " +
                        " LEFT JOIN BaseDishStatisticsType ON BaseDish.StatisticsTypeID = BaseDishStatisticsType.UID " +
                        " WHERE  HisOrderPackageDishDetail.OrderID in (select uid from HisOrderInfo where bancihaoid = '" + EscapeSql(banci.UID) + "') " +
                        " ) as t " +
                        " GROUP BY StatisticsName,StatisticsCode ORDER BY StatisticsCode";

            // Same swap as for the type table: in apportioned mode, totalMoney comes from
            // FenTanDishPaidMoney.
            if (param.showFenTanFeiShiShou == true)
            {
                dishStatisticTypeStatisticsSql = "SELECT IFNULL(sum(FenTanDishPaidMoney),0) as totalMoney,IFNULL(sum(DishPaidMoney),0) as totalPaid,StatisticsName,sum(num) as num " +
                        "FROM (" +
                        "SELECT HisOrderZhuoTaiDish.UID,HisOrderZhuoTaiDish.FenTanDishPaidMoney,HisOrderZhuoTaiDish.DishPaidMoney," +
                        "(HisOrderZhuoTaiDish.DishNum + HisOrderZhuoTaiDish.DishZengSongNum) as num," +
                        "HisOrderZhuoTaiDish.DishZengSongNum * HisOrderZhuoTaiDish.DishPrice as DishZengSongMoney," +
                        "IFNULL(BaseDishStatisticsType.StatisticsName,'无品项统计类型') StatisticsName,IFNULL(BaseDishStatisticsType.StatisticsCode,'9999') StatisticsCode " +
                        "from HisOrderZhuoTaiDish " +
                        "INNER JOIN BaseDish ON BaseDish.UID = HisOrderZhuoTaiDish.DishID " +
                        " LEFT JOIN BaseDishStatisticsType ON BaseDish.StatisticsTypeID = BaseDishStatisticsType.UID " +
                        " WHERE HisOrderZhuoTaiDish.IsPackage <> 1 AND HisOrderZhuoTaiDish.OrderID in (select uid from HisOrderInfo where bancihaoid = '" + EscapeSql(banci.UID) + "') " +
                        " UNION " +
                        "SELECT HisOrderPackageDishDetail.UID,HisOrderPackageDishDetail.FenTanDishPaidMoney,HisOrderPackageDishDetail.DishPaidMoney," +
                        "(HisOrderPackageDishDetail.DishNum + HisOrderPackageDishDetail.DishZengSongNum) as num," +
                        "HisOrderPackageDishDetail.DishZengSongNum * HisOrderPackageDishDetail.DishPrice as DishZengSongMoney," +
                        "IFNULL(BaseDishStatisticsType.StatisticsName,'无品项统计类型') StatisticsName,IFNULL(BaseDishStatisticsType.StatisticsCode,'9999') StatisticsCode " +
                        "from HisOrderPackageDishDetail " +
                        "INNER JOIN BaseDish ON BaseDish.UID = HisOrderPackageDishDetail.DishID " +
                        " LEFT JOIN BaseDishStatisticsType ON BaseDish.StatisticsTypeID = BaseDishStatisticsType.UID " +
                        " WHERE  HisOrderPackageDishDetail.OrderID in (select uid from HisOrderInfo where bancihaoid = '" + EscapeSql(banci.UID) + "') " +
                        " ) as t " +
                        " GROUP BY StatisticsName,StatisticsCode ORDER BY StatisticsCode";
            }

            if (ifDiffAsYouHui == true)
            {
                // As with dishTypeStatisticsSql, this override replaces the apportioned variant whenever
                // ifDiffAsYouHui is on.
                dishStatisticTypeStatisticsSql = " SELECT S.UID, S.Name as StatisticsName, SUM(S.M) as totalMoney,SUM(num) as num FROM " +
                        "(" +
                        " select IFNULL(statis.UID, '') UID,IFNULL(statis.StatisticsName, '无品项统计类型') Name,sum(dish.DishNum + dish.DishZengSongNum) as num,statis.StatisticsCode,SUM(dish.DishTotalMoney) as M " +
                        "  from HisOrderInfo info " +
                        "  inner join HisOrderZhuoTaiDish dish on info.UID=dish.OrderID " +
                        "  inner join BaseDish bdish on bdish.UID=dish.DishID " +
                        "  left join BaseDishStatisticsType statis on statis.UID=bdish.StatisticsTypeID " +
                        " WHERE dish.IsPackage <> 1 AND dish.OrderID in (select uid from HisOrderInfo where bancihaoid = '" + EscapeSql(banci.UID) + "') " +
                        " GROUP BY statis.UID, statis.StatisticsName,statis.StatisticsCode " +
                        " union all " +
                        " select IFNULL(statis.UID, '') UID,IFNULL(statis.StatisticsName, '无品项统计类型') Name,sum(dish.DishNum + dish.DishZengSongNum) as num,statis.StatisticsCode, " +
                        " SUM(dish.DishNum* detail.DishNum*detail.DishPrice) as M " +
                        "  from HisOrderInfo info " +
                        "  inner join HisOrderZhuoTaiDish dish on info.UID=dish.OrderID " +
                        "  inner join HisOrderPackageDishDetail detail on detail.OrderZhuoTaiDishID=dish.UID " +
                        "  inner join BaseDish bdish on bdish.UID=detail.DishID " +
                        "  left join BaseDishStatisticsType statis on statis.UID=bdish.StatisticsTypeID " +
                        " WHERE dish.IsPackage=1 and detail.OrderID in (select uid from HisOrderInfo where bancihaoid = '" + EscapeSql(banci.UID) + "') " +
                        " GROUP BY statis.UID, statis.StatisticsName,statis.StatisticsCode " +
                        " union all " +
                        " select IFNULL(statis.UID, '') UID,IFNULL(statis.StatisticsName, '无品项统计类型') Name,sum(dish.DishNum + dish.DishZengSongNum) as num,statis.StatisticsCode, " +
                        " SUM(dish.DishZengSongNum * dish.DishPrice) as M" +
                        "  from HisOrderInfo info " +
                        "  inner join HisOrderZhuoTaiDish dish on info.UID=dish.OrderID " +
                        "  inner join BaseDish bdish on bdish.UID=dish.DishID " +
                        "  left join BaseDishStatisticsType statis on statis.UID=bdish.StatisticsTypeID " +
                        "WHERE dish.DishZengSongNum>0 AND dish.OrderID in (select uid from HisOrderInfo where bancihaoid = '" + EscapeSql(banci.UID) + "') " +
                        " GROUP BY statis.UID, statis.StatisticsName,statis.StatisticsCode " +
                        " ) S" +
                        " GROUP BY S.UID, S.Name,S.StatisticsCode " +
                        " ORDER BY S.StatisticsCode ";
            }

            // Runs whichever of the three statistics-type queries was chosen. The list is used
            // only by the statistics-type table below.
            List<Dictionary<string, object>> dishStatisticTypeStatisticsList = EntityTool.ToDictionaryList(dishStatisticTypeStatisticsSql);

            // By default the final "s" column is OrderShiJiMoney. It is swapped for the
            // apportioned received money below, but only when the statistics-type section is
            // printed and apportioned non-received mode is on.
            string youHuiTotalsSql = "select IFNULL(sum(OrderZheKouMoney),0) as z,IFNULL(sum(OrderYouMianMoney),0) as y,IFNULL(sum(OrderMoLingMoney),0) as ml,IFNULL(sum(OrderYuanShiMoney),0) as ys,IFNULL(sum(OrderShiJiMoney),0) as s from HisOrderInfo " +
                        " where  bancihaoid = '" + EscapeSql(banci.UID) + "'";

            
            // Same two-line wrapping and totalling as the type table, using the same titleModel
            // widths. This block is also the only place where the order-totals query is switched
            // to apportioned received money.
            if (param.showStatisticsType == true)
            {
                strBuilder.Append(PrintBlank());
                strBuilder.Append(GetPrintLine("统计类型统计：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                strBuilder.Append(GetPrintLine(titleModel.Title, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                decimal totalMoney = 0;
                for (int i = 0; i < dishStatisticTypeStatisticsList.Count; i++)
                {
                    Dictionary<string, object> statisticsTypeRow = dishStatisticTypeStatisticsList[i];
                    decimal dishNum = Formatter.GetFormattedNum(Convert.ToDecimal(statisticsTypeRow["num"]), 3);
                    string tName = statisticsTypeRow["StatisticsName"].ToString();
                    if (this.GetStrLength(tName, 1) <= titleModel.FirstColumn)
                    {
                        string nameAndFiguresLine = this.FixStringLength(tName, titleModel.FirstColumn) + this.FixLeftStringLength(Formatter.DecimalFormatter(dishNum), titleModel.SecondColumn) + this.FixLeftStringLength(Formatter.DecimalFormatter(Convert.ToDecimal(statisticsTypeRow["totalMoney"])), titleModel.ThirdColumn);
                        strBuilder.Append(GetPrintLine(nameAndFiguresLine, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    }
                    else
                    {
                        strBuilder.Append(GetPrintLine(tName, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        string figuresLine = this.FixStringLength(" ", titleModel.FirstColumn) + this.FixLeftStringLength(Formatter.DecimalFormatter(dishNum), titleModel.SecondColumn) + this.FixLeftStringLength(Formatter.DecimalFormatter(Convert.ToDecimal(statisticsTypeRow["totalMoney"])), titleModel.ThirdColumn);
                        strBuilder.Append(GetPrintLine(figuresLine, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    }

                    totalMoney = totalMoney + Convert.ToDecimal(statisticsTypeRow["totalMoney"]);
                }
                strBuilder.Append(GetPrintLine("合计：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(totalMoney), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));

                if (param.showFenTanFeiShiShou == true)
                {
                    youHuiTotalsSql = "select IFNULL(sum(OrderZheKouMoney),0) as z,IFNULL(sum(OrderYouMianMoney),0) as y,IFNULL(sum(OrderMoLingMoney),0) as ml,IFNULL(sum(OrderYuanShiMoney),0) as ys,IFNULL(sum(OrderFenTanShiShouMoney),0) as s from HisOrderInfo " +
                             " where  bancihaoid = '" + EscapeSql(banci.UID) + "'";
                }
            }

            // One aggregate row for the shift: z is discount, y is exemption, ml is rounding-off,
            // ys is the original amount, and s is actual or apportioned received money. It runs
            // even when the financial section is off, and that section reads only row 0.
            List<Dictionary<string, object>> youHuiTotals = EntityTool.ToDictionaryList(youHuiTotalsSql);

            // 应收 is the stored original total, or, with ifDiffAsYouHui, the sum of the type
            // table's totalMoney values. The deduction lines that follow are printed with their
            // sign flipped, so a positive discount shows as a negative amount.
            if (param.showFinancialStatistics == true)
            {
                strBuilder.Append(PrintBlank());
                strBuilder.Append(GetPrintLine("财务统计：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                decimal yingShou = 0;
                if (ifDiffAsYouHui == true)
                {
                    for (int i = 0; i < dishTypeStatisticsList.Count; i++)
                    {
                        Dictionary<string, object> dishTypeRow = dishTypeStatisticsList[i];
                        yingShou += Convert.ToDecimal(dishTypeRow["totalMoney"]);
                    }
                    strBuilder.Append(GetPrintLine("应收：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(yingShou), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                }
                else
                {
                    strBuilder.Append(GetPrintLine("应收：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(youHuiTotals[0]["ys"])), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                }
                if(param.showFenTanFeiShiShou == true)
                {
                    // In apportioned mode, the non-received payment lines are printed right under
                    // 应收. With isFenTan set, WriteJieSuanInfoForJieBan leaves out its heading and
                    // subtotal and negates each amount, so the lines read as deductions.
                    strBuilder.Append(this.WriteJieSuanInfoForJieBan(false, banci.UID, param.showYHQType, paperType,true));//此时的非实收为分摊非实收

                }
                // The exemption line appears only when the sum is non-zero.
                if (Convert.ToDecimal(youHuiTotals[0]["y"]) != 0)
                {
                    strBuilder.Append(GetPrintLine("优免：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(-Convert.ToDecimal(youHuiTotals[0]["y"])), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                }

                // A positive ml is printed negated as 抹零. A negative ml is labelled 四舍五入 and,
                // after negation, prints as a positive amount. For example, ml of −0.3 prints 0.3.
                // Zero prints nothing.
                if (Convert.ToDecimal(youHuiTotals[0]["ml"]) > 0)
                {
                    strBuilder.Append(GetPrintLine("抹零：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(-Convert.ToDecimal(youHuiTotals[0]["ml"])), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                }
                else if (Convert.ToDecimal(youHuiTotals[0]["ml"]) < 0)
                {
                    strBuilder.Append(GetPrintLine("四舍五入：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(-Convert.ToDecimal(youHuiTotals[0]["ml"])), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                }
                // The discount line is printed even when the sum is zero, unlike the exemption and
                // rounding lines.
                strBuilder.Append(GetPrintLine("折扣：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(-Convert.ToDecimal(youHuiTotals[0]["z"])), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));

                // The package-difference and gift lines appear only in ifDiffAsYouHui mode and
                // only when non-zero. Gifts print negated, while packageDisAmount2 prints as it
                // stands.
                if (ifDiffAsYouHui == true)
                {
                    if (packageDisAmount2 != 0)
                    {
                        strBuilder.Append(GetPrintLine("套餐优惠：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(packageDisAmount2), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    }
                    if (zsAmount != 0)
                    {
                        strBuilder.Append(GetPrintLine("赠送：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(-zsAmount), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    }
                }
                if (ifDiffAsYouHui == true)
                {
                    // The total is yingShou − y − ml − z + packageDisAmount2 − zsAmount. For
                    // example, 200 − 10 − 0.5 − 20 + (−4) − 15 = 150.5.
                    strBuilder.Append(GetPrintLine("合计：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(yingShou - Convert.ToDecimal(youHuiTotals[0]["y"]) - Convert.ToDecimal(youHuiTotals[0]["ml"]) - Convert.ToDecimal(youHuiTotals[0]["z"]) + packageDisAmount2 - zsAmount), 10, E_DANJU_FONT_SIZE.两倍高), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                }
                else
                {
                    // Without ifDiffAsYouHui, the total is the stored actual money, or the
                    // apportioned received money if youHuiTotalsSql was swapped above.
                    strBuilder.Append(GetPrintLine("合计：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(youHuiTotals[0]["s"])), 10, E_DANJU_FONT_SIZE.两倍高), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                }

                
            }

            // In apportioned mode, only received accounts are listed, with no heading or subtotal,
            // and the total sums only accounts whose IfShiShou is 1. Otherwise the received block
            // and the non-received block are each printed with a heading and subtotal, and the
            // total sums every valid settlement.
            if (param.showPayMentStatistics == true)
            {
                strBuilder.Append(PrintBlank());
                strBuilder.Append(GetPrintLine("付款方式统计：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                string goodSql;
                if (param.showFenTanFeiShiShou == true)
                {
                    strBuilder.Append(this.WriteJieSuanInfoForJieBan(true, banci.UID, param.showYHQType, paperType, true));
                    goodSql = "SELECT  IFNULL(SUM(HisOrderJieSuan.ShiShouMoney),0) AS totalMoney,Count(HisOrderJieSuan.CWKMID) AS c FROM " +
                           "  HisOrderJieSuan INNER JOIN HisOrderInfo ON HisOrderJieSuan.OrderID = HisOrderInfo.UID " +
                           "INNER JOIN BaseCaiWuKeMu ON HisOrderJieSuan.CWKMID = BaseCaiWuKeMu.UID " +
                           " WHERE HisOrderJieSuan.IsValid = 1 AND HisOrderInfo.BanCiHaoID = '" + EscapeSql(banci.UID) +
                           "' AND BaseCaiWuKeMu.IfShiShou = 1";
                }
                else
                {
                    strBuilder.Append(this.WriteJieSuanInfoForJieBan(true, banci.UID, param.showYHQType, paperType));
                    strBuilder.Append(PrintBlank());
                    strBuilder.Append(this.WriteJieSuanInfoForJieBan(false, banci.UID, param.showYHQType, paperType));
                    goodSql = "SELECT  IFNULL(SUM(HisOrderJieSuan.ShiShouMoney),0) AS totalMoney FROM " +
                           "  HisOrderJieSuan INNER JOIN HisOrderInfo ON HisOrderJieSuan.OrderID = HisOrderInfo.UID " +
                           " WHERE HisOrderJieSuan.IsValid = 1 AND HisOrderInfo.BanCiHaoID = '" + EscapeSql(banci.UID) + "'";
                }
                
                // ExecuteScalar returns the single total column. Both query texts wrap the sum in
                // IFNULL, so a shift with no settlements gives 0.
                decimal sumMoney = Convert.ToDecimal(DataManager.Instance.ExecuteScalar(goodSql));
                strBuilder.Append(GetPrintLine("合计：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(sumMoney), 10, E_DANJU_FONT_SIZE.两倍高), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                strBuilder.Append(PrintBlank());
            }

            //统计储值卡押金结算信息
            try
            {
                // Deposit money paid on this shift's orders, plus each refund against those
                // deposits as a negative row. A refund with BackType 1 keeps the deposit's account
                // name, and any other refund is labelled '现金'. Rows are joined back to the
                // deposit's account for DisplayOrder, grouped by name, and summed.
                List<Dictionary<string,object>> depositList = EntityTool.ToDictionaryList(" select IFNULL(SUM(t.TotalMoney),0) as TotalMoney,t.CWKMName " +
                                                                                          " from (" +
                                                                                          " select sd.PayMoney as TotalMoney, sd.CWKMName,sd.CWKMUID " +
                                                                                          " from StoreDeposit sd " +
                                                                                          " inner join HisOrderInfo info on sd.OrderID=info.UID " +
                                                                                          " where info.BanCiHaoID ='" + EscapeSql(banci.UID) + "' " +
                                                                                          " union all " +
                                                                                          " select -sdb.BackMoney as TotalMoney,case when sdb.BackType=1 then sd.CWKMName else '现金' end as CWKMName,sd.CWKMUID " +
                                                                                          " from StoreDeposit sd " +
                                                                                          " inner join StoreDepositBackIdea sdb on sd.UID=sdb.DepositUID " +
                                                                                          " inner join HisOrderInfo info on sd.OrderID = info.UID " +
                                                                                          " where info.BanCiHaoID = '" + EscapeSql(banci.UID) + "' " +
                                                                                          " ) t " +
                                                                                          " inner join BaseCaiWuKeMu cwkm on cwkm.UID=t.CWKMUID " +
                                                                                          " group by t.CWKMName,cwkm.DisplayOrder " +
                                                                                          " order by cwkm.DisplayOrder ");
                decimal depositSumMoney = 0.0M;
                decimal depositSumMoneyXj = 0.0M;
                string tempStr = "";
                // Rows named 现金 are added to a separate cash sum and printed once after the
                // heading. Other accounts are appended as they are read. Every row also adds to
                // the net deposit total.
                for (int i = 0 ; i < depositList.Count; i++)
                {
                    if (depositList[i]["CWKMName"].ToString() == "现金")
                    {
                        depositSumMoneyXj += Convert.ToDecimal(depositList[i]["TotalMoney"]);
                    }
                    else
                    {
                        strBuilder.Append(GetPrintLine(depositList[i]["CWKMName"]?.ToString() + ":" + Formatter.DecimalMoneyFormatter(Convert.ToDecimal(depositList[i]["TotalMoney"])),E_DANJU_ALIGN.居右,E_DANJU_FONT_SIZE.正常大小));
                    }
                    depositSumMoney += Convert.ToDecimal(depositList[i]["TotalMoney"]);
                }
                // The heading, cash line and total appear only when the net deposit total is
                // non-zero. Deposits fully refunded within the shift therefore print no heading.
                if (depositSumMoney != 0.0M)
                {
                    strBuilder.Append(PrintBlank());
                    strBuilder.Append(GetPrintLine("押金净收入：",E_DANJU_ALIGN.居左,E_DANJU_FONT_SIZE.正常大小));
                    if (depositSumMoneyXj != 0.0M)
                    {
                        strBuilder.Append(GetPrintLine("现金：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(depositSumMoneyXj),10, E_DANJU_FONT_SIZE.正常大小),E_DANJU_ALIGN.居右,E_DANJU_FONT_SIZE.正常大小));
                    }
                    strBuilder.Append( tempStr);
                    strBuilder.Append(GetPrintLine("合计：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(depositSumMoney),10, E_DANJU_FONT_SIZE.两倍高),E_DANJU_ALIGN.居右,E_DANJU_FONT_SIZE.两倍高));
                    strBuilder.Append(PrintBlank());
                }
            }
            catch(Exception e)
            {
                // A failure anywhere in the deposit block is logged and skipped, and generation
                // goes on. Lines already appended before the failure stay in the output.
                Log.WriteLog("JieBanDan Generate():" + e.ToString());
            }

            //统计外卖结算信息
            if (param.showWaiMai == true)
            {
                // Valid settlements of this shift's orders flagged IsWaiMai = 1, grouped by
                // payment account. Nothing is printed when there are no such settlements, not even
                // the heading.
                string outWaimaiSql = "SELECT CWKMID,CWKMName,SUM(ShiShouMoney) ShiShouMoney FROM HisOrderJieSuan WHERE OrderID IN (" +
                                      "SELECT UID FROM HisOrderInfo WHERE BanCiHaoID='" + EscapeSql(banci.UID) + "' AND IsWaiMai = 1) AND IsValid = 1 " +
                                      "GROUP BY CWKMID,CWKMName ";
                List<Dictionary<string, object>> outWaiMaiList = EntityTool.ToDictionaryList(outWaimaiSql);
                if (outWaiMaiList.Count > 0)
                {
                    strBuilder.Append(GetPrintLine("外卖", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    decimal outWaiMaiAmount = 0;
                    for (int i = 0; i < outWaiMaiList.Count; i++)
                    {
                        Dictionary<string,object> outWaiMaiJieSuan = outWaiMaiList[i];
                        strBuilder.Append(GetPrintLine(outWaiMaiJieSuan["CWKMName"]?.ToString() + "：" +
                                                       this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(outWaiMaiJieSuan["ShiShouMoney"])), 10, E_DANJU_FONT_SIZE.正常大小),
                            E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                        outWaiMaiAmount += Convert.ToDecimal(outWaiMaiJieSuan["ShiShouMoney"]);
                    }
                    strBuilder.Append(GetPrintLine("合计：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(outWaiMaiAmount), 10, E_DANJU_FONT_SIZE.两倍高),
                        E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    strBuilder.Append(PrintBlank());
                }
            }

            decimal tuiCaiAmount = 0.0M;
            // The refunds-and-gifts heading and gift total are printed only with showTuiZengInfo.
            // The gift total reuses zsAmount from earlier.
            if (param.showTuiZengInfo == true)
            {
                strBuilder.Append(GetPrintLine("退赠统计：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                strBuilder.Append(GetPrintLine("赠送合计：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(zsAmount), 10, E_DANJU_FONT_SIZE.两倍高), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
            }

            // Each refund row is matched either to its table dish or to its package detail row to
            // get name, price and unit. The rows are then grouped by refund reason, name, price
            // and unit, with money = summed quantity × price. A dish refunded for two different
            // reasons gives two rows.
            List<Dictionary<string, object>> tuiCaiDishList = EntityTool.ToDictionaryList("SELECT TuiCaiDesc,sum(DishNum) as sumTuiCaiNum,DishName,DishPrice,UnitName,(sum(DishNum) * DishPrice) as DishTotalMoney FROM " +
                                                                                       "(SELECT HisOrderTuiCaiDish.UID UID,HisOrderTuiCaiDish.TuiCaiDesc TuiCaiDesc,HisOrderTuiCaiDish.DishNum DishNum,HisOrderZhuoTaiDish.DishName DishName,HisOrderZhuoTaiDish.DishPrice DishPrice,HisOrderZhuoTaiDish.UnitName UnitName " +
                                                                                       "FROM HisOrderTuiCaiDish " +
                                                                                       " INNER JOIN HisOrderInfo ON HisOrderTuiCaiDish.OrderID = HisOrderInfo.UID " +
                                                                                       " INNER JOIN HisOrderZhuoTaiDish ON HisOrderTuiCaiDish.OrderZhuoTaiDishID = HisOrderZhuoTaiDish.UID " +
                                                                                       " WHERE HisOrderInfo.BanCiHaoID ='" + EscapeSql(banci.UID) + "' " +
                                                                                       " UNION " +
                                                                                       " SELECT HisOrderTuiCaiDish.UID UID,HisOrderTuiCaiDish.TuiCaiDesc TuiCaiDesc,HisOrderTuiCaiDish.DishNum DishNum,HisOrderPackageDishDetail.DishName DishName,HisOrderPackageDishDetail.DishPrice DishPrice,HisOrderPackageDishDetail.UnitName UnitName " +
                                                                                       " FROM HisOrderTuiCaiDish " +
                                                                                       " INNER JOIN HisOrderInfo ON HisOrderTuiCaiDish.OrderID = HisOrderInfo.UID " +
                                                                                       " INNER JOIN HisOrderPackageDishDetail ON HisOrderTuiCaiDish.PackageDishDetailID = HisOrderPackageDishDetail.UID " +
                                                                                       " WHERE HisOrderInfo.BanCiHaoID ='" + EscapeSql(banci.UID) + "' " +
                                                                                       " )t " +
                                                                                       " GROUP BY TuiCaiDesc,DishName,DishPrice,UnitName");
            // Only groups whose quantity, after GetFormattedNum with 3 places, is positive are
            // added. For example, groups of 2 × 12 and 1 × 30 give 54. The query and this sum run
            // even when the section will not be printed.
            for (int i = 0; i < tuiCaiDishList.Count; i++)
            {
                if (Formatter.GetFormattedNum(Convert.ToDecimal(tuiCaiDishList[i]["sumTuiCaiNum"]), 3) > 0)
                {
                    tuiCaiAmount = Formatter.GetMoneyFormatter(tuiCaiAmount + Convert.ToDecimal(tuiCaiDishList[i]["DishTotalMoney"]));
                }
            }
            if (param.showTuiZengInfo == true)
            {
                strBuilder.Append(GetPrintLine("退菜合计：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(tuiCaiAmount), 10, E_DANJU_FONT_SIZE.两倍高), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                strBuilder.Append(PrintBlank());
            }

            // Sums each order's FanJieSuanNum, with null read as 0. This count is printed on every
            // slip, with no flag to turn it off.
            string fanJieSuanSql = " select IFNULL(SUM(IFNULL(FanJieSuanNum,0)),0) AS FanJieSuanTotalNum from HisOrderInfo where  BanCiHaoID = '" + EscapeSql(banci.UID) + "' ";

            strBuilder.Append(GetPrintLine("反结算统计：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));

            int fanjiesuanCount = Convert.ToInt32(DataManager.Instance.ExecuteScalar(fanJieSuanSql));
            strBuilder.Append(GetPrintLine("次数：" + this.FixLeftStringLength(fanjiesuanCount.ToString(), 10, E_DANJU_FONT_SIZE.两倍高), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));

            //渠道订单明细统计
            if (param.showChannelOrderStatistics == true)
            {
                // Returns an empty string when no channel has orders, so the section then takes no
                // space.
                strBuilder.Append(this.GetJieBanDanChannelOrderStatistics(banci.UID));
            }

            // These accumulators are filled only inside the member section and are read later by
            // the cash-to-hand-in section. addJieSuanList collects received money per account name
            // for the fund summary, in key order from the default string comparer.
            decimal RepayAmount = 0;
            decimal totalChongZhiMoney = 0;
            decimal CardAmount = 0;
            decimal ReNewAmount = 0;
            decimal TkAmount = 0;
            SortedList<string, decimal> addJieSuanList = new SortedList<string, decimal>();

            //统计会员结算信息
            try
            {
                
                // Requires both the member flag and a sumInfo from the caller. The keys cwkm,
                // totalzengsongmoney, totalchongzhimoney, totalrepay_count, signreplayinfo and
                // totalrepaymoney are read without checking. The others are optional and each is
                // checked with ContainsKey. A missing required key throws, and the catch below
                // ends the member section at that point.
                if (param.showUseMember == true && sumInfo != null)
                {
                    strBuilder.Append(GetPrintLine("会员统计：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    strBuilder.Append(GetPrintLine("充值(" + sumInfo["totalchongzhimoney_count"]?.ToString() + "笔)：", E_DANJU_ALIGN.居左,
                        E_DANJU_FONT_SIZE.正常大小));
                    List<Dictionary<string, object>> cwkmsInfo = JsonTool.Deserialize<List<Dictionary<string, object>>>(sumInfo["cwkm"].ToString());
                    for (int i = 0; i < cwkmsInfo.Count; i++)
                    {
                        Dictionary<string, object> cwkmDic = cwkmsInfo[i];
                        // Counts toward cash recharge when the account name contains 现金 or
                        // IsSpecialPayMannerInclude puts the account under 现金. The amount is
                        // recharge money plus card fee. For example, 500 + 10 adds 510.
                        if (cwkmDic["cwkmname"].ToString().Contains("现金") || IsSpecialPayMannerInclude(cwkmDic["cwkmuid"].ToString(), "现金"))
                        {
                            totalChongZhiMoney = Formatter.
                                GetMoneyFormatter(totalChongZhiMoney + Convert.ToDecimal(cwkmDic["chongzhimoney"]) + Convert.ToDecimal(cwkmDic["kafei"]));
                        }

                        // A row with no IfShiShou key is treated as received. The same rule is
                        // used for opened cards, renewals and card refunds below.
                        if (!cwkmDic.ContainsKey("IfShiShou") || CommonTool.ConvertToBool(cwkmDic["IfShiShou"]))
                        {
                            AddTongJiJieSuanList(addJieSuanList, cwkmDic["cwkmname"].ToString(), Formatter.GetMoneyFormatter(Convert.ToDecimal(cwkmDic["chongzhimoney"]) + Convert.ToDecimal(cwkmDic["kafei"])));
                        }

                        strBuilder.Append(GetPrintLine(cwkmDic["cwkmname"] +"：" +
                                                       this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(cwkmDic["chongzhimoney"]) + Convert.ToDecimal(cwkmDic["kafei"])), 10, E_DANJU_FONT_SIZE.正常大小),
                            E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    }

                    if (Formatter.GetMoneyFormatter(Convert.ToDecimal(sumInfo["totalzengsongmoney"])) != 0)
                    {
                        strBuilder.Append(GetPrintLine("赠送：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(sumInfo["totalzengsongmoney"])), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小) );
                    }
                    
                    // The total printed comes from sumInfo's own total, not from the lines above,
                    // so the lines and the total may differ if the caller's data does.
                    strBuilder.Append(GetPrintLine("合计：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(sumInfo["totalchongzhimoney"])), 10, E_DANJU_FONT_SIZE.两倍高), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));

                    //统计会员开卡金额
                    if (sumInfo.ContainsKey("OpenTCardHis"))
                    {
                        strBuilder.Append(GetPrintLine("开卡金额：", E_DANJU_ALIGN.居左,
                            E_DANJU_FONT_SIZE.正常大小));
                        // Each opened-card record adds HisMoney to the section total. Cash-like
                        // accounts add to CardAmount for the cash to hand in. The cash test reads
                        // the CWKMGuid key, while recharge rows use cwkmuid.
                        List<Dictionary<string, object>> openCards = JsonTool.Deserialize<List<Dictionary<string, object>>>(sumInfo["OpenTCardHis"].ToString());
                        decimal totalOpenCardMoney = 0;
                        for (int i = 0; i < openCards.Count; i++)
                        {
                            Dictionary<string, object> cwkmDic = openCards[i];
                            totalOpenCardMoney = Formatter.GetMoneyFormatter(totalOpenCardMoney + Convert.ToDecimal(cwkmDic["HisMoney"]));
                            if (!cwkmDic.ContainsKey("IfShiShou") || CommonTool.ConvertToBool(cwkmDic["IfShiShou"]))
                            {
                                AddTongJiJieSuanList(addJieSuanList, cwkmDic["CWKMName"].ToString(), Formatter.GetMoneyFormatter(Convert.ToDecimal(cwkmDic["HisMoney"])));
                            }
                            if (cwkmDic["CWKMName"].ToString().Contains("现金") || IsSpecialPayMannerInclude(cwkmDic["CWKMGuid"].ToString(), "现金"))
                            {
                                CardAmount = Formatter.GetMoneyFormatter(CardAmount + Convert.ToDecimal(cwkmDic["HisMoney"]));
                            }
                            strBuilder.Append(GetPrintLine(cwkmDic["CWKMName"] + "：" +
                                                           this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(cwkmDic["HisMoney"])), 10, E_DANJU_FONT_SIZE.正常大小),
                                E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                        }

                        strBuilder.Append(GetPrintLine("合计：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(totalOpenCardMoney), 10, E_DANJU_FONT_SIZE.两倍高), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    }

                    //统计会员续卡金额
                    if (sumInfo.ContainsKey("RenewalTCardHis"))
                    {
                        strBuilder.Append(GetPrintLine("续卡金额：", E_DANJU_ALIGN.居左,
                            E_DANJU_FONT_SIZE.正常大小));
                        // Renewals follow the same rules as opened cards, with cash-like amounts
                        // going to ReNewAmount. The local names openCards and totalOpenCardMoney
                        // are reused here only as local variable names.
                        List<Dictionary<string, object>> openCards = JsonTool.Deserialize<List<Dictionary<string, object>>>(sumInfo["RenewalTCardHis"].ToString());
                        decimal totalOpenCardMoney = 0;
                        for (int i = 0; i < openCards.Count; i++)
                        {
                            Dictionary<string, object> cwkmDic = openCards[i];
                            totalOpenCardMoney = Formatter.GetMoneyFormatter(totalOpenCardMoney + Convert.ToDecimal(cwkmDic["HisMoney"]));
                            if (!cwkmDic.ContainsKey("IfShiShou") || CommonTool.ConvertToBool(cwkmDic["IfShiShou"]))
                            {
                                AddTongJiJieSuanList(addJieSuanList, cwkmDic["CWKMName"].ToString(), Formatter.GetMoneyFormatter(Convert.ToDecimal(cwkmDic["HisMoney"])));
                            }
                            if (cwkmDic["CWKMName"].ToString().Contains("现金") || IsSpecialPayMannerInclude(cwkmDic["CWKMGuid"].ToString(), "现金"))
                            {
                                ReNewAmount = Formatter.GetMoneyFormatter(ReNewAmount + Convert.ToDecimal(cwkmDic["HisMoney"]));

                            }
                            strBuilder.Append(GetPrintLine(cwkmDic["CWKMName"] + "：" +
                                                           this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(cwkmDic["HisMoney"])), 10, E_DANJU_FONT_SIZE.正常大小),
                                E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                        }

                        strBuilder.Append(GetPrintLine("合计：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(totalOpenCardMoney), 10, E_DANJU_FONT_SIZE.两倍高), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    }

                    
                    // Negative recharges are printed only. A row named 负赠送 shows its
                    // zengsongmoney, and any other row shows chongzhimoney. These amounts are
                    // added neither to addJieSuanList nor to any cash figure.
                    if (sumInfo.ContainsKey("fuchongzhimoney"))
                    {
                        if (sumInfo.ContainsKey("fuchongzhicount"))
                        {
                            strBuilder.Append(GetPrintLine(
                                "负充值(" + sumInfo["fuchongzhicount"]?.ToString() + "次)：", E_DANJU_ALIGN.居左,
                                E_DANJU_FONT_SIZE.正常大小));
                        }
                        else
                        {
                            strBuilder.Append(GetPrintLine("负充值：", E_DANJU_ALIGN.居左,
                                E_DANJU_FONT_SIZE.正常大小));
                        }

                        List<Dictionary<string, object>> cwkmsInfoFu = JsonTool.Deserialize<List<Dictionary<string, object>>>(sumInfo["cwkm_fuchongzhi"].ToString());
                        for (int i = 0; i < cwkmsInfoFu.Count; i++)
                        {
                            Dictionary<string, object> cwkmDic = cwkmsInfoFu[i];
                            if (string.Equals(cwkmDic["cwkmname"].ToString(), "负赠送"))
                            {
                                strBuilder.Append(GetPrintLine(cwkmDic["cwkmname"] + "：" +
                                                               this.FixLeftStringLength(
                                                                   Formatter.DecimalMoneyFormatter(
                                                                       Convert.ToDecimal(
                                                                           cwkmDic["zengsongmoney"])), 10,
                                                                   E_DANJU_FONT_SIZE.正常大小),
                                    E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                            }
                            else
                            {
                                strBuilder.Append(GetPrintLine(cwkmDic["cwkmname"] + "：" +
                                                               this.FixLeftStringLength(
                                                                   Formatter.DecimalMoneyFormatter(
                                                                       Convert.ToDecimal(
                                                                           cwkmDic["chongzhimoney"])), 10,
                                                                   E_DANJU_FONT_SIZE.正常大小),
                                    E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                            }
                        }
                        strBuilder.Append(GetPrintLine("合计：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(sumInfo["fuchongzhimoney"])), 10,
                            E_DANJU_FONT_SIZE.两倍高), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    }


                    // Member-card settlements for this shift's orders. The account qualifies when
                    // its name contains 会员卡 and it has no type, or when its type is named 会员卡.
                    // Both valid and invalid rows are fetched because the loop below treats them
                    // differently.
                    string huiYuanKaJieSuanSql = "SELECT HisOrderJieSuan.UID, HisOrderJieSuan.StoreID, HisOrderJieSuan.OrderID, HisOrderJieSuan.ShiShouMoney, HisOrderJieSuan.CWKMName,HisOrderJieSuan.IsValid,HisOrderJieSuan.Memo3" +
                                        "       FROM HisOrderJieSuan INNER JOIN BaseCaiWuKeMu ON HisOrderJieSuan.CWKMID = BaseCaiWuKeMu.UID" +
                                        "                            LEFT OUTER JOIN BaseCaiWuKeMuType ON BaseCaiWuKeMu.CWKMTypeID = BaseCaiWuKeMuType.UID" +
                                        "       WHERE  (((HisOrderJieSuan.CWKMName LIKE '%会员卡%') AND (BaseCaiWuKeMu.CWKMTypeID IS NULL OR " +
                                        "                BaseCaiWuKeMu.CWKMTypeID = '')) " +
                                        "   OR   (BaseCaiWuKeMuType.Name = '会员卡')) ";
                    huiYuanKaJieSuanSql += " AND OrderID IN (SELECT UID FROM HisOrderInfo WHERE BanCiHaoID='" +
                                  EscapeSql(banci.UID) + "') ";
                    List<Dictionary<string, object>> huiYuanKaJieSuanList = EntityTool.ToDictionaryList(huiYuanKaJieSuanSql);
                    decimal XiaoFeiMoney = 0.0M;
                    int XiaoFeiMoneyCount = 0;
                    decimal chongzhixiaofei = 0;
                    int FanZhiCount = 0;             
                    decimal zzhixiaofei = 0;
                    decimal TKShouXuMoney = 0; 
                    // A valid row with a non-blank Memo3 counts as one consumption. Memo3 is
                    // Base64-encoded JSON: recharge consumption is payMoney − zsHisMoney and gift
                    // consumption is zsHisMoney, so payMoney 100 with zsHisMoney 20 gives 80 and
                    // 20. An invalid row adds its ShiShouMoney and one count to the refund-to-card
                    // (返值) figures.
                    for (int i = 0; i < huiYuanKaJieSuanList.Count; i++)
                    {
                        if (CommonTool.ConvertToBool(huiYuanKaJieSuanList[i]["IsValid"]))
                        {
                            if (huiYuanKaJieSuanList[i].ContainsKey("Memo3") && !string.IsNullOrWhiteSpace(huiYuanKaJieSuanList[i]["Memo3"].ToString()))
                            {
                                XiaoFeiMoney = Formatter.GetMoneyFormatter(XiaoFeiMoney + Convert.ToDecimal(huiYuanKaJieSuanList[i]["ShiShouMoney"]));
                                XiaoFeiMoneyCount++;
                                Dictionary<string, object> xfd = JsonTool.ToDictionary(
                                    EncryptorManager.DecodeBase64(huiYuanKaJieSuanList[i]["Memo3"].ToString()));
                                if (xfd != null)
                                {
                                    chongzhixiaofei += Convert.ToDecimal(xfd["payMoney"]) - Convert.ToDecimal(xfd["zsHisMoney"]);
                                    zzhixiaofei += Convert.ToDecimal(xfd["zsHisMoney"]);
                                }
                            }
                        }
                        else
                        {
                            TKShouXuMoney =
                                Formatter.GetMoneyFormatter(TKShouXuMoney + Convert.ToDecimal(huiYuanKaJieSuanList[i]["ShiShouMoney"]));
                            FanZhiCount++;
                        }

                    }
                    // Deposit refunds paid back to a member card are added to the 返值 count and
                    // amount printed below.
                    this.CalDepositBackMoneyData(banci.UID, out var depositBackCount, out var depositBackMoney);
                    strBuilder.Append(GetPrintLine("消费(" + XiaoFeiMoneyCount.ToString() + "次)：", E_DANJU_ALIGN.居左,
                        E_DANJU_FONT_SIZE.正常大小));
                    strBuilder.Append(GetPrintLine("充值消费：" +
                                                   this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(chongzhixiaofei), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小) );
                    strBuilder.Append(GetPrintLine("赠送消费：" +
                                                   this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(zzhixiaofei), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    strBuilder.Append(GetPrintLine("合计：" +
                                                   this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(chongzhixiaofei + zzhixiaofei), 10, E_DANJU_FONT_SIZE.正常大小),
                        E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    strBuilder.Append(GetPrintLine("返值(" + (FanZhiCount + depositBackCount).ToString() + "次)：", E_DANJU_ALIGN.居左,
                        E_DANJU_FONT_SIZE.正常大小));
                    strBuilder.Append(GetPrintLine("合计：" +
                                                   this.FixLeftStringLength(
                                                       Formatter.DecimalMoneyFormatter(TKShouXuMoney + depositBackMoney), 10,
                                                       E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右,
                        E_DANJU_FONT_SIZE.两倍高));
                    // Card refunds are printed only when the caller supplied cardcancelmoney. Each
                    // refund account shows −(recharge + card fee), and the total shows the negated
                    // cardcancelmoney rather than the sum of those lines.
                    if (sumInfo.ContainsKey("cardcancelmoney"))
                    {
                        if (sumInfo.ContainsKey("cardcancelcount"))
                        {
                            strBuilder.Append(GetPrintLine(
                                "退卡金额(" + sumInfo["cardcancelcount"]?.ToString() + "次)：", E_DANJU_ALIGN.居左,
                                E_DANJU_FONT_SIZE.正常大小));
                        }
                        else
                        {
                            strBuilder.Append(GetPrintLine("退卡金额：", E_DANJU_ALIGN.居左,
                                E_DANJU_FONT_SIZE.正常大小));
                        }

                        decimal chongzhimoney = 0;
                        if (sumInfo.ContainsKey("cwkmtuika"))
                        {
                            List<Dictionary<string, object>> cwkmsInfoFu = JsonTool.Deserialize<List<Dictionary<string, object>>>(sumInfo["cwkmtuika"].ToString());
                            for (int i = 0; i < cwkmsInfoFu.Count; i++)
                            {
                                Dictionary<string, object> cwkmDic = cwkmsInfoFu[i];
                                strBuilder.Append(GetPrintLine(cwkmDic["cwkmname"] + "：" +
                                                               this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(
                                                                       -(Convert.ToDecimal(cwkmDic["chongzhimoney"]) +
                                                                         Convert.ToDecimal(cwkmDic["kafei"]))), 10,
                                                                   E_DANJU_FONT_SIZE.正常大小),
                                    E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                                chongzhimoney = Formatter.GetMoneyFormatter(chongzhimoney + Convert.ToDecimal(cwkmDic["chongzhimoney"]));

                                // TkAmount adds up only cash refund accounts, and is
                                // later subtracted from the cash to hand in.
                                if (cwkmDic["cwkmname"].ToString().Contains("现金") || (cwkmDic.ContainsKey("cwkmuid") && IsSpecialPayMannerInclude(cwkmDic["cwkmuid"].ToString(), "现金")))
                                {
                                    TkAmount = Formatter.GetMoneyFormatter(TkAmount + Convert.ToDecimal(cwkmDic["chongzhimoney"]) + Convert.ToDecimal(cwkmDic["kafei"]));
                                }

                                // Card refunds reduce the fund summary: the negated amount is
                                // added under the account name, so a later settlement under the
                                // same name is offset.
                                if (!cwkmDic.ContainsKey("IfShiShou") || CommonTool.ConvertToBool(cwkmDic["IfShiShou"]))
                                {
                                    AddTongJiJieSuanList(addJieSuanList, cwkmDic["cwkmname"].ToString(), Formatter.GetMoneyFormatter(-(Convert.ToDecimal(cwkmDic["chongzhimoney"]) + Convert.ToDecimal(cwkmDic["kafei"]))));
                                }
                            }
                        }

                        strBuilder.Append(GetPrintLine("合计：" +
                                                       this.FixLeftStringLength(
                                                           Formatter.DecimalMoneyFormatter(
                                                               -Convert.ToDecimal(sumInfo["cardcancelmoney"])), 10,
                                                           E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右,
                            E_DANJU_FONT_SIZE.两倍高));
                    }

                    //签单还款
                    strBuilder.Append(PrintBlank());
                    // The sign-bill repayment count comes from sumInfo. Each entry shows its own
                    // count and amount.
                    strBuilder.Append(GetPrintLine("签单还款(" + Convert.ToInt32(sumInfo["totalrepay_count"]).ToString() + "次)：", E_DANJU_ALIGN.居左,
                        E_DANJU_FONT_SIZE.正常大小));
                    List<Dictionary<string, object>> repayInfo = JsonTool.Deserialize<List<Dictionary<string, object>>>(sumInfo["signreplayinfo"].ToString());
                    for (int i = 0; i < repayInfo.Count; i++)
                    {
                        Dictionary<string, object> cwkmDic = repayInfo[i];
                        strBuilder.Append(GetPrintLine(cwkmDic["RepayCWKM"]?.ToString() + "(" + cwkmDic["ReplayCount"]?.ToString() + "次)：" +
                                                       this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(cwkmDic["RepayMoney"])), 10, E_DANJU_FONT_SIZE.正常大小),
                            E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                        // Only repayments whose account name contains 现金 add to RepayAmount. This
                        // check does not consult IsSpecialPayMannerInclude, unlike the recharge
                        // and card rows.
                        if (cwkmDic["RepayCWKM"].ToString().Contains("现金"))
                        {
                            RepayAmount = Formatter.GetMoneyFormatter(RepayAmount + Convert.ToDecimal(cwkmDic["RepayMoney"]));
                        }

                        // Whether a repayment counts in the fund summary comes from the base
                        // account found by name, not from a flag on the entry.
                        if (BaseDataHandler.Instance.GetBaseCaiWuKeMuBaseName(cwkmDic["RepayCWKM"].ToString()).IfShiShou)
                        {
                            AddTongJiJieSuanList(addJieSuanList, cwkmDic["RepayCWKM"].ToString(), Formatter.GetMoneyFormatter(Convert.ToDecimal(cwkmDic["RepayMoney"])));
                        }
                    }

                    strBuilder.Append(GetPrintLine("合计：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(sumInfo["totalrepaymoney"])), 10, E_DANJU_FONT_SIZE.正常大小),
                        E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                }
            }
            catch (Exception e)
            {
                // Any failure in the member section is logged. The cash accumulators keep whatever
                // they had reached, and the cash-to-hand-in section uses those partial values.
                Log.WriteLog("JieBanDan Generate():" + e.ToString());
            }

            // Adds every valid received settlement of the shift to the member amounts already in
            // addJieSuanList, then prints each account and the total. The query's ORDER BY does
            // not decide the print order, because the SortedList prints in key order.
            if (Settings.GetSystemConfig("IsShowAllMoneyDetailForYYBB", "0") == "1")
            {
                List<Dictionary<string, object>> shiShouJieSuanList = EntityTool.ToDictionaryList(" SELECT t.*,BaseCaiWuKeMu.IfShiShou  FROM " +
                                                                                           " (SELECT SUM(HisOrderJieSuan.ShiShouMoney) AS totalMoney, HisOrderJieSuan.CWKMID, HisOrderJieSuan.CWKMName,Count(HisOrderJieSuan.CWKMID) AS JSCount " +
                                                                                           " FROM  " +
                                                                                           "  HisOrderJieSuan INNER JOIN HisOrderInfo ON HisOrderJieSuan.OrderID = HisOrderInfo.UID  " +
                                                                                           "  WHERE HisOrderJieSuan.IsValid = 1 " +
                                                                                           " AND HisOrderInfo.BanCiHaoID = '" + EscapeSql(banci.UID) + "' " +
                                                                                           " GROUP BY HisOrderJieSuan.CWKMID, HisOrderJieSuan.CWKMName " +
                                                                                           " ) AS t " +
                                                                                           " INNER JOIN BaseCaiWuKeMu AS BaseCaiWuKeMu ON t.CWKMID = BaseCaiWuKeMu.UID  " +
                                                                                           " ORDER BY BaseCaiWuKeMu.IfShiShou,BaseCaiWuKeMu.DisplayOrder ");
                for (int i = 0; i < shiShouJieSuanList.Count; i++)
                {
                    if (CommonTool.ConvertToBool(shiShouJieSuanList[i]["IfShiShou"]))
                    {
                        AddTongJiJieSuanList(addJieSuanList, shiShouJieSuanList[i]["CWKMName"].ToString(),
                            Formatter.GetMoneyFormatter(Convert.ToDecimal(shiShouJieSuanList[i]["totalMoney"])));
                    }
                }
                strBuilder.Append(PrintBlank());
                strBuilder.Append(GetPrintLine("实收资金汇总统计：", E_DANJU_ALIGN.居左,
                    E_DANJU_FONT_SIZE.正常大小));
                decimal totalMoney = 0;
                foreach (var key in addJieSuanList.Keys)
                {
                    totalMoney = Formatter.GetMoneyFormatter(totalMoney + addJieSuanList[key]);
                    strBuilder.Append(GetPrintLine(key + "：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(addJieSuanList[key]), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                }
                strBuilder.Append(GetPrintLine("合计：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(totalMoney), 10, E_DANJU_FONT_SIZE.正常大小),
                    E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                strBuilder.Append(PrintBlank());
            }

            // Cash from the counter: valid settlements whose account name or account type name
            // contains 现金, or whose type UID is '1001'. Member cash figures are added only when
            // showUseMember is on. Without it, totalChongZhiMoney and RepayAmount are still added,
            // but both stay 0 because only the member section fills them.
            if (param.showYongJiaoXianJin == true)
            {
                decimal yingJiao = 0;
                strBuilder.Append(GetPrintLine("应缴现金：", E_DANJU_ALIGN.居左,
                    E_DANJU_FONT_SIZE.正常大小));
                
                string xianJinSql = "SELECT  IFNULL(SUM(HisOrderJieSuan.ShiShouMoney),0) AS totalMoney,Count(HisOrderJieSuan.CWKMID) AS c FROM " +
                                      "  HisOrderJieSuan INNER JOIN HisOrderInfo ON HisOrderJieSuan.OrderID = HisOrderInfo.UID " +
                                      "INNER JOIN BaseCaiWuKeMu ON HisOrderJieSuan.CWKMID = BaseCaiWuKeMu.UID " +
                                      " LEFT JOIN BaseCaiWuKeMuType on BaseCaiWuKeMuType.UID=BaseCaiWuKeMu.CWKMTypeID " +
                                      " WHERE HisOrderJieSuan.IsValid = 1 AND HisOrderInfo.BanCiHaoID = '" + EscapeSql(banci.UID) + "' AND (BaseCaiWuKeMu.CWKMName like '%现金%' or BaseCaiWuKeMuType.Name  like '%现金%'  or BaseCaiWuKeMuType.UID='1001') ";
                Dictionary<string, object> xianJinTotal = EntityTool.ToDictionary(xianJinSql);

                strBuilder.Append(GetPrintLine("前台现金：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(xianJinTotal["totalMoney"])), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                if (param.showUseMember == true)
                {
                    strBuilder.Append(GetPrintLine("充值现金：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(totalChongZhiMoney), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                }
                strBuilder.Append(GetPrintLine("还款现金：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(RepayAmount), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));

                if (param.showUseMember == true)
                {
                    strBuilder.Append(GetPrintLine("开卡现金：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(CardAmount), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    strBuilder.Append(GetPrintLine("续卡现金：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(ReNewAmount), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    strBuilder.Append(GetPrintLine("退卡现金：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(-TkAmount), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    // Example: counter 500 + recharge 200 + repayment 50 + opened cards 100 +
                    // renewals 0 − card refunds 30 = 820. TkAmount is printed negated on the line
                    // above and subtracted here.
                    yingJiao = Formatter.GetMoneyFormatter(Convert.ToDecimal(xianJinTotal["totalMoney"]) +
                                                           totalChongZhiMoney + RepayAmount + CardAmount + ReNewAmount
                                                           - TkAmount);
                }
                else
                {
                    yingJiao = Formatter.GetMoneyFormatter(Convert.ToDecimal(xianJinTotal["totalMoney"]) +
                                                           totalChongZhiMoney + RepayAmount);
                }

                // The float (备用金) is on by default. banci.Memo1 is parsed as a decimal and added.
                // Text that cannot be parsed, including an empty Memo1, adds nothing and prints 0.
                // For example, Memo1 "200" turns 820 into 1020.
                if (Settings.GetSystemConfig("IsEnableReservationFund", "1") == "1")
                {
                    decimal beiYongJin = 0;
                    if (decimal.TryParse(banci.Memo1, out beiYongJin))
                    {
                        yingJiao = Formatter.GetMoneyFormatter(yingJiao + beiYongJin);
                    }
                    else
                    {
                        beiYongJin = 0;
                    }
                    
                    strBuilder.Append(GetPrintLine("备用金：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(beiYongJin), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                }
                strBuilder.Append(GetPrintLine("合计：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(yingJiao), 10, E_DANJU_FONT_SIZE.正常大小),
                    E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                strBuilder.Append(PrintBlank());
            }

            try
            {
                //所有付款方式合计
                if (param.showAllPaymentTotal == true)
                {
                    // Valid settlements of this shift grouped by account name only, so accounts
                    // with the same name are merged before classification.
                    string allPaymentTotalSql = "SELECT  IFNULL(SUM(HisOrderJieSuan.ShiShouMoney),0) AS totalMoney,HisOrderJieSuan.CWKMName FROM " +
                                          "  HisOrderJieSuan INNER JOIN HisOrderInfo ON HisOrderJieSuan.OrderID = HisOrderInfo.UID " +
                                          "INNER JOIN BaseCaiWuKeMu ON HisOrderJieSuan.CWKMID = BaseCaiWuKeMu.UID " +
                                          " LEFT JOIN BaseCaiWuKeMuType on BaseCaiWuKeMuType.UID=BaseCaiWuKeMu.CWKMTypeID " +
                                          " WHERE HisOrderJieSuan.IsValid = 1 AND HisOrderInfo.BanCiHaoID = '" + EscapeSql(banci.UID) + "' " +
                                          " group by HisOrderJieSuan.CWKMName ";
                    List<Dictionary<string, object>> allPaymentTotalList = EntityTool.ToDictionaryList(allPaymentTotalSql);
                    SortedList<string, decimal> jieSuanSummary = new SortedList<string, decimal>();
                    // Builds one total per account name. A name that occurs more than once is
                    // summed rather than replaced.
                    foreach (var jsItem in allPaymentTotalList)
                    {
                        var cwkm = jsItem["CWKMName"].ToString();
                        if (!jieSuanSummary.ContainsKey(cwkm))
                        {
                            jieSuanSummary.Add(cwkm, Formatter.GetMoneyFormatter(jsItem["totalMoney"]));
                        }
                        else
                        {
                            jieSuanSummary[cwkm] = jieSuanSummary[cwkm] + Formatter.GetMoneyFormatter(jsItem["totalMoney"]);
                        }
                    }
                    //会员统计
                    if (param.showUseMember == true && sumInfo != null)
                    {
                        //会员充值
                        List<Dictionary<string, object>> member_chongzhi_cmkms = JsonTool.Deserialize<List<Dictionary<string, object>>>(sumInfo["cwkm"].ToString());
                        // Member money is merged by account name. Recharges, repayments, opened
                        // cards and renewals are added, and card refunds are subtracted. Unlike
                        // addJieSuanList, nothing here is filtered by IfShiShou, because the split
                        // into received and non-received happens below.
                        foreach (var cwkmDic in member_chongzhi_cmkms)
                        {
                            var cwkm = cwkmDic["cwkmname"].ToString();
                            if (!jieSuanSummary.ContainsKey(cwkm))
                            {
                                jieSuanSummary.Add(cwkm, Formatter.GetMoneyFormatter(Convert.ToDecimal(cwkmDic["chongzhimoney"]) + Convert.ToDecimal(cwkmDic["kafei"])));
                            }
                            else
                            {
                                jieSuanSummary[cwkm] = jieSuanSummary[cwkm] + Formatter.GetMoneyFormatter(Convert.ToDecimal(cwkmDic["chongzhimoney"]) + Convert.ToDecimal(cwkmDic["kafei"]));
                            }
                        }

                        //退卡金额
                        List<Dictionary<string, object>> member_cardcancel_cmkms = sumInfo.ContainsKey("cwkmtuika") ? JsonTool.Deserialize<List<Dictionary<string, object>>>(sumInfo["cwkmtuika"].ToString()) : new List<Dictionary<string, object>>();
                        foreach (var cwkmDic in member_cardcancel_cmkms)
                        {
                            var cwkm = cwkmDic["cwkmname"].ToString();
                            if (!jieSuanSummary.ContainsKey(cwkm))
                            {
                                jieSuanSummary.Add(cwkm, -Formatter.GetMoneyFormatter(Convert.ToDecimal(cwkmDic["chongzhimoney"]) + Convert.ToDecimal(cwkmDic["kafei"])));
                            }
                            else
                            {
                                jieSuanSummary[cwkm] = jieSuanSummary[cwkm] - Formatter.GetMoneyFormatter(Convert.ToDecimal(cwkmDic["chongzhimoney"]) + Convert.ToDecimal(cwkmDic["kafei"]));
                            }
                        }

                        //签单还款
                        List<Dictionary<string, object>> member_signreplay_cmkms = JsonTool.Deserialize<List<Dictionary<string, object>>>(sumInfo["signreplayinfo"].ToString());
                        foreach (var cwkmDic in member_signreplay_cmkms)
                        {
                            var cwkm = cwkmDic["RepayCWKM"].ToString();
                            if (!jieSuanSummary.ContainsKey(cwkm))
                            {
                                jieSuanSummary.Add(cwkm, Formatter.GetMoneyFormatter(cwkmDic["RepayMoney"]));
                            }
                            else
                            {
                                jieSuanSummary[cwkm] = jieSuanSummary[cwkm] + Formatter.GetMoneyFormatter(cwkmDic["RepayMoney"]);
                            }
                        }

                        //开卡金额
                        List<Dictionary<string, object>> member_openT_cmkms = sumInfo.ContainsKey("OpenTCardHis") ? JsonTool.Deserialize<List<Dictionary<string, object>>>(sumInfo["OpenTCardHis"].ToString()) : new List<Dictionary<string, object>>();
                        foreach (var cwkmDic in member_openT_cmkms)
                        {
                            var cwkm = cwkmDic["CWKMName"].ToString();
                            if (!jieSuanSummary.ContainsKey(cwkm))
                            {
                                jieSuanSummary.Add(cwkm, Formatter.GetMoneyFormatter(cwkmDic["HisMoney"]));
                            }
                            else
                            {
                                jieSuanSummary[cwkm] = jieSuanSummary[cwkm] + Formatter.GetMoneyFormatter(cwkmDic["HisMoney"]);
                            }
                        }

                        //续卡金额
                        List<Dictionary<string, object>> member_renewalT_cmkms = sumInfo.ContainsKey("RenewalTCardHis") ? JsonTool.Deserialize<List<Dictionary<string, object>>>(sumInfo["RenewalTCardHis"].ToString()) : new List<Dictionary<string, object>>();
                        foreach (var cwkmDic in member_renewalT_cmkms)
                        {
                            var cwkm = cwkmDic["CWKMName"].ToString();
                            if (!jieSuanSummary.ContainsKey(cwkm))
                            {
                                jieSuanSummary.Add(cwkm, Formatter.GetMoneyFormatter(cwkmDic["HisMoney"]));
                            }
                            else
                            {
                                jieSuanSummary[cwkm] = jieSuanSummary[cwkm] + Formatter.GetMoneyFormatter(cwkmDic["HisMoney"]);
                            }
                        }

                       
                    }

                    // Each name is looked up in the base account data. A name with no base account
                    // is dropped from every list and does not appear on the slip. Received
                    // accounts go into sListFsListShiShou, non-received accounts go into qtList,
                    // and both go into sListShiShou, which sets the shared print order.
                    SortedList<string, decimal> sListShiShou = new SortedList<string, decimal>();
                    SortedList<string, decimal> sListFsListShiShou = new SortedList<string, decimal>();
                    SortedList<string, decimal> qtList = new SortedList<string, decimal>();
                    foreach (var cwkm in jieSuanSummary.Keys)
                    {
                        var cwkmBase = BaseDataHandler.Instance.GetBaseCaiWuKeMuBaseName(cwkm);
                        if (!object.Equals(null, cwkmBase))
                        {
                            if (cwkmBase.IfShiShou)
                            {
                                //实收
                                if (!sListFsListShiShou.ContainsKey(cwkm))
                                {
                                    sListFsListShiShou.Add(cwkm, jieSuanSummary[cwkm]);
                                }

                                if (!sListShiShou.ContainsKey(cwkm))
                                {
                                    sListShiShou.Add(cwkm, jieSuanSummary[cwkm]);
                                }
                            }
                            else
                            {
                                //非实收
                                if (!qtList.ContainsKey(cwkm))
                                {
                                    qtList.Add(cwkm, jieSuanSummary[cwkm]);
                                }
                                if (!sListShiShou.ContainsKey(cwkm))
                                {
                                    sListShiShou.Add(cwkm, jieSuanSummary[cwkm]);
                                }
                            }
                        }
                    }

                    strBuilder.Append(GetPrintLine("所有付款方式合计：", E_DANJU_ALIGN.居左,
                        E_DANJU_FONT_SIZE.正常大小));
                    decimal shiShouTotal = 0;
                    decimal notShiShouTotal = 0;
                    StringBuilder shiShouLines = new StringBuilder();
                    StringBuilder notShiShouLines = new StringBuilder();
                    // A single pass in name order fills two line buffers and two subtotals. The
                    // received block, the non-received block and the grand total are then printed
                    // in that order. For example, received 800 and non-received 120 print a 合计 of
                    // 920.
                    foreach (var cwkm in sListShiShou.Keys)
                    {
                        decimal shiShouMoney = 0;
                        decimal qitaMoney = 0;
                        if (sListFsListShiShou.ContainsKey(cwkm))
                        {
                            //实收
                            shiShouMoney = Formatter.GetMoneyFormatter(sListFsListShiShou[cwkm]);
                            shiShouTotal += shiShouMoney;
                            shiShouLines.Append(GetPrintLine(cwkm + "：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(shiShouMoney), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                        }

                        if (qtList.ContainsKey(cwkm))
                        {
                            //非实收
                            qitaMoney = Formatter.GetMoneyFormatter(qtList[cwkm]);
                            notShiShouTotal += qitaMoney;
                            notShiShouLines.Append(GetPrintLine(cwkm + "：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(qitaMoney), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                        }
                    }

                    strBuilder.Append(GetPrintLine("实收", E_DANJU_ALIGN.居左,
                        E_DANJU_FONT_SIZE.正常大小));
                    strBuilder.Append(shiShouLines.ToString());
                    strBuilder.Append(GetPrintLine("小计：" +
                                                   this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(shiShouTotal), 10, E_DANJU_FONT_SIZE.正常大小),
                        E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    strBuilder.Append(GetPrintLine("非实收", E_DANJU_ALIGN.居左,
                        E_DANJU_FONT_SIZE.正常大小));
                    strBuilder.Append(notShiShouLines.ToString());
                    strBuilder.Append(GetPrintLine("小计：" +
                                                   this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(notShiShouTotal), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    strBuilder.Append(GetPrintLine("合计：" +
                                                   this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(shiShouTotal + notShiShouTotal), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    strBuilder.Append(PrintBlank());
                }
            }
            catch (Exception e)
            {
                // A failure is logged and the all-payment section is cut short, but the
                // per-cashier summary, coupon checks and print count are still appended.
                Log.WriteLog("JieBanDan Generate():" + e.ToString() );
            }

            //每个收银员收费情况
            strBuilder.Append(this.GetEachWaiterShouFeiSummary(banci.UID, param.showPayDetail));

            //打印美团、抖音验券统计
            E_PAPER_TYPE printPaperType = ifZhenDa ? E_PAPER_TYPE.七十六毫米 : paperType;
            // The 76mm layout is forced when ifZhenDa is set; otherwise the receipt's own paper
            // type is used. The same choice is made inside the detail and sales sections.
            strBuilder.Append(this.GetMeiTuanCouponsInfoForJBD(banci.UID, printPaperType));
            strBuilder.Append(this.GetTiktokCouponsInfoForJBD(banci.UID, printPaperType));

            strBuilder.Append(PrintBlank());
            // RememberPrintCount is called on every generation, whether or not the count is
            // printed. Its result is shown only when showPrintCount is set.
            int count = RememberPrintCount(3, "", "", banci.UID, "", "");
            if (param.showPrintCount == true)
            {
                strBuilder.Append(GetPrintLine("第" + count.ToString() + "次打印", E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.正常大小));
            }

            // The cut-page command always ends the text, after the optional print-count line.
            strBuilder.Append(PrintCutPage());
            return strBuilder.ToString();
        }

        /// <summary>
        /// 生成结班明细
        /// </summary>
        /// <param name="banci">班次对象</param>
        /// <param name="paperType">小票纸张规格</param>
        /// <param name="ifZhenDa">结班单纸张是否为76mm</param>
        /// <returns>结班明细</returns>
        private string GenerateJieBanDetail(HisOrderBanCi banci, E_PAPER_TYPE paperType, bool ifZhenDa)
        {
            // The section is framed by separator lines sized for 76mm when ifZhenDa is set, and
            // for paperType otherwise.
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append(ifZhenDa ? PrintSeparatedLine(E_PAPER_TYPE.七十六毫米) : PrintSeparatedLine(paperType));
            strBuilder.Append(GetPrintLine("结班明细", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            strBuilder.Append(ifZhenDa ? PrintSeparatedLine(E_PAPER_TYPE.七十六毫米) : PrintSeparatedLine(paperType));

            List<Dictionary<string, object>> orderList = EntityTool.ToDictionaryList("SELECT UID,OrderCode,OrderZheKouMoney,OrderYouMianMoney,OrderMoLingMoney FROM HisOrderInfo WHERE BanCiHaoID = '" + EscapeSql(banci.UID) + "' ORDER BY OrderCode");
            List<Dictionary<string, object>> orderZhuoTaiList = EntityTool.ToDictionaryList("SELECT UID,OrderID,ZhuoTaiName FROM HisOrderZhuoTai" + " WHERE OrderID IN ( SELECT UID FROM HisOrderInfo WHERE BanCiHaoID = '" + EscapeSql(banci.UID) + "')");

            // Valid settlements and table rows are fetched once for the whole shift and indexed by
            // OrderID. Each order then reads its own rows from the lookups. An order with no rows
            // gets an empty sequence, because an ILookup returns an empty sequence for a missing
            // key.
            ILookup<string, Dictionary<string, object>> lstJieSuanAll = EntityTool.ToDictionaryList("SELECT HisOrderJieSuan.UID,HisOrderJieSuan.CWKMName,HisOrderJieSuan.ShiShouMoney,HisOrderJieSuan.OrderID FROM HisOrderJieSuan INNER JOIN HisOrderInfo ON HisOrderJieSuan.OrderID = HisOrderInfo.UID " + " WHERE HisOrderInfo.BanCiHaoID = '" + EscapeSql(banci.UID) + "' AND IsValid = 1").ToLookup(o => o["OrderID"].ToString());
            ILookup<string, Dictionary<string, object>> lstOrderDaTaiAll = orderZhuoTaiList.ToLookup(o => o["OrderID"].ToString());

            //循环输出结班明细
            for (int i = 0; i < orderList.Count; i++)
            {
                //每一笔账单
                Dictionary<string, object> orderInfo = orderList[i];


                List<Dictionary<string, object>> lstJieSuan = lstJieSuanAll[orderInfo["UID"].ToString()].ToList();
                List<Dictionary<string, object>> lstOrderDaTai = lstOrderDaTaiAll[orderInfo["UID"].ToString()].ToList();

                // For tables A and B, daTaiStr becomes "    (桌台：A,B)" and daTaiStr2 becomes "A,B".
                // The 76mm layout puts daTaiStr2 next to the bill number, and the other layouts
                // append daTaiStr after the discount.
                string daTaiStr = "";
                string daTaiStr2 = "";
                if (lstOrderDaTai != null && lstOrderDaTai.Count > 0)
                {
                    daTaiStr = "    (桌台：";
                    for (int j = 0; j < lstOrderDaTai.Count; j++)
                    {
                        daTaiStr += lstOrderDaTai[j]["ZhuoTaiName"]?.ToString();
                        daTaiStr2 += lstOrderDaTai[j]["ZhuoTaiName"]?.ToString();
                        if (j < lstOrderDaTai.Count - 1)
                        {
                            daTaiStr += ",";
                            daTaiStr2 += ",";
                        }
                    }

                    daTaiStr += ")";
                }

                if (ifZhenDa)
                {
                    // The 76mm layout puts bill number and tables on one line. The next line joins
                    // each payment as name：amount followed by " / ", then 优惠： with discount +
                    // exemption + rounding. For example, discounts 3, 2 and 0.5 show 5.5.
                    strBuilder.Append(GetPrintLine("" + orderInfo["OrderCode"]?.ToString() + "," + daTaiStr2, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    if (lstJieSuan != null && lstJieSuan.Count > 0)
                    {
                        string orderDetail = FixStringLength(" ", 4);
                        for (int j = 0; j < lstJieSuan.Count; j++)
                        {
                            Dictionary<string, object> itemJieSuan = lstJieSuan[j];
                            orderDetail = orderDetail + itemJieSuan["CWKMName"]?.ToString() + "：" +
                                          Formatter.DecimalMoneyFormatter(Convert.ToDecimal(itemJieSuan["ShiShouMoney"])) + " / ";
                        }

                        orderDetail = orderDetail + "优惠：" +
                                      Formatter.DecimalMoneyFormatter(Convert.ToDecimal(orderInfo["OrderZheKouMoney"]) +
                                                                      Convert.ToDecimal(orderInfo["OrderYouMianMoney"]) + Convert.ToDecimal(orderInfo["OrderMoLingMoney"]));
                        strBuilder.Append(GetPrintLine(orderDetail, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    }
                    else
                    {
                        strBuilder.Append(GetPrintLine(FixStringLength(" ", 4) + "优惠：" + Formatter.DecimalMoneyFormatter(Convert.ToDecimal(orderInfo["OrderZheKouMoney"]) + Convert.ToDecimal(orderInfo["OrderYouMianMoney"]) + Convert.ToDecimal(orderInfo["OrderMoLingMoney"])), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    }
                }
                else
                {
                    // Other papers print 账单号： on its own line. The payment line uses the label
                    // 优惠金额：, adds the bracketed table list, and ends with an extra CRLF that
                    // leaves a gap between orders.
                    strBuilder.Append(GetPrintLine("账单号：" + orderInfo["OrderCode"]?.ToString(), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));

                    if (lstJieSuan != null && lstJieSuan.Count > 0)
                    {
                        string orderDetail = FixStringLength(" ", 4);
                        for (int j = 0; j < lstJieSuan.Count; j++)
                        {
                            Dictionary<string, object> itemJieSuan = lstJieSuan[j];
                            orderDetail = orderDetail + itemJieSuan["CWKMName"]?.ToString() + "：" +
                                          Formatter.DecimalMoneyFormatter(Convert.ToDecimal(itemJieSuan["ShiShouMoney"])) + " / ";
                        }

                        orderDetail = orderDetail + "优惠金额：" +
                                      Formatter.DecimalMoneyFormatter(Convert.ToDecimal(orderInfo["OrderZheKouMoney"]) +
                                                                      Convert.ToDecimal(orderInfo["OrderYouMianMoney"]) + Convert.ToDecimal(orderInfo["OrderMoLingMoney"])) + daTaiStr + "\r\n";
                        strBuilder.Append(GetPrintLine(orderDetail, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    }
                    else
                    {
                        // An order with no valid settlement still prints its discount line and
                        // tables.
                        strBuilder.Append(GetPrintLine(FixStringLength(" ", 4) + "优惠金额：" +
                                                       Formatter.DecimalMoneyFormatter(Convert.ToDecimal(orderInfo["OrderZheKouMoney"]) +
                                                                                       Convert.ToDecimal(orderInfo["OrderYouMianMoney"]) + Convert.ToDecimal(orderInfo["OrderMoLingMoney"])) + daTaiStr,
                            E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    }
                }
            }

            return strBuilder.ToString();
        }

        /// <summary>
        /// 生成品项销售统计
        /// </summary>
        /// <param name="banCiID">班次ID</param>
        /// <param name="paperType">小票纸张规格</param>
        /// <param name="param">结班单打印参数</param>
        /// <param name="ifZhenDa">结班单纸张是否为76mm</param>
        /// <returns>返回品项销售统计的内容</returns>
        private string GenerateBanCiXiaoShou(string banCiID, E_PAPER_TYPE paperType, JieBanDan.Param param,
            bool ifZhenDa)
        {
            // An empty list comes back both when the shift sold nothing and when the query failed.
            // In either case the whole section, including its frame, is left out.
            List<Dictionary<string, object>> xiaoShouDishDetail = this.GetXiaoShouDishesForBanCi(banCiID, param); //从班次中导出销售品项

            if (xiaoShouDishDetail.Count <= 0)
            {
                return "";
            }

            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append(ifZhenDa ? PrintSeparatedLine(E_PAPER_TYPE.七十六毫米) : PrintSeparatedLine(paperType));
            strBuilder.Append(GetPrintLine("品项销售", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            strBuilder.Append(ifZhenDa ? PrintSeparatedLine(E_PAPER_TYPE.七十六毫米) : PrintSeparatedLine(paperType));

            // The column header depends on paper: 76mm when ifZhenDa, paper type value 0, and 58mm
            // with a narrower version when isAiBaoPrinter is set. These are the same branches the
            // rows and the total use below.
            if (ifZhenDa)
            {
                strBuilder.Append(GetPrintLine("品名                      数量    金额", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            }
            else if ((int)paperType == 0)
            {
                strBuilder.Append(GetPrintLine("品名                      数量        金额", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            }
            else if (paperType == E_PAPER_TYPE.五十八毫米)
            {
                if (!isAiBaoPrinter)
                {
                    strBuilder.Append(GetPrintLine("品名              数量      金额", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                }
                else
                {
                    strBuilder.Append(GetPrintLine("品名              数量   金额", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                }
            }

            // Rows come ordered by type, so a new type heading with separators is printed whenever
            // TypeName changes from the previous row. Quantity and money totals add every row,
            // whichever layout branch prints it.
            string tempTypeName = "";
            decimal totalDishNum = 0;
            decimal totalMoney = 0;
            for (int i = 0; i < xiaoShouDishDetail.Count; i++)
            {
                var xiaoShouDish = xiaoShouDishDetail[i];

                totalDishNum += Convert.ToDecimal(xiaoShouDish["DishNum"]);
                totalMoney += Convert.ToDecimal(xiaoShouDish["DishTotalMoney"]);
                if (!string.Equals(xiaoShouDish["TypeName"].ToString(), tempTypeName))
                {
                    tempTypeName = xiaoShouDish["TypeName"].ToString();
                    strBuilder.Append(ifZhenDa ? PrintSeparatedLine(E_PAPER_TYPE.七十六毫米) : PrintSeparatedLine(paperType));
                    strBuilder.Append(GetPrintLine(tempTypeName, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    strBuilder.Append(ifZhenDa ? PrintSeparatedLine(E_PAPER_TYPE.七十六毫米) : PrintSeparatedLine(paperType));
                }

                if (ifZhenDa)
                {
                    // 76mm columns are 22, 8 and 8. A name wider than 22 is printed alone,
                    // followed by quantity padded to 30 and money padded to 8. For example, a
                    // 24-unit name takes two lines.
                    if (GetStrLength(xiaoShouDish["DishName"].ToString().Trim()) <= 22)
                    {
                        strBuilder.Append(GetPrintLine(FixStringLength(xiaoShouDish["DishName"].ToString().Trim(), 22) +
                                                       FixLeftStringLength(GetSpecialUnitFormatter(Convert.ToDecimal(xiaoShouDish["DishNum"])) ?? "", 8,
                                                           E_DANJU_FONT_SIZE.正常大小) +
                                                       FixLeftStringLength(Formatter.GetMoneyFormatter(Convert.ToDecimal(xiaoShouDish["DishTotalMoney"])).ToString() ?? "", 8,
                                                           E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    }
                    else
                    {
                        strBuilder.Append(GetPrintLine(xiaoShouDish["DishName"].ToString().Trim(), E_DANJU_ALIGN.居左,
                            E_DANJU_FONT_SIZE.正常大小));
                        strBuilder.Append(GetPrintLine(FixLeftStringLength(
                            GetSpecialUnitFormatter(Convert.ToDecimal(xiaoShouDish["DishNum"])) ?? "", 30,
                            E_DANJU_FONT_SIZE.正常大小) +
                                                       FixLeftStringLength(Formatter
                                                               .GetMoneyFormatter(Convert.ToDecimal(xiaoShouDish["DishTotalMoney"])).ToString() ?? "", 8,
                                                           E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    }
                }
                else if ((int)paperType == 0)
                {
                    // Paper type value 0 uses columns of 20, 10 and 12. A longer name wraps, and
                    // quantity then pads to 30.
                    if (GetStrLength(xiaoShouDish["DishName"].ToString().Trim()) <= 20)
                    {
                        strBuilder.Append(GetPrintLine(FixStringLength(xiaoShouDish["DishName"].ToString().Trim(), 20) +
                                                       FixLeftStringLength(GetSpecialUnitFormatter(Convert.ToDecimal(xiaoShouDish["DishNum"])) ?? "", 10,
                                                           E_DANJU_FONT_SIZE.正常大小) +
                                                       FixLeftStringLength(Formatter.GetMoneyFormatter(Convert.ToDecimal(xiaoShouDish["DishTotalMoney"])).ToString() ?? "", 12,
                                                           E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    }
                    else
                    {
                        strBuilder.Append(GetPrintLine(xiaoShouDish["DishName"].ToString().Trim(), E_DANJU_ALIGN.居左,
                            E_DANJU_FONT_SIZE.正常大小));
                        strBuilder.Append(GetPrintLine(FixLeftStringLength(
                            GetSpecialUnitFormatter(Convert.ToDecimal(xiaoShouDish["DishNum"])) ?? "", 30,
                            E_DANJU_FONT_SIZE.正常大小) +
                                                       FixLeftStringLength(Formatter
                                                               .GetMoneyFormatter(Convert.ToDecimal(xiaoShouDish["DishTotalMoney"])).ToString() ?? "", 12,
                                                           E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    }
                }
                else if (paperType == E_PAPER_TYPE.五十八毫米)
                {
                    if (!isAiBaoPrinter)
                    {
                        // On 58mm, the normal columns are 15, 8 and 9, and a wrapped quantity pads
                        // to 23. With isAiBaoPrinter the columns are 16, 6 and 7, and a wrapped
                        // quantity pads to 22.
                        if (GetStrLength(xiaoShouDish["DishName"].ToString().Trim()) <= 15)
                        {
                            strBuilder.Append(GetPrintLine(FixStringLength(xiaoShouDish["DishName"].ToString().Trim(), 15) +
                                                           FixLeftStringLength(GetSpecialUnitFormatter(Convert.ToDecimal(xiaoShouDish["DishNum"])) ?? "", 8,
                                                               E_DANJU_FONT_SIZE.正常大小) +
                                                           FixLeftStringLength(Formatter.GetMoneyFormatter(Convert.ToDecimal(xiaoShouDish["DishTotalMoney"])).ToString() ?? "", 9,
                                                               E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        }
                        else
                        {
                            strBuilder.Append(GetPrintLine(xiaoShouDish["DishName"].ToString().Trim(), E_DANJU_ALIGN.居左,
                                E_DANJU_FONT_SIZE.正常大小));
                            strBuilder.Append(GetPrintLine(FixLeftStringLength(
                                    GetSpecialUnitFormatter(Convert.ToDecimal(xiaoShouDish["DishNum"])) ?? "", 23,
                                    E_DANJU_FONT_SIZE.正常大小) +
                                                           FixLeftStringLength(Formatter
                                                                   .GetMoneyFormatter(Convert.ToDecimal(xiaoShouDish["DishTotalMoney"]))
                                                                   .ToString() ?? "", 9,
                                                               E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        }
                    }
                    else
                    {
                        if (GetStrLength(xiaoShouDish["DishName"].ToString().Trim()) <= 16)
                        {
                            strBuilder.Append(GetPrintLine(FixStringLength(xiaoShouDish["DishName"].ToString().Trim(), 16) +
                                                           FixLeftStringLength(GetSpecialUnitFormatter(Convert.ToDecimal(xiaoShouDish["DishNum"])) ?? "", 6,
                                                               E_DANJU_FONT_SIZE.正常大小) +
                                                           FixLeftStringLength(Formatter.GetMoneyFormatter(Convert.ToDecimal(xiaoShouDish["DishTotalMoney"])).ToString() ?? "", 7,
                                                               E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        }
                        else
                        {
                            strBuilder.Append(GetPrintLine(xiaoShouDish["DishName"].ToString().Trim(), E_DANJU_ALIGN.居左,
                                E_DANJU_FONT_SIZE.正常大小));
                            strBuilder.Append(GetPrintLine(FixLeftStringLength(
                                    GetSpecialUnitFormatter(Convert.ToDecimal(xiaoShouDish["DishNum"])) ?? "", 22,
                                    E_DANJU_FONT_SIZE.正常大小) +
                                                           FixLeftStringLength(Formatter
                                                                   .GetMoneyFormatter(Convert.ToDecimal(xiaoShouDish["DishTotalMoney"]))
                                                                   .ToString() ?? "", 7,
                                                               E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        }
                    }

                }
            }

            // The total line uses the same column widths as the rows for each paper, in
            // double-height font.
            strBuilder.Append(PrintBlank());
            if (ifZhenDa)
            {
                strBuilder.Append(GetPrintLine(FixStringLength("合计", 22) + FixLeftStringLength(GetSpecialUnitFormatter(totalDishNum), 8, E_DANJU_FONT_SIZE.两倍高) + FixLeftStringLength(Formatter.DecimalMoneyFormatter(totalMoney), 8, E_DANJU_FONT_SIZE.两倍高), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));
            }
            else if ((int)paperType == 0)
            {
                strBuilder.Append(GetPrintLine(FixStringLength("合计", 20) + FixLeftStringLength(GetSpecialUnitFormatter(totalDishNum), 10, E_DANJU_FONT_SIZE.两倍高) + FixLeftStringLength(Formatter.DecimalMoneyFormatter(totalMoney), 12, E_DANJU_FONT_SIZE.两倍高), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));
            }
            else if (paperType == E_PAPER_TYPE.五十八毫米)
            {
                if (!isAiBaoPrinter)
                {
                    strBuilder.Append(GetPrintLine(FixStringLength("合计", 15) + FixLeftStringLength(GetSpecialUnitFormatter(totalDishNum), 8, E_DANJU_FONT_SIZE.两倍高) + FixLeftStringLength(Formatter.DecimalMoneyFormatter(totalMoney), 9, E_DANJU_FONT_SIZE.两倍高), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));
                }
                else
                {
                    strBuilder.Append(GetPrintLine(FixStringLength("合计", 16) + FixLeftStringLength(GetSpecialUnitFormatter(totalDishNum), 6, E_DANJU_FONT_SIZE.两倍高) + FixLeftStringLength(Formatter.DecimalMoneyFormatter(totalMoney), 7, E_DANJU_FONT_SIZE.两倍高), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));
                }
            }

            strBuilder.Append(ifZhenDa ? PrintSeparatedLine(E_PAPER_TYPE.七十六毫米) : PrintSeparatedLine(paperType));
            return strBuilder.ToString();
        }

        /// <summary>
        /// 获取班次销售项
        /// </summary>
        /// <param name="banCiID">班次ID</param>
        /// <param name="param">结班单打印参数</param>
        /// <returns>班次销售项</returns>
        private List<Dictionary<string, object>> GetXiaoShouDishesForBanCi(string banCiID, JieBanDan.Param param)
        {
            try
            {
                // Two flags pick one of four queries. Type mode groups by each dish's statistics
                // type, with '系统类型' when it has none; otherwise dishes are grouped by dish type
                // through an inner join. Package splitting lists package details instead of
                // package lines.
                bool showXiaoShouDanTypeMode = param.showXiaoShouDanTypeMode;
                bool chaiFenTaoCan = param.showXiaoShouDanChaiFenTaoCan;
                string sql = "";
                if (!showXiaoShouDanTypeMode)
                {
                    if (chaiFenTaoCan)
                    {
                        // Non-package dishes (IsPackage = 0) are unioned with package details. A
                        // detail's quantities are multiplied by the package's ordered quantity, so
                        // a package ordered 2 times containing 1 soup counts as 2 soups. Dishes
                        // without a matching BaseDishType row are left out.
                        sql = "SELECT DishName, SUM(DishTotalMoney) AS DishTotalMoney, SUM(DishNum + DishZengSongNum) AS DishNum,TypeName,PrintOrder FROM " +
                              "(SELECT HisOrderZhuoTaiDish.UID,HisOrderZhuoTaiDish.DishName,HisOrderZhuoTaiDish.DishTotalMoney,HisOrderZhuoTaiDish.DishNum,HisOrderZhuoTaiDish.DishZengSongNum,BaseDishType.TypeName,BaseDishType.PrintOrder " +
                              "FROM " +
                              " HisOrderZhuoTaiDish with(nolock) " +
                              " INNER JOIN BaseDishType with(nolock) ON HisOrderZhuoTaiDish.DishTypeID = BaseDishType.UID " +
                              " INNER JOIN HisOrderInfo with(nolock) ON HisOrderZhuoTaiDish.OrderID = HisOrderInfo.UID " +
                              " WHERE HisOrderZhuoTaiDish.IsPackage = 0 AND HisOrderInfo.BanCiHaoID = '" + EscapeSql(banCiID) + "' " +
                              " UNION " +
                              " SELECT HisOrderPackageDishDetail.UID,HisOrderPackageDishDetail.DishName,HisOrderPackageDishDetail.DishTotalMoney,HisOrderPackageDishDetail.DishNum * HisOrderZhuoTaiDish.DishNum " +
                              ",HisOrderPackageDishDetail.DishZengSongNum * HisOrderZhuoTaiDish.DishNum,BaseDishType.TypeName,BaseDishType.PrintOrder " +
                              " FROM " +
                              " HisOrderPackageDishDetail with(nolock) " +
                              " INNER JOIN BaseDishType with(nolock) ON HisOrderPackageDishDetail.DishTypeID = BaseDishType.UID " +
                              " INNER JOIN HisOrderZhuoTaiDish with(nolock) ON HisOrderZhuoTaiDish.UID = HisOrderPackageDishDetail.OrderZhuoTaiDishID " +
                              " INNER JOIN HisOrderInfo with(nolock) ON HisOrderPackageDishDetail.OrderID = HisOrderInfo.UID " +
                              " WHERE HisOrderInfo.BanCiHaoID = '" + EscapeSql(banCiID) + "') AS t " +
                              " GROUP BY DishName, TypeName, PrintOrder " +
                              " ORDER BY PrintOrder,TypeName,DishName";
                    }
                    else
                    {
                        // Without splitting, every table dish is grouped as it was ordered,
                        // package lines included, and package details are not read.
                        sql = "SELECT HisOrderZhuoTaiDish.DishName,SUM(HisOrderZhuoTaiDish.DishTotalMoney) AS DishTotalMoney,SUM(HisOrderZhuoTaiDish.DishNum + HisOrderZhuoTaiDish.DishZengSongNum) AS" +
                              "     DishNum,BaseDishType.TypeName,BaseDishType.PrintOrder " +
                              " FROM " +
                              " HisOrderZhuoTaiDish with(nolock) " +
                              " INNER JOIN BaseDishType with(nolock) ON HisOrderZhuoTaiDish.DishTypeID = BaseDishType.UID " +
                              " INNER JOIN HisOrderInfo with(nolock) ON HisOrderZhuoTaiDish.OrderID = HisOrderInfo.UID " +
                              " WHERE HisOrderInfo.BanCiHaoID = '" + EscapeSql(banCiID) + "' " +
                              " GROUP BY HisOrderZhuoTaiDish.DishName, BaseDishType.TypeName, BaseDishType.PrintOrder " +
                              " ORDER BY BaseDishType.PrintOrder,BaseDishType.TypeName,HisOrderZhuoTaiDish.DishName";
                    }
                    
                }
                else
                {
                    if (chaiFenTaoCan)
                    {
                        sql = "SELECT DishName, SUM(DishTotalMoney) AS DishTotalMoney, SUM(DishNum + DishZengSongNum) AS DishNum,TypeName,StatisticsCode FROM " +
                              "(SELECT HisOrderZhuoTaiDish.UID,HisOrderZhuoTaiDish.DishName,HisOrderZhuoTaiDish.DishTotalMoney,HisOrderZhuoTaiDish.DishNum,HisOrderZhuoTaiDish.DishZengSongNum,IFNULL(BaseDishStatisticsType.StatisticsName,'系统类型') AS TypeName,BaseDishStatisticsType.StatisticsCode " +
                              "FROM " +
                              " HisOrderZhuoTaiDish " +
                              " INNER JOIN BaseDish ON HisOrderZhuoTaiDish.DishID = BaseDish.UID " +
                              " LEFT JOIN BaseDishStatisticsType ON BaseDishStatisticsType.UID = BaseDish.StatisticsTypeID " +
                              " INNER JOIN HisOrderInfo ON HisOrderZhuoTaiDish.OrderID = HisOrderInfo.UID " +
                              " WHERE HisOrderZhuoTaiDish.IsPackage = 0 AND HisOrderInfo.BanCiHaoID = '" + EscapeSql(banCiID) + "' " +
                              " UNION " +
                              " SELECT HisOrderPackageDishDetail.UID,HisOrderPackageDishDetail.DishName,HisOrderPackageDishDetail.DishTotalMoney,HisOrderPackageDishDetail.DishNum * HisOrderZhuoTaiDish.DishNum " +
                              ",HisOrderPackageDishDetail.DishZengSongNum * HisOrderZhuoTaiDish.DishNum,IFNULL(BaseDishStatisticsType.StatisticsName,'系统类型') AS TypeName,BaseDishStatisticsType.StatisticsCode " +
                              " FROM " +
                              " HisOrderPackageDishDetail " +
                              " INNER JOIN BaseDish ON HisOrderPackageDishDetail.DishID = BaseDish.UID " +
                              " LEFT JOIN BaseDishStatisticsType ON BaseDishStatisticsType.UID = BaseDish.StatisticsTypeID " +
                              " INNER JOIN HisOrderZhuoTaiDish ON HisOrderZhuoTaiDish.UID = HisOrderPackageDishDetail.OrderZhuoTaiDishID " +
                              " INNER JOIN HisOrderInfo ON HisOrderPackageDishDetail.OrderID = HisOrderInfo.UID " +
                              " WHERE HisOrderInfo.BanCiHaoID = '" + EscapeSql(banCiID) + "') AS t " +
                              " GROUP BY DishName, TypeName,StatisticsCode " +
                              " ORDER BY StatisticsCode,TypeName,DishName";
                    }
                    else
                    {
                        sql = "SELECT HisOrderZhuoTaiDish.DishName,SUM(HisOrderZhuoTaiDish.DishTotalMoney) AS DishTotalMoney,SUM(HisOrderZhuoTaiDish.DishNum + HisOrderZhuoTaiDish.DishZengSongNum) AS DishNum,IFNULL(BaseDishStatisticsType.StatisticsName,'系统类型') AS TypeName,BaseDishStatisticsType.StatisticsCode " +
                              " FROM " +
                              " HisOrderZhuoTaiDish " +
                              " INNER JOIN BaseDish ON HisOrderZhuoTaiDish.DishID = BaseDish.UID " +
                              " LEFT JOIN BaseDishStatisticsType ON BaseDishStatisticsType.UID = BaseDish.StatisticsTypeID " +
                              " INNER JOIN HisOrderInfo ON HisOrderZhuoTaiDish.OrderID = HisOrderInfo.UID " +
                              " WHERE HisOrderInfo.BanCiHaoID = '" + EscapeSql(banCiID) + "' " +
                              " GROUP BY HisOrderZhuoTaiDish.DishName, BaseDishStatisticsType.StatisticsName,BaseDishStatisticsType.StatisticsCode " +
                              " ORDER BY BaseDishStatisticsType.StatisticsCode,BaseDishStatisticsType.StatisticsName,HisOrderZhuoTaiDish.DishName";
                    }
                }
                
                return EntityTool.ToDictionaryList(sql);
            }
            catch(Exception e)
            {
                // Errors are logged under the DanJu prefix, and an empty list is returned so the
                // caller prints nothing for item sales.
                Log.WriteLog("DanJu getXiaoShouDishes():\r\n" + e.ToString());
                return new List<Dictionary<string,object>>();
            }
        }

        /// <summary>
        /// 为结班单中写入结算信息
        /// </summary>
        /// <param name="ifShiShou">是否实收</param>
        /// <param name="banciID">班次ID</param>
        /// <param name="ifShowYHQType">是否展示优惠券类型</param>
        /// <param name="paperType">小票纸张规格</param>
        /// <param name="isFenTan">是否分摊</param>
        /// <returns>结算信息内容</returns>
        private string WriteJieSuanInfoForJieBan(bool ifShiShou, string banciID, bool ifShowYHQType, E_PAPER_TYPE paperType, bool isFenTan = false)
        {
            StringBuilder strBuilder = new StringBuilder();
            // ifShiShou picks the accounts whose IfShiShou flag is 1, or those where it is 0.
            // Valid settlements are summed and counted per account, then ordered by DisplayOrder.
            string shiShou = ifShiShou ? "BaseCaiWuKeMu.IfShiShou = 1" : "BaseCaiWuKeMu.IfShiShou = 0";

            string jieSuanSql = "SELECT t.*  FROM " +
                                " (SELECT  IFNULL(SUM(HisOrderJieSuan.ShiShouMoney),0) AS totalMoney, HisOrderJieSuan.CWKMID, HisOrderJieSuan.CWKMName,COUNT(HisOrderJieSuan.CWKMID) AS c " +
                                " FROM  " +
                                "  HisOrderJieSuan INNER JOIN HisOrderInfo ON HisOrderJieSuan.OrderID = HisOrderInfo.UID " +
                                "  INNER JOIN BaseCaiWuKeMu ON BaseCaiWuKeMu.UID = HisOrderJieSuan.CWKMID " +
                                " WHERE HisOrderJieSuan.IsValid = 1 AND HisOrderInfo.BanCiHaoID = '" + EscapeSql(banciID) +
                                "' AND " + shiShou + " GROUP BY HisOrderJieSuan.CWKMID, HisOrderJieSuan.CWKMName ) AS t " +
                                "INNER JOIN BaseCaiWuKeMu AS BaseCaiWuKeMu ON t.CWKMID = BaseCaiWuKeMu.UID " +
                                "ORDER BY BaseCaiWuKeMu.DisplayOrder";
            List<Dictionary<string, object>> jieSuanList = EntityTool.ToDictionaryList(jieSuanSql);
            // The apportioned callers pass isFenTan. It suppresses this heading and the subtotal
            // at the end, so the account lines blend into the enclosing section.
            if (!isFenTan)
            {
                strBuilder.Append(GetPrintLine(ifShiShou ? "实收" : "非实收", E_DANJU_ALIGN.居左,
                    E_DANJU_FONT_SIZE.正常大小));
            }
            decimal totalMoney = 0;
            int cishu = 0;
            for (int i = 0; i < jieSuanList.Count; i++)
            {
                Dictionary<string, object> jsItem = jieSuanList[i];
                totalMoney += Convert.ToDecimal(jsItem["totalMoney"]);
                cishu += Convert.ToInt32(jsItem["c"]);

                // An amount is negated only when non-received and apportioned are both true, so 30
                // prints as −30. In every other combination the stored sum is printed.
                string totalm = (ifShiShou || !isFenTan) ? 
                    Formatter.DecimalMoneyFormatter(Convert.ToDecimal(jsItem["totalMoney"])) :
                     Formatter.DecimalMoneyFormatter(-Convert.ToDecimal(jsItem["totalMoney"]));
               

                // Voucher accounts also show how many vouchers were used. That is the sum of
                // Memo1, read as an integer, over matching rows with a non-empty Memo1. The line
                // reads name(N笔)(M张): followed by the amount.
                if (IsSpecialPayManner(jsItem["CWKMID"].ToString(), "抵用券"))
                {
                    try
                    {
                        string csS = "SELECT IFNULL(Sum(CAST(Memo1 as integer)),0) AS count FROM (" +
                                     "       SELECT HisOrderJieSuan.UID, HisOrderJieSuan.StoreID, HisOrderJieSuan.OrderID,HisOrderJieSuan.Memo1" +
                                     "       FROM HisOrderJieSuan INNER JOIN BaseCaiWuKeMu ON HisOrderJieSuan.CWKMID = BaseCaiWuKeMu.UID" +
                                     "                            LEFT OUTER JOIN BaseCaiWuKeMuType ON BaseCaiWuKeMu.CWKMTypeID = BaseCaiWuKeMuType.UID" +
                                     "       WHERE  HisOrderJieSuan.IsValid = 1 AND (((HisOrderJieSuan.CWKMName = '抵用券') AND (BaseCaiWuKeMu.CWKMTypeID IS NULL OR " +
                                     "                BaseCaiWuKeMu.CWKMTypeID = ''))    OR   (BaseCaiWuKeMuType.Name = '抵用券')) " +
                                     "       AND OrderID IN (SELECT UID FROM HisOrderInfo WHERE BanCiHaoID = '" +
                                     EscapeSql(banciID) + "')  AND HisOrderJieSuan.Memo1 <> '' AND HisOrderJieSuan.CWKMID = '" + EscapeSql(jsItem["CWKMID"].ToString()) +
                                     "' ) as t";
                        int cs = Convert.ToInt32(DataManager.Instance.ExecuteScalar(csS));
                        //用券张数
                        string itemS = jsItem["CWKMName"] + "(" + Convert.ToInt32(jsItem["c"]).ToString() + "笔)(" + cs.ToString() + "张):";

                        // On 58mm, a label up to 22 units wide shares a right-aligned line with
                        // the amount. A longer label goes left-aligned on its own line and the
                        // amount right-aligned on the next. Other papers always use one line.
                        if (paperType == E_PAPER_TYPE.五十八毫米)
                        {
                            //字符长度
                            if (GetStrLength(itemS) <= 22)
                            {
                                strBuilder.Append(GetPrintLine(
                                    (jsItem["CWKMName"] + "(" + Convert.ToInt32(jsItem["c"]).ToString() + "笔)(" + cs.ToString() + "张):" +
                                     this.FixLeftStringLength(totalm, 10, E_DANJU_FONT_SIZE.正常大小)), E_DANJU_ALIGN.居右,
                                    E_DANJU_FONT_SIZE.正常大小));
                            }
                            else
                            {
                                strBuilder.Append(GetPrintLine(
                                    itemS,E_DANJU_ALIGN.居左,
                                    E_DANJU_FONT_SIZE.正常大小));
                                strBuilder.Append(GetPrintLine(totalm, E_DANJU_ALIGN.居右,
                                    E_DANJU_FONT_SIZE.正常大小));
                            }
                        }
                        else
                        {
                            strBuilder.Append(GetPrintLine(
                                (jsItem["CWKMName"] + "(" + Convert.ToInt32(jsItem["c"]).ToString() + "笔)(" + cs.ToString() + "张):" +
                                 this.FixLeftStringLength(totalm, 10, E_DANJU_FONT_SIZE.正常大小)), E_DANJU_ALIGN.居右,
                                E_DANJU_FONT_SIZE.正常大小));
                        }
                    }
                    catch (Exception)
                    {
                        // If the voucher-count query or its conversion throws, the account is
                        // still printed in the plain name(N笔): form.
                        string itemS = jsItem["CWKMName"] + "(" + Convert.ToInt32(jsItem["c"]).ToString() + "笔):";
                        if (paperType == E_PAPER_TYPE.五十八毫米)
                        {
                            if (GetStrLength(itemS) <= 22)
                            {
                                strBuilder.Append(GetPrintLine(
                                    (jsItem["CWKMName"] + "(" + Convert.ToInt32(jsItem["c"]).ToString() + "笔):" +
                                     this.FixLeftStringLength(totalm, 10, E_DANJU_FONT_SIZE.正常大小)), E_DANJU_ALIGN.居右,
                                    E_DANJU_FONT_SIZE.正常大小));
                            }
                            else
                            {
                                strBuilder.Append(GetPrintLine(
                                    itemS, E_DANJU_ALIGN.居左,
                                    E_DANJU_FONT_SIZE.正常大小));
                                strBuilder.Append(GetPrintLine(totalm, E_DANJU_ALIGN.居右,
                                    E_DANJU_FONT_SIZE.正常大小));
                            }
                        }
                        else
                        {
                            strBuilder.Append(GetPrintLine(
                                (jsItem["CWKMName"] + "(" + Convert.ToInt32(jsItem["c"]).ToString() + "笔):" +
                                 this.FixLeftStringLength(totalm, 10, E_DANJU_FONT_SIZE.正常大小)), E_DANJU_ALIGN.居右,
                                E_DANJU_FONT_SIZE.正常大小));
                        }
                        
                    }
                }
                else if (IsSpecialPayManner(jsItem["CWKMID"].ToString(), "优惠券"))
                {
                    // Coupon accounts are broken down by coupon type when ifShowYHQType is set. In
                    // that mode an empty breakdown prints nothing for the account. Any exception
                    // in this branch is swallowed, so the account's line is left out, although its
                    // money and count are still in the subtotal.
                    try
                    {
                        if (ifShowYHQType)
                        {
                            string dealWith = JieBanDanYHQDealWith(jsItem["CWKMID"].ToString(), banciID, paperType);
                            if (!string.IsNullOrWhiteSpace(dealWith))
                            {
                                strBuilder.Append(dealWith);
                            }
                        }
                        else
                        {
                            string itemS = jsItem["CWKMName"] + "(" + Convert.ToInt32(jsItem["c"]).ToString() + "笔):";
                            if (paperType == E_PAPER_TYPE.五十八毫米)
                            {
                                if (GetStrLength(itemS) <= 22)
                                {
                                    strBuilder.Append(GetPrintLine(
                                        (jsItem["CWKMName"] + "(" + Convert.ToInt32(jsItem["c"]).ToString() + "笔):" +
                                         this.FixLeftStringLength(totalm, 10, E_DANJU_FONT_SIZE.正常大小)), E_DANJU_ALIGN.居右,
                                        E_DANJU_FONT_SIZE.正常大小));
                                }
                                else
                                {
                                    strBuilder.Append(GetPrintLine(
                                        itemS, E_DANJU_ALIGN.居左,
                                        E_DANJU_FONT_SIZE.正常大小));
                                    strBuilder.Append(GetPrintLine(totalm, E_DANJU_ALIGN.居右,
                                        E_DANJU_FONT_SIZE.正常大小));
                                }
                            }
                            else
                            {
                                strBuilder.Append(GetPrintLine(
                                    (jsItem["CWKMName"] + "(" + Convert.ToInt32(jsItem["c"]).ToString() + "笔):" +
                                     this.FixLeftStringLength(totalm, 10, E_DANJU_FONT_SIZE.正常大小)), E_DANJU_ALIGN.居右,
                                    E_DANJU_FONT_SIZE.正常大小));
                            }
                            
                        }
                    }
                    catch (Exception)
                    {
                       
                    }
                }
                else
                {
                    // Every other account prints as name(N笔): followed by its amount, with the
                    // same 58mm wrapping at 22 units.
                    string itemS = jsItem["CWKMName"] + "(" + Convert.ToInt32(jsItem["c"]).ToString() + "笔):";
                    if (paperType == E_PAPER_TYPE.五十八毫米)
                    {
                        if (GetStrLength(itemS) <= 22)
                        {
                            strBuilder.Append(GetPrintLine(
                                (jsItem["CWKMName"] + "(" + Convert.ToInt32(jsItem["c"]).ToString() + "笔):" +
                                 this.FixLeftStringLength(totalm, 10, E_DANJU_FONT_SIZE.正常大小)), E_DANJU_ALIGN.居右,
                                E_DANJU_FONT_SIZE.正常大小));
                        }
                        else
                        {
                            strBuilder.Append(GetPrintLine(
                                itemS, E_DANJU_ALIGN.居左,
                                E_DANJU_FONT_SIZE.正常大小));
                            strBuilder.Append(GetPrintLine(totalm, E_DANJU_ALIGN.居右,
                                E_DANJU_FONT_SIZE.正常大小));
                        }
                    }
                    else
                    {
                        strBuilder.Append(GetPrintLine(
                            (jsItem["CWKMName"] + "(" + Convert.ToInt32(jsItem["c"]).ToString() + "笔):" +
                             this.FixLeftStringLength(totalm, 10, E_DANJU_FONT_SIZE.正常大小)), E_DANJU_ALIGN.居右,
                            E_DANJU_FONT_SIZE.正常大小));
                    }
     
                }
            }
            if (!isFenTan)
            {
                // The subtotal adds the stored sums before any negation, together with the total
                // settlement count.
                strBuilder.Append(GetPrintLine(
                    "小计(" + cishu.ToString() + "笔):" +
                    this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(totalMoney), 10,
                        E_DANJU_FONT_SIZE.正常大小),
                    E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
            }
            

            return strBuilder.ToString();
        }

        /// <summary>
        /// 处理结班单中的优惠券信息
        /// </summary>
        /// <param name="cwkmid">财务科目ID</param>
        /// <param name="banciID">班次ID</param>
        /// <param name="paperType">小票纸张规格</param>
        /// <returns>处理后的优惠券信息内容</returns>
        private string JieBanDanYHQDealWith(string cwkmid, string banciID, E_PAPER_TYPE paperType)
        {

            StringBuilder strBuilder = new StringBuilder();
            // Valid coupon settlements of one account within this shift. The account qualifies
            // when its name is '优惠券' with no type, or when its type is named '优惠券'.
            string sql = " select js.CWKMID,js.CWKMName,js.ShiShouMoney,js.Memo3 " +
                         "  from HisOrderJieSuan js " +
                         "  inner join BaseCaiWuKeMu cwkm on js.CWKMID=cwkm.UID " +
                         "  left join BaseCaiWuKeMuType cwkmtype on cwkm.CWKMTypeID=cwkmtype.UID " +
                         "  where js.IsValid=1 and  " +
                         " (((js.CWKMName = '优惠券') AND (cwkm.CWKMTypeID IS NULL OR cwkm.CWKMTypeID = '')) OR (cwkmtype.Name = '优惠券'))  "+
                         "   AND js.CWKMID='" + EscapeSql(cwkmid) + "' and js.OrderID in (SELECT UID FROM HisOrderInfo WHERE BanCiHaoID = '" + EscapeSql(banciID) + "') ";
            List<dynamic> itemData = EntityTool.ToEntityList<dynamic>(DataManager.Instance.ExecuteQueryReturnTable(sql));
            if (itemData.Count > 0)
            {
                List<Dictionary<string, object>> yhqType = new List<Dictionary<string, object>>();
                List<object> addTypeJudge = new List<object>();
                for (int i = 0; i < itemData.Count; i++)
                {
                    //把得到的优惠券类型（通过Memo3存储）进行统计
                    dynamic entity = itemData[i];
                    // A row with Memo3 holds Base64-encoded JSON giving the coupon type and use
                    // count. A row without Memo3 is counted once under the account name.
                    // addTypeJudge keeps each distinct type once, in first-seen order, and that
                    // order sets the print order.
                    if (entity.Memo3 != "")
                    {
                        dynamic itemDq = JsonTool.Deserialize<dynamic>(EncryptorManager.DecodeBase64(entity.Memo3));
                        Dictionary<string, object> itemCno = new Dictionary<string, object>();
                        itemCno["type"] = itemDq.type;
                        itemCno["usecount"] = itemDq.usecount;
                        itemCno["ShiShouMoney"] = entity.ShiShouMoney;
                        yhqType.Add(itemCno);
                        if (!addTypeJudge.Contains(itemDq.type))
                        {
                            addTypeJudge.Add(itemDq.type);
                        }
                    }
                    else
                    {
                        Dictionary<string, object> itemCno = new Dictionary<string, object>();
                        itemCno["type"] = entity.CWKMName;
                        itemCno["usecount"] = 1;
                        itemCno["ShiShouMoney"] = entity.ShiShouMoney;
                        yhqType.Add(itemCno);
                        if (!addTypeJudge.Contains(itemCno["type"]))
                        {
                            addTypeJudge.Add(itemCno["type"]);
                        }
                    }


                }
                // For each distinct type, every row is scanned, adding its money and use count.
                // For example, two type "1" rows with 2 and 1 uses and 20 and 10 money give 3 uses
                // and 30.
                for (int i = 0; i < addTypeJudge.Count; i++)
                {
                    decimal tempMoney = 0;
                    int countn = 0;
                    for (int j = 0; j < yhqType.Count; j++)
                    {
                        if (object.Equals(addTypeJudge[i], yhqType[j]["type"]))
                        {
                            tempMoney += Convert.ToDecimal(yhqType[j]["ShiShouMoney"]);
                            countn += Convert.ToInt32(yhqType[j]["usecount"]);
                        }
                    }

                    // The printed name comes from QuanNameConvertToChineseName. The amount is
                    // appended without padding, unlike the account lines in
                    // WriteJieSuanInfoForJieBan.
                    string itemStr = QuanNameConvertToChineseName(addTypeJudge[i].ToString()) + "(" +
                                     countn.ToString() + "笔):";
                    if (paperType == E_PAPER_TYPE.五十八毫米)
                    {
                        if (GetStrLength(itemStr) <= 22)
                        {
                            strBuilder.Append(GetPrintLine(
                                QuanNameConvertToChineseName(addTypeJudge[i].ToString()) + "(" +
                                countn.ToString() + "笔):" + Formatter.DecimalMoneyFormatter(tempMoney),
                                E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                        }
                        else
                        {
                            strBuilder.Append(GetPrintLine(
                                itemStr,
                                E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                            strBuilder.Append(GetPrintLine(
                                 Formatter.DecimalMoneyFormatter(tempMoney),
                                E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                        }
                    }
                    else
                    {
                        strBuilder.Append(GetPrintLine(
                            QuanNameConvertToChineseName(addTypeJudge[i].ToString()) + "(" +
                            countn.ToString() + "笔):" + Formatter.DecimalMoneyFormatter(tempMoney),
                            E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    }

                }
            }

            return strBuilder.ToString();

        }

        /// <summary>
        /// 优惠券类型转中文
        /// </summary>
        /// <param name="type">券类型</param>
        /// <returns>
        /// 转换后的中文名称
        /// </returns>
        private string QuanNameConvertToChineseName(string type)
        {
            // Maps the type codes "1", "2", "3" and "6" to fixed names. Any other value, including
            // an account name passed for rows without Memo3, is returned unchanged.
            string name = "";
            if (type == "1")
            {
                name = "现金券";
            }
            else if (type == "2")
            {
                name = "菜品券";
            }
            else if (type == "3")
            {
                name = "折扣券";
            }
            else if (type == "6")
            {
                name = "单品券";
            }
            else
            {
                name = type;
            }
            return name;
        }

        /// <summary>
        /// 获取结班单渠道订单统计信息
        /// </summary>
        /// <param name="banciID">班次ID</param>
        /// <returns>渠道订单统计信息</returns>
        private string GetJieBanDanChannelOrderStatistics(string banciID)
        {
            StringBuilder strBud = new StringBuilder();
            // The inner query labels each of the shift's orders by channel. A table whose Memo is
            // '1' means 打包, checked before the takeout source values; otherwise 堂食. Orders with no
            // settlement survive the left join and the IFNULL(js.IsValid,1) test. Results are
            // grouped per order, channel and IfShiShou, with IfShiShou read as 1 when there is no
            // account.
            List<Dictionary<string, object>> channelOrderList = EntityTool.ToDictionaryList(" select  t.OrderID,t.OrderYuanShiMoney ,IFNULL(SUM(js.ShiShouMoney),0) as ShiShouMoney,t.lx,IFNULL(cwkm.IfShiShou,1) as IfShiShou " +
                                                                                         " from( " +
                                                                                         " select distinct info.UID as OrderID, info.OrderYuanShiMoney, info.BanCiHaoID, " +
                                                                                         " case when zt.Memo = '1' then '打包'  " +
                                                                                         " when wm.Source = 12 then '饿了么' " +
                                                                                         " when wm.Source = 13 then '美团外卖' " +
                                                                                         " when wm.Source = 1 or wm.Source = 0 then '微信外卖'" +
                                                                                         " else '堂食' end as lx " +
                                                                                         " from HisOrderInfo info " +
                                                                                         " inner join HisOrderZhuoTai zt ON info.UID = zt.OrderID  " +
                                                                                         "  left join HisOrderWaiMaiAddress wm on info.UID = wm.OrderId " +
                                                                                         " where info.BanCiHaoID = '" + EscapeSql(banciID) + "' "+
                                                                                         " ) t " +
                                                                                         " left join  HisOrderJieSuan js on t.OrderID = js.OrderID " +
                                                                                         " left join BaseCaiWuKeMu cwkm on js.CWKMID = cwkm.UID " +
                                                                                         " where t.BanCiHaoID = '" + EscapeSql(banciID) + "' and IFNULL(js.IsValid,1)=1 " +
                                                                                         " group by  t.OrderID,t.lx, cwkm.IfShiShou, t.OrderYuanShiMoney " +
                                                                                         " order by lx ");
            // Channels print in this fixed order, not in the query's alphabetical order by label.
            string[] channelNames = new[] {"堂食", "打包", "微信外卖", "美团外卖","饿了么"};
            for (int i = 0; i < channelNames.Length; i++)
            {
                // Only received groups add to 账单实收. An order can appear once per IfShiShou group,
                // so countedOrderIDs makes sure each order's original amount and bill count are
                // taken once. For example, one order of 100 with 80 received and 20 non-received
                // gives 1 bill, a total of 100 and 80 received.
                var channelRows = channelOrderList.Where(o => string.Equals(o["lx"].ToString(), channelNames[i])).ToList();
                if (channelRows.Count > 0)
                {
                    decimal channelYuanShiMoney = 0;
                    decimal channelShiShouMoney = 0;
                    List<string> countedOrderIDs = new List<string>();
                    for (int j = 0; j < channelRows.Count; j++)
                    {
                        if (CommonTool.ConvertToBool(channelRows[j]["IfShiShou"]))
                        {
                            //实收
                            channelShiShouMoney += Convert.ToDecimal(channelRows[j]["ShiShouMoney"]);
                        }
                        var orderID = channelRows[j]["OrderID"].ToString();
                        if (countedOrderIDs.IndexOf(orderID) < 0)
                        {
                            channelYuanShiMoney += Convert.ToDecimal(channelRows[j]["OrderYuanShiMoney"]);
                            countedOrderIDs.Add(orderID);
                        }
                    }

                    if (strBud.Length > 0)
                    {
                        strBud.Append(this.PrintBlank());
                    }

                    strBud.Append(GetPrintLine(channelNames[i] + "    账单数：" + (this.FixLeftStringLength((countedOrderIDs.Count).ToString(), 10, E_DANJU_FONT_SIZE.正常大小)),
                        E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    strBud.Append(GetPrintLine(channelNames[i] + "  账单总额：" + (this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(channelYuanShiMoney), 10, E_DANJU_FONT_SIZE.正常大小)),
                        E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    strBud.Append(GetPrintLine(channelNames[i] + "  账单实收：" + (this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(channelShiShouMoney), 10, E_DANJU_FONT_SIZE.正常大小)),
                        E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));

                }
            }
            // The heading and blank line are put in front only when at least one channel printed,
            // so a shift with no orders returns an empty string.
            if (strBud.Length > 0)
            {
                strBud.Insert(0, this.PrintBlank());
                strBud.Insert(0, GetPrintLine("账单渠道统计：", E_DANJU_ALIGN.居左,
                    E_DANJU_FONT_SIZE.正常大小));
            }
            return strBud.ToString();
        }

        /// <summary>
        /// 统计结算数据
        /// </summary>
        /// <param name="jsList">统计结算列表</param>
        /// <param name="cwkmName">财务科目名称</param>
        /// <param name="money">金额</param>
        private void AddTongJiJieSuanList(SortedList<string, decimal> jsList, string cwkmName, decimal money)
        {
            // An existing key gets the new amount added and the result passed through
            // GetMoneyFormatter. A new key stores the amount as given. For example, 100 and then
            // −30 under the same name leave 70.
            if (jsList.ContainsKey(cwkmName))
            {
                jsList[cwkmName] = Formatter.GetMoneyFormatter(jsList[cwkmName] + money);
            }
            else
            {
                jsList[cwkmName] = money;
            }
        }


        /// <summary>
        /// 统计会员卡返值结算数据
        /// </summary>
        /// <param name="banCiID">班次ID</param>
        /// <param name="depositBackCount">返值次数</param>
        /// <param name="depositBackMoney">返值金额</param>
        private void CalDepositBackMoneyData(string banCiID, out int depositBackCount, out decimal depositBackMoney)
        {
            // Counts deposit refunds with BackType 1 on member-card accounts for this shift's
            // orders. The account qualifies by the same 会员卡 name-or-type rule as the consumption
            // query. Each refund row counts once, and BackMoney is summed.
            depositBackCount = 0;
            depositBackMoney = 0;
            List<Dictionary<string, object>> depositBackList = EntityTool.ToDictionaryList(" select d.UID,d.OrderID,sd.BackMoney " +
                                                                                           " from StoreDeposit d " +
                                                                                           " inner join StoreDepositBackIdea sd on d.UID = sd.DepositUID " +
                                                                                           " inner join BaseCaiWuKeMu c on d.CWKMUID = c.UID " +
                                                                                           " left join BaseCaiWuKeMuType ct ON c.CWKMTypeID = ct.UID " +
                                                                                           " where sd.BackType = 1 and" +
                                                                                           "(((d.CWKMName LIKE '%会员卡%') AND" +
                                                                                           "(c.CWKMTypeID IS NULL OR" +
                                                                                           " c.CWKMTypeID = '')) OR" +
                                                                                           "(ct.Name = '会员卡'))" +
                                                                                           " AND OrderID IN" +
                                                                                           "(SELECT UID FROM HisOrderInfo WHERE BanCiHaoID = '" + EscapeSql(banCiID) + "') ");
            depositBackCount = depositBackList.Count;
            depositBackMoney = Formatter.GetMoneyFormatter(depositBackList.Sum(o => Convert.ToDecimal(o["BackMoney"])));
        }

        /// <summary>
        /// 获取收银员收费情况汇总数据
        /// </summary>
        /// <param name="banCiID">班次ID</param>
        /// <param name="isPrint">是否打印</param>
        /// <returns>收银员收费情况统计信息</returns>
        private string GetEachWaiterShouFeiSummary(string banCiID, bool isPrint)
        {
            StringBuilder builder = new StringBuilder();
            // Only when showPayDetail is set. Valid settlements are grouped by the name of the
            // user who entered them, or '未知' when that user cannot be found, and by account. Rows
            // come sorted by name, so a name heading is printed each time the name changes.
            if (isPrint)
            {
                try
                {
                    List<Dictionary<string, object>> itemList = EntityTool.ToDictionaryList(" select IFNULL(SysGroupUser.TrueName,'未知') as TrueName,HisOrderJieSuan.CWKMName,SUM(ShiShouMoney) as TotalMoney " +
                                                                                             " from HisOrderInfo " +
                                                                                             " inner join HisOrderJieSuan on HisOrderInfo.UID=HisOrderJieSuan.OrderID " +
                                                                                             "  left join SysGroupUser on SysGroupUser.UID=HisOrderJieSuan.AddUser " +
                                                                                             " where HisOrderInfo.BanCiHaoID='" + EscapeSql(banCiID) + "' " +
                                                                                             " and HisOrderJieSuan.IsValid = 1 " +
                                                                                             " group by SysGroupUser.TrueName,HisOrderJieSuan.CWKMName " +
                                                                                             " order by SysGroupUser.TrueName ");
                    if (itemList.Count > 0)
                    {
                        builder.Append(GetPrintLine("移动端收费明细：", E_DANJU_ALIGN.居左,
                            E_DANJU_FONT_SIZE.正常大小));
                        string tempName = "";
                        for (int i = 0; i < itemList.Count; i++)
                        {
                            if (string.IsNullOrWhiteSpace(tempName) || !string.Equals(itemList[i]["TrueName"].ToString(), tempName))
                            {
                                tempName = itemList[i]["TrueName"].ToString();
                                builder.Append(GetPrintLine(tempName + "：", E_DANJU_ALIGN.居左,
                                    E_DANJU_FONT_SIZE.正常大小));
                            }
                            builder.Append(GetPrintLine(itemList[i]["CWKMName"]?.ToString() + "：" + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(itemList[i]["TotalMoney"])), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                        }
                        builder.Append(PrintBlank());

                    }
                }
                catch (Exception e)
                {
                    // A failure is logged, and whatever lines were already appended to this
                    // section's builder are still returned.
                    Log.WriteLog("JieBanDan GetEachWaiterShouFeiSummary():" + e.ToString());
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// 获取结班单美团团购券验证信息
        /// </summary>
        /// <param name="banCiID">班次ID</param>
        /// <param name="paperType">小票纸张规格</param>
        /// <returns>美团团购券验证信息</returns>
        private string GetMeiTuanCouponsInfoForJBD(string banCiID, E_PAPER_TYPE paperType)
        {
            StringBuilder strBuilder = new StringBuilder();
            try
            {
                // An empty string is returned when the group-purchase flag is off. Both queries
                // are limited to accounts with no type. The first fetches received rows, and the
                // second fetches the matching discount rows.
                if (!param.showGroupPurchaseCoupon)
                {
                    return strBuilder.ToString();
                }

                List<Dictionary<string, object>> couponsList = EntityTool.ToDictionaryList(" select info.OrderCode,js.CWKMID,js.CWKMName,js.ShiShouMoney,js.ShouDaoMoney,js.Memo1 as Num,js.Memo3,Related,js.Memo4 " +
                                                                                            " from HisOrderInfo info " +
                                                                                            " inner join HisOrderJieSuan js on info.UID = js.OrderID " +
                                                                                            " inner join BaseCaiWuKeMu cwkm on js.CWKMID = cwkm.UID " +
                                                                                            " where js.CWKMName = '美团团购实收' and info.BanCiHaoID = '" + EscapeSql(banCiID) + "' and IsValid = 1 and IFNULL(cwkm.CWKMTypeID, '') = '' ");
                List<Dictionary<string, object>> couponsList2 = EntityTool.ToDictionaryList(" select info.OrderCode,js.UID,js.CWKMID,js.CWKMName,js.ShiShouMoney,js.ShouDaoMoney,js.Memo1 as Num,js.Memo3,Related,js.Memo4 " +
                                                                                            " from HisOrderInfo info " +
                                                                                            " inner join HisOrderJieSuan js on info.UID = js.OrderID " +
                                                                                            " inner join BaseCaiWuKeMu cwkm on js.CWKMID = cwkm.UID " +
                                                                                            " where js.CWKMName = '美团团购优惠' and info.BanCiHaoID = '" + EscapeSql(banCiID) + "' and IsValid = 1 and IFNULL(cwkm.CWKMTypeID, '') = '' ");
                SortedList<string, Dictionary<string, object>> zhqList = new SortedList<string, Dictionary<string, object>>();

                foreach (var couponJieSuan in couponsList)
                {
                    // A received row's Related field holds the UID of its discount row. Only the
                    // first match is used, and its ShiShouMoney is that row's discount.
                    List<Dictionary<string, object>> youHuiJieSuanList = couponsList2.Where(o => string.Equals(o["UID"].ToString(), couponJieSuan["Related"].ToString())).ToList();
                    decimal jiesuanYouhui = 0;//结算表中，结算优惠的金额
                    if (youHuiJieSuanList.Count > 0)
                    {
                        jiesuanYouhui = Convert.ToDecimal(youHuiJieSuanList[0]["ShiShouMoney"]);
                    }

                    // Only rows with Memo3 are counted. A row whose Memo4 is "1" gets a fixed
                    // self-service title. Otherwise the title is couponTitle from the Base64 JSON,
                    // trimmed. A row that ends up with no title is skipped.
                    if (couponJieSuan["Memo3"] != null && !string.IsNullOrWhiteSpace(couponJieSuan["Memo3"].ToString()))
                    {
                        string couponTitle = "";
                        if (!object.Equals(null, couponJieSuan["Memo4"]) && string.Equals("1", couponJieSuan["Memo4"].ToString()))
                        {
                            couponTitle = "小程序美团自助验券";
                        }
                        else if (!object.Equals(null, couponJieSuan["Memo3"]) && !string.IsNullOrWhiteSpace(couponJieSuan["Memo3"].ToString()))
                        {
                            Dictionary<string, object> memo3Info = JsonTool.ToDictionary(EncryptorManager.DecodeBase64(couponJieSuan["Memo3"].ToString()));
                            couponTitle = memo3Info.ContainsKey("couponTitle") ? memo3Info["couponTitle"].ToString().Trim() : "";
                        }

                        if (!string.IsNullOrWhiteSpace(couponTitle))
                        {
                            // Groups rows by title, adding each row's Memo1 count. The money is
                            // the received amount alone when showShiShouMoneyGroupPurchaseCoupon
                            // is set, and received plus the linked discount otherwise. For
                            // example, 40 received with a 10 discount adds 40 or 50.
                            if (zhqList.ContainsKey(couponTitle))
                            {
                                Dictionary<string, object> couponSummary = zhqList[couponTitle];
                                couponSummary["CouponNum"] = Convert.ToInt32(couponSummary["CouponNum"]) + Convert.ToInt32(couponJieSuan["Num"]);
                                if (param.showShiShouMoneyGroupPurchaseCoupon)
                                {
                                    couponSummary["CouponMoney"] = Convert.ToDecimal(couponSummary["CouponMoney"]) + Convert.ToDecimal(couponJieSuan["ShiShouMoney"]);
                                }
                                else
                                {
                                    couponSummary["CouponMoney"] = Convert.ToDecimal(couponSummary["CouponMoney"]) + Convert.ToDecimal(couponJieSuan["ShiShouMoney"]) + jiesuanYouhui;
                                }
                            }
                            else
                            {
                                Dictionary<string, object> newCouponSummary = new Dictionary<string, object>();
                                newCouponSummary["CouponName"] = couponTitle.Trim();
                                newCouponSummary["CouponNum"] = Convert.ToInt32(couponJieSuan["Num"]);
                                if (param.showShiShouMoneyGroupPurchaseCoupon)
                                {
                                    newCouponSummary["CouponMoney"] = Convert.ToDecimal(couponJieSuan["ShiShouMoney"]);
                                }
                                else
                                {
                                    newCouponSummary["CouponMoney"] = Convert.ToDecimal(couponJieSuan["ShiShouMoney"]) + jiesuanYouhui;
                                }
                                zhqList.Add(couponTitle, newCouponSummary);
                            }
                        }
                    }
                }

                if (zhqList.Count > 0)
                {
                    strBuilder.Append(PrintBlank());
                    strBuilder.Append(GetPrintLine("美团验券统计：", E_DANJU_ALIGN.居左,
                        E_DANJU_FONT_SIZE.正常大小));
                    // Header and columns depend on paper: type value 0 uses 20, 10 and 12; 58mm
                    // uses 15, 8 and 9; any other paper, including the forced 76mm, uses 22, 8 and
                    // 8. Titles print in SortedList key order.
                    if ((int)paperType == 0)
                    {
                        strBuilder.Append(GetPrintLine("券名                      数量        金额", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    }
                    else if (paperType == E_PAPER_TYPE.五十八毫米)
                    {
                        strBuilder.Append(GetPrintLine("券名              数量      金额", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    }
                    else
                    {
                        strBuilder.Append(GetPrintLine("券名                      数量    金额", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    }
                    
                    foreach (Dictionary<string, object> couponSummary in zhqList.Values)
                    {
                        if ((int)paperType == 0)
                        {
                            if (this.GetStrLength(couponSummary["CouponName"].ToString()) <= 20)
                            {
                                strBuilder.Append(GetPrintLine(this.FixStringLength(couponSummary["CouponName"].ToString(), 20) + this.FixLeftStringLength(couponSummary["CouponNum"].ToString(), 10, E_DANJU_FONT_SIZE.正常大小) + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(couponSummary["CouponMoney"])), 12, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                            }
                            else
                            {
                                strBuilder.Append(GetPrintLine(couponSummary["CouponName"].ToString(), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                                strBuilder.Append(GetPrintLine(FixLeftStringLength(couponSummary["CouponNum"].ToString(), 30, E_DANJU_FONT_SIZE.正常大小) + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(couponSummary["CouponMoney"])), 12, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                            }
                        }
                        else if (paperType == E_PAPER_TYPE.五十八毫米)
                        {
                            if (this.GetStrLength(couponSummary["CouponName"].ToString()) <= 15)
                            {
                                strBuilder.Append(GetPrintLine(this.FixStringLength(couponSummary["CouponName"].ToString(), 15) + this.FixLeftStringLength(couponSummary["CouponNum"].ToString(), 8, E_DANJU_FONT_SIZE.正常大小) + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(couponSummary["CouponMoney"])), 9, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                            }
                            else
                            {
                                strBuilder.Append(GetPrintLine(couponSummary["CouponName"].ToString(), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                                strBuilder.Append(GetPrintLine(FixLeftStringLength(couponSummary["CouponNum"].ToString(), 23, E_DANJU_FONT_SIZE.正常大小) + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(couponSummary["CouponMoney"])), 9, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                            }
                        }
                        else
                        {
                            if (this.GetStrLength(couponSummary["CouponName"].ToString()) <= 22)
                            {
                                strBuilder.Append(GetPrintLine(this.FixStringLength(couponSummary["CouponName"].ToString(), 22) + this.FixLeftStringLength(couponSummary["CouponNum"].ToString(), 8, E_DANJU_FONT_SIZE.正常大小) + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(couponSummary["CouponMoney"])), 8, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                            }
                            else
                            {
                                strBuilder.Append(GetPrintLine(couponSummary["CouponName"].ToString(), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                                strBuilder.Append(GetPrintLine(FixLeftStringLength(couponSummary["CouponNum"].ToString(), 30, E_DANJU_FONT_SIZE.正常大小) + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(couponSummary["CouponMoney"])), 8, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("JieBanDan GetMeiTuanCouponsInfoForJBD():" + e.ToString());
            }
            return strBuilder.ToString();
        }

        /// <summary>
        /// 获取抖音券验证信息
        /// </summary>
        /// <param name="banCiID">班次ID</param>
        /// <param name="paperType">小票纸张规格</param>
        /// <returns>抖音券验证信息</returns>
        private string GetTiktokCouponsInfoForJBD(string banCiID, E_PAPER_TYPE paperType)
        {
            StringBuilder strBuilder = new StringBuilder();
            try
            {
                // Same shape as the other coupon summary, with three differences. Received rows
                // must have account type UID '1032'. Discount rows are not filtered by type. The
                // title is read only from Memo3, and it is used untrimmed as the key but shown
                // trimmed.
                if (!param.showGroupPurchaseCoupon)
                {
                    return strBuilder.ToString();
                }

                List<Dictionary<string, object>> couponsList = EntityTool.ToDictionaryList(" select info.OrderCode,js.CWKMID,js.CWKMName,js.ShiShouMoney,js.ShouDaoMoney,js.Memo1 as Num,js.Memo3,Related " +
                                                                                            " from HisOrderInfo info " +
                                                                                            " inner join HisOrderJieSuan js on info.UID = js.OrderID " +
                                                                                            " inner join BaseCaiWuKeMu cwkm on js.CWKMID = cwkm.UID " +
                                                                                            " inner join BaseCaiWuKeMuType ct on cwkm.CWKMTypeID = ct.UID " +
                                                                                            " where ct.UID = '1032' and js.CWKMName = '抖音团购实收' and info.BanCiHaoID = '" + EscapeSql(banCiID) + "' and IsValid = 1 ");
                List<Dictionary<string, object>> couponsList2 = EntityTool.ToDictionaryList(" select info.OrderCode,js.UID,js.CWKMID,js.CWKMName,js.ShiShouMoney,js.ShouDaoMoney,js.Memo1 as Num,js.Memo3,Related " +
                                                                                            " from HisOrderInfo info " +
                                                                                            " inner join HisOrderJieSuan js on info.UID = js.OrderID " +
                                                                                            " inner join BaseCaiWuKeMu cwkm on js.CWKMID = cwkm.UID " +
                                                                                            " where js.CWKMName = '抖音团购优惠' and info.BanCiHaoID = '" + EscapeSql(banCiID) + "' and IsValid = 1  ");
                SortedList<string, Dictionary<string, object>> zhqList = new SortedList<string, Dictionary<string, object>>();

                foreach (var couponJieSuan in couponsList)
                {
                    List<Dictionary<string, object>> youHuiJieSuanList = couponsList2.Where(o => string.Equals(o["UID"].ToString(), couponJieSuan["Related"].ToString())).ToList();
                    decimal jiesuanYouhui = 0;//结算表中，结算优惠的金额
                    if (youHuiJieSuanList.Count > 0)
                    {
                        jiesuanYouhui = Convert.ToDecimal(youHuiJieSuanList[0]["ShiShouMoney"]);
                    }

                    if (couponJieSuan["Memo3"] != null && !string.IsNullOrWhiteSpace(couponJieSuan["Memo3"].ToString()))
                    {
                        Dictionary<string, object> memo3Info = JsonTool.ToDictionary(EncryptorManager.DecodeBase64(couponJieSuan["Memo3"].ToString()));
                        string couponTitle = "";
                        if (memo3Info.ContainsKey("couponTitle"))
                        {
                            couponTitle = memo3Info["couponTitle"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(couponTitle))
                        {
                            if (zhqList.ContainsKey(couponTitle))
                            {
                                Dictionary<string, object> couponSummary = zhqList[couponTitle];
                                couponSummary["CouponNum"] = Convert.ToInt32(couponSummary["CouponNum"]) + Convert.ToInt32(couponJieSuan["Num"]);
                                if (param.showShiShouMoneyGroupPurchaseCoupon)
                                {
                                    couponSummary["CouponMoney"] = Convert.ToDecimal(couponSummary["CouponMoney"]) + Convert.ToDecimal(couponJieSuan["ShiShouMoney"]);
                                }
                                else
                                {
                                    couponSummary["CouponMoney"] = Convert.ToDecimal(couponSummary["CouponMoney"]) + Convert.ToDecimal(couponJieSuan["ShiShouMoney"]) + jiesuanYouhui;
                                }
                            }
                            else
                            {
                                Dictionary<string, object> newCouponSummary = new Dictionary<string, object>();
                                newCouponSummary["CouponName"] = couponTitle.Trim();
                                newCouponSummary["CouponNum"] = Convert.ToInt32(couponJieSuan["Num"]);
                                if (param.showShiShouMoneyGroupPurchaseCoupon)
                                {
                                    newCouponSummary["CouponMoney"] = Convert.ToDecimal(couponJieSuan["ShiShouMoney"]);
                                }
                                else
                                {
                                    newCouponSummary["CouponMoney"] = Convert.ToDecimal(couponJieSuan["ShiShouMoney"]) + jiesuanYouhui;
                                }
                                zhqList.Add(couponTitle, newCouponSummary);
                            }
                        }
                    }
                }

                if (zhqList.Count > 0)
                {
                    strBuilder.Append(PrintBlank());
                    strBuilder.Append(GetPrintLine("抖音验券统计：", E_DANJU_ALIGN.居左,
                        E_DANJU_FONT_SIZE.正常大小));
                    if ((int)paperType == 0)
                    {
                        strBuilder.Append(GetPrintLine("券名                      数量        金额", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    }
                    else if (paperType == E_PAPER_TYPE.五十八毫米)
                    {
                        strBuilder.Append(GetPrintLine("券名              数量      金额", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    }
                    else
                    {
                        strBuilder.Append(GetPrintLine("券名                      数量    金额", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    }

                    foreach (Dictionary<string, object> couponSummary in zhqList.Values)
                    {
                        if ((int)paperType == 0)
                        {
                            if (this.GetStrLength(couponSummary["CouponName"].ToString()) <= 20)
                            {
                                strBuilder.Append(GetPrintLine(this.FixStringLength(couponSummary["CouponName"].ToString(), 20) + this.FixLeftStringLength(couponSummary["CouponNum"].ToString(), 10, E_DANJU_FONT_SIZE.正常大小) + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(couponSummary["CouponMoney"])), 12, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                            }
                            else
                            {
                                strBuilder.Append(GetPrintLine(couponSummary["CouponName"].ToString(), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                                strBuilder.Append(GetPrintLine(FixLeftStringLength(couponSummary["CouponNum"].ToString(), 30, E_DANJU_FONT_SIZE.正常大小) + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(couponSummary["CouponMoney"])), 12, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                            }
                        }
                        else if (paperType == E_PAPER_TYPE.五十八毫米)
                        {
                            if (this.GetStrLength(couponSummary["CouponName"].ToString()) <= 15)
                            {
                                strBuilder.Append(GetPrintLine(this.FixStringLength(couponSummary["CouponName"].ToString(), 15) + this.FixLeftStringLength(couponSummary["CouponNum"].ToString(), 8, E_DANJU_FONT_SIZE.正常大小) + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(couponSummary["CouponMoney"])), 9, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                            }
                            else
                            {
                                strBuilder.Append(GetPrintLine(couponSummary["CouponName"].ToString(), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                                strBuilder.Append(GetPrintLine(FixLeftStringLength(couponSummary["CouponNum"].ToString(), 23, E_DANJU_FONT_SIZE.正常大小) + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(couponSummary["CouponMoney"])), 9, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                            }
                        }
                        else
                        {
                            if (this.GetStrLength(couponSummary["CouponName"].ToString()) <= 22)
                            {
                                strBuilder.Append(GetPrintLine(this.FixStringLength(couponSummary["CouponName"].ToString(), 22) + this.FixLeftStringLength(couponSummary["CouponNum"].ToString(), 8, E_DANJU_FONT_SIZE.正常大小) + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(couponSummary["CouponMoney"])), 8, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                            }
                            else
                            {
                                strBuilder.Append(GetPrintLine(couponSummary["CouponName"].ToString(), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                                strBuilder.Append(GetPrintLine(FixLeftStringLength(couponSummary["CouponNum"].ToString(), 30, E_DANJU_FONT_SIZE.正常大小) + this.FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(couponSummary["CouponMoney"])), 8, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("JieBanDan GetTiktokCouponsInfoForJBD():" + e.ToString());
            }
            return strBuilder.ToString();
        }

        /// <summary>
        /// 获取结班单打印标题文本
        /// </summary>
        /// <param name="paperType">小票纸张规格</param>
        /// <param name="ifZhenDa">结班单纸张是否为76mm</param>
        /// <returns>结班单打印标题文本</returns>
        private TitleModel GetPrintTextForJieBanDan(E_PAPER_TYPE paperType, bool ifZhenDa)
        {
            // Sets the header and column widths for the type and statistics-type tables. Paper
            // types without their own branch keep the first defaults, 22/10/10. 76mm uses
            // 18/10/10, and 58mm uses 12/10/10 or 10/9/10 when isAiBaoPrinter is set.
            TitleModel model = new TitleModel();
            model.Title = "品名                        数量      金额";
            model.FirstColumn = 22;
            model.SecondColumn = 10;
            model.ThirdColumn = 10;

            if (ifZhenDa)
            {
                model.Title = "品名                    数量      金额";
                model.FirstColumn = 18;
                model.SecondColumn = 10;
                model.ThirdColumn = 10;
            }
            else if ((int)paperType == 0)
            {
                model.Title = "品名                        数量      金额";
                model.FirstColumn = 22;
                model.SecondColumn = 10;
                model.ThirdColumn = 10;
            }
            else if (paperType == E_PAPER_TYPE.五十八毫米)
            {
                if (!isAiBaoPrinter)
                {
                    model.Title = "品名              数量      金额";
                    model.FirstColumn = 12;
                    model.SecondColumn = 10;
                    model.ThirdColumn = 10;
                }
                else
                {
                    model.Title = "品名           数量      金额";
                    model.FirstColumn = 10;
                    model.SecondColumn = 9;
                    model.ThirdColumn = 10;
                }
            }

            return model;
        }
        
        /// <summary>
        /// 结班单打印参数
        /// </summary>
        public class Param
        {
            /// <summary>
            /// 分摊非实收
            /// </summary>
            public bool showFenTanFeiShiShou;

            /// <summary>
            /// 显示标题方式默认为0只显示结班单，1时显示门店名称和结班单，2时只显示门店名称
            /// </summary>
            public int titleShowMode;

            /// <summary>
            /// 打印班次明细
            /// </summary>
            public bool showPrintBanCiDetail;

            /// <summary>
            /// 打印班次销售
            /// </summary>
            public bool showPrintBanCiXiaoShou;

            /// <summary>
            /// 是否使用会员
            /// </summary>
            public bool showUseMember;

            /// <summary>
            /// 是否支持盲结
            /// </summary>
            public bool showIfBlind;

            /// <summary>
            /// 销售单打印方式（打印统计类型）
            /// </summary>
            public bool showXiaoShouDanTypeMode;

            /// <summary>
            /// 打印应缴现金
            /// </summary>
            public bool showYongJiaoXianJin;

            /// <summary>
            /// 所有付款方式合计
            /// </summary>
            public bool showAllPaymentTotal;

            /// <summary>
            /// 打印打印次数
            /// </summary>
            public bool showPrintCount;

            /// <summary>
            /// 显示收费明细
            /// </summary>
            public bool showPayDetail;

            /// <summary>
            /// 显示优惠券二级分类统计
            /// </summary>
            public bool showYHQType;

            /// <summary>
            /// 打印发票金额和发票张数
            /// </summary>
            public bool showFPMoney;

            /// <summary>
            /// 显示账单渠道统计
            /// </summary>
            public bool showChannelOrderStatistics;

            /// <summary>
            /// 是否显示团购实收金额
            /// </summary>
            public bool showShiShouMoneyGroupPurchaseCoupon;

            /// <summary>
            /// 显示餐别标识
            /// </summary>
            public bool showCanBie;

            /// <summary>
            /// 显示品项统计类别
            /// </summary>
            public bool showDishStatisticsType = true;

            /// <summary>
            /// 显示统计类别统计信息
            /// </summary>
            public bool showStatisticsType = true;

            /// <summary>
            /// 显示财务统计
            /// </summary>
            public bool showFinancialStatistics = true;

            /// <summary>
            /// 显示付款方式统计
            /// </summary>
            public bool showPayMentStatistics = true;

            /// <summary>
            /// 标题字号
            /// </summary>
            public int titleFont = 3;

            /// <summary>
            /// 销售单中套餐是否单个拆分打印
            /// </summary>
            public bool showXiaoShouDanChaiFenTaoCan = true;

            /// <summary>
            /// 显示退赠统计信息
            /// </summary>
            public bool showTuiZengInfo = true;

            /// <summary>
            /// 显示外卖统计
            /// </summary>
            public bool showWaiMai = true;

            /// <summary>
            /// 显示团购验券信息
            /// </summary>
            public bool showGroupPurchaseCoupon = true;
        }

        /// <summary>
        /// 标题Model
        /// </summary>
        private class TitleModel
        {
            /// <summary>
            /// 标题
            /// </summary>
            /// <value>标题</value>
            public string Title
            {
                // Printed as is, on the line right after each statistics heading.
                get;
            
                set;
            }
    
            /// <summary>
            /// 第一列的位置
            /// </summary>
            /// <value>第一列的位置</value>
            public int FirstColumn
            {
                // This value is a width, not a position. Names whose GetStrLength is at most this
                // value share a line with their numbers, and the name column is padded to it.
                get; 
                set;
            }

            /// <summary>
            /// 第二列的位置
            /// </summary>
            /// <value>第二列的位置</value>
            public int SecondColumn
            {
                // The width the quantity is right-aligned in.
                get; 
                set;
            }
    
            /// <summary>
            /// 第三列的位置
            /// </summary>
            /// <value>第三列的位置</value>
            public int ThirdColumn
            {
                // The width the money is right-aligned in.
                get; 
                set;
            }
        }
    }
}
