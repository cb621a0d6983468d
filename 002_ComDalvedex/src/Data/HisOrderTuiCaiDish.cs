using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 历史退菜表
    /// </summary>
    public class HisOrderTuiCaiDish : Entity
    {
        public string UID { get; set; }
        public string OrderID { get; set; }
        public int StoreID { get; set; }
        public string OrderZhuoTaiID { get; set; }
        public string OrderZhuoTaiDishID { get; set; }
        public bool IsPackage { get; set; }
        public string PackageDishDetailID { get; set; }
        public string TuiCaiDesc { get; set; }
        public decimal DishPrice { get; set; }
        public decimal DishNum { get; set; }
        public decimal TZSNum { get; set; }
        public DateTime AddTime { get; set; }
        public string AddUser { get; set; }
    }
}
