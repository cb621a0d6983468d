/*
 * Builds the printable text for single-dish slips on 80-millimetre paper, appending every line to
 * a StringBuilder that the caller owns. Four text-building overrides cover four cases: an ordinary
 * dish or an item inside a package, each either whole or split into a given quantity. Each
 * override picks one of two layouts. When param.selTemplate equals "1", the quantity gets its own
 * lower line; any other value joins the quantity onto the dish line and the amount onto the table
 * line. All four read display switches from the inherited param object and read the inherited
 * LianTaiNum. They re-read the IsGenerateOrderCodeForWebOrder setting on every call and write a
 * fallback back into param.showDishPeiCaiFont. Each slip ends with PrintBlank then PrintCutPage,
 * so several slips can follow one another in one builder.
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
    /// 80mm小票
    /// </summary>
    public class ZhiZuoDan80 : ZhiZuoDan
    {
        /// <summary>
        /// Runs the base constructor first and then assigns paperType, so the eighty-millimetre
        /// member replaces whatever value the base constructor set.
        /// </summary>
        public ZhiZuoDan80() : base() { paperType = E_PAPER_TYPE.八十毫米; }
        /// <summary>
        /// Same as the parameterless constructor, but it hands the IDbCommand to the base;
        /// paperType is still assigned after the base constructor returns.
        /// </summary>
        public ZhiZuoDan80(IDbCommand cmd) : base(cmd) { paperType = E_PAPER_TYPE.八十毫米; }
        /// <summary>
        /// Supplies the slip parameter string from the system setting named ZhiZuoDan, passing an
        /// empty string as the fallback value.
        /// </summary>
        protected override string GetDanJuParam()
        {
            return Settings.GetSystemConfig("ZhiZuoDan", "");
        }
        /// <summary>
        /// 一菜一纸80mm小票
        /// </summary>
        /// <param name="zhiZuoDanText"></param>
        /// <param name="paramDishNum">拆分出来打印的菜量</param>
        /// <param name="paramMoney"></param>
        protected override void AddZhiZuoDanText(StringBuilder zhiZuoDanText, Dictionary<string, object> orderDishRow
            , string zhuoTaiName, string peopleNum, string orderdesc, decimal paramDishNum, decimal paramMoney
            , bool iszengsong, bool isChaiFen
            , DataTable dtZengSongDishResonSource, string tmlcName, string ordercode, string strPageNum, string wmArriveTime, string zhuoTaiDesc)
        {
            // Builds one ordinary-dish slip. When isChaiFen is true, the quantity comes from
            // paramDishNum and the amount from paramMoney; otherwise both come from the row. Every
            // key read here without ContainsKey must exist in orderDishRow, because the Dictionary
            // indexer throws KeyNotFoundException for a missing key. The one-line layout appends
            // in this fixed order: title, order index or separator, order code, time, staff,
            // table, dish, notes, side items, quantity, remarks, gift reasons, foot line, arrival
            // time, HuaCaiNum marker and cut.
            string dishStatus = orderDishRow["DishStatusDesc"].ToString().Trim();
            string dishName = orderDishRow["DishName"].ToString().Trim();
            // With showDishAlias on, DishName2 follows after a space. A row with DishName 'A' and
            // DishName2 'B' then prints 'A B' wherever dishName is used below, and an empty
            // DishName2 leaves a trailing space.
            if (param.showDishAlias)
            {
                dishName += " " + orderDishRow["DishName2"].ToString().Trim();
            }            
            #region 一条高打印，基础模板
            // Only the exact string "1" selects this layout; every other value, null included,
            // falls to the two-line layout in the else branch.
            if (param.selTemplate == "1")
            {
                // The title is always the first thing on the slip. generateDanJuTitleName is
                // handed the builder itself, and no return value is used.
                generateDanJuTitleName(zhiZuoDanText);
                // The setting is read on every call, so a change takes effect on the next slip.
                // Only the exact, case-sensitive string "1" prints the order index; any other
                // value, including the "0" fallback, prints a separator line instead.
                if (string.Equals(Settings.GetSystemConfig("IsGenerateOrderCodeForWebOrder","0"), "1"))
                {
                    zhiZuoDanText.Append(GetOrderIndex(ordercode));
                }
                else
                {
                    zhiZuoDanText.Append(PrintSeparatedLine());
                }
                if (param.showZhangDanHao)
                {
                    // The order code line appears only when showZhangDanHao is on; the ForChaiFen
                    // methods have no such line.
                    zhiZuoDanText.Append(DanJu.GetPrintLine("单号：" + ordercode, 0, 0));//单号加粗
                }
                // DateTime.Now is the local clock at the moment this text is built, not when the
                // order was placed. A null showTimeFont reaches Convert.ToInt32 and becomes 0.
                zhiZuoDanText.Append(DanJu.GetPrintLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 0, Convert.ToInt32(param.showTimeFont)));
                // The guest count goes on this staff line only when showPeople is on and
                // showPeopleNumBigFont is off. With peopleNum "4" the line ends in '  人数：4人'. With
                // the big-font switch on, the count moves to the table line, so it never prints
                // twice.
                zhiZuoDanText.Append(DanJu.GetPrintLine("点菜员：" + orderDishRow["SongDanUserName"].ToString().Trim() + (!param.showPeople ? "" : ((!param.showPeopleNumBigFont ? "  人数：" + peopleNum + "人" : ""))), 0, 0));
                // After this blank line comes the table line. It appends ' (4人)' only when
                // showPeople and showPeopleNumBigFont are both on, and '-' plus tmlcName only when
                // tmlcName is non-empty and showTMLC is on. Table 'A01' with 4 guests and tmlcName
                // 'X' gives 'A01 (4人)-X'.
                zhiZuoDanText.Append(PrintBlank());
                //桌台行
                zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName + (!param.showPeople ? "" : ((param.showPeopleNumBigFont ? " (" + peopleNum + "人)" : ""))) + (string.IsNullOrEmpty(tmlcName) ? "" : (param.showTMLC ? "-" + tmlcName : ""))
                   , 1, Convert.ToInt32(param.showZhuoTaiFont)));
                //菜品行
                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 1));
                //做法口味
                string dishMemo5 = string.Empty;
                // Method names and taste names merge into one bracketed note. A null, blank or '无'
                // value is skipped, and two present values are joined by one space. ZuoFaNames
                // '清蒸' with KouWeiNames '微辣' gives '(清蒸 微辣)', and a taste alone gives '(微辣)'.
                // Object.Equals(null, x) catches only a null reference; anything else is judged by
                // its trimmed ToString text.
                if (!Object.Equals(null, orderDishRow["ZuoFaNames"]) && orderDishRow["ZuoFaNames"].ToString().Trim() != ""
                    && orderDishRow["ZuoFaNames"].ToString().Trim() != "无")
                {
                    dishMemo5 = dishMemo5 + orderDishRow["ZuoFaNames"].ToString().Trim();
                }
                if (!Object.Equals(null, orderDishRow["KouWeiNames"]) && orderDishRow["KouWeiNames"].ToString().Trim() != ""
                       && orderDishRow["KouWeiNames"].ToString().Trim() != "无")
                {
                    // The separating space is added only when a method name is already present, so
                    // a lone taste name has no leading space.
                    if (dishMemo5 != "")
                    {
                        dishMemo5 = dishMemo5 + " " + orderDishRow["KouWeiNames"].ToString().Trim();
                    }
                    else
                    {
                        dishMemo5 = dishMemo5 + orderDishRow["KouWeiNames"].ToString().Trim();
                    }
                }
                if (!string.IsNullOrEmpty(dishMemo5))//加括号
                {
                    dishMemo5 = "(" + dishMemo5 + ")";
                }
                // With showNewLineForKWZF on, the note gets its own GetPrintLine call after the
                // name, even when it is empty. Otherwise it is glued to the name with no space.
                // The prefix rule is the same for both forms: with showChuCaiWay on, a non-empty
                // DishStatusDesc and a space go before the name. An empty status becomes '即 ' only
                // when showJiForDish is also on, and with showChuCaiWay off the name stands alone.
                if (param.showNewLineForKWZF)
                {
                    zhiZuoDanText.Append(DanJu.GetPrintLine((param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " " + dishName : (param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 " + dishName : dishName))
                        , 0, Convert.ToInt32(param.showDishFont)));
                    zhiZuoDanText.Append(DanJu.GetPrintLine(dishMemo5, 0, Convert.ToInt32(param.showDishFont)));
                }
                else
                {
                    // In the folded form, status 'S', name 'A' and note '(微辣)' give 'S A(微辣)'.
                    // With no status and showJiForDish on, the same dish gives '即 A(微辣)'.
                    zhiZuoDanText.Append(DanJu.GetPrintLine((param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " " + dishName + dishMemo5 : (param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 " + dishName + dishMemo5 : dishName + dishMemo5))
                        , 0, Convert.ToInt32(param.showDishFont)));
                }
                //套菜、面促单用
                if (orderDishRow.ContainsKey("Memo6") && !Object.Equals(null, orderDishRow["Memo6"]) && !string.IsNullOrEmpty(orderDishRow["Memo6"].ToString().Trim()))
                {
                    // Memo6 is the only key checked with ContainsKey first, so rows without it
                    // just skip the side-item lines. This assignment writes back into the shared
                    // param object: once showDishPeiCaiFont falls back to showDishFont, later
                    // calls on this instance see it as already set.
                    param.showDishPeiCaiFont = param.showDishPeiCaiFont == null ? param.showDishFont : param.showDishPeiCaiFont;
                    String peicaiName = orderDishRow["Memo6"].ToString().Trim();
                    if (!string.IsNullOrEmpty(peicaiName))
                    {
                        // Empty pieces are dropped, so 'P,,Q,' prints two lines, ' (配)P' and '
                        // (配)Q'. Pieces are not trimmed, so 'P, Q' keeps the space before Q.
                        // int.Parse throws when the side-item font setting is not an integer
                        // string.
                        foreach (string pcName in peicaiName.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            zhiZuoDanText.Append(DanJu.GetPrintLine(" (配)" + pcName, 0, int.Parse(param.showDishPeiCaiFont)));
                        }
                    }
                }
                //底
                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 1));
                string dishPriceRow = string.Empty;
                // In split mode the row's own DishNum and DishZengSongNum are ignored. The
                // quantity is paramDishNum, a '(赠)' tag goes before it when iszengsong is true,
                // and GetUnitFormatter's result is followed by the trimmed UnitName.
                if (isChaiFen)
                {
                    dishPriceRow = "数量:" + (iszengsong ? "(赠)" : "") + GetUnitFormatter(paramDishNum, orderDishRow["UnitName"].ToString().Trim()) + orderDishRow["UnitName"].ToString().Trim();
                }
                else
                {
                    // Whole mode shows ordered plus gifted quantity. When the gifted part is above
                    // zero and showZengSongNum is on, a '(含赠…)' note goes before the unit. With
                    // DishNum 2 and DishZengSongNum 1, GetUnitFormatter receives 3 for the total
                    // and 1 for the note. An empty or non-numeric column makes decimal.Parse throw
                    // FormatException.
                    string zengsong = decimal.Parse(orderDishRow["DishZengSongNum"].ToString()) > 0 ?
                                    "(含赠" + GetUnitFormatter(decimal.Parse(orderDishRow["DishZengSongNum"].ToString()), orderDishRow["UnitName"].ToString().Trim()) + ")" : "";
                    if (!param.showZengSongNum)
                    {
                        zengsong = "";
                    }
                    //=(数量+赠送)
                    dishPriceRow = "数量:" + GetUnitFormatter(decimal.Parse(orderDishRow["DishNum"].ToString()) + decimal.Parse(orderDishRow["DishZengSongNum"].ToString()), orderDishRow["UnitName"].ToString().Trim()) + zengsong +
                               orderDishRow["UnitName"].ToString().Trim();
                    // paramMoney is a by-value decimal parameter, so replacing it with
                    // DishPaidMoney changes only the amount printed on this slip, never the
                    // caller's variable.
                    paramMoney = decimal.Parse(orderDishRow["DishPaidMoney"].ToString());
                }
                //联台规则
                if (LianTaiNum > 1)
                {
                    // With LianTaiNum 3 the quantity text gains '×3席'; a value of 1 or less adds
                    // nothing.
                    dishPriceRow += "×" + LianTaiNum + "席";
                }
                //金额单打印
                string ZhiZuoDanPrice2 = string.Empty;
                if (param.showZhiZuoDanPrice)
                {
                    // The amount is wrapped by GetAnotherPrintCmd with showDishNumFont and later
                    // concatenated into the same GetPrintLine argument as the quantity. With
                    // showZhiZuoDanPrice off it stays empty.
                    ZhiZuoDanPrice2 = GetAnotherPrintCmd("  金额:" + Formatter.DecimalFormatter(paramMoney), 0, Convert.ToInt32(param.showDishNumFont));
                }
                //条打印
                string dishTZS = "";
                // A zero DishTZS adds nothing. Any other value, negative ones included, appends
                // '(n条/只)', where n is the raw row text rather than the parsed number, so '2.0'
                // prints as '(2.0条/只)'. An empty but non-null value reaches decimal.Parse and
                // throws.
                if (!Object.Equals(null, orderDishRow["DishTZS"]) && decimal.Parse(orderDishRow["DishTZS"].ToString()) != 0)
                {
                    dishTZS = GetAnotherPrintCmd("(" + orderDishRow["DishTZS"].ToString() + "条/只)", 0, Convert.ToInt32(param.showDishNumFont));
                }
                // This yields three shapes of the quantity line: quantity alone, quantity plus
                // amount, or quantity, count and amount. Only the first passes 1 as the second
                // GetPrintLine argument; the other two pass 0.
                if (string.IsNullOrEmpty(dishTZS))
                {
                    if (string.IsNullOrEmpty(ZhiZuoDanPrice2))
                    {
                        zhiZuoDanText.Append(DanJu.GetPrintLine(dishPriceRow, 1, Convert.ToInt32(param.showDishNumFont)));
                    }
                    else
                    {
                        zhiZuoDanText.Append(DanJu.GetPrintLine(dishPriceRow + ZhiZuoDanPrice2, 0, Convert.ToInt32(param.showDishNumFont)));
                    }
                }
                else
                {
                    zhiZuoDanText.Append(DanJu.GetPrintLine(dishPriceRow + dishTZS + ZhiZuoDanPrice2, 0, Convert.ToInt32(param.showDishNumFont)));
                }
                //备注
                if (!string.IsNullOrEmpty(orderdesc))
                {
                    // A remark line is printed only for non-empty text, with a blank line before
                    // it. RemoveNewlineSymbol runs on the text before it is joined to the '备注:'
                    // label.
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("备注:" + RemoveNewlineSymbol(orderdesc), 0, Convert.ToInt32(param.showDishFont)));
                }
                if (!string.IsNullOrEmpty(zhuoTaiDesc))
                {
                    zhiZuoDanText.Append(PrintBlank());
                    // Table remarks follow the order remarks under the same rule: a blank line
                    // first, only for non-empty text, with newlines removed before the label is
                    // attached.
                    zhiZuoDanText.Append(DanJu.GetPrintLine("桌台备注:" + RemoveNewlineSymbol(zhuoTaiDesc), 0, Convert.ToInt32(param.showDishFont)));
                }
                // Gift reasons for this dish are looked up in dtZengSongDishResonSource by the
                // row's UID, using showDishFont. The package method passes OrderZhuoTaiDishID
                // instead.
                GetZhiZuoDanDishZengSongResonPrintText(zhiZuoDanText, dtZengSongDishResonSource, orderDishRow["UID"].ToString(), Convert.ToInt32(param.showDishFont)
                         , param.showZengSongReson);
                // showBottomZhuoTai repeats the table name at the foot, followed by a space and
                // strPageNum when showPageNum is on; for table 'A01' and page text 'P' it prints
                // 'A01 P'. With the foot table line off, showPageNum alone still prints strPageNum
                // by itself.
                if (param.showBottomZhuoTai)
                {
                    string pageNumStr = param.showPageNum ? " " + strPageNum : "";
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName + pageNumStr, 1, Convert.ToInt32(param.showZhuoTaiFont)));
                }
                else if (param.showPageNum)
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine(strPageNum, 1, Convert.ToInt32(param.showZhuoTaiFont)));
                }

                //预计送达时间
                if (wmArriveTime != "")
                {
                    // The test compares only against "", so a null wmArriveTime also passes and
                    // the label prints with nothing after it. The third argument is the literal 3
                    // rather than a configured font.
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("预计送达时间:" + wmArriveTime, 0, 3));
                }

                // HuaCaiNum is appended as a raw line made of the [tiaoma] marker, the trimmed
                // value and CR LF, not through DanJu.GetPrintLine, so it reaches the builder
                // unchanged. Both showZhiZuoDanHuaDanHao and a non-blank value are required.
                if (param.showZhiZuoDanHuaDanHao && !Object.Equals(null, orderDishRow["HuaCaiNum"]) && !string.IsNullOrEmpty(orderDishRow["HuaCaiNum"].ToString().Trim()))
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append("[tiaoma]" + orderDishRow["HuaCaiNum"].ToString().Trim() + "\r\n");
                }
                //底部多出的空行
                zhiZuoDanText.Append(PrintBlank());
                // The cut is always the last thing appended, after one more blank line, so the
                // next slip appended to the same builder starts after it.
                zhiZuoDanText.Append(PrintCutPage());
            }
            #endregion 一条高打印，基础模板
            else
            {
                #region 两条高打印
                // In the two-line layout the amount is prepared first and then attached to the end
                // of the table line. Whole mode prints the row's DishPaidMoney and split mode
                // prints paramMoney; paramMoney is not overwritten in this branch.
                string ZhiZuoDanPrice = string.Empty;
                if (param.showZhiZuoDanPrice && !isChaiFen)
                {
                    ZhiZuoDanPrice = "   金额:" + Formatter.DecimalFormatter(decimal.Parse(orderDishRow["DishPaidMoney"].ToString()));
                }
                else if (param.showZhiZuoDanPrice && isChaiFen)
                {
                    ZhiZuoDanPrice = "   金额:" + Formatter.DecimalFormatter(paramMoney);
                }
                generateDanJuTitleName(zhiZuoDanText);
                // The order index or separator rule is the same as in the one-line layout: the
                // setting must equal "1" exactly.
                if (string.Equals(Settings.GetSystemConfig("IsGenerateOrderCodeForWebOrder", "0"), "1"))
                {
                    zhiZuoDanText.Append(GetOrderIndex(ordercode));
                }
                else
                {
                    zhiZuoDanText.Append(PrintSeparatedLine());
                }
                if (param.showZhangDanHao)
                {
                    zhiZuoDanText.Append(DanJu.GetPrintLine("单号：" + ordercode, 0, 0));//单号加粗
                }
                // The time and the staff text share one printed line here. The staff part is
                // wrapped by GetAnotherPrintCmd with arguments 0 and 0 and appended to the time,
                // and the whole line takes showTimeFont. The guest count rule matches the one-line
                // layout.
                zhiZuoDanText.Append(DanJu.GetPrintLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") +
                    GetAnotherPrintCmd(" 点菜员：" + orderDishRow["SongDanUserName"].ToString().Trim() + (!param.showPeople ? "" : ((!param.showPeopleNumBigFont ? "  人数：" + peopleNum + "人" : ""))), 0, 0), 0, Convert.ToInt32(param.showTimeFont)));
                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 0));//多空一行
                // In this layout the bracketed count has no leading space, so table 'A01' with 4
                // guests prints 'A01(4人)'. The tmlcName suffix and then the prepared '   金额:' text
                // follow.
                zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName + (!param.showPeople ? "" : ((param.showPeopleNumBigFont ? "(" + peopleNum + "人)" : ""))) + (string.IsNullOrEmpty(tmlcName) ? "" : (param.showTMLC ? "-" + tmlcName : ""))
                     + ZhiZuoDanPrice, 0, Convert.ToInt32(param.showZhuoTaiFont)));
                //菜品
                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 0));//多空一行
                //做法口味
                string dishMemo5 = string.Empty;
                // The note is built by the same rule as the one-line layout: skip null, blank or
                // '无', join with a space, then wrap in brackets.
                if (!Object.Equals(null, orderDishRow["ZuoFaNames"]) && orderDishRow["ZuoFaNames"].ToString().Trim() != ""
                        && orderDishRow["ZuoFaNames"].ToString().Trim() != "无")
                {
                    dishMemo5 = dishMemo5 + orderDishRow["ZuoFaNames"].ToString().Trim();
                }
                if (!Object.Equals(null, orderDishRow["KouWeiNames"]) && orderDishRow["KouWeiNames"].ToString().Trim() != ""
                    && orderDishRow["KouWeiNames"].ToString().Trim() != "无")
                {
                    if (dishMemo5 != "")
                    {
                        dishMemo5 = dishMemo5 + " " + orderDishRow["KouWeiNames"].ToString().Trim();
                    }
                    else
                    {
                        dishMemo5 = dishMemo5 + orderDishRow["KouWeiNames"].ToString().Trim();
                    }
                }
                if (!string.IsNullOrEmpty(dishMemo5))//加括号
                {
                    dishMemo5 = "(" + dishMemo5 + ")";
                }
                string dishPriceRow = string.Empty;
                // No '数量:' label is used here because the quantity is appended to the dish line
                // itself. In split mode the '(赠)' tag is not added yet; it goes to the front only
                // after the count suffix is attached.
                if (isChaiFen)
                {
                    dishPriceRow = GetUnitFormatter(paramDishNum, orderDishRow["UnitName"].ToString().Trim()) + orderDishRow["UnitName"].ToString().Trim();
                }
                else
                {
                    // Whole mode again shows DishNum plus DishZengSongNum: 2 and 1 give a total of
                    // 3 and, with showZengSongNum on, a '(含赠…)' note built from 1. DishPaidMoney
                    // is not read here because the amount already went onto the table line.
                    string zengsong = decimal.Parse(orderDishRow["DishZengSongNum"].ToString()) > 0 ?
                                  "(含赠" + GetUnitFormatter(decimal.Parse(orderDishRow["DishZengSongNum"].ToString()), orderDishRow["UnitName"].ToString().Trim()) + ")" : "";
                    if (!param.showZengSongNum)
                    {
                        zengsong = "";
                    }
                    //=(数量+赠送)
                    dishPriceRow = GetUnitFormatter(decimal.Parse(orderDishRow["DishNum"].ToString()) + decimal.Parse(orderDishRow["DishZengSongNum"].ToString()), orderDishRow["UnitName"].ToString().Trim()) + zengsong +
                               orderDishRow["UnitName"].ToString().Trim();
                }
                //联台规则
                if (LianTaiNum > 1)
                {
                    // The '×n席' suffix goes on before the count part, so the count follows the
                    // table suffix in the final text.
                    dishPriceRow += "×" + LianTaiNum + "席";
                }
                //条打印
                string dishTZS = "";
                if (!Object.Equals(null, orderDishRow["DishTZS"]) && decimal.Parse(orderDishRow["DishTZS"].ToString()) != 0)
                {
                    // In this layout the count is wrapped with showDishFont rather than
                    // showDishNumFont, and it is appended to the quantity text instead of getting
                    // a line of its own.
                    dishTZS = GetAnotherPrintCmd("(" + orderDishRow["DishTZS"].ToString() + "条/只)", 0, Convert.ToInt32(param.showDishFont));
                }
                dishPriceRow += dishTZS;
                if (isChaiFen)
                {
                    // Because the tag is prefixed after the count was appended, it leads the whole
                    // quantity text: '(赠)', then quantity, unit, table suffix and count.
                    dishPriceRow = (iszengsong ? "(赠)" : "") + dishPriceRow;
                }
                if (param.showNewLineForKWZF)
                {
                    // With the note on its own line, the dish line reads prefix, name, one space,
                    // then the quantity text. Name 'A' with quantity text 'Q' and no prefix gives
                    // 'A Q', and the note follows on the next GetPrintLine call.
                    zhiZuoDanText.Append(DanJu.GetPrintLine((param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " " + dishName + " " + dishPriceRow : (param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 " + dishName + " " + dishPriceRow : dishName + " " + dishPriceRow)), 0, Convert.ToInt32(param.showDishFont)));
                    zhiZuoDanText.Append(DanJu.GetPrintLine(dishMemo5, 0, Convert.ToInt32(param.showDishFont)));
                }
                else
                {
                    // The folded form puts the note between name and quantity, so name 'A', note
                    // '(微辣)' and quantity 'Q' give 'A(微辣) Q'.
                    zhiZuoDanText.Append(DanJu.GetPrintLine(param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " " + dishName + dishMemo5 + " " + dishPriceRow : (param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 " + dishName + dishMemo5 + " " + dishPriceRow : dishName + dishMemo5 + " " + dishPriceRow), 0, Convert.ToInt32(param.showDishFont)));
                }

                //套菜、面促单用
                if (orderDishRow.ContainsKey("Memo6") && !Object.Equals(null, orderDishRow["Memo6"]) && !string.IsNullOrEmpty(orderDishRow["Memo6"].ToString().Trim()))
                {
                    // This shares the write-back of the side-item font into param described for
                    // the one-line layout; a value set here persists for later slips.
                    param.showDishPeiCaiFont = param.showDishPeiCaiFont == null ? param.showDishFont : param.showDishPeiCaiFont;
                    String peicaiName = orderDishRow["Memo6"].ToString().Trim();
                    if (!string.IsNullOrEmpty(peicaiName))
                    {
                        foreach (string pcName in peicaiName.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            zhiZuoDanText.Append(DanJu.GetPrintLine(" (配)" + pcName, 0, int.Parse(param.showDishPeiCaiFont)));
                        }
                    }
                }
                if (!string.IsNullOrEmpty(orderdesc))
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("备注:" + RemoveNewlineSymbol(orderdesc), 0, Convert.ToInt32(param.showDishFont)));
                }
                if (!string.IsNullOrEmpty(zhuoTaiDesc))
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("桌台备注:" + RemoveNewlineSymbol(zhuoTaiDesc), 0, Convert.ToInt32(param.showDishFont)));
                }
                // Gift reasons are keyed by UID, the same as in the one-line layout, and printed
                // with showDishFont.
                GetZhiZuoDanDishZengSongResonPrintText(zhiZuoDanText, dtZengSongDishResonSource, orderDishRow["UID"].ToString(), Convert.ToInt32(param.showDishFont)
                     , param.showZengSongReson);
                // The foot rule is unchanged: the table name plus optional page text, or the page
                // text alone when only showPageNum is on.
                if (param.showBottomZhuoTai)
                {
                    string pageNumStr = param.showPageNum ? " " + strPageNum : "";
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName + pageNumStr, 1, Convert.ToInt32(param.showZhuoTaiFont)));
                }
                else if (param.showPageNum)
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine(strPageNum, 1, Convert.ToInt32(param.showZhuoTaiFont)));
                }

                //预计送达时间
                if (wmArriveTime != "")
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("预计送达时间:" + wmArriveTime, 0, 3));
                }

                // The HuaCaiNum marker line bypasses GetPrintLine here too and ends with CR LF.
                if (param.showZhiZuoDanHuaDanHao && !Object.Equals(null, orderDishRow["HuaCaiNum"]) && !string.IsNullOrEmpty(orderDishRow["HuaCaiNum"].ToString().Trim()))
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append("[tiaoma]" + orderDishRow["HuaCaiNum"].ToString().Trim() + "\r\n");
                }

                zhiZuoDanText.Append(PrintBlank());
                // The slip closes with a blank line and a cut, exactly as in the one-line layout.
                zhiZuoDanText.Append(PrintCutPage());
                #endregion 两条高打印
            }
        }
        
        protected override void AddZhiZuoDanTaoCanText(StringBuilder zhiZuoDanText
            , Dictionary<string, object> orderPackageDishRow, string zhuoTaiName, string peopleNum
            , Dictionary<string, object> packageDishInfo, string orderdesc, decimal paramDishNum, decimal paramMoney
            , bool iszengsong, bool isChaiFen
            , DataTable dtZengSongDishResonSource, string tmlcName, string ordercode, string strPageNum, string wmArriveTime, string zhuoTaiDesc)
        {
            // Builds a slip for one item inside a package. orderPackageDishRow describes the item
            // and packageDishInfo describes the package it belongs to. In whole mode the item
            // quantity is multiplied by the package quantity, and a footer line names the package.
            // packageDishInfo must hold DishName, DishNum, DishZengSongNum and UnitName, and each
            // numeric value must parse as a decimal.
            string dishStatus = orderPackageDishRow["DishStatusDesc"].ToString().Trim();
            string dishName = orderPackageDishRow["DishName"].ToString().Trim();
            // The alias rule matches the ordinary dish: DishName2 goes after a space when
            // showDishAlias is on.
            if (param.showDishAlias)
            {
                dishName += " " + orderPackageDishRow["DishName2"].ToString().Trim();
            }
            #region 一条高打印，基础模板
            // As before, only selTemplate "1" selects the one-line layout.
            if (param.selTemplate == "1")
            {
                generateDanJuTitleName(zhiZuoDanText);
                if (string.Equals(Settings.GetSystemConfig("IsGenerateOrderCodeForWebOrder", "0"), "1"))
                {
                    zhiZuoDanText.Append(GetOrderIndex(ordercode));
                }
                else
                {
                    zhiZuoDanText.Append(PrintSeparatedLine());
                }
                if (param.showZhangDanHao)
                {
                    zhiZuoDanText.Append(DanJu.GetPrintLine("单号：" + ordercode, 0, 0));//单号加粗
                }
                zhiZuoDanText.Append(DanJu.GetPrintLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 0, Convert.ToInt32(param.showTimeFont)));
                // The guest count goes on the staff line or the table line depending on
                // showPeopleNumBigFont, never both.
                zhiZuoDanText.Append(DanJu.GetPrintLine("点菜员：" + orderPackageDishRow["SongDanUserName"].ToString().Trim() + (!param.showPeople ? "" : ((!param.showPeopleNumBigFont ? "  人数：" + peopleNum + "人" : ""))), 0, 0));
                zhiZuoDanText.Append(PrintBlank());
                //桌台
                zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName + (!param.showPeople ? "" : ((param.showPeopleNumBigFont ? " (" + peopleNum + "人)" : ""))) + (string.IsNullOrEmpty(tmlcName) ? "" : (param.showTMLC ? "-" + tmlcName : ""))
                    , 1, Convert.ToInt32(param.showZhuoTaiFont)));
                //菜品
                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 1));//空两格
                //做法
                string dishMemo5 = string.Empty;
                // ZuoFaNames must not be null in this method, because ToString is called on it
                // directly; KouWeiNames keeps its null check. Blank or '无' values are skipped as
                // before.
                if (orderPackageDishRow["ZuoFaNames"].ToString().Trim() != "" && orderPackageDishRow["ZuoFaNames"].ToString().Trim() != "无")
                {
                    dishMemo5 = dishMemo5 + orderPackageDishRow["ZuoFaNames"].ToString().Trim();
                }
                if (!Object.Equals(null, orderPackageDishRow["KouWeiNames"]) && !string.IsNullOrEmpty(orderPackageDishRow["KouWeiNames"].ToString().Trim()) && !Object.Equals(orderPackageDishRow["KouWeiNames"].ToString().Trim(), "无"))
                {
                    if (dishMemo5 != "")
                    {
                        dishMemo5 = dishMemo5 + " " + orderPackageDishRow["KouWeiNames"].ToString().Trim();
                    }
                    else
                    {
                        dishMemo5 = dishMemo5 + orderPackageDishRow["KouWeiNames"].ToString().Trim();
                    }
                }
                if (!string.IsNullOrEmpty(dishMemo5))//加括号
                {
                    //加括号
                    dishMemo5 = "(" + dishMemo5 + ")";
                }
                if (param.showNewLineForKWZF)
                {
                    // '(套)' sits between the status prefix and the name, so status 'S' and item
                    // 'A' give 'S (套)A'. The '即 ' case gives '即 (套)A', and with no prefix it is
                    // '(套)A'.
                    zhiZuoDanText.Append(DanJu.GetPrintLine(
                        (param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " " + "(套)" + dishName : (param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 " + "(套)" + dishName : "(套)" + dishName))
                        , 0, Convert.ToInt32(param.showDishFont)));
                    zhiZuoDanText.Append(DanJu.GetPrintLine(dishMemo5, 0, Convert.ToInt32(param.showDishFont)));
                }
                else
                {
                    // The folded form appends the bracketed note straight after the name, so item
                    // 'A' with note '(微辣)' prints '(套)A(微辣)'.
                    zhiZuoDanText.Append(DanJu.GetPrintLine((param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " " + "(套)" + dishName + dishMemo5.Trim() : (param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 " + "(套)" + dishName + dishMemo5.Trim() : "(套)" + dishName + dishMemo5.Trim()))
                        , 0, Convert.ToInt32(param.showDishFont)));
                }
                // Side items from Memo6 print one per comma-separated piece, as for ordinary
                // dishes, and they also write the font fallback into param.
                if (orderPackageDishRow.ContainsKey("Memo6") && !Object.Equals(null, orderPackageDishRow["Memo6"]) && !string.IsNullOrEmpty(orderPackageDishRow["Memo6"].ToString().Trim()))
                {
                    param.showDishPeiCaiFont = param.showDishPeiCaiFont == null ? param.showDishFont : param.showDishPeiCaiFont;
                    String peicaiName = orderPackageDishRow["Memo6"].ToString().Trim();
                    if (!string.IsNullOrEmpty(peicaiName))
                    {
                        foreach (string pcName in peicaiName.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            zhiZuoDanText.Append(DanJu.GetPrintLine(" (配)" + pcName, 0, int.Parse(param.showDishPeiCaiFont)));
                        }
                    }
                }
                //底部数量和金额
                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 1));//空两格
                string dishPriceRow = string.Empty;
                // Split mode prints paramDishNum with the item's unit and an optional '(赠)' tag;
                // neither the item nor the package quantities are read.
                if (isChaiFen)
                {
                    dishPriceRow = "数量:" + (iszengsong ? "(赠)" : "") + GetUnitFormatter(paramDishNum, orderPackageDishRow["UnitName"].ToString().Trim()) + orderPackageDishRow["UnitName"].ToString().Trim();
                }
                else
                {
                    //=(单品菜品退送+单品菜品赠送)*(单品包含数量+单品包含赠送)
                    decimal dishNum = (decimal.Parse(orderPackageDishRow["DishNum"].ToString()) + decimal.Parse(orderPackageDishRow["DishZengSongNum"].ToString())) * (decimal.Parse(packageDishInfo["DishNum"].ToString()) + decimal.Parse(packageDishInfo["DishZengSongNum"].ToString()));
                    //(赠)=单品赠送*单品包含数量+（单品菜品退送+单品菜品赠送）*单品包含赠送
                    string zengsongShow = ((decimal.Parse(orderPackageDishRow["DishZengSongNum"].ToString()) > 0 || decimal.Parse(packageDishInfo["DishZengSongNum"].ToString()) > 0) ?
                       "(含赠" + GetUnitFormatter(decimal.Parse(orderPackageDishRow["DishZengSongNum"].ToString()) * decimal.Parse(packageDishInfo["DishNum"].ToString()) + (decimal.Parse(orderPackageDishRow["DishNum"].ToString()) + decimal.Parse(orderPackageDishRow["DishZengSongNum"].ToString())) * decimal.Parse(packageDishInfo["DishZengSongNum"].ToString()), orderPackageDishRow["UnitName"].ToString().Trim()) + ")" : "");
                    // The whole-mode total just computed is (item DishNum + item DishZengSongNum)
                    // × (package DishNum + package DishZengSongNum). The gifted part is item
                    // DishZengSongNum × package DishNum + (item DishNum + item DishZengSongNum) ×
                    // package DishZengSongNum. With item 2 plus 1 gifted and package 1 plus 1
                    // gifted, that is 3 × 2 = 6 in total and 1 × 1 + 3 × 1 = 4 gifted.
                    if (!param.showZengSongNum)
                    {
                        zengsongShow = "";
                    }
                    //=(单品菜品数量+单品菜品赠送)*单品退送
                    dishPriceRow = "数量:" + GetUnitFormatter(dishNum, orderPackageDishRow["UnitName"].ToString().Trim()) + zengsongShow +
                               orderPackageDishRow["UnitName"].ToString().Trim();
                    // The amount shown in whole mode is the item row's DishPaidMoney;
                    // packageDishInfo supplies no money here.
                    paramMoney = decimal.Parse(orderPackageDishRow["DishPaidMoney"].ToString());
                }
                //联台规则
                if (LianTaiNum > 1)
                {
                    // The table suffix uses '×' on the quantity line, for example '×2席' when
                    // LianTaiNum is 2.
                    dishPriceRow += "×" + LianTaiNum + "席";
                }
                //金额单打印
                string ZhiZuoDanPrice2 = string.Empty;
                if (param.showZhiZuoDanPrice)
                {
                    ZhiZuoDanPrice2 = GetAnotherPrintCmd("  金额:" + Formatter.DecimalFormatter(paramMoney), 0, Convert.ToInt32(param.showDishNumFont));
                }
                //条打印,原始代码虽然判断了是否套餐，但是打印的条数dishTZS来自订菜明细，不存在问题，可以在这里就判断是或套餐，则dishTZS为空，如果订菜明细存在该条则打印多行“(0条/只)”，影响美观
                string dishTZS = "";
                // A zero or null DishTZS leaves the count empty. Otherwise the raw text goes
                // inside '(…条/只)' with showDishNumFont.
                if (!Object.Equals(null, orderPackageDishRow["DishTZS"]) && decimal.Parse(orderPackageDishRow["DishTZS"].ToString()) != 0)
                {
                    dishTZS = GetAnotherPrintCmd("(" + orderPackageDishRow["DishTZS"].ToString() + "条/只)", 0, Convert.ToInt32(param.showDishNumFont));
                }
                // The quantity line passes 1 as the second GetPrintLine argument only when neither
                // a count nor an amount follows.
                if (string.IsNullOrEmpty(dishTZS))
                {
                    if (string.IsNullOrEmpty(ZhiZuoDanPrice2))
                    {
                        zhiZuoDanText.Append(DanJu.GetPrintLine(dishPriceRow, 1, Convert.ToInt32(param.showDishNumFont)));
                    }
                    else
                    {
                        zhiZuoDanText.Append(DanJu.GetPrintLine(dishPriceRow + ZhiZuoDanPrice2, 0, Convert.ToInt32(param.showDishNumFont)));
                    }
                }
                else
                {
                    zhiZuoDanText.Append(DanJu.GetPrintLine(dishPriceRow + dishTZS, 0, Convert.ToInt32(param.showDishNumFont)));
                }
                //多打印一个行套餐分割线
                //底部
                zhiZuoDanText.Append(PrintBlank());
                // The footer shows the package name inside '套餐【…】' and its ordered plus gifted
                // count in the package's own unit; neither value is trimmed. With package DishNum
                // 1, DishZengSongNum 1, unit '份' and LianTaiNum 2, GetUnitFormatter receives 2 and
                // the line ends in '份x2席'. This suffix uses a plain letter x. The third argument
                // is the literal 1.
                zhiZuoDanText.Append(DanJu.GetPrintLine("套餐【" + packageDishInfo["DishName"].ToString() + "】"
                    + GetUnitFormatter(decimal.Parse(packageDishInfo["DishNum"].ToString()) + decimal.Parse(packageDishInfo["DishZengSongNum"].ToString()), packageDishInfo["UnitName"].ToString())
                    + packageDishInfo["UnitName"].ToString() + (LianTaiNum > 1 ? "x" + LianTaiNum + "席" : ""), 0, 1));
                // Order remarks and then table remarks follow the footer, each only when non-empty
                // and each preceded by a blank line.
                if (!string.IsNullOrEmpty(orderdesc))
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("备注:" + RemoveNewlineSymbol(orderdesc), 0, Convert.ToInt32(param.showDishFont)));
                }
                if (!string.IsNullOrEmpty(zhuoTaiDesc))
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("桌台备注:" + RemoveNewlineSymbol(zhuoTaiDesc), 0, Convert.ToInt32(param.showDishFont)));
                }
                // Gift reasons for package items are keyed by OrderZhuoTaiDishID rather than UID.
                GetZhiZuoDanDishZengSongResonPrintText(zhiZuoDanText, dtZengSongDishResonSource, orderPackageDishRow["OrderZhuoTaiDishID"].ToString(), Convert.ToInt32(param.showDishFont)
                    , param.showZengSongReson);
                // The foot rule matches the ordinary dish: the table name plus optional page text,
                // or the page text alone.
                if (param.showBottomZhuoTai)
                {
                    string pageNumStr = param.showPageNum ? " " + strPageNum : "";
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName + pageNumStr, 1, Convert.ToInt32(param.showZhuoTaiFont)));
                }
                else if (param.showPageNum)
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine(strPageNum, 1, Convert.ToInt32(param.showZhuoTaiFont)));
                }

                //预计送达时间
                if (wmArriveTime != "")
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("预计送达时间:" + wmArriveTime, 0, 3));
                }
                // The HuaCaiNum marker line is written raw, with CR LF, when the switch is on and
                // the value is non-blank.
                if (param.showZhiZuoDanHuaDanHao && !Object.Equals(null, orderPackageDishRow["HuaCaiNum"]) && !string.IsNullOrEmpty(orderPackageDishRow["HuaCaiNum"].ToString().Trim()))
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append("[tiaoma]" + orderPackageDishRow["HuaCaiNum"].ToString().Trim() + "\r\n");
                }
                zhiZuoDanText.Append(PrintBlank());
                zhiZuoDanText.Append(PrintCutPage());
            }
            #endregion 一条高打印，基础模板
            else
            {
                #region 两条高打印
                //第一行开头打印
                string ZhiZuoDanPrice = string.Empty;
                // In the two-line package layout the amount comes from the item row's
                // DishPaidMoney in whole mode and from paramMoney in split mode, and it ends up on
                // the table line.
                if (param.showZhiZuoDanPrice && !isChaiFen)
                {
                    ZhiZuoDanPrice = "   金额:" + Formatter.DecimalFormatter(decimal.Parse(orderPackageDishRow["DishPaidMoney"].ToString()));
                }
                else if (param.showZhiZuoDanPrice && isChaiFen)
                {
                    ZhiZuoDanPrice = "   金额:" + Formatter.DecimalFormatter(paramMoney);
                }
                generateDanJuTitleName(zhiZuoDanText);
                if (string.Equals(Settings.GetSystemConfig("IsGenerateOrderCodeForWebOrder", "0"), "1"))
                {
                    zhiZuoDanText.Append(GetOrderIndex(ordercode));
                }
                else
                {
                    zhiZuoDanText.Append(PrintSeparatedLine());
                }
                if (param.showZhangDanHao)
                {
                    zhiZuoDanText.Append(DanJu.GetPrintLine("单号：" + ordercode, 0, 0));//单号加粗
                }
                // The time and the wrapped staff text share one line with showTimeFont, as in the
                // ordinary-dish two-line layout.
                zhiZuoDanText.Append(DanJu.GetPrintLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") +
                    GetAnotherPrintCmd(" 点菜员：" + orderPackageDishRow["SongDanUserName"].ToString().Trim() + (!param.showPeople ? "" : ((!param.showPeopleNumBigFont ? "  人数：" + peopleNum + "人" : ""))), 0, 0)
                    , 0, Convert.ToInt32(param.showTimeFont)));
                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 0));
                // The table line is table name, then '(n人)' with no space when the big-font count
                // is on, then the '-' tmlcName suffix, then the prepared amount.
                zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName + (!param.showPeople ? "" : ((param.showPeopleNumBigFont ? "(" + peopleNum + "人)" : ""))) + (string.IsNullOrEmpty(tmlcName) ? "" : (param.showTMLC ? "-" + tmlcName : ""))
                    + ZhiZuoDanPrice, 0, Convert.ToInt32(param.showZhuoTaiFont)));
                //菜品信息
                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 0));
                //做法
                string dishMemo5 = string.Empty;
                // Here too ZuoFaNames is read without a null check, so it must be present and
                // non-null.
                if (orderPackageDishRow["ZuoFaNames"].ToString().Trim() != "" && orderPackageDishRow["ZuoFaNames"].ToString().Trim() != "无")
                {
                    dishMemo5 = dishMemo5 + orderPackageDishRow["ZuoFaNames"].ToString().Trim();
                }
                if (!Object.Equals(null, orderPackageDishRow["KouWeiNames"]) && !string.IsNullOrEmpty(orderPackageDishRow["KouWeiNames"].ToString().Trim()) && !Object.Equals(orderPackageDishRow["KouWeiNames"].ToString().Trim(), "无"))
                {
                    if (dishMemo5 != "")
                    {
                        dishMemo5 = dishMemo5 + " " + orderPackageDishRow["KouWeiNames"].ToString().Trim();
                    }
                    else
                    {
                        dishMemo5 = dishMemo5 + orderPackageDishRow["KouWeiNames"].ToString().Trim();
                    }
                }
                if (!string.IsNullOrEmpty(dishMemo5))//加括号
                {
                    //加括号
                    dishMemo5 = "(" + dishMemo5 + ")";
                }
                //数量
                string dishPriceRow = string.Empty;
                if (isChaiFen)
                {
                    // Split mode uses paramDishNum and the item unit. The '(赠)' tag is prefixed
                    // later, after the count, so it ends up at the very front.
                    dishPriceRow = GetUnitFormatter(paramDishNum, orderPackageDishRow["UnitName"].ToString().Trim()) + orderPackageDishRow["UnitName"].ToString().Trim();
                }
                else
                {
                    //=(单品菜品退送+单品菜品赠送)*(单品包含数量+单品包含赠送)
                    decimal dishNum = (decimal.Parse(orderPackageDishRow["DishNum"].ToString()) + decimal.Parse(orderPackageDishRow["DishZengSongNum"].ToString())) * (decimal.Parse(packageDishInfo["DishNum"].ToString()) + decimal.Parse(packageDishInfo["DishZengSongNum"].ToString()));
                    //(赠)=单品赠送*单品包含数量+（单品菜品退送+单品菜品赠送）*单品包含赠送
                    string zengsongShow = ((decimal.Parse(orderPackageDishRow["DishZengSongNum"].ToString()) > 0 || decimal.Parse(packageDishInfo["DishZengSongNum"].ToString()) > 0) ?
                        "(含赠" + GetUnitFormatter(decimal.Parse(orderPackageDishRow["DishZengSongNum"].ToString()) * decimal.Parse(packageDishInfo["DishNum"].ToString()) + (decimal.Parse(orderPackageDishRow["DishNum"].ToString()) + decimal.Parse(orderPackageDishRow["DishZengSongNum"].ToString())) * decimal.Parse(packageDishInfo["DishZengSongNum"].ToString()), orderPackageDishRow["UnitName"].ToString().Trim()) + ")" : "");
                    // The whole-mode numbers follow the same product formula as the one-line
                    // package layout: item 2 plus 1 gifted with package 1 plus 1 gifted gives 6 in
                    // total and 4 gifted. showZengSongNum hides only the note.
                    if (!param.showZengSongNum)
                    {
                        zengsongShow = "";
                    }
                    //=(单品菜品数量+单品菜品赠送)*单品退送
                    dishPriceRow = GetUnitFormatter(dishNum, orderPackageDishRow["UnitName"].ToString().Trim()) + zengsongShow +
                               orderPackageDishRow["UnitName"].ToString().Trim();
                }
                //联台规则
                if (LianTaiNum > 1)
                {
                    // The '×n席' suffix is attached before the count text.
                    dishPriceRow += "×" + LianTaiNum + "席";
                }
                //条打印,原始代码虽然判断了是否套餐，但是打印的条数dishTZS来自订菜明细，不存在问题，可以在这里就判断是或套餐，则dishTZS为空，如果订菜明细存在该条则打印多行“(0条/只)”，影响美观
                string dishTZS = "";
                if (!Object.Equals(null, orderPackageDishRow["DishTZS"]) && decimal.Parse(orderPackageDishRow["DishTZS"].ToString()) != 0)
                {
                    // The count here is wrapped with the literal 2 as its last argument rather
                    // than a configured font.
                    dishTZS = GetAnotherPrintCmd("(" + orderPackageDishRow["DishTZS"].ToString() + "条/只)", 0, 2);
                }
                dishPriceRow += dishTZS;
                if (isChaiFen)
                {
                    // With iszengsong true in split mode, the final quantity text reads '(赠)' plus
                    // quantity, unit, table suffix and count.
                    dishPriceRow = (iszengsong ? "(赠)" : "") + dishPriceRow;
                }
                if (param.showNewLineForKWZF)
                {
                    // On the note-on-its-own-line path, status 'S', item 'A' and quantity text 'Q'
                    // give 'S (套)A Q', and the trimmed note prints on the following line.
                    zhiZuoDanText.Append(DanJu.GetPrintLine((param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " " + "(套)" + dishName + " " + dishPriceRow : (param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 " + "(套)" + dishName + " " + dishPriceRow : "(套)" + dishName + " " + dishPriceRow))
                        , 0, Convert.ToInt32(param.showDishFont)));
                    zhiZuoDanText.Append(DanJu.GetPrintLine(dishMemo5.Trim(), 0, Convert.ToInt32(param.showDishFont)));
                }
                else
                {
                    // The folded form places the note between name and quantity: '(套)A(微辣) Q' when
                    // there is no prefix.
                    zhiZuoDanText.Append(DanJu.GetPrintLine(param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " " + "(套)" + dishName + dishMemo5.Trim() + " " + dishPriceRow : (param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 " + "(套)" + dishName + dishMemo5.Trim() + " " + dishPriceRow : "(套)" + dishName + dishMemo5.Trim() + " " + dishPriceRow)
                        , 0, Convert.ToInt32(param.showDishFont)));
                }

                if (orderPackageDishRow.ContainsKey("Memo6") && !Object.Equals(null, orderPackageDishRow["Memo6"]) && !string.IsNullOrEmpty(orderPackageDishRow["Memo6"].ToString().Trim()))
                {
                    // The side-item font fallback is written into param here as well, so it
                    // persists for later slips.
                    param.showDishPeiCaiFont = param.showDishPeiCaiFont == null ? param.showDishFont : param.showDishPeiCaiFont;
                    String peicaiName = orderPackageDishRow["Memo6"].ToString().Trim();
                    if (!string.IsNullOrEmpty(peicaiName))
                    {
                        foreach (string pcName in peicaiName.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            zhiZuoDanText.Append(DanJu.GetPrintLine(" (配)" + pcName, 0, int.Parse(param.showDishPeiCaiFont)));
                        }
                    }
                }
                //底部
                zhiZuoDanText.Append(PrintBlank());
                // The footer names the package and its ordered plus gifted count, adding 'x' plus
                // LianTaiNum and '席' when LianTaiNum is above 1.
                zhiZuoDanText.Append(DanJu.GetPrintLine("套餐【" + packageDishInfo["DishName"].ToString() + "】"
                    + GetUnitFormatter(decimal.Parse(packageDishInfo["DishNum"].ToString()) + decimal.Parse(packageDishInfo["DishZengSongNum"].ToString()), packageDishInfo["UnitName"].ToString())
                    + packageDishInfo["UnitName"].ToString() + (LianTaiNum > 1 ? "x" + LianTaiNum + "席" : ""), 0, 1));
                if (!string.IsNullOrEmpty(orderdesc))
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("备注:" + RemoveNewlineSymbol(orderdesc), 0, Convert.ToInt32(param.showDishFont)));
                }
                if (!string.IsNullOrEmpty(zhuoTaiDesc))
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("桌台备注:" + RemoveNewlineSymbol(zhuoTaiDesc), 0, Convert.ToInt32(param.showDishFont)));
                }
                // Gift reasons are again keyed by OrderZhuoTaiDishID with showDishFont.
                GetZhiZuoDanDishZengSongResonPrintText(zhiZuoDanText, dtZengSongDishResonSource, orderPackageDishRow["OrderZhuoTaiDishID"].ToString(), Convert.ToInt32(param.showDishFont)
                    , param.showZengSongReson);
                if (param.showBottomZhuoTai)
                {
                    string pageNumStr = param.showPageNum ? " " + strPageNum : "";
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName + pageNumStr, 1, Convert.ToInt32(param.showZhuoTaiFont)));
                }
                else if (param.showPageNum)
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine(strPageNum, 1, Convert.ToInt32(param.showZhuoTaiFont)));
                }

                //预计送达时间
                if (wmArriveTime != "")
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("预计送达时间:" + wmArriveTime, 0, 3));
                }
                // The HuaCaiNum marker line is written raw, with CR LF, before the final blank
                // line and cut.
                if (param.showZhiZuoDanHuaDanHao && !Object.Equals(null, orderPackageDishRow["HuaCaiNum"]) && !string.IsNullOrEmpty(orderPackageDishRow["HuaCaiNum"].ToString().Trim()))
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append("[tiaoma]" + orderPackageDishRow["HuaCaiNum"].ToString().Trim() + "\r\n");
                }

                zhiZuoDanText.Append(PrintBlank());
                zhiZuoDanText.Append(PrintCutPage());
                #endregion 两条高打印
            }
        }

        protected override void AddZhiZuoDanTextForChaiFen(StringBuilder zhiZuoDanText, Dictionary<string, object> orderDishRow
            , string zhuoTaiName, string peopleNum, string orderdesc, decimal paramDishNum, decimal paramMoney, bool iszengsong, string tmlcName,
            string orderCode, string zhuoTaiDesc)
        {
            // Builds a slip for a split portion of an ordinary dish. The quantity always comes
            // from paramDishNum and the amount from paramMoney, the '(赠)' tag follows iszengsong,
            // and LianTaiNum adds '×n席' directly to the quantity text. The header goes straight
            // from order index or separator to the time line. The foot shows the table name alone
            // when showBottomZhuoTai is on, and dishName is used without the alias.
            string dishStatus = orderDishRow["DishStatusDesc"].ToString().Trim();
            string dishName = orderDishRow["DishName"].ToString().Trim();
            #region 一条高打印，基础模板
            // Only selTemplate "1" selects this layout; any other value uses the two-line form
            // below.
            if (param.selTemplate == "1")
            {
                generateDanJuTitleName(zhiZuoDanText);
                // The same setting test as in the other methods picks the order index or a
                // separator line.
                if (string.Equals(Settings.GetSystemConfig("IsGenerateOrderCodeForWebOrder", "0"), "1"))
                {
                    zhiZuoDanText.Append(GetOrderIndex(orderCode));
                }
                else
                {
                    zhiZuoDanText.Append(PrintSeparatedLine());
                }
                zhiZuoDanText.Append(DanJu.GetPrintLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 0, Convert.ToInt32(param.showTimeFont)));
                // The guest count sits here only when showPeople is on and the big-font count is
                // off; otherwise the table line carries it.
                zhiZuoDanText.Append(DanJu.GetPrintLine("点菜员：" + orderDishRow["SongDanUserName"].ToString().Trim() + (!param.showPeople ? "" : ((!param.showPeopleNumBigFont ? "  人数：" + peopleNum + "人" : ""))), 0, 0));
                zhiZuoDanText.Append(PrintBlank());
                //桌台行
                zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName + (!param.showPeople ? "" : ((param.showPeopleNumBigFont ? " (" + peopleNum + "人)" : ""))) + (string.IsNullOrEmpty(tmlcName) ? "" : (param.showTMLC ? "-" + tmlcName : ""))
                    , 1, Convert.ToInt32(param.showZhuoTaiFont)));
                //菜品行
                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 1));
                //做法口味
                string dishMemo5 = string.Empty;
                // Both ZuoFaNames and KouWeiNames are read with ToString directly in this method,
                // so both must be present and non-null. Blank or '无' values are still skipped.
                if (orderDishRow["ZuoFaNames"].ToString().Trim() != "" && orderDishRow["ZuoFaNames"].ToString().Trim() != "无")
                {
                    dishMemo5 = dishMemo5 + orderDishRow["ZuoFaNames"].ToString().Trim();
                }
                if (orderDishRow["KouWeiNames"].ToString().Trim() != "" && orderDishRow["KouWeiNames"].ToString().Trim() != "无")
                {
                    if (dishMemo5 != "")
                    {
                        dishMemo5 = dishMemo5 + " " + orderDishRow["KouWeiNames"].ToString().Trim();
                    }
                    else
                    {
                        dishMemo5 = dishMemo5 + orderDishRow["KouWeiNames"].ToString().Trim();
                    }
                }
                if (!string.IsNullOrEmpty(dishMemo5))//加括号
                {
                    dishMemo5 = "(" + dishMemo5 + ")";
                }
                // The prefix and note placement follow the same rules as AddZhiZuoDanText: a
                // status or '即 ' goes in front, and the note goes either on its own line or glued
                // to the name.
                if (param.showNewLineForKWZF)
                {
                    zhiZuoDanText.Append(DanJu.GetPrintLine((param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " " + dishName : (param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 " + dishName : dishName))
                        , 0, Convert.ToInt32(param.showDishFont)));
                    zhiZuoDanText.Append(DanJu.GetPrintLine(dishMemo5, 0, Convert.ToInt32(param.showDishFont)));
                }
                else
                {
                    zhiZuoDanText.Append(DanJu.GetPrintLine((param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " " + dishName + dishMemo5 : (param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 " + dishName + dishMemo5 : dishName + dishMemo5))
                        , 0, Convert.ToInt32(param.showDishFont)));
                }
                // Side items from Memo6 are printed one per comma-separated piece with the shared
                // side-item font.
                if (orderDishRow.ContainsKey("Memo6") && !Object.Equals(null, orderDishRow["Memo6"]) && !string.IsNullOrEmpty(orderDishRow["Memo6"].ToString().Trim()))
                {
                    param.showDishPeiCaiFont = param.showDishPeiCaiFont == null ? param.showDishFont : param.showDishPeiCaiFont;
                    String peicaiName = orderDishRow["Memo6"].ToString().Trim();
                    if (!string.IsNullOrEmpty(peicaiName))
                    {
                        foreach (string pcName in peicaiName.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            zhiZuoDanText.Append(DanJu.GetPrintLine(" (配)" + pcName, 0, int.Parse(param.showDishPeiCaiFont)));
                        }
                    }
                }
                //底部
                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 1));
                // With paramDishNum 0.5, unit '份', iszengsong true and LianTaiNum 2, the text is
                // '数量:(赠)', then GetUnitFormatter's result for 0.5, then '份×2席'. A LianTaiNum of 1
                // or below adds nothing.
                string dishPriceRow = "数量:" + (iszengsong ? "(赠)" : "") + GetUnitFormatter(paramDishNum, orderDishRow["UnitName"].ToString().Trim()) + orderDishRow["UnitName"].ToString().Trim() + (LianTaiNum <= 1 ? "" : "×" + LianTaiNum + "席");
                //金额单打印
                string ZhiZuoDanPrice2 = string.Empty;
                // The amount is paramMoney exactly as passed; nothing from the row replaces it.
                if (param.showZhiZuoDanPrice)
                {
                    ZhiZuoDanPrice2 = GetAnotherPrintCmd("  金额:" + Formatter.DecimalFormatter(paramMoney), 0, Convert.ToInt32(param.showDishNumFont));
                }
                //条打印
                string dishTZS = "";
                // A non-zero DishTZS adds a '(n条/只)' part using the raw row text and
                // showDishNumFont.
                if (!Object.Equals(null, orderDishRow["DishTZS"]) && decimal.Parse(orderDishRow["DishTZS"].ToString()) != 0)
                {
                    dishTZS = GetAnotherPrintCmd("(" + orderDishRow["DishTZS"].ToString() + "条/只)", 0, Convert.ToInt32(param.showDishNumFont));
                }
                // With nothing after the quantity, the line is passed 1 as its second argument.
                // Otherwise the quantity, count and amount parts are joined and passed with 0.
                if (string.IsNullOrEmpty(dishTZS))
                {
                    if (string.IsNullOrEmpty(ZhiZuoDanPrice2))
                    {
                        zhiZuoDanText.Append(DanJu.GetPrintLine(dishPriceRow, 1, Convert.ToInt32(param.showDishNumFont)));
                    }
                    else
                    {
                        zhiZuoDanText.Append(DanJu.GetPrintLine(dishPriceRow + ZhiZuoDanPrice2, 0, Convert.ToInt32(param.showDishNumFont)));
                    }
                }
                else
                {
                    zhiZuoDanText.Append(DanJu.GetPrintLine(dishPriceRow + dishTZS + ZhiZuoDanPrice2, 0, Convert.ToInt32(param.showDishNumFont)));
                }
                //备注
                if (!string.IsNullOrEmpty(orderdesc))
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("备注:" + RemoveNewlineSymbol(orderdesc), 0, Convert.ToInt32(param.showDishFont)));
                }
                if (!string.IsNullOrEmpty(zhuoTaiDesc))
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("桌台备注:" + RemoveNewlineSymbol(zhuoTaiDesc), 0, Convert.ToInt32(param.showDishFont)));
                }
                // The foot line is the table name alone; no page text is added in this method.
                if (param.showBottomZhuoTai)
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName, 1, Convert.ToInt32(param.showZhuoTaiFont)));
                }

                // The HuaCaiNum marker line is appended raw, with CR LF, when enabled and
                // non-blank.
                if (param.showZhiZuoDanHuaDanHao && !Object.Equals(null, orderDishRow["HuaCaiNum"]) && !string.IsNullOrEmpty(orderDishRow["HuaCaiNum"].ToString().Trim()))
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append("[tiaoma]" + orderDishRow["HuaCaiNum"].ToString().Trim() + "\r\n");
                }
                // A final blank line and a cut close the split slip.
                zhiZuoDanText.Append(PrintBlank());
                zhiZuoDanText.Append(PrintCutPage());
            }
            #endregion 一条高打印，基础模板
            else
            {
                #region 两条高打印
                // In the two-line split layout, paramMoney goes onto the table line when
                // showZhiZuoDanPrice is on.
                string ZhiZuoDanPrice = string.Empty;
                if (param.showZhiZuoDanPrice)
                {
                    ZhiZuoDanPrice = "   金额:" + Formatter.DecimalFormatter(paramMoney);
                }
                generateDanJuTitleName(zhiZuoDanText);
                if (string.Equals(Settings.GetSystemConfig("IsGenerateOrderCodeForWebOrder", "0"), "1"))
                {
                    zhiZuoDanText.Append(GetOrderIndex(orderCode));
                }
                else
                {
                    zhiZuoDanText.Append(PrintSeparatedLine());
                }
                // The time and the wrapped staff text share one line, formatted with showTimeFont.
                zhiZuoDanText.Append(DanJu.GetPrintLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") +
                    GetAnotherPrintCmd(" 点菜员：" + orderDishRow["SongDanUserName"].ToString().Trim() + (!param.showPeople ? "" : ((!param.showPeopleNumBigFont ? "  人数：" + peopleNum + "人" : ""))), 0, 0), 0, Convert.ToInt32(param.showTimeFont)));
                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 0));//多空一行
                // The table line matches the other two-line layouts: '(n人)' with no leading space,
                // then the tmlcName suffix, then the amount.
                zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName + (!param.showPeople ? "" : ((param.showPeopleNumBigFont ? "(" + peopleNum + "人)" : ""))) + (string.IsNullOrEmpty(tmlcName) ? "" : (param.showTMLC ? "-" + tmlcName : ""))
                     + ZhiZuoDanPrice, 0, Convert.ToInt32(param.showZhuoTaiFont)));
                //菜品
                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 0));//多空一行
                //做法口味
                string dishMemo5 = string.Empty;
                // As in the one-line branch, both name columns must be non-null because ToString
                // is called on them directly.
                if (orderDishRow["ZuoFaNames"].ToString().Trim() != "" && orderDishRow["ZuoFaNames"].ToString().Trim() != "无")
                {
                    dishMemo5 = dishMemo5 + orderDishRow["ZuoFaNames"].ToString().Trim();
                }
                if (orderDishRow["KouWeiNames"].ToString().Trim() != "" && orderDishRow["KouWeiNames"].ToString().Trim() != "无")
                {
                    if (dishMemo5 != "")
                    {
                        dishMemo5 = dishMemo5 + " " + orderDishRow["KouWeiNames"].ToString().Trim();
                    }
                    else
                    {
                        dishMemo5 = dishMemo5 + orderDishRow["KouWeiNames"].ToString().Trim();
                    }
                }
                if (!string.IsNullOrEmpty(dishMemo5))//加括号
                {
                    dishMemo5 = "(" + dishMemo5 + ")";
                }
                // The quantity text is paramDishNum, the unit and the table suffix, with no label,
                // because it is appended to the dish line.
                string dishPriceRow = GetUnitFormatter(paramDishNum, orderDishRow["UnitName"].ToString().Trim()) + orderDishRow["UnitName"].ToString().Trim() + (LianTaiNum <= 1 ? "" : "×" + LianTaiNum + "席");
                //条打印
                string dishTZS = "";
                if (!Object.Equals(null, orderDishRow["DishTZS"]) && decimal.Parse(orderDishRow["DishTZS"].ToString()) != 0)
                {
                    // The count part uses showDishFont in this layout and is appended straight
                    // onto the quantity text.
                    dishTZS = GetAnotherPrintCmd("(" + orderDishRow["DishTZS"].ToString() + "条/只)", 0, Convert.ToInt32(param.showDishFont));
                }
                dishPriceRow += dishTZS;
                if (param.showNewLineForKWZF)
                {
                    // '(赠)' is inserted between the name's trailing space and the quantity, so
                    // name 'A' and quantity text 'Q' give 'A (赠)Q' when iszengsong is true, or 'A
                    // Q' otherwise.
                    zhiZuoDanText.Append(DanJu.GetPrintLine((param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " " + dishName + " " + (iszengsong ? "(赠)" : "") + dishPriceRow : (param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 " + dishName + " " + (iszengsong ? "(赠)" : "") + dishPriceRow : dishName + " " + (iszengsong ? "(赠)" : "") + dishPriceRow))
                        , 0, Convert.ToInt32(param.showDishFont)));
                    zhiZuoDanText.Append(DanJu.GetPrintLine(dishMemo5, 0, Convert.ToInt32(param.showDishFont)));
                }
                else
                {
                    // The folded form puts the note before that space: 'A(微辣) (赠)Q'.
                    zhiZuoDanText.Append(DanJu.GetPrintLine((param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " " + dishName + dishMemo5 + " " + (iszengsong ? "(赠)" : "") + dishPriceRow : (param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 " + dishName + dishMemo5 + " " + (iszengsong ? "(赠)" : "") + dishPriceRow : dishName + dishMemo5 + " " + (iszengsong ? "(赠)" : "") + dishPriceRow))
                        , 0, Convert.ToInt32(param.showDishFont)));
                }
                // Side items print after the dish line using the shared side-item font fallback.
                if (orderDishRow.ContainsKey("Memo6") && !Object.Equals(null, orderDishRow["Memo6"]) && !string.IsNullOrEmpty(orderDishRow["Memo6"].ToString().Trim()))
                {
                    param.showDishPeiCaiFont = param.showDishPeiCaiFont == null ? param.showDishFont : param.showDishPeiCaiFont;
                    String peicaiName = orderDishRow["Memo6"].ToString().Trim();
                    if (!string.IsNullOrEmpty(peicaiName))
                    {
                        foreach (string pcName in peicaiName.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            zhiZuoDanText.Append(DanJu.GetPrintLine(" (配)" + pcName, 0, int.Parse(param.showDishPeiCaiFont)));
                        }
                    }
                }
                // Remarks and table remarks each print after a blank line, only when non-empty.
                if (!string.IsNullOrEmpty(orderdesc))
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("备注:" + RemoveNewlineSymbol(orderdesc), 0, Convert.ToInt32(param.showDishFont)));
                }
                if (!string.IsNullOrEmpty(zhuoTaiDesc))
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("桌台备注:" + RemoveNewlineSymbol(zhuoTaiDesc), 0, Convert.ToInt32(param.showDishFont)));
                }
                // The foot repeats only the table name when showBottomZhuoTai is on.
                if (param.showBottomZhuoTai)
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName, 1, Convert.ToInt32(param.showZhuoTaiFont)));
                }

                if (param.showZhiZuoDanHuaDanHao && !Object.Equals(null, orderDishRow["HuaCaiNum"]) && !string.IsNullOrEmpty(orderDishRow["HuaCaiNum"].ToString().Trim()))
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append("[tiaoma]" + orderDishRow["HuaCaiNum"].ToString().Trim() + "\r\n");
                }

                // The slip ends with a blank line and then the cut.
                zhiZuoDanText.Append(PrintBlank());
                zhiZuoDanText.Append(PrintCutPage());
                #endregion 两条高打印
            }
        }
        protected override void AddZhiZuoDanTaoCanTextForChaiFen(StringBuilder zhiZuoDanText, Dictionary<string, object> orderPackageDishRow, string zhuoTaiName, string peopleNum
            , Dictionary<string, object> packageDishInfo, string orderdesc, decimal paramDishNum, decimal paramMoney, bool iszengsong, string tmlcName, string orderCode, string zhuoTaiDesc)
        {
            // Builds a slip for a split portion of a package item. It combines the '(套)' marker
            // and package footer of AddZhiZuoDanTaoCanText with the fixed paramDishNum and
            // paramMoney of AddZhiZuoDanTextForChaiFen. packageDishInfo is read only for the
            // footer's name, count and unit, and the foot shows the table name alone.
            string dishStatus = orderPackageDishRow["DishStatusDesc"].ToString().Trim();
            string dishName = orderPackageDishRow["DishName"].ToString().Trim();
            #region 一条高打印，基础模板
            // Only selTemplate "1" selects the one-line layout.
            if (param.selTemplate == "1")
            {
                generateDanJuTitleName(zhiZuoDanText);
                if (string.Equals(Settings.GetSystemConfig("IsGenerateOrderCodeForWebOrder", "0"), "1"))
                {
                    zhiZuoDanText.Append(GetOrderIndex(orderCode));
                }
                else
                {
                    zhiZuoDanText.Append(PrintSeparatedLine());
                }
                zhiZuoDanText.Append(DanJu.GetPrintLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 0, Convert.ToInt32(param.showTimeFont)));
                zhiZuoDanText.Append(DanJu.GetPrintLine("点菜员：" + orderPackageDishRow["SongDanUserName"].ToString().Trim() + (!param.showPeople ? "" : ((!param.showPeopleNumBigFont ? "  人数：" + peopleNum + "人" : ""))), 0, 0));
                zhiZuoDanText.Append(PrintBlank());
                //桌台行
                zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName + (!param.showPeople ? "" : ((param.showPeopleNumBigFont ? " (" + peopleNum + "人)" : ""))) + (string.IsNullOrEmpty(tmlcName) ? "" : (param.showTMLC ? "-" + tmlcName : ""))
                    , 1, Convert.ToInt32(param.showZhuoTaiFont)));
                //菜品
                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 1));//空两格
                //做法
                string dishMemo5 = string.Empty;
                // ZuoFaNames must be non-null here because it is read with ToString directly;
                // KouWeiNames keeps its null check.
                if (orderPackageDishRow["ZuoFaNames"].ToString().Trim() != "" && orderPackageDishRow["ZuoFaNames"].ToString().Trim() != "无")
                {
                    dishMemo5 = dishMemo5 + orderPackageDishRow["ZuoFaNames"].ToString().Trim();
                }
                if (!Object.Equals(null, orderPackageDishRow["KouWeiNames"]) && !string.IsNullOrEmpty(orderPackageDishRow["KouWeiNames"].ToString().Trim()) && !Object.Equals(orderPackageDishRow["KouWeiNames"].ToString().Trim(), "无"))
                {
                    if (dishMemo5 != "")
                    {
                        dishMemo5 = dishMemo5 + " " + orderPackageDishRow["KouWeiNames"].ToString().Trim();
                    }
                    else
                    {
                        dishMemo5 = dishMemo5 + orderPackageDishRow["KouWeiNames"].ToString().Trim();
                    }
                }
                if (!string.IsNullOrEmpty(dishMemo5))//加括号
                {
                    //加括号
                    dishMemo5 = "(" + dishMemo5 + ")";
                }
                if (param.showNewLineForKWZF)
                {
                    // The '(套)' marker sits right before the name, so status 'S' and item 'A' give
                    // 'S (套)A', and the trimmed note follows on its own line.
                    zhiZuoDanText.Append(DanJu.GetPrintLine(
                       param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " " + "(套)" + dishName : (param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 " + "(套)" + dishName : "(套)" + dishName)
                        , 0, Convert.ToInt32(param.showDishFont)));
                    zhiZuoDanText.Append(DanJu.GetPrintLine(dishMemo5.Trim(), 0, Convert.ToInt32(param.showDishFont)));
                }
                else
                {
                    // The folded form appends the note to the name: '(套)A(微辣)' with no prefix.
                    zhiZuoDanText.Append(DanJu.GetPrintLine(param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " " + "(套)" + dishName + dishMemo5.Trim() : (param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 " + "(套)" + dishName + dishMemo5.Trim() : "(套)" + dishName + dishMemo5.Trim())
                        , 0, Convert.ToInt32(param.showDishFont)));
                }              
                if (orderPackageDishRow.ContainsKey("Memo6") && !Object.Equals(null, orderPackageDishRow["Memo6"]) && !string.IsNullOrEmpty(orderPackageDishRow["Memo6"].ToString().Trim()))
                {
                    // The side-item font fallback is written into the shared param here as well.
                    param.showDishPeiCaiFont = param.showDishPeiCaiFont == null ? param.showDishFont : param.showDishPeiCaiFont;
                    String peicaiName = orderPackageDishRow["Memo6"].ToString().Trim();
                    if (!string.IsNullOrEmpty(peicaiName))
                    {
                        foreach (string pcName in peicaiName.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            zhiZuoDanText.Append(DanJu.GetPrintLine(" (配)" + pcName, 0, int.Parse(param.showDishPeiCaiFont)));
                        }
                    }
                }
                //底部数量 金额
                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 1));//空两格
                // The quantity is always paramDishNum with the item unit, '(赠)' when iszengsong is
                // true, and '×n席' when LianTaiNum is above 1.
                string dishPriceRow = "数量:" + (iszengsong ? "(赠)" : "") + GetUnitFormatter(paramDishNum, orderPackageDishRow["UnitName"].ToString().Trim()) + orderPackageDishRow["UnitName"].ToString().Trim() + (LianTaiNum <= 1 ? "" : "×" + LianTaiNum + "席");
                //金额单打印
                string ZhiZuoDanPrice2 = string.Empty;
                if (param.showZhiZuoDanPrice)
                {
                    // The amount is paramMoney unchanged, wrapped with showDishNumFont.
                    ZhiZuoDanPrice2 = GetAnotherPrintCmd("  金额:" + Formatter.DecimalFormatter(paramMoney), 0, Convert.ToInt32(param.showDishNumFont));
                }
                //条打印
                string dishTZS = "";
                // A non-zero DishTZS adds the raw count text inside '(…条/只)'.
                if (!Object.Equals(null, orderPackageDishRow["DishTZS"]) && decimal.Parse(orderPackageDishRow["DishTZS"].ToString()) != 0)
                {
                    dishTZS = GetAnotherPrintCmd("(" + orderPackageDishRow["DishTZS"].ToString() + "条/只)", 0, Convert.ToInt32(param.showDishNumFont));
                }
                if (string.IsNullOrEmpty(dishTZS))
                {
                    // Without a count, the amount decides the layout: the quantity alone gets
                    // second argument 1, and quantity plus amount gets 0.
                    if (string.IsNullOrEmpty(ZhiZuoDanPrice2))
                    {
                        zhiZuoDanText.Append(DanJu.GetPrintLine(dishPriceRow, 1, Convert.ToInt32(param.showDishNumFont)));
                    }
                    else
                    {
                        zhiZuoDanText.Append(DanJu.GetPrintLine(dishPriceRow + ZhiZuoDanPrice2, 0, Convert.ToInt32(param.showDishNumFont)));
                    }
                }
                else
                {
                    zhiZuoDanText.Append(DanJu.GetPrintLine(dishPriceRow + dishTZS, 0, Convert.ToInt32(param.showDishNumFont)));
                }
                //底部
                zhiZuoDanText.Append(PrintBlank());
                // The package footer shows the package name and its ordered plus gifted count in
                // the package unit. Package DishNum 2 with DishZengSongNum 0 passes 2 to
                // GetUnitFormatter. A LianTaiNum above 1 appends 'x' plus the number and '席'.
                zhiZuoDanText.Append(DanJu.GetPrintLine("套餐【" + packageDishInfo["DishName"].ToString() + "】"
                    + GetUnitFormatter(decimal.Parse(packageDishInfo["DishNum"].ToString()) + decimal.Parse(packageDishInfo["DishZengSongNum"].ToString()), packageDishInfo["UnitName"].ToString())
                    + packageDishInfo["UnitName"].ToString() + (LianTaiNum > 1 ? "x" + LianTaiNum + "席" : ""), 0, 1));
                // Remarks and table remarks follow the footer, each only when non-empty and each
                // preceded by a blank line.
                if (!string.IsNullOrEmpty(orderdesc))
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("备注:" + RemoveNewlineSymbol(orderdesc), 0, Convert.ToInt32(param.showDishFont)));
                }
                if (!string.IsNullOrEmpty(zhuoTaiDesc))
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("桌台备注:" + RemoveNewlineSymbol(zhuoTaiDesc), 0, Convert.ToInt32(param.showDishFont)));
                }
                // The foot repeats the table name alone when showBottomZhuoTai is on.
                if (param.showBottomZhuoTai)
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName, 1, Convert.ToInt32(param.showZhuoTaiFont)));
                }

                // The HuaCaiNum marker line is appended raw, with CR LF, when enabled and
                // non-blank.
                if (param.showZhiZuoDanHuaDanHao && !Object.Equals(null, orderPackageDishRow["HuaCaiNum"]) && !string.IsNullOrEmpty(orderPackageDishRow["HuaCaiNum"].ToString().Trim()))
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append("[tiaoma]" + orderPackageDishRow["HuaCaiNum"].ToString().Trim() + "\r\n");
                }

                zhiZuoDanText.Append(PrintBlank());
                // A blank line and then the cut close the slip.
                zhiZuoDanText.Append(PrintCutPage());
            }
            #endregion 一条高打印，基础模板
            else
            {
                #region 两条高打印
                // In the two-line layout, paramMoney goes onto the table line when
                // showZhiZuoDanPrice is on.
                string ZhiZuoDanPrice = string.Empty;
                if (param.showZhiZuoDanPrice)
                {
                    ZhiZuoDanPrice = "   金额:" + Formatter.DecimalFormatter(paramMoney);
                }
                generateDanJuTitleName(zhiZuoDanText);
                if (string.Equals(Settings.GetSystemConfig("IsGenerateOrderCodeForWebOrder", "0"), "1"))
                {
                    zhiZuoDanText.Append(GetOrderIndex(orderCode));
                }
                else
                {
                    zhiZuoDanText.Append(PrintSeparatedLine());
                }
                // The time and the wrapped staff text share one line with showTimeFont.
                zhiZuoDanText.Append(DanJu.GetPrintLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") +
                   GetAnotherPrintCmd(" 点菜员：" + orderPackageDishRow["SongDanUserName"].ToString().Trim() + (!param.showPeople ? "" : ((!param.showPeopleNumBigFont ? "  人数：" + peopleNum + "人" : ""))), 0, 0)
                   , 0, Convert.ToInt32(param.showTimeFont)));
                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 0));
                // The table line is table name, the '(n人)' count without a space when the big-font
                // count is on, the tmlcName suffix, then the amount.
                zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName + (!param.showPeople ? "" : ((param.showPeopleNumBigFont ? "(" + peopleNum + "人)" : ""))) + (string.IsNullOrEmpty(tmlcName) ? "" : (param.showTMLC ? "-" + tmlcName : ""))
                   + ZhiZuoDanPrice, 0, Convert.ToInt32(param.showZhuoTaiFont)));
                //菜品信息
                zhiZuoDanText.Append(DanJu.GetPrintLine(" ", 1, 0));
                //做法
                string dishMemo5 = string.Empty;
                // Once more ZuoFaNames must be non-null; the note is built and bracketed as in the
                // other methods.
                if (orderPackageDishRow["ZuoFaNames"].ToString().Trim() != "" && orderPackageDishRow["ZuoFaNames"].ToString().Trim() != "无")
                {
                    dishMemo5 = dishMemo5 + orderPackageDishRow["ZuoFaNames"].ToString().Trim();
                }
                if (!Object.Equals(null, orderPackageDishRow["KouWeiNames"]) && !string.IsNullOrEmpty(orderPackageDishRow["KouWeiNames"].ToString().Trim()) && !Object.Equals(orderPackageDishRow["KouWeiNames"].ToString().Trim(), "无"))
                {
                    if (dishMemo5 != "")
                    {
                        dishMemo5 = dishMemo5 + " " + orderPackageDishRow["KouWeiNames"].ToString().Trim();
                    }
                    else
                    {
                        dishMemo5 = dishMemo5 + orderPackageDishRow["KouWeiNames"].ToString().Trim();
                    }
                }
                if (!string.IsNullOrEmpty(dishMemo5))//加括号
                {
                    //加括号
                    dishMemo5 = "(" + dishMemo5 + ")";
                }
                //数量
                string dishPriceRow = GetUnitFormatter(paramDishNum, orderPackageDishRow["UnitName"].ToString().Trim()) + orderPackageDishRow["UnitName"].ToString().Trim() + (LianTaiNum <= 1 ? "" : "×" + LianTaiNum + "席");
                //条打印,原始代码虽然判断了是否套餐，但是打印的条数dishTZS来自订菜明细，不存在问题，可以在这里就判断是或套餐，则dishTZS为空，如果订菜明细存在该条则打印多行“(0条/只)”，影响美观
                string dishTZS = "";
                // The count part is wrapped with the literal 2 as its last argument and then
                // appended to the quantity text.
                if (!Object.Equals(null, orderPackageDishRow["DishTZS"]) && decimal.Parse(orderPackageDishRow["DishTZS"].ToString()) != 0)
                {
                    dishTZS = GetAnotherPrintCmd("(" + orderPackageDishRow["DishTZS"].ToString() + "条/只)", 0, 2);
                }
                dishPriceRow += dishTZS;
                if (param.showNewLineForKWZF)
                {
                    // With the note on its own line, item 'A' and quantity text 'Q' give '(套)A
                    // (赠)Q' when iszengsong is true, and the trimmed note prints next.
                    zhiZuoDanText.Append(DanJu.GetPrintLine((param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " " + "(套)" + dishName + " " + (iszengsong ? "(赠)" : "") + dishPriceRow : (param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 " + "(套)" + dishName + " " + (iszengsong ? "(赠)" : "") + dishPriceRow : "(套)" + dishName + " " + (iszengsong ? "(赠)" : "") + dishPriceRow))
                        , 0, Convert.ToInt32(param.showDishFont)));
                    zhiZuoDanText.Append(DanJu.GetPrintLine(dishMemo5.Trim(), 0, Convert.ToInt32(param.showDishFont)));
                }
                else
                {
                    // The folded form puts the note between name and quantity: '(套)A(微辣) (赠)Q'.
                    zhiZuoDanText.Append(DanJu.GetPrintLine(param.showChuCaiWay && !string.IsNullOrEmpty(dishStatus) ? dishStatus + " " + "(套)" + dishName + dishMemo5.Trim() + " " + (iszengsong ? "(赠)" : "") + dishPriceRow : (param.showChuCaiWay && string.IsNullOrEmpty(dishStatus) && param.showJiForDish ? "即 " + "(套)" + dishName + dishMemo5.Trim() + " " + (iszengsong ? "(赠)" : "") + dishPriceRow : "(套)" + dishName + dishMemo5.Trim() + " " + (iszengsong ? "(赠)" : "") + dishPriceRow)
                        , 0, Convert.ToInt32(param.showDishFont)));
                }
                // Side items from Memo6 follow the dish line, one per non-empty comma-separated
                // piece.
                if (orderPackageDishRow.ContainsKey("Memo6") && !Object.Equals(null, orderPackageDishRow["Memo6"]) && !string.IsNullOrEmpty(orderPackageDishRow["Memo6"].ToString().Trim()))
                {
                    param.showDishPeiCaiFont = param.showDishPeiCaiFont == null ? param.showDishFont : param.showDishPeiCaiFont;
                    String peicaiName = orderPackageDishRow["Memo6"].ToString().Trim();
                    if (!string.IsNullOrEmpty(peicaiName))
                    {
                        foreach (string pcName in peicaiName.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            zhiZuoDanText.Append(DanJu.GetPrintLine(" (配)" + pcName, 0, int.Parse(param.showDishPeiCaiFont)));
                        }
                    }
                }
                //底部
                zhiZuoDanText.Append(PrintBlank());
                // The footer is the package name in '套餐【…】' followed by the package's ordered plus
                // gifted count and its unit name.
                zhiZuoDanText.Append(DanJu.GetPrintLine("套餐【" + packageDishInfo["DishName"].ToString() + "】"
                    + GetUnitFormatter(decimal.Parse(packageDishInfo["DishNum"].ToString()) + decimal.Parse(packageDishInfo["DishZengSongNum"].ToString()), packageDishInfo["UnitName"].ToString())
                    + packageDishInfo["UnitName"].ToString(), 0, 1));
                // Remarks and table remarks print after the footer, each only when non-empty.
                if (!string.IsNullOrEmpty(orderdesc))
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("备注:" + RemoveNewlineSymbol(orderdesc), 0, Convert.ToInt32(param.showDishFont)));
                }
                if (!string.IsNullOrEmpty(zhuoTaiDesc))
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine("桌台备注:" + RemoveNewlineSymbol(zhuoTaiDesc), 0, Convert.ToInt32(param.showDishFont)));
                }
                // The foot shows the table name alone when showBottomZhuoTai is on.
                if (param.showBottomZhuoTai)
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append(DanJu.GetPrintLine(zhuoTaiName, 1, Convert.ToInt32(param.showZhuoTaiFont)));
                }

                // The HuaCaiNum marker line is appended raw, with CR LF, when enabled and
                // non-blank.
                if (param.showZhiZuoDanHuaDanHao && !Object.Equals(null, orderPackageDishRow["HuaCaiNum"]) && !string.IsNullOrEmpty(orderPackageDishRow["HuaCaiNum"].ToString().Trim()))
                {
                    zhiZuoDanText.Append(PrintBlank());
                    zhiZuoDanText.Append("[tiaoma]" + orderPackageDishRow["HuaCaiNum"].ToString().Trim() + "\r\n");
                }

                // A final blank line and the cut end this slip, so the next slip can be appended
                // to the same builder.
                zhiZuoDanText.Append(PrintBlank());
                zhiZuoDanText.Append(PrintCutPage());
                #endregion 两条高打印
            }
        }
    }
}
