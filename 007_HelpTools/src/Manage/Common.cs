using Com.Dalvedex.Common;

namespace HelpTools.Manage
{
    /// <summary>
    /// 公用类
    /// </summary>
    public class Common
    {
        /// <summary>
        /// 获取本地配置值（Config.ini 的 Setting 节）
        /// </summary>
        /// <param name="name">参数名</param>
        /// <param name="defaultValue">默认值</param>
        /// <returns></returns>
        public static string getLocalSettings(string name, string defaultValue)
        {
            return Settings.GetLocalSetting<string>(name, defaultValue);
        }
    }
}
