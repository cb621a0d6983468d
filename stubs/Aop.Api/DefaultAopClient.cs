// Stands in for the Alipay/Koubei OpenAPI SDK (Aop.Api, not served by any registry): the payment platform is not reachable here, so every call is answered as the platform answers a refused call.
namespace Aop.Api
{
    /// <summary>
    /// 开放平台返回结果：出错时 Code/Msg/SubCode/SubMsg 说明原因，Body 为原始返回内容。
    /// </summary>
    public abstract class AopResponse
    {
        public string Code { get; set; }
        public string Msg { get; set; }
        public string SubCode { get; set; }
        public string SubMsg { get; set; }
        public string Body { get; set; }
        public bool IsError
        {
            get { return !string.IsNullOrEmpty(SubCode); }
        }
    }

    /// <summary>
    /// 开放平台请求：接口名和业务参数
    /// </summary>
    public interface IAopRequest<T> where T : AopResponse
    {
        string GetApiName();
        string BizContent { get; set; }
    }

    public interface IAopClient
    {
        T Execute<T>(IAopRequest<T> request) where T : AopResponse, new();
        T Execute<T>(IAopRequest<T> request, string session, string appAuthToken) where T : AopResponse, new();
    }

    /// <summary>
    /// 开放平台客户端。本环境没有开放平台网关，每次调用都得到“服务不可用”的出错结果，调用方走出错分支。
    /// </summary>
    public class DefaultAopClient : IAopClient
    {
        private readonly string serverUrl;
        private readonly string appId;

        public DefaultAopClient(string serverUrl, string appId, string privateKeyPem, string format, string version, string signType, string alipayPulicKey, string charset, bool keyFromFile)
        {
            this.serverUrl = serverUrl;
            this.appId = appId;
        }

        public T Execute<T>(IAopRequest<T> request) where T : AopResponse, new()
        {
            return Execute(request, null, null);
        }

        public T Execute<T>(IAopRequest<T> request, string session, string appAuthToken) where T : AopResponse, new()
        {
            string apiName = request.GetApiName();
            T response = new T();
            response.Code = "20000";
            response.Msg = "Service Currently Unavailable";
            response.SubCode = "isp.unavailable";
            response.SubMsg = "开放平台接口 " + apiName + " 在本环境不可用（" + serverUrl + "，app_id " + appId + "）";
            response.Body = "{\"" + apiName.Replace('.', '_') + "_response\":{\"code\":\"" + response.Code + "\",\"msg\":\"" + response.Msg
                + "\",\"sub_code\":\"" + response.SubCode + "\",\"sub_msg\":\"" + response.SubMsg.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"}}";
            return response;
        }
    }
}
