/*
 * Manages OrderGuQing records. Each record caps how many of one dish may be ordered while the
 * current time lies between GQStartTime and GQEndTime. GetGuQingList and GetGuQingData load the
 * records that are active now. The two JudgeGuQing methods compare those caps with the quantities
 * already on a table order plus any requested amount, and return a HandleResult that fails with a
 * per-dish message when a cap is exceeded. SetGuQing, EditGuQing, AddToGuQing and ReturnGuQing
 * build insert or update SQL for the records, run it through ExecuteBatch, write an operation log
 * and then start UploadGuQingDataAsync; DeleteGuQing removes records by UID. All state lives in
 * the database, and the class has no instance fields.
 */
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Com.Dalvedex.Handlers
{
    /// <summary>
    /// 沽清功能类
    /// </summary>
    public class GuQing
    {
        /// <summary>
        /// Shared instance. Because the class holds no fields, every call reads the current records
        /// from the database.
        /// </summary>
        public static GuQing Instance = new GuQing();

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL string literal; for
        /// example ab'c becomes ab''c. A null input returns null, which concatenates as an empty
        /// string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// 获取沽清的菜品
        /// </summary>
        public SortedList<string, OrderGuQing> GetGuQingList()
        {
            SortedList<string, OrderGuQing> guQingList = null;
            guQingList = new SortedList<string, OrderGuQing>();

            // Now is formatted with milliseconds and passed as a quoted literal. A record counts
            // as active when GQStartTime <= now <= GQEndTime, with both ends inclusive.
            var now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fff");

            var entityList = EntityTool.GetEntityList<OrderGuQing>("GQStartTime <= '" + now + "' AND GQEndTime >= '" + now + "'").ToList();
            foreach (var entity in entityList)
            {
                // When several active rows share a DishID, only the first one returned is kept.
                // The list is keyed and sorted by DishID, and callers look dishes up by that key.
                if (!guQingList.ContainsKey(entity.DishID))
                {
                    guQingList[entity.DishID] = entity;
                }
            }

            return guQingList;
        }

        /// <summary>
        /// Returns the active record for one dish, or null when none matches;
        /// JudgeGuQingBeforeDianDan treats a null result as no cap. Unlike GetGuQingList, the time
        /// string here has no milliseconds.
        /// </summary>
        public OrderGuQing GetGuQingData(string dishID)
        {
            var now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");

            var guQingEntity = EntityTool.GetEntity<OrderGuQing>("DishID = '" + EscapeSql(dishID) + "' AND GQStartTime <= '" + now + "' AND GQEndTime >= '" + now + "'", "");

            return guQingEntity;
        }

        /// <summary>
        /// Checks a whole table order before it is sent. It totals each dish's quantity, including
        /// package contents, and fails with one line per dish whose total exceeds its active cap.
        /// </summary>
        public HandleResult JudgeGuQingBeforeSongDan(string orderZhuoTaiID, bool isQuickMeal)
        {
            HandleResult result = new HandleResult();

            //*************************判断库存是否充足******************************
            var sqlDishIDGroup = "SELECT  SUM(SumNum) AS SumNum,DishID from "
                            + " ( "
                            + " SELECT IFNULL(SUM(DishNum + DishZengSongNum),0) As SumNum,DishID FROM OrderZhuoTaiDish WHERE OrderZhuoTaiID = '" + EscapeSql(orderZhuoTaiID) + "' AND DishStatusID <> 1 "
                            + " GROUP BY DishID "
                            + " UNION ALL "
                            + " SELECT SUM(tmp.SumNum) as SumNum,tmp.DishID from ( SELECT IFNULL ( "
                            + " ( d.DishNum + d.DishZengSongNum ) * o.DishNum, 0 ) AS SumNum ,d.DishID FROM OrderPackageDishDetail d "
                            + " join OrderZhuoTaiDish o on d.OrderZhuoTaiDishID = o.UID "
                            + " WHERE d.OrderZhuoTaiID = '" + EscapeSql(orderZhuoTaiID) + "' AND d.DishStatusID <> 1 ) tmp GROUP BY DishID ) As t GROUP BY DishID";

            // The default query above sums DishNum + DishZengSongNum per dish from
            // OrderZhuoTaiDish. It adds package detail quantities multiplied by the parent line's
            // DishNum, then regroups the UNION ALL by DishID; rows with DishStatusID 1 are left
            // out. For example, lines of dish A with 2+0 and 1+1, plus a package ordered 3 times
            // that contains 1 A, give 2+2+3 = 7. When this setting is "1" and the order is not a
            // quick meal, both parts are rebuilt to keep only rows whose AddUser is the current
            // user.
            if (!isQuickMeal && "1".Equals(Settings.GetSystemConfig("IsDianCaiBaseLoginUserForDinner", "0")))
            {
                //堂食且基于当前录单员点菜，则只考虑当前录单员的沽清情况

                sqlDishIDGroup = "SELECT  SUM(SumNum) AS SumNum,DishID from "
                            + " ( "
                            + " SELECT IFNULL(SUM(DishNum + DishZengSongNum),0) As SumNum,DishID FROM OrderZhuoTaiDish WHERE OrderZhuoTaiID = '" + EscapeSql(orderZhuoTaiID) + "' AND DishStatusID <> 1 AND AddUser = '" + UserManager.CurrentUserID + "' "
                            + " GROUP BY DishID "
                            + " UNION ALL "
                            + " SELECT SUM(tmp.SumNum) as SumNum,tmp.DishID from "
                            + "( SELECT IFNULL (  "
                            + " ( d.DishNum + d.DishZengSongNum ) * o.DishNum, 0 ) AS SumNum ,d.DishID FROM OrderPackageDishDetail d "
                            + " join OrderZhuoTaiDish o on d.OrderZhuoTaiDishID = o.UID "
                            + " WHERE d.OrderZhuoTaiID = '" + EscapeSql(orderZhuoTaiID) + "' AND d.DishStatusID <> 1 AND d.AddUser = '" + UserManager.CurrentUserID + "') tmp GROUP BY DishID ) As t GROUP BY DishID";
            }



            // Each row is a dictionary with SumNum and DishID keys.
            var sumOfDishEachDish = EntityTool.ToDictionaryList(sqlDishIDGroup);

            // Loaded once and reused for every row.
            var guQingList_ = GetGuQingList();

            var errMsg = "";
            foreach (var item in sumOfDishEachDish)
            {
                if (guQingList_.ContainsKey(item["DishID"].ToString()))
                {
                    var gqEntity = guQingList_[item["DishID"].ToString()];

                    // Only a total strictly greater than DishNumber fails. A total of 7 against
                    // DishNumber 5 fails; against DishNumber 7 it passes.
                    if (Convert.ToDecimal(item["SumNum"]) > gqEntity.DishNumber)
                    {
                        var dishEntity = BaseDataHandler.Instance.GetBaseDish(gqEntity.DishID);

                        // A dish missing from base data adds no message, so its overrun alone does
                        // not make the result fail.
                        if (!object.Equals(null, dishEntity))
                        {
                            // Messages are joined with CRLF, with no separator before the first
                            // one.
                            if (!string.IsNullOrWhiteSpace(errMsg))
                            {
                                errMsg += "\r\n";
                            }

                            // A DishNumber of 0 gives the sold-out message; otherwise the message
                            // reports the remaining cap with the dish's unit name.
                            errMsg += gqEntity.DishNumber == 0 ? dishEntity.DishName + "已被沽清" : (dishEntity.DishName + "数量不够，仅剩" + gqEntity.DishNumber.ToString() + dishEntity.UnitName);
                        }
                    }
                }
            }

            // An empty message means success. This also covers an order with no rows, or one where
            // no dish has an active record.
            if (string.IsNullOrWhiteSpace(errMsg))
            {
                result.CompleteSuccess = true;
            }
            else
            {
                result.SetFail(errMsg);
            }

            return result;
        }

        /// <summary>
        /// Checks whether adding dishNum of one dish to a table order stays within that dish's
        /// active cap. ResultCode 0 is set when there is no record or when the amount fits; on an
        /// overrun only Message is set and the method returns early.
        /// </summary>
        public HandleResult JudgeGuQingBeforeDianDan(string orderZhuoTaiID, string dishID, decimal dishNum, bool isQuickMeal)
        {
            HandleResult result = new HandleResult();

            var guQingEntity = GetGuQingData(dishID);
            if (object.Equals(null, guQingEntity))
            {
                result.ResultCode = 0;
            }
            else
            {
                //判断是否库存充足
                var addUserSql = "";
                // The same setting and isQuickMeal flag as in JudgeGuQingBeforeSongDan narrow the
                // count to rows added by the current user. The filter applies to t1 in both halves
                // of the query.
                if (!isQuickMeal && "1".Equals(Settings.GetSystemConfig("IsDianCaiBaseLoginUserForDinner", "0")))
                {
                    //堂食且基于当前录单员点菜，则只考虑录单员点菜计数
                    addUserSql = " AND t1.AddUser = '" + UserManager.CurrentUserID + "' ";
                }

                // Counts the dish already on the order, one row per t1.UID. A row with Memo3 '1'
                // counts its own DishNum + DishZengSongNum; other rows multiply that by their
                // parent's quantity found through ParentID, or by 1 when there is no parent. The
                // package half does the same and multiplies again by the owning OrderZhuoTaiDish
                // quantity. Only rows with Memo1 '0' or DishStatusID 0 count, and a UID whose sum
                // is NULL counts as 1.
                var sql = "SELECT IFNULL(sum(sumNum),0) AS sumNum FROM "
                + "(SELECT t1.UID,IFNULL(sum((case when t1.Memo3 = '1'"
                + " then (t1.DishNum + t1.DishZengSongNum) else IFNULL(t2.DishNum + t2.DishZengSongNum, 1) * (t1.DishNum + t1.DishZengSongNum)"
                + " end)), 1) AS sumNum "
                + " FROM OrderZhuoTaiDish AS t1 LEFT OUTER JOIN OrderZhuoTaiDish AS t2 ON t2.UID = t1.ParentID "
                + "  WHERE (t1.Memo1 = '0' OR t1.DishStatusID = 0)  AND  t1.OrderZhuoTaiID = '" + EscapeSql(orderZhuoTaiID) + "' AND t1.DishID = '" + EscapeSql(dishID) + "' " + addUserSql + " GROUP BY t1.UID "
                + "UNION "
                + "SELECT t1.UID,IFNULL(sum((case when t1.Memo3 = '1'"
                + " then (t1.DishNum + t1.DishZengSongNum)  * (t3.DishNum + t3.DishZengSongNum) else IFNULL(t2.DishNum + t2.DishZengSongNum, 1) * (t1.DishNum + t1.DishZengSongNum)  * (t3.DishNum + t3.DishZengSongNum)"
                + " end)), 1) AS sumNum "
                + " FROM OrderPackageDishDetail AS t1 "
                + " LEFT OUTER JOIN OrderPackageDishDetail AS t2 ON t2.UID = t1.ParentID INNER JOIN OrderZhuoTaiDish As t3 ON t3.UID = t1.OrderZhuoTaiDishID "
                + "  WHERE  (t1.Memo1 = '0' OR t1.DishStatusID = 0) AND  t1.OrderZhuoTaiID = '" + EscapeSql(orderZhuoTaiID) + "' AND t1.DishID = '" + EscapeSql(dishID) + "' " + addUserSql + " GROUP BY t1.UID) AS t";

                var sumOfThisDish = 0m;

                // With no matching rows, the outer IFNULL yields 0; a null scalar also leaves the
                // total at 0.
                var obj = DataManager.Instance.ExecuteScalar(sql);

                if (!object.Equals(null, obj))
                {
                    sumOfThisDish = Convert.ToDecimal(obj);
                }

                // Only the name and unit are used, and only for the message.
                var dishEntity = BaseDataHandler.Instance.GetBaseDish(dishID);

                // Fails when existing plus requested exceeds the cap; an equal amount passes. With
                // DishNumber 5 and 3 already ordered, a request for 2 gives 5 and passes, while a
                // request for 3 gives 6 and fails.
                if (guQingEntity.DishNumber < sumOfThisDish + dishNum)
                {
                    result.Message = guQingEntity.DishNumber == 0 ? dishEntity.DishName + "已被沽清" : (dishEntity.DishName + "数量不够，仅剩" + guQingEntity.DishNumber.ToString() + dishEntity.UnitName);
                    return result;
                }
                else
                {
                    result.ResultCode = 0;
                }
            }

            return result;
        }

        /// <summary>
        /// 沽清菜品
        /// </summary>
        public HandleResult SetGuQing(string jsonDishGuQingObj)
        {
            HandleResult result = new HandleResult();

            var entityList = (List<GuQingObj>)JsonTool.Deserialize<List<GuQingObj>>(jsonDishGuQingObj);
            if (object.Equals(null, entityList))
            {
                result.SetFail("参数异常！");
                return result;
            }
            var log = new StringBuilder();

            List<string> sqlList = new List<string>();
            try
            {
                foreach (var entity in entityList)
                {
                    string entityLog;
                    // GuQingType is cast straight to E_GUQING_TYPE. Each GetGuQingSql call reloads
                    // the active list, so two entries for the same dish in one request both see
                    // the state from before the batch runs.
                    sqlList.Add(GetGuQingSql(entity.DishID, entity.DishName, entity.DishNum, (E_GUQING_TYPE)entity.GuQingType, out entityLog));
                    log.AppendLine(entityLog);
                }

                // The log and the upload happen only after the batch reports success. Exceptions
                // from building or running the SQL are logged and returned as a failure that
                // carries the exception message.
                if (sqlList.Count > 0 && DataManager.Instance.ExecuteBatch(sqlList.ToArray()))
                {
                    result.CompleteSuccess = true;

                    Log.WriteOperationLog(E_LOG_SOURCE.子母单PC, "沽清操作成功：" + log.ToString(), "", "");

                    //同步延后,加快速度
                    new UploadClass().UploadGuQingDataAsync();
                }
                else
                {
                    result.SetFail("沽清操作失败");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("GuQing SetGuQing:" + ex.ToString());

                result.SetFail("沽清操作失败，原因：" + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// 删除沽清记录
        /// </summary>
        public HandleResult DeleteGuQing(string gqUIDs)
        {
            var ids = gqUIDs.Split(new char[] { ',', '，' }, StringSplitOptions.RemoveEmptyEntries);
            var valueSql = new StringBuilder();
            foreach (var id in ids)
            {
                if (valueSql.Length > 0)
                {
                    valueSql.Append(",");
                }

                valueSql.Append("'" + EscapeSql(id) + "'");
            }

            var result = new HandleResult();

            // Success depends on what ExecuteNonQuery returns, and the upload runs only on
            // success.
            if (valueSql.Length > 0 && DataManager.Instance.ExecuteNonQuery("DELETE FROM OrderGuQing WHERE UID IN (" + valueSql.ToString() + ")"))
            {
                result.CompleteSuccess = true;

                //同步延后,加快速度
                new UploadClass().UploadGuQingDataAsync();
            }
            else
            {
                result.SetFail("删除沽清操作失败");
            }

            return result;
        }

        /// <summary>
        /// Builds the INSERT or UPDATE text for one dish and reports a log line through log; it
        /// does not run the SQL. The window comes from the type: the current CanBie interval (which
        /// also yields canBieID), the day interval from CanBieHandler, or now to a fixed far-future
        /// end for 长期. An existing active record for the dish is updated; otherwise a new record is
        /// inserted with a fresh GUID for the current store.
        /// </summary>
        private string GetGuQingSql(string dishID, string dishName, decimal num, E_GUQING_TYPE type, out string log)
        {
            var guQingList = GetGuQingList();
            log = "";

            DateTime startTime = DateTime.Now;
            DateTime endTime = DateTime.Now;
            string canBieID = "";
            string sql = "";

            // In the default branch, start and end both keep the moment they were read, so the
            // window is effectively a single instant.
            switch (type)
            {
                case E_GUQING_TYPE.按餐别:
                    CanBieHandler.Instance.GetCurIntervalBaseCanBie(out canBieID, out startTime, out endTime);
                    break;
                case E_GUQING_TYPE.按天:
                    CanBieHandler.Instance.GetDayIntervalBaseCanBie(out startTime, out endTime);//按天则添加当天的24小时
                    break;
                case E_GUQING_TYPE.长期:
                    endTime = DateTime.Parse("2199-01-01T00:00:00");
                    break;
                default:
                    break;
            }

            if (!guQingList.ContainsKey(dishID))
            {
                var entity = new OrderGuQing();
                entity.UID = CommonTool.GetGuid();
                entity.StoreID = UserManager.CurrentStoreID;

                entity.DishID = dishID;
                entity.DishNumber = num;
                entity.GQStartTime = startTime;
                entity.GQEndTime = endTime;
                entity.GQType = (int)type;
                entity.CanBieID = canBieID;
                entity.AddUser = UserManager.CurrentUserID;
                entity.AddTime = DateTime.Now;
                entity.UpdateUser = UserManager.CurrentUserID;
                entity.UpdateTime = DateTime.Now;
                entity.Memo = "";

                sql = entity.InsertSql;

                log = "【" + dishName + "】添加沽清记录，沽清数量【" + entity.DishNumber.ToString() + "】，沽清时间(" + entity.GQStartTime.ToString() + "--" + entity.GQEndTime.ToString() + ")";
            }
            else
            {
                // The entity from the active list is changed and its UpdateSql is used, so its
                // UID, AddUser and AddTime stay the same.
                var entity = guQingList[dishID];

                entity.GQStartTime = startTime;
                entity.GQEndTime = endTime;
                entity.GQType = (int)type;
                entity.CanBieID = canBieID;

                entity.DishNumber = num;
                entity.Memo = "";
                entity.UpdateUser = UserManager.CurrentUserID;
                entity.UpdateTime = DateTime.Now;

                sql = entity.UpdateSql;

                log = "【" + dishName + "】修改沽清记录，沽清数量【" + entity.DishNumber.ToString() + "】，沽清时间(" + entity.GQStartTime.ToString() + "--" + entity.GQEndTime.ToString() + ")";
            }

            return sql;
        }

        /// <summary>
        /// 获取沽清的菜品
        /// </summary>
        public List<OrderGuQingExtra> GetGuQingListExtra(string keyword)
        {
            var now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fff");

            var sql = @"SELECT a.UID,a.DishNumber,a.UpdateTime StrUpdateTime, a.GQStartTime as StrGQStartTime,a.GQEndTime as StrGQEndTime,
a.DishID,b.DishName,b.QuickCode1,c.TrueName,a.GQType FROM OrderGuQing a 
left join BaseDish b on a.DishID=b.UID
left join SysGroupUser c on a.UpdateUser=c.UID
where a.GQStartTime <= '" + now + "' AND a.GQEndTime >= '" + now + "'";
            // A keyword filters by substring of QuickCode1 or DishCode, not by dish name.
            if (!string.IsNullOrEmpty(keyword))
            {
                sql += " and (b.QuickCode1 like '%" + EscapeSql(keyword) + "%' or b.DishCode like '%" + EscapeSql(keyword) + "%')";
            }

            var entityList = DataManager.Instance.ExecuteQuery<OrderGuQingExtra>(sql, null).ToList();

            return entityList;
        }

        /// <summary>
        /// Row type for GetGuQingListExtra. It adds display fields, holds the times as strings, and
        /// declares GQType as int here.
        /// </summary>
        public class OrderGuQingExtra : OrderGuQing
        {
            public string DishName { get; set; }

            public string QuickCode1 { get; set; }

            public string TrueName { get; set; }

            public string StrUpdateTime { get; set; }

            public string StrGQStartTime { get; set; }

            public string StrGQEndTime { get; set; }

            public int GQType { get; set; }
        }

        /// <summary>
        /// 沽清查看查询
        /// </summary>
        /// <param name="dishTypeID">"-1" OR DishTypeID</param>
        /// <param name="keyword">QuickCode1_name</param>
        public List<Dictionary<string, Object>> SearchDishAndGuQingStatus(string dishTypeID, string keyword)
        {
            var wh = "";

            if (!string.Equals(dishTypeID, "-1") && !string.IsNullOrEmpty(dishTypeID))
            {
                wh += " AND BaseDish.TypeID = '" + EscapeSql(dishTypeID) + "' ";
            }

            if (!string.IsNullOrEmpty(keyword))
            {
                if (keyword != "")
                {
                    wh += " AND (BaseDish.QuickCode1 like '%" + EscapeSql(keyword) + "%' OR BaseDish.DishName like '%" + EscapeSql(keyword) + "%' OR BaseDish.DishCode like '%" + EscapeSql(keyword) + "%')";
                }
                else
                {
                    wh = " AND 1 <> 1";
                }
            }

            var now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");

            // IFNULL treats a null IsSelfHelp as 0, so only dishes with IsSelfHelp 1 are excluded.
            var sql = @"SELECT BaseDish.*,IFNULL(OrderGuQing.DishNumber,-1) AS DishNum FROM BaseDish INNER JOIN BaseDishType ON BaseDish.TypeID = BaseDishType.UID 
LEFT JOIN OrderGuQing ON (OrderGuQing.DishID = BaseDish.UID AND OrderGuQing.GQStartTime <= '" + now + "' AND OrderGuQing.GQEndTime >= '" + now + @"' ) 
Where BaseDishType.IsEnable = 1 AND BaseDish.IsEnable = 1  AND IFNULL(BaseDish.IsSelfHelp,0) <> 1 " + wh + @" ORDER BY BaseDish.QuickCode1";

            // The query result is deserialized from JSON into one dictionary per row.
            return JsonTool.Deserialize<List<Dictionary<string, Object>>>(DataManager.Instance.ExecuteQuery(sql, null));
        }

        /// <summary>
        /// 修改沽清菜品库存
        /// </summary>
        public HandleResult EditGuQing(string jsonDishGuQingObj)
        {
            HandleResult result = new HandleResult();
            var entity = (GuQingObj)JsonTool.Deserialize<GuQingObj>(jsonDishGuQingObj);
            if (object.Equals(null, entity))
            {
                result.SetFail("参数异常！");
                return result;
            }
            ////更改沽清数量
            (GetGuQingList() as SortedList<string, OrderGuQing>).TryGetValue(entity.DishID, out OrderGuQing guqing);
            if (guqing != null)
            {
                guqing.DishNumber = entity.DishNum;
                guqing.UpdateUser = UserManager.CurrentUserID;
                guqing.UpdateTime = DateTime.Now;
                var sql = guqing.UpdateSql;
                var log = "【" + entity.DishName + "】修改沽清记录，沽清数量【" + guqing.DishNumber.ToString() + "】，沽清时间(" + guqing.GQStartTime.ToString() + "--" + guqing.GQEndTime.ToString() + ")";
                List<string> sqlList = new List<string>();
                sqlList.Add(sql);
                try
                {
                    if (DataManager.Instance.ExecuteBatch(sqlList.ToArray()))
                    {
                        result.CompleteSuccess = true;

                        Log.WriteOperationLog(E_LOG_SOURCE.子母单PC, "沽清操作成功：" + log.ToString(), "", "");

                        //同步延后,加快速度
                        new UploadClass().UploadGuQingDataAsync();
                    }
                    else
                    {
                        result.SetFail("沽清操作失败");
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLog("GuQing EditGuQing:" + ex.ToString());

                    result.SetFail("沽清操作失败，原因：" + ex.Message);
                }
            }
            else { result.SetFail("沽清操作失败"); }
            return result;
        }


        /// <summary>
        /// JSON payload for SetGuQing and EditGuQing; only SetGuQing reads GuQingType.
        /// </summary>
        class GuQingObj
        {
            public string DishID { get; set; }

            public string DishName { get; set; }

            public decimal DishNum { get; set; }

            public int GuQingType { get; set; }
        }

        /// <summary>
        /// 菜品售完,设置沽清菜品
        /// </summary>
        public HandleResult AddToGuQing(OrderZhuoTaiDish orderDish)
        {
            var guQingList = GetGuQingList();
            OrderGuQing entity = null;
            if (guQingList.ContainsKey(orderDish.DishID))
            {
                entity = guQingList[orderDish.DishID];
            }

            List<string> sqlList = new List<string>();
            string log = "";

            if (entity != null)//编辑
            {
                entity.DishNumber = 0;
                entity.UpdateUser = UserManager.CurrentUserID;
                entity.UpdateTime = DateTime.Now;
                sqlList.Add(entity.UpdateSql);

                log = "【" + orderDish.DishName + "】沽清，沽清时间(" + entity.GQStartTime.ToString() + "--" + entity.GQEndTime.ToString() + ")";

            }
            else //插入
            {
                if (!int.TryParse(Settings.GetSystemConfig("GuQingDefaultMode", "1"), out int defaultMode))
                {
                    defaultMode = 1;//沽清默认模式 值为：1 按餐别时间点 2 按天(当天24小时) 3 长期
                }

                DateTime startTime = DateTime.Now;
                DateTime endTime = DateTime.Now;
                string canBieID = "";

                switch (defaultMode)
                {
                    case 1:
                        CanBieHandler.Instance.GetCurIntervalBaseCanBie(out canBieID, out startTime, out endTime);
                        break;
                    case 2:
                        CanBieHandler.Instance.GetDayIntervalBaseCanBie(out startTime, out endTime);//按天则添加当天的24小时
                        break;
                    case 3:
                        endTime = DateTime.Parse("2199-01-01T00:00:00");
                        break;
                    default:
                        break;
                }

                entity = new OrderGuQing();
                entity.UID = CommonTool.GetGuid();
                entity.StoreID = UserManager.CurrentStoreID;

                entity.DishID = orderDish.DishID;
                entity.DishNumber = 0;//设置为0
                entity.GQStartTime = startTime;
                entity.GQEndTime = endTime;
                entity.GQType = defaultMode;
                entity.CanBieID = canBieID;
                entity.AddUser = UserManager.CurrentUserID;
                entity.AddTime = DateTime.Now;
                entity.UpdateUser = UserManager.CurrentUserID;
                entity.UpdateTime = DateTime.Now;
                entity.Memo = "";

                sqlList.Add(entity.InsertSql);

                log = "【" + orderDish.DishName + "】添加沽清记录，沽清数量【" + entity.DishNumber.ToString() + "】，沽清时间(" + entity.GQStartTime.ToString() + "--" + entity.GQEndTime.ToString() + ")";
            }

            var result = new HandleResult();

            try
            {
                if (DataManager.Instance.ExecuteBatch(sqlList.ToArray()))
                {
                    result.CompleteSuccess = true;
                    Log.WriteOperationLog(E_LOG_SOURCE.子母单PC, "沽清操作成功：" + log.ToString(), "", "");
                    //同步延后,加快速度
                    new UploadClass().UploadGuQingDataAsync();
                }
                else
                {
                    result.SetFail("沽清操作失败");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("GuQing AddToGuQing:" + ex.ToString());

                result.SetFail("沽清操作失败，原因：" + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Amount to add back to one dish's cap, with the name used in the log.
        /// </summary>
        class ReturnGuQingObj
        {
            public decimal GuQingNumber { get; set; }

            public string DishName { get; set; }
        }

        /// <summary>
        /// 返还沽清数量
        /// </summary>
        public void ReturnGuQing(OrderZhuoTaiDish orderDish, decimal returnNum)
        {
            Dictionary<string, ReturnGuQingObj> dic = new Dictionary<string, ReturnGuQingObj>();
            // The dish itself gives back exactly returnNum.
            dic.Add(orderDish.DishID, new ReturnGuQingObj() { GuQingNumber = returnNum, DishName = orderDish.DishName });

            var pcdList = QianTai.GetPeiCaiDishesRelatedOrder(orderDish.UID, true);
            foreach (var item in pcdList)
            {
                // Items with Memo3 '1' give back their own DishNum, and only when the order line's
                // DishNum + DishZengSongNum rounds to 0 at three decimals. Other items give back
                // DishNum × returnNum; for example, DishNum 2 with returnNum 3 adds 6.
                if (string.Equals(item.Memo3, "1"))
                {
                    if (Formatter.GetFormattedNum(orderDish.DishNum + orderDish.DishZengSongNum, 3) == 0)
                    {
                        if (!dic.ContainsKey(item.DishID))
                        {
                            dic.Add(item.DishID, new ReturnGuQingObj() { GuQingNumber = item.DishNum, DishName = item.DishName });
                        }
                        else
                        {
                            // A second item for the same dish adds to the existing amount, rounded
                            // to three decimals.
                            dic[item.DishID] = new ReturnGuQingObj() { GuQingNumber = Formatter.GetFormattedNum(dic[item.DishID].GuQingNumber + item.DishNum, 3), DishName = item.DishName };
                        }
                    }
                }
                else
                {
                    if (!dic.ContainsKey(item.DishID))
                    {
                        dic.Add(item.DishID, new ReturnGuQingObj() { GuQingNumber = Formatter.GetFormattedNum(item.DishNum * returnNum, 3), DishName = item.DishName });
                    }
                    else
                    {
                        dic[item.DishID] = new ReturnGuQingObj() { GuQingNumber = Formatter.GetFormattedNum(dic[item.DishID].GuQingNumber + item.DishNum * returnNum, 3), DishName = item.DishName };
                    }
                }
            }

            if (orderDish.IsPackage)
            {
                //如果是套餐,直接退沽清的基本单位
                var packageDetailList = QianTai.GetOrderPackageDishDetailList(orderDish.UID, true);
                // A package detail row for a dish not yet in dic adds (DishNum + DishZengSongNum)
                // × returnNum; for example, 1 + 1 with returnNum 2 adds 4. For a dish already
                // present, the amount added is DishNum × returnNum.
                foreach (var item in packageDetailList)
                {
                    if (!dic.ContainsKey(item.DishID))
                    {
                        dic.Add(item.DishID, new ReturnGuQingObj() { GuQingNumber = Formatter.GetFormattedNum((item.DishNum + item.DishZengSongNum) * returnNum, 3), DishName = item.DishName });
                    }
                    else
                    {
                        dic[item.DishID] = new ReturnGuQingObj() { GuQingNumber = Formatter.GetFormattedNum(dic[item.DishID].GuQingNumber + item.DishNum * returnNum, 3), DishName = item.DishName };
                    }
                }
            }

            var guQingList = GetGuQingList();
            List<string> sqlList = new List<string>();
            string log = "";

            foreach (var dishID in dic.Keys)
            {
                if (guQingList.ContainsKey(dishID))
                {
                    var obj = dic[dishID];
                    var guQingEntity = guQingList[dishID];

                    // The new cap is the old cap plus the returned amount, rounded to three
                    // decimals; for example, 2 + 4 gives 6.
                    guQingEntity.DishNumber = Formatter.GetFormattedNum(guQingEntity.DishNumber + obj.GuQingNumber, 3);
                    guQingEntity.UpdateUser = UserManager.CurrentUserID;
                    guQingEntity.UpdateTime = DateTime.Now;
                    sqlList.Add(guQingEntity.UpdateSql);
                    log += "【" + obj.DishName + "】更新沽清记录，返回数量【" + obj.GuQingNumber.ToString() + "】，沽清时间(" + guQingEntity.GQStartTime.ToString() + "--" + guQingEntity.GQEndTime.ToString() + ")" + ";";
                }
            }

            // The log and the upload run only when at least one update was built and the batch
            // succeeded.
            if (sqlList.Count > 0 && DataManager.Instance.ExecuteBatch(sqlList))
            {
                Log.WriteOperationLog(E_LOG_SOURCE.子母单PC, "【" + orderDish.DishName + "】返还沽清数量成功：" + log.ToString(), "", "");

                //同步延后,加快速度
                new UploadClass().UploadGuQingDataAsync();
            }
        }
    }
}
