using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 本地参数表
    /// </summary>
    public class LocalParams : Entity
    {
        public string UID { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public string Memo { get; set; }
        public DateTime AddTime { get; set; }
        public DateTime UpdateTime { get; set; }
    }
}
