/*
 * Builds the plain-text print job for one table's dishes in an order, with one block per dish or
 * set-meal child, and optionally one block per unit. Generate reads the OrderZhuoTai row, the
 * OrderInfo row and an optional delivery-address row, then walks the dish lists and hands each
 * block to abstract layout hooks that a paper-width subclass implements. Layout options come from
 * the shared Param object, which the constructor's Init call fills before any other member runs.
 * GetAllDishPageNumForZhiZuoDan repeats Generate's branching exactly, so page numbers only line up
 * while both loops walk the same dishes in the same order.
 */
using Newtonsoft.Json;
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
    /// Subclasses supply the text layout through the abstract Add* hooks, and GetZhiZuoDan chooses
    /// which subclass to build from the paper type.
    /// </summary>
    public abstract class ZhiZuoDan : DanJu
    {
        /// <summary>
        /// Filled by Init in both constructors and read by every printing method. It stays null
        /// until Init has run, so no other member works before construction completes.
        /// </summary>
        protected Param param;

        /// <summary>
        /// 是否支持多单
        /// </summary>
        public bool IsMultiSongDan
        {
            get;
            set;
        }

        

        /// <summary>
        /// Both constructors set this to 1 after Init. Generate treats any value above 1 as a
        /// multi-table order and then queries the names of all tables linked to the order.
        /// </summary>
        public int LianTaiNum
        {
            get;
            set;
        }

        /// <summary>
        /// Init runs before LianTaiNum is set and calls the virtual GetDanJuParam. A subclass
        /// override therefore runs before the subclass constructor body, and it cannot rely on
        /// fields that body assigns.
        /// </summary>
        public ZhiZuoDan() : base()
        {
            Init();
            LianTaiNum = 1;
        }
        public ZhiZuoDan(System.Data.IDbCommand cmd) : base(cmd)
        {
            Init();
            LianTaiNum = 1;
        }

        /// <summary>
        /// Wraps the printer name in parentheses so it can be appended to a title. For example,
        /// "K1" becomes "(K1)". A null or empty name yields an empty string, so the title never
        /// ends in "()".
        /// </summary>
        protected string GeneratePrinterName()
        {
            if (!string.IsNullOrEmpty(GetPrinterName))
            {
                return "(" + GetPrinterName + ")";
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside the quoted SQL literal. For example,
        /// "a'b" becomes "a''b". A null value stays null, and string concatenation renders it as
        /// empty.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Writes the title. titleShowMode "2" prints the store name on one line and the title on
        /// the next. "1" prints the store name and the added-dish mark. Any other mode, or a blank
        /// store name, prints the title with the printer name.
        /// </summary>
        protected void generateDanJuTitleName(StringBuilder zhiZuoDanText)
        {
            // Defaults titleFont to "2" when the JSON leaves it null, because every branch below
            // parses it as an integer font size. A non-numeric value would throw FormatException
            // from the parse.
            param.titleFont = param.titleFont == null ? "2" : param.titleFont;
            param.showAddDishBigFont = param.showAddDishBigFont == null ? false : param.showAddDishBigFont;
            // The mark text is added only for multi-order prints with the mark enabled. Otherwise
            // it is empty and adds nothing to the concatenations below.
            string jiacai = IsMultiSongDan && param.showAddDishMark ? "(加菜)" : "";
            // In the big-font case, every title line starts with the literal "加". The rest of the
            // text goes through GetAnotherPrintCmd with the title font, and the line is printed
            // with arguments 0 and 9 instead of the 1 and font used in the normal case.
            if (IsMultiSongDan && param.showAddDishMark && param.showAddDishBigFont)
            {
                if (param.titleShowMode != null && param.titleShowMode.Equals("2"))
                {
                    // Trimming makes a whitespace-only store name count as blank, so the title
                    // text replaces it.
                    string storeName = UserManager.StoreName.Trim();
                    if (!string.IsNullOrEmpty(storeName))
                    {
                        // Mode "2" prints two lines: the store name with the printer name, then
                        // the title with the mark text in the title font.
                        zhiZuoDanText.Append(GetPrintLine("加" + GetAnotherPrintCmd(" " + storeName + GeneratePrinterName(), 1, Convert.ToInt32(param.titleFont)), 0, 9));
                        zhiZuoDanText.Append(GetPrintLine("制作单" + jiacai, 1, Convert.ToInt32(param.titleFont)));
                    }
                    else
                    {
                        zhiZuoDanText.Append(GetPrintLine("加" + GetAnotherPrintCmd(" 制作单" + jiacai + GeneratePrinterName(), 1, Convert.ToInt32(param.titleFont)), 0, 9));
                    }
                }
                else if (param.titleShowMode != null && param.titleShowMode.Equals("1"))
                {
                    string storeName = UserManager.StoreName.Trim();
                    if (!string.IsNullOrEmpty(storeName))
                    {
                        // Here only the store and printer names follow the leading "加". The mark
                        // text is not appended, unlike the normal-size mode "1" branch.
                        zhiZuoDanText.Append(GetPrintLine("加" + GetAnotherPrintCmd(" " + storeName + GeneratePrinterName(), 1, Convert.ToInt32(param.titleFont)), 0, 9));
                    }
                    else
                    {
                        zhiZuoDanText.Append(GetPrintLine("加" + GetAnotherPrintCmd(" 制作单" + jiacai + GeneratePrinterName(), 1, Convert.ToInt32(param.titleFont)), 0, 9));
                    }
                }
                else
                {
                    zhiZuoDanText.Append(GetPrintLine("加" + GetAnotherPrintCmd(" 制作单" + jiacai + GeneratePrinterName(), 1, Convert.ToInt32(param.titleFont)), 0, 9));
                }
            }
            else
            {
                if (param.titleShowMode != null && param.titleShowMode.Equals("2"))
                {
                    string storeName = UserManager.StoreName.Trim();
                    if (!string.IsNullOrEmpty(storeName))
                    {
                        zhiZuoDanText.Append(GetPrintLine(storeName + GeneratePrinterName(), 1, Convert.ToInt32(param.titleFont)));
                        zhiZuoDanText.Append(GetPrintLine("制作单" + jiacai, 1, Convert.ToInt32(param.titleFont)));
                    }
                    else
                    {
                        zhiZuoDanText.Append(GetPrintLine("制作单" + jiacai + GeneratePrinterName(), 1, Convert.ToInt32(param.titleFont)));
                    }
                }
                else if (param.titleShowMode != null && param.titleShowMode.Equals("1"))
                {
                    string storeName = UserManager.StoreName.Trim();
                    if (!string.IsNullOrEmpty(storeName))
                    {
                        // The mark text sits between the store and printer names. For example,
                        // store "S", mark on and printer "K1" print "S(加菜)(K1)".
                        zhiZuoDanText.Append(GetPrintLine(storeName + jiacai + GeneratePrinterName(), 1, Convert.ToInt32(param.titleFont)));
                    }
                    else
                    {
                        zhiZuoDanText.Append(GetPrintLine("制作单" + jiacai + GeneratePrinterName(), 1, Convert.ToInt32(param.titleFont)));
                    }
                }
                else
                {
                    zhiZuoDanText.Append(GetPrintLine("制作单" + jiacai + GeneratePrinterName(), 1, int.Parse(param.titleFont)));
                }
            }
        }

        /// <summary>
        /// Any paper type other than E_PAPER_80, including unlisted values, produces the 58 layout.
        /// The command goes to the base class, which uses it for queries.
        /// </summary>
        public static ZhiZuoDan GetZhiZuoDan(System.Data.IDbCommand cmd, E_PAPER_TYPE type)
        {
            ZhiZuoDan zdj;
            switch (type)
            {
                case E_PAPER_TYPE.E_PAPER_80:
                    zdj = new ZhiZuoDan80(cmd);
                    break;
                default:
                    zdj = new ZhiZuoDan58(cmd);
                    break;
            }
            return zdj;
        }
        /// <summary>
        /// Same selection as the overload above, but without a database command.
        /// </summary>
        public static ZhiZuoDan GetZhiZuoDan(E_PAPER_TYPE type)
        {
            ZhiZuoDan zdj;
            switch (type)
            {
                case E_PAPER_TYPE.E_PAPER_80:
                    zdj = new ZhiZuoDan80();
                    break;
                default:
                    zdj = new ZhiZuoDan58();
                    break;
            }
            return zdj;
        }

        /// <summary>
        /// 获取桌台对应的楼层名称
        /// </summary>
        /// <param name="ztId"></param>
        /// <param name="orderId"></param>
        /// <param name="isLianTai"></param>
        /// <returns></returns>
        public string CombineTMLCName(string ztId, string orderId, string isLianTai)
        {
            var result = "";
            var sql = "";
            if (isLianTai == "")
            {
                sql = "select tmlc.TMLCName from BaseZhuoTai zt with(nolock) inner join BaseTingMianLouCeng tmlc with(nolock) on  zt.TMLCID=tmlc.UID where zt.UID='" + EscapeSqlValue(ztId) + "' ";
            }
            else
            {
                // The union removes duplicate table IDs across the two tables. Two different
                // tables on the same floor still yield that floor name twice, for example "F1,F1".
                sql = " select tmlc.TMLCName from BaseZhuoTai zt with(nolock) inner join BaseTingMianLouCeng tmlc with(nolock) on  zt.TMLCID=tmlc.UID " +
                        " where zt.UID in (  select OrderZhuoTai.ZhuoTaiID from OrderZhuoTai with(nolock) where OrderID='" + EscapeSqlValue(orderId) + "'  " +
                        " union  select HisOrderZhuoTai.ZhuoTaiID from HisOrderZhuoTai with(nolock) where OrderID='" + EscapeSqlValue(orderId) + "' ) ";
            }
            var zhuoTaiDr = this.ExecuteQuery(sql, null);
            // No matching table, or a table with no floor, gives an empty string.
            if (zhuoTaiDr.Rows.Count <= 0)
            {
                return "";
            }
            for (int i = 0; i < zhuoTaiDr.Rows.Count; i++)
            {
                // The comma goes only between names. For example, rows "F1" and "F2" give "F1,F2".
                // If the first name is empty, result stays "" and the next name is added with no
                // leading comma.
                result += result == "" ? zhuoTaiDr.Rows[i]["TMLCName"].ToString() : "," + zhuoTaiDr.Rows[i]["TMLCName"].ToString();
            }
            return result;
        }

        /// <summary>
        /// Returns an empty string when the table row or its order row is missing. Otherwise it
        /// returns the concatenated text of all blocks, in main-dish order with set-meal children
        /// inline after their parent's position.
        /// </summary>
        public string Generate(string orderzhuotaiid, List<Dictionary<string, object>> orderDishRowsList, List<Dictionary<string, object>> orderPackageDishList)
        {
            // Aliases are copied into the row dictionaries before filtering, so the filtered lists
            // carry DishName2 to the layout hooks.
            if (param.showDishAlias)
            {
                orderDishRowsList = HandleOrderDishName2(orderDishRowsList);
                orderPackageDishList = HandleOrderDishName2(orderPackageDishList);
            }
            List<Dictionary<string, object>> mainDishList = GetMainDishList(orderDishRowsList);
            List<Dictionary<string, object>> mainPackageDishList = GetMainDishList(orderPackageDishList);
            // Only the first matching row is used. The table's OrderID then keys the order and
            // delivery lookups.
            string orderZhuoTaiSql = "SELECT * FROM OrderZhuoTai with(nolock) WHERE UID='" + EscapeSqlValue(orderzhuotaiid) + "'";
            DataTable orderZhuoTaiDt = this.ExecuteQuery(orderZhuoTaiSql, null);
            if (orderZhuoTaiDt.Rows.Count <= 0)
            {
                return "";
            }
            DataRow orderZhuoTaiRow = orderZhuoTaiDt.Rows[0];
            string orderId = orderZhuoTaiRow["OrderID"].ToString();

            string orderInfoSql = "SELECT * FROM OrderInfo with(nolock) WHERE UID='" + EscapeSqlValue(orderId) + "'";
            DataTable orderInfoDt = this.ExecuteQuery(orderInfoSql, null);
            if (orderInfoDt.Rows.Count <= 0)
            {
                return "";
            }
            // Stays empty unless a delivery row exists, its Source is one of the four listed
            // codes, and the arrival value parses.
            string arriveTime = "";
            string waimaiSql = "SELECT * FROM OrderWaiMaiAddress with(nolock) WHERE OrderId = '" + EscapeSqlValue(orderId) + "'";
            DataTable waimaiDataTable = this.ExecuteQuery(waimaiSql, null);
            if (waimaiDataTable.Rows.Count > 0)
            {
                // When no error occurs, an empty Bak4 counts as a pre-order. Otherwise Bak4 is
                // Base64-decoded, parsed as JSON and read for IsPre. Any failure (bad Base64, bad
                // JSON, a missing key, a non-boolean value) is swallowed and leaves isPreOrder
                // false.
                bool isPreOrder = false;
                try
                {
                    string bakInfo = waimaiDataTable.Rows [0] [ "Bak4" ].ToString ( ) ;
                    isPreOrder = string.IsNullOrEmpty(bakInfo) ? true : Convert.ToBoolean(JsonTool.ToDictionary(EncryptorManager.DecodeBase64(bakInfo))["IsPre"].ToString());
                }
                catch (Exception)
                {
                }
                try
                {
                    string source = waimaiDataTable.Rows [0] [ "Source" ].ToString ( ) ;
                    if (source.Equals("11") || source.Equals("12") || source.Equals("0") || source.Equals("1"))
                    {
                        // A pre-order prints the arrival time as "MM-dd HH:mm", after replacing
                        // 'T' so an ISO-style "yyyy-MM-ddTHH:mm:ss" string parses. Any other order
                        // prints the literal "立即送达". A parse failure leaves arriveTime empty.
                        arriveTime = isPreOrder ? Convert.ToDateTime(waimaiDataTable.Rows [ 0 ] [ "ArriveTime" ].ToString ( ).Replace('T', ' ')).ToString("MM-dd HH:mm") : "立即送达";
                    }
                }
                catch (Exception)
                {
                }
            }
            // The empty isLianTai argument asks for the floor of this table only, even on a
            // multi-table order.
            string tmlcName = CombineTMLCName(orderZhuoTaiDt.Rows[0]["ZhuoTaiID"].ToString(), orderId, "");

            string ordercode = orderInfoDt.Rows[0]["OrderCode"].ToString();
            // An empty table stands in when gift reasons are turned off, so the hooks always
            // receive a non-null table.
            DataTable dtZengSongReson = new DataTable();
            if (param.showZengSongReson)
            {
                dtZengSongReson = GetDishZengSongReson(orderDishRowsList);
            }

            DataRow orderRow = orderInfoDt.Rows[0];
            string zhuotaiDesc = string.Empty;
            // A database null is a DBNull object rather than null, but its ToString is empty, so
            // the whitespace test filters it out as well.
            if (param.showZhuoTaiDesc && !object.Equals(orderZhuoTaiRow["ZhuoTaiDesc"], null) && !string.IsNullOrWhiteSpace(orderZhuoTaiRow["ZhuoTaiDesc"].ToString()))
            {
                zhuotaiDesc = orderZhuoTaiRow["ZhuoTaiDesc"].ToString();
            }
            // The all-tables query runs whenever LianTaiNum exceeds 1, but its result is used only
            // when showAllZhuoNameForLianTai is on. Otherwise the trimmed name of this table
            // prints.
            var strZTName = GetAllZhuoTaiNameForLianTai(orderId, LianTaiNum > 1, orderZhuoTaiRow["ZhuoTaiName"].ToString().Trim());
            var zhuotainame = param.showAllZhuoNameForLianTai ? strZTName : orderZhuoTaiRow["ZhuoTaiName"].ToString().Trim();
            var peopleNum = orderZhuoTaiRow["ZTPeopleNum"].ToString();
            
            // Stays empty when page numbers are off. GetStrPageNum then returns an empty string
            // without consulting the list.
            var zzdPageNumList = new List<ZhiZuoDanPageNumModel>();
            if (param.showPageNum)
            {
                zzdPageNumList = GetAllDishPageNumForZhiZuoDan(mainDishList, mainPackageDishList);
            }

            StringBuilder zhiZuoDanText = new StringBuilder();
            // This branching must stay identical to the loop in GetAllDishPageNumForZhiZuoDan.
            // Each block looks up its page by UID and offset, and any divergence shifts or loses
            // page numbers.
            for (int i = 0; i < mainDishList.Count; i++)
            {
                var orderZhuoTaiDish = mainDishList[i];
                //制作单是否拆份 如果总数量有小数，另一块也进行拆份处理
                var suCanBaoMode = Convert.ToInt32(Settings.GetLocalSetting("runmode", 0)) == 3 ||
                    Convert.ToInt32(Settings.GetLocalSetting("runmode", 0)) == 1 ||
                    Convert.ToInt32(Settings.GetLocalSetting("runmode", 0)) == 20 ||
                    Convert.ToInt32(Settings.GetLocalSetting("runmode", 0)) == 11 ||
                    Convert.ToInt32(Settings.GetLocalSetting("runmode", 0)) == 19 ? 1 : 0;//判断是否速餐宝模式
                // In run modes 3, 1, 20, 11 and 19, with showFootTaoCanDish off, printTaoCanChildren is false. A
                // set meal is then printed as one dish, not split into its children.
                var showtaocantcdish = param.showFootTaoCanDish ? "1" : "0";
                var printTaoCanChildren = true;
                if (suCanBaoMode != 0 && showtaocantcdish.Equals("0"))
                {
                    printTaoCanChildren = false;
                }
                // Set meals always take this branch, because the split test returns true for
                // packages when flag is false. Whether their children split is decided per child
                // below.
                if (JudgeZhiZuoDanIsChaiFen(orderZhuoTaiDish, false))//拆份情况
                {
                    if (printTaoCanChildren && CommonTool.ConvertToBool(orderZhuoTaiDish["IsPackage"]))
                    {
                        List<Dictionary<string, object>> mainPackageChildList = new List<Dictionary<string, object>>();

                        // Children are matched by OrderZhuoTaiDishID equal to the parent's UID and
                        // keep the order of mainPackageDishList.
                        foreach (var orderPackageDish in mainPackageDishList)
                        {
                            if (orderPackageDish["OrderZhuoTaiDishID"].ToString().Equals(orderZhuoTaiDish["UID"].ToString()))
                            {
                                mainPackageChildList.Add(orderPackageDish);
                            }
                        }

                        for (int j = 0; j < mainPackageChildList.Count; j++)
                        {
                            var mainPackageChild = mainPackageChildList[j];
                            //子菜拆份
                            if (JudgeZhiZuoDanIsChaiFen(mainPackageChild, true))
                            {
                                // Both counts scale by the parent's quantity. For example, child
                                // DishNum 2, child gift 0, parent DishNum 3 and parent gift 1 give
                                // total 6 and gifts 0×3 + 1×(2+0) = 2. That yields six paid
                                // blocks, then two gift blocks.
                                decimal totalDishNumChild = decimal.Parse(mainPackageChild["DishNum"].ToString()) * decimal.Parse(orderZhuoTaiDish["DishNum"].ToString());
                                decimal zengsongNum = decimal.Parse(mainPackageChild["DishZengSongNum"].ToString()) * decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()) + decimal.Parse(orderZhuoTaiDish["DishZengSongNum"].ToString()) * (decimal.Parse(mainPackageChild["DishNum"].ToString()) + decimal.Parse(mainPackageChild["DishZengSongNum"].ToString()));
                                // Fractional totals get a final partial block. For example, a
                                // total of 2.5 runs k = 0, 1, 2 with quantities 1, 1 and 0.5.
                                for (int k = 0; k < totalDishNumChild; k++)
                                {
                                    decimal curdishnum = totalDishNumChild - k > 1 ? 1 : totalDishNumChild - k;
                                    // The per-block amount uses the child's own DishNum, not the
                                    // scaled total. For example, DishPaidMoney 10 with DishNum 2
                                    // gives 5 per full block and 2.5 for a half block.
                                    decimal curmoney = decimal.Parse(mainPackageChild["DishPaidMoney"].ToString()) / decimal.Parse(mainPackageChild["DishNum"].ToString()) * curdishnum;
                                    var strPageNum = GetStrPageNum(zzdPageNumList, mainPackageChild["UID"].ToString(), k, 0);
                                    AddZhiZuoDanTaoCanText(zhiZuoDanText, mainPackageChild, zhuotainame, peopleNum, orderZhuoTaiDish, orderRow["OrderDesc"].ToString(), curdishnum, curmoney, false, true, dtZengSongReson, tmlcName, ordercode, strPageNum, arriveTime, zhuotaiDesc);
                                }
                                for (int k = 0; k < zengsongNum; k++)
                                {
                                    decimal curzengsongnum = zengsongNum - k > 1 ? 1 : zengsongNum - k;
                                    decimal curmoney = 0;
                                    // Gift pages are offset by the rounded-up paid count so they
                                    // follow the paid pages. For example, with a total of 2.5, the
                                    // first gift block takes StartPageNum + 3.
                                    var strPageNum = GetStrPageNum(zzdPageNumList, mainPackageChild["UID"].ToString(), k, Math.Ceiling(totalDishNumChild));
                                    AddZhiZuoDanTaoCanText(zhiZuoDanText, mainPackageChild, zhuotainame, peopleNum, orderZhuoTaiDish, orderRow["OrderDesc"].ToString(), curzengsongnum, curmoney, true, true, dtZengSongReson, tmlcName, ordercode, strPageNum, arriveTime, zhuotaiDesc);
                                }
                            }
                            else//不拆份情况
                            {
                                var strPageNum = GetStrPageNum(zzdPageNumList, mainPackageChild["UID"].ToString(), 0, 0);
                                // An unsplit child is printed once, with quantity 0, money 0 and
                                // isChaiFen false. The hook must then take quantity and price from
                                // the row itself.
                                AddZhiZuoDanTaoCanText(zhiZuoDanText, mainPackageChild, zhuotainame, peopleNum, orderZhuoTaiDish, orderRow["OrderDesc"].ToString(), 0, 0, false, false, dtZengSongReson, tmlcName, ordercode, strPageNum, arriveTime, zhuotaiDesc);
                            }
                        }
                    }
                    else
                    {
                        // A plain dish, or a set meal whose children are suppressed, is split by
                        // its own DishNum and DishZengSongNum without any scaling.
                        decimal totalDishNum = decimal.Parse(orderZhuoTaiDish["DishNum"].ToString());
                        decimal zengsongNum = decimal.Parse(orderZhuoTaiDish["DishZengSongNum"].ToString());
                        for (int k = 0; k < totalDishNum; k++)
                        {
                            decimal curdishnum = totalDishNum - k > 1 ? 1 : totalDishNum - k;
                            // The paid amount is spread in proportion. For example, DishPaidMoney
                            // 30 over DishNum 2.5 gives 12 for each full block and 6 for the half
                            // block.
                            decimal curmoney = decimal.Parse(orderZhuoTaiDish["DishPaidMoney"].ToString()) / totalDishNum * curdishnum;
                            var strPageNum = GetStrPageNum(zzdPageNumList, orderZhuoTaiDish["UID"].ToString(), k, 0);
                            AddZhiZuoDanText(zhiZuoDanText, orderZhuoTaiDish, zhuotainame, peopleNum, orderRow["OrderDesc"].ToString(), curdishnum, curmoney, false, true, dtZengSongReson, tmlcName, ordercode, strPageNum, arriveTime, zhuotaiDesc);
                        }
                        for (int k = 0; k < zengsongNum; k++)
                        {
                            decimal curzengsongnum = zengsongNum - k > 1 ? 1 : zengsongNum - k;
                            decimal curmoney = 0;
                            var strPageNum = GetStrPageNum(zzdPageNumList, orderZhuoTaiDish["UID"].ToString(), k, Math.Ceiling(totalDishNum));
                            AddZhiZuoDanText(zhiZuoDanText, orderZhuoTaiDish, zhuotainame, peopleNum, orderRow["OrderDesc"].ToString(), curzengsongnum, curmoney, true, true, dtZengSongReson, tmlcName, ordercode, strPageNum, arriveTime, zhuotaiDesc);
                        }
                    }
                }
                else//未拆份情况
                {
                    // Unsplit dishes print one block each. A set meal still lists each child as
                    // its own block when children are printed.
                    if (printTaoCanChildren && CommonTool.ConvertToBool(orderZhuoTaiDish["IsPackage"]))
                    {
                        List<Dictionary<string, object>> mainPackageChildList = new List<Dictionary<string, object>>();

                        foreach (var orderPackageDish in mainPackageDishList)
                        {
                            if (orderPackageDish["OrderZhuoTaiDishID"].ToString().Equals(orderZhuoTaiDish["UID"].ToString()))
                            {
                                mainPackageChildList.Add(orderPackageDish);
                            }
                        }
                        for (int j = 0; j < mainPackageChildList.Count; j++)
                        {
                            var mainPackageChild = mainPackageChildList[j];
                            var strPageNum = GetStrPageNum(zzdPageNumList, mainPackageChild["UID"].ToString(), 0, 0);
                            AddZhiZuoDanTaoCanText(zhiZuoDanText, mainPackageChild, zhuotainame, peopleNum, orderZhuoTaiDish, orderRow["OrderDesc"].ToString(), 0, 0, false, false, dtZengSongReson, tmlcName, ordercode, strPageNum, arriveTime, zhuotaiDesc);
                        }
                    }
                    else
                    {
                        var strPageNum = GetStrPageNum(zzdPageNumList, orderZhuoTaiDish["UID"].ToString(), 0, 0);
                        AddZhiZuoDanText(zhiZuoDanText, orderZhuoTaiDish, zhuotainame, peopleNum, orderRow["OrderDesc"].ToString(), 0, 0, false, false, dtZengSongReson, tmlcName, ordercode, strPageNum, arriveTime, zhuotaiDesc);
                    }
                }

            }
            return zhiZuoDanText.ToString();

        }
        /// <summary>
        /// Called once per printed block. When isChaiFen is true, paramDishNum and paramMoney hold
        /// that block's share. Otherwise both are 0. Gift blocks (iszengsong) always receive money
        /// 0.
        /// </summary>
        protected abstract void AddZhiZuoDanText(StringBuilder zhiZuoDanText, Dictionary<string, object> orderDishRow, string zhuoTaiName,
                        string peopleNum, string orderdesc, decimal paramDishNum, decimal paramMoney, bool iszengsong, bool isChaiFen, DataTable dtZengSongDishResonSource, string tmlcName, string ordercode, string strPageNum, string wmArriveTime, string zhuoTaiDesc);

        /// <summary>
        /// Same contract as AddZhiZuoDanText, for one set-meal child. packageDishInfo is the parent
        /// dish row.
        /// </summary>
        protected abstract void AddZhiZuoDanTaoCanText(StringBuilder zhiZuoDanText, Dictionary<string, object> orderPackageDishRow, string zhuoTaiName, string peopleNum,
                    Dictionary<string, object> packageDishInfo, string orderdesc, decimal paramDishNum, decimal paramMoney, bool iszengsong, bool isChaiFen, DataTable dtZengSongDishResonSource, string tmlcName, string ordercode, string strPageNum, string wmArriveTime,string zhuoTaiDesc);

        protected abstract void AddZhiZuoDanTextForChaiFen(StringBuilder zhiZuoDanText, Dictionary<string, object> orderDishRow, string zhuoTaiName,
                        string peopleNum, string orderdesc, decimal dishnum, decimal money, bool iszengsong, string tmlcName, string orderCode, string zhuoTaiDesc);

        protected abstract void AddZhiZuoDanTaoCanTextForChaiFen(StringBuilder zhiZuoDanText, Dictionary<string, object> orderPackageDishRow, string zhuoTaiName, string peopleNum,
                    Dictionary<string, object> packageDishInfo, string orderdesc, decimal dishnum, decimal money, bool iszengsong, string tmlcName, string orderCode, string zhuoTaiDesc);

        /// <summary>
        /// Changes the given dictionaries in place and returns the same list. Each dish takes
        /// DishName2 from the first base dish whose UID equals its DishID, and a blank alias
        /// becomes "". Unmatched dishes are left as they are. Any exception is logged, and the list
        /// is returned with the changes made up to that point.
        /// </summary>
        protected List<Dictionary<string, object>> HandleOrderDishName2(List<Dictionary<string, object>> orderDishList)
        {
            try
            {
                List<BaseDish> baseDishList = BaseDataHandler.Instance.GetBaseDishList();
                if (!object.Equals(null, baseDishList))
                {
                    foreach (var orderDish in orderDishList)
                    {
                        var baseDishs = baseDishList.Where(o => string.Equals(o.UID, orderDish["DishID"].ToString())).ToList();
                        if (baseDishs.Count > 0)
                        {
                            var baseDish = baseDishs.First();
                            orderDish["DishName2"] = string.IsNullOrWhiteSpace(baseDish.DishName2) ? "" : baseDish.DishName2;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("DanJu handleOrderDishName2 错误原因:" + e.ToString());
            }
            return orderDishList;
        }

        /// <summary>
        /// Returns the comma-joined names of every table on the order when isLianTai is true. For
        /// example, rows "A" and "B" give "A,B". Empty names are skipped. It falls back to
        /// paramZTName when isLianTai is false or no name was found.
        /// </summary>
        protected string GetAllZhuoTaiNameForLianTai(string orderid, bool isLianTai, string paramZTName)
        {
            var strName = "";
            if (isLianTai)
            {
                var orderZhuoTaiSql = "select * from OrderZhuoTai with(nolock) where OrderID='" + EscapeSqlValue(orderid) + "'  ";
                var dtZhuoTai = this.ExecuteQuery(orderZhuoTaiSql, null);
                if (!Equals(null, dtZhuoTai))
                {
                    for (var i = 0; i < dtZhuoTai.Rows.Count; i++)
                    {
                        var ztName = dtZhuoTai.Rows[i]["ZhuoTaiName"].ToString().Trim();
                        if (!string.IsNullOrEmpty(ztName))
                        {
                            strName += i == dtZhuoTai.Rows.Count - 1 ? ztName : ztName + ",";
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(strName))
            {
                return strName;
            }
            return paramZTName;

        }
        /// <summary>
        /// 判断制作单是否拆份
        /// </summary>
        /// <param name="orderZhuoTaiDish"></param>
        /// <param name="flag"></param>
        /// <returns></returns>
        public bool JudgeZhiZuoDanIsChaiFen(Dictionary<string, object> orderZhuoTaiDish, bool flag)
        {
            bool isChaiFen = true;
            if (!flag && CommonTool.ConvertToBool(orderZhuoTaiDish["IsPackage"]))
            {
                return isChaiFen;
            }
            if (param.showOneByOnePrintForUnitOfFen)
            {
                if (orderZhuoTaiDish["UnitName"].ToString().Equals("份") || orderZhuoTaiDish["UnitName"].ToString().Equals("大份") || orderZhuoTaiDish["UnitName"].ToString().Equals("中份"))
                {
                    decimal dishNum = decimal.Parse(orderZhuoTaiDish["DishNum"].ToString());
                    decimal dishZengSongNum = decimal.Parse(orderZhuoTaiDish["DishZengSongNum"].ToString());
                    if (dishZengSongNum > 0 && (Math.Ceiling(dishNum) - dishNum > 0 || Math.Ceiling(dishZengSongNum) - dishZengSongNum > 0))
                    {
                        isChaiFen = false;
                    }
                }
                else
                {
                    isChaiFen = false;
                }
            }
            else
            {
                isChaiFen = false;
            }
            return isChaiFen;

        }
        /// <summary>
        /// 获取所有菜品的页码
        /// </summary>
        /// <param name="mainDishList"></param>
        /// <param name="mainPackageDishList"></param>
        /// <returns></returns>
        protected List<ZhiZuoDanPageNumModel> GetAllDishPageNumForZhiZuoDan(List<Dictionary<string, object>> mainDishList, List<Dictionary<string, object>> mainPackageDishList)
        {
            List<ZhiZuoDanPageNumModel> zzdPageNumList = new List<ZhiZuoDanPageNumModel>();
            if (!param.showPageNum)
            {
                zzdPageNumList.Add(new ZhiZuoDanPageNumModel()
                {
                    UID = "",
                    TotalPageNum = 0,
                    StartPageNum = 0,
                    CurrPageNum = 0
                });
                return zzdPageNumList;
            }
            
            decimal startpagenum = 0;
            for (int i = 0; i < mainDishList.Count; i++)
            {
                var orderZhuoTaiDish = mainDishList[i];
                //制作单是否拆份 如果总数量有小数，另一块也进行拆份处理
                var suCanBaoMode = Convert.ToInt32(Settings.GetLocalSetting("runmode", 0)) == 3 ||
                    Convert.ToInt32(Settings.GetLocalSetting("runmode", 0)) == 1 ||
                    Convert.ToInt32(Settings.GetLocalSetting("runmode", 0)) == 20 ||
                    Convert.ToInt32(Settings.GetLocalSetting("runmode", 0)) == 11 ||
                    Convert.ToInt32(Settings.GetLocalSetting("runmode", 0)) == 19 ? 1 : 0;//判断是否速餐宝模式
                var showtaocantcdish = param.showFootTaoCanDish ? "1" : "0";
                var printTaoCanChildren = true;
                if (suCanBaoMode != 0 && showtaocantcdish.Equals("0"))
                {
                    printTaoCanChildren = false;
                }
                if (JudgeZhiZuoDanIsChaiFen(orderZhuoTaiDish, false))
                {
                    if (printTaoCanChildren && CommonTool.ConvertToBool(orderZhuoTaiDish["IsPackage"]))
                    {

                        List<Dictionary<string, object>> mainPackageChildList = new List<Dictionary<string, object>>();

                        foreach (var orderPackageDish in mainPackageDishList)
                        {
                            if (orderPackageDish["OrderZhuoTaiDishID"].ToString().Equals(orderZhuoTaiDish["UID"].ToString()))
                            {
                                mainPackageChildList.Add(orderPackageDish);
                            }
                        }
                        for (int j = 0; j < mainPackageChildList.Count; j++)
                        {
                            var mainPackageChild = mainPackageChildList[j];
                            //子菜拆份
                            if (JudgeZhiZuoDanIsChaiFen(mainPackageChild, true))
                            {
                                decimal totalDishNumChild = decimal.Parse(mainPackageChild["DishNum"].ToString()) * decimal.Parse(orderZhuoTaiDish["DishNum"].ToString());
                                decimal zengsongNum = decimal.Parse(mainPackageChild["DishZengSongNum"].ToString()) * decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()) + decimal.Parse(orderZhuoTaiDish["DishZengSongNum"].ToString()) * (decimal.Parse(mainPackageChild["DishNum"].ToString()) + decimal.Parse(mainPackageChild["DishZengSongNum"].ToString()));
                                // The page count equals the number of blocks Generate prints for
                                // this child. For example, totals 6 and 2 give 8 pages, and 2.5
                                // and 0 give 3.
                                decimal pageCount = Math.Ceiling(totalDishNumChild) + Math.Ceiling(zengsongNum);
                                zzdPageNumList.Add(new ZhiZuoDanPageNumModel()
                                {
                                    UID = mainPackageChild["UID"].ToString(),
                                    TotalPageNum = 0,
                                    StartPageNum = i == 0 && j == 0 ? 1 : startpagenum + 1,
                                    CurrPageNum = pageCount
                                });
                                startpagenum += pageCount;
                            }
                            else
                            {
                                decimal pageCount = 1;
                                zzdPageNumList.Add(new ZhiZuoDanPageNumModel()
                                {
                                    UID = mainPackageChild["UID"].ToString(),
                                    TotalPageNum = 0,
                                    StartPageNum = i == 0 && j == 0 ? 1 : startpagenum + 1,
                                    CurrPageNum = pageCount
                                });
                                startpagenum += pageCount;
                            }
                        }
                    }
                    else
                    {
                        decimal dishNum = decimal.Parse(orderZhuoTaiDish["DishNum"].ToString());
                        decimal zengsongNum = decimal.Parse(orderZhuoTaiDish["DishZengSongNum"].ToString());
                        decimal pageCount = Math.Ceiling(dishNum) + Math.Ceiling(zengsongNum);
                        zzdPageNumList.Add(new ZhiZuoDanPageNumModel()
                        {
                            UID = orderZhuoTaiDish["UID"].ToString(),
                            TotalPageNum = 0,
                            StartPageNum = i == 0 ? 1 : startpagenum + 1,
                            CurrPageNum = pageCount
                        });
                        startpagenum += pageCount;
                    }

                }
                else//未拆份情况
                {
                    if (printTaoCanChildren && CommonTool.ConvertToBool(orderZhuoTaiDish["IsPackage"]))
                    {
                        List<Dictionary<string, object>> mainPackageChildList = new List<Dictionary<string, object>>();

                        foreach (var orderPackageDish in mainPackageDishList)
                        {
                            if (orderPackageDish["OrderZhuoTaiDishID"].ToString().Equals(orderZhuoTaiDish["UID"].ToString()))
                            {
                                mainPackageChildList.Add(orderPackageDish);
                            }
                        }
                        for (int j = 0; j < mainPackageChildList.Count; j++)
                        {
                            var mainPackageChild = mainPackageChildList[j];
                            // An unsplit child prints one block, so it takes one page.
                            var pageCount = 1;
                            zzdPageNumList.Add(new ZhiZuoDanPageNumModel()
                            {
                                UID = mainPackageChild["UID"].ToString(),
                                TotalPageNum = 0,
                                StartPageNum = i == 0 && j == 0 ? 1 : startpagenum + 1,
                                CurrPageNum = pageCount
                            });
                            startpagenum += pageCount;

                        }
                    }
                    else
                    {
                        decimal pageCount = 1;
                        zzdPageNumList.Add(new ZhiZuoDanPageNumModel()
                        {
                            UID = orderZhuoTaiDish["UID"].ToString(),
                            TotalPageNum = 0,
                            StartPageNum = i == 0 ? 1 : startpagenum + 1,
                            CurrPageNum = pageCount
                        });
                        startpagenum += pageCount;
                    }

                }

            }
            // Totals are known only after every entry is counted. For example, dish A split into
            // two blocks and an unsplit dish B give "页码:1/3", "页码:2/3" and "页码:3/3".
            for (int i = 0; i < zzdPageNumList.Count; i++)
            {
                zzdPageNumList[i].TotalPageNum = startpagenum;
            }
            return zzdPageNumList;
        }
        /// <summary>
        /// 获取页码显示
        /// </summary>
        /// <param name="zzdPageNumList"></param>
        /// <param name="uid"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        protected string GetStrPageNum(List<ZhiZuoDanPageNumModel> zzdPageNumList, string uid, int index, decimal dishNum)
        {
            string strPageNum = string.Empty;
            ZhiZuoDanPageNumModel model = null;
            if (param.showPageNum)
            {
                model = zzdPageNumList.Where(p => p.UID.Equals(uid)).FirstOrDefault();
                if (!object.Equals(model, null))
                {
                    strPageNum = "页码:" + (model.StartPageNum + index + dishNum).ToString() + "/" + model.TotalPageNum.ToString();
                }
                else
                {
                    strPageNum = "页码:";
                }
            }
            return strPageNum;
        }

        /// <summary>
        /// Holds the layout options. Boolean flags default to false unless initialised here. Font
        /// sizes and modes are numeric text that the printing code parses later.
        /// </summary>
        protected class Param
        {
            public bool showZhiZuoDanHuaDanHao;
            public bool showZhiZuoDanPrice;
            public bool showOneByOnePrintForUnitOfFen;
            public bool showNewLineForKWZF;
            public bool showJiForDish;
            public bool showZengSongReson;
            public bool showTMLC;
            public bool showAddDishMark;
            public bool showZhangDanHao;
            public bool showDishAlias;
            public bool showBottomZhuoTai;
            public bool showPageNum;
            public bool showAddDishBigFont;
            public bool showAllZhuoNameForLianTai;//显示多桌单张名称
            public bool showZhuoTaiDesc;//显示桌台描述
            public string selTemplate = "1";
            public bool showChuCaiWay = true;
            public bool showFootTaoCanDish = true;
            public bool showPeople = true;
            public bool showPeopleNumBigFont = true;
            public string showZhuoTaiFont = "3";
            public string showDishFont = "3";
            public string showDishNumFont = "3";
            public bool showZengSongNum = true;
            public string showTimeFont = "0";
            public string titleShowMode = "0";
            public string titleFont = "2";
            public string showDishPeiCaiFont = "0";
        }
        /// <summary>
        /// The base returns an empty string, which makes Init fall back to InitParam. Subclasses
        /// can override it to supply the options as JSON.
        /// </summary>
        protected virtual string GetDanJuParam()
        {
            return "";
        }
        /// <summary>
        /// Loads param from GetDanJuParam's JSON, falling back to InitParam when that string is
        /// empty or fails to deserialize. It then restores default font sizes that the JSON set to
        /// null.
        /// </summary>
        protected void Init()
        {
            string paramstr = this.GetDanJuParam();
            if (!string.IsNullOrEmpty(paramstr))
            {
                try
                {
                    // Each '^' becomes a double quote before parsing. For example,
                    // {^showPageNum^:true} becomes {"showPageNum":true}.
                    param = (Param)JsonTool.Deserialize(paramstr.Replace('^', '"'), typeof(Param));
                }
                catch
                {
                    InitParam();
                }
            }
            else
            {
                InitParam();
            }
            // String fields can be null when the JSON sets them to null explicitly. These defaults
            // keep later integer parsing of font sizes from seeing null.
            param.showZhuoTaiFont = param.showZhuoTaiFont == null ? "3" : param.showZhuoTaiFont;
            param.showDishFont = param.showDishFont == null ? "3" : param.showDishFont;
            param.showDishNumFont = param.showDishNumFont == null ? "3" : param.showDishNumFont;
            param.showTimeFont = param.showTimeFont == null ? "0" : param.showTimeFont;
            param.showZhangDanHao = param.showZhangDanHao == null ? false : param.showZhangDanHao;
            param.showDishAlias = param.showDishAlias == null ? false : param.showDishAlias;
            param.showBottomZhuoTai = param.showBottomZhuoTai == null ? false : param.showBottomZhuoTai;
            param.showPageNum = param.showPageNum == null ? false : param.showPageNum;
            param.showZengSongNum = param.showZengSongNum == null ? true : param.showZengSongNum;
            param.showAllZhuoNameForLianTai = param.showAllZhuoNameForLianTai == null ? false : param.showAllZhuoNameForLianTai;
            param.showZhuoTaiDesc = param.showZhuoTaiDesc == null ? false : param.showZhuoTaiDesc;
        }
        /// <summary>
        /// Builds default options when no JSON is available. Each configurable flag is true only
        /// when its system setting equals the string "1", and the second argument supplies the
        /// value used when the setting is absent. All other fields keep their initializers.
        /// </summary>
        public void InitParam()
        {
            param = new Param();
            param.selTemplate = "1";
            param.showChuCaiWay = true;
            param.showFootTaoCanDish = object.Equals(Settings.GetSystemConfig("IfPrintTCDishForFastFood", "1"), "1");
            param.showPeopleNumBigFont = object.Equals(Settings.GetSystemConfig("IsShowRenShuBigFontInZhiZuoDanJu", "1"), "1");
            param.showZhiZuoDanHuaDanHao = object.Equals(Settings.GetSystemConfig("UseHuaCaiNum", "0"), "1");
            param.showZhiZuoDanPrice = object.Equals(Settings.GetSystemConfig("IsShowPriceForZhiZuoDanJu", "0"), "1");
        }
    }
}
