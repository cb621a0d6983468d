// Part of the stand-in for the vendor's product server: the WeiXin mini-program's call-number report (WeiXinWeb UpdateHuaDan).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UpgradeServer
{
    /// <summary>
    /// 微信叫号：weixin\huadan.json 每个门店一项（客户端最近上报的叫号信息）
    /// </summary>
    static partial class Handlers
    {
        const string HuaDanFile = "weixin/huadan.json";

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
    }
}
