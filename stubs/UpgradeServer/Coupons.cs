// Part of the stand-in for the vendor's product server: the group-buying coupons (Meituan, Koubei, Douyin, Kwai) it verifies and cancels for the client.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UpgradeServer
{
    /// <summary>
    /// 团购券（coupons.json：Code、Platform（meituan、koubei、douyin、kwai）、Deal、Title、GroupType、BuyPrice、MarketPrice、Left、State）：
    /// 验券用掉次数并在 Verifies 里记下账单，撤销还回最近一次核销；不存在或已用完的券码拒绝
    /// </summary>
    static partial class Handlers
    {
        const string Coupons = "coupons.json";

        /// <summary>
        /// 美团验券：serialNumber 券码，verifyCount 张数，orderId、jieSuanId
        /// </summary>
        public static string FullSwiftValidate(Call call)
        {
            return CouponUseAnswer("meituan", call["serialNumber"], (int)float.Parse(call["verifyCount"] ?? "1"), new JObject { ["OrderID"] = call["orderId"], ["JieSuanUID"] = call["jieSuanId"] });
        }

        /// <summary>
        /// 美团撤销：serialNumber 券码
        /// </summary>
        public static string Refund(Call call)
        {
            return CouponGiveBackAnswer("meituan", call["serialNumber"], null);
        }

        /// <summary>
        /// 口碑验券：ticket_code 券码，quantity 张数，order_id、related_jieSuan、request_id
        /// </summary>
        public static string UseKouBeiCoupon(Call call)
        {
            return CouponUseAnswer("koubei", call["ticket_code"], (int)float.Parse(call["quantity"] ?? "1"), new JObject { ["OrderID"] = call["order_id"], ["JieSuanUID"] = call["related_jieSuan"], ["RequestID"] = call["request_id"] });
        }

        /// <summary>
        /// 口碑撤销：ticket_code 券码
        /// </summary>
        public static string CancelKouBeiCoupon(Call call)
        {
            return CouponGiveBackAnswer("koubei", call["ticket_code"], null);
        }

        /// <summary>
        /// 第三方平台查券：couponType（1美团 3抖音 4快手）、couponCode，Data 为券信息
        /// </summary>
        public static string ThirdPlatformCouponQuery(Call call)
        {
            JObject coupon = CouponOf(Store.Read(Coupons), PlatformOf(call["couponType"]), call["couponCode"], out string error);
            return coupon == null ? Call.Result(1, error, null) : Call.Result(0, "", CouponInfo(coupon));
        }

        /// <summary>
        /// 第三方平台验券：couponCode，coupon 的 useNum 张数；Data {successNum, errorMsg, jieSuanUID}
        /// </summary>
        public static string ThirdPlatformCouponVerify(Call call)
        {
            string jieSuanUID = Guid.NewGuid().ToString("N");
            JObject used = CouponUse(PlatformOf(call["couponType"]), call["couponCode"], (int?)call.Json("coupon")?["useNum"] ?? 1, new JObject { ["OrderID"] = call["orderID"], ["JieSuanUID"] = jieSuanUID }, out string error);
            return used == null ? Call.Result(1, error, null) : Call.Result(0, "", new JObject { ["successNum"] = used["Num"], ["errorMsg"] = "", ["jieSuanUID"] = jieSuanUID });
        }

        /// <summary>
        /// 第三方平台撤销：couponCodes（逗号分隔）在 orderID 上的核销
        /// </summary>
        public static string ThirdPlatformCouponCancel(Call call)
        {
            foreach (string code in (call["couponCodes"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (CouponGiveBack(PlatformOf(call["couponType"]), code.Trim(), call["orderID"], out string error) == null)
                {
                    return Call.Result(1, error, null);
                }
            }
            return Call.Result(0, "撤销成功", null);
        }

        /// <summary>
        /// 第三方平台补单：Data 为该单的核销记录
        /// </summary>
        public static string ThirdPlatformCouponSupplement(Call call)
        {
            return Call.Result(0, "", new JArray(Store.Read(Coupons).Children<JObject>().SelectMany(c => VerifiesOf(c, call["orderID"])
                .Select(v => new JObject { ["Code"] = c["Code"], ["Platform"] = c["Platform"], ["Num"] = v["Num"], ["JieSuanUID"] = v["JieSuanUID"] }))));
        }

        /// <summary>
        /// 该单已核销的美团、抖音、快手券：Data {meiTuanCheckOrders, douYinCheckOrders, kwaiCheckOrders}，每张券一项，Details 为各次核销
        /// </summary>
        public static string ThirdPlatfromCouponCheckOrder(Call call)
        {
            JArray coupons = Store.Read(Coupons);
            string orderID = call["orderID"];
            Func<string, JArray> checkOrders = platform => new JArray(coupons.Children<JObject>().Where(c => (string)c["Platform"] == platform && VerifiesOf(c, orderID).Any())
                .Select(c => new JObject
                {
                    ["OrderID"] = orderID,
                    ["Code"] = c["Code"],
                    ["Details"] = new JArray(VerifiesOf(c, orderID).Select(v => new JObject
                    {
                        ["OrderID"] = orderID, ["state"] = 0, ["groupon_type"] = c["GroupType"], ["sku_id"] = c["Deal"], ["title"] = c["Title"], ["origin_code"] = c["Code"],
                        ["coupon_pay_amount"] = (int)((decimal)c["BuyPrice"] * 100), ["market_price"] = (int)((decimal)c["MarketPrice"] * 100), ["jieSuanID"] = v["JieSuanUID"]
                    }))
                }));
            return Call.Result(0, "", new JObject { ["meiTuanCheckOrders"] = checkOrders("meituan"), ["douYinCheckOrders"] = checkOrders("douyin"), ["kwaiCheckOrders"] = checkOrders("kwai") });
        }

        /// <summary>
        /// 抖音查券，正文 {code}
        /// </summary>
        public static string DouyinPreCoupon(Call call)
        {
            JObject coupon = CouponOf(Store.Read(Coupons), "douyin", (string)call.Json()["code"], out string error);
            return coupon == null ? Call.Result(1, error, null) : Call.Result(0, "", CouponInfo(coupon));
        }

        /// <summary>
        /// 抖音验券，正文 {code, orderID, verifyNum}
        /// </summary>
        public static string DouyinCouponVerifyImmediately(Call call)
        {
            JToken p = call.Json();
            return CouponUseAnswer("douyin", (string)p["code"], (int?)p["verifyNum"] ?? 1, new JObject { ["OrderID"] = p["orderID"] });
        }

        /// <summary>
        /// 抖音撤销，正文 {code, orderID}
        /// </summary>
        public static string DouyinCouponCancel(Call call)
        {
            return CouponGiveBackAnswer("douyin", (string)call.Json()["code"], (string)call.Json()["orderID"]);
        }

        /// <summary>
        /// 抖音券状态，正文 {codes, orderID}：Data 为各券的 State、Left 和在该单核销的张数
        /// </summary>
        public static string DouyinDbCouponState(Call call)
        {
            JToken p = call.Json();
            JArray coupons = Store.Read(Coupons);
            return Call.Result(0, "", new JArray(p["codes"].Select(code => RowOf(coupons, "Code", (string)code)).Where(c => c != null && (string)c["Platform"] == "douyin")
                .Select(c => new JObject { ["code"] = c["Code"], ["State"] = c["State"], ["Left"] = c["Left"], ["VerifiedNum"] = VerifiesOf(c, (string)p["orderID"]).Sum(v => (int)v["Num"]) })));
        }

        /// <summary>
        /// 快手撤销，正文 {code, orderID}
        /// </summary>
        public static string KwaiCouponCancel(Call call)
        {
            return CouponGiveBackAnswer("kwai", (string)call.Json()["code"], (string)call.Json()["orderID"]);
        }

        /// <summary>
        /// couponType 对应的平台：3 抖音，4 快手，其余美团
        /// </summary>
        static string PlatformOf(string couponType)
        {
            return couponType == "3" ? "douyin" : couponType == "4" ? "kwai" : "meituan";
        }

        /// <summary>
        /// 客户端读的券信息（ConvertedTrirdPlatformCoupon 的字段）
        /// </summary>
        static JObject CouponInfo(JObject c)
        {
            return new JObject
            {
                ["skuID"] = c["Deal"], ["couponTitle"] = c["Title"], ["couponGroupType"] = c["GroupType"], ["couponBuyPrice"] = c["BuyPrice"], ["couponMarketPrice"] = c["MarketPrice"],
                ["couponMaxNum"] = c["Left"], ["orderMaxNum"] = c["Left"], ["currentVerifyToken"] = c["Code"] + "-" + VerifiesOf(c, null).Count(), ["dealPrice"] = c["BuyPrice"], ["useNum"] = 1, ["ValidateCodes"] = c["Code"]
            };
        }

        /// <summary>
        /// 券的核销记录（orderID 为 null 时全部）
        /// </summary>
        static JObject[] VerifiesOf(JObject coupon, string orderID)
        {
            return (coupon["Verifies"] ?? new JArray()).Children<JObject>().Where(v => orderID == null || (string)v["OrderID"] == orderID).ToArray();
        }

        /// <summary>
        /// 该平台可用的券；不存在、已用完或不可用时 null，error 为原因
        /// </summary>
        static JObject CouponOf(JArray coupons, string platform, string code, out string error)
        {
            JObject coupon = coupons.Children<JObject>().FirstOrDefault(c => (string)c["Platform"] == platform && (string)c["Code"] == (code ?? "").Trim());
            error = coupon == null ? "券码【" + code + "】不存在" : (string)coupon["State"] != "valid" || (int)coupon["Left"] <= 0 ? "券码【" + code + "】已使用或不可用（" + coupon["State"] + "）" : "";
            return error == "" ? coupon : null;
        }

        /// <summary>
        /// 验券：用掉 num 次（不超过剩余次数），核销记录 record 加上 Num、Time 后记在券上并返回；不能用时 null
        /// </summary>
        static JObject CouponUse(string platform, string code, int num, JObject record, out string error)
        {
            lock (Store.Lock)
            {
                JArray coupons = Store.Read(Coupons);
                JObject coupon = CouponOf(coupons, platform, code, out error);
                if (coupon == null || num <= 0)
                {
                    error = coupon == null ? error : "核销数量必须大于0";
                    return null;
                }
                record["Num"] = Math.Min(num, (int)coupon["Left"]);
                record["Time"] = DateTime.Now;
                coupon["Left"] = (int)coupon["Left"] - (int)record["Num"];
                coupon["State"] = (int)coupon["Left"] == 0 ? "used" : "valid";
                if (coupon["Verifies"] == null)
                {
                    coupon["Verifies"] = new JArray();
                }
                ((JArray)coupon["Verifies"]).Add(record);
                Store.Write(Coupons, coupons);
                return record;
            }
        }

        /// <summary>
        /// 撤销：还回最近一次（orderID 不为 null 时该单的）核销并返回它；没有核销时 null
        /// </summary>
        static JObject CouponGiveBack(string platform, string code, string orderID, out string error)
        {
            lock (Store.Lock)
            {
                JArray coupons = Store.Read(Coupons);
                JObject coupon = coupons.Children<JObject>().FirstOrDefault(c => (string)c["Platform"] == platform && (string)c["Code"] == (code ?? "").Trim());
                JObject verify = coupon == null ? null : VerifiesOf(coupon, orderID).LastOrDefault();
                error = coupon == null ? "券码【" + code + "】不存在" : "券码【" + code + "】没有可撤销的核销";
                if (verify == null)
                {
                    return null;
                }
                coupon["Left"] = (int)coupon["Left"] + (int)verify["Num"];
                coupon["State"] = "valid";
                verify.Remove();
                Store.Write(Coupons, coupons);
                return verify;
            }
        }

        /// <summary>
        /// 验券的回答：Data 为核销记录
        /// </summary>
        static string CouponUseAnswer(string platform, string code, int num, JObject record)
        {
            JObject used = CouponUse(platform, code, num, record, out string error);
            return used == null ? Call.Result(1, error, null) : Call.Result(0, "验券成功", used);
        }

        /// <summary>
        /// 撤销的回答：Data 为还回的次数
        /// </summary>
        static string CouponGiveBackAnswer(string platform, string code, string orderID)
        {
            JObject verify = CouponGiveBack(platform, code, orderID, out string error);
            return verify == null ? Call.Result(1, error, null) : Call.Result(0, "撤销成功", verify["Num"]);
        }
    }
}
