/*
 * Provides static helpers for an upgrade routine: streaming a URL's content into a local file with
 * percentage progress, copying a directory tree, and deleting a directory tree. DownLoadFile does
 * not throw. It logs any exception and reports failure through its bool result and errorMsg. The
 * public CopyDir overload calls the private one with match-all filters, overwriting on and no
 * folder limit. The private one scans directories breadth-first, then creates the matching
 * folders, then copies the collected files. DeleteFolder works depth-first, clearing the read-only
 * flag on files before deleting them.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace UpgradeTool
{
    public class FileManager
    {
        /// <summary>
        /// Returns true only if the whole transfer finishes without an exception, and errorMsg
        /// stays empty in that case. The action callback is optional.
        /// </summary>
        public static bool DownLoadFile(string FilePath, string serverUrl, Action<int> action, out String errorMsg)
        {
            bool bReturn = false;
            errorMsg = "";
            try
            {
                using (System.Net.WebResponse response = System.Net.WebRequest.Create(serverUrl).GetResponse())
                {
                // ContentLength is -1 when the server sends no length, and the percentage then
                // stays at 0.
                long contentLength = response.ContentLength;
                using (System.IO.Stream sourceStream = response.GetResponseStream())


                using (System.IO.FileStream DesFileStream = new System.IO.FileStream(FilePath, System.IO.FileMode.Create))
                {

                int count = 0, progressPosition = 0;
                byte[] buffer = new byte[1024];
                // The first chunk is read before the loop so that totalCount starts with its size
                // and the loop ends at the first zero-byte read.
                count = sourceStream.Read(buffer, 0, buffer.Length);
                long totalCount = count;

                while(count > 0)
                {
                    DesFileStream.Write(buffer, 0, count);
                    count = sourceStream.Read(buffer, 0, buffer.Length);

                    totalCount += count;
                    // The product is computed in long before dividing, so large files do not
                    // overflow. For example, contentLength 4096 with 2048 bytes read gives
                    // 2048*100/4096 = 50. totalCount already includes the chunk that has just been
                    // read but not yet written.
                    progressPosition = contentLength > 0 ? (int)(totalCount * 100 / contentLength) : 0;

                    if (!object.Equals(null, action))
                    {
                        action(progressPosition);
                    }
                }

                sourceStream.Close();
                DesFileStream.Close();
                }
                }

                bReturn = true;
            }
            catch (Exception ex)
            {
                // The full exception text goes to the log, while the caller gets only the message
                // and a false result.
                Log.WriteLog("FileManager DownLoadFile():\r\n" + ex.ToString());
                errorMsg = ex.Message;
            }
            return bReturn;
        }

        /// <summary>
        /// Copies every subfolder and file under diSource, overwriting existing files.
        /// </summary>
        public static void CopyDir(string diSource, string diDestination)
        {
            CopyDir(new System.IO.DirectoryInfo(diSource), new System.IO.DirectoryInfo(diDestination), null, null, true, int.MaxValue);
        }

        /// <summary>
        /// Method CopyDir copies the folder and contents of a specified directory to another directory;
        /// </summary>
        /// <param name="diSource">diSource[string]: Directory to copy.</param>
        /// <param name="diDestination">diDestination[string]: destination Directory for copies.</param>
        /// <param name="FileFilter">FileFilter[string]: File filter string i.e. *.jpg or *.*</param>
        /// <param name="DirectoryFilter">DirectoryFilter[string]: Directory Filter String for inclusion / exclusion logic i.e. *Bin* or Temp*</param>
        /// <param name="Overwrite">[bool]: destination file overwrite mode is true/false; true = overwrite, false = skip existing files.</param>
        /// <param name="FolderLimit">FolderLimit[int]: Number of folders to copy.</param>
        private static void CopyDir(System.IO.DirectoryInfo diSource, System.IO.DirectoryInfo diDestination, string FileFilter, string DirectoryFilter, bool Overwrite, int FolderLimit)
        {
            // iProcessedFolders indexes into lDirectories, which serves as a queue that grows
            // while it is being walked.
            int iProcessedFolders = 0;
            List<System.IO.DirectoryInfo> lDirectories = new List<System.IO.DirectoryInfo>();
            List<System.IO.FileInfo> lFiles = new List<System.IO.FileInfo>();

            try
            {
                if (diSource == null)
                    throw new ArgumentException("Source Directory: NULL");
                if (diDestination == null)
                    throw new ArgumentException("Destination Directory: NULL");
                if (diSource.Exists == false)
                    throw new System.IO.IOException("Source Directory: Does Not Exist");
                // FolderLimit caps how many folders are scanned, and the source counts as one.
                // Subfolders found but not scanned are still created, but their files are not
                // copied.
                if (FolderLimit <= 0)
                    throw new ArgumentException("Folder Limit: Less Than 1");

                // A null or empty filter becomes "*", which matches everything.
                if (DirectoryFilter == null || DirectoryFilter == string.Empty)
                    DirectoryFilter = "*";
                if (FileFilter == null || FileFilter == string.Empty)
                    FileFilter = "*";

                lDirectories.Add(diSource);

                // Example: for a source with subfolders A and B, pass 0 scans the source and
                // appends A and B, passes 1 and 2 scan A and B, and the loop stops once the index
                // reaches the list count.
                for (; iProcessedFolders < lDirectories.Count && iProcessedFolders < FolderLimit; iProcessedFolders++)
                {
                    // DirectoryFilter also decides which folders are descended into, so a folder
                    // that does not match is skipped along with all its contents.
                    foreach (System.IO.DirectoryInfo diSearchResult in lDirectories[iProcessedFolders].GetDirectories(DirectoryFilter))
                        lDirectories.Add(diSearchResult);
                    foreach (System.IO.FileInfo fiSearchResult in lDirectories[iProcessedFolders].GetFiles(FileFilter))
                        lFiles.Add(fiSearchResult);
                }

                foreach (System.IO.DirectoryInfo diProcessed in lDirectories)
                {
                    // Skips entries that have disappeared since the scan.
                    if (diProcessed.Exists)
                    {
                        // Every entry came from enumerating diSource, so removing the source's
                        // full path leaves its relative part. That part is empty for the source
                        // itself, and the result is appended to the destination after a backslash.
                        string strNewPath = diDestination.FullName + @"\" + diProcessed.FullName.Remove(0, diSource.FullName.Length);
                        if (System.IO.Directory.Exists(strNewPath) == false)
                            System.IO.Directory.CreateDirectory(strNewPath);
                    }
                }


                // This works to create the file
                foreach (System.IO.FileInfo fiProcessed in lFiles)
                {
                    if (fiProcessed.Exists)
                    {
                        string strNewPath = diDestination.FullName + @"\" + fiProcessed.FullName.Remove(0, diSource.FullName.Length);
                        // When Overwrite is false, files already present at the destination are
                        // left untouched.
                        if (Overwrite)
                        {
                            fiProcessed.CopyTo(strNewPath, true);
                        }
                        else
                        {
                            // If the file doesn't exist, copy it to the destination
                            if (System.IO.File.Exists(strNewPath) == false)
                                fiProcessed.CopyTo(strNewPath, true);
                        }
                    }
                }
            }
            catch
            {
                // A bare throw rethrows with the original stack, so validation and IO errors reach
                // the caller unchanged.
                throw;
            }
        }

        /// <summary>
        /// DeleteFolder删除文件夹及文件夹里的所有文件；
        /// </summary>
        /// <param name="dir">文件路径</param>
        public static void DeleteFolder(string dir)
        {
            //判断文件夹是否还存在
            if (System.IO.Directory.Exists(dir))
            {
                // GetFileSystemEntries returns both files and subfolders, and File.Exists tells
                // them apart.
                foreach (string d in System.IO.Directory.GetFileSystemEntries(dir))
                {
                    if (System.IO.File.Exists(d))
                    {
                        System.IO.FileInfo fi = new System.IO.FileInfo(d);
                        // File.Delete refuses read-only files, so the flag is cleared first. It is
                        // detected by looking for the flag name in the attributes' string form.
                        if (fi.Attributes.ToString().IndexOf("ReadOnly") != -1)
                            fi.Attributes = System.IO.FileAttributes.Normal;
                        System.IO.File.Delete(d);//直接删除其中的文件  
                    }
                    else
                    {
                        // The recursion empties each subfolder before deleting it, because the
                        // Directory.Delete overload used here only removes empty directories.
                        DeleteFolder(d);//递归删除子文件夹  
                    }
                }
                //删除已空文件夹                
                System.IO.Directory.Delete(dir);
            }
        }
    }
}
