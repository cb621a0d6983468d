using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace UpgradeTool
{
    /// <summary>
    /// 读取主程序的 Config.ini 配置文件
    /// </summary>
    public class IniFile
    {
        /// <summary>
        /// 程序目录下的 Config.ini
        /// </summary>
        public static readonly IniFile Instance = new IniFile(Application.StartupPath + @"\Config.ini");

        private readonly string fileName;

        public IniFile(string fileName)
        {
            this.fileName = fileName;
        }

        /// <summary>
        /// 读取节 section 下键 key 的值；文件、节或键不存在时返回默认值
        /// </summary>
        public string GetIniValue(string section, string key, string defaultValue)
        {
            if (!File.Exists(fileName))
            {
                return defaultValue;
            }
            string curSection = "";
            foreach (string line in File.ReadAllLines(fileName, Encoding.Default))
            {
                string text = line.Trim();
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    curSection = text.Substring(1, text.Length - 2).Trim();
                }
                else if (curSection.Equals(section, StringComparison.OrdinalIgnoreCase) && text.IndexOf('=') > 0)
                {
                    int index = text.IndexOf('=');
                    if (text.Substring(0, index).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                    {
                        return text.Substring(index + 1).Trim();
                    }
                }
            }
            return defaultValue;
        }
    }
}
