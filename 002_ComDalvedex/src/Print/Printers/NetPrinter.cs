using System;
using System.Collections.Specialized;
using System.IO;
using System.Net.Sockets;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Print.Printers
{
    /// <summary>
    /// 网络打印机：TCP 连接 IPAddress，端口取 ComPort（未设时 9100）
    /// </summary>
    public class NetPrinter : EscPosPrinter
    {
        private const int DefaultPort = 9100;
        private const int ConnectTimeout = 3000;
        private TcpClient client;
        private NetworkStream stream;

        protected int Port { get; set; }

        public NetPrinter()
        {
            this.PrinterType = E_PRINTER_TYPE.网络打印机;
        }

        public override void InitParameter(NameValueCollection paramJson)
        {
            base.InitParameter(paramJson);
            this.Port = ToInt(this.ComPort, DefaultPort);
            this.PrinterName = this.IPAddress + ":" + this.Port;
        }

        public override bool Open()
        {
            this.Close();
            try
            {
                this.client = new TcpClient();
                IAsyncResult ar = this.client.BeginConnect(this.IPAddress, this.Port, null, null);
                if (!ar.AsyncWaitHandle.WaitOne(ConnectTimeout) || !this.client.Connected)
                {
                    Log.WriteLog("打印机【" + this.ShowPrinterName + "】连接超时：" + this.PrinterName);
                    this.Close();
                    return false;
                }
                this.client.EndConnect(ar);
                this.stream = this.client.GetStream();
                this.stream.WriteTimeout = ConnectTimeout * 2;
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLog("打印机【" + this.ShowPrinterName + "】连接失败：" + this.PrinterName + "\r\n" + ex.ToString());
                this.Close();
                return false;
            }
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

        protected override void Write(byte[] data)
        {
            this.stream.Write(data, 0, data.Length);
        }

        protected override int ReadByte(int timeout)
        {
            this.stream.ReadTimeout = timeout;
            try
            {
                return this.stream.ReadByte();
            }
            catch (IOException)
            {
                return -1;
            }
        }

        protected override void DiscardInput()
        {
            byte[] buffer = new byte[256];
            while (this.stream.DataAvailable)
            {
                this.stream.Read(buffer, 0, buffer.Length);
            }
        }
    }
}
