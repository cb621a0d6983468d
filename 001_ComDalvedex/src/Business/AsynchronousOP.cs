/*
 * Runs a set of periodic background jobs for the logged-in client through one shared instance.
 * operate is the entry point: it refuses to re-enter while a run is in progress, then refreshes
 * base data on SQL Server, keeps the login row alive, plays a takeaway reminder and reports
 * meal-period changes. When the local connection is up and the clock check passes, it also uploads
 * data, pushes queued coupons and syncs slideshow and start-screen images. Each job keeps its own
 * last-run DateTime field and returns early until its interval (one minute, ten minutes, one hour
 * or one day) has passed, so calling operate often is cheap. Most jobs catch and log their own
 * exceptions.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;


namespace Com.Dalvedex.Business
{
    /// <summary>
    /// 异步工作
    /// </summary>
    public class AsynchronousOP
    {
        #region 静态实例

     
        /// <summary>
        /// 获取实例
        /// </summary>
        public static AsynchronousOP getInstance
        {
            get
            {
                // Created on first access; every later access returns the same instance, which
                // holds all the job timestamps below.
                if (instance == null)
                {
                    instance = new AsynchronousOP();
                }
                return instance;
            }
        }
        #endregion
        #region 字段和属性
        /// <summary>
        /// Backing field for getInstance; null until the first access.
        /// </summary>
        protected static AsynchronousOP instance = null;
        /// <summary>
        /// 当前状态是否处于异步操作中
        /// </summary>
        private bool isOperating = false;
        /// <summary>
        /// Tested and set under lockCouponObj, so a timed send from operate and a direct
        /// SendCouponImmediately call cannot push the same batch at the same moment.
        /// </summary>
        private bool isSendingCoupon = false;//是否正在通知券上面


        /// <summary>
        /// 检查登陆信息时间(因为线程运行)
        /// </summary>
        private DateTime comparedLoginTime;
        /// <summary>
        /// 检查卡券时间
        /// </summary>
        private DateTime comparedCouponTime;
        /// <summary>
        /// 口碑外卖数据上传间
        /// </summary>
        private DateTime comparedKouBeiUploadTime;
        /// <summary>
        /// 提醒微信订单外卖订单时间
        /// </summary>
        private DateTime comparedWXWaiMaiTime;
     
        /// <summary>
        /// 检查通知间隔
        /// </summary>
        private DateTime comparedCheckNoticeTime;
        /// <summary>
        /// 下载活动图片时间
        /// </summary>
        private DateTime comparedDownloadPicTime;
        /// <summary>
        /// 上传数据时间
        /// </summary>
        private DateTime comparedUploadTime;
        /// <summary>
        /// 计算财务科目时间
        /// </summary>
        private DateTime comparedCountCwkmTime;
        /// <summary>
        /// 更新启动图片时间
        /// </summary>
        private DateTime comparedDownloadStartPicTime;


        /// <summary>
        /// 当前所操作的餐别
        /// </summary>
        private BaseCanBie currentCanBie;



        #endregion

        #region 操作

        /// <summary>
        /// lockObj only protects the test-and-set of isOperating; the jobs themselves run outside
        /// the lock.
        /// </summary>
        static object lockObj = new object();
        static object lockCouponObj = new object();

       
        /// <summary>
        /// 进行异步工作
        /// </summary>
        public void operate()
        {
            // The check and the set happen together under the lock, so two concurrent callers
            // cannot both start a run; the second returns at once instead of waiting.
            lock (lockObj)
            {
                if (this.isOperating)
                {
                    return;
                }
                isOperating = true;
            }
            // Every early return below still passes through the finally, so isOperating is cleared
            // and the next call can run.
            try
            {
            //还有逻辑性操作
            if (UserManager.IsLogin==false)
            {
                return;
            }
            if (DataManager.UsingSqlServer)
            {
                // Local marker of the last base-data refresh; it defaults to a 2001 date, so a
                // fresh install counts as never updated.
                DateTime lastupdatetime = DateTime.Parse(Settings.GetLocalParamValue("UpdateDataFinishTime", "2001-01-01 00:00:00").ToString());//上次更新数据的时间
                // If the in-memory finish time is at or after the stored marker, data was already
                // refreshed this session; e.g. stored 10:00:00 and in-memory 10:00:01 skips the
                // reload.
                if (!object.Equals(null, UpdateBaseData.UpdateDataFinishTime) && UpdateBaseData.UpdateDataFinishTime.CompareTo(lastupdatetime) >= 0)
                {
                    // 已自动更新，无需操作
                }
                else
                {
                    // The finish time written just below is compared against the same stored
                    // marker on the next pass, so the reload happens only once until the marker
                    // changes.
                    UpdateBaseData.InitSystemData();
                    //加一秒钟是为了避免，下次更新时又能把本次更新的数据再次更新
                    UpdateBaseData.UpdateDataFinishTime = lastupdatetime.AddSeconds(1);
                }
            }

            //更新登陆信息
            this.UpdateLoginInfo();
            // These three run on every pass whatever the connection state; each applies its own
            // interval or change check.
            this.RemindWaiMai();
            this.RemindCanBieTime();
            // The network-dependent jobs below only run when the local connection is reported up.
            bool connected = CommonTool.LocalConnectionStatus() ;
            if (connected)
            {
                // A false result means the clock was still more than 12 hours off the server after
                // correction, so uploads, coupons and downloads are skipped for this pass.
                if(!this.CheckTime())
                {
                    return ;
                }
                this.UploadData();
         
                //发送优惠券,放在上传数据之后，发送优惠券中查询订单
                this.SendCoupon();
                //下载活动图片
                this.DownloadKXPic();
                //下载启动图片
                this.DownloadStartPic();
            }
            }
            finally
            {
                // Reset on every exit path, including the not-logged-in return and any exception
                // thrown by a job.
                isOperating = false;
            }

        }

        /// <summary>
        /// 上传数据
        /// </summary>
        public void UploadData()
        {
            // comparedUploadTime is a struct that starts at DateTime.MinValue, so this null test
            // always passes and the first call uploads immediately; afterwards uploads are at
            // least 10 minutes apart.
            if (!object.Equals(null, comparedUploadTime))
            {
                if (DateTime.Now.CompareTo(comparedUploadTime.AddMinutes(10)) < 0)
                {
                    return;
                }
            }
            var helper=new UploadClass();
            helper.UploadData(false);
            // The timestamp is set only after UploadData returns; if the helper throws, the
            // exception leaves operate with the timestamp unchanged, so the next pass retries
            // without waiting.
            comparedUploadTime = DateTime.Now;
        }

        /// <summary>
        /// 提醒餐别信息
        /// </summary>
        public void RemindCanBieTime()
        {
            // Compares the meal period in effect now with the one seen on the previous pass.
            BaseCanBie data = CanBieHandler.Instance.GetCurrentCanBie();
            bool opened = false;
            // A change is only reported when both the previous and the current period exist and
            // their UIDs differ; the first call, or a null on either side, just records the
            // current period without notifying.
            if ((!object.Equals(null, (currentCanBie))) && (!object.Equals(null, data)))
            {
                if (!data.UID.Equals(currentCanBie.UID))
                {
                    currentCanBie = data;
                    opened = true;
                }
            }
            else
            {
                currentCanBie = data;
            }
            // On a change the page script RemindCanBieChanged is invoked in the desktop view.
            if (opened)
            {
                DesktopInterop.LoadUrl("javascript: RemindCanBieChanged()");
                
            }
            if (opened)
            {
                DesktopInterop.LoadUrl("javascript: RemindCanBieChanged()");
                // When the local setting IsUseShuTuo is "1", the menu is also sent through
                // ShuTuoAssembler on a thread-pool thread, so the periodic pass does not wait for
                // that HTTP call.
                if(Settings.GetLocalSetting<string>("IsUseShuTuo","0").Equals("1"))//如果使用树托传递菜单信息
                {
                    ThreadPool.QueueUserWorkItem((e) => {
                        API.ShuTuoAssembler.Instance.HttpMenu(); 
                    });
                }
            }
        }
        /// <summary>
        /// 检查时间
        /// </summary>
        public bool CheckTime()
        {
            // Returns true unless a large clock error remains after correction; exceptions are
            // logged and also yield true.
            bool flag = true;
            try
            {
                // Setting IsAutoAjudgeTime to "0" turns the check off entirely.
                if ("0".Equals(Settings.GetLocalSetting<string>("IsAutoAjudgeTime", "1")))
                {
                    return flag;
                }
                DateTime serverDate=new DateTime();
                // ServerTime is the last known server time stored locally; when it is missing or
                // unparsable it becomes two days ago, which exceeds the 23-hour threshold below
                // and forces a live server query.
                if (!DateTime.TryParse(Settings.GetLocalSetting<string>("ServerTime", DateTime.Now.AddDays(-2).ToString("yyyy-MM-ddTHH:mm:ss")), out serverDate))
                {
                    serverDate=DateTime.Now.AddDays(-2);
                };

                // Only a gap of more than 23 hours triggers a query; e.g. a stored time 30 hours
                // away queries the server, while one 20 hours away does not.
                if (Math.Abs(serverDate.Subtract(DateTime.Now).TotalHours) > 23)//如果差值为23小时，则可能为夏令时问题
                {
                    if (CommonTool.GetServerTime(ref serverDate))
                    {
                        // With a fresh server time, the system clock is set only when it is off by
                        // more than 2 hours; e.g. a 3-hour gap is corrected without warning the
                        // user.
                        if (Math.Abs(serverDate.Subtract(DateTime.Now).TotalHours) > 2)//如果时间差超过2个小时 ，自动校准时间
                        {
                            SystemTimeManage.setSystemTime(serverDate);
                            // After the clock is set, the same server value is compared with the
                            // clock again; the user is warned and false is returned only when the
                            // gap is still over 12 hours.
                            if (Math.Abs(serverDate.Subtract(DateTime.Now).TotalHours) > 12)//极端情况，时间差超过12小时
                            {
                                flag = false;
                                DesktopInterop.NotifyTimeError(serverDate);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("AsynchronousOP CheckTime():" + ex.ToString());
            }
            return flag;
        }

        /// <summary>
        /// 更新登陆信息
        /// <remarks>每次长连接，更新登陆信息，以防登陆已超时</remarks>
        /// </summary>
        public void UpdateLoginInfo()
        {
            try
            {
                // The timestamp starts at DateTime.MinValue, so the first call proceeds; later
                // calls run at most once a minute.
                if (!object.Equals(null, comparedLoginTime))
                {
                    if (DateTime.Now.CompareTo(comparedLoginTime.AddMinutes(1)) < 0)
                    {
                        return;
                    }
                }
                // Login control comes from a system setting; with "0", the default, nothing is
                // written.
                if (Settings.GetSystemConfig("IfLoginControl", "0").Equals("0"))
                {
                    return;
                }
                SysGroupUser user = UserManager.CurrentUser;
                if (object.Equals(null, user))
                {
                    return;
                }
                string userid = user.UserID;
                if (String.IsNullOrEmpty(userid))
                {
                    return;
                }
                // Refreshes this user's LoginInfo.UpdateTime to now; single quotes in the user ID
                // are doubled so they stay inside the SQL literal.
                string sql = "UPDATE LoginInfo SET UpdateTime = '" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "' WHERE UserID = '" + userid.Replace("'", "''") + "'";
                // comparedLoginTime only advances when the update succeeds, so a failed write is
                // retried on the next pass rather than a minute later.
                if (DataManager.Instance.ExecuteNonQuery(sql))
                {
                    this.comparedLoginTime = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("AsynchronousOP UpdateLoginInfo():" + ex.ToString());
            }
        }
        /// <summary>
        /// 发送优惠券
        /// </summary>
        private void SendCoupon()
        {
            // Timed entry from operate: sends at most once per 10 minutes, measured from the start
            // of the previous send.
            if (!object.Equals(null, comparedCouponTime))
            {
                if (DateTime.Now.CompareTo(comparedCouponTime.AddMinutes(10)) < 0)
                {
                    return;
                }
            }
            this.SendCouponImmediately();
        }
        /// <summary>
        /// Can also be called directly to flush coupons at once; it shares the isSendingCoupon
        /// guard and resets the 10-minute timer that SendCoupon checks.
        /// </summary>
        public void SendCouponImmediately()
        {
            // Same check-and-set pattern as operate: a second caller returns instead of waiting.
            lock(lockCouponObj)
            {
                if (this.isSendingCoupon)
                {
                    return;
                }
                this.isSendingCoupon = true;
            }
            try
            {
                // The timer is set before any work, so even a failed attempt delays the next timed
                // send by 10 minutes.
                this.comparedCouponTime = DateTime.Now;
                // Rows move from Status 0 (queued) to 1 (picked for sending) to 2 (sent); the
                // batch first removes sent rows older than 30 days, then promotes up to 100 of the
                // oldest queued rows.
                List<string> list = new List<string>();

                //清理已过去30天的通知数据
                list.Add("DELETE FROM ActivityQuanList WHERE Status = 2 AND AddTime < '" + DateTime.Now.AddDays(-30).ToString("yyyy-MM-ddTHH:mm:ss")+ "'");
                //如果存储引擎为mysql
                if (!DataManager.UsingSqlServer)
                {
                    // MySQL form of the promotion: LIMIT 0,100 picks the 100 oldest queued rows by
                    // AddTime.
                    list.Add("update ActivityQuanList SET Status = 1,UpdateTime='" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "' WHERE UID IN (SELECT UID FROM ActivityQuanList WHERE Status = 0 ORDER BY  AddTime LIMIT 0,100)");
                }
                else
                {
                    // SQL Server form: TOP 100 makes the same selection.
                    list.Add("update ActivityQuanList SET Status = 1,UpdateTime='" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "' WHERE UID IN (SELECT TOP 100 UID FROM ActivityQuanList WHERE Status = 0 ORDER BY  AddTime)");
                }
                // If the batch fails, nothing is sent on this attempt.
                if (!DataManager.Instance.ExecuteBatch(list.ToArray()))
                {
                    return;
                }
                // Selects every Status 1 row, not just those promoted now, so rows left at 1 by an
                // earlier failed post are sent again here.
                string sql = "SELECT  UID, GroupID, StoreID, OrderID, ActivityID, ActivityName, MemberID, QuanID, Num, StartTime, EndTime FROM ActivityQuanList WHERE Status = 1 order by MemberID,OrderID";
                string strContent = DataManager.Instance.ExecuteQuery(sql, null);
                // An empty JSON array from the query means there is nothing to send.
                if ( String.IsNullOrEmpty(strContent) || strContent.Equals("[]"))
                {
                    return;
                }

                // Posts the JSON rows as the request body to the CouponForQianTai handler.
                var result = WebTool.PostHttp(Settings.WeiXinUrl + "/AjaxHandler.ashx?MethodName=CouponForQianTai", strContent, true, "", "application/x-www-form-urlencoded");
                if (result.Result)
                {
                    // On success every Status 1 row becomes 2; on failure they stay at 1 for the
                    // next attempt.
                    sql = "update ActivityQuanList SET Status = 2,UpdateTime='" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "' WHERE Status = 1";
                    DataManager.Instance.ExecuteNonQuery(sql);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("AsynchronousOP SendCouponImmediately():" + ex.ToString());
            }
            finally
            {
                // Always cleared, including after the early returns above.
                this.isSendingCoupon = false;
            }
        }

        /// <summary>
        /// Runs the KouBei upload only when the local setting useKouBei is set and not "0", at an
        /// interval in minutes taken from KouBeiUpLoadTime.
        /// </summary>
        private void KouBeiDataUpLoad()
        {
           
            string koubeiStr = Settings.GetLocalSetting<string>("useKouBei", "");
            if (string.IsNullOrEmpty(koubeiStr))
            {
                return;
            }
            if ("0".Equals(koubeiStr))
            {
                return;
            }
            //检查时间间隔 
            double min = 1.0;//分钟为单位
            string time = Settings.GetLocalSetting<string>("KouBeiUpLoadTime", "");
            try
            {
                if (!string.IsNullOrEmpty(time))
                {
                    // KouBeiUpLoadTime is read as minutes; a value that fails to convert falls
                    // back to 1 and is logged.
                    min = Convert.ToDouble(time);
                }
                
            }
            catch(Exception ex) 
            {
                min = 1.0;
                Log.WriteLog("KouBeiDataUpLoad KouBeiUpLoadTimeStr="+time+"错误原因:"+ex.ToString());
            }
            // Values below one minute are raised to 1; e.g. "0.5" becomes 1.
            if(min<1.0)
            {
                 min=1.0;
            }
            if (!object.Equals(null, comparedKouBeiUploadTime))
            {
                if (DateTime.Now.CompareTo(comparedKouBeiUploadTime.AddMinutes(min)) < 0)
                {
                    return;
                }
            }
            try
            {
                // The timestamp is set before the upload, so a failing upload still waits the full
                // interval.
                this.comparedKouBeiUploadTime = DateTime.Now;
                KoubeiTool tool = new KoubeiTool();
                tool.KouBeiDataUpLoad();
            }
            catch (Exception ex)
            {
                Log.WriteLog("AsynchronousOP KouBeiDataUpLoad()", ex.ToString());
            }

            
            
        }
       
        /// <summary>
        /// 提醒微信外卖订单到达时间
        /// </summary>
        private void RemindWaiMai()
        {
            //是否响声
            if (object.Equals("0", Settings.GetSystemConfig("IsRemindWeiXinWaiMaiSendTime", "0")))
            {
                return;
            }
            // The reminder is off when the system setting IsRemindWeiXinWaiMaiSendTime is "0";
            // otherwise it checks at most once a minute.
            if (!object.Equals(null, comparedWXWaiMaiTime))
            {
                if (DateTime.Now.CompareTo(comparedWXWaiMaiTime.AddMinutes(1)) < 0)
                {
                    return;
                }
            }
            try
            {
                this.comparedWXWaiMaiTime = DateTime.Now;
                //外卖准备时间5分钟
                string sql = "SELECT count(*) as c FROM OrderWaiMaiAddress WHERE HasSend = 0 AND ArriveTime > '" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "' AND  ArriveTime <= '" + DateTime.Now.AddMinutes(5).ToString("yyyy-MM-ddTHH:mm:ss") + "'";
                // Counts undelivered orders (HasSend = 0) whose ArriveTime falls in the next five
                // minutes; e.g. at 12:00:00 it matches times after 12:00:00 up to and including
                // 12:05:00.
                object obj = DataManager.Instance.ExecuteScalar(sql);
                // The history table is queried only when the current table has no match.
                if (!object.Equals(null, obj) && int.Parse(obj.ToString()) == 0)
                {
                    sql = "SELECT count(*) as c FROM HisOrderWaiMaiAddress WHERE HasSend = 0 AND ArriveTime > '" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "' AND  ArriveTime <= '" + DateTime.Now.AddMinutes(5).ToString("yyyy-MM-ddTHH:mm:ss") + "'";
                    obj = DataManager.Instance.ExecuteScalar(sql);
                }
                // One sound is played no matter how many orders match.
                if (!object.Equals(null, obj) && int.Parse(obj.ToString()) > 0)
                {
                    SoundManager.GetSoundPlayer().Sound(E_ORDER_SOUND.WEIXIN_WAIMAI);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("AsynchronousOP RemindWaiMai(): " + ex.ToString());
            }
        }

        /// <summary>
        /// 检查通知
        /// </summary>
        /// <param name="forced"></param>
        public void CheckNotice(bool forced)
        {
            // Unless forced, runs at most once an hour; forced calls skip the interval but still
            // reset it.
            if (!forced && !object.Equals(null, comparedCheckNoticeTime))
            {
                if (DateTime.Now.CompareTo(comparedCheckNoticeTime.AddHours(1)) < 0)
                {
                    return;
                }
            }
            try
            {
                this.comparedCheckNoticeTime = DateTime.Now;
                // Start of the query window; it defaults to one month back when no StartNoticeTime
                // has been stored.
                string startNoticeTime = Settings.GetLocalParamValue("StartNoticeTime", DateTime.Now.AddMonths(-1).ToString("yyyy-MM-ddTHH:mm:ss"));
                // The reply's Data is read as a count of notices since the start time, and its
                // Message as the newest notice time.
                ResponsedResult result = WebTool.GetHttp(Settings.ServerUrl + "/AjaxHandler.ashx?methodName=GetSysNoticeCountByAddTime&starttime="+startNoticeTime, true);
                if (result.Result)
                {
                    HandleResult tempResult = JsonTool.Deserialize<HandleResult>(result.Value.ToString());
                    if (tempResult.CompleteSuccess)
                    {
                        int count = 0;
                        // Data that does not parse as an integer is ignored without logging.
                        if (int.TryParse(tempResult.Data.ToString(), out count))
                        {
                            if (count > 0)
                            {
                                //下次检查起始时间点为本次检查的最大时间（如果没有，则为起始时间点）
                                Settings.SetLocalParam("StartNoticeTime", startNoticeTime);
                                //提示横幅
                                DateTime latestNoticeDate;
                                // If Message is not a date, the current time is used instead.
                                if (!DateTime.TryParse(tempResult.Message, out latestNoticeDate))
                                {
                                    latestNoticeDate = DateTime.Now;
                                }
                                // LatestNoticeTime is stored one second past the newest notice,
                                // e.g. 09:30:00 becomes 09:30:01, before the notice banner is
                                // shown.
                                Settings.SetLocalParam("LatestNoticeTime", latestNoticeDate.AddSeconds(1).ToString("yyyy-MM-ddTHH:mm:ss"));
                                DesktopInterop.ShowNotice();
                            }
                        }
                    }
                    else
                    {
                        Log.WriteLog("AsynchronousOP CheckNotice(): " + tempResult.Message);
                    }
                }
                else
                {
                    Log.WriteLog("AsynchronousOP CheckNotice(): " + result.ErrorInfo);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("AsynchronousOP CheckNotice():" + ex.ToString());
            }
        }
      

        /// <summary>
        /// 下载活动图片
        /// </summary>
        public void DownloadKXPic()
        { 
            // Only runs when useFPKeXian is enabled; after that at most once an hour, with the
            // timer reset inside GetNeedDownloadedKXPic.
            if("0".Equals(Settings.GetLocalSetting<string>("useFPKeXian", "0")))
            {
                return;
            }
            if (!object.Equals(null, comparedDownloadPicTime))
            {
                //一个小时检查一次最新图片
                if (DateTime.Now.CompareTo(comparedDownloadPicTime.AddHours(1)) < 0)
                {
                    return;
                }
            }
            try
            {
                //下载URL轮播活动的图片文件信息
                int interval;
                List<KXImageFile> needDownloadedKXPic = GetNeedDownloadedKXPic(out interval);
                // interval is the slideshow period in seconds from the server, or -1 when none was
                // given, which leaves the ini untouched.
                if (interval != -1)
                {
                    IniFile ini = IniFileHelper.GetIniFile(E_INI_FILE.LS_MENU);
                    // The ini stores the period as minutes plus seconds; e.g. Mins=2 and Second=30
                    // give 150.
                    int originInver = ini.GetIniInt("PlayPic", "Mins", 0) * 60 + ini.GetIniInt("PlayPic", "Second", 0);
                    if (originInver != interval)
                    {
                        // A new value of 150 writes Mins=2 and Second=30; Second is only written
                        // if writing Mins succeeded.
                        if (ini.WriteIniInt("PlayPic", "Mins", interval / 60))//分
                        {
                            ini.WriteIniInt("PlayPic", "Second", interval % 60);//秒
                        }
                    }
                }
                // The list holds only files missing locally; ComparedAndDownloadKXImages has
                // already deleted the stale ones.
                if (needDownloadedKXPic.Count > 0)
                {
                    string folder = Settings.ApplicationRootPath + "PlayPic";
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                    foreach (KXImageFile file in needDownloadedKXPic)
                    {
                        // Each file is downloaded on its own; DownloadKXFile logs and swallows its
                        // failures, so one bad file does not stop the rest.
                        DownloadKXFile(folder, file);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("AsynchronousOP DownloadKXPic():" + ex.ToString());
            }
        }
        /// <summary>
        /// 获取需要下载的轮播活动图片及播放间隔
        /// </summary>
        /// <param name="interval"></param>
        /// <returns></returns>
        public List<KXImageFile> GetNeedDownloadedKXPic(out int interval)
        {
            // -1 marks "no interval"; -1 and an empty list are also what any failure returns.
            interval = -1;
            List<KXImageFile> result = new List<KXImageFile>();
            try
            {
                // The timer is set before the request, so failures also wait the full hour.
                comparedDownloadPicTime = DateTime.Now;
                ResponsedResult response = WebTool.GetHttp(Settings.ServerUrl + "/AjaxHandler.ashx?methodName=GetAdPicByStoreID&storeid=" + UserManager.CurrentStoreID + "&groupid=" + UserManager.CurrentGroupID, false);
                if (response.Result)
                {
                    HandleResult<List<Dictionary<string, object>>> tempResult = JsonTool.Deserialize<HandleResult<List<Dictionary<string, object>>>>(response.Value.ToString());
                    if (tempResult.CompleteSuccess)
                    {
                        int temp;
                        // The Message field carries the interval as text; non-numeric text leaves
                        // it at -1.
                        if (!string.IsNullOrWhiteSpace(tempResult.Message.ToString()) && int.TryParse(tempResult.Message.ToString().Trim(), out temp))
                        {
                            interval = temp;
                        }
                        if (!object.Equals(null, tempResult.Data) && !string.IsNullOrWhiteSpace(tempResult.Data.ToString()))
                        {
                            List<Dictionary<string, object>> files = tempResult.Data;
                            SortedList<string, KXImageFile> newFiles = new SortedList<string, KXImageFile>();
                            foreach (var file in files)
                            {
                                KXImageFile fileTmp = new KXImageFile();
                                var dic = file as Dictionary<string, object>;
                                fileTmp.UID = dic["UID"].ToString();
                                fileTmp.DownloadUrl = Settings.ServerUrl + dic["FilePath"].ToString();
                                // The local name is Memo, an underscore and FileName; a null Memo
                                // gives a name that starts with the underscore. Names are the
                                // SortedList keys, so two entries with the same name make Add
                                // throw, and the catch below turns that into an empty result.
                                fileTmp.FileName = dic["Memo"]?.ToString() +"_"+ dic["FileName"].ToString();
                                newFiles.Add(fileTmp.FileName, fileTmp);
                            }
                            if (newFiles.Count > 0)
                            {
                                // ComparedAndDownloadKXImages prunes the folder and returns only
                                // the missing files.
                                result = ComparedAndDownloadKXImages(newFiles);
                            }
                        }
                    }
                    else
                    {
                        Log.WriteLog("AsynchronousOP GetNeedDownloadedKXPic(): " + tempResult.Message);
                    }
                }
                else
                {
                    Log.WriteLog("AsynchronousOP GetNeedDownloadedKXPic(): " + response.ErrorInfo);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("AsynchronousOP GetNeedDownloadedKXPic():" + ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// 比较并下载图片
        /// </summary>
        /// <param name="newFiles"></param>
        /// <returns></returns>
        private List<KXImageFile> ComparedAndDownloadKXImages(SortedList<string, KXImageFile> newFiles)
        {
            // The folder is created if absent, so on a first run every server file comes back as a
            // download.
            string folder = Settings.ApplicationRootPath + "PlayPic";
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            List<KXImageFile> downloadFiles = new List<KXImageFile>();
            List<System.IO.FileInfo> needDeleteFiles = new List<System.IO.FileInfo>();
            SortedList<string, System.IO.FileInfo> localFiles = new SortedList<string, System.IO.FileInfo>();
            // Any local file whose name is not in the server list is queued for deletion; matching
            // files are kept by name.
            foreach (string str in Directory.GetFiles(folder))
            {
                System.IO.FileInfo localFile = new System.IO.FileInfo(str);
                if (!newFiles.ContainsKey(localFile.Name))
                {
                    needDeleteFiles.Add(localFile);
                }
                else
                {
                    localFiles.Add(localFile.Name, localFile);
                }
            }
            // Server files with no local file of the same name are returned for download.
            foreach (var file in newFiles.Values)
            {
                if (!localFiles.ContainsKey(file.FileName))
                {
                    downloadFiles.Add(file);
                }
            }
            // Deletion failures are logged per file and stop neither the loop nor the return.
            foreach (System.IO.FileInfo file in needDeleteFiles)
            {
                try
                {
                    file.Delete();
                }
                catch (Exception ex)
                {
                    Log.WriteLog("AsynchronousOP ComparedAndDownloadKXImages():\r\n" + ex.ToString());
                }
            }
            return downloadFiles;
        }
        /// <summary>
        /// 下载指定图片到指定文件夹中
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="file"></param>
        public void DownloadKXFile(string folder, KXImageFile file)
        {
            //发出下载文件请求, 接受回应数据, 如果下载成功
        
            try
            {
                // Both paths are normalized; the target must lie inside the folder and must not be
                // the folder itself, so a FileName with ".." segments that leads outside is
                // refused before any request is made.
                string baseFolder = Path.GetFullPath(folder + "\\");
                string targetPath = Path.GetFullPath(folder + "\\" + file.FileName);
                if (!targetPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase) || targetPath.Length == baseFolder.Length)
                {
                    Log.WriteLog("下载单独图片失败：FileName" + file.FileName + " 不在目录 " + baseFolder + " 中");
                    return;
                }
                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(file.DownloadUrl);
                request.UserAgent = "Mozilla/5.0 (Windows NT 6.2; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/31.0.1650.57 Safari/537.36";
                request.Headers.Add("Accept-Encoding", "gzip");
                using (System.Net.WebResponse response = request.GetResponse())
                using (Stream resultStream = response.GetResponseStream())
                {
                // The body is read into one buffer sized from ContentLength; the loop keeps
                // reading because a single Read can return fewer bytes, and it stops early if the
                // stream ends.
                int count = (int)response.ContentLength;

                int offset = 0;

                byte[] buf = new byte[count];
                while (count > 0)
                {
                    int n = resultStream.Read(buf, offset, count);
                    if (n == 0) break;
                    count -= n;
                    offset += n;
                }
                // FileMode.Create overwrites any existing file of the same name.
                System.IO.FileStream fs = new System.IO.FileStream(targetPath, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                fs.Write(buf, 0, buf.Length);
                fs.Flush();
                fs.Close();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("下载单独图片失败：FileUrl" + file.DownloadUrl + "\r\n" + ex.ToString());
            }
        }

     

        /// <summary>
        /// 自己遍写原来财务类型统计
        /// </summary>
        public void CountCwkm()
        {
            // Checked at most once an hour, but the stored lastCwkmCountDate limits the real work
            // to once per calendar day.
            if (!object.Equals(null, comparedCountCwkmTime))
            {
                //一个小时计算一次财务科目获取统计数据
                if (DateTime.Now.CompareTo(comparedCountCwkmTime.AddHours(1)) < 0)
                {
                    return;
                }
            }

            try
            {
                DateTime now = DateTime.Now;
                comparedCountCwkmTime = now;
                // The default is a 2022 date, so the first run counts; once today's date is
                // stored, later runs return here.
                DateTime lastCountData = DateTime.Parse(Settings.GetLocalParamValue("lastCwkmCountDate", "2022-01-01"));
                DateTime todayStart = now.Date;
                if (lastCountData.CompareTo(todayStart) >= 0)
                {
                    return;
                }


                string endDate = now.ToString("yyyy-MM-ddTHH:mm:ss");     //结束时间
                string starDate = now.AddDays(-7).ToString("yyyy-MM-ddTHH:mm:ss"); //开始时间

                // Counting is skipped when there were no orders between 14 and 7 days ago; e.g. a
                // run on the 20th looks at orders from the 6th to the 13th. No date is stored in
                // that case, so the check repeats the next hour.
                string sql = "select count(*) as ordercount from HisOrderInfo o where o.AddTime < '" + starDate + "' AND o.AddTime > '" + now.AddDays(-14).ToString("yyyy-MM-ddTHH:mm:ss") + "'";
                int tempOrderCount = Convert.ToInt32(DataManager.Instance.ExecuteScalar(sql).ToString());
                if (tempOrderCount <= 0)
                {
                    return;
                }
                // Counts valid settlement rows from the last seven days that use an enabled
                // account from a fixed list of payment names, matched on the account type name or,
                // when there is no type, the account name, and whose Memo3 is longer than 20
                // characters.
                sql = "select count(*)as cwcount from HisOrderJieSuan s left join  BaseCaiWuKeMu c on s.CWKMID=c.UID left join BaseCaiWuKeMuType t on t.UID = c.CWKMTypeID  where c.IsEnable=1 and s.IsValid=1 and (IFNULL(t.Name,c.CWKMName)) in('支付宝','微支付','银联支付','京东支付','联拓富会员卡')  and LENGTH(CAST(s.Memo3 AS varchar(255)))>20 and s.AddTime>= '" + starDate + "' and s.AddTime <= '" + endDate + "'";
                object cwObj =DataManager.Instance.ExecuteScalar(sql);
                // A null scalar is stored as "0"; the date stored next marks today as done.
                Settings.SetLocalParam("selfCwkmCount", cwObj == null ? "0" : cwObj.ToString());
                Settings.SetLocalParam("lastCwkmCountDate", todayStart.ToString("yyyy-MM-dd"));
                
            }
            catch (Exception ex)
            {
                Log.WriteLog("AsynchronousOP CountCwkm():" + ex.ToString());
            }
        }

        /// <summary>
        /// 下载启动画面图片
        /// </summary>
        public void DownloadStartPic()
        { 
            //防止背景图片被刷
            string file = Directory.GetCurrentDirectory() + "\\oem\\info.ini";
            // When oem\info.ini exists in the working directory, the start image is never changed.
            if (File.Exists(file))
            {
                return;
            }
            // Otherwise it is refreshed at most once a day; the timer is reset inside
            // GetStartPicResult.
            if (!object.Equals(null, comparedDownloadStartPicTime))
            {
                if (DateTime.Now.CompareTo(comparedDownloadStartPicTime.AddDays(1)) < 0)
                {
                    return;
                }
            }
            try
            {
                string result = GetStartPicResult();
                string image = Directory.GetCurrentDirectory() + "\\image";
                if (!Directory.Exists(image))
                {
                    Directory.CreateDirectory(image);
                }
               
                
                // A non-empty result is a JSON array; only its first element supplies the image
                // path and the two colors.
                if (!"".Equals(result))
                {
                    JArray jo = JArray.Parse(result);
                    JObject jsonObject = JObject.FromObject(jo[0]);
                    string filePath = jsonObject["FilePath"].ToString();
                    string buttonColor = jsonObject["ButtonColor"].ToString();
                    string textColor = jsonObject["TextColor"].ToString();
                    Settings.SetLocalParam("StartButtonColor", buttonColor);
                    Settings.SetLocalParam("StartTextColor", textColor);
                    
                    // The image URL is BaseDataUrl plus FilePath, and the file is always saved as
                    // startBG.png.
                    DownloadStartPicFile(image, Settings.BaseDataUrl + filePath);
                }else
                {
                    // An empty result, which a failed request also produces, removes any existing
                    // startBG.png.
                    if(File.Exists(image+"\\startBG.png"))
                    {
                        File.Delete(image+"\\startBG.png");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("AsynchronousOP DownloadStratPic():" + ex.ToString());
            }
        }
        /// <summary>
        /// Returns the Data text of a successful response, or an empty string for an empty body, an
        /// unsuccessful result or any exception.
        /// </summary>
        private string GetStartPicResult()
        {
            string url = "";
            try
            {
                // The timer is set before the request, so failures still wait a day.
                comparedDownloadStartPicTime = DateTime.Now;
                ResponsedResult response = WebTool.GetHttp(Settings.BaseDataUrl + "/AjaxHandler.ashx?methodName=GetClientStartPictureURL", true);
                if (response.Result)
                {
                    if (String.IsNullOrWhiteSpace(response.Value.ToString()))
                    {
                        return "";
                    }
                    HandleResult tempResult = JsonTool.Deserialize<HandleResult>(response.Value.ToString());
                    if (tempResult.CompleteSuccess)
                    {
                        url =  tempResult.Data.ToString();
                    }
                    else
                    {
                        Log.WriteLog("AsynchronousOP GetStartPicUrl(): " + tempResult.Message);
                    }
                }
                else
                {
                    Log.WriteLog("AsynchronousOP GetStartPicUrl(): " + response.ErrorInfo);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("AsynchronousOP GetStartPicUrl():" + ex.ToString());
            }
            return  url;
        }   
    
        /// <summary>
        /// Same buffered download as DownloadKXFile but without the path check, writing to the
        /// fixed name startBG.png in folder.
        /// </summary>
        private void DownloadStartPicFile(string folder, string picUrl)
        {
            //更新启动图片
            try
            {
                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(picUrl);
                request.UserAgent = "Mozilla/5.0 (Windows NT 6.2; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/31.0.1650.57 Safari/537.36";
                request.Headers.Add("Accept-Encoding", "gzip");


                using (System.Net.WebResponse response = request.GetResponse())
                using (Stream resultStream = response.GetResponseStream())
                {
                int count = (int)response.ContentLength;

                int offset = 0;

                byte[] buf = new byte[count];
                while (count > 0)
                {
                    int n = resultStream.Read(buf, offset, count);
                    if (n == 0) break;
                    count -= n;
                    offset += n;
                }


                System.IO.FileStream fs = new System.IO.FileStream(folder + "\\startBG.png", System.IO.FileMode.Create, System.IO.FileAccess.Write);
                fs.Write(buf, 0, buf.Length);
                fs.Flush();
                fs.Close();
                }
            }
            catch (Exception ex)
            {
               

                Log.WriteLog("下载单独图片失败：FileUrl" + picUrl + "\r\n" + ex.ToString());
            }

        }


       




        #endregion
        #region 内部类
        /// <summary>
        /// One slideshow image: the server UID, the absolute download URL, and the local file name
        /// that also serves as the comparison key.
        /// </summary>
        public class KXImageFile
        {
            public string UID { get; set; }
            public string DownloadUrl { get; set; }
            public string FileName { get; set; }
        }
        
        #endregion
    }
}
