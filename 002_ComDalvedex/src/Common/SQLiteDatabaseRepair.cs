using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using Com.Dalvedex.Common;
using System.Data.SQLite;

namespace Com.Dalvedex.Common
{
    public static class SQLiteDatabaseRepair
{
    /// <summary>
    /// Both paths are set once by the static constructor below. The backup name carries the date of
    /// first use in the process, so every repair on the same day aims at the same backup file.
    /// </summary>
    static string BackupDbPath;
    static string DbPath;
    static SQLiteDatabaseRepair()
    {
        BackupDbPath = $"{Settings.ApplicationRootPath}dbbak{Path.DirectorySeparatorChar}canyin{DateTime.Now.ToString("yyyyMMdd")}.db";
        DbPath = Settings.ApplicationRootPath + "canyin.db";
    }
    /// <summary>
    /// Optional listener for progress text. Every message is routed through OnChanged, which
    /// prefixes it with a fixed notice line.
    /// </summary>
    public static Action<string> Changed = null;
    /// <summary>
    /// Returns true only when the backup, the new database and the data import all get through. A
    /// failed backup returns false before anything else is touched. An exception from the import is
    /// caught here and reported as a failed repair.
    /// </summary>
    public static bool RepairDatabase()
    {

        bool flag = false;
        Log.WriteLog("开始修复数据库");
        // The damaged file is moved, not copied, to BackupDbPath. From then on the original data
        // is read only from that backup.
        if (!BackupOriginalDatabase())
        {
            Log.WriteLog("修复数据库失败，未能备份数据库");
            OnChanged("数据库备份失败");
            return flag;
        }
        OnChanged("正在自动修复：数据库备份成功");
        // The new database is only reached through DataManager's connection. The backup step has
        // already cleared DbPath first.
        CreateNewDatabase();
        OnChanged("正在自动修复：创建新数据库");
        try
        {
            ImportDataFromOriginalToNewDatabase();
            flag = true;
            Log.WriteLog("修复数据库成功");
            OnChanged("数据库修复成功");
        }
        catch
        {
            Log.WriteLog("修复数据库失败");
            OnChanged("数据库修复失败");
        }
        return flag;
    }
    static void OnChanged(string info)
    {
        if (Changed != null)
            Changed($"因意外关机导致系统无法正常启动！！！\r\n{info}");
    }
    static bool BackupOriginalDatabase()
    {
        return FileProcessor.MoveFile(DbPath, BackupDbPath);
    }

    static void CreateNewDatabase()
    {
        DataManager.Instance.GetConnection();
    }
    static void ImportDataFromOriginalToNewDatabase()
    {
        // Opens the moved backup directly through its own connection, separate from DataManager.
        // This lets rows be read from the old file while inserts go to the new one.
        using (SQLiteConnection backupConn = new SQLiteConnection($"Data Source={BackupDbPath};Version=3;"))
        {
            backupConn.Open();
            List<string> lstSql=new List<string>();
            List<string> tableNames = GetUserTableNames(backupConn);
            // Post-increment makes the first message read 1/N and the last N/N.
            int count = 1;
            foreach (string tableName in tableNames)
            {
                OnChanged($"正在自动修复：生成数据表脚本 {count++}/{tableNames.Count}");
                // A table whose read throws is skipped, and the remaining tables still go on. Its
                // rows are simply missing from the batch.
                try
                {
                    List<string> newSqls = ImportTableDataFromOriginalToNewDatabase(tableName, backupConn);
                    if (newSqls.Count > 0)
                    {
                        lstSql.AddRange(newSqls);
                    }
                }
                catch (Exception)
                {
                }
            }
            OnChanged("正在自动修复：开始执行数据脚本");
            // All INSERT statements collected from every table run in one ExecuteBatch call. A
            // false result becomes an exception, which RepairDatabase turns into a failed repair.
            if(!DataManager.Instance.ExecuteBatch(lstSql))
            {
                OnChanged("正在自动修复：执行数据脚本失败");
                throw new Exception("数据库错误");
            }
            else
            {
                OnChanged("正在自动修复：执行数据脚本成功");
            }
            backupConn.Close();
        }
    }
    static List<string> GetUserTableNames(SQLiteConnection connection)
    {
        List<string> tableNames = new List<string>();
        // Excludes names starting with sqlite_, such as sqlite_sequence, which SQLite maintains
        // itself.
        using (SQLiteCommand command = new SQLiteCommand(
            "SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE'sqlite_%'", connection))
        {
            SQLiteDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                tableNames.Add(reader.GetString(0));
            }
        }
        return tableNames;
    }
    static string QuoteIdentifier(string name)
    {
        // Doubles embedded quotes so any name is usable as an identifier. For example, my"tab
        // becomes "my""tab". Null becomes "".
        return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
    }
    static string GetTableSchema(SQLiteConnection connection, string tableName)
    {
        string schema = "";
        using (SQLiteCommand command = new SQLiteCommand($"PRAGMA table_info({QuoteIdentifier(tableName)})", connection))
        {
            SQLiteDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                int columnId = reader.GetInt32(0);
                string columnName = reader.GetString(1);
                string columnType = reader.GetString(2);
                bool notNull = reader.GetBoolean(3);
                schema += $"{columnId}:{columnName}:{columnType}:{notNull};";
            }
        }
        return schema;
    }

    static void CreateTableInNewDatabase(SQLiteConnection connection, string tableName, string tableSchema)
    {
        string createTableQuery = $"CREATE TABLE IF NOT EXISTS {QuoteIdentifier(tableName)} (";
        // The trailing semicolon yields an empty last element, which the length check skips.
        string[] columns = tableSchema.Split(';');
        for (int i = 0; i < columns.Length; i++)
        {
            if (columns[i].Length > 0)
            {
                string[] columnAttributes = columns[i].Split(':');
                int columnId = int.Parse(columnAttributes[0]);
                string columnName = columnAttributes[1];
                string columnType = columnAttributes[2];
                bool notNull = bool.Parse(columnAttributes[3]);

                createTableQuery += $"{QuoteIdentifier(columnName)} {columnType}";
                if (notNull)
                {
                    createTableQuery += " NOT NULL";
                }
                // Because the last element is that empty one, Length - 2 is the last real column.
                // With three elements, a comma follows index 0 only.
                if (i < columns.Length - 2)
                {
                    createTableQuery += ", ";
                }
            }
        }
        createTableQuery += ")";
        using (SQLiteCommand command = new SQLiteCommand(createTableQuery, connection))
        {
            command.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Builds one literal INSERT per row instead of using parameters. Values are rendered as SQL
    /// text by GetParamStr.
    /// </summary>
    static List<string> ImportTableDataFromOriginalToNewDatabase(string tableName, SQLiteConnection originalConn)
    {
        using (SQLiteCommand command = new SQLiteCommand($"SELECT * FROM {QuoteIdentifier(tableName)}", originalConn))
        {
            SQLiteDataReader reader = command.ExecuteReader();
            List<string> lstSql = new List<string>();
            while (reader.Read())
            {
                string columnnames = $"INSERT INTO {QuoteIdentifier(tableName)}(";
                string datavalues = "VALUES(";
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    //备份没有拷入的就跳过
                    object _val = reader.GetValue(i);
                    // Null columns are left out of both lists, so the new table applies its own
                    // default for them.
                    if (_val == null || _val == DBNull.Value)
                    {
                        continue;
                    }
                    string _param = GetParamStr(_val);
                    columnnames += QuoteIdentifier(reader.GetName(i)) + ",";
                    datavalues += _param + ",";
                }
                // Strips the trailing comma from each list and joins them. The result looks like
                // INSERT INTO "t"("a","b") VALUES('x',1).
                columnnames = columnnames.Remove(columnnames.Length - 1, 1) + ") " + datavalues.Remove(datavalues.Length - 1,1)+")";

                lstSql.Add(columnnames);
            }
            return lstSql;
        }
    }
    /// <summary>
    /// Turns a non-null value into SQL literal text. The checks run in this order: string, bool,
    /// DateTime, byte array, then anything else.
    /// </summary>
    public static string GetParamStr(object value)
    {
        Type _type = value.GetType();

        if (_type.Equals(Type.GetType("System.String", true, true)))
        {
            return "'" + value.ToString().Replace("'", "''") + "'";
        }
        else if (_type.Equals(Type.GetType("System.Boolean", true, true)))
        {
            if (Boolean.Parse(value.ToString()) == false)
            {
                return "0";
            }
            else
            {
                return "1";
            }
        }
        else if (_type.Equals(Type.GetType("System.DateTime", true, true)))
        {
            DateTime _dt = Convert.ToDateTime(value);
            DateTime _date = _dt.Date;
            // A value whose date is 0001-01-01 is treated as empty and written as SQL null,
            // whatever its time part.
            if (_date.CompareTo(DateTime.Parse("0001-01-01").Date) == 0)
            {
                return "null";
            }
            else
            {
                // Writes ISO 8601 text with milliseconds, for example '2020-05-01T08:30:00.000'
                // once quoted.
                return "'" + _dt.ToString("yyyy-MM-ddTHH:mm:ss.fff") + "'";
            }
        }
        else if (value is byte[])
        {
            // Binary data is written as a hex blob literal, e.g. X'0A1B'.
            return "X'" + BitConverter.ToString((byte[])value).Replace("-", "") + "'";
        }
        else
        {
            // Other types, numbers among them, are written unquoted using their ToString text.
            return value.ToString().Replace("'", "''");
        }
    }
    /// <summary>
    /// 检查数据库的完整性。
    /// </summary>
    /// <returns>如果没有损坏，返回True；如果有损坏，返回False。</returns>
    public static HandleResult<bool> CheckDatabaseIntegrity()
    {
        HandleResult<bool> result = new HandleResult<bool>();
        try
        {
            // 执行数据库完整性检查
            object checkResult = DataManager.Instance.ExecuteScalar($"PRAGMA integrity_check;");
            checkResult = checkResult?.ToString() ?? "无法获取完整性检查结果";
            Log.WriteLog("SQLiteDatabaseRepair CheckDatabaseIntegrity():" + checkResult.ToString());
            // Only these two texts mark the file as damaged. Any other message counts as healthy.
            if (checkResult.ToString().Contains("malformed") || checkResult.ToString().Contains("btreeInitPage() returns error code 11"))
            {
                result.Data = false;//数据库损坏
            }
            else
            {
                result.Data = true;//数据库正常
            }
            result.CompleteSuccess = true;
        }
        catch (SQLiteException ex)
        {
            Log.WriteLog("SQLiteDatabaseRepair CheckDatabaseIntegrity():检查数据库完整性时出错\r\n" + ex.ToString());
            // When the check itself throws, the failure is recorded here and Data is not set.
            result.SetFail($"检查数据库完整性时出错: {ex.Message}");
        }
        return result;
    }

    /// <summary>
    /// Returns true only when a repair is needed. The database file must exist, and the integrity
    /// check must both complete and report damage.
    /// </summary>
    public static bool JudgeRepair()
    {
        //先判断数据库文件是否存在
        if (!File.Exists(SqlLiteHelper.DataFile))
        { return false; }
        //再判断数据库文件是否完整
        HandleResult<bool> checkRet = SQLiteDatabaseRepair.CheckDatabaseIntegrity();
        // A check that did not complete gives false, so no repair is attempted on an unknown
        // state.
        return checkRet.CompleteSuccess && !checkRet.Data;
    }
}
}
