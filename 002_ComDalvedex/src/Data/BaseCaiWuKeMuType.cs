using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 财务科目类型表
    /// </summary>
    public class BaseCaiWuKeMuType : Entity
    {
        public string UID { get; set; }
        public string Name { get; set; }
        public DateTime AddTime { get; set; }
        public string AddUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public string UpdateUser { get; set; }
    }
}
