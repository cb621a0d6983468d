/*
 * Keeps two kinds of in-memory cache. The first is a static key/value store shared across the
 * process (cacheDatas with GetData, SetData and RemoveData). The second, held per Cache instance,
 * is a table cache that loads base data tables from the database through DataManager on first
 * request and serves them from baseDataList afterwards. The Instance property picks plain Cache or
 * SqlCache to match DataManager.UsingSqlServer. GetBaseDataRows, GetJsonData and Delete all build
 * on GetBaseData and the cached tables, while SqlCache answers its JSON queries straight from the
 * database.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Com.Dalvedex.Common
{
    /// <summary>
    /// 缓存管理
    /// </summary>
    public class Cache
    {
        /// <summary>
        /// Keys are upper-case table names; each access in this class upper-cases the name first.
        /// </summary>
        public SortedList<string, DataTable> baseDataList = new SortedList<string, DataTable>();

        private Dictionary<string, object> systemParamList = new Dictionary<string, object>();

        /// <summary>
        /// Guards baseDataList; the static key/value store locks on cacheDatas itself instead.
        /// </summary>
        private static object lockRef = new object();
        private static Cache instance = null;

        private static SortedList<string, object> cacheDatas;

        static Cache()
        {
            cacheDatas = new SortedList<string, object>();
        }

        /// <summary>
        /// Looks up the trimmed key, so " a " and "a" refer to the same entry.
        /// </summary>
        public static bool ContainsData(string key)
        {
            return cacheDatas.ContainsKey(key.Trim());
        }

        /// <summary>
        /// Returns null both when the key is absent and when null was stored under it.
        /// </summary>
        public static object GetData(string key)
        {
            lock (cacheDatas)
            {
                if (cacheDatas.ContainsKey(key.Trim()))
                    return cacheDatas[key.Trim()];
                return null;
            }
        }

        /// <summary>
        /// Returns null when the key is absent or when the stored value is not a T.
        /// </summary>
        public static T GetData<T>
(string key) where T : class
        {
            return GetData(key) as T;
        }

        /// <summary>
        /// Unlike the other readers, this overload uses the key untrimmed, and the cast throws if
        /// the stored value is not a T.
        /// </summary>
        public static T GetData<T>
(string key, T defaultData)
        {
            lock (cacheDatas)
            {
                if (cacheDatas.ContainsKey(key))
                    return (T)cacheDatas[key];
                else
                    return defaultData;
            }
        }

        /// <summary>
        /// Adds or replaces the value under the trimmed key.
        /// </summary>
        public static void SetData(string key, object data)
        {
            lock (cacheDatas)
                cacheDatas[key.Trim()] = data;
        }

        /// <summary>
        /// Removes by the key as given, untrimmed, and returns false if it was not present.
        /// </summary>
        public static bool RemoveData(string key)
        {
            bool result = false;
            lock (cacheDatas)
                result = cacheDatas.Remove(key);

            return result;
        }

        /// <summary>
        /// Also clears the table cache of the current Instance, which may create that instance
        /// first.
        /// </summary>
        public static void ClearAll()
        {
            lock (cacheDatas)
                cacheDatas.Clear();

            Cache.Instance.Clear();
        }


        /// <summary>
        /// Recreated when none exists yet or when its exact type no longer matches
        /// DataManager.UsingSqlServer. For example, if UsingSqlServer becomes true while a plain
        /// Cache is held, that cache's tables are cleared and a new SqlCache replaces it. Because
        /// SqlCache derives from Cache, the check compares exact types.
        /// </summary>
        public static Cache Instance
        {
            get
            {
                if (object.Equals(null, instance) || ((!DataManager.UsingSqlServer) && object.Equals(instance.GetType(), typeof(SqlCache))) || (DataManager.UsingSqlServer && (!object.Equals(instance.GetType(), typeof(SqlCache)))))
                {
                    if (!object.Equals(null, instance))
                        instance.Clear();
                    if (!DataManager.UsingSqlServer)
                        instance = new Cache();
                    else
                        instance = new SqlCache();
                }
                return instance;
            }
        }


        /// <summary>
        /// 从缓存中获取基础数据。
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public virtual DataTable GetBaseData(string tableName)
        {
            DataTable result = null;

            try
            {
                //获取基础数据时，尝试最多三次，防止又其他线程（主要是同步野火）同时调用导致异常
                int tryTimes = 3;
                int tryIndex = 1;
                // Repeats only while result is still null, for up to three passes. An exception
                // skips the remaining passes and is logged by the outer catch, and the method
                // returns whatever result held at that point.
                while (object.Equals(null, result) && (tryIndex <= tryTimes))
                {
                    // Upper-casing makes the name match both the cache keys and the special table
                    // names below.
                    tableName = tableName.ToUpper();
                    if (!ContainsTable(tableName))
                    {
                        if (object.Equals("BASEDISH", tableName))
                        {
                            // Rows whose TypeID equals CurrentStoreID followed by 11111 are kept
                            // even when their type is disabled.
                            result = DataManager.Instance.ExecuteQueryReturnTable("SELECT BaseDish.*, BaseDishType.TypeName,IFNULL(DishItemBg.BgColor,'')  AS BgColor,IFNULL (DishItemBg.ForeColor,'') AS ForeColor,IFNULL(DishItemBg.BmpPath,'') AS BmpPath FROM BaseDish with(nolock) INNER JOIN BaseDishType with(nolock)  ON BaseDish.TypeID = BaseDishType.UID LEFT JOIN DishItemBg with(nolock) ON BaseDish.UID = DishItemBg.ItemID WHERE BaseDishType.IsEnable=1 OR BaseDish.TypeID = '" + UserManager.CurrentStoreID + "11111'", null);
                            foreach (DataRow row in result.Rows)
                            {
                                // A null IsSelfHelp is set to 0. Because of the else-if,
                                // SpecsDishUID is filled with an empty string only on rows whose
                                // IsSelfHelp was already set.
                                if (object.Equals(null, row["IsSelfHelp"]) || object.Equals(DBNull.Value, row["IsSelfHelp"]))
                                {
                                    row["IsSelfHelp"] = 0;
                                    // Accepting each change keeps the row Unchanged, so the cached
                                    // table carries no pending edits.
                                    row.AcceptChanges();
                                }
                                else if (object.Equals(null, row["SpecsDishUID"]) || object.Equals(DBNull.Value, row["SpecsDishUID"]))
                                {
                                    row["SpecsDishUID"] = "";
                                    row.AcceptChanges();
                                }
                            }
                            result.AcceptChanges();
                        }
                        else if (object.Equals("BASEDISHTYPE", tableName))
                        {
                            // Same rule as BASEDISH: disabled types are left out except the one
                            // whose UID is CurrentStoreID followed by 11111, and a null IsSelfHelp
                            // becomes 0.
                            result = DataManager.Instance.ExecuteQueryReturnTable("SELECT * FROM BaseDishType with(nolock) WHERE IsEnable=1 OR UID = '" + UserManager.CurrentStoreID + "11111'", null);
                            foreach (DataRow row in result.Rows)
                            {
                                if (object.Equals(null, row["IsSelfHelp"]) || object.Equals(DBNull.Value, row["IsSelfHelp"]))
                                {
                                    row["IsSelfHelp"] = 0;
                                    row.AcceptChanges();
                                }

                            }
                            result.AcceptChanges();
                        }
                        else if (object.Equals("BASEZUOFA", tableName))
                        {
                            // Keeps only enabled ZuoFa rows that are either untyped or of an
                            // enabled type; rows lacking a type Memo sort under the fallback
                            // string '99999'.
                            result = DataManager.Instance.ExecuteQueryReturnTable("SELECT BaseZuoFa.*,IFNULL(BaseZuoFaType.UID,'') AS TypeID,BaseZuoFaType.TypeName  from  BaseZuoFa with(nolock) left JOIN  BaseZuoFaType with(nolock)  ON BaseZuoFaType.UID = BaseZuoFa.ZuoFaTypeID WHERE  BaseZuoFa.IsEnable = 1 AND (BaseZuoFaType.IsEnable = 1 OR IFNULL(BaseZuoFa.ZuoFaTypeID,'') = '') ORDER BY IFNULL(BaseZuoFaType.Memo,'99999'),BaseZuoFa.Memo,BaseZuoFa.AddTime", null);
                        }
                        else if (object.Equals("BASECAIWUKEMU", tableName))
                        {
                            // Rows without a matching type get an empty TypeID and use their own
                            // CWKMName as TypeName.
                            result = DataManager.Instance.ExecuteQueryReturnTable("SELECT BaseCaiWuKeMu.*,IFNULL(BaseCaiWuKeMuType.UID,'') As TypeID,IFNULL(BaseCaiWuKeMuType.Name,BaseCaiWuKeMu.CWKMName) As TypeName FROM BaseCaiWuKeMu with(nolock) LEFT JOIN BaseCaiWuKeMuType with(nolock) ON BaseCaiWuKeMu.CWKMTypeID = BaseCaiWuKeMuType.UID order by BaseCaiWuKeMuType.UID", null);

                        }
                        else if (object.Equals("BASEUSERJUESE", tableName))
                        {
                            result = DataManager.Instance.ExecuteQueryReturnTable("SELECT BaseUserJueSe.*,BaseJueSe.RightIds FROM BaseUserJueSe with(nolock) INNER JOIN BaseJueSe with(nolock) ON BaseUserJueSe.JueSeUID = BaseJueSe.UID", null);
                        }
                        else if (object.Equals("BASEUSERRIGHT", tableName))
                        {
                            result = DataManager.Instance.ExecuteQueryReturnTable("SELECT BaseUserRight.UID, BaseUserRight.StoreID, BaseUserRight.RightID, BaseUserRight.UserID, \r\n                      BaseUserRight.IsAllow, BaseUserRight.AddTime, BaseUserRight.AddUser, BaseUserRight.UpdateTime, \r\n                      BaseUserRight.UpdateUser, SysRight.RightName,SysRight.RightType \r\n FROM  BaseUserRight with(nolock) INNER JOIN SysRight with(nolock) ON BaseUserRight.RightID = SysRight.RightID ", null);
                        }
                        else if (object.Equals("BASEZHUOTAI", tableName))
                        {
                            result = DataManager.Instance.ExecuteQueryReturnTable("SELECT BaseZhuoTai.*,BaseTingMianLouCeng.TMLCName FROM BaseZhuoTai with(nolock) INNER JOIN BaseTingMianLouCeng with(nolock) ON BaseZhuoTai.TMLCID = BaseTingMianLouCeng.UID", null);
                        }
                        else
                            result = DataManager.Instance.ExecuteQueryReturnTable("SELECT * FROM " + tableName + " with(nolock)", null);

                        // Only non-null results are cached, so a load that returned null is tried
                        // again on the next pass and on the next call.
                        if (!object.Equals(null, result))
                            this.SetTableCache(tableName, result);
                    }
                    else
                        result = baseDataList[tableName];
                    tryIndex++;
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("Cache GetBaseData():\r\n" + e.ToString());
            }
            return result;
        }

        /// <summary>
        /// 从缓存中获取基础数据。
        /// </summary>
        /// <param name="tableName">表</param>
        /// <param name="condition">查询条件</param>
        /// <param name="orderStr">排序条件</param>
        /// <returns></returns>
        public virtual DataRow[] GetBaseDataRows(string tableName, string condition, string orderStr = "")
        {
            // Returns an empty array when the table could not be loaded; condition and orderStr
            // use DataTable expression syntax, not SQL.
            DataTable dt = GetBaseData(tableName);
            if (!object.Equals(null, dt))
                return dt.Select(condition, orderStr);

            return new DataRow[0];
        }


        /// <summary>
        /// 获取json基础数据(适合大数据)
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="condition"></param>
        /// <param name="orderStr"></param>
        /// <returns></returns>
        public virtual string GetJsonData(string tableName, string condition, string orderStr)
        {
            // Starts as an empty JSON array, so a table that could not be loaded still yields
            // valid JSON.
            string result = "[]";

            System.Data.DataTable dt = this.GetBaseData(tableName);
            if (!object.Equals(null, dt))
                result = JsonTool.Serialize(EntityTool.ToDictionaryList(dt.Select(condition, orderStr)));

            return result;
        }

        /// <summary>
        /// dataMember is ignored here; only SqlCache uses it.
        /// </summary>
        public virtual string GetJsonData(string tableName, string dataMember, string condition, string orderStr)
        {
            return GetJsonData(tableName, condition, orderStr);
        }

        /// <summary>
        /// 设置缓存
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="result"></param>
        protected void SetTableCache(string tableName, DataTable result)
        {
            lock (lockRef)
                this.baseDataList[tableName.ToUpper()] = result;
        }

        /// <summary>
        /// 查询表是否有缓存。
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public bool ContainsTable(string tableName)
        {
            bool result = false;
            lock (lockRef)
                result = this.baseDataList.ContainsKey(tableName.ToUpper());

            return result;
        }

        /// <summary>
        /// 清空缓存。
        /// </summary>
        public void Clear()
        {
            lock (lockRef)
                this.baseDataList.Clear();
        }

        /// <summary>
        /// 清空指定表的缓存。
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public bool Clear(string tableName)
        {
            // Returns false when the table was not cached; either way, the next GetBaseData call
            // for it reloads from the database.
            lock (lockRef)
                return this.baseDataList.Remove(tableName.ToUpper());
        }

        /// <summary>
        /// 从表中删除记录并同时清除本地缓存.
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="condition"></param>
        /// <returns></returns>
        public virtual bool Delete(string tableName, string condition)
        {
            // The database delete comes first, and the cache is touched only if it reports
            // success.
            bool result = DataManager.Instance.ExecuteNonQuery("DELETE FROM " + tableName + " WHERE " + condition);
            if (!result)
                return result;

            DataTable dtCache = null;
            if (ContainsTable(tableName.ToUpper()))
                dtCache = baseDataList[tableName.ToUpper()];
            if (object.Equals(null, dtCache))
                return result;

            // The same condition string is used as a DataTable filter, so it must be valid both as
            // SQL and as a DataTable expression.
            System.Data.DataRow[] rowList = dtCache.Select(condition);
            if (rowList.Length == 0)
                return result;

            foreach (System.Data.DataRow row in rowList)
                row.Delete();
            // AcceptChanges removes the rows marked as deleted, so the cached table matches the
            // database without a reload.
            dtCache.AcceptChanges();

            return result;
        }
    }

    /// <summary>
    /// Used when DataManager.UsingSqlServer is set. Its JSON queries always go to the database,
    /// while GetBaseData still uses the inherited table cache.
    /// </summary>
    public class SqlCache : Cache
    {
        /// <summary>
        /// 获取json基础数据(适合小数据)
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="condition"></param>
        /// <returns></returns>
        public override string GetJsonData(string tableName, string condition, string orderStr)
        {
            // Passes an empty dataMember, so the query selects all columns.
            return GetJsonData(tableName, "", condition, orderStr);
        }

        /// <summary>
        /// 获取json基础数据(适合小数据)
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="dataMember">查询语句中仅出现与<paramref name="condition" />、<paramref name="orderStr" />中的字段，防止SQL注入</param>
        /// <param name="condition">查询语法中的条件语句关键词WHERE后面的语法：Field like value</param>
        /// <param name="orderStr">查询语法中的排序语句关键词ORDER BY后面的语法：Field DESC|ASC</param>
        /// <returns></returns>
        public override string GetJsonData(string tableName, string dataMember, string condition, string orderStr)
        {
            if (string.IsNullOrWhiteSpace(tableName))
                return "[]";

            // Built by concatenation: with tableName T, dataMember "A,B", condition "X=1" and
            // orderStr "A", the text becomes SELECT A,B FROM T with(nolock)  WHERE X=1 ORDER BY A.
            string sql = "SELECT * FROM " + tableName + " with(nolock) ";
            if (!string.IsNullOrWhiteSpace(dataMember))
                sql = "SELECT " + dataMember + " FROM " + tableName + " with(nolock) ";
            if (!string.IsNullOrWhiteSpace(condition))
                sql = sql + " WHERE " + condition;
            if (!string.IsNullOrWhiteSpace(orderStr))
                sql = sql + " ORDER BY " + orderStr;
            var dt = DataManager.Instance.ExecuteQueryReturnTable(sql, (System.Data.Common.DbCommand)null);
            // A null table from DataManager yields an empty JSON array.
            if (object.Equals(null, dt))
                return "[]";

            return JsonTool.Serialize(EntityTool.ToDictionaryList(dt));
        }
    }
}
