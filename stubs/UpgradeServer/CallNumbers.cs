// Part of the stand-in for the vendor's product server: the WeiXin mini-program's call-number services (WeiXinWeb) the client reports called and passed numbers to.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UpgradeServer
{
    /// <summary>
    /// 微信叫号：weixin\huadan.json 每个门店一项（客户端最近上报的叫号信息），weixin\afternumber.json 过号的账单，weixin\ziti.json 发给顾客的取餐消息
    /// </summary>
    static partial class Handlers
    {
        const string HuaDanFile = "weixin/huadan.json", AfterNumberFile = "weixin/afternumber.json", ZiTiFile = "weixin/ziti.json";

        /// <summary>
        /// 叫号信息上报（StoreID、GroupID，正文 {TotalOrderNum, TotalDishNum, TotalDishNumCall, OrderDetail} 或空）：替换该门店的一项，Data 为账单数
        /// </summary>
        public static string UpdateHuaDan(Call call)
        {
            JObject report = (JObject)call.Json() ?? new JObject { ["TotalOrderNum"] = 0, ["TotalDishNum"] = 0, ["TotalDishNumCall"] = 0, ["OrderDetail"] = new JArray() };
            report["StoreID"] = call["StoreID"];
            report["GroupID"] = call["GroupID"];
            report["Time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            lock (Store.Lock)
            {
                JArray rows = new JArray(Store.Read(HuaDanFile).Where(r => r.Value<string>("StoreID") != call["StoreID"] || r.Value<string>("GroupID") != call["GroupID"]));
                rows.Add(report);
                Store.Write(HuaDanFile, rows);
            }
            return Call.Result(0, "", report["TotalOrderNum"]);
        }

        /// <summary>
        /// 过号（StoreID、GroupID、OrderID）：记下该账单；同一门店的账单已过号时回答 1
        /// </summary>
        public static string AfterNumber(Call call)
        {
            lock (Store.Lock)
            {
                if (Store.Read(AfterNumberFile).Any(r => r.Value<string>("StoreID") == call["StoreID"] && r.Value<string>("OrderID") == call["OrderID"]))
                {
                    return Call.Result(1, "账单【" + call["OrderID"] + "】已过号", null);
                }
                Store.Append(AfterNumberFile, new JObject { ["StoreID"] = call["StoreID"], ["GroupID"] = call["GroupID"], ["OrderID"] = call["OrderID"], ["Time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
                return Call.Result(0, "", null);
            }
        }

        /// <summary>
        /// 自提取餐消息（正文 {OrderID, OrderIDEnc, StoreID, Title, Keyword1, Remark}）：记入 weixin\ziti.json
        /// </summary>
        public static string SendForZiTi(Call call)
        {
            JObject message = (JObject)call.Json();
            message["Time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            Store.Append(ZiTiFile, message);
            return Call.Result(0, "", null);
        }
    }
}
