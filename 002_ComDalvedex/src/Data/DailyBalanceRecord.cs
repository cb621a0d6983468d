using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 日结记录表
    /// </summary>
    public class DailyBalanceRecord : Entity
    {
        public string UID { get; set; }
        public int StoreID { get; set; }
        public string SettleDate { get; set; }
        public int Status { get; set; }
        public DateTime SettleTime { get; set; }
        public string SettleUserID { get; set; }
        public string SettleUserName { get; set; }
        public string BAK1 { get; set; }
        public string BAK2 { get; set; }
        public DateTime AddTime { get; set; }
        public DateTime UpdateTime { get; set; }
    }
}
