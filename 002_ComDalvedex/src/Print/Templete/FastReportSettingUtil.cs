using System.Collections.Generic;
using System.Data;
using Com.Dalvedex.Common;
using Newtonsoft.Json;

namespace Com.Dalvedex.Print.Templete
{
    /// <summary>
    /// 模板单据的排版配置
    /// </summary>
    public static class FastReportSettingUtil
    {
        /// <summary>
        /// 读取系统参数 key 中的排版配置（JSON 对象），转为单行表，列为配置项；未配置时为空表
        /// </summary>
        public static DataTable GetReportSetting(string key)
        {
            DataTable table = new DataTable();
            string json = Settings.GetSystemConfig(key, "");
            if (string.IsNullOrWhiteSpace(json))
            {
                return table;
            }
            Dictionary<string, object> setting = JsonConvert.DeserializeObject<Dictionary<string, object>>(json.Replace("^", ""));
            DataRow row = table.NewRow();
            foreach (KeyValuePair<string, object> kv in setting)
            {
                table.Columns.Add(kv.Key, typeof(string));
                row[kv.Key] = kv.Value == null ? "" : kv.Value.ToString();
            }
            table.Rows.Add(row);
            return table;
        }
    }
}
