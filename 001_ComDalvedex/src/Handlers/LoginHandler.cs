/*
 * Authenticates users against a cached group-user list and a remote server, and records each
 * login. LoginBaseCard chains LoginBaseCardOffLine (local lookup by authorization code) into
 * LoginOnline when a config flag allows. The network calls (LoginOnline, JudgeMachineAuth,
 * CheckUpdateBaseData, CheckUpdateRightData) each run on a Task and block until it ends, so
 * callers get a plain result. LoginSuccessWork is the final step: it calls SetLogin to write the
 * LoginInfo row, then notifies the JavaScript side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Service;
using Newtonsoft.Json;

namespace Com.Dalvedex.Handlers
{
    public class LoginHandler
    {
        /// <summary>
        /// Shared instance; the class has no fields of its own, so every caller uses this one.
        /// </summary>
        public static LoginHandler Instance = new LoginHandler();

        public HandleResult LoginOffLine(string loginName, string password)
        {
            var result = new HandleResult();
            // UserID match ignores case, so "ABC" and "abc" find the same user; only the first
            // match is used.
            var users = BaseDataHandler.Instance.GetGroupUserList().Where(o => String.Equals(o.UserID, loginName, StringComparison.CurrentCultureIgnoreCase)).ToList();
            if (users.Count <= 0)
            {
                result.SetFail("未找到用户");
                return result;
            }
            else
            {
                var user = users.First();
                // The stored password is compared with RSAEncrypt of the typed one, ignoring case;
                // login works only if RSAEncrypt yields the stored text for the same input.
                if (!String.Equals(user.Password, EncryptorManager.RSAEncrypt(password), System.StringComparison.CurrentCultureIgnoreCase))
                {
                    result.SetFail("密码错误");
                    return result;
                }
                // A user whose StoreID equals GroupID × 100 is refused here, e.g. GroupID 12 with
                // StoreID 1200; GroupID 12 with StoreID 1201 passes.
                if (user.StoreID == user.GroupID * 100)
                {
                    result.SetFail("总部用户不适用离线登录！");
                    return result;
                }
                result.Data = user;
                result.CompleteSuccess = true;
            }
            return result;
        }

        public HandleResult LoginBaseCardOffLine(string shouQuanCode)
        {
            var result = new HandleResult();
            // Looks up by authorization code only; no password check is made on this path.
            var users = BaseDataHandler.Instance.GetGroupUserList().Where(o => String.Equals(o.ShouQuanCode, shouQuanCode, System.StringComparison.CurrentCultureIgnoreCase)).ToList();
            if (users.Count <= 0)
            {
                result.SetFail("未找到用户");
                return result;
            }
            result.CompleteSuccess = true;
            result.Data = users.First();
            return result;
        }

        /// <summary>
        /// Same lookup and password rule as LoginOffLine, but without the StoreID/GroupID check.
        /// </summary>
        public HandleResult ShouQuanLogin(string loginName, string password)
        {
            var result = new HandleResult();
            var users = BaseDataHandler.Instance.GetGroupUserList().Where(o => String.Equals(o.UserID, loginName, StringComparison.CurrentCultureIgnoreCase)).ToList();
            if (users.Count <= 0)
            {
                result.SetFail("未找到用户");
                return result;
            }
            else
            {
                var user = users.First();
                if (String.Equals(user.Password, EncryptorManager.RSAEncrypt(password), System.StringComparison.CurrentCultureIgnoreCase))
                {
                    result.CompleteSuccess = true;
                    result.Data = users.First();
                }
                else
                {
                    result.SetFail("密码错误");
                }
            }
            return result;
        }

        public HandleResult LoginBaseCard(string shouQuanCode)
        {
            // Fails early with the offline result when no user has this code.
            HandleResult offlineResult = LoginBaseCardOffLine(shouQuanCode);
            if (!offlineResult.CompleteSuccess)
            {
                return offlineResult;
            }
            var offlineData = offlineResult.Data as SysGroupUser;
            if (Equals(null, offlineData))
            {
                offlineResult.SetFail("用户数据格式不正确");
                return offlineResult;
            }
            // Online login is on unless the config is set to something other than "1".
            if (Equals(Settings.GetSystemConfig("IsLoginBaseCardForOnline", "1"), "1"))
            {
                offlineResult.CompleteSuccess = true;
                //在线登录
                offlineResult.Data = LoginOnline(UserManager.CurrentStoreID, offlineData.UserID, "", shouQuanCode, "");
                return offlineResult;
            }
            else
            {
                return offlineResult;
            }
        }

        public string LoginOnline(int storeID, string userID, string password, string shouQuanCode, string authStr)
        {
            Task<string> task = Task<string>.Factory.StartNew(() =>
            {
                Log.WriteLog("【" + userID + "】尝试登录");
                // When shouQuanCode is given, the URL below replaces this one, so userID and
                // password are not sent; authStr is appended as is and must already start with
                // "&".
                string url = Settings.ServerUrl + "/AjaxHandler.ashx?methodName=SysGroupUserLogin&storeID=" + storeID + "&userID=" + Uri.EscapeDataString(userID ?? "") + "&password=" + Uri.EscapeDataString(password ?? "") + authStr + "&needToken=1&source=1";
                if (!string.IsNullOrEmpty(shouQuanCode))
                {
                    url = Settings.ServerUrl + "/AjaxHandler.ashx?methodName=SysGroupUserLogin&storeID=" + storeID + "&shouQuanCode=" + Uri.EscapeDataString(shouQuanCode) + authStr + "&needToken=1&source=1";
                }
                var i = 0;
                string lastResult = "";
                // Up to three attempts (i = 0, 1, 2); the loop stops at the first successful
                // response.
                for (; i <= 2; i++)
                {
                    var result = WebTool.GetHttp(url);
                    if (result.Result)
                    {
                        lastResult = (result.Value).ToString();
                        break;
                    }
                }
                return lastResult;
            });
            // Blocks the calling thread until the request finishes; an exception inside the task
            // surfaces here wrapped in an AggregateException.
            task.Wait();
            return task.Result;
        }

        public bool CheckLoginSecurity(bool isManager)
        {
            var loginSecurityModel = Settings.GetSystemConfig("LoginSecurityModel", "0");
            // Model "0" turns the check off, "1" applies it to managers only, and any other value
            // applies it to everyone.
            if (loginSecurityModel.Equals("0"))
            {
                return false;
            }
            bool isCheck = false;
            if (loginSecurityModel.Equals("1"))
            {
                isCheck = isManager;
            }
            else
            {
                isCheck = true;
            }
            // The check also needs the entrance setting to be "2"; e.g. model "1", isManager true,
            // entrance "1" gives false.
            return isCheck && Settings.GetSystemConfig("LoginSecurityEntrance", "1").Equals("2");
        }

        public HandleResult JudgeMachineAuth(int storeID, int groupID, string userID)
        {
            Task<HandleResult> task = Task<HandleResult>.Factory.StartNew(() =>
            {
                var result = WebTool.GetHttp(Settings.BaseDataUrl + "/AjaxHandler.ashx?methodName=MachineControlAuthHandler&StoreID=" + storeID + "&GroupID=" + groupID + "&ModuleID=1009&MachineName=" + Environment.MachineName + "&HardwareID=" + Settings.GetLocalSetting("SerialNum", "") + "&IPAddress=" + JavaScriptInterop.Instance.getLocalIP() + "&UserID=" + Uri.EscapeDataString(userID ?? "") + "&source=mmgj");
                if (!result.Result)
                {
                    // A transport failure becomes ResultCode 1 with the error text, so callers
                    // always receive a HandleResult.
                    return new HandleResult { ResultCode = 1, Message = result.ErrorInfo, Data = null };
                }
               
                // The server's JSON body is deserialized straight into HandleResult, so its
                // ResultCode and Message come from the server.
                return JsonConvert.DeserializeObject<HandleResult>((result.Value).ToString());
            });
            task.Wait();
            return task.Result;
        }

        public bool ExistUserInDatabase(string userID)
        {
            // Both sides are upper-cased for a case-insensitive match, and single quotes are
            // doubled so the value stays inside the SQL literal; userID must not be null.
            string sql = "SELECT UID  FROM SysGroupUser WHERE UPPER(UserID) = '" + userID.ToUpper().Replace("'", "''") + "'";
            var data = DataManager.Instance.ExecuteQueryReturnTable(sql);
            return data.Rows.Count > 0;
        }

        public HandleResult CheckUpdateBaseData(int storeID, int groupID)
        {
            // LoginMode is written as "0" before the request starts, whether or not it succeeds.
            Settings.SetLocalSettings<string>("LoginMode", "0");
            Task<HandleResult> task = Task<HandleResult>.Factory.StartNew(() =>
            {

                var result = WebTool.GetHttp(Settings.BaseDataUrl + "/AjaxHandler.ashx?methodName=CheckUpdateBaseData&storeID=" + storeID + "&groupID=" + groupID + "&lastupdate=" + JavaScriptInterop.Instance.getLocalParamValue("lastupdate", "2010-01-01"), true);
                if (!result.Result)
                {
                    return new HandleResult { ResultCode = 1, Message = result.ErrorInfo, Data = null };
                }
                return new HandleResult { ResultCode = 0, Message = "", Data = (result.Value).ToString() };
            });
            task.Wait();
            return task.Result;
        }

        public HandleResult CheckUpdateRightData(int storeID, int groupID)
        {
            Settings.SetLocalSettings<string>("LoginMode", "0");
            Task<HandleResult> task = Task<HandleResult>.Factory.StartNew(() =>
            {
                var lastUpdateTimeStr = JavaScriptInterop.Instance.getLocalParamValue("lastupdate", "2010-01-01");
                var lastUpdateRightStr = JavaScriptInterop.Instance.getLocalParamValue("lastupdateright", "2010-01-01");
                // The stored values may use an ISO "T" separator, which is swapped for a space
                // before parsing.
                var lastUpdateTime = DateTime.Parse(lastUpdateTimeStr.Replace("T", " "));
                var lastUpdateRightTime = DateTime.Parse(lastUpdateRightStr.Replace("T", " "));
                // The later of the two timestamps is sent, so rights are checked against whichever
                // update ran most recently.
                var judgeTime = lastUpdateRightTime;
                if (lastUpdateTime > lastUpdateRightTime)
                {
                    judgeTime = lastUpdateTime;
                }
                // The format puts the "T" back, producing the ISO layout the server receives.
                var result = WebTool.GetHttp(Settings.ServerUrl + "/AjaxHandler.ashx?methodName=CheckUpdateRight&storeID=" + storeID + "&groupID=" + groupID + "&lastupdate=" + judgeTime.ToString("yyyy-MM-ddTHH:mm:ss"), true);
                if (!result.Result)
                {
                    return new HandleResult { ResultCode = 1, Message = result.ErrorInfo, Data = null };
                }
                return new HandleResult { ResultCode = 0, Message = "", Data = (result.Value).ToString() };

            });
            task.Wait();
            return task.Result;
        }

        public HandleResult LoginSuccessWork(string jsonUser, bool isOnline, string userID)
        {
            var handleResult = new HandleResult();
            var runmode = Settings.GetLocalSetting("runmode", "0");
            // Run modes "8" and "10" are refused while brand-franchise mode is on; this returns
            // before SetLogin, so no login is recorded.
            if (runmode.Equals("8") || runmode.Equals("10"))
            {
                if (JavaScriptInterop.Instance.getLocalParamValue("IsBrandFranchise", "0").Equals("1"))
                {
                    handleResult.ResultCode = 1;
                    handleResult.Message = "对不起，无法进入会员模式，已启用加盟商品牌连锁管理模式！";
                    return handleResult;
                }
            }

            // The login row is written before the JavaScript side is told of success.
            SetLogin(userID);
            JavaScriptInterop.Instance.loginSuccess(jsonUser, isOnline);
            JavaScriptInterop.Instance.writeLog(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "###【" + userID + "】" + (isOnline ? "" : "离线") + "登录成功");
            handleResult.ResultCode = 0;
            return handleResult;
        }

        /// <summary>
        /// Upserts the user's LoginInfo row: an existing row gets a new login time, status 1 and
        /// site, otherwise a new row is inserted.
        /// </summary>
        private void SetLogin(string userID)
        {
            string sql = "SELECT * FROM LoginInfo with(nolock) WHERE UserID = '" + (userID ?? "").Replace("'", "''") + "'";
            List<LoginInfo> listLoginInfo = DataManager.Instance.ExecuteQueryReturnTable(sql).ToEntityList<LoginInfo>();
            string site = CommonTool.ReplaceSpecialCh(CommonTool.GetHostName());
            DateTime now = System.DateTime.Now;
            if (listLoginInfo.Count > 0)
            {
                // Only the first matching row is updated if there are several.
                LoginInfo newLogin = listLoginInfo[0];
                newLogin.LoginTime = now;
                newLogin.Status = 1;
                newLogin.Site = site;
                newLogin.UpdateTime = now;
                DataManager.Instance.ExecuteNonQuery(newLogin.UpdateSql);
            }
            else
            {
                LoginInfo newLogin = new LoginInfo();
                // "N" format gives 32 hex digits with no hyphens.
                newLogin.UID = Guid.NewGuid().ToString("N");
                newLogin.UserID = userID;
                newLogin.LoginTime = now;
                // A new row starts with LogoutTime equal to LoginTime.
                newLogin.LogoutTime = now;
                newLogin.Status = 1;
                newLogin.Site = site;
                newLogin.Memo = "";
                newLogin.AddTime = now;
                newLogin.UpdateTime = now;
                DataManager.Instance.ExecuteNonQuery(newLogin.InsertSql);
            }

        }
    }
}
