/*
 * Builds the print-layout strings for several notice slips: a general notice, a table-change
 * notice, a dish-transfer slip filtered per printer, a customer profile slip and a
 * dish-arrangement list. Every generator collects pieces from the DanJu base helpers
 * (GetPrintLine, PrintBlank, PrintSeparatedLine, PrintCutPage) in a StringBuilder, ending with
 * PrintCutPage, and returns the concatenated text. An empty string is the "nothing to print"
 * result: generateForYiCai returns it when no dish matches the printer, and the member and
 * arrangement generators return it after logging any exception. Instances come from the two static
 * GetTongZhiDan factories, and the constructor chosen decides whether the base class receives a
 * database command.
 */
using Com.Dalvedex.Common;
namespace Com.Dalvedex.Print
{
    using Com.Dalvedex.Common;
    using Com.Dalvedex.Data;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;

    public class TongZhiDan : DanJu
    {
        /// <summary>
        /// Chains to the base parameterless constructor, so no IDbCommand is handed to DanJu, and
        /// the paper type is not stored.
        /// </summary>
        public TongZhiDan(E_PAPER_TYPE type)
        {
        }

        /// <summary>
        /// Passes the command to the base class, where GetCommand later reads it for the
        /// meal-period lookup in Generate and GenerateHuanTai.
        /// </summary>
        public TongZhiDan(IDbCommand cmd, E_PAPER_TYPE type)
            : base(cmd)
        {
        }

        public static TongZhiDan GetTongZhiDan(IDbCommand cmd, E_PAPER_TYPE type)
        {
            return new TongZhiDan(cmd, type);
        }

        public static TongZhiDan GetTongZhiDan(E_PAPER_TYPE type)
        {
            return new TongZhiDan(type);
        }

        public string Generate(string title, string zhuoTaiName, string content)
        {
            // Uses UserManager.CurrentUserName as the operator printed on the time line.
            return Generate(title, zhuoTaiName, content, UserManager.CurrentUserName);
        }

        public string Generate(string title, string zhuoTaiName, string content, string operateName)
        {
            StringBuilder strPrint = new StringBuilder();

            strPrint.Append(GetPrintLine(title, E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍大小));
            // The table-name line is printed only when a non-empty name is given, so a notice with
            // no table goes straight from the title to the meal period.
            if (string.IsNullOrEmpty(zhuoTaiName) == false)
            {
                strPrint.Append(GetPrintLine(zhuoTaiName, E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍大小));
            }
            //餐别
            strPrint.Append(GetPrintLine("餐别：" + DataTool.GetCurrentCanBie(GetCommand())["CBName"].ToString().Trim(), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));
            strPrint.Append(PrintBlank());

            strPrint.Append(GetPrintLine("通知：" + content, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍大小));

            strPrint.Append(PrintBlank());

            // The timestamp is taken at generation time in 24-hour yyyy-MM-dd HH:mm:ss form,
            // followed by the operator name.
            strPrint.Append(GetPrintLine("时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " 操作员:" + operateName));

            strPrint.Append(PrintCutPage());

            return strPrint.ToString();
        }

        public string GenerateHuanTai(string title, OrderZhuoTai orderZhuoTai, List<OrderZhuoTaiDish> orderDishList, string content, string operateName)
        {
            // Lays out the same sections as Generate except for the table-name line: title, meal
            // period, notice text, time and operator, then the cut.
            StringBuilder strPrint = new StringBuilder();

            strPrint.Append(GetPrintLine(title, E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍大小));

            //餐别
            strPrint.Append(GetPrintLine("餐别：" + DataTool.GetCurrentCanBie(GetCommand())["CBName"].ToString().Trim(), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));
            strPrint.Append(PrintBlank());

            strPrint.Append(GetPrintLine("通知：" + content, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍大小));
            strPrint.Append(PrintBlank());
            strPrint.Append(GetPrintLine("时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " 操作员:" + operateName));


            strPrint.Append(PrintCutPage());

            return strPrint.ToString();
        }

        public string generateForYiCai(BasePrinter printer, E_PAPER_TYPE paperType, string title, string operatorName, string originalZTName, string targetZTName,
            List<Dictionary<string, object>> orderZhuoTaiDishList, List<Dictionary<string, object>> orderPackageDishDetailList)
        {
            // First pass: find out whether this printer gets any row at all, so that an empty slip
            // with only a header is never produced.
            bool hasPrintData = false;
            for (int i = 0; i < orderZhuoTaiDishList.Count; i++)
            {
                Dictionary<string, object> dish = orderZhuoTaiDishList[i];
                if (PrintMethod.JudgePrintDish(printer, dish))
                {
                    hasPrintData = true;
                    // Leaves the outer loop as soon as a top-level dish matches.
                    break;
                }
                //如果是套菜
                if (CommonTool.ConvertToBool(dish["IsPackage"]))
                {
                    // Every package detail row is tested here, not only the rows that belong to
                    // this dish.
                    foreach (var subDish in orderPackageDishDetailList)
                    {
                        if (PrintMethod.JudgePrintDish(printer, subDish))
                        {
                            hasPrintData = true;
                            // This break leaves only the foreach, so scanning goes on with the
                            // next top-level dish.
                            break;
                        }
                    }
                }
            }

            if (false == hasPrintData)
            {
                // An empty string tells the caller that this printer has nothing to print for the
                // transfer.
                return "";
            }

            int dishNameWidth = 28;//菜品名称列宽
            int dishNumWidth = 14;//菜品数量列宽

            // The two columns total 42 characters by default and 32 on 58 mm paper (22 for the
            // name, 10 for the quantity).
            if (paperType == E_PAPER_TYPE.五十八毫米)
            {
                dishNameWidth = 22;
                dishNumWidth = 10;
            }

            StringBuilder strPrint = new StringBuilder();

            strPrint.Append(GetPrintLine(title, E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍大小));
            strPrint.Append(PrintBlank());

            strPrint.Append(GetPrintLine("操作人:" + operatorName));
            strPrint.Append(GetPrintLine("原始桌台:" + originalZTName));
            strPrint.Append(GetPrintLine("目标桌台:" + targetZTName));

            strPrint.Append(GetPrintLine("打印时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
            strPrint.Append(PrintSeparatedLine());

            for (int i = 0; i < orderZhuoTaiDishList.Count; i++)
            {
                Dictionary<string, object> dish = orderZhuoTaiDishList[i];
                if (PrintMethod.JudgePrintDish(printer, dish))
                {
                    // Package dishes get the 套 prefix, and that prefix counts toward the column
                    // width check below.
                    string dishNameStr = CommonTool.ConvertToBool(dish["IsPackage"]) ? "套" + dish["DishName"].ToString() : dish["DishName"].ToString();
                    // If the name fits its column, name and quantity share one row, for example a
                    // 10-wide name padded to 22 and "2份" placed in the 10-wide quantity column.
                    if (GetStrLength(dishNameStr) <= dishNameWidth)
                    {
                        // The quantity text is GetUnitFormatter's output for the parsed DishNum
                        // followed by the unit name, and decimal.Parse throws on a non-numeric
                        // value because this method has no try/catch.
                        string strParam = FixStringLength(dishNameStr, dishNameWidth) +
                                          FixLeftStringLength(GetUnitFormatter(decimal.Parse(dish["DishNum"].ToString()), dish["UnitName"].ToString()) + dish["UnitName"].ToString(), dishNumWidth);
                        strPrint.Append(GetPrintLine(strParam, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    }
                    else
                    {
                        // A name that is too long takes a row of its own, and the quantity goes on
                        // the next row behind a blank name column, with a fixed width of 9 instead
                        // of dishNumWidth.
                        strPrint.Append(GetPrintLine(dishNameStr));
                        string strParam = FixStringLength(" ", dishNameWidth) + FixLeftStringLength(GetUnitFormatter(decimal.Parse(dish["DishNum"].ToString()), dish["UnitName"].ToString()) + dish["UnitName"].ToString(), 9);
                        strPrint.Append(GetPrintLine(strParam, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    }
                }
                // Sub-dishes are considered for every package, even when the package row itself
                // was not printed for this printer.
                if (CommonTool.ConvertToBool(dish["IsPackage"]))
                {
                    foreach (var subDish in orderPackageDishDetailList)
                    {
                        if (PrintMethod.JudgePrintDish(printer, subDish))
                        {
                            // A detail row belongs to this package only when its
                            // OrderZhuoTaiDishID equals the dish's UID, compared as strings.
                            if (subDish["OrderZhuoTaiDishID"].ToString().Equals(dish["UID"].ToString()))
                            {
                                // Sub-dish names carry a * prefix and follow the same one-row or
                                // two-row rule as top-level dishes.
                                string dishNameStr = "*" + subDish["DishName"].ToString();
                                if (GetStrLength(dishNameStr) <= dishNameWidth)
                                {
                                    string strParam = FixStringLength(dishNameStr, dishNameWidth) +
                                                      FixLeftStringLength(GetUnitFormatter(decimal.Parse(subDish["DishNum"].ToString()), subDish["UnitName"].ToString()) + subDish["UnitName"].ToString(), dishNumWidth);
                                    strPrint.Append(GetPrintLine(strParam, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                                }
                                else
                                {
                                    strPrint.Append(GetPrintLine(dishNameStr));
                                    string strParam = FixStringLength(" ", dishNameWidth) + FixLeftStringLength(GetUnitFormatter(decimal.Parse(subDish["DishNum"].ToString()), subDish["UnitName"].ToString()) + subDish["UnitName"].ToString(), 9);
                                    strPrint.Append(GetPrintLine(strParam, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                                }
                            }
                        }
                    }
                }
            }

            strPrint.Append(PrintCutPage());

            return strPrint.ToString();
        }

        public string GenerateForMember(E_PAPER_TYPE paperType, MemberPrintRecord memberPrintRecord)
        {
            try
            {
                StringBuilder strPrint = new StringBuilder();

                strPrint.Append(GetPrintLine("客户通知单", E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍大小));
                strPrint.Append(PrintBlank());

                // Empty name, sex or birthday fields are replaced by runs of spaces (6, 2 and 10),
                // so the labels stay spaced apart even when values are missing.
                strPrint.Append(GetPrintLine("姓名:" + (string.IsNullOrEmpty(memberPrintRecord.MemberName) ? "      " : memberPrintRecord.MemberName) + "  性别:"
                 + (string.IsNullOrEmpty(memberPrintRecord.MemberSex) ? "  " : memberPrintRecord.MemberSex) + "  生日:"
                  + (string.IsNullOrEmpty(memberPrintRecord.MemberBirthDay) ? "          " : memberPrintRecord.MemberBirthDay)));
                // With no Bak1 text, the labels say 30 days, and the count and amount come from
                // the Month fields, the amount formatted with two decimals.
                if (object.Equals(memberPrintRecord.Bak1, null) || string.IsNullOrEmpty(memberPrintRecord.Bak1))
                {
                    strPrint.Append(GetPrintLine("近30天消费次数:" + memberPrintRecord.MonthCunSumeCount.ToString() + "  近30天消费金额:" + memberPrintRecord.MonthCunSumeMoney.ToString("f2")));
                }
                else if (!object.Equals(memberPrintRecord.Bak1, null) && !string.IsNullOrEmpty(memberPrintRecord.Bak1))
                {
                    // Bak1 holds JSON for DayClass. Malformed JSON, or the literal null, makes
                    // this fail or leave day null, and the exception is logged and an empty string
                    // is returned.
                    var day = JsonConvert.DeserializeObject<DayClass>(memberPrintRecord.Bak1);
                    // The day counts change only the label text, not the values, which still come
                    // from MonthCunSumeCount and MonthCunSumeMoney.
                    if (day.TotalCountDay != 0 && day.TotalPriceDay != 0)
                    {
                        strPrint.Append(GetPrintLine("近" + day.TotalCountDay.ToString() + "天消费次数:" + memberPrintRecord.MonthCunSumeCount.ToString() + "  近" + day.TotalPriceDay.ToString() + "天消费金额:" + memberPrintRecord.MonthCunSumeMoney.ToString("f2")));
                    }
                    else if (day.TotalCountDay != 0 && day.TotalPriceDay == 0)
                    {
                        // For example, {"TotalCountDay":7,"TotalPriceDay":0} prints only
                        // "近7天消费次数:" with the count.
                        strPrint.Append(GetPrintLine("近" + day.TotalCountDay.ToString() + "天消费次数:" + memberPrintRecord.MonthCunSumeCount.ToString()));
                    }
                    else if (day.TotalCountDay == 0 && day.TotalPriceDay != 0)
                    {
                        // When both day values are 0, no consumption line is printed at all.
                        strPrint.Append(GetPrintLine("近" + day.TotalPriceDay.ToString() + "天消费金额:" + memberPrintRecord.MonthCunSumeMoney.ToString("f2")));
                    }
                }

                strPrint.Append(GetPrintLine("当前桌台:" + memberPrintRecord.ZhuoTaiName));
                strPrint.Append(PrintSeparatedLine());
                strPrint.Append(GetPrintLine("口味:" + memberPrintRecord.MemberFlavor));
                strPrint.Append(PrintBlank());
                strPrint.Append(PrintSeparatedLine());
                strPrint.Append(GetPrintLine("喜好:" + memberPrintRecord.MemberLikeDishType));
                strPrint.Append(PrintBlank());
                strPrint.Append(PrintSeparatedLine());
                strPrint.Append(GetPrintLine("不喜欢:" + memberPrintRecord.MemberNotLikeGoods));
                strPrint.Append(PrintBlank());
                strPrint.Append(PrintSeparatedLine());
                // Unlike the flavour, likes and dislikes sections, this label has no value and is
                // followed by six PrintBlank calls.
                strPrint.Append(GetPrintLine("新发现:"));
                strPrint.Append(PrintBlank());
                strPrint.Append(PrintBlank());
                strPrint.Append(PrintBlank());
                strPrint.Append(PrintBlank());
                strPrint.Append(PrintBlank());
                strPrint.Append(PrintBlank());

                // This call uses the overload that takes the alignment as an int, and it pads an
                // empty string to width 10 after the 发现人 label.
                strPrint.Append(GetPrintLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "   发现人:" + FixLeftStringLength("", 10), (int)E_DANJU_ALIGN.居右));

                strPrint.Append(PrintCutPage());

                return strPrint.ToString();
            }
            catch (Exception ex)
            {
                // Any failure while building the slip is logged with the full exception text, and
                // the caller gets an empty string instead of an exception.
                Log.WriteLine("", "DanJu generateForMember 错误原因:" + ex.ToString());
                return "";
            }
        }

        /// <summary>
        /// Target type for the Bak1 JSON, whose properties are matched by name by Newtonsoft.Json.
        /// A property missing from the JSON stays 0, which selects the branches above.
        /// </summary>
        private class DayClass
        {
            public int TotalCountDay { get; set; }
            public int TotalPriceDay { get; set; }
        }

        #region 排菜单实体类

        /// <summary>
        /// 排菜记录实体
        /// </summary>
        public class ArrangeDishRecord
        {
            public ArrangeDishRecord()
            {
                // Records start out inactive.
                IsActive = false;
            }

            public string UID { get; set; }
            public string PcName { get; set; }
            public decimal AveragePrice { get; set; }
            public int PeopleNum { get; set; }
            public decimal TotalMoney { get; set; }
            public decimal ShiJiMoney { get; set; }
            public decimal YouHuiMoney { get; set; }

            public string Remark { get; set; }
            public bool IsActive { get; set; }
        }

        /// <summary>
        /// 排菜记录明细
        /// </summary>
        public class ArrangeDishRecordDetail
        {
            public ArrangeDishRecordDetail()
            {
            }
            public string UID { get; set; }
            public string RecordUID { get; set; }

            public string DishID { get; set; }
            public string DishName { get; set; }

            public string UnitName { get; set; }

            public bool IsPackage { get; set; }
            public string TypeID { get; set; }
            public string TypeName { get; set; }
            public decimal DishNum { get; set; }
            public decimal DishPrice { get; set; }
            public decimal DishZuoFaMoney { get; set; }
            public decimal DishTotalMoney { get; set; }

            public string ZuoFaIDs { get; set; }
            public string ZuoFaNames { get; set; }

            public string KouWeiIDS { get; set; }
            public string KouWeiNames { get; set; }

            public string ParentID { get; set; }

            public string Memo3 { get; set; }
        }

        /// <summary>
        /// 生成打印排菜单
        /// </summary>
        public string GeneratePaiCaiDan(E_PAPER_TYPE paperType, ArrangeDishRecord record, List<ArrangeDishRecordDetail> details)
        {
            try
            {
                StringBuilder strPrint = new StringBuilder();

                strPrint.Append(GetPrintLine("排菜单", E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍大小));
                strPrint.Append(PrintBlank());

                strPrint.Append(GetPrintLine("名称:" + record.PcName, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                strPrint.Append(GetPrintLine("人数:" + record.PeopleNum.ToString(), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));

                strPrint.Append(GetPrintLine("打印时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                strPrint.Append(PrintSeparatedLine(paperType));

                int dishNameWidth = 28;//菜品名称列宽
                int dishNumWidth = 14;//菜品数量列宽

                if (paperType == E_PAPER_TYPE.五十八毫米)
                {
                    dishNameWidth = 22;
                    dishNumWidth = 10;
                }
                // The header row uses the same column widths as the dish rows, so the 菜名 and 数量
                // headings line up with the names and quantities below them.
                strPrint.Append(GetPrintLine(FixStringLength("菜名", dishNameWidth, 1) + FixLeftStringLength("数量", dishNumWidth, 1), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));
                strPrint.Append(PrintSeparatedLine(paperType));

                foreach (var dish in details)
                {
                    string dishNameStr = dish.IsPackage ? "套" + dish.DishName : dish.DishName;

                    // Cooking methods and flavours are added in parentheses. ZuoFaNames always
                    // gets a trailing space, so "鱼" with ZuoFaNames "清蒸" and no flavour becomes
                    // "鱼(清蒸 )".
                    if (!string.IsNullOrWhiteSpace(dish.ZuoFaNames) || !string.IsNullOrWhiteSpace(dish.KouWeiNames))
                    {
                        dishNameStr += "(";
                        if (!string.IsNullOrWhiteSpace(dish.ZuoFaNames))
                        {
                            dishNameStr += dish.ZuoFaNames + " ";
                        }
                        if (!string.IsNullOrWhiteSpace(dish.KouWeiNames))
                        {
                            dishNameStr += dish.KouWeiNames;
                        }
                        dishNameStr += ")";
                    }

                    // The width check includes the 套 prefix and the parenthesised additions, so
                    // decorated names are more likely to wrap onto two rows.
                    if (GetStrLength(dishNameStr) <= dishNameWidth)
                    {
                        string strParam = FixStringLength(dishNameStr, dishNameWidth) +
                                          FixLeftStringLength(GetUnitFormatter(dish.DishNum, dish.UnitName) + dish.UnitName, dishNumWidth);
                        // Unlike the transfer slip, every dish row here is printed in double
                        // height.
                        strPrint.Append(GetPrintLine(strParam, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));
                    }
                    else
                    {
                        strPrint.Append(GetPrintLine(dishNameStr, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));

                        // In the wrapped case the quantity column is fixed at width 9 instead of
                        // dishNumWidth, matching generateForYiCai.
                        string strParam = FixStringLength(" ", dishNameWidth) +
                                          FixLeftStringLength(GetUnitFormatter(dish.DishNum, dish.UnitName) + dish.UnitName, 9);
                        strPrint.Append(GetPrintLine(strParam, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));
                    }
                }
                strPrint.Append(PrintSeparatedLine(paperType));
                // The total is the plain decimal sum of DishNum across all details (0 for an empty
                // list), padded to width 6 and right-aligned.
                strPrint.Append(GetPrintLine("合计数量:" + FixLeftStringLength(details.Sum((m) => m.DishNum).ToString(), 6, 1), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));

                strPrint.Append(PrintCutPage());

                return strPrint.ToString();

            }
            catch (Exception ex)
            {
                // A null details list or record, or any helper failure, ends up here: it is logged
                // and an empty string is returned.
                Log.WriteLine("", "DanJu GenerateForPaiCaiData 错误原因:" + ex.ToString());
                return "";
            }

        }



        #endregion
    }
}
