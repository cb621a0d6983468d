using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using System.Data;

namespace Com.Dalvedex.Business.API.XiJie
{
    /// <summary>
    /// 喜姐接口（经云端转发）
    /// </summary>
    public class XiJieUtil
    {
        /// <summary>
        /// 订单操作（制作完成、订单完成、退单）
        /// </summary>
        /// <param name="operation">操作</param>
        /// <param name="order">接单记录（ThirdWebOrderRecords）或记录ID</param>
        public HandleResult Request(E_OPERATION operation, object order)
        {
            string orderCode = order is ThirdWebOrderRecords record ? record.OrderCode : null;
            if (orderCode == null)
            {
                DataTable foundTable = DataManager.Instance.ExecuteQueryReturnTable("SELECT * FROM ThirdWebOrderRecords WHERE UID = ?", new object[] { System.Convert.ToString(order) ?? "" });
                ThirdWebOrderRecords found = foundTable.Rows.Count > 0 ? foundTable.Rows[0].ToEntity<ThirdWebOrderRecords>() : null;
                if (object.Equals(null, found))
                {
                    return new HandleResult(false, "未找到订单", null);
                }
                orderCode = found.OrderCode;
            }
            return Post("XiJieOrderOperate", "operation=" + (int)operation + "&orderCode=" + WebTool.UrlEncode(orderCode));
        }

        /// <summary>
        /// 把估清（售罄）菜品同步给喜姐
        /// </summary>
        public HandleResult GqRequest(string dishIDs)
        {
            return Post("XiJieGuQing", "dishIDs=" + WebTool.UrlEncode(dishIDs ?? ""));
        }

        private HandleResult Post(string methodName, string postData)
        {
            HandleResult<string> httpResult = WebTool.PostHttpResult<string>(Settings.ServerUrl + "/AjaxHandler.ashx?methodName=" + methodName + "&storeID=" + UserManager.CurrentStoreID, postData, true, "", "application/x-www-form-urlencoded");
            if (!httpResult.CompleteSuccess)
            {
                Log.WriteLog("XiJieUtil " + methodName + ":" + httpResult.Message);
            }
            return new HandleResult(httpResult.CompleteSuccess, httpResult.Message, httpResult.Data);
        }
    }
}
