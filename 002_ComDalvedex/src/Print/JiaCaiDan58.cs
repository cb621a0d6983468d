/*
 * Builds the printable text of one ticket for the OrderZhuoTai record whose UID is passed to
 * Generate, using the paper type set in both constructors. Generate loads that record and its
 * linked OrderInfo row with ExecuteQuery. It then appends header lines, one block per dish,
 * optional totals, an order remark, trailing blank lines and a cut command to a single
 * StringBuilder. Each dish block comes from addDishPrintText, and the contents of a package come
 * from addPackageDishPrintText, which both write into the same builder. Every layout choice is
 * read from the inherited param object, and Generate sets several of its switches to false when
 * they are null before any line is written.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Print
{

    public class JiaCaiDan58 : JiaCaiDan
    {
        /// <summary>
        /// Both constructors set paperType to the same member; the overload taking an IDbCommand
        /// also passes that command to the base constructor.
        /// </summary>
        public JiaCaiDan58() : base()
        {
            paperType = E_PAPER_TYPE.五十八毫米;
        }

        public JiaCaiDan58(System.Data.IDbCommand cmd) : base(cmd)
        {
            paperType = E_PAPER_TYPE.五十八毫米;
        }
        /// <summary>
        /// Reads the system setting under the key "JiaCaiDan58", passing an empty string as the
        /// second argument.
        /// </summary>
        protected override string GetDanJuParam()
        {
            return Settings.GetSystemConfig("JiaCaiDan58", "");
        }


        /// <summary>
        /// Returns an empty string when either the OrderZhuoTai or the OrderInfo lookup finds no
        /// row. Each dish dictionary must hold the keys IsPackage, UID, DishNum, DishZengSongNum
        /// and DishPaidMoney, or the Dictionary indexer throws KeyNotFoundException. Package
        /// contents are matched to their package through OrderZhuoTaiDishID.
        /// </summary>
        public override string Generate(string orderzhuotaiid,
            List<Dictionary<string, object>> orderDishList
            , List<Dictionary<string, object>> orderPackageDishList)
        {


            // Null switches become false, so the later == true tests get a definite value;
            // remarkFontType falls back to 0 when no remark font is selected.
            param.showRemark = param.showRemark != null && param.showRemark;
            var remarkFontType = param.selRemarkFont == null ? 0 : System.Convert.ToInt32(param.selRemarkFont);

            param.showCaiPinKongHang = param.showCaiPinKongHang != null && param.showCaiPinKongHang;
            param.showBottomBlankLine = param.showBottomBlankLine != null && param.showBottomBlankLine;
            param.showDishBottomLine = param.showDishBottomLine != null && param.showDishBottomLine;
            param.showDishTotalNum = param.showDishTotalNum != null && param.showDishTotalNum;


            //加载母单信息
            var sql1 = "SELECT * FROM OrderZhuoTai with(nolock) WHERE UID='" + orderzhuotaiid?.Replace("'", "''") + "'";
            // Only the first row of this query and of the next one is used.
            System.Data.DataTable dataTable_Master = ExecuteQuery(sql1, null);
            if (dataTable_Master.Rows.Count <= 0)
            {
                return "";
            }

            System.Data.DataRow dataRow_Master = dataTable_Master.Rows[0];
            // OrderID from the table record is the key used to load the order row.
            string orderid = dataRow_Master["OrderID"].ToString();

            var sql2 = "SELECT * FROM OrderInfo with(nolock) WHERE UID='" + orderid?.Replace("'", "''") + "'";
            System.Data.DataTable dataTable_Order = ExecuteQuery(sql2, null);
            if (dataTable_Order.Rows.Count <= 0)
            {
                return "";
            }

            System.Data.DataRow dataRow_Order = dataTable_Order.Rows[0];

            StringBuilder jiaCaiDanText = new System.Text.StringBuilder();


            // SetPositionWelcome is called with "0", "1" and "2" at three fixed points: before the
            // title, after the title and blank line, and before the bottom blank lines.
            SetPositionWelcome(jiaCaiDanText, "0");
            setTitle(jiaCaiDanText, param);//设置标题


            jiaCaiDanText.Append(PrintBlank());
            SetPositionWelcome(jiaCaiDanText, "1");

            // The table name is printed with arguments 1 and 3, while the detail lines below use 0
            // and 0.
            jiaCaiDanText.Append(DanJu.GetPrintLine(dataRow_Master["ZhuoTaiName"].ToString(), 1, 3));
            {
                // Printed only for two or more joined tables; for example, LianTaiNum 3 gives
                // "联台：×3席".
                if (LianTaiNum > 1)
                {
                    jiaCaiDanText.Append(DanJu.GetPrintLine("联台：×" + LianTaiNum.ToString() + "席", 1, 3));
                }
            }

            var peopleNum = dataRow_Master["ZTPeopleNum"].ToString();

            jiaCaiDanText.Append(PrintSeparatedLine());

            // The three branches put the order code, the people count or both on one line; nothing
            // is printed when both switches are off.
            if (param.showZhangDanHao == true && param.showPeople == true)
            {
                jiaCaiDanText.Append(DanJu.GetPrintLine("开单号：" + dataRow_Order["OrderCode"].ToString() + " 人数：" + peopleNum, 0, 0));
            }
            else if (param.showZhangDanHao == true && param.showPeople == false)
            {
                jiaCaiDanText.Append(DanJu.GetPrintLine("开单号：" + dataRow_Order["OrderCode"].ToString(), 0, 0));
            }
            else if (param.showZhangDanHao == false && param.showPeople == true)
            {
                jiaCaiDanText.Append(DanJu.GetPrintLine("人数：" + peopleNum, 0, 0));
            }


            // The clerk name comes from the first dish only and is empty when the list is empty or
            // the key is missing or null.
            var songDanUserName = orderDishList.Count() > 0 && orderDishList[0].ContainsKey("SongDanUserName") && orderDishList[0]["SongDanUserName"] != null ? orderDishList[0]["SongDanUserName"].ToString() : "";
            if (param.showCashier == true)
            {
                jiaCaiDanText.Append(DanJu.GetPrintLine("点菜员：" + songDanUserName, 0, 0));
            }

            if (param.showPrintTime == true)
            {
                jiaCaiDanText.Append(DanJu.GetPrintLine("打印时间：" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 0, 0));
            }
            // The table remark is printed only when the column exists and holds non-blank text,
            // and it also counts toward the separator below.
            bool showRemark1 = dataRow_Master.Table.Columns.Contains("ZhuoTaiDesc") && !string.IsNullOrWhiteSpace(dataRow_Master["ZhuoTaiDesc"].ToString());
            if (showRemark1)
            {
                jiaCaiDanText.Append(DanJu.GetPrintLine("备注：" + dataRow_Master["ZhuoTaiDesc"].ToString().Trim(), 0, 0));
            }
            // Draws the closing separator only when at least one of the info lines above could
            // have been printed.
            if (param.showZhangDanHao == true || param.showPeople == true ||
            param.showCashier == true || param.showPrintTime == true || showRemark1 == true)
            {
                jiaCaiDanText.Append(PrintSeparatedLine());
            }

            if (param.showPrice == true)
            {
                // This column header lines up with the 18/7/7 column widths that addDishPrintText
                // uses in price mode.
                jiaCaiDanText.Append(DanJu.GetPrintLine("品名                 数量   金额", 0, 1));
                jiaCaiDanText.Append(PrintSeparatedLine());

            }


            // benCiTotalMoney sums only the dishes passed in, while zongTotalMoney is filled from
            // the database for the whole table record.
            decimal benCiTotalMoney = 0;
            decimal zongTotalMoney = 0;

            for (int i_dish = 0; i_dish < orderDishList.Count(); i_dish++)
            {
                Dictionary<string, object> orderDish = orderDishList[i_dish];
                // A package prints its own line first, then every row of orderPackageDishList
                // whose OrderZhuoTaiDishID equals the package's UID, each with the same blank-line
                // and bottom-line options.
                if (Dalvedex.Common.CommonTool.ConvertToBool(orderDish["IsPackage"]) == true)
                {
                    addDishPrintText(jiaCaiDanText, orderDish);
                    addDishBlank(jiaCaiDanText, param.showCaiPinKongHang);
                    addDishBottomLine(jiaCaiDanText, param.showDishBottomLine);

                    var list = new List<Dictionary<string, object>>();
                    foreach (var orderPackageDishRow in orderPackageDishList)
                    {
                        if (orderPackageDishRow["OrderZhuoTaiDishID"].ToString().Equals(orderDish["UID"].ToString()))
                        {
                            if (param.showTaoCanDishTotalNum == true)
                            {

                                // Sub-dish quantity is scaled by the package count including free
                                // units. Example: package DishNum 2, DishZengSongNum 1 and
                                // sub-dish DishNum 2 gives 3 × 2 = 6. The result is written back
                                // into the caller's dictionary.
                                var taoCanDishNum = decimal.Parse(orderDish["DishNum"].ToString()) + decimal.Parse(orderDish["DishZengSongNum"].ToString());
                                orderPackageDishRow["DishNum"] = taoCanDishNum * decimal.Parse(orderPackageDishRow["DishNum"].ToString());
                            }
                            list.Add(orderPackageDishRow);

                        }
                    }
                    for (int i_orderPackageDish = 0; i_orderPackageDish < list.Count; i_orderPackageDish++)
                    {
                        Dictionary<string, object> orderPackageDish = list[i_orderPackageDish];
                        addPackageDishPrintText(jiaCaiDanText, orderPackageDish);
                        addDishBlank(jiaCaiDanText, param.showCaiPinKongHang);
                        addDishBottomLine(jiaCaiDanText, param.showDishBottomLine);
                    }
                }
                else
                {
                    addDishPrintText(jiaCaiDanText, orderDish);
                    addDishBlank(jiaCaiDanText, param.showCaiPinKongHang);
                    addDishBottomLine(jiaCaiDanText, param.showDishBottomLine);
                }

                // A null or empty DishPaidMoney counts as 0. Only top-level dishes are added, so
                // package contents never change this total.
                benCiTotalMoney += orderDish["DishPaidMoney"] == null ? 0 :
                    string.IsNullOrEmpty(orderDish["DishPaidMoney"].ToString()) ? 0 :
                    System.Convert.ToDecimal(orderDish["DishPaidMoney"].ToString());

            }
            // Adds up DishNum of top-level dishes only, without DishZengSongNum or package
            // contents; for example, 2 and 1.5 give 3.5.
            if (param.showDishTotalNum == true)
            {
                decimal num = 0;
                for (int i = 0; i < orderDishList.Count(); i++)
                {
                    num += decimal.Parse(orderDishList[i]["DishNum"].ToString());
                }
                jiaCaiDanText.Append(PrintSeparatedLine());
                jiaCaiDanText.Append(DanJu.GetPrintLine("数量合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(num), 10, 0), 2, 1));
            }


            if (param.showPrice == true)
            {

                // Sums DishPaidMoney over every dish of this table record with DishNum > 0, not
                // only the dishes in this batch. A SUM over no rows returns DBNull, which converts
                // to an empty string and is caught by the IsNullOrEmpty test below, giving 0.
                string sql4 = "select SUM(OrderZhuoTaiDish.DishPaidMoney) as TotalMoney from OrderZhuoTai with(nolock)  Inner JOIN OrderZhuoTaiDish with(nolock) on OrderZhuoTai.UID =OrderZhuoTaiDish.OrderZhuoTaiID  where OrderZhuoTai.UID='" + orderzhuotaiid?.Replace("'", "''") + "'  and OrderZhuoTaiDish.DishNum>0";
                var dataTable_OrderZongHeJi = ExecuteQuery(sql4, null);
                if (dataTable_OrderZongHeJi != null && dataTable_OrderZongHeJi.Rows.Count > 0)
                {

                    zongTotalMoney = dataTable_OrderZongHeJi.Rows[0]["TotalMoney"] == null ? 0 :
                        string.IsNullOrEmpty(dataTable_OrderZongHeJi.Rows[0]["TotalMoney"].ToString()) ? 0 :
                        System.Convert.ToDecimal(dataTable_OrderZongHeJi.Rows[0]["TotalMoney"].ToString());

                }
                if (param.showBenCiHeJi == true)
                {
                    // When dish bottom lines are on, the last dish already ends with a line, so
                    // the extra separator is skipped.
                    if (param.showDishBottomLine == false)
                    {
                        jiaCaiDanText.Append(PrintSeparatedLine());
                    }
                    jiaCaiDanText.Append(DanJu.GetPrintLine("本次合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(benCiTotalMoney), 8, 0), 2, 1));
                }
                if (param.showZongHeJi == true)
                {
                    // Example: with both totals on, a separator goes between them. With only the
                    // grand total on and dish bottom lines on, no separator is added, because the
                    // last dish line already drew one.
                    if (param.showBenCiHeJi == true || (param.showBenCiHeJi == false && param.showDishBottomLine == false))
                    {
                        jiaCaiDanText.Append(PrintSeparatedLine());
                    }
                    jiaCaiDanText.Append(DanJu.GetPrintLine("总合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(zongTotalMoney), 8, 0), 2, 1));

                }


            }

            // The order-level remark comes from OrderInfo.OrderDesc, which is separate from the
            // table remark printed in the header, and uses the font from selRemarkFont.
            if (param.showRemark == true && dataRow_Order["OrderDesc"] != null && (!string.IsNullOrEmpty(dataRow_Order["OrderDesc"].ToString())))
            {
                jiaCaiDanText.Append(PrintBlank());
                jiaCaiDanText.Append(DanJu.GetPrintLine("备注：" + dataRow_Order["OrderDesc"]?.ToString(), 0, remarkFontType));

            }

            SetPositionWelcome(jiaCaiDanText, "2");


            // Six blank lines feed paper out before the cut command.
            if (param.showBottomBlankLine == true)
            {
                jiaCaiDanText.Append(PrintBlank());
                jiaCaiDanText.Append(PrintBlank());
                jiaCaiDanText.Append(PrintBlank());
                jiaCaiDanText.Append(PrintBlank());
                jiaCaiDanText.Append(PrintBlank());
                jiaCaiDanText.Append(PrintBlank());
            }
            jiaCaiDanText.Append(PrintCutPage());



            return jiaCaiDanText.ToString();
        }

        /// <summary>
        /// Composes the name as DishName, then ",ZuoFaNames" and ",KouWeiNames" when they are
        /// non-blank, then "(套)" in front for packages, then DishStatusDesc and a space in front,
        /// then "(n条/只)" when DishTZS is non-zero. Example: DishName A, KouWeiNames B, a package,
        /// status S and DishTZS 2 give "S (套)A,B(2条/只)".
        /// </summary>
        protected override void addDishPrintText(System.Text.StringBuilder jiaCaiDanText, Dictionary<string, object> orderZhuoTaiDishRow)
        {
            var tempDishName = orderZhuoTaiDishRow["DishName"].ToString();
            if ((!string.IsNullOrEmpty(orderZhuoTaiDishRow["ZuoFaNames"].ToString().Trim())))
            {
                tempDishName = tempDishName + "," + orderZhuoTaiDishRow["ZuoFaNames"].ToString().Trim();
            }
            if ((!string.IsNullOrEmpty(orderZhuoTaiDishRow["KouWeiNames"].ToString().Trim())))
            {
                tempDishName = tempDishName + "," + orderZhuoTaiDishRow["KouWeiNames"].ToString().Trim();
            }
            var isPackage = Dalvedex.Common.CommonTool.ConvertToBool(orderZhuoTaiDishRow["IsPackage"]);
            if (isPackage == true)
            {
                tempDishName = "(套)" + tempDishName;
            }
            if (orderZhuoTaiDishRow["DishStatusDesc"] != null && !string.IsNullOrEmpty(orderZhuoTaiDishRow["DishStatusDesc"].ToString().Trim()))
            {
                tempDishName = orderZhuoTaiDishRow["DishStatusDesc"].ToString() + " " + tempDishName;
            }
            if (orderZhuoTaiDishRow["DishTZS"] != null && decimal.Parse(orderZhuoTaiDishRow["DishTZS"].ToString()) != 0)
            {
                tempDishName = tempDishName + "(" + orderZhuoTaiDishRow["DishTZS"].ToString() + "条/只)";
            }

            // In price mode the font is 1 only when the big-font option is on and 0 otherwise;
            // without prices it is 3 with the big-font option and 1 otherwise.
            var fontType = 1;

            // The printed quantity includes free units; DishNum 2 and DishZengSongNum 1 print as
            // 3.
            decimal havingNum = decimal.Parse(orderZhuoTaiDishRow["DishNum"].ToString()) + decimal.Parse(orderZhuoTaiDishRow["DishZengSongNum"].ToString());
            if (param.showPrice == true)
            {
                if (param.showBigFontPrint == false)
                {
                    fontType = 0;
                }
                // A name that measures 18 or less fits on one line with the quantity-and-unit
                // column (7) and the money column (7). A longer name gets a line of its own,
                // followed by a line with an empty 18-wide name column and then the numbers.
                if (GetStrLength(tempDishName, fontType) <= 18)
                {
                    var printText = FixStringLength(tempDishName, 18, fontType) + FixLeftStringLength(GetUnitFormatter(havingNum, orderZhuoTaiDishRow["UnitName"].ToString()) + orderZhuoTaiDishRow["UnitName"].ToString(), 7, fontType) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(orderZhuoTaiDishRow["DishTotalMoney"].ToString())), 7, fontType);
                    jiaCaiDanText.Append(DanJu.GetPrintLine(printText, 0, fontType));
                    // Memo is printed only when IsHandleDishData returns true and the dictionary
                    // has a non-blank Memo.
                    if (IsHandleDishData() && orderZhuoTaiDishRow.ContainsKey("Memo") && !string.IsNullOrEmpty(orderZhuoTaiDishRow["Memo"].ToString().Trim()))
                    {
                        jiaCaiDanText.Append(DanJu.GetPrintLine(orderZhuoTaiDishRow["Memo"].ToString().Trim(), 0, fontType));

                    }
                }
                else
                {
                    jiaCaiDanText.Append(DanJu.GetPrintLine(tempDishName, 0, fontType));
                    var printText = FixStringLength("", 18, fontType) + FixLeftStringLength(GetUnitFormatter(havingNum, orderZhuoTaiDishRow["UnitName"].ToString()) + orderZhuoTaiDishRow["UnitName"].ToString(), 7, fontType) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(orderZhuoTaiDishRow["DishTotalMoney"].ToString())), 7, fontType);
                    jiaCaiDanText.Append(DanJu.GetPrintLine(printText, 0, fontType));
                    if (IsHandleDishData() && orderZhuoTaiDishRow.ContainsKey("Memo") && !string.IsNullOrEmpty(orderZhuoTaiDishRow["Memo"].ToString().Trim()))
                    {
                        jiaCaiDanText.Append(DanJu.GetPrintLine(orderZhuoTaiDishRow["Memo"].ToString().Trim(), 0, fontType));

                    }
                }
            }
            else
            {
                if (param.showBigFontPrint == true)
                {
                    fontType = 3;
                }
                // Without prices the layout is a 22-wide name column and a 10-wide quantity column
                // with no money column; a longer name wraps in the same way as above.
                if (GetStrLength(tempDishName, fontType) <= 22)
                {
                    var printText = FixStringLength(tempDishName, 22, fontType) + FixLeftStringLength(GetUnitFormatter(havingNum, orderZhuoTaiDishRow["UnitName"].ToString()) + orderZhuoTaiDishRow["UnitName"].ToString(), 10, fontType);
                    jiaCaiDanText.Append(DanJu.GetPrintLine(printText, 0, fontType));
                    if (IsHandleDishData() && orderZhuoTaiDishRow.ContainsKey("Memo") && !string.IsNullOrEmpty(orderZhuoTaiDishRow["Memo"].ToString().Trim()))
                    {
                        jiaCaiDanText.Append(DanJu.GetPrintLine(orderZhuoTaiDishRow["Memo"].ToString().Trim(), 0, fontType));

                    }
                }
                else
                {
                    jiaCaiDanText.Append(DanJu.GetPrintLine(tempDishName, 0, fontType));
                    var printText = FixStringLength(" ", 22, fontType) + FixLeftStringLength(GetUnitFormatter(havingNum, orderZhuoTaiDishRow["UnitName"].ToString()) + orderZhuoTaiDishRow["UnitName"].ToString(), 10, fontType);
                    jiaCaiDanText.Append(DanJu.GetPrintLine(printText, 0, fontType));
                    if (IsHandleDishData() && orderZhuoTaiDishRow.ContainsKey("Memo") && !string.IsNullOrEmpty(orderZhuoTaiDishRow["Memo"].ToString().Trim()))
                    {
                        jiaCaiDanText.Append(DanJu.GetPrintLine(orderZhuoTaiDishRow["Memo"].ToString().Trim(), 0, fontType));

                    }
                }
            }



            // Memo6 is split on commas with empty pieces dropped, and each piece prints as its own
            // "(配)" line in font 1 whatever fontType is; for example, "a,,b" prints two lines.
            string peiFaName = "";
            if (orderZhuoTaiDishRow["Memo6"] != null && (!string.IsNullOrEmpty(orderZhuoTaiDishRow["Memo6"].ToString().Trim())))
            {
                peiFaName = orderZhuoTaiDishRow["Memo6"].ToString().Trim();

            }
            if (!string.IsNullOrEmpty(peiFaName))
            {
                string[] array = peiFaName.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                foreach (string str in array)
                {

                    jiaCaiDanText.Append(DanJu.GetPrintLine("(配)" + str, 0, 1));
                }
            }


        }
        /// <summary>
        /// Prints a sub-dish marked with "*". ZuoFaNames and KouWeiNames equal to "无" are left out,
        /// and only KouWeiNames is checked for null. The 22/10 layout is used even in price mode,
        /// so no money is shown. The quantity is DishNum as it stands, already multiplied in
        /// Generate when the package-count option is on.
        /// </summary>
        protected override void addPackageDishPrintText(System.Text.StringBuilder jiaCaiDanText, Dictionary<string, object> orderPackageDishRow)
        {
            var tempDishName = orderPackageDishRow["DishName"].ToString();
            if ((!string.IsNullOrEmpty(orderPackageDishRow["ZuoFaNames"].ToString().Trim()) && orderPackageDishRow["ZuoFaNames"].ToString().Trim() != "无"))
            {
                tempDishName = tempDishName + "," + orderPackageDishRow["ZuoFaNames"].ToString().Trim();
            }
            if (orderPackageDishRow["KouWeiNames"] != null && !string.IsNullOrEmpty(orderPackageDishRow["KouWeiNames"].ToString().Trim()) && orderPackageDishRow["KouWeiNames"].ToString().Trim() != "无")
            {
                tempDishName = tempDishName + "," + orderPackageDishRow["KouWeiNames"].ToString().Trim();
            }
            tempDishName = "*" + tempDishName;
            if (orderPackageDishRow["DishTZS"] != null && decimal.Parse(orderPackageDishRow["DishTZS"].ToString()) != 0)
            {
                tempDishName = tempDishName + "(" + orderPackageDishRow["DishTZS"].ToString() + "条/只)";
            }
            var fontType = 1;
            // Uses the same font rules as addDishPrintText, written as two separate tests.
            if (param.showPrice == false)
            {
                if (param.showBigFontPrint == true)
                {
                    fontType = 3;
                }
            }
            if (param.showPrice == true)
            {
                if (param.showBigFontPrint == false)
                {
                    fontType = 0;
                }

            }
            // A name measuring 22 or less shares one line with the quantity; a longer one is
            // printed alone, followed by a padded quantity line.
            if (GetStrLength(tempDishName, fontType) <= 22)
            {
                var printText = FixStringLength(tempDishName, 22, fontType) + FixLeftStringLength(GetUnitFormatter(decimal.Parse(orderPackageDishRow["DishNum"].ToString()), orderPackageDishRow["UnitName"].ToString()) + orderPackageDishRow["UnitName"].ToString(), 10, fontType);
                jiaCaiDanText.Append(DanJu.GetPrintLine(printText, 0, fontType));
                if (IsHandleDishData() && orderPackageDishRow.ContainsKey("Memo") && !string.IsNullOrEmpty(orderPackageDishRow["Memo"].ToString().Trim()))
                {
                    jiaCaiDanText.Append(DanJu.GetPrintLine(orderPackageDishRow["Memo"].ToString().Trim(), 0, fontType));

                }
            }
            else
            {
                jiaCaiDanText.Append(DanJu.GetPrintLine(tempDishName, 0, fontType));
                var printText = FixStringLength(" ", 22, fontType) + FixLeftStringLength(GetUnitFormatter(decimal.Parse(orderPackageDishRow["DishNum"].ToString()), orderPackageDishRow["UnitName"].ToString()) + orderPackageDishRow["UnitName"].ToString(), 10, fontType);
                jiaCaiDanText.Append(DanJu.GetPrintLine(printText, 0, fontType));
                if (IsHandleDishData() && orderPackageDishRow.ContainsKey("Memo") && !string.IsNullOrEmpty(orderPackageDishRow["Memo"].ToString().Trim()))
                {
                    jiaCaiDanText.Append(DanJu.GetPrintLine(orderPackageDishRow["Memo"].ToString().Trim(), 0, fontType));

                }
            }

            // Pieces of Memo6 print as separate "(配)" lines in font 1, as for ordinary dishes.
            string peiFaName = "";
            if (orderPackageDishRow["Memo6"] != null && (!string.IsNullOrEmpty(orderPackageDishRow["Memo6"].ToString().Trim())))
            {
                peiFaName = orderPackageDishRow["Memo6"].ToString().Trim();

            }
            if (!string.IsNullOrEmpty(peiFaName))
            {
                string[] array = peiFaName.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                foreach (string str in array)
                {
                    jiaCaiDanText.Append(DanJu.GetPrintLine("(配)" + str, 0, 1));

                }

            }

        }
    }
}
