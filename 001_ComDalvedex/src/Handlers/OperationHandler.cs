/*
 * Builds lists of SQL statements for order and dish changes in quick-meal service, runs each list
 * through DataManager.Instance.ExecuteBatch, and reports the outcome in a HandleResult.
 * KaiTaiForQuickMeal opens an order with one table row. AddOrderDishForQuickMeal calls it when it
 * gets a blank order or table ID, then inserts a priced dish row. The delete methods remove
 * dishes, package details and gift rows for a table or a dish, and ResumeOrder undoes member and
 * discount state once an order has no dishes left. Package choices are written by
 * GetSelectPackageDishSQLs, which ConfirmSelectPackageDish and the
 * AddOrderDishForPrepositiveCoupon path share.
 */
using System;
using System.Collections.Generic;
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Newtonsoft.Json.Linq;

namespace Com.Dalvedex.Handlers
{
    /// <summary>
    /// 操作类
    /// </summary>
    public partial class OperationHandler
    {

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal; for example
        /// O'Neil becomes O''Neil. A null input returns null through the ?. operator, and string
        /// concatenation then treats it as empty.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// 快餐自动开台
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public HandleResult KaiTaiForQuickMeal(string userID, int orderSource = 1)
        {
            // Opens a new order: an OrderInfo row with zeroed money fields, one OrderZhuoTai row
            // with an empty ZhuoTaiID and ZhuoTaiName, and an automatic discount row when one is
            // produced. All rows are sent in a single ExecuteBatch call. On success Data holds the
            // OrderZhuoTai, whose OrderID and UID AddOrderDishForQuickMeal reads back.
            HandleResult result = new HandleResult();

            // The "N" format gives 32 hex digits without hyphens. This one ID links the OrderInfo
            // row, the OrderZhuoTai row and the discount row.
            string orderID = Guid.NewGuid().ToString("N");
            List<string> sqls = new List<string>();

            // The user's TrueName is stored both as the order's AddName and as the table row's
            // WaiterName.
            SysGroupUser userInfo =
                QianTai.GetGroupUser(
                    userID);
            OrderInfo orderInfo = new OrderInfo();
            orderInfo.UID = orderID;
            orderInfo.StoreID = UserManager.CurrentStoreID;
            orderInfo.OrderCode = QianTai.GenOrderCode();
            orderInfo.TMLCID = "";
            orderInfo.IsMember = false;
            orderInfo.IsFromWeb = false;
            orderInfo.PriceType = 1;
            orderInfo.TotalPeopleNum = 1;
            orderInfo.MemberID = "";
            orderInfo.MemberName = "";
            orderInfo.MemberLevel = 0;
            // The new order is given the 已点单 value of OrderInfo.E_ORDER_STATUS.
            orderInfo.OrderStatus = (byte)OrderInfo.E_ORDER_STATUS.已点单;
            orderInfo.PreordainTypeID = "";
            orderInfo.PreordainID = "";
            orderInfo.OrderYuanShiMoney = 0;
            orderInfo.OrderCostMoney = 0;
            orderInfo.OrderShiJiMoney = 0;
            orderInfo.OrderZheKouMoney = 0;
            orderInfo.OrderYouMianMoney = 0;
            orderInfo.OrderMoLingMoney = 0;
            orderInfo.OrderMemberMoney = 0;
            orderInfo.FaPiaoMoney = 0;
            orderInfo.OrderDesc = "";
            orderInfo.IsMerge = false;
            orderInfo.MergeTag = "";
            orderInfo.BeginTime = DateTime.Now;
            orderInfo.EndTime = DateTime.Now;
            orderInfo.FanJieSuanNum = 0;
            orderInfo.SongDanNum = 0;
            orderInfo.Source = orderSource;
            orderInfo.AddUser = userID;
            orderInfo.AddTime = DateTime.Now;
            orderInfo.AddName = userInfo.TrueName;
            orderInfo.UpdateUser = userID;
            orderInfo.UpdateTime = DateTime.Now;
            orderInfo.Memo = "";
            orderInfo.TaiKaHao = "";
            orderInfo.JieSuanUserID = "";
            orderInfo.JieSuanUserName = "";
            orderInfo.BanCiHaoID = "";
            orderInfo.LianTaiMark = "";
            sqls.Add(orderInfo.InsertSql);

            OrderZhuoTai orderZhuoTai = new OrderZhuoTai();
            orderZhuoTai.UID = Guid.NewGuid().ToString("N");
            orderZhuoTai.StoreID = UserManager.CurrentStoreID;
            orderZhuoTai.OrderID = orderID;
            orderZhuoTai.ZhuoTaiID = "";
            orderZhuoTai.ZhuoTaiName = "";
            orderZhuoTai.ZTPeopleNum = 1;
            orderZhuoTai.ZhuoTaiDishOrder = 0;
            orderZhuoTai.Memo = "0";
            orderZhuoTai.AddUser = userID;
            orderZhuoTai.AddTime = DateTime.Now;
            orderZhuoTai.UpdateUser = userID;
            orderZhuoTai.UpdateTime = DateTime.Now;
            orderZhuoTai.WaiterID = userID;
            orderZhuoTai.WaiterName = userInfo.TrueName;
            sqls.Add(orderZhuoTai.InsertSql);

            // Built from the fully filled orderInfo; when it returns null, no discount row joins
            // the batch.
            OrderZheKou orderZheKou = BusinessHandler.Instance.GetNewAutoZheKouObj(orderInfo);
            if (!object.Equals(null, orderZheKou))
            {
                sqls.Add(orderZheKou.InsertSql);
            }

            // Only a true result from ExecuteBatch sets ResultCode to 0 and Data. Otherwise
            // Message carries the failure text and Data stays unset.
            if (DataManager.Instance.ExecuteBatch(sqls.ToArray()))
            {
                result.ResultCode = 0;
                result.Data = orderZhuoTai;
            }
            else
            {
                result.Message = "开台操作失败！";
            }

            return result;
        }

        /// <summary>
        /// 设置台卡
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="taiKa"></param>
        /// <returns></returns>
        public HandleResult SetTaiKa(string orderID, string taiKa)
        {
            // Writes the same taiKa value into OrderInfo.TaiKaHao and into ZhuoTaiName of every
            // OrderZhuoTai row with that OrderID. Both updates stamp the current user and time and
            // go in one batch. In the time format the T is not a format specifier, so it is copied
            // literally between the date and the time.
            HandleResult result = new HandleResult();
            List<string> sqls = new List<string>();
            sqls.Add("Update OrderInfo SET TaiKaHao= '" + EscapeSqlValue(taiKa) + "',UpdateUser='" +
                                     UserManager.CurrentUserID + "',UpdateTime='" +
                                     DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "' WHERE UID = '" + EscapeSqlValue(orderID) + "'");
            sqls.Add("Update OrderZhuoTai SET ZhuoTaiName= '" + EscapeSqlValue(taiKa) + "',UpdateUser='" +
                                     UserManager.CurrentUserID + "',UpdateTime='" +
                                     DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "' WHERE OrderID = '" + EscapeSqlValue(orderID) +
                                     "'");
            if (DataManager.Instance.ExecuteBatch(sqls.ToArray()))
            {
                result.ResultCode = 0;
            }
            else
            {
                result.Message = "数据操作失败！";
            }

            return result;
        }

        /// <summary>
        /// 单独删除品项及其附属品
        /// </summary>
        /// <param name="orderDishID"></param>
        /// <returns></returns>
        public HandleResult DeleteOrderDish(string orderDishID)
        {
            // Only a dish still in the wait status can be deleted. Any other status returns the
            // 品项已送单 message and changes nothing.
            HandleResult result = new HandleResult();
            OrderZhuoTaiDish dish = QianTai.GetOrderZhuoTaiDish(orderDishID);
            if (dish.DishStatusID != (int)E_ORDER_DISH_STATUS.wait)
            {
                result.Message = "品项已送单，不能删除！";
                return result;
            }

            // Removes the dish row and every row whose ParentID equals its UID. IFNULL maps a null
            // ParentID to '', so rows without a parent never match. Package details and gift rows
            // are removed only for the main dish UID.
            string sql1 = "DELETE FROM OrderZhuoTaiDish WHERE UID = '" + dish.UID + "' OR IFNULL(ParentID,'')='" +
                          dish.UID + "'";
            string sql2 = "DELETE FROM OrderPackageDishDetail WHERE OrderZhuoTaiDishID = '" + dish.UID + "'";
            string sql3 = "DELETE FROM OrderZengSongDish  WHERE OrderZhuoTaiDishID = '" + dish.UID + "'";
            if (DataManager.Instance.ExecuteBatch(new string[] { sql1, sql2, sql3 }))
            {
                result.ResultCode = 0;
            }
            else
            {
                result.Message = "数据库操作失败";
            }

            return result;
        }

        /// <summary>
        /// 删除订单台下所有品项
        /// </summary>
        /// <param name="orderZhuoTaiID">台位ID</param>
        /// <returns></returns>
        public HandleResult DeleteAllOrderDish(string orderZhuoTaiID)
        {
            // Clears a table's dishes with three statements in one batch. Success is reported
            // through CompleteSuccess and failure through SetFail.
            HandleResult result = new HandleResult();
            //删除主品项
            string dishSql = @"DELETE FROM OrderZhuoTaiDish 
                                WHERE OrderZhuoTaiID = '" +
                             EscapeSqlValue(orderZhuoTaiID) + @"' 
                                AND DishStatusID <> 1 AND IFNULL(Memo7,'') = ''";
            //删除可选附属品
            string packageSql = @"DELETE FROM OrderPackageDishDetail 
                                WHERE OrderZhuoTaiID = '" + EscapeSqlValue(orderZhuoTaiID) +
                                @"' 
                                   AND DishStatusID <> 1 AND OrderZhuoTaiDishID NOT IN 
                                       (SELECT UID FROM OrderZhuoTaiDish WHERE DishStatusID <> 1 AND IFNULL(Memo7,'') <> '')";
            //删除赠送明细
            string zengSongSql = @"DELETE FROM OrderZengSongDish 
                                WHERE OrderZhuoTaiID = '" + EscapeSqlValue(orderZhuoTaiID) + @"'
                                    AND OrderZhuoTaiDishID NOT IN (SELECT UID FROM OrderZhuoTaiDish)";
            // dishSql keeps rows with DishStatusID 1 and rows with a non-empty Memo7. packageSql
            // removes details whose status is not 1, unless their dish is one of the non-status-1
            // rows with a non-empty Memo7, so dishes that dishSql keeps also keep their details.
            // zengSongSql removes this table's gift rows whose dish UID is no longer in
            // OrderZhuoTaiDish; when it runs after dishSql, this covers the dishes just deleted.
            if (DataManager.Instance.ExecuteBatch(new string[] { dishSql, packageSql, zengSongSql }))
            {
                result.CompleteSuccess = true;
            }
            else
            {
                result.SetFail("数据库操作失败");
            }

            return result;
        }

        /// <summary>
        /// 删除订单台下所有品项(返回OrderInfo的相关结果)
        /// </summary>
        /// <param name="orderZhuoTaiID">台位ID</param>
        /// <returns></returns>
        public HandleResult DeleteAllOrderDishReturnOrderInfo(string orderID, string orderZhuoTaiID)
        {
            // Runs the same three deletes as DeleteAllOrderDish, scoped only by orderZhuoTaiID.
            // orderID is used only after the deletes succeed.
            HandleResult result = new HandleResult();
            //删除主品项
            string dishSql = @"DELETE FROM OrderZhuoTaiDish 
                                WHERE OrderZhuoTaiID = '" +
                             EscapeSqlValue(orderZhuoTaiID) + @"' 
                                AND DishStatusID <> 1 AND IFNULL(Memo7,'') = ''";
            //删除可选附属品
            string packageSql = @"DELETE FROM OrderPackageDishDetail 
                                WHERE OrderZhuoTaiID = '" + EscapeSqlValue(orderZhuoTaiID) +
                                @"' 
                                   AND DishStatusID <> 1 AND OrderZhuoTaiDishID NOT IN 
                                       (SELECT UID FROM OrderZhuoTaiDish WHERE DishStatusID <> 1 AND IFNULL(Memo7,'') <> '')";
            //删除赠送明细
            string zengSongSql = @"DELETE FROM OrderZengSongDish 
                                WHERE OrderZhuoTaiID = '" + EscapeSqlValue(orderZhuoTaiID) + @"'
                                    AND OrderZhuoTaiDishID NOT IN (SELECT UID FROM OrderZhuoTaiDish)";
            // ResumeOrder runs before the order is re-read, so the returned GetOrderRelatedInfo
            // result reflects any member or discount reset. The local result is returned only on
            // failure.
            if (DataManager.Instance.ExecuteBatch(new string[] { dishSql, packageSql, zengSongSql }))
            {
                ResumeOrder(orderID);
                //返回与此订单最新的信息
                return BusinessHandler.Instance.GetOrderRelatedInfo(orderID);
            }
            else
            {
                result.SetFail("数据库操作失败");
            }

            return result;
        }

        public void ResumeOrder(string orderID)
        {
            // Does nothing while the order still has any dish. Once the list is empty, it unlinks
            // the member if IsMember is set, deletes the order's discount, and may reset YouMian.
            List<OrderZhuoTaiDish> dishes = BusinessHandler.Instance.GetOrderZhuoTaiDishes(orderID);
            if (dishes.Count <= 0)
            {
                OrderInfo orderInfo = BusinessHandler.Instance.GetOrderInfo(orderID);
                //恢复会员信息
                if (orderInfo.IsMember)
                {
                    CancelRelatedMember(orderID);
                }
                //恢复整单优免促折
                ZheKouHandler.Instance.DeleteZheKou(orderID);
                // orderInfo was read before DeleteZheKou ran, so this test sees the discount,
                // YouMian and MoLing amounts from before removal. Any one of them being non-zero
                // triggers YouMian(orderID, 0).
                if (orderInfo.OrderZheKouMoney != 0 || orderInfo.OrderYouMianMoney != 0 || orderInfo.OrderMoLingMoney != 0)
                {
                    YouMian(orderID, 0);
                }
            }
        }

        /// <summary>
        /// 删除套餐品项下所有子品项
        /// </summary>
        /// <param name="OrderZhuoTaiDishID"></param>
        /// <returns></returns>
        public HandleResult DeleteAllPackageDish(string OrderZhuoTaiDishID)
        {
            // Deletes one dish's package details whose status is not 1, using the same Memo7
            // subquery as DeleteAllOrderDish. Nothing is removed when the dish itself has a status
            // other than 1 and a non-empty Memo7. It runs one statement through ExecuteNonQuery
            // rather than a batch.
            HandleResult result = new HandleResult();
            string packageSql = @"DELETE FROM OrderPackageDishDetail 
                                WHERE OrderZhuoTaiDishID = '" +
                                EscapeSqlValue(OrderZhuoTaiDishID) +
                                @"' 
                                   AND DishStatusID <> 1 AND OrderZhuoTaiDishID NOT IN 
                                       (SELECT UID FROM OrderZhuoTaiDish WHERE DishStatusID <> 1 AND IFNULL(Memo7,'') <> '')";

            if (DataManager.Instance.ExecuteNonQuery(packageSql))
            {
                result.CompleteSuccess = true;
            }
            else
            {
                result.SetFail("数据库操作失败");
            }

            return result;
        }

        /// <summary>
        /// 快餐自动开台并增加菜品
        /// </summary>
        /// <param name="dishID"></param>
        /// <returns></returns>
        public HandleResult AddOrderDishForQuickMealAuotKaiTai(string dishID, decimal dishNum, string userID, int orderSource = 1)
        {
            // Blank order and table IDs make AddOrderDishForQuickMeal open a new order first.
            // dishSource keeps its default of 0.
            return AddOrderDishForQuickMeal("", "", dishID, dishNum, userID, orderSource);
        }

        /// <summary>
        /// 快餐模式增加一个品
        /// </summary>
        /// <param name="dishID"></param>
        /// <param name="orderSource">订单来源</param>
        /// <param name="dishSource">品项来源</param>
        /// <returns></returns>
        public HandleResult AddOrderDishForQuickMeal(string orderID, string orderZhuoTaiID, string dishID, decimal dishNum, string userID, int orderSource = 1, int dishSource = 0)
        {
            Log.WriteLog("AddOrderDishForQuickMeal Begin==:" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss:fff"));
            // Steps run in this order: stock check, opening an order if needed, building the row
            // from BaseDish, one insert batch with any package details, then order-wide discounts
            // and a re-read of the dish.
            HandleResult result = new HandleResult();

            GuQing guqing = new GuQing();
            // The check gets a quantity of 1 and the incoming orderZhuoTaiID, which is still blank
            // when a new order is about to be opened. A ResultCode of 1 is returned unchanged and
            // stops the add.
            HandleResult guqingResult = guqing.JudgeGuQingBeforeDianDan(orderZhuoTaiID, dishID, 1m, true);
            if (1 == guqingResult.ResultCode)
            {
                return guqingResult;
            }
            // If either ID is blank, a new order is opened and both IDs are replaced by those of
            // its OrderZhuoTai. A supplied orderID paired with a blank orderZhuoTaiID is therefore
            // not used.
            if ((string.IsNullOrWhiteSpace(orderID)) || (string.IsNullOrWhiteSpace(orderZhuoTaiID)))
            {
                HandleResult resultKaiTai = KaiTaiForQuickMeal(userID, orderSource);
                if (!resultKaiTai.CompleteSuccess)
                {
                    return resultKaiTai;
                }
                // The as cast yields null for anything but an OrderZhuoTai, and that case ends
                // with the 开台失败 message.
                OrderZhuoTai orderZhuoTai = resultKaiTai.Data as OrderZhuoTai;
                if (!object.Equals(null, orderZhuoTai))
                {
                    orderID = orderZhuoTai.OrderID;
                    orderZhuoTaiID = orderZhuoTai.UID;
                }
                else
                {
                    result.Message = "开台失败";
                    return result;
                }
            }
            //得到指定菜品的所有信息
            BaseDish dish = BaseDataHandler.Instance.GetBaseDish(dishID);

            OrderZhuoTaiDish tzs = new OrderZhuoTaiDish();
            tzs.UID = Guid.NewGuid().ToString("N");
            tzs.StoreID = UserManager.CurrentStoreID;
            tzs.OrderID = orderID;
            tzs.OrderZhuoTaiID = orderZhuoTaiID;
            tzs.DishID = dishID;
            string dishName = dish.DishName;
            // The spec name is appended in parentheses only when SpecsDishUID is non-null but
            // blank and SpecsName has non-blank text. For example, DishName Tea with SpecsName
            // Large becomes Tea(Large).
            dishName += 
                dish.SpecsDishUID != null &&
                string.IsNullOrWhiteSpace(dish.SpecsDishUID.Trim()) &&
                dish.SpecsName != null && !string.IsNullOrWhiteSpace(dish.SpecsName.Trim())
                ? "(" + dish.SpecsName + ")"
                : "";
            tzs.DishName = dishName;
            tzs.DishTypeID = dish.TypeID;
            tzs.DishTypeName = dish.TypeName;
            tzs.UnitID = dish.UnitID;
            tzs.UnitName = dish.UnitName;
            tzs.DishNum = dishNum;
            tzs.DishTuiCaiNum = 0;
            tzs.DishZengSongNum = 0;
            // DishNumOK is the inverse of ChangeWeight.
            if (dish.ChangeWeight)
            {
                tzs.DishNumOK = false;
            }
            else
            {
                tzs.DishNumOK = true;
            }
            tzs.DishTZS = 0;
            tzs.OriginPrice = dish.SalePrice;
            tzs.DishWebPrice = dish.WebPrice;
            tzs.DishZheKouMoney = 0;
            tzs.DishPrice = dish.SalePrice;
            BaseDishCuXiao cuxiao = BaseDataHandler.Instance.GetBaseDishCuXiao(dish.CuXiaoUID);
            // msg receives CanApplyShiTeJia's text. The && chain stops early when the
            // IsUseShiTeJia config is not "1" or no BaseDishCuXiao was found, leaving msg empty
            // and taking the ordinary price branch.
            string msg = "";
            //判断是否参与特价品
            if (Settings.GetSystemConfig("IsUseShiTeJia", "0") == "1" && !object.Equals(null, cuxiao) &&
                QianTai.CanApplyShiTeJia(orderID, tzs.UID, dishNum, out msg))
            {
                // In the new mode the sale price stays and the gap becomes discount money:
                // SalePrice 30, VipPrice 25 and DishNum 2 give DishZheKouMoney 10. In the old mode
                // DishPrice itself becomes 25 and no discount money is recorded.
                if (Settings.GetSystemConfig("IsUseShiTeJiaNewMode", "0") == "1")
                {
                    tzs.DishVIPPrice = dish.VipPrice;
                    tzs.DishZheKouMoney = (tzs.DishPrice - tzs.DishVIPPrice) * tzs.DishNum;
                }
                else
                {
                    tzs.DishPrice = dish.VipPrice;
                    tzs.DishVIPPrice = tzs.DishPrice;
                }

                tzs.IsTeJia = true;
                tzs.ShiTeJiaParam = cuxiao.UID;
                tzs.ActivityMode = cuxiao.ActivityShare;

            }
            else
            {
                // Without a special price the VIP price equals the sale price, and ActivityMode is
                // 1.
                tzs.DishVIPPrice = tzs.DishPrice;
                tzs.IsTeJia = false;
                tzs.ShiTeJiaParam = "";
                tzs.ActivityMode = 1;
            }
            tzs.ActivityParam = "";
            tzs.ActivityTimes = 0;
            tzs.DishZuoFaMoney = 0;
            // The total is price times quantity plus method money, formatted and then adjusted by
            // GetMoneyBaseUnit for the unit name. In the new-mode example, 30 × 2 + 0 = 60 goes
            // into those calls, and DishPaidMoney is that total minus 10.
            decimal totalMoney = QianTai.GetMoneyBaseUnit(Formatter.GetMoneyFormatter(tzs.DishPrice * tzs.DishNum + tzs.DishZuoFaMoney), dish.UnitName);
            tzs.DishTotalMoney = totalMoney;
            tzs.DishPaidMoney = tzs.DishTotalMoney - tzs.DishZheKouMoney;
            tzs.DishCostMoney = dish.CostMoney;
            tzs.DishTiChengMoney = dish.TiChengPrice;
            tzs.DishStatusDesc = "";
            // The dish is inserted directly in the HaveCooked status.
            tzs.DishStatusID = (byte)E_DISH_STATUS.HaveCooked;
            tzs.WaiterID = UserManager.CurrentUserID;
            tzs.WaiterName = UserManager.CurrentUserName;
            tzs.IsPackage = dish.IsPackage;
            tzs.BatchID = 1;
            tzs.DishDisplayOrder = 1;
            tzs.ShangCaiShiJian = DateTime.Now;
            tzs.IsHuaCai = false;
            string huaCaiNumMain;
            string errMsg;
            // When GenerateHuaCaiNum fails, "0000" is stored and errMsg is not used.
            tzs.HuaCaiNum = QianTai.GenerateHuaCaiNum(out huaCaiNumMain, out errMsg) ? huaCaiNumMain : "0000";
            tzs.IsTemp = dish.IsTemp;
            tzs.ZuoFaIDs = "";
            tzs.ZuoFaNames = "";
            tzs.KouWeiIDS = "";
            tzs.KouWeiNames = "";
            // Memo1 holds dishSource as a decimal string, so 0 becomes "0". Memo2 holds "1" or "0"
            // from ChangeZuofa.
            tzs.Memo1 = dishSource.ToString("d"); //来源
            tzs.Memo2 = dish.ChangeZuofa ? "1" : "0"; //可改做法
            tzs.Memo3 = "";
            tzs.Memo4 = "";
            tzs.Memo5 = "";
            tzs.Memo6 = "";
            tzs.ParentID = "";
            tzs.AddUser = UserManager.CurrentUserID;
            tzs.AddTime = DateTime.Now;
            tzs.UpdateUser = UserManager.CurrentUserID;
            tzs.UpdateTime = DateTime.Now;
            tzs.SongDanUserName = UserManager.CurrentUserName;
            tzs.SongDanTime = DateTime.Now;
            tzs.ZheKouParam = 100;
            tzs.Memo7 = "";
            tzs.Memo8 = "";
            tzs.Spec = dish.SpecsName;
            List<string> sqls = new List<string>();
            sqls.Add(tzs.InsertSql);
            //如果是套餐，则插入OrderPackageDishDetail表
            if (tzs.IsPackage)
            {
                // Package detail inserts join the dish insert in the same ExecuteBatch call.
                sqls.AddRange(QianTai.GetInsertPackageDishDetailSql(orderID, tzs.UID, orderZhuoTaiID, dishID,
                    tzs.DishStatusDesc, (E_ORDER_DISH_SOURCE)dishSource));
            }
            // After a successful write, ApplyZheKouToDish works on the whole order, then the dish
            // is re-read so the returned Dish shows any discount applied. OperationList is
            // GetDianCaiOperationList joined with commas, and Message carries msg.
            if (DataManager.Instance.ExecuteBatch(sqls))
            {
                result.Message = msg;
                result.ResultCode = 0;
                QianTai.ApplyZheKouToDish(tzs.OrderID, true);
                tzs = BusinessHandler.Instance.GetOrderZhuoTaiDish(tzs.UID);
                result.Data = new { 
                    Dish = tzs, 
                    OperationList = string.Join(",",GetDianCaiOperationList(tzs,dish)) };
            }
            else
            {
                result.Message = "数据库操作失败";
            }
            Log.WriteLog("AddOrderDishForQuickMeal End===" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"));
            return result;
        }

        /// <summary>
        /// 增加预付卷菜品
        /// </summary>
        /// <param name="dishListString"></param>
        public HandleResult AddOrderDishForPrepositiveCoupon(string orderID, string orderZhuoTaiID,
            string dishListString, int orderSource = 1, int dishSource = 0)
        {
            // Builds one OrderZhuoTaiDish per JSON array entry, in array order. Every key read
            // must be present, because the Dictionary indexer throws for a missing one. No special
            // price or discount is applied, so DishPaidMoney equals DishTotalMoney. All dish
            // inserts and package detail inserts go in one batch.
            HandleResult result = new HandleResult();
            List<Dictionary<string, object>> dishList =
                JsonTool.Deserialize<List<Dictionary<string, object>>>(dishListString);
            List<string> sqls = new List<string>();
            List<OrderZhuoTaiDish> tzss = new List<OrderZhuoTaiDish>();
            for (int i = 0; i < dishList.Count; i++)
            {
                Dictionary<string, object> dishInfo = dishList[i];

                OrderZhuoTaiDish tzs = new OrderZhuoTaiDish();
                tzs.UID = Guid.NewGuid().ToString("N");
                tzs.StoreID = UserManager.CurrentStoreID;
                tzs.OrderID = orderID;
                tzs.OrderZhuoTaiID = orderZhuoTaiID;
                tzs.DishID = dishInfo["UID"].ToString();
                string dishName = dishInfo["DishName"].ToString();
                dishName +=
                    dishInfo["SpecsDishUID"] != null &&
                    string.IsNullOrWhiteSpace(dishInfo["SpecsDishUID"].ToString().Trim()) &&
                    dishInfo["SpecsName"] != null && !string.IsNullOrWhiteSpace(dishInfo["SpecsName"].ToString().Trim())
                        ? "(" + dishInfo["SpecsName"].ToString() + ")"
                        : "";
                tzs.DishName = dishName;
                tzs.DishTypeID = dishInfo["TypeID"].ToString();
                tzs.DishTypeName = dishInfo["TypeName"].ToString();
                tzs.UnitID = dishInfo["UnitID"].ToString();
                tzs.UnitName = dishInfo["UnitName"].ToString();
                // Values pass through ToString before conversion, so a JSON number 2 and the
                // string "2" both give DishNum 2.
                tzs.DishNum = Convert.ToDecimal(dishInfo["DishNum"].ToString());
                tzs.DishTuiCaiNum = 0;
                tzs.DishZengSongNum = 0;
                // Convert.ToBoolean on the text accepts True or False, ignoring case.
                if (Convert.ToBoolean(dishInfo["ChangeWeight"].ToString()))
                {
                    tzs.DishNumOK = false;
                }
                else
                {
                    tzs.DishNumOK = true;
                }
                tzs.DishTZS = 0;
                tzs.OriginPrice = Convert.ToDecimal(dishInfo["SalePrice"].ToString());
                tzs.DishWebPrice = Convert.ToDecimal(dishInfo["WebPrice"].ToString());
                tzs.DishZheKouMoney = 0;
                tzs.DishPrice = Convert.ToDecimal(dishInfo["SalePrice"].ToString());
                tzs.DishVIPPrice = tzs.DishPrice;
                tzs.IsTeJia = false;
                tzs.ShiTeJiaParam = "";
                tzs.ActivityMode = 1;
                tzs.ActivityParam = "";
                tzs.ActivityTimes = 0;
                tzs.DishCostMoney = Convert.ToDecimal(dishInfo["CostMoney"].ToString());
                tzs.DishTiChengMoney = Convert.ToDecimal(dishInfo["TiChengPrice"].ToString());
                tzs.DishStatusDesc = "";
                tzs.DishStatusID = (byte)E_DISH_STATUS.HaveCooked;
                tzs.WaiterID = UserManager.CurrentUserID;
                tzs.WaiterName = UserManager.CurrentUserName;
                tzs.IsPackage = Convert.ToBoolean(dishInfo["IsPackage"].ToString());
                tzs.BatchID = 1;
                tzs.DishDisplayOrder = 1;
                tzs.ShangCaiShiJian = DateTime.Now;
                tzs.IsHuaCai = false;
                string huaCaiNumMain;
                string errMsg;
                tzs.HuaCaiNum = QianTai.GenerateHuaCaiNum(out huaCaiNumMain, out errMsg) ? huaCaiNumMain : "0000";
                tzs.IsTemp = Convert.ToBoolean(dishInfo["IsTemp"].ToString());
                tzs.ZuoFaIDs = dishInfo["ZuoFaIDs"].ToString();
                tzs.ZuoFaNames = dishInfo["ZuoFaNames"].ToString();
                tzs.KouWeiIDS = dishInfo["KouWeiIDS"].ToString();
                tzs.KouWeiNames = dishInfo["KouWeiNames"].ToString();
                // Method money is computed from the ZuoFaIDs already set on tzs. The total adds
                // it, plus the PeiCai money looked up for the new UID, to price × quantity: price
                // 20, quantity 2, method money 3 and no PeiCai give 43 before formatting.
                tzs.DishZuoFaMoney = QianTai.CalPriceBaseZuoFa(tzs,
                    tzs.ZuoFaIDs);
                tzs.DishTotalMoney = Formatter.GetMoneyFormatter(tzs.DishPrice * tzs.DishNum + tzs.DishZuoFaMoney +
                                                                 QianTai.GetPeiCaiMoney(
                                                                     tzs,
                                                                     BusinessHandler.Instance
                                                                         .GetPeiCaiDishesRelatedOrder(tzs.UID)));
                tzs.DishPaidMoney = tzs.DishTotalMoney;
                tzs.Memo1 = dishSource.ToString("d"); //来源
                tzs.Memo2 = Convert.ToBoolean(dishInfo["ChangeZuofa"].ToString()) ? "1" : "0"; //可改做法
                tzs.Memo3 = dishInfo["Memo3"].ToString();
                tzs.Memo4 = "";
                tzs.Memo5 = "";
                tzs.Memo6 = "";
                tzs.ParentID = "";
                tzs.AddUser = UserManager.CurrentUserID;
                tzs.AddTime = DateTime.Now;
                tzs.UpdateUser = UserManager.CurrentUserID;
                tzs.UpdateTime = DateTime.Now;
                tzs.SongDanUserName = UserManager.CurrentUserName;
                tzs.SongDanTime = DateTime.Now;
                tzs.ZheKouParam = 100;
                tzs.Memo7 = "";
                tzs.Memo8 = "";
                // The ?. lets a null SpecsName give a null Spec, whereas the other fields call
                // ToString directly.
                tzs.Spec = dishInfo["SpecsName"]?.ToString();

                sqls.Add(tzs.InsertSql);
                // tzss keeps the entities in the same order as dishList, and
                // ConfirmSelectPackageDishForPrepositiveCoupon pairs the two lists by index.
                tzss.Add(tzs);
                //如果是套餐，则插入OrderPackageDishDetail表
                if (tzs.IsPackage)
                {
                    sqls.AddRange(QianTai.GetInsertPackageDishDetailSql(orderID, tzs.UID, orderZhuoTaiID, tzs.DishID,
                        tzs.DishStatusDesc, (E_ORDER_DISH_SOURCE)dishSource));
                }
            }

            // Only the first inserted dish is checked for IsSelect = 1 package details. If it has
            // any, selection runs for every dish, and a failure there sets CompleteSuccess to
            // false with the database message.
            if (DataManager.Instance.ExecuteBatch(sqls))
            {
                //首先判断是否存在需要替换的可选配菜
                List<OrderPackageDishDetail> packageDishes =
                    EntityTool.GetEntityList<OrderPackageDishDetail>("OrderZhuoTaiDishID = '" + tzss[0].UID +
                                                                     "' AND IsSelect = 1", "", "DishDisplayOrder DESC");
                if (packageDishes.Count > 0 && !ConfirmSelectPackageDishForPrepositiveCoupon(tzss, dishListString))
                {
                    result.CompleteSuccess = false;
                    result.Message = "数据库操作失败";
                }
                else
                {
                    result.CompleteSuccess = true;
                }
            }
            else
            {
                result.Message = "数据库操作失败";
            }

            return result;
        }

        private bool ConfirmSelectPackageDishForPrepositiveCoupon(List<OrderZhuoTaiDish> orderZhuoTaiDishList,
            string dishListString)
        {
            // Pairs each inserted dish with the JSON entry at the same index and merges that
            // entry's unReplcaePackageDishList into the stored regular details. packageDishGroup
            // is passed through as is, and every dish's statements run together in one batch.
            List<string> sqls = new List<string>();
            List<Dictionary<string, object>> dishList =
                JsonTool.Deserialize<List<Dictionary<string, object>>>(dishListString);
            for (int i = 0; i < orderZhuoTaiDishList.Count; i++)
            {
                string orderZhuoTaiDishUID = orderZhuoTaiDishList[i].UID;
                string unReplcaePackageDishListString = GetUnReplaceDishListForPrepositiveCoupon(orderZhuoTaiDishUID,
                    dishList[i]["unReplcaePackageDishList"].ToString());
                string replacePackageDishGroupString = dishList[i]["packageDishGroup"].ToString();

                sqls.AddRange(GetSelectPackageDishSQLs(orderZhuoTaiDishUID, unReplcaePackageDishListString,
                    replacePackageDishGroupString, ""));
            }

            return DataManager.Instance.ExecuteBatch(sqls);
        }

        private string GetUnReplaceDishListForPrepositiveCoupon(string orderZhuoTaiDishID,
            string unReplcaePackageDishListString)
        {
            // For each stored regular detail, ZuoFaIDs, ZuoFaNames, KouWeiIDS, KouWeiNames and
            // Memo3 are copied from the first web entry with the same DishID. Stored details
            // without a match keep their values, and web entries without a stored match are
            // dropped.
            List<OrderPackageDishDetail> packageDishListExist =
                BusinessHandler.Instance.GetRegularOrderPackageDishesOrderZhuoTaiDish(orderZhuoTaiDishID);
            List<Dictionary<string, object>> webPackageDishList =
                JsonTool.Deserialize<List<Dictionary<string, object>>>(unReplcaePackageDishListString);
            for (int i = 0; i < packageDishListExist.Count; i++)
            {
                OrderPackageDishDetail packageDish = packageDishListExist[i];
                for (int j = 0; j < webPackageDishList.Count; j++)
                {
                    Dictionary<string, object> webPackageDish = webPackageDishList[j];
                    if (string.Equals(packageDish.DishID, webPackageDish["DishID"].ToString()))
                    {
                        packageDish.ZuoFaIDs = webPackageDish["ZuoFaIDs"].ToString();
                        packageDish.ZuoFaNames = webPackageDish["ZuoFaNames"].ToString();
                        packageDish.KouWeiIDS = webPackageDish["KouWeiIDS"].ToString();
                        packageDish.KouWeiNames = webPackageDish["KouWeiNames"].ToString();
                        packageDish.Memo3 = webPackageDish["Memo3"].ToString();
                        break;
                    }
                }
            }

            // The merged list goes back out as JSON because GetSelectPackageDishSQLs takes the
            // unreplaceable list as a string and deserializes it again.
            return JsonTool.Serialize(packageDishListExist);
        }

        /// <summary>
        /// 确认选择套餐品项
        /// </summary>
        /// <param name="orderZhuoTaiDishUID"></param>
        /// <param name="unReplcaePackageDishListString"></param>
        /// <param name="replacePackageDishGroupString"></param>
        /// <param name="tmlcID"></param>
        /// <returns></returns>
        public HandleResult ConfirmSelectPackageDish(string orderZhuoTaiDishUID,
            string unReplcaePackageDishListString, string replacePackageDishGroupString, string tmlcID)
        {
            // On success Data holds the dish re-read after the batch, so any raised package price
            // is visible to the caller.
            HandleResult result = new HandleResult();

            List<string> sqls = GetSelectPackageDishSQLs(orderZhuoTaiDishUID, unReplcaePackageDishListString,
                replacePackageDishGroupString, tmlcID);
            if (DataManager.Instance.ExecuteBatch(sqls))
            {
                result.Data = BusinessHandler.Instance.GetOrderZhuoTaiDish(orderZhuoTaiDishUID);
                result.CompleteSuccess = true;
            }
            else
            {
                result.SetFail("数据库操作失败");
            }

            return result;
        }

        private List<string> GetSelectPackageDishSQLs(string orderZhuoTaiDishUID,
            string unReplcaePackageDishListString, string replacePackageDishGroupString, string tmlcID)
        {
            // Returns statements without running them. First, each unreplaceable detail from the
            // JSON gets the current user and time and is written back through its UpdateSql.
            List<string> sqls = new List<string>();
            //首先将该订单品项对应的不可替换子品项保存
            List<OrderPackageDishDetail> unReplacePackageDishList =
                JsonTool.Deserialize<List<OrderPackageDishDetail>>(unReplcaePackageDishListString);
            if (unReplacePackageDishList.Count > 0)
            {
                List<string> updateSql = new List<string>();
                foreach (OrderPackageDishDetail dish in unReplacePackageDishList)
                {
                    dish.UpdateUser = UserManager.CurrentUserID;
                    dish.UpdateTime = DateTime.Now;
                    updateSql.Add(dish.UpdateSql);
                }

                sqls.AddRange(updateSql);
            }

            //保存可替换的子品项
            decimal sumAddPrice = 0;
            JArray packageDishGroup = JsonTool.Deserialize<JArray>(replacePackageDishGroupString);
            // The replaceable details are the dish's IsSelect = 1 rows ordered by AddTime, and row
            // i is paired with packageDishGroup[i]. The group array must therefore list its groups
            // in that order, with at least one group per row.
            List<OrderPackageDishDetail> replacedPackageDishes = EntityTool.GetEntityList<OrderPackageDishDetail>(
                "OrderZhuoTaiDishID='" + EscapeSqlValue(orderZhuoTaiDishUID) + "' and  IsSelect=1", "", "AddTime");
            for (int i = 0; i < replacedPackageDishes.Count; i++)
            {
                OrderPackageDishDetail replacedPackageDish = replacedPackageDishes[i];

                // Each call uses mode 1 and returns a dictionary whose "sqls" entry may be null
                // and whose "sumAddPrice" is added to the running sum.
                Dictionary<string, object> dic = GetReplacePackageDishesSql(replacedPackageDish,
                    JArray.FromObject(packageDishGroup[i]), tmlcID, 1);
                if (dic["sqls"] != null)
                {
                    sqls.AddRange((List<string>)dic["sqls"]);
                }

                sumAddPrice += Convert.ToDecimal(dic["sumAddPrice"]);
            }

            // Extra price raises the parent dish: replacements adding 3 and 2 give 5, so a
            // DishPrice of 38 becomes 43. With DishNum 2 and no method money, the total and paid
            // money become 86, and the VIP price is set to the new price. When the formatted sum
            // is 0 or less, or no row was replaced, the parent dish is left unchanged.
            if (Formatter.GetMoneyFormatter(sumAddPrice) > 0 && replacedPackageDishes.Count > 0)
            {
                OrderZhuoTaiDish orderZhuoTaiDish =
                    QianTai.GetOrderZhuoTaiDish(replacedPackageDishes[0].OrderZhuoTaiDishID);
                orderZhuoTaiDish.DishPrice = orderZhuoTaiDish.DishPrice + Formatter.GetMoneyFormatter(sumAddPrice);
                orderZhuoTaiDish.DishTotalMoney = Formatter.GetMoneyFormatter(orderZhuoTaiDish.DishPrice *
                                                                                        orderZhuoTaiDish.DishNum +
                                                                                        orderZhuoTaiDish.DishZuoFaMoney);
                orderZhuoTaiDish.DishPaidMoney = orderZhuoTaiDish.DishTotalMoney;
                orderZhuoTaiDish.DishVIPPrice = orderZhuoTaiDish.DishPrice;
                if (!object.Equals(null, orderZhuoTaiDish))
                {
                    sqls.Add(orderZhuoTaiDish.UpdateSql);
                }
            }

            return sqls;
        }
    }
}
