/*
 * Builds SQL text by concatenation for lookups of order, table, dish, package, user and discount
 * rows. It runs the SQL through the shared DataManager.Instance and turns the resulting DataTable
 * into dictionaries, entity objects or single rows. Quoted literal values pass through EscapeSql,
 * while table names, conditions and order clauses from callers go in as given. Overloads taking an
 * IDbCommand call DataManager's command-based methods with the caller's command. Other methods
 * work out the current meal period and business-day bounds from enabled BaseCanBie rows ordered by
 * SeqID, keep serial numbers in WuXianLSH, and pull system settings from a remote endpoint into
 * Settings.
 */
using Com.Dalvedex.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Com.Dalvedex.Common
{
    /// <summary>
    /// 数据公共操作类
    /// </summary>
    public static class DataTool
    {
        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote so a value can sit inside '...' in SQL text: O'Neil
            // becomes O''Neil. A null input stays null through the ?. operator, and string
            // concatenation then inserts nothing, so a null ID becomes an empty literal in the
            // callers' SQL.
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// 获取整张表
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="condition">查询条件</param>
        /// <returns>DataTbale</returns>
        public static DataTable GetTable(string tableName, string condition)
        {
            // Passes a null order clause, which the three-argument overload skips through its
            // IsNullOrEmpty check.
            return GetTable(tableName, condition, null);
        }

        /// <summary>
        /// 获取整张表
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="condition">查询条件</param>
        /// <param name="orderByStr">排序</param>
        /// <returns>DataTbale</returns>
        public static DataTable GetTable(string tableName, string condition, string orderByStr)
        {
            // with(nolock) is a SQL Server table hint that reads without taking shared locks, so
            // results can include uncommitted rows. Example: tableName BaseDish, condition
            // IsEnable = 1 and orderByStr SeqID give SELECT * FROM BaseDish with(nolock)  WHERE
            // IsEnable = 1 ORDER BY SeqID.
            string sql = "SELECT * FROM " + tableName + " with(nolock) ";
            // A null or empty condition adds no WHERE clause, so every row of the table is
            // returned.
            if (!string.IsNullOrEmpty(condition))
            {
                // The condition is inserted verbatim, so any quoting of literals inside it is up
                // to the caller.
                sql += " WHERE " + condition;
            }
            if (!string.IsNullOrEmpty(orderByStr))
            {
                sql += " ORDER BY " + orderByStr;
            }
            // Returns whatever DataManager gives back, with no null substitution, unlike the list
            // helpers below.
            return DataManager.Instance.ExecuteQueryReturnTable(sql);
        }

        /// <summary>
        /// 获取整张表
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="condition">查询条件</param>
        /// <returns>List<Dictionary<string, object>></returns>
        public static List<Dictionary<string, object>> GetDataEntityList(string tableName, string condition)
        {
            // Same statement as GetTable but without ordering, so row order is whatever the
            // database returns.
            string sql = "SELECT * FROM " + tableName + " with(nolock) ";
            if (!string.IsNullOrEmpty(condition))
            {
                sql += " WHERE " + condition;
            }
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            // A null table becomes an empty list rather than null, so callers can iterate the
            // result directly.
            if (dt != null)
            {
                return dt.ToDictionaryList();
            }
            return new List<Dictionary<string, object>>();
        }

        /// <summary>
        /// 获取整张表
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="condition">查询条件</param>
        /// <param name="orderByStr">排序</param>
        /// <returns>List<Dictionary<string, object>></returns>
        public static List<Dictionary<string, object>> GetDataEntityList(string tableName, string condition, string orderByStr)
        {
            // Three-argument form: WHERE and ORDER BY are each added only when their argument is
            // non-empty.
            string sql = "SELECT * FROM " + tableName + " with(nolock) ";
            if (!string.IsNullOrEmpty(condition))
            {
                sql += " WHERE " + condition;
            }
            if (!string.IsNullOrEmpty(orderByStr))
            {
                sql += " ORDER BY " + orderByStr;
            }
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (dt != null)
            {
                return dt.ToDictionaryList();
            }
            return new List<Dictionary<string, object>>();
        }

        /// <summary>
        /// 获取整张表
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="condition">查询条件</param>
        /// <param name="orderByStr">排序</param>
        /// <returns>List<T></returns>
        public static List<T> GetDataEntityList<T>(string tableName, string condition, string orderByStr) where T : new()
        {
            // Typed variant: the rows are mapped to T through ToEntityList<T> instead of
            // dictionaries.
            string sql = "SELECT * FROM " + tableName + " with(nolock) ";
            if (!string.IsNullOrEmpty(condition))
            {
                sql += " WHERE " + condition;
            }
            if (!string.IsNullOrEmpty(orderByStr))
            {
                sql += " ORDER BY " + orderByStr;
            }
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (dt != null)
            {
                return dt.ToEntityList<T>();
            }
            // No table gives an empty List<T>, matching the dictionary overloads.
            return new List<T>();
        }

        /// <summary>
        /// 获取整张表
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="condition">查询条件</param>
        /// <returns>List<Dictionary<string, object>></returns>
        public static List<Dictionary<string, object>> GetDataEntityList(IDbCommand cmd, string tableName, string condition)
        {
            // Same statement as the two-argument dictionary overload.
            string sql = "SELECT * FROM " + tableName + " with(nolock) ";
            if (!string.IsNullOrEmpty(condition))
            {
                sql += " WHERE " + condition;
            }
            // Runs on the caller-supplied command through ExecuteQuery instead of
            // ExecuteQueryReturnTable.
            DataTable dt = DataManager.Instance.ExecuteQuery(cmd, sql);
            if (dt != null)
            {
                return dt.ToDictionaryList();
            }
            return new List<Dictionary<string, object>>();
        }

        /// <summary>
        /// 获取基础财务科目
        /// </summary>
        /// <returns>DataRow</returns>
        public static DataRow GetSpecialCWKM(string cwkmName)
        {
            // Reads from Cache.Instance rather than querying the database. Only enabled rows whose
            // TypeName equals the given name match. When several match, the first element of the
            // returned array is used, and none gives null.
            var rowList = Cache.Instance.GetBaseDataRows("BaseCaiWuKeMu", "IsEnable = 1 AND TypeName = '" + EscapeSql(cwkmName) + "'");
            if (rowList.Length > 0)
            {
                return rowList[0];
            }
            return null;
        }

        /// <summary>
        /// 获取整单信息
        /// </summary>
        /// <param name="orderID">整单ID</param>
        /// <returns>orderInfo - Dictionary<string, object></returns>
        public static Dictionary<string, object> GetOrderInfo(string orderID)
        {
            // Only the first matching row is returned, as a dictionary. No match returns null, so
            // callers must check before indexing into the result.
            string sql = "SELECT * FROM OrderInfo WHERE UID ='" + EscapeSql(orderID) + "'";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0].ToDictionary();
            }
            return null;
        }

        /// <summary>
        /// 获取历史整单信息
        /// </summary>
        /// <param name="orderID">整单ID</param>
        /// <returns>orderInfo - Dictionary<string, object></returns>
        public static Dictionary<string, object> GetHisOrderInfo(string orderID)
        {
            // Same single-row lookup as GetOrderInfo, against HisOrderInfo.
            string sql = "SELECT * FROM HisOrderInfo WHERE UID ='" + EscapeSql(orderID) + "'";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0].ToDictionary();
            }
            return null;
        }

        /// <summary>
        /// 获取整单信息
        /// </summary>
        /// <param name="orderID">整单ID</param>
        /// <returns>orderInfo - Dictionary<string, object></returns>
        public static Dictionary<string, object> GetOrderInfo(IDbCommand cmd, string orderID)
        {
            // Runs the GetOrderInfo query on the caller's command; the result handling is the
            // same.
            string sql = "SELECT * FROM OrderInfo WHERE UID ='" + EscapeSql(orderID) + "'";
            DataTable dt = DataManager.Instance.ExecuteQuery(cmd, sql);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0].ToDictionary();
            }
            return null;
        }

        /// <summary>
        /// 获取历史桌台信息
        /// </summary>
        /// <param name="orderZhuoTaiID">历史桌台ID</param>
        /// <returns>orderInfo - Dictionary<string, object></returns>
        public static Dictionary<string, object> GetHisOrderZhuoTai(string orderZhuoTaiID)
        {
            // Single-row lookup by UID in HisOrderZhuoTai; null when absent.
            string sql = "SELECT * FROM HisOrderZhuoTai WHERE UID ='" + EscapeSql(orderZhuoTaiID) + "'";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0].ToDictionary();
            }
            return null;
        }

        /// <summary>
        /// 获取桌台信息
        /// </summary>
        /// <param name="orderZhuoTaiID">桌台ID</param>
        /// <returns>orderInfo - Dictionary<string, object></returns>
        public static Dictionary<string, object> GetOrderZhuoTai(string orderZhuoTaiID)
        {
            // Single-row lookup by UID in OrderZhuoTai; null when absent.
            string sql = "SELECT * FROM OrderZhuoTai WHERE UID ='" + EscapeSql(orderZhuoTaiID) + "'";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0].ToDictionary();
            }
            return null;
        }

        /// <summary>
        /// 获取桌台信息
        /// </summary>
        /// <param name="orderID">整单ID</param>
        /// <returns>桌台信息列表</returns>
        public static List<Dictionary<string, object>> GetOrderZhuoTaiList(string orderID)
        {
            // Unlike the dish-list helpers, an order with no table rows returns null rather than
            // an empty list, so callers must null-check before iterating.
            string sql = "SELECT * FROM OrderZhuoTai WHERE OrderID ='" + EscapeSql(orderID) + "'";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (dt.Rows.Count > 0)
            {
                return dt.ToDictionaryList();
            }
            return null;
        }

        /// <summary>
        /// 获取桌台菜品信息-某些特定状态的菜
        /// </summary>
        /// <param name="orderZhuoTaiID">桌台ID</param>
        /// <param name="dishID">菜品ID</param>
        /// <param name="dishStatusID">菜品状态</param>
        /// <returns>菜品信息列表</returns>
        public static List<Dictionary<string, object>> GetOrderDishSpecifyDish(string orderZhuoTaiID, string dishID, int dishStatusID)
        {
            // dishStatusID is an int, so it goes in without quotes. Example: ('T1', 'D1', 1) gives
            // ... OrderZhuoTaiID = 'T1' AND DishID ='D1' AND DishStatusID = 1 ORDER BY AddTime.
            // The earliest-added matching dish comes first.
            string sql = "SELECT * FROM OrderZhuoTaiDish WHERE OrderZhuoTaiID = '" + EscapeSql(orderZhuoTaiID) + "' AND DishID ='" + EscapeSql(dishID) + "' AND DishStatusID = " + dishStatusID + " ORDER BY AddTime";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (dt.Rows.Count > 0)
            {
                return dt.ToDictionaryList();
            }
            return new List<Dictionary<string, object>>();
        }

        /// <summary>
        /// 获取桌台菜品信息
        /// </summary>
        /// <param name="orderZhuoTaiDishID">桌台菜品ID</param>
        /// <returns>桌台菜品信息</returns>
        public static Dictionary<string, object> GetOrderZhuoTaiDish(string orderZhuoTaiDishID)
        {
            // Single dish row by its own UID; null when absent.
            string sql = "SELECT * FROM OrderZhuoTaiDish WHERE UID ='" + EscapeSql(orderZhuoTaiDishID) + "'";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0].ToDictionary();
            }
            return null;
        }

        /// <summary>
        /// 获取桌台菜品信息
        /// </summary>
        /// <param name="orderZhuoTaiID">桌台ID</param>
        /// <returns>菜品信息列表</returns>
        public static List<Dictionary<string, object>> GetOrderZhuoTaiDishList(string orderZhuoTaiID)
        {
            // Every dish on the table regardless of status; an empty list when none.
            string sql = "SELECT * FROM OrderZhuoTaiDish WHERE OrderZhuoTaiID ='" + EscapeSql(orderZhuoTaiID) + "'";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (dt.Rows.Count > 0)
            {
                return dt.ToDictionaryList();
            }
            return new List<Dictionary<string, object>>();
        }

        /// <summary>
        /// 获取桌台菜品信息
        /// </summary>
        /// <param name="orderZhuoTaiID">桌台ID</param>
        /// <param name="hasSongDan">是否已开单</param>
        /// <returns>菜品信息列表</returns>
        public static List<Dictionary<string, object>> GetOrderZhuoTaiDishList(string orderZhuoTaiID, bool hasSongDan)
        {
            // hasSongDan true selects DishStatusID 1 and false selects 0. Dishes with any other
            // status are returned by neither call.
            string sql = "SELECT * FROM OrderZhuoTaiDish WHERE OrderZhuoTaiID ='" + EscapeSql(orderZhuoTaiID) + "' AND DishStatusID = " + (hasSongDan ? 1 : 0); //DishStatusID为1,表示是已开单状态
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (dt.Rows.Count > 0)
            {
                return dt.ToDictionaryList();
            }
            return new List<Dictionary<string, object>>();
        }

        /// <summary>
        /// 获取桌台菜品信息
        /// </summary>
        /// <param name="orderZhuoTaiID">桌台ID</param>
        /// <param name="hasSongDan">是否已开单</param>
        /// <returns>菜品信息列表</returns>
        public static List<Dictionary<string, object>> GetOrderZhuoTaiDishList(IDbCommand cmd, string orderZhuoTaiID, bool hasSongDan)
        {
            // Same query as the two-argument overload, run through the caller's command.
            string sql = "SELECT * FROM OrderZhuoTaiDish WHERE OrderZhuoTaiID ='" + EscapeSql(orderZhuoTaiID) + "' AND DishStatusID = " + (hasSongDan ? 1 : 0); //DishStatusID为1,表示是已开单状态
            DataTable dt = DataManager.Instance.ExecuteQuery(cmd, sql);
            if (dt.Rows.Count > 0)
            {
                return dt.ToDictionaryList();
            }
            return new List<Dictionary<string, object>>();
        }


        /// <summary>
        /// 获取桌台退菜菜品信息
        /// </summary>
        /// <param name="orderZhuoTaiID">桌台ID</param>
        /// <returns>菜品信息列表</returns>
        public static List<Dictionary<string, object>> GetOrderTuiCaiDishList(string orderZhuoTaiID)
        {
            // Returned dishes for one table come from OrderTuiCaiDish; an empty list when none.
            string sql = "SELECT * FROM OrderTuiCaiDish WHERE OrderZhuoTaiID ='" + EscapeSql(orderZhuoTaiID) + "'";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (dt.Rows.Count > 0)
            {
                return dt.ToDictionaryList();
            }
            return new List<Dictionary<string, object>>();
        }

        /// <summary>
        /// 获取桌台赠送菜品信息
        /// </summary>
        /// <param name="orderZhuoTaiID">桌台ID</param>
        /// <returns>菜品信息列表</returns>
        public static List<Dictionary<string, object>> GetOrderZengSongDishList(string orderZhuoTaiID)
        {
            // Gifted dishes for one table come from OrderZengSongDish; an empty list when none.
            string sql = "SELECT * FROM OrderZengSongDish WHERE OrderZhuoTaiID ='" + EscapeSql(orderZhuoTaiID) + "'";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (dt.Rows.Count > 0)
            {
                return dt.ToDictionaryList();
            }
            return new List<Dictionary<string, object>>();
        }

        /// <summary>
        /// 根据当前桌台ID获取桌台信息
        /// </summary>
        /// <param name="zhuoTaiID">基础桌台ID</param>
        /// <returns>orderInfo - Dictionary<string, object></returns>
        public static Dictionary<string, object> GetOrderZhuoTaiBaseZhuoTaiID(string zhuoTaiID)
        {
            // Matches on ZhuoTaiID, the base table ID, instead of UID. With no ORDER BY, if
            // several order-table rows point at the same base table, which one comes back first is
            // up to the database.
            string sql = "SELECT * FROM OrderZhuoTai WHERE ZhuoTaiID ='" + EscapeSql(zhuoTaiID) + "'";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0].ToDictionary();
            }
            return null;
        }

        /// <summary>
        /// 根据orderZhuoTaiDishID获取套餐的子菜列表
        /// </summary>
        /// <param name="orderZhuoTaiDishID">绑定菜的ID</param>
        /// <returns>struct=>List<Dictionary<string, object>></returns>
        public static List<Dictionary<string, object>> GetOrderPackageDishList(string orderZhuoTaiDishID)
        {
            // Child rows of one package dish, keyed by the parent's OrderZhuoTaiDishID.
            string sql = "SELECT * FROM OrderPackageDishDetail WHERE OrderZhuoTaiDishID ='" + EscapeSql(orderZhuoTaiDishID) + "'";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (dt.Rows.Count > 0)
            {
                return dt.ToDictionaryList();
            }
            return new List<Dictionary<string, object>>();
        }

        /// <summary>
        /// 根据orderZhuoTaiID获取套餐的子菜列表,可以按DishStatusID筛选
        /// </summary>
        /// <param name="orderZhuoTaiID">桌台ID</param>
        /// <param name="hasSongDan">是否已经开单打印</param>
        /// <returns>struct=>List<Dictionary<string, object>></returns>
        public static List<Dictionary<string, object>> GetOrderPackageDishList(string orderZhuoTaiID, bool hasSongDan)
        {
            // Package children for a whole table, filtered by the same 1/0 DishStatusID mapping as
            // GetOrderZhuoTaiDishList.
            string sql = "SELECT * FROM OrderPackageDishDetail WHERE OrderZhuoTaiID ='" + EscapeSql(orderZhuoTaiID) + "' AND DishStatusID = " + (hasSongDan ? 1 : 0);
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (dt.Rows.Count > 0)
            {
                return dt.ToDictionaryList();
            }
            return new List<Dictionary<string, object>>();
        }

        /// <summary>
        /// 根据orderZhuoTaiID获取套餐的子菜列表,可以按DishStatusID筛选
        /// </summary>
        /// <param name="orderZhuoTaiID">桌台ID</param>
        /// <param name="hasSongDan">是否已经开单打印</param>
        /// <returns>struct=>List<Dictionary<string, object>></returns>
        public static List<Dictionary<string, object>> GetOrderPackageDishList(IDbCommand cmd, string orderZhuoTaiID, bool hasSongDan)
        {
            // Same query as the overload above, run through the caller's command.
            string sql = "SELECT * FROM OrderPackageDishDetail WHERE OrderZhuoTaiID ='" + EscapeSql(orderZhuoTaiID) + "' AND DishStatusID = " + (hasSongDan ? 1 : 0);
            DataTable dt = DataManager.Instance.ExecuteQuery(cmd, sql);
            if (dt.Rows.Count > 0)
            {
                return dt.ToDictionaryList();
            }
            return new List<Dictionary<string, object>>();
        }

        /// <summary>
        /// 获取桌台基础信息
        /// </summary>
        /// <param name="zhuoTaiID">桌台ID</param>
        /// <returns>struct=>Dictionary<string, object></returns>
        public static Dictionary<string, object> GetBaseZhuoTai(string zhuoTaiID)
        {
            // Single row from BaseZhuoTai by UID; null when absent.
            string sql = "SELECT * FROM BaseZhuoTai WHERE UID ='" + EscapeSql(zhuoTaiID) + "'";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0].ToDictionary();
            }
            return null;
        }

        /// <summary>
        /// 获取菜品信息
        /// </summary>
        /// <param name="dishID">菜品ID</param>
        /// <returns>菜品信息</returns>
        public static Dictionary<string, object> GetBaseDish(string dishID)
        {
            // The INNER JOIN adds the dish type's TypeName. A dish whose TypeID has no
            // BaseDishType row returns no row, so the method returns null.
            string sql = "SELECT BaseDish.*,BaseDishType.TypeName FROM BaseDish INNER JOIN  BaseDishType ON BaseDish.TypeID = BaseDishType.UID " +
                "WHERE BaseDish.UID = '" + EscapeSql(dishID) + "'";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0].ToDictionary();
            }
            return null;
        }

        /// <summary>
        /// 获取临时套餐信息
        /// </summary>
        /// <returns>临时套餐菜品信息</returns>
        public static Dictionary<string, object> GetTempTaoCan()
        {
            // Looks for a dish flagged both IsPackage and IsTemp. With no ORDER BY, if several
            // match, the row returned first is up to the database.
            string sql = "SELECT BaseDish.*,BaseDishType.TypeName FROM BaseDish INNER JOIN  BaseDishType ON BaseDish.TypeID = BaseDishType.UID " +
                "WHERE BaseDish.IsPackage = 1 AND BaseDish.IsTemp = 1";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0].ToDictionary();
            }
            return null;
        }

        /// <summary>
        /// 获取操作员信息
        /// </summary>
        /// <param name="userUID">userUID</param>
        /// <returns>操作员信息</returns>
        public static Dictionary<string, object> GetOperator(string userUID)
        {
            // Raw dictionary view of a SysGroupUser row; GetUserObj runs the same query but maps
            // it to an entity.
            string sql = "SELECT * FROM SysGroupUser WHERE UID ='" + EscapeSql(userUID) + "'";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0].ToDictionary();
            }
            return null;
        }

        /// <summary>
        /// 获取用户对象
        /// </summary>
        /// <param name="userUID">userUID</param>
        /// <returns>用户对象</returns>
        public static SysGroupUser GetUserObj(string userUID)
        {
            // Same SQL as GetOperator, mapped to SysGroupUser through ToEntity.
            string sql = "SELECT * FROM SysGroupUser WHERE UID ='" + EscapeSql(userUID) + "'";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0].ToEntity<SysGroupUser>();
            }
            return null;
        }
        ///<Summary>
        /// 获取财务科目类型
        ///</Summary>
        public static BaseCaiWuKeMuType GetCaiWuKeMuType(string uid)
        {
            // EntityTool.GetEntity receives a filter string, so the UID is escaped before being
            // formatted in.
            return EntityTool.GetEntity<BaseCaiWuKeMuType>(string.Format("UID = '{0}'", EscapeSql(uid)));
        }

        ///<Summary>
        /// 获取财务科目
        ///</Summary>
        public static BaseCaiWuKeMu GetCaiWuKeMu(string uid)
        {
            // Same pattern as GetCaiWuKeMuType, for BaseCaiWuKeMu.
            return EntityTool.GetEntity<BaseCaiWuKeMu>(string.Format("UID = '{0}'", EscapeSql(uid)));
        }

        ///<Summary>
        /// 获取关联财务科目
        ///</Summary>
        public static BaseCaiWuKeMu GetGuanLianCWKM(string cwkmID)
        {
            // Two steps: find the BaseCaiWuKeMuDiYongQuan row for the given subject, then load the
            // subject named in its GuanLianCWKM field. The result is null when no mapping row
            // exists or the link is blank after trimming.
            BaseCaiWuKeMuDiYongQuan disableCwkm = EntityTool.GetEntity<BaseCaiWuKeMuDiYongQuan>(string.Format("CWKMID = '{0}'", EscapeSql(cwkmID)));
            if (!object.Equals(null, disableCwkm) && !string.IsNullOrWhiteSpace(disableCwkm.GuanLianCWKM.Trim()))
            {
                // The trimmed ID is passed on, so surrounding spaces in the stored link do not
                // affect the lookup.
                return GetCaiWuKeMu(disableCwkm.GuanLianCWKM.Trim());
            }

            return null;
        }

        /// <summary>
        /// 获取当前餐别信息
        /// </summary>
        /// <param name="cmd">cmd</param>
        /// <returns>struct=>Dictionary<string, object></returns>
        public static Dictionary<string, object> GetCurrentCanBie(IDbCommand cmd)
        {
            // Picks the first enabled meal period, in SeqID order, whose daily window contains the
            // current time. It returns that period as a dictionary, or null when none matches.
            DateTime nowDT = DateTime.Now;
            List<BaseCanBie> baseCanBieList = EntityTool.GetEntityListUseCache<BaseCanBie>("", "IsEnable = 1", "", "SeqID");
            BaseCanBie baseCanBie = null;
            for (int i = 0; i < baseCanBieList.Count; i++)
            {
                BaseCanBie baseCanBieItem = baseCanBieList[i];
                // Only the time of day of StartTime and EndTime is used. Both are pinned to
                // today's date so they can be compared with now. Example: a StartTime of 11:00
                // becomes today 11:00:00.
                string sBeginTime = DateTime.Now.ToString("yyyy-MM-dd") + " " + baseCanBieItem.StartTime.ToString("HH:mm:ss");
                string sEndTime = DateTime.Now.ToString("yyyy-MM-dd") + " " + baseCanBieItem.EndTime.ToString("HH:mm:ss");
                DateTime beginTime = DateTime.Parse(sBeginTime);
                DateTime endTime = DateTime.Parse(sEndTime);

                // A start later than the end means the window crosses midnight, e.g. 22:00–02:00.
                // Now is outside only when it lies strictly between 02:00 and 22:00. At 23:30 (not
                // before 22:00) or at 01:00 (not after 02:00), this item is selected.
                if (beginTime.CompareTo(endTime) > 0)
                {
                    if ((nowDT.CompareTo(beginTime) < 0) && (nowDT.CompareTo(endTime) > 0))
                    {
                        continue;
                    }
                    else
                    {
                        baseCanBie = baseCanBieItem;
                        break;
                    }
                }
                else
                {
                    // Same-day window with both ends inclusive: 11:00–14:00 matches at exactly
                    // 11:00:00 and 14:00:00.
                    if ((nowDT.CompareTo(beginTime) >= 0) && (nowDT.CompareTo(endTime) <= 0))
                    {
                        baseCanBie = baseCanBieItem;
                        break;
                    }
                }
            }
            // Converted through EntityTool.ToDictionary so callers get the same shape as the
            // table-row helpers.
            if (!object.Equals(baseCanBie, null))
            {
                return EntityTool.ToDictionary(baseCanBie);
            }
            return null;
        }

        /// <summary>
        /// 获取当前餐别信息
        /// </summary>
        /// <returns>当前餐别信息</returns>
        public static BaseCanBie GetCurrentCanBie()
        {
            // Same selection as the overload above, but it returns the entity itself; null when no
            // enabled period covers now.
            DateTime nowDT = DateTime.Now;
            List<BaseCanBie> baseCanBieList = EntityTool.GetEntityListUseCache<BaseCanBie>("", "IsEnable = 1", "", "SeqID");
            BaseCanBie baseCanBie = null;
            for (int i = 0; i < baseCanBieList.Count; i++)
            {
                BaseCanBie baseCanBieItem = baseCanBieList[i];
                string sBeginTime = DateTime.Now.ToString("yyyy-MM-dd") + " " + baseCanBieItem.StartTime.ToString("HH:mm:ss");
                string sEndTime = DateTime.Now.ToString("yyyy-MM-dd") + " " + baseCanBieItem.EndTime.ToString("HH:mm:ss");
                DateTime beginTime = DateTime.Parse(sBeginTime);
                DateTime endTime = DateTime.Parse(sEndTime);

                // Midnight-crossing window, handled exactly as in the dictionary overload:
                // 22:00–02:00 matches at 23:30 and at 01:00 but not at 12:00.
                if (beginTime.CompareTo(endTime) > 0)
                {
                    if ((nowDT.CompareTo(beginTime) < 0) && (nowDT.CompareTo(endTime) > 0))
                    {
                        continue;
                    }
                    else
                    {
                        baseCanBie = baseCanBieItem;
                        break;
                    }
                }
                else
                {
                    if ((nowDT.CompareTo(beginTime) >= 0) && (nowDT.CompareTo(endTime) <= 0))
                    {
                        baseCanBie = baseCanBieItem;
                        break;
                    }
                }
            }

            return baseCanBie;
        }

        /// <summary>
        /// 获取当前营业日的开始时间
        /// </summary>
        public static DateTime GetNowCanBieBeginTime()
        {
            // The business day starts at the StartTime of the first enabled period by SeqID. With
            // no enabled period, midnight today is returned.
            BaseCanBie firstCanBie = EntityTool.GetEntityUseCache<BaseCanBie>("First", "IsEnable = 1", "SeqID");
            DateTime now = DateTime.Today;
            if (object.Equals(null, firstCanBie))
                return now;
            // Combines today's date with the period's time as yyyy-MM-ddTHH:mm:ss, which
            // DateTime.Parse reads as an ISO-style timestamp.
            DateTime beginTime = DateTime.Parse(now.ToString("yyyy-MM-dd") + "T" + firstCanBie.StartTime.ToString("HH:mm:ss"));
            // If today's start time is still ahead, the business day began yesterday. Example with
            // a 06:00 start: at 03:00 the result is 06:00 yesterday; at 09:00 it is 06:00 today.
            if (beginTime.CompareTo(DateTime.Now) > 0)
            {
                beginTime = DateTime.Parse(now.AddDays(-1).ToString("yyyy-MM-dd") + "T" + firstCanBie.StartTime.ToString("HH:mm:ss"));
            }
            return beginTime;
        }

        /// <summary>
        /// 获取当前营业日的结束时间
        /// </summary>
        public static DateTime GetNowCanBieEndTime()
        {
            // The end is one second before the next business-day start, derived from the same
            // first period as GetNowCanBieBeginTime. With no enabled period, midnight today is
            // returned.
            DateTime now = DateTime.Today;
            BaseCanBie firstCanBie = EntityTool.GetEntityUseCache<BaseCanBie>("First", "IsEnable = 1", "SeqID");
            if (object.Equals(null, firstCanBie))
                return now;
            DateTime endTime = DateTime.Parse(now.ToString("yyyy-MM-dd") + "T" + firstCanBie.StartTime.ToString("HH:mm:ss"));
            // Example with a 06:00 start: at 03:00 today's 06:00 is still ahead, so the end is
            // 05:59:59 today; at 09:00 the end is 05:59:59 tomorrow.
            if (endTime.CompareTo(DateTime.Now) > 0)
            {
                endTime = DateTime.Parse(now.ToString("yyyy-MM-dd") + "T" + firstCanBie.StartTime.ToString("HH:mm:ss"));
                return endTime.AddSeconds(-1);
            }
            // Adds one day, then steps back one second, so the end is one second before tomorrow's
            // business-day start.
            return endTime.AddDays(1).AddSeconds(-1);
        }


        /// <summary>
        /// 获取当前餐别的开始时间
        /// </summary>
        public static DateTime GetCurCanBieBeginTime()
        {
            // Returns the start of the enabled period covering now, checked in SeqID order.
            DateTime nowDT = DateTime.Now;
            List<BaseCanBie> baseCanBieList = EntityTool.GetEntityListUseCache<BaseCanBie>("", "IsEnable = 1", "", "SeqID");
            for (int i = 0; i < baseCanBieList.Count; i++)
            {
                BaseCanBie baseCanBieItem = baseCanBieList[i];
                string sBeginTime = DateTime.Now.ToString("yyyy-MM-dd") + " " + baseCanBieItem.StartTime.ToString("HH:mm:ss");
                string sEndTime = DateTime.Now.ToString("yyyy-MM-dd") + " " + baseCanBieItem.EndTime.ToString("HH:mm:ss");
                DateTime beginTime = DateTime.Parse(sBeginTime);
                DateTime endTime = DateTime.Parse(sEndTime);

                // Midnight-crossing period, e.g. 22:00–02:00. At 23:30, now is past the start, so
                // today's 22:00 is returned. At 01:00, now is before the end, so the period began
                // the previous evening and yesterday's 22:00 is returned. At 12:00 neither holds
                // and the loop moves to the next period.
                if (beginTime.CompareTo(endTime) > 0)
                {
                    if (nowDT.CompareTo(beginTime) >= 0)
                    {
                        return beginTime;
                    }
                    else if (nowDT.CompareTo(endTime) <= 0)
                    {
                        return beginTime.AddDays(-1);
                    }
                }
                else
                {
                    // Same-day period with both ends inclusive: 11:00–14:00 at 12:30 returns today
                    // 11:00.
                    if ((nowDT.CompareTo(beginTime) >= 0) && (nowDT.CompareTo(endTime) <= 0))
                    {
                        return beginTime;
                    }
                }
            }
            // With no covering period, the current time is returned instead of a period start.
            return DateTime.Now;
        }

        /// <summary>
        /// 获取折扣方案信息
        /// </summary>
        /// <param name="zhekouID">BaseZheKouTemplate的ID</param>
        /// <returns>折扣方案信息</returns>
        public static BaseZheKouTemplate GetZheKou(string zhekouID)
        {
            // The raw ID is passed as the first argument to GetEntityUseCache, while the escaped
            // ID goes into the UID filter.
            return EntityTool.GetEntityUseCache<BaseZheKouTemplate>(zhekouID, string.Format("UID='{0}'", EscapeSql(zhekouID)));
        }

        /// <summary>
        /// 获取操作员信息
        /// </summary>
        /// <param name="shouQuanCode">授权码</param>
        /// <returns>操作员信息</returns>
        public static SysGroupUser GetOperatorByshouQuanCode(string shouQuanCode)
        {
            // Looks up a user by ShouQuanCode through the cached entity path. The raw code is the
            // first argument and the escaped code goes into the filter.
            return EntityTool.GetEntityUseCache<SysGroupUser>(shouQuanCode, string.Format("ShouQuanCode = '{0}'", EscapeSql(shouQuanCode)));
        }

        /// <summary>
        /// 是否含有该流水
        /// </summary>
        /// <param name="lsh"></param>
        /// <returns></returns>
        public static bool ContainsLSH(string lsh)
        {
            // True when at least one WuXianLSH row has this Value.
            string sql = "SELECT Count(*) AS C FROM WuXianLSH WHERE VALUE = '" + EscapeSql(lsh) + "'";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            // The count comes back as object, so it is converted to text and then parsed as an
            // int.
            if (dt.Rows.Count > 0 && int.Parse(dt.Rows[0]["C"].ToString()) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 是否含有该流水
        /// </summary>
        /// <param name="lsh"></param>
        /// <returns></returns>
        public static bool ContainsLSH(string lsh, out string memo)
        {
            // Reports whether the serial number exists and returns the Memo of the first matching
            // row.
            string sql = "SELECT UID,Memo FROM WuXianLSH WHERE VALUE = '" + EscapeSql(lsh) + "'";
            // The out parameter is set to an empty string before the query, so it has a value on
            // the false path as well.
            memo = "";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (dt.Rows.Count > 0)
            {
                // A database NULL in Memo reads as DBNull, whose ToString is an empty string.
                memo = dt.Rows[0]["Memo"].ToString();
                return true;
            }
            return false;
        }

        /// <summary>
        /// 插入流水信息
        /// </summary>
        /// <param name="lsh"></param>
        /// <param name="memo"></param>
        /// <returns></returns>
        public static bool InsertLSH(string lsh, string memo = "")
        {
            // Before every insert, rows whose AddTime is three days old or older are deleted.
            // ContainsLSH therefore only sees roughly the last three days: at 10:00, a row added
            // three days earlier at 09:59 is removed.
            string clearSql = "DELETE FROM WuXianLSH WHERE AddTime <= '" + DateTime.Now.AddDays(-3).ToString("yyyy-MM-ddTHH:mm:ss") + "'";
            // The new row gets a UID from CommonTool.GetGuid and an escaped Value and Memo.
            // AddTime uses the same ISO 8601 format as the cleanup cutoff, which SQL Server
            // converts to datetime whatever its language setting.
            string insertSql = string.Format("INSERT INTO WuXianLSH(UID,Value,Memo,AddTime) VALUES('{0}','{1}','{2}','{3}')",
                CommonTool.GetGuid(), EscapeSql(lsh), EscapeSql(memo), DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
            // Both statements are sent to ExecuteBatch together, cleanup first. The returned bool
            // is ExecuteBatch's own result.
            return DataManager.Instance.ExecuteBatch(new string[] { clearSql, insertSql });
        }

        /// <summary>
        /// 插入流水信息
        /// </summary>
        /// <param name="lsh"></param>
        /// <param name="memo"></param>
        /// <returns></returns>
        public static bool InsertLSH(IDbCommand cmd, string lsh, string memo = "")
        {
            string clearSql = "DELETE FROM WuXianLSH WHERE AddTime <= '" + DateTime.Now.AddDays(-3).ToString("yyyy-MM-ddTHH:mm:ss") + "'";
            string insertSql = string.Format("INSERT INTO WuXianLSH(UID,Value,Memo,AddTime) VALUES('{0}','{1}','{2}','{3}')",
                CommonTool.GetGuid(), EscapeSql(lsh), EscapeSql(memo), DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
            // Same cleanup and insert, run through the caller's command.
            return DataManager.Instance.ExecuteBatch(cmd, new string[] { clearSql, insertSql });
        }

        /// <summary>
        /// 获取整单折扣列表
        /// </summary>
        /// <param name="orderID">整单ID</param>
        /// <returns>整单折扣列表</returns>
        public static List<OrderZheKou> GetOrderZheKouList(string orderID)
        {
            // BAK2 <> '0' drops rows whose BAK2 is '0'. Rows with NULL BAK2 are dropped as well,
            // because a comparison with NULL is never true in SQL.
            string sql = "SELECT * FROM OrderZheKou WHERE OrderID='" + EscapeSql(orderID) + "' AND BAK2 <> '0'";
            return DataManager.Instance.ExecuteQueryReturnTable(sql).ToEntityList<OrderZheKou>();
        }

        /// <summary>
        /// 获取OrderZheKou对象
        /// </summary>
        /// <param name="orderID">整单编号</param>
        /// <returns>OrderZheKou对象</returns>
        public static OrderZheKou GetOrderZheKou(string orderID)
        {
            // Unlike GetOrderZheKouList, this applies no BAK2 filter and returns only the first
            // matching row; null when none.
            string sql = "SELECT * FROM OrderZheKou WHERE OrderID ='" + EscapeSql(orderID) + "'";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0].ToEntity<OrderZheKou>();
            }
            return null;
        }

        /// <summary>
        /// 从服务器上更新系统设置
        /// </summary>
        /// <param name="keys">key1|key2|key3</param>
        /// <returns></returns>
        public static bool UpdateSystemConfigsFromServer(string keys)
        {
            // Both the store ID and the group ID from UserManager are needed. If either is 0, the
            // method returns false without sending a request.
            int currentStoreID = UserManager.CurrentStoreID;
            int currentGroupID = UserManager.CurrentGroupID;
            if (currentStoreID == 0 || currentGroupID == 0)
                return false;
            bool updateSuccess = false;
            // Posts the key list as the form-urlencoded body to the GetSystemConfigList handler,
            // with the group and store IDs in the query string.
            var result = WebTool.PostHttpResult<string>(Settings.BaseDataUrl + "/AjaxHandler.ashx?methodName=GetSystemConfigList&groupID=" + currentGroupID + "&storeID=" + currentStoreID,
                keys, true, "", "application/x-www-form-urlencoded");
            // On ResultCode 0, the JSON text in Data is parsed into a dictionary. Each key and
            // value is then written into Settings as a string.
            if (result.ResultCode == 0)
            {
                Dictionary<string, object> kvDic = JsonTool.ToDictionary(result.Data);
                foreach (var key in kvDic.Keys)
                {
                    // Waits at least a millisecond before each write, so n keys take at least n
                    // milliseconds in total.
                    System.Threading.Thread.Sleep(1);
                    Settings.SetSystemConfig(key, kvDic[key].ToString());
                }
                // Success means the request returned ResultCode 0; it does not check that every
                // requested key came back.
                updateSuccess = true;
            }
            return updateSuccess;
        }

        /// <summary>
        /// 从服务器上获取单个配置
        /// </summary>
        /// <param name="configKey"></param>
        /// <returns></returns>
        public static HandleResult GetSystemConfigOnline(string configKey)
        {
            // A new HandleResult starts failed (ResultCode 1), so any path that does not set
            // success returns a failure. A failed HTTP request therefore returns with an empty
            // Message.
            HandleResult result = new HandleResult();
            int currentStoreID = UserManager.CurrentStoreID;
            int currentGroupID = UserManager.CurrentGroupID;
            if (currentStoreID == 0 || currentGroupID == 0)
            {
                result.SetFail("未获取到门店号");
                return result;
            }
            // Same endpoint and body format as UpdateSystemConfigsFromServer, but it goes through
            // TryPostHttpResult.
            var requestResult = WebTool.TryPostHttpResult<string>(Settings.BaseDataUrl + "/AjaxHandler.ashx?methodName=GetSystemConfigList&groupID=" + currentGroupID + "&storeID=" + currentStoreID,
                configKey, true, 3, "", "application/x-www-form-urlencoded");
            if (requestResult.ResultCode == 0)
            {
                Dictionary<string, object> kvDic = JsonTool.ToDictionary(requestResult.Data);
                // Every key the server returns is written into Settings, not just configKey.
                foreach (var key in kvDic.Keys)
                {
                    Settings.SetSystemConfig(key, kvDic[key].ToString());
                }
                // Succeeds only if the response has exactly configKey. Its value is returned as a
                // string in Data.
                if (kvDic.TryGetValue(configKey, out object configValue))
                {
                    result.Data = configValue.ToString();
                    result.CompleteSuccess = true;
                }
                else
                {
                    result.SetFail("未获取到配置");
                }
            }
            return result;
        }
    }
}
