/*
 * Wraps a WebView2 control as a BaseBrowser. The base constructor runs the async Init override,
 * which creates the control, builds an environment under the app's cache folder and waits for the
 * core. InitComplete then pushes the shared cookies, turns off browser UI features, wires the
 * navigation and dialog handlers, raises init-complete, navigates, and exposes the bound object to
 * scripts as "native". On every navigation start, "native" is added for hosts taken from the
 * settings or the default URL and removed for any other host. Load, Reload and the navigation
 * callbacks keep CompleteLoad and the base events in step; most members that reach CoreWebView2
 * expect initialization to have finished.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Com.Dalvedex.Browser
{
    public class DalvedexWebView : BaseBrowser
    {
        #region 属性
        /// <summary>
        /// Assigned synchronously in GetNewWebBrowser before its first await, so it is non-null
        /// once the constructor returns, while CoreWebView2 may stay null until
        /// EnsureCoreWebView2Async completes.
        /// </summary>
        public CustomWebView2 WebBrowser { get; set; }
        /// <summary>
        /// Kept so NavigationStarting can re-add the object after it was removed for an untrusted
        /// host.
        /// </summary>
        private object nativeObj;
        /// <summary>
        /// Also true before any control exists, which makes GetCashedBrowser replace such an entry.
        /// </summary>
        public override bool IsDisposed { get { return Equals(null, WebBrowser) || WebBrowser.IsDisposed; } }
        #endregion

        #region SetCookie
        /// <summary>
        /// 设置本地(IP地址) Cookie
        /// </summary>
        /// <param name="domain"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void SetLocalCookie(string domain, string name, string value)
        {
            // Differs from SetCookie by being HttpOnly and not Secure. ShareCookie uses it only
            // when the URL's host contains "localhost". The cookie expires 1000 days from now.
            var cookie = WebBrowser.CoreWebView2.CookieManager.CreateCookie(name, value, domain, "/");
            cookie.Expires = DateTime.Now.AddDays(1000);
            cookie.IsHttpOnly = true;
            cookie.SameSite = CoreWebView2CookieSameSiteKind.None;
            WebBrowser.CoreWebView2.CookieManager.AddOrUpdateCookie(cookie);
        }
        /// <summary>
        /// 设置共享Cookie（注：种域名Cookie即可，域名决定了cookie是发送到哪个域名）
        /// </summary>
        /// <param name="domain"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void SetCookie(string domain, string name, string value)
        {
            // Secure, so the engine sends it only over HTTPS. SameSite None lets it go with
            // cross-site requests, and it expires 1000 days from now.
            var cookie = WebBrowser.CoreWebView2.CookieManager.CreateCookie(name, value, domain, "/");
            cookie.SameSite = CoreWebView2CookieSameSiteKind.None;
            cookie.IsSecure = true;
            cookie.Expires = DateTime.Now.AddDays(1000);
            WebBrowser.CoreWebView2.CookieManager.AddOrUpdateCookie(cookie);
        }
        #endregion
        #region 异步初始化WebBrowser控件
        /// <summary>
        /// Creates and configures the control, waits for its core on the environment built here,
        /// then runs InitComplete before returning the same instance stored in WebBrowser.
        /// </summary>
        internal async Task<CustomWebView2> GetNewWebBrowser(string defaultUrl, object objectToBind)
        {
            WebBrowser = new CustomWebView2();
            ((System.ComponentModel.ISupportInitialize)(this.WebBrowser)).BeginInit();

            // These three tab types get one background color and all other tabs another; it shows
            // while content is not yet painted.
            if (RelatedTabType == Common.E_TAB_TYPE.Regist || RelatedTabType == Common.E_TAB_TYPE.Stay ||
               RelatedTabType == Common.E_TAB_TYPE.PayCenter)
            {
                this.WebBrowser.DefaultBackgroundColor = System.Drawing.Color.FromArgb(44, 42, 43);
            }
            else
            {
                this.WebBrowser.DefaultBackgroundColor = System.Drawing.Color.FromArgb(39, 52, 66);
            }

            this.WebBrowser.AllowExternalDrop = true;
            // Null creation properties, because the environment is supplied explicitly to
            // EnsureCoreWebView2Async below.
            this.WebBrowser.CreationProperties = null;
            this.WebBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.WebBrowser.Location = new System.Drawing.Point(0, 0);
            this.WebBrowser.TabIndex = 0;
            this.WebBrowser.ZoomFactor = 1D;
            ((System.ComponentModel.ISupportInitialize)(this.WebBrowser)).EndInit();

            string userDataFolder = Common.Settings.ApplicationRootPath + "cache" + System.IO.Path.DirectorySeparatorChar + "WebView2";
            // A null browser folder selects the installed runtime, and null options mean defaults.
            // The data folder is the one whose cache ClearCache trims.
            var env = await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync(null, userDataFolder, null);
            await this.WebBrowser.EnsureCoreWebView2Async(env);

            // CoreWebView2 exists from here on, so InitComplete can touch its settings and
            // cookies.
            await InitComplete(defaultUrl, objectToBind);

            return WebBrowser;
        }
        protected async Task InitComplete(string defaultUrl, object objectToBind)
        {
            // Cookies are written before the first Navigate, so the initial request can carry
            // them.
            ShareCookie(defaultUrl);

            // Turns off browser shortcuts, the default context menu, dev tools, zoom, pinch zoom,
            // the status bar and swipe navigation.
            this.WebBrowser.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
            this.WebBrowser.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            this.WebBrowser.CoreWebView2.Settings.AreDevToolsEnabled = false;
            this.WebBrowser.CoreWebView2.Settings.IsZoomControlEnabled = false;
            this.WebBrowser.CoreWebView2.Settings.IsPinchZoomEnabled = false;
            this.WebBrowser.CoreWebView2.Settings.IsStatusBarEnabled = false;
            this.WebBrowser.CoreWebView2.Settings.IsSwipeNavigationEnabled = false;
            this.WebBrowser.CoreWebView2.NavigationStarting += CoreWebView2_NavigationStarting;
            this.WebBrowser.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;
            //关闭JS弹窗
            this.WebBrowser.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;
            // With the default dialogs off, page alert, confirm and prompt calls are routed to
            // this handler.
            this.WebBrowser.CoreWebView2.ScriptDialogOpening += CoreWebView2_ScriptDialogOpening;
            // Needed for WebMessageReceived to fire.
            this.WebBrowser.CoreWebView2.Settings.IsWebMessageEnabled = true;
            this.WebBrowser.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;

            // Raised before navigation begins, so the init handler runs ahead of any load events.
            OnInitComplete(WebBrowser);
            nativeObj = objectToBind;
            // NavigationStarting fires for this navigation and sets "native" according to the
            // host's trust. The unconditional add on the next line then registers it for the
            // default URL.
            this.WebBrowser.CoreWebView2.Navigate(defaultUrl);
            this.WebBrowser.CoreWebView2.AddHostObjectToScript("native", objectToBind);

            // Every new document gets window.native as the synchronous host-object proxy, so page
            // code can call native methods without awaiting.
            await this.WebBrowser.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync("window.native=chrome.webview.hostObjects.sync.native;");
        }
        #endregion

        /// <summary>
        /// 注册客户端本地类（给网页调用本地方法）
        /// </summary>
        /// <param name="name"></param>
        /// <param name="objectToBind"></param>
        public override bool RegisterNativeObj(string name, object objectToBind)
        {
            // Returns false before the core is ready or for a null object. NavigationStarting only
            // adds or removes the name "native", so other names registered here stay across
            // navigations.
            if (Equals(null, WebBrowser) || Equals(null, WebBrowser.CoreWebView2) || Equals(null, objectToBind))
            {
                return false;
            }
            WebBrowser.CoreWebView2.AddHostObjectToScript(name, objectToBind);
            return true;
        }

        #region 消息响应
        /// <summary>
        /// 主要用于当前WebView是模态窗体时打开的新窗口的关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CoreWebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            // Echoes each received message's JSON back to the page through the same CoreWebView2.
            var httpCharge = sender as CoreWebView2;
            if (!Equals(httpCharge, null))
            {
                httpCharge.PostWebMessageAsString(e.WebMessageAsJson);
            }
        }
        private void CoreWebView2_DOMContentLoaded(object sender, CoreWebView2DOMContentLoadedEventArgs e)
        {
            this.CompleteLoad = true;
            OnCompleteLoad(sender, e);
        }
        private void CoreWebView2_ScriptDialogOpening(object sender, CoreWebView2ScriptDialogOpeningEventArgs e)
        {
            // Alerts go through DesktopInterop with a fixed caption, while confirm and prompt use
            // DialogTitle.
            if (e.Kind == CoreWebView2ScriptDialogKind.Alert)
            {
                Common.DesktopInterop.ShowMessageBox(e.Message, "提示");
            }
            else if (e.Kind == CoreWebView2ScriptDialogKind.Confirm)
            {
                // The dialog is accepted only on Yes. Left unaccepted, the page sees a cancel.
                if (MessageBox.Show(e.Message, DialogTitle, MessageBoxButtons.YesNo) == DialogResult.Yes)
                {

                    Common.DesktopInterop.Activate();
                    e.Accept();
                }
                else
                {

                    Common.DesktopInterop.Activate();
                }
            }
            else if (e.Kind == CoreWebView2ScriptDialogKind.Prompt)
            {
                // An empty or whitespace-only answer leaves the prompt unaccepted, the same as
                // cancelling.
                string result = Microsoft.VisualBasic.Interaction.InputBox(e.Message, DialogTitle, e.DefaultText);
                if (!string.IsNullOrWhiteSpace(result))
                {
                    e.ResultText = result;

                    Common.DesktopInterop.Activate();
                    e.Accept();
                }
            }
        }
        /// <summary>
        /// CompleteLoad starts false, so IsLoading is true until the first successful navigation
        /// completes.
        /// </summary>
        public override bool IsLoading { get { return !CompleteLoad; } }
        private void CoreWebView2_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // Decided per navigation before the new page's scripts run: trusted hosts get "native"
            // again, and any other host loses it.
            if (IsTrustedUrl(e.Uri))
            {
                if (!Equals(null, nativeObj))
                {
                    this.WebBrowser.CoreWebView2.AddHostObjectToScript("native", nativeObj);
                }
            }
            else
            {
                this.WebBrowser.CoreWebView2.RemoveHostObjectFromScript("native");
            }
            // Every navigation start raises BeginLoad with IsReload false.
            OnBeginLoad(sender, new LoadEventArgs(false));
        }
        private bool IsTrustedUrl(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                return false;
            }
            // Authority includes a non-default port, so the port must match too.
            var host = uri.Authority.ToLower();
            foreach (var item in new[] { this.DefaultUrl, Common.Settings.LocalPath, Common.Settings.PayCenterUrl, Common.Settings.ApiUrl, Common.Settings.ImageUrl, Common.Settings.Domain })
            {
                if (string.IsNullOrEmpty(item))
                {
                    continue;
                }
                // Strips the scheme and everything from the first slash, leaving host plus any
                // port.
                var tmp = item.ToLower().Replace("http://", "").Replace("https://", "");
                if (tmp.IndexOf('/') >= 0)
                {
                    tmp = tmp.Substring(0, tmp.IndexOf('/'));
                }
                if (host == tmp)
                {
                    return true;
                }
            }
            return false;
        }
        private void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // A failed navigation neither sets CompleteLoad nor raises LoadCompleted, so IsLoading
            // stays true.
            if (e.IsSuccess)
            {
                this.CompleteLoad = true;
                OnCompleteLoad(sender, e);
            }
        }
        #endregion    
        public DalvedexWebView(string defaultUrl, object objectToBind, Common.E_TAB_TYPE type
            , InitCompletedEventHanler initHandler, BeginLoadEventHanler beginLoadhandler = null, LoadCompleteEventHanler completeLoadhandler = null)
            : base(defaultUrl, objectToBind, type, initHandler, beginLoadhandler, completeLoadhandler)
        {
            // Assigned after the base constructor has already started the async Init.
            this.BrowserType = E_BROWSER_TYPE.WebView;
        }
        #region Cookie共享
        /// <summary>
        /// WebView需指定域名
        /// </summary>
        public void ShareCookie(string url)
        {
            // The host derived here only decides whether to add a localhost cookie. Every shared
            // cookie is always written to the four configured addresses, which have only their
            // scheme prefix removed.
            var tmpUrl = url.Replace("http://", "").Replace("https://", "");
            var domain = tmpUrl.IndexOf('/') >= 0 ? tmpUrl.Substring(0, tmpUrl.IndexOf('/')) : tmpUrl;
            foreach (var item in BaseBrowser.SharedCookie.Keys)
            {
                if (domain.Contains("localhost"))
                {
                    SetLocalCookie(domain, item, BaseBrowser.SharedCookie[item]);
                }
                SetCookie(Common.Settings.PayCenterUrl.ToLower().Replace("http://", "").Replace("https://", ""), item, BaseBrowser.SharedCookie[item]);
                SetCookie(Common.Settings.ApiUrl.ToLower().Replace("http://", "").Replace("https://", ""), item, BaseBrowser.SharedCookie[item]);
                SetCookie(Common.Settings.ImageUrl.ToLower().Replace("http://", "").Replace("https://", ""), item, BaseBrowser.SharedCookie[item]);
                SetCookie(Common.Settings.Domain.ToLower().Replace("http://", "").Replace("https://", ""), item, BaseBrowser.SharedCookie[item]);
            }
        }
        #endregion
        /// <summary>
        /// async void: the constructor returns before the engine is ready, and init exceptions
        /// cannot be caught by the caller.
        /// </summary>
        protected override async void Init(string defaultUrl, object objectToBind)
        {
            base.Init(defaultUrl, objectToBind);
            WebBrowser = await GetNewWebBrowser(this.DefaultUrl, objectToBind);
        }
        public override void Reload()
        {
            if (Equals(WebBrowser, null))
            {
                return;
            }
            // Reset even when the core is not ready yet, so IsLoading turns true either way.
            this.CompleteLoad = false;
            if (!Equals(null, WebBrowser.CoreWebView2))
            {
                WebBrowser.CoreWebView2.Stop();
                WebBrowser.CoreWebView2.Reload();
                // Raised with IsReload true right after the reload is issued.
                OnBeginLoad(this, new LoadEventArgs(true));
            }
        }
        public override void Dispose()
        {
            if (Equals(WebBrowser, null))
            {
                return;
            }
            // After Dispose, IsDisposed reports true, so GetCashedBrowser replaces this entry on
            // its next request.
            WebBrowser.Stop();
            WebBrowser.Dispose();
        }
        /// <summary>
        /// Awaits the script but discards its result. Both script methods require CoreWebView2 to
        /// be initialized.
        /// </summary>
        public override async void ExecuteScript(string js)
        {
            if (!Equals(null, this.WebBrowser))
            {
                await this.WebBrowser.CoreWebView2.ExecuteScriptAsync(js);
            }
        }
        public override void ExecuteScriptAsync(string js)
        {
            if (!Equals(null, this.WebBrowser))
            {
                // Starts the script and returns without waiting for it.
                this.WebBrowser.CoreWebView2.ExecuteScriptAsync(js);
            }
        }
        public override System.Windows.Forms.Control GetControl()
        {
            // Can be null only if called before Init runs; ClearBrowser reads Parent on this
            // value.
            return this.WebBrowser;
        }
        public override void Refresh()
        {
            if (!Equals(null, WebBrowser))
            {
                // Re-applies the control's current bounds, prompting the control to recompute its
                // layout without a size change.
                this.WebBrowser.UpdateBoundsCustom(this.WebBrowser.Bounds);
            }
        }
        /// <summary>
        /// Updates DefaultUrl, so Url and the trusted-host list follow the new address. This needs
        /// the core to be initialized.
        /// </summary>
        public override void Load(string url)
        {
            this.CompleteLoad = false;
            this.DefaultUrl = url;
            this.WebBrowser.CoreWebView2.Stop();
            this.WebBrowser.CoreWebView2.Navigate(url);
        }
        public override void ShowDevTools()
        {
            // Opens the dev tools window directly on the core.
            WebBrowser.CoreWebView2.OpenDevToolsWindow();
        }
        public override void Stop()
        {
            if (Equals(this.WebBrowser, null))
            {
                return;
            }
            this.WebBrowser.Stop();
            // Clears the displayed page after stopping; NavigationStarting then checks
            // about:blank's empty authority like any other URL.
            this.WebBrowser.CoreWebView2.Navigate("about:blank");
        }
    }
}
