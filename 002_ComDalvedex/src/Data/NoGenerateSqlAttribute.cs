using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 不需要生成【INSERT INTO XXX（XXXSet）】 标志
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class NoGenerateSqlAttribute : Attribute
    {
    }
}
