using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 餐别表
    /// </summary>
    public class BaseCanBie : Entity
    {
        public string UID { get; set; }
        public int SeqID { get; set; }
        public int StoreID { get; set; }
        public string CBName { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public string Memo { get; set; }
        public bool IsEnable { get; set; }
        public bool CanPreordain { get; set; }
    }
}
