/*
 * Builds a two-section report for a 58 mm receipt printer from HisOrderTuiCaiDish and
 * HisOrderZengSongDish rows, limited to a date range and optionally to a meal period, floor areas
 * and dish types. Generate prints the header and then derives shared SQL fragments: the time
 * condition, the quoted type-ID list, and the floor IN clause. GetDishesForTuiZengDanJu returns
 * that floor clause through an out parameter, so it must run before the second query is built. The
 * XiaoShouDanTypeMode setting decides whether types match BaseDish.StatisticsTypeID or the order
 * line's DishTypeID.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Com.Dalvedex.Print
{
    /// <summary>
    /// Overrides Generate and relies on helpers declared further up the base chain (PrintBlank,
    /// FixStringLength, FixLeftStringLength, GetStrLength, ExecuteQuery, PrintCutPage), since none
    /// of them is declared here.
    /// </summary>
    public class TuiDanZengSongReport58 : TuiDanZengSongReport
    {
        /// <summary>
        /// Both constructors set paperType to the 58 mm value; the second one also hands the
        /// command to the base constructor.
        /// </summary>
        public TuiDanZengSongReport58()
        {
            paperType = E_PAPER_TYPE.五十八毫米;
        }

        public TuiDanZengSongReport58(IDbCommand cmd)
           : base(cmd)
        {
            paperType = E_PAPER_TYPE.五十八毫米;
        }

        /// <summary>
        /// 判断是否是库存台账版本
        /// </summary>
        /// <returns></returns>
        public bool JudgeRetailVersion()
        {
            string runMode = "";
            // Any exception from reading the setting is swallowed, which leaves runMode as "" and
            // makes the method return false.
            try
            {
                runMode = Settings.GetSystemConfig("runmode", "0");
            }
            catch (Exception)
            {

            }
            // Only the exact value "11" counts; the default "0" and every other value choose the
            // dish wording of the title in Generate.
            if (runMode == "11")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 获得门店名称
        /// </summary>
        /// <returns></returns>
        public string GetStoreName()
        {
            string result = "";
            // The entity comes through the cached lookup with three empty arguments; when it is
            // null the header shows an empty store name.
            SysStoreInfo sto = EntityTool.GetEntityUseCache<SysStoreInfo>("", "", "");
            if (!Equals(null, sto))
            {
                result = sto.StoreName.Trim();
            }
            return result;
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string SqlEscape(string value)
        {
            // Null becomes "" and every single quote is doubled, so O'Hara becomes O''Hara. This
            // keeps the quote inside the string literal when the value is concatenated between
            // quotes in SQL text.
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>
        /// 获取销售单据厅面筛选条件
        /// </summary>
        /// <param name="tmlcList"></param>
        /// <returns></returns>
        private string GetTmlcNameForXiaoShouDanJu(List<String> tmlcList)
        {
            // The result is only printed, never used in SQL. Each UID in tmlcList is looked up
            // among the enabled BaseTingMianLouCeng rows, and First throws
            // InvalidOperationException when a UID has no match there.
            List<BaseTingMianLouCeng> allTingMianLouCeng = EntityTool.GetEntityList<BaseTingMianLouCeng>("IsEnable = 1", "", "Memo");
            string tmlcForWhere = "";
            if (tmlcList != null && tmlcList.Count > 0)
            {
                for (int i = 0; i < tmlcList.Count; i++)
                {
                    // Meeting "全选" replaces whatever names were already joined with the all-floors
                    // label and ends the loop.
                    if (tmlcList[i] == "全选")
                    {
                        tmlcForWhere = "全部厅面"; break;
                    }
                    string tmlcName = allTingMianLouCeng.First(r => r.UID == tmlcList[i]).TMLCName;
                    // Names are joined with commas in list order, so UIDs for floors named A and B
                    // give "A,B".
                    if (tmlcForWhere == "")
                    {
                        tmlcForWhere = tmlcName;
                    }
                    else
                    {
                        tmlcForWhere = tmlcForWhere + "," + tmlcName;
                    }
                }
            }
            else
            {
                // A null or empty list prints the same all-floors label as an explicit "全选".
                tmlcForWhere = "全部厅面";
            }
            return tmlcForWhere;
        }

        /// <summary>
        /// 获取销售单据餐别、时间筛选条件
        /// </summary>
        /// <param name="cbID">餐别id</param>
        /// <param name="beginQueryDate">开始时间</param>
        /// <param name="endQueryDate">结束时间</param>
        /// <param name="condition">0：按照结算时间统计，1：按照开台时间统计</param>
        /// <returns></returns>
        private string GetXiaoShouCanBieCondition(String cbID, DateTime beginQueryDate, DateTime endQueryDate, string condition)
        {
            BaseCanBie cb = null;
            // The id "0" means no meal period, and then no time-of-day clause is added.
            if (cbID != "0")
            {
                cb = EntityTool.GetEntity<BaseCanBie>("UID='" + SqlEscape(cbID) + "'", "");
            }
            string canBieCondition = "";
            // Condition "0" filters on HisOrderInfo.JieSuanTime, and any other value filters on
            // HisOrderInfo.AddTime. Each returned fragment starts with " AND ", so it can be
            // appended straight after an existing WHERE clause. Both bounds are inclusive.
            if (condition == "0")
            {
                canBieCondition = " AND HisOrderInfo.JieSuanTime >= '" + beginQueryDate.ToString("yyyy-MM-ddTHH:mm:ss") + "' AND HisOrderInfo.JieSuanTime <= '" + endQueryDate.ToString("yyyy-MM-ddTHH:mm:ss") + "' ";
                if (cb != null)
                { 
                    // The meal period's start and end are reduced to a 24-hour time of day and
                    // compared with the time part of the settlement time.
                    string stime = cb.StartTime.ToString("HH:mm:ss");
                    string etime = cb.EndTime.ToString("HH:mm:ss");
                    // This compares the whole DateTime values, so it only acts as a time-of-day
                    // test when both are stored on the same date. When the start is later, the
                    // period is taken to cross midnight.
                    if (cb.StartTime <= cb.EndTime)
                    {
                        canBieCondition = canBieCondition + " AND time(HisOrderInfo.JieSuanTime) >= '" + stime + "' AND time(HisOrderInfo.JieSuanTime)<= '" + etime + "'";
                    }
                    else
                    {
                        // For a period of 22:00:00 to 02:00:00 this branch gives time >=
                        // '22:00:00' OR time <= '02:00:00'. The parentheses keep the OR from
                        // absorbing the date-range conditions before it.
                        canBieCondition = canBieCondition + " AND (time(HisOrderInfo.JieSuanTime) >= '" + stime + "' OR time(HisOrderInfo.JieSuanTime)<= '" + etime + "')";
                    }
                }
            }
            else
            {
                // Same as the settlement-time branch above, applied to the order's AddTime column
                // instead.
                canBieCondition = " AND HisOrderInfo.AddTime >= '" + beginQueryDate.ToString("yyyy-MM-ddTHH:mm:ss") + "' AND HisOrderInfo.AddTime <= '" + endQueryDate.ToString("yyyy-MM-ddTHH:mm:ss") + "' ";
                if (cb != null)
                {
                    string stime = (cb.StartTime.ToString("HH:mm:ss"));
                    string etime = (cb.EndTime.ToString("HH:mm:ss"));
                    if (cb.StartTime <= cb.EndTime)
                    {
                        canBieCondition = canBieCondition + " AND time(HisOrderInfo.AddTime) >= '" + stime + "' AND time(HisOrderInfo.AddTime) <= '" + etime + "'";
                    }
                    else
                    {
                        canBieCondition = canBieCondition + " AND (time(HisOrderInfo.AddTime) >= '" + stime + "' OR time(HisOrderInfo.AddTime) <= '" + etime + "')";
                    }
                }
            }
            return canBieCondition;
        }

        /// <summary>
        /// 获取退菜单信息
        /// </summary>
        /// <param name="typeIDsForSql">菜品类型ID</param>
        /// <param name="sort">排序规则</param>
        /// <param name="canBieCondition">餐别查询条件</param>
        /// <param name="tmlcCondition">厅面查询条件，赠送部分同样使用</param>
        /// <returns></returns>
        private List<Dish> GetDishesForTuiZengDanJu(string typeIDsForSql, string sort, String canBieCondition, List<String> tmlcList, out string tmlcCondition)
        {
            // Returns the grouped rows for HisOrderTuiCaiDish. It also builds the floor filter
            // once and hands it back through tmlcCondition, so the HisOrderZengSongDish query in
            // Generate filters floors in exactly the same way.
            string xiaoShouDanTypeMode = Settings.GetSystemConfig("XiaoShouDanTypeMode", "0");
            tmlcCondition = "";
            if (tmlcList != null)
            {
                // Entries are quoted UIDs. The loop stops at the first "全选", so a list that starts
                // with it leaves the condition empty and no floor filter is applied.
                for (int i = 0; i < tmlcList.Count; i++)
                {
                    if (tmlcList[i] == "全选")
                    { break; }
                    if (tmlcCondition == "")
                    {
                        tmlcCondition = "'" + SqlEscape(tmlcList[i]) + "'";
                    }
                    else
                    {
                        tmlcCondition = tmlcCondition + ",'" + SqlEscape(tmlcList[i]) + "'";
                    }
                }
                if (tmlcList.Count > 0 && tmlcCondition != "")
                {
                    // IFNULL turns a missing BaseZhuoTai match (from the LEFT JOIN) into '', so
                    // such rows pass only if '' is one of the listed ids. For ids a and b the
                    // fragment reads AND IFNULL(BaseZhuoTai.TMLCID,'') IN ('a','b').
                    tmlcCondition = " AND IFNULL(BaseZhuoTai.TMLCID,'') IN (" + tmlcCondition + ") ";
                }
            }

            string selectSql = "";
            if (xiaoShouDanTypeMode == "1")
            {
                // The inner UNION merges two sources: returns of ordinary table lines, joined
                // through OrderZhuoTaiDishID, and returns of package detail items, joined through
                // PackageDishDetailID. HisOrderTuiCaiDish.UID stays in each inner SELECT so that
                // the duplicate removal done by UNION cannot merge two separate return rows with
                // equal values. This mode matches types through BaseDish.StatisticsTypeID.
                selectSql = "SELECT TuiCaiDesc,sum(DishNum) as sumTuiCaiNum,DishName,DishPrice,UnitName,"
                + "(sum(DishNum) * DishPrice) as DishTotalMoney FROM"
                + " (SELECT HisOrderTuiCaiDish.UID UID,HisOrderTuiCaiDish.TuiCaiDesc TuiCaiDesc,HisOrderTuiCaiDish.DishNum DishNum,HisOrderZhuoTaiDish.DishName DishName,HisOrderZhuoTaiDish.DishPrice DishPrice,HisOrderZhuoTaiDish.UnitName UnitName"
                + " FROM HisOrderTuiCaiDish "
                + " INNER JOIN HisOrderInfo ON HisOrderTuiCaiDish.OrderID = HisOrderInfo.UID "
                + " INNER JOIN HisOrderZhuoTaiDish ON HisOrderTuiCaiDish.OrderZhuoTaiDishID = HisOrderZhuoTaiDish.UID "
                + " INNER JOIN HisOrderZhuoTai ON HisOrderZhuoTai.UID = HisOrderTuiCaiDish.OrderZhuoTaiID LEFT JOIN BaseZhuoTai ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID"
                + " INNER JOIN BaseDish ON BaseDish.UID=HisOrderZhuoTaiDish.DishID "
                + " WHERE BaseDish.StatisticsTypeID IN (" + typeIDsForSql + ") " + canBieCondition + tmlcCondition
                + " UNION "
                + " SELECT HisOrderTuiCaiDish.UID UID,HisOrderTuiCaiDish.TuiCaiDesc TuiCaiDesc,HisOrderTuiCaiDish.DishNum DishNum,HisOrderPackageDishDetail.DishName DishName,HisOrderPackageDishDetail.DishPrice DishPrice,HisOrderPackageDishDetail.UnitName UnitName"
                + " FROM HisOrderTuiCaiDish "
                + " INNER JOIN HisOrderInfo ON HisOrderTuiCaiDish.OrderID = HisOrderInfo.UID "
                + " INNER JOIN HisOrderPackageDishDetail ON HisOrderTuiCaiDish.PackageDishDetailID = HisOrderPackageDishDetail.UID "
                + " INNER JOIN HisOrderZhuoTai ON HisOrderZhuoTai.UID = HisOrderTuiCaiDish.OrderZhuoTaiID LEFT JOIN BaseZhuoTai ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID"
                + " INNER JOIN BaseDish ON BaseDish.UID=HisOrderPackageDishDetail.DishID "
                + " WHERE BaseDish.StatisticsTypeID IN (" + typeIDsForSql + ") " + canBieCondition + tmlcCondition
                + ") AS t "
                + " GROUP BY TuiCaiDesc,DishName,DishPrice,UnitName";
            }
            else
            {
                // Same UNION as above, but types are matched on each line's own DishTypeID, and
                // BaseDish is not joined.
                selectSql = "SELECT TuiCaiDesc,sum(DishNum) as sumTuiCaiNum,DishName,DishPrice,UnitName,"
                + "(sum(DishNum) * DishPrice) as DishTotalMoney FROM"
                + " (SELECT HisOrderTuiCaiDish.UID UID,HisOrderTuiCaiDish.TuiCaiDesc TuiCaiDesc,HisOrderTuiCaiDish.DishNum DishNum,HisOrderZhuoTaiDish.DishName DishName,HisOrderZhuoTaiDish.DishPrice DishPrice,HisOrderZhuoTaiDish.UnitName UnitName"
                + " FROM HisOrderTuiCaiDish "
                + " INNER JOIN HisOrderInfo ON HisOrderTuiCaiDish.OrderID = HisOrderInfo.UID "
                + " INNER JOIN HisOrderZhuoTaiDish ON HisOrderTuiCaiDish.OrderZhuoTaiDishID = HisOrderZhuoTaiDish.UID "
                + " INNER JOIN HisOrderZhuoTai ON HisOrderZhuoTai.UID = HisOrderTuiCaiDish.OrderZhuoTaiID LEFT JOIN BaseZhuoTai ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID"
                + " WHERE HisOrderZhuoTaiDish.DishTypeID IN (" + typeIDsForSql + ") " + canBieCondition + tmlcCondition
                + " UNION "
                + " SELECT HisOrderTuiCaiDish.UID UID,HisOrderTuiCaiDish.TuiCaiDesc TuiCaiDesc,HisOrderTuiCaiDish.DishNum DishNum,HisOrderPackageDishDetail.DishName DishName,HisOrderPackageDishDetail.DishPrice DishPrice,HisOrderPackageDishDetail.UnitName UnitName"
                + " FROM HisOrderTuiCaiDish "
                + " INNER JOIN HisOrderInfo ON HisOrderTuiCaiDish.OrderID = HisOrderInfo.UID "
                + " INNER JOIN HisOrderPackageDishDetail ON HisOrderTuiCaiDish.PackageDishDetailID = HisOrderPackageDishDetail.UID "
                + " INNER JOIN HisOrderZhuoTai ON HisOrderZhuoTai.UID = HisOrderTuiCaiDish.OrderZhuoTaiID LEFT JOIN BaseZhuoTai ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID"
                + " WHERE HisOrderPackageDishDetail.DishTypeID IN (" + typeIDsForSql + ") " + canBieCondition + tmlcCondition
                + ") AS t "
                + " GROUP BY TuiCaiDesc,DishName,DishPrice,UnitName";
            }
            // Every ordering starts with TuiCaiDesc, which keeps rows with the same reason next to
            // each other. Generate relies on this, because it prints a reason heading whenever the
            // reason changes between adjacent rows.
            if (sort == "1")
            {
                selectSql = selectSql + " ORDER BY TuiCaiDesc,sumTuiCaiNum";
            }
            else if (sort == "2")
            {
                selectSql = selectSql + " ORDER BY TuiCaiDesc,DishTotalMoney";
            }
            else
            {
                selectSql = selectSql + " ORDER BY TuiCaiDesc";
            }
            // The query result is serialized to JSON and read back as Dish objects, so columns are
            // matched to properties by name. The aliases sumTuiCaiNum and DishTotalMoney must
            // therefore match the property names of Dish.
            return JsonConvert.DeserializeObject<List<Dish>>(JsonConvert.SerializeObject(ExecuteQuery(selectSql, null)));
        }

        public override string Generate(DateTime beginQueryDate, DateTime endQueryDate, string cbID, string sort, string condition, List<String> typeids, List<String> tmlcList, out bool hasData)
        {
            // hasData becomes true when either section returns at least one row.
            hasData = false;
            StringBuilder sbr = new StringBuilder();

            //增加退赠单标题
            string shangPinOrCaiPin = JudgeRetailVersion() ? "商品" : "菜品";
            sbr.Append(DanJu.GetPrintLine(shangPinOrCaiPin + "退赠单(已结算)", E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍大小) + this.PrintBlank());

            //打印门店名称
            string dianPuName = GetStoreName();
            sbr.Append(DanJu.GetPrintLine("门店名称：" + dianPuName, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            //打印开始时间和截止时间
            sbr.Append(DanJu.GetPrintLine("开始时间：" + beginQueryDate.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sbr.Append(DanJu.GetPrintLine("截止时间：" + endQueryDate.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            //打印打印时间
            sbr.Append(DanJu.GetPrintLine("打印时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            //打印餐别
            BaseCanBie cb = null;
            // The meal period is looked up again here, only to print its name; when it is absent
            // the line shows the all-periods label.
            if (cbID != "0")
            {
                cb = EntityTool.GetEntity<BaseCanBie>("UID='" + SqlEscape(cbID) + "'", "");
            }
            sbr.Append(DanJu.GetPrintLine("餐别：" + (cb != null ? cb.CBName : "全部餐别"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            //打印厅面
            string tmlcForWhere = GetTmlcNameForXiaoShouDanJu(tmlcList);
            // GetTmlcNameForXiaoShouDanJu returns "" only if the joined floor names themselves are
            // empty, and then the floor line is left out.
            if (tmlcForWhere != "")
            {
                sbr.Append(DanJu.GetPrintLine("厅面：" + tmlcForWhere, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            }
            sbr.Append(PrintBlank());

            //打印退菜汇总信息
            sbr.Append(DanJu.GetPrintLine("退菜", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍大小));
            // This fragment is built once and reused by both queries, so both sections cover the
            // same time window.
            string canBieCondition = GetXiaoShouCanBieCondition(cbID, beginQueryDate, endQueryDate, condition);
            string typeIDsForSql = "";
            // The ids ["a","b"] produce 'a','b', which is the content for the IN lists of both
            // queries.
            for (int i = 0; i < typeids.Count; i++)
            {
                String typeID = SqlEscape(typeids[i]);
                if (i > 0)
                {
                    typeIDsForSql = typeIDsForSql + "," + "'" + typeID + "'";
                }
                else
                {
                    typeIDsForSql = typeIDsForSql + "'" + typeID + "'";
                }
            }
            //查询出退菜明细
            var myTuiCaiDishList = GetDishesForTuiZengDanJu(typeIDsForSql, sort, canBieCondition, tmlcList, out string tmlcCondition);

            // Any exception in this block is swallowed. The lines appended before the failure stay
            // in the output, and the complimentary section is still built.
            try
            {
                // With no rows, a message line replaces the column header, but the zero total line
                // below is still printed.
                if (myTuiCaiDishList.Count <= 0)
                {

                    sbr.Append(this.PrintBlank());
                    sbr.Append(DanJu.GetPrintLine("无退菜信息", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                }
                else
                {
                    hasData = true;
                    sbr.Append(this.PrintBlank());
                    sbr.Append(DanJu.GetPrintLine("品名              数量      金额", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                }

                //按照排序规则将退菜出力结果按照类型组合输出
                string typeDesc = "";
                decimal sumTuiCaiNum = 0;
                decimal sumTuiCaiMoney = 0;
                // The two running totals cover every row, across all reasons, and feed the single
                // total line after the loop.
                for (int i = 0; i < myTuiCaiDishList.Count; i++)
                {
                    Dish tui = myTuiCaiDishList[i];
                    sumTuiCaiNum = sumTuiCaiNum + tui.sumTuiCaiNum;
                    sumTuiCaiMoney = sumTuiCaiMoney + tui.DishTotalMoney;
                    // typeDesc starts as "", so the first row gets a heading unless its reason is
                    // itself "".
                    if (typeDesc != tui.TuiCaiDesc)
                    {
                        typeDesc = tui.TuiCaiDesc;
                        sbr.Append(PrintBlank());
                        sbr.Append(DanJu.GetPrintLine(tui.TuiCaiDesc + "：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        sbr.Append(PrintBlank());
                    }
                    // A name of width 15 or less shares one line with its figures: the name padded
                    // to 15, then quantity plus unit in 8 columns, then the amount in 9 columns,
                    // for 32 in all.
                    if (GetStrLength(tui.DishName) <= 15)
                    {
                        sbr.Append(DanJu.GetPrintLine((FixStringLength(tui.DishName ?? "", 15)) + FixLeftStringLength(Formatter.DecimalFormatter(tui.sumTuiCaiNum)+tui.UnitName, 8, E_DANJU_FONT_SIZE.正常大小) + FixLeftStringLength(Formatter.DecimalMoneyFormatter(tui.DishTotalMoney), 9, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    }
                    else
                    {
                        // A wider name gets a line of its own, and its figures go on a second line
                        // after 15 columns of padding, so they stay aligned with the short-name
                        // rows.
                        sbr.Append(DanJu.GetPrintLine(tui.DishName, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        sbr.Append(DanJu.GetPrintLine((FixLeftStringLength(" ", 15, E_DANJU_FONT_SIZE.正常大小) + FixLeftStringLength(Formatter.DecimalFormatter(tui.sumTuiCaiNum)+tui.UnitName, 8, E_DANJU_FONT_SIZE.正常大小) + FixLeftStringLength(Formatter.DecimalMoneyFormatter(tui.DishTotalMoney), 9, E_DANJU_FONT_SIZE.正常大小)), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    }

                }

                //按照类型归类后输出菜品全部类型的合计行
                sbr.Append(PrintBlank());
                // The total quantity carries no unit, because rows with different UnitName values
                // are added together. The line is printed in double height.
                sbr.Append(DanJu.GetPrintLine((FixStringLength("合计", 15)) + FixLeftStringLength(Formatter.DecimalFormatter(sumTuiCaiNum) ?? "", 8, E_DANJU_FONT_SIZE.正常大小) + FixLeftStringLength(Formatter.DecimalMoneyFormatter(sumTuiCaiMoney), 9, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));
                sbr.Append(PrintBlank());


            }
            catch (Exception ex)
            {
            }
            //打印赠送汇总信息
            sbr.Append(PrintBlank());
            sbr.Append(DanJu.GetPrintLine("赠送", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍大小));

            // The setting is read again, so this query uses the same type-matching rule as
            // GetDishesForTuiZengDanJu, unless the setting changes in between.
            string xiaoShouDanTypeMode = Settings.GetSystemConfig("XiaoShouDanTypeMode", "0");

            string selectZengSongSql = "";
            if (xiaoShouDanTypeMode == "1")
            {
                // Unlike the returned-dish query, this one has no package-detail branch and joins
                // HisOrderZhuoTai with a LEFT JOIN. The same canBieCondition and tmlcCondition
                // fragments are appended here.
                selectZengSongSql = "SELECT HisOrderZengSongDish.ZengSongDesc,sum(HisOrderZengSongDish.DishNum) as sumZengSongNum,"
               + "HisOrderZhuoTaiDish.DishName,HisOrderZhuoTaiDish.DishPrice,HisOrderZhuoTaiDish.UnitName,"
               + "(sum(HisOrderZengSongDish.DishNum) * HisOrderZhuoTaiDish.DishPrice) as DishTotalMoney "
               + " FROM HisOrderZengSongDish INNER JOIN HisOrderInfo ON HisOrderZengSongDish.OrderID = HisOrderInfo.UID"
               + " INNER JOIN  HisOrderZhuoTaiDish ON HisOrderZengSongDish.OrderZhuoTaiDishID = HisOrderZhuoTaiDish.UID LEFT JOIN HisOrderZhuoTai ON HisOrderZhuoTai.UID = HisOrderZengSongDish.OrderZhuoTaiID LEFT JOIN BaseZhuoTai ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID "
               + " INNER JOIN BaseDish ON BaseDish.UID = HisOrderZhuoTaiDish.DishID "
               + " WHERE BaseDish.StatisticsTypeID IN (" + typeIDsForSql + ") " + canBieCondition + tmlcCondition
               + " GROUP BY HisOrderZengSongDish.ZengSongDesc,HisOrderZhuoTaiDish.DishName,HisOrderZhuoTaiDish.DishPrice,HisOrderZhuoTaiDish.UnitName";
            }
            else
            {
                selectZengSongSql = "SELECT HisOrderZengSongDish.ZengSongDesc,sum(HisOrderZengSongDish.DishNum) as sumZengSongNum,"
               + "HisOrderZhuoTaiDish.DishName,HisOrderZhuoTaiDish.DishPrice,HisOrderZhuoTaiDish.UnitName,"
               + "(sum(HisOrderZengSongDish.DishNum) * HisOrderZhuoTaiDish.DishPrice) as DishTotalMoney "
               + " FROM HisOrderZengSongDish INNER JOIN HisOrderInfo ON HisOrderZengSongDish.OrderID = HisOrderInfo.UID"
               + " INNER JOIN  HisOrderZhuoTaiDish ON HisOrderZengSongDish.OrderZhuoTaiDishID = HisOrderZhuoTaiDish.UID LEFT JOIN HisOrderZhuoTai ON HisOrderZhuoTai.UID = HisOrderZengSongDish.OrderZhuoTaiID LEFT JOIN BaseZhuoTai ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID "
               + " WHERE HisOrderZhuoTaiDish.DishTypeID IN (" + typeIDsForSql + ") " + canBieCondition + tmlcCondition
               + " GROUP BY HisOrderZengSongDish.ZengSongDesc,HisOrderZhuoTaiDish.DishName,HisOrderZhuoTaiDish.DishPrice,HisOrderZhuoTaiDish.UnitName";
            }

            // With "1" the rows are ordered by quantity alone, so rows with the same ZengSongDesc
            // may not be adjacent, and the loop below prints a heading each time the reason
            // differs from the previous row.
            if (sort == "1")
            {
                selectZengSongSql = selectZengSongSql + " ORDER BY sumZengSongNum";
            }
            else if (sort == "2")
            {
                selectZengSongSql = selectZengSongSql + " ORDER BY HisOrderZengSongDish.ZengSongDesc,DishTotalMoney";
            }
            else
            {
                selectZengSongSql = selectZengSongSql + " ORDER BY HisOrderZengSongDish.ZengSongDesc";
            }
            //查询赠送数据
            var myZengSongDishList = JsonConvert.DeserializeObject<List<Dish>>(JsonConvert.SerializeObject(ExecuteQuery(selectZengSongSql, null)));

            // This section follows the same layout, totals and exception swallowing as the
            // returned-dish section above.
            try
            {
                if (myZengSongDishList.Count <= 0)
                {

                    sbr.Append(this.PrintBlank());
                    sbr.Append(DanJu.GetPrintLine("无赠送信息", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                }
                else
                {
                    hasData = true;
                    sbr.Append(this.PrintBlank());
                    sbr.Append(DanJu.GetPrintLine("品名              数量      金额", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                }

                //按照排序规则将赠送出力结果按照类型组合输出
                string typeDesc = "";
                decimal sumZengSongNum = 0;
                decimal sumZengSongMoney = 0;
                for (int i = 0; i < myZengSongDishList.Count; i++)
                {
                    Dish zeng = myZengSongDishList[i];
                    sumZengSongNum = sumZengSongNum + zeng.sumZengSongNum;
                    sumZengSongMoney = sumZengSongMoney + zeng.DishTotalMoney;
                    // Headings follow changes of ZengSongDesc between adjacent rows, in the same
                    // way as in the returned-dish loop.
                    if (typeDesc != zeng.ZengSongDesc)
                    {
                        typeDesc = zeng.ZengSongDesc;
                        sbr.Append(PrintBlank());
                        sbr.Append(DanJu.GetPrintLine(zeng.ZengSongDesc + "：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        sbr.Append(PrintBlank());
                    }
                    // The same 15/8/9 column split applies here, and wider names again take a line
                    // of their own.
                    if (GetStrLength(zeng.DishName) <= 15)
                    {
                        sbr.Append(DanJu.GetPrintLine((FixStringLength(zeng.DishName ?? "", 15)) + FixLeftStringLength(Formatter.DecimalFormatter(zeng.sumZengSongNum)+zeng.UnitName, 8, E_DANJU_FONT_SIZE.正常大小) + FixLeftStringLength(Formatter.DecimalMoneyFormatter(zeng.DishTotalMoney), 9, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    }
                    else
                    {
                        sbr.Append(DanJu.GetPrintLine(zeng.DishName, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        sbr.Append(DanJu.GetPrintLine((FixLeftStringLength(" ", 15, E_DANJU_FONT_SIZE.正常大小) + FixLeftStringLength(Formatter.DecimalFormatter(zeng.sumZengSongNum)+zeng.UnitName, 8, E_DANJU_FONT_SIZE.正常大小) + FixLeftStringLength(Formatter.DecimalMoneyFormatter(zeng.DishTotalMoney), 9, E_DANJU_FONT_SIZE.正常大小)), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    }

                }

                //按照类型归类后输出菜品全部类型的合计行
                sbr.Append(PrintBlank());
                // This total covers only the complimentary rows, kept separate from the
                // returned-dish total.
                sbr.Append(DanJu.GetPrintLine((FixStringLength("合计", 15)) + FixLeftStringLength(Formatter.DecimalFormatter(sumZengSongNum) ?? "", 8, E_DANJU_FONT_SIZE.正常大小) + FixLeftStringLength(Formatter.DecimalMoneyFormatter(sumZengSongMoney), 9, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));
                sbr.Append(PrintBlank());


            }
            catch (Exception ex)
            {
            }



            //切纸
            sbr.Append(PrintCutPage());
            return sbr.ToString();
        }
        /// <summary>
        /// Target for both queries' rows. Returned-dish rows fill sumTuiCaiNum and TuiCaiDesc, and
        /// complimentary rows fill sumZengSongNum and ZengSongDesc. The counts are decimal, like
        /// DishNum.
        /// </summary>
        public class Dish
        {
            public String DishName { get; set; }

            public String TypeName { get; set; }

            public decimal DishNum { get; set; }

            /// <summary>
            /// In both queries this holds the summed quantity multiplied by DishPrice for the
            /// group, as computed in SQL.
            /// </summary>
            public decimal DishTotalMoney { get; set; }
            public decimal sumTuiCaiNum { get; set; }

            public String TuiCaiDesc { get; set; }

            public String UnitName { get; set; }

            public decimal sumZengSongNum { get; set; }

            public String ZengSongDesc { get; set; }
        }
    }
}
