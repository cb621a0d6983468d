/*
 * Converts between entity objects, dictionaries keyed by member name, DataTables and DataRows
 * using reflection, and builds simple SELECT statements whose results are mapped back into
 * entities. Mapping into an entity creates a new instance, looks up each source key or column as a
 * public instance property ignoring case, skips missing or read-only properties, writes null for
 * null or DBNull, and converts mismatched values with Convert.ChangeType into the property's
 * non-nullable underlying type. The query helpers name the table after the entity type, run the
 * statement through DataManager.Instance and hand the resulting table to the row mappers. The
 * cache variants store non-null results under keys derived from the type name.
 */
using Com.Dalvedex.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Com.Dalvedex.Common
{
    /// <summary>
    /// 实体对象工具
    /// </summary>
    public static class EntityTool
    {
        /// <summary>
        /// 把entity转为词典
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static Dictionary<string, object> FromEntity<T>(T entity) where T : new()
        {
            // Reads public fields, not properties, so an entity that exposes only properties
            // yields an empty dictionary; keys are the exact field names.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            // GetType is called on the entity, so it must be non-null, and its runtime type, not
            // T, decides which fields are read.
            foreach (FieldInfo f in entity.GetType().GetFields())
            {
                dic.Add(f.Name, f.GetValue(entity));
            }
            return dic;
        }

        /// <summary>
        /// 把词典转为Entity
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dic"></param>
        /// <returns></returns>
        public static T ToEntity<T>(Dictionary<string, object> dic) where T : new()
        {
            // A null dictionary yields default(T), which is null for reference types, rather than
            // an empty entity.
            if (Equals(null, dic))
            {
                return default(T);
            }
            T result = (T)Activator.CreateInstance(typeof(T));
            foreach (string name in dic.Keys)
            {
                try
                {
                    // Matching ignores case, so a key "USERNAME" fills a property named UserName;
                    // if two properties differ only by case the lookup throws, and the catch below
                    // skips that key.
                    PropertyInfo info = result.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (Equals(null, info))
                    {
                        continue;
                    }
                    if (!info.CanWrite)
                    {
                        continue;
                    }
                    // Null and DBNull are treated alike and both write null into the property.
                    if (Equals(null, dic[name]) || Convert.IsDBNull(dic[name]))
                    {
                        info.SetValue(result, null, null);
                    }
                    else if (!Equals(info.PropertyType, dic[name].GetType()))
                    {
                        // Example: the dictionary holds a long 5 and the property is int?, so the
                        // target becomes int and ChangeType yields int 5. A string "abc" for an
                        // int property makes ChangeType throw; the empty catch then drops only
                        // that key, and the property keeps its constructed value.
                        Type unboxingType = Nullable.GetUnderlyingType(info.PropertyType);
                        if (unboxingType == null)
                            unboxingType = info.PropertyType;
                        info.SetValue(result, Convert.ChangeType(dic[name], unboxingType), null);
                    }
                    else
                    {
                        // Exact type match, so the value is assigned as it is.
                        info.SetValue(result, dic[name], null);
                    }
                }
                catch { }
            }
            return result;
        }

        /// <summary>
        /// 把Dictionary转为List
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static List<T> ToEntityList<T>(List<Dictionary<string, object>> list) where T : new()
        {
            List<T> result = new List<T>();
            // A null list gives an empty list, not null; ToDictionaryList<T> returns null in the
            // same case.
            if (Equals(null, list))
            {
                return result;
            }
            foreach (Dictionary<string, object> row in list)
            {
                // Each row goes through the dictionary mapper, so a bad value skips a single
                // property and no row is dropped.
                result.Add(ToEntity<T>(row));
            }
            return result;
        }

        /// <summary>
        /// 把DataTable转为 List
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="table"></param>
        /// <returns></returns>
        public static List<T> ToEntityList<T>(DataTable table) where T : new()
        {
            if (Equals(null, table))
            {
                return new List<T>();
            }

            // Select() with no filter returns every row of the table as an array, which reuses the
            // DataRow[] overload.
            return ToEntityList<T>(table.Select());
        }

        /// <summary>
        /// 把DataRows转为List
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="rows"></param>
        /// <returns></returns>
        public static List<T> ToEntityList<T>(DataRow[] rows) where T : new()
        {
            List<T> result = new List<T>();
            if (rows.Length == 0)
            {
                return result;
            }
            foreach (DataRow row in rows)
            {
                try
                {
                    // Any exception from ToEntity(DataRow), such as a failed conversion, drops the
                    // whole row without notice, so the result can hold fewer items than there are
                    // rows.
                    result.Add(ToEntity<T>(row));
                }
                catch { }    

            }
            return result;
        }

        /// <summary>
        /// 把行转为Entity
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="row"></param>
        /// <returns></returns>
        public static T ToEntity<T>(DataRow row) where T : new()
        {
            DataTable table = row.Table;
            if (Equals(null, table))
            {
                // A row without a table has no column names to match, so it is rejected with an
                // exception instead of mapping nothing.
                throw new ApplicationException("无法找到表定义");
            }
            T result = (T)Activator.CreateInstance(typeof(T));
            int length = row.ItemArray.Length;

            // Values are paired with columns by position: ItemArray[i] belongs to
            // table.Columns[i], whose name picks the property.
            for (int i = 0; i < length; i++)
            {
                PropertyInfo info = result.GetType().GetProperty(table.Columns[i].ColumnName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

                if (info == null)
                {
                    continue;
                }
                if (!info.CanWrite)
                {
                    continue;
                }
                if (Equals(null, row[i]) || Convert.IsDBNull(row[i]))
                {
                    info.SetValue(result, null, null);
                }
                else if (!Equals(info.PropertyType, row[i].GetType()))
                {
                    Type unboxingType = Nullable.GetUnderlyingType(info.PropertyType);
                    if (unboxingType == null)
                        unboxingType = info.PropertyType;
                    // Only this mapper handles enums and Guids. An int column value 2 for an enum
                    // property becomes the member with value 2 through Enum.ToObject. A string
                    // column for a Guid property is parsed from its text. Other mismatches go
                    // through Convert.ChangeType, and any failure propagates to the caller.
                    if (unboxingType.IsEnum)
                        info.SetValue(result, Enum.ToObject(unboxingType, row[i]), null);
                    else if (unboxingType == typeof(Guid))
                        info.SetValue(result, new Guid(row[i].ToString()), null);
                    else
                        info.SetValue(result, Convert.ChangeType(row[i], unboxingType), null);
                }
                else
                {
                    // Exact type match, so the column value is assigned unchanged.
                    info.SetValue(result, row[i], null);
                }
            }
            return result;
        }

        /// <summary>
        /// Entity 转成 Dictionary
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static Dictionary<string, object> ToDictionary<T>(T entity)
        {
            // A null entity yields null, not an empty dictionary.
            if (Equals(null, entity))
            {
                return null;
            }
            Dictionary<string, object> dic = new Dictionary<string, object>();
            // Uses the runtime type's public properties and skips write-only ones through CanRead.
            // Keys keep the property's exact case, so the result can be fed back into ToEntity or
            // FromDictionary, which match keys ignoring case.
            foreach (PropertyInfo info in entity.GetType().GetProperties())
            {
                if (info.CanRead)
                {
                    dic.Add(info.Name, info.GetValue(entity, null));
                }
            }
            return dic;
        }

        /// <summary>
        /// Entity List 转成 Dictionary List
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="entitys"></param>
        /// <returns></returns>
        public static List<Dictionary<string, object>> ToDictionaryList<T>(List<T> entitys)
        {
            // A null list yields null; a null item inside it becomes a null dictionary through
            // ToDictionary.
            if (Equals(null, entitys))
            {
                return null;
            }
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            foreach (T entity in entitys)
            {
                list.Add(ToDictionary(entity));
            }
            return list;
        }

        /// <summary>  
        /// 通过反射，DataTable转换正实体类  
        /// </summary>  
        /// <typeparam name="T">实体类T</typeparam>  
        /// <param name="dt">dt</param>  
        /// <returns>List</returns>  
        public static List<T> ToList<T>(DataTable dt) where T : new()
        {
            // Fills a fresh list through SetList, so the mapping rules are the ones described
            // there.
            List<T> list = new List<T>();
            SetList(list, dt);
            return list;
        }

        /// <summary>  
        /// 通过反射，DataTable转换正实体类  
        /// </summary>  
        /// <typeparam name="T">实体类T</typeparam>  
        /// <param name="dt">dt</param>  
        public static void SetList<T>(List<T> list, DataTable dt) where T : new()
        {
            // Unlike ToEntityList(DataRow[]), a failed conversion here is not swallowed: it is
            // rethrown from the catch below, and rows already appended stay in the caller's list.
            // Enum and Guid targets get no special handling and go straight to Convert.ChangeType.
            try
            {
                // A null or empty table leaves the caller's list untouched.
                if (dt == null || dt.Rows.Count <= 0)
                {
                    return;
                }
                int columnCount = dt.Columns.Count;
                foreach (DataRow row in dt.Rows)
                {
                    T result = (T)Activator.CreateInstance(typeof(T));
                    for (int i = 0; i < columnCount; i++)
                    {
                        // Columns are read by index, so column i supplies both the property name
                        // and row[i].
                        PropertyInfo info = result.GetType().GetProperty(dt.Columns[i].ColumnName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

                        if (info == null)
                        {
                            continue;
                        }
                        if (!info.CanWrite)
                        {
                            continue;
                        }
                        if (Equals(null, row[i]) || Convert.IsDBNull(row[i]))
                        {
                            info.SetValue(result, null, null);
                        }
                        else if (!Equals(info.PropertyType, row[i].GetType()))
                        {
                            Type unboxingType = Nullable.GetUnderlyingType(info.PropertyType);
                            if (unboxingType == null)
                                unboxingType = info.PropertyType;
                            info.SetValue(result, Convert.ChangeType(row[i], unboxingType), null);
                        }
                        else
                        {
                            info.SetValue(result, row[i], null);
                        }
                    }
                    // The entity is appended as soon as its row is mapped, so the list grows row
                    // by row, and an exception stops it partway.
                    list.Add(result);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 把一个集合转为DataTable
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data"></param>
        /// <returns></returns>
        public static DataTable ToDataTable<T>(this IList<T> data)
            where T : class
        {
            // Column names and order follow typeof(T).GetProperties(), the compile-time T, not
            // each item's runtime type.
            PropertyInfo[] properties = typeof(T).GetProperties();
            DataTable table = new DataTable();
            for (int i = 0; i < properties.Length; i++)
            {
                PropertyInfo prop = properties[i];
                // A nullable property becomes a column of its underlying type, for example int?
                // becomes an int column, because a DataColumn cannot be typed as Nullable<>.
                table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
            }
            // One buffer is refilled for each item before Rows.Add, in the same order as the
            // columns.
            object[] values = new object[properties.Length];
            foreach (T item in data)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = properties[i].GetValue(item, null);
                }
                table.Rows.Add(values);
            }
            return table;
        }

        /// <summary>
        /// 从sql查询，返回Dictionary
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static Dictionary<string, object> ToDictionary(string sql)
        {
            // Only the first row is used; a null table or one without rows yields null.
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (Equals(null, dt) || dt.Rows.Count <= 0)
            {
                return null;
            }
            return ToDictionary(dt.Rows[0]);
        }

        /// <summary>
        /// 以字段名为键的词典
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        public static Dictionary<string, object> ToDictionary(DataRow dr)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            foreach (DataColumn col in dr.Table.Columns)
            {
                // Values are returned as stored, so a database null stays DBNull.Value instead of
                // becoming null.
                dic.Add(col.ColumnName, dr[col.ColumnName]);
            }
            return dic;
        }

        /// <summary>
        /// 把sql查询结果转为键值对List
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static List<Dictionary<string, object>> ToDictionaryList(string sql)
        {
            // The query result goes straight to the DataTable overload, so a null table gives an
            // empty list.
            return ToDictionaryList(DataManager.Instance.ExecuteQueryReturnTable(sql));
        }

        /// <summary>
        /// 把表转为字典
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static List<Dictionary<string, object>> ToDictionaryList(DataTable dt)
        {
            // A null table yields an empty list, while ToDictionaryList<T> returns null for null
            // input.
            if (Equals(null, dt))
            {
                return new List<Dictionary<string, object>>();
            }
            //把datatble转为字段名，字段值的字典
            return dt.Rows.Cast<DataRow>().Select(x =>
                    {
                        // Each row becomes a dictionary from column name to raw cell value,
                        // keeping DBNull as it is.
                        Dictionary<string, object> a = new Dictionary<string, object>();
                        foreach (DataColumn column in dt.Columns)
                        {
                            a.Add(column.ColumnName, x[column.ColumnName]);
                        }
                        return a;
                    })
                    .ToList();
        }

        /// <summary>
        /// 把行转为字典
        /// </summary>
        /// <param name="drs"></param>
        /// <returns></returns>
        public static List<Dictionary<string, object>> ToDictionaryList(DataRow[] drs)
        {
            // Each row reads its own Table.Columns, so rows from different tables give
            // dictionaries with different key sets.
            return drs.Cast<DataRow>().Select(x =>
                          {
                              Dictionary<string, object> a = new Dictionary<string, object>();
                              foreach (DataColumn column in x.Table.Columns)
                              {
                                  a.Add(column.ColumnName, x[column.ColumnName]);
                              }
                              return a;
                          })
                    .ToList();
        }

        /// <summary>
        /// 把List&lt;Dictionary&lt;string, object&gt;&gt;转为实体对象
        /// </summary>
        /// <param name="dicList"></param>
        /// <returns></returns>
        public static List<T> FromDictionaryList<T>(List<Dictionary<string, object>> dicList)
        {
            List<T> list = new List<T>();
            // A null list yields an empty list; null dictionaries inside it are not checked and
            // make FromDictionary throw.
            if (Equals(null, dicList))
            {
                return list;
            }
            foreach (Dictionary<string, object> dic in dicList)
            {
                T entity = FromDictionary<T>(dic);
                // Entities that come back null are left out, so the result can be shorter than the
                // input.
                if (!Equals(null, entity))
                    list.Add(entity);
            }

            return list;
        }

        /// <summary>
        /// 把Dictionary&lt;string, object&gt;转为对应的对象
        /// </summary>
        /// <param name="dic"></param>
        /// <returns></returns>
        public static T FromDictionary<T>(Dictionary<string, object> dic)
        {
            // T has no new() constraint, so a type without a parameterless constructor fails here
            // at run time. Unlike ToEntity(Dictionary), conversion errors are not caught, and one
            // bad value aborts the whole call.
            T t = (T)Activator.CreateInstance(typeof(T));
            foreach (string key in dic.Keys)
            {
                var value = dic[key];
                PropertyInfo info = t.GetType().GetProperty(key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (info == null)
                {
                    continue;
                }
                if (!info.CanWrite)
                {
                    continue;
                }
                if (Equals(null, value) || Convert.IsDBNull(value))
                {
                    info.SetValue(t, null, null);
                }
                else if (!Equals(info.PropertyType, value.GetType()))
                {
                    Type unboxingType = Nullable.GetUnderlyingType(info.PropertyType);
                    if (unboxingType == null)
                        unboxingType = info.PropertyType;
                    info.SetValue(t, Convert.ChangeType(value, unboxingType), null);
                }
                else
                {
                    info.SetValue(t, value, null);
                }
            }
            return t;
        }

        #region 数据库操作

        /// <summary>
        /// 使用缓存获取实体对象 （缓存Key：类名_key）
        /// </summary>
        /// <param name="key">主键</param>
        /// <param name="Condition">条件</param>
        /// <returns></returns>
        public static T GetEntityUseCache<T>(string key, string Condition, string orderStr = "") where T : Entity, new()
        {
            // Example: T named User with key "42" gives the cache key "User_42"; a blank key gives
            // just "User", shared by every call without a key.
            var cacheKey = typeof(T).Name;
            if (!string.IsNullOrWhiteSpace(key))
            {
                cacheKey += "_" + key;
            }
            T t = Cache.GetData<T>(cacheKey);
            // A null from the cache counts as a miss. Only non-null results are stored, so a
            // condition that matches nothing queries the database again on every call.
            if (Equals(null, t))
            {
                t = GetEntity<T>(Condition, orderStr);
                if (!Equals(null, t))
                    Cache.SetData(cacheKey, t);
            }

            return t;
        }

        /// <summary>
        /// 获取实体对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="condition"></param>
        /// <returns></returns>
        public static T GetEntity<T>(string condition, string orderStr = "")
            where T : new()
        {
            // Condition and order are inserted as raw SQL text. Example: GetEntity<User>("Id=1",
            // "Name") builds "SELECT * FROM User with(nolock)  WHERE Id=1 ORDER BY Name". The
            // with(nolock) table hint reads without taking shared locks.
            string sql = "SELECT * FROM " + typeof(T).Name + " with(nolock) ";
            if (!string.IsNullOrWhiteSpace(condition))
            {
                sql += " WHERE " + condition;
            }
            if (!string.IsNullOrWhiteSpace(orderStr))
            {
                sql += " ORDER BY " + orderStr;
            }
            var dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (!Equals(null, dt) && dt.Rows.Count > 0)
            {
                // Only the first row is mapped; no rows or a null table gives default(T).
                return ToEntity<T>(dt.Rows[0]);
            }
            return default(T);
        }

        /// <summary>
        /// 获取实体对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="condition"></param>
        /// <returns></returns>
        public static T GetEntity<T>(IDbCommand cmd, string condition)
            where T : new()
        {
            // Runs on the supplied command through ExecuteQuery and takes no ORDER BY, so with
            // several matching rows the database decides which one is first.
            string sql = "SELECT * FROM " + typeof(T).Name + " with(nolock) ";
            if (!string.IsNullOrWhiteSpace(condition))
            {
                sql += " WHERE " + condition;
            }
            var dt = DataManager.Instance.ExecuteQuery(cmd, sql, null);
            if (!Equals(null, dt) && dt.Rows.Count > 0)
            {
                return ToEntity<T>(dt.Rows[0]);
            }
            return default(T);
        }

        /// <summary>
        /// 获取实体对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static T GetEntityExtra<T>(string sql)
            where T : new()
        {
            // The caller writes the whole statement, so any table or join may be used; only the
            // first row is mapped.
            var dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (!Equals(null, dt) && dt.Rows.Count > 0)
            {
                return ToEntity<T>(dt.Rows[0]);
            }
            return default(T);
        }

        /// <summary>
        /// 获取实体对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static T GetEntityExtra<T>(IDbCommand cmd, string sql)
            where T : new()
        {
            // Same as the overload above, but the statement runs on the supplied command.
            var dt = DataManager.Instance.ExecuteQuery(cmd, sql, null);
            if (!Equals(null, dt) && dt.Rows.Count > 0)
            {
                return ToEntity<T>(dt.Rows[0]);
            }
            return default(T);
        }

        /// <summary>
        /// 获取实体对象列表
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="condition"></param>
        /// <returns></returns>
        public static List<T> GetEntityList<T>(string condition = "")
            where T : new()
        {
            // Blank fields and order make the full overload select every column without sorting.
            return GetEntityList<T>(condition, "", "");
        }

        /// <summary>
        /// 获取实体对象列表
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="condition"></param>
        /// <returns></returns>
        public static List<T> GetEntityList<T>(IDbCommand cmd, string condition)
            where T : new()
        {
            return GetEntityList<T>(cmd, condition, "", "");
        }

        /// <summary>
        /// 获取实体对象列表
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="condition"></param>
        /// <param name="fields"></param>
        /// <param name="orderStr"></param>
        /// <returns></returns>
        public static List<T> GetEntityList<T>(string condition, string fields, string orderStr)
            where T : new()
        {
            // Example: GetEntityList<User>("Age>18", "", "Name") builds "SELECT  *  FROM User
            // with(nolock)  WHERE Age>18 ORDER BY Name". When only some fields are listed,
            // properties without a column keep their constructed values.
            if (string.IsNullOrWhiteSpace(fields))
            {
                fields = " * ";
            }
            if (!string.IsNullOrWhiteSpace(orderStr))
            {
                orderStr = " ORDER BY " + orderStr;
            }
            if (!string.IsNullOrWhiteSpace(condition))
            {
                condition = " WHERE " + condition;
            }
            string sql = "SELECT " + fields + " FROM " + typeof(T).Name + " with(nolock) " + condition + orderStr;
            // A null table gives an empty list, and rows that fail conversion are dropped by
            // ToEntityList(DataRow[]).
            return ToEntityList<T>(DataManager.Instance.ExecuteQueryReturnTable(sql));
        }

        /// <summary>
        /// 获取实体对象列表
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="condition"></param>
        /// <param name="fields"></param>
        /// <param name="orderStr"></param>
        /// <returns></returns>
        public static List<T> GetEntityList<T>(IDbCommand cmd, string condition, string fields, string orderStr)
            where T : new()
        {
            // Builds the same statement as the overload above but runs it on the supplied command.
            if (string.IsNullOrWhiteSpace(fields))
            {
                fields = " * ";
            }
            if (!string.IsNullOrWhiteSpace(orderStr))
            {
                orderStr = " ORDER BY " + orderStr;
            }
            if (!string.IsNullOrWhiteSpace(condition))
            {
                condition = " WHERE " + condition;
            }
            string sql = "SELECT " + fields + " FROM " + typeof(T).Name + " with(nolock) " + condition + orderStr;
            return ToEntityList<T>(DataManager.Instance.ExecuteQuery(cmd, sql, null));
        }

        /// <summary>
        /// 使用缓存获取实体对象列表 （缓存Key：类名_List_key）
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="fields"></param>
        /// <param name="orderStr"></param>
        /// <returns></returns>
        public static List<T> GetEntityListUseCache<T>(string key, string condition, string fields, string orderStr) where T : Entity, new()
        {
            // Example: T named User with key "active" gives "User_List_active". An empty list is
            // not null, so a query with no rows is cached as well.
            var cacheKey = typeof(T).Name + "_List";
            if (!string.IsNullOrWhiteSpace(key))
            {
                cacheKey += "_" + key;
            }
            List<T> t = Cache.GetData<List<T>>(cacheKey);
            if (Equals(null, t))
            {
                t = GetEntityList<T>(condition, fields, orderStr);
                if (!Equals(null, t))
                    Cache.SetData(cacheKey, t);
            }

            return t;
        }

        /// <summary>
        /// 获取实体对象列表
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static List<T> GetEntityListExtra<T>(string sql)
            where T : new()
        {
            // The caller supplies the complete statement; the mapping rules are those of
            // ToEntityList(DataTable).
            return ToEntityList<T>(DataManager.Instance.ExecuteQueryReturnTable(sql));
        }

        /// <summary>
        /// 获取实体对象列表
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static List<T> GetEntityListExtra<T>(IDbCommand cmd, string sql)
            where T : new()
        {
            // Same as above, run on the supplied command.
            return ToEntityList<T>(DataManager.Instance.ExecuteQuery(cmd, sql, null));
        }

        #endregion



    }
}
