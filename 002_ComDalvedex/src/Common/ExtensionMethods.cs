/*
 * Adds cloning extensions: a dictionary is copied by serializing it to JSON and back through
 * JsonTool, and an Entity is copied through CommonTool.Clone only when its runtime type equals T.
 */
using Com.Dalvedex.Data;
using System.Collections.Generic;

namespace Com.Dalvedex.Common
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// 扩展方法，这个用于克隆词典
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, object> Clone(this Dictionary<string, object> obj)
        {
            if (Equals(null, obj))
            {
                return null;
            }
            return JsonTool.Deserialize<Dictionary<string, object>>(JsonTool.Serialize(obj));
        }

        /// <summary>
        /// 克隆对象（类型与T不一致时返回默认值）
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T Clone<T>(this Entity obj) where T : Entity
        {
            // The check requires an exact type match, so a subclass of T gets default(T).
            if (!Equals(obj.GetType(), typeof(T)))
            {
                return default(T);
            }
            return CommonTool.Clone(obj as T);
        }
    }
}
