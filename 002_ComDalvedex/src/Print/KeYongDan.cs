/*
 * Builds the printable text of a customer receipt for one table order. Generate reads the table
 * row, its order and the order's dishes with SQL, then appends to a StringBuilder the title, table
 * name, staff and time lines, dish lines, optional totals, returned-dish lines, remark, welcome
 * texts and greeting, and ends with a page cut. Display options live in the nested Param, which
 * Init fills from JSON text returned by an override of GetDanJuParam or, failing that, from system
 * settings. GetKeYongDan picks a subclass by paper type, and that subclass writes the dish lines
 * through the two virtual Write methods. Random welcome texts share one list of used IDs, so an
 * instance tries not to repeat them.
 */
using Com.Dalvedex.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Print
{
    /// <summary>
    /// 打印机客用单业务。
    /// </summary>
    public class KeYongDan : DanJu
    {
        /// <summary>
        /// 参数。
        /// </summary>
        protected Param param;
        /// <summary>
        /// 是否数据库SQL Server
        /// </summary>
        private bool useSqlServer = DataManager.UsingSqlServer;

        /// <summary>
        /// 已使用的欢迎词ID
        /// </summary>
        private List<string> list = new List<string>();
        private bool isShowWeiSongDanDish;
        /// <summary>
        /// 缺省构造函数。
        /// </summary>
        public KeYongDan()
        {
            // Init runs in this constructor body, so a subclass override of GetDanJuParam is
            // called before the subclass constructor body runs and cannot rely on anything that
            // body sets.
            Init();
        }

        /// <summary>
        /// 带有<see cref="IDbCommand" />的构造函数。
        /// </summary>
        /// <param name="cmd"></param>
        public KeYongDan(IDbCommand cmd) : base(cmd)
        {
            // Parameters are loaded after the base class has been built with the given command,
            // the same way as in the default constructor.
            Init();
        }

        /// <summary>
        /// 工厂方法，通过纸张类型获取客用单对象。
        /// </summary>
        /// <param name="type">纸张类型</param>
        /// <returns><see cref="KeYongDan80" />或<see cref="KeYongDan58" />对象。</returns>
        public static KeYongDan GetKeYongDan(IDbCommand cmd, E_PAPER_TYPE type)
        {
            // Only the eighty-millimetre type yields KeYongDan80; every other value, fifty-eight
            // millimetre included, falls to KeYongDan58.
            if (type == E_PAPER_TYPE.八十毫米)
            {
                return new KeYongDan80(cmd);
            }
            else
            {
                return new KeYongDan58(cmd);
            }
        }

        /// <summary>
        /// 工厂方法，通过纸张类型获取客用单对象。
        /// </summary>
        /// <param name="type">纸张类型</param>
        /// <returns><see cref="KeYongDan80" />或<see cref="KeYongDan58" />对象。</returns>
        public static KeYongDan GetKeYongDan(E_PAPER_TYPE type)
        {
            // Makes the same choice as the overload above, but builds the receipt without a
            // command.
            if (type == E_PAPER_TYPE.八十毫米)
            {
                return new KeYongDan80();
            }
            else
            {
                return new KeYongDan58();
            }
        }

        /// <summary>
        /// 初始化。
        /// </summary>
        protected void Init()
        {
            // This base class returns an empty string from GetDanJuParam, so unless a subclass
            // supplies text, setup goes straight to InitParam.
            var paramText = GetDanJuParam();
            if (!String.IsNullOrEmpty(paramText))
            {
                try
                {
                    // The stored parameter text uses '^' where JSON has double quotes, so they are
                    // swapped back before deserializing.
                    this.param = (Param)JsonTool.Deserialize(paramText.Replace('^', '"'), typeof(Param));
                }
                catch
                {
                    // Any deserialization failure discards the stored text and falls back to
                    // system settings instead of failing construction.
                    InitParam();
                }
            }
            else
            {
                //没有读到客用单参数，则初始化为系统设置。
                InitParam();
            }
        }

        /// <summary>
        /// 获取单据参数配置
        /// </summary>
        /// <returns>返回JSON配置</returns>
        protected virtual string GetDanJuParam()
        {
            // Default of no stored parameters, which makes Init build Param from system settings;
            // subclasses override this to supply the JSON text.
            return "";
        }

        /// <summary>
        /// 初始化参数。
        /// </summary>
        public void InitParam()
        {
            // Replaces the whole Param, so every field not set below keeps its Param default and
            // nothing from earlier parsing survives.
            this.param = new Param();
            //客用单标题样式
            var zhuoBiaoTiMode = Settings.GetSystemConfig("DanJuTitleMode", "0");
            // The setting and the Param codes are swapped. Setting '1' becomes titleShowMode '2'
            // (store name plus header in setTitle), setting '2' becomes '1' (store name only), and
            // anything else becomes '0' (header only).
            if (zhuoBiaoTiMode.Equals("1"))
            {
                param.titleShowMode = "2";
            }
            else if (zhuoBiaoTiMode == "2")
            {
                param.titleShowMode = "1";
            }
            else
            {
                param.titleShowMode = "0";
            }
            //客用单菜品字体
            param.selDishFont = Settings.GetSystemConfig("KeYongDanDishFontSizeForPrice", "0");
            // Each flag is true only when its setting is exactly '1'; any other stored text counts
            // as false.
            param.showPrice = Settings.GetSystemConfig("IsShowPriceForKeYongDan", "0") == "1" ? true : false;
            param.showWeiSongDan = Settings.GetSystemConfig("IsShowWeiSongDanDishForKYD", "0") == "1" ? true : false;
            param.showIntroductionOfDishes = Settings.GetSystemConfig("IsShowIntroductionOfDishes", "0") == "1" ? true : false;
            // Unlike the other flags, this one is on when the setting is missing, because its
            // default string is '1'.
            param.showPackageDish = Settings.GetSystemConfig("IsPrintPackageDishForZhangDan", "1") == "1" ? true : false;
        }

        /// <summary>
        /// 是否显示未送客用单品明细。
        /// </summary>
        public bool IsShowWeiSongDanDish => isShowWeiSongDanDish;

        /// <summary>
        /// Returns the meal-period name for a time string, or an empty string when the input is
        /// empty or no period matches. A 'T' separator is turned into a space before
        /// DateTime.Parse, so the text Generate produces parses; text that DateTime.Parse rejects
        /// throws FormatException.
        /// </summary>
        protected string GetCanBieByAddTime(string time)
        {
            string cbName = "";
            if (!string.IsNullOrEmpty(time))
            {
                // A missing period is tested with object.Equals, so a null result simply leaves
                // the name empty.
                var cb = CanBieHandler.Instance.GetCurrentCanBieByTime(DateTime.Parse(time.Replace("T", " ")));
                if (!object.Equals(cb, null))
                {
                    cbName = cb.CBName;
                }
            }
            return cbName;
        }

        /// <summary>
        /// 转义SQL字符串中的单引号。
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            // Doubles every single quote so the value can sit inside a quoted SQL literal; for
            // example a'b becomes a''b. A null value stays null.
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// 生成业务单据。
        /// </summary>
        /// <returns></returns>
        public string Generate(string orderZhuoTaiID)
        {
            param.showRemark = param.showRemark == null ? false : param.showRemark;
            // A missing remark font counts as 0, while non-numeric text makes Convert.ToInt32
            // throw FormatException.
            int remarkFont = (param.selRemarkFont == null ? 0 : Convert.ToInt32(param.selRemarkFont));
            //打印底部留白
            param.showBottomBlankLine = param.showBottomBlankLine == null ? false : param.showBottomBlankLine;
            //显示菜品空行
            param.showCaiPinKongHang = param.showCaiPinKongHang == null ? false : param.showCaiPinKongHang;

            //打印退菜信息
            param.showTuiCaiInfo = param.showTuiCaiInfo == null ? true : param.showTuiCaiInfo;

            //显示金额多币种
            param.showMoney = (param.showMoney == null ? true : param.showMoney);
            //打印选项
            param.selPrintOption = param.selPrintOption == null ? "0" : param.selPrintOption;
            //流水号
            param.showSerialNumber = param.showSerialNumber == null ? false : param.showSerialNumber;
            //不显示价格菜品内容
            param.selWithoutPriceDishFont = param.selWithoutPriceDishFont == null ? "1" : param.selWithoutPriceDishFont;
            //显示菜品总数量
            param.showDishTotalNum = param.showDishTotalNum == null ? false : param.showDishTotalNum;
            //表格
            var zhuoTaiSql = "SELECT * FROM OrderZhuoTai with(nolock) WHERE UID='" + EscapeSqlValue(orderZhuoTaiID) + "'";
            // Each of the three lookups that follow returns an empty receipt when it finds no
            // rows. The caller therefore gets "" for an unknown table ID, a missing order, or an
            // order with no printable dishes.
            var zhuoTaiTable = ExecuteQuery(zhuoTaiSql, null);
            if (zhuoTaiTable.Rows.Count <= 0)
                return "";

            // Only the first row is used; the table row supplies OrderID, ZhuoTaiName and
            // ZTPeopleNum.
            var zhuoTaiDic = EntityTool.ToDictionary(zhuoTaiTable.Rows[0]);

            // The table row's OrderID keys the order. A null OrderID passes through ?. and the
            // escape helper as null, and concatenation turns it into an empty literal.
            var orderSql = "SELECT * FROM OrderInfo with(nolock) WHERE UID='" + EscapeSqlValue(zhuoTaiDic["OrderID"]?.ToString()) + "'";
            var orderTable = ExecuteQuery(orderSql, null);
            if (orderTable.Rows.Count <= 0)
                return "";

            var orderDic = EntityTool.ToDictionary(orderTable.Rows[0]);
            // Escaped once here because the value is spliced into both halves of the dish query.
            var orderID = EscapeSqlValue(orderDic["UID"].ToString());

            // When unsent dishes are hidden, both halves of the query keep only rows with
            // DishStatusID 1; when they are shown, no status filter applies.
            var isWeiSongDanWhere = (param.showWeiSongDan ? "" : " AND OrderZhuoTaiDish.DishStatusID = 1  ");
            string sql = "";
            // In unmerged mode each dish row is listed on its own. Top-level non-package rows
            // (empty ParentID) get the placeholder UID '-1', package rows keep their own UID, and
            // UNION ALL concatenates the two sets before the join with dish and dish-type data.
            if (param.showMergeSameDishPrint == false)
            {
                string order = "";
                // selDishDisplay '0' orders by entry time; any other value orders by dish type
                // print order, then dish display order.
                if (param.selDishDisplay.Equals("0"))
                {
                    order = " t.AddTime ";
                }
                else
                {
                    order = " BaseDishType.PrintOrder,BaseDish.DisplayOrder ";
                }
                sql = "select t.*,BaseDish.Memo,BaseDish.SalePrice from " +
                    "(SELECT '-1' AS UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishTotalMoney DishTotalMoney,DishZuoFaMoney DishZuoFaMoney,DishNum DishNum," +
                                                                             "DishTuiCaiNum DishTuiCaiNum,DishZengSongNum DishZengSongNum,DishZheKouMoney DishZheKouMoney,DishPaidMoney DishPaidMoney,IsPackage,DishTypeID,IsTeJia,Memo6,AddTime,DishDisplayOrder," +
                                                                             "DishStatusDesc,DishNumOK,DishTZS " +
                                                         "FROM OrderZhuoTaiDish with(nolock) " +
                                                         "WHERE  OrderID='" + orderID + "' " +
                                                                "AND IsPackage <> 1 " +
                                                                "AND IFNULL(ParentID,'')= '' " +
                                                                "" + isWeiSongDanWhere + " " +
                                                         "UNION ALL " +
                                                         "SELECT UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishTotalMoney,DishZuoFaMoney," +
                                                         "DishNum,DishTuiCaiNum,DishZengSongNum,DishZheKouMoney,DishPaidMoney,IsPackage,DishTypeID,IsTeJia,Memo6,AddTime,DishDisplayOrder," +
                                                         "DishStatusDesc,DishNumOK,DishTZS " +
                                                         "FROM OrderZhuoTaiDish with(nolock) " +
                                                         "WHERE OrderID='" + orderID + "' " +
                                                                "AND IsPackage = 1 " +
                                                                "" + isWeiSongDanWhere + " " +
                                                         ")  as t INNER JOIN BaseDish with(nolock) ON BaseDish.UID = t.DishID " +
                                                         "INNER JOIN BaseDishType with(nolock) ON BaseDishType.UID = t.DishTypeID " +
                                                         "ORDER BY  " + order + "";
            }
            else
            {
                // Merged mode sums money and quantities over non-package rows that share name,
                // options, prices, unit, type and status, so orders of 2 and 1 of the same dish
                // print as one row of 3. UNION also drops exact duplicate rows, and ordering is
                // always by category.
                sql = "select t.*,BaseDish.Memo,BaseDish.SalePrice from " +
                    "(SELECT '-1' AS UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,SUM(DishTotalMoney) DishTotalMoney,SUM(DishZuoFaMoney) DishZuoFaMoney,SUM(DishNum) DishNum," +
                                                                             "SUM(DishTuiCaiNum) DishTuiCaiNum,SUM(DishZengSongNum) DishZengSongNum,SUM(DishZheKouMoney) DishZheKouMoney,SUM(DishPaidMoney) DishPaidMoney,IsPackage,DishTypeID,IsTeJia,Memo6," +
                                                                             "DishStatusDesc,DishNumOK,SUM(DishTZS) as DishTZS " +
                                                         "FROM OrderZhuoTaiDish with(nolock) " +
                                                         "WHERE  OrderID='" + orderID + "' " +
                                                                "AND IsPackage <> 1 " +
                                                                "AND IFNULL(ParentID,'')= '' " +
                                                                "" + isWeiSongDanWhere + " " +
                                                                "GROUP BY DishID,DishName,ZuoFaNames,KouWeiNames,DishPrice,DishVIPPrice,UnitName,IsPackage,DishTypeID,IsTeJia,Memo6,DishStatusDesc,DishNumOK,DishTZS " +
                                                         "UNION " +
                                                         "SELECT UID,DishID,DishName,ZuoFaNames,KouWeiNames,UnitName,DishPrice,DishVIPPrice,DishTotalMoney,DishZuoFaMoney," +
                                                         "DishNum,DishTuiCaiNum,DishZengSongNum,DishZheKouMoney,DishPaidMoney,IsPackage,DishTypeID,IsTeJia,Memo6,DishStatusDesc,DishNumOK,DishTZS " +
                                                         "FROM OrderZhuoTaiDish with(nolock) " +
                                                         "WHERE OrderID='" + orderID + "' " +
                                                                "AND IsPackage = 1 " +
                                                                "" + isWeiSongDanWhere + " " +
                                                         ")  as t INNER JOIN BaseDish with(nolock) ON BaseDish.UID = t.DishID " +
                                                         "INNER JOIN BaseDishType with(nolock) ON BaseDishType.UID = t.DishTypeID " +
                                                         "ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder";
            }
            var zhuoTaiDishTable = ExecuteQuery(sql, null);
            if (zhuoTaiDishTable.Rows.Count <= 0)
                return "";

            // Each dish row becomes a dictionary keyed by column name, which is the form the Write
            // methods and the totals below read.
            var orderZhuoTaiDishes = EntityTool.ToDictionaryList(zhuoTaiDishTable);

            StringBuilder keYongDanText = new StringBuilder();
            // Layout order is welcomes at position '0', title, blank, welcomes at position '1',
            // table name, staff and head count, print time with meal period, separator, dishes,
            // optional totals and returned dishes, remark, welcomes at position '2', greeting,
            // bottom padding and cut.
            SetPositionWelcome(keYongDanText, "0");
            //打印抬头
            setTitle(keYongDanText, "客用单", param);
            keYongDanText.Append(PrintBlank());
            SetPositionWelcome(keYongDanText, "1");
            //打印餐次
            keYongDanText.Append(GetPrintLine(zhuoTaiDic["ZhuoTaiName"].ToString(), 1, Convert.ToInt32(param.ztFont)));
            keYongDanText.Append(PrintBlank());
            keYongDanText.Append(GetPrintLine("点菜员：" + orderDic["AddName"]?.ToString() + " 人数：" + zhuoTaiDic["ZTPeopleNum"]?.ToString(), 0, 0));
            // The order's AddTime is formatted with a 'T' that GetCanBieByAddTime turns back into
            // a space before parsing. With showCanBie off, the line carries only the time.
            var canBieTime = param.showCanBie ? "餐别:" + GetCanBieByAddTime(Convert.ToDateTime(orderDic["AddTime"]).ToString("yyyy-MM-ddTHH:mm:ss")) : "";
            // The printed time is the moment of printing, not the order time.
            keYongDanText.Append(GetPrintLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + canBieTime, 0, 0));
            // selPrintOption goes to every configurable separator, and in WriteTuiCaiInfo it also
            // widens the columns on eighty-millimetre paper.
            keYongDanText.Append(PrintSeparatedLineNew(param.selPrintOption));

            // showPrice decides both which subclass writer runs and whether the money total is
            // printed later.
            bool isShowPrice = param.showPrice;
            if (!isShowPrice)
            {
                //打印菜品
                WriteDishInfo(orderZhuoTaiDishes, keYongDanText);
            }
            else
            {
                //打印菜品
                WriteDishInfoWithPrice(orderZhuoTaiDishes, keYongDanText);
            }

            if (param.showDishTotalNum)
            {
                // Sums DishNum over every row the dish query returned, package rows included. For
                // example, rows of 2 and 1.5 give 3.5, which is then formatted and padded to 10
                // characters.
                decimal dsNumTotal = 0;
                for (int x = 0; x < orderZhuoTaiDishes.Count; x++)
                {
                    dsNumTotal += decimal.Parse(orderZhuoTaiDishes[x]["DishNum"].ToString());
                }
                keYongDanText.Append(PrintSeparatedLineNew(param.selPrintOption));
                keYongDanText.Append(GetPrintLine("数量合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(dsNumTotal), 10, 0), 2, 1));
            }
            //写退菜信息
            if (param.showTuiCaiInfo)
            {
                WriteTuiCaiInfo(orderZhuoTaiDishes, keYongDanText);
            }
            //只有有价格的情况时才有合计金额
            if (isShowPrice)
            {
                // Adds DishTotalMoney from every row; a value that decimal.Parse rejects throws
                // FormatException and aborts the whole receipt.
                decimal totalMoney = 0;
                for (int i = 0; i < orderZhuoTaiDishes.Count; i++)
                {
                    totalMoney += decimal.Parse(orderZhuoTaiDishes[i]["DishTotalMoney"].ToString());
                }
                // Uses the same separator and layout as the quantity total, so with both options
                // on, two separated total lines appear.
                keYongDanText.Append(PrintSeparatedLineNew(param.selPrintOption));
                keYongDanText.Append(GetPrintLine("消费合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(totalMoney), 10, 0), 2, 1));
            }

            //显示备注信息
            if (param.showRemark && !object.Equals(orderDic["OrderDesc"], null) && !String.IsNullOrEmpty(orderDic["OrderDesc"].ToString()))
            {
                // The object.Equals null test runs before ToString, so a null OrderDesc skips the
                // remark instead of throwing.
                keYongDanText.Append(PrintBlank());
                keYongDanText.Append(GetPrintLine("备注：" + orderDic["OrderDesc"]?.ToString(), 0, remarkFont));
            }
            //打印欢迎词
            SetPositionWelcome(keYongDanText, "2");
            //打印问候语
            WriteGreeting(keYongDanText);

            // Bottom padding adds six blank lines, on top of the one blank line that always
            // precedes the cut.
            if (param.showBottomBlankLine == true)
            {
                keYongDanText.Append(PrintBlank());
                keYongDanText.Append(PrintBlank());
                keYongDanText.Append(PrintBlank());
                keYongDanText.Append(PrintBlank());
                keYongDanText.Append(PrintBlank());
                keYongDanText.Append(PrintBlank());
            }
            keYongDanText.Append(PrintBlank());
            // The cut command is always appended last, so anything added to the receipt must come
            // before it.
            keYongDanText.Append(PrintCutPage());
            return keYongDanText.ToString();
        }
        /// <summary>
        /// 写菜品信息。
        /// </summary>
        /// <param name="orderZhuoTaiDishes"></param>
        /// <param name="keYongDanText"></param>
        protected virtual void WriteDishInfoWithPrice(List<Dictionary<string, Object>> orderZhuoTaiDishes, StringBuilder keYongDanText)
        {
        }
        /// <summary>
        /// 写菜品信息。
        /// </summary>
        /// <param name="orderZhuoTaiDishes"></param>
        /// <param name="keYongDanText"></param>
        protected virtual void WriteDishInfo(List<Dictionary<string, Object>> orderZhuoTaiDishes, StringBuilder keYongDanText)
        {
        }

        /// <summary>
        /// 写退菜信息。
        /// </summary>
        /// <param name="orderZhuoTaiDishes"></param>
        /// <param name="keYongDanText"></param>
        protected void WriteTuiCaiInfo(List<Dictionary<string, Object>> orderZhuoTaiDishes, StringBuilder keYongDanText)
        {
            // Records whether the separator has been written, so it appears once before the first
            // returned dish and not at all when none were returned.
            bool isPrinted = false;
            for (int i = 0; i < orderZhuoTaiDishes.Count; i++)
            {
                Dictionary<string, Object> orderZhuoTaiDish = orderZhuoTaiDishes[i];
                // Rows whose returned quantity is zero or negative are skipped.
                if (decimal.Parse(orderZhuoTaiDish["DishTuiCaiNum"].ToString()) <= decimal.Zero)
                    continue;

                if (!isPrinted)
                {
                    // Eighty-millimetre paper uses the configurable separator; any other paper
                    // uses the plain one.
                    if (paperType == E_PAPER_TYPE.八十毫米)
                    {
                        keYongDanText.Append(PrintSeparatedLineNew(param.selPrintOption));
                    }
                    else
                    {
                        keYongDanText.Append(PrintSeparatedLine());
                    }
                }

                isPrinted = true;
                // Column widths by paper are 27 and 11 by default, 19 and 9 on fifty-eight
                // millimetre paper, and 32 and 12 on eighty-millimetre paper with print option
                // '1'. Eighty millimetre with any other option keeps the default.
                int nameWidth = 27;
                int valueWidth = 11;
                if (paperType == E_PAPER_TYPE.五十八毫米)
                {
                    nameWidth = 19;
                    valueWidth = 9;
                }
                else if (paperType == E_PAPER_TYPE.八十毫米 && param.selPrintOption == "1")
                {
                    nameWidth = 32;
                    valueWidth = 12;
                }

                // A name that fits the name column shares the line with the returned quantity. For
                // example, at width 27 a short name is padded to 27, followed by '退菜', then
                // quantity plus unit padded to 11.
                if (GetStrLength(orderZhuoTaiDish["DishName"].ToString()) <= nameWidth)
                {
                    var dishLeft = FixStringLength(orderZhuoTaiDish["DishName"].ToString(), nameWidth);

                    string dishTmp = dishLeft +
                                     "退菜" +
                                     FixLeftStringLength(GetUnitFormatter(Decimal.Parse(orderZhuoTaiDish["DishTuiCaiNum"].ToString()), orderZhuoTaiDish["UnitName"].ToString()) + orderZhuoTaiDish["UnitName"].ToString(), valueWidth, 1);

                    keYongDanText.Append(GetPrintLine(dishTmp, 0, 1));
                }
                else
                {
                    //打印菜名
                    keYongDanText.Append(GetPrintLine(orderZhuoTaiDish["DishName"].ToString(), 0, 1));

                    // A longer name goes on its own line, and the quantity line starts with a
                    // blank name column of the same width so the quantity column stays aligned.
                    var dishLeft = FixStringLength(" ", nameWidth);
                    string dishTmp = dishLeft +
                                     "退菜" +
                                     FixLeftStringLength(GetUnitFormatter(Decimal.Parse(orderZhuoTaiDish["DishTuiCaiNum"].ToString()), orderZhuoTaiDish["UnitName"].ToString()) + orderZhuoTaiDish["UnitName"].ToString(), valueWidth, 1);

                    keYongDanText.Append(GetPrintLine(dishTmp, 0, 1));
                }
                //菜品介绍
                if (param.showIntroductionOfDishes && orderZhuoTaiDish.ContainsKey("Memo") && !string.IsNullOrEmpty(orderZhuoTaiDish["Memo"].ToString().Trim()))
                {
                    // The introduction prints only when that option is on and Memo exists and is
                    // non-blank after Trim.
                    keYongDanText.Append(GetPrintLine(orderZhuoTaiDish["Memo"].ToString().Trim(), 0, 0));
                }
            }
        }
        /// <summary>
        /// 写问候语
        /// </summary>
        /// <param name="keYongDanText"></param>
        protected void WriteGreeting(StringBuilder keYongDanText)
        {
            // Prints the single configured greeting after a blank line, only when IfPrintGreeting
            // is '1' and Greeting is non-empty. This runs independently of the welcome texts,
            // which can read the same Greeting setting.
            if (Settings.GetSystemConfig("IfPrintGreeting", "0").Equals("1"))
            {
                string greeting = Settings.GetSystemConfig("Greeting", "");
                if (!string.IsNullOrEmpty(greeting))
                {
                    keYongDanText.Append(PrintBlank());
                    keYongDanText.Append(GetPrintLine(greeting, 0, 0));
                }
            }
        }
        /// <summary>
        /// Writes the header by titleShowMode: '0' prints the header only, '2' the store name then
        /// the header, and '1' the store name alone. In modes '1' and '2' an empty store name falls
        /// back to the header alone, and any other mode writes no title.
        /// </summary>
        protected void setTitle(StringBuilder keYongDanText, string header, Param param)
        {
            switch (param.titleShowMode)
            {
                case "0":
                    keYongDanText.Append(GetPrintLine(header, 1, Convert.ToInt32(param.titleFont)));
                    break;
                case "2":
                    string shopName = UserManager.StoreName.Trim();
                    if (!string.IsNullOrEmpty(shopName))
                    {
                        keYongDanText.Append(GetPrintLine(shopName, 1, Convert.ToInt32(param.titleFont)));
                        keYongDanText.Append(GetPrintLine(header, 1, Convert.ToInt32(param.titleFont)));
                    }
                    else
                    {
                        keYongDanText.Append(GetPrintLine(header, 1, Convert.ToInt32(param.titleFont)));
                    }
                    break;
                case "1":
                    shopName = UserManager.StoreName.Trim();
                    if (!string.IsNullOrEmpty(shopName))
                    {
                        keYongDanText.Append(GetPrintLine(shopName, 1, Convert.ToInt32(param.titleFont)));
                    }
                    else
                    {
                        keYongDanText.Append(GetPrintLine(header, 1, Convert.ToInt32(param.titleFont)));
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns dish types ordered by PrintOrder with UID and TypeName columns. When none exist,
        /// it returns a new DataTable with no columns instead of the empty query result.
        /// </summary>
        public DataTable GetDishTypeSource()
        {
            string sql = "select UID,TypeName from BaseDishType with(nolock) order by PrintOrder";
            var baseCanBie = ExecuteQuery(sql, null);
            if (baseCanBie.Rows.Count > 0)
            {
                return baseCanBie;
            }
            else
            {
                return new DataTable();
            }
        }
        protected void AddDishBlank(StringBuilder keYongDanText)
        {
            // Adds a blank line only when showCaiPinKongHang is on and the PrintBlank text is not
            // empty after Trim.
            string blank = param.showCaiPinKongHang ? PrintBlank() : "";
            if (!String.IsNullOrEmpty(blank.Trim()))
                keYongDanText.Append(blank);
        }

        /// <summary>
        /// 显示欢迎词根据欢迎词位置
        /// </summary>
        /// <param name="keYongDanText">文本信息</param>
        /// <param name="welposition">显示位置</param>
        protected void SetPositionWelcome(StringBuilder keYongDanText,string welposition)
        {
            // Missing positions default to '2'. Each welcome is written only by the call whose
            // welposition matches its configured position, so across Generate's calls with '0',
            // '1' and '2' each enabled welcome prints once.
            param.welposition1 = param.welposition1 == null ? "2" : param.welposition1;
            param.welposition2 = param.welposition2 == null ? "2" : param.welposition2;
            param.welposition3 = param.welposition3 == null ? "2" : param.welposition3;
            //欢迎词1
            if (param.showWelcome && param.welposition1.Equals(welposition))
            {
                string welcome = string.Empty;
                if (param.showRandomWelcome)
                {
                    // A random welcome excludes every ID already in list and then records the
                    // chosen one. Later draws on this instance, in this receipt or in later ones,
                    // steer away from it while other rows remain.
                    var row = GetWelcome.QueryWelCome(useSqlServer, this.list);
                    if (row != null)
                    {
                        if (row["UID"] != null)
                        {
                            this.list.Add(row["UID"].ToString());
                        }
                        // A null row leaves the welcome empty, and WriteGreetingForKYD then prints
                        // nothing for it.
                        welcome = row["Welcome"] == null ? string.Empty : row["Welcome"].ToString();
                    }
                }
                else
                {
                    // Without random mode, the fixed Greeting setting is used, the same one
                    // WriteGreeting prints.
                    welcome = Settings.GetSystemConfig("Greeting", "");
                }

                WriteGreetingForKYD(keYongDanText, "Greeting", param.showWelcome, welcome, welposition);
                // Welcomes at the top two positions get a blank line after them; position '2' gets
                // one before instead, inside WriteGreetingForKYD.
                if (welposition.Equals("0") || welposition.Equals("1"))
                {
                    keYongDanText.Append(PrintBlank());
                }
            }

            // 欢迎词2
            if (param.showWelcome2 && param.welposition2.Equals(welposition))
            {
                string welcome = string.Empty;
                if (param.showRandomWelcome2)
                {
                    // Same steps as welcome 1, using the second set of flags and the Greeting2
                    // setting.
                    var row = GetWelcome.QueryWelCome(useSqlServer, this.list);
                    if (row != null)
                    {
                        if (row["UID"] != null)
                        {
                            this.list.Add(row["UID"].ToString());
                        }
                        welcome = row["Welcome"] == null ? string.Empty : row["Welcome"].ToString();
                    }
                }
                else
                {
                    welcome = Settings.GetSystemConfig("Greeting2", "");
                }
                WriteGreetingForKYD(keYongDanText, "Greeting2", param.showWelcome2, welcome, welposition);
                if (welposition.Equals("0") || welposition.Equals("1"))
                {
                    keYongDanText.Append(PrintBlank());
                }
            }

            // 欢迎词3
            if (param.showWelcome3 && param.welposition3.Equals(welposition))
            {
                string welcome = string.Empty;
                if (param.showRandomWelcome3)
                {
                    // Same steps again for welcome 3, with the Greeting3 setting.
                    var row = GetWelcome.QueryWelCome(useSqlServer, this.list);
                    if (row != null)
                    {
                        if (row["UID"] != null)
                        {
                            this.list.Add(row["UID"].ToString());
                        }
                        welcome = row["Welcome"] == null ? string.Empty : row["Welcome"].ToString();
                    }
                }
                else
                {
                    welcome = Settings.GetSystemConfig("Greeting3", "");
                }
                WriteGreetingForKYD(keYongDanText, "Greeting3", param.showWelcome3, welcome, welposition);
                if (welposition.Equals("0") || welposition.Equals("1"))
                {
                    keYongDanText.Append(PrintBlank());
                }
            }
        }

        /// <summary>
        /// 写问候语
        /// </summary>
        /// <param name="keYongDanText">打印内容</param>
        /// <param name="paramGreet">决定对齐方式</param>
        /// <param name="paramisprintgreeting">是否N打印问候语</param>
        /// <param name="welcome">问候语内容</param>
        /// <param name="welposition">欢迎位置(0显示在餐次上)</param>
        protected void WriteGreetingForKYD(StringBuilder keYongDanText,string paramGreet,bool paramisprintgreeting ,string welcome, string welposition)
        {
            // When the caller's flag is false, printing falls back to the IfPrintGreeting setting.
            // SetPositionWelcome calls here only when that welcome is enabled, so from there the
            // flag is always true.
            bool tmpflag = false;
            if (paramisprintgreeting)
            {
                tmpflag = paramisprintgreeting;
            }
            else
            {
                //还是走下面原来代码
                tmpflag = Settings.GetSystemConfig("IfPrintGreeting", "0").Equals("1");
            }
            if (tmpflag)
            {
                string greeting = welcome;
                int Align = 0;
                int Font = 1;
                // paramGreet selects the alignment and font pair, and any name other than
                // 'Greeting' or 'Greeting2' uses set 3. A null value becomes 0, while non-numeric
                // text makes Convert.ToInt32 throw FormatException.
                if (paramGreet.Equals("Greeting"))
                {
                    Align = param.ShowWelcomeAlign1 == null ? 0 : Convert.ToInt32(param.ShowWelcomeAlign1);
                    Font = param.ShowWelcomeFont1 == null ? 0 : Convert.ToInt32(param.ShowWelcomeFont1);
                }
                else if (paramGreet.Equals("Greeting2"))
                {
                    Align = param.ShowWelcomeAlign2 == null ? 0 : Convert.ToInt32(param.ShowWelcomeAlign2);
                    Font= param.ShowWelcomeFont2 == null ? 0 : Convert.ToInt32(param.ShowWelcomeFont2);
                }
                else
                {
                    Align = param.ShowWelcomeAlign3 == null ? 0 : Convert.ToInt32(param.ShowWelcomeAlign3);
                    Font = param.ShowWelcomeFont3 == null ? 0 : Convert.ToInt32(param.ShowWelcomeFont3);
                }
                if (!string.IsNullOrEmpty(greeting))
                {
                    if (welposition.Equals("2"))
                    {
                        keYongDanText.Append(PrintBlank());
                    }
                    // Each '^' in the text starts a new printed line; for example, 'A^B' prints A
                    // and B on two lines with the same alignment and font.
                    var array = greeting.Split('^');
                    for (int i = 0; i < array.Count(); i++)
                    {
                        keYongDanText.Append(GetPrintLine(array[i], Align, Font));
                    }
                }
            }
        }
        /// <summary>
        /// 参数类。
        /// </summary>
        protected class Param
        {
            /// <summary>
            /// Font and mode codes are kept as strings and converted with Convert.ToInt32 at print
            /// time, so they must hold integer text.
            /// </summary>
            public string titleFont = "1";
            /// <summary>
            /// 台号字体
            /// </summary>
            public string ztFont = "3";
            /// <summary>
            /// Read by setTitle: '0' prints the header only, '1' the store name, '2' the store name
            /// and the header.
            /// </summary>
            public string titleShowMode = "0";
            /// <summary>
            /// Filled from KeYongDanDishFontSizeForPrice in InitParam; nothing in this class reads
            /// it, so only subclass dish writers use it.
            /// </summary>
            public string selDishFont = "0";
            /// <summary>
            /// 不显示价格菜品内容
            /// </summary>
            public string selWithoutPriceDishFont = "1";
            /// <summary>
            /// 菜品显示
            /// 0 按时间排序
            /// 1 按类别排序
            /// </summary>
            public string selDishDisplay = "0";

            /// <summary>
            /// 价格。
            /// </summary>
            public bool showPrice = false;
            /// <summary>
            /// 显示菜品介绍
            /// </summary>
            public bool showIntroductionOfDishes = false;

            /// <summary>
            /// 未送。
            /// </summary>
            public bool showWeiSongDan = false;

            /// <summary>
            /// 合并相同菜品。
            /// </summary>
            public bool showMergeSameDishPrint = false;

            /// <summary>
            /// 显示套餐子菜。
            /// </summary>
            public bool showPackageDish = true;
            /// <summary>
            /// 显示菜品类别。
            /// </summary>
            public bool showDishTypeName = false;

            public bool showTZS = false;

            /// <summary>
            /// 显示餐别
            /// </summary>
            public bool showCanBie = true;

            /// <summary>
            /// Together with a non-empty OrderDesc, this decides whether Generate prints the remark
            /// in selRemarkFont.
            /// </summary>
            public bool showRemark = false;

            /// <summary>
            /// 备注字体
            /// </summary>
            public string selRemarkFont = "0";

            /// <summary>
            /// 是否打印底部留白
            /// </summary>
            public bool showBottomBlankLine;

            /// <summary>
            /// 是否显示菜品空行
            /// </summary>
            public bool showCaiPinKongHang;

            /// <summary>
            /// 打印退菜信息
            /// </summary>
            public bool showTuiCaiInfo = true;
            /// <summary>
            /// 是否显示欢迎词。
            /// </summary>
            public bool showWelcome = false;

            /// <summary>
            /// 是否显示欢迎词2。
            /// </summary>
            public bool showWelcome2 = false;

            /// <summary>
            /// 是否显示欢迎词3。
            /// </summary>
            public bool showWelcome3 = false;


            /// <summary>
            /// 是否显示客用单中的随机欢迎词。
            /// </summary>
            public bool showRandomWelcome = false;

            /// <summary>
            /// 是否显示客用单中的随机欢迎词2。
            /// </summary>
            public bool showRandomWelcome2 = false;

            /// <summary>
            /// 是否显示客用单中的随机欢迎词3。
            /// </summary>
            public bool showRandomWelcome3 = false;

            /// <summary>
            /// 欢迎词1字体大小
            /// </summary>
            public string ShowWelcomeFont1 = "1";

            /// <summary>
            /// 欢迎词2字体大小
            /// </summary>
            public string ShowWelcomeFont2 = "1";

            /// <summary>
            /// 欢迎词3字体大小
            /// </summary>
            public string ShowWelcomeFont3 = "1";

            /// <summary>
            /// 欢迎词1对齐方式
            /// </summary>
            public string ShowWelcomeAlign1 = "0";

            /// <summary>
            /// 欢迎词2对齐方式
            /// </summary>
            public string ShowWelcomeAlign2 = "0";

            /// <summary>
            /// 欢迎词3对齐方式
            /// </summary>
            public string ShowWelcomeAlign3 = "0";
            /// <summary>
            /// 欢迎词1显示位置(0、显示在餐次前1、显示在备注后2、显示在合计金额后)
            /// </summary>
            public string welposition1 = "2";
            /// <summary>
            /// 欢迎词2显示位置(0、显示在餐次前1、显示在备注后2、显示在合计金额后)
            /// </summary>
            public string welposition2 = "2";
            /// <summary>
            /// 欢迎词3显示位置(0、显示在餐次前1、显示在备注后2、显示在合计金额后)
            /// </summary>
            public string welposition3 = "2";

            /// <summary>
            /// 是否显示流水号
            /// </summary>
            public bool showSerialNumber;
            /// <summary>
            /// 是否显示菜品总数量
            /// </summary>
            public bool showDishTotalNum;

            /// <summary>
            /// 显示多币种
            /// </summary>
            public bool showMoney = true;

            /// <summary>
            /// 打印选项
            /// </summary>
            public string selPrintOption = "0";
        }
    }
}
