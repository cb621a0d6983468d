/*
 * Holds back-office operations for the current store and user. Each operation reads the store,
 * user and server address from UserManager and Settings, so those must be set before any call.
 * UpdateBaseData, JudgeIfExistUser and ModifyPassword run their work on a task and block until it
 * ends. ConvertFromPreordainDish turns a pre-order into bill dish rows in memory: add-on rows
 * first, then main dishes, which take over their add-ons, then set-meal contents.
 * HandleWeiXinListenner checks who holds the online listener binding and then calls
 * LockWeiXinListener or UnlockWeiXinListener, which change the server state and the local settings
 * together.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Com.Dalvedex.Business;

namespace Com.Dalvedex.Handlers
{
    /// <summary>
    /// 后台功能处理
    /// </summary>
    public partial class OperationHandler
    {
        /// <summary>
        /// 更新基础数据
        /// </summary>
        /// <returns></returns>
        public bool UpdateBaseData()
        {
            // Runs UpdateAll on a thread-pool task and blocks on Wait, so the caller still gets
            // the bool synchronously; an exception thrown inside surfaces from Wait wrapped in an
            // AggregateException.
            var taskMain = Task.Factory.StartNew(() =>
            {
                return Com.Dalvedex.Business.UpdateBaseData.UpdateAll();
            });
            taskMain.Wait();
            return taskMain.Result;
        }

        /// <summary>
        /// 将预点菜转为账单品项
        /// </summary>
        /// <param name="orderZhuoTaiID"></param>
        /// <param name="preordainUID"></param>
        /// <returns></returns>
        public HandleResult ConvertFromPreordainDish(string orderZhuoTaiID, string preordainUID)
        {
            // Either carries a failure message from one of the three lookups below, or carries the
            // three converted lists in Data.
            HandleResult result = new HandleResult();
            // Doubles each single quote so the ID can sit inside the quoted literal of the filter
            // text built below; a null ID becomes an empty value instead of throwing.
            string safePreordainUID = (preordainUID ?? "").Replace("'", "''");
            // Loads every row of the pre-order, main dishes and add-ons together; they are split
            // by ParentID further down.
            List<PreorderDish> preorderDishes = EntityTool.GetEntityList<PreorderDish>("PreorderID = '" + safePreordainUID + "'");
            // An empty pre-order fails at once, before any bill or table lookup is made.
            if (preorderDishes.Count <= 0)
            {
                result.SetFail("未找到预点品项");
                return result;
            }
            // The bill-table record gives OrderID and UID for every new row, and its ZhuoTaiID
            // leads to the base table whose TMLCID chooses each dish's hall-specific base data.
            OrderZhuoTai orderZhuoTai = BusinessHandler.Instance.GetOrderZhuoTaiBaseUID(orderZhuoTaiID);
            if (object.Equals(null, orderZhuoTai))
            {
                result.SetFail("未找到账单");
                return result;
            }
            // A missing base table fails the whole conversion, because every dish lookup below
            // needs its TMLCID.
            BaseZhuoTai baseZhuoTai = BaseDataHandler.Instance.GetBaseZhuoTai(orderZhuoTai.ZhuoTaiID);
            if (object.Equals(null, baseZhuoTai))
            {
                result.SetFail("未找到桌台");
                return result;
            }

            // Rows with a blank ParentID (null, empty or whitespace) are main dishes; all others
            // are add-ons pointing at a main dish's pre-order UID. Example: rows A (no parent) and
            // B (ParentID = A.UID) give parentDishes [A] and sonDishes [B].
            List<PreorderDish> parentDishes = preorderDishes.Where(o => string.IsNullOrWhiteSpace(o.ParentID)).ToList();
            List<PreorderDish> sonDishes = preorderDishes.Where(o => !string.IsNullOrWhiteSpace(o.ParentID)).ToList();
            // Current promotion details keyed by DishID; both loops below test membership with
            // ContainsKey before reading a price.
            SortedList<string, BaseDishCuXiaoDetail> cuXiaoDishes = BaseDataHandler.Instance.GetCurrentCuXiaoDishes();
            // These are the set-meal contents for the whole pre-order. Each set-meal item below
            // takes only its own rows.
            List<PreorderPackageDish> packageDishes = EntityTool.GetEntityList<PreorderPackageDish>("PreorderID = '" + safePreordainUID + "'");
            // Collects the converted add-on rows; it is returned as its own list in Data, apart
            // from the main dishes.
            List<OrderZhuoTaiDish> orderZhuoTaiDishesInPackage = new List<OrderZhuoTaiDish>();//套餐中的子品项
            //加独立挂菜的品项
            foreach (PreorderDish preorderDish in sonDishes)
            {
                OrderZhuoTaiDish orderZhuoTaiDish = new OrderZhuoTaiDish();
                // An add-on with no base dish for this table's hall is skipped without error, so
                // the output can hold fewer rows than the pre-order.
                BaseDish baseDish = BaseDataHandler.Instance.GetBaseDishRelatedTingMian(baseZhuoTai.TMLCID, preorderDish.DishID);
                if (!object.Equals(null, baseDish))
                {
                    orderZhuoTaiDish.UID = CommonTool.GetGuid();
                    orderZhuoTaiDish.StoreID = UserManager.CurrentStoreID;
                    orderZhuoTaiDish.OrderID = orderZhuoTai.OrderID;
                    orderZhuoTaiDish.OrderZhuoTaiID = orderZhuoTai.UID;
                    orderZhuoTaiDish.DishID = preorderDish.DishID;
                    orderZhuoTaiDish.DishName = preorderDish.DishName;
                    orderZhuoTaiDish.DishTypeID = baseDish.TypeID;
                    orderZhuoTaiDish.DishTypeName = baseDish.TypeName;
                    orderZhuoTaiDish.UnitID = baseDish.UnitID;
                    orderZhuoTaiDish.UnitName = baseDish.UnitName;
                    // Each add-on row gets quantity 1 whatever the pre-order row held, and every
                    // money field stays zero; the add-on's cost reaches the bill through its main
                    // dish's peiCaiMoney.
                    orderZhuoTaiDish.DishNum = 1;
                    orderZhuoTaiDish.DishTuiCaiNum = 0;
                    orderZhuoTaiDish.DishZengSongNum = 0;
                    orderZhuoTaiDish.DishNumOK = true;
                    orderZhuoTaiDish.DishTZS = 0;
                    // A promoted dish takes the promotion price and is marked IsTeJia; otherwise
                    // the base sale price is used.
                    if (cuXiaoDishes.ContainsKey(orderZhuoTaiDish.DishID))
                    {
                        BaseDishCuXiaoDetail cuXiaoDetail = cuXiaoDishes[orderZhuoTaiDish.DishID];
                        orderZhuoTaiDish.DishPrice = cuXiaoDetail.Price;
                        orderZhuoTaiDish.IsTeJia = true;
                    }
                    else
                    {
                        orderZhuoTaiDish.DishPrice = baseDish.SalePrice;
                        orderZhuoTaiDish.IsTeJia = false;
                    }
                    // On promotion the VIP price equals the promotion price, else the member
                    // price. Example: sale 20, member 18, no promotion gives DishPrice 20 and
                    // DishVIPPrice 18.
                    orderZhuoTaiDish.DishVIPPrice = orderZhuoTaiDish.IsTeJia ? orderZhuoTaiDish.DishPrice : baseDish.MemberPrice;
                    orderZhuoTaiDish.DishWebPrice = baseDish.WebPrice;
                    orderZhuoTaiDish.DishZuoFaMoney = 0;
                    orderZhuoTaiDish.DishTotalMoney = 0;
                    orderZhuoTaiDish.DishZheKouMoney = 0;
                    orderZhuoTaiDish.DishPaidMoney = 0;
                    orderZhuoTaiDish.DishCostMoney = 0;
                    orderZhuoTaiDish.DishTiChengMoney = 0;
                    orderZhuoTaiDish.DishStatusDesc = "";
                    //品项状态
                    //0: 正常，1: 已称，2: 称未确，3: 已划菜，4: 已催菜，5: 餐中修改，6: 已退菜，7：已赠菜，8: 部退（退N个中的一部分）
                    orderZhuoTaiDish.DishStatusID = (byte)E_ORDER_DISH_STATUS.wait;
                    orderZhuoTaiDish.WaiterID = UserManager.CurrentUserID;
                    orderZhuoTaiDish.WaiterName = UserManager.CurrentUserName;
                    orderZhuoTaiDish.IsPackage = baseDish.IsPackage;
                    // Every add-on row gets batch 1 and display order 1; only main dishes get
                    // increasing display orders.
                    orderZhuoTaiDish.BatchID = 1;
                    orderZhuoTaiDish.DishDisplayOrder = 1;
                    orderZhuoTaiDish.ShangCaiShiJian = DateTime.Now;
                    orderZhuoTaiDish.IsHuaCai = false;
                    orderZhuoTaiDish.HuaCaiNum = "";
                    orderZhuoTaiDish.IsTemp = baseDish.IsTemp;
                    orderZhuoTaiDish.ZuoFaIDs = "";
                    orderZhuoTaiDish.ZuoFaNames = "";
                    orderZhuoTaiDish.KouWeiIDS = "";
                    orderZhuoTaiDish.KouWeiNames = "";
                    // Memo1 to Memo3 carry settings rather than pre-order data: a fixed mode
                    // value, the dish's ChangeZuofa flag as "1" or "0", and the
                    // RecordNumModeForPeiCai system setting with "0" as its default.
                    orderZhuoTaiDish.Memo1 = "0";//加价方式
                    orderZhuoTaiDish.Memo2 = baseDish.ChangeZuofa ? "1" : "0";//1：可以碱厨子上的[做法] 0：不可以选择厨子上的[做法]
                    orderZhuoTaiDish.Memo3 = Settings.GetSystemConfig("RecordNumModeForPeiCai", "0");//套菜配菜品项的记录方式(0:累计数量，1:只保留最大数量）
                    orderZhuoTaiDish.Memo4 = "";
                    orderZhuoTaiDish.AddUser = UserManager.CurrentUserID;
                    orderZhuoTaiDish.AddTime = DateTime.Now;
                    orderZhuoTaiDish.UpdateUser = UserManager.CurrentUserID;
                    orderZhuoTaiDish.UpdateTime = DateTime.Now;
                    orderZhuoTaiDish.SongDanUserName = UserManager.CurrentUserName;
                    orderZhuoTaiDish.SongDanTime = DateTime.Now;
                    // Keeps the pre-order ParentID until its main dish is converted below.
                    orderZhuoTaiDish.ParentID = preorderDish.ParentID;
                    // Add-ons whose main dish is later skipped are still returned, with their
                    // ParentID left as the pre-order value.
                    orderZhuoTaiDishesInPackage.Add(orderZhuoTaiDish);
                }
            }

            //主菜
            List<OrderZhuoTaiDish> orderZhuoTaiDishes = new List<OrderZhuoTaiDish>();
            // Gathers the set-meal content rows of all package main dishes into one list.
            List<OrderPackageDishDetail> orderPackageDishDetails = new List<OrderPackageDishDetail>();
            // Counts only converted main dishes, so skipped rows leave no gap. Example: three main
            // dishes with the middle one missing from base data get orders 1 and 2.
            int displayOrder = 0;
            foreach (PreorderDish parentDish in parentDishes)
            {
                OrderZhuoTaiDish orderZhuoTaiDish = new OrderZhuoTaiDish();
                BaseDish baseDish = BaseDataHandler.Instance.GetBaseDishRelatedTingMian(baseZhuoTai.TMLCID, parentDish.DishID);
                if (!object.Equals(null, baseDish))
                {
                    orderZhuoTaiDish.UID = CommonTool.GetGuid();
                    orderZhuoTaiDish.StoreID = UserManager.CurrentStoreID;
                    orderZhuoTaiDish.OrderID = orderZhuoTai.OrderID;
                    orderZhuoTaiDish.OrderZhuoTaiID = orderZhuoTai.UID;
                    orderZhuoTaiDish.DishID = parentDish.DishID;
                    orderZhuoTaiDish.DishName = parentDish.DishName;
                    orderZhuoTaiDish.DishTypeID = baseDish.TypeID;
                    orderZhuoTaiDish.DishTypeName = baseDish.TypeName;
                    // Unlike add-ons, the unit and quantity come from the pre-order row, not from
                    // the base dish.
                    orderZhuoTaiDish.UnitID = parentDish.UnitID;
                    orderZhuoTaiDish.UnitName = parentDish.UnitName;
                    orderZhuoTaiDish.DishNum = parentDish.DishNum;
                    orderZhuoTaiDish.DishTuiCaiNum = 0;
                    orderZhuoTaiDish.DishZengSongNum = 0;
                    //品项称重前不进行价格计算
                    if (baseDish.ChangeWeight)
                    {
                        orderZhuoTaiDish.DishNumOK = false;
                    }
                    else
                    {
                        orderZhuoTaiDish.DishNumOK = true;
                    }
                    orderZhuoTaiDish.DishTZS = 0;

                    // Discount starts at zero; only the new special-price mode below sets it.
                    orderZhuoTaiDish.DishZheKouMoney = 0m;

                    if (cuXiaoDishes.ContainsKey(orderZhuoTaiDish.DishID))
                    {
                        BaseDishCuXiaoDetail cuXiaoDetail = cuXiaoDishes[orderZhuoTaiDish.DishID];
                        // With IsUseShiTeJiaNewMode at its default "0", the promotion price is the
                        // plain price and no discount is recorded. Otherwise the sale price stays
                        // and the gap is booked as discount. Example: sale 30, promotion 25,
                        // DishNum 2 gives DishZheKouMoney (30 - 25) * 2 = 10.
                        if (Settings.GetSystemConfig("IsUseShiTeJiaNewMode", "0") == "0")
                        {
                            orderZhuoTaiDish.DishPrice = cuXiaoDetail.Price;
                            orderZhuoTaiDish.DishVIPPrice = orderZhuoTaiDish.DishPrice;
                        }
                        else
                        {
                            orderZhuoTaiDish.DishPrice = baseDish.SalePrice;
                            orderZhuoTaiDish.DishVIPPrice = cuXiaoDetail.Price;
                            orderZhuoTaiDish.DishZheKouMoney = (orderZhuoTaiDish.DishPrice - orderZhuoTaiDish.DishVIPPrice) * orderZhuoTaiDish.DishNum;
                        }
                        orderZhuoTaiDish.IsTeJia = true;
                        // Keeps the promotion detail UID and its ActivityShare value; dishes that
                        // are not on promotion get an empty ShiTeJiaParam and ActivityMode 1.
                        orderZhuoTaiDish.ShiTeJiaParam = cuXiaoDetail.UID;
                        orderZhuoTaiDish.ActivityMode = cuXiaoDetail.ActivityShare;//菜品特价 参与其它活动方式：0：不参与,1：参与
                    }
                    else
                    {
                        orderZhuoTaiDish.DishPrice = baseDish.SalePrice;
                        orderZhuoTaiDish.DishVIPPrice = orderZhuoTaiDish.DishPrice;
                        orderZhuoTaiDish.IsTeJia = false;
                        orderZhuoTaiDish.ShiTeJiaParam = "";
                        orderZhuoTaiDish.ActivityMode = 1;
                    }
                    orderZhuoTaiDish.DishWebPrice = baseDish.WebPrice;
                    orderZhuoTaiDish.ZuoFaIDs = parentDish.ZuoFaIDs;
                    orderZhuoTaiDish.ZuoFaNames = parentDish.ZuoFaNames;
                    orderZhuoTaiDish.KouWeiIDS = parentDish.KouWeiIDs;
                    orderZhuoTaiDish.KouWeiNames = parentDish.KouWeiNames;
                    // The cooking-method surcharge is worked out from ZuoFaIDs, after the price
                    // and quantity above are set.
                    orderZhuoTaiDish.DishZuoFaMoney = QianTai.CalPriceBaseZuoFa(orderZhuoTaiDish, orderZhuoTaiDish.ZuoFaIDs);
                    // Picks the add-on rows whose ParentID is this pre-order row's UID and gives
                    // them the new bill row's UID as parent; this must come after the UID is
                    // assigned.
                    List<OrderZhuoTaiDish> orderZhuoTaiDishChilds = orderZhuoTaiDishesInPackage.Where(o => string.Equals(o.ParentID, parentDish.UID)).ToList();
                    orderZhuoTaiDishChilds.ForEach(o => o.ParentID = orderZhuoTaiDish.UID);
                    // Stays zero when the dish has no add-ons, so QianTai.GetPeiCaiMoney is called
                    // only when there is at least one.
                    decimal peiCaiMoney = 0;
                    //执行配菜计算，则进行配菜计算
                    if (orderZhuoTaiDishChilds.Count() > 0)
                    {
                        peiCaiMoney = QianTai.GetPeiCaiMoney(orderZhuoTaiDish, orderZhuoTaiDishChilds);//获取配菜价格
                    }

                    // Total is price times the absolute quantity plus surcharge plus add-on money,
                    // then passed through GetMoneyBaseUnit with the unit name. Example: price 30,
                    // DishNum 2, surcharge 3, add-ons 5 give 68 before that step.
                    decimal money = Formatter.GetMoneyBaseUnit(orderZhuoTaiDish.DishPrice * Math.Abs(orderZhuoTaiDish.DishNum) + orderZhuoTaiDish.DishZuoFaMoney + peiCaiMoney, baseDish.UnitName);
                    orderZhuoTaiDish.DishTotalMoney = money;
                    // Paid money is total minus discount; continuing the examples above in the new
                    // promotion mode, 68 - 10 = 58 before formatting.
                    orderZhuoTaiDish.DishPaidMoney = Formatter.GetMoneyFormatter(orderZhuoTaiDish.DishTotalMoney - orderZhuoTaiDish.DishZheKouMoney);
                    orderZhuoTaiDish.DishStatusDesc = parentDish.DishStatusDesc;
                    //品项状态
                    //0: 正常，1: 已称，2: 称未确，3: 已划菜，4: 已催菜，5: 餐中修改，6: 已退菜，7：已赠菜，8: 部退（退N个中的一部分）
                    orderZhuoTaiDish.DishStatusID = (byte)E_ORDER_DISH_STATUS.wait;
                    orderZhuoTaiDish.WaiterID = UserManager.CurrentUserID;
                    orderZhuoTaiDish.WaiterName = UserManager.CurrentUserName;
                    orderZhuoTaiDish.IsPackage = baseDish.IsPackage;
                    orderZhuoTaiDish.BatchID = 1;
                    orderZhuoTaiDish.DishDisplayOrder = ++displayOrder;
                    orderZhuoTaiDish.ShangCaiShiJian = DateTime.Now;
                    orderZhuoTaiDish.IsHuaCai = false;
                    // Main dishes and set-meal contents each get a generated HuaCaiNum, while
                    // add-on rows keep an empty one.
                    orderZhuoTaiDish.HuaCaiNum = JavaScriptInterop.Instance.generateHuaCaiNum();
                    orderZhuoTaiDish.IsTemp = baseDish.IsTemp;
                    // Always blank here, since parentDishes were chosen by a blank ParentID.
                    orderZhuoTaiDish.ParentID = parentDish.ParentID;

                    orderZhuoTaiDish.Memo1 = "";
                    // The memo fields are shifted: bill Memo2 takes pre-order Memo3, Memo3 takes
                    // Memo1 and Memo4 takes Memo2; set-meal details below use the same mapping.
                    orderZhuoTaiDish.Memo2 = parentDish.Memo3;
                    orderZhuoTaiDish.Memo3 = parentDish.Memo1;
                    orderZhuoTaiDish.Memo4 = parentDish.Memo2;
                    orderZhuoTaiDish.Memo5 = "";
                    orderZhuoTaiDish.Memo6 = "";
                    orderZhuoTaiDish.Memo7 = "";
                    orderZhuoTaiDish.Memo8 = "";
                    orderZhuoTaiDish.ActivityParam = "";
                    orderZhuoTaiDish.Spec = "";
                    orderZhuoTaiDish.AddUser = UserManager.CurrentUserID;
                    orderZhuoTaiDish.AddTime = DateTime.Now;
                    orderZhuoTaiDish.UpdateUser = UserManager.CurrentUserID;
                    orderZhuoTaiDish.UpdateTime = DateTime.Now;
                    // Cost and commission come from base data, not from the pre-order row.
                    orderZhuoTaiDish.DishCostMoney = baseDish.CostMoney;
                    orderZhuoTaiDish.DishTiChengMoney = baseDish.TiChengPrice;
                    // Package dishes are added as normal bill rows as well; their contents go into
                    // orderPackageDishDetails.
                    orderZhuoTaiDishes.Add(orderZhuoTaiDish);

                    //套餐处理
                    if (orderZhuoTaiDish.IsPackage)
                    {
                        // Content display order restarts at 1 for each set meal.
                        int packageDisplayOrder = 0;
                        // Only the pre-ordered package rows of this set-meal dish (by
                        // PreorderDishID) are attached to this set-meal item.
                        foreach (PreorderPackageDish packageDish in packageDishes.Where(o => string.Equals(o.PreorderDishID, parentDish.UID)))
                        {
                            OrderPackageDishDetail orderPackageDishDetail = new OrderPackageDishDetail();
                            // Contents with no base dish for this hall are skipped like any other
                            // missing dish.
                            BaseDish packageBaseDish = BaseDataHandler.Instance.GetBaseDishRelatedTingMian(baseZhuoTai.TMLCID, packageDish.DishID);
                            if (!object.Equals(null, packageBaseDish))
                            {
                                orderPackageDishDetail.UID = CommonTool.GetGuid();
                                orderPackageDishDetail.StoreID = UserManager.CurrentStoreID;
                                orderPackageDishDetail.OrderID = orderZhuoTai.OrderID;
                                // Each content row points to its set-meal bill row by
                                // OrderZhuoTaiDishID and to the set meal's DishID by PackageID.
                                orderPackageDishDetail.OrderZhuoTaiDishID = orderZhuoTaiDish.UID;
                                orderPackageDishDetail.PackageID = orderZhuoTaiDish.DishID;
                                orderPackageDishDetail.OrderZhuoTaiID = orderZhuoTai.UID;
                                orderPackageDishDetail.DishID = packageDish.DishID;
                                orderPackageDishDetail.DishName = packageDish.DishName;
                                orderPackageDishDetail.DishTypeID = packageBaseDish.TypeID;
                                orderPackageDishDetail.DishTypeName = packageBaseDish.TypeName;
                                orderPackageDishDetail.UnitID = packageBaseDish.UnitID;
                                orderPackageDishDetail.UnitName = packageBaseDish.UnitName;
                                orderPackageDishDetail.DishNum = packageDish.DishNum;
                                // The pre-order stores the selection as a number; only the value 1
                                // counts as selected.
                                orderPackageDishDetail.IsSelect = packageDish.IsSelect == 1;
                                orderPackageDishDetail.DishTuiCaiNum = 0;
                                orderPackageDishDetail.DishZengSongNum = 0;
                                //品项称重前不进行价格计算
                                if (packageBaseDish.ChangeWeight)
                                {
                                    orderPackageDishDetail.DishNumOK = false;
                                }
                                else
                                {
                                    orderPackageDishDetail.DishNumOK = true;
                                }
                                orderPackageDishDetail.DishTZS = 0;
                                // Contents use base sale and member prices with no promotion
                                // lookup, so total is SalePrice times the absolute quantity, and
                                // paid equals total because the discount is zero.
                                orderPackageDishDetail.DishPrice = packageBaseDish.SalePrice;
                                orderPackageDishDetail.DishVIPPrice = packageBaseDish.MemberPrice;
                                orderPackageDishDetail.DishWebPrice = packageBaseDish.WebPrice;
                                orderPackageDishDetail.DishTotalMoney = Formatter.GetMoneyBaseUnit(orderPackageDishDetail.DishPrice * Math.Abs(orderPackageDishDetail.DishNum), orderPackageDishDetail.UnitName);
                                orderPackageDishDetail.DishZheKouMoney = 0;
                                orderPackageDishDetail.DishPaidMoney = orderPackageDishDetail.DishTotalMoney;
                                orderPackageDishDetail.DishCostMoney = packageBaseDish.CostMoney;
                                orderPackageDishDetail.DishTiChengMoney = packageBaseDish.TiChengPrice;
                                orderPackageDishDetail.DishStatusDesc = packageDish.DishStatusDesc;
                                //品项状态
                                //0: 正常，1: 已称，2: 称未确，3: 已划菜，4: 已催菜，5: 餐中修改，6: 已退菜，7：已赠菜，8: 部退（退N个中的一部分）
                                orderPackageDishDetail.DishStatusID = (int)E_ORDER_DISH_STATUS.wait;
                                orderPackageDishDetail.WaiterID = UserManager.CurrentUserID;
                                orderPackageDishDetail.WaiterName = UserManager.CurrentUserName;
                                orderPackageDishDetail.DishDisplayOrder = ++packageDisplayOrder;
                                orderPackageDishDetail.ShangCaiShiJian = System.DateTime.Now;
                                orderPackageDishDetail.IfHuaCai = false;
                                orderPackageDishDetail.HuaCaiNum = JavaScriptInterop.Instance.generateHuaCaiNum();
                                orderPackageDishDetail.IsTemp = packageBaseDish.IsTemp;
                                orderPackageDishDetail.ZuoFaIDs = packageDish.ZuoFaIDs;
                                orderPackageDishDetail.ZuoFaNames = packageDish.ZuoFaNames;
                                orderPackageDishDetail.KouWeiIDS = packageDish.KouWeiIDs;
                                orderPackageDishDetail.KouWeiNames = packageDish.KouWeiNames;
                                // Content rows have no parent of their own; they are tied to the
                                // set meal only through OrderZhuoTaiDishID.
                                orderPackageDishDetail.ParentID = "";
                                orderPackageDishDetail.Memo1 = "";
                                orderPackageDishDetail.Memo2 = packageDish.Memo3;
                                orderPackageDishDetail.Memo3 = packageDish.Memo1;
                                orderPackageDishDetail.Memo4 = packageDish.Memo2;
                                orderPackageDishDetail.Memo5 = "";
                                orderPackageDishDetail.Memo6 = "";
                                orderPackageDishDetail.Spec = "";
                                orderPackageDishDetail.AddUser = UserManager.CurrentUserID;
                                orderPackageDishDetail.AddTime = System.DateTime.Now;
                                orderPackageDishDetail.UpdateUser = UserManager.CurrentUserID;
                                orderPackageDishDetail.UpdateTime = System.DateTime.Now;
                                orderPackageDishDetail.SongDanUserName = UserManager.CurrentUserName;
                                orderPackageDishDetail.SongDanTime = System.DateTime.Now;
                                orderPackageDishDetails.Add(orderPackageDishDetail);
                            }
                        }
                    }
                }
            }
            // The rows go back to the caller in Data as three lists; this method itself calls no
            // Insert or Update on them.
            var data = new { orderZhuoTaiDishes, orderZhuoTaiDishesInPackage, orderPackageDishDetails };
            result.Data = data;
            // Reports success even when every dish was skipped and all three lists are empty.
            result.CompleteSuccess = true;
            return result;

        }

        /// <summary>
        /// 判断密码是否有对应的用户，有的话则返回用户名
        /// </summary>
        /// <param name="PasswordPre"></param>
        /// <returns></returns>
        public HandleResult JudgeIfExistUser(string PasswordPre)
        {
            var taskMain = Task.Factory.StartNew(() =>
            {
                // Sends the store ID, current user ID and the given password to the server's
                // JudgeIfExistUser method, each escaped with Uri.EscapeDataString; the call runs
                // on a task that the caller waits for.
                HandleResult<string> result = WebTool.GetHttpResult<string>(Settings.ServerUrl + "/AjaxHandler.ashx?methodName=JudgeIfExistUser&StoreID=" + UserManager.CurrentStoreID.ToString() + "&UID=" + Uri.EscapeDataString(UserManager.CurrentUserID ?? "") + "&PasswordPre=" + Uri.EscapeDataString(PasswordPre ?? ""), true, 30000);
                if (result.CompleteSuccess)
                {
                    // Removes every parenthesis from the returned text before it is passed on.
                    // Example: "(abc)" becomes "abc".
                    result.Data = result.Data.Replace("(", "").Replace(")", "");
                }
                return result.ToHandleResult();
            });
            taskMain.Wait();
            return taskMain.Result;
        }

        /// <summary>
        /// 修改当前登录用户的密码
        /// </summary>
        /// <param name="PasswordPre"></param>
        /// <param name="PasswordLast"></param>
        /// <returns></returns>
        public HandleResult ModifyPassword(string PasswordPre, string PasswordLast)
        {
            // Filled from the server outcome and then from the local user update.
            HandleResult result = new HandleResult();
            var taskMain = Task.Factory.StartNew(() =>
            {
                // Sends the old and new passwords to the server; on success the returned text,
                // with parentheses removed, becomes the value stored locally.
                HandleResult<string> httpResult = WebTool.GetHttpResult<string>(Settings.ServerUrl + "/AjaxHandler.ashx?methodName=ModifyPassword&StoreID=" + UserManager.CurrentStoreID.ToString() + "&UID=" + Uri.EscapeDataString(UserManager.CurrentUserID ?? "") + "&PasswordPre=" + Uri.EscapeDataString(PasswordPre ?? "") + "&PasswordLast=" + Uri.EscapeDataString(PasswordLast ?? ""), true, 30000);
                if (httpResult.CompleteSuccess)
                {
                    httpResult.Data = httpResult.Data.Replace("(", "").Replace(")", "");
                }
                return httpResult.ToHandleResult();
            });
            taskMain.Wait();
            // Only after the server accepts the change is the local user row updated, with
            // PasswordBak cleared and the update user and time set.
            if (taskMain.Result.CompleteSuccess)
            {
                result.CompleteSuccess = true;
                SysGroupUser groupUser = BaseDataHandler.Instance.GetGroupUser(UserManager.CurrentUserID);
                groupUser.Password = taskMain.Result.Data.ToString();
                groupUser.PasswordBak = "";
                groupUser.UpdateTime = DateTime.Now;
                groupUser.UpdateUser = UserManager.CurrentUserID;
                // Update returning more than zero means the local cache changed too; otherwise the
                // server change still counts as success and the message asks for a local cache
                // refresh.
                if (groupUser.Update() > 0)
                {
                    result.Message = "密码修改成功";
                }
                else
                {
                    result.Message = "密码修改成功,需【更新本地缓存】方可生效！";
                }
            }
            else
            {
                // The server's message is appended to the failure text.
                result.SetFail("密码修改失败，错误原因：" + taskMain.Result.Message);
            }
            return result;
        }

        /// <summary>
        /// Records an authorization entry linking an optional order, the authorizing user and the
        /// right used; any exception becomes a failure result instead of being thrown.
        /// </summary>
        public HandleResult AddShouQuanRecord(string orderID, string shouQuanUserID, string rightName, string content)
        {
            HandleResult result = new HandleResult();
            try
            {
                // The authorizing user must exist in local base data; its UID and TrueName are
                // copied into the record.
                SysGroupUser groupUser = BaseDataHandler.Instance.GetGroupUser(shouQuanUserID);
                if (object.Equals(null, groupUser))
                {
                    result.SetFail("未找到授权用户");
                    return result;
                }
                OrderShouQuanRecords record = new OrderShouQuanRecords();
                record.UID = CommonTool.GetGuid();
                record.StoreID = UserManager.CurrentStoreID;
                record.OrderID = orderID;
                // OrderCode is empty when no order ID is given or the order is not found; the
                // record is still written.
                if (!string.IsNullOrWhiteSpace(orderID))
                {
                    OrderInfo orderInfo = BusinessHandler.Instance.GetOrderInfo(orderID);
                    if (!object.Equals(null, orderInfo))
                    {
                        record.OrderCode = orderInfo.OrderCode;
                    }
                    else
                    {
                        record.OrderCode = "";
                    }
                }
                else
                {
                    record.OrderCode = "";
                }
                record.ShouQuanRight = rightName;
                // Content is trimmed and cut to its first 50 characters. Example: 60 characters
                // keep only the first 50. A null content throws here and is turned into a failure
                // by the catch.
                content = content.Trim();
                if (content.Length > 50)
                {
                    record.ShouQuanContent = content.Substring(0, 50);
                }
                else
                {
                    record.ShouQuanContent = content;
                }
                record.ShouQuanUserID = groupUser.UID;
                record.ShouQuanUserName = groupUser.TrueName;
                record.Memo1 = "";
                record.Memo2 = "";
                record.AddUser = UserManager.CurrentUserID;
                record.AddUserName = UserManager.CurrentUserName;
                record.AddTime = DateTime.Now;
                // Success follows the bool from Insert; a false result is given a fixed database
                // failure message.
                result.CompleteSuccess = record.Insert();
                if (!result.CompleteSuccess)
                {
                    result.SetFail("数据库操作失败");
                }
            }
            catch (Exception ex)
            {
                result.SetFail(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Switches the listener binding on or off for this client, identified by the local
        /// SerialNum setting.
        /// </summary>
        public HandleResult HandleWeiXinListenner(bool useWeiXin)
        {
            HandleResult result = new HandleResult();

            // Store info is required; its UID and GroupID are handed to the lock and unlock calls.
            SysStoreInfo info = BaseDataHandler.Instance.GetSysStoreInfo();
            if (object.Equals(null, info))
            {
                result.SetFail("未获取到门店信息");
                return result;
            }

            int storeID = info.UID;
            int groupID = info.GroupID;

            bool isLock = false, isUnlock = false;
            // Reads the current binding online for the current store and group; the value is the
            // serial number of the client that holds the binding.
            HandleResult datalock = Settings.GetSystemConfigOnline(UserManager.CurrentStoreID, UserManager.CurrentGroupID, "BindingWeiXinListener");
            if (!datalock.CompleteSuccess)
            {
                result.SetFail(datalock.Message);
                return result;
            }
            string bindId = datalock.Data.ToString();
            if (useWeiXin)
            {
                // Enabling fails when another serial holds the binding, and that serial is
                // returned in Data; an empty binding or this client's own serial lets the lock go
                // ahead.
                if (!string.IsNullOrEmpty(bindId) && !string.Equals(bindId, Settings.GetLocalSetting<string>("SerialNum", "")))
                {
                    result.Data = bindId;
                    result.SetFail("已被其它客户端锁定，无法开启接收服务器消息");
                    return result;
                }
                isLock = true;
            }
            else
            {
                // Disabling does not check which client holds the binding.
                isUnlock = true;
            }
            // Exactly one of the two flags is true once the config read has succeeded.
            if (isLock)
            {
                result = LockWeiXinListener(storeID, groupID);
            }
            else if (isUnlock)
            {
                result = UnlockWeiXinListener(storeID, groupID);
            }
            return result;
        }



        /// <summary>
        /// Asks the server to bind the listener to this client's serial number for the current
        /// store and group, through TryGetHttpResult.
        /// </summary>
        public HandleResult LockWeiXinListener(int storeID, int groupID)
        {
            HandleResult result = new HandleResult();
            var data = WebTool.TryGetHttpResult<string>(Settings.ServerUrl + "/AjaxHandler.ashx?methodName=LockWeiXinListener&serialNum=" + Settings.GetLocalSetting<string>("SerialNum", "") + "&storeID=" + UserManager.CurrentStoreID.ToString() + "&groupID=" + UserManager.CurrentGroupID.ToString(), false, 20000, 3);
            if (data.CompleteSuccess)
            {
                result.CompleteSuccess = true;
                //同时更新本机配置信息
                Settings.SetLocalSettings("useweixin", (1).ToString());
                Settings.SetSystemConfig("BindingWeiXinListener", Settings.GetLocalSetting<string>("SerialNum", ""));
            }
            else
            {
                result.SetFail(data.Message);
            }
            return result;
        }

        /// <summary>
        /// Asks the server to release this client's binding, using the same parameters as
        /// LockWeiXinListener.
        /// </summary>
        public HandleResult UnlockWeiXinListener(int storeID, int groupID)
        {
            HandleResult result = new HandleResult();
            var data = WebTool.TryGetHttpResult<string>(Settings.ServerUrl + "/AjaxHandler.ashx?methodName=UnlockWeiXinListener&serialNum=" + Settings.GetLocalSetting<string>("SerialNum", "") + "&storeID=" + UserManager.CurrentStoreID.ToString() + "&groupID=" + UserManager.CurrentGroupID.ToString(), false, 20000, 3);
            if (data.CompleteSuccess)
            {
                result.CompleteSuccess = true;
                //同时更新本机配置信息
                Settings.SetLocalSettings("useweixin", 0.ToString());
                Settings.RemoveSystemConfig("BindingWeiXinListener");
            }
            else
            {
                result.SetFail(data.Message);
            }
            return result;
        }

        /// <summary>
        ///退菜操作
        /// </summary>
        /// <param name="orderZhuoTaiDishID">账单品项</param>
        /// <param name="tuicaiNum">退菜数量</param>
        /// <param name="reason">原因</param>
        /// <param name="opID">操作人ID</param>
        /// <param name="isReturnGuQing">是否退回估清</param>
        /// <returns></returns>
        public HandleResult TuiCai(string orderZhuoTaiDishID, decimal tuicaiNum, string reason, string opID, bool isReturnGuQing)
        {
            HandleResult result = new HandleResult();
            // Loads the bill dish row by ID; every other check of quantity, reason and stock
            // return is left to QianTai.TuiCaiOperation.
            OrderZhuoTaiDish orderZhuoTaiDish = QianTai.GetOrderZhuoTaiDish(orderZhuoTaiDishID);
            if (object.Equals(null, orderZhuoTaiDish))
            {
                // Returns early with only a message, without calling the return operation.
                result.Message = "未找到要退菜的品项";
                return result;
            }
            return QianTai.TuiCaiOperation(orderZhuoTaiDish, tuicaiNum, reason, opID, isReturnGuQing);
        }

    }
}
