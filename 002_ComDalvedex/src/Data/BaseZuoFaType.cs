using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 做法类型表
    /// </summary>
    public class BaseZuoFaType : Entity
    {
        public string UID { get; set; }
        public string TypeName { get; set; }
        public string QuickCode { get; set; }
        public bool IsEnable { get; set; }
        public int GroupID { get; set; }
        public int StoreID { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public string Memo { get; set; }
    }
}
