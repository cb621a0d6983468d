using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Runtime.InteropServices;
using BarcodeLib;
using Com.Dalvedex.Common;
using ThoughtWorks.QRCode.Codec;

namespace Com.Dalvedex.Print.Printers
{
    /// <summary>
    /// 系统（驱动）打印机：Memo1 为驱动打印机名。一次打印的内容按切纸分页，EndPrint 时经 PrintDocument 输出；
    /// 开钱箱、响铃命令经打印队列原样发送
    /// </summary>
    public class SystemPrinter : BasePrinterClass
    {
        /// <summary>
        /// 一段内容：文字或图片
        /// </summary>
        private class Segment
        {
            public string Text;
            public Image Picture;
            public int Align;
            public int Offset;
            public float ScaleX = 1;
            public float ScaleY = 1;
            public bool Bold;
        }

        private const float FontSize = 8.5f;
        private const string FontName = "宋体";
        private List<List<List<Segment>>> pages = new List<List<List<Segment>>>();
        private List<List<Segment>> page = new List<List<Segment>>();
        private List<Segment> line = new List<Segment>();
        private PrinterCMD cmd = new PrinterCMD();
        private int printIndex;

        public SystemPrinter()
        {
            this.PrinterType = E_PRINTER_TYPE.系统打印机;
        }

        /// <summary>
        /// 驱动打印机不能查询状态
        /// </summary>
        public override bool UsePrintController
        {
            get { return false; }
        }

        public override bool Open()
        {
            PrinterSettings settings = new PrinterSettings { PrinterName = this.PrinterName };
            if (!settings.IsValid)
            {
                Log.WriteLog("打印机【" + this.ShowPrinterName + "】未找到系统打印机：" + this.PrinterName);
                return false;
            }
            return true;
        }

        public override void Close()
        {
            this.pages.Clear();
            this.page = new List<List<Segment>>();
            this.line = new List<Segment>();
        }

        /// <summary>
        /// 重置时把未换行的内容收入当前页
        /// </summary>
        public override void Reset()
        {
            if (this.line.Count > 0)
            {
                this.PrintNewLines(1);
            }
        }

        public override bool BeginPrint()
        {
            this.Close();
            return base.BeginPrint();
        }

        public override void EndPrint()
        {
            try
            {
                this.Reset();
                if (this.page.Count > 0)
                {
                    this.pages.Add(this.page);
                    this.page = new List<List<Segment>>();
                }
                if (this.pages.Count > 0)
                {
                    this.printIndex = 0;
                    using (PrintDocument doc = new PrintDocument())
                    {
                        doc.PrinterSettings.PrinterName = this.PrinterName;
                        doc.PrintController = new StandardPrintController();
                        doc.DocumentName = this.ShowPrinterName;
                        doc.QueryPageSettings += this.Doc_QueryPageSettings;
                        doc.PrintPage += this.Doc_PrintPage;
                        doc.Print();
                    }
                }
            }
            finally
            {
                this.Close();
                base.EndPrint();
            }
        }

        public override void PrintText(string text, int nFontAlign, int nFontSize, int nFontStyle, int ifzhenda)
        {
            // 字号同 GS ! n：高 4 位为宽倍数，低 4 位为高倍数
            string size = this.cmd.CmdFontSize(nFontSize);
            int n = size.Length > 0 ? size[size.Length - 1] : 0;
            this.line.Add(new Segment { Text = text, Align = nFontAlign, ScaleX = (n >> 4) + 1, ScaleY = (n & 0x0f) + 1, Bold = nFontStyle == 1 });
        }

        public override void PrintNewLines(int lines)
        {
            for (int i = 0; i < lines; i++)
            {
                this.page.Add(this.line);
                this.line = new List<Segment>();
            }
        }

        public override void CutPage(int lines)
        {
            this.Reset();
            this.pages.Add(this.page);
            this.page = new List<List<Segment>>();
        }

        public override void PrintPic(string fileName, int spaceCount)
        {
            this.PrintPicFile(fileName, spaceCount);
        }

        /// <summary>
        /// 图片单独一行：spaceCount 为 0~2 时按对齐方式，更大时为左边距（1/100 英寸）
        /// </summary>
        public override void PrintPic(Bitmap image, int spaceCount)
        {
            this.Reset();
            Segment seg = new Segment { Picture = new Bitmap(image) };
            if (spaceCount > 2)
            {
                seg.Offset = spaceCount;
            }
            else
            {
                seg.Align = spaceCount;
            }
            this.line.Add(seg);
            this.PrintNewLines(1);
        }

        public override void PrintQrcode(string text, int times, int align, int moduleSize)
        {
            QRCodeEncoder encoder = new QRCodeEncoder();
            encoder.QRCodeScale = moduleSize;
            encoder.QRCodeVersion = 0;
            for (int i = 0; i < times; i++)
            {
                using (Bitmap image = encoder.Encode(text ?? "", System.Text.Encoding.UTF8))
                {
                    this.PrintPic(image, align);
                }
            }
        }

        public override void PrintTiaoMa(string numstr, int height, int width, int numweizi, int fontalign, int fontsize)
        {
            Barcode barcode = new Barcode
            {
                IncludeLabel = numweizi != 0,
                Width = this.GetPaperDots() * 3 / 4,
                Height = height,
                BackColor = Color.White,
                ForeColor = Color.Black
            };
            using (Bitmap image = new Bitmap(barcode.Encode(TYPE.CODE128, numstr)))
            {
                this.PrintPic(image, fontalign);
            }
        }

        public override void OpenQianXiang()
        {
            this.SendRaw(this.cmd.CmdQianXiang());
        }

        public override void PrintBeep(int count, int leap, int printerType)
        {
            this.SendRaw(printerType == 2 ? this.cmd.CmdBeepForYPT(count, leap) : (printerType == 3 ? this.cmd.CmdBeepForXBY(count) : this.cmd.CmdBeep(count, leap)));
        }

        #region 排版
        /// <summary>
        /// 可打印宽度（1/100 英寸）
        /// </summary>
        private float PrintWidth
        {
            get
            {
                if (this.PaperType == E_PAPER_TYPE.五十八毫米)
                {
                    return 48 / 25.4f * 100;
                }
                if (this.PaperType == E_PAPER_TYPE.七十六毫米)
                {
                    return 64 / 25.4f * 100;
                }
                return 72 / 25.4f * 100;
            }
        }

        private static float ImageWidth(Image image)
        {
            // 按 203dpi 打印点换算为 1/100 英寸
            return image.Width * 100f / 203f;
        }

        private static float ImageHeight(Image image)
        {
            return image.Height * 100f / 203f;
        }

        /// <summary>
        /// 排版一页；g 为空时只计算高度
        /// </summary>
        private float Layout(Graphics measure, Graphics g, List<List<Segment>> lines)
        {
            float y = 0;
            using (Font normal = new Font(FontName, FontSize))
            using (Font bold = new Font(FontName, FontSize, FontStyle.Bold))
            {
                float lineHeight = normal.GetHeight(measure);
                foreach (List<Segment> segs in lines)
                {
                    float height = lineHeight;
                    float x = 0;
                    foreach (Segment seg in segs)
                    {
                        float w, h;
                        Font font = seg.Bold ? bold : normal;
                        if (seg.Picture != null)
                        {
                            w = ImageWidth(seg.Picture);
                            h = ImageHeight(seg.Picture);
                        }
                        else
                        {
                            SizeF size = measure.MeasureString(seg.Text, font, PointF.Empty, StringFormat.GenericTypographic);
                            w = size.Width * seg.ScaleX;
                            h = lineHeight * seg.ScaleY;
                        }
                        float left = seg.Offset > 0 ? seg.Offset : (seg.Align == 1 ? (this.PrintWidth - w) / 2 : (seg.Align == 2 ? this.PrintWidth - w : x));
                        if (g != null)
                        {
                            if (seg.Picture != null)
                            {
                                g.DrawImage(seg.Picture, left, y, w, h);
                            }
                            else
                            {
                                g.TranslateTransform(left, y);
                                g.ScaleTransform(seg.ScaleX, seg.ScaleY);
                                g.DrawString(seg.Text, font, Brushes.Black, 0, 0, StringFormat.GenericTypographic);
                                g.ResetTransform();
                            }
                        }
                        x = left + w;
                        height = Math.Max(height, h);
                    }
                    y += height;
                }
            }
            return y;
        }

        private void Doc_QueryPageSettings(object sender, QueryPageSettingsEventArgs e)
        {
            using (Bitmap bmp = new Bitmap(1, 1))
            {
                bmp.SetResolution(100, 100);
                using (Graphics measure = Graphics.FromImage(bmp))
                {
                    float height = this.Layout(measure, null, this.pages[this.printIndex]);
                    e.PageSettings.Margins = new Margins(0, 0, 0, 0);
                    e.PageSettings.PaperSize = new PaperSize("Receipt", (int)Math.Ceiling(this.PrintWidth), (int)Math.Ceiling(height) + 20);
                }
            }
        }

        private void Doc_PrintPage(object sender, PrintPageEventArgs e)
        {
            e.Graphics.PageUnit = GraphicsUnit.Display;
            this.Layout(e.Graphics, e.Graphics, this.pages[this.printIndex]);
            this.printIndex++;
            e.HasMorePages = this.printIndex < this.pages.Count;
        }
        #endregion

        #region 原样发送
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class DOCINFO
        {
            public string pDocName;
            public string pOutputFile;
            public string pDataType;
        }

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);
        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool StartDocPrinter(IntPtr hPrinter, int level, [In] DOCINFO di);
        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);
        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool WritePrinter(IntPtr hPrinter, byte[] pBytes, int dwCount, out int dwWritten);

        /// <summary>
        /// 经打印队列发送 RAW 命令（开钱箱、响铃）
        /// </summary>
        private void SendRaw(string command)
        {
            byte[] data = new byte[command.Length];
            for (int i = 0; i < command.Length; i++)
            {
                data[i] = (byte)command[i];
            }
            IntPtr handle;
            if (!OpenPrinter(this.PrinterName, out handle, IntPtr.Zero))
            {
                throw new IOException("打开打印机【" + this.PrinterName + "】失败：" + Marshal.GetLastWin32Error());
            }
            try
            {
                int written;
                if (!StartDocPrinter(handle, 1, new DOCINFO { pDocName = this.ShowPrinterName, pDataType = "RAW" }))
                {
                    throw new IOException("打印机【" + this.PrinterName + "】发送命令失败：" + Marshal.GetLastWin32Error());
                }
                WritePrinter(handle, data, data.Length, out written);
                EndDocPrinter(handle);
            }
            finally
            {
                ClosePrinter(handle);
            }
        }
        #endregion
    }
}
