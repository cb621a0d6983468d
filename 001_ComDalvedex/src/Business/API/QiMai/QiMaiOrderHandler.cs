using Com.Dalvedex.API;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Business.API.QiMai
{
    /// <summary>
    /// 企迈小程序订单
    /// </summary>
    public class QiMaiOrderHandler : RecordedThirdOrderHandler
    {
        protected override string PlatformName { get { return "QiMai"; } }

        public QiMaiOrderHandler() : base(E_THIRD_DEVELOPER.企迈)
        {
        }
    }
}
