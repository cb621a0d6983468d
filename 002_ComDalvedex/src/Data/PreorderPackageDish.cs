using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 预订套餐明细表
    /// </summary>
    public class PreorderPackageDish : Entity
    {
        public string UID { get; set; }
        public string PreorderID { get; set; }
        public string PreorderDishID { get; set; }
        public string PackageID { get; set; }
        public string DishID { get; set; }
        public string DishName { get; set; }
        public decimal DishNum { get; set; }
        public string UnitID { get; set; }
        public string UnitName { get; set; }
        /// <summary>
        /// 是否选中 1-选中（按整数存取）
        /// </summary>
        public int IsSelect { get; set; }
        public string ZuoFaIDs { get; set; }
        public string ZuoFaNames { get; set; }
        public string KouWeiIDs { get; set; }
        public string KouWeiNames { get; set; }
        public bool IsTemp { get; set; }
        public decimal DishPrice { get; set; }
        public decimal DishTotalMoney { get; set; }
        public string DishStatusDesc { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string Memo1 { get; set; }
        public string Memo2 { get; set; }
        public string Memo3 { get; set; }
        public string BasePackageDishUID { get; set; }
        public int GroupID { get; set; }
        public int StoreID { get; set; }
    }
}
