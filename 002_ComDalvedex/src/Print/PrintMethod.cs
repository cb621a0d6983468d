/*
 * Builds receipt and kitchen slip text for a restaurant POS and holds it per printer until PrintIt
 * sends it. Each Generate method picks target printers from the cached printer list, the local
 * front-desk printer, a table's bound printer or floor (TMLCID) printers. It then asks a DanJu
 * subclass, chosen by slip type and paper type, for the text, and appends it through
 * AddPrinterContent. When the FastReport local settings are on, a method instead queues a closure
 * in actionQueue, and PrintIt runs these after the plain-text content has gone out. Queries go
 * through the optional shared IDbCommand when one is set, and otherwise through DataManager's own
 * connection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Linq;
using Com.Dalvedex.Data;
using Com.Dalvedex.Common;
using System.Text;
using Com.Dalvedex.Print;

namespace Com.Dalvedex.Print
{
    /// <summary>
    /// 打印单据方法类
    /// </summary>
    public class PrintMethod
    {
        /// <summary>
        /// Pending output keyed by printer UID. Each value lists text blocks in the order they were
        /// added. AddPrinterContent fills it and PrintIt sends each list as one job per printer.
        /// </summary>
        protected SortedList<string, ArrayList> printerContents;
        /// <summary>
        /// Deferred work, mostly FastReport printing. It is filled during generation and emptied by
        /// PrintIt only after all text in printerContents has been sent.
        /// </summary>
        protected QueueActionManager actionQueue;

        /// <summary>
        /// 数据库链接
        /// </summary>
        protected IDbCommand cmd;
        
        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public PrintMethod()
        {
            // With no command set, every query in this instance goes through DataManager's default
            // path until SetDataCommand is called.
            printerContents = new SortedList<string, ArrayList>();
            actionQueue = new QueueActionManager();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="cmd"></param>
        public PrintMethod(IDbCommand cmd)
        {
            // Both collections are created before the command is stored, so content can be queued
            // right after construction on either path.
            printerContents = new SortedList<string, ArrayList>();
            actionQueue = new QueueActionManager();
            // Storing the caller's command makes ExecuteQuery, ExecuteScalar, GetDanJu and the
            // serial-number generator run their queries on that command instead of opening their
            // own.
            SetDataCommand(cmd);
        }
        #endregion

        #region 设置数据连接
        /// <summary>
        /// 设置数据连接
        /// </summary>
        /// <param name="cmd"></param>
        public void SetDataCommand(IDbCommand cmd)
        {
            // Passing null here switches the instance back to DataManager's own connection.
            // PrintIt does the same thing on its own.
            this.cmd = cmd;
        }
        /// <summary>
        /// 执行数据库查询语句，返回查询结果
        /// </summary>
        /// <param name="strSql"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public DataTable ExecuteQuery(string strSql, object args)
        {

            // Every query helper in this class branches on cmd this way: null means DataManager
            // picks the connection, otherwise the caller's command is reused.
            if (object.Equals(cmd, null))
            {
               // The cast to dynamic defers the choice of DataManager overload to run time, based
               // on the actual type of args. Callers in this class pass null.
               return DataManager.Instance.ExecuteQueryReturnTable(strSql, (dynamic)args);
            }
            else
            { 
              // This is the same query run on the shared command. The result table comes from
              // DataManager in both branches.
              return DataManager.Instance.ExecuteQuery(cmd, strSql, (dynamic)args);
            }
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSqlValue(string value)
        {
            // Doubles each single quote so the value stays inside a quoted SQL literal, for
            // example a'b becomes a''b. A null input stays null and concatenates as an empty
            // string.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 执行SQL，获得首行首列，但字段名不限
        /// </summary>
        /// <param name="strSql"></param>
        /// <returns></returns>
        public object ExecuteScalar(string strSql)
        {
            // Returns the first column of the first row, whatever the column is named. A missing
            // row comes back as whatever DataManager returns for no result, which callers here
            // treat as null.
            if (object.Equals(cmd, null))
                return DataManager.Instance.ExecuteScalar(strSql);
            return DataManager.Instance.ExecuteScalar(cmd, strSql);
        }
        /// <summary>
        /// 获取本机配置
        /// </summary>
        /// <returns></returns>
        protected string GetLocalParamsValue(string key, string defaultVal)
        {
            // Reads a per-machine parameter, falling back to defaultVal. The notice-slip methods
            // use it for the useFastReportForTZD switch, while other methods use
            // Settings.GetLocalSetting instead.
            if (object.Equals(cmd, null))
                return Settings.GetLocalParamValue(key, defaultVal);
            return Settings.GetLocalParamValue(cmd, key, defaultVal);
        }

        /// <summary>
        /// 是否为多阶段（多单），用于打印单据处理
        /// </summary>
        /// <returns></returns>
        public bool IsMultiSongDan(string orderID)
        {
          
            // IFNULL maps a NULL SongDanNum to -1, so both a missing row (null scalar) and a NULL
            // column reach the -1 branch below.
            string sql = "SELECT IFNULL(SongDanNum,-1) FROM OrderInfo with(nolock) WHERE UID ='" + EscapeSqlValue(orderID) + "'";
            // The ?. and ?? turn a missing row into "-1" before parsing, so int.Parse only sees an
            // integer string.
            int num = int.Parse(ExecuteScalar(sql)?.ToString() ?? "-1");
            // An order not found in the live OrderInfo table is looked up again in HisOrderInfo
            // under the same UID.
            if (num == -1)
            {
                sql = "SELECT IFNULL(SongDanNum,-1) FROM HisOrderInfo with(nolock) WHERE UID ='" + EscapeSqlValue(orderID) + "'";
                num = int.Parse(ExecuteScalar(sql)?.ToString() ?? "-1");
            }
            // Example: live row SongDanNum 2 gives true. No row in either table gives -1, then 0,
            // then false. A value of 1 also gives false.
            if (num == -1)
                num = 0;
            // Only more than one send counts as multi-send.
            return (num > 1);
        }

        /// <summary>
        /// 添加打印机内容
        /// </summary>
        /// <param name="printerID"></param>
        /// <param name="content"></param>
        public void AddPrinterContent(string printerID, string content)
        {
            // The first content for a printer creates its list. Later calls append, so repeated
            // identical content prints as extra copies.
            if (!printerContents.ContainsKey(printerID))
            {                
                ArrayList list = new ArrayList();
                list.Add(content);
                this.printerContents.Add(printerID, list);
            }
            else
            {
                // Order within a printer's list is kept, and PrintIt sends the list in that order.
                this.printerContents[printerID].Add(content);
            }
        }
        /// <summary>
        /// 得到本机绑定的默认打印机的唯一编号
        /// </summary>
        /// <returns></returns>
        public string GetLocalPrinterID()
        {
            // Gives the UID of the printer bound to this machine, or an empty string when none is
            // bound.
            BasePrinter localPrinter = this.GetLocalPrinter();
            if (localPrinter != null)
            {
                return localPrinter.UID;
            }
            else
            {
                // GenerateTongZhiDan and GenerateTongZhiDanForMember compare against this empty
                // value to tell that there is no front-desk printer.
                return string.Empty;
            }
        }
        /// <summary>
        /// 获取桌台、单据类型对应的打印机列表
        /// </summary>
        /// <param name="tmlcID">厅名楼层ID</param>
        /// <param name="danju">单据类型</param>
        /// <returns></returns>
        public List<BasePrinter> GetPrinter(string tmlcID, E_DANJU danju)
        {
            // Returns every cached printer that accepts slip type danju and, when tmlcID is given,
            // serves that floor. The list is empty when nothing matches.
            List<BasePrinter> list = new List<BasePrinter>();
            var printerList = BaseDataHandler.Instance.GetBasePrinterList();
            // An empty cache returns the fresh empty list, never null.
            if(printerList.Count <= 0)
                return list;
            foreach (BasePrinter printer in printerList)
            {
                // An empty tmlcID skips the floor check, so all printers with the slip type
                // qualify.
                if ((string.IsNullOrEmpty(tmlcID) || JudgeLouCengDish(printer, tmlcID)))
                {
                    // DanJuList is a comma-separated list of slip-type numbers, compared as exact
                    // strings after Split.
                    var danjuList = printer.DanJuList.Split(',');
                    foreach (var item in danjuList)
                    {
                        // The enum's integer value is turned into text. For a value of 3, the list
                        // "1,3" matches but "13" does not.
                        if (item.Equals(((int)danju).ToString()))
                        {
                            list.Add(printer);
                            // The break stops the scan of this printer's list, so a printer is
                            // added at most once.
                            break;
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 获取本机局域网打印机
        /// </summary>
        /// <returns></returns>
        public BasePrinter GetLocalPrinter()
        {
            // Goes straight to the BaseDataHandler cache and ignores cmd.
            return BaseDataHandler.Instance.GetLocalPrinter();
        }
        /// <summary>
        /// 开始真正地打印
        /// </summary>
        public void PrintIt()
        {
            // Keys come out in the SortedList's comparer order, so printers are served in UID
            // order, not in the order content was added.
            foreach (string printerID in printerContents.Keys)
            {
                ArrayList contentList = printerContents[printerID];
                // The whole list for one printer is handed over in a single call, with an empty
                // third argument.
                Printer.PrintContents(printerID, contentList, "");
            }
            // Clearing cmd here means any queued action that queries through this instance, such
            // as PrintZhiZuoDanWithFastReport, runs on DataManager's own connection rather than
            // the caller's command.
            this.cmd = null;
            // Queued actions run strictly after all text content has been sent. Pop removes each
            // one before it runs, so the queue is empty afterwards while printerContents is left
            // as it is.
            while (!actionQueue.IsEmpty)
            {               
                // Pop returns the delegate and the trailing () invokes it at once, in the order
                // given by QueueActionManager.
                actionQueue.Pop()();
            }
        }
        #endregion

        #region 单据类

        /// <summary>
        /// 获取单据类对象
        /// </summary>
        /// <param name="danju"></param>
        /// <returns></returns>
        public DanJu GetDanJu(E_DANJU danju)
        {
            // The cmd overload lets the slip object run its own queries on the caller's command.
            if (cmd != null)
                return DanJu.GetDanJu(danju, cmd);
            else
                return DanJu.GetDanJu(danju);
        }

        /// <summary>
        /// 获取单据类对象
        /// </summary>
        /// <param name="danju"></param>
        /// <returns></returns>
        public DanJu GetDanJu(E_DANJU danju, E_PAPER_TYPE type)
        {
            // Same as above, with the paper type chosen from the target printer so the layout fits
            // its width.
            if (cmd != null)
                return DanJu.GetDanJu(danju, cmd, type);
            else
                return DanJu.GetDanJu(danju, type);
        }
        #endregion
        #region 制作单、总单相关
        /// <summary>
        /// Guards the read-modify-write of the serial parameter inside this process, so two callers
        /// never get the same number from one read.
        /// </summary>
        private static object lockObj = new object();//同步对象
        /// <summary>
        /// 生成厨打总单编号（独立线程）
        /// </summary>
        public static string GenerateZhiZuoZongDanSerialNum()
        {
            // Holds DataManager's shared lock while it opens, uses and closes a connection of its
            // own. The inner overload then also takes lockObj.
            lock (DataManager.GetLockedDataObject())
            {
                IDbConnection conn = null;
                try
                {
                    conn = DataManager.Instance.GetConnection();
                    // The CreateCommand result goes to the overload below. The finally block runs
                    // after this return has been evaluated.
                    return GenerateZhiZuoZongDanSerialNum(conn.CreateCommand());
                }
                catch (Exception ex)
                {
                    Log.WriteLog("PrintMethod GenerateZhiZuoZongDanSerialNum():\r\n" + ex.ToString());
                    // Any failure, including connection failure, is logged and returns null.
                    // GenerateZhiZuoDan passes that null on as the serial text.
                    return null;
                }
                finally
                {
                    // Runs on success and failure alike. conn may still be null if GetConnection
                    // threw.
                    DataManager.Instance.CloseConnection(conn);
                }
            }            
        }
        /// <summary>
        /// 生成厨打总单编号（独立线程）
        /// </summary>
        public static string GenerateZhiZuoZongDanSerialNum(IDbCommand cmd)
        {
            // Numbers are kept per machine in the local parameter ZhiZuoZongDanTotalNum and reset
            // when the meal-period date changes.
            lock (lockObj)
            {
                // A missing parameter means no number has been handed out on this machine yet.
                LocalParams lp = Settings.GetLocalParam(cmd, "ZhiZuoZongDanTotalNum");
                if (null == lp)
                {
                    // Stores "00001" and returns "-00001", so the next call within the same meal
                    // period gives "-00002".
                    Settings.SetLocalParam(cmd, "ZhiZuoZongDanTotalNum", "00001");
                    return "-00001";
                }
                else
                {
                    // Both times are turned into meal-period dates through CanBieHandler, so the
                    // reset follows meal periods, not calendar midnight.
                    DateTime lpTime = CanBieHandler.Instance.GetCanBieDate(lp.UpdateTime);
                    DateTime currentSysTime = CanBieHandler.Instance.GetCanBieDate(DateTime.Now);
                    // When the stored update falls in an earlier meal period than now, the counter
                    // restarts at 00001.
                    if (lpTime.CompareTo(currentSysTime) < 0)
                    {
                        Settings.SetLocalParam(cmd, "ZhiZuoZongDanTotalNum", "00001");
                        return "-00001";
                    }
                    // The current stored value is read again here, so the increment works from
                    // what is in the table right now.
                    string localNum = Settings.GetLocalParamValue(cmd, "ZhiZuoZongDanTotalNum", "00001");
                    int num = 1;
                    // A value that does not parse leaves num at 0 (TryParse sets 0 on failure), so
                    // the next number is 00001.
                    int.TryParse(localNum, out num);
                    // Example: stored "00041" gives 42, which becomes "00042". PadLeft only pads,
                    // so 99999 plus 1 gives the six-digit "100000".
                    string numStr = (num + 1).ToString().PadLeft(5, '0');
                    Settings.SetLocalParam(cmd, "ZhiZuoZongDanTotalNum", numStr);
                    // The leading dash is part of the returned text and is not stored.
                    return "-" + numStr;
                }
            }
        }

        /// <summary>
        /// 生成制作单、总单
        /// </summary>
        /// <param name="orderzhuotaiid"></param>
        public void GenerateZhiZuoDan(string orderzhuotaiid, List<Dictionary<string, object>> orderDishList, List<Dictionary<string, object>> orderPackageDishList, string songDanUserName, bool isMultiSongDan, int lianTaiNum = 1)
        {
            // Splits one order's dish lists by printer and queues either FastReport output or
            // plain-text production and/or total slips for each qualifying printer. It returns at
            // once when there are no printers.
            List<BasePrinter> printerList = BaseDataHandler.Instance.GetBasePrinterList();
            if(printerList.Count <= 0)
                return;
            bool isEnableZongDanSerialNum = false;
            // Serial numbers are added to total slips only when the system config is exactly "1".
            if (object.Equals(Settings.GetSystemConfig("ZhiZuoZongDanSerialNum", "0"), "1"))
            {
                isEnableZongDanSerialNum = true;
            }
            bool isAddDishMode = false;
            // In add-dish printer mode, printers are split into add-dish printers and normal
            // printers, and the order's send count decides which group gets the slips.
            if (Settings.GetSystemConfig("IsEnableAddDishPrinter", "0").Equals("1"))
            {               
                // Goes from the table-order UID to its order's SongDanNum. NULL counts as 0.
                string sql = "SELECT IFNULL(OrderInfo.SongDanNum,0) AS SongDanNum FROM OrderInfo with(nolock) INNER JOIN OrderZhuoTai with(nolock) ON OrderZhuoTai.OrderID = OrderInfo.UID WHERE OrderZhuoTai.UID = '" + EscapeSqlValue(orderzhuotaiid) + "'";
                // This runs on DataManager's default path even when cmd is set. A count above 1 (a
                // second or later send) selects add-dish printers.
                isAddDishMode = Convert.ToInt32(DataManager.Instance.ExecuteScalar(sql).ToString()) > 1;
            }
            foreach (BasePrinter printer in printerList)
            {
                // In DanJuList, "1" marks a printer for total slips and "2" for production slips.
                // A printer may take both.
                bool isHasZhiZuoDan = false, isHasZhiZuoZongDan = false;
                // The whole list is scanned, so the two flags are independent of order.
                string[] danjus = printer.DanJuList.Split(',');
                for (int j = 0; j < danjus.Count(); j++)
                {
                    if ("1" == danjus[j])
                    {
                        isHasZhiZuoZongDan = true;
                    }
                    if ("2" == danjus[j])
                    {                        
                        isHasZhiZuoDan = true;
                    }
                }
                // Printers that take neither slip type get nothing from this method.
                if ((!isHasZhiZuoDan && !isHasZhiZuoZongDan))
                {
                    continue;
                }

                // With the mode on, a printer is kept only when its IsAddDish flag equals
                // isAddDishMode. For example, on a first send (not add-dish mode) only printers
                // with IsAddDish false remain.
                if (Settings.GetSystemConfig("IsEnableAddDishPrinter", "0").Equals("1") && ((isAddDishMode && !printer.IsAddDish) || (!isAddDishMode && printer.IsAddDish)))
                {
                    continue;
                }

                // The table's floor is looked up for each printer on each pass of the loop. An
                // empty result lets any printer through in JudgeLouCengDish.
                string caipinlouceng = this.GetRelatedLouCengID(orderzhuotaiid);
                if (!this.JudgeLouCengDish(printer, caipinlouceng))
                {
                    continue;
                }

                List<Dictionary<string, object>> printDishList = new List<Dictionary<string, object>>();
                List<Dictionary<string, object>> printPackageDishList = new List<Dictionary<string, object>>();

                // Only top-level package items are taken: no ParentID key, a null value, or a
                // blank value.
                foreach (Dictionary<string, object> orderPackageDishInfo in orderPackageDishList)
                {
                    // Nested items are left out here and are expected to be printed by the slip
                    // classes through their parents.
                    if (!orderPackageDishInfo.ContainsKey("ParentID") || object.Equals(orderPackageDishInfo["ParentID"], null) || string.IsNullOrEmpty(orderPackageDishInfo["ParentID"].ToString().Trim()))
                    {
                        // Each printer works on a clone, because JudgePrintDish rewrites ZuoFaIDs
                        // and ZuoFaNames. The caller's dictionaries and the next printer's view
                        // stay unchanged.
                        Dictionary<string, object> info = (Dictionary<string, object>)CommonTool.CloneObject(orderPackageDishInfo);
                        if(JudgePrintDish(printer, info))
                            printPackageDishList.Add(info);
                    }
                }

                // Top-level ordered dishes are filtered the same way, after the package items,
                // because package heads depend on them.
                foreach (Dictionary<string, object> orderDishInfo in orderDishList)
                {
                    if (!orderDishInfo.ContainsKey("ParentID") || object.Equals(orderDishInfo["ParentID"], null) || string.IsNullOrEmpty(orderDishInfo["ParentID"].ToString().Trim()))
                    {
                        Dictionary<string, object> info = (Dictionary<string, object>)CommonTool.CloneObject(orderDishInfo);
                        // A package head is printed on this printer only if at least one of its
                        // items passed the filter above, linked by OrderZhuoTaiDishID equal to the
                        // head's UID. The head's own dish settings are not checked.
                        if (CommonTool.ConvertToBool(info["IsPackage"]))
                        {
                            bool isAdd = false;
                            // A linear search over this printer's package items. The first match
                            // is enough.
                            foreach (Dictionary<string, object> printPackageDishInfo in printPackageDishList)
                            {
                                if (printPackageDishInfo["OrderZhuoTaiDishID"].ToString().Equals(info["UID"].ToString()))
                                {
                                    isAdd = true;
                                    break;
                                }
                            }
                            // A package with no matching item prints nothing here, even when the
                            // package dish itself would match the printer.
                            if (isAdd)
                                printDishList.Add(info);
                        }
                        else
                        {
                            // Ordinary dishes go through the printer's dish, type and
                            // cooking-method filter, which may trim their ZuoFa fields.
                            if(JudgePrintDish(printer, info))
                                printDishList.Add(info);
                        }
                    }
                }

                // A printer left with no dishes gets no slip, even when package items matched.
                if (printDishList.Count <= 0)
                    continue;

                // Both local switches must be "1". This path is queued and prints only when
                // PrintIt runs.
                if (Settings.GetLocalSetting<string>("useFastReportForDJ", "0").Equals("1") && Settings.GetLocalSetting<string>("useFastReportForZZD", "0").Equals("1"))
                {
                    // The lambda captures this iteration's printer and lists, so each queued
                    // action prints its own subset.
                    this.actionQueue.Add(() => {
                        this.PrintZhiZuoDanWithFastReport(printer.UID, printDishList, printPackageDishList);                        
                    });
                }
                else
                {
                    // Paper and printer types are stored as integers on the printer and cast to
                    // the enums here.
                    E_PAPER_TYPE paperType = (E_PAPER_TYPE)printer.PaperType;
                    E_PRINTER_TYPE printerType = (E_PRINTER_TYPE)printer.PrinterType;
                    string danJuStr = "";
                    // Label printers get only a label production slip, whatever their DanJuList
                    // says. All other types follow the "1"/"2" flags.
                    switch (printerType)
                    {
                       
                        // Both the ordinary and the network label printer types take this branch.
                        case E_PRINTER_TYPE.标签打印机:
                        case E_PRINTER_TYPE.网络标签打印机:
                            BiaoQianZhiZuoDan biaoQianZhiZuoDan = (BiaoQianZhiZuoDan)GetDanJu(E_DANJU.标签制作单, paperType);
                            biaoQianZhiZuoDan.Printer = Com.Dalvedex.Common.EntityTool.ToDictionary<Com.Dalvedex.Data.BasePrinter>(printer);
                            danJuStr += biaoQianZhiZuoDan.Generate(orderzhuotaiid, printDishList, printPackageDishList, Convert.ToInt32(biaoQianZhiZuoDan.Printer["PaperType"].ToString()));
                            break;
                        default:
                            // When a printer takes both kinds, the total slip text comes first and
                            // the production slip is appended to the same string, so they print as
                            // one job in that order.
                            if (isHasZhiZuoZongDan)
                            {
                                ZhiZuoZongDan zhiZuoZongDan = (ZhiZuoZongDan)GetDanJu(E_DANJU.制作总单, paperType);
                                zhiZuoZongDan.SongDanUser = songDanUserName;
                                zhiZuoZongDan.Printer = Com.Dalvedex.Common.EntityTool.ToDictionary<Com.Dalvedex.Data.BasePrinter>(printer);
                                zhiZuoZongDan.IsMultiSongDan = isMultiSongDan;
                                zhiZuoZongDan.LianTaiNum = lianTaiNum;
                                var num = "";
                                if (isEnableZongDanSerialNum)
                                {
                                    // A serial is taken only when enabled, on the shared command
                                    // if present. Otherwise the serial is an empty string, or null
                                    // if generation failed.
                                    num = (cmd == null) ? GenerateZhiZuoZongDanSerialNum() : GenerateZhiZuoZongDanSerialNum(cmd);
                                }
                                // The serial text goes to the slip generator as is, for example
                                // "-00003".
                                danJuStr += zhiZuoZongDan.Generate(orderzhuotaiid, printDishList, printPackageDishList, num);
                            }
                            // The production slip gets the same multi-send and table-count details
                            // as the total slip, but no sender name or serial.
                            if (isHasZhiZuoDan)
                            {
                                ZhiZuoDan zhiZuoDan = (ZhiZuoDan)GetDanJu(E_DANJU.制作单, paperType);
                                zhiZuoDan.Printer = Com.Dalvedex.Common.EntityTool.ToDictionary<Com.Dalvedex.Data.BasePrinter>(printer);
                                zhiZuoDan.IsMultiSongDan = isMultiSongDan;
                                zhiZuoDan.LianTaiNum = lianTaiNum;
                                danJuStr += zhiZuoDan.Generate(orderzhuotaiid, printDishList, printPackageDishList);
                            }
                            break;
                    }
                    // Only non-empty text is queued, so a slip generator that returns nothing adds
                    // no job.
                    if (!string.IsNullOrEmpty(danJuStr))
                        AddPrinterContent(printer.UID, danJuStr);
                }
            }
        }
        #endregion

        /// <summary>
        /// Adds a DishName2 entry to each dictionary from one full BaseDish read, and returns the
        /// same list object after changing it in place.
        /// </summary>
        private List<Dictionary<string, object>> GetFastReportOrderDishList(List<Dictionary<string, object>> orderDishList)
        {
            // Loads every dish's UID and second name once, so lookups below need no further
            // queries.
            DataTable dishTable = this.ExecuteQuery("SELECT UID,DishName2  FROM BaseDish with(nolock)", null);
            if (Equals(null, dishTable))
            {
                return orderDishList;
            }
            foreach (Dictionary<string, object> item in orderDishList)
            {
                string dishName2 = "";
                // Rows are matched on UID through DataTable.Select. A missing DishID gives an
                // empty key and matches nothing.
                DataRow[] rowArray = dishTable.Select("UID = '" + item["DishID"]?.ToString() + "'");
                if (rowArray.Length != 0)
                {
                    dishName2 = rowArray[0]["DishName2"].ToString();
                }
                // Dictionary.Add throws if DishName2 is already present, so each list may pass
                // through this method only once. Dishes with no match get "".
                item.Add("DishName2", dishName2);
            }
            return orderDishList;
        }

        /// <summary>
        /// Runs from the action queue after PrintIt. It adds second names, nests each package's
        /// items under its head as tcList, and sends the heads as JSON to the FastReport template.
        /// </summary>
        protected void PrintZhiZuoDanWithFastReport(string printerID,List<Dictionary<string, object>> orderDishList, List<Dictionary<string, object>> orderPackageDishList)
        {
            // Both lists gain DishName2 before nesting, so package items carry it inside tcList as
            // well.
            orderDishList = this.GetFastReportOrderDishList(orderDishList);
            orderPackageDishList = this.GetFastReportOrderDishList(orderPackageDishList);
            string cbName = DataTool.GetCurrentCanBie().CBName.Trim();
            // Only entries whose IsPackage converts to true get a tcList. Other dishes are
            // serialized as they are.
            foreach (Dictionary<string, object> orderDishInfo in orderDishList)
            {
                if (CommonTool.ConvertToBool(orderDishInfo["IsPackage"]))
                {
                    var tcList = new List<Dictionary<string, object>>();
                    foreach (Dictionary<string, object> orderPackageDishInfo in orderPackageDishList)
                    {
                        // object.Equals on boxed values needs both the same type and value, so the
                        // two IDs must be stored with the same type to link.
                        if (object.Equals(orderPackageDishInfo["OrderZhuoTaiDishID"], orderDishInfo["UID"]))
                        {
                            tcList.Add(orderPackageDishInfo);
                        }
                    }                    
                    // The indexer sets or replaces tcList, so a repeated pass overwrites instead
                    // of throwing.
                    orderDishInfo["tcList"] = tcList;
                }
            }
            // An empty list sends nothing, so the template is never called with no dishes.
            if (orderDishList.Count > 0)
            {
                Templete.FastReportCommon cmm = new Templete.FastReportCommon();
                cmm.ZhiZuoDanFastReportPrint(printerID, Com.Dalvedex.Common.JsonTool.Serialize(orderDishList));
            }
        }

        #region 结帐单相关
        /// <summary>
        /// 生成结帐单
        /// </summary>
        /// <param name="orderid"></param>
        /// <param name="isOpenQianXiang"></param>
        /// <param name="isWeiXin"></param>
        /// <param name="isWaiMai"></param>
        /// <param name="isBuDa">补打时，菜品名称要调用DishName2</param>
        /// <param name="isPrintFaPiao">打印发票</param>
        public void GenerateJieZhangDan(string orderid, bool isOpenQianXiang = false, bool isWeiXin = false, bool isWaiMai = false, bool isBuDa = false, bool isPrintFaPiao=false)
        {
            // With both FastReport switches on, the whole bill is produced and printed by the
            // template in PrintIt. No printer is chosen here.
            if (Settings.GetLocalSetting<string>("useFastReportForDJ", "0").Equals("1") && Settings.GetLocalSetting<string>("useFastReportForJZD", "0").Equals("1"))
            {
                this.actionQueue.Add(() =>
                {
                    Templete.FastReportCommon cmm = new Templete.FastReportCommon();
                    cmm.JieZhangDanFastReport(orderid, isBuDa, "print", null);
                });
            }
            else
            {
                BasePrinter printer = null;
                // When bills are set to come from the ZhenDa printer, the last qualifying ZhenDa
                // printer is tried first.
                if (Settings.GetSystemConfig("IsPrintJieZhangDanFromZhenDa", "0") == "1")
                {
                    printer = this.GetZhenDaPrinterForLocal();
                }
                // If that setting is off or no ZhenDa printer qualifies, the machine's front-desk
                // printer is used.
                if (Equals(null, printer))
                {
                    printer = this.GetLocalPrinter();
                }
                // With neither printer available nothing is queued. Only a log line records the
                // order ID.
                if (Equals(null, printer))
                {
                    Log.WriteLog("PrintMethod GenerateJieZhangDan():\r\n未设置前台打印机。orderid:" + orderid);
                    return;
                }
                // The bill layout follows the chosen printer's paper width.
                E_PAPER_TYPE danJuPaperType = (E_PAPER_TYPE)printer.PaperType;
                var danju = (JieZhangDan)GetDanJu(E_DANJU.结账单, danJuPaperType);
                string danJu = danju.Generate(orderid, isOpenQianXiang, isWeiXin, isWaiMai, isBuDa, isPrintFaPiao);
                if (!string.IsNullOrEmpty(danJu))
                    AddPrinterContent(printer.UID, danJu);
            }
        }

        /// <summary>
        /// A bill variant that sends takeout bills to a configured printer first and never prints
        /// an invoice.
        /// </summary>
        public void GenerateJieZhangDanForShangYou(string orderid, bool isOpenQianXiang, bool isWeiXin, bool isWaiMai, bool isBuDa)
        {
            if (Settings.GetLocalSetting<string>("useFastReportForDJ", "0").Equals("1") && Settings.GetLocalSetting<string>("useFastReportForJZD", "0").Equals("1"))
            {
                this.actionQueue.Add(() =>
                {
                    Templete.FastReportCommon cmm = new Templete.FastReportCommon();
                    cmm.JieZhangDanFastReport(orderid, isBuDa, "print", null);
                });
            }
            else
            {
                Com.Dalvedex.Data.BasePrinter printer = null;
                // A takeout printer is looked up only for takeout orders with a non-blank
                // WaiMaiDanPrinter UID.
                if (isWaiMai)
                {
                    string waimaiPrinter = Settings.GetSystemConfig("WaiMaiDanPrinter", "");
                    if (!string.IsNullOrWhiteSpace(waimaiPrinter))
                    {
                        // The entity is read straight from the database, not from
                        // BaseDataHandler's cache.
                        printer = EntityTool.GetEntity<Com.Dalvedex.Data.BasePrinter>("UID ='" + EscapeSqlValue(waimaiPrinter) + "'", "");
                    }
                }
                // A disabled takeout printer counts as missing, and the front-desk printer is used
                // instead.
                if (Equals(null, printer) || !printer.IsEnable)
                {
                    printer = this.GetLocalPrinter();
                }
                if (Equals(null, printer))
                {
                    Log.WriteLog("PrintMethod generateJieZhangDanForShangYou():\r\n未设置打印机。orderid:" + orderid);
                    return;
                }
                E_PAPER_TYPE danJuPaperType = (E_PAPER_TYPE)printer.PaperType;
                var danju = (JieZhangDan)GetDanJu(E_DANJU.结账单, danJuPaperType);
                // The last flag is fixed to false here, while GenerateJieZhangDan passes
                // isPrintFaPiao.
                string danJu = danju.Generate(orderid, isOpenQianXiang, isWeiXin, isWaiMai, isBuDa, false);
                if (!string.IsNullOrEmpty(danJu))
                    AddPrinterContent(printer.UID, danJu);
            }
        }

        /// <summary>
        /// 获取结帐单内容（CBS）
        /// </summary>
        /// <param name="orderid"></param>
        /// <param name="paperType"></param>
        /// <param name="isOpenQianXiang"></param>
        /// <param name="isWeiXin"></param>
        /// <param name="isWaiMai"></param>
        /// <returns></returns>
        public string GetJieZhangDanJu(string orderid, E_PAPER_TYPE paperType, bool isOpenQianXiang = false, bool isWeiXin = false, bool isWaiMai = false, bool isBuDa = false)
        {
            // Returns bill text without queuing it, so callers can print or show it themselves. No
            // invoice flag is passed.
            var danju = (JieZhangDan)GetDanJu(E_DANJU.结账单, paperType);
            return danju.Generate(orderid, isOpenQianXiang, isWeiXin, isWaiMai, isBuDa, false);
        }

        /// <summary>
        /// 获取本站点上绑定的贞达联控打印机
        /// </summary>
        /// <returns></returns>
        public BasePrinter GetZhenDaPrinterForLocal()
        {
            // Scans every cached printer. Each ZhenDa printer that lists slip type 4, 5, 6 or 7
            // replaces the previous pick, so the last such printer in the list is returned, or
            // null.
            List<BasePrinter> basePrinters = BaseDataHandler.Instance.GetBasePrinterList();
            if (basePrinters.Count <= 0)
                return null;
            // Stays null when no printer qualifies, which sends GenerateJieZhangDan to the local
            // printer.
            BasePrinter ret = null;
            foreach (BasePrinter printer in basePrinters)
            {
                if (printer.IfZhenDa)//贞达打印机
                {
                    var danjuLisr = printer.DanJuList.Split(',');
                    for (int i = 0; i < danjuLisr.Length; i++)
                    {
                        // The types are compared as exact strings after Split, so "14" does not
                        // count as "4".
                        if (danjuLisr[i].Equals("4") || danjuLisr[i].Equals("5")|| danjuLisr[i].Equals("6") || danjuLisr[i].Equals("7"))
                        {
                            // The break leaves only the inner loop. The outer loop goes on, and a
                            // later match overwrites ret.
                            ret = printer;
                            break;
                        }
                    }
                };
            }
            return ret;
        }
        #endregion

        #region 对账单
        /// <summary>
        /// 生成对账单(移动端用，已办相关使用)
        /// </summary> 
        /// <param name="orderZhuoTai"></param>
        /// <param name="printNum"></param>
        /// <param name="isFromMobile"></param>
        public void GenerateDuiZhangDan(Dictionary<string, object> orderZhuoTai, int printNum, bool isFromMobile)
        {
            // The zone flag is true only for mobile requests when
            // IsPrintMobileDZDFromQianTaiPrinter is "0". With its default "1", mobile statements
            // go to the front-desk printer unless a table printer applies. The dictionary must
            // hold OrderID and UID.
            this.GenerateDuiZhangDanForSongDan(orderZhuoTai["OrderID"].ToString(), orderZhuoTai["UID"].ToString(), false, false, isFromMobile && Settings.GetSystemConfig("IsPrintMobileDZDFromQianTaiPrinter", "1").Equals("0"), printNum, isFromMobile);
        }
        /// <summary>
        /// 生成对账单(移动端送单用)
        /// </summary>
        /// <param name="orderid"></param>
        /// <param name="isWaiMai"></param>
        /// <param name="isZonePrinting"></param>
        public void GenerateDuiZhangDanForSongDan(string orderid, string orderzhuotaiid, bool isWeiXin, bool isWaiMai, bool isZonePrinting, int printNum, bool isFromMobile = false)
        {
            // Printers are chosen in this order: the table's own printer (mobile requests with
            // ZhuoTaiPrinter on), then the local printer, or the floor's statement printers when
            // zoned. Every chosen printer gets printNum copies.
            if (Settings.GetLocalSetting<string>("useFastReportForDJ", "0").Equals("1") && Settings.GetLocalSetting<string>("useFastReportForDZD", "0").Equals("1"))
            {
                this.actionQueue.Add(() =>
                {
                    Templete.FastReportCommon cmm = new Templete.FastReportCommon();
                    cmm.DuiZhangDanFastReport(orderid, "print",  "");
                });
            }
            else
            {
                List<BasePrinter> printerList = new List<BasePrinter>();
                //移动端，并且桌台打印
                if (isFromMobile && Settings.GetSystemConfig("ZhuoTaiPrinter", "0").Equals("1"))
                {
                    // The table-order row and its ZhuoTaiID must exist in this branch, since the
                    // result is indexed without a null check.
                    Dictionary<string, object> dic = this.GetOrderZhuoTai(orderzhuotaiid);
                    var pt = this.GetZhuoTaiPrinter(dic["ZhuoTaiID"].ToString());
                    if (!Equals(null, pt))
                    {
                        printerList.Add(pt);
                    }
                }
                // Falls back only when no table printer was found, so a bound table printer
                // overrides the zone setting.
                if (printerList.Count <= 0)
                {
                    if (!isZonePrinting)
                    {
                        BasePrinter printer = this.GetLocalPrinter();
                        if (!Equals(null, printer))
                        {
                            printerList.Add(printer);
                        }
                    }
                    else
                    {
                        // Zone printing selects every printer on the table's floor that lists the
                        // statement slip type. There may be more than one.
                        printerList = this.GetPrinter(GetRelatedLouCengID(orderzhuotaiid), E_DANJU.对账单);
                    }
                }
               
                // Nothing is queued without a printer. The failure is only logged.
                if (printerList.Count <= 0)
                {
                    Log.WriteLog("PrintMethod generateDuiZhangDanForSongDan():\r\n未找到可供打印的打印机。orderid:"+orderid);
                    return;
                }
                // Each printer's text is generated for its own paper type, so printers with
                // different widths get different layouts.
                foreach (BasePrinter print in printerList)
                {
                    this.GenerateDuiZhangDan(orderid, print, isWeiXin, isWaiMai, printNum);
                }
            }
        }
        /// <summary>
        /// 获取桌台打印机
        /// </summary>
        /// <param name="zhuoTaiID"></param>
        /// <returns></returns>
        public BasePrinter GetZhuoTaiPrinter(string zhuoTaiID)
        {
            // Returns null when the table is unknown or has no bound printer ID. Otherwise it
            // returns what the printer cache gives for that ID, which may also be null.
            BaseZhuoTai zhuo = BaseDataHandler.Instance.GetBaseZhuoTai(zhuoTaiID);
            if (Equals(null, zhuo))
            {
                return null;
            }
            // A blank PrinterID means the table has no printer of its own.
            if (!string.IsNullOrWhiteSpace(zhuo.PrinterID))
            {
                return BaseDataHandler.Instance.GetBasePrinter(zhuo.PrinterID);
            }
            return null;
        }

        /// <summary>
        /// 生成对账单
        /// </summary>
        /// <param name="orderid"></param>
        /// <param name="Printer"></param>
        /// <param name="isWeiXin"></param>
        /// <param name="isWaiMai"></param>
        /// <param name="printNum"></param>
        protected void GenerateDuiZhangDan(string orderid, BasePrinter Printer, bool isWeiXin, bool isWaiMai, int printNum)
        {
            // The statement is generated once and queued printNum times. A printNum of 0 or less
            // queues nothing.
            E_PAPER_TYPE danJuPaperType =(E_PAPER_TYPE)Printer.PaperType;
            DuiZhangDan danju = (DuiZhangDan)GetDanJu(E_DANJU.对账单, danJuPaperType);
            string danJu = danju.Generate(orderid, isWeiXin, isWaiMai);
            // The repeated entries in the printer's list become separate copies when PrintIt sends
            // them.
            for (int i = 0; i < printNum; i++)
            {
                AddPrinterContent(Printer.UID, danJu);
            }
        }

        /// <summary>
        /// 获取对账单
        /// </summary>
        /// <param name="orderid"></param>
        /// <param name="paperType"></param>
        /// <returns></returns>
        public string GetDuiZhangDanJu(string orderid, E_PAPER_TYPE paperType)
        {
            // Both flags are false, so the text has no WeChat or takeout variant, and nothing is
            // queued.
            DuiZhangDan danju = (DuiZhangDan)GetDanJu(E_DANJU.对账单, paperType);
            return danju.Generate(orderid, false, false);
        }
        #endregion

        #region 客用单
        /// <summary>
        /// 生成客用单。客用单/便签/收银挂单
        /// </summary>
        /// <param name="orderzhuotaiid"></param>
        /// <param name="printNum"></param>
        public void GenerateKeYongDan(string orderzhuotaiid, int printNum, bool isZonePrinting, bool isFromMobile = false)
        {
            // Nothing prints when the table order is missing or has no table.
            var orderZt = this.GetOrderZhuoTai(orderzhuotaiid);
            if (Equals(null, orderZt) || string.IsNullOrWhiteSpace(orderZt["ZhuoTaiID"].ToString()))
            {
                return;
            }
            // Only orders still in OrderInfo print a guest slip, since HisOrderInfo is not checked
            // here.
            var sql = "SELECT * FROM OrderInfo with(nolock) WHERE UID='" + EscapeSqlValue(orderZt["OrderID"]?.ToString()) + "'";
            var orderDt = this.ExecuteQuery(sql, null);
            // An empty result table ends the method with nothing queued on either path.
            if (orderDt.Rows.Count <= 0)
            {
                return;
            }
            // The FastReport path needs the order row as JSON, which is why OrderInfo is read
            // before this branch.
            if (Settings.GetLocalSetting<string>("useFastReportForDJ", "0").Equals("1") && Settings.GetLocalSetting<string>("useFastReportForKYD", "0").Equals("1"))
            {
                // The row is turned into a dictionary now, so the queued action serializes data
                // read at call time, not at PrintIt time.
                var orderInfo = EntityTool.ToDictionary(orderDt.Rows[0]);
                if (Equals(null, orderInfo))
                {
                    return;
                }
                // The template gets the serialized order, the table-order UID and the "print" mode
                // when PrintIt runs.
                this.actionQueue.Add(() =>
                {
                    Templete.FastReportCommon cmm = new Templete.FastReportCommon();
                    cmm.KeYongDanFastReport(Com.Dalvedex.Common.JsonTool.Serialize(orderInfo), orderzhuotaiid, "print");
                });
            }
            else
            {
                // Printers are chosen in order: for mobile or zone requests, the table's printer
                // when ZhuoTaiPrinter is on, or else the floor's guest-slip printers; then the
                // local printer as a fallback.
                List<BasePrinter> printerList = new List<BasePrinter>();
                //移动端或区域打印
                if (isFromMobile || isZonePrinting)
                {
                    // With ZhuoTaiPrinter on and no printer bound to the table, floor printers are
                    // not tried. The local printer is used next.
                    if (Settings.GetSystemConfig("ZhuoTaiPrinter", "0").Equals("1"))
                    {
                        var pt = this.GetZhuoTaiPrinter(orderZt["ZhuoTaiID"].ToString());
                        if (!Equals(null, pt))
                        {
                            printerList.Add(pt);
                        }
                    }
                    else
                    {
                        // Every printer on the table's floor that lists the guest slip type
                        // qualifies.
                        printerList = this.GetPrinter(GetRelatedLouCengID(orderzhuotaiid), E_DANJU.客用单);
                    }
                }
               
                //如果为空，取本地
                if (printerList.Count <= 0)
                {
                    // Desktop requests that are neither mobile nor zoned always come here.
                    BasePrinter printer = this.GetLocalPrinter();
                    if (!Equals(null, printer))
                    {
                        printerList.Add(printer);
                    }
                }                
                // Only a log line records the missing printer.
                if (printerList.Count <= 0)
                {
                    Log.WriteLog("PrintMethod generateKeYongDan():\r\n未找到可供打印的打印机。orderzhuotaiid:" + orderzhuotaiid);
                    return;
                }
                foreach (BasePrinter print in printerList)
                {
                    // Text is built per printer for its paper type and queued printNum times.
                    string danJu = this.GetKeYongDanJu(orderzhuotaiid, (E_PAPER_TYPE)print.PaperType);
                    for (int i = 0; i < printNum; i++)
                    {
                        this.AddPrinterContent(print.UID, danJu);
                    }
                }
            }
        }


        /// <summary>
        /// 获取客用单内容
        /// </summary>
        /// <param name="orderzhuotaiid"></param>
        /// <param name="paperType"></param>
        /// <returns></returns>
        public string GetKeYongDanJu(string orderzhuotaiid, E_PAPER_TYPE paperType)
        {           
            // Builds the guest slip for one table order without queuing it.
            KeYongDan danju = (KeYongDan)GetDanJu(E_DANJU.客用单, paperType);
            return danju.Generate(orderzhuotaiid);
        }
        #endregion

        #region 加菜单
        /// <summary>
        /// 生成加菜单
        /// </summary>
        /// <param name="orderzhuotaiid">台位点菜单中的ID</param>
        /// <param name="orderDishList">点菜，新点的菜的数据表</param>
        /// <param name="isZonePrinting">是否区域打印</param>
        public void GenerateJiaCaiDan(string orderzhuotaiid, List<Dictionary<string, object>> orderDishList, List<Dictionary<string, object>> orderPackageDishList, bool isZonePrinting, int lianTaiNum = 1)
        {
            // Builds the add-dish slip for newly ordered dishes. Zone requests use the table
            // printer or the floor's guest-slip printers, and others use the local printer.
            List<BasePrinter> printerList = new List<BasePrinter>();
            //区域打印取区域对应的打印机
            if (isZonePrinting)
            {
                // The table printer is used when ZhuoTaiPrinter is on. A missing table order just
                // leaves the list empty, so the local printer takes over.
                if (Settings.GetSystemConfig("ZhuoTaiPrinter", "0").Equals("1"))
                {
                    var dic = GetOrderZhuoTai(orderzhuotaiid);
                    if (!Equals(null, dic))
                    {
                        var printer = this.GetZhuoTaiPrinter(dic["ZhuoTaiID"].ToString());
                        if (!Equals(null, printer))
                        {
                            printerList.Add(printer);
                        }
                    }
                }
                else
                {
                    // Floor printers here are those listing the guest-slip type, the same set
                    // GenerateKeYongDan uses.
                    printerList = this.GetPrinter(GetRelatedLouCengID(orderzhuotaiid), E_DANJU.客用单);
                }
            }
            //如果为空，取本地
            if (printerList.Count <= 0)
            {
                // The local printer is the fallback for non-zone calls and for zone calls that
                // found nothing.
                BasePrinter printer = this.GetLocalPrinter();
                if (!Equals(null, printer))
                {
                    printerList.Add(printer);
                }
            }
            // The log text names the guest-slip method, but the failure is in the add-dish path.
            if (printerList.Count <= 0)
            {
                Log.WriteLog("PrintMethod generateKeYongDan():\r\n未找到可供打印的打印机。orderzhuotaiid:" + orderzhuotaiid);
                return;
            }
            foreach (BasePrinter print in printerList)
            {
                // The slip object is created per printer so that its paper type and table count
                // match that printer.
                var paperType = (E_PAPER_TYPE)print.PaperType;
                var danju = (JiaCaiDan)GetDanJu(E_DANJU.加菜单, paperType);
                danju.LianTaiNum = lianTaiNum;
                // Only entries with a null or blank ParentID are passed. Each dictionary must hold
                // a ParentID key, since the indexer throws on a missing key. The text is queued
                // even when empty.
                string content = danju.Generate(orderzhuotaiid, orderDishList.Where(o => Equals(null, o["ParentID"]) || string.IsNullOrWhiteSpace(o["ParentID"].ToString())).ToList()
                    ,orderPackageDishList.Where(o => Equals(null, o["ParentID"]) || string.IsNullOrWhiteSpace(o["ParentID"].ToString())).ToList());
                AddPrinterContent(print.UID, content);
            }
        }
        #endregion

        #region 通知单
        /// <summary>
        /// 生成通知单
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="zhuoTaiName">桌台名称</param>
        /// <param name="content">内容</param>
        public void GenerateTongZhiDan(string title, string zhuoTaiName, string content)
        {            
            // Uses the signed-in user's name as the operator.
            GenerateTongZhiDan(title, zhuoTaiName, content,Dalvedex.Common.UserManager.CurrentUserName);
        }

        /// <summary>
        /// 生成通知单
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="zhuoTaiName">桌台名称</param>
        /// <param name="content">内容</param>
        public void GenerateTongZhiDan(string title, string zhuoTaiName, string content, string operateName)
        {
            // Reads enabled printers straight from the BasePrinter table on every call, instead of
            // from the cached list the other methods use.
            string strSql = "SELECT * FROM BasePrinter with(nolock) WHERE IsEnable = 1";
            DataTable dtPrinter = this.ExecuteQuery(strSql, null);
            if (dtPrinter.Rows.Count <= 0)
            {
                return;
            }

            foreach (DataRow row in dtPrinter.Rows)
            {
                // Slip type "3" marks notice printers. The flag stays set once any entry matches.
                string[] danjuList = row["DanJuList"].ToString().Split(',');
                bool isHasTongZhiDan = false;
                for (int j = 0; j < danjuList.Length; j++)
                {
                    if (danjuList[j] == "3")
                    {
                        isHasTongZhiDan = true;
                    }
                }
                if (isHasTongZhiDan)
                {
                    // The FastReport notice is printed at once, during this call, not queued for
                    // PrintIt like other FastReport output.
                    if (object.Equals(GetLocalParamsValue("useFastReportForTZD", "0"), "1"))
                    {
                        // Gets the printer UID, table name, current meal-period name and content.
                        // The title and operator are not passed.
                        Templete.FastReportCommon cmm = new Templete.FastReportCommon();
                        cmm.TongZhiDanFastReport(row["UID"].ToString(), zhuoTaiName, DataTool.GetCurrentCanBie().CBName.Trim(), content);
                    }
                    else
                    {
                        // Row values are strings from the table, so paper type is parsed before
                        // the enum cast. A non-numeric value throws.
                        E_PAPER_TYPE paperType = (E_PAPER_TYPE)int.Parse(row["PaperType"].ToString());
                        // Printer type 6 gets the label-sized notice, which also takes the numeric
                        // paper type.
                        if (Convert.ToInt32(row["PrinterType"].ToString()) == 6)
                        {
                            AddPrinterContent(row["UID"].ToString(), ((BiaoQianTongZhiDan)GetDanJu(E_DANJU.标签通知单, paperType)).Generate(title, zhuoTaiName, content, int.Parse(row["PaperType"].ToString()), operateName));
                        }
                        else
                        {
                            AddPrinterContent(row["UID"].ToString(), ((TongZhiDan)GetDanJu(E_DANJU.通知单, paperType)).Generate(title, zhuoTaiName, content, operateName));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 生成通知单（无桌台）
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="content">内容</param>
        public void GenerateTongZhiDan(string title, string content)
        {
            // Uses an empty table name and the current user's name.
            GenerateTongZhiDan(title, "", content);
        }

        /// <summary>
        /// 生成通知单。无条件
        /// </summary>
        /// <param name="orderZhuoTaiID">台位点菜表主键，可为空</param>
        /// <param name="title"></param>
        /// <param name="content"></param>
        public void GenerateTongZhiDan(string orderZhuoTaiID, string title, string content, Dictionary<string, object> orderZhuoTaiDish)
        {
            // Does not send to the front-desk printer unless that printer passes the filters.
            GenerateTongZhiDan(orderZhuoTaiID, title, content, orderZhuoTaiDish, false);
        }

        /// <summary>
        /// 生成通知单。无条件
        /// </summary>
        /// <param name="orderZhuoTaiID">台位点菜表主键，可为空</param>
        /// <param name="title"></param>
        /// <param name="content"></param>
        public void GenerateTongZhiDan(string orderZhuoTaiID, string title, string content, Dictionary<string, object> orderZhuoTaiDish,bool isPrintToQianTai)
        {
            // Adds the current user as operator.
            GenerateTongZhiDan(orderZhuoTaiID, title, content, orderZhuoTaiDish, isPrintToQianTai, Dalvedex.Common.UserManager.CurrentUserName);
        }

        /// <summary>
        /// 生成通知单。无条件
        /// </summary>
        /// <param name="orderZhuoTaiID">台位点菜表主键，可为空</param>
        /// <param name="title"></param>
        /// <param name="content"></param>
        public void GenerateTongZhiDan(string orderZhuoTaiID, string title, string content, Dictionary<string, object> orderZhuoTaiDish, bool isPrintToQianTai, string operateName)
        {
            // Needs an existing table order, because its table name goes on the slip. Without one
            // nothing prints.
            var orderzhuotai = this.GetOrderZhuoTai(orderZhuoTaiID);
            if (Equals(null, orderzhuotai))
            {
                return;
            }
            //打印机
            List<BasePrinter> printerList = BaseDataHandler.Instance.GetBasePrinterList();            
            if (printerList.Count <= 0)
                return;
            //前台打印机
            string QianTaiPrinterID = "";
            // When not asked for, QianTaiPrinterID stays "", and no non-empty printer UID equals
            // it, so every printer is filtered below.
            if (isPrintToQianTai)
            {
               QianTaiPrinterID = this.GetLocalPrinterID();
            }

            foreach (BasePrinter printer in printerList)
            {
                // The front-desk printer skips every check below and always gets the notice, even
                // if it lacks slip type "3" or is on another floor.
                if (!string.Equals(printer.UID, QianTaiPrinterID))
                {
                    //获取打印机信息
                    string[] danjuList = printer.DanJuList.Split(',');
                    bool isHasTongZhiDan = false;
                    for (int j = 0; j < danjuList.Length; j++)
                    {
                        if (danjuList[j] == "3")
                        {
                            isHasTongZhiDan = true;
                        }
                    }
                    if (!isHasTongZhiDan)
                    {
                        continue;
                    }
                    // Looked up per printer on each pass. A blank result lets every notice printer
                    // through the floor check.
                    string caipinlouceng = this.GetRelatedLouCengID(orderZhuoTaiID);

                    // When a dish is given, the printer must also accept that dish. JudgePrintDish
                    // may trim the dish's ZuoFa fields in place, and the dictionary is not cloned
                    // here.
                    if (!this.JudgeLouCengDish(printer, caipinlouceng) || (!Equals(null, orderZhuoTaiDish) && !JudgePrintDish(printer, orderZhuoTaiDish)))
                    {
                        continue;
                    }
                }
                // As in the other overload, the FastReport branch prints at once rather than at
                // PrintIt.
                if (object.Equals(GetLocalParamsValue("useFastReportForTZD", "0"), "1"))
                {
                    Templete.FastReportCommon cmm = new Templete.FastReportCommon();
                    cmm.TongZhiDanFastReport(printer.UID,orderzhuotai["ZhuoTaiName"].ToString(), DataTool.GetCurrentCanBie().CBName.Trim(), content);
                }
                else
                {
                    E_PAPER_TYPE paperType = (E_PAPER_TYPE)printer.PaperType;
                    // Label printers (type 6) get the notice with an empty table name. Other
                    // printers get the table name from the order.
                    if (printer.PrinterType == 6)
                    {
                        AddPrinterContent(printer.UID, ((BiaoQianTongZhiDan)GetDanJu(E_DANJU.标签通知单, paperType)).Generate(title, "", content, printer.PaperType, operateName));
                    }
                    else
                    {
                        AddPrinterContent(printer.UID, ((TongZhiDan)GetDanJu(E_DANJU.通知单, paperType)).Generate(title, orderzhuotai["ZhuoTaiName"].ToString(), content, operateName));
                    }
                }
            }
        }

        /// <summary>
        /// 生成通知单，关注会员打印
        /// </summary>
        /// <param name="data">会员打印记录</param>
        public void GenerateTongZhiDanForMember(string data)
        {
            // Prints a member notice only on the local front-desk printer, and only when it is
            // enabled and not a label printer. Empty data or no local printer ends the call.
            if (string.IsNullOrEmpty(data))
                return;
            //获取前台打印机
            string QianTaiPrinterID = this.GetLocalPrinterID();
            // An empty UID from GetLocalPrinterID means no front-desk printer is bound.
            if (string.IsNullOrEmpty(QianTaiPrinterID))
                return;

            // Enabled printers are read from the table, so a disabled front-desk printer prints
            // nothing.
            string strSql = "SELECT * FROM BasePrinter with(nolock) WHERE IsEnable = 1";
            DataTable dtPrinter = this.ExecuteQuery(strSql, null);
            if (dtPrinter.Rows.Count <= 0)
            {
                return;
            }

            foreach (DataRow row in dtPrinter.Rows)
            {
                // Only the row whose UID equals the front-desk printer is used. At most one row
                // matches a unique UID.
                if (object.Equals(row["UID"].ToString(), QianTaiPrinterID))
                {
                    // The JSON is turned into a MemberPrintRecord only for the matching row.
                    var record = Com.Dalvedex.Common.JsonTool.Deserialize<Com.Dalvedex.Data.MemberPrintRecord >(data);
                    E_PAPER_TYPE paperType = (E_PAPER_TYPE)int.Parse(row["PaperType"].ToString());
                    // Label printers (type 6) are skipped, so a label front-desk printer gets no
                    // member notice.
                    if (Convert.ToInt32(row["PrinterType"].ToString()) != 6)
                    {
                        AddPrinterContent(row["UID"].ToString(), ((TongZhiDan)GetDanJu(E_DANJU.通知单, paperType)).GenerateForMember(paperType, record));
                    }
                }
            }
        }
        /// <summary>
        /// 生成通知单：换台行为
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="operatorName">操作人姓名</param>
        /// <param name="originalZTName">原桌台名</param>
        /// <param name="targetZTName">目标桌台名</param>
        public void GenerateTongZhiDan(string title, string operatorName, string originalZTName, string targetZTName, List<Dictionary<string, object>> orderZhuoTaiDishList, List<Dictionary<string, object>> orderPackageDishDetailList)
        {
            //获取单据为通指单的所有打印机
            List<BasePrinter> printerList = BaseDataHandler.Instance.GetBasePrinterList();
            // Sends a table-move notice to every cached printer that lists slip type "8". There is
            // no floor or dish filter.
            if (printerList.Count <= 0)
                return;

            foreach (BasePrinter printer in printerList)
            {
                string[] danjuList = printer.DanJuList.Split(',');

                bool isHasTongZhiDan = false;
                for (int j = 0; j < danjuList.Length; j++)
                {
                    // This overload uses type "8", while the other notice methods use "3".
                    if (danjuList[j] == "8")
                    {
                        isHasTongZhiDan = true;
                    }
                }
                if (isHasTongZhiDan)
                {
                    E_PAPER_TYPE paperType = (E_PAPER_TYPE)printer.PaperType;
                    // Label and normal printers both get the printer entity and both dish lists,
                    // so each slip can select its own dishes.
                    if (printer.PrinterType == 6)
                    {
                        AddPrinterContent(printer.UID, ((BiaoQianTongZhiDan)GetDanJu(E_DANJU.标签通知单, paperType)).generateForYiCai(printer, paperType, title, operatorName, originalZTName, targetZTName, orderZhuoTaiDishList, orderPackageDishDetailList));
                    }
                    else
                    {
                        AddPrinterContent(printer.UID, ((TongZhiDan)GetDanJu(E_DANJU.通知单, paperType)).generateForYiCai(printer, paperType, title, operatorName, originalZTName, targetZTName, orderZhuoTaiDishList, orderPackageDishDetailList));
                    }
                }
            }
        }
        #endregion

        #region 排菜
        /// <summary>
        /// 生成排菜单
        /// </summary>
        /// <param name="record">排菜记录</param>
        /// <param name="details">详细</param>
        public void GeneratePaiCaiDanJu(TongZhiDan.ArrangeDishRecord record, List<TongZhiDan.ArrangeDishRecordDetail> details)
        {
            //获取前台打印机
            BasePrinter printer = BaseDataHandler.Instance.GetLocalPrinter();
            // Uses the cached local printer directly. With none bound, nothing is queued and
            // nothing is logged.
            if (printer == null)
                return;

            // The dish-arranging slip is produced by the notice slip class for the printer's paper
            // type.
            E_PAPER_TYPE paperType = (E_PAPER_TYPE)printer.PaperType;
            AddPrinterContent(printer.UID, ((TongZhiDan)GetDanJu(E_DANJU.通知单, paperType)).GeneratePaiCaiDan(paperType, record, details));
        }
        #endregion

        #region 押金单

        /// <summary>
        /// 生成押金单
        /// </summary>
        /// <param name="zhuoTaiName">桌台名称</param>
        public void GenerateDepositDanJu(string zhuoTaiName, string CWKMName, string payMoney, string orderCode, string depositID)
        {
            //获取前台打印机
            BasePrinter printer = this.GetLocalPrinter();
            // With no local printer, the deposit slip is dropped without a log entry.
            if (printer == null)
                return;

            // The paper type is passed to the cast slip object and again to Generate.
            E_PAPER_TYPE paperType = (E_PAPER_TYPE)printer.PaperType;
            AddPrinterContent(printer.UID, ((DepositDanJu)GetDanJu(E_DANJU.押金单, paperType)).Generate(paperType, zhuoTaiName, CWKMName, payMoney, orderCode, depositID));
        }
        #endregion

        /// <summary>
        /// Decides whether a printer should print a dish, and may trim the dish's ZuoFaIDs and
        /// ZuoFaNames to the methods that printer handles. The dictionary needs DishTypeID and
        /// DishID, plus ZuoFaIDs and ZuoFaNames when the printer has ZuoFaIds.
        /// </summary>
        static public bool JudgePrintDish(BasePrinter printer, Dictionary<string, object> orderDish)
        {
            // A null dish is never printed. Callers such as GenerateTongZhiDan pass only non-null
            // dishes.
            if (orderDish == null)
            {
                return false;
            }
            bool isAllow = false;
            // Both checks use IndexOf on the whole trimmed string, not on split entries. An empty
            // DishTypeID counts as found, because IndexOf of "" returns 0.
            if (printer.CaipinTypeIds.Trim().IndexOf(orderDish["DishTypeID"].ToString().Trim()) > -1)
            {
                // When the dish's type is selected, CaipinIds lists dishes to leave out. Example:
                // types "T1,T2", dishes "D9". A dish of type T1 with ID D9 is rejected, and type
                // T1 with ID D5 is accepted.
                isAllow = printer.CaipinIds.Trim().IndexOf(orderDish["DishID"].ToString().Trim()) == -1;
            }
            else
            {
                // When the type is not selected, CaipinIds lists extra dishes to include. With the
                // same printer, type T3 with ID D9 is accepted and type T3 with ID D5 is rejected.
                isAllow = printer.CaipinIds.Trim().IndexOf(orderDish["DishID"].ToString().Trim()) > -1; ;
            }
            if (isAllow)
            {
                // A blank ZuoFaIds means no cooking-method filter, and the dish keeps its fields
                // unchanged.
                if (!string.IsNullOrWhiteSpace(printer.ZuoFaIds))
                {
                    bool isAllow2 = false;
                    // Appending a comma to both sides makes each ID match whole entries. For
                    // printer "Z1,Z2", searching "Z2," finds a match and "Z" does not.
                    string searchZFIDs = printer.ZuoFaIds + ",";
                    // Empty entries are dropped. A dish with no cooking methods is rejected once
                    // the printer has a cooking-method filter.
                    var zuofaids = orderDish["ZuoFaIDs"].ToString().Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                    var dishnames = orderDish["ZuoFaNames"].ToString().Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                    string newIdsStr = "";
                    string newNamesStr = "";
                    // Names are read by the same index as IDs, so ZuoFaNames must have at least as
                    // many entries as ZuoFaIDs.
                    for (int j = 0; j < zuofaids.Length; j++)
                    {
                        // Every method the printer handles is kept, in the dish's own order, and
                        // the rest are dropped.
                        if (searchZFIDs.Contains(zuofaids[j] + ","))
                        {
                            isAllow2 = true;
                            if(!string.IsNullOrEmpty(newIdsStr))
                            {
                                newIdsStr += ",";
                            }
                            if(!string.IsNullOrEmpty(newNamesStr))
                            {
                                newNamesStr += ",";
                            }
                            newIdsStr += zuofaids[j];
                            // Example: IDs "Z1,Z3", names "Salt,Spicy", printer "Z3". The result
                            // is ZuoFaIDs "Z3" and ZuoFaNames "Spicy".
                            newNamesStr += dishnames[j];
                        }
                    }
                    // The dish is changed only when at least one method matched. A rejected dish
                    // keeps its original fields.
                    if (isAllow2)
                    {
                        orderDish["ZuoFaIDs"] = newIdsStr;
                        orderDish["ZuoFaNames"] = newNamesStr;
                    }
                    // With a cooking-method filter, the dish needs both the dish rule and at least
                    // one matching method to pass.
                    isAllow = isAllow2;
                }
            }
            return isAllow;
        }

        /// <summary>
        /// True when the printer has no floor list, when the target floor is blank, or when the
        /// target appears as a whole entry in LouCengIds. targetLouCeng must not be null, since
        /// Trim is called on it.
        /// </summary>
        public bool JudgeLouCengDish(BasePrinter printer, string targetLouCeng)
        {
            bool isAllow = false;
            // A printer with no floors serves every floor, and a table with no floor may use every
            // printer.
            if (string.IsNullOrWhiteSpace(printer.LouCengIds) || string.IsNullOrEmpty(targetLouCeng.Trim()))
            {
                isAllow = true;
            }
            else if (!printer.LouCengIds.Equals("-1") && (printer.LouCengIds + ",").IndexOf(targetLouCeng + ",") > -1)
            {
                // "-1" blocks every non-blank floor. Otherwise the comma suffix matches whole
                // entries: "A,B" becomes "A,B," and contains "B,", but "AB" does not match "A".
                isAllow = true;
            }
            return isAllow;
        }

        /// <summary>
        /// Returns the floor ID of a table order's table, or "" when the join finds no row. A NULL
        /// TMLCID also gives "", through DBNull.ToString.
        /// </summary>
        public string GetRelatedLouCengID(string orderZhuoTaiID)
        {
            // The join needs both the table-order row and its base table row, or the result is "".
            string sql = "SELECT BaseZhuoTai.TMLCID FROM OrderZhuoTai with(nolock) INNER JOIN BaseZhuoTai with(nolock) ON OrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID WHERE OrderZhuoTai.UID = '" + EscapeSqlValue(orderZhuoTaiID) + "'";
            DataTable storeDt = this.ExecuteQuery(sql, null);
            if (storeDt.Rows.Count > 0)
            {
                // Only the first row is used. A unique UID gives at most one row.
                return storeDt.Rows[0][0].ToString();
            }
            // Callers pass "" to JudgeLouCengDish and GetPrinter, where it means no floor filter.
            return "";
        }

        /// <summary>
        /// The same lookup starting from a base table ID, with the same "" result when nothing is
        /// found.
        /// </summary>
        public string GetRelatedLouCengIDBaseZhuoTai(string zhuoTaiID)
        {
            string sql = "SELECT TMLCID FROM BaseZhuoTai with(nolock) WHERE UID = '" + EscapeSqlValue(zhuoTaiID) + "'";
            DataTable storeDt = this.ExecuteQuery(sql, null);
            if (storeDt.Rows.Count > 0)
            {
                return storeDt.Rows[0][0].ToString();
            }
            return "";
        }

        #region 微信点单单据打印
        /// <summary>
        /// 打印微信点单单据
        /// </summary>
        /// <param name="uid"></param>
        public void GenerateConfirmWXOrderDan(string uid)
        {
            // Prints the pending WeChat order slip on the local printer only. Empty text is not
            // queued.
            BasePrinter localPrint = this.GetLocalPrinter();
            if (localPrint == null)
            {
                Log.WriteLog("PrintMethod generateConfirmWXOrderDan():\r\n未找到可供打印的打印机。uid:" + uid);
                return;
            }
            // The uid argument is used as a table-order ID by GetConfirmWXOrderDanJu.
            string danJu = this.GetConfirmWXOrderDanJu(uid, (E_PAPER_TYPE)localPrint.PaperType);
            if (!string.IsNullOrEmpty(danJu))
                AddPrinterContent(localPrint.UID, danJu);
        }

        /// <summary>
        /// Queues one line of raw text, a blank marker and a cut marker on the local printer. With
        /// no printer it only logs.
        /// </summary>
        public void GenerateFeiMaRetreatInvoice(string content)
        {
            BasePrinter printer = this.GetLocalPrinter();
            if (object.Equals(null, printer))
            {
                Com.Dalvedex.Common.Log.WriteLog("PrintMethod generateJieZhangDan():\r\n未设置前台打印机。");
                return;
            }
            StringBuilder fapiaoDanJu = new StringBuilder();
            // GetPrintLine formats the content with arguments 0 and 3. Each marker after it sits
            // on its own CRLF line.
            fapiaoDanJu.Append(DanJu.GetPrintLine(content, 0, 3));
            fapiaoDanJu.Append("[blank]\r\n");
            // The cut marker comes last, so the paper is cut after the blank feed.
            fapiaoDanJu.Append("[cutpage]\r\n");
            AddPrinterContent(printer.UID, fapiaoDanJu.ToString());
        }

        /// <summary>
        /// 获取微信点单单据
        /// </summary>
        /// <param name="orderzhuotaiid"></param>
        /// <param name="paperType"></param>
        /// <returns></returns>
        public string GetConfirmWXOrderDanJu(string orderzhuotaiid, E_PAPER_TYPE paperType)
        {
            // Builds the slip text for the printer's paper type without queuing it.
            ConfirmWXOrderDan danju = (ConfirmWXOrderDan)GetDanJu(E_DANJU.微信待确认账单, paperType);
            return danju.Generate(orderzhuotaiid);
        }

        /// <summary>
        /// 打印单据
        /// </summary>
        /// <param name="content"></param>
        public void GeneratePrintDanJu(string printerID, string content)
        {
            // Queues caller-built text as is. The caller must already have formatted it for that
            // printer.
            AddPrinterContent(printerID, content);
        }
        #endregion

        #region 个人结账单
        /// <summary>
        /// 打印员工结账
        /// </summary>
        /// <param name="orderid"></param>
        /// <param name="printTime">打印时间点</param>
        public void GenerateSelfZhangDan(string orderid, DateTime printTime)
        {
            // With no local printer the self checkout slip is logged and dropped.
            BasePrinter printer = this.GetLocalPrinter();
            if (Equals(null, printer))
            {
                Log.WriteLog("PrintMethod generateSelfZhangDan():\r\n未找到可供打印的前台打印机。orderid:" + orderid);
                return;
            }
            E_PAPER_TYPE paperType = (E_PAPER_TYPE)printer.PaperType;
            // ZhenDa printers always get the 76 mm layout, whatever paper type is stored for them.
            if (printer.IfZhenDa)
            {
                paperType = E_PAPER_TYPE.七十六毫米;
            }
            // printTime goes to the slip factory and the order ID to Generate, with both flags
            // false. The text is queued even when empty.
            string danJu = SelfJieZhangDan.GetSelfJieZhangDan(paperType,printTime).Generate(orderid, false, false);
            AddPrinterContent(printer.UID, danJu);
        }
        #endregion

        /// <summary>
        /// Returns the table-order row as a dictionary, or null when the row is missing or the
        /// query returns no table.
        /// </summary>
        public Dictionary<string,object> GetOrderZhuoTai(string orderZhuoTaiID)
        {
            string sql = "SELECT * FROM OrderZhuoTai with(nolock) WHERE UID ='" + EscapeSqlValue(orderZhuoTaiID) + "'";
            DataTable dataTable = ExecuteQuery(sql, null);
            // The null check on the table protects callers such as GenerateKeYongDan, which test
            // the result for null.
            if(!Equals(null,dataTable) && dataTable.Rows.Count > 0)
            {
                return Com.Dalvedex.Common.EntityTool.ToDictionary(dataTable.Rows[0]);
            }
            // A null result makes callers such as GenerateTongZhiDan return without printing.
            return null ;
        }

        /// <summary>
        /// 打印出指定打印机自检单
        /// </summary>
        /// <param name="printerID"></param>
        public void GeneratePrinterCheckSelfDanJu(string printerID)
        {
            // An unknown printer ID does nothing and logs nothing.
            BasePrinter printer = BaseDataHandler.Instance.GetBasePrinter(printerID);
            if (object.Equals(null,printer))
            {
                return ;
            }
            GeneratePrinterCheckSelfDanJu(printer);
        }

        /// <summary>
        /// 打印出指定打印机自检单
        /// </summary>
        /// <param name="printer"></param>
        public void GeneratePrinterCheckSelfDanJu(BasePrinter printer)
        {
            if (object.Equals(null, printer))
            {
                return;
            }
            // The self-check text is built from the printer entity itself and queued for that
            // printer.
            SelfCheck danJu = new SelfCheck();
            AddPrinterContent(printer.UID, danJu.Generate(printer));
        }

        #region 移动支付凭证

        /// <summary>
        /// Prints MobilePayVoucherNum copies of a mobile-payment voucher on the local printer. data
        /// needs RequestMoney, YouMianMoney, OutTradeNo and OrderSN.
        /// </summary>
        public void GenerateMobilePayVoucher(Dictionary<string, object> data)
        {
            Com.Dalvedex.Data.BasePrinter localPrinter = GetLocalPrinter();
            if (object.Equals(null, localPrinter))
            {
                return ;
            }
            PayVoucher danJu = new PayVoucher((E_PAPER_TYPE)localPrinter.PaperType);
            // The default is kept when BackPayType is missing or not an integer.
            Com.Dalvedex.Common.E_MOBILE_PAY_TYPE payType = Com.Dalvedex.Common.E_MOBILE_PAY_TYPE.支付宝;
            // A numeric BackPayType is cast straight to the enum, so any integer is accepted.
            if (data.ContainsKey("BackPayType")) {
                int temppayType = 0;
                if (int.TryParse(data["BackPayType"].ToString(), out temppayType))
                {
                    payType = (Com.Dalvedex.Common.E_MOBILE_PAY_TYPE)temppayType;
                }
            }           
            // RequestMoney fills both of the first two money arguments. A null OrderSN becomes "",
            // but the key itself must be present.
            string voucher = danJu.Generate(payType,
                 Convert.ToDecimal(data["RequestMoney"]), 
                 Convert.ToDecimal(data["RequestMoney"]),
                 Convert.ToDecimal(data["YouMianMoney"]),
                 data["OutTradeNo"].ToString(), Equals(null, data["OrderSN"]) ? "" : data["OrderSN"].ToString());
            // The default "0" means no copies, so nothing is queued unless the config is set. A
            // non-numeric value throws at int.Parse.
            int num = int.Parse(Settings.GetSystemConfig("MobilePayVoucherNum", "0"));
            string vouchers = "";
            // The copies are joined into one string. Example: a value of 2 gives the voucher twice
            // in one job.
            for (int i = 0; i < num; i++)
            {
                vouchers += voucher;
            }
            // No copies gives an empty string, and no job is added.
            if (vouchers != "")
            {
                AddPrinterContent(localPrinter.UID, vouchers);
            }
        }

        /// <summary>
        /// The refund counterpart, with its copy count from MobileRefundVoucherNum and the same
        /// default of no copies.
        /// </summary>
        public void GenerateMobileRefundVoucher(Com.Dalvedex.Common.E_MOBILE_PAY_TYPE payType, decimal refundMoney,string outTradeNo)
        {
            Com.Dalvedex.Data.BasePrinter localPrinter = GetLocalPrinter();
            if (object.Equals(null, localPrinter))
            {
                return;
            }
            PayVoucher danJu = new PayVoucher((E_PAPER_TYPE)localPrinter.PaperType);
            string voucher = danJu.GenerateMobileRefundInfo(payType, refundMoney,outTradeNo);
            // As with payment vouchers, a non-numeric config throws and 0 or less prints nothing.
            int num = int.Parse(Settings.GetSystemConfig("MobileRefundVoucherNum", "0"));
            string vouchers = "";
            for (int i = 0; i < num; i++)
            {
                vouchers += voucher;
            }
            if (vouchers != "")
            {
                AddPrinterContent(localPrinter.UID, vouchers);
            }
        }
        #endregion

        #region 会员卡付款
        /// <summary>
        /// Prints MemberDanJuNum copies of a member-card payment voucher. The default is 2.
        /// </summary>
        public void GenerateMemberCardPay(Dictionary<string, object> data,string cwkmName)
        {
            int memberNum = 2;
            // A non-numeric count, or one of 0 or less, ends the call before the printer is looked
            // up.
            if (!int.TryParse(Settings.GetSystemConfig("MemberDanJuNum","2"),out memberNum) || memberNum <= 0)
            {
                return;
            }
            Com.Dalvedex.Data.BasePrinter localPrinter = GetLocalPrinter();
            if (object.Equals(null, localPrinter))
            {
                return;
            }
            // The voucher layout follows the local printer's paper type.
            PayVoucher danJu = new PayVoucher((E_PAPER_TYPE)localPrinter.PaperType);
            string voucher = danJu.GenerateCardPayInfo(data,cwkmName);
            string vouchers = "";
            // Example: the default 2 puts two copies in one job for the local printer.
            for (int i = 0; i < memberNum; i++)
            {
                vouchers += voucher;
            }
            if (vouchers != "")
            {
                AddPrinterContent(localPrinter.UID, vouchers);
            }
        }
        #endregion

        #region 会员卡退款
        /// <summary>
        /// The member-card refund voucher, with the same MemberDanJuNum count rules as card
        /// payment.
        /// </summary>
        public void GenerateMemberCardRefund(Dictionary<string, object> data)
        {
            int memberNum = 2;
            // The payment and refund vouchers share this config, so changing it affects both.
            if (!int.TryParse(Settings.GetSystemConfig("MemberDanJuNum", "2"), out memberNum) || memberNum <= 0)
            {
                return;
            }
            Com.Dalvedex.Data.BasePrinter localPrinter = GetLocalPrinter();
            if (object.Equals(null, localPrinter))
            {
                return;
            }
            PayVoucher danJu = new PayVoucher((E_PAPER_TYPE)localPrinter.PaperType);
            string voucher = danJu.GenerateCardRefundInfo(data);
            string vouchers = "";
            for (int i = 0; i < memberNum; i++)
            {
                vouchers += voucher;
            }
            if (vouchers != "")
            {
                AddPrinterContent(localPrinter.UID, vouchers);
            }
        }
        #endregion

        #region 积分付款
        /// <summary>
        /// The points-payment voucher, repeated MemberDanJuNum times on the local printer.
        /// </summary>
        public void GenerateJiFenPayInfo(Dictionary<string, object> data)
        {
            int memberNum = 2;
            if (!int.TryParse(Settings.GetSystemConfig("MemberDanJuNum", "2"), out memberNum) || memberNum <= 0)
            {
                return;
            }
            Com.Dalvedex.Data.BasePrinter localPrinter = GetLocalPrinter();
            if (object.Equals(null, localPrinter))
            {
                return;
            }
            PayVoucher danJu = new PayVoucher((E_PAPER_TYPE)localPrinter.PaperType);
            string voucher = danJu.GenerateJiFenPayInfo(data);
            string vouchers = "";
            for (int i = 0; i < memberNum; i++)
            {
                vouchers += voucher;
            }
            if (vouchers != "")
            {
                AddPrinterContent(localPrinter.UID, vouchers);
            }
        }

        /// <summary>
        /// The points-return voucher, with the same count rule and the same local-printer
        /// requirement.
        /// </summary>
        public void GenerateJiFenReturnInfo(Dictionary<string, object> data)
        {
            int memberNum = 2;
            if (!int.TryParse(Settings.GetSystemConfig("MemberDanJuNum", "2"), out memberNum) || memberNum <= 0)
            {
                return;
            }
            Com.Dalvedex.Data.BasePrinter localPrinter = GetLocalPrinter();
            if (object.Equals(null, localPrinter))
            {
                return;
            }
            PayVoucher danJu = new PayVoucher((E_PAPER_TYPE)localPrinter.PaperType);
            string voucher = danJu.GenerateJiFenReturnInfo(data);
            string vouchers = "";
            for (int i = 0; i < memberNum; i++)
            {
                vouchers += voucher;
            }
            if (vouchers != "")
            {
                AddPrinterContent(localPrinter.UID, vouchers);
            }
        }
        #endregion

        #region 签单付款
        /// <summary>
        /// The credit-signing payment voucher, with its own QianDanNum copy count. The default is
        /// 2.
        /// </summary>
        public void GenerateQianDanPay(string curQDPName, string curQDCName, decimal payMoney)
        {
            int memberNum = 2;
            // A non-numeric count, or one of 0 or less, prints nothing.
            if (!int.TryParse(Settings.GetSystemConfig("QianDanNum", "2"), out memberNum) || memberNum <= 0)
            {
                return;
            }
            Com.Dalvedex.Data.BasePrinter localPrinter = GetLocalPrinter();
            if (object.Equals(null, localPrinter))
            {
                return;
            }
            PayVoucher danJu = new PayVoucher((E_PAPER_TYPE)localPrinter.PaperType);
            string voucher = danJu.GenerateQianDanPayInfo(curQDPName, curQDCName, payMoney);
            string vouchers = "";
            for (int i = 0; i < memberNum; i++)
            {
                vouchers += voucher;
            }
            if (vouchers != "")
            {
                AddPrinterContent(localPrinter.UID, vouchers);
            }
        }
        #endregion
        #region
        /// <summary>
        /// Queues a single invoice voucher for an order on the local printer. There is no
        /// copy-count setting.
        /// </summary>
        public void GenerateFaPiaoVocher(string orderID)
        {
            Com.Dalvedex.Data.BasePrinter localPrinter = GetLocalPrinter();
            if (object.Equals(null, localPrinter))
            {
                return;
            }
            PayVoucher danJu = new PayVoucher((E_PAPER_TYPE)localPrinter.PaperType);
            // An empty result is not queued.
            string voucher = danJu.GenerateFaPiaoVouchers(orderID);            
            if (voucher != "")
            {
                AddPrinterContent(localPrinter.UID, voucher);
            }
        }
        #endregion
        #region 打开钱箱
        /// <summary>
        /// 打开钱箱
        /// </summary>
        /// <param name="errorMsg">无打印机时错误原因</param>
        /// <returns></returns>
        public bool GenerateOpenQianXiang(out string errorMsg)
        {
            // Queues the cash-drawer marker for the local printer and reports whether a printer
            // exists. Like other content, it is sent only when PrintIt runs.
            errorMsg = "";
            Com.Dalvedex.Data.BasePrinter localPrinter = GetLocalPrinter();
            if (object.Equals(null, localPrinter))
            {
                errorMsg = "未设置前台打印机";
                return false;
            }
            // The marker is the whole content of this entry and is sent in order with other
            // content for the same printer.
            AddPrinterContent(localPrinter.UID, "[openqianxiang]");
            return true;
        }
        #endregion

        #region 交班单
        /// <summary>
        /// 生成交班单
        /// </summary>
        /// <param name="banCi">班次</param>
        /// <param name="sumInfo">交班时收银机统计数据</param>
        /// <returns></returns>
        public bool GenerateJieBanDan(Com.Dalvedex.Data.HisOrderBanCi banCi, Dictionary<string, object> sumInfo, out string errorMsg)
        {
            // Queues the shift handover slip. It returns false with a message when there is no
            // local printer or the slip text is blank.
            errorMsg = "";
            Com.Dalvedex.Data.BasePrinter localPrinter = GetLocalPrinter();
            if (object.Equals(null, localPrinter))
            {
                errorMsg = "未设置前台打印机";
                return false;
            }
            JieBanDan danju = new JieBanDan();
            // The ZhenDa flag is passed so the slip can choose its own layout for those printers.
            string fapiao = danju.Generate(banCi, sumInfo, (E_PAPER_TYPE)localPrinter.PaperType, localPrinter.IfZhenDa);
            if (!string.IsNullOrWhiteSpace(fapiao))
            {
                AddPrinterContent(localPrinter.UID, fapiao);
                return true;
            }
            // Whitespace-only text counts as not generated, and nothing is queued.
            errorMsg = "未生成打印内容";
            return false;
        }
        #endregion

        #region 营业报表
        /// <summary>
        /// 生成营业报表
        /// </summary>
        /// <param name="beginQueryDate">开始时间</param>
        /// <param name="endQueryDate">结束时间</param>
        /// <param name="yingyeData"></param>
        /// <returns></returns>
        public Com.Dalvedex.Common.HandleResult GenerateYingYeReport(DateTime beginQueryDate, DateTime endQueryDate, YingYeData yingyeData)
        {
            // Builds the sales report text for the local printer's paper type but queues nothing.
            // The caller receives the printer and the text in Data.
            Com.Dalvedex.Common.HandleResult handleResult = new Com.Dalvedex.Common.HandleResult();
            Com.Dalvedex.Data.BasePrinter printer = GetLocalPrinter();
            if (!object.Equals(null, printer))
            {
                E_PAPER_TYPE danJuPaperType = (E_PAPER_TYPE)printer.PaperType;
                string groupData = YingYeReport.GetYingYeReport(danJuPaperType).Generate(beginQueryDate, endQueryDate, yingyeData);
                // Data holds a k made from the printer and the report text. On failure Data is
                // left unset and the result is marked failed.
                handleResult.Data = new k<Com.Dalvedex.Data.BasePrinter, string>(printer, groupData);
            }
            else
            {
                handleResult.SetFail("请先设置前台打印机");
            }
            return handleResult;
        }
        #endregion

        #region 销售单
        /// <summary>
        /// 销售单
        /// </summary>
        /// <param name="beginQueryDate">开始时间</param>
        /// <param name="endQueryDate">结束时间</param>
        /// <param name="cbID">餐别id</param>
        /// <param name="sort">排序</param>
        /// <param name="condition">查询条件（1.销售日期  2班次结账时间）</param>
        /// <param name="typeids">菜品类别</param>
        /// <returns></returns>
        public Com.Dalvedex.Common.HandleResult GenerateXiaoShouDanReport(DateTime beginQueryDate, DateTime endQueryDate, string cbID, string sort, string condition, List<string> typeids, List<string> tmlcList, out bool hasData)
        {
            // hasData is cleared first, so it is false when no local printer exists and the report
            // is never generated.
            hasData = false;
            Com.Dalvedex.Common.HandleResult handleResult = new Com.Dalvedex.Common.HandleResult();
            Com.Dalvedex.Data.BasePrinter printer = GetLocalPrinter();
            if (!object.Equals(null, printer))
            {
                E_PAPER_TYPE danJuPaperType = (E_PAPER_TYPE)printer.PaperType;
                // The report sets hasData itself through the out argument.
                string groupData = XiaoShouReport.GetXiaoShouReport(danJuPaperType).Generate(beginQueryDate, endQueryDate, cbID, sort, condition, typeids, tmlcList, out hasData);
                
                // As with the sales report, printing is left to the caller.
                handleResult.Data = new k<Com.Dalvedex.Data.BasePrinter, string>(printer, groupData);
            }
            else
            {
                handleResult.SetFail("请先设置前台打印机");
            }

            return handleResult;
        }
        #endregion

        #region 退单赠送
        /// <summary>
        /// 退单赠送报表
        /// </summary>
        /// <param name="beginQueryDate">开始时间</param>
        /// <param name="endQueryDate">结束时间</param>
        /// <param name="cbID">餐别id</param>
        /// <param name="sort">排序</param>
        /// <param name="condition">查询条件（1.销售日期  2班次结账时间）</param>
        /// <param name="typeids">菜品类别</param>
        /// <returns></returns>
        public Com.Dalvedex.Common.HandleResult GenerateTuiDanZengSongReport(DateTime beginQueryDate, DateTime endQueryDate, string cbID, string sort, string condition, List<string> typeids, List<string> tmlcList, out bool hasData)
        {
            // Same pattern: hasData false by default, report text and printer returned in Data,
            // nothing queued.
            hasData = false;
            Com.Dalvedex.Common.HandleResult handleResult = new Com.Dalvedex.Common.HandleResult();
            Com.Dalvedex.Data.BasePrinter printer = GetLocalPrinter();
            if (!object.Equals(null, printer))
            {
                E_PAPER_TYPE danJuPaperType = (E_PAPER_TYPE)printer.PaperType;
                string groupData = TuiDanZengSongReport.GetTuiDanZengSongReport(danJuPaperType).Generate(beginQueryDate, endQueryDate, cbID, sort, condition, typeids, tmlcList, out hasData);
                
                handleResult.Data = new k<Com.Dalvedex.Data.BasePrinter, string>(printer, groupData);
            }
            else
            {
                handleResult.SetFail("请先设置前台打印机");
            }
            return handleResult;
        }
        #endregion

        #region 班次货品销售
        /// <summary>
        /// 获取班次销售数据
        /// </summary>
        /// <param name="banCi"></param>
        public List<SalesData> GetBanCiGoodsSalesData(Com.Dalvedex.Data.HisOrderBanCi banCi)
        {
            // Sums commodity sales (BaseDish.IsCommodity = 1) for one shift's history orders, in
            // four UNION parts: top-level dishes, child dishes, top-level package items and nested
            // package items. Gift quantities (DishZengSongNum) count as sold. Example: 3 ordered
            // plus 1 gift gives 4.
            string sql = @"SELECT t.DishName,t.UnitName,sum(t.SaleNum) as SalesNum,t.DishPrice FROM 
            (SELECT HisOrderZhuoTaiDish.UID,HisOrderZhuoTaiDish.DishName,HisOrderZhuoTaiDish.DishPrice,HisOrderZhuoTaiDish.UnitName,(HisOrderZhuoTaiDish.DishNum + HisOrderZhuoTaiDish.DishZengSongNum) as SaleNum 
            from HisOrderZhuoTaiDish with(nolock) INNER JOIN BaseDish with(nolock) ON  BaseDish.UID=HisOrderZhuoTaiDish.DishID
                          INNER JOIN HisOrderInfo with(nolock) ON HisOrderInfo.UID = HisOrderZhuoTaiDish.OrderID
              WHERE HisOrderInfo.BanCiHaoID = '" + EscapeSqlValue(banCi.UID) + @"' and BaseDish.IsCommodity = 1 and IFNULL(HisOrderZhuoTaiDish.ParentID,'') = '' 
            UNION 
            SELECT p.UID,p.DishName,p.DishPrice,p.UnitName,(case when p.Memo3 = '1' then (p.DishNum + p.DishZengSongNum) else (p.DishNum + p.DishZengSongNum) * (z.DishNum + z.DishZengSongNum) end) as SaleNum 
            from HisOrderZhuoTaiDish p with(nolock) INNER JOIN BaseDish with(nolock) ON  BaseDish.UID=p.DishID
                          INNER JOIN HisOrderInfo with(nolock) ON HisOrderInfo.UID = p.OrderID
                          INNER JOIN HisOrderZhuoTaiDish z ON z.UID = p.ParentID 
              WHERE HisOrderInfo.BanCiHaoID = '" + EscapeSqlValue(banCi.UID) + @"' and BaseDish.IsCommodity = 1 and IFNULL(p.ParentID,'') <> ''
            UNION 
            SELECT HisOrderPackageDishDetail.UID,HisOrderPackageDishDetail.DishName,HisOrderPackageDishDetail.DishPrice,HisOrderPackageDishDetail.UnitName,(HisOrderPackageDishDetail.DishNum + HisOrderPackageDishDetail.DishZengSongNum) * (HisOrderZhuoTaiDish.DishNum + HisOrderZhuoTaiDish.DishZengSongNum) as SaleNum 
            from HisOrderPackageDishDetail with(nolock) 
            INNER JOIN BaseDish with(nolock) ON  BaseDish.UID=HisOrderPackageDishDetail.DishID 
            INNER JOIN HisOrderInfo with(nolock) ON HisOrderInfo.UID = HisOrderPackageDishDetail.OrderID
            INNER JOIN HisOrderZhuoTaiDish with(nolock) ON HisOrderZhuoTaiDish.UID = HisOrderPackageDishDetail.OrderZhuoTaiDishID
              WHERE HisOrderInfo.BanCiHaoID = '" + EscapeSqlValue(banCi.UID) + @"' 
            and BaseDish.IsCommodity = 1 AND IFNULL(HisOrderPackageDishDetail.ParentID,'') = '' 
            UNION 
            SELECT p.UID,p.DishName,p.DishPrice,p.UnitName,(case when p.Memo3 = '1' then (p.DishNum + p.DishZengSongNum) * (HisOrderZhuoTaiDish.DishNum + HisOrderZhuoTaiDish.DishZengSongNum) else (p.DishNum + p.DishZengSongNum) * (HisOrderZhuoTaiDish.DishNum + HisOrderZhuoTaiDish.DishZengSongNum) * (z.DishNum + z.DishZengSongNum) end) as SaleNum 
            from HisOrderPackageDishDetail p with(nolock) 
            INNER JOIN BaseDish with(nolock) ON  BaseDish.UID=p.DishID 
            INNER JOIN HisOrderInfo with(nolock) ON HisOrderInfo.UID = p.OrderID
            INNER JOIN HisOrderZhuoTaiDish with(nolock) ON HisOrderZhuoTaiDish.UID = p.OrderZhuoTaiDishID
            INNER JOIN HisOrderPackageDishDetail z ON z.UID = p.ParentID
                          WHERE HisOrderInfo.BanCiHaoID = '" + EscapeSqlValue(banCi.UID) + @"' 
                          and BaseDish.IsCommodity = 1 
                          AND IFNULL(p.ParentID,'') <> '') as t 
                          GROUP BY t.DishName,t.UnitName,t.DishPrice";
            // With IsShowTaoCanDishActualNum on, package items are not multiplied by how many
            // packages were ordered. Example: a package ordered twice with one item each gives 2
            // by default and 1 in this mode.
            if (Settings.GetSystemConfig("IsShowTaoCanDishActualNum", "0") == "1")
            {
                // Apart from that, the parts match the default query. Memo3 = '1' still stops
                // multiplying a child by its parent's count.
                sql = @"SELECT t.DishName,t.UnitName,sum(t.SaleNum) as SalesNum,t.DishPrice FROM 
            (SELECT HisOrderZhuoTaiDish.UID,HisOrderZhuoTaiDish.DishName,HisOrderZhuoTaiDish.DishPrice,HisOrderZhuoTaiDish.UnitName,(HisOrderZhuoTaiDish.DishNum + HisOrderZhuoTaiDish.DishZengSongNum) as SaleNum 
            from HisOrderZhuoTaiDish with(nolock) INNER JOIN BaseDish with(nolock) ON  BaseDish.UID=HisOrderZhuoTaiDish.DishID
                          INNER JOIN HisOrderInfo with(nolock) ON HisOrderInfo.UID = HisOrderZhuoTaiDish.OrderID
              WHERE HisOrderInfo.BanCiHaoID = '" + EscapeSqlValue(banCi.UID) + @"' and BaseDish.IsCommodity = 1 
              and IFNULL(HisOrderZhuoTaiDish.ParentID,'') = '' 
            UNION 
            SELECT p.UID,p.DishName,p.DishPrice,p.UnitName,(case when p.Memo3 = '1' then (p.DishNum + p.DishZengSongNum) else (p.DishNum + p.DishZengSongNum) * (z.DishNum + z.DishZengSongNum) end) as SaleNum 
            from HisOrderZhuoTaiDish p with(nolock) INNER JOIN BaseDish with(nolock) ON  BaseDish.UID=p.DishID
                          INNER JOIN HisOrderInfo with(nolock) ON HisOrderInfo.UID = p.OrderID
                          INNER JOIN HisOrderZhuoTaiDish z ON z.UID = p.ParentID 
              WHERE HisOrderInfo.BanCiHaoID = '" + EscapeSqlValue(banCi.UID) + @"' and BaseDish.IsCommodity = 1 and IFNULL(p.ParentID,'') <> ''
            UNION 
            SELECT HisOrderPackageDishDetail.UID,HisOrderPackageDishDetail.DishName,HisOrderPackageDishDetail.DishPrice,HisOrderPackageDishDetail.UnitName,(HisOrderPackageDishDetail.DishNum + HisOrderPackageDishDetail.DishZengSongNum) as SaleNum 
            from HisOrderPackageDishDetail with(nolock) 
            INNER JOIN BaseDish with(nolock) ON  BaseDish.UID=HisOrderPackageDishDetail.DishID 
            INNER JOIN HisOrderInfo with(nolock) ON HisOrderInfo.UID = HisOrderPackageDishDetail.OrderID
              WHERE HisOrderInfo.BanCiHaoID = '" + EscapeSqlValue(banCi.UID) + @"' 
            and BaseDish.IsCommodity = 1 AND IFNULL(HisOrderPackageDishDetail.ParentID,'') = '' 
            UNION 
            SELECT p.UID,p.DishName,p.DishPrice,p.UnitName,(case when p.Memo3 = '1' then (p.DishNum + p.DishZengSongNum) else (p.DishNum + p.DishZengSongNum) * (z.DishNum + z.DishZengSongNum) end) as SaleNum 
            from HisOrderPackageDishDetail p with(nolock) 
            INNER JOIN BaseDish with(nolock) ON  BaseDish.UID=p.DishID 
            INNER JOIN HisOrderInfo with(nolock) ON HisOrderInfo.UID = p.OrderID
            INNER JOIN HisOrderZhuoTaiDish with(nolock) ON HisOrderZhuoTaiDish.UID = p.OrderZhuoTaiDishID
            INNER JOIN HisOrderPackageDishDetail z ON z.UID = p.ParentID
                          WHERE HisOrderInfo.BanCiHaoID = '" + EscapeSqlValue(banCi.UID) + @"' 
                          and BaseDish.IsCommodity = 1 
                          AND IFNULL(p.ParentID,'') <> '') as t 
                          GROUP BY t.DishName,t.UnitName,t.DishPrice";
            }
            // This runs through EntityTool with the SQL alone, so it does not use cmd. Rows are
            // grouped by name, unit and price.
            List<Dictionary<string, object>> goodsSalesData = Com.Dalvedex.Common.EntityTool.ToDictionaryList(sql);
            List<SalesData> retData = new List<SalesData>();
            foreach (Dictionary<string, object> dt in goodsSalesData)
            {
                SalesData sd = new SalesData();
                sd.GoodsName = dt["DishName"].ToString();
                sd.GoodsUnit = dt["UnitName"].ToString();
                // Quantities are rounded to three decimals before the amount is worked out from
                // them.
                sd.SalesNum = Com.Dalvedex.Common.Formatter.GetFormattedNum(Convert.ToDecimal(dt["SalesNum"]), 3);
                // Amount is rounded quantity times price. Example: 2.500 at 12 gives 30, formatted
                // as money.
                sd.SalesAmount = Com.Dalvedex.Common.Formatter.GetMoneyFormatter(sd.SalesNum * Convert.ToDecimal(dt["DishPrice"]));
                retData.Add(sd);
            }
            return retData;
        }

        /// <summary>
        /// 生成班次销售报表
        /// </summary>
        /// <param name="banCi"></param>
        /// <returns></returns>
        public string GenerateBanCiGoodsSales(Com.Dalvedex.Data.HisOrderBanCi banCi, E_PAPER_TYPE paperType)
        {
            // Gathers the shift's sales data, then renders it for the given paper type. The text
            // is returned and not queued.
            List<SalesData> salesData = GetBanCiGoodsSalesData(banCi);
            return BanCiGoodsSales.GetDanJu(paperType, salesData).Generate(banCi);
        }
        #endregion
    }
}
