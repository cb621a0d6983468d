/*
 * Two static helpers used in printing. QueryWelCome picks one welcome row for the current store
 * while steering away from IDs already used, and QuanNameConvertToChineseName maps a voucher type
 * code to its Chinese name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;

namespace Com.Dalvedex.Print
{
    public class GetWelcome
    {
        /// <summary>
        /// 获得欢迎词
        /// </summary>
        /// <param name="isusesqlserver">是否SQLServer</param>
        /// <param name="param">排除欢迎词的ID</param>
        /// <returns>欢迎词见DataRow</returns>
        public static DataRow QueryWelCome(bool isusesqlserver, List<string> param)
        {
            // Null is the result whenever no suitable row is found.
            DataRow welcome = null;
            string sql = "";
            int storeid = UserManager.CurrentStoreID;
            if (!isusesqlserver)
            {
                sql = "select * from SysWelcome with(nolock) where StoreID='" + storeid + "' ";
            }
            else
            {
                sql = @"SELECT * FROM   SysWelcome with(nolock) where StoreID='" + storeid + "' ";
            }

            DataTable sysWelCome = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
            //没有，说明没开启，返回空
            if (sysWelCome.Rows.Count <= 0)
            {
                return welcome;
            }
            // A lone welcome is returned even if its ID is in the exclusion list.
            if (sysWelCome.Rows.Count == 1)
            {
                return sysWelCome.Rows[0];
            }
            if (sysWelCome.Rows.Count == 2)
            {
                // With two rows and exactly one excluded ID, the other row is returned. With any
                // other number of excluded IDs, one of the two is chosen at random, because
                // Random.Next(0, 2) yields 0 or 1.
                if (param.Count == 1)
                {
                    for (int i = 0; i < sysWelCome.Rows.Count; i++)
                    {
                        bool flag = false;
                        for (int j = 0; j < param.Count; j++)
                        {
                            if (sysWelCome.Rows[i]["UID"].ToString().Equals(param[j]))
                            {
                                flag = true;
                            }
                        }
                        if (!flag)
                        {
                            return sysWelCome.Rows[i];
                        }
                    }
                }
                else
                {
                    return sysWelCome.Rows[new Random().Next(0, 2)];
                }
            }
            else
            {
                string sql1 = "";
                // For excluded IDs a and b this builds " and ( UID !='' and UID != 'a' and UID !=
                // 'b' ) ", which skips empty IDs and the used ones.
                string conditional = " and ( UID !='' ";
                for (int i = 0; i < param.Count; i++)
                {
                    conditional += " and UID != '" + EscapeSqlValue(param[i]) + "' ";
                }
                //闭合上面那个括号
                conditional += " ) ";
                // One random remaining row is fetched in each database's syntax: random() with
                // limit 1 on the non-SQL Server path, and TOP 1 ordered by NEWID() on SQL Server.
                if (!isusesqlserver)
                {
                    sql1 = @"select * from SysWelcome with(nolock) where StoreID='" + storeid + "' " + conditional + "  order by  random() limit 1";
                }
                else
                {
                    sql1 = @"SELECT TOP 1 * FROM   SysWelcome with(nolock) where StoreID='" + storeid + "' " + conditional + "  ORDER BY NEWID()";
                }

                DataTable sysWelCome1 = DataManager.Instance.ExecuteQueryReturnTable(sql1, null);
                if (sysWelCome1.Rows.Count <= 0)
                {
                    return welcome;
                }
                else
                {
                    return sysWelCome1.Rows[0];
                }
            }
            return welcome;

        }

        /// <summary>
        /// 转义SQL字符串中的单引号。
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            // Doubles single quotes so each excluded ID stays inside its quoted literal.
            return value?.Replace("'", "''");
        }
    }


    public class CommonConvertMethod
    {
        /// <summary>
        /// 券类型转换成中文名
        /// </summary>
        /// <param name="type">券类型(1、现金券 2、菜品券 3、折扣券 6、单品券)</param>
        /// <returns></returns>
        public static string QuanNameConvertToChineseName(string type)
        {
            string name = string.Empty;
            // Codes other than 1, 2, 3 and 6 return an empty string, and a null type throws
            // NullReferenceException at Equals.
            if (type.Equals("1"))
            {
                name = "现金券";
            }
            else if (type.Equals("2"))
            {
                name = "菜品券";
            }
            else if (type.Equals("3"))
            {
                name = "折扣券";
            }
            else if (type.Equals("6"))
            {
                name = "单品券";
            }
            return name;
        }
    }
}
