using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 表示不需要序列化和反序列化
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class NoSerializeAttribute : Attribute
    {
    }
}
