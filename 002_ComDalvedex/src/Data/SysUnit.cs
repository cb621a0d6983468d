using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 单位表
    /// </summary>
    public class SysUnit : Entity
    {
        public string UID { get; set; }
        public string UnitName { get; set; }
        public DateTime AddTime { get; set; }
        public string AddUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public string UpdateUser { get; set; }
        public string Memo { get; set; }
    }
}
