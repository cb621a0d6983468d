/*
 * Sends order lines to the kitchen, finds the current CanBie time range, checks and deducts
 * OrderGuQing quantities, and hands out a daily order number, all as static QianTai members.
 * SongDanAndPrint runs SongDan in one transaction under the shared transaction lock and commits or
 * rolls back. After the lock is released it may queue a background GuQing upload, then notifies
 * the order change and optionally prints. UpdateGuQingDish either builds two UPDATE statements per
 * matching line or defers to UpdateGuQingDishNew, which first totals demand per DishID with
 * GetDishNumList; both run their statements as one batch on the caller's command. CanBie lookups
 * read enabled BaseCanBie rows from Cache in SeqID order and treat a start later than the end as a
 * range that crosses midnight. GetOrderNum keeps a counter in the local "OrderNum" parameter that
 * restarts at 1 when the CanBie date moves forward.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Print;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Com.Dalvedex.Business
{
    public partial class QianTai
    {
        /// <summary>
        /// 根据送单时间设置送单单据
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="orderZhuoTaiID"></param>
        /// <param name="orderZhuoTaiDishs"></param>
        /// <param name="orderPackageDishDetail"></param>
        public static void SetSongDanDanJu(PrintMethod method, string orderID, string orderZhuoTaiID, 
            List<Dictionary<string, object>> orderZhuoTaiDishs,
            List<Dictionary<string, object>> orderPackageDishDetails, string songDanUserName,
            bool isPrintRelated = true,
            int lianTaiNum = 1)
        {
            // Any exception from the production document or the optional documents is logged here
            // and swallowed, so the caller never sees a print failure, and a failure in an earlier
            // document skips every later one.
            try
            {
                //生成制作单
                method.GenerateZhiZuoDan(orderZhuoTaiID, orderZhuoTaiDishs, orderPackageDishDetails, songDanUserName, method.IsMultiSongDan(orderID), lianTaiNum);
                // GenerateZhiZuoDan runs whatever isPrintRelated is; the flag only gates the three
                // follow-on documents below.
                if (isPrintRelated)
                {
                    // Each follow-on document has its own local setting and is printed only when
                    // that value is exactly "1"; an absent setting falls back to "0" and the
                    // document is skipped.
                    if (Settings.GetLocalSetting<string>("autoprintjcd", "0").Equals("1"))
                    {
                        // The fifth argument is true when the system config
                        // IsPrintMobileKYDFromQianTaiPrinter is "0" or the local jcdForZone is
                        // "1"; with both defaults ("1" and "0") it is false.
                        method.GenerateJiaCaiDan(orderZhuoTaiID, orderZhuoTaiDishs, orderPackageDishDetails, Settings.GetSystemConfig("IsPrintMobileKYDFromQianTaiPrinter", "1").Equals("0") || Settings.GetLocalSetting<string>("jcdForZone", "0") == "1", lianTaiNum);
                    }
                    if (Settings.GetLocalSetting<string>("autoprintdzd", "0").Equals("1"))
                    {
                        // Only the fifth flag varies, becoming true when
                        // IsPrintMobileDZDFromQianTaiPrinter is "0"; every other argument after
                        // orderZhuoTaiID is fixed.
                        method.GenerateDuiZhangDanForSongDan(orderID, orderZhuoTaiID, false, false, Settings.GetSystemConfig("IsPrintMobileDZDFromQianTaiPrinter", "1").Equals("0"), 1, false);
                    }
                    if (Settings.GetLocalSetting<string>("autoprintkyd", "0").Equals("1"))
                    {
                        // The local kydForZone value "1" turns on the third argument; the count is
                        // fixed at 1.
                        method.GenerateKeYongDan(orderZhuoTaiID, 1, Settings.GetLocalSetting<string>("kydForZone", "0") == "1", false);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("QianTai setSongDanDanJu() 打印送单单据: \r\n" + ex.ToString());
            }
        }
        /// <summary>
        /// 前台送单通知厨房打印
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="orderZhuoTaiID"></param>
        public static bool SongDanAndPrint(string orderID, string orderZhuoTaiID, List<Dictionary<string, object>> orderZhuoTaiDishs,
            List<Dictionary<string, object>> orderPackageDishDetails, string songDanUserID, string songDanName)
        {
            // The shortest overload prints by default: it passes isPrint true, and the
            // seven-argument overload it reaches adds isPrintRelated true.
            return SongDanAndPrint(orderID, orderZhuoTaiID, orderZhuoTaiDishs, orderPackageDishDetails, true, songDanUserID, songDanName);
        }
        /// <summary>
        /// 前台送单通知厨房打印
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="orderZhuoTaiID"></param>
        /// <param name="isPrint"></param>
        public static bool SongDanAndPrint(string orderID, string orderZhuoTaiID, List<Dictionary<string, object>> orderZhuoTaiDishs, List<Dictionary<string, object>> orderPackageDishDetails, bool isPrint, string songDanUserID, string songDanName, bool isPrintRelated)
        {
            // The shared transaction lock serialises this database work with every other block
            // that locks GetLockedTransObject; it is released before the upload, notification and
            // printing, so those steps run outside it.
            lock (DataManager.GetLockedTransObject())
            {
                // Both start as null so the catch and finally blocks can still reference them when
                // GetConnection or BeginTrans throws.
                IDbConnection dbcon = null;
                IDbTransaction dbTrans = null;
                try
                {
                    dbcon = DataManager.Instance.GetConnection();
                    dbTrans = DataManager.Instance.BeginTrans(dbcon);
                    // The command is tied to the transaction so every statement SongDan issues
                    // through it is committed or rolled back together.
                    IDbCommand cmd = dbcon.CreateCommand();
                    cmd.Transaction = dbTrans;

                    //进行送单
                    if (SongDan(cmd, orderID, orderZhuoTaiDishs, orderPackageDishDetails, songDanUserID, songDanName))
                    {
                        // The transaction is committed only when SongDan returns true; a false
                        // result rolls back and returns false before any follow-up step runs.
                        DataManager.Instance.CommitTrans(dbTrans);
                    }
                    else
                    {
                        DataManager.Instance.RollbackTrans(dbTrans);
                        return false;
                    }
                }
                catch (Exception e)
                {
                    //事务回滚
                    DataManager.Instance.RollbackTrans(dbTrans);
                    // Every exception inside the transaction becomes a false return after rollback
                    // and logging, so callers can only tell success from failure.
                    Log.WriteLog("QianTai SongDanAndPrint() : \r\n" + e.ToString());
                    return false;
                }
                finally
                {
                    // Runs on every path out of the try, including the early false return after a
                    // rollback.
                    DataManager.Instance.CloseConnection(dbcon);
                }
            }

            //有沽清菜品，上传沽清数据
            if (CheckUploadGuQing(orderZhuoTaiDishs, orderPackageDishDetails))
            {
                // CheckUploadGuQing opens its own connection and reads the active OrderGuQing
                // list; only when a sent dish appears there is the upload queued on a thread-pool
                // thread, and its outcome is not awaited or checked here.
                System.Threading.ThreadPool.QueueUserWorkItem(item => 
                {
                    new UploadClass().UploadGuQingData("");
                });
            }
            //订单改变 通知服务器
            OnOrderChanged(orderID, false);
            // These follow-up calls, like OnOrderChanged before them, happen only after a
            // successful commit, and in this fixed order.
            SongDanPostOperation(orderID, orderZhuoTaiDishs, orderPackageDishDetails);
            ResumeDuiZhangDanState(orderID);

            // With isPrint false the order is still sent and committed and the method still
            // returns true; only the documents are skipped.
            if (isPrint)
            {
                // The send user's name is passed for the printout and lianTaiNum is fixed at 1.
                PrintSongDanDanJu(orderID, orderZhuoTaiID, orderZhuoTaiDishs, orderPackageDishDetails, songDanName, isPrintRelated, 1);
            }
            return true;
        }
        public static bool SongDanAndPrint(string orderID, string orderZhuoTaiID, List<Dictionary<string, object>> orderZhuoTaiDishs, List<Dictionary<string, object>> orderPackageDishDetails, bool isPrint, string songDanUserID, string songDanName)
        {
            // The seven-argument overload always asks for the related documents by passing
            // isPrintRelated as true.
            return SongDanAndPrint(orderID, orderZhuoTaiID, orderZhuoTaiDishs, orderPackageDishDetails, isPrint, songDanUserID, songDanName, true);
        }
        /// <summary>
        /// Returns the first enabled BaseCanBie row in SeqID order whose daily time range contains
        /// the current time, as a dictionary, or null when there are no rows or none match.
        /// </summary>
        public static Dictionary<string, object> GetCurrentCanBie(IDbCommand cmd)
        {
            // Formatting and reparsing drops fractional seconds, so 12:30:45.700 becomes 12:30:45
            // and compares at whole-second precision with the bounds built below.
            DateTime dtNow = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
            DataRow[] rows = Cache.Instance.GetBaseDataRows("BaseCanBie", "IsEnable = 1", "SeqID");
            DataRow matchRow = null;
            for (int i = 0; i < rows.Length; i++)
            {
                DataRow row = rows[i];
                //当前时间在餐别时间内
                string canbieStartTime = DateTime.Now.ToString("yyyy-MM-dd") + " " + Convert.ToDateTime(row["StartTime"]).ToString("HH:mm:ss");//餐别开始时间
                string canbieEndTime = DateTime.Now.ToString("yyyy-MM-dd") + " " + Convert.ToDateTime(row["EndTime"]).ToString("HH:mm:ss");//餐别截至时间
                // Only the time of day of StartTime and EndTime is kept and placed on today's
                // date; StartTime 17:00 and EndTime 21:00 give today 17:00:00 to 21:00:00, with
                // both ends inclusive.
                DateTime dtStart = DateTime.Parse(canbieStartTime);
                DateTime dtEnd = DateTime.Parse(canbieEndTime);

                // A start later than the end means the range crosses midnight, so either bound is
                // enough: for 22:00 to 02:00, both 23:30 (after the start) and 01:15 (before the
                // end) match.
                if (dtStart.CompareTo(dtEnd) > 0)//跨夜
                {
                    if (dtNow.CompareTo(dtStart) >= 0 || dtNow.CompareTo(dtEnd) <= 0)
                    {
                        matchRow = row;
                        break;
                    }
                }
                else
                {
                    // A same-day range needs both bounds; a row whose start equals its end matches
                    // only that one second.
                    if (dtNow.CompareTo(dtStart) >= 0 && dtNow.CompareTo(dtEnd) <= 0)
                    {
                        matchRow = row;
                        break;
                    }
                }
            }
            // Rows are scanned in SeqID order and the loop stops at the first match, so
            // overlapping ranges resolve to the lowest SeqID.
            if (!Equals(matchRow, null))
            {
                return EntityTool.ToDictionary(matchRow);
            }
            return null;
        }
        /// <summary>
        /// 返回当前餐别开始时间
        /// </summary>
        /// <returns></returns>
        public static DateTime GetNowCanBieBeginTime()
        {
            // The business-day boundary is the StartTime of the first enabled row by SeqID,
            // whichever range is current now.
            DateTime nowDateBegin = DateTime.Today;
            DataRow[] rows = Cache.Instance.GetBaseDataRows("BaseCanBie", "IsEnable = 1", "SeqID");
            // With no enabled rows, midnight today is returned.
            if (rows.Length == 0) return nowDateBegin;
            var dt = DateTime.Parse(nowDateBegin.ToString("yyyy-MM-dd") + "T" + Convert.ToDateTime(rows[0]["StartTime"]).ToString("HH:mm:ss"));
            // With a first StartTime of 06:00, at 03:00 today's 06:00 is still ahead, so yesterday
            // 06:00 is returned; at 10:00 today's 06:00 is returned.
            if (dt.CompareTo(DateTime.Now) > 0)
            {
                dt = DateTime.Parse(nowDateBegin.AddDays(-1).ToString("yyyy-MM-dd") + "T" + Convert.ToDateTime(rows[0]["StartTime"]).ToString("HH:mm:ss"));
            }
            return dt;
        }
        /// <summary>
        /// 返回当前餐别结束时间
        /// </summary>
        /// <returns></returns>
        public static DateTime GetNowCanBieEndTime()
        {
            // Returns one second before the next business-day boundary, so with
            // GetNowCanBieBeginTime it spans 24 hours less one second.
            DateTime nowDateEnd = DateTime.Today;
            DataRow[] rows = Cache.Instance.GetBaseDataRows("BaseCanBie", "IsEnable = 1", "SeqID");
            // With no enabled rows this is midnight today, the same value GetNowCanBieBeginTime
            // returns then.
            if (rows.Length == 0) return nowDateEnd;
            var dt = DateTime.Parse(nowDateEnd.ToString("yyyy-MM-dd") + "T" + Convert.ToDateTime(rows[0]["StartTime"]).ToString("HH:mm:ss"));
            // With StartTime 06:00, at 03:00 the result is today 05:59:59; at 10:00 it is tomorrow
            // 05:59:59.
            if (dt.CompareTo(DateTime.Now) > 0)
            {
                return DateTime.Parse(nowDateEnd.ToString("yyyy-MM-dd") + "T" + Convert.ToDateTime(rows[0]["StartTime"]).ToString("HH:mm:ss")).AddSeconds(-1);
            }
            else
            {
                return dt.AddDays(1).AddSeconds(-1);
            }
        }
        /// <summary>
        /// 获取当前餐别开始时间
        /// </summary>
        /// <returns></returns>
        public static DateTime GetCurCanBieBeginTime()
        {

            //判断时间跨天
            DateTime dtNow = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
            // Unlike GetNowCanBieBeginTime, this finds the range that contains now and returns
            // that range's own start.
            DataRow[] rows = Cache.Instance.GetBaseDataRows("BaseCanBie", "IsEnable = 1", "SeqID");
            foreach (DataRow row in rows)
            {
                //当前时间在餐别时间内
                string canbieStartTime = DateTime.Now.ToString("yyyy-MM-dd") + " " + Convert.ToDateTime(row["StartTime"]).ToString("HH:mm:ss");//餐别开始时间
                string canbieEndTime = DateTime.Now.ToString("yyyy-MM-dd") + " " + Convert.ToDateTime(row["EndTime"]).ToString("HH:mm:ss");//餐别截至时间
                DateTime dtStart = DateTime.Parse(canbieStartTime);
                DateTime dtEnd = DateTime.Parse(canbieEndTime);
                // For a range crossing midnight, a time after the start gives today's start; a
                // time before the end means the range began yesterday, so for 22:00 to 02:00 at
                // 01:00 the result is yesterday 22:00.
                if (dtStart.CompareTo(dtEnd) > 0)//跨夜
                {
                    if (dtNow.CompareTo(dtStart) >= 0)
                    {
                        return dtStart;
                    }
                    else if (dtNow.CompareTo(dtEnd) <= 0)
                    {
                        return dtStart.AddDays(-1);
                    }
                }
                else
                {
                    if (dtNow.CompareTo(dtStart) >= 0 && dtNow.CompareTo(dtEnd) <= 0)
                    {
                        return dtStart;
                    }
                }
            }
            // When no enabled range contains now, the current time is returned with its fractional
            // seconds, not the truncated dtNow.
            return DateTime.Now;
        }
        /// <summary>
        /// 获取当前菜品是否被沽清
        /// </summary>
        /// <param name="dishid"></param>
        /// <returns></returns>
        public static bool HasGuQingDish(string dishid, decimal dishnum, out string reason)
        {
            // Returns true when an active OrderGuQing row exists for the dish and its remaining
            // DishNumber is zero or less, or below dishnum; reason then names the dish, holds the
            // row's UID when enough remains, and stays empty when no active row exists.
            reason = "";
            bool guqing = false;
            string now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            // Active means GQStartTime <= now <= GQEndTime, compared against a
            // "yyyy-MM-ddTHH:mm:ss" string; DishName and UnitName come from the joined BaseDish
            // row, and with(nolock) lets the read go ahead without waiting on locks held by open
            // transactions.
            string sql = "SELECT OrderGuQing.*,BaseDish.DishName,BaseDish.UnitName FROM OrderGuQing with(nolock) INNER JOIN BaseDish with(nolock) ON OrderGuQing.DishID = BaseDish.UID WHERE OrderGuQing.DishID = '" + ToSqlLiteral(dishid) + "' AND OrderGuQing.GQStartTime <= '" + now + "' AND OrderGuQing.GQEndTime >= '" + now + "'";

            DataTable gqdt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
            Dictionary<string, object> gqdic;
            if (gqdt.Rows.Count > 0)
            {
                // If several active rows exist for the dish, only the first one returned is
                // checked.
                gqdic = EntityTool.ToDictionary(gqdt.Rows[0]);
            }
            else
            {
                return false;
            }
            //判断沽清存不存在
            decimal gqnum = Formatter.GetFormattedNum(decimal.Parse(gqdic["DishNumber"].ToString()), 3);
            // A remaining count of zero or below blocks the dish whatever quantity is asked for.
            if (gqnum <= 0)
            {
                reason = gqdic["DishName"].ToString() + "已沽清";
                guqing = true;
            }
            else if (gqnum < dishnum)
            {
                reason = gqdic["DishName"].ToString() + "数量不足(剩余" + gqnum.ToString() + gqdic["UnitName"].ToString() + ")";
                guqing = true;
            }
            else
            {
                reason = gqdic["UID"].ToString();
            }
            return guqing;
        }
        /// <summary>
        /// 判断当前时间是否存在沽清菜品
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public static bool ExistGuQingList(IDbCommand cmd)
        {
            // Uses the caller's command, so it runs on the caller's connection and any transaction
            // set on that command.
            string now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            string sql = "SELECT * FROM OrderGuQing with(nolock) WHERE GQStartTime <= '" + now + "' AND GQEndTime >= '" + now + "'";
            DataTable dt = DataManager.Instance.ExecuteQuery(cmd, sql, null);
            return dt.Rows.Count > 0;
        }
        /// <summary>
        /// 获取沽清菜品
        /// </summary>
        /// <returns></returns>
        public static SortedList<string, DataRow> GetGuQingList()
        {
            // Opens its own connection under the data lock and delegates; on any exception it logs
            // and returns an empty list, so callers treat a failed read the same as having no
            // entries.
            lock (DataManager.GetLockedDataObject())
            {
                IDbConnection dbcon = null;
                try
                {
                    dbcon = DataManager.Instance.GetConnection();
                    return GetGuQingList(dbcon.CreateCommand());
                }
                catch (Exception e)
                {
                    Log.WriteLog("QianTai getGuQingList() : \r\n" + e.ToString());
                    return new SortedList<string, DataRow>();
                }
                finally
                {
                    DataManager.Instance.CloseConnection(dbcon);
                }
            }
        }

        public static SortedList<string,DataRow> GetGuQingList(IDbCommand cmd)
        {
            // Keyed by DishID; when several active rows share a DishID, only the first one the
            // query returns is kept, and the query has no ORDER BY.
            SortedList<string, DataRow> list = new SortedList<string, DataRow>();
            string now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            string sql = "SELECT * FROM OrderGuQing with(nolock) WHERE GQStartTime <= '" + now + "' AND GQEndTime >= '" + now + "'";
            DataTable dt = DataManager.Instance.ExecuteQuery(cmd, sql, null);
            foreach (DataRow row in dt.Rows)
            {
                if (!list.ContainsKey(row["DishID"].ToString()))
                {
                    list.Add(row["DishID"].ToString(), row);
                }
            }
            return list;
        }
        public static SortedList<string, OrderGuQing> GetGuQingEntityList()
        {
            // Builds the same DishID-keyed view as GetGuQingList, but as OrderGuQing entities read
            // through ExecuteQueryReturnTable instead of a caller's command; duplicate DishIDs
            // again keep the first.
            SortedList<string, OrderGuQing> list = new SortedList<string, OrderGuQing>();
            string now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            string sql = "SELECT * FROM OrderGuQing with(nolock) WHERE GQStartTime <= '" + now + "' AND GQEndTime >= '" + now + "'";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
            foreach (OrderGuQing row in EntityTool.ToEntityList<OrderGuQing>(dt))
            {
                if (!list.ContainsKey(row.DishID))
                {
                    list.Add(row.DishID, row);
                }
            }
            return list;
        }
        /// <summary>
        /// 判断是否有需要扣除库存的菜品
        /// </summary>
        public static bool CheckUploadGuQing(List<Dictionary<string, object>> orderDishList, List<Dictionary<string, object>> orderPackageDishList)
        {
            // Returns false at once when nothing is active; otherwise it returns true at the first
            // ordinary or package line whose DishID is active, and null lists are skipped.
            SortedList<string, DataRow> sl = GetGuQingList();
            if (sl.Count <= 0)
            {
                return false;
            }
            bool flag = false;

            if (orderDishList != null)
            {
                foreach (Dictionary<string, object> dr in orderDishList)
                {//普通菜品
                    if (sl.ContainsKey(dr["DishID"].ToString()))
                    {
                        flag = true;
                        return flag;
                    }
                }
            }
            if (orderPackageDishList != null)
            {//套餐菜品
                foreach (Dictionary<string, object> dr in orderPackageDishList)
                {
                    if (sl.ContainsKey(dr["DishID"].ToString()))
                    {
                        flag = true;
                        return flag;
                    }
                }
            }

            return flag;
        }
        /// <summary>
        /// 更新沽清菜品
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="orderDishList"></param>
        /// <param name="orderPackageDishList"></param>
        /// <param name="log">返回用于打印的日志</param>
        /// <returns></returns>
        public static bool UpdateGuQingDish(IDbCommand cmd, List<Dictionary<string, object>> orderDishList, List<Dictionary<string, object>> orderPackageDishList, out string log)
        {
            // The system config IsUseGuQingNewForWeiXin set to "1" sends the whole deduction to
            // UpdateGuQingDishNew; any other value uses the per-line statements below.
            if (Settings.GetSystemConfig("IsUseGuQingNewForWeiXin", "0") == "1")
            {
                return UpdateGuQingDishNew(cmd, orderDishList, orderPackageDishList, out log);
            }
            log = "";
            // Reads through the caller's command, so the active list is read on the same
            // connection and transaction the update batch will use.
            SortedList<string, DataRow> sl = GetGuQingList(cmd);
            if (sl.Count <= 0)
            {
                // Nothing active means nothing to deduct, so this reports success with an empty
                // log.
                return true;
            }
            string now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            List<string> sqlList = new List<string>();
            // orderDishList is iterated without a null check, so it must be non-null here;
            // orderPackageDishList may be null.
            foreach (Dictionary<string, object> dr in orderDishList)
            {//普通菜品
                // A failure on one line, such as a missing key or an unparsable DishNum, is logged
                // and that line skipped; the other lines are still queued.
                try
                {
                    if (!sl.ContainsKey(dr["DishID"].ToString()))
                    {//如果没有该沽清菜 则跳过
                        continue;
                    }
                    // Only DishNum is deducted on this path; DishZengSongNum is counted only by
                    // GetDishNumList.
                    float thisNum = float.Parse(dr["DishNum"].ToString());
                    // The first statement subtracts only when DishNumber >= thisNum, so with 5
                    // remaining an order of 3 leaves 2, while with 2 remaining the row is left at
                    // 2; the second statement then sets any negative DishNumber to 0.
                    string sql = "Update OrderGuQing SET DishNumber = DishNumber - " + thisNum.ToString() + ",UpdateTime='" + now + "' WHERE DishID = '" + ToSqlLiteral(dr["DishID"].ToString()) + "' AND GQStartTime <= '" + now + "' AND GQEndTime >= '" + now + "' AND DishNumber >= " + thisNum.ToString();
                    string sql2 = "Update OrderGuQing SET DishNumber = 0, UpdateTime = '" + now + "' WHERE DishID = '" + ToSqlLiteral(dr["DishID"].ToString()) + "' AND GQStartTime <= '" + now + "' AND GQEndTime >= '" + now + "' AND DishNumber < 0";

                    sqlList.Add(sql);
                    sqlList.Add(sql2);
                    // Log entries are appended with no separator, whereas UpdateGuQingDishNew
                    // joins its entries with commas.
                    log += dr["DishName"]?.ToString() + "沽清扣除" + thisNum.ToString() + dr["UnitName"]?.ToString();
                }
                catch (Exception ex)
                {
                    //skip
                    Log.WriteLog("QianTai updateGuQingDish(IDbCommand cmd,List<Dictionary<string, object>> orderDishList) " + dr["DishName"].ToString() + "(" + dr["DishID"].ToString() + "):" + ex.ToString());
                }
            }
            if (orderPackageDishList != null)
            {//套餐菜品
                foreach (Dictionary<string, object> dr in orderPackageDishList)
                {//要扣除套餐添加菜品数 * 套餐菜品数
                    try
                    {
                        if (!sl.ContainsKey(dr["DishID"].ToString()))
                        {//如果没有该沽清菜 则跳过
                            continue;
                        }
                        // A package line is scaled by its parent order line's DishNum, so 2 of a
                        // package item in a set ordered 3 times deducts 6.
                        decimal thisNum = GetPackageNum(dr, orderDishList);
                        string sql = "Update OrderGuQing SET DishNumber = DishNumber - " + thisNum.ToString() + ", UpdateTime = '" + now + "' WHERE DishID = '" + ToSqlLiteral(dr["DishID"].ToString()) + "' AND GQStartTime <= '" + now + "' AND GQEndTime >= '" + now + "' AND DishNumber >= " + thisNum.ToString();
                        string sql2 = "Update OrderGuQing SET DishNumber = 0, UpdateTime = '" + now + "' WHERE DishID = '" + ToSqlLiteral(dr["DishID"].ToString()) + "' AND GQStartTime <= '" + now + "' AND GQEndTime >= '" + now + "' AND DishNumber < 0";
                        sqlList.Add(sql);
                        sqlList.Add(sql2);
                        log += dr["DishName"]?.ToString() + "(套餐)沽清扣除" + thisNum.ToString() + dr["UnitName"]?.ToString();
                    }
                    catch (Exception ex)
                    {
                        //skip
                        Log.WriteLog("QianTai updateGuQingDish(IDbCommand cmd,List<Dictionary<string, object>> orderDishList) " + dr["DishName"].ToString() + "(" + dr["DishID"].ToString() + "):" + ex.ToString());
                    }
                }
            }
            // No statements were built, so the batch is skipped and success is reported.
            if (sqlList.Count <= 0)
            {
                return true;
            }

            // The batch result becomes the return value; commit or rollback is left to whoever
            // owns the transaction on cmd.
            return DataManager.Instance.ExecuteBatch(cmd, sqlList.ToArray());
        }

        /// <summary>
        /// 取菜品沽清数量
        /// </summary>
        /// <param name="orderDishList"></param>
        /// <param name="orderPackageDishList"></param>
        /// <returns></returns>
        public static SortedList<string, decimal> GetDishNumList(List<Dictionary<string, object>> orderDishList, List<Dictionary<string, object>> orderPackageDishList)
        {
            // Totals demand per DishID across both lists: each line counts DishNum plus
            // DishZengSongNum, and linked lines are also multiplied by their parent line's
            // DishNum.
            SortedList<string, decimal> slDish = new SortedList<string, decimal>();
            try
            {
                //所需份数
                List<Dictionary<string, object>> orderDishListArr = orderDishList.Where(o => o.ContainsKey("ParentID") && !String.IsNullOrWhiteSpace(o["ParentID"].ToString()) && o.ContainsKey("Memo3") && !Equals(o["Memo3"], "1")).ToList();
                // A line counts as linked only when it has a ParentID key with a non-blank value
                // and a Memo3 key whose value is not "1"; a line without a Memo3 key is not
                // linked.
                List<Dictionary<string, object>> orderPackageDishListArr = new List<Dictionary<string, object>>();
                if (orderPackageDishList != null)
                {
                    orderPackageDishListArr = orderPackageDishList.Where(o => o.ContainsKey("ParentID") && !String.IsNullOrWhiteSpace(o["ParentID"].ToString()) && o.ContainsKey("Memo3") && !Equals(o["Memo3"], "1")).ToList();
                }

                //厨显关联菜品
                foreach (var dr in orderDishListArr)
                {
                    string parentUID = dr["ParentID"].ToString();
                    // A linked line with DishNum 1 and DishZengSongNum 0.5 whose parent has
                    // DishNum 2 yields 1.5 × 2 = 3.
                    decimal parentNum = Formatter.GetFormattedNum(Convert.ToDecimal(dr["DishNum"]) + Convert.ToDecimal(dr["DishZengSongNum"]), 3);
                    // The parent is looked up by UID in the same list; when no parent is found,
                    // the line's own quantity is used unscaled.
                    var mainDish = orderDishList.Where(o => String.Equals(parentUID, o["UID"].ToString())).FirstOrDefault();
                    if (!Equals(null, mainDish))
                    {
                        var parentMainNum = Formatter.GetFormattedNum(Convert.ToDecimal(mainDish["DishNum"]), 3);
                        parentNum = Formatter.GetFormattedNum(parentNum * parentMainNum, 3);
                    }
                    var DishID = dr["DishID"].ToString();
                    // Repeated DishIDs accumulate, so two lines of 3 and 2 for one dish total 5.
                    if (!slDish.ContainsKey(DishID))
                    {
                        slDish.Add(DishID, parentNum);
                    }
                    else
                    {
                        decimal childnum = slDish[DishID];
                        slDish[DishID] = Formatter.GetFormattedNum(parentNum + childnum, 3);
                    }

                }
                //非厨显菜品
                foreach (var dish in orderDishList)
                {
                    // Every line whose UID is not among the linked lines is added with its own
                    // quantity, with no parent multiplier.
                    if (orderDishListArr.Where(o => Equals(o["UID"], dish["UID"])).Count() <= 0)
                    {
                        decimal dishNum = Formatter.GetFormattedNum(Convert.ToDecimal(dish["DishNum"]) + Convert.ToDecimal(dish["DishZengSongNum"]), 3);

                        var DishID = dish["DishID"].ToString();
                        if (!slDish.ContainsKey(DishID))
                        {
                            slDish.Add(DishID, dishNum);
                        }
                        else
                        {
                            decimal childnum = slDish[DishID];
                            slDish[DishID] = Formatter.GetFormattedNum(dishNum + childnum, 3);
                        }
                    }
                }

                //厨显关联套餐菜品
                foreach (var dr in orderPackageDishListArr)
                {
                    // Package lines follow the same rule, but their parents are looked up in the
                    // package list, not in the ordinary order lines.
                    string parentUID = dr["ParentID"].ToString();
                    decimal parentNum = Formatter.GetFormattedNum(Convert.ToDecimal(dr["DishNum"]) + Convert.ToDecimal(dr["DishZengSongNum"]), 3);
                    var mainDish = orderPackageDishList.Where(o => String.Equals(parentUID, o["UID"].ToString())).FirstOrDefault();
                    if (!Equals(null, mainDish))
                    {
                        var parentMainNum = Formatter.GetFormattedNum(Convert.ToDecimal(mainDish["DishNum"]), 3);
                        parentNum = Formatter.GetFormattedNum(parentNum * parentMainNum, 3);
                    }
                    var DishID = dr["DishID"].ToString();
                    if (!slDish.ContainsKey(DishID))
                    {
                        slDish.Add(DishID, parentNum);
                    }
                    else
                    {
                        decimal childnum = slDish[DishID];
                        slDish[DishID] = Formatter.GetFormattedNum(parentNum + childnum, 3);
                    }

                }
                //非厨显套餐菜品
                foreach (var dish in orderPackageDishList)
                {
                    // Non-linked package lines are added with their own DishNum plus
                    // DishZengSongNum.
                    if (orderPackageDishListArr.Where(o => Equals(o["UID"], dish["UID"])).Count() <= 0)
                    {
                        decimal dishNum = Formatter.GetFormattedNum(Convert.ToDecimal(dish["DishNum"]) + Convert.ToDecimal(dish["DishZengSongNum"]), 3);

                        var DishID = dish["DishID"].ToString();
                        if (!slDish.ContainsKey(DishID))
                        {
                            slDish.Add(DishID, dishNum);
                        }
                        else
                        {
                            decimal childnum = slDish[DishID];
                            slDish[DishID] = Formatter.GetFormattedNum(dishNum + childnum, 3);
                        }
                    }
                }

                return slDish;
            }
            catch (Exception ex)
            {
                // On an exception, the totals gathered so far are returned after logging, so a
                // partial list is possible.
                Log.WriteLog("QianTai GetDishNumList():" + ex.ToString());
            }
            return slDish;
        }
        /// <summary>
        /// 扣减当前菜品沽清数量
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="orderDishList"></param>
        /// <param name="orderPackageDishList"></param>
        /// <param name="log">日志</param>
        /// <returns>是否更新成功</returns>
        public static bool UpdateGuQingDishNew(IDbCommand cmd, List<Dictionary<string, object>> orderDishList, List<Dictionary<string, object>> orderPackageDishList, out string log)
        {
            log = "";
            // Reads the active list through the caller's command; an empty list means success with
            // nothing deducted.
            SortedList<string, DataRow> sl = GetGuQingList(cmd);
            if (sl.Count <= 0)
            {
                return true;
            }
            //分类扣除
            var sldish = GetDishNumList(orderDishList, orderPackageDishList);

            string now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            List<string> sqlList = new List<string>();
            // Only DishIDs present in the active list produce statements; the aggregated totals
            // for other dishes are ignored.
            foreach (var con in sldish)
            {
                var DishID = con.Key;
                if (sl.ContainsKey(DishID))//如果没有该沽清菜 则跳过
                {
                    var thisNum = con.Value;
                    // Unlike the per-line path, this statement has no DishNumber >= condition, so
                    // it always subtracts; with 2 remaining and a demand of 3 the value becomes
                    // -1, and the second statement then resets it to 0.
                    string sql = "Update OrderGuQing SET DishNumber = DishNumber - " + thisNum.ToString() + ",UpdateTime='" + now + "' WHERE DishID = '" + ToSqlLiteral(DishID) + "' AND GQStartTime <= '" + now + "' AND GQEndTime >= '" + now + "'";
                    string sql2 = "Update OrderGuQing SET DishNumber = 0, UpdateTime = '" + now + "' WHERE DishID = '" + ToSqlLiteral(DishID) + "' AND GQStartTime <= '" + now + "' AND GQEndTime >= '" + now + "' AND DishNumber < 0";

                    sqlList.Add(sql);
                    sqlList.Add(sql2);
                    // The dish name and unit for the log come from BaseDataHandler rather than
                    // from the order lines, and entries are separated with commas.
                    BaseDish dish = BaseDataHandler.Instance.GetBaseDish(DishID);
                    if (!String.IsNullOrWhiteSpace(log))
                    {
                        log += ",";
                    }
                    log += dish.DishName + "沽清扣除" + thisNum.ToString() + dish.UnitName;
                }
            }

            if (sqlList.Count <= 0)
            {
                return true;
            }

            // All statements run as one batch on the caller's command, and its result is returned.
            return DataManager.Instance.ExecuteBatch(cmd, sqlList.ToArray());
        }
        /// <summary>
        /// 获取套餐菜品沽清数量的真实扣除量
        /// </summary>
        /// <param name="orderPackageDish"></param>
        /// <param name="orderDishList"></param>
        /// <returns></returns>
        private static decimal GetPackageNum(Dictionary<string, object> orderPackageDish, List<Dictionary<string, object>> orderDishList)
        {
            // The parent is the order line whose UID equals this package line's
            // OrderZhuoTaiDishID; the first match returns the product, for example 2 × 3 = 6, and
            // with no match the package DishNum is returned alone.
            string fatherOrderZhuoTaiDishID = orderPackageDish["OrderZhuoTaiDishID"].ToString();
            decimal num = decimal.Parse(orderPackageDish["DishNum"].ToString());
            foreach (Dictionary<string, object> dr in orderDishList)
            {
                if (dr["UID"].ToString().Equals(fatherOrderZhuoTaiDishID))
                {
                    return num * decimal.Parse(dr["DishNum"].ToString());
                }
            }
            return num;
        }
        /// <summary>
        /// 获取财务科目
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        public static Dictionary<string, object> GetCaiWuKeMu(string uid)
        {
            // Returns the first BaseCaiWuKeMu row with the given UID as a dictionary, or null when
            // none exists.
            string sql = "SELECT * FROM BaseCaiWuKeMu with(nolock) WHERE UID = '" + ToSqlLiteral(uid) + "'";
            List<Dictionary<string, object>> dtCaiWu = EntityTool.ToDictionaryList(DataManager.Instance.ExecuteQueryReturnTable(sql, null));
            if (dtCaiWu.Count > 0)
            {
                return dtCaiWu[0];
            }
            return null;
        }
        /// <summary>
        /// 获取订单流水号
        /// </summary>
        /// <returns></returns>
        public static bool GetOrderNum(out int orderNum)
        {
            // Opens its own connection under the data lock and delegates; on an exception it logs
            // and returns false with orderNum left at 0.
            bool flag = false;
            orderNum = 0;
            lock (DataManager.GetLockedDataObject())
            {
                IDbConnection dbcon = null;
                IDbCommand cmd = null;
                try
                {
                    dbcon = DataManager.Instance.GetConnection();
                    cmd = dbcon.CreateCommand();
                    orderNum = GetOrderNum(cmd);
                    flag = true;
                }
                catch (Exception e)
                {
                    Log.WriteLog("QianTai GetOrderNum():\r\n" + e.ToString());
                }
                finally
                {
                    if (!Equals(null, cmd))
                    {
                        cmd.Dispose();
                    }
                    DataManager.Instance.CloseConnection(dbcon);
                }
            }
            return flag;
        }
        /// <summary>
        /// 每天从1开始 操作OrderZhuoTai 调用此方法前调用AddOrder 然后用IDAutoInc来获取流水号
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public static int GetOrderNum(IDbCommand cmd)
        {
            // Locking lockObj keeps the read, increment and write of the counter exclusive among
            // threads in this process that lock the same object.
            lock (lockObj)
            {
                LocalParams local = Settings.GetLocalParam(cmd, "OrderNum");
                // With no stored OrderNum parameter, the counter starts at 1 and that value is
                // stored.
                if (Equals(null, local))
                {
                    Settings.SetLocalParam(cmd, "OrderNum", "1");
                    return 1;
                }
                else
                {
                    // Both times are mapped to their CanBie date; if the last update falls on an
                    // earlier CanBie date than now, the counter restarts at 1.
                    DateTime updatetime = CanBieHandler.Instance.GetCanBieDate(local.UpdateTime);
                    DateTime nowdate = CanBieHandler.Instance.GetCanBieDate(DateTime.Now);
                    if (updatetime.CompareTo(nowdate) < 0)
                    {
                        Settings.SetLocalParam(cmd, "OrderNum", "1");
                        return 1;
                    }
                    else
                    {
                        // Otherwise the stored value is incremented, so "41" gives 42; a
                        // non-numeric value makes TryParse set num to 0, so the result is 1.
                        int num = 1;
                        int.TryParse(local.Value, out num);
                        num++;
                        Settings.SetLocalParam(cmd, "OrderNum", num.ToString());
                        return num;
                    }
                }
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a single-quoted SQL literal; a
        /// null input gives null.
        /// </summary>
        private static string ToSqlLiteral(string value)
        {
            return value?.Replace("'", "''");
        }
    }
}
