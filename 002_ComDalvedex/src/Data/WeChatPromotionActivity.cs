using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 微信促销活动表
    /// </summary>
    public class WeChatPromotionActivity : Entity
    {
        public string UID { get; set; }
        public int GroupID { get; set; }
        public int StoreID { get; set; }
        public int Belong { get; set; }
        public string Title { get; set; }
        public string CanBieIDs { get; set; }
        public string Weeks { get; set; }
        public int ActivityShare { get; set; }
        public int IsExistMustBuy { get; set; }
        public decimal BuyNum { get; set; }
        public decimal PercentageOfLastItem { get; set; }
        public int IsLimit { get; set; }
        public decimal LimitNum { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int IsQianTai { get; set; }
        public int IsWeChat { get; set; }
        public int IsDianCai { get; set; }
        public int IsWaiMai { get; set; }
        public int IsEnable { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime AddTime { get; set; }
        public string AddUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public string UpdateUser { get; set; }
        public string Memo { get; set; }
        public string MemoName { get; set; }
        public string Bak1 { get; set; }
        public string Bak2 { get; set; }
        public string Bak3 { get; set; }
        public string Bak4 { get; set; }
        public string Bak5 { get; set; }
        public string Bak6 { get; set; }
        public string Bak7 { get; set; }
        public string Bak8 { get; set; }
        public string Bak9 { get; set; }
        public string Bak10 { get; set; }
    }
}
