using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 桌台表
    /// </summary>
    public class BaseZhuoTai : Entity
    {
        public string UID { get; set; }
        public string ZTCode { get; set; }
        public string ZTName { get; set; }
        public string TMLCID { get; set; }
        public int MaxPeopleNum { get; set; }
        public int MinPeopleNum { get; set; }
        public decimal MinMoney { get; set; }
        public bool IsEnable { get; set; }
        public bool IsTemp { get; set; }
        public string ParentID { get; set; }
        public int DisplayID { get; set; }
        public int StoreID { get; set; }
        public string AddUser { get; set; }
        public DateTime AddTime { get; set; }
        public string UpdateUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public string Memo { get; set; }
        public bool CanPreordain { get; set; }
        public string ZhuoTaiType { get; set; }
        public string ZTQuickCode { get; set; }
        public int MinXiaoFeiType { get; set; }
        public string PrinterID { get; set; }
    }
}
