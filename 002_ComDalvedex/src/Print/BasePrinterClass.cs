using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Net.Sockets;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Print
{
    /// <summary>
    /// 打印机基类：保存打印机参数（BasePrinter 各列）与状态，具体打印机实现收发指令
    /// </summary>
    public abstract class BasePrinterClass : IPrinter
    {
        protected const int ConnectTimeout = 3000;
        protected bool m_isInited;
        protected bool m_isPrinting;

        public string PrinterID { get; protected set; }
        public string PrinterName { get; protected set; }
        public string ShowPrinterName { get; protected set; }
        public E_PRINTER_TYPE PrinterType { get; protected set; }
        public E_PAPER_TYPE PaperType { get; protected set; }
        public E_PRINT_STATE PrintState { get; set; }
        /// <summary>
        /// IP 地址（网络打印机）
        /// </summary>
        protected string IPAddress { get; set; }
        /// <summary>
        /// 端口：网络打印机为 TCP 端口，串口打印机为串口名
        /// </summary>
        protected string ComPort { get; set; }
        /// <summary>
        /// 控制状态（BasePrinter.ControlState：0关打 1开打 2关后厨单 3开后厨单）
        /// </summary>
        protected int ControlState { get; set; }

        /// <summary>
        /// 开打（1、3）时打印前后查询打印机状态
        /// </summary>
        public virtual bool UsePrintController
        {
            get { return this.ControlState == 1 || this.ControlState == 3; }
        }

        protected BasePrinterClass()
        {
            this.PrintState = E_PRINT_STATE.未连接;
        }

        /// <summary>
        /// 按打印机数据（BasePrinter 列名为键）初始化参数
        /// </summary>
        public virtual void InitParameter(NameValueCollection paramJson)
        {
            this.PrinterID = paramJson["UID"];
            this.ShowPrinterName = paramJson["Name"];
            // 系统打印机、标签打印机以 Memo1 中的设备别名（驱动打印机名）识别
            this.PrinterName = (paramJson["Memo1"] ?? "").Trim();
            this.IPAddress = (paramJson["IPAddress"] ?? "").Trim();
            this.ComPort = (paramJson["ComPort"] ?? "").Trim();
            this.PaperType = (E_PAPER_TYPE)ToInt(paramJson["PaperType"], 0);
            this.ControlState = ToInt(paramJson["ControlState"], 0);
            this.m_isInited = true;
        }

        protected static int ToInt(string value, int defaultValue)
        {
            int result;
            return int.TryParse(value, out result) ? result : defaultValue;
        }

        public virtual bool IsInited()
        {
            return this.m_isInited;
        }

        public abstract bool Open();
        public abstract void Close();
        public abstract void Reset();
        public abstract void PrintText(string text, int nFontAlign, int nFontSize, int nFontStyle, int ifzhenda);
        public abstract void PrintBeep(int count, int leap, int printerType);
        public abstract void PrintTiaoMa(string numstr, int height, int width, int numweizi, int fontalign, int fontsize);

        /// <summary>
        /// 带打印方向的重置，小票打印机不区分方向
        /// </summary>
        public virtual void Reset(int direction)
        {
            this.Reset();
        }

        public virtual bool BeginPrint()
        {
            if (!this.IsInited())
            {
                return false;
            }
            this.m_isPrinting = true;
            return true;
        }

        public virtual void EndPrint()
        {
            this.m_isPrinting = false;
        }

        public virtual E_READ_DEVICE_STATUS PrintReady()
        {
            throw new NotSupportedException("打印机【" + this.ShowPrinterName + "】不能查询状态");
        }

        public virtual E_READ_DEVICE_STATUS CheckPrintJob()
        {
            throw new NotSupportedException("打印机【" + this.ShowPrinterName + "】不能查询状态");
        }

        public virtual void PrintNewLines(int lines)
        {
            throw new NotSupportedException("打印机【" + this.ShowPrinterName + "】不支持换行");
        }

        public virtual void CutPage(int lines)
        {
            throw new NotSupportedException("打印机【" + this.ShowPrinterName + "】不支持切纸");
        }

        public virtual void OpenQianXiang()
        {
            throw new NotSupportedException("打印机【" + this.ShowPrinterName + "】不支持开钱箱");
        }

        public virtual void PrintPic(string fileName, int spaceCount)
        {
            throw new NotSupportedException("打印机【" + this.ShowPrinterName + "】不支持打印图片");
        }

        public virtual void PrintPic(Bitmap image, int spaceCount)
        {
            throw new NotSupportedException("打印机【" + this.ShowPrinterName + "】不支持打印图片");
        }

        public virtual void PrintQrcode(string text, int times, int align, int moduleSize)
        {
            throw new NotSupportedException("打印机【" + this.ShowPrinterName + "】不支持打印二维码");
        }

        public virtual void PrintLabel(int count)
        {
            throw new NotSupportedException("打印机【" + this.ShowPrinterName + "】不是标签打印机");
        }

        public virtual void printLabelText(int x, int y, int fontSize, bool isBold, string text, string font)
        {
            throw new NotSupportedException("打印机【" + this.ShowPrinterName + "】不是标签打印机");
        }

        public virtual void PrintLabelTiaoMa(int x, int y, int height, int narrow, int wide, string code)
        {
            throw new NotSupportedException("打印机【" + this.ShowPrinterName + "】不是标签打印机");
        }

        /// <summary>
        /// 打印程序目录下 image 文件夹中的图片，文件不存在时记日志
        /// </summary>
        protected void PrintPicFile(string fileName, int spaceCount)
        {
            string path = Settings.ApplicationRootPath + "image" + System.IO.Path.DirectorySeparatorChar + fileName;
            if (!System.IO.File.Exists(path))
            {
                Log.WriteLog("打印机【" + this.ShowPrinterName + "】打印图片，文件不存在：" + path);
                return;
            }
            using (Bitmap image = new Bitmap(path))
            {
                this.PrintPic(image, spaceCount);
            }
        }

        /// <summary>
        /// 在 ConnectTimeout 内连接 IPAddress:port（网络打印机），超时或失败时记日志（kind 为日志中的打印机类别）并返回 null
        /// </summary>
        protected TcpClient ConnectTcp(int port, string kind)
        {
            TcpClient client = null;
            try
            {
                client = new TcpClient();
                IAsyncResult ar = client.BeginConnect(this.IPAddress, port, null, null);
                if (!ar.AsyncWaitHandle.WaitOne(ConnectTimeout) || !client.Connected)
                {
                    Log.WriteLog(kind + "【" + this.ShowPrinterName + "】连接超时：" + this.PrinterName);
                    client.Close();
                    return null;
                }
                client.EndConnect(ar);
                return client;
            }
            catch (Exception ex)
            {
                Log.WriteLog(kind + "【" + this.ShowPrinterName + "】连接失败：" + this.PrinterName + "\r\n" + ex.ToString());
                if (client != null)
                {
                    client.Close();
                }
                return null;
            }
        }

        /// <summary>
        /// 纸宽对应的打印点数（203dpi）
        /// </summary>
        protected int GetPaperDots()
        {
            if (this.PaperType == E_PAPER_TYPE.五十八毫米)
            {
                return 384;
            }
            if (this.PaperType == E_PAPER_TYPE.七十六毫米)
            {
                return 508;
            }
            return 576;
        }
    }
}
