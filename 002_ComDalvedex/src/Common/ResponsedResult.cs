/*
 * Holds a result for the front end: a success flag, error text, a value and a callback name.
 * ToWebResult serializes it to JSON through JsonTool and lowercases the first letter of three
 * property names.
 */
using System;

namespace Com.Dalvedex.Common
{
    /// <summary>
    /// 返回给前端的结果对象
    /// </summary>
    public class ResponsedResult
    {
        public ResponsedResult()
        {
            // Starts as a failure with empty strings, so unset fields serialize as "" rather than
            // null.
            this.Result = false;
            this.ErrorInfo = "";
            this.Value = string.Empty;
            this.ChildCallback = "";
        }
        /// <summary>
        /// 返回结果状态
        /// </summary>
        public bool Result { get; set; }
        /// <summary>
        /// 如果结果不是成功，可以返回错误信息
        /// </summary>
        public string ErrorInfo { get; set; }
        /// <summary>
        /// 返回的结果数据
        /// </summary>
        public object Value { get; set; }
        /// <summary>
        /// 指定result的子属性Callback
        /// </summary>
        public string ChildCallback { get; set; }
        /// <summary>
        /// 转换成前端可处理的字符串
        /// </summary>
        /// <returns></returns>
        public string ToWebResult()
        {
            // Renames by text replacement on the serialized JSON: {"Result":true,...} becomes
            // {"result":true,...}. ChildCallback keeps its original casing.
            return JsonTool.Serialize(this).Replace("\"Result\"", "\"result\"").Replace("\"ErrorInfo\"", "\"errorInfo\"").Replace("\"Value\"", "\"value\"");
        }
    }
}
