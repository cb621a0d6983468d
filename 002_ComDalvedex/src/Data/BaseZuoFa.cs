using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 做法表
    /// </summary>
    public class BaseZuoFa : Entity
    {
        public string UID { get; set; }
        public string ZuoFaName { get; set; }
        public string QuickCode { get; set; }
        public bool IsEnable { get; set; }
        public int StoreID { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public string Memo { get; set; }
        public int AddPriceTypeID { get; set; }
        public decimal AddMoneyPer { get; set; }
        public string ZongBuUID { get; set; }
        public string ZuoFaTypeID { get; set; }
    }
}
