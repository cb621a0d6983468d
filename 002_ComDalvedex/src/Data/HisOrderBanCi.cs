using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 历史班次表（表结构与 OrderBanCi 相同）
    /// </summary>
    public class HisOrderBanCi : OrderBanCi
    {
    }
}
