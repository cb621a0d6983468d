using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.API.KouBei
{
    /// <summary>
    /// 口碑后付账单：按微信账单写入本地，另记入 KouBeiAfterPayOrders；顾客在口碑付款后自动结账
    /// </summary>
    public class KouBeiAfterPayHandler : WeiXinOrderHandler
    {
        public static new KouBeiAfterPayHandler Instance { get; } = new KouBeiAfterPayHandler();

        protected KouBeiAfterPayHandler()
        {
        }

        public override bool HandleOrderData(string orderid, E_GETWEBORDER_MANNER manner, XmlNodeList nodes, bool needSongDan, bool isFromConfirmed)
        {
            if (!base.HandleOrderData(orderid, manner, nodes, needSongDan, isFromConfirmed))
            {
                return false;
            }
            KouBeiAfterPayManager.Instance.RecordOrder(orderid, nodes);
            return true;
        }

        /// <summary>
        /// 取服务器上已在口碑付款的账单结算（OrderJieSuan 行），写入后结账
        /// </summary>
        public void QueryHasPayKouBeiOrder()
        {
            HandleResult<List<Dictionary<string, object>>> result = WebTool.TryGetHttpResult<List<Dictionary<string, object>>>(Settings.ServerUrl + "/AjaxHandler.ashx?methodName=GetHasPayKBOrderInfoHandler&storeID=" + UserManager.CurrentStoreID, true, 20000, 3);
            if (!result.CompleteSuccess || result.Data == null || result.Data.Count <= 0)
            {
                return;
            }
            AddJieSuan(JsonTool.Serialize(result.Data));
            foreach (var orderID in result.Data.Select(j => Value(j, "OrderID")).Distinct())
            {
                if (QianTai.GetOrderInfo(orderID) == null)
                {
                    continue;
                }
                KouBeiOrderHandler.Instance.AutoFinishOrder(orderID);
                if (QianTai.GetOrderInfo(orderID) == null)
                {
                    DataManager.Instance.ExecuteNonQuery("UPDATE KouBeiAfterPayOrders SET OrderStatus = 1, UpdateTime = ?, UpdateUser = ? WHERE RelatedOrderID = ?",
                        new object[] { DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), UserManager.CurrentUserID, orderID });
                    QianTai.OnOrderChanged(orderID, true);
                }
            }
        }
    }
}
