/*
 * Builds label-printer text for the dishes of one table order, one or more labels per dish, and
 * returns it as a string. Label options come from a Param object, loaded in init() from the
 * "BiaoQianMoBan" setting, or from separate settings if that is missing or cannot be parsed.
 * Generate is the entry point. If a custom template is configured, the whole job goes to
 * LabelCustomTemplatePrint. Otherwise Generate merges and sorts the dishes, counts label totals,
 * and calls the single-label writers, which call PrintBiaoQianWeiHang for each footer and
 * PrintBiaoQianOrderDesc for the closing remark label. Each label's text ends with a "[label]"
 * line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Print
{
    public class BiaoQianZhiZuoDan : DanJu
    {
        /// <summary>
        /// Label options shared by every method here. init() sets it in both constructors, so it is
        /// non-null before any public method runs.
        /// </summary>
        protected Param param;
        /// <summary>
        /// Treats the setting as JSON with '^' in place of double quotes, so '^' is turned back
        /// into '"' before parsing. An empty setting or any parse exception falls back to
        /// initParam.
        /// </summary>
        protected void init()
        {
            string valstrs = Settings.GetSystemConfig("BiaoQianMoBan", "");
            if (!string.IsNullOrEmpty(valstrs))
            {
                try
                {
                    param = (Param)JsonTool.Deserialize(valstrs.Replace('^', '"'), typeof(Param));
                }
                catch
                {
                    initParam();
                }
            }
            else
            {
                initParam();
            }
        }
        /// <summary>
        /// Builds Param from its field defaults and overrides six of them from individual system
        /// settings. The other fields keep their defaults, including showPrintPrice, showWelcome
        /// and showPrintTime as true, and showRemark as false. An empty "LabelPrinterTemplate"
        /// becomes "0", which Generate reads as "no custom template".
        /// </summary>
        public void initParam()
        {
            param = new Param();
            param.showIsMergeSame = Settings.GetSystemConfig("IsMergeSameForBiaoQianMode", "1") == "1";
            param.showDishSum = Settings.GetSystemConfig("IsPrintSumDishInOrderForBiaoQianMode", "0") == "1";
            param.showMemberMark = Settings.GetSystemConfig("isPrintMemberMarkForBiaoQianMode", "0") == "1";
            param.showDishYuanPrice = Settings.GetSystemConfig("IsPrintYuanJiaForBiaoQianMode", "0") == "1";
            param.selPrintBiaoQianMode = Settings.GetSystemConfig("PrintBiaoQianMode", "1");
            string moBan = Settings.GetSystemConfig("LabelPrinterTemplate", "");
            param.selPrintBiaoQianMoBan = string.IsNullOrEmpty(moBan) ? "0" : moBan;
        }

        /// <summary>
        /// Uses the parameterless base constructor and then loads the label options.
        /// </summary>
        public BiaoQianZhiZuoDan(E_PAPER_TYPE type) : base()
        {
            init();
        }

        /// <summary>
        /// Passes the command to the base class, and Generate hands that same cmd to
        /// LabelCustomTemplatePrint.
        /// </summary>
        public BiaoQianZhiZuoDan(IDbCommand cmd, E_PAPER_TYPE type)
            : base(cmd)
        {
            init();
        }

        public static BiaoQianZhiZuoDan GetBiaoQianZhiZuoDan(IDbCommand cmd, E_PAPER_TYPE type)
        {
            return new BiaoQianZhiZuoDan(cmd, type);
        }

        public static BiaoQianZhiZuoDan GetBiaoQianZhiZuoDan(E_PAPER_TYPE type)
        {
            return new BiaoQianZhiZuoDan(type);
        }

        /// <summary>
        /// Returns "☆" only when showMemberMark is on and the first OrderInfo row for the order has
        /// a true IsMember. Otherwise it returns "", including when no row is found. Generate calls
        /// this once per label call, so each call costs one query.
        /// </summary>
        public string GetMemberMark(string orderID)
        {
            bool showMemberMark = param.showMemberMark;
            string memberMark = "";
            if (showMemberMark)
            {
                // Single quotes are doubled so an order ID containing ' stays inside the SQL
                // string literal. A null ID becomes an empty string.
                string sql = "SELECT * FROM OrderInfo WHERE UID='" + (orderID ?? "").Replace("'", "''") + "'";
                DataTable orderInfoDt = ExecuteQuery(sql);
                if (!object.Equals(null, orderInfoDt) && orderInfoDt.Rows.Count > 0)
                {
                    if (CommonTool.ConvertToBool(orderInfoDt.Rows[0]["IsMember"]))
                    {
                        memberMark = "☆";
                    }
                }
            }
            return memberMark;
        }

        /// <summary>
        /// Appends one extra label holding the table name and the order's remark, word-wrapped
        /// across lines. It appends nothing at all when the remark is empty or no row is found.
        /// </summary>
        public void PrintBiaoQianOrderDesc(StringBuilder zhiZuoDanText, string ztname, string orderid, int papertype)
        {
            string safeOrderId = (orderid ?? "").Replace("'", "''");
            string sql = "SELECT * FROM OrderInfo WHERE UID='" + safeOrderId + "'";
            DataTable orderInfoDt = ExecuteQuery(sql);

            // Falls back to the history table only when the query returns null, not when it
            // returns an empty table.
            if (object.Equals(null, orderInfoDt))
            {
                sql = "SELECT * FROM HisOrderInfo WHERE UID='" + safeOrderId + "'";
                orderInfoDt = ExecuteQuery(sql);
            }

            string orderDesc = string.Empty;
            if (!object.Equals(null, orderInfoDt) && orderInfoDt.Rows.Count > 0)
            {
                orderDesc = orderInfoDt.Rows[0]["OrderDesc"] == null ? "" : orderInfoDt.Rows[0]["OrderDesc"].ToString();
            }
            if (string.IsNullOrEmpty(orderDesc))
            {
                return;
            }
            orderDesc = "备注:" + RemoveNewlineSymbol(orderDesc);
            // lineHeight is the y position of the next printed line, and it starts at 20 for the
            // table-name line. lineDesc is the step between lines. max is half the width budget
            // per line, which is counted in GetStrLength units.
            int lineHeight = 20;
            int lineDesc = 30;
            int max = 14;
            //字体大小
            int fontSize = 25;
            // Paper types 3 and 4 get a wider line (34 units), bigger font and larger spacing.
            if (papertype == 3 || papertype == 4)
            {
                lineDesc = 35;
                max = 17;
                fontSize = 30;
            }
            zhiZuoDanText.Append(GetPrintLine("台卡号:" + ztname, 5, lineHeight, fontSize, true));
            lineHeight = lineHeight + lineDesc;
            int lineLength = 0;
            string lineText = "";
            // Greedy wrap. A character is added while the line stays within max*2 units. The line
            // is then flushed when it is exactly full or when the next character would overflow
            // it. For example, with max 14 and each character measuring 2, lines break every 14
            // characters and each new line sits 30 units lower.
            for (int i = 0; i < orderDesc.Length; i++)
            {
                int bytecount = GetStrLength(orderDesc.Substring(i, 1));
                if (lineLength + bytecount <= max * 2)
                {
                    lineText += orderDesc.Substring(i, 1);
                    lineLength = lineLength + bytecount;
                }
                if (i < orderDesc.Length - 1)
                {
                    int nextstrlen = GetStrLength(orderDesc.Substring(i + 1, 1));
                    if ((lineLength == max * 2) || (lineLength + nextstrlen > max * 2))
                    {

                        zhiZuoDanText.Append(GetPrintLine(lineText, 5, lineHeight, fontSize, false));
                       
                        lineHeight = lineHeight + lineDesc;
                        lineText = "";
                        lineLength = 0;
                    }
                }
                else if (i == orderDesc.Length - 1)
                {

                    zhiZuoDanText.Append(GetPrintLine(lineText, 5, lineHeight, fontSize, false));

                    lineHeight = lineHeight + lineDesc;
                    lineText = "";
                    lineLength = 0;
                }
            }
            zhiZuoDanText.Append("[label]\r\n");
        }

        /// <summary>
        /// Fills the placeholders {门店名称} and {联系电话} from the first SysStoreInfo row, when there is
        /// one. {菜品简介} is always replaced with dishIntroduce, even when the store table is empty.
        /// </summary>
        public string GetWelCome(string paramWelcome, string dishIntroduce)
        {
            string storesql = @"SELECT * FROM SysStoreInfo";

            DataTable storedt = ExecuteQuery(storesql);
            if (!object.Equals(null, storedt) && storedt.Rows.Count > 0)
            {
                paramWelcome = paramWelcome.Replace("{门店名称}", storedt.Rows[0]["StoreName"].ToString()).Replace("{联系电话}", storedt.Rows[0]["Telephone"].ToString());
            }
            return paramWelcome.Replace("{菜品简介}", dishIntroduce);
        }

        /// <summary>
        /// A true showIntroductionOfDishes in Param wins. Otherwise the
        /// "IsShowIntroductionOfDishes" system setting decides.
        /// </summary>
        protected override bool IsHandleDishData()
        {
            if (param.showIntroductionOfDishes == false)
            {
                return Settings.GetSystemConfig("IsShowIntroductionOfDishes", "0") == "1";
            }
            return param.showIntroductionOfDishes;
        }


        /// <summary>
        /// Returns all label text for one table order, or "" when the OrderZhuoTai row is missing.
        /// When selPrintBiaoQianMode is "1", each non-weight unit gets its own numbered label. In
        /// other modes each dish line gets one label showing its quantity.
        /// </summary>
        public string Generate(string orderzhuotaiid, List<Dictionary<string, object>> orderDishList, List<Dictionary<string, object>> orderPackageDishList, int papertype)
        {

            orderDishList = GetHandledOrderDishList(orderDishList);
            orderPackageDishList = GetHandledOrderDishList(orderPackageDishList);

            bool showRemark = param.showRemark ? true : false;

            // Any template value other than empty or "0" hands both dish lists and every option to
            // the custom template printer and skips the built-in layout below.
            if (!string.IsNullOrEmpty(param.selPrintBiaoQianMoBan) && !"0".Equals(param.selPrintBiaoQianMoBan))
            {
                LabelCustomTemplatePrint labPrint = new LabelCustomTemplatePrint(cmd);
                StringBuilder zhiZuoDanText = new StringBuilder();
                labPrint.PrintBiaoQianContent(zhiZuoDanText, "", param.selPrintBiaoQianMoBan, orderzhuotaiid, orderDishList, orderPackageDishList, param.showIsMergeSame, param.showMemberMark, param.showDishSum, param.showDishYuanPrice, param.selPrintBiaoQianMode, showRemark, false);
                return zhiZuoDanText.ToString();
            }

            string orderZhuoTaisql = "SELECT * FROM OrderZhuoTai WHERE UID='" + (orderzhuotaiid ?? "").Replace("'", "''") + "'";
            DataTable orderZhuoTaidt = ExecuteQuery(orderZhuoTaisql);

            // Unlike the other queries here, this result is not null-checked before Rows is read.
            if (orderZhuoTaidt.Rows.Count <= 0)
            {
                return "";
            }
            Dictionary<string, object> orderZhuoTai = EntityTool.ToDictionary(orderZhuoTaidt.Rows[0]);

            StringBuilder biaoQianDanText = new StringBuilder();

            //1.是否合并相同菜品.
            bool showIsMergeSame = param.showIsMergeSame;

            List<Dictionary<string, object>> orderDishDescList = new List<Dictionary<string, object>>();

            //得到主菜
            List<Dictionary<string, object>> mainDishList = GetMainDishList(orderDishList);

            // Without merging, the list from GetMainDishList is used as is, so the Sort further
            // down reorders that same list.
            if (!showIsMergeSame)
            {
                orderDishDescList = mainDishList;
            }
            else
            {
                // Dishes are merged on the key "DishName,KouWeiNames,ZuoFaNames,Memo6". Package
                // rows are keyed by their UID and are never merged, because their children are
                // looked up by that UID. SortedList.Add throws ArgumentException if the same UID
                // appears twice.
                SortedList<string, Dictionary<string, object>> dishMap = new SortedList<string, Dictionary<string, object>>();
                for (int i = 0; i < mainDishList.Count; i++)
                {
                    Dictionary<string, object> dishDes = mainDishList[i];
                    if (CommonTool.ConvertToBool(dishDes["IsPackage"]))
                    {
                        dishMap.Add(dishDes["UID"].ToString(), dishDes);
                    }
                    else
                    {
                        string memo = "";
                        if (dishDes.ContainsKey("Memo6") && !object.Equals(dishDes["Memo6"], null) && !string.IsNullOrEmpty(dishDes["Memo6"].ToString().Trim()))
                        {
                            memo = dishDes["Memo6"].ToString().Trim();
                        }
                        if (dishMap.ContainsKey(dishDes["DishName"]?.ToString() + "," + dishDes["KouWeiNames"]?.ToString() + "," + dishDes["ZuoFaNames"]?.ToString() + "," + memo))
                        {
                            // A later line with the same key adds its quantities and money into
                            // the first line's entry. The first line is cloned when it is stored,
                            // so these sums do not change the caller's dictionaries.
                            Dictionary<string, object> tempDish = dishMap[dishDes["DishName"]?.ToString() + "," + dishDes["KouWeiNames"]?.ToString() + "," + dishDes["ZuoFaNames"]?.ToString() + "," + memo];

                            //部分统计信息需要将重复菜累加上才能得到报表需要的数据.
                            tempDish["DishNum"] = decimal.Parse(tempDish["DishNum"].ToString()) + decimal.Parse(dishDes["DishNum"].ToString());
                            tempDish["DishZengSongNum"] = decimal.Parse(tempDish["DishZengSongNum"].ToString()) + decimal.Parse(dishDes["DishZengSongNum"].ToString());
                            tempDish["DishPaidMoney"] = decimal.Parse(tempDish["DishPaidMoney"].ToString()) + decimal.Parse(dishDes["DishPaidMoney"].ToString());

                            tempDish["DishTotalMoney"] = decimal.Parse(tempDish["DishTotalMoney"].ToString()) + decimal.Parse(dishDes["DishTotalMoney"].ToString());
                        }
                        else
                        {
                            dishMap.Add(dishDes["DishName"]?.ToString() + "," + dishDes["KouWeiNames"]?.ToString() + "," + dishDes["ZuoFaNames"]?.ToString() + "," + memo, CommonTool.CloneObject(dishDes) as Dictionary<string, object>);
                        }
                    }
                }
                

                foreach (Dictionary<string, object> dish in dishMap.Values)
                {
                    orderDishDescList.Add(dish);
                }
            }

            // Whatever order the map produced, labels are finally printed in AddTime order.
            orderDishDescList.Sort(new SortOrderDishComparer());


            //菜品总数量.
            decimal sumDishNum = 0;
            // sumDishNum is the denominator for "n/total" numbering when showDishSum is on.
            // Weight-unit items are left out because they get no per-unit labels. A package child
            // counts as its DishNum times the package's total quantity, so a child with DishNum 3
            // in a package ordered 2 times adds 6.
            foreach (Dictionary<string, object> dish in orderDishDescList)
            {
                if (!CommonTool.ConvertToBool(dish["IsPackage"]))
                {
                    if (!CommonTool.IsWeightUnit(dish["UnitName"].ToString()))
                    {
                        sumDishNum = sumDishNum + decimal.Parse(dish["DishNum"].ToString()) + decimal.Parse(dish["DishZengSongNum"].ToString());
                    }
                }
                else
                {
                    List<Dictionary<string, object>> orderPackage = new List<Dictionary<string, object>>();
                    foreach (Dictionary<string, object> dishDes in orderPackageDishList)
                    {
                        if ((dishDes["OrderZhuoTaiDishID"]).ToString().Equals(dish["UID"].ToString()))
                        {
                            orderPackage.Add(dishDes);
                        }
                    }
                    foreach (Dictionary<string, object> desc in orderPackage)
                    {
                        if (!CommonTool.IsWeightUnit(desc["UnitName"].ToString()))
                        {
                            sumDishNum = sumDishNum + decimal.Parse(desc["DishNum"].ToString()) * (decimal.Parse(dish["DishNum"].ToString()) + decimal.Parse(dish["DishZengSongNum"].ToString()));
                        }
                    }

                }
            }

            //当前菜品数,生成小票时递增
            decimal curDishNum = 0;
            // curDishNum is how many numbered labels have been issued so far. curDishNum + 1 is
            // passed as the first index for the next dish. For example, after a dish of quantity 2
            // the next dish starts at 3.
            foreach (Dictionary<string, object> dish in orderDishDescList)
            {


                string biaoQianMode = param.selPrintBiaoQianMode;
                if (!CommonTool.ConvertToBool(dish["IsPackage"]))
                {
                    if (biaoQianMode.Equals("1"))
                    {
                        if (!CommonTool.IsWeightUnit(dish["UnitName"].ToString()))
                        {
                            GenerateSingleZhiZuoDishBiaoQianTextOneByOne(biaoQianDanText, orderZhuoTai, dish, false, sumDishNum, curDishNum + 1, GetMemberMark(dish["OrderID"].ToString()), "");
                            curDishNum = curDishNum + decimal.Parse(dish["DishNum"].ToString()) + decimal.Parse(dish["DishZengSongNum"].ToString());
                        }
                        else
                        {
                            GenerateSingleZhiZuoDishBiaoQianText(biaoQianDanText, orderZhuoTai, dish, GetMemberMark(dish["OrderID"].ToString()));
                        }
                    }
                    else
                    {
                        GenerateSingleZhiZuoDishBiaoQianText(biaoQianDanText, orderZhuoTai, dish, GetMemberMark(dish["OrderID"].ToString()));
                    }

                }
                else
                {
                    // Children are matched by OrderZhuoTaiDishID equal to the package line's UID,
                    // and the same scan is repeated from the counting loop above.
                    List<Dictionary<string, object>> orderPackage = new List<Dictionary<string, object>>();
                    foreach (Dictionary<string, object> dishDes in orderPackageDishList)
                    {
                        if ((dishDes["OrderZhuoTaiDishID"]).ToString().Equals(dish["UID"].ToString()))
                        {
                            orderPackage.Add(dishDes);
                        }
                    }
                    foreach (Dictionary<string, object> desc in orderPackage)
                    {
                        // Each child is cloned, so scaling its quantities below does not change
                        // orderPackageDishList.
                        Dictionary<string, object> packageDish = CommonTool.CloneObject(desc) as Dictionary<string, object>;
                        // A DishNum of zero is treated as 1 so the per-unit price below does not
                        // divide by zero.
                        decimal childDishNum = System.Convert.ToDecimal(packageDish["DishNum"].ToString()) == 0 ? 1 : System.Convert.ToDecimal(packageDish["DishNum"].ToString());
                        // The unit price is worked out from the child's own quantity before
                        // scaling. For example, DishPaidMoney 12 with DishNum 3 gives 4, and
                        // showDishYuanPrice switches the source to DishTotalMoney.
                        string tcSkuPrice = param.showDishYuanPrice ? Formatter.DecimalFormatter(decimal.Parse(packageDish["DishTotalMoney"].ToString()) / (childDishNum)) : Formatter.DecimalFormatter(decimal.Parse(packageDish["DishPaidMoney"].ToString()) / (childDishNum));

                        // Quantities are multiplied by the package's total quantity (DishNum plus
                        // DishZengSongNum), so a child of 1 in a package ordered 3 times yields 3
                        // labels in mode "1". Weight-unit children keep their own amount.
                        if (!CommonTool.IsWeightUnit(desc["UnitName"].ToString()))
                        {
                            packageDish["DishNum"] = decimal.Parse(desc["DishNum"].ToString()) * (decimal.Parse(dish["DishNum"].ToString()) + decimal.Parse(dish["DishZengSongNum"].ToString()));
                            packageDish["DishZengSongNum"] = decimal.Parse(desc["DishZengSongNum"].ToString()) * (decimal.Parse(dish["DishNum"].ToString()) + decimal.Parse(dish["DishZengSongNum"].ToString()));
                        }

                        if (biaoQianMode == "1")
                        {
                            if (!CommonTool.IsWeightUnit(desc["UnitName"].ToString()))
                            {
                                GenerateSingleZhiZuoDishBiaoQianTextOneByOne(biaoQianDanText, orderZhuoTai, packageDish, true, sumDishNum, curDishNum + 1, GetMemberMark(dish["OrderID"].ToString()), tcSkuPrice);
                                curDishNum = curDishNum + decimal.Parse(packageDish["DishNum"].ToString()) + decimal.Parse(packageDish["DishZengSongNum"].ToString());
                            }
                            else
                            {
                                // A weight-unit child gets one whole-amount label per package
                                // unit. The loop bound is a decimal, so a package quantity of 1.5
                                // prints 2 labels (i = 0 and 1).
                                for (int i = 0; i < decimal.Parse(dish["DishNum"].ToString()) + decimal.Parse(dish["DishZengSongNum"].ToString()); i++)
                                {
                                    GenerateSingleZhiZuoDishBiaoQianText(biaoQianDanText, orderZhuoTai, packageDish, GetMemberMark(dish["OrderID"].ToString()));
                                }
                            }
                        }
                        else
                        {
                            GenerateSingleZhiZuoDishBiaoQianText(biaoQianDanText, orderZhuoTai, packageDish, GetMemberMark(dish["OrderID"].ToString()));
                        }
                    }

                }
            }
            //打印备注
            if (showRemark)
            {

                // The remark label uses the first sorted dish's OrderID. It is only printed when
                // at least one dish exists and showRemark is on.
                if (orderDishDescList.Count > 0)
                {
                    PrintBiaoQianOrderDesc(biaoQianDanText, orderZhuoTai["ZhuoTaiName"].ToString(), orderDishDescList[0]["OrderID"].ToString(),papertype);
                }
                
            }
            return biaoQianDanText.ToString();
        }


        /// <summary>
        /// Writes one label per whole unit, where labelCount is the floor of DishNum plus
        /// DishZengSongNum, so 2.5 gives 2 labels and 0.5 gives none. The division inside the loop
        /// therefore never runs with labelCount 0. Each label has a bold name line at y 20, then
        /// one of two bodies chosen by whether both flavors/methods and Memo6 are present.
        /// </summary>
        protected void GenerateSingleZhiZuoDishBiaoQianTextOneByOne(StringBuilder zhiZuoDanText, Dictionary<string, object> orderZhuoTai, Dictionary<string, object> orderZhuoTaiDish, bool isPackage, decimal sumDishNum, decimal curDishNum, string memberMark, string dishTCPrice)
        {
            string weiWeiNames = (orderZhuoTaiDish["KouWeiNames"]?.ToString() + " " + orderZhuoTaiDish["ZuoFaNames"]?.ToString()).Trim();
            string memo = string.Empty;
            if (orderZhuoTaiDish.ContainsKey("Memo6") && !object.Equals(orderZhuoTaiDish["Memo6"], null) && !string.IsNullOrEmpty(orderZhuoTaiDish["Memo6"].ToString().Trim()))
            {
                memo = orderZhuoTaiDish["Memo6"].ToString().Trim();
            }
            // The same labelCount divides the line's money, so every label shows the per-unit
            // price. For example, DishPaidMoney 30 over 3 labels shows 10 each.
            int labelCount = (int)Math.Floor(decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()) + decimal.Parse(orderZhuoTaiDish["DishZengSongNum"].ToString()));
            bool showDishSum = param.showDishSum;
            for (int i = 0; i < labelCount; i++)
            {
                string dishName = memberMark;
                if (!isPackage)
                {
                    dishName = dishName + orderZhuoTaiDish["DishName"].ToString().Trim();
                }
                else
                {
                    // Package children get a "(套)" prefix before the name.
                    dishName = dishName + "(套)" + orderZhuoTaiDish["DishName"].ToString().Trim();
                }
                zhiZuoDanText.Append(GetPrintLine(dishName, 10, 20, 32, true));


                string tcSkuPrice = param.showDishYuanPrice ? Formatter.DecimalFormatter(decimal.Parse(orderZhuoTaiDish["DishTotalMoney"].ToString()) / (labelCount)) : Formatter.DecimalFormatter(decimal.Parse(orderZhuoTaiDish["DishPaidMoney"].ToString()) / (labelCount));
                string tcPrice = "";
                if (!isPackage)
                {
                    tcPrice = param.showPrintPrice ? "(" + tcSkuPrice + "元)" : "";
                }
                else {
                    // Package children always show the dishTCPrice from Generate, whether or not
                    // showPrintPrice is set.
                    tcPrice = param.showPrintPrice ? "(" + dishTCPrice + "元)" : "(" + dishTCPrice + "元)";
                }

                string tableName = "";
                // When two or more footer options are on, PrintBiaoQianWeiHang prints a pair of
                // those items and no table line. The table name is then placed in front of the
                // count line here instead, and an empty name is shown as "补".
                if ((param.showWelcome && param.showIntroductionOfDishes)
                    || (param.showWelcome && param.showPrintTime)
                    || (param.showIntroductionOfDishes && param.showPrintTime)
                    || (param.showWelcome && param.showWelcome1)
                    || (param.showIntroductionOfDishes && param.showWelcome1)
                    || (param.showPrintTime && param.showWelcome1))
                {
                    tableName = "【" + (string.IsNullOrEmpty(orderZhuoTai["ZhuoTaiName"].ToString()) ? "补" : orderZhuoTai["ZhuoTaiName"]) + "】";
                }

                // With both flavor text and Memo6 present, they go on separate lines at y 60 and
                // 95, and the count line moves to y 130. The footer uses flag 1, whose lines sit
                // lower.
                if (!string.IsNullOrEmpty(weiWeiNames) && !string.IsNullOrEmpty(memo))
                {
                    string kouWeiZuoFaLine = "";
                    if (!string.IsNullOrEmpty((orderZhuoTaiDish["KouWeiNames"]?.ToString() + " " + orderZhuoTaiDish["ZuoFaNames"]?.ToString()).Trim()))
                    {
                        kouWeiZuoFaLine += (orderZhuoTaiDish["KouWeiNames"]?.ToString() + " " + orderZhuoTaiDish["ZuoFaNames"]?.ToString()).Trim();
                    }

                    if (kouWeiZuoFaLine != "")
                    {
                        zhiZuoDanText.Append(GetPrintLine(kouWeiZuoFaLine, 10, 60, 25, false));
                    }
                    else
                    {
                        zhiZuoDanText.Append(GetPrintLine(" ", 10, 60, 25, false));
                    }

                    if (!string.IsNullOrEmpty(memo))
                    {
                        zhiZuoDanText.Append(GetPrintLine(memo, 10, 95, 25, false));
                    }
                    else
                    {
                        zhiZuoDanText.Append(GetPrintLine(" ", 10, 95, 25, false));
                    }
                    if (!showDishSum)
                    {
                        // Per-dish numbering runs "i+1/labelCount". With showDishSum on, the
                        // order-wide form is used: i plus the passed start index, over the floored
                        // total. For example, a start of 3 gives 3/7, 4/7 and so on.
                        zhiZuoDanText.Append(GetPrintLine(tableName + (i + 1) + "/" + labelCount + " (" + orderZhuoTaiDish["UnitName"]?.ToString() + ")" + tcPrice, 10, 130, 30, false));
                    }
                    else
                    {
                        zhiZuoDanText.Append(GetPrintLine(tableName + (i + ((int)Math.Floor(curDishNum))) + "/" + (int)Math.Floor(sumDishNum) + " (" + orderZhuoTaiDish["UnitName"]?.ToString() + ")" + tcPrice, 10, 130, 30, false));
                    }
                    zhiZuoDanText.Append(PrintBiaoQianWeiHang(orderZhuoTai, orderZhuoTaiDish, 1));
                }
                else
                {
                    // Otherwise flavors, methods and memo share one line at y 60. The count line
                    // is at y 100, and footer flag 2 places the footer lines higher.
                    string weiWei = "";
                    if (!string.IsNullOrEmpty((orderZhuoTaiDish["KouWeiNames"]?.ToString() + " " + orderZhuoTaiDish["ZuoFaNames"]?.ToString() + " " + memo).Trim()))
                    {
                        weiWei += (orderZhuoTaiDish["KouWeiNames"]?.ToString() + " " + orderZhuoTaiDish["ZuoFaNames"]?.ToString() + " " + memo).Trim();
                    }

                    if (weiWei != "")
                    {
                        zhiZuoDanText.Append(GetPrintLine(weiWei, 10, 60, 25, false));
                    }
                    else
                    {
                        zhiZuoDanText.Append(GetPrintLine(" ", 10, 60, 25, false));
                    }

                    if (!showDishSum)
                    {
                        zhiZuoDanText.Append(GetPrintLine(tableName + (i + 1) + "/" + labelCount + " (" + orderZhuoTaiDish["UnitName"]?.ToString() + ")" + tcPrice, 10, 100, 30, false));
                    }
                    else
                    {
                        zhiZuoDanText.Append(GetPrintLine(tableName + (i + ((int)Math.Floor(curDishNum))) + "/" + (int)Math.Floor(sumDishNum) + " (" + orderZhuoTaiDish["UnitName"]?.ToString() + ")" + tcPrice, 10, 100, 30, false));
                    }
                    zhiZuoDanText.Append(PrintBiaoQianWeiHang(orderZhuoTai, orderZhuoTaiDish, 2));
                }
                zhiZuoDanText.Append("[label]\r\n");
            }
        }

        /// <summary>
        /// Writes exactly one label for the whole dish line, showing the total quantity through
        /// GetUnitFormatter followed by the unit name. Unlike the one-by-one writer, its price is
        /// the line's full total, not a per-unit price.
        /// </summary>
        protected void GenerateSingleZhiZuoDishBiaoQianText(StringBuilder zhiZuoDanText, Dictionary<string, object> orderZhuoTai, Dictionary<string, object> orderZhuoTaiDish, string memberMark)
        {
            string weiWeiNames = (orderZhuoTaiDish["KouWeiNames"]?.ToString() + " " + orderZhuoTaiDish["ZuoFaNames"]?.ToString()).Trim();
            string memo = string.Empty;
            if (orderZhuoTaiDish.ContainsKey("Memo6") && !object.Equals(orderZhuoTaiDish["Memo6"], null) && !string.IsNullOrEmpty(orderZhuoTaiDish["Memo6"].ToString().Trim()))
            {
                memo = orderZhuoTaiDish["Memo6"].ToString().Trim();
            }
            string dishName = memberMark;
            // The "(套)" prefix is chosen when Memo2 is null or trims to "套". Any other Memo2 value
            // prints the plain name.
            if (!object.Equals(orderZhuoTaiDish["Memo2"], null) && !orderZhuoTaiDish["Memo2"].ToString().Trim().Equals("套"))
            {
                dishName = dishName + orderZhuoTaiDish["DishName"].ToString().Trim();
            }
            else
            {
                dishName = dishName + "(套)" + orderZhuoTaiDish["DishName"].ToString().Trim();
            }
            zhiZuoDanText.Append(GetPrintLine(dishName, 10, 20, 32, true));
            string tableName = "";
            if ((param.showWelcome && param.showIntroductionOfDishes)
               || (param.showWelcome && param.showPrintTime)
               || (param.showIntroductionOfDishes && param.showPrintTime)
               || (param.showWelcome && param.showWelcome1)
               || (param.showIntroductionOfDishes && param.showWelcome1)
               || (param.showPrintTime && param.showWelcome1))
            {
                tableName = "【" + (string.IsNullOrEmpty(orderZhuoTai["ZhuoTaiName"].ToString()) ? "补" : orderZhuoTai["ZhuoTaiName"]) + "】";
            }
            string tcSkuPrice = param.showDishYuanPrice ? Formatter.DecimalFormatter(decimal.Parse(orderZhuoTaiDish["DishTotalMoney"].ToString())) : Formatter.DecimalFormatter(decimal.Parse(orderZhuoTaiDish["DishPaidMoney"].ToString()));

            string tcPrice = param.showPrintPrice ? "(" + tcSkuPrice + "元)" : "";

            // Same two layouts as the one-by-one writer: separate flavor and memo lines with
            // footer flag 1, or one combined line with footer flag 2. Here the font is 30
            // throughout.
            if (!string.IsNullOrEmpty(weiWeiNames) && !string.IsNullOrEmpty(memo))
            {
                string kouWeiZuoFaLine = "";
                if (!string.IsNullOrEmpty((orderZhuoTaiDish["KouWeiNames"]?.ToString() + " " + orderZhuoTaiDish["ZuoFaNames"]?.ToString()).Trim()))
                {
                    kouWeiZuoFaLine += (orderZhuoTaiDish["KouWeiNames"]?.ToString() + " " + orderZhuoTaiDish["ZuoFaNames"]?.ToString()).Trim();
                }
                if (kouWeiZuoFaLine != "")
                {
                    zhiZuoDanText.Append(GetPrintLine(kouWeiZuoFaLine, 10, 60, 30, false));
                }
                else
                {
                    zhiZuoDanText.Append(GetPrintLine(" ", 10, 60, 30, false));
                }

                if (string.IsNullOrEmpty(memo.Trim()))
                {
                    zhiZuoDanText.Append(GetPrintLine(" ", 10, 95, 30, false));
                }
                else
                {
                    zhiZuoDanText.Append(GetPrintLine(memo, 10, 95, 30, false));
                }

                zhiZuoDanText.Append(GetPrintLine(tableName + GetUnitFormatter(decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()) + decimal.Parse(orderZhuoTaiDish["DishZengSongNum"].ToString()), orderZhuoTaiDish["UnitName"].ToString()) + orderZhuoTaiDish["UnitName"]?.ToString() + tcPrice, 10, 130, 30, false));
                zhiZuoDanText.Append(PrintBiaoQianWeiHang(orderZhuoTai, orderZhuoTaiDish, 1));

            }
            else
            {

                string weiWei = "";
                if (!string.IsNullOrEmpty((orderZhuoTaiDish["KouWeiNames"]?.ToString() + " " + orderZhuoTaiDish["ZuoFaNames"]?.ToString() + " " + memo).Trim()))
                {
                    weiWei += (orderZhuoTaiDish["KouWeiNames"]?.ToString() + " " + orderZhuoTaiDish["ZuoFaNames"]?.ToString() + " " + memo).Trim();
                }
                if (weiWei != "")
                {
                    zhiZuoDanText.Append(GetPrintLine(weiWei, 10, 60, 30, false));
                }
                else
                {
                    zhiZuoDanText.Append(GetPrintLine(" ", 10, 60, 30, false));
                }

                zhiZuoDanText.Append(GetPrintLine(tableName + GetUnitFormatter(decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()) + decimal.Parse(orderZhuoTaiDish["DishZengSongNum"].ToString()), orderZhuoTaiDish["UnitName"].ToString()) + orderZhuoTaiDish["UnitName"]?.ToString() + tcPrice, 10, 100, 30, false));
                zhiZuoDanText.Append(PrintBiaoQianWeiHang(orderZhuoTai, orderZhuoTaiDish, 2));
            }
            zhiZuoDanText.Append("[label]\r\n");
        }

        /// <summary>
        /// Builds the two footer lines of one label. flag 2 moves them up to y 140/180 from
        /// 166/200, to follow the shorter body layout. Branches are tried in order, so when three
        /// or more options are on, only the first matching pair is printed.
        /// </summary>
        public StringBuilder PrintBiaoQianWeiHang(Dictionary<string, object> orderZhuoTai, Dictionary<string, object> orderZhuoTaiDish, int flag)
        {
            int firstLineY = 166;
            int secondLineY = 200;
            if (flag == 2)
            {
                firstLineY = 140;
                secondLineY = 180;
            }
            StringBuilder zhiZuoDanText = new StringBuilder();

            string dishIntroduce = string.Empty;
            if (orderZhuoTaiDish.ContainsKey("Memo") && !object.Equals(orderZhuoTaiDish["Memo"], null) && !string.IsNullOrEmpty(orderZhuoTaiDish["Memo"].ToString().Trim()))
            {
                dishIntroduce = orderZhuoTaiDish["Memo"].ToString().Trim();
            }
            // Each greeting runs through GetWelCome, so every footer issues two SysStoreInfo
            // queries, even when neither greeting is printed.
            string welCome = GetWelCome(Settings.GetSystemConfig("BiaoQianGreeting", "").Trim(), dishIntroduce);

            string welCome1 = GetWelCome(Settings.GetSystemConfig("BiaoQianGreeting1", "").Trim(), dishIntroduce);

            if (param.showWelcome && param.showIntroductionOfDishes)
            {
                zhiZuoDanText.Append(GetPrintLine(dishIntroduce, 10, firstLineY, 25, false));
                zhiZuoDanText.Append(GetPrintLine(welCome, 10, secondLineY, 30, false));
            }
            else if (param.showWelcome && param.showPrintTime)
            {
                zhiZuoDanText.Append(GetPrintLine(welCome, 10, firstLineY, 25, false));
                zhiZuoDanText.Append(GetPrintLine("打印时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm"), 10, secondLineY, 30, false));
            }
            else if (param.showIntroductionOfDishes && param.showPrintTime)
            {
                zhiZuoDanText.Append(GetPrintLine(dishIntroduce, 10, firstLineY, 25, false));
                zhiZuoDanText.Append(GetPrintLine("打印时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm"), 10, secondLineY, 30, false));
            }
            else if (param.showWelcome && param.showWelcome1)
            {
                zhiZuoDanText.Append(GetPrintLine(welCome, 10, firstLineY, 25, false));
                zhiZuoDanText.Append(GetPrintLine(welCome1, 10, secondLineY, 25, false));
            }
            else if (param.showIntroductionOfDishes && param.showWelcome1)
            {
                zhiZuoDanText.Append(GetPrintLine(dishIntroduce, 10, firstLineY, 25, false));
                zhiZuoDanText.Append(GetPrintLine(welCome1, 10, secondLineY, 30, false));
            }
            else if (param.showPrintTime && param.showWelcome1)
            {
                zhiZuoDanText.Append(GetPrintLine(welCome1, 10, firstLineY, 25, false));
                zhiZuoDanText.Append(GetPrintLine("打印时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm"), 10, secondLineY, 30, false));
            }
            else if (!param.showWelcome && !param.showIntroductionOfDishes && !param.showPrintTime && !param.showWelcome1)
            {
                zhiZuoDanText.Append(GetPrintLine("台卡：" + orderZhuoTai["ZhuoTaiName"]?.ToString(), 10, firstLineY, 30, false));
            }
            else if (param.showWelcome)
            {
                zhiZuoDanText.Append(GetPrintLine(welCome, 10, firstLineY, 25, false));
                zhiZuoDanText.Append(GetPrintLine("台卡：" + orderZhuoTai["ZhuoTaiName"]?.ToString(), 10, secondLineY, 30, false));
            }
            else if (param.showIntroductionOfDishes)
            {
                zhiZuoDanText.Append(GetPrintLine(dishIntroduce, 10, firstLineY, 25, false));
                zhiZuoDanText.Append(GetPrintLine("台卡：" + orderZhuoTai["ZhuoTaiName"]?.ToString(), 10, secondLineY, 30, false));
            }
            else if (param.showPrintTime)
            {
                zhiZuoDanText.Append(GetPrintLine("台卡：" + orderZhuoTai["ZhuoTaiName"]?.ToString(), 10, firstLineY, 30, false));
                zhiZuoDanText.Append(GetPrintLine("打印：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm"), 10, secondLineY, 30, false));

            }
            else if (param.showWelcome1)
            {
                zhiZuoDanText.Append(GetPrintLine(welCome1, 10, firstLineY, 25, false));
                zhiZuoDanText.Append(GetPrintLine("台卡：" + orderZhuoTai["ZhuoTaiName"]?.ToString(), 10, secondLineY, 30, false));
            }
            return zhiZuoDanText;
        }

        /// <summary>
        /// Label options, with field defaults that apply when the JSON leaves a field out or when
        /// initParam runs. selPrintBiaoQianMode "1" means one label per unit. selPrintBiaoQianMoBan
        /// "0" means use the built-in layout here.
        /// </summary>
        protected class Param
        {
            public bool showIsMergeSame = true;
            public bool showDishSum = false;
            public bool showMemberMark = false;
            public bool showPrintPrice = true;
            public bool showDishYuanPrice = false;
            public bool showWelcome = true;
            public bool showWelcome1 = false;
            public bool showIntroductionOfDishes = false;
            public bool showPrintTime = true;
            public string selPrintBiaoQianMode = "1";
            public string selPrintBiaoQianMoBan = "0";

            public bool showRemark = false;
        }
        /// <summary>
        /// Orders dishes by the string form of AddTime. The result is chronological only when those
        /// strings sort in time order, and the comparison is the culture-aware string.CompareTo.
        /// </summary>
        public class SortOrderDishComparer : IComparer<Dictionary<string, object>>
        {
            public int Compare(Dictionary<string, object> obj1, Dictionary<string, object> obj2)
            {
                return (obj1["AddTime"].ToString()).CompareTo(obj2["AddTime"].ToString());
            }
        }


    }

}
