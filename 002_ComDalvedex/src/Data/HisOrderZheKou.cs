using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 历史订单折扣表（表结构与 OrderZheKou 相同）
    /// </summary>
    public class HisOrderZheKou : OrderZheKou
    {
    }
}
