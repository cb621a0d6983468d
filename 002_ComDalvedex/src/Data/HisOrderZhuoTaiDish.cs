using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 历史点菜表（表结构与 OrderZhuoTaiDish 相同）
    /// </summary>
    public class HisOrderZhuoTaiDish : OrderZhuoTaiDish
    {
    }
}
