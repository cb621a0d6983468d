/*
 * Builds the text of a settled sales receipt grouped by dish type or statistics type. Generate
 * writes a header chosen by system settings, then builds one shared filter string from the date
 * range, meal period and hall list and uses it in two queries. The first query sums each order's
 * original and paid money, and the second sums quantity and original money per dish.
 * CalculteDishFenTan spreads the paid total over dishes by their share of the original price. The
 * listed type ids then drive the per-type detail lines, the subtotals and the grand total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Com.Dalvedex.Data;
using Com.Dalvedex.Common;
using Newtonsoft.Json;

namespace Com.Dalvedex.Print
{
    /// <summary>
    /// 文本格式的销售单
    /// </summary>
    public class XiaoShouTextFenTan : XiaoShouReport
    {
        /// <summary>
        /// 进行构造
        /// </summary>
        /// <param name="_paperType">纸张类型：80mm热敏或者58mm热敏</param>
        public XiaoShouTextFenTan(E_PAPER_TYPE _paperType)
        {
            // Decides the column widths and the header layout in Generate, and is passed to the
            // first separator line.
            this.paperType = _paperType;
        }
        /// <summary>
        /// 判断商用版还是零售版
        /// </summary>
        /// <returns>true-零售版 false-商用版</returns>

        public bool JudgeRetailVersion()
        {
            string runMode = "";
            // A failed settings read leaves runMode empty, so the result is false; only the exact
            // value "11" yields true.
            try
            {
                runMode = Settings.GetSystemConfig("runmode", "0");
            }
            catch (Exception)
            { }

            return "11" == runMode;
        }
  
        /// <summary>
        /// 得到门店名称
        /// </summary>
        public string GetStoreName()
        {
            string storeName = "";
            var storeInfo = EntityTool.GetEntityUseCache<SysStoreInfo>("", "","");

            // Returns an empty string when no store record comes back; Generate treats that as "no
            // store name".
            if (!Object.Equals(null, storeInfo))
            {
                storeName = storeInfo.StoreName.Trim();
            }
            return storeName;
        }

        /// <summary>
        /// 根据餐别生成订单过滤条件
        /// </summary>
        private string GetXiaoShouCanBieCondition(string cbID, DateTime beginQueryDate, DateTime endQueryDate, string condition)
        {
            BaseCanBie cb = null;
            // "0" means all meal periods: no lookup is made and no time-of-day filter is added.
            // The id is quoted with embedded single quotes doubled.
            if (cbID != "0")
            {
                cb = EntityTool.GetEntity<BaseCanBie>("UID='" + (cbID ?? "").Replace("'", "''") +"'", "");
            }

            string conditionString = "";
            // Condition "0" filters on JieSuanTime, any other value on AddTime. Bounds are written
            // as yyyy-MM-ddTHH:mm:ss text and compared as strings in SQL.
            if (condition == "0")
            {
                conditionString = " AND HisOrderInfo.JieSuanTime >= '" + beginQueryDate.ToString("yyyy-MM-ddTHH:mm:ss") +
                    "' AND HisOrderInfo.JieSuanTime <= '" + endQueryDate.ToString("yyyy-MM-ddTHH:mm:ss") + "' ";
                if (cb != null)
                {
                    // Only the 24-hour time of day of each bound is used, and it is compared with
                    // the time part of JieSuanTime, so the period applies on every queried day.
                    string startTime = cb.StartTime.ToString("HH:mm:ss");
                    string endTime = cb.EndTime.ToString("HH:mm:ss");
                    // StartTime not after EndTime gives a plain range, e.g. 11:00:00 to 14:00:00
                    // keeps times between the two.
                    if (cb.StartTime <= cb.EndTime)
                    {
                        conditionString += " AND time(HisOrderInfo.JieSuanTime) >= '" + startTime + "' AND time(HisOrderInfo.JieSuanTime) <= '" + endTime + "'";
                    }
                    else
                    {
                        // Otherwise the period wraps past midnight, e.g. 22:00:00 to 02:00:00
                        // keeps times at or after 22:00:00 OR at or before 02:00:00.
                        conditionString += " AND (time(HisOrderInfo.JieSuanTime) >= '" + startTime + "' OR time(HisOrderInfo.JieSuanTime) <= '" + endTime + "')";
                    }
                }
            }
            else
            {
                conditionString = " AND HisOrderInfo.AddTime >= '" + beginQueryDate.ToString("yyyy-MM-ddTHH:mm:ss") +
                    "' AND HisOrderInfo.AddTime <= '" + endQueryDate.ToString("yyyy-MM-ddTHH:mm:ss") + "' ";
                // Same meal-period rule as the JieSuanTime branch, applied to the time part of
                // AddTime.
                if (cb != null)
                {
                    string startTime = cb.StartTime.ToString("HH:mm:ss");
                    string endTime = cb.EndTime.ToString("HH:mm:ss");
                    if (cb.StartTime <= cb.EndTime)
                    {
                        conditionString += " AND time(HisOrderInfo.AddTime) >= '" + startTime + "' AND time(HisOrderInfo.AddTime) <= '" + endTime + "'";
                    }
                    else
                    {
                        conditionString += " AND (time(HisOrderInfo.AddTime) >= '" + startTime + "' OR time(HisOrderInfo.AddTime) <= '" + endTime + "')";
                    }
                }
            }
            return conditionString;
        }

        /// <summary>
        /// 得到销售单上显示的厅面名称
        /// </summary>
        /// <param name="tmlcList">厅面ID列表</param>
        private string GetTmlcNameForXiaoShouDanJu(List<string> tmlcList)
        {
            // Only enabled halls are loaded, ordered by Memo, and the ids are looked up in this
            // list.
            List<BaseTingMianLouCeng> tmlcs = EntityTool.GetEntityList<BaseTingMianLouCeng>("IsEnable = 1", "", "Memo");
            string tmlcNames = "";
            if (tmlcList != null && tmlcList.Count > 0)
            {
                for (int i = 0; i < tmlcList.Count; i++)
                {
                    // "全选" anywhere in the list replaces any names gathered so far with the
                    // all-halls label.
                    if (tmlcList[i] == "全选")
                    {
                        tmlcNames = "全部厅面";
                        break;
                    }
                    // First throws InvalidOperationException if an id is not among the enabled
                    // halls.
                    string tmlcName = tmlcs.First(r => r.UID == tmlcList[i]).TMLCName;
                    // Names are joined with commas, e.g. ids for halls A and B give "A,B".
                    tmlcNames += (tmlcNames == "") ? tmlcName : "," + tmlcName;
                }
            }
            else
            {
                // A null or empty list is labelled as all halls.
                tmlcNames = "全部厅面";
            }
            return tmlcNames;
        }

        /// <summary>
        /// 按菜品原价占比分摊订单实收金额，尾差计入最后一个菜品
        /// </summary>
        private List<TypeDish> CalculteDishFenTan(List<TypeDish> sourceTmp, decimal OrderYuanShiMoney, decimal OrderShiJiMoney)
        {
            // Null or empty input returns null.
            if (sourceTmp == null || sourceTmp.Count <= 0)
            {
                return null;
            }
            // A single dish takes the whole paid total.
            if (sourceTmp.Count == 1)
            {
                sourceTmp[0].TotalMoney = OrderShiJiMoney;
                return sourceTmp;
            }
            decimal fenTanSum = 0.0M;
            for (int i = 0; i < sourceTmp.Count; i++)
            {
                if (i != sourceTmp.Count - 1)
                {
                    // Each dish except the last gets paid total × its original money / order
                    // original money, kept to two decimals. Example: paid 10, original 30, three
                    // dishes of 10 each give 3.33 and 3.33.
                    decimal fenTanMoney = OrderShiJiMoney * sourceTmp[i].DishTotalMoney / OrderYuanShiMoney;
                    sourceTmp[i].TotalMoney = Convert.ToDecimal(Formatter.DecimalFormatter(fenTanMoney, 2));
                    fenTanSum += sourceTmp[i].TotalMoney;
                }
                else
                {
                    // The last dish takes the remainder, so the shares add up exactly to the paid
                    // total; in the example above it gets 10 − 6.66 = 3.34.
                    sourceTmp[i].TotalMoney = OrderShiJiMoney - fenTanSum;
                }
            }
            return sourceTmp;
        }

        /// <summary>
        /// 生成销售单文本
        /// </summary>
        public override string Generate(DateTime beginQueryDate, DateTime endQueryDate, string cbID, string sort, string condition, List<string> typeids, List<string> tmlcList, out bool hasData)
        {
            // Stays false on both early returns and becomes true only once dish rows are found.
            hasData = false;
            StringBuilder billText = new StringBuilder();
            // Retail mode labels items "商品", the other mode "菜品".
            string tmpStr = JudgeRetailVersion() ? "商品" : "菜品";

            // Default title, used unless DanJuTitleMode replaces it below.
            billText.Append(DanJu.GetPrintLine(tmpStr + "销售单(已结算)", E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍大小) + PrintBlank());

            // Mode "1" replaces the default title with the store name plus the title, in double
            // width, but only when a store name exists.
            string showType = Com.Dalvedex.Common.Settings.GetSystemConfig("DanJuTitleMode", "0");
            if (showType == "1")
            {
                string storeName = GetStoreName();
                if (storeName != "")
                {
                    billText = new StringBuilder();
                    billText.Append(DanJu.GetPrintLine(storeName, E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍宽));
                    billText.Append(DanJu.GetPrintLine(tmpStr + "销售单(已结算)", E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍宽) + PrintBlank());
                }
            }
            else if (showType == "2")
            {
                string storeName = GetStoreName();
                // With an empty store name the default title is kept, and a "(已结算)" line is still
                // appended after it.
                if (storeName != "")
                {
                    billText = new StringBuilder();
                }
                billText.Append(DanJu.GetPrintLine(storeName + "(已结算)", E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍大小) + PrintBlank());
            }

            //add print info
            billText.Append(DanJu.GetPrintLine("开始时间：" + beginQueryDate.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            billText.Append(DanJu.GetPrintLine("截止时间：" + endQueryDate.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            billText.Append(DanJu.GetPrintLine("打印时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));

            //print can bie
            BaseCanBie cb = null;
            // Same meal-period lookup as in GetXiaoShouCanBieCondition, here used only for the
            // printed label.
            if (cbID != "0")
            {
                cb = EntityTool.GetEntity<BaseCanBie>("UID='" + (cbID ?? "").Replace("'", "''") +"'", "");
            }
            billText.Append(DanJu.GetPrintLine("餐别：" + ((cb != null) ? cb.CBName : "全部餐别"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));

            //print ting mian
            string currentTMLCName = GetTmlcNameForXiaoShouDanJu(tmlcList);
            // The hall line is skipped when the resolved name text is empty.
            if (currentTMLCName != "")
            {
                billText.Append(DanJu.GetPrintLine("厅面：" + currentTMLCName, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            }
            
            billText.Append(PrintSeparatedLine(paperType));

            // The name, quantity and money widths add up to 42 characters on 80mm paper and 32 on
            // 58mm, matching the header spacing.
            int showNameWidth = 20;
            int showNumWidth = 10;
            int showMoneyWidth = 12;
            //default is 80
            if (paperType == E_PAPER_TYPE.P80)
            {
                billText.Append(DanJu.GetPrintLine("品名                      数量        金额",
                            E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            }
            else
            {
                //58
                billText.Append(DanJu.GetPrintLine("品名              数量      金额", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                showNameWidth = 15;
                showNumWidth = 8;
                showMoneyWidth = 9;
            }

            billText.Append(PrintSeparatedLine());

            // Builds a quoted IN list of hall ids, e.g. ["A","B"] gives " AND
            // IFNULL(BaseZhuoTai.TMLCID,'') IN ('A','B') ". The loop stops at "全选", so a list
            // starting with it adds no hall filter.
            string tmlcNameString = "";
            if (tmlcList != null)
            {
                for (int i = 0; i < tmlcList.Count; i++)
                {
                    if (tmlcList[i] == "全选")
                    {
                        break;
                    }
                    string tmlcID = (tmlcList[i] ?? "").Replace("'", "''");
                    tmlcNameString += (tmlcNameString == "") ? "'" + tmlcID + "'" : ",'" + tmlcID + "'";
                }
                if (tmlcList.Count > 0 && tmlcNameString != "")
                {
                    tmlcNameString = " AND IFNULL(BaseZhuoTai.TMLCID,'') IN (" + tmlcNameString + ") ";
                }
            }
            // The same filter string goes into both queries, so the order totals and the dish rows
            // are drawn from the same date and meal-period window.
            string condition1 = GetXiaoShouCanBieCondition(cbID, beginQueryDate, endQueryDate, condition);
            // This aggregate has no GROUP BY, so it yields one row, and IFNULL turns an empty
            // match into zeros. The hall filter keeps only orders with a dish row at a table in
            // the listed halls.
            string sql1 = " SELECT IFNULL(SUM(IFNULL(OrderYuanShiMoney,0)),0) as OrderYuanShiMoney,IFNULL(SUM(IFNULL(OrderShiJiMoney,0)),0)  as OrderShiJiMoney  FROM HisOrderInfo WHERE 1=1 " + condition1
                + (tmlcNameString == "" ? "" : " AND HisOrderInfo.UID IN (SELECT HisOrderZhuoTaiDish.OrderID FROM HisOrderZhuoTaiDish INNER JOIN HisOrderZhuoTai ON HisOrderZhuoTai.UID = HisOrderZhuoTaiDish.OrderZhuoTaiID LEFT JOIN BaseZhuoTai ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID WHERE 1=1 " + tmlcNameString + ") ");
            // Serialising the query result to JSON and back maps the columns onto Order by name,
            // so the SQL aliases must match the property names.
            List<Order> orderQueryResult = JsonConvert.DeserializeObject<List<Order>>
                (JsonConvert.SerializeObject(ExecuteQuery(sql1, null)));
            string userName = UserManager.CurrentUser.TrueName;

            string dateTimeNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // With no totals row, a footer-only receipt is returned and hasData stays false.
            if (orderQueryResult == null || orderQueryResult.Count <= 0)
            {
                billText.Append(PrintSeparatedLine());
                billText.Append(DanJu.GetPrintLine("操作员：" + userName, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                billText.Append(DanJu.GetPrintLine("打印时间：" + dateTimeNow, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                billText.Append(PrintCutPage());
                return billText.ToString();
            }

            // XiaoShouDanTypeMode "0" groups by BaseDishType through an inner join, which drops
            // dishes without a type. Other values group by statistics type through a LEFT JOIN,
            // with TypeID '' and the '无菜品统计类型' name for dishes without one.
            showType = Com.Dalvedex.Common.Settings.GetSystemConfig("XiaoShouDanTypeMode", "0");
            // With the default "1", package rows (IsPackage=1) are left out and the package detail
            // rows are unioned in and re-summed by type and name. With "0", every dish row is
            // summed as sold. In every variant TotalMoney comes back as 0 and is filled in later.
            string chaiFenTaoCan = Com.Dalvedex.Common.Settings.GetSystemConfig("XiaoShouDanChaiFenTaoCan", "1");
            string sql2 = "";
            if (showType == "0")
            {

                if (chaiFenTaoCan == "0")
                {
                    sql2 = " SELECT  HisOrderZhuoTaiDish.DishName,SUM(IFNULL(HisOrderZhuoTaiDish.DishNum,0)) as DishNum ,SUM(IFNULL(HisOrderZhuoTaiDish.DishTotalMoney,0)) as DishTotalMoney,"
                            + @"  BaseDishType.UID as TypeID,BaseDishType.TypeName,0 as TotalMoney 
  FROM HisOrderInfo 
  INNER JOIN HisOrderZhuoTaiDish on HisOrderInfo.UID=HisOrderZhuoTaiDish.OrderID 
  INNER JOIN BaseDish ON BaseDish.UID=HisOrderZhuoTaiDish.DishID 
  INNER JOIN BaseDishType ON BaseDish.TypeID=BaseDishType.UID 
  INNER JOIN HisOrderZhuoTai ON HisOrderZhuoTai.UID = HisOrderZhuoTaiDish.OrderZhuoTaiID LEFT JOIN BaseZhuoTai ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID
WHERE 1=1  " + condition1 + tmlcNameString + @" group by BaseDishType.UID,BaseDishType.TypeName,HisOrderZhuoTaiDish.DishName 
  ORDER BY  DishTotalMoney ASC  ";
                }
                else
                {
                    sql2 = @" SELECT DishName,sum(DishNum) as DishNum,sum(DishTotalMoney) as DishTotalMoney,TypeID,TypeName,sum(TotalMoney) as TotalMoney FROM(
  SELECT HisOrderZhuoTaiDish.DishName,SUM(IFNULL(HisOrderZhuoTaiDish.DishNum,0)) as DishNum ,SUM(IFNULL(HisOrderZhuoTaiDish.DishTotalMoney,0)) as DishTotalMoney ,
  BaseDishType.UID as TypeID,BaseDishType.TypeName,0 as TotalMoney 
  FROM HisOrderInfo 
  INNER JOIN HisOrderZhuoTaiDish on HisOrderInfo.UID=HisOrderZhuoTaiDish.OrderID 
  INNER JOIN BaseDish ON BaseDish.UID=HisOrderZhuoTaiDish.DishID 
  INNER JOIN BaseDishType ON BaseDish.TypeID=BaseDishType.UID 
  INNER JOIN HisOrderZhuoTai ON HisOrderZhuoTai.UID = HisOrderZhuoTaiDish.OrderZhuoTaiID LEFT JOIN BaseZhuoTai ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID
 WHERE HisOrderZhuoTaiDish.IsPackage=0  " + condition1 + tmlcNameString + @" group by BaseDishType.UID,BaseDishType.TypeName,HisOrderZhuoTaiDish.DishName 
  UNION ALL
  SELECT HisOrderPackageDishDetail.DishName,SUM(IFNULL(HisOrderPackageDishDetail.DishNum,0)) as DishNum ,SUM(IFNULL(HisOrderPackageDishDetail.DishTotalMoney,0)) as DishTotalMoney,
  BaseDishType.UID as TypeID,BaseDishType.TypeName,0 as TotalMoney 
  FROM HisOrderInfo 
  INNER JOIN HisOrderPackageDishDetail on HisOrderInfo.UID=HisOrderPackageDishDetail.OrderID 
  INNER JOIN BaseDish ON BaseDish.UID=HisOrderPackageDishDetail.DishID 
  INNER JOIN BaseDishType ON BaseDish.TypeID=BaseDishType.UID  
  INNER JOIN HisOrderZhuoTai ON HisOrderZhuoTai.UID = HisOrderPackageDishDetail.OrderZhuoTaiID LEFT JOIN BaseZhuoTai ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID
  WHERE 1=1 " + condition1 + tmlcNameString + @" group by BaseDishType.UID,BaseDishType.TypeName,HisOrderPackageDishDetail.DishName 
  ) AS T group by TypeID,TypeName,DishName 
  ORDER BY DishTotalMoney  ASC  ";
                }

            }
            else
            {
                if (chaiFenTaoCan == "0")
                {
                    sql2 = @" SELECT HisOrderZhuoTaiDish.DishName,SUM(IFNULL(HisOrderZhuoTaiDish.DishNum,0)) as DishNum ,SUM(IFNULL(HisOrderZhuoTaiDish.DishTotalMoney,0)) as DishTotalMoney,   
  IFNULL(BaseDishStatisticsType.UID,'') as TypeID,IFNULL(BaseDishStatisticsType.StatisticsName,'无菜品统计类型') as TypeName,0 as TotalMoney  
  FROM HisOrderInfo   
  INNER JOIN HisOrderZhuoTaiDish on HisOrderInfo.UID=HisOrderZhuoTaiDish.OrderID    
  INNER JOIN BaseDish ON BaseDish.UID=HisOrderZhuoTaiDish.DishID   
  LEFT JOIN BaseDishStatisticsType ON BaseDish.StatisticsTypeID=BaseDishStatisticsType.UID   
  INNER JOIN HisOrderZhuoTai ON HisOrderZhuoTai.UID = HisOrderZhuoTaiDish.OrderZhuoTaiID LEFT JOIN BaseZhuoTai ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID
WHERE 1=1  " + condition1 + tmlcNameString + @" group by BaseDishStatisticsType.UID,BaseDishStatisticsType.StatisticsName,HisOrderZhuoTaiDish.DishName  
  ORDER BY DishTotalMoney ASC ";
                }
                else
                {
                    sql2 = @" SELECT  DishName,sum(DishNum) as DishNum,sum(DishTotalMoney) as DishTotalMoney,TypeID,TypeName,sum(TotalMoney) as TotalMoney
 FROM(  
    SELECT HisOrderZhuoTaiDish.DishName,SUM(IFNULL(HisOrderZhuoTaiDish.DishNum,0)) as DishNum , SUM(IFNULL(HisOrderZhuoTaiDish.DishTotalMoney,0)) as DishTotalMoney,  
  IFNULL(BaseDishStatisticsType.UID,'') as TypeID,IFNULL(BaseDishStatisticsType.StatisticsName,'无菜品统计类型') as TypeName,0 as TotalMoney 
  FROM HisOrderInfo   
  INNER JOIN HisOrderZhuoTaiDish on HisOrderInfo.UID=HisOrderZhuoTaiDish.OrderID   
  INNER JOIN BaseDish ON BaseDish.UID=HisOrderZhuoTaiDish.DishID   
  LEFT JOIN BaseDishStatisticsType ON BaseDish.StatisticsTypeID=BaseDishStatisticsType.UID    
  INNER JOIN HisOrderZhuoTai ON HisOrderZhuoTai.UID = HisOrderZhuoTaiDish.OrderZhuoTaiID LEFT JOIN BaseZhuoTai ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID
WHERE HisOrderZhuoTaiDish.IsPackage=0  " + condition1 + tmlcNameString + @" GROUP BY BaseDishStatisticsType.UID,BaseDishStatisticsType.StatisticsName,HisOrderZhuoTaiDish.DishName 
 UNION ALL  
   SELECT  HisOrderPackageDishDetail.DishName,SUM(IFNULL(HisOrderPackageDishDetail.DishNum,0)) as DishNum ,SUM(IFNULL(HisOrderPackageDishDetail.DishTotalMoney,0)) as DishTotalMoney,  
    IFNULL(BaseDishStatisticsType.UID,'') as TypeID,IFNULL(BaseDishStatisticsType.StatisticsName,'无菜品统计类型') as TypeName,0 as TotalMoney  
  FROM HisOrderInfo   
  INNER JOIN HisOrderPackageDishDetail on HisOrderInfo.UID=HisOrderPackageDishDetail.OrderID   
  INNER JOIN BaseDish ON BaseDish.UID=HisOrderPackageDishDetail.DishID   
  INNER JOIN HisOrderZhuoTai ON HisOrderZhuoTai.UID = HisOrderPackageDishDetail.OrderZhuoTaiID LEFT JOIN BaseZhuoTai ON HisOrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID
  LEFT JOIN BaseDishStatisticsType ON BaseDish.StatisticsTypeID=BaseDishStatisticsType.UID    
  WHERE 1=1" + condition1 + tmlcNameString + @" GROUP BY BaseDishStatisticsType.UID,BaseDishStatisticsType.StatisticsName,HisOrderPackageDishDetail.DishName 
 ) AS T group by TypeID,TypeName,DishName
  ORDER BY DishTotalMoney  ASC ";
                }
            }

            List<TypeDish> dtResultTmp = JsonConvert.DeserializeObject<List<TypeDish>>
                    (JsonConvert.SerializeObject(ExecuteQuery(sql2, null)));
            // No dish rows gives the same footer-only receipt with hasData false.
            if (dtResultTmp.Count <= 0)
            {
                billText.Append(PrintSeparatedLine());
                billText.Append(DanJu.GetPrintLine("操作员：" + userName, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                billText.Append(DanJu.GetPrintLine("打印时间：" + dateTimeNow, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                billText.Append(PrintCutPage());
                return billText.ToString();
            }
            hasData = true;
            List<TypeDish> dtResult = new List<TypeDish>();
            // Only rows with a positive quantity and a name share the paid total. Where.ToList
            // copies references, so the TotalMoney set on these objects shows when dtResultTmp is
            // read below. Because the SQL orders rows by DishTotalMoney ascending, the rounding
            // remainder lands on the row with the largest original amount. Rows with zero or
            // negative quantity keep TotalMoney 0.
            List<TypeDish> dtRenuCur0 = dtResultTmp.Where(r => r.DishNum > 0 && r.DishName != null && r.DishName != "").ToList();
            dtRenuCur0 = CalculteDishFenTan(dtRenuCur0, orderQueryResult[0].OrderYuanShiMoney, orderQueryResult[0].OrderShiJiMoney);
            List<TypeDish> dtRenuCur1 = dtResultTmp.Where(r => r.DishNum == 0 && r.DishName != null && r.DishName != "").ToList();
            if (dtRenuCur1.Count > 0)
            {
                dtResult.AddRange(dtRenuCur1);
            }


            // Totals only count rows whose TypeID is in typeids. Types are printed in typeids
            // order, and rows of unlisted types are left out entirely.
            int huiAllDishNum = 0; //总合计菜品份数
            decimal huiAllTotalMoney = 0.0M;
            //总合计金额
            for (int i = 0; i < typeids.Count; i++)
            {
                List<TypeDish> tyciDtResult = dtResultTmp.Where(r => r.TypeID == typeids[i]).ToList();
                if (tyciDtResult.Count > 0)
                {
                    decimal typeDishTotalMoney = 0.0M; //当前类型总合计金额
                    int typeDishNum = 0; //当前类型总合计份数
                    // Sort "1" orders by quantity and "2" by apportioned money, both ascending.
                    // Any other value keeps the SQL order, which is by original money ascending.
                    if (sort == "1")
                    {
                        tyciDtResult = tyciDtResult.OrderBy(r => r.DishNum).ToList();
                    }
                    else if (sort == "2")
                    {
                        tyciDtResult = tyciDtResult.OrderBy(r => r.TotalMoney).ToList();
                    }
                    for (int j = 0; j < tyciDtResult.Count; j++) //类型下明细打印部分
                    {
                        TypeDish tyDish = tyciDtResult[j];
                        // Convert.ToInt32 rounds decimal quantities to the nearest integer with
                        // ties to even, e.g. 2.5 becomes 2, and the rounded values are what get
                        // summed.
                        huiAllDishNum += Convert.ToInt32(tyDish.DishNum);
                        huiAllTotalMoney += tyDish.TotalMoney;
                        typeDishNum += Convert.ToInt32(tyDish.DishNum);
                        typeDishTotalMoney += tyDish.TotalMoney;

                        // The type heading and a separator are printed once, before the first row
                        // of each type.
                        if (j == 0)
                        {
                            billText.Append(DanJu.GetPrintLine(tyDish.TypeName, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                            billText.Append(PrintSeparatedLine());
                        }
                        // A name that fits the name column, as measured by GetStrLength, shares
                        // one line with its quantity and money.
                        if (GetStrLength(tyDish.DishName.Trim()) <= showNameWidth)
                        {
                            billText.Append(DanJu.GetPrintLine(FixStringLength(tyDish.DishName, showNameWidth) + FixLeftStringLength(Convert.ToInt32(tyDish.DishNum) + "", showNumWidth, E_DANJU_FONT_SIZE.正常大小) +
                                FixLeftStringLength(Formatter.DecimalMoneyFormatter(tyDish.TotalMoney), showMoneyWidth, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        }
                        else
                        {
                            // A longer name gets its own line; the next line widens the quantity
                            // field to name width plus quantity width, so the numbers stay in
                            // their usual columns.
                            billText.Append(DanJu.GetPrintLine(tyDish.DishName.Trim(), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                            if (paperType == E_PAPER_TYPE.P80)
                            {
                                billText.Append(DanJu.GetPrintLine(FixLeftStringLength(Convert.ToInt32(tyDish.DishNum) + "", showNameWidth + showNumWidth, E_DANJU_FONT_SIZE.正常大小) +
                                    FixLeftStringLength(Formatter.DecimalMoneyFormatter(tyDish.TotalMoney), showMoneyWidth, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                            }
                            else
                            {
                                billText.Append(DanJu.GetPrintLine(FixLeftStringLength(Convert.ToInt32(tyDish.DishNum) + "", showNameWidth + showNumWidth, E_DANJU_FONT_SIZE.正常大小) +
                                    FixLeftStringLength(Formatter.DecimalMoneyFormatter(tyDish.TotalMoney), showMoneyWidth, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                            }
                        }
                    }
                    // Each printed type closes with a subtotal line between separators.
                    billText.Append(PrintSeparatedLine());
                    //对不同类型下的菜品进行小计
                    billText.Append(DanJu.GetPrintLine(FixStringLength("小计", showNameWidth) + FixLeftStringLength(typeDishNum + "", showNumWidth, E_DANJU_FONT_SIZE.正常大小) +
                            FixLeftStringLength(Formatter.DecimalMoneyFormatter(typeDishTotalMoney), showMoneyWidth, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    billText.Append(PrintSeparatedLine());
                }
            }
            // The grand total covers only the types listed in typeids.
            billText.Append(DanJu.GetPrintLine(FixStringLength("合计", showNameWidth) + FixLeftStringLength(huiAllDishNum + "", showNumWidth, E_DANJU_FONT_SIZE.正常大小) +
                            FixLeftStringLength(Formatter.DecimalMoneyFormatter(huiAllTotalMoney), showMoneyWidth, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            billText.Append(PrintSeparatedLine());
            billText.Append(DanJu.GetPrintLine("操作员：" + userName, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            billText.Append(DanJu.GetPrintLine("打印时间：" + dateTimeNow, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));

            billText.Append(PrintCutPage());

            return billText.ToString();
        }

        public class Dish
        {
            public string DishName { get; set; }
            public string TypeName { get; set; }
            public decimal DishNum { get; set; }

            public decimal DishTotalMoney { get; set; }
        }

        /// <summary>
        /// Property names match the sql1 column aliases, which the JSON mapping relies on.
        /// </summary>
        private class Order
        {
            public decimal OrderYuanShiMoney { get; set; }
            public decimal OrderShiJiMoney { get; set; }
        }

        /// <summary>
        /// DishTotalMoney holds the original-price sum from SQL, and TotalMoney holds the
        /// apportioned paid amount that gets printed. Property names must match the sql2 aliases.
        /// </summary>
        private class TypeDish
        {
            public string DishName { get; set; }
            public string TypeName { get; set; }
            public decimal DishNum { get; set; }
            public decimal DishTotalMoney { get; set; }
            public decimal TotalMoney { get; set; }
            public string TypeID { get; set; }
        }
        
    }
}
