/*
 * Writes the dish section of a KeYongDan ticket laid out for 80 mm paper, as a subclass that fixes
 * the paper type and reads its settings from the system config key KeYongDan80. WriteDishInfo and
 * WriteDishInfoWithPrice override base hooks and receive the order's dish rows (dictionaries keyed
 * by column name) plus the StringBuilder holding the ticket text. When dish-type names are
 * enabled, each splits the rows into type groups with a header line and hands each group to
 * Print80WriteDish or Print80WriteDishWithPrice; otherwise it hands over all rows in one call.
 * Those two methods build each dish's display name, lay out fixed-width columns whose widths
 * depend on param.selPrintOption and param.showMoney, and append memos, comma-separated Memo6
 * items and, for set meals, sub-dishes read by one OrderPackageDishDetail query per package row.
 * All output goes through DanJu.GetPrintLine into the shared builder, driven by the inherited
 * param object.
 */
using Com.Dalvedex.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;

namespace Com.Dalvedex.Print
{
    /// <summary>
    /// Overrides the config key and the two dish-writing hooks of KeYongDan; param, ExecuteQuery,
    /// GetDishTypeSource, AddDishBlank and the width helpers FixStringLength, FixLeftStringLength
    /// and GetStrLength used below are inherited.
    /// </summary>
    public class KeYongDan80 : KeYongDan
    {
        /// <summary>
        /// Both constructors set paperType to the 80 mm value after the base constructor has run;
        /// the command overload passes cmd to the base unchanged.
        /// </summary>
        public KeYongDan80() : base()
        {
            paperType = E_PAPER_TYPE.八十毫米;
        }

        public KeYongDan80(IDbCommand cmd)
            : base(cmd)
        {
            paperType = E_PAPER_TYPE.八十毫米;
        }

        /// <summary>
        /// Returns the settings string for this ticket type from the system config under the key
        /// KeYongDan80, passing an empty string as the fallback argument.
        /// </summary>
        protected override string GetDanJuParam()
        {
            return Settings.GetSystemConfig("KeYongDan80", "");
        }

        protected override void WriteDishInfo(List<Dictionary<string, object>> orderZhuoTaiDishes, StringBuilder keYongDanText)
        {
            // Coerces a null showDishTypeName or showTZS to false, so the && tests below and
            // inside Print80WriteDish read plain bools instead of meeting a null.
            param.showDishTypeName = param.showDishTypeName == null ? false : (bool)param.showDishTypeName;
            param.showTZS = param.showTZS == null ? false : (bool)param.showTZS;
            // Numbering starts at 1. The value is passed by value to each Print80WriteDish call,
            // so this method advances it between groups itself.
            int serialNumber = 1;//厨打单序号
            // Grouping happens only when type names are shown and selDishDisplay is "1"; any other
            // combination prints every row in one call in the order received.
            if (param.showDishTypeName && param.selDishDisplay.Equals("1"))
            {
                DataTable dtDishType = GetDishTypeSource();
                // Collects distinct DishTypeID values in order of first appearance: rows with
                // types A, B, A, C give [A, B, C], so groups print in that order, not in the order
                // of the type table.
                List<string> listDishType = new List<string>();
                for (int i = 0; i < orderZhuoTaiDishes.Count; i++)
                {
                    string typeId = orderZhuoTaiDishes[i]["DishTypeID"].ToString();
                    if (listDishType.IndexOf(typeId) == -1)
                    {
                        listDishType.Add(typeId);
                    }
                }

                for (int i = 0; i < listDishType.Count; i++)
                {
                    // Where keeps the original row order inside each group, so dishes of one type
                    // print in the order they arrived.
                    List<Dictionary<string, object>> dishes = orderZhuoTaiDishes.Where(p => p["DishTypeID"].ToString().Equals(listDishType[i])).ToList();

                    if (dishes.Count > 0)
                    {
                        // Adds paid DishNum and gift DishZengSongNum over the group; a group whose
                        // total is zero or below gets no header and no rows at all.
                        decimal totalDishNum = dishes.Sum(p => Convert.ToDecimal(p["DishNum"].ToString()) + Convert.ToDecimal(p["DishZengSongNum"].ToString()));
                        if (totalDishNum > 0)
                        {
                            string typename = "";
                            // Quotes in the ID are doubled so the DataTable filter literal stays
                            // intact; when no type row matches, typename stays empty and the
                            // header prints as "-----()-----".
                            DataRow[] typerows = dtDishType.Select("UID='" + listDishType[i].Replace("'", "''") + "'", "");
                            if (typerows.Count() > 0)
                            {
                                typename = typerows[0]["TypeName"].ToString();
                            }
                            // The header uses the same selWithoutPriceDishFont value that
                            // Print80WriteDish uses for its rows, so header and rows share one
                            // font size.
                            keYongDanText.Append(DanJu.GetPrintLine("-----(" + typename + ")-----", 1, Convert.ToInt32(param.selWithoutPriceDishFont)));
                            Print80WriteDish(dishes, keYongDanText, serialNumber);
                            // Adds the whole group size, including rows Print80WriteDish skips for
                            // zero quantity. Groups of 3 and 2 printed rows number 1–3 then 4–5.
                            serialNumber += dishes.Count;
                        }
                    }
                }
            }
            else
            {
                // Ungrouped path: one call with every row and numbering starting at 1.
                Print80WriteDish(orderZhuoTaiDishes, keYongDanText, serialNumber);
            }
        }
        /// <summary>
        /// Priced variant: writes a column header and a separator first, then follows the same
        /// grouping rules as WriteDishInfo but with the selDishFont font and
        /// Print80WriteDishWithPrice.
        /// </summary>
        protected override void WriteDishInfoWithPrice(List<Dictionary<string, object>> orderZhuoTaiDishes, StringBuilder keYongDanText)
        {
            // The header text is chosen per layout so its columns line up with the widths set in
            // Print80WriteDishWithPrice: option "1" is the wider layout, and showMoney adds the
            // amount column.
            if (param.selPrintOption == "1")
            {
                if (param.showMoney)
                {
                    keYongDanText.Append(DanJu.GetPrintLine("品名                      数量    单价      金额", 0, 0));
                }
                else
                {
                    keYongDanText.Append(DanJu.GetPrintLine("品名                            数量        单价", 0, 0));
                }
            }
            else
            {
                if (param.showMoney)
                {
                    keYongDanText.Append(DanJu.GetPrintLine("品名                   数量   单价    金额", 0, 0));
                }
                else
                {
                    keYongDanText.Append(DanJu.GetPrintLine("品名                       数量       单价", 0, 0));
                }

            }
            // The separator width follows selPrintOption, matching the header just written.
            keYongDanText.Append(PrintSeparatedLineNew(param.selPrintOption));
            // Only showDishTypeName is coerced here before the grouping test.
            param.showDishTypeName = param.showDishTypeName == null ? false : (bool)param.showDishTypeName;
            // Numbering starts at 1 and is advanced per group below, because
            // Print80WriteDishWithPrice receives it by value.
            int serialNumber = 1;//厨打单序号
            // Same grouping condition as WriteDishInfo: type names shown and selDishDisplay equal
            // to "1".
            if (param.showDishTypeName && param.selDishDisplay.Equals("1"))
            {
                DataTable dtDishType = GetDishTypeSource();
                // Distinct type IDs in first-appearance order decide the group order.
                List<string> listDishType = new List<string>();
                for (int i = 0; i < orderZhuoTaiDishes.Count; i++)
                {
                    string typeId = orderZhuoTaiDishes[i]["DishTypeID"].ToString();
                    if (listDishType.IndexOf(typeId) == -1)
                    {
                        listDishType.Add(typeId);
                    }
                }

                for (int i = 0; i < listDishType.Count; i++)
                {
                    List<Dictionary<string, object>> dishes = orderZhuoTaiDishes.Where(p => p["DishTypeID"].ToString().Equals(listDishType[i])).ToList();

                    if (dishes.Count > 0)
                    {
                        // Groups whose paid plus gift total is zero or below are left out, header
                        // included.
                        decimal totalDishNum = dishes.Sum(p => Convert.ToDecimal(p["DishNum"].ToString()) + Convert.ToDecimal(p["DishZengSongNum"].ToString()));
                        if (totalDishNum > 0)
                        {
                            string typename = "";
                            // Quotes are doubled for the DataTable filter; a missing type row
                            // leaves the header name empty.
                            DataRow[] typerows = dtDishType.Select("UID='" + listDishType[i].Replace("'", "''") + "'", "");
                            if (typerows.Count() > 0)
                            {
                                typename = typerows[0]["TypeName"].ToString();
                            }
                            // The group header uses selDishFont, the same font the priced rows
                            // use.
                            keYongDanText.Append(DanJu.GetPrintLine("-----(" + typename + ")-----", 1, Convert.ToInt32(param.selDishFont)));
                            Print80WriteDishWithPrice(dishes, keYongDanText, serialNumber);
                            // Advances by the full group size so numbering continues in the next
                            // group, whether or not every row printed.
                            serialNumber += dishes.Count;
                        }
                    }
                }
            }
            else
            {
                // Ungrouped path: all rows in one call, numbering from 1.
                Print80WriteDishWithPrice(orderZhuoTaiDishes, keYongDanText, serialNumber);
            }
        }


        #region 80毫米厨打菜品(购买，无价格)
        /// <summary>
        ///  80毫米厨打菜品(购买，无价格)
        /// </summary>
        /// <param name="orderZhuoTaiDishes"></param>
        /// <param name="keYongDanText"></param>
        private void Print80WriteDish(List<Dictionary<string, object>> orderZhuoTaiDishes, StringBuilder keYongDanText, int serialNumber)
        {
            // One font value is used both to measure names with GetStrLength and to print every
            // line of this method, except one package sub-dish line below.
            int font = Convert.ToInt32(param.selWithoutPriceDishFont);
            // Column widths in GetStrLength units: name 30 plus quantity 12 is 42 by default, and
            // 36 plus 12 is 48 when selPrintOption is "1". These totals match the priced layouts.
            int dishLength = 30;
            int unitLength = 12;
            if (param.selPrintOption == "1")
            {
                dishLength = 36;
                unitLength = 12;
            }
            bool showPackageDish = param.showPackageDish;
            for (int i = 0; i < orderZhuoTaiDishes.Count; i++)
            {
                Dictionary<string, object> dish = orderZhuoTaiDishes[i];

                // decimal.Parse is used on the ToString text, so a missing or non-numeric quantity
                // throws instead of counting as zero.
                decimal NumTimes = decimal.Parse(dish["DishNum"].ToString());


                decimal DishZengSongNum = decimal.Parse(dish["DishZengSongNum"].ToString());
                // Rows whose paid plus gift total is zero or negative are skipped whole: no name,
                // memo, Memo6 or package lines, and no serial number is used.
                if (NumTimes + DishZengSongNum <= 0) continue;
                bool isPackage = Com.Dalvedex.Common.CommonTool.ConvertToBool(dish["IsPackage"]);
                // The name is built outward from the dish name. DishName 鱼, ZuoFaNames 清蒸,
                // KouWeiNames 微辣, DishTZS 2, status 加 and serial 3 give "3、加 鱼,清蒸,微辣(2条/只)"; a
                // package row gets "(套)" before the dish name.
                string sengName = isPackage ? "(套)" + dish["DishName"].ToString().Trim() : dish["DishName"].ToString().Trim();
                if (!(dish["ZuoFaNames"] == null) && !string.IsNullOrEmpty(dish["ZuoFaNames"].ToString().Trim()))
                {
                    sengName = sengName + "," + dish["ZuoFaNames"].ToString().Trim();
                }
                if (!(dish["KouWeiNames"] == null) && !string.IsNullOrEmpty(dish["KouWeiNames"].ToString().Trim()))
                {
                    sengName = sengName + "," + dish["KouWeiNames"].ToString().Trim();
                }
                // DishTZS is parsed only when showTZS is true, because && stops first; a value of
                // 0 appends nothing.
                if (param.showTZS && !(dish["DishTZS"] == null) && decimal.Parse(dish["DishTZS"].ToString()) != 0)
                {
                    sengName = sengName + "(" + dish["DishTZS"].ToString() + "条/只)";
                }
                // Non-empty status text goes in front of everything built so far, separated by one
                // space.
                if (!string.IsNullOrEmpty(dish["DishStatusDesc"].ToString()))
                {
                    sengName = dish["DishStatusDesc"].ToString() + " " + sengName;
                }
                //是否显示厨打序号
                if (param.showSerialNumber)
                {
                    // The serial number is added last, so it lands in front of the status text;
                    // the local counter then moves on for the next printed row only.
                    sengName = serialNumber.ToString() + "、" + sengName;
                    serialNumber++;
                }
                // A row without a DishNumOK key counts as an exact quantity. When the flag is
                // false, the quantity is prefixed with 约.
                bool DishNumOK = dish.ContainsKey("DishNumOK") ? CommonTool.ConvertToBool(dish["DishNumOK"]) : true;

                // A name that fits the name column prints on one line with its quantity. A longer
                // one, say 34 units against a width of 30, prints alone, followed by a line whose
                // name column is blank.
                if (GetStrLength(sengName, font) <= dishLength)
                {

                    // The quantity shown is paid plus gift combined. DishNum 2 and DishZengSongNum
                    // 1 with unit 份 print GetUnitFormatter(3, "份") followed by 份, and the gift is
                    // not shown separately.
                    keYongDanText.Append(DanJu.GetPrintLine(FixStringLength(sengName, dishLength, font) + FixLeftStringLength((DishNumOK ? string.Empty : "约") + GetUnitFormatter(decimal.Parse(dish["DishNum"].ToString()) + decimal.Parse(dish["DishZengSongNum"].ToString()), dish["UnitName"].ToString()) + dish["UnitName"], unitLength, font), 0, font));
                    // Memo prints only when showIntroductionOfDishes is on, the row has a Memo key
                    // and its trimmed text is non-empty.
                    if (param.showIntroductionOfDishes && dish.ContainsKey("Memo") && !string.IsNullOrEmpty(dish["Memo"].ToString().Trim()))
                    {
                        keYongDanText.Append(DanJu.GetPrintLine(dish["Memo"].ToString().Trim(), 0, font));
                    }
                }
                else
                {
                    keYongDanText.Append(DanJu.GetPrintLine(sengName, 0, font));
                    // Second line for a long name: an empty name column, then the same combined
                    // quantity.
                    keYongDanText.Append(DanJu.GetPrintLine(FixStringLength("", dishLength, font) + FixLeftStringLength((DishNumOK ? string.Empty : "约") + GetUnitFormatter(decimal.Parse(dish["DishNum"].ToString()) + decimal.Parse(dish["DishZengSongNum"].ToString()), dish["UnitName"].ToString()) + dish["UnitName"], unitLength, font), 0, font));
                    if (param.showIntroductionOfDishes && dish.ContainsKey("Memo") && !string.IsNullOrEmpty(dish["Memo"].ToString().Trim()))
                    {
                        keYongDanText.Append(DanJu.GetPrintLine(dish["Memo"].ToString().Trim(), 0, font));
                    }

                }

                // Memo6 is read only when the key exists and is not null or blank after trimming.
                string Memo6 = "";
                if (dish.ContainsKey("Memo6") && !(dish["Memo6"] == null) && !string.IsNullOrEmpty(dish["Memo6"].ToString().Trim()))
                {
                    Memo6 = dish["Memo6"].ToString().Trim();
                }
                if (!string.IsNullOrEmpty(Memo6))
                {

                    // Splitting drops empty entries, so "a,,b" prints two lines, "(配)a" and
                    // "(配)b"; the items themselves are not trimmed.
                    string[] Memo6s = Memo6.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string Memo6_s in Memo6s)
                    {
                        keYongDanText.Append(DanJu.GetPrintLine("(配)" + Memo6_s, 0, font));
                    }

                }

                #region 打印套餐菜品-乌鲁木齐专属功能

                //打印套餐详细信息
                AddDishBlank(keYongDanText);
                // The blank line above goes after the dish's own lines and before its sub-dishes;
                // sub-dishes print only for package rows when showPackageDish is on.
                if (isPackage && showPackageDish)//是套餐，且需要打印套餐菜品
                {
                    // Sub-dishes are ordered by dish-type PrintOrder, then dish DisplayOrder.
                    string PrintOrderHQL = "  ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder ";
                    // With merged printing off and selDishDisplay "0", sub-dishes follow their own
                    // display order and then the time they were added.
                    if (!param.showMergeSameDishPrint && param.selDishDisplay.Equals("0"))
                    {
                        PrintOrderHQL = " ORDER BY OrderPackageDishDetail.DishDisplayOrder,OrderPackageDishDetail.AddTime ";
                    }
                    // Reads only top-level sub-dishes (ParentID null or empty) of this order-dish
                    // UID, with quotes doubled in the literal. Unless showWeiSongDan is on, only
                    // rows with DishStatusID 1 are included.
                    string sqlPackageDish = "SELECT OrderPackageDishDetail.*,BaseDish.Memo FROM OrderPackageDishDetail with(nolock) INNER JOIN BaseDish with(nolock) ON BaseDish.UID = OrderPackageDishDetail.DishID inner join BaseDishType with(nolock) on BaseDishType.UID=BaseDish.TypeID   WHERE   IFNULL(OrderPackageDishDetail.ParentID,'') = '' AND OrderPackageDishDetail.OrderZhuoTaiDishID = '" +
                                            Convert.ToString(dish["UID"]).Replace("'", "''") + "' " + (param.showWeiSongDan ? "" : " AND OrderPackageDishDetail.DishStatusID = 1") + PrintOrderHQL;
                    // Runs one query per package row that reaches this point, with no parameters.
                    DataTable dtPackageDish = ExecuteQuery(sqlPackageDish, null);
                    for (int j = 0; j < dtPackageDish.Rows.Count; j++)
                    {
                        DataRow pDish = dtPackageDish.Rows[j];
                        // The leading "*" marks a sub-dish line; the cooking, taste and 条/只
                        // suffixes are added as for the parent, but without status text or serial
                        // number.
                        string pDishName = "*" + pDish["DishName"].ToString();
                        if (!(pDish["ZuoFaNames"] == null) && !string.IsNullOrEmpty(pDish["ZuoFaNames"].ToString().Trim()))
                        {
                            pDishName = pDishName + "," + pDish["ZuoFaNames"].ToString().Trim();
                        }
                        if (!(pDish["KouWeiNames"] == null) && !string.IsNullOrEmpty(pDish["KouWeiNames"].ToString().Trim()))
                        {
                            pDishName = pDishName + "," + pDish["KouWeiNames"].ToString().Trim();
                        }
                        if (param.showTZS && !(pDish["DishTZS"] == null) && decimal.Parse(pDish["DishTZS"].ToString()) != 0)
                        {
                            pDishName = pDishName + "(" + pDish["DishTZS"].ToString() + "条/只)";
                        }
                        // Uses the same name width as the parent rows to choose between one line
                        // and two.
                        if (GetStrLength(pDishName, font) <= dishLength)
                        {
                            // Sub-dish quantity is DishNum only, and the 约 marker follows the
                            // parent dish's DishNumOK, not a value from the sub-dish row.
                            string dishline1 = FixStringLength(pDishName, dishLength, font) + FixLeftStringLength((DishNumOK ? string.Empty : "约") + GetUnitFormatter(decimal.Parse(pDish["DishNum"].ToString()), pDish["UnitName"].ToString()) + pDish["UnitName"], unitLength, font);
                            // This single-line form passes 1 as the font argument, while the
                            // two-line form below passes the selected font.
                            keYongDanText.Append(DanJu.GetPrintLine(dishline1, 0, 1));
                        }
                        else
                        {
                            keYongDanText.Append(DanJu.GetPrintLine(pDishName, 0, font));
                            string dishLine2 = FixStringLength(" ", dishLength, font) + FixLeftStringLength((DishNumOK ? string.Empty : "约") + GetUnitFormatter(decimal.Parse(pDish["DishNum"].ToString()), pDish["UnitName"].ToString()) + pDish["UnitName"], unitLength, font);
                            keYongDanText.Append(DanJu.GetPrintLine(dishLine2, 0, font));
                        }

                        // The Memo column here comes from BaseDish through the join and is
                        // indented by one space under the sub-dish.
                        if (param.showIntroductionOfDishes && !string.IsNullOrEmpty(pDish["Memo"].ToString().Trim()))
                        {
                            keYongDanText.Append(DanJu.GetPrintLine(" " + pDish["Memo"].ToString().Trim(), 0, font));
                        }

                        string pMemo6 = "";
                        // Sub-dish Memo6 items come from the detail row and print with the same
                        // "(配)" prefix as the parent's.
                        if (!(pDish["Memo6"] == null) && !string.IsNullOrEmpty(pDish["Memo6"].ToString().Trim()))
                        {
                            pMemo6 = pDish["Memo6"].ToString().Trim();
                        }
                        if (!string.IsNullOrEmpty(pMemo6))
                        {

                            string[] Memo6s = pMemo6.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string Memo6_s in Memo6s)
                            {
                                keYongDanText.Append(DanJu.GetPrintLine("(配)" + Memo6_s, 0, font));
                            }

                        }
                        // Each sub-dish is followed by its own blank line.
                        AddDishBlank(keYongDanText);

                    }
                }
                #endregion


            }
        }

        #endregion

        #region 80毫米厨打菜品(购买，带价格)
        /// <summary>
        ///  80毫米厨打菜品(购买，带价格)
        /// </summary>
        /// <param name="orderZhuoTaiDishes"></param>
        /// <param name="keYongDanText"></param>
        private void Print80WriteDishWithPrice(List<Dictionary<string, object>> orderZhuoTaiDishes, StringBuilder keYongDanText, int serialNumber)
        {

            // Widths for the four layouts (name, quantity, price, amount): option "1" with amount
            // is 19/11/8/10 = 48 and without is 24/12/12 = 48; other options are 18/9/7/8 = 42
            // with amount and 20/11/11 = 42 without.
            int dishLength = 18;
            int unitLength = 9;
            int priceLength = 7;
            int moneyLength = 8;
            if (param.selPrintOption == "1")
            {
                if (param.showMoney)
                {
                    dishLength = 19;
                    unitLength = 11;
                    priceLength = 8;
                    moneyLength = 10;
                }
                else
                {
                    dishLength = 24;
                    unitLength = 12;
                    priceLength = 12;
                    // moneyLength 0 is never read in this layout, because the amount column is
                    // appended only when showMoney is true.
                    moneyLength = 0;
                }
            }
            else
            {
                if (param.showMoney)
                {
                    dishLength = 18;
                    unitLength = 9;
                    priceLength = 7;
                    moneyLength = 8;
                }
                else
                {
                    dishLength = 20;
                    unitLength = 11;
                    priceLength = 11;
                    moneyLength = 0;
                }
            }

            // Local copy of the package flag, tested after each dish's own lines.
            bool showPackageDish = param.showPackageDish;
            // selDishFont drives both width measuring and printing in this method.
            int font = Convert.ToInt32(param.selDishFont);
            for (int i = 0; i < orderZhuoTaiDishes.Count; i++)
            {
                Dictionary<string, object> dish = orderZhuoTaiDishes[i];

                decimal NumTimes = decimal.Parse(dish["DishNum"].ToString());
                decimal DishZengSongNum = decimal.Parse(dish["DishZengSongNum"].ToString());
                // Only a total of exactly zero is skipped, so a negative total still prints here,
                // while Print80WriteDish skips it.
                if (NumTimes + DishZengSongNum == 0) continue;
                bool isPackage = Com.Dalvedex.Common.CommonTool.ConvertToBool(dish["IsPackage"]);
                // Name composition matches Print80WriteDish: "(套)" for packages, then cooking,
                // taste and 条/只 suffixes, status text in front and the serial number outermost.
                string sengName = isPackage ? "(套)" + dish["DishName"].ToString().Trim() : dish["DishName"].ToString().Trim();
                if (!(dish["ZuoFaNames"] == null) && !string.IsNullOrEmpty(dish["ZuoFaNames"].ToString().Trim()))
                {
                    sengName = sengName + "," + dish["ZuoFaNames"].ToString().Trim();
                }
                if (!(dish["KouWeiNames"] == null) && !string.IsNullOrEmpty(dish["KouWeiNames"].ToString().Trim()))
                {
                    sengName = sengName + "," + dish["KouWeiNames"].ToString().Trim();
                }
                if (param.showTZS && !(dish["DishTZS"] == null) && decimal.Parse(dish["DishTZS"].ToString()) != 0)
                {
                    sengName = sengName + "(" + dish["DishTZS"].ToString() + "条/只)";
                }
                if (!string.IsNullOrEmpty(dish["DishStatusDesc"].ToString()))
                {
                    sengName = dish["DishStatusDesc"].ToString() + " " + sengName;
                }
                //是否显示厨打序号
                if (param.showSerialNumber)

                {
                    sengName = serialNumber.ToString() + "、" + sengName;
                    // The serial number advances only for rows that reach this point, so
                    // zero-quantity rows use none.
                    serialNumber++;
                }

                // With showMoney on, each sold line gets an amount column; otherwise the same four
                // cases print without it.
                if (param.showMoney)
                {
                    // A name that fits its column shares a line with the figures; otherwise the
                    // name prints alone and the figure lines start with a blank name column.
                    if (GetStrLength(sengName, font) <= dishLength)
                    {
                        // Paid quantity present: one sold line, plus a gift line when there is
                        // also a gift. NumTimes is not zero here, so the division below cannot
                        // divide by zero.
                        if (NumTimes != 0)
                        {
                            // Division binds before addition, so the unit price is DishPrice plus
                            // DishZuoFaMoney shared over the paid quantity: price 20, cooking
                            // money 6 and 3 paid give 20 + 2 = 22. The amount is DishTotalMoney as
                            // stored.
                            string sellLine = FixStringLength(sengName, dishLength, font) +
                                    FixLeftStringLength(GetUnitFormatter(NumTimes, dish["UnitName"].ToString()) + dish["UnitName"].ToString(), unitLength, font) +
                                    FixLeftStringLength(Com.Dalvedex.Common.Formatter.DecimalFormatter(decimal.Parse(dish["DishPrice"].ToString()) + decimal.Parse(dish["DishZuoFaMoney"].ToString()) / NumTimes), priceLength, font) +
                                    FixLeftStringLength(Com.Dalvedex.Common.Formatter.DecimalFormatter(decimal.Parse(dish["DishTotalMoney"].ToString())), moneyLength, font);
                            keYongDanText.Append(DanJu.GetPrintLine(sellLine, 0, font));
                            if (DishZengSongNum != 0)
                            {
                                // Gift line under the paid line: quantity prefixed with 赠, the
                                // same unit price, and the amount fixed at "0".
                                sellLine = FixStringLength(" ", dishLength, font) +
                                     FixLeftStringLength("赠" + GetUnitFormatter(DishZengSongNum, dish["UnitName"].ToString()) + dish["UnitName"].ToString(), unitLength, font) +
                                     FixLeftStringLength(Com.Dalvedex.Common.Formatter.DecimalFormatter(decimal.Parse(dish["DishPrice"].ToString()) + decimal.Parse(dish["DishZuoFaMoney"].ToString()) / NumTimes), priceLength, font) +
                                     FixLeftStringLength("0", moneyLength, font);
                                keYongDanText.Append(DanJu.GetPrintLine(sellLine, 0, font));
                            }
                            // The memo follows the sold and gift lines under the same
                            // showIntroductionOfDishes and non-empty checks as the unpriced rows.
                            if (param.showIntroductionOfDishes && dish.ContainsKey("Memo") && !string.IsNullOrEmpty(dish["Memo"].ToString().Trim()))
                            {
                                keYongDanText.Append(DanJu.GetPrintLine(dish["Memo"].ToString().Trim(), 0, font));
                            }
                        }
                        else if (DishZengSongNum != 0)
                        {
                            // Gift-only row: NumTimes is 0, so the divisor equals DishZengSongNum
                            // (price 20, cooking money 6, 2 gifts give 23). The quantity uses
                            // DecimalFormatter rather than GetUnitFormatter.
                            string sellLine = FixStringLength(sengName, dishLength, font) +
                                    FixLeftStringLength("赠" + Com.Dalvedex.Common.Formatter.DecimalFormatter(DishZengSongNum) + dish["UnitName"].ToString(), unitLength, font) +
                                    FixLeftStringLength(Com.Dalvedex.Common.Formatter.DecimalFormatter(decimal.Parse(dish["DishPrice"].ToString()) + decimal.Parse(dish["DishZuoFaMoney"].ToString()) / (NumTimes + DishZengSongNum)), priceLength, font) +
                                    FixLeftStringLength("0", moneyLength, font);
                            keYongDanText.Append(DanJu.GetPrintLine(sellLine, 0, font));
                            if (param.showIntroductionOfDishes && dish.ContainsKey("Memo") && !string.IsNullOrEmpty(dish["Memo"].ToString().Trim()))
                            {
                                keYongDanText.Append(DanJu.GetPrintLine(dish["Memo"].ToString().Trim(), 0, font));
                            }
                        }
                    }
                    else
                    {
                        // Long name: printed alone first, then the same paid, gift or gift-only
                        // lines with an empty name column.
                        keYongDanText.Append(DanJu.GetPrintLine(sengName, 0, font));
                        if (NumTimes != 0)
                        {
                            // Same price arithmetic as the one-line form: cooking money divided by
                            // the paid quantity, added to DishPrice.
                            string sellLine = FixStringLength(" ", dishLength, font) +
                                              FixLeftStringLength(GetUnitFormatter(NumTimes, dish["UnitName"].ToString()) + dish["UnitName"].ToString(), unitLength, font) +
                                              FixLeftStringLength(Com.Dalvedex.Common.Formatter.DecimalFormatter(decimal.Parse(dish["DishPrice"].ToString()) + decimal.Parse(dish["DishZuoFaMoney"].ToString()) / NumTimes), priceLength, font) +
                                              FixLeftStringLength(Com.Dalvedex.Common.Formatter.DecimalFormatter(decimal.Parse(dish["DishTotalMoney"].ToString())), moneyLength, font);
                            keYongDanText.Append(DanJu.GetPrintLine(sellLine, 0, font));
                            if (DishZengSongNum != 0)
                            {
                                // Gift line with the 赠 prefix, the paid-quantity unit price and a
                                // "0" amount.
                                sellLine = FixStringLength(" ", dishLength, font) +
                                         FixLeftStringLength("赠" + GetUnitFormatter(DishZengSongNum, dish["UnitName"].ToString()) + dish["UnitName"].ToString(), unitLength, font) +
                                         FixLeftStringLength(Com.Dalvedex.Common.Formatter.DecimalFormatter(decimal.Parse(dish["DishPrice"].ToString()) + decimal.Parse(dish["DishZuoFaMoney"].ToString()) / NumTimes), priceLength, font) +
                                         FixLeftStringLength("0", moneyLength, font);
                                keYongDanText.Append(DanJu.GetPrintLine(sellLine, 0, font));
                            }
                            if (param.showIntroductionOfDishes && dish.ContainsKey("Memo") && !string.IsNullOrEmpty(dish["Memo"].ToString().Trim()))
                            {
                                keYongDanText.Append(DanJu.GetPrintLine(dish["Memo"].ToString().Trim(), 0, font));
                            }
                        }
                        else if (DishZengSongNum != 0)
                        {
                            // Gift-only line for a long name; the divisor again reduces to the
                            // gift quantity because NumTimes is 0.
                            string sellLine = FixStringLength(" ", dishLength, font) +
                                              FixLeftStringLength("赠" + Com.Dalvedex.Common.Formatter.DecimalFormatter(DishZengSongNum) + dish["UnitName"].ToString(), unitLength, font) +
                                              FixLeftStringLength(Com.Dalvedex.Common.Formatter.DecimalFormatter(decimal.Parse(dish["DishPrice"].ToString()) + decimal.Parse(dish["DishZuoFaMoney"].ToString()) / (NumTimes + DishZengSongNum)), priceLength, font) +
                                              FixLeftStringLength("0", moneyLength, font);
                            keYongDanText.Append(DanJu.GetPrintLine(sellLine, 0, font));
                            if (param.showIntroductionOfDishes && dish.ContainsKey("Memo") && !string.IsNullOrEmpty(dish["Memo"].ToString().Trim()))
                            {
                                keYongDanText.Append(DanJu.GetPrintLine(dish["Memo"].ToString().Trim(), 0, font));
                            }
                        }
                    }
                }
                else
                {
                    // No-amount layout: the same fit test and the same paid, gift and gift-only
                    // cases, each line ending after the price column.
                    if (GetStrLength(sengName, font) <= dishLength)
                    {
                        if (NumTimes != 0)
                        {
                            // Unit price is DishPrice plus DishZuoFaMoney / NumTimes; NumTimes is
                            // nonzero in this branch.
                            string sellLine = FixStringLength(sengName, dishLength, font) +
                                    FixLeftStringLength(GetUnitFormatter(NumTimes, dish["UnitName"].ToString()) + dish["UnitName"].ToString(), unitLength, font) +
                                    FixLeftStringLength(Com.Dalvedex.Common.Formatter.DecimalFormatter(decimal.Parse(dish["DishPrice"].ToString()) + decimal.Parse(dish["DishZuoFaMoney"].ToString()) / NumTimes), priceLength, font);
                            keYongDanText.Append(DanJu.GetPrintLine(sellLine, 0, font));
                            if (DishZengSongNum != 0)
                            {
                                // Gift line: 赠 plus the gift quantity and the same unit price,
                                // with no amount column.
                                sellLine = FixStringLength(" ", dishLength, font) +
                                     FixLeftStringLength("赠" + GetUnitFormatter(DishZengSongNum, dish["UnitName"].ToString()) + dish["UnitName"].ToString(), unitLength, font) +
                                     FixLeftStringLength(Com.Dalvedex.Common.Formatter.DecimalFormatter(decimal.Parse(dish["DishPrice"].ToString()) + decimal.Parse(dish["DishZuoFaMoney"].ToString()) / NumTimes), priceLength, font);
                                keYongDanText.Append(DanJu.GetPrintLine(sellLine, 0, font));
                            }
                            if (param.showIntroductionOfDishes && dish.ContainsKey("Memo") && !string.IsNullOrEmpty(dish["Memo"].ToString().Trim()))
                            {
                                keYongDanText.Append(DanJu.GetPrintLine(dish["Memo"].ToString().Trim(), 0, font));
                            }
                        }
                        else if (DishZengSongNum != 0)
                        {
                            // Gift-only row: the quantity goes through DecimalFormatter, and
                            // cooking money is spread over the gift quantity, since NumTimes is 0.
                            string sellLine = FixStringLength(sengName, dishLength, font) +
                                    FixLeftStringLength("赠" + Com.Dalvedex.Common.Formatter.DecimalFormatter(DishZengSongNum) + dish["UnitName"].ToString(), unitLength, font) +
                                    FixLeftStringLength(Com.Dalvedex.Common.Formatter.DecimalFormatter(decimal.Parse(dish["DishPrice"].ToString()) + decimal.Parse(dish["DishZuoFaMoney"].ToString()) / (NumTimes + DishZengSongNum)), priceLength, font);
                            keYongDanText.Append(DanJu.GetPrintLine(sellLine, 0, font));
                            if (param.showIntroductionOfDishes && dish.ContainsKey("Memo") && !string.IsNullOrEmpty(dish["Memo"].ToString().Trim()))
                            {
                                keYongDanText.Append(DanJu.GetPrintLine(dish["Memo"].ToString().Trim(), 0, font));
                            }
                        }
                    }
                    else
                    {
                        // Name too long for its column: it takes its own line and the figure lines
                        // below leave the name column blank.
                        keYongDanText.Append(DanJu.GetPrintLine(sengName, 0, font));
                        if (NumTimes != 0)
                        {
                            // Sold line with a blank name column, quantity and price only.
                            string sellLine = FixStringLength(" ", dishLength, font) +
                                              FixLeftStringLength(GetUnitFormatter(NumTimes, dish["UnitName"].ToString()) + dish["UnitName"].ToString(), unitLength, font) +
                                              FixLeftStringLength(Com.Dalvedex.Common.Formatter.DecimalFormatter(decimal.Parse(dish["DishPrice"].ToString()) + decimal.Parse(dish["DishZuoFaMoney"].ToString()) / NumTimes), priceLength, font);
                            keYongDanText.Append(DanJu.GetPrintLine(sellLine, 0, font));
                            if (DishZengSongNum != 0)
                            {

                                // Gift line under the sold line, same unit price and no amount.
                                sellLine = FixStringLength(" ", dishLength, font) +
                                       FixLeftStringLength("赠" + GetUnitFormatter(DishZengSongNum, dish["UnitName"].ToString()) + dish["UnitName"].ToString(), unitLength, font) +
                                       FixLeftStringLength(Com.Dalvedex.Common.Formatter.DecimalFormatter(decimal.Parse(dish["DishPrice"].ToString()) + decimal.Parse(dish["DishZuoFaMoney"].ToString()) / NumTimes), priceLength, font);
                                keYongDanText.Append(DanJu.GetPrintLine(sellLine, 0, font));
                            }
                            if (param.showIntroductionOfDishes && dish.ContainsKey("Memo") && !string.IsNullOrEmpty(dish["Memo"].ToString().Trim()))
                            {
                                keYongDanText.Append(DanJu.GetPrintLine(dish["Memo"].ToString().Trim(), 0, font));
                            }
                        }
                        else if (DishZengSongNum != 0)
                        {
                            // Gift-only line with a blank name column; the divisor is the gift
                            // quantity.
                            string sellLine = FixStringLength(" ", dishLength, font) +
                                              FixLeftStringLength("赠" + Com.Dalvedex.Common.Formatter.DecimalFormatter(DishZengSongNum) + dish["UnitName"].ToString(), unitLength, font) +
                                              FixLeftStringLength(Com.Dalvedex.Common.Formatter.DecimalFormatter(decimal.Parse(dish["DishPrice"].ToString()) + decimal.Parse(dish["DishZuoFaMoney"].ToString()) / (NumTimes + DishZengSongNum)), priceLength, font);
                            keYongDanText.Append(DanJu.GetPrintLine(sellLine, 0, font));
                            if (param.showIntroductionOfDishes && dish.ContainsKey("Memo") && !string.IsNullOrEmpty(dish["Memo"].ToString().Trim()))
                            {
                                keYongDanText.Append(DanJu.GetPrintLine(dish["Memo"].ToString().Trim(), 0, font));
                            }
                        }
                    }
                }
                // Memo6 handling matches Print80WriteDish: comma-split, empty entries dropped, one
                // "(配)" line per item.
                string Memo6 = "";
                if (dish.ContainsKey("Memo6") && !(dish["Memo6"] == null) && !string.IsNullOrEmpty(dish["Memo6"].ToString().Trim()))
                {
                    Memo6 = dish["Memo6"].ToString().Trim();
                }
                if (!string.IsNullOrEmpty(Memo6))
                {

                    string[] Memo6s = Memo6.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string Memo6_s in Memo6s)
                    {
                        keYongDanText.Append(DanJu.GetPrintLine("(配)" + Memo6_s, 0, font));
                    }

                }
                // Blank line after the dish's own lines, before any sub-dishes.
                AddDishBlank(keYongDanText);
                #region 打印套餐菜品-乌鲁木齐专属功能

                //打印套餐详细信息
                if (showPackageDish && isPackage)
                {
                    // Sub-dish widths are 32 plus 10, or 32 plus 12 when selPrintOption is "1".
                    // There is no fit test and no 约 marker here, so every sub-dish prints name and
                    // quantity on one line.
                    int dishLength1 = 32;
                    int unitLength1 = 10;
                    if (param.selPrintOption == "1")
                    {
                        dishLength1 = 32;
                        unitLength1 = 12;
                    }

                    // Same ordering rule as in Print80WriteDish: type PrintOrder and dish
                    // DisplayOrder, unless merged printing is off and selDishDisplay is "0".
                    string PrintOrderHQL = "  ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder ";
                    if (!param.showMergeSameDishPrint && param.selDishDisplay.Equals("0"))
                    {
                        PrintOrderHQL = " ORDER BY OrderPackageDishDetail.DishDisplayOrder,OrderPackageDishDetail.AddTime ";
                    }
                    // Same query as in Print80WriteDish: top-level sub-dishes of this order-dish
                    // UID, filtered to DishStatusID 1 unless showWeiSongDan is on.
                    string sqlPackageDish = "SELECT OrderPackageDishDetail.*,BaseDish.Memo FROM OrderPackageDishDetail with(nolock) INNER JOIN BaseDish with(nolock) ON BaseDish.UID = OrderPackageDishDetail.DishID inner join BaseDishType with(nolock) on BaseDishType.UID=BaseDish.TypeID   WHERE IFNULL(OrderPackageDishDetail.ParentID,'') = '' AND OrderPackageDishDetail.OrderZhuoTaiDishID = '" +
                                            Convert.ToString(dish["UID"]).Replace("'", "''") + "' " + (param.showWeiSongDan ? "" : " AND OrderPackageDishDetail.DishStatusID = 1") + PrintOrderHQL;
                    DataTable dtPackageDish = ExecuteQuery(sqlPackageDish, null);
                    for (int j = 0; j < dtPackageDish.Rows.Count; j++)
                    {
                        DataRow pDish = dtPackageDish.Rows[j];
                        // The "*" marker and the cooking, taste and 条/只 suffixes mirror the
                        // unpriced sub-dish lines.
                        string pDishName = "*" + pDish["DishName"].ToString();
                        if (!(pDish["ZuoFaNames"] == null) && !string.IsNullOrEmpty(pDish["ZuoFaNames"].ToString().Trim()))
                        {
                            pDishName = pDishName + "," + pDish["ZuoFaNames"].ToString().Trim();
                        }
                        if (!(pDish["KouWeiNames"] == null) && !string.IsNullOrEmpty(pDish["KouWeiNames"].ToString().Trim()))
                        {
                            pDishName = pDishName + "," + pDish["KouWeiNames"].ToString().Trim();
                        }
                        if (param.showTZS && !(pDish["DishTZS"] == null) && decimal.Parse(pDish["DishTZS"].ToString()) != 0)
                        {
                            pDishName = pDishName + "(" + pDish["DishTZS"].ToString() + "条/只)";
                        }

                        // Sub-dish quantity is DishNum only, with the unit appended after
                        // GetUnitFormatter and no price or amount.
                        string dishline1 = FixStringLength(pDishName, dishLength1, font) + FixLeftStringLength(GetUnitFormatter(decimal.Parse(pDish["DishNum"].ToString()), pDish["UnitName"].ToString()) + pDish["UnitName"], unitLength1, font);
                        keYongDanText.Append(DanJu.GetPrintLine(dishline1, 0, font));
                        // The sub-dish memo comes from BaseDish through the join and is indented
                        // by one space.
                        if (param.showIntroductionOfDishes && !string.IsNullOrEmpty(pDish["Memo"].ToString().Trim()))
                        {
                            keYongDanText.Append(DanJu.GetPrintLine(" " + pDish["Memo"].ToString().Trim(), 0, font));
                        }
                        string pMemo6 = "";
                        // Detail-row Memo6 items each print on their own "(配)" line.
                        if (!(pDish["Memo6"] == null) && !string.IsNullOrEmpty(pDish["Memo6"].ToString().Trim()))
                        {
                            pMemo6 = pDish["Memo6"].ToString().Trim();
                        }
                        if (!string.IsNullOrEmpty(pMemo6))
                        {

                            string[] Memo6s = pMemo6.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string Memo6_s in Memo6s)
                            {
                                keYongDanText.Append(DanJu.GetPrintLine("(配)" + Memo6_s, 0, font));
                            }

                        }
                        // Each sub-dish ends with its own blank line.
                        AddDishBlank(keYongDanText);
                    }
                }
                #endregion
            }
        }
        #endregion
    }
}
