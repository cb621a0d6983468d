/*
 * Builds order codes and handles dish returns. An order code is a 14-digit timestamp plus a
 * 4-digit sequence. The sequence is one more than the highest already used today, or in the
 * current meal period, across OrderInfo and HisOrderInfo; a random code is used when config asks
 * for it and in some failure cases. Opening a table can insert, in one transaction, the dishes
 * tied to the table's consumption type. TuiDan checks rights and table state, then hands the
 * return to TuiCaiOperation. TuiCaiOperation builds the SQL, runs it together with the order
 * recalculation in one transaction, and only after a commit prints notices and updates sold-out
 * (沽清) handling.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Handlers;
using Com.Dalvedex.Print;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Com.Dalvedex.Business
{
    public partial class QianTai
    {
        /// <summary>
        /// 生成订单号
        /// </summary>
        /// <returns></returns>
        public static string GenOrderCode()
        {
            // 从系统配置里面看是否在手机端不需要按照特定格式生成订单号，无论系统格式是什么
            if (string.Equals(Settings.GetSystemConfig("IsGenerateRandomOrderCode", "0"), "1"))
            {
                // Config overrides everything: with "1" no database query is made and the code has
                // the 8+6+4 digit random form, not the timestamp-plus-sequence form.
                return GetRandomOrderCode();
            }
            // When GetOrderNum reports success, its number is used as the sequence and the
            // database scan below is skipped, e.g. 7 gives "…0007".
            int orderNum;
            if (GetOrderNum(out orderNum))
            {
                // PadLeft only adds zeros, so 12 becomes "0012" and a number of 10000 or more
                // keeps all its digits.
                return DateTime.Now.ToString("yyyyMMddHHmmss") + orderNum.ToString().PadLeft(4, '0');
            }

            // 手机下单 生成订单编号的时候  需要判断前台下单当前订单编号的格式 是否和其他类型的订单编号的格式是一致的,比如前台是：20180317141502xxxx
            var nowDate = DateTime.Now.ToString("yyyy-MM-ddT00:00:00");
            DateTime beginTime, endTime;
            // Default window is everything added after today's midnight, written as
            // 'yyyy-MM-ddT00:00:00' so it compares as text with the stored AddTime.
            var orderAddFilter = "AddTime > '" + nowDate + "'";
            //开启餐别,需要根据开始时间结束时间截取
            if (Data.CanBieHandler.Instance.GetDayIntervalBaseCanBie(out beginTime, out endTime))
            {
                // With meal periods on, the window is replaced by the inclusive begin/end of the
                // current period, so the sequence restarts per period instead of per day.
                orderAddFilter = " AddTime >= '" + beginTime.ToString("yyyy-MM-ddTHH:mm:ss") + "' AND AddTime <= '" + endTime.ToString("yyyy-MM-ddTHH:mm:ss") + "' ";
            }

            var isWebOrder = "";
            // Unless web orders are set to share this numbering, they are left out so their codes
            // do not push up the front-desk sequence.
            if (!string.Equals(Settings.GetSystemConfig("IsGenerateOrderCodeForWebOrder", "0"), "1"))
            {
                isWebOrder = " AND IsFromWeb = 0";
            }

            // SUBSTR is 1-based, so positions 15-18 are the four digits right after the 14-digit
            // timestamp; in "201803171415020042" that is "0042". Because the sequence is
            // zero-padded, the text MAX matches the numeric maximum.
            var orderNoStr = "SELECT MAX(SUBSTR(OrderCode,15,4)) C FROM OrderInfo with(nolock) WHERE " + orderAddFilter + isWebOrder;
            var orderNoTable = DataManager.Instance.ExecuteQueryReturnTable(orderNoStr, null);
            // A null table means the query could not run; a random code is returned instead of
            // guessing a sequence.
            if (object.Equals(null, orderNoTable))
            {
                return GetRandomOrderCode();
            }
            // tz holds the highest sequence seen so far; it stays 0 when no row in the window has
            // one.
            var tz = 0;
            if (!object.Equals(null, orderNoTable) && orderNoTable.Rows.Count > 0)
            {
                if (!orderNoTable.Rows[0]["C"].Equals(DBNull.Value))
                {
                    var tCodeStr = orderNoTable.Rows[0]["C"].ToString();
                    if (!string.IsNullOrEmpty(tCodeStr))
                    {
                        // A non-numeric substring makes int.Parse throw, and nothing in this
                        // method catches it.
                        tz = int.Parse(tCodeStr);
                    }
                }
            }

            // History is checked too, so orders already moved to HisOrderInfo within the same
            // window still block their sequence numbers.
            var hisOrderNoStr = "SELECT MAX(SUBSTR(OrderCode,15,4)) C FROM HisOrderInfo with(nolock) WHERE " + orderAddFilter + isWebOrder;
            var hisOrderNoTable = DataManager.Instance.ExecuteQueryReturnTable(hisOrderNoStr, null);
            if (object.Equals(null, hisOrderNoTable))
            {
                return GetRandomOrderCode();
            }
            if (!object.Equals(null, hisOrderNoTable) && hisOrderNoTable.Rows.Count > 0)
            {
                if (!hisOrderNoTable.Rows[0]["C"].Equals(DBNull.Value))
                {
                    var hCodeStr = hisOrderNoTable.Rows[0]["C"].ToString();
                    if (!string.IsNullOrEmpty(hCodeStr))
                    {
                        var t = int.Parse(hCodeStr);
                        // Keeps the larger of the two maxima, e.g. 42 live and 57 history gives
                        // 57.
                        if (t > tz)
                        {
                            tz = t;
                        }
                    }
                }
            }

            string newOrderCode = DateTime.Now.ToString("yyyyMMddHHmmss");
            if (tz > 0)
            {
                // Next number is max + 1: 57 becomes 58 and is written as "0058"; with no earlier
                // order the code ends in "0001".
                tz = tz + 1;
                newOrderCode += tz.ToString().PadLeft(4, '0');
            }
            else
            {
                newOrderCode += "0001";
            }

            return newOrderCode;
        }

        /// <summary>
        /// 对于扣呗的订单，人数订单号以KB开头
        /// </summary>
        /// <returns></returns>
        public static string GenOrderCodeForKouBei()
        {
            // Prefix "KB" gives codes like "KB201803171415020001".
            return GenSpecialOrderCode("KB");
        }
        /// <summary>
        /// 飞马订单的订单号以FM开头
        /// </summary>
        /// <returns></returns>
        public static string GenOrderCodeForFeiMa()
        {
            // Prefix "FM" gives codes like "FM201803171415020001".
            return GenSpecialOrderCode("FM");
        }

        /// <summary>
        /// 生成特殊订单号,领先可以为"随机"
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public static string GenSpecialOrderCode(string keyword)
        {
            // 从系统配置里面看是否在手机端不需要按照特定格式生成订单号，无论系统格式是什么
            if (object.Equals(Settings.GetSystemConfig("IsGenerateRandomOrderCode", "0"), "1"))
            {
                // The random form still carries the keyword, so the prefix survives in both modes.
                return keyword + GetRandomOrderCode();
            }
            // The sequence follows the keyword and the 14-digit timestamp, e.g. "KB" (2 chars)
            // gives start position 17.
            int startIndex = 15 + keyword.Length;

            // 手机下单 生成订单编号的时候  需要判断前台下单当前订单编号的格式 是否和其他类型的订单编号的格式是一致的,比如前台是：20180317141502xxxx
            var nowDate = DateTime.Now.ToString("yyyy-MM-ddT00:00:00");
            DateTime beginTime, endTime;
            var orderAddFilter = "AddTime > '" + nowDate + "'";
            //开启餐别,需要根据开始时间结束时间截取
            if (Data.CanBieHandler.Instance.GetDayIntervalBaseCanBie(out beginTime, out endTime))
            {
                orderAddFilter = " AddTime >= '" + beginTime.ToString("yyyy-MM-ddTHH:mm:ss") + "' AND AddTime <= '" + endTime.ToString("yyyy-MM-ddTHH:mm:ss") + "' ";
            }

            // Only web orders whose code starts with this keyword are counted, so each prefix has
            // its own sequence. The IsGenerateOrderCodeForWebOrder setting is not consulted here.
            var orderNoStr = "SELECT MAX(SUBSTR(OrderCode," + startIndex.ToString() + ",4)) C FROM OrderInfo with(nolock) WHERE " + orderAddFilter + " AND IsFromWeb = 1 AND OrderCode LIKE '" + keyword + "%'";
            var orderNoTable = DataManager.Instance.ExecuteQueryReturnTable(orderNoStr, null);
            // Unlike GenOrderCode, a null table does not switch to a random code; tz just stays 0.
            var tz = 0;
            if (!object.Equals(null, orderNoTable) && orderNoTable.Rows.Count > 0)
            {
                if (!orderNoTable.Rows[0]["C"].Equals(DBNull.Value))
                {
                    var tCodeStr = orderNoTable.Rows[0]["C"].ToString();
                    if (!string.IsNullOrEmpty(tCodeStr))
                    {
                        tz = int.Parse(tCodeStr);
                    }

                }
            }

            // Same scan over HisOrderInfo so numbers already archived within the window are not
            // reused.
            var hisOrderNoStr = "SELECT MAX(SUBSTR(OrderCode," + startIndex.ToString() + ",4)) C FROM HisOrderInfo WHERE " + orderAddFilter + " AND IsFromWeb = 1 AND OrderCode LIKE '" + keyword + "%'";
            var hisOrderNoTable = DataManager.Instance.ExecuteQueryReturnTable(hisOrderNoStr, null);
            if (!object.Equals(null, hisOrderNoTable) && hisOrderNoTable.Rows.Count > 0)
            {
                if (!hisOrderNoTable.Rows[0]["C"].Equals(DBNull.Value))
                {
                    var hCodeStr = hisOrderNoTable.Rows[0]["C"].ToString();
                    if (!string.IsNullOrEmpty(hCodeStr))
                    {
                        var t = int.Parse(hCodeStr);
                        if (t > tz)
                        {
                            tz = t;
                        }
                    }
                }
            }

            string newOrderCode = keyword + DateTime.Now.ToString("yyyyMMddHHmmss");
            // Manual padding to four digits, same result as PadLeft(4,'0'): 9 becomes "0009", 123
            // becomes "0123", and 1000 or more is appended as is.
            if (tz > 0)
            {
                tz = tz + 1;
                if (tz < 10)
                {
                    newOrderCode += "000" + tz.ToString();
                }
                else if (tz < 100)
                {
                    newOrderCode += "00" + tz.ToString();
                }
                else if (tz < 1000)
                {
                    newOrderCode += "0" + tz.ToString();
                }
                else
                {
                    newOrderCode += tz.ToString();
                }
            }
            else
            {
                newOrderCode += "0001";
            }

            return newOrderCode;
        }

        /// <summary>
        /// 获取随机的订单号
        /// </summary>
        /// <returns></returns>
        public static string GetRandomOrderCode()
        {
            // Seeded from a new Guid's hash so calls close in time do not share a seed the way
            // time-based seeding could.
            var rd = new Random(Math.Abs(Guid.NewGuid().GetHashCode()));
            // 8-digit date, then a 6-digit number from 100000 to 999998 (the upper bound of Next
            // is exclusive), then four digits of fractional seconds, giving 18 characters, e.g.
            // "20180317" + "512340" + "4821".
            return DateTime.Now.ToString("yyyyMMdd") + rd.Next(100000, 999999).ToString() + DateTime.Now.ToString("ffff");
        }

        /// <summary>
        /// 开台后自动消费菜品
        /// </summary>
        /// <param name="orderZhuoTai"> 对应的订单桌台信息</param>
        /// <param name="currentUser">当前用户</param>
        /// <returns></returns>
        public static bool SetKaiTaiAutoConsume(Dictionary<string, object> orderZhuoTai, SysGroupUser currentUser)
        {
            // The shared lock serializes this transaction with other code that takes the same lock
            // object.
            lock (DataManager.GetLockedTransObject())
            {
                IDbConnection conn = null; ;
                IDbTransaction trans = null;
                try
                {
                    conn = DataManager.Instance.GetConnection();
                    trans = DataManager.Instance.BeginTrans(conn);
                    var cmd = conn.CreateCommand();
                    cmd.Transaction = trans;
                    // The inner overload does all the work on this command so that every insert
                    // joins the one transaction; false from it means roll back.
                    if (SetKaiTaiAutoConsume(cmd, orderZhuoTai, currentUser))
                    {
                        DataManager.Instance.CommitTrans(trans);
                        return true;
                    }
                    DataManager.Instance.RollbackTrans(trans);
                    return false;
                }
                catch (Exception ex)
                {
                    Log.WriteLog("QianTai finishOrder():\r\n" + ex.ToString());
                    // Any exception is logged and rolled back, and the caller only sees false.
                    DataManager.Instance.RollbackTrans(trans);
                    return false;
                }
                finally { DataManager.Instance.CloseConnection(conn); }
            }

        }
        /// <summary>
        /// 开台后自动消费菜品
        /// </summary>
        /// <param name="orderZhuoTai"> 对应的订单桌台信息</param>
        /// <param name="currentUser">当前用户</param>
        /// <returns></returns>
        public static bool SetKaiTaiAutoConsume(System.Data.IDbCommand cmd, Dictionary<string, object> orderZhuoTai, SysGroupUser currentUser)
        {
            // One timestamp string is used for every inserted row, so all auto-consumed dishes
            // share the same add, update and serving time.
            var date = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            var zTData = GetBaseZhuoTai(orderZhuoTai["ZhuoTaiID"].ToString());
            if (zTData == null)
            {
                // A missing table or a table without a consumption type is not an error: nothing
                // is inserted and the caller still commits.
                return true;
            }
            if (string.IsNullOrWhiteSpace(zTData.ZhuoTaiType))
            {
                return true;
            }
            try
            {
                // Picks the enabled dishes configured for the table's consumption type in the
                // user's store; the type id has quotes doubled before it is put into the SQL.
                var sql = "SELECT  BaseDish.*,BaseDishType.TypeName,BaseXiaoFeiLeiXingDetail.Type as xfType,BaseXiaoFeiLeiXingDetail.Number as xfNumber " +
                    "FROM  BaseXiaoFeiLeiXingDetail with(nolock) INNER JOIN BaseDish with(nolock) ON BaseXiaoFeiLeiXingDetail.DishID = BaseDish.UID " +
                    "INNER JOIN BaseDishType with(nolock) ON BaseDish.TypeID = BaseDishType.UID WHERE BaseDish.IsEnable = 1 AND BaseXiaoFeiLeiXingDetail.XFLXUID = '" + zTData.ZhuoTaiType.Replace("'", "''") + "' AND BaseXiaoFeiLeiXingDetail.StoreID = " + currentUser.StoreID.ToString();
                // Runs on the passed command, so the read sees the same transaction as the inserts
                // below.
                var dataTable = DataManager.Instance.ExecuteQuery(cmd, sql, null);
                var insertSql = new List<string>();
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    var dishData = dataTable.Rows[i];
                    Dictionary<string, object> data = new Dictionary<string, object>();
                    data["UID"] = Guid.NewGuid().ToString("N");
                    data["StoreID"] = currentUser.StoreID;
                    data["OrderID"] = orderZhuoTai["OrderID"].ToString();//订单ID
                    data["OrderZhuoTaiID"] = orderZhuoTai["UID"].ToString();//订单桌台ID
                    data["DishID"] = dishData["UID"].ToString();//菜品ID
                    data["DishName"] = dishData["DishName"].ToString();//菜品名字
                    data["DishTypeID"] = dishData["TypeID"].ToString();//菜品分类Id
                    data["DishTypeName"] = dishData["TypeName"].ToString();//菜品分类名字
                    data["UnitID"] = dishData["UnitID"].ToString();//单位ID
                    data["UnitName"] = dishData["UnitName"].ToString();//单位名字

                    // Type 2 orders one portion per guest, e.g. 4 people gives DishNum 4. Any
                    // other type uses the fixed xfNumber from the configuration row.
                    if (int.Parse(dishData["xfType"].ToString()) == 2)//2是按人头消费
                    {
                        data["DishNum"] = decimal.Parse(orderZhuoTai["ZTPeopleNum"].ToString());//菜品份数
                    }
                    else//1是指定数量
                    {
                        data["DishNum"] = decimal.Parse(dishData["xfNumber"].ToString());//菜品份数
                    }

                    data["DishTuiCaiNum"] = 0;//退菜数量
                    data["DishZengSongNum"] = 0;//赠送数量
                    // Weighed dishes start with DishNumOK false because their quantity still has
                    // to be confirmed by weight.
                    if (CommonTool.ConvertToBool(dishData["ChangeWeight"]))//是称重菜
                    {
                        data["DishNumOK"] = false;
                    }
                    else
                    {
                        data["DishNumOK"] = true;
                    }

                    data["DishTZS"] = 0;//投诉钱
                    data["DishPrice"] = decimal.Parse(dishData["SalePrice"].ToString());//价钱
                    data["DishVIPPrice"] = decimal.Parse(dishData["MemberPrice"].ToString());//会员价
                    data["DishWebPrice"] = decimal.Parse(dishData["WebPrice"].ToString());//点外卖的价格

                    data["DishZuoFaMoney"] = 0;//做法加钱
                    // Total is price times quantity plus method surcharge, which is 0 here; e.g.
                    // price 12.5 for 4 guests gives 50.
                    data["DishTotalMoney"] = Formatter.GetMoneyFormatter(decimal.Parse(data["DishPrice"].ToString()) * decimal.Parse(data["DishNum"].ToString()) + decimal.Parse(data["DishZuoFaMoney"].ToString()));//总消费钱=（菜品价格*菜品份数）+做法加的金额
                    data["DishZheKouMoney"] = 0;//折扣的钱
                    // No discount is applied at this point, so the paid amount equals the total.
                    data["DishPaidMoney"] = data["DishTotalMoney"];// DishTotalMoney - DishZheKouMoney
                    data["DishCostMoney"] = decimal.Parse(dishData["CostMoney"].ToString());//成本价钱
                    if (dishData["TiChengPrice"] != null && !Equals(dishData["TiChengPrice"], null))//提成钱
                    {
                        data["DishTiChengMoney"] = dishData["TiChengPrice"];//提成钱
                    }
                    else
                    {
                        data["DishTiChengMoney"] = 0;//提成钱
                    }

                    data["DishStatusDesc"] = "";//状态的文字描述
                    data["DishStatusID"] = 0;//状态 空、等叫、起菜、划菜、过期、自取
                    data["WaiterID"] = currentUser.UID;//服务员id
                    data["WaiterName"] = currentUser.TrueName;//服务员姓名 
                    data["IsPackage"] = dishData["IsPackage"];//是否是套菜
                    data["BatchID"] = 1;//批次
                    data["DishDisplayOrder"] = 1;//菜品点的先后顺序，从1开始
                    data["ShangCaiShiJian"] = date;//吃菜时间
                    data["IsHuaCai"] = false;//是否划菜
                    // The serial number is generated on the same command, inside this transaction;
                    // if generation fails the row gets "0000" instead of aborting.
                    if (GenerateHuaCaiNumWithCMD(cmd, out string tmp, out string result))
                    {
                        data["HuaCaiNum"] = tmp;//划菜流水号

                    }
                    else
                    {
                        data["HuaCaiNum"] = "0000";//划菜流水号
                    }

                    data["IsTemp"] = dishData["IsTemp"];//是否是时令菜
                    data["ZuoFaIDs"] = "";//做法
                    data["ZuoFaNames"] = ""; //做法的字符串
                    data["KouWeiIDS"] = ""; //口味
                    data["KouWeiNames"] = ""; //口味的字符串
                    data["Memo1"] = "";//如果是套菜，此字段记录套菜明细UID
                    data["Memo2"] = CommonTool.ConvertToBool(dishData["ChangeZuofa"]) ? "1" : "0"; //是否允许做法变化
                    data["Memo3"] = "";//是否是赠送
                    data["Memo4"] = "";//赠送说明
                    data["AddUser"] = currentUser.UID;
                    data["AddTime"] = date;
                    data["UpdateUser"] = currentUser.UID;
                    data["UpdateTime"] = date;
                    // Each row is serialized to JSON; InsertTable receives the JSON strings and
                    // the target table name.
                    insertSql.Add(JsonTool.Serialize(data));
                }
                //批量插入(能批量插入尽量插入,提高插入效率)
                if (insertSql.Count > 0)
                {
                    // One batch call inserts all rows on the shared command, so a failure here
                    // lands in the catch and the caller rolls everything back.
                    DataManager.Instance.InsertTable(cmd, "OrderZhuoTaiDish", insertSql.ToArray());
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLog("QianTai SetKaiTaiAutoConsume():\r\n" + ex.ToString());
                // Returning false rather than rethrowing lets the outer overload roll back through
                // its normal path.
                return false;
            }
        }
        /// <summary>
        /// 退菜
        /// </summary>
        /// <param name="orderZTDishID">桌台明细ID</param>
        /// <param name="tuicaiNum">退菜数量</param>
        /// <param name="reason">退菜原因</param>
        /// <param name="opID">操作人ID</param>
        /// <returns></returns>
        public static ResponsedResult TuiDan(string orderZTDishID, decimal tuicaiNum, string reason, string opID)
        {
            var responsedResult = new ResponsedResult();

            Dictionary<string, object> dmap = null;
            // Joins BaseDish to learn whether the item is a commodity, which decides which right
            // is checked below.
            var orderZhuoTaiDishStr = "SELECT OrderZhuoTaiDish.*,BaseDish.IsCommodity FROM OrderZhuoTaiDish with(nolock) INNER JOIN BaseDish with(nolock) ON OrderZhuoTaiDish.DishID = BaseDish.UID WHERE OrderZhuoTaiDish.UID ='" + (orderZTDishID ?? "").Replace("'", "''") + "'";
            var orderZhuoTaiDishTable = DataManager.Instance.ExecuteQueryReturnTable(orderZhuoTaiDishStr, null);
            if (orderZhuoTaiDishTable.Rows.Count > 0)
            {
                dmap = Com.Dalvedex.Common.EntityTool.ToDictionary(orderZhuoTaiDishTable.Rows[0]);
            }
            if (dmap == null)
            {
                responsedResult.ErrorInfo = "未找到指定菜品";
                return responsedResult;
            }

            // Commodities need the ERX_ZSP_THEDAN right and ordinary dishes need ERX_ZC_TUIDAN;
            // both are checked against the operator id passed in, not the logged-in user.
            var right = CommonTool.ConvertToBool(dmap["IsCommodity"]) ? E_SYSTEM_RIGHT.ERX_ZSP_THEDAN : E_SYSTEM_RIGHT.ERX_ZC_TUIDAN;
            // A current store id of 0 is treated as having no right at all.
            if (UserManager.CurrentStoreID == 0 || !BaseDataHandler.Instance.HasRight(opID, right))
            {
                responsedResult.ErrorInfo = "您没有【" + right.ToString() + "】权限";
                return responsedResult;
            }


            var orderZhuoTaiDish = EntityTool.ToEntity<OrderZhuoTaiDish>(dmap);
            // Loads the order's table row together with the order's pay-queue flag so the return
            // can be refused once billing has started.
            var str = "SELECT OrderZhuoTai.*,OrderInfo.LianTaiMark,OrderInfo.IsEnterPayQueue FROM OrderZhuoTai INNER JOIN OrderInfo ON OrderZhuoTai.OrderID = OrderInfo.UID WHERE OrderZhuoTai.UID = '" + (orderZhuoTaiDish.OrderZhuoTaiID ?? "").Replace("'", "''") + "'";
            var dbTable = DataManager.Instance.ExecuteQueryReturnTable(str, null);
            if (dbTable.Rows.Count <= 0)
            {
                responsedResult.ErrorInfo = "未找到可退菜的桌台";
                return responsedResult;
            }

            var zyTPDish = Com.Dalvedex.Common.EntityTool.ToDictionary(dbTable.Rows[0]);
            // An order that has entered the pay queue is sealed and no dish may be returned from
            // it.
            if (CommonTool.ConvertToBool(zyTPDish["IsEnterPayQueue"]))
            {
                responsedResult.ErrorInfo = "桌台【" + zyTPDish["ZhuoTaiName"] + "】已封账";
                return responsedResult;
            }
            var zhuoTaiEntity = GetBaseZhuoTai(zyTPDish["ZhuoTaiID"].ToString());
            // When the base table cannot be found, the lock check is skipped and the return goes
            // ahead.
            if (!object.Equals(zhuoTaiEntity, null) && IsLockedZhuoTai(zhuoTaiEntity.UID))
            {
                responsedResult.ErrorInfo = "桌台【" + zhuoTaiEntity.ZTName + "】已被锁定";
                return responsedResult;
            }

            // All checks passed; the quantity check and the actual database work happen in
            // TuiCaiOperation, whose message becomes the error text.
            var thandleResult = TuiCaiOperation(orderZhuoTaiDish, tuicaiNum, reason, opID);
            if (thandleResult.CompleteSuccess)
            {
                responsedResult.Result = true;
            }
            else
            {
                responsedResult.ErrorInfo = thandleResult.Message;
            }

            return responsedResult;
        }

        public static HandleResult TuiCaiOperation(OrderZhuoTaiDish orderZhuoTaiDish, decimal tuicaiNum, string reason, string opID, bool isReturnGuQing = false)
        {
            var handleResult = new HandleResult();
            // Returning more than the current quantity is refused before anything is changed, e.g.
            // DishNum 2 with tuicaiNum 3.
            if (orderZhuoTaiDish.DishNum < tuicaiNum)
            {
                handleResult.Message = "退菜数量不足";
                return handleResult;
            }

            // The row used afterwards for notices and sold-out handling; the package branch
            // replaces it with the new returned-dish row.
            var lastOrderZhuoTaiDish = orderZhuoTaiDish;
            var uiSql = new List<string>();

            // Ordinary dishes, and packages returned in full with no gifted portions, are reduced
            // in place. A partial package return, or one with gifts, splits off a separate
            // returned row instead.
            if (!orderZhuoTaiDish.IsPackage || (orderZhuoTaiDish.DishNum == tuicaiNum && orderZhuoTaiDish.DishZengSongNum == 0))
            {
                // Worked example: 3 portions at 20 with 1 returned leaves DishNum 2, DishTuiCaiNum
                // +1, and total 40 plus method and side-dish money.
                orderZhuoTaiDish.DishNum = Formatter.GetMoneyFormatter(orderZhuoTaiDish.DishNum - tuicaiNum);
                orderZhuoTaiDish.DishTuiCaiNum = Formatter.GetFormattedNum(orderZhuoTaiDish.DishTuiCaiNum + tuicaiNum, 3);
                var zuofaIDs = orderZhuoTaiDish.ZuoFaIDs.Trim();

                var orderZhuoTaiDishZuoFaMoney = CalPriceBaseZuoFa(orderZhuoTaiDish, zuofaIDs);
                orderZhuoTaiDish.DishZuoFaMoney = orderZhuoTaiDishZuoFaMoney;

                orderZhuoTaiDish.DishTotalMoney = Formatter.GetMoneyFormatter(orderZhuoTaiDish.DishPrice * orderZhuoTaiDish.DishNum + orderZhuoTaiDish.DishZuoFaMoney + GetPeiCaiMoney(orderZhuoTaiDish));
                // Discount is cleared and paid is reset to the new total; CalTeJiaDishObj is then
                // applied to the row before it is saved.
                orderZhuoTaiDish.DishZheKouMoney = 0;
                orderZhuoTaiDish.DishPaidMoney = orderZhuoTaiDish.DishTotalMoney;
                CalTeJiaDishObj(orderZhuoTaiDish);
                // A row returned down to zero needs no weighing, so it is marked confirmed.
                if (orderZhuoTaiDish.DishNum == 0)
                {
                    orderZhuoTaiDish.DishNumOK = true;
                }
                orderZhuoTaiDish.UpdateTime = DateTime.Now;
                orderZhuoTaiDish.UpdateUser = UserManager.CurrentUserID;
                // The entity is changed in memory before the transaction; these values stay on the
                // passed object even if the commit below fails.
                uiSql.Add(orderZhuoTaiDish.UpdateSql);

                // Each return also writes an OrderTuiCaiDish record holding reason, price,
                // returned quantity and operator; the reason and operator have quotes doubled.
                uiSql.Add(string.Format("INSERT INTO OrderTuiCaiDish(UID,OrderID,StoreID,OrderZhuoTaiID,OrderZhuoTaiDishID,IsPackage,PackageDishDetailID,TuiCaiDesc,DishPrice,DishNum,TZSNum,AddTime,AddUser)" +
                    "VALUES('{0}','{1}',{2},'{3}','{4}',{5},'{6}','{7}',{8},{9},{10},'{11}','{12}')", CommonTool.GetGuid(), orderZhuoTaiDish.OrderID, orderZhuoTaiDish.StoreID, orderZhuoTaiDish.OrderZhuoTaiID, orderZhuoTaiDish.UID
                    , orderZhuoTaiDish.IsPackage ? "1" : "0", "", (reason ?? "").Replace("'", "''"), orderZhuoTaiDish.DishPrice, tuicaiNum, orderZhuoTaiDish.DishTZS, DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), (opID ?? "").Replace("'", "''")));

                // Once an ordinary row reaches zero with no gifts, child rows with this row as
                // ParentID and Memo3 = '1' are zeroed in the same batch and marked as fully
                // returned.
                if (!orderZhuoTaiDish.IsPackage && orderZhuoTaiDish.DishNum == 0 && orderZhuoTaiDish.DishZengSongNum == 0)
                {
                    uiSql.Add($"UPDATE OrderZhuoTaiDish SET DishNum = 0,DishTuiCaiNum = DishNum,DishZuoFaMoney=0,DishTotalMoney=0,DishZheKouMoney=0,DishPaidMoney=0,FenTanDishPaidMoney=0,DishNumOK=1,UpdateTime = '{DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")}',UpdateUser = '{(opID ?? "").Replace("'", "''")}' WHERE ParentID = '{(orderZhuoTaiDish.UID ?? "").Replace("'", "''")}' AND IFNULL(Memo3,'0') = '1'");//套菜内卖品也全部退菜没数量了
                }
            }
            else
            {
                // Package split: the original row only loses quantity; its DishTuiCaiNum is not
                // raised, because the returned part moves to the new row.
                orderZhuoTaiDish.DishNum = Formatter.GetMoneyFormatter(orderZhuoTaiDish.DishNum - tuicaiNum);
                var zuofaIDs = orderZhuoTaiDish.ZuoFaIDs.Trim();

                var orderZhuoTaiDishZuoFaMoney = CalPriceBaseZuoFa(orderZhuoTaiDish, zuofaIDs);
                orderZhuoTaiDish.DishZuoFaMoney = orderZhuoTaiDishZuoFaMoney;

                orderZhuoTaiDish.DishTotalMoney = Formatter.GetMoneyFormatter(orderZhuoTaiDish.DishPrice * orderZhuoTaiDish.DishNum + orderZhuoTaiDish.DishZuoFaMoney + GetPeiCaiMoney(orderZhuoTaiDish));
                orderZhuoTaiDish.DishZheKouMoney = 0;
                orderZhuoTaiDish.DishPaidMoney = orderZhuoTaiDish.DishTotalMoney;
                CalTeJiaDishObj(orderZhuoTaiDish);
                if (orderZhuoTaiDish.DishNum == 0)
                {
                    orderZhuoTaiDish.DishNumOK = true;
                }
                orderZhuoTaiDish.UpdateTime = DateTime.Now;
                orderZhuoTaiDish.UpdateUser = UserManager.CurrentUserID;
                uiSql.Add(orderZhuoTaiDish.UpdateSql);

                // The clone is taken after the recalculation above, so it inherits the current
                // price, names and package settings.
                var orderZhuoTaiDish2 = orderZhuoTaiDish.Clone<OrderZhuoTaiDish>();

                orderZhuoTaiDish2.UID = CommonTool.GetGuid();
                // The new row carries only the returned quantity and no money, so it does not
                // change the order total.
                orderZhuoTaiDish2.DishNum = 0;
                orderZhuoTaiDish2.DishZengSongNum = 0;
                orderZhuoTaiDish2.DishTuiCaiNum = tuicaiNum;
                orderZhuoTaiDish2.DishZuoFaMoney = 0;
                orderZhuoTaiDish2.DishTotalMoney = 0;
                orderZhuoTaiDish2.DishPaidMoney = 0;
                orderZhuoTaiDish2.AddTime = DateTime.Now;
                orderZhuoTaiDish2.AddUser = UserManager.CurrentUserID;
                orderZhuoTaiDish2.UpdateTime = DateTime.Now;
                orderZhuoTaiDish2.UpdateUser = UserManager.CurrentUserID;
                lastOrderZhuoTaiDish = orderZhuoTaiDish2;
                uiSql.Add(orderZhuoTaiDish2.InsertSql);

                // The package's detail rows are copied to point at the new row, so notices and
                // reports can list the package contents of the returned part.
                var pds1 = GetOrderPackageDishDetailList(orderZhuoTaiDish.UID, true);
                foreach (var pd in pds1)
                {
                    OrderPackageDishDetail pd1 = pd.Clone<OrderPackageDishDetail>();
                    pd1.UID = CommonTool.GetGuid();
                    pd1.OrderZhuoTaiDishID = orderZhuoTaiDish2.UID;
                    uiSql.Add(pd1.InsertSql);
                }

                // In this branch the return record points at the new row's UID, not the
                // original's.
                uiSql.Add(string.Format("INSERT INTO OrderTuiCaiDish(UID,OrderID,StoreID,OrderZhuoTaiID,OrderZhuoTaiDishID,IsPackage,PackageDishDetailID,TuiCaiDesc,DishPrice,DishNum,TZSNum,AddTime,AddUser)" +
                    "VALUES('{0}','{1}',{2},'{3}','{4}',{5},'{6}','{7}',{8},{9},{10},'{11}','{12}')", CommonTool.GetGuid(), orderZhuoTaiDish2.OrderID, orderZhuoTaiDish2.StoreID, orderZhuoTaiDish2.OrderZhuoTaiID, orderZhuoTaiDish2.UID
                    , orderZhuoTaiDish2.IsPackage ? "1" : "0", "", (reason ?? "").Replace("'", "''"), orderZhuoTaiDish2.DishPrice, tuicaiNum, orderZhuoTaiDish2.DishTZS, DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), (opID ?? "").Replace("'", "''")));
            }

            lock (DataManager.GetLockedTransObject())
            {
                var conn = DataManager.Instance.GetConnection();
                var tran = DataManager.Instance.BeginTrans(conn);
                var cmd = conn.CreateCommand();
                cmd.Transaction = tran;
                try
                {
                    // Batch first, then the order totals are recalculated on the same command;
                    // with && CalculateOrder runs only after a successful batch, and both must
                    // succeed to commit.
                    if (DataManager.Instance.ExecuteBatch(cmd, uiSql) && CalculateOrder(cmd, orderZhuoTaiDish.OrderID, false))
                    {
                        tran.Commit();
                        handleResult.CompleteSuccess = true;
                    }
                    else
                    {
                        tran.Rollback();
                        handleResult.Message = "数据库操作失败";
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLog("QianTai tuiDan():\r\n" + ex.ToString());
                    tran.Rollback();
                    // The exception text is passed back to the caller, and TuiDan shows it as the
                    // error.
                    handleResult.Message = ex.Message;
                }
                finally
                {
                    DataManager.Instance.CloseConnection(conn);
                }
            }
            // Notices, sold-out handling and change events run only after a commit, so a rollback
            // leaves nothing printed.
            if (handleResult.CompleteSuccess)
            {
                OnOrderChanged(lastOrderZhuoTaiDish.OrderID, false);
                // The exact reason "沽清" also puts the dish on the sold-out list.
                if (string.Equals(reason, "沽清"))
                {
                    GuQing.Instance.AddToGuQing(lastOrderZhuoTaiDish);
                }
                var opUser = GetGroupUser(opID);
                if (object.Equals(opUser, null))
                {
                    // If the operator id matches no group user, the logged-in user is named on the
                    // notice.
                    opUser = UserManager.CurrentUser;
                }
                var method = new PrintMethod();
                // One combined notice is printed for ordinary dishes, or for packages when
                // per-item notices are turned off by config; otherwise each package item gets its
                // own notice.
                if ((!lastOrderZhuoTaiDish.IsPackage) || Settings.GetSystemConfig("IsPrintTuiCaiNoticeForPackageDetail", "0") == "0")
                {
                    var zuofaAndKouweiNames = "";
                    if (!string.IsNullOrWhiteSpace(lastOrderZhuoTaiDish.ZuoFaNames))
                    {
                        zuofaAndKouweiNames += ("," + lastOrderZhuoTaiDish.ZuoFaNames);
                    }
                    if (!string.IsNullOrWhiteSpace(lastOrderZhuoTaiDish.KouWeiNames))
                    {
                        zuofaAndKouweiNames += ("," + lastOrderZhuoTaiDish.KouWeiNames);
                    }
                    if (zuofaAndKouweiNames != "")
                    {
                        // Both name lists keep a leading comma, e.g. method "红烧" and taste "微辣"
                        // give "(,红烧,微辣)".
                        zuofaAndKouweiNames = "(" + zuofaAndKouweiNames + ")";
                    }
                    // Notice text looks like "(退)鱼(,红烧)-1份 原因"; the local setting autoprintqttc
                    // equal to "1" is passed as the front-desk print flag.
                    method.GenerateTongZhiDan(lastOrderZhuoTaiDish.OrderZhuoTaiID, "退菜通知单", $"(退){lastOrderZhuoTaiDish.DishName}{zuofaAndKouweiNames}-{tuicaiNum}{lastOrderZhuoTaiDish.UnitName} {reason}", (Dictionary<string, object>)lastOrderZhuoTaiDish.ToDictionary(), Settings.GetLocalSetting<string>("autoprintqttc", "").Equals("1"), opUser.TrueName);
                }
                else
                {
                    GenerateTuiCaiTongZhiDanForPackageDetail(method, lastOrderZhuoTaiDish.OrderZhuoTaiID, lastOrderZhuoTaiDish, Settings.GetLocalSetting<string>("autoprintqttc", "").Equals("1"), reason, tuicaiNum, opUser);
                }
                // Prints the notices collected in this PrintMethod.
                method.PrintIt();
                if (isReturnGuQing)
                {
                    // Only on request, the returned quantity is handed back to the sold-out stock
                    // handling after printing.
                    GuQing.Instance.ReturnGuQing(lastOrderZhuoTaiDish, tuicaiNum);
                }
            }

            return handleResult;
        }

        public static void GenerateTuiCaiTongZhiDanForPackageDetail(PrintMethod method, string orderZhuoTaiID, OrderZhuoTaiDish orderZhuoTaiDish, bool isPrintToQianTai, string tuiCaiReason, decimal tuiCaiNum, SysGroupUser opUser)
        {
            if (!orderZhuoTaiDish.IsPackage)
            {
                // Only package rows have detail items to list.
                return;
            }

            // Runs after the commit, so for a split package it reads the detail rows that were
            // copied to the new row.
            var pds1 = GetOrderPackageDishDetailList(orderZhuoTaiDish.UID, true);

            foreach (var pd in pds1)
            {
                // Items with no remaining or gifted quantity, after rounding to three decimals,
                // are left off the notice.
                if (Formatter.GetFormattedNum(pd.DishNum + pd.DishZengSongNum, 3) <= 0)
                {
                    continue;
                }

                var zuofaAndKouweiNames = "";
                if (!string.IsNullOrWhiteSpace(pd.ZuoFaNames))
                {
                    zuofaAndKouweiNames += ("," + pd.ZuoFaNames);
                }
                if (!string.IsNullOrWhiteSpace(pd.KouWeiNames))
                {
                    zuofaAndKouweiNames += ("," + pd.KouWeiNames);
                }
                if (zuofaAndKouweiNames != "")
                {
                    zuofaAndKouweiNames = "(" + zuofaAndKouweiNames + ")";
                }
                // Printed quantity is the per-package quantity times packages returned, e.g. 2 per
                // package with 3 returned gives 6; the print flag is read again from the local
                // setting here.
                method.GenerateTongZhiDan(orderZhuoTaiID, "退菜通知单", $"(退)(套){ pd.DishName}{zuofaAndKouweiNames}-{Formatter.GetFormattedNum((pd.DishNum + pd.DishZengSongNum) * tuiCaiNum, 3)}{pd.UnitName} {tuiCaiReason}", (Dictionary<string, object>)pd.ToDictionary(), Settings.GetLocalSetting<string>("autoprintqttc", "").Equals("1"), opUser.TrueName);
            }
        }
    }
}
