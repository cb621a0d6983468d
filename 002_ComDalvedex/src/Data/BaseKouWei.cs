using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 口味表
    /// </summary>
    public class BaseKouWei : Entity
    {
        public string UID { get; set; }
        public string KWName { get; set; }
        public string KWCode { get; set; }
        public bool IsEnable { get; set; }
        public int StoreID { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public string Memo { get; set; }
        public string ZongBuUID { get; set; }
    }
}
