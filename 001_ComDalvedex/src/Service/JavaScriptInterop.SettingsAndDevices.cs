/*
 * Exposes desktop-side operations to the embedded web page through the partial JavaScriptInterop
 * class, with each public method called from script by name and returning a plain bool, string or
 * int. Most methods pass straight through to shared singletons and static helpers: Cache,
 * Settings, DataManager, DesktopInterop, the display helpers and the INI helpers. loginSuccess and
 * logOut are the lifecycle pair: login starts listeners, helper processes, pipes, timers and
 * servers, and logout stops or kills what login started. Process names are kept in
 * WindowsSettings, and LoginChangedEvent fires with true or false, so the two methods must stay in
 * step when either changes. Much of the login work runs on thread-pool threads, so it can still be
 * in progress after loginSuccess returns.
 */
using Com.Dalvedex.API.KouBei;
using Com.Dalvedex.API.ZaiHui;
using Com.Dalvedex.Business;
using Com.Dalvedex.Business.Service.AI;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Handlers;
using Com.Dalvedex.Print;
using Com.Dalvedex.Service.Interface;
using Com.Dalvedex.Service.NamePipe;
using Com.Dalvedex.Windows;
using Com.Dalvedex.Windows.Common;
using Com.Dalvedex.Windows.FrameWork.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using System.Windows.Threading;
using EntityTool = Com.Dalvedex.Common.EntityTool;

#pragma warning disable CS1591, SYSLIB0011

namespace Com.Dalvedex.Service
{
    /// <summary>
    /// Class JavaScriptInterop.
    /// </summary>
    public partial class JavaScriptInterop
    {
        /// <summary>
        /// 标签打印机是否维护
        /// </summary>
        /// <returns></returns>
        public bool labelPrinterIsMaintain()
        {
            // The answer comes entirely from Printer.ExistLabelPrinter; this method adds no logic
            // of its own.
            return Printer.ExistLabelPrinter();
        }

        /// <summary>
        /// 获取schema数据
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="condition"></param>
        /// <param name="orderStr"></param>
        /// <returns></returns>
        public string getJsonData(string tableName, string condition, string orderStr)
        {
            // The string from the Cache singleton goes back to script unchanged, so its JSON shape
            // is set by Cache.GetJsonData.
            return Cache.Instance.GetJsonData(tableName, condition, orderStr);
        }

        /// <summary>
        /// 获取特殊数据SchemaData
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="dataMember">非表名，需要在BaseDataHandler里面进行处理</param>
        /// <param name="condition"></param>
        /// <param name="orderStr"></param>
        /// <returns></returns>
        public string getJsonDataSpecial(string tableName, string dataMember, string condition, string orderStr)
        {
            // This uses the four-argument overload of Cache.GetJsonData; per the parameter note,
            // dataMember is a key handled by the data handler rather than a table name.
            return Cache.Instance.GetJsonData(tableName, dataMember, condition, orderStr);
        }

        /// <summary>
        /// 删除基础数据
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="filterCondition"></param>
        /// <returns></returns>
        public bool deleteBaseData(string tableName, string filterCondition)
        {
            // The bool returned is whatever Cache.Delete reports; filterCondition is passed on as
            // given.
            return Cache.Instance.Delete(tableName, filterCondition);
        }

        /// <summary>
        /// 接口消单操作
        /// </summary>
        /// <param name="kouBeiOrderID"></param>
        /// <param name="takeNo"></param>
        /// <param name="isPrint"></param>
        /// <returns></returns>
        public bool acceptKouBeiOrder(string kouBeiOrderID, string takeNo, bool isPrint)
        {
            return false;
        }

        /// <summary>
        /// 上传状态
        /// </summary>
        /// <param name="kouBeiOrderID"></param>
        /// <param name="state"></param>
        /// <param name="actionInfo"></param>
        /// <returns></returns>
        public bool syncKouBeiOrder(string kouBeiOrderID, string state, string actionInfo)
        {
            return false;
        }

        /// <summary>
        /// ：买家下单商家打印单据后完结订单，交易正常完成；
        /// </summary>
        /// <param name="kouBeiOrderID"></param>
        public void autoFinishOrder(string kouBeiOrderID)
        {
        }

        /// <summary>
        /// 检查口碑订单
        /// </summary>
        /// <param name="verifyOrderID"></param>
        /// <returns></returns>
        public string checkKouBeiOrder(string verifyOrderID)
        {
            return "";
        }

        /// <summary>
        /// 刷新口碑订单
        /// </summary>
        public void refreshKouBeiOrder()
        {
        }

        /// <summary>
        /// 口碑订单退款
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public bool setKouBeiOrderRefund(string orderID)
        {

            return false;
        }

        public bool songDanForKouBei(string orderID, bool isPrint)
        {
            return false;
        }
        /// <summary>
        /// DotNetBrowser检查
        /// </summary>
        /// <returns></returns>
        public bool matchDotNetBrowser()
        {
            // All three DLLs must be present. They are looked up in the process's current working
            // directory, not in Settings.ApplicationRootPath, which the other file checks below
            // use.
            return File.Exists(Directory.GetCurrentDirectory() + "\\DotNetBrowser.Chromium32.dll")
                && File.Exists(Directory.GetCurrentDirectory() + "\\DotNetBrowser.Chromium64.dll")
                && File.Exists(Directory.GetCurrentDirectory() + "\\DotNetBrowser.dll");
        }

        /// <summary>
        /// 获取系统缓存数据
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public string getLocalParamValue(string name, string defaultValue)
        {
            // Reads through Settings, which falls back to defaultValue when the name is not found.
            return Settings.GetLocalParamValue(name, defaultValue);
        }

        /// <summary>
        /// 设置本地配置信息
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool setLocalParams(string name, string value)
        {
            // The bool comes from Settings.SetLocalParam and is returned to script as is.
            return Settings.SetLocalParam(name, value);
        }

        /// <summary>
        /// 菜品上传前数据校验
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public string songDanPreOperation(string orderID)
        {
            // Starts as success with an empty message. Only the blocking case below changes
            // ResultCode, so callers treat a code of 1 as "stop before uploading".
            HandleResult result = new HandleResult(true, "");
            // The unaccepted-sub-order check runs only when the old ZaiHui integration flag is on;
            // otherwise the default success result is serialized.
            if (ZaiHuiUtil.IsUseZaiHuiOldVersion)
            {
                // Sub-orders are stored against the related ZaiHui order ID, not the local order
                // ID, so the lookup must go through this mapping first.
                string zaiHuiOrderID = ZaiHuiUtil.GetRelatedZaiHuiOrderID(orderID);
                // Counts rows for that parent whose Status equals the UNACCEPTED enum value. A
                // null ID becomes '' and single quotes are doubled inside the literal. For
                // example, two such rows give a count of 2, which is greater than 0, so ResultCode
                // becomes 1 and the message asks the user to handle them first.
                if (Convert.ToInt32(DataManager.Instance.ExecuteScalar("SELECT count() FROM ThirdChildOrderRecords WHERE ParentOrderID = '" + (zaiHuiOrderID ?? "").Replace("'", "''") + "' AND Status = " + ((int)E_THIRD_CHILD_ORDER_STATUS.UNACCEPTED).ToString())) > 0)
                {
                    result.ResultCode = 1;
                    result.Message = "您还有未接单的小程序账单,请先处理。";
                }
            }
            // Returned as JSON text so script can read ResultCode and Message from one string.
            return JsonTool.Serialize(result);
        }

        /// <summary>
        /// 订单上传成功后需要执行的操作
        /// 这个方法最先运行，再运行OrderManager.afterCashOrderSuccess
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="batchNo"></param>
        /// <returns></returns>
        public bool songDanPostOperation(string orderID, string batchNo)
        {
            // Per the summary, this must run before OrderManager.afterCashOrderSuccess. The method
            // returns true whenever the facade call returns; an exception from the facade is not
            // caught here.
            BusinessFacade.SongDanPostOperation(orderID, batchNo);
            return true;
        }

        /// <summary>
        /// 批量插入数据
        /// </summary>
        /// <param name="JsonDatas">
        /// [{"entity":"BaseDish", "id":id, "data1":{"Name":"123"},"data2":{"Name":"123"}},
        /// {"entity":"BaseDish", "id":name, "data1":{"Name":"123"},"data2":{"Name":"123"}},
        /// {"entity":"OrderUidRecord", "isis":false, "data1":{"Name":"123"},"data2":{"Name":"123"}}];
        ///id:取值(CashierRecord|OrderUidRecord|SYSGUID)
        /// </param>
        /// <returns></returns>
        public bool insertEntities(dynamic JsonDatas)
        {
            // Because the parameter is dynamic, script may pass either JSON text or an
            // already-built object. Text is first deserialized to object[]; anything else goes to
            // DataManager unchanged, and the overload is picked at run time.
            if (JsonDatas is string) return DataManager.Instance.insertEntities(JsonTool.Deserialize<object[]>(JsonDatas));
            else return DataManager.Instance.insertEntities(JsonDatas);
        }

        /// <summary>
        /// 插入多个数据到数据库
        /// </summary>
        /// <param name="JsonDatas">[{"Operation":"Insert","Data":{"Name":"123"},"KeyField":"Name"}]</param>
        /// <returns></returns>
        public bool insertEntitiesAnother(string JsonDatas)
        {
            // Stays null when the input is null or empty, so DataManager.insertEntities decides
            // what an empty request means.
            object[] EntityDatas = null;
            if (!string.IsNullOrEmpty(JsonDatas))
            {
                EntityDatas = JsonTool.Deserialize<object[]>(JsonDatas);
            }
            return DataManager.Instance.insertEntities(EntityDatas);
        }

        /// <summary>
        /// 自动增加服务费
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public bool autoAddServiceFee(string orderID)
        {
            string message;
            // The failure reason arrives through the out parameter and is used for both the dialog
            // and the log.
            if (QianTai.AutoAddServiceFee(orderID, out message))
            {
                return true;
            }
            else
            {
                // The user sees the reason before the log is written, and the method then reports
                // false to script.
                showErrorMsg("计算服务费失败，原因：\r\n" + message);
                Log.WriteLog("JavaScriptInterop AutoAddServiceFee():" + message);
                return false;
            }
        }

        /// <summary>
        /// 获取所有DB信息
        /// </summary>
        /// <param name="strConn"></param>
        /// <returns></returns>
        public string getAllDB(string strConn)
        {
            // The connection string is passed unchanged to DataManager.GetAllDB, and the result is
            // serialized to JSON for script.
            return JsonTool.Serialize(DataManager.GetAllDB(strConn));
        }

        /// <summary>
        /// 获取计时卡数据
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public string getTimeCardIdea(string content)
        {
            try
            {
                // Any exception from the lookup or from serialization is logged with its full
                // text, and the method then returns an empty string. Script must therefore treat
                // "" as failure, not as empty JSON.
                return JsonTool.Serialize(GetTimeCard(content));
            }
            catch (Exception ex)
            {
                Log.WriteLog("JavaScriptop GetTimeCard():\r\n" + ex.ToString());
                return "";
            }

        }

        /// <summary>
        /// 根据计时卡使用计时卡
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public string useTimeCard(string content)
        {
            try
            {
                // Same error contract as getTimeCardIdea: an exception gives "" and a log entry.
                return JsonTool.Serialize(Business.API.UseTimeCard.TimeCardByUsed(content));
            }
            catch (Exception ex)
            {
                // The log tag here is the same text used in getTimeCardIdea, so the stack trace is
                // what tells the two apart in the log.
                Log.WriteLog("JavaScriptop GetTimeCard():\r\n" + ex.ToString());
                return "";
            }
        }

       

        /// <summary>
        /// 未使用
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool setSystemConfig(string name, string value)
        {
            // UpdateBaseData is flagged only when Settings reports success, so a failed write does
            // not trigger a base-data refresh.
            var result = Settings.SetSystemConfig(name, value);
            if (result) UpdateBaseData.SetDataChanged();
            return result;
        }

        /// <summary>
        /// 未使用
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool removeSystemConfig(string name)
        {
            // The database row is deleted first. The cached setting is removed and the
            // data-changed flag is set only after the DELETE succeeds. When the DELETE fails, the
            // cache is left untouched and false is returned.
            var strSql = "DELETE FROM BaseSystemConfig WHERE SystemConfigName = '" + (name ?? "").Replace("'", "''") + "'";
            if (DataManager.Instance.ExecuteNonQuery(strSql))
            {
                UpdateBaseData.SetDataChanged();
                return Settings.RemoveSystemConfig(name);
            }
            else
            {
                return false;
            }
        }

       

        /// <summary>
        /// 调用发送优惠券方法及时发送优惠券
        /// </summary>
        public void sendCouponImmediately()
        {
            // Queued on the thread pool so the script call returns at once instead of waiting for
            // the coupon send.
            ThreadPool.QueueUserWorkItem(o =>
           {
               AsynchronousOP.getInstance.SendCouponImmediately();
           });
        }

        /// <summary>
        /// 添加选项卡
        /// </summary>
        /// <param name="tabType"></param>
        /// <param name="text"></param>
        /// <param name="url"></param>
        public void addTab(int tabType, string text, string url)
        {
            // Only the DAO_QUAN_DING_DAN tab type gets an extra log line; every type, this one
            // included, is then opened by DesktopInterop.AddTab.
            if (tabType == (int)E_TAB_TYPE.DAO_QUAN_DING_DAN)
            {
                Log.WriteLog("JavaScriptop addTab():打开外卖模块");
            }
            DesktopInterop.AddTab(tabType, text, url);
        }

       
        public void addMemberOperationTab(string url, string cardNo)
        {
            // The first call opens the member tab at url. Later calls reuse the existing tab: they
            // run qianTaiOpen with the card number inside it and ignore url.
            if (!DesktopInterop.HasAddTab(E_TAB_TYPE.MEMBER_OPERATION))
            {
                DesktopInterop.AddTab((int)E_TAB_TYPE.MEMBER_OPERATION, "会员卡操作", url);
            }
            else
            {
                // cardNo is inserted inside a single-quoted JavaScript string literal exactly as
                // received.
                DesktopInterop.LoadUrlSpecialType(E_TAB_TYPE.MEMBER_OPERATION, "javascript:qianTaiOpen('" + cardNo + "')");
                // switchTab has an empty virtual body in this class, so the switch itself depends
                // on an override.
                switchTab((int)E_TAB_TYPE.MEMBER_OPERATION);
            }
        }

        /// <summary>
        /// 关闭所有选项卡
        /// </summary>
        public void closeAllTab()
        {
            DesktopInterop.CloseAllTab();
        }

        /// <summary>
        /// 关闭指定选项卡
        /// </summary>
        /// <param name="tabType"></param>
        public void closeTab(int tabType)
        {
            DesktopInterop.CloseTab(tabType);
        }

        /// <summary>
        /// 转换选项卡
        /// </summary>
        /// <param name="tabType"></param>
        public virtual void switchTab(int tabType)
        {
        }

        /// <summary>
        /// 发送金额到客显
        /// </summary>
        /// <param name="money"></param>
        /// <param name="indicator"></param>
        public void showMoneyAndIndicator(string money, int indicator)
        {
            // The int from script is cast straight to E_INDICATOR with no range check, so a number
            // outside the enum is passed on as is.
            KeXian.ShowMoneyAndIncicator(money, (E_INDICATOR)indicator);
        }

        /// <summary>
        /// 客显显示金额
        /// </summary>
        /// <param name="money"></param>
        public void showMoneyToKeXian(string money)
        {
            KeXian.ShowMoney(money);
        }

        /// <summary>
        /// 清空客显
        /// </summary>
        public void clearKeXian()
        {
            KeXian.Clear();
        }

        /// <summary>
        /// 客显复屏
        /// </summary>
        public void showKXFPDish(string orderId)
        {
            KeXianFuPing.ShowKXFPDish(orderId);
        }

        /// <summary>
        /// 清空客显复屏
        /// </summary>
        public void clearKXFP()
        {
            KeXianFuPing.Clear();
        }

        /// <summary>
        /// Url解码
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public string decodeUrl(string val)
        {
            return WebTool.UrlDecode(val);
        }

        /// <summary>
        /// 获取主机类型
        /// 未使用
        /// </summary>
        /// <returns></returns>
        public int getHostType()
        {
            // Always reports NORMAL, whatever the machine or its settings.
            return (int)E_HOST_TYPE.NORMAL;
        }

        /// <summary>
        /// 锁定监听
        /// </summary>
        private void lockWeiXinListener()
        {
            // A GET request carrying the local SerialNum setting plus the current store and group
            // IDs; the response is discarded.
            WebTool.TryGetHttpResult<string>(Settings.ServerUrl + "/AjaxHandler.ashx?methodName=LockWeiXinListener&serialNum=" + Settings.GetLocalSetting<string>("SerialNum", "") + "&storeID=" + UserManager.CurrentStoreID + "&groupID=" + UserManager.CurrentGroupID);
        }

        /// <summary>
        /// 登录界面登录成功登录系统后执行的接口
        /// </summary>
        /// <param name="jsonUser"></param>
        public void loginSuccess(string jsonUser, bool isOnLine)
        {
            // The recharge card number is reset first, so nothing from a previous session carries
            // over into this login.
            CardNumForRecharge = "";
            // System data is loaded before any of the setting reads below, which depend on it.
            UpdateBaseData.InitSystemData();
            // Records the login mode as "0" for online and "1" for offline.
            Settings.SetLocalSettings<string>("LoginMode", isOnLine ? "0" : "1");
            Log.WriteLog("【" + UserManager.CurrentUserName + "】" + (isOnLine ? "在线登录" : "离线登录"));
            MessageListenerFactory.InitMessageHandler();
            // Store info is fetched only when online. Offline, it is null, and the whole WeiXin
            // lock/unlock block is skipped.
            var storeInfo = isOnLine ? BaseDataHandler.Instance.GetSysStoreInfo() : null;
            if (storeInfo != null)
            {
                var storeID = storeInfo.UID;
                var groupID = storeInfo.GroupID;
                // The listener is started only when runmode is not "2" and useweixin is "1"; in
                // every other case the else branch unlocks instead.
                if (!string.Equals(Settings.GetLocalSetting<string>("runmode", ""), "2") && Settings.GetLocalSetting<string>("useweixin", "0").Equals("1"))
                {
                    // Runs on a pool thread because it makes a server round trip for the
                    // BindingWeiXinListener config.
                    ThreadPool.QueueUserWorkItem(o =>
                    {
                        //如果已配置监听微信的客户端(且不是自己)则不去开启微信监听
                        var result = Settings.GetSystemConfigOnline(UserManager.CurrentStoreID, UserManager.CurrentGroupID, "BindingWeiXinListener");
                        // If the online config request fails, neither the lock nor the start
                        // happens, and useweixin is left unchanged.
                        if (result.CompleteSuccess)
                        {
                            var cur = result.Data.ToString();
                            // If another serial is recorded, for example a stored "A" while this
                            // client's SerialNum is "B", useweixin is turned off locally and the
                            // method stops. An empty value, or a value equal to this client's
                            // serial, lets it continue to lock and start.
                            if (!string.IsNullOrEmpty(cur) && !string.Equals(cur, Settings.GetLocalSetting<string>("SerialNum", "")))
                            {
                                Settings.SetLocalSettings<string>("useweixin", "0");
                                Log.WriteLog("已被其它客户端锁定，无法开启接收服务器消息");
                                return;
                            }
                            //锁定微信监听客户端信息(锁定前会检查是否已被别的客户端锁定)
                            OperationHandler.Instance.LockWeiXinListener(storeID, groupID);
                            // WeiXin is started only after the lock call, which keeps the order
                            // from the comment above: check, lock, then start.
                            WeiXinManager.StartWeiXin();
                        }

                    });
                }
                else
                {
                    // Uses the store and group IDs read from storeInfo, not the UserManager values
                    // used in the branch above.
                    System.Threading.ThreadPool.QueueUserWorkItem(o =>
                    {
                        Handlers.OperationHandler.Instance.UnlockWeiXinListener(storeID, groupID);
                    });
                }
            }
            /*请求队列：每次上传完成后补发排队的请求（包括以前登录时排下的）*/
            RequestQueue.GetInstance.Init();
            /*只要是登录账号就调用一次时间事件*/
            TimerEvent.Instance.StartFlushTimer();

            // This try covers only the two helper-process launches. A failure there logs only the
            // exception message, and the rest of the login continues.
            try
            {
                /* 开启客显服务 */
                if (Settings.GetLocalSetting<string>("useFPKeXian",
                    Settings.GetLocalSetting<string>("usekexian", "0").Equals("1") &&
                    Settings.GetLocalSetting<string>("kxAuto", "0").Equals("1")
                    ? "1" : "0").Equals("1"))
                {
                    // Reached when useFPKeXian is "1". If useFPKeXian is not set, its default is
                    // "1" only when usekexian and kxAuto are both "1"; for example, usekexian=1
                    // and kxAuto=0 gives a default of "0", and nothing is launched.
                    var process = WindowsCommon.StartProcess(Settings.ApplicationRootPath + "FastExt.exe");
                    if (!object.Equals(null, process))
                    {
                        // The process name is stored so that logOut can kill this process by name.
                        WindowsSettings.KXProcessName = process.ProcessName;
                    }
                }

                /*开启叫号服务*/
                if (string.Equals(Settings.GetLocalSetting<string>("useelectronicbalance", "0"), "1") &&
                    string.Equals(Settings.GetLocalSetting<string>("weightAuto", "0"), "3"))
                {
                    // Launched only when useelectronicbalance is "1" and weightAuto is "3". The
                    // name is kept for logOut in the same way as the process above.
                    var process = WindowsCommon.StartProcess(Settings.ApplicationRootPath + "CallNumber.exe");
                    if (!object.Equals(null, process))
                    {
                        WindowsSettings.CallNumProcessName = process.ProcessName;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("JavaScriptInterop loginSuccess:KX" + ex.Message);
            }

            // Resuming printer data is skipped once the facade reports it has already been done;
            // otherwise it runs in the background.
            if (BusinessFacade.HasResumePrinterData == false)
            {
                System.Threading.ThreadPool.QueueUserWorkItem(o =>
                {
                    BusinessFacade.ResumePrinterData();
                });
            }

            // Clears the display, unlocks business state and pushes the user info in this fixed
            // order, before the group and store IDs are stored as Base64 text.
            clearKeXian();
            unLockYingYe();
            setLoginInfoInterface(jsonUser);
            Settings.SetLocalSettings<string>("groupid", EncryptorManager.EncodeBase64(UserManager.CurrentGroupID.ToString()));
            Settings.SetLocalSettings<string>("storeid", EncryptorManager.EncodeBase64(UserManager.CurrentStoreID.ToString()));

            //如果是快餐模式且开启了自动注销，则开启自动注销的时钟
            if (string.Equals(Settings.GetLocalSetting<string>("runmode", ""), "2") &&
                string.Equals(Settings.GetSystemConfig("IfAutoLogout", "0"), "1"))
            {
                // The shared CheckUsedManager gets CheckUsedManager_TimeToFinishedEvent as its
                // event and is then started.
                var checkUseManager = CheckUsedManager.GetInstance();
                checkUseManager.SetEvent(new EventHandler(CheckUsedManager_TimeToFinishedEvent));
                checkUseManager.Start();
            }

            callNumInformMiniProgram();

            if (string.Equals(Settings.GetSystemConfig("IsUseNewTimeFeeMode", "0"), "1"))
            {
                // Each TimeFee status change is forwarded to the ZHUO_TAI_DIAN_CAI tab as a
                // timeFeeStatusChanged call. The status goes as an int, and the order and table
                // IDs go as quoted strings. logOut clears these handlers.
                NamePipe.TimeFee.SetStatusChangedEvent((status, orderID, zhuoTaiID) =>
                {
                    DesktopInterop.LoadUrlSpecialType(E_TAB_TYPE.ZHUO_TAI_DIAN_CAI, "javascript:timeFeeStatusChanged(" + (int)status + ",'" + orderID + "','" + zhuoTaiID + "')");
                });
                // The handler is registered before the pipe client starts, so no status event
                // arrives without a listener.
                NamePipeClient.GetInstance(E_NAME_PIPE_TYPE.TimeFee).Start("");
            }

            // Subscribers get true here and false from logOut.
            if (!object.Equals(null, LoginChangedEvent))
            {
                LoginChangedEvent.Invoke(true);
            }

            // Everything from here on runs on a pool thread, so loginSuccess returns before these
            // steps finish and they run in the order written.
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
               {
                   try
                   {
                       // A start failure is reported to the user only; the remaining steps in this
                       // block still run.
                       CallNumServer.Start();
                   }
                   catch
                   {
                       showErrorMsg("开启叫号服务器失败，请检查端口号是否被占用，重新设置后，重新登录用户，可重新连接叫号服务器。");
                   }

                   //全餐上传桌台状态
                   if (UploadDeskState.NeedUpload)
                   {
                       UploadDeskState.Init();
                   }

                   // Loads the HuaDan parameters from settings as part of the background login
                   // work.
                   Settings.InitHuaDanParam();

                   /*转移多餐市的已超时的估清菜品*/
                   QianTai.TransferTimeOutGuQingDish();

                   // Runs on every login. Rows whose SpecsUID is null or empty are skipped because
                   // of the IFNULL, and only rows pointing at a dictionary entry whose DicType is
                   // not 9 are cleared.
                   DataManager.Instance.ExecuteNonQuery("Update BaseDish set SpecsUID = '',SpecsName = ''  WHERE " +
                        " IFNULL(SpecsUID,'') <> '' AND SpecsUID IN (select UID  from  BaseDictionary  where  DicType <> 9)"); //把规格已经删除的菜品规格id置空, 把大中类属性未删除的菜品规格id置空
                   // The stored finish time plus one second. For example, a stored 10:00:00
                   // becomes 10:00:01, so the next update starts just after the last one finished.
                   UpdateBaseData.UpdateDataFinishTime =
                        DateTime.Parse(
                            Settings.GetLocalParamValue("UpdateDataFinishTime", "2001-01-01 00:00:00")
                                .ToString()).AddSeconds(1);

                   if (string.Equals(Settings.GetSystemConfig("IsSearchMemberWithCamera", "0"), "1"))
                   {
                       // The camera pipe client is started only when the IsSearchMemberWithCamera
                       // config is "1".
                       NamePipeClient.GetInstance(E_NAME_PIPE_TYPE.CameraAPI).Start("");
                   }
                   // Started on every login; logOut pauses it rather than stopping it.
                   NamedPipeServer.Start();

                   if (Settings.GetSystemConfig("IsEnableZfbDeviceToPay", "0") == "1")
                   {
                       // A second, nested work item, so the payment device setup does not delay
                       // the steps after it.
                       ThreadPool.QueueUserWorkItem((t) =>
                       {
                           Com.Dalvedex.Windows.AliPay.MeMeAliApi.Init();
                       });
                   }

                   if (Settings.GetLocalSetting<string>("IsUseShiFangAi", "0") == "1")
                   {
                       // Started only when the local IsUseShiFangAi setting is "1", while logOut
                       // calls Stop unconditionally.
                       ShiFangHandler.Instance.Start();
                   }

                   backUpConfig();

                   if (string.Equals(Settings.GetLocalSetting<string>("IsUseShuTuo", "0"), "1"))
                   {
                       UDPTool.Instance.SetDevSendEvent((connectBool, msg) =>
                       {
                           if (connectBool)
                           {
                               if (!object.Equals(null, msg))
                               {
                                   var ip = msg.HttpServerIp;
                                   var port = msg.HttpServerPort;
                                   Dalvedex.Common.Settings.SetLocalSettings<string>("ShuTuoAddr", "http://" + ip + ":" + port);
                                   ThreadPool.QueueUserWorkItem(e =>
                                   {
                                       Business.API.ShuTuoAssembler.Instance.HttpMenu();
                                   });
                               }
                           }
                       });
                       // The UDP tool starts after its callback is set; logOut stops it.
                       UDPTool.Instance.Start();
                   }

                   // The steps below need the server, so they are skipped entirely on offline
                   // login.
                   if ((isOnLine))
                   {
                       //检查是否有新的公告
                       AsynchronousOP.getInstance.CheckNotice(true);
                       //处理客户端消息
                       new UploadClass().UploadClientInfo();
                       LocalClientInfo.RecordClientLoginInfo();

                       try
                       {
                           // Reset to empty first. The value is filled only when usejiaohao is "1"
                           // and the server call succeeds, so any failure leaves it empty rather
                           // than stale.
                           Com.Dalvedex.Common.Settings.SetLocalParam("IsEnableMobileCallNumber", "");
                           if (Settings.GetLocalSetting<string>("usejiaohao", "0").Equals("1"))
                           {
                               //read back wether useWeiXin
                               ResponsedResult retResult = WebTool.GetHttp(Settings.ServerUrl + "/AjaxHandler.ashx?methodName=GetWeiXinStatus");
                               // A failed HTTP result leaves the parameter empty. A successful one
                               // is parsed as HandleResult, and its Data is stored as text.
                               if (retResult.Result)
                               {
                                   HandleResult result = JsonConvert.DeserializeObject<HandleResult>(retResult.Value.ToString());
                                   Settings.SetLocalParam("IsEnableMobileCallNumber", result.Data.ToString());
                               }
                           }

                           /*删除手机扫码叫号，已完成或者取消或者已过期的叫号数据*/
                           MobileCallNumberInterface.DeleteCallNumberData();
                       }
                       catch (Exception ex)
                       {
                           // Any exception in the call-number block is logged with full detail and
                           // does not stop the sign-in step below.
                           Log.WriteLog("loginSuccess 手机叫号,获取是否通知微信失败,失败原因:" + ex.ToString());
                       }

                       try
                       {
                           //微生活登录签到
                           if (Settings.GetSystemConfig("IsUseWelcrm", "0").Equals("1"))
                           {
                               // Sign-in runs only when IsUseWelcrm is "1". A failure is both
                               // logged and shown to the user.
                               Business.API.Welcrm.WelcrmManager.Instance.welcrmSignin();
                           }
                       }
                       catch (Exception ex)
                       {
                           Log.WriteLog("loginSuccess 微生活收银员账号登陆签到失败,失败原因:" + ex.ToString());
                           showErrorMsg("微生活收银员账号登陆签到失败!");
                       }
                   }
               });
        }

      
        /// <summary>
        /// 登出
        /// </summary>
        public virtual void logOut(string userUID)
        {
            // The user is logged out first, then listeners, helper processes and servers are torn
            // down in reverse of what loginSuccess set up.
            UserManager.LogOut();
            Log.WriteLog("退出登录停止接收消息");
            WeiXinManager.StopWeiXin();
            // Kills by the names saved at login. This applies to both helper processes, whichever
            // of them was actually launched.
            WindowsCommon.KillProcess(WindowsSettings.KXProcessName);
            WindowsCommon.KillProcess(WindowsSettings.CallNumProcessName);
            
            // The pipe clients' own process names are used for the camera and TimeFee helpers.
            WindowsCommon.KillProcess(NamePipeClient.GetInstance(E_NAME_PIPE_TYPE.CameraAPI).ProcessName);
            WindowsCommon.KillProcess(NamePipeClient.GetInstance(E_NAME_PIPE_TYPE.TimeFee).ProcessName);
            // The named-pipe server is paused here, while loginSuccess calls Start on it again.
            NamedPipeServer.Pause();
            CallNumServer.Stop();
            //停止语音提示
            System.Threading.ThreadPool.QueueUserWorkItem(p =>
                {
                    // Stopping audio is queued on the thread pool so logout does not wait for
                    // playback to end.
                    AudioPlayerQueue.Instance.StopPlaying();
                });
            //记录退出记录
            LocalClientInfo.RecordClientLogoutInfo();
            /*退出账号就注销时间事件*/
            TimerEvent.Instance.StopFlushTimer();

            // Removes the status handlers registered at login, so no calls reach the tab after
            // logout.
            NamePipe.TimeFee.ClearAllEvent();

            // Stop is called whether or not ShiFang was started at login.
            ShiFangHandler.Instance.Stop();

            // Mirrors the true notification from loginSuccess.
            if (!object.Equals(null, LoginChangedEvent))
            {
                LoginChangedEvent.Invoke(false);
            }

            // Stops the UDP tool last, after subscribers have been told of the logout.
            UDPTool.Instance.Stop();
        }

       

        /// <summary>
        /// 更改当前用户时清除缓存数据
        /// </summary>
        public void localSettingChanged()
        {
            // Compares the current store ID with the cached SysStoreInfo entity. On a mismatch,
            // both IDs are zeroed and the listed configs are refreshed; with no cached entity,
            // both IDs are zeroed with no refresh; if they match, nothing changes.
            int storeID = UserManager.CurrentStoreID;
            int groupID = UserManager.CurrentGroupID;
            var entity = Common.EntityTool.GetEntityUseCache<SysStoreInfo>("", "", "");

            if (!object.Equals(null, entity))
            {
                if (storeID != entity.UID)
                {
                    UserManager.CurrentStoreID = 0;
                    UserManager.CurrentGroupID = 0;
                    Task.Run(() =>
                    {
                        // The names are sent as one comma-separated string on a background task,
                        // so the caller does not wait for the server.
                        DataTool.UpdateSystemConfigsFromServer(
                        "BindingWeiXinListener,IsHideStoreModulesForModuleControl,IsUpdateBaseDataByIncreament,IfPCNeedAuth,MessageListenerParams,WebOrderQueryInterval,WebTestSpeedThreshold,MqttListenerMode,IsEnableZfbDeviceToPay,IsUseGuQingNewForWeiXin");
                    });
                }
            }
            else
            {
                UserManager.CurrentStoreID = 0;
                UserManager.CurrentGroupID = 0;
            }
        }
        #region 硬件

        /// <summary>
        /// 读取cvr身份证
        /// </summary>
        /// <returns></returns>
        public virtual string readCVRCard()
        {
            return "";
        }

        /// <summary>
        /// 根据会员卡收银软件的桌卡模式直接读取桌卡操作
        /// </summary>
        /// <param name="baud"></param>
        /// <param name="sec"></param>
        /// <returns></returns>
        public virtual string readDeskCard(string baud, int sec)
        {
            return "1";
        }

        /// <summary>
        /// 根据会员卡收银软件的桌卡模式直接写桌卡操作
        /// </summary>
        /// <param name="writestr"></param>
        /// <param name="baud"></param>
        /// <param name="sec"></param>
        /// <returns></returns>
        public virtual int writeDeskCard(string writestr, string baud, int sec)
        {
            return 1;
        }

        /// <summary>
        /// 会员卡读取卡号方法
        /// isBeep: 是否发出声音
        /// </summary>
        /// <param name="baud"></param>
        /// <returns></returns>
        public virtual string readM1CardRelatedBeep(string baud, bool isBeep)
        {
            return "1";
        }

        /// <summary>
        /// 会员卡读取物理卡号方法
        /// </summary>
        /// <param name="baud"></param>
        /// <returns></returns>
        public virtual string readM1PhysicalCardNo(string baud)
        {
            return "";
        }

        /// <summary>
        /// 根据会员卡收银软件的会员卡写卡服务进行写卡操作
        /// </summary>
        /// <param name="writestr"></param>
        /// <param name="baud"></param>
        /// <returns></returns>
        public virtual int writeM1Card(string writestr, string baud)
        {
            return 1;
        }

        /// <summary>
        /// 读取授权卡
        /// </summary>
        /// <param name="baud"></param>
        /// <returns></returns>
        public virtual string readShouQuanCard(string baud)
        {
            return "";
        }

        /// <summary>
        /// 写入授权卡
        /// </summary>
        /// <param name="writestr"></param>
        /// <param name="baud"></param>
        /// <returns></returns>
        public virtual string writeShouQuanCard(string writestr, string baud)
        {
            return "";
        }
        #endregion
        /// <summary>
        /// 前台客户端重新启动
        /// </summary>
        public virtual void restart()
        {
        }

        /// <summary>
        /// 保存文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="Content"></param>
        public virtual void saveFile(string fileName, string Content)
        {
        }

        /// <summary>
        /// 开始读取重量
        /// </summary>
        public virtual void startGetWeight()
        {
        }

        /// <summary>
        /// 停止读取重量
        /// </summary>
        public virtual void stopGetWeight()
        {
        }

        /// <summary>
        /// 写客显菜品文件
        /// </summary>
        /// <param name="orderID"></param>
        public virtual void writeKXDishFile(string orderID)
        {
        }

        /// <summary>
        /// 写客显结算文件
        /// </summary>
        /// <param name="orderID"></param>
        public virtual void writeKXJieSuanFile(string orderID)
        {
        }

        /// <summary>
        /// 写带二维码的客显结算文件
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="qrcode"></param>
        public virtual void writeKXJieSuanFileWithQR(string orderID, string qrcode)
        {
        }

        /// <summary>
        /// 写操作日志
        /// </summary>
        /// <param name="message"></param>
        public virtual void writeOpLog(string message)
        {
        }

        /// <summary>
        /// 返回关于界面详情
        /// </summary>
        /// <returns></returns>
        public string getVersionDetail()
        {
            // Read as GB18030 text; a missing file yields an empty string rather than an error.
            String url = Settings.ApplicationRootPath + "about.txt";
            if (File.Exists(url))
            {
                return File.ReadAllText(url, Encoding.GetEncoding("GB18030"));
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 获取本地版本号
        /// </summary>
        public string getLocalVersion()
        {
            string iniPath = Settings.ApplicationRootPath + "version.ini";
            if (File.Exists(iniPath))
            {
                // Returns the whole file content, including any trailing whitespace; a missing
                // file gives "".
                return File.ReadAllText(iniPath);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 系统重启
        /// </summary>
        public void restartSystem()
        {
        }

        /// <summary>
        /// 系统设置为DPI感知
        /// </summary>
        public void setProcessDPIAware()
        {
        }

        /// <summary>
        /// 读取设置 INI 文件配置（settings.ini）
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public string getSettingsINI(string section, string key, string defaultValue)
        {
            // defaultValue is returned when the section or key is not found in the settings INI.
            return IniFileHelper.GetIniFile(E_INI_FILE.SETTING).GetIniString(section, key, defaultValue);
        }
        /// <summary>
        /// 写入设置 INI 文件 （settings.ini）
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="defaultValue"></param>
        public void writeSettingsINI(string section, string key, string value, string defaultValue)
        {
            // A value that is blank after Trim is replaced by defaultValue, so "  " writes
            // defaultValue; any other value is written untrimmed.
            IniFileHelper.GetIniFile(E_INI_FILE.SETTING).WriteIniString(section, key, string.IsNullOrWhiteSpace(value.Trim()) ? defaultValue : value);
        }

        /// <summary>
        /// 写客显配置文件 （keXian.ini）
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void writeKeXianSettingsINI(string section, string key, string value)
        {
            // Unlike writeSettingsINI, the value is written as given, with no default
            // substitution.
            IniFileHelper.GetIniFile(E_INI_FILE.KEXIAN).WriteIniString(section, key, value);
        }

        /// <summary>
        /// 打开文件选择窗体
        /// </summary>
        public virtual void openFileDialog()
        {
        }
    }
}

#pragma warning restore CS1591, SYSLIB0011
