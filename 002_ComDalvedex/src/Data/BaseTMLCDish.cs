using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 厅面楼层菜品价格表
    /// </summary>
    public class BaseTMLCDish : Entity
    {
        public string DishID { get; set; }
        public string TMLCID { get; set; }
        public int StoreID { get; set; }
        public decimal DishPrice { get; set; }
        public DateTime AddTime { get; set; }
        public string AddUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public string UpdateUser { get; set; }
    }
}
