using ICSharpCode.SharpZipLib.Zip;

namespace ICSharpCode.SharpZipLib
{
    /// <summary>
    /// 解压缩 zip 文件（基于 SharpZipLib 的 FastZip）
    /// </summary>
    public class UnZipFile
    {
        /// <summary>
        /// 把 zip 文件全部解压到目标文件夹（保留子文件夹，覆盖已有文件）
        /// </summary>
        /// <param name="zipFile">zip 文件</param>
        /// <param name="targetDir">目标文件夹</param>
        public void UnZip(string zipFile, string targetDir)
        {
            new FastZip().ExtractZip(zipFile, targetDir, null);
        }
    }
}
