/*
 * Lays out the dish section of the 可用单 (available-dish slip) on 58 mm paper, with or without
 * prices. The constructors fix the paper type, and GetDanJuParam reads this slip's own settings.
 * The two overridden writers may group dishes by category, printing a header per group, and then
 * hand each batch to Print58WriteDish or Print58WriteDishWithPrice. Those two helpers build each
 * dish name, pad it into fixed-width columns with quantity and amount, and then add memo lines,
 * "(配)" side-item lines and a blank spacer. For a package dish they query its top-level detail
 * rows and print each one indented under the parent.
 */
using Com.Dalvedex.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Com.Dalvedex.Print
{
    public class KeYongDan58 : KeYongDan
    {
        /// <summary>
        /// Both constructors only set paperType to the 58 mm value. Everything else comes from the
        /// matching KeYongDan constructor, which in the second case receives the database command.
        /// </summary>
        public KeYongDan58() : base()
        {
            this.paperType = E_PAPER_TYPE.五十八毫米;
        }

        public KeYongDan58(IDbCommand cmd) : base(cmd)
        {
            this.paperType = E_PAPER_TYPE.五十八毫米;
        }

        /// <summary>
        /// 读取可用单的参数
        /// </summary>
        /// <returns></returns>
        protected override string GetDanJuParam()
        {
            return Settings.GetSystemConfig("KeYongDan58", "");
        }

        /// <summary>
        /// 写入单品信息
        /// </summary>
        protected override void WriteDishInfo(List<Dictionary<string, object>> orderZhuoTaiDishes, StringBuilder keYongDanText)
        {
            // Folds showDishTypeName and showTZS into plain true/false before the branch below and
            // Print58WriteDish read them.
            param.showDishTypeName = (!object.Equals(param.showDishTypeName, null) && param.showDishTypeName == true) ? true : false;
            param.showTZS = (!object.Equals(param.showTZS, null) && param.showTZS == true) ? true : false;
            // Running serial number across groups. It is passed to Print58WriteDish by value, so
            // this method advances it itself after each group.
            int serialNumber = 1;
            //仅显示要显示菜品类别
            if (this.param.showDishTypeName && this.param.selDishDisplay.Equals("1"))
            {
                DataTable baseDishType = this.GetDishTypeSource();
                // Collects distinct DishTypeID values in the order they first appear, so groups
                // print in order-of-appearance rather than sorted order.
                List<string> listDishType = new List<string>();
                for (int k = 0; k < orderZhuoTaiDishes.Count; k++)
                {
                    string dishTypeID = orderZhuoTaiDishes[k]["DishTypeID"].ToString();
                    if (listDishType.IndexOf(dishTypeID) == -1)
                    {
                        listDishType.Add(dishTypeID);
                    }
                }
                for (int z = 0; z < listDishType.Count; z++)
                {
                    // Gathers every dish of the current category. Later dishes of the same
                    // category join this group even if other categories came in between.
                    var p1 = orderZhuoTaiDishes.Where(p => p["DishTypeID"].ToString().Equals(listDishType[z])).ToList();
                    if (p1.Count > 0)
                    {
                        // Skips the whole group, header included, when its summed DishNum plus
                        // DishZengSongNum is not positive. For example, one dish with 0 ordered
                        // and 0 gifted prints no header at all.
                        if (p1.Sum(p => Convert.ToDecimal(p["DishNum"].ToString()) + Convert.ToDecimal(p["DishZengSongNum"].ToString())) > 0)
                        {
                            string zizidishTypeName = "";
                            // Looks up the category name by UID in the dish-type table. If no row
                            // matches, the header prints with empty parentheses.
                            DataRow[] foundDishTypes2 = baseDishType.Select("UID='" + listDishType[z] + "'", "");
                            if (foundDishTypes2.Count() > 0)
                            {
                                zizidishTypeName = foundDishTypes2[0]["TypeName"].ToString();
                            }
                            // Category header line. It passes 1 as the second argument, where
                            // ordinary dish lines pass 0, and uses the price-less dish font.
                            keYongDanText.Append(DanJu.GetPrintLine("-----(" + zizidishTypeName + ")-----", 1, Convert.ToInt32(this.param.selWithoutPriceDishFont)));
                            Print58WriteDish(p1, keYongDanText, serialNumber);
                            // Adds the group's full row count, including any zero-quantity rows
                            // the helper skips. The next group's numbering starts after that
                            // count.
                            serialNumber += p1.Count;
                        }
                    }
                }
            }
            else
            {
                Print58WriteDish(orderZhuoTaiDishes, keYongDanText, serialNumber);
            }
        }

        /// <summary>
        /// 写入带金额的单品信息，数量中带上单位名称
        /// </summary>
        protected override void WriteDishInfoWithPrice(List<Dictionary<string, object>> orderZhuoTaiDishes, StringBuilder keYongDanText)
        {
            keYongDanText.Append(DanJu.GetPrintLine("品名                数量    金额", 0, 0));
            keYongDanText.Append(PrintSeparatedLine());
            // Only showDishTypeName is normalised here, and showTZS is read as it stands. This
            // method also does not consult selWithoutPriceDishFont.
            param.showDishTypeName = (!object.Equals(param.showDishTypeName, null) && param.showDishTypeName == true) ? true : false;
            int serialNumber = 1;
            //仅显示要显示菜品类别
            if (this.param.showDishTypeName && this.param.selDishDisplay.Equals("1"))
            {
                DataTable baseDishType = this.GetDishTypeSource();
                List<string> listDishType = new List<string>();
                for (int k = 0; k < orderZhuoTaiDishes.Count; k++)
                {
                    string dishTypeID = orderZhuoTaiDishes[k]["DishTypeID"].ToString();
                    if (listDishType.IndexOf(dishTypeID) == -1)
                    {
                        listDishType.Add(dishTypeID);
                    }
                }
                for (int z = 0; z < listDishType.Count; z++)
                {
                    var p1 = orderZhuoTaiDishes.Where(p => p["DishTypeID"].ToString().Equals(listDishType[z])).ToList();
                    if (p1.Count > 0)
                    {
                        // Same positive-total test as the price-less path: a category whose
                        // quantities sum to zero or less gets no header and no lines.
                        if (p1.Sum(p => Convert.ToDecimal(p["DishNum"].ToString()) + Convert.ToDecimal(p["DishZengSongNum"].ToString())) > 0)
                        {
                            string zizidishTypeName = "";
                            DataRow[] foundDishTypes2 = baseDishType.Select("UID='" + listDishType[z] + "'", "");
                            if (foundDishTypes2.Count() > 0)
                            {
                                zizidishTypeName = foundDishTypes2[0]["TypeName"].ToString();
                            }
                            keYongDanText.Append(DanJu.GetPrintLine("-----(" + zizidishTypeName + ")-----", 1, Convert.ToInt32(this.param.selDishFont)));
                            Print58WriteDishWithPrice(p1, keYongDanText, serialNumber);
                            // Advances by the group's row count, because Print58WriteDishWithPrice
                            // gets serialNumber by value.
                            serialNumber += p1.Count;
                        }
                    }
                }
            }
            else
            {
                Print58WriteDishWithPrice(orderZhuoTaiDishes, keYongDanText, serialNumber);
            }
        }

        /// <summary>
        /// Prints one row per dish with a name column and a quantity column, followed by any memo,
        /// "(配)" and package-detail lines. serialNumber is a local copy, and each printed dish
        /// takes the next number.
        /// </summary>
        private void Print58WriteDish(List<Dictionary<string, object>> orderZhuoTaiDishes, StringBuilder keYongDanText, int serialNumber)
        {
            int dishFontSize = Convert.ToInt32(this.param.selWithoutPriceDishFont);
            bool showPackageDish = param.showPackageDish;
            for (int j = 0; j < orderZhuoTaiDishes.Count; j++)
            {
                var drTemp = orderZhuoTaiDishes[j];
                // Skips a dish whose ordered plus gifted quantity is zero or negative. A skipped
                // dish does not consume a serial number.
                if (decimal.Parse(drTemp["DishNum"].ToString()) + decimal.Parse(drTemp["DishZengSongNum"].ToString()) <= decimal.Zero)
                {
                    continue;
                }
                bool IsPackage = CommonTool.ConvertToBool(drTemp["IsPackage"]);
                // Marks packages with a "(套)" prefix before the trimmed dish name.
                string dishName = IsPackage ? "(套)" + drTemp["DishName"].ToString().Trim() : drTemp["DishName"].ToString().Trim();
                if (!object.Equals(drTemp["ZuoFaNames"], null) && !string.IsNullOrEmpty(drTemp["ZuoFaNames"].ToString().Trim()))
                {
                    dishName += "," + drTemp["ZuoFaNames"].ToString().Trim();
                }

                if (!object.Equals(drTemp["KouWeiNames"], null) && !string.IsNullOrEmpty(drTemp["KouWeiNames"].ToString().Trim()))
                {
                    dishName += "," + drTemp["KouWeiNames"].ToString().Trim();
                }
                // Appends the count in 条/只 (pieces) only when showTZS is on and DishTZS parses to
                // a non-zero decimal. A null DishTZS leaves the name unchanged.
                if (this.param.showTZS && !object.Equals(drTemp["DishTZS"], null) && decimal.Parse(drTemp["DishTZS"].ToString()) != 0)
                {
                    dishName += "(" + drTemp["DishTZS"].ToString() + "条/只)";
                }
                if (!string.IsNullOrEmpty(drTemp["DishStatusDesc"].ToString()))
                {
                    // Status text goes in front, and the serial number is added after it so that
                    // it ends up leftmost. For example, serial 3, status "Rush", name "Fish" and
                    // method "Steamed" give "3、Rush Fish,Steamed".
                    dishName = drTemp["DishStatusDesc"].ToString() + " " + dishName;
                }
                if (this.param.showSerialNumber)
                {
                    dishName = serialNumber.ToString() + "、" + dishName;
                    serialNumber++;
                }


                // A row without a DishNumOK key counts as exact. When the key is false, quantities
                // print with a "约" (approximately) prefix.
                bool dishNumOK = drTemp.ContainsKey("DishNumOK") ? CommonTool.ConvertToBool(drTemp["DishNumOK"]) : true;
                // A name that measures 20 or less at this font shares the line with the quantity:
                // 20 columns of name plus a 12-column quantity field, 32 in all. A longer name
                // gets its own line, and the quantity goes on the next line under a blank
                // 20-column pad.
                if (GetStrLength(dishName, dishFontSize) <= 20)
                {
                    // The quantity shown is ordered plus gifted, formatted by GetUnitFormatter
                    // with the unit name, then followed by the unit name.
                    keYongDanText.Append(DanJu.GetPrintLine(FixStringLength(dishName, 20, dishFontSize) + FixLeftStringLength((dishNumOK ? "" : "约") + GetUnitFormatter(decimal.Parse(drTemp["DishNum"].ToString()) + decimal.Parse(drTemp["DishZengSongNum"].ToString()), drTemp["UnitName"].ToString()) + drTemp["UnitName"]?.ToString(), 12, dishFontSize), 0, dishFontSize));
                    // The dish introduction prints only if the option is on and the row actually
                    // carries a non-blank Memo key.
                    if (param.showIntroductionOfDishes && drTemp.ContainsKey("Memo") && !string.IsNullOrEmpty(drTemp["Memo"].ToString().Trim()))
                    {
                        keYongDanText.Append(DanJu.GetPrintLine(drTemp["Memo"].ToString().Trim(), 0, dishFontSize));
                    }
                }
                else
                {
                    keYongDanText.Append(DanJu.GetPrintLine(dishName, 0, dishFontSize));
                    keYongDanText.Append(DanJu.GetPrintLine(FixStringLength("", 20, dishFontSize) + FixLeftStringLength((dishNumOK ? "" : "约") + GetUnitFormatter(decimal.Parse(drTemp["DishNum"].ToString()) + decimal.Parse(drTemp["DishZengSongNum"].ToString()), drTemp["UnitName"].ToString()) + drTemp["UnitName"]?.ToString(), 12, dishFontSize), 0, dishFontSize));
                    if (param.showIntroductionOfDishes && drTemp.ContainsKey("Memo") && !string.IsNullOrEmpty(drTemp["Memo"].ToString().Trim()))
                    {
                        keYongDanText.Append(DanJu.GetPrintLine(drTemp["Memo"].ToString().Trim(), 0, dishFontSize));
                    }
                }
                string memo6DishNames = "";
                // Memo6 holds a comma-separated list of accompanying items. Each non-empty entry
                // prints on its own "(配)" line, so "a,,b" gives two lines.
                if (drTemp.ContainsKey("Memo6") && !object.Equals(drTemp["Memo6"], null) && !string.IsNullOrEmpty(drTemp["Memo6"].ToString().Trim()))
                {
                    memo6DishNames = drTemp["Memo6"].ToString().Trim();
                }
                if (!string.IsNullOrEmpty(memo6DishNames))
                {
                    string[] memo6 = memo6DishNames.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var mName in memo6)
                    {
                        keYongDanText.Append(DanJu.GetPrintLine("(配)" + mName, 0, dishFontSize));
                    }
                }
                // Spacer after the dish and its memo and "(配)" lines, before any package detail
                // lines.
                AddDishBlank(keYongDanText);

                // Package contents print only when the dish is a package and showPackageDish is
                // on.
                if (IsPackage && showPackageDish)
                {
                    // Default order is by category print order, then by dish display order. When
                    // merging is off and selDishDisplay is "0", rows follow their own display
                    // order and then their add time.
                    string orderby = "  ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder ";
                    //不合并显示且按照点菜顺序显示
                    if (!param.showMergeSameDishPrint && param.selDishDisplay.Equals("0"))
                    {
                        orderby = " ORDER BY OrderPackageDishDetail.DishDisplayOrder,OrderPackageDishDetail.AddTime ";
                    }
                    // Fetches only top-level detail rows (empty or null ParentID) belonging to
                    // this dish. Single quotes in the UID are doubled before being spliced in.
                    // Unless showWeiSongDan is set, only rows with DishStatusID 1 are kept.
                    string detailSql = "SELECT OrderPackageDishDetail.*,BaseDish.Memo FROM OrderPackageDishDetail with(nolock) " +
                    "INNER JOIN BaseDish with(nolock) ON BaseDish.UID = OrderPackageDishDetail.DishID inner join BaseDishType with(nolock) on BaseDishType.UID=BaseDish.TypeID   " +
                    "WHERE IFNULL(OrderPackageDishDetail.ParentID,'') = '' AND OrderPackageDishDetail.OrderZhuoTaiDishID = '" + drTemp["UID"]?.ToString()?.Replace("'", "''") + "' " +
                    (param.showWeiSongDan ? "" : " AND OrderPackageDishDetail.DishStatusID = 1") + orderby;

                    DataTable dsDetails = base.ExecuteQuery(detailSql, null);
                    for (int p = 0; p < dsDetails.Rows.Count; p++)
                    {
                        DataRow row = dsDetails.Rows[p];
                        // Detail names start with "*" and get the same method, flavour and count
                        // suffixes as the parent, but no status, serial or "(套)" prefix.
                        string idName = "*" + row["DishName"].ToString();
                        if (!object.Equals(row["ZuoFaNames"], null) && !string.IsNullOrEmpty(row["ZuoFaNames"].ToString().Trim()))
                        {
                            idName += "," + row["ZuoFaNames"].ToString().Trim();
                        }

                        if (!object.Equals(row["KouWeiNames"], null) && !string.IsNullOrEmpty(row["KouWeiNames"].ToString().Trim()))
                        {
                            idName += "," + row["KouWeiNames"].ToString().Trim();
                        }
                        if (this.param.showTZS && !object.Equals(row["DishTZS"], null) && decimal.Parse(row["DishTZS"].ToString()) != 0)
                        {
                            idName += "(" + row["DishTZS"].ToString() + "条/只)";
                        }

                        // Detail columns are 16 for the name and 15 for the quantity. The "约"
                        // prefix reflects the parent dish's DishNumOK, not the detail row's own
                        // value, and only the detail's DishNum is counted.
                        keYongDanText.Append(DanJu.GetPrintLine(FixStringLength(idName, 16, dishFontSize) + FixLeftStringLength((dishNumOK ? "" : "约") + GetUnitFormatter(decimal.Parse(row["DishNum"].ToString()), row["UnitName"].ToString()) + row["UnitName"]?.ToString(), 15, dishFontSize), 0, dishFontSize));

                        if (param.showIntroductionOfDishes && !string.IsNullOrEmpty(row["Memo"].ToString().Trim()))
                        {
                            // The detail introduction is indented by one leading space.
                            keYongDanText.Append(DanJu.GetPrintLine(" " + row["Memo"].ToString().Trim(), 0, dishFontSize));
                        }
                        string subMemo6DishNames = "";
                        // Memo6 is read straight from the result row, without the key check used
                        // for the parent dictionary.
                        if (!object.Equals(row["Memo6"], null) && !string.IsNullOrEmpty(row["Memo6"].ToString().Trim()))
                        {
                            subMemo6DishNames = row["Memo6"].ToString().Trim();
                        }
                        if (!string.IsNullOrEmpty(subMemo6DishNames))
                        {
                            string[] subMemo6 = subMemo6DishNames.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (var mName in subMemo6)
                            {
                                keYongDanText.Append(DanJu.GetPrintLine("(配)" + mName, 0, dishFontSize));
                            }
                        }
                        AddDishBlank(keYongDanText);
                    }
                }
            }
        }

        /// <summary>
        /// Priced per-dish writer using selDishFont. Ordered and gifted quantities print as
        /// separate lines, and the gifted line always shows an amount of "0". Package details print
        /// quantity only.
        /// </summary>
        private void Print58WriteDishWithPrice(List<Dictionary<string, object>> orderZhuoTaiDishes, StringBuilder keYongDanText, int serialNumber)
        {
            bool showPackageDish = param.showPackageDish;
            int dishFontSize = Convert.ToInt32(this.param.selDishFont);
            for (int j = 0; j < orderZhuoTaiDishes.Count; j++)
            {
                var drTemp = orderZhuoTaiDishes[j];
                decimal dishNum = decimal.Parse(drTemp["DishNum"].ToString());
                decimal dishZengSongNum = decimal.Parse(drTemp["DishZengSongNum"].ToString());
                // Only an exact zero total is skipped here, so a row whose ordered and gifted
                // quantities sum to a negative value still prints.
                if (dishNum + dishZengSongNum == 0)
                {
                    continue;
                }

                string dishName = CommonTool.ConvertToBool(drTemp["IsPackage"]) ? "(套)" + drTemp["DishName"].ToString().Trim() : drTemp["DishName"].ToString().Trim();
                if (!object.Equals(drTemp["ZuoFaNames"], null) && !string.IsNullOrEmpty(drTemp["ZuoFaNames"].ToString().Trim()))
                {
                    dishName += "," + drTemp["ZuoFaNames"].ToString().Trim();
                }

                if (!object.Equals(drTemp["KouWeiNames"], null) && !string.IsNullOrEmpty(drTemp["KouWeiNames"].ToString().Trim()))
                {
                    dishName += "," + drTemp["KouWeiNames"].ToString().Trim();
                }

                if (this.param.showTZS && !object.Equals(drTemp["DishTZS"], null) && decimal.Parse(drTemp["DishTZS"].ToString()) != decimal.Zero)
                {
                    dishName += "(" + drTemp["DishTZS"].ToString() + "条/只)";
                }
                if (!string.IsNullOrEmpty(drTemp["DishStatusDesc"].ToString()))
                {
                    dishName = drTemp["DishStatusDesc"].ToString() + " " + dishName;
                }
                if (this.param.showSerialNumber)
                {
                    dishName = serialNumber.ToString() + "、" + dishName;
                    serialNumber++;
                }
                // The name column is 16 wide here because the line must also fit a 9-column
                // quantity and a 7-column amount, 32 in all. For example, a name measuring 18 fits
                // on one line in the price-less layout but wraps in this one.
                if (this.GetStrLength(dishName, dishFontSize) <= 16)
                {
                    if (dishNum != 0)
                    {
                        // The amount column shows DishTotalMoney through
                        // Formatter.DecimalFormatter. The quantity column holds only the ordered
                        // count, not the gifted count.
                        string txt1 = FixStringLength(dishName, 16, dishFontSize) + FixLeftStringLength(GetUnitFormatter(dishNum, drTemp["UnitName"].ToString()) + drTemp["UnitName"].ToString(), 9, dishFontSize) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drTemp["DishTotalMoney"].ToString())), 7, dishFontSize);
                        keYongDanText.Append(DanJu.GetPrintLine(txt1, 0, dishFontSize));
                        if (dishZengSongNum != 0)
                        {
                            // Gifted line below a paid line: a 14-column blank, an 11-column "赠"
                            // (gift) quantity and a "0" amount, so the gift field starts two
                            // columns earlier than the paid quantity.
                            txt1 = FixStringLength(" ", 14, dishFontSize) + FixLeftStringLength("赠" + GetUnitFormatter(dishZengSongNum, drTemp["UnitName"].ToString()) + drTemp["UnitName"].ToString(), 11, dishFontSize) + FixLeftStringLength("0", 7, dishFontSize);
                            keYongDanText.Append(DanJu.GetPrintLine(txt1, 0, dishFontSize));
                        }
                        if (param.showIntroductionOfDishes && drTemp.ContainsKey("Memo") && !string.IsNullOrEmpty(drTemp["Memo"].ToString().Trim()))
                        {
                            keYongDanText.Append(DanJu.GetPrintLine(drTemp["Memo"].ToString().Trim(), 0, dishFontSize));
                        }
                    }
                    else if (dishZengSongNum != 0)
                    {
                        string txt1 = FixStringLength(dishName, 16, dishFontSize) + FixLeftStringLength("赠" + GetUnitFormatter(dishZengSongNum, drTemp["UnitName"].ToString()) + drTemp["UnitName"].ToString(), 9, dishFontSize) + FixLeftStringLength("0", 7, dishFontSize);
                        keYongDanText.Append(DanJu.GetPrintLine(txt1, 0, dishFontSize));
                        if (param.showIntroductionOfDishes && drTemp.ContainsKey("Memo") && !string.IsNullOrEmpty(drTemp["Memo"].ToString().Trim()))
                        {
                            keYongDanText.Append(DanJu.GetPrintLine(drTemp["Memo"].ToString().Trim(), 0, dishFontSize));
                        }
                    }
                }
                else
                {
                    // A long name goes on its own line. The paid and gifted lines then use a
                    // 13-column blank, a 12-column quantity and a 7-column amount, so they still
                    // total 32.
                    keYongDanText.Append(DanJu.GetPrintLine(dishName, 0, dishFontSize));
                    if (dishNum != 0)
                    {
                        string txt1 = FixStringLength(" ", 13, dishFontSize) + FixLeftStringLength(GetUnitFormatter(dishNum, drTemp["UnitName"].ToString()) + drTemp["UnitName"].ToString(), 12, dishFontSize) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(drTemp["DishTotalMoney"].ToString())), 7, dishFontSize);
                        keYongDanText.Append(DanJu.GetPrintLine(txt1, 0, dishFontSize));
                    }
                    if (dishZengSongNum != 0)
                    {
                        string txt1 = FixStringLength(" ", 13, dishFontSize) + FixLeftStringLength("赠" + GetUnitFormatter(dishZengSongNum, drTemp["UnitName"].ToString()) + drTemp["UnitName"].ToString(), 12, dishFontSize) + FixLeftStringLength("0", 7, dishFontSize);
                        keYongDanText.Append(DanJu.GetPrintLine(txt1, 0, dishFontSize));
                    }
                    // In this long-name branch the memo follows the quantity lines even when both
                    // quantities are zero, which can happen only for a negative total.
                    if (param.showIntroductionOfDishes && drTemp.ContainsKey("Memo") && !string.IsNullOrEmpty(drTemp["Memo"].ToString().Trim()))
                    {
                        keYongDanText.Append(DanJu.GetPrintLine(drTemp["Memo"].ToString().Trim(), 0, dishFontSize));
                    }
                }

                string memo6DishNames = "";
                // Same comma-split "(配)" handling as the price-less writer. Empty entries are
                // dropped.
                if (drTemp.ContainsKey("Memo6") && !object.Equals(drTemp["Memo6"], null) && !string.IsNullOrEmpty(drTemp["Memo6"].ToString().Trim()))
                {
                    memo6DishNames = drTemp["Memo6"].ToString().Trim();
                }
                if (!string.IsNullOrEmpty(memo6DishNames))
                {
                    string[] memo6 = memo6DishNames.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var mName in memo6)
                    {
                        keYongDanText.Append(DanJu.GetPrintLine("(配)" + mName, 0, dishFontSize));
                    }
                }
                AddDishBlank(keYongDanText);


                // Package details use the same query as the price-less path, with the same
                // top-level, status and ordering rules.
                if (showPackageDish && CommonTool.ConvertToBool(drTemp["IsPackage"]))
                {
                    string orderby = "  ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder ";
                    //不合并显示且按照点菜顺序显示
                    if (!param.showMergeSameDishPrint && param.selDishDisplay.Equals("0"))
                    {
                        orderby = " ORDER BY OrderPackageDishDetail.DishDisplayOrder,OrderPackageDishDetail.AddTime ";
                    }
                    string detailSql = "SELECT OrderPackageDishDetail.*,BaseDish.Memo FROM OrderPackageDishDetail with(nolock) " +
                    "INNER JOIN BaseDish with(nolock) ON BaseDish.UID = OrderPackageDishDetail.DishID inner join BaseDishType with(nolock) on BaseDishType.UID=BaseDish.TypeID   " +
                    "WHERE IFNULL(OrderPackageDishDetail.ParentID,'') = '' AND OrderPackageDishDetail.OrderZhuoTaiDishID = '" + drTemp["UID"]?.ToString()?.Replace("'", "''") + "' " +
                    (param.showWeiSongDan ? "" : " AND OrderPackageDishDetail.DishStatusID = 1") + orderby;

                    DataTable dsDetails = base.ExecuteQuery(detailSql, null);
                    for (int p = 0; p < dsDetails.Rows.Count; p++)
                    {
                        DataRow row = dsDetails.Rows[p];
                        string idName = "*" + row["DishName"].ToString();
                        if (!object.Equals(row["ZuoFaNames"], null) && !string.IsNullOrEmpty(row["ZuoFaNames"].ToString().Trim()))
                        {
                            idName += "," + row["ZuoFaNames"].ToString().Trim();
                        }

                        if (!object.Equals(row["KouWeiNames"], null) && !string.IsNullOrEmpty(row["KouWeiNames"].ToString().Trim()))
                        {
                            idName += "," + row["KouWeiNames"].ToString().Trim();
                        }
                        if (this.param.showTZS && !object.Equals(row["DishTZS"], null) && decimal.Parse(row["DishTZS"].ToString()) != 0)
                        {
                            idName += "(" + row["DishTZS"].ToString() + "条/只)";
                        }

                        // Detail rows carry no amount and no "约" prefix. They print the name
                        // padded to 19 and the quantity in 12, with their own DishNum only.
                        string detail = FixStringLength(idName, 19, dishFontSize) + FixLeftStringLength(GetUnitFormatter(decimal.Parse(row["DishNum"].ToString()), row["UnitName"].ToString()) + row["UnitName"]?.ToString(), 12, dishFontSize);
                        keYongDanText.Append(DanJu.GetPrintLine(detail, 0, dishFontSize));
                        if (param.showIntroductionOfDishes && !string.IsNullOrEmpty(row["Memo"].ToString().Trim()))
                        {
                            // Unlike the price-less path, the introduction is printed untrimmed
                            // after the leading space. It is still shown only when its trimmed
                            // text is non-empty.
                            keYongDanText.Append(DanJu.GetPrintLine(" " + row["Memo"].ToString(), 0, dishFontSize));
                        }
                        string subMemo6DishNames = "";
                        if (!object.Equals(row["Memo6"], null) && !string.IsNullOrEmpty(row["Memo6"].ToString().Trim()))
                        {
                            subMemo6DishNames = row["Memo6"].ToString().Trim();
                        }
                        if (!string.IsNullOrEmpty(subMemo6DishNames))
                        {
                            string[] subMemo6 = subMemo6DishNames.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (var mName in subMemo6)
                            {
                                keYongDanText.Append(DanJu.GetPrintLine("(配)" + mName, 0, dishFontSize));
                            }
                        }
                        // Each detail row gets its own spacer, so a package with three detail rows
                        // adds three blank spacers after its own.
                        AddDishBlank(keYongDanText);
                    }
                }
            }
        }
    }
}
