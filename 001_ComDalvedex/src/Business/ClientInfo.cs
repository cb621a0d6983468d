/*
 * Plain data record for one terminal: its store number, IP, machine name, hardware ID, Windows
 * version, mode, software version, and the Bak1 and Bak2 text values, all as public get/set
 * auto-properties with no checks.
 */
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Business
{
    /// <summary>
    /// 终端信息
    /// </summary>
    public class ClientInfo
    {
        /// <summary>
        /// If never set, the int properties read 0 and the string properties read null.
        /// </summary>
        public int StoreID
        {
            get;
            set;
        }

        public string IP
        {
            get;
            set;
        }
        public string MachineName
        {
            get;
            set;
        }
        public string HardwareID
        {
            get;
            set;
        }
        public string WindowsVersion
        {
            get;
            set;
        }
        public int Mode
        {
            get;
            set;
        }
        public string SoftVersion
        {
            get;
            set;
        }

        public string Bak1
        {
            get;
            set;
        }
        public string Bak2
        {
            get;
            set;
        }
    }


}
