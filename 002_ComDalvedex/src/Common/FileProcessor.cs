using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Com.Dalvedex.Common
{
    /// <summary>
    /// 文件操作：失败时写日志并返回 false，不抛异常
    /// </summary>
    public static class FileProcessor
    {
        /// <summary>
        /// 复制文件（覆盖），目标目录不存在时创建
        /// </summary>
        public static bool CopyFile(string sourceFile, string destFile)
        {
            try
            {
                string folder = Path.GetDirectoryName(destFile);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                File.Copy(sourceFile, destFile, true);
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLog("FileProcessor CopyFile() " + sourceFile + " -> " + destFile + ":" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 后台备份文件（复制到目标位置）
        /// </summary>
        public static Task<bool> BackUpFileAsync(string sourceFile, string destFile)
        {
            return Task.Run(() => File.Exists(sourceFile) && CopyFile(sourceFile, destFile));
        }

        /// <summary>
        /// 移动文件（目标已存在时先删除，目标目录不存在时先创建）
        /// </summary>
        public static bool MoveFile(string sourceFile, string destFile)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(destFile));
                if (File.Exists(destFile))
                {
                    File.Delete(destFile);
                }
                File.Move(sourceFile, destFile);
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLog("FileProcessor MoveFile() " + sourceFile + " -> " + destFile + ":" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 删除文件（不存在视为成功）
        /// </summary>
        public static bool DeleteFile(string file)
        {
            try
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLog("FileProcessor DeleteFile() " + file + ":" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 删除目录及其内容（不存在视为成功）
        /// </summary>
        public static bool DeleteDirectory(string folder)
        {
            try
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLog("FileProcessor DeleteDirectory() " + folder + ":" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 目录是否存在
        /// </summary>
        public static bool DirectoryExist(string folder)
        {
            return Directory.Exists(folder);
        }

        /// <summary>
        /// 下载文件到 savePath；token 不为空时带 Bearer 令牌；失败时 errorMsg 为原因
        /// </summary>
        public static bool DownLoadFile(string savePath, string url, string token, out string errorMsg)
        {
            errorMsg = "";
            try
            {
                string folder = Path.GetDirectoryName(savePath);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                using (WebClient client = new WebClient())
                {
                    if (!string.IsNullOrEmpty(token))
                    {
                        client.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
                    }
                    client.DownloadFile(url, savePath);
                }
                return true;
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                Log.WriteLog("FileProcessor DownLoadFile() " + url + ":" + ex.Message);
                DeleteFile(savePath);
                return false;
            }
        }
    }
}
