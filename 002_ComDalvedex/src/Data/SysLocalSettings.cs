using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 本地设置表
    /// </summary>
    public class SysLocalSettings : Entity
    {
        public string UID { get; set; }
        public string ClientID { get; set; }
        public string ParamName { get; set; }
        public string ParamValue { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }
    }
}
