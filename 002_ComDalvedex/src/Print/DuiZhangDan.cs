/*
 * Builds the text of a printed account statement (对账单) for an order and is the shared base for the
 * 58, 76 and 80 mm variants, which the two static factories choose by paper type. Each constructor
 * calls Init, which fills the shared Param object either from a custom JSON layout or from system
 * settings; every writer method then reads Param to decide what to print and how wide each column
 * is. The writers take a StringBuilder and append lines built with the base class's padding and
 * line helpers, and several run their own SQL against the current or history order tables.
 * Subclasses provide Generate, which assembles the full statement from these pieces.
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
    /// Subclasses implement Generate and may override GetDanJuParam to supply a custom layout;
    /// everything else here is shared helpers that read the protected param field.
    /// </summary>
    public abstract class DuiZhangDan : DanJu
    {
        /// <summary>
        /// Document name printed by SetTitle as the title or beneath the store name.
        /// </summary>
        protected string danJuName = "对账单";
        /// <summary>
        /// Read once per instance at field initialisation and passed to every random-greeting
        /// lookup in SetPositionWelcome.
        /// </summary>
        private bool useSqlServer = DataManager.UsingSqlServer;
        /// <summary>
        /// UIDs of random greetings already fetched by this instance; each pick is added here and
        /// the whole list is handed to the next QueryWelCome call, so it grows across all three
        /// greeting slots.
        /// </summary>
        private List<string> list = new List<string>();


        /// <summary>
        /// 读取数据引擎
        /// </summary>
        /// <returns></returns>
        public DuiZhangDan()
        {
            // Init calls the virtual GetDanJuParam, so a subclass override runs before the
            // subclass constructor body and must not rely on fields that body sets.
            Init();
        }
        /// <summary>
        /// 读取并修改单据
        /// </summary>
        /// <returns></returns>
        public DuiZhangDan(IDbCommand cmd)
        : base(cmd)
        {
            // The command goes to the base constructor first, so Init and any queries it triggers
            // run after the base has been given the command.
            Init();
        }

        /// <summary>
        /// 获得单据
        /// </summary>
        /// <param name="type">纸张类型</param>
        /// <returns></returns>
        public static DuiZhangDan GetDuiZhangDan(IDbCommand cmd, E_PAPER_TYPE type)
        {
            // Paper type maps to a subclass; 80 and 76 mm have their own classes and every other
            // value, including 五十八毫米, falls through to the 58 mm one.
            if (type == E_PAPER_TYPE.八十毫米)
            {
                return new DuiZhangDan80(cmd);
            }
            else if (type == E_PAPER_TYPE.七十六毫米)
            {
                return new DuiZhangDan76(cmd);
            }
            else
            {
                return new DuiZhangDan58(cmd);
            }
        }

        /// <summary>
        /// 获得单据
        /// </summary>
        /// <param name="type">纸张类型</param>
        /// <returns></returns>
        public static DuiZhangDan GetDuiZhangDan(E_PAPER_TYPE type)
        {
            // Same mapping as the command overload, but the subclass is built without a command.
            if (type == E_PAPER_TYPE.八十毫米)
            {
                return new DuiZhangDan80();
            }
            else if (type == E_PAPER_TYPE.七十六毫米)
            {
                return new DuiZhangDan76();
            }
            else
            {
                return new DuiZhangDan58();
            }
        }

        /// <summary>
        /// 获得单据打印参数配置
        /// </summary>
        /// <returns></returns>
        protected virtual string GetDanJuParam()
        {
            // The empty default makes Init skip JSON parsing and build Param from system settings
            // through InitParam.
            return "";
        }

        /// <summary>
        /// 打印日期时间
        /// </summary>
        protected DateTime PrintTime { get; set; }

        /// <summary>
        /// Print layout options shared by all writer methods. Init fills it either by deserialising
        /// the custom layout JSON or through InitParam. Font, alignment and position options are
        /// kept as numeric strings and parsed with int.Parse or Convert.ToInt32 where they are
        /// used, so a non-numeric value throws at print time, not at load time.
        /// </summary>
        protected internal class Param
        {
            public bool showTaoCanDish = true;
            public bool showTuiCai = true;
            public bool showYouHuiInfo = true;
            public bool showYouHuiInfoDetail = true;
            public bool showPayManner = true;
            public bool showPaidInfo = true;
            /// <summary>
            /// Set by InitParam from IsShowPriceForZheKou; together with showHuiYuanJiaZongJia it
            /// picks the 80 mm column widths in the returned and free dish writers.
            /// </summary>
            public bool showHuiYuanJia;

            /// <summary>
            /// titleFont is parsed by SetTitle, and titleShowMode must be "0", "1" or "2" or
            /// SetTitle prints no title line.
            /// </summary>
            public string titleFont = "1";
            public string titleShowMode = "2" ;
            public string ztFont = "3";
            public bool showMoLingMoney = true;
            public bool showZuoFa = true;
            public bool showKouWei = true;

            /// <summary>
            /// Font and alignment for the three greeting slots, read by WriteGreeting; a null value
            /// falls back to 0 there.
            /// </summary>
            public string ShowWelcomeFont1 = "1";
            public string ShowWelcomeFont2 = "1";
            public string ShowWelcomeFont3 = "1";
            public string ShowWelcomeAlign1 = "0";
            public string ShowWelcomeAlign2 = "0";
            public string ShowWelcomeAlign3 = "0";
            public string showLogoPosition = "1";
            /// <summary>
            /// Position codes compared with the welposition argument of SetPositionWelcome; a null
            /// becomes "2" before the comparison.
            /// </summary>
            public string welposition1 = "2";
            public string welposition2 = "2";
            public string welposition3 = "2";
            public string showZTPayCodeType = "0";
            /// <summary>
            /// Font passed to GetPrintLine for dish lines in the free-dish writer and in the 76 mm
            /// returned-dish lines; WriteZengSongInfo replaces a null with "0".
            /// </summary>
            public string selDishFont = "0";
            public bool showWelcome;
            public bool showQrcode;
            public bool showWelcome2;
            public bool showWelcome3;
            public bool showRandomWelcome;
            public bool showRandomWelcome2;
            public bool showRandomWelcome3;
            public bool showLogo;
            public bool showZTPayCode;

            public bool showIntroductionOfDishes;

            /// <summary>
            /// When true, returned package items print their quantity multiplied by the package's
            /// ordered plus free count instead of the raw per-package count.
            /// </summary>
            public bool showTaoCanDishNum = false;
            /// <summary>
            /// With showMergeSameDishPrint false and selDishDisplay "0", package items are listed
            /// in ordering time order rather than by dish type and display order.
            /// </summary>
            public bool showMergeSameDishPrint = true;
            public bool showMergeSameTaoCan = false;

            public string selDishDisplay = "0";
            public string selWMTitleFont = "0";

            public bool showYHQType = true;

            public bool showPrintCount = true;

            public bool showConsumptionTotal = false;

            public bool showStatisticsType = false;

            public bool showItemDiscount = false;
            public bool showHuiYuanJiaZongJia = false;

            public string selRemarkFont = "0";
            /// <summary>
            /// Value "1" makes the writers use PrintSeparatedLineNew and enables the alternative 80
            /// mm column widths; any other value keeps PrintSeparatedLine and the 19/9/7/7 widths.
            /// </summary>
            public string selPrintOption = "0";
            //显示桌台、开台时间
            public bool showCanBie = false;
            //相关会员信息
            public bool showRelatedMemberInfo = false;
            //菜品类型
            public bool showDishTypeName = false;
            //菜品统计类型
            public bool showDishStatisticsTypeName = false;
            //原价
            public bool showYuanJia = false;
            //做法加价
            public bool showZuoFaAddPrice = false;
            //菜品备注
            public bool showRemark = false;
            //会员价差价
            public bool showHuiYuanJiaChaJia = false;
            //优惠统计
            public bool showYouHuiStatistics = false;
            //消费合计加赠送
            public bool showConsumptionTotalAddZSMoney = false;

            //服务费
            public bool showServiceFee = false;

            //桌台最低消费
            public bool showTableMinConsume = false;

            //打印机
            public bool showPrinter = false;

            //显示菜品总数

            public bool showDishTotalNum = false;
        }

        /// <summary>
        /// Filled by Init before any writer runs; every writer dereferences it without a null check
        /// except IsHandleDishData.
        /// </summary>
        protected Param param;

        /// <summary>
        /// Produces the full statement text for one order; implemented per paper width by the
        /// subclasses.
        /// </summary>
        public abstract string Generate(string orderid, bool isWeiXin, bool isWaiMai);

        private static string EscapeSql(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL string literal,
            // for example a'b becomes a''b; null stays null and then concatenates as an empty
            // string.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Sets the print time and loads Param; must run before any writer method because they all
        /// read param.
        /// </summary>
        protected void Init()
        {
            // Taken once at construction, so every line that prints PrintTime shows the same
            // moment even if the text is generated later.
            PrintTime = DateTime.Now;

            string danJuParam = GetDanJuParam();

            if (!string.IsNullOrEmpty(danJuParam))
            {
                try
                {
                    // The stored layout uses ^ in place of double quotes, so each ^ is turned back
                    // into " before parsing; for example {^titleFont^:^2^} becomes
                    // {"titleFont":"2"}.
                    param = (Param)JsonTool.Deserialize(danJuParam.Replace('^', '"'), typeof(Param));
                }
                catch (Exception ex)
                {
                    // A layout that fails to parse is logged and replaced by the settings-based
                    // defaults, so a bad custom layout never stops printing.
                    Log.WriteLog("结账单获取自定义单据 Init() 错误原因:" + ex.ToString());
                    InitParam();
                }
            }
            else
            {
                InitParam();
            }           
        }

        /// <summary>
        /// Builds Param from system settings; fields not set here keep their initialisers from the
        /// Param class.
        /// </summary>
        public void InitParam()
        {
            param = new Param();

            // The setting is mapped to the internal titleShowMode value that SetTitle switches on:
            // "1" becomes "2" (store name plus document name), "2" becomes "1" (store name only),
            // and anything else becomes "0" (document name only).
            string val = Settings.GetSystemConfig("DanJuTitleMode", "0");
            //0 代表只显示模式名称  1 代表只显示店铺名称   2 代表只显示店铺名称+模式名称
            if (val.Equals("1"))
            {
                param.titleShowMode = "2";
            }
            else if (val == "2")
            {
                param.titleShowMode = "1";
            }
            else
            {
                param.titleShowMode = "0";
            }

            // Each flag is true only when its setting equals the string "1"; the second argument
            // is the value used when the setting is absent.
            param.showTaoCanDish = "1".Equals(Settings.GetSystemConfig("IsPrintPackageDishForZhangDan", "1"));
            param.showTuiCai = "1".Equals(Settings.GetSystemConfig("IfShowTuiCaiForDanJu", "1"));
            param.showWelcome = "1".Equals(Settings.GetSystemConfig("IfPrintGreeting", "0"));
            param.showQrcode = "1".Equals(Settings.GetSystemConfig("IfPrintTDCode", "0"));
            param.showHuiYuanJia = "1".Equals(Settings.GetSystemConfig("IsShowPriceForZheKou", "0"));
            param.showStatisticsType = "1".Equals(Settings.GetSystemConfig("IsPrintStatisticsInfoForDuiZhangDan", "0"));
            // Cooking-method display is always on here, whatever the settings say.
            param.showZuoFa = true;
            param.showKouWei = "1".Equals(Settings.GetSystemConfig("IfShowKouWeiOnDanJu", "1"));
            param.showIntroductionOfDishes = "1".Equals(Settings.GetSystemConfig("IsShowIntroductionOfDishes", "0"));
        }

        /// <summary>
        /// 判断是否需要处理菜品的数据
        /// </summary>
        /// <returns></returns>
        protected override bool IsHandleDishData()
        {

            // Memo lines under dish rows are printed only when a Param exists and
            // showIntroductionOfDishes is set.
            if (!Equals(null, param) && !Equals(null, param.showIntroductionOfDishes) && param.showIntroductionOfDishes)
            {

                return true;
            }

            return false;
        }


        /// <summary>
        /// 写入菜品退菜部份的文本
        /// </summary>
        /// <param name="dtOrderZhuoTaiDishs"></param>
        /// <param name="duiZhangDanText"></param>
        protected bool WriteTuiCaiInfo(DataTable dtOrderZhuoTaiDishs, StringBuilder duiZhangDanText)
        {
            // Tracks whether any returned dish has been written; used to print the separator only
            // once and returned to the caller.
            bool isFirst = false;
            for (int i = 0; i < dtOrderZhuoTaiDishs.Rows.Count; i++)
            {
                DataRow dr = dtOrderZhuoTaiDishs.Rows[i];
                // Only rows with a positive returned quantity print. Each row must carry a
                // parseable DishTuiCaiNum; a DBNull value becomes an empty string and
                // decimal.Parse throws.
                if (decimal.Parse(dr["DishTuiCaiNum"].ToString()) > 0)
                {
                    if (!isFirst)
                    {
                        isFirst = true;

                        // One separator before the first returned dish only, so a table with no
                        // returned dishes adds nothing at all.
                        if (param.selPrintOption == "1")
                        {
                            duiZhangDanText.Append(PrintSeparatedLineNew(param.selPrintOption));
                        }
                        else
                        {
                            duiZhangDanText.Append(PrintSeparatedLine());
                        }

                    }

                    // The 58 mm layout has no price column: name 16 wide, quantity right-aligned,
                    // then the 退菜 marker 7 wide.
                    if (paperType == E_PAPER_TYPE.五十八毫米)
                    {
                        // Quantity column width: 9 for an AiBao printer, otherwise 6.
                        int marLeft = isAiBaoPrinter ? 9 : 6;
                        // A name that fits the column shares the line with the quantity; a longer
                        // one is printed alone and the quantity line starts with a blank 16-wide
                        // name column so the columns still line up.
                        if (GetStrLength(dr["DishName"].ToString(), 0) <= 16)
                        {
                            duiZhangDanText.Append(GetPrintLine(
                                FixStringLength(dr["DishName"].ToString(), 16)
                                + FixLeftStringLength(GetUnitFormatter(decimal.Parse(dr["DishTuiCaiNum"].ToString()), dr["UnitName"].ToString()) + dr["UnitName"]?.ToString(), marLeft)
                                + FixLeftStringLength("退菜", 7)));
                        }
                        else
                        {
                            //菜名过长的话, 分两行打印
                            duiZhangDanText.Append(GetPrintLine(dr["DishName"].ToString()));
                            // Quantity is formatted through GetUnitFormatter with the unit name
                            // and then has the unit name appended after it.
                            duiZhangDanText.Append(GetPrintLine(
                                FixStringLength(" ", 16)
                                + FixLeftStringLength(GetUnitFormatter(decimal.Parse(dr["DishTuiCaiNum"].ToString()), dr["UnitName"].ToString()) + dr["UnitName"]?.ToString(), marLeft)
                                + FixLeftStringLength("退菜", 7)));
                        }

                        // The dish memo comes right after the dish line, trimmed, and is skipped
                        // when null or blank.
                        if (IsHandleDishData() && !Equals(null, dr["Memo"]) && !string.IsNullOrEmpty(dr["Memo"].ToString().Trim()))
                        {
                            duiZhangDanText.Append(GetPrintLine(dr["Memo"].ToString().Trim()));
                        }
                    }
                    else if (paperType == E_PAPER_TYPE.八十毫米)
                    {
                        // Default 80 mm widths for name, quantity, price and marker total 42. They
                        // change only when selPrintOption is "1".
                        int nameLen = 19, numLen = 9, priceLen = 7, doLen = 7;
                        // With selPrintOption "1" every variant totals 48. For example, if
                        // PeiCaiPrintModelFor80ZhangDan is not "1" and member price is shown
                        // without its total, the widths are 21/10/10/7.
                        if (param.selPrintOption == "1")
                        {
                            // With this setting at "1", member price without its total falls into
                            // the 19/11/8/10 case, unlike the branch below where it gets a wider
                            // price column.
                            if (Settings.GetSystemConfig("PeiCaiPrintModelFor80ZhangDan", "0").Equals("1"))
                            {
                                if (param.showHuiYuanJia && param.showHuiYuanJiaZongJia) //显示会员价原价 单价 总价
                                {
                                    nameLen = 21;
                                    numLen = 10;
                                    priceLen = 7;
                                    doLen = 10;
                                }
                                else //都不显示或显示会员价不显示原价 隐藏单价
                                {
                                    nameLen = 19;
                                    numLen = 11;
                                    priceLen = 8;
                                    doLen = 10;
                                }
                            }
                            else
                            {
                                if (param.showHuiYuanJia)
                                {
                                    if (param.showHuiYuanJiaZongJia)
                                    {
                                        nameLen = 21;
                                        numLen = 10;
                                        priceLen = 7;
                                        doLen = 10;
                                    }
                                    else
                                    {
                                        nameLen = 21;
                                        numLen = 10;
                                        priceLen = 10;
                                        doLen = 7;
                                    }
                                }
                                else
                                {
                                    nameLen = 19;
                                    numLen = 11;
                                    priceLen = 8;
                                    doLen = 10;
                                }
                            }
                        }

                        // Same wrap rule as 58 mm but against nameLen, and the line also carries
                        // the unit price formatted by Formatter.DecimalFormatter.
                        if (GetStrLength(dr["DishName"].ToString(), 0) <= nameLen)
                        {
                            duiZhangDanText.Append(GetPrintLine(
                                FixStringLength(dr["DishName"].ToString(), nameLen)
                                + FixLeftStringLength(GetUnitFormatter(decimal.Parse(dr["DishTuiCaiNum"].ToString()), dr["UnitName"].ToString()) + dr["UnitName"]?.ToString(), numLen)
                                + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(dr["DishPrice"].ToString())), priceLen)
                                + FixLeftStringLength("退菜", doLen)));
                        }
                        else
                        {
                            //菜名过长的话, 分两行打印
                            duiZhangDanText.Append(GetPrintLine(dr["DishName"].ToString()));
                            duiZhangDanText.Append(GetPrintLine(
                                FixStringLength(" ", nameLen)
                                + FixLeftStringLength(GetUnitFormatter(decimal.Parse(dr["DishTuiCaiNum"].ToString()), dr["UnitName"].ToString()) + dr["UnitName"]?.ToString(), numLen)
                                + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(dr["DishPrice"].ToString())), priceLen)
                                + FixLeftStringLength("退菜", doLen)));
                        }

                        if (IsHandleDishData() && !Equals(null, dr["Memo"]) && !string.IsNullOrEmpty(dr["Memo"].ToString().Trim()))
                        {
                            duiZhangDanText.Append(GetPrintLine(dr["Memo"].ToString().Trim()));
                        }
                    }
                    else if (paperType == E_PAPER_TYPE.七十六毫米)
                    {
                        // The 76 mm layout uses fixed widths 15/9/7/7 and is the only paper size
                        // here whose returned-dish lines pass selDishFont as the font.
                        if (GetStrLength(dr["DishName"].ToString(), 0) <= 15)
                        {
                            duiZhangDanText.Append(GetPrintLine(
                                FixStringLength(dr["DishName"].ToString(), 15)
                                + FixLeftStringLength(GetUnitFormatter(decimal.Parse(dr["DishTuiCaiNum"].ToString()), dr["UnitName"].ToString()) + dr["UnitName"]?.ToString(), 9)
                                + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(dr["DishPrice"].ToString())), 7)
                                + FixLeftStringLength("退菜", 7)));
                        }
                        else
                        {
                            //菜名过长的话, 分两行打印

                            duiZhangDanText.Append(GetPrintLine(dr["DishName"].ToString(), 0, int.Parse(param.selDishFont)));
                            // The wrapped quantity line gets the same alignment 0 and font as the
                            // name line above it.
                            duiZhangDanText.Append(GetPrintLine(
                                FixStringLength(" ", 15)
                                + FixLeftStringLength(GetUnitFormatter(decimal.Parse(dr["DishTuiCaiNum"].ToString()), dr["UnitName"].ToString()) + dr["UnitName"]?.ToString(), 9)
                                + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(dr["DishPrice"].ToString())), 7)
                                + FixLeftStringLength("退菜", 7)
                                , 0, int.Parse(param.selDishFont)));
                        }

                        if (IsHandleDishData() && !Equals(null, dr["Memo"]) && !string.IsNullOrEmpty(dr["Memo"].ToString().Trim()))
                        {
                            duiZhangDanText.Append(GetPrintLine(dr["Memo"].ToString().Trim()));
                        }
                    }
                }
            }

            // True if at least one returned dish line, and therefore the separator, was written.
            return isFirst;
        }

        /// <summary>
        /// 写入菜品(套餐菜品明细)退菜部份的文本
        /// </summary>
        /// <param name="duiZhangDanText"></param>
        /// <param name="orderId"></param>
        protected void WriteTuiCaiInfoForDetail(StringBuilder duiZhangDanText, string orderId, bool isJieSuan, bool isGoTmp)
        {
            //当前账单
            string sql = " select detail.DishName,detail.DishTuiCaiNum,(dish.DishNum+dish.DishZengSongNum)* detail.DishTuiCaiNum as DishTuiCaiNumTotal,detail.UnitName,bd.Memo,detail.DishPrice  from OrderZhuoTaiDish dish "
                    + " inner join OrderPackageDishDetail detail on dish.UID = detail.OrderZhuoTaiDishID "
                    + " inner join BaseDish bd on detail.DishID = bd.UID "
                    + " where dish.OrderID = '" + EscapeSql(orderId) + "' and dish.DishStatusID = 1 and detail.DishStatusID = 1 and detail.DishTuiCaiNum > 0 ";
            // Settled orders are read from the history tables; otherwise the query above on the
            // current tables is used. Both keep only active dishes and active package items with a
            // positive returned count.
            if (isJieSuan)//历史账单
            {
                sql = " select detail.DishName,detail.DishTuiCaiNum,(dish.DishNum+dish.DishZengSongNum)* detail.DishTuiCaiNum as DishTuiCaiNumTotal,detail.UnitName,bd.Memo,detail.DishPrice  from HisOrderZhuoTaiDish dish "
                    + " inner join HisOrderPackageDishDetail detail on dish.UID = detail.OrderZhuoTaiDishID "
                    + " inner join BaseDish bd on detail.DishID = bd.UID "
                    + " where dish.OrderID = '" + EscapeSql(orderId) + "' and dish.DishStatusID = 1 and detail.DishStatusID = 1 and detail.DishTuiCaiNum > 0 ";
            }
            // DishTuiCaiNumTotal is worked out in SQL as (DishNum + DishZengSongNum) ×
            // DishTuiCaiNum; for a package ordered twice plus once free, with one item returned
            // per package, it is (2+1)×1 = 3.
            DataTable dtOrderZhuoTaiDishs = ExecuteQuery(sql);
            // A null result just leaves the text unchanged.
            if (Equals(null, dtOrderZhuoTaiDishs))
            {
                return;
            }


            bool isFirst = false;
            for (int i = 0; i < dtOrderZhuoTaiDishs.Rows.Count; i++)
            {
                DataRow dr = dtOrderZhuoTaiDishs.Rows[i];
                // Repeats the SQL filter on DishTuiCaiNum; the same parse rule applies.
                if (decimal.Parse(dr["DishTuiCaiNum"].ToString()) > 0)
                {
                    // When isGoTmp is true no separator is written, so these lines run straight on
                    // from whatever the caller wrote before.
                    if (!isGoTmp)//暂结且保存的时候不打印分隔线
                    {
                        if (!isFirst)
                        {
                            isFirst = true;

                            if (param.selPrintOption == "1")
                            {
                                duiZhangDanText.Append(PrintSeparatedLineNew(param.selPrintOption));
                            }
                            else
                            {
                                duiZhangDanText.Append(PrintSeparatedLine());
                            }
                        }
                    }

                    // Package items are marked with a (套) prefix, which counts toward the name
                    // width used for wrapping.
                    string dishName = "(套)" + dr["DishName"].ToString();

                    // Picks the per-package returned count or the package-multiplied total; see
                    // the DishTuiCaiNumTotal expression in the query.
                    decimal dishNum = param.showTaoCanDishNum ? decimal.Parse(dr["DishTuiCaiNumTotal"].ToString()) : decimal.Parse(dr["DishTuiCaiNum"].ToString());
                    //58打印纸
                    if (paperType == E_PAPER_TYPE.五十八毫米)
                    {
                        // Same 58 mm widths as WriteTuiCaiInfo, but these lines pass no font
                        // argument.
                        int marLeft = isAiBaoPrinter ? 9 : 6;
                        if (GetStrLength(dishName, 0) <= 16)
                        {
                            duiZhangDanText.Append(GetPrintLine(
                                FixStringLength(dishName, 16)
                                + FixLeftStringLength(GetUnitFormatter(dishNum, dr["UnitName"].ToString()) + dr["UnitName"]?.ToString(), marLeft)
                                + FixLeftStringLength("退菜", 7)));
                        }
                        else
                        {
                            //菜名过长的话, 分两行打印
                            duiZhangDanText.Append(GetPrintLine(dishName));
                            duiZhangDanText.Append(GetPrintLine(
                                FixStringLength(" ", 16)
                                + FixLeftStringLength(GetUnitFormatter(dishNum, dr["UnitName"].ToString()) + dr["UnitName"]?.ToString(), marLeft)
                                + FixLeftStringLength("退菜", 7)));
                        }

                        if (IsHandleDishData() && !Equals(null, dr["Memo"]) && !string.IsNullOrEmpty(dr["Memo"].ToString().Trim()))
                        {
                            duiZhangDanText.Append(GetPrintLine(dr["Memo"].ToString().Trim()));
                        }
                    }
                    //80打印纸
                    else if (paperType == E_PAPER_TYPE.八十毫米)
                    {
                        // Same width selection as in WriteTuiCaiInfo, applied to the prefixed
                        // package item name.
                        int nameLen = 19, numLen = 9, priceLen = 7, doLen = 7;
                        if (param.selPrintOption == "1")
                        {
                            if (Settings.GetSystemConfig("PeiCaiPrintModelFor80ZhangDan", "0").Equals("1"))
                            {
                                if (param.showHuiYuanJia && param.showHuiYuanJiaZongJia) //显示会员价原价 单价 总价
                                {
                                    nameLen = 21;
                                    numLen = 10;
                                    priceLen = 7;
                                    doLen = 10;
                                }
                                else //都不显示或显示会员价不显示原价 隐藏单价
                                {
                                    nameLen = 19;
                                    numLen = 11;
                                    priceLen = 8;
                                    doLen = 10;
                                }
                            }
                            else
                            {
                                if (param.showHuiYuanJia)
                                {
                                    if (param.showHuiYuanJiaZongJia)
                                    {
                                        nameLen = 21;
                                        numLen = 10;
                                        priceLen = 7;
                                        doLen = 10;
                                    }
                                    else
                                    {
                                        nameLen = 21;
                                        numLen = 10;
                                        priceLen = 10;
                                        doLen = 7;
                                    }
                                }
                                else
                                {
                                    nameLen = 19;
                                    numLen = 11;
                                    priceLen = 8;
                                    doLen = 10;
                                }
                            }
                        }

                        // Wrapping uses the prefixed name, so (套) plus a name that would otherwise
                        // fit can push it onto its own line.
                        if (GetStrLength(dishName, 0) <= nameLen)
                        {
                            duiZhangDanText.Append(GetPrintLine(
                                FixStringLength(dishName, nameLen)
                                + FixLeftStringLength(GetUnitFormatter(dishNum, dr["UnitName"].ToString()) + dr["UnitName"]?.ToString(), numLen)
                                + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(dr["DishPrice"].ToString())), priceLen)
                                + FixLeftStringLength("退菜", doLen)));
                        }
                        else
                        {
                            //菜名过长的话, 分两行打印
                            duiZhangDanText.Append(GetPrintLine(dishName));
                            duiZhangDanText.Append(GetPrintLine(
                                FixStringLength(" ", nameLen)
                                + FixLeftStringLength(GetUnitFormatter(dishNum, dr["UnitName"].ToString()) + dr["UnitName"]?.ToString(), numLen)
                                + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(dr["DishPrice"].ToString())), priceLen)
                                + FixLeftStringLength("退菜", doLen)));
                        }

                        if (IsHandleDishData() && !Equals(null, dr["Memo"]) && !string.IsNullOrEmpty(dr["Memo"].ToString().Trim()))
                        {
                            duiZhangDanText.Append(GetPrintLine(dr["Memo"].ToString().Trim()));
                        }
                    }
                    //76打印纸
                    else if (paperType == E_PAPER_TYPE.七十六毫米)
                    {

                        // The 76 mm widths match WriteTuiCaiInfo; only the wrapped lines here pass
                        // selDishFont.
                        if (GetStrLength(dishName, 0) <= 15)
                        {
                            duiZhangDanText.Append(GetPrintLine(
                                FixStringLength(dishName, 15)
                                + FixLeftStringLength(GetUnitFormatter(dishNum, dr["UnitName"].ToString()) + dr["UnitName"]?.ToString(), 9)
                                + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(dr["DishPrice"].ToString())), 7)
                                + FixLeftStringLength("退菜", 7)));
                        }
                        else
                        {
                            //菜名过长的话, 分两行打印

                            duiZhangDanText.Append(GetPrintLine(dishName, 0, int.Parse(param.selDishFont)));
                            duiZhangDanText.Append(GetPrintLine(
                                FixStringLength(" ", 15)
                                + FixLeftStringLength(GetUnitFormatter(dishNum, dr["UnitName"].ToString()) + dr["UnitName"]?.ToString(), 9)
                                + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(dr["DishPrice"].ToString())), 7)
                                + FixLeftStringLength("退菜", 7)
                                , 0, int.Parse(param.selDishFont)));
                        }

                        if (IsHandleDishData() && !Equals(null, dr["Memo"]) && !string.IsNullOrEmpty(dr["Memo"].ToString().Trim()))
                        {
                            duiZhangDanText.Append(GetPrintLine(dr["Memo"].ToString().Trim()));
                        }
                    }

                }
            }
        }


        /// <summary>
        /// 写入赠送部份的文本
        /// </summary>
        /// <param name="dtOrderZhuoTaiDishs"></param>
        /// <param name="duiZhangDanText"></param>
        protected decimal WriteZengSongInfo(DataTable dtOrderZhuoTaiDishs, StringBuilder duiZhangDanText)
        {
            // Writes back to the shared param, so later writers also see "0" instead of null.
            param.selDishFont = Equals(param.selDishFont, null) ? "0" : param.selDishFont;
            // isFirst controls the single separator; isAdd records that a free dish was written so
            // the total line appears.
            bool isFirst = false, isAdd = false;
            decimal zengsongmoney = 0;//计算赠送总金额

            for (int i = 0; i < dtOrderZhuoTaiDishs.Rows.Count; i++)
            {
                DataRow dr = dtOrderZhuoTaiDishs.Rows[i];
                // Only rows with a positive free quantity print; DishZengSongNum must be
                // parseable.
                if (decimal.Parse(dr["DishZengSongNum"].ToString()) > 0)
                {
                    if (!isFirst)
                    {
                        isFirst = true;

                        if (param.selPrintOption == "1")
                        {
                            duiZhangDanText.Append(PrintSeparatedLineNew(param.selPrintOption));
                        }
                        else
                        {
                            duiZhangDanText.Append(PrintSeparatedLine());
                        }
                    }
                    //开启标识 赠送菜品
                    isAdd = true;
                    // Every free-dish line, including the 58 mm ones, is printed with the
                    // selDishFont font.
                    if (paperType == E_PAPER_TYPE.五十八毫米)
                    {
                        // Quantity column width here is 6 for an AiBao printer and 9 otherwise.
                        int marLeft = isAiBaoPrinter ? 6 : 9;
                        if (GetStrLength(dr["DishName"].ToString(), 0) <= 16)
                        {
                            duiZhangDanText.Append(GetPrintLine(
                                FixStringLength(dr["DishName"].ToString(), 16)
                                + FixLeftStringLength(GetUnitFormatter(decimal.Parse(dr["DishZengSongNum"].ToString()), dr["UnitName"].ToString()) + dr["UnitName"]?.ToString(), marLeft)
                                + FixLeftStringLength("赠送", 7), 0, int.Parse(param.selDishFont)));
                        }
                        else
                        {
                            //菜名过长的话, 分两行打印
                            duiZhangDanText.Append(GetPrintLine(dr["DishName"].ToString(), 0, int.Parse(param.selDishFont)));
                            duiZhangDanText.Append(GetPrintLine(
                                FixStringLength(" ", 16)
                                + FixLeftStringLength(GetUnitFormatter(decimal.Parse(dr["DishZengSongNum"].ToString()), dr["UnitName"].ToString()) + dr["UnitName"]?.ToString(), marLeft)
                                + FixLeftStringLength("赠送", 7), 0, int.Parse(param.selDishFont)));
                        }

                        if (IsHandleDishData() && !Equals(null, dr["Memo"]) && !string.IsNullOrEmpty(dr["Memo"].ToString().Trim()))
                        {
                            duiZhangDanText.Append(GetPrintLine(dr["Memo"].ToString().Trim()));
                        }
                    }
                    else if (paperType == E_PAPER_TYPE.八十毫米)
                    {
                        // Same 80 mm width rules as the returned-dish writers.
                        int nameLen = 19, numLen = 9, priceLen = 7, doLen = 7;
                        if (param.selPrintOption == "1")
                        {
                            if (Settings.GetSystemConfig("PeiCaiPrintModelFor80ZhangDan", "0").Equals("1"))
                            {
                                if (param.showHuiYuanJia && param.showHuiYuanJiaZongJia) //显示会员价原价 单价 总价
                                {
                                    nameLen = 21;
                                    numLen = 10;
                                    priceLen = 7;
                                    doLen = 10;
                                }
                                else //都不显示或显示会员价不显示原价 隐藏单价
                                {
                                    nameLen = 19;
                                    numLen = 11;
                                    priceLen = 8;
                                    doLen = 10;
                                }
                            }
                            else
                            {
                                if (param.showHuiYuanJia)
                                {
                                    if (param.showHuiYuanJiaZongJia)
                                    {
                                        nameLen = 21;
                                        numLen = 10;
                                        priceLen = 7;
                                        doLen = 10;
                                    }
                                    else
                                    {
                                        nameLen = 21;
                                        numLen = 10;
                                        priceLen = 10;
                                        doLen = 7;
                                    }
                                }
                                else
                                {
                                    nameLen = 19;
                                    numLen = 11;
                                    priceLen = 8;
                                    doLen = 10;
                                }
                            }
                        }

                        if (GetStrLength(dr["DishName"].ToString(), 0) <= nameLen)
                        {
                            duiZhangDanText.Append(GetPrintLine(
                                FixStringLength(dr["DishName"].ToString(), nameLen)
                                + FixLeftStringLength(GetUnitFormatter(decimal.Parse(dr["DishZengSongNum"].ToString()), dr["UnitName"].ToString()) + dr["UnitName"]?.ToString(), numLen)
                                + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(dr["DishPrice"].ToString())), priceLen)
                                + FixLeftStringLength("赠送", doLen), 0, int.Parse(param.selDishFont)));
                        }
                        else
                        {
                            //菜名过长的话, 分两行打印
                            duiZhangDanText.Append(GetPrintLine(dr["DishName"].ToString(), 0, int.Parse(param.selDishFont)));
                            duiZhangDanText.Append(GetPrintLine(
                                FixStringLength(" ", nameLen)
                                + FixLeftStringLength(GetUnitFormatter(decimal.Parse(dr["DishZengSongNum"].ToString()), dr["UnitName"].ToString()) + dr["UnitName"]?.ToString(), numLen)
                                + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(dr["DishPrice"].ToString())), priceLen)
                                + FixLeftStringLength("赠送", doLen), 0, int.Parse(param.selDishFont)));
                        }

                        if (IsHandleDishData() && !Equals(null, dr["Memo"]) && !string.IsNullOrEmpty(dr["Memo"].ToString().Trim()))
                        {
                            duiZhangDanText.Append(GetPrintLine(dr["Memo"].ToString().Trim()));
                        }
                    }
                    else if (paperType == E_PAPER_TYPE.七十六毫米)
                    {
                        // Fixed 76 mm widths 15/9/7/7, with 赠送 in the last column.
                        if (GetStrLength(dr["DishName"].ToString(), 0) <= 15)
                        {
                            duiZhangDanText.Append(GetPrintLine(
                                FixStringLength(dr["DishName"].ToString(), 15)
                                + FixLeftStringLength(GetUnitFormatter(decimal.Parse(dr["DishZengSongNum"].ToString()), dr["UnitName"].ToString()) + dr["UnitName"]?.ToString(), 9)
                                + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(dr["DishPrice"].ToString())), 7)
                                + FixLeftStringLength("赠送", 7), 0, int.Parse(param.selDishFont)));
                        }
                        else
                        {
                            //菜名过长的话, 分两行打印

                            duiZhangDanText.Append(GetPrintLine(dr["DishName"].ToString(), 0, int.Parse(param.selDishFont)));
                            duiZhangDanText.Append(GetPrintLine(
                                FixStringLength(" ", 15)
                                + FixLeftStringLength(GetUnitFormatter(decimal.Parse(dr["DishZengSongNum"].ToString()), dr["UnitName"].ToString()) + dr["UnitName"]?.ToString(), 9)
                                + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(dr["DishPrice"].ToString())), 7)
                                + FixLeftStringLength("赠送", 7)
                                , 0, int.Parse(param.selDishFont)));
                        }

                        if (IsHandleDishData() && !Equals(null, dr["Memo"]) && !string.IsNullOrEmpty(dr["Memo"].ToString().Trim()))
                        {
                            duiZhangDanText.Append(GetPrintLine(dr["Memo"].ToString().Trim()));
                        }
                    }
                    // Value of the free dishes at their listed price; for example 2 portions at
                    // 18.50 add 37.00. Every counted row also needs a parseable DishPrice,
                    // including on 58 mm paper, where the price is not printed.
                    zengsongmoney += Convert.ToDecimal(dr["DishZengSongNum"].ToString()) * Convert.ToDecimal(dr["DishPrice"].ToString());
                }
            }

            // 如果有赠送菜品, 再加赠送合计费用
            if (isAdd)
            {
                // The total line uses alignment 2 and font 1 and is written only when at least one
                // free dish was printed.
                duiZhangDanText.Append(GetPrintLine("赠送合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(zengsongmoney), 10), 2, 1));
            }

            // Returns 0 when nothing was free, so callers can add the result without checking.
            return zengsongmoney;
        }

        /// <summary>
        /// Writes the title using the param argument, not the field, so a caller can pass a
        /// different layout.
        /// </summary>
        protected void SetTitle(StringBuilder duiZhangDanText, Param param)
        {
            string danjuname = danJuName;


            // Mode "0" prints the document name, "1" the store name, "2" the store name followed
            // by the document name; "1" and "2" fall back to the document name when the trimmed
            // store name is empty. Any other value prints nothing.
            switch (param.titleShowMode)
            {
                case "0":
                    {
                        duiZhangDanText.Append(GetPrintLine(danjuname, 1, Convert.ToInt32(param.titleFont)));
                        break;
                    }
                case "1":
                    {
                        string titlecontent = UserManager.StoreName.Trim();
                        if (!string.IsNullOrEmpty(titlecontent))
                        {
                            duiZhangDanText.Append(GetPrintLine(titlecontent, 1, Convert.ToInt32(param.titleFont)));
                        }
                        else
                        {
                            duiZhangDanText.Append(GetPrintLine(danjuname, 1, Convert.ToInt32(param.titleFont)));
                        }
                        break;
                    }
                case "2":
                    {
                        string titlecontent = UserManager.StoreName.Trim();
                        if (!string.IsNullOrEmpty(titlecontent))
                        {
                            duiZhangDanText.Append(GetPrintLine(titlecontent, 1, Convert.ToInt32(param.titleFont)));
                            duiZhangDanText.Append(GetPrintLine(danjuname, 1, Convert.ToInt32(param.titleFont)));
                        }
                        else
                        {
                            duiZhangDanText.Append(GetPrintLine(danjuname, 1, Convert.ToInt32(param.titleFont)));
                        }
                        break;
                    }
            }

        }
        /// <summary>
        /// Writes one greeting with the alignment and font of its slot; the slot is chosen by the
        /// paramGreet key.
        /// </summary>
        protected void WriteGreeting(StringBuilder duiZhangDanText, string paramGreet, string welcome)
        {
            string welcome_value = welcome;
            int align = 0;
            int font = 1;
            // "Greeting" selects slot 1 settings and "Greeting2" slot 2; any other key, not just
            // "Greeting3", uses slot 3.
            if (paramGreet.Equals("Greeting"))
            {
                align = Equals(param.ShowWelcomeAlign1, null) ? 0 : Convert.ToInt32(param.ShowWelcomeAlign1);
                // A null setting gives 0 for alignment or font; the initial values 0 and 1 are
                // always replaced by one of the three branches.
                font = param.ShowWelcomeFont1 == null ? 0 : Convert.ToInt32(param.ShowWelcomeFont1);
            }
            else if (paramGreet.Equals("Greeting2"))
            {
                align = Equals(param.ShowWelcomeAlign2, null) ? 0 : Convert.ToInt32(param.ShowWelcomeAlign2);
                font = Equals(param.ShowWelcomeFont2, null) ? 0 : Convert.ToInt32(param.ShowWelcomeFont2);

            }
            else
            {
                align = Equals(param.ShowWelcomeAlign3, null) ? 0 : Convert.ToInt32(param.ShowWelcomeAlign3);
                font = Equals(param.ShowWelcomeFont3, null) ? 0 : Convert.ToInt32(param.ShowWelcomeFont3);
            }

            // Empty text writes nothing, not even the blank line, so an unset greeting leaves no
            // gap.
            if (!string.IsNullOrEmpty(welcome_value))
            {
                duiZhangDanText.Append(PrintBlank());

                duiZhangDanText.Append(GetPrintLine(welcome_value, align, font));
            }
        }

        /// <summary>
        /// Writes each enabled greeting whose position setting equals welposition, in slot order 1,
        /// 2, 3, so calling it once per position places each greeting in its spot.
        /// </summary>
        protected void SetPositionWelcome(StringBuilder duiZhangDanText, string welposition)
        {
            // Null positions are set to "2" on the shared param, so the fix-up stays for later
            // calls.
            param.welposition1 = param.welposition1 == null ? "2" : param.welposition1;
            param.welposition2 = param.welposition2 == null ? "2" : param.welposition2;
            param.welposition3 = param.welposition3 == null ? "2" : param.welposition3;

            // A slot prints only when its show flag is on and its position matches; a random slot
            // takes its text from GetWelcome, a fixed slot from the Greeting setting.
            if (param.showWelcome && param.welposition1.Equals(welposition))
            {
                string welcome = string.Empty;

                if (param.showRandomWelcome)
                {
                    // The list of UIDs already used goes with the query and each returned UID is
                    // added, so later random slots in this instance receive a longer list.
                    DataRow dr = GetWelcome.QueryWelCome(useSqlServer, list);
                    if (dr != null)
                    {
                        // A missing random greeting row or a null Welcome value yields empty text,
                        // which WriteGreeting then skips.
                        if (dr["UID"] != null)
                        { list.Add(dr["UID"].ToString()); }

                        welcome = Equals(dr["Welcome"], null) ? string.Empty : dr["Welcome"].ToString();
                    }
                    else
                    {
                        welcome = string.Empty;
                    }
                }
                else
                {
                    welcome = Settings.GetSystemConfig("Greeting", "");
                }

                WriteGreeting(duiZhangDanText, "Greeting", welcome);

                // At position "0" each greeting is followed by a blank line, even when the
                // greeting text was empty and nothing else was written.
                if (welposition.Equals("0"))
                {
                    //换行
                    duiZhangDanText.Append(PrintBlank());
                }
            }
            // Slot 2 follows the same steps with its own flags, its own setting key and the shared
            // UID list.
            if (param.showWelcome2 && param.welposition2.Equals(welposition))
            {
                string welcome2 = string.Empty;

                if (param.showRandomWelcome2)
                {
                    DataRow dr = GetWelcome.QueryWelCome(useSqlServer, list);
                    if (dr != null)
                    {
                        if (dr["UID"] != null)
                        { list.Add(dr["UID"].ToString()); }
                        welcome2 = Equals(dr["Welcome"], null) ? string.Empty : dr["Welcome"].ToString();
                    }
                    else
                    {
                        welcome2 = string.Empty;
                    }
                }
                else
                {
                    welcome2 = Settings.GetSystemConfig("Greeting2", "");
                }
                WriteGreeting(duiZhangDanText, "Greeting2", welcome2);

                if (welposition.Equals("0"))
                {
                    //换行
                    duiZhangDanText.Append(PrintBlank());
                }
            }
            // Slot 3 follows the same steps with the Greeting3 setting.
            if (param.showWelcome3 && param.welposition3.Equals(welposition))
            {
                string welcome3 = string.Empty;
                if (param.showRandomWelcome3)
                {
                    DataRow dr = GetWelcome.QueryWelCome(useSqlServer, list);
                    if (dr != null)
                    {
                        if (dr["UID"] != null)
                        { list.Add(dr["UID"].ToString()); }
                        welcome3 = Equals(dr["Welcome"], null) ? string.Empty : dr["Welcome"].ToString();
                    }
                    else
                    {
                        welcome3 = string.Empty;
                    }
                }
                else
                {
                    welcome3 = Settings.GetSystemConfig("Greeting3", "");
                }
                WriteGreeting(duiZhangDanText, "Greeting3", welcome3);
                if (welposition.Equals("0"))
                {
                    //换行
                    duiZhangDanText.Append(PrintBlank());
                }
            }
        }

        /// <summary>
        /// 单项折扣相关
        /// </summary>
        /// <param name="orderid"></param>
        /// <returns></returns>
        protected List<string> DanXiangZheKou(string orderid, int printType)
        {

            List<string> zkdmx = new List<string>();

            #region
            // Collects dishes with ZheKouParam below 100 from both the history and current tables
            // for this order; UNION drops identical rows, and the result is ordered by ordering
            // time.
            string sqlzkd = "select * from (select DishName,ZheKouParam,IFNULL(DishZheKouMoney,0) as DishZheKouMoney,AddTime from HisOrderZhuoTaiDish with(nolock)  where OrderID='" + EscapeSql(orderid) + "' and ZheKouParam<100   UNION " +

                   " select DishName,ZheKouParam,IFNULL(DishZheKouMoney,0) as DishZheKouMoney,AddTime from OrderZhuoTaiDish with(nolock)  where OrderID='" + EscapeSql(orderid) + "' and ZheKouParam<100 ) as t Order By t.AddTime asc ";
            DataTable dt = ExecuteQuery(sqlzkd);
            // With no discounted dishes nothing is built, so callers must check Count before
            // reading either element.
            if (dt.Rows.Count > 0)
            {
                decimal dhzs = 0;
                string str = string.Empty;
                // The block starts with its own separator and a 单品折扣 heading.
                str += PrintSeparatedLine();
                str += GetPrintLine("单品折扣:");
                for (int j = 0; j < dt.Rows.Count; j++)
                {
                    dhzs += decimal.Parse(dt.Rows[j]["DishZheKouMoney"].ToString());

                    // The printed rate is 100 minus ZheKouParam; for example a ZheKouParam of 80
                    // with a discount of 6 prints the name, -20% and -6 formatted as money,
                    // right-aligned in 10 characters with alignment 2.
                    str += GetPrintLine(
                        dt.Rows[j]["DishName"].ToString() + "(-" + Formatter.DecimalFormatter(100 - decimal.Parse(dt.Rows[j]["ZheKouParam"].ToString())) + "%):" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-decimal.Parse(dt.Rows[j]["DishZheKouMoney"].ToString())), 10), 2);

                }
                str += GetPrintLine(
                    "合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-dhzs), 10), 2, 1);
                // The text goes first so the caller can append it as is.
                zkdmx.Add(str);
                // The total is turned into a string with the default decimal format; readers must
                // parse it back to a decimal.
                zkdmx.Add(dhzs + "");
            }
            #endregion

            return zkdmx;
        }

        /// <summary>
        /// 时特价打印折扣
        /// </summary>
        /// <param name="duiZhangDanText"></param>
        protected void ShiTeJiaZheKou(StringBuilder duiZhangDanText, string orderid, int printType, bool flag)
        {

            #region
            // Takes dishes with a non-empty ShiTeJiaParam from both history and current tables,
            // with the same union and ordering as the per-item discount query.
            string sqlzkd = "select * from (select DishName,ShiTeJiaParam,IFNULL(DishZheKouMoney,0) as DishZheKouMoney,AddTime from HisOrderZhuoTaiDish with(nolock)  where OrderID='" + EscapeSql(orderid) + "' and IFNULL(ShiTeJiaParam,'') !=''  UNION " +

                   " select DishName,ShiTeJiaParam,IFNULL(DishZheKouMoney,0) as DishZheKouMoney,AddTime from OrderZhuoTaiDish with(nolock)  where OrderID='" + EscapeSql(orderid) + "' and IFNULL(ShiTeJiaParam,'') !='' ) as t Order By t.AddTime asc ";
            DataTable dt = ExecuteQuery(sqlzkd);
            if (dt.Rows.Count > 0)
            {
                decimal jj = 0;
                for (int j = 0; j < dt.Rows.Count; j++)
                {
                    jj += decimal.Parse(dt.Rows[j]["DishZheKouMoney"].ToString());
                }
                // Nothing prints when the summed discount is zero or negative, even if matching
                // dishes exist.
                if (jj > 0)
                {
                    // flag chooses the bracketed (其中时特价:…) form, whose closing bracket sits inside
                    // the 10-wide padded field, or the standalone 时特价 line.
                    if (flag)
                    {
                        duiZhangDanText.Append(GetPrintLine(
            "(其中时特价:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-jj) + ")", 10), 2));
                    }
                    else
                    {
                        duiZhangDanText.Append(GetPrintLine(
                                           "时特价:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-jj), 10), 2));
                    }

                }
            }
            #endregion

        }

        /// <summary>
        /// Returns the meal period name in force at the given time, or an empty string when the
        /// time is empty or no period matches.
        /// </summary>
        protected string GetCanBieByAddTime(string time)
        {
            string result = "";
            if (!string.IsNullOrEmpty(time))
            {
                // A T between date and time, as in ISO-style timestamps, is replaced with a space
                // before parsing; text DateTime.Parse cannot read throws.
                BaseCanBie currCanbie = CanBieHandler.Instance.GetCurrentCanBieByTime(DateTime.Parse(time.Replace("T", " ")));
                if (!Equals(currCanbie, null))
                    result = currCanbie.CBName;
            }
            return result;
        }

        /// <summary>
        /// 计算会员价
        /// </summary>
        /// <param name="zkID"></param>
        /// <param name="dtOrderDishes"></param>
        /// <returns></returns>
        protected DataTable CalDishVipPrice(string zkID, DataTable dtOrderDishes)
        {
            // Only the first row of the template query is used.
            string sqlZheKou = "SELECT * FROM BaseZheKouTemplate WHERE UID='" + EscapeSql(zkID) + "'";
            DataTable dtZheKou = ExecuteQuery(sqlZheKou);
            DataRow zkItem;
            if (dtZheKou.Rows.Count > 0)
            {
                zkItem = dtZheKou.Rows[0];
            }
            else
            {
                return dtOrderDishes;
            }

            // 以菜品或菜类各种特殊价格建立字典
            string sqlXX = "SELECT * FROM BaseZheKouDetail WHERE TemplateID='" + EscapeSql(zkItem["UID"].ToString()) + "'";
            // Template detail rows are indexed by XXID, which can be a dish ID or a dish type ID.
            // Duplicate XXIDs make Dictionary.Add throw.
            DataTable dtXX = ExecuteQuery(sqlXX);
            Dictionary<string, DataRow> dictXX = new Dictionary<string, DataRow>();
            if (dtXX.Rows.Count > 0)
            {
                for (int j = 0; j < dtXX.Rows.Count; j++)
                {
                    dictXX.Add(dtXX.Rows[j]["XXID"].ToString(), dtXX.Rows[j]);
                }
            }
            // Clone copies only the schema; rows are added one by one below with the new price.
            DataTable dt = dtOrderDishes.Clone();
            for (int i = 0; i < dtOrderDishes.Rows.Count; i++)
            {
                DataRow dr = dtOrderDishes.Rows[i];


                // DishVIPPrice must convert to a decimal even though every branch below assigns a
                // new value.
                decimal vipPrice = Convert.ToDecimal(dr["DishVIPPrice"].ToString());

                //如果存在当前菜品的会员价，取当前菜品的 Parameters
                DataRow parameters;
                // A dish-level entry of type "0" wins over a type-level one.
                dictXX.TryGetValue(dr["DishID"].ToString(), out parameters);
                {
                    if (!Equals(parameters, null) && parameters["XXType"].ToString().Equals("0"))
                    {
                        // IsRefParameters treats Parameters as a percentage of DishPrice (85 on a
                        // price of 40 gives 34.00); otherwise DiscountPrice is a fixed member
                        // price.
                        if (Convert.ToBoolean(parameters["IsRefParameters"]))
                        {
                            vipPrice = Convert.ToDecimal(parameters["Parameters"].ToString())
                                * Convert.ToDecimal(dr["DishPrice"].ToString()) / 100;
                        }
                        else
                        {
                            vipPrice = Convert.ToDecimal(parameters["DiscountPrice"].ToString());
                        }
                    }
                    else
                    {
                        // Reached when the dish ID has no entry or one that is not type 0. The type
                        // lookup yields null if the dish type has no entry.
                        DataRow typeParameters;
                        parameters = dictXX.TryGetValue(dr["DishTypeID"].ToString(), out typeParameters) ? typeParameters : null;
                        //如果存在当前菜品类型的会员价，取当前菜品类型的 Parameters
                        if (!Equals(parameters, null) && parameters["XXType"].ToString().Equals("3"))
                        {
                            // A dish-type entry of type "3" applies its Parameters as a percentage
                            // of DishPrice, the same way as the template-wide rate.
                            vipPrice = Convert.ToDecimal(parameters["Parameters"].ToString())
                                    * Convert.ToDecimal(dr["DishPrice"].ToString()) / 100;
                        }
                        else
                        {
                            //否则取当前账单的菜品类型的 Parameters
                            vipPrice = Convert.ToDecimal(zkItem["Parameters"].ToString())
                                * Convert.ToDecimal(dr["DishPrice"].ToString()) / 100;
                        }
                    }
                }
                // The copied row keeps every column of the original and then has its member price
                // replaced as a string, which the DataTable converts to the column type.
                DataRow newDr = dt.NewRow();
                newDr.ItemArray = dr.ItemArray;
                newDr["DishVIPPrice"] = vipPrice.ToString();
                dt.Rows.Add(newDr);


            }
            return dt;
        }

        /// <summary>
        /// 计算配菜总金额
        /// </summary>
        /// <param name="drPeiCai"></param>
        protected decimal GetPeiCaiMoneyForDuiZhangDan(DataRow drPeiCai)
        {
            // Looks only at the current OrderZhuoTaiDish table, so children stored only in history
            // tables are not counted.
            string sql = "SELECT * FROM OrderZhuoTaiDish WHERE IFNULL(ParentID,'') = '" + EscapeSql(drPeiCai["UID"].ToString()) + "'";
            DataTable dt = ExecuteQuery(sql);
            decimal zongJia = 0;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                // Math.Abs keeps a negative parent quantity from turning the total negative; a
                // child at 3.00 with quantity 2 under a parent quantity of -1 adds 6.00.
                zongJia += Convert.ToDecimal(dr["DishPrice"]) * Convert.ToDecimal(dr["DishNum"].ToString()) * Math.Abs(Convert.ToDecimal(drPeiCai["DishNum"].ToString()));
            }
            return zongJia;
        }

        /// <summary>
        /// 计算服务费合计
        /// </summary>
        /// <param name="dtOrderZhuoTaiDishs"></param>
        /// <returns></returns>
        protected decimal CalculateServiceFee(DataTable dtOrderZhuoTaiDishs)
        {
            decimal dhj = 0;
            for (int i = 0; i < dtOrderZhuoTaiDishs.Rows.Count; i++)
            {
                DataRow dr = dtOrderZhuoTaiDishs.Rows[i];
                if ("服务费".Equals(dr["DishName"].ToString()))
                {
                    // With showConsumptionTotal on, the paid amount is summed; otherwise the
                    // listed total.
                    if (param.showConsumptionTotal)
                    {
                        dhj += Convert.ToDecimal(dr["DishPaidMoney"].ToString());
                    }
                    else
                    {
                        dhj += Convert.ToDecimal(dr["DishTotalMoney"].ToString());
                    }
                }
            }
            return dhj;
        }

        /// <summary>
        /// 是否打印消费类型
        /// </summary>
        /// <param name="dtOrderZhuoTaiDish"></param>
        /// <param name="showServiceFee"></param>
        /// <returns></returns>
        protected bool JudgeIfPrintTypeNameForDZD(DataTable dtOrderZhuoTaiDish, bool showServiceFee)
        {
            // Both sums use DishNum only, so free or returned quantities do not count toward them.
            decimal serviceFeeNum = 0;
            decimal zongNum = 0;

            for (int i = 0; i < dtOrderZhuoTaiDish.Rows.Count; i++)
            {
                decimal dishNum = Convert.ToDecimal(dtOrderZhuoTaiDish.Rows[i]["DishNum"].ToString());
                zongNum += dishNum;

                //是否是服务费菜品
                if ("服务费".Equals(dtOrderZhuoTaiDish.Rows[i]["DishName"].ToString()))
                {
                    serviceFeeNum += dishNum;
                }
            }
            // When service fees are not shown separately, any positive total quantity is enough.
            if (!showServiceFee && zongNum > 0)
            {
                return true;
            }
            else
            {
                // Otherwise the answer is true when a service fee row exists alongside at least
                // one other row and the fee quantity is positive, or when there is no service fee
                // row and the total quantity is positive. A table holding only a service fee row
                // gives false.
                DataRow[] fwDrs = dtOrderZhuoTaiDish.Select("DishName='服务费'", "");
                //账单即使是只有服务费是否打印消费类型
                if (fwDrs.Count() > 0 && dtOrderZhuoTaiDish.Rows.Count > 1 && serviceFeeNum > 0)
                {
                    return true;
                }
                //账单菜品是否有非服务费菜品，有则True
                else if (fwDrs.Count() <= 0 && dtOrderZhuoTaiDish.Rows.Count > 0 && zongNum > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the top-level items of a package dish row as dictionaries, using the ordering
        /// chosen by the merge and display settings.
        /// </summary>
        protected List<Dictionary<string, object>> GetOrderPackageDishDetailList(DataRow orderZhuoTaiDish)
        {
            string orderSql = " ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder ";
            // The default order is dish type print order, then dish display order; ordering time
            // order is used only when same dishes are not merged and selDishDisplay is "0".
            if (!param.showMergeSameDishPrint //不合并相同菜品
                && param.selDishDisplay.Equals("0"))//点菜顺序
            {
                orderSql = "   ORDER BY OrderPackageDishDetail.AddTime,OrderPackageDishDetail.DishDisplayOrder ";
            }
            // Only items whose ParentID is null or empty are returned, so add-ons under a package
            // item are left out.
            string orderPackageDishSql = "SELECT OrderPackageDishDetail.*,BaseDish.Memo FROM OrderPackageDishDetail with(nolock)" +
                               " INNER JOIN BaseDish with(nolock) ON BaseDish.UID = OrderPackageDishDetail.DishID " +
                               " inner join BaseDishType with(nolock) on BaseDishType.UID=BaseDish.TypeID " +
                               " WHERE OrderPackageDishDetail.OrderZhuoTaiDishID = '" + EscapeSql(orderZhuoTaiDish["UID"]?.ToString()) + "'"
                               + " AND IFNULL(OrderPackageDishDetail.ParentID,'')= ''  "
                               + orderSql;
            // A row whose UID is "-1" is looked up by order and package ID instead, keeping only
            // the highest-UID item for each DishID.
            if ((Equals(orderZhuoTaiDish["UID"].ToString(), "-1")))//重打印账单走这里
            {
                orderPackageDishSql = @"SELECT OrderPackageDishDetail.*, BaseDish.Memo FROM OrderPackageDishDetail with(nolock) INNER JOIN BaseDish with(nolock)
                                         on BaseDish.UID=OrderPackageDishDetail.DishID inner join BaseDishType with(nolock) on BaseDishType.UID=BaseDish.TypeID WHERE OrderPackageDishDetail.UID IN (select max(UID) AS UID from OrderPackageDishDetail"
                    + @" WHERE OrderID = '" + EscapeSql(orderZhuoTaiDish["OrderID"]?.ToString()) + "' AND PackageID = '" + EscapeSql(orderZhuoTaiDish["DishID"]?.ToString()) + "'" + " AND IFNULL(ParentID,'')= ''" +
                    " group by DishID) " + orderSql;
            }

            // The query result is converted to a list of column-name dictionaries before it is
            // returned.
            return Com.Dalvedex.Common.EntityTool.ToDictionaryList(ExecuteQuery(orderPackageDishSql));
        }


        #region 以下为计算实收的方法

        /// <summary>
        /// 计算桌台最低消费
        /// </summary>
        /// <param name="duiZhangDanText"></param>
        /// <param name="orderId"></param>
        protected void CalculateTableMinConsume(StringBuilder duiZhangDanText, string orderId)
        {
            decimal minMoney = 0;
            try
            {
                // One row per table in the order, joined to the table's configured minimum and its
                // minimum type.
                string zuoTaiData = " select OrderZhuoTai.ZTPeopleNum,BaseZhuoTai.MinMoney,BaseZhuoTai.MinXiaoFeiType  from OrderZhuoTai with(nolock) "
                        + " inner join  BaseZhuoTai with(nolock) on OrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID "
                        + " where OrderZhuoTai.OrderID = '" + EscapeSql(orderId) + "' ";
                DataTable dtZuoTaiInfo = ExecuteQuery(zuoTaiData);

                for (int i = 0; i < dtZuoTaiInfo.Rows.Count; i++)
                {
                    decimal money = decimal.Parse(dtZuoTaiInfo.Rows[i]["MinMoney"].ToString());
                    // Type 1 charges per person: 4 people at 50 add 200; any other type adds
                    // MinMoney once per table.
                    if (int.Parse(dtZuoTaiInfo.Rows[i]["MinXiaoFeiType"].ToString()) == 1)//按人数计算
                    {
                        minMoney += int.Parse(dtZuoTaiInfo.Rows[i]["ZTPeopleNum"].ToString()) * money;
                    }
                    else//按桌台计算
                    {
                        minMoney += money;
                    }
                }
            }
            catch (Exception) { }
            // Any failure is ignored and the line still prints with whatever was summed before it,
            // which can be 0.
            duiZhangDanText.Append(GetPrintLine(
                "桌台最低消费：" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(minMoney), 10), 0, 1));
        }

        /// <summary>
        /// 计算优惠金额
        /// </summary>
        /// <param name="duiZhangDanText"></param>
        /// <param name="orderId"></param>
        protected void CalculateDiscountAmountForDZD(StringBuilder duiZhangDanText, string orderId)
        {
            try
            {
                //当前账单
                string sql = "select DishName,ZheKouParam,DishTotalMoney,DishZheKouMoney,IsTeJia from OrderZhuoTaiDish "
                        + " where OrderID='" + EscapeSql(orderId) + "' AND IFNULL(ParentID,'')= '' ";

                // Only top-level dishes from the current order table are read, so settled orders
                // held only in history tables give two zero totals.
                DataTable dt = ExecuteQuery(sql);

                decimal yulTotalMoney = 0;//参与优惠
                decimal unYulTotalMoney = 0;//不参与优惠
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // A dish counts as taking part in discounts only when it is not a
                    // special-price dish and its discount is above zero; everything else,
                    // including zero-discount dishes, goes to the non-participating total.
                    decimal dishZKmoney = Convert.ToDecimal(dt.Rows[i]["DishZheKouMoney"].ToString());
                    decimal dishTotalMoney = Convert.ToDecimal(dt.Rows[i]["DishTotalMoney"].ToString());
                    //不是时特价并且参与优惠  或 为0
                    if (!Convert.ToBoolean(dt.Rows[i]["IsTeJia"]) && dishZKmoney > 0)
                    {
                        yulTotalMoney += dishTotalMoney;
                    }
                    else//不参与优惠  
                    {
                        unYulTotalMoney += dishTotalMoney;
                    }
                }

                // Both lines use alignment 0 and font 1, with the amount right-aligned in 10
                // characters.
                duiZhangDanText.Append(GetPrintLine(
                    "参与优惠金额:  " + FixLeftStringLength(Formatter.DecimalMoneyFormatter(yulTotalMoney), 10), 0, 1));

                duiZhangDanText.Append(GetPrintLine(
                    "不参与优惠金额:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(unYulTotalMoney), 10), 0, 1));

            }
            catch (Exception) { }
        }
        #endregion

    }
}
