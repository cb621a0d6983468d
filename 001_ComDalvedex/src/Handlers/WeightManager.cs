using System;
using System.Globalization;
using System.IO.Ports;
using System.Text.RegularExpressions;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Handlers
{
    /// <summary>
    /// 电子秤管理：从串口读取重量（千克）
    /// </summary>
    public class WeightManager
    {
        private static WeightManager _instance;
        private static readonly object lockObject = new object();
        private static readonly Regex WeightPattern = new Regex(@"[-+]?\d+(\.\d+)?");

        private SerialPort port;

        /// <summary>
        /// 重量变化委托
        /// </summary>
        public delegate void WeightChangedHandler(decimal weight);

        /// <summary>
        /// 重量变化事件
        /// </summary>
        public event WeightChangedHandler WeightChanged;

        /// <summary>
        /// 当前重量（千克）
        /// </summary>
        public decimal CurrentWeight { get; private set; }

        public static WeightManager GetInstance()
        {
            lock (lockObject)
            {
                if (_instance == null)
                {
                    _instance = new WeightManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// 打开电子秤串口（本地设置 ebport / ebbaudrate）
        /// </summary>
        public bool Start()
        {
            lock (lockObject)
            {
                if (port != null && port.IsOpen)
                {
                    return true;
                }
                try
                {
                    port = new SerialPort(Settings.GetLocalSetting<string>("ebport", "COM1"), Settings.GetLocalSetting<int>("ebbaudrate", 9600));
                    port.DataReceived += Port_DataReceived;
                    port.Open();
                    return true;
                }
                catch (Exception ex)
                {
                    Log.WriteLog("WeightManager Start():\r\n" + ex.ToString());
                    port = null;
                    return false;
                }
            }
        }

        /// <summary>
        /// 关闭电子秤串口
        /// </summary>
        public void Stop()
        {
            lock (lockObject)
            {
                if (port == null)
                {
                    return;
                }
                try
                {
                    port.DataReceived -= Port_DataReceived;
                    port.Close();
                }
                catch (Exception ex)
                {
                    Log.WriteLog("WeightManager Stop():\r\n" + ex.ToString());
                }
                port = null;
            }
        }

        private void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                Match match = WeightPattern.Match(((SerialPort)sender).ReadExisting());
                if (!match.Success)
                {
                    return;
                }
                CurrentWeight = decimal.Parse(match.Value, CultureInfo.InvariantCulture);
                WeightChanged?.Invoke(CurrentWeight);
            }
            catch (Exception ex)
            {
                Log.WriteLog("WeightManager DataReceived():\r\n" + ex.ToString());
            }
        }
    }
}
