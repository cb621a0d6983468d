using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 套餐明细点菜表
    /// </summary>
    public class OrderPackageDishDetail : Entity
    {
        public string UID { get; set; }
        public string OrderID { get; set; }
        public int StoreID { get; set; }
        public string OrderZhuoTaiDishID { get; set; }
        public string PackageID { get; set; }
        public string OrderZhuoTaiID { get; set; }
        public string DishID { get; set; }
        public string DishName { get; set; }
        public string DishTypeID { get; set; }
        public string DishTypeName { get; set; }
        public string UnitID { get; set; }
        public string UnitName { get; set; }
        public decimal DishNum { get; set; }
        public bool IsSelect { get; set; }
        public decimal DishTuiCaiNum { get; set; }
        public decimal DishZengSongNum { get; set; }
        public bool DishNumOK { get; set; }
        public decimal DishTZS { get; set; }
        public decimal DishPrice { get; set; }
        public decimal DishVIPPrice { get; set; }
        public decimal DishWebPrice { get; set; }
        public decimal DishTotalMoney { get; set; }
        public decimal DishZheKouMoney { get; set; }
        public decimal DishPaidMoney { get; set; }
        public decimal DishCostMoney { get; set; }
        public decimal DishTiChengMoney { get; set; }
        public decimal FenTanDishPrice { get; set; }
        public decimal FenTanDishPaidMoney { get; set; }
        public string DishStatusDesc { get; set; }
        public int DishStatusID { get; set; }
        public string WaiterID { get; set; }
        public string WaiterName { get; set; }
        public int DishDisplayOrder { get; set; }
        public DateTime ShangCaiShiJian { get; set; }
        public bool IfHuaCai { get; set; }
        public string HuaCaiNum { get; set; }
        public bool IsTemp { get; set; }
        public bool IsTeJia { get; set; }
        public string ZuoFaIDs { get; set; }
        public string ZuoFaNames { get; set; }
        public string KouWeiIDS { get; set; }
        public string KouWeiNames { get; set; }
        public string Memo1 { get; set; }
        public string Memo2 { get; set; }
        public string Memo3 { get; set; }
        public string Memo4 { get; set; }
        public string Memo5 { get; set; }
        public string Memo6 { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public string SongDanUserName { get; set; }
        public DateTime SongDanTime { get; set; }
        public string ParentID { get; set; }
        public decimal TuiCaiSum { get; set; }
        public string Spec { get; set; }
    }
}
