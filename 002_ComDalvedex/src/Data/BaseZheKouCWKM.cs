using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 折扣财务科目表
    /// </summary>
    public class BaseZheKouCWKM : Entity
    {
        public string UID { get; set; }
        public int StoreID { get; set; }
        public int GroupID { get; set; }
        public string CWKMID { get; set; }
        public string ZheKouID { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }
    }
}
