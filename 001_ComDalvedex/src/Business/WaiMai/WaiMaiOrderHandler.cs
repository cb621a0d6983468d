using System;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Business.WaiMai
{
    /// <summary>
    /// 饿了么、美团外卖推送：订单经服务器的网络账单下发，取回后提醒未接的外卖单
    /// </summary>
    public class WaiMaiOrderHandler
    {
        public void handleOrderData(string receiveText)
        {
            Log.WriteLog("WaiMaiOrderHandler 处理外卖推送消息：" + receiveText);
            WebOrderHandler.GetAndHandleOrderData(receiveText, E_GETWEBORDER_MANNER.推送);
            int count = Convert.ToInt32(DataManager.Instance.ExecuteScalar("SELECT COUNT(*) FROM OrderWaiMaiAddress WHERE HasAccept = 0 AND HasRefused = 0 AND Source > 0"));
            if (count > 0)
            {
                DesktopInterop.ShowToast("您有" + count + "笔外卖订单尚未处理");
            }
        }
    }
}
