using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;

namespace Com.Dalvedex.Common
{
    /// <summary>
    /// 数据表、数据行、JSON 文本和金额的扩展方法
    /// </summary>
    public static class DataExtensions
    {
        /// <summary>
        /// 数据行转词典（DBNull 转为 null）
        /// </summary>
        public static Dictionary<string, object> ToDictionary(this DataRow row)
        {
            var dic = new Dictionary<string, object>();
            foreach (DataColumn column in row.Table.Columns)
            {
                object value = row[column];
                dic[column.ColumnName] = value == System.DBNull.Value ? null : value;
            }
            return dic;
        }

        /// <summary>
        /// 数据表转词典列表
        /// </summary>
        public static List<Dictionary<string, object>> ToDictionaryList(this DataTable table)
        {
            var result = new List<Dictionary<string, object>>();
            if (table == null)
            {
                return result;
            }
            foreach (DataRow row in table.Rows)
            {
                result.Add(row.ToDictionary());
            }
            return result;
        }

        /// <summary>
        /// JSON 对象文本转词典
        /// </summary>
        public static Dictionary<string, object> ToDictionary(this string json)
        {
            return JsonTool.ToDictionary(json);
        }

        /// <summary>
        /// JSON 文本反序列化
        /// </summary>
        public static T Deserialize<T>(this string json)
        {
            return JsonTool.Deserialize<T>(json);
        }

        /// <summary>
        /// 数据行转实体
        /// </summary>
        public static T ToEntity<T>(this DataRow row) where T : new()
        {
            return EntityTool.ToEntity<T>(row);
        }

        /// <summary>
        /// 数据表转实体列表
        /// </summary>
        public static List<T> ToEntityList<T>(this DataTable table) where T : new()
        {
            return EntityTool.ToEntityList<T>(table);
        }

        /// <summary>
        /// 数据表转实体列表（按属性名反射赋值）
        /// </summary>
        public static List<T> ToList<T>(this DataTable table) where T : new()
        {
            return EntityTool.ToList<T>(table);
        }

        /// <summary>
        /// 词典转 NameValueCollection（null 值转为空字符串）
        /// </summary>
        public static NameValueCollection ToNameValueCollection(this Dictionary<string, object> dic)
        {
            var result = new NameValueCollection();
            foreach (var pair in dic)
            {
                result.Add(pair.Key, pair.Value == null ? "" : pair.Value.ToString());
            }
            return result;
        }

        /// <summary>
        /// 金额规格化（两位小数）
        /// </summary>
        public static decimal GetMoneyFormatter(this decimal value)
        {
            return Formatter.GetMoneyFormatter(value);
        }

        /// <summary>
        /// 数值按指定小数位规格化
        /// </summary>
        public static decimal GetFormattedNum(this decimal value, int precision)
        {
            return Formatter.GetFormattedNum(value, precision);
        }
    }
}
