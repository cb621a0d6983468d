/*
 * Builds the printable text of one order slip for a single table's order, using the paper type set
 * in the constructors. Generate reads the table row, its order row and an optional
 * delivery-address row through ExecuteQuery, fills unset display flags in base.param with
 * defaults, and then appends header lines, dish lines, a total line and footer lines into one
 * StringBuilder. Each of the four Add...PrintText overrides formats one dish row or one
 * package-component row. Generate uses the plain pair for ungrouped output and the ForZhaDai pair
 * when dishes are grouped by a memo field. All of them read the same base.param flags and the
 * inherited LianTaiNum, so Generate must set the defaults before it makes its first helper call.
 * The finished slip, which ends in a cut command, is repeated GetZongDanNum() times in the
 * returned string, and the result is an empty string when the table row or the order row is
 * missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using System.Text;
using Com.Dalvedex;
using Com.Dalvedex.Data;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Print
{
    /// <summary>
    /// 制作总单打印对象
    /// </summary>
    public class ZhiZuoZongDan80 : ZhiZuoZongDan
    {
        /// <summary>
        /// The parameterless constructor runs the base default constructor and only fixes
        /// paperType, which the base class reads when it lays out lines.
        /// </summary>
        public ZhiZuoZongDan80()
        {
            this.paperType = E_PAPER_TYPE.八十毫米;
        }

        /// <summary>
        /// Hands the command object to the base constructor and then sets the same paper type as
        /// the parameterless constructor, so both ways of building the object lay out the slip
        /// identically.
        /// </summary>
        public ZhiZuoZongDan80(IDbCommand cmd)
            : base(cmd)
        {
            this.paperType = E_PAPER_TYPE.八十毫米;
        }

        /// <summary>
        /// Reads the stored template parameter text under this class's own configuration key. An
        /// unset key yields an empty string rather than null.
        /// </summary>
        protected override string GetDanJuParam()
        {
            return Settings.GetSystemConfig("ZhiZuoZongDan80","");
        }

        /// <summary>
        /// 制作总单
        /// </summary>
        /// <param name="orderzhuotaiid"></param>
        /// <param name="orderDishList"></param>
        /// <param name="orderPackageDishList"></param>
        /// <returns></returns>
        public override string Generate(string orderzhuotaiid, List<Dictionary<string, object>> orderDishList, List<Dictionary<string, object>> orderPackageDishList, string paramSerialNum)
        {
            // These lines give every display flag left null in base.param its default. Most flags
            // default to false, but showDishTypeMoney and showZengSongNum default to true,
            // selTableAlignment defaults to "1", showTimeFont to "0" and showZFKWPrefix to "". The
            // helper methods below read these same flags, so this block has to run before any of
            // them is called.
            base.param.showDishTypeName = base.param.showDishTypeName != null  ?base.param.showDishTypeName : false;
            // This line is written the other way round (== null ? default : value), but it has the
            // same effect as the lines around it: only a null value is replaced.
            base.param.showDishTypeMoney = base.param.showDishTypeMoney == null ? true : base.param.showDishTypeMoney;
            base.param.showDishAlias = base.param.showDishAlias != null ? base.param.showDishAlias : false;
            base.param.showCallNumberCode = base.param.showCallNumberCode != null ? base.param.showCallNumberCode : false;
            base.param.showAddDishBigFont = base.param.showAddDishBigFont != null ? base.param.showAddDishBigFont : false;
            // selTableAlignment and showTimeFont are kept as strings and are parsed later with
            // int.Parse and Convert.ToInt32. A value that is not numeric would throw at the point
            // where it is parsed.
            base.param.selTableAlignment = base.param.selTableAlignment == null ? "1" : base.param.selTableAlignment;
            base.param.showBlankSpaceInstead = base.param.showBlankSpaceInstead != null ? base.param.showBlankSpaceInstead : false;
            base.param.showZengSongNum = base.param.showZengSongNum == null ? true : base.param.showZengSongNum;
            base.param.showAllZhuoNameForLianTai = base.param.showAllZhuoNameForLianTai != null ? base.param.showAllZhuoNameForLianTai : false;
            base.param.showBottomZhuoTai = base.param.showBottomZhuoTai != null ? base.param.showBottomZhuoTai : false;
            base.param.showZhuoTaiForFourCorners = base.param.showZhuoTaiForFourCorners != null ? base.param.showZhuoTaiForFourCorners : false;
            base.param.showTimeFont = base.param.showTimeFont == null ? "0" : base.param.showTimeFont;
            base.param.showZFKWPrefix = base.param.showZFKWPrefix == null ? "" : base.param.showZFKWPrefix;
            base.param.showDishTotalNumForLianTai = base.param.showDishTotalNumForLianTai != null ? base.param.showDishTotalNumForLianTai : false;
            base.param.showOrderCodeBigger = base.param.showOrderCodeBigger != null ? base.param.showOrderCodeBigger : false;

            // GetMainDishList is applied to both lists, and all later printing works from these
            // results. The unfiltered orderDishList is still read for the gift-reason lookup and
            // for the dish-type print order.
            List<Dictionary<string, object>> pDishList = base.GetMainDishList(orderDishList);
            List<Dictionary<string, object>> pPackageDishList = base.GetMainDishList(orderPackageDishList);

            // Alias handling runs before the type-based reordering, so the reordering receives the
            // lists that handleOrderDishName2 already returned.
            if (base.param.showDishAlias)
            {
                pDishList = handleOrderDishName2(pDishList);
                pPackageDishList = handleOrderDishName2(pPackageDishList);
            }

            // The lists are reordered by dish type when either sorting or type headers are wanted.
            // The type-header layout further down depends on this step.
            if (base.param.showCaiPinTypeSort || base.param.showDishTypeName)
            {
                pDishList = HandleOrderDishListBaseType(pDishList);
                pPackageDishList = handleOrderPackageDishListBaseType(pPackageDishList);
            }

            // Doubling single quotes keeps the ID inside one SQL string literal, and a null ID
            // becomes ''. The with(nolock) hint lets SQL Server read the row without waiting on
            // shared locks.
            string sqlStr = "SELECT * FROM OrderZhuoTai with(nolock) WHERE UID='" + (orderzhuotaiid ?? "").Replace("'", "''") + "'";
            DataTable dt = ExecuteQuery(sqlStr, null);
            // When no table row matches the ID, nothing is printed and the caller receives an
            // empty string.
            if (dt.Rows.Count <= 0)
            {
                return "";
            }
            DataRow dr = dt.Rows[0];
            // OrderID links the table row to its OrderInfo row and to the optional
            // delivery-address row.
            string orderId = dr["OrderID"].ToString();

            sqlStr = "SELECT * FROM OrderInfo with(nolock) WHERE UID='" + orderId.Replace("'", "''") + "'";
            DataTable orderInfoDt = ExecuteQuery(sqlStr, null);
            // A table row whose order row is missing also produces an empty string.
            if (orderInfoDt.Rows.Count <= 0)
            {
                return "";
            }


            // isJJOrder becomes true only in the branch that groups dishes by Memo3 and finds at
            // least one named group. Later it decides which memo field each dish is matched on.
            bool isJJOrder = false;
            // The delivery-address row is optional. Whether it exists, and its Source value,
            // decide both the delivery-time line and which memo field groups the dishes.
            string waimaiSql = "SELECT * FROM OrderWaiMaiAddress with(nolock) WHERE OrderId = '" + orderId.Replace("'", "''") + "'";
            DataTable waimaiDataTable = ExecuteQuery(waimaiSql, null);
            string Period = "";

            if (waimaiDataTable.Rows.Count > 0)
            {
                // isPre comes from an IsPre entry in Bak4, which is read as Base64-encoded JSON.
                // An empty Bak4 counts as true. If decoding, parsing or the key lookup throws, the
                // empty catch leaves isPre false.
                bool isPre = false;
                try
                {
                    string bak4 = waimaiDataTable.Rows[0]["Bak4"].ToString();
                    isPre = string.IsNullOrEmpty(bak4) ? true : Convert.ToBoolean(JsonTool.ToDictionary(EncryptorManager.DecodeBase64(bak4))["IsPre"].ToString());
                }
                catch (Exception)
                {
                }

                try
                {
                    // Period is filled only for the four Source values listed here. A pre-order
                    // gets ArriveTime (with any 'T' separator turned into a space) formatted as
                    // month-day hour:minute, and any other order gets the fixed text "立即送达". If
                    // the time cannot be parsed, Period stays empty and the delivery-time line is
                    // skipped.
                    string source = waimaiDataTable.Rows[0]["Source"].ToString();
                    if ("11".Equals(source) || "12".Equals(source) || "0".Equals(source) || "1".Equals(source))
                    {
                        Period = isPre ? Convert.ToDateTime(waimaiDataTable.Rows[0]["ArriveTime"].ToString().Replace('T', ' ')).ToString("MM-dd HH:mm") : "立即送达";
                    }
                }
                catch (Exception)
                {
                }
            }



            // Starting with an empty table means the gift-reason helper always receives a non-null
            // table, even when showZengSongReson is off and no lookup happens.
            DataTable dishZengSongResonDt = new DataTable();
            if (base.param.showZengSongReson)
            {
                dishZengSongResonDt = GetDishZengSongReson(orderDishList);
            }


            DataRow orderInfoDR = orderInfoDt.Rows[0];
            StringBuilder zongDanText = new StringBuilder();


            // For the four-corners layout, two padded copies of the table name (21 columns each,
            // 42 in all) form one line in the ztFont size. The same line is repeated near the
            // bottom of the slip. It is skipped when the full list of joined-table names is shown
            // instead.
            if (base.param.showZhuoTaiForFourCorners && !base.param.showAllZhuoNameForLianTai)
            {
                zongDanText.Append(DanJu.GetPrintLine(FixRightStringLength(dr["ZhuoTaiName"].ToString(), 21, int.Parse(base.param.ztFont)) + FixLeftStringLength(dr["ZhuoTaiName"].ToString(), 21, int.Parse(base.param.ztFont)), 0, int.Parse(base.param.ztFont)));
                zongDanText.Append(PrintBlank());
            }

            GenerateDanJuTitleName(zongDanText);

            // The order index line is added only when the IsGenerateOrderCodeForWebOrder system
            // setting is exactly "1". Its default is "0".
            if (string.Equals(Settings.GetSystemConfig("IsGenerateOrderCodeForWebOrder", "0"), "1"))
            {
                zongDanText.Append(GetOrderIndex(orderInfoDR["OrderCode"].ToString()));
            }

            string renShu = "";
            // The joined-table name text is computed once and reused for the bottom table-name
            // line, so the header and the footer always show the same text.
            string zuoTaiAllName = base.GetAllZhuoTaiNameForLianTai(orderId, LianTaiNum>1, dr["ZhuoTaiName"].ToString()); ;
            if (base.param.showAllZhuoNameForLianTai)
            {
                zongDanText.Append(DanJu.GetPrintLine(zuoTaiAllName, int.Parse(base.param.selTableAlignment), int.Parse(base.param.ztFont)));
            }
            else
            {
                zongDanText.Append(DanJu.GetPrintLine(dr["ZhuoTaiName"].ToString(), int.Parse(base.param.selTableAlignment), int.Parse(base.param.ztFont)));
            }

            // When showDishTotalNumForLianTai is on, quantities and money are multiplied by
            // LianTaiNum instead, so this "×N席" line is left out. With LianTaiNum 3 and the flag
            // off, it reads "联台：×3席".
            if (LianTaiNum > 1 && !base.param.showDishTotalNumForLianTai)
            {
                zongDanText.Append(DanJu.GetPrintLine("联台：×" + LianTaiNum.ToString() + "席", 1, int.Parse(base.param.ztFont)));
            }

            
            renShu = dr["ZTPeopleNum"].ToString();

            // The sender name comes only from the first dish row. It is empty when there are no
            // rows, when the key is absent or when the value is null.
            SongDanUser = pDishList.Count > 0 && pDishList[0].ContainsKey("SongDanUserName") && !object.Equals(pDishList[0]["SongDanUserName"], null) ? pDishList[0]["SongDanUserName"].ToString() : "";

            //结果联的分割线
            zongDanText.Append(PrintSeparatedLine());

            // The order-code line is printed only when showZhangDanHao is on. In both forms
            // paramSerialNum is appended through GetAnotherPrintCmd with the arguments 0 and 3.
            if (base.param.showZhangDanHao)
            {
                if (!base.param.showOrderCodeBigger)
                {
                    zongDanText.Append(DanJu.GetPrintLine("单号：" + orderInfoDR["OrderCode"].ToString() + GetAnotherPrintCmd(paramSerialNum, 0, 3), 0, 0));
                }
                else
                {
                    // The bigger form splits OrderCode into everything except the last four
                    // characters, printed plainly, and the last four characters passed through
                    // GetAnotherPrintCmd. For "A0012345" the parts are "A001" and "2345". This
                    // form needs OrderCode to be at least four characters long, otherwise
                    // Substring throws.
                    zongDanText.Append(DanJu.GetPrintLine("单号：" + orderInfoDR["OrderCode"].ToString().Substring(0, orderInfoDR["OrderCode"].ToString().Length - 4) + GetAnotherPrintCmd(orderInfoDR["OrderCode"].ToString().Substring(orderInfoDR["OrderCode"].ToString().Length - 4, 4), 0, 3) + GetAnotherPrintCmd(paramSerialNum, 0, 3), 0, 0));
                }
            }

            //人数和收银员打印在一行
            if (base.param.showPeople && base.param.showCashier)
            {
                // The people count and the sender share one line when both flags are on, each gets
                // its own line when only that flag is on, and nothing is printed when both flags
                // are off.
                zongDanText.Append(DanJu.GetPrintLine("人数：" + renShu + " 送单人：" + (string.IsNullOrEmpty(SongDanUser) ? "" : SongDanUser), 0, 0));
            }
            else if (base.param.showPeople && !base.param.showCashier)
            {
                zongDanText.Append(DanJu.GetPrintLine("人数：" + renShu, 0, 0));
            }
            else if (!base.param.showPeople && base.param.showCashier)
            {
                zongDanText.Append(DanJu.GetPrintLine("送单人：" + (string.IsNullOrEmpty(SongDanUser) ? "" : SongDanUser), 0, 0));
            }
            if (base.param.showPrintTime)
            {
                // The print-time line uses showTimeFont as its font argument, which defaults to
                // "0" above. The time is the local clock at the moment the slip is generated.
                zongDanText.Append(DanJu.GetPrintLine("打印时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 0, Convert.ToInt32(base.param.showTimeFont)));
            }
            // The column check lets tables without a ZhuoTaiDesc column print without throwing. A
            // description made only of whitespace is treated as absent.
            bool showBeiZhu = dr.Table.Columns.Contains("ZhuoTaiDesc") && !string.IsNullOrWhiteSpace(dr["ZhuoTaiDesc"].ToString());

            if (showBeiZhu)
            {
                //添加点单备注信息
                zongDanText.Append(DanJu.GetPrintLine("备注：" + dr["ZhuoTaiDesc"].ToString().Trim(),0,3));
            }

            // Period can be non-empty only when a delivery-address row exists and its Source is
            // one of the four listed values.
            if (Period != "")
            {
                zongDanText.Append(DanJu.GetPrintLine("预计送达时间:" + Period, 0, 3));
            }

            // The second separator follows the header block only when at least one of these lines
            // could have been printed. The delivery-time line alone does not trigger it.
            if ((base.param.showZhangDanHao || base.param.showPeople || base.param.showCashier || base.param.showPrintTime) || showBeiZhu)
            {
                zongDanText.Append(PrintSeparatedLine());
            }

            
            // groupName collects the distinct memo values that split the dish list into sections.
            // It stays empty when no dish carries a usable value, and an empty list selects the
            // ungrouped layout below.
            List<string> groupName = new List<string>();

            bool isOtherGroupName = false;
            //外卖平台
            if (waimaiDataTable.Rows.Count > 0)
            {
                // For Source "11" or "12", dishes are grouped by Memo3, the names are sorted, and
                // isJJOrder is set. For any other delivery source, and for orders with no delivery
                // row, grouping uses Memo8 and keeps the order in which values first appear.
                if ("11".Equals(waimaiDataTable.Rows[0]["Source"].ToString()) || "12".Equals(waimaiDataTable.Rows[0]["Source"].ToString()))
                {
                    for (int i = 0; i < pDishList.Count; i++)
                    {
                        var p = pDishList[i];
                        string temp = p.ContainsKey("Memo3") && !object.Equals(p["Memo3"], null) ? p["Memo3"].ToString() : "";
                        // The literal "('')" is treated like an empty value. Contains keeps each
                        // name only once, so Memo3 values "B", "A", "B" collect as ["B", "A"]
                        // before the sort.
                        if (!string.IsNullOrEmpty(temp.Trim()) && !"('')".Equals(temp) && !groupName.Contains(temp))
                        {
                            groupName.Add(temp);
                        }
                        // A whitespace-only value counts as "other" as well, so a dish with such a
                        // value lands in the catch-all section below.
                        if (string.IsNullOrEmpty(temp.Trim()) || "('')".Equals(temp))
                        {
                            isOtherGroupName = true;
                        }
                    }
                    // The sort runs before the catch-all entry "" is added, so the catch-all
                    // always stays last. Without a named group, isJJOrder stays false.
                    if (groupName.Count > 0)
                    {
                        groupName.Sort();
                        if (isOtherGroupName)
                        {
                            groupName.Add("");
                        }
                        isJJOrder = true;
                    }
                }
                else
                {
                    for (var i = 0; i < pDishList.Count; i++)
                    {
                        var p = pDishList[i];
                        // Memo8 values "A", "", "B", "A" produce ["A", "B"], and then "" is added
                        // because one dish had no value, giving ["A", "B", ""].
                        string temp = p.ContainsKey("Memo8") && !object.Equals(p["Memo8"], null) ? p["Memo8"].ToString() : "";
                        if (!string.IsNullOrEmpty(temp.Trim()) && !"('')".Equals(temp) && !groupName.Contains(temp))
                        {
                            groupName.Add(temp);
                        }
                        if (string.IsNullOrEmpty(temp.Trim()) || "('')".Equals(temp))
                        {
                            isOtherGroupName = true;
                        }
                    }
                    // The catch-all entry is added only when named groups exist, so an order where
                    // no dish has a value keeps an empty list and prints ungrouped.
                    if (groupName.Count > 0 && isOtherGroupName)
                    {
                        groupName.Add("");
                    }
                }
            }
            else
            {
                // With no delivery row the Memo8 grouping from the non-"11"/"12" branch is
                // repeated exactly, with no sorting.
                for (var i = 0; i < pDishList.Count; i++)
                {
                    var p = pDishList[i];
                    string temp = p.ContainsKey("Memo8") && !object.Equals(p["Memo8"], null) ? p["Memo8"].ToString() : "";
                    if (!string.IsNullOrEmpty(temp.Trim()) && !"('')".Equals(temp) && !groupName.Contains(temp))
                    {
                        groupName.Add(temp);
                    }
                    if (string.IsNullOrEmpty(temp.Trim()) || "('')".Equals(temp))
                    {
                        isOtherGroupName = true;
                    }
                }
                if (groupName.Count > 0 && isOtherGroupName)
                {
                    groupName.Add("");
                }
            }

            //订单总要付的价格
            decimal totalMoney = 0m;
            //订单总菜品数量
            decimal totalDishNum = 0m;

            // In the ungrouped layout the column header is printed only when showPrice is on. Its
            // widths match the dish lines written by AddZongDanDishPrintText: 12+18+12 columns in
            // font 3, or 26+9+7 in font 1, both 42 in total.
            if (groupName.Count <= 0)
            {
                if (base.param.showBigFontPrint && base.param.showPrice)
                {
                    zongDanText.Append(DanJu.GetPrintLine(FixStringLength("菜品", 12, 3) + FixLeftStringLength("数量", 18, 3) + FixLeftStringLength("价格", 12, 3), 0, 3));
                    zongDanText.Append(PrintSeparatedLine());
                }
                else if (base.param.showPrice)
                {
                    zongDanText.Append(DanJu.GetPrintLine(FixStringLength("菜品", 26, 1) + FixLeftStringLength("数量", 9, 1) + FixLeftStringLength("价格", 7, 1), 0, 1));
                    zongDanText.Append(PrintSeparatedLine());
                }

                if (base.param.showDishTypeName)
                {
                    // The type order comes from the unfiltered orderDishList sorted by PrintOrder,
                    // and Distinct keeps the first position of each type. If any PrintOrder is
                    // missing or not an integer, the error is logged and the list keeps its
                    // original order instead.
                    List<string> dishTypeCodes = null;
                    try
                    {
                        dishTypeCodes = orderDishList.OrderBy(p => Convert.ToInt32(p["PrintOrder"].ToString())).ToList().Select(p => p["DishTypeID"] as string).Distinct().ToList();
                    }
                    catch (Exception e)
                    {
                        Log.WriteLog("ZhiZuoZongDan80 generate():\r\n" + e.ToString());
                        dishTypeCodes = orderDishList.Select(p => p["DishTypeID"] as string).Distinct().ToList();
                    }

                    // count runs across all type sections, so serial numbers continue from one
                    // section to the next instead of restarting. Rows of types without matching
                    // dishes add nothing to it.
                    int count = 0;
                    for (int i = 0; i < dishTypeCodes.Count; i++)
                    {
                        // The type name is taken from the last matching row. A type that has no
                        // rows in pDishList still prints a header, but with an empty name and a
                        // zero subtotal.
                        List<Dictionary<string, object>> dishInfos = base.GetDishInfoByTypeID(pDishList, dishTypeCodes[i]);
                        decimal dishTotalMoney = 0;
                        string type = string.Empty;
                        for (int j = 0; j < dishInfos.Count; j++)
                        {
                            type = dishInfos[j]["DishTypeName"] as string;
                            dishTotalMoney += Convert.ToDecimal(dishInfos[j]["DishPaidMoney"]);
                        }
                        // Only the subtotal shown in the header is multiplied by LianTaiNum here.
                        // The running totals below add unscaled values, and they are scaled once
                        // at the total line.
                        if (base.param.showDishTotalNumForLianTai)
                        {
                            dishTotalMoney *= LianTaiNum;
                        }
                        if (base.param.showDishTypeMoney)
                        {
                            zongDanText.Append(DanJu.GetPrintLine("-----(" + type + "  " + Formatter.DecimalFormatter(dishTotalMoney) + ")-----", 1, 0));
                        }
                        else
                        {
                            zongDanText.Append(DanJu.GetPrintLine("-----(" + type + ")-----", 1, 0));
                        }

                        //点菜单打印套餐时，套餐信息不要单独罗列出来，要放在点菜单下面打印
                        for (int j = 0; j < dishInfos.Count; j++)
                        {
                            Dictionary<string, object> dRow = dishInfos[j];
                            // Totals add every top-level row, including package parents, and the
                            // quantity counts gifts too: DishNum 2 with DishZengSongNum 1 adds 3.
                            totalMoney += decimal.Parse(dRow["DishPaidMoney"].ToString());
                            totalDishNum += (decimal.Parse(dRow["DishNum"].ToString()) + decimal.Parse(dRow["DishZengSongNum"].ToString()));

                            // A package parent prints its own line, its gift reason and a blank
                            // line. Then every component row whose OrderZhuoTaiDishID equals the
                            // parent's UID follows, in the order it appears in pPackageDishList.
                            if (CommonTool.ConvertToBool(dRow["IsPackage"]))
                            {
                                AddZongDanDishPrintText(zongDanText, dRow, count);
                                GetZhiZuoDanDishZengSongResonPrintText(zongDanText, dishZengSongResonDt, dRow["UID"].ToString(), base.param.showBigFontPrint ? 3 : 1, base.param.showZengSongReson);
                                addDishBlank(zongDanText);
                                List<Dictionary<string, object>> packageDishList = new List<Dictionary<string, object>>
                                {
                                };
                                foreach (Dictionary<string, object> dr1 in pPackageDishList)
                                {
                                    if (dr1["OrderZhuoTaiDishID"].ToString().Equals(dRow["UID"].ToString()))
                                    {
                                        packageDishList.Add(dr1);
                                    }
                                }
                                for (int k = 0; k < packageDishList.Count; k++)
                                {
                                    Dictionary<string, object> dr2 = packageDishList[k];
                                    // The parent's count including gifts is passed as packageNum.
                                    // For a parent with 2 ordered and 1 gift, each component
                                    // receives 3, which it uses only when showTaoCanDishTotalNum
                                    // is on.
                                    AddZongDanPackageDishPrintText(zongDanText, dr2, decimal.Parse(dRow["DishNum"].ToString()) + decimal.Parse(dRow["DishZengSongNum"].ToString()));
                                    addDishBlank(zongDanText);
                                }
                            }
                            else
                            {
                                AddZongDanDishPrintText(zongDanText, dRow, count);
                                GetZhiZuoDanDishZengSongResonPrintText(zongDanText, dishZengSongResonDt, dRow["UID"].ToString(), base.param.showBigFontPrint ? 3 : 1, base.param.showZengSongReson);
                                addDishBlank(zongDanText);
                            }
                            count++;
                        }
                    }
                }
                else
                {
                    // Without type headers the serial number is simply the row's index in
                    // pDishList, so numbering starts at 1 and has no gaps.
                    for (int i = 0; i < pDishList.Count(); i++)
                    {
                        Dictionary<string, object> dRow = pDishList[i];
                        totalMoney += decimal.Parse(dRow["DishPaidMoney"].ToString());
                        totalDishNum += (decimal.Parse(dRow["DishNum"].ToString()) + decimal.Parse(dRow["DishZengSongNum"].ToString()));

                        if (CommonTool.ConvertToBool(dRow["IsPackage"]))
                        {
                            AddZongDanDishPrintText(zongDanText, dRow, i);
                            GetZhiZuoDanDishZengSongResonPrintText(zongDanText, dishZengSongResonDt, dRow["UID"].ToString(), base.param.showBigFontPrint ? 3 : 1, base.param.showZengSongReson);
                            addDishBlank(zongDanText);
                            List<Dictionary<string, object>> packageDishList = new List<Dictionary<string, object>>
                        {
                        };
                            foreach (Dictionary<string, object> dr1 in pPackageDishList)
                            {
                                if (dr1["OrderZhuoTaiDishID"].ToString().Equals(dRow["UID"].ToString()))
                                {
                                    packageDishList.Add(dr1);
                                }
                            }
                            for (int j = 0; j < packageDishList.Count; j++)
                            {
                                Dictionary<string, object> dr2 = packageDishList[j];
                                AddZongDanPackageDishPrintText(zongDanText, dr2, decimal.Parse(dRow["DishNum"].ToString()) + decimal.Parse(dRow["DishZengSongNum"].ToString()));
                                addDishBlank(zongDanText);
                            }
                        }
                        else
                        {
                            AddZongDanDishPrintText(zongDanText, dRow, i);
                            GetZhiZuoDanDishZengSongResonPrintText(zongDanText, dishZengSongResonDt, dRow["UID"].ToString(), base.param.showBigFontPrint ? 3 : 1, base.param.showZengSongReson);
                            addDishBlank(zongDanText);
                        }
                    }
                }
            }
            else
            {
                // Each group prints a "--name--" header, and the catch-all entry prints "--其他费用--"
                // followed by GeneratePrinterName(). The whole dish list is then scanned once for
                // every group, so a list of g groups and n dishes makes g×n comparisons.
                for (int i = 0; i < groupName.Count; i++)
                {
                    if (!string.IsNullOrEmpty(groupName[i]))
                    {
                        zongDanText.Append(DanJu.GetPrintLine("--" + groupName[i] + "--", 1, 0));
                    }
                    else if (isOtherGroupName)
                    {
                        zongDanText.Append(DanJu.GetPrintLine("--其他费用--" + GeneratePrinterName(), 1, 0));
                    }

                    for (int j = 0; j < pDishList.Count; j++)
                    {
                        Dictionary<string, object> dRow = pDishList[j];
                        string dishZhuoTaiGroupName = dRow.ContainsKey("Memo8") && !object.Equals(dRow["Memo8"], null) ? dRow["Memo8"].ToString() : "";
                        // The field read here must be the same one that built groupName. Memo3 is
                        // used only when isJJOrder is true, and that happens only after the Memo3
                        // branch found named groups.
                        if (isJJOrder)
                        {
                            dishZhuoTaiGroupName = dRow.ContainsKey("Memo3") && !object.Equals(dRow["Memo3"], null) ? dRow["Memo3"].ToString() : "";
                        }
                        if (string.IsNullOrEmpty(dishZhuoTaiGroupName.Trim()) || "('')".Equals(dishZhuoTaiGroupName))
                        {
                            dishZhuoTaiGroupName = "";
                        }
                        // A dish prints under exactly one group, the one equal to its field
                        // value. A dish whose value is null, blank or "('')" reads as "" and lands
                        // in the catch-all entry.
                        if (groupName[i].Equals(dishZhuoTaiGroupName))
                        {
                            // Totals add up only rows that match the current group. Because each
                            // dish matches exactly one group, every dish is counted once.
                            totalMoney += decimal.Parse(dRow["DishPaidMoney"].ToString());
                            totalDishNum += (decimal.Parse(dRow["DishNum"].ToString()) + decimal.Parse(dRow["DishZengSongNum"].ToString()));

                            if (CommonTool.ConvertToBool(dRow["IsPackage"]))
                            {
                                // The serial passed here is j, the row's index in the whole
                                // pDishList, so numbers within one group can skip values. For
                                // example, group A might show 1 and 3 while group B shows 2.
                                AddZongDanDishPrintTextForZhaDai(zongDanText, dRow, j);
                                GetZhiZuoDanDishZengSongResonPrintText(zongDanText, dishZengSongResonDt, dRow["UID"].ToString(), base.param.showBigFontPrint ? 3 : 1, base.param.showZengSongReson);
                                addDishBlank(zongDanText);
                                List<Dictionary<string, object>> packageDishList = new List<Dictionary<string, object>>
                        {
                        };
                                foreach (Dictionary<string, object> dr1 in pPackageDishList)
                                {
                                    if (dr1["OrderZhuoTaiDishID"].ToString().Equals(dRow["UID"].ToString()))
                                    {
                                        packageDishList.Add(dr1);
                                    }
                                }
                                for (int k = 0; k < packageDishList.Count; k++)
                                {
                                    Dictionary<string, object> dr2 = packageDishList[k];
                                    // Components in grouped output use the ForZhaDai helper and
                                    // are scaled by the same parent count as in the ungrouped
                                    // layout.
                                    AddZongDanPackageDishPrintTextForZhaDai(zongDanText, dr2, decimal.Parse(dRow["DishNum"].ToString()) + decimal.Parse(dRow["DishZengSongNum"].ToString()));
                                    addDishBlank(zongDanText);
                                }
                            }
                            else
                            {
                                AddZongDanDishPrintTextForZhaDai(zongDanText, dRow, j);
                                GetZhiZuoDanDishZengSongResonPrintText(zongDanText, dishZengSongResonDt, dRow["UID"].ToString(), base.param.showBigFontPrint ? 3 : 1, base.param.showZengSongReson);
                                addDishBlank(zongDanText);
                            }
                        }
                    }
                }
            }

            //合计
            if (base.param.showHeJi == null || base.param.showHeJi)
            {
                // The total block runs when showHeJi is null or true. With prices shown it prints
                // only the money total, in 30+12 columns; otherwise it prints only the quantity
                // total, in 22+20 columns.
                zongDanText.Append(PrintSeparatedLine());
                if (base.param.showPrice)
                {
                    if (base.param.showDishTotalNumForLianTai)
                    {
                        // The LianTaiNum factor is applied once here to the unscaled running
                        // total. A total of 50 with LianTaiNum 3 prints 150.
                        totalMoney *= LianTaiNum;
                    }
                    zongDanText.Append(DanJu.GetPrintLine(FixStringLength("合计", 30, 1) + FixLeftStringLength(Formatter.DecimalFormatter(totalMoney), 12, 1), 0, 1));
                }
                else
                {
                    if (base.param.showDishTotalNumForLianTai)
                    {
                        // Example: rows with 2 ordered plus 1 gift and 1 ordered plus 0 gifts sum
                        // to 4. With LianTaiNum 3 the printed total is 12, formatted through
                        // GetSpecialUnitFormatter.
                        totalDishNum *= LianTaiNum;
                    }
                    bool tempFlag = base.param.showBigFontPrint;
                    zongDanText.Append(DanJu.GetPrintLine(FixStringLength("合计", 22, tempFlag ? 3 : 1) + FixLeftStringLength(GetSpecialUnitFormatter(totalDishNum), 20, tempFlag ? 3 : 1), 0, tempFlag ? 3 : 1));
                }
                zongDanText.Append(PrintBlank());
            }



            // The order remark is printed only when OrderDesc is non-empty. An extra blank line
            // comes before it unless showCaiPinKongHang is on, and the font follows
            // showBigFontPrint.
            if (!string.IsNullOrEmpty(orderInfoDR["OrderDesc"].ToString()))
            {
                if (!base.param.showCaiPinKongHang)
                {
                    zongDanText.Append(PrintBlank());
                }
                int tempFontSize = base.param.showBigFontPrint ? 3 : 1;
                zongDanText.Append(DanJu.GetPrintLine("备注:" + RemoveNewlineSymbol(orderInfoDR["OrderDesc"].ToString()), 0, tempFontSize));
            }


            // The bottom table-name line repeats the header choice, either the joined-table names
            // or the single table name, in the same alignment and font.
            if (base.param.showBottomZhuoTai)
            {
                zongDanText.Append(PrintBlank());
                if (base.param.showAllZhuoNameForLianTai)
                {
                    zongDanText.Append(DanJu.GetPrintLine(zuoTaiAllName, int.Parse(base.param.selTableAlignment), int.Parse(base.param.ztFont)));
                }
                else
                {
                    zongDanText.Append(DanJu.GetPrintLine(dr["ZhuoTaiName"].ToString(), int.Parse(base.param.selTableAlignment), int.Parse(base.param.ztFont)));
                }
            }

            if (base.param.showCallNumberCode)
            {
                // The QR code content is "cmm-" followed by the order ID. The two numbers are
                // passed to PrintQrCodeSize unchanged.
                zongDanText.Append(PrintQrCodeSize("cmm-" + orderId, 1, 10));
            }
            // This mirrors the four-corners line printed at the top of the slip and uses the same
            // condition, so the two lines appear together or not at all.
            if (base.param.showZhuoTaiForFourCorners && !base.param.showAllZhuoNameForLianTai)
            {
                zongDanText.Append(PrintBlank());
                zongDanText.Append(DanJu.GetPrintLine(FixRightStringLength(dr["ZhuoTaiName"].ToString(), 21, int.Parse(base.param.ztFont)) + FixLeftStringLength(dr["ZhuoTaiName"].ToString(), 21, int.Parse(base.param.ztFont)), 0, int.Parse(base.param.ztFont)));
            }

            zongDanText.Append(PrintBlank());
            // The cut command closes the slip text, so each copy appended below ends with its own
            // cut.
            zongDanText.Append(PrintCutPage());

            StringBuilder sb = new StringBuilder();

            // The finished slip is copied GetZongDanNum() times. A value of 2 prints it twice, and
            // zero or a negative value makes the method return an empty string.
            int totalNum = GetZongDanNum();
            for (int i = 0; i < totalNum; i++)
            {
                sb.Append(zongDanText);
            }

            return sb.ToString();
        }

        /// <summary>
        /// 输出菜品信息到String
        /// </summary>
        /// <param name="zongDanText"></param>
        /// <param name="orderZhuoTaiDishRow"></param>
        protected override void AddZongDanDishPrintText(StringBuilder zongDanText, Dictionary<string, object> orderZhuoTaiDishRow, int serialNum)
        {
            //菜品名称
            string dishName = orderZhuoTaiDishRow["DishName"].ToString().Trim();

            // The name is built in a fixed order: alias, cooking-method and taste text, then the
            // "(套)" prefix, the status or "即 " prefix, the TZS suffix and finally the serial
            // prefix. Example: "Fish" with ZuoFaNames "Steamed", no status, showJiForDish on,
            // DishTZS 2 and serial 0 becomes "1、即 Fish,Steamed(2条/只)".
            if (base.param.showDishAlias)
            {
                dishName = dishName + " " + orderZhuoTaiDishRow["DishName2"].ToString().Trim();
            }
            // With showNewLineForKWZF off, cooking methods and tastes are joined to the name with
            // commas. With it on, they go on a separate line further below.
            if (!base.param.showNewLineForKWZF)
            {
                //做法
                if (!object.Equals(null, orderZhuoTaiDishRow["ZuoFaNames"]) && !string.IsNullOrEmpty(orderZhuoTaiDishRow["ZuoFaNames"].ToString().Trim()))
                {
                    dishName = dishName + "," + orderZhuoTaiDishRow["ZuoFaNames"].ToString().Trim();
                }
                //口味
                if (!object.Equals(null, orderZhuoTaiDishRow["KouWeiNames"]) && !string.IsNullOrEmpty(orderZhuoTaiDishRow["KouWeiNames"].ToString().Trim()))
                {
                    dishName = dishName + "," + orderZhuoTaiDishRow["KouWeiNames"].ToString().Trim();
                }
            }
            if (CommonTool.ConvertToBool(orderZhuoTaiDishRow["IsPackage"]))
            {
                dishName = "(套)" + dishName;
            }

            // A non-empty DishStatusDesc always wins, and its text is prefixed unchanged. "即 " is
            // added only when the status is blank and showJiForDish is on.
            if (base.param.showJiForDish && string.IsNullOrEmpty(orderZhuoTaiDishRow["DishStatusDesc"].ToString().Trim()))
            {
                dishName = "即 " + dishName;
            }
            else if (!string.IsNullOrEmpty(orderZhuoTaiDishRow["DishStatusDesc"].ToString().Trim()))
            {
                dishName = orderZhuoTaiDishRow["DishStatusDesc"].ToString() + " " + dishName;
            }


            // A null DishTZS or one that parses to zero adds nothing. Any other value must parse
            // as a decimal, and the raw text is shown as written.
            if (!object.Equals(orderZhuoTaiDishRow["DishTZS"], null) && decimal.Parse(orderZhuoTaiDishRow["DishTZS"].ToString()) != 0m)
            {
                dishName = dishName + "(" + orderZhuoTaiDishRow["DishTZS"].ToString() + "条/只)";
            }

            // showBlankSpaceInstead replaces the "n、" serial number with two spaces, so the name
            // is still indented.
            if (base.param.showSerialNumber)
            {
                if (base.param.showBlankSpaceInstead)
                {
                    dishName = "  " + dishName;
                }
                else
                {
                    dishName = (serialNum + 1).ToString() + "、" + dishName;
                }
            }

            // The quantity column counts gifts together with ordered items, and all three values
            // are multiplied by LianTaiNum when showDishTotalNumForLianTai is on.
            decimal dishNumAndZengSongNum = decimal.Parse(orderZhuoTaiDishRow["DishNum"].ToString()) + decimal.Parse(orderZhuoTaiDishRow["DishZengSongNum"].ToString());
            decimal dishZengSongNum = decimal.Parse(orderZhuoTaiDishRow["DishZengSongNum"].ToString());
            decimal dishPaidMoney = decimal.Parse(orderZhuoTaiDishRow["DishPaidMoney"].ToString());

            if (base.param.showDishTotalNumForLianTai)
            {
                dishNumAndZengSongNum *= LianTaiNum;
                dishZengSongNum *= LianTaiNum;
                dishPaidMoney *= LianTaiNum;
            }

            // Whether the gift text appears depends on the unscaled gift count being above 0, but
            // the text shows the scaled count. With 1 gift and LianTaiNum 3 it shows 3.
            // showZengSongNum off hides the gift text completely.
            string zengSongString = decimal.Parse(orderZhuoTaiDishRow["DishZengSongNum"].ToString()) > 0 ? "(含赠" + GetUnitFormatter(dishZengSongNum, orderZhuoTaiDishRow["UnitName"].ToString()) + ")" : "";
            if (!base.param.showZengSongNum)
            {
                zengSongString = "";
            }
            // There are three layouts: font 3 with 12/18/12 columns when big font and prices are
            // both on, 28/14 columns when prices are off, and font 1 with 26/9/7 columns
            // otherwise. A name wider than its column, as measured by GetStrLength, prints alone
            // on one line, followed by a number line with a blank name column.
            if (base.param.showBigFontPrint && base.param.showPrice)
            {
                int fontsize = 3;
                if (GetStrLength(dishName, fontsize) <= 12)
                {
                    // The quantity column contains the formatted count, then the gift text, then
                    // UnitName, so the unit name comes after the gift text.
                    zongDanText.Append(DanJu.GetPrintLine(FixStringLength(dishName, 12, fontsize) + FixLeftStringLength(GetUnitFormatter(dishNumAndZengSongNum, orderZhuoTaiDishRow["UnitName"].ToString()) + zengSongString + orderZhuoTaiDishRow["UnitName"].ToString(), 18, fontsize) + FixLeftStringLength(Formatter.DecimalFormatter(dishPaidMoney), 12, fontsize), 0, fontsize));
                }
                else
                {
                    zongDanText.Append(DanJu.GetPrintLine(dishName, 0, fontsize));
                    zongDanText.Append(DanJu.GetPrintLine(FixStringLength(" ", 12, fontsize) + FixLeftStringLength(GetUnitFormatter(dishNumAndZengSongNum, orderZhuoTaiDishRow["UnitName"].ToString()) + zengSongString + orderZhuoTaiDishRow["UnitName"].ToString(), 18, fontsize) + FixLeftStringLength(Formatter.DecimalFormatter(dishPaidMoney), 12, fontsize), 0, fontsize));
                }
            }
            else if (!base.param.showPrice)
            {
                int fontsize = base.param.showBigFontPrint ? 3 : 1;
                if (GetStrLength(dishName, fontsize) <= 28)
                {
                    string temp = FixStringLength(dishName, 28, fontsize) + FixLeftStringLength(GetUnitFormatter(dishNumAndZengSongNum, orderZhuoTaiDishRow["UnitName"].ToString()) + zengSongString + orderZhuoTaiDishRow["UnitName"].ToString(), 14, fontsize);

                    zongDanText.Append(DanJu.GetPrintLine(temp, 0, fontsize));
                }
                else
                {
                    zongDanText.Append(DanJu.GetPrintLine(dishName, 0, fontsize));
                    string temp = FixStringLength(" ", 28, fontsize) + FixLeftStringLength(GetUnitFormatter(dishNumAndZengSongNum, orderZhuoTaiDishRow["UnitName"].ToString()) + zengSongString + orderZhuoTaiDishRow["UnitName"].ToString(), 14, fontsize);

                    zongDanText.Append(DanJu.GetPrintLine(temp, 0, fontsize));
                }
            }
            else
            {
                if (GetStrLength(dishName, 1) <= 26)
                {
                    zongDanText.Append(DanJu.GetPrintLine(FixStringLength(dishName, 26, 1) + FixLeftStringLength(GetUnitFormatter(dishNumAndZengSongNum, orderZhuoTaiDishRow["UnitName"].ToString()) + zengSongString + orderZhuoTaiDishRow["UnitName"].ToString(), 9, 1) + FixLeftStringLength(Formatter.DecimalFormatter(dishPaidMoney), 7, 1), 0, 1));
                }
                else
                {
                    zongDanText.Append(DanJu.GetPrintLine(dishName, 0, 1));
                    zongDanText.Append(DanJu.GetPrintLine(FixStringLength(" ", 26, 1) + FixLeftStringLength(GetUnitFormatter(dishNumAndZengSongNum, orderZhuoTaiDishRow["UnitName"].ToString()) + zengSongString + orderZhuoTaiDishRow["UnitName"].ToString(), 9, 1) + FixLeftStringLength(Formatter.DecimalFormatter(dishPaidMoney), 7, 1), 0, 1));
                }
            }

            // With showNewLineForKWZF on, cooking methods and tastes are printed on a single line
            // of their own, joined by a comma and preceded by showZFKWPrefix. The line is skipped
            // when both are empty.
            if (base.param.showNewLineForKWZF)
            {
                //做法口味
                string tempStr = string.Empty;
                //做法
                if (!string.IsNullOrEmpty(orderZhuoTaiDishRow["ZuoFaNames"].ToString().Trim()))
                {
                    tempStr = orderZhuoTaiDishRow["ZuoFaNames"].ToString().Trim();
                }
                //口味
                if (!string.IsNullOrEmpty(orderZhuoTaiDishRow["KouWeiNames"].ToString().Trim()))
                {
                    tempStr += string.IsNullOrEmpty(tempStr) ? orderZhuoTaiDishRow["KouWeiNames"].ToString().Trim() : "," + orderZhuoTaiDishRow["KouWeiNames"].ToString().Trim();
                }
                if (!string.IsNullOrEmpty(tempStr))
                {
                    int tempFontSize = base.param.showBigFontPrint ? 3 : 1;
                    zongDanText.Append(DanJu.GetPrintLine(base.param.showZFKWPrefix + tempStr, 0, tempFontSize));
                }
            }
            // Memo6 entries are split on commas with empty pieces dropped, and each entry prints
            // on its own "(配)" line. "a,,b" gives two lines.
            string fenTeMsg = "";
            if (orderZhuoTaiDishRow.ContainsKey("Memo6") && !object.Equals(orderZhuoTaiDishRow["Memo6"], null) && !string.IsNullOrEmpty(orderZhuoTaiDishRow["Memo6"].ToString().Trim()))
            {
                fenTeMsg = orderZhuoTaiDishRow["Memo6"].ToString().Trim();
            }

            if (!string.IsNullOrEmpty(fenTeMsg))
            {
                int tempFontSize = base.param.showBigFontPrint ? 3 : 1;

                string[] msgs = fenTeMsg.Split(new Char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);

                foreach (var msg in msgs)
                {
                    zongDanText.Append(DanJu.GetPrintLine("(配)" + msg, 0, tempFontSize));
                }
            }

        }


        /// <summary>
        /// 输出菜品信息到String
        /// </summary>
        /// <param name="zongDanText"></param>
        /// <param name="orderPackageDishRow"></param>
        protected override void AddZongDanPackageDishPrintText(StringBuilder zongDanText, Dictionary<string, object> orderPackageDishRow, decimal packageNum)
        {
            // A package component has no serial number and no status prefix. Its name takes the
            // alias when enabled, and it is marked with a leading "*" instead of "(套)".
            string dishName = orderPackageDishRow["DishName"].ToString().Trim();
            if (base.param.showDishAlias)
            {
                dishName = dishName + " " + orderPackageDishRow["DishName2"].ToString().Trim();
            }
            if (!base.param.showNewLineForKWZF)
            {
                // A cooking-method or taste value of exactly "无" is skipped here as well as when
                // it is empty.
                if (!string.IsNullOrEmpty(orderPackageDishRow["ZuoFaNames"].ToString().Trim()) && orderPackageDishRow["ZuoFaNames"].ToString().Trim() != "无")
                {
                    dishName = dishName + "," + orderPackageDishRow["ZuoFaNames"].ToString().Trim();
                }
                if (!object.Equals(null, orderPackageDishRow["KouWeiNames"]) && !string.IsNullOrEmpty(orderPackageDishRow["KouWeiNames"].ToString().Trim()) && orderPackageDishRow["KouWeiNames"].ToString().Trim() != "无")
                {
                    dishName = dishName + "," + orderPackageDishRow["KouWeiNames"].ToString().Trim();
                }
            }
            dishName = "*" + dishName;
            if (!object.Equals(orderPackageDishRow["DishTZS"], null) && decimal.Parse(orderPackageDishRow["DishTZS"].ToString()) != 0m)
            {
                dishName = dishName + "(" + orderPackageDishRow["DishTZS"].ToString() + "条/只)";
            }

            // A component's count is multiplied by the parent count only when
            // showTaoCanDishTotalNum is on, and by LianTaiNum only when both flags are on. One
            // component with a parent count of 3 and LianTaiNum 2 shows 6.
            decimal dishNumAndZengSongNum = decimal.Parse(orderPackageDishRow["DishNum"].ToString()) + decimal.Parse(orderPackageDishRow["DishZengSongNum"].ToString());
            if (base.param.showTaoCanDishTotalNum)
            {
                dishNumAndZengSongNum *= packageNum;
            }
            if (base.param.showTaoCanDishTotalNum && base.param.showDishTotalNumForLianTai)
            {
                dishNumAndZengSongNum *= LianTaiNum;
            }
            // Component lines have no price. Where the parent line would show the price, there are
            // 10 blank narrow columns instead. In the normal-font layout the name column is 22
            // wide rather than 26.
            if (base.param.showBigFontPrint && base.param.showPrice)
            {
                int fontsize = 3;
                if (GetStrLength(dishName, fontsize) <= 12)
                {
                    zongDanText.Append(DanJu.GetPrintLine(FixStringLength(dishName, 12, fontsize) + FixLeftStringLength(GetUnitFormatter(dishNumAndZengSongNum, orderPackageDishRow["UnitName"].ToString()) + orderPackageDishRow["UnitName"].ToString(), 18, fontsize)
                        + FixLeftStringLength("", 10, 1), 12, fontsize));
                }
                else
                {
                    zongDanText.Append(DanJu.GetPrintLine(dishName, 0, fontsize));
                    zongDanText.Append(DanJu.GetPrintLine(FixStringLength(" ", 12, fontsize) + FixLeftStringLength(GetUnitFormatter(dishNumAndZengSongNum, orderPackageDishRow["UnitName"].ToString()) + orderPackageDishRow["UnitName"].ToString(), 18, fontsize)
                        + FixLeftStringLength("", 10, 1), 12, fontsize));
                }
            }
            else if (!base.param.showPrice)
            {
                int fontsize = base.param.showBigFontPrint ? 3 : 1;
                if (GetStrLength(dishName, fontsize) <= 28)
                {
                    string temp = FixStringLength(dishName, 28, fontsize) + FixLeftStringLength(GetUnitFormatter(dishNumAndZengSongNum, orderPackageDishRow["UnitName"].ToString()) + orderPackageDishRow["UnitName"].ToString(), 14, fontsize);
                    zongDanText.Append(DanJu.GetPrintLine(temp, 0, fontsize));
                }
                else
                {
                    zongDanText.Append(DanJu.GetPrintLine(dishName, 0, fontsize));
                    string temp = FixStringLength(" ", 28, fontsize) + FixLeftStringLength(GetUnitFormatter(dishNumAndZengSongNum, orderPackageDishRow["UnitName"].ToString()) + orderPackageDishRow["UnitName"].ToString(), 14, fontsize);
                    zongDanText.Append(DanJu.GetPrintLine(temp, 0, fontsize));
                }
            }
            else
            {
                // 22+8+10 columns give 40 here, against 42 for a parent dish line, so component
                // quantities end two columns further left.
                if (GetStrLength(dishName, 1) <= 22)
                {
                    zongDanText.Append(DanJu.GetPrintLine(FixStringLength(dishName, 22, 1) + FixLeftStringLength(GetUnitFormatter(dishNumAndZengSongNum, orderPackageDishRow["UnitName"].ToString()) + orderPackageDishRow["UnitName"].ToString(), 8, 1)
                        + FixLeftStringLength("", 10, 1), 0, 1));
                }
                else
                {
                    zongDanText.Append(DanJu.GetPrintLine(dishName, 0, 1));
                    zongDanText.Append(DanJu.GetPrintLine(FixStringLength(" ", 22, 1) + FixLeftStringLength(GetUnitFormatter(dishNumAndZengSongNum, orderPackageDishRow["UnitName"].ToString()) + orderPackageDishRow["UnitName"].ToString(), 8, 1)
                        + FixLeftStringLength("", 10, 1), 0, 1));
                }
            }
            if (base.param.showNewLineForKWZF)
            {
                //做法口味
                string tempStr = string.Empty;
                //做法
                if (!string.IsNullOrEmpty(orderPackageDishRow["ZuoFaNames"].ToString().Trim()) && orderPackageDishRow["ZuoFaNames"].ToString().Trim() != "无")
                {
                    tempStr = orderPackageDishRow["ZuoFaNames"].ToString().Trim();
                }
                //口味
                if (!object.Equals(null, orderPackageDishRow["KouWeiNames"]) && !string.IsNullOrEmpty(orderPackageDishRow["KouWeiNames"].ToString().Trim()) && orderPackageDishRow["KouWeiNames"].ToString().Trim() != "无")
                {
                    tempStr += string.IsNullOrEmpty(tempStr) ? orderPackageDishRow["KouWeiNames"].ToString().Trim() : "," + orderPackageDishRow["KouWeiNames"].ToString().Trim();
                }
                if (!string.IsNullOrEmpty(tempStr))
                {
                    int tempFontSize = base.param.showBigFontPrint ? 3 : 1;
                    zongDanText.Append(DanJu.GetPrintLine(base.param.showZFKWPrefix + tempStr, 0, tempFontSize));
                }
            }
            string fenTeMsg = "";
            if (orderPackageDishRow.ContainsKey("Memo6") && !object.Equals(orderPackageDishRow["Memo6"], null) && !string.IsNullOrEmpty(orderPackageDishRow["Memo6"].ToString().Trim()))
            {
                fenTeMsg = orderPackageDishRow["Memo6"].ToString().Trim();
            }

            if (!string.IsNullOrEmpty(fenTeMsg))
            {
                int tempFontSize = base.param.showBigFontPrint ? 3 : 1;

                string[] msgs = fenTeMsg.Split(new Char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);

                foreach (var msg in msgs)
                {
                    // Component "(配)" lines start with a space, which sets them off from the
                    // parent dish's own "(配)" lines.
                    zongDanText.Append(DanJu.GetPrintLine(" (配)" + msg, 0, tempFontSize));
                }
            }
        }

        /// <summary>
        /// 输出菜品信息到String
        /// </summary>
        /// <param name="zongDanText"></param>
        /// <param name="orderZhuoTaiDishRow"></param>
        protected override void AddZongDanDishPrintTextForZhaDai(StringBuilder zongDanText, Dictionary<string, object> orderZhuoTaiDishRow, int serialNum)
        {
            // The grouped-layout variant always uses font 1 and always prints a price column,
            // whatever showBigFontPrint and showPrice say. It does not add the alias, and it has
            // no blank-space option for the serial number.
            string dishName = orderZhuoTaiDishRow["DishName"].ToString().Trim();
            if (!base.param.showNewLineForKWZF)
            {
                //做法
                if (!string.IsNullOrEmpty(orderZhuoTaiDishRow["ZuoFaNames"].ToString().Trim()))
                {
                    dishName = dishName + "," + orderZhuoTaiDishRow["ZuoFaNames"].ToString().Trim();
                }
                //口味
                if (!string.IsNullOrEmpty(orderZhuoTaiDishRow["KouWeiNames"].ToString().Trim()))
                {
                    dishName = dishName + "," + orderZhuoTaiDishRow["KouWeiNames"].ToString().Trim();
                }
            }
            if (CommonTool.ConvertToBool(orderZhuoTaiDishRow["IsPackage"]))
            {
                dishName = "(套)" + dishName;
            }

            // Here Memo6 entries are appended to the name with commas instead of getting "(配)"
            // lines. That happens before the status prefix and the TZS suffix are added, so "Fish"
            // with Memo6 "a,b" and DishTZS 2 becomes "Fish,a,b(2条/只)".
            string fenTeMsg = "";
            if (orderZhuoTaiDishRow.ContainsKey("Memo6") && !object.Equals(orderZhuoTaiDishRow["Memo6"], null) && !string.IsNullOrEmpty(orderZhuoTaiDishRow["Memo6"].ToString().Trim()))
            {
                fenTeMsg = orderZhuoTaiDishRow["Memo6"].ToString().Trim();
            }

            if (!string.IsNullOrEmpty(fenTeMsg))
            {
                string[] msgs = fenTeMsg.Split(new Char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);

                foreach (var msg in msgs)
                {
                    dishName = dishName + "," + msg;
                }
            }

            if (base.param.showJiForDish && string.IsNullOrEmpty(orderZhuoTaiDishRow["DishStatusDesc"].ToString().Trim()))
            {
                dishName = "即 " + dishName;
            }
            else if (!string.IsNullOrEmpty(orderZhuoTaiDishRow["DishStatusDesc"].ToString().Trim()))
            {
                dishName = orderZhuoTaiDishRow["DishStatusDesc"].ToString() + " " + dishName;
            }


            if (!object.Equals(orderZhuoTaiDishRow["DishTZS"], null) && decimal.Parse(orderZhuoTaiDishRow["DishTZS"].ToString()) != 0m)
            {
                dishName = dishName + "(" + orderZhuoTaiDishRow["DishTZS"].ToString() + "条/只)";
            }

            if (base.param.showSerialNumber)
            {
                dishName = (serialNum + 1).ToString() + "、" + dishName;
            }

            // The counts and money follow the same LianTaiNum scaling and gift rule as
            // AddZongDanDishPrintText, so grouped and ungrouped slips show the same numbers.
            decimal dishNumAndZengSongNum = decimal.Parse(orderZhuoTaiDishRow["DishNum"].ToString()) + decimal.Parse(orderZhuoTaiDishRow["DishZengSongNum"].ToString());
            decimal dishZengSongNum = decimal.Parse(orderZhuoTaiDishRow["DishZengSongNum"].ToString());
            decimal dishPaidMoney = decimal.Parse(orderZhuoTaiDishRow["DishPaidMoney"].ToString());

            if (base.param.showDishTotalNumForLianTai)
            {
                dishNumAndZengSongNum *= LianTaiNum;
                dishZengSongNum *= LianTaiNum;
                dishPaidMoney *= LianTaiNum;
            }

            string zengSongString = decimal.Parse(orderZhuoTaiDishRow["DishZengSongNum"].ToString()) > 0 ? "(含赠" + GetUnitFormatter(dishZengSongNum, orderZhuoTaiDishRow["UnitName"].ToString()) + ")" : "";
            if (!base.param.showZengSongNum)
            {
                zengSongString = "";
            }

            byte fontSize = 1;

            // The quantity column starts with "x" and does not append UnitName, which leaves the
            // 26/9/7 columns free for the count and the gift text.
            if (GetStrLength(dishName, fontSize) <= 26)
            {
                zongDanText.Append(DanJu.GetPrintLine(FixStringLength(dishName, 26, fontSize) + FixLeftStringLength("x" + GetUnitFormatter(dishNumAndZengSongNum, orderZhuoTaiDishRow["UnitName"].ToString()) + zengSongString, 9, fontSize) + FixLeftStringLength(Formatter.DecimalFormatter(dishPaidMoney), 7, fontSize), 0, fontSize));
            }
            else
            {
                zongDanText.Append(DanJu.GetPrintLine(dishName, 0, fontSize));
                zongDanText.Append(DanJu.GetPrintLine(FixStringLength(" ", 26, fontSize) + FixLeftStringLength("x" + GetUnitFormatter(dishNumAndZengSongNum, orderZhuoTaiDishRow["UnitName"].ToString()) + zengSongString, 9, fontSize) + FixLeftStringLength(Formatter.DecimalFormatter(dishPaidMoney), 7, fontSize), 0, fontSize));
            }

            // The separate cooking-method and taste line always uses font 1, matching the fixed
            // font of the dish line above it.
            if (base.param.showNewLineForKWZF)
            {
                //做法口味
                string tempStr = string.Empty;
                //做法
                if (!string.IsNullOrEmpty(orderZhuoTaiDishRow["ZuoFaNames"].ToString().Trim()))
                {
                    tempStr = orderZhuoTaiDishRow["ZuoFaNames"].ToString().Trim();
                }
                //口味
                if (!string.IsNullOrEmpty(orderZhuoTaiDishRow["KouWeiNames"].ToString().Trim()))
                {
                    tempStr += string.IsNullOrEmpty(tempStr) ? orderZhuoTaiDishRow["KouWeiNames"].ToString().Trim() : "," + orderZhuoTaiDishRow["KouWeiNames"].ToString().Trim();
                }
                if (!string.IsNullOrEmpty(tempStr))
                {
                    int tempFontSize = 1;
                    zongDanText.Append(DanJu.GetPrintLine(base.param.showZFKWPrefix + tempStr, 0, tempFontSize));
                }
            }
        }


        /// <summary>
        /// 输出菜品信息到String
        /// </summary>
        /// <param name="zongDanText"></param>
        /// <param name="orderPackageDishRow"></param>
        protected override void AddZongDanPackageDishPrintTextForZhaDai(StringBuilder zongDanText, Dictionary<string, object> orderPackageDishRow, decimal packageNum)
        {
            // The grouped component line adds its Memo6 entries to the name before the "*" prefix
            // is put in front. "Rice" with Memo6 "a" becomes "*Rice,a".
            string dishName = orderPackageDishRow["DishName"].ToString().Trim();
            if (!base.param.showNewLineForKWZF)
            {
                if (!string.IsNullOrEmpty(orderPackageDishRow["ZuoFaNames"].ToString().Trim()) && orderPackageDishRow["ZuoFaNames"].ToString().Trim() != "无")
                {
                    dishName = dishName + "," + orderPackageDishRow["ZuoFaNames"].ToString().Trim();
                }
                if (!object.Equals(null, orderPackageDishRow["KouWeiNames"]) && !string.IsNullOrEmpty(orderPackageDishRow["KouWeiNames"].ToString().Trim()) && orderPackageDishRow["KouWeiNames"].ToString().Trim() != "无")
                {
                    dishName = dishName + "," + orderPackageDishRow["KouWeiNames"].ToString().Trim();
                }
            }

            string fenTeMsg = "";
            if (orderPackageDishRow.ContainsKey("Memo6") && !object.Equals(orderPackageDishRow["Memo6"], null) && !string.IsNullOrEmpty(orderPackageDishRow["Memo6"].ToString().Trim()))
            {
                fenTeMsg = orderPackageDishRow["Memo6"].ToString().Trim();
            }

            if (!string.IsNullOrEmpty(fenTeMsg))
            {
                string[] msgs = fenTeMsg.Split(new Char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);

                foreach (var msg in msgs)
                {
                    dishName = dishName + "," + msg;
                }
            }
            dishName = "*" + dishName;
            if (!object.Equals(orderPackageDishRow["DishTZS"], null) && decimal.Parse(orderPackageDishRow["DishTZS"].ToString()) != 0m)
            {
                dishName = dishName + "(" + orderPackageDishRow["DishTZS"].ToString() + "条/只)";
            }

            // The scaling matches AddZongDanPackageDishPrintText: the parent count is applied only
            // with showTaoCanDishTotalNum, and LianTaiNum only when that flag and
            // showDishTotalNumForLianTai are both on.
            decimal dishNumAndZengSongNum = decimal.Parse(orderPackageDishRow["DishNum"].ToString()) + decimal.Parse(orderPackageDishRow["DishZengSongNum"].ToString());
            if (base.param.showTaoCanDishTotalNum)
            {
                dishNumAndZengSongNum *= packageNum;
            }
            if (base.param.showTaoCanDishTotalNum && base.param.showDishTotalNumForLianTai)
            {
                dishNumAndZengSongNum *= LianTaiNum;
            }
            // The quantity gets an "x" prefix in 8 columns after a 22-column name and before 10
            // blank columns, all in font 1. A longer name gets its own line first.
            if (GetStrLength(dishName, 1) <= 22)
            {
                zongDanText.Append(DanJu.GetPrintLine(FixStringLength(dishName, 22, 1) + FixLeftStringLength("x" + GetUnitFormatter(dishNumAndZengSongNum, orderPackageDishRow["UnitName"].ToString()), 8, 1) + FixLeftStringLength("", 10, 1), 0, 1));
            }
            else
            {
                zongDanText.Append(DanJu.GetPrintLine(dishName, 0, 1));
                zongDanText.Append(DanJu.GetPrintLine(FixStringLength(" ", 22, 1) + FixLeftStringLength("x" + GetUnitFormatter(dishNumAndZengSongNum, orderPackageDishRow["UnitName"].ToString()), 8, 1) + FixLeftStringLength("", 10, 1), 0, 1));
            }

            // Values of exactly "无" are skipped here too, and the line uses font 1 like the rest
            // of the grouped layout.
            if (base.param.showNewLineForKWZF)
            {
                //做法口味
                string tempStr = string.Empty;
                //做法
                if (!string.IsNullOrEmpty(orderPackageDishRow["ZuoFaNames"].ToString().Trim()) && orderPackageDishRow["ZuoFaNames"].ToString().Trim() != "无")
                {
                    tempStr = orderPackageDishRow["ZuoFaNames"].ToString().Trim();
                }
                //口味
                if (!object.Equals(null, orderPackageDishRow["KouWeiNames"]) && !string.IsNullOrEmpty(orderPackageDishRow["KouWeiNames"].ToString().Trim()) && orderPackageDishRow["KouWeiNames"].ToString().Trim() != "无")
                {
                    tempStr += string.IsNullOrEmpty(tempStr) ? orderPackageDishRow["KouWeiNames"].ToString().Trim() : "," + orderPackageDishRow["KouWeiNames"].ToString().Trim();
                }
                if (!string.IsNullOrEmpty(tempStr))
                {
                    int tempFontSize = 1;
                    zongDanText.Append(DanJu.GetPrintLine(base.param.showZFKWPrefix + tempStr, 0, tempFontSize));
                }
            }
        }

    }
}
