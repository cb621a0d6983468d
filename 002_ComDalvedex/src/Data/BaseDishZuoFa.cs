using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 菜品做法表
    /// </summary>
    public class BaseDishZuoFa : Entity
    {
        ///<summary>
        ///菜品做法表主键
        ///</summary>
        public string UID { get; set; }
        ///<summary>
        ///菜品做法表 菜品编号
        ///</summary>
        public string DishID { get; set; }
        ///<summary>
        ///菜品做法表 做法编号
        ///</summary>
        public string ZuoFaID { get; set; }
        ///<summary>
        ///做法里面的加价方式
        ///</summary>
        public int AddPriceTypeID { get; set; }
        ///<summary>
        ///做法里面的加价金额比例
        ///</summary>
        public decimal AddMoneyPer { get; set; }
        ///<summary>
        ///门店ID 如果是管理中心可以为空 表示不同门店；直营店或加盟店时，此值为0，表示同一门店的信息；加盟店此字段为加盟店的店铺号
        ///</summary>
        public int StoreID { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }
        ///<summary>
        ///备注
        ///</summary>
        public string Memo { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        [NoGenerateSql]
        public string ZuoFaTypeID { get; set; }


    }
}
