using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 角色表
    /// </summary>
    public class BaseJueSe : Entity
    {
        public string UID { get; set; }
        public string Name { get; set; }
        public int StoreID { get; set; }
        public string RightIds { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }
    }
}
