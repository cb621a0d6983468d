using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 班次表
    /// </summary>
    public class OrderBanCi : Entity
    {
        public string UID { get; set; }
        public string UserID { get; set; }
        public string UserName { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool IfJieBan { get; set; }
        public bool IfJiaoZhang { get; set; }
        public bool IfJiuShui { get; set; }
        public string BanCiHao { get; set; }
        public int StoreID { get; set; }
        public decimal JiaoZhangMoney { get; set; }
        public string Memo1 { get; set; }
        public string Memo2 { get; set; }
        public DateTime AddTime { get; set; }
        public string AddUser { get; set; }
        public int FanJieBanNum { get; set; }
    }
}
