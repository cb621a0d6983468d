using System;
using System.Data;
using System.Xml;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;

namespace Com.Dalvedex.Business.API.HeSiLing
{
    /// <summary>
    /// 贺司令取餐通知（经云端转发）
    /// </summary>
    public class HeSiLing
    {
        private static readonly HeSiLing instance = new HeSiLing();

        /// <summary>
        /// 单例
        /// </summary>
        public static HeSiLing Instance { get { return instance; } }

        /// <summary>
        /// 发送订单状态通知
        /// </summary>
        /// <param name="orderCode">订单号</param>
        /// <param name="taiKa">取餐号</param>
        /// <param name="channel">订单渠道</param>
        /// <param name="status">状态</param>
        public HandleResult SendNotice(string orderCode, string taiKa, E_CHANNEL channel, E_PRODUCT_STATUS status)
        {
            string postData = "storeID=" + UserManager.CurrentStoreID + "&orderCode=" + WebTool.UrlEncode(orderCode ?? "") + "&taiKa=" + WebTool.UrlEncode(taiKa ?? "") + "&channel=" + (int)channel + "&status=" + (int)status;
            HandleResult<string> httpResult = WebTool.PostHttpResult<string>(Settings.ServerUrl + "/AjaxHandler.ashx?methodName=HeSiLingSendNotice", postData, true, "", "application/x-www-form-urlencoded");
            if (!httpResult.CompleteSuccess)
            {
                Log.WriteLog("HeSiLing SendNotice():" + orderCode + "," + status + "\r\n" + httpResult.Message);
            }
            return new HandleResult(httpResult.CompleteSuccess, httpResult.Message, httpResult.Data);
        }

        /// <summary>
        /// 订单渠道：取接单记录中的渠道，没有记录时为小程序
        /// </summary>
        public E_CHANNEL GetChannel(OrderInfo order)
        {
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable("SELECT Channel FROM ThirdWebOrderRecords WHERE OrderID = ? OR OrderCode = ?", new object[] { order.UID, order.OrderCode });
            if (dt != null && dt.Rows.Count > 0 && Enum.IsDefined(typeof(E_CHANNEL), Convert.ToInt32(dt.Rows[0]["Channel"])))
            {
                return (E_CHANNEL)Convert.ToInt32(dt.Rows[0]["Channel"]);
            }
            return E_CHANNEL.小程序;
        }

        /// <summary>
        /// 营业数据上传成功后，对其中已结账的小程序订单发送“已完成”通知
        /// </summary>
        public void CheckHeSiLingOrderForUpload(XmlDocument xmlDoc)
        {
            string content = xmlDoc.InnerText;
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable("SELECT UID, OrderID, OrderCode, TaiKa, Channel FROM ThirdWebOrderRecords WHERE IFNULL(OrderID,'') <> '' AND OrderStatus <> ?", new object[] { (int)E_SYSTEM_WEB_ORDER_STATUS.订单已完成 });
            foreach (DataRow row in dt.Rows)
            {
                if (!content.Contains(row["OrderID"].ToString()))
                {
                    continue;
                }
                if (SendNotice(row["OrderCode"].ToString(), row["TaiKa"].ToString().Replace("号", ""), (E_CHANNEL)Convert.ToInt32(row["Channel"]), E_PRODUCT_STATUS.已完成).CompleteSuccess)
                {
                    DataManager.Instance.ExecuteNonQuery("UPDATE ThirdWebOrderRecords SET OrderStatus = ? WHERE UID = ?", new object[] { (int)E_SYSTEM_WEB_ORDER_STATUS.订单已完成, row["UID"].ToString() });
                }
            }
        }
    }
}
