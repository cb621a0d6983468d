using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 财务科目抵用券表
    /// </summary>
    public class BaseCaiWuKeMuDiYongQuan : Entity
    {
        public string UID { get; set; }
        public string CWKMID { get; set; }
        public int StoreID { get; set; }
        public int Number { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string CaipinTypeIds { get; set; }
        public string CaipinIds { get; set; }
        public decimal ShiShouMoney { get; set; }
        public decimal DiYongMoney { get; set; }
        public string GuanLianCWKM { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public decimal MinPrice { get; set; }
    }
}
