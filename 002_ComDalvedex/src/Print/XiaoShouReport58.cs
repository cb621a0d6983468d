/*
 * Builds the text of a settled-sales report for 58 mm paper from order history in the database.
 * Generate writes the header, then builds one time filter with GetXiaoShouCanBieCondition and
 * reuses it for each requested type. For each type it asks GetDishesForXiaoShouDanJu for
 * aggregated rows and prints them with a subtotal, then adds a grand total, the operator and a cut
 * command. The SQL is put together by string concatenation, so caller-supplied IDs pass through
 * EscapeSql before being placed in quoted literals. Settings read at call time choose the title
 * layout, the type grouping and whether package dishes are split.
 */
using Com.Dalvedex.Data;
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using Com.Dalvedex.Common;
using System.Linq;

namespace Com.Dalvedex.Print
{
    public class XiaoShouReport58 : XiaoShouReport
    {
        /// <summary>
        /// One aggregated report row. It is filled only by the JSON round trip in
        /// GetDishesForXiaoShouDanJu, so the property names must stay equal to the SQL column
        /// aliases DishName, TypeName, DishNum and DishTotalMoney.
        /// </summary>
        public class Dish
        {
            public string DishName
            {
                get; set;
            }
            public string TypeName
            {
                get; set;
            }
            public decimal DishNum
            {
                get; set;
            }
            public decimal DishTotalMoney
            {
                get; set;
            }
        }

        /// <summary>
        /// Both constructors set the inherited paperType to 五十八毫米; the overload taking an
        /// IDbCommand also hands that command to the base constructor.
        /// </summary>
        public XiaoShouReport58() : base()
        {
            paperType = E_PAPER_TYPE.五十八毫米;
        }

        public XiaoShouReport58(System.Data.IDbCommand cmd)
            : base(cmd)
        {
            paperType = E_PAPER_TYPE.五十八毫米;
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a single-quoted SQL literal, e.g.
        /// a'b becomes a''b; a null input returns null instead of throwing.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        //判断当前版本
        public bool JudgeRetailVersion()
        {
            string runMode = "";
            // Any exception while reading the setting is swallowed, leaving runMode empty so the
            // method returns false.
            try
            {
                runMode = Settings.GetSystemConfig("runmode", "0");
            }
            catch (Exception)
            {
            }
            // Only the exact string "11" counts as retail mode; Generate then titles the report 商品
            // instead of 菜品.
            if ("11" == runMode)
            {
                return true;
            }
            return false;
        }

        public string GetStoreName()
        {
            string storeName = "";
            // The store record comes from the entity cache; when none is found the result stays
            // empty, and Generate treats an empty name as no store name in its title modes.
            SysStoreInfo storeInfo = EntityTool.GetEntityUseCache<SysStoreInfo>("", "", "");
            if (!object.Equals(null, storeInfo))
            {
                storeName = storeInfo.StoreName.Trim();
            }
            return storeName;
        }

        /// <summary>
        /// 获取最终查询条件
        /// </summary>
        /// <param name="cbID"></param>
        /// <param name="beginQueryDate"></param>
        /// <param name="endQueryDate"></param>
        /// <param name="condition"></param>
        /// <returns></returns>
        string GetXiaoShouCanBieCondition(string cbID, DateTime beginQueryDate, DateTime endQueryDate, string condition)
        {
            BaseCanBie cb = null;
            // A cbID of "0" means all meal periods: no BaseCanBie is looked up, cb stays null, and
            // only the date range below is applied.
            if (cbID != "0")
            {
                cb = EntityTool.GetEntity<BaseCanBie>("UID='" + EscapeSql(cbID) + "'");
            }
            // Chooses how the time of day is cut out of a timestamp: SQL Server uses convert with
            // style 108, the other database uses time().
            bool usingsqlserverdb = DataManager.UsingSqlServer;
            string sqlCondition = "";
            // 按结算统计
            if (condition == "0")
            {
                // Condition "0" filters on settlement time; both ends of the range are inclusive
                // and are written as yyyy-MM-ddTHH:mm:ss text literals.
                sqlCondition = " AND HisOrderInfo.JieSuanTime >= '" + beginQueryDate.ToString("yyyy-MM-ddTHH:mm:ss") + "' AND HisOrderInfo.JieSuanTime <= '" + endQueryDate.ToString("yyyy-MM-ddTHH:mm:ss") + "' ";
                if (cb != null)
                {
                    // "HH" is the 24-hour hour in .NET, so a 14:30 start is written as
                    // 14:30:00 in this time-of-day comparison.
                    string beginTime = cb.StartTime.ToString("HH:mm:ss");
                    string endTime = cb.EndTime.ToString("HH:mm:ss");
                    // A meal period that does not cross midnight keeps times between start and
                    // end, both inclusive; e.g. 11:00:00 to 14:00:00 keeps 12:30:00 and drops
                    // 15:00:00.
                    if (cb.StartTime <= cb.EndTime)
                    {
                        if (!usingsqlserverdb)
                        {
                            sqlCondition += " AND time(HisOrderInfo.JieSuanTime) >= '" + beginTime + "' AND time(HisOrderInfo.JieSuanTime) <= '" + endTime + "'";
                        }
                        else
                        {
                            // Style 108 gives hh:mi:ss, the same zero-padded form as beginTime and
                            // endTime, so the text comparison orders times correctly.
                            sqlCondition += " AND convert(char(10),HisOrderInfo.JieSuanTime,108) >= '" + beginTime + "' AND convert(char(10),HisOrderInfo.JieSuanTime,108) <= '" + endTime + "'";
                        }
                    }
                    else
                    {
                        // Here the period crosses midnight, so either bound may match: e.g.
                        // 22:00:00 to 02:00:00 keeps 23:30:00 and 01:15:00 but drops 12:00:00. The
                        // parentheses keep the OR from breaking out of the surrounding AND chain.
                        if (!usingsqlserverdb)
                        {
                            sqlCondition += " AND (time(HisOrderInfo.JieSuanTime) >= '" + beginTime + "' OR time(HisOrderInfo.JieSuanTime) <= '" + endTime + "')";
                        }
                        else
                        {
                            // On SQL Server this wrapping branch compares just the time part of
                            // JieSuanTime, as the non-wrapping branch does.
                            sqlCondition += " AND (convert(char(10),HisOrderInfo.JieSuanTime,108) >= '" + beginTime + "' OR convert(char(10),HisOrderInfo.JieSuanTime,108) <= '" + endTime + "')";
                        }
                    }
                }
            }
            else  // 按开单统计
            {
                // Any condition other than "0" filters on order creation time instead, with the
                // same inclusive range.
                sqlCondition = " AND HisOrderInfo.AddTime >= '" + beginQueryDate.ToString("yyyy-MM-ddTHH:mm:ss") + "' AND HisOrderInfo.AddTime <= '" + endQueryDate.ToString("yyyy-MM-ddTHH:mm:ss") + "' ";
                if (cb != null)
                {
                    string beginTime = cb.StartTime.ToString("HH:mm:ss");
                    string endTime = cb.EndTime.ToString("HH:mm:ss");
                    // Like the settlement branch, this compares only the time part of AddTime,
                    // with a per-database variant.
                    string addTimeOfDay = usingsqlserverdb ? "convert(char(10),HisOrderInfo.AddTime,108)" : "time(HisOrderInfo.AddTime)";
                    if (cb.StartTime <= cb.EndTime)
                    {
                        // Non-wrapping period, inclusive on both ends as in the settlement branch.
                        sqlCondition += " AND " + addTimeOfDay + " >= '" + beginTime + "' AND " + addTimeOfDay + " <= '" + endTime + "'";
                    }
                    else
                    {
                        sqlCondition += " AND (" + addTimeOfDay + " >= '" + beginTime + "' OR " + addTimeOfDay + " <= '" + endTime + "')";
                    }
                }
            }
            // The result is never empty and always starts with " AND", so callers append it
            // directly after their other WHERE terms.
            return sqlCondition;
        }
        /// <summary>
        /// 获取菜品销售情况列表
        /// </summary>
        /// <param name="typeid">菜品类型ID</param>
        /// <param name="sort">排序方式</param>
        /// <param name="canBieCondition">查询条件</param>
        /// <param name="tmlcList"></param>
        /// <returns></returns>
        List<Dish> GetDishesForXiaoShouDanJu(string typeid, string sort, string canBieCondition, List<string> tmlcList)
        {
            // Two settings select one of four SQL shapes: XiaoShouDanTypeMode "0" groups by
            // cooking type from BaseDishType and any other value by statistics type;
            // XiaoShouDanChaiFenTaoCan "1" splits package dishes into their component dishes, any
            // other value counts each package as one dish.
            string typeMode = Settings.GetSystemConfig("XiaoShouDanTypeMode", "0");
            string chaifenTaocan = Settings.GetSystemConfig("XiaoShouDanChaiFenTaoCan", "1");
            typeid = EscapeSql(typeid);
            string tmlcCondition = "";
            // Builds a quoted, escaped IN list of hall IDs. The loop stops at the first 全选 entry,
            // so a list starting with 全选 yields no hall filter, while e.g. [a, b] yields 'a','b'.
            if (tmlcList != null)
            {
                for (int i = 0; i < tmlcList.Count; i++)
                {
                    if (tmlcList[i] == "全选")
                    {
                        break;
                    } //如果选择的全选，则查询出来的厅面条件为空
                    if (tmlcCondition == "")
                    {
                        tmlcCondition = "'" + EscapeSql(tmlcList[i]) + "'";
                    }
                    else
                    {
                        tmlcCondition += ",'" + EscapeSql(tmlcList[i]) + "'";
                    }
                }
                // A null or empty list, or one with nothing before 全选, adds no filter. IFNULL
                // turns a missing TMLCID into '', including tables that have no BaseZhuoTai row
                // through the LEFT JOIN; such rows match only if an empty ID was selected.
                if (tmlcList.Count > 0 && tmlcCondition != "")
                {
                    tmlcCondition = " AND IFNULL(BaseZhuoTai.TMLCID,'') IN (" + tmlcCondition + ") ";
                }
            }
            string sql = "";
            if (typeMode == "0") //按烹饪类型
            {
                if (chaifenTaocan == "1")  //拆分套餐
                {
                    // Split mode unions ordinary dish rows (IsPackage = 0, so package headers drop
                    // out) with package detail rows whose counts are multiplied by the parent's
                    // count: a detail of 2 inside a package ordered 3 times counts 6, and gifted
                    // counts scale the same way. Selecting each row's UID keeps distinct rows from
                    // being merged by UNION; the outer query then sums sold plus gifted count per
                    // dish name and type.
                    sql = @"SELECT DishName, SUM(DishTotalMoney) AS DishTotalMoney, SUM(DishNum + DishZengSongNum) AS DishNum,TypeName FROM
                    (SELECT HisOrderZhuoTaiDish.UID,HisOrderZhuoTaiDish.DishName,HisOrderZhuoTaiDish.DishTotalMoney,HisOrderZhuoTaiDish.DishNum,HisOrderZhuoTaiDish.DishZengSongNum,BaseDishType.TypeName FROM 
                    HisOrderZhuoTaiDish INNER JOIN BaseDishType ON HisOrderZhuoTaiDish.DishTypeID = BaseDishType.UID
                    INNER JOIN HisOrderZhuoTai ON HisOrderZhuoTai.UID = HisOrderZhuoTaiDish.OrderZhuoTaiID LEFT JOIN BaseZhuoTai ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID INNER JOIN HisOrderInfo ON HisOrderZhuoTaiDish.OrderID = HisOrderInfo.UID WHERE HisOrderZhuoTaiDish.IsPackage = 0 AND BaseDishType.UID = '" + typeid + "'" + canBieCondition + tmlcCondition +
                    @" UNION
                    SELECT HisOrderPackageDishDetail.UID,HisOrderPackageDishDetail.DishName,HisOrderPackageDishDetail.DishTotalMoney,HisOrderPackageDishDetail.DishNum * HisOrderZhuoTaiDish.DishNum,HisOrderPackageDishDetail.DishNum * HisOrderZhuoTaiDish.DishZengSongNum,BaseDishType.TypeName  FROM 
                    HisOrderPackageDishDetail INNER JOIN BaseDishType ON HisOrderPackageDishDetail.DishTypeID = BaseDishType.UID INNER JOIN HisOrderZhuoTaiDish ON HisOrderZhuoTaiDish.UID = HisOrderPackageDishDetail.OrderZhuoTaiDishID 
                    INNER JOIN HisOrderZhuoTai ON HisOrderZhuoTai.UID = HisOrderPackageDishDetail.OrderZhuoTaiID LEFT JOIN BaseZhuoTai ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID INNER JOIN HisOrderInfo ON HisOrderPackageDishDetail.OrderID = HisOrderInfo.UID WHERE BaseDishType.UID = '" + typeid + "'" + canBieCondition + tmlcCondition + ") AS t GROUP BY DishName, TypeName ";
                }
                else
                {
                    // Without splitting, packages count as their own rows because there is no
                    // IsPackage filter, and the type is matched on HisOrderZhuoTaiDish.DishTypeID
                    // directly. DishNum again includes gifted quantity.
                    sql = @"SELECT HisOrderZhuoTaiDish.DishName AS DishName, SUM(HisOrderZhuoTaiDish.DishTotalMoney) AS DishTotalMoney, SUM(HisOrderZhuoTaiDish.DishNum + HisOrderZhuoTaiDish.DishZengSongNum) AS DishNum, BaseDishType.TypeName AS TypeName FROM 
                    HisOrderZhuoTaiDish INNER JOIN BaseDishType ON HisOrderZhuoTaiDish.DishTypeID = BaseDishType.UID 
                    INNER JOIN HisOrderInfo ON HisOrderZhuoTaiDish.OrderID = HisOrderInfo.UID 
                    INNER JOIN HisOrderZhuoTai ON HisOrderZhuoTai.UID = HisOrderZhuoTaiDish.OrderZhuoTaiID LEFT JOIN BaseZhuoTai ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID WHERE HisOrderZhuoTaiDish.DishTypeID = '" + typeid + "'" + canBieCondition + tmlcCondition + " GROUP BY HisOrderZhuoTaiDish.DishName, BaseDishType.TypeName";
                }
            }
            else //按统计类型
            {
                if (chaifenTaocan == "1")  //拆分套餐
                {
                    // Statistics types come through a LEFT JOIN, so a dish with no statistics type
                    // gets the name 系统类型 and an ID of '', which a typeid of "" selects. The split
                    // and unsplit variants otherwise mirror the cooking-type queries.
                    sql = @"SELECT DishName, SUM(DishTotalMoney) AS DishTotalMoney, SUM(DishNum + DishZengSongNum) AS DishNum,TypeName FROM
                    (SELECT HisOrderZhuoTaiDish.UID,HisOrderZhuoTaiDish.DishName,HisOrderZhuoTaiDish.DishTotalMoney,HisOrderZhuoTaiDish.DishNum,HisOrderZhuoTaiDish.DishZengSongNum,IFNULL(BaseDishStatisticsType.StatisticsName,'系统类型') AS TypeName FROM 
                    HisOrderZhuoTaiDish INNER JOIN BaseDish ON HisOrderZhuoTaiDish.DishID = BaseDish.UID LEFT JOIN BaseDishStatisticsType ON BaseDishStatisticsType.UID = BaseDish.StatisticsTypeID INNER JOIN HisOrderZhuoTai ON HisOrderZhuoTai.UID = HisOrderZhuoTaiDish.OrderZhuoTaiID LEFT JOIN BaseZhuoTai ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID INNER JOIN HisOrderInfo ON HisOrderZhuoTaiDish.OrderID = HisOrderInfo.UID WHERE HisOrderZhuoTaiDish.IsPackage = 0 AND IFNULL(BaseDishStatisticsType.UID,'') = '" + typeid + "'" + canBieCondition + tmlcCondition +
                    @" UNION
                    SELECT HisOrderPackageDishDetail.UID,HisOrderPackageDishDetail.DishName,HisOrderPackageDishDetail.DishTotalMoney,HisOrderPackageDishDetail.DishNum * HisOrderZhuoTaiDish.DishNum,HisOrderPackageDishDetail.DishNum * HisOrderZhuoTaiDish.DishZengSongNum,IFNULL(BaseDishStatisticsType.StatisticsName,'系统类型') AS TypeName  FROM 
                    HisOrderPackageDishDetail INNER JOIN BaseDish ON HisOrderPackageDishDetail.DishID = BaseDish.UID LEFT JOIN BaseDishStatisticsType ON BaseDishStatisticsType.UID = BaseDish.StatisticsTypeID INNER JOIN HisOrderZhuoTaiDish ON HisOrderZhuoTaiDish.UID = HisOrderPackageDishDetail.OrderZhuoTaiDishID 
                    INNER JOIN HisOrderZhuoTai ON HisOrderZhuoTai.UID = HisOrderPackageDishDetail.OrderZhuoTaiID LEFT JOIN BaseZhuoTai ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID INNER JOIN HisOrderInfo ON HisOrderPackageDishDetail.OrderID = HisOrderInfo.UID WHERE IFNULL(BaseDishStatisticsType.UID,'') = '" + typeid + "'" + canBieCondition + tmlcCondition + ") AS t GROUP BY DishName, TypeName ";
                }
                else
                {
                    // The GROUP BY uses StatisticsName, which is NULL for dishes without a
                    // statistics type; those rows still group by dish name and show as 系统类型.
                    sql = @"SELECT  HisOrderZhuoTaiDish.DishName AS DishName,SUM(HisOrderZhuoTaiDish.DishTotalMoney) AS DishTotalMoney,SUM(HisOrderZhuoTaiDish.DishNum + HisOrderZhuoTaiDish.DishZengSongNum) AS DishNum,IFNULL(BaseDishStatisticsType.StatisticsName,'系统类型') AS TypeName FROM 
                    HisOrderZhuoTaiDish INNER JOIN BaseDish ON HisOrderZhuoTaiDish.DishID = BaseDish.UID LEFT JOIN BaseDishStatisticsType ON BaseDishStatisticsType.UID = BaseDish.StatisticsTypeID INNER JOIN HisOrderZhuoTai ON HisOrderZhuoTai.UID = HisOrderZhuoTaiDish.OrderZhuoTaiID LEFT JOIN BaseZhuoTai ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID INNER JOIN HisOrderInfo ON HisOrderZhuoTaiDish.OrderID = HisOrderInfo.UID WHERE IFNULL(BaseDishStatisticsType.UID,'') = '" + typeid + "'" + canBieCondition + tmlcCondition + " GROUP BY HisOrderZhuoTaiDish.DishName, BaseDishStatisticsType.StatisticsName ";
                }
            }
            // Sort "1" orders by quantity, "2" by money, anything else by name, each ascending
            // because no direction is given.
            if (sort == "1")
            {
                sql += " ORDER BY DishNum";
            }
            else if (sort == "2")
            {
                sql += " ORDER BY DishTotalMoney";
            }
            else
            {
                sql += " ORDER BY DishName";
            }
            // The query result is round-tripped through JSON so Newtonsoft maps each column onto
            // the Dish property of the same name.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<Dish>>(Newtonsoft.Json.JsonConvert.SerializeObject(ExecuteQuery(sql)));
        }
        string GetTmlcNameForXiaoShouDanJu(List<string> tmlcList)
        {
            // Enabled halls are loaded once, ordered by Memo, and each selected ID is resolved to
            // its TMLCName.
            var tmlcs = EntityTool.GetEntityList<BaseTingMianLouCeng>("IsEnable = 1", "", "Memo");
            string tmlcNames = "";
            if (tmlcList != null && tmlcList.Count > 0)
            {
                for (int i = 0; i < tmlcList.Count; i++)
                {
                    // Reaching 全选 replaces any names gathered so far with 全部厅面 and stops.
                    if (tmlcList[i] == "全选")
                    {
                        tmlcNames = "全部厅面";
                        break;
                    }
                    // First throws InvalidOperationException when a selected ID is not among the
                    // enabled halls.
                    string temp = tmlcs.First(r =>
                        r.UID == tmlcList[i]).TMLCName;
                    if (tmlcNames == "")
                    {
                        tmlcNames = temp;
                    }
                    else
                    {
                        tmlcNames += "," + temp;
                    }
                }
            }
            else
            {
                // A null or empty selection also prints as 全部厅面, matching the unfiltered query.
                tmlcNames = "全部厅面";
            }
            return tmlcNames;
        }

        /// <summary>
        /// 生成小计数量统计菜品销售统计
        /// </summary>
        /// <param name="beginQueryDate">开始时间</param>
        /// <param name="endQueryDate">截止时间</param>
        /// <param name="cbID">按照餐别查找</param>
        /// <param name="sort">"1"：按数量排序 "2"：按金额排序 其他：按品名排序</param>
        /// <param name="condition">"0":按结算查询 "1"：按开单查询</param>
        /// <param name="typeids">选中的类型列表</param>
        /// <returns></returns>
        public override string Generate(DateTime beginQueryDate, DateTime endQueryDate, string cbID, string sort, string condition, List<string> typeids, List<string> tmlcList, out bool hasData)
        {
            // hasData starts false and becomes true only when some type returns at least one row;
            // the report text is produced either way.
            hasData = false;
            StringBuilder sb = new StringBuilder();
            string reportTitle = JudgeRetailVersion() ? "商品" : "菜品";
            sb.Append(GetPrintLine(reportTitle + "销售单(已结算)", E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍大小));
            sb.Append(PrintBlank());
            string titleMode = Settings.GetSystemConfig("DanJuTitleMode", "0");
            // DanJuTitleMode "1" with a store name discards the default title and writes the store
            // name and the title in double width. Mode "2" writes the store name followed by
            // (已结算); when the store name is empty, it keeps the default title and adds a line
            // reading just (已结算). Any other value keeps the default title.
            if (titleMode == "1")
            {
                string storeName = GetStoreName();
                if (storeName != "")
                {
                    // A new builder discards the default title appended above.
                    sb = new StringBuilder();
                    sb.Append(GetPrintLine(storeName, E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍宽));
                    sb.Append(GetPrintLine(reportTitle + "销售单(已结算)", E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍宽));
                    sb.Append(PrintBlank());
                }
            }
            else if (titleMode == "2")
            {
                string storeName = GetStoreName();
                if (storeName != "")
                {
                    sb = new StringBuilder();
                }
                sb.Append(GetPrintLine(storeName + "(已结算)", E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍大小));
                sb.Append(PrintBlank());
            }
            sb.Append(GetPrintLine("开始时间：" + beginQueryDate.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sb.Append(GetPrintLine("截止时间：" + endQueryDate.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sb.Append(GetPrintLine("打印时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            // The meal-period record is looked up here only for its printed name; the filter
            // itself is built separately by GetXiaoShouCanBieCondition.
            BaseCanBie cb = null;
            if (cbID != "0")
            {
                cb = EntityTool.GetEntity<BaseCanBie>("UID='" + EscapeSql(cbID) + "'");
            }
            sb.Append(GetPrintLine("餐别：" + (cb != null ? cb.CBName : "全部餐别"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            string tmlcName = GetTmlcNameForXiaoShouDanJu(tmlcList);
            if (tmlcName != "")
            {
                sb.Append(GetPrintLine("厅面：" + tmlcName, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            }
            sb.Append(PrintSeparatedLine());
            string title = "";
            // The item lines below use widths 15, 8 and 9, a 32-column row, laid out under these
            // headings.
            title = "品名              数量      金额";
            sb.Append(GetPrintLine(title, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sb.Append(PrintSeparatedLine());
            // Built once and reused for every type's query, since it does not depend on the type.
            string canBieCondition = GetXiaoShouCanBieCondition(cbID, beginQueryDate, endQueryDate, condition);
            // Quantities are summed as integers: Convert.ToInt32 rounds each row's decimal DishNum
            // to the nearest whole number, ties to even, before adding, so 2.5 and 1.5 both count
            // as 2. Money is summed unrounded.
            int totalDishNum = 0;
            decimal totalDishMoney = 0;
            for (int i = 0; i < typeids.Count; i++)
            {
                string typeid = typeids[i];
                decimal tmpMoney = 0;
                int tmpNum = 0;
                List<Dish> dishes = GetDishesForXiaoShouDanJu(typeid, sort, canBieCondition, tmlcList);
                if (dishes != null && dishes.Count != 0)
                {
                    hasData = true;
                    for (int j = 0; j < dishes.Count; j++)
                    {
                        Dish dish = dishes[j];
                        totalDishNum += Convert.ToInt32(dish.DishNum);
                        totalDishMoney += dish.DishTotalMoney;
                        tmpNum += Convert.ToInt32(dish.DishNum);
                        tmpMoney += dish.DishTotalMoney;
                        // The first row of a type prints the type heading, taken from that row's
                        // TypeName.
                        if (j == 0)
                        {
                            sb.Append(GetPrintLine(dish.TypeName, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                            sb.Append(PrintSeparatedLine());
                        }
                        // When GetStrLength of the trimmed name is at most 15, the name shares one
                        // line with quantity and money. A longer name gets its own line, then a
                        // blank, then the quantity right-aligned in 23 columns (15 + 8) so it
                        // lines up with the quantity column, and the money in 9.
                        if (GetStrLength(dish.DishName.Trim()) <= 15)
                        {
                            sb.Append(GetPrintLine(FixStringLength(dish.DishName, 15) + FixLeftStringLength(Convert.ToInt32(dish.DishNum).ToString(), 8, E_DANJU_FONT_SIZE.正常大小) + FixLeftStringLength(Formatter.DecimalMoneyFormatter(dish.DishTotalMoney), 9, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        }
                        else
                        {
                            sb.Append(GetPrintLine(dish.DishName.Trim(), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                            sb.Append(PrintBlank());
                            sb.Append(GetPrintLine(FixLeftStringLength(Convert.ToInt32(dish.DishNum).ToString() ?? "", 23, E_DANJU_FONT_SIZE.正常大小) + FixLeftStringLength(Formatter.DecimalMoneyFormatter(dish.DishTotalMoney), 9, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        }
                    }
                    sb.Append(PrintSeparatedLine());
                    // The subtotal uses the same 15/8/9 layout as single-line dish rows.
                    sb.Append(GetPrintLine(FixStringLength("小计", 15) + FixLeftStringLength(tmpNum.ToString() ?? "", 8, E_DANJU_FONT_SIZE.正常大小) + FixLeftStringLength(Formatter.DecimalMoneyFormatter(tmpMoney) ?? "", 9, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    sb.Append(PrintSeparatedLine());
                }
            }
            // The grand total is printed even when no type returned rows.
            sb.Append(GetPrintLine(FixStringLength("合计", 15) + FixLeftStringLength(totalDishNum.ToString() ?? "", 8, E_DANJU_FONT_SIZE.正常大小) + FixLeftStringLength(Formatter.DecimalMoneyFormatter(totalDishMoney) ?? "", 9, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sb.Append(PrintSeparatedLine());
            var currentUser = Com.Dalvedex.Common.UserManager.CurrentUser;
            sb.Append(GetPrintLine("操作员：" + currentUser.TrueName, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            // The time is read again here, so it can differ slightly from the print time in the
            // header.
            String printTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            sb.Append(GetPrintLine("打印时间：" + printTime, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sb.Append(PrintCutPage());
            return sb.ToString();
        }
    }
}
