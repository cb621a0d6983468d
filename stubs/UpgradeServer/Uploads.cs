// Part of the stand-in for the vendor's product server: the client's uploads (business data, sold-out list, reservations, logs, client info,
// coupons) kept under uploads/, and the business data served back (DownloadBusinessData, HelpTools' GetOrderDel).
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UpgradeServer
{
    static partial class Store
    {
        /// <summary>
        /// 把行并入一个 JSON 数组文件：UID 相同的行被新行替换，其余加在末尾
        /// </summary>
        public static void Merge(string relative, JArray rows)
        {
            lock (Lock)
            {
                JArray kept = Read(relative);
                foreach (JObject row in rows.OfType<JObject>())
                {
                    kept.Where(k => row["UID"] != null && (string)k["UID"] == (string)row["UID"]).ToList().ForEach(k => k.Remove());
                    kept.Add(row);
                }
                Write(relative, kept);
            }
        }
    }

    static partial class Handlers
    {
        /// <summary>
        /// 营业数据上传：正文 &lt;root&gt;&lt;表名&gt;&lt;![CDATA[行的 JSON 数组]]&gt;&lt;/表名&gt;...&lt;/root&gt;，
        /// 各表的行并入 uploads\门店号\表名.json；Data 为收下的行数
        /// </summary>
        public static string UploadBusinessDataHandler(Call call)
        {
            int count = 0;
            foreach (XElement table in XDocument.Parse(call.Body).Root.Elements())
            {
                JArray rows = JArray.Parse(table.Value);
                Store.Merge("uploads/" + int.Parse(call["StoreID"]) + "/" + table.Name.LocalName + ".json", rows);
                count += rows.Count;
            }
            return Call.Result(0, "", count);
        }

        /// <summary>
        /// 一张账单的营业数据：uploads\门店号 下各表中 UID 或 OrderID 是该账单的行，{表名:[行]}；没有上传过该账单则拒绝
        /// </summary>
        public static string DownloadBusinessData(Call call)
        {
            string orderID = call["orderID"];
            JObject tables = new JObject();
            foreach (JProperty table in Store.Tables("uploads/" + int.Parse(call["storeID"])).Properties())
            {
                JArray rows = new JArray(table.Value.Where(r => (string)r["UID"] == orderID || (string)r["OrderID"] == orderID));
                if (rows.Count > 0)
                {
                    tables[table.Name] = rows;
                }
            }
            return tables["HisOrderInfo"] == null ? Call.Result(1, "没有上传过账单 " + orderID, null) : Call.Result(0, "", tables);
        }

        /// <summary>
        /// HelpTools 的报表：门店上传过的账单（uploads\门店号\HisOrderInfo.json），每单回答 HelpTools 列出的几列，回答是 JSON 数组
        /// </summary>
        public static string GetOrderDel(Call call)
        {
            string[] columns = { "UID", "OrderCode", "TotalPeopleNum", "OrderYuanShiMoney", "OrderShiJiMoney", "JieSuanTime" };
            JArray orders = new JArray(Store.Read("uploads/" + int.Parse(call["StoreID"]) + "/HisOrderInfo.json").OfType<JObject>()
                .Select(o => new JObject(columns.Select(c => new JProperty(c, o[c] == null || o[c].Type == JTokenType.Null ? "" : o[c])))));
            return JsonConvert.SerializeObject(orders);
        }

        /// <summary>
        /// 估清上传：正文 &lt;root&gt;&lt;OrderGuQing&gt;&lt;![CDATA[行]]&gt;...，客户端每次送来全部估清，uploads\OrderGuQing.json 换成这些行
        /// </summary>
        public static string UploadGuQingDataHandler(Call call)
        {
            string data = XDocument.Parse(call.Body).Root.Element("OrderGuQing").Value;
            JArray rows = string.IsNullOrWhiteSpace(data) ? new JArray() : JArray.Parse(data);
            Store.Write("uploads/OrderGuQing.json", rows);
            return Call.Result(0, "", rows.Count);
        }

        /// <summary>
        /// 预订上传：正文 &lt;root&gt;&lt;HisPreordain&gt;&lt;![CDATA[行]]&gt;...，并入 uploads\HisPreordain.json
        /// </summary>
        public static string UploadPreorderDataHandler(Call call)
        {
            JArray rows = JArray.Parse(XDocument.Parse(call.Body).Root.Element("HisPreordain").Value);
            Store.Merge("uploads/HisPreordain.json", rows);
            return Call.Result(0, "", rows.Count);
        }

        /// <summary>
        /// 预订下载（推送 PreOrderChanaged 后）：preorder 下各表（HisPreordain、PreorderDish 等）里该门店（StoreID）的行
        /// </summary>
        public static string DownloadPreorderDataHandler(Call call)
        {
            return Call.Result(0, "", StoreRows(Store.Tables("preorder"), call["StoreID"]));
        }

        /// <summary>
        /// 线上预订下载（推送 HisPreordainChanaged 后）：preorder\HisPreordain.json 里该门店（StoreID）的行
        /// </summary>
        public static string DownloadHisPreordainHandler(Call call)
        {
            return Call.Result(0, "", StoreRows(Store.Tables("preorder", new[] { "HisPreordain" }), call["StoreID"]));
        }

        private static JObject StoreRows(JObject tables, string storeID)
        {
            foreach (JProperty table in tables.Properties())
            {
                table.Value = new JArray(table.Value.Where(r => (string)r["StoreID"] == storeID));
            }
            return tables;
        }

        /// <summary>
        /// 客户端日志：表单 StoreID、GroupID、ClientID、LogDate、Content 记入 uploads\ClientLog.json
        /// </summary>
        public static string UploadClientLog(Call call)
        {
            JObject log = new JObject();
            foreach (string key in new[] { "StoreID", "GroupID", "ClientID", "LogDate", "Content" })
            {
                log[key] = call.Form[key];
            }
            Store.Append("uploads/ClientLog.json", log);
            return Call.Result(0, "", null);
        }

        /// <summary>
        /// 客户端信息：正文是 ClientInfo 的 JSON，记入 uploads\ClientInfo.json（加上收到的时间）
        /// </summary>
        public static string ClientInfoHandler(Call call)
        {
            JObject info = (JObject)call.Json();
            info["ReceiveTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            Store.Append("uploads/ClientInfo.json", info);
            return Call.Result(0, "", null);
        }

        /// <summary>
        /// 活动发券：正文是 ActivityQuanList 行的 JSON 数组，并入 uploads\ActivityQuanList.json
        /// </summary>
        public static string CouponForQianTai(Call call)
        {
            JArray rows = (JArray)call.Json();
            Store.Merge("uploads/ActivityQuanList.json", rows);
            return Call.Result(0, "", rows.Count);
        }

        /// <summary>
        /// 班次上传后的会员消费异常处理：记入 uploads\MemberChecks.json
        /// </summary>
        public static string OperateMemberCardConsumeException(Call call)
        {
            return MemberCheck(call);
        }

        /// <summary>
        /// 班次上传后的充值异常处理：记入 uploads\MemberChecks.json
        /// </summary>
        public static string AutoDealErrorChongZhi(Call call)
        {
            return MemberCheck(call);
        }

        private static string MemberCheck(Call call)
        {
            Store.Append("uploads/MemberChecks.json", new JObject { ["Method"] = call.Method, ["BanCiID"] = call["banciID"], ["GroupID"] = call["groupID"], ["StoreID"] = call["storeID"], ["Time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
            return Call.Result(0, "", null);
        }
    }
}
