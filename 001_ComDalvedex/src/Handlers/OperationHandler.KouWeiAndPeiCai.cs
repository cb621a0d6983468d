/*
 * Edits the taste options and side dishes attached to ordered dishes, both for ordinary table
 * dishes (OrderZhuoTaiDish) and for items inside set meals (OrderPackageDishDetail). Each public
 * method loads its target through BusinessHandler and rejects it when it is missing or already in
 * the send status. It then changes the model and saves it as one UpdateSql statement, as a batch
 * through DataManager.ExecuteBatch, or through the model's own Insert/Update. The side-dish
 * methods then rebuild the parent's name summary (Memo6) and money totals from the stored child
 * rows, so the child writes must succeed before the parent is recalculated.
 */
using Com.Dalvedex.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Dalvedex.Common;
using Com.Dalvedex.Business;

namespace Com.Dalvedex.Handlers
{
    #region OperationHandler

    /// <summary>
    /// OperationHandler
    /// </summary>
    public partial class OperationHandler
    {
        /// <summary>
        /// 设置做法
        /// </summary>
        /// <param name="orderZhuoTaiDishID"></param>
        /// <param name="kouWeiIDs"></param>
        /// <param name="kouWeiNames"></param>
        /// <returns></returns>
        public HandleResult SetDishKouWei(string orderZhuoTaiDishID, string kouWeiIDs, string kouWeiNames)
        {
            // Overwrites the taste list of one table dish. On success, hr.Data carries the saved
            // model, so callers can refresh without a second fetch.
            HandleResult hr = new HandleResult();
            OrderZhuoTaiDish aModel = BusinessHandler.Instance.GetOrderZhuoTaiDish(orderZhuoTaiDishID);
            // A null lookup ends here with a failure result, and no database write is attempted.
            if (object.Equals(null, aModel))
            {
                //未找到品项
                hr.SetFail("未找到品项");
                return hr;
            }
            // Dishes in the send status are rejected before any field is touched, so a sent dish
            // keeps its stored tastes.
            if (aModel.DishStatusID == (int)E_ORDER_DISH_STATUS.send)
            {
                //已送单品项不支持修改做法
                hr.SetFail("已送单品项不支持修改做法");
                return hr;
            }
            // IDs and names are stored exactly as given, replacing earlier values rather than
            // merging with them.
            aModel.KouWeiIDS = kouWeiIDs;
            aModel.KouWeiNames = kouWeiNames;
            // The audit stamp is set together with the tastes, before UpdateSql is read for the
            // write below.
            aModel.UpdateTime = DateTime.Now;
            aModel.UpdateUser = UserManager.CurrentUserID;
            // A false return from ExecuteNonQuery is reported as a database failure, and hr.Data
            // is left unset in that case.
            if (DataManager.Instance.ExecuteNonQuery(aModel.UpdateSql))
            {
                hr.CompleteSuccess = true;
                hr.Data = aModel;
            }
            else
            {
                hr.SetFail("数据库操作失败");
            }
            return hr;
        }

        /// <summary>
        /// 设置做法
        /// </summary>
        /// <param name="orderPackageDishID"></param>
        /// <param name="kouWeiIDs"></param>
        /// <param name="kouWeiNames"></param>
        /// <returns></returns>
        public HandleResult SetPackageDishKouWei(string orderPackageDishID, string kouWeiIDs, string kouWeiNames)
        {
            // Same flow as SetDishKouWei, applied to one set-meal item looked up by its
            // OrderPackageDishDetail ID.
            HandleResult hr = new HandleResult();
            OrderPackageDishDetail aModel = BusinessHandler.Instance.GetOrderPackageDishDetail(orderPackageDishID);
            if (object.Equals(null, aModel))
            {
                //未找到品项
                hr.SetFail("未找到品项");
                return hr;
            }
            // Set-meal items in the send status are refused just like ordinary dishes.
            if (aModel.DishStatusID == (int)E_ORDER_DISH_STATUS.send)
            {
                //已送单品项不支持修改做法
                hr.SetFail("已送单品项不支持修改做法");
                return hr;
            }
            // Replaces the item's taste IDs and names outright; there is no merge here.
            aModel.KouWeiIDS = kouWeiIDs;
            aModel.KouWeiNames = kouWeiNames;
            aModel.UpdateTime = DateTime.Now;
            aModel.UpdateUser = UserManager.CurrentUserID;
            // Only the boolean outcome of the single statement decides success; hr.Data is set
            // only when it is true.
            if (DataManager.Instance.ExecuteNonQuery(aModel.UpdateSql))
            {
                hr.CompleteSuccess = true;
                hr.Data = aModel;
            }
            else
            {
                hr.SetFail("数据库操作失败");
            }
            return hr;
        }

        /// <summary>
        /// 设置某桌的菜品做法口味
        /// </summary>
        /// <param name="orderZhuoTaiID"></param>
        /// <param name="kouWeiIDs"></param>
        /// <param name="kouWeiNames"></param>
        /// <returns></returns>
	    public HandleResult SetDishKouWeiForZhuoTai(string orderZhuoTaiID, string kouWeiIDs, string kouWeiNames)
        {
            // Applies one taste selection to every unsent dish at a table and to that table's
            // set-meal items, writing all changes in one ExecuteBatch call. Unlike the single-dish
            // methods, it leaves hr.Data unset.
            HandleResult hr = new HandleResult();
            // Sent dishes are filtered out here, so they are never rewritten.
            List<OrderZhuoTaiDish> ldishes = BusinessHandler.Instance.GetOrderZhuoTaiDishesBaseZhuoTai(orderZhuoTaiID).Where(o => o.DishStatusID != (int)E_ORDER_DISH_STATUS.send).ToList();
            // Set-meal items come from a separate query with false as its second argument; this
            // method applies no status filter of its own to them.
            List<OrderPackageDishDetail> lPackageDishes = BusinessHandler.Instance.GetOrderPackageDishesBaseZhuoTai(orderZhuoTaiID, false);
            // The empty check looks only at ordinary dishes, so a table whose unsent items are all
            // set-meal items fails with 未找到品项 and none of them are updated.
            if (ldishes.Count <= 0)
            {
                //未找到品项
                hr.SetFail("未找到品项");
                return hr;
            }
            // Every UpdateSql is collected first and sent together, so the table is written by one
            // batch call instead of one call per dish.
            List<string> lBatchSqls = new List<string>();
            foreach (var aModel in ldishes)
            {
                // The IsCoverWholeTableTaste setting (default "1") picks the mode. "1" replaces
                // each dish's tastes, and any other value merges the new ones into the existing
                // lists. The setting is read again for every dish.
                if (string.Equals(Settings.GetSystemConfig("IsCoverWholeTableTaste", "1"), "1"))
                {
                    aModel.KouWeiIDS = kouWeiIDs;
                    aModel.KouWeiNames = kouWeiNames;
                }
                else
                {
                    //同一做法只添加一次
                    foreach (var kouWeiID in kouWeiIDs.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        // Wrapping both sides in commas makes the test match whole entries only.
                        // Example: existing "3,15" and incoming "5": ",3,15," does not contain
                        // ",5,", so 5 is appended to give "3,15,5". Incoming "15" is found and
                        // skipped.
                        if (!("," + aModel.KouWeiIDS + ",").Contains("," + kouWeiID + ","))
                        {
                            // No separator is written before the first entry, so an empty list
                            // becomes "7" rather than ",7".
                            if (!string.IsNullOrWhiteSpace(aModel.KouWeiIDS))
                            {
                                aModel.KouWeiIDS += ",";
                            }
                            aModel.KouWeiIDS += kouWeiID;
                        }
                    }
                    // Names are merged in a separate pass with the same rule, independent of the
                    // IDs. In merge mode, kouWeiIDs and kouWeiNames must be non-null because Split
                    // is called on them.
                    foreach (var kouWeiName in kouWeiNames.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (!("," + aModel.KouWeiNames + ",").Contains("," + kouWeiName + ","))
                        {
                            if (!string.IsNullOrWhiteSpace(aModel.KouWeiNames))
                            {
                                aModel.KouWeiNames += ",";
                            }
                            aModel.KouWeiNames += kouWeiName;
                        }
                    }
                }
                // Each dish gets its own DateTime.Now stamp, so timestamps within one batch can
                // differ slightly.
                aModel.UpdateTime = DateTime.Now;
                aModel.UpdateUser = UserManager.CurrentUserID;
                lBatchSqls.Add(aModel.UpdateSql);
            }
            //设置套菜
            foreach (var aModel in lPackageDishes)
            {
                // Set-meal items follow the same replace-or-merge rule as the ordinary dishes
                // above, and the setting is read again for each item.
                if (string.Equals(Settings.GetSystemConfig("IsCoverWholeTableTaste", "1"), "1"))
                {
                    aModel.KouWeiIDS = kouWeiIDs;
                    aModel.KouWeiNames = kouWeiNames;
                }
                else
                {
                    //同一做法只添加一次
                    foreach (var kouWeiID in kouWeiIDs.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (!("," + aModel.KouWeiIDS + ",").Contains("," + kouWeiID + ","))
                        {
                            if (!string.IsNullOrWhiteSpace(aModel.KouWeiIDS))
                            {
                                aModel.KouWeiIDS += ",";
                            }
                            aModel.KouWeiIDS += kouWeiID;
                        }
                    }
                    foreach (var kouWeiName in kouWeiNames.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (!("," + aModel.KouWeiNames + ",").Contains("," + kouWeiName + ","))
                        {
                            if (!string.IsNullOrWhiteSpace(aModel.KouWeiNames))
                            {
                                aModel.KouWeiNames += ",";
                            }
                            aModel.KouWeiNames += kouWeiName;
                        }
                    }
                }
                aModel.UpdateTime = DateTime.Now;
                aModel.UpdateUser = UserManager.CurrentUserID;
                lBatchSqls.Add(aModel.UpdateSql);
            }

            // Ordinary and set-meal statements go out in one ExecuteBatch call, and only its
            // boolean outcome is reported.
            if (DataManager.Instance.ExecuteBatch(lBatchSqls.ToArray()))
            {
                hr.CompleteSuccess = true;
            }
            else
            {
                hr.SetFail("数据库操作失败");
            }
            return hr;
        }

        /// <summary>
        /// 设置某桌的套菜品项做法口味
        /// </summary>
        /// <param name="orderZhuoTaiDishID"></param>
        /// <param name="kouWeiIDs"></param>
        /// <param name="kouWeiNames"></param>
        /// <returns></returns>
        public HandleResult SetPackageDishKouWeiForZhuoTai(string orderZhuoTaiDishID, string kouWeiIDs, string kouWeiNames)
        {
            // Applies one taste selection to every unsent set-meal item whose parent is the given
            // dish ID, batching the updates. It does not scan a whole table.
            HandleResult hr = new HandleResult();
            // Items in the send status are dropped before the empty check, so a dish whose items
            // are all sent fails with 未找到品项.
            List<OrderPackageDishDetail> ldishes = BusinessHandler.Instance.GetOrderPackageDishesOrderZhuoTaiDish(orderZhuoTaiDishID).Where(o => o.DishStatusID != (int)E_ORDER_DISH_STATUS.send).ToList();
            if (ldishes.Count <= 0)
            {
                //未找到品项
                hr.SetFail("未找到品项");
                return hr;
            }
            List<string> lBatchSqls = new List<string>();
            foreach (var aModel in ldishes)
            {
                // Uses the same IsCoverWholeTableTaste switch and comma-delimited merge as
                // SetDishKouWeiForZhuoTai. Example: in merge mode, existing "2" plus incoming
                // "2,4" yields "2,4".
                if (string.Equals(Settings.GetSystemConfig("IsCoverWholeTableTaste", "1"), "1"))
                {
                    aModel.KouWeiIDS = kouWeiIDs;
                    aModel.KouWeiNames = kouWeiNames;
                }
                else
                {
                    //同一做法只添加一次
                    foreach (var kouWeiID in kouWeiIDs.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (!("," + aModel.KouWeiIDS + ",").Contains("," + kouWeiID + ","))
                        {
                            if (!string.IsNullOrWhiteSpace(aModel.KouWeiIDS))
                            {
                                aModel.KouWeiIDS += ",";
                            }
                            aModel.KouWeiIDS += kouWeiID;
                        }
                    }
                    foreach (var kouWeiName in kouWeiNames.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (!("," + aModel.KouWeiNames + ",").Contains("," + kouWeiName + ","))
                        {
                            if (!string.IsNullOrWhiteSpace(aModel.KouWeiNames))
                            {
                                aModel.KouWeiNames += ",";
                            }
                            aModel.KouWeiNames += kouWeiName;
                        }
                    }
                }
                aModel.UpdateTime = DateTime.Now;
                aModel.UpdateUser = UserManager.CurrentUserID;
                lBatchSqls.Add(aModel.UpdateSql);
            }
            // hr.Data stays unset, so callers learn only success or failure.
            if (DataManager.Instance.ExecuteBatch(lBatchSqls.ToArray()))
            {
                hr.CompleteSuccess = true;
            }
            else
            {
                hr.SetFail("数据库操作失败");
            }
            return hr;
        }

        /// <summary>
        /// 设置多个配菜
        /// </summary>
        /// <param name="orderZhuoTaiDishID"></param>
        /// <param name="jsonPeiDishes"></param>
        /// <returns></returns>
        public HandleResult SetMultiPeiCai(string orderZhuoTaiDishID, string jsonPeiDishes)
        {
            // Replaces the whole side-dish set of one table dish from a JSON array of PeiDishData,
            // then reprices the parent and reapplies the order's discounts.
            HandleResult hr = new HandleResult();
            OrderZhuoTaiDish aModel = BusinessHandler.Instance.GetOrderZhuoTaiDish(orderZhuoTaiDishID);
            if (object.Equals(null, aModel))
            {
                //未找到要设置配菜的品项
                hr.SetFail("未找到要设置配菜的品项");
                return hr;
            }
            if (string.IsNullOrWhiteSpace(jsonPeiDishes))
            {
                //需要设置的配菜参数不能为空
                hr.SetFail("需要设置的配菜参数不能为空");
                return hr;
            }

            if (aModel.DishStatusID == (int)E_ORDER_DISH_STATUS.send)
            {
                //已送单品项不支持修改配菜
                hr.SetFail("已送单品项不支持修改配菜");
                return hr;
            }
            // The JSON is parsed only after the parent passes the existence and status checks. An
            // empty array "[]" fails just below.
            List<PeiDishData> lDishes = JsonTool.Deserialize<List<PeiDishData>>(jsonPeiDishes);

            if (lDishes.Count <= 0)
            {
                //未找到需要配置的配菜
                hr.SetFail("未找到需要配置的配菜");
                return hr;
            }
            List<string> lBatchSqls = new List<string>();

            // The DELETE is first in the batch, so the parent's old side dishes are removed before
            // the new rows are inserted. Single quotes in the ID are doubled to keep the SQL
            // literal intact, and a null ID becomes an empty string.
            lBatchSqls.Add("DELETE FROM OrderZhuoTaiDish WHERE ParentID = '" + (orderZhuoTaiDishID ?? string.Empty).Replace("'", "''") + "'");
            // Entries with DishNum of zero or less are skipped, so they are deleted and not
            // re-added. Example: [{A,2},{B,0}] leaves only A. A list whose counts are all zero
            // clears every side dish.
            foreach (var peiCai in lDishes)
            {
                if (peiCai.DishNum <= 0)
                {
                    continue;
                }
                // The base dish supplies names, type, unit and prices. Its result is used without
                // a null check, so every PeiDishID must resolve to a base dish.
                BaseDish aBaseDish = BaseDataHandler.Instance.GetBaseDish(peiCai.PeiDishID);
                OrderZhuoTaiDish peiDish = new OrderZhuoTaiDish();
                // Each row gets a fresh GUID, so the same PeiDishID listed twice yields two rows.
                peiDish.UID = CommonTool.GetGuid();
                peiDish.StoreID = UserManager.CurrentStoreID;
                peiDish.OrderID = aModel.OrderID;
                peiDish.OrderZhuoTaiID = aModel.OrderZhuoTaiID;
                peiDish.DishID = peiCai.PeiDishID;
                peiDish.DishName = aBaseDish.DishName;
                peiDish.DishTypeID = aBaseDish.TypeID;
                peiDish.DishTypeName = aBaseDish.TypeName;
                peiDish.UnitID = aBaseDish.UnitID;
                peiDish.UnitName = aBaseDish.UnitName;
                // Only the quantity comes from the request. Every money total on the child starts
                // at zero, and its charge reaches the parent through GetPeiCaiMoney below.
                peiDish.DishNum = peiCai.DishNum;
                peiDish.DishTuiCaiNum = 0;
                peiDish.DishZengSongNum = 0;
                peiDish.DishNumOK = true;
                peiDish.DishTZS = 0;
                // The stored price is the base dish's VIP price, and DishVIPPrice copies it, so
                // both columns hold the same value.
                peiDish.DishPrice = aBaseDish.VipPrice;
                peiDish.IsTeJia = aBaseDish.IsTeJia;
                peiDish.DishVIPPrice = peiDish.DishPrice;
                peiDish.DishWebPrice = aBaseDish.WebPrice;
                peiDish.DishZuoFaMoney = 0;
                peiDish.DishTotalMoney = 0;
                peiDish.DishZheKouMoney = 0;
                peiDish.DishPaidMoney = 0;
                peiDish.DishCostMoney = 0;
                peiDish.DishTiChengMoney = 0;
                peiDish.DishStatusDesc = "";
                peiDish.DishStatusID = 2;
                peiDish.WaiterID = UserManager.CurrentUserID;
                peiDish.WaiterName = UserManager.CurrentUserName;
                peiDish.IsPackage = false;
                peiDish.BatchID = 1;
                peiDish.DishDisplayOrder = 1;
                peiDish.ShangCaiShiJian = DateTime.Now;
                peiDish.IsHuaCai = false;
                peiDish.HuaCaiNum = "";
                peiDish.IsTemp = aBaseDish.IsTemp;
                peiDish.ZuoFaIDs = "";
                peiDish.ZuoFaNames = "";
                peiDish.KouWeiIDS = "";
                peiDish.KouWeiNames = "";
                // Memo1 records the pc source value. Memo2 is "1" or "0" from the base dish's
                // ChangeZuofa flag. Memo3 copies the RecordNumModeForPeiCai setting (default "0")
                // at insert time.
                peiDish.Memo1 = ((int)E_ORDER_DISH_SOURCE.pc).ToString();
                peiDish.Memo2 = aBaseDish.ChangeZuofa ? "1" : "0";
                peiDish.Memo3 = Settings.GetSystemConfig("RecordNumModeForPeiCai", "0");
                peiDish.Memo4 = "";
                peiDish.Memo5 = "";
                peiDish.Memo6 = "";
                peiDish.AddUser = UserManager.CurrentUserID;
                peiDish.AddTime = DateTime.Now;
                peiDish.UpdateUser = UserManager.CurrentUserID;
                peiDish.UpdateTime = DateTime.Now;
                peiDish.SongDanUserName = UserManager.CurrentUserName;
                peiDish.SongDanTime = DateTime.Now;
                // ParentID links the row to the parent dish. The name and money lookups after the
                // batch find side dishes through this link.
                peiDish.ParentID = aModel.UID;
                lBatchSqls.Add(peiDish.InsertSql);
            }
            //进行事务，先删除再插入
            bool isOK = lBatchSqls.Count > 0 && DataManager.Instance.ExecuteBatch(lBatchSqls.ToArray());
            //事务体成功
            if (isOK)
            {
                // This runs only after the batch succeeds, because both the name summary and the
                // side-dish money are read back from the stored rows.
                aModel.Memo6 = QianTai.GetPeiCaiNames(aModel.UID);
                // The total is price × quantity + cooking-method money + side-dish money, passed
                // through GetMoneyBaseUnit with the unit name. Example: price 20, quantity 2,
                // method 3 and side dishes 5 give 48 before GetMoneyBaseUnit.
                aModel.DishTotalMoney = Formatter.GetMoneyBaseUnit(aModel.DishPrice * aModel.DishNum + aModel.DishZuoFaMoney + QianTai.GetPeiCaiMoney(aModel), aModel.UnitName);
                // Paid money is reset to the full total, and discounts are reapplied after the
                // save.
                aModel.DishPaidMoney = aModel.DishTotalMoney;
                // A dish without special pricing has its discount cleared. A special-price dish is
                // handed to CalTeJiaDishObj before it is saved.
                if (!aModel.IsTeJia)
                {
                    aModel.DishZheKouMoney = 0;
                }
                else
                {
                    QianTai.CalTeJiaDishObj(aModel);
                }
                aModel.UpdateUser = UserManager.CurrentUserID;
                aModel.UpdateTime = DateTime.Now;
                // The parent update runs apart from the batch, so by this point the side-dish rows
                // are already replaced even if this update affects zero rows.
                isOK = aModel.Update() > 0;
            }
            if (isOK)
            {
                //应用折扣
                QianTai.ApplyZheKouToDish(aModel.OrderID, true);
                // Discounts are applied across the whole order, then the parent is reloaded so
                // hr.Data reflects amounts ApplyZheKouToDish changed in storage.
                aModel = BusinessHandler.Instance.GetOrderZhuoTaiDish(aModel.UID);
                hr.CompleteSuccess = true;
                hr.Data = aModel;

            }
            else
            {
                hr.SetFail("数据库操作失败");
            }
            return hr;
        }

        /// <summary>
        /// 设置套菜多个配菜
        /// </summary>
        /// <param name="orderZhuoTaiDishID"></param>
        /// <param name="jsonPeiDishes"></param>
        /// <returns></returns>
        public HandleResult SetPackageMultiPeiCai(string orderZhuoTaiDishID, string jsonPeiDishes)
        {
            // Set-meal counterpart of SetMultiPeiCai, with the same validation, delete-then-insert
            // batch and skip rule, but on OrderPackageDishDetail rows.
            HandleResult hr = new HandleResult();
            // The ID is looked up as a set-meal item detail and also keys the DELETE below.
            OrderPackageDishDetail aModel = BusinessHandler.Instance.GetOrderPackageDishDetail(orderZhuoTaiDishID);
            if (object.Equals(null, aModel))
            {
                //未找到要设置配菜的品项
                hr.SetFail("未找到要设置配菜的品项");
                return hr;
            }
            if (string.IsNullOrWhiteSpace(jsonPeiDishes))
            {
                //需要设置的配菜参数不能为空
                hr.SetFail("需要设置的配菜参数不能为空");
                return hr;
            }

            if (aModel.DishStatusID == (int)E_ORDER_DISH_STATUS.send)
            {
                //已送单品项不支持修改配菜
                hr.SetFail("已送单品项不支持修改配菜");
                return hr;
            }
            List<PeiDishData> lDishes = JsonTool.Deserialize<List<PeiDishData>>(jsonPeiDishes);

            if (lDishes.Count <= 0)
            {
                //未找到需要配置的配菜
                hr.SetFail("未找到需要配置的配菜");
                return hr;
            }
            List<string> lBatchSqls = new List<string>();

            // Removes existing set-meal side dishes whose ParentID equals the passed ID, with
            // quotes doubled as in SetMultiPeiCai.
            lBatchSqls.Add("DELETE FROM OrderPackageDishDetail WHERE ParentID = '" + (orderZhuoTaiDishID ?? string.Empty).Replace("'", "''") + "'");
            foreach (var peiCai in lDishes)
            {
                // Zero or negative counts are skipped, so those side dishes end up removed.
                if (peiCai.DishNum <= 0)
                {
                    continue;
                }

                // Must resolve to a base dish, since its fields are read without a null check.
                BaseDish aBaseDish = BaseDataHandler.Instance.GetBaseDish(peiCai.PeiDishID);
                OrderPackageDishDetail peiDish = new OrderPackageDishDetail();
                peiDish.UID = CommonTool.GetGuid();
                peiDish.StoreID = UserManager.CurrentStoreID;
                peiDish.OrderID = aModel.OrderID;
                peiDish.OrderZhuoTaiID = aModel.OrderZhuoTaiID;
                peiDish.DishID = peiCai.PeiDishID;
                peiDish.DishName = aBaseDish.DishName;
                peiDish.DishTypeID = aBaseDish.TypeID;
                peiDish.DishTypeName = aBaseDish.TypeName;
                peiDish.UnitID = aBaseDish.UnitID;
                peiDish.UnitName = aBaseDish.UnitName;
                peiDish.DishNum = peiCai.DishNum;
                peiDish.DishTuiCaiNum = 0;
                peiDish.DishZengSongNum = 0;
                peiDish.DishNumOK = true;
                peiDish.DishTZS = 0;
                peiDish.DishPrice = aBaseDish.VipPrice;
                peiDish.IsTeJia = aBaseDish.IsTeJia;
                peiDish.DishVIPPrice = peiDish.DishPrice;
                peiDish.DishWebPrice = aBaseDish.WebPrice;
                peiDish.DishTotalMoney = 0;
                peiDish.DishZheKouMoney = 0;
                peiDish.DishPaidMoney = 0;
                peiDish.DishCostMoney = 0;
                peiDish.DishTiChengMoney = 0;
                peiDish.DishStatusDesc = "";
                peiDish.DishStatusID = 2;
                peiDish.WaiterID = UserManager.CurrentUserID;
                peiDish.WaiterName = UserManager.CurrentUserName;
                peiDish.DishDisplayOrder = 1;
                peiDish.ShangCaiShiJian = DateTime.Now;
                peiDish.HuaCaiNum = "";
                peiDish.IsTemp = aBaseDish.IsTemp;
                peiDish.ZuoFaIDs = "";
                peiDish.ZuoFaNames = "";
                peiDish.KouWeiIDS = "";
                peiDish.KouWeiNames = "";
                peiDish.Memo1 = ((int)E_ORDER_DISH_SOURCE.pc).ToString();
                peiDish.Memo2 = aBaseDish.ChangeZuofa ? "1" : "0";
                peiDish.Memo3 = Settings.GetSystemConfig("RecordNumModeForPeiCai", "0");
                peiDish.Memo4 = "";
                peiDish.Memo5 = "";
                peiDish.Memo6 = "";
                peiDish.AddUser = UserManager.CurrentUserID;
                peiDish.AddTime = DateTime.Now;
                peiDish.UpdateUser = UserManager.CurrentUserID;
                peiDish.UpdateTime = DateTime.Now;
                peiDish.SongDanUserName = UserManager.CurrentUserName;
                peiDish.SongDanTime = DateTime.Now;
                // Links the new row to the set-meal item for GetPackagePeiCaiNames and
                // GetPackagePeiCaiMoney.
                peiDish.ParentID = aModel.UID;
                lBatchSqls.Add(peiDish.InsertSql);
            }
            //进行事务，先删除再插入
            bool isOK = lBatchSqls.Count > 0 && DataManager.Instance.ExecuteBatch(lBatchSqls.ToArray());
            //事务体成功
            if (isOK)
            {
                aModel.Memo6 = QianTai.GetPackagePeiCaiNames(aModel.UID);
                // This total has no cooking-method money and no special-price step: price ×
                // quantity + side-dish money. Example: 15 × 1 + 4 = 19 before GetMoneyBaseUnit.
                aModel.DishTotalMoney = Formatter.GetMoneyBaseUnit(aModel.DishPrice * aModel.DishNum + QianTai.GetPackagePeiCaiMoney(aModel), aModel.UnitName);
                aModel.DishPaidMoney = aModel.DishTotalMoney;
                aModel.UpdateUser = UserManager.CurrentUserID;
                aModel.UpdateTime = DateTime.Now;
                isOK = aModel.Update() > 0;
            }
            if (isOK)
            {
                // No discount pass or reload follows, so hr.Data is the in-memory model just
                // saved.
                hr.CompleteSuccess = true;
                hr.Data = aModel;
            }
            else
            {
                hr.SetFail("数据库操作失败");
            }
            return hr;
        }

        /// <summary>
        /// 设置配菜
        /// </summary>
        /// <param name="orderZhuoTaiDishID"></param>
        /// <param name="peiDishID"></param>
        /// <param name="dishNum"></param>
        /// <returns></returns>
        public HandleResult SetPeiCai(string orderZhuoTaiDishID, string peiDishID, decimal dishNum)
        {
            // Adds or updates one side dish under a table dish, then reprices the parent the same
            // way SetMultiPeiCai does.
            HandleResult hr = new HandleResult();
            OrderZhuoTaiDish aModel = BusinessHandler.Instance.GetOrderZhuoTaiDish(orderZhuoTaiDishID);
            if (object.Equals(null, aModel))
            {
                //未找到品项
                hr.SetFail("未找到品项");
                return hr;
            }

            if (aModel.DishStatusID == (int)E_ORDER_DISH_STATUS.send)
            {
                //已送单品项不支持修改配菜
                hr.SetFail("已送单品项不支持修改配菜");
                return hr;
            }

            // bo tracks success through each step, and the parent is recalculated only if the
            // side-dish write succeeded.
            bool bo = false;
            //判断是否存在此配菜
            OrderZhuoTaiDish peiDish = BusinessHandler.Instance.GetPeiDish(orderZhuoTaiDishID, peiDishID);
            // When this base dish is already a side dish of the parent, only its quantity changes.
            // dishNum is not range-checked, so zero or negative values are stored as given and the
            // row is kept.
            if (!object.Equals(null, peiDish))
            {
                //设置配菜
                peiDish.DishNum = dishNum;
                peiDish.UpdateTime = DateTime.Now;
                peiDish.UpdateUser = UserManager.CurrentUserID;
                // Update counts as success only when it reports a positive number of affected
                // rows.
                bo = peiDish.Update() > 0;
            }
            else
            {
                // Otherwise a new row is built with the same defaults as SetMultiPeiCai. The base
                // dish must exist, because its fields are read without a null check.
                BaseDish aBaseDish = BaseDataHandler.Instance.GetBaseDish(peiDishID);
                //添加配菜
                peiDish = new OrderZhuoTaiDish();
                peiDish.UID = CommonTool.GetGuid();
                peiDish.StoreID = UserManager.CurrentStoreID;
                peiDish.OrderID = aModel.OrderID;
                peiDish.OrderZhuoTaiID = aModel.OrderZhuoTaiID;
                peiDish.DishID = peiDishID;
                peiDish.DishName = aBaseDish.DishName;
                peiDish.DishTypeID = aBaseDish.TypeID;
                peiDish.DishTypeName = aBaseDish.TypeName;
                peiDish.UnitID = aBaseDish.UnitID;
                peiDish.UnitName = aBaseDish.UnitName;
                peiDish.DishNum = dishNum;
                peiDish.DishTuiCaiNum = 0;
                peiDish.DishZengSongNum = 0;
                peiDish.DishNumOK = true;
                peiDish.DishTZS = 0;
                peiDish.DishPrice = aBaseDish.VipPrice;
                peiDish.IsTeJia = aBaseDish.IsTeJia;
                peiDish.DishVIPPrice = peiDish.DishPrice;
                peiDish.DishWebPrice = aBaseDish.WebPrice;
                peiDish.DishZuoFaMoney = 0;
                peiDish.DishTotalMoney = 0;
                peiDish.DishZheKouMoney = 0;
                peiDish.DishPaidMoney = 0;
                peiDish.DishCostMoney = 0;
                peiDish.DishTiChengMoney = 0;
                peiDish.DishStatusDesc = "";
                peiDish.DishStatusID = 2;
                peiDish.WaiterID = UserManager.CurrentUserID;
                peiDish.WaiterName = UserManager.CurrentUserName;
                peiDish.IsPackage = false;
                peiDish.BatchID = 1;
                peiDish.DishDisplayOrder = 1;
                peiDish.ShangCaiShiJian = DateTime.Now;
                peiDish.IsHuaCai = false;
                peiDish.HuaCaiNum = "";
                peiDish.IsTemp = aBaseDish.IsTemp;
                peiDish.ZuoFaIDs = "";
                peiDish.ZuoFaNames = "";
                peiDish.KouWeiIDS = "";
                peiDish.KouWeiNames = "";
                peiDish.Memo1 = ((int)E_ORDER_DISH_SOURCE.pc).ToString();
                peiDish.Memo2 = aBaseDish.ChangeZuofa ? "1" : "0";
                peiDish.Memo3 = Settings.GetSystemConfig("RecordNumModeForPeiCai", "0");
                peiDish.Memo4 = "";
                peiDish.Memo5 = "";
                peiDish.Memo6 = "";
                peiDish.AddUser = UserManager.CurrentUserID;
                peiDish.AddTime = DateTime.Now;
                peiDish.UpdateUser = UserManager.CurrentUserID;
                peiDish.UpdateTime = DateTime.Now;
                peiDish.SongDanUserName = UserManager.CurrentUserName;
                peiDish.SongDanTime = DateTime.Now;
                peiDish.ParentID = aModel.UID;
                // Insert returns a boolean directly, unlike Update's row count.
                bo = peiDish.Insert();
            }
            if (bo)
            {
                // The name summary and total are rebuilt from all stored side dishes of the
                // parent, not just the one changed here.
                aModel.Memo6 = QianTai.GetPeiCaiNames(aModel.UID);
                // Same formula as SetMultiPeiCai. Example: price 30, quantity 1, method 0 and side
                // dishes 8 give 38 before GetMoneyBaseUnit.
                aModel.DishTotalMoney = Formatter.GetMoneyBaseUnit(aModel.DishPrice * aModel.DishNum + aModel.DishZuoFaMoney + QianTai.GetPeiCaiMoney(aModel), aModel.UnitName);
                aModel.DishPaidMoney = aModel.DishTotalMoney;
                if (!aModel.IsTeJia)
                {
                    aModel.DishZheKouMoney = 0;
                }
                else
                {
                    QianTai.CalTeJiaDishObj(aModel);
                }
                aModel.UpdateUser = UserManager.CurrentUserID;
                aModel.UpdateTime = DateTime.Now;
                bo = aModel.Update() > 0;
            }
            if (bo)
            {
                //应用折扣
                QianTai.ApplyZheKouToDish(aModel.OrderID, true);
                // The parent is reloaded after the order-wide discount pass so the returned model
                // matches storage.
                aModel = BusinessHandler.Instance.GetOrderZhuoTaiDish(aModel.UID);
                hr.CompleteSuccess = true;
                hr.Data = aModel;
            }
            else
            {
                hr.SetFail("数据库操作失败");
            }
            return hr;
        }

        /// <summary>
        /// 设置套菜的配菜
        /// </summary>
        /// <param name="orderPackageDishID"></param>
        /// <param name="peiDishID"></param>
        /// <param name="dishNum"></param>
        /// <returns></returns>
        public HandleResult SetPackagePeiCai(string orderPackageDishID, string peiDishID, decimal dishNum)
        {
            // Set-meal counterpart of SetPeiCai: adds or updates one side dish under a set-meal
            // item, then reprices that item.
            HandleResult hr = new HandleResult();
            OrderPackageDishDetail aModel = BusinessHandler.Instance.GetOrderPackageDishDetail(orderPackageDishID);
            if (object.Equals(null, aModel))
            {
                //未找到品项
                hr.SetFail("未找到品项");
                return hr;
            }

            if (aModel.DishStatusID == (int)E_ORDER_DISH_STATUS.send)
            {
                //已送单品项不支持修改配菜
                hr.SetFail("已送单品项不支持修改配菜");
                return hr;
            }

            bool bo = false;
            //判断是否存在此配菜
            OrderPackageDishDetail peiDish = BusinessHandler.Instance.GetPakagePeiDish(orderPackageDishID, peiDishID);
            // An existing row for this base dish only gets its new quantity. Otherwise a new
            // OrderPackageDishDetail is inserted.
            if (!object.Equals(null, peiDish))
            {
                //设置配菜
                peiDish.DishNum = dishNum;
                peiDish.UpdateTime = DateTime.Now;
                peiDish.UpdateUser = UserManager.CurrentUserID;
                bo = peiDish.Update() > 0;
            }
            else
            {
                // The base dish's fields are read without a null check, so peiDishID must resolve
                // to a base dish.
                BaseDish aBaseDish = BaseDataHandler.Instance.GetBaseDish(peiDishID);
                //添加配菜
                peiDish = new OrderPackageDishDetail();
                peiDish.UID = CommonTool.GetGuid();
                peiDish.StoreID = UserManager.CurrentStoreID;
                peiDish.OrderID = aModel.OrderID;
                peiDish.OrderZhuoTaiID = aModel.OrderZhuoTaiID;
                peiDish.DishID = peiDishID;
                peiDish.DishName = aBaseDish.DishName;
                peiDish.DishTypeID = aBaseDish.TypeID;
                peiDish.DishTypeName = aBaseDish.TypeName;
                peiDish.UnitID = aBaseDish.UnitID;
                peiDish.UnitName = aBaseDish.UnitName;
                peiDish.DishNum = dishNum;
                peiDish.DishTuiCaiNum = 0;
                peiDish.DishZengSongNum = 0;
                peiDish.DishNumOK = true;
                peiDish.DishTZS = 0;
                peiDish.DishPrice = aBaseDish.VipPrice;
                peiDish.IsTeJia = aBaseDish.IsTeJia;
                peiDish.DishVIPPrice = peiDish.DishPrice;
                peiDish.DishWebPrice = aBaseDish.WebPrice;
                peiDish.DishTotalMoney = 0;
                peiDish.DishZheKouMoney = 0;
                peiDish.DishPaidMoney = 0;
                peiDish.DishCostMoney = 0;
                peiDish.DishTiChengMoney = 0;
                peiDish.DishStatusDesc = "";
                peiDish.DishStatusID = 2;
                peiDish.WaiterID = UserManager.CurrentUserID;
                peiDish.WaiterName = UserManager.CurrentUserName;
                peiDish.DishDisplayOrder = 1;
                peiDish.ShangCaiShiJian = DateTime.Now;
                peiDish.HuaCaiNum = "";
                peiDish.IsTemp = aBaseDish.IsTemp;
                peiDish.ZuoFaIDs = "";
                peiDish.ZuoFaNames = "";
                peiDish.KouWeiIDS = "";
                peiDish.KouWeiNames = "";
                peiDish.Memo1 = ((int)E_ORDER_DISH_SOURCE.pc).ToString();
                peiDish.Memo2 = aBaseDish.ChangeZuofa ? "1" : "0";
                peiDish.Memo3 = Settings.GetSystemConfig("RecordNumModeForPeiCai", "0");
                peiDish.Memo4 = "";
                peiDish.Memo5 = "";
                peiDish.Memo6 = "";
                peiDish.AddUser = UserManager.CurrentUserID;
                peiDish.AddTime = DateTime.Now;
                peiDish.UpdateUser = UserManager.CurrentUserID;
                peiDish.UpdateTime = DateTime.Now;
                peiDish.SongDanUserName = UserManager.CurrentUserName;
                peiDish.SongDanTime = DateTime.Now;
                peiDish.ParentID = aModel.UID;
                bo = peiDish.Insert();
            }
            if (bo)
            {
                // Recalculates from stored rows as price × quantity + set-meal side-dish money,
                // with no method money, special-price step or discount pass.
                aModel.Memo6 = QianTai.GetPackagePeiCaiNames(aModel.UID);
                aModel.DishTotalMoney = Formatter.GetMoneyBaseUnit(aModel.DishPrice * aModel.DishNum + QianTai.GetPackagePeiCaiMoney(aModel), aModel.UnitName);
                aModel.DishPaidMoney = aModel.DishTotalMoney;
                aModel.UpdateUser = UserManager.CurrentUserID;
                aModel.UpdateTime = DateTime.Now;
                bo = aModel.Update() > 0;
            }
            if (bo)
            {
                // hr.Data is the in-memory item and is not reloaded.
                hr.CompleteSuccess = true;
                hr.Data = aModel;
            }
            else
            {
                hr.SetFail("数据库操作失败");
            }
            return hr;
        }
    }
    #endregion
}
