/*
 * Builds the printable text of a 58 mm "待确认账单" receipt for the order identified by uid, working
 * from the sections returned by getDetail. Generate prints a header with the store, table, order
 * code, head count and times. It then prints one block per top-level dish: a decorated name with
 * quantity and, optionally, amount; its Memo6 extras as "(配)" lines; and, for packages, the
 * matching rows from OrderPackageDishDetail. Column widths depend on param.IsShowPrice. The
 * running total of top-level dish amounts is printed at the end only when prices are shown.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using Com.Dalvedex.Common;
using System.Linq;
using Newtonsoft.Json;

namespace Com.Dalvedex.Print
{
    /// <summary>
    /// 微信确认账单小票
    /// </summary>
    public class ConfirmWXOrderDan58 : ConfirmWXOrderDan
    {
        public ConfirmWXOrderDan58() : base()
        {
            this.paperType = E_PAPER_TYPE.五十八毫米;
        }

        public ConfirmWXOrderDan58(IDbCommand cmd) : base(cmd)
        {
            this.paperType = E_PAPER_TYPE.五十八毫米;
        }

        public override string Generate(string uid)
        {
            // Each section is read with an as cast, so a section of another type becomes null. A
            // key absent from dtDetail would instead make the indexer throw before any check runs.
            Dictionary<string, object> dtDetail = this.getDetail(uid);
            Dictionary<string, object> dtOrder = dtDetail["OrderInfo"] as Dictionary<string, object>;
            Dictionary<string, object> dtZhuoTai = dtDetail["OrderZhuoTai"] as Dictionary<string, object>;
            List<Dictionary<string, object>> dtZhuoTaiDish = dtDetail["OrderZhuoTaiDish"] as List<Dictionary<string, object>>;
            List<Dictionary<string, object>> dtPackageDish = dtDetail["OrderPackageDishDetail"] as List<Dictionary<string, object>>;
            //主台信息不存在  不打印
            if (Equals(dtOrder, null) || Equals(dtZhuoTai, null))
            {
                // When the order or the table section is null, the result is an empty string
                // instead of a receipt. Only these two sections decide this.
                return "";
            }
            StringBuilder finalOrderBuilder = new StringBuilder();
            // The store name and the title line are printed only when the trimmed store name is
            // non-empty. The blank line after them is printed either way.
            string storeName = UserManager.StoreName.Trim();
            if (!string.IsNullOrEmpty(storeName))
            {
                finalOrderBuilder.Append(GetPrintLine(storeName, 1, 3));
                finalOrderBuilder.Append(GetPrintLine("待确认账单", 1, 3));
            }
            finalOrderBuilder.Append(PrintBlank());

            finalOrderBuilder.Append(DanJu.GetPrintLine(dtZhuoTai["ZhuoTaiName"].ToString(), 1, 3));

            finalOrderBuilder.Append(PrintBlank());

            finalOrderBuilder.Append(DanJu.GetPrintLine("账单号:" + dtOrder["OrderCode"].ToString(), 0, 0));
            finalOrderBuilder.Append(DanJu.GetPrintLine("人数:" + dtOrder["TotalPeopleNum"].ToString(), 0, 0));

            // Any "T" in the text of AddTime is replaced by a space, so an ISO-style timestamp
            // prints with a space between date and time. The print time is the current local
            // clock.
            finalOrderBuilder.Append(DanJu.GetPrintLine("下单时间:" + dtZhuoTai["AddTime"].ToString().Replace("T", " "), 0, 0));
            finalOrderBuilder.Append(DanJu.GetPrintLine("打印时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 0, 0));
            finalOrderBuilder.Append(PrintSeparatedLine());
            // The column header and its separator appear only in price mode. The header text is
            // spaced to sit over the 18/7/7 columns used for each dish below.
            if (param.IsShowPrice)
            {
                finalOrderBuilder.Append(DanJu.GetPrintLine("品名                 数量   金额", 0, 0));
                finalOrderBuilder.Append(PrintSeparatedLine());
            }

            // Only top-level dishes add their DishTotalMoney to this sum. It is accumulated even
            // when prices are hidden, though it is printed only in price mode.
            decimal totalMoney = 0M;
            for (int dishIndex = 0; dishIndex < dtZhuoTaiDish.Count; dishIndex++)
            {
                // A row counts as top-level when it has no ParentID key, a null ParentID, or a
                // ParentID that is blank after trimming. Any other row produces no output and adds
                // nothing to the total.
                Dictionary<string, object> orderZhuoTaiDish = dtZhuoTaiDish[dishIndex];
                //只处理父菜品
                if (!orderZhuoTaiDish.ContainsKey("ParentID") || Equals(orderZhuoTaiDish["ParentID"], null) || string.IsNullOrEmpty(orderZhuoTaiDish["ParentID"].ToString().Trim()))
                {
                    // A non-numeric DishTotalMoney makes decimal.Parse throw, which aborts the
                    // whole receipt rather than skipping the dish.
                    totalMoney = totalMoney + decimal.Parse(orderZhuoTaiDish["DishTotalMoney"].ToString());
                    string dishName = "";
                    // Name prefixes stack in this order: "(套)" for packages, then "(特)" in front
                    // for special-price dishes, then "↓" in front when DishZheKouMoney is above
                    // zero. For example, a discounted special package named A becomes "↓(特)(套)A".
                    // Non-blank ZuoFaNames and then KouWeiNames are appended after commas.
                    if (CommonTool.ConvertToBool(orderZhuoTaiDish["IsPackage"]))
                    {
                        dishName = "(套)" + orderZhuoTaiDish["DishName"].ToString().Trim();
                    }
                    else
                    {
                        dishName = orderZhuoTaiDish["DishName"].ToString().Trim();
                    }
                    //特价菜
                    if (CommonTool.ConvertToBool(orderZhuoTaiDish["IsTeJia"]))
                    {
                        dishName = "(特)" + dishName;
                    }

                    if (decimal.Parse(orderZhuoTaiDish["DishZheKouMoney"].ToString()) > 0)
                    {
                        dishName = "↓" + dishName;
                    }
                    if (!Equals(orderZhuoTaiDish["ZuoFaNames"], null) && !string.IsNullOrEmpty(orderZhuoTaiDish["ZuoFaNames"].ToString().Trim()))
                    {
                        dishName = dishName + "," + orderZhuoTaiDish["ZuoFaNames"].ToString().Trim();
                    }
                    if (!Equals(orderZhuoTaiDish["KouWeiNames"], null) && !string.IsNullOrEmpty(orderZhuoTaiDish["KouWeiNames"].ToString().Trim()))
                    {
                        dishName = dishName + "," + orderZhuoTaiDish["KouWeiNames"].ToString().Trim();
                    }
                    if (param.IsShowPrice)
                    {
                        // In price mode a dish line has an 18-wide name column, a 7-wide
                        // quantity-and-unit column and a 7-wide amount column, 32 in total. A name
                        // whose GetStrLength exceeds 18 is printed alone, and the figures follow
                        // on a second line with a blank name column.
                        if (GetStrLength(dishName, 1) <= 18)
                        {
                            // The quantity text comes from GetUnitFormatter applied to DishNum and
                            // the unit name, followed by the unit name itself. The amount goes
                            // through Formatter.DecimalFormatter.
                            string tempLine = FixStringLength(dishName, 18, 0) + FixLeftStringLength(this.GetUnitFormatter(decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()),
                                orderZhuoTaiDish["UnitName"].ToString()) + orderZhuoTaiDish["UnitName"].ToString(), 7, 0) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(orderZhuoTaiDish["DishTotalMoney"].ToString())), 7, 0);
                            finalOrderBuilder.Append(DanJu.GetPrintLine(tempLine, 0, 0));
                        }
                        else
                        {
                            finalOrderBuilder.Append(DanJu.GetPrintLine(dishName, 0, 0));
                            string tempLine = FixStringLength(" ", 18, 0) + FixLeftStringLength(this.GetUnitFormatter(decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()),
                               orderZhuoTaiDish["UnitName"].ToString()) + orderZhuoTaiDish["UnitName"].ToString(), 7, 0) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(orderZhuoTaiDish["DishTotalMoney"].ToString())), 7, 0);
                            finalOrderBuilder.Append(DanJu.GetPrintLine(tempLine, 0, 0));
                        }
                    }
                    else
                    {
                        //实付不为0但是小票定义不小票时候不显示金额
                        if (GetStrLength(dishName, 1) <= 24)
                        {
                            // Without prices the name column widens to 24 and the quantity column
                            // stays 8, still 32 in total. The same overflow rule applies: a longer
                            // name gets its own line above the quantity.
                            string tempLine = FixStringLength(dishName, 24, 0) + FixLeftStringLength(this.GetUnitFormatter(decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()),
                            orderZhuoTaiDish["UnitName"].ToString()) + orderZhuoTaiDish["UnitName"].ToString(), 8, 0);
                            finalOrderBuilder.Append(DanJu.GetPrintLine(tempLine, 0, 0));
                        }
                        else
                        {
                            finalOrderBuilder.Append(DanJu.GetPrintLine(dishName, 0, 0));
                            string tempLine = FixStringLength(" ", 24, 0) + FixLeftStringLength(this.GetUnitFormatter(decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()),
                            orderZhuoTaiDish["UnitName"].ToString()) + orderZhuoTaiDish["UnitName"].ToString(), 8, 0);
                            finalOrderBuilder.Append(DanJu.GetPrintLine(tempLine, 0, 0));
                        }


                    }
                    string tastes = "";
                    // Memo6 holds comma-separated extras, and each non-empty piece becomes its own
                    // "(配)" line. For example, "a,,b" prints two lines, and a blank Memo6 prints
                    // none.
                    if (!Equals(orderZhuoTaiDish["Memo6"], null) && !string.IsNullOrEmpty(orderZhuoTaiDish["Memo6"].ToString().Trim()))
                    {
                        tastes = orderZhuoTaiDish["Memo6"].ToString().Trim();
                    }
                    if (!string.IsNullOrEmpty(tastes))
                    {
                        string[] tasteArr = tastes.Split(new char[]
                        {
                            ','
                        }, StringSplitOptions.RemoveEmptyEntries);
                        for (int tasteIndex = 0; tasteIndex < tasteArr.Length; tasteIndex++)
                        {
                            string taste = tasteArr[tasteIndex];
                            finalOrderBuilder.Append(DanJu.GetPrintLine("(配)" + taste, 0, 0));
                        }
                    }
                    if (Convert.ToBoolean(orderZhuoTaiDish["IsPackage"]))
                    {
                        // Package child lines have no amount column. They use name and quantity
                        // widths of 18 and 7 in price mode, or 20 and 8 otherwise.
                        int packageDishLen = 0;
                        int packageCountLen = 0;
                        if (param.IsShowPrice)
                        {
                            packageDishLen = 18;
                            packageCountLen = 7;
                        }
                        else
                        {
                            packageDishLen = 20;
                            packageCountLen = 8;
                        }
                        //套餐 根据明细中OrderZhuoTaiDishID来进行判断
                        //找到存在的子菜品
                        List<Dictionary<string, object>> zhuCaiPinDd = dtPackageDish.Where(p => p["OrderZhuoTaiDishID"].ToString().Trim().Equals(orderZhuoTaiDish["UID"].ToString().Trim())).ToList();
                        // The children are the package-detail rows whose trimmed
                        // OrderZhuoTaiDishID equals this dish's trimmed UID. Each prints as "*"
                        // plus its name; a longer name goes on its own line, followed by a
                        // quantity line that keeps only "*" in the name column.
                        for (int j = 0; j < zhuCaiPinDd.Count; j++)
                        {
                            Dictionary<string, object> drow = zhuCaiPinDd[j];
                            if (GetStrLength("*" + drow["DishName"].ToString().Trim()) <= packageDishLen)
                            {
                                finalOrderBuilder.Append(DanJu.GetPrintLine(FixStringLength("*" + drow["DishName"].ToString().Trim(), packageDishLen) + FixLeftStringLength(this.GetUnitFormatter(decimal.Parse(drow["DishNum"].ToString().Trim()), drow["UnitName"].ToString())
                                    + drow["UnitName"], packageCountLen), 0, 0));
                            }
                            else
                            {
                                finalOrderBuilder.Append(DanJu.GetPrintLine("*" + drow["DishName"].ToString().Trim(), 0, 0));
                                finalOrderBuilder.Append(DanJu.GetPrintLine(FixStringLength("*", packageDishLen) + FixLeftStringLength(GetUnitFormatter(decimal.Parse(drow["DishNum"].ToString().Trim()), drow["UnitName"].ToString())
                                  + drow["UnitName"], packageCountLen), 0, 0));

                            }
                        }
                    }

                }
            }
            // The dishes are followed by a separator, the total in price mode (using plain decimal
            // ToString, not DecimalFormatter), two blank lines and the cut command.
            finalOrderBuilder.Append(PrintSeparatedLine());
            if (param.IsShowPrice)
            {
                finalOrderBuilder.Append(DanJu.GetPrintLine("本次点菜合计:" + totalMoney.ToString(), 2, 1));
            }

            finalOrderBuilder.Append(PrintBlank());

            finalOrderBuilder.Append(PrintBlank());
            finalOrderBuilder.Append(PrintCutPage());

            return finalOrderBuilder.ToString();
        }


    }
}
