using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;

namespace Com.Dalvedex.Handlers
{
    /// <summary>
    /// 结算处理
    /// </summary>
    public class PayHandler
    {
        public static PayHandler Instance = new PayHandler();

        private static readonly Regex ZhiFuBaoCode = new Regex("^(2[5-9]|30)\\d{14,22}$");
        private static readonly Regex WeiXinCode = new Regex("^1[0-5]\\d{16}$");
        private static readonly Regex YinLianCode = new Regex("^62\\d{17}$");

        /// <summary>
        /// 取账单下一个结算序号前的最大序号
        /// </summary>
        public int GetMaxJieSuanOrder(string orderID)
        {
            return QianTai.GetMaxJieSuanOrder(orderID);
        }

        /// <summary>
        /// 添加一笔普通结算
        /// </summary>
        public HandleResult AddPay(string orderID, string cwkmID, decimal shiShouMoney, decimal shouDaoMoney)
        {
            HandleResult result = new HandleResult();
            BaseCaiWuKeMu cwkm = BaseDataHandler.Instance.GetBaseCaiWuKeMu(cwkmID, true);
            if (Equals(null, cwkm))
            {
                result.SetFail("未维护付款方式！");
                return result;
            }
            if (!QianTai.AddJieSuan(orderID, cwkmID, cwkm.CWKMName, shouDaoMoney, shiShouMoney, "", "", "", ""))
            {
                result.SetFail("数据库操作失败");
                return result;
            }
            result.CompleteSuccess = true;
            return result;
        }

        /// <summary>
        /// 是否支付宝付款码
        /// </summary>
        public bool IsZhiFuBaoPayCode(string code)
        {
            return ZhiFuBaoCode.IsMatch(code ?? "");
        }

        /// <summary>
        /// 是否微信付款码
        /// </summary>
        public bool IsWeiXinPayCode(string code)
        {
            return WeiXinCode.IsMatch(code ?? "");
        }

        /// <summary>
        /// 是否银联付款码
        /// </summary>
        public bool IsYinLianPayCode(string code)
        {
            return YinLianCode.IsMatch(code ?? "");
        }

        /// <summary>
        /// 按卡号、手机号等关键字查询会员卡，Data 为会员卡列表
        /// </summary>
        public HandleResult SearchMember(string orderID, string keyWord, string cardType, string phone, string memo)
        {
            HandleResult result = new HandleResult();
            var obj = new { strSearch = keyWord };
            var searchResult = WebTool.GetHttpResult<List<Dictionary<string, object>>>(
                Settings.MemberUrl + "/AjaxHandler.ashx?methodName=GetMemberCardInterface&params=" + EncryptorManager.RSAEncrypt(JsonTool.Serialize(obj)), true, 20000);
            if (!searchResult.CompleteSuccess)
            {
                result.SetFail(searchResult.Message);
                return result;
            }
            result.CompleteSuccess = true;
            result.Data = searchResult.Data;
            return result;
        }

        /// <summary>
        /// 会员卡支付，成功后记录结算（Memo3 记卡号，退款时使用）
        /// </summary>
        public HandleResult MemberPay(string cwkmID, string cardNo, decimal payMoney, string orderID, string password, string payUID)
        {
            HandleResult result = new HandleResult();
            BaseCaiWuKeMu cwkm = BaseDataHandler.Instance.GetBaseCaiWuKeMu(cwkmID, true);
            if (Equals(null, cwkm))
            {
                result.SetFail("未维护付款方式！");
                return result;
            }
            HandleResult<string> payResult = new MemberPayManner().Pay<string>(orderID, cardNo, payMoney, password);
            if (!payResult.CompleteSuccess)
            {
                result.SetFail(payResult.Message);
                return result;
            }
            return AddMemberJieSuan(orderID, cwkm, payMoney, cardNo);
        }

        /// <summary>
        /// 会员卡支付补单：查询会员卡支付结果，已扣款而未记录结算的补记结算
        /// </summary>
        public HandleResult MemberSupplement(string cwkmID, string orderID)
        {
            HandleResult result = new HandleResult();
            BaseCaiWuKeMu cwkm = BaseDataHandler.Instance.GetBaseCaiWuKeMu(cwkmID, true);
            if (Equals(null, cwkm))
            {
                result.SetFail("未维护付款方式！");
                return result;
            }
            HandleResult<Dictionary<string, object>> queryResult = new MemberPayManner().Supplement<Dictionary<string, object>>(orderID);
            if (!queryResult.CompleteSuccess || Equals(null, queryResult.Data))
            {
                result.SetFail(string.IsNullOrWhiteSpace(queryResult.Message) ? "未查询到会员卡支付记录！" : queryResult.Message);
                return result;
            }
            if (BusinessHandler.Instance.GetOrderJieSuanList(orderID).Exists(o => o.CWKMID == cwkmID))
            {
                result.CompleteSuccess = true;
                return result;
            }
            decimal money = QianTai.GetOrderLeftMoney(orderID);
            string cardNo = queryResult.Data.ContainsKey("CardNo") ? Convert.ToString(queryResult.Data["CardNo"]) : "";
            return AddMemberJieSuan(orderID, cwkm, money, cardNo);
        }

        /// <summary>
        /// 移动支付（扫码），支付结果异步返回
        /// </summary>
        public HandleResult MobilePay(string orderID, int payType, string cwkmID, decimal payMoney, string scanCode)
        {
            HandleResult result = new HandleResult();
            OrderInfo orderInfo = EntityTool.ToEntity<OrderInfo>(DataTool.GetOrderInfo(orderID));
            if (Equals(null, orderInfo))
            {
                result.SetFail("未找到指定的账单");
                return result;
            }
            string errorMsg;
            new MobilePay(orderInfo, (E_MOBILE_PAY_TYPE)payType, cwkmID).BeginPay(payMoney, scanCode, out errorMsg);
            if (!string.IsNullOrEmpty(errorMsg))
            {
                result.SetFail(errorMsg);
                return result;
            }
            result.CompleteSuccess = true;
            return result;
        }

        /// <summary>
        /// 移动支付补单
        /// </summary>
        public HandleResult MobileSupplement(string orderID)
        {
            return Business.MobilePay.Supplement(orderID);
        }

        /// <summary>
        /// 整笔退款并作废该结算
        /// </summary>
        public HandleResult Refund(string jieSuanUID)
        {
            return JsonTool.Deserialize<HandleResult>(QianTai.RemoveSpecialJieSuan(jieSuanUID, UserManager.CurrentUserID));
        }

        /// <summary>
        /// 部分退款：向支付方退回指定金额，并减少该结算的实收
        /// </summary>
        public HandleResult PartRefund(string jieSuanUID, decimal refundMoney)
        {
            HandleResult result = new HandleResult();
            OrderJieSuan jieSuan = BusinessHandler.Instance.GetOrderJieSuan(jieSuanUID);
            if (Equals(null, jieSuan))
            {
                result.SetFail("该结算方式未找到，或者已经退款");
                return result;
            }
            BaseCaiWuKeMu cwkm = BaseDataHandler.Instance.GetBaseCaiWuKeMu(jieSuan.CWKMID, true);
            if (Equals(null, cwkm))
            {
                result.SetFail("未找到财务科目");
                return result;
            }
            string cwkmTypeName = string.IsNullOrWhiteSpace(cwkm.CWKMTypeName) ? (cwkm.CWKMName.Contains("会员卡") ? "会员卡" : cwkm.CWKMName) : cwkm.CWKMTypeName;
            PayManner pay = PayManner.GetPayManner(cwkmTypeName) as PayManner;
            string errorMsg = "";
            if (pay is MemberPayManner)
            {
                if (!pay.PartRefund(out errorMsg, jieSuan.UID, jieSuan.OrderID, jieSuan.Memo3, refundMoney))
                {
                    result.SetFail(errorMsg);
                    return result;
                }
            }
            else if (!Equals(null, pay) && !pay.PartRefund(out errorMsg, jieSuan.Memo3, refundMoney))
            {
                result.SetFail(errorMsg);
                return result;
            }
            decimal leftMoney = jieSuan.ShiShouMoney - refundMoney;
            if (!DataManager.Instance.ExecuteNonQuery("UPDATE OrderJieSuan SET ShiShouMoney = ?, IsValid = ?, UpdateUser = ?, UpdateTime = ? WHERE UID = ?",
                new object[] { leftMoney, leftMoney > 0 ? 1 : 0, UserManager.CurrentUserID, DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), jieSuan.UID }))
            {
                result.SetFail("数据库操作不成功");
                return result;
            }
            result.CompleteSuccess = true;
            return result;
        }

        private HandleResult AddMemberJieSuan(string orderID, BaseCaiWuKeMu cwkm, decimal payMoney, string cardNo)
        {
            HandleResult result = new HandleResult();
            if (!QianTai.AddJieSuan(orderID, cwkm.UID, cwkm.CWKMName, payMoney, payMoney, "", "", "", cardNo))
            {
                result.SetFail("会员卡已扣款，记录结算失败，请补单");
                return result;
            }
            result.CompleteSuccess = true;
            return result;
        }
    }
}
