using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 折扣模板表
    /// </summary>
    public class BaseZheKouTemplate : Entity
    {
        public string UID { get; set; }
        public string TempName { get; set; }
        public string TempCode { get; set; }
        public decimal Parameters { get; set; }
        public bool IsEnable { get; set; }
        public int StoreID { get; set; }
        public bool NeedMember { get; set; }
        public int MinMemberLevel { get; set; }
        public string CanBieID { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public string Memo { get; set; }
        public string CaiPuIDs { get; set; }
        public bool IsHuiYuanPrice { get; set; }
        public decimal ZheKouLimit { get; set; }
        public string ZongBuUID { get; set; }
    }
}
