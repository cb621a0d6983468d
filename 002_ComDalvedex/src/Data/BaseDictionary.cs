using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 数据字典表
    /// </summary>
    public class BaseDictionary : Entity
    {
        public string UID { get; set; }
        public int StoreID { get; set; }
        public string DicType { get; set; }
        public string DicName { get; set; }
        public string QuickCode { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public int DisplayOrder { get; set; }
        public string ZongBuUID { get; set; }
    }
}
