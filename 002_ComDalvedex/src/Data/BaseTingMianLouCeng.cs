using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 厅面楼层表
    /// </summary>
    public class BaseTingMianLouCeng : Entity
    {
        public string UID { get; set; }
        public string TMLCName { get; set; }
        public string Description { get; set; }
        public bool IsTemplate { get; set; }
        public bool IsEnable { get; set; }
        public int StoreID { get; set; }
        public string DepartmentID { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public string Memo { get; set; }
    }
}
