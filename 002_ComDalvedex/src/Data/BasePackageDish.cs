using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 套餐菜品表
    /// </summary>
    public class BasePackageDish : Entity
    {
        public string UID { get; set; }
        public string PackageID { get; set; }
        public string DishID { get; set; }
        public string DishName { get; set; }
        public string UnitID { get; set; }
        public string UnitName { get; set; }
        public decimal DishNumber { get; set; }
        public decimal DishTZS { get; set; }
        public string ZuoFaID { get; set; }
        public string ZuoFaName { get; set; }
        public bool IfSelect { get; set; }
        public int DisplayID { get; set; }
        public int StoreID { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public string Memo { get; set; }
    }
}
