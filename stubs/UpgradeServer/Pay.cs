// Part of the stand-in for the vendor's product server: mobile pay (GetPayQrCodeHandler) and the ZaiHui paths, payment and outside platforms that stay unpaid and refused.
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UpgradeServer
{
    /// <summary>
    /// 移动支付：订单在 pay\paid.json（[{OrderID, OutTradeNo}]）里的才算已付，否则回答未付；再惠的接口一律拒绝
    /// </summary>
    static partial class Handlers
    {
        /// <summary>
        /// 服务端发起的移动支付（action=pay）：Data 为支付结果的 JSON 文本，Status 1 为已付
        /// </summary>
        public static string GetPayQrCodeHandler(Call call)
        {
            if (call["action"] != "pay")
            {
                return Call.Result(1, "不支持的操作【" + call["action"] + "】", null);
            }
            JObject paid = Store.Read("pay/paid.json").Children<JObject>().FirstOrDefault(r => (string)r["OrderID"] == call["orderid"]);
            JObject result = new JObject
            {
                ["Result"] = true, ["Status"] = paid == null ? 0 : 1, ["OrderID"] = call["orderid"], ["OutTradeNo"] = (string)paid?["OutTradeNo"] ?? call["orderid"], ["CwkmID"] = call["cwkmid"],
                ["BackPayType"] = call["paytype"], ["RequestMoney"] = call["totalmoney"], ["ShiShouMoney"] = call["totalmoney"], ["YouMianMoney"] = 0, ["Message"] = paid == null ? "订单未支付" : "支付成功"
            };
            return Call.Result(0, "", result.ToString(Formatting.None));
        }

        /// <summary>
        /// 再惠的各路径（/ZaiHuiApi/...）：回答拒绝 {error_code, message, data}
        /// </summary>
        public static string ZaiHuiApi(Call call)
        {
            return new JObject { ["error_code"] = 1, ["message"] = "未开通再惠服务：" + call.HttpMethod + " " + call.Path, ["data"] = JValue.CreateNull() }.ToString(Formatting.None);
        }

        /// <summary>
        /// 再惠访问令牌：未开通，拒绝
        /// </summary>
        public static string GetZaiHuiToken(Call call)
        {
            return Call.Result(1, "门店【" + call["storeID"] + "】未开通再惠服务", null);
        }
    }
}
