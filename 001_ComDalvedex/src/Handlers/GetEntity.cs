/*
 * Reads rows of a named entity for an AJAX request, with optional field list, condition and sort
 * order taken from the query string. Each part is first matched against a whitelist pattern, then
 * built into a SELECT statement. Literal values in the condition become ? placeholders, collected
 * in order into an argument list for the query. The rows come back with result code 0, and
 * rejected input returns -1 with a message.
 */
using Com.Dalvedex.Data;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Net;
using Newtonsoft.Json;
using Com.Dalvedex.Common;
using System.Collections;
using System.Text.RegularExpressions;

namespace Com.Dalvedex.Handlers
{
    public class GetEntity : IAjaxHandler
    {
        private static readonly Regex EntityNamePattern = new Regex("^[A-Za-z_][A-Za-z0-9_]*$");
        /// <summary>
        /// Accepts a comma-separated list of * or dotted identifiers, such as "Id, a.Name".
        /// </summary>
        private static readonly Regex FieldListPattern = new Regex("^\\s*(\\*|[A-Za-z_][A-Za-z0-9_.]*)(\\s*,\\s*(\\*|[A-Za-z_][A-Za-z0-9_.]*))*\\s*$");
        /// <summary>
        /// Each sort column may carry ASC or DESC in any case.
        /// </summary>
        private static readonly Regex OrderPattern = new Regex("^\\s*[A-Za-z_][A-Za-z0-9_.]*(\\s+(ASC|DESC))?(\\s*,\\s*[A-Za-z_][A-Za-z0-9_.]*(\\s+(ASC|DESC))?)*\\s*$", RegexOptions.IgnoreCase);
        // 条件只许“字段 比较符 值”用 AND/OR 连接；值（'文本' 或数字）作为参数传入，不拼进 SQL
        private static readonly Regex ConditionClausePattern = new Regex("([A-Za-z_][A-Za-z0-9_.]*\\s*(=|<>|!=|<=|>=|<|>|\\s+LIKE\\s+)\\s*)('(([^']|'')*)'|-?[0-9]+(\\.[0-9]+)?)", RegexOptions.IgnoreCase);
        /// <summary>
        /// The whole condition must be one or more clauses joined by AND/OR with nothing left over,
        /// so anything outside that shape is rejected.
        /// </summary>
        private static readonly Regex ConditionPattern = new Regex("^\\s*" + ConditionClausePattern + "(\\s+(AND|OR)\\s+" + ConditionClausePattern + ")*\\s*$", RegexOptions.IgnoreCase);

        public HandleResult HandleRequest(HttpListenerContext context, NameValueCollection queryString, string postContent)
        {
            string entityName = queryString["entityName"];
            string condition = queryString["condition"];
            string fields = queryString["fields"];
            string order = queryString["order"];
            if (entityName == null || !EntityNamePattern.IsMatch(entityName))
            {
                return new HandleResult()
                {
                    ResultCode = -1,
                    Data = null,
                    Message = "Invalid entity name"
                };
            }
            if ((!string.IsNullOrEmpty(fields) && !FieldListPattern.IsMatch(fields)) || (!string.IsNullOrEmpty(order) && !OrderPattern.IsMatch(order))
                || (!string.IsNullOrEmpty(condition) && !ConditionPattern.IsMatch(condition)))
            {
                return new HandleResult()
                {
                    ResultCode = -1,
                    Data = null,
                    Message = "Invalid fields, order or condition"
                };
            }
            // The parts can be joined in directly only because the checks above have already
            // passed.
            string sql = string.IsNullOrEmpty(fields) ? "SELECT * FROM " + entityName : "SELECT " + fields + " FROM " + entityName;
            List<object> args = new List<object>();
            if (!string.IsNullOrEmpty(condition))
            {
                sql += " WHERE " + ConditionClausePattern.Replace(condition, m =>
                {
                    // Group 4 is the inside of a quoted literal, with doubled quotes undone
                    // ('O''Brien' gives O'Brien); numbers come from group 3 as text.
                    args.Add(m.Groups[4].Success ? m.Groups[4].Value.Replace("''", "'") : m.Groups[3].Value);
                    // Group 1 keeps field and operator, so "age >= 30" becomes "age >= ?" with
                    // "30" added to args.
                    return m.Groups[1].Value + "?";
                });
            }
            if (!string.IsNullOrEmpty(order))
            {
                sql += " ORDER BY " + order;
            }
            string typeName = "Com.Dalvedex.Data." + entityName;
            // The entity name is resolved as a type in the assembly that declares EntityData.
            Type type = typeof(EntityData).Assembly.GetType(typeName);
            IList result = DataManager.Instance.ExecuteQuery(sql, args.ToArray(), type);
            return new HandleResult()
            {
                ResultCode = 0,
                Data = result,
                Message = ""
            };
        }
    }
}
