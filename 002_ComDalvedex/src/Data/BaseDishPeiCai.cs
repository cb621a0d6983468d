using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 菜品配菜表
    /// </summary>
    public class BaseDishPeiCai : Entity
    {
        ///<summary>
        ///菜品配菜表主键
        ///</summary>
        public string UID { get; set; }
        ///<summary>
        ///菜品培菜表 菜品编号
        ///</summary>
        public string DishUID { get; set; }
        ///<summary>
        ///菜品配菜表 菜品编号
        ///</summary>
        public string PeiCaiUID { get; set; }
        ///<summary>
        ///门店ID 如果是管理中心可以为空 表示不同门店；直营店或加盟店时，此值为0，表示同一门店的信息；加盟店此字段为加盟店的店铺号
        ///</summary>
        public int StoreID { get; set; }
        ///<summary>
        ///首先分配的时候 就要加入
        ///</summary>
        public int GroupID { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }

    }
}
