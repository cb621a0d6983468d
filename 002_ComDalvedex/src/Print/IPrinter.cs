using System.Collections.Specialized;
using System.Drawing;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Print
{
    /// <summary>
    /// 打印机接口：PrintThread、Analyzer 通过它把单据指令送到具体打印机
    /// </summary>
    public interface IPrinter
    {
        /// <summary>
        /// 打印机ID（BasePrinter.UID）
        /// </summary>
        string PrinterID { get; }
        /// <summary>
        /// 设备名（IP、串口或驱动打印机名）
        /// </summary>
        string PrinterName { get; }
        /// <summary>
        /// 显示名（BasePrinter.Name）
        /// </summary>
        string ShowPrinterName { get; }
        E_PRINTER_TYPE PrinterType { get; }
        E_PAPER_TYPE PaperType { get; }
        /// <summary>
        /// 当前打印状态
        /// </summary>
        E_PRINT_STATE PrintState { get; set; }
        /// <summary>
        /// 是否在打印前后查询打印机状态（按切纸分单）
        /// </summary>
        bool UsePrintController { get; }

        void InitParameter(NameValueCollection paramJson);
        bool Open();
        void Close();
        bool BeginPrint();
        void EndPrint();
        void Reset();
        void Reset(int direction);
        E_READ_DEVICE_STATUS PrintReady();
        E_READ_DEVICE_STATUS CheckPrintJob();
        void PrintText(string text, int nFontAlign, int nFontSize, int nFontStyle, int ifzhenda);
        void PrintNewLines(int lines);
        void CutPage(int lines);
        void OpenQianXiang();
        void PrintBeep(int count, int leap, int printerType);
        void PrintPic(string fileName, int spaceCount);
        void PrintPic(Bitmap image, int spaceCount);
        void PrintQrcode(string text, int times, int align, int moduleSize);
        void PrintTiaoMa(string numstr, int height, int width, int numweizi, int fontalign, int fontsize = 0);
        void PrintLabel(int count);
        void printLabelText(int x, int y, int fontSize, bool isBold, string text, string font);
        void PrintLabelTiaoMa(int x, int y, int height, int narrow, int wide, string code);
    }
}
