using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 预订表
    /// </summary>
    public class HisPreordain : Entity
    {
        public string UID { get; set; }
        public int GroupID { get; set; }
        public int StoreID { get; set; }
        public string MemberUID { get; set; }
        public string MemberName { get; set; }
        public byte Sex { get; set; }
        public bool IsMember { get; set; }
        public string Contact { get; set; }
        public string Tel1 { get; set; }
        public string Tel2 { get; set; }
        public int PeopleNum { get; set; }
        public int Status { get; set; }
        public string Memo1 { get; set; }
        public string Memo2 { get; set; }
        public string Memo3 { get; set; }
        public string ZhuoTaiUIDs { get; set; }
        public string ZhuoTaiNames { get; set; }
        public DateTime AddTime { get; set; }
        public string AddUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public string UpdateUser { get; set; }
        public string CanBieUID { get; set; }
        public DateTime PreordainDate { get; set; }
        public string PhoneCallRecordUID { get; set; }
        public string ManagerUID { get; set; }
        public string ManagerName { get; set; }
        public int MemberLevel { get; set; }
        public DateTime ArriveTime { get; set; }
        public string PreordainType { get; set; }
        public string PreordainCode { get; set; }
        public bool IsNewMember { get; set; }
        public int Source { get; set; }
        public bool PreordainDishIsConfirm { get; set; }
    }
}
