using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 预订点菜表
    /// </summary>
    public class PreorderDish : Entity
    {
        public string UID { get; set; }
        public string PreorderID { get; set; }
        public string DishID { get; set; }
        public string DishName { get; set; }
        public decimal DishNum { get; set; }
        public string UnitID { get; set; }
        public string UnitName { get; set; }
        public string ZuoFaIDs { get; set; }
        public string ZuoFaNames { get; set; }
        public string KouWeiIDs { get; set; }
        public string KouWeiNames { get; set; }
        public bool IsPackage { get; set; }
        public bool IsTemp { get; set; }
        public decimal DishPrice { get; set; }
        public decimal DishTotalMoney { get; set; }
        public decimal DishZuoFaMoney { get; set; }
        public string DishStatusDesc { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string Memo1 { get; set; }
        public string Memo2 { get; set; }
        public string Memo3 { get; set; }
        public string PeiLiaoNames { get; set; }
        public string ParentID { get; set; }
        public int GroupID { get; set; }
        public int StoreID { get; set; }
    }
}
