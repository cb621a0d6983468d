using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace Com.Dalvedex.Common
{
    /// <summary>
    /// JSON 序列化工具（Newtonsoft.Json）
    /// </summary>
    public static class JsonTool
    {
        /// <summary>
        /// 序列化对象
        /// </summary>
        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// 序列化对象（指定类型）
        /// </summary>
        public static string Serialize<T>(T obj)
        {
            return JsonConvert.SerializeObject(obj, typeof(T), null);
        }

        /// <summary>
        /// 序列化对象，忽略空值，日期按 yyyy-MM-dd HH:mm:ss 输出
        /// </summary>
        public static string SerializeNew(object obj)
        {
            return JsonConvert.SerializeObject(obj, new JsonSerializerSettings
            {
                DateFormatString = "yyyy-MM-dd HH:mm:ss",
                NullValueHandling = NullValueHandling.Ignore
            });
        }

        /// <summary>
        /// 反序列化为指定类型；object[]、ArrayList、Dictionary&lt;string, object&gt; 及其列表中的
        /// 嵌套对象为 Dictionary&lt;string, object&gt;，嵌套数组为 object[]
        /// </summary>
        public static T Deserialize<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return default(T);
            }
            Type type = typeof(T);
            if (type == typeof(Dictionary<string, object>) || type == typeof(object[]))
            {
                return (T)ToPlain(JToken.Parse(json));
            }
            if (type == typeof(ArrayList))
            {
                return (T)(object)new ArrayList((object[])ToPlain(JArray.Parse(json)));
            }
            if (type == typeof(List<Dictionary<string, object>>))
            {
                return (T)(object)ToDictionaryList(json);
            }
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// 反序列化为指定类型
        /// </summary>
        public static object Deserialize(string json, Type type)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }
            return JsonConvert.DeserializeObject(json, type);
        }

        /// <summary>
        /// JSON 对象转词典，嵌套对象转词典，数组转 object[]
        /// </summary>
        public static Dictionary<string, object> ToDictionary(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }
            return ToPlain(JToken.Parse(json)) as Dictionary<string, object>;
        }

        /// <summary>
        /// JSON 数组转词典列表
        /// </summary>
        public static List<Dictionary<string, object>> ToDictionaryList(string json)
        {
            var result = new List<Dictionary<string, object>>();
            if (string.IsNullOrWhiteSpace(json))
            {
                return result;
            }
            foreach (JToken item in JArray.Parse(json))
            {
                result.Add(ToPlain(item) as Dictionary<string, object>);
            }
            return result;
        }

        /// <summary>
        /// 数据表转词典列表
        /// </summary>
        public static List<Dictionary<string, object>> ToDictionaryList(DataTable table)
        {
            return table.ToDictionaryList();
        }

        /// <summary>
        /// 数据表转 JSON 数组
        /// </summary>
        public static string DateTableToJson(DataTable table)
        {
            return Serialize(table.ToDictionaryList());
        }

        private static object ToPlain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dic = new Dictionary<string, object>();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        dic[property.Name] = ToPlain(property.Value);
                    }
                    return dic;
                case JTokenType.Array:
                    var list = new List<object>();
                    foreach (JToken item in (JArray)token)
                    {
                        list.Add(ToPlain(item));
                    }
                    return list.ToArray();
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
