using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 登录信息表
    /// </summary>
    public class LoginInfo : Entity
    {
        public string UID { get; set; }
        public string UserID { get; set; }
        public DateTime LoginTime { get; set; }
        public DateTime LogoutTime { get; set; }
        public int Status { get; set; }
        public string Site { get; set; }
        public string Memo { get; set; }
        public DateTime AddTime { get; set; }
        public DateTime UpdateTime { get; set; }
    }
}
