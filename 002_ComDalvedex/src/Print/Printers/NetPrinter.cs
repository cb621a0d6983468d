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
            this.client = this.ConnectTcp(this.Port, "打印机");
            if (this.client == null)
            {
                return false;
            }
            this.stream = this.client.GetStream();
            this.stream.WriteTimeout = ConnectTimeout * 2;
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
