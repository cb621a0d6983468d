/*
 * Manages printing as a set of static members: each job is sent either to the print server or to a
 * per-key PrintThread queue, and is tracked in the PrintHistory table so that it can be resumed
 * after an outage. IPrinter objects are built lazily from base printer data and cached by printer
 * ID in _printers. Threads are created on demand under PrintThread.GetPrinterKey and kept in
 * printThreads. A normal job goes PrintContents → PrintNow → AddToPrintThread, is split into pages
 * when required, and gets a history row before it is queued. RecordPrintState, RecordPrintStop and
 * ResumeAllPrintData later update that row or re-queue it, and status changes are pushed to
 * subscribers through the two static events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;




namespace Com.Dalvedex.Print
{
    /// <summary>
    /// 打印机管理类
    /// </summary>
    public class Printer
    {
        #region 变量

        /// <summary>
        /// Keyed by raw printer ID and filled only by GetPrinter; GetPrinter and ReinitPrinter lock
        /// on this dictionary instance itself.
        /// </summary>
        private static Dictionary<string, IPrinter> _printers;
        /// <summary>
        /// Keyed by the value of PrintThread.GetPrinterKey, not the raw ID, so printer IDs that map
        /// to the same key share one queue. Entries are added only inside GetPrinterThread, under a
        /// lock on this dictionary.
        /// </summary>
        private static Dictionary<string, PrintThread> printThreads;
        #endregion



        public delegate void PrintEventHanler(object sender, PrintEventArgs e);

        /// <summary>
        /// Raised by OnPrintStatusChanged with a null sender and the JSON from GetPrintersStatus as
        /// the argument payload.
        /// </summary>
        public static event PrintEventHanler PrintStatusChanged;

        /// <summary>
        /// Raised by OnPrintDataStatusChanged with the job itself as sender and the name of the new
        /// state as the argument text.
        /// </summary>
        public static event PrintEventHanler PrintDataStatusChanged;

        /// <summary>
        /// Set to true by the static constructor; nothing in this class changes it afterwards.
        /// </summary>
        public static bool Running { get; set; }


        #region 属性

        /// <summary>
        /// 指示当前是否在补打
        /// </summary>
        public static bool IsPrinting
        {
            // Returns true as soon as any queue thread reports IsPrinting, and false when no
            // thread has been created yet.
            get
            {
                bool inUsing = false;
                foreach (PrintThread pt in printThreads.Values)
                {
                    if (pt.IsPrinting)
                    {
                        inUsing = true;
                        break;
                    }
                }
                return inUsing;
            }
        }
        /// <summary>
        /// 指示当前是否有打印机离线数据
        /// </summary>
        public static bool HasResumePrinterData { get; set; }
        /// <summary>
        /// IPrinter打印机对象集合
        /// </summary>
        public static Dictionary<string, IPrinter> PrinterObjs
        {
            // Exposes the live dictionary rather than a copy, and it is also the object used as
            // the lock in GetPrinter and ReinitPrinter.
            get { return _printers; }
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// Runs once before first use of the class, so both dictionaries exist before any static
        /// method touches them.
        /// </summary>
        static Printer()
        {
            _printers = new Dictionary<string, IPrinter>();
            printThreads = new Dictionary<string, PrintThread>();

            Printer.Running = true;
        }
        #endregion       
        /// <summary>
        /// 通过打印机ID获取相关数据
        /// </summary>
        /// <param name="printerID"></param>
        /// <returns></returns>
        public static BasePrinter GetPrinterData(string printerID)
        {
            // Reads the full base printer list on every call and indexes it by UID. An unknown ID
            // yields an empty group and so null. With duplicate UIDs, the first one in list order
            // wins. Any exception is logged and also gives null.
            BasePrinter printer = null;
            try
            {
                //获取绑定打印机
                var temppritnerObjs = BaseDataHandler.Instance.GetBasePrinterList().ToLookup(p => p.UID);
                if (temppritnerObjs[printerID].Count() > 0)
                    printer = temppritnerObjs[printerID].First();
            }
            catch (Exception ex)
            {

                Log.WriteLog("Printer GetPrinterData():" + "\r\n" + ex.ToString());
            }
            return printer;
        }
        /// <summary>
        /// 判断是否存在标签打印机
        /// </summary>
        /// <returns></returns>
        public static bool ExistLabelPrinter()
        {
            // Reads the printer list on each call and reports whether at least one printer has
            // either of the two label printer types.
            return
                BaseDataHandler.Instance.GetBasePrinterList().Where(o => o.PrinterType == (decimal)E_PRINTER_TYPE.大豆标签机 || o.PrinterType == (decimal)E_PRINTER_TYPE.得力浣云物联打印机).Count() > 0;
        }

        /// <summary>
        /// Delegates to the print server only when the local setting useprintserver is "1" and the
        /// target is not the configured local printer, and then reports true without waiting for a
        /// result. Example: with useprintserver "1" and localprinter "P1", a job for "P2" goes to
        /// PrintServer while a job for "P1" is queued here through PrintNow.
        /// </summary>
        public static bool PrintContents(string printID, dynamic printContents, string buDaUID = "")
        {
            //获取服务器设置（使用打印服务，本地打印机）
            string useprintserver = Settings.GetLocalSetting<string>("useprintserver", "");
            if ("1".Equals(useprintserver))
            {
                // 获取本地指定打印机
                string localprinter = Settings.GetLocalSetting<string>("localprinter", "");
                if (!printID.Equals(localprinter))
                {
                    PrintServer.Instance.Print(printID, printContents, buDaUID);
                    return true;
                }
            }

            return PrintNow(printID, printContents, buDaUID);
        }



        /// <summary>
        /// 打印方法
        /// </summary>
        /// <param name="printID">打印机ID</param>
        /// <param name="printContents">打印内容</param>
        /// <param name="buDaUID">补打订单的打印单据UID</param>
        /// <returns></returns>
        public static bool PrintNow(string printID, dynamic printContents, string buDaUID = "")
        {
            try
            {
                // Null content counts as a successful print with nothing to do.
                if (printContents == null)
                {
                    return true;
                }

                bool result = false;
                // The return value is only the outcome of the last non-blank item. When every item
                // is blank the result stays false. The traditional-Chinese setting is read again
                // for each item.
                foreach (string strContent in printContents)
                {
                    if (!string.IsNullOrWhiteSpace(strContent))
                    {
                        //应要求，如支持繁体注释替换繁体
                        if (Equals(Com.Dalvedex.Common.Settings.GetSystemConfig("IsUseTraditionalChineseForDanJu", "0"), "1"))
                        {
                            result = AddToPrintThread(printID, Com.Dalvedex.Common.CommonTool.ConvertToTraditionalChinese(strContent), buDaUID);
                        }
                        else
                        {
                            result = AddToPrintThread(printID, strContent, buDaUID);
                        }
                    }

                }
                return result;
            }
            catch (Exception ex)
            {
                Log.WriteLog("Printer PrintNow():printID:" + printID + "\r\n" + ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// 检查是否需要添加到补打列表
        /// </summary>
        /// <param name="data">单据信息</param>
        /// <returns></returns>
        public static bool JudgeAddBeiDa(PrintDataStruct data)
        {
            // A job is moved only after it has failed at least once, has a last print time, and at
            // least a minute has passed since it was added. Example: AddTime 10:00:00 is not
            // eligible at 10:00:59 but is eligible from 10:01:00.
            if (data.IsPrintError && data.ErrorCount >= 1 && !Equals(data.LatestPrintTime, null))
            {
                DateTime addTimeAdd1 = data.AddTime;
                addTimeAdd1 = addTimeAdd1.AddMinutes(1);
                if (addTimeAdd1.CompareTo(DateTime.Now) <= 0)
                {
                    BasePrinter printerData = GetPrinterData(data.PrinterID);
                    if (Equals(printerData, null))
                    {
                        return false;
                    }
                    if (string.IsNullOrWhiteSpace(printerData.RelatedPrinter))
                    {
                        return false;
                    }
                    // RelatedPrinter holds the ID of the backup printer. After trimming, the value
                    // "0" or a blank value means no backup is configured.
                    string printerId1 = printerData.RelatedPrinter.Trim();
                    if (Equals(printerId1, "0") || string.IsNullOrWhiteSpace(printerId1))
                    {
                        return false;
                    }
                    if (Equals(Printer.GetPrinterData(printerId1), null))
                    {
                        return false;
                    }
                    PrintThread backPrintThread = Printer.GetPrinterThread(printerId1);
                    IPrinter backPrinter = Printer.GetPrinter(printerId1);
                    // The job is handed over only when the backup printer is not in the 打印异常
                    // state. The job object itself is changed: it is retargeted to the backup, its
                    // error count is reset and its last print time is set, and it is then queued
                    // on the backup's thread.
                    if (!Equals(backPrintThread, null) && backPrinter.PrintState != E_PRINT_STATE.打印异常)
                    {
                        data.PrinterID = printerId1;
                        data.ErrorCount = 0;
                        data.LatestPrintTime = DateTime.Now;
                        backPrintThread.AddQueue(data);
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// 根据打印机ID取得打印线程
        /// </summary>
        /// <param name="printerID"></param>
        /// <returns></returns>
        public static PrintThread GetPrinterThread(string printerID)
        {
            PrintThread printThread;
            // Looking up by the derived key means two IDs that GetPrinterKey maps to the same key
            // get the same thread.
            string printerKey = PrintThread.GetPrinterKey(printerID);
            // Check and insert happen under one lock, so concurrent callers for the same key get a
            // single PrintThread instead of racing to add two.
            lock (printThreads)
            {
                if (printThreads.ContainsKey(printerKey))
                {
                    printThread = printThreads[printerKey];
                }
                else
                {
                    printThread = new PrintThread(printerKey);
                    printThreads.Add(printerKey, printThread);
                }
            }
            return printThread;
        }
        /// <summary>
        /// 清空打印队列
        /// </summary>
        /// <param name="printerID"></param>
        /// <returns></returns>
        public static bool ClearPrintQueue(string printerID)
        {
            string printerKey = PrintThread.GetPrinterKey(printerID);
            // A key with no thread has nothing queued, so the method reports success without
            // creating a thread.
            if (printThreads.ContainsKey(printerKey))
            {
                return printThreads[printerKey].AddClearQueue(printerID);
            }
            return true;
        }
        /// <summary>
        /// 根据打印机ID判断是否使用CommPort用于打印数据
        /// </summary>
        /// <param name="printerID"></param>
        /// <returns></returns>
        public static bool UsePrintController(string printerID)
        {
            // Gives false when GetPrinter cannot build the printer, not only when the flag is off.
            IPrinter printer = Printer.GetPrinter(printerID);
            if (!Equals(null, printer) && printer.UsePrintController == true)
            {
                return true;
            }
            else
                return false;
        }



        /// <summary>
        /// 根据打印机ID及系统参数判断是否需要分单
        /// </summary>
        /// <param name="printerID"></param>
        /// <returns></returns>
        protected static bool NeedChaiFenDanJu(string printerID)
        {
            // Pages are split when the printer uses the print controller, or when the system
            // setting IsEnablePrintLeakProofCode is "1", whichever printer is targeted.
            if (UsePrintController(printerID) || Equals(Settings.GetSystemConfig("IsEnablePrintLeakProofCode", "0"), "1"))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// 添加单据到打印队列
        /// </summary>
        /// <param name="printerID"></param>
        /// <param name="printContent"></param>
        /// <returns></returns>
        public static bool AddToPrintThread(string printerID, string printContent, string buDaUID = "")
        {
            // GetPrinterThread creates a thread when none exists, so in practice the job is always
            // queued and the method returns true.
            PrintThread pt = Printer.GetPrinterThread(printerID);
            if (!Equals(null, pt))
            {
                string[] conts;
                // A reprint reuses the existing history UID. It is tagged with the reprint header,
                // queued as one unsplit job and not inserted into PrintHistory again, because that
                // row already exists.
                if (!string.IsNullOrWhiteSpace(buDaUID))
                {
                    var dataSt = new PrintDataStruct(buDaUID, printerID, printContent, E_PRINT_STATE.未连接);
                    dataSt.IsBuDa = true;
                    SetBuDaDanJu(dataSt);
                    pt.AddQueue(dataSt);
                    return true;
                }
                else
                {
                    conts = new string[] { printContent };
                }
                if (NeedChaiFenDanJu(printerID))
                {
                    conts = ChaiFenDanJu(printContent);
                }

                // Each non-blank page becomes its own job with its own history row. A row is
                // written before queueing, and a failed insert does not stop the page from being
                // queued.
                foreach (string printCont in conts)
                {
                    if (!string.IsNullOrWhiteSpace(printCont))
                    {
                        var data = new PrintDataStruct(printerID, printCont, E_PRINT_STATE.未连接);
                        if (!data.IsQianXiang)
                        {
                            InsertPrintRecord(data);//钱箱命令不记录
                        }

                        pt.AddQueue(data);
                    }
                }
                return true;
            }
            return false;

        }



        /// <summary>
        /// 添加补打标记，结束标记前换行
        /// </summary>
        /// <param name="data"></param>
        private static void SetBuDaDanJu(PrintDataStruct data)
        {
            // Content without "[cutpage]" is left unchanged and so gets no reprint header.
            if (data.PrintContent.Contains("[cutpage]"))
            {
                // Splitting on "[cutpage]\r\n" removes the markers and drops empty pieces. Each
                // piece without "[openqianxiang]" is then prefixed with the 【补打】 line built by
                // DanJu.GetPrintLine, and any piece containing neither marker gets "[cutpage]\r\n"
                // back. Example: "A[cutpage]\r\nB" becomes header+"A[cutpage]\r\n" followed by
                // header+"B[cutpage]\r\n".
                string[] pageConts = data.PrintContent.Split(new string[] { "[cutpage]\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                string newDanJu = "";
                for (int i = 0; i < pageConts.Length; i++)
                {
                    if (!pageConts[i].Contains("[openqianxiang]"))
                    {
                        pageConts[i] = DanJu.GetPrintLine("【补打】", 0, 3) + pageConts[i];
                    }
                    if (!pageConts[i].Contains("[cutpage]") && !pageConts[i].Contains("[openqianxiang]"))
                    {
                        pageConts[i] = pageConts[i] + "[cutpage]\r\n";
                    }
                    newDanJu = newDanJu + pageConts[i];
                }
                data.PrintContent = newDanJu;
            }
        }

        private static string[] ChaiFenDanJu(string printContent)
        {
            string[] conts;
            // Uses the same split and rejoin rule as SetBuDaDanJu but adds no header. Example:
            // "A[cutpage]\r\nB" gives "A[cutpage]\r\n" and "B[cutpage]\r\n", so the last page also
            // gets a cut marker. Pieces containing "[openqianxiang]" are returned unchanged.
            if (printContent.Contains("[cutpage]"))
            {
                conts = printContent.Split(new string[] { "[cutpage]\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < conts.Length; i++)
                {
                    if (!conts[i].Contains("[cutpage]") && !conts[i].Contains("[openqianxiang]"))
                    {
                        conts[i] = conts[i] + "[cutpage]\r\n";
                    }
                }
            }
            else
            {
                conts = new string[] { printContent };
            }
            return conts;
        }

        /// <summary>
        /// 插入打印订单
        /// </summary>
        /// <param name="data"></param>
        public static bool ResumePrint(PrintDataStruct data)
        {
            // Queues the job exactly as given, with no splitting and no history insert, and always
            // reports true.
            PrintThread pt = Printer.GetPrinterThread(data.PrinterID);
            if (!Equals(null, pt))
            {
                pt.AddQueue(data);
            }
            return true;
        }
        /// <summary>
        /// 根据打印机ID取得打印机名
        /// </summary>
        /// <param name="printerid"></param>
        /// <returns></returns>
        public static string GetPrinterName(string printerid)
        {
            // The ID must be one that GetPrinter can resolve, because the result of GetPrinter is
            // dereferenced directly.
            return Printer.GetPrinter(printerid).ShowPrinterName;
        }

        private static string EscapeSql(object value)
        {
            // Doubles every single quote so the value can sit inside a quoted SQL literal; for
            // example O'Neil becomes O''Neil. Null becomes an empty string.
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// 插入打印记录
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool InsertPrintRecord(PrintDataStruct data)
        {
            try
            {
                string cmdText = "SELECT * FROM PrintHistory with(nolock) WHERE UID = '" + EscapeSql(data.UID) + "'";
                // A null table means the query failed. The loop below allows up to three more
                // attempts, four in total, before the record is given up.
                DataTable printData = DataManager.Instance.ExecuteQueryReturnTable(cmdText, null);
                //有时执行失败，这里最多重试3次，任然要抛异常
                for (int retryTimes = 1; printData == null && retryTimes <= 3; retryTimes++)
                {
                    printData = DataManager.Instance.ExecuteQueryReturnTable(cmdText, null);
                }
                if (printData == null)
                {
                    Log.WriteLog("Printer.InsertPrintRecord()：\r\n" + data.PrintContent);
                    return false;
                }
                else if (printData.Rows.Count > 0)
                {
                    return false;
                }



                string printerName = GetPrinterName(data.PrinterID);
                bool result = false;
                // Both the target and the last printer start as the job's own printer, with status
                // 0, and AddTime and UpdateTime are both set to the job's add time. Up to three
                // insert attempts are made.
                for (int retryTimes = 1; !result && retryTimes <= 3; retryTimes++)
                {
                    result = DataManager.Instance.ExecuteNonQuery(
                         string.Format(@"INSERT INTO PrintHistory(UID,PrinterID,PrinterName,PrintContent,LastPrinter,LastPrinterName,PrintStatus,Client,AddTime,UpdateTime) VALUES('{0}','{1}','{2}','{3}','{4}','{5}',{6},'{7}','{8}','{9}')",
                             EscapeSql(data.UID),
                             EscapeSql(data.PrinterID),
                             EscapeSql(printerName),
                             EscapeSql(data.PrintContent),
                             EscapeSql(data.PrinterID),
                             EscapeSql(printerName),
                             0,
                             EscapeSql(Settings.ClientID),
                             data.AddTime.ToString("yyyy-MM-ddTHH:mm:ss"),
                             data.AddTime.ToString("yyyy-MM-ddTHH:mm:ss")));
                }
                return result;
            }
            catch (Exception ex)
            {
                Log.WriteLog("Printer InsertPrintRecord():" + "\r\n" + ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// 打印单据写入打印数据库 用于离线续打
        /// </summary>
        /// <param name="data">单据信息</param>
        public static void RecordPrintState(PrintDataStruct data)
        {
            //判断打印机是否变化
            IPrinter printer = Printer.GetPrinter(data.PrinterID);
            if (Equals(null, printer))
            {
                return;
            }
            //数据对象跟实时状态不符，触发状态事件
            if (data.PrinterState != printer.PrintState)
            {
                Printer.OnPrintDataStatusChanged(data, printer.PrintState);
            }

            //重试3次
            for (int retryTimes = 1; data.PrinterState != printer.PrintState && retryTimes <= 3; retryTimes++)
            {
                if (DataManager.Instance.ExecuteNonQuery(
                string.Format(@"UPDATE PrintHistory SET PrintStatus = {0},LastPrinter='{1}',LastPrinterName='{2}',UpdateTime='{3}' WHERE UID = '{4}'",
                    (int)printer.PrintState, EscapeSql(printer.PrinterID), EscapeSql(printer.ShowPrinterName),
                        DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), EscapeSql(data.UID))))
                {
                    data.PrinterState = printer.PrintState;
                }
            }

        }
        /// <summary>
        /// 重新打印data中的订单数据
        /// </summary>
        /// <returns></returns>
        public static bool ResumeAllPrintData()
        {
            try
            {
                // Only rows added since the start of today's meal period are resumed, and only
                // rows belonging to this client.
                var startToday = CanBieHandler.Instance.GetCanBieStartTimeToday();//取得餐次开始时间
                //获取当天还要重打的打印单据列表
                IEnumerable<PrintHistory> tempList = EntityTool.GetEntityList<PrintHistory>("AddTime >= '" + startToday.ToString("yyyy-MM-ddTHH:mm:ss") + "' AND PrintStatus <> " + (int)E_PRINT_STATE.打印正常 + " AND PrintStatus <> " + (int)E_PRINT_STATE.已清除 + " AND Client = '" + EscapeSql(Settings.ClientID) + "'");
                foreach (PrintHistory data in tempList)
                {
                    // Rows whose printer has been removed from base data are skipped, and they
                    // stay in the table.
                    if (!Equals(GetPrinterData(data.PrinterID), null))
                    {
                        ResumePrint(new PrintDataStruct(data.UID, data.PrinterID, data.PrintContent, (E_PRINT_STATE)Enum.ToObject(typeof(E_PRINT_STATE), data.PrintStatus)));
                    }
                }

                //清除10天之前的数据
                string cmdText = "DELETE FROM PrintHistory WHERE AddTime < '" + DateTime.Now.AddDays(-10).ToString("yyyy-MM-ddTHH:mm:ss") + "'";
                DataManager.Instance.ExecuteNonQuery(cmdText);
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLog("ResumePrintData() : \r\n" + ex.ToString());
                return false;
            }

        }
        /// <summary>
        /// 补打指定的打印单据
        /// </summary>
        /// <param name="historyID"></param>
        /// <returns></returns>
        public static bool SupplementPrinterData(string historyID, out string errorMsg)
        {
            errorMsg = "";
            bool rst = false;
            // When no history row matches, the method returns false with an empty errorMsg.
            var hisData = EntityTool.GetEntity<PrintHistory>("UID = '" + EscapeSql(historyID) + "'", "");
            if (!Equals(null, hisData))
            {
                if (Equals(Printer.GetPrinterData(hisData.PrinterID), null))
                {
                    errorMsg = "未找到指定打印机";
                    return false;
                }
                var data = new PrintDataStruct(hisData.UID, hisData.PrinterID, hisData.PrintContent, (E_PRINT_STATE)Enum.ToObject(typeof(E_PRINT_STATE), hisData.PrintStatus));
                // Passing the UID as the reprint ID sends the job down the reprint path of
                // AddToPrintThread. Because it goes through PrintContents, it may also be
                // forwarded to the print server.
                rst = PrintContents(data.PrinterID, new string[] { data.PrintContent }, data.UID);
                if (!rst)
                {
                    errorMsg = "未找到打印队列";
                }
            }
            return rst;
        }

        #region 设置打印机状态
        /// <summary>
        /// 打印终止时调用（体现在补打界面）
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool RecordPrintStop(PrintDataStruct data)
        {
            // Sets only the status and update time, and leaves the last-printer columns unchanged.
            bool ret = DataManager.Instance.ExecuteNonQuery(
                    String.Format(@"UPDATE PrintHistory SET PrintStatus = {0},UpdateTime='{1}' WHERE UID = '{2}'",
                        (int)E_PRINT_STATE.打印终止, DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), EscapeSql(data.UID)));
            return ret;
        }
        #endregion

        #region 取得打印机对象（打印方法入口）
        /// <summary>
        /// 根据打印机ID取得打印机对象（打印方法入口）
        /// </summary>
        /// <param name="printerID"></param>
        /// <returns></returns>
        public static IPrinter GetPrinter(string printerID)
        {
            IPrinter printerObj = null;
            lock (Printer.PrinterObjs)
            {
                // Building happens while the lock is held, so a printer is created once even under
                // concurrent calls. The lock is held while GetPrinterData reads the printer list.
                if (!Printer.PrinterObjs.ContainsKey(printerID))
                {
                    //添加打印机对象
                    try
                    {
                        BasePrinter pritnerData = GetPrinterData(printerID);
                        if (!Equals(null, pritnerData))
                        {
                            printerObj = PrinterFactory.GetPrinter((E_PRINTER_TYPE)pritnerData.PrinterType);
                            if (Equals(null, printerObj))
                            {
                                // A type that PrinterFactory cannot build is logged by the catch
                                // below and returns null.
                                throw new Exception("未找到该打印机数据【" + printerID + "】");
                            }
                            printerObj.InitParameter(pritnerData.ToDictionary().ToNameValueCollection());
                            Printer.PrinterObjs.Add(printerID, printerObj);
                        }
                        else
                        {
                            // A missing printer is not cached, so a later call tries again once
                            // the base data contains it.
                            return null;
                        }


                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog("IPrinter GetPrinter():" + "\r\n" + ex.ToString());
                        return null;
                    }

                }
                else
                {
                    printerObj = Printer.PrinterObjs[printerID];
                }
            }
            return printerObj;
        }
        #endregion
        #region 重新初始化打印机
        /// <summary>
        /// 重新初始化打印机
        /// </summary>
        public static void ReinitPrinter()
        {
            lock (Printer.PrinterObjs)
            {
                // Only already cached printers are refreshed. A printer that is no longer in base
                // data keeps its old parameters and stays in the cache.
                foreach (var printerObj in Printer.PrinterObjs.Values)
                {
                    BasePrinter pritnerData = GetPrinterData(printerObj.PrinterID);
                    if (!Equals(null, pritnerData))
                    {
                        printerObj.InitParameter(pritnerData.ToDictionary().ToNameValueCollection());
                    }
                }
            }
        }
        #endregion


        #region 取得各打印机状态
        /// <summary>
        /// 取得打印机状态
        /// </summary>
        /// <returns></returns>
        public static void OnPrintStatusChanged()
        {
            // When there are no subscribers, the status JSON is not built at all.
            if (Printer.PrintStatusChanged != null)
            {
                Printer.PrintStatusChanged(null, new PrintEventArgs(GetPrintersStatus()));
            }
        }
        public static void OnPrintDataStatusChanged(PrintDataStruct data, E_PRINT_STATE newState)
        {
            if (Printer.PrintDataStatusChanged != null)
            {
                Printer.PrintDataStatusChanged(data, new PrintEventArgs(newState.ToString()));
            }

        }
        /// <summary>
        /// 取得各打印机状态
        /// </summary>
        /// <returns></returns>
        public static string GetPrintersStatus()
        {
            ArrayList statusList = new ArrayList();
            // ToArray takes a snapshot, so the loop does not enumerate the dictionary while
            // GetPrinter may be adding to it.
            foreach (IPrinter printer in Printer.PrinterObjs.Values.ToArray())
            {
                statusList.Add(new PrinterStatus()
                {
                    PrinterID = printer.PrinterID,
                    IsNormal = printer.PrintState == E_PRINT_STATE.打印正常,
                    State = printer.PrintState.ToString(),
                });
            }
            return JsonTool.Serialize(statusList);
        }
        #endregion


        #region 取得本机打印机（暂时只用于显卡打印模式）


        /// <summary>
        /// 获取本机打印机（暂时用于显卡打印、CS兼容模式月饼打印）
        /// </summary>
        /// <returns></returns>
        public static BasePrinter GetLocalPrinter()
        {
            BasePrinter bmp = null;
            var localPrinterid = Com.Dalvedex.Common.Settings.GetLocalSetting<string>("localprinter", null);
            // "-1" means no local printer is configured; for any other value, including an unknown
            // ID, the method falls back to the scan below.
            if (localPrinterid != "-1")
            {
                bmp = GetPrinterData(localPrinterid);
            }
            if (bmp == null)
            {
                var ps = Com.Dalvedex.Data.BaseDataHandler.Instance.GetBasePrinterList();
                if (ps.Count <= 0) return bmp;
                for (int i = 0; i < ps.Count; i++)
                {
                    BasePrinter p = ps[i];
                    // Picks the first printer in list order whose comma-separated DanJuList holds
                    // one of the bill types 4 to 7. Tokens are compared exactly, so " 4" with a
                    // leading space does not match. An empty list returns null.
                    var arr = p.DanJuList.Split(',');
                    for (int j = 0; j < arr.Length; j++)
                    {
                        if (arr[j].Equals("4") || arr[j].Equals("5") || arr[j].Equals("6") || arr[j].Equals("7")) //: 账单【预结分】    : 账单【结账】  : 账单【反结账】 :  账单【加结账】
                        {
                            bmp = p;
                            break;
                        }
                    }
                    if (bmp != null) break;

                }
                return bmp;
            }
            else
            {
                return bmp;
            }


        }


        #endregion
    }
}
