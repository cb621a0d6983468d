/*
 * Static helpers on QianTai read order, table and side-dish rows, find or open the current user's
 * OrderBanCi record, mark dishes as sent, and reprice orders. Most reads build SQL text with each
 * string value passed through SqlText, then turn the DataTable into dictionaries or entities. Many
 * methods come in pairs: one opens its own connection under a DataManager lock (and, for writes, a
 * transaction), then calls the overload that takes an IDbCommand, which does the work inside the
 * caller's transaction. SongDan chains UpdateOrderDishSongDanState, CalculateOrder and the GuQing
 * update on one command, so all of them share one transaction. Printing is a separate entry point
 * that takes no command.
 */
namespace Com.Dalvedex.Business
{
    using Com.Dalvedex.Common;
    using Com.Dalvedex.Data;
    using Com.Dalvedex.Handlers;
    using Com.Dalvedex.Print;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Threading;

    public partial class QianTai
    {
        /// <summary>
        /// 获取订单-桌台基本信息
        /// </summary>
        /// <param name="zhuoTaiID">订单-桌台-UID</param>
        /// <returns>基本信息</returns>
        public static Dictionary<string, object> GetOrderZhuoTaiBaseZhuoTaiID(string zhuoTaiID)
        {
            // Returns null instead of querying for a blank id, so callers must handle null both
            // for a blank id and for a missing row.
            if (string.IsNullOrWhiteSpace(zhuoTaiID))
            {
                return null;
            }

            // Only the first matching row is used; if several OrderZhuoTai rows share this
            // ZhuoTaiID, which one comes back depends on the order in which the database returns
            // rows.
            string sql = $"SELECT * FROM OrderZhuoTai with(nolock) WHERE ZhuoTaiID ='{SqlText(zhuoTaiID)}'";
            DataTable orderZhuoTai = DataManager.Instance.ExecuteQueryReturnTable(sql);
            // Equals(null, x) is the static object.Equals, which is true only when x is null, so
            // this guards against a null table before Rows is read.
            if (!Equals(null, orderZhuoTai) && orderZhuoTai.Rows.Count > 0)
            {
                return orderZhuoTai.Rows[0].ToDictionary();
            }
            return null;
        }

        /// <summary>
        /// 获取订单配菜
        /// </summary>
        public static OrderPackageDishDetail GetOrderPackageDishDetail(string orderPackageDishID)
        {
            return EntityTool.GetEntity<OrderPackageDishDetail>($"UID ='{SqlText(orderPackageDishID)}'", "");
        }

        /// <summary>
        /// 转义SQL字符串常量中的单引号
        /// </summary>
        private static string SqlText(string value)
        {
            // Doubles each single quote so that it's becomes it''s and stays inside the quoted SQL
            // literal. Null passes through, and string interpolation renders null as empty, so the
            // literal becomes ''.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 获取订单桌台菜品的配菜菜品
        /// </summary>
        /// <param name="orderZhuoTaiDishID">桌台菜品ID</param>
        /// <param name="hasSongDan">是否已经下单</param>
        /// <returns>配菜列表</returns>
        public static List<OrderPackageDishDetail> GetOrderPackageDishDetailList(string orderZhuoTaiDishID, bool hasSongDan)
        {
            // hasSongDan picks the side of the DishStatusID test: true returns only rows with
            // status 1, false returns rows with any other status. In SQL, a row whose status is
            // NULL matches neither side.
            return EntityTool.GetEntityListExtra<OrderPackageDishDetail>(
                $"SELECT * FROM OrderPackageDishDetail with(nolock) WHERE OrderZhuoTaiDishID ='{SqlText(orderZhuoTaiDishID)}' "
                + (hasSongDan ? " AND DishStatusID = 1" : " AND DishStatusID <> 1"));
        }

        /// <summary>
        /// 获取订单桌台菜品的配菜菜品
        /// </summary>
        /// <param name="orderZhuoTaiDishID">桌台菜品ID</param>
        /// <param name="condition">条件字符串</param>
        /// <returns>配菜列表</returns>
        public static List<Dictionary<string, Object>> GetOrderPackageDishList(string orderZhuoTaiDishID, string condition = "")
        {
            // condition is appended after AND exactly as given, with no escaping, so callers must
            // pass complete SQL text with their own quoting, for example DishStatusID = 1.
            string sql =
                $"SELECT * FROM OrderPackageDishDetail with(nolock) WHERE OrderZhuoTaiDishID ='{SqlText(orderZhuoTaiDishID)}' "
                + (!string.IsNullOrWhiteSpace(condition) ? " AND " + condition : "");
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (!Equals(null, dt) && dt.Rows.Count > 0)
            {
                return dt.ToDictionaryList();
            }
            // Returns an empty list, not null, when nothing matches, so callers can iterate
            // without a null check.
            return new List<Dictionary<string, object>>();
        }

        /// <summary>
        /// 获取订单桌台下的配菜菜品
        /// </summary>
        /// <param name="orderZhuoTaiID">订单桌台ID</param>
        /// <param name="hasSongDan">是否已经下单</param>
        /// <returns>配菜列表</returns>
        public static List<Dictionary<string, Object>> GetOrderPackageDishList(string orderZhuoTaiID, bool hasSongDan)
        {
            // Uses the same status split as above but filters on OrderZhuoTaiID, so it returns the
            // side dishes of every dish on that order table rather than of a single dish.
            string sql =
                $"SELECT * FROM OrderPackageDishDetail with(nolock) WHERE OrderZhuoTaiID ='{SqlText(orderZhuoTaiID)}' "
                + (hasSongDan ? " AND DishStatusID = 1" : " AND DishStatusID <> 1");
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (!Equals(null, dt) && dt.Rows.Count > 0)
            {
                return dt.ToDictionaryList();
            }
            return new List<Dictionary<string, Object>>();
        }

        /// <summary>
        /// 获取订单桌台下的配菜菜品
        /// </summary>
        /// <param name="cmd">access数据库command对象</param>
        /// <param name="orderZhuoTaiID">订单桌台ID</param>
        /// <param name="hasSongDan">是否已经下单</param>
        /// <returns>配菜列表</returns>
        public static List<Dictionary<string, Object>> GetOrderPackageDishList(IDbCommand cmd, string orderZhuoTaiID, bool hasSongDan)
        {
            string sql =
                $"SELECT * FROM OrderPackageDishDetail with(nolock) WHERE OrderZhuoTaiID ='{SqlText(orderZhuoTaiID)}' "
                + (hasSongDan ? " AND DishStatusID = 1" : " AND DishStatusID <> 1");
            // Runs on the caller's command, so the read sees rows already written earlier in the
            // caller's transaction and reuses its connection.
            DataTable dt = DataManager.Instance.ExecuteQuery(cmd, sql);
            if (!Equals(null, dt) && dt.Rows.Count > 0)
            {
                return dt.ToDictionaryList();
            }
            return new List<Dictionary<string, Object>>();
        }

        /// <summary>
        /// 获取订单桌台下的配菜菜品
        /// </summary>
        /// <param name="cmd">access数据库command对象</param>
        /// <param name="orderID">订单ID</param>
        /// <param name="userID">点菜员工ID</param>
        /// <param name="hasSongDan">是否已经下单</param>
        /// <returns>配菜列表</returns>
        public static List<Dictionary<string, Object>> GetOrderPackageDishList(IDbCommand cmd, string orderID, string userID, bool hasSongDan)
        {
            string sql =
                $"SELECT * FROM OrderPackageDishDetail with(nolock) WHERE OrderID ='{SqlText(orderID)}' "
                + (hasSongDan ? " AND DishStatusID = 1" : " AND DishStatusID <> 1");
            // The AddUser filter is added only when system config IsDianCaiBaseLoginUserForDinner
            // is "1" and userID is not blank. Otherwise every matching side dish of the order is
            // returned, whoever added it.
            if (Equals(Settings.GetSystemConfig("IsDianCaiBaseLoginUserForDinner", "0"), "1") && !string.IsNullOrWhiteSpace(userID))
            {
                sql += $" AND AddUser = '{SqlText(userID)}'";
            }
            DataTable dt = DataManager.Instance.ExecuteQuery(cmd, sql);
            if (!Equals(null, dt) && dt.Rows.Count > 0)
            {
                return dt.ToDictionaryList();
            }
            return new List<Dictionary<string, Object>>();
        }

        /// <summary>
        /// 获取订单中关联该配菜的所有订单桌台菜品
        /// </summary>
        /// <param name="parentDishID">配菜套菜ID</param>
        /// <param name="hasSongDan">是否已经下单</param>
        public static List<OrderZhuoTaiDish> GetPeiCaiDishesRelatedOrder(string parentDishID, bool hasSongDan)
        {
            // IFNULL turns a null ParentID into an empty string, so passing an empty parentDishID
            // matches dishes that have no ParentID at all.
            string sql = $"SELECT * FROM OrderZhuoTaiDish with(nolock) WHERE IFNULL(ParentID,'') = '{SqlText(parentDishID)}' "
                         + (hasSongDan ? " AND DishStatusID = 1" : " AND DishStatusID <> 1");
            // Each returned row is mapped onto an OrderZhuoTaiDish entity.
            return DataManager.Instance.ExecuteQueryReturnTable(sql).ToList<OrderZhuoTaiDish>();
        }

        /// <summary>
        /// 获取结算方式
        /// </summary>
        /// <param name="jieSuanID">订单结算ID</param>
        /// <returns>订单结算方式列表</returns>
        public static Dictionary<string, object> GetOrderJieSuan(string jieSuanID)
        {
            // Like the other single-row readers, this returns the first row as a dictionary, or
            // null when no row has that UID.
            string sql = "SELECT * FROM OrderJieSuan with(nolock) WHERE UID ='" + SqlText(jieSuanID) + "'";
            System.Data.DataTable orderJieSuan = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (!Equals(null, orderJieSuan) && orderJieSuan.Rows.Count > 0)
            {
                return orderJieSuan.Rows[0].ToDictionary();
            }
            return null;
        }

        /// <summary>
        /// 获取群组用户
        /// </summary>
        public static SysGroupUser GetGroupUser(string userUID)
        {
            return BaseDataHandler.Instance.GetGroupUser(userUID);
        }

        /// <summary>
        /// 获取桌台
        /// </summary>
        /// <param name="zhuoTaiID">桌台UID</param>
        /// <returns>基础数据桌台实体</returns>
        public static BaseZhuoTai GetBaseZhuoTai(string zhuoTaiID)
        {
            if (string.IsNullOrWhiteSpace(zhuoTaiID))
            {
                return null;
            }
            // A blank id returns null before any lookup; otherwise the id is passed as the first
            // argument together with the escaped where clause.
            return EntityTool.GetEntityUseCache<BaseZhuoTai>(zhuoTaiID, $"UID ='{SqlText(zhuoTaiID)}'", "");
        }

        /// <summary>
        /// 获取菜品
        /// </summary>
        /// <param name="dishID">菜品ID</param>
        /// <returns>菜品实体</returns>
        public static BaseDish GetBaseDish(string dishID)
        {
            return BaseDataHandler.Instance.GetBaseDish(dishID);
        }

        /// <summary>
        /// 获取临时套菜信息
        /// </summary>
        public static BaseDish GetTempTaoCan()
        {
            // Keeps only dishes flagged both IsPackage and IsTemp. When several match, the first
            // in list order is returned; when none match, null is returned.
            List<BaseDish> tempTaoCans = BaseDataHandler.Instance.GetBaseDishList().Where(o => o.IsPackage && o.IsTemp).ToList();
            if (tempTaoCans.Count()>0)
            {
                return tempTaoCans.First();
            }
            return null;
        }

        /// <summary>
        /// 获取操作员
        /// </summary>
        /// <param name="userUID">操作员ID</param>
        /// <returns>操作员</returns>
        public static SysGroupUser GetOperator(string userUID)
        {
            return GetGroupUser(userUID);
        }

        /// <summary>
        /// 获取当前用户下的班次ID
        /// </summary>
        /// <param name="needCreate">没有时是否需要创建新的班次信息</param>
        public static string GetCurrentBanCiID(bool needCreate = true)
        {
            // needCreate only matters when no open record is found. An empty string, not null,
            // stands for both "none and not created" and "creation failed".
            var curBanci = GetCurrentBanCi();
            if (Equals(null, curBanci))
            {
                if (needCreate)
                {
                    var newBanci = CreateNewBanCi();
                    if (newBanci == null)
                        return "";
                    return newBanci.UID;
                }
                return "";
            }
            return curBanci.UID;
        }

        /// <summary>
        /// 获取当前用户下的班次ID
        /// </summary>
        /// <param name="cmd">access数据库command对象</param>
        public static string GetCurrentBanCiID(IDbCommand cmd)
        {
            // needCreate defaults to true, so this overload may insert a new OrderBanCi row inside
            // the caller's transaction.
            return GetCurrentBanCiID(cmd, true);
        }
        /// <summary>
        /// 获取当前用户下的班次ID
        /// </summary>
        /// <param name="cmd">access数据库command对象</param>
        /// <param name="needCreate">没有时是否需要创建新的班次信息</param>
        public static string GetCurrentBanCiID(IDbCommand cmd, bool needCreate)
        {
            var curBanci = GetCurrentBanCi(cmd);
            if (Equals(null, curBanci))
            {
                if (needCreate)
                {
                    // Creation runs on the caller's command, so the new rows commit or roll back
                    // with the caller's transaction. Unlike the parameterless CreateNewBanCi, no
                    // upload is queued.
                    var newBanci = CreateNewBanCi(cmd);
                    if (newBanci == null)
                        return "";
                    return newBanci.UID;
                }
                return "";
            }
            return curBanci.UID;
        }

        /// <summary>
        /// 获取当前用户下的班次
        /// </summary>
        public static OrderBanCi GetCurrentBanCi(string userID ="")
        {
            // Holds the data lock for the whole read. This is a different lock object from the
            // transaction lock that CreateNewBanCi and CalculateOrder take.
            lock (DataManager.GetLockedDataObject())
            {
                IDbConnection conn = null;
                IDbCommand cmd = null;
                try
                {
                    conn = DataManager.Instance.GetConnection();
                    cmd = conn.CreateCommand();
                    return GetCurrentBanCi(cmd, userID);
                }
                catch (Exception ex)
                {
                    // A failure is logged and reported as null, which callers handle the same way
                    // as "no open record". With needCreate true, GetCurrentBanCiID then goes on to
                    // create one.
                    Log.WriteLog($"QianTai GetCurrentBanCi() : \r\n{ex.ToString()}");
                    return null;
                }
                finally
                {
                    // The command is disposed before the connection is handed back through
                    // CloseConnection.
                    if (!Equals(null, cmd))
                    {
                        cmd.Dispose();
                    }
                    DataManager.Instance.CloseConnection(conn);
                }
            }
        }

        /// <summary>
        /// 获取当前用户下的班次
        /// </summary>
        public static OrderBanCi GetCurrentBanCi(IDbCommand cmd, string userID="")
        {
            OrderBanCi curBanci = null;
            string userUID = "";
            // An explicit userID takes precedence over the logged-in user. When neither is set, no
            // query runs and null is returned.
            if (!string.IsNullOrWhiteSpace(userID))
            {
                userUID = userID;
            }
            else
            {
                userUID = UserManager.CurrentUserID;
            }
            if (!string.IsNullOrEmpty(userUID))
            {
                // The user row is read first, so no OrderBanCi query runs for an id that has no
                // SysGroupUser row. The OrderBanCi filter then uses the UID stored on that row.
                SysGroupUser userInfo = EntityTool.GetEntity<SysGroupUser>(cmd, $"UID = '{SqlText(userUID)}'");
                if (!Equals(null, userInfo))
                {
                    // The open record is the one for this user with IfJieBan=0.
                    curBanci = EntityTool.GetEntity<OrderBanCi>(cmd, $"UserID='{SqlText(userInfo.UID)}' AND IfJieBan=0");
                }
            }
            return curBanci;
        }

        /// <summary>
        /// 创建新班次
        /// </summary>
        public static OrderBanCi CreateNewBanCi()
        {
            OrderBanCi orderBanci = null;
            // Takes the transaction lock, the same one CalculateOrder takes, so these two write
            // paths are serialized with each other within the process.
            lock (DataManager.GetLockedTransObject())
            {
                IDbConnection conn = null;
                IDbTransaction trans = null;
                try
                {
                    conn = DataManager.Instance.GetConnection();
                    trans = DataManager.Instance.BeginTrans(conn);
                    IDbCommand cmd = conn.CreateCommand();
                    cmd.Transaction = trans;
                    // A null from the command overload means a precondition failed or the batch
                    // did not apply, and it leads to a rollback.
                    orderBanci = CreateNewBanCi(cmd);
                    if (!Equals(null, orderBanci))
                    {
                        DataManager.Instance.CommitTrans(trans);
                        // The upload is queued on a thread-pool thread only after commit, so the
                        // caller does not wait for it and the new rows are already committed. The
                        // false argument is passed as is.
                        ThreadPool.QueueUserWorkItem(o =>
                        {
                            new UploadClass().UploadData(false);
                        });
                    }
                    else
                    {
                        DataManager.Instance.RollbackTrans(trans);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLog($"QianTai CreateNewBanCi():\r\n{ex.ToString()}");
                    DataManager.Instance.RollbackTrans(trans);
                }
                finally
                {
                    DataManager.Instance.CloseConnection(conn);
                }
            }
            return orderBanci;
        }

        /// <summary>
        /// 创建新班次
        /// <paramref name="cmd">Access数据库操作对象</paramref>
        public static OrderBanCi CreateNewBanCi(IDbCommand cmd)
        {
            // When IfDailyBalance is "1", the daily balance status for today's CanBie date is
            // first set to 未日结. If that fails, no record is created and null is returned.
            if (Settings.GetSystemConfig("IfDailyBalance", "0").Equals("1"))
            {
                if (!SetDailyBalanceStatus(cmd, CanBieHandler.Instance.GetCanBieDate(DateTime.Now).Date, QianTai.E_DAILY_BALANCE_STATUS.未日结))
                {
                    return null;
                }
            }
            // The new record is always for the logged-in user, even when GetCurrentBanCi was
            // called with another userID.
            string userID = Com.Dalvedex.Common.UserManager.CurrentUserID;
            if (string.IsNullOrWhiteSpace(userID))
            {
                return null;
            }
            SysGroupUser user = BaseDataHandler.Instance.GetGroupUser(userID);
            if (Equals(null, user))
            {
                return null;
            }
            OrderBanCi newBanCi = new OrderBanCi();
            newBanCi.UID = CommonTool.GetGuid();
            newBanCi.UserID = userID;
            newBanCi.UserName = user.TrueName;
            newBanCi.StartTime = DateTime.Now;
            // The record starts open: EndTime equals StartTime, IfJieBan and IfJiaoZhang are
            // false, and JiaoZhangMoney is zero.
            newBanCi.EndTime = newBanCi.StartTime;
            // BanCiHao is StartTime written to the second as yyyyMMddHHmmss, so a start at
            // 14:05:09 gives a number ending in 140509.
            newBanCi.BanCiHao = newBanCi.StartTime.ToString("yyyyMMddHHmmss");
            newBanCi.IfJieBan = false;
            newBanCi.IfJiaoZhang = false;
            // StoreID is copied from the user row, so the record belongs to that user's store.
            newBanCi.StoreID = user.StoreID;
            newBanCi.JiaoZhangMoney = 0;
            newBanCi.AddTime = newBanCi.StartTime;
            newBanCi.AddUser = userID;
            List<string> batchSql = new List<string>();
            // The row is inserted and then copied into HisOrderBanCi by UID with SELECT *, which
            // requires both tables to have the same column count and order. Both statements run as
            // one batch on the caller's command.
            batchSql.Add(newBanCi.InsertSql);
            batchSql.Add($"INSERT INTO HisOrderBanCi SELECT * FROM OrderBanCi WHERE UID='{newBanCi.UID}'");
            if (DataManager.Instance.ExecuteBatch(cmd, batchSql.ToArray()))
            {
                // The operation log is written only after the batch succeeds, while the caller's
                // transaction is still uncommitted.
                Log.WriteOperationLog(E_LOG_SOURCE.经营, $"【{newBanCi.UserName}】【{user.UserID}】创建班次【{newBanCi.BanCiHao}】", "", "");
                return newBanCi;
            }
            return null;
        }

        /// <summary>
        /// 获取班次实体
        /// </summary>
        /// <typeparam name="T">班次类型</typeparam>
        /// <param name="banciID">班次ID</param>
        /// <returns>班次实体</returns>
        public static T GetBanCi<T>(string banciID) where T : new()
        {
            // The table name comes from typeof(T).Name, so T must be an entity class named exactly
            // like its table, such as OrderBanCi.
            return Com.Dalvedex.Common.EntityTool.GetEntityExtra<T>(
                $"SELECT * FROM {typeof(T).Name} WHERE UID ='{SqlText(banciID)}'");
        }

        /// <summary>
        /// 判断当前班次，不存在的话，新建班次
        /// </summary>
        /// <returns>当前班次ID</returns>
        public static string JudgeAndCreateBanCi()
        {
            // Returns the open record's UID and creates a record when none exists. An existing
            // record is first checked by CheckBanCi, which may close a record from an earlier
            // CanBie date automatically.
            var curBanci = GetCurrentBanCi();
            if (Equals(null, curBanci))
            {
                curBanci = CreateNewBanCi();
                if (Equals(null, curBanci))
                {
                    return "";
                }
                else
                {
                    return curBanci.UID;
                }
            }
            else
            {
                string errorMessage = "";
                if (CheckBanCi(curBanci, out errorMessage))
                {
                    // If the record is marked closed once CheckBanCi returns, the method calls
                    // itself to look again, and that call creates a new record when no open one
                    // remains.
                    if (curBanci.IfJieBan)
                    {
                        return JudgeAndCreateBanCi();
                    }
                    return curBanci.UID;
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(errorMessage))
                    {
                        // The message is JavaScript-escaped before it is placed inside the
                        // single-quoted alert, so quotes and the \r\n breaks in CheckBanCi
                        // messages stay inside the string.
                        DesktopInterop.LoadUrl($"javascript:alert('{System.Web.HttpUtility.JavaScriptStringEncode(errorMessage)}')");
                        Log.WriteLog($"QianTai judgeAndCreateBanCi():{errorMessage}");
                    }
                    // An empty string on failure matches what the other BanCi id helpers return.
                    return "";
                }
            }
        }

        /// <summary>
        /// 检测班次是否正常
        /// </summary>
        /// <param name="curBanci">当前班次</param>
        /// <param name="errorMessage">错误消息</param>
        /// <returns>班次是否正常</returns>
        public static bool CheckBanCi(OrderBanCi curBanci, out string errorMessage)
        {
            errorMessage = "";
            if (Equals(null, curBanci))
            {
                errorMessage = "空班次";
                return false;
            }
            // Both times are mapped through GetCanBieDate, so the comparison is between CanBie
            // dates rather than raw timestamps.
            DateTime banciTime = curBanci.StartTime;
            DateTime banciDate = CanBieHandler.Instance.GetCanBieDate(banciTime);
            DateTime curDate = CanBieHandler.Instance.GetCanBieDate(DateTime.Now);
            // Only a record from an earlier CanBie date fails. Automatic closing is tried only
            // when IfBlind is "0" and IsAutoJieBanYesterday is "1"; if it succeeds, the code falls
            // through to return true.
            if (curDate > banciDate)
            {
                // 存在昨日班次未结班
                if (string.Equals(Settings.GetSystemConfig("IfBlind", "0"), "0") && Settings.GetSystemConfig("IsAutoJieBanYesterday", "0") == "1")
                {
                    //自动结算班次
                    HandleResult handleResult = new BanCiHandler().JieBanExtra(curBanci, 0);
                    if (!handleResult.CompleteSuccess)
                    {
                        // Both failure messages end with the same instruction text; the
                        // automatic-close message puts the HandleResult reason in front of it.
                        errorMessage = $"自动结班失败，原因：\r\n{handleResult.Message}";
                        errorMessage += $"\r\n【{banciDate.ToString("yyyy-MM-dd")}】还有未结班的班次，请先结班，否则无法完成结算！";
                        return false;
                    }                    
                }
                else
                {
                    //手工结班
                    errorMessage = $"【{banciDate.ToString("yyyy-MM-dd")}】还有未结班的班次，请先结班，否则无法完成结算！";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 更新订单配菜的送单状态
        /// </summary>
        protected static bool UpdateOrderDishSongDanState(IDbCommand cmd,
            List<Dictionary<string, object>> orderZhuoTaiDishs, List<Dictionary<string, object>> orderPackageDishDetails,
            string songDanUserID, string songDanName, string batchNo = "")
        {
            // Builds one SQL batch. Each unsent dish gets an UPDATE that marks it sent plus a
            // Memo2 marker, and each unsent side dish gets one UPDATE. Notice-record inserts are
            // placed at the front and order-level updates at the end, and the whole batch runs on
            // the caller's command.
            List<string> batchSql = new List<string>();
            string orderID = "";
            string dishIds = "";
            string peiCaiIds = "";
            if (!Equals(null, orderZhuoTaiDishs))
            {
                // batchNo is defaulted and checked only when orderZhuoTaiDishs is not null,
                // because only OrderZhuoTaiDish rows receive a BatchID.
                if (string.IsNullOrWhiteSpace(batchNo))
                {
                    // The default is the time of day to the millisecond, so 14:05:09.123 gives
                    // 140509123, and batches on different days can get the same number.
                    batchNo = DateTime.Now.ToString("HHmmssfff");
                }
                // BatchID is written into the SQL without quotes, so only all-digit strings are
                // accepted. Anything else returns false before any SQL has been built.
                if (!batchNo.All(c => c >= '0' && c <= '9'))
                {
                    return false;
                }
                foreach (var dish in orderZhuoTaiDishs)
                {
                    // Rows already at status 1 are skipped, so sending the same list again leaves
                    // them alone. int.Parse throws if DishStatusID is missing or is not an
                    // integer.
                    if (int.Parse(dish["DishStatusID"].ToString()) != 1)
                    {
                        // The order id is taken from the first unsent row that has one, and the
                        // OrderInfo and table-state updates are keyed on that single order.
                        if (string.IsNullOrWhiteSpace(orderID) && dish.ContainsKey("OrderID"))
                        {
                            orderID = dish["OrderID"].ToString();
                        }
                        // The dictionaries are changed in place, so after the call the callers'
                        // lists carry BatchID, SongDanTime and status 1.
                        dish["BatchID"] = batchNo;
                        dish["SongDanTime"] = DateTime.Now;
                        dish["DishStatusID"] = 1;
                        string sqlShi = "";
                        // Main dishes get waiter fields when either the name or the user id is
                        // given; side dishes below need both.
                        if (!string.IsNullOrEmpty(songDanName) || !string.IsNullOrEmpty(songDanUserID))
                        {
                            dish["WaiterID"] = songDanUserID;
                            dish["WaiterName"] = songDanName;
                            dish["SongDanUserName"] = songDanName;
                            sqlShi = $"UPDATE OrderZhuoTaiDish SET DishStatusID=1,BatchID={batchNo},WaiterID = '{SqlText(songDanUserID)}',WaiterName = '{SqlText(songDanName)}',SongDanUserName='{SqlText(songDanName)}',SongDanTime='{DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")}',UpdateTime='{DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")}' WHERE UID='{SqlText(dish["UID"].ToString())}'";
                        }
                        else
                        {
                            sqlShi = $"UPDATE OrderZhuoTaiDish SET DishStatusID=1,BatchID={batchNo},SongDanTime='{DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")}',UpdateTime='{DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")}' WHERE UID='{SqlText(dish["UID"].ToString())}'";
                        }
                        batchSql.Add(sqlShi);
                        // Memo2 is set to 'print' only where it is still empty, so an existing
                        // value is kept.
                        batchSql.Add($"UPDATE OrderZhuoTaiDish SET Memo2='print' WHERE UID = '{SqlText(dish["UID"].ToString())}' AND IFNULL(Memo2,'') = ''");
                        //允许菜品传菜
                        if (!string.IsNullOrWhiteSpace(dishIds))
                        {
                            dishIds += ",";
                        }
                        // Collects quoted UIDs into a comma-separated list such as 'a','b' for the
                        // IN clause of the notice insert.
                        dishIds += $"'{SqlText(dish["UID"].ToString())}'";
                    }
                }
            }
            if (!Equals(null, orderPackageDishDetails))
            {
                foreach (var pc in orderPackageDishDetails)
                {
                    if (int.Parse(pc["DishStatusID"].ToString()) != 1)
                    {
                        if (string.IsNullOrWhiteSpace(orderID) && pc.ContainsKey("OrderID"))
                        {
                            orderID = pc["OrderID"].ToString();
                        }
                        // Side dishes get no BatchID, and their Memo2 is overwritten with 'print'
                        // whether or not it was empty.
                        pc["Memo2"] = "print";
                        pc["SongDanTime"] = DateTime.Now;
                        pc["DishStatusID"] = 1;
                        string sqlShi = "";
                        if (!string.IsNullOrEmpty(songDanName) && !string.IsNullOrEmpty(songDanUserID))
                        {
                            pc["WaiterID"] = songDanUserID;
                            pc["WaiterName"] = songDanName;
                            pc["SongDanUserName"] = songDanName;
                            sqlShi =
                              $"UPDATE OrderPackageDishDetail SET DishStatusID = 1,Memo2='print',WaiterID = '{SqlText(songDanUserID)}',WaiterName = '{SqlText(songDanName)}',SongDanUserName='{SqlText(songDanName)}',SongDanTime='{DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")}',UpdateTime='{DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")}' WHERE UID = '{SqlText(pc["UID"].ToString())}'";
                        }
                        else
                        {
                            sqlShi =
                                $"UPDATE OrderPackageDishDetail SET DishStatusID = 1,Memo2='print',SongDanTime='{DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")}',UpdateTime='{DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")}' WHERE UID = '{SqlText(pc["UID"].ToString())}'";

                        }
                        batchSql.Add(sqlShi);
                        if (!string.IsNullOrWhiteSpace(peiCaiIds))
                        {
                            peiCaiIds += ",";
                        }
                        peiCaiIds += $"'{SqlText(pc["UID"].ToString())}'";
                    }
                }
            }

            // The notice inserts go in at index 0, so they run before the status updates. Each
            // notice copies DishStatusDesc, or '即' when that value is empty.
            if (!string.IsNullOrWhiteSpace(dishIds))
            {
                batchSql.Insert(0,
               $"INSERT INTO OrderDishNoticeRecords(StoreID, OrderID, OrderZhuoTaiDishID,OrderPackageDishID, Notice, LastNotice, Bak, AddTime, AddUser) SELECT StoreID,OrderID,UID,'',case when DishStatusDesc = '' then '即' else DishStatusDesc end,'','','{DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")}','{SqlText(UserManager.CurrentUserID)}' FROM OrderZhuoTaiDish WHERE UID IN ({dishIds})");
            }
            if (!string.IsNullOrWhiteSpace(peiCaiIds))
            {
                // This is inserted at index 0 after the dish insert, so the side-dish notice
                // insert becomes the very first statement.
                batchSql.Insert(0,
                $"INSERT INTO OrderDishNoticeRecords(StoreID, OrderID, OrderZhuoTaiDishID,OrderPackageDishID, Notice, LastNotice, Bak, AddTime, AddUser) SELECT StoreID,OrderID,OrderZhuoTaiDishID,UID,case when DishStatusDesc = '' then '即' else DishStatusDesc end,'','','{DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")}','{SqlText(UserManager.CurrentUserID)}' FROM OrderPackageDishDetail WHERE UID IN ({peiCaiIds})");
            }
            // An empty batch means there was nothing to send; it counts as success and OrderInfo
            // is not touched.
            if (batchSql.Count > 0)
            {
                if (!string.IsNullOrWhiteSpace(orderID))
                {
                    // SongDanNum grows by one for each call that sent something, not for each
                    // dish, and IFNULL treats a missing count as 0.
                    batchSql.Add($"UPDATE OrderInfo SET SongDanNum = IFNULL(SongDanNum,0) + 1 WHERE UID = '{SqlText(orderID)}'");
                    // Every table linked to the order through OrderZhuoTai is set to TableState 2.
                    batchSql.Add(
                        $"UPDATE SysTableState SET TableState = 2 WHERE TableID IN (SELECT ZhuoTaiID FROM OrderZhuoTai WHERE OrderID = '{SqlText(orderID)}')");
                }
                // Returns ExecuteBatch's success flag. Committing or rolling back is left to
                // whoever owns the command's transaction.
                return DataManager.Instance.ExecuteBatch(cmd, batchSql.ToArray());
            }
            return true;
        }

        /// <summary>
        /// 计算订单
        /// </summary>
        public static bool CalculateOrder(string orderID,bool isAppyToWebOrder = false)
        {
            // Success returns directly after commit; returnResult stays false and is what every
            // failure path returns.
            bool returnResult = false;
            IDbConnection conn = null;
            IDbTransaction trans = null;
            lock (DataManager.GetLockedTransObject())
            {
                // The connection and transaction are opened inside the lock but before the try, so
                // an exception from either goes to the caller instead of being logged.
                conn = DataManager.Instance.GetConnection();
                trans = DataManager.Instance.BeginTrans(conn);
                IDbCommand cmd = conn.CreateCommand();
                cmd.Transaction = trans;
                try
                {
                    // Runs the four-argument overload with isCashPay false, and commits only if
                    // every pricing step succeeds.
                    if (CalculateOrder(cmd, orderID,false, isAppyToWebOrder))
                    {
                        DataManager.Instance.CommitTrans(trans);
                        return true;
                    }
                    DataManager.Instance.RollbackTrans(trans);
                }
                catch (Exception ex)
                {
                    Log.WriteLog($"QianTai CalculateOrder:\r\n{ex.ToString()}");
                    DataManager.Instance.RollbackTrans(trans);
                }
                finally
                {
                    DataManager.Instance.CloseConnection(conn);
                }
                return returnResult;
            }
        }

        /// <summary>
        /// 计算订单
        /// </summary>
        public static bool CalculateOrder(IDbCommand cmd, string orderID, bool isAppyToWebOrder = false)
        {
            return QianTai.CalculateOrder(cmd, orderID, false, isAppyToWebOrder);
        }

        /// <summary>
        /// 计算订单
        /// </summary>
        public static bool CalculateOrder(IDbCommand cmd, string orderID,bool isCashPay, bool isAppyToWebOrder = false)
        {
            // The steps run in this order, and && stops at the first false: discounts are applied
            // to dishes, then OrderInfo is updated, then the MoLing and JieSuan money is computed.
            // Writes from earlier steps remain in the transaction for the owner to roll back.
            return ApplyZheKouToDish(cmd, orderID, true) && UpdateOrderInfo(cmd, orderID) && CalMoLingJieSuanMoney(cmd, orderID, isCashPay, isAppyToWebOrder);
        }

        /// <summary>
        /// 送单
        /// <param name="cmd">Access数据库操作对象</param>
        /// <param name="orderID">订单ID</param>
        /// <param name="orderZhuoTaiDishs">订单桌台菜品</param>
        /// <param name="orderPackageDishDetails">订单配菜</param>
        /// <param name="songDanUserID">送单员工ID</param>
        /// <param name="songDanName">送单员工</param>
        /// </summary>
        public static bool SongDan(IDbCommand cmd, string orderID,
            List<Dictionary<string, object>> orderZhuoTaiDishs, List<Dictionary<string, object>> orderPackageDishDetails,
            string songDanUserID, string songDanName)
        {
            bool returnResult = false;
            try
            {
                // Marks the dishes sent and then recalculates the order on the same command. The
                // GuQing update runs only when both succeed, and its outcome and error message are
                // ignored.
                returnResult = UpdateOrderDishSongDanState(cmd, orderZhuoTaiDishs, orderPackageDishDetails, songDanUserID, songDanName)
                    && CalculateOrder(cmd, orderID, false);
                if (returnResult)
                {
                    string errorMessage = "";
                    UpdateGuQingDishNew(cmd, orderZhuoTaiDishs, orderPackageDishDetails, out errorMessage);
                }
            }
            catch (Exception ex)
            {
                // An exception is logged and reported as false, but statements that already ran
                // remain in the caller's transaction, so the caller decides whether to roll back.
                Log.WriteLog($"QianTai songdan():{ex.ToString()}");
            }
            return returnResult;
        }

        /// <summary>
        /// 微信送单
        /// <param name="cmd">Access数据库操作对象</param>
        /// <param name="orderZhuoTaiDishs">订单桌台菜品</param>
        /// <param name="orderPackageDishDetails">订单配菜</param>
        /// <param name="SongDanUserName">送单员工</param>
        /// <param name="batchNo">批次号</param>
        /// </summary>
        public static bool SongDanForWeiXin(IDbCommand cmd,
            List<Dictionary<string, object>> orderZhuoTaiDishs, List<Dictionary<string, object>> orderPackageDishDetails, string SongDanUserName = "", string batchNo ="")
        {
            try
            {
                // Passes an empty user id. With a name given, main dishes get waiter fields with
                // an empty WaiterID, while side dishes, which need both values, get none. Unlike
                // SongDan, no order recalculation runs here.
                bool returnValue = UpdateOrderDishSongDanState(cmd, orderZhuoTaiDishs, orderPackageDishDetails, "", SongDanUserName, batchNo);
                if (returnValue)
                {
                    string errorMessage = "";
                    UpdateGuQingDish(cmd, orderZhuoTaiDishs, orderPackageDishDetails, out errorMessage);
                }
                return returnValue;
            }
            catch (Exception ex)
            {
                Log.WriteLog($"QianTai songDanForWeiXin():{ex.ToString()}");
                return false;
            }
        }

        /// <summary>
        /// 打印送单单据
        /// <param name="orderID">订单ID</param>
        /// <param name="orderZhuoTaiID">订单桌台ID</param>
        /// <param name="orderZhuoTaiDishs">订单桌台菜品</param>
        /// <param name="orderPackageDishDetails">订单配菜</param>
        /// </summary>
        public static void PrintSongDanDanJu(string orderID, string orderZhuoTaiID, List<Dictionary<string,object>> orderZhuoTaiDishs,List<Dictionary<string, object>> orderPackageDishDetails)
        {
            // Forwards with an empty sender name, one copy and related printing on.
            PrintSongDanDanJu(orderID, orderZhuoTaiID, orderZhuoTaiDishs, orderPackageDishDetails, "");
        }

        /// <summary>
        /// 打印送单单据
        /// <param name="orderID">订单ID</param>
        /// <param name="orderZhuoTaiID">订单桌台ID</param>
        /// <param name="orderZhuoTaiDishs">订单桌台菜品</param>
        /// <param name="orderPackageDishDetails">订单配菜</param>
        /// <param name="songDanUserName">送单员工</param>
        /// <param name="lianTaiNum">打印联台数</param>
        /// </summary>
        public static void PrintSongDanDanJu(string orderID, string orderZhuoTaiID, List<Dictionary<string, object>> orderZhuoTaiDishs, List<Dictionary<string, object>> orderPackageDishDetails, string songDanUserName, int lianTaiNum = 1)
        {
            PrintSongDanDanJu(orderID, orderZhuoTaiID, orderZhuoTaiDishs, orderPackageDishDetails, songDanUserName, true, lianTaiNum);
        }

        /// <summary>
        /// 打印送单单据
        /// <param name="orderID">订单ID</param>
        /// <param name="orderZhuoTaiID">订单桌台ID</param>
        /// <param name="orderZhuoTaiDishs">订单桌台菜品</param>
        /// <param name="orderPackageDishDetails">订单配菜</param>
        /// <param name="songDanUserName">送单员工</param>
        /// <param name="isPrintRelated">是否打印关联物流单</param>
        /// <param name="lianTaiNum">打印联台数</param>
        /// </summary>
        public static void PrintSongDanDanJu(string orderID, string orderZhuoTaiID, List<Dictionary<string, object>> orderZhuoTaiDishs, List<Dictionary<string, object>> orderPackageDishDetails, string songDanUserName, bool isPrintRelated, int lianTaiNum = 1)
        {
            try
            {
                // SetSongDanDanJu fills the print job and PrintIt sends it. Exceptions from either
                // are logged and not rethrown, so a printing failure never reaches the caller.
                PrintMethod print = new PrintMethod();
                SetSongDanDanJu(print, orderID, orderZhuoTaiID, orderZhuoTaiDishs, orderPackageDishDetails, songDanUserName,
                    isPrintRelated, lianTaiNum);
                print.PrintIt();
            }
            catch (Exception ex)
            {
                Log.WriteLog($"QianTai printSongDanDanJu() 打印送单单据: \r\n{ex.ToString()}");

            }
        }
    }
}
