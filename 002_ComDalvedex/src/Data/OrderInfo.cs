using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 订单表
    /// </summary>
    public class OrderInfo : Entity
    {
        /// <summary>
        /// 订单状态
        /// </summary>
        public enum E_ORDER_STATUS
        {
            已点单 = 0,
        }

        /// <summary>
        /// 订单来源（Source）
        /// </summary>
        public enum E_ORDER_SOURCE
        {
            称重 = 6,
        }

        public string UID { get; set; }
        public int StoreID { get; set; }
        public string OrderCode { get; set; }
        public string TMLCID { get; set; }
        public bool IsMember { get; set; }
        public bool IsFromWeb { get; set; }
        public int PriceType { get; set; }
        public int TotalPeopleNum { get; set; }
        public string MemberID { get; set; }
        public string MemberName { get; set; }
        public int MemberLevel { get; set; }
        public byte OrderStatus { get; set; }
        public string PreordainTypeID { get; set; }
        public string PreordainID { get; set; }
        public decimal OrderYuanShiMoney { get; set; }
        public decimal OrderCostMoney { get; set; }
        public decimal OrderShiJiMoney { get; set; }
        public decimal OrderZheKouMoney { get; set; }
        public decimal OrderYouMianMoney { get; set; }
        public decimal OrderMoLingMoney { get; set; }
        public decimal OrderMemberMoney { get; set; }
        public decimal ActivityYouHuiMoney { get; set; }
        public decimal FaPiaoMoney { get; set; }
        public decimal OrderFenTanShiShouMoney { get; set; }
        public string OrderDesc { get; set; }
        public bool IsMerge { get; set; }
        public string MergeTag { get; set; }
        public DateTime BeginTime { get; set; }
        public DateTime EndTime { get; set; }
        public int FanJieSuanNum { get; set; }
        public int SongDanNum { get; set; }
        public int Source { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string AddName { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public string Memo { get; set; }
        public string TaiKaHao { get; set; }
        public string JieSuanUserID { get; set; }
        public string JieSuanUserName { get; set; }
        public DateTime JieSuanTime { get; set; }
        public string LianTaiMark { get; set; }
        public string BanCiHaoID { get; set; }
        public bool IsWaiMai { get; set; }
        public string ManagerID { get; set; }
        public string ManagerName { get; set; }
        public bool IsEnterPayQueue { get; set; }
        public string BAK1 { get; set; }
        public string BAK2 { get; set; }
        public string BAK3 { get; set; }
        public string BAK4 { get; set; }
        public string BAK5 { get; set; }
        public string BAK6 { get; set; }
        public string BAK7 { get; set; }
        public int ReportFormat { get; set; }
    }
}
