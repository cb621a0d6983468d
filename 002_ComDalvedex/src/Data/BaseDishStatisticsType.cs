using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 菜品统计类型表
    /// </summary>
    public class BaseDishStatisticsType : Entity
    {
        public string UID { get; set; }
        public int StoreID { get; set; }
        public string StatisticsCode { get; set; }
        public string StatisticsName { get; set; }
        public bool IsEnable { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }
    }
}
