/*
 * Reverses a settled bill and computes or adds a service-fee line, with small helpers for shift
 * totals, login checks and table-group settings. FanJieSuan(string) loads the history bill and
 * passes it to the dictionary overload, which takes the shared transaction lock, opens a
 * connection and transaction, and hands a bound command to the command overload. That overload
 * builds one ordered SQL batch that moves the bill from the His* tables back into the live tables,
 * then calls the member service for member bills; the caller commits or rolls back on its result.
 * AutoAddServiceFee calls GetCalServiceFee, which gets per-table rates from GetServiceFeeRate,
 * then inserts or updates a system service-fee line and recalculates the bill. Values are put into
 * SQL text through SqlText, and system lines are told apart by the store-based type id from
 * GetSystemDishTypeID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;

namespace Com.Dalvedex.Business
{
    public partial class QianTai
    {
        /// <summary>
        /// 更新已交班账单交班数据
        /// </summary>
        /// <param name="banciID"></param>
        /// <returns></returns>
        public static bool UpdateHasJieBanData(string banciID)
        {
            // Starts as true, so a shift that is missing or not yet handed over counts as success
            // and nothing is written.
            var result = true;
            // SqlText doubles single quotes so the id can sit inside the quoted literals below.
            banciID = SqlText(banciID);
            var sqlstr = $"SELECT UID,IfJieBan FROM HisOrderBanci WHERE UID = '{banciID}'";
            var dt = DataManager.Instance.ExecuteQueryReturnTable(sqlstr);
            // Only acts when the shift row exists and its IfJieBan value converts to true.
            if (dt.Rows.Count > 0 && CommonTool.ConvertToBool(dt.Rows[0]["IfJieBan"]))
            {
                //已交班的账单
                var upsql =
                    $"UPDATE HisOrderBanci SET JiaoZhangMoney = (SELECT IFNULL(SUM(OrderShiJiMoney),0) OrderShiJiMoney FROM HisOrderInfo WHERE BanCiHaoID = '{banciID}') WHERE UID = '{banciID}'";
                // The UPDATE sets the handed-over amount to the sum of OrderShiJiMoney over this
                // shift's history bills, or 0 when there are none; both statements run through
                // ExecuteBatch, and its boolean becomes the result.
                var upload_sql = $"DELETE FROM UploadedData WHERE UID = '{banciID}'";
                result = DataManager.Instance.ExecuteBatch(new[] { upsql, upload_sql });
            }

            return result;
        }

        /// <summary>
        /// 反结算 
        /// </summary>
        /// <param name="orderInfo"></param>
        /// <param name="reason"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public static bool FanJieSuan(Dictionary<string, object> orderInfo, string reason, out string errorMsg)
        {
            // A null dictionary, such as from the string overload when no history bill is found,
            // fails before any lock or connection is taken.
            if (Equals(orderInfo, null))
            {
                errorMsg = "未找到账单";
                return false;
            }

            // Every thread that locks this shared DataManager object waits here, so this reversal
            // never runs at the same time as other code that locks the same object.
            lock (DataManager.GetLockedTransObject())
            {
                // Declared outside the try so catch and finally can use them; both may still be
                // null if GetConnection or BeginTrans throws, and are passed to RollbackTrans and
                // CloseConnection as they are.
                IDbConnection conn = null;
                IDbTransaction trans = null;
                try
                {
                    conn = DataManager.Instance.GetConnection();
                    trans = DataManager.Instance.BeginTrans(conn);
                    // Every statement in the command overload runs on this command, so all of them
                    // join the one transaction.
                    IDbCommand cmd = conn.CreateCommand();
                    cmd.Transaction = trans;

                    // The inner call returns false both when the SQL batch fails and when the
                    // member refund call fails, so either case rolls back every database change.
                    if (FanJieSuan(cmd, orderInfo, reason, out errorMsg))
                    {
                        DataManager.Instance.CommitTrans(trans);
                        return true;
                    }
                    else
                    {
                        DataManager.Instance.RollbackTrans(trans);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // The full exception goes to the log, while the caller only gets its Message.
                    Log.WriteLog("QianTai FanJieSuan() : \r\n" + ex.ToString());
                    errorMsg = ex.Message;
                    DataManager.Instance.RollbackTrans(trans);
                    return false;
                }
                finally
                {
                    // Runs on every path, including the returns inside the try, so the connection
                    // is always handed back.
                    DataManager.Instance.CloseConnection(conn);
                }
            }
        }
        /// <summary>
        /// Convenience overload that loads the history bill by id; a missing bill reaches the null
        /// check above.
        /// </summary>
        public static bool FanJieSuan(string orderID, string reason, out string errorMsg)
        {
            return FanJieSuan(GetHisOrderInfo(orderID), reason, out errorMsg);
        }

        /// <summary>
        /// 反结算
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="hisOrderInfo"></param>
        /// <param name="reason"></param>
        /// <param name="errorMsg"></param>
        public static bool FanJieSuan(IDbCommand cmd, Dictionary<string, object> hisOrderInfo, string reason, out string errorMsg)
        {
            // Success paths leave errorMsg as an empty string.
            errorMsg = "";
            // The dictionary must contain "UID"; the Dictionary indexer throws
            // KeyNotFoundException otherwise.
            string orderID = SqlText(hisOrderInfo["UID"]);

            var sql = $"SELECT count() c FROM HisOrderFanJieSuan WHERE OrderID = '{orderID}'";
            // Earlier reversals plus one gives this reversal's sequence number; for example, two
            // rows already in HisOrderFanJieSuan give 3, which is written to
            // OrderInfo.FanJieSuanNum and to the new OrderFanJieSuan row.
            var fanJieSuanNum = Convert.ToInt32(DataManager.Instance.ExecuteScalar(cmd, sql)) + 1;

            var userID = UserManager.CurrentUserID;
            var userName = UserManager.CurrentUserName;
            // One timestamp is shared by every row this reversal writes.
            var time = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");

            // Order matters: the His* rows are copied into the live tables first, so the UPDATEs
            // on OrderInfo, OrderZhuoTaiDish and the rest then change the copies, and only after
            // that are the history rows deleted. Statements are later inserted at the front of
            // this list and appended to its end, so this block ends up in the middle of the batch.
            var sqlList = new List<string>(){
                //插入账单
                "INSERT INTO OrderInfo SELECT * FROM HisOrderInfo WHERE UID='"+orderID+"'",
                //插入账单与结算方式绑定表
                "INSERT INTO OrderJieSuan SELECT * FROM HisOrderJieSuan WHERE OrderID='"+orderID+"'",
                //插入账单套菜换菜表
                "INSERT INTO OrderPackageDishDetail SELECT * FROM HisOrderPackageDishDetail WHERE OrderID='"+orderID+"'",
                //插入账单退菜表
                "INSERT INTO OrderTuiCaiDish SELECT * FROM HisOrderTuiCaiDish WHERE OrderID='"+orderID+"'",
                //插入账单赠送表
                "INSERT INTO OrderZengSongDish SELECT * FROM HisOrderZengSongDish WHERE OrderID='"+orderID+"'",
                //插入账单折扣表
                "INSERT INTO OrderZheKou SELECT * FROM HisOrderZheKou WHERE OrderID='"+orderID+"'",
                //插入账单餐台关系表
                "INSERT INTO OrderZhuoTai SELECT * FROM HisOrderZhuoTai WHERE OrderID='"+orderID+"'",
                //插入账单点菜表，暂不插入退菜和赠送;内部还有就餐餐台ID，套菜分单记录。
                "INSERT INTO OrderZhuoTaiDish SELECT * FROM HisOrderZhuoTaiDish WHERE OrderID='"+orderID+"'",
                //插入账单外卖表
                "INSERT INTO OrderWaiMaiAddress SELECT * FROM HisOrderWaiMaiAddress WHERE OrderID='"+orderID+"'",
                //插入账单授权表
                "INSERT INTO OrderShouQuanRecords SELECT * FROM HisOrderShouQuanRecords WHERE OrderID='"+orderID+"'",
                //插入账单活动表
                "INSERT INTO OrderActivity SELECT * FROM HisOrderActivity WHERE OrderID='"+orderID+"'",
                //HisOrderInfo将状态修改为已结算
                "UPDATE OrderInfo SET OrderStatus=0,isEnterPayQueue=1,BAK1='',UpdateUser='" + userID + "',UpdateTime='" + time + "',FanJieSuanNum=" + fanJieSuanNum + " WHERE UID='" + orderID + "'",
                //删除历史服务费点菜，修改为外卖
                $"UPDATE OrderZhuoTaiDish SET Memo1 = 9 WHERE OrderID = '{orderID}'",
                //删除历史套菜分单核减,修改为外卖
                $"UPDATE OrderPackageDishDetail SET Memo1 = 9 WHERE OrderID = '{orderID}'",

                //移除临时账单基础数据
                "DELETE FROM HisOrderInfo WHERE UID='"+orderID+"'",               
                "DELETE FROM HisOrderJieSuan WHERE OrderID='"+orderID+"'",
                "DELETE FROM HisOrderPackageDishDetail WHERE OrderID='"+orderID+"'",
                "DELETE FROM HisOrderTuiCaiDish WHERE OrderID='"+orderID+"'",
                "DELETE FROM HisOrderZengSongDish WHERE OrderID='"+orderID+"'",
                "DELETE FROM HisOrderZheKou WHERE OrderID='"+orderID+"'",
                "DELETE FROM HisOrderZhuoTai WHERE OrderID='"+orderID+"'",
                "DELETE FROM HisOrderZhuoTaiDish WHERE OrderID='"+orderID+"'",
                "DELETE FROM HisOrderWaiMaiAddress WHERE OrderID='"+orderID+"'",
                "DELETE FROM HisOrderShouQuanRecords WHERE OrderID='"+orderID+"'",
                "DELETE FROM HisOrderActivity WHERE OrderID='"+orderID+"'",  

                "UPDATE OrderJieSuan SET Memo2 = '1' WHERE OrderID='"+orderID+"' AND Memo2 <> '0'" , //重置副账用户为历史账单。

                //重置折扣为原折扣
                "UPDATE OrderZheKou SET BAK2 = '1' WHERE OrderID='"+orderID+"' AND BAK2 <> '0'"

            };

            // Counts history service-fee lines of the system dish type that have IsTemp = 0; lines
            // added by AutoAddServiceFee have IsTemp = 1, so they are not counted here.
            sql = $"SELECT COUNT(*) AS C FROM HisOrderZhuoTaiDish WHERE OrderID = '{orderID}' AND DishName = '服务费' AND IsTemp = 0  AND DishTypeID = '{GetSystemDishTypeID()}'";
            //存在服务费并且不是自动添加
            if (Convert.ToInt32(DataManager.Instance.ExecuteScalar(cmd, sql)) > 0)
            {
                // When such a line exists, the live line named as the minimum-spend service fee is
                // zeroed in quantity and every price and amount field.
                sqlList.Add(
                    "UPDATE OrderZhuoTaiDish SET DishPrice=0,DishVIPPrice=0,DishWebPrice=0,DishNum = 0,DishTotalMoney=0,DishPaidMoney=0 WHERE OrderID = '" + orderID + "' AND DishName = '服务费(最低消费)' AND IsTemp = 0  AND DishTypeID = '" + GetSystemDishTypeID() + "'");

                // Recomputes the original total and the discount total from live dish lines with
                // DishStatusID = 1; IFNULL gives 0 when there are none.
                var sql_1 = $"UPDATE OrderInfo SET OrderYuanShiMoney=IFNULL((SELECT SUM(DishTotalMoney) FROM OrderZhuoTaiDish WHERE OrderZhuoTaiDish.OrderID='{orderID}' AND DishStatusID = 1),0),OrderZheKouMoney=IFNULL((SELECT SUM(DishZheKouMoney) FROM OrderZhuoTaiDish WHERE OrderZhuoTaiDish.OrderID='{orderID}' AND DishStatusID = 1),0) WHERE UID='{orderID}'";
                sqlList.Add(sql_1);

                //实际金额=原金额-折扣-优免-抹零-会员价
                var sql_2 = $"UPDATE OrderInfo SET OrderShiJiMoney=OrderYuanShiMoney-OrderZheKouMoney-OrderYouMianMoney-OrderMoLingMoney-OrderMemberMoney WHERE UID='{orderID}'";
                // Runs after the statement above in the same batch, so it uses the new totals; for
                // example 200 original, 20 discount, 5 exemption, 1 rounding and 10 member gives
                // 164.
                sqlList.Add(sql_2);

            }

            //账单关联餐台复制临时餐台用以展示
            sql = $"SELECT * FROM BaseZhuoTai with(nolock) WHERE UID in (SELECT ZhuoTaiID FROM HisOrderZhuoTai with(nolock) WHERE OrderID='{orderID}')";
            // Each base table the history bill used gets a temporary copy, and the reopened bill
            // is relinked to that copy.
            foreach (DataRow dataRow in DataManager.Instance.ExecuteQuery(cmd, sql).Rows)
            {
                // New key for the temporary copy; the original table row is left unchanged.
                var newid = CommonTool.GetGuid();

                // The copy keeps the original's code and limits, adds "-反" to the name, sets
                // IsEnable and IsTemp to 1 and CanPreordain to 0, and stores the original UID in
                // ParentID; numeric columns are written without quotes.
                var sql_ins_ztzd = $"INSERT INTO BaseZhuoTai(UID,ZTCode,ZTName,TMLCID,MaxPeopleNum,MinPeopleNum,MinMoney,IsEnable,IsTemp,ParentID,DisplayID,StoreID,AddUser,AddTime,UpdateUser,UpdateTime,Memo,CanPreordain,MinXiaoFeiType) VALUES('{newid}','{SqlText(dataRow["ZTCode"])}','{SqlText(dataRow["ZTName"])}-反','{SqlText(dataRow["TMLCID"])}',{dataRow["MaxPeopleNum"]?.ToString()},{dataRow["MinPeopleNum"]?.ToString()},{dataRow["MinMoney"]?.ToString()},1,1,'{SqlText(dataRow["UID"])}',{dataRow["DisplayID"]?.ToString()},{dataRow["StoreID"]?.ToString()},'{SqlText(dataRow["AddUser"])}','{time}','{userID}','{time}','',0,{dataRow["MinXiaoFeiType"]?.ToString()})";
                // Prepended so the table rows exist before the later statements that refer to
                // them; each loop pass puts its row ahead of the one before.
                sqlList.Insert(0, sql_ins_ztzd);

                // Appended, so it runs after the OrderZhuoTai copy from history earlier in the
                // batch; it repoints that copied link from the original table to the new temporary
                // one.
                var sql_upd_hisztgx = $"UPDATE OrderZhuoTai SET ZhuoTaiID='{newid}'  WHERE OrderID='{orderID}' AND ZhuoTaiID = '{SqlText(dataRow["UID"])}'";
                sqlList.Add(sql_upd_hisztgx);
            }

            // Writes the reversal record with store, order id, order code, settled amount,
            // sequence number, the reason with quotes doubled, and a snapshot from
            // GenerateJieSuanText. The snapshot is built now, while the list is being assembled
            // and before the batch deletes the His* rows it reads, and that read does not go
            // through the transaction's command.
            sqlList.Add("INSERT INTO OrderFanJieSuan VALUES('" + CommonTool.GetGuid() + "'," + UserManager.CurrentStoreID + ",'" + orderID + "','" + SqlText(hisOrderInfo["OrderCode"]) + "','" + orderID + "'," + hisOrderInfo["OrderShiJiMoney"]?.ToString() + "," + fanJieSuanNum + ",'" + reason?.Replace("'", "''") + "','" + SqlText(GenerateJieSuanText(hisOrderInfo["UID"].ToString())) + " ',' ','" + userID + "','" + time + "','" + userID + "','" + time + "')");

            sql = $"DELETE FROM UploadedData  WHERE UID in (select UID FROM HisOrderInfo WHERE UID = '{orderID}' UNION select UID FROM HisOrderJieSuan WHERE OrderID = '{orderID}' UNION SELECT UID FROM HisOrderFanJieSuan WHERE OrderID = '{orderID}' UNION SELECT UID FROM HisOrderWaiMaiAddress WHERE OrderID = '{orderID}' UNION SELECT UID FROM HisOrderPackageDishDetail WHERE OrderID = '{orderID}' UNION SELECT UID FROM HisOrderTuiCaiDish WHERE OrderID = '{orderID}' UNION SELECT UID FROM HisOrderZengSongDish WHERE OrderID = '{orderID}' UNION SELECT UID FROM HisOrderZheKou WHERE OrderID = '{orderID}' UNION SELECT UID FROM HisOrderZhuoTai WHERE OrderID = '{orderID}' UNION SELECT UID FROM HisOrderZhuoTaiDish WHERE OrderID = '{orderID}')";
            // Prepended last, so it becomes the first statement of the batch: its subqueries read
            // the His* tables, which later statements in the same batch delete.
            sqlList.Insert(0, sql);

            // The whole list runs on the transaction's command; the caller commits or rolls back
            // based on this method's result.
            if (DataManager.Instance.ExecuteBatch(cmd, sqlList.ToList()))
            {
                // Member bills are refunded through the member service only after the batch has
                // succeeded and before the caller commits, so a failed call still undoes the
                // batch.
                if (CommonTool.ConvertToBool(hisOrderInfo["IsMember"]))
                {
                    // MemberID, UID and BAK2 are read with ToString, so these entries must be
                    // present and not null.
                    var backMemberData = new
                    {
                        MemberId = hisOrderInfo["MemberID"].ToString(),
                        Money = Convert.ToDecimal(hisOrderInfo["OrderShiJiMoney"]),
                        BackOrderID = hisOrderInfo["UID"].ToString(),
                        MemberStoreID = hisOrderInfo["BAK2"].ToString()
                    };

                    // The payload is serialized to JSON, RSA-encrypted and sent as the params
                    // query value of the FanJieSuanReturn request.
                    var httpResult = WebTool.GetHttpResult<string>(Settings.MemberUrl + "/AjaxHandler.ashx?methodName=FanJieSuanReturn&params=" + EncryptorManager.RSAEncrypt(JsonTool.Serialize(backMemberData)), true, 20000);
                    if (!httpResult.CompleteSuccess)
                    {
                        // The service message becomes the error, and false makes the dictionary
                        // overload roll back.
                        errorMsg = httpResult.Message;
                        return false;
                    }

                }
                return true;
            }
            else
            {
                // A failed batch leaves the member service untouched.
                errorMsg = "数据库执行错误";
                return false;
            }

        }

        /// <summary>
        /// The system dish type id is the current store id followed by "11111"; for example, store
        /// 12 gives "1211111". Service-fee lines are matched by this type plus their name.
        /// </summary>
        public static string GetSystemDishTypeID()
        {
            return UserManager.CurrentStoreID + "11111";
        }

        /// <summary>
        /// Doubles single quotes so a value can go inside a quoted SQL literal; a null value gives
        /// null, which interpolates as empty text.
        /// </summary>
        private static string SqlText(object value)
        {
            return value?.ToString()?.Replace("'", "''");
        }

        /// <summary>
        /// Builds a text snapshot of a settled bill from the history tables: valid payments, dish
        /// lines in AddTime order, package split lines, discounts, and the header joined with its
        /// table name.
        /// </summary>
        private static string GenerateJieSuanText(string orderID)
        {
            orderID = SqlText(orderID);
            string sql = "SELECT CWKMName cwkm,ShiShouMoney money,AddTime time FROM HisOrderJieSuan with(nolock) WHERE OrderID = '" + orderID + "' AND IsValid = 1";
            // The string returned here is later parsed by JsonTool.ToDictionaryList, so the query
            // result comes back as JSON text.
            string jieSuanList = DataManager.Instance.ExecuteQuery(sql);

            sql = " select UID,DishID, DishName, IsPackage,DishNum,DishTuiCaiNum,DishZengSongNum,DishTotalMoney,DishPaidMoney,WaiterName,AddTime from HisOrderZhuoTaiDish with(nolock) where OrderID= '" + orderID + "' Order By AddTime asc ";
            string dishList = DataManager.Instance.ExecuteQuery(sql);

            sql = " select UID,OrderZhuoTaiDishID,DishID,DishName,WaiterName,DishNum,DishTuiCaiNum,DishZengSongNum,DishTotalMoney,DishPaidMoney,AddTime from  HisOrderPackageDishDetail with(nolock) where OrderID= '" + orderID + "'";
            string fenDanList = DataManager.Instance.ExecuteQuery(sql);

            sql = " select UID,AddTime,Bak2,ZKName,AddUserName from HisOrderZheKou with(nolock) where OrderID= '" + orderID + "'";
            string zheKouList = DataManager.Instance.ExecuteQuery(sql);


            sql = "SELECT HisOrderInfo.UID,HisOrderInfo.OrderCode,HisOrderInfo.OrderYuanShiMoney,HisOrderInfo.OrderShiJiMoney,HisOrderInfo.OrderStatus,HisOrderInfo.IsFromWeb,HisOrderInfo.MemberID AS CardNo,HisOrderInfo.BAK2 AS MemberID, HisOrderZhuoTai.ZhuoTaiName,HisOrderInfo.IsWaiMai,HisOrderInfo.IsMember,HisOrderInfo.BanCiHaoID,HisOrderInfo.Source, HisOrderInfo.AddTime,HisOrderInfo.JieSuanTime,HisOrderInfo.BAK6  FROM HisOrderInfo with(nolock) INNER JOIN  HisOrderZhuoTai with(nolock) ON HisOrderInfo.UID=HisOrderZhuoTai.OrderID WHERE  HisOrderInfo.UID='" + orderID + "' ";
            // These property names set the shape of the snapshot stored with the reversal record.
            var data = new
            {
                info = EntityTool.ToDictionary(sql),
                jsList = JsonTool.ToDictionaryList(jieSuanList),
                tmList = JsonTool.ToDictionaryList(dishList),
                fdList = JsonTool.ToDictionaryList(fenDanList),
                zkList = JsonTool.ToDictionaryList(zheKouList)
            };
            // Every double quote in the JSON becomes $, so anything that parses the stored text
            // must turn those back first.
            return JsonTool.Serialize(data).Replace("\"", "$");

        }

        /// <summary>
        /// Succeeds when at least one enabled SysGroupUser row matches the user id and the
        /// RSA-encrypted password; the password is trimmed first, so a null pwd throws.
        /// </summary>
        public static bool Login(string userid, string pwd)
        {
            bool retOk = false;
            object o = DataManager.Instance.ExecuteScalar("SELECT Count(UID)  FROM SysGroupUser with(nolock) WHERE UserID = '"
                                                                            + userid?.Replace("'", "''") +
                                                                            "' AND Password = '" +
                                                                            EncryptorManager.RSAEncrypt(pwd.Trim())?.Replace("'", "''") +
                                                                            "' AND IsEnable = 1");
            // A null scalar or a count of 0 both give false.
            if (o != null && int.Parse(o.ToString()) > 0)
            {
                retOk = true;
            }
            return retOk;
        }

        public static string GetLocalTMLCIDs()
        {
            string TMLCIDs = "";
            // The local "setlocaltmlc" flag chooses between the local "tmlc" setting and the
            // shared "TMLC" parameter.
            if (Equals(Settings.GetLocalSetting<string>("setlocaltmlc", "0"), "1"))
            {
                TMLCIDs = Settings.GetLocalSetting<string>("tmlc", "''");
            }
            else
            {
                TMLCIDs = Settings.GetLocalParamValue("TMLC", "''");
            }
            // A blank result is replaced by two single quotes, the same default both lookups use.
            if (string.IsNullOrEmpty(TMLCIDs.Trim()))
            {
                TMLCIDs = "''";
            }

            return TMLCIDs;
        }

        /// <summary>
        /// 获取账单存在的系统菜
        /// </summary>
        /// <returns></returns>
        public static OrderZhuoTaiDish GetOrderDishSystemTypeBaseOrderID(string orderID, string systemDishName)
        {
            // Matches by bill, exact dish name and system type, with no IsTemp filter, so manual
            // and automatic lines both count.
            var selectSql = $"SELECT * FROM OrderZhuoTaiDish with(nolock) WHERE OrderID='{SqlText(orderID)}' AND DishName = '{SqlText(systemDishName)}' AND DishTypeID = '{GetSystemDishTypeID()}'";

            var lis = EntityTool.ToEntityList<OrderZhuoTaiDish>(DataManager.Instance.ExecuteQueryReturnTable(selectSql));
            // Only the first matching row is returned, in the order the query gives; null when
            // none match.
            if (lis.Count > 0)
            {
                return lis[0];
            }
            return null;
        }

        /// <summary>获取餐台设置的服务费费率</summary>
        /// <param name="orderID">账单ID</param>
        /// <param name="maxFeeRate">最大服务费费率</param>
        /// <returns></returns>
        private static SortedList<string, decimal> GetServiceFeeRate(string orderID, out decimal maxFeeRate)
        {
            // A missing or unparsable global ServiceFeeRate counts as 0.
            if (!decimal.TryParse(Settings.GetSystemConfig("ServiceFeeRate", "0"), out decimal defaultSerFeeRate))
                defaultSerFeeRate = 0m;
            maxFeeRate = 0m;
            var slOrderZTIDSerFeeRate = new SortedList<string, decimal>();

            // With per-table charges switched off, the list comes back empty and the global rate
            // becomes the maximum; GetCalServiceFee then applies that rate to every table.
            if (Settings.GetSystemConfig("ZhuoTaiServiceCharge", "0") == "0")
            {
                maxFeeRate = defaultSerFeeRate;
                return slOrderZTIDSerFeeRate;
            }

            #region 取得账单所选用餐台的服务费费率
            // ServiceCharge comes from the table's consumption type; a table whose type has no row
            // gets -1 through IFNULL.
            string sql = "SELECT " +
                " OrderZhuoTai.UID AS OrderZhuoTaiID, OrderZhuoTai.StoreID, OrderZhuoTai.ZhuoTaiName, OrderZhuoTai.AddTime" +
                ",IFNULL(BaseXiaoFeiLeiXing.ServiceCharge,-1) AS ServiceCharge " +
                " FROM OrderZhuoTai with(nolock)" +
                " INNER JOIN BaseZhuoTai with(nolock) ON OrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID" +
                " LEFT JOIN BaseXiaoFeiLeiXing with(nolock) ON BaseZhuoTai.ZhuoTaiType = BaseXiaoFeiLeiXing.UID" +
                $" WHERE OrderZhuoTai.OrderID = '{SqlText(orderID)}'";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (object.Equals(null, dt))
            {
                return slOrderZTIDSerFeeRate;
            }
            foreach (DataRow dr in dt.Rows)
            {
                // Non-numeric text throws here; a negative value, including the -1 above, falls
                // back to the global rate. For example, a global rate of 10 with tables at 15 and
                // -1 gives rates {15, 10} and a maximum of 15.
                decimal serFeeRate = decimal.Parse(dr["ServiceCharge"].ToString());
                if (serFeeRate < 0m)
                {
                    serFeeRate = defaultSerFeeRate;
                }
                if (maxFeeRate < serFeeRate)
                {
                    maxFeeRate = serFeeRate;
                }

                // Keyed by the bill-table link id, which matches OrderZhuoTaiDish.OrderZhuoTaiID
                // in the fee query.
                slOrderZTIDSerFeeRate.Add(dr["OrderZhuoTaiID"].ToString(), serFeeRate);
            }
            #endregion

            return slOrderZTIDSerFeeRate;
        }

        /// <summary>计算账单的服务费总金额</summary>
        /// <param name="orderID">账单ID</param>
        /// <returns>账单的服务费总金额</returns>
        public static decimal GetCalServiceFee(string orderID)
        {
            var orderKey = SqlText(orderID);
            // Returns -1 when no live bill exists; AutoAddServiceFee treats -1 as a signal to
            // skip.
            if (Equals(null, EntityTool.GetEntity<OrderInfo>("UID = '" + orderKey + "'", "")))
            {
                return -1;
            }
            decimal orderMaxSerFeeRate;
            SortedList<string, decimal> slOrderZTIDSerFeeRate = GetServiceFeeRate(orderID, out orderMaxSerFeeRate);

            // A maximum rate of 0 or less means no table charges a fee.
            if (orderMaxSerFeeRate <= 0)
            {
                return 0m;
            }
            //计算服务费总金额的餐台的菜金额总计
            string sql;
            // Sums each table's original and paid dish amounts, leaving out temporary service-fee
            // lines so the fee is not charged on itself.
            sql = "SELECT OrderZhuoTaiID,IFNULL(sum(DishTotalMoney),0) as yuanShi,IFNULL(sum(DishPaidMoney),0) as shiJi FROM OrderZhuoTaiDish with(nolock)" +
                $" WHERE OrderID = '{orderKey}' AND UID NOT IN (SELECT UID FROM OrderZhuoTaiDish with(nolock) WHERE OrderID = '{orderKey}' AND DishName = '服务费' AND IsTemp = 1" +
                $" AND DishTypeID = '{GetSystemDishTypeID()}') " +
                " group by OrderZhuoTaiID";

            //计算服务费的金额，享受优惠的商品不计算服务费
            if (Settings.GetSystemConfig("CalServiceFeeWithoutCommodity", "0") == "1")
            {
                sql = "SELECT OrderZhuoTaiDish.OrderZhuoTaiID,IFNULL(sum(OrderZhuoTaiDish.DishTotalMoney),0) as yuanShi,IFNULL(sum(OrderZhuoTaiDish.DishPaidMoney),0) as shiJi FROM OrderZhuoTaiDish with(nolock)"
                      + " INNER JOIN BaseDish with(nolock) ON BaseDish.UID = OrderZhuoTaiDish.DishID"
                      + $" WHERE OrderZhuoTaiDish.OrderID = '{orderKey}' AND BaseDish.IsCommodity = 0 AND OrderZhuoTaiDish.UID NOT IN (SELECT UID FROM OrderZhuoTaiDish WHERE OrderID = '{orderKey}' AND DishName = '服务费' AND IsTemp = 1" +
                      $" AND DishTypeID = '{GetSystemDishTypeID()}') " +
                      " group by OrderZhuoTaiDish.OrderZhuoTaiID";

            }

            DataTable dtOrderZTDishMoney = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (object.Equals(null, dtOrderZTDishMoney))
            {
                return 0m;
            }

            decimal pureDishMoney = 0;
            pureDishMoney = default;
            string type = Settings.GetSystemConfig("serviceFeeMode", "0");

            foreach (DataRow dr in dtOrderZTDishMoney.Rows)
            {
                string orderZTID = dr["OrderZhuoTaiID"].ToString();
                decimal serFeeRate;//服务费率
                serFeeRate = default;
                // When per-table rates are off, every table uses the maximum rate; when they are
                // on but a table id has no entry, the rate stays 0 and that table adds nothing.
                if (slOrderZTIDSerFeeRate.Count <= 0)
                {
                    serFeeRate = orderMaxSerFeeRate;
                }
                else if (slOrderZTIDSerFeeRate.ContainsKey(orderZTID))
                {
                    serFeeRate = slOrderZTIDSerFeeRate[orderZTID];
                }

                // serviceFeeMode "1" charges on original amounts; any other value charges on paid
                // amounts.
                if (type == "1")
                {
                    pureDishMoney += Convert.ToDecimal(dr["yuanShi"]) * serFeeRate / 100M;
                }
                else
                {
                    pureDishMoney += Convert.ToDecimal(dr["shiJi"]) * serFeeRate / 100M;
                }
            }

            // Rounds down to whole units; for example, 123.40 at 10% plus 80 at 15% gives 12.34 +
            // 12.00 = 24.34, which becomes 24.
            return Math.Floor(pureDishMoney);
        }

        /// <summary>计算账单的服务费总金额</summary>
        /// <param name="orderID">账单ID</param>
        /// <returns>账单的服务费总金额</returns>
        public static decimal GetCalServiceFeeOld(string orderID)
        {
            // Uses one global rate on bill-level totals; with a rate of 0 it returns 0 before
            // checking the bill, so a missing bill gives 0 here, not -1.
            if (!decimal.TryParse(Settings.GetSystemConfig("ServiceFeeRate", "0"), out decimal serviceRate))
                serviceRate = 0m;
            if (serviceRate == 0)
            {
                return 0m;
            }

            OrderInfo tempOrderInfo = EntityTool.GetEntity<OrderInfo>("UID = '" + SqlText(orderID) + "'", "");
            if (Equals(null, tempOrderInfo))
            {
                return -1;
            }

            string sql = "SELECT * FROM OrderZhuoTaiDish with(nolock) WHERE OrderID = '" + SqlText(tempOrderInfo.UID) + "' AND DishName = '服务费' AND IsTemp = 1" +
                $" AND DishTypeID = '{GetSystemDishTypeID()}'";
            List<OrderZhuoTaiDish> lis = EntityTool.ToEntityList<OrderZhuoTaiDish>(DataManager.Instance.ExecuteQueryReturnTable(sql));
            // An existing temporary service-fee line is subtracted from the base below, so
            // recalculating does not charge a fee on the earlier fee.
            bool hasServiceFee = lis.Count > 0;
            decimal ori = 0;
            ori = default;
            if (hasServiceFee)
            {
                ori = Formatter.GetMoneyFormatter(lis[0].DishPaidMoney);
            }

            string type = Settings.GetSystemConfig("serviceFeeMode", "0");
            decimal dishMoney = 0;
            dishMoney = default;
            if (Settings.GetSystemConfig("CalServiceFeeWithoutCommodity", "0") == "1")
            {
                #region  不含商品的菜金额
                // An aggregate with no GROUP BY returns exactly one row, so Rows[0] below always
                // exists; here commodity amounts are the part subtracted.
                sql = "SELECT IFNULL(sum(OrderZhuoTaiDish.DishTotalMoney),0) as yuanShi,IFNULL(sum(OrderZhuoTaiDish.DishPaidMoney),0) as shiJi FROM OrderZhuoTaiDish with(nolock)"
                      + " INNER JOIN BaseDish with(nolock) ON BaseDish.UID = OrderZhuoTaiDish.DishID"
                      + " WHERE OrderZhuoTaiDish.OrderID = '" + SqlText(tempOrderInfo.UID) + "' AND BaseDish.IsCommodity = 1";


                DataTable dt_1 = DataManager.Instance.ExecuteQueryReturnTable(sql);

                if (type == "1")
                {
                    dishMoney = Convert.ToDecimal(dt_1.Rows[0]["yuanShi"]);//商品金额
                }
                else
                {
                    dishMoney = Convert.ToDecimal(dt_1.Rows[0]["shiJi"]);//商品金额
                }
                #endregion
            }

            // For example, paid 500, rounding 2, existing fee 50, commodities 100 at a 10% rate
            // gives (500+2-50-100)×0.10 = 35.2; in mode "1" with an original amount of 560, it
            // gives (560-50-100)×0.10 = 41.
            decimal serviceFeeMoney = (tempOrderInfo.OrderShiJiMoney + tempOrderInfo.OrderMoLingMoney - ori - dishMoney) * serviceRate / 100M;
            if (type == "1")
            {
                serviceFeeMoney = (tempOrderInfo.OrderYuanShiMoney - ori - dishMoney) * serviceRate / 100M;
            }
            // Rounds down the same way as GetCalServiceFee.
            return Math.Floor(serviceFeeMoney);
        }

        public static Dictionary<string, object> GetServiceFeeObj()
        {
            var user = UserManager.CurrentUser;

            DataRow[] systemServiceDish = null;
            // Without SQL Server the dish comes from cached BaseDish rows; with SQL Server a join
            // also provides TypeName, which AutoAddServiceFee reads.
            if (!DataManager.UsingSqlServer)
            {
                systemServiceDish = Cache.Instance.GetBaseDataRows("BaseDish", $"DishName = '服务费' AND TypeID = '{GetSystemDishTypeID()}'", "");
            }
            else
            {
                var sql = $@"SELECT  BaseDish.*,BaseDishType.TypeName FROM BaseDish with(nolock) INNER JOIN BaseDishType with(nolock) ON BaseDish.TypeID = BaseDishType.UID WHERE BaseDish.DishName = '服务费' AND BaseDish.TypeID = '{GetSystemDishTypeID()}'";

                systemServiceDish = DataManager.Instance.ExecuteQueryReturnTable(sql).Select();
            }

            // The first matching dish becomes a dictionary; null means no system service-fee dish
            // is set up.
            if (systemServiceDish.Length > 0)
            {
                return EntityTool.ToDictionary(systemServiceDish[0]);
            }

            return null;
        }

        public static bool AutoAddServiceFee(string orderID, out string errorMessage)
        {
            errorMessage = "";
            // Skipped entirely unless IsAutoCalServiceFee is turned on.
            if (Settings.GetSystemConfig("IsAutoCalServiceFee", "0") == "0")
            {
                //跳过
                return true;
            }

            var calCount = GetCalServiceFee(orderID);
            if (calCount == -1)//没找到账单不走加服务费
            {
                return true;
            }

            // Any existing service-fee line of the system type, temporary or manual, decides
            // between inserting and updating.
            var orderServiceDish = GetOrderDishSystemTypeBaseOrderID(orderID, "服务费");

            var user = UserManager.CurrentUser;

            var time = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");

            var sqlList = new List<string>();

            if (orderServiceDish == null)
            {
                // With no existing line, a fee of 0 or less adds nothing.
                if (calCount <= 0)
                {
                    return true;
                }
                var systemServiceDish = GetServiceFeeObj();

                if (systemServiceDish == null)
                {
                    errorMessage = $"因账单需要使用【服务费】，请先到设置模块维护系统类型！";
                    return false;
                }
                // The new line is attached to the first table entry returned for the bill.
                var zhouTai = GetOrderZhuoTaiList(orderID);
                // Inserts a temporary line (IsTemp 1, status 1, Memo1 "10") with quantity 1 and
                // every price and amount set to the fee, recorded under the current user.
                string insertSql = "INSERT INTO  OrderZhuoTaiDish(UID, StoreID, OrderID, OrderZhuoTaiID, DishID,DishName, DishTypeID, DishTypeName,UnitID, UnitName, DishNum, DishTuiCaiNum, DishZengSongNum, DishNumOK, DishTZS, DishPrice, DishVIPPrice, DishWebPrice, DishTotalMoney, DishZheKouMoney, DishPaidMoney,DishZuoFaMoney, DishCostMoney,DishTiChengMoney, DishStatusDesc, DishStatusID, WaiterID, WaiterName,IsPackage,BatchID,DishDisplayOrder, ShangCaiShiJian, IsHuaCai,HuaCaiNum, IsTemp, ZuoFaIDs, ZuoFaNames, KouWeiIDS,KouWeiNames, Memo1, Memo2, Memo3, Memo4, AddUser, AddTime, UpdateUser, UpdateTime,SongDanUserName,SongDanTime)" +
                                  $"VALUES ('{Guid.NewGuid().ToString("N")}',{user.StoreID},'{SqlText(orderID)}','{SqlText(zhouTai[0].UID)}','{SqlText(systemServiceDish["UID"])}','{SqlText(systemServiceDish["DishName"])}','{SqlText(systemServiceDish["TypeID"])}','{SqlText(systemServiceDish["TypeName"])}','{SqlText(systemServiceDish["UnitID"])}','{SqlText(systemServiceDish["UnitName"])}',1,0,0,1,0,{calCount.ToString()},{calCount.ToString()},{calCount.ToString()},{calCount.ToString()},0,{calCount.ToString()},0,0,0,'',1,'{user.UID}','{SqlText(user.TrueName)}',0,1,1,'{time}',0,'0000',1,'','','','','{10.ToString()}','','','','{user.UID}','{time}','{user.UID}','{time}','{SqlText(user.TrueName)}','{time}')";

                sqlList.Add(insertSql);
            }
            else
            {
                // A line already partly gifted or returned is left as it is.
                if (orderServiceDish.DishZengSongNum > 0 || orderServiceDish.DishTuiCaiNum > 0)
                {
                    return true;
                }

                // Resets the line to quantity 1 at the new fee, even when that fee is 0.
                sqlList.Add($"UPDATE OrderZhuoTaiDish SET DishNum=1,DishZengSongNum=0,DishTuiCaiNum=0,DishPrice = {calCount.ToString()},DishVIPPrice={calCount.ToString()},DishWebPrice={calCount.ToString()},DishTotalMoney={calCount.ToString()},DishPaidMoney={calCount.ToString()},UpdateUser='{user.UID}',UpdateTime='{time}' WHERE UID = '{SqlText(orderServiceDish.UID)}'");
                // Removes any other temporary service-fee lines on the bill, so only the updated
                // line is kept.
                sqlList.Add($"DELETE FROM OrderZhuoTaiDish WHERE OrderID = '{SqlText(orderID)}' AND UID <> '{SqlText(orderServiceDish.UID)}' AND DishName = '服务费' AND IsTemp = 1 AND DishTypeID = '{GetSystemDishTypeID()}'");
            }

            // Runs as its own batch, not on a caller's transaction; the bill totals are
            // recalculated only when the batch succeeds.
            if (DataManager.Instance.ExecuteBatch(sqlList.ToArray()))
            {
                CalculateOrder(orderID, false);
                return true;
            }
            return false;
        }
    }
}
