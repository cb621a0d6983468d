using System;
using System.IO.Ports;
using System.Text;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Service
{
    /// <summary>
    /// 串口客显（顾客显示屏）：本机设置 usekexian=1 时使用，串口参数取 keXian.ini 的 [kexian] port / baudrate
    /// </summary>
    public static class KeXian
    {
        private const byte ESC = 0x1B;
        private const byte CLR = 0x0C;
        private const byte CR = 0x0D;
        private static readonly object lockObj = new object();

        /// <summary>
        /// 显示金额并点亮指示灯（单价/总计/收款/找零）
        /// </summary>
        public static void ShowMoneyAndIncicator(string money, E_INDICATOR indicator)
        {
            // ESC s n：指示灯，n 为 '0'~'4'
            Send(Concat(new byte[] { ESC, (byte)'s', (byte)('0' + (int)indicator) }, MoneyCommand(money)));
        }

        /// <summary>
        /// 显示金额
        /// </summary>
        public static void ShowMoney(string money)
        {
            Send(MoneyCommand(money));
        }

        /// <summary>
        /// 清屏
        /// </summary>
        public static void Clear()
        {
            Send(new byte[] { CLR });
        }

        /// <summary>
        /// ESC Q A 数字 CR：送显数字（只保留数字、小数点和负号）
        /// </summary>
        private static byte[] MoneyCommand(string money)
        {
            StringBuilder digits = new StringBuilder();
            foreach (char c in money ?? "")
            {
                if (char.IsDigit(c) || c == '.' || c == '-')
                {
                    digits.Append(c);
                }
            }
            return Concat(new byte[] { ESC, (byte)'Q', (byte)'A' }, Encoding.ASCII.GetBytes(digits.ToString()), new byte[] { CR });
        }

        private static byte[] Concat(params byte[][] parts)
        {
            int length = 0;
            foreach (byte[] part in parts)
            {
                length += part.Length;
            }
            byte[] result = new byte[length];
            int offset = 0;
            foreach (byte[] part in parts)
            {
                Buffer.BlockCopy(part, 0, result, offset, part.Length);
                offset += part.Length;
            }
            return result;
        }

        private static void Send(byte[] data)
        {
            if (!Settings.GetLocalSetting<string>("usekexian", "0").Equals("1"))
            {
                return;
            }
            IniFile ini = IniFileHelper.GetIniFile(E_INI_FILE.KEXIAN);
            string portName = ini.GetIniString("kexian", "port", "COM1");
            int baudRate = ini.GetIniInt("kexian", "baudrate", 2400);
            lock (lockObj)
            {
                try
                {
                    using (SerialPort port = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.One))
                    {
                        port.WriteTimeout = 3000;
                        port.Open();
                        port.Write(data, 0, data.Length);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLog("KeXian Send() " + portName + ":" + ex.Message);
                }
            }
        }
    }
}
