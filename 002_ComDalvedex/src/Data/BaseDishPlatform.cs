/*
 * A property-only record inheriting Entity with no logic; the empty constructor leaves every field
 * at its default: null strings, zero numbers, false and DateTime.MinValue.
 */
using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 菜品关联套餐种类表
    /// </summary>
    public class BaseDishPlatform : Entity
    {
        /// <summary>
        /// 业务对象构造
        /// </summary>
        public BaseDishPlatform()
        { }

        #region 公共属性
        public string UID { get; set; }
        /// <summary>
        /// Holds several IDs in one plain string, and nothing in this class splits or checks it.
        /// </summary>
        public string DishUIDs { get; set; }
        public string DealID { get; set; }
        public Int32 PlatformType { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public Int32 DisplayOrder { get; set; }
        public string Memo { get; set; }
        public Int32 StoreID { get; set; }
        /// <summary>
        /// Defaults to false, so a new instance is disabled until this is set.
        /// </summary>
        public bool IsEnable { get; set; }
        public string ZongBuUID { get; set; }
        public string DishTypeUIDs { get; set; }
        public Int32 DishNum { get; set; }
        public string Memo1 { get; set; }
        public decimal ShiJiMoney { get; set; }
        public decimal DiYongMoney { get; set; }
        #endregion
    }
}
