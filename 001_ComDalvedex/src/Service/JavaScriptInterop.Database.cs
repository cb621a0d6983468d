/*
 * Exposes database work to a JavaScript host: statements, batches, inserts, queries on a caller's
 * command, transaction helpers and connection tests, mostly forwarded to DataManager.Instance or
 * MSSqlHelper. Several come in pairs: a public method queues work on the thread pool, and its
 * worker runs a query and pushes the result back to the page by loading a javascript: URL. That
 * URL calls a page function with the result embedded between single quotes. Such callers get no
 * return value; results arrive only through these page callbacks.
 */
using System;
using Com.Dalvedex.Common;
using System.Data;
using System.Data.SqlClient;
namespace Com.Dalvedex.Service
{
    public partial class JavaScriptInterop
    {
        public bool execute(string strSql,dynamic args)
        {
            // Forwards args unchanged and returns DataManager's bool as is.
            return DataManager.Instance.ExecuteNonQuery(strSql,  args);
        }
        /// <summary>
        /// 打印机数据
        /// </summary>
        /// <param name="isUsingSqlServer"></param>
        public void getPrintDataForLocalSettingWithNewThread(bool isUsingSqlServer)
        {
            // Returns to the caller at once; the printer rows reach the page later through
            // loadLocalPrinterData.
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                getPrintDataForLocalSetting(isUsingSqlServer);
            });
        }
        /// <summary>
        /// Takes object and casts it to bool, so any non-bool argument throws InvalidCastException.
        /// </summary>
        public void getPrintDataForLocalSetting(object isUsingSqlServer)
        {
            string strResult = getDataForLocalSetting((bool)isUsingSqlServer, "SELECT * FROM BasePrinter WHERE IsEnable = 1 ORDER BY AddTime");
            // The same call string goes to both the settings tab and the kitchen tab, so both
            // pages receive identical data.
            DesktopInterop.LoadUrlSpecialType(E_TAB_TYPE.配置, "javascript:loadLocalPrinterData('" + strResult + "')");
            DesktopInterop.LoadUrlSpecialType(E_TAB_TYPE.厨师端, "javascript:loadLocalPrinterData('" + strResult + "')");
        }
        /// <summary>
        /// 数据库编号
        /// </summary>
        /// <param name="isUsingSqlServer"></param>
        public void getDatabaseNumForLocalSettingWithNewThread(bool isUsingSqlServer)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                getDatabaseNumForLocalSetting(isUsingSqlServer);
            });
        }
        public void getDatabaseNumForLocalSetting(object isUsingSqlServer)
        {
            // Fetches only the LocalParams row named DBNum and pushes it to the same two tabs as
            // the printer data.
            string strResult = getDataForLocalSetting((bool)isUsingSqlServer, "SELECT * FROM LocalParams WHERE Name = 'DBNum'");
            loadUrlSpecialType(E_TAB_TYPE.配置, "javascript:loadLocalDatabaseNum('" + strResult + "')");
            loadUrlSpecialType(E_TAB_TYPE.厨师端, "javascript:loadLocalDatabaseNum('" + strResult + "')");
        }
        public string getDataForLocalSetting(bool isUsingSqlServer, string sql)
        {
            return Common.DataManager.Instance.GetDataForLocalSetting(isUsingSqlServer, sql);
        }
        public bool testSqlConnection()
        {
            bool result = false;
            IDbConnection conn = null;
            try
            {
                // Success means only that GetConnection returned without throwing; the connection
                // is not otherwise used.
                conn = Common.DataManager.Instance.GetConnection();
                result = true;
            }
            catch (Exception ex)
            {
                // conn is assigned only when GetConnection returns, so it is null here. The
                // message therefore depends on UsingSqlServer: a fixed config hint for SQL Server,
                // otherwise the exception text.
                if (conn == null && Common.DataManager.UsingSqlServer)
                {
                    showErrorMsg("无法连接到指定的sqlserver数据库,请检查配置文件");
                }
                else
                {
                    showErrorMsg(ex.Message);
                }
            }
            finally
            {
                // Runs on both paths, so CloseConnection can receive null when opening failed.
                Common.DataManager.Instance.CloseConnection(conn);
            }
            return result;
        }
        public void testConnectToSqlServer(string strConn)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                testConnectionInNewThread(strConn);
            });
        }
        /// <summary>
        /// Worker for testConnectToSqlServer; it reports to the settings tab instead of returning a
        /// value.
        /// </summary>
        protected void testConnectionInNewThread(object strConn)
        {
            if (MSSqlHelper.TestConnection(strConn.ToString()))
            {
                loadUrlSpecialType(E_TAB_TYPE.配置, "javascript:loadResult('连接测试成功')");
                // Stops here so the failure message below is not also sent.
                return;
            }
            loadUrlSpecialType(E_TAB_TYPE.配置, "javascript:loadResult('连接测试失败')");
        }
        public bool testConnectionForSqlServer(string strConn)
        {

            // Synchronous counterpart of testConnectToSqlServer; it returns the result directly
            // instead of calling the page.
            return MSSqlHelper.TestConnection(strConn);
        }
        #region 事务
        /// <summary>
        /// 开启事务
        /// </summary>
        /// <returns></returns>
        public IDbTransaction beginTrans(IDbConnection conn)
        {
            // The caller owns conn, and ADO.NET requires it to be open. The returned transaction
            // should later go to commitTrans or rollbackTrans.
            return conn.BeginTransaction(); ;
        }
        /// <summary>
        /// 提交事务
        /// </summary>
        /// <param name="trans"></param>
        public void commitTrans(IDbTransaction trans)
        {
            // A null transaction is skipped silently, so a commit without one is a no-op.
            if (!object.Equals(null, trans))
            {
                trans.Commit();
            }
        }
        /// <summary>
        /// 回滚事务
        /// </summary>
        /// <param name="trans"></param>
        public void rollbackTrans(IDbTransaction trans)
        {
            if (!object.Equals(null, trans))
            {
                trans.Rollback();
            }
        }
        #endregion
        public DataTable executeQuerySpecial(IDbCommand cmd, string strSql,dynamic args)
        {
            
            return Common.DataManager.Instance.ExecuteQuery(cmd, strSql, args);
        }
        public bool executeBatchSpecial(IDbCommand cmd, dynamic strSqls)
        {
            // A JArray from the host is round-tripped through JSON into object[] before
            // ExecuteBatch receives it. Other shapes pass through unchanged.
            if (strSqls is Newtonsoft.Json.Linq.JArray)
            {
                strSqls = JsonTool.Deserialize<object[]>(JsonTool.Serialize(strSqls));
            }
            return DataManager.Instance.ExecuteBatch(cmd, strSqls);
        }
        /// <summary>
        /// 往数据库中添加一行记录
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="JsonData"></param>
        public bool insert(string tableName, dynamic JsonData)
        {
            if (JsonData is Newtonsoft.Json.Linq.JArray)
            {
                // Same JArray to object[] conversion as in executeBatchSpecial, applied to the row
                // data before Insert.
                JsonData = JsonTool.Deserialize<object[]>(JsonTool.Serialize(JsonData));
            }
            return DataManager.Instance.Insert(tableName, JsonData);
        }
        public bool insert(string tableName1, dynamic JsonData1, string tableName2, dynamic JsonData2)
        {
            // Unlike the single-table overload, this one passes both data arguments on without
            // converting a JArray.
            return DataManager.Instance.Insert(tableName1, JsonData1, tableName2, JsonData2);
        }

    }
}
