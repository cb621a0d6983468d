using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 菜品促销明细表
    /// </summary>
    public class BaseDishCuXiaoDetail : Entity
    {
        public string UID { get; set; }
        ///<summary>
        ///门店ID 如果是管理中心可以为空 表示不同门店；直营店或加盟店时，此值为0，表示同一门店的信息；加盟店此字段为加盟店的店铺号
        ///</summary>
        public int StoreID { get; set; }
        ///<summary>
        ///首先分配的时候 就要加入
        ///</summary>
        public int GroupID { get; set; }
        ///<summary>
        ///BaseDishCuXiaoUID
        ///</summary>
        public string CuXiaoUID { get; set; }
        ///<summary>
        ///菜品编号
        ///</summary>
        public string DishID { get; set; }
        ///<summary>
        ///菜品促销价格
        ///</summary>
        public decimal Price { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }


        /// <summary>
        /// 本次促销限购 墙贴促销这个数据无效  n-数据库直接返回
        /// </summary>
        [NoGenerateSql]
        public int MaxCount { get; set; }

        /// <summary>
        /// 菜品促销分摊率
        /// </summary>
        [NoGenerateSql]
        public int ActivityShare { get; set; } 

    }
}
