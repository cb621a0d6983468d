using System;
using System.Drawing;
using System.IO;
using System.Text;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Print.Printers
{
    /// <summary>
    /// ESC/POS 小票打印机：把单据指令转成 PrinterCMD 命令字节，由子类经网口或串口收发
    /// </summary>
    public abstract class EscPosPrinter : BasePrinterClass
    {
        /// <summary>
        /// 状态查询等待应答的毫秒数
        /// </summary>
        protected const int StatusTimeout = 3000;
        protected static readonly Encoding TextEncoding = Encoding.GetEncoding(936);
        protected PrinterCMD cmd = new PrinterCMD();

        /// <summary>
        /// 发送字节
        /// </summary>
        protected abstract void Write(byte[] data);
        /// <summary>
        /// 读一个应答字节，超时返回 -1
        /// </summary>
        protected abstract int ReadByte(int timeout);
        /// <summary>
        /// 丢弃未读的应答
        /// </summary>
        protected abstract void DiscardInput();

        /// <summary>
        /// 命令串按单字节发送（命令中含 0x80 以上的字节）
        /// </summary>
        protected void WriteCmd(string command)
        {
            byte[] data = new byte[command.Length];
            for (int i = 0; i < command.Length; i++)
            {
                data[i] = (byte)command[i];
            }
            this.Write(data);
        }

        public override void Reset()
        {
            this.WriteCmd(this.cmd.CmdSetPos() + this.cmd.CmdNormalLineSpacing());
        }

        public override void PrintText(string text, int nFontAlign, int nFontSize, int nFontStyle, int ifzhenda)
        {
            // 针打机用 FS ! / ESC ! 设字号，热敏机用 GS !
            string sizeCmd = ifzhenda == 1 ? this.cmd.CmdFontSizeBTPM280(nFontSize) + this.cmd.CmdFontSizeBTPM2801(nFontSize) : this.cmd.CmdFontSize(nFontSize);
            this.WriteCmd(this.cmd.CmdTextAlign(nFontAlign) + sizeCmd + this.cmd.CmdTextBold(nFontStyle));
            this.Write(TextEncoding.GetBytes(text));
        }

        public override void PrintNewLines(int lines)
        {
            for (int i = 0; i < lines; i++)
            {
                this.WriteCmd(this.cmd.CmdEnter());
            }
        }

        public override void CutPage(int lines)
        {
            this.WriteCmd(this.cmd.CmdPageGO(lines) + this.cmd.CmdCutPage());
        }

        public override void OpenQianXiang()
        {
            this.WriteCmd(this.cmd.CmdQianXiang());
        }

        /// <summary>
        /// 响铃：printerType 为 BasePrinter.BellPrintType（2 一配图，3 芯烨，其余通用）
        /// </summary>
        public override void PrintBeep(int count, int leap, int printerType)
        {
            if (printerType == 2)
            {
                this.WriteCmd(this.cmd.CmdBeepForYPT(count, leap));
            }
            else if (printerType == 3)
            {
                this.WriteCmd(this.cmd.CmdBeepForXBY(count));
            }
            else
            {
                this.WriteCmd(this.cmd.CmdBeep(count, leap));
            }
        }

        public override void PrintTiaoMa(string numstr, int height, int width, int numweizi, int fontalign, int fontsize)
        {
            this.WriteCmd(this.cmd.CmdTextAlign(fontalign) + this.cmd.CmdTiaoMaHeight(height) + this.cmd.CmdTiaoMaWidth(width)
                + this.cmd.CmdTiaoMaWeiZi(numweizi) + this.cmd.CmdTiaoMaPrint(numstr));
        }

        /// <summary>
        /// 二维码（GS ( k，Model 2，纠错 M），打印 times 次
        /// </summary>
        public override void PrintQrcode(string text, int times, int align, int moduleSize)
        {
            byte[] data = Encoding.UTF8.GetBytes(text ?? "");
            int len = data.Length + 3;
            for (int i = 0; i < times; i++)
            {
                this.WriteCmd(this.cmd.CmdTextAlign(align));
                this.Write(new byte[] { 0x1d, 0x28, 0x6b, 0x04, 0x00, 0x31, 0x41, 0x32, 0x00 });
                this.Write(new byte[] { 0x1d, 0x28, 0x6b, 0x03, 0x00, 0x31, 0x43, (byte)moduleSize });
                this.Write(new byte[] { 0x1d, 0x28, 0x6b, 0x03, 0x00, 0x31, 0x45, 0x31 });
                this.Write(new byte[] { 0x1d, 0x28, 0x6b, (byte)(len % 256), (byte)(len / 256), 0x31, 0x50, 0x30 });
                this.Write(data);
                this.Write(new byte[] { 0x1d, 0x28, 0x6b, 0x03, 0x00, 0x31, 0x51, 0x30 });
                this.WriteCmd(this.cmd.CmdEnter());
            }
        }

        public override void PrintPic(string fileName, int spaceCount)
        {
            this.PrintPicFile(fileName, spaceCount);
        }

        /// <summary>
        /// 位图（GS v 0 光栅），spaceCount 为对齐方式，超出纸宽按比例缩小
        /// </summary>
        public override void PrintPic(Bitmap image, int spaceCount)
        {
            int maxWidth = this.GetPaperDots();
            int width = image.Width;
            int height = image.Height;
            if (width > maxWidth)
            {
                height = height * maxWidth / width;
                width = maxWidth;
            }
            using (Bitmap bmp = new Bitmap(image, new System.Drawing.Size(width, height)))
            {
                int bytesPerRow = (width + 7) / 8;
                byte[] data = new byte[8 + bytesPerRow * height];
                data[0] = 0x1d; data[1] = 0x76; data[2] = 0x30; data[3] = 0x00;
                data[4] = (byte)(bytesPerRow % 256); data[5] = (byte)(bytesPerRow / 256);
                data[6] = (byte)(height % 256); data[7] = (byte)(height / 256);
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        Color c = bmp.GetPixel(x, y);
                        // 不透明且偏暗的像素打黑点
                        if (c.A > 127 && (c.R * 299 + c.G * 587 + c.B * 114) / 1000 < 128)
                        {
                            data[8 + y * bytesPerRow + x / 8] |= (byte)(0x80 >> (x % 8));
                        }
                    }
                }
                this.WriteCmd(this.cmd.CmdTextAlign(spaceCount));
                this.Write(data);
            }
        }

        public override E_READ_DEVICE_STATUS PrintReady()
        {
            return this.ReadStatus();
        }

        public override E_READ_DEVICE_STATUS CheckPrintJob()
        {
            E_READ_DEVICE_STATUS status = this.ReadStatus();
            return status == E_READ_DEVICE_STATUS.STATUS_OK ? E_READ_DEVICE_STATUS.STATUS_PRINT_DONE : status;
        }

        /// <summary>
        /// DLE EOT 2/3/4 查询脱机原因、错误原因、纸传感器
        /// </summary>
        protected E_READ_DEVICE_STATUS ReadStatus()
        {
            int offline = this.QueryStatus(2);
            int error = this.QueryStatus(3);
            int paper = this.QueryStatus(4);
            if ((offline & 0x04) != 0)
            {
                return E_READ_DEVICE_STATUS.STATUS_COVEROPEN;
            }
            if ((offline & 0x20) != 0 || (paper & 0x60) != 0)
            {
                return E_READ_DEVICE_STATUS.STATUS_PAPEREND;
            }
            if ((error & 0x08) != 0)
            {
                return E_READ_DEVICE_STATUS.STATUS_CUTTER_ERROR;
            }
            if ((offline & 0x40) != 0 || (error & 0x60) != 0)
            {
                // 其余出错（含卡纸）
                return E_READ_DEVICE_STATUS.STATUS_PAPERJAM;
            }
            if ((paper & 0x0c) != 0)
            {
                return E_READ_DEVICE_STATUS.STATUS_PAPERNEAREND;
            }
            return E_READ_DEVICE_STATUS.STATUS_OK;
        }

        private int QueryStatus(int n)
        {
            this.DiscardInput();
            this.WriteCmd(this.cmd.CmdReturnStatus(n));
            int b = this.ReadByte(StatusTimeout);
            if (b < 0)
            {
                throw new TimeoutException("打印机【" + this.ShowPrinterName + "】无状态应答");
            }
            return b;
        }
    }
}
