using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 历史赠送菜品表（表结构与 OrderZengSongDish 相同）
    /// </summary>
    public class HisOrderZengSongDish : OrderZengSongDish
    {
    }
}
