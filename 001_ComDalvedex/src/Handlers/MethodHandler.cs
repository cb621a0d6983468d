/*
 * Abstract base for handlers that expose a single params-based MethodInvoke entry point.
 */
namespace Com.Dalvedex.Handlers
{
    /// <summary>
    /// 方法处理基类
    /// </summary>
    public abstract class MethodHandler:IMethodHandler
    {
       public abstract Com.Dalvedex.Common.HandleResult MethodInvoke(params object[] paramList);
    }
}
