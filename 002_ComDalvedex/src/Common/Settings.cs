/*
 * Holds process-wide static configuration for the client: service addresses derived from a
 * configured domain, per-machine local settings, store-wide system settings and named local
 * parameters. Local settings are served from the in-memory settingList. It is filled lazily by
 * GetLocalSetting or in bulk by InitLocalSettings, either from an ini file (migrated from the XML
 * .Config when the ini is missing) or from the SysLocalSettings table, as the ini flag
 * configWriteToTable decides. SetLocalSettings writes through to the same store, and
 * WriteBackFromCache flushes the whole cache. System settings go through the shared Cache, then
 * BaseSystemConfig, then BaseSystemConfigDefault. The URL properties stay null until InitUrl runs,
 * and GetRuntimeEnvironment needs the Domain that InitUrl sets.
 */
using Com.Dalvedex.Data;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;

namespace Com.Dalvedex.Common
{
    /// <summary>
    /// All members are static, so every setting, cache and address here is shared by the whole
    /// process; there is no instance state.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Starts as test; GetRuntimeEnvironment does not read this field but derives its answer
        /// from Domain, so the two can disagree.
        /// </summary>
        public static E_Runtime_Environment RuntimeEnvironment = E_Runtime_Environment.test;

        /// <summary>
        /// Base address from which InitUrl builds most service URLs; its scheme is settled by the
        /// IsUseHttps setting.
        /// </summary>
        public static string Domain { get; set; }

        public static string OriginDomain { get; set; }

        public static string ServerUrl { get; set; }

        public static string BaseDataUrl { get; set; }

        public static string MemberUrl { get; set; }

        public static string SCMUrl { get; set; }

        public static string WeiXinUrl { get; set; }

        public static string WeiXinSetUrl { get; set; }

        public static string WeiXinToolUrl { get; set; }

        public static string ReportUrl { get; set; }

        public static string PayCenterUrl { get; set; }

        public static string MessageCenterUrl { get; set; }

        /// <summary>
        /// Set by InitUrl to a bare host name without a scheme, unlike the other addresses.
        /// </summary>
        public static string MqttAddress { get; set; }

        public static string WaiMaiUrl { get; set; }

        public static string DeliverUrl { get; set; }

        public static string PreorderUrl { get; set; }

        public static string StorePreordainUrl { get; set; }

        public static string WeChatApiUrl { get; set; }

        public static string ApiUrl { get; set; }

        public static string ImageUrl { get; set; }

        /// <summary>
        /// Points at the local web server on the port from the portnum setting, 8090 when unset.
        /// </summary>
        public static string LocalPath { get; set; }

        /// <summary>
        /// Ends with a directory separator, so file names can be appended to it directly.
        /// </summary>
        public static string ApplicationRootPath { get; set; } = System.Windows.Forms.Application.StartupPath +
            System.IO.Path.DirectorySeparatorChar;

        /// <summary>
        /// 是否点菜宝程序
        /// </summary>
        public static bool IsDianCaiBaoProgram { get; set; }

        //是否使用新版登录
        public static bool IsUseOemNewLogin { get; set; }

        /// <summary>
        /// Opaque tokens that DefaultUrl compares with the defaulturl setting; a stored value equal
        /// to one of these five strings is mapped to a fixed server address instead of being used
        /// as is.
        /// </summary>
        private const string v2Url = "B61EBD5F695B4BF7E9DF4596178449A3A4B6252ED1CF1D7C94987E7702A656E95F2967252B5D24C987F6C3F4D2221C168D3BED9BA7E7DFBCF83BCA61F57C2554FC52C2FB7C86BB98562FCBA7E90D2212C9EF4B38F1CCAB59EEF32711AB9272FFD0FDADC5750B00097D015415622A41B81C97EAA59AF4DF9250392CDE9801DA6E";

        private const string v3Url = "41BC78868CDCB2DF634C420131CA32FDFDEC9386FDE63C91090DC04962934C8AF0382E31704AB6C98F4731459332597A1012752CA2708CF5D729BD8A695D49123987045F046CC136D9278C3A086B589E47F3176AFA33CEBE64A88E1B4FE80643FC5EEC28BDE1DBE0F724BDF0A6BCB215E2147879A97FD7E08D0E748E147B60C1";

        private const string v5Url = "3BF2C06E6DDD2D69BA63DF46193CB58068549B863B2CADF754E2B811ADD169F0CAF5254B2D38D2A2A5947F4FF0176270C65B2851AEDC0EF01F693BF0D6CAB8452EA990BEF41080C69F79A376BDCDC95E2160B86CB99C49D918F311F15673ADB130192590156856F188E3E524D2105EC1EBA015EC493B394A934D135478AE0E15";

        private const string testv2Url = "1CA6D8120291761DA5F7D83AE9EB2307B8545D73D75B40CB53B40B2719F4827104130C6CA6E041DF6A97E8902F0F56168CADCFA26AD681FECDA471F40774A98D1DEAC585858641CFF5C85D6311462E9E9B75AE634E0DDA193013AB82323149A0CFEE45D6E0E269F4D4733BF99E22DE3A839AD1A5D8E990E47C234E0E40C5FEB4";

        private const string demov2Url = "2EA1C71575D484B022BB55F98D5CC059AB62076009311F4FF710A5C97076BAACCF2D4999590BD4045C883CC9BA84F24CF1FCF9B3D29B58CD344829DAD2DAF0A11C172AACE9F70D46CBC996C4FA4E77A38EF9D3549E0B306CA42E2927DECC99CB64B01591BCA3E601C5FB9EDFB93D0F64E3454330CC4EF22827927B647B7BF6B7";

        /// <summary>
        /// In-memory cache of local settings keyed by name. Values are usually strings, but
        /// SetLocalSettingsBatch and SetTaiKaSettingsBatch store the caller's objects, and
        /// GetLocalSetting converts on read. lockDataObj is held only around ini and config file
        /// work, not around every read or write of this dictionary.
        /// </summary>
        private static readonly Dictionary<string, object> settingList = new Dictionary<string, object>();

        /// <summary>
        /// Serialises ini reads and writes and XML config loading together with the cache updates
        /// made alongside them.
        /// </summary>
        private static readonly object lockDataObj = new object();

        /// <summary>
        /// Memoised by ConfigurationFile on first use.
        /// </summary>
        private static string _configFile;

        /// <summary>
        /// Polling interval in milliseconds from the WebOrderQueryInterval system setting, which is
        /// given in minutes. Example: "5" gives 5*60*1000 = 300000; "0.25" gives 15000 and is
        /// raised to the 30000 floor; a non-numeric value gives 300000.
        /// </summary>
        public static double WxQueryInterval
        {
            get
            {
                if (double.TryParse(GetSystemConfig("WebOrderQueryInterval", "5"), out double d))
                {
                    d = d * 60 * 1000;//分钟转换微秒
                    if (d < 30 * 1000) { d = 30 * 1000; } //30秒
                    return d;
                }
                else
                {
                    return 5 * 60 * 1000;   //5分钟
                }
            }
        }

        /// <summary>
        /// 获取运行环境
        /// </summary>
        public static E_Runtime_Environment GetRuntimeEnvironment
        {
            get
            {
                // IndexOf > 0 needs the word after the first character; with a scheme in front the
                // match is at position 8 or later. The test check runs first, so a domain
                // containing both words counts as test. Domain must already be set by InitUrl,
                // otherwise ToLower throws on null.
                if (Domain.ToLower().IndexOf("test") > 0)
                {
                    return E_Runtime_Environment.test;
                }
                if (Domain.ToLower().IndexOf("demo") > 0)
                {
                    return E_Runtime_Environment.demo;
                }
                return E_Runtime_Environment.official;

            }
        }

        /// <summary>
        /// 客户端唯一标识
        /// </summary>
        public static string ClientID
        {
            // Joins the SerialNum local setting and the host name with an underscore and keeps at
            // most the first 50 characters; a 10-character serial and a 45-character host give 56
            // characters, cut to 50.
            get
            {
                string clientID = GetLocalSetting<string>("SerialNum", "") + "_" + CommonTool.GetHostName();
                if (clientID.Length > 50)
                {
                    clientID = clientID.Substring(0, 50);
                }
                return clientID;
            }
        }

        /// <summary>
        /// Rebuilds every service address from DefaultUrl and the local settings. Domain ends up
        /// with the scheme chosen by IsUseHttps (https unless it is "0"), OriginDomain with http.
        /// Most URLs are Domain plus a fixed path. The message, pay, API and image addresses depend
        /// only on GetRuntimeEnvironment, which is itself computed from the Domain set here. It has
        /// to be called again after defaulturl, IsUseHttps or UseNewPay change.
        /// </summary>
        public static void InitUrl()
        {
            string port = GetLocalSetting<string>("portnum", "8090");
            // 使用IIS 访问本地URL
            LocalPath = "http://localhost:" + port;

            Domain = DefaultUrl;
            OriginDomain = Domain;

            // Domain is first forced to https and OriginDomain to http; the IsUseHttps branch
            // below then settles the final scheme of Domain. A value without any scheme passes
            // through unchanged, so a bare host name stays bare in both.
            if (Domain.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase))
            {
                Domain = "https://" + Domain.Substring(7);
            }
            if (OriginDomain.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase))
            {
                OriginDomain = "http://" + OriginDomain.Substring(8);
            }
            // Only the exact text "0" turns https off; a missing setting or any other value keeps
            // https.
            if (GetLocalSetting<string>("IsUseHttps", "1") == "0")
            {
                if (Domain.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase))
                {
                    Domain = "http://" + Domain.Substring(8);
                }
            }
            else
            {
                if (Domain.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase))
                {
                    Domain = "https://" + Domain.Substring(7);
                }
            }

            // ServerAt becomes "V5" when Domain contains v5 in any letter case. It is inserted
            // into the message-center host name only in the official environment; otherwise it
            // stays empty.
            string ServerAt = "";
            if (Domain.ToUpper().Contains("V5"))
            {
                ServerAt = "V5";
            }

            // Each of these is Domain plus a fixed path, so it inherits the scheme picked above.
            ServerUrl = Domain + "/QiantaiWeb";
            BaseDataUrl = Domain + "/BaseDataWeb";
            MemberUrl = Domain + "/MemberWeb";
            SCMUrl = Domain + "/ScmWeb";
            WeiXinUrl = Domain + "/WeiXinWeb";
            WeiXinSetUrl = Domain + "/WeiXinManager";
            ReportUrl = Domain + "/ReportWeb";
            WeiXinToolUrl = Domain + "/WeChatToolManager";
            DeliverUrl = Domain + "/DeliverWeb";
            WeChatApiUrl = Domain + "/WeChatAPI";
            // The message, pay, API and image addresses ignore Domain and depend only on whether
            // the environment is official; test and demo share one set.
            MessageCenterUrl = GetRuntimeEnvironment == E_Runtime_Environment.official ? $"https://message{ServerAt}.dalvedex.example/DalvedexConnection" : "https://messagetest.dalvedex.example/DalvedexConnection";
            MqttAddress = "mqtt.dalvedex.example";
            WaiMaiUrl = Domain + "/WaimaiWeb";
            PayCenterUrl = GetRuntimeEnvironment == E_Runtime_Environment.official ? "https://paycenter.dalvedex.example" : "https://PayTestV2.dalvedex.example";
            // In the official environment, UseNewPay equal to "1" overrides the pay-center address
            // chosen on the line above; other environments ignore the flag.
            if (GetRuntimeEnvironment == E_Runtime_Environment.official && string.Equals(GetLocalSetting<string>("UseNewPay", "0"), "1"))   //20.09.08 支付中心切换2.0 
            {
                PayCenterUrl = "https://paycenterV5.dalvedex.example";
            }
            PreorderUrl = Domain + "/PreordainWeb";
            StorePreordainUrl = Domain + "/StoreHisPreordain";
            WeChatApiUrl = Domain + "/WeChatAPI";
            ApiUrl = GetRuntimeEnvironment == E_Runtime_Environment.official ? "https://api.dalvedex.example" : "http://apitest.dalvedex.example";
            ImageUrl = GetRuntimeEnvironment == E_Runtime_Environment.official ? "https://image.dalvedex.example" : "https://imagetestv2.dalvedex.example";

            //正式环境的v8备用环境 03.24 dll 不要登出正式的v8 否则影响非v2外卖导致问题
            if (GetRuntimeEnvironment == E_Runtime_Environment.official && Domain.ToLower().Contains("xijie"))  //v8
            {
                // When the official domain matches the check above, these services are sent to a
                // fixed alternative server and ApiUrl moves onto Domain itself. ServerUrl,
                // BaseDataUrl, WeiXinSetUrl, ReportUrl and WaiMaiUrl stay on Domain.
                MemberUrl = "https://v2.dalvedex.example/MemberWeb";
                SCMUrl = "https://v2.dalvedex.example/ScmWeb";
                WeiXinUrl = "https://v2.dalvedex.example/WeiXinWeb";
                WeiXinToolUrl = "https://v2.dalvedex.example/WeChatToolManager";
                DeliverUrl = "https://v2.dalvedex.example/DeliverWeb";
                WeChatApiUrl = "https://v2.dalvedex.example/WeChatAPI";
                ApiUrl = Domain + "/API";
                PreorderUrl = "https://v2.dalvedex.example/PreordainWeb";
                StorePreordainUrl = "https://v2.dalvedex.example//StoreHisPreordain";
            }
        }

        /// <summary>
        /// Resolves the defaulturl local setting. An empty or whitespace value gives the built-in
        /// default server, and a value equal to one of the five token constants gives that token's
        /// server. Anything else is returned trimmed and otherwise unchanged.
        /// </summary>
        public static string DefaultUrl
        {
            get
            {
                string defaulturl = GetLocalSetting<string>("defaulturl", "").Trim();
                if (string.IsNullOrEmpty(defaulturl))
                {   //没有配置时候默认地址
                    return "https://v8.dalvedex.example";
                }
                else
                {
                    if (string.Equals(defaulturl, v2Url))
                    {
                        return "https://v2.dalvedex.example";
                    }
                    else if (string.Equals(defaulturl, v3Url))
                    {
                        return "https://v3.dalvedex.example";
                    }
                    else if (string.Equals(defaulturl, v5Url))
                    {
                        return "https://v5.dalvedex.example";
                    }
                    else if (string.Equals(defaulturl, testv2Url))
                    {
                        return "http://testv2.dalvedex.example";
                    }
                    else if (string.Equals(defaulturl, demov2Url))
                    {
                        return "http://demov2.dalvedex.example";
                    }
                    else
                    {
                        return defaulturl;
                    }
                }
            }
        }

        /// <summary>
        /// Path of the XML application config file, built once from ApplicationRootPath with the
        /// separator of the current platform and then reused.
        /// </summary>
        private static string ConfigurationFile
        {
            get
            {
                if (!string.IsNullOrEmpty(_configFile)) { return _configFile; }
                //Linux环境
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    _configFile = ApplicationRootPath + "/AlsaTec.exe.Config";
                }
                else//windows环境
                {
                    _configFile = ApplicationRootPath + "\\AlsaTec.exe.Config";
                }
                return _configFile;
            }
        }

        /// <summary>
        /// Path of the ini file whose existence decides, in InitSettingsWithIni, whether settings
        /// are migrated from the XML config; it is recomputed on each read.
        /// </summary>
        public static string InitFilePath
        {
            get
            {
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    return ApplicationRootPath + "/Config.ini";
                }
                else
                {
                    return ApplicationRootPath + "\\Config.ini";
                }
            }
        }

        /// <summary>
        /// Doubles every apostrophe so the value can sit inside a single-quoted SQL literal, e.g.
        /// it's becomes it''s; null stays null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// 获取系统配置
        /// 1.从服务器本地获取
        /// 2.直接获取
        /// </summary>
        public static string GetSystemConfig(string itemName, string defaultValue)
        {
            // Looks in the shared Cache first and returns any non-null cached object as a string.
            // On a miss it reads BaseSystemConfig, then BaseSystemConfigDefault only when the
            // first query returns no rows, and finally falls back to defaultValue. Whatever is
            // resolved, the caller's default included, is cached. A later call with a different
            // default therefore gets the first result until RemoveSystemConfig clears it.
            object obj = Cache.GetData(itemName);
            if (!object.Equals(null, obj))
            {
                return obj.ToString();
            }

            string result = defaultValue;
            //先获取 BaseSystemConfig 然后如果未查询到再获取  BaseSystemConfigDefault
            string sql = "SELECT * FROM BaseSystemConfig with(nolock) WHERE SystemConfigName = '" + EscapeSql(itemName) + "'";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            // A null table skips both lookups, so defaultValue is returned and cached.
            if (!object.Equals(null, dt))
            {
                List<Dictionary<string, object>> valueList = dt.ToDictionaryList();
                if (valueList.Count > 0)
                {
                    // Only the first matching row is used when the name appears more than once.
                    result = valueList[0]["SystemConfigValue"].ToString();
                }
                else
                {
                    sql = "SELECT * FROM BaseSystemConfigDefault with(nolock) WHERE SystemConfigName = '" + EscapeSql(itemName) + "'";
                    dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
                    if (!object.Equals(dt, null))
                    {
                        List<Dictionary<string, object>> valueList2 = dt.ToDictionaryList();
                        if (valueList2.Count > 0)
                        {
                            result = valueList2[0]["SystemConfigValue"].ToString();
                        }
                    }
                }
            }

            Cache.SetData(itemName, result);

            return result;
        }

        /// <summary>
        /// 设置系统配置
        /// </summary>
        /// <param name="configName">配置名称 </param>
        /// <param name="value">配置值</param>
        public static bool SetSystemConfig(string configName, string value)
        {
            // Skips the database when the cache already holds an equal value; object.Equals
            // compares the cached object with the string, so a cached non-string never matches.
            // Otherwise it updates BaseSystemConfig and inserts a row when none was affected. The
            // cache is only updated after a successful write.
            if (Cache.ContainsData(configName) && object.Equals(Cache.GetData(configName), value))
            {
                return true;
            }
            string sql = "UPDATE BaseSystemConfig SET SystemConfigValue = '" + EscapeSql(value) + "' WHERE SystemConfigName = '" + EscapeSql(configName) + "'";
            int i = DataManager.Instance.ExecuteNonQueryWithInfluenceNumber(sql);
            // -1 from the update counts as a failed statement and returns false without trying the
            // insert.
            if (i == -1) { return false; }
            bool success = i > 0;
            if (!success)
            {
                // The new row's SystemConfigID is the current time of day as HHmmssfff, so
                // 14:03:07.125 gives 140307125. CurrentGroupID fills both AddUser and UpdateUser,
                // and one timestamp fills both AddTime and UpdateTime.
                sql = string.Format("INSERT INTO BaseSystemConfig(SystemConfigID,StoreID,SystemConfigName,"
                     + "SystemConfigAlias,SystemConfigValue,AddUser,AddTime,UpdateUser,UpdateTime,Memo,SystemConfigTypeName) "
                     + " VALUES('{0}',{1},'{2}','','{3}','{4}','{5}','{4}','{5}','','前台营业')",
                     DateTime.Now.ToString("HHmmssfff"), UserManager.CurrentStoreID, EscapeSql(configName),
                     EscapeSql(value), UserManager.CurrentGroupID, DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
                success = DataManager.Instance.ExecuteNonQuery(sql);
            }
            if (success)
            {
                Cache.SetData(configName, value);
            }

            return success;
        }

        public static bool RemoveSystemConfig(string key)
        {
            // Drops only the cached entry; the database row stays, so the next GetSystemConfig
            // reads it again.
            return Cache.RemoveData(key);
        }

        public static bool ContainsLocalSetting(string key)
        {
            // Checks only the in-memory cache, not the ini file or the table.
            return settingList.ContainsKey(key);
        }

        private static bool ExcludeParam(string paramName)
        {
            // These five names always stay in the Config ini: they are never read from or written
            // to SysLocalSettings and are left out of write-back. configWriteToTable and SerialNum
            // have to be among them, because table access itself needs both.
            return object.Equals("configWriteToTable", paramName) || object.Equals("SerialNum", paramName) || object.Equals("deviceactor", paramName) ||
            object.Equals("dbconnection", paramName) || object.Equals("appver", paramName);
        }

        private static bool IsWriteTaiKaFile(string paramName)
        {
            // These two names live in a separate TaiKa ini file and section. They are never taken
            // from the table and are skipped by write-back and by the XML migration.
            return string.Equals("curtaikahao", paramName) || string.Equals("curtaikatime", paramName);
        }

        /// <summary>
        /// 从数据表SysLocalSettings中读取
        /// </summary>
        private static T GetLocalSettingWithTable<T>(string name, T defaultValue = default)
        {
            // The row is keyed by the SerialNum setting; SerialNum is excluded from table mode, so
            // this lookup reads the ini and cannot recurse back here.
            string clientID = GetLocalSetting<string>("SerialNum", "");
            string sql = "SELECT * FROM SysLocalSettings WHERE ClientID = '" + EscapeSql(clientID) + "' AND ParamName = '" + EscapeSql(name) + "'";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            T result = defaultValue;
            if (dt.Rows.Count > 0)
            {
                // The cell is cast straight to T, so T must match the column's stored type; unlike
                // a cache hit in GetLocalSetting, there is no conversion here.
                result = (T)dt.Rows[0]["ParamValue"];
            }

            return result;
        }

        private static T GetLocalSettingWithConfig<T>(string name, T defaultValue = default)
        {
            T result = defaultValue;
            // Reads the Setting section of the Config ini under the lock and caches the result
            // even when it is only defaultValue.
            lock (lockDataObj)
            {
                result = IniFileHelper.GetIniFile(E_INI_FILE.Config).GetIniValue<T>(E_INI_CONFIG_SECTION.Setting.ToString(), name, defaultValue);
                settingList[name] = result;
            }

            return result;
        }

        public static T GetLocalSetting<T>(string name, T defaultValue = default)
        {
            // A cached non-null value is returned at once, converted with Convert.ChangeType when
            // its type differs from T. A cached "8090" read as int gives 8090, while "abc" read as
            // int falls back to defaultValue and leaves the cache unchanged. A null entry counts
            // as a miss.
            if (ContainsLocalSetting(name) && !Equals(settingList[name], null))
            {
                if (!settingList[name].GetType().Equals(typeof(T)))
                {
                    try
                    {
                        return (T)Convert.ChangeType(settingList[name], typeof(T));
                    }
                    catch (Exception e)
                    {
                        return defaultValue;
                    }
                }

                return (T)settingList[name];
            }

            T result = defaultValue;
            // On a miss the source depends on the name: TaiKa names come from their own ini file.
            // Other names come from SysLocalSettings when the Config ini flag configWriteToTable
            // is "1" and the name is not excluded, otherwise from the Config ini. The result,
            // defaults included, is cached.
            if (IsWriteTaiKaFile(name))
            {
                result = IniFileHelper.GetIniFile(E_INI_FILE.TaiKa).GetIniValue<T>(E_INI_CONFIG_SECTION.TaiKa.ToString(), name, defaultValue);
                settingList[name] = result;
                return result;
            }
            // The flag is read through GetLocalSettingWithConfig, so it always comes from the ini
            // file and its cache entry is refreshed on every miss.
            if (!ExcludeParam(name) && object.Equals(GetLocalSettingWithConfig<string>("configWriteToTable", "0"), "1"))
            {
                result = GetLocalSettingWithTable<T>(name, defaultValue);
            }
            else
            {
                result = GetLocalSettingWithConfig<T>(name, defaultValue);
            }
            settingList[name] = result;

            return result;
        }

        private static bool ResumeConfigFile()
        {
            // Copies bak/Config.ini under the application root over Config.ini; returns false when
            // no backup exists, otherwise the copier's result.
            string backupFile = ApplicationRootPath + "bak" + Path.DirectorySeparatorChar + "Config.ini";
            if (!File.Exists(backupFile))
            {
                return false;
            }
            return FileProcessor.CopyFile(backupFile, ApplicationRootPath + "Config.ini");
        }

        public static bool SetLocalSettings<T>(string name, T value)
        {
            bool success = false;
            // Returns early when the cache already equals value. After a write the cache holds
            // strings, so a non-string value such as int 5 against a cached "5" does not match and
            // is written again.
            if (ContainsLocalSetting(name) && object.Equals(settingList[name], value))
            {
                return true;
            }
            // Writes go to the store GetLocalSetting reads from, chosen by the same rules: TaiKa
            // ini, table, or Config ini.
            if (IsWriteTaiKaFile(name))
            {
                success = IniFileHelper.GetIniFile(E_INI_FILE.TaiKa).WriteIniString(E_INI_CONFIG_SECTION.TaiKa.ToString(), name, value.ToString());
            }
            else if (!ExcludeParam(name) && object.Equals(GetLocalSettingWithConfig<string>("configWriteToTable", "0"), "1"))
            {
                success = SetLocalSettingsWithTable<T>(name, value);
            }
            else
            {
                try
                {
                    // Exceptions from the ini write are logged here and then surface as the
                    // generic exception below, because success stays false.
                    success = SetLocalSettingsWithConfig<T>(name, value);
                }
                catch (Exception e)
                {
                    Log.WriteLog("Settings SetLocalSettingsWithConfig():\r\n" + e.ToString());
                }
            }
            // Every failure throws, so when this method returns it returns true. The cached value
            // is the string form of value, or empty for null.
            if (success)
            {
                settingList[name] = !object.Equals(null, value) ? value.ToString() : "";
            }
            else
            {
                throw new Exception("保存本机设置出错");
            }

            return success;
        }

        public static bool SetLocalSettingsBatch(List<KeyValuePair<string, object>> dicList)
        {
            bool success = false;
            // Writes all pairs to the Setting section of the Config ini in one call, whatever
            // configWriteToTable says. Only then are the values cached as given, not as strings;
            // nothing is cached when the write fails.
            if (IniFileHelper.GetIniFile(E_INI_FILE.Config).WriteIniStringBatch(E_INI_CONFIG_SECTION.Setting.ToString(), dicList))
            {
                foreach (KeyValuePair<string, object> valuePair in dicList)
                {
                    settingList[valuePair.Key] = valuePair.Value;
                }
                success = true;
            }
            return success;
        }

        public static bool SetTaiKaSettingsBatch(List<KeyValuePair<string, object>> dicList)
        {
            bool success = false;
            // Works like SetLocalSettingsBatch but for the TaiKa file, and DateTime values are
            // cached in yyyy-MM-ddTHH:mm:ss form, the same text SetLocalSettingsWithConfig writes
            // for dates.
            if (IniFileHelper.GetIniFile(E_INI_FILE.TaiKa).WriteIniStringBatch(E_INI_CONFIG_SECTION.TaiKa.ToString(), dicList))
            {
                foreach (KeyValuePair<string, object> valuePair in dicList)
                {
                    if (valuePair.Value is DateTime)
                    {
                        settingList[valuePair.Key] = ((DateTime)valuePair.Value).ToString("yyyy-MM-ddTHH:mm:ss");
                    }
                    else
                    {
                        settingList[valuePair.Key] = valuePair.Value;
                    }
                }
                success = true;
            }
            return success;
        }

        private static bool SetLocalSettingsWithConfig<T>(string name, T value)
        {
            // Writes value to the Config ini and the cache under the lock. A DateTime goes to the
            // ini as yyyy-MM-ddTHH:mm:ss, but the cache gets value.ToString(), which follows the
            // current culture, so the two texts can differ. Null is written as an empty string.
            // The ini writer's result is not checked, so this returns true unless something
            // throws.
            lock (lockDataObj)
            {
                IniFile iniFile = IniFileHelper.GetIniFile(E_INI_FILE.Config);
                if (!object.Equals(null, value))
                {
                    if (value is DateTime)
                    {
                        iniFile.WriteIniString(E_INI_CONFIG_SECTION.Setting.ToString(), name, Convert.ToDateTime(value).ToString("yyyy-MM-ddTHH:mm:ss"));
                    }
                    else
                    {
                        iniFile.WriteIniString(E_INI_CONFIG_SECTION.Setting.ToString(), name, value.ToString());
                    }
                }
                else
                {
                    iniFile.WriteIniString(E_INI_CONFIG_SECTION.Setting.ToString(), name, "");
                }

                settingList[name] = !object.Equals(null, value) ? value.ToString() : "";
            }

            return true;
        }

        private static bool SetLocalSettingsWithTable<T>(string name, T value)
        {
            string clientID = GetLocalSetting<string>("SerialNum", "");
            // Looks up the row for this client and name. With none, it inserts a new row whose UID
            // is a 32-digit GUID; otherwise it updates the first row found. Returns the result of
            // that single insert or update.
            string sql = "SELECT * FROM SysLocalSettings WHERE ClientID = '" + EscapeSql(clientID) + "' AND ParamName = '" + EscapeSql(name) + "'";
            List<SysLocalSettings> list = EntityTool.ToEntityList<SysLocalSettings>(DataManager.Instance.ExecuteQueryReturnTable(sql));
            if (list.Count <= 0)
            {
                SysLocalSettings model = new SysLocalSettings()
                {
                    UID = Guid.NewGuid().ToString("N"),
                    ClientID = clientID,
                    ParamName = name,
                    ParamValue = value.ToString(),
                    AddUser = UserManager.CurrentUserID,
                    UpdateUser = UserManager.CurrentUserID,
                    AddTime = DateTime.Now,
                    UpdateTime = DateTime.Now,
                };
                sql = model.InsertSql;
            }
            else
            {
                SysLocalSettings model = list[0];
                model.ParamName = name;
                model.ParamValue = value.ToString();
                model.UpdateUser = UserManager.CurrentUserID;
                model.UpdateTime = DateTime.Now;
                sql = model.UpdateSql;
            }

            return DataManager.Instance.ExecuteNonQuery(sql);
        }

        public static bool InitLocalSettings(out string errorMsg)
        {
            errorMsg = "";
            // In table mode the cache is filled from the client's rows in SysLocalSettings; a null
            // query result returns false.
            if (string.Equals("1", GetLocalSetting<string>("configWriteToTable", "0")))
            {
                string ClientID = GetLocalSetting<string>("SerialNum", "");
                string sql = "SELECT * FROM SysLocalSettings WHERE ClientID = '" + EscapeSql(ClientID) + "'";
                DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
                if (object.Equals(null, dt))
                {
                    return false;
                }
                else if (dt.Rows.Count <= 0)
                {
                    // With no rows for this client, the cache is filled from the ini file instead,
                    // and a later WriteBackFromCache copies those values into the table.
                    SetLocalSettings("configWriteToTable", "1");
                    return InitSettingsWithIni(out errorMsg);
                }
                else
                {
                    // Table rows overwrite any cached value; TaiKa names are skipped so they keep
                    // coming from their own ini file.
                    foreach (DataRow row in dt.Rows)
                    {
                        string paramName = row["ParamName"].ToString();
                        string paramValue = row["ParamValue"].ToString();
                        if (!IsWriteTaiKaFile(paramName))
                        {
                            settingList[paramName] = !object.Equals(null, paramValue) ? paramValue.ToString() : "";
                        }
                    }
                    return true;
                }
            }
            else
            {
                //从ini文件夹获取相关配置
                return InitSettingsWithIni(out errorMsg);
            }
        }

        private static bool InitSettingsWithIni(out string errorMsg)
        {
            errorMsg = "";
            lock (lockDataObj)
            {
                // When Config.ini is missing but the XML config exists, each appSettings/add entry
                // with a value attribute is copied into the ini and the cache. Otherwise the
                // Setting section of the ini is loaded. In both cases names already cached keep
                // their cached value.
                if (!File.Exists(InitFilePath) && File.Exists(ConfigurationFile))
                {
                    //如果使用配置文件写到config的情况下还会有ini生成，这里先创建一个config对象当配置文件设置时把对应的配置塞到ini中
                    XmlDocument xDoc = new XmlDocument();
                    int i = 0;
                    // The loop makes two load attempts. A failure at i = 1 is logged,
                    // ResumeConfigFile is called and the load is retried; a failure at i = 2 sets
                    // errorMsg and returns false.
                    while (i <= 2)
                    {
                        try
                        {
                            i++;
                            xDoc.Load(ConfigurationFile);
                            break;
                        }
                        catch (XmlException e)
                        {
                            Log.WriteLog("配置文件(config)损坏\r\n" + e.ToString());
                            if (i >= 2)
                            {
                                errorMsg = "配置文件损坏";
                                return false;
                            }
                            else
                            {
                                ResumeConfigFile();
                            }
                        }
                    }
                    // Only add elements directly under appSettings are read, and entries without a
                    // value attribute are skipped.
                    XmlNodeList nodeList = xDoc.DocumentElement.SelectNodes("appSettings/add");
                    IniFile iniFile = IniFileHelper.GetIniFile(E_INI_FILE.Config);
                    foreach (XmlNode node in nodeList)
                    {
                        if (!Equals(null, node.Attributes["value"]))
                        {
                            string configKey = node.Attributes["key"].Value.Trim();

                            if (!settingList.ContainsKey(configKey) && !IsWriteTaiKaFile(configKey))
                            {
                                string configVal = node.Attributes["value"].Value;
                                if (!string.IsNullOrEmpty(configVal))
                                {
                                    // Trailing slashes are stripped, so "abc//" becomes "abc".
                                    configVal = configVal.TrimEnd('/').ToString();
                                }

                                // The cache is filled only when the ini write succeeds; after a
                                // failed write the name is left to be read lazily later.
                                if (iniFile.WriteIniString(E_INI_CONFIG_SECTION.Setting.ToString(), configKey, !object.Equals(null, configVal) ? configVal.ToString() : ""))
                                {
                                    settingList[configKey] = !object.Equals(null, configVal) ? configVal.ToString() : "";
                                }

                            }
                        }
                    }
                }
                else
                {
                    // Entries already cached, for example read through GetLocalSetting before this
                    // call, are not overwritten.
                    Dictionary<string, string> valueList = IniFileHelper.GetIniFile(E_INI_FILE.Config).GetIniSection(E_INI_CONFIG_SECTION.Setting.ToString());
                    foreach (KeyValuePair<string, string> pair in valueList)
                    {
                        if (!settingList.ContainsKey(pair.Key))
                        {
                            settingList[pair.Key] = pair.Value;
                        }
                    }
                }
            }

            return true;
        }

        private static bool InitSettingsWithConfig(out string errorMsg)
        {
            errorMsg = "";
            lock (lockDataObj)
            {
                // Fills the cache from the XML config alone, with the same filtering and slash
                // trimming as the migration in InitSettingsWithIni but without writing an ini
                // file. A missing config file leaves the cache as it is and still returns true.
                if (File.Exists(ConfigurationFile))
                {
                    XmlDocument xDoc = new XmlDocument();
                    int i = 0;
                    // Two load attempts, handled as in InitSettingsWithIni.
                    while (i <= 2)
                    {
                        try
                        {
                            i++;
                            xDoc.Load(ConfigurationFile);
                            break;
                        }
                        catch (XmlException e)
                        {
                            Log.WriteLog("配置文件(config)损坏\r\n" + e.ToString());
                            if (i >= 2)
                            {
                                errorMsg = "配置文件损坏";
                                return false;
                            }
                            else
                            {
                                ResumeConfigFile();
                            }
                        }
                    }

                    XmlNodeList nodeList = xDoc.DocumentElement.SelectNodes("appSettings/add");
                    foreach (XmlNode node in nodeList)
                    {
                        if (!Equals(null, node.Attributes["value"]))
                        {
                            string configKey = node.Attributes["key"].Value.Trim();

                            if (!settingList.ContainsKey(configKey) && !IsWriteTaiKaFile(configKey))
                            {
                                string configVal = node.Attributes["value"].Value;
                                if (!string.IsNullOrEmpty(configVal))
                                {
                                    configVal = configVal.TrimEnd('/').ToString();
                                }
                                settingList[configKey] = !object.Equals(null, configVal) ? configVal.ToString() : "";
                            }
                        }
                    }
                }
            }

            return true;
        }

        public static bool WriteBackFromCache()
        {
            // Flushes the whole cache to the store chosen by the ini flag configWriteToTable. Any
            // exception, including the corrupt-config exception from WriteBackToConfig, is logged
            // and turned into false.
            bool inTable = object.Equals(GetLocalSettingWithConfig<string>("configWriteToTable", "0"), "1");
            bool result = false;
            try
            {
                if (inTable)
                {
                    result = WriteBackToTable();
                }
                else
                {
                    result = WriteBackToConfig();
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("Settings WriteBackFromCache():\r\n" + e.ToString());
            }

            return result;
        }

        private static bool WriteBackToTable()
        {
            string ClientID = GetLocalSetting<string>("SerialNum", "");
            List<SysLocalSettings> list = EntityTool.GetEntityList<SysLocalSettings>("ClientID = '" + EscapeSql(ClientID) + "'");
            // Existing rows for this client are indexed by ParamName; rows with a null name are
            // dropped, and for a duplicated name only the first row is updated.
            Dictionary<string, SysLocalSettings> itemList = list.Where(item => item.ParamName != null).GroupBy(item => item.ParamName).ToDictionary(group => group.Key, group => group.First());
            List<string> sqlList = new List<string>();
            foreach (string key in settingList.Keys)
            {
                // Excluded and TaiKa names are never written; every other cached name becomes one
                // insert or update, and all are sent together in one ExecuteBatch call.
                if (!ExcludeParam(key) && !IsWriteTaiKaFile(key))
                {
                    string value = !object.Equals(null, settingList[key]) ? settingList[key].ToString() : "";
                    string sql = "";
                    if (!itemList.ContainsKey(key))
                    {
                        SysLocalSettings model = new SysLocalSettings()
                        {
                            UID = Guid.NewGuid().ToString("N"),
                            ClientID = ClientID,
                            ParamName = key,
                            ParamValue = value.ToString(),
                            AddUser = UserManager.CurrentUserID,
                            UpdateUser = UserManager.CurrentUserID,
                            AddTime = DateTime.Now,
                            UpdateTime = DateTime.Now,
                        };
                        sql = model.InsertSql;
                    }
                    else
                    {
                        SysLocalSettings model = itemList[key];
                        model.ParamValue = value.ToString();
                        model.UpdateUser = UserManager.CurrentUserID;
                        model.UpdateTime = DateTime.Now;
                        sql = model.UpdateSql;
                    }
                    sqlList.Add(sql);
                }
            }
            bool writeSuccess = true;
            // With nothing to write, the result is true without touching the database.
            if (sqlList.Count > 0)
            {
                writeSuccess = DataManager.Instance.ExecuteBatch(sqlList.ToArray());
            }

            return writeSuccess;
        }

        private static bool WriteBackToConfig()
        {
            lock (lockDataObj)
            {
                XmlDocument doc = new XmlDocument();
                // Loads the XML config, or builds a minimal document with an empty appSettings
                // element when the file is missing, then sets or adds one add element per cached
                // name and saves the file.
                if (File.Exists(ConfigurationFile))
                {
                    int i = 0;
                    // Two load attempts; a second failure throws DalvedexException, which
                    // WriteBackFromCache logs.
                    while (i <= 2)
                    {
                        try
                        {
                            i++;
                            doc.Load(ConfigurationFile);
                            break;
                        }
                        catch (XmlException e)
                        {
                            Log.WriteLog("配置文件(config)损坏\r\n" + e.ToString());
                            if (i >= 2)
                            {
                                throw new DalvedexException("配置文件损坏");
                            }
                            else
                            {
                                ResumeConfigFile();
                            }
                        }
                    }
                }
                else
                {
                    doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<configuration>\r\n<configSections></configSections>\r\n<startup useLegacyV2RuntimeActivationPolicy=\"true\"><supportedRuntime version=\"v4.0\" sku =\".NETFramework,Version=v4.0\" />  </startup ><appSettings></appSettings> </configuration> ");
                }

                XmlNode appSettingNode = doc.DocumentElement.SelectSingleNode("appSettings");

                foreach (string key in settingList.Keys)
                {
                    if (!ExcludeParam(key) && !IsWriteTaiKaFile(key))
                    {
                        XmlNode item = appSettingNode.SelectSingleNode("add[@key='" + key + "']");
                        object value = settingList[key];
                        // An existing add element keeps its position and gets a value attribute
                        // created if it has none; otherwise a new add element with key and value
                        // is appended to appSettings.
                        if (!object.Equals(item, null))
                        {
                            if (object.Equals(item.Attributes["value"], null))
                            {
                                XmlAttribute xAttr = doc.CreateAttribute("value");
                                item.Attributes.Append(xAttr);
                            }
                            item.Attributes["value"].Value = !object.Equals(null, value) ? value.ToString() : "";
                        }
                        else
                        {
                            item = doc.CreateNode(XmlNodeType.Element, "add", null);
                            XmlAttribute xElemKey = doc.CreateAttribute("key");
                            xElemKey.Value = key;
                            XmlAttribute xElemVal = doc.CreateAttribute("value");
                            xElemVal.Value = !object.Equals(null, value) ? value.ToString() : "";
                            item.Attributes.Append(xElemKey);
                            item.Attributes.Append(xElemVal);
                            appSettingNode.AppendChild(item);
                        }
                    }
                }
                // Saving replaces the whole file; the method returns true whenever nothing throws.
                doc.Save(ConfigurationFile);
            }
            return true;
        }

        /// <summary>
        /// 在线获取系统配置 也会更新本地的系统配置
        /// </summary>
        /// <returns></returns>
        public static HandleResult GetSystemConfigOnline(int storeID, int groupID, string configKey)
        {
            HandleResult result = new HandleResult();
            // A zero store or group ID stops before any request and returns only a message;
            // ResultCode is not set on this path.
            if (storeID == 0 || groupID == 0)
            {
                result.Message = "未获取到门店号";
                return result;
            }
            string reqUrl = string.Format(BaseDataUrl + "/AjaxHandler.ashx?methodName=GetSystemConfigList&groupID={0}&storeID={1}", groupID, storeID);
            // The posted body is just configKey. On success the response is parsed into a
            // dictionary and every returned entry is saved through SetSystemConfig, so one call
            // refreshes all the system settings it returns.
            HandleResult<string> hs = WebTool.TryPostHttpResult<string>(reqUrl, configKey, false, 3, "", "application/x-www-form-urlencoded");
            if (hs.ResultCode == 0)
            {
                Dictionary<string, dynamic> d = hs.Data.ToDictionary();

                foreach (string key in d.Keys)
                {
                    SetSystemConfig(key, d[key].ToString());
                }
                // Data and ResultCode 0 are set only when the requested key is in the response; a
                // failed request leaves the result as constructed, without a message.
                if (d.TryGetValue(configKey, out dynamic configValue))
                {
                    result.Data = configValue.ToString();
                    result.ResultCode = 0;
                }
                else
                {
                    result.Message = "未获取到配置";
                }
            }
            return result;
        }

        /// <summary>
        /// 获取绑定的侦听器序列号
        /// </summary>
        public static string GetSerialNumOfBindedListenner()
        {
            // Starts from the locally stored value and replaces it with the online one only when
            // the online call reports complete success, so without a connection the local value is
            // returned.
            string serNum = GetSystemConfig("BindingWeiXinListener", "");
            HandleResult hs = GetSystemConfigOnline(UserManager.CurrentStoreID, UserManager.CurrentGroupID, "BindingWeiXinListener");
            if (hs.CompleteSuccess)
            {
                serNum = hs.Data.ToString();
            }
            return serNum;
        }

        /// <summary>
        /// 是否绑定的是自己这台机器作为侦听器
        /// </summary>
        /// <returns></returns>
        public static bool IsSameBinding()
        {
            string serNum = GetSerialNumOfBindedListenner();
            // Uses a case-sensitive ordinal comparison with this machine's SerialNum; two empty
            // strings also count as the same binding.
            return string.Equals(serNum, GetLocalSetting<string>("SerialNum", ""));
        }

        /// <summary>
        /// 使用在惠餐饮
        /// </summary>
        /// <returns></returns>
        public static bool UseZaiHui()
        {
            // Both ZaiHui checks need non-empty group and store IDs and differ only in the version
            // flag. "0" or a missing flag selects this one and "1" the other; any other value
            // makes both false.
            return GetLocalParamValue("ZaiHuiGroupID", "") != "" && GetLocalParamValue("ZaiHuiStoreID", "") != "" && GetLocalParamValue("ZaiHuiNewVersion", "0") == "0";
        }

        /// <summary>
        /// 使用在惠餐饮新版接口
        /// </summary>
        /// <returns></returns>
        public static bool UseZaiHuiNew()
        {
            return GetLocalParamValue("ZaiHuiGroupID", "") != "" && GetLocalParamValue("ZaiHuiStoreID", "") != "" && GetLocalParamValue("ZaiHuiNewVersion", "0") == "1";
        }

        public static SortedList<string, LocalParams> GetBasicLocalParamList()
        {
            SortedList<string, LocalParams> list = new SortedList<string, LocalParams>();
            // Loads the LocalParams rows whose Memo is '1' once and keeps the SortedList in the
            // shared Cache. The cached instance itself is returned, so changes to its entries, as
            // SetLocalParam makes, are seen by later callers. A duplicate Name makes
            // SortedList.Add throw.
            string cacheName = "LocalParams_basic_EntityList";
            if (Cache.ContainsData(cacheName))
            {
                list = Cache.GetData<SortedList<string, LocalParams>>(cacheName);
            }
            else
            {
                List<LocalParams> result = EntityTool.GetEntityList<LocalParams>("Memo = '1'").ToList();
                foreach (LocalParams param in result)
                {
                    list.Add(param.Name, param);
                }
                Cache.SetData(cacheName, list);
            }

            return list;
        }

        public static LocalParams GetLocalParam(string name)
        {
            SortedList<string, LocalParams> list = GetBasicLocalParamList();
            // Names in the cached basic list are answered from memory; others are queried from
            // LocalParams on every call, with different SQL text when SQL Server is in use.
            if (list.ContainsKey(name))
            {
                return list[name];
            }
            string sql = "SELECT * FROM LocalParams WHERE Name = '" + EscapeSql(name) + "'";
            if (DataManager.UsingSqlServer)
            {
                sql = "SELECT * FROM LocalParams ROWLOCK WHERE Name = '" + EscapeSql(name) + "'";
            }
            return EntityTool.GetEntityExtra<LocalParams>(sql);
        }

        public static string GetLocalParamValue(string name, string defaultValue)
        {
            LocalParams param = GetLocalParam(name);
            // Returns the parameter's Value, which may itself be null, and returns defaultValue
            // only when no parameter is found.
            if (!object.Equals(null, param))
            {
                return param.Value;
            }
            else
            {
                return defaultValue;
            }
        }

        public static LocalParams GetLocalParam(IDbCommand cmd, string name)
        {
            // Same lookup as GetLocalParam(name), but the query runs on the caller's command and
            // so shares its connection and any transaction on it.
            SortedList<string, LocalParams> list = GetBasicLocalParamList();
            if (list.ContainsKey(name))
            {
                return list[name];
            }
            string sql = "SELECT * FROM LocalParams WHERE Name = '" + EscapeSql(name) + "'";
            if (DataManager.UsingSqlServer)
            {
                sql = "SELECT * FROM LocalParams ROWLOCK WHERE Name = '" + EscapeSql(name) + "'";
            }
            return EntityTool.GetEntityExtra<LocalParams>(cmd, sql);
        }

        public static string GetLocalParamValue(IDbCommand cmd, string name, string defaultValue)
        {
            LocalParams param = GetLocalParam(cmd, name);
            if (!object.Equals(null, param))
            {
                return param.Value;
            }
            else
            {
                return defaultValue;
            }
        }

        public static bool SetLocalParam(string name, string value)
        {
            // Holds the lock from DataManager.GetLockedDataObject for the whole write and opens
            // its own connection; the command is disposed and the connection closed in finally.
            lock (DataManager.GetLockedDataObject())
            {
                IDbConnection conn = null;
                IDbCommand cmd = null;
                try
                {
                    conn = DataManager.Instance.GetConnection();
                    cmd = conn.CreateCommand();
                    SortedList<string, LocalParams> list = GetBasicLocalParamList();
                    // The cached entry is changed before the database write, so it holds the new
                    // value even when the write returns false or throws.
                    if (list.ContainsKey(name))
                    {
                        list[name].Value = value;
                    }
                    return Settings.SetLocalParam(cmd, name, value);
                }
                catch (Exception e)
                {
                    // Any exception is logged and reported as false.
                    Log.WriteLog("Settings SetLocalParam(string name,string value):\r\n" + e.ToString());
                    return false;
                }
                finally
                {
                    if (!Equals(null, cmd))
                    {
                        cmd.Dispose();
                    }
                    DataManager.Instance.CloseConnection(conn);
                }
            }
        }

        public static bool SetLocalParam(IDbCommand cmd, string name, string value)
        {
            bool result = false;
            string sql = "SELECT * FROM LocalParams WHERE Name = '" + EscapeSql(name) + "'";
            // A null query result returns false without writing. With no row, a new one is
            // inserted with a fresh GUID and equal AddTime and UpdateTime; otherwise every row
            // with this name is updated. Unlike the overload without a command, this one leaves
            // the cached basic list untouched.
            DataTable dt = DataManager.Instance.ExecuteQuery(cmd, sql);
            if (dt != null)
            {
                if (dt.Rows.Count == 0)
                {
                    sql = String.Format("INSERT INTO LocalParams(UID,Name,Value,Memo,AddTime,UpdateTime) "
                        + "VALUES('{0}','{1}','{2}','{3}','{4}','{4}')", CommonTool.GetGuid(), EscapeSql(name), EscapeSql(value),
                        "", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
                }
                else
                {
                    sql = String.Format("UPDATE LocalParams SET Value = '{0}',UpdateTime='{1}' "
                            + "WHERE Name = '{2}'", EscapeSql(value), DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), EscapeSql(name));
                }
                result = DataManager.Instance.ExecuteNonQuery(cmd, sql);
            }

            return result;
        }

        /// <summary>
        /// 美食广场
        /// 加载HuaDan参数到Cache
        /// </summary>
        public static void InitHuaDanParam()
        {
            // Leaves IsEnableDishProcess in the shared Cache as "1" or "0" on every path. It is
            // "0" when the HDCommonSetup table is missing, when the key is absent, or when reading
            // or parsing fails. The existence check uses the SQLite catalog unless SQL Server is
            // in use. GetSystemConfig checks the same Cache first, so it returns this value for
            // that name without a query.
            string sql = "SELECT count(*) c FROM sqlite_master WHERE type='table' AND name='HDCommonSetup'";
            if (DataManager.UsingSqlServer)
            {
                sql = "SELECT count(*) c FROM dbo.sysobjects WHERE id = OBJECT_ID(N'[HDCommonSetup]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1";
            }
            if (Convert.ToInt32(DataManager.Instance.ExecuteScalar(sql)) > 0)
            {
                try
                {
                    sql = "SELECT ConfigValue FROM HDCommonSetup WHERE ConfigKey='CommonKey'";
                    // The ConfigValue of the CommonKey row is parsed into a dictionary; a missing
                    // row, whose null result cannot be turned into a string, ends in the catch
                    // below.
                    Dictionary<string, dynamic> configValues = DataManager.Instance.ExecuteScalar(sql).ToString().ToDictionary();
                    if (configValues.ContainsKey("IsEnableDishProcess"))
                    {
                        Cache.SetData("IsEnableDishProcess", CommonTool.ConvertToBool(configValues["IsEnableDishProcess"]) ? "1" : "0");
                    }
                    else
                    {

                        Cache.SetData("IsEnableDishProcess", "0");
                    }
                }
                catch (Exception e)
                {
                    Cache.SetData("IsEnableDishProcess", "0");
                    Log.WriteLog("Settings InitHuaDanParam():" + e.ToString());
                }

            }
            else
            {
                Cache.SetData("IsEnableDishProcess", "0");
            }
        }
    }
}
