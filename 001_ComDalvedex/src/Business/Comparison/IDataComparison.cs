using System.Collections.Generic;

namespace Com.Dalvedex.Business.Comparison
{
    /// <summary>
    /// 数据库结构比对接口：生成各数据库的建表、加列、改列语句并读取现有结构
    /// </summary>
    public interface IDataComparison
    {
        List<string> GetCreateTableSql(string tableName, List<DataColumns> columns);
        string GetDefaultByColumn(string tableName, string DefaultValue, string ColumnName);
        string GetAddColumnByTable(string tableName, DataColumns column);
        string GetUpdateLenByColumn(string tableName, DataColumns column, DataColumns oldColumn);
        string GetDelConstraintByTable(string tableName, string ConstraintName);
        string GetAddPrimaryKeyByTable(string tableName, string strPrimaryKey);
        Dictionary<string, List<DataColumns>> GetTableInfo();
    }
}
