using System.Windows.Forms;

namespace UpgradeTool
{
    /// <summary>
    /// 读取主程序的 Config.ini 配置文件（由库的 Com.Dalvedex.Common.IniFile 读取）
    /// </summary>
    public class IniFile
    {
        /// <summary>
        /// 程序目录下的 Config.ini
        /// </summary>
        public static readonly IniFile Instance = new IniFile(Application.StartupPath + @"\Config.ini");

        private readonly Com.Dalvedex.Common.IniFile file;

        public IniFile(string fileName)
        {
            file = new Com.Dalvedex.Common.IniFile(fileName);
        }

        /// <summary>
        /// 读取节 section 下键 key 的值；文件、节或键不存在时返回默认值
        /// </summary>
        public string GetIniValue(string section, string key, string defaultValue)
        {
            return file.GetIniString(section, key, defaultValue);
        }
    }
}
