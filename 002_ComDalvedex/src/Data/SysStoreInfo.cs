using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 门店信息表
    /// </summary>
    public class SysStoreInfo : Entity
    {
        public int UID { get; set; }
        public int GroupID { get; set; }
        public string StoreName { get; set; }
        public string Province { get; set; }
        public string City { get; set; }
        public string RegionID { get; set; }
        public string Address { get; set; }
        public string PostCode { get; set; }
        public string ContactName { get; set; }
        public string Telephone { get; set; }
        public int BankType { get; set; }
        public string BankAccountName { get; set; }
        public string BankAccount { get; set; }
        public bool IsSingleStore { get; set; }
        public string WeiXinID { get; set; }
        public DateTime AddTime { get; set; }
        public string AddUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public string UpdateUser { get; set; }
        public string CaiPuUID { get; set; }
        public string CaiPuName { get; set; }
        public string BrandUID { get; set; }
        public string BrandName { get; set; }
        public int StoreType { get; set; }
        public int DistributionCenterID { get; set; }
        public string JingDu { get; set; }
        public string WeiDu { get; set; }
        public string ImgUrl { get; set; }
        public bool IfShowInWeixin { get; set; }
    }
}
