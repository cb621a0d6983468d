using Com.Dalvedex.Common;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Com.Dalvedex.Business.Comparison
{
    /// <summary>
    /// SQLite 的结构比对：SQLite 只支持加列，改列长度与约束在 SQLite 中不适用
    /// </summary>
    public class SqliteComparison : IDataComparison
    {
        /// <summary>
        /// 把 SQL Server 的字段类型换成 SQLite 的类型名（SQLite 按类型亲和性存储）
        /// </summary>
        private string GetSqliteType(DataColumns column)
        {
            string type = (column.DataType ?? "").ToLower();
            switch (type)
            {
                case "int": case "bigint": case "smallint": case "tinyint": case "bit":
                    return "INTEGER";
                case "decimal": case "numeric": case "money": case "float": case "real":
                    return "DECIMAL";
                case "datetime": case "datetime2": case "date": case "smalldatetime":
                    return "DATETIME";
                default:
                    return (column.Length == "-1" || string.IsNullOrWhiteSpace(column.Length)) ? "TEXT" : $"VARCHAR({column.Length})";
            }
        }

        public List<string> GetCreateTableSql(string tableName, List<DataColumns> columns)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"CREATE TABLE [{tableName}](");
            sb.Append(string.Join(",", columns.Select(c => $"[{c.ColumnName}] {GetSqliteType(c)} {(c.IsNullable == "1" ? "NULL" : "NOT NULL")}{(string.IsNullOrWhiteSpace(c.DefaultValue) ? "" : " DEFAULT " + c.DefaultValue)}")));
            var keys = columns.Where(c => c.PrimaryKey == "1").Select(c => "[" + c.ColumnName + "]").ToList();
            if (keys.Count > 0)
            {
                sb.Append($",PRIMARY KEY({string.Join(",", keys)})");
            }
            sb.Append(")");
            return new List<string>() { sb.ToString() };
        }

        /// <summary>
        /// SQLite 不能给已有列加默认值约束，返回空语句
        /// </summary>
        public string GetDefaultByColumn(string tableName, string DefaultValue, string ColumnName)
        {
            return "";
        }

        public string GetAddColumnByTable(string tableName, DataColumns column)
        {
            // 非空列没有默认值时按可空加入，已有行才有合法值
            bool notNull = column.IsNullable != "1" && !string.IsNullOrWhiteSpace(column.DefaultValue);
            return $"ALTER TABLE [{tableName}] ADD COLUMN [{column.ColumnName}] {GetSqliteType(column)} {(notNull ? "NOT NULL" : "NULL")}{(string.IsNullOrWhiteSpace(column.DefaultValue) ? "" : " DEFAULT " + column.DefaultValue)}";
        }

        public string GetUpdateLenByColumn(string tableName, DataColumns column, DataColumns oldColumn)
        {
            return "";
        }

        public string GetDelConstraintByTable(string tableName, string ConstraintName)
        {
            return "";
        }

        public string GetAddPrimaryKeyByTable(string tableName, string strPrimaryKey)
        {
            return $"CREATE UNIQUE INDEX IF NOT EXISTS [PK_{tableName}] ON [{tableName}]({strPrimaryKey})";
        }

        /// <summary>
        /// 读取 SQLite 库中每张表的列信息
        /// </summary>
        public Dictionary<string, List<DataColumns>> GetTableInfo()
        {
            Dictionary<string, List<DataColumns>> dic = new Dictionary<string, List<DataColumns>>();
            DataTable tables = DataManager.Instance.ExecuteQueryReturnTable("SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%' ORDER BY name", null);
            foreach (DataRow table in tables.Rows)
            {
                string tableName = table["name"].ToString();
                DataTable info = DataManager.Instance.ExecuteQueryReturnTable("PRAGMA table_info([" + tableName.Replace("]", "]]") + "])", null);
                List<DataColumns> columns = new List<DataColumns>();
                foreach (DataRow row in info.Rows)
                {
                    columns.Add(new DataColumns
                    {
                        ColumnName = row["name"].ToString(),
                        DataType = row["type"].ToString(),
                        Length = "",
                        Scale = "",
                        IsNullable = System.Convert.ToInt32(row["notnull"]) == 1 ? "" : "1",
                        DefaultValue = row["dflt_value"] == System.DBNull.Value ? "" : row["dflt_value"].ToString(),
                        PrimaryKey = System.Convert.ToInt32(row["pk"]) > 0 ? "1" : "",
                        DLName = "",
                        PKName = ""
                    });
                }
                dic.Add(tableName, columns);
            }
            return dic;
        }
    }
}
