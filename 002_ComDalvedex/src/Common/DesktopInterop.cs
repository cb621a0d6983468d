/*
 * Acts as a static event hub through which any code can ask the desktop UI to show messages,
 * toasts and forms, load URLs, add, switch or close tabs, close windows, and receive login data or
 * a server time error. Each public method only raises its matching event through a
 * null-conditional invoke, so a call with no subscriber does nothing; HasAddTab returns false in
 * that case instead. The events are static, so handlers stay attached for the life of the process
 * unless removed, and they run synchronously on whichever thread made the call.
 */
using System;
using System.Windows.Forms;

namespace Com.Dalvedex.Common
{
    public static class DesktopInterop
    {
        /// <summary>
        /// Process-wide slot with no logic of its own; the last assignment wins.
        /// </summary>
        public static Form FormInstance { get; set; }

        /// <summary>
        /// These delegate shapes are shared by several events; for example, the one-string shape
        /// serves messages, forms, toasts, URLs and login data.
        /// </summary>
        public delegate void MethodCallOneParamStringDelegate(string message);
        public delegate void MethodCallTwoParamsDelegate(string message, string title);
        public static event MethodCallOneParamStringDelegate OnShowMessage;
        public static event MethodCallOneParamStringDelegate OnShowMessageForm;
        public static event MethodCallTwoParamsDelegate OnShowMessageBox;
        public static event MethodCallOneParamStringDelegate OnShowToast;
        public static event MethodCallOneParamStringDelegate OnLoadUrl;


        /// <summary>
        /// 通知中心
        /// </summary>
        public static event MethodCallDelegate OnShowAllNotice;
        public static event MethodCallDelegate OnCloseNoticeFrom;
        public static event MethodCallDelegate OnCloseWindow;

        /// <summary>
        /// 通知中心新的方法
        /// </summary>
        public delegate void MethodCallOneParamEnumDelegate(E_SHOW_FORM_TYPE type);
        /// <summary>
        /// Raised by ShowForm with the requested E_SHOW_FORM_TYPE value.
        /// </summary>
        public static event MethodCallOneParamEnumDelegate OnShowForm;


        /// <summary>
        /// AddTab
        /// </summary>
        /// <param name="tabType"></param>
        /// <param name="text"></param>
        /// <param name="url"></param>
        public delegate void AddTabDelegate(int tabType, string text, string url);

        public delegate void MethodCallOneParamIntDelegate(int p);
        /// <summary>
        /// AddTab and CloseTab carry the tab type as a plain int, while LoadUrlSpecialType,
        /// HasAddTab and SwitchTab use E_TAB_TYPE, so code mixing them must cast between the two.
        /// </summary>
        public static event AddTabDelegate OnAddTab;
        public static event MethodCallOneParamIntDelegate OnCloseTab;

        /// <summary>
        /// 关闭所有选项卡
        /// </summary>
        public static event MethodCallDelegate OnCloseAllTab;

        public delegate void LoadUrlSpecialTypeDelegate(E_TAB_TYPE type, string url);
        public static event LoadUrlSpecialTypeDelegate OnLoadUrlSpecialType;

        /// <summary>
        /// 服务器时间发生错误
        /// </summary>
        public delegate void MethodCallOneParamTimeDelegate(DateTime time);
        /// <summary>
        /// Raised by NotifyTimeError with the server time it was given.
        /// </summary>
        public static event MethodCallOneParamTimeDelegate OnSystemTimeError;

        /// <summary>
        /// 新的消息通知
        /// </summary>
        public static event MethodCallDelegate OnShowNotice;

        /// <summary>
        /// 显示登录信息
        /// </summary>
        public static event MethodCallOneParamStringDelegate OnShowLoginData;

        /// <summary>
        /// 设置登录信息
        /// </summary>
        public static event MethodCallOneParamStringDelegate OnSetLoginInfo;

        /// <summary>
        /// 显示窗口
        /// </summary>
        public static void ShowMessageForm(string message)
        {
            // The ?. operator reads the event once, so a handler removed on another thread between
            // the null check and the call cannot cause a NullReferenceException.
            OnShowMessageForm?.Invoke(message);
        }
        /// <summary>
        /// 提示消息
        /// </summary>
        /// <param name="message"></param>
        public static void ShowMessage(string message)
        {
            OnShowMessage?.Invoke(message);
        }

        public static void ShowMessageBox(string message, string title)
        {
            OnShowMessageBox?.Invoke(message, title);
        }

        /// <summary>
        /// Parameterless shape used by many events above; as a nested type, its position in the
        /// class has no effect.
        /// </summary>
        public delegate void MethodCallDelegate();


        public static void Activate()
        {
            OnActivate?.Invoke();
        }

        public static void ShowToast(string message)
        {
            OnShowToast?.Invoke(message);
        }

        public static void LoadUrl(string url)
        {
            OnLoadUrl?.Invoke(url);
        }

        public delegate void MethodCallOneParamEnumExtraDelegate(E_TAB_TYPE type);

        public static void LoadUrlSpecialType(E_TAB_TYPE type, string url)
        {
            OnLoadUrlSpecialType?.Invoke(type, url);
        }

        public static void ShowAllNotice()
        {
            OnShowAllNotice?.Invoke();
        }

        /// <summary>
        /// 显示新的消息
        /// </summary>
        public static void ShowNotice()
        {
            OnShowNotice?.Invoke();
        }
        public static void CloseNoticeFrom()
        {
            OnCloseNoticeFrom?.Invoke();
        }

        /// <summary>
        /// This is the only delegate here that returns a value, and HasAddTab depends on it.
        /// </summary>
        public delegate bool MethodCallOneParamIntDelegateReturnBool(E_TAB_TYPE type);
        public static event MethodCallOneParamIntDelegateReturnBool OnHasAddTab;

        public static bool HasAddTab(E_TAB_TYPE tabType)
        {
            // With no subscriber the answer is false. With several subscribers, a multicast call
            // returns only the last handler's result, so one handler is expected.
            return OnHasAddTab == null ? false : OnHasAddTab(tabType);
        }
        /// <summary>
        /// 增加菜单
        /// </summary>
        /// <param name="tabType"></param>
        /// <param name="text"></param>
        /// <param name="url"></param>
        public static void AddTab(int tabType, string text, string url)
        {
            // Passes tabType, text and url through unchanged; any checking is left to the
            // subscriber.
            OnAddTab?.Invoke(tabType, text, url);
        }
        /// <summary>
        /// 关闭菜单
        /// </summary>
        /// <param name="tabType"></param>
        public static void CloseTab(int tabType)
        {
            OnCloseTab?.Invoke(tabType);
        }

        public static void CloseAllTab()
        {
            OnCloseAllTab?.Invoke();
        }

        public static void CloseWindow()
        {
            OnCloseWindow?.Invoke();
        }

        /// <summary>
        /// 更新登录信息
        /// </summary>
        /// <param name="loginInfo">JSON格式的登录信息</param>
        public static void SetLoginInfo(string loginInfo)
        {
            OnSetLoginInfo?.Invoke(loginInfo);
        }

        /// <summary>
        /// 通知时间错误
        /// </summary>
        /// <param name="serverTime">服务器时间</param>
        public static void NotifyTimeError(DateTime serverTime)
        {
            // Subscribers receive the server's time, not the local clock.
            OnSystemTimeError?.Invoke(serverTime);
        }

        /// <summary>
        /// 显示通知中心中的窗口
        /// </summary>
        /// <param name="type"></param>
        public static void ShowForm(E_SHOW_FORM_TYPE type)
        {
            OnShowForm?.Invoke(type);
        }

        /// <summary>
        /// 显示登录信息
        /// </summary>
        /// <param name="message"></param>
        public static void ShowLoginData(string message)
        {
            OnShowLoginData?.Invoke(message);
        }

        public static void SwitchTab(E_TAB_TYPE type)
        {
            // Passes only the enum value; LoadUrlSpecialType also passes a URL.
            OnSwitchTab?.Invoke(type);
        }

        /// <summary>
        /// These two events back Activate and SwitchTab above; declaring them at the end of the
        /// class has no effect on those calls.
        /// </summary>
        public static event MethodCallDelegate OnActivate;
        public static event MethodCallOneParamEnumExtraDelegate OnSwitchTab;
    }
}
