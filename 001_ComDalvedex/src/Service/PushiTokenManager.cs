/*
 * Hands out a bearer token, keeping it both in a static field and in a JSON file under the working
 * directory so it can be reused after a restart. GetToken checks the in-memory copy first, then
 * the file, and logs in remotely only if neither is fresh; a newly fetched token is saved back to
 * the file. Both caches use the same freshness rule, CheckTokenTimeout, and refreshes run under
 * one lock. Failures at any stage are swallowed and surface as a null token.
 */
using Com.Dalvedex.Common;
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace Com.Dalvedex.Service
{
    public static class PushiTokenManager
    {
        /// <summary>
        /// 用于锁住请求的资源 绑定到发送http请求的方法
        /// </summary>
        static object pushitokenlocker = new object();
        /// <summary>
        /// Serialized as the login request body, so its property names become the JSON field names.
        /// </summary>
        private class UserMember
        {
            public string userName { get; set; }
            public string password { get; set; }
        }

        static UserMember user = new UserMember() { userName = "demo_user", password = "<password>" };
        /// <summary>
        /// token缓存路径 相对于程序运行目录
        /// </summary>
        static string tokencachefile = "cache/ai/token.cfg";
        /// <summary>
        /// Shape of the cache file; updatetimestr is what gets stored, and updatetime is parsed
        /// from it on every read.
        /// </summary>
        private class JwtTokenModel
        {
            public string token { get; set; }
            public string updatetimestr { get; set; }
            //上一步保存是返回字符串格式时间 所以使用 [JsonIgnore] 这一步屏蔽掉哈 自定义获取的规则
            [Newtonsoft.Json.JsonIgnore]
            public DateTime updatetime
            {
                get
                {
                    // Throws if updatetimestr is null or unparseable; callers' catch blocks turn
                    // that into "no token".
                    return DateTime.Parse(updatetimestr);
                }
            }
        }
        /// <summary>
        /// Shared in-memory copy; it is read without the lock in GetToken but replaced only while
        /// the lock is held.
        /// </summary>
        static JwtTokenModel jwtToken;
        #region 文件缓存管理Token
        /// <summary>
        /// 获取TOKEN文件缓存绝对路径
        /// </summary>
        /// <returns></returns>
        static string GetTokenFileCachePath()
        {
            // Resolved against the current directory, not the executable's folder, so changing the
            // working directory changes which cache file is used.
            string tokencfgpath = Path.Combine(Environment.CurrentDirectory, tokencachefile);
            var dir = Path.GetDirectoryName(tokencfgpath);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            return tokencfgpath;
        }
        /// <summary>
        /// 检查token是否超时过期
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        static bool CheckTokenTimeout(JwtTokenModel token)
        {
            if (token == null || string.IsNullOrEmpty(token.token))
                return true;
            // A token goes stale after 1438 minutes, just under a day: one stamped 23 hours 58
            // minutes ago is already stale. Null or empty tokens count as stale too.
            return DateTime.Now.Subtract(token.updatetime).TotalMinutes >= 1439 - 1;
        }
        /// <summary>
        /// 从文件中加载TOKEN
        /// </summary>
        /// <returns></returns>
        static JwtTokenModel LoadTokenFromFileCache()
        {
            try
            {
                var str = File.ReadAllText(GetTokenFileCachePath());
                var token = Newtonsoft.Json.JsonConvert.DeserializeObject<JwtTokenModel>(str);
                // An expired file is treated like a missing one, which forces a remote login.
                return CheckTokenTimeout(token) ? null : token;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// 保存Token到文件中缓存
        /// </summary>
        /// <param name="token"></param>
        static void SaveTokenToFileCache(JwtTokenModel token)
        {
            // Overwrites any previous cache file.
            File.WriteAllText(GetTokenFileCachePath(), Newtonsoft.Json.JsonConvert.SerializeObject(token));
        }
        /// <summary>
        /// 远程请求TOKEN
        /// </summary>
        /// <returns></returns>
        static JwtTokenModel LoadTokenFromApi()
        {
            JwtTokenModel token = null;
            try
            {
                var temp = WebTool.PostHttp2("https://backend.ai-service.example:8080/api/auth/login", Newtonsoft.Json.JsonConvert.SerializeObject(user));
                if (temp.Result)
                {
                    //反序列化
                    string vv = temp.Value.ToString();
                    var res = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JToken>(vv);
                    // A token is produced only when the response has a non-empty successInfo
                    // object; otherwise null is returned.
                    if (res.HasValues && res["successInfo"].HasValues)
                    {
                        // A follow-up GET is sent with the new token before it is stored; its
                        // result is not used.
                        HttpHelper.GetHttp("https://backend.ai-service.example:8080/api/authFood/getHealthStatus", null, res["successInfo"]["jwtToken"].Value<string>(), "application/json");
                        // Stamped one second early, in a format DateTime.Parse can read back, so
                        // the cached age is never understated.
                        token = new JwtTokenModel()
                        {
                            token = res["successInfo"]["jwtToken"].Value<string>(),
                            updatetimestr = DateTime.Now.AddSeconds(-1).ToString("yyyy-MM-dd HH:mm:ss")//留1秒误差
                        };
                    }
                }
            }
            catch { }
            return token;
        }
        /// <summary>
        /// 获取最新的token
        /// </summary>
        /// <returns></returns>
        public static string GetToken()
        {
            string result = null;
            try
            {
                // The first check skips the lock while the token is fresh; the second, inside the
                // lock, stops threads that were waiting from repeating a refresh another thread
                // has just finished.
                if (CheckTokenTimeout(jwtToken))
                {
                    //开启多线程时,不要锁死了
                    lock (pushitokenlocker)
                    {
                        if (CheckTokenTimeout(jwtToken))
                        {
                            // The file is tried before a remote login, so a token saved earlier,
                            // such as before a restart, is reused while still fresh.
                            jwtToken = LoadTokenFromFileCache();
                            if (jwtToken == null)
                            {
                                jwtToken = LoadTokenFromApi();
                                //重新请求到了TOKEN
                                if (jwtToken != null)
                                {
                                    //保存到文件缓存
                                    SaveTokenToFileCache(jwtToken);
                                }
                            }
                        }
                    }
                }
                if(jwtToken!=null && !string.IsNullOrEmpty(jwtToken.token))
                {
                    result = jwtToken.token;
                }
            }
            catch { }
            // Null when every source fails or any step throws.
            return result;
        }
        #endregion
    }
}
