// Stands in for the request and response classes of the Alipay/Koubei OpenAPI SDK (Aop.Api) that the library uses.
using Aop.Api.Response;

namespace Aop.Api.Request
{
    /// <summary>
    /// 口碑：用户行为记录（下单、结单）上传
    /// </summary>
    public class AlipayOfflineProviderUseractionRecordRequest : IAopRequest<AlipayOfflineProviderUseractionRecordResponse>
    {
        public string BizContent { get; set; }
        public string GetApiName() { return "alipay.offline.provider.useraction.record"; }
    }

    /// <summary>
    /// 口碑点餐：订单状态同步
    /// </summary>
    public class KoubeiCateringOrderInfoSyncRequest : IAopRequest<KoubeiCateringOrderInfoSyncResponse>
    {
        public string BizContent { get; set; }
        public string GetApiName() { return "koubei.catering.order.info.sync"; }
    }

    /// <summary>
    /// 口碑点餐：验票并核销
    /// </summary>
    public class KoubeiCateringOrderInfoVerifyRequest : IAopRequest<KoubeiCateringOrderInfoVerifyResponse>
    {
        public string BizContent { get; set; }
        public string GetApiName() { return "koubei.catering.order.info.verify"; }
    }
}

namespace Aop.Api.Response
{
    public class AlipayOfflineProviderUseractionRecordResponse : AopResponse
    {
    }

    public class KoubeiCateringOrderInfoSyncResponse : AopResponse
    {
    }

    public class KoubeiCateringOrderInfoVerifyResponse : AopResponse
    {
    }
}
