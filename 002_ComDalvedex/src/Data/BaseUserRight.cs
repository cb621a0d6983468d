using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 用户权限表
    /// </summary>
    public class BaseUserRight : Entity
    {
        public string UID { get; set; }
        public int StoreID { get; set; }
        public int RightID { get; set; }
        public string UserID { get; set; }
        public bool IsAllow { get; set; }
        public DateTime AddTime { get; set; }
        public string AddUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public string UpdateUser { get; set; }
    }
}
