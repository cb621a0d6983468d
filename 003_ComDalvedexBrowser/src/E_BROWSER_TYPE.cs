using System;

namespace Com.Dalvedex.Browser
{
    /// <summary>
    /// 浏览器类型(WinForm)
    /// </summary>
    public enum E_BROWSER_TYPE
    {
        /// <summary>
        /// 基于CEF组件的浏览器（96.0）
        /// </summary>
        Cef,
        /// <summary>
        /// 基于WebView2引擎
        /// </summary>
        WebView
    }
    /// <summary>
    /// 初始化完成事件
    /// </summary>
    /// <param name="sender"></param>
    public delegate void InitCompletedEventHanler(object sender);
    /// <summary>
    /// 开始事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void BeginLoadEventHanler(object sender, LoadEventArgs e);
    /// <summary>
    /// 完成加载事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void LoadCompleteEventHanler(object sender, EventArgs e);
    /// <summary>
    /// 网页中弹窗或者发生错误时的回调函数  (没有详细的错误代码判断，可能是跨域的javaScript错误，可能是非主框架的错误)
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void LoadErrorHanler(object sender, EventArgs e);

}
