using Microsoft.Data.SqlClient;
using System;
using System.Data;

namespace Com.Dalvedex.Common
{
    /// <summary>
    /// SQL Server 访问（本机设置 deviceactor=1 时使用），连接串取本机设置 dbconnection
    /// </summary>
    public static class MSSqlHelper
    {
        /// <summary>
        /// 连接串
        /// </summary>
        public static string ConnectionString
        {
            get { return Settings.GetLocalSetting<string>("dbconnection", ""); }
        }

        /// <summary>
        /// 数据库名
        /// </summary>
        public static string DataBase
        {
            get { return new SqlConnectionStringBuilder(ConnectionString).InitialCatalog; }
        }

        /// <summary>
        /// 服务器
        /// </summary>
        public static string DataSource
        {
            get { return new SqlConnectionStringBuilder(ConnectionString).DataSource; }
        }

        /// <summary>
        /// 打开连接
        /// </summary>
        public static SqlConnection GetConnection()
        {
            SqlConnection conn = new SqlConnection(ConnectionString);
            conn.Open();
            return conn;
        }

        /// <summary>
        /// 数据适配器
        /// </summary>
        public static IDataAdapter CreateDataAdapter(IDbCommand cmd)
        {
            return new SqlDataAdapter(cmd as SqlCommand);
        }

        /// <summary>
        /// 测试连接串能否打开
        /// </summary>
        public static bool TestConnection(string connectionString)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("MSSqlHelper TestConnection():" + ex.Message);
                return false;
            }
        }
    }
}
