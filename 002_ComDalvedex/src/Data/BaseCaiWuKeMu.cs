using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 财务科目表
    /// </summary>
    public class BaseCaiWuKeMu : Entity
    {
        public string UID { get; set; }
        public string CWKMName { get; set; }
        public string CWKMCode { get; set; }
        public int DisplayOrder { get; set; }
        public bool IsEnable { get; set; }
        public int StoreID { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public string Memo { get; set; }
        public bool IfShiShou { get; set; }
        public bool IfQianTai { get; set; }
        public bool IfChuZhi { get; set; }
        public bool IfShouQuan { get; set; }
        public string CWKMTypeID { get; set; }

        /// <summary>
        /// 财务科目类型名称 n-不存储
        /// </summary>
        [NoGenerateSql]
        public string CWKMTypeName { get; set; }
    }
}
