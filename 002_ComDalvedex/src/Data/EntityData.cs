/*
 * Builds SQL statement text for data entities by reflecting over their public readable properties
 * and runs it through DataManager. Entity derives the table name from the runtime class name.
 * GetColumns picks the properties that become columns, skipping any marked NoGenerateSql, and
 * GetParamStr turns each value into an inline SQL literal. InsertSql, UpdateSql and DeleteSql
 * assemble the statements from those pieces. Update and Delete key on a UID property, and a
 * StoreID of 0 is replaced with UserManager.CurrentStoreID when writing.
 */
using Com.Dalvedex.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 自动生成的数据库的实体
    /// </summary>
    public class EntityData
    {
        public EntityData()
        {
        }
    }


    /// <summary>
    /// 实体抽象类
    /// <para>包含【Dictionary】字典类型属性值，包含【InsertSql】插入语句和【UpdateSql】更新语句</para>
    /// </summary>
    public abstract class Entity
    {
        /// <summary>
        /// 表具体名称 
        /// <para>默认为实体类名</para>
        /// </summary>
        protected string DefaultTableName { get; set; }
        public Entity()
        {
            // The runtime type name is used, so a BaseDishPeiCai instance targets table
            // BaseDishPeiCai. Subclasses can reassign it because the setter is protected.
            DefaultTableName = this.GetType().Name;
        }

        /// <summary>
        /// 转换成字典数据
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, object> ToDictionary()
        {
            // Unlike GetColumns, this applies no attribute filter. It therefore includes
            // NoGenerateSql properties and the InsertSql/UpdateSql/DeleteSql properties, and their
            // getters run during this call.
            Dictionary<string, object> dists = new Dictionary<string, object>();
            System.Reflection.PropertyInfo[] pros = this.GetType().GetProperties();
            foreach (System.Reflection.PropertyInfo pro in pros)
            {
                if (pro.CanRead)
                {
                    dists.Add(pro.Name, pro.GetValue(this, null));
                }
            }
            return dists;
        }

        /// <summary>
        /// 根据需要序列化的标记获取序列化的列
        /// </summary>
        /// <returns></returns>
        protected Dictionary<string, object> GetColumns()
        {
            Dictionary<string, object> dists = new Dictionary<string, object>();

            System.Reflection.PropertyInfo[] pros = this.GetType().GetProperties();
            foreach (System.Reflection.PropertyInfo pro in pros)
            {
                if (pro.CanRead)
                {
                    bool canSerialization = true;

                    // 只需要序列化的属性
                    List<CustomAttributeData> cAttributeDatas = pro.CustomAttributes.ToList();
                    foreach (CustomAttributeData cAttributeData in cAttributeDatas)
                    {
                        // Matching is by the attribute's type name string. This exclusion keeps
                        // the SQL text properties out of GetColumns; otherwise their getters would
                        // call GetColumns again without end.
                        if (string.Equals(cAttributeData.AttributeType.Name, "NoGenerateSqlAttribute"))
                        {
                            canSerialization = false;
                            break;
                        }
                    }
                    if (canSerialization)
                    {
                        dists.Add(pro.Name, pro.GetValue(this, null));
                    }
                }
            }
            return dists;
        }

        /// <summary>
        /// 获取Insert语句
        /// </summary>
        [NoGenerateSql]
        [NoSerialize]
        public string InsertSql
        {
            get
            {
                string sqlStr = "";
                Dictionary<string, object> dists = this.GetColumns();
                sqlStr = "INSERT INTO " + this.DefaultTableName + "(";
                string temp = "VALUES(";
                foreach (string key in dists.Keys)
                {
                    // Null-valued properties are left out of both the column list and the VALUES
                    // list, so those columns take whatever the table supplies.
                    if (!object.Equals(null, dists[key]))//如果对象空，则不加入
                    {
                        string keyStr = GetParamStr(key, dists[key]);
                        // A StoreID rendered as "0" (name compared case-insensitively) is swapped
                        // for the current user's store ID.
                        if (string.Equals(key, "StoreID", StringComparison.CurrentCultureIgnoreCase) && string.Equals(keyStr, "0"))
                        {
                            keyStr = Com.Dalvedex.Common.UserManager.CurrentStoreID.ToString();
                        }
                        sqlStr = sqlStr + key + ",";
                        temp = temp + keyStr + ",";
                    }
                }
                // Both lists end with a comma, which is removed here. For example, UID "a" and
                // StoreID 3 produce INSERT INTO T(UID,StoreID) VALUES('a',3).
                sqlStr = sqlStr.Remove(sqlStr.Length - 1, 1) + ") " + temp.Remove(temp.Length - 1, 1) + ")";
                return sqlStr;
            }
        }

        /// <summary>
        /// 获取Update语句  【必须要求主键UID】
        /// Key 都统一为 UID
        /// </summary>
        [NoGenerateSql]
        [NoSerialize]
        public string UpdateSql
        {
            get
            {
                //Update 语句   Key 都统一为 UID
                string sqlStr = "";
                Dictionary<string, object> dists = this.GetColumns();
                // Without a UID property an empty string is returned, and Update treats that as
                // zero rows affected.
                if (!dists.ContainsKey("UID"))
                {
                    return "";
                }
                string uid = dists["UID"].ToString();
                sqlStr = "UPDATE " + this.DefaultTableName + " SET ";
                foreach (string key in dists.Keys)
                {
                    // UID is excluded from SET because it becomes the WHERE key below. The name
                    // check is case-sensitive.
                    if (!object.Equals("UID", key) && !object.Equals(null, dists[key]))//如果对象空，则不加入
                    {
                        string keyStr = GetParamStr(key, dists[key]);
                        if (string.Equals(key, "StoreID", StringComparison.CurrentCultureIgnoreCase) && string.Equals(keyStr, "0"))
                        {
                            keyStr = Com.Dalvedex.Common.UserManager.CurrentStoreID.ToString();
                        }
                        sqlStr = sqlStr + key + "=" + keyStr + ",";

                    }
                }
                string uidValue = GetParamStr("UID", dists["UID"]);
                // Removes the trailing comma left by the loop before appending the key condition.
                sqlStr = sqlStr.Substring(0, sqlStr.Length - 1) + " WHERE UID = " + uidValue;//处理最后一位为逗号的问题
                return sqlStr;
            }
        }

        /// <summary>
        /// 获取Delete语句  【必须要求主键UID】
        /// Key 都统一为 UID
        /// </summary>
        [NoGenerateSql]
        [NoSerialize]
        public string DeleteSql
        {
            get
            {
                //Delete 语句   Key 都统一为 UID
                string sqlStr = "";
                Dictionary<string, object> dists = this.GetColumns();
                if (!dists.ContainsKey("UID"))
                {
                    return "";
                }
                string uid = dists["UID"].ToString();
                sqlStr = "DELETE FROM " + this.DefaultTableName + " WHERE UID = " + GetParamStr("UID", dists["UID"]);
                return sqlStr;
            }
        }

        /// <summary>
        /// 基础插入默认会全部Sql执行
        /// </summary>
        /// <returns></returns>
        public virtual bool Insert()
        {
            // Returns the success flag from DataManager, whereas Update returns the affected row
            // count.
            return DataManager.Instance.ExecuteNonQuery(InsertSql);
        }

        /// <summary>
        /// 基础更新默认会全部Sql执行
        /// </summary>
        /// <returns></returns>
        public virtual int Update()
        {
            var updateSql = this.UpdateSql;
            if (string.IsNullOrWhiteSpace(updateSql))
            {
                return 0;
            }
            return DataManager.Instance.ExecuteNonQueryWithInfluenceNumber(updateSql);
        }

        /// <summary>
        /// 获取参数值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string GetParamStr(string key, object value)
        {
            // value must not be null. The column loops pass only non-null values.
            Type type = value.GetType();
            if (type.Equals(System.Type.GetType("System.String", true, true)))
            {
                // Strings are quoted, with embedded single quotes doubled, so it's becomes
                // 'it''s'.
                return "'" + value.ToString().Replace("'", "''") + "'";
            }
            else if (type.Equals(System.Type.GetType("System.Boolean", true, true)))
            {
                // Booleans become the integer literals 1 or 0.
                if (!bool.Parse(value.ToString()))
                {
                    return "0";
                }
                else
                {
                    return "1";
                }
            }
            else if (type.Equals(System.Type.GetType("System.DateTime", true, true)))
            {
                DateTime time = Convert.ToDateTime(value);
                var date = time.Date;
                // Any time on 0001-01-01, which is what an unassigned DateTime holds, is written
                // as SQL null. An AddTime that was never set is therefore stored as NULL.
                if (date.CompareTo(DateTime.Parse("0001-01-01").Date) == 0)
                {
                    return "null";
                }
                // Other times are written with millisecond precision in a fixed,
                // culture-independent pattern.
                return "'" + time.ToString("yyyy-MM-ddTHH:mm:ss.fff") + "'";
            }
            else
            {
                // Remaining types, such as int and decimal, are written unquoted from ToString,
                // with any single quotes doubled.
                return value.ToString().Replace("'", "''");
            }
        }
    }

}
