using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 沽清表
    /// </summary>
    public class OrderGuQing : Entity
    {
        public string UID { get; set; }
        public int StoreID { get; set; }
        public string DishID { get; set; }
        public decimal DishNumber { get; set; }
        public DateTime GQStartTime { get; set; }
        public DateTime GQEndTime { get; set; }
        public int GQType { get; set; }
        public string CanBieID { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public string Memo { get; set; }
    }
}
