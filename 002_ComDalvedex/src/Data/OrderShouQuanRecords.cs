using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 授权记录表
    /// </summary>
    public class OrderShouQuanRecords : Entity
    {
        public string UID { get; set; }
        public int StoreID { get; set; }
        public string OrderID { get; set; }
        public string OrderCode { get; set; }
        public string ShouQuanRight { get; set; }
        public string ShouQuanContent { get; set; }
        public string ShouQuanUserID { get; set; }
        public string ShouQuanUserName { get; set; }
        public string Memo1 { get; set; }
        public string Memo2 { get; set; }
        public string AddUser { get; set; }
        public string AddUserName { get; set; }
        public DateTime AddTime { get; set; }
    }
}
