using Com.Dalvedex.Common;

namespace Com.Dalvedex.Business.API.QiMai
{
    /// <summary>
    /// 企迈接口（经云端转发）
    /// </summary>
    public class QiMaiUtil
    {
        /// <summary>
        /// 企迈订单退款
        /// </summary>
        public HandleResult refundOrder(string orderCode, double orderShiJiMoney, string note)
        {
            string postData = "storeID=" + UserManager.CurrentStoreID + "&orderCode=" + WebTool.UrlEncode(orderCode ?? "") + "&refundMoney=" + Formatter.DecimalFormatter(orderShiJiMoney) + "&note=" + WebTool.UrlEncode(note ?? "");
            HandleResult<string> httpResult = WebTool.PostHttpResult<string>(Settings.ServerUrl + "/AjaxHandler.ashx?methodName=QiMaiRefundOrder", postData, true, "", "application/x-www-form-urlencoded");
            if (!httpResult.CompleteSuccess)
            {
                Log.WriteLog("QiMaiUtil refundOrder():" + orderCode + "\r\n" + httpResult.Message);
            }
            return new HandleResult(httpResult.CompleteSuccess, httpResult.Message, httpResult.Data);
        }
    }
}
