using Microsoft.Win32;
using System;

namespace Com.Dalvedex.Common
{
    /// <summary>
    /// 操作系统版本识别
    /// </summary>
    public class WindowsVersionDetector
    {
        /// <summary>
        /// 系统名称与版本，例如 "Windows 10 Pro (10.0.19045)"；取不到产品名时为 Environment.OSVersion
        /// </summary>
        public static string GetVersion()
        {
            string productName = null;
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                    {
                        productName = key?.GetValue("ProductName") as string;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("WindowsVersionDetector GetVersion():" + ex.Message);
            }
            if (string.IsNullOrEmpty(productName))
            {
                return Environment.OSVersion.VersionString;
            }
            return productName + " (" + Environment.OSVersion.Version.ToString() + ")";
        }
    }
}
