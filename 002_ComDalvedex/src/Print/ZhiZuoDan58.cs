/*
 * Builds the text of per-dish tickets for 58 mm paper. Each override appends one complete ticket
 * for one ordered dish row to the caller's StringBuilder, running from the title and header
 * through the dish, quantity, notes and table lines to a blank line and a cut command. The four
 * overrides cover a plain dish, a dish inside a package, and split variants of both that take
 * quantity and money from parameters instead of the row. Each one branches on param.selTemplate:
 * with "1" the quantity gets its own line under the dish, optionally with the amount, while any
 * other value moves the amount onto the table line and puts the quantity beside the dish name.
 * Display switches and fonts come from the inherited param object, and showDishPeiCaiFont is
 * written back into it when it is null, so that value persists after the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Com.Dalvedex.Common;
using Com.Dalvedex.Print.Printers;

using System.Data;

namespace Com.Dalvedex.Print
{
    /// <summary>
    /// 制作单打印
    /// </summary>
    public class ZhiZuoDan58 : ZhiZuoDan
    {
        /// <summary>
        /// Parameterless constructor: it leaves setup to the base constructor and then selects the
        /// 58 mm paper type.
        /// </summary>
        public ZhiZuoDan58()
            : base()
        {
            // This assignment runs after the base constructor body, so it replaces whatever paper
            // type the base may have set.
            this.paperType = E_PAPER_TYPE.五十八毫米;
        }

        /// <summary>
        /// Forwards the IDbCommand to the base constructor, then fixes the paper type the same way
        /// the parameterless constructor does.
        /// </summary>
        public ZhiZuoDan58(IDbCommand cmd)
            : base(cmd)
        {
            this.paperType = E_PAPER_TYPE.五十八毫米;
        }

        /// <summary>
        /// Supplies this ticket type's parameter string: the system configuration value stored
        /// under the key ZhiZuoDan, or an empty string when none is stored.
        /// </summary>
        protected override string GetDanJuParam()
        {
            return Settings.GetSystemConfig("ZhiZuoDan", "");
        }

        /// <summary>
        /// 单个菜品
        /// </summary>
        /// <param name="zhiZuoDanText"></param>
        /// <param name="orderDishRow"></param>
        /// <param name="paramDishNum">参数菜品数量</param>
        /// <param name="paramMoney">参数金额</param>
        /// <param name="iszengsong">是否赠送</param>
        /// <param name="dtZengSongDishResonSource">赠菜品原因数据源</param>
        protected override void AddZhiZuoDanText(StringBuilder zhiZuoDanText, Dictionary<string, object> orderDishRow, string zhuoTaiName, string peopleNum, string orderdesc, decimal paramDishNum, decimal paramMoney, bool iszengsong, bool isChaiFen, DataTable dtZengSongDishResonSource, string tmlcName, string ordercode, string strPageNum, string wmArriveTime, string zhuoTaiDesc)
        {
            // Both keys are read with the dictionary indexer, so a row without DishStatusDesc or
            // DishName throws KeyNotFoundException, and a null value fails at ToString. The other
            // keys read below without a ContainsKey check carry the same requirement.
            string dishStatus = orderDishRow["DishStatusDesc"].ToString().Trim();
            string dishName = orderDishRow["DishName"].ToString().Trim();

            // With the alias switch on, DishName2 is appended after a space, so DishName "A" and
            // DishName2 "B" print as "A B". An empty alias still leaves the trailing space. This
            // combined name is used in every dish line of both templates below.
            if (param.showDishAlias)
            {
                dishName = dishName + " " + orderDishRow["DishName2"].ToString().Trim();
            }

            // Template "1" prints the dish line first and the quantity on its own line beneath it,
            // where the amount can follow. Any other template value takes the else branch, which
            // puts the amount on the table line and the quantity on the dish line.
            if (param.selTemplate == "1")
            {
                this.generateDanJuTitleName(zhiZuoDanText);

                // The system setting is read on every call with a default of "0". Only the exact
                // text "1" replaces the separator line with the order index built from the order
                // code.
                if (string.Equals(Settings.GetSystemConfig("IsGenerateOrderCodeForWebOrder", "0"), "1"))
                {
                    zhiZuoDanText.Append(this.GetOrderIndex(ordercode));
                }
                else
                {
                    zhiZuoDanText.Append(this.PrintSeparatedLine());
                }
                // The order number line appears only when showZhangDanHao is set, and it uses
                // fixed arguments rather than a configured font.
                if (param.showZhangDanHao) zhiZuoDanText.Append(DanJu.GetPrintLine("单号：" + ordercode, 0, 0));

                // The timestamp is DateTime.Now at the moment the text is built, not a time taken
                // from the order row, so building the same row again prints a new time.
                zhiZuoDanText.Append(DanJu.GetPrintLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 0, Convert.ToInt32(param.showTimeFont)));
                // The people count has two places. With showPeople on and showPeopleNumBigFont off
                // it follows the sender name; with peopleNum "4" the sender line ends in "
                // 人数：4人". With the big-font switch on, the count moves to the table line below
                // instead.
                zhiZuoDanText.Append(DanJu.GetPrintLine("送单人：" + orderDishRow["SongDanUserName"].ToString().Trim() + (param.showPeople ? (param.showPeopleNumBigFont == false ? "  人数：" + peopleNum + "人" : "") : ""), 0, 0));
                // The table line holds the table name, then " (N人)" when the count uses the big
                // font, then "-" and tmlcName when showTMLC is set and tmlcName is non-empty.
                // Table "A1" with 4 people in big font, tmlcName "X" and showTMLC on reads "A1
                // (4人)-X".
                zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName + (param.showPeople ? (param.showPeopleNumBigFont ? (" (" + peopleNum + "人)") : "") : "") + (String.IsNullOrEmpty(tmlcName) ? "" : (param.showTMLC ? "-" + tmlcName : "")), 1, Convert.ToInt32(param.showZhuoTaiFont)));
                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 1));

                String strMenufa = String.Empty;
                // ZuoFaNames and KouWeiNames are merged into one bracketed note. A value counts
                // only when it is non-null, not blank after trimming, and not "无". ZuoFaNames "蒸"
                // with KouWeiNames "辣" gives "(蒸 辣)", only one of them gives "(蒸)", and neither
                // leaves the note empty.
                if (object.Equals(null, orderDishRow["ZuoFaNames"]) == false && orderDishRow["ZuoFaNames"].ToString().Trim() != "" && orderDishRow["ZuoFaNames"].ToString().Trim() != "无")
                {
                    strMenufa += orderDishRow["ZuoFaNames"].ToString().Trim();
                }
                if (object.Equals(null, orderDishRow["KouWeiNames"]) == false && orderDishRow["KouWeiNames"].ToString().Trim() != "" && orderDishRow["KouWeiNames"].ToString().Trim() != "无")
                {
                    if (strMenufa != "")
                    {
                        strMenufa += " " + orderDishRow["KouWeiNames"].ToString().Trim();
                    }
                    else
                    {
                        strMenufa += orderDishRow["KouWeiNames"].ToString().Trim();
                    }
                }

                if (String.IsNullOrEmpty(strMenufa) == false)
                {
                    strMenufa = "(" + strMenufa + ")";
                }


                // With showNewLineForKWZF the bracketed note goes on its own line after the dish
                // name. Otherwise it is joined directly to the name with no space, as in "A(蒸 辣)".
                if (param.showNewLineForKWZF)
                {
                    // The prefix depends on two switches. With showChuCaiWay on, a non-empty
                    // DishStatusDesc is printed before the name, and an empty one becomes "即 "
                    // only if showJiForDish is also on. With showChuCaiWay off, the bare name is
                    // printed whatever the status.
                    zhiZuoDanText.Append(DanJu.GetPrintLine(param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " " + dishName : param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 " + dishName : dishName, 0, Convert.ToInt32(param.showDishFont)));
                    zhiZuoDanText.Append(DanJu.GetPrintLine(strMenufa, 0, Convert.ToInt32(param.showDishFont)));
                }
                else
                {
                    zhiZuoDanText.Append(DanJu.GetPrintLine(param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " " + dishName + strMenufa : param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 " + dishName + strMenufa : dishName + strMenufa, 0, Convert.ToInt32(param.showDishFont)));
                }

                // Memo6 is optional: it is guarded by ContainsKey, unlike most other keys, and a
                // null or blank value prints nothing.
                if (orderDishRow.ContainsKey("Memo6") && object.Equals(orderDishRow["Memo6"], null) == false && string.IsNullOrEmpty(orderDishRow["Memo6"].ToString().Trim()) == false)
                {
                    // This writes to the shared param object: a null showDishPeiCaiFont is
                    // replaced by showDishFont and stays set on param afterwards. The int.Parse
                    // below then needs the font value to be integer text, or it throws
                    // FormatException.
                    param.showDishPeiCaiFont = param.showDishPeiCaiFont == null ? param.showDishFont : param.showDishPeiCaiFont;
                    string peicai = orderDishRow["Memo6"].ToString().Trim();
                    if (string.IsNullOrEmpty(peicai) == false)
                    {
                        // Memo6 is treated as a comma-separated list with empty pieces dropped, so
                        // "x,,y" prints two lines, " (配)x" and " (配)y". Pieces are not trimmed, so
                        // "x, y" keeps the space before y.
                        string[] temp = peicai.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string t in temp)
                        {
                            zhiZuoDanText.Append(DanJu.GetPrintLine(" (配)" + t, 0, int.Parse(param.showDishPeiCaiFont)));
                        }
                    }

                }

                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 1));



                // The quantity text is built one of two ways: split rows show the passed-in
                // paramDishNum, while whole rows rebuild the count from the row's own DishNum and
                // DishZengSongNum.
                string strNum = string.Empty;
                string strPrice = string.Empty;
                if (isChaiFen)
                {
                    // In the split case the row counts are ignored. paramDishNum is formatted by
                    // GetUnitFormatter with the unit name and follows "(赠)" when iszengsong is
                    // set, giving "数量:(赠)", then the number, then the unit. paramMoney is kept as
                    // passed.
                    strNum = "数量:" + (iszengsong ? "(赠)" : "") + GetUnitFormatter(paramDishNum, orderDishRow["UnitName"].ToString().Trim()) + orderDishRow["UnitName"].ToString().Trim();
                }
                else
                {
                    // The gift part shows only when DishZengSongNum is above zero and
                    // showZengSongNum is on. With DishNum 2 and DishZengSongNum 1, the suffix is
                    // "(含赠" plus the formatted 1 plus ")". Both fields must parse as decimals or
                    // decimal.Parse throws.
                    string zengSongStr = decimal.Parse(orderDishRow["DishZengSongNum"].ToString()) > 0 ? "(含赠" + GetUnitFormatter(decimal.Parse(orderDishRow["DishZengSongNum"].ToString()), orderDishRow["UnitName"].ToString().Trim()) + ")" : "";
                    if (!param.showZengSongNum)
                    {
                        zengSongStr = "";
                    }

                    // The displayed total is DishNum plus DishZengSongNum, so the example above
                    // shows the formatted 3, then the gift suffix, then the unit. The paid portion
                    // is not printed on its own.
                    strNum = "数量:" + GetUnitFormatter(decimal.Parse(orderDishRow["DishNum"].ToString()) + decimal.Parse(orderDishRow["DishZengSongNum"].ToString()), orderDishRow["UnitName"].ToString().Trim()) + zengSongStr + orderDishRow["UnitName"].ToString().Trim();
                    // For whole rows the amount printed below comes from DishPaidMoney and
                    // overrides whatever paramMoney was passed.
                    paramMoney = decimal.Parse(orderDishRow["DishPaidMoney"].ToString());
                }

                // With LianTaiNum 3 the quantity text gains the suffix "×3席". The number in front
                // of it is not multiplied.
                if (this.LianTaiNum > 1)
                {
                    strNum += "×" + LianTaiNum + "席";
                }


                // The amount is wrapped by GetAnotherPrintCmd with the dish-number font and later
                // appended to the quantity text on the same line. It stays empty when
                // showZhiZuoDanPrice is off.
                if (param.showZhiZuoDanPrice) strPrice = GetAnotherPrintCmd(" 金额:" + Formatter.DecimalFormatter(paramMoney), 0, Convert.ToInt32(param.showDishNumFont));

                //含条或只数
                string strContainTZS = "";
                // DishTZS is read without ContainsKey, and a non-null value must parse as a
                // decimal. A DBNull value turns into empty text and makes decimal.Parse throw.
                // Zero counts as no value, so "0" adds nothing.
                if (!object.Equals(orderDishRow["DishTZS"], null) &&
                    decimal.Parse(orderDishRow["DishTZS"].ToString()) != 0)
                {
                    strContainTZS = GetAnotherPrintCmd("(" + orderDishRow["DishTZS"].ToString() + "条/只)", 0, Convert.ToInt32(param.showDishNumFont));
                }

                // Exactly one quantity line is written: the quantity alone, the quantity with the
                // amount, or, when a DishTZS count exists, the quantity with that count instead of
                // the amount. A non-zero DishTZS therefore keeps the amount off the ticket in this
                // template.
                if (String.IsNullOrEmpty(strContainTZS))
                {
                    if (String.IsNullOrEmpty(strPrice))
                    {
                        zhiZuoDanText.Append(DanJu.GetPrintLine(strNum, 1, Convert.ToInt32(param.showDishNumFont)));
                    }
                    else
                    {
                        zhiZuoDanText.Append(DanJu.GetPrintLine(strNum + strPrice, 0, Convert.ToInt32(param.showDishNumFont)));
                    }
                }
                else
                {
                    zhiZuoDanText.Append(DanJu.GetPrintLine(strNum + strContainTZS, 0, Convert.ToInt32(param.showDishNumFont)));

                }

                // The order-level note is printed only when it is non-empty. It comes after a
                // blank line, is passed through RemoveNewlineSymbol and uses the dish font.
                if (!String.IsNullOrEmpty(orderdesc))
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("备注:" + this.RemoveNewlineSymbol(orderdesc), 0, Convert.ToInt32(param.showDishFont)));
                }

                if (!String.IsNullOrEmpty(zhuoTaiDesc))
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("桌台备注:" + this.RemoveNewlineSymbol(zhuoTaiDesc), 0, Convert.ToInt32(param.showDishFont)));
                }

                //添加赠菜品原因
                this.GetZhiZuoDanDishZengSongResonPrintText(zhiZuoDanText, dtZengSongDishResonSource, orderDishRow["UID"].ToString(), Convert.ToInt32(param.showDishFont), param.showZengSongReson);

                // showBottomZhuoTai repeats the table name at the foot, followed by a space and
                // strPageNum when showPageNum is set. Without it, the page number, if enabled, is
                // printed alone in the table font.
                if (param.showBottomZhuoTai)
                {
                    string pagenumdesc = param.showPageNum ? " " + strPageNum : "";
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName + pagenumdesc, 1, Convert.ToInt32(param.showZhuoTaiFont)));
                }
                else
                {
                    if (param.showPageNum)
                    {
                        zhiZuoDanText.Append(this.PrintBlank());
                        zhiZuoDanText.Append(DanJu.GetPrintLine(strPageNum, 1, Convert.ToInt32(param.showZhuoTaiFont)));
                    }
                }

                // The arrival block needs a non-empty wmArriveTime. Its label and value go on two
                // lines with a fixed third argument of 3 instead of a configured font.
                if (wmArriveTime != "")
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("预计送达时间:", 0, 3));
                    zhiZuoDanText.Append(DanJu.GetPrintLine(wmArriveTime, 0, 3));
                }

                // HuaCaiNum is appended raw, tagged with the literal [tiaoma] prefix and ending in
                // CRLF, bypassing DanJu.GetPrintLine. It is skipped when showZhiZuoDanHuaDanHao is
                // off or the value is null or blank.
                if (param.showZhiZuoDanHuaDanHao && object.Equals(null, orderDishRow["HuaCaiNum"]) == false && string.IsNullOrEmpty(orderDishRow["HuaCaiNum"].ToString().Trim()) == false)
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append("[tiaoma]" + orderDishRow["HuaCaiNum"].ToString().Trim() + "\r\n");
                }


                // Every path in all four methods ends with a blank line and PrintCutPage, so each
                // call produces one separately cut ticket for one dish row.
                zhiZuoDanText.Append(this.PrintBlank());
                zhiZuoDanText.Append(this.PrintCutPage());
            }
            else
            {
                // In this template the amount is worked out first because it is printed on the
                // table line near the top. Whole rows use DishPaidMoney, split rows use
                // paramMoney, and with showZhiZuoDanPrice off it stays empty.
                string strPrice = string.Empty;
                {
                    if (param.showZhiZuoDanPrice && isChaiFen == false)
                    {
                        strPrice = " 金额:" + Formatter.DecimalFormatter(decimal.Parse(orderDishRow["DishPaidMoney"].ToString()));
                    }
                    else
                    {
                        if (param.showZhiZuoDanPrice & isChaiFen)
                            strPrice = " 金额:" + Formatter.DecimalFormatter(paramMoney);
                    }
                }
                this.generateDanJuTitleName(zhiZuoDanText);
                if (string.Equals(Settings.GetSystemConfig("IsGenerateOrderCodeForWebOrder", "0"), "1"))
                {
                    zhiZuoDanText.Append(this.GetOrderIndex(ordercode));
                }
                else
                {
                    zhiZuoDanText.Append(this.PrintSeparatedLine());
                }
                if (param.showZhangDanHao) zhiZuoDanText.Append(DanJu.GetPrintLine("单号：" + ordercode, 0, 0));

                // Time and sender share one line: the time uses the time font, and the sender
                // part, built by GetAnotherPrintCmd with fixed arguments, is appended to it. The
                // people count follows the same placement rule as in template "1".
                zhiZuoDanText.Append(DanJu.GetPrintLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + GetAnotherPrintCmd(" 送单人：" + orderDishRow["SongDanUserName"].ToString().Trim() + (param.showPeople ? (param.showPeopleNumBigFont == false ? "  人数：" + peopleNum + "人" : "") : ""), 0, 0), 0, Convert.ToInt32(param.showTimeFont)));
                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 0));
                // This is the same table text as in template "1", followed directly by the amount
                // computed above, for example "A1 (4人) 金额:" plus the formatted amount.
                zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName + (param.showPeople ? (param.showPeopleNumBigFont ? (" (" + peopleNum + "人)") : "") : "") + (String.IsNullOrEmpty(tmlcName) ? "" : (param.showTMLC ? "-" + tmlcName : "")) + strPrice, 0, Convert.ToInt32(param.showZhuoTaiFont)));
                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 0));

                String strMenufa = String.Empty;
                if (object.Equals(null, orderDishRow["ZuoFaNames"]) == false && orderDishRow["ZuoFaNames"].ToString().Trim() != "" && orderDishRow["ZuoFaNames"].ToString().Trim() != "无")
                {
                    strMenufa += orderDishRow["ZuoFaNames"].ToString().Trim();
                }
                if (object.Equals(null, orderDishRow["KouWeiNames"]) == false && orderDishRow["KouWeiNames"].ToString().Trim() != "" && orderDishRow["KouWeiNames"].ToString().Trim() != "无")
                {
                    if (strMenufa != "")
                    {
                        strMenufa += " " + orderDishRow["KouWeiNames"].ToString().Trim();
                    }
                    else
                    {
                        strMenufa += orderDishRow["KouWeiNames"].ToString().Trim();
                    }
                }

                if (String.IsNullOrEmpty(strMenufa) == false)
                {
                    strMenufa = "(" + strMenufa + ")";
                }

                // Unlike template "1", the whole-row quantity here is only the total of DishNum
                // plus DishZengSongNum, with no "(含赠…)" breakdown. No amount is added to it,
                // because the amount already went on the table line.
                string strNum = string.Empty;
                strPrice = string.Empty;
                if (isChaiFen)
                {
                    strNum = "数量:" + (iszengsong ? "(赠)" : "") + GetUnitFormatter(paramDishNum, orderDishRow["UnitName"].ToString().Trim()) + orderDishRow["UnitName"].ToString().Trim();
                }
                else
                {
                    strNum = "数量:" + GetUnitFormatter(decimal.Parse(orderDishRow["DishNum"].ToString()) + decimal.Parse(orderDishRow["DishZengSongNum"].ToString()), orderDishRow["UnitName"].ToString().Trim()) + orderDishRow["UnitName"].ToString().Trim();
                }
                if (this.LianTaiNum > 1)
                {
                    strNum += "×" + LianTaiNum + "席";
                }

                //含条或只数
                string strContainTZS = "";
                if (!object.Equals(orderDishRow["DishTZS"], null) &&
                    decimal.Parse(orderDishRow["DishTZS"].ToString()) != 0)
                {
                    // Here the count is wrapped with the dish font rather than the dish-number
                    // font, to match the dish line it is appended to.
                    strContainTZS = GetAnotherPrintCmd("(" + orderDishRow["DishTZS"].ToString() + "条/只)", 0, Convert.ToInt32(param.showDishFont));
                }


                strNum += strContainTZS;
                if (isChaiFen)
                {
                    strNum = (iszengsong ? "(赠)" : "") + strNum;
                }

                // Dish name, bracketed note and quantity share one line unless showNewLineForKWZF
                // moves the note to the next line. The quantity is set off by a space, for example
                // "A(蒸) 数量:" plus the number and unit.
                if (param.showNewLineForKWZF)
                {
                    zhiZuoDanText.Append(DanJu.GetPrintLine(param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " " + dishName + " " + strNum : param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 " + dishName + " " + strNum : dishName + " " + strNum, 0, Convert.ToInt32(param.showDishFont)));
                    zhiZuoDanText.Append(DanJu.GetPrintLine(strMenufa, 0, Convert.ToInt32(param.showDishFont)));
                }
                else
                {
                    zhiZuoDanText.Append(DanJu.GetPrintLine(param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " " + dishName + strMenufa + " " + strNum : param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 " + dishName + strMenufa + " " + strNum : dishName + strMenufa + " " + strNum, 0, Convert.ToInt32(param.showDishFont)));
                }
                // In this template the Memo6 lines follow the combined dish line directly, with no
                // spacer line before or after them.
                if (orderDishRow.ContainsKey("Memo6") && object.Equals(orderDishRow["Memo6"], null) == false && string.IsNullOrEmpty(orderDishRow["Memo6"].ToString().Trim()) == false)
                {
                    param.showDishPeiCaiFont = param.showDishPeiCaiFont == null ? param.showDishFont : param.showDishPeiCaiFont;
                    string peicai = orderDishRow["Memo6"].ToString().Trim();
                    if (string.IsNullOrEmpty(peicai) == false)
                    {
                        string[] temp = peicai.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string t in temp)
                        {
                            zhiZuoDanText.Append(DanJu.GetPrintLine(" (配)" + t, 0, int.Parse(param.showDishPeiCaiFont)));
                        }
                    }

                }
                // The notes follow the same rules as in template "1": each is printed only when
                // non-empty, after a blank line, in the dish font.
                if (!String.IsNullOrEmpty(orderdesc))
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("备注:" + this.RemoveNewlineSymbol(orderdesc), 0, Convert.ToInt32(param.showDishFont)));
                }

                if (!String.IsNullOrEmpty(zhuoTaiDesc))
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("桌台备注:" + this.RemoveNewlineSymbol(zhuoTaiDesc), 0, Convert.ToInt32(param.showDishFont)));
                }

                //添加赠菜品原因
                this.GetZhiZuoDanDishZengSongResonPrintText(zhiZuoDanText, dtZengSongDishResonSource, orderDishRow["UID"].ToString(), Convert.ToInt32(param.showDishFont),param.showZengSongReson);
                // The foot of the ticket (table name, page number, arrival time, [tiaoma] line and
                // cut) is laid out exactly as in template "1".
                if (param.showBottomZhuoTai)
                {
                    string pagenumdesc = param.showPageNum ? " " + strPageNum : "";
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName + pagenumdesc, 1, Convert.ToInt32(param.showZhuoTaiFont)));
                }
                else
                {
                    if (param.showPageNum)
                    {
                        zhiZuoDanText.Append(this.PrintBlank());
                        zhiZuoDanText.Append(DanJu.GetPrintLine(strPageNum, 1, Convert.ToInt32(param.showZhuoTaiFont)));
                    }
                }
                if (wmArriveTime != "")
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("预计送达时间:", 0, 3));
                    zhiZuoDanText.Append(DanJu.GetPrintLine(wmArriveTime, 0, 3));
                }

                if (param.showZhiZuoDanHuaDanHao && object.Equals(null, orderDishRow["HuaCaiNum"]) == false && string.IsNullOrEmpty(orderDishRow["HuaCaiNum"].ToString().Trim()) == false)
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append("[tiaoma]" + orderDishRow["HuaCaiNum"].ToString().Trim() + "\r\n");
                }


                zhiZuoDanText.Append(this.PrintBlank());
                zhiZuoDanText.Append(this.PrintCutPage());
            }
        }

        /// <summary>
        /// 套菜
        /// </summary>
        /// <param name="zhiZuoDanText"></param>
        /// <param name="orderPackageDishRow"></param>
        /// <param name="packageDishInfo"></param>
        /// <param name="paramMoney">只做参考，一定要传{DishPaidMoney}这个值</param>
        /// <param name="isChaiFen">是否为拆分情况</param>
        /// <param name="dtZengSongDishResonSource">赠菜品原因数据源</param>
        protected override void AddZhiZuoDanTaoCanText(StringBuilder zhiZuoDanText, Dictionary<string, object> orderPackageDishRow, string zhuoTaiName, string peopleNum, Dictionary<string, object> packageDishInfo, string orderdesc, decimal paramDishNum, decimal paramMoney, bool iszengsong, bool isChaiFen, DataTable dtZengSongDishResonSource, string tmlcName, string ordercode, string strPageNum, string wmArriveTime, string zhuoTaiDesc)
        {
            // The key requirements are the same as in the single-dish method. orderPackageDishRow
            // supplies the dish lines, and packageDishInfo supplies the package line through its
            // DishName, DishNum, DishZengSongNum and UnitName.
            string dishStatus = orderPackageDishRow["DishStatusDesc"].ToString().Trim();
            string dishName = orderPackageDishRow["DishName"].ToString().Trim();

            if (param.showDishAlias)
            {
                dishName = dishName + " " + orderPackageDishRow["DishName2"].ToString().Trim();
            }
            if (param.selTemplate == "1")
            {
                this.generateDanJuTitleName(zhiZuoDanText);

                if (string.Equals(Settings.GetSystemConfig("IsGenerateOrderCodeForWebOrder", "0"), "1"))
                {
                    zhiZuoDanText.Append(this.GetOrderIndex(ordercode));
                }
                else
                {
                    zhiZuoDanText.Append(this.PrintSeparatedLine());
                }
                if (param.showZhangDanHao) zhiZuoDanText.Append(DanJu.GetPrintLine("单号：" + ordercode, 0, 0));

                zhiZuoDanText.Append(DanJu.GetPrintLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 0, Convert.ToInt32(param.showTimeFont)));

                zhiZuoDanText.Append(DanJu.GetPrintLine("送单人：" + orderPackageDishRow["SongDanUserName"].ToString().Trim() + (param.showPeople ? (param.showPeopleNumBigFont == false ? "  人数：" + peopleNum + "人" : "") : ""), 0, 0));

                zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName + (param.showPeople ? (param.showPeopleNumBigFont ? (" (" + peopleNum + "人)") : "") : "") + (String.IsNullOrEmpty(tmlcName) ? "" : (param.showTMLC ? "-" + tmlcName : "")), 1, Convert.ToInt32(param.showZhuoTaiFont)));
                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 1));

                #region 菜品打印之前的准备工作
                String strMenufa = String.Empty;
                // ZuoFaNames has no null check in this method, so the key must exist with a
                // non-null value; KouWeiNames keeps its null check. The merge and the "无"
                // exclusion work as in the single-dish method.
                if (orderPackageDishRow["ZuoFaNames"].ToString().Trim() != "" && orderPackageDishRow["ZuoFaNames"].ToString().Trim() != "无")
                {
                    strMenufa += orderPackageDishRow["ZuoFaNames"].ToString().Trim();
                }
                if (object.Equals(null, orderPackageDishRow["KouWeiNames"]) == false && string.IsNullOrEmpty(orderPackageDishRow["KouWeiNames"].ToString().Trim()) == false && object.Equals(orderPackageDishRow["KouWeiNames"].ToString().Trim(), "无") == false)
                {
                    if (strMenufa != "")
                    {
                        strMenufa += " " + orderPackageDishRow["KouWeiNames"].ToString().Trim();
                    }
                    else
                    {
                        strMenufa += orderPackageDishRow["KouWeiNames"].ToString().Trim();
                    }
                }

                if (String.IsNullOrEmpty(strMenufa) == false)
                {
                    strMenufa = "(" + strMenufa + ")";
                }


                if (param.showNewLineForKWZF)
                {
                    // Package dishes carry a "(套)" marker directly before the name, after any
                    // status or "即 " prefix, for example "即 (套)A".
                    zhiZuoDanText.Append(DanJu.GetPrintLine(param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " (套)" + dishName : param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 (套)" + dishName : "(套)" + dishName, 0, Convert.ToInt32(param.showDishFont)));
                    zhiZuoDanText.Append(DanJu.GetPrintLine(strMenufa, 0, Convert.ToInt32(param.showDishFont)));
                }
                else
                {
                    zhiZuoDanText.Append(DanJu.GetPrintLine(param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " (套)" + dishName + strMenufa : param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 (套)" + dishName + strMenufa : "(套)" + dishName + strMenufa, 0, Convert.ToInt32(param.showDishFont)));
                }

                if (orderPackageDishRow.ContainsKey("Memo6") && object.Equals(orderPackageDishRow["Memo6"], null) == false && string.IsNullOrEmpty(orderPackageDishRow["Memo6"].ToString().Trim()) == false)
                {
                    param.showDishPeiCaiFont = param.showDishPeiCaiFont == null ? param.showDishFont : param.showDishPeiCaiFont;
                    string peicai = orderPackageDishRow["Memo6"].ToString().Trim();
                    if (string.IsNullOrEmpty(peicai) == false)
                    {
                        string[] temp = peicai.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string t in temp)
                        {
                            zhiZuoDanText.Append(DanJu.GetPrintLine(" (配)" + t, 0, int.Parse(param.showDishPeiCaiFont)));
                        }
                    }

                }

                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 1));

                //菜品价格、份数
                string strNum = string.Empty;
                string strPrice = string.Empty;

                // Split package dishes show paramDishNum as given. The package count is not
                // multiplied in.
                if (isChaiFen)
                {
                    //拆分菜品
                    strNum = "数量:" + (iszengsong ? "(赠)" : "") + GetUnitFormatter(paramDishNum, orderPackageDishRow["UnitName"].ToString().Trim()) + orderPackageDishRow["UnitName"].ToString().Trim();
                }
                else
                {
                    // For whole rows the count is scaled by the package count: (row DishNum + row
                    // DishZengSongNum) × (package DishNum + package DishZengSongNum). A row of 2
                    // plus 1 gifted, inside a package ordered 3 plus 1 gifted, gives 3 × 4 = 12.
                    decimal sumNum = (decimal.Parse(orderPackageDishRow["DishNum"].ToString()) + decimal.Parse(orderPackageDishRow["DishZengSongNum"].ToString())) * (decimal.Parse(packageDishInfo["DishNum"].ToString()) + decimal.Parse(packageDishInfo["DishZengSongNum"].ToString()));
                    // The gifted share is row gift × package DishNum plus row total × package
                    // gift. With the numbers above that is 1 × 3 + 3 × 1 = 6, leaving 2 × 3 = 6
                    // paid out of 12. It shows when either gift field is above zero.
                    string zengSongStr = decimal.Parse(orderPackageDishRow["DishZengSongNum"].ToString()) > 0 || decimal.Parse(packageDishInfo["DishZengSongNum"].ToString()) > 0 ? "(含赠" + GetUnitFormatter(decimal.Parse(orderPackageDishRow["DishZengSongNum"].ToString()) * decimal.Parse(packageDishInfo["DishNum"].ToString()) + (decimal.Parse(orderPackageDishRow["DishNum"].ToString()) + decimal.Parse(orderPackageDishRow["DishZengSongNum"].ToString())) * decimal.Parse(packageDishInfo["DishZengSongNum"].ToString()), orderPackageDishRow["UnitName"].ToString().Trim()) + ")" : "";
                    if (!param.showZengSongNum)
                    {
                        zengSongStr = "";
                    }

                    //恢复套餐菜的数量数量:套餐菜数量+套菜赠送套餐菜的数量
                    strNum = "数量:" + GetUnitFormatter(sumNum, orderPackageDishRow["UnitName"].ToString().Trim()) + zengSongStr + orderPackageDishRow["UnitName"].ToString().Trim();

                    // As with single dishes, the whole-row amount comes from the row's
                    // DishPaidMoney rather than the passed paramMoney.
                    paramMoney = decimal.Parse(orderPackageDishRow["DishPaidMoney"].ToString());
                }

                if (this.LianTaiNum > 1)
                {
                    strNum += "×" + LianTaiNum + "席";
                }

                // When showZhiZuoDanPrice is on, the amount is prepared for appending to the
                // quantity line, using the dish-number font.
                if (param.showZhiZuoDanPrice) strPrice = GetAnotherPrintCmd(" 金额:" + Formatter.DecimalFormatter(paramMoney), 0, Convert.ToInt32(param.showDishNumFont));

                //含条或只数
                string strContainTZS = "";
                if (!object.Equals(orderPackageDishRow["DishTZS"], null) &&
                    decimal.Parse(orderPackageDishRow["DishTZS"].ToString()) != 0)
                {
                    // The count here is wrapped with a fixed third argument of 2, not a configured
                    // font.
                    strContainTZS = GetAnotherPrintCmd("(" + orderPackageDishRow["DishTZS"].ToString() + "条/只)", 0, 2);
                }

                // This is the same one-line choice as for single dishes: the quantity alone, with
                // the amount, or with the DishTZS count in place of the amount.
                if (String.IsNullOrEmpty(strContainTZS))
                {
                    if (String.IsNullOrEmpty(strPrice))
                    {
                        zhiZuoDanText.Append(DanJu.GetPrintLine(strNum, 1, Convert.ToInt32(param.showDishNumFont)));
                    }
                    else
                    {
                        zhiZuoDanText.Append(DanJu.GetPrintLine(strNum + strPrice, 0, Convert.ToInt32(param.showDishNumFont)));
                    }
                }
                else
                {
                    zhiZuoDanText.Append(DanJu.GetPrintLine(strNum + strContainTZS, 0, Convert.ToInt32(param.showDishNumFont)));

                }
                #endregion

                zhiZuoDanText.Append(this.PrintBlank());
                // The package line names the package in 【】 and shows its total, package DishNum
                // plus DishZengSongNum, with its unit. A package "S" ordered 3 with 1 gifted in
                // unit 份 gives "套餐【S】", the formatted 4, then "份". No LianTaiNum suffix is added
                // in this template.
                zhiZuoDanText.Append(DanJu.GetPrintLine("套餐【" + packageDishInfo["DishName"].ToString() + "】" + GetUnitFormatter(decimal.Parse(packageDishInfo["DishNum"].ToString()) + decimal.Parse(packageDishInfo["DishZengSongNum"].ToString()), packageDishInfo["UnitName"].ToString()) + packageDishInfo["UnitName"].ToString(), 0, 1));

                if (!String.IsNullOrEmpty(orderdesc))
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("备注:" + this.RemoveNewlineSymbol(orderdesc), 0, Convert.ToInt32(param.showDishFont)));
                }

                // After the notes, the gift-reason lookup for package dishes is keyed by
                // OrderZhuoTaiDishID, where the single-dish method uses UID.
                if (!String.IsNullOrEmpty(zhuoTaiDesc))
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("桌台备注:" + this.RemoveNewlineSymbol(zhuoTaiDesc), 0, Convert.ToInt32(param.showDishFont)));
                }

                //添加赠菜品原因
                this.GetZhiZuoDanDishZengSongResonPrintText(zhiZuoDanText, dtZengSongDishResonSource, orderPackageDishRow["OrderZhuoTaiDishID"].ToString(), Convert.ToInt32(param.showDishFont), param.showZengSongReson);

                if (param.showBottomZhuoTai)
                {
                    string pagenumdesc = param.showPageNum ? " " + strPageNum : "";
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName + pagenumdesc, 1, Convert.ToInt32(param.showZhuoTaiFont)));
                }
                else
                {
                    if (param.showPageNum)
                    {
                        zhiZuoDanText.Append(this.PrintBlank());
                        zhiZuoDanText.Append(DanJu.GetPrintLine(strPageNum, 1, Convert.ToInt32(param.showZhuoTaiFont)));
                    }
                }

                if (wmArriveTime != "")
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("预计送达时间:", 0, 3));
                    zhiZuoDanText.Append(DanJu.GetPrintLine(wmArriveTime, 0, 3));
                }

                if (param.showZhiZuoDanHuaDanHao && object.Equals(null, orderPackageDishRow["HuaCaiNum"]) == false && string.IsNullOrEmpty(orderPackageDishRow["HuaCaiNum"].ToString().Trim()) == false)
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append("[tiaoma]" + orderPackageDishRow["HuaCaiNum"].ToString().Trim() + "\r\n");
                }


                zhiZuoDanText.Append(this.PrintBlank());
                zhiZuoDanText.Append(this.PrintCutPage());
            }
            else
            {
                // For templates other than "1", the amount is again worked out first for the table
                // line: whole rows use DishPaidMoney and split rows use paramMoney.
                string strPrice = string.Empty;
                {
                    if (param.showZhiZuoDanPrice && isChaiFen == false)
                    {
                        strPrice = " 金额:" + Formatter.DecimalFormatter(decimal.Parse(orderPackageDishRow["DishPaidMoney"].ToString()));
                    }
                    else
                    {
                        if (param.showZhiZuoDanPrice && isChaiFen)
                            strPrice = " 金额:" + Formatter.DecimalFormatter(paramMoney);
                    }
                }

                this.generateDanJuTitleName(zhiZuoDanText);
                // When the web-order code option is "1", the order index takes the place of the
                // separator line.
                if (string.Equals(Settings.GetSystemConfig("IsGenerateOrderCodeForWebOrder", "0"), "1"))
                {
                    zhiZuoDanText.Append(this.GetOrderIndex(ordercode));
                }
                else
                {
                    zhiZuoDanText.Append(this.PrintSeparatedLine());
                }
                if (param.showZhangDanHao) zhiZuoDanText.Append(DanJu.GetPrintLine("单号：" + ordercode, 0, 0));

                zhiZuoDanText.Append(DanJu.GetPrintLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + GetAnotherPrintCmd(" 送单人：" + orderPackageDishRow["SongDanUserName"].ToString().Trim() + (param.showPeople ? (param.showPeopleNumBigFont == false ? "  人数：" + peopleNum + "人" : "") : ""), 0, 0), 0, Convert.ToInt32(param.showTimeFont)));

                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 0));
                zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName + (param.showPeople ? (param.showPeopleNumBigFont ? (" (" + peopleNum + "人)") : "") : "") + (String.IsNullOrEmpty(tmlcName) ? "" : (param.showTMLC ? "-" + tmlcName : "")) + strPrice, 0, Convert.ToInt32(param.showZhuoTaiFont)));
                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 0));

                #region 菜品打印之前的准备工作
                String strMenufa = String.Empty;
                // ZuoFaNames must be present and non-null here as well, and the merge follows the
                // same rules.
                if (orderPackageDishRow["ZuoFaNames"].ToString().Trim() != "" && orderPackageDishRow["ZuoFaNames"].ToString().Trim() != "无")
                {
                    strMenufa += orderPackageDishRow["ZuoFaNames"].ToString().Trim();
                }
                if (object.Equals(null, orderPackageDishRow["KouWeiNames"]) == false && string.IsNullOrEmpty(orderPackageDishRow["KouWeiNames"].ToString().Trim()) == false && object.Equals(orderPackageDishRow["KouWeiNames"].ToString().Trim(), "无") == false)
                {
                    if (strMenufa != "")
                    {
                        strMenufa += " " + orderPackageDishRow["KouWeiNames"].ToString().Trim();
                    }
                    else
                    {
                        strMenufa += orderPackageDishRow["KouWeiNames"].ToString().Trim();
                    }
                }

                if (String.IsNullOrEmpty(strMenufa) == false)
                {
                    strMenufa = "(" + strMenufa + ")";
                }

                //菜品价格、份数
                string strNum = string.Empty;
                strPrice = string.Empty;
                // This template formats counts with Formatter.DecimalFormatter instead of
                // GetUnitFormatter and drops the "数量:" label. A split dish therefore shows just
                // the formatted paramDishNum followed by the unit.
                if (isChaiFen)
                {
                    //拆分菜品
                    strNum = Com.Dalvedex.Common.Formatter.DecimalFormatter(paramDishNum) + orderPackageDishRow["UnitName"].ToString().Trim();
                }
                else
                {
                    // The scaled total and gifted share are the same as in template "1": with the
                    // earlier numbers, 12 in all with 6 gifted.
                    decimal sumNum = (decimal.Parse(orderPackageDishRow["DishNum"].ToString()) + decimal.Parse(orderPackageDishRow["DishZengSongNum"].ToString())) * (decimal.Parse(packageDishInfo["DishNum"].ToString()) + decimal.Parse(packageDishInfo["DishZengSongNum"].ToString()));
                    string zengSongStr = decimal.Parse(orderPackageDishRow["DishZengSongNum"].ToString()) > 0 || decimal.Parse(packageDishInfo["DishZengSongNum"].ToString()) > 0 ? "(含赠" + GetUnitFormatter(decimal.Parse(orderPackageDishRow["DishZengSongNum"].ToString()) * decimal.Parse(packageDishInfo["DishNum"].ToString()) + (decimal.Parse(orderPackageDishRow["DishNum"].ToString()) + decimal.Parse(orderPackageDishRow["DishZengSongNum"].ToString())) * decimal.Parse(packageDishInfo["DishZengSongNum"].ToString()), orderPackageDishRow["UnitName"].ToString().Trim()) + ")" : "";
                    // Turning off showZengSongNum leaves the scaled total unchanged and only
                    // removes the "(含赠…)" suffix.
                    if (!param.showZengSongNum)
                    {
                        zengSongStr = "";
                    }

                    //恢复套餐菜的数量数量:套餐菜数量+套菜赠送套餐菜的数量
                    strNum = Com.Dalvedex.Common.Formatter.DecimalFormatter(sumNum) + zengSongStr + orderPackageDishRow["UnitName"].ToString().Trim();
                }
                if (this.LianTaiNum > 1)
                {
                    strNum += "×" + LianTaiNum + "席";
                }
                //含条或只数
                string strContainTZS = "";
                if (!object.Equals(orderPackageDishRow["DishTZS"], null) &&
                    decimal.Parse(orderPackageDishRow["DishTZS"].ToString()) != 0)
                {
                    // The count uses the dish font, matching the dish line it joins.
                    strContainTZS = GetAnotherPrintCmd("(" + orderPackageDishRow["DishTZS"].ToString() + "条/只)", 0, Convert.ToInt32(param.showDishFont));
                }

                strNum += strContainTZS;
                if (isChaiFen)
                {
                    // For split package dishes the gift mark is a bare "赠" placed right before the
                    // number, with no brackets and no space, for example "赠", then the formatted
                    // 2, then "份".
                    strNum = (iszengsong ? "赠" : "") + strNum;
                }

                if (param.showNewLineForKWZF)
                {
                    // The dish line combines the status or "即 " prefix, "(套)", the name, the
                    // bracketed note (unless showNewLineForKWZF moves it to the next line) and the
                    // quantity after a space.
                    zhiZuoDanText.Append(DanJu.GetPrintLine(param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " (套)" + dishName + " " + strNum : param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 (套)" + dishName + " " + strNum : "(套)" + dishName + " " + strNum, 0, Convert.ToInt32(param.showDishFont)));
                    zhiZuoDanText.Append(DanJu.GetPrintLine(strMenufa, 0, Convert.ToInt32(param.showDishFont)));
                }
                else
                {
                    zhiZuoDanText.Append(DanJu.GetPrintLine(param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " (套)" + dishName + strMenufa + " " + strNum : param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 (套)" + dishName + strMenufa + " " + strNum : "(套)" + dishName + strMenufa + " " + strNum, 0, Convert.ToInt32(param.showDishFont)));
                }
                // Memo6 lines and the showDishPeiCaiFont write-back work exactly as in the
                // single-dish method.
                if (orderPackageDishRow.ContainsKey("Memo6") && object.Equals(orderPackageDishRow["Memo6"], null) == false && string.IsNullOrEmpty(orderPackageDishRow["Memo6"].ToString().Trim()) == false)
                {
                    param.showDishPeiCaiFont = param.showDishPeiCaiFont == null ? param.showDishFont : param.showDishPeiCaiFont;
                    string peicai = orderPackageDishRow["Memo6"].ToString().Trim();
                    if (string.IsNullOrEmpty(peicai) == false)
                    {
                        string[] temp = peicai.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string t in temp)
                        {
                            zhiZuoDanText.Append(DanJu.GetPrintLine(" (配)" + t, 0, int.Parse(param.showDishPeiCaiFont)));
                        }
                    }

                }
                #endregion

                #region 套餐菜品的详情信息
                zhiZuoDanText.Append(this.PrintBlank());
                // In this template the package line also carries the LianTaiNum suffix, written
                // with a Latin "x", as in "x3席" for LianTaiNum 3. Both the dish quantity and the
                // package line show it.
                zhiZuoDanText.Append(DanJu.GetPrintLine("套餐【" + packageDishInfo["DishName"].ToString() + "】" + GetUnitFormatter(decimal.Parse(packageDishInfo["DishNum"].ToString()) + decimal.Parse(packageDishInfo["DishZengSongNum"].ToString()), packageDishInfo["UnitName"].ToString()) + packageDishInfo["UnitName"].ToString() + (this.LianTaiNum > 1 ? "x" + LianTaiNum + "席" : ""), 0, 1));

                if (!String.IsNullOrEmpty(orderdesc))
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("备注:" + this.RemoveNewlineSymbol(orderdesc), 0, Convert.ToInt32(param.showDishFont)));
                }

                if (!String.IsNullOrEmpty(zhuoTaiDesc))
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("桌台备注:" + this.RemoveNewlineSymbol(zhuoTaiDesc), 0, Convert.ToInt32(param.showDishFont)));
                }

                //添加赠菜品原因
                this.GetZhiZuoDanDishZengSongResonPrintText(zhiZuoDanText, dtZengSongDishResonSource, orderPackageDishRow["OrderZhuoTaiDishID"].ToString(), Convert.ToInt32(param.showDishFont), param.showZengSongReson);

                if (param.showBottomZhuoTai)
                {
                    string pagenumdesc = param.showPageNum ? " " + strPageNum : "";
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName + pagenumdesc, 1, Convert.ToInt32(param.showZhuoTaiFont)));
                }
                else
                {
                    if (param.showPageNum)
                    {
                        zhiZuoDanText.Append(this.PrintBlank());
                        zhiZuoDanText.Append(DanJu.GetPrintLine(strPageNum, 1, Convert.ToInt32(param.showZhuoTaiFont)));
                    }
                }

                if (wmArriveTime != "")
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("预计送达时间:", 0, 3));
                    zhiZuoDanText.Append(DanJu.GetPrintLine(wmArriveTime, 0, 3));
                }

                if (param.showZhiZuoDanHuaDanHao && object.Equals(null, orderPackageDishRow["HuaCaiNum"]) == false && string.IsNullOrEmpty(orderPackageDishRow["HuaCaiNum"].ToString().Trim()) == false)
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append("[tiaoma]" + orderPackageDishRow["HuaCaiNum"].ToString().Trim() + "\r\n");
                }


                zhiZuoDanText.Append(this.PrintBlank());
                zhiZuoDanText.Append(this.PrintCutPage());
                #endregion
            }
        }

        protected override void AddZhiZuoDanTextForChaiFen(StringBuilder zhiZuoDanText, Dictionary<string, object> orderDishRow, string zhuoTaiName, string peopleNum, string orderdesc, decimal paramDishNum, decimal paramMoney, bool iszengsong, string tmlcName, string orderCode, string zhuoTaiDesc)
        {
            // The split variant takes quantity and amount only from paramDishNum and paramMoney.
            // Unlike AddZhiZuoDanText, it applies no showDishAlias and prints no order-number
            // line, page number, arrival time or gift reasons.
            string dishStatus = orderDishRow["DishStatusDesc"].ToString().Trim();
            string dishName = orderDishRow["DishName"].ToString().Trim();
            if (param.selTemplate == "1")
            {
                this.generateDanJuTitleName(zhiZuoDanText);

                if (string.Equals(Settings.GetSystemConfig("IsGenerateOrderCodeForWebOrder", "0"), "1"))
                {
                    zhiZuoDanText.Append(this.GetOrderIndex(orderCode));
                }
                else
                {
                    zhiZuoDanText.Append(this.PrintSeparatedLine());
                }
                zhiZuoDanText.Append(DanJu.GetPrintLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 0, Convert.ToInt32(param.showTimeFont)));
                zhiZuoDanText.Append(DanJu.GetPrintLine("送单人：" + orderDishRow["SongDanUserName"].ToString().Trim() + (param.showPeople ? (param.showPeopleNumBigFont == false ? "  人数：" + peopleNum + "人" : "") : ""), 0, 0));
                zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName + (param.showPeople ? (param.showPeopleNumBigFont ? (" (" + peopleNum + "人)") : "") : "") + (String.IsNullOrEmpty(tmlcName) ? "" : (param.showTMLC ? "-" + tmlcName : "")), 1, Convert.ToInt32(param.showZhuoTaiFont)));
                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 1));

                String strMenufa = String.Empty;
                // Here neither ZuoFaNames nor KouWeiNames is null-checked, so both keys must be
                // present with non-null values.
                if (orderDishRow["ZuoFaNames"].ToString().Trim() != "" && orderDishRow["ZuoFaNames"].ToString().Trim() != "无")
                {
                    strMenufa += orderDishRow["ZuoFaNames"].ToString().Trim();
                }
                if (orderDishRow["KouWeiNames"].ToString().Trim() != "" && orderDishRow["KouWeiNames"].ToString().Trim() != "无")
                {
                    if (strMenufa != "")
                    {
                        strMenufa += " " + orderDishRow["KouWeiNames"].ToString().Trim();
                    }
                    else
                    {
                        strMenufa += orderDishRow["KouWeiNames"].ToString().Trim();
                    }
                }


                if (String.IsNullOrEmpty(strMenufa) == false)
                {
                    strMenufa = "(" + strMenufa + ")";
                }


                if (param.showNewLineForKWZF)
                {
                    zhiZuoDanText.Append(DanJu.GetPrintLine(param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " " + dishName : param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 " + dishName : dishName, 0, Convert.ToInt32(param.showDishFont)));
                    zhiZuoDanText.Append(DanJu.GetPrintLine(strMenufa, 0, Convert.ToInt32(param.showDishFont)));
                }
                else
                {
                    zhiZuoDanText.Append(DanJu.GetPrintLine(param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " " + dishName + strMenufa : param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 " + dishName + strMenufa : dishName + strMenufa, 0, Convert.ToInt32(param.showDishFont)));
                }

                // Memo6 is handled as in the other methods, including the write-back of a null
                // showDishPeiCaiFont into param.
                if (orderDishRow.ContainsKey("Memo6") && object.Equals(orderDishRow["Memo6"], null) == false && string.IsNullOrEmpty(orderDishRow["Memo6"].ToString().Trim()) == false)
                {
                    param.showDishPeiCaiFont = param.showDishPeiCaiFont == null ? param.showDishFont : param.showDishPeiCaiFont;
                    string peicai = orderDishRow["Memo6"].ToString().Trim();
                    if (string.IsNullOrEmpty(peicai) == false)
                    {
                        string[] temp = peicai.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string t in temp)
                        {
                            zhiZuoDanText.Append(DanJu.GetPrintLine(" (配)" + t, 0, int.Parse(param.showDishPeiCaiFont)));
                        }
                    }
                }

                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 1));


                // The quantity is built in one expression: the label, "(赠)" for gifted splits, the
                // formatted paramDishNum, the unit, and "×N席" when LianTaiNum is above 1.
                // paramDishNum 2, gifted, in unit 份 with LianTaiNum 2 gives "数量:(赠)", the
                // formatted 2, then "份×2席".
                string strNum = "数量:" + (iszengsong ? "(赠)" : "") +

                        GetUnitFormatter(paramDishNum, orderDishRow["UnitName"].ToString().Trim())
                        + orderDishRow["UnitName"].ToString().Trim() + (LianTaiNum > 1 ? "×" + LianTaiNum + "席" : "");


                string strPrice = string.Empty;

                // The amount is always paramMoney here, since this method has no whole-row branch
                // that swaps in DishPaidMoney.
                if (param.showZhiZuoDanPrice) strPrice = GetAnotherPrintCmd(" 金额:" + Formatter.DecimalFormatter(paramMoney), 0, Convert.ToInt32(param.showDishNumFont));

                //含条或只数
                string strContainTZS = "";
                if (!object.Equals(orderDishRow["DishTZS"], null) &&
                    decimal.Parse(orderDishRow["DishTZS"].ToString()) != 0)
                {
                    strContainTZS = GetAnotherPrintCmd("(" + orderDishRow["DishTZS"].ToString() + "条/只)", 0, Convert.ToInt32(param.showDishNumFont));
                }

                // One quantity line is chosen as in AddZhiZuoDanText: a non-zero DishTZS count
                // replaces the amount on that line.
                if (String.IsNullOrEmpty(strContainTZS))
                {
                    if (String.IsNullOrEmpty(strPrice))
                    {
                        zhiZuoDanText.Append(DanJu.GetPrintLine(strNum, 1, Convert.ToInt32(param.showDishNumFont)));
                    }
                    else
                    {
                        zhiZuoDanText.Append(DanJu.GetPrintLine(strNum + strPrice, 0, Convert.ToInt32(param.showDishNumFont)));
                    }
                }
                else
                {
                    zhiZuoDanText.Append(DanJu.GetPrintLine(strNum + strContainTZS, 0, Convert.ToInt32(param.showDishNumFont)));

                }


                if (!String.IsNullOrEmpty(orderdesc))
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("备注:" + this.RemoveNewlineSymbol(orderdesc), 0, Convert.ToInt32(param.showDishFont)));
                }

                if (!String.IsNullOrEmpty(zhuoTaiDesc))
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("桌台备注:" + this.RemoveNewlineSymbol(zhuoTaiDesc), 0, Convert.ToInt32(param.showDishFont)));
                }

                // Only the table name is repeated at the foot, because this method takes no
                // page-number argument.
                if (param.showBottomZhuoTai)
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName, 1, Convert.ToInt32(param.showZhuoTaiFont)));
                }

                if (param.showZhiZuoDanHuaDanHao && object.Equals(null, orderDishRow["HuaCaiNum"]) == false && string.IsNullOrEmpty(orderDishRow["HuaCaiNum"].ToString().Trim()) == false)
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append("[tiaoma]" + orderDishRow["HuaCaiNum"].ToString().Trim() + "\r\n");
                }


                zhiZuoDanText.Append(this.PrintBlank());
                zhiZuoDanText.Append(this.PrintCutPage());
            }
            else
            {
                // The amount is paramMoney, attached to the table line below when
                // showZhiZuoDanPrice is on.
                string strPrice = string.Empty;
                if (param.showZhiZuoDanPrice)
                {
                    strPrice = " 金额:" + Dalvedex.Common.Formatter.DecimalFormatter(paramMoney);
                }
                this.generateDanJuTitleName(zhiZuoDanText);

                if (string.Equals(Settings.GetSystemConfig("IsGenerateOrderCodeForWebOrder", "0"), "1"))
                {
                    zhiZuoDanText.Append(this.GetOrderIndex(orderCode));
                }
                else
                {
                    zhiZuoDanText.Append(this.PrintSeparatedLine());
                }

                zhiZuoDanText.Append(DanJu.GetPrintLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + GetAnotherPrintCmd(" 送单人：" + orderDishRow["SongDanUserName"].ToString().Trim() + (param.showPeople ? (param.showPeopleNumBigFont == false ? "  人数：" + peopleNum + "人" : "") : ""), 0, 0), 0, Convert.ToInt32(param.showTimeFont)));
                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 0));
                zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName + (param.showPeople ? (param.showPeopleNumBigFont ? (" (" + peopleNum + "人)") : "") : "") + (String.IsNullOrEmpty(tmlcName) ? "" : (param.showTMLC ? "-" + tmlcName : "")) + strPrice, 0, Convert.ToInt32(param.showZhuoTaiFont)));
                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 0));

                String strMenufa = String.Empty;
                if (orderDishRow["ZuoFaNames"].ToString().Trim() != "" && orderDishRow["ZuoFaNames"].ToString().Trim() != "无")
                {
                    strMenufa += orderDishRow["ZuoFaNames"].ToString().Trim();
                }
                if (orderDishRow["KouWeiNames"].ToString().Trim() != "" && orderDishRow["KouWeiNames"].ToString().Trim() != "无")
                {
                    if (strMenufa != "")
                    {
                        strMenufa += " " + orderDishRow["KouWeiNames"].ToString().Trim();
                    }
                    else
                    {
                        strMenufa += orderDishRow["KouWeiNames"].ToString().Trim();
                    }
                }

                if (String.IsNullOrEmpty(strMenufa) == false)
                {
                    strMenufa = "(" + strMenufa + ")";
                }

                // The quantity keeps the "数量:" label and GetUnitFormatter in this template, and
                // the LianTaiNum suffix is added at the end.
                string strNum = "数量:" + (iszengsong ? "(赠)" : "") + GetUnitFormatter(paramDishNum, orderDishRow["UnitName"].ToString().Trim()) + orderDishRow["UnitName"].ToString().Trim() + (this.LianTaiNum > 1 ? "×" + LianTaiNum + "席" : "");

                //含条或只数
                string strContainTZS = "";
                if (!object.Equals(orderDishRow["DishTZS"], null) &&
                    decimal.Parse(orderDishRow["DishTZS"].ToString()) != 0)
                {
                    strContainTZS = GetAnotherPrintCmd("(" + orderDishRow["DishTZS"].ToString() + "条/只)", 0, Convert.ToInt32(param.showDishFont));
                }




                // The DishTZS count, wrapped with the dish font, is appended so that it prints on
                // the dish line.
                strNum += strContainTZS;

                // Dish name, optional bracketed note and quantity text share one line unless
                // showNewLineForKWZF moves the note below.
                if (param.showNewLineForKWZF)
                {
                    zhiZuoDanText.Append(DanJu.GetPrintLine(param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " " + dishName + " " + (iszengsong ? "(赠)" : "") + strNum : param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 " + dishName + " " + (iszengsong ? "(赠)" : "") + strNum : dishName + " " + (iszengsong ? "(赠)" : "") + strNum, 0, Convert.ToInt32(param.showDishFont)));
                    zhiZuoDanText.Append(DanJu.GetPrintLine(strMenufa, 0, Convert.ToInt32(param.showDishFont)));
                }
                else
                {
                    zhiZuoDanText.Append(DanJu.GetPrintLine(param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " " + dishName + strMenufa + " " + (iszengsong ? "(赠)" : "") + strNum : param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 " + dishName + strMenufa + " " + (iszengsong ? "(赠)" : "") + strNum : dishName + strMenufa + " " + (iszengsong ? "(赠)" : "") + strNum, 0, Convert.ToInt32(param.showDishFont)));
                }

                // Memo6 lines come straight after the dish line, as in the other non-"1" branches.
                if (orderDishRow.ContainsKey("Memo6") && object.Equals(orderDishRow["Memo6"], null) == false && string.IsNullOrEmpty(orderDishRow["Memo6"].ToString().Trim()) == false)
                {
                    param.showDishPeiCaiFont = param.showDishPeiCaiFont == null ? param.showDishFont : param.showDishPeiCaiFont;
                    string peicai = orderDishRow["Memo6"].ToString().Trim();
                    if (string.IsNullOrEmpty(peicai) == false)
                    {
                        string[] temp = peicai.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string t in temp)
                        {
                            zhiZuoDanText.Append(DanJu.GetPrintLine(" (配)" + t, 0, int.Parse(param.showDishPeiCaiFont)));
                        }
                    }
                }
                if (!String.IsNullOrEmpty(orderdesc))
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("备注:" + this.RemoveNewlineSymbol(orderdesc), 0, Convert.ToInt32(param.showDishFont)));
                }

                if (!String.IsNullOrEmpty(zhuoTaiDesc))
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("桌台备注:" + this.RemoveNewlineSymbol(zhuoTaiDesc), 0, Convert.ToInt32(param.showDishFont)));
                }

                // As in template "1", only the table name is repeated at the foot.
                if (param.showBottomZhuoTai)
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName, 1, Convert.ToInt32(param.showZhuoTaiFont)));
                }

                if (param.showZhiZuoDanHuaDanHao && object.Equals(null, orderDishRow["HuaCaiNum"]) == false && string.IsNullOrEmpty(orderDishRow["HuaCaiNum"].ToString().Trim()) == false)
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append("[tiaoma]" + orderDishRow["HuaCaiNum"].ToString().Trim() + "\r\n");
                }


                zhiZuoDanText.Append(this.PrintBlank());
                zhiZuoDanText.Append(this.PrintCutPage());
            }
        }

        /// <summary>
        /// 套菜
        /// </summary>
        /// <param name="zhiZuoDanText"></param>
        /// <param name="orderPackageDishRow"></param>
        /// <param name="packageDishInfo"></param>
        /// <param name="paramMoney">只做参考，一定要传{DishPaidMoney}这个值,这个不太准确，如果套菜有赠菜再拆分的话，会有问题</param>
        protected override void AddZhiZuoDanTaoCanTextForChaiFen(StringBuilder zhiZuoDanText, Dictionary<string, object> orderPackageDishRow, string zhuoTaiName, string peopleNum, Dictionary<string, object> packageDishInfo, string orderdesc, decimal paramDishNum, decimal paramMoney, bool iszengsong, string tmlcName, string orderCode, string zhuoTaiDesc)
        {
            // Split package variant: the dish lines come from orderPackageDishRow, the package
            // line from packageDishInfo, and quantity and amount only from paramDishNum and
            // paramMoney. No alias, order number, page number, arrival time or gift reasons are
            // printed.
            string dishStatus = orderPackageDishRow["DishStatusDesc"].ToString().Trim();
            string dishName = orderPackageDishRow["DishName"].ToString().Trim();
            if (param.selTemplate == "1")
            {
                this.generateDanJuTitleName(zhiZuoDanText);

                if (string.Equals(Settings.GetSystemConfig("IsGenerateOrderCodeForWebOrder", "0"), "1"))
                {
                    zhiZuoDanText.Append(this.GetOrderIndex(orderCode));
                }
                else
                {
                    zhiZuoDanText.Append(this.PrintSeparatedLine());
                }
                zhiZuoDanText.Append(DanJu.GetPrintLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 0, Convert.ToInt32(param.showTimeFont)));
                zhiZuoDanText.Append(DanJu.GetPrintLine("送单人：" + orderPackageDishRow["SongDanUserName"].ToString().Trim() + (param.showPeople ? (param.showPeopleNumBigFont == false ? "  人数：" + peopleNum + "人" : "") : ""), 0, 0));
                zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName + (param.showPeople ? (param.showPeopleNumBigFont ? (" (" + peopleNum + "人)") : "") : "") + (String.IsNullOrEmpty(tmlcName) ? "" : (param.showTMLC ? "-" + tmlcName : "")), 1, Convert.ToInt32(param.showZhuoTaiFont)));
                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 1));

                #region 菜品打印之前的准备工作
                String strMenufa = String.Empty;
                // ZuoFaNames must be present and non-null, while KouWeiNames is null-checked
                // before use.
                if (orderPackageDishRow["ZuoFaNames"].ToString().Trim() != "" && orderPackageDishRow["ZuoFaNames"].ToString().Trim() != "无")
                {
                    strMenufa += orderPackageDishRow["ZuoFaNames"].ToString().Trim();
                }
                if (object.Equals(null, orderPackageDishRow["KouWeiNames"]) == false && string.IsNullOrEmpty(orderPackageDishRow["KouWeiNames"].ToString().Trim()) == false && object.Equals(orderPackageDishRow["KouWeiNames"].ToString().Trim(), "无") == false)
                {
                    if (strMenufa != "")
                    {
                        strMenufa += " " + orderPackageDishRow["KouWeiNames"].ToString().Trim();
                    }
                    else
                    {
                        strMenufa += orderPackageDishRow["KouWeiNames"].ToString().Trim();
                    }
                }

                if (String.IsNullOrEmpty(strMenufa) == false)
                {
                    strMenufa = "(" + strMenufa + ")";
                }


                // The "(套)" naming and the status or "即 " prefix rules are the same as in the
                // whole-row package method.
                if (param.showNewLineForKWZF)
                {
                    zhiZuoDanText.Append(DanJu.GetPrintLine(param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " (套)" + dishName : param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 (套)" + dishName : "(套)" + dishName, 0, Convert.ToInt32(param.showDishFont)));
                    zhiZuoDanText.Append(DanJu.GetPrintLine(strMenufa, 0, Convert.ToInt32(param.showDishFont)));
                }
                else
                {
                    zhiZuoDanText.Append(DanJu.GetPrintLine(param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " (套)" + dishName + strMenufa : param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 (套)" + dishName + strMenufa : "(套)" + dishName + strMenufa, 0, Convert.ToInt32(param.showDishFont)));
                }

                if (orderPackageDishRow.ContainsKey("Memo6") && object.Equals(orderPackageDishRow["Memo6"], null) == false && string.IsNullOrEmpty(orderPackageDishRow["Memo6"].ToString().Trim()) == false)
                {
                    param.showDishPeiCaiFont = param.showDishPeiCaiFont == null ? param.showDishFont : param.showDishPeiCaiFont;
                    string peicai = orderPackageDishRow["Memo6"].ToString().Trim();
                    if (string.IsNullOrEmpty(peicai) == false)
                    {
                        string[] temp = peicai.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string t in temp)
                        {
                            zhiZuoDanText.Append(DanJu.GetPrintLine(" (配)" + t, 0, int.Parse(param.showDishPeiCaiFont)));
                        }
                    }

                }


                // This spacer comes before the quantity line. The quantity that follows uses
                // paramDishNum as given, not scaled by the package count, and carries the
                // LianTaiNum suffix.
                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 1));

                //菜品价格、份数
                string strNum = "数量:" + (iszengsong ? "(赠)" : "") +

                        GetUnitFormatter(paramDishNum, orderPackageDishRow["UnitName"].ToString().Trim())
                        + orderPackageDishRow["UnitName"].ToString().Trim() +
                        (this.LianTaiNum > 1 ? "×" + LianTaiNum + "席" : "");

                string strPrice = string.Empty;

                // The amount is paramMoney as passed and is shown only with showZhiZuoDanPrice.
                if (param.showZhiZuoDanPrice) strPrice = GetAnotherPrintCmd(" 金额:" + Formatter.DecimalFormatter(paramMoney), 0, Convert.ToInt32(param.showDishNumFont));

                //含条或只数
                string strContainTZS = "";
                if (!object.Equals(orderPackageDishRow["DishTZS"], null) &&
                    decimal.Parse(orderPackageDishRow["DishTZS"].ToString()) != 0)
                {
                    // As in the whole-row package method, the count uses a fixed third argument of
                    // 2.
                    strContainTZS = GetAnotherPrintCmd("(" + orderPackageDishRow["DishTZS"].ToString() + "条/只)", 0, 2);
                }

                if (String.IsNullOrEmpty(strContainTZS))
                {
                    if (String.IsNullOrEmpty(strPrice))
                    {
                        zhiZuoDanText.Append(DanJu.GetPrintLine(strNum, 1, Convert.ToInt32(param.showDishNumFont)));
                    }
                    else
                    {
                        zhiZuoDanText.Append(DanJu.GetPrintLine(strNum + strPrice, 0, Convert.ToInt32(param.showDishNumFont)));
                    }
                }
                else
                {
                    zhiZuoDanText.Append(DanJu.GetPrintLine(strNum + strContainTZS, 0, Convert.ToInt32(param.showDishNumFont)));

                }
                #endregion

                #region 套餐信息
                zhiZuoDanText.Append(this.PrintBlank());
                // The package line shows the package total but no LianTaiNum suffix; the dish
                // quantity above already carries it.
                zhiZuoDanText.Append(DanJu.GetPrintLine("套餐【" + packageDishInfo["DishName"].ToString() + "】" + GetUnitFormatter(decimal.Parse(packageDishInfo["DishNum"].ToString()) + decimal.Parse(packageDishInfo["DishZengSongNum"].ToString()), packageDishInfo["UnitName"].ToString()) + packageDishInfo["UnitName"].ToString(), 0, 1));

                if (!String.IsNullOrEmpty(orderdesc))
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("备注:" + this.RemoveNewlineSymbol(orderdesc), 0, Convert.ToInt32(param.showDishFont)));
                }

                if (!String.IsNullOrEmpty(zhuoTaiDesc))
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("桌台备注:" + this.RemoveNewlineSymbol(zhuoTaiDesc), 0, Convert.ToInt32(param.showDishFont)));
                }

                if (param.showBottomZhuoTai)
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName, 1, Convert.ToInt32(param.showZhuoTaiFont)));
                }

                if (param.showZhiZuoDanHuaDanHao && object.Equals(null, orderPackageDishRow["HuaCaiNum"]) == false && string.IsNullOrEmpty(orderPackageDishRow["HuaCaiNum"].ToString().Trim()) == false)
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append("[tiaoma]" + orderPackageDishRow["HuaCaiNum"].ToString().Trim() + "\r\n");
                }


                // The ticket ends with a blank line and the cut command, as on every other path.
                zhiZuoDanText.Append(this.PrintBlank());
                zhiZuoDanText.Append(this.PrintCutPage());
                #endregion
            }
            else
            {
                // In this template paramMoney goes on the table line instead of a quantity line.
                string strPrice = string.Empty;
                if (param.showZhiZuoDanPrice)
                {
                    strPrice = " 金额:" + Dalvedex.Common.Formatter.DecimalFormatter(paramMoney);
                }
                this.generateDanJuTitleName(zhiZuoDanText);

                if (string.Equals(Settings.GetSystemConfig("IsGenerateOrderCodeForWebOrder", "0"), "1"))
                {
                    zhiZuoDanText.Append(this.GetOrderIndex(orderCode));
                }
                else
                {
                    zhiZuoDanText.Append(this.PrintSeparatedLine());
                }
                zhiZuoDanText.Append(DanJu.GetPrintLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + GetAnotherPrintCmd(" 送单人：" + orderPackageDishRow["SongDanUserName"].ToString().Trim() + (param.showPeople ? (param.showPeopleNumBigFont == false ? "  人数：" + peopleNum + "人" : "") : ""), 0, 0), 0, Convert.ToInt32(param.showTimeFont)));
                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 0));
                zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName + (param.showPeople ? (param.showPeopleNumBigFont ? (" (" + peopleNum + "人)") : "") : "") + (String.IsNullOrEmpty(tmlcName) ? "" : (param.showTMLC ? "-" + tmlcName : "")) + strPrice, 0, Convert.ToInt32(param.showZhuoTaiFont)));
                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 0));

                #region 菜品打印之前的准备工作
                String strMenufa = String.Empty;
                if (orderPackageDishRow["ZuoFaNames"].ToString().Trim() != "" && orderPackageDishRow["ZuoFaNames"].ToString().Trim() != "无")
                {
                    strMenufa += orderPackageDishRow["ZuoFaNames"].ToString().Trim();
                }
                if (object.Equals(null, orderPackageDishRow["KouWeiNames"]) == false && string.IsNullOrEmpty(orderPackageDishRow["KouWeiNames"].ToString().Trim()) == false && object.Equals(orderPackageDishRow["KouWeiNames"].ToString().Trim(), "无") == false)
                {
                    if (strMenufa != "")
                    {
                        strMenufa += " " + orderPackageDishRow["KouWeiNames"].ToString().Trim();
                    }
                    else
                    {
                        strMenufa += orderPackageDishRow["KouWeiNames"].ToString().Trim();
                    }
                }

                if (String.IsNullOrEmpty(strMenufa) == false)
                {
                    strMenufa = "(" + strMenufa + ")";
                }

                // A bare number and unit from Formatter.DecimalFormatter, with no "数量:" label and
                // no LianTaiNum suffix. The gift mark "赠" is put in front when the dish line is
                // assembled.
                string strNum = Com.Dalvedex.Common.Formatter.DecimalFormatter(paramDishNum) + orderPackageDishRow["UnitName"].ToString().Trim();


                //含条或只数
                string strContainTZS = "";
                // DishTZS must be null or parse as a decimal, as elsewhere, and zero adds nothing.
                if (!object.Equals(orderPackageDishRow["DishTZS"], null) &&
                    decimal.Parse(orderPackageDishRow["DishTZS"].ToString()) != 0)
                {
                    strContainTZS = GetAnotherPrintCmd("(" + orderPackageDishRow["DishTZS"].ToString() + "条/只)", 0, Convert.ToInt32(param.showDishFont));
                }

                strNum += strContainTZS;

                if (param.showNewLineForKWZF)
                {
                    // For example, with showChuCaiWay on, an empty status, showJiForDish on, dish
                    // "A" and a gifted split, this gives "即 (套)A 赠" followed by the number and
                    // unit.
                    zhiZuoDanText.Append(DanJu.GetPrintLine(param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " (套)" + dishName + " " + (iszengsong ? "赠" : "") + strNum : param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 (套)" + dishName + " " + (iszengsong ? "赠" : "") + strNum : "(套)" + dishName + " " + (iszengsong ? "赠" : "") + strNum, 0, Convert.ToInt32(param.showDishFont)));
                    zhiZuoDanText.Append(DanJu.GetPrintLine(strMenufa, 0, Convert.ToInt32(param.showDishFont)));
                }
                else
                {
                    zhiZuoDanText.Append(DanJu.GetPrintLine(param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " (套)" + dishName + strMenufa + " " + (iszengsong ? "赠" : "") + strNum : param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 (套)" + dishName + strMenufa + " " + (iszengsong ? "赠" : "") + strNum : "(套)" + dishName + strMenufa + " " + (iszengsong ? "赠" : "") + strNum, 0, Convert.ToInt32(param.showDishFont)));
                }

                // Memo6 lines follow the dish line, using the same font fallback as in the other
                // methods.
                if (orderPackageDishRow.ContainsKey("Memo6") && object.Equals(orderPackageDishRow["Memo6"], null) == false && string.IsNullOrEmpty(orderPackageDishRow["Memo6"].ToString().Trim()) == false)
                {
                    param.showDishPeiCaiFont = param.showDishPeiCaiFont == null ? param.showDishFont : param.showDishPeiCaiFont;
                    string peicai = orderPackageDishRow["Memo6"].ToString().Trim();
                    if (string.IsNullOrEmpty(peicai) == false)
                    {
                        string[] temp = peicai.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string t in temp)
                        {
                            zhiZuoDanText.Append(DanJu.GetPrintLine(" (配)" + t, 0, int.Parse(param.showDishPeiCaiFont)));
                        }
                    }
                }
                #endregion

                #region 套餐菜品的详情信息
                zhiZuoDanText.Append(this.PrintBlank());
                // This is the same package line as in template "1" of this method, without a
                // LianTaiNum suffix.
                zhiZuoDanText.Append(DanJu.GetPrintLine("套餐【" + packageDishInfo["DishName"].ToString() + "】" + GetUnitFormatter(decimal.Parse(packageDishInfo["DishNum"].ToString()) + decimal.Parse(packageDishInfo["DishZengSongNum"].ToString()), packageDishInfo["UnitName"].ToString()) + packageDishInfo["UnitName"].ToString(), 0, 1));

                if (!String.IsNullOrEmpty(orderdesc))
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("备注:" + this.RemoveNewlineSymbol(orderdesc), 0, Convert.ToInt32(param.showDishFont)));
                }

                if (!String.IsNullOrEmpty(zhuoTaiDesc))
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("桌台备注:" + this.RemoveNewlineSymbol(zhuoTaiDesc), 0, Convert.ToInt32(param.showDishFont)));
                }

                // Only the table name is repeated at the foot when showBottomZhuoTai is set.
                if (param.showBottomZhuoTai)
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName, 1, Convert.ToInt32(param.showZhuoTaiFont)));
                }

                // The [tiaoma] line is added under the same conditions as in every other method.
                if (param.showZhiZuoDanHuaDanHao && object.Equals(null, orderPackageDishRow["HuaCaiNum"]) == false && string.IsNullOrEmpty(orderPackageDishRow["HuaCaiNum"].ToString().Trim()) == false)
                {
                    zhiZuoDanText.Append(this.PrintBlank());
                    zhiZuoDanText.Append("[tiaoma]" + orderPackageDishRow["HuaCaiNum"].ToString().Trim() + "\r\n");
                }


                // A blank line and the cut command end this ticket.
                zhiZuoDanText.Append(this.PrintBlank());
                zhiZuoDanText.Append(this.PrintCutPage());
                #endregion
            }
        }
    }
}
