/*
 * Takes one mobile order submission for one or more open tables and turns its JSON items into new
 * dish, gift and package-detail entities. Those rows go into the database in a single transaction,
 * the order is sent through QianTai.SongDan, and follow-up work runs afterwards: stock upload,
 * printing, the reconciliation state and a desktop refresh. SongDan first blocks repeats in two
 * ways, with the serial number stored by DataTool and with the in-memory lshList. It then
 * validates each table and the order, and calls createOrderZhuoTaiDish and createTaoCanDish for
 * every item, collecting each entity's InsertSql. Replies are strings shaped like JSON objects
 * with success plus msg or error, and lshList is cleaned up in the finally block.
 */
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Print;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;

namespace Com.Dalvedex.Service.Interface
{
    /// <summary>
    /// 移动互联
    /// </summary>
    public partial class MobileInterface
    {
        /// <summary>
        /// 正在处理的送单流水号（防止同一流水号重复送单）
        /// </summary>
        private static readonly List<string> lshList = new List<string>();

        /// <summary>
        /// contentJsonStr needs deskId (comma-separated table IDs) and an items array, and may
        /// carry orderId. A printOption of "1" or "2" prints the add-dish slip, and "2" also
        /// returns the generated slip text in content. Any other value only sends the order.
        /// </summary>
        public string SongDan(string lsh, string contentJsonStr, string operatorID, string printOption)
        {
            string successMsg = "";
            bool lshAdded = false;
            try
            {
                //防止订单重复发送
                if (!string.IsNullOrEmpty(lsh) && DataTool.ContainsLSH(lsh))
                {
                    // A serial number that DataTool already holds counts as finished, so a client
                    // retry gets success without inserting the dishes again. An empty or null lsh
                    // skips this check.
                    return "{success:true, msg:\"" + successMsg + "\"}";
                }

                // This catches a second request with the same serial number that arrives while the
                // first is still running, before its number has been stored by InsertLSH inside
                // the transaction.
                if (lshList.Contains(lsh))
                {
                    return "{success:false, error:\"该订单已在处理本次送单！\"}";
                }
                lshList.Add(lsh);
                // The flag makes the finally block remove only an entry this call added. A request
                // rejected at the previous check must not remove the entry that the running
                // request owns.
                lshAdded = true;

                if (QianTai.IsFinishDailyBalance())
                {
                    return "{success:false, error:\"您今天已经完成日结操作！\"}";
                }

                // A payload that is not a JSON object fails the cast and throws. The outer catch
                // then returns the exception message as msg.
                JObject contentJson = (JObject)JsonConvert.DeserializeObject(contentJsonStr);

                JArray items = (JArray)(contentJson["items"]);
                string desks = contentJson["deskId"].ToString();

                string cfsj = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");

                SysGroupUser op = QianTai.GetOperator(operatorID);

                //为了检查点菜时要不要叫起厨打
                List<OrderZhuoTaiDish> zTDishListForBeau = new List<OrderZhuoTaiDish>();
                List<OrderZengSongDish> zengSongDishList = new List<OrderZengSongDish>();
                List<OrderPackageDishDetail> packageDetailListForBeau = new List<OrderPackageDishDetail>();
                List<string> printSQLList = new List<string>();

                //可以同时为多台点菜
                string[] deskArray = desks.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // 获取全部订单ID
                string orderID = "";
                // orderInfo is loaded from the first table that passes the orderId check and is
                // then reused for every later table. orderID always comes from it, so all accepted
                // tables are treated as one order.
                Dictionary<string, object> orderInfo = null;
                List<Dictionary<string, object>> orderZhuoTaiList = new List<Dictionary<string, object>>();
                List<Dictionary<string, object>> orderZhuoTaiDishList = new List<Dictionary<string, object>>();
                List<Dictionary<string, object>> orderPackageDishList = new List<Dictionary<string, object>>();
                // Every table must exist, be unlocked and be opened, and the first table that
                // fails aborts the request before anything is written. Items are built once per
                // accepted table. With deskId "A,B" and two items, four dish rows are created,
                // each holding its own table's OrderZhuoTaiID.
                foreach (string deskID in deskArray)
                {
                    BaseZhuoTai baseZhuoTai = QianTai.GetBaseZhuoTai(deskID);
                    if (baseZhuoTai == null)
                    {
                        return "{success:false, error:\"未找到桌台\"}";
                    }
                    if (QianTai.IsLockedZhuoTai(deskID))
                    {
                        return "{success:false, error:\"桌台【" + baseZhuoTai.ZTName + "】已被锁定\"}";
                    }
                    Dictionary<string, object> ot = QianTai.GetOrderZhuoTaiBaseZhuoTaiID(deskID);
                    if (ot == null)
                    {
                        return "{success:false, error:\"所选桌台【" + baseZhuoTai.ZTName + "】尚未开台\"}";
                    }
                    // When the payload has an orderId, a table whose open order has a different
                    // OrderID is skipped without error. Without orderId, every table is accepted.
                    if (contentJson["orderId"] == null || contentJson["orderId"].ToString().Equals(ot["OrderID"].ToString()))
                    {
                        if (null == orderInfo)
                        {
                            orderInfo = QianTai.GetOrderInfo(ot["OrderID"].ToString());
                            //如果账单已经封账，那么不能加菜
                            if (null != orderInfo && CommonTool.ConvertToBool(orderInfo["IsEnterPayQueue"]))
                            {
                                return "{success:false, error:\"该桌台【" + baseZhuoTai.ZTName + "】账单已封账，无法继续点菜\"}";
                            }
                        }

                        orderID = orderInfo["UID"].ToString();

                        orderZhuoTaiList.Add(ot);
                        // dis numbers the items of the current table starting from 0, restarts for
                        // each table, and becomes DishDisplayOrder.
                        int dis = 0;

                        foreach (JToken j in items)
                        {
                            BaseDish baseDish = null;
                            // A package item with a blank ID uses the store's temporary package
                            // dish. If that dish is not set up, the error at the next check asks
                            // for one to be maintained.
                            if (CommonTool.ConvertToBool(j["isTaoCan"].ToString())
                                && string.IsNullOrWhiteSpace(j["ID"].ToString().Trim()))
                            {
                                baseDish = QianTai.GetTempTaoCan();
                            }
                            else
                            {
                                baseDish = QianTai.GetBaseDish(j["ID"].ToString());
                            }
                            if (null == baseDish)
                            {
                                if (CommonTool.ConvertToBool(j["isTaoCan"].ToString())
                                    && string.IsNullOrWhiteSpace(j["ID"].ToString().Trim()))
                                {
                                    return "{success:false, error:\"请先维护一个临时套餐\"}";
                                }
                                return "{success:false, error:\"未找到菜品" + j["name"].ToString() + "\"}";
                            }

                            OrderZhuoTaiDish zd = null;
                            // Items without orderZTDishID are new dishes. Items with it load an
                            // existing row (apostrophes doubled) so that package details can be
                            // attached to it; that row is not inserted again.
                            if (null == j["orderZTDishID"])
                            {
                                //点菜
                                zd = createOrderZhuoTaiDish(j, ot, baseDish, dis, op.ToDictionary());
                          
                                zTDishListForBeau.Add(zd);

                                //如果有赠送
                                if (null != j["zengsongNum"])
                                {
                                    decimal zsNum;
                                    // A gift record is added only when zengsongNum parses as a
                                    // decimal. It is linked to the new dish row and its table, and
                                    // its reason defaults to "app赠送" when zengsongReason is
                                    // missing.
                                    if (decimal.TryParse(j["zengsongNum"].ToString(), out zsNum))
                                    {
                                        OrderZengSongDish zsd = new OrderZengSongDish();
                                        zsd.UID = Guid.NewGuid().ToString("N");
                                        zsd.DishNum = zsNum;
                                        zsd.OrderID = zd.OrderID;
                                        zsd.OrderZhuoTaiDishID = zd.UID;
                                        zsd.OrderZhuoTaiID = zd.OrderZhuoTaiID;
                                        zsd.ZengSongDesc = null == j["zengsongReason"] ? "app赠送" : CommonTool.ReplaceSpecialCh(j["zengsongReason"].ToString());
                                        zsd.IsPackage = false;
                                        zsd.AddTime = DateTime.Now;
                                        zsd.AddUser = zd.AddUser;

                                        zengSongDishList.Add(zsd);
                                    }
                                }
                            }
                            else
                            {
                                List<OrderZhuoTaiDish> pz = EntityTool.GetEntityList<OrderZhuoTaiDish>("UID='" + j["orderZTDishID"].ToString().Replace("'", "''") + "'");
                                if (pz.Count > 0)
                                {
                                    zd = pz[0];
                                }
                            }
                            // For a package row, every entry in the item's own items array becomes
                            // a detail row. td restarts at 0 for each package and sets the detail
                            // display order; an unknown sub-dish aborts the whole request.
                            if (null != zd && zd.IsPackage)
                            {
                                int td = 0;
                                foreach (JToken k in (JArray)(j["items"]))
                                {

                                    BaseDish packageDish = QianTai.GetBaseDish(k["ID"].ToString());
                                    if (null == packageDish)
                                    {
                                        return "{success:false, error:\"未找到套餐菜品" + k["name"].ToString() + "\"}";
                                    }

                                    OrderPackageDishDetail pdd = createTaoCanDish(k, zd, packageDish, td, op.ToDictionary());
                                    packageDetailListForBeau.Add(pdd);
                                    td++;
                                }
                            }
                            dis++;
                        }
                    }
                }

                // When nothing new was built, the method skips the transaction and falls through
                // to the final success reply with empty content.
                if (zTDishListForBeau.Count > 0 || packageDetailListForBeau.Count > 0)
                {
                    //检查估清
                    foreach (KeyValuePair<string, decimal> kv in QianTai.GetDishNumList(
                            EntityTool.ToDictionaryList<OrderZhuoTaiDish>(zTDishListForBeau),
                            EntityTool.ToDictionaryList<OrderPackageDishDetail>(packageDetailListForBeau)))
                    {
                        string warn = "";
                        // QianTai.GetDishNumList yields a quantity per key from the new dish and
                        // package rows. The first key that HasGuQingDish flags stops the request
                        // with its warning, before any database write.
                        if (QianTai.HasGuQingDish(kv.Key, kv.Value, out warn))
                        {
                            return "{success:false, error:\"" + warn + "\"}";
                        }

                    }

                    //点菜的同时并送单
                    bool contolResult = false;
                    // The transaction runs inside a lock on the object DataManager hands out, so
                    // it cannot overlap other code that locks the same object.
                    lock (DataManager.GetLockedTransObject())
                    {
                        IDbConnection conn = DataManager.Instance.GetConnection();
                        IDbTransaction transaction = DataManager.Instance.BeginTrans(conn);
                        IDbCommand cmd = conn.CreateCommand();
                        cmd.Transaction = transaction;
                        try
                        {
                            // The inserts are batched in a fixed order: ordered dishes, then
                            // gifts, then package details.
                            List<string> sqls = new List<string>();
                            if (zTDishListForBeau.Count > 0)
                            {
                                sqls.AddRange(zTDishListForBeau.Select(o =>
                                {
                                    return o.InsertSql;
                                }));
                            }
                            if (zengSongDishList.Count > 0)
                            {
                                sqls.AddRange(zengSongDishList.Select(o =>
                                {
                                    return o.InsertSql;
                                }));
                            }
                            if (packageDetailListForBeau.Count > 0)
                            {
                                sqls.AddRange(packageDetailListForBeau.Select(o =>
                                {
                                    return o.InsertSql;
                                }));
                            }

                            bool b = DataManager.Instance.ExecuteBatch(cmd, sqls);

                            // A failed batch rolls back and returns before the serial number is
                            // stored, so the same serial can be retried.
                            if (!b)
                            {
                                DataManager.Instance.RollbackTrans(transaction);
                                return "{success:false, msg:\"点菜不成功\"}";
                            }
                            // The serial number is written through the same command and
                            // transaction, so it is committed only together with the dishes.
                            DataTool.InsertLSH(cmd, lsh, "");

                            if (printSQLList.Count > 0)
                            {
                                DataManager.Instance.ExecuteBatch(cmd, printSQLList.ToArray());
                            }

                            //成功提交后的菜品信息
                            orderZhuoTaiDishList = QianTai.GetOrderZhuoTaiDishListBaseOrderID(cmd, orderID, operatorID, false);
                            // Both lists are read through the transaction's command, so they
                            // include the rows inserted above that are not yet committed.
                            orderPackageDishList = QianTai.GetOrderPackageDishList(cmd, orderID, operatorID, false);

                            // The sender falls back to the current desktop user when no operator
                            // was resolved. Commit happens only if sending succeeds; otherwise
                            // everything, including the serial number, rolls back.
                            if (QianTai.SongDan(cmd, orderID, orderZhuoTaiDishList, orderPackageDishList, null == op ? UserManager.CurrentUserID : op.UID, null == op ? UserManager.CurrentUserName : op.TrueName))
                            {
                                DataManager.Instance.CommitTrans(transaction);

                                //修改送单厨房信息
                                foreach (Dictionary<string, object> dic in orderZhuoTaiDishList)
                                {
                                    // The sender name is set only on the in-memory dictionaries
                                    // after commit, so the print steps below show it.
                                    dic["SongDanUserName"] = null == op ? UserManager.CurrentUserName : op.TrueName;
                                }
                                foreach (Dictionary<string, object> dic in orderPackageDishList)
                                {
                                    dic["SongDanUserName"] = null == op ? UserManager.CurrentUserName : op.TrueName;
                                }

                                contolResult = true;
                            }
                            else
                            {
                                DataManager.Instance.RollbackTrans(transaction);
                                return "{success:false, msg:\"送单不成功\"}";
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception inside the transaction rolls back, is logged and
                            // returns failure. The finally block closes the connection on every
                            // path, including the early returns above.
                            DataManager.Instance.RollbackTrans(transaction);
                            Log.WriteLog("MobileInterface SongDan() : \r\n" + ex.ToString());
                            return "{success:false, msg:\"送单不成功\"}";
                        }
                        finally
                        {
                            DataManager.Instance.CloseConnection(conn);
                        }
                    }


                    // contolResult is set only after a commit. Every failure inside the lock
                    // returns directly, so this flag is what separates the success path.
                    if (contolResult)
                    {
                        //上传估清
                        if (QianTai.CheckUploadGuQing(orderZhuoTaiDishList, orderPackageDishList))
                        {
                            // The stock upload is queued on the thread pool so the reply does not
                            // wait for it.
                            ThreadPool.QueueUserWorkItem(o => new UploadClass().UploadGuQingData(""));
                        }

                        

                        //根据参数值确定点菜后如何操作
                        //0 送单
                        //1 打印加菜单
                        //2 返回本次加菜的内容
                        if (printOption == "1" || printOption == "2")
                        {
                            // The dish lists are grouped by OrderZhuoTaiID, and only the first
                            // accepted table's entries are printed. The table count is passed so
                            // the slip can show the combined tables.
                            var zTDishforBeau = orderZhuoTaiDishList.ToLookup(item => item["OrderZhuoTaiID"].ToString());
                            var packageforBeau = orderPackageDishList.ToLookup(item => item["OrderZhuoTaiID"].ToString());

                            QianTai.PrintSongDanDanJu(orderID, orderZhuoTaiList[0]["UID"].ToString(),
                                zTDishforBeau[orderZhuoTaiList[0]["UID"].ToString()].ToList(),
                                packageforBeau[orderZhuoTaiList[0]["UID"].ToString()].ToList(),
                                op == null ? "" : op.TrueName, orderZhuoTaiList.Count);
                        }


                        //加菜后，如果订单是1次未对账，那么再次对账
                        if (null != orderInfo["BAK1"] && orderInfo["BAK1"].ToString().Trim().Equals("D"))
                        {
                            // When the order's BAK1 field is "D", QianTai.ResumeDuiZhangDanState
                            // is called for the order.
                            QianTai.ResumeDuiZhangDanState(orderInfo["UID"].ToString());
                        }

                        // Refreshes the desktop table tab by running its script and raises the
                        // order-changed notice for this order.
                        DesktopInterop.LoadUrlSpecialType(E_TAB_TYPE.KAITAI, "javascript:refreshOrderZhuoTais()");
                        QianTai.OnOrderChanged(orderID, true);

                        string s = "";

                        if (printOption == "2")
                        {
                            PrintMethod pm = new PrintMethod();
                            var ztforBeau = orderZhuoTaiDishList.ToLookup(item => item["OrderZhuoTaiID"].ToString());
                            var packageforBeau = orderPackageDishList.ToLookup(item => item["OrderZhuoTaiID"].ToString());
                            // Option "2" builds the add-dish slip for the first table, with
                            // LianTaiNum set to the number of tables. The generated text is
                            // returned in content.
                            JiaCaiDan jcd = (JiaCaiDan)pm.GetDanJu(E_DANJU.JIACAI, E_PAPER_TYPE.JIACAIDAN);
                            jcd.LianTaiNum = orderZhuoTaiList.Count;
                            s = jcd.Generate(orderZhuoTaiList[0]["UID"].ToString(),
                            ztforBeau[orderZhuoTaiList[0]["UID"].ToString()].ToList(),
                            packageforBeau[orderZhuoTaiList[0]["UID"].ToString()].ToList());
                            return "{success:true, msg:\"" + successMsg + "\",content:\"" + s + "\"}";

                        }

                        return "{success:true, msg:\"" + successMsg + "\"}";

                    }
                    else
                    {
                        return "{success:false, msg:\"送单不成功\"}";
                    }
                }

                //如果没有菜，那么直接送单
                return "{success:true, msg:\"" + successMsg + "\",content:\"\"}";
                
            }
            catch (Exception ex)
            {
                Log.WriteLog("MobileInterface SongDan() : \r\n" + ex.ToString());
                // Failures outside the transaction, such as missing JSON fields or a bad cast, are
                // logged and their message is returned.
                return "{success:false, msg:\"" + ex.Message + "\"}";
            }
            finally
            {
                if (lshAdded)
                {
                    // This runs on every exit path after the entry was added, so a finished or
                    // failed request frees its serial number for later calls.
                    lshList.Remove(lsh);
                }
            }
        }

        /// <summary>
        /// 创建在桌菜品
        /// </summary>
        /// <param name="jo"></param>
        /// <param name="orderZhuoTai"></param>
        /// <param name="baseDish"></param>
        private OrderZhuoTaiDish createOrderZhuoTaiDish(JToken jo, Dictionary<string, object> orderZhuoTai, BaseDish baseDish, int index, Dictionary<string, object> op)
        {
            //点菜
            OrderZhuoTaiDish zd = new OrderZhuoTaiDish();
            //更新时有key才需要
            if (null != jo["pcname"] && !string.IsNullOrWhiteSpace(jo["pcname"].ToString()))
            {
                // Items that carry a pcname reuse the client's dishguid as the row UID. All others
                // get a new 32-digit GUID without hyphens.
                zd.UID = CommonTool.ReplaceSpecialCh(jo["dishguid"].ToString());
            }
            else
            {
                zd.UID = Guid.NewGuid().ToString("N");
            }

            zd.StoreID = UserManager.CurrentStoreID;
            zd.OrderID = orderZhuoTai["OrderID"].ToString();
            zd.OrderZhuoTaiID = orderZhuoTai["UID"].ToString();
            zd.DishID = baseDish.UID;

            //此处过滤掉单引号，否则有sql错误
            zd.DishName = CommonTool.ReplaceSpecialCh(jo["name"].ToString().Trim());
            zd.DishTypeID = baseDish.TypeID;
            zd.DishTypeName = baseDish.TypeName;
            zd.UnitID = baseDish.UnitID;
            zd.UnitName = baseDish.UnitName;
            // num, price and (for non-packages) tzs go through decimal.Parse. A missing or
            // non-numeric value throws and fails the whole request.
            zd.DishNum = decimal.Parse(jo["num"].ToString());
            zd.DishTuiCaiNum = decimal.Zero;
            zd.DishZengSongNum = null == jo["zengsongNum"] ? decimal.Zero : decimal.Parse(jo["zengsongNum"].ToString());
            // Packages are always marked numOK and given a zero DishTZS. Other dishes take both
            // values from the item.
            zd.DishNumOK = CommonTool.ConvertToBool(jo["isTaoCan"].ToString()) || CommonTool.ConvertToBool(jo["numOK"].ToString());
            zd.DishTZS = CommonTool.ConvertToBool(jo["isTaoCan"].ToString()) ? decimal.Zero : decimal.Parse(jo["tzs"].ToString());
            zd.DishPrice = decimal.Parse(jo["price"].ToString());
            zd.OriginPrice = baseDish.SalePrice;  //小计不计算时价
            zd.DishVIPPrice = zd.DishPrice;

            //计算时价
            zd.ShiTeJiaParam = "";
            decimal shiJia;
            string msgShiJia = "";

            // IsTeJia is true only when the special-price lookup succeeds and its price equals the
            // submitted price exactly.
            zd.IsTeJia = QianTai.GetDishPriceForTeJia(baseDish.UID, out shiJia, out msgShiJia) && shiJia == decimal.Parse(jo["price"].ToString());

            bool isUseShiTeJiaNewMode = CommonTool.ConvertToBool(zd.IsTeJia);
            zd.DishZheKouMoney = decimal.Zero; //时价折扣额
            zd.ShiTeJiaParam = isUseShiTeJiaNewMode ? msgShiJia : "";

            //如果是时价，非会员价要设置为原价，时价设置到会员价，
            //如开始是10元，现在是18元，那么设置非会员价到10元, 会员价到18元,另外设置时价差额，记下差额
            //check have set flag to use time price IsUseShiTeJiaNewMode
            if (isUseShiTeJiaNewMode && Convert.ToString(Settings.GetSystemConfig("IsUseShiTeJiaNewMode", "0")).Equals("1"))
            {
                // With the new mode setting on, the list price goes in DishPrice, the special
                // price in DishVIPPrice, and the difference becomes the discount. Example: origin
                // price 10, special price 18, num 2 gives DishPrice 10, DishVIPPrice 18 and
                // DishZheKouMoney (10-18)*2 = -16. Paid money is then 20 - (-16) = 36.
                zd.DishPrice = zd.OriginPrice; //set original price
                zd.DishVIPPrice = shiJia;
                zd.DishZheKouMoney = Formatter.GetMoneyFormatter((Convert.ToDecimal(zd.DishPrice) - Convert.ToDecimal(zd.DishVIPPrice)) * Convert.ToDecimal(zd.DishNum));
            }

            zd.DishWebPrice = zd.DishPrice;
            zd.DishZuoFaMoney = 0;
            zd.KouWeiIDS = CommonTool.ReplaceSpecialCh(jo["zzkouweiid"].ToString().TrimEnd(',').Trim());
            zd.KouWeiNames = CommonTool.ReplaceSpecialCh(jo["kouweiname"].ToString().TrimEnd(',').Trim());
            zd.ZuoFaIDs = CommonTool.ConvertToBool(jo["isTaoCan"].ToString()) ? "" : CommonTool.ReplaceSpecialCh(jo["zuofaid"].ToString().TrimEnd(',').Trim());
            zd.ZuoFaNames = CommonTool.ConvertToBool(jo["isTaoCan"].ToString()) ? "" : CommonTool.ReplaceSpecialCh(jo["zuofaname"].ToString().TrimEnd(',').Trim());

            // The extra cost of preparation methods is computed only when method IDs are present,
            // and packages always have none.
            if (zd.ZuoFaIDs.Trim() != "")
            {
                decimal money = QianTai.CalPriceBaseZuoFa(zd, zd.ZuoFaIDs.Trim());
                zd.DishZuoFaMoney = money;
                
            }

            decimal peiCaiSinglePrice = 0M;
            // pcmoney is taken per unit. When RecordNumModeForPeiCai is "0", it is multiplied by
            // DishNum: pcmoney 3 with num 2 gives 6. With any other setting it stays 3.
            if (null != jo["pcmoney"] && decimal.TryParse(jo["pcmoney"].ToString(), out peiCaiSinglePrice))
            {
                peiCaiSinglePrice = Formatter.GetMoneyFormatter(peiCaiSinglePrice);

                if (peiCaiSinglePrice > 0 && Settings.GetSystemConfig("RecordNumModeForPeiCai", "0").Equals("0"))
                {
                    peiCaiSinglePrice = peiCaiSinglePrice * zd.DishNum;
                }

            }

            // Total is price times quantity plus method money plus side money. Example: 10*2 + 1 +
            // 6 = 27. Paid is total minus DishZheKouMoney.
            zd.DishTotalMoney = Formatter.GetMoneyFormatter(zd.DishPrice * zd.DishNum + zd.DishZuoFaMoney + peiCaiSinglePrice);
            zd.DishPaidMoney = Formatter.GetMoneyFormatter(zd.DishTotalMoney - zd.DishZheKouMoney);
            zd.DishCostMoney = baseDish.CostMoney;
            zd.DishTiChengMoney = baseDish.TiChengPrice;

            zd.DishStatusDesc = GetChuCaiFangShi(jo["ccfsID"].ToString());

            zd.DishStatusID = (byte)E_ORDER_DISH_STATUS.wait;
            zd.WaiterID = orderZhuoTai["WaiterID"].ToString();
            zd.WaiterName = orderZhuoTai["WaiterName"].ToString();

            zd.IsPackage = CommonTool.ConvertToBool(jo["isTaoCan"].ToString());
            zd.BatchID = 1;
            zd.DishDisplayOrder = index;
            zd.ShangCaiShiJian = DateTime.Now;

            zd.IsHuaCai = false;

            string currentDate, currentTime;
            // HuaCaiNum takes the generated date part when generation succeeds and "0000"
            // otherwise; the time part is not used.
            if (QianTai.GenerateHuaCaiNum(out currentDate, out currentTime))
            {
                zd.HuaCaiNum = currentDate;
            }
            else
            {
                zd.HuaCaiNum = "0000";
            }

            zd.IsTemp = baseDish.IsTemp;

            // Per the flag comment, "2" marks the ordering channel. Memo2 is set to "print" for
            // new dish rows.
            zd.Memo1 = "2";//pdaFlag:       1-PDA下单 2-掌柜宝下单
            zd.Memo2 = "print";
            zd.Memo3 = "";
            zd.Memo4 = "";
            zd.Memo5 = "";
            zd.Memo6 = "";
            zd.Memo7 = "";
            zd.Memo8 = "";

            zd.AddUser = CommonTool.ReplaceSpecialCh(jo["operatorID"].ToString());
            zd.AddTime = DateTime.Now;
            zd.UpdateUser = CommonTool.ReplaceSpecialCh(jo["operatorID"].ToString());
            zd.UpdateTime = DateTime.Now;
            zd.SongDanUserName = null == op ? "" : op["TrueName"].ToString();
            zd.SongDanTime = DateTime.Now;
            zd.ParentID = "";

            zd.ActivityMode = 1;
            zd.ActivityParam = "";
            zd.ActivityTimes = 0;
            zd.ZheKouParam = 100;

            // A row flagged as added to another dish points ParentID at adddishguid and has its
            // total and paid money zeroed. Memo3 stores the RecordNumModeForPeiCai setting in
            // force at ordering time.
            if ("1".Equals(jo["ifadddish"].ToString()))
            {
                zd.ParentID = CommonTool.ReplaceSpecialCh(jo["adddishguid"].ToString());
                zd.DishTotalMoney = 0;
                zd.DishPaidMoney = 0;//实付金额置为0
                zd.Memo3 = Settings.GetSystemConfig("RecordNumModeForPeiCai", "0");
                
            }
            else
            {
                zd.ParentID = ""; //后面有可能需要配菜
            }

            // Memo6 keeps the trimmed pcname, the same key that decided above whether the client's
            // dishguid is reused as UID.
            if (null != jo["pcname"] && !string.IsNullOrWhiteSpace(jo["pcname"].ToString()))
            {
                zd.Memo6 = CommonTool.ReplaceSpecialCh(jo["pcname"].ToString().Trim());
            }
            else
            {
                zd.Memo6 = "";
            }

            return zd;
        }

        /// <summary>
        /// 创建套餐明细
        /// </summary>
        /// <param name="jo1"></param>
        /// <param name="orderZhuoTaiDish"></param>
        /// <param name="packageDish"></param>
        private OrderPackageDishDetail createTaoCanDish(JToken jo1, OrderZhuoTaiDish orderZhuoTaiDish, BaseDish packageDish, int tcIndex, Dictionary<string, object> op)
        {
            string dateTimeToString = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            OrderPackageDishDetail pd = new OrderPackageDishDetail();

            // As with dish rows, a detail with a pcname reuses the client's dishguid as its UID,
            // and any other detail gets a new GUID.
            if (null != jo1["pcname"] && !string.IsNullOrWhiteSpace(jo1["pcname"].ToString()))
            {
                pd.UID = CommonTool.ReplaceSpecialCh(jo1["dishguid"].ToString());
            }
            else
            {
                pd.UID = Guid.NewGuid().ToString("N");
            }

            pd.OrderID = orderZhuoTaiDish.OrderID;
            pd.StoreID = orderZhuoTaiDish.StoreID;
            // The detail links to its package row through that row's UID and table, and PackageID
            // is the package's dish ID.
            pd.OrderZhuoTaiDishID = orderZhuoTaiDish.UID;
            pd.OrderZhuoTaiID = orderZhuoTaiDish.OrderZhuoTaiID;
            pd.PackageID = orderZhuoTaiDish.DishID;
            pd.DishID = packageDish.UID;
            pd.DishName = CommonTool.ReplaceSpecialCh(jo1["name"].ToString().Trim());
            pd.DishTypeID = packageDish.TypeID;
            pd.DishTypeName = packageDish.TypeName;
            pd.UnitID = packageDish.UnitID;
            pd.UnitName = packageDish.UnitName;
            // num, tzs and price are parsed with decimal.Parse and throw on missing or bad values.
            // Details never get a gift quantity or a special price.
            pd.DishNum = decimal.Parse(jo1["num"].ToString());
            pd.IsSelect = false;
            pd.DishTuiCaiNum = decimal.Zero;
            pd.DishZengSongNum =  decimal.Zero;
            pd.DishNumOK = CommonTool.ConvertToBool(jo1["numOK"].ToString());
            pd.DishTZS =  decimal.Parse(jo1["tzs"].ToString());
            pd.DishPrice = decimal.Parse(jo1["price"].ToString());
            pd.IsTeJia = false;
            pd.DishVIPPrice = pd.DishPrice;
            pd.DishWebPrice = pd.DishPrice;

            decimal peiCaiSinglePrice = 0M;
            if (null != jo1["pcmoney"] && decimal.TryParse(jo1["pcmoney"].ToString(), out peiCaiSinglePrice))
            {
                peiCaiSinglePrice = Formatter.GetMoneyFormatter(peiCaiSinglePrice);

                // This uses the same side-money rule as dish rows: pcmoney 3 with num 2 becomes 6
                // when RecordNumModeForPeiCai is "0".
                if (peiCaiSinglePrice > 0 && Settings.GetSystemConfig("RecordNumModeForPeiCai", "0").Equals("0"))
                {
                    peiCaiSinglePrice = peiCaiSinglePrice * pd.DishNum;
                }
            }

            // Detail money is price times quantity plus side money, with no discount, so paid
            // equals total. Example: 5*2 + 6 = 16.
            pd.DishTotalMoney = Formatter.GetMoneyFormatter(pd.DishPrice * pd.DishNum + peiCaiSinglePrice);
            pd.DishZheKouMoney = decimal.Zero;
            pd.DishPaidMoney = pd.DishTotalMoney;
            pd.DishCostMoney = packageDish.CostMoney;
            pd.DishTiChengMoney = packageDish.TiChengPrice;
            pd.DishStatusDesc = GetChuCaiFangShi(jo1["ccfsID"].ToString());
            pd.DishStatusID = (int)E_ORDER_DISH_STATUS.wait;
            pd.WaiterID = orderZhuoTaiDish.WaiterID;
            pd.WaiterName = orderZhuoTaiDish.WaiterName;

            pd.DishDisplayOrder = tcIndex;
            pd.ShangCaiShiJian = DateTime.Now;

            pd.IfHuaCai = false;

            string currentDate, currentTime;
            if (QianTai.GenerateHuaCaiNum(out currentDate, out currentTime))
            {
                pd.HuaCaiNum = currentDate;
            }
            else
            {
                pd.HuaCaiNum = "0000";
            }

            pd.IsTemp = packageDish.IsTemp;

            pd.ZuoFaIDs = CommonTool.ReplaceSpecialCh(jo1["zuofaid"].ToString().TrimEnd(',').Trim());
            string zuofa = jo1["zuofaname"].ToString().TrimEnd(',').Trim();
            // A method or taste name of "无" is stored as empty, while the matching ID fields are
            // kept as sent.
            pd.ZuoFaNames = zuofa.Equals("无") ? "" : CommonTool.ReplaceSpecialCh(zuofa);
            pd.KouWeiIDS = CommonTool.ReplaceSpecialCh(jo1["zzkouweiid"].ToString().TrimEnd(',').Trim());
            string kouwei = jo1["kouweiname"].ToString().TrimEnd(',').Trim();
            pd.KouWeiNames = kouwei.Equals("无") ? "" : CommonTool.ReplaceSpecialCh(kouwei);
            pd.Memo1 = "2";//pdaFlag:       1-PDA下单 2-掌柜宝下单
            
          
            // Memo2 records whether the sub-dish's base definition allows its preparation method
            // to be changed.
            pd.Memo2 = packageDish.ChangeZuofa ? "1" : "0";            
            pd.AddUser = CommonTool.ReplaceSpecialCh(jo1["operatorID"].ToString());
            pd.AddTime = DateTime.Now;
            pd.UpdateUser = CommonTool.ReplaceSpecialCh(jo1["operatorID"].ToString());
            pd.UpdateTime = DateTime.Now;
            pd.SongDanUserName = null == op ? "" : op["TrueName"].ToString();
            pd.SongDanTime = DateTime.Now;
            pd.ParentID = "";

            // A detail added under another dish points ParentID at adddishguid, has its money
            // zeroed, and records the side-money mode in Memo3, the same as dish rows.
            if ("1".Equals(jo1["ifadddish"].ToString()))
            {
                pd.ParentID = CommonTool.ReplaceSpecialCh(jo1["adddishguid"].ToString());
                pd.DishTotalMoney = 0;
                pd.DishPaidMoney = 0;//实付金额置为0
                pd.Memo3 = Settings.GetSystemConfig("RecordNumModeForPeiCai", "0");
            }
            else
            {
                pd.ParentID = ""; //后面有可能需要配菜
            }

            
            if (null != jo1["pcname"] && !string.IsNullOrWhiteSpace(jo1["pcname"].ToString()))
            {
                pd.Memo6 = CommonTool.ReplaceSpecialCh(jo1["pcname"].ToString().Trim());
            }
            else
            {
                pd.Memo6 = "";
            }
            return pd;
        }
    }
}
