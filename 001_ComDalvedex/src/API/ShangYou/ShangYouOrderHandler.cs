using Com.Dalvedex.Common;

namespace Com.Dalvedex.API.ShangYou
{
    /// <summary>
    /// 商有小程序订单
    /// </summary>
    public class ShangYouOrderHandler : RecordedThirdOrderHandler
    {
        protected override string PlatformName { get { return "ShangYou"; } }

        public ShangYouOrderHandler() : base(E_THIRD_DEVELOPER.商有)
        {
            RequestOrderUrl += "&shangYouStoreID=" + WebTool.UrlEncode(Settings.GetLocalParamValue("ShangYouStoreID", ""));
        }
    }
}
