/*
 * Turns one line of print text into calls on an IPrinter. Execute checks the line for a marker and
 * sends one of these: a page cut followed by an optional beep, an OpenQianXiang call, one blank
 * line, a picture, a QR code or a barcode. Any other line goes to PrintText. The forms that carry
 * options are read as key=value fields joined by '&' into a StringDictionary, where a missing key
 * reads back as null. The isZhengDa flag given to Execute is kept in a field, and PrintText passes
 * it on.
 */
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
    public class Analyzer
    {
        /// <summary>
        /// Written at the start of each Execute call and read by PrintText, so a direct PrintText
        /// call uses the value left by the last Execute, which is false before any.
        /// </summary>
        protected bool isZhengDa;

        /// <summary>
        /// printLine must not be null, because the blank-line test below calls Trim on it.
        /// </summary>
        public virtual void Execute(IPrinter printer, BasePrinter printerData, string printLine, bool isZhengDa)
        {
            this.isZhengDa = isZhengDa;
            // The two whole-line markers match in any case. The prefix markers below are
            // case-sensitive, so a line starting "[PIC]" is printed as text.
            if ("[cutpage]".Equals(printLine, StringComparison.CurrentCultureIgnoreCase))
            {
                // Other printers cut with the local setting cutpageline (default 3). isZhengDa
                // uses 6 when the local setting cutmode is "0", its default, and 1 otherwise.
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
                    // The half-second pause separates the cut from the optional beep, and this is
                    // the only place a beep is issued.
                    Thread.Sleep(500);
                }
                catch (Exception ex)
                {
                }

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
            if (printLine.StartsWith("[pic]"))
            {
                try
                {
                    // Replace drops every "[pic]" in the line, not just the leading one. Picture
                    // errors are logged and swallowed so the job continues; the QR and barcode
                    // branches have no such guard.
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
                PrintQRCode(printer, printLine.Replace("[qr]", ""));
                return;
            }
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
                int barcodeWidth;
                // When BarcodeWidth is not a number or falls outside 2..6, the width is 3 on paper
                // type 1 and 4 otherwise; e.g. "8" on paper type 1 gives 3.
                if (!int.TryParse(Settings.GetSystemConfig("BarcodeWidth", "3"), out barcodeWidth))
                {
                    barcodeWidth = ((printerData.PaperType == 1) ? 3 : 4);
                }
                if (barcodeWidth < 2 || barcodeWidth > 6)
                {
                    barcodeWidth = ((printerData.PaperType == 1) ? 3 : 4);
                }
                int barcodeHeight;
                if (!int.TryParse(Settings.GetSystemConfig("BarcodeHeight", "80"), out barcodeHeight))
                {
                    barcodeHeight = 80;
                }
                // Heights outside 1..255 fall back to 80, as unparsable ones do; e.g. "300"
                // becomes 80.
                if (barcodeHeight < 1 || barcodeHeight > 255)
                {
                    barcodeHeight = 80;
                }
                printer.PrintTiaoMa(printLine, barcodeHeight, barcodeWidth, 2, 1);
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
            // Each "&&&" segment becomes one printer.PrintText call, and a single new line follows
            // them all. Example: "align=1&size=2&text=Total&&&text=5.00" prints "Total" with align
            // 1 and size 2, then "5.00" with all options 0, then the line break.
            string[] segments = printText.Split(new string[1] { "&&&" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string segment in segments)
            {
                if (string.IsNullOrWhiteSpace(segment))
                {
                    continue;
                }
                string[] fields = segment.Split('&');
                StringDictionary stringDictionary = new StringDictionary();
                foreach (string field in fields)
                {
                    string[] fieldParts = field.Split('=');
                    // A field with exactly one '=' is a plain pair. With more than one '=' and a
                    // "text=" inside, everything after "text=" is the text, so "text=a=b" yields
                    // "a=b". A field with no '=' is stored with an empty value.
                    if (fieldParts.Length == 2)
                    {
                        // StringDictionary keys ignore case and Add throws ArgumentException on a
                        // repeated key. So a segment that repeats a key, or has two empty fields,
                        // ends the call with that exception.
                        stringDictionary.Add(fieldParts[0], fieldParts[1]);
                    }
                    else if (field.IndexOf("text=") >= 0)
                    {
                        fieldParts = field.Split(new string[1] { "text=" }, StringSplitOptions.RemoveEmptyEntries);
                        if (fieldParts.Length == 1)
                        {
                            stringDictionary.Add("text", fieldParts[0]);
                        }
                        else
                        {
                            stringDictionary.Add(fieldParts[0], "");
                        }
                    }
                    else
                    {
                        stringDictionary.Add(fieldParts[0], "");
                    }
                }
                string alignValue = stringDictionary["align"];
                string sizeValue = stringDictionary["size"];
                string textValue = stringDictionary["text"];
                string boldValue = stringDictionary["bold"];
                int fontAlign = 0;
                int fontSize = 0;
                int fontStyle = 0;
                if (alignValue != null)
                {
                    try
                    {
                        // An unparsable value leaves the option at 0; the same holds for size and
                        // bold.
                        fontAlign = int.Parse(alignValue);
                    }
                    catch
                    {
                    }
                }
                if (sizeValue != null)
                {
                    try
                    {
                        fontSize = int.Parse(sizeValue);
                    }
                    catch
                    {
                    }
                }
                if (boldValue != null)
                {
                    try
                    {
                        fontStyle = int.Parse(boldValue);
                    }
                    catch
                    {
                    }
                }
                // Only a missing text key skips the segment; "text=" alone still prints an empty
                // string.
                if (!object.Equals(null, textValue))
                {
                    printer.PrintText(textValue, fontAlign, fontSize, fontStyle, isZhengDa? 1 : 0);
                }
            }
            printer.PrintNewLines(1);
        }

        protected void PrintPic(IPrinter printer, string printText)
        {
            // Uses the same '&' and '=' parsing as PrintText, without "&&&" segments or the
            // "text=" rule. A field with more than one '=' gets an empty value.
            string[] fields = printText.Split('&');
            StringDictionary stringDictionary = new StringDictionary();
            foreach (string field in fields)
            {
                string[] fieldParts = field.Split('=');
                if (fieldParts.Length == 2)
                {
                    stringDictionary.Add(fieldParts[0], fieldParts[1]);
                }
                else
                {
                    stringDictionary.Add(fieldParts[0], "");
                }
            }
            string alignValue = stringDictionary["align"];
            string fileName = ((stringDictionary["name"] != null) ? stringDictionary["name"].Trim() : "");
            int spaceCount = 0;
            if (alignValue != null)
            {
                try
                {
                    // The align value becomes the second PrintPic argument, 0 when missing or
                    // unparsable. A missing name is sent as an empty string.
                    spaceCount = int.Parse(alignValue);
                }
                catch (Exception ex)
                {
                }
            }
            printer.PrintPic(fileName, spaceCount);
        }

        protected void printBarCodeBmp(IPrinter printer, TYPE type, string code)
        {
            // The bitmap is 450 wide (350 on 58 mm paper) by 100 high, with the label included.
            int bitmapWidth = 450;
            if (printer.PaperType == E_PAPER_TYPE.五十八毫米)
            {
                bitmapWidth = 350;
            }
            Barcode barcode = new Barcode
            {
                IncludeLabel = true,
                Alignment = AlignmentPositions.CENTER,
                Width = bitmapWidth,
                Height = 100,
                RotateFlipType = RotateFlipType.RotateNoneFlipNone,
                BackColor = Color.White,
                ForeColor = Color.Black
            };
            Bitmap image = new Bitmap(barcode.Encode(type, code));
            // Only a system printer on 58 mm paper gets 185 as the PrintPic argument; all other
            // combinations get 1.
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
            string[] fields = printText.Split('&');
            StringDictionary stringDictionary = new StringDictionary();
            foreach (string field in fields)
            {
                string[] fieldParts = field.Split('=');
                if (fieldParts.Length == 2)
                {
                    // Inside values, '^' and '|' stand for '&' and '=', since those two characters
                    // split fields; "text=a^b|c" yields "a&b=c".
                    stringDictionary.Add(fieldParts[0], fieldParts[1].Replace("^", "&").Replace("|", "="));
                }
                else
                {
                    stringDictionary.Add(fieldParts[0], "");
                }
            }
            string alignValue = stringDictionary["align"];
            string timesValue = stringDictionary["times"];
            string sizeValue = stringDictionary["size"];
            string textValue = stringDictionary["text"];
            // Defaults are align 0, times 1 and size 5. However, int.TryParse writes 0 when
            // parsing fails, so "times=x" gives 0, not 1, and the same holds for align and size.
            int align = 0;
            int times = 1;
            int moduleSize = 5;
            if (!string.IsNullOrWhiteSpace(alignValue))
            {
                int.TryParse(alignValue, out align);
            }
            if (!string.IsNullOrWhiteSpace(timesValue))
            {
                int.TryParse(timesValue, out times);
            }
            if (!string.IsNullOrWhiteSpace(sizeValue))
            {
                int.TryParse(sizeValue, out moduleSize);
            }
            else
            {
                // Without a size field, the system setting PrintQrCodeDefaultSize (default "5")
                // decides. textValue is null when there is no text field.
                int.TryParse(Settings.GetSystemConfig("PrintQrCodeDefaultSize", "5"), out moduleSize);
            }
            printer.PrintQrcode(textValue, times, align, moduleSize);
        }

        private void PrintBeep(BasePrinter printerData, IPrinter printer)
        {
            try
            {
                // Beeps only when the printer record enables the bell, using its count, interval
                // and type. Errors are logged, not rethrown.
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

        public static Analyzer GetAnalyzer(E_PRINTER_TYPE printType)
        {
            // The printer type is ignored; each call returns a new Analyzer.
            return new Analyzer();
        }
    }
}
