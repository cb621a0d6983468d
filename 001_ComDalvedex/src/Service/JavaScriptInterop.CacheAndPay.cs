/*
 * Exposes a flat set of methods that page script calls for database checks, custom-button
 * settings, printing, discounts, caching and payments, and each method hands its arguments to
 * business classes such as DataManager, PrintMethod, QianTai, WebTool and Cache. Most results go
 * back as JSON text built with JsonTool.Serialize, or as an empty string when an exception was
 * caught and logged. Several methods queue their work on the thread pool and return at once. Of
 * these, mobilePay is the only one that reports back, and it does so by loading a javascript: URL
 * or by showing an error. Shared state lives in the DataManager.Instance database singleton, the
 * settings store and the Cache, so these calls affect whatever else in the program uses them.
 */
using Com.Dalvedex.API.ZaiHui;
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Print;
using Com.Dalvedex.Print.Templete;
using Com.Dalvedex.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Management;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Web;

namespace Com.Dalvedex.Service
{
    public partial class JavaScriptInterop
    {
        /// <summary>
        /// 测试数据库是否连接
        /// </summary>
        public void testConnectToDb()
        {
            // Returns nothing, so any outcome of the connection test is left to DataManager
            // itself.
            DataManager.Instance.TestConnectToDb();
        }

        public string getZhiZuoZongDanSerialNum()
        {
            return PrintMethod.GenerateZhiZuoZongDanSerialNum();
        }

        public string ExecuteRemote(string remoteAddr, string method, object[] parameters)
        {
            var request = HttpWebRequest.Create("http://" + remoteAddr + "/sqlliteremote?method=" + method);
            // Only a null array skips the body; an empty array still POSTs "[]".
            if (!object.Equals(parameters, null))
            {
                request.Method = "POST";
                Stream stream = request.GetRequestStream();
                StreamWriter streamWriter = new StreamWriter(stream);
                streamWriter.Write(JsonTool.Serialize(parameters));
                // The writer must be closed before GetResponse so the JSON body is flushed and
                // sent with the request.
                streamWriter.Close();
                stream.Close();
            }
            var response = request.GetResponse().GetResponseStream();
            var reader = new StreamReader(response);
            // The whole response body is returned as raw text with no parsing.
            string output = reader.ReadToEnd();
            reader.Close();
            return output;
        }

        public string getDbConn()
        {
            // Returns the locally stored "dbconnection" value, or an empty string when it has
            // never been set.
            return Settings.GetLocalSetting("dbconnection", "");
        }

        public string getMainDbConn(string ip)
        {
            try
            {
                // Asks the given host to run "getDbConn" with no parameters, so no request body is
                // sent.
                return ExecuteRemote(ip, "getDbConn", null);
            }
            catch (Exception e)
            {
                Log.WriteLog("JavaScriptop getMainDbConn():\r\n" + e.ToString());
                // Failure and an unset remote value both yield an empty string, so callers cannot
                // tell them apart.
                return "";
            }
        }
        #region 自定义按钮方法集

        public string getCustomButton(string mode)
        {
            try
            {
                // A missing custom_button.ini under the application root returns an empty string
                // before the ini helper is touched.
                if (!File.Exists(Settings.ApplicationRootPath + "custom_button.ini"))
                {
                    return "";
                }
                var ini = IniFileHelper.GetIniFile(E_INI_FILE.CUSTOM_BUTTON);
                // Reads key "buttons" in the section named by mode, trimmed, with an empty string
                // as default.
                return ini.GetIniString(mode, "buttons", "").Trim();
            }
            catch (Exception e)
            {
                Log.WriteLog("JavaScriptInterop GetCustomButton():" + e.ToString());
                return "";
            }
        }

        public void setCustomButton(string mode, string buttonString)
        {
            // Writes the same section and key that getCustomButton reads, with no try/catch, so
            // write errors reach the caller.
            var ini = IniFileHelper.GetIniFile(E_INI_FILE.CUSTOM_BUTTON);
            ini.WriteIniString(mode, "buttons", buttonString);
        }

        #endregion 自定义按钮方法集

        public string getAllUnitWithSpell()
        {
            string sql = "select UID,UnitName from SysUnit";
            var dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            // The extra PinYin column is filled row by row from UnitName through Spell.Convert
            // before the table is serialized.
            dt.Columns.Add("PinYin", typeof(string));
            for (short i = 0; i < dt.Rows.Count; i++)
            {
                var unitName = dt.Rows[i]["UnitName"].ToString();
                dt.Rows[i]["PinYin"] = Spell.Convert(unitName);
            }
            return DateTableToJson(dt);
        }

        public void addRequestToQueue(string interfaceAddress, string interfaceType, string contentType, string paramString)
        {
            // Only enqueues the request and returns; nothing about its eventual result comes back
            // here.
            RequestQueue.GetInstance.AddRequestToQueue(interfaceAddress, interfaceType, contentType, paramString);
        }

        /// <summary>
        /// 打印可/留用单
        /// </summary>
        /// <param name="orderZhuoTaiID"></param>
        /// <param name="printNum"></param>
        /// <param name="isZonePrinting">是否为区域打印</param>
        public void printKeYongDan(string orderZhuoTaiID, int printNum, bool isZonePrinting)
        {
            var pm = new PrintMethod();
            pm.GenerateKeYongDan(orderZhuoTaiID, printNum, isZonePrinting, false);
            // The receipt must be generated before PrintIt is called on the same PrintMethod
            // instance.
            pm.PrintIt();
        }

        /// <summary>
        /// 获取计算后的服务费
        /// </summary>
        public double getCalServiceFee(string orderID)
        {
            // Converts whatever QianTai returns to double, so a decimal fee may lose precision.
            return Convert.ToDouble(QianTai.GetCalServiceFee(orderID));
        }

        /// <summary>
        /// 划菜叫号
        /// </summary>
        /// <param name="cardNo">取餐的台卡编号</param>
        /// <returns></returns>
        public string soundForHuaCaiCallNumber(string cardNo)
        {
            var hr = new HandleResult();
            // Finds an enabled table whose quick code equals the card number, doubling single
            // quotes so the value stays inside the SQL literal.
            string sql = "Select UID,ZTName FROM BaseZhuoTai WHERE IsEnable = 1 AND ZTQuickCode = '" + cardNo?.Replace("'", "''") + "'";
            var zhuoTais = DataManager.Instance.ExecuteQueryReturnTable(sql).ToDictionaryList();
            if (zhuoTais.Count > 0)
            {
                // The cutoff is one day before now, written as text with a "T" separator and
                // compared against AddTime as a string.
                string dt = DateTime.Now.AddDays(-1).ToString("yyyy-MM-ddTHH:mm:ss");
                string huaCaiNum = Convert.ToString(zhuoTais[0]["ZTName"]).Replace("'", "''");
                sql = "SELECT Count(UID) AS c FROM HisOrderZhuoTaiDish WHERE IsHuaCai = 0 ";
                sql += "AND AddTime > '" + dt + "' ";
                // Counts dishes not yet marked IsHuaCai added after the cutoff whose HuaCaiNum
                // equals the table's name.
                sql += "AND HuaCaiNum = '" + huaCaiNum + "'";

                if (Convert.ToInt32(DataManager.Instance.ExecuteScalar(sql)) <= 0)
                {
                    hr.Message = "未匹配到需要叫号的品项" + zhuoTais[0]["ZTName"];
                }
                else
                {
                    // Speech is queued on a pool thread, so the method returns without waiting for
                    // playback and a playback failure does not affect the result.
                    ThreadPool.QueueUserWorkItem(o =>
                    {
                            TTSManager.Instance.Play("请" + zhuoTais[0]["ZTName"] + "号顾客到前台取餐！", true, 2);
                    });
                    writeLog("已叫号【" + zhuoTais[0]["ZTName"] + "已准备好，请前来取餐！】,卡号" + cardNo);
                    // The update marks every unmarked row with this HuaCaiNum, without the one-day
                    // AddTime filter used in the count.
                    DataManager.Instance.ExecuteNonQuery("Update HisOrderZhuoTaiDish SET IsHuaCai = 1 WHERE IsHuaCai = 0 AND HuaCaiNum = '" + huaCaiNum + "'");
                    // ResultCode is set to 0 only on this branch; the other two branches set only
                    // a Message.
                    hr.ResultCode = 0;
                    hr.Data = zhuoTais[0]["ZTName"];
                }
            }
            else
            {
                hr.Message = "未绑定台卡" + cardNo;
            }
            return JsonTool.Serialize(hr);
        }

        /// <summary>
        /// 打印结账单
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="printTimeStr">打印时间(格式：yyyy-MM-dd HH:mm:ss)</param>
        public void printFakeZhangDan(string orderID, string printTimeStr)
        {
            DateTime printTime;
            // An unparsable or empty time string falls back to the current time.
            if (!DateTime.TryParse(printTimeStr, out printTime))
            {
                printTime = DateTime.Now;
            }
            // FastReport is used only when both local settings are "1"; otherwise the PrintMethod
            // path below runs.
            if (Settings.GetLocalSetting("useFastReportForDJ", "0").Equals("1") && Settings.GetLocalSetting("useFastReportForJZD", "0").Equals("1"))
            {
                var fakeZhangDanFastReport = new FastReportCommon();
                // The parsed time is formatted back into "yyyy-MM-dd HH:mm:ss" text for the report
                // call.
                fakeZhangDanFastReport.FakeJieZhangDanFastReport(orderID, false, "print", printTime.ToString("yyyy-MM-dd HH:mm:ss"));
                return;
            }

            PrintMethod pm = new PrintMethod();
            pm.GenerateSelfZhangDan(orderID, printTime);
            pm.PrintIt();
        }

        /// <summary>
        /// 退菜后的后置操作
        /// </summary>
        /// <param name="tuiCaiList"></param>
        public void tuiCaiPostOperation(string orderID, dynamic tuiCaiList)
        {
            // Does nothing at all unless the old ZaiHui mode flag is set.
            if (ZaiHuiUtil.IsUseZaiHuiOldVersion)
            {
                //处理参数
                if (tuiCaiList is JArray)
                {
                    // A JArray is round-tripped through JSON into object[], so SyncTuiCai gets a
                    // plain array. Any other type is passed on unchanged.
                    tuiCaiList = JsonTool.Deserialize<object[]>(JsonTool.Serialize(tuiCaiList));
                }
                // The sync runs on a pool thread, and its outcome or exceptions are not reported
                // to the caller.
                ThreadPool.QueueUserWorkItem(o =>
                {
                    ZaiHuiUtil.SyncTuiCai(orderID, tuiCaiList);
                });
            }
        }

        /// <summary>
        /// 获取转换后的美团订单号
        /// </summary>
        /// <returns></returns>
        public string getConvertedMtOrderID(string orderID)
        {
            return Business.WaiMai.WaiMaiManager.GetConvertedMtOrderID(orderID);
        }

        /// <summary>
        /// 获取转换后的饿了么订单号
        /// </summary>
        /// <returns></returns>
        public string getConvertedEleOrderID(string orderID)
        {
            return Business.WaiMai.WaiMaiManager.GetConvertedEleOrderID(orderID);
        }

        /// <summary>
        /// 获取计算后的整单折扣金额
        /// </summary>
        public double getZheKouMoney(string orderID, int zhekouType, string zhekouValue)
        {
            // The discount type and value strings are passed through unchanged, and only the
            // decimal-to-double conversion happens here.
            return Convert.ToDouble(QianTai.GetZheKouMoney(orderID, zhekouType, zhekouValue));
        }

        public void mobilePay(string param, string dishInfo)
        {
            // Returns immediately, and the payment result reaches the page later from the pool
            // thread.
            ThreadPool.QueueUserWorkItem((o) =>
            {
                // param is appended verbatim to the query string, while dishInfo is sent as the
                // form-encoded body.
                var result = WebTool.PostHttp(Settings.PayCenterUrl + "/AjaxHandler.ashx?methodName=TPay&" + param, dishInfo, true, "", "application/x-www-form-urlencoded");

                if (result.Result)
                {
                    // On success, calls the page's receivePayCallBack with the returned value as a
                    // quoted string, false and 0.
                    DesktopInterop.LoadUrl("javascript:receivePayCallBack('" + result.Value + "',false,0)");
                }
                else
                {
                    showErrorMsg("发起支付失败！" + "\r\n" + "原因：" + result.ErrorInfo);
                }
            });
        }

        /// <summary>
        /// 获取扫码支付的二维码
        /// </summary>
        public string getPayQrCode(string postParam)
        {
            // The task is waited on straight away, so the caller blocks until the HTTP call
            // completes, just as a direct call would.
            var task = Task.Factory.StartNew(() =>
            {
                return WebTool.TryPostHttpResult<string>(Settings.ServerUrl + "/AjaxHandler.ashx?methodName=GetPayQrCodeHandler", postParam, true, 3, "", "application/x-www-form-urlencoded");
            });
            task.Wait();
            // The whole typed result is serialized, not only its payload.
            return JsonTool.Serialize(task.Result);
        }

        /// <summary>
        /// 打印结账单(营业报表上点击)
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public string printJieZhangDanByYingYeReport(string orderId)
        {
            string msg = "";
            // Business data for the order is downloaded first, and printing happens only when that
            // download fully succeeds.
            HandleResult result = UpdateBaseData.DownloadBusinessData(orderId);
            if (result.CompleteSuccess)
            {
                PrintMethod printObj = new PrintMethod();
                printObj.GenerateJieZhangDan(orderId, false, false, false, true, false);
                printObj.PrintIt();
            }
            else
            {
                msg = result.Message;
            }
            // An empty string means the receipt was printed; otherwise it holds the download's
            // failure message.
            return msg;
        }

        /// <summary>
        /// 获取当前时间戳
        /// </summary>
        public string getCurrentTimeStamp()
        {
            return CommonTool.GetTimeStamp(DateTime.Now);
        }

        /// <summary>
        /// 更新客户端缓存
        /// </summary>
        public void initCache()
        {
            UpdateBaseData.InitSystemData();
        }

        /// <summary>
        /// 清除指定的内存缓存
        /// </summary>
        public bool clearCache(string tableName)
        {
            // For "SysUnit" this removes "SysUnit_EntityList" and then clears "SysUnit". Because
            // && short-circuits, Clear is skipped and false is returned when RemoveData reports
            // false.
            return Cache.RemoveData(tableName + "_EntityList") && Cache.Instance.Clear(tableName);
        }

        public void clearAllCache()
        {
            Cache.ClearAll();
        }

        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="phoneListStr">用;间隔的字符串</param>
        /// <param name="content">发送的内容</param>
        public void sendSms(string phoneListStr, string content)
        {
            ThreadPool.QueueUserWorkItem((o) =>
            {
                // Sending runs on a pool thread, and the caller gets no success or failure signal.
                SmsManager.SendMessage(phoneListStr, content);
            });
        }

        /// <summary>
        /// 称重桌台上云后通知微信
        /// </summary>
        /// <param name="sendInfo"></param>
        public void notifyWechatCompleteWeighing(string sendInfo)
        {
            ThreadPool.QueueUserWorkItem((o) =>
            {
                // The post is made on a pool thread, and its result is discarded.
                WebTool.PostHttp(Settings.WeiXinToolUrl + "/AjaxHandler.ashx?methodName=SendForChangeWeight", sendInfo, false, "", "application/x-www-form-urlencoded");
            });
        }

        public bool writeBackFromCache()
        {
            // Performs no work and always reports success.
            return true;
        }

        public string calVirtualZheKouWhenPartRefundOrder(string orderDishListString, string orderZheKouString)
        {
            // Holds DataManager's shared lock for the whole calculation, so concurrent callers and
            // other code locking the same object run one at a time.
            lock (DataManager.GetLockedDataObject())
            {
                var result = new HandleResult();
                IDbConnection conn = null;
                try
                {
                    conn = DataManager.Instance.GetConnection();
                    var command = conn.CreateCommand();
                    // Both inputs are parsed inside the try, so malformed JSON ends up as
                    // ResultCode 1 instead of an exception.
                    var orderDishList = JsonTool.ToDictionaryList(orderDishListString);
                    var orderZheKou = JsonTool.Deserialize<OrderZheKou>(orderZheKouString);
                    result.ResultCode = 0;
                    // Data holds a JSON string, so the returned JSON nests a second JSON document
                    // that the page must parse again.
                    result.Data = JsonTool.Serialize(QianTai.CalVirtualZheKou(command, orderDishList, orderZheKou));
                }
                catch (Exception ex)
                {
                    Log.WriteLog("JavaScriptInterop applyVirtualZheKou() : \r\n" + ex.ToString());
                    result.ResultCode = 1;
                    result.Message = "计算折扣金额失败";
                }
                finally
                {
                    // The connection is closed on both success and failure before the result is
                    // serialized.
                    DataManager.Instance.CloseConnection(conn);
                }

                return JsonTool.Serialize(result);
            }
        }

        /// <summary>
        /// 奇脉积分订单退款
        /// </summary>
        /// <param name="orderCode"></param>
        /// <param name="orderShiJiMoney"></param>
        /// <param name="note"></param>
        public string refundQiMaiOrder(string orderCode, double orderShiJiMoney, string note)
        {
            // A new QiMaiUtil is created per call, and its HandleResult is returned serialized.
            Business.API.QiMai.QiMaiUtil Util = new Business.API.QiMai.QiMaiUtil();
            HandleResult result = Util.refundOrder(orderCode, orderShiJiMoney, note);
            return JsonTool.Serialize(result);
        }

        /// <summary>
        /// 记录支付优免
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="orderCode"></param>
        /// <param name="youMianMoney"></param>
        public bool recordYouMian(string orderID, string orderCode, dynamic youMianMoney)
        {
            // The dynamic value goes through ToString before conversion, so both 12.5 and "12.5"
            // give 12.5m. Non-numeric text throws, and nothing here catches it.
            decimal money = Convert.ToDecimal(youMianMoney.ToString());
            bool success = QianTai.RecordYouMian(orderID, orderCode, money, out string msg);
            if (!success)
            {
                // On failure the message is shown to the user, and false is returned.
                DesktopInterop.ShowMessage(msg);
            }
            return success;
        }

        /// <summary>
        /// 修复数据库
        /// </summary>
        /// <returns></returns>
        public bool repairDatabase()
        {
            // The out message from the comparison is discarded, so only the success flag reaches
            // the page.
            return DataManager.Instance.Comparisons(out string _);
        }

        /// <summary>
        /// 部分退菜款项计算
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="selectedJsonData"></param>
        public decimal partTuiCaiMoneyCalc(string orderID, string selectedJsonData)
        {
            // The selected items stay as a raw JSON string for QianTai to parse.
            return QianTai.PartTuiCaiMoneyCalc(orderID, selectedJsonData);
        }

        /// <summary>
        /// 日月村读卡
        /// </summary>
        /// <param name="qrcodeStr"></param>
        public string readCardForRiYueCun(string qrcodeStr)
        {
            try
            {
                return JsonTool.Serialize(Business.API.RiYueCun.ReadCard(qrcodeStr));
            }
            catch (Exception e)
            {
                Log.WriteLog("JavaScriptop readCardForRiYueCun():\r\n" + e.ToString());
                // An empty string signals any failure, while success always returns serialized
                // JSON.
                return "";
            }
        }

        /// <summary>
        /// 日月村支付
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="money"></param>
        public string payForRiYueCun(string userID,double money)
        {
            try
            {
                // Same error contract as readCardForRiYueCun: exceptions are logged and an empty
                // string is returned.
                return JsonTool.Serialize(Business.API.RiYueCun.CardByUse(userID, money));
            }
            catch (Exception e)
            {
                Log.WriteLog("JavaScriptop payForRiYueCun():\r\n" + e.ToString());
                return "";
            }
        }

        /// <summary>
        /// 金桥二维码消费
        /// </summary>
        /// <param name="cardNo"></param>
        /// <param name="txnAmt"></param>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public string jinQiaoConsume(string cardNo, double txnAmt, string orderID, string orderMoeny)
        {
            try
            {
                // The order amount is passed along as a string, while the transaction amount stays
                // a double.
                return JsonTool.Serialize(Business.API.JingQiao.CodeConsume(cardNo, txnAmt, orderID, orderMoeny));
            }
            catch (Exception e)
            {
                Log.WriteLog("JavaScriptop jinQiaoConsume():\r\n" + e.ToString());
                return "";
            }
        }
        /// <summary>
        /// 金桥二维码退款
        /// </summary>
        /// <param name="oriTxnSeq">消费成功的金桥流水ID</param>
        /// <param name="oriTxnTime">消费时间</param>
        /// <param name="refundAmt">退款金额</param>
        /// <returns></returns>
        public string jinQiaoRefund(string oriTxnSeq,string oriTxnTime, string refundAmt)
        {
            try
            {
                // All three refund arguments are forwarded as strings, exactly as received.
                return JsonTool.Serialize(Business.API.JingQiao.Refund(oriTxnSeq, oriTxnTime, refundAmt));
            }
            catch (Exception e)
            {
                Log.WriteLog("JavaScriptop jinQiaoRefund():\r\n" + e.ToString());
                return "";
            }
        }

        /// <summary>
        /// 美团验码
        /// </summary>
        /// <param name="storeID"></param>
        /// <param name="serialNumber"></param>
        /// <param name="verifyCount"></param>
        /// <param name="orderId"></param>
        /// <param name="jieSuanUID"></param>
        /// <param name="buyPrice"></param>
        /// <param name="dealPrice"></param>
        /// <param name="dealValue"></param>
        /// <returns></returns>
        public string verifyMtCoupon(int storeID, string serialNumber, float verifyCount, string orderId, string jieSuanUID, string buyPrice, string dealPrice, string dealValue)
        {
            // Builds a GET query by plain concatenation with isVoucher fixed at 0; values are not
            // URL-encoded, and verifyCount uses float ToString. Exceptions are not caught.
            return JsonTool.Serialize(WebTool.GetHttp(Settings.ServerUrl + "/AjaxHandler.ashx?methodName=FullSwiftValidate&vendorShopId=" + storeID + "&serialNumber=" + serialNumber + "&verifyCount=" + verifyCount + "&orderId=" + orderId + "&jieSuanId=" + jieSuanUID + "&buyPrice=" + buyPrice + "&dealPrice=" + dealPrice + "&dealValue=" + dealValue + "&isVoucher=0"));
        }
    }
}
