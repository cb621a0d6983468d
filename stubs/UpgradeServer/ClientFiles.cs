// Part of the stand-in for the vendor's product server: the standard client files HelpTools compares against (GetClientStandardFile).
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace UpgradeServer
{
    static partial class Handlers
    {
        /// <summary>
        /// 标准客户端文件：数据文件夹 QiantaiWeb\ClientFile\soft\ 下的每个文件，FilePath 为相对这个目录的路径（"/" 分隔），MD5 为十六进制；
        /// 文件本身和 soft.zip 按路径下载（/QiantaiWeb/ClientFile/soft/...、/QiantaiWeb/ClientFile/soft.zip）
        /// </summary>
        public static string GetClientStandardFile(Call call)
        {
            string soft = Store.PathOf("QiantaiWeb/ClientFile/soft");
            JArray files = new JArray();
            if (Directory.Exists(soft))
            {
                foreach (string file in Directory.GetFiles(soft, "*", SearchOption.AllDirectories).OrderBy(f => f))
                {
                    using (MD5 md5 = MD5.Create())
                    using (FileStream stream = File.OpenRead(file))
                    {
                        files.Add(new JObject
                        {
                            ["FilePath"] = file.Substring(soft.Length + 1).Replace(Path.DirectorySeparatorChar, '/'),
                            ["MD5"] = System.BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "")
                        });
                    }
                }
            }
            return files.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
