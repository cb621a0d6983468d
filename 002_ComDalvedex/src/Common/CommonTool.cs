using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace Com.Dalvedex.Common
{
    /// <summary>
    /// 通用工具：类型转换、克隆、本机信息、数值取舍
    /// </summary>
    public static class CommonTool
    {
        /// <summary>
        /// 是否使用再惠（旧版）
        /// </summary>
        public static bool IsUseZaiHuiOldVersion
        {
            get { return Settings.UseZaiHui(); }
        }

        /// <summary>
        /// 是否使用再惠（新版）
        /// </summary>
        public static bool IsUseZaiHuiNewVersion
        {
            get { return Settings.UseZaiHuiNew(); }
        }

        /// <summary>
        /// 深度克隆（JSON 往返）
        /// </summary>
        public static T Clone<T>(T obj)
        {
            if (Equals(null, obj))
            {
                return default(T);
            }
            return JsonTool.Deserialize<T>(JsonTool.Serialize(obj));
        }

        /// <summary>
        /// 深度克隆对象，结果与原对象同类型
        /// </summary>
        public static object CloneObject(object obj)
        {
            if (Equals(null, obj))
            {
                return null;
            }
            return JsonTool.Deserialize(JsonTool.Serialize(obj), obj.GetType());
        }

        /// <summary>
        /// 转布尔：true/1 为真，其余（含空）为假
        /// </summary>
        public static bool ConvertToBool(object value)
        {
            if (Equals(null, value) || value == DBNull.Value)
            {
                return false;
            }
            if (value is bool)
            {
                return (bool)value;
            }
            string text = value.ToString().Trim();
            decimal number;
            if (decimal.TryParse(text, out number))
            {
                return number != 0;
            }
            return string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
        }

        private const uint LCMAP_TRADITIONAL_CHINESE = 0x04000000;
        private const int LOCALE_SYSTEM_DEFAULT = 0x0800;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int LCMapString(int locale, uint mapFlags, string src, int srcLength, [Out] char[] dest, int destLength);

        /// <summary>
        /// 简体转繁体（系统不支持时原样返回）
        /// </summary>
        public static string ConvertToTraditionalChinese(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            try
            {
                char[] dest = new char[text.Length * 2 + 1];
                int length = LCMapString(LOCALE_SYSTEM_DEFAULT, LCMAP_TRADITIONAL_CHINESE, text, text.Length, dest, dest.Length);
                return length > 0 ? new string(dest, 0, length) : text;
            }
            catch (Exception ex)
            {
                Log.WriteLog("CommonTool ConvertToTraditionalChinese():" + ex.Message);
                return text;
            }
        }

        /// <summary>
        /// 重量单位折算成克；不认识的单位返回 0
        /// </summary>
        private static decimal GramsOfUnit(string unitName)
        {
            switch ((unitName ?? "").Trim().ToLower())
            {
                case "千克":
                case "公斤":
                case "kg":
                    return 1000m;
                case "斤":
                case "市斤":
                    return 500m;
                case "两":
                    return 50m;
                case "克":
                case "g":
                    return 1m;
                case "磅":
                case "lb":
                    return 453.59237m;
                default:
                    return 0m;
            }
        }

        /// <summary>
        /// 重量换算：from 单位的 value 换算为 to 单位；单位不认识时原值返回
        /// </summary>
        public static decimal ConvertWeight(decimal value, string fromUnit, string toUnit)
        {
            decimal from = GramsOfUnit(fromUnit);
            decimal to = GramsOfUnit(toUnit);
            if (from == 0 || to == 0)
            {
                return value;
            }
            return value * from / to;
        }

        /// <summary>
        /// 新 UID（32 位无分隔符）
        /// </summary>
        public static string GetGuid()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// 硬件标识：网卡 MAC
        /// </summary>
        public static string GetHardwareID()
        {
            return GetMacByNetworkInterface();
        }

        /// <summary>
        /// 主机名
        /// </summary>
        public static string GetHostName()
        {
            return Dns.GetHostName();
        }

        /// <summary>
        /// 本机 IPv4 地址（无网卡地址时为 127.0.0.1）
        /// </summary>
        public static string GetLocalIP()
        {
            try
            {
                IPAddress address = Dns.GetHostAddresses(Dns.GetHostName())
                    .FirstOrDefault(o => o.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(o));
                return address != null ? address.ToString() : IPAddress.Loopback.ToString();
            }
            catch (Exception ex)
            {
                Log.WriteLog("CommonTool GetLocalIP():" + ex.Message);
                return IPAddress.Loopback.ToString();
            }
        }

        /// <summary>
        /// 本地版本号：程序目录 version.ini，没有时取程序集版本
        /// </summary>
        public static string GetLocalVersion()
        {
            string iniPath = Settings.ApplicationRootPath + "version.ini";
            if (File.Exists(iniPath))
            {
                return File.ReadAllText(iniPath).Trim();
            }
            Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// 第一块启用网卡的 MAC 地址
        /// </summary>
        public static string GetMacByNetworkInterface()
        {
            try
            {
                NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces()
                    .FirstOrDefault(o => o.OperationalStatus == OperationalStatus.Up && o.NetworkInterfaceType != NetworkInterfaceType.Loopback
                        && o.GetPhysicalAddress().GetAddressBytes().Length > 0);
                if (nic == null)
                {
                    return "";
                }
                return string.Join("-", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
            }
            catch (Exception ex)
            {
                Log.WriteLog("CommonTool GetMacByNetworkInterface():" + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// 计算机名
        /// </summary>
        public static string GetMachineName()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// 读取 OEM 配置
        /// </summary>
        public static string GetOemSetting(string section, string key, string defaultValue)
        {
            return IniFileHelper.GetIniFile(E_INI_FILE.OEM).GetIniString(section, key, defaultValue);
        }

        /// <summary>
        /// 操作系统版本
        /// </summary>
        public static string GetOSVersion()
        {
            return WindowsVersionDetector.GetVersion();
        }

        /// <summary>
        /// 取服务器时间（服务器响应头 Date），成功返回 true
        /// </summary>
        public static bool GetServerTime(ref DateTime serverTime)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Settings.ServerUrl);
                request.Method = "HEAD";
                request.Timeout = 10000;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    string date = response.Headers[HttpResponseHeader.Date];
                    DateTime parsed;
                    if (!string.IsNullOrEmpty(date) && DateTime.TryParse(date, out parsed))
                    {
                        serverTime = parsed;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("CommonTool GetServerTime():" + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Unix 时间戳（毫秒）
        /// </summary>
        public static string GetTimeStamp(DateTime time)
        {
            return ((long)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds).ToString();
        }

        /// <summary>
        /// 数值取舍：precision 为保留小数位（负数为整十、整百），mode 0 四舍五入，1 舍去，2 进位
        /// </summary>
        public static decimal HandleNum(decimal value, int precision, int mode)
        {
            decimal factor = 1m;
            for (int i = 0; i < Math.Abs(precision); i++)
            {
                factor *= 10m;
            }
            decimal scaled = precision >= 0 ? value * factor : value / factor;
            switch (mode)
            {
                case 1:
                    scaled = decimal.Truncate(scaled);
                    break;
                case 2:
                    scaled = scaled >= 0 ? decimal.Ceiling(scaled) : decimal.Floor(scaled);
                    break;
                default:
                    scaled = Math.Round(scaled, 0, MidpointRounding.AwayFromZero);
                    break;
            }
            return precision >= 0 ? scaled / factor : scaled * factor;
        }

        /// <summary>
        /// 单位是否需要重量精度
        /// </summary>
        public static bool IsSetWeightPrecision(string unitName)
        {
            return Formatter.IsSetWeightPrecision(unitName);
        }

        /// <summary>
        /// 是否重量单位
        /// </summary>
        public static bool IsWeightUnit(string unitName)
        {
            return Formatter.IsWeightUnit(unitName);
        }

        /// <summary>
        /// 本机网络是否可用
        /// </summary>
        public static bool LocalConnectionStatus()
        {
            try
            {
                return NetworkInterface.GetIsNetworkAvailable();
            }
            catch (Exception ex)
            {
                Log.WriteLog("CommonTool LocalConnectionStatus():" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 去掉会破坏 JSON / SQL 字符串的特殊字符（引号、反斜杠、换行、制表符）
        /// </summary>
        public static string ReplaceSpecialCh(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text ?? "";
            }
            StringBuilder sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (c == '\'' || c == '"' || c == '\\' || c == '\r' || c == '\n' || c == '\t')
                {
                    continue;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
