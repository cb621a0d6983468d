/*
 * Edits open and historical restaurant orders in the shared database: replacing, adding and
 * deleting set-meal detail rows and order dishes, and changing order-level fields. Most public
 * methods follow one pattern: fetch or deserialize an entity, stamp UpdateTime and UpdateUser from
 * UserManager, run its generated SQL through DataManager.Instance, and report through a
 * HandleResult whose ResultCode is 0 on success. Hand-written SQL is built by string
 * concatenation, with every interpolated text value passed through EscapeSql.
 * GetReplacePackageDishesSql only builds statements and an add-price total, leaving execution to
 * its caller. After an insert, GetDianCaiOperationList turns dish flags into the operation codes
 * returned with the new row.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;
using Com.Dalvedex.Common;
using Com.Dalvedex.Business;
using Com.Dalvedex.Service;

namespace Com.Dalvedex.Handlers
{
    public partial class OperationHandler
    {
        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, for example
        /// a'b becomes a''b; null stays null.
        /// </summary>
        static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 替换套餐明细数据库操作
        /// </summary>
        /// <param name="orderPackageDish">原品项</param>
        /// <param name="selectedDishGroup">新品项集合</param>
        /// <param name="tmlcID">餐厅ID</param>
        /// <param name="orderSource">0-点餐 1-套餐替换品项</param>
        /// <returns></returns>
        Dictionary<string, object> GetReplacePackageDishesSql(Com.Dalvedex.Data.OrderPackageDishDetail orderPackageDish, JArray selectedDishGroup, string tmlcID, int orderSource = 1)
        {
            // Memo5 of the row being replaced holds the main-dish UID that the new rows also carry
            // (see the insert below), so repeated replacements keep pointing at the same main
            // dish. An empty Memo5, as AddOrderPackageDish writes, means no main-dish lookup
            // happens.
            string mainDishUID = orderPackageDish.Memo5;
            bool containMDUID = false;
            string dishUIDs = "";
            for (int index = 0; index < selectedDishGroup.Count; index++)
            {
                JObject selectedDish = JObject.FromObject(selectedDishGroup[index]);
                // A selected entry matching the main-dish UID with a positive UnitNum is looked up
                // in BasePackageDish below. Every other entry, including the main UID with UnitNum
                // 0, goes into the replacement-dish IN list.
                if (selectedDish["UID"].ToString().Equals(mainDishUID) && int.Parse(selectedDish["UnitNum"].ToString()) > 0)
                {
                    containMDUID = true;
                }
                else
                {
                    // Builds a quoted comma list for the IN clause, for example UIDs a and b
                    // become 'a','b'.
                    string curUID = EscapeSql(selectedDish["UID"].ToString());
                    if (!string.Equals(dishUIDs, ""))
                    {
                        dishUIDs += ",'" + curUID + "'";
                    }
                    else
                    {
                        dishUIDs = "'" + curUID + "'";
                    }
                }
            }
            // Collects the database rows to insert, with the main dish first (if any), followed by
            // the replacement dishes in query order.
            JArray dishInfo = new JArray();

            if (!string.Equals(dishUIDs, ""))
            {
                string getSQL = "";
                // orderSource 0 prices each dish with the restaurant-specific BaseTMLCDish price
                // for tmlcID, falling back to SalePrice when no such row exists. Any other value
                // always uses SalePrice. AddPrice falls back to '0' when Memo is null, and
                // IsMainDish is fixed at 0 to tell these rows apart from the main dish.
                if (orderSource == 0)
                {
                    getSQL = "SELECT BasePackageReplaceDish.ReplaceDishID AS DishID,BasePackageReplaceDish.DishNumber,BasePackageReplaceDish.ZuoFaID,BasePackageReplaceDish.ZuoFaName,BaseDish.DishName,BaseDish.TypeID,BaseDishType.TypeName,BaseDish.UnitID,BaseDish.UnitName,IFNULL(BaseDish.SpecsName,'') as Spec, IFNULL(BasePackageReplaceDish.Memo,'0') as AddPrice, IFNULL(BaseTMLCDish.DishPrice,BaseDish.SalePrice) as DishPrice,BaseDish.MemberPrice,BaseDish.WebPrice,BaseDish.CostMoney,BaseDish.IsTemp,BaseDish.ChangeZuofa,BaseDish.ChangeWeight,0 as IsMainDish " +
                               " FROM BasePackageReplaceDish INNER JOIN BaseDish ON BasePackageReplaceDish.ReplaceDishID = BaseDish.UID INNER JOIN BaseDishType ON BaseDish.TypeID = BaseDishType.UID LEFT OUTER JOIN BaseTMLCDish ON BaseDish.UID = BaseTMLCDish.DishID AND BaseTMLCDish.TMLCID = '" + EscapeSql(tmlcID) + "'" +
                               " WHERE  BasePackageReplaceDish.UID IN (" + dishUIDs + ")";
                }
                else
                {
                    getSQL = "SELECT BasePackageReplaceDish.ReplaceDishID AS DishID,BasePackageReplaceDish.DishNumber,BasePackageReplaceDish.ZuoFaID,BasePackageReplaceDish.ZuoFaName,BaseDish.DishName,BaseDish.TypeID,BaseDishType.TypeName,BaseDish.UnitID,BaseDish.UnitName,IFNULL(BaseDish.SpecsName,'') as Spec, IFNULL(BasePackageReplaceDish.Memo,'0') as AddPrice, BaseDish.SalePrice as DishPrice,BaseDish.MemberPrice,BaseDish.WebPrice,BaseDish.CostMoney,BaseDish.IsTemp,BaseDish.ChangeZuofa,BaseDish.ChangeWeight,0 as IsMainDish " +
                               " FROM BasePackageReplaceDish INNER JOIN BaseDish ON BasePackageReplaceDish.ReplaceDishID = BaseDish.UID INNER JOIN BaseDishType ON BaseDish.TypeID = BaseDishType.UID" +
                               " WHERE  BasePackageReplaceDish.UID IN (" + dishUIDs + ")";
                }

                string orderBy = "";
                // The PackageReplaceDishOrderManner system setting set to "1" sorts replacements
                // by DishCode; otherwise row order is whatever the database returns.
                if (string.Equals(Com.Dalvedex.Common.Settings.GetSystemConfig("PackageReplaceDishOrderManner", "0"), "1"))
                {
                    orderBy = " ORDER BY BaseDish.DishCode";
                }
                getSQL += orderBy;

                JArray otherDishes = JArray.Parse(Com.Dalvedex.Common.JsonTool.DateTableToJson(Com.Dalvedex.Common.DataManager.Instance.ExecuteQueryReturnTable(getSQL)));
                // Walking backwards with AddFirst keeps the query's order while placing these rows
                // at the front of dishInfo.
                for (int index = otherDishes.Count - 1; index >= 0; index--)
                {
                    dishInfo.AddFirst(otherDishes[index]);
                }
            }
            // The main-dish query differs from the replacement query only in its source table, a
            // fixed AddPrice of '0' and IsMainDish 1. It is run only when the selection kept the
            // main dish.
            if (containMDUID && !string.Equals(mainDishUID, ""))
            {
                string mainDishSQL = "";
                if (orderSource == 0)
                {
                    mainDishSQL = "SELECT BasePackageDish.DishID,BasePackageDish.DishNumber,BasePackageDish.ZuoFaID,BasePackageDish.ZuoFaName,BaseDish.DishName,BaseDish.TypeID,BaseDishType.TypeName,BaseDish.UnitID,BaseDish.UnitName,IFNULL(BaseDish.SpecsName,'') as Spec, '0' as AddPrice, IFNULL(BaseTMLCDish.DishPrice,BaseDish.SalePrice) as DishPrice,BaseDish.MemberPrice,BaseDish.WebPrice,BaseDish.CostMoney,BaseDish.IsTemp,BaseDish.ChangeZuofa,BaseDish.ChangeWeight,1 as IsMainDish " +
                              " FROM BasePackageDish INNER JOIN BaseDish ON BasePackageDish.DishID = BaseDish.UID INNER JOIN BaseDishType ON BaseDish.TypeID = BaseDishType.UID LEFT OUTER JOIN BaseTMLCDish ON BaseDish.UID = BaseTMLCDish.DishID AND BaseTMLCDish.TMLCID = '" + EscapeSql(tmlcID) + "'" +
                              " WHERE BasePackageDish.UID ='" + EscapeSql(mainDishUID) + "'";
                }
                else
                {
                    mainDishSQL = "SELECT BasePackageDish.DishID,BasePackageDish.DishNumber,BasePackageDish.ZuoFaID,BasePackageDish.ZuoFaName,BaseDish.DishName,BaseDish.TypeID,BaseDishType.TypeName,BaseDish.UnitID,BaseDish.UnitName,IFNULL(BaseDish.SpecsName,'') as Spec, '0' as AddPrice, BaseDish.SalePrice as DishPrice,BaseDish.MemberPrice,BaseDish.WebPrice,BaseDish.CostMoney,BaseDish.IsTemp,BaseDish.ChangeZuofa,BaseDish.ChangeWeight,1 as IsMainDish " +
                              " FROM BasePackageDish INNER JOIN BaseDish ON BasePackageDish.DishID = BaseDish.UID INNER JOIN BaseDishType ON BaseDish.TypeID = BaseDishType.UID" +
                              " WHERE BasePackageDish.UID ='" + EscapeSql(mainDishUID) + "'";
                }
                JArray mainDish = JArray.Parse(Com.Dalvedex.Common.JsonTool.DateTableToJson(Com.Dalvedex.Common.DataManager.Instance.ExecuteQueryReturnTable(mainDishSQL)));
                // A kept main dish that no longer exists in BasePackageDish aborts the whole
                // replacement with null, so no partial statement list is returned.
                if (mainDish.Count <= 0)
                {
                    return null;
                }
                // Inserted after the replacement rows were added, so the main dish ends up first.
                dishInfo.AddFirst(mainDish[0]);
            }
            // null tells the caller there is nothing to write. The original detail row is then not
            // deleted either.
            if (dishInfo.Count <= 0)
            {
                return null;
            }

            List<string> sqls = new List<string>();
            string timeString = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            decimal sumAddPrice = 0;
            // Pairs every database row with every selected entry and emits one INSERT for each
            // pair that survives the filters below, so two entries with the same DishID and role
            // produce two rows.
            for (int dishIndex = 0; dishIndex < dishInfo.Count; dishIndex++)
            {
                for (int orderPackageDishIndex = 0; orderPackageDishIndex < selectedDishGroup.Count; orderPackageDishIndex++)
                {
                    JObject dbDish = JObject.FromObject(dishInfo[dishIndex]);
                    JObject curOrderPackageDish = JObject.FromObject(selectedDishGroup[orderPackageDishIndex]);

                    // Pairs are matched on DishID, not on the package or replacement UID used in
                    // the queries.
                    if (!string.Equals(dbDish["DishID"].ToString(), curOrderPackageDish["DishID"].ToString()))
                    {
                        continue;
                    }
                    // An entry without DefaultDishID pairs only with the main-dish row (IsMainDish
                    // 1). An entry with DefaultDishID pairs only with replacement rows (IsMainDish
                    // 0). This keeps the same DishID from being inserted under both roles.
                    if ((curOrderPackageDish["DefaultDishID"] == null) && (string.Equals(dbDish["IsMainDish"].ToString(), "0")))
                    {
                        continue;
                    }
                    if ((curOrderPackageDish["DefaultDishID"] != null) && (string.Equals(dbDish["IsMainDish"].ToString(), "1")))
                    {
                        continue;
                    }
                    //数量为0 不做替换
                    if (int.Parse(curOrderPackageDish["UnitNum"].ToString()) == 0)
                    {
                        continue;
                    }
                    // An empty AddPrice counts as 0. The per-row surcharges are summed and
                    // returned as sumAddPrice, for example 2 and 3.5 give 5.5.
                    decimal curAddPrice = Convert.ToDecimal(string.Equals(dbDish["AddPrice"].ToString(), "") ? "0" : dbDish["AddPrice"].ToString());
                    sumAddPrice += curAddPrice;
                    // The quantity comes from the selected entry, not from the package definition.
                    // It is parsed with thousands separators allowed, so "1,000.5" becomes 1000.5
                    // under a culture using those separators.
                    dbDish["DishNumber"] = decimal.Parse(curOrderPackageDish["DishNumber"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands);
                    string dishName = dbDish["DishName"].ToString();
                    //规格
                    if (!string.Equals(dbDish["Spec"].ToString(), "") && !dishName.Contains(dbDish["Spec"].ToString()))
                    {
                        dishName += "(" + dbDish["Spec"].ToString() + ")";
                    }
                    // DishNumOK is 0 for ChangeWeight dishes and 1 otherwise. Total and paid money
                    // are both DishPrice times DishNumber, for example 12.5 × 2 = 25, with 0
                    // discount. The commission column is 0 when the row has no TiChengPrice field,
                    // which neither query selects. OrderID, StoreID, table, package, display order
                    // and AddTime are copied from the replaced row, and every other timestamp uses
                    // the single timeString.
                    string sql = "INSERT INTO  OrderPackageDishDetail(UID, OrderID, StoreID, OrderZhuoTaiDishID, PackageID,OrderZhuoTaiID, DishID, DishName, DishTypeID, DishTypeName, UnitID, UnitName, DishNum, IsSelect, DishTuiCaiNum, DishZengSongNum, DishNumOK, DishTZS, DishPrice, DishVIPPrice, DishWebPrice, DishTotalMoney, DishZheKouMoney, DishPaidMoney, DishCostMoney,DishTiChengMoney, DishStatusDesc, DishStatusID, WaiterID, WaiterName, DishDisplayOrder, ShangCaiShiJian, IfHuaCai,HuaCaiNum, IsTemp, ZuoFaIDs, ZuoFaNames, KouWeiIDS,KouWeiNames, Memo1, Memo2,Memo3, Memo4,Memo5,Memo6,AddUser, AddTime, UpdateUser, UpdateTime,SongDanUserName,SongDanTime,Spec)VALUES ('" + Guid.NewGuid().ToString("N") + "','" + EscapeSql(orderPackageDish.OrderID) + "'," + orderPackageDish.StoreID.ToString() + ",'" + EscapeSql(orderPackageDish.OrderZhuoTaiDishID) + "','" + orderPackageDish.PackageID + "','" + EscapeSql(orderPackageDish.OrderZhuoTaiID) + "','" + EscapeSql(dbDish["DishID"].ToString()) + "','" + EscapeSql(dishName) + "','" + EscapeSql(dbDish["TypeID"].ToString()) + "','" + EscapeSql(dbDish["TypeName"].ToString()) + "','" + EscapeSql(dbDish["UnitID"].ToString()) + "','" + EscapeSql(dbDish["UnitName"].ToString()) + "'," + dbDish["DishNumber"].ToString() + ",1,0,0," + (CommonTool.ConvertToBool(dbDish["ChangeWeight"]) ? 0 : 1) + ",0," + dbDish["DishPrice"].ToString() + "," + dbDish["MemberPrice"].ToString() + "," + dbDish["WebPrice"].ToString() + "," + Com.Dalvedex.Common.Formatter.GetMoneyFormatter(float.Parse(dbDish["DishPrice"].ToString()) * float.Parse(dbDish["DishNumber"].ToString())) + ",0," + Com.Dalvedex.Common.Formatter.GetMoneyFormatter(float.Parse(dbDish["DishPrice"].ToString()) * float.Parse(dbDish["DishNumber"].ToString())) + "," + dbDish["CostMoney"].ToString() + "," + (dbDish["TiChengPrice"] != null ? Com.Dalvedex.Common.Formatter.GetMoneyFormatter(dbDish["TiChengPrice"].ToString()) : 0) + ",'',0,'" + Com.Dalvedex.Common.UserManager.CurrentUserID + "','" + Com.Dalvedex.Common.UserManager.CurrentUserName + "'," + orderPackageDish.DishDisplayOrder.ToString() + ",'" + timeString + "',0,'" + JavaScriptInterop.Instance.generateHuaCaiNum() + "'," + dbDish["IsTemp"].ToString() + ",'" + EscapeSql(curOrderPackageDish["ZuoFaIDs"].ToString()) + "','" + EscapeSql(curOrderPackageDish["ZuoFaNames"].ToString()) + "','" + EscapeSql(curOrderPackageDish["KouWeiIDS"].ToString()) + "','" + EscapeSql(curOrderPackageDish["KouWeiNames"].ToString()) + "','0','" + dbDish["ChangeZuofa"].ToString() + "','','','" + EscapeSql(mainDishUID) + "','','" + Com.Dalvedex.Common.UserManager.CurrentUserID + "','" + orderPackageDish.AddTime.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + Com.Dalvedex.Common.UserManager.CurrentUserID + "','" + timeString + "','" + Com.Dalvedex.Common.UserManager.CurrentUserName + "','" + timeString + "','" + EscapeSql(dbDish["Spec"].ToString()) + "')";
                    sqls.Add(sql);
                }
            }
            // The delete of the replaced row is appended after all inserts, so running the list in
            // order adds the new rows before removing the old one.
            sqls.Add("DELETE  FROM OrderPackageDishDetail WHERE UID = '" + EscapeSql(orderPackageDish.UID) + "'");
            // The caller reads "sumAddPrice" as a decimal and "sqls" as a List<string>.
            return new Dictionary<string, object>() { { "sumAddPrice", sumAddPrice }, { "sqls", sqls } };
        }
        /// <summary>
        /// 修改品项
        /// </summary>
        /// <param name="orderZhuoTaiDishString"></param>
        /// <returns></returns>
        public HandleResult UpdateOrderDish(string orderZhuoTaiDishString)
        {
            // The JSON must deserialize into a full OrderZhuoTaiDish, because UpdateSql writes the
            // entity as given, apart from the two stamped audit fields. On failure ResultCode
            // keeps the HandleResult default and only Message is set.
            HandleResult result = new HandleResult();
            Com.Dalvedex.Data.OrderZhuoTaiDish orderZhuoTaiDish = Com.Dalvedex.Common.JsonTool.Deserialize<Com.Dalvedex.Data.OrderZhuoTaiDish>(orderZhuoTaiDishString);
            orderZhuoTaiDish.UpdateTime = DateTime.Now;
            orderZhuoTaiDish.UpdateUser = orderZhuoTaiDish.UpdateUser = Com.Dalvedex.Common.UserManager.CurrentUserID;
            bool isOK = Com.Dalvedex.Common.DataManager.Instance.ExecuteNonQuery(orderZhuoTaiDish.UpdateSql);
            if (isOK)
            {
                result.ResultCode = 0;
                result.Data = orderZhuoTaiDish;
            }
            else
                result.Message = "数据库操作失败";
            return result;
        }

        /// <summary>
        /// 修改套餐明细
        /// </summary>
        /// <param name="orderPackageDishString"></param>
        /// <returns></returns>
        public HandleResult UpdateOrderPackageDish(string orderPackageDishString)
        {
            HandleResult result = new HandleResult();
            // Works like UpdateOrderDish, but for a set-meal detail row.
            Com.Dalvedex.Data.OrderPackageDishDetail orderPackageDish = Com.Dalvedex.Common.JsonTool.Deserialize<Com.Dalvedex.Data.OrderPackageDishDetail>(orderPackageDishString);
            orderPackageDish.UpdateTime = DateTime.Now;
            orderPackageDish.UpdateUser = orderPackageDish.UpdateUser = Com.Dalvedex.Common.UserManager.CurrentUserID;
            bool isOK = Com.Dalvedex.Common.DataManager.Instance.ExecuteNonQuery(orderPackageDish.UpdateSql);
            if (isOK)
            {
                result.ResultCode = 0;
                result.Data = orderPackageDish;
            }
            else
                result.Message = "数据库操作失败";
            return result;
        }
        /// <summary>
        /// Builds the numeric codes (enum ToString("d")) of the follow-up operations offered for an
        /// order dish. A package that is not temporary offers only 套餐替换品项, and only when it already
        /// has selected detail rows. A non-package dish gets codes from its weight, per-person,
        /// price and 做法 flags.
        /// </summary>
        List<string> GetDianCaiOperationList(Com.Dalvedex.Data.OrderZhuoTaiDish orderDish, Com.Dalvedex.Data.BaseDish dish)
        {
            List<string> operationList = new List<string>();
            if (orderDish.IsPackage)
            {
                if (!orderDish.IsTemp)
                {
                    List<Com.Dalvedex.Data.OrderPackageDishDetail> packageDishDetailList =
                        Com.Dalvedex.Common.EntityTool.GetEntityList<Com.Dalvedex.Data.OrderPackageDishDetail>(
                            "OrderZhuoTaiDishID = '" + EscapeSql(orderDish.UID) + "' AND IsSelect = 1"
                            , "", "DishDisplayOrder DESC");
                    if (packageDishDetailList.Count > 0)
                    {
                        operationList.Add(E_ADD_DISH_OPERATION.套餐替换品项.ToString("d"));
                    }
                }
            }
            else
            {
                // Weighable dishes get 称重 when the local setting useelectronicbalance is "1", and
                // 修改重量 otherwise. Only dishes that are not weighable can get 修改数量, through
                // IsPerPerson.
                if (dish.ChangeWeight)
                {
                    if (string.Equals(Com.Dalvedex.Common.Settings.GetLocalSetting<string>("useelectronicbalance", "0"), "1"))
                    {
                        operationList.Add(E_ADD_DISH_OPERATION.称重.ToString("d"));
                    }
                    else
                    {
                        operationList.Add(E_ADD_DISH_OPERATION.修改重量.ToString("d"));
                    }
                }
                else if (dish.IsPerPerson)
                {
                    operationList.Add(E_ADD_DISH_OPERATION.修改数量.ToString("d"));
                }
                // 修改单价 is offered here only for non-temporary dishes with a zero sale price.
                // Temporary dishes get it from the IsTemp block below, so the code is never added
                // twice.
                if (dish.ChangePrice && dish.SalePrice == 0 && (!dish.IsTemp))
                {
                    operationList.Add(E_ADD_DISH_OPERATION.修改单价.ToString("d"));
                }
                if (dish.ChangeZuofa)
                {
                    operationList.Add(E_ADD_DISH_OPERATION.必选做法.ToString("d"));
                }
            }

            // Side-dish selection is checked for every dish, package or not.
            if (Com.Dalvedex.Data.BaseDataHandler.Instance.GetRelatedSideDishes(dish.UID).Count > 0)
            {
                operationList.Add(E_ADD_DISH_OPERATION.选配菜.ToString("d"));
            }

            // Temporary dishes always allow price and name edits, and temporary packages can also
            // be expanded.
            if (dish.IsTemp)
            {
                if (dish.IsPackage)
                {
                    operationList.Add(E_ADD_DISH_OPERATION.展开套餐.ToString("d"));
                }
                operationList.Add(E_ADD_DISH_OPERATION.修改单价.ToString("d"));
                operationList.Add(E_ADD_DISH_OPERATION.修改品项名.ToString("d"));
            }
            return operationList;
        }
        /// <summary>
        /// Same rules as the order-dish overload for a set-meal detail row, without the package
        /// branch and without 展开套餐.
        /// </summary>
        List<string> GetDianCaiOperationList(Com.Dalvedex.Data.OrderPackageDishDetail orderDish, Com.Dalvedex.Data.BaseDish dish)
        {
            List<string> operationList = new List<string>();

            if (dish.ChangeWeight)
            {
                if (string.Equals(Com.Dalvedex.Common.Settings.GetLocalSetting<string>("useelectronicbalance", "0"), "1"))
                {
                    operationList.Add(E_ADD_DISH_OPERATION.称重.ToString("d"));
                }
                else
                {
                    operationList.Add(E_ADD_DISH_OPERATION.修改重量.ToString("d"));
                }
            }
            else if (dish.IsPerPerson)
            {
                operationList.Add(E_ADD_DISH_OPERATION.修改数量.ToString("d"));
            }
            if (dish.ChangePrice && dish.SalePrice == 0 && (!dish.IsTemp))
            {
                operationList.Add(E_ADD_DISH_OPERATION.修改单价.ToString("d"));
            }
            if (dish.ChangeZuofa)
            {
                operationList.Add(E_ADD_DISH_OPERATION.必选做法.ToString("d"));
            }

            if (Com.Dalvedex.Data.BaseDataHandler.Instance.GetRelatedSideDishes(dish.UID).Count > 0)
            {
                operationList.Add(E_ADD_DISH_OPERATION.选配菜.ToString("d"));
            }

            if (dish.IsTemp)
            {
                operationList.Add(E_ADD_DISH_OPERATION.修改单价.ToString("d"));
                operationList.Add(E_ADD_DISH_OPERATION.修改品项名.ToString("d"));
            }
            return operationList;
        }
        /// <summary>
        /// 添加套餐品项
        /// </summary>
        /// <param name="orderID">主键</param>
        /// <param name="orderZhuoTaiID">主键</param>
        /// <param name="orderZhuoTaiDishID">主键</param>
        /// <param name="dishID">主键</param>
        /// <param name="dishNum"></param>
        /// <param name="userID"></param>
        /// <param name="orderSource">0-点单 1-套餐替换品项</param>
        /// <param name="dishSource">0-套餐明细 1-可替换品项</param>
        /// <returns></returns>
        public HandleResult AddOrderPackageDish(string orderID, string orderZhuoTaiID, string orderZhuoTaiDishID, string dishID, decimal dishNum, string userID, int orderSource = 1, int dishSource = 0)
        {
            HandleResult result = new HandleResult();
            // All three order keys must be non-blank. dishID is not checked here and is resolved
            // through BaseDataHandler below.
            if (string.IsNullOrWhiteSpace(orderID) || string.IsNullOrWhiteSpace(orderZhuoTaiID) || string.IsNullOrWhiteSpace(orderZhuoTaiDishID))
            {
                result.SetFail("未找到指定订单");
                return result;
            }

            Com.Dalvedex.Data.BaseDish dish = Com.Dalvedex.Data.BaseDataHandler.Instance.GetBaseDish(dishID);

            Com.Dalvedex.Data.OrderPackageDishDetail orderDishInfo = new Com.Dalvedex.Data.OrderPackageDishDetail();
            orderDishInfo.UID = Guid.NewGuid().ToString("N");
            orderDishInfo.StoreID = Com.Dalvedex.Common.UserManager.CurrentStoreID;
            orderDishInfo.OrderID = orderID;
            orderDishInfo.OrderZhuoTaiID = orderZhuoTaiID;
            orderDishInfo.OrderZhuoTaiDishID = orderZhuoTaiDishID;
            orderDishInfo.DishID = dishID;//单品
            string dishName = dish.DishName;
            // The spec is appended in brackets only when SpecsDishUID is non-null but blank and
            // SpecsName is non-blank.
            dishName += dish.SpecsDishUID != null && string.IsNullOrWhiteSpace(dish.SpecsDishUID.Trim()) && dish.SpecsName != null && !string.IsNullOrWhiteSpace(dish.SpecsName.Trim()) ? "(" + dish.SpecsName + ")" : "";
            orderDishInfo.DishName = dishName;//单品
            orderDishInfo.DishTypeID = dish.TypeID;//单品
            orderDishInfo.DishTypeName = dish.TypeName;//单品
            orderDishInfo.UnitID = dish.UnitID;//单品
            orderDishInfo.UnitName = dish.UnitName;//单品
            orderDishInfo.DishNum = dishNum;
            orderDishInfo.DishTuiCaiNum = 0;
            orderDishInfo.DishZengSongNum = 0;
            // Weighable dishes start with DishNumOK false, matching the 0 flag the replacement
            // insert writes for ChangeWeight dishes.
            if (dish.ChangeWeight)
            {
                orderDishInfo.DishNumOK = false;
            }
            else
            {
                orderDishInfo.DishNumOK = true;
            }
            orderDishInfo.DishTZS = 0;
            orderDishInfo.DishWebPrice = dish.WebPrice;
            orderDishInfo.DishZheKouMoney = 0;
            orderDishInfo.DishPrice = dish.SalePrice;
            orderDishInfo.DishVIPPrice = orderDishInfo.DishPrice;
            orderDishInfo.IsTeJia = false;
            // The total is the formatted price × quantity passed to GetMoneyBaseUnit together with
            // the unit name. The paid amount equals the total because the discount is fixed at 0.
            decimal dishMoney = Business.QianTai.GetMoneyBaseUnit(Com.Dalvedex.Common.Formatter.GetMoneyFormatter(orderDishInfo.DishPrice * orderDishInfo.DishNum), dish.UnitName);
            orderDishInfo.DishTotalMoney = dishMoney;
            orderDishInfo.DishPaidMoney = orderDishInfo.DishTotalMoney - orderDishInfo.DishZheKouMoney;
            orderDishInfo.DishCostMoney = dish.CostMoney;
            orderDishInfo.DishTiChengMoney = dish.TiChengPrice;
            orderDishInfo.DishStatusDesc = "";
            orderDishInfo.DishStatusID = 2;
            orderDishInfo.WaiterID = Com.Dalvedex.Common.UserManager.CurrentUserID;
            orderDishInfo.WaiterName = Com.Dalvedex.Common.UserManager.CurrentUserName;
            orderDishInfo.DishDisplayOrder = 1;
            orderDishInfo.ShangCaiShiJian = DateTime.Now;
            orderDishInfo.IfHuaCai = false;
            string sEquipmentID = "";
            string sPrinterName = "";
            // HuaCaiNum takes the equipment ID from GenerateHuaCaiNum when that call returns true,
            // and "0000" otherwise.
            orderDishInfo.HuaCaiNum = Business.QianTai.GenerateHuaCaiNum(out sEquipmentID, out sPrinterName) ? sEquipmentID : "0000";
            orderDishInfo.IsTemp = dish.IsTemp;
            orderDishInfo.ZuoFaIDs = "";
            orderDishInfo.ZuoFaNames = "";
            orderDishInfo.KouWeiIDS = "";
            orderDishInfo.KouWeiNames = "";
            // Memo1 records dishSource (0 or 1) and Memo2 the ChangeZuofa flag, as "1" or "0".
            orderDishInfo.Memo1 = dishSource.ToString("d");
            orderDishInfo.Memo2 = dish.ChangeZuofa ? "1" : "0";
            orderDishInfo.Memo3 = "";
            orderDishInfo.Memo4 = "";
            // Memo5 is left empty, so a later GetReplacePackageDishesSql on this row finds no
            // main-dish UID.
            orderDishInfo.Memo5 = "";
            orderDishInfo.Memo6 = "";
            orderDishInfo.ParentID = "";
            orderDishInfo.AddUser = Com.Dalvedex.Common.UserManager.CurrentUserID;
            orderDishInfo.AddTime = DateTime.Now;
            orderDishInfo.UpdateUser = Com.Dalvedex.Common.UserManager.CurrentUserID;
            orderDishInfo.UpdateTime = DateTime.Now;
            orderDishInfo.SongDanUserName = Com.Dalvedex.Common.UserManager.CurrentUserName;
            orderDishInfo.SongDanTime = DateTime.Now;
            orderDishInfo.Spec = dish.SpecsName;

            List<string> sqls = new List<string>();
            sqls.Add(orderDishInfo.InsertSql);
            // A single statement, run through the batch API.
            bool isOK = Com.Dalvedex.Common.DataManager.Instance.ExecuteBatch(sqls);
            if (isOK)
            {
                result.ResultCode = 0;
                // Data pairs the inserted entity with its operation codes joined by commas, or an
                // empty string when none apply.
                result.Data = new KeyValuePair<Com.Dalvedex.Data.OrderPackageDishDetail, string>(orderDishInfo, string.Join(",", GetDianCaiOperationList(orderDishInfo, dish)));
            }
            else
                result.Message = "数据库操作失败";
            return result;
        }
        /// <summary>
        /// 删除品项
        /// </summary>
        /// <param name="orderDishID"></param>
        /// <returns></returns>
        public HandleResult DeleteDish(string orderDishID)
        {
            HandleResult result = new HandleResult();
            // A missing dish or one already in the send status is refused before anything is
            // deleted.
            Com.Dalvedex.Data.OrderZhuoTaiDish orderDish = QianTai.GetOrderZhuoTaiDish(orderDishID);
            if (object.Equals(orderDish, null))
            {
                result.Message = "未找到品项";
                return result;
            }
            if (orderDish.DishStatusID == (int)E_ORDER_DISH_STATUS.send)
            {
                result.Message = "品项已送单，无法删除";
                return result;
            }

            // Removes the dish and any dish whose ParentID is this UID. IFNULL makes rows with a
            // null ParentID compare as '' so they never match.
            string sql1 = "DELETE FROM OrderZhuoTaiDish WHERE UID='" + EscapeSql(orderDishID) + "' OR IFNULL(ParentID,'')='" + EscapeSql(orderDishID) + "'";
            string sql2 = "DELETE FROM OrderPackageDishDetail WHERE OrderZhuoTaiDishID = '" + EscapeSql(orderDishID) + "'";
            string sql3 = "DELETE FROM OrderZengSongDish WHERE OrderZhuoTaiDishID = '" + EscapeSql(orderDishID) + "'";
            // All three deletes go out together, so the dish's set-meal details and its
            // OrderZengSongDish rows go with it.
            bool isOK = Com.Dalvedex.Common.DataManager.Instance.ExecuteBatch(new string[] { sql1, sql2, sql3 });
            if (isOK)
            {
                result.ResultCode = 0;
            }
            else
                result.Message = "数据库操作失败";
            return result;
        }
        /// <summary>
        /// 删除套餐明细
        /// </summary>
        /// <param name="orderPackageDishID"></param>
        /// <returns></returns>
        public HandleResult DeletePackageDish(string orderPackageDishID)
        {
            HandleResult result = new HandleResult();
            Com.Dalvedex.Data.OrderPackageDishDetail orderPackageDish = QianTai.GetOrderPackageDishDetail(orderPackageDishID);
            if (object.Equals(orderPackageDish, null))
            {
                result.Message = "未找到品项";
                return result;
            }
            if (orderPackageDish.DishStatusID == (int)E_ORDER_DISH_STATUS.send)
            {
                result.Message = "品项已送单，无法删除";
                return result;
            }
            // Like DeleteDish, also removing child detail rows through ParentID, but in a single
            // statement.
            string sql = "DELETE FROM OrderPackageDishDetail WHERE UID='" + EscapeSql(orderPackageDishID) + "' OR IFNULL(ParentID,'')='" + EscapeSql(orderPackageDishID) + "'";
            bool isOK = Com.Dalvedex.Common.DataManager.Instance.ExecuteNonQuery(sql);
            if (isOK)
            {
                result.ResultCode = 0;
            }
            else
                result.Message = "数据库操作失败";
            return result;
        }

        /// <summary>
        /// 修改订单信息，整单退菜 后调用
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public bool UpdateOrderInfo(string orderID)
        {
            // Reduces the UpdateOrderInfoExtra result to its CompleteSuccess flag.
            return this.UpdateOrderInfoExtra(orderID).CompleteSuccess;
        }

        public Com.Dalvedex.Common.HandleResult UpdateOrderReturnOrderInfo(string orderID)
        {
            // On success the caller gets the freshly loaded order-related info instead of this
            // result. On failure it gets the failing result unchanged.
            HandleResult handleResult = this.UpdateOrderInfoExtra(orderID);
            //db操作成功！
            if (handleResult.CompleteSuccess)
            {
                //获取订单相关所有信息
                return BusinessHandler.Instance.GetOrderRelatedInfo(orderID);
            }
            return handleResult;
        }

        /// <summary>
        /// 修改订单塔卡号
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="taikaHao"></param>
        /// <returns></returns>
        public HandleResult UpdateOrderTaikaHao(string orderID, string taikaHao)
        {
            HandleResult result = new HandleResult();
            // Loads the open order by UID, changes one field, stamps the audit fields, and writes
            // the whole entity back through UpdateSql. UpdateOrderFaPiao and UpdateOrderDesc
            // follow the same steps.
            Com.Dalvedex.Data.OrderInfo hisOrder = Com.Dalvedex.Common.EntityTool.GetEntity<Com.Dalvedex.Data.OrderInfo>("UID = '" + EscapeSql(orderID) + "'", "");
            hisOrder.TaiKaHao = taikaHao;
            hisOrder.UpdateTime = DateTime.Now;
            hisOrder.UpdateUser = Com.Dalvedex.Common.UserManager.CurrentUserID;
            bool isOK = Com.Dalvedex.Common.DataManager.Instance.ExecuteNonQuery(hisOrder.UpdateSql);
            if (isOK)
            {
                result.ResultCode = 0;
            }
            else
                result.Message = "数据库操作失败";
            return result;
        }
        /// <summary>
        /// 修改订单发票金额
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="faPiao"></param>
        /// <returns></returns>
        public HandleResult UpdateOrderFaPiao(string orderID, decimal faPiao)
        {
            HandleResult result = new HandleResult();
            // Same load, stamp and write steps as UpdateOrderTaikaHao, applied to FaPiaoMoney.
            Com.Dalvedex.Data.OrderInfo hisOrder = Com.Dalvedex.Common.EntityTool.GetEntity<Com.Dalvedex.Data.OrderInfo>("UID = '" + EscapeSql(orderID) + "'", "");
            hisOrder.FaPiaoMoney = faPiao;
            hisOrder.UpdateTime = DateTime.Now;
            hisOrder.UpdateUser = Com.Dalvedex.Common.UserManager.CurrentUserID;
            bool isOK = Com.Dalvedex.Common.DataManager.Instance.ExecuteNonQuery(hisOrder.UpdateSql);
            if (isOK)
            {
                result.ResultCode = 0;
            }
            else
                result.Message = "数据库操作失败";
            return result;
        }
        /// <summary>
        /// 修改订单备注
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="orderDesc"></param>
        /// <returns></returns>
        public HandleResult UpdateOrderDesc(string orderID, string orderDesc)
        {
            HandleResult result = new HandleResult();
            // Same load, stamp and write steps, applied to OrderDesc of the open order.
            Com.Dalvedex.Data.OrderInfo hisOrder = Com.Dalvedex.Common.EntityTool.GetEntity<Com.Dalvedex.Data.OrderInfo>("UID = '" + EscapeSql(orderID) + "'", "");
            hisOrder.OrderDesc = orderDesc;
            hisOrder.UpdateTime = DateTime.Now;
            hisOrder.UpdateUser = Com.Dalvedex.Common.UserManager.CurrentUserID;
            bool isOK = Com.Dalvedex.Common.DataManager.Instance.ExecuteNonQuery(hisOrder.UpdateSql);
            if (isOK)
            {
                result.ResultCode = 0;
            }
            else
                result.Message = "数据库操作失败";
            return result;
        }
        /// <summary>
        /// 修改订单备注
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="orderDesc"></param>
        /// <returns></returns>
        public HandleResult UpdateHisOrderDesc(string orderID, string orderDesc)
        {
            HandleResult result = new HandleResult();
            // Same steps as UpdateOrderDesc, applied to the HisOrderInfo record instead of the
            // open order.
            Com.Dalvedex.Data.HisOrderInfo hisOrder = Com.Dalvedex.Common.EntityTool.GetEntity<Com.Dalvedex.Data.HisOrderInfo>("UID = '" + EscapeSql(orderID) + "'", "");
            hisOrder.OrderDesc = orderDesc;
            hisOrder.UpdateTime = DateTime.Now;
            hisOrder.UpdateUser = Com.Dalvedex.Common.UserManager.CurrentUserID;
            bool isOK = Com.Dalvedex.Common.DataManager.Instance.ExecuteNonQuery(hisOrder.UpdateSql);
            if (isOK)
            {
                result.ResultCode = 0;
            }
            else
                result.Message = "数据库操作失败";
            return result;
        }

        /// <summary>
        /// 修改用餐人数
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="peopleNum"></param>
        /// <returns></returns>
        public HandleResult UpdateHisOrderPeopleNum(string orderID, int peopleNum)
        {
            HandleResult result = new HandleResult();

            // Updates the ZTPeopleNum of the HisOrderZhuoTai matched by OrderID before updating
            // the order itself.
            Com.Dalvedex.Data.HisOrderZhuoTai hisOrderZhuoTai = Com.Dalvedex.Common.EntityTool.GetEntity<Com.Dalvedex.Data.HisOrderZhuoTai>("OrderID = '" + EscapeSql(orderID) + "'", "");
            hisOrderZhuoTai.ZTPeopleNum = peopleNum;
            hisOrderZhuoTai.UpdateTime = DateTime.Now;
            hisOrderZhuoTai.UpdateUser = Com.Dalvedex.Common.UserManager.CurrentUserID;
            // The outcome of this update is not checked.
            Com.Dalvedex.Common.DataManager.Instance.ExecuteNonQuery(hisOrderZhuoTai.UpdateSql);

            // The order-level TotalPeopleNum is set to the same value as the table record.
            Com.Dalvedex.Data.HisOrderInfo hisOrder = Com.Dalvedex.Common.EntityTool.GetEntity<Com.Dalvedex.Data.HisOrderInfo>("UID = '" + EscapeSql(orderID) + "'", "");
            hisOrder.TotalPeopleNum = peopleNum;
            hisOrder.UpdateTime = DateTime.Now;
            hisOrder.UpdateUser = Com.Dalvedex.Common.UserManager.CurrentUserID;
            // The returned result reflects only this second update.
            bool isOK = Com.Dalvedex.Common.DataManager.Instance.ExecuteNonQuery(hisOrder.UpdateSql);
            if (isOK)
            {
                result.ResultCode = 0;
            }
            else
                result.Message = "数据库操作失败";
            return result;
        }
    }
}
