/*
 * Serves tablet-style callers of MobileInterface: opening an order on a BaseZhuoTai, sending
 * dishes to it, marking dishes with IsHuaCai, and reading table states, per-table dish lists and
 * production slips. PadSongDanAndKaiTai chains PadKaiTai into PadSongDan. PadSongDan validates the
 * table and order, then builds row dictionaries through createOrderZhuoTaiDishForPad and
 * createTaoCanDishForPad. It checks GuQing limits, then writes the rows, the serial number and the
 * order update in one transaction under a shared lock. Printing, desktop refresh and order-change
 * push run only after that commit. Replies are strings: "{success:..., msg:...}" text, JSON
 * tables, or segments joined by "$".
 */
using Com.Dalvedex.Data;
using Com.Dalvedex.Common;
using Newtonsoft.Json.Linq;
using System.Data;
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using Com.Dalvedex.Business;
using Microsoft.AspNet.SignalR.Client;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System.Threading;
namespace Com.Dalvedex.Service.Interface
{
    public partial class MobileInterface
    {
        /// <summary>
        /// Splits both comma lists of IDs, loads the matching OrderZhuoTaiDish and OrderPackageDish
        /// rows, and prints them through PrintSongDanDanJu with the same trailing 1 that PadSongDan
        /// passes. An empty ID string splits into one empty element rather than none. Any
        /// exception, including a null ID list failing on Split, is logged in full and only its
        /// message is returned; otherwise the reply is the literal "success".
        /// </summary>
        public string SelfPrintZhiZuoDan(string orderID, string orderZhuoTaiID, string orderZhuoTaiDishIDs, string orderPackageDishIDs, string opName)
        {
            try
            {
                var OrderZhuoTaiDishList = QianTai.GetOrderZhuoTaiDishList(orderZhuoTaiDishIDs.Split(','));
                var OrderPackageDishList = QianTai.GetOrderPackageDishList(orderPackageDishIDs.Split(','));
                QianTai.PrintSongDanDanJu(orderID, orderZhuoTaiID, OrderZhuoTaiDishList, OrderPackageDishList, opName, 1);
                return "success";
            }
            catch (Exception ex)
            {
                Log.WriteLog("MobileInterface SelfPrintZhiZuoDan():\r\n" + ex.ToString());
                return ex.Message;
            }
        }
        /// <summary>
        /// 平板获取桌台菜品
        /// </summary>
        /// <param name="zhuoTaiID"></param>
        /// <returns></returns>
        public string PadGetZhuoTaiDish(string zhuoTaiID)
        {
            // Read before the open-order lookup so that the GuQing code is returned even when the
            // table has no open order.
            string gqCode = QianTai.GetGuQingDish();
            Dictionary<string, object> orderZhuoTai = QianTai.GetOrderZhuoTaiBaseZhuoTaiID(zhuoTaiID);
            // No OrderZhuoTai row for this table gives "false$" followed by the GuQing code, with
            // no dish segments.
            if (Object.Equals(orderZhuoTai, null)) { return "false$" + gqCode; }
            // IsHuaCai ASC lists rows not yet marked (0) before marked rows (1), newest AddTime
            // first within each group.
            string sql = "SELECT * FROM OrderZhuoTaiDish WHERE OrderZhuoTaiID = '" + orderZhuoTai["UID"]?.ToString() + "' ORDER BY IsHuaCai ASC, AddTime DESC";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            sql = "SELECT * FROM OrderPackageDishDetail WHERE OrderZhuoTaiID = '" + orderZhuoTai["UID"]?.ToString() + "'";
            DataTable dt1 = DataManager.Instance.ExecuteQueryReturnTable(sql);
            // Both tables become JSON through the same converter, so the dish and combo-detail
            // segments share one format.
            string json = SqlLiteHelper.DateTableToJson(dt);
            string jsonCombo = SqlLiteHelper.DateTableToJson(dt1);
            // Three segments joined by "$": dish rows, combo detail rows, GuQing code, e.g.
            // "[...]$[...]$code".
            return json + "$" + jsonCombo + "$" + gqCode;
        }
        /// <summary>
        /// 获取平板台态和账单信息
        /// </summary>
        /// <returns></returns>
        public string PadGetZtInfo()
        {
            // The WaiMaiBindZhuoTai setting, default "", names one BaseZhuoTai UID that is left
            // out of the listing when it is set.
            string UID = Settings.GetSystemConfig("WaiMaiBindZhuoTai", "");
            string extraWhere = "";
            if (!string.IsNullOrWhiteSpace(UID))
            {
                extraWhere = " AND BaseZhuoTai.UID <> '" + UID + "' ";
            }
            // Left joins keep every enabled BaseZhuoTai even without an open order; IFNULL then
            // gives ODUID '' and ODMoney 0 for such rows. A table joined to more than one
            // OrderZhuoTai row appears once per row, and rows are ordered by DisplayID.
            string sql = "select BaseZhuoTai.UID, BaseZhuoTai.ZTName, BaseZhuoTai.DisplayID, BaseTingMianLouCeng.UID TMLCID, BaseTingMianLouCeng.TMLCName TMLCName, IFNULL(OrderInfo.UID, '') ODUID, " +
                            "IFNULL(OrderInfo.OrderYuanShiMoney, 0) ODMoney from BaseZhuoTai left join OrderZhuoTai on BaseZhuoTai.UID = OrderZhuoTai.ZhuoTaiID left join BaseTingMianLouCeng on " +
                            "BaseZhuoTai.TMLCID = BaseTingMianLouCeng.UID left join OrderInfo on OrderZhuoTai.OrderID = OrderInfo.UID where BaseZhuoTai.IsEnable = 1 " +
                            extraWhere + "order by BaseZhuoTai.DisplayID ";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            return SqlLiteHelper.DateTableToJson(dt);
        }
        /// <summary>
        /// 开台并送单
        /// </summary>
        /// <returns></returns>
        public string PadSongDanAndKaiTai(string lsh, string zhuotaiid, string peopleNum, string opId, string orderZhuoTaiDishesJson, string orderPackageDishesJson)
        {
            // Only a reply containing the exact text "success:true" continues to PadSongDan; any
            // other PadKaiTai reply, including "{}" from its exception path, is returned
            // unchanged.
            string rs = this.PadKaiTai(zhuotaiid, peopleNum, opId);
            if (rs.Contains("success:true"))
            {
                return this.PadSongDan(lsh, zhuotaiid, opId, orderZhuoTaiDishesJson, orderPackageDishesJson);
            }
            return rs;
        }
        /// <summary>
        /// 平板菜品划菜
        /// </summary>
        /// <returns></returns>
        public string PadHuaDan(string uids)
        {
            // A null list becomes "", which splits into one empty ID and so produces IN ('').
            string[] ids = (uids ?? "").Split(',');
            for (int i = 0; i < ids.Length; i++)
            {
                // Each ID is trimmed of spaces, stripped of surrounding single quotes, has inner
                // quotes doubled and is wrapped in quotes again, e.g. " 'a1' " becomes 'a1' and
                // o'k becomes 'o''k'.
                ids[i] = "'" + ids[i].Trim().Trim('\'').Replace("'", "''") + "'";
            }
            string sql = "UPDATE OrderZhuoTaiDish SET IsHuaCai = 1 WHERE UID IN (" + string.Join(",", ids) + ")";
            // Returns the affected-row count as text, e.g. "3" when three UIDs matched.
            return DataManager.Instance.ExecuteNonQuery(sql).ToString();
        }
        /// <summary>
        /// 平板开台功能
        /// </summary>
        /// <param name="zhuoTaiID"></param>
        /// <param name="peopleNum"></param>
        /// <returns></returns>
        public string PadKaiTai(string zhuoTaiID, string peopleNum, string opId)
        {
            //判断今天是否已进行日结
            if (QianTai.IsFinishDailyBalance())
            {
                // Opening is refused for the rest of the day once the daily balance is done;
                // nothing is written.
                return "{success:false, msg:\"您今天已经完成日结操作\"}";
            }
            // Both GUIDs are created before the checks below and are simply dropped if a check
            // fails.
            string orderID = CommonTool.GetGuid();
            string ztpID = CommonTool.GetGuid();
            // Any existing OrderZhuoTai row for this BaseZhuoTai counts as already opened, so a
            // table is opened at most once until that row is gone.
            if (QianTai.GetOrderZhuoTaiBaseZhuoTaiID(zhuoTaiID) != null) return "{success:false, msg:\"当前桌台已开台\"}";
            BaseZhuoTai bzt = QianTai.GetBaseZhuoTai(zhuoTaiID);
            if (bzt == null) return "{success:false, msg:\"未找到桌台\"}";

            // An unknown opId falls back to UserManager.CurrentUser, which then supplies the names
            // and the waiter UID below.
            SysGroupUser op = QianTai.GetOperator(opId);
            if (op == null)
            {
                op = UserManager.CurrentUser;
            }
            try
            {
                // One timestamp, formatted with a literal T between date and time, fills every
                // time field of both rows so they match.
                string nowStr = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                // Row for OrderInfo: status 已点单, all money fields start at 0 and member, preorder
                // and settlement fields start empty.
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic["UID"] = orderID;
                dic["StoreID"] = UserManager.CurrentStoreID;
                dic["OrderCode"] = QianTai.GenOrderCode();
                dic["TMLCID"] = "";
                dic["IsMember"] = false;
                dic["IsFromWeb"] = false;
                dic["PriceType"] = 1;
                dic["TotalPeopleNum"] = peopleNum;
                dic["MemberID"] = "";
                dic["MemberName"] = "";
                dic["MemberLevel"] = 0;
                dic["OrderStatus"] = (int)OrderInfo.E_ORDER_STATUS.已点单;
                dic["PreordainTypeID"] = "";
                dic["PreordainID"] = "";
                dic["OrderYuanShiMoney"] = 0;
                dic["OrderCostMoney"] = 0;
                dic["OrderShiJiMoney"] = 0;
                dic["OrderZheKouMoney"] = 0;
                dic["OrderYouMianMoney"] = 0;
                dic["OrderMoLingMoney"] = 0;
                dic["OrderMemberMoney"] = 0;
                dic["FaPiaoMoney"] = 0;
                dic["OrderDesc"] = "";
                dic["IsMerge"] = false;
                dic["MergeTag"] = "";
                dic["BeginTime"] = nowStr;
                dic["EndTime"] = nowStr;
                dic["FanJieSuanNum"] = 0;
                // AddUser and UpdateUser take opId exactly as passed, while AddName takes the
                // resolved operator's TrueName.
                dic["AddUser"] = opId;
                dic["AddTime"] = nowStr;
                dic["AddName"] = op.TrueName;
                dic["UpdateUser"] = opId;
                dic["UpdateTime"] = nowStr;
                // Memo is marked only when the table's MinMoney is above 0.
                dic["Memo"] = bzt.MinMoney > 0 ? "最低消费" : "";
                dic["TaiKaHao"] = "";
                dic["JieSuanUserID"] = "";
                dic["JieSuanUserName"] = "";
                dic["JieSuanTime"] = null;
                dic["BanCiHaoID"] = "";
                dic["BAK1"] = "";
                dic["BAK2"] = "";
                dic["BAK3"] = "";
                dic["LianTaiMark"] = "";
                // Row for OrderZhuoTai, linked to the order through OrderID = dic["UID"] and to
                // the table through bzt.UID.
                Dictionary<string, object> dic1 = new Dictionary<string, object>();
                dic1["UID"] = ztpID;
                dic1["StoreID"] = UserManager.CurrentStoreID;
                dic1["OrderID"] = dic["UID"];
                dic1["ZhuoTaiID"] = bzt.UID;
                dic1["ZhuoTaiName"] = bzt.ZTName;
                dic1["ZTPeopleNum"] = peopleNum;
                dic1["ZhuoTaiDishOrder"] = 0;
                dic1["WaiterID"] = op.UID;
                dic1["WaiterName"] = op.TrueName;
                dic1["Memo"] = "";
                dic1["AddUser"] = op.UID;
                dic1["AddTime"] = nowStr;
                dic1["UpdateUser"] = op.UID;
                dic1["UpdateTime"] = nowStr;
                List<string> insUIDs1 = new List<string>();
                // Each row list holds exactly one serialized row for the two-table Insert call.
                insUIDs1.Add(JsonTool.Serialize(dic));
                List<string> insUIDs2 = new List<string>();
                insUIDs2.Add(JsonTool.Serialize(dic1));
                bool r = DataManager.Instance.Insert("OrderInfo", insUIDs1.ToArray(), "OrderZhuoTai", insUIDs2.ToArray());
                if (r)
                {
                    // Runs only after the insert succeeded, handing over the new OrderZhuoTai row
                    // and the operator as a dictionary.
                    Business.QianTai.SetKaiTaiAutoConsumeForPad(dic1, op.ToDictionary());
                    // On success the msg field carries the new OrderInfo UID.
                    return "{success:true, msg:\"" + dic["UID"].ToString() + "\"}";
                }
                else
                {
                    // Both serialized rows are logged so the failed insert can be inspected.
                    Log.WriteLog("MobileInterface PadKaiTai():\r\n" + JsonTool.Serialize(dic) + " " + JsonTool.Serialize(dic1));
                    return "{success:false, msg:\"开台失败\"}";
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("MobileInterface PadKaiTai():\r\n" + e.ToString());
                // An exception yields "{}", which has no "success:true" and so is treated as
                // failure by PadSongDanAndKaiTai.
                return "{}";
            }
        }
        /// <summary>
        /// 平板送单
        /// </summary>
        /// <param name="lsh"></param>
        /// <param name="zhuoTaiID"></param>
        /// <param name="opId"></param>
        /// <param name="orderZhuoTaiDishesJson"></param>
        /// <param name="orderPackageDishesJson"></param>
        /// <returns></returns>
        public string PadSongDan(string lsh, string zhuoTaiID, string opId, string orderZhuoTaiDishesJson, string orderPackageDishesJson)
        {
            try
            {
                // Fetched first so every later reply can echo the GuQing code in its gq field.
                string gqCode = QianTai.GetGuQingDish();
                // A non-empty lsh already recorded by DataTool is answered as success with no work
                // done, so a resent request with the same serial does not add its dishes twice.
                if (!string.IsNullOrEmpty(lsh) && DataTool.ContainsLSH(lsh))
                {
                    return "{success:true, msg:\"送单成功\"}";
                }
                //判断今天是否已进行日结
                if (QianTai.IsFinishDailyBalance())
                {
                    // Same daily-balance stop as PadKaiTai.
                    return "{success:false, msg:\"您今天已经完成日结操作\"}";
                }
                if (Object.Equals(QianTai.GetBaseZhuoTai(zhuoTaiID), null))
                {
                    // These validation replies use an error key, while the transaction replies
                    // below use msg.
                    return "{success:false, error:\"未找到桌台\"}";
                }
                if (QianTai.IsLockedZhuoTai(zhuoTaiID))
                {
                    return "{success:false, error:\"桌台已被锁定\"}";
                }
                Dictionary<string, object> orderZhuoTai = QianTai.GetOrderZhuoTaiBaseZhuoTaiID(zhuoTaiID);
                if (Object.Equals(orderZhuoTai, null))
                {
                    return "{success:false, error:\"所选桌台尚未开台\"}";
                }
                Dictionary<string, object> preOrder = QianTai.GetOrderInfo(orderZhuoTai["OrderID"].ToString());
                // An order already in the payment queue accepts no more dishes; a missing
                // OrderInfo row skips this check.
                if (!Object.Equals(preOrder, null) && CommonTool.ConvertToBool(preOrder["IsEnterPayQueue"]))
                {
                    return "{success:false, error:\"该桌台账单已封账，无法继续点菜\"}";
                }
                int success = 0;
                string nowStr = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                SysGroupUser op = QianTai.GetOperator(opId);
                if (Object.Equals(op, null)) { op = UserManager.CurrentUser; }
                List<string> dishJsons = new List<string>();
                List<Dictionary<string, object>> dishObjects = new List<Dictionary<string, object>>();
                List<string> comboJsons = new List<string>();
                List<Dictionary<string, object>> comboObjects = new List<Dictionary<string, object>>();
                List<string> insUIDs = new List<string>();
                // Both arguments must be JSON arrays; the cast throws otherwise and the outer
                // catch returns the exception message.
                JArray jsonArr1 = (JArray)JsonConvert.DeserializeObject(orderZhuoTaiDishesJson);
                JArray jsonArr2 = (JArray)JsonConvert.DeserializeObject(orderPackageDishesJson);
                string notSubmitDishNames = "";
                // The catalog lookup runs only when the entry's UID is non-empty, so an entry with
                // a blank UID is reported as not found. Any not-found dish ends the request before
                // anything is written, including entries already processed.
                foreach (JObject jo in jsonArr1)
                {
                    BaseDish bd = null;
                    if (!string.IsNullOrEmpty(jo["UID"].ToString().Trim()))
                    {
                        bd = QianTai.GetBaseDish(jo["DishID"].ToString());
                    }
                    if (Object.Equals(bd, null))
                    {
                        return "{success:false, error:\"未找到菜品" + jo["DishName"].ToString() + "\"}";
                    }
                    Dictionary<string, object> ds = null;
                    // A null result means the entry failed to parse; it is skipped and its name is
                    // collected into notSubmitDishNames, which is returned in msg instead of
                    // failing the whole request.
                    ds = this.createOrderZhuoTaiDishForPad(jo, orderZhuoTai, op.ToDictionary());
                    if (!Object.Equals(ds, null))
                    {
                        dishObjects.Add(ds);
                        dishJsons.Add(JsonTool.Serialize(ds));
                    }
                    else
                    {
                        notSubmitDishNames = notSubmitDishNames + " " + jo["DishName"].ToString() + "由于异常原因下单失败！";
                    }
                    success++;
                }
                foreach (JObject jo in jsonArr2)
                {
                    // Combo entries are only checked against the catalog; createTaoCanDishForPad
                    // has no catch, so a malformed entry throws here and the outer catch fails the
                    // whole request.
                    if (Object.Equals(QianTai.GetBaseDish(jo["DishID"].ToString()), null))
                    {
                        return "{success:false, error:\"未找到菜品" + jo["DishName"].ToString() + "\"}";
                    }
                    Dictionary<string, object> ds = null;
                    ds = this.createTaoCanDishForPad(jo, orderZhuoTai, op.ToDictionary());
                    comboObjects.Add(ds);
                    comboJsons.Add(JsonTool.Serialize(ds));
                    success++;
                }
                // With nothing to insert, the block is skipped: no lsh is recorded and the final
                // success reply is returned, still listing any skipped dish names.
                if (dishObjects.Count > 0 || comboObjects.Count > 0)
                {
                    // Quantities from both lists are combined per key first, so two entries for
                    // the same key are checked against the GuQing limit together; the first key
                    // over its limit ends the request with the name reported by HasGuQingDish.
                    SortedList<string, decimal> dishAndNum = QianTai.GetDishNumList(dishObjects, comboObjects);
                    foreach (var kv in dishAndNum)
                    {
                        string dishName = "";
                        bool isGQ = QianTai.HasGuQingDish(kv.Key, kv.Value, out dishName);
                        if (isGQ == true)
                        {
                            return "{success:false, error:\"" + dishName + "\"}";
                        }
                    }
                    //执行送单操作
                    var conn = DataManager.Instance.GetConnection();
                    // Set only after a commit and read outside the lock to decide whether the
                    // post-commit steps run.
                    bool _success = false;
                    // The lock object is shared through DataManager, so transactions guarded by it
                    // run one at a time within this process.
                    lock (DataManager.GetLockedTransObject())
                    {
                        // The dish insert, the serial insert and SongDan all run through this one
                        // command and transaction, so they commit or roll back together.
                        var trans = DataManager.Instance.BeginTrans(conn);
                        var cmd = conn.CreateCommand();
                        cmd.Transaction = trans;
                        try
                        {
                            //插入点菜数据
                            if (!DataManager.Instance.Insert(cmd, "OrderZhuoTaiDish", dishJsons.ToArray(), "OrderPackageDishDetail", comboJsons.ToArray()))
                            {
                                // Returning here still passes through the finally block, which
                                // closes the connection.
                                DataManager.Instance.RollbackTrans(trans);
                                return "{success:false, msg:\"点菜不成功\", gq:\"" + gqCode + "\"}";
                            }
                            //插入流水号
                            DataTool.InsertLSH(cmd, lsh);
                            //改变账单总金额并打印上厨房
                            if (QianTai.SongDan(cmd, orderZhuoTai["OrderID"].ToString(), dishObjects, comboObjects, !Object.Equals(op, null) ? op.UID : UserManager.CurrentUserID, !Object.Equals(op, null) ? op.TrueName : UserManager.CurrentUserName))
                            {
                                // Commit happens only after SongDan reports success.
                                DataManager.Instance.CommitTrans(trans);
                                _success = true;
                            }
                            else
                            {
                                // A false SongDan result also undoes the dish rows and the serial
                                // record.
                                DataManager.Instance.RollbackTrans(trans);
                                return "{success:false, msg:\"送单不成功\", gq:\"" + gqCode + "\"}";
                            }
                        }
                        catch (Exception e)
                        {
                            // Any exception inside the transaction rolls back and is logged, and
                            // the reply has the same shape as an ordinary failure.
                            DataManager.Instance.RollbackTrans(trans);
                            Log.WriteLog("MobileInterface PadSongDan() : \r\n" + e.ToString());
                            return "{success:false, msg:\"送单不成功\", gq:\"" + gqCode + "\"}";
                        }
                        finally
                        {
                            // Runs on every path out of the try, including the early returns.
                            DataManager.Instance.CloseConnection(conn);
                        }
                    }
                    // Everything below runs after commit and outside the lock.
                    if (_success)
                    {
                        /*------------------分割线-----------------------*/
                        //异步上传估清数据
                        if (QianTai.CheckUploadGuQing(dishObjects, comboObjects))
                        {
                            // The GuQing upload is queued on the thread pool so the reply does not
                            // wait for it, and runs only when CheckUploadGuQing reports the sent
                            // dishes need it.
                            ThreadPool.QueueUserWorkItem(o =>
                            {
                                new UploadClass().UploadGuQingData();
                            });
                        }
                        //打印单据
                        QianTai.PrintSongDanDanJu(orderZhuoTai["OrderID"].ToString(), orderZhuoTai["UID"].ToString(), dishObjects, comboObjects, !Object.Equals(op, null) ? op.TrueName : "", 1);
                        //判断是否是对账单
                        if (!Object.Equals(preOrder["BAK1"], null) && preOrder["BAK1"].ToString().Trim().Equals("D"))
                        {
                            // An order whose BAK1 is "D" after trimming has ResumeDuiZhangDanState
                            // called with its UID.
                            QianTai.ResumeDuiZhangDanState(preOrder["UID"].ToString());
                        }
                        //刷新桌台
                        DesktopInterop.LoadUrlSpecialType(E_TAB_TYPE.QianTai, "javascript:refreshOrderZhuoTais()");
                        //推送账单内容
                        QianTai.OnOrderChanged(orderZhuoTai["OrderID"].ToString(), false);
                        // msg is empty when every dish was built; otherwise it lists the skipped
                        // dish names.
                        return "{success:true, msg:\"" + notSubmitDishNames + "\", gq:\"" + gqCode + "\"}";
                    }
                    else
                    {
                        return "{success:false, msg:\"送单不成功\", gq:\"" + gqCode + "\"}";
                    }
                }
                // Reached only when neither list produced a row.
                return "{success:true, msg:\"" + notSubmitDishNames + "\", gq:\"" + gqCode + "\"}";
            }
            catch (Exception e)
            {
                Log.WriteLog("MobileInterface PadSongDan() : \r\n" + e.ToString());
                // The outer catch returns the exception message in msg.
                return "{success:false, msg:\"" + e.Message + "\"}";
            }
        }
        /// <summary>
        /// 为平板设备的菜品创建数据，会进行数据检查
        /// </summary>
        /// <param name="jo"></param>
        /// <returns></returns>
        private Dictionary<string, object> createOrderZhuoTaiDishForPad(JToken jo, Dictionary<string, object> orderZhuoTai, Dictionary<string, object> op)
        {
            // One timestamp is used for ShangCaiShiJian, SongDanTime and as the default for
            // AddTime and UpdateTime.
            string nowStr = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            // A missing required key makes ToString throw, and an unparsable number or date throws
            // too; every such failure is logged with the raw entry and returns null, which
            // PadSongDan treats as a skipped dish.
            try
            {
                Dictionary<string, object> parms = new Dictionary<string, object>();
                parms["UID"] = jo["UID"].ToString();
                // StoreID falls back to the current store when the entry has none.
                parms["StoreID"] = Object.Equals(jo["StoreID"], null) ? UserManager.CurrentStoreID.ToString() : jo["StoreID"].ToString();
                parms["OrderID"] = orderZhuoTai["OrderID"];
                parms["OrderZhuoTaiID"] = orderZhuoTai["UID"];
                parms["DishID"] = jo["DishID"].ToString();
                parms["DishName"] = jo["DishName"].ToString();
                parms["DishTypeID"] = jo["DishTypeID"].ToString();
                parms["DishTypeName"] = jo["DishTypeName"].ToString();
                parms["UnitID"] = jo["UnitID"].ToString();
                parms["UnitName"] = jo["UnitName"].ToString();
                // decimal.Parse follows the current culture, e.g. "1.5" parses to 1.5 where '.' is
                // the decimal separator.
                parms["DishNum"] = decimal.Parse(jo["DishNum"].ToString());
                // Return and gift counts and DishTZS always start at 0 for a newly sent dish.
                parms["DishTuiCaiNum"] = 0;
                parms["DishZengSongNum"] = 0;
                parms["DishNumOK"] = CommonTool.ConvertToBool(jo["DishNumOK"].ToString());
                parms["DishTZS"] = 0;
                parms["DishPrice"] = decimal.Parse(jo["DishPrice"].ToString());
                parms["DishVIPPrice"] = decimal.Parse(jo["DishVIPPrice"].ToString());
                parms["DishWebPrice"] = decimal.Parse(jo["DishWebPrice"].ToString());
                parms["DishZuoFaMoney"] = decimal.Parse(jo["DishZuoFaMoney"].ToString());
                parms["DishTotalMoney"] = decimal.Parse(jo["DishTotalMoney"].ToString());
                parms["DishZheKouMoney"] = decimal.Parse(jo["DishZheKouMoney"].ToString());
                parms["DishPaidMoney"] = decimal.Parse(jo["DishPaidMoney"].ToString());
                parms["DishCostMoney"] = decimal.Parse(jo["DishCostMoney"].ToString());
                parms["DishStatusDesc"] = jo["DishStatusDesc"].ToString();
                parms["DishStatusID"] = 1;
                string operatorID = ""; string operatorName = "";
                // The operator's UID and TrueName each become "" when the dictionary or the value
                // is null.
                if (op != null && op["UID"] != null)
                {
                    operatorID = Convert.ToString(op["UID"]);
                }
                if (op != null && op["TrueName"] != null)
                {
                    operatorName = Convert.ToString(op["TrueName"]);
                }
                // Waiter fields prefer the values already on the OrderZhuoTai row and fall back to
                // the operator only when those are null.
                parms["WaiterID"] = Object.Equals(orderZhuoTai["WaiterID"], null) ? operatorID : orderZhuoTai["WaiterID"].ToString();
                parms["WaiterName"] = Object.Equals(orderZhuoTai["WaiterName"], null) ? operatorName : orderZhuoTai["WaiterName"].ToString();
                parms["IsPackage"] = CommonTool.ConvertToBool(jo["IsPackage"].ToString());
                parms["BatchID"] = 1;
                parms["DishDisplayOrder"] = 1;
                parms["ShangCaiShiJian"] = nowStr;
                parms["IsHuaCai"] = false;
                string huaCaiCode;
                string orderCode;
                // Only huaCaiCode is kept; if generation fails the row gets "0000".
                if (QianTai.GenerateHuaCaiNum(out huaCaiCode, out orderCode))
                {
                    parms["HuaCaiNum"] = huaCaiCode;
                }
                else
                {
                    parms["HuaCaiNum"] = "0000";
                }
                parms["IsTemp"] = false;
                // Fixed values set on every dish row built for these callers.
                parms["Memo1"] = "4";
                parms["Memo2"] = "print";
                parms["Memo3"] = "";
                parms["Memo4"] = "";
                parms["Memo5"] = "";
                parms["Memo6"] = "";
                parms["Memo7"] = "";
                parms["Memo8"] = "";
                parms["AddUser"] = operatorID;
                // A client AddTime or UpdateTime is re-formatted to the same pattern as nowStr;
                // without one, nowStr is used.
                parms["AddTime"] = Object.Equals(jo["AddTime"], null) ? nowStr : DateTime.Parse(jo["AddTime"].ToString()).ToString("yyyy-MM-ddTHH:mm:ss");
                parms["UpdateUser"] = operatorID;
                parms["UpdateTime"] = Object.Equals(jo["UpdateTime"], null) ? nowStr : DateTime.Parse(jo["UpdateTime"].ToString()).ToString("yyyy-MM-ddTHH:mm:ss");
                parms["SongDanUserName"] = Object.Equals(orderZhuoTai["WaiterName"], null) ? operatorName : orderZhuoTai["WaiterName"].ToString();
                parms["SongDanTime"] = nowStr;
                parms["ParentID"] = "";
                parms["KouWeiIDS"] = Object.Equals(jo["KouWeiIDS"], null) ? "" : jo["KouWeiIDS"].ToString();
                // ReplaceSpecialCh is applied to the name fields only; the ID fields are stored as
                // sent.
                parms["KouWeiNames"] = Object.Equals(jo["KouWeiNames"], null) ? "" : CommonTool.ReplaceSpecialCh(jo["KouWeiNames"].ToString());
                parms["ZuoFaIDs"] = Object.Equals(jo["ZuoFaIDs"], null) ? "" : jo["ZuoFaIDs"].ToString();
                parms["ZuoFaNames"] = Object.Equals(jo["ZuoFaNames"], null) ? "" : CommonTool.ReplaceSpecialCh(jo["ZuoFaNames"].ToString());
                // Absent commission money defaults to 0.
                parms["DishTiChengMoney"] = Object.Equals(jo["DishTiChengMoney"], null) ? 0 : decimal.Parse(jo["DishTiChengMoney"].ToString());
                //特价相关
                parms["ShiTeJiaParam"] = "";
                //促销活动相关
                parms["ActivityMode"] = 1;
                // Special-price, activity and discount fields start at neutral values: empty
                // params, mode 1, zero times and ZheKouParam 100.
                parms["ActivityParam"] = "";
                parms["ActivityTimes"] = 0;
                //手动折扣相关
                parms["ZheKouParam"] = 100;
                return parms;
            }
            catch (Exception e)
            {
                Log.WriteLog("MobileInterface createOrderZhuoTaiDishForPad() 1 " + e.ToString());
                Log.WriteLog("MobileInterface createOrderZhuoTaiDishForPad() 2 " + (Object.Equals(jo, null) ? "jo is null" : jo.ToString()));
                return null;
            }
        }
        /// <summary>
        /// 为平板设备的套餐菜品创建数据
        /// </summary>
        /// <param name="jo1"></param>
        /// <returns></returns>
        private Dictionary<string, object> createTaoCanDishForPad(JToken jo1, Dictionary<string, object> orderZhuoTai, Dictionary<string, object> op)
        {
            // Unlike the dish builder, nothing is caught here and every key read below must be
            // present: StoreID, AddTime and UpdateTime have no defaults and waiter fields come
            // from op, not the OrderZhuoTai row. Any failure propagates to PadSongDan's outer
            // catch and fails the whole request.
            string nowStr = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms["UID"] = jo1["UID"].ToString();
            parms["OrderID"] = orderZhuoTai["OrderID"];
            parms["StoreID"] = jo1["StoreID"].ToString();
            // The combo detail row points at its parent OrderZhuoTaiDish row through the ID sent
            // by the client.
            parms["OrderZhuoTaiDishID"] = jo1["OrderZhuoTaiDishID"].ToString();
            parms["OrderZhuoTaiID"] = orderZhuoTai["UID"];
            parms["PackageID"] = jo1["PackageID"].ToString();
            parms["DishID"] = jo1["DishID"].ToString();
            parms["DishName"] = jo1["DishName"].ToString();
            parms["DishTypeID"] = jo1["DishTypeID"].ToString();
            parms["DishTypeName"] = jo1["DishTypeName"].ToString();
            parms["UnitID"] = jo1["UnitID"].ToString();
            parms["UnitName"] = jo1["UnitName"].ToString();
            parms["DishNum"] = decimal.Parse(jo1["DishNum"].ToString());
            parms["IsSelect"] = CommonTool.ConvertToBool(jo1["IsSelect"].ToString());
            parms["DishTuiCaiNum"] = 0;
            parms["DishZengSongNum"] = 0;
            parms["DishNumOK"] = CommonTool.ConvertToBool(jo1["DishNumOK"].ToString());
            parms["DishTZS"] = decimal.Parse(jo1["DishTZS"].ToString());
            parms["DishPrice"] = decimal.Parse(jo1["DishPrice"].ToString());
            parms["DishVIPPrice"] = decimal.Parse(jo1["DishVIPPrice"].ToString());
            parms["DishWebPrice"] = decimal.Parse(jo1["DishWebPrice"].ToString());
            parms["DishTotalMoney"] = decimal.Parse(jo1["DishTotalMoney"].ToString());
            parms["DishZheKouMoney"] = decimal.Parse(jo1["DishZheKouMoney"].ToString());
            parms["DishPaidMoney"] = decimal.Parse(jo1["DishPaidMoney"].ToString());
            parms["DishCostMoney"] = decimal.Parse(jo1["DishCostMoney"].ToString());
            parms["DishStatusDesc"] = jo1["DishStatusDesc"].ToString();
            parms["DishStatusID"] = 1;
            // op["UID"] and op["TrueName"] must both be non-null here, since ToString is called on
            // them directly.
            parms["WaiterID"] = op["UID"].ToString();
            parms["WaiterName"] = op["TrueName"].ToString();
            parms["DishDisplayOrder"] = 1;
            parms["ShangCaiShiJian"] = nowStr;
            parms["IfHuaCai"] = false;
            string huaCaiCode;
            string orderCode;
            // Same HuaCaiNum rule as the dish builder: the generated code, or "0000" when
            // generation fails.
            if (QianTai.GenerateHuaCaiNum(out huaCaiCode, out orderCode))
            {
                parms["HuaCaiNum"] = huaCaiCode;
            }
            else
            {
                parms["HuaCaiNum"] = "0000";
            }
            parms["IsTemp"] = false;
            parms["ZuoFaIDs"] = jo1["ZuoFaIDs"].ToString();
            // As in the dish builder, only the names pass through ReplaceSpecialCh.
            parms["ZuoFaNames"] = CommonTool.ReplaceSpecialCh(jo1["ZuoFaNames"].ToString());
            parms["KouWeiIDS"] = jo1["KouWeiIDS"].ToString();
            parms["KouWeiNames"] = CommonTool.ReplaceSpecialCh(jo1["KouWeiNames"].ToString());
            parms["Memo1"] = "4";
            // Memo2 stores the client's flag as "1" or "0".
            parms["Memo2"] = CommonTool.ConvertToBool(jo1["Memo2"]) ? "1" : "0";
            parms["AddUser"] = op["UID"].ToString();
            // Client times are required here and re-formatted to the nowStr pattern.
            parms["AddTime"] = DateTime.Parse(jo1["AddTime"].ToString()).ToString("yyyy-MM-ddTHH:mm:ss");
            parms["UpdateUser"] = op["UID"].ToString();
            parms["UpdateTime"] = DateTime.Parse(jo1["UpdateTime"].ToString()).ToString("yyyy-MM-ddTHH:mm:ss");
            parms["SongDanUserName"] = op["TrueName"].ToString();
            parms["SongDanTime"] = nowStr;
            parms["ParentID"] = "";
            return parms;
        }
        //微信点餐相关
        /// <summary>
        /// 获取关联的台订单信息
        /// </summary>
        /// <param name="deskID"></param>
        /// <returns></returns>
        public string getRelatedOrderInfo(string deskID)
        {
            // Forwards to getRelatedOrderInfoForZhuoTai with "0" as the second argument.
            return getRelatedOrderInfoForZhuoTai(deskID, "0");
        }
    }
}
