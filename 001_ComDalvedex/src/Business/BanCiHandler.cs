using System;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;

namespace Com.Dalvedex.Business
{
    /// <summary>
    /// 班次处理
    /// </summary>
    public class BanCiHandler
    {
        /// <summary>
        /// 部分退款的结算记录
        /// </summary>
        public class RefundObj
        {
            /// <summary>
            /// 结算记录ID
            /// </summary>
            public string JieSuanUID { get; set; }
            /// <summary>
            /// 财务科目ID
            /// </summary>
            public string CWKMID { get; set; }
            /// <summary>
            /// 财务科目名称
            /// </summary>
            public string CwkmName { get; set; }
            /// <summary>
            /// 退款金额
            /// </summary>
            public decimal RefundMoney { get; set; }
        }

        /// <summary>
        /// 结班：标记班次已结班并记入历史班次表
        /// </summary>
        /// <param name="banCi">要结的班次</param>
        /// <param name="jiaoZhangMoney">交账金额（自动结班为0）</param>
        public HandleResult JieBanExtra(OrderBanCi banCi, decimal jiaoZhangMoney)
        {
            HandleResult result = new HandleResult();
            if (object.Equals(null, banCi) || string.IsNullOrWhiteSpace(banCi.UID))
            {
                result.SetFail("未找到班次");
                return result;
            }
            DateTime now = DateTime.Now;
            string time = now.ToString("yyyy-MM-ddTHH:mm:ss");
            if (!DataManager.Instance.ExecuteNonQuery("UPDATE OrderBanCi SET IfJieBan = 1, EndTime = ?, JiaoZhangMoney = ? WHERE UID = ?", new object[] { time, jiaoZhangMoney, banCi.UID })
                || !DataManager.Instance.ExecuteNonQuery("DELETE FROM HisOrderBanCi WHERE UID = ?", new object[] { banCi.UID })
                || !DataManager.Instance.ExecuteNonQuery("INSERT INTO HisOrderBanCi(UID, UserID, UserName, StartTime, EndTime, IfJieBan, IfJiaoZhang, IfJiuShui, BanCiHao, StoreID, JiaoZhangMoney, Memo1, Memo2, AddTime, AddUser, FanJieBanNum) " +
                    "SELECT UID, UserID, UserName, StartTime, EndTime, IfJieBan, IfJiaoZhang, IfJiuShui, BanCiHao, StoreID, JiaoZhangMoney, Memo1, Memo2, AddTime, AddUser, FanJieBanNum FROM OrderBanCi WHERE UID = ?", new object[] { banCi.UID }))
            {
                result.SetFail("结班数据保存失败");
                return result;
            }
            banCi.IfJieBan = true;
            banCi.EndTime = now;
            Log.WriteLog("【" + banCi.UserName + "】班次" + banCi.BanCiHao + "结班，交账金额：" + jiaoZhangMoney.ToString());
            result.CompleteSuccess = true;
            return result;
        }
    }
}
