/*
 * Turns one shift's list of goods sales into a printable receipt string, with a header, one row
 * per item and a grand total. The abstract base holds the sales list, and GetDanJu picks the
 * subclass by paper type. Each subclass's Generate appends lines through DanJu's GetPrintLine and
 * padding helpers, using column widths that fit its paper. The list must be supplied at
 * construction, because Generate reads only salesDataList and the HisOrderBanCi it is given.
 */
using Com.Dalvedex.Data;
using Com.Dalvedex.Common;
using System.Collections.Generic;
using System.Data;
using System.Text;


namespace Com.Dalvedex.Print
{
    /// <summary>
    /// 班次商品销售
    /// </summary>
    public abstract class BanCiGoodsSales : DanJu
    {
        /// <summary>
        /// 班次报表数据
        /// </summary>
        protected List<SalesData> salesDataList
        {
            get;
            set;
        }

        /// <summary>
        /// Keeps a reference to the caller's list, so items added to it before Generate runs are
        /// printed too.
        /// </summary>
        public BanCiGoodsSales(List<SalesData> dataList)
        {
            this.salesDataList = dataList;
        }

        /// <summary>
        /// Hands cmd to the DanJu base constructor; the list is stored the same way as in the other
        /// constructor.
        /// </summary>
        public BanCiGoodsSales(IDbCommand cmd, List<SalesData> dataList)
            : base(cmd)
        {
            this.salesDataList = dataList;
        }

        /// <summary>
        /// Each subclass builds the whole receipt, from title to cut command, as a single string
        /// that is returned and not sent anywhere.
        /// </summary>
        public  abstract string Generate(HisOrderBanCi banCi);

        /// <summary>
        /// 取子类实例
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static BanCiGoodsSales GetDanJu(IDbCommand cmd, E_PAPER_TYPE type, List<SalesData> dataList)
        {
            // Only 八十毫米 selects the 80 layout; every other E_PAPER_TYPE value falls through to the
            // 58 layout.
            if (type == E_PAPER_TYPE.八十毫米)
                return new BanCiGoodsSales80(cmd, dataList);
            else
                return new BanCiGoodsSales58(cmd, dataList);
        }



        /// <summary>
        /// 取子类实例
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static BanCiGoodsSales GetDanJu(E_PAPER_TYPE type, List<SalesData> dataList)
        {
            // Same choice as the overload above, but the instance gets no IDbCommand.
            if (type == E_PAPER_TYPE.八十毫米)
                return new BanCiGoodsSales80(dataList);
            else
                return new BanCiGoodsSales58(dataList);
        }
    }

    /// <summary>
    /// 80毫米班次商品销售
    /// </summary>
    public class BanCiGoodsSales80 : BanCiGoodsSales
    {
        public BanCiGoodsSales80(List<SalesData> dataList)
            : base(dataList)
        { 
        }

        public BanCiGoodsSales80(IDbCommand cmd, List<SalesData> dataList)
            : base(cmd,dataList)
        {
             
        }

        /// <summary>
        /// Writes, in order: the title, a blank line, shift number, start time, end time or an
        /// open-shift note, print time, a blank line, the column header, a separator, the item
        /// rows, the total and a page cut.
        /// </summary>
        public override string Generate(HisOrderBanCi banCi)
        {
            decimal totalPrice;

            StringBuilder sb = new StringBuilder();
            sb.Append(GetPrintLine("商品销售单",E_DANJU_ALIGN.居中,E_DANJU_FONT_SIZE.两倍大小));

            sb.Append(PrintBlank());

            sb.Append(GetPrintLine("班次号：" + banCi.BanCiHao, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));
            sb.Append(GetPrintLine("开班时间：" + banCi.StartTime.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));

            // An unclosed shift prints a fixed note through the one-argument GetPrintLine
            // overload, so that line uses the default alignment and size rather than the double
            // height used by its neighbours.
            if (banCi.IfJieBan)
                sb.Append(GetPrintLine("结班时间：" + banCi.EndTime.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));
            else
                sb.Append(GetPrintLine("结班时间：未结班"));

            sb.Append(GetPrintLine("打印时间：" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),E_DANJU_ALIGN.居左,E_DANJU_FONT_SIZE.两倍高));

            sb.Append(PrintBlank());

            // The header's spacing lines up with the row columns below: name 20, quantity 6, unit
            // 8 and amount 8, which makes 42 in all.
            sb.Append(GetPrintLine("品名                  数量    单位    金额",E_DANJU_ALIGN.居左,E_DANJU_FONT_SIZE.两倍高));
            sb.Append(PrintSeparatedLine(E_PAPER_TYPE.八十毫米));

            // The summary line pads 合计 to 32 and the amount to 10, so it fills the same 42 columns
            // as a row.
            totalPrice = 0;

            // An empty list still prints the header and separator, followed by a total of 0.
            foreach (SalesData data in this.salesDataList)
            {
                //品名长度在20以内
                if (GetStrLength(data.GoodsName, 1) <= 20)
                {
                    // The name is padded on the right to 20, and the other three fields are
                    // right-aligned by FixLeftStringLength. For example, quantity 3 becomes five
                    // spaces followed by "3".
                    string txt = FixStringLength(data.GoodsName, 20, 1) +
                        FixLeftStringLength(data.SalesNum.ToString(), 6, E_DANJU_FONT_SIZE.正常大小) +
                        FixLeftStringLength(data.GoodsUnit, 8, E_DANJU_FONT_SIZE.正常大小) +
                        FixLeftStringLength(Formatter.DecimalMoneyFormatter( data.SalesAmount), 8, E_DANJU_FONT_SIZE.正常大小);

                    sb.Append(GetPrintLine(txt, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));
                }
                //品名过长时
                else
                {
                    // A name wider than 20 gets a line of its own, so it is never cut off; the
                    // figures follow on the next line.
                    sb.Append(GetPrintLine(data.GoodsName, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));

                    // Padding a single space out to 20 keeps quantity, unit and amount under their
                    // own headings.
                    string txt = FixStringLength(" ", 20, 1) +
                        FixLeftStringLength(data.SalesNum.ToString(), 6, E_DANJU_FONT_SIZE.正常大小) +
                        FixLeftStringLength(data.GoodsUnit, 8, E_DANJU_FONT_SIZE.正常大小) +
                        FixLeftStringLength(Formatter.DecimalMoneyFormatter(data.SalesAmount), 8, E_DANJU_FONT_SIZE.正常大小);

                    sb.Append(GetPrintLine(txt, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));
                }

                // The total adds up the raw decimal SalesAmount values rather than the formatted
                // strings, so formatting does not change the sum.
                totalPrice += data.SalesAmount;

            }

            //总结
            sb.Append(GetPrintLine(FixStringLength("合计",32,1)+
                FixLeftStringLength(Formatter.DecimalMoneyFormatter(totalPrice),10,E_DANJU_FONT_SIZE.正常大小),E_DANJU_ALIGN.居左,E_DANJU_FONT_SIZE.两倍高));

            sb.Append(PrintCutPage());
            return sb.ToString();
        }
    }

    /// <summary>
    /// 58毫米班次商品销售
    /// </summary>
    public class BanCiGoodsSales58 : BanCiGoodsSales
    {
        public BanCiGoodsSales58(List<SalesData> dataList)
            : base(dataList)
        { 
        }

        public BanCiGoodsSales58(IDbCommand cmd, List<SalesData> dataList)
            : base(cmd,dataList)
        {
             
        }

        /// <summary>
        /// Same sequence as the 80 layout, narrowed for 58 paper: name 14, quantity 6, unit 6 and
        /// amount 6, which makes 32 columns.
        /// </summary>
        public override string Generate(HisOrderBanCi banCi)
        {
            decimal totalPrice;

            StringBuilder sb = new StringBuilder();
            sb.Append(GetPrintLine("商品销售单",E_DANJU_ALIGN.居中,E_DANJU_FONT_SIZE.两倍大小));

            sb.Append(PrintBlank());

            sb.Append(GetPrintLine("班次号：" + banCi.BanCiHao, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));
            sb.Append(GetPrintLine("开班时间：" + banCi.StartTime.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));

            if (banCi.IfJieBan)
                sb.Append(GetPrintLine("结班时间：" + banCi.EndTime.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));
            else
                sb.Append(GetPrintLine("结班时间：未结班"));

            sb.Append(GetPrintLine("打印时间：" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),E_DANJU_ALIGN.居左,E_DANJU_FONT_SIZE.两倍高));

            sb.Append(PrintBlank());

            // The header spacing follows the 14/6/6/6 columns of the rows below.
            sb.Append(GetPrintLine("品名            数量  单位  金额",E_DANJU_ALIGN.居左,E_DANJU_FONT_SIZE.两倍高));
            sb.Append(PrintSeparatedLine(E_PAPER_TYPE.五十八毫米));

            // The summary line pads 合计 to 22 and the amount to 10, which again makes 32 columns.
            totalPrice = 0;

            foreach (SalesData data in this.salesDataList)
            {
                //品名长度在14以内
                if (GetStrLength(data.GoodsName, 1) <= 14)
                {
                    string txt = FixStringLength(data.GoodsName, 14, 1) +
                        FixLeftStringLength(data.SalesNum.ToString(), 6, E_DANJU_FONT_SIZE.正常大小) +
                        FixLeftStringLength(data.GoodsUnit, 6, E_DANJU_FONT_SIZE.正常大小) +
                        FixLeftStringLength(Formatter.DecimalMoneyFormatter( data.SalesAmount), 6, E_DANJU_FONT_SIZE.正常大小);

                    sb.Append(GetPrintLine(txt, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));
                }
                //品名过长时
                else
                {
                    sb.Append(GetPrintLine(data.GoodsName, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));

                    // The blank 14-wide name column lines the figures up under the header.
                    string txt = FixStringLength(" ", 14, 1) +
                        FixLeftStringLength(data.SalesNum.ToString(), 6, E_DANJU_FONT_SIZE.正常大小) +
                        FixLeftStringLength(data.GoodsUnit, 6, E_DANJU_FONT_SIZE.正常大小) +
                        FixLeftStringLength(Formatter.DecimalMoneyFormatter(data.SalesAmount), 6, E_DANJU_FONT_SIZE.正常大小);

                    sb.Append(GetPrintLine(txt, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));
                }

                totalPrice += data.SalesAmount;

            }

            //总结
            sb.Append(GetPrintLine(FixStringLength("合计",22,1)+
                FixLeftStringLength(Formatter.DecimalMoneyFormatter(totalPrice),10,E_DANJU_FONT_SIZE.正常大小),E_DANJU_ALIGN.居左,E_DANJU_FONT_SIZE.两倍高));

            sb.Append(PrintCutPage());
            return sb.ToString();
        }
    }
}
