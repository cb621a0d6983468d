// Part of the stand-in for the vendor's product server: web (WeiXin) orders waiting for the cashier, and which machine listens for them.
using System;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UpgradeServer
{
    /// <summary>
    /// 线上账单：weborders.json 每项 {OrderID, Handled, Tables:{表名:[行]}}；侦听客户端：weixinlistener.json 每项 {StoreID, GroupID, SerialNum, LockTime}
    /// </summary>
    static partial class Handlers
    {
        const string WebOrdersFile = "weborders.json", ListenerFile = "weixinlistener.json";

        /// <summary>
        /// 未处理的账单：&lt;OrderList type="0"&gt;&lt;WX账单ID&gt;&lt;表名&gt;行的 JSON&lt;/表名&gt;...&lt;/WX账单ID&gt;&lt;/OrderList&gt;（口碑账单前缀 KB）
        /// </summary>
        public static string GetNoHandledWXOrderInfoHandler(Call call)
        {
            XElement list = new XElement("OrderList", new XAttribute("type", "0"));
            foreach (JToken order in Store.Read(WebOrdersFile).Where(o => !(o.Value<bool?>("Handled") ?? false)))
            {
                JObject tables = (JObject)order["Tables"] ?? new JObject();
                XElement node = new XElement((tables["KouBeiOrderInfo"] == null ? "WX" : "KB") + order.Value<string>("OrderID"));
                foreach (JProperty table in tables.Properties())
                {
                    node.Add(new XElement(table.Name, table.Value.ToString(Formatting.None)));
                }
                list.Add(node);
            }
            return "<?xml version=\"1.0\"?>" + list.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// 客户端已处理一个账单（orderID 为账单ID，口碑账单为 账单ID_批次号）
        /// </summary>
        public static string UpdateWXOrderSingleHandler(Call call)
        {
            string key = call["orderID"] ?? "";
            lock (Store.Lock)
            {
                JArray orders = Store.Read(WebOrdersFile);
                JToken order = orders.FirstOrDefault(o => key == o.Value<string>("OrderID") || key.StartsWith(o.Value<string>("OrderID") + "_"));
                if (order == null)
                {
                    return Call.Result(1, "账单不存在：" + key, null);
                }
                order["Handled"] = true;
                Store.Write(WebOrdersFile, orders);
            }
            return Call.Result(0, "", null);
        }

        /// <summary>
        /// 删除已处理的账单
        /// </summary>
        public static string DeleteWXOrderHandler(Call call)
        {
            lock (Store.Lock)
            {
                JArray orders = Store.Read(WebOrdersFile);
                Store.Write(WebOrdersFile, new JArray(orders.Where(o => !(o.Value<bool?>("Handled") ?? false))));
            }
            return Call.Result(0, "", null);
        }

        /// <summary>
        /// 门店的侦听客户端改为 serialNum 这台机器
        /// </summary>
        public static string LockWeiXinListener(Call call)
        {
            lock (Store.Lock)
            {
                JArray listeners = Store.Read(ListenerFile);
                JArray kept = new JArray(listeners.Where(l => l.Value<string>("StoreID") != call["storeID"]));
                kept.Add(new JObject { ["StoreID"] = call["storeID"], ["GroupID"] = call["groupID"], ["SerialNum"] = call["serialNum"], ["LockTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
                Store.Write(ListenerFile, kept);
            }
            return Call.Result(0, "", null);
        }

        /// <summary>
        /// serialNum 这台机器不再侦听门店的账单（别的机器的锁定不动）
        /// </summary>
        public static string UnlockWeiXinListener(Call call)
        {
            lock (Store.Lock)
            {
                JArray listeners = Store.Read(ListenerFile);
                Store.Write(ListenerFile, new JArray(listeners.Where(l => l.Value<string>("StoreID") != call["storeID"] || l.Value<string>("SerialNum") != call["serialNum"])));
            }
            return Call.Result(0, "", null);
        }

        /// <summary>
        /// 是否有客户端在侦听：Data 为 "1" 或 "0"
        /// </summary>
        public static string GetWeiXinStatus(Call call)
        {
            return Call.Result(0, "", Store.Read(ListenerFile).Count > 0 ? "1" : "0");
        }

        /// <summary>
        /// 推送（MQTT）的账号：mqtt.json 第一项的 UserName、Password（请求不带门店）；没有账号时拒绝
        /// </summary>
        public static string GetMQTTAccount(Call call)
        {
            JToken account = Store.Read("mqtt.json").FirstOrDefault();
            if (account == null)
            {
                return Call.Result(1, "没有 MQTT 账号", null);
            }
            return Call.Result(0, "", new JObject { ["UserName"] = account["UserName"], ["Password"] = account["Password"] });
        }
    }
}
