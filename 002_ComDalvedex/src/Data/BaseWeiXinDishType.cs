using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 微信菜品类别表
    /// </summary>
    public class BaseWeiXinDishType : Entity
    {
        public string UID { get; set; }
        public int GroupID { get; set; }
        public int StoreID { get; set; }
        public string DishTypeUID { get; set; }
        public string WebName { get; set; }
        public bool IsEnable { get; set; }
        public DateTime AddTime { get; set; }
        public string AddUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public string UpadteUser { get; set; }
        public int Sort { get; set; }
    }
}
