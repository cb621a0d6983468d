/*
 * Builds the text of an 80 mm receipt that lists returned dishes and complimentary dishes from
 * settled order history over a time range. Generate prints a header with store, time range, meal
 * period and areas. It then runs two grouped SQL queries, built from the meal-period time
 * condition, the quoted type-ID list and an area filter, and prints each result grouped by reason,
 * with a quantity and amount per line and a total. The area filter comes back as an out value from
 * the returned-dish query helper and is reused by the complimentary query, so that helper must run
 * first. Query rows reach the printing code as Dish objects through a JSON round trip.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Drawing.Imaging;
using System.Text;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Newtonsoft.Json;
using Com.Dalvedex.Print;

namespace Com.Dalvedex.Print
{
    /// <summary>
    /// 退赠单的构造方法
    /// </summary>
    public class TuiDanZengSongReport80 : TuiDanZengSongReport
    {
        /// <summary>
        /// Both constructors set the paper type to the eighty-millimetre value, which is all this
        /// subclass adds to construction.
        /// </summary>
        public TuiDanZengSongReport80()
        {
            paperType = E_PAPER_TYPE.八十毫米;
        }

        /// <summary>
        /// 使用外部的cmd，为了在一个单据池内，因为要保证访问的是同一个数据库
        /// </summary>
        /// <param name="cmd"></param>
        public TuiDanZengSongReport80(IDbCommand cmd)
            : base(cmd)
        {
            paperType = E_PAPER_TYPE.八十毫米;
        }

        /// <summary>
        /// 获取本门店是不是零售版本
        /// </summary>
        /// <returns></returns>
        public bool JudgeRetailVersion()
        {
            // Starts empty so that a failed configuration read falls through to false.
            string retailFlag = "";
            try
            {
                // The "runmode" setting defaults to "0", which also yields false.
                retailFlag = Settings.GetSystemConfig("runmode", "0");
            }
            catch (Exception)
            {
            }
            // True only when the setting is exactly "11"; any other value, including a missing or
            // unreadable one, gives false. Generate uses this to choose the product word in the
            // title.
            return "11" == retailFlag ? true : false;
        }

        /// <summary>
        /// 获取打印门店名称
        /// </summary>
        /// <returns></returns>
        public string GetStoreName()
        {
            string storeName = "";
            // The entity comes from a cached lookup; when it is null the method returns an empty
            // string, and the header then shows the label with no name.
            SysStoreInfo obj = EntityTool.GetEntityUseCache<SysStoreInfo>("", "", "");
            if (!Object.Equals(null, obj))
            {
                // Trimmed so that padding stored in the column does not appear on the receipt.
                storeName = obj.StoreName.Trim();
            }
            return storeName;
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSqlValue(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal, for
            // example ab'c becomes ab''c; null is passed back as null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 获取打印厅面名称
        /// </summary>
        /// <param name="tmlcList"></param>
        /// <returns></returns>
        private string GetTmlcNameForXiaoShouDanJu(List<string> tmlcList)
        {
            // All enabled area entries are loaded once, and the selected IDs are resolved against
            // this list in memory.
            List<BaseTingMianLouCeng> baseTingMianLouCengList = EntityTool.GetEntityList<BaseTingMianLouCeng>("IsEnable = 1", "", "Memo");
            string tmlcName = "";
            // A null or empty selection is treated as every area.
            if (tmlcList != null && tmlcList.Count > 0)
            {
                for (int i = 0; i < tmlcList.Count; i++)
                {
                    // The select-all marker anywhere in the list replaces any names gathered so
                    // far with the all-areas text and stops the loop.
                    if (tmlcList[i] == "全选")
                    {
                        tmlcName = "全部厅面";
                        break;
                    }
                    else
                    {
                        // First throws InvalidOperationException when a selected ID is not among
                        // the enabled entries.
                        string name = baseTingMianLouCengList.First(r => r.UID == tmlcList[i]).TMLCName;
                        if (tmlcName == "")
                        {
                            // Names are joined with commas, so IDs for areas named X and Y give
                            // "X,Y".
                            tmlcName = name;
                        }
                        else
                        {
                            tmlcName = tmlcName + "," + name;
                        }
                    }
                }

            }
            else
            {
                tmlcName = "全部厅面";
            }
            return tmlcName;
        }

        /// <summary>
        /// 获取销售单据查询条件
        /// </summary>
        /// <param name="cbID"></param>
        /// <param name="beginQueryDate"></param>
        /// <param name="endQueryDate"></param>
        /// <param name="condition"></param>
        /// <returns></returns>
        private string GetXiaoShouCanBieCondition(string cbID, DateTime beginQueryDate, DateTime endQueryDate, string condition)
        {
            // An ID of "0" means no meal period, so cb stays null and only the date range is
            // filtered.
            BaseCanBie cb = null;
            if (cbID != "0")
            {
                cb = EntityTool.GetEntity<BaseCanBie>("UID='" + EscapeSqlValue(cbID) + "'");
            }

            string cbCondition = "";
            // "0" filters on the settlement time; any other value filters on the time the order
            // was added.
            if (condition == "0")
            {
                // Both bounds are inclusive and are written with a T separator. The condition
                // starts with AND so it can be appended directly after an existing WHERE clause.
                cbCondition = " AND HisOrderInfo.JieSuanTime >= '" + beginQueryDate.ToString("yyyy-MM-ddTHH:mm:ss") + "' AND HisOrderInfo.JieSuanTime <= '" + endQueryDate.ToString("yyyy-MM-ddTHH:mm:ss") + "' ";
                if (cb != null)
                {
                    // Only the clock part of the stored start and end times is used, and it is
                    // compared in the SQL against the clock part of the stored column.
                    string cbstart = cb.StartTime.ToString("HH:mm:ss");
                    string cbend = cb.EndTime.ToString("HH:mm:ss");
                    // This compares the full stored DateTime values, while the SQL uses only their
                    // clock parts. When start is not after end, both clock bounds must hold.
                    // Otherwise the period is taken to cross midnight: a start of 22:00:00 and an
                    // end of 02:00:00 on the same stored date select times at or after 22:00:00 or
                    // at or before 02:00:00.
                    if (cb.StartTime <= cb.EndTime)
                    {
                        cbCondition += " AND TIME(HisOrderInfo.JieSuanTime) >= '" + cbstart + "' AND TIME(HisOrderInfo.JieSuanTime) <= '" + cbend + "'";
                    }
                    else
                    {
                        cbCondition += " AND (TIME(HisOrderInfo.JieSuanTime) >= '" + cbstart + "' OR TIME(HisOrderInfo.JieSuanTime) <= '" + cbend + "')";
                    }
                }
            }
            else
            {
                // Same construction as above, applied to the add-time column.
                cbCondition = " AND HisOrderInfo.AddTime >= '" + beginQueryDate.ToString("yyyy-MM-ddTHH:mm:ss") + "' AND HisOrderInfo.AddTime <= '" + endQueryDate.ToString("yyyy-MM-ddTHH:mm:ss") + "' ";
                if (cb != null)
                {
                    string cbstart = cb.StartTime.ToString("HH:mm:ss");
                    string cbend = cb.EndTime.ToString("HH:mm:ss");
                    if (cb.StartTime <= cb.EndTime)
                    {
                        cbCondition += " AND TIME(HisOrderInfo.AddTime) >= '" + cbstart + "' AND TIME(HisOrderInfo.AddTime) <= '" + cbend + "'";
                    }
                    else
                    {
                        cbCondition += " AND (TIME(HisOrderInfo.AddTime) >= '" + cbstart + "' OR TIME(HisOrderInfo.AddTime) <= '" + cbend + "')";
                    }
                }
            }
            return cbCondition;
        }


        /// <summary>
        /// 获取退赠单中的退菜梳理
        /// </summary>
        /// <param name="typeIDsForSql"></param>
        /// <param name="sort"></param>
        /// <param name="canBieCondition"></param>
        /// <param name="tmlcList"></param>
        /// <param name="tmlcCondition">厅面查询条件，赠送部分同样使用</param>
        /// <returns></returns>
        private List<Dish> GetDishesForTuiZengDanJu(string typeIDsForSql, string sort, string canBieCondition, List<string> tmlcList, out string tmlcCondition)
        {
            // Mode "1" filters by the statistics type on the base dish record; any other value
            // filters by the type ID stored on the history line.
            string mode = Settings.GetSystemConfig("XiaoShouDanTypeMode", "0");
            tmlcCondition = "";
            // The area filter is built here and handed back through the out parameter so that
            // Generate can apply the identical filter to the complimentary query.
            if (tmlcList != null)
            {
                for (int i = 0; i < tmlcList.Count; i++)
                {
                    // Stops at the first select-all entry, and only IDs before it join the filter.
                    // A list that starts with it, or an empty list, leaves the filter empty, so no
                    // area restriction applies.
                    if (tmlcList[i] == "全选")
                    {
                        break;
                    }
                    else
                    {
                        if (tmlcCondition == "")
                        {
                            tmlcCondition = "'" + EscapeSqlValue(tmlcList[i]) + "'";
                        }
                        else
                        {
                            tmlcCondition += ",'" + EscapeSqlValue(tmlcList[i]) + "'";
                        }
                    }
                }
                if (tmlcList.Count > 0 && tmlcCondition != "")
                {
                    // For IDs a and b this yields " AND IFNULL(BaseZhuoTai.TMLCID,'') IN ('a','b')
                    // "; an order table with no matching base table record has its area read as an
                    // empty string.
                    tmlcCondition = " AND IFNULL(BaseZhuoTai.TMLCID,'') IN (" + tmlcCondition + ") ";
                }
            }

            string tuiSql = "";
            if (mode == "1")
            {
                // Returned items come from two sources, table dishes and package detail dishes,
                // which are unioned before grouping. Each branch keeps the returned-record UID so
                // that UNION's duplicate removal does not merge separate records with identical
                // values. Grouping by reason, name, price and unit sums the quantity and
                // multiplies the sum by the price: 2 and 1 of a 15.00 dish under one reason give 3
                // and 45.00.
                tuiSql = "SELECT TuiCaiDesc,sum(DishNum) as sumTuiCaiNum,DishName,DishPrice,UnitName,(sum(DishNum) * DishPrice) as DishTotalMoney FROM (SELECT HisOrderTuiCaiDish.UID UID,HisOrderTuiCaiDish.TuiCaiDesc TuiCaiDesc,HisOrderTuiCaiDish.DishNum DishNum,HisOrderZhuoTaiDish.DishName DishName,HisOrderZhuoTaiDish.DishPrice DishPrice,HisOrderZhuoTaiDish.UnitName UnitName FROM HisOrderTuiCaiDish " +
                    " INNER JOIN HisOrderInfo ON HisOrderTuiCaiDish.OrderID = HisOrderInfo.UID " +
                    " INNER JOIN HisOrderZhuoTaiDish ON HisOrderTuiCaiDish.OrderZhuoTaiDishID = HisOrderZhuoTaiDish.UID " +
                    " INNER JOIN HisOrderZhuoTai ON HisOrderZhuoTai.UID = HisOrderTuiCaiDish.OrderZhuoTaiID LEFT JOIN BaseZhuoTai ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID INNER JOIN BaseDish ON BaseDish.UID=HisOrderZhuoTaiDish.DishID " +
                    " WHERE BaseDish.StatisticsTypeID IN (" + typeIDsForSql + ") " + canBieCondition + tmlcCondition +
                    " UNION " +
                    " SELECT HisOrderTuiCaiDish.UID UID,HisOrderTuiCaiDish.TuiCaiDesc TuiCaiDesc,HisOrderTuiCaiDish.DishNum DishNum,HisOrderPackageDishDetail.DishName DishName,HisOrderPackageDishDetail.DishPrice DishPrice,HisOrderPackageDishDetail.UnitName UnitName FROM HisOrderTuiCaiDish " +
                    " INNER JOIN HisOrderInfo ON HisOrderTuiCaiDish.OrderID = HisOrderInfo.UID " +
                    " INNER JOIN HisOrderPackageDishDetail ON HisOrderTuiCaiDish.PackageDishDetailID = HisOrderPackageDishDetail.UID " +
                    " INNER JOIN HisOrderZhuoTai ON HisOrderZhuoTai.UID = HisOrderTuiCaiDish.OrderZhuoTaiID LEFT JOIN BaseZhuoTai ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID INNER JOIN BaseDish ON BaseDish.UID=HisOrderPackageDishDetail.DishID " +
                    " WHERE BaseDish.StatisticsTypeID IN (" + typeIDsForSql + ") " + canBieCondition + tmlcCondition +
                    ") AS t " +
                    " GROUP BY TuiCaiDesc,DishName,DishPrice,UnitName";
            }
            else
            {
                // Same query, but the type filter reads DishTypeID from the history rows, so
                // BaseDish is not joined.
                tuiSql = "SELECT TuiCaiDesc,sum(DishNum) as sumTuiCaiNum,DishName,DishPrice,UnitName,(sum(DishNum) * DishPrice) as DishTotalMoney FROM (SELECT HisOrderTuiCaiDish.UID UID,HisOrderTuiCaiDish.TuiCaiDesc TuiCaiDesc,HisOrderTuiCaiDish.DishNum DishNum,HisOrderZhuoTaiDish.DishName DishName,HisOrderZhuoTaiDish.DishPrice DishPrice,HisOrderZhuoTaiDish.UnitName UnitName FROM HisOrderTuiCaiDish " +
                    " INNER JOIN HisOrderInfo ON HisOrderTuiCaiDish.OrderID = HisOrderInfo.UID " +
                    " INNER JOIN HisOrderZhuoTaiDish ON HisOrderTuiCaiDish.OrderZhuoTaiDishID = HisOrderZhuoTaiDish.UID " +
                    " INNER JOIN HisOrderZhuoTai ON HisOrderZhuoTai.UID = HisOrderTuiCaiDish.OrderZhuoTaiID LEFT JOIN BaseZhuoTai ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID" +
                    " WHERE HisOrderZhuoTaiDish.DishTypeID IN (" + typeIDsForSql + ") " + canBieCondition + tmlcCondition +
                    " UNION " +
                    " SELECT HisOrderTuiCaiDish.UID UID,HisOrderTuiCaiDish.TuiCaiDesc TuiCaiDesc,HisOrderTuiCaiDish.DishNum DishNum,HisOrderPackageDishDetail.DishName DishName,HisOrderPackageDishDetail.DishPrice DishPrice,HisOrderPackageDishDetail.UnitName UnitName FROM HisOrderTuiCaiDish " +
                    " INNER JOIN HisOrderInfo ON HisOrderTuiCaiDish.OrderID = HisOrderInfo.UID " +
                    " INNER JOIN HisOrderPackageDishDetail ON HisOrderTuiCaiDish.PackageDishDetailID = HisOrderPackageDishDetail.UID " +
                    " INNER JOIN HisOrderZhuoTai ON HisOrderZhuoTai.UID = HisOrderTuiCaiDish.OrderZhuoTaiID LEFT JOIN BaseZhuoTai ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID WHERE HisOrderPackageDishDetail.DishTypeID IN (" + typeIDsForSql + ") " + canBieCondition + tmlcCondition +
                    ") AS t " +
                    " GROUP BY TuiCaiDesc,DishName,DishPrice,UnitName";
            }

            // "1" orders by quantity and "2" by amount, each within reason; any other value orders
            // by reason only. Reason always comes first, and the printing loop relies on this to
            // print one heading per reason.
            if (sort == "1") //按数量排序
            {
                tuiSql += " ORDER BY TuiCaiDesc,sumTuiCaiNum";
            }
            else if (sort == "2")//按金额排序
            {
                tuiSql += " ORDER BY TuiCaiDesc,DishTotalMoney";
            }
            else
            {
                tuiSql += " ORDER BY TuiCaiDesc";
            }
            // The query result is serialized to JSON and read back as Dish objects, so each result
            // column fills the Dish property of the same name. Aliases such as sumTuiCaiNum and
            // DishTotalMoney must keep matching those properties.
            return JsonConvert.DeserializeObject<List<Dish>>(JsonConvert.SerializeObject(ExecuteQuery(tuiSql, null)));
        }

        ///<summary>根据条件生成退赠单
        ///</summary>
        public override String Generate(DateTime beginQueryDate, DateTime endQueryDate, string cbID, string sort, string condition, List<string> typeids, List<string> tmlcList, out bool hasData)
        {
            // hasData becomes true only when at least one of the two sections returns a row.
            hasData = false;
            StringBuilder dataToPrint = new StringBuilder();
            //增加单据打印护头
            string productName = JudgeRetailVersion() ? "商品" : "菜品";
            // Title line in double size, followed by a blank line.
            dataToPrint.Append(DanJu.GetPrintLine(productName + "退赠单(已结算)", E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍大小)
                + PrintBlank());
            string storeName = GetStoreName();
            dataToPrint.Append(DanJu.GetPrintLine("门店名称：" + storeName, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            dataToPrint.Append(DanJu.GetPrintLine("开始时间：" + beginQueryDate.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            dataToPrint.Append(DanJu.GetPrintLine("截止时间：" + endQueryDate.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            // The print time is taken from the local clock when the report is generated.
            dataToPrint.Append(DanJu.GetPrintLine("打印时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            BaseCanBie cb = null;
            // Looked up again here only to print the meal-period name; "0", or a lookup that
            // returns null, prints the all-periods text.
            if (cbID != "0")
            {
                cb = EntityTool.GetEntity<BaseCanBie>("UID='" + EscapeSqlValue(cbID) + "'");
            }
            dataToPrint.Append(DanJu.GetPrintLine("餐别：" + (cb != null ? cb.CBName : "全部餐别"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            // Area names come from the selected IDs; a null or empty list, or the select-all
            // marker, prints the all-areas text.
            string tmlcName = GetTmlcNameForXiaoShouDanJu(tmlcList);
            if (tmlcName != "")
            {
                dataToPrint.Append(DanJu.GetPrintLine("厅面：" + tmlcName, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            }
            dataToPrint.Append(PrintBlank());

            //退菜
            dataToPrint.Append(DanJu.GetPrintLine("退菜", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍大小));
            // The same date and meal-period condition is shared by both sections.
            string canBieCondition = GetXiaoShouCanBieCondition(cbID, beginQueryDate, endQueryDate, condition);
            StringBuilder typeIDsForSql = new StringBuilder();
            // Each type ID is escaped, quoted and joined with commas, so A and B'C give
            // 'A','B''C', ready to sit inside IN (...).
            for (int i = 0; i < typeids.Count; i++)
            {
                string type = (string)typeids[i];
                if (i > 0)
                {
                    typeIDsForSql.Append(",");
                }
                typeIDsForSql.Append("'" + EscapeSqlValue(type) + "'");
            }
            // This call must come before the complimentary query because it produces
            // tmlcCondition, which that query appends.
            List<Dish> tuiCaiList = GetDishesForTuiZengDanJu(typeIDsForSql.ToString(), sort, canBieCondition, tmlcList, out string tmlcCondition);

            // Any exception while printing this section is caught and dropped. Text appended
            // before the failure stays, and generation continues with the complimentary section.
            try
            {
                // An empty result prints a no-returns line and leaves hasData unchanged; the total
                // line below is still printed with zero values.
                if (tuiCaiList.Count <= 0)
                {
                    dataToPrint.Append(PrintBlank());
                    dataToPrint.Append(DanJu.GetPrintLine("无退菜信息", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                }
                else
                {
                    hasData = true;
                    dataToPrint.Append(PrintBlank());
                    // The column heading is spaced to match the 20, 10 and 12 widths used on each
                    // row.
                    dataToPrint.Append(DanJu.GetPrintLine("品名                      数量        金额", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                }
                string DishTypeName = "";
                decimal totalSumTuiCaiNum = 0;
                decimal totalSumTuiCaiTotalMoney = 0;
                for (int i = 0; i < tuiCaiList.Count; i++)
                {
                    Dish current = tuiCaiList[i];
                    // The running totals add every row across all reasons.
                    totalSumTuiCaiNum += current.sumTuiCaiNum;
                    totalSumTuiCaiTotalMoney += current.DishTotalMoney;
                    // Rows are sorted by reason first, so a heading printed each time the reason
                    // changes gives each reason exactly one heading. The tracker starts empty, so
                    // a first row whose reason is an empty string gets no heading.
                    if (DishTypeName != current.TuiCaiDesc)
                    {
                        DishTypeName = current.TuiCaiDesc;
                        dataToPrint.Append(PrintBlank());
                        dataToPrint.Append(DanJu.GetPrintLine(current.TuiCaiDesc + "：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        dataToPrint.Append(PrintBlank());
                    }
                    //设置菜品名称
                    if (GetStrLength(current.DishName) <= 20)
                    {
                        // Names measuring at most 20 by GetStrLength fit on one line: the name in
                        // 20 columns, quantity with unit in 10 and amount in 12, 42 columns in
                        // all.
                        dataToPrint.Append(DanJu.GetPrintLine(FixStringLength(current.DishName ?? "", 20) +
                            FixLeftStringLength(Formatter.DecimalFormatter(current.sumTuiCaiNum) + current.UnitName, 10) +
                           FixLeftStringLength(Formatter.DecimalMoneyFormatter(current.DishTotalMoney), 12), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    }
                    else
                    {
                        // Longer names get a line of their own, and the figures go on the next
                        // line after 20 columns of blank lead.
                        dataToPrint.Append(DanJu.GetPrintLine(current.DishName, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        dataToPrint.Append(DanJu.GetPrintLine(
                            FixLeftStringLength(" ", 20) +
                            FixLeftStringLength(Formatter.DecimalFormatter(current.sumTuiCaiNum) + current.UnitName, 10) +
                           FixLeftStringLength(Formatter.DecimalMoneyFormatter(current.DishTotalMoney), 12), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    }
                }
                dataToPrint.Append(PrintBlank());
                // The total line is printed double height, and its quantity carries no unit.
                dataToPrint.Append(DanJu.GetPrintLine(FixStringLength("合计", 20) +
                            FixLeftStringLength(Formatter.DecimalFormatter(totalSumTuiCaiNum) ?? "", 10) +
                           FixLeftStringLength(Formatter.DecimalMoneyFormatter(totalSumTuiCaiTotalMoney), 12), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));
                dataToPrint.Append(PrintBlank());
            }
            catch (Exception ex)
            {

            }

            //赠送
            dataToPrint.Append(PrintBlank());
            dataToPrint.Append(DanJu.GetPrintLine("赠送", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍大小));
            // The mode is read again here and chooses the type filter the same way as for returned
            // dishes.
            string mode = Settings.GetSystemConfig("XiaoShouDanTypeMode", "0");
            string zengSongSql = "";
            if (mode == "1")
            {
                // The complimentary query filters by the selected areas, as the returned section does.
                zengSongSql = "SELECT HisOrderZengSongDish.ZengSongDesc,sum(HisOrderZengSongDish.DishNum) as sumZengSongNum,HisOrderZhuoTaiDish.DishName,HisOrderZhuoTaiDish.DishPrice,HisOrderZhuoTaiDish.UnitName,(sum(HisOrderZengSongDish.DishNum) * HisOrderZhuoTaiDish.DishPrice) as DishTotalMoney " +
                    " FROM HisOrderZengSongDish INNER JOIN HisOrderInfo ON HisOrderZengSongDish.OrderID = HisOrderInfo.UID INNER JOIN " +
                    " HisOrderZhuoTaiDish ON HisOrderZengSongDish.OrderZhuoTaiDishID = HisOrderZhuoTaiDish.UID LEFT JOIN HisOrderZhuoTai ON HisOrderZhuoTai.UID = HisOrderZengSongDish.OrderZhuoTaiID LEFT JOIN BaseZhuoTai ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID " +
                    " INNER JOIN BaseDish ON BaseDish.UID = HisOrderZhuoTaiDish.DishID" +
                    " WHERE BaseDish.StatisticsTypeID IN (" + typeIDsForSql.ToString() + ") " + canBieCondition + tmlcCondition +
                    " GROUP BY HisOrderZengSongDish.ZengSongDesc,HisOrderZhuoTaiDish.DishName,HisOrderZhuoTaiDish.DishPrice,HisOrderZhuoTaiDish.UnitName";
            }
            else
            {
                // Unlike the returned-dish query, this one reads only table dishes with no package
                // detail part, and it groups directly without a UNION subquery.
                zengSongSql = "SELECT HisOrderZengSongDish.ZengSongDesc,sum(HisOrderZengSongDish.DishNum) as sumZengSongNum,HisOrderZhuoTaiDish.DishName,HisOrderZhuoTaiDish.DishPrice,HisOrderZhuoTaiDish.UnitName,(sum(HisOrderZengSongDish.DishNum) * HisOrderZhuoTaiDish.DishPrice) as DishTotalMoney " +
                    " FROM HisOrderZengSongDish INNER JOIN HisOrderInfo ON HisOrderZengSongDish.OrderID = HisOrderInfo.UID INNER JOIN " +
                    " HisOrderZhuoTaiDish ON HisOrderZengSongDish.OrderZhuoTaiDishID = HisOrderZhuoTaiDish.UID LEFT JOIN HisOrderZhuoTai ON HisOrderZhuoTai.UID = HisOrderZengSongDish.OrderZhuoTaiID LEFT JOIN BaseZhuoTai ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID " +
                    " WHERE HisOrderZhuoTaiDish.DishTypeID IN (" + typeIDsForSql.ToString() + ") " + canBieCondition + tmlcCondition +
                    " GROUP BY HisOrderZengSongDish.ZengSongDesc,HisOrderZhuoTaiDish.DishName,HisOrderZhuoTaiDish.DishPrice,HisOrderZhuoTaiDish.UnitName";
            }
            // Ordering matches the returned-dish section, so the grouping loop below prints one
            // heading per reason.
            if (sort == "1") //按数量排序
            {
                zengSongSql += " ORDER BY HisOrderZengSongDish.ZengSongDesc,sumZengSongNum";
            }
            else if (sort == "2")//按金额排序
            {
                zengSongSql += " ORDER BY HisOrderZengSongDish.ZengSongDesc,DishTotalMoney";
            }
            else
            {
                zengSongSql += " ORDER BY HisOrderZengSongDish.ZengSongDesc";
            }
            // The same JSON round trip fills sumZengSongNum, ZengSongDesc and DishTotalMoney on
            // each Dish.
            List<Dish> zengSongList = JsonConvert.DeserializeObject<List<Dish>>(JsonConvert.SerializeObject(ExecuteQuery(zengSongSql, null)));
            // As in the returned section, any exception here is swallowed, and the cut-page output
            // is still appended afterwards.
            try
            {
                if (zengSongList.Count <= 0)
                {
                    dataToPrint.Append(PrintBlank());
                    dataToPrint.Append(DanJu.GetPrintLine("无赠送信息", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                }
                else
                {
                    // Setting hasData here covers the case where only complimentary rows exist.
                    hasData = true;
                    dataToPrint.Append(PrintBlank());
                    dataToPrint.Append(DanJu.GetPrintLine("品名                      数量        金额", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                }
                string DishTypeName = "";
                decimal totalSumZengSongNum = 0;
                decimal totalSumZengSongTotalMoney = 0;
                for (int i = 0; i < zengSongList.Count; i++)
                {
                    Dish current = zengSongList[i];
                    totalSumZengSongNum += current.sumZengSongNum;
                    totalSumZengSongTotalMoney += current.DishTotalMoney;
                    // A heading is printed whenever the complimentary reason differs from the
                    // previous row's.
                    if (DishTypeName != current.ZengSongDesc)
                    {
                        DishTypeName = current.ZengSongDesc;
                        dataToPrint.Append(PrintBlank());
                        dataToPrint.Append(DanJu.GetPrintLine(current.ZengSongDesc + "：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        dataToPrint.Append(PrintBlank());
                    }
                    //设置菜品名称
                    if (GetStrLength(current.DishName) <= 20)
                    {
                        dataToPrint.Append(DanJu.GetPrintLine(FixStringLength(current.DishName ?? "", 20) +
                            FixLeftStringLength(Formatter.DecimalFormatter(current.sumZengSongNum) + current.UnitName, 10) +
                           FixLeftStringLength(Formatter.DecimalMoneyFormatter(current.DishTotalMoney), 12), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    }
                    else
                    {
                        // Long names are split over two lines in the same way as for returned
                        // dishes.
                        dataToPrint.Append(DanJu.GetPrintLine(current.DishName, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        dataToPrint.Append(DanJu.GetPrintLine(
                            FixLeftStringLength(" ", 20) +
                            FixLeftStringLength(current.sumZengSongNum + current.UnitName, 10) +
                           FixLeftStringLength(Formatter.DecimalMoneyFormatter(current.DishTotalMoney), 12), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    }
                }
                dataToPrint.Append(PrintBlank());
                // Complimentary totals, printed double height like the returned total.
                dataToPrint.Append(DanJu.GetPrintLine(FixStringLength("合计", 20) +
                            FixLeftStringLength(Formatter.DecimalFormatter(totalSumZengSongNum) ?? "", 10) +
                           FixLeftStringLength(Formatter.DecimalMoneyFormatter(totalSumZengSongTotalMoney), 12), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));
                dataToPrint.Append(PrintBlank());
            }
            catch (Exception ex)
            {

            }
            //设置走纸
            dataToPrint.Append(PrintCutPage());
            // The returned string holds the report text plus whatever PrintBlank and PrintCutPage
            // emit; hasData tells the caller whether either section had rows.
            return dataToPrint.ToString();
        }

        /// <summary>
        /// Holds one grouped row from either query. Returned rows fill sumTuiCaiNum and TuiCaiDesc,
        /// complimentary rows fill sumZengSongNum and ZengSongDesc, and both fill DishName,
        /// UnitName and DishTotalMoney. Property names must match the SQL column aliases for the
        /// JSON mapping to fill them.
        /// </summary>
        public class Dish
        {
            public string DishName
            {
                get;
                set;
            }
            public string TypeName
            {
                get;
                set;
            }
            public decimal DishNum
            {
                get;
                set;
            }
            public decimal DishTotalMoney
            {
                get;
                set;
            }
            /// <summary>
            /// 退菜种类数量
            /// </summary>
            public decimal sumTuiCaiNum { get; set; }
            /// <summary>
            /// 退菜原因
            /// </summary>
            public string TuiCaiDesc { get; set; }
            /// <summary>
            /// 退菜菜品单位
            /// </summary>
            public string UnitName { get; set; }
            /// <summary>
            /// 赠送种类数量
            /// </summary>
            public decimal sumZengSongNum { get; set; }
            /// <summary>
            /// 赠送菜品原因
            /// </summary>
            public string ZengSongDesc { get; set; }
        }
    }

}
