using System;
using System.Collections.Generic;
using System.Data;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;

namespace Com.Dalvedex.API
{
    /// <summary>
    /// 经云端转发的小程序类第三方订单：取到的订单先记入 ThirdWebOrderRecords，由店员接单/退单
    /// 云端返回 HandleResult，Data 为订单数组（OrderCode、TaiKa、OrderMoney、OrderTime...）
    /// </summary>
    public abstract class RecordedThirdOrderHandler : ThirdOrderHandler
    {
        /// <summary>
        /// 在云端的平台名（methodName 前缀）
        /// </summary>
        protected abstract string PlatformName { get; }

        protected RecordedThirdOrderHandler(E_THIRD_DEVELOPER type) : this()
        {
            Type = type;
        }

        protected RecordedThirdOrderHandler()
        {
            HandlerName = PlatformName + "OrderHandler";
            string query = "&storeID=" + UserManager.CurrentStoreID + "&groupID=" + UserManager.CurrentGroupID;
            RequestOrderUrl = Settings.ServerUrl + "/AjaxHandler.ashx?methodName=Get" + PlatformName + "Orders" + query;
            ConfirmOrderUrl = Settings.ServerUrl + "/AjaxHandler.ashx?methodName=Confirm" + PlatformName + "Order" + query;
        }

        protected override int HandleOrderNow(E_GET_ORDER_MANNER manner, string jsonStr)
        {
            HandleResult<List<Dictionary<string, object>>> result = JsonTool.Deserialize<HandleResult<List<Dictionary<string, object>>>>(jsonStr);
            if (!result.CompleteSuccess || result.Data == null)
            {
                return 0;
            }
            int count = 0;
            lock (lockObj)
            {
                foreach (var order in result.Data)
                {
                    string orderCode = Convert.ToString(order["OrderCode"]);
                    if (JudgeExistOrder(orderCode))
                    {
                        continue;
                    }
                    DateTime now = DateTime.Now;
                    bool saved = DataManager.Instance.ExecuteNonQuery("INSERT INTO ThirdWebOrderRecords(UID, StoreID, OrderID, OrderCode, ThirdOrderCode, TaiKa, OrderMoney, OrderTime, OrderStatus, Content, Channel, AcceptStatus, KitchenStatus, DinnerType, Address, Bak1, Bak2, AddTime, AddUser, UpdateUser, UpdateTime) VALUES(?,?,'',?,?,?,?,?,0,?,?,0,0,?,?,?,'',?,?,?,?)",
                        new object[] { CommonTool.GetGuid(), UserManager.CurrentStoreID, orderCode, Convert.ToString(order.ContainsKey("ThirdOrderCode") ? order["ThirdOrderCode"] : orderCode),
                            Convert.ToString(order.ContainsKey("TaiKa") ? order["TaiKa"] : ""), Convert.ToDecimal(order.ContainsKey("OrderMoney") ? order["OrderMoney"] : 0),
                            order.ContainsKey("OrderTime") ? Convert.ToDateTime(order["OrderTime"]).ToString("yyyy-MM-ddTHH:mm:ss") : now.ToString("yyyy-MM-ddTHH:mm:ss"), JsonTool.Serialize(order), (int)E_CHANNEL.小程序,
                            Convert.ToInt32(order.ContainsKey("DinnerType") ? order["DinnerType"] : 0), Convert.ToString(order.ContainsKey("Address") ? order["Address"] : ""), PlatformName,
                            now.ToString("yyyy-MM-ddTHH:mm:ss"), UserManager.CurrentUserID, UserManager.CurrentUserID, now.ToString("yyyy-MM-ddTHH:mm:ss") });
                    if (!saved)
                    {
                        continue;
                    }
                    IDbConnection conn = DataManager.Instance.GetConnection();
                    try
                    {
                        RecordReceivedOrder(conn.CreateCommand(), orderCode);
                    }
                    finally
                    {
                        DataManager.Instance.CloseConnection(conn);
                    }
                    count++;
                }
            }
            if (count > 0)
            {
                Log.WriteLog(HandlerName + " 收到" + count + "笔订单（" + manner + "）");
            }
            return count;
        }

        public override string ConfirmWebOrder(E_GET_ORDER_MANNER manner, Dictionary<string, object> webOrder)
        {
            HandleResult hr = ConfirmOrder(JsonTool.Serialize(webOrder));
            return hr.CompleteSuccess ? Convert.ToString(hr.Data) : "";
        }

        /// <summary>
        /// 云端通知退单：标记记录为顾客已退单，已生成的账单走退单
        /// </summary>
        protected override bool SetOrderRefund(string orderCode, bool isPrint, out string errorMsg)
        {
            errorMsg = "";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable("SELECT OrderID FROM ThirdWebOrderRecords WHERE OrderCode = ?", new object[] { orderCode });
            if (dt.Rows.Count <= 0)
            {
                errorMsg = "未找到订单" + orderCode;
                return false;
            }
            string orderID = Convert.ToString(dt.Rows[0]["OrderID"]);
            if (!string.IsNullOrWhiteSpace(orderID) && !Business.QianTai.Refund(orderID, out errorMsg))
            {
                return false;
            }
            return DataManager.Instance.ExecuteNonQuery("UPDATE ThirdWebOrderRecords SET OrderStatus = ? WHERE OrderCode = ?", new object[] { (int)E_SYSTEM_WEB_ORDER_STATUS.顾客已退单, orderCode });
        }
    }
}
