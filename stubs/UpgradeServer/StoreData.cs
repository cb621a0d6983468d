// Part of the stand-in for the vendor's product server: the store's base data and right data (one JSON file per table) and its system settings.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UpgradeServer
{
    static partial class Store
    {
        /// <summary>
        /// 文件夹里各表的数据：{表名:[行,...]}，表名即文件名（不含 .json）；names 不为空时只取其中的表（不分大小写）
        /// </summary>
        public static JObject Tables(string folder, string[] names = null)
        {
            JObject tables = new JObject();
            string path = PathOf(folder);
            if (Directory.Exists(path))
            {
                foreach (string file in Directory.GetFiles(path, "*.json"))
                {
                    string table = System.IO.Path.GetFileNameWithoutExtension(file);
                    if (names == null || names.Contains(table, StringComparer.OrdinalIgnoreCase))
                    {
                        tables[table] = Read(folder + "/" + System.IO.Path.GetFileName(file));
                    }
                }
            }
            return tables;
        }

        /// <summary>
        /// 文件夹里的数据最后一次修改的时间（最新的文件时间）；没有文件时为 DateTime.MinValue
        /// </summary>
        public static DateTime ChangeTime(string folder)
        {
            string path = PathOf(folder);
            return Directory.Exists(path) ? Directory.GetFiles(path, "*.json").Select(File.GetLastWriteTime).DefaultIfEmpty(DateTime.MinValue).Max() : DateTime.MinValue;
        }
    }

    static partial class Handlers
    {
        /// <summary>
        /// 基础数据（basedata 文件夹）在 lastupdate 之后改过时 Data 为 1，否则为 0
        /// </summary>
        public static string CheckUpdateBaseData(Call call)
        {
            return ChangedSince(call, "basedata");
        }

        /// <summary>
        /// 权限数据（rightdata 文件夹）在 lastupdate 之后改过时 Data 为 1，否则为 0
        /// </summary>
        public static string CheckUpdateRight(Call call)
        {
            return ChangedSince(call, "rightdata");
        }

        private static string ChangedSince(Call call, string folder)
        {
            DateTime lastUpdate;
            if (!DateTime.TryParse(call["lastupdate"], out lastUpdate))
            {
                lastUpdate = DateTime.MinValue;
            }
            return Call.Result(0, "", Store.ChangeTime(folder) > lastUpdate ? 1 : 0);
        }

        /// <summary>
        /// 基础数据：basedata 下的各表（tableNames 给出时只取这些表）
        /// </summary>
        public static string DownloadBaseData(Call call)
        {
            string names = call["tableNames"];
            return Call.Result(0, "", Store.Tables("basedata", string.IsNullOrEmpty(names) ? null : names.Split(',')));
        }

        /// <summary>
        /// 权限数据：rightdata 下的各表
        /// </summary>
        public static string DownloadRightData(Call call)
        {
            return Call.Result(0, "", Store.Tables("rightdata"));
        }

        /// <summary>
        /// 正文里逗号分隔的每个配置名都答一个值：basedata\BaseSystemConfig.json 里该门店（或不分门店）那一行的 SystemConfigValue，没有则为空串；
        /// BindingWeiXinListener 为 weixinlistener.json 里该门店侦听客户端的 SerialNum；回答是扁平的 {名:值}
        /// </summary>
        public static string GetSystemConfigList(Call call)
        {
            JArray configs = Store.Read("basedata/BaseSystemConfig.json");
            JObject answer = new JObject();
            foreach (string key in call.Body.Split(new[] { ',', '|' }, StringSplitOptions.RemoveEmptyEntries).Select(k => k.Trim()))
            {
                JToken row = configs.FirstOrDefault(c => (string)c["SystemConfigName"] == key && (c["StoreID"] == null || (string)c["StoreID"] == call["storeID"]));
                answer[key] = row == null ? "" : (string)row["SystemConfigValue"];
                if (key == "BindingWeiXinListener")
                {
                    // 侦听客户端是 LockWeiXinListener 记下的那台机器
                    JToken listener = Store.Read(ListenerFile).FirstOrDefault(l => (string)l["StoreID"] == call["storeID"]);
                    answer[key] = listener == null ? "" : (string)listener["SerialNum"];
                }
            }
            return JsonConvert.SerializeObject(answer);
        }
    }
}
