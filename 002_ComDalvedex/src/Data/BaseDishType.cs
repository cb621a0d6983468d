using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 菜品类别表
    /// </summary>
    public class BaseDishType : Entity
    {
        public string UID { get; set; }
        public string TypeName { get; set; }
        public string TypeCode { get; set; }
        public int PrintOrder { get; set; }
        public string Description { get; set; }
        public bool IsEnable { get; set; }
        public bool IsPackage { get; set; }
        public int StoreID { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public string Memo { get; set; }
        public string ZongBuUID { get; set; }
        public bool IsSelfHelp { get; set; }
    }
}
