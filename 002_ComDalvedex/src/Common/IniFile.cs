using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;

namespace Com.Dalvedex.Common
{
    /// <summary>
    /// INI 文件读写（托管实现，UTF-8 或 GB2312 编码，写入时保留原编码）
    /// </summary>
    public class IniFile
    {
        private readonly object lockObj = new object();

        public IniFile(string path)
        {
            this.FilePath = path;
        }

        /// <summary>
        /// 文件路径
        /// </summary>
        public string FilePath { get; private set; }

        private static Encoding GB2312
        {
            get { return Encoding.GetEncoding("GB2312"); }
        }

        private List<string> ReadLines(out Encoding encoding)
        {
            encoding = GB2312;
            if (!File.Exists(FilePath))
            {
                return new List<string>();
            }
            byte[] bytes = File.ReadAllBytes(FilePath);
            string text;
            if (bytes.Length >= 3 && bytes[0] == 0xEF && bytes[1] == 0xBB && bytes[2] == 0xBF)
            {
                encoding = new UTF8Encoding(true);
                text = encoding.GetString(bytes, 3, bytes.Length - 3);
            }
            else
            {
                try
                {
                    text = new UTF8Encoding(false, true).GetString(bytes);
                    encoding = new UTF8Encoding(false);
                }
                catch (ArgumentException)
                {
                    text = GB2312.GetString(bytes);
                }
            }
            return text.Replace("\r\n", "\n").Split('\n').ToList();
        }

        private static bool IsSection(string line, out string name)
        {
            string trimmed = line.Trim();
            name = null;
            if (trimmed.StartsWith("[") && trimmed.EndsWith("]"))
            {
                name = trimmed.Substring(1, trimmed.Length - 2).Trim();
                return true;
            }
            return false;
        }

        private static bool IsKey(string line, out string key, out string value)
        {
            key = null;
            value = null;
            string trimmed = line.Trim();
            int index = trimmed.IndexOf('=');
            if (index <= 0 || trimmed.StartsWith(";") || trimmed.StartsWith("#"))
            {
                return false;
            }
            key = trimmed.Substring(0, index).Trim();
            value = trimmed.Substring(index + 1).Trim();
            return true;
        }

        /// <summary>
        /// 读取整个节；没有该节时为空词典
        /// </summary>
        public Dictionary<string, string> GetIniSection(string section)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            lock (lockObj)
            {
                Encoding encoding;
                bool inSection = false;
                foreach (string line in ReadLines(out encoding))
                {
                    string name, key, value;
                    if (IsSection(line, out name))
                    {
                        inSection = string.Equals(name, section, StringComparison.OrdinalIgnoreCase);
                    }
                    else if (inSection && IsKey(line, out key, out value) && !result.ContainsKey(key))
                    {
                        result[key] = value;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 读取字符串
        /// </summary>
        public string GetIniString(string section, string key, string defaultValue)
        {
            string value;
            return GetIniSection(section).TryGetValue(key, out value) ? value : defaultValue;
        }

        /// <summary>
        /// 读取整数，不是整数时返回默认值
        /// </summary>
        public int GetIniInt(string section, string key, int defaultValue)
        {
            int value;
            return int.TryParse(GetIniString(section, key, null), out value) ? value : defaultValue;
        }

        /// <summary>
        /// 读取并转换为 T，空值或转换失败时返回默认值
        /// </summary>
        public T GetIniValue<T>(string section, string key, T defaultValue = default(T))
        {
            string text = GetIniString(section, key, null);
            if (string.IsNullOrEmpty(text))
            {
                return defaultValue;
            }
            try
            {
                Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                if (type == typeof(bool))
                {
                    return (T)(object)CommonTool.ConvertToBool(text);
                }
                return (T)TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// 写入字符串
        /// </summary>
        public bool WriteIniString(string section, string key, string value)
        {
            return WriteIniStringBatch(section, new List<KeyValuePair<string, object>> { new KeyValuePair<string, object>(key, value) });
        }

        /// <summary>
        /// 写入整数
        /// </summary>
        public bool WriteIniInt(string section, string key, int value)
        {
            return WriteIniString(section, key, value.ToString());
        }

        /// <summary>
        /// 批量写入同一节；DateTime 写成 yyyy-MM-ddTHH:mm:ss，null 写成空
        /// </summary>
        public bool WriteIniStringBatch(string section, List<KeyValuePair<string, object>> values)
        {
            try
            {
                lock (lockObj)
                {
                    Encoding encoding;
                    List<string> lines = ReadLines(out encoding);
                    foreach (var pair in values)
                    {
                        string text = Equals(null, pair.Value) ? "" : (pair.Value is DateTime ? ((DateTime)pair.Value).ToString("yyyy-MM-ddTHH:mm:ss") : pair.Value.ToString());
                        SetValue(lines, section, pair.Key, text);
                    }
                    string folder = Path.GetDirectoryName(FilePath);
                    if (!string.IsNullOrEmpty(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                    while (lines.Count > 0 && lines[lines.Count - 1].Length == 0)
                    {
                        lines.RemoveAt(lines.Count - 1);
                    }
                    File.WriteAllText(FilePath, string.Join("\r\n", lines) + "\r\n", encoding);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLog("IniFile WriteIniStringBatch() " + FilePath + ":" + ex.ToString());
                return false;
            }
        }

        private static void SetValue(List<string> lines, string section, string key, string value)
        {
            int sectionIndex = -1;
            int insertIndex = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string name, lineKey, lineValue;
                if (IsSection(lines[i], out name))
                {
                    if (sectionIndex >= 0)
                    {
                        break;
                    }
                    if (string.Equals(name, section, StringComparison.OrdinalIgnoreCase))
                    {
                        sectionIndex = i;
                        insertIndex = i + 1;
                    }
                }
                else if (sectionIndex >= 0)
                {
                    if (IsKey(lines[i], out lineKey, out lineValue) && string.Equals(lineKey, key, StringComparison.OrdinalIgnoreCase))
                    {
                        lines[i] = key + "=" + value;
                        return;
                    }
                    if (lines[i].Trim().Length > 0)
                    {
                        insertIndex = i + 1;
                    }
                }
            }
            if (sectionIndex < 0)
            {
                lines.Add("[" + section + "]");
                lines.Add(key + "=" + value);
                return;
            }
            lines.Insert(insertIndex, key + "=" + value);
        }
    }

    /// <summary>
    /// 程序目录下各 INI 文件
    /// </summary>
    public static class IniFileHelper
    {
        private static readonly Dictionary<E_INI_FILE, IniFile> files = new Dictionary<E_INI_FILE, IniFile>();

        /// <summary>
        /// INI 文件名（相对程序目录）
        /// </summary>
        public static string GetFileName(E_INI_FILE file)
        {
            switch (file)
            {
                case E_INI_FILE.Config:
                    return "Config.ini";
                case E_INI_FILE.TaiKa:
                    return "TaiKa.ini";
                case E_INI_FILE.SETTING:
                    return "settings.ini";
                case E_INI_FILE.KEXIAN:
                    return "keXian.ini";
                case E_INI_FILE.CUSTOM_BUTTON:
                    return "custom_button.ini";
                case E_INI_FILE.LS_MENU:
                    return "atcy.ini";
                default:
                    return "oem" + Path.DirectorySeparatorChar + "info.ini";
            }
        }

        /// <summary>
        /// 取 INI 文件对象
        /// </summary>
        public static IniFile GetIniFile(E_INI_FILE file)
        {
            lock (files)
            {
                IniFile ini;
                if (!files.TryGetValue(file, out ini))
                {
                    ini = new IniFile(Settings.ApplicationRootPath + GetFileName(file));
                    files[file] = ini;
                }
                return ini;
            }
        }
    }

    /// <summary>
    /// 按路径读写 INI
    /// </summary>
    public static class INIOperationClass
    {
        /// <summary>
        /// 写入值
        /// </summary>
        public static bool INIWriteValue(string path, string section, string key, string value)
        {
            return new IniFile(path).WriteIniString(section, key, value);
        }

        /// <summary>
        /// 读取字符串
        /// </summary>
        public static string INIGetStringValue(string path, string section, string key, string defaultValue)
        {
            return new IniFile(path).GetIniString(section, key, defaultValue);
        }
    }
}
