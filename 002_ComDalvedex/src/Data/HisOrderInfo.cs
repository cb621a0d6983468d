using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 历史订单表（表结构与 OrderInfo 相同）
    /// </summary>
    public class HisOrderInfo : OrderInfo
    {
    }
}
