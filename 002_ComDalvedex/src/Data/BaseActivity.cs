using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 活动表
    /// </summary>
    public class BaseActivity : Entity
    {
        public string UID { get; set; }
        public string ActivityName { get; set; }
        public int ActivityType { get; set; }
        public bool IsOverLay { get; set; }
        public bool IsZheKou { get; set; }
        public bool IsEnable { get; set; }
        public int StoreID { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool IsLongTerm { get; set; }
        public string DishTypeIDs { get; set; }
        public string DishIDs { get; set; }
        public string CanBieIDs { get; set; }
        public string Weeks { get; set; }
        public decimal ActivityPrice { get; set; }
        public decimal ActivitySubtractPrice { get; set; }
        public decimal ActivitySubtractMaxPrice { get; set; }
        public string ZongBuUID { get; set; }
        public int MaxCount { get; set; }
        public int ActivityShare { get; set; }
        public int OptionalCount { get; set; }
    }
}
