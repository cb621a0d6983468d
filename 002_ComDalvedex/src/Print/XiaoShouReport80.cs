/*
 * Builds the plain-text body of an 80 mm receipt listing settled sales, grouped by dish category,
 * with a subtotal per category and a grand total. Generate prints the header, then builds one time
 * and meal-period SQL fragment with GetXiaoShouCanBieCondition. It passes that fragment, with each
 * requested category id and the hall selection, to GetDishesForXiaoShouDanJu. That method picks
 * one of four SQL statements from two system settings and returns aggregated Dish rows for the
 * layout loop. All output is appended to one StringBuilder that is returned as the receipt text.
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
    /// Sales report variant whose constructors fix the paper type to 80 mm; all report content
    /// comes from Generate.
    /// </summary>
    public class XiaoShouReport80 : XiaoShouReport
    {
        /// <summary>
        /// 小票相关类
        /// </summary>
        public XiaoShouReport80()
        {
            // Both constructors set the same paper type, so either way of building the object
            // gives the 80 mm variant.
            paperType = E_PAPER_TYPE.八十毫米;
        }

        /// <summary>
        /// Passes the command to the base constructor, then sets the paper type exactly as the
        /// parameterless constructor does.
        /// </summary>
        public XiaoShouReport80(IDbCommand cmd)
            : base(cmd)
        {
            paperType = E_PAPER_TYPE.八十毫米;
        }
        
        /// <summary>
        /// Row shape for one aggregated dish line. It is filled by JSON round-tripping the query
        /// result, so the property names must match the SQL aliases DishName, TypeName, DishNum and
        /// DishTotalMoney.
        /// </summary>
        public class Dish
        {
            public string DishName { get; set; }
            public string TypeName { get; set; }
            /// <summary>
            /// Sum of ordered plus gifted quantity. Generate converts it with Convert.ToInt32,
            /// which rounds half to even, so 2.5 prints as 2 and 3.5 as 4.
            /// </summary>
            public decimal DishNum { get; set; }
            public decimal DishTotalMoney { get; set; }
        }

        /// <summary>
        /// 判断小票是不是零售出品版
        /// </summary>
        /// <returns></returns>
        public bool JudgeRetailVersion()
        {
            // Starts empty so that a failed config read falls through to a false result.
            string runmode = "";
            try
            {
                runmode = Settings.GetSystemConfig("runmode", "0");
            }
            catch (Exception e5) { }
            // Only the exact value "11" counts as retail. The default "0", an empty value or a
            // failed read all return false.
            return runmode == "11";
        }

        /// <summary>
        /// 获取酒店简称
        /// </summary>
        /// <returns></returns>
        public string GetStoreName()
        {
            // Stays empty when no store record is found; Generate treats an empty name as "no
            // store name to print".
            string storeName = "";
            SysStoreInfo sysStoreInfo =EntityTool.GetEntityUseCache<SysStoreInfo>("", "", "");

            if (!object.Equals(null, sysStoreInfo))
            {
                // Trimmed so that surrounding spaces do not shift the centered title line.
                storeName = sysStoreInfo.StoreName.Trim();
            }
            return storeName;
        }

        // SQL 字符串值中的单引号转义
        private static string EscapeSqlValue(string value)
        {
            // A null value becomes an empty string, and every single quote is doubled, so a'b
            // becomes a''b inside a quoted SQL literal.
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Returns a WHERE fragment that starts with " AND ". With condition "0" it filters on
        /// settlement time (JieSuanTime); any other value filters on AddTime. A cbID of "0" means
        /// all meal periods and only the date range is applied.
        /// </summary>
        private string GetXiaoShouCanBieCondition(string cbID, DateTime beginQueryDate, DateTime endQueryDate, string condition)
        {
            BaseCanBie cb = null;
            // When the lookup finds no meal period, cb stays null and the result is the same as
            // choosing all meal periods.
            if (cbID != "0")
            {
                cb = EntityTool.GetEntity<BaseCanBie>(string.Format("UID='{0}'", EscapeSqlValue(cbID)), "");
            }
            string canBieCondition = "";
            // 结算条件
            if (condition == "0")
            {
                if (cb == null)
                {
                    // Both bounds are inclusive and formatted as yyyy-MM-ddTHH:mm:ss.
                    canBieCondition = string.Format(" AND HisOrderInfo.JieSuanTime >= '{0}' AND HisOrderInfo.JieSuanTime <= '{1}' ", beginQueryDate.ToString("yyyy-MM-ddTHH:mm:ss"), endQueryDate.ToString("yyyy-MM-ddTHH:mm:ss"));
                }
                else
                {
                    string cbBeginTime = cb.StartTime.ToString("HH:mm:ss");
                    string cbEndTime = cb.EndTime.ToString("HH:mm:ss");
                    // Compares the full DateTime values, but only their HH:mm:ss parts go into the
                    // SQL. A window such as 11:00–14:00 adds an AND time filter.
                    if (cb.StartTime <= cb.EndTime)
                    {
                        canBieCondition = string.Format(" AND HisOrderInfo.JieSuanTime >= '{0}' AND HisOrderInfo.JieSuanTime <= '{1}' ", beginQueryDate.ToString("yyyy-MM-ddTHH:mm:ss"), endQueryDate.ToString("yyyy-MM-ddTHH:mm:ss"));
                        // 加时间段判断，由于之前不少页面这样写，这儿暂时先统一起来
                        canBieCondition = canBieCondition + string.Format(" AND time(HisOrderInfo.JieSuanTime) >= '{0}' AND time(HisOrderInfo.JieSuanTime)<= '{1}'", cbBeginTime, cbEndTime);
                    }
                    else
                    {
                        canBieCondition = string.Format(" AND HisOrderInfo.JieSuanTime >= '{0}' AND HisOrderInfo.JieSuanTime <= '{1}' ", beginQueryDate.ToString("yyyy-MM-ddTHH:mm:ss"), endQueryDate.ToString("yyyy-MM-ddTHH:mm:ss"));
                        // A window that wraps past midnight, such as 22:00–02:00, needs OR. That
                        // way 23:30 (after the start) and 01:00 (before the end) both match, and
                        // 12:00 does not.
                        canBieCondition = canBieCondition + string.Format(" AND (time(HisOrderInfo.JieSuanTime) >= '{0}' OR time(HisOrderInfo.JieSuanTime)<= '{1}')", cbBeginTime, cbEndTime);
                    }
                }
            }
            else
            {
                // Same three cases as the settlement-time branch, applied to the order's AddTime
                // column.
                if (cb == null)
                {
                    canBieCondition = string.Format(" AND HisOrderInfo.AddTime >= '{0}' AND HisOrderInfo.AddTime <= '{1}' ", beginQueryDate.ToString("yyyy-MM-ddTHH:mm:ss"), endQueryDate.ToString("yyyy-MM-ddTHH:mm:ss"));
                }
                else
                {
                    string cbBeginTime = cb.StartTime.ToString("HH:mm:ss");
                    string cbEndTime = cb.EndTime.ToString("HH:mm:ss");
                    if (cb.StartTime <= cb.EndTime)
                    {
                        canBieCondition = string.Format(" AND HisOrderInfo.AddTime >= '{0}' AND HisOrderInfo.AddTime <= '{1}' ", beginQueryDate.ToString("yyyy-MM-ddTHH:mm:ss"), endQueryDate.ToString("yyyy-MM-ddTHH:mm:ss"));
                        canBieCondition = canBieCondition + string.Format(" AND time(HisOrderInfo.AddTime) >= '{0}' AND time(HisOrderInfo.AddTime) <= '{1}'", cbBeginTime, cbEndTime);
                    }
                    else
                    {
                        canBieCondition = string.Format(" AND HisOrderInfo.AddTime >= '{0}' AND HisOrderInfo.AddTime <= '{1}' ", beginQueryDate.ToString("yyyy-MM-ddTHH:mm:ss"), endQueryDate.ToString("yyyy-MM-ddTHH:mm:ss"));
                        canBieCondition = canBieCondition + string.Format(" AND (time(HisOrderInfo.AddTime) >= '{0}' OR time(HisOrderInfo.AddTime) <= '{1}')", cbBeginTime, cbEndTime);
                    }
                }
            }
            return canBieCondition;
        }
        /// <summary>
        /// Returns one aggregated row per dish name and type name for a single category id. The
        /// rows are limited by the prepared time fragment and the hall list, and ordered by the
        /// sort code.
        /// </summary>
        private List<Dish> GetDishesForXiaoShouDanJu(string typeid, string sort, string canBieCondition, List<string> tmlcList)
        {
            // XiaoShouDanTypeMode "0" matches typeid against the dish's own type (BaseDishType).
            // Any other value matches it against the dish's statistics type, with a fixed fallback
            // label for dishes that have none.
            string mode = Settings.GetSystemConfig("XiaoShouDanTypeMode", "0");
            // With the default "1", package contents are counted as their component dishes rather
            // than as the package itself.
            string chaiFenTaoCan = Settings.GetSystemConfig("XiaoShouDanChaiFenTaoCan", "1");
            typeid = EscapeSqlValue(typeid);
            string tmlcIds = "";
            if (tmlcList != null)
            {
                // Collects quoted, escaped hall ids until a "全选" entry is reached. For
                // ["A","B","全选"] the list becomes 'A','B', and the loop stops there.
                for (int i = 0; i < tmlcList.Count; i++)
                {
                    if (tmlcList[i] == "全选")
                    {
                        break;
                    }
                    else
                    {
                        if (tmlcIds == "")
                        {
                            tmlcIds = "'" + EscapeSqlValue(tmlcList[i]) + "'";
                        }
                        else
                        {
                            tmlcIds = tmlcIds + ",'" + EscapeSqlValue(tmlcList[i]) + "'";
                        }
                    }
                }
                // The hall filter is added only if at least one id was collected. An empty list,
                // or "全选" as the first entry, leaves every hall included.
                if (tmlcList.Count > 0 && tmlcIds != "")
                {
                    tmlcIds = " AND IFNULL(BaseZhuoTai.TMLCID,'') IN (" + tmlcIds + ") ";
                }
            }

            string query = "";
            if (mode == "0")
            {
                if (chaiFenTaoCan == "1")
                {
                    // 先UNION主菜再UNION套餐明细
                    query = "SELECT DishName, SUM(DishTotalMoney) AS DishTotalMoney, SUM(DishNum + DishZengSongNum) AS DishNum,TypeName FROM (SELECT HisOrderZhuoTaiDish.UID,"
                    + "HisOrderZhuoTaiDish.DishName,HisOrderZhuoTaiDish.DishTotalMoney,HisOrderZhuoTaiDish.DishNum,HisOrderZhuoTaiDish.DishZengSongNum,BaseDishType.TypeName "
                    + "FROM  HisOrderZhuoTaiDish  INNER JOIN BaseDishType ON HisOrderZhuoTaiDish.DishTypeID = BaseDishType.UID INNER JOIN "
                    + "HisOrderZhuoTai ON HisOrderZhuoTai.UID = HisOrderZhuoTaiDish.OrderZhuoTaiID LEFT JOIN BaseZhuoTai ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID INNER JOIN HisOrderInfo "
                    + "ON HisOrderZhuoTaiDish.OrderID = HisOrderInfo.UID "
                    + "WHERE HisOrderZhuoTaiDish.IsPackage = 0 AND "
                    + "BaseDishType.UID = " + "'" + typeid + "'" + canBieCondition + tmlcIds
                    + " UNION SELECT HisOrderPackageDishDetail.UID,HisOrderPackageDishDetail.DishName,HisOrderPackageDishDetail.DishTotalMoney,"
                    + "HisOrderPackageDishDetail.DishNum * HisOrderZhuoTaiDish.DishNum,HisOrderPackageDishDetail.DishNum * HisOrderZhuoTaiDish.DishZengSongNum,BaseDishType.TypeName "
                    + " FROM  HisOrderPackageDishDetail  INNER JOIN BaseDishType ON HisOrderPackageDishDetail.DishTypeID = BaseDishType.UID INNER JOIN "
                    + "HisOrderZhuoTaiDish ON HisOrderZhuoTaiDish.UID = HisOrderPackageDishDetail.OrderZhuoTaiDishID "
                    + " INNER JOIN HisOrderZhuoTai ON HisOrderZhuoTai.UID = HisOrderPackageDishDetail.OrderZhuoTaiID LEFT JOIN BaseZhuoTai ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID "
                    + "INNER JOIN HisOrderInfo ON HisOrderPackageDishDetail.OrderID = HisOrderInfo.UID "
                    + "WHERE BaseDishType.UID = '" + typeid + "'" + canBieCondition + tmlcIds + ") AS t GROUP BY DishName, TypeName ";
                }
                else
                {
                    // Without splitting, package rows are not filtered out, so each package is
                    // summed as one dish under its own type.
                    query = "SELECT HisOrderZhuoTaiDish.DishName AS DishName, SUM(HisOrderZhuoTaiDish.DishTotalMoney) AS DishTotalMoney, SUM(HisOrderZhuoTaiDish.DishNum + HisOrderZhuoTaiDish.DishZengSongNum) AS DishNum, BaseDishType.TypeName AS TypeName "
                    + "FROM  HisOrderZhuoTaiDish INNER JOIN BaseDishType ON HisOrderZhuoTaiDish.DishTypeID = BaseDishType.UID " +
                        " INNER JOIN HisOrderInfo ON HisOrderZhuoTaiDish.OrderID = HisOrderInfo.UID " +
                        " INNER JOIN HisOrderZhuoTai ON HisOrderZhuoTai.UID = HisOrderZhuoTaiDish.OrderZhuoTaiID LEFT JOIN BaseZhuoTai ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID "
                    + "WHERE HisOrderZhuoTaiDish.DishTypeID = '" + typeid + "'" + canBieCondition + tmlcIds + " GROUP BY HisOrderZhuoTaiDish.DishName, BaseDishType.TypeName";
                }
            }
            else
            {
                // Same union as mode 0, but keyed by the statistics type. Because of IFNULL, an
                // empty typeid selects dishes that have no statistics type.
                if (chaiFenTaoCan == "1")
                {
                    // 先UNION主菜再UNION套餐明细
                    query = "SELECT DishName, SUM(DishTotalMoney) AS DishTotalMoney, SUM(DishNum + DishZengSongNum) AS DishNum,TypeName FROM (SELECT HisOrderZhuoTaiDish.UID,"
                    + "HisOrderZhuoTaiDish.DishName,HisOrderZhuoTaiDish.DishTotalMoney,HisOrderZhuoTaiDish.DishNum,HisOrderZhuoTaiDish.DishZengSongNum,IFNULL(BaseDishStatisticsType.StatisticsName,'系统类型') AS TypeName "
                    + "FROM  HisOrderZhuoTaiDish  INNER JOIN BaseDish ON HisOrderZhuoTaiDish.DishID = BaseDish.UID LEFT JOIN BaseDishStatisticsType ON BaseDishStatisticsType.UID = BaseDish.StatisticsTypeID INNER JOIN "
                    + "HisOrderZhuoTai ON HisOrderZhuoTai.UID = HisOrderZhuoTaiDish.OrderZhuoTaiID LEFT JOIN BaseZhuoTai ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID INNER JOIN HisOrderInfo "
                    + "ON HisOrderZhuoTaiDish.OrderID = HisOrderInfo.UID "
                    + "WHERE HisOrderZhuoTaiDish.IsPackage = 0 AND "
                    + "IFNULL(BaseDishStatisticsType.UID,'') = '" + typeid + "'" + canBieCondition + tmlcIds
                    + " UNION SELECT HisOrderPackageDishDetail.UID,HisOrderPackageDishDetail.DishName,HisOrderPackageDishDetail.DishTotalMoney,"
                    + "HisOrderPackageDishDetail.DishNum * HisOrderZhuoTaiDish.DishNum,HisOrderPackageDishDetail.DishNum * HisOrderZhuoTaiDish.DishZengSongNum,IFNULL(BaseDishStatisticsType.StatisticsName,'系统类型') AS TypeName "
                    + " FROM  HisOrderPackageDishDetail  INNER JOIN BaseDish ON HisOrderPackageDishDetail.DishID = BaseDish.UID LEFT JOIN BaseDishStatisticsType ON BaseDishStatisticsType.UID = BaseDish.StatisticsTypeID INNER JOIN "
                    + "HisOrderZhuoTaiDish ON HisOrderZhuoTaiDish.UID = HisOrderPackageDishDetail.OrderZhuoTaiDishID "
                    + " INNER JOIN HisOrderZhuoTai ON HisOrderZhuoTai.UID = HisOrderPackageDishDetail.OrderZhuoTaiID LEFT JOIN BaseZhuoTai ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID "
                    + "INNER JOIN HisOrderInfo ON HisOrderPackageDishDetail.OrderID = HisOrderInfo.UID "
                    + "WHERE IFNULL(BaseDishStatisticsType.UID,'') = '" + typeid + "'" + canBieCondition + tmlcIds + ") AS t GROUP BY DishName, TypeName ";
                }
                else
                {
                    // Selects the fallback label through IFNULL but groups by the raw
                    // StatisticsName. All dishes without a statistics type therefore form one
                    // group per dish name.
                    query = "SELECT  HisOrderZhuoTaiDish.DishName AS DishName,SUM(HisOrderZhuoTaiDish.DishTotalMoney) AS DishTotalMoney,SUM(HisOrderZhuoTaiDish.DishNum + HisOrderZhuoTaiDish.DishZengSongNum) AS DishNum,IFNULL(BaseDishStatisticsType.StatisticsName,'系统类型') AS TypeName "
                    + "FROM  HisOrderZhuoTaiDish  INNER JOIN BaseDish ON HisOrderZhuoTaiDish.DishID = BaseDish.UID LEFT JOIN BaseDishStatisticsType ON BaseDishStatisticsType.UID = BaseDish.StatisticsTypeID INNER JOIN "
                        + "HisOrderZhuoTai ON HisOrderZhuoTai.UID = HisOrderZhuoTaiDish.OrderZhuoTaiID LEFT JOIN BaseZhuoTai ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID " +
                        "INNER JOIN HisOrderInfo ON HisOrderZhuoTaiDish.OrderID = HisOrderInfo.UID "
                    + "WHERE IFNULL(BaseDishStatisticsType.UID,'') = '" + typeid + "'" + canBieCondition + tmlcIds + " GROUP BY HisOrderZhuoTaiDish.DishName, BaseDishStatisticsType.StatisticsName ";
                }
            }
            // Sort code "1" orders by quantity and "2" by amount; anything else orders by name.
            // Every order is ascending.
            if (sort == "1")
            {
                query += " ORDER BY DishNum";
            }
            else if (sort == "2")
            {
                query += " ORDER BY DishTotalMoney";
            }
            else
            {
                query += " ORDER BY DishName";
            }
            // Turns the ExecuteQuery result into Dish objects by serializing it to JSON and
            // reading it back, which maps columns to properties by name.
            List<Dish> tiems = JsonConvert.DeserializeObject<List<Dish>>(JsonConvert.SerializeObject(ExecuteQuery(query, null)));

            return tiems;
        }
        // 获取销售单打印时的厅面名称
        private string GetTmlcNameForXiaoShouDanJu(List<string> tmlcList)
        {
            // Only enabled halls are loaded, so a hall id in tmlcList has to belong to an enabled
            // hall to be named.
            List<BaseTingMianLouCeng> tmlcs = EntityTool.GetEntityList<BaseTingMianLouCeng>("IsEnable = 1", "", "Memo");
            string name = "";
            // A null or empty selection prints the all-halls label.
            if (tmlcList != null && tmlcList.Count > 0)
            {
                for (int i = 0; i < tmlcList.Count; i++)
                {
                    // A "全选" entry replaces any names gathered so far with the all-halls label and
                    // ends the loop.
                    if (tmlcList[i] == "全选")
                    {
                        name = "全部厅面";
                        break;
                    }
                    else
                    {
                        // First throws when no enabled hall has this UID. Otherwise the names are
                        // joined with commas in selection order.
                        string n = tmlcs.First(r => r.UID == tmlcList[i]).TMLCName;
                        if (name == "")
                        {
                            name = n;
                        }
                        else
                        {
                            name = name + "," + n;
                        }
                    }
                }
            }
            else
            {
                name = "全部厅面";
            }
            return name;
        }

        /// <summary>
        /// hasData starts false and becomes true only when at least one category returns rows.
        /// Categories without rows print nothing, not even a heading.
        /// </summary>
        public override string Generate(DateTime beginQueryDate, DateTime endQueryDate, string cbID, string sort, string condition, List<string> typeids, List<string> tmlcList, out bool hasData)
        {
            hasData = false;
            StringBuilder sb = new StringBuilder();
            // The wording says goods in retail mode and dishes otherwise, and it is reused in
            // every title variant.
            string dishOrGoodsName = JudgeRetailVersion() ? "商品" : "菜品";
            sb.Append(GetPrintLine(dishOrGoodsName + "销售单(已结算)", E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍大小) + PrintBlank());

            // DanJuTitleMode "1" replaces the default title with the store name plus a
            // double-width title, but only when a store name exists. Mode "2" prints the store
            // name with "(已结算)". It clears the default title only when that name is non-empty;
            // with an empty name the default title stays and a line holding just "(已结算)" follows
            // it.
            string dqMode = Settings.GetSystemConfig("DanJuTitleMode", "0");
            if (dqMode == "1")
            {
                string storeName = GetStoreName();
                if (storeName != "")
                {
                    sb = new StringBuilder();
                    sb.Append(GetPrintLine(storeName, E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍宽));
                    sb.Append(GetPrintLine(dishOrGoodsName + "销售单(已结算)", E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍宽) + PrintBlank());
                }
            }
            else if (dqMode == "2")
            {
                string storeName = GetStoreName();
                if (storeName != "")
                {
                    sb = new StringBuilder();
                }
                sb.Append(GetPrintLine(storeName + "(已结算)", E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍大小) + PrintBlank());
            }
            sb.Append(GetPrintLine("开始时间：" + beginQueryDate.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sb.Append(GetPrintLine("截止时间：" + endQueryDate.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sb.Append(GetPrintLine("打印时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            BaseCanBie cb = null;
            // Repeats the meal-period lookup only to print its name; "0" or a missing record
            // prints the all-periods label.
            if (cbID != "0")
            {
                cb = EntityTool.GetEntity<BaseCanBie>(string.Format("UID='{0}'", EscapeSqlValue(cbID)), "");
            }
            sb.Append(GetPrintLine("餐别：" + ((cb != null) ? cb.CBName : "全部餐别"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            string tmlcName = GetTmlcNameForXiaoShouDanJu(tmlcList);
            if (tmlcName != "")
            {
                sb.Append(GetPrintLine("厅面：" + tmlcName, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            }
            sb.Append(PrintSeparatedLine());
            // The header spacing lines up with the 20-, 10- and 12-character columns used for the
            // dish, subtotal and total lines.
            sb.Append(GetPrintLine("品名                      数量        金额", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sb.Append(PrintSeparatedLine());

            // 获取打印的各品项数据
            string canBieCondition = GetXiaoShouCanBieCondition(cbID,beginQueryDate, endQueryDate, condition);
            int num = 0;
            decimal money = 0;
            // Categories print in the order the typeids list gives them.
            for (int i = 0; i < typeids.Count; i++)
            {
                string typeid = typeids[i];
                // 获取某个类别下的品项的小计金额
                decimal totalMoney = 0;
                int totalDishNumForType = 0;
                List<Dish> tiems = GetDishesForXiaoShouDanJu(typeid, sort, canBieCondition, tmlcList);
                if (tiems.Count == 0)
                {
                    continue;
                }
                hasData = true;
                for (int j = 0; j < tiems.Count; j++)
                {
                    Dish item = tiems[j];
                    // Running totals for the whole receipt. Each quantity is rounded to an int
                    // before it is added, so the printed totals match the sum of the printed
                    // lines.
                    num += Convert.ToInt32(item.DishNum);
                    money += item.DishTotalMoney;
                    totalDishNumForType += Convert.ToInt32(item.DishNum);
                    totalMoney += item.DishTotalMoney;
                    // The category heading comes from the first row. It is printed once, before
                    // that row, so it appears only for categories that have data.
                    if (j == 0)
                    {
                        sb.Append(GetPrintLine(item.TypeName, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        sb.Append(PrintSeparatedLine());
                    }
                    // A name whose GetStrLength is at most 20 fits on one line: the name in 20
                    // columns, the quantity in 10, the amount in 12.
                    if (GetStrLength(item.DishName.Trim()) <= 20)
                    {
                        sb.Append(GetPrintLine(FixStringLength(item.DishName, 20) + FixLeftStringLength(Convert.ToInt32(item.DishNum).ToString(), 10, E_DANJU_FONT_SIZE.正常大小) + FixLeftStringLength(Formatter.DecimalMoneyFormatter(item.DishTotalMoney), 12, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    }
                    else
                    {
                        // A longer name gets its own line. The numbers go on the next line, where
                        // a width of 30 spans the name and quantity columns (20 + 10), so the
                        // amount stays under the same column.
                        sb.Append(GetPrintLine(item.DishName.Trim(), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        sb.Append(GetPrintLine(FixLeftStringLength(Convert.ToInt32(item.DishNum).ToString() ?? "", 30, E_DANJU_FONT_SIZE.正常大小) + FixLeftStringLength(Formatter.DecimalMoneyFormatter(item.DishTotalMoney), 12, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    }
                }
                // 打印某个类别下当前小计并换行
                sb.Append(PrintSeparatedLine());
                // Category subtotal, laid out in the same 20/10/12 columns as the dish lines.
                sb.Append(GetPrintLine(FixLeftStringLength("小计", 20, E_DANJU_FONT_SIZE.正常大小) + FixLeftStringLength(totalDishNumForType.ToString() ?? "", 10, E_DANJU_FONT_SIZE.正常大小) + FixLeftStringLength(Formatter.DecimalMoneyFormatter(totalMoney) ?? "", 12, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                sb.Append(PrintSeparatedLine());
            }
            // Grand total over every printed category. It is printed even when hasData is false,
            // and then shows zero.
            sb.Append(GetPrintLine(FixLeftStringLength("合计", 20, E_DANJU_FONT_SIZE.正常大小) + FixLeftStringLength(num.ToString() ?? "", 10, E_DANJU_FONT_SIZE.正常大小) + FixLeftStringLength(Formatter.DecimalMoneyFormatter(money) ?? "", 12, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sb.Append(PrintSeparatedLine());
            // Prints the operator from the current user session.
            SysGroupUser sysGroupUser = UserManager.CurrentUser;
            sb.Append(GetPrintLine("操作员：" + sysGroupUser.TrueName, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            sb.Append(GetPrintLine("打印时间：" + time, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            // The cut command closes the receipt, so it must stay last.
            sb.Append(PrintCutPage());
            return sb.ToString();
        }
    }
}
