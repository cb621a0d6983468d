using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 消费类型表
    /// </summary>
    public class BaseXiaoFeiLeiXing : Entity
    {
        public string UID { get; set; }
        public string Name { get; set; }
        public int StoreID { get; set; }
        public int GroupID { get; set; }
        public bool IfJiShi { get; set; }
        public int JiShiMoShi { get; set; }
        public decimal JiShiFeiYong { get; set; }
        public bool IsEnable { get; set; }
        public int DepositType { get; set; }
        public decimal DepositPrice { get; set; }
        public decimal ServiceCharge { get; set; }
        public string CaipinTypeIds { get; set; }
        public string CaipinIds { get; set; }
        public string BindCaipinTypeIds { get; set; }
        public string BindCaipinIds { get; set; }
        public string BindAllTypeIds { get; set; }
        public DateTime AddTime { get; set; }
        public string AddUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public string UpdateUser { get; set; }
    }
}
