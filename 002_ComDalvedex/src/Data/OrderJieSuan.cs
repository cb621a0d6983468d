using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 结算表
    /// </summary>
    public class OrderJieSuan : Entity
    {
        public string UID { get; set; }
        public int StoreID { get; set; }
        public string OrderID { get; set; }
        public string OrderCode { get; set; }
        public string CWKMID { get; set; }
        public string CWKMName { get; set; }
        public decimal ShouDaoMoney { get; set; }
        public decimal ZhaoLingMoney { get; set; }
        public decimal ShiShouMoney { get; set; }
        public int JieSuanType { get; set; }
        public string JieSuanDesc { get; set; }
        public int JieSuanOrder { get; set; }
        public bool IsValid { get; set; }
        public string Related { get; set; }
        public string Memo1 { get; set; }
        public string Memo2 { get; set; }
        public string Memo3 { get; set; }
        public string Memo4 { get; set; }
        public string Memo5 { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }

        /// <summary>
        /// 财务科目类型名称 n-不存储
        /// </summary>
        [NoGenerateSql]
        public string CWKMTypeName { get; set; }
    }
}
