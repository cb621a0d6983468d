using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 权限表
    /// </summary>
    public class SysRight : Entity
    {
        public int RightID { get; set; }
        public string RightName { get; set; }
        public int RightType { get; set; }
        public string PageName { get; set; }
        public string ClassName { get; set; }
        public int Sort { get; set; }
    }
}
