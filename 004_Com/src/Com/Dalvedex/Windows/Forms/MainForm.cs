using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlsaTec;
using Com.Dalvedex.Browser;
using Com.Dalvedex.Common;
using Com.Dalvedex.Service;
using Com.Dalvedex.Windows.Modle;
using Microsoft.Web.WebView2.WinForms;

namespace Com.Dalvedex.Windows.Forms
{
    /// <summary>
    /// 主窗体：每个选项卡一个浏览器，处理网页经DesktopInterop发来的选项卡、消息和窗体请求
    /// </summary>
    public partial class MainForm : Form
    {
        /// <summary>
        /// 启动窗体预加载登录页面的主浏览器
        /// </summary>
        public static IBrowser MainBrowser { get; set; }

        public MainForm()
        {
            InitializeComponent();

            // 标题供再次启动时查找已运行的程序（JudgeStart、ShowProcess）
            this.Text = GetOemName() + "餐饮管理系统";
            BaseBrowser.DialogTitle = this.Text;
            DesktopInterop.FormInstance = this;

            tabPageMain.Tag = new TabObject(E_TAB_TYPE.MAIN, MainBrowser);
            if (MainBrowser != null)
            {
                // 接管启动窗体预加载的浏览器（其初始化回调原先指向启动窗体）
                ((BaseBrowser)MainBrowser).SetInitCompleteEvent(sender => AddBrowserControl(tabPageMain, (IBrowser)sender));
                if (IsReady(MainBrowser))
                {
                    AddBrowserControl(tabPageMain, MainBrowser);
                }
            }

            DesktopInterop.OnAddTab += DesktopInterop_OnAddTab;
            DesktopInterop.OnCloseTab += DesktopInterop_OnCloseTab;
            DesktopInterop.OnCloseAllTab += DesktopInterop_OnCloseAllTab;
            DesktopInterop.OnHasAddTab += DesktopInterop_OnHasAddTab;
            DesktopInterop.OnSwitchTab += DesktopInterop_OnSwitchTab;
            DesktopInterop.OnLoadUrl += DesktopInterop_OnLoadUrl;
            DesktopInterop.OnLoadUrlSpecialType += DesktopInterop_OnLoadUrlSpecialType;
            DesktopInterop.OnShowMessage += DesktopInterop_OnShowMessage;
            DesktopInterop.OnShowMessageForm += DesktopInterop_OnShowMessage;
            DesktopInterop.OnShowMessageBox += DesktopInterop_OnShowMessageBox;
            DesktopInterop.OnShowToast += DesktopInterop_OnShowToast;
            DesktopInterop.OnShowNotice += DesktopInterop_OnShowNotice;
            DesktopInterop.OnSystemTimeError += DesktopInterop_OnSystemTimeError;
            DesktopInterop.OnActivate += DesktopInterop_OnActivate;
            DesktopInterop.OnShowForm += DesktopInterop_OnShowForm;
            DesktopInterop.OnSetLoginInfo += DesktopInterop_OnSetLoginInfo;
            DesktopInterop.OnShowLoginData += DesktopInterop_OnShowLoginData;
            DesktopInterop.OnCloseWindow += DesktopInterop_OnCloseWindow;
            JavaScriptInterop.LoginChangedEvent += JavaScriptInterop_LoginChangedEvent;
        }

        private static string GetOemName()
        {
            if (File.Exists(Directory.GetCurrentDirectory() + "\\oem\\info.ini"))
            {
                return IniFileHelper.GetIniFile(E_INI_FILE.OEM).GetIniString("oem", "simplename", "").ToString();
            }
            return "好味道";
        }

        /// <summary>
        /// 事件多来自后台线程，统一转到界面线程执行
        /// </summary>
        private void Post(Action action)
        {
            if (this.IsDisposed)
            {
                return;
            }
            MethodInvoker invoker = () =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Log.WriteLog("MainForm:\r\n" + ex.ToString());
                }
            };
            if (this.IsHandleCreated)
            {
                this.BeginInvoke(invoker);
            }
            else
            {
                invoker();
            }
        }

        #region 选项卡
        private TabPage FindTab(E_TAB_TYPE tabType)
        {
            return tabMain.TabPages.Cast<TabPage>().FirstOrDefault(o => ((TabObject)o.Tag).tabType == tabType);
        }

        private IBrowser CurrentBrowser
        {
            get { return ((TabObject)(tabMain.SelectedTab ?? tabPageMain).Tag).browser; }
        }

        /// <summary>
        /// 浏览器内核已创建（本机没有WebView2运行时则不会创建）
        /// </summary>
        private static bool IsReady(IBrowser browser)
        {
            WebView2 webView = browser?.GetControl() as WebView2;
            return webView != null && !webView.IsDisposed && webView.CoreWebView2 != null;
        }

        /// <summary>
        /// 内核初始化完成后才把浏览器控件放进选项卡：没有内核的WebView2控件无法绘制
        /// </summary>
        private void AddBrowserControl(TabPage page, IBrowser browser)
        {
            Post(() =>
            {
                Control control = browser.GetControl();
                if (control != null && !page.IsDisposed)
                {
                    control.Dock = DockStyle.Fill;
                    page.Controls.Add(control);
                }
            });
        }

        /// <summary>
        /// 在浏览器中执行"javascript:"脚本或打开网址
        /// </summary>
        private static void Run(IBrowser browser, string url)
        {
            if (!IsReady(browser))
            {
                Log.WriteLog("MainForm 浏览器未就绪:" + url);
                return;
            }
            if (url.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
            {
                browser.ExecuteScript(url.Substring("javascript:".Length));
            }
            else
            {
                browser.Load(url);
            }
        }

        private void CloseTab(TabPage page)
        {
            if (page == null || page == tabPageMain)
            {
                return;
            }
            tabMain.TabPages.Remove(page);
            BaseBrowser.ClearBrowser(((TabObject)page.Tag).tabType);
            page.Dispose();
        }

        private void DesktopInterop_OnAddTab(int tabType, string text, string url)
        {
            Post(() =>
            {
                TabPage page = FindTab((E_TAB_TYPE)tabType);
                if (page != null)
                {
                    tabMain.SelectedTab = page;
                    Run(((TabObject)page.Tag).browser, url);
                    return;
                }
                TabPage newPage = new TabPage(text);
                IBrowser browser = BaseBrowser.GetBrowser((E_TAB_TYPE)tabType, url, JavaScriptInteropWithForm.Instance,
                    sender => AddBrowserControl(newPage, (IBrowser)sender));
                newPage.Tag = new TabObject((E_TAB_TYPE)tabType, browser);
                tabMain.TabPages.Add(newPage);
                tabMain.SelectedTab = newPage;
            });
        }

        private void DesktopInterop_OnCloseTab(int tabType)
        {
            Post(() => CloseTab(FindTab((E_TAB_TYPE)tabType)));
        }

        private void DesktopInterop_OnCloseAllTab()
        {
            Post(() =>
            {
                foreach (TabPage page in tabMain.TabPages.Cast<TabPage>().ToArray())
                {
                    CloseTab(page);
                }
            });
        }

        private bool DesktopInterop_OnHasAddTab(E_TAB_TYPE type)
        {
            if (this.InvokeRequired)
            {
                return (bool)this.Invoke(new Func<bool>(() => FindTab(type) != null));
            }
            return FindTab(type) != null;
        }

        private void DesktopInterop_OnSwitchTab(E_TAB_TYPE type)
        {
            Post(() =>
            {
                TabPage page = FindTab(type);
                if (page != null)
                {
                    tabMain.SelectedTab = page;
                }
            });
        }

        private void DesktopInterop_OnLoadUrl(string url)
        {
            Post(() => Run(CurrentBrowser ?? MainBrowser, url));
        }

        private void DesktopInterop_OnLoadUrlSpecialType(E_TAB_TYPE type, string url)
        {
            Post(() =>
            {
                TabPage page = FindTab(type);
                if (page != null)
                {
                    Run(((TabObject)page.Tag).browser, url);
                }
                else if (!url.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
                {
                    // 打开网址（如本机设置页面）而选项卡还没有时，新开一个
                    DesktopInterop_OnAddTab((int)type, type.ToString(), url);
                }
            });
        }
        #endregion

        #region 消息
        private void DesktopInterop_OnShowMessage(string message)
        {
            Post(() => MessageBox.Show(this, message, this.Text));
        }

        private void DesktopInterop_OnShowMessageBox(string message, string title)
        {
            Post(() => MessageBox.Show(this, message, title));
        }

        private void DesktopInterop_OnShowToast(string message)
        {
            Post(() =>
            {
                lblMessage.Text = message;
                timerMessage.Stop();
                timerMessage.Start();
            });
        }

        private void timerMessage_Tick(object sender, EventArgs e)
        {
            timerMessage.Stop();
            lblMessage.Text = "";
        }

        private void DesktopInterop_OnShowNotice()
        {
            DesktopInterop_OnShowToast("您有新的通知消息");
        }

        private void DesktopInterop_OnSystemTimeError(DateTime time)
        {
            DesktopInterop_OnShowMessageBox("本机时间与服务器时间(" + time.ToString("yyyy-MM-dd HH:mm:ss") + ")不一致,请校准本机时间", "提示");
        }

        private void DesktopInterop_OnActivate()
        {
            Post(() => this.Activate());
        }

        private void DesktopInterop_OnSetLoginInfo(string loginInfo)
        {
            Post(() => lblLoginInfo.Text = UserManager.StoreName + "  " + UserManager.CurrentUserName);
        }

        private void DesktopInterop_OnShowLoginData(string message)
        {
            Post(() => lblLoginInfo.Text = message);
        }

        private void JavaScriptInterop_LoginChangedEvent(bool isLogin)
        {
            if (!isLogin)
            {
                Post(() => lblLoginInfo.Text = "");
            }
        }

        private void DesktopInterop_OnCloseWindow()
        {
            Post(() => this.Close());
        }
        #endregion

        #region 窗体
        private void DesktopInterop_OnShowForm(E_SHOW_FORM_TYPE type)
        {
            if (type == E_SHOW_FORM_TYPE.设置)
            {
                Post(() => miSystemOption_Click(this, EventArgs.Empty));
            }
        }

        private void miSystemOption_Click(object sender, EventArgs e)
        {
            using (SystemOptionForm form = new SystemOptionForm(CurrentBrowser ?? MainBrowser))
            {
                form.ShowDialog(this);
            }
        }

        private void miDownloadPic_Click(object sender, EventArgs e)
        {
            using (DownloadPic form = new DownloadPic())
            {
                form.ShowDialog(this);
            }
        }
        #endregion

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            DesktopInterop.OnAddTab -= DesktopInterop_OnAddTab;
            DesktopInterop.OnCloseTab -= DesktopInterop_OnCloseTab;
            DesktopInterop.OnCloseAllTab -= DesktopInterop_OnCloseAllTab;
            DesktopInterop.OnHasAddTab -= DesktopInterop_OnHasAddTab;
            DesktopInterop.OnSwitchTab -= DesktopInterop_OnSwitchTab;
            DesktopInterop.OnLoadUrl -= DesktopInterop_OnLoadUrl;
            DesktopInterop.OnLoadUrlSpecialType -= DesktopInterop_OnLoadUrlSpecialType;
            DesktopInterop.OnShowMessage -= DesktopInterop_OnShowMessage;
            DesktopInterop.OnShowMessageForm -= DesktopInterop_OnShowMessage;
            DesktopInterop.OnShowMessageBox -= DesktopInterop_OnShowMessageBox;
            DesktopInterop.OnShowToast -= DesktopInterop_OnShowToast;
            DesktopInterop.OnShowNotice -= DesktopInterop_OnShowNotice;
            DesktopInterop.OnSystemTimeError -= DesktopInterop_OnSystemTimeError;
            DesktopInterop.OnActivate -= DesktopInterop_OnActivate;
            DesktopInterop.OnShowForm -= DesktopInterop_OnShowForm;
            DesktopInterop.OnSetLoginInfo -= DesktopInterop_OnSetLoginInfo;
            DesktopInterop.OnShowLoginData -= DesktopInterop_OnShowLoginData;
            DesktopInterop.OnCloseWindow -= DesktopInterop_OnCloseWindow;
            JavaScriptInterop.LoginChangedEvent -= JavaScriptInterop_LoginChangedEvent;

            HttpServer.Instance.Stop();
        }
    }
}
