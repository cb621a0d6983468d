/*
 * Answers the mobile client's list and lookup calls by reading the database, either with inline
 * SQL through DataManager.Instance or through the BaseDataHandler, CanBieHandler, QianTai and
 * DataTool helpers, and returning JSON strings. Most methods run one query and pass the DataTable
 * to SqlLiteHelper.DateTableToJson. The table-list methods instead add order, payment and
 * reservation state to each table row before serializing it. Several methods return an empty
 * string when nothing is found. The write calls (discounts, password reset, opening tables) hand
 * off to QianTai or other members of this partial class and report back as a bool, a
 * "true"/"false" string or a serialized HandleResult.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Newtonsoft.Json;

namespace Com.Dalvedex.Service.Interface
{
    /// <summary>
    /// 为移动端提供的接口服务
    /// </summary>
    public partial class MobileInterface
    {
        /// <summary>
        /// 获取套餐菜品
        /// </summary>
        /// <returns></returns>
        public string ListPackageDish()
        {
            // The inner join drops any package dish whose DishID has no BaseDish row. Each
            // remaining row gains the dish's SalePrice and ChangeZuofa, and rows come back in
            // package display order.
            var sql = "SELECT BasePackageDish.*,BaseDish.SalePrice,BaseDish.ChangeZuofa FROM BasePackageDish with(nolock) INNER JOIN  BaseDish with(nolock) ON BasePackageDish.DishID = BaseDish.UID ORDER BY BasePackageDish.DisplayID";
            return SqlLiteHelper.DateTableToJson(DataManager.Instance.ExecuteQueryReturnTable(sql), false);
        } 
        /// <summary>
        /// 获取套餐替换菜品
        /// </summary>
        /// <returns></returns>
        public string ListPackageReplaceDish()
        {
            // Each replacement row is matched to the package dish row with the same PackageID
            // whose DishID equals the replacement's PackageDishID. That row's UID is exposed as
            // ShiPackageDishID so the client can tie the replacement to the exact package line.
            var sql = "SELECT BasePackageReplaceDish.*,BasePackageDish.UID AS ShiPackageDishID FROM BasePackageReplaceDish with(nolock) INNER JOIN BasePackageDish with(nolock) ON BasePackageDish.PackageID = BasePackageReplaceDish.PackageID AND BasePackageDish.DishID = BasePackageReplaceDish.PackageDishID  ORDER BY BasePackageReplaceDish.AddTime";
            return SqlLiteHelper.DateTableToJson(DataManager.Instance.ExecuteQueryReturnTable(sql), false);
        }
        /// <summary>
        /// 获取套餐菜品做法表
        /// </summary>
        /// <returns></returns>
        public string ListPackageDishZuoFa()
        {
            var sql = "SELECT  UID, PackageID, DishID, DishName, ZuoFaID FROM BasePackageDish with(nolock)";
            return SqlLiteHelper.DateTableToJson(DataManager.Instance.ExecuteQueryReturnTable(sql), false);
        }

        /// <summary>
        /// 获取菜品做法
        /// </summary>
        /// <returns></returns>
        public string ListZuoFa()
        {
            return JsonTool.Serialize(BaseDataHandler.Instance.GetBaseZuoFaList());
        }

        /// <summary>
        /// 获取菜品做法表中间表
        /// </summary>
        /// <returns></returns>
        public string ListDishZuoFaFull()
        {
            // Builds the JSON by hand rather than serializing the DataTable, so the client gets
            // renamed keys (DishZF_ID, ZF_ID, Dish_ID, ZF_Name, ZF_Code) and typed numbers.
            IList<Dictionary<string, object>> jsonObj = new List<Dictionary<string, object>>();
            // Only practices whose BaseZuoFa row is enabled are returned, ordered by the
            // practice's Memo column.
            var sqlZuoFa =
@"SELECT BaseDishZuoFa.*, BaseZuoFa.ZuoFaName,BaseZuoFa.QuickCode FROM BaseDishZuoFa with(nolock) INNER JOIN  BaseZuoFa with(nolock) ON BaseDishZuoFa.ZuoFaID = BaseZuoFa.UID WHERE BaseZuoFa.IsEnable = 1 ORDER BY BaseZuoFa.Memo";
            DataTable zfDt = DataManager.Instance.ExecuteQueryReturnTable(sqlZuoFa);
            foreach (DataRow row in zfDt.Rows)
            {
                Dictionary<string, object> dict = new Dictionary<string, object>();
                dict["DishZF_ID"] = row["UID"].ToString();
                dict["ZF_ID"] = row["ZuoFaID"].ToString();
                dict["Dish_ID"] = row["DishID"].ToString();
                dict["ZF_Name"] = row["ZuoFaName"].ToString();
                dict["ZF_Code"] = row["QuickCode"].ToString();
                // int.Parse and decimal.Parse throw when the column is NULL, because
                // DBNull.ToString() gives an empty string. Nothing here catches that, so one such
                // row fails the whole call.
                dict["AddPriceTypeID"] = int.Parse(row["AddPriceTypeID"].ToString());
                dict["AddMoneyPer"] = decimal.Parse(row["AddMoneyPer"].ToString());
                // Every entry is flagged IfZuoFa = 1. QuickCode is emitted twice, under ZF_Code
                // and under QuickCode.
                dict["IfZuoFa"] = 1;
                dict["QuickCode"] = row["QuickCode"].ToString();
                jsonObj.Add(dict);
            }
            return JsonTool.Serialize(jsonObj);
        }

        /// <summary>
        /// 获取菜品口味
        /// </summary>
        /// <returns></returns>
        public string ListKouWei()
        {
            return JsonTool.Serialize(BaseDataHandler.Instance.GetBaseKouWeiList());
        }

        /// <summary>
        /// 获取菜品单位
        /// </summary>
        /// <returns></returns>
        public string ListAllUnit()
        {
            string sql = "SELECT UID,UnitName FROM SysUnit with(nolock)";
            return SqlLiteHelper.DateTableToJson(DataManager.Instance.ExecuteQueryReturnTable(sql), false);
        }
        /// <summary>
        /// 获取菜品搭配表
        /// </summary>
        /// <returns></returns>
        public string ListDishPeiCai()
        {
            string sql = "SELECT * FROM BaseDishPeiCai with(nolock)";
            return SqlLiteHelper.DateTableToJson(DataManager.Instance.ExecuteQueryReturnTable(sql), false);
        }

        /// <summary>
        /// 获取员工权限列表
        /// </summary>
        /// <returns></returns>
        public string ListUserRights()
        {
            // Builds a condition string that keeps rights of the three RightType values MuZhang,
            // LiuShui and WeiDian, joined with OR. It goes to DataTool.GetTable together with the
            // SysRight table name and "Sort".
            var sql = "RightType = " + ((int)RightType.MuZhang)
                + " OR RightType = " + ((int)RightType.LiuShui) 
                + " OR RightType = " + ((int)RightType.WeiDian);
            return SqlLiteHelper.DateTableToJson(DataTool.GetTable("SysRight", sql, "Sort"),false);
        }

        /// <summary>
        /// Same pattern as the two methods after it: the whole table is passed to DataTool.GetTable
        /// with an empty condition and "AddTime", then converted to JSON.
        /// </summary>
        public string ListZheKouRights()
        {
            return SqlLiteHelper.DateTableToJson(DataTool.GetTable("BaseZheKouRight", "", "AddTime"),false);
        }

        public string ListUserJueSe()
        {
            return SqlLiteHelper.DateTableToJson(DataTool.GetTable("BaseUserJueSe", "", "AddTime"), false);
        }

        public string ListBaseDishPlatform()
        {
            return SqlLiteHelper.DateTableToJson(DataTool.GetTable("BaseDishPlatform", "", "AddTime"), false);
        }

        public string ListZheKouTemplates()
        {
            // Only enabled discount templates are returned.
            var sql = "SELECT  *  FROM  BaseZheKouTemplate with(nolock) WHERE IsEnable = 1";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
            return SqlLiteHelper.DateTableToJson(dt, false);
        }

        /// <summary>
        /// 下载 正在处理 和 当前班次的 微信订单，
        /// </summary>
        /// <returns></returns>
        public string ListHandlingWeiXinOrder()
        {
            DateTime beginTime;
            DateTime endTime;
            // The time window comes from CanBieHandler. If it cannot supply one, the method
            // returns an empty string without querying.
            if (CanBieHandler.Instance.GetDayIntervalBaseCanBie(out beginTime, out endTime))
            {
                // Keeps orders with Status = 0 whose AddTime falls inside the window, inclusive at
                // both ends. The bounds are written as ISO-style timestamps with a 'T' separator.
                return SqlLiteHelper.DateTableToJson(DataTool.GetTable("HandlingWeiXinOrder",
                        "Status=0 AND AddTime between '" + beginTime.ToString("yyyy-MM-ddTHH:mm:ss") +
                        "' AND '" + endTime.ToString("yyyy-MM-ddTHH:mm:ss") + "'", "AddTime"),
                    false);
            }
            return "";
        }
       
        /// <summary>
        /// 桌台列表， 移动端判断班次
        /// </summary>
        /// <returns></returns>
        public string ListRelatedZhuoTai(string userID)
        {
            string strResult = "";
            // Only the first matching row is used. ZhuoTaiIDs and TMLCIDs are read as plain
            // strings, and nothing splits them.
            DataTable zhuoTaiIDDt = DataManager.Instance.ExecuteQueryReturnTable("SELECT ZhuoTaiIDs,TMLCIDs from  BaseZhuoTaiRelatedUser with(nolock) Where  UserID = '" + userID?.Replace("'", "''") + "'");
            if (!object.Equals(null, zhuoTaiIDDt) && zhuoTaiIDDt.Rows.Count > 0)
            {
                string zhuoTaiIDs = zhuoTaiIDDt.Rows[0]["ZhuoTaiIDs"].ToString();
                string tmlcIDs = zhuoTaiIDDt.Rows[0]["TMLCIDs"].ToString();

                // The filter uses string.Contains, so it matches substrings rather than list
                // items. A table is kept when exactly one of these is true: its area ID occurs in
                // TMLCIDs, or its own UID occurs in ZhuoTaiIDs. Example: with area A listed and
                // table T1 of area A also listed, T1 is excluded while the other tables of A are
                // kept; a listed table in an unlisted area is kept.
                strResult = JsonTool.Serialize(
                    BaseDataHandler.Instance.GetBaseZhuoTaiList().Where(z =>
                        tmlcIDs.Contains(z.TMLCID) && !zhuoTaiIDs.Contains(z.UID) ||
                        !tmlcIDs.Contains(z.TMLCID) && zhuoTaiIDs.Contains(z.UID)).Select(o =>
                        new {o.UID, o.TMLCID, o.ZTName, Display = o.DisplayID, o.AddTime}).OrderBy(o => o.Display)
                        .ToList());
            }
            // Returns an empty string when the user has no BaseZhuoTaiRelatedUser row.
            return strResult;
        }

        /// <summary>
        /// 线下结账 - 申请折扣
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="zheKouTemplateID"></param>
        /// <returns></returns>
        public bool ApplyZheKou(string orderID, string zheKouTemplateID)
        {
            // A missing order yields false before any discount logic runs. Otherwise
            // QianTai.ApplyZheKou decides the result, called with its third argument set to true.
            OrderInfo orderInfo = QianTai.GetOrderInfoEntity(orderID);
            if (object.Equals(null, orderInfo))
            {
                return false;
            }
            return QianTai.ApplyZheKou(orderInfo, zheKouTemplateID,true);
        }
        
        /// <summary>
        /// Wraps QianTai.CancelZheKou in a HandleResult: ResultCode 0 on success, or 1 with the
        /// returned message on failure.
        /// </summary>
        public string CancelZheKou(string orderID)
        {
            HandleResult hr = new HandleResult();
            string message;
            if (QianTai.CancelZheKou(orderID, out message))
            {
                hr.ResultCode = 0;
            }
            else
            {
                hr.ResultCode = 1;
                hr.Message = message;
            }
            return JsonTool.Serialize(hr);
        }

        /// <summary>
        /// Returns the UID of the current CanBie, or an empty string when CanBieHandler reports
        /// none.
        /// </summary>
        public string GetNowCanBieID()
        {
            BaseCanBie canBieInfo = CanBieHandler.Instance.GetCurrentCanBie();
            if (!object.Equals(canBieInfo, null))
            {
                return canBieInfo.UID;
            }
            return "";
        }

        /// <summary>
        /// 所有的桌台信息
        /// </summary>
        /// <returns></returns>
        public string ListAllZhuoTai()
        {
            try
            {
                // The WaiMaiBindZhuoTai setting, when not blank, holds one table UID that is left
                // out of the list.
                string exceptTMLC = Settings.GetSystemConfig("WaiMaiBindZhuoTai", "");
                string zhuotaiWhere = "";
                if (!string.IsNullOrWhiteSpace(exceptTMLC))
                {
                    zhuotaiWhere = " AND BaseZhuoTai.UID <> '" + exceptTMLC + "' ";
                }

                // Only enabled tables in enabled areas are listed. Areas returned by
                // QianTai.GetLocalTMLCIDs are excluded. Rows are ordered by area creation time,
                // then table display order, then table name.
                string sql = "SELECT BaseZhuoTai.*, BaseTingMianLouCeng.TMLCName, BaseTingMianLouCeng.Description as TMLCDesc FROM  BaseZhuoTai with(nolock)  INNER JOIN BaseTingMianLouCeng with(nolock) ON BaseZhuoTai.TMLCID = BaseTingMianLouCeng.UID WHERE BaseZhuoTai.IsEnable = 1  " + zhuotaiWhere
                    + "  AND BaseTingMianLouCeng.IsEnable = 1 AND BaseTingMianLouCeng.UID NOT IN (" + QianTai.GetLocalTMLCIDs() + ") ORDER BY BaseTingMianLouCeng.AddTime,BaseZhuoTai.DisplayID,BaseZhuoTai.ZTName";
                DataTable ztDt = DataManager.Instance.ExecuteQueryReturnTable(sql);

                if (object.Equals(ztDt, null))
                {
                    return "";
                }

                // These columns do not exist in the query result. They are added here and filled
                // in for every row below, before the table is serialized.
                ztDt.Columns.Add(new DataColumn("ZT_OrderInfo", Type.GetType("System.Int32")));
                ztDt.Columns.Add(new DataColumn("LianTaiMark", Type.GetType("System.String")));
                ztDt.Columns.Add(new DataColumn("KtOperatorID", Type.GetType("System.String")));
                ztDt.Columns.Add(new DataColumn("KaiTaiTime", Type.GetType("System.String")));
                ztDt.Columns.Add(new DataColumn("IsEnterPayQueue", Type.GetType("System.Int32")));
                ztDt.Columns.Add(new DataColumn("YuDingStatus", Type.GetType("System.Int32")));
                ztDt.Columns.Add(new DataColumn("ZTPeopleNum", Type.GetType("System.Int32")));
                // All table-order links are loaded once, and each table is then matched in memory.
                // This avoids one order query per table, though payment and reservation are still
                // queried per table.
                sql = "SELECT OrderZhuoTai.*,OrderInfo.LianTaiMark,OrderInfo.IsEnterPayQueue,OrderInfo.Bak3,OrderInfo.OrderShiJiMoney FROM OrderZhuoTai with(nolock) INNER JOIN OrderInfo with(nolock) ON OrderZhuoTai.OrderID = OrderInfo.UID";
                DataTable zhuoTaiOrders = DataManager.Instance.ExecuteQueryReturnTable(sql);
                foreach (DataRow ztRow in ztDt.Rows)
                {
                    // Defaults for a free table: status 0, blank order fields, and YuDingStatus -1
                    // meaning no reservation was found. ZTPeopleNum has no default and stays NULL
                    // for free tables.
                    ztRow["ZT_OrderInfo"] = 0;
                    ztRow["LianTaiMark"] = "";
                    ztRow["KtOperatorID"] = "";
                    ztRow["KaiTaiTime"] = "";
                    ztRow["IsEnterPayQueue"] = 0;
                    ztRow["YuDingStatus"] = -1;
                    // When a table is linked to several orders, only the first matching row
                    // supplies the values below.
                    DataRow[] orderZtRows = zhuoTaiOrders.Select("ZhuoTaiID = '" + ztRow["UID"]?.ToString() + "'");
                    if (orderZtRows.Length > 0)
                    {
                        // Status codes here: 0 = no order, 2 = order open, and 5 = order open with
                        // a non-zero sum of valid settlement amounts (ShiShouMoney). Example:
                        // valid settlements of 30 and 20 sum to 50, so the table gets 5.
                        ztRow["ZT_OrderInfo"] = 2;
                        sql = "SELECT IFNULL(SUM(ShiShouMoney),0)  as ShiShouMoney FROM OrderJieSuan with(nolock) WHERE IsValid = 1 AND OrderID = '" + orderZtRows[0]["OrderID"]?.ToString() + "' ";
                        DataTable payment = DataManager.Instance.ExecuteQueryReturnTable(sql);
                        if (payment.Rows.Count>0 && !object.Equals(payment.Rows[0]["ShiShouMoney"], null) && decimal.Parse(payment.Rows[0]["ShiShouMoney"].ToString())!=decimal.Zero)
                        {
                            ztRow["ZT_OrderInfo"] = 5;
                        }
                        ztRow["LianTaiMark"] = orderZtRows[0]["LianTaiMark"];
                        ztRow["KtOperatorID"] = orderZtRows[0]["WaiterID"];
                        // The order's AddTime is reformatted as the opening time.
                        // Convert.ToDateTime throws if it is NULL, which lands in the catch below.
                        ztRow["KaiTaiTime"] = Convert.ToDateTime(orderZtRows[0]["AddTime"]).ToString("yyyy-MM-dd HH:mm:ss");
                        ztRow["IsEnterPayQueue"] = object.Equals(orderZtRows[0]["IsEnterPayQueue"], null) ? 0 : orderZtRows[0]["IsEnterPayQueue"];
                        ztRow["ZTPeopleNum"] = orderZtRows[0]["ZTPeopleNum"];
                    }
                    // The current CanBie and its business date are looked up again for every table
                    // row. If no CanBie is current, nowCanBie is null, the UID access throws, and
                    // the method returns an empty string.
                    BaseCanBie nowCanBie = CanBieHandler.Instance.GetCurrentCanBieByTime(DateTime.Now);
                    DateTime dtCanBie = CanBieHandler.Instance.GetCanBieDate(DateTime.Now);

                    // Matches reservations whose ZhuoTaiUIDs contain this table's UID anywhere as
                    // a substring, for the current CanBie and business date, ignoring Status 2.
                    // Newest first, so row 0 is the latest.
                    sql = " select * from HisPreordain with(nolock) where ZhuoTaiUIDs like '%" + ztRow["UID"] + "%' and CanBieUID='" + nowCanBie.UID + "' and PreordainDate='" + dtCanBie.ToString("yyyy-MM-dd") + "' AND Status <> 2 Order By AddTime DESC";
                    if (!DataManager.UsingSqlServer)
                    {
                        // The non-SQL Server form wraps PreordainDate in date() so that a stored
                        // value with a time part still equals the plain date string.
                        sql = " select * from HisPreordain with(nolock) where ZhuoTaiUIDs like '%" + ztRow["UID"] + "%' and CanBieUID='" + nowCanBie.UID + "' and date(PreordainDate)='" + dtCanBie.ToString("yyyy-MM-dd") + "' AND Status <> 2 Order By AddTime DESC";
                    }
                    DataTable  dtHisPreordain = DataManager.Instance.ExecuteQueryReturnTable(sql);
                    if (dtHisPreordain.Rows.Count != 0)
                    {
                        ztRow["YuDingStatus"] = dtHisPreordain.Rows[0]["Status"];
                    }

                }
                // Marks every added and edited value as unchanged before the table is converted.
                ztDt.AcceptChanges();
                return SqlLiteHelper.DateTableToJson(ztDt, false);
            } catch (Exception exception) {
                // Any exception is logged with its full text and reported to the client only as an
                // empty string.
                Log.WriteLog("MobileInterface ListAllZhuoTai():\r\n" + exception.ToString());
                return "";
            }
        }

        public string ListAllZhuoTaiNew()
        {
            try
            {
                string exceptTMLC = Settings.GetSystemConfig("WaiMaiBindZhuoTai", "");
                string zhuotaiWhere = "";
                if (!string.IsNullOrWhiteSpace(exceptTMLC))
                {
                    zhuotaiWhere = " AND BaseZhuoTai.UID <> '" + exceptTMLC + "' ";
                }

                // Unlike ListAllZhuoTai, this version left-joins SysTableState and returns
                // TableState, which is 0 when a table has no state row. It adds no ZTPeopleNum
                // column and does not check ztDt for null.
                string sql =
                    "SELECT BaseZhuoTai.*, BaseTingMianLouCeng.TMLCName, BaseTingMianLouCeng.Description as TMLCDesc,IFNULL(SysTableState.TableState,0) AS TableState FROM  BaseZhuoTai with(nolock)  INNER JOIN BaseTingMianLouCeng with(nolock) ON BaseZhuoTai.TMLCID = BaseTingMianLouCeng.UID LEFT JOIN SysTableState with(nolock) on SysTableState.TableID = basezhuotai.UID  WHERE BaseZhuoTai.IsEnable = 1  " +
                    zhuotaiWhere
                    + " AND BaseTingMianLouCeng.IsEnable = 1 AND BaseTingMianLouCeng.UID NOT IN (" +
                    QianTai.GetLocalTMLCIDs() +
                    ") ORDER BY BaseTingMianLouCeng.AddTime,BaseZhuoTai.DisplayID,BaseZhuoTai.ZTName";
                DataTable ztDt = DataManager.Instance.ExecuteQueryReturnTable(sql);

                ztDt.Columns.Add(new DataColumn("ZT_OrderInfo", Type.GetType("System.Int32")));
                ztDt.Columns.Add(new DataColumn("LianTaiMark", Type.GetType("System.String")));
                ztDt.Columns.Add(new DataColumn("KtOperatorID", Type.GetType("System.String")));
                ztDt.Columns.Add(new DataColumn("KaiTaiTime", Type.GetType("System.String")));
                ztDt.Columns.Add(new DataColumn("IsEnterPayQueue", Type.GetType("System.Int32")));
                ztDt.Columns.Add(new DataColumn("YuDingStatus", Type.GetType("System.Int32")));
                sql =
                    "SELECT OrderZhuoTai.*,OrderInfo.LianTaiMark,OrderInfo.IsEnterPayQueue,OrderInfo.Bak3,OrderInfo.OrderShiJiMoney FROM OrderZhuoTai with(nolock) INNER JOIN OrderInfo with(nolock) ON OrderZhuoTai.OrderID = OrderInfo.UID";
                DataTable zhuoTaiOrders = DataManager.Instance.ExecuteQueryReturnTable(sql);
                foreach (DataRow ztRow in ztDt.Rows)
                {
                    ztRow["ZT_OrderInfo"] = 0;
                    ztRow["LianTaiMark"] = "";
                    ztRow["KtOperatorID"] = "";
                    ztRow["KaiTaiTime"] = "";
                    ztRow["IsEnterPayQueue"] = 0;
                    ztRow["YuDingStatus"] = -1;
                    DataRow[] orderZtRows = zhuoTaiOrders.Select("ZhuoTaiID = '" + ztRow["UID"]?.ToString() + "'");
                    if (orderZtRows.Length > 0)
                    {
                        ztRow["ZT_OrderInfo"] = 2;
                        sql =
                            "SELECT IFNULL(SUM(ShiShouMoney),0)  as ShiShouMoney FROM OrderJieSuan with(nolock) WHERE IsValid = 1 AND OrderID = '" +
                            orderZtRows[0]["OrderID"]?.ToString() + "' ";
                        DataTable payment = DataManager.Instance.ExecuteQueryReturnTable(sql);
                        if (payment.Rows.Count > 0 && !object.Equals(payment.Rows[0]["ShiShouMoney"], null) &&
                            decimal.Parse(payment.Rows[0]["ShiShouMoney"].ToString()) != decimal.Zero)
                        {
                            // Both amounts go through Formatter.GetMoneyFormatter before
                            // comparing, so they count as equal when their formatted text matches.
                            // Example: paid 88.00 against an actual total of 88 gives 7 (fully
                            // paid); paid 50 against 88 gives 5.
                            if (Formatter.GetMoneyFormatter(decimal.Parse(payment.Rows[0]["ShiShouMoney"].ToString())) == Formatter.GetMoneyFormatter(decimal.Parse(orderZtRows[0]["OrderShiJiMoney"].ToString())))
                            {
                                ztRow["ZT_OrderInfo"] = 7;
                            }
                            else
                            {
                                ztRow["ZT_OrderInfo"] = 5;
                            }
                        }
                        ztRow["LianTaiMark"] = orderZtRows[0]["LianTaiMark"];
                        ztRow["KtOperatorID"] = orderZtRows[0]["WaiterID"];
                        ztRow["KaiTaiTime"] =
                            Convert.ToDateTime(orderZtRows[0]["AddTime"]).ToString("yyyy-MM-dd HH:mm:ss");
                        ztRow["IsEnterPayQueue"] =
                            object.Equals(orderZtRows[0]["IsEnterPayQueue"], null) ? 0 : orderZtRows[0]["IsEnterPayQueue"];
                    }
                    else
                    {

                        // A table with no order but a TableState equal to
                        // TableStatusEnums.Clearing is also shown with status 5. Convert.ToInt32
                        // is safe here because the join supplies 0 when no state row exists.
                        if (Convert.ToInt32(ztRow["TableState"]) == (int)TableStatusEnums.Clearing)
                        {
                            ztRow["ZT_OrderInfo"] = 5;
                        }
                    }

                    BaseCanBie nowCanBie = CanBieHandler.Instance.GetCurrentCanBieByTime(DateTime.Now);
                    DateTime dtCanBie = CanBieHandler.Instance.GetCanBieDate(DateTime.Now);

                    // Unlike ListAllZhuoTai, this query has no Status filter, no ordering and no
                    // date() variant. YuDingStatus therefore takes the Status of whichever
                    // matching row comes back first.
                    sql = " select * from HisPreordain with(nolock) where ZhuoTaiUIDs like '%" + ztRow["UID"] +
                          "%' and CanBieUID='" + nowCanBie.UID + "' and PreordainDate='" +
                          dtCanBie.ToString("yyyy-MM-dd") + "'";
                    DataTable dtHisPreordain = DataManager.Instance.ExecuteQueryReturnTable(sql);
                    if (dtHisPreordain.Rows.Count != 0)
                    {
                        ztRow["YuDingStatus"] = dtHisPreordain.Rows[0]["Status"];
                    }
                }
                ztDt.AcceptChanges();
                return SqlLiteHelper.DateTableToJson(ztDt, false);
            }
            catch (Exception exception)
            {
                Log.WriteLog("MobileInterface ListAllZhuoTai():\r\n" + exception.ToString());
                return "";
            }
        }

        /// <summary>
        /// 检查本地数据库是否需要更新
        /// </summary>
        /// <returns>返回0表示数据已更新，无需下载，返回1表示数据需要更新</returns>
        public int CheckNeedUpdate(string lastUpdateTime)
        {
            try
            {
                string tableName = "";
                // When the IsUseShiTeJia setting is "1", the two promotion tables are added to the
                // union so that their edits also trigger a download.
                if (Settings.GetSystemConfig("IsUseShiTeJia", "0").Equals("1"))
                {
                    tableName += "  union   select max(UpdateTime) time from BaseDishCuXiao   union   select max(UpdateTime) time from BaseDishCuXiaoDetail ";
                }
                // An unparsable lastUpdateTime throws here, and the catch turns that into 1
                // (update needed).
                DateTime dtUp = DateTime.Parse(lastUpdateTime);
                // Takes the newest UpdateTime across all listed base tables as the server's data
                // version.
                string sql = "select MAX(time) time from   ( select max(UpdateTime) time from BaseTingMianLouCeng   union  select max(UpdateTime) time from BaseXiaoFeiLeiXing   union   select max(UpdateTime) time from BaseXiaoFeiLeiXingDetail   union   select max(UpdateTime) time from SysGroupUser   union   select max(UpdateTime) time from BaseDishType   union   select max(UpdateTime) time from BaseDish   union   select max(UpdateTime) time from BaseZuoFa   union   select max(UpdateTime) time from BaseKouWei   union   select max(UpdateTime) time from BaseDictionary   union   select max(UpdateTime) time from BaseDishZuoFa   union   select max(UpdateTime) time from BaseCanBie   union   select max(UpdateTime) time from BaseZheKouTemplate " + tableName + "  ) AS t";
                DateTime dtServer = DateTime.Parse("1949-10-01");
                DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql);
                if (dt.Rows.Count > 0)
                {
                    // If every table's UpdateTime is NULL, MAX returns NULL and Convert.ToDateTime
                    // throws on DBNull, so the catch again returns 1.
                    dtServer = Convert.ToDateTime(dt.Rows[0]["time"]);
                }
                // The client is stale when its timestamp is earlier than or equal to the server's.
                // Equal timestamps therefore still return 1 and cause a download, and only a
                // strictly later client time returns 0.
                if (dtUp.CompareTo(dtServer) <= 0)
                {
                    return 1;// 表已经更新过了
                }
                return 0;
            }
            catch
            {
                // Any failure errs toward asking the client to download again.
                return 1;
            }
        }

        public string GetOperatorByPwd(string Operator_Code, string Operator_Password)
        {
            // Both inputs are trimmed, and a null argument throws at Trim. The password is
            // encrypted with EncryptorManager.RSAEncrypt and compared with the stored value, so
            // stored passwords must have been written the same way, as ResetGroupUserPassWord
            // does.
            string strSQLOperator = "SELECT * FROM SysGroupUser with(nolock) WHERE UserID = '" + Operator_Code.Trim().Replace("'", "''") + "' AND Password = '" + EncryptorManager.RSAEncrypt(Operator_Password.Trim()).Replace("'", "''") + "'";

            DataTable dtOperator = DataManager.Instance.ExecuteQueryReturnTable(strSQLOperator);
            if (dtOperator.Rows.Count > 0)
            {
                // Returns the first matching user row as a JSON object of column/value pairs, or
                // an empty string when the code and password match nothing.
                return JsonTool.Serialize(EntityTool.ToDictionary(dtOperator.Rows[0]));
            }
            return "";
        }

        public string ResetGroupUserPassWord(string Operator_UID, string Operator_Password)
        {

            // Writes the trimmed, RSAEncrypt-encrypted password, the same form GetOperatorByPwd
            // compares against. The result is reported as the strings "true" or "false".
            string strSQLOperator = "UPDATE SysGroupUser set Password = '" + EncryptorManager.RSAEncrypt(Operator_Password.Trim()).Replace("'", "''") + "' WHERE UID = '" + Operator_UID.Trim().Replace("'", "''") + "' ";

            if (DataManager.Instance.ExecuteNonQuery(strSQLOperator))
            {
                return "true";
            }
            return "false";
        }
        
        public string GetEncryptString(string content)
        {
            return RSAEncryptManager.EncryptStringUtf8(content);
        }

        /// <summary>
        /// Expects a JSON array of strings. Each element is encrypted in place with
        /// RSAEncryptManager.EncryptStringUtf8, and the array is returned with its order unchanged.
        /// </summary>
        public string GetEncryptStrings(string content)
        {
            List<string> sArr = JsonTool.Deserialize<List<string>>(content);
            for (int i = 0; i < sArr.Count; i++)
            {
                sArr[i] = RSAEncryptManager.EncryptStringUtf8(sArr[i]);
            }
            return JsonTool.Serialize(sArr);
        }

        public string GetZhuoTaiInfo(string zhuoTaiID)
        {
            string strSQL = "SELECT BaseZhuoTai.*, BaseTingMianLouCeng.TMLCName, BaseTingMianLouCeng.Description as TMLCDesc FROM  BaseZhuoTai with(nolock)  INNER JOIN BaseTingMianLouCeng with(nolock) ON BaseZhuoTai.TMLCID = BaseTingMianLouCeng.UID WHERE BaseZhuoTai.UID = '" + zhuoTaiID?.Replace("'", "''") + "'";

            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(strSQL);

            // These columns are added to the query result and filled below. GuQingInfo receives
            // whatever GetNowGuQingCaiPin("") returns.
            dt.Columns.Add(new DataColumn("ZT_OrderInfo", Type.GetType("System.Int32")));
            dt.Columns.Add(new DataColumn("GuQingInfo", Type.GetType("System.String")));
            dt.Columns.Add(new DataColumn("IsEnterPayQueue", Type.GetType("System.Int32")));

            strSQL = "SELECT OrderZhuoTai.*,OrderInfo.IsEnterPayQueue FROM OrderZhuoTai with(nolock) INNER JOIN OrderInfo with(nolock) ON OrderZhuoTai.OrderID = OrderInfo.UID WHERE ZhuoTaiID = '" + zhuoTaiID?.Replace("'", "''") + "'";

            DataTable dtOrder = DataManager.Instance.ExecuteQueryReturnTable(strSQL);
            // A found table with at least one linked order gets status 2 and that order's
            // IsEnterPayQueue. Otherwise it gets 0, and "0" is converted into the Int32 column.
            if (dt.Rows.Count > 0 && dtOrder.Rows.Count > 0)
            {
                dt.Rows[0]["ZT_OrderInfo"] = 2;
                dt.Rows[0]["IsEnterPayQueue"] = dtOrder.Rows[0]["IsEnterPayQueue"];
            }
            else
            {
                dt.Rows[0]["ZT_OrderInfo"] = 0;
                dt.Rows[0]["IsEnterPayQueue"] = "0";
            }
            dt.Rows[0]["GuQingInfo"] = GetNowGuQingCaiPin("");

            return JsonTool.Serialize(EntityTool.ToDictionary(dt.Rows[0]));
        }

        /// <summary>
        /// 开台正式方法
        /// </summary>
        /// <param name="tmlcID"></param>
        /// <param name="zhuoTaiIDs"></param>
        /// <param name="totalPeopleNum"></param>
        /// <param name="operatorID"></param>
        /// <param name="hispreordainID"></param> 
        /// <returns></returns>
        public string KaiTaiNewNoAutoConsume(string tmlcID, string zhuoTaiIDs, string totalPeopleNum,
                            string operatorID, string hispreordainID)
        {
            // Same call as KaiTaiNew except that the last argument passed to KaiTaiNewToTransfer
            // is false instead of true.
            return KaiTaiNewToTransfer(tmlcID, zhuoTaiIDs, totalPeopleNum, operatorID, hispreordainID, false);
        }

        /// <summary>
        /// 开台正式方法
        /// 
        /// </summary>
        /// <param name="tmlcID"></param>
        /// <param name="zhuoTaiIDs"></param>
        /// <param name="totalPeopleNum"></param>
        /// <param name="operatorID">当前开台操作员,orderInfo 的业务员</param>
        /// <param name="hispreordainID"></param> 
        /// <returns></returns>
        public string KaiTaiNew(string tmlcID, string zhuoTaiIDs, string totalPeopleNum,
            string operatorID, string hispreordainID)
        {
            // Passes the same arguments on to KaiTaiNewToTransfer with the last argument set to
            // true.
            return KaiTaiNewToTransfer(tmlcID, zhuoTaiIDs, totalPeopleNum, operatorID, hispreordainID,true);
        }


        /// <summary>
        /// 检查当前桌台的账单是否存在 - 添加多个桌台时可能会存在原已开台的多个桌台之一已经开台，这时应该提示不要开台，直接点菜就可以了
        /// </summary>
        /// <param name="zhuoTaiIDs">桌台ID, 可以是多个</param>
        /// <returns></returns>
        protected bool CheckExistKaiTai(string zhuoTaiIDs)
        {
            // Accepts both the ASCII comma and the full-width comma as separators and drops empty
            // pieces. Example: "A,，B" gives A and B, which become 'A','B' after quoting.
            string[] ztIDs = zhuoTaiIDs.Split(new char[] { ',', '，' }, StringSplitOptions.RemoveEmptyEntries);
            string ztIDString = "";
            foreach (string ztId in ztIDs)
            {
                if (!string.IsNullOrWhiteSpace(ztIDString))
                {
                    ztIDString += ",";
                }
                ztIDString += "'" + ztId.Replace("'", "''") + "'";
            }
            // With no usable IDs, the method answers false without querying.
            if (string.IsNullOrWhiteSpace(ztIDString))
            {
                return false;
            }
            string sql = "SELECT Count(UID) as c FROM  OrderZhuoTai with(nolock) WHERE ZhuoTaiID IN (" + ztIDString + ")";
            // Returns true as soon as any listed table already has a row in OrderZhuoTai.
            int count = Convert.ToInt32(DataManager.Instance.ExecuteScalar(sql));
            return count > 0;
        }
    }
}
