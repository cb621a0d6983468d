// Part of the stand-in for the vendor's product server: its data, kept as plain JSON files in its folder.
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UpgradeServer
{
    /// <summary>
    /// 服务器的数据：数据文件夹里的 JSON 文件（每个文件一个数组，如 basedata\BaseDish.json），读写都在 Lock 下
    /// </summary>
    static partial class Store
    {
        /// <summary>
        /// 数据文件夹
        /// </summary>
        public static string Folder;

        /// <summary>
        /// 所有读写数据文件的锁
        /// </summary>
        public static readonly object Lock = new object();

        /// <summary>
        /// 数据文件夹里的路径（"/" 或 "\" 分隔）
        /// </summary>
        public static string PathOf(string relative)
        {
            return System.IO.Path.Combine(Folder, relative.Replace('\\', '/').Replace('/', System.IO.Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// 数据文件夹里按路径找文件，文件名不分大小写；没有则 null
        /// </summary>
        public static string FindFile(string relative)
        {
            string current = Folder;
            foreach (string part in relative.Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string exact = System.IO.Path.Combine(current, part);
                if (File.Exists(exact) || Directory.Exists(exact))
                {
                    current = exact;
                    continue;
                }
                string match = null;
                if (Directory.Exists(current))
                {
                    foreach (string entry in Directory.GetFileSystemEntries(current))
                    {
                        if (string.Equals(System.IO.Path.GetFileName(entry), part, StringComparison.OrdinalIgnoreCase))
                        {
                            match = entry;
                            break;
                        }
                    }
                }
                if (match == null)
                {
                    return null;
                }
                current = match;
            }
            return File.Exists(current) ? current : null;
        }

        /// <summary>
        /// 读一个 JSON 数组文件；没有文件时为空数组
        /// </summary>
        public static JArray Read(string relative)
        {
            lock (Lock)
            {
                string file = FindFile(relative);
                return file == null ? new JArray() : JArray.Parse(File.ReadAllText(file, Encoding.UTF8));
            }
        }

        /// <summary>
        /// 写一个 JSON 文件（缩进，便于手改）
        /// </summary>
        public static void Write(string relative, JToken data)
        {
            lock (Lock)
            {
                string file = FindFile(relative) ?? PathOf(relative);
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
                File.WriteAllText(file, data.ToString(Formatting.Indented), new UTF8Encoding(false));
            }
        }

        /// <summary>
        /// 在一个 JSON 数组文件末尾加一项
        /// </summary>
        public static void Append(string relative, JToken item)
        {
            lock (Lock)
            {
                JArray rows = Read(relative);
                rows.Add(item);
                Write(relative, rows);
            }
        }
    }
}
