using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 菜品表
    /// </summary>
    public class BaseDish : Entity
    {
        public string UID { get; set; }
        public string TypeID { get; set; }
        public string DishCode { get; set; }
        public string DishName { get; set; }
        public string DishName2 { get; set; }
        public string UnitID { get; set; }
        public string UnitName { get; set; }
        public string QuickCode1 { get; set; }
        public string QuickCode2 { get; set; }
        public decimal CostMoney { get; set; }
        public decimal SalePrice { get; set; }
        public decimal MemberPrice { get; set; }
        public decimal WebPrice { get; set; }
        public bool IsEnable { get; set; }
        public bool IsPackage { get; set; }
        public int DisplayOrder { get; set; }
        public int StoreID { get; set; }
        public string Memo { get; set; }
        public int MinZheKou { get; set; }
        public bool IsCommodity { get; set; }
        public bool ChangePrice { get; set; }
        public bool IsPerPerson { get; set; }
        public bool ChangeWeight { get; set; }
        public bool ChangeZuofa { get; set; }
        public bool IsTemp { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public string BarCode { get; set; }
        public string StatisticsTypeID { get; set; }
        public string BAK1 { get; set; }
        public string BAK2 { get; set; }
        public string BAK3 { get; set; }
        public string ZongBuUID { get; set; }
        public decimal TiChengPrice { get; set; }
        public bool IsPeiCai { get; set; }
        public bool IsSelfHelp { get; set; }
        public int SelfHelpNum { get; set; }
        public string SelfHelpDishUID { get; set; }
        public string SpecsDishUID { get; set; }
        public string SpecsUID { get; set; }
        public string SpecsName { get; set; }

        /// <summary>
        /// 菜品类别名称 n-数据库直接返回
        /// </summary>
        [NoGenerateSql]
        public string TypeName { get; set; }

        /// <summary>
        /// 菜品类别打印顺序 n-数据库直接返回
        /// </summary>
        [NoGenerateSql]
        public int PrintOrder { get; set; }

        /// <summary>
        /// 当前价格（特价菜为促销价格，否则为售价）
        /// </summary>
        [NoGenerateSql]
        public decimal VipPrice { get; set; }

        /// <summary>
        /// 是否特价菜
        /// </summary>
        [NoGenerateSql]
        public bool IsTeJia { get; set; }

        /// <summary>
        /// 本次促销限购
        /// </summary>
        [NoGenerateSql]
        public int MaxCount { get; set; }

        /// <summary>
        /// 促销UID
        /// </summary>
        [NoGenerateSql]
        public string CuXiaoUID { get; set; }

        /// <summary>
        /// 菜品促销分摊率
        /// </summary>
        [NoGenerateSql]
        public int ActivityShare { get; set; }

        /// <summary>
        /// 热销菜排序 0-非热销菜
        /// </summary>
        [NoGenerateSql]
        public int SortedByHotDish { get; set; }
    }
}
