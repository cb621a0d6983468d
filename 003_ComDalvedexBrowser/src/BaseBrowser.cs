/*
 * Provides the static factory and per-tab cache for embedded browsers, plus the common base that
 * engine-specific browsers extend. GetBrowser reads the local "browsertype" setting and then does
 * one of two things: it returns the cached browser for a tab type, rebinding its callbacks and
 * loading the new URL, or it builds a new DalvedexWebView. The ClearCache, Clear and ClearBrowser
 * methods delete cache files or dispose cached entries. A static shared-cookie dictionary is
 * pushed into every cached WebView browser. Each instance keeps one handler per event, set through
 * the Set*Event methods and raised through the On* methods that subclasses call from engine
 * callbacks.
 */
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Com.Dalvedex.Browser
{
    /// <summary>
    /// 浏览器抽象类(WinForm)
    /// </summary>
    public abstract class BaseBrowser : IBrowser
    {
        #region 静态字段,属性,方法
        /// <summary>
        /// Maps each tab type to at most one browser. GetCashedBrowser fills it, and
        /// ClearCachedBrowser and ClearBrowser empty it. Clear may reach it from a background task.
        /// </summary>
        protected static Dictionary<Common.E_TAB_TYPE, IBrowser> CachedBrowser = new Dictionary<Common.E_TAB_TYPE, IBrowser>();
        /// <summary>
        /// Used as the caption of the confirm and prompt dialogs that DalvedexWebView shows for
        /// page scripts.
        /// </summary>
        public static string DialogTitle { get; set; }
        /// <summary>
        /// Cookie name to value, shared by all instances. DalvedexWebView.ShareCookie writes every
        /// entry into its engine's cookie store, so a browser created later also receives the
        /// current values.
        /// </summary>
        public static Dictionary<string, string> SharedCookie { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Stores the value under one fixed key, then re-applies the cookies to every cached
        /// WebView browser, so browsers already open pick up the change.
        /// </summary>
        public static void SetSharedCookie(string cookie)
        {
            // Strips the "key=" prefix so only the value is stored; for example "key=abc" becomes
            // "abc". Replace removes every occurrence of the prefix, not only a leading one, and a
            // null argument throws.
            SharedCookie["EasyTimeStudio_CurrentUser"] = cookie.Replace("EasyTimeStudio_CurrentUser=", "");
            //WebView引擎的浏览器使用cookies的设置共享Cookie
            foreach (var item in CachedBrowser.Values)
            {
                // Only WebView browsers are updated. item.Url is the browser's last requested URL,
                // which ShareCookie uses just to decide whether to also set a localhost cookie.
                if (item.BrowserType == E_BROWSER_TYPE.WebView)
                {
                    (item as DalvedexWebView).ShareCookie(item.Url);
                }
            }
        }
        /// <summary>
        /// 获取浏览器
        /// </summary>
        /// <param name="defaultUrl"></param>
        /// <param name="objectToBind"></param>
        /// <param name="initHandler">新的浏览器初始化完成后的回调函数</param>
        /// <param name="beginLoadhandler">每次页面开始加载或者刷新完成后的回调函数</param>
        /// <param name="completeLoadhandler">首次页面加载完成时的回调函数</param>
        /// <returns></returns>
        public static IBrowser GetBrowser(string defaultUrl, object objectToBind
            , InitCompletedEventHanler initHandler = null
            , BeginLoadEventHanler beginLoadhandler = null
            , LoadCompleteEventHanler completeLoadhandler = null)
        {
            // Shortcut for the Home tab with caching enabled.
            return GetBrowser(Common.E_TAB_TYPE.Home, defaultUrl, true, objectToBind, initHandler, beginLoadhandler, completeLoadhandler);
        }
        /// <summary>
        ///  获取浏览器
        /// </summary>
        /// <param name="tabType"></param>
        /// <param name="defaultUrl"></param>
        /// <param name="objectToBind"></param>
        /// <param name="initHandler">新的浏览器初始化完成后的回调函数</param>
        /// <param name="beginLoadhandler">每次页面开始加载或者刷新完成后的回调函数</param>
        /// <param name="completeLoadhandler">首次页面加载完成时的回调函数</param>
        /// <returns></returns>
        public static IBrowser GetBrowser(Common.E_TAB_TYPE tabType, string defaultUrl, object objectToBind
            , InitCompletedEventHanler initHandler = null
            , BeginLoadEventHanler beginLoadhandler = null
            , LoadCompleteEventHanler completeLoadhandler = null)
        {
            // Same as the full overload with fromCache set to true.
            return GetBrowser(tabType, defaultUrl, true, objectToBind, initHandler, beginLoadhandler, completeLoadhandler);
        }
        /// <summary>
        ///  获取浏览器
        /// </summary>
        /// <param name="tabType">浏览器窗口类型</param>
        /// <param name="defaultUrl"></param>
        /// <param name="fromCache">是否从缓存中中加载(如果为True:如果之前有缓存浏览器，并且相关的TabPage为空，则返回存在的浏览器；否则创建新的浏览器)</param>
        /// <param name="objectToBind"></param>
        /// <param name="initHandler">新的浏览器初始化完成后的回调函数</param>
        /// <param name="beginLoadhandler">每次页面开始加载或者刷新完成后的回调函数</param>
        /// <param name="completeLoadhandler">首次页面加载完成时的回调函数</param>
        /// <returns></returns>
        public static IBrowser GetBrowser(Common.E_TAB_TYPE tabType, string defaultUrl, bool fromCache, object objectToBind
            , InitCompletedEventHanler initHandler = null
            , BeginLoadEventHanler beginLoadhandler = null
            , LoadCompleteEventHanler completeLoadhandler = null)
        {
            // Starts as Cef, so any setting value other than "0" or "1" leaves Cef selected.
            var browserType = E_BROWSER_TYPE.Cef;
            if (Equals(Common.Settings.GetLocalSetting<string>("browsertype", "0"), "0"))
            {
                browserType = E_BROWSER_TYPE.Cef;
            }
            else if (Equals(Common.Settings.GetLocalSetting<string>("browsertype", "0"), "1"))
            {
                browserType = E_BROWSER_TYPE.WebView;
            }
            // With fromCache false the new browser is neither stored in nor replaces the tab's
            // cache entry, so the cleanup methods never dispose it.
            if (fromCache)
            {
                return GetCashedBrowser(browserType, tabType, defaultUrl, objectToBind
                    , initHandler, beginLoadhandler, completeLoadhandler);
            }
            else
            {
                return NewBrowser(defaultUrl, objectToBind, tabType, initHandler, beginLoadhandler, completeLoadhandler);
            }
        }
        /// <summary>
        /// Both branches construct a DalvedexWebView, so the engine is WebView2 whatever the
        /// setting. The object returns at once while its engine keeps initializing asynchronously.
        /// </summary>
        private static IBrowser NewBrowser(string defaultUrl, object objectToBind,
            Common.E_TAB_TYPE tabType = Common.E_TAB_TYPE.Home
            , InitCompletedEventHanler initHandler = null
            , BeginLoadEventHanler beginLoadhandler = null
            , LoadCompleteEventHanler completeLoadhandler = null)
        {
            if (Equals(Common.Settings.GetLocalSetting<string>("browsertype", "0"), "0") ||
                Equals(Common.Settings.GetLocalSetting<string>("browsertype", "0"), "1"))
            {
                return new DalvedexWebView(defaultUrl, objectToBind, tabType, initHandler, beginLoadhandler, completeLoadhandler);
            }
            else
            {
                return new DalvedexWebView(defaultUrl, objectToBind, tabType, initHandler, beginLoadhandler, completeLoadhandler);
            }
        }

        /// <summary>
        /// Returns the live cached browser for the tab, re-pointed at url with the new callbacks.
        /// When none exists, or the cached one is disposed, it creates a browser and stores it
        /// under the tab type.
        /// </summary>
        private static IBrowser GetCashedBrowser(E_BROWSER_TYPE browserType, Common.E_TAB_TYPE tabType, string url, object objectToBind
            , InitCompletedEventHanler initHandler
            , BeginLoadEventHanler beginLoadhandler = null
            , LoadCompleteEventHanler completeLoadhandler = null)
        {
            IBrowser browser = null;
            if (CachedBrowser.ContainsKey(tabType))
            {
                var browserOld = CachedBrowser[tabType];
                var baseBrowser = browserOld as BaseBrowser;
                // An entry that is not a BaseBrowser, or reports IsDisposed, counts as missing and
                // is overwritten below.
                if (!Equals(null, baseBrowser) && !baseBrowser.IsDisposed)
                {
                    browser = baseBrowser;
                    // The Set*Event methods ignore null, so a caller passing null keeps the
                    // handler that an earlier caller installed.
                    baseBrowser.SetInitCompleteEvent(initHandler);
                    baseBrowser.SetBeginLoadEvent(beginLoadhandler);
                    baseBrowser.SetLoadCompletedEvent(completeLoadhandler);
                    // The engine was set up long ago, so init-complete is raised here
                    // synchronously, before Load. objectToBind is not re-registered on reuse.
                    baseBrowser.OnInitComplete(browserOld);
                    baseBrowser.Load(url);
                }
            }
            if (Equals(null, browser))
            {
                browser = NewBrowser(url, objectToBind, tabType, initHandler, beginLoadhandler, completeLoadhandler);
                // Stores the new browser even when it replaces a disposed one for the same tab.
                CachedBrowser[tabType] = browser;
            }
            return browser;
        }
        #endregion
        #region 事件委托,相关事件
        /// <summary>
        /// Each event effectively holds one handler, because the Set*Event methods assign rather
        /// than add.
        /// </summary>
        public event LoadCompleteEventHanler LoadCompletedEvent;
        public event BeginLoadEventHanler BeginLoadEvent;
        public event InitCompletedEventHanler InitCompletedEvent;
        /// <summary>
        /// No Set method exists for this event; it is raised only through OnLoadError.
        /// </summary>
        public event LoadErrorHanler LoadErrorEvent;
        #endregion
        #region 属性
        /// <summary>
        /// DalvedexWebView sets this in its constructor body, which runs after the base constructor
        /// has already started Init.
        /// </summary>
        public E_BROWSER_TYPE BrowserType { get; protected set; }
        /// <summary>
        /// Returns DefaultUrl, which only Init and Load assign, so in-page navigation does not
        /// change it.
        /// </summary>
        public virtual string Url { get { return DefaultUrl; } }
        protected string DefaultUrl { get; set; }
        public bool IsAddToControl { get; set; }
        /// <summary>
        /// Base defaults. GetCashedBrowser relies on subclasses overriding IsDisposed to detect
        /// dead entries.
        /// </summary>
        public virtual bool IsLoading { get { return true; } }
        public virtual bool IsDisposed { get { return false; } }
        /// <summary>
        /// 与浏览器相关的TabPage的类型
        /// </summary>
        public Common.E_TAB_TYPE RelatedTabType { get; set; }
        #endregion
        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public BaseBrowser() { }
        /// <summary>
        ///  构造函数
        /// </summary>
        /// <param name="defaultUrl"></param>
        /// <param name="objectToBind"></param>
        /// <param name="type"></param>
        public BaseBrowser(string defaultUrl, object objectToBind, Common.E_TAB_TYPE type)
        {
            // The tab type is set before Init, because DalvedexWebView reads RelatedTabType to
            // choose its background color.
            RelatedTabType = type;
            Init(defaultUrl, objectToBind);
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="url"></param>
        /// <param name="objectToBind"></param>
        /// <param name="type"></param>
        /// <param name="initHandler"></param>
        /// <param name="beginLoadhandler"></param>
        /// <param name="completeLoadhandler"></param>
        public BaseBrowser(string url, object objectToBind,
            Common.E_TAB_TYPE type,
            InitCompletedEventHanler initHandler,
            BeginLoadEventHanler beginLoadhandler = null,
            LoadCompleteEventHanler completeLoadhandler = null)
        {
            // Handlers are stored before Init, so init-complete raised from a subclass's Init
            // reaches them.
            RelatedTabType = type;
            SetInitCompleteEvent(initHandler);
            SetBeginLoadEvent(beginLoadhandler);
            SetLoadCompletedEvent(completeLoadhandler);
            Init(url, objectToBind);
        }
        /// <summary>
        /// 生成控件
        /// </summary>
        /// <param name="defaultUrl"></param>
        /// <param name="objectToBind"></param>  
        protected virtual void Init(string defaultUrl, object objectToBind)
        {
            // Subclasses call this first so DefaultUrl is ready before engine setup reads it.
            this.DefaultUrl = defaultUrl;
        }
        #endregion
        #region public
        /// <summary>
        /// 清除缓存
        /// </summary>      
        public static void ClearCache()
        {
            // Failures are logged and swallowed, so clearing the cache never throws to the caller.
            try
            {
                //1.清除Cef浏览器缓存(防止闪屏)
                if (System.IO.Directory.Exists(Common.Settings.ApplicationRootPath + "cache" + System.IO.Path.DirectorySeparatorChar + "Cache"))
                {
                    // Deletes only data_0 through data_4, five files, and leaves the rest of the
                    // folder. Missing files are skipped.
                    for (int i = 0; i <= 4; i++)
                    {
                        if (System.IO.File.Exists(Common.Settings.ApplicationRootPath
                            + "cache" + System.IO.Path.DirectorySeparatorChar + "Cache"
                            + System.IO.Path.DirectorySeparatorChar + "Cache_Data"
                            + System.IO.Path.DirectorySeparatorChar + "data_" + i))
                        {
                            System.IO.File.Delete(Common.Settings.ApplicationRootPath
                                + "cache" + System.IO.Path.DirectorySeparatorChar + "Cache"
                                + System.IO.Path.DirectorySeparatorChar + "Cache_Data"
                                + System.IO.Path.DirectorySeparatorChar + "data_" + i);
                        }
                    }
                }
                //2.清除WebView浏览器缓存
                string cacheUrl = Common.Settings.ApplicationRootPath
                    + "cache" + System.IO.Path.DirectorySeparatorChar + "WebView2"
                    + System.IO.Path.DirectorySeparatorChar + "EBWebView" + System.IO.Path.DirectorySeparatorChar + "Default" + System.IO.Path.DirectorySeparatorChar + "Cache" + System.IO.Path.DirectorySeparatorChar + "Cache_Data";
                // This is the default-profile cache inside the same WebView2 user data folder that
                // GetNewWebBrowser passes to CoreWebView2Environment.CreateAsync.
                if (System.IO.Directory.Exists(cacheUrl))
                {
                    for (int i = 0; i <= 4; i++)
                    {
                        if (System.IO.File.Exists(cacheUrl + System.IO.Path.DirectorySeparatorChar + "data_" + i))
                        {
                            System.IO.File.Delete(cacheUrl + System.IO.Path.DirectorySeparatorChar + "data_" + i);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // The log entry keeps the full exception text, including the stack trace.
                Common.Log.WriteLog("ClearCache():\r\n" + ex.ToString());
            }
        }
        /// <summary>
        /// 清除浏览器
        /// </summary>      
        public static void Clear()
        {
            // Cookies are cleared synchronously, so they are empty even while the disposal task
            // below is still running.
            SharedCookie.Clear();
            if (Equals(Common.Settings.GetLocalSetting<string>("browsertype", "0"), "0"))
            {
                //CEF控件必须在非UI线程中调用清理项,否则可能造成死锁
                new Task(() =>
                {
                    // Runs on a thread-pool task, so Clear returns before the browsers are
                    // disposed.
                    ClearCachedBrowser();
                }).Start();
            }
            else
            {
                // Non-Cef settings dispose the browsers synchronously on the calling thread.
                ClearCachedBrowser();
            }
        }
        /// <summary>
        /// 清除浏览器
        /// </summary>      
        private static void ClearCachedBrowser()
        {
            // Iterates a snapshot of the keys so entries can be removed inside the loop.
            foreach (Common.E_TAB_TYPE item in CachedBrowser.Keys.ToArray())
            {
                var browser = CachedBrowser[item];
                try
                {
                    // The entry is removed before Dispose, so a browser whose Dispose throws still
                    // leaves the cache; the error is only logged.
                    CachedBrowser.Remove(item);
                    if (!Equals(null, browser))
                    {
                        browser.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Common.Log.WriteLog("BaseBrowser ClearCachedBrowser(): " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// 清除浏览器
        /// </summary>      
        public static void ClearBrowser(Common.E_TAB_TYPE tabType)
        {
            // An unknown tab type returns at once, and the sweep of orphaned browsers below is
            // skipped too.
            if (!CachedBrowser.ContainsKey(tabType))
            {
                return;
            }
            var browser = CachedBrowser[tabType];
            CachedBrowser.Remove(tabType);
            // This Dispose is outside any try, so if it throws the sweep below does not run.
            browser.Dispose();

            //仅保留与存活的TabPage相关的浏览器
            foreach (Common.E_TAB_TYPE item in CachedBrowser.Keys.ToArray())
            {
                var browser2 = CachedBrowser[item];
                try
                {
                    // Keeps browsers whose control still sits inside a parent and disposes those
                    // that are detached. A null control throws here, which is logged and leaves
                    // that entry cached.
                    if (browser2.GetControl().Parent != null)
                    {
                        continue;
                    }

                    CachedBrowser.Remove(item);
                    if (!Equals(null, browser2))
                    {
                        browser2.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Common.Log.WriteLog("BaseBrowser ClearBrowser(): " + ex.ToString());
                }
            }
        }
        /// <summary>
        /// DalvedexWebView sets this to true on a successful navigation and back to false when Load
        /// or Reload starts.
        /// </summary>
        public bool CompleteLoad { get; set; }
        /// <summary>
        /// 网页加载完成事件（回调函数）
        /// </summary>      
        public void OnCompleteLoad(object sender, EventArgs e)
        {
            // Every On* method passes this as the sender, ignoring its own sender argument, so
            // handlers always receive the BaseBrowser.
            if (!Equals(null, LoadCompletedEvent))
            {
                LoadCompletedEvent(this, e);
            }
        }
        /// <summary>
        /// 开始加载事件（回调函数）
        /// </summary>    
        public void OnBeginLoad(object sender, LoadEventArgs e)
        {
            if (!Equals(null, BeginLoadEvent))
            {
                BeginLoadEvent(this, e);
            }
        }
        /// <summary>
        /// 初始化完成事件（回调函数）
        /// </summary>        
        public void OnInitComplete(object sender)
        {
            if (!Equals(null, InitCompletedEvent))
            {
                // The delegate takes only a sender, so no event data reaches the handler.
                InitCompletedEvent(this);
            }
        }
        /// <summary>
        /// 网页加载可能出错的提示（回调函数）
        /// </summary>       
        public void OnLoadError(object sender, EventArgs e)
        {
            if (!Equals(null, LoadErrorEvent))
            {
                LoadErrorEvent(this, e);
            }
        }      
        #endregion

        #region 事件绑定
        /// <summary>
        /// 刷新
        /// </summary>       
        public virtual void Reload()
        {

        }
        /// <summary>
        /// 设置初始化完成事件
        /// </summary>
        /// <param name="handler"></param>
        public void SetInitCompleteEvent(InitCompletedEventHanler handler)
        {
            // A null handler is ignored. A non-null one replaces any previous handler instead of
            // being added to it.
            if (!Equals(null, handler))
            {
                this.InitCompletedEvent = handler;
            }
        }
        /// <summary>
        /// 设置开始加载事件
        /// </summary>
        /// <param name="handler"></param>
        public void SetBeginLoadEvent(BeginLoadEventHanler handler)
        {
            // Same rule as SetInitCompleteEvent: null keeps the old handler, and a non-null one
            // replaces it.
            if (!Equals(null, handler))
            {
                this.BeginLoadEvent = handler;
            }
        }
        /// <summary>
        /// 设置加载完成事件
        /// </summary>
        /// <param name="handler"></param>
        public void SetLoadCompletedEvent(LoadCompleteEventHanler handler)
        {
            // Same rule: null keeps the old handler, and a non-null one replaces it.
            if (!Equals(null, handler))
            {
                this.LoadCompletedEvent = handler;
            }
        }
        #endregion

        #region abstract
        /// <summary>
        /// 注册客户端本地类（给网页调用本地方法）
        /// </summary>
        /// <param name="name"></param>
        /// <param name="objectToBind"></param>
        public abstract bool RegisterNativeObj(string name, object objectToBind);
        /// <summary>
        /// 清理
        /// </summary>
        public abstract void Dispose();
        /// <summary>
        /// 执行JS
        /// </summary>
        /// <param name="js"></param>
        public abstract void ExecuteScript(string js);
        /// <summary>
        /// 异步执行JS代码
        /// </summary>
        /// <param name="js"></param>
        public abstract void ExecuteScriptAsync(string js);
        /// <summary>
        /// 获取WebCore的Ctrl实例
        /// </summary>
        /// <returns></returns>
        public abstract System.Windows.Forms.Control GetControl();
        /// <summary>
        /// 加载网页
        /// </summary>
        /// <param name="url"></param>
        public abstract void Load(string url);
        /// <summary>
        /// 刷新大小（TabControl的Dock属性修改后即会自动刷新大小）
        /// </summary>       
        public abstract void Refresh();
        /// <summary>
        /// 开发者工具
        /// </summary>      
        public abstract void ShowDevTools();
        /// <summary>
        /// In DalvedexWebView this stops the control and navigates to about:blank.
        /// </summary>
        public abstract void Stop();
        #endregion
    }
    #region Extension
    /// <summary>
    /// IsReload is true only when DalvedexWebView.Reload raises BeginLoad; navigation starts raise
    /// it with false.
    /// </summary>
    public class LoadEventArgs : EventArgs
    {
        public LoadEventArgs(bool isReload)
        {
            this.IsReload = isReload;
        }
        public bool IsReload { get; set; }
    }
    #endregion
}
