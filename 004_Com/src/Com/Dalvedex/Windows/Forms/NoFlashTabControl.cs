/*
 * Pairs a tab's type with its browser in TabObject, and provides a TabControl subclass that draws
 * itself double-buffered, entirely within WM_PAINT, to reduce flicker.
 */
using System.Windows.Forms;

namespace Com.Dalvedex.Windows.Forms
{
    public class TabObject
    {
        public Com.Dalvedex.Common.E_TAB_TYPE tabType;
        public Com.Dalvedex.Browser.IBrowser browser;
        public TabObject(Com.Dalvedex.Common.E_TAB_TYPE tabType, Com.Dalvedex.Browser.IBrowser browser)
        {
            this.tabType = tabType;
            this.browser = browser;
        }
    }
    public class NoFlashTabControl : TabControl
    {
        public NoFlashTabControl()
        {
            this.SetStyle(ControlStyles.DoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
        }
    }
}
