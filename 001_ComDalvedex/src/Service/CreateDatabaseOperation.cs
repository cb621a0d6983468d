using System;
using Com.Dalvedex.Business.Comparison;
using Com.Dalvedex.Common;
using Microsoft.Data.SqlClient;

namespace Com.Dalvedex.Service
{
    /// <summary>
    /// 建立Sql server数据库：在连接串指向的服务器上建库（已存在则沿用），保存为本机设置 dbconnection，
    /// 使用Sql server时按标准数据库比对建表；完成后以 HandleResult 的JSON调用页面回调函数
    /// </summary>
    public class CreateDatabaseOperation
    {
        private readonly string conn;
        private readonly string dbName;
        private readonly string callback;

        public CreateDatabaseOperation(string conn, string dbName, string callback)
        {
            this.conn = conn;
            this.dbName = dbName;
            this.callback = callback;
        }

        public void Start()
        {
            HandleResult result = new HandleResult();
            try
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(conn);
                builder.InitialCatalog = "master";
                using (SqlConnection connection = new SqlConnection(builder.ConnectionString))
                {
                    connection.Open();
                    using (SqlCommand cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = "IF DB_ID(@name) IS NULL BEGIN DECLARE @sql NVARCHAR(300) = N'CREATE DATABASE ' + QUOTENAME(@name); EXEC(@sql) END";
                        cmd.Parameters.AddWithValue("@name", dbName);
                        cmd.ExecuteNonQuery();
                    }
                }
                builder.InitialCatalog = dbName;
                Settings.SetLocalSettings<string>("dbconnection", builder.ConnectionString);
                result.CompleteSuccess = true;
                if (DataManager.UsingSqlServer)
                {
                    DataManager.Instance.ClearConnections();
                    ComparisonFactory.ClearInstance();
                    string errorMsg;
                    if (!DataManager.Instance.Comparisons(out errorMsg))
                    {
                        result.SetFail(errorMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("CreateDatabaseOperation Start():\r\n" + ex.ToString());
                result.SetFail(ex.Message);
            }
            if (!string.IsNullOrWhiteSpace(callback))
            {
                DesktopInterop.LoadUrl("javascript:" + callback + "(" + JsonTool.Serialize(result) + ")");
            }
        }
    }
}
