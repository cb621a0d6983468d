using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 结班反结班记录表
    /// </summary>
    public class FanJieBanRecords : Entity
    {
        /// <summary>
        /// 业务对象构造
        /// </summary>
        public FanJieBanRecords()
        { }

        #region 公共属性
        /// <summary>
        /// 主键
        /// </summary>
        public string UID { get; set; }
        /// <summary>
        /// 门店ID
        /// </summary>
        public int StoreID { get; set; }
        /// <summary>
        /// 结班班次ID
        /// </summary>
        public string BanCiUID { get; set; }
        /// <summary>
        /// 反结班次数
        /// </summary>
        public int FanJieBanNum { get; set; }
        /// <summary>
        /// 反结班钱
        /// </summary>
        public decimal FanJieBanMoney { get; set; }
        /// <summary>
        /// 反结班原因
        /// </summary>
        public string FanJieBanReason { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Memo { get; set; }
        /// <summary>
        /// 添加人
        /// </summary>
        public string AddUser { get; set; }
        /// <summary>
        /// 添加时间
        /// </summary>
        public DateTime AddTime { get; set; }
        #endregion
    }
}
