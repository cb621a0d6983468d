/*
 * Serves a mobile client's requests: it loads an open desk's order with its related rows, fetches
 * and prints bill documents, lists a BanCi's finished orders and a user's settlement rows,
 * maintains OrderGuQing records, and takes in whole orders submitted from the client. Most methods
 * build SQL by string concatenation for DataManager.Instance and return JSON strings or booleans.
 * The three SongDan entry points follow one order of steps: login and duplicate checks, a
 * transactional insert through addDataToTableForMobile, a SongDan or SongDanAndPrint call,
 * recording the lsh with DataTool.InsertLSH, and an optional fast-pay completion gated by
 * validateJieSuanForFastPay. Transactional writes in those paths are serialized by locking
 * DataManager.GetLockedTransObject().
 */
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Print;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace Com.Dalvedex.Service.Interface
{
    public partial class MobileInterface
    {
        /// <summary>
        /// Checks run in a fixed order: a logged-in user, the desk exists, the desk is not locked,
        /// it has an OrderZhuoTai row, and the linked OrderInfo exists. Each failure returns at
        /// once with only ErrorInfo set. On success, Value holds the serialized OrderRelatedObject
        /// and Result is true.
        /// </summary>
        public string getRelatedOrderInfoForZhuoTai(string deskID, string jieSuanMark)
        {
            ResponsedResult resp = new ResponsedResult();
            if (string.IsNullOrEmpty(UserManager.CurrentUserID))
            {
                resp.ErrorInfo = "前台还未登录";
                return resp.ToWebResult();
            }
            var desk = QianTai.GetBaseZhuoTai(deskID);
            if (null == desk)
            {
                resp.ErrorInfo = "未找到桌台";
                return resp.ToWebResult();
            }
            if (QianTai.IsLockedZhuoTai(deskID))
            {
                resp.ErrorInfo = "桌台已被锁定";
                return resp.ToWebResult();
            }
            var orderZhuoTaiSql = "SELECT * FROM OrderZhuoTai WHERE ZhuoTaiID ='" + escapeSqlValue(deskID) + "'";
            var orderZhuoTai = DataManager.Instance.ExecuteQueryReturnTable(orderZhuoTaiSql);
            if (orderZhuoTai.Rows.Count <= 0)
            {
                resp.ErrorInfo = "该桌台尚未开台";
                return resp.ToWebResult();
            }
            // Only the first OrderZhuoTai row's OrderID is used, even when the desk has several
            // rows.
            var orderID = orderZhuoTai.Rows[0]["OrderID"].ToString();
            orderZhuoTaiSql = "SELECT * FROM OrderInfo  WHERE UID ='" + orderID + "'";
            var orderInfo = DataManager.Instance.ExecuteQueryReturnTable(orderZhuoTaiSql);
            if (orderInfo.Rows.Count <= 0)
            {
                resp.ErrorInfo = "未找到账单信息";
                return resp.ToWebResult();
            }
            // Passing exactly "1" as jieSuanMark skips the IsEnterPayQueue check, so such a caller
            // can still load an order flagged by that column. Any other value, including null,
            // rejects those orders.
            if (!object.Equals(jieSuanMark, "1") && CommonTool.ConvertToBool(orderInfo.Rows[0]["IsEnterPayQueue"]))
            {
                resp.ErrorInfo = "该桌台账单已封账";
                return resp.ToWebResult();
            }
            OrderRelatedObject returnObj = new OrderRelatedObject();
            returnObj.orderInfo = EntityTool.ToDictionary(orderInfo.Rows[0]);
            returnObj.orderZhuoTai = EntityTool.ToDictionary(orderZhuoTai.Rows[0]);
            // The orderInfo variable is reused for each later query. Only the first OrderZheKou
            // row whose BAK2 is not '0' is kept. When none matches, an empty dictionary is
            // assigned, so the serialized object still carries the key.
            orderZhuoTaiSql = "SELECT * FROM OrderZheKou  WHERE OrderID ='" + orderID + "' AND BAK2 <> '0'";
            orderInfo = DataManager.Instance.ExecuteQueryReturnTable(orderZhuoTaiSql);
            if (orderInfo.Rows.Count > 0)
            {
                returnObj.orderZheKou = EntityTool.ToDictionary(orderInfo.Rows[0]);
            }
            else
            {
                returnObj.orderZheKou = new Dictionary<string, object>();
            }
            // Only dish rows with DishStatusID = 1 go into orderDishList.
            orderZhuoTaiSql = "SELECT * FROM OrderZhuoTaiDish  WHERE OrderID ='" + orderID + "' AND DishStatusID = 1";
            orderInfo = DataManager.Instance.ExecuteQueryReturnTable(orderZhuoTaiSql);



            returnObj.orderDishList = EntityTool.ToDictionaryList(orderInfo);

            // Only settlement rows with IsValid = 1 go into orderJieSuanList.
            orderZhuoTaiSql = "SELECT * FROM OrderJieSuan  WHERE OrderID ='" + orderID + "' AND IsValid = 1";
            orderInfo = DataManager.Instance.ExecuteQueryReturnTable(orderZhuoTaiSql);

            returnObj.orderJieSuanList = EntityTool.ToDictionaryList(orderInfo);
            resp.Result = true;
            // Value carries the object already serialized to JSON text, so the outer web result
            // holds JSON nested as a string.
            resp.Value = JsonTool.Serialize(returnObj);

            return resp.ToWebResult();
        }

        /// <summary>
        /// Returns an empty string when the desk has no order row. Otherwise it passes that row's
        /// UID column to GetKeYongDanJu with the Accountbill paper type.
        /// </summary>
        public string getKeYongDanJu(string zhuoTaiID)
        {
            var orderInfo = QianTai.GetOrderZhuoTaiBaseZhuoTaiID(zhuoTaiID);
            if (object.Equals(orderInfo, null))
            {
                return "";
            }
            var printItem = new PrintMethod();
            return printItem.GetKeYongDanJu(orderInfo["UID"].ToString(), E_PAPER_TYPE.Accountbill);
        }
        /// <summary>
        /// Same shape as getKeYongDanJu, but this one reads the row's OrderID column where that
        /// method reads UID.
        /// </summary>
        public string getDuiZhangDanJu(string zhuoTaiID)
        {
            var orderInfo = QianTai.GetOrderZhuoTaiBaseZhuoTaiID(zhuoTaiID);
            if (object.Equals(orderInfo, null))
            {
                return "";
            }
            var printItem = new PrintMethod();
            return printItem.GetDuiZhangDanJu(orderInfo["OrderID"].ToString(), E_PAPER_TYPE.Accountbill);
        }
        /// <summary>
        /// paperType must be an integer string, or int.Parse throws FormatException. Any parsed
        /// integer is cast to E_PAPER_TYPE as is.
        /// </summary>
        public string getJieZhangDanJu(string orderID, string paperType)
        {
            var printItem = new PrintMethod();
            return printItem.GetJieZhangDanJu(orderID, (E_PAPER_TYPE)int.Parse(paperType));
        }

        /// <summary>
        /// Generates and prints only when GetLocalPrinter returns a non-null printer. A true result
        /// only means GenerateJieZhangDan and PrintIt were called without throwing.
        /// </summary>
        public bool PrintJieZhangDanSupplementary(string orderID)
        {
            var result = false;
            var printItem = new PrintMethod();
            var localPrinter = printItem.GetLocalPrinter();
            if (!object.Equals(null, localPrinter))
            {
                printItem.GenerateJieZhangDan(orderID, false, false, false, true);
                printItem.PrintIt();
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Keyed on GetLocalPrinterID instead: a null, empty or whitespace id returns false without
        /// generating anything. content is handed to GeneratePrintDanJu unchanged.
        /// </summary>
        public bool PrintDanJu(string content)
        {
            var result = false;
            var printItem = new PrintMethod();
            var id = printItem.GetLocalPrinterID();
            if (!string.IsNullOrWhiteSpace(id))
            {
                printItem.GeneratePrintDanJu(id, content);
                printItem.PrintIt();
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Returns "" when the user has no current BanCi. Otherwise it returns JSON rows of that
        /// BanCi's HisOrderInfo ordered by OrderCode, each with its desk names joined by commas.
        /// The two branches build the same columns differently, because group_concat is used only
        /// on the non-SQL Server path.
        /// </summary>
        public string GetBanCiOrder(string userID)
        {
            var result = "";
            var banCiHao = QianTai.GetCurrentBanCi(userID);
            if (!object.Equals(null, banCiHao))
            {
                var banCiID = banCiHao.UID;
                if (!DataManager.UsingSqlServer)
                {
                    // group_concat collapses the HisOrderZhuoTai names per order inside the query.
                    // The INNER JOIN leaves out orders that have no desk row.
                    result = DataManager.Instance.ExecuteQuery("SELECT UID,OrderCode,OrderYuanShiMoney,OrderShiJiMoney,OrderZheKouMoney,OrderYouMianMoney,OrderMoLingMoney,t.ZhuoTaiName," +
                    "JieSuanUserName," +
                    "JieSuanTime  FROM HisOrderInfo INNER JOIN (select OrderID, group_concat(ZhuoTaiName) ZhuoTaiName from HisOrderZhuoTai group by OrderID) t ON t.OrderID = HisOrderInfo.UID WHERE BanCiHaoID = '" + banCiID + "' Order BY OrderCode");
                }
                else
                {
                    #region Sql server
                    // Fetches every desk row for the BanCi in one query, so the names can be
                    // joined in memory below without a query per order.
                    var list = DataManager.Instance.ExecuteQueryReturnTable("SELECT HisOrderZhuoTai.UID,HisOrderZhuoTai.OrderID,HisOrderZhuoTai.ZhuoTaiName " +
                    " FROM HisOrderZhuoTai " +
                    "INNER JOIN HisOrderInfo " +
                    "ON HisOrderInfo.UID = HisOrderZhuoTai.OrderID WHERE HisOrderInfo.BanCiHaoID = '" + banCiID + "'");


                    // '' AS ZhuoTaiName creates the column the loop overwrites. Orders without a
                    // desk row stay in this result with an empty name.
                    var dataSource = DataManager.Instance.ExecuteQueryReturnTable("SELECT UID,OrderCode,OrderYuanShiMoney,OrderShiJiMoney,OrderZheKouMoney,OrderYouMianMoney,OrderMoLingMoney,'' AS ZhuoTaiName," +
                    "JieSuanUserName," +
                    "JieSuanTime FROM HisOrderInfo WHERE BanCiHaoID = '" + banCiID + "' Order BY OrderCode");

                    foreach (DataRow row in dataSource.Rows)
                    {
                        // DataTable.Select filters the in-memory desk list by this order's UID.
                        // For example, two rows named A1 and A2 produce "A1,A2".
                        var selectArray = list.Select("OrderID = '" + row["UID"] + "'");
                        var deskName = "";
                        foreach (var item in selectArray)
                        {
                            // A comma is added only after a non-blank accumulated value, so the
                            // first name never gets a leading comma.
                            if (!string.IsNullOrWhiteSpace(deskName))
                            {
                                deskName += ",";
                            }
                            deskName += item["ZhuoTaiName"];
                        }
                        row["ZhuoTaiName"] = deskName;
                    }
                    // AcceptChanges marks the edited rows as unchanged before they are converted
                    // to JSON; the new ZhuoTaiName values stay.
                    dataSource.AcceptChanges();
                    result = DataManager.Instance.DateTableToJson(dataSource);
                    #endregion
                }

            }
            return result;
        }
        public string GetCurrentBanCiID()
        {
            return QianTai.GetCurrentBanCiID(true);
        }

        /// <summary>
        /// OpenOrderAccount runs only when QianTai.FanJieSuan reports success. The out message is
        /// discarded, so callers see only the bool.
        /// </summary>
        public bool FanJieSuan(string orderID, string reason)
        {
            string msg;
            var result = QianTai.FanJieSuan(orderID, reason, out msg);
            if (result)
            {
                QianTai.OpenOrderAccount(orderID);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Passes straight through to QianTai.RemoveSpecialJieSuan and returns its string.
        /// </summary>
        public string RemoveJieSuan(string jieSuanID, string userID)
        {
            return QianTai.RemoveSpecialJieSuan(jieSuanID, userID);
        }

        /// <summary>
        /// Returns "" if date does not parse. Otherwise it returns the user's HisOrderJieSuan rows
        /// within one business day. That day starts at the first BaseCanBie StartTime on the given
        /// date and ends one second before the same time on the next day.
        /// </summary>
        public string GetAllJieSuan(string userID, string date)
        {
            DateTime currentDate;
            if (!DateTime.TryParse(date, out currentDate))
            {
                return "";
            }
            // The first enabled BaseCanBie row ordered by SeqID decides where each business day
            // begins.
            var baseCanBie = Com.Dalvedex.Common.Cache.Instance.GetBaseDataRows("BaseCanBie", "IsEnable = 1", "SeqID")[0];

            var curStr = currentDate.ToString("yyyy-MM-dd");
            var whiteSpace = " ";

            // Only the time of day of StartTime is used, joined to the requested date. A StartTime
            // of 10:30:00 gives a window from 10:30:00 on that date through 10:29:59 on the next.
            var curCanBieDayBeginStr = curStr + whiteSpace + Convert.ToDateTime(baseCanBie["StartTime"]).ToString("HH:mm:ss");
            DateTime curCanBieDayBeginTime = DateTime.Parse(curCanBieDayBeginStr);
            var nextStr = currentDate.AddDays(1).ToString("yyyy-MM-dd");
            var nextCanBieDayBeginStr = nextStr + whiteSpace + Convert.ToDateTime(baseCanBie["StartTime"]).ToString("HH:mm:ss");
            DateTime nextCanBieDayBeginTime = DateTime.Parse(nextCanBieDayBeginStr);
            // The end is one second before the next day's start, which pairs with the inclusive <=
            // comparison in the query.
            DateTime curCanBieDayEndTime = nextCanBieDayBeginTime.AddSeconds(-1);
            var sql = "SELECT * FROM HisOrderJieSuan WHERE AddUser = '" + escapeSqlValue(userID) + "' AND AddTime >= '" + curCanBieDayBeginTime.ToString("yyyy-MM-ddTHH:mm:ss") + "' AND AddTime <= '" + curCanBieDayEndTime.ToString("yyyy-MM-ddTHH:mm:ss") + "'";
            return DataManager.Instance.ExecuteQuery(sql);
        }

        /// <summary>
        /// Validates the dish, the number and the type, then works out the GuQing window. Type 1
        /// uses the current CanBie interval and stores its id. Type 2 uses the whole-day interval.
        /// Any other integer runs from now to a fixed far-future end. It then updates the
        /// OrderGuQing row for the dish that is active at this moment, or inserts one, logs the
        /// change, and queues an upload on success.
        /// </summary>
        public string SetGuQingBaseTime(string dishID, string guQingNumStr, string guQingTypeStr, string userID)
        {
            var result = new HandleResult();
            var baseDish = QianTai.GetBaseDish(dishID);
            if (object.Equals(null, baseDish))
            {
                result.Message = "未找到匹配的品项数据";
                return JsonTool.Serialize(result);
            }
            decimal guQingNum;
            if (!decimal.TryParse(guQingNumStr, out guQingNum))
            {
                result.Message = "沽清数量格式不正确";
                return JsonTool.Serialize(result);
            }

            int guQingType;
            if (!int.TryParse(guQingTypeStr, out guQingType))
            {
                result.Message = "沽清类型格式不正确";
                return JsonTool.Serialize(result);
            }

            // Every branch below either assigns both times or returns. canBieID stays "" unless
            // the type is 1.
            DateTime startTime = default;
            DateTime endTime = default;

            string canBieID = "";
            if (guQingType == 1)//时段
            {
                if (!CanBieHandler.Instance.GetCurIntervalBaseCanBie(out canBieID, out startTime, out endTime))
                {
                    result.Message = "获取当前餐别出错";
                    return JsonTool.Serialize(result);
                }
            }
            else if (guQingType == 2)//本天
            {
                if (!CanBieHandler.Instance.GetDayIntervalBaseCanBie(out startTime, out endTime))
                {
                    result.Message = "获取餐别数据出错";
                    return JsonTool.Serialize(result);
                }
            }
            else//长期
            {
                startTime = DateTime.Now;
                endTime = DateTime.Parse("2199-01-01");
            }


            // A row counts as active only if GQStartTime <= now <= GQEndTime. A row whose window
            // has not started or has ended is not found, so a new row is inserted beside it.
            var currentTimeStr = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            var sql = "SELECT * FROM OrderGuQing WHERE GQStartTime <= '" + currentTimeStr + "' AND GQEndTime >= '" + currentTimeStr + "' AND DishID = '" + escapeSqlValue(dishID) + "'";

            var guQingList = EntityTool.ToEntityList<OrderGuQing>(DataManager.Instance.ExecuteQueryReturnTable(sql));
            if (guQingList.Count <= 0)
            {
                var guQing = new OrderGuQing();
                guQing.UID = CommonTool.GetGuid();
                guQing.StoreID = UserManager.CurrentStoreID;
                guQing.DishID = dishID;
                guQing.DishNumber = guQingNum;
                guQing.GQStartTime = startTime;
                guQing.GQEndTime = endTime;
                guQing.GQType = guQingType;
                guQing.CanBieID = canBieID;
                guQing.AddUser = userID;
                guQing.AddTime = DateTime.Now;
                guQing.UpdateUser = userID;
                guQing.UpdateTime = DateTime.Now;
                guQing.Memo = "1";

                if (DataManager.Instance.ExecuteNonQuery(guQing.InsertSql))
                {
                    result.ResultCode = ResultCode.Successful;
                    Log.WriteOperationLog(E_LOG_SOURCE.Mobile, "【" + baseDish.DishName + "】添加沽清记录，沽清数量【" + guQing.DishNumber
                        + "】，沽清时间(" + guQing.GQStartTime + "--" + guQing.GQEndTime + ")");
                }
                else
                {
                    result.Message = "数据操作失败";
                }
            }
            else
            {
                // If several active rows exist, only the first is updated. AddUser and AddTime
                // keep their stored values.
                var guQing = guQingList[0];

                guQing.GQStartTime = startTime;
                guQing.GQEndTime = endTime;
                guQing.GQType = guQingType;
                guQing.DishNumber = guQingNum;
                guQing.CanBieID = canBieID;
                guQing.Memo = "1";
                guQing.UpdateUser = userID;
                guQing.UpdateTime = DateTime.Now;

                if (DataManager.Instance.ExecuteNonQuery(guQing.UpdateSql))
                {
                    result.ResultCode = ResultCode.Successful;
                    Log.WriteOperationLog(E_LOG_SOURCE.Mobile, "【" + baseDish.DishName + "】修改沽清记录，沽清数量【" + guQing.DishNumber +
                       "】，沽清时间(" + guQing.GQStartTime + "--" + guQing.GQEndTime + ")");
                }
                else
                {
                    result.Message = "数据操作失败";
                }
            }

            // The upload runs on a thread-pool thread after the result is decided. Its outcome
            // does not change the returned JSON.
            if (result.CompleteSuccess)
            {
                System.Threading.ThreadPool.QueueUserWorkItem(o =>
                {
                    new UploadClass().UploadGuQingData("");
                });
            }

            return JsonTool.Serialize(result);
        }


        /// <summary>
        /// A fixed-type variant that acts as UserManager.CurrentUser. It always writes GQType 2
        /// with the whole-day interval and an empty CanBieID, and does not check that the dish
        /// exists. It returns false only when guQingNumStr fails to parse or the insert or update
        /// reports failure.
        /// </summary>
        public bool SetGuQing(string dishID, string guQingNumStr)
        {
            // CurrentUser is dereferenced later for StoreID and UID, so a logged-in user is
            // needed.
            SysGroupUser currentUser = UserManager.CurrentUser;
            var currentTimeStr = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            decimal guQingNum;
            if (!decimal.TryParse(guQingNumStr, out guQingNum))
            {
                return false;
            }
            var sql = "SELECT * FROM OrderGuQing WHERE GQStartTime <= '" + currentTimeStr + "' AND GQEndTime >= '" + currentTimeStr + "' AND DishID = '" + escapeSqlValue(dishID) + "'";
            var guQingList = EntityTool.ToEntityList<OrderGuQing>(DataManager.Instance.ExecuteQueryReturnTable(sql));
            DateTime startTime = default, endTime = default;
            CanBieHandler.Instance.GetDayIntervalBaseCanBie(out startTime, out endTime);
            var result = false;
            if (guQingList.Count <= 0)
            {
                var guQing = new OrderGuQing();
                guQing.UID = CommonTool.GetGuid();
                guQing.StoreID = currentUser.StoreID;
                guQing.DishID = dishID;
                guQing.DishNumber = guQingNum;

                guQing.GQStartTime = startTime;

                guQing.GQEndTime = endTime;

                guQing.GQType = 2;
                guQing.CanBieID = "";
                guQing.AddUser = currentUser.UID;
                guQing.AddTime = DateTime.Now;
                guQing.UpdateUser = currentUser.UID;
                guQing.UpdateTime = DateTime.Now;
                guQing.Memo = "1";

                result = DataManager.Instance.ExecuteNonQuery(guQing.InsertSql);

            }
            else
            {
                var guQing = guQingList[0];


                guQing.GQStartTime = startTime;

                guQing.GQEndTime = endTime;

                guQing.GQType = 2;
                guQing.DishNumber = guQingNum;
                guQing.CanBieID = "";
                guQing.Memo = "1";
                guQing.UpdateUser = currentUser.UID;
                guQing.UpdateTime = DateTime.Now;

                result = DataManager.Instance.ExecuteNonQuery(guQing.UpdateSql);
            }

            // Queues the same background upload as SetGuQingBaseTime, only after a successful
            // write.
            if (result)
            {
                System.Threading.ThreadPool.QueueUserWorkItem(o =>
                {
                    new UploadClass().UploadGuQingData("");
                });
            }
            return result;
        }


        /// <summary>
        /// Deletes by UID and returns ExecuteNonQuery's bool. Unlike the two set methods, it queues
        /// no upload.
        /// </summary>
        public bool DeleteGuQing(string guQingID)
        {
            return DataManager.Instance.ExecuteNonQuery("DELETE FROM OrderGuQing Where UID = '" + escapeSqlValue(guQingID) + "'");
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a quoted SQL literal; for example,
        /// a'b becomes a''b. Null passes through as null, which string concatenation turns into
        /// nothing.
        /// </summary>
        private static string escapeSqlValue(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// The input must be a JSON array, or the JArray cast fails. Each element's ToString() is
        /// stored; for objects this is their JSON text, giving one JSON string per row for
        /// InsertTable.
        /// </summary>
        private string[] getStrArray(string jsonArrayStr)
        {
            var jArray = (JArray)JsonConvert.DeserializeObject(jsonArrayStr);
            var result = new string[jArray.Count];
            int i = 0;
            foreach (var item in jArray)
            {
                result[i++] = item.ToString() + "";
            }
            return result;
        }

        /// <summary>
        /// Writes the order and its related rows in one transaction under the shared lock.
        /// OrderInfo, OrderZhuoTai and OrderZhuoTaiDish are always written; the other four tables
        /// are written only when their JSON is non-empty. Any exception rolls back every insert,
        /// puts the message in reason and returns false.
        /// </summary>
        private bool addDataToTableForMobile(string jsonOrder, string jsonOrderZhuoTai, string jsonOrderDishes, string jsonPackageDishes,
            string jsonJieSuan, string jsonOrderZheKou, string jsonDeposit, out string reason)
        {
            var result = false;
            reason = "";
            // The lock covers only this transaction. The SongDan callers take the same lock again
            // for their second step.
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

                    DataManager.Instance.InsertSingleRecord(cmd, "OrderInfo", jsonOrder);
                    DataManager.Instance.InsertSingleRecord(cmd, "OrderZhuoTai", jsonOrderZhuoTai);
                    // jsonOrderDishes is always processed. A null or empty value throws inside
                    // getStrArray, which lands in the catch and fails the whole insert.
                    DataManager.Instance.InsertTable(cmd, "OrderZhuoTaiDish", getStrArray(jsonOrderDishes));
                    if (!string.IsNullOrEmpty(jsonPackageDishes))
                    {
                        DataManager.Instance.InsertTable(cmd, "OrderPackageDishDetail", getStrArray(jsonPackageDishes));
                    }
                    if (!string.IsNullOrEmpty(jsonJieSuan))
                    {
                        DataManager.Instance.InsertTable(cmd, "OrderJieSuan", getStrArray(jsonJieSuan));
                    }
                    if (!string.IsNullOrEmpty(jsonOrderZheKou))
                    {
                        DataManager.Instance.InsertSingleRecord(cmd, "OrderZheKou", jsonOrderZheKou);
                    }
                    if (!string.IsNullOrEmpty(jsonDeposit))
                    {
                        DataManager.Instance.InsertSingleRecord(cmd, "StoreDeposit", jsonDeposit);
                    }

                    // Commit is reached only after every insert in the block has returned without
                    // throwing.
                    DataManager.Instance.CommitTrans(trans);

                    result = true;
                }
                catch (Exception ex)
                {
                    DataManager.Instance.RollbackTrans(trans);
                    reason = ex.Message;
                    Log.WriteLog("MobileInterface addDataToTableForMobile():" + ex.ToString());
                }
                finally
                {
                    // The connection is closed on both the success path and the failure path.
                    DataManager.Instance.CloseConnection(conn);
                }
            }
            return result;
        }

        /// <summary>
        /// A non-empty lsh that is already recorded returns Result true and does nothing, so a
        /// repeated submission is simply acknowledged. Otherwise, an existing OrderInfo or
        /// HisOrderInfo with this id also returns Result true, with ErrorInfo set. The
        /// daily-balance check comes next. This variant passes jsonDeposit through to the insert.
        /// </summary>
        public string SongDanForMobileQianTaiWithDepositNoPrint(string lsh, string orderID, string orderZhuoTaiID, string jsonOrder, string jsonOrderZhuoTai,
            string jsonOrderDishes, string jsonPackageDishes, string jsonJieSuan, string jsonOrderZheKou, string songDanUserID, string songDanUserName, string jsonDeposit)
        {
            ResponsedResult resp = new ResponsedResult();
            if (string.IsNullOrEmpty(UserManager.CurrentUserID))
            {
                resp.ErrorInfo = "前台还未登录";
                return JsonTool.Serialize(resp);
            }
            if (!string.IsNullOrEmpty(lsh) && DataTool.ContainsLSH(lsh))
            {
                resp.Result = true;
                return resp.ToWebResult();
            }
            else
            {
                if (null != QianTai.GetOrderInfo(orderID))
                {
                    resp.Result = true;
                    resp.ErrorInfo = "前台已存在该账单";
                    return resp.ToWebResult();
                }
                if (null != QianTai.GetHisOrderInfo(orderID))
                {
                    resp.Result = true;
                    resp.ErrorInfo = "前台已存在该账单";
                    return resp.ToWebResult();
                }
            }
            if (QianTai.IsFinishDailyBalance())
            {
                resp.ErrorInfo = "您今天已经完成日结操作";
                return resp.ToWebResult();
            }
            string reason;
            if (addDataToTableForMobile(jsonOrder, jsonOrderZhuoTai, jsonOrderDishes, jsonPackageDishes,
                jsonJieSuan, jsonOrderZheKou, jsonDeposit, out reason))
            {
                // SongDan runs in a second transaction after the insert transaction has committed.
                // If it throws, only this step is rolled back, and the rows inserted above remain.
                lock (DataManager.GetLockedTransObject())
                {
                    IDbConnection conn = DataManager.Instance.GetConnection();
                    IDbTransaction trans = DataManager.Instance.BeginTrans(conn);
                    try
                    {
                        IDbCommand cmd = conn.CreateCommand();
                        cmd.Transaction = trans;
                        if (QianTai.SongDan(cmd, orderID, JsonTool.ToDictionaryList(jsonOrderDishes),
                            JsonTool.ToDictionaryList(jsonPackageDishes), songDanUserID, songDanUserName))
                        {
                            DataManager.Instance.CommitTrans(trans);
                            resp.Result = true;
                        }
                        else
                        {
                            // A false return from SongDan leaves this transaction uncommitted
                            // before the connection is closed, and Result stays unset.
                            resp.ErrorInfo = "送单失败";
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog("SongDanForMobileQianTaiNoPrint:" + ex.ToString());
                        DataManager.Instance.RollbackTrans(trans);
                        resp.ErrorInfo = ex.Message;
                    }
                    finally
                    {
                        DataManager.Instance.CloseConnection(conn);
                    }
                }
                if (resp.Result)
                {
                    // The lsh is recorded only after success, so a failed submission can be
                    // retried with the same lsh.
                    DataTool.InsertLSH(lsh, "");
                    QianTai.OnOrderChanged(orderID, false);
                    // Fast-pay completion is tried only when settlement JSON was supplied and
                    // validateJieSuanForFastPay confirms the totals. The empty body means the
                    // outcome is ignored, and unlike the NoPrint variant, no bill is printed here.
                    if (!string.IsNullOrEmpty(jsonJieSuan) && validateJieSuanForFastPay(orderID)
                        && QianTai.FinishOrderAndContinuation(orderID, songDanUserID, true))
                    {
                    }
                }
            }
            else
            {
                resp.ErrorInfo = reason;
            }
            return resp.ToWebResult();
        }

        /// <summary>
        /// Follows the same flow as the deposit variant, with three differences: it checks
        /// HisOrderInfo first with its own message and Result true, it passes an empty deposit to
        /// the insert, and it prints the JieZhangDan after a successful fast-pay completion.
        /// </summary>
        public string SongDanForMobileQianTaiNoPrint(string lsh, string orderID, string orderZhuoTaiID, string jsonOrder, string jsonOrderZhuoTai,
            string jsonOrderDishes, string jsonPackageDishes, string jsonJieSuan, string jsonOrderZheKou, string songDanUserID, string songDanUserName)
        {
            ResponsedResult resp = new ResponsedResult();
            if (string.IsNullOrEmpty(UserManager.CurrentUserID))
            {
                resp.ErrorInfo = "前台还未登录";
                return resp.ToWebResult();
            }
            if (null != QianTai.GetHisOrderInfo(orderID))
            {
                resp.ErrorInfo = "该账单已完成结算";
                resp.Result = true;
                return resp.ToWebResult();
            }
            if (!string.IsNullOrEmpty(lsh) && DataTool.ContainsLSH(lsh))
            {
                resp.Result = true;
                return resp.ToWebResult();
            }
            if (null != QianTai.GetOrderInfo(orderID))
            {
                resp.ErrorInfo = "前台已存在该账单";
                resp.Result = true;
                return resp.ToWebResult();
            }
            if (QianTai.IsFinishDailyBalance())
            {
                resp.ErrorInfo = "您今天已经完成日结操作";
                return resp.ToWebResult();
            }
            string reason;
            if (addDataToTableForMobile(jsonOrder, jsonOrderZhuoTai, jsonOrderDishes, jsonPackageDishes,
                jsonJieSuan, jsonOrderZheKou, "", out reason))
            {
                lock (DataManager.GetLockedTransObject())
                {
                    IDbConnection conn = DataManager.Instance.GetConnection();
                    IDbTransaction trans = DataManager.Instance.BeginTrans(conn);
                    try
                    {
                        IDbCommand cmd = conn.CreateCommand();
                        cmd.Transaction = trans;
                        if (QianTai.SongDan(cmd, orderID, JsonTool.ToDictionaryList(jsonOrderDishes),
                            JsonTool.ToDictionaryList(jsonPackageDishes), songDanUserID, songDanUserName))
                        {
                            DataManager.Instance.CommitTrans(trans);
                            resp.Result = true;
                        }
                        else
                        {
                            resp.ErrorInfo = "送单失败";
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog("SongDanForMobileQianTaiNoPrint:" + ex.ToString());
                        DataManager.Instance.RollbackTrans(trans);
                        resp.ErrorInfo = ex.Message;
                    }
                    finally
                    {
                        DataManager.Instance.CloseConnection(conn);
                    }
                }
                if (resp.Result)
                {
                    DataTool.InsertLSH(lsh, "");
                    QianTai.OnOrderChanged(orderID, false);
                    if (!string.IsNullOrEmpty(jsonJieSuan) && validateJieSuanForFastPay(orderID)
                        && QianTai.FinishOrderAndContinuation(orderID, songDanUserID, true))
                    {
                        // Printing happens only when FinishOrderAndContinuation returned true.
                        PrintMethod print = new PrintMethod();
                        print.GenerateJieZhangDan(orderID);
                        print.PrintIt();
                    }
                }
            }
            else
            {
                resp.ErrorInfo = reason;
            }
            return resp.ToWebResult();
        }
        /// <summary>
        /// Here an existing OrderInfo returns with Result unset, unlike the NoPrint variants, and
        /// HisOrderInfo is not checked. After the insert, SongDanAndPrint receives orderZhuoTaiID
        /// and is called outside the lock. OnOrderChanged is not called in this method. If
        /// SongDanAndPrint returns false, the response carries neither Result nor ErrorInfo, while
        /// the inserted rows remain.
        /// </summary>
        public string SongDanForMobileQianTai(string lsh, string orderID, string orderZhuoTaiID, string jsonOrder, string jsonOrderZhuoTai,
            string jsonOrderDishes, string jsonPackageDishes, string jsonJieSuan, string jsonOrderZheKou, string songDanUserID, string songDanUserName)
        {
            ResponsedResult resp = new ResponsedResult();
            if (string.IsNullOrEmpty(UserManager.CurrentUserID))
            {
                resp.ErrorInfo = "前台还未登录";
                return resp.ToWebResult();
            }
            if (!string.IsNullOrEmpty(lsh) && DataTool.ContainsLSH(lsh))
            {
                resp.Result = true;
                return resp.ToWebResult();
            }
            if (null != QianTai.GetOrderInfo(orderID))
            {
                resp.ErrorInfo = "前台已存在该账单";
                return resp.ToWebResult();
            }
            if (QianTai.IsFinishDailyBalance())
            {
                resp.ErrorInfo = "您今天已经完成日结操作";
                return resp.ToWebResult();
            }
            string reason;
            if (addDataToTableForMobile(jsonOrder, jsonOrderZhuoTai, jsonOrderDishes, jsonPackageDishes,
                jsonJieSuan, jsonOrderZheKou, "", out reason))
            {
                if (QianTai.SongDanAndPrint(orderID, orderZhuoTaiID, JsonTool.ToDictionaryList(jsonOrderDishes),
                    JsonTool.ToDictionaryList(jsonPackageDishes), songDanUserID, songDanUserName))
                {
                    DataTool.InsertLSH(lsh, "");
                    resp.Result = true;

                    if (!string.IsNullOrEmpty(jsonJieSuan) && validateJieSuanForFastPay(orderID)
                        && QianTai.FinishOrderAndContinuation(orderID, songDanUserID, true))
                    {
                        PrintMethod print = new PrintMethod();
                        print.GenerateJieZhangDan(orderID);
                        print.PrintIt();
                    }
                }
            }
            else
            {
                resp.ErrorInfo = reason;
                return resp.ToWebResult();
            }
            return resp.ToWebResult();
        }

        /// <summary>
        /// Compares OrderShiJiMoney with the sum of DishPaidMoney minus OrderYouMianMoney and
        /// OrderMoLingMoney, after passing both through Formatter.DecimalFormatter. For example,
        /// paid 100.00 minus 5 minus 0.5 gives 94.50, which must match 94.5 once formatted. IFNULL
        /// makes the sum 0 when the order has no dish rows.
        /// </summary>
        private bool validateJieSuanForFastPay(string orderID)
        {
            var sql = "SELECT IFNULL(sum(DishPaidMoney),0) as sum FROM OrderZhuoTaiDish WHERE OrderID = '" + escapeSqlValue(orderID) + "'";
            var realMoney = decimal.Parse(DataManager.Instance.ExecuteScalar(sql).ToString());
            var orderInfo = QianTai.GetOrderInfo(orderID);
            return Formatter.DecimalFormatter(decimal.Parse(orderInfo["OrderShiJiMoney"].ToString())).Equals(
                Formatter.DecimalFormatter(realMoney - decimal.Parse(orderInfo["OrderYouMianMoney"].ToString()) - decimal.Parse(orderInfo["OrderMoLingMoney"].ToString())));
        }

    }
}
