using System;
using System.Collections.Generic;
using Com.Dalvedex.API;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Business.API.FeiMa
{
    /// <summary>
    /// 飞马小程序订单（本地参数 FeiMaToken 不为空时启用）
    /// </summary>
    public class FeiMaOrderHandler : RecordedThirdOrderHandler
    {
        private static readonly FeiMaOrderHandler instance = new FeiMaOrderHandler();

        /// <summary>
        /// 单例
        /// </summary>
        public static FeiMaOrderHandler Instance { get { return instance; } }

        protected override string PlatformName { get { return "FeiMa"; } }

        public FeiMaOrderHandler()
        {
            RequestOrderUrl += "&token=" + WebTool.UrlEncode(Settings.GetLocalParamValue("FeiMaToken", ""));
        }

        /// <summary>
        /// 拉取新订单
        /// </summary>
        public int GetOrderManual()
        {
            return GetAndHandleOrderData(E_GET_ORDER_MANNER.手动);
        }

        /// <summary>
        /// 收到新订单推送：到云端拉取未处理订单
        /// </summary>
        public void HandleOrderDataFromMq(string orderCode)
        {
            Log.WriteLog(HandlerName + " 收到订单推送：" + orderCode);
            GetAndHandleOrderData(E_GET_ORDER_MANNER.推送);
        }

        /// <summary>
        /// 收到退单推送：到云端拉取已退订单并退单
        /// </summary>
        public void HandleRefundOrderDataFromMq(string orderCode)
        {
            Log.WriteLog(HandlerName + " 收到退单推送：" + orderCode);
            GetRefoundOrderManual();
        }

        /// <summary>
        /// 拉取顾客已退的订单并退单
        /// </summary>
        public int GetRefoundOrderManual()
        {
            string jsonStr = GetWebOrders(RequestOrderUrl.Replace("methodName=GetFeiMaOrders", "methodName=GetFeiMaRefundOrders"));
            if (string.IsNullOrEmpty(jsonStr))
            {
                return 0;
            }
            HandleResult<List<string>> result = JsonTool.Deserialize<HandleResult<List<string>>>(jsonStr);
            int count = 0;
            if (result.CompleteSuccess && result.Data != null)
            {
                foreach (string orderCode in result.Data)
                {
                    if (SetOrderRefund(orderCode, true, out string errorMsg))
                    {
                        count++;
                    }
                    else
                    {
                        Log.WriteLog(HandlerName + " GetRefoundOrderManual():" + orderCode + "\r\n" + errorMsg);
                    }
                }
            }
            return count;
        }
    }
}
