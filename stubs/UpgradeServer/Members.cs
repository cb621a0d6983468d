// Part of the stand-in for the vendor's product server: the member centre (MemberWeb) the client calls for member cards, card payments, points and time cards.
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UpgradeServer
{
    /// <summary>
    /// 会员卡（members\cards.json，客户端读的键：mcardno 卡号、mcardmemberid 会员ID、mcardmemtruename 姓名、mcardphone 手机号、mcardmembirth 生日、
    /// mcardzhekoutemid 折扣模板、memberDeskTagLevel 等级；另有 Password、Balance 余额、JiFen 积分）、
    /// 会员卡支付记录（members\payments.json）、积分记录（members\points.json）、次卡（members\timecards.json：TimeCardNo、LeftTimes）
    /// </summary>
    static partial class Handlers
    {
        const string Cards = "members/cards.json", Payments = "members/payments.json", Points = "members/points.json", TimeCards = "members/timecards.json";

        /// <summary>
        /// 按查询内容（卡号、会员号、姓名、手机号）找会员卡，Data 为卡列表（不含密码）
        /// </summary>
        public static string GetMemberCardInterface(Call call)
        {
            string search = (string)Params(call)["strSearch"] ?? "";
            JArray found = new JArray(Store.Read(Cards).Children<JObject>()
                .Where(c => search != "" && new[] { "mcardno", "mcardmemberid", "mcardmemtruename", "mcardphone" }.Any(k => ((string)c[k] ?? "").Contains(search)))
                .Select(c => { c.Remove("Password"); return c; }));
            return found.Count == 0 ? Call.Result(1, "未找到会员卡【" + search + "】", null) : Call.Result(0, "", found);
        }

        /// <summary>
        /// 会员卡支付：请求带密码时核对密码（自助称重读卡、扫会员码的支付不带密码），核对余额，扣款并按 OrderID 记下这笔支付
        /// </summary>
        public static string CardPay(Call call)
        {
            JObject p = Params(call);
            decimal money = (decimal)p["Money"];
            lock (Store.Lock)
            {
                JArray cards = Store.Read(Cards);
                JObject card = RowOf(cards, "mcardno", (string)p["CardNo"]);
                if (card == null)
                {
                    return Call.Result(1, "会员卡【" + p["CardNo"] + "】不存在", null);
                }
                if (!string.IsNullOrEmpty((string)p["Password"]) && (string)card["Password"] != (string)p["Password"])
                {
                    return Call.Result(1, "会员卡密码错误", null);
                }
                if ((decimal)card["Balance"] < money)
                {
                    return Call.Result(1, "会员卡余额不足，当前余额" + card["Balance"], null);
                }
                card["Balance"] = (decimal)card["Balance"] - money;
                Store.Write(Cards, cards);
                Store.Append(Payments, new JObject { ["OrderID"] = p["OrderID"], ["CardNo"] = card["mcardno"], ["Money"] = money, ["Refunded"] = 0m, ["Time"] = DateTime.Now });
                return Call.Result(0, "", new JObject { ["CardNo"] = card["mcardno"], ["Money"] = money, ["Balance"] = card["Balance"] });
            }
        }

        /// <summary>
        /// 按 OrderID 查会员卡支付（补单），Data 为最近的一笔
        /// </summary>
        public static string CardPayQuery(Call call)
        {
            JObject payment = Store.Read(Payments).Children<JObject>().LastOrDefault(r => (string)r["OrderID"] == (string)Params(call)["OrderID"]);
            return payment == null ? Call.Result(1, "未查询到会员卡支付记录", null) : Call.Result(0, "", payment);
        }

        /// <summary>
        /// 整笔退款：把 Money 退回卡上
        /// </summary>
        public static string CardPayRefund(Call call)
        {
            return CardGiveBack(Params(call));
        }

        /// <summary>
        /// 部分退款：把 Money 退回卡上
        /// </summary>
        public static string CardPayPartRefund(Call call)
        {
            return CardGiveBack(Params(call));
        }

        /// <summary>
        /// 消费积分：实际金额每 1 元 1 分，记到卡号为 MemberID（账单的 MemberID 即卡号）的卡上
        /// </summary>
        public static string CardPayJiFen(Call call)
        {
            JObject p = Params(call);
            lock (Store.Lock)
            {
                JArray cards = Store.Read(Cards);
                JObject card = RowOf(cards, "mcardno", (string)p["MemberID"]);
                if (card == null)
                {
                    return Call.Result(1, "会员【" + p["MemberID"] + "】不存在", null);
                }
                // 一张单只积一次分：再次提交时回答当时的积分
                JObject given = Store.Read(Points).Children<JObject>().FirstOrDefault(r => (string)r["OrderID"] == (string)p["OrderCode"] && (string)r["MemberID"] == (string)p["MemberID"]);
                if (given != null)
                {
                    return Call.Result(0, "", new JObject { ["beforeJiFen"] = given["Before"], ["curJiFen"] = given["JiFen"], ["afterJiFen"] = (decimal)given["Before"] + (decimal)given["JiFen"] });
                }
                decimal before = (decimal?)card["JiFen"] ?? 0, points = Math.Floor((decimal)p["ShiJiJine"]);
                card["JiFen"] = before + points;
                Store.Write(Cards, cards);
                Store.Append(Points, new JObject { ["OrderID"] = p["OrderCode"], ["MemberID"] = p["MemberID"], ["JiFen"] = points, ["Before"] = before });
                return Call.Result(0, "", new JObject { ["beforeJiFen"] = before, ["curJiFen"] = points, ["afterJiFen"] = before + points });
            }
        }

        /// <summary>
        /// 反结算：收回该单（BackOrderID）给卡号为 MemberId 的卡的积分，Data 为收回的积分
        /// </summary>
        public static string FanJieSuanReturn(Call call)
        {
            JObject p = Params(call);
            lock (Store.Lock)
            {
                JArray cards = Store.Read(Cards), points = Store.Read(Points);
                JObject[] given = points.Children<JObject>().Where(r => (string)r["OrderID"] == (string)p["BackOrderID"] && (string)r["MemberID"] == (string)p["MemberId"]).ToArray();
                decimal back = given.Sum(r => (decimal)r["JiFen"]);
                JObject card = RowOf(cards, "mcardno", (string)p["MemberId"]);
                if (card != null && back > 0)
                {
                    card["JiFen"] = (decimal)card["JiFen"] - back;
                    Array.ForEach(given, r => r.Remove());
                    Store.Write(Cards, cards);
                    Store.Write(Points, points);
                }
                return Call.Result(0, "", back);
            }
        }

        /// <summary>
        /// 按 UID（手机叫号传账单的 BAK2，即会员ID mcardmemberid；也认卡号）取会员，Data 为 [{UID, MemberName, MobilePhone}] 的 JSON 文本
        /// </summary>
        public static string GetMemberByMemberUID(Call call)
        {
            JObject card = RowOf(Store.Read(Cards), "mcardmemberid", call["UID"]) ?? RowOf(Store.Read(Cards), "mcardno", call["UID"]);
            return card == null ? Call.Result(1, "会员【" + call["UID"] + "】不存在", null)
                : Call.Result(0, "", new JArray(new JObject { ["UID"] = card["mcardmemberid"], ["MemberName"] = card["mcardmemtruename"], ["MobilePhone"] = card["mcardphone"] }).ToString(Formatting.None));
        }

        /// <summary>
        /// 次卡查询，正文 {TimeCardNo}
        /// </summary>
        public static string GetTimeCardInfoByTimeCardNoForQT(Call call)
        {
            JObject card = RowOf(Store.Read(TimeCards), "TimeCardNo", (string)Params(call)["TimeCardNo"]);
            return card == null ? Wrapped(1, "次卡不存在", null) : Wrapped(0, "", card);
        }

        /// <summary>
        /// 次卡核销，正文 {TimeCardNo, UseTimes（缺省 1）}：剩余次数 LeftTimes 减去使用次数
        /// </summary>
        public static string UseTimeCardForQT(Call call)
        {
            JObject p = Params(call);
            int times = (int?)p["UseTimes"] ?? 1;
            lock (Store.Lock)
            {
                JArray cards = Store.Read(TimeCards);
                JObject card = RowOf(cards, "TimeCardNo", (string)p["TimeCardNo"]);
                if (card == null || (int)card["LeftTimes"] < times)
                {
                    return Wrapped(1, card == null ? "次卡不存在" : "次卡剩余次数不足，剩余" + card["LeftTimes"] + "次", null);
                }
                card["LeftTimes"] = (int)card["LeftTimes"] - times;
                Store.Write(TimeCards, cards);
                return Wrapped(0, "", card);
            }
        }

        /// <summary>
        /// 请求的参数：查询串/表单的 params，否则正文（JSON）
        /// </summary>
        static JObject Params(Call call)
        {
            return (JObject)(call.Json("params") ?? call.Json()) ?? new JObject();
        }

        /// <summary>
        /// 数组里 key 等于 value 的第一项；没有则 null
        /// </summary>
        static JObject RowOf(JArray rows, string key, string value)
        {
            return rows.Children<JObject>().FirstOrDefault(r => value != null && (string)r[key] == value);
        }

        /// <summary>
        /// 次卡接口的回答：{Result, ErrorInfo, Value = {ResultCode, Message, Data} 的 JSON 文本}
        /// </summary>
        static string Wrapped(int resultCode, string message, object data)
        {
            return new JObject { ["Result"] = true, ["ErrorInfo"] = "", ["Value"] = Call.Result(resultCode, message, data) }.ToString(Formatting.None);
        }

        /// <summary>
        /// 退款：在该单该卡的支付里退回 Money（不超过未退的部分），加回卡余额
        /// </summary>
        static string CardGiveBack(JObject p)
        {
            decimal money = (decimal)p["Money"];
            lock (Store.Lock)
            {
                JArray cards = Store.Read(Cards), payments = Store.Read(Payments);
                JObject payment = payments.Children<JObject>().LastOrDefault(r => (string)r["OrderID"] == (string)p["OrderID"] && (string)r["CardNo"] == (string)p["CardInfo"]
                    && (decimal)r["Money"] - (decimal)r["Refunded"] >= money);
                JObject card = payment == null ? null : RowOf(cards, "mcardno", (string)payment["CardNo"]);
                if (card == null)
                {
                    return Call.Result(1, "未找到可退" + money + "元的会员卡支付", null);
                }
                payment["Refunded"] = (decimal)payment["Refunded"] + money;
                card["Balance"] = (decimal)card["Balance"] + money;
                Store.Write(Cards, cards);
                Store.Write(Payments, payments);
                return Call.Result(0, "", money);
            }
        }
    }
}
