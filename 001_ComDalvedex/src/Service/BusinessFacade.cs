/*
 * Gives the front-end one static entry point for ordering, table-opening, discount, settlement,
 * upload, printing and WeiXin operations. Most members pass straight through to QianTai, DataTool,
 * BaseDataHandler, UploadClass, UploadDeskState, Printer or MessageListenerFactory, and use
 * EntityTool to convert between entity objects and the DataRow or dictionary forms those classes
 * take. Only a few members do their own work: the dish and dish-type queries, the order-dish reads
 * that share one command, and KaiTai, which builds an OrderInfo record and an OrderZhuoTai record
 * and inserts both through one DataManager.Insert call. The guqing upload, WeiXin start and stop,
 * and manual web-order fetch are queued on the thread pool and return at once. Shared state such
 * as the upload flag, the printer-resume flag and the desk upload lists lives in those other
 * classes.
 */
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Print;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading;

namespace Com.Dalvedex.Service
{
    /// <summary>
    /// Every member is static and the class declares no fields, so any state a caller sees comes
    /// from the classes it forwards to.
    /// </summary>
    public class BusinessFacade
    {
        #region 接口需求
        public static SortedList<string, OrderGuQing> GetGuQingList()
        {
            // QianTai returns raw rows keyed by string; each row is converted to an OrderGuQing
            // under the same key.
            SortedList<string, DataRow> tmpGuqingList = QianTai.GetGuQingList();
            // Because the source is also a SortedList, its keys are unique, so Add cannot hit a
            // duplicate here. An empty source gives an empty list, not null.
            SortedList<string, OrderGuQing> gList = new SortedList<string, OrderGuQing>();
            foreach (string key in tmpGuqingList.Keys)
            {
                OrderGuQing guQing = EntityTool.ToEntity<OrderGuQing>(tmpGuqingList[key]);
                gList.Add(key, guQing);
            }
            return gList;
        }

        public static bool HasGuQingDish(string dishid, decimal dishnum, out String reason)
        {
            // The reason text from QianTai is handed back to the caller through the out parameter
            // unchanged.
            return QianTai.HasGuQingDish(dishid, dishnum, out reason);
        }

        public static bool CheckUploadGuQing(List<OrderZhuoTaiDish> orderDishList, List<OrderPackageDishDetail> orderPackageDishList)
        {
            // Both entity lists are turned into dictionary lists first, because the QianTai check
            // works on that form rather than on entities.
            return QianTai.CheckUploadGuQing(EntityTool.ToDictionaryList(orderDishList), EntityTool.ToDictionaryList(orderPackageDishList));
        }

        /// <summary>
        /// 上传估清
        /// </summary>
        public static void UploadGuQing()
        {
            // The upload runs on a thread-pool thread, so this method returns before the upload
            // starts and gives the caller no result or completion signal. UploadGuQingData below
            // does the same work synchronously.
            ThreadPool.QueueUserWorkItem(o =>
            {
                UploadClass up = new UploadClass();
                up.UploadGuQingData("");
            });
        }
        #endregion
        public static string GetWMOrderContent()
        {
            return QianTai.GetWMOrderContent();
        }

        /// <summary>
        /// 检查是否完成日结
        /// 若 没做日结则记录数据
        /// </summary>
        public static bool IsFinishDailyBalance()
        {
            // Checks against the current time with needRecord set to true. The two-argument
            // overload lets the caller pick the date and whether to record. KaiTai calls this
            // form, so opening a table also triggers that recording path.
            return QianTai.IsFinishDailyBalance(DateTime.Now, true);
        }

        public static bool IsFinishDailyBalance(DateTime SettleDate, bool needRecord)
        {
            return QianTai.IsFinishDailyBalance(SettleDate, needRecord);
        }


        public static E_JZ_STATUS UploadData(bool isManual, string banciID = "")
        {
            // The facade takes isManual first, but UploadClass.UploadData takes banciID first, so
            // the arguments are swapped on the way through. A new UploadClass is created on every
            // call.
            return new UploadClass().UploadData(banciID, isManual);
        }


        /// <summary>
        /// 是否正在执行上传操作
        /// </summary>
        public static bool IsUploadingData
        {
            get
            {
                // isRunning is static on UploadClass, so it reflects work started by any
                // UploadClass instance, including the ones this facade creates for each call.
                return UploadClass.isRunning;
            }
        }

        /// <summary>
        /// 删除已上传的数据
        /// </summary>
        public static void DelUploadedData()
        {
            new UploadClass().DelUploadedData();
        }

        /// <summary>
        /// 获取全部菜品类型
        /// </summary>
        public static List<BaseDishType> GetAllDishType()
        {
            // Returns enabled dish types ordered by PrintOrder. The string from
            // QianTai.GetLocalDishTypeIDs is pasted verbatim into the NOT IN list, so it must
            // already be SQL list text. GetAllDish applies the same exclusion, so both lists cover
            // the same types.
            return EntityTool.ToList<BaseDishType>(DataTool.GetTable("BaseDishType", "IsEnable=1 AND UID NOT IN (" + QianTai.GetLocalDishTypeIDs() + ") ", "PrintOrder"));
        }

        public static List<BaseDish> GetAllDish()
        {
            // The inner join adds TypeName from BaseDishType. A dish is returned only when the
            // dish and its type are both enabled, the dish is not a package (IsPackage = 0) and
            // its type is not in the local list. Rows are sorted by the type's PrintOrder, then by
            // the dish's DisplayOrder.
            string sql = "SELECT BaseDish.*,BaseDishType.TypeName FROM BaseDish INNER JOIN " +
                " BaseDishType ON BaseDish.TypeID = BaseDishType.UID " +
                " WHERE BaseDish.IsEnable = 1 AND BaseDishType.IsEnable = 1 " +
                " AND BaseDish.IsPackage = 0 " +
                " AND BaseDishType.UID NOT IN (" + QianTai.GetLocalDishTypeIDs() + ")" +
                " ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder";
            return EntityTool.ToList<BaseDish>(DataManager.Instance.ExecuteQueryReturnTable(sql));
        }

        /// <summary>
        /// 恢复缓存中的打印数据
        /// </summary>
        public static void ResumePrinterData()
        {
            // Once a resume has succeeded, later calls return here at once, so cached print data
            // is resumed at most once after success.
            if (Printer.HasResumePrinterData)
            {
                return;
            }
            // The flag is set only when ResumeAllPrintData returns true, so a failed resume leaves
            // it false and the next call tries again.
            if (Printer.ResumeAllPrintData())
            {
                Printer.HasResumePrinterData = true;
            }
        }
        public static bool HasResumePrinterData
        {
            get { return Printer.HasResumePrinterData; }
        }

        public static bool IsNeedUploadDeskState
        {
            get { return UploadDeskState.NeedUpload; }
        }

        public static void InitUploadDeskState()
        {
            UploadDeskState.Init();
        }

        public static void UploadClearedDesks(object deskIDs)
        {
            // The cast to dynamic makes the AddToClearList overload be chosen at run time from the
            // actual type of deskIDs. If no overload matches that type, the runtime binder throws.
            UploadDeskState.GetInstance().AddToClearList((dynamic)deskIDs);
        }

        public static void UploadClearedOrder(string orderID)
        {
            UploadDeskState.GetInstance().AddToClearList(orderID);
        }

        public static void UploadDeskSpecialState(string orderID)
        {
            UploadDeskState.GetInstance().AddToUploadList(orderID);
        }

        /// <summary>
        /// 立即更新本地所有基础数据
        /// </summary>
        /// <returns></returns>
        public static bool UpdateAllBaseData()
        {
            return UpdateBaseData.UpdateAll();
        }

        public static bool UpdateRightData()
        {
            return UpdateBaseData.UpdateRightData();
        }

        /// <summary>
        /// 上传估清
        /// </summary>
        public static void UploadGuQingData()
        {
            // The synchronous form of UploadGuQing: the caller's thread is blocked until
            // UploadGuQingData returns.
            UploadClass ulc = new UploadClass();
            ulc.UploadGuQingData("");
        }

        /// <summary>
        /// 上传预约数据
        /// </summary>
        public static void UploadPreorderData(string preorderID)
        {
            UploadClass ulc = new UploadClass();
            ulc.UploadPreorder(preorderID);
        }

        public static string GenOrderCode()
        {
            return QianTai.GenOrderCode();
        }

        public static bool PostJiFen(string orderID, out String errorMessage)
        {
            return QianTai.PostJiFen(orderID, out errorMessage);
        }

        public static string JudgeAndCreateBanCi()
        {
            return QianTai.JudgeAndCreateBanCi();
        }

        /// <summary>
        /// 转换超时的估清菜品
        /// </summary>
        public static void TransferTimeOutGuQingDish()
        {
            QianTai.TransferTimeOutGuQingDish();
        }

        public static void CheckNotice()
        {
            AsynchronousOP.getInstance.CheckNotice(true);
        }

        /// <summary>
        /// 处理菜品折扣
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public static bool ApplyZheKouToDish(IDbCommand cmd, String orderID)
        {
            // This overload always passes hasSongDan as true and runs on the caller's command. The
            // overload without a command lets the caller choose, with true as the default.
            return QianTai.ApplyZheKouToDish(cmd, orderID, true);
        }

        public static bool ApplyZheKouToDish(String orderID, bool hasSongDan = true)
        {
            return QianTai.ApplyZheKouToDish(orderID, hasSongDan);
        }

        public static bool ApplySpecialZheKou(string orderID, bool isAttach, IDbCommand cmd, OrderZheKou drOrderZHeKou, bool hasSongDan = true)
        {
            return QianTai.ApplySpecialZheKou(orderID, isAttach, cmd, drOrderZHeKou, hasSongDan);
        }

        public static bool DelZheKou(OrderInfo orderInfo, bool hasSongDan = true)
        {
            return QianTai.DelZheKou(orderInfo, hasSongDan);
        }

        public static List<OrderZheKou> GetOrderZheKouList(string orderID)
        {
            return DataTool.GetOrderZheKouList(orderID);
        }

        public static bool UpdateOrderInfo(IDbCommand cmd, String orderID)
        {
            return QianTai.UpdateOrderInfo(cmd, orderID);
        }

        public static bool CalMoLingJieSuanMoney(IDbCommand cmd, String orderID, bool isCash, bool isAppyToWebOrder = false)
        {
            // Runs on the caller's command, so the work happens on that command's connection. The
            // overload below takes no command and leaves connection handling to QianTai.
            return QianTai.CalMoLingJieSuanMoney(cmd, orderID, isCash, isAppyToWebOrder);
        }

        public static bool CalMoLingJieSuanMoney(String orderID, bool isCash, bool isAppyToWebOrder = false)
        {
            return QianTai.CalMoLingJieSuanMoney(orderID, isCash, isAppyToWebOrder);
        }
        /// <summary>
        /// 查找订单的最大结账号
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public static int GetMaxJieSuanOrder(string orderID)
        {
            return QianTai.GetMaxJieSuanOrder(orderID);
        }


        /// <summary>
        /// 检查用户是否具有某权限
        /// </summary>
        public static bool HasRight(SysGroupUser user, E_SYSTEM_RIGHT right)
        {
            return BaseDataHandler.Instance.HasRight(user, right);
        }


        /// <summary>
        /// 根据用户ID 检查用户是否具有某权限
        /// </summary>
        public static bool HasRight(string userID, E_SYSTEM_RIGHT right)
        {
            return BaseDataHandler.Instance.HasRight(userID, right);
        }

        public static bool HasZheKouRight(string userID, string zhekouid)
        {
            return BaseDataHandler.Instance.HasZheKouRight(userID, zhekouid);
        }
        public static bool HasZheKouRight(string zhekouid)
        {
            // Without an explicit user this overload checks the logged-in user. When nobody is
            // logged in it returns false instead of throwing on user.UID.
            SysGroupUser user = UserManager.CurrentUser;
            if (object.Equals(null, user))
            {
                return false;
            }
            return BaseDataHandler.Instance.HasZheKouRight(user.UID, zhekouid);
        }

        /// <summary>
        /// 根据做法计算菜品当前的普通价格和做法价格之和
        /// </summary>
        public static Decimal CalPriceBaseZuoFa(OrderZhuoTaiDish orderDish, string zuoFaIDs)
        {
            return QianTai.CalPriceBaseZuoFa(orderDish, zuoFaIDs);
        }

        /// <summary>
        /// 送单并打印
        /// </summary>
        public static bool SongDanAndPrint(string orderID, string orderZhuoTaiID, List<OrderZhuoTaiDish> orderZhuoTaiDishs, List<OrderPackageDishDetail> orderPackageDishDetails, bool isPrint, string songDanUserID, string songDanName, bool isPrintRelated)
        {
            // Both entity lists are turned into dictionary lists before QianTai sends and prints
            // them.
            return QianTai.SongDanAndPrint(orderID, orderZhuoTaiID, EntityTool.ToDictionaryList<OrderZhuoTaiDish>(orderZhuoTaiDishs), EntityTool.ToDictionaryList<OrderPackageDishDetail>(orderPackageDishDetails), isPrint, songDanUserID, songDanName, isPrintRelated);
        }

        /// <summary>
        /// 送单并打印
        /// </summary>
        public static bool SongDanAndPrint(string orderID, string orderZhuoTaiID, List<OrderZhuoTaiDish> orderZhuoTaiDishs, List<OrderPackageDishDetail> orderPackageDishDetails, string songDanUserID, string songDanName)
        {
            return QianTai.SongDanAndPrint(orderID, orderZhuoTaiID, EntityTool.ToDictionaryList<OrderZhuoTaiDish>(orderZhuoTaiDishs), EntityTool.ToDictionaryList<OrderPackageDishDetail>(orderPackageDishDetails), songDanUserID, songDanName);
        }

        /// <summary>
        /// sql中调用
        /// </summary>
        public static bool SongDan(IDbCommand cmd, string orderID, List<OrderZhuoTaiDish> orderZhuoTaiDishs, List<OrderPackageDishDetail> orderPackageDishDetails, string songDanUserID, string songDanName)
        {
            return QianTai.SongDan(cmd, orderID, EntityTool.ToDictionaryList<OrderZhuoTaiDish>(orderZhuoTaiDishs), EntityTool.ToDictionaryList<OrderPackageDishDetail>(orderPackageDishDetails), songDanUserID, songDanName);
        }
        /// <summary>
        /// 取当前菜品的销售价格
        /// </summary>
        public static Decimal GetDishPrice(string deskID, string dishID, out bool isTeJia, out string cuXiaoFangAnID)
        {
            return QianTai.GetDishPrice(deskID, dishID, out isTeJia, out cuXiaoFangAnID);
        }

        public static bool FinishOrderAndContinuation(string orderID)
        {
            // The second and third arguments are fixed, so callers of this facade cannot change
            // them.
            return QianTai.FinishOrderAndContinuation(orderID, "", true);
        }

        public static bool CheckJieSuan(string orderID)
        {
            return QianTai.CheckJieSuan(orderID);
        }

        public static List<OrderZhuoTaiDish> GetOrderZhuoTaiDishList(string orderZhuoTaiID, bool hasSongDan)
        {
            // Opens a connection and a command, then hands off to the command overload so the
            // query runs on them.
            IDbConnection cnn = DataManager.Instance.GetConnection();
            IDbCommand cmd = null;
            try
            {
                cmd = cnn.CreateCommand();
                return GetOrderZhuoTaiDishList(cmd, orderZhuoTaiID, hasSongDan);
            }
            catch (Exception err)
            {
                Log.WriteLog("BusinessFacade GetOrderZhuoTaiDishList():" + err.ToString());
                // Any exception is logged and turned into null. A query with no matching rows
                // gives an empty list instead, so callers must handle both results.
                return null;
            }
            finally
            {
                // The finally block disposes the command, if one was created, and closes the
                // connection on every path, including the return inside try and the catch.
                if (!object.Equals(null, cmd))
                {
                    cmd.Dispose();
                }
                DataManager.Instance.CloseConnection(cnn);
            }
        }
        /// <summary>
        /// 取订单中已经送单的菜品
        /// </summary>
        public static List<OrderZhuoTaiDish> GetOrderZhuoTaiDishList(IDbCommand cmd, string orderZhuoTaiID, bool hasSongDan)
        {
            // hasSongDan picks the status filter: true gives "DishStatusID = 1" and false gives
            // "DishStatusID = 0", so rows with any other status are never returned by this
            // overload. orderZhuoTaiID is escaped before it is placed in the quoted literal.
            string Sql = "SELECT * FROM OrderZhuoTaiDish WHERE OrderZhuoTaiID ='" + EscapeSqlValue(orderZhuoTaiID) + "' AND DishStatusID = " + (hasSongDan ? 1 : 0).ToString();
            DataTable dt = DataManager.Instance.ExecuteQuery(cmd, Sql);
            if (dt.Rows.Count > 0)
            {
                return EntityTool.ToEntityList<OrderZhuoTaiDish>(dt);
            }
            else
            {
                // No rows gives a new empty list, never null.
                return new List<OrderZhuoTaiDish>();
            }
        }
        /// <summary>
        /// 取订单中全部的菜品
        /// </summary>
        public static List<OrderZhuoTaiDish> GetOrderZhuoTaiDishList(string orderZhuoTaiID)
        {
            // No status filter here, so dishes of every DishStatusID are returned.
            // ExecuteQueryReturnTable is used instead of a caller's command.
            string Sql = "SELECT * FROM OrderZhuoTaiDish WHERE OrderZhuoTaiID ='" + EscapeSqlValue(orderZhuoTaiID) + "'";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(Sql);
            if (dt.Rows.Count > 0)
            {
                return EntityTool.ToList<OrderZhuoTaiDish>(dt);
            }
            else
            {
                return new List<OrderZhuoTaiDish>();
            }
        }


        public static List<OrderPackageDishDetail> GetOrderPackageDishList(string orderZhuoTaiID, bool hasSongDan)
        {
            // Same connection, error and cleanup handling as GetOrderZhuoTaiDishList(string,
            // bool): an exception is logged and null is returned, and the connection is always
            // closed.
            IDbConnection cnn = DataManager.Instance.GetConnection();
            IDbCommand cmd = null;
            try
            {
                cmd = cnn.CreateCommand();
                return GetOrderPackageDishList(cmd, orderZhuoTaiID, hasSongDan);
            }
            catch (Exception err)
            {
                Log.WriteLog("BusinessFacade GetOrderZhuoTaiDishList():" + err.ToString());
                return null;
            }
            finally
            {
                if (!object.Equals(null, cmd))
                {
                    cmd.Dispose();
                }
                DataManager.Instance.CloseConnection(cnn);
            }
        }
        /// <summary>
        /// 取订单中已送单菜品
        /// </summary>
        public static List<OrderPackageDishDetail> GetOrderPackageDishList(IDbCommand cmd, string orderZhuoTaiID, bool hasSongDan)
        {
            // Same status rule as the dish query: hasSongDan true selects DishStatusID 1 and false
            // selects 0.
            string Sql = "SELECT * FROM OrderPackageDishDetail WHERE OrderZhuoTaiID ='" + EscapeSqlValue(orderZhuoTaiID) + "' AND DishStatusID = " + (hasSongDan ? 1 : 0).ToString();
            DataTable dt = DataManager.Instance.ExecuteQuery(cmd, Sql);
            if (dt.Rows.Count > 0)
            {
                return EntityTool.ToList<OrderPackageDishDetail>(dt);
            }
            else
            {
                return new List<OrderPackageDishDetail>();
            }
        }

        /// <summary>
        /// Prepares a value for a single-quoted SQL literal in the queries above.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            // A null input gives null back. String concatenation then puts nothing between the
            // quotes.
            if (value == null)
            {
                return null;
            }
            // Backslashes are doubled first, then single quotes are doubled. For example, O'Brien
            // becomes O''Brien, and a\'b becomes a\\''b.
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        public static OrderInfo GetOrderInfo(string orderID)
        {
            return EntityTool.ToEntity<OrderInfo>(DataTool.GetOrderInfo(orderID));
        }

        public static List<OrderZhuoTai> GetOrderZhuoTaiList(String orderID)
        {
            // The list of tables for the order comes from DataTool and is converted with
            // ToEntityList.
            return EntityTool.ToEntityList<OrderZhuoTai>(DataTool.GetOrderZhuoTaiList(orderID));
        }

        public static OrderZhuoTai GetOrderZhuoTai(String orderZhuoTaiID)
        {
            return EntityTool.ToEntity<OrderZhuoTai>(DataTool.GetOrderZhuoTai(orderZhuoTaiID));
        }

        public static SortedList<string, BaseDishCuXiaoDetail> GetCurrentCuXiaoDishList()
        {
            return BaseDataHandler.Instance.GetCurrentCuXiaoDishes();
        }

        /// <summary>
        /// 添加结算
        /// </summary>
        public static bool AddJieSuan(string orderID, string cwkmID, string cwkmName, decimal shoudao, decimal shishou, string desc, string memo1, string memo2, string memo3)
        {
            return QianTai.AddJieSuan(orderID, cwkmID, cwkmName, shoudao, shishou, desc, memo1, memo2, memo3);
        }

        /// <summary>
        /// 删除结帐
        /// </summary>
        public static bool RemovePayManner(String orderID, string jieSuanID, string related, out string errorMessage)
        {
            return QianTai.RemovePayManner(orderID, jieSuanID, related, out errorMessage);
        }

        /// <summary>
        /// 取菜品的配菜价格并联动削减菜品的价格
        /// </summary>
        public static Decimal GetPeiCaiMoney(OrderZhuoTaiDish parentDish)
        {
            // This overload converts the entity to a dictionary. The string overload below loads
            // the dish row by its UID instead. Both end in the same QianTai call.
            return QianTai.GetPeiCaiMoney(EntityTool.ToDictionary(parentDish));
        }

        public static Decimal GetPeiCaiMoney(string parentDishUID)
        {
            return QianTai.GetPeiCaiMoney(DataTool.GetOrderZhuoTaiDish(parentDishUID));
        }

        public static BasePrinter GetLocalPrinter()
        {
            return Printer.GetLocalPrinter();
        }

        public static OrderBanCi GetCurrentBanCi()
        {
            return QianTai.GetCurrentBanCi("");
        }

        public static BaseCaiWuKeMu GetSpecialCWKM(string cwkmName)
        {
            return EntityTool.ToEntity<BaseCaiWuKeMu>(DataTool.GetSpecialCWKM(cwkmName));
        }

        public static bool GenerateHuaCaiNum(out string huaCaiNum, out String errorMessage)
        {
            return QianTai.GenerateHuaCaiNum(out huaCaiNum, out errorMessage);
        }

        /// <summary>
        /// 手机开台
        /// </summary>
        public static bool KaiTai(string taiKa, int totalPeopleNum, string operatorId, out string orderZhuoTaiID, out string errorMessage)
        {
            // Both out parameters are set first so they have a value on every return path,
            // including the early failures.
            errorMessage = "";
            orderZhuoTaiID = "";
            // Opening a table is refused once the daily balance is done. Because this overload
            // passes needRecord as true, the check also takes QianTai's recording path when the
            // balance is not done.
            if (IsFinishDailyBalance())
            {
                errorMessage = "开台失败，您今天已经完成日结操作";
                return false;
            }

            // If operatorId matches no operator, the logged-in user is used for the names. If that
            // is null too, user.TrueName throws inside the try below, and the catch reports it
            // through errorMessage.
            SysGroupUser user = EntityTool.ToEntity<SysGroupUser>(DataTool.GetOperator(operatorId));
            if (object.Equals(null, user))
            {
                user = UserManager.CurrentUser;
            }

            try
            {
                // One timestamp string is reused for BeginTime, EndTime, AddTime and UpdateTime in
                // both records, so they all carry the same value.
                string currentTime = System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                Dictionary<string, object> kaiTaiOrderInfo = new Dictionary<string, object>();
                // A new GUID becomes the order UID. The table record's OrderID is set from it
                // further down, which links the two rows.
                kaiTaiOrderInfo["UID"] = CommonTool.GetGuid();
                kaiTaiOrderInfo["StoreID"] = UserManager.CurrentStoreID;
                kaiTaiOrderInfo["OrderCode"] = QianTai.GenOrderCode();
                kaiTaiOrderInfo["TMLCID"] = "";
                kaiTaiOrderInfo["IsMember"] = false;
                kaiTaiOrderInfo["IsFromWeb"] = false;
                kaiTaiOrderInfo["PriceType"] = 1;
                kaiTaiOrderInfo["TotalPeopleNum"] = totalPeopleNum;
                kaiTaiOrderInfo["MemberID"] = "";
                kaiTaiOrderInfo["MemberName"] = "";
                kaiTaiOrderInfo["MemberLevel"] = 0;
                // The enum value 已点单 is stored as its int value.
                kaiTaiOrderInfo["OrderStatus"] = (int)OrderInfo.E_ORDER_STATUS.已点单;
                kaiTaiOrderInfo["PreordainTypeID"] = "";
                kaiTaiOrderInfo["PreordainID"] = "";
                kaiTaiOrderInfo["OrderYuanShiMoney"] = 0;
                kaiTaiOrderInfo["OrderCostMoney"] = 0;
                kaiTaiOrderInfo["OrderShiJiMoney"] = 0;
                kaiTaiOrderInfo["OrderZheKouMoney"] = 0;
                kaiTaiOrderInfo["OrderYouMianMoney"] = 0;
                kaiTaiOrderInfo["OrderMoLingMoney"] = 0;
                kaiTaiOrderInfo["OrderMemberMoney"] = 0;
                kaiTaiOrderInfo["FaPiaoMoney"] = 0;
                kaiTaiOrderInfo["OrderDesc"] = "";
                kaiTaiOrderInfo["IsMerge"] = false;
                kaiTaiOrderInfo["MergeTag"] = "";
                kaiTaiOrderInfo["BeginTime"] = currentTime;
                kaiTaiOrderInfo["EndTime"] = currentTime;
                kaiTaiOrderInfo["FanJieSuanNum"] = 0;
                // AddUser, UpdateUser and WaiterID always store operatorId, even when the names
                // came from the fallback user.
                kaiTaiOrderInfo["AddUser"] = operatorId;
                kaiTaiOrderInfo["AddTime"] = currentTime;
                kaiTaiOrderInfo["AddName"] = user.TrueName;
                kaiTaiOrderInfo["UpdateUser"] = operatorId;
                kaiTaiOrderInfo["UpdateTime"] = currentTime;
                kaiTaiOrderInfo["Memo"] = "";
                kaiTaiOrderInfo["TaiKaHao"] = taiKa;
                kaiTaiOrderInfo["JieSuanUserID"] = "";
                kaiTaiOrderInfo["JieSuanUserName"] = "";
                kaiTaiOrderInfo["JieSuanTime"] = null;
                kaiTaiOrderInfo["BanCiHaoID"] = "";
                kaiTaiOrderInfo["BAK1"] = "";
                kaiTaiOrderInfo["BAK2"] = "";
                kaiTaiOrderInfo["BAK3"] = "";
                kaiTaiOrderInfo["LianTaiMark"] = "";
                Dictionary<string, object> zhuoTaiInfo = new Dictionary<string, object>();
                zhuoTaiInfo["UID"] = CommonTool.GetGuid();
                zhuoTaiInfo["StoreID"] = UserManager.CurrentStoreID;
                zhuoTaiInfo["OrderID"] = kaiTaiOrderInfo["UID"];
                zhuoTaiInfo["ZhuoTaiID"] = "";
                // The table has no ZhuoTaiID; the card number taiKa is used as ZhuoTaiName.
                zhuoTaiInfo["ZhuoTaiName"] = taiKa;
                zhuoTaiInfo["ZTPeopleNum"] = totalPeopleNum;
                zhuoTaiInfo["ZhuoTaiDishOrder"] = 0;
                zhuoTaiInfo["WaiterID"] = operatorId;
                zhuoTaiInfo["WaiterName"] = user.TrueName;
                zhuoTaiInfo["Memo"] = "";
                zhuoTaiInfo["AddUser"] = operatorId;
                zhuoTaiInfo["AddTime"] = currentTime;
                zhuoTaiInfo["UpdateUser"] = operatorId;
                zhuoTaiInfo["UpdateTime"] = currentTime;

                // Each record is serialized to a JSON string and wrapped in a one-element array,
                // which is the form DataManager.Insert takes for each table.
                List<string> dataList = new List<string>();
                dataList.Add(JsonTool.Serialize(kaiTaiOrderInfo));
                List<string> dataList2 = new List<string>();
                dataList2.Add(JsonTool.Serialize(zhuoTaiInfo));

                // Both tables are written through one Insert call. orderZhuoTaiID is filled only
                // when Insert returns true.
                if (DataManager.Instance.Insert("OrderInfo", dataList.ToArray(), "OrderZhuoTai", dataList2.ToArray()))
                {
                    orderZhuoTaiID = zhuoTaiInfo["UID"].ToString();
                    return true;
                }
                else
                {
                    errorMessage = "开台失败，数据库操作不成功";
                    return false;
                }
            }
            catch (Exception err)
            {
                Log.WriteLog("MobileInterface KaiTaiByMobile():\r\n" + err.ToString());
                // Exceptions, including the null-user case above, come back as false with
                // err.Message in errorMessage instead of being thrown.
                errorMessage = "开台失败，原因：" + err.Message;
                return false;
            }
        }


        public static bool ResumeDuiZhangDanState(string orderID)
        {
            return QianTai.ResumeDuiZhangDanState(orderID);
        }

        /// <summary>
        /// 打印 送单单据
        /// </summary>
        public static void PrintSongDanDanJu(string orderID, string orderZhuoTaiID, List<OrderZhuoTaiDish> orderZhuoTaiDishs, List<OrderPackageDishDetail> orderPackageDishDetails, SysGroupUser songDanUser)
        {
            // Passes songDanUser.TrueName, so a null songDanUser throws here before QianTai is
            // called.
            QianTai.PrintSongDanDanJu(orderID, orderZhuoTaiID, EntityTool.ToDictionaryList<OrderZhuoTaiDish>(orderZhuoTaiDishs), EntityTool.ToDictionaryList<OrderPackageDishDetail>(orderPackageDishDetails), songDanUser.TrueName, 1);
        }

        public static bool AddZengSong(OrderZhuoTaiDish orderDish, decimal number, string zengsongReson)
        {
            return QianTai.AddZengSong(orderDish, number, zengsongReson);
        }

        public static BaseZheKouTemplate GetZheKou(string zhekouID)
        {
            return DataTool.GetZheKou(zhekouID);
        }

        public static bool AddOrderZheKou(BaseZheKouTemplate selectZheKouTemplete, OrderInfo orderInfo, string shouQuanRen, int source, string memo)
        {
            return QianTai.AddOrderZheKou(selectZheKouTemplete, orderInfo, shouQuanRen, source, memo);
        }
        /// <summary>
        /// 更新折扣
        /// </summary>
        public static bool UpdateOrderZheKou(OrderZheKou orderZheKou, BaseZheKouTemplate selectZheKouTemplete, OrderInfo orderInfo, string shouQuanRen, int source, string memo, bool IsAttach)
        {
            return QianTai.UpdateOrderZheKou(orderZheKou, selectZheKouTemplete, orderInfo, shouQuanRen, source, memo, IsAttach);
        }

        public static BaseCanBie GetCurrentCanBie()
        {
            return DataTool.GetCurrentCanBie();
        }

        /// <summary>
        /// 通过授权码取得授权人员
        /// </summary>
        /// <param name="shouQuanCode"></param>
        /// <returns></returns>
        public static SysGroupUser GetOperatorByshouQuanCode(String shouQuanCode)
        {
            return DataTool.GetOperatorByshouQuanCode(shouQuanCode);
        }

        /// <summary>
        /// 菜品退菜
        /// </summary>
        public static ResponsedResult TuiDan(String orderZTDishID, decimal tuicaiNum, string reason, string opID)
        {
            return QianTai.TuiDan(orderZTDishID, tuicaiNum, reason, opID);
        }

        public static void SetPrintStatusChanged(Printer.PrintEventHanler handler)
        {
            // Each call adds another subscription to the static event. Passing the same handler
            // twice makes it run twice for each status change.
            Printer.PrintStatusChanged += handler;
        }

        /// <summary>
        /// 取本地台区列表
        /// </summary>
        public static string GetLocalTMLCIDs()
        {
            return QianTai.GetLocalTMLCIDs();
        }

        /// <summary>
        /// 提供事件机制 用以在主界面上显示更新数据
        /// </summary>
        /// <param name="handler"></param>
        public static void SetUpdateBaseDataEvent(UpdateBaseDataCompleteDelegate handler)
        {
            // Registers a handler with UpdateBaseData so the main screen can show updated data.
            UpdateBaseData.SetUpdateBaseDataEvent(handler);
        }

        /// <summary>
        /// 送单后相关操作
        /// </summary>
        public static void SongDanPostOperation(string orderID, string batchNo)
        {
            QianTai.SongDanPostOperation(orderID, batchNo);
        }

        /// <summary>
        /// 录入有免
        /// </summary>
        public static bool RecordYouMian(String orderID, string orderCode, decimal youMianMoney, out string errorMsg)
        {
            return QianTai.RecordYouMian(orderID, orderCode, youMianMoney, out errorMsg);
        }

        public static void StartWeiXin()
        {
            // The listener is started on a thread-pool thread, while the WeiXin timer starts on
            // the calling thread. The timer can therefore be running before the listener has
            // finished starting.
            ThreadPool.QueueUserWorkItem(o =>
            {
                MessageListenerFactory.Start(false);
            });
            TimerEvent.Instance.StartWeiXinTimer();
        }

        public static void StopWeiXin()
        {
            // Stopping mirrors StartWeiXin: the listener stops in the background and the timer
            // stops at once on the calling thread.
            ThreadPool.QueueUserWorkItem(o =>
            {
                MessageListenerFactory.Stop();
            });
            TimerEvent.Instance.StopWeiXinTimer();
        }

        public static E_MESSAGE_CONNECT_STATE GetMessageConnectStatus()
        {
            return MessageListenerFactory.GetStatus();
        }

        /// <summary>
        /// 设置一个当微信连接发生变化时需要通知的事件，可由界面层实现此事件，从而显示相应的信息
        /// </summary>
        /// <param name="handler"></param>
        public static void setMessageBlockEvent(ConnectionBlockHandler handler)
        {
            // The handler is called when the WeiXin connection state changes, so the UI can show
            // it.
            MessageListenerFactory.SetBlockNotifyEvent(handler);
        }

        public static void StartMessageListener()
        {
            // Unlike StartWeiXin, this starts the listener synchronously with true as its argument
            // and does not touch the timer.
            MessageListenerFactory.Start(true);
        }

        /// <summary>
        /// 主动获取微信端订单
        /// </summary>
        public static void GetWeiXinOrderManual()
        {
            // The web-order fetch runs on a thread-pool thread, so this method returns before any
            // order has been fetched.
            ThreadPool.QueueUserWorkItem(o =>
            {
                WebOrderHandler.GetWebOrderManual();
            });
        }
    }
}
