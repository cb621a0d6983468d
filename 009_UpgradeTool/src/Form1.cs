/*
 * Runs a client-side upgrade. After the user confirms, it asks the running main program to close,
 * and a worker thread downloads a zip package to the temp folder, unzips it, backs up key files
 * into a dated folder under My Documents and copies the new files over the startup folder. It then
 * records the server version in version.ini, applies per-version SQL patch scripts to either a SQL
 * Server or a SQLite database, compares the database against a standard data file, deletes cache
 * files, restarts the main program if its start info was captured, and closes. The worker reports
 * status and progress through Invoke, so controls are only touched on the UI thread. backUpPath
 * and PInfo are filled during the upgrade and read later by ResumeFile and the final restart step.
 */
using ICSharpCode.SharpZipLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace UpgradeTool
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Orders directories by creation time, oldest first, for Array.Sort in DeleteBakFiles.
        /// Both arguments must be DirectoryInfo: anything else becomes null through the as cast,
        /// and reading CreationTime then throws NullReferenceException.
        /// </summary>
        public class DirectoryComparer : IComparer
        {
            int IComparer.Compare(object o1, object o2)
            {
                DirectoryInfo d1 = o1 as DirectoryInfo;
                DirectoryInfo d2 = o2 as DirectoryInfo;
                return d1.CreationTime.CompareTo(d2.CreationTime);
            }
        }

        /// <summary>
        /// Filled only by the parameterized constructor. The part of FileName before its last dot
        /// names the temp unzip folder. LocalVersion is both the starting point for database
        /// patches and the version written back on restore.
        /// </summary>
        private string ProcessName;
        private string ServerPath;
        private string ServerVersion;
        private string LocalVersion;
        private string FileName;
        /// <summary>
        /// Start info of the main program, captured in handleProcess from the first running
        /// instance whose exe exists in the startup folder; while it stays null, nothing is
        /// restarted at the end.
        /// </summary>
        private ProcessStartInfo PInfo;
        /// <summary>
        /// Stays empty until backUpFile runs; ResumeFile returns without copying while it is empty
        /// or whitespace.
        /// </summary>
        string backUpPath = string.Empty;

        /// <summary>
        /// Used only to send WM_CLOSE to the main window of the running main program. The program
        /// is asked to close rather than being killed.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, string lParam);

        /// <summary>
        /// Hidden keeps the designer from serializing this property. When it is true, Form1_Load
        /// asks the main program to close as soon as this form loads.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsForceUpdate { get; set; }

        const int WM_CLOSE = 0x0010;

        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the upgrade parameters and puts the server version into the prompt text.
        /// </summary>
        public Form1(string processName, string fileName, string path, string serverversion, string localVersion, bool isForceUpdate) : this()
        {
            this.ProcessName = processName;
            this.ServerPath = path;
            this.ServerVersion = serverversion;
            this.LocalVersion = localVersion;
            this.FileName = fileName;
            this.IsForceUpdate = isForceUpdate;

            this.lblInfo.Text = "检测到系统有新版本" + serverversion + "，是否升级？";
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The main program is closed first so its files can be replaced and its start info
        /// recorded. Both buttons are hidden so the upgrade cannot be started twice or cancelled
        /// midway. BeginUpdate runs on a new foreground thread, which keeps the UI responsive and
        /// keeps the process alive until the thread finishes.
        /// </summary>
        private void btnUpgrade_Click(object sender, EventArgs e)
        {
            handleProcess(false);

            progressBar1.Visible = true;
            label1.Visible = true;

            btnUpgrade.Visible = false;
            btnCancel.Visible = false;

            Thread workThread = new Thread(new ThreadStart(BeginUpdate));
            workThread.Start();
        }

        /// <summary>
        /// Invoke blocks the worker until the label is updated on the UI thread. Any exception from
        /// Invoke, for example once the window handle is gone, is logged instead of thrown.
        /// </summary>
        void setUpgradeInfo(string info)
        {
            try
            {
                Invoke(new MethodInvoker(() =>
                {
                    lblInfo.Text = info;
                }));
            }
            catch (Exception ex)
            {
                Log.WriteLog("upgradeTool setUpgradeInfo():" + ex.ToString());
            }
        }

        /// <summary>
        /// 在窗口线程上提示升级出错，并关闭窗口
        /// </summary>
        void showErrorAndClose(string reason)
        {
            // This method has no try block, so exceptions from Invoke reach the caller;
            // BeginUpdate's catch wraps its own call in a separate try.
            Invoke(new MethodInvoker(() =>
            {
                MessageBox.Show("升级过程中发生错误，请重启程序！\r\n原因：" + reason, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                this.Close();
            }));
        }

        /// <summary>
        /// The value must lie within the bar's Minimum..Maximum (0..100 by default), or the setter
        /// throws ArgumentOutOfRangeException, which is logged here.
        /// </summary>
        void setProgressBar(int percent)
        {
            try
            {
                Invoke(new MethodInvoker(() =>
                {
                    progressBar1.Value = percent;
                }));
            }
            catch (Exception ex)
            {
                Log.WriteLog("upgradeTool setProgressBar():" + ex.ToString());
            }
        }


        /// <summary>
        /// Steps run in a fixed order and report progress 20, 40, 60, 70, 85, 95 and 100. A failed
        /// download or unzip closes the form, and a failed file copy closes it through
        /// showErrorAndClose while version.ini keeps the old value. Backup and cache errors are
        /// caught and logged inside their own methods. Other exceptions reach the outer catch,
        /// which logs them and shows the error.
        /// </summary>
        void BeginUpdate()
        {
            try
            {
                //1.下载最新文件
                string filePath = DownLoadFile();
                bool upgrade = true;
                // DownLoadFile returns null on failure. upgrade is set inside the Invoke delegate,
                // and Invoke waits for the delegate to finish, so the check below already sees
                // false.
                if (object.Equals(filePath, null))
                {
                    Invoke(new MethodInvoker(() =>
                    {
                        upgrade = false;
                        this.Close();
                    }));
                }

                if (!upgrade)
                {
                    return;
                }

                //2.解压缩
                setUpgradeInfo("下载成功，正在解压缩文件...");
                setProgressBar(20);

                string unzipFiles = Path.GetTempPath() + FileName.Substring(0, FileName.LastIndexOf(".")) + @"\unzip";
                Log.WriteLog("unzipFiles:" + unzipFiles);
                ICSharpCode.SharpZipLib.UnZipFile _UnZipFile = new UnZipFile();
                try
                {
                    _UnZipFile.UnZip(filePath, unzipFiles);
                }
                catch (Exception zwex)
                {
                    Log.WriteLog("UnZipFile():\r\n" + zwex.ToString());


                    Invoke(new MethodInvoker(() =>
                    {
                        upgrade = false;
                        MessageBox.Show("升级过程中发生错误，请重启程序！\r\n原因：" + zwex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                        this.Close();
                    }));

                    return;
                }

                //3.备份旧文件
                if (!upgrade)
                {
                    return;
                }

                setProgressBar(40);
                // The backup is taken before any new file is copied, so ResumeFile can restore the
                // previous state.
                backUpFile();

                //4.升级新文件
                setProgressBar(60);

                //清理程序关联的进程
                ClearRelatedProcesses();

                // reason is filled with the exception message only when the copy fails.
                // version.ini is then written relative to the current working directory, not
                // StartupPath.
                string reason = "";
                if (upgradeNewFile(unzipFiles, out reason))
                {
                    //4.1升级文件成功别后修改版本号
                    File.WriteAllText("version.ini", ServerVersion);
                }
                else
                {
                    showErrorAndClose(reason);
                    return;
                }

                //5.升级数据库
                setProgressBar(70);
                // Patches start from LocalVersion, not from the version.ini just written, so every
                // intermediate version's scripts are run.
                upgradeDatabase();

                //数据库比对校验
                setProgressBar(85);
                // The boolean result is not used, so the upgrade continues whether or not the
                // comparison passes.
                Comparisons();

                //6.清除缓存
                setProgressBar(95);
                clearCache();

                //7.升级完成
                setProgressBar(100);

                // Runs on the UI thread: the main program is started again from the captured
                // PInfo, then this form closes.
                Invoke(new MethodInvoker(() =>
                {
                    btnResume.Visible = true;
                    label1.Visible = false;
                    if (!object.Equals(PInfo, null))
                    {
                        Process.Start(PInfo);
                    }

                    this.Close();
                }));
            }
            catch (Exception ex)
            {
                // The outer catch for any exception not handled by a step; it logs the exception,
                // then shows the error and closes the form.
                Log.WriteLog("upgradeTool BeginUpdate():\r\n" + ex.ToString());
                try
                {
                    showErrorAndClose(ex.Message);
                }
                catch (Exception exClose)
                {
                    Log.WriteLog("upgradeTool BeginUpdate():\r\n" + exClose.ToString());
                }
            }
        }

        /// <summary>
        /// Before copying, all subfolders of the parent folder that do not start with today's BAK
        /// prefix are removed. The backup folder is named BAK plus yyyyMMdd, and if that folder
        /// already exists, HHmmss is appended, so a second run on the same day gets its own folder.
        /// </summary>
        void backUpFile()
        {
            try
            {
                //删除已有的备份文件
                setUpgradeInfo("正在删除旧的备份文件...");
                backUpPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + @"\dalvedex\BAK" + DateTime.Now.ToString("yyyyMMdd");
                Log.WriteLog("backUpPath:" + backUpPath);
                DeleteBakFiles(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + @"\dalvedex");

                //创建备份文件夹
                setUpgradeInfo("正在备份文件...");
                if (Directory.Exists(backUpPath))
                {
                    backUpPath += DateTime.Now.ToString("HHmmss");
                }
                if (!Directory.Exists(backUpPath))
                {
                    Directory.CreateDirectory(backUpPath);
                }

                //备份主要文件
                CopyFile(Application.StartupPath + @"\AlsaTecV6.exe", backUpPath + @"\AlsaTecV6.exe");
                CopyFile(Application.StartupPath + @"\Dalvedex.Business.dll", backUpPath + @"\Dalvedex.Business.dll");
                CopyFile(Application.StartupPath + @"\Dalvedex.Common.dll", backUpPath + @"\Dalvedex.Common.dll");
                CopyFile(Application.StartupPath + @"\Dalvedex.WindowsBrowser.dll", backUpPath + @"\Dalvedex.WindowsBrowser.dll");
                CopyFile(Application.StartupPath + @"\QianTai.bin", backUpPath + @"\QianTai.bin");
                CopyFile(Application.StartupPath + @"\CanYin.db", backUpPath + @"\CanYin.db");
            }
            catch (Exception ex)
            {
                Log.WriteLog("upgradeTool 备份旧文件异常:" + ex.ToString());
            }
        }

        /// <summary>
        /// Missing source files are skipped silently. FileInfo.CopyTo without the overwrite flag
        /// throws IOException if the target exists, and that exception lands in backUpFile's catch.
        /// </summary>
        private void CopyFile(string sourcePath,string targetPath) 
        {
            FileInfo fileInfo = new FileInfo(sourcePath);
            if (fileInfo.Exists)
            {
                fileInfo.CopyTo(targetPath);
            }
        }

        //恢复系统
        private void ResumeFile()
        {
            // Copies the backup folder back over the startup folder and rewrites version.ini with
            // LocalVersion, so the recorded version matches the restored files.
            try
            {
                if (string.IsNullOrWhiteSpace(backUpPath))
                {
                    return;
                }
                //复制文件 恢复版本
                FileManager.CopyDir(backUpPath, Application.StartupPath);
                File.WriteAllText("version.ini", LocalVersion);
            }
            catch (Exception ex)
            {
                Log.WriteLog("upgradeTool 备份旧文件异常:" + ex.ToString());
            }
        }

        /// <summary>
        /// Copies the unzipped tree over the startup folder, then deletes the patch folder and the
        /// unzip folder. It returns true only if all three steps succeed; otherwise reason carries
        /// the exception message for the error dialog.
        /// </summary>
        bool upgradeNewFile(string sourcePath, out string reason)
        {
            bool result = false;
            reason = "";
            try
            {
                //复制文件
                setUpgradeInfo("正在更新文件...");
                FileManager.CopyDir(sourcePath, Application.StartupPath);

                //删除临时文件夹和压缩文件
                FileManager.DeleteFolder(Application.StartupPath + @"\patch");
                FileManager.DeleteFolder(sourcePath);

                result = true;
            }
            catch (Exception ex)
            {
                result = false;
                reason = ex.Message;
                Log.WriteLog("upgradeTool upgradeNewFile()升级新文件异常:" + ex.ToString());
            }
            return result;
        }

        #region 备份文件部分

        /// <summary>
        /// 删除备份路径下的所有备份文件
        /// </summary>
        public void DeleteBakFiles(string dir)
        {
            // All subfolders of dir are candidates, not only BAK ones; only names starting with
            // BAK and today's yyyyMMdd are kept. Sorting oldest first makes deletion and the
            // progress text follow creation order.
            if (!Directory.Exists(dir))
            {
                return;
            }

            DirectoryInfo theFolder = new DirectoryInfo(dir);
            DirectoryInfo[] dirInfo = theFolder.GetDirectories();
            DirectoryComparer c = new DirectoryComparer();
            Array.Sort(dirInfo, c);

            List<string> lstToDelete = new List<string>();

            foreach (DirectoryInfo NextFolder in dirInfo)
            {
                string path = NextFolder.FullName;
                //限制只保留当天的备份包
                if (!NextFolder.Name.StartsWith("BAK" + DateTime.Now.ToString("yyyyMMdd")))
                {
                    lstToDelete.Add(path);
                }
            }

            // index advances for every listed path, even one already gone, so the counter stays in
            // step with the total shown. A failed delete is logged and the loop goes on.
            int index = 1;
            foreach (string path in lstToDelete)
            {
                if (Directory.Exists(path))
                {
                    try
                    {
                        setUpgradeInfo("正在删除旧的备份文件(" + index + "/" + lstToDelete.Count + ")...");
                        FileManager.DeleteFolder(path);
                    }
                    catch (Exception)
                    {
                        Log.WriteLog("删除文件夹" + path + "失败 !");
                    }
                }

                index++;
            }

        }
        #endregion


        #region 数据库部分

        //根据当前版本升级数据库
        void upgradeDatabase()
        {
            // The connection is probed first. If GetConnection throws or returns null, no script
            // runs. The finally block closes conn, and upgradeScriptFile reopens it for each
            // attempt.
            string curVersion = LocalVersion;
            List<string> lstFails = new List<string>();

            bool connStatus = true;

            IDbConnection conn = null;
            try
            {
                conn = Common.GetConnection();
                if (conn == null)
                {
                    connStatus = false;
                }
            }
            catch (Exception ex)
            {
                connStatus = false;
                if (conn != null && conn is SqlConnection)
                {
                    MessageBox.Show("无法连接到指定的sqlserver数据库", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);

                }
                else
                {
                    MessageBox.Show(ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);

                }
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }

            if (connStatus)
            {
                // Walks versions one step at a time from LocalVersion until ServerVersion is
                // reached. Example: 1.0.8 to 1.1.0 visits 1.0.9, then 1.1.0, and then stops. The
                // loop also breaks when the next version is empty or passes ServerVersion; for
                // ServerVersion 1.0.15, stepping from 1.0.9 gives 1.1.0, which is larger, so the
                // loop ends there.
                while (curVersion != ServerVersion & connStatus)
                {
                    //升级脚本的命名如下 升级到1.0.1.1之后加上描述？
                    //1.0.1.1
                    //1.0.1.1sql   (要在1.0.1.1的基础上升级的sqlserver数据库 这里用字符连接 可以保证不会被排序到1.0.1.1的前面)
                    //1.0.1.1lite  (要在1.0.1.1的基础上升级的sqlite数据库)

                    curVersion = getNextVersionFile(curVersion);
                    if (string.IsNullOrEmpty(curVersion) || new Version(curVersion) > new Version(ServerVersion))
                    {
                        break;
                    }
                    // Each version may have three scripts. v.sql runs on whichever database is in
                    // use, vsql.sql runs only on SQL Server, and vlite.sql runs only on SQLite.
                    string curVerScript = Application.StartupPath + @"\patches\" + curVersion + ".sql";
                    if (!upgradeScriptFile(Common.usingSqlServer, curVerScript, curVersion, conn))
                    {
                        lstFails.Add(curVersion);
                    }

                    string curSqlScript = Application.StartupPath + @"\patches\" + curVersion + "sql.sql";
                    if (!upgradeScriptFile(true, curSqlScript, curVersion + "sql", conn))
                    {
                        lstFails.Add(curVersion + "sql");
                    }

                    string curLiteScript = Application.StartupPath + @"\patches\" + curVersion + "lite.sql";
                    if (!upgradeScriptFile(false, curLiteScript, curVersion + "lite", conn))
                    {
                        lstFails.Add(curVersion + "lite");
                    }

                }
            }

            // Failed script names are joined and trimmed into one warning, for example
            // 1.0.9sql,1.1.0. The upgrade itself is still treated as done.
            if (lstFails.Count > 0)
            {
                string scriptFiles = "";
                foreach (string scriptFile in lstFails)
                {
                    scriptFiles += scriptFile + ",";
                }
                MessageBox.Show("升级成功，但数据库升级发生错误(脚本" + scriptFiles.Trim(',') + ")，请联系公司技术服务！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
            }
        }

        /// <summary>
        /// 在数据库升级的过程中 是否能找到升级脚本并且执行成功 (可能存在数据库的升级脚本执行失败 但是程序仍然可以正常工作的情况)
        /// </summary>
        /// <param name="sqlFile"></param>
        /// <param name="curVersion"></param>
        /// <param name="conn"></param>
        /// <returns></returns>
        bool upgradeScriptFile(bool upgradeSqlServer, string sqlFile, string curVersion, IDbConnection conn)
        {
            // A script aimed at the other database type is not run and counts as success.
            if (upgradeSqlServer && !Common.usingSqlServer)
            {
                //应该升级sqlserver但是却没有用到sqlserver数据库
                return true;
            }
            if (!upgradeSqlServer && Common.usingSqlServer)
            {
                return true;
            }

            bool result = false;
            // A missing script file also counts as success. Otherwise up to three attempts are
            // made. Each attempt opens the connection, runs the script in a new transaction and
            // commits; on failure it rolls back, logs, and retries. The finally block closes the
            // connection after every attempt.
            FileInfo curVerFile = new FileInfo(sqlFile);
            if (curVerFile.Exists)
            {
                setUpgradeInfo("正在升级数据库文件" + curVerFile.Name + "，请耐心等待...");
                string curVersionScript = File.ReadAllText(sqlFile);
                //判断文件是否存在 不存在则直接跳过升级文件(数据库不变)
                IDbTransaction tran = null;

                //事务失败之后 再次尝试 
                for (int i = 1; i <= 3 && !result; i++)
                {
                    try
                    {
                        conn.Open();
                        tran = conn.BeginTransaction();

                        IDbCommand cmd = conn.CreateCommand();
                        cmd.Transaction = tran;

                        //兼容sqlserver中一个文件多条执行的语句
                        if (!upgradeSqlServer)
                        {
                            // For SQLite, each CRLF-separated line runs as one command, so every
                            // statement must fit on one line and the file must use CRLF line
                            // endings. Blank lines are dropped.
                            string[] sqlLines = curVersionScript.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string line in sqlLines)
                            {
                                cmd.CommandText = line;
                                cmd.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            //sqlserver处理go的语句比较麻烦 分割之后会报缺少go的错误  所以就还是直接执行整个sql文件了(不跨库的情况下 要小心had run out of transaction slots.这个错误 这种错误一般只需要尝试重新执行 数据库还是会升级成功的)
                            cmd.CommandText = curVersionScript;
                            cmd.ExecuteNonQuery();
                        }

                        tran.Commit();

                        result = true;
                        Log.WriteLog(curVersion + "数据库文件升级成功");
                    }
                    catch (Exception ex)
                    {
                        //事务的回滚 如果没有执行
                        try
                        {
                            if (!object.Equals(tran, null))
                            {
                                tran.Rollback();
                            }
                        }
                        catch (Exception exRollBack)
                        {
                            Log.WriteLog("数据库文件升级回滚事务不成功，" + curVersion + "\r\n" + exRollBack.ToString());
                        }

                        Log.WriteLog("数据库文件升级不成功，" + curVersion + "\r\n" + ex.ToString());
                    }
                    finally
                    {
                        if (!object.Equals(conn, null))
                        {
                            conn.Close();
                        }
                    }
                }
            }
            else
            {
                //没有找到脚本文件可以认为升级成功
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Only three-part versions are handled; any other shape returns empty, which ends the
        /// patch loop. The second and third parts roll over at 10: 1.2.3 → 1.2.4, 1.0.9 → 1.1.0,
        /// 1.9.9 → 2.0.0. A part already above 9 simply increments, for example 1.0.12 → 1.0.13. A
        /// non-numeric part makes int.Parse throw.
        /// </summary>
        string getNextVersionFile(string version)
        {
            string[] vers = version.Split(new char[] { '.' });
            if (vers.Length != 3)
            {
                return "";
            }

            int v0 = int.Parse(vers[0]);
            int v1 = int.Parse(vers[1]);
            int v2 = int.Parse(vers[2]);

            if (v2 + 1 == 10)
            {
                v2 = 0;
                if (v1 + 1 == 10)
                {
                    v1 = 0;
                    v0 = v0 + 1;
                }
                else
                {
                    v1 = v1 + 1;
                }
            }
            else
            {
                v2 = v2 + 1;
            }

            return v0 + "." + v1 + "." + v2;
        }
        #endregion

        /// <summary>
        /// 比对db是否和严格定义的标准库一致
        /// </summary>
        /// <returns></returns>
        protected bool Comparisons()
        {
            // Requires StandardData.xml in the patches folder; without it the method returns false
            // before comparing. DataComparisonByTable returns empty or whitespace text when the
            // database matches. Any other text is shown to the user in a message box.
            Com.Dalvedex.Business.Comparison.DataComparison dataComparison = new Com.Dalvedex.Business.Comparison.DataComparison();
            setUpgradeInfo("正在比对校验数据库");

            if (!File.Exists(Application.StartupPath + @"\patches\StandardData.xml"))
            {
                setUpgradeInfo("未找到标准数据库文件!");
                Log.WriteLog("未找到标准数据库文件");

                return false;
            }
            string result = dataComparison.DataComparisonByTable();
            if (string.IsNullOrWhiteSpace(result))
            {
                setUpgradeInfo("数据库校验成功");
                Log.WriteLog("数据库校验成功");

                return true;
            }
            else
            {
                setUpgradeInfo("数据库校验失败");
                Log.WriteLog("数据库校验失败");

                MessageBox.Show(result);

                return false;
            }
        }

        //下载文件
        string DownLoadFile()
        {
            // Downloads ServerPath to the temp folder under FileName and returns that path, or
            // null on failure; message is not read. Progress above 100 is clamped, for example 103
            // → 100.
            setUpgradeInfo("正在下载文件...");
            string path = Path.GetTempPath() + FileName;
            string message;
            bool isSuccess = FileManager.DownLoadFile(path, ServerPath, (int p) =>
              {
                  Invoke(new MethodInvoker(() =>
                  {
                      progressBar1.Value = p <= 100 ? p : 100;
                  }));
              }, out message);
            if (isSuccess)
            {
                return path;
            }
            else
            {
                return null;
            }
        }

        //清除缓存文件
        public void clearCache()
        {
            // Deletes only data_0 through data_4, five files, in the cache folder; other files
            // stay. Errors are logged, not thrown.
            try
            {
                setUpgradeInfo("正在删除缓存文件，请耐心等待...");
                if (Directory.Exists(Application.StartupPath + @"\cache"))
                {
                    for (int i = 0; i <= 4; i++)
                    {
                        if (File.Exists(Application.StartupPath + @"\cache\data_" + i))
                            File.Delete(Application.StartupPath + @"\cache\data_" + i);

                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("clearCache():\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// The deviceactor setting (default "0") picks the adapter: "0" gives SQLite, anything else
        /// gives SQL Server. cmd must be of the matching command type, or the as cast passes null.
        /// </summary>
        public IDataAdapter CreateDataAdapter(IDbCommand cmd)
        {
            string deviceactor = Common.getLocalSettings("deviceactor", "0");
            if ("0".Equals(deviceactor))
            {
                return new System.Data.SQLite.SQLiteDataAdapter(cmd as System.Data.SQLite.SQLiteCommand);
            }
            else
            {
                return new SqlDataAdapter(cmd as SqlCommand);
            }
        }

        /// <summary>
        /// 处理正在运行的主程序：记下它的启动信息（升级完成后重新启动），再把它关闭以便替换文件
        /// </summary>
        /// <param name="isKill">true 直接结束进程；false 向主窗口发送关闭消息</param>
        void handleProcess(bool isKill)
        {
            // PInfo is set at most once, and only while an instance is running and its exe exists
            // in the startup folder. An exception inside the loop is logged and skips any
            // remaining instances.
            try
            {
                string exeFile = Application.StartupPath + @"\" + ProcessName + ".exe";
                foreach (Process p in Process.GetProcessesByName(ProcessName))
                {
                    if (object.Equals(PInfo, null) && File.Exists(exeFile))
                    {
                        PInfo = new ProcessStartInfo(exeFile);
                        PInfo.WorkingDirectory = Application.StartupPath;
                    }
                    if (isKill)
                    {
                        p.Kill();
                    }
                    else
                    {
                        SendMessage(p.MainWindowHandle, WM_CLOSE, 0, null);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("upgradeTool handleProcess():\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Kills processes whose names exactly match one of four fixed names; the match is
        /// case-sensitive. A process that exits between listing and access throws
        /// InvalidOperationException, which is ignored. Other exceptions reach BeginUpdate.
        /// </summary>
        private void ClearRelatedProcesses()
        {
            Process[] Proccess = Process.GetProcesses();
            foreach (Process p in Proccess)
            {
                try
                {
                    if (p.ProcessName.Equals("AlsaTec") ||
                        p.ProcessName.Equals("FastExt") ||
                        p.ProcessName.Equals("HuaDan") ||
                        p.ProcessName.Equals("Preordain"))
                    {
                        p.Kill();
                    }
                }
                catch (InvalidOperationException)
                {
                    //列出之后已经退出的进程
                }
            }
        }

        /// <summary>
        /// For a forced update, the main program is asked to close in the background as soon as the
        /// form loads. The user still starts the upgrade with the upgrade button.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            if (IsForceUpdate)
            {
                Task.Run(() =>
                {
                    handleProcess(false);
                });
            }
        }

        /// <summary>
        /// Restores only after the user confirms with OK.
        /// </summary>
        private void btnResume_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("确定要恢复到版本升级前吗？", "提示", MessageBoxButtons.OKCancel) == DialogResult.OK)
            {
                ResumeFile();
            }
        }
    }
}
