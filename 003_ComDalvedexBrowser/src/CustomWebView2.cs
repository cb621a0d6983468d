/*
 * Exposes the protected Control.UpdateBounds of the WebView2 control, so DalvedexWebView.Refresh
 * can re-apply the control's current bounds.
 */
using Microsoft.Web.WebView2.WinForms;

namespace Com.Dalvedex.Browser
{
    public class CustomWebView2 : WebView2
    {
        /// <summary>
        /// 自定义UpdateBounds方法(降低CoreWebView2OnPaint()方法执行频率)
        /// </summary>
        /// <param name="bounds"></param>
        public void UpdateBoundsCustom(System.Drawing.Rectangle bounds)
        {
            UpdateBounds(bounds.X, bounds.Y, bounds.Width, bounds.Height);
        }
    }
}
