/*
 * Runs the startup splash sequence: on load it may first repair a damaged SQLite database, then
 * writes local settings and tests the database connection on a thread-pool thread. After a
 * successful connection it preloads the main browser page into a hidden panel and runs startup
 * jobs (config download, clock adjustment, payment-device check, upgrade-tool update) in parallel,
 * waiting at most about five seconds for them. SetComplete then waits up to five more seconds for
 * the browser preload, shows the enter button and, about two seconds later, closes the form with
 * DialogResult.OK through btnEnter_Click. When no connection can be made and the connection dialog
 * is declined, the form closes with Cancel. Worker threads and the UI thread share the bool flags
 * declared below, and control updates are marshalled back through Invoke or BeginInvoke.
 */
using Com.Dalvedex.Browser;
using Com.Dalvedex.Service;
using Com.Dalvedex.Common;
using Com.Dalvedex.WindowsBrowser;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Com.Dalvedex.Windows.Common;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Com.Dalvedex.Windows.Forms
{
    public partial class InitSettingForm : Form
    {
        #region 干掉app.exe的msg
        /// <summary>
        /// Its value 0x4A is the Win32 WM_COPYDATA message number, which is why CloseLauncher sends
        /// it with a CopyDataStruct passed by reference.
        /// </summary>
        public const int WM_CLOSEWINDOW = 0x0004A;

        /// <summary>
        /// Sequential layout keeps the fields in the Win32 COPYDATASTRUCT order so SendMessage can
        /// marshal the struct as lParam.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CopyDataStruct
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        /// <summary>
        /// Returns the handle of a top-level window; CloseLauncher passes a null class name so only
        /// the title is matched, and treats 0 as not found.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        private static extern int FindWindow(string lpClassName, string lpWindowName);

        [System.Runtime.InteropServices.DllImport("User32.dll")]
        private static extern int SendMessage(int hWnd, int Msg, int wParam, ref CopyDataStruct lParam);
        #endregion
        /// <summary>
        /// While false, SetComplete enters the main form by itself about two seconds after showing
        /// the button; if true, that wait loop is skipped and only a click on btnEnter continues.
        /// </summary>
        private bool isShowAD = false;
        private int count = 15; //默认等待进入主界面时间
        /// <summary>
        /// Makes SetComplete run its body once even if it is reached more than once.
        /// </summary>
        private bool isCompleted = false;
        /// <summary>
        /// Set by InitConnection from the SQL Server test, or to true for SQLite; it decides
        /// between AfterConnectSuccess and closing with Cancel, and stops the polling in
        /// SetTimeOutForSqlConnection.
        /// </summary>
        private bool isConnectedSuccess = false;
        /// <summary>
        /// Set to true in AfterConnectSuccess once the client start info has been recorded, so the
        /// code showing this form can read whether initialisation got that far.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool InitSuccess { get; set; }

        /// <summary>
        /// Lets only one prompt appear: whichever of SetTimeOutForSqlConnection or InitConnection's
        /// catch block sets it first shows its dialog or message, and the other returns.
        /// </summary>
        private bool isConnectTimeOut = false;
        /// <summary>
        /// Set by the page-load callback passed to BaseBrowser.GetBrowser; SetComplete polls it for
        /// up to five seconds.
        /// </summary>
        private bool isComleteBrowserInit = false;

        public InitSettingForm()
        {
            // Must run first, because SetBackGroundStyle and SetButtonColor write to controls
            // created here.
            InitializeComponent();

            BaseBrowser.ClearCache();

            // Clearing the default proxy makes WebRequest calls in this process, such as
            // DownLoadFile, connect directly instead of resolving a system proxy.
            System.Net.WebRequest.DefaultWebProxy = null;

            SetBackGroundStyle();

            //减少闪烁
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer |
                    ControlStyles.AllPaintingInWmPaint
                    , true);
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                // 0x02000000 is WS_EX_COMPOSITED, which makes Windows paint the form and its child
                // controls bottom-to-top into one buffer, reducing flicker over the stretched
                // background image.
                createParams.ExStyle |= 0x02000000; //开启双缓冲
                return createParams;
            }
        }

        private void SetBackGroundStyle()
        {
            // The custom background and button colours apply only when image\startBG.png exists
            // under the startup folder and no oem\info.ini exists in the current directory;
            // otherwise the designer's image and colours stay.
            if (File.Exists(Application.StartupPath + "\\image\\startBG.png")
                && !File.Exists(Directory.GetCurrentDirectory() + "\\oem\\info.ini"))
            {
                // The file is read fully and closed before the image is built from a MemoryStream,
                // because Image.FromStream needs its stream to stay open for the image's lifetime;
                // this way the PNG file itself is not left open.
                FileStream file = new FileStream(Application.StartupPath + "\\image\\startBG.png", FileMode.Open, FileAccess.Read);
                int byteLen = (int)file.Length;
                byte[] fileByteArray = new byte[byteLen];
                file.Read(fileByteArray, 0, byteLen);
                file.Close();
                MemoryStream ms = new MemoryStream(fileByteArray);
                this.BackgroundImage = Image.FromStream(ms);

                SetButtonColor();
            }
        }

        private void SetButtonColor()
        {
            // The setting is comma-separated: three parts are red, green, blue and four parts are
            // alpha, red, green, blue. An empty value splits to one element and falls to the
            // default; a non-numeric part makes int.Parse throw, which is not caught here.
            // Example: "255,0,0" gives opaque red.
            string[] r_color = Settings.GetLocalParamValue("StartButtonColor", "").Split(',');
            switch (r_color.Length)
            {
                case 3:
                    btnEnter.BackColor = Color.FromArgb(int.Parse(r_color[0].Trim()), int.Parse(r_color[1].Trim()), int.Parse(r_color[2].Trim()));
                    break;
                case 4:
                    btnEnter.BackColor = Color.FromArgb(int.Parse(r_color[0].Trim()), int.Parse(r_color[1].Trim()), int.Parse(r_color[2].Trim()), int.Parse(r_color[3].Trim()));
                    break;
                default:
                    // With four arguments the first is alpha, so this default is a partly
                    // transparent light tint.
                    btnEnter.BackColor = Color.FromArgb(222, 255, 233, 212);
                    break;
            }

            // Same format and rules as StartButtonColor, applied to the button's text colour.
            string[] r_textColor = Settings.GetLocalParamValue("StartTextColor", "").Split(',');
            switch (r_textColor.Length)
            {
                case 3:
                    btnEnter.ForeColor = Color.FromArgb(int.Parse(r_textColor[0].Trim()), int.Parse(r_textColor[1].Trim()), int.Parse(r_textColor[2].Trim()));
                    break;
                case 4:
                    btnEnter.ForeColor = Color.FromArgb(int.Parse(r_textColor[0].Trim()), int.Parse(r_textColor[1].Trim()), int.Parse(r_textColor[2].Trim()), int.Parse(r_textColor[3].Trim()));
                    break;
                default:
                    btnEnter.ForeColor = Color.FromArgb(175, 36, 0);
                    break;
            }
        }

        private void InitSettingForm_Load(object sender, EventArgs e)
        {
            Log.WriteLog("系统初始化开始");

            this.lblInitInfo.BringToFront();

            if (!DataManager.UsingSqlServer)
            {
                // Subscribing before JudgeRepair lets messages raised during the check and repair
                // appear in lblInitInfo.
                SQLiteDatabaseRepair.Changed += SetInitInfo;

                if (SQLiteDatabaseRepair.JudgeRepair())
                {
                    RepairDb();
                    // When a repair is needed, Init runs later from RepairDb, and CloseLauncher is
                    // not called on this path.
                    return;
                }
            }

            Init();

            CloseLauncher();
        }

        /// <summary>
        /// The repair runs on a task so the UI thread keeps painting; DataManager's connections are
        /// cleared before it starts, and Init is marshalled back with BeginInvoke because
        /// InitLocalSetting is meant to run on the UI thread.
        /// </summary>
        private void RepairDb()
        {
            SetInitInfo("因意外关机导致系统无法正常启动！！！\r\n数据库已损坏，正在修复 。。。");

            Task.Factory.StartNew(() =>
            {
                DataManager.Instance.ClearConnections();

                SQLiteDatabaseRepair.RepairDatabase();

                this.BeginInvoke(new MethodInvoker(() =>
                {
                    Init();

                }));
            });
        }

        private void Init()
        {
            //初始化本地参数
            Log.WriteLog("初始化本机设置config");
            // Runs synchronously so LocalPath and IsUseOemNewLogin are set before InitConnection,
            // queued to the thread pool below, reaches InitBrowser.
            InitLocalSetting();
            Log.WriteLog("初始化config成功");

            ThreadPool.QueueUserWorkItem(o =>
            {
                InitConnection();
            });

        }

        protected void SetComplete()
        {
            // Runs on a worker thread and blocks it; after the isCompleted check it polls the
            // browser preload flag once a second for up to five seconds before showing the enter
            // button.
            if (isCompleted)
            {
                return;
            }
            isCompleted = true;

            if (!isComleteBrowserInit)
            {
                // Example: if the preload finishes after 2.5 seconds, the loop sees the flag on
                // its check at about 3 seconds and exits; if it never finishes, the loop stops
                // once the five-second mark has passed and only a log line is written.
                DateTime compareTime = DateTime.Now.AddSeconds(5);
                Log.WriteLog("等待浏览器预加载登录页面");
                while (!isComleteBrowserInit && DateTime.Now.CompareTo(compareTime) <= 0)
                {
                    Thread.Sleep(1000);
                }

                if (!isComleteBrowserInit)
                {
                    Log.WriteLog("浏览器预加载尚未结束,已等待5秒");
                }
            }
            Log.WriteLog("系统初始化完成");

            // Both calls from AfterConnectSuccess arrive on pool threads, so InvokeRequired is
            // true there and the panel and button changes run on the UI thread.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    pnlComplete.BringToFront();
                }));
            }

            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    btnEnter.Visible = true;
                }));
            }

            // While isShowAD stays false, this loop spins without sleeping for two seconds and
            // then enters the main form through btnEnter_Click as if the button had been clicked.
            DateTime start = DateTime.Now;

            while (!isShowAD)
            {
                if (DateTime.Now.CompareTo(start.AddSeconds(2)) > 0)
                {
                    btnEnter_Click(null, null);
                    return;
                }
            }
        }

        /// <summary>
        /// Called from InitConnection on a pool thread; the dialog is shown modally on the UI
        /// thread. OK retries the whole connection on a new pool thread; any other result closes
        /// this form with Cancel.
        /// </summary>
        private void ShowConnectionForm()
        {
            this.Invoke(new MethodInvoker(() =>
            {
                if (new FormDataConnection().ShowDialog(this) == DialogResult.OK)
                {
                    ThreadPool.QueueUserWorkItem(o =>
                    {
                        InitConnection();
                    });
                }
                else
                {
                    DialogResult = DialogResult.Cancel;
                    Close();
                }
            }));
        }

        /// <summary>
        /// Polls once a second for up to the given seconds and returns early once the connection
        /// has succeeded or another path has set the timeout flag. Otherwise it sets the flag and
        /// offers the same connection dialog as ShowConnectionForm. Example: with 10 seconds and
        /// success at 3.5 seconds, it returns on the check at about 4 seconds.
        /// </summary>
        private void SetTimeOutForSqlConnection(int seconds)
        {
            DateTime start = DateTime.Now;

            while (DateTime.Now.CompareTo(start.AddSeconds(seconds)) < 0)
            {
                if (isConnectedSuccess || isConnectTimeOut)
                {
                    return;
                }
                Thread.Sleep(1000);
            }

            if (!isConnectedSuccess && !isConnectTimeOut)
            {
                isConnectTimeOut = true;
                this.Invoke(new MethodInvoker(() =>
                {
                    if (new FormDataConnection().ShowDialog(this) == DialogResult.OK)
                    {
                        ThreadPool.QueueUserWorkItem(o =>
                        {
                            InitConnection();
                        });
                    }
                    else
                    {
                        DialogResult = DialogResult.Cancel;
                        Close();
                    }
                }));
            }
        }

        /// <summary>
        /// Runs on a pool thread. A failed SQL Server test opens the connection dialog and returns
        /// at once; an exception shows one message box and then closes with Cancel; success leads
        /// to AfterConnectSuccess. The outer empty catch lets any exception from the inner blocks
        /// fall through to the isConnectedSuccess check below.
        /// </summary>
        private void InitConnection()
        {
            try
            {
                Log.WriteLog("初始化数据库");
                SetInitInfo("正在维护本地数据......");

                IDbConnection conn = null;

                try
                {
                    if (DataManager.UsingSqlServer)
                    {
                        Log.WriteLog("测试SqlServer数据库连接");
                        // SQL Server gets an explicit connection test first; SQLite is treated as
                        // reachable and is checked only by GetConnection below.
                        isConnectedSuccess = MSSqlHelper.TestConnection(MSSqlHelper.ConnectionString);

                        if (!isConnectedSuccess)
                        {
                            ShowConnectionForm();
                            return;
                        }
                    }
                    else
                    {
                        isConnectedSuccess = true;
                    }

                    // The connection is opened only to prove the database answers and is closed in
                    // finally; InitBrowser is reached only if GetConnection did not throw.
                    conn = DataManager.Instance.GetConnection();

                    InitBrowser();
                }
                catch (Exception ex)
                {
                    isConnectedSuccess = false;
                    if (isConnectTimeOut)
                    {
                        return;
                    }
                    isConnectTimeOut = true;

                    // If GetConnection failed under SQL Server, conn is still null and a fixed
                    // configuration message is shown; otherwise the exception's own message is
                    // shown. Invoke blocks this thread until the box is dismissed, so the Cancel
                    // close below follows it.
                    this.Invoke(new MethodInvoker(() =>
                    {
                        if (conn == null && DataManager.UsingSqlServer)
                        {
                            MessageBox.Show("无法连接到指定的Sql server数据库,请检查配置文件后重新启动程序");
                        }
                        else
                        {
                            MessageBox.Show(ex.Message);
                        }

                    }));

                }
                finally
                {
                    DataManager.Instance.CloseConnection(conn);
                }
            }
            catch
            {
            }

            if (!isConnectedSuccess)
            {
                Log.WriteLog("连接不上数据库");

                // Invoke on a form that is already disposed or has no window handle would throw,
                // so the Cancel close is skipped in that case.
                if (!this.IsDisposed && this.IsHandleCreated)
                {
                    this.Invoke(new MethodInvoker(() =>
                    {
                        DialogResult = DialogResult.Cancel;
                        Close();
                    }));
                }
                return;
            }
            AfterConnectSuccess();
        }

        private void InitLocalSetting()
        {
            string path;
            // Local settings and URLs load first, then CheckOEM's result is stored, and all writes
            // are sent in one batch at the end.
            Settings.InitLocalSettings(out path);
            Settings.InitUrl();
            Settings.IsUseOemNewLogin = CheckOEM();
            List<KeyValuePair<string, object>> kvList = new List<KeyValuePair<string, object>>();

            // A serial number is generated when the stored one is empty, and again together with
            // MAC address and machine name when LocalClientInfo reports none was created, so a
            // cleared client code is rebuilt on the next start.
            if (String.IsNullOrEmpty(Settings.GetLocalSetting<string>("SerialNum", "")))
            {
                kvList.Add(new KeyValuePair<string, object>("SerialNum", CommonTool.GetGuid()));
            }

            // 验证是否清空了客户端码
            if (!LocalClientInfo.HasCreateSerialNum())
            {
                kvList.Add(new KeyValuePair<string, object>("SerialNum", CommonTool.GetGuid()));
                kvList.Add(new KeyValuePair<string, object>("MacAddress", CommonTool.GetMacByNetworkInterface()));
                kvList.Add(new KeyValuePair<string, object>("ClientName", CommonTool.GetMachineName()));
            }

            // LoginMode is reset to -1 on every start, whatever value it held before.
            kvList.Add(new KeyValuePair<string, object>("LoginMode", "-1"));

            Settings.SetLocalSettingsBatch(kvList);
        }

        private void InitBrowser()
        {
            Log.WriteLog("开始初始化浏览器");

            // Called from the connection thread, but the work is queued with BeginInvoke so the
            // browser is created on the UI thread and this call returns at once.
            this.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                // 默认地址为登录页面
                string initUrl = Settings.LocalPath + "/login.html";

                // The OEM flag from CheckOEM wins; otherwise runmode 29 selects the newPage login,
                // and any other value keeps login.html.
                if (Settings.IsUseOemNewLogin)
                {
                    initUrl = Settings.LocalPath + "/loginoem.html";
                }
                else if (Settings.GetLocalSetting<int>("runmode", 0) == 29)
                {
                    initUrl = Settings.LocalPath + "/newPage/login.html";
                }

                // 预加载浏览器页面
                JavaScriptInterop.Instance = JavaScriptInteropWithForm.Instance;

                // The first callback adds the browser control to panel1, which the designer docks
                // to fill the space left below the full-height pnlADBrowser, so the page loads out
                // of sight. The last callback marks the preload finished for SetComplete.
                MainForm.MainBrowser = BaseBrowser.GetBrowser(E_TAB_TYPE.OrderMain,
                  initUrl, false,
                  JavaScriptInteropWithForm.Instance, (sender) =>
                  {
                      this.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                      {
                          Log.WriteLog("成功初始化浏览器");
                          var browser = sender as Com.Dalvedex.Browser.IBrowser;
                          if (!object.Equals(null, browser))
                          {
                              panel1.Controls.Add(browser.GetControl());
                          }
                      }));
                  },
                  null,
                  (sender, e) =>
                  {
                      Log.WriteLog("成功预加载浏览器页面");
                      isComleteBrowserInit = true;
                  });
            }));
        }

        /// <summary>
        /// async void lets it await without blocking; it is called on InitConnection's pool thread
        /// and its continuation also runs on a pool thread, so SetComplete still marshals UI work.
        /// Startup jobs run only when CommonTool.LocalConnectionStatus returns true; otherwise the
        /// form completes at once.
        /// </summary>
        private async void AfterConnectSuccess()
        {
            Log.WriteLog("记录客户端启动信息");

            LocalClientInfo.RecordClientStartInfo();

            InitSuccess = true;


            if (CommonTool.LocalConnectionStatus())
            {
                var tasks = new List<Task>();

                tasks.Add(Task.Run(() =>
                {
                    Log.WriteLog("正在获取系统参数信息");
                    SetInitInfo("正在获取系统信息......");
                    // Fetches all the listed configuration keys from the server in one call.
                    DataTool.UpdateSystemConfigsFromServer("BindingWeiXinListener,IsHideStoreModulesForModuleControl,IsUpdateBaseDataByIncreament,IfPCNeedAuth,MessageListenerParams,WebOrderQueryInterval,WebTestSpeedThreshold,ReconnectInterval,MqttListenerMode,IsEnableZfbDeviceToPay,IsUseGuQingNewForWeiXin");
                    Log.WriteLog("获取系统参数结束");
                }));

                tasks.Add(Task.Run(() =>
                {
                    // Clock adjustment is on by default; only a stored IsAutoAjudgeTime other than
                    // "1" skips it.
                    if (Settings.GetLocalSetting<string>("IsAutoAjudgeTime", "1") == "1")
                    {
                        Log.WriteLog("正在校准时间");
                        SetInitInfo("正在校准时间......");
                        DateTime serverTime;
                        WindowsCommon.AjudgeLocalTimeBaseServer(out serverTime);
                        Log.WriteLog("校准时间结束");
                    }
                }));

                if (Settings.GetSystemConfig("IsEnableZfbDeviceToPay", "0") == "1")
                {
                    tasks.Add(Task.Run(() =>
                    {
                        Log.WriteLog("正在检测支付宝碰一碰环境");
                        SetInitInfo("正在检测支付宝碰一碰环境......");
                        Com.Dalvedex.Windows.AliPay.MeMeAliApi.AutoDownloadFileAndInstall();
                        Log.WriteLog("检测支付宝碰一碰环境结束");
                    }));
                }


                // UpdateUpgradeTool can show message boxes through Invoke; while one is open this
                // task does not finish, so the five-second limit below ends the wait instead.
                tasks.Add(Task.Run(() =>
                {
                    Log.WriteLog("正在查验升级工具版本");
                    SetInitInfo("正在查验升级信息......");
                    UpdateUpgradeTool();
                    Log.WriteLog("查验升级工具版本结束");
                }));




                // 这个Task永远不会明确抛出
                var delayTask = Task.Delay(5000);

                // Each pass waits for any job or the delay. Once a task has ended, WhenAny returns
                // at once on later passes, so the loop keeps re-checking until every job ran to
                // completion or the delay completes. A faulted or canceled job never counts as
                // RanToCompletion, so the full delay is waited out. Example: jobs ending at 1, 2
                // and 3 seconds complete the form at about 3 seconds.
                do
                {
                    var tskLst = tasks.Concat(new[] { delayTask });
                    await Task.WhenAny(tskLst);


                    // 所有任务执行成功
                    if (tasks.TrueForAll(task => task.Status == TaskStatus.RanToCompletion))
                    {
                        Log.WriteLog("所有任务都成功执行，立即执行下一步操作。");
                        SetComplete();
                        return;
                    }

                } while (delayTask.Status != TaskStatus.RanToCompletion);

                Log.WriteLog("等待5秒时间已到，部分任务可能未完成，开始执行下一步操作。");
                SetComplete();

            }
            else
            {
                SetComplete();
            }
        }

        private void SetInitInfo(string message)
        {
            // Can be called from any thread: the label update is queued with BeginInvoke, and the
            // exception raised when the window handle does not exist yet or any more is swallowed,
            // so the message is dropped.
            try
            {
                this.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
                {
                    lblInitInfo.Text = message;
                }));
            }
            catch (Exception)
            {
            }
        }

        private void ShowUpgradePanel()
        {
            // Invoke blocks the caller until the panel with the progress bar is in front, before
            // the download starts.
            this.Invoke(new MethodInvoker(() =>
            {
                pnlUpdate.BringToFront();
            }));
        }

        private ResponsedResult getServerVersion()
        {
            var rr = new ResponsedResult();
            string url = "";
            try
            {
                // groupid and storeid are appended as a query only when both strings are
                // non-blank; any exception is logged with the URL and a new ResponsedResult is
                // returned instead of throwing.
                url = Settings.OriginDomain + "/qiantaiweb/clientfile/v8/clientversion.ashx";
                string groupIdStr = UserManager.CurrentGroupID.ToString();
                string storeidStr = UserManager.CurrentStoreID.ToString();

                if (!String.IsNullOrWhiteSpace(groupIdStr) && !String.IsNullOrWhiteSpace(storeidStr))
                {
                    url += "?groupid=" + groupIdStr + "&storeid=" + storeidStr;
                }

                return WebTool.GetHttp(url, false, "");
            }
            catch (Exception ex)
            {
                Log.WriteLog("InitSettingForm getServerVersion():\r\n" + ex.ToString() + "\r\nurl:" + url);
            }
            return rr;
        }

        private void UpdateUpgradeTool()
        {
            try
            {
                // The version request is tried up to three times (updateCount 1, 2, 3) and stops
                // at the first result whose Result is true.
                int updateCount = 1;
                string lastresult = "";

                while (updateCount <= 3)
                {
                    var rr = getServerVersion();
                    updateCount++;
                    if (rr.Result)
                    {
                        lastresult = rr.Value.ToString();
                        break;
                    }
                }

                Log.WriteLog("lastresult:" + lastresult);

                if (String.IsNullOrWhiteSpace(lastresult))
                {
                    return;
                }

                // The response is semicolon-separated with at least four fields: field 2 is the
                // tool version and field 3 the file name. An empty or shorter response ends the
                // check without an update.
                string[] vl = lastresult.Split(';');
                if (vl.Length < 4)
                {
                    return;
                }

                string newVersion = vl[2];  //tool版本号
                string upgradeFileName = vl[3];

                // The name goes into both the download URL and the temp path, so anything but a
                // single plain file name is refused.
                if (!IsPlainFileName(upgradeFileName))
                {
                    Log.WriteLog("InitSettingForm updateUpgradeTool(): invalid upgrade file name:" + upgradeFileName);
                    return;
                }

                //检查当前版本
                Version v1 = new Version(newVersion);
                // Version compares each component numerically, so 1.10.0 is newer than 1.2.0; a
                // missing local setting counts as 1.0.0, and a malformed string throws and is
                // logged by the catch below.
                Version v2 = new Version(Settings.GetLocalSetting<string>("localtoolversion", "1.0.0"));

                if (v1.CompareTo(v2) > 0)
                {
                    ShowUpgradePanel();

                    string downloadUrl = Settings.OriginDomain + "/qiantaiweb/clientfile/v8/UpgradeTool/" + upgradeFileName;
                    // On a download failure the user can retry; Retry reruns the whole check on a
                    // new thread so the download does not block the UI thread that shows the box.
                    if (!DownLoadFile(newVersion, downloadUrl, upgradeFileName)) //下载到temp目录
                    {
                        this.Invoke(new MethodInvoker(() =>
                        {
                            if (MessageBox.Show("升级过程中发生错误！", "错误", MessageBoxButtons.RetryCancel) == DialogResult.Retry)
                            {
                                System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(UpdateUpgradeTool));
                                t.Start();
                            }
                        }));

                        return;
                    }

                    // The current UpgradeTool.exe is backed up before SetUpgradeNewFile deletes
                    // and replaces it.
                    BackUpFile();

                    SetUpgradeNewFile(upgradeFileName, newVersion);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("InitSettingForm updateUpgradeTool():\r\n" + ex.ToString());
            }
        }

        private static bool IsPlainFileName(string fileName)
        {
            // Example: "UpgradeTool.exe" passes; "..\x.exe" or "a/b.exe" fail on their separator
            // characters, and "." and ".." are refused explicitly because they contain no invalid
            // characters.
            return !String.IsNullOrWhiteSpace(fileName)
                && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && Path.GetFileName(fileName) == fileName
                && fileName != "." && fileName != "..";
        }

        private void SetUpgradeNewFile(string upgradeFileName, string upgradeVersion)
        {
            // The stored tool version changes only after the file has been moved into place, so a
            // failed replacement leads to another download on the next start; Retry calls this
            // method again on the UI thread.
            if (UpgradeNewFile(Path.GetTempPath() + upgradeFileName))//拷贝Temp目录下的
            {
                Settings.SetLocalSettings<string>("localtoolversion", upgradeVersion);
            }
            else
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    if (MessageBox.Show("升级文件更新到启动目录时发生错误,请检查是否已打开【UpgradeTool.exe】!", "错误", MessageBoxButtons.RetryCancel) == DialogResult.Retry)
                    {
                        SetUpgradeNewFile(upgradeFileName, upgradeVersion);
                    }
                }));
            }
        }

        /// <summary>
        /// Streams the response to the temp folder in 1 KB chunks and updates the progress bar
        /// through Invoke after each chunk when a length is known. Example: with 2048 bytes, the
        /// first read gives 1024 and the next brings the total to 2048, so the bar shows 100. The
        /// percent is capped at 100 for the bar but not for the label.
        /// </summary>
        private bool DownLoadFile(string newVersion, string downloadUrl, string upgradeFileName)
        {
            bool result = false;
            long totalReadLen = 0;
            long totalLen = 0;

            string savePath = Path.GetTempPath() + upgradeFileName;
            try
            {
                System.Net.WebResponse webResponse = System.Net.WebRequest.Create(downloadUrl).GetResponse();
                // ContentLength is -1 when the server sends no length, and then no progress is
                // shown.
                totalLen = webResponse.ContentLength;
                Stream stream = webResponse.GetResponseStream();
                FileStream fileStream = new FileStream(savePath, FileMode.Create);
                byte[] bytes = new byte[1024];
                int size = stream.Read(bytes, 0, bytes.Length);
                totalReadLen = size;
                while (size > 0)
                {
                    fileStream.Write(bytes, 0, size);
                    size = stream.Read(bytes, 0, bytes.Length);
                    totalReadLen += size;

                    if (totalLen > 0)
                    {
                        this.Invoke(new MethodInvoker(() =>
                        {
                            int per = (int)(totalReadLen * 100 / totalLen);

                            pbUpdate.Value = per <= 100 ? per : 100;
                            lblPercent.Text = per.ToString() + "%";
                        }));
                    }
                }
                stream.Close();
                fileStream.Close();
                result = true;
            }
            catch (Exception ex)
            {
                // After this box, UpdateUpgradeTool also sees false and offers its own retry box.
                Log.WriteLog("InitSettingForm DownLoadFile():\r\n" + ex.ToString() + "\r\n" + savePath);

                this.Invoke(new MethodInvoker(() =>
                {
                    MessageBox.Show("升级过程中发生错误，请重启程序！");
                }));
            }
            return result;
        }

        /// <summary>
        /// A missing source file or any IO error, such as the target being in use, returns false
        /// and is logged instead of thrown.
        /// </summary>
        private bool UpgradeNewFile(string sourceFile)
        {
            bool result = false;
            try
            {
                if (!File.Exists(sourceFile))
                {
                    return false;
                }

                if (File.Exists(Application.StartupPath + "\\UpgradeTool.exe"))
                {
                    File.Delete(Application.StartupPath + "\\UpgradeTool.exe");
                }

                File.Move(sourceFile, Application.StartupPath + "\\UpgradeTool.exe");

                result = true;
            }
            catch (Exception exc)
            {
                result = false;

                Log.WriteLog("upgradeTool 升级新文件异常:" + exc.ToString());
            }

            return result;
        }

        private void BackUpFile()
        {
            try
            {
                // The backup folder under My Documents is TOOLBAK followed by the date as
                // yyyyMMdd; if that folder already exists, the time as HHmmss is appended so an
                // earlier backup from the same day is kept. Failures are only logged, so the
                // upgrade goes on without a backup.
                string t_path = Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) +
                    "\\dalvedex\\TOOLBAK" + DateTime.Now.ToString("yyyyMMdd");

                if (Directory.Exists(t_path))
                {
                    t_path += DateTime.Now.ToString("HHmmss");
                }

                if (!Directory.Exists(t_path))
                {
                    Directory.CreateDirectory(t_path);
                }

                FileInfo Fi_tool = new FileInfo(Application.StartupPath + "\\UpgradeTool.exe");
                if (Fi_tool.Exists)
                {
                    Fi_tool.CopyTo(t_path + "\\UpgradeTool.exe");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("upgradeTool 备份旧文件异常:" + ex.ToString());
            }
        }

        private void CopyDir(string diSource, string diDestination)
        {
            // Copies the whole tree with no filters, overwriting existing files.
            CopyDir(new DirectoryInfo(diSource), new DirectoryInfo(diDestination), null, null, true, int.MaxValue);
        }

        private void CopyDir(DirectoryInfo diSource, DirectoryInfo diDestination,
            string FileFilter, string DirectoryFilter, bool Overwrite, int FolderLimit)
        {
            // Folders are collected breadth-first: csl_DIs grows while it is scanned and treePos
            // indexes the next folder to expand, so FolderLimit caps how many folders are
            // expanded, the source counting as one. Destination paths keep each item's path
            // relative to diSource; for file a\b\c.txt under source a, the relative part is
            // \b\c.txt.
            int treePos = 0;
            //store all folders in a list of directory objects
            List<DirectoryInfo> csl_DIs = new List<DirectoryInfo>();
            //store all files in a list of file objects
            List<FileInfo> lfi_Files = new List<FileInfo>();

            try
            {
                // All argument checks throw before anything is copied, and the final catch
                // rethrows unchanged, so callers see the original exception.
                if (diSource == null) { throw new ArgumentException("Source Directory: NULL"); }
                if (diDestination == null) { throw new ArgumentException("Destination Directory: NULL"); }
                if (!diSource.Exists) { throw new IOException("Source Directory: Does Not Exist"); }
                if (FolderLimit <= 0) { throw new ArgumentException("Folder Limit: Less Than 1"); }

                //if no filters were passed, assume we're searching for everything.
                if (DirectoryFilter == null || DirectoryFilter == String.Empty) { DirectoryFilter = "*"; }
                if (FileFilter == null || FileFilter == String.Empty) { FileFilter = "*"; }

                //Begin by adding our initial directory
                csl_DIs.Add(diSource);

                for (; treePos < csl_DIs.Count && treePos < FolderLimit; treePos++)
                {
                    //populate our lists
                    foreach (DirectoryInfo dir in csl_DIs[treePos].GetDirectories(DirectoryFilter))
                    {
                        csl_DIs.Add(dir);
                    }

                    foreach (FileInfo fil in csl_DIs[treePos].GetFiles(FileFilter))
                    {
                        lfi_Files.Add(fil);
                    }
                }

                //now we have all of our items enumerated, go ahead and build the folder structure before copying the files
                foreach (DirectoryInfo dir in csl_DIs)
                {
                    //make sure the directory exists
                    if (dir.Exists)
                    {
                        string ts_CreatePath = diDestination.FullName + "\\" + dir.FullName.Remove(0, diSource.FullName.Length);
                        if (!Directory.Exists(ts_CreatePath))
                        { Directory.CreateDirectory(ts_CreatePath); }
                    }
                }

                //loop through all files and copy them over, maintain proper tree structure.
                foreach (FileInfo fil in lfi_Files)
                {
                    //make sure the file exists
                    if (fil.Exists)
                    {
                        string din_CreatePath = diDestination.FullName + "\\" + fil.FullName.Remove(0, diSource.FullName.Length);

                        // With Overwrite false, files already present at the destination are left
                        // as they are.
                        if (Overwrite)
                            fil.CopyTo(din_CreatePath, true);
                        else
                        {
                            if (!File.Exists(din_CreatePath))
                                fil.CopyTo(din_CreatePath, true);
                        }
                    }
                }
            }
            catch { throw; }
        }

        /// <summary>
        /// Keeps the form from closing twice, since both the automatic path in SetComplete and a
        /// user click reach btnEnter_Click.
        /// </summary>
        bool isEnter = false;
        private void btnEnter_Click(object sender, EventArgs e)
        {
            if (isEnter)
            {
                return;
            }
            isEnter = true;
            if (this.IsHandleCreated && !this.IsDisposed)
            {
                // Invoke is needed because SetComplete calls this from a worker thread; the
                // browser control is removed from panel1 first so disposing this form does not
                // dispose the preloaded browser held in MainForm.MainBrowser.
                this.Invoke(new MethodInvoker(() =>
                {
                    panel1.Controls.Remove(MainForm.MainBrowser.GetControl());
                    DialogResult = DialogResult.OK;
                    Close();
                }));
            }
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            // Cancel is the same result the connection failure paths use.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// OEM新版登录标志
        /// </summary>
        /// <returns></returns>
        private static bool CheckOEM()
        {
            // The OEM login is used only when oem\info.ini exists in the current directory; the
            // flag is read from the newlogin key in the oem section of the Setup ini and accepts
            // "1" or "true" in any letter case.
            if (!System.IO.File.Exists(System.IO.Directory.GetCurrentDirectory() + "\\oem\\info.ini"))
            {
                return false;
            }
            var val = Com.Dalvedex.Common.IniFileHelper.GetIniFile(E_INI_FILE.Setup).GetIniString("oem", "newlogin", "0");
            return val.ToString().Equals("1") || val.ToString().ToLower().Equals("true");
        }

        private void CloseLauncher()
        {
            CopyDataStruct cd;
            // 新实例
            cd.dwData = new IntPtr(1);
            // The message carries dwData 1 and no payload, so lpData is zero and cbData is 0.
            cd.lpData = new IntPtr(0);
            cd.cbData = 0;
            int aimHwnd = 0;
            try
            {
                aimHwnd = FindWindow(null, "AlsaTec");
            }
            catch (EntryPointNotFoundException ex)
            {
                // 非Windows系统（Mono）的user32没有FindWindow，也没有启动器窗口
                Log.WriteLog("CloseLauncher:" + ex.Message);
            }
            // When no window has that title, FindWindow returns 0 and nothing is sent.
            if (aimHwnd != 0)
            {
                SendMessage(aimHwnd, WM_CLOSEWINDOW, 0, ref cd);
            }
        }
    }
}
