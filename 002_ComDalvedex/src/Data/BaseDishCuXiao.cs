using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 菜品促销表
    /// </summary>
    public class BaseDishCuXiao : Entity
    {
        public string UID { get; set; }
        public int StoreID { get; set; }
        public int GroupID { get; set; }
        public string CuXiaoName { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Weeks { get; set; }
        public string CanBieIds { get; set; }
        public bool IsEnable { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public int MaxCount { get; set; }
        public int ActivityShare { get; set; }
    }
}
