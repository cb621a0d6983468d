using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 押金信息表
    /// </summary>
    public class StoreDepositInfo : Entity
    {
        public string UID { get; set; }
        public string OrderID { get; set; }
        public decimal PayMoney { get; set; }
        public DateTime AddTime { get; set; }
        public string AddUser { get; set; }
        public string BAK1 { get; set; }
        public string BAK2 { get; set; }
        public string BAK3 { get; set; }
    }
}
