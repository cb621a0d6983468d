/*
 * Serves a front-end API by building SQL text, running it through DataManager.Instance, and
 * answering with "true"/"false" strings or JSON. UpdateHuaDan and UpdateHuaDanForZhuoTai call
 * CreatePartHuaDanDB first. When it succeeds, they flag rows in OrderZhuoTaiDish or
 * OrderPackageDishDetail and record the remaining quantity in OrderHuaDanPart; when it fails,
 * UpdateHuaDan writes HuaCaiNum directly instead. The other methods check user rights, reduce
 * sold-out stock counts, set and print kitchen notices, and list base data such as floors, dish
 * types and dishes with promotional prices applied.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Print;

namespace Com.Dalvedex.Service.Interface
{
    public partial class MobileInterface
    {
        /// <summary>
        /// Public static reference to a MobileInterface, so any caller can read or replace it.
        /// </summary>
        public static MobileInterface Instance;

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' SQL literal, e.g. O'Neil
        /// becomes O''Neil. A null input returns null, which string concatenation then renders as
        /// empty text.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Marks one dish line, or one package-detail line, as served and returns "true" or "false"
        /// as text. isPackageDish "0" selects the plain dish keyed by OrderZhuoTaiDishUID. Any
        /// other value uses OrderPackageDishDetailUID for the queries. Only the exact value "1"
        /// triggers the later roll-up to the parent dish.
        /// </summary>
        public string UpdateHuaDan(string OrderZhuoTaiDishUID, string OrderID, string DishNum, string isPackageDish, string OrderPackageDishDetailUID)
        {
            // If the OrderHuaDanPart table can be ensured, the part-record path runs. Otherwise
            // the else branch sets HuaCaiNum directly from the DishNum text.
            if (CreatePartHuaDanDB())
            {
                var sql = string.Empty;
                if (isPackageDish == "0")
                {
                    // LeftNum is ordered plus gifted minus what OrderHuaDanPart already holds for
                    // this UID. For example, DishNum 3, DishZengSongNum 1 and recorded 2 give
                    // LeftNum 2. Only rows still unmarked (IsHuaCai=0) with DishStatusID 1 are
                    // returned.
                    sql = " select  " +
                          "zt.OrderID,info.OrderCode,zt.UID as ZTUID,zt.ZhuoTaiName as ZTName,dish.UID as DishUID,dish.DishID, " +
                            "dish.DishName,(dish.DishNum + dish.DishZengSongNum - IFNULL(t.HuaDanNum, 0)) as LeftNum,dish.UnitName " +
                            " from OrderInfo info " +
                              " inner join OrderZhuoTai zt on info.UID = zt.OrderID " +
                              " inner join OrderZhuoTaiDish dish on zt.UID = dish.OrderZhuoTaiID " +
                              " left join( " +
                              "   select SUM(IFNULL(HuaDanNum, 0)) as HuaDanNum,DishUID from OrderHuaDanPart where DishUID = '" + EscapeSqlText(OrderZhuoTaiDishUID) + "' Group By DishUID " +
                              " ) t on dish.UID = t.DishUID " +
                              " where dish.UID = '" + EscapeSqlText(OrderZhuoTaiDishUID) + "' and dish.IsHuaCai=0 and dish.DishStatusID=1 ";
                }
                else
                {
                    // For a package detail, the parent quantity is multiplied by the per-package
                    // detail quantity. For example, a parent of 2+0 with a detail of 3+0 and 1
                    // already recorded gives LeftNum 2*3-1 = 5.
                    sql = "select zt.OrderID,info.OrderCode,zt.UID as ZTUID,zt.ZhuoTaiName as ZTName,detail.UID as DishUID,detail.DishID, " +
                          "detail.DishName,((dish.DishNum + dish.DishZengSongNum) * (detail.DishNum + detail.DishZengSongNum) - IFNULL(t.HuaDanNum, 0)) as LeftNum,detail.UnitName " +
                          " from OrderInfo info " +
                            "  inner join OrderZhuoTai zt on info.UID = zt.OrderID " +
                            "  inner join OrderZhuoTaiDish dish on zt.UID = dish.OrderZhuoTaiID " +
                            "  inner join OrderPackageDishDetail detail on dish.UID = detail.OrderZhuoTaiDishID " +
                            "  left join( " +
                            "   select SUM(IFNULL(HuaDanNum, 0)) as HuaDanNum,DishUID from OrderHuaDanPart where DishUID = '" + EscapeSqlText(OrderPackageDishDetailUID) + "' Group By DishUID " +
                            "  ) t on detail.UID = t.DishUID " +
                            "  where detail.UID = '" + EscapeSqlText(OrderPackageDishDetailUID) + "'  and detail.IfHuaCai=0 and detail.DishStatusID=1 ";
                }

                List<HuaDanOrderInfoModel> huaDanList = EntityTool.ToEntityList<HuaDanOrderInfoModel>(DataManager.Instance.ExecuteQueryReturnTable(sql, null));
                // An empty result means the UID is unknown, already marked, or not in status 1;
                // the method then returns "false".
                if (huaDanList.Count <= 0)
                {
                    return "false";
                }

                // Only the first row is used. When nothing is left to record, the method returns
                // "true" without flagging anything.
                HuaDanOrderInfoModel huaDanInfo = huaDanList[0];
                //2020-01-19 修改划菜数量为0时不更新划菜表
                if (huaDanInfo.LeftNum <= 0)
                {
                    return "true";
                }

                // The same 0/1 value is written to both the IsPackage and IsPackageDetail columns
                // of the inserted record.
                int isPackage = "0".Equals(isPackageDish) ? 0 : 1;
                //执行更新
                List<string> sqlList = new List<string>();
                if (isPackage == 0)
                {
                    // Plain dishes use the IsHuaCai column.
                    sqlList.Add("update OrderZhuoTaiDish set IsHuaCai=1 where UID='" + EscapeSqlText(OrderZhuoTaiDishUID) + "' ");
                }
                else
                {
                    // Package details use the IfHuaCai column instead.
                    sqlList.Add("update OrderPackageDishDetail set IfHuaCai=1 where UID='" + EscapeSqlText(OrderPackageDishDetailUID) + "' ");
                }

                // A single timestamp in ISO form with a 'T' separator fills HuaDanTime, AddTime
                // and UpdateTime. AddUser and UpdateUser are left empty on this path.
                var now = DateTime.Now;
                var addTime = now.ToString("yyyy-MM-ddTHH:mm:ss");
                // The "N" format gives 32 hex digits without dashes, which fits the varchar(50)
                // primary key.
                var huaDanUID = Guid.NewGuid().ToString("N");
                // The record stores the whole LeftNum, so the DishNum argument plays no part on
                // this path.
                var insertSql = " INSERT INTO OrderHuaDanPart(UID,GroupID,StoreID,OrderID,OrderCode  " +
                         ",ZTUID,ZTName,DishUID,DishID,DishName  " +
                         ",HuaDanNum,UnitName,IsPackage,IsPackageDetail  " +
                         ",HuaDanTime,AddUser,AddTime,UpdateUser,UpdateTime)  " +
                         "VALUES('" + huaDanUID + "'," + UserManager.CurrentGroupID.ToString() + "," + UserManager.CurrentStoreID.ToString() + ",'" + EscapeSqlText(huaDanInfo.OrderID) + "','" + EscapeSqlText(huaDanInfo.OrderCode) + "'  " +
                         ",'" + EscapeSqlText(huaDanInfo.ZTUID) + "','" + EscapeSqlText(huaDanInfo.ZTName) + "','" + EscapeSqlText(huaDanInfo.DishUID) + "','" + EscapeSqlText(huaDanInfo.DishID) + "','" + EscapeSqlText(huaDanInfo.DishName) + "'  " +
                         "," + (huaDanInfo.LeftNum).ToString() + ",'" + EscapeSqlText(huaDanInfo.UnitName) + "'," + isPackage + "," + isPackage + "  " +
                         ",'" + addTime + "','','" + addTime + "','','" + addTime + "') ";
                sqlList.Add(insertSql);

                // The flag update and the insert are handed to ExecuteBatch together. Both steps
                // stand or fall with that one call's result.
                if (DataManager.Instance.ExecuteBatch(sqlList))
                {
                    // After a detail line is marked, the parent dish is flagged only when no
                    // detail line under it is still unmarked. The check matches on OrderID and
                    // OrderZhuoTaiDishID, so the caller must pass both even for a package line.
                    if (isPackageDish == "1")
                    {
                        sql = "select * from OrderPackageDishDetail where OrderID='" + EscapeSqlText(OrderID) + "' and OrderZhuoTaiDishID='" + EscapeSqlText(OrderZhuoTaiDishUID) + "' and IfHuaCai=0 ";
                        if (DataManager.Instance.ExecuteQueryReturnTable(sql, null).Rows.Count > 0)
                        {
                            return "true";
                        }
                        // The IsHuaCai=0 guard leaves an already flagged parent untouched.
                        sql = "update OrderZhuoTaiDish set IsHuaCai=1 where UID='" + EscapeSqlText(OrderZhuoTaiDishUID) + "' and IsHuaCai=0";
                        if (DataManager.Instance.ExecuteNonQuery(sql))
                        {
                            return "true";
                        }
                        return "false";
                    }
                    return "true";
                }
                return "false";
            }
            else
            {
                decimal dishNumber;
                // The fallback path requires DishNum to parse as an invariant-culture decimal. A
                // sign, a decimal point and surrounding spaces are allowed. For example, "2.5"
                // passes, while "1,000" or "1e2" returns "false".
                if (!decimal.TryParse(DishNum, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture, out dishNumber))
                {
                    return "false";
                }
                List<string> sqlList = new List<string>();
                string strsql = "";
                if (isPackageDish == "0")
                {
                    // The update matches only when DishNum equals the line's full
                    // ordered-plus-gifted quantity and the line is still unmarked. A partial count
                    // updates no row. The DishNum text is placed into the SQL as received.
                    strsql = "update OrderZhuoTaiDish set IsHuaCai=1,HuaCaiNum=" + DishNum + " where UID='" + EscapeSqlText(OrderZhuoTaiDishUID) + "' and OrderID='" + EscapeSqlText(OrderID) + "' and DishZengSongNum+DishNum=" + DishNum + " and IsHuaCai=0";
                }
                else
                {
                    strsql = "update OrderPackageDishDetail set IfHuaCai=1,HuaCaiNum=" + DishNum + " where UID='" + EscapeSqlText(OrderPackageDishDetailUID) + "' and OrderID='" + EscapeSqlText(OrderID) + "' and DishZengSongNum+DishNum=" + DishNum + " and IfHuaCai=0";
                }
                sqlList.Add(strsql);
                // A single-statement batch whose boolean result decides between the parent roll-up
                // and "false".
                if (DataManager.Instance.ExecuteBatch(sqlList))
                {
                    if (isPackageDish == "1")
                    {
                        // Same roll-up rule as the other branch: the parent is flagged only after
                        // its last unmarked detail line is done.
                        strsql = "select * from OrderPackageDishDetail where OrderID='" + EscapeSqlText(OrderID) + "' and OrderZhuoTaiDishID='" + EscapeSqlText(OrderZhuoTaiDishUID) + "' and IfHuaCai=0 ";
                        if (DataManager.Instance.ExecuteQueryReturnTable(strsql, null).Rows.Count > 0)
                        {
                            return "true";
                        }
                        // The parent's HuaCaiNum is set to its own DishZengSongNum+DishNum.
                        strsql = "update OrderZhuoTaiDish set IsHuaCai=1,HuaCaiNum=DishZengSongNum+DishNum where UID='" + EscapeSqlText(OrderZhuoTaiDishUID) + "' and  OrderID='" + EscapeSqlText(OrderID) + "' and IsHuaCai=0";
                        // The list still holds the detail update, so the second batch re-runs it.
                        // Because that update is guarded by IfHuaCai=0, it now matches nothing and
                        // only the parent update has an effect.
                        sqlList.Add(strsql);
                        if (DataManager.Instance.ExecuteBatch(sqlList))
                        {
                            return "true";
                        }
                        return "false";
                    }
                    return "true";
                }
                return "false";
            }
        }

        /// <summary>
        /// Marks every pending dish and package-detail line of one table in an order as served. It
        /// records each remaining quantity in OrderHuaDanPart. Any exception is logged with the
        /// three arguments and turned into "false".
        /// </summary>
        public string UpdateHuaDanForZhuoTai(string orderId, string zhuotaiId, string userId)
        {
            try
            {
                if (CreatePartHuaDanDB())
                {
                    // The union returns plain dishes (IsPackage=0) with their ordered-plus-gifted
                    // total and package details with parent total times detail total. The bit
                    // column IsPackage marks which branch each row came from. Both halves keep
                    // only unmarked rows with DishStatusID 1.
                    string sql = " select  " +
                            "zt.OrderID,o.OrderCode,zt.UID as ZTUID,zt.ZhuoTaiName,dish.UID as DishUID,dish.DishID,dish.DishName,dish.UnitName,(dish.DishNum+dish.DishZengSongNum) as DishNum,CAST(0 AS BIT) as IsPackage " +
                            " from OrderInfo o " +
                              " inner join OrderZhuoTai zt on o.UID = zt.OrderID " +
                              " inner join OrderZhuoTaiDish dish on zt.UID = dish.OrderZhuoTaiID " +
                              " where o.UID='" + EscapeSqlText(orderId) + "' and zt.UID = '" + EscapeSqlText(zhuotaiId) + "' and dish.IsHuaCai = 0 and dish.DishStatusID = 1 " +
                              " and dish.IsPackage=0 " +
                              " union all " +
                              " select zt.OrderID,o.OrderCode,zt.UID as ZTUID,zt.ZhuoTaiName,detail.UID as DishUID,detail.DishID,detail.DishName,detail.UnitName,((dish.DishNum+dish.DishZengSongNum)*(detail.DishNum+detail.DishZengSongNum)) as DishNum,CAST(1 AS BIT) as IsPackage " +
                              " from OrderInfo o " +
                              " inner join OrderZhuoTai zt on o.UID = zt.OrderID " +
                              " inner join OrderZhuoTaiDish dish on zt.UID = dish.OrderZhuoTaiID " +
                              " inner join OrderPackageDishDetail detail on dish.UID = detail.OrderZhuoTaiDishID " +
                              " where o.UID='" + EscapeSqlText(orderId) + "' and zt.UID = '" + EscapeSqlText(zhuotaiId) + "' and detail.IfHuaCai = 0 and detail.DishStatusID = 1 " +
                              " and dish.IsPackage=1 ";

                    List<DishTempInfoModel> dishTotalList = EntityTool.ToEntityList<DishTempInfoModel>(DataManager.Instance.ExecuteQueryReturnTable(sql, null));

                    // With nothing pending the method returns "false", unlike UpdateHuaDan, which
                    // returns "true" when nothing is left.
                    if (dishTotalList.Count <= 0)
                    {
                        return "false";
                    }

                    List<HuaDanPartInfoModel> partList = new List<HuaDanPartInfoModel>();
                    DateTime beginTime;
                    DateTime endTime;
                    // Earlier records are read only from beginTime of the current CanBie day
                    // interval onward. If that lookup returns false, partList stays empty and
                    // every line's full quantity is recorded.
                    if (CanBieHandler.Instance.GetDayIntervalBaseCanBie(out beginTime, out endTime))
                    {
                        partList = EntityTool.ToEntityList<HuaDanPartInfoModel>(DataManager.Instance.ExecuteQueryReturnTable("select DishUID,DishID,DishName,HuaDanNum from OrderHuaDanPart where Addtime>='" + beginTime.ToString("yyyy-MM-ddTHH:mm:ss") + "' ", null));
                    }


                    //执行更新
                    List<string> sqlList = new List<string>();
                    var now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");


                    //已经划完菜的处理
                    if (dishTotalList.Count > 0)
                    {
                        // Both updates flag every row of this order and table, not only the rows
                        // returned by the query above. Each statement ends with a semicolon.
                        sqlList.Add("UPDATE OrderZhuoTaiDish SET IsHuaCai=1,UpdateTime='" + now + "',UpdateUser='" + EscapeSqlText(userId) + "' WHERE OrderID='" + EscapeSqlText(orderId) + "' and OrderZhuoTaiID='" + EscapeSqlText(zhuotaiId) + "'; ");
                        sqlList.Add("UPDATE OrderPackageDishDetail SET IfHuaCai=1,UpdateTime='" + now + "',UpdateUser='" + EscapeSqlText(userId) + "' WHERE OrderID='" + EscapeSqlText(orderId) + "' and OrderZhuoTaiID='" + EscapeSqlText(zhuotaiId) + "'; ");
                    }

                    //第二步：计算剩余菜品数量并生成未划菜的记录
                    dishTotalList.ForEach(item =>
                    {
                        // Adds up all earlier records with the same DishUID. For example, DishNum
                        // 4 with records of 1.5 and 1 leaves 1.5 to insert. A record whose DishUID
                        // is null throws here, and the catch turns that into "false".
                        decimal totalHuaDanNum = partList.Where(p => p.DishUID.Equals(item.DishUID)).Sum(p => p.HuaDanNum);

                        decimal leftNum = item.DishNum - totalHuaDanNum;
                        if (leftNum > 0)
                        {
                            // Each line with a positive remainder gets its own UID, with userId as
                            // both AddUser and UpdateUser. IsPackage again fills both package
                            // columns.
                            var insertSql = " INSERT INTO OrderHuaDanPart(UID,GroupID,StoreID,OrderID,OrderCode  " +
                                 ",ZTUID,ZTName,DishUID,DishID,DishName  " +
                                 ",HuaDanNum,UnitName,IsPackage,IsPackageDetail  " +
                                 ",HuaDanTime,AddUser,AddTime,UpdateUser,UpdateTime)  " +
                                 "VALUES('" + Guid.NewGuid().ToString("N") + "'," + UserManager.CurrentGroupID.ToString() + "," + UserManager.CurrentStoreID.ToString() + ",'" + item.OrderID + "','" + EscapeSqlText(item.OrderCode) + "'  " +
                                 ",'" + item.ZTUID + "','" + EscapeSqlText(item.ZhuoTaiName) + "','" + item.DishUID + "','" + item.DishID + "','" + EscapeSqlText(item.DishName) + "'  " +
                                 "," + (leftNum).ToString() + ",'" + EscapeSqlText(item.UnitName) + "'," + (item.IsPackage == true ? 1 : 0) + "," + (item.IsPackage == true ? 1 : 0) + "  " +
                                 ",'" + now + "','" + EscapeSqlText(userId) + "','" + now + "','" + EscapeSqlText(userId) + "','" + now + "') ";
                            sqlList.Add(insertSql);
                        }
                    });


                    // All flag updates and inserts run as one batch. If it fails, the method
                    // returns "false".
                    if (!DataManager.Instance.ExecuteBatch(sqlList))
                    {
                        return "false";
                    }
                }
                else
                {
                    Log.WriteLog("整桌划菜(UpdateHuaDanForZhuoTai)创建表失败!");
                    return "false";
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("整桌划菜(UpdateHuaDanForZhuoTai)错误.错误原因:" + ex.ToString() + ",orderId=" + orderId + ",zhuotaiId=" + zhuotaiId + ",userId=" + userId);
                return "false";
            }
            return "true";
        }
        /// <summary>
        /// Makes sure OrderHuaDanPart exists and can be called repeatedly. On SQL Server it checks
        /// sysobjects before CREATE TABLE; on other engines it uses CREATE TABLE IF NOT EXISTS.
        /// Both versions declare the same columns, so the inserts above fit either one. The result
        /// is whatever ExecuteNonQuery reports.
        /// </summary>
        public bool CreatePartHuaDanDB()
        {
            string createSql = " IF NOT EXISTS (select * from dbo.sysobjects where xtype='U' and Name = 'OrderHuaDanPart')  BEGIN  create table OrderHuaDanPart(  UID          varchar(50) primary key ,  GroupID      int,  StoreID      int,  OrderID    varchar(50),  OrderCode    varchar(50),  ZTUID    varchar(50),  ZTName       varchar(50),  DishUID    varchar(50),  DishID    varchar(50),  DishName   nvarchar(200),  HuaDanNum    decimal(18,2),  UnitName nvarchar(16),  IsPackage     bit,  IsPackageDetail     bit,  HuaDanTime      datetime,  AddUser      varchar(50),  AddTime      datetime,  UpdateUser   varchar(50),  UpdateTime   datetime  );  END ";
            if (!DataManager.UsingSqlServer)
            {
                createSql = " CREATE TABLE IF NOT EXISTS OrderHuaDanPart(  UID  varchar(50) primary key ,  GroupID      int,  StoreID      int,  OrderID    varchar(50),  OrderCode    varchar(50),  ZTUID    varchar(50),  ZTName       varchar(50),  DishUID    varchar(50),  DishID    varchar(50),  DishName   nvarchar(200),  HuaDanNum    decimal(18,2),  UnitName nvarchar(16),  IsPackage     bit,  IsPackageDetail     bit,  HuaDanTime      datetime,  AddUser      varchar(50),  AddTime      datetime,  UpdateUser   varchar(50),  UpdateTime   datetime  )";
            }
            return DataManager.Instance.ExecuteNonQuery(createSql);
        }
        /// <summary>
        /// Grants a right in this order: the user must exist and be enabled; managers pass every
        /// check; then a direct BaseUserRight row passes; then each role is checked. The first
        /// match returns "true". bool.Parse accepts only "True"/"False" text in any case, so a
        /// different IsManager value throws.
        /// </summary>
        public string GetRightByUserID(string UserID, string RightID)
        {
            string sql = "select * from SysGroupUser with(nolock) where UID='" + EscapeSqlText(UserID) + "' and IsEnable='1' ";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
            if (dt.Rows.Count == 0)
            {
                return "false";
            }
            if (bool.Parse(dt.Rows[0]["IsManager"].ToString()))
            {
                return "true";
            }
            sql = "select * from BaseUserRight with(nolock) where RightID='" + EscapeSqlText(RightID) + "' and UserID='" + EscapeSqlText(UserID) + "'";
            if (DataManager.Instance.ExecuteQueryReturnTable(sql, null).Rows.Count > 0)
            {
                return "true";
            }
            sql = "select * from BaseUserJueSe with(nolock) where UserID='" + EscapeSqlText(UserID) + "'";
            foreach (DataRow dataRow in DataManager.Instance.ExecuteQueryReturnTable(sql, null).Rows)
            {
                // RightIds 是逗号分隔的权限号：整项比较，不按子串匹配
                sql = "select * from BaseJueSe with(nolock) where UID='" + dataRow["JueSeUID"] + "'";
                DataTable jueSe = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
                // Example: RightIds "12,130" and RightID "13" give ",12,130," which does not
                // contain ",13,", so this role grants nothing.
                if (jueSe.Rows.Count > 0 && ("," + jueSe.Rows[0]["RightIds"] + ",").Contains("," + RightID + ","))
                {
                    return "true";
                }
            }
            return "false";
        }

        /// <summary>
        /// Returns, as JSON, the enabled accounting items that either carry one of the listed names
        /// with an empty or null CWKMTypeID, or carry one of the listed type IDs.
        /// </summary>
        public string getJieSuans()
        {
            string sql = " select UID,CWKMName,CWKMCode,CWKMTypeID from BaseCaiWuKeMu with(nolock) where IsEnable='1' and ((CWKMName in ('现金','会员卡','支付宝','微支付','银联商务') and (CWKMTypeID IS NULL ";
            sql += " OR CWKMTypeID = '')) ";
            sql += " OR CWKMTypeID in ('1001','1006','1007','1009','1018')) ";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
            return SqlLiteHelper.DateTableToJson(dt, false);
        }


        /// <summary>
        /// Subtracts the dish quantities in jsonStr from the current sold-out limits. If no limits
        /// are active, it returns "true" at once. Dishes absent from the current list are skipped.
        /// Any exception, including JSON or number parsing errors, is logged and returns "false".
        /// </summary>
        public string SetNowGuQingCaiPin(string jsonStr)
        {
            try
            {
                var nowGuQingList = Dalvedex.Business.QianTai.GetGuQingList();
                if (nowGuQingList.Count <= 0)
                {
                    return "true";
                }

                List<GuQingDish> sendDishList = JsonTool.Deserialize<List<GuQingDish>>(jsonStr);
                List<string> sqlList = new List<string>();

                foreach (var item in sendDishList)
                {
                    if (nowGuQingList.ContainsKey(item.DishID))
                    {
                        // float.Parse and ToString here both use the current culture. The number
                        // is read and written back in the same local format.
                        float sendNum = float.Parse(item.DishNumber);
                        var sql = "Update OrderGuQing SET DishNumber = DishNumber - " + sendNum.ToString() + " WHERE UID = '" + nowGuQingList[item.DishID]["UID"].ToString() + "'";
                        sqlList.Add(sql);
                    }
                }

                // Runs last in the same batch and clamps any count driven below zero back to 0,
                // for every row of OrderGuQing.
                sqlList.Add("Update OrderGuQing SET DishNumber = 0 WHERE DishNumber < 0");

                if (DataManager.Instance.ExecuteBatch(sqlList))
                {
                    // The upload is queued on the thread pool after a successful batch. "true" is
                    // returned without waiting, so an upload failure does not change the result.
                    ThreadPool.QueueUserWorkItem(delegate
                    {
                        UploadClass uploadClass = new UploadClass();
                        uploadClass.UploadGuQingData("");
                    });

                    return "true";
                }

                return "false";
            }
            catch (Exception ex)
            {
                Log.WriteLog("SetNowGuQingCaiPin" + ex.ToString());
                return "false";
            }
        }

        /// <summary>
        /// 一键厨房特定分类通知
        /// </summary>
        /// <param name="orderZhuoTaiID"></param>
        /// <param name="dishTypeIDs">传过来的菜品分类的ID值后面不加逗号</param>
        /// <param name="notice"></param>
        /// <returns></returns>
        public string SetNoticeBaseDishType(string orderZhuoTaiID, string dishTypeIDs, string notice, string opID)
        {
            // ResultCode is set to 0 only after the database batch succeeds. The early "no match"
            // and "database error" replies keep HandleResult's default code.
            HandleResult result = new HandleResult();
            var dishTypes = "";
            // Splits on both ASCII and full-width commas and drops empty entries, so a trailing
            // comma does no harm. For example, "A,B，C" becomes 'A','B','C' for the IN lists.
            foreach (var item in dishTypeIDs.Split(new char[] { ',', '，' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!string.IsNullOrWhiteSpace(dishTypes))
                {
                    dishTypes += ",";
                }
                dishTypes += "'" + EscapeSqlText(item) + "'";
            }
            // Only top-level lines, where ParentID is null or empty, are matched. UNION merges the
            // dish and package-detail rows and removes exact duplicates.
            var sql = "SELECT UID,DishID,DishName,DishTypeID,DishTypeName,ZuoFaIDs,ZuoFaNames FROM OrderZhuoTaiDish with(nolock) WHERE OrderZhuoTaiID ='" + EscapeSqlText(orderZhuoTaiID) + "' AND IFNULL(ParentID,'') = '' AND DishTypeID in (" + dishTypes + ") UNION ";
            sql += "SELECT UID,DishID,DishName,DishTypeID,DishTypeName,ZuoFaIDs,ZuoFaNames FROM OrderPackageDishDetail with(nolock) WHERE OrderZhuoTaiID ='" + EscapeSqlText(orderZhuoTaiID) + "' AND IFNULL(ParentID,'') = '' AND DishTypeID in (" + dishTypes + ")";

            var dishList = EntityTool.ToDictionaryList(DataManager.Instance.ExecuteQueryReturnTable(sql, null));

            // The notice is stamped with the user for opID, or with the current user if no user is
            // found for opID.
            var user = Dalvedex.Business.QianTai.GetGroupUser(opID);

            if (object.Equals(user, null))
            {
                user = UserManager.CurrentUser;
            }

            if (dishList.Count <= 0)
            {
                result.Message = "未匹配到品项";
                return JsonTool.Serialize(result);
            }

            List<string> sqlList = new List<string>();
            // Both updates use the same filter as the query, so DishStatusDesc changes on exactly
            // the lines that will be printed.
            sqlList.Add("UPDATE OrderZhuoTaiDish SET DishStatusDesc = '" + EscapeSqlText(notice) + "',UpdateTime = '" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "',UpdateUser = '" + user.UID + "' Where OrderZhuoTaiID ='" + EscapeSqlText(orderZhuoTaiID) + "' AND IFNULL(ParentID,'') = '' AND DishTypeID in (" + dishTypes + ")");
            sqlList.Add("UPDATE OrderPackageDishDetail SET DishStatusDesc = '" + EscapeSqlText(notice) + "',UpdateTime = '" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "',UpdateUser = '" + user.UID + "' Where OrderZhuoTaiID ='" + EscapeSqlText(orderZhuoTaiID) + "' AND IFNULL(ParentID,'') = '' AND DishTypeID in (" + dishTypes + ")");

            if (DataManager.Instance.ExecuteBatch(sqlList.ToArray()))
            {
                // One PrintMethod collects a notice for each matched line, then PrintIt prints
                // them all. The print flag is true only when the local setting autoprintqttc is
                // "1".
                PrintMethod printMethod = new PrintMethod();
                foreach (var item in dishList)
                {
                    string dishName = "【" + item["DishName"].ToString().Trim() + "】" + notice;
                    printMethod.GenerateTongZhiDan(orderZhuoTaiID, notice + "通知单", dishName, item, Settings.GetLocalSetting<string>("autoprintqttc", "").Equals("1"),user.TrueName);
                }
                printMethod.PrintIt();
                result.ResultCode = 0;
            }
            else
            {
                result.Message = "数据库错误";
            }


            return JsonTool.Serialize(result);
        }

        public string GetNewSystemConfigByName(string configname)
        {
            // A missing configuration value is reported as "0".
            return JsonTool.Serialize(new { Name = configname, Value = Settings.GetSystemConfig(configname, "0") });
        }
        public string GetSystemConfigByName()
        {
            // Returns the current store ID and its name with spaces trimmed, ignoring any
            // configuration name.
            return JsonTool.Serialize(new { ID = UserManager.CurrentStoreID, Name = UserManager.StoreName.Trim() });
        }

        /// <summary>
        /// 获取平板设备的服务器时间
        /// </summary>
        /// <returns></returns>
        public string GetServerTimeForPad()
        {
            // Local server time with milliseconds and a space separator, unlike the 'T' form used
            // for stored timestamps.
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
        }

        /// <summary>
        /// APP前台用API、
        /// 查询厅面楼层列表（JSON）
        /// </summary>
        /// <returns></returns>
        public string ListTingMian()
        {
            string result = "";
            try
            {
                // The filter text is passed to DataTool.GetTable. GetLocalTMLCIDs must return a
                // ready SQL list fragment for the NOT IN clause. If anything throws, the error is
                // logged and an empty string, not JSON, is returned.
                string sql = "IsEnable=1 AND UID NOT IN (" + Dalvedex.Business.QianTai.GetLocalTMLCIDs() + ")";
                DataTable dt = DataTool.GetTable("BaseTingMianLouCeng", sql);
                result = SqlLiteHelper.DateTableToJson(dt, false);
            }
            catch (Exception ex)
            {
                Log.WriteLog("MobileInterface ListTingMian():\r\n" + ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// 根据出菜方式ID获取对应的出菜方式
        /// </summary>
        /// <param name="ccfsID"></param>
        /// <returns></returns>
        private string GetChuCaiFangShi(string ccfsID)
        {
            string result = "";
            // A null ccfsID throws on Trim, and unknown IDs give an empty string. IDs 3 and 4
            // return the same labels as 1 and 2 here, while ListChuCaiFangShi gives them separate
            // names.
            switch (ccfsID.Trim())
            {
                case "1":
                    result = "等叫";
                    break;
                case "2":
                    result = "加急";
                    break;
                case "3":
                    result = "等叫";
                    break;
                case "4":
                    result = "加急";
                    break;
                case "7":
                    result = "整桌凉起热等";
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// APP前台用API、
        /// 查询出菜方式列表（JSON）
        ///1	等叫    	
        ///2	加急    	 
        ///3	整桌等叫	 
        ///4	整桌加急	 
        ///7	凉起加热 
        /// </summary>
        /// <returns></returns>
        public string ListChuCaiFangShi()
        {
            // A fixed list with string IDs 1–4 and 7; IDs 5 and 6 do not appear.
            ArrayList arrayList = new ArrayList();
            arrayList.Add(new { ID = "1", ChuCaiFangShiName = "等叫" });
            arrayList.Add(new { ID = "2", ChuCaiFangShiName = "加急" });
            arrayList.Add(new { ID = "3", ChuCaiFangShiName = "整桌等叫" });
            arrayList.Add(new { ID = "4", ChuCaiFangShiName = "整桌加急" });
            arrayList.Add(new { ID = "7", ChuCaiFangShiName = "整桌凉起热等" });
            return JsonTool.Serialize(arrayList);
        }

        /// <summary>
        /// APP前台用API、
        /// 查询退单退菜原因列表（JSON）
        /// </summary>
        /// <returns></returns>
        public string ListTuiDanReason()
        {
            // This and the following List methods serialize a BaseDataHandler list as JSON without
            // filtering it.
            return JsonTool.Serialize(BaseDataHandler.Instance.GetTuiDanReason());
        }

        /// <summary>
        /// APP前台用API、
        /// 查询菜品赠送原因列表（JSON）
        /// </summary>
        /// <returns></returns>
        public string ListZengSongReason()
        {
            return JsonTool.Serialize(BaseDataHandler.Instance.GetZengSongReason());
        }
        /// <summary>
        /// 查询餐台反结算原因列表（JSON）
        /// </summary>
        /// <returns></returns>
        public string ListFanJieSuanReason()
        {
            return JsonTool.Serialize(BaseDataHandler.Instance.GetFanJieSuanReason());
        }

        /// <summary>
        /// APP前台用API、
        /// 查询菜品口味列表（JSON）
        /// </summary>
        /// <returns></returns>
        public string ListSpecs()
        {
            return JsonTool.Serialize(BaseDataHandler.Instance.GetSpecList());
        }


        /// <summary>
        /// APP前台用API、
        /// 查询所有菜品数据字典列表（JSON）
        /// </summary>
        /// <returns></returns>
        public string ListDictionaryItems()
        {
            return JsonTool.Serialize(BaseDataHandler.Instance.GetBaseDictionaryList());
        }

        /// <summary>
        /// APP前台用API、
        /// 查询菜品类别列表（JSON）
        /// </summary>
        /// <returns>JSON格式的菜品类别列表</returns>
        public string ListDishType()
        {
            // Excludes self-help types and the IDs from GetLocalDishTypeIDs, and sorts by
            // PrintOrder.
            string sql = "IsEnable=1 AND IFNULL(IsSelfHelp,0) <> 1 AND UID NOT IN (" + Dalvedex.Business.QianTai.GetLocalDishTypeIDs() + ") ";

            return SqlLiteHelper.DateTableToJson(DataTool.GetTable("BaseDishType", sql, "PrintOrder"), false);
        }


        /// <summary>
        /// APP前台用API、
        /// 查询所有菜品信息列表（DataTable）
        /// </summary>
        /// <returns>菜品信息列表</returns>
        public DataTable GetAllDish()
        {
            // Selects enabled non-package dishes in enabled types, excluding self-help dishes and
            // local dish types. Rows are ordered by type PrintOrder, then DisplayOrder.
            string sql = @"SELECT BaseDish.*,BaseDishType.TypeName FROM BaseDish with(nolock)
                INNER JOIN  BaseDishType with(nolock)
                ON BaseDish.TypeID = BaseDishType.UID
                WHERE BaseDish.IsEnable = 1
                AND BaseDishType.IsEnable = 1
                AND IFNULL(BaseDish.IsSelfHelp,0) <> 1
                AND BaseDish.IsPackage = 0
                AND BaseDishType.UID NOT IN (" + Dalvedex.Business.QianTai.GetLocalDishTypeIDs() + ")";
            sql += " ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
            // Only when IsUseShiTeJia is "1" are the current promotion prices loaded; otherwise
            // cxDishs stays empty and prices are unchanged. For example, a dish at 38 with a
            // promotion price of 30 reports 30 as SalePrice, MemberPrice and WebPrice.
            bool shiTeJiaConfig = Settings.GetSystemConfig("IsUseShiTeJia", "0").Equals("1");
            SortedList<string, BaseDishCuXiaoDetail> cxDishs = new SortedList<string, BaseDishCuXiaoDetail>();
            if (shiTeJiaConfig)
                cxDishs = BaseDataHandler.Instance.GetCurrentCuXiaoDishes();
            foreach (DataRow dr in dt.Rows)
            {
                if (cxDishs.ContainsKey(dr["UID"].ToString()))
                {
                    var cxDish = cxDishs[dr["UID"].ToString()];
                    dr["SalePrice"] = cxDish.Price;
                    dr["MemberPrice"] = dr["SalePrice"];
                    dr["WebPrice"] = dr["SalePrice"];
                }
                // A null SpecsDishUID becomes an empty string, so the JSON always carries text for
                // it.
                if (object.Equals(dr["SpecsDishUID"], DBNull.Value) || object.Equals(dr["SpecsDishUID"], null))
                    dr["SpecsDishUID"] = "";
            }
            // Marks the edited rows unchanged; the promotion prices exist only in the returned
            // table and are not written back.
            dt.AcceptChanges();
            return dt;
        }


        /// <summary>
        /// APP前台用API、
        /// 查询所有微信菜品信息列表（JSON）
        /// </summary>
        /// <returns></returns>
        public string ListWeiXinDish()
        {
            return SqlLiteHelper.DateTableToJson(Cache.Instance.GetBaseData("BaseWeiXinDish"), false);
        }

        /// <summary>
        /// APP前台用API、
        /// 查询所有微信菜品类型信息列表（JSON）
        /// </summary>
        /// <returns></returns>
        public string ListWeiXinDishType()
        {
            return SqlLiteHelper.DateTableToJson(Cache.Instance.GetBaseData("BaseWeiXinDishType"), false);
        }


        /// <summary>
        /// APP前台用API、
        /// 查询所有菜品信息列表（JSON）
        /// </summary>
        /// <returns></returns>
        public string ListAllDish()
        {
            // Same data as GetAllDish, converted to JSON.
            var dtAllDish = GetAllDish();
            return SqlLiteHelper.DateTableToJson(dtAllDish, false);
        }

        public string ListAllDishNew()
        {
            string sql = @"SELECT BaseDish.*,BaseDishType.TypeName FROM BaseDish with(nolock)
                INNER JOIN  BaseDishType with(nolock)
                ON BaseDish.TypeID = BaseDishType.UID
                WHERE BaseDish.IsEnable = 1
                AND BaseDishType.IsEnable = 1
                AND IFNULL(BaseDish.IsSelfHelp,0) <> 1
                AND BaseDish.IsPackage = 0
                AND BaseDishType.UID NOT IN (" + Dalvedex.Business.QianTai.GetLocalDishTypeIDs() + ")";
            sql += " ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder";
            // Same filter as GetAllDish, but the query runs through JavaScriptInterop.Instance
            // instead of DataManager.
            DataTable dt = JavaScriptInterop.Instance.executeQueryReturnTable(sql, null);

            // Two extra columns are added. OriginPrice keeps SalePrice from before any promotion.
            // MaxCount carries the promotion's MaxCount, or 0 when the dish has no promotion.
            dt.Columns.Add(new DataColumn("MaxCount", Type.GetType("System.Int32")));
            dt.Columns.Add(new DataColumn("OriginPrice", Type.GetType("System.Decimal")));
            bool shiTeJiaConfig = Settings.GetSystemConfig("IsUseShiTeJia", "0").Equals("1");
            SortedList<string, BaseDishCuXiaoDetail> cxDishs = new SortedList<string, BaseDishCuXiaoDetail>();
            if (shiTeJiaConfig)
                cxDishs = BaseDataHandler.Instance.GetCurrentCuXiaoDishes();
            foreach (DataRow dr in dt.Rows)
            {
                dr["OriginPrice"] = dr["SalePrice"];
                if (cxDishs.ContainsKey(dr["UID"].ToString()))
                {
                    var cxDish = cxDishs[dr["UID"].ToString()];
                    dr["SalePrice"] = cxDish.Price;
                    dr["MemberPrice"] = dr["SalePrice"];
                    dr["WebPrice"] = dr["SalePrice"];
                    dr["MaxCount"] = cxDish.MaxCount;
                }
                else
                {
                    dr["MaxCount"] = 0;
                }
                if (object.Equals(dr["SpecsDishUID"], DBNull.Value) || object.Equals(dr["SpecsDishUID"], null))
                    dr["SpecsDishUID"] = "";
            }
            dt.AcceptChanges();
            return SqlLiteHelper.DateTableToJson(dt, false);
        }


        public string ListAllTaoCan()
        {
            // Lists package dishes only. Unlike the dish lists, it does not exclude self-help
            // dishes or local dish types.
            string sql = @"SELECT BaseDish.*,BaseDishType.TypeName FROM BaseDish with(nolock)
                INNER JOIN  BaseDishType with(nolock)
                ON BaseDish.TypeID = BaseDishType.UID
                WHERE BaseDish.IsEnable = 1 
                AND BaseDishType.IsEnable = 1
                AND BaseDish.IsPackage = 1";
            sql += " ORDER BY BaseDishType.PrintOrder,BaseDish.DisplayOrder";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
            foreach (DataRow dr in dt.Rows)
            {
                decimal price;
                string cxDesc;
                // The special price is looked up for each package, whatever IsUseShiTeJia says.
                // When a price is found, it replaces all three price columns, and the description
                // is discarded.
                if (Dalvedex.Business.QianTai.GetDishPriceForTeJia(dr["UID"].ToString(), out price, out cxDesc))
                {
                    dr["SalePrice"] = price;
                    dr["MemberPrice"] = dr["SalePrice"];
                    dr["WebPrice"] = dr["SalePrice"];
                }
            }
            dt.AcceptChanges();
            return SqlLiteHelper.DateTableToJson(dt, false);
        }
    }
}
