using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.IO;
using System.Threading.Tasks;
using Com.Dalvedex.Common;
using Com.Dalvedex.Service.Interface;
using Com.Dalvedex.Data;
using Com.Dalvedex.Print;
using Com.Dalvedex.Business;
using Com.Dalvedex.Business.Service.AI;
using Newtonsoft.Json.Linq;
using Com.Dalvedex.Business.API.HeSiLing;

namespace Com.Dalvedex.Service
{
	/// <summary>
	/// JavaScript交互类，用于HTML调用C#方法来处理各种业务请求
	/// </summary>
	public partial class JavaScriptInterop
	{
		/// <summary>
		/// Runs the POST on a thread-pool worker, so the script caller gets control back at once.
		/// With a callback name, the response (through ToWebResult) becomes the callback's first
		/// argument. When returnParams is not blank, its JSON-serialized form is added as a second
		/// argument. The call is then loaded as a "javascript:" URL in the new-window tab type. For
		/// example, callback "done" yields javascript:done(&lt;result&gt;,&lt;serialized
		/// params&gt;).
		/// </summary>
		public void httpPostAsync(string url, string postData, string callbackFunc, string returnParams)
		{
			ThreadPool.QueueUserWorkItem(_ =>
			{
				string callBack = "";

				if (!string.IsNullOrEmpty(callbackFunc))
				{
					if (!string.IsNullOrWhiteSpace(returnParams))
					{
						callBack = "javascript:" + callbackFunc + "(" + WebTool.PostHttp(url, postData).ToWebResult() + "," + JsonTool.Serialize(returnParams) + ")";
					}
					else
					{
						callBack = "javascript:" + callbackFunc + "(" + WebTool.PostHttp(url, postData).ToWebResult() + ")";
					}
					DesktopInterop.LoadUrlSpecialType(E_TAB_TYPE.E_TABLE_NEW_WINDOW, callBack);
				}
				else
				{
					// Without a callback the request is still sent, but its response is dropped
					// and nothing is reported back to the page.
					WebTool.PostHttp(url, postData);
				}
			});
		}

        public void setYingYeNow()
        {

        }
        /// <summary>
        /// Builds a string list from the ToString form of each element of orderIds. A null or empty
        /// array gives an empty list, which is still handed to the backup call. The result is
        /// whatever that backup-and-delete call returns.
        /// </summary>
        public virtual bool backUpBusinessData(object[] orderIds, string fileName)
        {
			var ids=new List<string>();
			if(orderIds!=null && orderIds.Length>0)
			{
				for(int i=0;i<orderIds.Length;i++)
				{
					ids.Add(orderIds[i].ToString());
				}
			}
			return DataBackupInterface.Instance.BackupAndDeleteBusinessData(ids, fileName);
        }
        /// <summary>
        /// Makes sure an image folder exists under the current directory, then copies filePath into
        /// it under the same file name. There are three early returns of true that do no copy: the
        /// file already lies in that folder, or the source is missing but a same-named file exists
        /// in image or in image\dish. Example: if C:\a\x.png is absent and image\x.png exists, the
        /// result is true.
        /// </summary>
        public bool copyFile(string filePath)
        {
            bool result = false;
            if (!Directory.Exists(Directory.GetCurrentDirectory() + @"\image\"))
            {
                Directory.CreateDirectory(Directory.GetCurrentDirectory() + @"\image\");
            }
            FileInfo file = new FileInfo(filePath);

            // FullName turns both sides into absolute paths before they are compared.
            // String.Equals is ordinal and case-sensitive, so the same folder written in a
            // different letter case does not match.
            if (file.Directory.FullName.Equals(new DirectoryInfo(Directory.GetCurrentDirectory() + @"\image").FullName))
            {
                return true;
            }
            // The !file.Exists check means an existing source never takes these shortcuts; it is
            // always copied, replacing any same-named file.
            if (File.Exists(Directory.GetCurrentDirectory() + @"\image\" + file.Name) && !file.Exists)
            {
                return true;
            }
            if (File.Exists(Directory.GetCurrentDirectory() + @"\image\dish\" + file.Name) && !file.Exists)
            {
                return true;
            }
            // A missing source with no same-named copy in either folder is reported as false.
            if (!file.Exists)
            {
                return false;
            }
            string sourceFilePath = filePath;
            string dstFilePath = Directory.GetCurrentDirectory() + @"\image\" + file.Name;
            bool overwrite = true;
            try
            {
                // With overwrite set to true, a file of the same name already in the image folder
                // is replaced rather than raising an error.
                File.Copy(sourceFilePath, dstFilePath, overwrite);
                return true;
            }
            catch (Exception e)
            {
                Log.WriteLog("JavaScriptIneterop copyFile():\r\n" + e.ToString());
            }
            // result is never set to true, so reaching this line means the copy threw and false is
            // returned after logging.
            return result;
        }


        public bool clearPrintQueue(string printID)
        {
            return Printer.ClearPrintQueue(printID);
        }

        public string queryMemberCardForGuNanDu(string cardNum, string hotelCode)
        {
            return "";
        }

        public string queryMemberMobileForGuNanDu(string mobilePhone, string hotelCode)
        {
            return "";
        }

        /// <summary>
        /// Each call starts a new dedicated thread that runs jFOperationForGND on a fresh JFOperate
        /// for the order, and returns without waiting.
        /// </summary>
        public void jFForGND(string orderID)
        {
            new Thread(new JFOperate(orderID).jFOperationForGND).Start();
        }

        /// <summary>
        /// Same as jFForGND except that JFOperate is built with the extra argument true.
        /// </summary>
        public void jFForGNDFJS(string orderID)
        {
            new Thread(new JFOperate(orderID, true).jFOperationForGND).Start();
        }
        /// <summary>
        /// On a worker thread, loads the history order and converts it to HisOrderInfo, giving up
        /// silently if that yields null. Otherwise it runs the common after-finish handling first.
        /// Next, it shows the plugin when the checked local flag is "1" and mode is not 2. Last, it
        /// starts the JF operation for info.UID when the checked system config is "1". The two flag
        /// checks are independent, so both, one or neither may fire.
        /// </summary>
        public void afterFinishOrder(string orderID,int mode)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                var info = EntityTool.ToEntity<HisOrderInfo>(QianTai.GetHisOrderInfo(orderID));
                if (object.Equals(null,info))
                {
                    return;
                }
                // 通用流程
                QianTai.HandleAfterFinishOrderInCommonUse(info);

                if (Settings.GetLocalSetting("IsUseShiFangAi", "0") == "1"&& mode!=2)
                {
                    ShiFangHandler.Instance.SetPluginVisible(true);
                }
                if (object.Equals(Settings.GetSystemConfig("IsGndMember", "0"), "1"))
                {
                    // jFForGND starts its own thread, so this worker finishes without waiting for
                    // that operation.
                    jFForGND(info.UID);
                }

            });
        }
        /// <summary>
        /// Reads the flag synchronously and, only when it equals "1", queues the mini-program
        /// notification. The try block covers the flag read and the queuing; the queued call runs
        /// later on a worker, outside this block.
        /// </summary>
        public void callNumInformMiniProgram()
        {
            try
            {
                if (object.Equals(Settings.GetSystemConfig("IsUploadCallNumInfo", "0"), "1"))
                {
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        WeiXinCallNum.InformMiniProgram();
                    });
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("callNumInformMiniProgram 错误原因:" + e.ToString());
            }
        }
        /// <summary>
        /// When the local flag is "1", a background task loads the order and sends a notice. The
        /// notice carries the order code, the table card number with every "号" removed, a channel
        /// chosen from the order, and the ready-for-pickup status. Example: TaiKaHao "12号" is sent
        /// as "12". The catch only covers starting the task, not work done inside it.
        /// </summary>
        public void afterCallNum(string orderID)
        {
            try
            {
                if (string.Equals(Settings.GetLocalSetting("IsUseHeSiLing","0"), "1"))
                {
                    Task.Factory.StartNew(() => {
                        var order = QianTai.GetHisOrderInfoEntity(orderID);
                        HeSiLing.Instance.SendNotice(order.OrderCode, order.TaiKaHao.Replace("号", ""), HeSiLing.Instance.GetChannel(order), E_PRODUCT_STATUS.制作完成请取餐);
                    });
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("afterCallNum 错误原因:" + e.ToString());
            }
        }
        /// <summary>
        /// Same flow as afterCallNum, but the notice carries the finished status instead of
        /// ready-for-pickup.
        /// </summary>
        public void afterFinishCallNum(string orderID)
        {
            try
            {
                if (string.Equals(Settings.GetLocalSetting("IsUseHeSiLing", "0"), "1"))
                {
                    Task.Factory.StartNew(() => {
                        var order = QianTai.GetHisOrderInfoEntity(orderID);
                        HeSiLing.Instance.SendNotice(order.OrderCode, order.TaiKaHao.Replace("号", ""), HeSiLing.Instance.GetChannel(order), E_PRODUCT_STATUS.已完成);
                    });
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("afterCallNum 错误原因:" + e.ToString());
            }
        }

        /// <summary>
        /// orderIDs is dynamic and is enumerated inside the background task, after this method has
        /// returned. One finished notice is sent per ID, in sequence. An exception on one ID ends
        /// the loop for the rest, and it is not caught by the surrounding try.
        /// </summary>
        public void finishAllCallNum(dynamic orderIDs)
        {
            try
            {
                if (string.Equals(Settings.GetLocalSetting("IsUseHeSiLing", "0"), "1"))
                {
                    Task.Factory.StartNew(() => {
                        foreach (var orderID in orderIDs)
                        {
                            var order = QianTai.GetHisOrderInfoEntity(orderID);
                            HeSiLing.Instance.SendNotice(order.OrderCode, order.TaiKaHao.Replace("号", ""), HeSiLing.Instance.GetChannel(order), E_PRODUCT_STATUS.已完成);
                        }
                    });
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("afterCallNum 错误原因:" + e.ToString());
            }
        }
        /// <summary>
        /// Posts the points for the order on a worker thread. On failure, errMsg is shown to the
        /// user and written to the log. The callback runs whether posting succeeded or not, with
        /// orderID passed as a double-quoted string. Example: orderID "A1" with callback "cb" loads
        /// javascript:cb("A1").
        /// </summary>
        public void postJiFenAsync(string orderID, string callback)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                string errMsg;


                if (!QianTai.PostJiFen(orderID.ToString(), out errMsg))
                {
                    DesktopInterop.ShowMessage("账单积分不成功，原因：\r\n" + errMsg);
                    Log.WriteLog("账单积分不成功，原因：\r\n" + errMsg);
                }

                if (!string.IsNullOrEmpty(callback))
                {
                    DesktopInterop.LoadUrlSpecialType(E_TAB_TYPE.E_TABLE_NEW_WINDOW, "javascript:" + callback + "(\"" + orderID + "\")");
                }
            });
        }

        public void clearConnections()
        {
            DataManager.Instance.ClearConnections();
        }

        /// <summary>
        /// The operation is built on the calling thread with the callback it will report to, and
        /// only Start runs on the thread pool.
        /// </summary>
        public void setupDataBase(string conn, string dbName, string callback)
        {
            CreateDatabaseOperation op = new CreateDatabaseOperation(conn, dbName, callback);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                op.Start();
            });

        }

        public void goLocalSettings()
        {
            // Opens the local settings page with register=1 in its query string, in the
            // local-settings tab type.
            DesktopInterop.LoadUrlSpecialType(E_TAB_TYPE.E_TABLE_LOCAL_SETTINGS, Settings.LocalPath + "/LocalSettings.html?register=1");
        }

        public virtual void changeEnglishIme()
        { }

        public virtual void changeChineseIme()
        { }

        public void closeMemberForm()
        {
            this.loadUrl("javascript:closeMemberForm()");
        }

        public virtual bool useNewOemSetting()
        {
            return false;
        }

        public string getOemSetting(string section, string key, string defaultValue)
        {
            return CommonTool.GetOemSetting(section, key, defaultValue);
        }

        public virtual string getOemInfo()
        {
            return "";
        }

        /// <summary>
        /// Uses the same handler as confirmNeedHandledWeiXinOrder, with the second argument fixed
        /// to true.
        /// </summary>
        public bool confirmWeiXinOrder(string recordID)
        {
            return WebOrderHandler.HandleToBeConfirmedOrderNow(recordID, true);
        }

        public bool confirmNeedHandledWeiXinOrder(string recordID, bool needSongDan)
        {
            return WebOrderHandler.HandleToBeConfirmedOrderNow(recordID, needSongDan);
        }

        public virtual void toggleInputProgram()
        {

        }

        public string getStoreName()
        {
            return UserManager.StoreName;
        }

        public virtual void zpSetChanged()
        {
        
        }

        public void sendJiaoHaoRecord(string recordID)
        {
            CallNumServer.SendJiaoHaoRecord(recordID);
        }

        public virtual void backUpConfig()
        {
            // Copies Config.ini from the application root into its bak subfolder.
            // ApplicationRootPath is concatenated directly, so it must end with a separator for
            // both paths to be well formed.
            FileProcessor.BackUpFileAsync(Settings.ApplicationRootPath + "Config.ini", Settings.ApplicationRootPath + "bak" + Path.DirectorySeparatorChar + "Config.ini");
        }

        public virtual void showScaleFrom()
        {
            
        }

        public virtual void showNoticeForm()
        {
        }

        /// <summary>
        /// Does nothing when the system config equals "0"; any other value lets the upload run. A
        /// JArray is round-tripped through JSON into a plain object[] before upload, and any other
        /// input is passed through unchanged. Failures are logged, not rethrown.
        /// </summary>
        public void uploadClearDesk(dynamic deskIDs)
        {
            if (object.Equals(Settings.GetSystemConfig("IsDishZhuoTaiCheck", "0"), "0"))
            {
                return;
            }
            try
            {
                if (deskIDs is JArray)
                {
                    deskIDs = JsonTool.Deserialize<object[]>(JsonTool.Serialize(deskIDs));
                }

                BusinessFacade.UploadClearedDesks(deskIDs);
            }
            catch (Exception e)
            {
                Log.WriteLog("JSInteropBase uploadClearDesk():\r\n" + e.ToString());
            }
        }

        /// <summary>
        /// Uses the same "0" gate and logging as uploadClearDesk, for a single order.
        /// </summary>
        public void uploadClearOrder(string orderID)
        {
            if (object.Equals(Settings.GetSystemConfig("IsDishZhuoTaiCheck", "0"), "0"))
            {
                return;
            }
            try
            {
                BusinessFacade.UploadClearedOrder(orderID);
            }
            catch (Exception e)
            {
                Log.WriteLog("JSInteropBase uploadClearOrder():\r\n" + e.ToString());
            }
        }

        /// <summary>
        /// Unlike the two clear uploads, this one is not gated by the config flag.
        /// </summary>
        public void uploadDeskState(string orderID)
        {
            try
            {
                BusinessFacade.UploadDeskSpecialState(orderID);
            }
            catch (Exception e)
            {
                Log.WriteLog("JSInteropBase uploadDeskState():\r\n" + e.ToString());
            }
        }
        /// <summary>
        /// Returns 0 when GetOrderNum reports failure, so callers cannot tell a failure from a real
        /// count of 0.
        /// </summary>
        public int getOrderNum()
        {
            int num;
            if (QianTai.GetOrderNum(out num))
            {
                return num;
            }
            return 0;
        }
        public string genOrderCode()
        {
            return QianTai.GenOrderCode();
        }
        public string genOrderCodeForKouBei()
        {
            return QianTai.GenOrderCodeForKouBei();
        }

        /// <summary>
        /// Playback is queued on a worker so the script call returns before the speech ends.
        /// </summary>
        public void sound(string content)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                TTSManager.Instance.Play(content, true, 1);
            });
        }

        /// <summary>
        /// Stops both the sound player and the media player, so audio from either one is silenced.
        /// </summary>
        public void stopSound()
        {
            SoundManager.GetSoundPlayer().Stop();
            SoundManager.GetMediaPlayer().Stop();
        }


        public virtual string generateFPImage(string orderid, string ordercode, string price, int groupid, int storeid)
        {
            return DanJu.GenerateFPImage(orderid, ordercode, price, groupid, storeid);
        }

        /// <summary>
        /// Reshapes the JSON dish list for label printing. Each dish becomes a copy without its
        /// "tcList", and any of the eight listed keys it lacks is added as null. Each entry of a
        /// dish's tcList goes into a separate list, linked back to its dish by OrderZhuoTaiDishID.
        /// Example: {UID:"d1", tcList:[{Name:"x"}]} gives one dish without tcList plus eight null
        /// keys, and one child {Name:"x", OrderZhuoTaiDishID:"d1"}.
        /// </summary>
        public void biaoqianMoBanPrint(string printUID, string mobanID, string orderzhuotaiid, string orderZhuoTaiDishs, bool showIsMergeSame, bool showMemberMark, bool showDishSum, bool showDishYuanPrice, string selPrintBiaoQianMode, bool showRemark, bool isbuda)
        {
            try
            {
                List<Dictionary<string, object>> orderZhuoTaiDishsList = JsonTool.Deserialize<List<Dictionary<string, object>>>(orderZhuoTaiDishs);
                List<Dictionary<string, object>> orderZhuoTaiDishsList2 = new List<Dictionary<string, object>>();
                List<Dictionary<string, object>> tcDishsList = new List<Dictionary<string, object>>();
                foreach (Dictionary<string, object> orderZhuoTaiDishsDic in orderZhuoTaiDishsList)
                {
                    Dictionary<string, object> newOrderZhuoTaiDishsDic = new Dictionary<string, object>();
                    foreach (string key in orderZhuoTaiDishsDic.Keys)
                    {
                        if (key == "tcList")
                        {
                            continue;
                        }
                        newOrderZhuoTaiDishsDic.Add(key, orderZhuoTaiDishsDic[key]);
                    }
                    // Only keys that are absent are filled in; a key that is present keeps its
                    // value, even when that value is null.
                    if (!newOrderZhuoTaiDishsDic.ContainsKey("FenTanDishPrice"))
                    {
                        newOrderZhuoTaiDishsDic.Add("FenTanDishPrice", null);
                    }
                    if (!newOrderZhuoTaiDishsDic.ContainsKey("FenTanDishPaidMoney"))
                    {
                        newOrderZhuoTaiDishsDic.Add("FenTanDishPaidMoney", null);
                    }
                    if (!newOrderZhuoTaiDishsDic.ContainsKey("ZheKouParam"))
                    {
                        newOrderZhuoTaiDishsDic.Add("ZheKouParam", null);
                    }
                    if (!newOrderZhuoTaiDishsDic.ContainsKey("ShiTeJiaParam"))
                    {
                        newOrderZhuoTaiDishsDic.Add("ShiTeJiaParam", null);
                    }
                    if (!newOrderZhuoTaiDishsDic.ContainsKey("ActivityParam"))
                    {
                        newOrderZhuoTaiDishsDic.Add("ActivityParam", null);
                    }
                    if (!newOrderZhuoTaiDishsDic.ContainsKey("ActivityTimes"))
                    {
                        newOrderZhuoTaiDishsDic.Add("ActivityTimes", null);
                    }
                    if (!newOrderZhuoTaiDishsDic.ContainsKey("ActivityMode"))
                    {
                        newOrderZhuoTaiDishsDic.Add("ActivityMode", null);
                    }
                    if (!newOrderZhuoTaiDishsDic.ContainsKey("OriginPrice"))
                    {
                        newOrderZhuoTaiDishsDic.Add("OriginPrice", null);
                    }

                    orderZhuoTaiDishsList2.Add(newOrderZhuoTaiDishsDic);
                    // A dish whose tcList is missing or null adds no child entries.
                    if (orderZhuoTaiDishsDic.ContainsKey("tcList") && !object.Equals(orderZhuoTaiDishsDic["tcList"], null))
                    {
                        // The nested value is turned back into text and parsed again into a list
                        // of dictionaries.
                        List<Dictionary<string, object>> tcList = JsonTool.Deserialize<List<Dictionary<string, object>>>(orderZhuoTaiDishsDic["tcList"].ToString());
                        foreach (Dictionary<string, object> tcDic in tcList)
                        {
                            Dictionary<string, object> newtcDic = new Dictionary<string, object>();
                            foreach (string key in tcDic.Keys)
                            {
                                newtcDic.Add(key, tcDic[key]);
                            }
                            if (!newtcDic.ContainsKey("OrderZhuoTaiDishID"))
                            {
                                // A child that already has OrderZhuoTaiDishID keeps it. Otherwise
                                // the parent must have a UID key, or the lookup throws and the
                                // whole print is abandoned through the catch below.
                                newtcDic.Add("OrderZhuoTaiDishID", orderZhuoTaiDishsDic["UID"].ToString());
                            }
                            tcDishsList.Add(newtcDic);
                        }
                    }
                }

                StringBuilder sb = new StringBuilder();
                new LabelCustomTemplatePrint().PrintBiaoQianContent(sb, printUID, mobanID, orderzhuotaiid, orderZhuoTaiDishsList2, tcDishsList, showIsMergeSame, showMemberMark, showDishSum, showDishYuanPrice, selPrintBiaoQianMode, showRemark, false);

                // The template writes into sb; when it produced no text, nothing is sent to the
                // printer.
                if (!string.IsNullOrEmpty(sb.ToString()))
                {
                    ArrayList dataList = new ArrayList();
                    dataList.Add(sb.ToString());
                    // The printer receives an ArrayList whose only element is the complete label
                    // text.
                    print(printUID, dataList);
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("biaoqianMoBanPrint 错误信息:" + e.ToString());
            }
        }
    }
}
