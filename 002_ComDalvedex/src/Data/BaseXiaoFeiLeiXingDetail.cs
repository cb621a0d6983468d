using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 消费类型明细表
    /// </summary>
    public class BaseXiaoFeiLeiXingDetail : Entity
    {
        public string UID { get; set; }
        public string XFLXUID { get; set; }
        public string DishID { get; set; }
        public int Type { get; set; }
        public int Number { get; set; }
        public int StoreID { get; set; }
        public string GroupID { get; set; }
        public DateTime AddTime { get; set; }
        public string AddUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public string UpdateUser { get; set; }
    }
}
