using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Newtonsoft.Json.Linq;

namespace Com.Dalvedex.Business
{
    /// <summary>
    /// 基础数据更新完成的通知
    /// </summary>
    /// <param name="isSuccess">是否更新成功</param>
    public delegate void UpdateBaseDataCompleteDelegate(bool isSuccess);

    /// <summary>
    /// 从云端下载基础数据、权限数据、营业数据到本地库
    /// 云端返回 HandleResult，Data 为 {表名:[行,...]} 的 JSON
    /// </summary>
    public static class UpdateBaseData
    {
        private static UpdateBaseDataCompleteDelegate updateCompleteEvent;

        /// <summary>
        /// 内存中记录的最近一次基础数据更新完成时间
        /// </summary>
        public static DateTime UpdateDataFinishTime { get; set; } = DateTime.MinValue;

        /// <summary>
        /// 设置更新完成事件（主界面用于显示更新结果）
        /// </summary>
        public static void SetUpdateBaseDataEvent(UpdateBaseDataCompleteDelegate handler)
        {
            updateCompleteEvent = handler;
        }

        /// <summary>
        /// 本地基础数据被修改后清空表的缓存，下次读取时重新加载（系统配置等键值缓存由各自的方法维护）
        /// </summary>
        public static void SetDataChanged()
        {
            Cache.Instance.Clear();
        }

        /// <summary>
        /// 清空全部缓存并重新加载常用基础数据
        /// </summary>
        public static void InitSystemData()
        {
            Cache.ClearAll();
            BaseDataHandler.Instance.InitData();
            Settings.InitHuaDanParam();
        }

        /// <summary>
        /// 全量更新本地基础数据
        /// </summary>
        public static bool UpdateAll()
        {
            string now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            bool result = Download(Settings.BaseDataUrl + "/AjaxHandler.ashx?methodName=DownloadBaseData&storeID=" + UserManager.CurrentStoreID + "&groupID=" + UserManager.CurrentGroupID, true, out string errorMsg);
            if (result)
            {
                Settings.SetLocalParam("lastupdate", now);
                Settings.SetLocalParam("UpdateDataFinishTime", now.Replace("T", " "));
                UpdateDataFinishTime = DateTime.Now;
                InitSystemData();
            }
            else
            {
                Log.WriteLog("UpdateBaseData UpdateAll():" + errorMsg);
            }
            updateCompleteEvent?.Invoke(result);
            return result;
        }

        /// <summary>
        /// 更新本地权限数据（用户、角色、权限）
        /// </summary>
        public static bool UpdateRightData()
        {
            string now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            bool result = Download(Settings.ServerUrl + "/AjaxHandler.ashx?methodName=DownloadRightData&storeID=" + UserManager.CurrentStoreID + "&groupID=" + UserManager.CurrentGroupID, true, out string errorMsg);
            if (result)
            {
                Settings.SetLocalParam("lastupdateright", now);
                Cache.ClearAll();
            }
            else
            {
                Log.WriteLog("UpdateBaseData UpdateRightData():" + errorMsg);
            }
            return result;
        }

        /// <summary>
        /// 下载一张账单的营业数据（历史账单、结算、菜品等）到本地
        /// </summary>
        public static HandleResult DownloadBusinessData(string orderID)
        {
            HandleResult result = new HandleResult();
            if (Download(Settings.ServerUrl + "/AjaxHandler.ashx?methodName=DownloadBusinessData&storeID=" + UserManager.CurrentStoreID + "&orderID=" + WebTool.UrlEncode(orderID ?? ""), false, out string errorMsg))
            {
                result.CompleteSuccess = true;
            }
            else
            {
                result.SetFail(errorMsg);
            }
            return result;
        }

        /// <summary>
        /// 取得云端数据并写入本地表；isFull 为 true 时先清空返回的表
        /// </summary>
        internal static bool Download(string url, bool isFull, out string errorMsg)
        {
            errorMsg = "";
            HandleResult<string> httpResult = WebTool.TryGetHttpResult<string>(url, true, 60000, 3);
            if (!httpResult.CompleteSuccess)
            {
                errorMsg = httpResult.Message;
                return false;
            }
            JObject tables = JObject.Parse(httpResult.Data);
            // 清空与写入在一个事务中：任何一行写入失败时整体回滚，本地表保持下载前的数据
            lock (DataManager.GetLockedTransObject())
            {
                Dictionary<string, List<string>> localColumnsOf = tables.Properties().ToDictionary(t => t.Name, t => GetLocalColumns(t.Name));
                IDbConnection conn = DataManager.Instance.GetConnection();
                IDbTransaction trans = DataManager.Instance.BeginTrans(conn);
                try
                {
                    IDbCommand cmd = conn.CreateCommand();
                    cmd.Transaction = trans;
                    foreach (var table in tables.Properties())
                    {
                        List<string> localColumns = localColumnsOf[table.Name];
                        // 本地库中不存在的表不写入
                        if (localColumns.Count == 0)
                        {
                            continue;
                        }
                        if (isFull && !Execute(cmd, "DELETE FROM [" + table.Name + "]", new object[0]))
                        {
                            errorMsg = "清空表" + table.Name + "失败";
                            return false;
                        }
                        foreach (JObject row in table.Value.OfType<JObject>())
                        {
                            var columns = row.Properties().Where(p => localColumns.Contains(p.Name, StringComparer.OrdinalIgnoreCase)).ToList();
                            if (columns.Count == 0)
                            {
                                continue;
                            }
                            if (row["UID"] != null)
                            {
                                Execute(cmd, "DELETE FROM [" + table.Name + "] WHERE UID = ?", new object[] { row["UID"].ToString() });
                            }
                            string sql = "INSERT INTO [" + table.Name + "](" + string.Join(",", columns.Select(c => "[" + c.Name + "]")) + ") VALUES(" + string.Join(",", columns.Select(c => "?")) + ")";
                            object[] args = columns.Select(c => c.Value.Type == JTokenType.Null ? (object)DBNull.Value : ((JValue)c.Value).Value).ToArray();
                            if (!Execute(cmd, sql, args))
                            {
                                errorMsg = "写入表" + table.Name + "失败";
                                return false;
                            }
                        }
                    }
                    DataManager.Instance.CommitTrans(trans);
                    trans = null;
                }
                finally
                {
                    DataManager.Instance.RollbackTrans(trans);
                    DataManager.Instance.CloseConnection(conn);
                }
            }
            return true;
        }

        /// <summary>
        /// 在事务的命令上执行语句，? 依次代入参数
        /// </summary>
        private static bool Execute(IDbCommand cmd, string sql, object[] args)
        {
            cmd.Parameters.Clear();
            string[] parts = sql.Split('?');
            for (int i = 0; i < args.Length; i++)
            {
                parts[i] += "@P" + i;
                IDbDataParameter para = cmd.CreateParameter();
                para.ParameterName = "@P" + i;
                para.Value = args[i];
                cmd.Parameters.Add(para);
            }
            return DataManager.Instance.ExecuteNonQuery(cmd, string.Concat(parts));
        }

        /// <summary>
        /// 取本地表的列名，表不存在时返回空列表
        /// </summary>
        internal static List<string> GetLocalColumns(string tableName)
        {
            List<string> result = new List<string>();
            if (string.IsNullOrWhiteSpace(tableName) || tableName.Any(c => !char.IsLetterOrDigit(c) && c != '_') || !DataManager.Instance.ExistTable(tableName))
            {
                return result;
            }
            try
            {
                DataTable dt = DataManager.Instance.ExecuteQueryReturnTable("SELECT * FROM [" + tableName + "] WHERE 1 = 0", null);
                if (dt != null)
                {
                    result.AddRange(dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("UpdateBaseData GetLocalColumns():" + tableName + "\r\n" + e.Message);
            }
            return result;
        }
    }
}
