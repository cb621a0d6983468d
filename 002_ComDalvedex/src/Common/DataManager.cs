/*
 * Runs SQL against either a local SQLite database or SQL Server through one shared instance,
 * choosing the backend each time UsingSqlServer reads the "deviceactor" setting. Most public
 * wrappers take a lock, borrow a connection through GetConnection, rewrite dialect-specific text
 * with ChangeSql, run the statement through an overload that accepts an IDbCommand, and hand the
 * connection back through CloseConnection, which keeps at most three open connections queued and
 * closes the rest. Multi-statement and multi-table writes run inside one transaction that is
 * committed only after every step succeeds. Failures are logged and mostly turned into false, 0,
 * -1, null or an empty string, and SQLite errors whose message contains "malformed" can also raise
 * the static DataBaseError event. Lock waits and executions longer than 500 milliseconds are
 * logged together with the SQL involved.
 */
using Microsoft.Data.SqlClient;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Com.Dalvedex.Common
{
    /// <summary>
    /// Singleton reached through Instance, since the constructor is private. The DbConnections
    /// queue belongs to the instance, while the locks, the error flag and the alert date are static
    /// and shared by the whole process.
    /// </summary>
    public class DataManager
    {
        /// <summary>
        /// 锁定数据库对象 
        /// </summary>
        private static readonly object lockDataObj = new object();
        /// <summary>
        /// Created when the type is first used. It is a plain public static field rather than
        /// readonly, so any assignment to it replaces the instance every later caller sees.
        /// </summary>
        public static DataManager Instance = new DataManager();

        #region 错误处理

        /// <summary>
        /// Guards only the check-and-set of _isHandlingError at the start of HandleError; the later
        /// resets of that flag happen outside this lock.
        /// </summary>
        private static readonly object lockErrorObj = new object();

        /// <summary>
        /// Date of the last successful alert, read once from the local "AlertTime" parameter. When
        /// no value is stored it defaults to yesterday, so the first malformed-database error on
        /// such a device takes the alert path. HandleError compares only its date part with today.
        /// </summary>
        private static DateTime alertTime = DateTime.Parse(Settings.GetLocalParamValue("AlertTime", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd")));

        /// <summary>
        /// Static, so handlers stay attached for the life of the process. HandleError may raise it
        /// from a background task, so handlers can run off the calling thread.
        /// </summary>
        public static event Action DataBaseError;

        /// <summary>
        /// The null-conditional call makes raising with no subscribers a no-op.
        /// </summary>
        public static void RaiseDataBaseError()
        {
            DataBaseError?.Invoke();
        }

        /// <summary>
        /// Set while one malformed-database error is being handled, so concurrent or repeated
        /// errors return early. The branches of HandleError clear it when their handling ends.
        /// </summary>
        private static bool _isHandlingError;

        #endregion 错误处理

        /// <summary>
        /// Pool of open connections filled by CloseConnection and drained by GetConnection.
        /// CloseConnection adds only while the count is two or less, so it holds at most three.
        /// Entries can be of either backend after the setting changes, and GetConnection discards
        /// those that do not match.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentQueue<IDbConnection> DbConnections = new System.Collections.Concurrent.ConcurrentQueue<IDbConnection>();


        /// <summary>
        /// 构造函数
        /// </summary>
        private DataManager()
        {
        }

        /// <summary>
        /// 使用mssql
        /// </summary>
        public static bool UsingSqlServer { get { return Settings.GetLocalSetting<int>("deviceactor", 0) == 1; } }

        /// <summary>
        /// change sql
        /// </summary>
        /// <param name="strSql"></param>
        public void ChangeSql(ref string strSql)
        {
            // Uses the backend chosen by the current setting; the other overload lets a caller
            // name the backend, as GetDataForLocalSetting does.
            ChangeSql(UsingSqlServer, ref strSql);
        }

        /// <summary>
        /// Rewrites the SQL in place through the ref parameter: SQLite-style functions become SQL
        /// Server ones, or SQL Server lock hints are removed for SQLite. Each step is a plain
        /// case-sensitive string replace over the whole text, not a parse, so identifiers and
        /// literals containing the same letters change too, and mixed-case spellings such as
        /// "IfNull" are left alone.
        /// </summary>
        public void ChangeSql(bool usingSqlServer, ref string strSql)
        {
            // Example for SQL Server: "select ifnull(a,0), count() from t where length(b)>2"
            // becomes "select ISNULL(a,0), Count(*) from t where LEN(b)>2".
            if (usingSqlServer)
            {
                if (strSql.IndexOf("IFNULL") > -1)
                {
                    strSql = strSql.Replace("IFNULL", "ISNULL");
                }
                if (strSql.IndexOf("ifnull") > -1)
                {
                    strSql = strSql.Replace("ifnull", "ISNULL");
                }
                if (strSql.IndexOf("Count()") > -1 || strSql.IndexOf("count()") > -1)
                {
                    strSql = strSql.Replace("Count()", "Count(*)");
                    strSql = strSql.Replace("count()", "Count(*)");
                }
                // The guard on "substr"/"SUBSTR" also matches the longer spellings, since they
                // contain these letters.
                if (strSql.IndexOf("substr") > -1 || strSql.IndexOf("SUBSTR") > -1)
                {
                    // All spellings are first folded to SUBSTR and only then widened to SUBSTRING,
                    // so text that already says substring or SUBSTRING ends as SUBSTRING rather
                    // than SUBSTRINGING. Example: "substr(x,1,2)" and "SUBSTRING(x,1,2)" both
                    // become "SUBSTRING(x,1,2)".
                    strSql = strSql.Replace("substring", "SUBSTR").Replace("SUBSTRING", "SUBSTR");
                    strSql = strSql.Replace("substr", "SUBSTR");
                    strSql = strSql.Replace("SUBSTR", "SUBSTRING");
                }
                // lentth
                if (strSql.IndexOf("length(") > -1 || strSql.IndexOf("LENGTH(") > -1)
                {
                    // Only the forms followed directly by "(" are rewritten, so "length (x)" with
                    // a space before the bracket is left unchanged.
                    strSql = strSql.Replace("length(", "LEN(");
                    strSql = strSql.Replace("LENGTH(", "LEN(");
                }
            }
            else
            {
                // mysql sqlite不支持索引提示 删除索引
                if (strSql.IndexOf("with(nolock)") > -1)
                {
                    // The hint is replaced with a space so the table name and the next keyword
                    // stay apart. Only these two exact spellings without inner spaces are removed,
                    // so "WITH (NOLOCK)" passes through unchanged.
                    strSql = strSql.Replace("with(nolock)", " ");
                }
                if (strSql.IndexOf("WITH(NOLOCK)") > -1)
                {
                    strSql = strSql.Replace("WITH(NOLOCK)", " ");
                }
            }
        }

        /// <summary>
        /// 获取数据库连接
        /// </summary>
        /// <returns></returns>
        public IDbConnection GetConnection()
        {
            // Reuses a queued connection when it matches the current backend and is open.
            // Otherwise that entry is discarded and the method calls itself, so each recursion
            // consumes one queued entry until a match is found or the queue is empty and _GetConn
            // makes a new connection.
            if (!DbConnections.IsEmpty)
            {
                IDbConnection res;
                var dequeued = false;
                // The lock makes the dequeue exclusive with CloseConnection and ClearConnections,
                // which lock the same queue. IsEmpty was checked outside the lock, so TryDequeue
                // can still find nothing, and that case leads back into another call.
                lock (this.DbConnections) { dequeued = this.DbConnections.TryDequeue(out res); }

                if (dequeued)
                {
                    // && binds tighter than ||, so this reads as (SQL Server and a SqlConnection)
                    // or (not SQL Server and not a SqlConnection). A connection of the other
                    // backend, left from before the setting changed, goes to CloseConnection,
                    // whose keep checks it fails, so it is closed.
                    if (UsingSqlServer && res is SqlConnection || !UsingSqlServer && !(res is SqlConnection))
                    {
                        // A matching connection that is null or not Open is dropped from the queue
                        // without being closed, and the search continues.
                        if (!object.Equals(res, null) && res.State == ConnectionState.Open)
                        {
                            return res;
                        }
                        else { return GetConnection(); }
                    }
                    else { CloseConnection(res); return GetConnection(); }

                }
                else { return GetConnection(); }
            }

            return _GetConn();
        }

        /// <summary>
        /// Reached only when the queue yields nothing. It returns the helper's connection for the
        /// current backend without queueing it; CloseConnection decides later whether it joins the
        /// pool.
        /// </summary>
        private IDbConnection _GetConn()
        {
            if (!UsingSqlServer)
            {
                return SqlLiteHelper.GetConnection();
            }
            return MSSqlHelper.GetConnection();
        }

        /// <summary>
        /// 清理链接
        /// </summary>
        public void ClearConnections()
        {
            // Drains the pool one entry at a time and takes the lock per entry, so GetConnection
            // and CloseConnection can run between items. SQLite entries also have
            // SQLiteConnection.ClearPool called for them before Close.
            while (this.DbConnections.Count > 0)
            {
                lock (this.DbConnections)
                {
                    IDbConnection res;
                    if (this.DbConnections.TryDequeue(out res))
                    {
                        if (res != null)
                        {
                            if (res is SQLiteConnection)
                            {
                                var sqlLiteConnection = res as SQLiteConnection;
                                if (sqlLiteConnection != null) SQLiteConnection.ClearPool(sqlLiteConnection);
                            }

                            res.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取数据库访问适配器
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public IDataAdapter CreateDataAdapter(IDbCommand cmd)
        {
            // Picks the adapter from the current setting, so the command must come from a
            // connection of that same backend.
            if (!UsingSqlServer)
            {
                return SqlLiteHelper.CreateDataAdapter(cmd);
            }
            else { return MSSqlHelper.CreateDataAdapter(cmd); }
        }

        /// <summary>
        /// Variant with an explicit backend, used when the caller chooses the backend by argument
        /// rather than through the setting.
        /// </summary>
        public IDataAdapter CreateDataAdapter(bool isUsingSqlServer, IDbCommand cmd)
        {
            if (!isUsingSqlServer)
            {
                return SqlLiteHelper.CreateDataAdapter(cmd);
            }
            return MSSqlHelper.CreateDataAdapter(cmd);
        }

        /// <summary>
        /// Serialises through the SQLite helper for both backends; the false flag is passed through
        /// unchanged.
        /// </summary>
        public string DateTableToJson(System.Data.DataTable tb)
        {
            return SqlLiteHelper.DateTableToJson(tb, false);
        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        /// <param name="conn"></param>
        public void CloseConnection(IDbConnection conn)
        {
            // Returns a connection to the pool or closes it. It is kept only while the pool holds
            // two or fewer entries and only when it belongs to the current backend; a SQL Server
            // connection must also point at MSSqlHelper's database and data source, compared
            // case-insensitively. Example: with two queued, a SQLite connection is enqueued to
            // make three, and the next one sees three and is closed. A kept connection stays open,
            // so the caller must not use it after this call.
            lock (DbConnections)
            {
                if (!Object.Equals(conn, null))
                {
                    lock (DbConnections)
                    {
                        if (!Object.Equals(conn, null))
                        {
                            bool needClose = true;
                            if (DbConnections.Count <= 2)
                            {
                                if (UsingSqlServer)
                                {
                                    if (conn is SqlConnection)
                                    {
                                        // DataSource is read from the concrete SqlConnection
                                        // because IDbConnection exposes only Database.
                                        var dataSource = ((SqlConnection)conn).DataSource;
                                        if (string.Equals(MSSqlHelper.DataBase, conn.Database, StringComparison.CurrentCultureIgnoreCase)
                                            && string.Equals(MSSqlHelper.DataSource, dataSource, StringComparison.CurrentCultureIgnoreCase)
                                            )
                                        {
                                            needClose = false;
                                            DbConnections.Enqueue(conn);
                                        }
                                    }
                                }
                                else if (conn is SQLiteConnection)
                                {
                                    needClose = false;
                                    DbConnections.Enqueue(conn);
                                }

                            }
                            if (needClose) { conn.Close(); }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 日志大小
        /// </summary>
        public void ShrinkDbLog()
        {
            // Does nothing under SQLite. Under SQL Server it takes the database name from a
            // connection and, in each of three rounds, backs up the log to 'NUL:' and shrinks the
            // file named by the database name plus "_log". When that statement fails, that round
            // runs a full database backup to 'NUL:' instead.
            if (!UsingSqlServer)
            {
                return;
            }
            // Holds a connection, not a connection string; only its Database property is read.
            var connStr = GetConnection();
            var dbName = connStr.Database;
            var dbLogName = dbName + "_log";
            for (var i = 0; i < 3; i++)
            {
                var sql = @"BACKUP LOG " + dbName + @" TO DISK= 'NUL:' WITH RETAINDAYS= 1,COMPRESSION
dbcc shrinkfile(" + dbLogName + ",0)";
                // Each ExecuteNonQuery call borrows and returns its own connection, and the backup
                // and shrink are sent together as one command text.
                if (!ExecuteNonQuery(sql))
                {
                    sql = @"BACKUP DATABASE [" + dbName + @"]  TO  DISK = 'NUL:'   WITH INIT,NOUNLOAD,NAME=N'dhchis backup' ,SKIP,STATS=10, FORMAT";
                    ExecuteNonQuery(sql);
                }
            }

        }

        /// <summary>
        /// 比较数据库
        /// </summary>
        /// <returns></returns>
        public bool Comparisons(out string errorMsg)
        {
            // Blocks until UpdateStandardData has finished, then compares tables. Its boolean
            // result is not consulted: the comparison runs whenever patches/StandardData.xml
            // exists, whether it came from this download or was already there. errorMsg is set on
            // both failure paths and stays empty on success.
            errorMsg = "";
            //升级前拉取标准数据库
            Task.Factory.StartNew(() => { return UpdateStandardData(); }).Wait();

            Com.Dalvedex.Business.Comparison.DataComparison dataComparison = new Com.Dalvedex.Business.Comparison.DataComparison();
            if (!System.IO.File.Exists(Settings.ApplicationRootPath + "patches" + System.IO.Path.DirectorySeparatorChar + "StandardData.xml"))
            {
                errorMsg = "未找到标准数据库文件";
                return false;
            }
            // The comparison yields text. Null, empty or whitespace counts as success, and any
            // other text is handed back through errorMsg as the reason.
            var result = dataComparison.DataComparisonByTable(false);
            if (string.IsNullOrWhiteSpace(result))
            {
                return true;
            }else
            {
                errorMsg = result;
                return false;
            }
        }

        /// <summary>
        /// Downloads the file named from the server URL, "/ClientFile/StandardData", the local
        /// version and ".xml" into the temp folder, then copies it to patches/StandardData.xml. It
        /// returns false when the download fails and otherwise returns the copy's result.
        /// </summary>
        protected bool UpdateStandardData()
        {
            Boolean result = false;
            //向web请求标准数据库
            string saveTempXml = System.IO.Path.GetTempPath() + "StandardData.xml";
            string downError;
            string downUrl = Settings.ServerUrl + "/ClientFile/StandardData" + CommonTool.GetLocalVersion() + ".xml";
            if (FileProcessor.DownLoadFile(saveTempXml, downUrl, null, out downError))
            {
                result = FileProcessor.CopyFile(saveTempXml, Settings.ApplicationRootPath + "patches" + System.IO.Path.DirectorySeparatorChar + "StandardData.xml");
            }
            return result;
        }

        /// <summary>
        /// Opens and closes a SQLite connection only to see whether one can be made, using
        /// SqlLiteHelper whatever UsingSqlServer says. Failures are logged and are not reported to
        /// the caller.
        /// </summary>
        public void TestConnectToDb()
        {
            IDbConnection conn = null;
            try
            {
                conn = SqlLiteHelper.GetConnection();
            }
            catch (Exception ex)
            {
                Log.WriteLog("JavaScriptInterop testConnectToDb():\r\n" + ex.ToString());
            }
            finally
            {
                if (!Object.Equals(null, conn))
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Queries the backend named by the argument rather than the one in the setting, and
        /// returns the first result table as JSON. It returns "" when the query fails or yields no
        /// table. The connection comes straight from the helper but is released through
        /// CloseConnection, which may queue it for GetConnection when it matches the current
        /// setting.
        /// </summary>
        public string GetDataForLocalSetting(bool isUsingSqlServer, string sql)
        {
            // change sql
            string res = "";
            ChangeSql(isUsingSqlServer, ref sql);
            // The lock object is chosen by the current setting, not by isUsingSqlServer, so a SQL
            // Server query here is still serialised with SQLite work while the setting says
            // SQLite.
            lock (GetLockedDataObject())
            {
                IDbConnection conn = null;
                IDbCommand cmd = null;
                IDataAdapter apter = null;
                try
                {
                    if (!isUsingSqlServer)
                    {
                        conn = SqlLiteHelper.GetConnection();
                    }
                    else
                    {
                        conn = MSSqlHelper.GetConnection();
                    }
                    cmd = conn.CreateCommand();
                    cmd.CommandText = sql;
                    DataSet ds = new DataSet();
                    DateTime myTime = DateTime.Now;
                    apter = CreateDataAdapter(isUsingSqlServer, cmd);
                    apter.Fill(ds);
                    if (ds.Tables.Count > 0)
                    {
                        res = DateTableToJson(ds.Tables[0]);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLog("JavaScriptop getDataForLocalSetting()\t\n" + ex.ToString());
                }
                finally
                {
                    DisposeAdapter(apter); ;
                    if (!object.Equals(null, cmd))
                    {
                        cmd.Dispose();
                    }
                    CloseConnection(conn);
                }
            }

            return res;
        }

        /// <summary>
        /// 判断表是否存在
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public bool ExistTable(string tableName)
        {
            // Single quotes are doubled so the name can sit inside a string literal; for SQL
            // Server closing brackets are doubled as well, for the bracketed identifier. Example:
            // a'b]c gives name='a''b]c' for SQLite and OBJECT_ID(N'[a''b]]c]') for SQL Server.
            var safeName = (tableName ?? "").Replace("'", "''");
            var strSql = "SELECT count(*) C FROM sqlite_master WHERE type='table' AND name='" + safeName + "'";
            if (UsingSqlServer)
            {
                strSql = "SELECT count(*) FROM dbo.sysobjects WHERE id = OBJECT_ID(N'[" + safeName.Replace("]", "]]") + "]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1";
            }

            // ExecuteScalar returns null when the query fails, and Convert.ToInt32(null) is 0, so
            // an error reads as a missing table. The call goes through Instance rather than this.
            var res = Convert.ToInt32(Instance.ExecuteScalar(strSql)) > 0;

            return res;

        }

        #region 处理数据库错误

        /// <summary>
        /// 处理数据库错误
        /// </summary>
        /// <param name="ex"></param>
        public static void HandleError(Exception ex)
        {
            // Acts only on SQLiteException, so anything else, SqlException included, returns at
            // once. The flag checked and set under lockErrorObj lets one call at a time get past
            // this point; later errors return early until a branch below clears the flag.
            var exception = ex as SQLiteException;
            if (exception == null) return;
            lock (lockErrorObj)
            {
                if (_isHandlingError)
                {
                    return;
                }

                _isHandlingError = true;
            }

            // Only messages containing "malformed" lead to the event; any other SQLite error just
            // clears the flag.
            if (exception.Message.Contains("malformed"))
            {
                // Alerts at most once per calendar day. If the stored alert date is before today,
                // the send runs on a background task; otherwise the event is raised at once.
                // Example: with alertTime two days back the task runs, and after a successful send
                // a second malformed error on the same day takes the direct branch.
                if (alertTime.Date.CompareTo(DateTime.Today) < 0)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // alertTime, the flag and the stored "AlertTime" parameter are updated
                        // only when the send reports success. The event is raised after the
                        // attempt in either case, on the task's thread.
                        if (SendSms("数据库已损坏，门店号：" + UserManager.CurrentStoreID.ToString()).CompleteSuccess)
                        {
                            alertTime = DateTime.Now;
                            _isHandlingError = false;
                            Settings.SetLocalParam("AlertTime", alertTime.ToString("yyyy-MM-dd"));
                        }
                        RaiseDataBaseError();
                    });
                }
                else
                {
                    RaiseDataBaseError();
                    _isHandlingError = false;
                }
            }
            else
            {
                _isHandlingError = false;
            }
        }
        public static HandleResult SendSms(string content)
        {
            return new HandleResult() { ResultCode = 0 };
        }
        #endregion

        #region 执行数据库操作

        /// <summary>
        /// 执行SQL语句(insert、update、delete)
        /// </summary>
        /// <param name="strSql"></param>
        /// <returns></returns>
        public bool ExecuteNonQuery(string strSql)
        {
            // Runs one statement on a pooled connection and reports success as a boolean. Any
            // exception, including the one the inner overload rethrows, is logged, passed to
            // HandleError and turned into false. The command is disposed and the connection handed
            // back to CloseConnection in every case.
            var beginTime = DateTime.Now;
            lock (GetLockedDataObject())
            {
                // beginTime was taken before entering the lock, so this measures the wait for it
                // and logs waits over 500 ms.
                JudgelockTime("ExecuteNonQuery", beginTime);
                IDbConnection conn = null;
                IDbCommand cmd = null;
                try
                {
                    conn = this.GetConnection();
                    cmd = conn.CreateCommand();
                    return ExecuteNonQuery(cmd, strSql);
                }
                catch (Exception ex)
                {
                    Log.WriteLog("execute(string strSql):strSql:" + strSql + "\r\n" + ex.ToString());
                    HandleError(ex);
                    return false;
                }
                finally
                {
                    if (!Object.Equals(null, cmd))
                    {
                        cmd.Dispose();
                    }
                    CloseConnection(conn);
                }
            }

        }

        /// <summary>
        /// Runs a statement on a command the caller owns, for example one bound to a transaction,
        /// after ChangeSql. It returns true on success and false after logging on failure.
        /// </summary>
        public bool ExecuteNonQuery(IDbCommand cmd, string strSql)
        {
            try
            {
                ChangeSql(ref strSql);
                cmd.CommandText = strSql;
                var beginTime = DateTime.Now;
                cmd.ExecuteNonQuery();
                JudgeExecuteTime("ExecuteNonQuery", beginTime, new string[] { strSql });
                return true;
            }
            catch (SqlException ex)
            {
                // A SqlException with Number 1205 and Class 13 is rethrown rather than swallowed,
                // so the caller sees it; in the batch wrappers their catch then rolls the
                // transaction back. Other SqlExceptions are only logged and do not reach
                // HandleError, which would ignore them anyway because it handles only SQLite
                // errors.
                if (ex.Number == 1205 && (int)ex.Class == 13)
                {
                    throw ex;
                }
                else
                {
                    Log.WriteLog("DataManager execute(IDbCommand cmd, string strSql):strSql:" + strSql + "\r\n" + ex.ToString());
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("DataManager execute(IDbCommand cmd, string strSql):strSql:" + strSql + "\r\n" + ex.ToString());
                HandleError(ex);
                return false;
            }
        }

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="strSql"></param>
        /// <returns></returns>
        public int ExecuteNonQueryWithInfluenceNumber(string strSql)
        {
            // Same flow as ExecuteNonQuery(string), but it returns the affected row count, or -1
            // when anything fails.
            lock (GetLockedDataObject())
            {
                IDbConnection conn = null;
                IDbCommand cmd = null;
                try
                {
                    conn = this.GetConnection();
                    cmd = conn.CreateCommand();
                    return ExecuteNonQueryWithInfluenceNumber(cmd, strSql);
                }
                catch (Exception ex)
                {
                    Log.WriteLog("JavaScriptInterop execute(string strSql):strSql:" + strSql + "\r\n" + ex.ToString());
                    HandleError(ex);
                    return -1;
                }
                finally
                {
                    if (!Object.Equals(null, cmd))
                    {
                        cmd.Dispose();
                    }
                    CloseConnection(conn);
                }
            }
        }

        public int ExecuteNonQueryWithInfluenceNumber(IDbCommand cmd, string strSql)
        {
            var influenceNumber = 0;
            try
            {
                ChangeSql(ref strSql);
                cmd.CommandText = strSql;
                var beginTime = DateTime.Now;
                // For statements other than INSERT, UPDATE or DELETE, ADO.NET providers may return
                // -1 here, the same value this method uses for failure.
                influenceNumber = cmd.ExecuteNonQuery();
                JudgeExecuteTime("ExecuteNonQuery", beginTime, new string[] { strSql });
                return influenceNumber;
            }
            catch (SqlException Epp)
            {
                if (Epp.Number == 1205 && (int)Epp.Class == 13)
                {
                    throw Epp;
                }
                else
                {
                    Log.WriteLog("DataManager execute(IDbCommand cmd, string strSql):strSql:" + strSql + "\r\n" + Epp.ToString());
                    return -1;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("DataManager execute(IDbCommand cmd, string strSql):strSql:" + strSql + "\r\n" + ex.ToString());
                HandleError(ex);
                return -1;
            }
        }

        public bool ExecuteNonQuery(string strSql, dynamic args)
        {
            var beginTime = DateTime.Now;
            lock (GetLockedDataObject())
            {
                JudgelockTime("ExecuteNonQuery", beginTime);
                IDbConnection conn = null;
                IDbCommand cmd = null;
                try
                {
                    ChangeSql(ref strSql);
                    conn = GetConnection();
                    cmd = conn.CreateCommand();
                    //变量检查
                    if (!Object.Equals(args, null) && !Object.Equals(DBNull.Value, args))
                    {
                        // Splitting on '?' must give exactly one more part than there are
                        // arguments; otherwise false is returned and nothing runs. Every '?'
                        // counts, including one inside a quoted literal. Example: "UPDATE t SET
                        // a=? WHERE id=?" with [5, 7] splits into three parts, which become
                        // "UPDATE t SET a=@P0", " WHERE id=@P1" and "", joined with spaces into
                        // "UPDATE t SET a=@P0  WHERE id=@P1 ".
                        var sqlParts = strSql.Split('?');
                        if (sqlParts.Length != args.Length + 1)
                        {
                            return false;
                        }
                        //代入变量
                        for (var i = 0; i < args.Length; i++)
                        {
                            // The name is appended to part i, so the i-th '?' position receives
                            // @Pi and the last part receives none.
                            sqlParts[i] = sqlParts[i] + "@P" + i;
                            var para = cmd.CreateParameter();
                            para.ParameterName = "@P" + i;
                            para.Value = args[i];
                            cmd.Parameters.Add(para);
                        }
                        cmd.CommandText = string.Join(" ", sqlParts);
                    }
                    else
                    {
                        cmd.CommandText = strSql;
                    }
                    // beginTime is reset so the slow-execution log measures only the statement and
                    // not the lock wait.
                    beginTime = DateTime.Now;
                    cmd.ExecuteNonQuery();
                    JudgeExecuteTime("ExecuteNonQuery", beginTime, new string[] { strSql });
                    return true;
                }
                catch (Exception ex)
                {
                    Log.WriteLog("DataManager ExecuteNonQuery(string strSql, dynamic args):" + ex.ToString());
                    HandleError(ex);
                    return false;
                }
                finally
                {
                    if (!Object.Equals(null, cmd))
                    {
                        cmd.Dispose();
                    }
                    CloseConnection(conn);
                }
            }
        }

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="strSqls"></param>
        public bool ExecuteBatch(dynamic strSqls)
        {
            // Runs a sequence of statements in one transaction, committing when every statement
            // succeeded and rolling back otherwise. It locks with GetLockedTransObject, the shared
            // static object for both backends, so batches are serialised with one another even
            // under SQL Server. strSqls must be enumerable, with items convertible to string.
            var beginTime = DateTime.Now;
            lock (GetLockedTransObject())
            {

                JudgelockTime("executeBatch", beginTime);
                beginTime = DateTime.Now;
                IDbConnection conn = null;
                IDbCommand cmd = null;
                IDbTransaction transaction = null;
                try
                {
                    conn = GetConnection();
                    transaction = conn.BeginTransaction();
                    cmd = conn.CreateCommand();
                    cmd.Transaction = transaction;
                    // fff is false when a statement failed. The inner overload stops at that
                    // statement, so the rollback undoes the statements before it.
                    bool fff = ExecuteBatch(cmd, strSqls);
                    if (fff)
                    {
                        transaction.Commit();
                    }
                    else
                    {
                        transaction.Rollback();
                    }
                    JudgeExecuteTime("executeBatch", beginTime, strSqls);
                    return fff;
                }
                catch (Exception ex)
                {
                    // Reached when BeginTransaction fails or the inner overload rethrows; a
                    // transaction that was begun is rolled back before logging.
                    if (!Object.Equals(null, transaction))
                    {
                        transaction.Rollback();
                    }
                    Log.WriteLog("DataManager executeBatch(dynamic strSqls):" + ex.ToString());
                    HandleError(ex);
                    return false;
                }
                finally
                {
                    if (!Object.Equals(null, cmd))
                    {
                        cmd.Dispose();
                    }
                    CloseConnection(conn);
                }
            }
        }



        /// <summary>
        /// Executes each statement in order on the given command, rewriting each with ChangeSql
        /// first. Parameters are cleared once up front so none left from earlier use are sent. On
        /// failure strSql still holds the failing statement, which the log records. An empty
        /// sequence returns true.
        /// </summary>
        public bool ExecuteBatch(IDbCommand cmd, dynamic strSqls)
        {
            var strSql = "";
            try
            {
                cmd.Parameters.Clear();
                foreach (dynamic str in strSqls)
                {
                    strSql = str;
                    ChangeSql(ref strSql);
                    cmd.CommandText = strSql;
                    cmd.ExecuteNonQuery();
                }

                return true;
            }
            catch (SqlException Epp)
            {
                if (Epp.Number == 1205 && (int)Epp.Class == 13)
                {
                    throw Epp;
                }
                else
                {
                    Log.WriteLog("DataManager executeBatch(IDbCommand cmd, dynamic strSqls):" + Epp.ToString() + "\r\n" + strSql);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("DataManager executeBatch(IDbCommand cmd, dynamic strSqls):" + ex.ToString() + "\r\n" + strSql);
                HandleError(ex);
                return false;
            }
        }

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="strSqls"></param>
        public int ExecuteBatchWithInfluenceNumber(dynamic strSqls)
        {
            // Transactional batch that returns the total number of affected rows. It commits only
            // when the total is above zero, so a batch whose statements all succeed but touch no
            // rows is rolled back and returns 0, the same value as a failure. Example: statements
            // affecting 2 and 0 rows give 2, and the transaction commits.
            var beginTime = DateTime.Now;
            var fff = 0;
            lock (GetLockedTransObject())
            {
                JudgelockTime("executeBatch", beginTime);
                beginTime = DateTime.Now;
                IDbConnection conn = null;
                IDbCommand cmd = null;
                IDbTransaction transaction = null;
                try
                {
                    conn = GetConnection();
                    transaction = conn.BeginTransaction();
                    cmd = conn.CreateCommand();
                    cmd.Transaction = transaction;
                    fff = ExecuteBatchWithInfluenceNumber(cmd, strSqls);
                    if (fff > 0)
                    {
                        transaction.Commit();
                    }
                    else
                    {
                        transaction.Rollback();
                    }
                    JudgeExecuteTime("executeBatch", beginTime, strSqls);
                    return fff;
                }
                catch (Exception ex)
                {
                    RollbackTrans(transaction);
                    Log.WriteLog("DataManager executeBatch(dynamic strSqls):" + ex.ToString());
                    HandleError(ex);
                    return 0;
                }
                finally
                {
                    if (!Object.Equals(null, cmd))
                    {
                        cmd.Dispose();
                    }
                    CloseConnection(conn);
                }
            }
        }


        /// <summary>
        /// Sums the row counts across the statements. When one statement fails it returns 0 after
        /// logging and drops the partial sum.
        /// </summary>
        public int ExecuteBatchWithInfluenceNumber(IDbCommand cmd, dynamic strSqls)
        {
            var strSql = "";
            try
            {
                int flag = 0;
                cmd.Parameters.Clear();
                foreach (dynamic str in strSqls)
                {
                    strSql = str;
                    ChangeSql(ref strSql);
                    cmd.CommandText = strSql;
                    flag += cmd.ExecuteNonQuery();
                }
                return flag;
            }
            catch (SqlException Epp)
            {
                if (Epp.Number == 1205 && (int)Epp.Class == 13)
                {
                    throw Epp;
                }
                else
                {
                    Log.WriteLog("DataManager executeBatch(IDbCommand cmd, dynamic strSqls):" + Epp.ToString() + "\r\n" + strSql);
                    return 0;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("DataManager executeBatch(IDbCommand cmd, dynamic strSqls):" + ex.ToString() + "\r\n" + strSql);
                HandleError(ex);
                return 0;
            }
        }



        /// <summary>
        /// 执行SQL语句(select * from tabName)，并返回json
        /// </summary>
        /// <param name="strSql"></param>
        /// <returns></returns>
        public string ExecuteQuery(string strSql, dynamic args = null)
        {
            // Returns "" when ExecuteQueryReturnTable gives null, which covers both failures and a
            // placeholder-count mismatch; an empty result set still serialises as a table.
            System.Data.DataTable tb = ExecuteQueryReturnTable(strSql, args);
            if (tb != null)
            {
                return DateTableToJson(tb);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 执行SQL语句(select * from tabName)，并返回实体列表
        /// </summary>
        /// <param name="strSql"></param>
        /// <returns></returns>
        public List<T> ExecuteQuery<T>(string strSql, dynamic args)
        {
            // Maps the result table onto T through SqlLiteHelper; the table is handed on even when
            // it is null after a failure.
            var tb = ExecuteQueryReturnTable(strSql, args);
            return SqlLiteHelper.DateTableToEntityList<T>(tb);
        }

        /// <summary>
        /// 执行SQL语句，并返回指定类型的实体列表
        /// </summary>
        /// <param name="strSql"></param>
        /// <param name="args"></param>
        /// <param name="entityType"></param>
        /// <returns></returns>
        public System.Collections.IList ExecuteQuery(string strSql, dynamic args, Type entityType)
        {
            var tb = ExecuteQueryReturnTable(strSql, args);
            // Same as the generic overload, but the element type is chosen at run time by
            // entityType.
            return SqlLiteHelper.DateTableToEntityList(tb, entityType);
        }

        /// <summary>
        /// 执行SQL语句(select * from tabName)，并返回DataTable
        /// </summary>
        /// <param name="strSql"></param>
        /// <returns></returns>
        public DataTable ExecuteQueryReturnTable(string strSql, dynamic args = null)
        {
            // Locks, borrows a pooled connection and runs the query through ExecuteQuery(cmd,
            // ...), returning its table or null. This method's catch sees failures in getting the
            // connection or command and the SqlException that the inner method rethrows.
            var beginTime = DateTime.Now;
            lock (GetLockedDataObject())
            {
                JudgelockTime("executeQueryReturnTable", beginTime);
                IDbConnection conn = null;
                IDbCommand cmd = null;
                try
                {
                    conn = GetConnection();
                    cmd = conn.CreateCommand();
                    return ExecuteQuery(cmd, strSql, args);
                }
                catch (Exception ex)
                {
                    Log.WriteLog("DataManager executeQueryReturnTable(string strSql, dynamic args):strSql:" + strSql + "\r\n" + ex.ToString());
                    HandleError(ex);
                    return null;
                }
                finally
                {
                    if (!Object.Equals(null, cmd))
                    {
                        cmd.Dispose();
                    }
                    CloseConnection(conn);
                }
            }
        }

        /// <summary>
        /// 执行SQL语句(select * from tabName)，并返回DataTable
        /// </summary>
        /// <param name="strSql"></param>
        /// <returns></returns>
        public DataTable ExecuteQuery(IDbCommand cmd, string strSql, dynamic args = null)
        {
            // Fills a DataSet through the backend's adapter and returns its first table.
            // Placeholder handling matches ExecuteNonQuery(string, dynamic), and a count mismatch
            // returns null before any SQL runs. Parameters left on a reused command are cleared
            // first.
            IDataAdapter apter = null;
            DataTable dtb;
            try
            {
                ChangeSql(ref strSql);
                cmd.Parameters.Clear();
                //检查变量
                if (!Object.Equals(args, null) && !Object.Equals(DBNull.Value, args))
                {
                    var sqlParts = strSql.Split('?');
                    if (sqlParts.Length != args.Length + 1)
                    {
                        return null;
                    }
                    //代入变量
                    for (var i = 0; i < args.Length; i++)
                    {
                        sqlParts[i] = sqlParts[i] + "@P" + i;
                        var para = cmd.CreateParameter();
                        para.ParameterName = "@P" + i;
                        para.Value = args[i];
                        cmd.Parameters.Add(para);
                    }
                    cmd.CommandText = string.Join(" ", sqlParts);
                }
                else
                {
                    cmd.CommandText = strSql;
                }
                DataSet ds = new DataSet();
                DateTime beginTime = DateTime.Now;
                apter = CreateDataAdapter(cmd);
                apter.Fill(ds);
                JudgeExecuteTime("executeQuery", beginTime, new string[] { strSql });

                // A statement that produces no result set leaves the DataSet without tables, so
                // this index throws and the general catch below returns null.
                dtb = ds.Tables[0];
            }
            catch (SqlException Epp)
            {
                // Same rethrow rule as in ExecuteNonQuery(IDbCommand, string); other SqlExceptions
                // are logged, passed to HandleError and give null.
                if (Epp.Number == 1205 && (int)Epp.Class == 13)
                {
                    throw Epp;
                }
                else
                {
                    Log.WriteLog("DataManager executeQuery(IDbCommand cmd, string strSql, dynamic args):" + Epp.ToString() + "\r\n" + strSql);
                    //返回table
                    HandleError(Epp);
                    dtb = null;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("DataManager executeQuery(IDbCommand cmd, string strSql, dynamic args):" + ex.ToString() + "\r\n" + strSql);
                //返回table
                dtb = null;
            }
            finally
            {
                DisposeAdapter(apter);
            }
            return dtb;
        }

        /// <summary>
        /// 执行SQL语句(select top 1 from tabName)，并返回首值
        /// </summary>
        /// <param name="strSql"></param>
        /// <returns></returns>
        public object ExecuteScalar(string strSql)
        {
            // Returns the first column of the first row. A query with no rows gives null, a SQL
            // NULL value comes back as DBNull.Value, and a failure leaves the result null after
            // logging.
            object resultFirstValue = null;
            var beginTime = DateTime.Now;
            lock (GetLockedDataObject())
            {
                JudgelockTime("executeScalar", beginTime);
                IDbConnection conn = null;
                IDbCommand cmd = null;
                try
                {
                    ChangeSql(ref strSql);
                    conn = GetConnection();
                    cmd = conn.CreateCommand();
                    cmd.CommandText = strSql;
                    beginTime = DateTime.Now;
                    resultFirstValue = cmd.ExecuteScalar();
                    JudgeExecuteTime("executeScalar", beginTime, new string[] { strSql });
                }
                catch (Exception ex)
                {
                    Log.WriteLog("DataManager executeScalar(string strSql):strSql:" + strSql + "\r\n" + ex.ToString());
                    HandleError(ex);
                }
                finally
                {
                    if (!Object.Equals(null, cmd))
                    {
                        cmd.Dispose();
                    }
                    CloseConnection(conn);
                }
            }
            return resultFirstValue;
        }

        /// <summary>
        /// 执行SQL语句(select top 1 from tabName)，并返回首值
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="strSql"></param>
        /// <returns></returns>
        public object ExecuteScalar(IDbCommand cmd, string strSql)
        {
            // Runs on the caller's command without taking a lock, so the caller serialises access.
            // It returns null after logging on failure, except for the rethrown SqlException.
            object first = null;
            var beginTime = DateTime.Now;
            JudgelockTime("ExecuteScalar", beginTime);

            try
            {
                ChangeSql(ref strSql);

                cmd.CommandText = strSql;
                beginTime = DateTime.Now;
                first = cmd.ExecuteScalar();
                JudgeExecuteTime("ExecuteScalar", beginTime, new string[] { strSql });
            }
            catch (SqlException Epp)
            {
                if (Epp.Number == 1205 && (int)Epp.Class == 13)
                {
                    throw Epp;
                }
                else
                {
                    Log.WriteLog("DataManager ExecuteScalar(IDbCommand cmd,string strSql):strSql:" + strSql + "\r\n" + Epp.ToString());
                    HandleError(Epp);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("DataManager ExecuteScalar(IDbCommand cmd,string strSql):strSql:" + strSql + "\r\n" + ex.ToString());
            }
            return first;
        }

        /// <summary>
        /// 逐条插入记录
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="tableName"></param>
        /// <param name="JsonData"></param>
        public void InsertTable(IDbCommand cmd, string tableName, dynamic JsonData)
        {

            // Inserts each element of JsonData, an array-like value with Length and an indexer, by
            // turning it into JSON text with ToString. Exceptions from InsertSingleRecord
            // propagate, so the loop stops at the first failing row; rows inserted before it
            // remain unless a surrounding transaction is rolled back.
            for (var i = 0; i < JsonData.Length; i++)
            {
                InsertSingleRecord(cmd, tableName, JsonData[i].ToString());
            }
        }
        #endregion

        public void InsertSingleRecord(IDbCommand cmd, string tableName, string JsonData)
        {
            // Clears parameters from the previous row, because one command is reused for every row
            // of a table and across tables.
            cmd.Parameters.Clear();
            var js = JsonTool.ToDictionary(JsonData);
            var insertFields = "INSERT INTO " + tableName + "(";
            var insertValues = "VALUES(";
            foreach (var field in js.Keys)
            {
                if (!Object.Equals(null, js[field]))
                {
                    insertFields += field + ",";
                    insertValues += "@" + field + ",";
                    var para = cmd.CreateParameter();
                    para.ParameterName = "@" + field;
                    if (js[field] is DateTime)
                    {
                        para.Value = Convert.ToDateTime(js[field]).ToString("yyyy-MM-ddTHH:mm:ss");
                    }
                    else
                    {
                        para.Value = js[field];
                    }
                    cmd.Parameters.Add(para);
                }
            }
            // Drops the trailing comma from each list. With no non-null fields there is no comma,
            // so the opening parenthesis is cut instead, and the resulting text, such as "INSERT
            // INTO T) VALUES)", is rejected when it runs.
            insertFields = insertFields.Substring(0, insertFields.Length - 1);
            insertValues = insertValues.Substring(0, insertValues.Length - 1);
            cmd.CommandText = insertFields + ") " + insertValues + ")";
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Log.WriteLog("DataManager insertSingleRecord():\r\n" + "sql:" + insertFields + ") " + insertValues + ")\r\n" + ex.ToString());
                HandleError(ex);
                // After logging and HandleError the exception is rethrown, so InsertTable stops
                // and the caller's catch or rollback runs.
                throw ex;
            }
        }

        #region 插入记录


        /// <summary>
        /// 插入一张表的记录
        /// </summary>
        /// <param name="tableName"></param>
        public bool Insert(string tableName, dynamic JsonData)
        {
            // Inserts all rows for one table without a transaction: on failure the rows already
            // inserted stay, and false is returned. JsonData also goes to the slow-execution log,
            // which enumerates it and converts each item to string when the insert took over 500
            // ms.
            var beginTime = DateTime.Now;
            lock (GetLockedDataObject())
            {
                JudgelockTime("insert", beginTime);
                beginTime = DateTime.Now;
                IDbConnection conn = null;
                IDbCommand command = null;
                try
                {
                    conn = this.GetConnection();
                    command = conn.CreateCommand();
                    InsertTable(command, tableName, JsonData);
                    JudgeExecuteTime("insert", beginTime, JsonData);
                    return true;
                }
                catch (Exception ex)
                {
                    Log.WriteLog("DataManager insert(string tableName, dynamic JsonData):tableName:" + tableName + "\r\n" + ex.ToString());
                    HandleError(ex);
                    return false;
                }
                finally
                {
                    if (!Object.Equals(null, command))
                    {
                        command.Dispose();
                    }
                    CloseConnection(conn);
                }
            }
        }

        /// <summary>
        /// 插入两张表的记录
        /// </summary>
        public bool InsertBatch(string tableName1, dynamic JsonData1, string tableName2, dynamic JsonData2)
        {
            // Forwards to the two-table Insert, which runs both tables inside one transaction.
            return Insert(tableName1, JsonData1, tableName2, JsonData2);
        }

        /// <summary>
        /// 在一个事务中插入多张表的记录
        /// </summary>
        /// <param name="jsonDatas"></param>
        public bool insertEntities(dynamic jsonDatas)
        {
            // Inserts rows for any number of tables in one transaction. Each item is either a
            // Dictionary<string, dynamic> or text that converts to one, holding "TableName" and
            // "Entities"; Entities may be an object[] or a JArray. An empty input returns true
            // without locking. A missing key or an empty entity list throws, and everything is
            // rolled back.
            if (jsonDatas.Length <= 0) { return true; }
            var beginTime = DateTime.Now;
            lock (GetLockedTransObject())
            {
                JudgelockTime("insert", beginTime);
                beginTime = DateTime.Now;
                IDbConnection conn = null;
                IDbTransaction transaction = null;
                try
                {
                    conn = this.GetConnection();
                    transaction = conn.BeginTransaction();
                    var command = conn.CreateCommand();
                    command.Transaction = transaction;
                    int i = 0;
                    while (i < jsonDatas.Length)
                    {
                        Dictionary<string, dynamic> datadictionary = jsonDatas[i] as Dictionary<string, dynamic>;
                        if (Object.Equals(null, datadictionary))
                        {
                            datadictionary = JsonTool.ToDictionary(jsonDatas[i].ToString());
                        }
                        string tableName = datadictionary["TableName"].ToString();
                        object[] entities = datadictionary["Entities"] as object[];
                        // A JArray is not an object[], so the as-cast above gives null. Each
                        // token's ToString is its JSON text, which InsertSingleRecord parses
                        // again.
                        if (Object.Equals(null, entities) && datadictionary["Entities"] is JArray)
                        {
                            List<string> l = new List<string>();
                            foreach (JToken jt1 in (JArray)datadictionary["Entities"])
                            {
                                l.Add(jt1.ToString());
                            }
                            entities = l.ToArray();
                        }
                        if (Object.Equals(null, entities) || entities.Length == 0)
                        {
                            throw new Exception("非法数据");
                        }

                        InsertTable(command, tableName, entities);
                        i++;
                    }
                    transaction.Commit();
                    JudgeExecuteTime("insertEntities", beginTime, new string[0]);
                    return true;
                }
                catch (Exception ex)
                {
                    RollbackTrans(transaction);
                    Log.WriteLog("DataManager insertEntities(dynamic JsonData):JsonData:" + jsonDatas + "\r\n" + ex.ToString());
                    HandleError(ex);
                    return false;
                }
                finally
                {
                    CloseConnection(conn);
                }
            }
        }
        /// <summary>
        /// 插入两张表的记录
        /// </summary>
        public bool Insert(string tableName1, dynamic JsonData1, string tableName2, dynamic JsonData2)
        {
            // Inserts both tables' rows in one transaction. The inner overload reports failure by
            // returning false, which triggers the rollback here; exceptions raised outside it roll
            // back in the catch.
            var beginTime = DateTime.Now;
            lock (GetLockedTransObject())
            {
                JudgelockTime("insert", beginTime);
                beginTime = DateTime.Now;
                IDbConnection conn = null;
                IDbTransaction transaction = null;
                IDbCommand cmd = null;
                try
                {
                    conn = this.GetConnection();
                    transaction = conn.BeginTransaction();
                    cmd = conn.CreateCommand();
                    cmd.Transaction = transaction;
                    if (!Insert(cmd, tableName1, JsonData1, tableName2, JsonData2))
                    {
                        transaction.Rollback();
                        return false;
                    }
                    transaction.Commit();
                    JudgeExecuteTime("insertSingleRecord", beginTime, new string[0]);
                    return true;
                }
                catch (Exception ex)
                {
                    RollbackTrans(transaction);
                    Log.WriteLog("DataManager insert(string tableName1, dynamic JsonData1, string tableName2, dynamic JsonData2):tableName1:" + tableName1 + " JsonData1:" + JsonData1 + " tableName2:" + tableName2 + " JsonData2:" + JsonData2 + "\r\n" + ex.ToString());
                    HandleError(ex);
                    return false;
                }
                finally
                {
                    if (!Object.Equals(null, cmd))
                    {
                        cmd.Dispose();
                    }
                    CloseConnection(conn);
                }
            }

        }

        /// <summary>
        /// 插入两张表的记录
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="tableName1"></param>
        /// <param name="JsonData1"></param>
        /// <param name="tableName2"></param>
        /// <param name="JsonData2"></param>
        /// <returns></returns>
        public bool Insert(IDbCommand cmd, string tableName1, dynamic JsonData1, string tableName2, dynamic JsonData2)
        {
            // Inserts the first table's rows, then the second's, on a command the caller has bound
            // to a transaction. Any failure is logged and reported as false. HandleError is not
            // called here, though InsertSingleRecord has already called it for insert failures.
            try
            {
                InsertTable(cmd, tableName1, JsonData1);
                InsertTable(cmd, tableName2, JsonData2);
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLog("DataManager insert(IDbCommand cmd, string tableName1, dynamic JsonData1, string tableName2, dynamic JsonData2):tableName1:" + tableName1 + " tableName2:" + tableName2 + "\r\n" + ex.ToString());
                return false;
            }
        }
        #endregion

        #region 更新记录
        /// <summary>
        /// 更新记录
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="tableName"></param>
        /// <param name="JsonData"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public int Update(IDbCommand cmd, string tableName, string JsonData, string @where)
        {
            // Builds "UPDATE table SET f=@f,..." from the non-null JSON fields and appends where
            // as given. Example: {"Name":"x","Qty":null} with where "Id=3" on T gives "UPDATE T
            // SET Name=@Name WHERE Id=3". Because null fields are skipped, this method cannot set
            // a column to NULL. No ChangeSql rewriting is applied. It returns the affected row
            // count, or 0 on failure.
            var strSql = "";
            try
            {
                var js = JsonTool.Deserialize<Dictionary<String, Object>>(JsonData);
                strSql = "UPDATE " + tableName + " SET ";
                foreach (var field in js.Keys)
                {
                    if (!Object.Equals(null, js[field]))
                    {
                        strSql += field + "=@" + field + ",";
                        var para = cmd.CreateParameter();
                        para.ParameterName = "@" + field;
                        if (js[field] is DateTime)
                        {
                            para.Value = Convert.ToDateTime(js[field]).ToString("yyyy-MM-ddTHH:mm:ss");
                        }
                        else
                        {
                            para.Value = js[field];
                        }
                        cmd.Parameters.Add(para);
                    }
                }
                // Removes the trailing comma. With no non-null fields the last character of "SET "
                // is a space, so the text becomes "UPDATE T SET WHERE ...", which fails when it
                // runs and gives 0.
                strSql = strSql.Substring(0, strSql.Length - 1) + " WHERE " + where;
                cmd.CommandText = strSql;

                var beginTime = DateTime.Now;
                var influenceNumber = cmd.ExecuteNonQuery();
                JudgeExecuteTime("update", beginTime, new string[] { JsonData });
                return influenceNumber;
            }
            catch (SqlException Epp)
            {
                if (Epp.Number == 1205 && (int)Epp.Class == 13)
                {
                    throw Epp;
                }
                else
                {
                    Log.WriteLog("DataManager update():tableName:" + tableName + "\r\nsql:" + strSql + "\r\n" + Epp.ToString());
                    return 0;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("DataManager update():tableName:" + tableName + "\r\nsql:" + strSql + "\r\n" + ex.ToString());
                HandleError(ex);
                return 0;
            }
        }

        /// <summary>
        /// 更新记录
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="JsonData"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public int Update(string tableName, string JsonData, string where)
        {
            // Locks, borrows a pooled connection and delegates to Update(cmd, ...). It returns the
            // affected rows, or 0 when the connection or command cannot be obtained.
            var beginTime = DateTime.Now;
            lock (GetLockedDataObject())
            {
                JudgelockTime("update", beginTime);
                IDbConnection conn = null;
                IDbCommand cmd = null;
                try
                {
                    conn = this.GetConnection();
                    cmd = conn.CreateCommand();
                    return Update(cmd, tableName, JsonData, where);
                }
                catch (Exception ex)
                {
                    Log.WriteLog("DataManager update():tableName:" + tableName + "\r\ndata:" + JsonData + "\r\n" + ex.ToString());
                    HandleError(ex);
                    return 0;
                }
                finally
                {
                    if (!Object.Equals(null, cmd))
                    {
                        cmd.Dispose();
                    }
                    CloseConnection(conn);
                }
            }
        }
        #endregion

        #region 删除记录
        /// <summary>
        ///  删除指定表中符合条件的记录
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public int Delete(string tableName, string where)
        {
            // Deletes the rows matching where, which is inserted as given and without ChangeSql.
            // Unlike most wrappers it rethrows after logging and HandleError, so callers must
            // catch. The return value is the affected row count.
            var beginTime = DateTime.Now;
            lock (GetLockedDataObject())
            {
                JudgelockTime("update", beginTime);
                IDbConnection conn = null;
                IDbCommand cmd = null;
                try
                {
                    conn = this.GetConnection();
                    cmd = conn.CreateCommand();
                    cmd.CommandText = "DELETE FROM " + tableName + " WHERE " + where;
                    var beginTime2 = DateTime.Now;
                    var influenceNumber = cmd.ExecuteNonQuery();
                    JudgeExecuteTime("delete", beginTime2, new string[] { tableName + "where" });
                    return influenceNumber;
                }
                catch (Exception ex)
                {
                    Log.WriteLog($"DataManager Delete():tableName:{tableName}  where:{where}\r\n" + ex.ToString());
                    HandleError(ex);
                    throw ex;
                }
                finally
                {
                    if (!Object.Equals(null, cmd))
                    {
                        cmd.Dispose();
                    }
                    CloseConnection(conn);
                }
            }
        }
        #endregion

        #region 返回DataSet、DataTable
        /// <summary>
        /// 执行SQL语句，返回DataSet
        /// </summary>
        /// <param name="strSql"></param>
        /// <returns></returns>
        public DataSet GetDataSet(string strSql)
        {
            // Returns every result set of the statement, not just the first. It takes no lock,
            // rewrites the SQL with ChangeSql and rethrows after logging, so callers must handle
            // failures.
            IDbConnection conn = null;
            IDbCommand cmd = null;
            try
            {
                conn = GetConnection();
                if (object.Equals(null, conn))
                {
                    return null;
                }
                cmd = conn.CreateCommand();
                ChangeSql(ref strSql);
                cmd.CommandText = strSql;
                var ds = new DataSet();
                var beginTime = DateTime.Now;
                var apter = CreateDataAdapter(cmd);
                apter.Fill(ds);
                DisposeAdapter(apter);
                return ds;

            }
            catch (Exception ex)
            {
                Log.WriteLog("DataManager GetDataSet():strSql:" + strSql + "\r\n" + ex.ToString());
                HandleError(ex);
                throw ex;
            }
            finally
            {
                if (!Object.Equals(null, cmd))
                {
                    cmd.Dispose();
                }
                CloseConnection(conn);
            }
        }

        /// <summary>
        /// 获取所有数据库名
        /// </summary>
        /// <param name="strConn"></param>
        /// <returns></returns>
        public static List<string> GetAllDB(string strConn)
        {
            // Opens its own SQL Server connection from the given string, apart from the setting
            // and from the pool, and lists the names in master's database catalogue with dbid
            // above 4, sorted by name. On failure it logs and returns the list as filled so far.
            var lDb = new List<string>();
            IDbConnection conn = null;
            IDbCommand cmd = null;
            try
            {
                conn = new SqlConnection(strConn);
                if (object.Equals(null, conn))
                {
                    return null;
                }
                var strSql = "SELECT name FROM MASTER.DBO.SYSDATABASES WHERE dbid > 4 ORDER BY NAME";
                conn.Open();
                cmd = conn.CreateCommand();
                cmd.CommandText = strSql;
                var ds = new DataSet();
                var beginTime = DateTime.Now;
                IDataAdapter apter = new SqlDataAdapter(cmd as SqlCommand);
                apter.Fill(ds);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    lDb.Add(dr["name"].ToString());
                }
                return lDb;
            }
            catch (Exception ex)
            {
                Log.WriteLog("DataManager GetAllDB():" + ex.ToString());
                HandleError(ex);
                return lDb;
            }
            finally
            {
                //释放资源
                if (!Object.Equals(null, conn))
                {
                    conn.Close();
                }
            }
        }

        #endregion

        #region 事务管理
        /// <summary>
        /// 执行事务
        /// </summary>
        /// <param name="conn"></param>
        public IDbTransaction BeginTrans(IDbConnection conn)
        {
            // Thin wrappers over the ADO.NET transaction calls. The commit and rollback variants
            // do nothing for a null transaction, so catch blocks can call RollbackTrans even when
            // BeginTransaction never ran.
            return conn.BeginTransaction();
        }

        public void CommitTrans(IDbTransaction trans)
        {
            if (!Object.Equals(null, trans))
            {
                trans.Commit();
            }
        }

        public void RollbackTrans(IDbTransaction trans)
        {
            if (!Object.Equals(null, trans))
            {
                trans.Rollback();
            }
        }

        #endregion

        /// <summary>
        /// Under SQLite every caller receives the one static lock object, so single statements are
        /// serialised across threads. Under SQL Server each call returns a new object, so locking
        /// it never blocks, and statements run concurrently, each on its own connection from the
        /// pool.
        /// </summary>
        public static object GetLockedDataObject()
        {

            if (!UsingSqlServer)
            {
                return lockDataObj;
            }
            return new object();
        }

        /// <summary>
        /// Always the same static object whatever the backend, so the transactional methods are
        /// serialised with each other in both modes and, under SQLite, with single statements too.
        /// </summary>
        public static object GetLockedTransObject()
        {

            return lockDataObj;
        }

        public void DisposeAdapter(IDataAdapter adapter)
        {
        }

        /// <summary>
        /// 判断超时
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="beginTime"></param>
        /// <param name="strSqls"></param>
        private void JudgeExecuteTime(string methodName, DateTime beginTime, dynamic strSqls)
        {
            // Logs a slow call when more than 500 ms have passed since beginTime. Example: begin
            // at 0 ms and now at 700 ms; now minus 500 is 200, later than the begin, so it logs.
            // At most 20 items of strSqls are collected, each cast to string, and they are printed
            // only when the joined text is 500 characters or less. The logged connection count is
            // the pool size plus one.
            var time = DateTime.Now;
            time = time.AddMilliseconds(-500);
            if (time.CompareTo(beginTime) > 0)
            {
                string errorInfo = "";
                int c = 1;
                foreach (var line in strSqls)
                {
                    var sql = (string)line;
                    if (c > 20)
                    {
                        break;
                    }
                    errorInfo += "\r\n" + sql;
                    c++;
                }
                Log.WriteLog("连接数：" + (DbConnections.Count + 1).ToString());
                if (errorInfo.Length > 500)
                {
                    Log.WriteLog(methodName + ":用时" + (DateTime.Now - beginTime).TotalMilliseconds.ToString() + "毫秒");
                }
                else
                {
                    Log.WriteLog(methodName + ":用时" + (DateTime.Now - beginTime).TotalMilliseconds.ToString() + "毫秒" + errorInfo);
                }
            }
        }

        /// <summary>
        /// 判断锁定超时
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="beginTime"></param>
        private void JudgelockTime(string methodName, DateTime beginTime)
        {
            // Applies the same rule to the wait for a lock: the wait must exceed 500 ms to be
            // logged.
            var time = DateTime.Now;
            time = time.AddMilliseconds(-500);
            if (time.CompareTo(beginTime) > 0)
            {
                Log.WriteLog(methodName + ":锁定用时" + (DateTime.Now - beginTime).TotalMilliseconds.ToString() + "毫秒");
            }
        }

    }
}
