using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 订单桌台表
    /// </summary>
    public class OrderZhuoTai : Entity
    {
        public string UID { get; set; }
        public int StoreID { get; set; }
        public string OrderID { get; set; }
        public string ZhuoTaiID { get; set; }
        public string ZhuoTaiName { get; set; }
        public int ZTPeopleNum { get; set; }
        public int ZhuoTaiDishOrder { get; set; }
        public string WaiterID { get; set; }
        public string WaiterName { get; set; }
        public string Memo { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public string BAK1 { get; set; }
        public string BAK2 { get; set; }
        public string ZhuoTaiDesc { get; set; }
        public string BAK3 { get; set; }
    }
}
