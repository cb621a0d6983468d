using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 订单折扣表
    /// </summary>
    public class OrderZheKou : Entity
    {
        public string UID { get; set; }
        public int StoreID { get; set; }
        public string OrderID { get; set; }
        public string OrderCode { get; set; }
        public string ZKID { get; set; }
        public string ZKName { get; set; }
        public decimal ZKZiDingYi { get; set; }
        public int ZheKouType { get; set; }
        public string AddUser { get; set; }
        public string AddUserName { get; set; }
        public string ShouQuanRenID { get; set; }
        public DateTime AddTime { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public int ZheKouSource { get; set; }
        public string BAK1 { get; set; }
        public string BAK2 { get; set; }
        public string AttachZheKouID { get; set; }
    }
}
