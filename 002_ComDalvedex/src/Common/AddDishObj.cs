namespace Com.Dalvedex.Common
{
    /// <summary>
    /// 促销活动追加的菜品
    /// </summary>
    public class AddDishObj
    {
        /// <summary>
        /// 菜品ID
        /// </summary>
        public string DishID { get; set; }

        /// <summary>
        /// 菜品名称
        /// </summary>
        public string DishName { get; set; }

        /// <summary>
        /// 单价
        /// </summary>
        public decimal DishPrice { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public decimal DishNum { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        public string UnitName { get; set; }
    }
}
