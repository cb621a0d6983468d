using System;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Print.Printers
{
    /// <summary>
    /// 网络标签打印机：TSPL 指令经 TCP 发往 IPAddress，端口取 ComPort（未设时 9100）。
    /// 文字按所给字体绘成位图（BITMAP）发送，与 TSCLIB 的 windowsfont 一致
    /// </summary>
    public class NetLabelPrinter : BasePrinterClass
    {
        private const int DefaultPort = 9100;
        private static readonly Encoding TextEncoding = Encoding.GetEncoding(936);
        private TcpClient client;
        private NetworkStream stream;
        private int port;
        private int y;

        public NetLabelPrinter()
        {
            this.PrinterType = E_PRINTER_TYPE.网络标签打印机;
        }

        public override bool UsePrintController
        {
            get { return false; }
        }

        public override void InitParameter(NameValueCollection paramJson)
        {
            base.InitParameter(paramJson);
            this.port = ToInt(this.ComPort, DefaultPort);
            this.PrinterName = this.IPAddress + ":" + this.port;
        }

        public override bool Open()
        {
            this.Close();
            this.client = this.ConnectTcp(this.port, "标签打印机");
            if (this.client == null)
            {
                return false;
            }
            this.stream = this.client.GetStream();
            return true;
        }

        public override void Close()
        {
            if (this.stream != null)
            {
                this.stream.Close();
                this.stream = null;
            }
            if (this.client != null)
            {
                this.client.Close();
                this.client = null;
            }
        }

        private void Send(string command)
        {
            byte[] data = TextEncoding.GetBytes(command + "\r\n");
            this.stream.Write(data, 0, data.Length);
        }

        public override void Reset()
        {
            this.Reset(0);
        }

        /// <summary>
        /// 按纸张类型（标签W乘H，毫米）设置标签尺寸、方向并清空缓冲
        /// </summary>
        public override void Reset(int direction)
        {
            Match m = Regex.Match(this.PaperType.ToString(), @"(\d+)乘(\d+)");
            string width = m.Success ? m.Groups[1].Value : "40";
            string height = m.Success ? m.Groups[2].Value : "30";
            this.Send("SIZE " + width + " mm," + height + " mm");
            this.Send("GAP 2 mm,0 mm");
            this.Send("DIRECTION " + direction);
            this.Send("CLS");
            this.y = 0;
        }

        public override void PrintText(string text, int nFontAlign, int nFontSize, int nFontStyle, int ifzhenda)
        {
            this.printLabelText(nFontAlign, 20 + this.y, nFontSize, nFontStyle == 1, text, "ARIAL");
            this.y += 40;
        }

        public override void PrintTiaoMa(string numstr, int height, int width, int numweizi, int fontalign, int fontsize)
        {
            this.PrintLabelTiaoMa(30, 20 + this.y, 90, 2, 2, numstr);
            this.y += 90;
        }

        public override void PrintBeep(int count, int leap, int printerType)
        {
            this.Send("SOUND 5," + leap);
        }

        public override void PrintLabel(int count)
        {
            this.Send("PRINT 1," + count);
        }

        public override void PrintLabelTiaoMa(int x, int y, int height, int narrow, int wide, string code)
        {
            this.Send("BARCODE " + x + "," + y + ",\"128\"," + height + ",1,0," + narrow + "," + wide + ",\"" + code + "\"");
        }

        /// <summary>
        /// 文字绘成单色位图后以 BITMAP 发送（位 0 为打印点）
        /// </summary>
        public override void printLabelText(int x, int y, int fontSize, bool isBold, string text, string font)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            using (Font f = new Font(string.IsNullOrEmpty(font) ? "ARIAL" : font, fontSize <= 0 ? 24 : fontSize, isBold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel))
            {
                System.Drawing.Size size;
                using (Bitmap probe = new Bitmap(1, 1))
                using (Graphics g = Graphics.FromImage(probe))
                {
                    size = g.MeasureString(text, f).ToSize();
                }
                int width = Math.Max(size.Width, 1);
                int height = Math.Max(size.Height, 1);
                int bytesPerRow = (width + 7) / 8;
                using (Bitmap bmp = new Bitmap(width, height))
                {
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        g.Clear(Color.White);
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
                        g.DrawString(text, f, Brushes.Black, 0, 0);
                    }
                    byte[] data = new byte[bytesPerRow * height];
                    for (int i = 0; i < data.Length; i++)
                    {
                        data[i] = 0xff;
                    }
                    for (int row = 0; row < height; row++)
                    {
                        for (int col = 0; col < width; col++)
                        {
                            if (bmp.GetPixel(col, row).GetBrightness() < 0.5f)
                            {
                                data[row * bytesPerRow + col / 8] &= (byte)~(0x80 >> (col % 8));
                            }
                        }
                    }
                    byte[] head = TextEncoding.GetBytes("BITMAP " + x + "," + y + "," + bytesPerRow + "," + height + ",0,");
                    this.stream.Write(head, 0, head.Length);
                    this.stream.Write(data, 0, data.Length);
                    this.Send("");
                }
            }
        }
    }
}
