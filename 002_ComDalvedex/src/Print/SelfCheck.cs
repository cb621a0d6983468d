/*
 * Builds the self-test print command string for one printer. It prints a centred double-width
 * title, a blank line, then lines for device type, name and paper size, and then lines that depend
 * on the printer type. It ends with a blank line and a page cut. Generate reads the printer's
 * stored settings and uses the inherited DanJu helpers for each line; PaperTypeConvertChineseName
 * turns the paper enum into a size label.
 */
using Com.Dalvedex.Data;
using System.Linq;
using System.Text;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Print
{
    /// <summary>
    /// 自检打印
    /// </summary>
    public class SelfCheck : DanJu
    {
        /// <summary>
        /// 生成自检打印的打印指令
        /// </summary>
        public string Generate(BasePrinter printer)
        {
            StringBuilder sb = new StringBuilder();
            // The title is the printer name followed by the self-check suffix.
            sb.Append(DanJu.GetPrintLine(printer.Name + "(自检)", E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍宽));
            sb.Append(base.PrintBlank());

            // PrinterType is cast to E_PRINTER_TYPE. ToString gives the member name, or the bare
            // number if the value matches no member.
            sb.Append(DanJu.GetPrintLine("设备类型:" + ((E_PRINTER_TYPE)printer.PrinterType).ToString(), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sb.Append(DanJu.GetPrintLine("设备名称:" + printer.Name, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sb.Append(DanJu.GetPrintLine("纸张类型:" + PaperTypeConvertChineseName((E_PAPER_TYPE)printer.PaperType), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            // Network printers print IP and ComPort, and serial printers print only ComPort.
            // System and label printers print Memo1 as the alias. Any other type adds no line
            // here.
            switch ((E_PRINTER_TYPE)printer.PrinterType)
            {
                case E_PRINTER_TYPE.网络打印机:
                    sb.Append(DanJu.GetPrintLine("IP地址:" + printer.IPAddress, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    sb.Append(DanJu.GetPrintLine("端口:" + printer.ComPort, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    break;
                case E_PRINTER_TYPE.串口打印机:
                    sb.Append(DanJu.GetPrintLine("端口:" + printer.ComPort, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    break;
                case E_PRINTER_TYPE.系统打印机:
                    sb.Append(DanJu.GetPrintLine("设备别名:" + printer.Memo1, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    break;
                case E_PRINTER_TYPE.标签打印机:
                case E_PRINTER_TYPE.网络标签打印机:
                    sb.Append(DanJu.GetPrintLine("设备别名:" + printer.Memo1, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    break;
            }
            sb.Append(PrintBlank());
            // The blank line comes before the cut, so the last printed line is fed out before the
            // paper is cut.
            sb.Append(base.PrintCutPage());
            return sb.ToString();
        }

        /// <summary>
        /// Maps the paper type to a size label, e.g. 五十八毫米 gives "58mm". Any value not listed
        /// returns an empty string, so the paper line ends right after its colon.
        /// </summary>
        private string PaperTypeConvertChineseName(E_PAPER_TYPE type)
        {
            string result = "";
            switch (type)
            {
                case E_PAPER_TYPE.八十毫米:
                    result = "80mm";
                    break;
                case E_PAPER_TYPE.五十八毫米:
                    result = "58mm";
                    break;
                case E_PAPER_TYPE.标签40乘30:
                    result = "40*30";
                    break;
                case E_PAPER_TYPE.标签60乘40:
                    result = "60*40";
                    break;
                case E_PAPER_TYPE.标签80乘60:
                    result = "80*60";
                    break;
                case E_PAPER_TYPE.七十六毫米:
                    result = "76mm";
                    break;
                case E_PAPER_TYPE.标签35乘25:
                    result = "35*25";
                    break;
                case E_PAPER_TYPE.标签40乘60:
                    result = "40*60";
                    break;

            }
            return result;
        }
    }
}
