/*
 * Keeps the logged-in user as process-wide static state and derives from it the user ID, the name,
 * the store and group IDs, and two cookie strings. Assigning CurrentUserCookie is the main way in:
 * it turns the JSON after the "EasyTimeStudio_CurrentUser=" prefix into the current user and
 * rebuilds the encrypted cookie, while assigning an empty value clears both. The encrypted cookie
 * is that JSON with TrueName blanked, RSA-encrypted, URL-encoded and prefixed again. When there is
 * no user JSON, ManagerUser is copied instead, with its password and name blanked. Store and group
 * IDs are cached after the first non-zero lookup.
 */
using Com.Dalvedex.Data;
using System;

namespace Com.Dalvedex.Common
{
    /// <summary>
    /// 用户管理类：负责获取当前登录用户信息
    /// </summary>
    public class UserManager
    {
        /// <summary>
        /// 门店ID
        /// </summary>
        static int _storeID;
        /// <summary>
        /// 用户所属部门经理ID
        /// </summary>
        static int _groupID;
        /// <summary>
        /// 当前登录用户的Cookie
        /// </summary>
        static string _curUserCookie;
        /// <summary>
        /// 加密之后的Cookie
        /// </summary>
        static string _encryptedCurUserCookie;

        /// <summary>
        /// 类构造函数
        /// </summary>
        static UserManager()
        {
            CurrentUserCookie = "";
            // This must follow the previous line, because clearing the cookie sets the encrypted
            // cookie to "". An empty input makes GenEncryptedCookie build from ManagerUser, so
            // before any login the encrypted cookie carries the manager account, or is "" if that
            // is missing or the call fails.
            EncryptedUserCookie = GenEncryptedCookie("");
        }

        /// <summary>
        /// 当前登录用户ID
        /// </summary>
        public static string CurrentUserID { get { if (!Equals(CurrentUser, null)) { return CurrentUser.UID; } else if (!Equals(DianCaiBaoUser, null)) { return DianCaiBaoUser.UID; } return string.Empty; } }

        /// <summary>
        /// 当前登录用户真实姓名
        /// </summary>
        public static string CurrentUserName { get { if (!Equals(CurrentUser, null)) { return CurrentUser.TrueName; } else if (!Equals(DianCaiBaoUser, null)) { return DianCaiBaoUser.TrueName; } return string.Empty; } }

        /// <summary>
        /// 当前用户对应的门店ID
        /// </summary>
        public static int CurrentStoreID
        {
            get
            {
                // Zero means not yet resolved. Once a non-zero ID is cached it is returned without
                // looking at CurrentUser again, so it changes only through the setter.
                if (_storeID != 0) { return _storeID; }
                // The logged-in user's StoreID is used first, then the UID of the cached default
                // SysStoreInfo. If every source gives 0, nothing is cached and the lookup runs
                // again on the next read.
                if (!Equals(CurrentUser, null)) { _storeID = CurrentUser.StoreID; }
                else if (!Equals(DianCaiBaoUser, null))
                {
                    _storeID = DianCaiBaoUser.StoreID;
                }
                else { var defaultSysStoreInfo = EntityTool.GetEntityUseCache<SysStoreInfo>("", "", ""); if (!Equals(null, defaultSysStoreInfo)) _storeID = defaultSysStoreInfo.UID; }
                return _storeID;
            }
            set { _storeID = value; }
        }

        /// <summary>
        /// 用户所属部门经理ID
        /// </summary>
        public static int CurrentGroupID
        {
            get
            {
                // Same caching rule as CurrentStoreID: a non-zero value is returned until the
                // setter replaces it.
                if (_groupID != 0) { return _groupID; }
                if (!Equals(CurrentUser, null)) { _groupID = CurrentUser.GroupID; }
                else if (!Equals(DianCaiBaoUser, null))
                {
                    _groupID = DianCaiBaoUser.GroupID;
                }
                else { var defaultSysGroupInfo = EntityTool.GetEntityUseCache<SysGroupInfo>("", "", ""); if (!Equals(null, defaultSysGroupInfo)) _groupID = defaultSysGroupInfo.UID; }
                return _groupID;
            }
            set { _groupID = value; }
        }

        /// <summary>
        /// 当前用户对应的门店名称
        /// </summary>
        public static string StoreName
        {
            get
            {
                string storeName = "";
                // The name always comes from the cached default store record, not from
                // CurrentStoreID, and is "" when no record is found.
                var storeInfo = EntityTool.GetEntityUseCache<SysStoreInfo>("", "", "");
                if (!Equals(null, storeInfo))
                {
                    storeName = storeInfo.StoreName.Trim();
                }
                return storeName;
            }
        }

        /// <summary>
        /// 当前登录用户对象
        /// </summary>
        public static SysGroupUser CurrentUser
        {
            get { return _currentUser; }
        }
        /// <summary>
        /// Written by the CurrentUserCookie setter and by the DianCaiBaoUser setter.
        /// </summary>
        static SysGroupUser _currentUser;

        /// <summary>
        /// 当前登录用户的Cookie
        /// </summary>
        public static string CurrentUserCookie
        {
            get
            {
                // The cookie is built lazily when the field is empty, for example after a user was
                // set through DianCaiBaoUser. This caches the value but does not touch the
                // encrypted cookie.
                if (string.IsNullOrEmpty(_curUserCookie))
                {
                    if (!string.IsNullOrWhiteSpace(CurrentUserJson))
                    {
                        _curUserCookie = "EasyTimeStudio_CurrentUser=" + CurrentUserJson;
                    }
                }

                return _curUserCookie;
            }
            set
            {
                // Assigning the same string again returns early, so the user is not deserialized a
                // second time.
                if (string.Equals(_curUserCookie, value)) { return; }
                _curUserCookie = value;
                if (!string.IsNullOrWhiteSpace(_curUserCookie))
                {
                    // Every occurrence of the prefix is removed and the rest is read as a
                    // SysGroupUser.
                    _currentUser = JsonTool.Deserialize<SysGroupUser>(_curUserCookie.Replace("EasyTimeStudio_CurrentUser=", ""));
                    EncryptedUserCookie = GenEncryptedCookie(_curUserCookie);
                    return;
                }
                // With an empty or whitespace value the user becomes null, so CurrentUserJson
                // gives "" and IsLogin turns false.
                _currentUser = null;
                EncryptedUserCookie = "";
            }
        }

        /// <summary>
        /// 加密之后的Cookie
        /// </summary>
        public static string EncryptedUserCookie
        {
            get
            {
                // It is rebuilt only while empty. Because GenEncryptedCookie returns "" on
                // failure, a failed build is tried again on the next read.
                if (string.IsNullOrWhiteSpace(_encryptedCurUserCookie))
                {
                    if (!string.IsNullOrWhiteSpace(CurrentUserCookie))
                    {
                        _encryptedCurUserCookie = GenEncryptedCookie(CurrentUserCookie);
                    }
                }

                return _encryptedCurUserCookie;
            }
            set { _encryptedCurUserCookie = value; }
        }

        /// <summary>
        /// 生成加密后的Cookie
        /// </summary>
        public static string GenEncryptedCookie(string cookie)
        {

            string json = cookie.Replace("EasyTimeStudio_CurrentUser=", "");
            try
            {
                if (string.IsNullOrWhiteSpace(json))
                {
                    // With no cookie JSON, a copy of ManagerUser is used so that the original
                    // object keeps its password and name.
                    if (Equals(null, ManagerUser)) { return ""; }
                    var clone = ManagerUser.Clone<SysGroupUser>();
                    if (!Equals(null, clone))
                    {
                        clone.Password = "";
                        clone.TrueName = "";
                        json = JsonTool.Serialize(clone);

                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    //清除用户名，Cookie各个地方好像不需要这个
                    string userName = "";
                    try
                    {
                        // The 11 skips the text "TrueName": itself. For ,"TrueName":"Tom","Age":3}
                        // the remainder is "Tom","Age":3}, and the cut at the first comma gives
                        // "Tom" with its quotes.
                        string tmp = json.Substring(json.IndexOf("\"TrueName\":") + 11);
                        if (tmp.IndexOf(",") != -1)
                        {
                            userName = tmp.Substring(0, tmp.IndexOf(","));
                        }
                        else
                        {
                            // When TrueName is the last field, no comma follows, so the value ends
                            // at the closing brace.
                            userName = tmp.Substring(0, tmp.IndexOf("}"));
                        }
                    }
                    catch (Exception ex)
                    {
                        // An extraction error is only logged, and the method goes on with an empty
                        // userName.
                        Log.WriteLog("UserManager GenEncryptedCookie():\r\n" + ex.ToString());
                    }
                    // The whole "TrueName":<value> pair is replaced, so the cookie holds an empty
                    // string in place of the name.
                    json = json.Replace("\"TrueName\":" + userName, "\"TrueName\":\"\"");

                }
                //使用Url编码是因为对于客户端传的数据中的【+】会被转义，导致生成的加密Cookie和查出的信息解密后不同
                json = WebTool.UrlEncode(EncryptorManager.RSAEncryptUtf8(json));
            }
            catch (Exception ex)
            {
                // Any failure, including in encryption, gives "" rather than a prefixed cookie.
                Log.WriteLog("UserManager GenEncryptedCookie():\r\n" + ex.ToString());
                return "";
            }
            return "EasyTimeStudio_CurrentUser=" + json;
        }

        /// <summary>
        /// 生成加密后的Cookie
        /// </summary>
        public static string CookieToShareWebView(string cookie)
        {

            // Same encryption path as GenEncryptedCookie, but TrueName is kept. In the ManagerUser
            // fallback only the password is blanked.
            string json = cookie.Replace("EasyTimeStudio_CurrentUser=", "");
            try
            {
                if (string.IsNullOrWhiteSpace(json))
                {
                    if (Equals(null, ManagerUser)) { return ""; }
                    var clone = ManagerUser.Clone<SysGroupUser>();
                    if (!Equals(null, clone))
                    {
                        clone.Password = "";
                        json = JsonTool.Serialize(clone);

                    }
                    else
                    {
                        return "";
                    }
                }

                //使用Url编码是因为对于客户端传的数据中的【+】会被转义，导致生成的加密Cookie和查出的信息解密后不同
                json = WebTool.UrlEncode(EncryptorManager.RSAEncryptUtf8(json));
            }
            catch (Exception ex)
            {
                Log.WriteLog("UserManager CookieToShareWebView():\r\n" + ex.ToString());
                return "";
            }
            return "EasyTimeStudio_CurrentUser=" + json;
        }


        /// <summary>
        /// 清除姓名的Json
        /// </summary>
        public static string CurrentUserJson
        {
            get
            {
                // With no current user this returns "", which keeps CurrentUserCookie and IsLogin
                // empty and false.
                if (Equals(null, CurrentUser)) { return ""; }
                string json = JsonTool.Serialize(CurrentUser);
                //清除用户名，Cookie各个地方好像不需要这个
                string tmp = json.Substring(json.IndexOf("\"TrueName\":") + 11);
                // Same TrueName blanking as GenEncryptedCookie, but it looks only for the next
                // comma and has no handler of its own.
                string userName = tmp.Substring(0, tmp.IndexOf(","));
                json = json.Replace("\"TrueName\":" + userName, "\"TrueName\":\"\"");
                return json;
            }
        }

        /// <summary>
        /// 点菜宝中传送过来的API账号“01”
        /// </summary>
        public static SysGroupUser ManagerUser
        {
            get
            {
                // Fetched from BaseDataHandler on every read; nothing is cached here.
                var user = BaseDataHandler.Instance.GetManagerUser();
                return user;
            }
        }

        /// <summary>
        /// Cookie保存的名字
        /// </summary>
        public static string CookieName
        {
            get { return "EasyTimeStudio_CurrentUser"; }
        }

        /// <summary>
        /// 点菜宝用户
        /// </summary>
        public static SysGroupUser DianCaiBaoUser
        {
            // This is the same object as CurrentUser. The setter writes the field directly and
            // skips the cookie setter, so the encrypted cookie is not rebuilt.
            get { return CurrentUser; }
            set
            {
                _currentUser = value;
            }
        }

        /// <summary>
        /// 是否已登录
        /// </summary>
        public static bool IsLogin
        {
            get
            {
                // Because the getter rebuilds the cookie from the user, a user assigned through
                // DianCaiBaoUser also counts as logged in.
                return (!string.IsNullOrEmpty(CurrentUserCookie));
            }
        }


        /// <summary>
        /// 是否正在以在线登录方式主程序程序
        /// </summary>
        public static bool IsLoginOnLine
        {
            get
            {
                // LoginMode "0" means online and "1" means offline. The default "-1" matches
                // neither, so both properties are false.
                return (IsLogin && Equals(Settings.GetLocalSetting<string>("LoginMode", "-1"), "0"));
            }
        }

        /// <summary>
        /// 是否正在以离线登录方式主程序程序
        /// </summary>
        public static bool IsLoginOffLine
        {
            get
            {
                return (IsLogin && Equals(Settings.GetLocalSetting<string>("LoginMode", "-1"), "1"));
            }
        }




        /// <summary>
        /// 退出登录
        /// </summary>
        public static void LogOut()
        {
            // The ID is read before the cookie is cleared, because clearing nulls the user and
            // CurrentUserID would then be "".
            string userId = CurrentUserID;

            //清掉Cookie
            CurrentUserCookie = "";

            // With no user there is no row to update, so logout ends after clearing the cookie.
            if (string.IsNullOrEmpty(userId))
            {
                return;
            }
            try
            {
                // Single quotes in the ID are doubled so they stay inside the SQL literal. Every
                // LoginInfo row for that UserID gets the local logout time and Status 0.
                string sqlStr = "UPDATE LoginInfo SET LogoutTime = '" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "',Status = 0  WHERE UserID = '" + userId.Replace("'", "''") + "'";

                DataManager.Instance.ExecuteNonQuery(sqlStr);
            }
            catch (Exception ex)
            {
                // A database failure is only logged; the user is already logged out locally.
                Log.WriteLog("UserManager.LogOut():" + ex.ToString());
            }

            Log.WriteLog("用户退出登录");
        }
    }
}
