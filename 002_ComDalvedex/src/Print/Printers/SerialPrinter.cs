using System;
using System.Collections.Specialized;
using System.IO.Ports;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Print.Printers
{
    /// <summary>
    /// 串口打印机：ComPort 为串口名（如 COM1），9600 8N1
    /// </summary>
    public class SerialPrinter : EscPosPrinter
    {
        private const int BaudRate = 9600;
        private SerialPort port;

        public SerialPrinter()
        {
            this.PrinterType = E_PRINTER_TYPE.串口打印机;
        }

        public override void InitParameter(NameValueCollection paramJson)
        {
            base.InitParameter(paramJson);
            this.PrinterName = this.ComPort;
        }

        public override bool Open()
        {
            this.Close();
            try
            {
                this.port = new SerialPort(this.ComPort, BaudRate, Parity.None, 8, StopBits.One);
                this.port.WriteTimeout = 10000;
                this.port.Open();
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLog("打印机【" + this.ShowPrinterName + "】打开串口失败：" + this.ComPort + "\r\n" + ex.ToString());
                this.Close();
                return false;
            }
        }

        public override void Close()
        {
            if (this.port != null)
            {
                if (this.port.IsOpen)
                {
                    this.port.Close();
                }
                this.port.Dispose();
                this.port = null;
            }
        }

        protected override void Write(byte[] data)
        {
            this.port.Write(data, 0, data.Length);
        }

        protected override int ReadByte(int timeout)
        {
            this.port.ReadTimeout = timeout;
            try
            {
                return this.port.ReadByte();
            }
            catch (TimeoutException)
            {
                return -1;
            }
        }

        protected override void DiscardInput()
        {
            this.port.DiscardInBuffer();
        }
    }
}
