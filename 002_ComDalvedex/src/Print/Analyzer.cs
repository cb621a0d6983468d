using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Threading;
using BarcodeLib;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Windows.Common;

namespace Com.Dalvedex.Print
{
    /// <summary>
    /// Turns one line of receipt markup into printer calls. Tags are tested in order and the first
    /// match wins; anything else is printed as text.
    /// </summary>
    public class Analyzer
    {
        /// <summary>
        /// Set on every Execute and read by PrintText.
        /// </summary>
        protected bool isZhengDa;

        public virtual void Execute(IPrinter printer, BasePrinter printerData, string printLine, bool isZhengDa)
        {
            this.isZhengDa = isZhengDa;
            // Cut distance: without isZhengDa it comes from the local setting "cutpageline"
            // (default 3). With it, cutmode "0" gives 6 and any other value gives 1.
            if ("[cutpage]".Equals(printLine, StringComparison.CurrentCultureIgnoreCase))
            {
                if (!isZhengDa)
                {
                    printer.CutPage(Settings.GetLocalSetting("cutpageline", 3));
                }
                else if (Settings.GetLocalSetting("cutmode", "0").Equals("0"))
                {
                    printer.CutPage(6);
                }
                else
                {
                    printer.CutPage(1);
                }
                try
                {
                    Thread.Sleep(500);
                }
                catch (Exception ex)
                {
                }

                // A beep follows only a cut, sent 500 ms after it.
                PrintBeep(printerData, printer);
                return;
            }
            if ("[openqianxiang]".Equals(printLine, StringComparison.CurrentCultureIgnoreCase))
            {
                printer.OpenQianXiang();
                return;
            }
            if ("".Equals(printLine.Trim()) || "[blank]".Equals(printLine, StringComparison.CurrentCultureIgnoreCase))
            {
                printer.PrintNewLines(1);
                return;
            }
            // Unlike [cutpage], these prefix checks are case-sensitive. Replace removes every
            // occurrence of the tag, not only the leading one.
            if (printLine.StartsWith("[pic]"))
            {
                try
                {
                    PrintPic(printer, printLine.Replace("[pic]", ""));
                }
                catch (Exception e)
                {
                    Log.WriteLog("Analyzer execute():printPic\r\n" + e);
                }
                return;
            }
            if (printLine.StartsWith("[qr]"))
            {
                // Unlike [pic], exceptions from QR printing propagate to the caller.
                PrintQRCode(printer, printLine.Replace("[qr]", ""));
                return;
            }
            // "[tiaoma128]" does not start with "[tiaoma]" because '1' is not ']', so this check
            // does not capture it.
            if (printLine.StartsWith("[tiaoma]"))
            {
                try
                {
                    Thread.Sleep(500);
                }
                catch (Exception ex3)
                {
                }
                printLine = printLine.Replace("[tiaoma]", "");
                int num;
                // BarcodeWidth must parse and lie in 2..6. Otherwise PaperType 1 gets 3 and other
                // types get 4; for example, "8" on PaperType 2 gives 4.
                if (!int.TryParse(Settings.GetSystemConfig("BarcodeWidth", "3"), out num))
                {
                    num = ((printerData.PaperType == 1) ? 3 : 4);
                }
                if (num < 2 || num > 6)
                {
                    num = ((printerData.PaperType == 1) ? 3 : 4);
                }
                int num2;
                if (!int.TryParse(Settings.GetSystemConfig("BarcodeHeight", "80"), out num2))
                {
                    num2 = 80;
                }
                // The height is kept within 1..255, the range of a single byte; anything else
                // becomes 80.
                if (num2 < 1 || num2 > 255)
                {
                    num2 = 80;
                }
                printer.PrintTiaoMa(printLine, num2, num, 2, 1);
                return;
            }
            if (printLine.StartsWith("[tiaoma128]"))
            {
                try
                {
                    Thread.Sleep(500);
                }
                catch (Exception ex5)
                {
                }
                printLine = printLine.Replace("[tiaoma128]", "");
                printBarCodeBmp(printer, TYPE.CODE128, printLine);
                return;
            }
            PrintText(printer, printLine);
        }

        public virtual void PrintText(IPrinter printer, string printText)
        {
            // Segments are separated by "&&&" and fields by "&"; for example,
            // "align=1&size=2&text=Total" prints "Total" with align 1 and size 2.
            string[] array = printText.Split(new string[1] { "&&&" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string str in array)
            {
                if (string.IsNullOrWhiteSpace(str))
                {
                    continue;
                }
                string[] array2 = str.Split('&');
                StringDictionary stringDictionary = new StringDictionary();
                string[] array3 = array2;
                foreach (string str2 in array3)
                {
                    // A field with more than one '=' goes to the "text=" split, so "text=a=b"
                    // yields text "a=b".
                    string[] array4 = str2.Split('=');
                    if (array4.Length == 2)
                    {
                        // StringDictionary keys are case-insensitive and Add throws on a
                        // duplicate, so a repeated key aborts the whole line.
                        stringDictionary.Add(array4[0], array4[1]);
                    }
                    else if (str2.IndexOf("text=") >= 0)
                    {
                        array4 = str2.Split(new string[1] { "text=" }, StringSplitOptions.RemoveEmptyEntries);
                        if (array4.Length == 1)
                        {
                            stringDictionary.Add("text", array4[0]);
                        }
                        else
                        {
                            stringDictionary.Add(array4[0], "");
                        }
                    }
                    else
                    {
                        stringDictionary.Add(array4[0], "");
                    }
                }
                // The indexer returns null for missing keys, which leaves the defaults below in
                // place.
                string text = stringDictionary["align"];
                string text2 = stringDictionary["size"];
                string text3 = stringDictionary["text"];
                string text4 = stringDictionary["bold"];
                // Missing or unparsable values stay 0.
                int num = 0;
                int num2 = 0;
                int num3 = 0;
                if (text != null)
                {
                    try
                    {
                        num = int.Parse(text);
                    }
                    catch
                    {
                    }
                }
                if (text2 != null)
                {
                    try
                    {
                        num2 = int.Parse(text2);
                    }
                    catch
                    {
                    }
                }
                if (text4 != null)
                {
                    try
                    {
                        num3 = int.Parse(text4);
                    }
                    catch
                    {
                    }
                }
                // A segment without text prints nothing but does not stop later segments. Exactly
                // one newline follows the whole line.
                if (!object.Equals(null, text3))
                {
                    printer.PrintText(text3, num, num2, num3, isZhengDa? 1 : 0);
                }
            }
            printer.PrintNewLines(1);
        }

        protected void PrintPic(IPrinter printer, string printText)
        {
            string[] array = printText.Split('&');
            StringDictionary stringDictionary = new StringDictionary();
            string[] array2 = array;
            foreach (string str in array2)
            {
                string[] array3 = str.Split('=');
                if (array3.Length == 2)
                {
                    stringDictionary.Add(array3[0], array3[1]);
                }
                else
                {
                    stringDictionary.Add(array3[0], "");
                }
            }
            string text = stringDictionary["align"];
            // The align field is used as the space count; a missing name becomes "".
            string text2 = ((stringDictionary["name"] != null) ? stringDictionary["name"].Trim() : "");
            int spaceCount = 0;
            if (text != null)
            {
                try
                {
                    spaceCount = int.Parse(text);
                }
                catch (Exception ex)
                {
                }
            }
            printer.PrintPic(text2, spaceCount);
        }

        protected void printBarCodeBmp(IPrinter printer, TYPE type, string code)
        {
            // Bitmap width is 450, or 350 for E_PAPER_TYPE.五十八毫米.
            int num = 450;
            if (printer.PaperType == E_PAPER_TYPE.五十八毫米)
            {
                num = 350;
            }
            Barcode barcode = new Barcode
            {
                IncludeLabel = true,
                Alignment = AlignmentPositions.CENTER,
                Width = num,
                Height = 100,
                RotateFlipType = RotateFlipType.RotateNoneFlipNone,
                BackColor = Color.White,
                ForeColor = Color.Black
            };
            Bitmap image = new Bitmap(barcode.Encode(type, code));
            if (printer.PrinterType == E_PRINTER_TYPE.系统打印机 && printer.PaperType == E_PAPER_TYPE.五十八毫米)
            {
                printer.PrintPic(image, 185);
            }
            else
            {
                printer.PrintPic(image, 1);
            }
        }

        protected void PrintQRCode(IPrinter printer, string printText)
        {
            string[] array = printText.Split('&');
            StringDictionary stringDictionary = new StringDictionary();
            string[] array2 = array;
            foreach (string str in array2)
            {
                string[] array3 = str.Split('=');
                if (array3.Length == 2)
                {
                    // '^' stands for '&' and '|' for '=', since those characters separate fields;
                    // "text=a^b|c" yields "a&b=c". A raw '=' in a value splits it and leaves the
                    // value "".
                    stringDictionary.Add(array3[0], array3[1].Replace("^", "&").Replace("|", "="));
                }
                else
                {
                    stringDictionary.Add(array3[0], "");
                }
            }
            string text = stringDictionary["align"];
            string text2 = stringDictionary["times"];
            string text3 = stringDictionary["size"];
            string text4 = stringDictionary["text"];
            // int.TryParse writes 0 when parsing fails, so "times=x" gives 0, not the default 1.
            int align = 0;
            int times = 1;
            int moduleSize = 5;
            if (!string.IsNullOrWhiteSpace(text))
            {
                int.TryParse(text, out align);
            }
            if (!string.IsNullOrWhiteSpace(text2))
            {
                int.TryParse(text2, out times);
            }
            if (!string.IsNullOrWhiteSpace(text3))
            {
                int.TryParse(text3, out moduleSize);
            }
            else
            {
                // Used only when no size is given; an unparsable setting gives 0.
                int.TryParse(Settings.GetSystemConfig("PrintQrCodeDefaultSize", "5"), out moduleSize);
            }
            printer.PrintQrcode(text4, times, align, moduleSize);
        }

        private void PrintBeep(BasePrinter printerData, IPrinter printer)
        {
            try
            {
                // Only when Isbell is set. Errors are logged and never stop printing.
                if (printerData.Isbell)
                {
                    printer.PrintBeep(printerData.BellNum, printerData.BellInterval, printerData.BellPrintType);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("PrintThread PrintBeep():打印机判断响铃异常，异常信息:\r\n" + ex);
            }
        }

        /// <summary>
        /// The printer type is ignored; a new Analyzer is always returned.
        /// </summary>
        public static Analyzer GetAnalyzer(E_PRINTER_TYPE printType)
        {
            return new Analyzer();
        }
    }
}
