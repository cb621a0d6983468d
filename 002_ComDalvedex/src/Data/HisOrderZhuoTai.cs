using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 历史订单桌台表（表结构与 OrderZhuoTai 相同）
    /// </summary>
    public class HisOrderZhuoTai : OrderZhuoTai
    {
    }
}
