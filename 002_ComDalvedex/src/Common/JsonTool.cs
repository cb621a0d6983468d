using Com.Dalvedex.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace Com.Dalvedex.Common
{
    /// <summary>
    /// JSON 序列化工具（Newtonsoft.Json）
    /// </summary>
    public static class JsonTool
    {
        /// <summary>
        /// 标了 [NoSerialize] 的属性不序列化、不反序列化
        /// </summary>
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new NoSerializeResolver() };

        /// <summary>
        /// 序列化对象
        /// </summary>
        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj, settings);
        }

        /// <summary>
        /// 序列化对象（指定类型）
        /// </summary>
        public static string Serialize<T>(T obj)
        {
            return JsonConvert.SerializeObject(obj, typeof(T), settings);
        }

        /// <summary>
        /// 序列化对象，忽略空值，日期按 yyyy-MM-dd HH:mm:ss 输出
        /// </summary>
        public static string SerializeNew(object obj)
        {
            return JsonConvert.SerializeObject(obj, new JsonSerializerSettings
            {
                DateFormatString = "yyyy-MM-dd HH:mm:ss",
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = settings.ContractResolver
            });
        }

        /// <summary>
        /// 反序列化为指定类型；ArrayList 为对象数组，元素是 Dictionary&lt;string, object&gt;；
        /// object[]、Dictionary&lt;string, object&gt; 中的嵌套对象、数组为 JObject、JArray
        /// </summary>
        public static T Deserialize<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return default(T);
            }
            if (typeof(T) == typeof(ArrayList))
            {
                return (T)(object)new ArrayList(JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(json, settings));
            }
            return JsonConvert.DeserializeObject<T>(json, settings);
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
            return JsonConvert.DeserializeObject(json, type, settings);
        }

        /// <summary>
        /// JSON 对象转词典，嵌套对象、数组为 JObject、JArray
        /// </summary>
        public static Dictionary<string, object> ToDictionary(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }
            return Deserialize<Dictionary<string, object>>(json);
        }

        /// <summary>
        /// JSON 数组转词典列表
        /// </summary>
        public static List<Dictionary<string, object>> ToDictionaryList(string json)
        {
            return Deserialize<List<Dictionary<string, object>>>(json) ?? new List<Dictionary<string, object>>();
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

        /// <summary>
        /// 跳过标了 [NoSerialize] 的属性（如实体的 InsertSql、UpdateSql、DeleteSql）
        /// </summary>
        private class NoSerializeResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Ignored |= member.IsDefined(typeof(NoSerializeAttribute), true);
                return property;
            }
        }
    }
}
