using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 折扣明细表
    /// </summary>
    public class BaseZheKouDetail : Entity
    {
        public string UID { get; set; }
        public string TemplateID { get; set; }
        public decimal Parameters { get; set; }
        public decimal DiscountPrice { get; set; }
        public int XXType { get; set; }
        public string XXID { get; set; }
        public int StoreID { get; set; }
        public bool IsRefParameters { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public string Memo { get; set; }
    }
}
