/*
 * Drives a label printer through the native TSCLIB.dll functions declared in TSCLIB_DLL. Open
 * opens the port by PrinterName and, on success, reads offsets and print direction from local
 * settings and sends the page setup for the current PaperType. The drawing calls then add text,
 * Code 128 barcodes and QR codes to the device buffer, each shifted by the configured offsets, and
 * PrintLabel prints that buffer. PrintText and PrintTiaoMa stack items down the label with a
 * running y cursor. Reset sets that cursor back to zero and clears the buffer. PrintLabelText,
 * PrintLabelTiaoMa and PrintLabelQrcode take absolute coordinates instead.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;

namespace Com.Dalvedex.Print
{
    /// <summary>
    /// Depends on the base class for PrinterName, PaperType and m_isInited, and on TSCLIB_DLL for
    /// all device I/O.
    /// </summary>
    public class LabelPrinter : BasePrinterClass
    {
        /// <summary>
        /// Running vertical cursor for PrintText and the 40×30 branch of PrintTiaoMa. It grows by
        /// 40 per text line and 90 per barcode, and only Reset returns it to 0.
        /// </summary>
        protected int y;
        /// <summary>
        /// Read from LabelOffsetX and LabelOffsetY on each successful Open, then added to every x
        /// and y sent to the device. A missing or non-numeric setting gives 0.
        /// </summary>
        protected int offsetX;
        protected int offsetY;

        public LabelPrinter():base()
        {
            // PrintThread checks for this type to route jobs to LabelAnalyzer and to take the lock
            // shared by all label printers.
            this.PrinterType = E_PRINTER_TYPE.标签打印机;
        }

        public override void InitParameter(NameValueCollection paramJson)
        {
            // Only the base parameters are read, and the printer counts as initialised straight
            // away, before any port is opened.
            base.InitParameter(paramJson);
            
            this.m_isInited = true;
        }

        public override bool IsInited()
        {
            return this.m_isInited;
        }

        public override bool Open()
        {
            // openport reports success with 1; any other value leaves the printer unopened and
            // skips init.
            bool ok = (TSCLIB_DLL.openport(this.PrinterName) == 1 ? true : false);
            if (ok)
            {
                // Setup runs on every successful Open, so settings changed between jobs take
                // effect at the next Open.
                this.init();
            }
            return ok;
        }

        public override void Close()
        {
            // None of the native calls take a handle, so the open port is held inside the library
            // between openport and this call.
            TSCLIB_DLL.closeport();
        }

        private void init()
        {
            //初始化校验
            int.TryParse(Com.Dalvedex.Common.Settings.GetLocalSetting<string>("LabelOffsetX", "0"), out this.offsetX);
            int.TryParse(Com.Dalvedex.Common.Settings.GetLocalSetting<string>("LabelOffsetY", "0"), out this.offsetY);
            int direction = 1;
            // int.TryParse writes 0 on failure, so a non-numeric LabelDirection becomes 0 rather
            // than the default 1. A numeric value outside 0..1, such as 5, is reset to 1.
            int.TryParse(Com.Dalvedex.Common.Settings.GetLocalSetting<string>("LabelDirection", "1"), out direction);
            if (direction < 0 || direction > 1)
            {
                direction = 1;
            }
            // Arguments follow setup's declared order: width, height, speed, density, sensor,
            // vertical, offset. For example, 标签40乘30 sends width "40", height "30", speed "4",
            // density "8". A PaperType not listed here sends no setup and leaves the device's
            // current page settings.
            if (this.PaperType == E_PAPER_TYPE.标签40乘30)
            {
                TSCLIB_DLL.setup("40", "30", "4", "8", "0", "2", "0");
            }
            else if (this.PaperType == E_PAPER_TYPE.标签35乘25)
            {
                TSCLIB_DLL.setup("35", "25", "4", "8", "0", "2", "0");
            }
            else if (this.PaperType == E_PAPER_TYPE.标签60乘40)
            {
                TSCLIB_DLL.setup("60", "40", "5", "8", "0", "2", "0");
            }
            else if (this.PaperType == E_PAPER_TYPE.标签80乘60)
            {
                TSCLIB_DLL.setup("80", "60", "5", "8", "0", "2", "0");
            }
            else if (this.PaperType == E_PAPER_TYPE.标签40乘60)
            {
                TSCLIB_DLL.setup("40", "60", "5", "8", "0", "2", "0");
            }
            else if (this.PaperType == E_PAPER_TYPE.标签50乘80)
            {
                TSCLIB_DLL.setup("50", "80", "5", "8", "0", "2", "0");
            }
            else if (this.PaperType == E_PAPER_TYPE.标签50乘40)
            {
                TSCLIB_DLL.setup("50", "40", "5", "8", "0", "2", "0");
            }
            else if (this.PaperType == E_PAPER_TYPE.标签40乘50)
            {
                TSCLIB_DLL.setup("40", "50", "5", "8", "0", "2", "0");
            }
            // DIRECTION goes after setup and the buffer is cleared last, so the first label starts
            // from an empty buffer.
            TSCLIB_DLL.sendcommand("DIRECTION " + direction.ToString());
            TSCLIB_DLL.clearbuffer();
       }

        public override void Reset()
        {
            // Each label starts again at the top.
            this.y = 0;
            TSCLIB_DLL.clearbuffer();
        }

        /// <summary>
        /// Passes nFontAlign straight through as the x coordinate and draws at 20 below the cursor.
        /// nFontStyle 1 maps to font style 2 (the value PrintLabelText uses for bold); anything
        /// else maps to 0. Both paper branches send the same call. Example: with offsets 0 and y
        /// 80, the text lands at y 100 and the cursor moves to 120.
        /// </summary>
        public override void PrintText(string text, int nFontAlign, int nFontSize, int nFontStyle, int ifzhenda)
        {

            if (this.PaperType == E_PAPER_TYPE.标签40乘30)
            {
                TSCLIB_DLL.windowsfont(nFontAlign + this.offsetX, 20 + this.y + this.offsetY, nFontSize, 0, (nFontStyle==1?2:0), 0, "ARIAL", text);

            }
            else {
                TSCLIB_DLL.windowsfont(nFontAlign + this.offsetX, 20 + this.y + this.offsetY, nFontSize, 0, (nFontStyle == 1 ? 2 : 0), 0, "ARIAL",text);
            }
            this.y += 40;
        }

        /// <summary>
        /// Places text at absolute coordinates without moving the cursor; a null or empty font
        /// falls back to ARIAL.
        /// </summary>
        public void PrintLabelText(int x, int y, int fontSize, bool isBold, string text, string font = "ARIAL")
        {
            TSCLIB_DLL.windowsfont(x + this.offsetX, y + this.offsetY, fontSize, 0, (isBold ? 2 : 0), 0, string.IsNullOrEmpty(font)?"ARIAL":font, text);
        }

        public override void PrintLabel(int count)
        {
            // Prints the buffered content as one set with count copies.
            TSCLIB_DLL.printlabel("1", count.ToString());
        }

        public override void PrintBeep(int count, int leap, int printerType)
        {
            TSCLIB_DLL.sendcommand("SOUND 5," + leap.ToString());
        }

        /// <summary>
        /// On 标签40乘30 the barcode follows the cursor at x 30 with narrow and wide 2. On other
        /// papers it goes to the fixed position (70,145) with narrow 4 and wide 5. Height is always
        /// 90 and the cursor advances 90 in both cases, so later text moves down.
        /// </summary>
        public override void PrintTiaoMa(string numstr, int height, int width, int numweizi, int fontalign, int fontsize)
        {
            if (this.PaperType == E_PAPER_TYPE.标签40乘30)
            {
                this.PrintLabelTiaoMa(30, 20+this.y, 90, 2, 2, numstr);
            }
            else
            {
                this.PrintLabelTiaoMa(70, 145, 90, 4, 5, numstr);
            }
            this.y += 90;
        }

        public override void PrintLabelTiaoMa(int x, int y, int height, int narrow, int wide, string code)
        {
             // Adds the offsets, then turns the numbers into the strings the native call expects.
             // Sends type "128", readable "1" and rotation "0".
             TSCLIB_DLL.barcode((x+this.offsetX).ToString(), (y + this.offsetY).ToString(), "128", height.ToString(), "1", "0", narrow.ToString(), wide.ToString(), code);
        }

        public void PrintLabelQrcode(int x, int y, string codeValue, int width)
        {
            // Out-of-range widths, including 0 and negatives, become 2.
            if (width < 1 || width > 10)
            {
                width=2;
            }
            // Null becomes empty, and each double quote is replaced with an escaped sequence so it
            // cannot close the quoted last argument of the command early.
            string safeValue = (codeValue ?? "").Replace("\"", "\\[\"]");
            // Example: x 10, y 20, offsets 0, width 4 and value AB give QRCODE
            // 10,20,H,4,A,0,M2,S7,"AB".
            TSCLIB_DLL.sendcommand("QRCODE " + (x + this.offsetX).ToString() + "," + (y + this.offsetY).ToString() + ",H," + width.ToString() + ",A,0,M2,S7,\"" + safeValue + "\"");                       
        }

    }

    /// <summary>
    /// Thin P/Invoke declarations using default DllImport string marshalling. Of their int results,
    /// only openport's is checked by the callers shown.
    /// </summary>
    public class TSCLIB_DLL
    {
        [DllImport("TSCLIB.dll")]
        public static extern int about();
        [DllImport("TSCLIB.dll")]
        public static extern int openport(string printername);
        [DllImport("TSCLIB.dll")]
        public static extern int barcode(string x, string y, string type, string height, string readable, string rotation, string narrow, string wide, string code);
        [DllImport("TSCLIB.dll")]
        public static extern int clearbuffer();
        [DllImport("TSCLIB.dll")]
        public static extern int closeport();
        [DllImport("TSCLIB.dll")]
        public static extern int downloadpcx(string filename, string image_name);
        [DllImport("TSCLIB.dll")]
        public static extern int formfeed();
        [DllImport("TSCLIB.dll")]
        public static extern int nobackfeed();
        [DllImport("TSCLIB.dll")]
        public static extern int printerfont(string x, string y, string fonttype, string rotation, string xmul, string ymul, string text);
        [DllImport("TSCLIB.dll")]
        public static extern int printlabel(string set, string copy);
        [DllImport("TSCLIB.dll")]
        public static extern int sendcommand(string printercommand);
        [DllImport("TSCLIB.dll")]
        public static extern int setup(string width, string height, string speed, string density, string sensor, string vertical, string offset);
        [DllImport("TSCLIB.dll")]
        public static extern int windowsfont(int x, int y, int fontheight, int rotation, int fontstyle, int fontunderline, string szFaceName, string content);
    }
}
