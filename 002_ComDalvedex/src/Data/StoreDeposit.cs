using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 门店押金表
    /// </summary>
    public class StoreDeposit : Entity
    {
        /// <summary>
        /// 业务对象构造
        /// </summary>
        public StoreDeposit()
        { }

        #region 公共属性

        /// <summary>
        /// 主键
        /// </summary>
        public string UID { get; set; }
        /// <summary>
        /// 门店ID
        /// </summary>
        public Int32 StoreID { get; set; }
        /// <summary>
        /// 公司ID
        /// </summary>
        public Int32 GroupID { get; set; }
        /// <summary>
        /// 订单ID
        /// </summary>
        public string OrderID { get; set; }
        /// <summary>
        /// 开台单号
        /// </summary>
        public string OrderCode { get; set; }
        /// <summary>
        /// 开台方式
        /// </summary>
        public string DepositID { get; set; }
        /// <summary>
        /// 付款金额
        /// </summary>
        public decimal PayMoney { get; set; }
        /// <summary>
        /// 结算标记
        /// </summary>
        public string SettlementMark { get; set; }
        /// <summary>
        /// 财务科目UID
        /// </summary>
        public string CWKMUID { get; set; }
        /// <summary>
        /// 财务科目名称
        /// </summary>
        public string CWKMName { get; set; }
        /// <summary>
        /// 退款金额
        /// </summary>
        public decimal BackMoney { get; set; }
        /// <summary>
        /// 桌台名
        /// </summary>
        public string ZhuoTai { get; set; }
        /// <summary>
        /// 添加人
        /// </summary>
        public string AddUser { get; set; }
        /// <summary>
        /// 添加时间
        /// </summary>
        public DateTime AddTime { get; set; }
        /// <summary>
        /// 修改人
        /// </summary>
        public string UpdateUser { get; set; }
        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTime UpdateTime { get; set; }

        #endregion
    }
}
