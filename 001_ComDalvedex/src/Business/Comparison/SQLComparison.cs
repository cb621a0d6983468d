/*
 * Produces SQL Server DDL text from DataColumns and reads the current schema from the legacy
 * catalog views into a table-to-columns dictionary. Table, column and default texts are spliced
 * into the statements as given, and default values are inserted verbatim as SQL expressions. Type
 * suffixes come from GetLenByDataType, which knows which types need a length or a precision.
 */
using Com.Dalvedex.Common;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Com.Dalvedex.Business.Comparison
{
    public class SQLComparison : IDataComparison
    {
        /// <summary>
        /// 建表时需要有长度的字段类型
        /// </summary>
        private string[] dataTypeByLen = new string[] { "binary", "char", "datetime2", "datetimeoffset", "decimal", "nchar", "numeric", "nvarchar", "time", "varbinary", "varchar" };

        /// <summary>
        /// 根据字段类型生成需要添加的字段长度
        /// </summary>
        /// <param name="dataType"></param>
        /// <param name="len"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        private string GetLenByDataType(string dataType, string len, string scale)
        {
            // Types not listed, such as int, get no suffix. The match is case-sensitive, so
            // "NVARCHAR" would also get none, and a non-numeric decimal length makes int.Parse
            // throw.
            string strType = "";
            if (dataTypeByLen.Contains(dataType))
            {
                // Stored length for decimal and numeric is byte storage (5, 9, 13 or 17); doubling
                // it gives a precision with the same storage, for example length 9 and scale 2
                // give (18,2). Only 5 bytes, which hold at most precision 9, give 9 instead of 10.
                if (dataType == "decimal" || dataType == "numeric")
                {
                    strType = $"({(len == "5" ? 9 : int.Parse(len) * 2)},{scale})";
                }
                else
                {
                    // For example, nvarchar with length "50" gives "(50)" and length "-1" gives
                    // "(MAX)".
                    strType = $"({(len == "-1" ? "MAX" : len)})";
                }
            }
            return strType;
        }

        /// <summary>
        /// 根据列信息 生成建表语句
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columns"></param>
        /// <returns></returns>
        public List<string> GetCreateTableSql(string tableName, List<DataColumns> columns)
        {
            // Element 0 ends up as the CREATE TABLE statement and the default constraints follow
            // it, because a constraint cannot be added before its table exists.
            List<string> lstSql = new List<string>();
            StringBuilder sb = new StringBuilder();
            sb.Append($@"CREATE TABLE [dbo].[{tableName}](");

            string strPrimaryKey = "";
            foreach (DataColumns column in columns)
            {
                
                // Each column ends with a comma, for example "[Name] [nvarchar](50) NOT NULL,";
                // any IsNullable other than "1" becomes NOT NULL.
                sb.Append($@"[{column.ColumnName}] [{column.DataType}]{GetLenByDataType(column.DataType, column.Length, column.Scale)} {(column.IsNullable == "1" ? "NULL" : "NOT NULL")},");//列
                if (column.PrimaryKey == "1")
                {
                    // Key columns build up in column order, for example "[A] ASC,[B] ASC,", giving
                    // a composite key when more than one is flagged.
                    strPrimaryKey = strPrimaryKey + "[" + column.ColumnName + "] ASC,";
                }

                if (!string.IsNullOrWhiteSpace(column.DefaultValue))
                {
                    lstSql.Add(GetDefaultByColumn(tableName, column.DefaultValue, column.ColumnName));
                }
            }

            if (string.IsNullOrWhiteSpace(strPrimaryKey))
            {
                // Without a key, the trailing comma after the last column is cut before the
                // closing parenthesis.
                lstSql.Insert(0, sb.ToString().Substring(0, sb.ToString().Length - 1) + ") ON [PRIMARY]");
            }
            else
            {
                // With a key, the last column's comma is kept before CONSTRAINT and only the key
                // list's trailing comma is cut. For example: "...[Id] [int] NOT NULL,CONSTRAINT
                // [PK_T] PRIMARY KEY CLUSTERED ([Id] ASC) ON [PRIMARY]) ON [PRIMARY]".
                sb.Append($@"CONSTRAINT [PK_{tableName}] PRIMARY KEY CLUSTERED ({strPrimaryKey.Substring(0, strPrimaryKey.Length - 1)}) ON [PRIMARY]) ON [PRIMARY]");
                lstSql.Insert(0, sb.ToString());
            }

            return lstSql;
        }

        public string GetDefaultByColumn(string tableName, string DefaultValue, string ColumnName)
        {
            // The constraint is named DF_table_column, the name a later DROP CONSTRAINT would use.
            return $"ALTER TABLE [{tableName}] ADD CONSTRAINT DF_{tableName}_{ColumnName} DEFAULT {DefaultValue} FOR [{ColumnName}]";
        }

        public string GetAddColumnByTable(string tableName, DataColumns column)
        {
            // A NOT NULL column with no default is added as NULL, because SQL Server rejects
            // adding such a column to a table that already has rows.
            string strNull = column.IsNullable == "1" ? "null" : "not null";
            if (string.IsNullOrWhiteSpace(column.DefaultValue) && column.IsNullable != "1")
            {
                strNull = "null";
            }
            return $"alter table [{tableName}] add {column.ColumnName} {column.DataType}{GetLenByDataType(column.DataType, column.Length, column.Scale)} {strNull} {(string.IsNullOrWhiteSpace(column.DefaultValue) ? "" : "default " + column.DefaultValue)}";
        }

        public string GetUpdateLenByColumn(string tableName, DataColumns column, DataColumns oldColumn)
        {
            // Nullability comes from the live column, not from the XML, so only the type and
            // length change.
            return $"alter table [{tableName}] alter column {column.ColumnName} {column.DataType}{GetLenByDataType(column.DataType, column.Length, column.Scale)} {(oldColumn.IsNullable == "1" ? "null" : "not null")}";
        }

        public string GetDelColumnByTable(string tableName, string ColumnName)
        {
            return $"alter table {tableName} drop column {ColumnName}";
        }

        public string GetDelConstraintByTable(string tableName, string ConstraintName)
        {
            // DataComparison passes the live DLName here to remove an existing default before
            // replacing it.
            return $"ALTER TABLE {tableName} DROP constraint {ConstraintName}";
        }

        public string GetAddPrimaryKeyByTable(string tableName, string strPrimaryKey)
        {
            // strPrimaryKey is a comma-separated column list placed inside the parentheses as
            // given.
            return $"ALTER TABLE {tableName} add constraint PK_{tableName} PRIMARY KEY ({strPrimaryKey})";
        }

        public Dictionary<string, List<DataColumns>> GetTableInfo()
        {
            Dictionary<string, List<DataColumns>> dic = new Dictionary<string, List<DataColumns>>();
            // Returns one row per column of user tables. The key flag is '1' when the column sits
            // in an index named after a PK object, and the nullable flag is '1' or ''. The default
            // text and constraint name come from syscomments and the 'D' object. Rows are ordered
            // by table name, which the grouping loop below depends on.
            string sqlDataRead = @"SELECT  obj.name AS 表名,col.colorder AS 序号 ,col.name AS 列名 , t.name AS 数据类型 ,col.length AS 长度 ,ISNULL(COLUMNPROPERTY(col.id, col.name, 'Scale'), 0) AS 小数位数 ,CASE WHEN COLUMNPROPERTY(col.id, col.name, 'IsIdentity') = 1 THEN '1' ELSE '' END AS 标识 
,CASE WHEN isnull(sc.name,'')<>'' THEN '1' ELSE '' END AS 主键 ,sc.name as 主键名, CASE WHEN col.isnullable = 1 THEN '1' ELSE '' END AS 允许空 ,ISNULL(comm.text, '') AS 默认值, dl.name as 默认值名 FROM dbo.syscolumns col LEFT  JOIN dbo.systypes t ON col.xtype = t.xusertype inner JOIN dbo.sysobjects obj ON col.id = obj.id AND obj.xtype = 'U' AND obj.status >= 0 LEFT  JOIN dbo.syscomments comm ON col.cdefault = comm.id left join sysobjects dl on comm.id = dl.id and dl.xtype='D'
 left join (SELECT   so.name,sc.id,sc.colid FROM dbo.sysindexes si  INNER JOIN dbo.sysindexkeys sik ON si.id = sik.id AND si.indid = sik.indid INNER JOIN dbo.syscolumns sc ON sc.id = sik.id AND sc.colid = sik.colid INNER JOIN dbo.sysobjects so ON so.name = si.name AND so.xtype = 'PK' )sc
 on sc.id = col.id AND sc.colid = col.colid ORDER BY obj.name ";
            DataTable dt = DataManager.Instance.GetDataSet(sqlDataRead).Tables[0];
            // An empty result leaves the dictionary empty, so every standard table would be
            // treated as missing.
            if (dt != null && dt.Rows.Count > 0)
            {
                List<DataColumns> columns = new List<DataColumns>();
                string strTable = "";
                var nTotle = 0;
                foreach (DataRow item in dt.Rows)
                {
                    nTotle = nTotle + 1;
                    string table = item["表名"].ToString();
                    // The first row sets the current table name.
                    if (string.IsNullOrWhiteSpace(strTable))
                    {
                        strTable = table;
                    }
                    // A change of table name closes the previous group and starts a new list.
                    if (!Equals(table, strTable))
                    {
                        if (columns.Count > 0)
                        {
                            dic.Add(strTable, columns);
                            columns = new List<DataColumns>();
                        }
                        strTable = table;
                    }
                    columns.Add(new DataColumns
                    {
                        ColumnName = item["列名"].ToString(),
                        DataType = item["数据类型"].ToString(),
                        Length = System.Convert.ToString(item["长度"]),
                        Scale = item["小数位数"].ToString(),
                        IsNullable = item["允许空"].ToString(),
                        DefaultValue = item["默认值"].ToString(),
                        PrimaryKey = item["主键"].ToString(),
                        DLName = item["默认值名"].ToString(),
                        PKName = item["主键名"].ToString()
                    });

                    // The last row has no following name change, so its group is stored here. For
                    // example, rows A, A, B store A at the B row and B at the third row.
                    if (dt.Rows.Count == nTotle)
                    {
                        dic.Add(strTable, columns);
                    }
                }
            }

            return dic;
        }
    }
}
