/*
 * Defines the engine-neutral surface that callers hold after BaseBrowser.GetBrowser: the hosting
 * control, navigation and scripting, native object registration, load handlers and state, and
 * teardown.
 */
namespace Com.Dalvedex.Browser
{
    public interface IBrowser
    {
        System.Windows.Forms.Control GetControl();
        void Load(string url);
        void ExecuteScript(string js);
        void ExecuteScriptAsync(string js);        
        E_BROWSER_TYPE BrowserType { get; }
        void ShowDevTools();
        bool RegisterNativeObj(string name, object objectToBind);
        void SetLoadCompletedEvent(LoadCompleteEventHanler handler);
        void SetBeginLoadEvent(BeginLoadEventHanler handler);
        /// <summary>
        /// 当前浏览网址
        /// </summary>
        string Url { get; }
        void Reload();
        void Refresh();
        bool IsLoading { get; }
        /// <summary>
        /// Settable so callers can reset the load flag; DalvedexWebView derives IsLoading from it.
        /// </summary>
        bool CompleteLoad { get; set; }
        void Stop();
        void Dispose();
    }
}
