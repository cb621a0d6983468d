using System.Collections.Generic;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.API
{
    /// <summary>
    /// 第三方订单数据源接口
    /// </summary>
    public interface IThirdOrderHandler
    {
        /// <summary>
        /// 取得并处理第三方订单，返回处理的订单数
        /// </summary>
        int GetAndHandleOrderData(E_GET_ORDER_MANNER manner);

        /// <summary>
        /// 向第三方确认接单，返回第三方的应答内容，失败为空
        /// </summary>
        string ConfirmWebOrder(E_GET_ORDER_MANNER manner, Dictionary<string, object> webOrder);
    }
}
