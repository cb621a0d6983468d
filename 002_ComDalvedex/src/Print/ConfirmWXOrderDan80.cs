/*
 * Builds the printable text of an 80 mm "待确认账单" receipt for one order, with the same sections,
 * order of lines and dish rules as the 58 mm version but wider columns. Top-level dishes are
 * printed with a decorated name, quantity and optional amount, followed by their Memo6 extras and,
 * for packages, their child rows. In price mode the columns are 26/8/8, 42 in total; without
 * prices they are 34/8. Package child lines always use 26/8, whatever the price mode. The total of
 * top-level amounts closes the receipt only when prices are shown.
 */
using Com.Dalvedex.Common;
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Newtonsoft.Json;

namespace Com.Dalvedex.Print
{
    /// <summary>
    /// 微信确认账单小票
    /// </summary>
    public class ConfirmWXOrderDan80 : ConfirmWXOrderDan
    {
        public ConfirmWXOrderDan80() : base()
        {
            this.paperType = E_PAPER_TYPE.八十毫米;
        }

        public ConfirmWXOrderDan80(IDbCommand cmd) : base(cmd)
        {
            this.paperType = E_PAPER_TYPE.八十毫米;
        }

        public override string Generate(string uid)
        {
            // The sections are fetched by key and cast with as. A wrong-typed section becomes
            // null, but a missing key throws from the dictionary indexer.
            Dictionary<string, object> dtDetail = this.getDetail(uid);
            Dictionary<string, object> dtOrder = dtDetail["OrderInfo"] as Dictionary<string, object>;
            Dictionary<string, object> dtZhuoTai = dtDetail["OrderZhuoTai"] as Dictionary<string, object>;
            List<Dictionary<string, object>> dtZhuoTaiDish = dtDetail["OrderZhuoTaiDish"] as List<Dictionary<string, object>>;
            List<Dictionary<string, object>> dtPackageDish = dtDetail["OrderPackageDishDetail"] as List<Dictionary<string, object>>;
            //主台信息不存在  不打印
            if (Equals(dtOrder, null) || Equals(dtZhuoTai, null))
            {
                // An empty result means no receipt is printed; it happens when the order or table
                // section is null.
                return "";
            }
            StringBuilder finalOrderBuilder = new StringBuilder();
            // The store name and title appear only when the trimmed store name is non-empty.
            string storeName = UserManager.StoreName.Trim();
            if (!string.IsNullOrEmpty(storeName))
            {
                finalOrderBuilder.Append(DanJu.GetPrintLine(storeName, 1, 3));
                finalOrderBuilder.Append(DanJu.GetPrintLine("待确认账单", 1, 3));
            }

            finalOrderBuilder.Append(PrintBlank());

            finalOrderBuilder.Append(DanJu.GetPrintLine(dtZhuoTai["ZhuoTaiName"].ToString(), 1, 3));

            finalOrderBuilder.Append(PrintBlank());

            finalOrderBuilder.Append(DanJu.GetPrintLine("账单号:" + dtOrder["OrderCode"].ToString(), 0, 0));
            finalOrderBuilder.Append(DanJu.GetPrintLine("人数:" + dtOrder["TotalPeopleNum"].ToString(), 0, 0));

            // Replacing "T" with a space turns an ISO-style timestamp into date and time separated
            // by a space.
            finalOrderBuilder.Append(DanJu.GetPrintLine("下单时间:" + dtZhuoTai["AddTime"].ToString().Replace("T", " "), 0, 0));
            finalOrderBuilder.Append(DanJu.GetPrintLine("打印时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 0, 0));
            finalOrderBuilder.Append(PrintSeparatedLine());
            if (param.IsShowPrice)
            {
                // This header is printed only when prices are shown, and is spaced for the 26/8/8
                // columns.
                finalOrderBuilder.Append(DanJu.GetPrintLine("品名                          数量    金额", 0, 0));
                finalOrderBuilder.Append(PrintSeparatedLine());
            }

            // Summed over top-level dishes only, even when prices are hidden.
            decimal totalMoney = 0M;
            for (int dishIndex = 0; dishIndex < dtZhuoTaiDish.Count; dishIndex++)
            {
                // Rows with a non-blank ParentID are skipped entirely, producing no line and
                // adding no money.
                Dictionary<string, object> orderZhuoTaiDish = dtZhuoTaiDish[dishIndex];
                //只处理父菜品
                if (!orderZhuoTaiDish.ContainsKey("ParentID") || Equals(orderZhuoTaiDish["ParentID"], null) || string.IsNullOrEmpty(orderZhuoTaiDish["ParentID"].ToString().Trim()))
                {
                    // A non-numeric DishTotalMoney makes decimal.Parse throw and aborts the
                    // receipt.
                    totalMoney = totalMoney + decimal.Parse(orderZhuoTaiDish["DishTotalMoney"].ToString());
                    string dishName = "";
                    // The prefixes build up as "(套)", then "(特)" in front, then "↓" in front when
                    // DishZheKouMoney is positive. For example, package A that is special-priced
                    // and discounted reads "↓(特)(套)A", with ZuoFaNames and KouWeiNames appended
                    // after commas.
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
                        // A name up to 26 wide, as measured by GetStrLength, shares a line with
                        // the 8-wide quantity and 8-wide amount columns. A longer name prints
                        // alone, and its figures go on the next line under a blank name column.
                        if (GetStrLength(dishName, 1) <= 26)
                        {
                            string tempLine = FixStringLength(dishName, 26, 0) + FixLeftStringLength(this.GetUnitFormatter(decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()), orderZhuoTaiDish["UnitName"].ToString()) + orderZhuoTaiDish["UnitName"].ToString(), 8, 0) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(orderZhuoTaiDish["DishTotalMoney"].ToString())), 8, 0);
                            finalOrderBuilder.Append(DanJu.GetPrintLine(tempLine, 0, 0));
                        }
                        else
                        {
                            finalOrderBuilder.Append(DanJu.GetPrintLine(dishName, 0, 0));
                            string tempLine = FixStringLength(" ", 26, 0) + FixLeftStringLength(GetUnitFormatter(decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()),
                               orderZhuoTaiDish["UnitName"].ToString()) + orderZhuoTaiDish["UnitName"].ToString(), 8, 0) + FixLeftStringLength(Formatter.DecimalFormatter(decimal.Parse(orderZhuoTaiDish["DishTotalMoney"].ToString())), 8, 0);
                            finalOrderBuilder.Append(DanJu.GetPrintLine(tempLine, 0, 0));
                        }
                    }
                    else
                    {
                        //实付不为0但是小票定义不小票时候不显示金额
                        if (GetStrLength(dishName, 1) <= 34)
                        {
                            string tempLine = FixStringLength(dishName, 34, 0) + FixLeftStringLength(this.GetUnitFormatter(decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()),
                            orderZhuoTaiDish["UnitName"].ToString()) + orderZhuoTaiDish["UnitName"].ToString(), 8, 0);
                            finalOrderBuilder.Append(DanJu.GetPrintLine(tempLine, 0, 0));
                        }
                        else
                        {
                            finalOrderBuilder.Append(DanJu.GetPrintLine(dishName, 0, 0));
                            string tempLine = FixStringLength(" ", 34, 0) + FixLeftStringLength(GetUnitFormatter(decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()),
                            orderZhuoTaiDish["UnitName"].ToString()) + orderZhuoTaiDish["UnitName"].ToString(), 8, 0);
                            finalOrderBuilder.Append(DanJu.GetPrintLine(tempLine, 0, 0));
                        }


                    }
                    string tastes = "";
                    // Each non-empty comma-separated piece of Memo6 becomes a "(配)" line; empty
                    // pieces are dropped.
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
                        //套餐 根据明细中OrderZhuoTaiDishID来进行判断
                        //找到存在的子菜品
                        List<Dictionary<string, object>> zhuCaiPinDd = dtPackageDish.Where(p => p["OrderZhuoTaiDishID"].ToString().Trim().Equals(orderZhuoTaiDish["UID"].ToString().Trim())).ToList();
                        for (int j = 0; j < zhuCaiPinDd.Count; j++)
                        {
                            Dictionary<string, object> drow = zhuCaiPinDd[j];
                            // Child lines use a 26-wide name and an 8-wide quantity in both price
                            // modes. A child name longer than 26 goes on its own line, followed by
                            // a quantity line whose name column holds only "*".
                            if (GetStrLength("*" + drow["DishName"].ToString().Trim()) <= 26)
                            {
                                finalOrderBuilder.Append(DanJu.GetPrintLine(FixStringLength("*" + drow["DishName"].ToString().Trim(), 26) + FixLeftStringLength(this.GetUnitFormatter(decimal.Parse(drow["DishNum"].ToString().Trim()), drow["UnitName"].ToString())
                                    + drow["UnitName"], 8), 0, 0));
                            }
                            else
                            {
                                finalOrderBuilder.Append(DanJu.GetPrintLine("*" + drow["DishName"].ToString().Trim(), 0, 0));
                                finalOrderBuilder.Append(DanJu.GetPrintLine(FixStringLength("*", 26) + FixLeftStringLength(GetUnitFormatter(decimal.Parse(drow["DishNum"].ToString().Trim()), drow["UnitName"].ToString())
                                  + drow["UnitName"], 8), 0, 0));

                            }
                        }
                    }

                }
            }
            // The closing sequence is separator, total (price mode only, unformatted ToString),
            // two blank lines, then the cut.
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
