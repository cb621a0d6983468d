/*
 * Builds label print text for two kinds of notice: a general notice (Generate) and a dish-move
 * notice (generateForYiCai). Each label is a run of header lines from DanJu.GetPrintLine followed
 * by the content, wrapped by GetStrLength width. Each label ends with a "[label]" line, which is
 * the separator NetLabelAnalyzer.Classify splits on. The paper type switches every layout value
 * (starting offset, step, wrap width, bold width) to a larger set for two label sizes.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Print
{
    public class BiaoQianTongZhiDan : DanJu
    {
        public BiaoQianTongZhiDan(E_PAPER_TYPE type) : base() { }

        public BiaoQianTongZhiDan(IDbCommand cmd, E_PAPER_TYPE type) : base(cmd) { }

        /// <summary>
        /// Factory that passes the command to the base class; Generate later reads the current meal
        /// period through GetCommand().
        /// </summary>
        public static BiaoQianTongZhiDan getBiaoQianTongZhiDan(IDbCommand cmd, E_PAPER_TYPE type)
        {
            return new BiaoQianTongZhiDan(cmd, type);
        }

        public static BiaoQianTongZhiDan getBiaoQianTongZhiDan(E_PAPER_TYPE type)
        {
            return new BiaoQianTongZhiDan(type);
        }

        /// <summary>
        /// Overload that fills in the operator name from UserManager.CurrentUserName.
        /// </summary>
        public string Generate(string title, string zhuoTaiName, string content, int paperType)
        {
            return this.Generate(title, zhuoTaiName, content, paperType, Com.Dalvedex.Common.UserManager.CurrentUserName);
        }

        public string Generate(string title, string zhuoTaiName, string content, int paperType, string operateName)
        {
            //计算X-Offset
            int x = 10;
            //Y-Offset
            int y = 27;
            //一行打印长度
            int length = 10;
            //一行粗体长度
            int boldLineLength = 25;
            // Paper types 3 and 4 widen the wrap limit from 20 to 26 width units (length * 2) and
            // start further in.
            if (paperType == 3 || paperType == 4)
            {
                x = 30;
                y = 32;
                length = 13;
                boldLineLength = 30;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append(DanJu.GetPrintLine(title, 5, x, boldLineLength + 10, true));
            // x is the running offset handed to each GetPrintLine call: it grows by y after a
            // normal line and by y + 10 after a bold line.
            x = x + y + 10;
            sb.Append(DanJu.GetPrintLine("台卡号:" + zhuoTaiName, 5, x, boldLineLength, false));
            x = x + y;
            // Queries the current meal period through the base command on every call and prints
            // its trimmed CBName column.
            sb.Append(DanJu.GetPrintLine("餐别:" + Com.Dalvedex.Common.DataTool.GetCurrentCanBie(GetCommand())["CBName"].ToString().Trim(), 10, x, boldLineLength, false));
            x = x + y;
            sb.Append(DanJu.GetPrintLine("操作员:" + operateName, 5, x, boldLineLength, false));
            x = x + y;
            sb.Append(DanJu.GetPrintLine("时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 5, x, boldLineLength, false));
            x = x + y;

            // The prefix keeps content non-empty, so the wrap loop always emits at least one line.
            content = "通知:" + content;
            #region "自动换行"
            //内容长度
            int tempLen = 0;
            string multiLineString = "";
            for (int i = 0; i < content.Length; i++)
            {
                // Width of a single character as measured by GetStrLength; the line limit is
                // length * 2 in the same units.
                int byteLength = GetStrLength(content.Substring(i, 1));
                //本行放得下则加入本行
                if (tempLen + byteLength <= (length * 2))
                {
                    multiLineString += content.Substring(i, 1);
                    tempLen += byteLength;
                }

                //非最后一个字的话，需要检查是否本行放下这个字了
                if (i < content.Length - 1)
                {
                    // Looks one character ahead so a line is flushed as soon as the next character
                    // would not fit, rather than after it overflows.
                    int nextByteLength = GetStrLength(content.Substring(i + 1, 1));
                    //已到极限或下一个字无法完整放入
                    if (tempLen == (length * 2) || tempLen + nextByteLength > (length * 2))
                    {
                        sb.Append(DanJu.GetPrintLine(multiLineString, 5, x, boldLineLength + 10, true));
                        x = x + y + 10;
                        multiLineString = "";
                        tempLen = 0;
                    }
                }
                else if (i == content.Length - 1)
                {
                    // The last character always flushes whatever is buffered, so a partial final
                    // line is still printed.
                    sb.Append(DanJu.GetPrintLine(multiLineString, 5, x, boldLineLength + 10, true));
                    x = x + y + 10;
                    multiLineString = "";
                    tempLen = 0;
                }
            }
            #endregion

            // Terminates this label so the content is treated as one label when split by
            // NetLabelAnalyzer.
            sb.Append("[label]\r\n");
            return sb.ToString();
        }

        /// <summary>
        /// 移菜标签打印
        /// </summary>
        /// <param name="printer">当前打印机</param>
        /// <param name="paperType">纸张类型</param>
        /// <param name="title">标题</param>
        /// <returns></returns>
        public string generateForYiCai(Com.Dalvedex.Data.BasePrinter printer, E_PAPER_TYPE paperType, string title, string operatorName, string originalZTName, string targetZTName,
            List<Dictionary<string, object>> orderZhuoTaiDishList, List<Dictionary<string, object>> orderPackageDishDetailList)
        {
            StringBuilder sb = new StringBuilder();

            // Emits one complete label, ending in "[label]", for each dish that JudgePrintDish
            // accepts for this printer; dishes it rejects add nothing, so the result can be empty.
            for (int i = 0; i < orderZhuoTaiDishList.Count; i++)
            {
                Dictionary<string, object> orderZhuoTaiDishItem = orderZhuoTaiDishList[i];
                //判断此菜式是否打印到本打印机上去
                if (Com.Dalvedex.Print.PrintMethod.JudgePrintDish(printer, orderZhuoTaiDishItem))
                {
                    //计算X-Offset
                    int x = 10;
                    //Y-Offset
                    int y = 27;
                    //一行打印长度
                    int length = 10;
                    //一行粗体长度
                    int boldLineLength = 25;
                    // Unlike Generate, the wider layout is chosen by enum value rather than by an
                    // integer paper type.
                    if (paperType == E_PAPER_TYPE.标签60乘40 || paperType == E_PAPER_TYPE.标签80乘60)
                    {
                        x = 30;
                        y = 32;
                        length = 13;
                        boldLineLength = 30;
                    }

                    // Package dishes get a "套" prefix. DishNum is parsed with decimal.Parse, so a
                    // non-numeric value throws out of the whole method. The quantity text from
                    // GetUnitFormatter is followed by the unit name.
                    string content = Com.Dalvedex.Common.CommonTool.ConvertToBool(orderZhuoTaiDishItem["IsPackage"]) ? "套" + orderZhuoTaiDishItem["DishName"].ToString() : orderZhuoTaiDishItem["DishName"].ToString();
                    content = content + GetUnitFormatter(decimal.Parse(orderZhuoTaiDishItem["DishNum"].ToString()), orderZhuoTaiDishItem["UnitName"].ToString())
                        + orderZhuoTaiDishItem["UnitName"].ToString();

                    // Layout values are reset for each dish, so every label starts from the same
                    // offset.
                    sb.Append(DanJu.GetPrintLine("**移菜通知单**", 5, x, boldLineLength + 10, true));
                    x = x + y + 10;
                    sb.Append(DanJu.GetPrintLine("操作人:" + operatorName, 5, x, boldLineLength, false));
                    x = x + y;
                    sb.Append(DanJu.GetPrintLine("原始桌台:" + originalZTName, 5, x, boldLineLength, false));
                    x = x + y;
                    sb.Append(DanJu.GetPrintLine("目标桌台:" + targetZTName, 5, x, boldLineLength, false));
                    x = x + y;
                    sb.Append(DanJu.GetPrintLine("打印时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 5, x, boldLineLength, false));
                    x = x + y;

                    #region "自动换行"
                    //内容长度
                    int tempLen = 0;
                    string multiLineString = "";
                    // Same lookahead wrap as in Generate. With the limit 20 and characters of
                    // width 2, a line is flushed after 10 characters.
                    for (int m = 0; m < content.Length; m++)
                    {
                        int byteLength = GetStrLength(content.Substring(m, 1));
                        //本行放得下则加入本行
                        if (tempLen + byteLength <= (length * 2))
                        {
                            multiLineString += content.Substring(m, 1);
                            tempLen += byteLength;
                        }

                        //非最后一个字的话，需要检查是否本行放下这个字了
                        if (m < content.Length - 1)
                        {
                            int nextByteLength = GetStrLength(content.Substring(m + 1, 1));
                            //已到极限或下一个字无法完整放入
                            if (tempLen == (length * 2) || tempLen + nextByteLength > (length * 2))
                            {
                                sb.Append(DanJu.GetPrintLine(multiLineString, 5, x, boldLineLength + 10, true));
                                x = x + y + 10;
                                multiLineString = "";
                                tempLen = 0;
                            }
                        }
                        else if (m == content.Length - 1)
                        {
                            sb.Append(DanJu.GetPrintLine(multiLineString, 5, x, boldLineLength + 10, true));
                            x = x + y + 10;
                            multiLineString = "";
                            tempLen = 0;
                        }
                    }
                    #endregion

                    // Closes this dish's label before the next dish starts its own.
                    sb.Append("[label]\r\n");
                }
            }

            return sb.ToString();
        }
    }
}
