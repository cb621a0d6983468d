/*
 * Serves order-taking and lookup requests as JSON strings, building each SQL statement as text
 * with caller values passed through SqlText. OrderWithLSH is the main write path: under lshLock it
 * returns a stored reply for a repeated LSH or calls Order. Order works under DataManager's shared
 * lock: it finds or creates the OrderZhuoTai row for dto.TableID and filters dishes against
 * OrderGuQing and BaseDish. It then runs all INSERTs as one batch, recomputes the OrderInfo money
 * fields and passes the new rows to QianTai.SongDanAndPrint. The other methods only read and wrap
 * rows in ResultDate-style replies, with ResultType "1" for success and "0" for failure.
 */
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Com.Dalvedex.Service.Interface
{
    /// <summary>
    /// 菜谱点菜接口
    /// </summary>
    public class FlowInterface : MobileInterface
    {
        #region  界面和内存操作

        /// <summary>
        /// Shared instance for callers that do not create their own; the constructor is public, so
        /// other instances can exist, but lshLock is static and so is common to all of them.
        /// </summary>
        public static FlowInterface Instance = new FlowInterface();
        /// <summary>
        /// Static lock that makes the LSH lookup, the call to Order and the LSH insert in
        /// OrderWithLSH one step, so two concurrent calls with the same LSH cannot both place an
        /// order within this process. Order then takes DataManager's lock inside it, so the lock
        /// order is lshLock first, then the data lock.
        /// </summary>
        private static readonly object lshLock = new object();


        public string clientConnectionID { get; set; }

        public FlowInterface()
        {

        }
        public string test()
        {
            return "1";
        }
        public string test1(string obj)
        {

            return obj;
        }
        /// <summary>
        /// 实时刷桌面商台列表展示，表示桌台录入的时候或者下单的时候需要刷新
        /// </summary>
        public string ListAllZhuoTaiState(string Status)
        {

            try
            {
                // Takes the same DataManager lock object that Order holds while writing, so this
                // listing cannot read between an order's inserts and its money update.
                lock (DataManager.GetLockedDataObject())
                {
                    // The inner query derives Status from the left join: a BaseZhuoTai row with no
                    // OrderZhuoTai row, or one with an empty OrderID, gets Status '0' and BillID
                    // ''. Any OrderID gives '1' and that OrderID as BillID. Only rows with
                    // IsEnable='1' are listed, and a BaseZhuoTai row joined to several
                    // OrderZhuoTai rows appears once per join row.
                    string strSql = " select * from (";
                    strSql += " select z.UID as TableID, case IFNULL(oz.OrderID,'') when '' then '0' else '1' end as Status, " +
                                        " IFNULL(oz.OrderID,'') as  BillID,z.ZTName,z.DisplayID,t.UID as TMLCID,t.TMLCName,z.ZhuoTaiType as ZhuoTaiTypeID," +
                                        " x.Name as ZhuoTaiTypeName,t.UID as tUID,z.DisplayID as zDisplayID,z.Memo " +
                                        " from BaseZhuoTai as z left join OrderZhuoTai as oz on z.UID= oz.ZhuoTaiID " +
                                        " left join BaseTingMianLouCeng as t on t.UID=z.TMLCID " +
                                        " left join BaseXiaoFeiLeiXing as x on z.ZhuoTaiType=x.UID where z.IsEnable='1'";

                    // The derived column Status and the aliases tUID and zDisplayID exist only in
                    // the inner select, so wrapping it as table a lets the outer WHERE and ORDER
                    // BY use them.
                    strSql += " )a ";
                    // A null or empty Status lists every enabled row; otherwise only rows whose
                    // derived Status equals the given text are kept, for example "1" for rows that
                    // have an order.
                    if (!string.IsNullOrEmpty(Status))
                    {
                        strSql += " where Status='" + SqlText(Status) + "' ";
                    }
                    // Sorts by the TMLC row's UID and then by DisplayID, so rows of the same TMLC
                    // come out together in display order.
                    strSql += " order by tUID,zDisplayID ";
                    DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(strSql, null);


                    // On success TableList carries the rows as JSON text produced by
                    // DateTableToJson, so the caller decodes the outer reply and then this inner
                    // string.
                    return JsonTool.Serialize(new ResultDate()
                    {
                        ResultType = "1",
                        Message = "",
                        TableList = Com.Dalvedex.Common.SqlLiteHelper.DateTableToJson(dt)
                    });

                }
            }
            catch (Exception ex)
            {

                // Any exception from the query or serialization is logged and turned into a
                // ResultType "0" reply with an empty TableList instead of being thrown to the
                // caller.
                ResultDate tempModel = new ResultDate();
                tempModel.ResultType = "0";
                tempModel.Message = "请求数据错误";
                tempModel.TableList = "";
                Log.WriteLog("CaiPuInterface" + ex.ToString());

                return JsonTool.Serialize(tempModel);
            }

        }

        /// <summary>
        /// 菜谱模块下单
        /// </summary>
        /// <param name="lsh">流水号</param>
        /// <param name="jsonStr">参数</param>
        /// <returns></returns>
        public string OrderWithLSH(string lsh, string jsonStr)
        {
            // Everything below runs under lshLock, including the whole call to Order, so requests
            // through this method are handled one at a time.
            lock (lshLock)
            {
            //检查重复下单
            string existsLSHResult;
            // A null or empty lsh skips the duplicate check entirely. A known lsh returns the
            // exact reply text stored when it was first ordered, without touching the database
            // again.
            if (!string.IsNullOrEmpty(lsh) && DataTool.ContainsLSH(lsh, out existsLSHResult))
            {
                return existsLSHResult;
            }
            //正常下单
            string orderResult = Order(jsonStr);
            // The reply from Order is parsed back here only to read its ResultType before deciding
            // whether to record the LSH.
            try
            {
                //如果下单成功，记录流水号 避免重复下单
                CaiPuResultDate rlt = JsonTool.Deserialize<CaiPuResultDate>(orderResult);
                // Only a successful reply ("1") is recorded, so after a failed order the client
                // may resend with the same LSH and get a fresh attempt.
                if (!object.Equals(rlt, null) && object.Equals(rlt.ResultType, "1"))
                {
                    DataTool.InsertLSH(lsh, orderResult);
                }
            }
            catch (Exception ex)
            {
                // If the reply cannot be parsed, the LSH is still recorded with the raw reply
                // text, so a resend with this LSH gets that same text back.
                Log.WriteLog("FlowInterface OrderWithLSH():\r\n" + ex.ToString());
                DataTool.InsertLSH(lsh, orderResult);
            }
            return orderResult;
            }
        }

        /// <summary>
        /// 菜谱模块下单
        /// </summary>
        /// <param name="jsonStr">前台发送的Json字符串</param>
        /// <returns></returns>
        public string Order(string jsonStr)
        {
            // A null or empty body is rejected before the data lock is taken, and nothing is read
            // or written.
            if (string.IsNullOrEmpty(jsonStr))
            {
                return JsonTool.Serialize(new ResultDate()
                {
                    ResultType = "0",
                    Message = "参数不能为空",
                    TableList = ""
                });
            }
            // All reads and writes for one order happen inside this lock, which
            // ListAllZhuoTaiState also takes.
            lock (DataManager.GetLockedDataObject())
            {
                // Comma-separated UIDs of the OrderZhuoTaiDish rows added by this call, each
                // followed by a comma. If it is still empty after the dish loop, nothing is
                // written (see the check before the batch).
                string ZhuoTaiDishOrder = string.Empty;//本次新增的桌台菜品ID
                string strSql = string.Empty;
                // A new bill code is generated on every call, but it is stored only in a new
                // OrderInfo row. For a BaseZhuoTai row that already has an order, it appears only
                // in the returned BillID.
                string BillNO = QianTai.GenOrderCode();//账单号
                // Both IDs are fresh 32-character hex GUIDs without hyphens. When dto.TableID
                // already has an OrderZhuoTai row, they are replaced by that row's OrderID and UID
                // so the new dishes join the existing order.
                string orderID = Guid.NewGuid().ToString("N");
                string zhuoTaiDishOrderID = Guid.NewGuid().ToString("N");
                string orderUser = "";//点单人
                string orderTrueName = "";//点单人名字
                // Reset for each dish and set only for dishes that pass every check, so after the
                // loop it holds the amount of the last dish processed, or 0 if that dish was
                // rejected.
                decimal totalOrderMoney = 0;//此次下单的总价 
                // Comma-separated UIDs of the OrderPackageDishDetail rows added by this call, each
                // followed by a comma, later passed to QianTai.GetOrderPackageDishList.
                string packageDishIDs = "";
                // Holds the TMLCID of the BaseZhuoTai row when a new order is opened, and is
                // written into OrderInfo.TMLCID.
                string exitIds = "";
                bool isNewTable = true;                
                try
                {
                    // dto.Dishes is itself a JSON string, so the dish list is decoded in a second
                    // step.
                    CaiPuOrder dto = JsonTool.Deserialize<CaiPuOrder>(jsonStr);                    
                    List<CaiPuBillDish> dishDto = JsonTool.Deserialize<List<CaiPuBillDish>>(dto.Dishes);

                    orderUser = dto.OrderPerson;
                    string sqlQueryUser = "select TrueName from SysGroupUser where UID='" + SqlText(orderUser) + "'";
                    // Rows[0] throws when OrderPerson matches no SysGroupUser row. The outer catch
                    // then returns the generic "0" reply, before anything is written.
                    orderTrueName = DataManager.Instance.ExecuteQueryReturnTable(sqlQueryUser, null).Rows[0]["TrueName"].ToString();

                    strSql = "";
                    string batchOrderSql = "";//订单sql
                    string batchOrderDishSql = "";
                    string batchOrderPackageDishSql = "";
                    // Collects every statement in the order it must run: the OrderZhuoTai insert
                    // if new, then for each accepted dish its OrderZhuoTaiDish insert followed by
                    // its set-meal detail inserts, then the OrderInfo insert if new. Nothing runs
                    // until ExecuteBatch.
                    List<string> sqlList = new List<string>();

                    #region 生成OrderZhuoTai

                    string queryZhuoTaiSql = "select * from OrderZhuoTai where ZhuoTaiID='" + SqlText(dto.TableID) + "' ";
                    DataTable zhuoTaiDt = DataManager.Instance.ExecuteQueryReturnTable(queryZhuoTaiSql, null);
                    // Any existing OrderZhuoTai row for this ID means the order is already open,
                    // so only dish rows are added and no new OrderZhuoTai or OrderInfo row is
                    // created.
                    if (zhuoTaiDt.Rows.Count != 0)
                    {
                        isNewTable = false;
                    }

                    if (isNewTable)
                    {
                        // Reads TMLCID and ZTName in two separate queries; Rows[0] throws if the
                        // BaseZhuoTai row is missing, which ends the call in the outer catch.
                        string queryTmlcIdSql = "select TMLCID from BaseZhuoTai where UID='" + SqlText(dto.TableID) + "'";
                        exitIds = DataManager.Instance.ExecuteQueryReturnTable(queryTmlcIdSql, null).Rows[0]["TMLCID"].ToString();
                        queryTmlcIdSql = "select ZTName from BaseZhuoTai where UID='" + SqlText(dto.TableID) + "'";
                        string queryZtNameSql = DataManager.Instance.ExecuteQueryReturnTable(queryTmlcIdSql, null).Rows[0]["ZTName"].ToString();
                        // ZhuoTaiDishOrder is written as '1', and the same user ID fills AddUser,
                        // UpdateUser and WaiterID. Timestamps use the yyyy-MM-ddTHH:mm:ss text
                        // form used throughout this method.
                        batchOrderSql = " INSERT INTO OrderZhuoTai (UID,StoreID,OrderID,ZhuoTaiID,ZhuoTaiName,ZTPeopleNum,ZhuoTaiDishOrder,Memo,AddUser,AddTime,UpdateUser,UpdateTime,BAK1,BAK2,WaiterID,WaiterName) ";
                        batchOrderSql += " VALUES('" + zhuoTaiDishOrderID + "','" + UserManager.CurrentStoreID + "','" + orderID + "','" + dto.TableID + "','" + queryZtNameSql + "', ";
                        batchOrderSql += " '" + SqlText(dto.Person) + "','1','" + SqlText(dto.Comment) + "','" + orderUser + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") +
                            "','" + orderUser + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','','','" + orderUser + "','" + orderTrueName + "') ";

                        sqlList.Add(batchOrderSql);
                    }
                    else
                    {
                        //如果此桌台已有流水单号的话 就替换之
                        orderID = zhuoTaiDt.Rows[0]["OrderID"].ToString();                        
                        // The first OrderZhuoTai row found is used when several exist for the ID.
                        zhuoTaiDishOrderID = "";
                        zhuoTaiDishOrderID = zhuoTaiDt.Rows[0]["UID"].ToString();
                    }
                    #endregion

                    #region 生成OrderZhuoTaiDish

                    // Batch number for OrderZhuoTaiDish.BatchID. It is incremented only for dishes
                    // that pass the sold-out and BaseDish checks, so with three dishes of which
                    // the second is rejected, the others get '1' and '2'.
                    int x = 0;
                    string sqlTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                    // Loads the OrderGuQing rows whose GQStartTime to GQEndTime window contains
                    // the current time once, and reuses them for every dish in the request.
                    string queryGuQingSql = " select * from OrderGuQing where ('" + sqlTime + "' between GQStartTime and GQEndTime) ";
                    DataTable tableGuQing = DataManager.Instance.ExecuteQueryReturnTable(queryGuQingSql, null);

                    // Rejected dishes are collected here and returned in the reply's Data field,
                    // including when the order itself succeeds.
                    List<CaiPuFailOrderDish> failOrder = new List<CaiPuFailOrderDish>();
                    foreach (var item in dishDto)
                    {
                        totalOrderMoney = 0;//初始化为零
                        //获取是否有沽清
                        bool isGuQingEnable = false;
                        // A dish is rejected when a loaded OrderGuQing row for its DishID has
                        // DishNumber 0, or less than the requested Amount. For example, DishNumber
                        // 2 with Amount "3" is rejected and the message reports 2 plus the unit,
                        // while Amount "2" passes. Several matching rows can add several failure
                        // entries for one dish.
                        foreach (DataRow dr in tableGuQing.Rows)
                        {
                            string dishId = dr["DishID"].ToString();
                            string billDishId = item.BillDishID;
                            // Convert.ToDecimal throws on non-numeric text in DishNumber or
                            // Amount, which aborts the whole order through the outer catch.
                            decimal num = Convert.ToDecimal(dr["DishNumber"].ToString());
                            if (item.DishID.Equals(dishId))
                            {
                                if (num == 0)
                                {
                                    isGuQingEnable = true;
                                    CaiPuFailOrderDish model = new CaiPuFailOrderDish()
                                    {
                                        DishID = dishId,
                                        BillDishID = billDishId,
                                        DishName = item.Name,
                                        ErrorMessage = "菜品已沽清"
                                    };
                                    failOrder.Add(model);
                                }
                                else if (num < Convert.ToDecimal(item.Amount))
                                {
                                    isGuQingEnable = true;
                                    CaiPuFailOrderDish model = new CaiPuFailOrderDish()
                                    {
                                        DishID = dishId,
                                        BillDishID = billDishId,
                                        DishName = item.Name,
                                        ErrorMessage = "下单数量大于沽清数量，目前还剩" + num.ToString() + item.Unit
                                    };
                                    failOrder.Add(model);
                                }
                            }
                        }

                        // Only dishes not rejected above are checked against BaseDish. That
                        // existence check uses BillDishID, while the sold-out, type and package
                        // lookups use DishID.
                        if (!isGuQingEnable)
                        {
                            //这里验证是否存在该菜品
                            string existsDishSql = "select * from BaseDish where IsEnable=1 and UID='" + SqlText(item.BillDishID) + "'";
                            // A missing or disabled BaseDish row records a failure and skips the
                            // dish without consuming a batch number or adding SQL.
                            if (DataManager.Instance.ExecuteQueryReturnTable(existsDishSql, null).Rows.Count == 0)
                            {
                                CaiPuFailOrderDish model = new CaiPuFailOrderDish()
                                {
                                    DishID = item.BillDishID,
                                    BillDishID = item.BillDishID,
                                    DishName = item.Name,
                                    ErrorMessage = "找不到该菜品，数据未同步"
                                };
                                failOrder.Add(model);
                                continue;
                            }

                            // The new row's UID is appended before the type and unit lookups
                            // below. Those lookups return from the method on failure, which drops
                            // every collected statement, so nothing from this call is written.
                            string dishOrderID = Guid.NewGuid().ToString("N");
                            ZhuoTaiDishOrder = ZhuoTaiDishOrder + dishOrderID + ",";

                            /////正分菜到桌台流水单里
                            x++;
                            // IsPackage becomes '1' whenever SetMealDish decodes to a non-null
                            // list, even an empty one.
                            string isPackage = "0";
                            List<CaiPuOrderSetMealDish> setMealList = JsonTool.Deserialize<List<CaiPuOrderSetMealDish>>(item.SetMealDish);
                            if (!object.Equals(setMealList, null))
                            {
                                isPackage = "1";

                            }
                            List<CaiPuDishZuoFa> dishZuoFa = JsonTool.Deserialize<List<CaiPuDishZuoFa>>(item.ZuoFaList);
                            List<CaiPuDishKouWei> dishKouWei = JsonTool.Deserialize<List<CaiPuDishKouWei>>(item.KouWeiList);
                            string dishZuoFaID = "";
                            string dishZuoFaName = "";
                            // Joins the selected ZuoFa entries into comma-separated ID and name
                            // strings with no trailing comma, so entries A and B give "A,B". The
                            // KouWei block below does the same.
                            if (!object.Equals(dishZuoFa, null))
                            {
                                foreach (var zuofaModel in dishZuoFa)
                                {
                                    if (dishZuoFaID.Equals(""))
                                    {
                                        dishZuoFaID += zuofaModel.ZuoFaID;
                                        dishZuoFaName += zuofaModel.Name;
                                    }
                                    else
                                    {
                                        dishZuoFaID += "," + zuofaModel.ZuoFaID;
                                        dishZuoFaName += "," + zuofaModel.Name;
                                    }
                                }
                            }
                            string dishKouWeiID = "";
                            string dishKouWeiName = "";
                            if (!object.Equals(dishKouWei, null))
                            {
                                foreach (var kouweiModel in dishKouWei)
                                {
                                    if (dishKouWeiID.Equals(""))
                                    {
                                        dishKouWeiID += kouweiModel.KouWeiID;
                                        dishKouWeiName += kouweiModel.Name;
                                    }
                                    else
                                    {
                                        dishKouWeiID += "," + kouweiModel.KouWeiID;
                                        dishKouWeiName += "," + kouweiModel.Name;
                                    }
                                }
                            }
                            string dishTypeID = "";
                            string dishTypeName = "";
                            string dishUnitID = "";
                            strSql = "";
                            bool isTemp = false;
                            // Reads the type through JavaScriptInterop rather than DataManager.
                            // With no matching row, the type fields stay empty and isTemp stays
                            // false. Only an exception returns the "0" reply.
                            try
                            {
                                #region BaseDishType
                                //获取菜品类型
                                strSql = $"SELECT BaseDish.TypeID,BaseDish.IsTemp,BaseDishType.TypeName FROM BaseDish INNER JOIN BaseDishType ON BaseDishType.UID = BaseDish.TypeID WHERE BaseDish.UID='{SqlText(item.DishID)}'";
                                DataTable dishTypeDt = JavaScriptInterop.Instance.executeQueryReturnTable(strSql, null);
                                if (dishTypeDt.Rows.Count > 0)
                                {
                                    dishTypeID = dishTypeDt.Rows[0]["TypeID"].ToString();
                                    dishTypeName = dishTypeDt.Rows[0]["TypeName"].ToString();
                                    isTemp = CommonTool.ConvertToBool(dishTypeDt.Rows[0]["IsTemp"]);
                                }
                                #endregion
                            }
                            catch (Exception)
                            {
                                return JsonTool.Serialize(new CaiPuResultDate()
                                {
                                    ResultType = "0",
                                    Message = "菜品ID不存在",
                                    BillID = "",
                                    Data = ""
                                });
                            }
                            // The unit ID is looked up by unit name. Rows[0] throws when no
                            // SysUnit row matches, and the catch returns a "0" reply for the whole
                            // order with nothing written.
                            try
                            {
                                #region BUnit
                                strSql = $"select UID from SysUnit where UnitName='{SqlText(item.Unit)}'";
                                dishUnitID = DataManager.Instance.ExecuteQueryReturnTable(strSql, null).Rows[0]["UID"].ToString();
                                #endregion
                            }
                            catch (Exception)
                            {
                                return JsonTool.Serialize(new CaiPuResultDate()
                                {
                                    ResultType = "0",
                                    Message = "菜品单位不存在",
                                    BillID = "",
                                    Data = ""
                                });
                            }

                            //当前菜品反结算金额
                            totalOrderMoney = Convert.ToDecimal(item.Price) * Convert.ToDecimal(item.Amount) + Convert.ToDecimal(item.ZuoFaJiaJia);

                            // The row total is Price × Amount + ZuoFaJiaJia, with the ZuoFa extra
                            // added once rather than per unit. For example, Price "12.5", Amount
                            // "2" and ZuoFaJiaJia "3" give 28.
                            batchOrderDishSql = " INSERT INTO OrderZhuoTaiDish (UID,StoreID,OrderID,OrderZhuoTaiID,DishID,DishName,DishTypeID,DishTypeName,UnitID,UnitName,DishNum,DishPrice,DishZuoFaMoney,DishTotalMoney,DishStatusDesc,DishStatusID,IsPackage,BatchID,DishDisplayOrder,ZuoFaIDs,ZuoFaNames,KouWeiIDS,KouWeiNames,DishVIPPrice,DishWebPrice,DishPaidMoney,DishNumOK,SongDanTime,SongDanUserName,AddUser,AddTime,UpdateUser,UpdateTime,WaiterID,WaiterName,IsTemp) ";
                            batchOrderDishSql += " VALUES ('" + dishOrderID + "','" + UserManager.CurrentStoreID + "','" + orderID + "','" + zhuoTaiDishOrderID + "','" + SqlText(item.DishID) + "','" + SqlText(item.Name) + "','" + dishTypeID +
                                "', ";
                            batchOrderDishSql += " '" + dishTypeName + "', '" + dishUnitID + "','" + SqlText(item.Unit) + "','" + SqlText(item.Amount) + "'," + Convert.ToDecimal(item.Price).ToString() + "," + Convert.ToDecimal(item.ZuoFaJiaJia).ToString() + ", ";
                            // DishStatusID is the number GetChuCaiFangShiID gives for StatusDesc,
                            // so an unknown or missing name is stored as 0.
                            batchOrderDishSql += " " + Convert.ToDecimal(totalOrderMoney).ToString() + ", '" + SqlText(item.StatusDesc) + "' ," + GetChuCaiFangShiID(item.StatusDesc) + ",'" + isPackage + "','" +
                                x.ToString() + "','" + SqlText(item.DishDisplayOrder) + "', ";

                            // DishVIPPrice and DishWebPrice both receive the plain Price, and
                            // DishPaidMoney receives the row total. DishNumOK is 1 when the field
                            // is null, "1" or "true" in any case, and 0 otherwise.
                            batchOrderDishSql += " '" + SqlText(dishZuoFaID) + "','" + SqlText(dishZuoFaName) + "','" + SqlText(dishKouWeiID) + "','" + SqlText(dishKouWeiName) + "'," + Convert.ToDecimal(item.Price).ToString() + "," + Convert.ToDecimal(item.Price).ToString() + "," + Convert.ToDecimal(totalOrderMoney).ToString() + "," +
                                (object.Equals(item.DishNumOK, null) || object.Equals(item.DishNumOK, "1") || object.Equals(item.DishNumOK.ToLower(), "true") ? 1 : 0) + ",'" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + orderTrueName + "','" + orderUser + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + orderUser + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + orderUser + "','" + orderTrueName + "'," + (isTemp == true ? 1 : 0) + ") ";


                            sqlList.Add(batchOrderDishSql);
                            //组合菜的情况下，扣去每个
                            int packageNumber = 0;
                            // Each set-meal member gets an OrderPackageDishDetail row linked to
                            // the parent through OrderZhuoTaiDishID (the parent's new UID) and
                            // PackageID (the parent's DishID). It inherits the parent's ZuoFa,
                            // KouWei and StatusDesc.
                            if (!object.Equals(setMealList, null))
                            {
                                foreach (var mealModel in setMealList)
                                {
                                    packageNumber = packageNumber + 1;
                                    List<CaiPuDishZuoFa> dishZuoFaSetMeal = JsonTool.Deserialize<List<CaiPuDishZuoFa>>(item.ZuoFaList);
                                    List<CaiPuDishKouWei> dishKouWeiSetMeal = JsonTool.Deserialize<List<CaiPuDishKouWei>>(item.KouWeiList);
                                    string dishZuoFaIDSetMeal = "";
                                    string dishZuoFaNameSetMeal = "";
                                    if (!object.Equals(dishZuoFaSetMeal, null))
                                    {
                                        foreach (var zuofaModel in dishZuoFaSetMeal)
                                        {
                                            // Unlike the parent row, these joined strings keep a
                                            // trailing comma, so entries A and B give "A,B,".
                                            dishZuoFaIDSetMeal += zuofaModel.ZuoFaID + ",";
                                            dishZuoFaNameSetMeal += zuofaModel.Name + ",";
                                        }
                                    }
                                    string dishKouWeiIDSetMeal = "";
                                    string dishKouWeiNameSetMeal = "";
                                    if (!object.Equals(dishKouWeiSetMeal, null))
                                    {
                                        foreach (var kouweiModel in dishKouWeiSetMeal)
                                        {
                                            dishKouWeiIDSetMeal += kouweiModel.KouWeiID + ",";
                                            dishKouWeiNameSetMeal += kouweiModel.Name + ",";
                                        }
                                    }
                                    //弄类型，弄单位
                                    strSql = "select TypeID from BaseDish where UID='" + SqlText(mealModel.DishID) + "'";
                                    string dishTypeIDSetMeal = DataManager.Instance.ExecuteQueryReturnTable(strSql, null).Rows[0]["TypeID"].ToString();
                                    strSql = "select TypeName from BaseDishType where UID=(select TypeID from BaseDish where UID='" + SqlText(mealModel.DishID) + "')";
                                    string dishTypeNameSetMeal = DataManager.Instance.ExecuteQueryReturnTable(strSql, null).Rows[0]["TypeName"].ToString();
                                    strSql = "select UID from SysUnit where UnitName='" + SqlText(mealModel.Unit) + "'";
                                    string dishUnitIDSetMeal = DataManager.Instance.ExecuteQueryReturnTable(strSql, null).Rows[0]["UID"].ToString();
                                    string zuoTaiPackageOrderDishID = Guid.NewGuid().ToString("N");
                                    packageDishIDs = packageDishIDs + zuoTaiPackageOrderDishID + ",";

                                    batchOrderPackageDishSql = " INSERT INTO OrderPackageDishDetail (UID,StoreID,OrderID,OrderZhuoTaiDishID,PackageID,OrderZhuoTaiID,DishID,DishName,DishTypeID,DishTypeName,UnitID,UnitName,DishNum,DishPrice,DishTotalMoney,DishStatusDesc,DishStatusID,DishDisplayOrder,ZuoFaIDs,ZuoFaNames,KouWeiIDS,KouWeiNames,SongDanTime,SongDanUserName,AddUser,AddTime,UpdateUser,UpdateTime,DishNumOK) ";
                                    batchOrderPackageDishSql += " VALUES ('" + zuoTaiPackageOrderDishID + "','" + UserManager.CurrentStoreID + "','" + orderID + "','" + dishOrderID + "','" + SqlText(item.DishID) + "','" + zhuoTaiDishOrderID + "','" + SqlText(mealModel.DishID) + "','" + SqlText(mealModel.Name) + "','" + dishTypeIDSetMeal +
                                        "', ";
                                    batchOrderPackageDishSql += " '" + dishTypeNameSetMeal + "', '" + dishUnitIDSetMeal + "','" + SqlText(mealModel.Unit) + "','" + SqlText(mealModel.Amount) + "'," + Convert.ToDecimal(mealModel.Price).ToString() + ", ";
                                    // The member's total is its own Price × Amount, with no ZuoFa
                                    // extra. For example, Price "5" and Amount "2" give 10.
                                    batchOrderPackageDishSql += " " + (Convert.ToDecimal(mealModel.Price) * Convert.ToDecimal(mealModel.Amount)).ToString() + ", '" + SqlText(item.StatusDesc) + "' ," + GetChuCaiFangShiID(item.StatusDesc) + ",'" + SqlText(mealModel.DishDisplayOrder) + "', ";

                                    batchOrderPackageDishSql += " '" + SqlText(dishZuoFaIDSetMeal) + "','" + SqlText(dishZuoFaNameSetMeal) + "','" + SqlText(dishKouWeiIDSetMeal) + "','" + SqlText(dishKouWeiNameSetMeal) + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + orderTrueName + "','" + orderUser + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + orderUser + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "'," +
                                        (object.Equals(mealModel.DishNumOK, null) || object.Equals(mealModel.DishNumOK, "1") || object.Equals(mealModel.DishNumOK.ToLower(), "true") ? 1 : 0) + ") ";
                                    sqlList.Add(batchOrderPackageDishSql);
                                }
                            }
                        }
                    }
                    #endregion

                    // Refreshed so the OrderInfo timestamps reflect the time after all dish
                    // lookups.
                    sqlTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                    #region 生成OrderInfo
                    if (isNewTable)
                    {
                        // The OrderInfo UID equals orderID, which links it to the OrderZhuoTai and
                        // dish rows above. OrderStatus starts at '0', AddUser and UpdateUser are
                        // the literal 'FromCaiPu', and both money fields take totalOrderMoney
                        // until the updates after the batch recompute them.
                        batchOrderSql = " INSERT INTO OrderInfo (UID,StoreID,OrderCode,TMLCID,TotalPeopleNum,OrderStatus,Memo,JieSuanUserID,JieSuanUserName,AddUser,AddTime,UpdateUser,UpdateTime,OrderYuanShiMoney,OrderShiJiMoney,AddName,OrderDesc) ";
                        batchOrderSql += " VALUES ('" + orderID + "','" + UserManager.CurrentStoreID + "','" + BillNO + "','" + exitIds + "','" + SqlText(dto.Person) + "','0','" + SqlText(dto.Comment) + "','','','FromCaiPu','" + sqlTime + "','FromCaiPu','" + sqlTime +
                            "',";
                        batchOrderSql += " " + Convert.ToDecimal(totalOrderMoney).ToString() + "," + Convert.ToDecimal(totalOrderMoney).ToString() + ",'" + orderTrueName + "','') ";

                        sqlList.Add(batchOrderSql);
                    }
                    #endregion

                    // Writes only when at least one dish row was produced. If every dish of a new
                    // order is rejected, even the OrderZhuoTai and OrderInfo inserts are
                    // discarded.
                    if (sqlList.Count > 0 && !string.IsNullOrEmpty(ZhuoTaiDishOrder))
                    {
                        if (DataManager.Instance.ExecuteBatch(sqlList))
                        {
                            // The second batch recomputes money from the stored rows.
                            // OrderYuanShiMoney and OrderZheKouMoney become sums over
                            // OrderZhuoTaiDish rows with DishStatusID = 1, or 0 if none.
                            // OrderShiJiMoney is then YuanShi minus ZheKou, YouMian, MoLing and
                            // Member money; for example 100 − 10 − 0 − 0 − 0 = 90. The two updates
                            // must run in this order.
                            sqlList = new List<string>();
                            //更新订单已点菜的金额
                            string updateOrderSql = "UPDATE OrderInfo SET OrderYuanShiMoney=IFNULL((SELECT SUM(DishTotalMoney) FROM OrderZhuoTaiDish WHERE OrderZhuoTaiDish.OrderID=OrderInfo.UID AND DishStatusID = 1),0),  OrderZheKouMoney=IFNULL((SELECT SUM(DishZheKouMoney) FROM OrderZhuoTaiDish WHERE OrderZhuoTaiDish.OrderID=OrderInfo.UID AND DishStatusID = 1),0)  WHERE UID='" + orderID + "' ";
                            sqlList.Add(updateOrderSql);
                            updateOrderSql = " UPDATE OrderInfo SET OrderShiJiMoney=OrderYuanShiMoney-OrderZheKouMoney-OrderYouMianMoney-OrderMoLingMoney-OrderMemberMoney WHERE UID='" + orderID + "' ";
                            sqlList.Add(updateOrderSql);

                            DataManager.Instance.ExecuteBatch(sqlList);
                            // Each ID list ends with a comma, so Split leaves an empty last entry,
                            // and an empty packageDishIDs gives a single empty entry.
                            List<Dictionary<string, object>> newOrderDishDic = QianTai.GetOrderZhuoTaiDishList(ZhuoTaiDishOrder.Split(','));
                            List<Dictionary<string, object>> newOrderPackageDishDic = QianTai.GetOrderPackageDishList(packageDishIDs.Split(','));
                            QianTai.SongDanAndPrint(orderID, zhuoTaiDishOrderID, newOrderDishDic, newOrderPackageDishDic, orderUser, orderTrueName);
                            // BillID is "orderID|BillNO", and Data holds the serialized list of
                            // rejected dishes, which may be empty.
                            return JsonTool.Serialize(new CaiPuResultDate()
                            {
                                ResultType = "1",
                                Message = "",
                                BillID = orderID + "|" + BillNO,
                                Data = JsonTool.Serialize(failOrder)
                            });
                        }
                        else
                        {
                            // The batch reported failure; the reply still names the order ID it
                            // tried to use.
                            CaiPuResultDate tempM = new CaiPuResultDate();
                            tempM.ResultType = "0";
                            tempM.Message = "下单失败,稍后重试";
                            tempM.BillID = orderID;
                            tempM.Data = "";
                            Log.WriteLog("CaiPuInterface Order():\r\n");
                            return JsonTool.Serialize(tempM);
                        }
                    }
                    else
                    {
                        // Nothing was written. If the order was already open and some dishes were
                        // rejected, the reply is ResultType "1" with those failures, for example
                        // three sold-out dishes on an open order. A new order with no accepted
                        // dish, or an empty dish list, gets "0".
                        if (failOrder.Count != 0 && !isNewTable)
                        {
                            return JsonTool.Serialize(new CaiPuResultDate()
                            {
                                ResultType = "1",
                                Message = "",
                                BillID = orderID + "|" + BillNO,
                                Data = JsonTool.Serialize(failOrder)
                            });
                        }
                        else
                        {
                            CaiPuResultDate tempM = new CaiPuResultDate();
                            tempM.ResultType = "0";
                            tempM.Message = "下单失败,缺少菜品";
                            tempM.BillID = orderID;
                            tempM.Data = "";
                            Log.WriteLog("CaiPuInterface Order():\r\n");
                            return JsonTool.Serialize(tempM);
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Any exception inside the lock, such as malformed JSON or a missing row, ends
                    // here. BillID carries either the generated ID or the existing order's ID,
                    // depending on how far the call got.
                    CaiPuResultDate tempM = new CaiPuResultDate();
                    tempM.ResultType = "0";
                    tempM.Message = "下单时，出现错误";
                    tempM.BillID = orderID;
                    tempM.Data = "";
                    Log.WriteLog("CaiPuInterface Order():\r\n" + ex.ToString());
                    return JsonTool.Serialize(tempM);
                }
            }
        }
        /// <summary>
        /// Returns the BaseZhuoTai row with its TMLC name and description, plus four computed
        /// columns.
        /// </summary>
        public string GetZhuoTaiInfo(string zhuoTaiID)
        {
            // Inner join: a BaseZhuoTai row whose TMLCID has no BaseTingMianLouCeng row yields no
            // rows, and then the added columns stay unfilled.
            string sql = "SELECT BaseZhuoTai.*, BaseTingMianLouCeng.TMLCName, BaseTingMianLouCeng.Description as TMLCDesc FROM  " +
                "BaseZhuoTai  INNER JOIN BaseTingMianLouCeng ON BaseZhuoTai.TMLCID = BaseTingMianLouCeng.UID WHERE BaseZhuoTai.UID = '" + SqlText(zhuoTaiID) + "'";
            DataTable zhuoTaiData = JavaScriptInterop.Instance.executeQueryReturnTable(sql, null);
            // The four columns are added before the row check so the JSON always has them, though
            // only the first row is filled.
            zhuoTaiData.Columns.Add(new DataColumn("ZT_OrderInfo", System.Type.GetType("System.Int32")));
            zhuoTaiData.Columns.Add(new DataColumn("GuQingInfo", System.Type.GetType("System.String")));
            zhuoTaiData.Columns.Add(new DataColumn("IsEnterPayQueue", System.Type.GetType("System.Int32")));
            zhuoTaiData.Columns.Add(new DataColumn("IsLocked", System.Type.GetType("System.Int32")));
            //Json格式化输出
            if (zhuoTaiData.Rows.Count > 0)
            {
                //  检查是否存在订单
                sql = "SELECT OrderZhuoTai.*,OrderInfo.IsEnterPayQueue FROM OrderZhuoTai INNER JOIN OrderInfo ON OrderZhuoTai.OrderID = OrderInfo.UID WHERE ZhuoTaiID = '" + SqlText(zhuoTaiID) + "'";
                DataTable orderData = JavaScriptInterop.Instance.executeQueryReturnTable(sql, null);
                if (orderData.Rows.Count > 0)
                {
                    // ZT_OrderInfo is 2 when an order exists and 0 otherwise; IsEnterPayQueue is
                    // copied from the first joined OrderInfo row.
                    zhuoTaiData.Rows[0]["ZT_OrderInfo"] = 2;
                    zhuoTaiData.Rows[0]["IsEnterPayQueue"] = orderData.Rows[0]["IsEnterPayQueue"];
                }
                else
                {
                    zhuoTaiData.Rows[0]["ZT_OrderInfo"] = 0;
                    zhuoTaiData.Rows[0]["IsEnterPayQueue"] = 0;
                }
                // IsLocked comes from QianTai.IsLockedZhuoTai, converted to 1 or 0.
                zhuoTaiData.Rows[0]["IsLocked"] = QianTai.IsLockedZhuoTai(zhuoTaiID) ? 1 : 0;
            }

            return JsonTool.Serialize(new ResultDate()
            {
                ResultType = "1",
                Message = "",
                TableList = Com.Dalvedex.Common.SqlLiteHelper.DateTableToJson(zhuoTaiData)
            });
        }
        /// <summary>
        /// Returns the OrderZhuoTaiDish rows with DishStatusID = 1 for the first OrderZhuoTai row
        /// of the given ID, or an empty JSON list when there is no order or no such dish.
        /// </summary>
        public string getOrderInfoFromDesk(string deskID)
        {
            List<Dictionary<string, object>> theModelDic = new List<Dictionary<string, object>>();
            string zttSql = "SELECT UID FROM OrderZhuoTai WHERE ZhuoTaiID = '" + SqlText(deskID) + "'";
            DataTable zttDt = DataManager.Instance.ExecuteQueryReturnTable(zttSql, null);
            if (object.Equals(null, zttDt) || zttDt.Rows.Count <= 0)
            {
                return JsonTool.Serialize(theModelDic);
            }

            string orderZhuoTaiDishsql = "SELECT  *  FROM OrderZhuoTaiDish WHERE OrderZhuoTaiID = '" + zttDt.Rows[0]["UID"]?.ToString() + "' AND DishStatusID = 1";
            DataManager.Instance.ExecuteQueryReturnTable(orderZhuoTaiDishsql, null);

            DataTable orderList = DataManager.Instance.ExecuteQueryReturnTable(orderZhuoTaiDishsql, null);
            if (object.Equals(null, orderList) || orderList.Rows.Count <= 0)
            {
                return JsonTool.Serialize(theModelDic);
            }

            return JsonTool.Serialize((List<Dictionary<string, object>>)orderList.ToDictionaryList());
        }
        /// <summary>
        /// Produces the same result as getOrderInfoFromDesk: the DishStatusID = 1 dish rows of the
        /// first OrderZhuoTai row, or an empty list.
        /// </summary>
        public string getOrderDishesFromDesk(string deskID)
        {
            List<Dictionary<string, object>> theModelDic = new List<Dictionary<string, object>>();
            string zttSql = "SELECT UID FROM OrderZhuoTai WHERE ZhuoTaiID = '" + SqlText(deskID) + "'";
            DataTable zttDt = DataManager.Instance.ExecuteQueryReturnTable(zttSql, null);
            if (object.Equals(null, zttDt) || zttDt.Rows.Count <= 0)
            {
                return JsonTool.Serialize(theModelDic);
            }
            string orderZhuoTaiDishsql = "SELECT  *  FROM OrderZhuoTaiDish WHERE OrderZhuoTaiID = '" + zttDt.Rows[0]["UID"]?.ToString() + "' AND DishStatusID = 1";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(orderZhuoTaiDishsql, null);
            if (object.Equals(null, dt) || dt.Rows.Count <= 0)
            {
                return JsonTool.Serialize(theModelDic);
            }
            return JsonTool.Serialize((List<Dictionary<string, object>>)dt.ToDictionaryList());
        }
        /// <summary>
        /// Builds a comma-separated right list with a trailing comma and no duplicate removal. For
        /// example, a personal right "2001" plus a role with RightIds "2002,2003" gives
        /// "2001,2002,2003,".
        /// </summary>
        public string GetUserRight(string userid)
        {
            string rights = "";
            string sql = "select * from SysGroupUser where UID='" + SqlText(userid) + "'";
            DataTable tbl = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
            bool isManager = false;
            // isManager takes the value from the last matching row. bool.Parse accepts only "True"
            // or "False" in any case, and throws on other text such as "1", which is not caught
            // here.
            foreach (DataRow item in tbl.Rows)
            {
                isManager = bool.Parse(item["IsManager"].ToString());
            }
            if (tbl.Rows.Count < 0)
            {
                return "";
            }
            // Managers get every SysRight row with RightType '20' and skip the personal and role
            // lookups.
            if (isManager)//有所有权限
            {
                sql = "select * from SysRight where RightType='" + "20" + "'";
                DataTable allTB = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
                foreach (DataRow i in allTB.Rows)
                {
                    rights += i["RightID"].ToString() + ",";
                }
                return rights;
            }
            //指定角色和自己的单独角色
            sql = "select * from BaseUserRight where RightID like '" + "20" + "%' and UserID='" + SqlText(userid) + "'";
            DataTable itemTBL = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
            foreach (DataRow i in itemTBL.Rows)
            {
                rights += i["RightID"].ToString() + ",";
            }
            sql = "select * from BaseUserJueSe where UserID ='" + SqlText(userid) + "'";
            DataTable itemTBL1 = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
            // For each BaseUserJueSe row, the BaseJueSe row whose UID equals that row's UID is
            // read, and its RightIds text is appended unchanged.
            foreach (DataRow i in itemTBL1.Rows)
            {
                sql = "select * from BaseJueSe where UID='" + i["UID"].ToString() + "'";
                DataTable itemTBL2 = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
                foreach (DataRow ii in itemTBL2.Rows)
                {
                    rights += ii["RightIds"].ToString() + ",";
                }
            }
            return rights;
        }
        /// <summary>
        /// 菜谱模块是否使用折扣转作法功能
        /// </summary>
        /// <returns></returns>
        public static string GetSystemConfigZheKouToZuoFa()
        {
            try
            {
                // Looks up the IsApplyZheKouToZuoFa entry in BaseSystemConfig first and falls back
                // to BaseSystemConfigDefault only when no entry exists. Both branches report
                // ResultType "1", even if the default table has no row.
                string sqlAll = "select * from BaseSystemConfig where SystemConfigName='IsApplyZheKouToZuoFa'";
                DataTable tbaseSystemConfig = DataManager.Instance.ExecuteQueryReturnTable(sqlAll, null);
                if (tbaseSystemConfig.Rows.Count == 0)
                {
                    sqlAll = "select * from BaseSystemConfigDefault where SystemConfigName='IsApplyZheKouToZuoFa'";
                    tbaseSystemConfig = DataManager.Instance.ExecuteQueryReturnTable(sqlAll, null);
                    return JsonTool.Serialize(new ResultDate()
                    {
                        ResultType = "1",
                        Message = "",
                        TableList = Com.Dalvedex.Common.SqlLiteHelper.DateTableToJson(tbaseSystemConfig)
                    });
                }
                else
                {
                    return JsonTool.Serialize(new ResultDate()
                    {
                        ResultType = "1",
                        Message = "",
                        TableList = Com.Dalvedex.Common.SqlLiteHelper.DateTableToJson(tbaseSystemConfig)
                    });
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("GetZheKou：" + e.ToString());
                return JsonTool.Serialize(new ResultDate() { ResultType = "0", Message = "失败", TableList = ""
                });
            }
        }

        /// <summary>
        /// 菜谱模块获取商家设置的折扣模板
        /// </summary>
        /// <returns></returns>
        public static string GetZheKou()
        {
            try
            {
                // Reads the PingBanDishZheKou setting, whose SystemConfigValue is taken as a
                // BaseZheKouTemplate UID. Only the first config row is used.
                string typeName = "PingBanDishZheKou";
                string sqlAll = "select * from BaseSystemConfig where SystemConfigName='" + typeName + "'";
                DataTable tbaseSystemConfig = DataManager.Instance.ExecuteQueryReturnTable(sqlAll, null);
                if (tbaseSystemConfig.Rows.Count == 0)
                {
                    return JsonTool.Serialize(new ResultDate()
                    {
                        ResultType = "0",
                        Message = "暂未设置折扣",
                        TableList = ""
                    });
                }
                else
                {
                    sqlAll = "select * from BaseZheKouTemplate where UID='" + tbaseSystemConfig.Rows[0]["SystemConfigValue"]?.ToString() + "' and IsEnable=1 ";
                    DataTable tbaseZheKouTemplate = DataManager.Instance.ExecuteQueryReturnTable(sqlAll, null);
                    // A template that is missing or not IsEnable=1 gives a "0" reply with an
                    // explanatory message rather than an empty success.
                    if (tbaseZheKouTemplate.Rows.Count == 0)
                    {
                        return JsonTool.Serialize(new ResultDate()
                        {
                            ResultType = "0",
                            Message = "设置的折扣模板已不存在或被禁用",
                            TableList = ""
                        });
                    }
                    else
                    {
                        // The template and its detail rows are each turned into JSON text, placed
                        // in Temp, and Temp is serialized into TableList. The caller must
                        // therefore decode three levels: the reply, TableList, then Template and
                        // Detail.
                        sqlAll = "select * from BaseZheKouDetail where TemplateID='" + tbaseSystemConfig.Rows[0]["SystemConfigValue"]?.ToString() + "'";
                        DataTable tbaseZheKouDetail = DataManager.Instance.ExecuteQueryReturnTable(sqlAll, null);
                        Temp tmp = new Temp();
                        tmp.Template = Com.Dalvedex.Common.SqlLiteHelper.DateTableToJson(tbaseZheKouTemplate);
                        tmp.Detail = Com.Dalvedex.Common.SqlLiteHelper.DateTableToJson(tbaseZheKouDetail);
                        return JsonTool.Serialize(new ResultDate()
                        {
                            ResultType = "1",
                            Message = "",
                            TableList = JsonTool.Serialize(tmp)
                        });
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("GetZheKou：" + e.ToString());
                return JsonTool.Serialize(new ResultDate() { ResultType = "0", Message = "失败", TableList = "" });
            }
        }


        /// <summary>
        /// Carries the template and detail JSON strings for GetZheKou's reply.
        /// </summary>
        public class Temp
        {
            public string Template;
            public string Detail;
        }
        /// <summary>
        /// 列出所有的字典项，typeid有值的话就根据条件搜索
        /// </summary>
        /// <param name="typeid"></param>
        /// <returns></returns>
        public string ListAllDictionary(string typeid)
        {
            // Unlike most methods here, the rows are returned as bare DateTableToJson output
            // without a ResultDate wrapper. A null or empty typeid lists every dictionary entry.
            string sql = "select UID,DicName,QuickCode,DicType from BaseDictionary";
            if (!string.IsNullOrEmpty(typeid))
            {
                sql += "  where DicType='" + SqlText(typeid) + "'";
            }
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
            return Com.Dalvedex.Common.SqlLiteHelper.DateTableToJson(dt);
        }

        public string ListChuCaiFangShi()
        {

            // The array order matches the numbers from GetChuCaiFangShiID: the name at index i
            // maps to ID i, for example "整桌加急" at index 6 maps to 6.
            return JsonTool.Serialize(new string[] {
                 "即", "等叫", "加急", "催菜", "起菜", "整桌等叫", "整桌加急", "整桌催菜", "整桌起菜"
            });
        }
        /// <summary>
        /// Unknown names and null fall through the switch and give 0, the same as "即".
        /// </summary>
        public int GetChuCaiFangShiID(string name)
        {
            int id = 0;
            switch (name)
            {
                case "即":
                    id = 0;
                    break;
                case "等叫":
                    id = 1;
                    break;
                case "加急":
                    id = 2;
                    break;

                case "催菜":
                    id = 3;
                    break;
                case "起菜":
                    id = 4;
                    break;
                case "整桌等叫":
                    id = 5;
                    break;
                case "整桌加急":
                    id = 6;
                    break;
                case "整桌催菜":
                    id = 7;
                    break;
                case "整桌起菜":
                    id = 8;
                    break;

            }
            return id;
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string SqlText(object value)
        {
            // Doubles every single quote so the value can sit inside a quoted SQL literal, so a'b
            // becomes a''b. Non-string values go through ToString first. A null result
            // concatenates as empty text, giving ''.
            return value == null ? null : value.ToString().Replace("'", "''");
        }
        #endregion
    }
}
