using Com.Dalvedex.API;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Business.API.XiJie
{
    /// <summary>
    /// 喜姐小程序订单
    /// </summary>
    public class XiJieOrderHandler : RecordedThirdOrderHandler
    {
        protected override string PlatformName { get { return "XiJie"; } }

        public XiJieOrderHandler() : base(E_THIRD_DEVELOPER.喜姐)
        {
        }
    }
}
