using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 历史结算表（表结构与 OrderJieSuan 相同）
    /// </summary>
    public class HisOrderJieSuan : OrderJieSuan
    {
    }
}
