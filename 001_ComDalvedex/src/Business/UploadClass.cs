/*
 * Gathers local order-history rows that are not yet recorded in UploadedData into an XML document
 * and sends it with DataUpload. Each table becomes a child element holding JSON in a CDATA
 * section, plus one DQYYGK element with a summary of the current business day. UploadData runs the
 * steps in order: CanUploadData and the business-mode settings, then the static isRunning guard,
 * then CreateXML, which fills UploadedDataTmp with the UIDs it selects, then HandleUploadResult,
 * which copies those UIDs into UploadedData on success and always empties the temp table. Within
 * one GenerateDQYYTable call, GetCurrentYYGK fills the instance fields global_paidTable,
 * global_unPaidTable and repeatOrderIds, and GetPaidData and GetUnpaidData read them afterwards.
 * Separate entry points upload GuQing rows, a single preorder and machine information, and purge
 * old local records.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using Com.Dalvedex.Common;
using System.Data;
using System.Linq;
using Com.Dalvedex.Data;
using System.Threading.Tasks;

namespace Com.Dalvedex.Business
{
    public class UploadClass
    {
        /// <summary>
        /// Process-wide re-entry flag. UploadData sets it under lockRef and clears it in its
        /// finally block. A call that finds it set returns the current jzState without uploading.
        /// </summary>
        public static bool isRunning = false;
        /// <summary>
        /// Status of the most recent UploadData call, shared by all instances. It starts as
        /// NO_DATA_TO_UPLOAD, is set to NONE while a run is in progress, and HandleUploadResult or
        /// an early failure sets it to SUCCESS or FAILED.
        /// </summary>
        public static E_JZ_STATUS jzState = E_JZ_STATUS.NO_DATA_TO_UPLOAD;
        /// <summary>
        /// Tables scanned by CreateXML, in this order, so the order of child elements in the upload
        /// document follows the list. DelRecords also purges from these tables on the SQLite path,
        /// and HandleSqlServerData walks them.
        /// </summary>
        protected List<string> tableList;
        /// <summary>
        /// Guards only the test-and-set of isRunning. Database work is serialized separately
        /// through DataManager.GetLockedDataObject.
        /// </summary>
        protected static object lockRef = new object();
        /// <summary>
        /// Lets an empty GuQing result be sent once. Later empty results return NO_DATA_TO_UPLOAD
        /// without a request until a non-empty result or a failure clears the flag.
        /// </summary>
        protected static bool hasUploadedEmptyGuQingData = false;
        /// <summary>
        /// Holds quoted, comma-separated UIDs of paid rows whose IsWaiMai is "1". For example, rows
        /// A and B give 'A','B', and no such rows give ''. GetCurrentYYGK and GetPaidData both
        /// rebuild it from global_paidTable.
        /// </summary>
        private string repeatOrderIds;

        /// <summary>
        /// Paid-order listing with a trailing total row. GetCurrentYYGK always refreshes it, and
        /// GetPaidData queries the database only when it is still null.
        /// </summary>
        private DataTable global_paidTable;
        /// <summary>
        /// Open-order listing with a trailing total row. GetCurrentYYGK fills it and reads the
        /// total from its last row; GetUnpaidData reuses it unless it is null.
        /// </summary>
        private DataTable global_unPaidTable;

        public delegate void UploadCompletedEventHandler();
        /// <summary>
        /// Static event raised through OnUploadCompeted after the server reports a complete upload,
        /// before the uploaded UIDs are written to UploadedData.
        /// </summary>
        public static event UploadCompletedEventHandler UploadCompletedEvent;

        public delegate void UploadGuQingChangedHandler(string deletedGuQingDishIDs);
        /// <summary>
        /// Receives the deletedDishIDs string passed to UploadGuQingData; it is raised after each
        /// GuQing upload attempt, whether or not the attempt succeeded.
        /// </summary>
        public static event UploadGuQingChangedHandler UploadGuQingChangedEvent;

        //在数据更新推送到云端完毕后，同步到Touying机器上
        public static void OnUploadGuQingChanged(string deletedGuQingDishIDs)
        {
            // Invoking an event that has no subscribers throws NullReferenceException, so the call
            // happens only when a handler is attached.
            if (!object.Equals(null, UploadGuQingChangedEvent))
            {
                UploadGuQingChangedEvent(deletedGuQingDishIDs);
            }
        }

        public static void InitJZState()
        {
            // Sets NONE, not the initial NO_DATA_TO_UPLOAD, so callers polling jzState see a
            // neutral state before the next run.
            jzState = E_JZ_STATUS.NONE;
        }

        private void OnUploadCompeted()
        {
            // This is called from HandleUploadResult while the data lock is held, so every handler
            // runs inside that lock and delays other database users until it returns.
            if (!object.Equals(null, UploadCompletedEvent))
            {
                UploadCompletedEvent();
            }
        }

        /// <summary>
        /// ctor
        /// </summary>
        public UploadClass()
        {
            // Each instance gets its own list. HisOrderInfo and HisOrderBanCi get special queries
            // in CreateXML when a shift ID is given, and HisPreordain and HisPreordainBanquet are
            // skipped by the SQLite purge in DelRecords.
            this.tableList = new List<string>() { "HisOrderBanCi", "HisOrderFanJieSuan", "HisOrderGuQing", "HisOrderInfo", "HisOrderJieSuan", "HisOrderPackageDishDetail", "HisOrderTuiCaiDish", "HisOrderZengSongDish", "HisOrderZheKou", "HisOrderZhuoTai", "HisOrderZhuoTaiDish", "HisOrderWaiMaiAddress", "DailyBalanceRecord", "HisRefusedWaiMaiOrder", "HisPreordain", "TransferDishRecord", "HisPreordainBanquet", "HisOrderShouQuanRecords", "CCOrderDish", "CCCheckDish", "CCCheckDishDetail", "StoreDeposit", "StoreDepositBackIdea", "FanJieBanRecords", "HisOrderActivity" };
        }

        #region 生成XML数据

        /// <summary>
        /// 生成XML数据
        /// </summary>
        /// <returns>返回上传的数据</returns>
        public XmlDocument CreateXML(string banCiID, out bool isCompleteGenerateXML)
        {
            // Starts true and is set false only by the two catch blocks below. Callers must check
            // this flag, because a partly filled document is still returned.
            isCompleteGenerateXML = true;
            // Doubling single quotes lets the shift ID sit inside the quoted SQL literals below; a
            // null ID stays null and selects the date-window queries.
            banCiID = banCiID?.Replace("'", "''");
            XmlDocument xmlDoc = new XmlDocument();
            // Root element only; child elements are added one per non-empty table and one for the
            // day summary.
            xmlDoc.LoadXml(@"<?xml version='1.0' encoding='utf-8'?><root></root>");

            XmlElement xmlRoot = xmlDoc.DocumentElement;
            try
            {
                // The whole generation, including the day-summary queries, runs under the global
                // data lock on one connection and command. Other code that takes the same lock
                // waits until the document is built.
                lock (DataManager.GetLockedDataObject()) 
                {
                    IDbConnection conn = DataManager.Instance.GetConnection();
                    IDbCommand cmd = conn.CreateCommand(); 
                    try
                    {   
                        // Clearing the temp table first ensures that only UIDs chosen in this run
                        // are later copied to UploadedData. If the delete fails, the exception
                        // sends control to the catch below and marks the document incomplete.
                        if (!DataManager.Instance.ExecuteNonQuery(cmd, "DELETE FROM UploadedDataTmp"))
                        {
                            throw (new Exception("生成上传数据时，删除临时上传记录表出错"));
                        }
                        //提前上传月数，表示从当前系统时间往回推的时间里有数据想要上传，那么相对于计算时间所在月份来讲，就要提前上传数月的数据量
                        int uplaoadDaysInAdvance = Math.Abs(Settings.GetLocalSetting<int>("UplaoadDaysInAdvance", 31));
                        
                        string tarDayStr = "";
                        DateTime tarDay = DateTime.Now;
                        // The cutoff is the current time minus the look-back days, formatted with
                        // a literal T between date and time. The default queries compare AddTime
                        // against this text.
                        tarDay = tarDay.AddDays(-1 * uplaoadDaysInAdvance);
                        tarDayStr = tarDay.ToString("yyyy-MM-ddTHH:mm:ss");

                        // For each table two statements are built: insertSQL records the UIDs in
                        // UploadedDataTmp tagged with this client's ID, and dataSql selects the
                        // rows to send. Both must use the same filter, because their counts are
                        // compared after they run.
                        foreach (string tableName in tableList)
                        {
                            //默认情况下只处理需要上传的数据记录
                            string insertSQL = "INSERT INTO UploadedDataTmp(UID,Client) SELECT UID,'" + Settings.ClientID + "' FROM " + tableName + " with(nolock) WHERE UID NOT IN (SELECT UID FROM UploadedData with(nolock)) AND AddTime >= '" + tarDayStr + "'";
                            // Default filter for every table: rows whose UID is absent from
                            // UploadedData and whose AddTime is on or after the cutoff. Later
                            // branches override this pair for some tables.
                            string dataSql = "SELECT * FROM " + tableName + " with(nolock) WHERE UID NOT IN (SELECT UID FROM UploadedData with(nolock)) AND AddTime >= '" + tarDayStr + "'";

                            // With a shift ID, the date window is replaced by shift membership for
                            // the tables handled below. Tables in the exclusion list further down
                            // keep the default date-window pair.
                            if (!string.IsNullOrEmpty(banCiID))
                            {
                                // Orders are matched on their shift ID and read with an explicit
                                // column list instead of *, so only these columns reach the
                                // upload.
                                if (tableName.Equals("HisOrderInfo"))
                                {
                                    insertSQL = "INSERT INTO UploadedDataTmp(UID,Client) SELECT UID,'" + Settings.ClientID + "' FROM " + tableName + " with(nolock) WHERE UID NOT IN (SELECT UID FROM UploadedData with(nolock)) AND BanCiHaoID = '" + banCiID + "'";
                                    dataSql = "SELECT UID, StoreID, OrderCode, TMLCID, IsMember, IsFromWeb, PriceType, TotalPeopleNum, MemberID, MemberName, MemberLevel, OrderStatus, PreordainTypeID, PreordainID, OrderYuanShiMoney, OrderCostMoney, OrderShiJiMoney, OrderZheKouMoney, OrderYouMianMoney, OrderMoLingMoney, OrderMemberMoney, FaPiaoMoney, OrderDesc, IsMerge, MergeTag, BeginTime, EndTime, FanJieSuanNum, SongDanNum, Source, AddUser, AddTime, AddName, UpdateUser, UpdateTime, Memo, TaiKaHao, JieSuanUserID, JieSuanUserName, JieSuanTime, BanCiHaoID, LianTaiMark, IsWaiMai, BAK1, BAK2,BAK3, ManagerID, ManagerName, IsEnterPayQueue, BAK4, BAK5, BAK6, BAK7, OrderFenTanShiShouMoney, ReportFormat FROM HisOrderInfo with(nolock)  WHERE UID NOT IN (SELECT UID FROM UploadedData with(nolock)) AND BanCiHaoID = '" + banCiID + "'";
                                }
                                else if (tableName.Equals("HisOrderBanCi"))
                                {
                                    // Only the shift row whose UID equals the given ID is taken,
                                    // and only if it has not been uploaded before.
                                    insertSQL = "INSERT INTO UploadedDataTmp(UID,Client) SELECT UID,'" + Settings.ClientID + "' FROM " + tableName + " with(nolock) WHERE UID NOT IN (SELECT UID FROM UploadedData with(nolock)) AND UID = '" + banCiID + "'";
                                    dataSql = "SELECT * FROM " + tableName + " with(nolock) WHERE UID NOT IN (SELECT UID FROM UploadedData with(nolock)) AND UID = '" + banCiID + "'";
                                }
                                else if( tableName.Equals("FanJieBanRecords") )
                                {
                                    // These records carry the shift directly in BanCiUID, so they
                                    // are filtered on that column instead of going through
                                    // HisOrderInfo.
                                    insertSQL = "INSERT INTO UploadedDataTmp(UID,Client) SELECT UID,'" + Settings.ClientID + "' FROM " + tableName + " with(nolock) WHERE BanCiUID = '" + banCiID + "' AND UID NOT IN (SELECT UID FROM UploadedData with(nolock))";
                                    dataSql = "SELECT * FROM " + tableName + " with(nolock) WHERE BanCiUID = '" + banCiID + "' AND UID NOT IN (SELECT UID FROM UploadedData with(nolock))";

                                }
                                else if (!(tableName.Equals("HisOrderGuQing") || tableName.Equals("DailyBalanceRecord") || tableName.Equals("HisPreordain") || tableName.Equals("TransferDishRecord") || tableName.Equals("HisPreordainBanquet") || tableName.Equals("CCOrderDish") || tableName.Equals("CCCheckDish") || tableName.Equals("CCCheckDishDetail") || tableName.Equals("StoreDeposit") || tableName.Equals("StoreDepositBackIdea")))
                                {
                                    // Order child tables are filtered through their OrderID. For
                                    // example, a HisOrderJieSuan row with OrderID X is selected
                                    // only when HisOrderInfo row X has BanCiHaoID equal to the
                                    // given shift.
                                    insertSQL = "INSERT INTO UploadedDataTmp(UID,Client) SELECT UID,'" + Settings.ClientID + "' FROM " + tableName + " with(nolock) WHERE UID NOT IN (SELECT UID FROM UploadedData with(nolock)) AND OrderID IN (SELECT UID FROM HisOrderInfo with(nolock) WHERE BanCiHaoID = '" + banCiID + "')";
                                    dataSql = "SELECT * FROM " + tableName + " with(nolock) WHERE UID NOT IN (SELECT UID FROM UploadedData with(nolock)) AND OrderID IN (SELECT UID FROM HisOrderInfo with(nolock) WHERE BanCiHaoID = '" + banCiID + "')";
                                }
                            }
                            else
                            {
                                //修改此表查询语句,不在上传指服务器中存在的已上传餐别.优化同步数据
                                if (tableName.Equals("HisOrderInfo"))
                                {
                                    // Without a shift ID, orders that still have an empty
                                    // BanCiHaoID are held back until they are assigned to a shift,
                                    // in addition to the date window.
                                    insertSQL = "INSERT INTO UploadedDataTmp(UID,Client) SELECT UID,'" + Settings.ClientID + "' FROM " + tableName + " with(nolock) WHERE UID NOT IN (SELECT UID FROM UploadedData with(nolock)) AND BanCiHaoID <> '' AND AddTime >= '" + tarDayStr + "'";
                                    dataSql = "SELECT UID, StoreID, OrderCode, TMLCID, IsMember, IsFromWeb, PriceType, TotalPeopleNum, MemberID, MemberName, MemberLevel, OrderStatus, PreordainTypeID, PreordainID, OrderYuanShiMoney, OrderCostMoney, OrderShiJiMoney, OrderZheKouMoney, OrderYouMianMoney, OrderMoLingMoney, OrderMemberMoney, FaPiaoMoney, OrderDesc, IsMerge, MergeTag, BeginTime, EndTime, FanJieSuanNum, SongDanNum, Source, AddUser, AddTime, AddName, UpdateUser, UpdateTime, Memo, TaiKaHao, JieSuanUserID, JieSuanUserName, JieSuanTime, BanCiHaoID, LianTaiMark, IsWaiMai, BAK1, BAK2,BAK3, ManagerID, ManagerName, IsEnterPayQueue, BAK4, BAK5, BAK6, BAK7, OrderFenTanShiShouMoney, ReportFormat FROM HisOrderInfo with(nolock) WHERE UID NOT IN (SELECT UID FROM UploadedData with(nolock)) AND BanCiHaoID <> '' AND AddTime >= '" + tarDayStr + "'";
                                }
                                else if( tableName.Equals("FanJieBanRecords") )
                                {
                                    // These records have no date window here, so every record not
                                    // in UploadedData is sent, however old.
                                    insertSQL = "INSERT INTO UploadedDataTmp(UID,Client) SELECT UID,'" + Settings.ClientID + "' FROM " + tableName + " with(nolock) WHERE  UID NOT IN (SELECT UID FROM UploadedData with(nolock))";
                                    dataSql = "SELECT * FROM " + tableName + " with(nolock) WHERE UID NOT IN (SELECT UID FROM UploadedData with(nolock))";

                                }
                            }
                             
                            // A result of -1 is treated as failure of the insert. Any other count
                            // is kept to check against the number of rows the data query returns.
                            int influenceNum = DataManager.Instance.ExecuteNonQueryWithInfluenceNumber(cmd, insertSQL);
                            if (influenceNum == -1)
                            {
                                throw (new Exception("生成上传数据时，插入临时上传记录表出错"));
                            } 

                            // The data query runs after the insert. This does not exclude the rows
                            // just recorded, because the filter checks UploadedData, not
                            // UploadedDataTmp.
                            DataTable dt = DataManager.Instance.ExecuteQuery(cmd, dataSql,null);
                            
                            if (object.Equals(null, dt))
                            {
                                throw (new Exception("生成上传数据时，筛选数据异常，sql:" + dataSql));
                            }
                            // If the table changed between the two statements, the counts differ.
                            // For example, 5 UIDs recorded but 6 rows selected abort the whole
                            // run, and the catch below empties the temp table.
                            if (influenceNum != dt.Rows.Count)
                            {
                                throw (new Exception("生成上传数据时，筛选数据不一致，sql:" + dataSql));
                            }
                            string jsonData = SqlLiteHelper.DateTableToJson(dt,true);

                            // Empty tables add no element, so a document without children means
                            // there is nothing to send. UploadData relies on that check.
                            if (dt.Rows.Count > 0 && !string.IsNullOrWhiteSpace(jsonData) && !"[]".Equals(jsonData) && !string.IsNullOrEmpty(jsonData))
                            {
                                // Each element is named after its source table, and its CDATA
                                // holds that table's rows as JSON.
                                XmlNode rootNode = xmlDoc.CreateNode(XmlNodeType.Element, tableName, null);
                                xmlRoot.AppendChild(rootNode);

                                XmlCDataSection tableData = xmlDoc.CreateCDataSection(jsonData);
                                rootNode.AppendChild(tableData);
                            }
                        }

                        // The day summary has its own try block. A failure there is only logged:
                        // it neither marks the document incomplete nor clears the temp table, and
                        // the table data is still uploaded.
                        try
                        {
                            // Returns an empty table when the group or store ID is zero, which
                            // normally serialises to an empty result and adds no element.
                            DataTable dqyyDataTable = GenerateDQYYTable( cmd);
                            string currDayDataJson = SqlLiteHelper.DateTableToJson(dqyyDataTable, true);
                            if (!string.IsNullOrWhiteSpace(currDayDataJson) && !"[]".Equals(currDayDataJson) && !string.IsNullOrEmpty(currDayDataJson))
                            {
                                // DQYYGK is not a table in tableList and writes nothing to
                                // UploadedDataTmp, so a fresh summary is sent on every successful
                                // generation.
                                XmlNode rootNode = xmlDoc.CreateNode(XmlNodeType.Element, "DQYYGK", null);
                                xmlRoot.AppendChild(rootNode);

                                XmlCDataSection tableData = xmlDoc.CreateCDataSection(currDayDataJson);
                                rootNode.AppendChild(tableData);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLog("UploadClass createXML():生成当日营业概况\r\n" + ex.ToString());
                        }
                        
                    }
                    catch (Exception ex)
                    {
                        // Any failure in the table loop marks the document incomplete and empties
                        // UploadedDataTmp, so no UIDs from a partial run are recorded as uploaded.
                        isCompleteGenerateXML = false;
                        Log.WriteLog("生成上传数据出错 UploadClass createXML():generateTable:" + ex.ToString());
                        DataManager.Instance.ExecuteNonQuery(cmd, "DELETE FROM UploadedDataTmp");
                    }
                    finally
                    {
                        // Closing in finally releases the connection on both the success and the
                        // failure path, while still inside the lock.
                        DataManager.Instance.CloseConnection(conn);
                    }
                }
            }
            catch (Exception ex)
            {
                // The outer catch covers failures outside the inner try, such as obtaining the
                // connection or creating the command.
                isCompleteGenerateXML = false;
                Log.WriteLog("UploadClass createXML():" + ex.ToString());
            }
            // The document is returned even after a failure; UploadData discards it when
            // isCompleteGenerateXML is false.
            return xmlDoc;
        }

        #endregion

        /// <summary>
        /// Defines the schema of the one-row day summary. The Content columns receive the Base64
        /// JSON strings produced by the Get methods below.
        /// </summary>
        protected DataTable CreateDQYYTable()
        {
            DataTable tempTable = new DataTable
            {
                Columns ={ new DataColumn("UID", Type.GetType("System.String")),
                                 new DataColumn("GroupID", Type.GetType("System.Int32")),
                                 new DataColumn("StoreID", Type.GetType("System.Int32")),
                                 new DataColumn("DBID", Type.GetType("System.String")),
                                 new DataColumn("GKContent", Type.GetType("System.String")),
                                 new DataColumn("FJSContent", Type.GetType("System.String")),  
                                 new DataColumn("TDContent", Type.GetType("System.String")), 
                                 new DataColumn("ZSContent", Type.GetType("System.String")), 
                                 new DataColumn("BCContent", Type.GetType("System.String")), 
                                 new DataColumn("PaidContent", Type.GetType("System.String")), 
                                 new DataColumn("UnpaidContent", Type.GetType("System.String")), 
                                 new DataColumn("UpdateTime", Type.GetType("System.DateTime"))        
                               }
            };

            return tempTable;
        }

        /// <summary>
        /// Builds the one summary row for the current business day. The interval comes from
        /// CanBieHandler, and each Content column is filled by one helper that shares the caller's
        /// command.
        /// </summary>
        protected DataTable GenerateDQYYTable( IDbCommand cmd)
        {
            DataTable dataTable = CreateDQYYTable();

            // The row is created first but added only at the end, so the early returns below yield
            // a table with no rows.
            DataRow tempRow = dataTable.NewRow();

            // A zero group ID returns the empty table; the existing note says the summary is not
            // uploaded in that case.
            if (UserManager.CurrentGroupID == 0)
            {
                //本机没有组织机构编号，不上传营业概况
                return dataTable;
            }
            else
            {
                tempRow["GroupID"] = UserManager.CurrentGroupID;
            }
            if (UserManager.CurrentStoreID == 0)
            {
                //本机没有门店编号，不上传营业概况
                return dataTable;
            }
            else
            {
                tempRow["StoreID"] = UserManager.CurrentStoreID;
            }
            
            DateTime beginTime, endTime;
            // Failing to get the day interval throws. CreateXML catches this in its day-summary
            // try block and only logs it.
            if (!CanBieHandler.Instance.GetDayIntervalBaseCanBie(out beginTime, out endTime))
            {
                throw (new Exception("获取餐别日期失败"));
            }
            // A new GUID in N format (32 hex digits, no hyphens) is used for each summary, so
            // repeated uploads never share a UID.
            tempRow["UID"] = Guid.NewGuid().ToString("N");
            // DBNum is read from local parameters and defaults to "1".
            tempRow["DBID"] = Settings.GetLocalParamValue("DBNum", "1");
            // GetCurrentYYGK must run before GetPaidData and GetUnpaidData. It assigns
            // global_paidTable and global_unPaidTable, and those methods query only when the
            // fields are null.
            tempRow["GKContent"] = GetCurrentYYGK(cmd, beginTime, endTime);
            tempRow["FJSContent"] = GetCurrentFJS(cmd, beginTime, endTime);    // 获取反结算
            tempRow["TDContent"] = GetCurrentTD(cmd, beginTime, endTime);    // 获取餐桌
            tempRow["ZSContent"] = GetCurrentZS(cmd, beginTime, endTime);    // 获取赠送
            tempRow["BCContent"] = GetBanCiData(cmd, beginTime, endTime);  // 获取餐别信息
            tempRow["PaidContent"] = GetPaidData(cmd, beginTime, endTime);  // 获取已支付账单
            tempRow["UnpaidContent"] = GetUnpaidData(cmd);  // 获取未支付账单            
            // The update time is written as a formatted string into a DateTime column.
            tempRow["UpdateTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            dataTable.Rows.Add(tempRow);
            dataTable.AcceptChanges();
            // The returned table holds at most one row: either the full summary or nothing.
            return dataTable;
        }

        /// <summary>
        /// Runs a series of aggregate queries over orders settled within the business-day interval
        /// and over orders still open. It stores the paid and open listings in the instance fields,
        /// and returns a one-row table of 14 totals as Base64-encoded JSON.
        /// </summary>
        protected string GetCurrentYYGK(IDbCommand cmd, DateTime begin, DateTime end)
        {
            string reStr = "";
            decimal yysrMoney = 0, yhmzkMoney = 0, sysMoney = 0, tdMoney = 0, zdMoney = 0, noPayMoney = 0;
            int yjzCount = 0, yjrCount = 0, zzCount = 0, zzPeople = 0, ktzCount = 0, ktPeople = 0;
            decimal fjsMoney = 0,zyMoney = 0;

            // Both bounds use the same text format as the stored times, and BETWEEN includes both
            // ends of the interval.
            string beginStr = begin.ToString("yyyy-MM-ddTHH:mm:ss");
            string endStr = end.ToString("yyyy-MM-ddTHH:mm:ss");

            // An aggregate without GROUP BY always returns exactly one row, and IFNULL turns an
            // empty interval into zeros, so Rows[0] is present.
            string sql = "SELECT IFNULL(SUM(OrderYuanShiMoney),0) OrderYuanShiMoney, IFNULL(SUM(OrderZheKouMoney),0) OrderZheKouMoney, IFNULL(SUM(OrderYouMianMoney),0) OrderYouMianMoney, IFNULL(SUM(OrderMoLingMoney),0) OrderMoLingMoney, IFNULL(SUM(OrderShiJiMoney),0) OrderShiJiMoney FROM HisOrderInfo with(nolock) WHERE JieSuanTime BETWEEN '" + beginStr + "' AND '" + endStr + "'";      // 营业收入与优惠折扣抹零与实际收益
            DataTable tmpTable = DataManager.Instance.ExecuteQuery(cmd, sql,null);
            yysrMoney = decimal.Parse(tmpTable.Rows[0]["OrderYuanShiMoney"].ToString());
            // Concessions are the sum of discount, waiver and rounding amounts; for example 10 + 5
            // + 0.5 gives 15.5.
            yhmzkMoney = decimal.Parse(tmpTable.Rows[0]["OrderZheKouMoney"].ToString()) + decimal.Parse(tmpTable.Rows[0]["OrderYouMianMoney"].ToString()) + decimal.Parse(tmpTable.Rows[0]["OrderMoLingMoney"].ToString());
            sysMoney = decimal.Parse(tmpTable.Rows[0]["OrderShiJiMoney"].ToString());

            // A first open-order amount that excludes takeaway orders and sources 1 and 404. It is
            // replaced later by the total row of the open-order listing when that value can be
            // parsed.
            sql = "SELECT IFNULL(SUM(OrderYuanShiMoney),0) OrderYuanShiMoney FROM OrderInfo with(nolock) where OrderInfo.IsWaiMai = 0 and OrderInfo.Source<>1 and OrderInfo.Source<>404";   // 未付账金额
            tmpTable = DataManager.Instance.ExecuteQuery(cmd, sql,null);
            noPayMoney = decimal.Parse(tmpTable.Rows[0]["OrderYuanShiMoney"].ToString());

            // UNION ALL keeps both partial sums even when they are equal. For example, 20 from
            // settled orders and 20 from open orders give 40, where UNION would drop one row and
            // give 20.
            sql = "SELECT IFNULL(SUM(TuiCaiPrice),0) TuiCaiPrice FROM (SELECT IFNULL(SUM(DishPrice * DishTuiCaiNum),0) TuiCaiPrice FROM HisOrderZhuoTaiDish with(nolock) JOIN HisOrderInfo with(nolock) ON HisOrderZhuoTaiDish.OrderID = HisOrderInfo.UID WHERE  HisOrderInfo.JieSuanTime BETWEEN '" + beginStr + "' AND '" + endStr + "' UNION ALL SELECT IFNULL(SUM(DishPrice * DishTuiCaiNum),0) TuiCaiPrice FROM OrderZhuoTaiDish with(nolock) join OrderInfo with(nolock) on OrderZhuoTaiDish.OrderID = OrderInfo.UID where OrderInfo.Source<>1 and OrderInfo.Source<>404) as t";
            tmpTable = DataManager.Instance.ExecuteQuery(cmd, sql,null);
            tdMoney = decimal.Parse(tmpTable.Rows[0]["TuiCaiPrice"].ToString());

            // Same two-part pattern as the returned-dish query, but multiplying price by the
            // gifted quantity.
            sql = "SELECT IFNULL(SUM(ZengSongPrice),0) ZengSongPrice FROM (SELECT IFNULL(SUM(DishPrice * DishZengSongNum),0) ZengSongPrice FROM HisOrderZhuoTaiDish with(nolock) JOIN HisOrderInfo with(nolock) ON HisOrderZhuoTaiDish.OrderID = HisOrderInfo.UID WHERE  HisOrderInfo.JieSuanTime BETWEEN '" + beginStr + "' AND '" + endStr + "' UNION ALL SELECT IFNULL(SUM(DishPrice * DishZengSongNum),0) ZengSongPrice FROM OrderZhuoTaiDish with(nolock) join OrderInfo with(nolock) on OrderZhuoTaiDish.OrderID = OrderInfo.UID where OrderInfo.Source<>1 and OrderInfo.Source<>404) as t";
            tmpTable = DataManager.Instance.ExecuteQuery(cmd, sql,null);
            zdMoney = decimal.Parse(tmpTable.Rows[0]["ZengSongPrice"].ToString());

            // On SQL Server, table and payment-subject names are merged with dbo functions; the
            // SQLite branch uses group_concat. Each branch appends a total row whose OrderCode is
            // 合计 and whose AddTime is a fixed early value, so it sorts last under AddTime DESC.
            if (DataManager.UsingSqlServer)
            {
                sql = "select * from (select hoi.UID,hoi.OrderCode,t.ZhuoTaiName,hoi.AddTime,t.ZTPeopleNum,hoi.OrderShiJiMoney,t1.ZengSongPrice,hoi.OrderZheKouMoney,hoi.OrderMoLingMoney,hoi.OrderYouMianMoney ,hoi.AddName as JieSuanUserName,hoi.IsWaiMai,hojs.CWKMNames,hojs.CWKMMoneys  from HisOrderInfo hoi with(nolock) join (select sum(ZTPeopleNum) as ZTPeopleNum, OrderID,dbo.MergeHisOrderZhuoTaiZhuoTai(OrderID) AS ZhuoTaiName from HisOrderZhuoTai t with(nolock) group by t.OrderID) t on hoi.UID =  t.OrderID left join (SELECT IFNULL(SUM(DishPrice * DishZengSongNum),0) ZengSongPrice ,OrderID FROM HisOrderZhuoTaiDish with(nolock) group by OrderID)t1 on hoi.UID =  t1.OrderID  join (select dbo.MergeHisOrderJieSuanCWKMNames(OrderID) AS CWKMNames , dbo.MergeHisOrderJieSuanCWKMMoneys(OrderID) AS CWKMMoneys ,  hojs.OrderID from (select OrderID,CWKMName,sum(ShiShouMoney)as ShiShouMoney from HisOrderJieSuan with(nolock) group by OrderID ,CWKMName) hojs group by OrderID )  hojs on hojs.OrderID = t.OrderID  where hoi.JieSuanTime BETWEEN '" + beginStr + "' AND '" + endStr + "'" +
                      " union all select '' as UID,'合计' as OrderCode ,''as ZhuoTaiName,'1900-01-01 00:00:00' as AddTime ,sum(t.ZTPeopleNum) as ZTPeopleNum,sum(t.OrderShiJiMoney) as OrderShiJiMoney,sum(t.ZengSongPrice) as ZengSongPrice,sum(t.OrderZheKouMoney) as OrderZheKouMoney,sum(t.OrderMoLingMoney) as OrderMoLingMoney,sum(t.OrderYouMianMoney) as OrderYouMianMoney,'' as JieSuanUserName,0 as IsWaiMai,'' as CWKMNames,'' as CWKMMoneys from (select hoi.UID,hoi.OrderCode,t.ZhuoTaiName,hoi.AddTime,t.ZTPeopleNum,hoi.OrderShiJiMoney,t1.ZengSongPrice,hoi.OrderZheKouMoney,hoi.OrderMoLingMoney,hoi.OrderYouMianMoney ,hoi.AddName as JieSuanUserName,hojs.CWKMNames,hojs.CWKMMoneys  from HisOrderInfo hoi with(nolock)  join (select sum(ZTPeopleNum) as ZTPeopleNum, OrderID,dbo.MergeHisOrderZhuoTaiZhuoTai(OrderID) AS ZhuoTaiName from HisOrderZhuoTai t with(nolock) group by t.OrderID) t on hoi.UID =  t.OrderID left join (SELECT IFNULL(SUM(DishPrice * DishZengSongNum),0) ZengSongPrice ,OrderID FROM HisOrderZhuoTaiDish with(nolock) group by OrderID)t1 on hoi.UID =  t1.OrderID  join (select dbo.MergeHisOrderJieSuanCWKMNames(OrderID) AS CWKMNames , dbo.MergeHisOrderJieSuanCWKMMoneys(OrderID) AS CWKMMoneys ,  hojs.OrderID from (select OrderID,CWKMName,sum(ShiShouMoney)as ShiShouMoney from HisOrderJieSuan with(nolock) group by OrderID ,CWKMName) hojs group by OrderID)  hojs on hojs.OrderID = t.OrderID  where hoi.JieSuanTime BETWEEN '" + beginStr + "' AND '" + endStr + "') t) f order by f.AddTime desc";
            }
            else
            {
                // The SQLite form defines the listing once as a CTE and unions it with its own
                // totals. Payment names and amounts are joined with @@ in matching order, and
                // table names with 、.
                sql = "with tmp as (select hoi.UID,hoi.OrderCode,t.ZhuoTaiName,hoi.AddTime,t.ZTPeopleNum,hoi.OrderShiJiMoney,t1.ZengSongPrice,hoi.OrderZheKouMoney,hoi.OrderMoLingMoney,hoi.OrderYouMianMoney ,hoi.AddName as JieSuanUserName,hoi.IsWaiMai,hojs.CWKMNames,hojs.CWKMMoneys  from HisOrderInfo hoi with(nolock)  join (select sum(ZTPeopleNum) as ZTPeopleNum, OrderID,group_concat( ZhuoTaiName , '、' ) AS ZhuoTaiName from HisOrderZhuoTai t group by t.OrderID) t on hoi.UID =  t.OrderID left join (SELECT IFNULL(SUM(DishPrice * DishZengSongNum),0) ZengSongPrice ,OrderID FROM HisOrderZhuoTaiDish with(nolock) group by OrderID)t1 on hoi.UID =  t1.OrderID  join (select group_concat( CWKMName , '@@' ) AS CWKMNames , group_concat( ShiShouMoney , '@@' ) AS CWKMMoneys ,  hojs.OrderID from (select OrderID,CWKMName,sum(ShiShouMoney)as ShiShouMoney from HisOrderJieSuan with(nolock) where IsValid=1  group by OrderID ,CWKMName) hojs group by hojs.orderid ) hojs on hojs.OrderID = t.OrderID  where hoi.JieSuanTime BETWEEN '" + beginStr + "' AND '" + endStr + "' ) select * from (select * from tmp union all select '' as UID,'合计' as OrderCode ,''as ZhuoTaiName,'1900-01-01 00:00:00' as AddTime ,sum(t.ZTPeopleNum) as ZTPeopleNum,sum(t.OrderShiJiMoney) as OrderShiJiMoney,sum(t.ZengSongPrice) as ZengSongPrice,sum(t.OrderZheKouMoney) as OrderZheKouMoney,sum(t.OrderMoLingMoney) as OrderMoLingMoney,sum(t.OrderYouMianMoney) as OrderYouMianMoney,'' as JieSuanUserName,0 as IsWaiMai,'' as CWKMNames,'' as CWKMMoneys from tmp t) f order by f.AddTime desc";
            }
            // Stored on the instance so GetPaidData can serialise the same rows without running
            // the query again.
            global_paidTable = DataManager.Instance.ExecuteQuery(cmd, sql, null);

            // The takeaway flag is compared as the text "1". Each matching UID is added with a
            // leading comma, which is stripped next.
            repeatOrderIds = "";
            if (global_paidTable.Rows.Count > 0)
            {
                for (int i = 0; i < global_paidTable.Rows.Count; i++)
                {
                    if (global_paidTable.Rows[i]["IsWaiMai"].ToString().Equals("1"))
                    {
                        string orderId = global_paidTable.Rows[i]["UID"].ToString();
                        repeatOrderIds += ",'" + orderId + "'";
                    }
                }
            }
            // Substring(1) drops the leading comma. With no matches the value becomes '' so it is
            // never empty; for example a single row A gives 'A'.
            if (repeatOrderIds.Length > 0)
            {
                repeatOrderIds = repeatOrderIds.Substring(1);
            }
            else
            {
                repeatOrderIds = "''";
            }

            if (DataManager.UsingSqlServer)
            {
                // Lists open dine-in orders with merged table names, gift value and original
                // amount, plus a total row; here the total row's UID is also 合计.
                sql = "select * from (select oi.UID, oi.OrderCode,t.ZhuoTaiName,oi.AddTime,t.ZTPeopleNum ,IFNULL(t1.ZengSongPrice,0) ZengSongPrice,oi.OrderYuanShiMoney from OrderInfo oi with(nolock)  join (select sum(ZTPeopleNum) as ZTPeopleNum, OrderID,dbo.MergeOrderZhuoTaiZhuoTaiWithComma(OrderID) as ZhuoTaiName  from OrderZhuoTai t with(nolock) group by t.OrderID) t on oi.UID =  t.OrderID left join (SELECT IFNULL(SUM(DishPrice * DishZengSongNum),0) ZengSongPrice ,OrderID FROM OrderZhuoTaiDish with(nolock) group by OrderID)t1 on oi.UID = t1.OrderID  WHERE oi.IsWaiMai = 0 and oi.Source<>1 and oi.Source<>404 union all select '合计' as UID ,'合计' as OrderCode,'' as ZhuoTaiName ,'1900-01-01 00:00:00' as AddTime ,IFNULL(sum(tmp.ZTPeopleNum),0) as ZTPeopleNum,IFNULL(sum(tmp.ZengSongPrice),0) as ZengSongPrice,IFNULL(sum(tmp.OrderYuanShiMoney),0) as OrderYuanShiMoney from (select oi.UID, oi.OrderCode,t.ZhuoTaiName,oi.AddTime,t.ZTPeopleNum ,t1.ZengSongPrice,oi.OrderYuanShiMoney from OrderInfo oi with(nolock)  join (select sum(ZTPeopleNum) as ZTPeopleNum, OrderID,dbo.MergeOrderZhuoTaiZhuoTaiWithComma(OrderID) as ZhuoTaiName  from OrderZhuoTai t with(nolock) group by t.OrderID) t on oi.UID =  t.OrderID left join (SELECT IFNULL(SUM(DishPrice * DishZengSongNum),0) ZengSongPrice ,OrderID FROM OrderZhuoTaiDish with(nolock) group by OrderID)t1 on oi.UID = t1.OrderID  WHERE oi.IsWaiMai = 0 and oi.Source<>1 and oi.Source<>404) tmp) f order by f.AddTime desc";
            }
            else
            {
                sql = "with tmp as (select oi.UID, oi.OrderCode,t.ZhuoTaiName,oi.AddTime,t.ZTPeopleNum ,IFNULL(t1.ZengSongPrice,0) ZengSongPrice ,oi.OrderYuanShiMoney from OrderInfo oi join (select sum(ZTPeopleNum) as ZTPeopleNum, OrderID,group_concat(ZhuoTaiName,'、') as ZhuoTaiName  from OrderZhuoTai t with(nolock) group by t.OrderID) t on oi.UID =  t.OrderID left join (SELECT IFNULL(SUM(DishPrice * DishZengSongNum),0) ZengSongPrice ,OrderID FROM OrderZhuoTaiDish with(nolock) group by OrderID)t1 on oi.UID = t1.OrderID  WHERE oi.IsWaiMai = 0 and oi.Source<>1 and oi.Source<>404) select * from (select * from tmp union all select '' as UID ,'合计' as OrderCode,'' as ZhuoTaiName ,'1900-01-01 00:00:00' as AddTime ,sum(tmp.ZTPeopleNum) as ZTPeopleNum,sum(tmp.ZengSongPrice) as ZengSongPrice,sum(tmp.OrderYuanShiMoney) as OrderYuanShiMoney from tmp) f order by f.AddTime desc";
            }
            // Stored for GetUnpaidData, which uses it for UnpaidData and for the per-order
            // details.
            global_unPaidTable = DataManager.Instance.ExecuteQuery(cmd, sql, null);
            try
            {
                // Because of the descending AddTime sort, the last row is the total row. If SQLite
                // returns NULL sums for no open orders, ToString gives an empty string and
                // decimal.Parse throws; the empty catch then keeps the value from the earlier
                // open-order query.
                noPayMoney = decimal.Parse(global_unPaidTable.Rows[global_unPaidTable.Rows.Count - 1]["OrderYuanShiMoney"].ToString());
            }
            catch (Exception)
            {
            }

            // Counts table rows, not orders: an order settled in the interval that spans two
            // tables adds 2 to the count and both tables' people to P.
            sql = "SELECT IFNULL(COUNT(*),0) C,IFNULL(SUM(HisOrderZhuoTai.ZTPeopleNum),0) P FROM HisOrderZhuoTai with(nolock) join HisOrderInfo with(nolock) ON HisOrderZhuoTai.OrderID = HisOrderInfo.UID WHERE HisOrderInfo.JieSuanTime BETWEEN '" + beginStr + "' AND '" + endStr + "'";      // 已经结算账单数及人数
            tmpTable = DataManager.Instance.ExecuteQuery(cmd, sql,null);
            yjzCount = int.Parse(tmpTable.Rows[0]["C"].ToString());
            yjrCount = int.Parse(tmpTable.Rows[0]["P"].ToString());

            // Same count and people sum for open dine-in orders, excluding sources 1 and 404.
            sql = "SELECT IFNULL(COUNT(*),0) C,IFNULL(SUM(ZTPeopleNum),0) P FROM OrderZhuoTai with(nolock) join OrderInfo with(nolock) on OrderZhuoTai.OrderID = OrderInfo.UID where OrderInfo.IsWaiMai = 0 and OrderInfo.Source<>1 and OrderInfo.Source<>404"; // 在开账单数及人数

            tmpTable = DataManager.Instance.ExecuteQuery(cmd, sql,null);
            zzCount = int.Parse(tmpTable.Rows[0]["C"].ToString());
            zzPeople = int.Parse(tmpTable.Rows[0]["P"].ToString());

            // For example, 3 open table rows and 7 settled ones give 10 tables, and the people
            // totals add the same way.
            ktzCount = zzCount + yjzCount;  // 开台张数=在开账单数+已结算账单数
            ktPeople = zzPeople + yjrCount; // 开台人数=在开账单+已结算账单

            // The projected total adds the settled original amount to the open amount; for example
            // 1000 settled plus 250 open gives 1250.
            zyMoney = yysrMoney + noPayMoney;
            // Sums reversal amounts from three sources: open orders' records with no time filter,
            // history records of orders settled in the interval, and history records whose order
            // is open again. The inner join to SysGroupUser counts only records whose AddUser
            // matches a user row.
            sql = "SELECT IFNULL(SUM (FanJieSuanMoney),0) FanJieSuanMoney " +
                    " from ( " +
                        "SELECT IFNULL(SUM (OrderFanJieSuan.FanJieSuanMoney),0) FanJieSuanMoney " +
                        "FROM OrderFanJieSuan with(nolock), OrderInfo with(nolock), SysGroupUser with(nolock) " +
                        "WHERE OrderInfo.UID = OrderFanJieSuan.OrderID AND OrderFanJieSuan.AddUser = SysGroupUser.UID " +
                        "UNION ALL " +
                        "SELECT IFNULL(SUM (HisOrderFanJieSuan.FanJieSuanMoney),0) FanJieSuanMoney " +
                        "FROM HisOrderFanJieSuan with(nolock), HisOrderInfo with(nolock), SysGroupUser with(nolock) " +
                        "WHERE HisOrderInfo.UID = HisOrderFanJieSuan.OrderID AND HisOrderFanJieSuan.AddUser = SysGroupUser.UID AND HisOrderInfo.JieSuanTime BETWEEN '" +
                    beginStr + "' AND '" + endStr + "' " +
                        "UNION ALL " +
                        "SELECT IFNULL(SUM (HisOrderFanJieSuan.FanJieSuanMoney),0) FanJieSuanMoney " +
                        "FROM HisOrderFanJieSuan with(nolock), OrderInfo with(nolock), SysGroupUser with(nolock) " +
                        "WHERE OrderInfo.UID = HisOrderFanJieSuan.OrderID AND HisOrderFanJieSuan.AddUser = SysGroupUser.UID) t";

            tmpTable = DataManager.Instance.ExecuteQuery(cmd, sql, null);      // 反结算金额
            fjsMoney = decimal.Parse(tmpTable.Rows[0]["FanJieSuanMoney"].ToString());     // 计算余额

            // Each local total is copied into one column of a single-row table, so the JSON holds
            // one object with 14 fields.
            DataTable publicDT = new DataTable();
            DataColumn dc;

            dc = new DataColumn("YWCYYE", Type.GetType("System.Decimal"));
            publicDT.Columns.Add(dc);
            dc = new DataColumn("YMHZK", Type.GetType("System.Decimal"));
            publicDT.Columns.Add(dc);
            dc = new DataColumn("SSE", Type.GetType("System.Decimal"));
            publicDT.Columns.Add(dc);
            dc = new DataColumn("TDJE", Type.GetType("System.Decimal"));
            publicDT.Columns.Add(dc);
            dc = new DataColumn("ZDJE", Type.GetType("System.Decimal"));
            publicDT.Columns.Add(dc);
            dc = new DataColumn("WFZDJE", Type.GetType("System.Decimal"));
            publicDT.Columns.Add(dc);
            dc = new DataColumn("YJSXFZ", Type.GetType("System.Int32"));
            publicDT.Columns.Add(dc);
            dc = new DataColumn("YJSXFR", Type.GetType("System.Int32"));
            publicDT.Columns.Add(dc);
            dc = new DataColumn("ZZXFZ", Type.GetType("System.Int32"));
            publicDT.Columns.Add(dc);
            dc = new DataColumn("ZZXFR", Type.GetType("System.Int32"));
            publicDT.Columns.Add(dc);
            dc = new DataColumn("KTZ", Type.GetType("System.Int32"));
            publicDT.Columns.Add(dc);
            dc = new DataColumn("KTR", Type.GetType("System.Int32"));
            publicDT.Columns.Add(dc);
            dc = new DataColumn("FJSJE", Type.GetType("System.Decimal"));
            publicDT.Columns.Add(dc);
            dc = new DataColumn("ZYYE", Type.GetType("System.Decimal"));
            publicDT.Columns.Add(dc);

            DataRow publicRow = publicDT.NewRow();
            publicRow["YWCYYE"] = yysrMoney;
            publicRow["YMHZK"] = yhmzkMoney;
            publicRow["SSE"] = sysMoney;
            publicRow["TDJE"] = tdMoney;
            publicRow["ZDJE"] = zdMoney;
            publicRow["WFZDJE"] = noPayMoney;
            publicRow["YJSXFZ"] = yjzCount;
            publicRow["YJSXFR"] = yjrCount;
            publicRow["ZZXFZ"] = zzCount;
            publicRow["ZZXFR"] = zzPeople;
            publicRow["KTZ"] = ktzCount;
            publicRow["KTR"] = ktPeople;
            publicRow["FJSJE"] = fjsMoney;
            publicRow["ZYYE"] = zyMoney;
            publicDT.Rows.Add(publicRow);
            
            // The JSON is Base64-encoded, as are all the other Content columns.
            reStr = EncryptorManager.EncodeBase64( SqlLiteHelper.DateTableToJson(publicDT, true));

            return reStr;
        }

        /// <summary>
        /// Returns the shifts added within the interval, each extended with one decimal column per
        /// distinct payment-subject name and a total column. Subject names become column names, so
        /// one that equals an existing HisOrderBanCi column makes Columns.Add throw.
        /// </summary>
        protected string GetBanCiData(IDbCommand cmd, DateTime begin, DateTime end)
        {
            string beginStr = begin.ToString("yyyy-MM-ddTHH:mm:ss");
            string endStr = end.ToString("yyyy-MM-ddTHH:mm:ss");
            string sql = "SELECT * FROM HisOrderBanCi with(nolock) WHERE AddTime BETWEEN '" + beginStr + "' AND '" + endStr + "'";
            DataTable banCiTable = DataManager.Instance.ExecuteQuery(cmd, sql,null);

            sql = "SELECT DISTINCT CWKMName FROM BaseCaiWuKeMu with(nolock)";
            DataTable subjectTable = DataManager.Instance.ExecuteQuery(cmd, sql,null);

            foreach (DataRow row in subjectTable.Rows)
            {
                DataColumn dc = new DataColumn(row["CWKMName"].ToString(), Type.GetType("System.Decimal"));
                banCiTable.Columns.Add(dc);
            }

            DataColumn dc1 = new DataColumn("total", Type.GetType("System.Decimal"));
            banCiTable.Columns.Add(dc1);

            foreach (DataRow row in banCiTable.Rows)
            {
                // One query per shift sums the valid payment rows of that shift's orders, grouped
                // by subject ID and name.
                sql = "SELECT IFNULL(SUM(ShiShouMoney),0) ShiShouMoney, CWKMID, CWKMName FROM HisOrderJieSuan with(nolock) WHERE OrderID IN (SELECT UID FROM HisOrderInfo with(nolock) WHERE BanCiHaoID='" + row["UID"].ToString() + "') AND IsValid = 1 GROUP BY CWKMID,CWKMName";
                DataTable moneyTable = DataManager.Instance.ExecuteQuery(cmd, sql,null);
                decimal total = 0;

                foreach (DataRow subRow in subjectTable.Rows)
                {
                    decimal money = 0;
                    // Each matching row overwrites money but adds to total. With one row per name,
                    // for example cash 300 and card 200, the columns get 300 and 200 and total
                    // becomes 500.
                    foreach (DataRow moRow in moneyTable.Rows)
                    {
                        if (moRow["CWKMName"].ToString().Equals(subRow["CWKMName"].ToString()))
                        {
                            money = decimal.Parse(moRow["ShiShouMoney"].ToString());
                            total += money;
                        }
                    }

                    // Subjects without payments in this shift get 0 rather than DBNull.
                    row[subRow["CWKMName"].ToString()] = money;
                }

                row["total"] = total;
            }

            banCiTable.AcceptChanges();

            // The extended shift table is serialised and Base64-encoded like the other summary
            // parts.
            return EncryptorManager.EncodeBase64( SqlLiteHelper.DateTableToJson(banCiTable, true));
        }

        /// <summary>
        /// Maps a timestamp's time of day to the name of the first enabled meal period, in SeqID
        /// order, that contains it. It queries BaseCanBie on every call, once per row of the
        /// callers' tables, and returns 无对应餐别 when no period is enabled or none matches.
        /// </summary>
        protected string GetCBName(IDbCommand cmd, DateTime t)
        {
            DataTable dt = DataManager.Instance.ExecuteQuery(cmd, "SELECT * FROM BaseCanBie with(nolock) WHERE IsEnable = 1 ORDER BY SeqID",null);

            if (dt.Rows.Count <= 0)
            {
                return "无对应餐别";
            }
            long exeTime = t.TimeOfDay.Ticks;
            string cbName = "无对应餐别";

            foreach (DataRow row in dt.Rows)
            {
                TimeSpan startTime;
                TimeSpan endTime;
                // StartTime may arrive as a TimeSpan; otherwise it is cast to DateTime and its
                // time of day is used. A value of any other type throws InvalidCastException.
                if (row["StartTime"] is TimeSpan)
                {
                    startTime = (TimeSpan)row["StartTime"];
                    endTime = (TimeSpan)row["EndTime"];
                }
                else 
                {
                    startTime = ((DateTime)row["StartTime"]).TimeOfDay;
                    endTime = ((DateTime)row["EndTime"]).TimeOfDay;
                }

                // A start later than the end means the period wraps past midnight. With 22:00 to
                // 02:00, a time of 23:00 or 01:00 matches, while 12:00 lies strictly between end
                // and start and is skipped.
                if (startTime.Ticks > endTime.Ticks)
                {
                    if (exeTime < startTime.Ticks && exeTime > endTime.Ticks)
                    {
                        continue;
                    }
                    else
                    {
                        cbName = row["CBName"].ToString();
                        break;
                    }
                }
                else
                {
                    // Periods that do not wrap include both bounds, so with 11:00 to 14:00 both
                    // 11:00 and 14:00 match.
                    if (exeTime >= startTime.Ticks && exeTime <= endTime.Ticks)
                    {
                        cbName = row["CBName"].ToString();
                        break;
                    }
                }
            }

            return cbName;
        }

        /// <summary>
        /// Lists reversal records from open orders (no time filter), from orders settled in the
        /// interval, and history records whose order is open again. Each row is then extended with
        /// its tables and meal-period name. UNION removes rows that are identical in every column.
        /// </summary>
        protected string GetCurrentFJS(IDbCommand cmd, DateTime begin, DateTime end)
        {
            string beginStr = begin.ToString("yyyy-MM-ddTHH:mm:ss");
            string endStr = end.ToString("yyyy-MM-ddTHH:mm:ss");
            string sql = "SELECT OrderFanJieSuan.OrderID orderid, OrderInfo.OrderCode ordercode, OrderFanJieSuan.AddTime addtime, SysGroupUser.TrueName adduser, OrderFanJieSuan.OrderFanJieSuanDesc fdesc FROM OrderFanJieSuan with(nolock), OrderInfo with(nolock), SysGroupUser with(nolock) WHERE OrderInfo.UID = OrderFanJieSuan.OrderID AND OrderFanJieSuan.AddUser = SysGroupUser.UID " +
                         " UNION SELECT HisOrderFanJieSuan.OrderID orderid,HisOrderInfo.OrderCode ordercode, HisOrderFanJieSuan.AddTime addtime, SysGroupUser.TrueName adduser, HisOrderFanJieSuan.OrderFanJieSuanDesc fdesc FROM HisOrderFanJieSuan with(nolock), HisOrderInfo with(nolock), SysGroupUser with(nolock) WHERE HisOrderInfo.UID = HisOrderFanJieSuan.OrderID AND HisOrderFanJieSuan.AddUser = SysGroupUser.UID AND HisOrderInfo.JieSuanTime BETWEEN '" + beginStr + "' AND '" + endStr +
                         "' UNION SELECT HisOrderFanJieSuan.OrderID orderid,OrderInfo.OrderCode ordercode, HisOrderFanJieSuan.AddTime addtime, SysGroupUser.TrueName adduser, HisOrderFanJieSuan.OrderFanJieSuanDesc fdesc FROM HisOrderFanJieSuan with(nolock), OrderInfo with(nolock), SysGroupUser with(nolock) WHERE OrderInfo.UID = HisOrderFanJieSuan.OrderID AND HisOrderFanJieSuan.AddUser = SysGroupUser.UID";

            DataTable fjsDataTable = DataManager.Instance.ExecuteQuery(cmd, sql,null);

            DataColumn dc = new DataColumn("zhuotais", Type.GetType("System.String"));  // 餐桌名
            fjsDataTable.Columns.Add(dc);
            DataColumn dc2 = new DataColumn("cb", Type.GetType("System.String")); // 餐别
            fjsDataTable.Columns.Add(dc2);

            foreach (DataRow row in fjsDataTable.Rows)
            {
                // Table names are looked up in both the open and the history tables by OrderID;
                // UNION drops a name found in both.
                string sql2 = "SELECT ZhuoTaiName FROM OrderZhuoTai with(nolock) WHERE OrderID = '" + row["orderid"].ToString() + "' UNION SELECT ZhuoTaiName FROM HisOrderZhuoTai with(nolock) WHERE OrderID = '" + row["orderid"].ToString() + "' ";
                DataTable zhuotaiTable = DataManager.Instance.ExecuteQuery(cmd, sql2,null);
                string zhuotai = "";
                foreach (DataRow row2 in zhuotaiTable.Rows)
                {
                    // The first name goes in without a separator and later ones with a comma, so
                    // A1 and A2 give "A1,A2".
                    zhuotai = zhuotai + (zhuotai.Length == 0 ? row2["ZhuoTaiName"] : "," + row2["ZhuoTaiName"]);    // 餐桌名字
                }

                row["zhuotais"] = zhuotai;

                // The meal period is derived from the record's AddTime, not from the order's
                // settlement time.
                row["cb"] = GetCBName(cmd, Convert.ToDateTime(row["addtime"]));    // 获取餐别名
            }

            fjsDataTable.AcceptChanges();

            return EncryptorManager.EncodeBase64( SqlLiteHelper.DateTableToJson(fjsDataTable, true));
        }

        /// <summary>
        /// Lists returned dishes from open orders, excluding sources 1 and 404, and history returns
        /// added within the interval. UNION ALL keeps identical rows. Each row gets its table name
        /// through OrderZhuoTaiID and a meal period from the return time.
        /// </summary>
        protected string GetCurrentTD(IDbCommand cmd, DateTime begin, DateTime end)
        {
            string beginStr = begin.ToString("yyyy-MM-ddTHH:mm:ss");
            string endStr = end.ToString("yyyy-MM-ddTHH:mm:ss");
            string sql = "SELECT A.TuiCaiDesc TuiCaiDesc, A.AddTime TuiCaiTime, A.DishNum TuiCaiNum, D.TrueName TuiCaiRen, A.OrderZhuoTaiID OrderZhuoTaiID, B.AddTime DianCaiTime, B.DishTuiCaiNum DishTuiCaiNum, B.DishPrice DanJia, B.OrderID OrderID, B.DishName DishName, B.WaiterName FuWuYuan, C.OrderCode OrderCode FROM OrderTuiCaiDish AS A with(nolock), OrderZhuoTaiDish AS B with(nolock),OrderInfo AS C with(nolock),SysGroupUser AS D with(nolock) WHERE A.OrderZhuoTaiDishID = B.UID AND A.OrderID = C.UID AND A.AddUser = D.UID and C.Source<>1 and C.Source<>404 UNION ALL SELECT A.TuiCaiDesc TuiCaiDesc, A.AddTime TuiCaiTime, A.DishNum TuiCaiNum, D.TrueName TuiCaiRen, A.OrderZhuoTaiID OrderZhuoTaiID, B.AddTime DianCaiTime, B.DishTuiCaiNum DishTuiCaiNum, B.DishPrice DanJia, B.OrderID OrderID, B.DishName DishName, B.WaiterName FuWuYuan, C.OrderCode OrderCode FROM HisOrderTuiCaiDish AS A with(nolock), HisOrderZhuoTaiDish AS B with(nolock),HisOrderInfo AS C with(nolock),SysGroupUser AS D with(nolock) WHERE A.OrderZhuoTaiDishID = B.UID AND A.OrderID = C.UID AND A.AddUser = D.UID AND A.AddTime BETWEEN '" + beginStr + "' AND '" + endStr + "'";

            DataTable tdDataTable = DataManager.Instance.ExecuteQuery(cmd, sql,null);

            DataColumn dc = new DataColumn("zhuotais", Type.GetType("System.String"));  // 餐桌名
            tdDataTable.Columns.Add(dc);
            DataColumn dc2 = new DataColumn("cb", Type.GetType("System.String")); // 餐别
            tdDataTable.Columns.Add(dc2);

            foreach (DataRow row in tdDataTable.Rows)
            {
                // A missing OrderZhuoTaiID comes back as DBNull, whose ToString is empty, so the
                // lookup matches no table and the name stays empty.
                string sql2 = "SELECT ZhuoTaiName FROM OrderZhuoTai with(nolock) WHERE UID = '" + row["OrderZhuoTaiID"]?.ToString() + "' UNION SELECT ZhuoTaiName FROM HisOrderZhuoTai with(nolock) WHERE UID = '" + row["OrderZhuoTaiID"]?.ToString() + "'";
                DataTable zhuotaiTable = DataManager.Instance.ExecuteQuery(cmd, sql2,null);
                string zhuotai = "";
                foreach (DataRow row2 in zhuotaiTable.Rows)
                {
                    zhuotai = zhuotai + (zhuotai.Length == 0 ? row2["ZhuoTaiName"] : "," + row2["ZhuoTaiName"]);    // 餐桌名字
                }

                row["zhuotais"] = zhuotai;

                // Meal period of the return, by the time of day of TuiCaiTime.
                row["cb"] = GetCBName(cmd, Convert.ToDateTime(row["TuiCaiTime"]));    // 获取餐别名
            }

            tdDataTable.AcceptChanges();

            return EncryptorManager.EncodeBase64( SqlLiteHelper.DateTableToJson(tdDataTable, true));
        }

        /// <summary>
        /// Same shape as GetCurrentTD but for gifted dishes, with cost price and quantities; here
        /// the two halves are joined with UNION, so identical rows collapse.
        /// </summary>
        protected string GetCurrentZS(IDbCommand cmd, DateTime begin, DateTime end)
        {
            string beginStr = begin.ToString("yyyy-MM-ddTHH:mm:ss");
            string endStr = end.ToString("yyyy-MM-ddTHH:mm:ss");

            // Open-order gifts are not time-filtered; history gifts must have AddTime within the
            // interval.
            string sql = "SELECT A.ZengSongDesc ZengSongDesc, D.TrueName ZengSongRen, A.AddTime ZengSongTime, A.DishNum ZengSongNum,  A.OrderZhuoTaiID OrderZhuoTaiID, B.DishName DishName, B.DishNum DishDianDanNum, B.DishZengSongNum DishZengSongNum, B.DishTuiCaiNum DishTuiCaiNum, B.DishPrice DanJia, B.DishCostMoney ChengBenJia, B.OrderID OrderID,C.OrderCode OrderCode FROM OrderZengSongDish AS A with(nolock), OrderZhuoTaiDish AS B with(nolock),OrderInfo AS C with(nolock),SysGroupUser AS D with(nolock) WHERE A.OrderZhuoTaiDishID = B.UID AND A.OrderID = C.UID AND A.AddUser = D.UID AND C.Source<>1 and C.Source<>404 UNION SELECT A.ZengSongDesc ZengSongDesc, D.TrueName ZengSongRen, A.AddTime ZengSongTime, A.DishNum ZengSongNum,  A.OrderZhuoTaiID OrderZhuoTaiID, B.DishName DishName, B.DishNum DishDianDanNum, B.DishZengSongNum DishZengSongNum, B.DishTuiCaiNum DishTuiCaiNum, B.DishPrice DanJia, B.DishCostMoney ChengBenJia, B.OrderID OrderID,C.OrderCode OrderCode FROM HisOrderZengSongDish AS A with(nolock), HisOrderZhuoTaiDish AS B with(nolock),HisOrderInfo AS C with(nolock),SysGroupUser AS D with(nolock) WHERE A.OrderZhuoTaiDishID = B.UID AND A.OrderID = C.UID AND A.AddUser = D.UID AND A.AddTime BETWEEN '" + beginStr + "' AND '" + endStr + "'";

            DataTable zsDataTable = DataManager.Instance.ExecuteQuery(cmd, sql,null);

            DataColumn dc = new DataColumn("zhuotais", Type.GetType("System.String"));  // 餐桌名
            zsDataTable.Columns.Add(dc);
            DataColumn dc2 = new DataColumn("cb", Type.GetType("System.String")); // 餐别
            zsDataTable.Columns.Add(dc2);

            foreach (DataRow row in zsDataTable.Rows)
            {
                string sql2 = "SELECT ZhuoTaiName FROM OrderZhuoTai with(nolock) WHERE UID = '" + row["OrderZhuoTaiID"]?.ToString() + "' UNION SELECT ZhuoTaiName FROM HisOrderZhuoTai with(nolock) WHERE UID = '" + row["OrderZhuoTaiID"]?.ToString() + "'";
                DataTable zhuotaiTable = DataManager.Instance.ExecuteQuery(cmd, sql2,null);
                string zhuotai = "";
                foreach (DataRow row2 in zhuotaiTable.Rows)
                {
                    zhuotai = zhuotai + (zhuotai.Length == 0 ? row2["ZhuoTaiName"] : "," + row2["ZhuoTaiName"]);    // 餐桌名字
                }

                row["zhuotais"] = zhuotai;

                // Meal period of the gift, by the time of day of ZengSongTime.
                row["cb"] = GetCBName(cmd, Convert.ToDateTime(row["ZengSongTime"]));    // 获取餐别名
            }

            zsDataTable.AcceptChanges();

            return EncryptorManager.EncodeBase64( SqlLiteHelper.DateTableToJson(zsDataTable, true));
        }

        /// <summary>
        /// Returns Base64 JSON holding the paid listing and, when IsUploadOrderDetail is "1", the
        /// per-order details. The query text is run only if global_paidTable is still null, which
        /// does not happen after GetCurrentYYGK in GenerateDQYYTable.
        /// </summary>
        private String GetPaidData(IDbCommand cmd, DateTime begin, DateTime end)
        {
            string beginStr = begin.ToString("yyyy-MM-ddTHH:mm:ss");
            string endStr = end.ToString("yyyy-MM-ddTHH:mm:ss");
            string sql = "";
            if (DataManager.UsingSqlServer)
            {
                sql = "select * from (select hoi.UID,hoi.OrderCode,t.ZhuoTaiName,hoi.AddTime,t.ZTPeopleNum,hoi.OrderShiJiMoney,t1.ZengSongPrice,hoi.OrderZheKouMoney,hoi.OrderMoLingMoney,hoi.OrderYouMianMoney ,hoi.AddName as JieSuanUserName,hoi.IsWaiMai,hojs.CWKMNames,hojs.CWKMMoneys  from HisOrderInfo hoi with(nolock) join (select sum(ZTPeopleNum) as ZTPeopleNum, OrderID,dbo.MergeHisOrderZhuoTaiZhuoTai(OrderID) AS ZhuoTaiName from HisOrderZhuoTai t with(nolock) group by t.OrderID) t on hoi.UID =  t.OrderID left join (SELECT IFNULL(SUM(DishPrice * DishZengSongNum),0) ZengSongPrice ,OrderID FROM HisOrderZhuoTaiDish with(nolock) group by OrderID)t1 on hoi.UID =  t1.OrderID  join (select dbo.MergeHisOrderJieSuanCWKMNames(OrderID) AS CWKMNames , dbo.MergeHisOrderJieSuanCWKMMoneys(OrderID) AS CWKMMoneys ,  hojs.OrderID from (select OrderID,CWKMName,sum(ShiShouMoney)as ShiShouMoney from HisOrderJieSuan with(nolock) group by OrderID ,CWKMName) hojs group by OrderID )  hojs on hojs.OrderID = t.OrderID  where hoi.JieSuanTime BETWEEN '" + beginStr + "' AND '" + endStr + "'"
                      + " union all select '' as UID,'合计' as OrderCode ,''as ZhuoTaiName,'1900-01-01 00:00:00' as AddTime ,sum(t.ZTPeopleNum) as ZTPeopleNum,sum(t.OrderShiJiMoney) as OrderShiJiMoney,sum(t.ZengSongPrice) as ZengSongPrice,sum(t.OrderZheKouMoney) as OrderZheKouMoney,sum(t.OrderMoLingMoney) as OrderMoLingMoney,sum(t.OrderYouMianMoney) as OrderYouMianMoney,'' as JieSuanUserName,0 as IsWaiMai,'' as CWKMNames,'' as CWKMMoneys from (select hoi.UID,hoi.OrderCode,t.ZhuoTaiName,hoi.AddTime,t.ZTPeopleNum,hoi.OrderShiJiMoney,t1.ZengSongPrice,hoi.OrderZheKouMoney,hoi.OrderMoLingMoney,hoi.OrderYouMianMoney ,hoi.AddName as JieSuanUserName,hojs.CWKMNames,hojs.CWKMMoneys  from HisOrderInfo hoi with(nolock)  join (select sum(ZTPeopleNum) as ZTPeopleNum, OrderID,dbo.MergeHisOrderZhuoTaiZhuoTai(OrderID) AS ZhuoTaiName from HisOrderZhuoTai t with(nolock) group by t.OrderID) t on hoi.UID =  t.OrderID left join (SELECT IFNULL(SUM(DishPrice * DishZengSongNum),0) ZengSongPrice ,OrderID FROM HisOrderZhuoTaiDish with(nolock) group by OrderID)t1 on hoi.UID =  t1.OrderID  join (select dbo.MergeHisOrderJieSuanCWKMNames(OrderID) AS CWKMNames , dbo.MergeHisOrderJieSuanCWKMMoneys(OrderID) AS CWKMMoneys ,  hojs.OrderID from (select OrderID,CWKMName,sum(ShiShouMoney)as ShiShouMoney from HisOrderJieSuan with(nolock) group by OrderID ,CWKMName) hojs group by OrderID)  hojs on hojs.OrderID = t.OrderID  where hoi.JieSuanTime BETWEEN '" + beginStr + "' AND '" + endStr + "') t) f order by f.AddTime desc";
            }
            else
            {
                sql = "with tmp as (select hoi.UID,hoi.OrderCode,t.ZhuoTaiName,hoi.AddTime,t.ZTPeopleNum,hoi.OrderShiJiMoney,t1.ZengSongPrice,hoi.OrderZheKouMoney,hoi.OrderMoLingMoney,hoi.OrderYouMianMoney ,hoi.AddName as JieSuanUserName,hoi.IsWaiMai,hojs.CWKMNames,hojs.CWKMMoneys  from HisOrderInfo hoi with(nolock)  join (select sum(ZTPeopleNum) as ZTPeopleNum, OrderID,group_concat( ZhuoTaiName , '、' ) AS ZhuoTaiName from HisOrderZhuoTai t with(nolock) group by t.OrderID) t on hoi.UID =  t.OrderID left join (SELECT IFNULL(SUM(DishPrice * DishZengSongNum),0) ZengSongPrice ,OrderID FROM HisOrderZhuoTaiDish with(nolock) group by OrderID)t1 on hoi.UID =  t1.OrderID  join (select group_concat( CWKMName , '@@' ) AS CWKMNames , group_concat( ShiShouMoney , '@@' ) AS CWKMMoneys ,  hojs.OrderID from (select OrderID,CWKMName,sum(ShiShouMoney)as ShiShouMoney from HisOrderJieSuan with(nolock) where IsValid=1  group by OrderID ,CWKMName) hojs group by hojs.orderid ) hojs on hojs.OrderID = t.OrderID  where hoi.JieSuanTime BETWEEN '" + beginStr + "' AND '" + endStr + "' ) select * from (select * from tmp union all select '' as UID,'合计' as OrderCode ,''as ZhuoTaiName,'1900-01-01 00:00:00' as AddTime ,sum(t.ZTPeopleNum) as ZTPeopleNum,sum(t.OrderShiJiMoney) as OrderShiJiMoney,sum(t.ZengSongPrice) as ZengSongPrice,sum(t.OrderZheKouMoney) as OrderZheKouMoney,sum(t.OrderMoLingMoney) as OrderMoLingMoney,sum(t.OrderYouMianMoney) as OrderYouMianMoney,'' as JieSuanUserName,0 as IsWaiMai,'' as CWKMNames,'' as CWKMMoneys from tmp t) f order by f.AddTime desc";
            }
            if (global_paidTable == null)
            {
                global_paidTable = DataManager.Instance.ExecuteQuery(cmd, sql, null);
            }

            // Recomputes the same takeaway UID list as GetCurrentYYGK, from the same table.
            repeatOrderIds = "";
            if (global_paidTable.Rows.Count > 0)
            {
                for (int i = 0; i < global_paidTable.Rows.Count; i++)
                {
                    if (global_paidTable.Rows[i]["IsWaiMai"].ToString().Equals("1"))
                    {
                        string orderId = global_paidTable.Rows[i]["UID"].ToString();
                        repeatOrderIds += ",'" + orderId + "'";
                    }
                }
            }
            if (repeatOrderIds.Length > 0)
            {
                repeatOrderIds = repeatOrderIds.Substring(1);
            }
            else
            {
                repeatOrderIds = "''";
            }
            string tableStructSQL = "select UID,CBName,StartTime,EndTime from BaseCanBie with(nolock) where IsEnable = 1 order by SeqID";
            // Enabled meal periods in SeqID order; GenerateOrderSummarySQL uses the first one for
            // the business-date cutoff and all of them for period names.
            List<Data.BaseCanBie> cbList =(List<BaseCanBie>) EntityTool.ToEntityList<Data.BaseCanBie>( DataManager.Instance.ExecuteQuery(cmd, tableStructSQL,null));
            Dictionary<string, Object> DataEntity = new Dictionary<string, Object>();
            DataEntity["PaidData"] = SqlLiteHelper.DateTableToJson(global_paidTable, true);
            // The detail list is built only when the system config is "1"; otherwise an empty list
            // is serialised in its place.
            DataEntity["PaidDataDetails"] = Settings.GetSystemConfig("IsUploadOrderDetail", "0").Equals("1") ?  GenerateTurnoverDetail(global_paidTable, cbList, "1") : new List<Dictionary<string, Object>>();
            return EncryptorManager.EncodeBase64(JsonTool.Serialize(DataEntity) );
        }
        /// <summary>
        /// Returns Base64 JSON with the open-order listing, a per-table view with floor names and
        /// dish totals, the dish lines of open orders and, optionally, per-order details. The
        /// listing query runs only if global_unPaidTable is null.
        /// </summary>
        private string GetUnpaidData(IDbCommand cmd)
        {
            string sql = "";
            if (DataManager.UsingSqlServer)
            {
                sql = "select * from (select oi.UID, oi.OrderCode,t.ZhuoTaiName,oi.AddTime,t.ZTPeopleNum ,IFNULL(t1.ZengSongPrice,0) ZengSongPrice,oi.OrderYuanShiMoney from OrderInfo oi with(nolock)  join (select sum(ZTPeopleNum) as ZTPeopleNum, OrderID,dbo.MergeOrderZhuoTaiZhuoTaiWithComma(OrderID) as ZhuoTaiName  from OrderZhuoTai t with(nolock) group by t.OrderID) t on oi.UID =  t.OrderID left join (SELECT IFNULL(SUM(DishPrice * DishZengSongNum),0) ZengSongPrice ,OrderID FROM OrderZhuoTaiDish with(nolock) group by OrderID)t1 on oi.UID = t1.OrderID  WHERE oi.IsWaiMai = 0 and oi.Source <> 1 and oi.Source <> 404 union all select '合计' as UID ,'合计' as OrderCode,'' as ZhuoTaiName ,'1900-01-01 00:00:00' as AddTime ,IFNULL(sum(tmp.ZTPeopleNum),0) as ZTPeopleNum,IFNULL(sum(tmp.ZengSongPrice),0) as ZengSongPrice,IFNULL(sum(tmp.OrderYuanShiMoney),0) as OrderYuanShiMoney from (select oi.UID, oi.OrderCode,t.ZhuoTaiName,oi.AddTime,t.ZTPeopleNum ,t1.ZengSongPrice,oi.OrderYuanShiMoney from OrderInfo oi with(nolock)  join (select sum(ZTPeopleNum) as ZTPeopleNum, OrderID,dbo.MergeOrderZhuoTaiZhuoTaiWithComma(OrderID) as ZhuoTaiName  from OrderZhuoTai t group by t.OrderID) t on oi.UID =  t.OrderID left join (SELECT IFNULL(SUM(DishPrice * DishZengSongNum),0) ZengSongPrice ,OrderID FROM OrderZhuoTaiDish with(nolock) group by OrderID)t1 on oi.UID = t1.OrderID  WHERE oi.IsWaiMai = 0 and oi.Source <> 1 and oi.Source <> 404) tmp) f order by f.AddTime desc";
            }
            else
            {
                sql = "with tmp as (select oi.UID, oi.OrderCode,t.ZhuoTaiName,oi.AddTime,t.ZTPeopleNum ,IFNULL(t1.ZengSongPrice,0) ZengSongPrice,oi.OrderYuanShiMoney from OrderInfo oi join (select sum(ZTPeopleNum) as ZTPeopleNum, OrderID,group_concat(ZhuoTaiName,'、') as ZhuoTaiName  from OrderZhuoTai t with(nolock) group by t.OrderID) t on oi.UID =  t.OrderID left join (SELECT IFNULL(SUM(DishPrice * DishZengSongNum),0) ZengSongPrice ,OrderID FROM OrderZhuoTaiDish with(nolock) group by OrderID)t1 on oi.UID = t1.OrderID  WHERE oi.IsWaiMai = 0 and oi.Source <> 1 and oi.Source <> 404) select * from (select * from tmp union all select '' as UID ,'合计' as OrderCode,'' as ZhuoTaiName ,'1900-01-01 00:00:00' as AddTime ,sum(tmp.ZTPeopleNum) as ZTPeopleNum,sum(tmp.ZengSongPrice) as ZengSongPrice,sum(tmp.OrderYuanShiMoney) as OrderYuanShiMoney from tmp) f order by f.AddTime desc";
            }
            if (global_unPaidTable == null)
            {
                global_unPaidTable = DataManager.Instance.ExecuteQuery(cmd, sql, null);
            }

            string tableStructSQL = "select UID,CBName,StartTime,EndTime from BaseCanBie with(nolock) where IsEnable = 1 order by SeqID";
            List<Data.BaseCanBie> cbList = EntityTool.ToEntityList<Data.BaseCanBie>(DataManager.Instance.ExecuteQuery(cmd,tableStructSQL,null));
            // Takes table rows with a real ZhuoTaiID (not empty and not '0') and left-joins floor
            // names and summed dish totals, so a table without dishes shows 0.
            string zhuotaiSQL = "SELECT t.OrderID,t.UID as OrderZhuoTaiID,t.ZhuoTaiID,t.ZhuoTaiName,t.ZTPeopleNum,t.AddTime,tmlc.UID as TMLCID,tmlc.TMLCName,IFNULL(tmp.DishPaidMoney,0) as DishPaidMoney FROM OrderZhuoTai t with(nolock)  LEFT JOIN BaseZhuoTai bt with(nolock) on t.ZhuoTaiID = bt.UID left join BaseTingMianLouCeng tmlc with(nolock) on bt.TMLCID = tmlc.UID join OrderInfo with(nolock) on OrderInfo.UID = t.OrderID  "
                + " left join (select OrderZhuoTaiID,sum(d.DishTotalMoney) as DishPaidMoney from OrderZhuoTaiDish d with(nolock) GROUP BY OrderZhuoTaiID) tmp on t.UID = tmp.OrderZhuoTaiID where t.ZhuoTaiID<>'' and t.ZhuoTaiID <> '0' and OrderInfo.Source<>1 and OrderInfo.Source<>404;";
            // Dish lines of every open order except sources 1 and 404, uploaded as
            // UnpaidDataForPhoneDetails.
            string zhuotaiDetails = "select t.OrderZhuoTaiID,t.DishName,t.UnitName,t.DishNum,t.DishZengSongNum,t.DishPrice,t.DishTotalMoney from OrderZhuoTaiDish t with(nolock) join OrderInfo with(nolock) on t.OrderId = OrderInfo.UID where OrderInfo.Source<>1 and OrderInfo.Source<>404";
            Dictionary<string, Object> DataEntity = new Dictionary<string, Object>();
            DataEntity["UnpaidData"] = SqlLiteHelper.DateTableToJson(global_unPaidTable, true);
            DataEntity["UnpaidDataForPhone"] = SqlLiteHelper.DateTableToJson(DataManager.Instance.ExecuteQuery(cmd, zhuotaiSQL, null), true);
            // hasPaid "0" makes the detail SQL read the open-order tables instead of the history
            // tables.
            DataEntity["UnpaidDataDetails"] = Settings.GetSystemConfig("IsUploadOrderDetail", "0").Equals("1") ? GenerateTurnoverDetail(global_unPaidTable, cbList, "0") : new List<Dictionary<string, Object>>();
            DataEntity["UnpaidDataForPhoneDetails"] = SqlLiteHelper.DateTableToJson(DataManager.Instance.ExecuteQuery(cmd, zhuotaiDetails, null), true);
            return EncryptorManager.EncodeBase64(JsonTool.Serialize(DataEntity));
        }

        /// <summary>
        /// 生成账单概要json
        /// </summary>
        /// <param name="orderInfo"></param>
        /// <returns></returns>
        private List<Dictionary<string, Object>> GenerateTurnoverDetail(DataTable orderInfo, List<BaseCanBie> cbs, string hasPaid)
        {
            // Builds three batches with one statement per order, runs each batch as a DataSet, and
            // pairs the i-th result table of each batch with the i-th order. It relies on every
            // statement producing exactly one result set, in order.
            List<string> orderIDs = new List<string>();
            string sqls_1 = "";
            string sqls_2 = "";
            string sqls_3 = "";
            for (int i = 0; i < orderInfo.Rows.Count; i++)
            {
                string orderId = orderInfo.Rows[i]["UID"].ToString();
                // Rows with an empty UID, such as the SQLite total row, are skipped. Any other
                // UID, including 合计, is treated as an order.
                if (!orderId.Equals(""))
                {
                    orderIDs.Add(orderId);
                    sqls_1 += GenerateOrderSummarySQL(orderId, cbs, hasPaid);
                    sqls_2 += GenerateOrderDishesSQL(orderId, hasPaid);
                    sqls_3 += GenerateOrderDetailsSQL(orderId, hasPaid);
                }
            }

            // The three strings grow together, so they are empty only together. For example, a
            // listing holding only its total row returns an empty list without any query.
            if (string.IsNullOrWhiteSpace(sqls_1) || string.IsNullOrWhiteSpace(sqls_2) || string.IsNullOrWhiteSpace(sqls_3))
            {
                return new List<Dictionary<string, Object>>();
            }

            // These batches run through GetDataSet, not through a command the caller passed in.
            DataSet summaryData = DataManager.Instance.GetDataSet( sqls_1);
            DataSet dishesData = DataManager.Instance.GetDataSet(sqls_2);
            DataSet detailsData = DataManager.Instance.GetDataSet(sqls_3);

            List<Dictionary<string, Object>> ret = new List<Dictionary<string, Object>>();
            for (int i = 0; i < orderIDs.Count; i++)
            {
                Dictionary<string, Object> details = new Dictionary<string, Object>();
                // Table i of each DataSet comes from the i-th appended statement, which belongs to
                // orderIDs[i].
                details.Add("OrderSummary", SqlLiteHelper.DateTableToJson(summaryData.Tables[i],true));
                details.Add("OrderDishes", SqlLiteHelper.DateTableToJson(dishesData.Tables[i],true));
                details.Add("OrderDetails", SqlLiteHelper.DateTableToJson(detailsData.Tables[i], true));
                details.Add("OrderID", orderIDs[i]);
                ret.Add(details);
            }
            return ret;
        }

        /// <summary>
        /// Builds one SELECT ending in a semicolon that returns one summary row for an order. It
        /// reads OrderInfo, or the history tables when hasPaid is "1", in the SQL Server or SQLite
        /// dialect. cbs.First() throws InvalidOperationException when no meal period is enabled.
        /// </summary>
        private string GenerateOrderSummarySQL(string orderID, List<BaseCanBie> cbs, string hasPaid)
        {
            string sql = "";
            if (DataManager.UsingSqlServer)
            {
                if (hasPaid.Equals("1"))
                {
                    // KaiDanDate is the business date: settlement before the first period's start
                    // counts for the previous day. With a start of 06:00, a bill settled at 02:30
                    // gets the prior date. Styles 108 and 120 give hh:mm:ss and yyyy-mm-dd
                    // hh:mi:ss, and VARCHAR(10) keeps only the date.
                    sql += "SELECT HisOrderInfo.UID OrderID, HisOrderInfo.OrderCode OrderCode, HisOrderInfo.TotalPeopleNum PeopleCount, CONVERT(VARCHAR(20), HisOrderInfo.AddTime, 120) KaiDanTime, CASE WHEN CONVERT(VARCHAR(8), HisOrderInfo.JieSuanTime, 108) >= '" + ((BaseCanBie)cbs.First()).StartTime.ToString("hh\\:mm\\:ss") + "' THEN CONVERT(VARCHAR(10), HisOrderInfo.JieSuanTime, 120) ELSE CONVERT(VARCHAR(10), DATEADD(day, -1, HisOrderInfo.JieSuanTime), 120) END KaiDanDate, CASE ";
                }
                else
                {
                    sql += "SELECT OrderInfo.UID OrderID, OrderInfo.OrderCode OrderCode, OrderInfo.TotalPeopleNum PeopleCount, CONVERT(VARCHAR(20), OrderInfo.AddTime, 120) KaiDanTime, CASE WHEN CONVERT(VARCHAR(8), OrderInfo.JieSuanTime, 108) >= '" + ((BaseCanBie)cbs.First()).StartTime.ToString("hh\\:mm\\:ss") + "' THEN CONVERT(VARCHAR(10), OrderInfo.JieSuanTime, 120) ELSE CONVERT(VARCHAR(10), DATEADD(day, -1, OrderInfo.JieSuanTime), 120) END KaiDanDate, CASE ";
                }

                // One WHEN per period, in SeqID order; the first matching WHEN decides the name.
                foreach (BaseCanBie item in cbs)
                {
                    if (item.StartTime <= item.EndTime)
                    {
                        if (hasPaid.Equals("1"))
                        {
                            // A non-wrapping period matches on AddTime between start and end with
                            // AND, both bounds included.
                            sql += "WHEN CONVERT(VARCHAR(8), HisOrderInfo.AddTime, 108) >= '" + item.StartTime.ToString("hh\\:mm\\:ss") + "' AND CONVERT(VARCHAR(8), HisOrderInfo.AddTime, 108) <= '" + item.EndTime.ToString("hh\\:mm\\:ss") + "' THEN '" + item.CBName + "' ";
                        }
                        else
                        {
                            sql += "WHEN CONVERT(VARCHAR(8), OrderInfo.AddTime, 108) >= '" + item.StartTime.ToString("hh\\:mm\\:ss") + "' AND CONVERT(VARCHAR(8), OrderInfo.AddTime, 108) <= '" + item.EndTime.ToString("hh\\:mm\\:ss") + "' THEN '" + item.CBName + "' ";
                        }
                    }
                    else
                    {
                        if (hasPaid.Equals("1"))
                        {
                            // A period that wraps midnight matches with OR, so for 22:00 to 02:00
                            // both 23:30 and 01:00 match.
                            sql += "WHEN CONVERT(VARCHAR(8), HisOrderInfo.AddTime, 108) >= '" + item.StartTime.ToString("hh\\:mm\\:ss") + "' OR CONVERT(VARCHAR(8), HisOrderInfo.AddTime, 108) <= '" + item.EndTime.ToString("hh\\:mm\\:ss") + "' THEN '" + item.CBName + "' ";
                        }
                        else
                        {
                            sql += "WHEN CONVERT(VARCHAR(8), OrderInfo.AddTime, 108) >= '" + item.StartTime.ToString("hh\\:mm\\:ss") + "' OR CONVERT(VARCHAR(8), OrderInfo.AddTime, 108) <= '" + item.EndTime.ToString("hh\\:mm\\:ss") + "' THEN '" + item.CBName + "' ";
                        }
                    }
                }

                if (hasPaid.Equals("1"))
                {
                    // Empty member fields become 无. JieSuanNum shows FanJieSuanNum + 1, so 0 gives
                    // 1次(无反结算) and 2 gives 3次, and an invoice amount of 0 shows 未开. The inner join
                    // to HisOrderBanCi returns no row for an order whose shift row is missing.
                    sql += "ELSE '无匹配餐别' END CanBie, CASE WHEN IFNULL(HisOrderInfo.MemberID,'') = '' THEN '无' ELSE HisOrderInfo.MemberID END MemberCardID, CASE WHEN IFNULL(HisOrderInfo.MemberName,'') = '' THEN '无' ELSE HisOrderInfo.MemberName END MemberName, CASE WHEN IFNULL(HisOrderInfo.Memo,'') = '' THEN '无' ELSE HisOrderInfo.Memo END MemberID, CASE WHEN HisOrderInfo.FanJieSuanNum = 0 THEN '1次(无反结算)' ELSE CONVERT(VARCHAR(20), HisOrderInfo.FanJieSuanNum + 1) + '次' END JieSuanNum, CONVERT(VARCHAR(20),HisOrderInfo.JieSuanTime,120) JieSuanTime, CASE WHEN HisOrderInfo.FaPiaoMoney = 0 THEN '未开' ELSE CONVERT(VARCHAR(8), HisOrderInfo.FaPiaoMoney) END FaPiao, HisOrderBanCi.BanCiHao BanCiHao, HisOrderInfo.JieSuanUserName User2, (SELECT dbo.MergeHisOrderZhuoTaiZhuoTaiWithComma(HisOrderInfo.UID) FROM HisOrderZhuoTai with(nolock) JOIN HisOrderInfo with(nolock) ON HisOrderInfo.UID = HisOrderZhuoTai.OrderID WHERE HisOrderInfo.UID = '" + orderID + "' GROUP BY HisOrderInfo.UID) ZhuoTai, (SELECT dbo.MergeHisOrderZhuoTaiTMLC(HisOrderZhuoTai.OrderID) FROM HisOrderZhuoTai with(nolock) LEFT JOIN BaseZhuoTai with(nolock) ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID LEFT JOIN BaseTingMianLouCeng with(nolock) ON BaseZhuoTai.TMLCID = BaseTingMianLouCeng.UID WHERE HisOrderZhuoTai.OrderID = '" + orderID + "' group by HisOrderZhuoTai.OrderID) TMLC, IFNULL(HisOrderZheKou.ZKName, '无') ZheKouTemplate FROM HisOrderInfo WITH(NOLOCK) JOIN HisOrderBanCi WITH(NOLOCK) ON HisOrderInfo.BanCiHaoID = HisOrderBanCi.UID LEFT JOIN (SELECT * FROM HisOrderZheKou WITH(NOLOCK) WHERE OrderID = '" + orderID + "' AND BAK2 != '0') HisOrderZheKou ON HisOrderInfo.UID = HisOrderZheKou.OrderID WHERE HisOrderInfo.UID = '" + orderID + "' ;";
                }
                else
                {
                    // Open orders have no shift, so BanCiHao is an empty string and no shift table
                    // is joined.
                    sql += "ELSE '无匹配餐别' END CanBie, CASE WHEN IFNULL(OrderInfo.MemberID,'') = '' THEN '无' ELSE OrderInfo.MemberID END MemberCardID, CASE WHEN IFNULL(OrderInfo.MemberName,'') = '' THEN '无' ELSE OrderInfo.MemberName END MemberName, CASE WHEN IFNULL(OrderInfo.Memo,'') = '' THEN '无' ELSE OrderInfo.Memo END MemberID, CASE WHEN OrderInfo.FanJieSuanNum = 0 THEN '1次(无反结算)' ELSE CONVERT(VARCHAR(20), OrderInfo.FanJieSuanNum + 1) + '次' END JieSuanNum, CONVERT(VARCHAR(20),OrderInfo.JieSuanTime,120) JieSuanTime, CASE WHEN OrderInfo.FaPiaoMoney = 0 THEN '未开' ELSE CONVERT(VARCHAR(8), OrderInfo.FaPiaoMoney) END FaPiao,  '' as BanCiHao, OrderInfo.JieSuanUserName User2, (SELECT dbo.MergeOrderZhuoTaiZhuoTaiWithComma(OrderInfo.UID) FROM OrderZhuoTai with(nolock) JOIN OrderInfo with(nolock) ON OrderInfo.UID = OrderZhuoTai.OrderID WHERE OrderInfo.UID = '" + orderID + "' GROUP BY OrderInfo.UID) ZhuoTai, (SELECT dbo.MergeOrderZhuoTaiTMLC(OrderZhuoTai.OrderID) FROM OrderZhuoTai with(nolock) LEFT JOIN BaseZhuoTai with(nolock) ON OrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID LEFT JOIN BaseTingMianLouCeng with(nolock) ON BaseZhuoTai.TMLCID = BaseTingMianLouCeng.UID WHERE OrderZhuoTai.OrderID = '" + orderID + "' group by OrderZhuoTai.OrderID) TMLC, IFNULL(OrderZheKou.ZKName, '无') ZheKouTemplate FROM OrderInfo WITH(NOLOCK) LEFT JOIN (SELECT * FROM OrderZheKou WITH(NOLOCK) WHERE OrderID = '" + orderID + "' AND BAK2 != '0') OrderZheKou ON OrderInfo.UID = OrderZheKou.OrderID WHERE OrderInfo.UID = '" + orderID + "' ;";
                }
            }
            else
            {
                if (hasPaid.Equals("1"))
                {
                    // SQLite form: time() extracts hh:mm:ss for comparison, and datetime(...,'-1
                    // days') moves the settlement back one day.
                    sql += "SELECT HisOrderInfo.UID OrderID, HisOrderInfo.OrderCode OrderCode, HisOrderInfo.TotalPeopleNum PeopleCount, datetime(HisOrderInfo.AddTime) KaiDanTime, CASE WHEN time(HisOrderInfo.JieSuanTime) >= '" + ((BaseCanBie)cbs.First()).StartTime.ToString("hh\\:mm\\:ss") + "' THEN datetime(HisOrderInfo.JieSuanTime) ELSE datetime(HisOrderInfo.JieSuanTime,'-1 days') END KaiDanDate, CASE ";
                }
                else
                {
                    sql += "SELECT OrderInfo.UID OrderID, OrderInfo.OrderCode OrderCode, OrderInfo.TotalPeopleNum PeopleCount, datetime(OrderInfo.AddTime) KaiDanTime, CASE WHEN time(OrderInfo.JieSuanTime) >= '" + ((BaseCanBie)cbs.First()).StartTime.ToString("hh\\:mm\\:ss") + "' THEN datetime(OrderInfo.JieSuanTime) ELSE datetime(OrderInfo.JieSuanTime,'-1 days') END KaiDanDate, CASE ";
                }

                foreach (BaseCanBie item in cbs)
                {
                    if (item.StartTime <= item.EndTime)
                    {
                        if (hasPaid.Equals("1"))
                        {
                            // Same period test as the SQL Server branch, using time() on AddTime.
                            sql += "WHEN time(HisOrderInfo.AddTime) >= '" + item.StartTime.ToString("hh\\:mm\\:ss") + "' AND time(HisOrderInfo.AddTime) <= '" + item.EndTime.ToString("hh\\:mm\\:ss") + "' THEN '" + item.CBName + "' ";
                        }
                        else
                        {
                            sql += "WHEN time(OrderInfo.AddTime) >= '" + item.StartTime.ToString("hh\\:mm\\:ss") + "' AND time(OrderInfo.AddTime) <= '" + item.EndTime.ToString("hh\\:mm\\:ss") + "' THEN '" + item.CBName + "' ";
                        }
                    }
                    else
                    {
                        if (hasPaid.Equals("1"))
                        {
                            sql += "WHEN time(HisOrderInfo.AddTime) >= '" + item.StartTime.ToString("hh\\:mm\\:ss") + "' OR time(HisOrderInfo.AddTime) <= '" + item.EndTime.ToString("hh\\:mm\\:ss") + "' THEN '" + item.CBName + "' ";
                        }
                        else
                        {
                            sql += "WHEN time(OrderInfo.AddTime) >= '" + item.StartTime.ToString("hh\\:mm\\:ss") + "' OR time(OrderInfo.AddTime) <= '" + item.EndTime.ToString("hh\\:mm\\:ss") + "' THEN '" + item.CBName + "' ";
                        }
                    }
                }

                if (hasPaid.Equals("1"))
                {
                    // SQLite concatenates with || and casts the invoice amount to TEXT. Floor
                    // names fall back to 虚拟厅面 for tables without a floor, and group_concat uses
                    // its default comma separator.
                    sql += "ELSE '无匹配餐别' END CanBie, CASE WHEN IFNULL(HisOrderInfo.MemberID,'') = '' THEN '无' ELSE HisOrderInfo.MemberID END MemberCardID, CASE WHEN IFNULL(HisOrderInfo.MemberName,'') = '' THEN '无' ELSE HisOrderInfo.MemberName END MemberName, CASE WHEN IFNULL(HisOrderInfo.Memo,'') = '' THEN '无' ELSE HisOrderInfo.Memo END MemberID, CASE WHEN HisOrderInfo.FanJieSuanNum = 0 THEN '1次(无反结算)' ELSE (HisOrderInfo.FanJieSuanNum+1)||'次' END JieSuanNum, datetime(HisOrderInfo.JieSuanTime) JieSuanTime, CASE WHEN HisOrderInfo.FaPiaoMoney = 0 THEN '未开' ELSE cast (HisOrderInfo.FaPiaoMoney as TEXT)  END FaPiao, HisOrderBanCi.BanCiHao BanCiHao, HisOrderInfo.JieSuanUserName User2, (SELECT group_concat(ZhuoTaiName) FROM HisOrderZhuoTai with(nolock) JOIN HisOrderInfo with(nolock) ON HisOrderInfo.UID = HisOrderZhuoTai.OrderID WHERE HisOrderInfo.UID = '" + orderID + "' ) ZhuoTai, (SELECT group_concat(DISTINCT IFNULL(BaseTingMianLouCeng.TMLCName,'虚拟厅面')) FROM HisOrderZhuoTai with(nolock) LEFT JOIN BaseZhuoTai with(nolock) ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID LEFT JOIN BaseTingMianLouCeng with(nolock) ON BaseZhuoTai.TMLCID = BaseTingMianLouCeng.UID WHERE HisOrderZhuoTai.OrderID = '" + orderID + "' ) TMLC, IFNULL(HisOrderZheKou.ZKName, '无') ZheKouTemplate FROM HisOrderInfo with(nolock) JOIN HisOrderBanCi with(nolock)  ON HisOrderInfo.BanCiHaoID = HisOrderBanCi.UID LEFT JOIN (SELECT * FROM HisOrderZheKou with(nolock)  WHERE OrderID = '" + orderID + "' AND BAK2 != '0') HisOrderZheKou ON HisOrderInfo.UID = HisOrderZheKou.OrderID WHERE HisOrderInfo.UID = '" + orderID + "' ;";
                }
                else
                {
                    sql += "ELSE '无匹配餐别' END CanBie, CASE WHEN IFNULL(OrderInfo.MemberID,'') = '' THEN '无' ELSE OrderInfo.MemberID END MemberCardID, CASE WHEN IFNULL(OrderInfo.MemberName,'') = '' THEN '无' ELSE OrderInfo.MemberName END MemberName, CASE WHEN IFNULL(OrderInfo.Memo,'') = '' THEN '无' ELSE OrderInfo.Memo END MemberID, CASE WHEN OrderInfo.FanJieSuanNum = 0 THEN '1次(无反结算)' ELSE (OrderInfo.FanJieSuanNum + 1)||'次' END JieSuanNum, datetime(OrderInfo.JieSuanTime) JieSuanTime, CASE WHEN OrderInfo.FaPiaoMoney = 0 THEN '未开' ELSE cast (OrderInfo.FaPiaoMoney as TEXT) END FaPiao,  '' as BanCiHao, OrderInfo.JieSuanUserName User2, (SELECT group_concat(ZhuoTaiName)  FROM OrderZhuoTai with(nolock) JOIN OrderInfo with(nolock) ON OrderInfo.UID = OrderZhuoTai.OrderID WHERE OrderInfo.UID = '" + orderID + "' ) ZhuoTai, (SELECT group_concat(DISTINCT IFNULL(BaseTingMianLouCeng.TMLCName,'虚拟厅面')) FROM OrderZhuoTai with(nolock) LEFT JOIN BaseZhuoTai with(nolock) ON OrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID LEFT JOIN BaseTingMianLouCeng with(nolock) ON BaseZhuoTai.TMLCID = BaseTingMianLouCeng.UID WHERE OrderZhuoTai.OrderID = '" + orderID + "' ) TMLC, IFNULL(OrderZheKou.ZKName, '无') ZheKouTemplate FROM OrderInfo with(nolock) LEFT JOIN (SELECT * FROM OrderZheKou with(nolock) WHERE OrderID = '" + orderID + "' AND BAK2 != '0') OrderZheKou ON OrderInfo.UID = OrderZheKou.OrderID WHERE OrderInfo.UID = '" + orderID + "' ;";
                }
            }

            return sql;
        }

        /// <summary>
        /// Builds a query for one order's dish lines: package components (TYPE 2) plus top-level
        /// dishes (TYPE taken from IsPackage), with a total row appended. Component quantities are
        /// scaled by the parent dish quantity.
        /// </summary>
        private string GenerateOrderDishesSQL(string orderID, string hasPaid)
        {
            string sql_1 = "";
            string sql_2 = "";
            
            if (DataManager.UsingSqlServer)
            {
                if (hasPaid.Equals("1"))
                {
                    sql_1 += "SELECT * " +
                                "FROM " +
                                "(SELECT HisOrderPackageDishDetail.OrderZhuoTaiDishID DishUID, " +
                                "HisOrderPackageDishDetail.DishID PackageDishID,  " +
                                "HisOrderPackageDishDetail.DishName  DishName, " +
                                "HisOrderPackageDishDetail.WaiterName DCR, " +
                                "HisOrderPackageDishDetail.DishNum * HisOrderZhuoTaiDish.DishNum - IFNULL(HisOrderPackageDishDetail.TuiCaiSum, 0) DishNum, " +
                                "HisOrderPackageDishDetail.DishTuiCaiNum * HisOrderZhuoTaiDish.DishNum + IFNULL(HisOrderPackageDishDetail.TuiCaiSum, 0) DishTuiCaiNum, " +
                                "HisOrderPackageDishDetail.DishZengSongNum * HisOrderZhuoTaiDish.DishNum DishZengSongNum, " +
                                "HisOrderPackageDishDetail.DishTotalMoney TotalMoney,  " +
                                "HisOrderPackageDishDetail.DishPaidMoney PaidMoney, 2 TYPE, " +
                                "HisOrderZhuoTaiDish.AddTime AddTime, " +
                                "CONVERT(VARCHAR(20), HisOrderZhuoTaiDish.AddTime, 120) AddTime2 " +
                                "FROM HisOrderPackageDishDetail WITH(NOLOCK) " +
                                "JOIN HisOrderInfo WITH(NOLOCK) ON HisOrderPackageDishDetail.OrderID = HisOrderInfo.UID " +
                                "LEFT JOIN HisOrderZhuoTaiDish WITH(NOLOCK) ON HisOrderPackageDishDetail.OrderZhuoTaiDishID = HisOrderZhuoTaiDish.UID " +
                                "WHERE HisOrderInfo.UID = '" + orderID + "' " +
                                "UNION ALL " +
                                "SELECT HisOrderZhuoTaiDish.UID DishUID, " +
                                " '' PackageDishID, " +
                                "HisOrderZhuoTaiDish.DishName DishName, " +
                                "HisOrderZhuoTaiDish.WaiterName DCR, " +
                                "HisOrderZhuoTaiDish.DishNum DishNum, " +
                                "HisOrderZhuoTaiDish.DishTuiCaiNum DishTuiCaiNum, " +
                                "HisOrderZhuoTaiDish.DishZengSongNum DishZengSongNum, " +
                                "HisOrderZhuoTaiDish.DishTotalMoney TotalMoney, " +
                                "HisOrderZhuoTaiDish.DishPaidMoney PaidMoney, HisOrderZhuoTaiDish.IsPackage TYPE, " +
                                "HisOrderZhuoTaiDish.AddTime AddTime, " +
                                "CONVERT(VARCHAR(20), HisOrderZhuoTaiDish.AddTime, 120) AddTime2 " +
                                "FROM HisOrderInfo WITH(NOLOCK) " +
                                "JOIN HisOrderZhuoTaiDish WITH(NOLOCK)  ON HisOrderInfo.UID = HisOrderZhuoTaiDish.OrderID " +
                                "WHERE HisOrderInfo.UID = '" + orderID + "') S ";
                }
                else
                {
                    sql_1 += "SELECT * " +
                                "FROM " +
                                "(SELECT OrderPackageDishDetail.OrderZhuoTaiDishID DishUID, " +
                                "OrderPackageDishDetail.DishID PackageDishID,  " +
                                "OrderPackageDishDetail.DishName  DishName, " +
                                "OrderPackageDishDetail.WaiterName DCR, " +
                                "OrderPackageDishDetail.DishNum * OrderZhuoTaiDish.DishNum - IFNULL(OrderPackageDishDetail.TuiCaiSum, 0) DishNum, " +
                                "OrderPackageDishDetail.DishTuiCaiNum * OrderZhuoTaiDish.DishNum + IFNULL(OrderPackageDishDetail.TuiCaiSum, 0) DishTuiCaiNum, " +
                                "OrderPackageDishDetail.DishZengSongNum * OrderZhuoTaiDish.DishNum DishZengSongNum, " +
                                "OrderPackageDishDetail.DishTotalMoney TotalMoney,  " +
                                "OrderPackageDishDetail.DishPaidMoney PaidMoney, 2 TYPE, " +
                                "OrderZhuoTaiDish.AddTime AddTime, " +
                                "CONVERT(VARCHAR(20), OrderZhuoTaiDish.AddTime, 120) AddTime2 " +
                                "FROM OrderPackageDishDetail WITH(NOLOCK) " +
                                "JOIN OrderInfo WITH(NOLOCK) ON OrderPackageDishDetail.OrderID = OrderInfo.UID " +
                                "LEFT JOIN OrderZhuoTaiDish WITH(NOLOCK) ON OrderPackageDishDetail.OrderZhuoTaiDishID = OrderZhuoTaiDish.UID " +
                                "WHERE OrderInfo.UID = '" + orderID + "' " +
                                "UNION ALL " +
                                "SELECT OrderZhuoTaiDish.UID DishUID, " +
                                " '' PackageDishID, " +
                                "OrderZhuoTaiDish.DishName DishName, " +
                                "OrderZhuoTaiDish.WaiterName DCR, " +
                                "OrderZhuoTaiDish.DishNum DishNum, " +
                                "OrderZhuoTaiDish.DishTuiCaiNum DishTuiCaiNum, " +
                                "OrderZhuoTaiDish.DishZengSongNum DishZengSongNum, " +
                                "OrderZhuoTaiDish.DishTotalMoney TotalMoney, " +
                                "OrderZhuoTaiDish.DishPaidMoney PaidMoney, OrderZhuoTaiDish.IsPackage TYPE, " +
                                "OrderZhuoTaiDish.AddTime AddTime, " +
                                "CONVERT(VARCHAR(20), OrderZhuoTaiDish.AddTime, 120) AddTime2 " +
                                "FROM OrderInfo WITH(NOLOCK) " +
                                "JOIN OrderZhuoTaiDish WITH(NOLOCK)  ON OrderInfo.UID = OrderZhuoTaiDish.OrderID " +
                                "WHERE OrderInfo.UID = '" + orderID + "') S ";
                }
            }
            else
            {
                if (hasPaid.Equals("1"))
                {
                    sql_1 += "SELECT * " +
                                "FROM " +
                                "(SELECT HisOrderPackageDishDetail.OrderZhuoTaiDishID DishUID, " +
                                "HisOrderPackageDishDetail.DishID PackageDishID,  " +
                                "HisOrderPackageDishDetail.DishName  DishName, " +
                                "HisOrderPackageDishDetail.WaiterName DCR, " +
                                "HisOrderPackageDishDetail.DishNum * HisOrderZhuoTaiDish.DishNum - IFNULL(HisOrderPackageDishDetail.TuiCaiSum, 0) DishNum, " +
                                "HisOrderPackageDishDetail.DishTuiCaiNum * HisOrderZhuoTaiDish.DishNum + IFNULL(HisOrderPackageDishDetail.TuiCaiSum, 0) DishTuiCaiNum, " +
                                "HisOrderPackageDishDetail.DishZengSongNum * HisOrderZhuoTaiDish.DishNum DishZengSongNum, " +
                                "HisOrderPackageDishDetail.DishTotalMoney TotalMoney,  " +
                                "HisOrderPackageDishDetail.DishPaidMoney PaidMoney, " +
                                "2 TYPE, " +
                                "HisOrderZhuoTaiDish.AddTime AddTime, " +
                                "datetime(HisOrderZhuoTaiDish.AddTime) AddTime2 " +
                                "FROM HisOrderPackageDishDetail with(nolock) " +
                                "JOIN HisOrderInfo with(nolock) ON HisOrderPackageDishDetail.OrderID = HisOrderInfo.UID " +
                                "LEFT JOIN HisOrderZhuoTaiDish with(nolock) ON HisOrderPackageDishDetail.OrderZhuoTaiDishID = HisOrderZhuoTaiDish.UID " +
                                "WHERE HisOrderInfo.UID = '" + orderID + "' " +
                                "UNION ALL " +
                                "SELECT HisOrderZhuoTaiDish.UID DishUID, " +
                                " '' PackageDishID, " +
                                "HisOrderZhuoTaiDish.DishName DishName, " +
                                "HisOrderZhuoTaiDish.WaiterName DCR, " +
                                "HisOrderZhuoTaiDish.DishNum DishNum, " +
                                "HisOrderZhuoTaiDish.DishTuiCaiNum DishTuiCaiNum, " +
                                "HisOrderZhuoTaiDish.DishZengSongNum DishZengSongNum, " +
                                "HisOrderZhuoTaiDish.DishTotalMoney TotalMoney, " +
                                "HisOrderZhuoTaiDish.DishPaidMoney PaidMoney, " +
                                "HisOrderZhuoTaiDish.IsPackage TYPE, " +
                                "HisOrderZhuoTaiDish.AddTime AddTime, " +
                                "datetime(HisOrderZhuoTaiDish.AddTime) AddTime2 " +
                                "FROM HisOrderInfo with(nolock) " +
                                "JOIN HisOrderZhuoTaiDish with(nolock) ON HisOrderInfo.UID = HisOrderZhuoTaiDish.OrderID " +
                                "WHERE HisOrderInfo.UID = '" + orderID + "') S ";
                }
                else
                {
                    sql_1 += "SELECT * " +
                                "FROM " +
                                "(SELECT OrderPackageDishDetail.OrderZhuoTaiDishID DishUID, " +
                                "OrderPackageDishDetail.DishID PackageDishID,  " +
                                "OrderPackageDishDetail.DishName  DishName, " +
                                "OrderPackageDishDetail.WaiterName DCR, " +
                                "OrderPackageDishDetail.DishNum * OrderZhuoTaiDish.DishNum - IFNULL(OrderPackageDishDetail.TuiCaiSum, 0) DishNum, " +
                                "OrderPackageDishDetail.DishTuiCaiNum * OrderZhuoTaiDish.DishNum + IFNULL(OrderPackageDishDetail.TuiCaiSum, 0) DishTuiCaiNum, " +
                                "OrderPackageDishDetail.DishZengSongNum * OrderZhuoTaiDish.DishNum DishZengSongNum, " +
                                "OrderPackageDishDetail.DishTotalMoney TotalMoney,  " +
                                "OrderPackageDishDetail.DishPaidMoney PaidMoney, " +
                                "2 TYPE, " +
                                "OrderZhuoTaiDish.AddTime AddTime, " +
                                "datetime(OrderZhuoTaiDish.AddTime) AddTime2 " +
                                "FROM OrderPackageDishDetail with(nolock)  " +
                                "JOIN OrderInfo with(nolock) ON OrderPackageDishDetail.OrderID = OrderInfo.UID " +
                                "LEFT JOIN OrderZhuoTaiDish with(nolock)  ON OrderPackageDishDetail.OrderZhuoTaiDishID = OrderZhuoTaiDish.UID " +
                                "WHERE OrderInfo.UID = '" + orderID + "' " +
                                "UNION ALL " +
                                "SELECT OrderZhuoTaiDish.UID DishUID, " +
                                " '' PackageDishID, " +
                                "OrderZhuoTaiDish.DishName DishName, " +
                                "OrderZhuoTaiDish.WaiterName DCR, " +
                                "OrderZhuoTaiDish.DishNum DishNum, " +
                                "OrderZhuoTaiDish.DishTuiCaiNum DishTuiCaiNum, " +
                                "OrderZhuoTaiDish.DishZengSongNum DishZengSongNum, " +
                                "OrderZhuoTaiDish.DishTotalMoney TotalMoney, " +
                                "OrderZhuoTaiDish.DishPaidMoney PaidMoney,  " +
                                "OrderZhuoTaiDish.IsPackage TYPE, " +
                                "OrderZhuoTaiDish.AddTime AddTime, " +
                                "datetime(OrderZhuoTaiDish.AddTime) AddTime2 " +
                                "FROM OrderInfo with(nolock)  " +
                                "JOIN OrderZhuoTaiDish with(nolock) ON OrderInfo.UID = OrderZhuoTaiDish.OrderID " +
                                "WHERE OrderInfo.UID = '" + orderID + "') S ";
                }
            }

            // The total row sums only top-level lines (empty PackageDishID), so components are not
            // counted twice. Its far-future AddTime sorts it last under the ascending ORDER BY.
            if (DataManager.UsingSqlServer)
            {
                // SQL Server repeats sql_1 as a derived table for the totals; the final ORDER BY
                // applies to the whole union.
                sql_2 = sql_1 + " union all select '' as DishUID,''as PackageDishID,'合计' AS DishName, '' as DCR,SUM(tmp.DishNum) AS DishNum, SUM(tmp.DishTuiCaiNum) AS DishTuiCaiNum, SUM(tmp.DishZengSongNum) AS DishZengSongNum, SUM(tmp.TotalMoney) AS TotalMoney, SUM(tmp.PaidMoney) AS PaidMoney ,0 as TYPE,'2100-01-01 00:00:00'as AddTime ,''as AddTime2 " +
                        "FROM (" + sql_1 + ") tmp where tmp.PackageDishID ='' ORDER BY AddTime, DishUID, TYPE;";
            }
            else
            {
                // SQLite defines sql_1 once as the CTE tmp and reads it twice.
                sql_2 = "with tmp as (" + sql_1 + ") select * from tmp union all select '' as DishUID,''as PackageDishID,'合计' AS DishName, '' as DCR,SUM(tmp.DishNum) AS DishNum, SUM(tmp.DishTuiCaiNum) AS DishTuiCaiNum, SUM(tmp.DishZengSongNum) AS DishZengSongNum, SUM(tmp.TotalMoney) AS TotalMoney, SUM(tmp.PaidMoney) AS PaidMoney ,0 as TYPE,'2100-01-01 00:00:00'as AddTime ,''as AddTime2 " +
                        "FROM tmp where tmp.PackageDishID ='' ORDER BY AddTime, DishUID, TYPE;";
            }

            if (!DataManager.UsingSqlServer)
            {
                // Replace is case-sensitive, so it strips only the uppercase WITH(NOLOCK)
                // spelling.
                return sql_2.Replace("WITH(NOLOCK)", " ");
            }

            return sql_2;
        }

        /// <summary>
        /// Builds a query for one order with three money columns, each row filling one and leaving
        /// the others NULL: payment subjects (CWKMMoney), dish statistics types (STMoney), and the
        /// discount, waiver and rounding rows (YHMoney). A total row is appended.
        /// </summary>
        private string GenerateOrderDetailsSQL(string orderID, string hasPaid)
        {
            string sql = "";
            if (hasPaid.Equals("1"))
            {
                // On SQL Server the subject sums are converted to DECIMAL(18,2); SQLite returns
                // the raw sum. Dishes without a statistics type are grouped under 无菜品统计类型.
                sql += "SELECT BaseCaiWuKeMu.CWKMName SubjectName, " + 
                    (DataManager.UsingSqlServer ? "CONVERT(DECIMAL(18,2), SUM(HisOrderJieSuan.ShiShouMoney)) CWKMMoney, " : "SUM(HisOrderJieSuan.ShiShouMoney) CWKMMoney,") +
                    "NULL YHMoney, NULL STMoney FROM HisOrderJieSuan WITH(NOLOCK) JOIN HisOrderInfo WITH(NOLOCK) ON HisOrderJieSuan.OrderID = HisOrderInfo.UID JOIN BaseCaiWuKeMu WITH(NOLOCK) ON HisOrderJieSuan.CWKMID = BaseCaiWuKeMu.UID WHERE HisOrderInfo.UID = '" + orderID + "' AND HisOrderJieSuan.IsValid = 1 GROUP BY BaseCaiWuKeMu.CWKMName UNION ALL SELECT IFNULL(BaseDishStatisticsType.StatisticsName,'无菜品统计类型') SubjectName, NULL CWKMMoney, NULL YHMoney, IFNULL(SUM(HisOrderZhuoTaiDish.DishTotalMoney),0) STMoney FROM HisOrderInfo WITH(NOLOCK) JOIN HisOrderZhuoTaiDish WITH(NOLOCK) ON HisOrderInfo.UID = HisOrderZhuoTaiDish.OrderID JOIN BaseDish WITH(NOLOCK) ON HisOrderZhuoTaiDish.DishID = BaseDish.UID LEFT JOIN BaseDishStatisticsType ON BaseDish.StatisticsTypeID = BaseDishStatisticsType.UID WHERE HisOrderInfo.UID = '" + orderID + "' GROUP BY BaseDishStatisticsType.StatisticsName UNION ALL SELECT '折扣' SubjectName, NULL CWKMMoney, HisOrderInfo.OrderZheKouMoney YHMoney, NULL STMoney FROM HisOrderInfo WITH(NOLOCK) WHERE HisOrderInfo.UID = '" + orderID + "' UNION ALL SELECT '优免' SubjectName, NULL CWKMMoney, HisOrderInfo.OrderYouMianMoney YHMoney, NULL STMoney FROM HisOrderInfo WITH(NOLOCK) WHERE HisOrderInfo.UID = '" + orderID + "' UNION ALL SELECT '抹零' SubjectName, NULL CWKMMoney, HisOrderInfo.OrderMoLingMoney YHMoney, NULL STMoney FROM HisOrderInfo WITH(NOLOCK) WHERE HisOrderInfo.UID = '" + orderID + "' ";
            }
            else
            {
                sql += "SELECT BaseCaiWuKeMu.CWKMName SubjectName, " +
                    (DataManager.UsingSqlServer ? "CONVERT(DECIMAL(18,2), SUM(OrderJieSuan.ShiShouMoney)) CWKMMoney, " : "SUM(OrderJieSuan.ShiShouMoney) CWKMMoney,") +
                    "NULL YHMoney, NULL STMoney FROM OrderJieSuan WITH(NOLOCK) JOIN OrderInfo WITH(NOLOCK) ON OrderJieSuan.OrderID = OrderInfo.UID JOIN BaseCaiWuKeMu WITH(NOLOCK) ON OrderJieSuan.CWKMID = BaseCaiWuKeMu.UID WHERE OrderInfo.UID = '" + orderID + "' AND OrderJieSuan.IsValid = 1 GROUP BY BaseCaiWuKeMu.CWKMName UNION ALL SELECT IFNULL(BaseDishStatisticsType.StatisticsName,'无菜品统计类型') SubjectName, NULL CWKMMoney, NULL YHMoney, IFNULL(SUM(OrderZhuoTaiDish.DishTotalMoney),0) STMoney FROM OrderInfo WITH(NOLOCK) JOIN OrderZhuoTaiDish WITH(NOLOCK) ON OrderInfo.UID = OrderZhuoTaiDish.OrderID JOIN BaseDish WITH(NOLOCK) ON OrderZhuoTaiDish.DishID = BaseDish.UID LEFT JOIN BaseDishStatisticsType ON BaseDish.StatisticsTypeID = BaseDishStatisticsType.UID WHERE OrderInfo.UID = '" + orderID + "' GROUP BY BaseDishStatisticsType.StatisticsName UNION ALL SELECT '折扣' SubjectName, NULL CWKMMoney, OrderInfo.OrderZheKouMoney YHMoney, NULL STMoney FROM OrderInfo WITH(NOLOCK) WHERE OrderInfo.UID = '" + orderID + "' UNION ALL SELECT '优免' SubjectName, NULL CWKMMoney, OrderInfo.OrderYouMianMoney YHMoney, NULL STMoney FROM OrderInfo WITH(NOLOCK) WHERE OrderInfo.UID = '" + orderID + "' UNION ALL SELECT '抹零' SubjectName, NULL CWKMMoney, OrderInfo.OrderMoLingMoney YHMoney, NULL STMoney FROM OrderInfo WITH(NOLOCK) WHERE OrderInfo.UID = '" + orderID + "' ";
            }

            string sqlFinal = "";

            if (DataManager.UsingSqlServer)
            {
                // SUM ignores NULLs, so each column totals only its own rows. For example, cash 80
                // and card 20 give a CWKMMoney total of 100.
                sqlFinal = sql + "union all select '合计' as SubjectName,sum(tmp.CWKMMoney) as CWKMMoney,sum(YHMoney) as YHMoney,sum(STMoney) as STMoney from (" + sql + ") tmp;";
            }
            else
            {
                sqlFinal = "with tmp as (" + sql + ") select * from tmp union all select '合计' as SubjectName,sum(tmp.CWKMMoney) as CWKMMoney,sum(YHMoney) as YHMoney,sum(STMoney) as STMoney from tmp;";
            }

            if (!DataManager.UsingSqlServer)
            {
                return sqlFinal.Replace("WITH(NOLOCK)", " ");
            }

            return sqlFinal;
        }

        /// <summary>
        /// Finishes an upload under the data lock. On success it raises the completion event and
        /// copies this client's temp UIDs into UploadedData with the current time; the temp table
        /// is emptied whatever the result. jzState is set in finally, so it is updated even when a
        /// statement throws.
        /// </summary>
        protected void HandleUploadResult(HandleResult result)
        {
            bool setUploadStateEnd = false;

            lock (DataManager.GetLockedDataObject())
            {
                IDbConnection conn = DataManager.Instance.GetConnection();
                try
                {
                    IDbCommand cmd = conn.CreateCommand(); 

                    if (result.CompleteSuccess)
                    {
                        OnUploadCompeted();
                        try
                        {
                            // Rows are chosen by Client so only this machine's temp entries are
                            // recorded. An insert failure is swallowed, and the run is still
                            // reported as SUCCESS.
                            cmd.CommandText = string.Format("INSERT INTO UploadedData(UID,AddTime) SELECT UID,'{0}' FROM UploadedDataTmp WHERE Client = '{1}'", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), Settings.ClientID);
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception)
                        {
                        }
                        setUploadStateEnd = true;
                    }
                    // Emptied on success and failure alike. If this throws, the exception leaves
                    // the method after finally sets jzState, and UploadData's catch then sets
                    // FAILED.
                    cmd.CommandText = "DELETE FROM UploadedDataTmp";
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    if (setUploadStateEnd)
                    {
                        jzState = E_JZ_STATUS.SUCCESS;
                    }
                    else
                    {
                        jzState = E_JZ_STATUS.FAILED;
                    }
                    DataManager.Instance.CloseConnection(conn);  
                }
            }
        }

        /// <summary>
        /// Asks the member service to process card-consumption exceptions for the given shift. It
        /// runs only for the fixed group and store IDs compared below or when
        /// IsDuiZhangForMemberPay is "1", and a failed request is only logged.
        /// </summary>
        private void CheckAccount(string banCiID)
        {
            if (string.IsNullOrEmpty(banCiID))
            {
                return;
            }

            int storeID = UserManager.CurrentStoreID;
            int groupID = UserManager.CurrentGroupID;

            // IDs are compared as strings against a fixed list of group IDs and one store ID.
            bool isPelritro = object.Equals(groupID.ToString(), "1828") || object.Equals(groupID.ToString(), "1570") || object.Equals(groupID.ToString(), "1571") || object.Equals(groupID.ToString(), "9659") || object.Equals(groupID.ToString(), "12891") || object.Equals(groupID.ToString(), "32318") || object.Equals(groupID.ToString(), "29260") || object.Equals(storeID.ToString(), "2997601");

            bool isNeedDuiZhang = string.Equals(Settings.GetSystemConfig("IsDuiZhangForMemberPay", "0"), "1");

            if (!isPelritro && !isNeedDuiZhang)
            {
                return;
            }

            ResponsedResult checkResult = WebTool.GetHttp(Settings.MemberUrl + "/AjaxHandler.ashx?methodName=OperateMemberCardConsumeException&banciID=" + banCiID + "&groupID=" + groupID.ToString() + "&storeID=" + storeID.ToString(),true,"");

            if (!checkResult.Result)
            {
                Log.WriteLog("UploadClass CheckAccount():\r\n" + checkResult.ErrorInfo);
            }
        }

        /// <summary>
        /// Unlike CheckAccount, this asks the member service for the AutoDealErrorChongZhi method
        /// for every non-empty shift ID; failures are only logged.
        /// </summary>
        private void CheckChongZhi(string banCiID)
        {
            if (string.IsNullOrEmpty(banCiID))
                return;

            int storeID = UserManager.CurrentStoreID;
            int groupID = UserManager.CurrentGroupID;
            ResponsedResult checkResult = WebTool.GetHttp(Settings.MemberUrl + "/AjaxHandler.ashx?methodName=AutoDealErrorChongZhi&banciID=" + banCiID + "&groupID=" + groupID.ToString() + "&storeID=" + storeID.ToString(),true,"");

            if (!checkResult.Result)
            {
                Log.WriteLog("UploadClass CheckChongZhi():\r\n" + checkResult.ErrorInfo);
            }
        }

        public void DelUploadedData()
        {
            DelRecords();
        }

        /// <summary>
        /// Purges old local data. Every exception is swallowed, so a failing statement silently
        /// skips all later deletes.
        /// </summary>
        protected void DelRecords()
        {
            try
            {
                string sql = "";
                if (DataManager.UsingSqlServer)
                {
                    // SQL Server path: 60-day retention for two tables, and UploadedData is
                    // trimmed in batches of at most 50000 rows per call.
                    sql = "DELETE FROM TransferDishRecord WHERE AddTime<'" + DateTime.Now.AddDays(-60).ToString("yyyy-MM-ddTHH:mm:ss") + "'";
                    DataManager.Instance.ExecuteNonQuery(sql);

                    sql = "DELETE FROM KouBeiOrder WHERE AddTime<'" + DateTime.Now.AddDays(-60).ToString("yyyy-MM-ddTHH:mm:ss") + "'";
                    DataManager.Instance.ExecuteNonQuery(sql);
                    //TOP has to be the first keyword in the statement.. 需要在top关键词后面添加一个空格
                    sql = "DELETE FROM UploadedData WHERE UID IN (SELECT TOP 50000 UID FROM UploadedData WHERE AddTime<'" + DateTime.Now.AddDays(-60).ToString("yyyy-MM-ddTHH:mm:ss") + "')";
                    DataManager.Instance.ExecuteNonQuery(sql);
                }
                else
                {
                    // SQLite path uses a 35-day cutoff. Business rows are deleted before
                    // UploadedData is pruned because the per-table delete uses UploadedData to
                    // find rows that were already sent; pruning it first would leave those rows
                    // behind.
                    string tarDay = DateTime.Now.AddDays(-35).ToString("yyyy-MM-ddTHH:mm:ss");

                    foreach (string tableName in tableList)
                    {
                        // Preorder tables are kept regardless of age.
                        if (object.Equals(tableName, "HisPreordain") || object.Equals(tableName, "HisPreordainBanquet"))
                        {
                            continue;
                        }
                        sql = "DELETE FROM " + tableName + " WHERE UID IN (SELECT UID FROM UploadedData) AND AddTime<'" + tarDay + "'";
                        DataManager.Instance.ExecuteNonQuery(sql);
                    }
                    // Removes activity rows whose order no longer exists after the deletes above.
                    DataManager.Instance.ExecuteNonQuery("DELETE FROM HisOrderActivity WHERE OrderID NOT IN (SELECT UID FROM HisOrderInfo)");
                    sql = "DELETE FROM UploadedData WHERE AddTime<'" + tarDay + "'";
                    DataManager.Instance.ExecuteNonQuery(sql);
                    sql = "DELETE FROM HandlingWeiXinOrder WHERE AddTime<'" + tarDay + "' AND OrderID NOT IN (SELECT UID FROM HisOrderInfo)";
                    DataManager.Instance.ExecuteNonQuery(sql);
                    sql = "DELETE FROM TransferDishRecord WHERE AddTime<'" + tarDay + "'";
                    DataManager.Instance.ExecuteNonQuery(sql);
                    sql = "DELETE FROM KouBeiOrder WHERE AddTime<'" + tarDay + "'";
                    DataManager.Instance.ExecuteNonQuery(sql);
                }

                // Retention common to both databases: 2 days for deposit info, 30 days for local
                // logs and third-party web order records, 3 days for dish notices and notices.
                sql = "DELETE FROM StoreDepositInfo WHERE AddTime <= '" + DateTime.Now.AddDays(-2).ToString("yyyy-MM-ddTHH:mm:ss") + "'";
                DataManager.Instance.ExecuteNonQuery(sql);
                DataManager.Instance.ExecuteNonQuery("DELETE FROM SysLocalLog WHERE AddTime <= '" + DateTime.Now.AddDays(-30).ToString("yyyy-MM-ddTHH:mm:ss") + "'");
                DataManager.Instance.ExecuteNonQuery("DELETE FROM OrderDishNoticeRecords WHERE AddTime <= '" + DateTime.Now.AddDays(-3).ToString("yyyy-MM-ddTHH:mm:ss") + "'");
                DataManager.Instance.ExecuteNonQuery("DELETE FROM SysNotice WHERE AddTime <= '" + DateTime.Now.AddDays(-3).ToString("yyyy-MM-ddTHH:mm:ss") + "'");
                DataManager.Instance.ExecuteNonQuery("DELETE FROM ThirdWebOrderRecords WHERE AddTime <= '" + DateTime.Now.AddDays(-30).ToString("yyyy-MM-ddTHH:mm:ss") + "'");
            }
            catch
            {
            }
        }

        public E_JZ_STATUS UploadData(bool isManual)
        {
            // An empty shift ID selects the date-window upload of all pending data.
            return UploadData("", isManual);
        }

        /// <summary>
        /// 获取上次订单结算时间
        /// </summary>
        /// <returns></returns>
        private DateTime GetLastOrderJiesuanTime()
        {
            // Returns the latest settlement time. With no orders the scalar is null or DBNull:
            // null takes the early fallback directly, and DBNull's empty text fails TryParse and
            // reaches the same fallback.
            string jieshuansql = "SELECT max(jiesuantime)  FROM HisOrderInfo ";
            object obj = DataManager.Instance.ExecuteScalar(jieshuansql);
            if (object.Equals(null, obj)) {
                return DateTime.Parse("1900-01-01");
            }
           
            DateTime time;
            // The T separator is replaced with a space before parsing; unparseable text also gives
            // the early fallback.
            if (DateTime.TryParse(obj.ToString().Replace("T"," "), out time)) {
                return time;
            }
            return DateTime.Parse("1900-01-01"); ;
        }


        /// <summary>
        /// Decides whether an upload may start, with errorMsg filled for most refusals. The checks
        /// run in order: login, user cookie, device role "2" (refused with no message), manual
        /// override, then the automatic-only rules.
        /// </summary>
        private bool CanUploadData(string banCiID, bool isManual, out string errorMsg) {
            errorMsg = "";

            if (!UserManager.IsLogin)
            {
                errorMsg = "未登录";
                return false;
            }
            if (string.IsNullOrEmpty(UserManager.CurrentUserCookie))
            {
                errorMsg = "缺少用户登录数据";
                return false;
            }

            if (Settings.GetLocalSetting<string>("deviceactor", "").Equals("2"))
            {
                return false;
            }

            // Manual uploads skip the idle-time optimisation and the run-mode check below.
            if (isManual) {
                return true;
            }

            //Sqllte数据库优化处理,不在最后基础上同步数据
            if (!DataManager.UsingSqlServer && string.IsNullOrEmpty(banCiID) && Settings.GetSystemConfig("IsOptimizeUploadData", "0").Equals("1"))
            {
                // With the optimisation enabled for a SQLite full upload, a settlement in the last
                // 10 minutes blocks it. For example, at 12:00 the threshold is 11:50, so a
                // settlement at 11:55 refuses the upload.
                DateTime currentTime = DateTime.Now;
                currentTime = currentTime.AddMinutes(-10);
                if (currentTime.CompareTo(GetLastOrderJiesuanTime()) <= 0)
                {
                    errorMsg = "同步数据优化，仅在空闲时间同步";
                    return false;
                }
            }

            //触摸屏模式不进行上传数据
            if (Settings.GetLocalSetting<int>("runmode", 0) == 2 && string.IsNullOrEmpty(banCiID) && !isManual){
                // Run mode 2 blocks automatic full uploads; uploads for a specific shift are still
                // allowed.
                errorMsg = "触摸屏模式不能同步数据";
                return false;
            }

            return true;
        }

        
        /// <summary>
        /// 同步营业修改时间和门店营业变量信息(noupload   isofficialbusiness)削尖营业更新状态
        /// </summary>
        public void SyncModifyOfficialBusiness() {

            //营业前测试把noupload 设置为1 更新本地门店状态变量 isofficialbusiness 为0
            //手动修改时间后 同步营业把同步状态改为false,本地更新isofficialbusiness 变量为1,门店状态变量更新为营业状态
            //手动修改时间,手动updata 修改noupload 状态为0 。本地更新isofficialbusiness 为0
            if (Settings.GetLocalSetting<string>("noupload", "1").Equals("0") && Settings.GetLocalParamValue("isOfficialBusiness","0").Equals("0"))
            {
                // When uploads are allowed (noupload "0") but the store is still marked as not in
                // official business, the store is switched to official business.
                Settings.SetLocalParam("isOfficialBusiness", "1");
                return;
            }

            //上传营业数据手动设置noupload 为1，无法上传数据，更新前台营业自动更新门店状态和isofficial 变量
            if (Settings.GetLocalSetting<string>("noupload", "1").Equals("1") && Settings.GetLocalParamValue("isOfficialBusiness", "0").Equals("1"))
            {
                // When uploads are blocked but official business is already on, noupload is
                // cleared to "0". Any other combination of the two values is left unchanged.
                Settings.SetLocalSettings<string>("noupload", "0");
                return;
            }
        }

        
        /// <summary>
        /// 上传营业数据
        /// </summary>
        /// <returns></returns>
        public E_JZ_STATUS UploadData(string banCiID, bool isManual)
        {
            string errorMsg = "";
            // Same upload, with the error message discarded.
            return UploadData(banCiID, isManual,out errorMsg);
        }


        /// <summary>
        /// 上传营业数据
        /// </summary>
        /// <param name="banCiID">指定餐别UID,不存在或为空则表示同步所有数据</param>
        /// <returns></returns>
        public E_JZ_STATUS UploadData(string banCiID,bool isManual,out string errorMsg)
        {
            // Runs one full upload: permission checks, single-run guard, document generation,
            // sending, and result handling. It returns jzState, which is also left in the static
            // field for other callers.
            errorMsg = "";
            if (!CanUploadData(banCiID,isManual, out errorMsg)) {
                // A refused upload still overwrites the shared jzState with FAILED.
                jzState = E_JZ_STATUS.FAILED;
                return jzState;
            }

            //营业前测试门店状态为假营业只有门店上传模块可以进行上传营业测试数据    门店状态为运营环境的时候不进行上传营业测试数据
            if (Settings.GetLocalParamValue("isOfficialBusiness", "0").Equals("0") && Settings.GetLocalSetting<string>("noupload", "1").Equals("1"))
            {
                // With official business off and noupload at its "1" default, the upload is
                // refused as pre-opening test data.
                jzState = E_JZ_STATUS.FAILED;
                errorMsg = "营业前测试";
                return jzState;
            }

            // Test-and-set under lockRef so only one upload runs at a time. A concurrent caller
            // gets the running call's state, usually NONE.
            lock (lockRef)
            {
                if (isRunning)
                    return jzState;
                isRunning = true;
            }
            try
            {
                // NONE marks a run in progress until HandleUploadResult or a failure sets the
                // final state.
                jzState = E_JZ_STATUS.NONE;
                bool isCompleteGenerateXML = true;
                XmlDocument xmlDoc = CreateXML(banCiID, out isCompleteGenerateXML);
                if (!isCompleteGenerateXML)
                {
                    jzState = E_JZ_STATUS.FAILED;
                    Log.WriteLog("同步营业数据不成功,生成同步文件失败");
                    errorMsg = "同步营业数据不成功,生成同步文件失败";
                    // Returning inside try still passes through finally, so isRunning is cleared
                    // on this path and the next.
                    return jzState;
                }

                // No child elements means every table and the day summary came back empty, and
                // nothing was recorded in UploadedDataTmp.
                if (xmlDoc.DocumentElement.ChildNodes.Count <= 0)
                {
                    jzState = E_JZ_STATUS.NO_DATA_TO_UPLOAD;
                    errorMsg = "无数据需要同步";
                    return jzState;
                }

                // Sends the document with the shift ID; the returned CompleteSuccess decides
                // whether HandleUploadResult records the UIDs.
                HandleResult uploadResult = DataUpload.UploadData(xmlDoc,banCiID);

                HandleUploadResult(uploadResult);
                if (uploadResult.CompleteSuccess)
                {
                    // When a local setting is "1", the same document is handed to an additional
                    // order check after a successful upload.
                    if (string.Equals(Settings.GetLocalSetting<string>("IsUseHeSiLing", "0"), "1"))
                    {
                        API.HeSiLing.HeSiLing.Instance.CheckHeSiLingOrderForUpload(xmlDoc);
                    }
                    // Both member-service checks run only for shift uploads, and only after the
                    // data reached the server.
                    if (!string.IsNullOrWhiteSpace(banCiID))
                    {
                        CheckAccount(banCiID);
                        CheckChongZhi(banCiID);
                    }
                }
                else
                {
                    errorMsg = uploadResult.Message;
                }
            }
            catch (Exception ex)
            {
                jzState = E_JZ_STATUS.FAILED;
                errorMsg = ex.Message;
                Log.WriteLog("UploadClass UploadData():" + ex.ToString());
                try
                {
                    // Clears any temp UIDs left by the failed run so a later HandleUploadResult
                    // cannot record them; a failure of this cleanup is ignored.
                    DataManager.Instance.ExecuteNonQuery("DELETE FROM UploadedDataTmp");
                }
                catch
                {
                }
            }
            finally
            {
                // Always releases the guard, including after the early returns inside try.
                isRunning = false;
            }

            return jzState;
        }

        public Task UploadGuQingDataAsync()
        {
            // Runs the GuQing upload on the thread pool with no deleted IDs and returns the task.
            return Task.Run(() => {
                UploadGuQingData("");
            });
        }
        /// <summary>
        /// 上传估清数据
        /// </summary>
        public void UploadGuQingData( string deletedDishIDs="")
        {        
            // 如果使用叔托则门店首选缓存
            if (object.Equals(Settings.GetLocalSetting<string>("IsUseShuTuo", "0"), "1")) {
                // A setting-gated menu refresh is queued on the thread pool and not awaited; it
                // runs even when the GuQing upload below is skipped.
                ThreadPool.QueueUserWorkItem(delegate(object e)
                {
                    API.ShuTuoAssembler.Instance.HttpMenu();
                });
            }
            // The upload is skipped when IsNeedUploadGuQingData is "0", unless the old-version
            // flag is set.
            if (Settings.GetSystemConfig("IsNeedUploadGuQingData", "0").Equals("0") && !CommonTool.IsUseZaiHuiOldVersion)
            {
                return;
            }
            // The result is reported to the desktop page as 1 only for END; both FAILED and
            // NO_DATA_TO_UPLOAD report 0.
            if (UploadGuQingDataWithState(deletedDishIDs) == E_UPLOAD_STATE.END)
            {
                DesktopInterop.LoadUrl("javascript:completeUploadGuQingDish(1)");
            }
            else
            {
                DesktopInterop.LoadUrl("javascript:completeUploadGuQingDish(0)");
            }
        }

        /// <summary>
        /// Sends GuQing rows whose end time has not passed. An empty result is sent once, then
        /// suppressed until data appears again or an upload fails, and subscribers are notified
        /// after every attempt that reaches the send.
        /// </summary>
        private E_UPLOAD_STATE UploadGuQingDataWithState(string deletedDishIDs="")
        {
            E_UPLOAD_STATE reState;
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(@"<?xml version='1.0' encoding='utf-8'?><root></root>");
                XmlElement xmlRoot = xmlDoc.DocumentElement;

                string sql = "SELECT * FROM OrderGuQing with(nolock) WHERE GQEndTime >= '" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "'";
                // This overload returns the query result as a JSON string rather than a DataTable.
                string data = DataManager.Instance.ExecuteQuery(sql, null);
                if (string.IsNullOrWhiteSpace(data) || string.IsNullOrEmpty(data) || object.Equals(data,"[]"))
                {
                    // After one empty upload, later empty results stop here without a request or
                    // change notification.
                    if (hasUploadedEmptyGuQingData)
                    {
                        return E_UPLOAD_STATE.NO_DATA_TO_UPLOAD;
                    }
                    else
                    {
                        hasUploadedEmptyGuQingData = true;
                    }
                }
                else 
                {
                    hasUploadedEmptyGuQingData = false;
                }

                // The element is added even when data is empty, so the server receives an explicit
                // empty list.
                XmlNode rootNode = xmlDoc.CreateNode(XmlNodeType.Element, "OrderGuQing", null);
                xmlRoot.AppendChild(rootNode);

                XmlCDataSection tableData = xmlDoc.CreateCDataSection(data);
                rootNode.AppendChild(tableData);

                string uploadURL = Settings.ServerUrl + "/AjaxHandler.ashx?methodName=UploadGuQingDataHandler";
                if (DataUpload.UploadDataToServer(xmlDoc, uploadURL).CompleteSuccess)
                {
                    reState = E_UPLOAD_STATE.END;
                }
                else
                {
                    reState = E_UPLOAD_STATE.FAILED;
                    // Clearing the flag on failure makes the next empty result try again.
                    hasUploadedEmptyGuQingData = false;
                }
                // Subscribers are notified whether or not the upload succeeded.
                OnUploadGuQingChanged(deletedDishIDs);
                if (string.Equals(Settings.GetSystemConfig("IsUseXiJie", "0"), "1"))
                {
                    // When a system config flag is "1", the deleted IDs are also sent to another
                    // service on a background task; a failure message is shown to the user and
                    // does not affect reState.
                    Task.Factory.StartNew(() => {
                        Com.Dalvedex.Business.API.XiJie.XiJieUtil xiJieUtil= new API.XiJie.XiJieUtil();
                        HandleResult handleResult = xiJieUtil.GqRequest(deletedDishIDs);
                        if (!handleResult.CompleteSuccess && !string.IsNullOrWhiteSpace(handleResult.Message)) 
                        {
                            DesktopInterop.ShowMessageBox(handleResult.Message,"提示");
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("UploadClass uploadGuQingData():" + ex.ToString());
                // Errors reset the empty-data flag so the next call sends again.
                hasUploadedEmptyGuQingData = false;
                return E_UPLOAD_STATE.FAILED;
            }
            return reState;
        }

        public void UploadPreorder(object preorderID)
        {
            UploadPreorderWithState(preorderID);
        }

        /// <summary>
        /// Uploads one preorder row by UID to the preorder service and keeps its UploadedData entry
        /// in step with the result. Returns NO_DATA_TO_UPLOAD when the query yields empty text, END
        /// on success and FAILED otherwise.
        /// </summary>
        public E_UPLOAD_STATE UploadPreorderWithState(object preorderID)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(@"<?xml version='1.0' encoding='utf-8'?><root></root>");
                XmlElement xmlRoot = xmlDoc.DocumentElement;

                // Convert.ToString turns a null ID into an empty string, and quotes are doubled
                // for the SQL literals below.
                string safePreorderID = Convert.ToString(preorderID).Replace("'", "''");
                string sql = "SELECT * FROM HisPreordain with(nolock) WHERE UID = '" + safePreorderID + "'";
                string data = DataManager.Instance.ExecuteQuery(sql, null);
                if (string.IsNullOrWhiteSpace(data) || string.IsNullOrEmpty(data))
                {
                    return E_UPLOAD_STATE.NO_DATA_TO_UPLOAD;
                } 

                XmlNode rootNode = xmlDoc.CreateNode(XmlNodeType.Element, "HisPreordain", null);
                xmlRoot.AppendChild(rootNode);

                XmlCDataSection tableData = xmlDoc.CreateCDataSection(data);
                rootNode.AppendChild(tableData);

                string uploadURL = Settings.PreorderUrl + "/AjaxHandler.ashx?methodName=UploadPreorderDataHandler&GroupID=" + UserManager.CurrentGroupID.ToString();
                HandleResult tmp = DataUpload.UploadDataToServer(xmlDoc, uploadURL);

                List<string> sqls = new List<string>();
                // The old UploadedData entry is always removed. On failure the row then counts as
                // not uploaded, so CreateXML picks it up again while it falls inside its date
                // window.
                sqls.Add(string.Format("DELETE FROM UploadedData WHERE UID = '{0}'", safePreorderID));
                if (tmp.CompleteSuccess)
                {
                    // On success the delete and a fresh insert run as one batch, so the entry
                    // carries the time of this upload.
                    sqls.Add(string.Format("INSERT INTO UploadedData(UID,AddTime) VALUES('{0}','{1}')", safePreorderID, DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")));
                    DataManager.Instance.ExecuteBatch(sqls);
                    return E_UPLOAD_STATE.END;
                }
                DataManager.Instance.ExecuteBatch(sqls);
                return E_UPLOAD_STATE.FAILED;
            }
            catch (Exception ex)
            {
                Log.WriteLog("UploadClass uploadPreorderData():" + ex.ToString());
                return E_UPLOAD_STATE.FAILED;
            }
        }

        /// <summary>
        /// For each table that has a related table, moves rows whose UID entered UploadedData
        /// before tarDayStr. Each row is deleted from the source and inserted into the related
        /// table through parameters; cmd must be a SqlCommand, or the cast throws
        /// InvalidCastException.
        /// </summary>
        protected void HandleSqlServerData(IDbCommand cmd, string tarDayStr)
        {
            foreach (string tableName in tableList)
            {
                // Tables without a mapping, such as HisOrderActivity, get an empty name and are
                // skipped.
                if (string.IsNullOrEmpty(GetRelatedTableName(tableName)))
                    continue;
                string sql = "SELECT * FROM " + tableName + " WHERE UID IN (SELECT UID FROM UploadedData WHERE AddTime<'" + tarDayStr + "')";
                cmd.CommandText = sql;
                List<Dictionary<string, object>> data = (List<Dictionary<string, object>>)EntityTool.ToDictionaryList( DataManager.Instance.ExecuteQuery(cmd, sql,null));
                foreach (Dictionary<string, object> row in data)
                {
                    cmd.Parameters.Clear();
                    // The delete runs before the insert on the same command, so a failing insert
                    // leaves the row removed from the source table.
                    string sql2 = "DELETE FROM " + tableName + " WHERE UID='" + row["UID"]?.ToString() + "'";
                    cmd.CommandText = sql2;
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    string sql1 = "INSERT INTO " + GetRelatedTableName(tableName) + "(";
                    string sql3 = "VALUES(";
                    foreach (string key in row.Keys)
                    {
                        // Only non-null values become columns. For keys UID and Name the statement
                        // is INSERT INTO X(UID,Name) VALUES(@UID,@Name) once the trailing commas
                        // are cut.
                        if (row[key] != null) {
                            sql1 += key + ",";
                            sql3 += "@" + key + ",";
                            ((System.Data.SqlClient.SqlCommand)cmd).Parameters.AddWithValue("@" + key, row[key] != null ? row[key] : "");
                        }
                    }

                    sql1 = sql1.Substring(0, sql1.Length - 1);
                    sql3 = sql3.Substring(0, sql3.Length - 1);

                    cmd.CommandText = sql1 + ") " + sql3 + ")";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Maps history table names to the related table names used by HandleSqlServerData;
        /// unlisted names give an empty string.
        /// </summary>
        protected string GetRelatedTableName(string tableName)
        {
            string relatedName = "";
            switch (tableName)
            {
                case "HisOrderBanCi":
                    relatedName = "HisDelOrderBanCi";
                    break;
                case "HisOrderFanJieSuan":
                    relatedName = "HisDelOrderFanJieSuan";
                    break;
                case "HisOrderGuQing":
                    relatedName = "HisDelOrderGuQing";
                    break;
                case "HisOrderInfo":
                    relatedName = "HisDelOrderInfo";
                    break;
                case "HisOrderJieSuan":
                    relatedName = "HisDelOrderJieSuan";
                    break;
                case "HisOrderPackageDishDetail":
                    relatedName = "HisDelOrderPackageDishDetail";
                    break;
                case "HisOrderTuiCaiDish":
                    relatedName = "HisDelTuiCaiDish";
                    break;
                case "HisOrderWaiMaiAddress":
                    relatedName = "HisDelOrderWaiMaiAddress";
                    break;
                case "HisOrderZengSongDish":
                    relatedName = "HisDelOrderZengSongDish";
                    break;
                case "HisOrderZheKou":
                    relatedName = "HisDelOrderZheKou";
                    break;
                case "HisOrderZhuoTai":
                    relatedName = "HisDelOrderZhuoTai";
                    break;
                case "HisOrderZhuoTaiDish":
                    relatedName = "HisDelOrderZhuoTaiDish";
                    break;
            }
            return relatedName;
        }

        /// <summary>
        /// Sends this machine's details at most once per calendar day. The last send time is kept
        /// in the UploadClientInfoTime parameter, and the method returns true when today's send
        /// already happened or the server accepts the data.
        /// </summary>
        public bool UploadClientInfo()
        {
            DateTime tarDay = DateTime.Now.AddDays(-1);

            var key = "UploadClientInfoTime";
            // Without a stored value the default is yesterday, so the first call sends. A stored
            // value that DateTime.Parse cannot read throws out of this method, because the parse
            // is outside the try.
            tarDay = DateTime.Parse(Settings.GetLocalParamValue(key, tarDay.ToString("yyyy-MM-ddTHH:mm:ss")));          
            tarDay = tarDay.Date;
            // Only dates are compared: a send stored earlier today, whatever the hour, makes the
            // call return true without a request.
            if (tarDay.CompareTo(DateTime.Now.Date) >= 0)
            {
                return true;
            }

            ClientInfo clientInfo = new ClientInfo();
            try
            {
                clientInfo.StoreID = Dalvedex.Common.UserManager.CurrentStoreID;
                clientInfo.MachineName = CommonTool.ReplaceSpecialCh(Dalvedex.Common.CommonTool.GetMachineName());
                clientInfo.IP = CommonTool.GetLocalIP();
                clientInfo.HardwareID = CommonTool.GetHardwareID();
                clientInfo.WindowsVersion = CommonTool.GetOSVersion();
                clientInfo.Mode = Settings.GetLocalSetting<int>("runmode", 1);
                clientInfo.SoftVersion = CommonTool.GetLocalVersion();
                clientInfo.Bak1 = "";
                clientInfo.Bak2 = Settings.GetLocalSetting<string>("SerialNum", "").Trim();
                // For device role "1" the local dbconnection setting is included in Bak1, cut to
                // its first 300 characters.
                if (object.Equals(Settings.GetLocalSetting<string>("deviceactor", "0"), "1"))
                {
                    clientInfo.Bak1 = Settings.GetLocalSetting<string>("dbconnection", "");
                    if (clientInfo.Bak1.Length > 300)
                    {
                        clientInfo.Bak1 = clientInfo.Bak1.Substring(0, 300);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("UploadClass UploadClientInfo:\r\n" + ex.ToString());
                return false;
            }
            // A machine name that is empty after special characters are replaced stops the send
            // and returns false.
            if (string.IsNullOrWhiteSpace(clientInfo.MachineName)) {
                return false;
            }
     
            // The JSON is RSA-encrypted and posted as form data to the client-info handler.
            string reqStr = EncryptorManager.RSAEncrypt(JsonTool.Serialize(clientInfo));
            HandleResult<string> handleResult = WebTool.PostHttpResult<string>(Settings.ServerUrl + "/AjaxHandler.ashx?methodName=ClientInfoHandler",reqStr, true, "", "application/x-www-form-urlencoded");
            if (handleResult.CompleteSuccess)
            {
                key = "UploadClientInfoTime";
                // The time is saved only after success, so a failed send is retried on the next
                // call.
                Settings.SetLocalParam(key, DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
                return true;
            }
            else
            {
                Log.WriteLog("UploadClass UploadClientInfo:\r\n" + handleResult.Message);
                return false;
            }
        }
    }
}
