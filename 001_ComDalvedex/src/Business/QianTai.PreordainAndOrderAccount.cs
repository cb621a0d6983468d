/*
 * Turns the current meal period's preorders into table order lines, flips an order's pay-queue
 * flag, runs follow-up work after an order is sent, and edits settlement and gift records.
 * Preorder conversion is split in two: AddPreordainDishSql reads preorder rows through the
 * caller's command and only collects INSERT statements, and AddPreordainDish then runs them as one
 * batch. The order-code rewrite helpers read settlement rows and push changes to remote handlers,
 * retrying each request up to three times. Several methods hand an order ID to the shared
 * UploadDeskState upload list rather than sending data themselves.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Com.Dalvedex.Business
{
    /// <summary>
    /// 前台点餐通用函数类
    /// </summary>
    public partial class QianTai
    {
        #region 方法说明
        /* 
         * 1、CloseOrderAccount 将账单推送至服务端
         * 2、SongDanPostOperation 下单操作后台执行部分
         */
        #endregion

        private static bool AddPreordainDishSql(IDbCommand cmd, OrderZhuoTai orderZhuoTai, string preordainUID, SysGroupUser user, List<string> sqls)
        {
            //1、预点记录
            string sql = @"SELECT PreorderDish.*,BaseDish.TypeID,BaseDish.ChangeWeight,BaseDish.ChangeZuofa,BaseDish.TiChengPrice,BaseDish.MemberPrice,BaseDish.CostMoney,BaseDish.WebPrice,BaseDishType.TypeName  from  PreorderDish with(nolock)  INNER JOIN BaseDish with(nolock) ON PreorderDish.DishID =  BaseDish.UID INNER JOIN BaseDishType with(nolock) ON BaseDish.TypeID = BaseDishType.UID  WHERE  PreorderDish.PreorderID = '" + EscapeSqlValue(preordainUID) + "' ORDER BY PreorderDish.AddTime";
            // Reads every dish of the preorder, joined with its base dish and dish type, oldest
            // first. Both joins are inner, so a dish whose base dish or type row is missing is
            // left out. Statements are only appended to sqls and nothing is written here. Every
            // return in this method yields true, so failures show up only as exceptions from the
            // queries or conversions.
            DataTable dtPreordainDish = DataManager.Instance.ExecuteQuery(cmd, sql, null);
            if (dtPreordainDish.Rows.Count <= 0)
            {
                // An empty preorder is not an error: nothing is added to sqls, and the caller then
                // skips its batch.
                return true;
            }

            // One timestamp is taken for the whole conversion, so every dish and package line gets
            // the same add, update and serving time.
            DateTime now = DateTime.Now;
            // Incremented before use, so in AddTime order the first preorder dish gets display
            // order 1, the second 2, and so on.
            int DishDisplayOrder = 0;
            foreach (DataRow drp in dtPreordainDish.Rows)
            {
                DishDisplayOrder++;

                #region 2、添加到台位单品表

                // Each preorder row becomes a new table-dish line with a fresh ID, tied to the
                // given table order and the current user's store.
                OrderZhuoTaiDish oDish = new OrderZhuoTaiDish();
                oDish.UID = CommonTool.GetGuid();
                oDish.StoreID = user.StoreID;
                oDish.OrderID = orderZhuoTai.OrderID;
                oDish.OrderZhuoTaiID = orderZhuoTai.UID;

                oDish.DishID = drp["DishID"].ToString();
                oDish.DishName = drp["DishName"].ToString();
                oDish.DishTypeID = drp["TypeID"].ToString();
                oDish.DishTypeName = drp["TypeName"].ToString();
                oDish.UnitID = drp["UnitID"].ToString();
                oDish.UnitName = drp["UnitName"].ToString();
                // These numeric columns must hold values: a DBNull cell becomes an empty string,
                // which Convert.ToDecimal rejects with an exception that ends the whole
                // conversion.
                oDish.DishNum = Convert.ToDecimal(drp["DishNum"].ToString());
                oDish.DishTuiCaiNum = 0;
                oDish.DishZengSongNum = 0;

                // Dishes whose base dish allows weight changes start with an unconfirmed quantity;
                // all others start confirmed.
                if (CommonTool.ConvertToBool(drp["ChangeWeight"]))
                {
                    oDish.DishNumOK = false;
                }
                else
                {
                    oDish.DishNumOK = true;
                }
                oDish.DishTZS = 0;
                // Prices come from two places: the sale price from the preorder row, and the
                // member and online prices from the current base dish row.
                oDish.DishPrice = Convert.ToDecimal(drp["DishPrice"].ToString());
                oDish.DishVIPPrice = Convert.ToDecimal(drp["MemberPrice"].ToString());
                oDish.DishWebPrice = Convert.ToDecimal(drp["WebPrice"].ToString());
                oDish.DishStatusDesc = drp["DishStatusDesc"].ToString();
                //默认为0
                oDish.DishStatusID = 0;
                oDish.WaiterID = user.UID;
                oDish.WaiterName = user.TrueName;
                oDish.IsPackage = CommonTool.ConvertToBool(drp["IsPackage"]);
                oDish.BatchID = 1;
                oDish.DishDisplayOrder = DishDisplayOrder;
                oDish.ShangCaiShiJian = now;
                oDish.IsHuaCai = false;
                string huaCaiNum, msg;
                // A failed serving-number generation does not stop the conversion or change the
                // return value; the line gets the placeholder number and the message is logged.
                if (GenerateHuaCaiNum(out huaCaiNum, out msg))
                {
                    oDish.HuaCaiNum = huaCaiNum;
                }
                else
                {
                    //生成划单号出错：输出日志，返回不成功
                    oDish.HuaCaiNum = "0000";
                    Log.WriteLog("AddPreordainDishSql 【" + oDish.DishName + "】生成划单号出错：\r\n" + msg);
                }

                oDish.IsTemp = CommonTool.ConvertToBool(drp["IsTemp"]);
                oDish.ZuoFaIDs = drp["ZuoFaIDs"].ToString();
                oDish.ZuoFaNames = drp["ZuoFaNames"].ToString();
                oDish.KouWeiIDS = drp["KouWeiIDs"].ToString();
                oDish.KouWeiNames = drp["KouWeiNames"].ToString();
                // Memo1 is always set to the fixed value 13, while the preorder's Memo3, Memo1 and
                // Memo2 move into Memo2, Memo3 and Memo4 respectively.
                oDish.Memo1 = 13.ToString();
                oDish.Memo2 = drp["Memo3"].ToString();
                oDish.Memo3 = drp["Memo1"].ToString();
                oDish.Memo4 = drp["Memo2"].ToString();

                oDish.AddUser = user.UID;
                oDish.AddTime = now;
                oDish.UpdateUser = user.UID;
                oDish.UpdateTime = now;
                // Totals are copied as stored on the preorder row; with no discount set, the paid
                // amount equals the total.
                oDish.DishZuoFaMoney = Convert.ToDecimal(drp["DishZuoFaMoney"].ToString());
                oDish.DishTotalMoney = Convert.ToDecimal(drp["DishTotalMoney"].ToString());
                oDish.DishZheKouMoney = 0;   //折扣
                oDish.DishPaidMoney = oDish.DishTotalMoney; //实付
                oDish.DishCostMoney = Convert.ToDecimal(drp["CostMoney"].ToString());
                // A missing or DBNull commission price is read as 0 instead of failing the
                // conversion.
                oDish.DishTiChengMoney = !object.Equals(null, drp["TiChengPrice"]) && !Convert.IsDBNull(drp["TiChengPrice"]) ? Convert.ToDecimal(drp["TiChengPrice"].ToString()) : 0m;
                // Only the INSERT text is collected here; the dish and its package lines are
                // written together when the caller runs the batch.
                sqls.Add(oDish.InsertSql);

                #endregion

                #region 3、添加套餐信息
                // Package dishes also pull their component rows, keyed by the preorder dish's own
                // UID, and each component is linked to the table-dish line just built.
                if (oDish.IsPackage)
                {
                    //查询出预定的套餐明细
                    sql = @"SELECT PreorderPackageDish.*,BaseDish.TypeID,BaseDish.ChangeWeight,BaseDish.ChangeZuofa,BaseDish.TiChengPrice,BaseDish.MemberPrice,BaseDish.CostMoney,BaseDish.WebPrice,BaseDishType.TypeName  from  PreorderPackageDish with(nolock)  INNER JOIN BaseDish with(nolock) ON PreorderPackageDish.DishID =  BaseDish.UID INNER JOIN BaseDishType with(nolock) ON BaseDish.TypeID = BaseDishType.UID  WHERE  PreorderPackageDish.PreorderDishID = '" + drp["UID"]?.ToString() + "' ORDER BY PreorderPackageDish.AddTime";
                    // Runs once for each package dish, inside the outer loop, on the same command.
                    DataTable dtPreordainPackageDish = DataManager.Instance.ExecuteQuery(cmd, sql, null);
                    // Restarts at zero for every package and does not depend on the outer display
                    // order.
                    int packageDishDisplayOrder = 0;
                    foreach (DataRow packageDish in dtPreordainPackageDish.Rows)
                    {
                        packageDishDisplayOrder++;

                        // Each component copies the order, table and table-dish IDs from oDish and
                        // records the package dish as PackageID.
                        OrderPackageDishDetail opdd = new OrderPackageDishDetail();
                        opdd.UID = CommonTool.GetGuid();
                        opdd.StoreID = user.StoreID;
                        opdd.OrderID = oDish.OrderID;
                        opdd.OrderZhuoTaiDishID = oDish.UID;
                        opdd.PackageID = oDish.DishID;
                        opdd.OrderZhuoTaiID = oDish.OrderZhuoTaiID;
                        opdd.DishID = packageDish["DishID"].ToString();
                        opdd.DishName = packageDish["DishName"].ToString();
                        opdd.DishTypeID = packageDish["TypeID"].ToString();
                        opdd.DishTypeName = packageDish["TypeName"].ToString();
                        opdd.UnitID = packageDish["UnitID"].ToString();
                        opdd.UnitName = packageDish["UnitName"].ToString();
                        opdd.DishNum = Convert.ToDecimal(packageDish["DishNum"].ToString());
                        // IsSelect is carried over from the preorder component row.
                        opdd.IsSelect = CommonTool.ConvertToBool(packageDish["IsSelect"]);
                        opdd.DishTuiCaiNum = 0;
                        opdd.DishZengSongNum = 0;

                        if (CommonTool.ConvertToBool(packageDish["ChangeWeight"]))
                        {
                            opdd.DishNumOK = false;
                        }
                        else
                        {
                            opdd.DishNumOK = true;
                        }
                        opdd.DishTZS = 0;
                        opdd.DishPrice = Convert.ToDecimal(packageDish["DishPrice"].ToString());
                        opdd.DishVIPPrice = Convert.ToDecimal(packageDish["MemberPrice"].ToString());
                        opdd.DishWebPrice = Convert.ToDecimal(packageDish["WebPrice"].ToString());
                        //结算
                        opdd.DishTotalMoney = Convert.ToDecimal(packageDish["DishTotalMoney"].ToString());
                        opdd.DishZheKouMoney = 0;
                        opdd.DishPaidMoney = opdd.DishTotalMoney; //实付
                        opdd.DishCostMoney = Convert.ToDecimal(packageDish["CostMoney"].ToString());
                        opdd.DishTiChengMoney = !object.Equals(null, packageDish["TiChengPrice"]) && !Convert.IsDBNull(packageDish["TiChengPrice"]) ? Convert.ToDecimal(packageDish["TiChengPrice"].ToString()) : 0m;

                        //售卖状态
                        opdd.DishStatusDesc = packageDish["DishStatusDesc"].ToString();
                        //默认为0
                        opdd.DishStatusID = 0;
                        // With the +1 applied to the display order below, the first component gets
                        // order 2, the second 3, counted within its own package only.
                        opdd.WaiterID = user.UID;
                        opdd.WaiterName = user.TrueName;
                        //显示排序（在台位菜品的排序后面）
                        opdd.DishDisplayOrder = packageDishDisplayOrder + 1;
                        opdd.ShangCaiShiJian = now;
                        opdd.IfHuaCai = false;
                        string huaCaiNum1, msg1;
                        // As for the parent dish, a failed serving number leaves a placeholder and
                        // a log entry, and the package and component names are both logged.
                        if (GenerateHuaCaiNum(out huaCaiNum1, out msg1))
                        {
                            opdd.HuaCaiNum = huaCaiNum1;
                        }
                        else
                        {
                            //生成划单号出错：输出日志，返回不成功
                            opdd.HuaCaiNum = "0000";
                            Log.WriteLog("AddPreordainDishSql 套餐【" + oDish.DishName + "】【" + opdd.DishName + "】生成划单号出错：\r\n" + msg1);
                        }
                        //套餐扩展信息
                        opdd.IsTemp = CommonTool.ConvertToBool(packageDish["IsTemp"]);
                        opdd.ZuoFaIDs = packageDish["ZuoFaIDs"].ToString();
                        opdd.ZuoFaNames = packageDish["ZuoFaNames"].ToString();
                        opdd.KouWeiIDS = packageDish["KouWeiIDs"].ToString();
                        opdd.KouWeiNames = packageDish["KouWeiNames"].ToString();
                        opdd.Memo1 = 13.ToString();
                        opdd.Memo2 = packageDish["Memo3"].ToString();
                        opdd.Memo3 = packageDish["Memo1"].ToString();
                        opdd.Memo4 = packageDish["Memo2"].ToString();

                        opdd.AddUser = user.UID;
                        opdd.AddTime = now;
                        opdd.UpdateUser = user.UID;
                        opdd.UpdateTime = now;

                        //第一次下单默认送单信息：操作员，时间
                        opdd.SongDanUserName = "";
                        // Send time is set to the conversion time, and the sender name is left
                        // empty.
                        opdd.SongDanTime = now;
                        sqls.Add(opdd.InsertSql);

                    }
                }
                #endregion
            }
            return true;
        }
        private static bool AddPreordainDish(IDbCommand cmd, OrderZhuoTai orderZhuoTai, string preOrdainInfoUID, SysGroupUser user)
        {
            // Statements are collected first and then written in one ExecuteBatch call on the same
            // command. An empty list means the preorder had no dishes and counts as success
            // without any write.
            List<string> sqls = new List<string>();
            if (AddPreordainDishSql(cmd, orderZhuoTai, preOrdainInfoUID, user, sqls) == false)
            {
                return false;
            }
            if (sqls.Count > 0)
            {
                // A failed batch is returned to the caller as false.
                if (DataManager.Instance.ExecuteBatch(cmd, sqls) == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 获取外卖订单信息
        /// </summary>
        /// <returns></returns>
        public static string GetWMOrderContent()
        {
            // An empty string means there is nothing to report.
            string strContent = "";
            // Counts delivery-address rows that have a non-empty Code and a Source of 11, 12, 13
            // or 14.
            string sql0 = "SELECT Count(OrderId) AS c FROM OrderWaiMaiAddress with(nolock) where Code <> '' and Source in(11,12,13,14)";
            object objC = DataManager.Instance.ExecuteScalar(sql0);
            int innum = 0;
            // TryParse leaves innum at 0 when the scalar is null or not a number, so those cases
            // also give an empty string; a count of 3 produces a message naming 3 bills.
            int.TryParse(Convert.ToString(objC), out innum);
            if (!object.Equals(null, objC) && innum > 0)
            {
                strContent = "您有" + objC + "笔未处理的外卖平台账单";
            }
            return strContent;
        }

        /// <summary>
        /// 关账
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public static bool CloseOrderAccount(string orderID)
        {
            try
            {
                // Marks the order as entered into the pay queue and stamps who changed it and
                // when.
                string userid = UserManager.CurrentUserID;
                // The time is sent as text in year-month-day, then 'T', then hours:minutes:seconds
                // form.
                string dt = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                string sql = "UPDATE OrderInfo SET IsEnterPayQueue = 1,UpdateUser='" + userid + "',UpdateTime = '" + dt + "' WHERE UID = '" + EscapeSqlValue(orderID) + "'";
                bool result = DataManager.Instance.ExecuteNonQuery(sql);

                // The order is queued for upload only after the local update reports success.
                if (result)
                {
                    // Upload-queue errors are logged and swallowed, so the returned value reflects
                    // only the database update.
                    try
                    {
                        //发送订单信息到服务器
                        UploadDeskState.GetInstance().AddToUploadList(orderID);
                    }
                    catch (Exception ex)
                    {
                        Dalvedex.Common.Log.WriteLog("QianTai CloseOrderAccount():\r\n" + ex.ToString());
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                // Any failure while building or running the update is logged and reported as
                // false.
                Dalvedex.Common.Log.WriteLog("QianTai CloseOrderAccount() : \r\n" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 开账
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public static bool OpenOrderAccount(string orderID)
        {
            try
            {
                string userid = UserManager.CurrentUserID;
                string dt = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                // Same update as CloseOrderAccount, but IsEnterPayQueue is set back to 0.
                string sql = "UPDATE OrderInfo SET IsEnterPayQueue = 0,UpdateUser='" + userid + "',UpdateTime = '" + dt + "' WHERE UID = '" + EscapeSqlValue(orderID) + "'";
                bool result = DataManager.Instance.ExecuteNonQuery(sql);

                if (result)
                {
                    // As in CloseOrderAccount, upload-queue errors are logged and do not affect
                    // the result.
                    try
                    {
                        //发送订单信息到服务器
                        UploadDeskState.GetInstance().AddToUploadList(orderID);
                    }
                    catch (Exception ex)
                    {
                        Dalvedex.Common.Log.WriteLog("QianTai OpenOrderAccount():\r\n" + ex.ToString());
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                Dalvedex.Common.Log.WriteLog("QianTai OpenOrderAccount() : \r\n" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 下单操作后台执行部分
        /// 在AddToOrderInfo函数结束后运行，当AddToOrderInfo抛出异常是不会执行
        /// 本函数使用在非单品下单的情况, 例如生态店的预点菜界面
        /// 单品下单可以使用 SongDanPostOperation(string orderID, List<Dictionary<string, object>> orderZhuoTaiDishs, List<Dictionary<string, object>> orderPackageDishDetails)
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="batchNo"></param>
        public static void SongDanPostOperation(string orderID, string batchNo)
        {
            // The branches differ in scope. The legacy branch loads this batch's table-dish rows
            // and passes them to the list overload, which also runs OnAfterSongDan. The normal
            // branch only queues the order for upload, and only when IsUploadOrderDishes is "1".
            if (CommonTool.IsUseZaiHuiOldVersion)
            {
                #region 在惠 适应老版本
                // Filters by both order and batch, so only the dishes sent in this batch are
                // processed.
                string strSql1 = "SELECT * FROM OrderZhuoTaiDish with(nolock) WHERE OrderID = '" + EscapeSqlValue(orderID) + "' AND BatchID = '" + EscapeSqlValue(batchNo) + "'";

                List<Dictionary<string, object>> zhuoTaiDishs = Dalvedex.Common.EntityTool.ToDictionaryList(DataManager.Instance.ExecuteQueryReturnTable(strSql1));
                // Package details are not loaded on this path; an empty list is passed on.
                List<Dictionary<string, object>> packageDetails = new List<Dictionary<string, object>>();
                SongDanPostOperation(orderID, zhuoTaiDishs, packageDetails);
                #endregion
            }
            else
            {
                // The setting defaults to "0" when absent, and that value skips the upload.
                string isUploadOrderDishes = Common.Settings.GetSystemConfig("IsUploadOrderDishes", "0");
                if (string.Equals(isUploadOrderDishes, "1"))
                {
                    UploadDeskState.GetInstance().AddToUploadList(orderID);
                }
            }
        }
        /// <summary>
        /// 下单操作后台执行部分
        /// 在AddToOrderInfo函数结束后运行，当AddToOrderInfo抛出异常是不会执行
        /// 使用在单品下单的情况
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="orderZhuoTaiDishs"></param>
        /// <param name="orderPackageDishDetails"></param>
        public static void SongDanPostOperation(string orderID, List<Dictionary<string, object>> orderZhuoTaiDishs, List<Dictionary<string, object>> orderPackageDishDetails)
        {
            // Loads the order by UID. Nothing runs if the order is missing or the dish list is
            // empty.
            OrderInfo orderInfo = EntityTool.GetEntity<OrderInfo>("UID='" + EscapeSqlValue(orderID) + "'", "");

            if (!object.Equals(null, orderInfo)
                && orderZhuoTaiDishs.Count > 0)
            {
                // The batch ID is read from the first dish, so every dish passed in is treated as
                // belonging to one batch. After-send handling runs before the upload is queued.
                OnAfterSongDan(orderInfo, orderZhuoTaiDishs[0]["BatchID"].ToString(), orderZhuoTaiDishs, orderPackageDishDetails);

                #region 上传服务器
                // 发送台位单品数据到中央数据库
                string isUploadOrderDishes = Common.Settings.GetSystemConfig("IsUploadOrderDishes", "0");
                // Uses the same setting as the other overload; the default "0" means no upload.
                if (string.Equals(isUploadOrderDishes, "1"))
                {
                    UploadDeskState.GetInstance().AddToUploadList(orderID);
                }
                #endregion
            }
        }


        #region 预点逻辑部分


        /// <summary>
        /// 判断当前台位是否有预点
        /// </summary>
        /// <param name="zhuotaiID"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public static bool ExistPreordain(string zhuotaiID, out HisPreordain info)
        {
            // info stays null whenever false is returned.
            info = null;
            // Loads every active preorder for the current meal period and date, then matches the
            // table in memory.
            List<HisPreordain> list = GetAllPreordain();
            if (list.Count <= 0)
            {
                return false;
            }

            // Wrapping both the list and the ID in commas makes this a whole-item match. For
            // ZhuoTaiUIDs "A1,A12", ID "A1" finds ",A1," in ",A1,A12," and matches, while "A" and
            // "A2" do not.
            IEnumerable<HisPreordain> query = from o in list
                                              where ("," + o.ZhuoTaiUIDs + ",").Contains("," + zhuotaiID + ",")
                                              select o;
            // Count and First each run the query over the list again; when several preorders
            // include the table, the first in list order is returned.
            int count = query.Count();
            if (count > 0)
            {
                info = query.First<HisPreordain>();
            }
            return count > 0;
        }

        /// <summary>
        /// 获取当前餐别所有计划点菜数据
        /// </summary>
        /// <returns></returns>
        public static List<HisPreordain> GetAllPreordain()
        {
            //当前餐别
            BaseCanBie cb = CanBieHandler.Instance.GetCurrentCanBie();

            //2.查询当前餐别当天的点菜记录
            DateTime canbieDate = CanBieHandler.Instance.GetCanBieDate(DateTime.Now);
            // Takes rows with Status 1 for the current meal period whose date falls in a half-open
            // window: for business date D, from D inclusive to D+1 exclusive, so any time on D
            // matches.
            string selectsql = @"SELECT * FROM HisPreordain with(nolock) WHERE Status=1 AND CanBieUID = '" + cb.UID +
                               "' AND PreordainDate>='" + canbieDate.ToString("yyyy-MM-dd") +
                               "' AND PreordainDate<'" + (canbieDate.AddDays(1).ToString("yyyy-MM-dd")) + @"' ";
            return EntityTool.ToEntityList<HisPreordain>(DataManager.Instance.ExecuteQueryReturnTable(selectsql));
        }

        /// <summary>
        /// 获取台位的预点信息
        /// 本日 本餐别 有效的记录
        /// </summary>
        /// <param name="zhuoTaiID"></param>
        /// <returns></returns>
        public static Dictionary<string, object> GetPreordainInfo(string zhuoTaiID)
        {
            //当前餐别
            BaseCanBie cb = CanBieHandler.Instance.GetCurrentCanBie();

            //2.查询当前餐别当天的点菜记录
            DateTime canbieDate = CanBieHandler.Instance.GetCanBieDate(DateTime.Now);
            // Uses the same date and meal-period window as GetAllPreordain. The table ID is
            // matched with LIKE anywhere inside ZhuoTaiUIDs, and rows are sorted by arrival time,
            // so the earliest arrival comes first.
            string selectsql = @"SELECT * FROM HisPreordain with(nolock) WHERE Status=1 AND CanBieUID = '" + cb.UID +
                               "' AND PreordainDate>='" + canbieDate.ToString("yyyy-MM-dd") +
                               "' AND PreordainDate<'" + (canbieDate.AddDays(1).ToString("yyyy-MM-dd")) +
                               @"'  AND ZhuoTaiUIDs like '%" + EscapeSqlValue(zhuoTaiID.Trim()) + @"%' ORDER BY ArriveTime";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(selectsql);
            if (dt.Rows.Count > 0)
            {
                // Only the first row is returned, as a column-name dictionary; null means no
                // preorder was found.
                return EntityTool.ToDictionary(dt.Rows[0]);
            }
            return null;
        }

        /// <summary>
        /// 判断当前台位是否锁定
        /// </summary>
        /// <param name="zhuoTaiID"></param>
        /// <returns></returns>
        public static bool IsLockedZhuoTai(string zhuoTaiID)
        {
            // A single row with IsLock = 1 for the table is enough to count as locked.
            string sql = "SELECT COUNT(UID) c FROM SysTableState with(nolock) WHERE TableID = '" + EscapeSqlValue(zhuoTaiID) + "' AND IsLock = 1";
            return Convert.ToInt32(DataManager.Instance.ExecuteScalar(sql)) > 0;
        }

        /// <summary>
        /// 根据更改账单号返回前台操作调用
        /// </summary>
        /// <param name="orderID"></param>
        private static void OverWriteOrderCodeToPayCenter(string orderID)
        {
            // Picks this order's settlement rows marked 'FromWeiXin' whose payment category name
            // is in a fixed list; IFNULL falls back to the subject name when there is no category.
            // Each row carries the order's current code, and the trade number is in Memo3.
            string sql = "select hisorderjiesuan.UID,HisOrderJieSuan.StoreID,HisOrderJieSuan.OrderCode AS OldOrderCode,HisOrderInfo.OrderCode,hisorderjiesuan.CWKMID,hisorderjiesuan.CWKMName,hisorderjiesuan.ShiShouMoney,hisorderjiesuan.Memo3  from  hisorderjiesuan with(nolock) inner join BaseCaiWuKeMu with(nolock) on BaseCaiWuKeMu.UID = hisorderjiesuan.CWKMID inner join HisOrderInfo with(nolock) on HisOrderInfo.UID = HisOrderJieSuan.OrderID left join BaseCaiWuKeMuType with(nolock) on BaseCaiWuKeMuType.UID = BaseCaiWuKeMu.CWKMTypeID  WHERE HisOrderJieSuan.OrderID = '" + EscapeSqlValue(orderID) + "' AND  HisOrderJieSuan.JieSuanDesc = 'FromWeiXin'  and IFNULL(BaseCaiWuKeMuType.Name,BaseCaiWuKeMu.CWKMName) IN ('微支付','支付宝','京东支付','银联支付','联拓富会员卡')";
            DataTable dtall = DataManager.Instance.ExecuteQueryReturnTable(sql);

            foreach (DataRow drall in dtall.Rows)
            {
                string tradeId = drall["Memo3"].ToString();
                // Rows without a trade number, or whose order has no current code, are skipped.
                if (!string.IsNullOrWhiteSpace(tradeId))
                {
                    string OrderCode = drall["OrderCode"].ToString().Trim();
                    if (!string.IsNullOrWhiteSpace(OrderCode))
                    {
                        // Tries the pay-center rewrite up to three times and stops at the first
                        // complete success. After three failures the loop moves on, and no error
                        // is raised or returned.
                        for (int i = 0; i < 3; i++)
                        {
                            HandleResult<string> re = WebTool.GetHttpResult<string>(Settings.PayCenterUrl +
                                                                              "/manager/AjaxHandler.ashx?methodName=RewriteOrderIDAndOrderCode&OutTradeNo=" +
                                                                              tradeId + "&OrderID=" + orderID +
                                                                              "&OrderCode=" + OrderCode, true, 20000);
                            if (re.CompleteSuccess)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 根据更改账单号改会员后台
        /// </summary>
        /// <param name="orderID"></param>
        private static void OverWriteOrderCodeToMemberWeb(string orderID)
        {
            // Selects member-card settlement rows whose stored order code no longer matches the
            // order's current code. The category name must equal the member-card name, or, when
            // the category name is empty, the subject name must contain it.
            string sql = "select HisOrderJieSuan.*  from  hisorderjiesuan with(nolock) inner join BaseCaiWuKeMu with(nolock) on BaseCaiWuKeMu.UID = hisorderjiesuan.CWKMID inner join HisOrderInfo with(nolock) on HisOrderInfo.UID = HisOrderJieSuan.OrderID left join BaseCaiWuKeMuType with(nolock) on BaseCaiWuKeMuType.UID = BaseCaiWuKeMu.CWKMTypeID  WHERE HisOrderJieSuan.OrderID = '" + EscapeSqlValue(orderID) + "' and HisOrderJieSuan.OrderCode <> HisOrderInfo.OrderCode  and ( IFNULL(BaseCaiWuKeMuType.Name,'') = '会员卡'  OR ( IFNULL(BaseCaiWuKeMuType.Name,'') = '' AND BaseCaiWuKeMu.CWKMName like '%会员卡%') )";
            DataTable dtall = DataManager.Instance.ExecuteQueryReturnTable(sql);

            foreach (DataRow drall in dtall.Rows)
            {
                string tradeId = drall["JieSuanDesc"].ToString();
                // Rows marked "FromWeiXin" are skipped; for the rest, JieSuanDesc is sent as the
                // second parameter alongside the order ID.
                if (string.Equals("FromWeiXin", tradeId))
                {
                    continue;
                }
                for (int i = 0; i < 3; i++)
                {

                    // The anonymous object serializes to JSON with Param1 and Param2 keys, and
                    // that JSON is RSA-encrypted before it goes into the query string.
                    var vm = new { Param1 = orderID, Param2 = tradeId };
                    HandleResult<string> re = WebTool.GetHttpResult<string>(Settings.MemberUrl +
                                                                      "/AjaxHandler.ashx?methodName=CRMChangeHisOrderIdForQT&params=" +
                                                                      EncryptorManager.RSAEncrypt(JsonTool.Serialize(vm)), true, 20000);
                    // As with the pay center, there are at most three attempts per row, and the
                    // loop stops on the first complete success.
                    if (re.CompleteSuccess)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 改券订单号
        /// </summary>
        /// <param name="orderID"></param>
        public static void OverWriteOrderIDToCouponVerifyRecord(string orderID)
        {
            // Finds settlement rows whose Memo5 holds a non-empty order ID different from their
            // own OrderID and whose Memo2 is not '0'; Memo5 is sent as the old order ID.
            string sql = "select HisOrderJieSuan.*  from  hisorderjiesuan with(nolock) where Memo5<>'' and Memo5 is not null and Memo2<>'0' and Memo5<>OrderID and OrderID='" + EscapeSqlValue(orderID) + "'";
            DataTable dtall = DataManager.Instance.ExecuteQueryReturnTable(sql);

            // Returns before any request when nothing matches, so a repeat call after a successful
            // sync sends nothing.
            if (dtall.Rows.Count <= 0) return;

            // All matching rows go in one request, as an array of objects with newOrderID,
            // oldOrderID and CWKMName.
            JArray VipCards = new JArray();
            foreach (DataRow drall in dtall.Rows)
            {
                JObject jobj = new JObject();
                jobj.Add("newOrderID", drall["OrderID"].ToString());
                jobj.Add("oldOrderID", drall["Memo5"].ToString());
                jobj.Add("CWKMName", drall["CWKMName"].ToString());
                VipCards.Add(jobj);
            }

            for (int i = 0; i < 3; i++)
            {
                HandleResult<string> re = WebTool.GetHttpResult<string>(Settings.ServerUrl +
                                                                  "/AjaxHandler.ashx?methodName=OverWriteOrderIDToCouponVerifyRecord&params=" +
                                                                  EncryptorManager.RSAEncrypt(VipCards.ToString()), true, 20000);
                if (re.CompleteSuccess)
                {
                    // Memo5 is set equal to OrderID locally only after the server accepts the
                    // request, so a failed run leaves the rows in place for the next call to
                    // retry.
                    string sql1 = "update hisorderjiesuan set Memo5=OrderID where Memo5<>'' and Memo5 is not null  and Memo5<>OrderID and OrderID='" + EscapeSqlValue(orderID) + "'";
                    DataManager.Instance.ExecuteNonQuery(sql1);
                    break;
                }
            }
        }

        /// <summary>
        /// Only member orders that carry an open ID in BAK2 and have never been reverse-settled get
        /// a review request. The request is queued rather than sent directly.
        /// </summary>
        public static void PlaceOrderComment(HisOrderInfo orderInfo)
        {
            //请求订单点评三步曲
            //(1)获取会员微信openId.
            //(2)请求微信平台获取微信昵称和头像.
            //(3)请求微信功能平台，记录订单点评所需信息.
            if (object.Equals(null, orderInfo)
                || orderInfo.IsMember == false
                || orderInfo.FanJieSuanNum > 0
                || string.IsNullOrWhiteSpace(orderInfo.BAK2)) //BAK2 == MemberOpenID
            {
                //订单信息不存在则直接返回
                //非会员下单
                //订单有发生过反结算
                //不是微信会员
                return;
            }
            // Only GroupID and StoreID from this object are used in the URL; OrderID and MemberID
            // are read from orderInfo again.
            var vm = new
            {
                GroupID = UserManager.CurrentGroupID,
                StoreID = UserManager.CurrentStoreID,
                OrderID = orderInfo.UID,
                MemberID = orderInfo.BAK2
            };
            // Queued as a GET with JSON content type and an empty body.
            RequestQueue.GetInstance.AddRequestToQueue(Settings.WeiXinUrl + "/AjaxHandler.ashx?methodName=PlaceOrderPinglun&GroupID=" + vm.GroupID + "&StoreID=" + vm.StoreID + "&OrderID=" + orderInfo.UID + "&MemberID=" + orderInfo.BAK2, "GET", "application/json", "");
            // With the setting at its default "0", the request stays in the queue for a later
            // send.
            if (Settings.GetSystemConfig("IsPlaceOrderCommentImmediately", "0") == "1")
            {
                RequestQueue.GetInstance.CallInterfaceAsync();
            }
        }

        /// <summary>
        /// 添加结算方式
        /// </summary>
        /// <param name="orderID">订单ID</param>
        /// <param name="cwkmID">财务科目ID</param>
        /// <param name="cwkmName">财务科目名称（服务器有时不同步）</param>
        /// <param name="shoudao">此次付款应收多少钱：默认为应付金额（OrderInfo.TotalMoney，减去服务费，减去优惠的金额）</param>
        /// <param name="shishou">此次付款实收多少钱：默认为zhaolin=应收-实收</param>
        /// <param name="desc"></param>
        /// <param name="memo1"></param>
        /// <param name="memo2">判断结算方式是否有效</param>
        /// <param name="memo3"></param>
        /// <returns></returns>
        public static bool AddJieSuan(string orderID, string cwkmID, string cwkmName, decimal shoudao, decimal shishou, string desc, string memo1, string memo2, string memo3)
        {
            // The order is read only to copy its UID and order code; the store and user come from
            // the logged-in user.
            Dictionary<string, object> hisInfo = DataTool.GetOrderInfo(orderID);
            OrderInfo orderInfo = EntityTool.ToEntity<OrderInfo>(hisInfo);
            SysGroupUser user = UserManager.CurrentUser;
            string now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");

            var m = new Dictionary<string, object>();

            // The "N" format gives 32 hex digits with no hyphens.
            m["UID"] = System.Guid.NewGuid().ToString("N");
            m["StoreID"] = user.StoreID;

            m["OrderID"] = orderInfo.UID;
            m["OrderCode"] = orderInfo.OrderCode;
            m["CWKMID"] = cwkmID;

            m["CWKMName"] = cwkmName;
            // Both amounts are formatted first, and the change is then computed from the formatted
            // values: a received amount of 100 and an actual amount of 88 give ZhaoLingMoney 12.
            m["ShouDaoMoney"] = Formatter.GetMoneyFormatter(shoudao);
            m["ShiShouMoney"] = Formatter.GetMoneyFormatter(shishou);
            m["ZhaoLingMoney"] = Formatter.GetMoneyFormatter(Convert.ToDecimal(m["ShouDaoMoney"]) - Convert.ToDecimal(m["ShiShouMoney"]));

            //结算方式类型 ； 0 现金 1信用卡 2会员卡'
            m["JieSuanType"] = 0;
            m["JieSuanDesc"] = desc;
            m["JieSuanOrder"] = GetMaxJieSuanOrder(orderInfo.UID);
            // New payment rows are always valid; RemovePayManner later either flags them invalid
            // or deletes them.
            m["IsValid"] = 1;
            m["Memo1"] = memo1;
            m["Memo2"] = memo2;
            m["Memo3"] = memo3;

            m["AddUser"] = user.UID;
            m["AddTime"] = now;

            m["UpdateUser"] = user.UID;
            m["UpdateTime"] = now;

            // The row is serialized to JSON and passed to the generic Insert as a one-element
            // array.
            string json = JsonTool.Serialize(m);
            return DataManager.Instance.Insert("OrderJieSuan", new[] { json });
        }

        /// <summary>
        /// 删除付款方式
        /// 1、如果关账之前发生的付款方式，删除标志设置为0
        /// 2、之后发生的付款方式则删除
        /// 删除付款方式时相关付款方式也要删除
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="jieSuanID"></param>
        /// <returns></returns>
        public static bool RemovePayManner(string orderID, string jieSuanID, string related, out string errorMessage)
        {
            // errorMessage is filled only when the lookup itself fails. A missing or already
            // invalid row returns true with an empty message.
            errorMessage = "";
            // Only valid rows are found, so removing a payment that is already invalid counts as
            // done.
            DataTable dtJieSuan = DataTool.GetTable("OrderJieSuan", "UID='" + EscapeSqlValue(jieSuanID) + "' AND IsValid = 1");
            if (object.Equals(null, dtJieSuan))
            {
                errorMessage = "数据查询错误";
                return false;
            }
            if (dtJieSuan.Rows.Count <= 0)
            {
                return true;
            }

            OrderJieSuan jieSuan = EntityTool.ToEntity<OrderJieSuan>(dtJieSuan.Rows[0]);
            if (object.Equals(null, jieSuan))
            {
                return true;
            }
            //关账操作将memo2标记为1
            string isBeforEnded = jieSuan.Memo2;

            List<string> sqls = new List<string>();

            // A Memo2 of "1" marks a payment made before the bill was closed: that row and the
            // related one are kept and flagged invalid. Any other value, including empty, deletes
            // them outright.
            bool isTrue = Equals(isBeforEnded, "1");
            if (isTrue)
            {
                //如果关账之前发生的才标记为无效
                //否则施行删除
                string sql = "UPDATE OrderJieSuan SET IsValid = 0,UpdateTime='" + (DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")) +
                             "' WHERE UID = '" + EscapeSqlValue(jieSuanID) + "'";
                sqls.Add(sql);

                // The related payment, when given, is treated the same way as the main one and
                // goes into the same batch.
                if (!string.IsNullOrEmpty(related))
                {
                    string sql1 = "UPDATE OrderJieSuan SET IsValid = 0,UpdateTime='" + (DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")) +
                        "' WHERE UID = '" + EscapeSqlValue(related) + "'";
                    sqls.Add(sql1);
                }
            }
            else
            {
                string sql = "DELETE FROM OrderJieSuan WHERE UID = '" + EscapeSqlValue(jieSuanID) + "'";
                sqls.Add(sql);

                if (!string.IsNullOrEmpty(related))
                {
                    string sql1 = "DELETE FROM OrderJieSuan WHERE UID = '" + EscapeSqlValue(related) + "'";
                    sqls.Add(sql1);
                }
            }

            // The statements for the main and related rows run together in one ExecuteBatch call.
            return sqls.Count > 0 ? DataManager.Instance.ExecuteBatch(sqls) : true;
        }

        /// <summary>
        /// 增加菜品赠送记录
        /// </summary>
        /// <param name="orderDish"></param>
        /// <param name="number"></param>
        /// <param name="zengsongReson"></param>
        /// <returns></returns>
        public static bool AddZengSong(OrderZhuoTaiDish orderDish, decimal number, string zengsongReson)
        {
            // Each call records one gift entry with the given quantity and reason;
            // PackageDishDetailID is left empty and TZSNum is 0.
            string now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");

            var m = new Dictionary<string, object>();
            m["UID"] = System.Guid.NewGuid().ToString("N");

            m["OrderID"] = orderDish.OrderID;
            m["StoreID"] = orderDish.StoreID;
            m["OrderZhuoTaiID"] = orderDish.OrderZhuoTaiID;
            m["OrderZhuoTaiDishID"] = orderDish.UID;
            m["IsPackage"] = orderDish.IsPackage;
            m["PackageDishDetailID"] = "";
            m["ZengSongDesc"] = zengsongReson;
            m["DishNum"] = number;
            m["TZSNum"] = 0;
            m["AddTime"] = now;
            m["AddUser"] = UserManager.CurrentUserID;

            string json = JsonTool.Serialize(m);
            // Written through the same JSON insert path as AddJieSuan.
            return DataManager.Instance.Insert("OrderZengSongDish", new[] { json });
        }

        #endregion
    }
}
