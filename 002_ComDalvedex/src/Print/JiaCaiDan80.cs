/*
 * Renders an add-dish ticket for 80 mm paper as one printer string. Generate loads the table row
 * and then its order by the given id, and returns an empty string when either is missing.
 * Otherwise it appends, in order: top greetings, the title, the table name, header lines, each
 * dish through addDishPrintText with its package children through addPackageDishPrintText,
 * optional quantity and money totals, the order remark, bottom greetings and a page cut. Both dish
 * methods lay out rows whose column widths add up to 42, driven by the same param flags.
 * Parameters come from the JiaCaiDan80 system setting, which is read during base construction.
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
    /// 80加菜单的具体实现类
    /// </summary>
    public class JiaCaiDan80 : JiaCaiDan
    {
        /// <summary>
        /// paperType is set here, after the base constructor has already run Init.
        /// </summary>
        public JiaCaiDan80() : base()
        {
            paperType = E_PAPER_TYPE.八十毫米;
        }

        public JiaCaiDan80(IDbCommand cmd) : base(cmd)
        {
            paperType = E_PAPER_TYPE.八十毫米;
        }

        protected override string GetDanJuParam()
        {
            // The stored value is the '^'-quoted JSON that Init turns into param. An empty setting
            // makes Init use the individual system settings.
            return Settings.GetSystemConfig("JiaCaiDan80", "");
        }

        public override string Generate(string orderzhuotaiid, List<Dictionary<string, object>> orderDishList, List<Dictionary<string, object>> orderPackageDishList)
        {
            param.showRemark = ReferenceEquals(param.showRemark, null) ? false : param.showRemark;
            // A null font code prints the remark at size 0; otherwise the code must parse as an
            // integer.
            int selRemarkFont = ReferenceEquals(null, param.selRemarkFont) ? 0 : Convert.ToInt32(param.selRemarkFont);
            param.showCaiPinKongHang = ReferenceEquals(param.showCaiPinKongHang, null) ? false : param.showCaiPinKongHang;
            param.showBottomBlankLine = ReferenceEquals(param.showBottomBlankLine, null) ? false : param.showBottomBlankLine;
            param.showDishBottomLine = ReferenceEquals(param.showDishBottomLine, null) ? false : param.showDishBottomLine;
            param.showDishTotalNum = ReferenceEquals(param.showDishTotalNum, null) ? false : param.showDishTotalNum;
            // Every later row access depends on this first OrderZhuoTai row; when no row is found,
            // the result is an empty string and nothing is printed.
            string sql_orderZhuotai = "SELECT * FROM OrderZhuoTai with(nolock) WHERE UID='" + orderzhuotaiid?.Replace("'", "''") + "'";
            DataTable dt_orderzhuotai = ExecuteQuery(sql_orderZhuotai, null);
            if (dt_orderzhuotai.Rows.Count <= 0)
            {
                return "";
            }
            DataRow row_orderzhuotai = dt_orderzhuotai.Rows[0];
            // The table row's OrderID leads to the order row, which supplies the order code and
            // the order remark.
            string orderid = row_orderzhuotai["OrderID"].ToString();
            string sql_order = "SELECT * FROM OrderInfo with(nolock) WHERE UID='" + orderid.Replace("'", "''") + "'";
            DataTable dt_order = ExecuteQuery(sql_order, null);
            if (dt_order.Rows.Count <= 0)
            {
                return "";
            }
            DataRow row_order = dt_order.Rows[0];
            StringBuilder jiaCaiDanText = new StringBuilder();

            // Greetings at position "0" come before the title and those at "1" after it, so a
            // greeting slot moves by changing only its position code.
            SetPositionWelcome(jiaCaiDanText, "0");
            setTitle(jiaCaiDanText, param);
            jiaCaiDanText.Append(PrintBlank());
            SetPositionWelcome(jiaCaiDanText, "1");
            // The table name is always printed with alignment 1 and size 3, without reading
            // ztFont. The joined-table line follows only when LianTaiNum exceeds 1; for example, 3
            // prints a ×3 line.
            jiaCaiDanText.Append(GetPrintLine(row_orderzhuotai["ZhuoTaiName"].ToString(), 1, 3));
            if (LianTaiNum > 1)
            {
                jiaCaiDanText.Append(GetPrintLine("联台：×" + LianTaiNum + "席", 1, 3));
            }
            // The people count is read from the table row, not the order row.
            string memberID = row_orderzhuotai["ZTPeopleNum"].ToString();
            jiaCaiDanText.Append(PrintSeparatedLine());
            // The three branches cover each combination with at least one of the two flags on;
            // with both off, no line is written.
            if (param.showZhangDanHao && param.showPeople)
            {
                jiaCaiDanText.Append(GetPrintLine("开单号：" + row_order["OrderCode"].ToString() + " 人数：" + memberID, 0, 0));
            }
            else if (param.showZhangDanHao && !param.showPeople)
            {
                jiaCaiDanText.Append(GetPrintLine("开单号：" + row_order["OrderCode"].ToString(), 0, 0));
            }
            else if (!param.showZhangDanHao && param.showPeople)
            {
                jiaCaiDanText.Append(GetPrintLine("人数：" + memberID, 0, 0));
            }
            // The clerk name comes from the first dish row only. An empty list, a missing key or a
            // null value gives an empty name, and the line still prints when showCashier is on.
            string caiyuan = orderDishList.Count() > 0 && orderDishList[0].ContainsKey("SongDanUserName") && !ReferenceEquals(orderDishList[0]["SongDanUserName"], null) ? orderDishList[0]["SongDanUserName"].ToString() : "";
            if (param.showCashier)
            {
                jiaCaiDanText.Append(GetPrintLine("点菜员：" + caiyuan, 0, 0));
            }
            if (param.showPrintTime)
            {
                // The print time is the local clock at generation, in year-month-day 24-hour form.
                jiaCaiDanText.Append(GetPrintLine("打印时间：" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 0, 0));
            }
            // The table remark is optional: the column may be absent, and whitespace-only text
            // counts as absent.
            bool isshowbz = row_orderzhuotai.Table.Columns.Contains("ZhuoTaiDesc") && !string.IsNullOrWhiteSpace(row_orderzhuotai["ZhuoTaiDesc"].ToString());
            if (isshowbz)
            {
                jiaCaiDanText.Append(GetPrintLine("备注：" + row_orderzhuotai["ZhuoTaiDesc"].ToString().Trim(), 0, 0));
            }
            // One separator closes the header block whenever at least one header line was written.
            if ((param.showZhangDanHao || param.showPeople || param.showCashier || param.showPrintTime) || isshowbz)
            {
                jiaCaiDanText.Append(PrintSeparatedLine());
            }

            // This column header matches the priced dish rows built in addDishPrintText.
            if (param.showPrice)
            {
                jiaCaiDanText.Append(GetPrintLine("品名                    数量   单价   金额", 0, 1));
                jiaCaiDanText.Append(PrintSeparatedLine());
            }

            // orderPaidMoney sums only the dishes passed in, while zhuoTotalPaidMoney is filled
            // later from the database for the whole table.
            decimal orderPaidMoney = 0;
            decimal zhuoTotalPaidMoney = 0;
            for (int i = 0; i < orderDishList.Count; i++)
            {
                Dictionary<string, object> orderZhuoTaiDishRow = orderDishList[i];
                // A package row prints itself, then each child whose OrderZhuoTaiDishID equals the
                // package's UID, in the order of orderPackageDishList. Children get the same blank
                // line and bottom line as ordinary dishes.
                if (CommonTool.ConvertToBool(orderZhuoTaiDishRow["IsPackage"]))
                {
                    addDishPrintText(jiaCaiDanText, orderZhuoTaiDishRow);
                    addDishBlank(jiaCaiDanText, param.showCaiPinKongHang);
                    addDishBottomLine(jiaCaiDanText, param.showDishBottomLine);
                    //打印套餐
                    List<Dictionary<string, object>> packageDishRowList = new List<Dictionary<string, object>>();
                    foreach (Dictionary<string, object> packageDishRow in orderPackageDishList)
                    {
                        if (packageDishRow["OrderZhuoTaiDishID"].ToString().Equals(orderZhuoTaiDishRow["UID"].ToString()))
                        {
                            if (param.showTaoCanDishTotalNum)
                            {
                                //有选只作总单打印菜品合计数量，那打印该菜品数量*套餐总份数
                                decimal tcDishSumNum = decimal.Parse(orderZhuoTaiDishRow["DishNum"].ToString()) + decimal.Parse(orderZhuoTaiDishRow["DishZengSongNum"].ToString());
                                // The child quantity is overwritten inside the caller's
                                // dictionary. A package ordered 2 with 1 free and a child of 2 per
                                // package prints 3 × 2 = 6, and the list passed in still holds 6
                                // after Generate returns.
                                packageDishRow["DishNum"] = tcDishSumNum * decimal.Parse(packageDishRow["DishNum"].ToString());
                            }
                            packageDishRowList.Add(packageDishRow);
                        }
                    }
                    for (int j = 0; j < packageDishRowList.Count; j++)
                    {
                        Dictionary<string, object> orderpackageDishRow = packageDishRowList[j];
                        addPackageDishPrintText(jiaCaiDanText, orderpackageDishRow);
                        addDishBlank(jiaCaiDanText, param.showCaiPinKongHang);
                        addDishBottomLine(jiaCaiDanText, param.showDishBottomLine);
                    }

                }
                else
                {
                    addDishPrintText(jiaCaiDanText, orderZhuoTaiDishRow);
                    addDishBlank(jiaCaiDanText, param.showCaiPinKongHang);
                    addDishBottomLine(jiaCaiDanText, param.showDishBottomLine);
                }
                // Only top-level rows add to the ticket total, so package children add nothing. A
                // null or empty DishPaidMoney counts as 0, and every row must carry the key.
                orderPaidMoney += ReferenceEquals(orderZhuoTaiDishRow["DishPaidMoney"], null) ? 0 :
                        (string.IsNullOrEmpty(orderZhuoTaiDishRow["DishPaidMoney"].ToString()) ? 0 :
                        Convert.ToDecimal(orderZhuoTaiDishRow["DishPaidMoney"].ToString()));
            }
            if (param.showDishTotalNum)
            {
                //打印总份数
                decimal sumDishCount = 0;
                // The quantity total adds DishNum of top-level rows only, without the free
                // DishZengSongNum; rows of 2 and 1 print 3.
                for (int i = 0; i < orderDishList.Count; i++)
                {
                    sumDishCount += decimal.Parse(orderDishList[i]["DishNum"].ToString());
                }
                jiaCaiDanText.Append(PrintSeparatedLine());
                // The formatted total is padded on the left to 10 and written with alignment 2 and
                // size 1, like the money totals below.
                jiaCaiDanText.Append(GetPrintLine("数量合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(sumDishCount), 10), 2, 1));
            }
            //打印价格
            if (param.showPrice)
            {
                // The table total sums DishPaidMoney over every dish of this table with a positive
                // DishNum, not just the dishes passed in. An empty or null sum gives 0.
                string sql_gettotalmoney = "select SUM(OrderZhuoTaiDish.DishPaidMoney) as TotalMoney from OrderZhuoTai with(nolock)  Inner JOIN OrderZhuoTaiDish with(nolock) on OrderZhuoTai.UID =OrderZhuoTaiDish.OrderZhuoTaiID  where OrderZhuoTai.UID='" + orderzhuotaiid?.Replace("'", "''") + "'  and OrderZhuoTaiDish.DishNum>0";
                DataTable gettotalmoney = ExecuteQuery(sql_gettotalmoney, null);
                if (!ReferenceEquals(gettotalmoney, null) && gettotalmoney.Rows.Count > 0)
                {
                    zhuoTotalPaidMoney = ReferenceEquals(gettotalmoney.Rows[0]["TotalMoney"], null) ? 0 : (string.IsNullOrEmpty(gettotalmoney.Rows[0]["TotalMoney"].ToString()) ? 0 : Convert.ToDecimal(gettotalmoney.Rows[0]["TotalMoney"].ToString()));
                }
                if (param.showBenCiHeJi)
                {
                    // When every dish already ends with a bottom line, this separator is skipped,
                    // so the last dish's line serves instead.
                    if (!param.showDishBottomLine)
                    {
                        jiaCaiDanText.Append(PrintSeparatedLine());
                    }
                    jiaCaiDanText.Append(GetPrintLine("本次合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(orderPaidMoney), 8), 2, 1));
                }
                if (param.showZongHeJi)
                {
                    // The condition reduces to showBenCiHeJi or not showDishBottomLine. A
                    // separator follows a printed ticket total, and it also appears when no dish
                    // bottom line would otherwise divide the table total from the dishes.
                    if (param.showBenCiHeJi || (!param.showBenCiHeJi && !param.showDishBottomLine))
                    {
                        jiaCaiDanText.Append(PrintSeparatedLine());
                    }
                    jiaCaiDanText.Append(GetPrintLine("总合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(zhuoTotalPaidMoney), 8), 2, 1));
                }
            }

            // The order remark prints only when showRemark is on and OrderDesc is non-empty, after
            // a blank line and in the remark font.
            if (param.showRemark && !ReferenceEquals(row_order["OrderDesc"], null) && !string.IsNullOrEmpty(row_order["OrderDesc"].ToString()))
            {
                jiaCaiDanText.Append(PrintBlank());
                jiaCaiDanText.Append(GetPrintLine("备注：" + row_order["OrderDesc"]?.ToString(), 0, selRemarkFont));
            }
            // Greetings at position "2" go after the remark and before the optional bottom blank
            // lines.
            SetPositionWelcome(jiaCaiDanText, "2");
            if (param.showBottomBlankLine)
            {
                //打印结尾空行
                jiaCaiDanText.Append(PrintBlank());
                jiaCaiDanText.Append(PrintBlank());
                jiaCaiDanText.Append(PrintBlank());
                jiaCaiDanText.Append(PrintBlank());
                jiaCaiDanText.Append(PrintBlank());
                jiaCaiDanText.Append(PrintBlank());
            }
            // The cut command always ends the ticket, after any bottom blank lines.
            jiaCaiDanText.Append(PrintCutPage());
            return jiaCaiDanText.ToString();
        }

        /// <summary>
        /// 设置菜品的打印文本
        /// </summary>
        /// <param name="jiaCaiDanText">加菜单字符串</param>
        /// <param name="orderZhuoTaiDishRow">加菜单菜品行</param>
        protected override void addDishPrintText(StringBuilder jiaCaiDanText, Dictionary<string, object> orderZhuoTaiDishRow)
        {
            // The printed name is built in layers: DishName, then ",ZuoFaNames" and ",KouWeiNames"
            // when not blank, a "(套)" prefix for packages, a DishStatusDesc prefix plus a space,
            // and a "(n条/只)" suffix for a non-zero DishTZS. For example, name A, ZuoFa x, status S
            // and DishTZS 2 give "S A,x(2条/只)".
            string orderZhuoTaiDishName = orderZhuoTaiDishRow["DishName"].ToString();
            if (!string.IsNullOrEmpty(orderZhuoTaiDishRow["ZuoFaNames"].ToString().Trim()))
            {
                orderZhuoTaiDishName = orderZhuoTaiDishName + "," + orderZhuoTaiDishRow["ZuoFaNames"].ToString().Trim();
            }
            if (!string.IsNullOrEmpty(orderZhuoTaiDishRow["KouWeiNames"].ToString().Trim()))
            {
                orderZhuoTaiDishName = orderZhuoTaiDishName + "," + orderZhuoTaiDishRow["KouWeiNames"].ToString().Trim();
            }
            if (CommonTool.ConvertToBool(orderZhuoTaiDishRow["IsPackage"]))
            {
                orderZhuoTaiDishName = "(套)" + orderZhuoTaiDishName;
            }

            if (!ReferenceEquals(orderZhuoTaiDishRow["DishStatusDesc"], null) && !string.IsNullOrEmpty(orderZhuoTaiDishRow["DishStatusDesc"].ToString().Trim()))
            {
                orderZhuoTaiDishName = orderZhuoTaiDishRow["DishStatusDesc"].ToString() + " " + orderZhuoTaiDishName;
            }
            if (!ReferenceEquals(orderZhuoTaiDishRow["DishTZS"], null) && decimal.Parse(orderZhuoTaiDishRow["DishTZS"].ToString()) != 0)
            {
                orderZhuoTaiDishName = orderZhuoTaiDishName + "(" + orderZhuoTaiDishRow["DishTZS"].ToString() + "条/只)";
            }

            // fontNum is the size code for every row of this dish. With prices it is 1 for big
            // font and 0 otherwise; without prices it is 3 for big font and 1 otherwise.
            int fontNum = (param.showPrice == true ? (param.showBigFontPrint == true? 1:0) : (param.showBigFontPrint == true ? 3 : 1));//显示价格时菜名列宽差值为1
            // The printed quantity includes free portions: 2 ordered plus 1 free shows 3.
            decimal dishSumNum = decimal.Parse(orderZhuoTaiDishRow["DishNum"].ToString()) + decimal.Parse(orderZhuoTaiDishRow["DishZengSongNum"].ToString());
            if (param.showPrice)
            {
                if (!param.showBigFontPrint)
                {
                    fontNum = 0;
                }
                // A name that fits 19 measured columns shares its row with quantity (9), unit
                // price (7) and amount (7), 42 in all. A longer name takes its own line, and the
                // values follow with an empty name column.
                if (GetStrLength(orderZhuoTaiDishName, fontNum) <= 19)
                {
                    // Only the cooking charge is divided by the quantity: price 20, DishZuoFaMoney
                    // 6 and quantity 3 give 20 + 6/3 = 22. A quantity of 0 or less divides by 1.
                    // The amount column is DishTotalMoney as stored.
                    string printline = FixStringLength(orderZhuoTaiDishName, 19, fontNum) + FixLeftStringLength(GetUnitFormatter(dishSumNum, orderZhuoTaiDishRow["UnitName"].ToString()) + orderZhuoTaiDishRow["UnitName"].ToString(), 9, fontNum) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(orderZhuoTaiDishRow["DishPrice"].ToString()) + decimal.Parse(orderZhuoTaiDishRow["DishZuoFaMoney"].ToString()) / (dishSumNum <= 0 ? 1 : dishSumNum)), 7, fontNum) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(orderZhuoTaiDishRow["DishTotalMoney"].ToString())), 7, fontNum);
                    jiaCaiDanText.Append(GetPrintLine(printline, 0, fontNum));
                    // The per-dish memo follows on its own line only when IsHandleDishData() is
                    // true and the row has a non-blank Memo.
                    if (IsHandleDishData() && orderZhuoTaiDishRow.ContainsKey("Memo") && !string.IsNullOrEmpty(orderZhuoTaiDishRow["Memo"].ToString().Trim()))
                    {
                        jiaCaiDanText.Append(GetPrintLine(orderZhuoTaiDishRow["Memo"].ToString().Trim(), 0, fontNum));
                    }
                }
                else
                {
                    jiaCaiDanText.Append(GetPrintLine(orderZhuoTaiDishName, 0, fontNum));
                    string printline = FixStringLength("", 19, fontNum) + FixLeftStringLength(GetUnitFormatter(dishSumNum, orderZhuoTaiDishRow["UnitName"].ToString()) + orderZhuoTaiDishRow["UnitName"].ToString(), 9, fontNum) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(orderZhuoTaiDishRow["DishPrice"].ToString()) + decimal.Parse(orderZhuoTaiDishRow["DishZuoFaMoney"].ToString()) / (dishSumNum <= 0 ? 1 : dishSumNum)), 7, fontNum) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(orderZhuoTaiDishRow["DishTotalMoney"].ToString())), 7, fontNum);
                    jiaCaiDanText.Append(GetPrintLine(printline, 0, fontNum));
                    if (IsHandleDishData() && orderZhuoTaiDishRow.ContainsKey("Memo") && !string.IsNullOrEmpty(orderZhuoTaiDishRow["Memo"].ToString().Trim()))
                    {
                        jiaCaiDanText.Append(GetPrintLine(orderZhuoTaiDishRow["Memo"].ToString().Trim(), 0, fontNum));
                    }
                }
            }
            else
            {
                if (param.showBigFontPrint)
                {
                    fontNum = 3;
                }
                // Without prices, the name column is 30 wide and the quantity column 12, again 42
                // in all, and the same wrap rule applies.
                if (GetStrLength(orderZhuoTaiDishName, fontNum) <= 30)
                {
                    string printline = FixStringLength(orderZhuoTaiDishName, 30, fontNum) + FixLeftStringLength(GetUnitFormatter(dishSumNum, orderZhuoTaiDishRow["UnitName"].ToString()) + orderZhuoTaiDishRow["UnitName"].ToString(), 12, fontNum);
                    jiaCaiDanText.Append(GetPrintLine(printline, 0, fontNum));
                    if (IsHandleDishData() && orderZhuoTaiDishRow.ContainsKey("Memo") && !string.IsNullOrEmpty(orderZhuoTaiDishRow["Memo"].ToString().Trim()))
                    {
                        jiaCaiDanText.Append(GetPrintLine(orderZhuoTaiDishRow["Memo"].ToString().Trim(), 0, fontNum));
                    }
                }
                else
                {
                    jiaCaiDanText.Append(GetPrintLine(orderZhuoTaiDishName, 0, fontNum));
                    string printline = FixStringLength(" ", 30, fontNum) + FixLeftStringLength(GetUnitFormatter(dishSumNum, orderZhuoTaiDishRow["UnitName"].ToString()) + orderZhuoTaiDishRow["UnitName"].ToString(), 12, fontNum);
                    jiaCaiDanText.Append(GetPrintLine(printline, 0, fontNum));
                    if (IsHandleDishData() && orderZhuoTaiDishRow.ContainsKey("Memo") && !string.IsNullOrEmpty(orderZhuoTaiDishRow["Memo"].ToString().Trim()))
                    {
                        jiaCaiDanText.Append(GetPrintLine(orderZhuoTaiDishRow["Memo"].ToString().Trim(), 0, fontNum));
                    }

                }
            }
            string memo6 = "";
            // Memo6 holds comma-separated items. Each non-empty item prints as its own "(配)" line
            // at size 1 whatever fontNum is, so "a,,b" gives two lines.
            if (!ReferenceEquals(orderZhuoTaiDishRow["Memo6"], null) && !string.IsNullOrEmpty(orderZhuoTaiDishRow["Memo6"].ToString().Trim()))
            {
                memo6 = orderZhuoTaiDishRow["Memo6"].ToString().Trim();
            }
            if (!string.IsNullOrEmpty(memo6))
            {
                string[] memo6Array = memo6.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string memo6Temp in memo6Array)
                {
                    jiaCaiDanText.Append(GetPrintLine("(配)" + memo6Temp, 0, 1));
                }
            }
        }

        /// <summary>
        /// 添加套餐菜品文本
        /// </summary>
        /// <param name="jiaCaiDanText">加菜单文本</param>
        /// <param name="orderPackageDishRow">套餐菜品行</param>
        protected override void addPackageDishPrintText(StringBuilder jiaCaiDanText, Dictionary<string, object> orderPackageDishRow)
        {
            // Child names skip ZuoFaNames and KouWeiNames when they are blank or equal to "无".
            // They get a leading "*" and the same DishTZS suffix as ordinary dishes.
            string orderZhuoTaiTCDishName = orderPackageDishRow["DishName"].ToString();
            if (!string.IsNullOrEmpty(orderPackageDishRow["ZuoFaNames"].ToString().Trim()) && orderPackageDishRow["ZuoFaNames"].ToString().Trim() != "无")
            {
                orderZhuoTaiTCDishName = orderZhuoTaiTCDishName + "," + orderPackageDishRow["ZuoFaNames"].ToString().Trim();
            }
            if (!ReferenceEquals(null, orderPackageDishRow["KouWeiNames"]) && !string.IsNullOrEmpty(orderPackageDishRow["KouWeiNames"].ToString().Trim()) && !Equals(orderPackageDishRow["KouWeiNames"].ToString().Trim(), "无"))
            {
                orderZhuoTaiTCDishName = orderZhuoTaiTCDishName + "," + orderPackageDishRow["KouWeiNames"].ToString().Trim();
            }
            orderZhuoTaiTCDishName = "*" + orderZhuoTaiTCDishName;

            if (!ReferenceEquals(orderPackageDishRow["DishTZS"], null) && decimal.Parse(orderPackageDishRow["DishTZS"].ToString()) != 0)
            {
                orderZhuoTaiTCDishName = orderZhuoTaiTCDishName + "(" + orderPackageDishRow["DishTZS"].ToString() + "条/只)";
            }

            // Same size choice as for ordinary dishes, so a package and its children print at the
            // same size.
            int fontNum = param.showPrice ? (param.showBigFontPrint ? 1 : 0) : (param.showBigFontPrint ? 3 : 1);//显示价格时菜名列宽差值为1
            // The width test counts ASCII bytes, which is one per character, and does not use
            // GetStrLength or fontNum, so the 30 limit here is a plain character count.
            int zhengPaidTCDishNameLen = System.Text.Encoding.ASCII.GetBytes(orderZhuoTaiTCDishName).Count();
            // Children always use the 30 + 12 layout without price columns, even when showPrice is
            // on. The quantity is DishNum alone, which Generate may already have multiplied by the
            // package count.
            if (zhengPaidTCDishNameLen <= 30)
            {
                string printline = FixStringLength(orderZhuoTaiTCDishName, 30, fontNum) + FixLeftStringLength(GetUnitFormatter(decimal.Parse(orderPackageDishRow["DishNum"].ToString()), orderPackageDishRow["UnitName"].ToString()) + orderPackageDishRow["UnitName"].ToString(), 12, fontNum);
                jiaCaiDanText.Append(GetPrintLine(printline, 0, fontNum));
                if (IsHandleDishData() && orderPackageDishRow.ContainsKey("Memo") && !string.IsNullOrEmpty(orderPackageDishRow["Memo"].ToString().Trim()))
                {
                    jiaCaiDanText.Append(GetPrintLine(orderPackageDishRow["Memo"].ToString().Trim(), 0, fontNum));
                }
            }
            else
            {
                jiaCaiDanText.Append(GetPrintLine(orderZhuoTaiTCDishName, 0, fontNum));
                string printline = FixStringLength(" ", 30, fontNum) + FixLeftStringLength(GetUnitFormatter(decimal.Parse(orderPackageDishRow["DishNum"].ToString()), orderPackageDishRow["UnitName"].ToString()) + orderPackageDishRow["UnitName"].ToString(), 12, fontNum);
                jiaCaiDanText.Append(GetPrintLine(printline, 0, fontNum));
                if (IsHandleDishData() && orderPackageDishRow.ContainsKey("Memo") && !string.IsNullOrEmpty(orderPackageDishRow["Memo"].ToString().Trim()))
                {
                    jiaCaiDanText.Append(GetPrintLine(orderPackageDishRow["Memo"].ToString().Trim(), 0, fontNum));
                }
            }
            string memo6 = "";
            if (!ReferenceEquals(orderPackageDishRow["Memo6"], null) && !string.IsNullOrEmpty(orderPackageDishRow["Memo6"].ToString().Trim()))
            {
                memo6 = orderPackageDishRow["Memo6"].ToString().Trim();
            }
            if (!string.IsNullOrEmpty(memo6))
            {
                // Same Memo6 handling as for ordinary dishes: one "(配)" line per non-empty
                // comma-separated item.
                string[] memo6Array = memo6.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string memo6Temp in memo6Array)
                {
                    jiaCaiDanText.Append(GetPrintLine("(配)" + memo6Temp, 0, 1));
                }
            }
        }
    }
}
