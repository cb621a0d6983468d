/*
 * These partial-class members edit orders and order dishes and send print jobs. Most edit methods
 * follow one path: load an entity through BusinessHandler or EntityTool, change fields, stamp
 * UpdateTime and UpdateUser with the current user, write the entity's UpdateSql through
 * DataManager, and report the outcome in a HandleResult. Dish edits recompute DishTotalMoney as
 * price times quantity plus the ZuoFa and PeiCai amounts and copy it to DishPaidMoney. They then
 * zero DishZheKouMoney or recompute it for TeJia dishes, and after the write they apply
 * QianTai.ApplyZheKouToDish to the whole order and reload the dish. Print methods build a
 * PrintMethod, call one Generate method, then PrintIt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Business;
using Newtonsoft.Json;
using Com.Dalvedex.Print;

namespace Com.Dalvedex.Handlers
{
   public partial class OperationHandler
    {
        /// <summary>
        /// 修改客史客人经理
        /// </summary>
        public HandleResult UpdateHisGuestManager(string orderID, string ManagerID, string ManagerName)
        {
            // Success is marked by ResultCode 0 here rather than by CompleteSuccess, so callers of
            // this method must check ResultCode; on failure only Message is set.
            HandleResult hs = new HandleResult();
            // Single quotes in the id are doubled so the value stays inside the quoted literal of
            // the filter, e.g. O'K becomes O''K.
            var orderInfo = EntityTool.GetEntity<HisOrderInfo>("UID = '" + orderID?.Replace("'", "''") + "'", "");
            orderInfo.ManagerID = ManagerID;
            orderInfo.ManagerName = ManagerName;
            orderInfo.UpdateTime = System.DateTime.Now;
            orderInfo.UpdateUser = UserManager.CurrentUserID;
            // The update statement is read from the entity only after the manager fields and the
            // stamps are assigned.
            if (DataManager.Instance.ExecuteNonQuery(orderInfo.UpdateSql))
            {
                hs.ResultCode = 0;
            }
            else
            {
                hs.Message = "数据库操作失败";
            }
            return hs;
        }


        /// <summary>
        /// 模拟更新账单桌台
        /// </summary>
        public HandleResult UpdateOrderZhuoTai(string orderZhuoTaiString)
        {
            HandleResult hs = new HandleResult();
            // The whole row comes from the JSON payload, so the update writes whatever field
            // values the caller sent, plus the two stamps set below.
            var orderZhuoTai = JsonTool.Deserialize<OrderZhuoTai>(orderZhuoTaiString);
            orderZhuoTai.UpdateTime = System.DateTime.Now;
            orderZhuoTai.UpdateUser = orderZhuoTai.UpdateUser = UserManager.CurrentUserID;
            if (DataManager.Instance.ExecuteNonQuery(orderZhuoTai.UpdateSql))
            {
                hs.ResultCode = 0;
                // The returned Data is the same deserialized object, carrying the new stamps.
                hs.Data = orderZhuoTai;
            }
            else
            {
                hs.Message = "数据库操作失败";
            }
            return hs;
        }

        /// <summary>
        /// Runs discount, order totals and MoLing settlement for one order as a single transaction,
        /// and returns the freshly read order only when all three succeed.
        /// </summary>
        public HandleResult UpdateOrderInfoExtra(string orderID)
        {
            HandleResult hs = new HandleResult();
            // The shared lock object from DataManager serializes this block with other code that
            // locks the same object, so no other transaction using it can interleave with these
            // three steps.
            lock (DataManager.GetLockedTransObject())
            {
                var conn = DataManager.Instance.GetConnection();
                var trans = DataManager.Instance.BeginTrans(conn);
                var cmd = conn.CreateCommand();
                // Binding the command to the transaction makes every QianTai call that receives
                // cmd run inside it.
                cmd.Transaction = trans;

                try
                {
                    // The steps run in this order and each result is stored, so all three run even
                    // when an earlier one returns false; a commit happens only if every flag is
                    // true.
                    var isOk1 = QianTai.ApplyZheKouToDish(cmd, orderID, true);
                    var isOk2 = QianTai.UpdateOrderInfo(cmd, orderID);
                    var isOk3 = QianTai.CalMoLingJieSuanMoney(cmd, orderID, true, false);
                    if (isOk1 && isOk2 && isOk3)
                    {
                        DataManager.Instance.CommitTrans(trans);
                        hs.CompleteSuccess = true;
                        // The order is read after the commit, so the returned data reflects the
                        // committed totals.
                        hs.Data = BusinessHandler.Instance.GetOrderInfo(orderID);
                    }
                    else
                    {
                        DataManager.Instance.RollbackTrans(trans);
                        hs.SetFail("计算账单数据操作失败");
                    }
                }
                catch (Exception ex)
                {
                    // An exception from any step rolls back all three, returns the message to the
                    // caller and logs the full stack trace.
                    DataManager.Instance.RollbackTrans(trans);
                    hs.SetFail(ex.Message);
                    Log.WriteLog("BusinessHandler UpdateOrderInfo():\r\n" + ex.ToString());
                }
                finally
                {
                    // The connection is closed on commit, rollback and exception paths alike.
                    DataManager.Instance.CloseConnection(conn);

                }
            }
            return hs;
        }

        /// <summary>
        /// Resets one printer's cached state to normal and then prints its self-check slip.
        /// </summary>
        public void CheckSelfPrinter(string printerID)
        {
            // The printer row is looked up by UID with single quotes doubled.
            var bPrinter = EntityTool.GetEntity<BasePrinter>("UID = '" + printerID?.Replace("'", "''") + "'", "");
            try
            {
                // Any exception from the printer lookup or the state reset is swallowed, so the
                // self-check slip is still generated and sent.
                var tools = Printer.GetPrinter(bPrinter.UID);
                tools.PrintState = E_PRINT_STATE.normal;
            }
            catch { }

            PrintMethod print = new PrintMethod();
            // The slip must be generated on the PrintMethod before PrintIt sends it.
            print.GeneratePrinterCheckSelfDanJu(bPrinter);
            print.PrintIt();
        }

        /// <summary>
        /// 打印机自检所有打印机
        /// </summary>
        public void CheckSelfAllPrinter()
        {
            // Every printer in the base list gets its own state reset and its own PrintMethod, so
            // slips are never combined into one job.
            var printers = BaseDataHandler.Instance.GetBasePrinterList();
            foreach (var bPrinter in printers)
            {
                try
                {
                    // As in the single-printer version, a failed lookup is ignored and the loop
                    // goes on to print the slip.
                    var tools = Printer.GetPrinter(bPrinter.UID);
                    tools.PrintState = E_PRINT_STATE.normal;
                }
                catch { }

                PrintMethod print = new PrintMethod();
                print.GeneratePrinterCheckSelfDanJu(bPrinter);
                print.PrintIt();
            }
        }

        public bool HasRight(string userUID, int right)
        {
            // The integer is turned into text and parsed case-insensitively; a numeric string like
            // "5" parses to (E_SYSTEM_RIGHT)5 even if no named member has that value.
            var eRight = (E_SYSTEM_RIGHT)Enum.Parse(typeof(E_SYSTEM_RIGHT), right.ToString(), true);
            return BaseDataHandler.Instance.HasRight(userUID, eRight);
        }


        /// <summary>
        /// 打印对账单
        /// </summary>
        public bool PrintDuiZhangDanForZhuoTai(string orderID, string printDeskID)
        {
            // Looks up the desk by order and desk id; a null result returns false and nothing is
            // printed.
            var orderZhuoTai = BusinessHandler.Instance.GetOrderZhuoTai(orderID, printDeskID);
            if (object.Equals(null, orderZhuoTai))
            {
                return false;
            }
            var print = new PrintMethod();
            var dicInfo = orderZhuoTai.ToDictionary();
            // The statement is built from the desk's dictionary form, then sent by PrintIt.
            print.GenerateDuiZhangDan(dicInfo, 1, false);
            print.PrintIt();

            return true;
        }


        /// <summary>
        /// 打印对账单
        /// </summary>
        public bool PrintDuiZhangDan(string orderID)
        {
            Dictionary<string, Object> dicInfo;
            // Current desks are tried first; only when none exist are historical desks read. Only
            // the first entry of whichever list is used, so an order with two desks prints only
            // the first.
            var orderZhuoTais = BusinessHandler.Instance.GetOrderZhuoTais(orderID);
            if (orderZhuoTais.Count > 0)
            {
                dicInfo = orderZhuoTais[0].ToDictionary();
            }
            else
            {
                var hisOrderZhuoTais = BusinessHandler.Instance.GetHisOrderZhuoTais(orderID);
                if (hisOrderZhuoTais.Count <= 0)
                {
                    // False means neither current nor historical desks were found.
                    return false;
                }
                dicInfo = hisOrderZhuoTais[0].ToDictionary();
            }

            var print = new PrintMethod();

            print.GenerateDuiZhangDan(dicInfo, 1, false);
            print.PrintIt();

            return true;
        }


        /// <summary>
        /// 打印结账单
        /// </summary>
        public bool PrintJieZhangDan(string orderID, bool isOpenQianXiang, bool iBuDa = false)
        {
            // Generation and printing run on a background task, so the method returns true at once
            // and that value says nothing about whether printing worked.
            Task.Factory.StartNew(() =>
            {
                var print = new PrintMethod();

                print.GenerateJieZhangDan(orderID, isOpenQianXiang, false, false, iBuDa);
                print.PrintIt();
            });

            return true;
        }

        /// <summary>
        /// 打印发票凭证小票
        /// </summary>
        public bool PrintFaPiaoVocher(string orderID, decimal faPiaoMoney)
        {
            // Only historical orders are handled; a missing one returns false before anything is
            // written.
            var hisOrderInfo = BusinessHandler.Instance.GetHisOrderInfo(orderID);
            if (object.Equals(null, hisOrderInfo))
            {
                return false;
            }
            // The amount is normalized by the money formatter before it is stored and before the
            // positive check below.
            hisOrderInfo.FaPiaoMoney = Formatter.GetMoneyFormatter(faPiaoMoney);
            hisOrderInfo.UpdateUser = UserManager.CurrentUserID;
            hisOrderInfo.UpdateTime = System.DateTime.Now;
            // Update must report at least one affected row, otherwise false is returned and
            // nothing prints.
            if (hisOrderInfo.Update() <= 0)
            {
                return false;
            }
            // A zero or negative amount is saved but prints nothing, and the method still returns
            // true.
            if (hisOrderInfo.FaPiaoMoney > 0)
            {

                // WXIsEnableInvoice is checked first and wins over IsStartGettingVouchers; with
                // both left at their default "0" nothing prints.
                if (Settings.GetSystemConfig("WXIsEnableInvoice", "0") == "1")
                {
                    var print = new PrintMethod();
                    // This path reuses the JieZhangDan generator with extra flags instead of the
                    // voucher generator used below.
                    print.GenerateJieZhangDan(orderID, false, false, false, true, true);
                    print.PrintIt();
                }
                else if (Settings.GetSystemConfig("IsStartGettingVouchers", "0") == "1")
                {
                    var print = new PrintMethod();
                    print.GenerateFaPiaoVocher(orderID);
                    print.PrintIt();
                }
            }


            return true;
        }


        /// <summary>
        /// 打开钱箱
        /// </summary>
        public HandleResult OpenQianXiang()
        {
            var hr = new HandleResult();
            var print = new PrintMethod();

            // PrintIt is called only when generation succeeds; otherwise the error text from the
            // generator is returned.
            if (print.GenerateOpenQianXiang(out var errMsg))
            {
                print.PrintIt();
                hr.CompleteSuccess = true;
            }
            else
            {
                hr.SetFail(errMsg);
            }
            return hr;
        }

        /// <summary>
        /// 优免
        /// </summary>
        public HandleResult YouMian(string orderID, decimal money)
        {
            var hr = new HandleResult();

            var orderInfo = BusinessHandler.Instance.GetOrderInfo(orderID);
            // A missing order fails before the amount is checked.
            if (Equals(null, orderInfo))
            {
                hr.SetFail("未找到账单");
                return hr;
            }
            // The amount is normalized first, so the negative check sees the formatted value.
            money = Formatter.GetMoneyFormatter(money);
            if (money < 0)
            {
                hr.SetFail("请输入合适的金额");
                return hr;
            }

            orderInfo.OrderYouMianMoney = money;
            // Actual money is recomputed from all reductions, e.g. YuanShi 100, Member 5, ZheKou
            // 10, YouMian 3, MoLing 0.5 gives 81.5 before formatting.
            orderInfo.OrderShiJiMoney = Formatter.GetMoneyFormatter(orderInfo.OrderYuanShiMoney - orderInfo.OrderMemberMoney - orderInfo.OrderZheKouMoney - orderInfo.OrderYouMianMoney - orderInfo.OrderMoLingMoney);
            orderInfo.UpdateUser = UserManager.CurrentUserID;
            orderInfo.UpdateTime = System.DateTime.Now;
            if (DataManager.Instance.ExecuteNonQuery(orderInfo.UpdateSql))
            {
                hr.CompleteSuccess = true;

                // UpdateOrderInfo runs only after the row is written; its result is not inspected,
                // and the returned Data comes from GetYouHuiMoney afterwards.
                UpdateOrderInfo(orderID);
                hr.Data = BusinessHandler.Instance.GetYouHuiMoney(orderID);
                // The operation log is written only on success and records the formatted amount.
                Log.WriteOperationLog(E_LOG_SOURCE.PC, "账单【" + orderInfo.OrderCode + "】优免" + money + "元");
            }
            else
            {
                hr.SetFail("数据库操作失败");
            }
            return hr;
        }

        /// <summary>
        /// 删除抹零
        /// </summary>
        public HandleResult DelMoLing(string orderID)
        {
            var hr = new HandleResult();

            var orderInfo = BusinessHandler.Instance.GetOrderInfo(orderID);
            if (Equals(null, orderInfo))
            {
                hr.SetFail("未找到账单");
                return hr;
            }

            // MoLing is zeroed before the recompute, so the same formula now yields e.g. 100 - 5 -
            // 10 - 3 - 0 = 82; unlike YouMian, no UpdateOrderInfo call follows.
            orderInfo.OrderMoLingMoney = 0;
            orderInfo.OrderShiJiMoney = Formatter.GetMoneyFormatter(orderInfo.OrderYuanShiMoney - orderInfo.OrderMemberMoney - orderInfo.OrderZheKouMoney - orderInfo.OrderYouMianMoney - orderInfo.OrderMoLingMoney);
            orderInfo.UpdateUser = UserManager.CurrentUserID;
            orderInfo.UpdateTime = System.DateTime.Now;
            if (DataManager.Instance.ExecuteNonQuery(orderInfo.UpdateSql))
            {
                hr.CompleteSuccess = true;
                Log.WriteOperationLog(E_LOG_SOURCE.PC, "账单【" + orderInfo.OrderCode + "】删除抹零");
            }
            else
            {
                hr.SetFail("数据库操作失败");
            }
            return hr;
        }

        /// <summary>
        /// 送单
        /// </summary>
        public HandleResult SongDan(string orderID, string orderZhuoTaiID)
        {
            var hr = new HandleResult();
            // The work is done by BusinessLogic with the current user's UID; on failure its error
            // text is appended after a line break.
            var result = BusinessLogic.SongDan(orderZhuoTaiID, UserManager.CurrentUser.UID, out var errMsg);
            if (result)
            {
                hr.CompleteSuccess = true;
            }
            else
            {
                hr.SetFail("送单操作失败，原因：\r\n" + errMsg);
            }
            return hr;
        }


        /// <summary>
        /// 修改品项数量
        /// </summary>
        public HandleResult SetDishNum(string orderZhuoTaiDishID, decimal dishNum)
        {
            // Logs a start timestamp with milliseconds, which allows the duration of this call to
            // be measured from the log.
            Log.WriteLog("SetDishNum Begin==:" + System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss:fff"));
            var hr = new HandleResult();

            var orderZhuoTaiDish = BusinessHandler.Instance.GetOrderZhuoTaiDish(orderZhuoTaiDishID);
            if (Equals(null, orderZhuoTaiDish))
            {
                hr.SetFail("未找到品项");
                return hr;
            }
            // Dishes that are already sent are rejected before any stock check or change.
            if (orderZhuoTaiDish.DishStatusID == (int)E_ORDER_DISH_STATUS.send)
            {
                hr.SetFail("已送单品项不支持修改数量");
                return hr;
            }

            // The GuQing check receives the difference, not the new quantity: going from 2 to 5
            // passes 3, and going from 5 to 2 passes -3. The last argument is true only when the
            // local runmode setting equals "2".
            var toAddNum = dishNum - orderZhuoTaiDish.DishNum;
            var res = GuQing.Instance.JudgeGuQingBeforeDianDan(orderZhuoTaiDish.OrderZhuoTaiID, orderZhuoTaiDish.DishID, toAddNum, string.Equals(Settings.GetLocalSetting<string>("runmode", ""), "2"));
            if (!res.CompleteSuccess)
            {
                // A failed GuQing result is returned to the caller unchanged.
                return res;
            }

            // The quantity is normalized by unit name after the GuQing check, so that check used
            // the unformatted value.
            dishNum = Convert.ToDecimal(Formatter.GetUnitFormatter(dishNum, orderZhuoTaiDish.UnitName));

            /* 促销校验：判断此品项购买数量是否满足单次可享受优惠的数量 */

            var baseDish = BaseDataHandler.Instance.GetBaseDish(orderZhuoTaiDish.DishID);
            // The promotion is looked up from the base dish's CuXiaoUID, and the new-quantity
            // check runs only when the IsUseShiTeJia config is "1", a promotion exists and the
            // dish already carries ShiTeJiaParam.
            var baseCuXiao = BaseDataHandler.Instance.GetBaseDishCuXiao(baseDish.CuXiaoUID);
            var errMsg = "";
            if (Settings.GetSystemConfig("IsUseShiTeJia", "0") == "1" &&
                !Equals(null, baseCuXiao) && !string.IsNullOrEmpty(orderZhuoTaiDish.ShiTeJiaParam))
            {
                //已经是促销可享受优惠的品项，需要判断购买数量变更后是否已不满足优惠条件
                if (!QianTai.CanApplyShiTeJia(orderZhuoTaiDish.OrderID, orderZhuoTaiDish.UID, dishNum, out errMsg))
                {
                    // The message from CanApplyShiTeJia is returned and nothing is written.
                    hr.SetFail(errMsg);
                    return hr;
                }
            }

            orderZhuoTaiDish.DishNum = dishNum;
            // ZuoFa money is recomputed after DishNum is set, so the calculation sees the new
            // quantity.
            orderZhuoTaiDish.DishZuoFaMoney = QianTai.CalPriceBaseZuoFa(orderZhuoTaiDish, orderZhuoTaiDish.ZuoFaIDs);
            // Total equals price times quantity plus ZuoFa and PeiCai money, e.g. 12 × 3 + 2 + 4 =
            // 42 before formatting.
            orderZhuoTaiDish.DishTotalMoney = Formatter.GetMoneyFormatter(orderZhuoTaiDish.DishPrice * orderZhuoTaiDish.DishNum + orderZhuoTaiDish.DishZuoFaMoney + QianTai.GetPeiCaiMoney(orderZhuoTaiDish, BusinessHandler.Instance.GetPeiCaiDishesRelatedOrder(orderZhuoTaiDish.UID)));
            // Paid money starts equal to the total; the TeJia branch below may then recompute the
            // discount fields on the same object.
            orderZhuoTaiDish.DishPaidMoney = orderZhuoTaiDish.DishTotalMoney;
            if (!orderZhuoTaiDish.IsTeJia)
            {
                orderZhuoTaiDish.DishZheKouMoney = 0;
            }
            else
            {
                //新增后数量增加了，但是不超过优惠数量， 需要特价重新计算
                QianTai.CalTeJiaDishObj(orderZhuoTaiDish);
            }

            orderZhuoTaiDish.UpdateTime = System.DateTime.Now;
            orderZhuoTaiDish.UpdateUser = UserManager.CurrentUserID;
            if (DataManager.Instance.ExecuteNonQuery(orderZhuoTaiDish.UpdateSql))
            {
                // After the write, discounts are reapplied across the whole order and the dish is
                // reloaded so the returned data includes them; the result of ApplyZheKouToDish is
                // not checked.
                QianTai.ApplyZheKouToDish(orderZhuoTaiDish.OrderID, true);
                orderZhuoTaiDish = BusinessHandler.Instance.GetOrderZhuoTaiDish(orderZhuoTaiDish.UID);
                hr.CompleteSuccess = true;
                hr.Data = orderZhuoTaiDish;
            }
            else
            {
                hr.SetFail("数据库操作失败");
            }
            return hr;
        }

        /// <summary>
        /// 修改套餐子项品项数量
        /// </summary>
        public HandleResult SetPackageDishNum(string orderPackageDishID, decimal dishNum)
        {
            // This package-item version mirrors SetDishNum without the promotion check, the ZuoFa
            // money, the TeJia handling and the order-wide discount step.
            var hr = new HandleResult();

            var orderPackageDish = BusinessHandler.Instance.GetOrderPackageDishDetail(orderPackageDishID);
            if (Equals(null, orderPackageDish))
            {
                hr.SetFail("未找到品项");
                return hr;
            }
            if (orderPackageDish.DishStatusID == (int)E_ORDER_DISH_STATUS.send)
            {
                hr.SetFail("已送单品项不支持修改数量");
                return hr;
            }

            var toAddNum = dishNum - orderPackageDish.DishNum;
            // As with single dishes, the GuQing check gets the quantity difference and the runmode
            // flag.
            var res = GuQing.Instance.JudgeGuQingBeforeDianDan(orderPackageDish.OrderZhuoTaiID, orderPackageDish.DishID, toAddNum, string.Equals(Settings.GetLocalSetting<string>("runmode", ""), "2"));
            if (!res.CompleteSuccess)
            {
                return res;
            }

            dishNum = Convert.ToDecimal(Formatter.GetUnitFormatter(dishNum, orderPackageDish.UnitName));


            orderPackageDish.DishNum = dishNum;
            // The total here is price times quantity plus package PeiCai money only, e.g. 10 × 2 +
            // 3 = 23.
            orderPackageDish.DishTotalMoney = Formatter.GetMoneyFormatter(orderPackageDish.DishPrice * orderPackageDish.DishNum + QianTai.GetPackagePeiCaiMoney(orderPackageDish, BusinessHandler.Instance.GetPackagePeiCaiDishesRelatedOrder(orderPackageDish.UID)));
            orderPackageDish.DishPaidMoney = orderPackageDish.DishTotalMoney;
            orderPackageDish.UpdateTime = System.DateTime.Now;
            orderPackageDish.UpdateUser = UserManager.CurrentUserID;

            if (DataManager.Instance.ExecuteNonQuery(orderPackageDish.UpdateSql))
            {
                hr.CompleteSuccess = true;
                // Data is the in-memory object, not a reload from the database.
                hr.Data = orderPackageDish;
            }
            else
            {
                hr.SetFail("数据库操作失败");
            }
            return hr;
        }

    

        /// <summary>
        /// 修改单品价格
        /// </summary>
        public HandleResult SetDishPrice(string orderZhuoTaiDishID, decimal dishPrice)
        {
            var hr = new HandleResult();

            var orderZhuoTaiDish = BusinessHandler.Instance.GetOrderZhuoTaiDish(orderZhuoTaiDishID);
            if (Equals(null, orderZhuoTaiDish))
            {
                hr.SetFail("未找到品项");
                return hr;
            }
            if (orderZhuoTaiDish.DishStatusID == (int)E_ORDER_DISH_STATUS.send)
            {
                hr.SetFail("已送单品项不支持修改价格");
                return hr;
            }

            // All three price fields get the same value, so VIP and web pricing no longer differ
            // from the base price for this dish.
            orderZhuoTaiDish.DishPrice = dishPrice;
            orderZhuoTaiDish.DishVIPPrice = dishPrice;
            orderZhuoTaiDish.DishWebPrice = dishPrice;
            // The total is rebuilt with the existing quantity and the stored ZuoFa money, which is
            // not recomputed here.
            orderZhuoTaiDish.DishTotalMoney = Formatter.GetMoneyFormatter(orderZhuoTaiDish.DishPrice * orderZhuoTaiDish.DishNum + orderZhuoTaiDish.DishZuoFaMoney + QianTai.GetPeiCaiMoney(orderZhuoTaiDish, BusinessHandler.Instance.GetPeiCaiDishesRelatedOrder(orderZhuoTaiDish.UID)));
            orderZhuoTaiDish.DishPaidMoney = orderZhuoTaiDish.DishTotalMoney;
            if (!orderZhuoTaiDish.IsTeJia)
            {
                orderZhuoTaiDish.DishZheKouMoney = 0;
            }
            else
            {
                QianTai.CalTeJiaDishObj(orderZhuoTaiDish);
            }
            orderZhuoTaiDish.UpdateTime = System.DateTime.Now;
            orderZhuoTaiDish.UpdateUser = UserManager.CurrentUserID;
            if (DataManager.Instance.ExecuteNonQuery(orderZhuoTaiDish.UpdateSql))
            {
                // As in SetDishNum, order-wide discounts are reapplied after the write and the
                // dish is reloaded for the result.
                QianTai.ApplyZheKouToDish(orderZhuoTaiDish.OrderID, true);
                orderZhuoTaiDish = BusinessHandler.Instance.GetOrderZhuoTaiDish(orderZhuoTaiDish.UID);
                hr.CompleteSuccess = true;
                hr.Data = orderZhuoTaiDish;
            }
            else
            {
                hr.SetFail("数据库操作失败");
            }
            return hr;
        }

        /// <summary>
        /// 修改套餐子单品价格
        /// </summary>
        public HandleResult SetPackageDishPrice(string orderPackageDishID, decimal dishPrice)
        {
            var hr = new HandleResult();

            var orderPackageDish = BusinessHandler.Instance.GetOrderPackageDishDetail(orderPackageDishID);
            if (Equals(null, orderPackageDish))
            {
                hr.SetFail("未找到品项");
                return hr;
            }
            if (orderPackageDish.DishStatusID == (int)E_ORDER_DISH_STATUS.send)
            {
                hr.SetFail("已送单品项不支持修改价格");
                return hr;
            }

            // The package item gets the same single price in all three fields, but there is no
            // TeJia step and no order-wide discount step.
            orderPackageDish.DishPrice = dishPrice;
            orderPackageDish.DishVIPPrice = dishPrice;
            orderPackageDish.DishWebPrice = dishPrice;

            // The total again uses only price times quantity plus package PeiCai money.
            orderPackageDish.DishTotalMoney = Formatter.GetMoneyFormatter(orderPackageDish.DishPrice * orderPackageDish.DishNum + QianTai.GetPackagePeiCaiMoney(orderPackageDish, BusinessHandler.Instance.GetPackagePeiCaiDishesRelatedOrder(orderPackageDish.UID)));
            orderPackageDish.DishPaidMoney = orderPackageDish.DishTotalMoney;
            orderPackageDish.UpdateTime = System.DateTime.Now;
            orderPackageDish.UpdateUser = UserManager.CurrentUserID;

            if (DataManager.Instance.ExecuteNonQuery(orderPackageDish.UpdateSql))
            {
                hr.CompleteSuccess = true;
                hr.Data = orderPackageDish;
            }
            else
            {
                hr.SetFail("数据库操作失败");
            }
            return hr;
        }


        /// <summary>
        /// 修改单品菜名
        /// </summary>
        public HandleResult SetDishName(string orderZhuoTaiDishID, string dishName)
        {
            var hr = new HandleResult();

            var orderZhuoTaiDish = BusinessHandler.Instance.GetOrderZhuoTaiDish(orderZhuoTaiDishID);
            // There is no sent-status check here, so a sent dish can still be renamed; money
            // fields are left as they are.
            if (Equals(null, orderZhuoTaiDish))
            {
                hr.SetFail("未找到品项");
                return hr;
            }

            orderZhuoTaiDish.DishName = dishName;
            orderZhuoTaiDish.UpdateTime = System.DateTime.Now;
            orderZhuoTaiDish.UpdateUser = UserManager.CurrentUserID;

            if (DataManager.Instance.ExecuteNonQuery(orderZhuoTaiDish.UpdateSql))
            {
                hr.CompleteSuccess = true;
                hr.Data = orderZhuoTaiDish;
            }
            else
            {
                hr.SetFail("数据库操作失败");
            }
            return hr;
        }

        /// <summary>
        /// 修改某桌台所有品项做法
        /// </summary>
        public HandleResult SetDishZuoFaForZhuoTai(string orderZhuoTaiID, string zuoFaIDs, string zuoFaNames, string zdyZuoFa)
        {
            var hr = new HandleResult();

            // The list loaded here is later returned in full, including dishes skipped by the
            // filter below.
            var orderZhuoTaiDishes = BusinessHandler.Instance.GetOrderZhuoTaiDishesBaseZhuoTai(orderZhuoTaiID);

            // Only unsent, non-package dishes with an empty ParentID string are changed.
            var dishes = orderZhuoTaiDishes.Where(o => o.DishStatusID != (int)E_ORDER_DISH_STATUS.send && !o.IsPackage && o.ParentID == "").ToList();
            if (dishes.Count <= 0)
            {
                hr.SetFail("未找到品项");
                return hr;
            }

            List<string> sqls = new List<string>();
            foreach (var orderZhuoTaiDish in dishes)
            {
                // New ZuoFa ids are merged into the existing comma list, e.g. "1,2" plus "3,2"
                // gives "1,2,3"; empty segments from stray commas are dropped.
                foreach (var zhuoFaID in zuoFaIDs.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!orderZhuoTaiDish.ZuoFaIDs.Contains(zhuoFaID))
                    {
                        if (!string.IsNullOrWhiteSpace(orderZhuoTaiDish.ZuoFaIDs))
                        {
                            orderZhuoTaiDish.ZuoFaIDs += ",";
                        }
                        orderZhuoTaiDish.ZuoFaIDs += zhuoFaID;
                    }
                }
                foreach (var zhuoFaName in zuoFaNames.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Both sides are wrapped in commas so a name matches only as a whole item,
                    // e.g. ",Extra Hot," does not contain ",Hot,".
                    if (!("," + orderZhuoTaiDish.ZuoFaNames + ",").Contains("," + zhuoFaName + ","))
                    {
                        if (!string.IsNullOrWhiteSpace(orderZhuoTaiDish.ZuoFaNames))
                        {
                            orderZhuoTaiDish.ZuoFaNames += ",";
                        }
                        orderZhuoTaiDish.ZuoFaNames += zhuoFaName;
                    }
                }

                // The free-text ZuoFa replaces the old value instead of merging with it.
                orderZhuoTaiDish.Memo3 = zdyZuoFa.Trim();
                // Money is recomputed per dish with the merged ZuoFa ids, using the same formula
                // as SetDishNum.
                orderZhuoTaiDish.DishZuoFaMoney = QianTai.CalPriceBaseZuoFa(orderZhuoTaiDish, orderZhuoTaiDish.ZuoFaIDs);
                orderZhuoTaiDish.DishTotalMoney = Formatter.GetMoneyFormatter(orderZhuoTaiDish.DishPrice * orderZhuoTaiDish.DishNum + orderZhuoTaiDish.DishZuoFaMoney + QianTai.GetPeiCaiMoney(orderZhuoTaiDish, BusinessHandler.Instance.GetPeiCaiDishesRelatedOrder(orderZhuoTaiDish.UID)));
                orderZhuoTaiDish.DishPaidMoney = orderZhuoTaiDish.DishTotalMoney;
                if (!orderZhuoTaiDish.IsTeJia)
                {
                    orderZhuoTaiDish.DishZheKouMoney = 0;
                }
                else
                {
                    QianTai.CalTeJiaDishObj(orderZhuoTaiDish);
                }
                orderZhuoTaiDish.UpdateTime = System.DateTime.Now;
                orderZhuoTaiDish.UpdateUser = UserManager.CurrentUserID;
                // Statements are collected and written together by one ExecuteBatch call; no
                // order-wide discount step follows.
                sqls.Add(orderZhuoTaiDish.UpdateSql);
            }

            if (DataManager.Instance.ExecuteBatch(sqls.ToArray()))
            {
                hr.CompleteSuccess = true;
                // The returned list holds the same objects that were modified, plus the unmodified
                // ones that the filter skipped.
                hr.Data = orderZhuoTaiDishes;
            }
            else
            {
                hr.SetFail("数据库操作失败");
            }
            return hr;
        }

        /// <summary>
        /// 修改某桌台所有套餐子品项做法
        /// </summary>
        public HandleResult SetPackageDishZuoFaForZhuoTai(string orderZhuoTaiDishID, string zuoFaIDs, string zuoFaNames, string zdyZuoFa)
        {
            var hr = new HandleResult();

            // Package items are loaded by the parent dish id, even though the method works on the
            // package items under it.
            var orderPackageDishes = BusinessHandler.Instance.GetOrderPackageDishesOrderZhuoTaiDish(orderZhuoTaiDishID);

            // Unlike the desk version, there is no IsPackage filter here, only unsent items with
            // an empty ParentID.
            var items = orderPackageDishes.Where(o => o.DishStatusID != (int)E_ORDER_DISH_STATUS.send && o.ParentID == "").ToList();
            if (items.Count <= 0)
            {
                hr.SetFail("未找到品项");
                return hr;
            }

            List<string> sqls = new List<string>();
            foreach (var orderPackageDish in items)
            {
                foreach (var zhuoFaID in zuoFaIDs.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!orderPackageDish.ZuoFaIDs.Contains(zhuoFaID))
                    {
                        if (!string.IsNullOrWhiteSpace(orderPackageDish.ZuoFaIDs))
                        {
                            orderPackageDish.ZuoFaIDs += ",";
                        }
                        orderPackageDish.ZuoFaIDs += zhuoFaID;
                    }
                }
                foreach (var zhuoFaName in zuoFaNames.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!("," + orderPackageDish.ZuoFaNames + ",").Contains("," + zhuoFaName + ","))
                    {
                        if (!string.IsNullOrWhiteSpace(orderPackageDish.ZuoFaNames))
                        {
                            orderPackageDish.ZuoFaNames += ",";
                        }
                        orderPackageDish.ZuoFaNames += zhuoFaName;
                    }
                }

                // Package items get their ZuoFa fields merged the same way but no money recompute.
                orderPackageDish.Memo3 = zdyZuoFa.Trim();
                orderPackageDish.UpdateTime = System.DateTime.Now;
                orderPackageDish.UpdateUser = UserManager.CurrentUserID;
                sqls.Add(orderPackageDish.UpdateSql);
            }

            if (DataManager.Instance.ExecuteBatch(sqls.ToArray()))
            {
                // No Data is returned on success.
                hr.CompleteSuccess = true;
            }
            else
            {
                hr.SetFail("数据库操作失败");
            }
            return hr;
        }


        /// <summary>
        /// 修改单品做法
        /// </summary>
        public HandleResult SetDishZuoFa(string orderZhuoTaiDishID, string zuoFaIDs, string zuoFaNames, string zdyZuoFa)
        {
            var hr = new HandleResult();

            var orderZhuoTaiDish = BusinessHandler.Instance.GetOrderZhuoTaiDish(orderZhuoTaiDishID);
            if (Equals(null, orderZhuoTaiDish))
            {
                hr.SetFail("未找到品项");
                return hr;
            }
            if (orderZhuoTaiDish.DishStatusID == (int)E_ORDER_DISH_STATUS.send)
            {
                hr.SetFail("已送单品项不支持修改做法");
                return hr;
            }

            // Unlike the desk-wide version, ids and names replace the old values rather than being
            // merged.
            orderZhuoTaiDish.ZuoFaIDs = zuoFaIDs;
            orderZhuoTaiDish.ZuoFaNames = zuoFaNames;
            orderZhuoTaiDish.Memo3 = zdyZuoFa.Trim();


            // ZuoFa money is recomputed from the new ids before the total that includes it.
            orderZhuoTaiDish.DishZuoFaMoney = QianTai.CalPriceBaseZuoFa(orderZhuoTaiDish, orderZhuoTaiDish.ZuoFaIDs);
            orderZhuoTaiDish.DishTotalMoney = Formatter.GetMoneyFormatter(orderZhuoTaiDish.DishPrice * orderZhuoTaiDish.DishNum + orderZhuoTaiDish.DishZuoFaMoney + QianTai.GetPeiCaiMoney(orderZhuoTaiDish, BusinessHandler.Instance.GetPeiCaiDishesRelatedOrder(orderZhuoTaiDish.UID)));
            orderZhuoTaiDish.DishPaidMoney = orderZhuoTaiDish.DishTotalMoney;
            if (!orderZhuoTaiDish.IsTeJia)
            {
                orderZhuoTaiDish.DishZheKouMoney = 0;
            }
            else
            {
                QianTai.CalTeJiaDishObj(orderZhuoTaiDish);
            }
            orderZhuoTaiDish.UpdateTime = System.DateTime.Now;
            orderZhuoTaiDish.UpdateUser = UserManager.CurrentUserID;
            if (DataManager.Instance.ExecuteNonQuery(orderZhuoTaiDish.UpdateSql))
            {
                QianTai.ApplyZheKouToDish(orderZhuoTaiDish.OrderID, true);
                // The dish is reloaded by the original id after the order-wide discounts, so the
                // returned data reflects them.
                orderZhuoTaiDish = BusinessHandler.Instance.GetOrderZhuoTaiDish(orderZhuoTaiDishID);
                hr.CompleteSuccess = true;
                hr.Data = orderZhuoTaiDish;
            }
            else
            {
                hr.SetFail("数据库操作失败");
            }
            return hr;
        }


        /// <summary>
        /// 修改套餐子单品做法
        /// </summary>
        public HandleResult SetPackageDishZuoFa(string orderPackageDishID, string zuoFaIDs, string zuoFaNames, string zdyZuoFa)
        {
            var hr = new HandleResult();

            var orderPackageDish = BusinessHandler.Instance.GetOrderPackageDishDetail(orderPackageDishID);
            if (Equals(null, orderPackageDish))
            {
                hr.SetFail("未找到品项");
                return hr;
            }
            if (orderPackageDish.DishStatusID == (int)E_ORDER_DISH_STATUS.send)
            {
                hr.SetFail("已送单品项不支持修改做法");
                return hr;
            }

            // The package-item version stores the new ZuoFa values with no money recompute and no
            // order-wide discount step.
            orderPackageDish.ZuoFaIDs = zuoFaIDs;
            orderPackageDish.ZuoFaNames = zuoFaNames;
            // A null free-text ZuoFa is stored as null because of the null-conditional Trim.
            orderPackageDish.Memo3 = zdyZuoFa?.Trim();
            orderPackageDish.UpdateTime = System.DateTime.Now;
            orderPackageDish.UpdateUser = UserManager.CurrentUserID;

            if (DataManager.Instance.ExecuteNonQuery(orderPackageDish.UpdateSql))
            {
                hr.CompleteSuccess = true;
                hr.Data = orderPackageDish;
            }
            else
            {
                hr.SetFail("数据库操作失败");
            }
            return hr;
        }

    }
}
