/*
 * Serves an external ordering client from the local restaurant database: each public method runs
 * SQL through DataManager.Instance and returns a JSON string built by JsonTool.Serialize around
 * ResultDate, OrderResultDate or PayBillResultDate, with ResultType "1" on success and "0" on
 * failure. GetTables, GetTablesState, GetDishes and GetPayManner only read; GetDishes nests child
 * tables as JSON strings inside string columns, so clients get JSON embedded inside JSON. Order
 * builds every insert into one list, runs it with ExecuteBatch, recomputes the bill totals and
 * then hands the new dish rows to QianTai for sending and printing; PayBill writes settlement rows
 * and may finish and print the bill. GetBill reads the open tables first and falls back to the
 * His* tables. Order, GetDishes, GetTablesState, GetBill and PayBill all lock the object from
 * DataManager.GetLockedDataObject, so these calls run one at a time with respect to each other.
 */
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Print;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data;
using System.Linq;
using System.Timers;

namespace Com.Dalvedex.Service.Interface
{
    /// <summary>
    /// 米客接口
    /// </summary>
    public class MikeInterface
    {
        /// <summary>
        /// 用于单例模式的静态变量，只进行一次初始化
        /// </summary>
        public static MikeInterface Instance = new MikeInterface();
        /// <summary>
        /// 获取桌台信息
        /// </summary>
        /// <returns></returns>
        public string GetTables()
        {
            // Unlike most methods here, this one runs without taking the DataManager lock. Any
            // exception, including a failed query, ends in the catch below.
            try
            {
                // The inner join keeps a table only when both the table row and its
                // BaseTingMianLouCeng row (matched through TMLCID) have IsEnable=1; a table whose
                // TMLCID matches no row is dropped. TableType is always returned as an empty
                // string.
                string str = "select z.UID as TableID, ZTName as TableName, '' as TableType, t.TMLCName as TableArea from BaseZhuoTai as z join BaseTingMianLouCeng as t on z.TMLCID=t.UID where t.IsEnable=1 and z.IsEnable=1";
                DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(str, null);
                // The DataTable is serialised to a JSON string first and then stored in the
                // TableList string field, so the client has to parse TableList a second time.
                return JsonTool.Serialize(new ResultDate() { ResultType = "1", Message = "", TableList = SqlLiteHelper.DateTableToJson(dt)});
            }
            catch (Exception ex)
            {
                // The exception is discarded here; unlike Order, GetBill and PayBill, this catch
                // writes nothing to the log.
                return JsonTool.Serialize(new ResultDate() { ResultType = "0", Message = "请求数据错误", TableList = "" });
            }
        }
        /// <summary>
        /// 获取菜品信息
        /// </summary>
        /// <returns></returns>
        public string GetDishes()
        {
            try
            {
                // Holds the shared lock for the whole build, so a concurrent Order or PayBill that
                // locks the same object cannot write between the menu, OrderGuQing and set-meal
                // queries below.
                lock (DataManager.GetLockedDataObject())
                {
                    // Dish types come back ordered by PrintOrder descending, exposed as Sort;
                    // IsDisplay is an empty placeholder. The Dishes column added next receives
                    // each type's dish list as a JSON string at the end of the loop.
                    string str = " select UID as ID, TypeName as Name, '' as IsDisplay, PrintOrder as Sort from BaseDishType where IsEnable=1 order by Sort desc ";
                    DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(str, null);
                    dt.Columns.Add(new DataColumn("Dishes", System.Type.GetType("System.String")));
                    str = " select UID,KWName from BaseKouWei ";
                    // The whole BaseKouWei table is read once with no filter, and this same list
                    // is attached unchanged to every dish as DishKouWeis.
                    DataTable dt2 = DataManager.Instance.ExecuteQueryReturnTable(str);
                    //检查沽清
                    string mTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                    // Selects OrderGuQing rows whose GQStartTime..GQEndTime window contains the
                    // current time. The time is built as a literal string such as
                    // yyyy-MM-ddTHH:mm:ss with a literal T, so the BETWEEN test only matches when
                    // the stored times use the same pattern.
                    str = " select * from OrderGuQing where ('" + mTime + "' between GQStartTime and GQEndTime) ";
                    DataTable dtGuQing = DataManager.Instance.ExecuteQueryReturnTable(str);
                    // For each dish type one query loads its dishes, and then each dish triggers
                    // its own tag query and, for set meals, one query per member, so the number of
                    // queries grows with the size of the menu.
                    foreach (DataRow rw in dt.Rows)
                    {
                        rw["Dishes"] = "";
                        string typeID = rw["ID"].ToString();//菜品类型
                        str = " select UID as ID,QuickCode1 as Number,DishName as Name,UnitName as Unit,SalePrice as Price,'0' as IsSaleOut, ";
                        str += " ChangeWeight as IsWeight,'' as IsMature,'' as MinMature,'' as MaxMature,DisplayOrder as Sort,IsPackage as Pattern, ";
                        str += " ChangeZuofa as IsMustTag,'' as IsUseDishTagAndAddPrice ";
                        // Columns are renamed to the client's field names: QuickCode1 becomes
                        // Number, ChangeWeight becomes IsWeight, IsPackage becomes Pattern and
                        // ChangeZuofa becomes IsMustTag. IsSaleOut starts as '0', and the maturity
                        // fields are empty placeholders.
                        str += " from BaseDish where IsEnable=1 and TypeID='" + typeID + "' ";
                        DataTable dvDishLst = DataManager.Instance.ExecuteQueryReturnTable(str);
                        // These four string columns are filled below with nested JSON or left as
                        // empty strings.
                        dvDishLst.Columns.Add(new DataColumn("DishTags", System.Type.GetType("System.String")));
                        dvDishLst.Columns.Add(new DataColumn("DishKouWeis", System.Type.GetType("System.String")));
                        dvDishLst.Columns.Add(new DataColumn("DishSizes", System.Type.GetType("System.String")));
                        dvDishLst.Columns.Add(new DataColumn("SetMealDishes", System.Type.GetType("System.String")));
                        //检查有没有沽清菜
                        if (dtGuQing.Rows.Count != 0)
                        {
                            foreach (DataRow rwGuQing in dtGuQing.Rows)
                            {
                                string guQingID = rwGuQing["DishID"].ToString();//菜品ID
                                // decimal.Parse throws on a DishNumber that is not numeric text,
                                // which fails the whole menu request into the catch at the end.
                                decimal guQingNum = decimal.Parse(rwGuQing["DishNumber"].ToString());//菜品数量
                                foreach (DataRow rw2 in dvDishLst.Rows)
                                {
                                    string id = rw2["ID"].ToString();
                                    if (guQingID.Equals(id) && guQingNum == 0)
                                    {
                                        rw2["IsSaleOut"] = "-1";
                                    }
                                }
                            }
                        }
                        // Every dish gets all four nested columns set, with an empty string where
                        // no data applies, before its tags and set-meal contents are filled in.
                        foreach (DataRow rw2 in dvDishLst.Rows)
                        {
                            rw2["DishTags"] = "";
                            rw2["DishKouWeis"] = "";
                            rw2["DishSizes"] = "";
                            rw2["SetMealDishes"] = "";
                            string dishID = rw2["ID"].ToString();
                            // Pattern holds IsPackage as text and is compared with "True", which
                            // is what a boolean value gives from ToString. Only rows whose
                            // IsPackage reads back as boolean true load set-meal members.
                            string isPackage = rw2["Pattern"].ToString();
                            // Tags come through the BaseDishZuoFa link table with no IsEnable
                            // filter, so every linked BaseZuoFa row is listed together with its
                            // AddPriceTypeID and AddMoneyPer.
                            str = " select z.UID,z.ZuoFaName,z.AddPriceTypeID,z.AddMoneyPer from BaseDishZuoFa as dz join BaseZuoFa as z on dz.ZuoFaID = z.UID ";
                            str += " where DishID='" + dishID + "' ";
                            DataTable dv2 = DataManager.Instance.ExecuteQueryReturnTable(str);
                            rw2["DishTags"] = SqlLiteHelper.DateTableToJson(dv2);
                            rw2["DishKouWeis"] = SqlLiteHelper.DateTableToJson(dt2);
                            //获取组合菜
                            if (isPackage.Equals("True"))
                            {
                                str = " select p.UID as SetMealDishID,p.DishID,p.DishName,p.UnitName as Unit,d.SalePrice as Price,p.DishNumber as Amount,'' as GroupName,'0' as IsGroupDefault, ";
                                str += " '0' as IsMustSelect,'0' as GroupAmount,p.DisplayID as Sort, case IFNULL(p.Memo,'') when '' then '0' else p.Memo end as SelectNum from BasePackageDish as p join BaseDish as d on p.DishID = d.UID ";
                                // Lists the set meal's members whose BaseDish row is enabled,
                                // ordered by DisplayID. Price comes from the member's own
                                // BaseDish.SalePrice, and SelectNum is the package row's Memo, or
                                // '0' when Memo is null or empty. The group fields are fixed
                                // placeholder values.
                                str += "  where p.PackageID='" + dishID + "' and d.IsEnable='1' order by Sort asc ";
                                DataTable dt3 = DataManager.Instance.ExecuteQueryReturnTable(str);
                                dt3.Columns.Add(new DataColumn("ReplaceDish", System.Type.GetType("System.String")));
                                foreach (DataRow rw3 in dt3.Rows)
                                {
                                    rw3["ReplaceDish"] = "";
                                    // This holds the member's DishID, not the package row's UID.
                                    // The replacement query below matches it against
                                    // PackageDishID.
                                    string setMealDishID = rw3["DishID"].ToString();
                                    //获取该组合菜品下的可替换菜
                                    str = " select r.UID as SetMealDishID,ReplaceDishID as DishID,d.DishName,r.Memo as Price,r.UnitName,r.DishNumber as Amount,'-1' as Sort ";
                                    str += " from BasePackageReplaceDish as r join BaseDish as d on r.ReplaceDishID=d.UID ";
                                    // Replacement rows take their Price from r.Memo and always get
                                    // Sort '-1'. Each member row carries its replacements as a
                                    // JSON string in ReplaceDish.
                                    str += " where r.PackageID='" + dishID + "' and r.PackageDishID='" + setMealDishID + "' ";
                                    DataTable dt4 = DataManager.Instance.ExecuteQueryReturnTable(str);
                                    rw3["ReplaceDish"] = SqlLiteHelper.DateTableToJson(dt4);
                                }
                                rw2["SetMealDishes"] = SqlLiteHelper.DateTableToJson(dt3);
                            }
                        }
                        rw["Dishes"] = SqlLiteHelper.DateTableToJson(dvDishLst);
                    }
                    // The result nests JSON strings three levels deep: each type row holds Dishes,
                    // each dish holds DishTags, DishKouWeis and SetMealDishes, and each set-meal
                    // member holds ReplaceDish.
                    return JsonTool.Serialize(new ResultDate() { ResultType = "1", Message = "", TableList = SqlLiteHelper.DateTableToJson(dt) });
                }
            }
            catch (Exception ex)
            {
                return JsonTool.Serialize(new ResultDate() { ResultType = "0", Message = "请求数据错误", TableList = ""});
            }
        }
        /// <summary>
        /// 获取桌台状态
        /// </summary>
        /// <returns></returns>
        public string GetTablesState()
        {
            
            try
            {
                lock (DataManager.GetLockedDataObject())
                {
                    // Status is '1' when a table has an OrderZhuoTai row and '0' otherwise, and
                    // BillID carries that row's OrderID or ''. Because of the left join with no
                    // IsEnable filter, disabled tables are included, and a table with several
                    // OrderZhuoTai rows appears once per row.
                    string str = " select z.UID as TableID, case IFNULL(oz.OrderID,'') when '' then '0' else '1' end as Status, IFNULL(oz.OrderID,'') as BillID,z.ZTName ";
                    str += " from BaseZhuoTai as z left join OrderZhuoTai as oz on z.UID= oz.ZhuoTaiID ";
                    DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(str);
                    return JsonTool.Serialize(new ResultDate() { ResultType = "1", Message = "", TableList = SqlLiteHelper.DateTableToJson(dt) });
                }
            }
            catch (Exception ex)
            {
                return JsonTool.Serialize(new ResultDate() { ResultType = "0", Message = "请求数据错误", TableList = ""});
            }
        }
        /// <summary>
        /// 下单
        /// </summary>
        /// <param name="jsonStr"></param>
        /// <returns></returns>
        public string Order(string jsonStr)
        {
            // An empty payload is rejected before the lock is taken.
            if (string.IsNullOrEmpty(jsonStr))
            {
                return JsonTool.Serialize(new ResultDate() { ResultType = "0", Message = "参数不能为空", TableList = "" });
            }
            // The lock covers everything from the bill existence check to the batch insert and the
            // follow-up total update, so another call holding the same lock cannot act on this
            // bill in between.
            lock (DataManager.GetLockedDataObject())
            {
                //解析json数据
                Guid g = Guid.NewGuid();
                // OrderId is "MK" followed by a 16-digit timestamp down to hundredths of a second
                // and the first four digits of the absolute hash of a fresh GUID; for example, a
                // hash of -123456789 contributes "1234".
                string OrderId = "MK" + string.Format("{0:yyyyMMddHHmmssff}", DateTime.Now) + Math.Abs(g.GetHashCode()).ToString().Substring(0, 4);
                string RestBillID = Guid.NewGuid().ToString("N");
                // For a new bill, RestBillID becomes the OrderInfo UID and ZDId the OrderZhuoTai
                // UID. When dishes are added to an existing bill, both are replaced by the
                // caller's bill and its stored table row.
                string ZDId = Guid.NewGuid().ToString("N");
                string UserId = "";
                decimal JinE = 0;
                string TmlcId = "";
                string DishIDs = "";
                // DishIDs and DishDDIDS collect the new OrderZhuoTaiDish and
                // OrderPackageDishDetail UIDs, each followed by a comma, for the sending step
                // after the insert.
                string DishDDIDS = "";
                try
                {
                    // Dishes inside the order is itself a JSON string and is deserialised a second
                    // time on the next line; a malformed or missing list ends in the outer catch.
                    MikeOrder mikeOrder = JsonTool.Deserialize<MikeOrder>(jsonStr);
                    //解析菜品json
                    List<MikeBillDish> DishList = JsonTool.Deserialize<List<MikeBillDish>>(mikeOrder.Dishes);
                    UserId = UserManager.CurrentUserID;
                    string OrderZhuoTaiStr = "";
                    string OrderInfoStr = "";
                    string OrderZhuoTaiDishStr = "";
                    // All inserts are collected here and none is executed until ExecuteBatch; an
                    // early return anywhere in the loop therefore writes nothing, not even dishes
                    // that were already accepted.
                    List<string> sqlStrList = new List<string>();
                    //检查该账单是否存在
                    string str = "select * from OrderInfo where UID='" + SqlText(mikeOrder.BillID) + "' ";
                    DataTable dtCheck = DataManager.Instance.ExecuteQueryReturnTable(str);
                    // Only IsOpen "1" opens a new bill; any other value, including null, is
                    // handled as adding dishes to an existing bill.
                    if (mikeOrder.IsOpen == "1")
                    {
                        // Resubmitting an open request for a bill that already exists returns
                        // ResultType "1" with the caller's BillID and writes nothing, so a client
                        // retry is reported as success.
                        if (dtCheck.Rows.Count != 0)
                        {
                            //账单已经存在，无法重复开台
                            OrderResultDate orderResult2 = new OrderResultDate();
                            orderResult2.ResultType = "1";
                            orderResult2.Message = "该账单已经提交过了，无需重复提交";
                            orderResult2.RestBillID = mikeOrder.BillID;
                            orderResult2.FailDish = "";
                            Log.WriteLog("MIkeInterface Order():\r\n该账单已经提交过了，无需重复提交");
                            return JsonTool.Serialize(orderResult2);
                        }
                        else
                        {
                            //开台
                            str = "select TMLCID from BaseZhuoTai where UID='" + SqlText(mikeOrder.TableID) + "'";
                            // Rows[0] throws when TableID matches no BaseZhuoTai row, and the
                            // outer catch then returns the generic order error.
                            TmlcId = DataManager.Instance.ExecuteQueryReturnTable(str).Rows[0]["TMLCID"].ToString();
                            //获取桌台名称
                            str = "select ZTName from BaseZhuoTai where UID='" + SqlText(mikeOrder.TableID) + "'";
                            string BaseZTName = DataManager.Instance.ExecuteQueryReturnTable(str).Rows[0]["ZTName"].ToString();
                            //is_open为1时新建台单
                            OrderZhuoTaiStr = " INSERT INTO OrderZhuoTai (UID,StoreID,OrderID,ZhuoTaiID,ZhuoTaiName,ZTPeopleNum,ZhuoTaiDishOrder,Memo,AddUser,AddTime,UpdateUser,UpdateTime,BAK1,BAK2) ";
                            OrderZhuoTaiStr += " VALUES('" + ZDId + "','" + UserManager.CurrentStoreID + "','" + RestBillID + "','" + SqlText(mikeOrder.TableID) + "','" + BaseZTName + "', ";
                            OrderZhuoTaiStr += " '" + SqlText(mikeOrder.Person) + "','1','" + SqlText(mikeOrder.Comment) + "','" + UserManager.CurrentUserName + "','" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "','" + UserId + "','" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "','','') ";
                            sqlStrList.Add(OrderZhuoTaiStr);
                        }
                    }
                    else
                    {
                        //账单存在，说明开台成功
                        if (dtCheck.Rows.Count == 0)
                        {
                            // Adding dishes requires that OrderInfo already holds the bill;
                            // otherwise the call fails with ResultType "0" and nothing is written.
                            OrderResultDate orderResult2 = new OrderResultDate();
                            orderResult2.ResultType = "0";
                            orderResult2.Message = "还没有开台，无法加菜";
                            orderResult2.RestBillID = mikeOrder.BillID;
                            orderResult2.FailDish = "";
                            Log.WriteLog("MIkeInterface Order():\r\n还没有开台，无法加菜");
                            return JsonTool.Serialize(orderResult2);
                        }
                        //is_open为0时是追单
                        RestBillID = mikeOrder.BillID;
                        ZDId = "";
                        string strOrderZhuoTai = " select UID from OrderZhuoTai where OrderID='" + SqlText(mikeOrder.BillID) + "' ";
                        // The first OrderZhuoTai row of the bill supplies ZDId for the new dish
                        // rows; Rows[0] throws into the outer catch if the bill has no table row.
                        ZDId = DataManager.Instance.ExecuteQueryReturnTable(strOrderZhuoTai).Rows[0]["UID"].ToString();
                    }
                    // Counts the accepted dishes of this request, 1, 2, 3 and so on, and is
                    // written to both BatchID and DishDisplayOrder of each dish row.
                    int DishDisplayOrder = 0;
                    //检查沽清
                    string mTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                    str = " select * from OrderGuQing where ('" + mTime + "' between GQStartTime and GQEndTime) ";
                    // This is the same current-window OrderGuQing query as in GetDishes; here it
                    // decides which lines are refused.
                    DataTable dtGuQing = DataManager.Instance.ExecuteQueryReturnTable(str);
                    //拒绝沽清菜的下单
                    List<MikeFailOrderDish> failDish = new List<MikeFailOrderDish>();
                    foreach (MikeBillDish billdish in DishList )
                    {
                        JinE = 0;
                        bool isGuQing = false;
                        // With DishNumber 0 the line is refused outright. With DishNumber 2 and
                        // Amount "3", 2 < 3 refuses it, and the message gives the remaining 2 plus
                        // the unit; Amount "2" is accepted. Each matching OrderGuQing row can add
                        // its own entry, and nothing here lowers DishNumber.
                        foreach (DataRow rwGuQing in dtGuQing.Rows)
                        {
                            string guQingDishID = rwGuQing["DishID"].ToString();//沽清菜品ID
                            string payDishID = billdish.BillDishID;//本次下单菜品ID
                            decimal guQingNum = Convert.ToDecimal(rwGuQing["DishNumber"].ToString());//沽清菜品数量
                            if (billdish.DishID.Equals(guQingDishID))
                            {
                                if (guQingNum == 0)
                                {
                                    isGuQing = true;
                                    MikeFailOrderDish mikeFailOrderDish = new MikeFailOrderDish();
                                    mikeFailOrderDish.DishID = guQingDishID;
                                    mikeFailOrderDish.BillDishID = payDishID;
                                    mikeFailOrderDish.ErrorMessage = "菜品已沽清";
                                    failDish.Add(mikeFailOrderDish);
                                }
                                else if (guQingNum < Convert.ToDecimal(billdish.Amount))
                                {
                                    isGuQing = true;
                                    MikeFailOrderDish mikeFailOrderDish = new MikeFailOrderDish();
                                    mikeFailOrderDish.DishID = guQingDishID;
                                    mikeFailOrderDish.BillDishID = payDishID;
                                    mikeFailOrderDish.ErrorMessage = "下单数量大于沽清数量，目前还剩" + guQingNum.ToString() + billdish.Unit;
                                    failDish.Add(mikeFailOrderDish);
                                }
                            }
                        }
                        if (isGuQing == false)
                        {
                            //生成菜品主键
                            string tempUID = Guid.NewGuid().ToString("N");
                            DishIDs += tempUID + ",";
                            DishDisplayOrder++;
                            string HasSetMeal = "0";
                            // HasSetMeal becomes "1" whenever SetMealDish deserialises to a
                            // non-null list, even an empty one.
                            List<MikeOrderSetMealDish> setMealDish = JsonTool.Deserialize<List<MikeOrderSetMealDish>>(billdish.SetMealDish);
                            if (!object.Equals(setMealDish, null))
                            {
                                HasSetMeal = "1";
                            }
                            List<MikeDishZuoFa> zuoFaLst = JsonTool.Deserialize<List<MikeDishZuoFa>>(billdish.ZuoFaList);
                            List<MikeDishKouWei> kouWeiLst = JsonTool.Deserialize<List<MikeDishKouWei>>(billdish.KouWeiList);
                            string ZuoFaIDs = "";
                            string ZuoFaNames = "";
                            if (!object.Equals(zuoFaLst, null))
                            {
                                // Names and IDs are joined with commas and no trailing comma, for
                                // example "a,b"; this differs from the package member joins
                                // further down, which leave "a,b,".
                                foreach (MikeDishZuoFa zuoFa in zuoFaLst)
                                {
                                    if (ZuoFaIDs.Equals(""))
                                    {
                                        ZuoFaIDs += zuoFa.ZuoFaID;
                                        ZuoFaNames += zuoFa.Name;
                                    }
                                    else
                                    {
                                        ZuoFaIDs += "," + zuoFa.ZuoFaID;
                                        ZuoFaNames += "," + zuoFa.Name;
                                    }
                                }
                            }
                            string KouWeiIDs = "";
                            string KouWeiNames = "";
                            if (!object.Equals(kouWeiLst, null))
                            {
                                foreach (MikeDishKouWei kouWei in kouWeiLst)
                                {
                                    if (KouWeiIDs.Equals(""))
                                    {
                                        KouWeiIDs += kouWei.KouWeiID;
                                        KouWeiNames += kouWei.Name;
                                    }
                                    else
                                    {
                                        KouWeiIDs += "," + kouWei.KouWeiID;
                                        KouWeiNames += "," + kouWei.Name;
                                    }
                                }
                            }
                            string DishTypeID = "";
                            string UnitId = "";
                            string DishTypeName = "";
                            string dishLookupSql = "";
                            //通过菜品ID获取菜品类型ID
                            try
                            {
                                dishLookupSql = "select TypeID from BaseDish where UID='" + SqlText(billdish.DishID) + "'";
                                // An unknown DishID makes Rows[0] throw and ends the whole request
                                // with "菜品ID不存在"; because nothing has been executed yet, earlier
                                // accepted dishes are not saved either.
                                DishTypeID = DataManager.Instance.ExecuteQueryReturnTable(dishLookupSql).Rows[0]["TypeID"].ToString();
                                dishLookupSql = "select TypeName from BaseDishType where UID=(select TypeID from BaseDish where UID='" + SqlText(billdish.DishID) + "')";
                                DishTypeName = DataManager.Instance.ExecuteQueryReturnTable(dishLookupSql).Rows[0]["TypeName"].ToString();
                            }
                            catch (Exception ex)
                            {
                                OrderResultDate orderResult2 = new OrderResultDate();
                                orderResult2.ResultType = "0";
                                orderResult2.Message = "菜品ID不存在";
                                orderResult2.RestBillID = RestBillID;
                                orderResult2.FailDish = "";
                                Log.WriteLog("MIkeInterface Order():\r\n菜品ID不存在");
                                return JsonTool.Serialize(orderResult2);
                            }
                            try
                            {
                                dishLookupSql = "select UID from SysUnit where UnitName='" + SqlText(billdish.Unit) + "'";
                                // The unit is resolved by name in SysUnit, not by ID, and a name
                                // with no match aborts the whole request in the same way.
                                UnitId = DataManager.Instance.ExecuteQueryReturnTable(dishLookupSql).Rows[0]["UID"].ToString();
                            }
                            catch (Exception ex)
                            {
                                OrderResultDate orderResult2 = new OrderResultDate();
                                orderResult2.ResultType = "0";
                                orderResult2.Message = "菜品单位不存在";
                                orderResult2.RestBillID = RestBillID;
                                orderResult2.FailDish = "";
                                Log.WriteLog("MIkeInterface Order():\r\n菜品单位不存在" + billdish.Unit);
                                return JsonTool.Serialize(orderResult2);
                            }
                            // Line amount is Price × Amount + ZuoFaJiaJia, with the surcharge
                            // added once per line: Price "12.5", Amount "2" and ZuoFaJiaJia "3"
                            // give 28. Convert.ToDecimal turns a null string into 0.
                            JinE = Convert.ToDecimal(billdish.Price) * Convert.ToDecimal(billdish.Amount) + Convert.ToDecimal(billdish.ZuoFaJiaJia);
                            // DishStatusID is written as 1, the status the total update after the
                            // batch sums. DishVIPPrice and DishWebPrice both take Price,
                            // DishPaidMoney takes the line amount, and SongDanTime is set at
                            // insert time.
                            OrderZhuoTaiDishStr = " INSERT INTO OrderZhuoTaiDish (UID,StoreID,OrderID,OrderZhuoTaiID,DishID,DishName,DishTypeID,DishTypeName,UnitID,UnitName,DishNum,DishPrice,DishZuoFaMoney,DishTotalMoney,DishStatusDesc,DishStatusID,IsPackage,BatchID,DishDisplayOrder,ZuoFaIDs,ZuoFaNames,KouWeiIDS,KouWeiNames,DishVIPPrice,DishWebPrice,DishPaidMoney,DishNumOK,SongDanTime,SongDanUserName,AddUser,AddTime,UpdateUser,UpdateTime) ";
                            OrderZhuoTaiDishStr += " VALUES ('" + tempUID + "','" + UserManager.CurrentStoreID + "','" + RestBillID + "','" + ZDId + "','" + SqlText(billdish.DishID) + "','" + SqlText(billdish.Name) + "','" + DishTypeID + "', ";
                            OrderZhuoTaiDishStr += " '" + DishTypeName + "', '" + UnitId + "','" + SqlText(billdish.Unit) + "','" + SqlText(billdish.Amount) + "'," + Convert.ToDecimal(billdish.Price).ToString() + "," + Convert.ToDecimal(billdish.ZuoFaJiaJia).ToString() + ", ";
                            OrderZhuoTaiDishStr += " " + JinE.ToString() + ", '' ,1,'" + HasSetMeal + "','" + DishDisplayOrder.ToString() + "','" + DishDisplayOrder.ToString() + "', ";
                            OrderZhuoTaiDishStr += " '" + SqlText(ZuoFaIDs) + "','" + SqlText(ZuoFaNames) + "','" + SqlText(KouWeiIDs) + "','" + SqlText(KouWeiNames) + "'," + Convert.ToDecimal(billdish.Price).ToString() + "," + Convert.ToDecimal(billdish.Price).ToString() + "," + JinE.ToString() + ",1,'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "','" + UserManager.CurrentUserName + "','" + UserId + "','" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "','" + UserId + "','" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "') ";
                            sqlStrList.Add(OrderZhuoTaiDishStr);
                            //如果该菜是组合菜
                            int PkgOrder = 0;
                            if (!object.Equals(setMealDish, null))
                            {
                                foreach (MikeOrderSetMealDish na in setMealDish)
                                {
                                    PkgOrder++;
                                    // Members are given the parent line's ZuoFaList and
                                    // KouWeiList, parsed again for each member, and their joins
                                    // leave a trailing comma.
                                    List<MikeDishZuoFa> pkgZuoFaLst = JsonTool.Deserialize<List<MikeDishZuoFa>>(billdish.ZuoFaList);
                                    List<MikeDishKouWei> pkgKouWeiLst = JsonTool.Deserialize<List<MikeDishKouWei>>(billdish.KouWeiList);
                                    string PkgZuoFaIDs = "";
                                    string PkgZuoFaNames = "";
                                    if (!object.Equals(pkgZuoFaLst, null))
                                    {
                                        foreach (MikeDishZuoFa pkgZuoFa in pkgZuoFaLst)
                                        {
                                            PkgZuoFaIDs += pkgZuoFa.ZuoFaID + ",";
                                            PkgZuoFaNames += pkgZuoFa.Name + ",";
                                        }
                                    }
                                    string PkgKouWeiIDs = "";
                                    string PkgKouWeiNames = "";
                                    if (!object.Equals(pkgKouWeiLst, null))
                                    {
                                        foreach (MikeDishKouWei pkgKouWei in pkgKouWeiLst)
                                        {
                                            PkgKouWeiIDs += pkgKouWei.KouWeiID + ",";
                                            PkgKouWeiNames += pkgKouWei.Name + ",";
                                        }
                                    }
                                    dishLookupSql = "select TypeID from BaseDish where UID='" + SqlText(na.DishID) + "'";
                                    // These lookups have no try of their own; an unknown member
                                    // dish or unit throws to the outer catch, which returns the
                                    // generic error and saves nothing.
                                    string pkgDishTypeID = DataManager.Instance.ExecuteQueryReturnTable(dishLookupSql).Rows[0]["TypeID"].ToString();
                                    dishLookupSql = "select TypeName from BaseDishType where UID=(select TypeID from BaseDish where UID='" + SqlText(na.DishID) + "')";
                                    string pkgDishTypeName = DataManager.Instance.ExecuteQueryReturnTable(dishLookupSql).Rows[0]["TypeName"].ToString();
                                    dishLookupSql = "select UID from SysUnit where UnitName='" + SqlText(na.Unit) + "'";
                                    string pkgDishUnitID = DataManager.Instance.ExecuteQueryReturnTable(dishLookupSql).Rows[0]["UID"].ToString();
                                    string pkgUID = Guid.NewGuid().ToString("N");
                                    DishDDIDS += pkgUID + ",";
                                    string pkgDishInsertSql = " INSERT INTO OrderPackageDishDetail (UID,StoreID,OrderID,OrderZhuoTaiDishID,PackageID,OrderZhuoTaiID,DishID,DishName,DishTypeID,DishTypeName,UnitID,UnitName,DishNum,DishPrice,DishTotalMoney,DishStatusDesc,DishStatusID,DishDisplayOrder,ZuoFaIDs,ZuoFaNames,KouWeiIDS,KouWeiNames,SongDanTime,SongDanUserName,AddUser,AddTime,UpdateUser,UpdateTime) ";
                                    // The member row points to the parent line through
                                    // OrderZhuoTaiDishID = tempUID and stores the parent's DishID
                                    // as PackageID.
                                    pkgDishInsertSql += " VALUES ('" + pkgUID + "','" + UserManager.CurrentStoreID + "','" + RestBillID + "','" + tempUID + "','" + SqlText(billdish.DishID) + "','" + ZDId + "','" + SqlText(na.DishID) + "','" + SqlText(na.Name) + "','" + pkgDishTypeID + "', ";
                                    pkgDishInsertSql += " '" + pkgDishTypeName + "', '" + pkgDishUnitID + "','" + SqlText(na.Unit) + "','" + SqlText(na.Amount) + "','" + SqlText(na.Price) + "', ";
                                    // Member total is Price × Amount, for example 8 × 2 = 16,
                                    // written as quoted text; member amounts are not added to the
                                    // parent line's amount.
                                    pkgDishInsertSql += " '" + (Convert.ToDecimal(na.Price) * Convert.ToDecimal(na.Amount)) + "', '' ,1,'" + PkgOrder + "', ";
                                    pkgDishInsertSql += " '" + SqlText(PkgZuoFaIDs) + "','" + SqlText(PkgZuoFaNames) + "','" + SqlText(PkgKouWeiIDs) + "','" + SqlText(PkgKouWeiNames) + "','" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "','" + UserManager.CurrentUserName + "','" + UserId + "','" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "','" + UserId + "','" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "') ";
                                    sqlStrList.Add(pkgDishInsertSql);
                                }
                            }
                        }
                    }
                    if (mikeOrder.IsOpen == "1")
                    {
                        // OrderInfo is inserted only for a new bill, after the table and dish rows
                        // in the same list. Its money fields start from JinE, which holds only the
                        // last dish handled in the loop; the updates after the batch replace them
                        // with totals over the dish rows.
                        OrderInfoStr = " INSERT INTO OrderInfo (UID,StoreID,OrderCode,TMLCID,TotalPeopleNum,OrderStatus,Memo,JieSuanUserID,JieSuanUserName,AddUser,AddTime,UpdateUser,UpdateTime,OrderYuanShiMoney,OrderShiJiMoney) ";
                        OrderInfoStr += " VALUES ('" + RestBillID + "','" + UserManager.CurrentStoreID + "','" + OrderId + "','" + TmlcId + "', ";
                        OrderInfoStr += " '1','0','" + SqlText(mikeOrder.Comment) + "','','', ";
                        OrderInfoStr += " 'FromMiKe','" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "','FromMiKe','" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'," + JinE.ToString() + "," + JinE.ToString() + ") ";
                        sqlStrList.Add(OrderInfoStr);
                    }
                    // The list can be empty only when adding dishes and every line was refused or
                    // none was sent, because opening a bill always adds the table and OrderInfo
                    // rows.
                    if (sqlStrList.Count > 0)
                    {
                        if (DataManager.Instance.ExecuteBatch(sqlStrList))
                        {
                            //下单后生成账单
                            sqlStrList = new List<string>();
                            // OrderYuanShiMoney and OrderZheKouMoney become sums over the bill's
                            // DishStatusID 1 dish rows, or 0 when there are none; this covers
                            // dishes from earlier requests as well.
                            str = " UPDATE OrderInfo SET OrderYuanShiMoney=IFNULL((SELECT SUM(DishTotalMoney) FROM OrderZhuoTaiDish WHERE OrderZhuoTaiDish.OrderID=OrderInfo.UID AND DishStatusID = 1),0),  OrderZheKouMoney=IFNULL((SELECT SUM(DishZheKouMoney) FROM OrderZhuoTaiDish WHERE OrderZhuoTaiDish.OrderID=OrderInfo.UID AND DishStatusID = 1),0)  WHERE UID='" + RestBillID + "' ";
                            sqlStrList.Add(str);
                            // This update must follow the previous one because it reads the new
                            // OrderYuanShiMoney. Totals of 28 and 10 with YouMian 5 and the other
                            // deductions 0 give 38 and then 33. The batch result is not checked.
                            str = " UPDATE OrderInfo SET OrderShiJiMoney=OrderYuanShiMoney-OrderZheKouMoney-OrderYouMianMoney-OrderMoLingMoney-OrderMemberMoney WHERE UID='" + RestBillID + "' ";
                            sqlStrList.Add(str);
                            DataManager.Instance.ExecuteBatch(sqlStrList);
                            //下单成功，开始送单
                            List<Dictionary<string, object>> orderDishList = QianTai.GetOrderZhuoTaiDishList(DishIDs.Split(','));
                            List<Dictionary<string, object>> orderPkgDishList = QianTai.GetOrderPackageDishList(DishDDIDS.Split(','));
                            //更新送单
                            QianTai.SongDanAndPrint(RestBillID, ZDId, orderDishList, orderPkgDishList, UserId, UserManager.CurrentUserName);
                            // In add-dish mode, OrderCode holds an OrderId generated in this call
                            // that is never written to OrderInfo.
                            return JsonTool.Serialize(new OrderResultDate()
                            { ResultType = "1", Message = "", RestBillID = RestBillID, OrderCode = OrderId, FailDish=JsonTool.Serialize(failDish) });
                        }
                        else
                        {
                            OrderResultDate orderResult2 = new OrderResultDate();
                            orderResult2.ResultType = "0";
                            orderResult2.Message = "下单失败,稍后重试";
                            orderResult2.RestBillID = RestBillID;
                            orderResult2.OrderCode = "";
                            orderResult2.FailDish = "";
                            Log.WriteLog("MIkeInterface Order():\r\n下单失败,sql异常稍后重试");
                            return JsonTool.Serialize(orderResult2);
                        }
                    }
                    else
                    {
                        // When every line was refused, the reply is ResultType "1" with the
                        // refusals in FailDish; an empty dish list gets ResultType "0".
                        if(failDish.Count > 0)
                        {
                            return JsonTool.Serialize(new OrderResultDate()
                            { ResultType = "1", Message = "", RestBillID = RestBillID, OrderCode = OrderId, FailDish = JsonTool.Serialize(failDish) });
                        }
                        else
                        {
                            OrderResultDate orderResult2 = new OrderResultDate();
                            orderResult2.ResultType = "0";
                            orderResult2.Message = "下单失败,缺少菜品";
                            orderResult2.RestBillID = RestBillID;
                            orderResult2.OrderCode = "";
                            orderResult2.FailDish = "";
                            Log.WriteLog("MIkeInterface Order():\r\n下单失败,缺少菜品");
                            return JsonTool.Serialize(orderResult2);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logs the full exception text; RestBillID may be a newly generated ID that
                    // was never stored.
                    OrderResultDate orderResult2 = new OrderResultDate();
                    orderResult2.ResultType = "0";
                    orderResult2.Message = "下单时，出现错误";
                    orderResult2.RestBillID = RestBillID;
                    orderResult2.OrderCode = "";
                    orderResult2.FailDish = "";
                    Log.WriteLog("MIkeInterface Order():\r\n" + ex.ToString());
                    return JsonTool.Serialize(orderResult2);
                }
            }
        }
        /// <summary>
        /// 请求账单详情
        /// </summary>
        /// <param name="BillID"></param>
        /// <returns></returns>
        public string GetBill(string BillID)
        {
            try
            {
                lock (DataManager.GetLockedDataObject())
                {
                    if (string.IsNullOrEmpty(BillID))
                    {
                        return JsonTool.Serialize(new ResultDate() { ResultType = "0", Message = "参数不能为空", TableList = "" });
                    }
                    //先从未结账单中检索，如果不存在，就从历史单中查
                    string str = " select z.ZhuoTaiID as TableID, o.OrderYuanShiMoney as TotalMoney,o.OrderYuanShiMoney-o.OrderShiJiMoney as DiscountMoney, ";
                    str += " o.OrderShiJiMoney as RealMoney,o.OrderStatus as BillState,o.Memo as Comment ";
                    str += " from OrderInfo as o join OrderZhuoTai as z on o.UID=z.OrderID ";
                    str += " where o.UID='" + SqlText(BillID) + "' ";
                    DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(str);
                    dt.Columns.Add(new DataColumn("BillDishes", System.Type.GetType("System.String")));
                    // When no open bill matches, the same shape is read from HisOrderInfo and
                    // HisOrderZhuoTai, and dish details then come from the His* dish tables.
                    if (dt.Rows.Count == 0)
                    {
                        //已结账单
                        str = " select z.ZhuoTaiID as TableID, o.OrderYuanShiMoney as TotalMoney,o.OrderYuanShiMoney-o.OrderShiJiMoney as DiscountMoney, ";
                        str += " o.OrderShiJiMoney as RealMoney,o.OrderStatus as BillState,o.Memo as Comment ";
                        str += " from HisOrderInfo as o join HisOrderZhuoTai as z on o.UID=z.OrderID ";
                        str += " where o.UID='" + SqlText(BillID) + "' ";
                        DataTable hisDT = DataManager.Instance.ExecuteQueryReturnTable(str);
                        hisDT.Columns.Add(new DataColumn("BillDishes", System.Type.GetType("System.String")));
                        if (hisDT.Rows.Count == 0)
                        {
                            //结账单也找不到
                            return JsonTool.Serialize(new ResultDate() { ResultType = "0", Message = "找不到该账单,请尝试在报表中查找该账单", TableList = "" });
                        }
                        str = " select UID as BillDishID,DishID as DishID, DishName ,UnitName as Unit,DishPrice as Price,DishNum as Amount,DishZengSongNum,DishTuiCaiNum,DishTotalMoney,'' as Comment, ";
                        str += " IsPackage as IsSetMeal,ZuoFaIDs,ZuoFaNames,KouWeiIDs,KouWeiNames,DishZuoFaMoney as DishZuoFaMoney ";
                        str += " from HisOrderZhuoTaiDish where OrderID='" + SqlText(BillID) + "' ";
                        DataTable hisDishDT = DataManager.Instance.ExecuteQueryReturnTable(str);
                        hisDishDT.Columns.Add(new DataColumn("SetMealDishes", System.Type.GetType("System.String")));
                        foreach (DataRow hisDishDR in hisDishDT.Rows)
                        {
                            hisDishDR["SetMealDishes"]="";
                            // Boolean.Parse accepts only true/false text; any other value in
                            // IsSetMeal throws and the request falls into the catch.
                            if (Boolean.Parse(hisDishDR["IsSetMeal"].ToString()))
                            {
                                str = " select UID as BillDishID,DishID as DishID, DishName ,UnitName as Unit,DishPrice as Price,DishNum as Amount,DishZengSongNum,DishTuiCaiNum,'' as Comment, ";
                                str += " ZuoFaIDs,ZuoFaNames,KouWeiIDs,KouWeiNames as DishZuoFaMoney ";
                                // Members are matched to their parent by the dish row's UID, which
                                // was read back as BillDishID.
                                str += " from HisOrderPackageDishDetail where OrderID='" + SqlText(BillID) + "' and OrderZhuoTaiDishID ='" + hisDishDR["BillDishID"]?.ToString() + "' ";
                                DataTable hisPkgDishDT = DataManager.Instance.ExecuteQueryReturnTable(str);
                                hisDishDR["SetMealDishes"] = SqlLiteHelper.DateTableToJson(hisPkgDishDT);
                            }
                        }
                        // The dish list is attached to the first bill row only.
                        hisDT.Rows[0]["BillDishes"] = SqlLiteHelper.DateTableToJson(hisDishDT);
                        return JsonTool.Serialize(new ResultDate() { ResultType = "1", Message = "", TableList = SqlLiteHelper.DateTableToJson(hisDT)});
                    }
                    str = " select UID as BillDishID,DishID as DishID, DishName ,UnitName as Unit,DishPrice as Price,DishNum as Amount,DishZengSongNum,DishTuiCaiNum,DishTotalMoney,'' as Comment, ";
                    str += " IsPackage as IsSetMeal,ZuoFaIDs,ZuoFaNames,KouWeiIDs,KouWeiNames,DishZuoFaMoney as DishZuoFaMoney ";
                    str += " from OrderZhuoTaiDish where OrderID='" + SqlText(BillID) + "' ";
                    DataTable dishDT = DataManager.Instance.ExecuteQueryReturnTable(str);
                    dishDT.Columns.Add(new DataColumn("SetMealDishes", System.Type.GetType("System.String")));
                    foreach (DataRow dishDR in dishDT.Rows)
                    {
                        dishDR["SetMealDishes"] = "";
                        // Same parse as on the history path; a set-meal row gets its
                        // OrderPackageDishDetail members as a JSON string, and other rows keep "".
                        if (Boolean.Parse(dishDR["IsSetMeal"].ToString()))
                        {
                            str = " select UID as BillDishID,DishID as DishID, DishName ,UnitName as Unit,DishPrice as Price,DishNum as Amount,DishZengSongNum,DishTuiCaiNum,'' as Comment, ";
                            str += " ZuoFaIDs,ZuoFaNames,KouWeiIDs,KouWeiNames as DishZuoFaMoney ";
                            str += " from OrderPackageDishDetail where OrderID='" + SqlText(BillID) + "' and OrderZhuoTaiDishID ='" + dishDR["BillDishID"]?.ToString() + "' ";
                            DataTable pkgDishDT = DataManager.Instance.ExecuteQueryReturnTable(str);
                            dishDR["SetMealDishes"] = SqlLiteHelper.DateTableToJson(pkgDishDT);
                        }
                    }
                    // The open-bill reply has the same nested shape as the history reply, with
                    // dishes attached to the first row.
                    dt.Rows[0]["BillDishes"] = SqlLiteHelper.DateTableToJson(dishDT);
                    return JsonTool.Serialize(new ResultDate() { ResultType = "1", Message = "", TableList = SqlLiteHelper.DateTableToJson(dt) });
                }
            }
            catch (Exception ex)
            {
                ResultDate rd2 = new ResultDate();
                rd2.ResultType = "0";
                rd2.Message = "请求数据错误";
                rd2.TableList = "";
                Log.WriteLog("MIkeInterface GetBill():\r\n下单失败,稍后重试" + ex.ToString());
                return JsonTool.Serialize(rd2);
            }
        }
        /// <summary>
        /// 账单支付及结账
        /// </summary>
        /// <param name="jsonStr"></param>
        /// <returns></returns>
        public string PayBill(string jsonStr)
        {
            try
            {
                lock (DataManager.GetLockedDataObject())
                {
                    // The whole payment runs under the shared lock, so the already-paid check and
                    // the settlement insert are not interleaved with another locked call.
                    MikePayBill payBill = JsonTool.Deserialize<MikePayBill>(jsonStr);
                    string JieSuanID = Guid.NewGuid().ToString("N");
                    // DiscountID is used only if a discount settlement row is written.
                    string DiscountID = Guid.NewGuid().ToString("N");
                    //开始检查账单是否存在，是否已支付
                    string str = "select * from OrderInfo where UID='" + SqlText(payBill.BillID) + "'";
                    DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(str);
                    str = "select * from OrderJieSuan where OrderID='" + SqlText(payBill.BillID) + "'";
                    DataTable jsDT = DataManager.Instance.ExecuteQueryReturnTable(str);
                    List<string> sqlList = new List<string>();
                    // Any existing OrderJieSuan row for the bill counts as already paid: the reply
                    // is ResultType "1", IsSettle "1", and nothing is written.
                    if (jsDT.Rows.Count != 0)
                    {
                        return JsonTool.Serialize(new PayBillResultDate() { ResultType = "1", Message = "无需重复支付账单", IsSettle = "1" });
                    }
                    // PayMoney + DiscountMoney must equal OrderShiJiMoney exactly: 30 + 3 matches
                    // 33, while 30 + 0 does not. An unknown bill leaves dt empty, so Rows[0]
                    // throws into the outer catch.
                    if (Convert.ToDecimal(payBill.PayMoney)+Convert.ToDecimal(payBill.DiscountMoney) != Convert.ToDecimal(dt.Rows[0]["OrderShiJiMoney"].ToString()))
                    {
                        return JsonTool.Serialize(new PayBillResultDate() { ResultType = "0", Message = "支付金额必须跟账单金额相同", IsSettle = "0" });
                    }
                    //检查付款方式：米客支付
                    string JZType = "";
                    try
                    {
                        str = "select CWKMName from BaseCaiWuKeMu where UID='" + SqlText(payBill.PaymentDetail) + "'";
                        // PaymentDetail must be the UID of a BaseCaiWuKeMu row named 米客支付; a
                        // missing row makes Rows[0] throw, which the inner catch reports as a
                        // missing payment method.
                        JZType = DataManager.Instance.ExecuteQueryReturnTable(str).Rows[0]["CWKMName"].ToString();
                        if(!JZType.Equals("米客支付"))
                        {
                            return JsonTool.Serialize(new PayBillResultDate() { ResultType = "0", Message = "该付款方式不是米客支付", IsSettle = "0" });
                        }
                    }
                    catch (Exception ex)
                    {
                        return JsonTool.Serialize(new PayBillResultDate() { ResultType = "0", Message = "付款方式【米客支付】不存在", IsSettle = "0" });
                    }
                    // The payment row records PayMoney as both ShouDaoMoney and ShiShouMoney,
                    // ZhaoLingMoney 0 and JieSuanOrder '1', and stores PaymentSN in Memo3.
                    str = " INSERT INTO OrderJieSuan (UID,StoreID,OrderID,OrderCode,CWKMID,CWKMName,ShouDaoMoney,ZhaoLingMoney,ShiShouMoney,JieSuanType,JieSuanDesc,JieSuanOrder,IsValid,Memo3,AddUser,AddTime,UpdateUser,UpdateTime) ";
                    str += "  VALUES ('" + JieSuanID + "','" + UserManager.CurrentStoreID.ToString() + "','" + SqlText(payBill.BillID) + "','" + dt.Rows[0]["OrderCode"]?.ToString() + "','" + SqlText(payBill.PaymentDetail) + "', '" + JZType + "', ";
                    str += " " + Convert.ToDecimal(payBill.PayMoney).ToString() + ",0," + Convert.ToDecimal(payBill.PayMoney).ToString() + ",'0','','1','1','" + SqlText(payBill.PaymentSN) + "', ";
                    str += " 'FromMiKe','" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "','FromMiKe','" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' ";
                    str += " ) ";
                    sqlList.Add(str);
                    //是否有优惠
                    if (!string.IsNullOrEmpty(payBill.DiscountMoney) && !payBill.DiscountMoney.Equals("0"))
                    {
                        //检查付款方式：米客优惠
                        string JZType2 = "";
                        try
                        {
                            string discountCWKMSql = "select CWKMName from BaseCaiWuKeMu where UID='" + SqlText(payBill.DiscountMoneyID) + "'";
                            // The discount account is checked the same way, by UID and the name
                            // 米客优惠. Returning here writes nothing, because the payment row is
                            // still only in sqlList.
                            JZType2 = DataManager.Instance.ExecuteQueryReturnTable(discountCWKMSql).Rows[0]["CWKMName"].ToString();
                            if (!JZType2.Equals("米客优惠"))
                            {
                                return JsonTool.Serialize(new PayBillResultDate() { ResultType = "0", Message = "该付款方式不是米客优惠", IsSettle = "0" });
                            }
                        }
                        catch (Exception ex)
                        {
                            return JsonTool.Serialize(new PayBillResultDate() { ResultType = "0", Message = "付款方式【米客优惠】不存在", IsSettle = "0" });
                        }
                        // The discount row mirrors the payment row with DiscountMoney as its
                        // amounts and the same PaymentSN.
                        str = " INSERT INTO OrderJieSuan (UID,StoreID,OrderID,OrderCode,CWKMID,CWKMName,ShouDaoMoney,ZhaoLingMoney,ShiShouMoney,JieSuanType,JieSuanDesc,JieSuanOrder,IsValid,Memo3,AddUser,AddTime,UpdateUser,UpdateTime) ";
                        str += "  VALUES ('" + DiscountID + "','" + UserManager.CurrentStoreID.ToString() + "','" + SqlText(payBill.BillID) + "','" + dt.Rows[0]["OrderCode"]?.ToString() + "','" + SqlText(payBill.DiscountMoneyID) + "', '" + JZType2 + "', ";
                        str += " " + Convert.ToDecimal(payBill.DiscountMoney).ToString() + ",0," + Convert.ToDecimal(payBill.DiscountMoney).ToString() + ",'0','','1','1','" + SqlText(payBill.PaymentSN) + "', ";
                        str += " 'FromMiKe','" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "','FromMiKe','" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' ";
                        str += " ) ";
                        sqlList.Add(str);
                    }
                    // Both settlement rows go through a single ExecuteBatch call.
                    if (DataManager.Instance.ExecuteBatch(sqlList))
                    {
                        //结账成功,判断是否需要自动结账
                        Dictionary<string, object> orderInfo = DataTool.GetOrderInfo(payBill.BillID);
                        // The bill is reloaded after the insert so CheckJieSuan sees the new
                        // settlement rows; the JieSuanCode it returns is not used here.
                        if (QianTai.CheckJieSuan(orderInfo,out string JieSuanCode))
                        {
                            // Finishing and printing happen only when the local setting runmode is
                            // "1" (default "0"); otherwise the bill stays as it is after the
                            // settlement rows are written.
                            if (Dalvedex.Common.Settings.GetLocalSetting<string>("runmode", "0").ToString().Equals("1"))
                            {
                                //解除锁定账单
                                if (QianTai.FinishOrderAndContinuation(orderInfo["UID"].ToString(), "", true))
                                {
                                    //打印账单
                                    PrintMethod print1 = new PrintMethod();
                                    // The settlement slip is generated and printed only when
                                    // GetLocalPrinter returns a printer, and generation must
                                    // precede PrintIt.
                                    BasePrinter bsPrint = print1.GetLocalPrinter();
                                    if (!object.Equals(null, bsPrint))
                                    {
                                        print1.GenerateJieZhangDan(orderInfo["UID"].ToString());
                                        print1.PrintIt();
                                    }
                                }
                            }
                        }
                        // Once the rows are written, the reply is IsSettle "1" whether or not
                        // CheckJieSuan or the finishing step succeeded.
                        return JsonTool.Serialize(new PayBillResultDate() { ResultType = "1", Message = "", IsSettle = "1" });
                    }
                    else
                    {
                        PayBillResultDate payBillResult = new PayBillResultDate();
                        payBillResult.ResultType = "0";
                        payBillResult.Message = "支付失败,稍后重试";
                        payBillResult.IsSettle = "0";
                        // The log text here differs from the reply message; both cover only a
                        // false result from ExecuteBatch.
                        Log.WriteLog("MIkeInterface PayBill():\r\n下单失败,稍后重试");
                        return JsonTool.Serialize(payBillResult);
                    }
                }
            }
            catch (Exception ex)
            {
                PayBillResultDate payBillResult = new PayBillResultDate();
                payBillResult.ResultType = "0";
                payBillResult.Message = "支付数据错误";
                payBillResult.IsSettle = "0";
                Log.WriteLog("MIkeInterface PayBill():\r\n支付数据错误" + ex.ToString());
                return JsonTool.Serialize(payBillResult);
            }
        }
        /// <summary>
        /// 请求支付方式
        /// </summary>
        /// <returns></returns>
        public string GetPayManner()
        {
            try
            {
                // Only enabled accounts with an empty CWKMTypeID and one of the two exact names
                // qualify; the left join gives Type '' when no type row matches.
                string str = " select c.UID,CWKMName,IFNULL(t.Name,'') as Type from BaseCaiWuKeMu as c left join BaseCaiWuKeMuType as t on c.CWKMTypeID=t.UID where IsEnable=1 and c.CWKMTypeID='' and (c.CWKMName='米客支付' or c.CWKMName='米客优惠') ";
                DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(str);
                // The test counts rows, not distinct names, so two rows with the same name also
                // pass.
                if (dt.Rows.Count<2) {
                    return JsonTool.Serialize(new ResultDate() { ResultType = "0", Message = "缺少付款方式，请前往【系统设置】【付款方式】维护2个【米客支付】和【米客优惠】", TableList = "" });
                }
                else if(dt.Rows.Count>=2)
                {
                    return JsonTool.Serialize(new ResultDate() { ResultType = "1", Message = "", TableList = SqlLiteHelper.DateTableToJson(dt)});

                }
                return JsonTool.Serialize(new ResultDate() { ResultType = "0", Message = "付款方式获取异常，请前往【系统设置】【付款方式】检查是否存在【米客支付】和【米客优惠】", TableList = "" });

            }
            catch (Exception ex)
            {
                return JsonTool.Serialize(new ResultDate() { ResultType = "0", Message = "请求数据错误", TableList = ""});
            }
        }
        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SqlText(string value)
        {
            // Doubles each single quote so the value stays inside a quoted SQL literal, for
            // example it's becomes it''s. Null comes back as null, which string concatenation
            // turns into an empty value between the quotes.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
