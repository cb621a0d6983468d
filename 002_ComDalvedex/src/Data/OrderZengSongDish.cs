using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 赠送菜品表
    /// </summary>
    public class OrderZengSongDish : Entity
    {
        public string UID { get; set; }
        public string OrderID { get; set; }
        public int StoreID { get; set; }
        public string OrderZhuoTaiID { get; set; }
        public string OrderZhuoTaiDishID { get; set; }
        public bool IsPackage { get; set; }
        public string PackageDishDetailID { get; set; }
        public string ZengSongDesc { get; set; }
        public decimal DishNum { get; set; }
        public decimal TZSNum { get; set; }
        public DateTime AddTime { get; set; }
        public string AddUser { get; set; }
    }
}
