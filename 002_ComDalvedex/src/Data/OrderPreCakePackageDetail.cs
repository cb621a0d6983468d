using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 预结单-套餐-菜品表
    /// </summary>
    public class OrderPreCakePackageDetail : Entity
    {
        /// <summary>
        /// 主键
        /// </summary>
        public string UID { get; set; }
        /// <summary>
        /// 公司ID
        /// </summary>
        public int GroupID { get; set; }
        /// <summary>
        /// 门店ID
        /// </summary>
        public int StoreID { get; set; }
        /// <summary>
        /// 预结单ID
        /// </summary>
        public string OrderID { get; set; }
        /// <summary>
        /// 所属套餐
        /// </summary>
        public string PackageID { get; set; }
        /// <summary>
        /// 菜品分类
        /// </summary>
        public string DishTypeID { get; set; }
        /// <summary>
        /// 菜品分类
        /// </summary>
        public string DishTypeName { get; set; }

        /// <summary>
        /// 菜品
        /// </summary>
        public string DishID { get; set; }

        /// <summary>
        /// 菜品
        /// </summary>
        public string DishName { get; set; }
        /// <summary>
        /// 单位ID
        /// </summary>
        public string UnitID { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string UnitName { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal DishNum { get; set; }
        /// <summary>
        /// 赠送数量
        /// </summary>
        public decimal DishZengSongNum { get; set; }
        /// <summary>
        /// 退菜数量
        /// </summary>
        public decimal DishTuiCaiNum { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public decimal DishPrice { get; set; }
        /// <summary>
        /// VIP价格
        /// </summary>
        public decimal DishVIPPrice { get; set; }
        /// <summary>
        /// 总价
        /// </summary>
        public decimal DishTotalMoney { get; set; }
        /// <summary>
        /// 菜品状态
        /// </summary>
        public string DishStatusDesc { get; set; }
        /// <summary>
        /// 是否临时菜
        /// </summary>
        public bool IsTemp { get; set; }
        /// <summary>
        /// 做法ID
        /// </summary>
        public string ZuoFaIDs { get; set; }
        /// <summary>
        /// 做法
        /// </summary>
        public string ZuoFaNames { get; set; }
        /// <summary>
        /// 口味ID
        /// </summary>
        public string KouWeiIDS { get; set; }
        /// <summary>
        /// 口味
        /// </summary>
        public string KouWeiNames { get; set; }
        /// <summary>
        /// 是否特价菜
        /// </summary>
        public bool IsTeJia { get; set; }
        /// <summary>
        /// 添加人
        /// </summary>
        public string AddUser { get; set; }
        /// <summary>
        /// 添加时间
        /// </summary>
        public DateTime AddTime { get; set; }
        /// <summary>
        /// 修改人
        /// </summary>
        public string UpdateUser { get; set; }
        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTime UpdateTime { get; set; }

    }
}
