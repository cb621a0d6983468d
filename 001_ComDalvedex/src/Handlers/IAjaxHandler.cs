using System.Collections.Specialized;
using System.Net;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Handlers
{
    /// <summary>
    /// 本地HTTP服务 ?methodName=类名 方式调用的处理接口
    /// </summary>
    public interface IAjaxHandler
    {
        /// <summary>
        /// 处理请求
        /// </summary>
        HandleResult HandleRequest(HttpListenerContext context, NameValueCollection queryString, string postContent);
    }

    /// <summary>
    /// 方法处理接口
    /// </summary>
    public interface IMethodHandler
    {
        /// <summary>
        /// 以不定参数执行处理并返回结果
        /// </summary>
        HandleResult MethodInvoke(params object[] paramList);
    }
}
