using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.API.KouBei
{
    /// <summary>
    /// 口碑后付账单的接单、拒单（经口碑开放平台同步状态）和本地记录
    /// </summary>
    public class KouBeiAfterPayManager
    {
        public static KouBeiAfterPayManager Instance { get; } = new KouBeiAfterPayManager();

        /// <summary>
        /// 桌台已有账单时，该账单关联的口碑账单必须是同一单
        /// </summary>
        public bool JudgeAcceptOrder(string kouBeiOrderID, string zhuoTaiOrderID)
        {
            if (Equals(kouBeiOrderID, zhuoTaiOrderID))
            {
                return true;
            }
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable("SELECT KouBeiOrderID FROM KouBeiAfterPayOrders WHERE RelatedOrderID = ?", new object[] { zhuoTaiOrderID });
            return dt != null && dt.Rows.Cast<DataRow>().All(r => Equals(r["KouBeiOrderID"].ToString(), kouBeiOrderID));
        }

        /// <summary>
        /// 接单：本批次菜品记入本地账单 zhuoTaiOrderID
        /// </summary>
        public bool AcceptOrder(string kouBeiOrderID, string batchNo, string zhuoTaiOrderID, out string errorMsg)
        {
            string actionInfo = JsonTool.Serialize(new Dictionary<string, object> { { "batch_no", batchNo }, { "out_order_no", zhuoTaiOrderID } });
            return KouBeiOrderHandler.Instance.SyncState(kouBeiOrderID, E_KOUBEI_STATE.RECEIPT.ToString(), actionInfo, out errorMsg);
        }

        /// <summary>
        /// 拒单
        /// </summary>
        public bool RefuseOrder(string kouBeiOrderID, string batchNo, string reasonCode, string reason, out string errorMsg)
        {
            string actionInfo = JsonTool.Serialize(new Dictionary<string, object> { { "batch_no", batchNo }, { "reason_code", reasonCode }, { "reason", reason } });
            return KouBeiOrderHandler.Instance.SyncState(kouBeiOrderID, "REJECT", actionInfo, out errorMsg);
        }

        /// <summary>
        /// 已写入本地的批次记入 KouBeiAfterPayOrders（同一批次只记一次）
        /// </summary>
        public void RecordOrder(string kouBeiOrderID, XmlNodeList nodes)
        {
            string batchNo = WebOrderHandler.GetOrderBatchNo(nodes);
            DataTable exist = DataManager.Instance.ExecuteQueryReturnTable("SELECT UID FROM KouBeiAfterPayOrders WHERE KouBeiOrderID = ? AND BatchNo = ?", new object[] { kouBeiOrderID, batchNo });
            if (exist == null || exist.Rows.Count > 0)
            {
                return;
            }
            Dictionary<string, object> info = new Dictionary<string, object>();
            Dictionary<string, object> orderInfo = new Dictionary<string, object>();
            foreach (XmlNode node in nodes)
            {
                if (node.Name == "KouBeiOrderInfo")
                {
                    info = node.InnerText.Deserialize<Dictionary<string, object>>();
                }
                else if (node.Name == "OrderInfo")
                {
                    orderInfo = node.InnerText.Deserialize<List<Dictionary<string, object>>>().FirstOrDefault() ?? orderInfo;
                }
            }
            Dictionary<string, object> orderZhuoTai = QianTai.GetOrderZhuoTaiBaseZhuoTaiID(WebOrderHandler.GetZhuoTaiID(nodes)) ?? new Dictionary<string, object>();
            string now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            Dictionary<string, object> row = new Dictionary<string, object>
            {
                ["UID"] = CommonTool.GetGuid(),
                ["KouBeiOrderID"] = kouBeiOrderID,
                ["BatchNo"] = batchNo,
                ["RelatedOrderID"] = Text(orderZhuoTai, "OrderID", Text(orderInfo, "UID", kouBeiOrderID)),
                ["OrderZhuoTaiID"] = Text(orderZhuoTai, "UID", ""),
                ["BizProduct"] = Text(info, "biz_product", ""),
                ["BusinessType"] = Text(info, "business_type", ""),
                ["DinnerType"] = Text(info, "dinner_type", ""),
                ["PayStyle"] = Text(info, "pay_style", ""),
                ["OrderStyle"] = Text(info, "order_style", ""),
                ["TableNo"] = Text(orderZhuoTai, "ZhuoTaiName", Text(info, "table_no", "")),
                ["Detail"] = JsonTool.Serialize(info),
                ["PeopleNum"] = Convert.ToInt32(Text(orderInfo, "TotalPeopleNum", "0")),
                ["TotalAmount"] = Convert.ToDecimal(Text(orderInfo, "OrderShiJiMoney", "0")),
                ["UserID"] = Text(info, "user_id", ""),
                ["ReceiptTimeout"] = Text(info, "receipt_timeout", now),
                ["OrderTime"] = Text(info, "order_time", now),
                ["Memo1"] = Text(info, "pay_channel", ""),
                ["Memo2"] = Text(info, "memo", ""),
                ["Memo3"] = Text(info, "discount_info", ""),
                ["AddTime"] = now,
                ["AddUser"] = UserManager.CurrentUserID,
                ["UpdateTime"] = now,
                ["UpdateUser"] = UserManager.CurrentUserID,
                ["OrderStatus"] = 0
            };
            DataManager.Instance.Insert("KouBeiAfterPayOrders", new[] { JsonTool.Serialize(row) });
        }

        private static string Text(Dictionary<string, object> dic, string key, string defaultValue)
        {
            return dic.ContainsKey(key) && dic[key] != null ? dic[key].ToString() : defaultValue;
        }
    }
}
