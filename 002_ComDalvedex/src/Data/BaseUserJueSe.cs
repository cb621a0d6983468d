using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 用户角色表
    /// </summary>
    public class BaseUserJueSe : Entity
    {
        public string UID { get; set; }
        public string UserID { get; set; }
        public string JueSeUID { get; set; }
        public int StoreID { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }

        /// <summary>
        /// 角色权限 n-数据库直接返回
        /// </summary>
        [NoGenerateSql]
        public string RightIds { get; set; }
    }
}
