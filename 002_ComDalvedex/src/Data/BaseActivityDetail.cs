using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 活动明细表
    /// </summary>
    public class BaseActivityDetail : Entity
    {
        public string UID { get; set; }
        public string ActivityID { get; set; }
        public string ActivityDishID1 { get; set; }
        public string ActivityDishID2 { get; set; }
        public int ActivityNum1 { get; set; }
        public int ActivityNum2 { get; set; }
        public decimal ActivityZheKou { get; set; }
        public int StoreID { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public int TimeType { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int EffectDay { get; set; }
        public int LaterDay { get; set; }
        public string BAK1 { get; set; }
        public string BAK2 { get; set; }
        public string BAK3 { get; set; }
        public string ZongBuUID { get; set; }
    }
}
