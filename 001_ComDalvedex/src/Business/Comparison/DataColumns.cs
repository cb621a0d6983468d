/*
 * Holds one column's schema as strings, filled from the standard XML or from the SQL Server
 * catalog; flags such as IsNullable and PrimaryKey are tested against "1".
 */
namespace Com.Dalvedex.Business.Comparison
{
    public class DataColumns
    {
        public string ColumnName { get; set; }
        public string DataType { get; set; }
        public string Length { get; set; }
        public string Scale { get; set; }
        public string PrimaryKey { get; set; }
        public string IsNullable { get; set; }
        public string DefaultValue { get; set; }
        public string PKName { get; set; }
        public string DLName { get; set; }
    }
}
