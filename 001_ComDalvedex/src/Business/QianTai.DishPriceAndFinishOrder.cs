/*
 * Builds insert statements for automatic and package dish rows, chooses a dish price between the
 * promotional price and the desk-based price, and settles an order by moving its rows into the
 * His* tables. GetKaiTaiAutoConsumeSql and both GetInsertPackageDishDetailSql overloads only
 * return SQL strings, and their callers execute them. FinishOrderAndContinuation takes a shared
 * lock, opens a transaction and calls FinishOrder with a command bound to it. It commits and then
 * runs HandleAfterFinishOrder when that call returns true, and rolls back otherwise. FinishOrder
 * collects every statement, including the package redistribution from GetTaoCanFenTanSql and
 * FenTanTaoCanFeiShiShou, and runs them in one ExecuteBatch on that same command.
 */
namespace Com.Dalvedex.Business
{
	using System.Collections.Generic;
	using System.Linq;
	using System;
	using Com.Dalvedex.Common;
	using Com.Dalvedex.Data;
	using System.Data;
	using System.Data.SqlClient;

	/// <summary>
	/// 前台，方便签字点餐、厨房推荐菜、套餐、自动消费等
	/// </summary>
	public partial class QianTai
	{
        /// <summary>
        /// 开台自动消费，自动生成的SQL语句
        /// </summary>
        public static List<string> GetKaiTaiAutoConsumeSql(OrderZhuoTai orderZhuoTai,SysGroupUser currentUser,string xiaoFeiLeiXingUID)
        {
            // One insert statement is added per detail whose dish resolves. Details whose
            // GetBaseDish lookup returns null are skipped without notice, so the list can be
            // shorter than the details or empty.
            List<string> sqls = new List<string>();
            // The time is taken once so that every generated row shares the same AddTime,
            // UpdateTime, ShangCaiShiJian and SongDanTime.
            DateTime nowTime = DateTime.Now;

            List<BaseXiaoFeiLeiXingDetail> xiaoFeiLeiXingDetails = BaseDataHandler.Instance.GetXiaoFeiLeiXingDetailExtra(xiaoFeiLeiXingUID);

            // The index grows only when a row is actually built, so DishDisplayOrder stays
            // contiguous (1, 2, 3…) even when some details are skipped.
            int index = 1;
            foreach (var xiaoFeiLeiXingDetail in xiaoFeiLeiXingDetails)
            {
                string dishID = xiaoFeiLeiXingDetail.DishID;
                BaseDish baseDish = BaseDataHandler.Instance.GetBaseDish(dishID);

                if (!object.Equals(null, baseDish))
                {
                    OrderZhuoTaiDish zhuoTaiDish = new OrderZhuoTaiDish();
                    #region 赋值
                    zhuoTaiDish.UID = CommonTool.GetGuid();
                    zhuoTaiDish.StoreID = currentUser.StoreID;
                    zhuoTaiDish.OrderID = orderZhuoTai.OrderID;
                    zhuoTaiDish.OrderZhuoTaiID = orderZhuoTai.UID;
                    zhuoTaiDish.DishID = baseDish.UID;
                    zhuoTaiDish.DishName = baseDish.DishName;
                    zhuoTaiDish.DishTypeID = baseDish.TypeID;
                    zhuoTaiDish.DishTypeName = baseDish.TypeName;
                    zhuoTaiDish.UnitID = baseDish.UnitID;
                    zhuoTaiDish.UnitName = baseDish.UnitName;

                    // When the detail's Type is 2, the quantity follows the table's ZTPeopleNum,
                    // so 4 people gives DishNum 4. Any other Type uses the detail's fixed Number.
                    if (xiaoFeiLeiXingDetail.Type == 2)
                    {
                        zhuoTaiDish.DishNum = decimal.Parse(orderZhuoTai.ZTPeopleNum.ToString());
                    }
                    else { zhuoTaiDish.DishNum = (decimal)xiaoFeiLeiXingDetail.Number; }
                    
                    zhuoTaiDish.DishTuiCaiNum = decimal.Zero;
                    zhuoTaiDish.DishZengSongNum = decimal.Zero;
                    // DishNumOK is the inverse of the dish's ChangeWeight flag.
                    zhuoTaiDish.DishNumOK = !baseDish.ChangeWeight;
                    zhuoTaiDish.DishTZS = decimal.Zero;

                    // OriginPrice always holds the desk-based price, whatever promotion applies,
                    // so the branch below can compare it with the promotional price.
                    zhuoTaiDish.OriginPrice = GetTMLCDishPriceBaseDesk(orderZhuoTai.ZhuoTaiID, baseDish.UID);

                    bool isTeJia;
                    string cuXiaoDishPlanID;
                    // The returned price is either the current promotion price (isTeJia true) or
                    // the same desk-based price already stored in OriginPrice.
                    decimal price = GetDishPrice(orderZhuoTai.ZhuoTaiID, baseDish.UID, out isTeJia, out cuXiaoDishPlanID);

                    zhuoTaiDish.DishZheKouMoney = decimal.Zero;

                    // This branch runs only when a promotion applies and IsUseShiTeJiaNewMode is
                    // "1". The list price stays in DishPrice, the promotional price goes to
                    // DishVIPPrice, and the gap times the quantity becomes the discount. For
                    // example, origin 30, promotion 25 and DishNum 2 give DishZheKouMoney 10,
                    // DishTotalMoney 60 and DishPaidMoney 50.
                    if (isTeJia && object.Equals(Settings.GetSystemConfig("IsUseShiTeJiaNewMode", "0"), "1"))
                    {
                        zhuoTaiDish.DishPrice = zhuoTaiDish.OriginPrice;
                        zhuoTaiDish.DishVIPPrice = price;


                        zhuoTaiDish.DishZheKouMoney = Formatter.GetMoneyFormatter((zhuoTaiDish.DishPrice - price) * zhuoTaiDish.DishNum);
                    }
                    else
                    {
                        // Without the new mode, the chosen price becomes both DishPrice and
                        // DishVIPPrice and the discount stays zero, so paid money equals total
                        // money.
                        zhuoTaiDish.DishPrice = price;
                        zhuoTaiDish.DishVIPPrice = zhuoTaiDish.DishPrice;
                    }


                    // The promotion plan id is kept only when the promotional price was used, and
                    // is empty otherwise.
                    zhuoTaiDish.ShiTeJiaParam = isTeJia ? cuXiaoDishPlanID : "";
                    zhuoTaiDish.IsTeJia = isTeJia;
                    zhuoTaiDish.DishWebPrice = baseDish.WebPrice;
                    zhuoTaiDish.DishZuoFaMoney = decimal.Zero;
                    // DishZuoFaMoney was just set to zero, so the total reduces to DishPrice ×
                    // DishNum, rounded by GetMoneyFormatter.
                    zhuoTaiDish.DishTotalMoney = Formatter.GetMoneyFormatter(zhuoTaiDish.DishPrice * zhuoTaiDish.DishNum + zhuoTaiDish.DishZuoFaMoney);

                    zhuoTaiDish.DishPaidMoney = Formatter.GetMoneyFormatter(zhuoTaiDish.DishTotalMoney - zhuoTaiDish.DishZheKouMoney);

                    zhuoTaiDish.DishCostMoney = baseDish.CostMoney;
                    zhuoTaiDish.DishTiChengMoney = baseDish.TiChengPrice;
                    zhuoTaiDish.DishStatusDesc = "";
                    zhuoTaiDish.DishStatusID = 0;
                    zhuoTaiDish.WaiterID = currentUser.UID;
                    zhuoTaiDish.WaiterName = currentUser.TrueName;
                    zhuoTaiDish.IsPackage = baseDish.IsPackage;
                    zhuoTaiDish.BatchID = 1;
                    zhuoTaiDish.DishDisplayOrder = index++;
                    zhuoTaiDish.ShangCaiShiJian = nowTime;
                    zhuoTaiDish.IsHuaCai = false;
                    
                    string code;
                    string resultinfo;
                    // When GenerateHuaCaiNum returns false, the row gets "0000" instead of
                    // failing, so several rows can share that value.
                    zhuoTaiDish.HuaCaiNum = GenerateHuaCaiNum(out code, out resultinfo) ? code : "0000";

                    zhuoTaiDish.IsTemp = baseDish.IsTemp;
                    zhuoTaiDish.ZuoFaIDs = "";
                    zhuoTaiDish.ZuoFaNames = "";
                    zhuoTaiDish.KouWeiIDS = "";
                    zhuoTaiDish.KouWeiNames = "";
                    // Memo1 holds the integer value of the source enum. The OrderZhuoTaiDish
                    // overload of GetInsertPackageDishDetailSql parses it back from there.
                    zhuoTaiDish.Memo1 = ((int)E_ORDER_DISH_SOURCE.autoConsume).ToString();
                    zhuoTaiDish.Memo2 = (baseDish.ChangeZuofa ? "1" : "0").ToString();
                    zhuoTaiDish.Memo3 = "";
                    zhuoTaiDish.Memo4 = "";
                    zhuoTaiDish.AddUser = currentUser.UID;
                    zhuoTaiDish.AddTime = nowTime;
                    zhuoTaiDish.UpdateUser = currentUser.UID;
                    zhuoTaiDish.UpdateTime = nowTime;
                    zhuoTaiDish.SongDanUserName = currentUser.TrueName;
                    zhuoTaiDish.SongDanTime = nowTime;
                    #endregion

                    // Nothing is written here; the caller runs the collected statements.
                    sqls.Add(zhuoTaiDish.InsertSql);
                }
            }


            return sqls;
        }

        /// <summary>
        /// Returns true and fills teJia only when the IsUseShiTeJia config is "1" and
        /// GetCurrentCuXiaoDish returns a detail. Otherwise teJia stays 0. cuXiaoFangAnID is ""
        /// when the config is off, and keeps whatever the lookup assigned when that lookup was
        /// made.
        /// </summary>
        public static bool GetDishPriceForTeJia(string dishID,out decimal teJia,out string cuXiaoFangAnID) {
            bool result = false;

            // Both out parameters are given values before any branch, because C# requires them to
            // be assigned on every return path.
            teJia = default(decimal);
            cuXiaoFangAnID = "";
            bool isUseTeJia = Settings.GetSystemConfig("IsUseShiTeJia", "0").Equals("1");

            //启用了时价
            result = false;
            if (isUseTeJia)
            {
                BaseDishCuXiaoDetail cuXiaoDetail = BaseDataHandler.Instance.GetCurrentCuXiaoDish(dishID, out cuXiaoFangAnID);
                if (!object.Equals(null, cuXiaoDetail))
                {
                    teJia = cuXiaoDetail.Price;
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// 获取菜品的价格（决定启用时价还是普通价）
        /// </summary>
        public static decimal GetDishPrice(string deskID, string dishID, out bool isTeJia, out string cuXiaoFangAnID)
        {
            decimal price;
            // GetDishPriceForTeJia decides whether the promotional price wins. deskID plays no
            // part in that check.
            isTeJia = GetDishPriceForTeJia(dishID, out price, out cuXiaoFangAnID);

            if (isTeJia)
            {
                return price;
            }

            // When there is no promotion, the result is the same desk-based price that callers
            // also store as OriginPrice.
            return GetTMLCDishPriceBaseDesk(deskID, dishID);
        }

        /// <summary>
        /// Compares the runmode config string with the integer values of five RunMode members. A
        /// missing config falls back to "0" and matches only if one of those members has the value
        /// 0.
        /// </summary>
        public static bool IsDinnerRunMode()
        {
            string runMode = Settings.GetSystemConfig("runmode", "0");
            return object.Equals(runMode, ((int)RunMode.dinner).ToString()) || object.Equals(runMode, ((int)RunMode.haiDian).ToString()) ||
                object.Equals(runMode, ((int)RunMode.wangShi).ToString()) || object.Equals(runMode, ((int)RunMode.tongMingLou).ToString()) ||
                object.Equals(runMode, ((int)RunMode.sanDianYinShi).ToString());
        }

        /// <summary>
        /// 获取插入套餐子菜的Insert语句集合
        /// </summary>
        public static List<string> GetInsertPackageDishDetailSql(string orderID, string orderZhuoTaiDishID, string orderZhuoTaiID, string dishID, string dishStatusDesc, E_ORDER_DISH_SOURCE source)
        {
            // Builds one OrderPackageDishDetail insert per sub-dish of package dishID. An unknown
            // package or one without sub-dishes returns an empty list before any row is built.
            List<string> sqlList = new List<string>();
            List<BasePackageDish> packageDishes = BaseDataHandler.Instance.GetBasePackageDishExtra(dishID);
            if (packageDishes.Count <= 0)
                return sqlList;

            DateTime serverTime = DateTime.Now;

            int i = 0;
            foreach (BasePackageDish packageDish in packageDishes)
            {
                BaseDish baseDish = BaseDataHandler.Instance.GetBaseDish(packageDish.DishID);
                if (!object.Equals(null, baseDish))
                {
                    // The counter advances only for sub-dishes whose base dish resolves, so
                    // DishDisplayOrder stays contiguous.
                    i++;
                    OrderPackageDishDetail newPackageDish = new OrderPackageDishDetail();
                    newPackageDish.UID = CommonTool.GetGuid();
                    newPackageDish.OrderID = orderID;
                    // Unlike the automatic path, store, waiter and user fields come from
                    // UserManager's current user rather than from parameters.
                    newPackageDish.StoreID = UserManager.CurrentStoreID;
                    newPackageDish.OrderZhuoTaiDishID = orderZhuoTaiDishID;
                    newPackageDish.OrderZhuoTaiID = orderZhuoTaiID;
                    newPackageDish.PackageID = dishID;
                    newPackageDish.DishID = packageDish.DishID;
                    newPackageDish.DishName = packageDish.DishName;
                    newPackageDish.DishTypeID = baseDish.TypeID;
                    newPackageDish.DishTypeName = baseDish.TypeName;
                    newPackageDish.UnitID = packageDish.UnitID;
                    newPackageDish.UnitName = packageDish.UnitName;
                    // The quantity is taken directly from the package definition's DishNumber.
                    newPackageDish.DishNum = packageDish.DishNumber;

                    newPackageDish.IsSelect = packageDish.IfSelect;

                    newPackageDish.DishTuiCaiNum = decimal.Zero;
                    newPackageDish.DishZengSongNum = decimal.Zero;
                    newPackageDish.DishNumOK = !baseDish.ChangeWeight;
                    newPackageDish.DishTZS = packageDish.DishTZS;

                    // Sub-dish prices start at the base sale and member prices rather than a share
                    // of the package price. GetTaoCanFenTanSql later rescales the amounts at
                    // settlement.
                    newPackageDish.DishPrice = baseDish.SalePrice;
                    newPackageDish.DishVIPPrice = baseDish.MemberPrice;
                    newPackageDish.DishWebPrice = baseDish.WebPrice;
                    // Total is price × quantity, rounded and then passed through GetMoneyBaseUnit
                    // with the unit name. Paid equals that total, and the discount is zero when
                    // the row is inserted.
                    newPackageDish.DishTotalMoney = GetMoneyBaseUnit(Formatter.GetMoneyFormatter(newPackageDish.DishPrice * newPackageDish.DishNum), packageDish.UnitName);
                    newPackageDish.DishZheKouMoney = decimal.Zero;
                    newPackageDish.DishPaidMoney = newPackageDish.DishTotalMoney;
                    newPackageDish.DishCostMoney = baseDish.CostMoney;
                    newPackageDish.DishTiChengMoney = baseDish.TiChengPrice;
                    newPackageDish.DishStatusDesc = dishStatusDesc;
                    newPackageDish.DishStatusID = 0;
                    newPackageDish.WaiterID = UserManager.CurrentUserID;
                    newPackageDish.WaiterName = UserManager.CurrentUserName;
                    newPackageDish.DishDisplayOrder = i;
                    newPackageDish.ShangCaiShiJian = serverTime;
                    newPackageDish.IfHuaCai = false;

                    string code;
                    string resultinfo;
                    newPackageDish.HuaCaiNum = GenerateHuaCaiNum(out code, out resultinfo) ? code : "0000";

                    newPackageDish.IsTemp = baseDish.IsTemp;
                    // A ZuoFaID of "0" and a ZuoFaName of "无" are both stored as empty strings.
                    newPackageDish.ZuoFaIDs = packageDish.ZuoFaID.Equals("0") ? "" : packageDish.ZuoFaID;
                    newPackageDish.ZuoFaNames = packageDish.ZuoFaName.Equals("无") ? "" : packageDish.ZuoFaName;
                    newPackageDish.KouWeiIDS = "";
                    newPackageDish.KouWeiNames = "";
                    newPackageDish.Memo1 = ((int)source).ToString();
                    newPackageDish.Memo2 = (baseDish.ChangeZuofa ? "1" : "0").ToString();
                    // Memo5 keeps the UID of the package definition row this sub-dish came from.
                    newPackageDish.Memo5 = packageDish.UID;// 记录
                    newPackageDish.AddUser = UserManager.CurrentUserID;
                    newPackageDish.AddTime = serverTime;
                    newPackageDish.UpdateUser = UserManager.CurrentUserID;
                    newPackageDish.UpdateTime = serverTime;
                    newPackageDish.SongDanUserName = UserManager.CurrentUserName;
                    newPackageDish.SongDanTime = serverTime;
                    newPackageDish.ParentID = "";
                    newPackageDish.Spec = baseDish.SpecsName;

                    sqlList.Add(newPackageDish.InsertSql);
                }
            }

            return sqlList;
        }

        /// <summary>
        /// 根据桌台菜品获取插入套餐子菜的Insert语句集合
        /// </summary>
        public static List<string> GetInsertPackageDishDetailSql(OrderZhuoTaiDish orderZhuoTaiDish)
        {
            // Rebuilds the package sub-dish inserts for an existing table dish and recovers the
            // order source from its Memo1.
            int packageDishSource;
            // A non-numeric Memo1 becomes 0.
            if (!Int32.TryParse(orderZhuoTaiDish.Memo1, out packageDishSource))
                packageDishSource = 0;
            E_ORDER_DISH_SOURCE source = E_ORDER_DISH_SOURCE.pc;
            try
            {
                // If this conversion throws, source stays at its pc default.
                source = (E_ORDER_DISH_SOURCE)Enum.ToObject(typeof(E_ORDER_DISH_SOURCE), packageDishSource);
            }
            catch (Exception)
            {

            }
            return GetInsertPackageDishDetailSql(orderZhuoTaiDish.OrderID, orderZhuoTaiDish.UID, orderZhuoTaiDish.OrderZhuoTaiID, orderZhuoTaiDish.DishID, orderZhuoTaiDish.DishStatusDesc, source);
        }

        /// <summary>
        /// 账单结算，成功后执行结算后的处理
        /// </summary>
        public static bool FinishOrderAndContinuation(string orderid, string userID = "", bool isSyncJiFen = true)
        {
            // All callers that lock the object returned by GetLockedTransObject run one at a time
            // in this process.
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

                    // FinishOrder does both its reads and its batch write through cmd, so any
                    // false result rolls back everything it did.
                    bool result = FinishOrder(cmd, orderid, userID);
                    if (result)
                    {
                        DataManager.Instance.CommitTrans(trans);

                        // HandleAfterFinishOrder runs only after the commit and is not part of the
                        // transaction.
                        HandleAfterFinishOrder(orderid, isSyncJiFen);
                    }
                    else
                    {
                        DataManager.Instance.RollbackTrans(trans);
                    }
                    return result;
                }
                catch (Exception ex)
                {
                    // Any exception is logged, the transaction is rolled back and false is
                    // returned.
                    Log.WriteLog("QianTai finishOrder():\r\n" + ex.ToString());
                    DataManager.Instance.RollbackTrans(trans);
                    return false;
                }
                finally
                {
                    // The connection is closed on every path, including the early returns and the
                    // exception path.
                    DataManager.Instance.CloseConnection(conn);
                }
            }
        }

        /// <summary>
        /// 单据结算
        /// </summary>
        public static bool FinishOrder(IDbCommand cmd, string orderid, string userID = "")
        {
            // Checks the order, builds the full list of settlement statements and runs them in one
            // batch on cmd. It returns false on any failed check, failed batch or exception, and
            // the exception is logged.
            try
            {
                // A null order info means the order could not be read, and settlement stops before
                // anything is built.
                Dictionary<string, object> orderInfo = GetOrderInfo(cmd, orderid);
                if (object.Equals(null, orderInfo))
                {
                    return false;
                }

                // The config-gated BAK7 check can block settlement; see
                // JudgePrepareForFinishOrder.
                if (!JudgePrepareForFinishOrder(orderInfo))
                {
                    return false;
                }

                // HandleOrderFenTan runs against cmd before any statement is built. A false result
                // stops settlement.
                if (!HandleOrderFenTan(cmd, orderInfo))
                {
                    return false;
                }

                string currentUserID = UserManager.CurrentUserID;
                string currentUserName = UserManager.CurrentUserName;

                // When a userID is given and that user exists, the settling user's ID and TrueName
                // replace the current session's values. An unknown ID keeps the session values.
                if (!string.IsNullOrWhiteSpace(userID))
                {
                    SysGroupUser user = EntityTool.GetEntity<SysGroupUser>(cmd, "UID='" + userID.Replace("'", "''") + "'");
                    if (!object.Equals(null, user))
                    {
                        currentUserID = userID;
                        currentUserName = user.TrueName;
                    }
                }

                // Single quotes are doubled because these values are concatenated into SQL string
                // literals.
                currentUserID = currentUserID?.Replace("'", "''");
                currentUserName = currentUserName?.Replace("'", "''");

                // One timestamp in ISO-like format is shared by every update in this settlement.
                string timeStr = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");

                List<string> sqlList = new List<string>();

                //处理套餐的分摊问题
                sqlList.AddRange(QianTai.GetTaoCanFenTanSql(cmd, orderid));

                // orderid is escaped only here, after GetTaoCanFenTanSql, which escapes its own
                // copy of the raw value.
                orderid = orderid?.Replace("'", "''");

                //更新订单信息
                int fanJieSuanNum = 0;
                // A missing count or a non-numeric FanJieSuanNum leaves 0, which takes the
                // first-settlement branch.
                int.TryParse(orderInfo["FanJieSuanNum"].ToString(), out fanJieSuanNum);
                if (fanJieSuanNum <= 0)
                {
                    // A first settlement needs a BanCi id: the current one, otherwise one from
                    // JudgeAndCreateBanCi. If both are blank, the method returns false before
                    // anything is written.
                    string banCiID = GetCurrentBanCiID(cmd);
                    if (string.IsNullOrWhiteSpace(banCiID))
                    {
                        banCiID = JudgeAndCreateBanCi();
                        if (string.IsNullOrWhiteSpace(banCiID))
                        {
                            return false;
                        }
                    }

                    // The first settlement marks OrderStatus 1 and records BanCiHaoID together
                    // with the settling user and time.
                    sqlList.Add("UPDATE OrderInfo SET OrderStatus=1,UpdateUser='" + currentUserID + "',UpdateTime='" + timeStr + "', BanCiHaoID='" + banCiID + "', JieSuanUserID='" + currentUserID + "', JieSuanUserName='" + currentUserName + "', JieSuanTime='" + timeStr + "' WHERE UID='" + orderid + "'");
                }
                else
                {
                    // A repeat settlement first removes UploadedData entries whose UID matches any
                    // row of this order in the listed tables. The following update then leaves
                    // BanCiHaoID unchanged.
                    string delUploadedData = "DELETE FROM UploadedData " +
                        " WHERE UID in (select UID FROM OrderInfo WHERE UID = '" + orderid + "' UNION " +
                        "select UID FROM OrderJieSuan WHERE OrderID = '" + orderid + "' UNION " +
                        "SELECT UID FROM OrderFanJieSuan WHERE OrderID = '" + orderid + "' UNION " +
                        "SELECT UID FROM OrderWaiMaiAddress WHERE OrderID = '" + orderid + "' UNION " +
                        "SELECT UID FROM OrderPackageDishDetail WHERE OrderID = '" + orderid + "' UNION " +
                        "SELECT UID FROM OrderTuiCaiDish WHERE OrderID = '" + orderid + "' UNION " +
                        "SELECT UID FROM OrderZengSongDish WHERE OrderID = '" + orderid + "' UNION " +
                        "SELECT UID FROM OrderZheKou WHERE OrderID = '" + orderid + "' UNION " +
                        "SELECT UID FROM OrderZhuoTai WHERE OrderID = '" + orderid + "' UNION " +
                        "SELECT UID FROM OrderZhuoTaiDish WHERE OrderID = '" + orderid + "')";

                    sqlList.Add(delUploadedData);

                    sqlList.Add("UPDATE OrderInfo SET OrderStatus=1,UpdateUser='" + currentUserID + "',UpdateTime='" + timeStr + "', JieSuanUserID='" + currentUserID + "', JieSuanUserName='" + currentUserName + "', JieSuanTime='" + timeStr + "' WHERE UID='" + orderid + "'");
                }

                // The linked HisPreordain row, found through the order's PreordainID, gets Status
                // 5.
                sqlList.Add("UPDATE HisPreordain SET Status = 5 WHERE UID = (SELECT PreordainID FROM OrderInfo WHERE UID = '" + orderid + "')");
                // Each order table is copied into its His counterpart with SELECT *, which needs
                // matching column layouts. The deletes further down must stay after these copies
                // in the batch.
                sqlList.Add("INSERT INTO HisOrderInfo SELECT * FROM OrderInfo WHERE UID='" + orderid + "'");
                sqlList.Add("INSERT INTO HisOrderJieSuan SELECT * FROM OrderJieSuan WHERE OrderID='" + orderid + "'");
                sqlList.Add("INSERT INTO HisOrderPackageDishDetail SELECT * FROM OrderPackageDishDetail WHERE OrderID='" + orderid + "'");
                sqlList.Add("INSERT INTO HisOrderTuiCaiDish SELECT * FROM OrderTuiCaiDish WHERE OrderID='" + orderid + "'");
                sqlList.Add("INSERT INTO HisOrderZengSongDish SELECT * FROM OrderZengSongDish WHERE OrderID='" + orderid + "'");
                sqlList.Add("INSERT INTO HisOrderZheKou SELECT * FROM OrderZheKou WHERE OrderID='" + orderid + "'");
                sqlList.Add("INSERT INTO HisOrderZhuoTai SELECT * FROM OrderZhuoTai WHERE OrderID='" + orderid + "'");
                // Only OrderZhuoTaiDish rows with DishStatusID = 1 are copied. The delete below
                // removes all of the order's rows, whatever their status.
                sqlList.Add("INSERT INTO HisOrderZhuoTaiDish SELECT * FROM OrderZhuoTaiDish WHERE OrderID='" + orderid + "' AND DishStatusID = 1");
                sqlList.Add("INSERT INTO HisOrderWaiMaiAddress SELECT * FROM OrderWaiMaiAddress WHERE OrderId='" + orderid + "'");
                sqlList.Add("INSERT INTO HisOrderShouQuanRecords SELECT * FROM OrderShouQuanRecords WHERE OrderID='" + orderid + "'");
                sqlList.Add("INSERT INTO HisOrderActivity SELECT * FROM OrderActivity WHERE OrderID='" + orderid + "'");
                sqlList.Add("DELETE FROM OrderInfo WHERE UID='" + orderid + "'");
                sqlList.Add("DELETE FROM OrderJieSuan WHERE OrderID='" + orderid + "'");
                sqlList.Add("DELETE FROM OrderPackageDishDetail WHERE OrderID='" + orderid + "'");
                sqlList.Add("DELETE FROM OrderTuiCaiDish WHERE OrderID='" + orderid + "'");
                sqlList.Add("DELETE FROM OrderZengSongDish WHERE OrderID='" + orderid + "'");
                sqlList.Add("DELETE FROM OrderZheKou WHERE OrderID='" + orderid + "'");
                sqlList.Add("DELETE FROM OrderZhuoTai WHERE OrderID='" + orderid + "'");
                sqlList.Add("DELETE FROM OrderZhuoTaiDish WHERE OrderID='" + orderid + "'");
                sqlList.Add("DELETE FROM OrderWaiMaiAddress WHERE OrderId='" + orderid + "'");
                sqlList.Add("DELETE FROM OrderShouQuanRecords WHERE OrderID='" + orderid + "'");
                sqlList.Add("DELETE FROM OrderActivity WHERE OrderID='" + orderid + "'");
                // OrderFanJieSuan is copied and cleared last, after the other tables.
                sqlList.Add("INSERT INTO HisOrderFanJieSuan SELECT * FROM OrderFanJieSuan WHERE OrderID='" + orderid + "'");
                sqlList.Add("DELETE FROM OrderFanJieSuan WHERE OrderID='" + orderid + "'");


                // This query runs immediately on cmd, before the batch, while the order's
                // OrderZhuoTai rows still exist.
                string sqlStr = "SELECT UID,ParentID,IsTemp FROM BaseZhuoTai with(nolock) WHERE UID IN (SELECT ZhuoTaiID FROM OrderZhuoTai WHERE OrderID='" + orderid + "')";
                DataTable dt = DataManager.Instance.ExecuteQuery(cmd, sqlStr, null);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];
                    // For a temporary table, the remapping update is placed at the front so it
                    // runs before the copy to HisOrderZhuoTai. History therefore records the
                    // ParentID. The BaseZhuoTai row itself is deleted at the end of the batch.
                    if ((bool)dr["IsTemp"])//临时台，删除
                    {
                        sqlList.Insert(0, "UPDATE OrderZhuoTai SET ZhuoTaiID='" + dr["ParentID"]?.ToString() + "'  WHERE OrderID='" + orderid + "' and ZhuoTaiID = '" + dr["UID"]?.ToString() + "'");
                        sqlList.Add("DELETE FROM BaseZhuoTai WHERE UID='" + dr["UID"]?.ToString() + "'");
                    }
                }
                // Table state is touched only when the order has at least one table row.
                if (dt.Rows.Count > 0)
                {
                    if (object.Equals(Settings.GetSystemConfig("IsRemainDirtyTableState", "0"), "1"))
                    {
                        // Placed at the front after the remap updates were inserted, so it runs
                        // ahead of them, and its subquery sees the order's table IDs before any
                        // remapping.
                        sqlList.Insert(0, "UPDATE SysTableState SET TableState = " + ((int)E_TableState.dirty).ToString() + " WHERE TableID IN (SELECT ZhuoTaiID FROM OrderZhuoTai WHERE OrderID = '" + orderid + "')");
                    }
                    else
                    {
                        // Appended at the end, so it runs after the order's OrderZhuoTai rows are
                        // deleted. It clears state rows for every table no longer used by any open
                        // order.
                        sqlList.Add("DELETE FROM SysTableState WHERE TableID NOT IN (SELECT ZhuoTaiID FROM OrderZhuoTai)");
                    }
                }

                // The operation log is written only when the whole batch succeeds.
                if (DataManager.Instance.ExecuteBatch(cmd, sqlList))
                {
                    Log.WriteOperationLog(E_LOG_SOURCE.pc, "账单【" + orderInfo["OrderCode"]?.ToString() + "】结算完成", "", "");
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("QianTai finishOrder():\r\n" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 判断是否准备就绪
        /// </summary>
        protected static bool JudgePrepareForFinishOrder(Dictionary<string, object> orderInfo)
        {
            // Blocks settlement only when IsUseShangYunHui is "1" and BAK7 is non-null, non-blank
            // and not exactly the literal "(')". In every other case the order counts as ready.
            if (string.Equals(Settings.GetSystemConfig("IsUseShangYunHui", "0"), "1") &&
                !object.Equals(null, orderInfo["BAK7"]) && !string.IsNullOrWhiteSpace(orderInfo["BAK7"].ToString()) && !string.Equals(orderInfo["BAK7"].ToString(), "(')"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 处理套餐的分摊问题
        /// </summary>
        protected static List<string> GetTaoCanFenTanSql(IDbCommand cmd, string orderid)
        {
            // For each package dish in the order, rescales its sub-dishes so their DishPaidMoney
            // sums to the package's DishPaidMoney and their DishTotalMoney to its DishTotalMoney.
            // It then appends the FenTan statements from FenTanTaoCanFeiShiShou.
            List<string> sqlList = new List<string>();

            string sqlStr = "SELECT * FROM OrderZhuoTaiDish WHERE OrderID = '" + orderid?.Replace("'", "''") + "' AND IsPackage = 1";
            List<Dictionary<string, object>> taocans = EntityTool.ToDictionaryList(DataManager.Instance.ExecuteQuery(cmd, sqlStr, null));

            string timeStr = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");

            for (int i = 0; i < taocans.Count; i++)
            {
                Dictionary<string, object> taocan = taocans[i];

                decimal taocanPaidMoney = decimal.Parse(taocan["DishPaidMoney"].ToString());
                decimal taocanTotalMoney = decimal.Parse(taocan["DishTotalMoney"].ToString());

                sqlStr = "SELECT * FROM OrderPackageDishDetail WHERE OrderZhuoTaiDishID = '" + taocan["UID"]?.ToString() + "'";
                List<Dictionary<string, object>> taocanDishes = EntityTool.ToDictionaryList(DataManager.Instance.ExecuteQuery(cmd, sqlStr, null));
                // A package without sub-dish rows produces no statements at all.
                if (taocanDishes.Count > 0)
                {
                    sqlStr = "SELECT sum(DishPaidMoney) as sum FROM OrderPackageDishDetail WHERE OrderZhuoTaiDishID = '" + taocan["UID"]?.ToString() + "'";
                    decimal taocanDishesPaidMoney = decimal.Parse(EntityTool.ToDictionaryList(DataManager.Instance.ExecuteQuery(cmd, sqlStr, null))[0]["sum"].ToString());

                    // A zero difference skips the rescaling, but FenTanTaoCanFeiShiShou is still
                    // applied to that package.
                    decimal deltaMoney = Formatter.GetMoneyFormatter(taocanPaidMoney - taocanDishesPaidMoney);
                    if (deltaMoney != decimal.Zero)
                    {
                        List<Dictionary<string, object>> tempTaoCanDishes = new List<Dictionary<string, object>>();

                        bool isExistZero = false;
                        for (int j = 0; j < taocanDishes.Count; j++)
                        {
                            Dictionary<string, object> taocanDish = taocanDishes[j];

                            // Sub-dishes with quantity zero are set to zero amounts and left out
                            // of the shares.
                            if (decimal.Parse(taocanDish["DishNum"].ToString()) == decimal.Zero)//如果为赠菜
                            {
                                string sql = "UPDATE OrderPackageDishDetail SET DishTotalMoney=0,DishPaidMoney = 0,DishZheKouMoney = 0,UpdateTime='" + timeStr + "' WHERE UID = '" + taocanDish["UID"]?.ToString() + "'";
                                sqlList.Add(sql);
                            }
                            else
                            {
                                // A zero-priced sub-dish switches the whole package to equal
                                // shares, but only when DivideEquallyWhenExistZeroInPackageDishes
                                // is "1".
                                if (decimal.Parse(taocanDish["DishPrice"].ToString()) == decimal.Zero && string.Equals(Settings.GetSystemConfig("DivideEquallyWhenExistZeroInPackageDishes", "0"), "1"))
                                {
                                    isExistZero = true;
                                }
                                tempTaoCanDishes.Add(taocanDish);
                            }
                        }

                        decimal tempDeltaMoney = decimal.Zero;
                        decimal tempTotalMoney = decimal.Zero;
                        decimal calculatedTotalMoney = decimal.Zero;
                        decimal calculatedDeltaMoney = decimal.Zero;
                        for (int j = 0; j < tempTaoCanDishes.Count; j++)
                        {
                            Dictionary<string, object> taocanDish = tempTaoCanDishes[j];

                            decimal rateDeltaMoney = 0;
                            decimal newTotalMoney = 0, newPaidMoney = 0;
                            // The last sub-dish takes the remainder so the sums match exactly
                            // after rounding. For example, package paid 100 and total 120 with
                            // sub-dishes paid 30 and 50 (delta 20): the first gets rate 0.375,
                            // +7.5, paid 37.5, total 45; the last gets +12.5, paid 62.5, total 75.
                            if (j == tempTaoCanDishes.Count - 1)
                            {
                                rateDeltaMoney = Formatter.GetMoneyFormatter(deltaMoney - tempDeltaMoney);
                                newPaidMoney = Formatter.GetMoneyFormatter(decimal.Parse(taocanDish["DishPaidMoney"].ToString()) + rateDeltaMoney);

                                newTotalMoney = Formatter.GetMoneyFormatter(taocanTotalMoney - calculatedTotalMoney);
                            }
                            else
                            {
                                // An equal split is used when the sub-dishes' paid sum is zero,
                                // which avoids dividing by zero, or when the zero-price flag is
                                // set. For example, a total of 90 over 3 sub-dishes gives 30, 30
                                // and the remainder.
                                if (taocanDishesPaidMoney == decimal.Zero || isExistZero)//如果套餐子菜总和为零
                                {
                                    newTotalMoney = decimal.Parse(Formatter.DecimalFormatter(taocanTotalMoney / tempTaoCanDishes.Count));
                                    newPaidMoney = decimal.Parse(Formatter.DecimalFormatter(taocanPaidMoney / tempTaoCanDishes.Count));
                                    rateDeltaMoney = Formatter.GetMoneyFormatter(newPaidMoney - decimal.Parse(taocanDish["DishPaidMoney"].ToString()));
                                }
                                else
                                {
                                    decimal rate = decimal.Parse(taocanDish["DishPaidMoney"].ToString()) / taocanDishesPaidMoney;

                                    rateDeltaMoney = decimal.Parse(Formatter.DecimalFormatter(rate * deltaMoney));
                                    newTotalMoney = decimal.Parse(Formatter.DecimalFormatter(rate * taocanTotalMoney));
                                    newPaidMoney = Formatter.GetMoneyFormatter(decimal.Parse(taocanDish["DishPaidMoney"].ToString()) + rateDeltaMoney);
                                }
                                // Only the non-last sub-dishes add to the running sums that the
                                // last one subtracts from.
                                calculatedTotalMoney += newTotalMoney;
                                tempDeltaMoney += rateDeltaMoney;
                            }
                            // The dictionaries are updated in place, so FenTanTaoCanFeiShiShou
                            // sees the rescaled paid money for these sub-dishes.
                            taocanDish["DishTotalMoney"] = newTotalMoney;
                            taocanDish["DishPaidMoney"] = newPaidMoney;

                            // DishZheKouMoney is set to this sub-dish's share of the difference,
                            // not to its previous discount.
                            string sql = "UPDATE OrderPackageDishDetail SET DishTotalMoney=" + newTotalMoney.ToString() + ",DishPaidMoney = " + newPaidMoney.ToString() + ",DishZheKouMoney = " + rateDeltaMoney.ToString() + ",UpdateTime='" + timeStr + "' WHERE UID = '" + taocanDish["UID"]?.ToString() + "'";
                            sqlList.Add(sql);
                        }
                    }

                    // Called whether or not rescaling happened, using the same sub-dish list.
                    List<string> shiShouSqlList = FenTanTaoCanFeiShiShou(taocan, taocanDishes);
                    for (int j = 0; j < shiShouSqlList.Count; j++)
                    {
                        sqlList.Add(shiShouSqlList[j]);
                    }
                }
            }

            return sqlList;
        }

        /// <summary>
        /// 处理套餐非实收款项的分摊问题
        /// </summary>
        protected static List<string> FenTanTaoCanFeiShiShou(Dictionary<string, object> taocan, List<Dictionary<string, object>> taoCanDishes)
        {
            // Spreads the gap between the package's DishPaidMoney and its FenTanDishPaidMoney over
            // the sub-dishes' FenTan fields, using the rule in BaseFeiShiShouFenTan to decide
            // which sub-dishes absorb it first.
            List<string> sqlList = new List<string>();

            //将售价与原价的偏差，根据规则重新分摊
            decimal deltaPaidMoney = decimal.Parse(taocan["DishPaidMoney"].ToString()) - decimal.Parse(taocan["FenTanDishPaidMoney"].ToString());
            // A gap under 0.0001 (1 at scale 4) counts as none. Each sub-dish's FenTan paid money
            // then copies its own paid money, and its FenTan price is paid ÷ quantity, or
            // DishPrice when the quantity is 0.
            if (Math.Abs(deltaPaidMoney) < new decimal(1, 0, 0, false, 4))
            {
                for (int i = 0; i < taoCanDishes.Count; i++)
                {
                    Dictionary<string, object> taoCanDish = taoCanDishes[i];

                    decimal newFenTanDishPaidMoney = decimal.Parse(taoCanDish["DishPaidMoney"].ToString());
                    decimal newFenTanDishPrice = decimal.Parse(taoCanDish["DishNum"].ToString()) != decimal.Zero ? newFenTanDishPaidMoney / decimal.Parse(taoCanDish["DishNum"].ToString()) : decimal.Parse(taoCanDish["DishPrice"].ToString());
                    sqlList.Add("UPDATE OrderPackageDishDetail SET FenTanDishPaidMoney=" + Formatter.DecimalMoneyFormatter(newFenTanDishPaidMoney) + ",FenTanDishPrice=" + Formatter.DecimalMoneyFormatter(newFenTanDishPrice) + " WHERE UID = '" + taoCanDish["UID"]?.ToString() + "' ");
                }
                return sqlList;
            }

            // Only the first rule row is used, and this query is not issued through the settlement
            // command.
            string sqlStr = "SELECT * FROM BaseFeiShiShouFenTan";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sqlStr, null);
            List<Dictionary<string, object>> taoCanDishesFenTan = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> taoCanDishesNotFenTan = new List<Dictionary<string, object>>();
            // Without a rule row, every sub-dish absorbs the gap.
            if (dt.Rows.Count <= 0)
            {
                taoCanDishesFenTan = taoCanDishes;
            }
            else
            {
                DataRow dr = dt.Rows[0];
                for (int i = 0; i < taoCanDishes.Count; i++)
                {
                    Dictionary<string, object> taoCanDish = taoCanDishes[i];
                    // A sub-dish absorbs the gap when exactly one of two substring tests holds:
                    // its type id appears in CaipinTypeIds, or its dish id appears in CaipinIds. A
                    // sub-dish whose type is listed but whose id is not is included; one where
                    // both are listed is not.
                    if ((!dr["CaipinTypeIds"].ToString().Contains(taoCanDish["DishTypeID"].ToString()) && dr["CaipinIds"].ToString().Contains(taoCanDish["DishID"].ToString())) ||
                        (dr["CaipinTypeIds"].ToString().Contains(taoCanDish["DishTypeID"].ToString()) && !dr["CaipinIds"].ToString().Contains(taoCanDish["DishID"].ToString())))
                    {
                        taoCanDishesFenTan.Add(taoCanDish);
                    }
                    else
                    {
                        taoCanDishesNotFenTan.Add(taoCanDish);
                    }
                }
            }

            decimal fenTanSum = decimal.Zero;
            for (int i = 0; i < taoCanDishesFenTan.Count; i++)
            {
                Dictionary<string, object> taoCanDish = taoCanDishesFenTan[i];
                fenTanSum += decimal.Parse(taoCanDish["DishPaidMoney"].ToString());
            }

            // When the gap covers all paid money of the absorbing sub-dishes, or none absorb, they
            // are zeroed and the rest goes to the others. For example, a gap of 30 against 20
            // absorbing paid money zeroes them and spreads 10 across the rest.
            if (deltaPaidMoney >= fenTanSum || taoCanDishesFenTan.Count == 0)
            {
                //要做分摊的菜品数目为0，或者分摊款打够，分摊菜品分摊款清零，剩余款项分摊到分摊菜品上
                for (int i = 0; i < taoCanDishesFenTan.Count; i++)
                {
                    Dictionary<string, object> taoCanDish = taoCanDishesFenTan[i];
                    sqlList.Add("UPDATE OrderPackageDishDetail SET FenTanDishPaidMoney=0,FenTanDishPrice=0 WHERE UID = '" + taoCanDish["UID"]?.ToString() + "'");
                }

                decimal lastDeltaPaidMoney = deltaPaidMoney - fenTanSum;
                List<string> fenTanSqlList = FenTanOrderPackageDishes(taoCanDishesNotFenTan, lastDeltaPaidMoney);
                for (int i = 0; i < fenTanSqlList.Count; i++)
                {
                    sqlList.Add(fenTanSqlList[i]);
                }
            }
            else
            {
                // Otherwise the other sub-dishes keep their own paid money as their FenTan values,
                // and the full gap is spread only across the absorbing sub-dishes.
                for (int i = 0; i < taoCanDishesNotFenTan.Count; i++)
                {
                    Dictionary<string, object> taoCanDish = taoCanDishesNotFenTan[i];

                    decimal newFenTanDishPaidMoney = decimal.Parse(taoCanDish["DishPaidMoney"].ToString());
                    decimal newFenTanDishPrice = decimal.Parse(taoCanDish["DishNum"].ToString()) != decimal.Zero ? newFenTanDishPaidMoney / decimal.Parse(taoCanDish["DishNum"].ToString()) : decimal.Parse(taoCanDish["DishPrice"].ToString());
                    sqlList.Add("UPDATE OrderPackageDishDetail SET FenTanDishPaidMoney=" + Formatter.DecimalMoneyFormatter(newFenTanDishPaidMoney) + ",FenTanDishPrice=" + Formatter.DecimalMoneyFormatter(newFenTanDishPrice) + " WHERE UID = '" + taoCanDish["UID"].ToString() + "' ");//无分摊款项的菜品也要重置FenTanDishPaidMoney字段
                }
                List<string> fenTanSqlList = FenTanOrderPackageDishes(taoCanDishesFenTan, deltaPaidMoney);
                for (int i = 0; i < fenTanSqlList.Count; i++)
                {
                    sqlList.Add(fenTanSqlList[i]);
                }
            }

            return sqlList;
        }
	}
}
