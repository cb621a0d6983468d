using System;

namespace Com.Dalvedex.Business
{
    /// <summary>
    /// 返回值接受Json模型
    /// </summary>
    public class PayContent
    {
        /// <summary>
        /// 返回状态  true 成功
        /// </summary>
        public Boolean Result { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        public Int32 Status { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal RequestMoney { get; set; }
        /// <summary>
        /// 支付类型
        /// </summary>
        public String BackPayType { get; set; }
        /// <summary>
        /// 订单流水号
        /// </summary>
        public String OutTradeNo { get; set; }
        /// <summary>
        /// 订单支付描述
        /// </summary>        
        public String Message { get; set; }
    }
}
