using System.Data;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Business.WaiMai
{
    /// <summary>
    /// 外卖订单
    /// </summary>
    public class WaiMaiManager
    {
        /// <summary>
        /// 外卖平台订单来源（OrderWaiMaiAddress.Source）
        /// </summary>
        private const int SOURCE_MEITUAN = 1;
        private const int SOURCE_ELEME = 2;

        /// <summary>
        /// 取本地账单对应的美团订单号，找不到时返回原单号
        /// </summary>
        public static string GetConvertedMtOrderID(string orderID)
        {
            return GetPlatformOrderCode(orderID, SOURCE_MEITUAN);
        }

        /// <summary>
        /// 取本地账单对应的饿了么订单号，找不到时返回原单号
        /// </summary>
        public static string GetConvertedEleOrderID(string orderID)
        {
            return GetPlatformOrderCode(orderID, SOURCE_ELEME);
        }

        private static string GetPlatformOrderCode(string orderID, int source)
        {
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable("SELECT Code FROM OrderWaiMaiAddress WHERE OrderId = ? AND Source = ? UNION ALL SELECT Code FROM HisOrderWaiMaiAddress WHERE OrderId = ? AND Source = ?", new object[] { orderID, source, orderID, source });
            return dt != null && dt.Rows.Count > 0 ? dt.Rows[0]["Code"].ToString() : orderID;
        }
    }
}
