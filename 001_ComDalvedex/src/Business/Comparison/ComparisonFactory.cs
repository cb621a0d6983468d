/*
 * Keeps one IDataComparison in a static field. The first call creates the SQL Server or SQLite
 * builder for the given type, with SQL Server as the fallback. Later calls return that same object
 * whatever type they pass, until ClearInstance empties the field.
 */
using Com.Dalvedex.Common;
using System;

namespace Com.Dalvedex.Business.Comparison
{
    public class ComparisonFactory
    {
        /// <summary>
        /// 使用 单例设计模式 实现 保证 工厂类 在内存中 有且只有 一个 实例
        /// 静态公开的 实例属性
        /// </summary>
        ///
        private static IDataComparison instance = null;

        public static IDataComparison GetComparisonManager(E_DataSource type)
        {
            // Once cached, the type argument is ignored, so the source can only be switched by
            // calling ClearInstance first.
            if (!Equals(null, instance))
            {
                return instance;
            }

            switch (type)
            {
                case E_DataSource.SQLSERVER:

                    instance = new SQLComparison();
                    break;

                case E_DataSource.SQLITE:
                    instance = new SqliteComparison();
                    break;

                default:
                    instance = new SQLComparison();
                    break;
            }
            return instance;
        }

        public static void ClearInstance()
        {
            instance = null;
        }
    }
}
