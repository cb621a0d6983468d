using Com.Dalvedex.Common;

namespace Com.Dalvedex.Business.API.Welcrm
{
    /// <summary>
    /// 微生活会员（经云端转发）
    /// </summary>
    public class WelcrmManager
    {
        private static readonly WelcrmManager instance = new WelcrmManager();

        /// <summary>
        /// 单例
        /// </summary>
        public static WelcrmManager Instance { get { return instance; } }

        /// <summary>
        /// 收银员登录签到
        /// </summary>
        public HandleResult welcrmSignin()
        {
            HandleResult<string> httpResult = WebTool.GetHttpResult<string>(Settings.ServerUrl + "/AjaxHandler.ashx?methodName=WelcrmSignin&storeID=" + UserManager.CurrentStoreID + "&userID=" + WebTool.UrlEncode(UserManager.CurrentUserID) + "&userName=" + WebTool.UrlEncode(UserManager.CurrentUserName), true, 20000);
            if (!httpResult.CompleteSuccess)
            {
                throw new DalvedexException(httpResult.Message);
            }
            return new HandleResult(true, httpResult.Message, httpResult.Data);
        }
    }
}
