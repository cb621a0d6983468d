/*
 * Builds three kinds of store reports and hands each one to PrintMethod for printing: the YingYe
 * summary, the XiaoShouDan report and the PrintTuiDanZengSong detail. Each public entry point
 * widens its dates through CanBieHandler.GetDayIntervalBaseCanBie (for XiaoShouDan only when
 * typeValue is "0"), may check that no unfinished OrderBanCi falls in the range, and then passes
 * the range on. YingYe data comes either from the server over HTTP or from GenerateYingYeData.
 * GenerateYingYeData fills a YingYeData from a series of SQL aggregates that all share one WHERE
 * fragment built from the dates, the sort mode and the meal period. Exceptions raised while YingYe
 * data is generated are logged, and the caller sees the generic no-data failure.
 */
using Com.Dalvedex.Data;
using Com.Dalvedex.Common;
using Com.Dalvedex.Print;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Com.Dalvedex.Handlers
{
    /// <summary>
    /// Declares no fields, so calls share no state through an instance; the store comes from
    /// UserManager.CurrentStoreID each time a query is built.
    /// </summary>
    public class ReportHandler
    {
        //营业回收报表
        #region  营业回收报表

        //营业回收报表打印前置条件检测
        private HandleResult CheckYingYePrintCondition(DateTime begin, DateTime end)
        {
            HandleResult result = new HandleResult();
            // Runs the check only when this setting reads "1", with "1" passed as the default; any
            // other value skips straight to the pass result.
            if (Settings.GetSystemConfig("IsCheckWeiJieBanCiForPrintYingYeDanJu", "1") == "1")
            {
                // Any OrderBanCi row with IfJieBan = 0 whose StartTime lies inside begin..end,
                // both bounds included, blocks the print; a row that started before begin is not
                // counted even if it is still open.
                if (EntityTool.GetEntityListExtra<OrderBanCi>(
                        "SELECT * FROM OrderBanCi WHERE IfJieBan = 0 AND StartTime >= '" +
                        begin.ToString("yyyy-MM-ddTHH:mm:ss") + "' AND StartTime <= '" +
                        end.ToString("yyyy-MM-ddTHH:mm:ss") + "'").Count > 0)
                {
                    result.SetFail("存在未结班的班次，请等待全部班次结班后再打印！");
                    return result;
                }
            }
            // ResultCode 0 is the pass signal; callers compare ResultCode with 0, so a failure is
            // seen only through the non-zero code that SetFail leaves.
            result.ResultCode = 0;
            return result;
        }

        //销售单报表打印前置条件检测
        private HandleResult CheckXiaoShouDanPrintCondition(DateTime begin, DateTime end)
        {
            HandleResult result = new HandleResult();
            // Same test as CheckYingYePrintCondition, but it is gated by the
            // IsCheckWeiJieBanCiForPrintXiaoShouDanJu setting.
            if (Settings.GetSystemConfig("IsCheckWeiJieBanCiForPrintXiaoShouDanJu", "1") == "1")
            {
                if (EntityTool.GetEntityListExtra<OrderBanCi>(
                        "SELECT * FROM OrderBanCi WHERE IfJieBan = 0 AND StartTime >= '" +
                        begin.ToString("yyyy-MM-ddTHH:mm:ss") + "' AND StartTime <= '" +
                        end.ToString("yyyy-MM-ddTHH:mm:ss") + "'").Count > 0)
                {
                    result.SetFail("存在未结班的班次，请等待全部班次结班后再打印！");
                    return result;
                }
            }
            result.ResultCode = 0;
            return result;
        }

        /// <summary>
        /// sortMode 0 filters orders on JieSuanTime and any other value filters on AddTime;
        /// isOnLine chooses server data over local SQL. On success Data holds PrintMethod's output,
        /// and on failure the result holds a message.
        /// </summary>
        public HandleResult PrintYingYeReport(DateTime beginQueryDate, DateTime endQueryDate, string cbID, int sortMode,
            // 0 业务时间 1  开台时间
            bool isOnLine)
        {
            HandleResult result = new HandleResult();
            YingYeData yingYeInfo = null;
            DateTime temp;

            // Only the first bound computed for beginQueryDate is kept, and the next call keeps
            // only the second bound computed for endQueryDate; passing the same moment twice, as
            // the Today and Yesterday wrappers do, gives the whole interval for that moment.
            CanBieHandler.Instance.GetDayIntervalBaseCanBie(beginQueryDate, out beginQueryDate, out temp);
            CanBieHandler.Instance.GetDayIntervalBaseCanBie(endQueryDate, out temp, out endQueryDate);
            // 检查打印前置条件
            HandleResult checkResult = CheckYingYePrintCondition(beginQueryDate, endQueryDate);
            // Stops before any data query when an unfinished OrderBanCi lies in the widened range.
            if (checkResult.ResultCode != 0)
            {
                result.SetFail(checkResult.Message);
                return result;
            }
            try
            {
                if (isOnLine)
                {
                    // 线上数据生成 因为不能保证服务器一定正常连接 所以单独起线程异步执行 并设置超时时间 在超时时间前未返回则认为失败
                    var onlineDataGenerate = System.Threading.Tasks.Task.Factory.StartNew(
                        () => GenerateYingYeInfoOnline(beginQueryDate, endQueryDate, cbID, sortMode));
                    // Wait blocks this thread until the task ends; the time bound on the request
                    // is the 20000 value given to WebTool.GetHttpResult. If the task throws, Wait
                    // raises an AggregateException that the catch below logs.
                    onlineDataGenerate.Wait();
                    HandleResult  handleResult = onlineDataGenerate.Result;
                    if (!handleResult.CompleteSuccess)
                    {
                        result.SetFail(handleResult.Message);
                        return result;
                    }
                    // If Data is not a YingYeData, the as-cast yields null, and the null check
                    // after the try reports that no data was generated.
                    yingYeInfo = handleResult.Data as YingYeData;
                }
                else
                {
                    // Local path: every aggregate is read from this machine's database through
                    // DataManager and EntityTool.
                    yingYeInfo = GenerateYingYeData(beginQueryDate, endQueryDate, cbID, sortMode);
                }
                
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed. yingYeInfo stays null because it is assigned
                // only after generation returns, so the user gets the generic no-data message
                // instead of the exception.
                Log.WriteLog("ReportHandler PrintYingYeReport():\r\n"+ex.ToString());
            }

            // A range with zero orders fails even if other fields were filled; orderCount comes
            // from COUNT(UID) over HisOrderInfo.
            if (yingYeInfo == null || yingYeInfo.orderCount == 0)
            {
                result.SetFail("未生成营业数据");
                return result;
            }

            // PrintMethod receives the widened range that the queries used, not the caller's
            // original dates; only realResult.Data is passed on.
            var realResult = new PrintMethod().GenerateYingYeReport(beginQueryDate, endQueryDate, yingYeInfo);
            result.Data = realResult.Data;
            result.CompleteSuccess = true;
            return result;
        }

        /// <summary>
        /// Passes the current moment as both bounds, so the report covers the interval
        /// CanBieHandler computes for now.
        /// </summary>
        public HandleResult PrintTodayYingYeReport(string cbID, int sortMode,bool isOnLine)
        {
            DateTime now = DateTime.Now;
            return PrintYingYeReport(now, now, cbID, sortMode, isOnLine);
        }



        /// <summary>
        /// Same as the today variant, but for the moment 24 hours earlier. At 01:00, for example,
        /// this becomes 01:00 of the previous calendar day, and the interval computed for that
        /// moment decides which day is reported.
        /// </summary>
        public HandleResult PrintYesterdayYingYeReport(string cbID, int sortMode,bool isOnLine)
        {
            DateTime now = DateTime.Now.AddDays(-1);
            return PrintYingYeReport(now, now, cbID, sortMode,isOnLine);
        }



        /// <summary>
        /// Builds one WHERE fragment (a date range on JieSuanTime or AddTime plus an optional
        /// time-of-day window) and appends it to every query below, so each query must name the
        /// table HisOrderInfo exactly for the fragment to bind. Scalars go straight into
        /// yingYeInfo, and list results are stored as Base64 text. Queries before the deposit
        /// section have no catch of their own, so their exceptions reach the caller.
        /// </summary>
        private YingYeData GenerateYingYeData(DateTime beginQueryDate, DateTime endQueryDate, string cbID,
            // 查询日期条件：
            int sortMode)// 0 业务时间 1  开台时间
        {
            YingYeData yingYeInfo = new YingYeData();
            int currentStoreID = UserManager.CurrentStoreID;
            BaseCanBie canBieInfo = null;
            // Label used when no meal-period filter applies; it is replaced by the trimmed CBName
            // only when a BaseCanBie is found.
            yingYeInfo.cb = "全部餐别";
            // cbID "0" means no meal-period filter. Any other id is looked up, and if the lookup
            // yields null the report runs unfiltered under the all-periods label.
            if (cbID != "0")
            {
                canBieInfo = CanBieHandler.Instance.GetBaseCanBie(cbID);
            }

            string sql;
            string where = "";
            // Only 0 selects JieSuanTime; every other sortMode value, not just 1, takes the else
            // branch and filters on AddTime.
            if (sortMode == 0) //业务时间
            {
                // 日期条件
                where = " AND HisOrderInfo.JieSuanTime >= '" + beginQueryDate.ToString("yyyy-MM-ddTHH:mm:ss") +
                        "' AND HisOrderInfo.JieSuanTime <= '" + endQueryDate.ToString("yyyy-MM-ddTHH:mm:ss") + "' ";

                // 餐别条件
                if (canBieInfo != null)
                {
                    yingYeInfo.cb = canBieInfo.CBName.Trim();
                    // sqlserver 与mysql的语法区别
                    string start = canBieInfo.StartTime.ToString("HH:mm:ss");
                    string end = canBieInfo.EndTime.ToString("HH:mm:ss");

                    // Window within one day: start <= end gives an inclusive AND range, for
                    // example 11:00:00 to 14:00:00. The branch is chosen by comparing StartTime
                    // and EndTime as full DateTime values, while only their HH:mm:ss text goes
                    // into the SQL.
                    if (canBieInfo.StartTime <= canBieInfo.EndTime)
                    {
                        // On SQL Server, CONVERT style 108 renders hh:mi:ss; the other engine uses
                        // time(). In both cases the column is compared with the HH:mm:ss strings.
                        if (!DataManager.UsingSqlServer)
                        {
                            where += " AND time(HisOrderInfo.JieSuanTime) >= '" + start +
                                     "' AND time(HisOrderInfo.JieSuanTime) <= '" + end + "'";
                        }
                        else
                        {
                            where += " AND convert(char(10),HisOrderInfo.JieSuanTime,108) >= '" + start +
                                     "' AND convert(char(10),HisOrderInfo.JieSuanTime,108) <= '" + end + "'";
                        }
                    }
                    else // start>end 跨天
                    {
                        // Window past midnight, for example 22:00:00 to 02:00:00: a time of 23:30
                        // or 01:15 passes and 12:00 fails. The parentheses keep the OR inside the
                        // fragment; without them the OR would bypass the date range and the store
                        // filter.
                        if (!DataManager.UsingSqlServer)
                        {
                            where += " AND (time(HisOrderInfo.JieSuanTime) >= '" + start +
                                     "' OR time(HisOrderInfo.JieSuanTime) <= '" + end + "')";
                        }
                        else
                        {
                            where += " AND (convert(char(10),HisOrderInfo.JieSuanTime,108) >= '" + start +
                                     "' OR convert(char(10),HisOrderInfo.JieSuanTime,108) <= '" + end + "')";
                        }
                    }
                }
            }
            else // sortMode==1 开台时间
            {
                // 日期条件
                where = " AND HisOrderInfo.AddTime >= '" + beginQueryDate.ToString("yyyy-MM-ddTHH:mm:ss") +
                        "' AND HisOrderInfo.AddTime <= '" + endQueryDate.ToString("yyyy-MM-ddTHH:mm:ss") + "' ";

                // 餐别条件
                if (canBieInfo != null)
                {
                    // Mirrors the JieSuanTime branch for AddTime; a change to the meal-period
                    // logic has to be made in both branches and again in the deposit filters
                    // further down.
                    yingYeInfo.cb = canBieInfo.CBName.Trim();
                    // sqlserver 与mysql的语法区别
                    string start = canBieInfo.StartTime.ToString("HH:mm:ss");
                    string end = canBieInfo.EndTime.ToString("HH:mm:ss");

                    if (canBieInfo.StartTime <= canBieInfo.EndTime)
                    {
                        if (!DataManager.UsingSqlServer)
                        {
                            where += " AND time(HisOrderInfo.AddTime) >= '" + start +
                                     "' AND time(HisOrderInfo.AddTime) <= '" + end + "'";
                        }
                        else
                        {
                            where += " AND convert(char(10),HisOrderInfo.AddTime,108) >= '" + start +
                                     "' AND convert(char(10),HisOrderInfo.AddTime,108) <= '" + end + "'";
                        }
                    }
                    else // start>end 跨天
                    {
                        if (!DataManager.UsingSqlServer)
                        {
                            where += " AND (time(HisOrderInfo.AddTime) >= '" + start +
                                     "' OR time(HisOrderInfo.AddTime) <= '" + end + "')";
                        }
                        else
                        {
                            where += " AND (convert(char(10),HisOrderInfo.AddTime,108) >= '" + start +
                                     "' OR convert(char(10),HisOrderInfo.AddTime,108) <= '" + end + "')";
                        }
                    }
                }
            }

            // 人数，桌台数
            sql = "SELECT COUNT(HisOrderZhuoTai.ZhuoTaiID) AS zt, IFNULL(SUM(HisOrderZhuoTai.ZTPeopleNum),0) AS pnum FROM " +
                        " HisOrderZhuoTai INNER JOIN HisOrderInfo ON HisOrderZhuoTai.OrderID = HisOrderInfo.UID " +
                        " WHERE HisOrderZhuoTai.StoreID = " + currentStoreID + where;

            // Counts HisOrderZhuoTai rows and sums ZTPeopleNum; IFNULL turns the SUM of an empty
            // set into 0 so Convert.ToInt32 never meets a database null.
            Dictionary<string, object> yingYeInfoBaseDic = EntityTool.ToDictionary(sql);
            // The keys must match the SQL aliases pnum and zt exactly; with a renamed alias the
            // dictionary indexer would throw.
            yingYeInfo.sumPeopleNum = Convert.ToInt32(yingYeInfoBaseDic["pnum"]);
            yingYeInfo.sumZhuoTaiNum = Convert.ToInt32(yingYeInfoBaseDic["zt"]);


            // 折扣，有面，抹零，营业/未折扣金额，营业额..
            sql =
                "SELECT IFNULL(SUM(HisOrderInfo.OrderShiJiMoney),0) AS TotalYingYe,COUNT(UID) AS C ,IFNULL(SUM(HisOrderInfo.OrderZheKouMoney),0) AS TotalZheKou,IFNULL(SUM(HisOrderInfo.OrderYouMianMoney),0) AS TotalYouMian,IFNULL(SUM(HisOrderInfo.OrderMoLingMoney),0) AS TotalMoLing,IFNULL(SUM(HisOrderInfo.FanJieSuanNum),0) AS FanJieSuanNum " +
                "FROM " +
                " HisOrderInfo " +
                " WHERE HisOrderInfo.StoreID = " + currentStoreID + where;

            // When IsFenTanFeiShiShou is "1", TotalYingYe is summed from OrderFenTanShiShouMoney
            // instead of OrderShiJiMoney. Every alias stays the same, so the reads below need no
            // change.
            if (Settings.GetSystemConfig("IsFenTanFeiShiShou", "0").Equals("1"))
            {
                sql =
                    "SELECT IFNULL(SUM(HisOrderInfo.OrderFenTanShiShouMoney),0) AS TotalYingYe,COUNT(UID) AS C ,IFNULL(SUM(HisOrderInfo.OrderZheKouMoney),0) AS TotalZheKou,IFNULL(SUM(HisOrderInfo.OrderYouMianMoney),0) AS TotalYouMian,IFNULL(SUM(HisOrderInfo.OrderMoLingMoney),0) AS TotalMoLing,IFNULL(SUM(HisOrderInfo.FanJieSuanNum),0) AS FanJieSuanNum " +
                    "FROM " +
                    " HisOrderInfo " +
                    " WHERE HisOrderInfo.StoreID = " + currentStoreID + where;
            }


            // Order-level totals: COUNT(UID) becomes orderCount, and the ZheKou, YouMian, MoLing
            // and FanJieSuanNum sums come from the same HisOrderInfo rows.
            Dictionary<string, object>
                yingYeInfoAboutDic = EntityTool.ToDictionary(sql); // 折扣，应收，文议，抹零，营业额 ..

            // Dish-level discount total over HisOrderZhuoTaiDish rows whose ZheKouParam is below
            // 100; it is stored as ZKMoney, apart from the order-level TotalZheKou.
            string zkSelectSql = @" SELECT IFNULL(SUM(HisOrderZhuoTaiDish.DishZheKouMoney),0) AS ZKMoney " +
                                     @" FROM " +
                                     " HisOrderInfo with(nolock) " +
                                     " INNER JOIN HisOrderZhuoTaiDish with(nolock) ON HisOrderZhuoTaiDish.OrderID=HisOrderInfo.UID " + @" WHERE HisOrderZhuoTaiDish.StoreID = " + currentStoreID +
                                     @" AND HisOrderZhuoTaiDish.ZheKouParam < 100 " + where;
            // ExecuteScalar's value goes through Convert.ToDecimal; IFNULL keeps an empty result
            // at 0.
            var tmpZK = Formatter.GetMoneyFormatter(
                Convert.ToDecimal(DataManager.Instance.ExecuteScalar(zkSelectSql)));

            // Kept in a local because the per-person and per-table averages below divide it.
            var yingYeSum = Formatter.GetMoneyFormatter(Convert.ToDecimal(yingYeInfoAboutDic["TotalYingYe"]));
            yingYeInfo.orderCount = Convert.ToInt32(yingYeInfoAboutDic["C"]);
            yingYeInfo.totalZheKou = Formatter.GetMoneyFormatter(Convert.ToDecimal(yingYeInfoAboutDic["TotalZheKou"]));
            yingYeInfo.ZKMoney = tmpZK;
            yingYeInfo.totalYouMian = Formatter.GetMoneyFormatter(Convert.ToDecimal(yingYeInfoAboutDic["TotalYouMian"]));
            yingYeInfo.totalMoLing = Formatter.GetMoneyFormatter(Convert.ToDecimal(yingYeInfoAboutDic["TotalMoLing"]));
            yingYeInfo.totalYingYe = yingYeSum;
            yingYeInfo.fanJieSuanNum = Convert.ToInt32(yingYeInfoAboutDic["FanJieSuanNum"]);

            // 均价
            if (yingYeInfo.sumPeopleNum > 0)
            {
                // Guarded by sumPeopleNum > 0, so an empty range yields 0 instead of a division by
                // zero; for example, 1000 over 8 diners gives 125.
                yingYeInfo.renJunXiaoFei = yingYeSum / yingYeInfo.sumPeopleNum; // 营业额 / 就餐人数 
            }
            else
            {
                yingYeInfo.renJunXiaoFei = 0;
            }

            if (yingYeInfo.sumZhuoTaiNum > 0)
            {
                // Same guard for tables: 1000 over 4 HisOrderZhuoTai rows gives 250.
                yingYeInfo.zhuoJunXiaoFei = yingYeSum / yingYeInfo.sumZhuoTaiNum; // 营业额 / 就餐桌台数
            }
            else
            {
                yingYeInfo.zhuoJunXiaoFei = 0;
            }


            // 赠送，退菜
            sql =
                "select IFNULL(sum(HisOrderZhuoTaiDish.DishZengSongNum * HisOrderZhuoTaiDish.DishPrice),0) as ZengSongMoney from HisOrderZhuoTaiDish inner JOIN " + 
                "HisOrderInfo ON HisOrderZhuoTaiDish.OrderID = HisOrderInfo.UID WHERE HisOrderZhuoTaiDish.StoreID = " + currentStoreID + " AND HisOrderZhuoTaiDish.DishZengSongNum <> 0 " + where;


            // Gift value is quantity times list price; DishZengSongNum 2 at DishPrice 38 adds 76.
            yingYeInfo.orderZengSongMoney =
                Formatter.GetMoneyFormatter(Convert.ToDecimal(DataManager.Instance.ExecuteScalar(sql)));

            sql =
                "select IFNULL(sum(HisOrderZhuoTaiDish.DishTuiCaiNum * HisOrderZhuoTaiDish.DishPrice),0) as TuiCaiMoney from HisOrderZhuoTaiDish inner JOIN " +
                "HisOrderInfo ON HisOrderZhuoTaiDish.OrderID = HisOrderInfo.UID WHERE HisOrderZhuoTaiDish.StoreID = " + currentStoreID + " AND HisOrderZhuoTaiDish.DishTuiCaiNum <> 0 " + where;


            // Value of DishTuiCaiNum lines, using the same quantity × DishPrice formula.
            yingYeInfo.orderTuiCaiMoney =
                Formatter.GetMoneyFormatter(Convert.ToDecimal(DataManager.Instance.ExecuteScalar(sql)));
            #region 按类别统计菜品收入金额

            // Default per-category income. Non-package lines contribute their own DishTotalMoney.
            // Package lines (IsPackage = 1) are replaced by their HisOrderPackageDishDetail rows,
            // so each component counts under its own dish's category. The outer GROUP BY merges
            // both parts, and dishes with no category fall under UID '' with the fallback name.
            sql =
@" SELECT S.UID, S.Name as StatisticsName, SUM(S.M) as DishTotalMoney FROM 
 (
 SELECT IFNULL(BaseDishStatisticsType.UID, '') UID, IFNULL(BaseDishStatisticsType.StatisticsName, '系统') Name,BaseDishStatisticsType.StatisticsCode,SUM(HisOrderZhuoTaiDish.DishTotalMoney) as M 
 FROM HisOrderInfo 
 JOIN HisOrderZhuoTaiDish 
  ON HisOrderInfo.UID = HisOrderZhuoTaiDish.OrderID 
 JOIN BaseDish  
  ON HisOrderZhuoTaiDish.DishID = BaseDish.UID 
 LEFT JOIN BaseDishStatisticsType  
  ON BaseDish.StatisticsTypeID = BaseDishStatisticsType.UID 
 WHERE HisOrderZhuoTaiDish.StoreID = " + currentStoreID + @" AND HisOrderZhuoTaiDish.IsPackage = 0 " + where + @"
 GROUP BY BaseDishStatisticsType.UID, BaseDishStatisticsType.StatisticsName,BaseDishStatisticsType.StatisticsCode 
 UNION ALL  
 SELECT IFNULL(BaseDishStatisticsType.UID, '') UID, IFNULL(BaseDishStatisticsType.StatisticsName, '系统') Name,BaseDishStatisticsType.StatisticsCode,
 SUM(HisOrderPackageDishDetail.DishTotalMoney) as M 
 FROM HisOrderInfo 
 JOIN HisOrderZhuoTaiDish 
  ON HisOrderInfo.UID = HisOrderZhuoTaiDish.OrderID 
 JOIN HisOrderPackageDishDetail 
  ON HisOrderZhuoTaiDish.UID = HisOrderPackageDishDetail.OrderZhuoTaiDishID 
 JOIN BaseDish  
  ON HisOrderPackageDishDetail.DishID = BaseDish.UID 
 LEFT JOIN BaseDishStatisticsType  
  ON BaseDish.StatisticsTypeID = BaseDishStatisticsType.UID 
 WHERE HisOrderPackageDishDetail.StoreID = " + currentStoreID + @" AND HisOrderZhuoTaiDish.IsPackage = 1 " + where + @"
 GROUP BY BaseDishStatisticsType.UID, BaseDishStatisticsType.StatisticsName,BaseDishStatisticsType.StatisticsCode 
 ) S 
 GROUP BY S.UID, S.Name,S.StatisticsCode 
 ORDER BY S.StatisticsCode ";



            // Each of the next three settings overwrites sql outright, so when several are "1" the
            // last one checked wins: YYBBDishTypePrintContainZS, then IsFenTanFeiShiShou, then
            // this one. This variant prices package components at list value (package DishNum ×
            // component DishNum × DishPrice) and adds a third part for gifted dishes.
            if (Settings.GetSystemConfig("IsZsAndPackageDifferenceShowAsYouHui", "0").Equals("1"))
            {
                // 赠送和套餐菜品区分成优惠菜品  不属于任何菜品类别
                // 统计对象增加赠送菜品
                sql =
                    @" SELECT S.UID, S.Name as StatisticsName, SUM(S.M) as DishTotalMoney FROM 
 (
 SELECT IFNULL(BaseDishStatisticsType.UID, '') UID, IFNULL(BaseDishStatisticsType.StatisticsName, '系统') Name,BaseDishStatisticsType.StatisticsCode,SUM(HisOrderZhuoTaiDish.DishTotalMoney) as M 
 FROM HisOrderInfo 
 JOIN HisOrderZhuoTaiDish 
  ON HisOrderInfo.UID = HisOrderZhuoTaiDish.OrderID 
 JOIN BaseDish  
  ON HisOrderZhuoTaiDish.DishID = BaseDish.UID 
 LEFT JOIN BaseDishStatisticsType  
  ON BaseDish.StatisticsTypeID = BaseDishStatisticsType.UID 
 WHERE HisOrderZhuoTaiDish.StoreID = " + currentStoreID + @" AND HisOrderZhuoTaiDish.IsPackage = 0 " + where + @"
 GROUP BY BaseDishStatisticsType.UID, BaseDishStatisticsType.StatisticsName,BaseDishStatisticsType.StatisticsCode 
 UNION ALL  
 SELECT IFNULL(BaseDishStatisticsType.UID, '') UID, IFNULL(BaseDishStatisticsType.StatisticsName, '系统') Name,BaseDishStatisticsType.StatisticsCode,
 SUM(HisOrderZhuoTaiDish.DishNum* HisOrderPackageDishDetail.DishNum*HisOrderPackageDishDetail.DishPrice) as M 
 FROM HisOrderInfo 
 JOIN HisOrderZhuoTaiDish 
  ON HisOrderInfo.UID = HisOrderZhuoTaiDish.OrderID 
 JOIN HisOrderPackageDishDetail 
  ON HisOrderZhuoTaiDish.UID = HisOrderPackageDishDetail.OrderZhuoTaiDishID 
 JOIN BaseDish  
  ON HisOrderPackageDishDetail.DishID = BaseDish.UID 
 LEFT JOIN BaseDishStatisticsType  
  ON BaseDish.StatisticsTypeID = BaseDishStatisticsType.UID 
 WHERE HisOrderPackageDishDetail.StoreID = " + currentStoreID + @" AND HisOrderZhuoTaiDish.IsPackage = 1 " + where + @"
 GROUP BY BaseDishStatisticsType.UID, BaseDishStatisticsType.StatisticsName,BaseDishStatisticsType.StatisticsCode 
 UNION ALL  
 SELECT IFNULL(BaseDishStatisticsType.UID, '') UID, IFNULL(BaseDishStatisticsType.StatisticsName, '系统') Name,BaseDishStatisticsType.StatisticsCode,  
 SUM(HisOrderZhuoTaiDish.DishZengSongNum * HisOrderZhuoTaiDish.DishPrice) as M 
 FROM HisOrderInfo 
 JOIN HisOrderZhuoTaiDish 
  ON HisOrderInfo.UID = HisOrderZhuoTaiDish.OrderID 
 JOIN BaseDish  
  ON HisOrderZhuoTaiDish.DishID = BaseDish.UID 
 LEFT JOIN BaseDishStatisticsType  
  ON BaseDish.StatisticsTypeID = BaseDishStatisticsType.UID 
 WHERE HisOrderZhuoTaiDish.StoreID = " + currentStoreID + where +
            @" AND HisOrderZhuoTaiDish.DishZengSongNum > 0 
 GROUP BY BaseDishStatisticsType.UID, BaseDishStatisticsType.StatisticsName,BaseDishStatisticsType.StatisticsCode 
 ) S 
 GROUP BY S.UID, S.Name,S.StatisticsCode 
 ORDER BY S.StatisticsCode ";
            }

            // Apportioned variant: sums FenTanDishPaidMoney over non-package lines and package
            // detail rows and returns it as both DishTotalMoney and DishPaidMoney. It has no UID
            // column and uses '9999' as the code for uncategorised dishes. UNION, unlike UNION
            // ALL, drops rows that are identical in every selected column.
            if (Settings.GetSystemConfig("IsFenTanFeiShiShou", "0").Equals("1"))
            {
                //统计--按菜品类别统计-菜品--分摊计算
                sql =
                    "SELECT IFNULL(sum(FenTanDishPaidMoney),0) as DishTotalMoney,IFNULL(sum(FenTanDishPaidMoney),0) as DishPaidMoney,StatisticsName FROM " +
                    " (SELECT HisOrderZhuoTaiDish.UID,HisOrderZhuoTaiDish.DishTotalMoney,HisOrderZhuoTaiDish.FenTanDishPaidMoney,IFNULL(BaseDishStatisticsType.StatisticsName,'系统') StatisticsName,IFNULL(BaseDishStatisticsType.StatisticsCode,'9999') StatisticsCode from HisOrderZhuoTaiDish " +
                    " INNER JOIN BaseDish ON BaseDish.UID = HisOrderZhuoTaiDish.DishID " +
                    " LEFT JOIN BaseDishStatisticsType ON BaseDish.StatisticsTypeID = BaseDishStatisticsType.UID " +
                    " WHERE HisOrderZhuoTaiDish.IsPackage <> 1 AND HisOrderZhuoTaiDish.OrderID in (select uid from HisOrderInfo where StoreID = " +
                    currentStoreID + where +
                    " ) " +
                    " UNION " +
                    " SELECT HisOrderPackageDishDetail.UID,HisOrderPackageDishDetail.DishTotalMoney,HisOrderPackageDishDetail.FenTanDishPaidMoney,IFNULL(BaseDishStatisticsType.StatisticsName,'系统') StatisticsName,IFNULL(BaseDishStatisticsType.StatisticsCode,'9999') StatisticsCode from HisOrderPackageDishDetail " +
                    " INNER JOIN BaseDish ON BaseDish.UID = HisOrderPackageDishDetail.DishID " +
                    " LEFT JOIN BaseDishStatisticsType ON BaseDish.StatisticsTypeID = BaseDishStatisticsType.UID " +
                    " WHERE  HisOrderPackageDishDetail.OrderID in (select uid from HisOrderInfo where StoreID = " +
                    currentStoreID + where +
                    " ) " +
                    " ) as t " +
                    " GROUP BY StatisticsName,StatisticsCode ORDER BY StatisticsCode";
            }


            // Differs from the default only by a third UNION ALL part that adds gifted dishes at
            // DishZengSongNum × DishPrice; package components keep their recorded DishTotalMoney.
            if (Settings.GetSystemConfig("YYBBDishTypePrintContainZS", "0").Equals("1"))// 是否统计赠送菜品类别金额 
            {
                // 统计对象增加赠送菜品
                sql =
                    @" SELECT S.UID, S.Name as StatisticsName, SUM(S.M) as DishTotalMoney FROM 
 (
 SELECT IFNULL(BaseDishStatisticsType.UID, '') UID, IFNULL(BaseDishStatisticsType.StatisticsName, '系统') Name,BaseDishStatisticsType.StatisticsCode,SUM(HisOrderZhuoTaiDish.DishTotalMoney) as M 
 FROM HisOrderInfo 
 JOIN HisOrderZhuoTaiDish 
  ON HisOrderInfo.UID = HisOrderZhuoTaiDish.OrderID 
 JOIN BaseDish  
  ON HisOrderZhuoTaiDish.DishID = BaseDish.UID 
 LEFT JOIN BaseDishStatisticsType  
  ON BaseDish.StatisticsTypeID = BaseDishStatisticsType.UID 
 WHERE HisOrderZhuoTaiDish.StoreID = " + currentStoreID + @" AND HisOrderZhuoTaiDish.IsPackage = 0 " + where + @"
 GROUP BY BaseDishStatisticsType.UID, BaseDishStatisticsType.StatisticsName,BaseDishStatisticsType.StatisticsCode 
 UNION ALL  
 SELECT IFNULL(BaseDishStatisticsType.UID, '') UID, IFNULL(BaseDishStatisticsType.StatisticsName, '系统') Name,BaseDishStatisticsType.StatisticsCode,
 SUM(HisOrderPackageDishDetail.DishTotalMoney) as M 
 FROM HisOrderInfo 
 JOIN HisOrderZhuoTaiDish 
  ON HisOrderInfo.UID = HisOrderZhuoTaiDish.OrderID 
 JOIN HisOrderPackageDishDetail 
  ON HisOrderZhuoTaiDish.UID = HisOrderPackageDishDetail.OrderZhuoTaiDishID 
 JOIN BaseDish  
  ON HisOrderPackageDishDetail.DishID = BaseDish.UID 
 LEFT JOIN BaseDishStatisticsType  
  ON BaseDish.StatisticsTypeID = BaseDishStatisticsType.UID 
 WHERE HisOrderPackageDishDetail.StoreID = " + currentStoreID + @" AND HisOrderZhuoTaiDish.IsPackage = 1 " + where + @"
 GROUP BY BaseDishStatisticsType.UID, BaseDishStatisticsType.StatisticsName,BaseDishStatisticsType.StatisticsCode 
 UNION ALL  
 SELECT IFNULL(BaseDishStatisticsType.UID, '') UID, IFNULL(BaseDishStatisticsType.StatisticsName, '系统') Name,BaseDishStatisticsType.StatisticsCode,  
 SUM(HisOrderZhuoTaiDish.DishZengSongNum * HisOrderZhuoTaiDish.DishPrice) as M 
 FROM HisOrderInfo 
 JOIN HisOrderZhuoTaiDish 
  ON HisOrderInfo.UID = HisOrderZhuoTaiDish.OrderID 
 JOIN BaseDish  
  ON HisOrderZhuoTaiDish.DishID = BaseDish.UID 
 LEFT JOIN BaseDishStatisticsType  
  ON BaseDish.StatisticsTypeID = BaseDishStatisticsType.UID 
 WHERE HisOrderZhuoTaiDish.StoreID = " + currentStoreID + where +
            @" AND HisOrderZhuoTaiDish.DishZengSongNum > 0 
 GROUP BY BaseDishStatisticsType.UID, BaseDishStatisticsType.StatisticsName,BaseDishStatisticsType.StatisticsCode 
 ) S 
 GROUP BY S.UID, S.Name,S.StatisticsCode 
 ORDER BY S.StatisticsCode ";
            }

            // Whichever sql survived the settings above runs here; YingYeData carries the Base64
            // form of ExecuteQuery's result.
            yingYeInfo.statisticsTypeJson = EncryptorManager.EncodeBase64(
                DataManager.Instance.ExecuteQuery(sql,null));
            #endregion
            #region 按类别统计赠送菜品金额
            // Gift value per category over HisOrderZhuoTaiDish lines with DishZengSongNum above 0;
            // package detail rows are not read, so a gifted package line is filed under the
            // package dish's own category.
            sql =
                @" SELECT IFNULL(BaseDishStatisticsType.UID, '') UID, IFNULL(BaseDishStatisticsType.StatisticsName, '系统') as StatisticsName,BaseDishStatisticsType.StatisticsCode,  
 IFNULL(SUM(HisOrderZhuoTaiDish.DishZengSongNum * HisOrderZhuoTaiDish.DishPrice),0) as DishTotalMoney 
 FROM HisOrderInfo 
 JOIN HisOrderZhuoTaiDish 
  ON HisOrderInfo.UID = HisOrderZhuoTaiDish.OrderID 
 JOIN BaseDish  
  ON HisOrderZhuoTaiDish.DishID = BaseDish.UID 
 LEFT JOIN BaseDishStatisticsType  
  ON BaseDish.StatisticsTypeID = BaseDishStatisticsType.UID 
 WHERE HisOrderZhuoTaiDish.StoreID = " + currentStoreID + where +
            @" AND HisOrderZhuoTaiDish.DishZengSongNum > 0 
 GROUP BY BaseDishStatisticsType.UID, BaseDishStatisticsType.StatisticsName,BaseDishStatisticsType.StatisticsCode 
 ORDER BY BaseDishStatisticsType.StatisticsCode ";
            var temp=DataManager.Instance.ExecuteQuery(sql, null);
            // Stored in its own field, independent of which category query was chosen above.
            yingYeInfo.statisticsTypeZengSongJson = EncryptorManager.EncodeBase64(temp);
            #endregion

             

            // 结算方式-按财务科目
            sql =
                "SELECT t.*,BaseCaiWuKeMu.IfShiShou " +
                " FROM " +
                " (SELECT " +
                "    SUM(HisOrderJieSuan.ShiShouMoney) AS totalMoney, HisOrderJieSuan.CWKMID, HisOrderJieSuan.CWKMName,Count(HisOrderJieSuan.CWKMID) AS JSCount" +
                " FROM " +
                "  HisOrderJieSuan INNER JOIN HisOrderInfo ON HisOrderJieSuan.OrderID = HisOrderInfo.UID " +
                "  WHERE HisOrderJieSuan.IsValid = 1 AND HisOrderJieSuan.StoreID = " + currentStoreID + where +
                " GROUP BY HisOrderJieSuan.CWKMID, HisOrderJieSuan.CWKMName " +
                " ) AS t INNER JOIN BaseCaiWuKeMu AS BaseCaiWuKeMu ON t.CWKMID = BaseCaiWuKeMu.UID " + " ORDER BY BaseCaiWuKeMu.IfShiShou,BaseCaiWuKeMu.DisplayOrder";

            // Payment totals per CWKMID and CWKMName, counting only IsValid = 1 rows. The inner
            // join to BaseCaiWuKeMu drops ids without a matching row, rows sort by IfShiShou and
            // then DisplayOrder, and JSCount is the number of payment rows in each group.
            yingYeInfo.jieSuanJson = EncryptorManager.EncodeBase64(
                DataManager.Instance.ExecuteQuery(sql,null));

            // 折扣--按折扣方式
            sql =
                "SELECT SUM(HisOrderInfo.OrderZheKouMoney) AS totalMoney, HisOrderZheKou.ZKID, HisOrderZheKou.ZKName " +
                " FROM " +
                " HisOrderZheKou INNER JOIN " +
                " HisOrderInfo ON HisOrderZheKou.OrderID = HisOrderInfo.UID " +
                " WHERE HisOrderZheKou.BAK2 <> '0' AND HisOrderZheKou.StoreID = " + currentStoreID + where +
                " GROUP BY HisOrderZheKou.ZKID, HisOrderZheKou.ZKName";

            // Discount totals per ZKID and ZKName over HisOrderZheKou rows whose BAK2 is not '0';
            // the amount summed is the joined order's OrderZheKouMoney.
            yingYeInfo.zheKouJson = EncryptorManager.EncodeBase64(
                DataManager.Instance.ExecuteQuery(sql,null));

            // 会员账目
            sql =
                "SELECT HisOrderJieSuan.UID, HisOrderJieSuan.StoreID, HisOrderJieSuan.OrderID, HisOrderJieSuan.ShiShouMoney, HisOrderJieSuan.CWKMName,HisOrderJieSuan.IsValid," +
                "HisOrderJieSuan.Memo3       " +
                "FROM HisOrderJieSuan INNER JOIN BaseCaiWuKeMu ON HisOrderJieSuan.CWKMID = BaseCaiWuKeMu.UID INNER JOIN HisOrderInfo on " +
                "  HisOrderInfo.UID= HisOrderJieSuan.OrderID " +
                "                                  LEFT OUTER JOIN BaseCaiWuKeMuType ON BaseCaiWuKeMu.CWKMTypeID = BaseCaiWuKeMuType.UID " +
                "       WHERE  (((HisOrderJieSuan.CWKMName LIKE '%会员卡%') AND (BaseCaiWuKeMu.CWKMTypeID IS NULL OR " +
                "                BaseCaiWuKeMu.CWKMTypeID = ''))    OR " +
                "  (BaseCaiWuKeMuType.Name = '会员卡')) " + "      AND OrderID IN (SELECT UID FROM HisOrderInfo WHERE HisOrderInfo.StoreID=" +
                currentStoreID + where + ") and HisOrderJieSuan.StoreID="+currentStoreID+where+" ";

            // Member-card payment rows, listed one by one rather than summed. A row qualifies when
            // its CWKMName contains '会员卡' and its subject has no type, or when its subject's type
            // is named '会员卡'. IsValid is returned as a column but not filtered, and the WHERE
            // fragment applies both to the OrderID subquery and to the joined HisOrderInfo.
            yingYeInfo.huiYuanJieSuansJson = EncryptorManager.EncodeBase64(
                DataManager.Instance.ExecuteQuery(sql,null));
            
            // 所有结算方式汇总
            sql = "SELECT " +
                  " IFNULL(SUM(HisOrderJieSuan.ShiShouMoney),0) AS totalMoney,HisOrderJieSuan.CWKMName FROM " +
                  " HisOrderJieSuan INNER JOIN HisOrderInfo ON HisOrderJieSuan.OrderID = HisOrderInfo.UID INNER JOIN BaseCaiWuKeMu ON HisOrderJieSuan.CWKMID = BaseCaiWuKeMu.UID " +
                  " LEFT JOIN BaseCaiWuKeMuType on BaseCaiWuKeMuType.UID=BaseCaiWuKeMu.CWKMTypeID " +
                  " WHERE " +
                  " HisOrderJieSuan.StoreID = " + currentStoreID + " AND HisOrderJieSuan.IsValid = 1 " + where +
                   "  group by HisOrderJieSuan.CWKMName "
                ;

            // Totals per CWKMName over all valid payments; unlike jieSuanJson this groups by name
            // alone, so two subjects that share a name merge into one line.
            yingYeInfo.showAllPaymentTotalJson = EncryptorManager.EncodeBase64(
                DataManager.Instance.ExecuteQuery(sql, null));

           // 套餐优惠情况
            sql = @" select IFNULL(sum(detail.DishTotalMoney-dish.DishNum*detail.DishNum*detail.DishPrice),0) as packageDiscountAmount " +
                  @" from HisOrderInfo " +
                  @" inner join HisOrderZhuoTaiDish dish on dish.OrderID=HisOrderInfo.UID " +
                  @" inner join HisOrderPackageDishDetail detail on dish.UID=detail.OrderZhuoTaiDishID " +
                  @" where dish.IsPackage=1 AND detail.StoreID = " + currentStoreID + where;
            // Recorded package value minus list value. Two packages whose detail row lists 1 item
            // at 30 with DishTotalMoney 50 add 50 − 2×1×30 = −10, so a negative total means the
            // components sold below list price.
            yingYeInfo.packageDiscountAmount = Formatter.GetMoneyFormatter(Convert.ToDecimal(DataManager.Instance.ExecuteScalar(sql)));
           
            // Deposit and member data have their own try, so a failure here is logged and the
            // figures already set on yingYeInfo are still returned.
            try
            {
                // 备用金
                string startTimeWhere = "";
                string endTimeWhere = "";
                // Deposit filters use the deposit and refund AddTime, not the order times. When a
                // meal period is chosen, the time of day is filtered together with the date range.
                if (canBieInfo != null)
                {
                    // sqlserver 与mysql的语法区别
                    string start = canBieInfo.StartTime.ToString("HH:mm:ss");
                    string end = canBieInfo.EndTime.ToString("HH:mm:ss");

                    // Same split between a window within one day and one past midnight as in the
                    // order filters, built twice: startTimeWhere targets deposits (alias sd) and
                    // endTimeWhere targets refunds (alias sdb).
                    if (canBieInfo.StartTime <= canBieInfo.EndTime)
                    {
                        if (!DataManager.UsingSqlServer)
                        {
                            startTimeWhere = " AND time(sd.AddTime) >= '" + start +
                                             "' AND time(sd.AddTime) <= '" + end + "'";
                            endTimeWhere = " AND time(sdb.AddTime) >= '" + start +
                                           "' AND time(sdb.AddTime) <= '" + end + "'";
                        }
                        else
                        {
                            startTimeWhere = " AND convert(char(10),sd.AddTime,108) >= '" + start +
                                             "' AND convert(char(10),sd.AddTime,108) <= '" + end + "'";
                            endTimeWhere = " AND convert(char(10),sdb.AddTime,108) >= '" + start +
                                           "' AND convert(char(10),sdb.AddTime,108) <= '" + end + "'";
                        }
                    }
                    else // start>end 跨天
                    {
                        if (!DataManager.UsingSqlServer)
                        {
                            startTimeWhere = " AND (time(sd.AddTime) >= '" + start +
                                             "' OR time(sd.AddTime) <= '" + end + "')";
                            endTimeWhere = " AND (time(sdb.AddTime) >= '" + start +
                                           "' OR time(sdb.AddTime) <= '" + end + "')";
                        }
                        else
                        {
                            startTimeWhere = " AND (convert(char(10),sd.AddTime,108) >= '" + start +
                                             "' OR convert(char(10),sd.AddTime,108) <= '" + end + "')";
                            endTimeWhere = " AND (convert(char(10),sdb.AddTime,108) >= '" + start +
                                           "' OR convert(char(10),sdb.AddTime,108) <= '" + end + "')";
                        }
                    }
                    // The date range is ANDed after the time-of-day window, so a record must fall
                    // both inside the dates and inside the window.
                    startTimeWhere += " AND sd.AddTime >= '" + beginQueryDate.ToString("yyyy-MM-ddTHH:mm:ss") +
                                      "' AND sd.AddTime <= '" + endQueryDate.ToString("yyyy-MM-ddTHH:mm:ss") + "'";
                    endTimeWhere += " AND sdb.AddTime >= '" + beginQueryDate.ToString("yyyy-MM-ddTHH:mm:ss") +
                                    "' AND sdb.AddTime <= '" + endQueryDate.ToString("yyyy-MM-ddTHH:mm:ss") + "'";
                   
                }
                else
                {
                    // Without a meal period only the date range applies.
                    var start = beginQueryDate.ToString("yyyy-MM-ddTHH:mm:ss");
                    var end = endQueryDate.ToString("yyyy-MM-ddTHH:mm:ss");
                    startTimeWhere = " AND sd.AddTime >= '" + start +
                                         "' AND sd.AddTime <= '" + end + "'";
                    endTimeWhere = " AND sdb.AddTime >= '" + start +
                                   "' AND sdb.AddTime <= '" + end + "'";
                }

                // Deposits count positive and refunds negative, grouped by payment name. A refund
                // with BackType 1 is booked under the deposit's CWKMName, and any other BackType
                // under '现金'. A 500 card deposit and a 200 BackType-1 refund give a card line of
                // 300. Deposits need a matching HisOrderInfo row, while refunds are filtered by
                // their own AddTime and StoreID.
                sql = @" select IFNULL(SUM(t.TotalMoney),0) as TotalMoney,t.CWKMName "+
                      " from ( "+
                      " select sd.PayMoney as TotalMoney, sd.CWKMName,sd.CWKMUID "+
                      " from StoreDeposit sd "+
                      " inner join HisOrderInfo info on sd.OrderID=info.UID "+
                      " where  sd.StoreID="+currentStoreID + startTimeWhere +
                      " union all "+
                      " select -sdb.BackMoney as TotalMoney,case when sdb.BackType=1 then sd.CWKMName else '现金' end as CWKMName,sd.CWKMUID "+
                      " from StoreDeposit sd "+
                      " inner join StoreDepositBackIdea sdb on sd.UID=sdb.DepositUID "+
                      " where sdb.StoreID=" + currentStoreID + endTimeWhere +
                      " ) t "+
                      " inner join BaseCaiWuKeMu cwkm on cwkm.UID=t.CWKMUID "+
                      " group by t.CWKMName,cwkm.DisplayOrder "+
                      " order by cwkm.DisplayOrder ";
                
                yingYeInfo.DepositJson = EncryptorManager.EncodeBase64(
                    DataManager.Instance.ExecuteQuery(sql, null));

                string errorMsg;
                // Member recharge data come from a separate service; a failure here is only logged
                // and does not fail the report.
                if(!GenerateMemberData(yingYeInfo,beginQueryDate,endQueryDate,out errorMsg))
                {
                    Log.WriteLog("打印营业报表时，未获取到会员数据：\r\n" + errorMsg);
                }


            }
            catch (Exception ex)
            {
                // Logged and swallowed; DepositJson or chongZhiInfo may be left unset.
                Log.WriteLog("ReportHandler GenerateYingYeData():\r\n" + ex.ToString());
              
            }
            // Returned even when the deposit section failed; PrintYingYeReport checks only for
            // null and for orderCount.
            return yingYeInfo;
        }

        /// <summary>
        /// 请求服务器获取营业数据
        /// </summary>
        private HandleResult GenerateYingYeInfoOnline(DateTime beginQueryDate, DateTime endQueryDate, string cbID,
        // 查询日期条件：
            int sortMode)// 0 业务时间 1  开台时间
        {
            // Asks the server for the same YingYeData. It sends begin and end in the
            // yyyy-MM-ddTHH:mm:ss form, the current store id, sortMode as condition and cbID as
            // cb.
            HandleResult handleResult = new HandleResult();
            HandleResult<YingYeData> yingYeInfoOnline = WebTool.GetHttpResult<YingYeData>(
                Settings.ServerUrl + "/AjaxHandler.ashx?methodName=YingYeOnline&begin=" + beginQueryDate.ToString("yyyy-MM-ddTHH:mm:ss") + "&end=" + endQueryDate.ToString("yyyy-MM-ddTHH:mm:ss") +
                "&storeid=" + UserManager.CurrentStoreID.ToString() + "&condition=" + sortMode.ToString() + "&cb=" + cbID, true,
                20000);
            // Copies either the failure message or the typed Data into an untyped HandleResult,
            // which PrintYingYeReport casts back to YingYeData.
            if (!yingYeInfoOnline.CompleteSuccess)
            {
                handleResult.SetFail(yingYeInfoOnline.Message);
            }
            else
            {
                handleResult.CompleteSuccess = true;
                handleResult.Data = yingYeInfoOnline.Data;
            }
            return handleResult;
        }

        /// <summary>
        /// On success, fills yingYeData.chongZhiInfo from the member service for the given range
        /// and returns true. On an HTTP failure it leaves that field untouched, puts the service
        /// message in errorMsg and returns false. Any exception from JsonTool.Deserialize is not
        /// caught here and reaches the try in GenerateYingYeData.
        /// </summary>
        private bool GenerateMemberData(YingYeData yingYeData, DateTime beginQueryDate,DateTime endQueryDate, out string errorMsg )
        {
            bool isSuccess = false;
            errorMsg = "";
            // 会员充值账目
            HandleResult<string> chongZhiInterface = WebTool.GetHttpResult<string>(
                    Settings.MemberUrl + "/AjaxHandler.ashx?methodName=jiebandanInterface&starttime=" + beginQueryDate.ToString("yyyy-MM-ddTHH:mm:ss") + "&endtime=" + endQueryDate.ToString("yyyy-MM-ddTHH:mm:ss"),
                    true,
                    20000);
            if (!chongZhiInterface.CompleteSuccess)
            {
                errorMsg = chongZhiInterface.Message;
            }
            else
            {
                isSuccess = true;
                yingYeData.chongZhiInfo = JsonTool.Deserialize<ChongZhiData>(chongZhiInterface.Data);
            }
            return isSuccess;
        }

        #endregion


        //打印销售单报表
        #region 打印销售单报表

        /// <param name="sort">菜类别编号</param>
        /// <param name="condition">条件</param>
        /// <param name="strtypeids">num类别id</param>
        /// <param name="strtmlcList">num菜类别子类别id</param>
        public HandleResult PrintXiaoShouDanReport(DateTime beginQueryDate, DateTime endQueryDate, string cbID,
            string sort
            , string condition, string strtypeids, string strtmlcList, string typeValue = "0")
        {
            HandleResult result = new HandleResult();
            // typeValue "0", the default, widens the dates through CanBieHandler as the YingYe
            // report does; any other value uses beginQueryDate and endQueryDate exactly as passed.
            if (typeValue == "0")
            {
                DateTime temp;
                CanBieHandler.Instance.GetDayIntervalBaseCanBie(beginQueryDate, out beginQueryDate, out temp);
                CanBieHandler.Instance.GetDayIntervalBaseCanBie(endQueryDate, out temp, out endQueryDate);
            }
            // 检查打印前置条件
            HandleResult checkResult = CheckYingYePrintCondition(beginQueryDate, endQueryDate);
            // The gate here is CheckYingYePrintCondition, so it follows the
            // IsCheckWeiJieBanCiForPrintYingYeDanJu setting.
            if (checkResult.ResultCode != 0)
            {
                result.SetFail(checkResult.Message);
                return result;
            }
             
            // Both strings are JSON arrays of strings such as ["1","2"]; the text "null" yields a
            // null list, and malformed text throws out of this method, which has no catch.
            var typeids = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(strtypeids);
            var tmlcList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(strtmlcList);
             
            PrintMethod method = new PrintMethod();
            bool dataEmpty = false;
            // GenerateXiaoShouDanReport reports through the dataEmpty out flag, and the report
            // counts as present only when the flag comes back true.
            HandleResult tmp = method.GenerateXiaoShouDanReport(beginQueryDate, endQueryDate, cbID, sort, condition,
                typeids,
                tmlcList, out dataEmpty);
            // A false flag ends in the no-data failure, and tmp is discarded.
            if (!dataEmpty)
            {
                result.SetFail("未生成销售单数据");
                return result;
            }
            result.Data = tmp.Data;
            result.CompleteSuccess = true;
            return result;
        }

        /// <summary>
        /// Uses the default typeValue "0", so the single moment is widened into its CanBie
        /// interval.
        /// </summary>
        public HandleResult PrintTodayXiaoShouDanReport(string cbID, string sort, string condition, string strtypeids,
            string strtmlcList)
        {
            DateTime now = DateTime.Now;
            return PrintXiaoShouDanReport(now, now, cbID, sort, condition, strtypeids, strtmlcList);
        }

        /// <summary>
        /// The moment 24 hours before now, widened in the same way as the today variant.
        /// </summary>
        public HandleResult PrintYesterdayXiaoShouDanReport(string cbID, string sort, string condition,
            string strtypeids, string strtmlcList)
        {
            DateTime now = DateTime.Now.AddDays(-1);
            return PrintXiaoShouDanReport(now, now, cbID, sort, condition, strtypeids, strtmlcList);
        }

        #endregion

        //退菜赠送明细报表
        #region 退菜赠送明细报表
        public HandleResult PrintTuiDanZengSong(DateTime beginQueryDate, DateTime endQueryDate,
            string cbID, string sort
            , string condition, string strtypeids, string strtmlcList)
        {
            DateTime temp;
            // Widens the dates unconditionally and, unlike the other two reports, runs no
            // unfinished OrderBanCi check before generating.
            CanBieHandler.Instance.GetDayIntervalBaseCanBie(beginQueryDate, out beginQueryDate, out temp);
            CanBieHandler.Instance.GetDayIntervalBaseCanBie(endQueryDate, out temp, out endQueryDate);
            HandleResult result = new HandleResult();

            // Same JSON array format and failure behaviour as in PrintXiaoShouDanReport.
            var typeids = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(strtypeids);
            var tmlcList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(strtmlcList);

            PrintMethod method = new PrintMethod();
            bool dataEmpty = false;
            HandleResult tmp = method.GenerateTuiDanZengSongReport(beginQueryDate, endQueryDate, cbID, sort, condition,
                typeids,
                tmlcList, out dataEmpty);
            // Success is set once the generator returns, and its Data is passed on as is.
            result.Data = tmp.Data;
            result.CompleteSuccess = true;

            return result;
        }
        #endregion


    }
}
