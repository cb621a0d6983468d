/*
 * Builds the print text for one table order on the 五十八毫米 paper type, overriding the base generator
 * and its four dish-line writers. Generate reads the table row, its order row and any
 * delivery-address row with SQL strings whose values pass through EscapeSqlValue. It then appends
 * header lines, the dish body, the total, remarks and footer into one StringBuilder, and repeats
 * that text GetZongDanNum() times. The dish body is grouped by a Memo3 or Memo8 remark key,
 * grouped by dish type, or printed as a flat list. The remark path calls the ForZhaDai writers,
 * and all four writers read the shared param options and LianTaiNum, which Generate normalizes
 * first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Print
{
    /// <summary>
    /// Relies on inherited members such as param, LianTaiNum, SongDanUser, ExecuteQuery and the
    /// Fix...Length padders; this subclass sets the paper type and supplies its own layout through
    /// the overrides below.
    /// </summary>
    public class ZhiZuoZongDan58 : ZhiZuoZongDan
    {
         /// <summary>
        /// 构造函数
        /// </summary>
        public  ZhiZuoZongDan58():base()
        {
            // Runs after the base constructor, so either constructor leaves the same paper type in
            // place.
            paperType = E_PAPER_TYPE.五十八毫米;
        }

         /// <summary>
        /// 带数据库命令的构造函数
        /// </summary>
        /// <param name="cmd"></param>
        public ZhiZuoZongDan58(IDbCommand cmd)
            : base(cmd)
        {
            // The command goes to the base constructor unchanged; only the paper type differs from
            // the base.
            paperType = E_PAPER_TYPE.五十八毫米;
        }

        #region 重载
        /// <summary>
        /// 获得单据参数
        /// </summary>
        /// <returns></returns>
        protected override string GetDanJuParam()
        {
            // Reads the system config entry named ZhiZuoZongDan58, and returns an empty string
            // when it is not set.
            return Settings.GetSystemConfig("ZhiZuoZongDan58", "");
        }


        /// <summary>
        /// 生成指定台为制作单
        /// </summary>
        /// <param name="orderzhuotaiid"></param>
        /// <param name="orderDishList">根据菜品类别排序的</param>
        /// <param name="orderPackageDishList"></param>
        /// <param name="paramSerialNum"></param>
        /// <returns></returns>
        public override string Generate(string orderzhuotaiid, List<Dictionary<string, object>> orderDishList, List<Dictionary<string, object>> orderPackageDishList, string paramSerialNum)
        {
            #region 获取菜品参数
            // A null option is replaced here, before any writer reads it. A null flag becomes
            // false, except showDishTypeMoney and showZengSongNum, which become true. Null string
            // options become "1" for selTableAlignment, "0" for showTimeFont and "" for
            // showZFKWPrefix. Later int.Parse and Convert.ToInt32 calls on these strings rely on
            // these defaults.
            param.showDishTypeName = param.showDishTypeName != null && param.showDishTypeName;
            param.showDishTypeMoney = param.showDishTypeMoney == null || param.showDishTypeMoney;
            param.showDishAlias = param.showDishAlias != null && param.showDishAlias;
            param.showCallNumberCode = param.showCallNumberCode != null && param.showCallNumberCode;
            param.showAddDishBigFont = param.showAddDishBigFont != null && param.showAddDishBigFont;
            param.selTableAlignment = param.selTableAlignment == null ? "1" : param.selTableAlignment;
            param.showBlankSpaceInstead = param.showBlankSpaceInstead != null && param.showBlankSpaceInstead;
            param.showZengSongNum = param.showZengSongNum == null || param.showZengSongNum;
            param.showAllZhuoNameForLianTai = param.showAllZhuoNameForLianTai != null && param.showAllZhuoNameForLianTai;
            param.showBottomZhuoTai = param.showBottomZhuoTai != null && param.showBottomZhuoTai;
            param.showZhuoTaiForFourCorners = param.showZhuoTaiForFourCorners != null && param.showZhuoTaiForFourCorners;
            param.showTimeFont = param.showTimeFont == null ? "0" : param.showTimeFont;
            param.showZFKWPrefix = param.showZFKWPrefix == null ? "" : param.showZFKWPrefix;
            param.showDishTotalNumForLianTai = param.showDishTotalNumForLianTai != null && param.showDishTotalNumForLianTai;
            param.showOrderCodeBigger = param.showOrderCodeBigger != null && param.showOrderCodeBigger;

            // The printing steps below use these filtered lists. The type-order list and the
            // gift-reason table are still built from the unfiltered orderDishList.
            List<Dictionary<string, object>> mainDishList = GetMainDishList(orderDishList);
            List<Dictionary<string, object>> mainPackageDishList = GetMainDishList(orderPackageDishList);


            // Both lists pass through handleOrderDishName2 before type sorting, so the sort works
            // on the already renamed rows.
            if (param.showDishAlias)
            {
                mainDishList = handleOrderDishName2(mainDishList);
                mainPackageDishList = handleOrderDishName2(mainPackageDishList);
            }

            // Either option triggers the type-based reordering; package children go through their
            // own handler, not HandleOrderDishListBaseType.
            if (param.showCaiPinTypeSort || param.showDishTypeName)
            {
                mainDishList = HandleOrderDishListBaseType(mainDishList);
                mainPackageDishList = handleOrderPackageDishListBaseType(mainPackageDishList);
            }

            #endregion

            #region 获取台位信息基础数据
            // The table UID is quoted after EscapeSqlValue. If no row comes back, the whole result
            // is an empty string, so no copies and no cut command are produced.
            string sqlzhuotai = "SELECT * FROM OrderZhuoTai with(nolock) WHERE UID='" + EscapeSqlValue(orderzhuotaiid) + "'";
            DataTable ds_zhuotai = ExecuteQuery(sqlzhuotai, null);
            if (ds_zhuotai.Rows.Count <= 0)
            {
                return "";
            }

            // Starts as an empty table, so the gift-reason writer always gets a table object. It
            // is filled from the full orderDishList only when showZengSongReson is on.
            DataTable dtZengSongReson = new DataTable();
            if (param.showZengSongReson)
            {
                dtZengSongReson = GetDishZengSongReson(orderDishList);
            }
            //获取当前台
            DataRow zhuoTaiRow = ds_zhuotai.Rows[0];
            // Only the first table row is used. Its OrderID selects the order row, the
            // delivery-address rows, the linked-table names and the QR content.
            string orderid = zhuoTaiRow["OrderID"].ToString();
            string queryDingDan = "SELECT * FROM OrderInfo with(nolock) WHERE UID='" + EscapeSqlValue(orderid) + "'";
            // A table row whose order row is missing also yields an empty string, before anything
            // is written.
            DataTable ds_dding = ExecuteQuery(queryDingDan, null);
            if (ds_dding.Rows.Count <= 0)
            {
                return "";
            }

            #endregion

            #region  获得订单基础信息
            //外卖的预计送达
            bool isPreOrder = false;
            // Delivery data is optional. With no address row, isPreOrder stays false,
            // yujiSongDaTime stays empty and the remark grouping below reads Memo8.
            String waimaiYuJi = "SELECT * FROM OrderWaiMaiAddress with(nolock) WHERE OrderId = '" + EscapeSqlValue(orderid) + "'";
            DataTable ds_waimai = ExecuteQuery(waimaiYuJi, null);
            String yujiSongDaTime = "";
            if (ds_waimai.Rows.Count > 0)
            {
                #region 预计送达
                isPreOrder = false;
                try
                {
                    // Bak4 is Base64 text decoded to a JSON dictionary, and its IsPre entry is
                    // converted to a boolean. An empty Bak4 counts as true. Any failure to decode,
                    // parse or find IsPre is caught and ignored, which leaves isPreOrder false.
                    string strisPreOrderInfo = ds_waimai.Rows[0]["Bak4"].ToString();
                    isPreOrder = string.IsNullOrEmpty(strisPreOrderInfo) || Convert.ToBoolean(JsonTool.ToDictionary(EncryptorManager.DecodeBase64(strisPreOrderInfo))["IsPre"].ToString());
                }
                catch (Exception ex)
                {

                }
                try
                {
                    // Only Source values 11, 12, 0 and 1 produce an arrival text. When isPreOrder
                    // is true, ArriveTime gets its 'T' replaced by a space and is shown as MM-dd
                    // HH:mm; otherwise the fixed 立即送达 text is used. A conversion error is caught,
                    // so yujiSongDaTime stays empty and no arrival line prints.
                    string xiedanType = ds_waimai.Rows[0]["Source"].ToString();
                    if ("11".Equals(xiedanType) || "12".Equals(xiedanType) || "0".Equals(xiedanType) || "1".Equals(xiedanType))
                    {
                        yujiSongDaTime = isPreOrder ? Convert.ToDateTime(ds_waimai.Rows[0]["ArriveTime"].ToString().Replace('T', ' ')).ToString("MM-dd HH:mm") : "立即送达";
                    }
                }
                catch (Exception ex)
                {
                }
                #endregion
            }



            // Everything appended to zongDanText forms one copy; copies are made only at the very
            // end.
            DataRow dingdanRow = ds_dding.Rows[0];
            StringBuilder zongDanText = new StringBuilder();
            #region 台位
            //台牌为小程序联台时顶部显示台位信息
            if (param.showZhuoTaiForFourCorners && !param.showAllZhuoNameForLianTai)
            {
                // Four-corner mode puts the table name twice on one line, fitted to width 16 by
                // FixRightStringLength and then FixLeftStringLength at the ztFont size. The same
                // line is repeated near the bottom, and both are skipped when all linked table
                // names are shown.
                zongDanText.Append(DanJu.GetPrintLine(FixRightStringLength(zhuoTaiRow["ZhuoTaiName"].ToString(), 16, int.Parse(param.ztFont)) + FixLeftStringLength(zhuoTaiRow["ZhuoTaiName"].ToString(), 16, int.Parse(param.ztFont)), TypeAlignDef.Align_Left, int.Parse(param.ztFont)));
                zongDanText.Append(PrintBlank());
            }
            // The title comes before the optional order index and the table line, so the
            // four-corner line is the only thing printed above it.
            GenerateDanJuTitleName(zongDanText);
            // When the IsGenerateOrderCodeForWebOrder config equals "1", GetOrderIndex output for
            // this OrderCode follows the title.
            if (string.Equals(Settings.GetSystemConfig("IsGenerateOrderCodeForWebOrder", "0"), "1"))
            {
                zongDanText.Append(GetOrderIndex(dingdanRow["OrderCode"].ToString()));
            }
            string strzhuotai = "";
            // Computed even when unused, because both the top and the bottom table lines may need
            // it. The boolean argument is true only when LianTaiNum is above 1.
            string allZhuoTaiNameForLianTai = GetAllZhuoTaiNameForLianTai(orderid, LianTaiNum > 1, zhuoTaiRow["ZhuoTaiName"].ToString());
            if (param.showAllZhuoNameForLianTai)
            {
                // selTableAlignment and ztFont are parsed on every use; a non-numeric ztFont makes
                // int.Parse throw here.
                zongDanText.Append(DanJu.GetPrintLine(allZhuoTaiNameForLianTai, int.Parse(param.selTableAlignment), int.Parse(param.ztFont)));
            }
            else
            {
                zongDanText.Append(DanJu.GetPrintLine(zhuoTaiRow["ZhuoTaiName"].ToString(), int.Parse(param.selTableAlignment), int.Parse(param.ztFont)));
            }

            // The ×N line appears only for more than one linked table when quantities are not
            // multiplied. With showDishTotalNumForLianTai the multiplied figures take its place.
            if (LianTaiNum > 1 && !param.showDishTotalNumForLianTai)
                zongDanText.Append(DanJu.GetPrintLine("联台：×" + LianTaiNum + "席", 1, int.Parse(param.ztFont)));
            strzhuotai = zhuoTaiRow["ZTPeopleNum"].ToString();
            // Sets the shared SongDanUser field from the first main dish's SongDanUserName. An
            // empty list, a missing key or a null value gives an empty string, and the header
            // lines below read the field.
            SongDanUser = mainDishList.Count > 0 && mainDishList[0].ContainsKey("SongDanUserName") && !object.Equals(mainDishList[0]["SongDanUserName"], null) ? mainDishList[0]["SongDanUserName"].ToString() : "";

            #endregion
            zongDanText.Append(PrintSeparatedLine());
            if (param.showZhangDanHao)
            {
                if (param.showOrderCodeBigger)
                {
                    // Splits OrderCode into all but its last four characters, printed plainly, and
                    // the last four, passed through GetAnotherPrintCmd with 3, followed by
                    // paramSerialNum the same way. For OrderCode A10012345 the line holds
                    // 单号：A1001, then 2345, then the serial number. An OrderCode shorter than four
                    // characters makes Substring throw.
                    zongDanText.Append(DanJu.GetPrintLine("单号：" + dingdanRow["OrderCode"].ToString().Substring(0, dingdanRow["OrderCode"].ToString().Length - 4) + GetAnotherPrintCmd(dingdanRow["OrderCode"].ToString().Substring(dingdanRow["OrderCode"].ToString().Length - 4, 4), (int)TypeAlignDef.Align_Left, 3) + GetAnotherPrintCmd(paramSerialNum, (int)TypeAlignDef.Align_Left, 3), TypeAlignDef.Align_Left, 0));
                }
                else
                {
                    // The whole OrderCode is printed plainly, and only paramSerialNum goes through
                    // GetAnotherPrintCmd.
                    zongDanText.Append(DanJu.GetPrintLine("单号：" + dingdanRow["OrderCode"].ToString() + GetAnotherPrintCmd(paramSerialNum, (int)TypeAlignDef.Align_Left, 3), TypeAlignDef.Align_Left, 0));
                }
            }
            // The three branches cover count with sender, count alone and sender alone. With both
            // flags off, neither line is printed.
            if (param.showPeople && param.showCashier)
            {
                zongDanText.Append(DanJu.GetPrintLine("人数：" + strzhuotai + " 送单人：" + (string.IsNullOrEmpty(SongDanUser) ? "" : SongDanUser), TypeAlignDef.Align_Left, 0));
            }
            else if (param.showPeople && !param.showCashier)
            {
                zongDanText.Append(DanJu.GetPrintLine("人数：" + strzhuotai, TypeAlignDef.Align_Left, 0));
            }
            else if (!param.showPeople && param.showCashier)
            {
                zongDanText.Append(DanJu.GetPrintLine("送单人：" + (string.IsNullOrEmpty(SongDanUser) ? "" : SongDanUser), TypeAlignDef.Align_Left, 0));
            }
            if (param.showPrintTime)
            {
                // Uses the local clock at print time. showTimeFont is "0" when it was null, but
                // any non-numeric value makes Convert.ToInt32 throw.
                zongDanText.Append(DanJu.GetPrintLine("打印时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), TypeAlignDef.Align_Left, Convert.ToInt32(param.showTimeFont)));
            }

            // The ZhuoTaiDesc column may be absent from the result, so its existence is checked
            // before the value is read; whitespace-only text counts as no remark.
            var showZhuoTaiDesc = zhuoTaiRow.Table.Columns.Contains("ZhuoTaiDesc") && !string.IsNullOrWhiteSpace(zhuoTaiRow["ZhuoTaiDesc"].ToString());
            if (showZhuoTaiDesc)
            {
                zongDanText.Append(DanJu.GetPrintLine("备注：" + zhuoTaiRow["ZhuoTaiDesc"].ToString().Trim(), TypeAlignDef.Align_Left, 3));
            }


            // Non-empty only when a delivery row with a qualifying Source was found and its text
            // was set without error.
            if (yujiSongDaTime != "")
            {
                zongDanText.Append(DanJu.GetPrintLine("预计送达时间:" + yujiSongDaTime, Com.Dalvedex.Print.TypeAlignDef.Align_Left, 1));
            }
            // The separator closes the header only if a detail line could have printed. The
            // arrival-time line alone does not trigger it.
            if ((param.showZhangDanHao || param.showPeople || param.showCashier || param.showPrintTime) || showZhuoTaiDesc)//单号、人数、收银员、打印时间、台位备注
            {
                zongDanText.Append(PrintSeparatedLine());
            }

            #endregion

            #region 菜品
            // Running count of main-dish quantity, ordered plus gifted, summed on whichever body
            // path runs. Package children never add to it, and the 合计 line prints it.
            decimal childDishNumSum = 0;
            // Remark keys used as group headers. While it stays empty, the body is printed by type
            // or as a flat list.
            List<string> delList = new List<string>();
            #region 按备注分组
            bool isMeiTuanCaiPinDan = false;
            bool isHaveOtherCaiPinList = false;
            bool isMeiTuanSource = false;
            //带备注的外卖订单，按照备注分组打印

            if (ds_waimai.Rows.Count > 0)
            {
                // For Source 11 or 12 the key comes from Memo3. Each distinct key that is not
                // blank and not ('') is stored once, and a blank or ('') value flags an ungrouped
                // dish. Memo3 values B, A, blank, B give delList A, B, then the empty key.
                if ("11".Equals(ds_waimai.Rows[0]["Source"].ToString()) || "12".Equals(ds_waimai.Rows[0]["Source"].ToString()))
                {
                    isMeiTuanSource = true;
                    for (int i = 0; i < mainDishList.Count; i++)
                    {
                        Dictionary<string, object> rowDish = mainDishList[i];
                        string cpDesc = rowDish.ContainsKey("Memo3") && !object.Equals(rowDish["Memo3"], null) ? rowDish["Memo3"].ToString() : "";

                        if (!string.IsNullOrEmpty(cpDesc.Trim()) && !"('')".Equals(cpDesc) && !delList.Contains(cpDesc))
                        {
                            delList.Add(cpDesc);
                        }
                        if (string.IsNullOrEmpty(cpDesc.Trim()) || "('')".Equals(cpDesc))
                        {
                            // Any dish without a usable key means a trailing empty group is needed
                            // to print it.
                            isHaveOtherCaiPinList = true;
                        }
                    }

                    if (delList.Count > 0)
                    {
                        // Only this Memo3 path sorts its keys; the empty key is added after
                        // sorting, so it always comes last.
                        delList.Sort();
                        if (isHaveOtherCaiPinList)
                        {
                            delList.Add("");
                        }
                        // Set only when real Memo3 keys exist; it makes the printing loop read
                        // Memo3 instead of Memo8.
                        isMeiTuanCaiPinDan = true;
                    }
                }
            }
            // Any other source, or no delivery row, groups by Memo8 with the same blank and ('')
            // rules, but keys keep first-seen order. A Source of 11 or 12 whose Memo3 values are
            // all blank skips this block and prints by type or as a flat list.
            if (!isMeiTuanSource)
            {
                for (int i = 0; i < mainDishList.Count; i++)
                {
                    Dictionary<string, object> rowDish = mainDishList[i];
                    string cpDesc = rowDish.ContainsKey("Memo8") && !object.Equals(rowDish["Memo8"], null) ? rowDish["Memo8"].ToString() : "";
                    if (!string.IsNullOrEmpty(cpDesc.Trim()) && !"('')".Equals(cpDesc) && !delList.Contains(cpDesc))
                    {
                        delList.Add(cpDesc);
                    }
                    if (string.IsNullOrEmpty(cpDesc.Trim()) || "('')".Equals(cpDesc))
                    {
                        isHaveOtherCaiPinList = true;
                    }
                }

                // The empty key is added only when at least one real key exists, so an order with
                // no remarks keeps delList empty.
                if (delList.Count > 0 & isHaveOtherCaiPinList)
                {
                    delList.Add("");
                }
            }
            #endregion
            if (delList.Count <= 0)
            {
                if (param.showDishTypeName)
                {
                    List<string> orderTypeIDList = null;
                    try
                    {
                        // Type IDs are ordered by PrintOrder over the full orderDishList, then
                        // de-duplicated, keeping the first occurrence of each.
                        orderTypeIDList = orderDishList.OrderBy(p => Convert.ToInt32(p["PrintOrder"].ToString())).ToList().Select(p => p["DishTypeID"] as string).Distinct().ToList();
                    }
                    catch (Exception ex)
                    {
                        // If any PrintOrder cannot be converted, the error is logged and the IDs
                        // fall back to first-appearance order.
                        Log.WriteLog("ZhiZuoZongDan58 generate():\r\n" + ex.ToString());
                        orderTypeIDList = orderDishList.Select(p => p["DishTypeID"] as string).Distinct().ToList();
                    }
                    // Not reset per type, so numbering runs across groups: two dishes of the first
                    // type and one of the second are numbered 1, 2, 3.
                    var serialIndex = 0;
                    for (int index = 0; index < orderTypeIDList.Count; index++)
                    {
                        // Dishes are taken from the filtered, reordered mainDishList, while the
                        // type IDs came from orderDishList.
                        List<Dictionary<string, object>> filterDishInfo = GetDishInfoByTypeID(mainDishList, orderTypeIDList[index]);
                        decimal typeMoneyTotal = 0;
                        string dishTypeName = string.Empty;
                        for (int childIndex = 0; childIndex < filterDishInfo.Count; childIndex++)
                        {
                            // The header name is taken from the last dish in the group, and the
                            // money is the sum of DishPaidMoney over the group.
                            dishTypeName = filterDishInfo[childIndex]["DishTypeName"] as string;
                            typeMoneyTotal += Convert.ToDecimal(filterDishInfo[childIndex]["DishPaidMoney"]);
                        }
                        if (param.showDishTotalNumForLianTai)
                        {
                            // Two dishes of 12.5 and 30 give 42.5; with LianTaiNum 3 the header
                            // shows 127.5.
                            typeMoneyTotal = typeMoneyTotal * LianTaiNum;
                        }
                        if (param.showDishTypeMoney)
                        {
                            // showDishTypeMoney defaults to true, so the sum appears unless the
                            // option is explicitly false.
                            zongDanText.Append(DanJu.GetPrintLine("-----(" + dishTypeName + "  " + Formatter.DecimalFormatter(typeMoneyTotal) + ")-----", 1, 0));
                        }
                        else
                        {
                            zongDanText.Append(DanJu.GetPrintLine("-----(" + dishTypeName + ")-----", 1, 0));
                        }

                        for (int childIndex = 0; childIndex < filterDishInfo.Count; childIndex++)
                        {
                            Dictionary<string, object> row = filterDishInfo[childIndex];
                            // Only the parent row's ordered plus gifted quantity is counted here;
                            // its children are not.
                            childDishNumSum = childDishNumSum + decimal.Parse(row["DishNum"].ToString()) + decimal.Parse(row["DishZengSongNum"].ToString());
                            if (CommonTool.ConvertToBool(row["IsPackage"]))
                            {
                                // The package row prints first, then its gift reason and spacing,
                                // then its children, so children always sit under their parent.
                                AddZongDanDishPrintText(zongDanText, row, serialIndex);
                                GetZhiZuoDanDishZengSongResonPrintText(zongDanText, dtZengSongReson, row["UID"].ToString(), param.showBigFontPrint ? 3 : 1, param.showZengSongReson);
                                addDishBlank(zongDanText);

                                List<Dictionary<string, object>> packageDishInfo = new List<Dictionary<string, object>>();
                                foreach (Dictionary<string, object> item in mainPackageDishList)
                                {
                                    // Children are package rows whose OrderZhuoTaiDishID equals
                                    // this row's UID. Each is scaled by the parent's ordered plus
                                    // gifted count, for example 2 ordered and 1 gifted gives 3.
                                    if (item["OrderZhuoTaiDishID"].ToString().Equals(row["UID"].ToString()))
                                    {
                                        packageDishInfo.Add(item);
                                    }
                                }

                                for (int childpackageIndex = 0; childpackageIndex < packageDishInfo.Count; childpackageIndex++)
                                {
                                    Dictionary<string, object> rowPackageDish = packageDishInfo[childpackageIndex];
                                    AddZongDanPackageDishPrintText(zongDanText, rowPackageDish, decimal.Parse(row["DishNum"].ToString()) + decimal.Parse(row["DishZengSongNum"].ToString()));
                                    addDishBlank(zongDanText);
                                }
                            }
                            else
                            {
                                AddZongDanDishPrintText(zongDanText, row, serialIndex);
                                GetZhiZuoDanDishZengSongResonPrintText(zongDanText, dtZengSongReson, row["UID"].ToString(), param.showBigFontPrint ? 3 : 1, param.showZengSongReson);
                                addDishBlank(zongDanText);
                            }
                            // Advances once per main dish; package children take no number.
                            serialIndex++;
                        }
                    }
                }
                else
                {
                    // Flat list: the loop index is the serial number, so numbering follows
                    // mainDishList order.
                    for (int i = 0; i < mainDishList.Count(); i++)
                    {
                        Dictionary<string, object> row = mainDishList[i];
                        childDishNumSum = childDishNumSum + decimal.Parse(row["DishNum"].ToString()) + decimal.Parse(row["DishZengSongNum"].ToString());
                        if (CommonTool.ConvertToBool(row["IsPackage"]))
                        {
                            // Same parent-then-children sequence as the type path, with the list
                            // index instead of a running counter.
                            AddZongDanDishPrintText(zongDanText, row, i);
                            GetZhiZuoDanDishZengSongResonPrintText(zongDanText, dtZengSongReson, row["UID"].ToString(), param.showBigFontPrint ? 3 : 1, param.showZengSongReson);
                            addDishBlank(zongDanText);

                            List<Dictionary<string, object>> packageDishInfo = new List<Dictionary<string, object>>();
                            foreach (Dictionary<string, object> item in mainPackageDishList)
                            {
                                if (item["OrderZhuoTaiDishID"].ToString().Equals(row["UID"].ToString()))
                                {
                                    packageDishInfo.Add(item);
                                }
                            }

                            for (int childIndex = 0; childIndex < packageDishInfo.Count; childIndex++)
                            {
                                Dictionary<string, object> rowPackageDish = packageDishInfo[childIndex];
                                AddZongDanPackageDishPrintText(zongDanText, rowPackageDish, decimal.Parse(row["DishNum"].ToString()) + decimal.Parse(row["DishZengSongNum"].ToString()));
                                addDishBlank(zongDanText);
                            }
                        }
                        else
                        {
                            AddZongDanDishPrintText(zongDanText, row, i);
                            GetZhiZuoDanDishZengSongResonPrintText(zongDanText, dtZengSongReson, row["UID"].ToString(), param.showBigFontPrint ? 3 : 1, param.showZengSongReson);
                            addDishBlank(zongDanText);
                        }
                    }
                }
            }
            else
            {
                // Each non-empty key prints a --key-- header. The empty key prints --其他费用--
                // followed by GeneratePrinterName(). Every group scans the whole mainDishList, so
                // the work grows with groups times dishes.
                for (int idelIndex = 0; idelIndex < delList.Count; idelIndex++)
                {
                    if (!string.IsNullOrEmpty(delList[idelIndex]))
                    {
                        zongDanText.Append(DanJu.GetPrintLine("--" + delList[idelIndex] + "--", 1, 0));
                    }
                    else if (isHaveOtherCaiPinList)
                    {
                        zongDanText.Append(DanJu.GetPrintLine("--其他费用--" + GeneratePrinterName(), 1, 0));
                    }
                    for (int i = 0; i < mainDishList.Count(); i++)
                    {
                        Dictionary<string, object> row = mainDishList[i];
                        // Reads the key from the same field delList was built from: Memo3 when
                        // isMeiTuanCaiPinDan is set, otherwise Memo8.
                        string cpDesc = row.ContainsKey("Memo8") && !object.Equals(row["Memo8"], null) ? row["Memo8"].ToString() : "";
                        if (isMeiTuanCaiPinDan)
                        {
                            cpDesc = row.ContainsKey("Memo3") && !object.Equals(row["Memo3"], null) ? row["Memo3"].ToString() : "";
                        }
                        // A blank or ('') key is turned into "" to match the trailing empty group.
                        // Keys are distinct and stored untrimmed, as read here, so each dish
                        // matches exactly one group.
                        if (delList[idelIndex].Equals(string.IsNullOrEmpty(cpDesc.Trim()) || "('')".Equals(cpDesc) ? "" : cpDesc))
                        {
                            // Counted only when printed under its matching group, so each dish
                            // adds to the total once.
                            childDishNumSum = childDishNumSum + decimal.Parse(row["DishNum"].ToString()) + decimal.Parse(row["DishZengSongNum"].ToString());
                            if (CommonTool.ConvertToBool(row["IsPackage"]))
                            {
                                // Grouped dishes use the ForZhaDai writers, which add a money
                                // column. The index i is the serial number, so numbers follow
                                // position in mainDishList, not position within the group.
                                AddZongDanDishPrintTextForZhaDai(zongDanText, row, i);
                                GetZhiZuoDanDishZengSongResonPrintText(zongDanText, dtZengSongReson, row["UID"].ToString(), param.showBigFontPrint ? 3 : 1, param.showZengSongReson);
                                addDishBlank(zongDanText);
                                List<Dictionary<string, object>> packageDishInfo = new List<Dictionary<string, object>>();
                                foreach (Dictionary<string, object> item in mainPackageDishList)
                                {
                                    if (item["OrderZhuoTaiDishID"].ToString().Equals(row["UID"].ToString()))
                                    {
                                        packageDishInfo.Add(item);
                                    }
                                }

                                for (int childIndex = 0; childIndex < packageDishInfo.Count; childIndex++)
                                {
                                    Dictionary<string, object> rowPackageDish = packageDishInfo[childIndex];
                                    AddZongDanPackageDishPrintTextForZhaDai(zongDanText, rowPackageDish, decimal.Parse(row["DishNum"].ToString()) + decimal.Parse(row["DishZengSongNum"].ToString()));
                                    addDishBlank(zongDanText);
                                }
                            }
                            else
                            {
                                AddZongDanDishPrintTextForZhaDai(zongDanText, row, i);
                                GetZhiZuoDanDishZengSongResonPrintText(zongDanText, dtZengSongReson, row["UID"].ToString(), param.showBigFontPrint ? 3 : 1, param.showZengSongReson);
                                addDishBlank(zongDanText);
                            }
                        }
                    }
                }
            }


            // A null showHeJi counts as on. With quantities 2, 1 plus 1 gifted, and 3, the sum is
            // 7; with linked-table totals and LianTaiNum 2 the line shows 14.
            if (object.Equals(param.showHeJi, null) || param.showHeJi)
            {
                zongDanText.Append(PrintSeparatedLine());
                if (param.showDishTotalNumForLianTai)//联台合计
                {
                    childDishNumSum = childDishNumSum * LianTaiNum;
                }
                bool showDishBig = param.showBigFontPrint;
                // 合计 is fitted to width 20 and the count to width 12, at 3 or 1 depending on
                // showBigFontPrint.
                zongDanText.Append(DanJu.GetPrintLine(FixStringLength("合计", 20, showDishBig ? 3 : 1) + FixLeftStringLength(GetSpecialUnitFormatter(childDishNumSum), 12, showDishBig ? 3 : 1), (int)TypeAlignDef.Align_Left, showDishBig ? 3 : 1));
                addDishBlank(zongDanText);
            }
            #endregion

            #region 单备注
            // Only a non-empty OrderDesc prints. RemoveNewlineSymbol is applied to the text first,
            // and it uses the same 3-or-1 size as the dishes.
            if (!string.IsNullOrEmpty(dingdanRow["OrderDesc"].ToString()))
            {
                if (!param.showCaiPinKongHang)
                {
                    // The blank line is added only when showCaiPinKongHang is off.
                    zongDanText.Append(PrintBlank());
                }
                //单备注大号字体
                int showZongBeiZhuBig = param.showBigFontPrint ? 3 : 1;
                //单备注也进行换行
                zongDanText.Append(DanJu.GetPrintLine("备注:" + RemoveNewlineSymbol(dingdanRow["OrderDesc"].ToString()), (int)TypeAlignDef.Align_Left, showZongBeiZhuBig));
            }
            #endregion

            #region 底部台位
            //底部显示台位，联台时可显示全部台名
            if (param.showBottomZhuoTai)
            {
                // Mirrors the top table line, reusing the linked-table name string built before
                // the header.
                zongDanText.Append(PrintBlank());
                if (param.showAllZhuoNameForLianTai)
                {
                    zongDanText.Append(DanJu.GetPrintLine(allZhuoTaiNameForLianTai, int.Parse(param.selTableAlignment), int.Parse(param.ztFont)));
                }
                else
                {
                    zongDanText.Append(DanJu.GetPrintLine(zhuoTaiRow["ZhuoTaiName"].ToString(), int.Parse(param.selTableAlignment), int.Parse(param.ztFont)));
                }

            }
            #endregion
            #region 小程序叫号码

            if (param.showCallNumberCode)
            {
                // The QR content is cmm- followed by the order id, passed to PrintQrCodeSize with
                // 1 and 10.
                zongDanText.Append(PrintQrCodeSize("cmm-" + orderid, 1, 10));
            }
            #endregion

            #region 台牌为小程序联台时底部显示台位信息
            // Repeats the top four-corner line, but with 0 as the alignment argument instead of
            // TypeAlignDef.Align_Left.
            if (param.showZhuoTaiForFourCorners && !param.showAllZhuoNameForLianTai)
            {
                zongDanText.Append(PrintBlank());
                zongDanText.Append(DanJu.GetPrintLine(FixRightStringLength(zhuoTaiRow["ZhuoTaiName"].ToString(), 16, int.Parse(param.ztFont)) + FixLeftStringLength(zhuoTaiRow["ZhuoTaiName"].ToString(), 16, int.Parse(param.ztFont)), 0, int.Parse(param.ztFont)));
            }
            #endregion
            // The blank line and the cut command end one copy, so each repeated copy carries its
            // own cut.
            zongDanText.Append(PrintBlank());
            #region 切纸
            zongDanText.Append(PrintCutPage());
            #endregion

            StringBuilder result = new StringBuilder();
            // A count of 2 returns the text twice; zero or a negative count returns an empty
            // string.
            for (int nnIndex = 0; nnIndex < GetZongDanNum(); nnIndex++)
            {
                result.Append(zongDanText.ToString());
            }

            return result.ToString();

        }
        /// <summary>
        /// Writes one main dish for the type or flat layout. Prefixes are added in a fixed order,
        /// so the serial number ends outermost. With serialNum 2, showJiForDish on, a blank status
        /// and name Soup, the name becomes 3、即 Soup. The quantity is right-aligned, then an
        /// optional options line and one (配) line per Memo6 part follow.
        /// </summary>
        protected override void AddZongDanDishPrintText(StringBuilder zongDanText, Dictionary<string, object> orderZhuoTaiDishRow, int serialNum)
        {
            //菜品名
            var dishName = orderZhuoTaiDishRow["DishName"].ToString().Trim();
            if (param.showDishAlias)
            {
                // The DishName2 value is appended after a space only when aliases are on.
                dishName += " " + orderZhuoTaiDishRow["DishName2"].ToString().Trim();
            }
            //做法和口味放到菜名称后
            if (!param.showNewLineForKWZF)
            {
                // With options inline, ZuoFaNames and then KouWeiNames are appended after commas;
                // blank values add nothing.
                if (!string.IsNullOrEmpty(orderZhuoTaiDishRow["ZuoFaNames"].ToString().Trim()))
                {
                    dishName += "," + orderZhuoTaiDishRow["ZuoFaNames"].ToString().Trim();
                }
                if (!string.IsNullOrEmpty(orderZhuoTaiDishRow["KouWeiNames"].ToString().Trim()))
                {
                    dishName += "," + orderZhuoTaiDishRow["KouWeiNames"].ToString().Trim();
                }
            }
            // (套) goes on before the status and number prefixes, so it sits directly in front of
            // the name.
            if (CommonTool.ConvertToBool(orderZhuoTaiDishRow["IsPackage"]))
            {
                //套餐菜品前加 (套)
                dishName = "(套)" + dishName;
            }
            // 即 is added only when DishStatusDesc is blank. A non-blank status is always used,
            // with a space separator.
            if (param.showJiForDish && string.IsNullOrEmpty((orderZhuoTaiDishRow["DishStatusDesc"].ToString().Trim())))
            {
                dishName = "即 " + dishName;
            }
            else if (!string.IsNullOrEmpty((orderZhuoTaiDishRow["DishStatusDesc"].ToString().Trim())))
            {
                dishName = orderZhuoTaiDishRow["DishStatusDesc"].ToString() + " " + dishName;
            }
            //打印条数大于0时
            if (!object.Equals(orderZhuoTaiDishRow["DishTZS"], null) && decimal.Parse(orderZhuoTaiDishRow["DishTZS"].ToString()) != decimal.Zero)
            {
                // A null or zero DishTZS adds nothing. Otherwise its raw text is appended in
                // brackets with 条/只.
                dishName = dishName + "(" + orderZhuoTaiDishRow["DishTZS"].ToString() + "条/只)";

            }
            //加序号
            if (param.showSerialNumber)
            {
                // With showBlankSpaceInstead, two spaces replace the number, keeping the indent
                // without numbering.
                if (param.showBlankSpaceInstead)
                {
                    dishName = "  " + dishName;
                }
                else
                {
                    // serialNum is zero-based, so index 0 prints as 1、.
                    dishName = (serialNum + 1).ToString() + "、" + dishName;
                }
            }
            // Quantity is ordered plus gifted. With linked-table totals both it and the gifted
            // part are multiplied: 2 plus 1 gifted with LianTaiNum 2 prints 6, including 2 gifted.
            decimal dishNumAddZengSongNum = decimal.Parse(orderZhuoTaiDishRow["DishNum"].ToString()) + decimal.Parse(orderZhuoTaiDishRow["DishZengSongNum"].ToString());
            decimal dishZengSongNu = decimal.Parse(orderZhuoTaiDishRow["DishZengSongNum"].ToString());
            if (param.showDishTotalNumForLianTai)
            {
                dishNumAddZengSongNum = dishNumAddZengSongNum * LianTaiNum;
                dishZengSongNu = dishZengSongNu * LianTaiNum;
            }

            // The note appears when the raw DishZengSongNum is above zero but shows the scaled
            // value. showZengSongNum, which defaults to true, can suppress it.
            var dishZengSongInfo = decimal.Parse(orderZhuoTaiDishRow["DishZengSongNum"].ToString()) > decimal.Zero ? "(含赠" + GetUnitFormatter(dishZengSongNu, orderZhuoTaiDishRow["UnitName"].ToString()) + ")" : "";
            if (!param.showZengSongNum)
            {
                dishZengSongInfo = "";
            }

            //菜品名加数量很可能超长，放到第二行
            //判断菜品名和数量+单位是否超长
            var showDishBig = param.showBigFontPrint ? 3 : 1;
            // A name that fits width 22 at this size shares the line with the quantity in 10
            // columns (22 + 10 = 32). A longer name gets its own line, and the quantity follows
            // behind 22 columns of padding.
            if (GetStrLength(dishName, showDishBig) <= 22)//数量打印最大长度
            {
                // The quantity text is the formatted count, then the gift note, then UnitName.
                var outString = FixStringLength(dishName, 22, showDishBig) + FixLeftStringLength(GetUnitFormatter(dishNumAddZengSongNum, orderZhuoTaiDishRow["UnitName"].ToString()) + dishZengSongInfo + orderZhuoTaiDishRow["UnitName"].ToString(), 10, showDishBig);
                zongDanText.Append(DanJu.GetPrintLine(outString, TypeAlignDef.Align_Left, showDishBig));
            }
            else
            {
                zongDanText.Append(DanJu.GetPrintLine(dishName, TypeAlignDef.Align_Left, showDishBig));
                // The padded space keeps the quantity in the same column as on single-line
                // entries.
                var outString = FixStringLength(" ", 22, showDishBig) + FixLeftStringLength(GetUnitFormatter(dishNumAddZengSongNum, orderZhuoTaiDishRow["UnitName"].ToString()) + dishZengSongInfo + orderZhuoTaiDishRow["UnitName"].ToString(), 10, showDishBig);
                zongDanText.Append(DanJu.GetPrintLine(outString, TypeAlignDef.Align_Left, showDishBig));
            }

            #region 做法口味单独一行
            //做法和口味显示到单独一行
            if (param.showNewLineForKWZF)
            {
                // In separate-line mode ZuoFaNames and KouWeiNames are joined by a comma, with no
                // leading comma when the first is blank.
                var dishZFKW = string.Empty;
                if (!string.IsNullOrEmpty(orderZhuoTaiDishRow["ZuoFaNames"].ToString().Trim()))
                {
                    dishZFKW = orderZhuoTaiDishRow["ZuoFaNames"].ToString().Trim();
                }
                if (!string.IsNullOrEmpty(orderZhuoTaiDishRow["KouWeiNames"].ToString().Trim()))
                {
                    dishZFKW += string.IsNullOrEmpty(dishZFKW) ? orderZhuoTaiDishRow["KouWeiNames"].ToString().Trim() : "," + orderZhuoTaiDishRow["KouWeiNames"].ToString().Trim();

                }
                if (!string.IsNullOrEmpty(dishZFKW))
                {
                    // Skipped when both values are blank, so no empty prefix line is printed for
                    // main dishes.
                    zongDanText.Append(DanJu.GetPrintLine(param.showZFKWPrefix + dishZFKW, TypeAlignDef.Align_Left, showDishBig));
                }
            }
            #endregion

            #region 自助点餐配菜明细
            //配菜信息拆分后逐行显示，前加(配)
            var dishSubList = "";
            // Memo6 must exist, be non-null and be non-blank. Each comma part becomes its own (配)
            // line, and empty parts such as those in a,,b are dropped.
            if (orderZhuoTaiDishRow.ContainsKey("Memo6") && !object.Equals(orderZhuoTaiDishRow["Memo6"], null) && !string.IsNullOrEmpty(orderZhuoTaiDishRow["Memo6"].ToString().Trim()))
            {
                dishSubList = orderZhuoTaiDishRow["Memo6"].ToString().Trim();//配菜信息
            }
            if (!string.IsNullOrEmpty(dishSubList))
            {
                var dishSubs = dishSubList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);//拆分配菜信息为数组
                foreach (var item in dishSubs)
                    zongDanText.Append(DanJu.GetPrintLine("(配)" + item, TypeAlignDef.Align_Left, showDishBig));
            }
            #endregion
        }

        /// <summary>
        /// Writes one package child, marked with a leading *. It has no serial number, status
        /// prefix or gift note, and it skips option values equal to 无. Memo6 joins the options,
        /// inline or on the options line, and is also listed on (配) lines.
        /// </summary>
        protected override void AddZongDanPackageDishPrintText(StringBuilder zongDanText, Dictionary<string, object> orderPackageDishRow, decimal packageNum)
        {
            var dishName = orderPackageDishRow["DishName"].ToString().Trim();

            if (param.showDishAlias)
            {
                dishName += " " + orderPackageDishRow["DishName2"].ToString().Trim();
            }

            //做法和口味放到菜名称后
            if (!param.showNewLineForKWZF)
            {
                // Besides blank values, the text 无 is treated as no option.
                if (!string.IsNullOrEmpty(orderPackageDishRow["ZuoFaNames"].ToString().Trim()) && orderPackageDishRow["ZuoFaNames"].ToString().Trim() != "无")
                {
                    dishName += "," + orderPackageDishRow["ZuoFaNames"].ToString().Trim();
                }
                if (!object.Equals(null, orderPackageDishRow["KouWeiNames"]) && !string.IsNullOrEmpty(orderPackageDishRow["KouWeiNames"].ToString().Trim()) && !object.Equals(orderPackageDishRow["KouWeiNames"].ToString().Trim(), "无"))
                {
                    dishName += "," + orderPackageDishRow["KouWeiNames"].ToString().Trim();
                }
                if (orderPackageDishRow.ContainsKey("Memo6") && !object.Equals(orderPackageDishRow["Memo6"], null) && !string.IsNullOrEmpty(orderPackageDishRow["Memo6"].ToString().Trim()))
                {
                    // Memo6 is appended whole here, as well as being split into (配) lines further
                    // down.
                    dishName += "," + orderPackageDishRow["Memo6"].ToString().Trim();
                }
            }
            // The marker is added after the options, so it precedes the whole name.
            dishName = "*" + dishName;

            if (!object.Equals(orderPackageDishRow["DishTZS"], null) && decimal.Parse(orderPackageDishRow["DishTZS"].ToString()) != decimal.Zero)
            {
                dishName = dishName + "(" + orderPackageDishRow["DishTZS"].ToString() + "条/只)";
            }

            decimal dishNumAddZengSongNum = decimal.Parse(orderPackageDishRow["DishNum"].ToString()) + decimal.Parse(orderPackageDishRow["DishZengSongNum"].ToString());
            // showTaoCanDishTotalNum scales the per-package quantity by packageNum, and only then,
            // if linked-table totals are also on, by LianTaiNum. Linked-table totals alone leave
            // children unscaled. One per package, packageNum 3 and LianTaiNum 2 give 6.
            if (param.showTaoCanDishTotalNum)
            {
                dishNumAddZengSongNum = dishNumAddZengSongNum * packageNum;
            }
            if (param.showTaoCanDishTotalNum && param.showDishTotalNumForLianTai)
            {
                dishNumAddZengSongNum = dishNumAddZengSongNum * LianTaiNum;
            }
            var showDishBig = param.showBigFontPrint ? 3 : 1;
            //菜品名加数量很可能超长，放到第二行
            if (GetStrLength(dishName, showDishBig) <= 22)//数量打印最大长度
            {
                // Same 22 + 10 layout as main dishes, but the quantity text is only the formatted
                // count followed by UnitName.
                var outString = FixStringLength(dishName, 22, showDishBig) + FixLeftStringLength(GetUnitFormatter(dishNumAddZengSongNum, orderPackageDishRow["UnitName"].ToString()) + orderPackageDishRow["UnitName"].ToString(), 10, showDishBig);
                zongDanText.Append(DanJu.GetPrintLine(outString, TypeAlignDef.Align_Left, showDishBig));
            }
            else
            {
                zongDanText.Append(DanJu.GetPrintLine(dishName, TypeAlignDef.Align_Left, showDishBig));
                var outString = FixStringLength(" ", 22, showDishBig) + FixLeftStringLength(GetUnitFormatter(dishNumAddZengSongNum, orderPackageDishRow["UnitName"].ToString()) + orderPackageDishRow["UnitName"].ToString(), 10, showDishBig);
                zongDanText.Append(DanJu.GetPrintLine(outString, TypeAlignDef.Align_Left, showDishBig));
            }
            #region 做法口味单独一行
            //做法和口味显示到单独一行
            if (param.showNewLineForKWZF)
            {
                var dishZFKW = string.Empty;
                // Builds the options line from ZuoFaNames, KouWeiNames and Memo6, each skipped
                // when blank, and the first two also skipped when equal to 无.
                if (!string.IsNullOrEmpty(orderPackageDishRow["ZuoFaNames"].ToString().Trim()) && orderPackageDishRow["ZuoFaNames"].ToString().Trim() != "无")
                {
                    dishZFKW = orderPackageDishRow["ZuoFaNames"].ToString().Trim();
                }
                if (!object.Equals(null, orderPackageDishRow["KouWeiNames"]) && !string.IsNullOrEmpty(orderPackageDishRow["KouWeiNames"].ToString().Trim()) && !object.Equals(orderPackageDishRow["KouWeiNames"].ToString().Trim(), "无"))
                {
                    dishZFKW += string.IsNullOrEmpty(dishZFKW) ? orderPackageDishRow["KouWeiNames"].ToString().Trim() : "," + orderPackageDishRow["KouWeiNames"].ToString().Trim();
                }
                if (orderPackageDishRow.ContainsKey("Memo6") && !object.Equals(orderPackageDishRow["Memo6"], null) && !string.IsNullOrEmpty(orderPackageDishRow["Memo6"].ToString().Trim()))
                {
                    dishZFKW += string.IsNullOrEmpty(dishZFKW) ? orderPackageDishRow["Memo6"].ToString().Trim() : "," + orderPackageDishRow["Memo6"].ToString().Trim();

                }
                // Appended even when nothing was collected, in which case the line carries only
                // showZFKWPrefix.
                zongDanText.Append(DanJu.GetPrintLine(param.showZFKWPrefix + dishZFKW, TypeAlignDef.Align_Left, showDishBig));
            }
            #endregion

            #region 自助点餐配菜明细
            //配菜信息拆分后逐行显示，前加(配)
            var dishSubList = "";
            // These (配) lines start with a space, unlike the main-dish side-item lines.
            if (orderPackageDishRow.ContainsKey("Memo6") && !object.Equals(orderPackageDishRow["Memo6"], null) && !string.IsNullOrEmpty(orderPackageDishRow["Memo6"].ToString().Trim()))
            {
                dishSubList = orderPackageDishRow["Memo6"].ToString().Trim();//配菜信息
            }
            if (!string.IsNullOrEmpty(dishSubList))
            {
                var dishSubs = dishSubList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);//拆分配菜信息为数组
                foreach (var item in dishSubs)
                    zongDanText.Append(DanJu.GetPrintLine(" (配)" + item, TypeAlignDef.Align_Left, showDishBig));

            }
            #endregion
        }

        /// <summary>
        /// Writes one main dish for the remark-grouped layout. It has no alias, and Memo6 parts are
        /// appended to the name instead of getting their own lines. It is always numbered when
        /// showSerialNumber is on, and it prints name, quantity and paid money in columns of 18, 6
        /// and 8.
        /// </summary>
        protected override void AddZongDanDishPrintTextForZhaDai(StringBuilder zongDanText, Dictionary<string, object> orderZhuoTaiDishRow, int serialNum)
        {
            //菜品名
            var dishName = orderZhuoTaiDishRow["DishName"].ToString().Trim();
            //做法和口味放到菜名称后
            if (!param.showNewLineForKWZF)
            {
                if (!string.IsNullOrEmpty(orderZhuoTaiDishRow["ZuoFaNames"].ToString().Trim()))
                {
                    dishName += "," + orderZhuoTaiDishRow["ZuoFaNames"].ToString().Trim();
                }
                if (!string.IsNullOrEmpty(orderZhuoTaiDishRow["KouWeiNames"].ToString().Trim()))
                {
                    dishName += "," + orderZhuoTaiDishRow["KouWeiNames"].ToString().Trim();
                }
            }
            // Prefix order matches AddZongDanDishPrintText: (套), then status or 即, then the serial
            // number outermost.
            if (CommonTool.ConvertToBool(orderZhuoTaiDishRow["IsPackage"]))
            {
                //套餐菜品前加 (套)
                dishName = "(套)" + dishName;
            }
            if (param.showJiForDish && string.IsNullOrEmpty((orderZhuoTaiDishRow["DishStatusDesc"].ToString().Trim())))
            {
                dishName = "即 " + dishName;
            }
            else if (!string.IsNullOrEmpty((orderZhuoTaiDishRow["DishStatusDesc"].ToString().Trim())))
            {
                dishName = orderZhuoTaiDishRow["DishStatusDesc"].ToString() + " " + dishName;
            }
            #region 附加说明
            var otherDesc = "";
            if (orderZhuoTaiDishRow.ContainsKey("Memo6") && !object.Equals(orderZhuoTaiDishRow["Memo6"], null) && !string.IsNullOrEmpty(orderZhuoTaiDishRow["Memo6"].ToString().Trim()))
            {
                otherDesc = orderZhuoTaiDishRow["Memo6"].ToString().Trim();
            }
            if (!string.IsNullOrEmpty(otherDesc))
            {
                var cpOtherDesc = otherDesc.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in cpOtherDesc)
                {
                    // Each non-empty part is appended after a comma, so Memo6 rice,egg turns
                    // Noodles into Noodles,rice,egg.
                    dishName = dishName + "," + item;
                }
            }
            #endregion
            //打印条数大于0时
            if (!object.Equals(orderZhuoTaiDishRow["DishTZS"], null) && decimal.Parse(orderZhuoTaiDishRow["DishTZS"].ToString()) != decimal.Zero)
            {
                dishName = dishName + "(" + orderZhuoTaiDishRow["DishTZS"].ToString() + "条/只)";

            }
            //加序号
            if (param.showSerialNumber)
            {
                // There is no showBlankSpaceInstead check, so enabled numbering is always shown.
                dishName = (serialNum + 1).ToString() + "、" + dishName;
            }
            decimal dishNumAddZengSongNum = decimal.Parse(orderZhuoTaiDishRow["DishNum"].ToString()) + decimal.Parse(orderZhuoTaiDishRow["DishZengSongNum"].ToString());
            decimal dishZengSongNu = decimal.Parse(orderZhuoTaiDishRow["DishZengSongNum"].ToString());
            // Paid money is per row. With linked-table totals, money, quantity and gifted count
            // are all multiplied by LianTaiNum, so 15.5 with LianTaiNum 2 prints 31.
            decimal dishMoney = decimal.Parse(orderZhuoTaiDishRow["DishPaidMoney"].ToString());
            if (param.showDishTotalNumForLianTai)
            {
                dishNumAddZengSongNum = dishNumAddZengSongNum * LianTaiNum;
                dishZengSongNu = dishZengSongNu * LianTaiNum;
                dishMoney = dishMoney * LianTaiNum;
            }
            // Same gift-note rule as the ungrouped writer: tested on the raw gifted count, shown
            // with the scaled one.
            var dishZengSongInfo = decimal.Parse(orderZhuoTaiDishRow["DishZengSongNum"].ToString()) > decimal.Zero ? "(含赠" + GetUnitFormatter(dishZengSongNu, orderZhuoTaiDishRow["UnitName"].ToString()) + ")" : "";
            if (!param.showZengSongNum)
            {
                dishZengSongInfo = "";
            }
            //菜品名加数量很可能超长，放到第二行

            //判断菜品名和数量+单位是否超长
            var showDishBig = param.showBigFontPrint ? 3 : 1;
            // Names up to width 18 share the line with an x-prefixed quantity in 6 columns and the
            // money in 8 (18 + 6 + 8 = 32).
            if (GetStrLength(dishName, showDishBig) <= 18)//数量打印最大长度
            {

                var outString = FixStringLength(dishName, 18, showDishBig) + FixLeftStringLength("x" + GetUnitFormatter(dishNumAddZengSongNum, orderZhuoTaiDishRow["UnitName"].ToString()) + dishZengSongInfo, 6, showDishBig) + FixLeftStringLength(Formatter.DecimalFormatter(dishMoney), 8, showDishBig);
               
                zongDanText.Append(DanJu.GetPrintLine(outString, TypeAlignDef.Align_Left, showDishBig));
            }
            else
            {
                 zongDanText.Append(DanJu.GetPrintLine(dishName, TypeAlignDef.Align_Left, showDishBig));
                // On the second line the quantity has no x prefix, unlike the single-line form.
                var outString = FixStringLength(" ", 18, showDishBig) + FixLeftStringLength(GetUnitFormatter(dishNumAddZengSongNum, orderZhuoTaiDishRow["UnitName"].ToString()) + dishZengSongInfo, 6, showDishBig) + FixLeftStringLength(Formatter.DecimalFormatter(dishMoney), 8, showDishBig);
                zongDanText.Append(DanJu.GetPrintLine(outString, TypeAlignDef.Align_Left, showDishBig));
            }

            #region 做法口味单独一行
            //做法和口味显示到单独一行
            if (param.showNewLineForKWZF)
            {
                var dishZFKW = string.Empty;
                if (!string.IsNullOrEmpty(orderZhuoTaiDishRow["ZuoFaNames"].ToString().Trim()))
                {
                    dishZFKW = orderZhuoTaiDishRow["ZuoFaNames"].ToString().Trim();
                }
                if (!string.IsNullOrEmpty(orderZhuoTaiDishRow["KouWeiNames"].ToString().Trim()))
                {
                    dishZFKW += string.IsNullOrEmpty(dishZFKW) ? orderZhuoTaiDishRow["KouWeiNames"].ToString().Trim() : "," + orderZhuoTaiDishRow["KouWeiNames"].ToString().Trim();

                }
                // Unlike AddZongDanDishPrintText, this line is appended even when ZuoFaNames and
                // KouWeiNames are both blank.
                zongDanText.Append(DanJu.GetPrintLine(param.showZFKWPrefix + dishZFKW, TypeAlignDef.Align_Left, showDishBig));
            }
            #endregion
        }

        /// <summary>
        /// Writes one package child for the remark-grouped layout: the * marker, option values
        /// other than 无, Memo6 text, and an x-prefixed quantity in the 22 + 10 layout. No money
        /// column is printed for children.
        /// </summary>
        protected override void AddZongDanPackageDishPrintTextForZhaDai(StringBuilder zongDanText, Dictionary<string, object> orderPackageDishRow, decimal packageNum)
        {
            var dishName = orderPackageDishRow["DishName"].ToString().Trim();

            //做法和口味放到菜名称后
            if (!param.showNewLineForKWZF)
            {
                // The 无 and blank filtering matches AddZongDanPackageDishPrintText.
                if (!string.IsNullOrEmpty(orderPackageDishRow["ZuoFaNames"].ToString().Trim()) && orderPackageDishRow["ZuoFaNames"].ToString().Trim() != "无")
                {
                    dishName += "," + orderPackageDishRow["ZuoFaNames"].ToString().Trim();
                }
                if (!object.Equals(null, orderPackageDishRow["KouWeiNames"]) && !string.IsNullOrEmpty(orderPackageDishRow["KouWeiNames"].ToString().Trim()) && !object.Equals(orderPackageDishRow["KouWeiNames"].ToString().Trim(), "无"))
                {
                    dishName += "," + orderPackageDishRow["KouWeiNames"].ToString().Trim();
                }
                if (orderPackageDishRow.ContainsKey("Memo6") && !object.Equals(orderPackageDishRow["Memo6"], null) && !string.IsNullOrEmpty(orderPackageDishRow["Memo6"].ToString().Trim()))
                {
                    dishName += "," + orderPackageDishRow["Memo6"].ToString().Trim();
                }
            }
            // Added before the DishTZS suffix and the Memo6 parts, so it stays at the very front.
            dishName = "*" + dishName;
            if (!object.Equals(orderPackageDishRow["DishTZS"], null) && decimal.Parse(orderPackageDishRow["DishTZS"].ToString()) != decimal.Zero)
            {
                dishName = dishName + "(" + orderPackageDishRow["DishTZS"].ToString() + "条/只)";
            }
            #region 附加说明
            var otherDesc = "";
            if (orderPackageDishRow.ContainsKey("Memo6") && !object.Equals(orderPackageDishRow["Memo6"], null) && !string.IsNullOrEmpty(orderPackageDishRow["Memo6"].ToString().Trim()))
            {
                otherDesc = orderPackageDishRow["Memo6"].ToString().Trim();
            }
            if (!string.IsNullOrEmpty(otherDesc))
            {
                var cpOtherDesc = otherDesc.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in cpOtherDesc)
                {
                    // Runs whatever showNewLineForKWZF is set to, appending each comma part of
                    // Memo6 to the name.
                    dishName = dishName + "," + item;
                }
            }

            #endregion
            decimal dishNumAddZengSongNum = decimal.Parse(orderPackageDishRow["DishNum"].ToString()) + decimal.Parse(orderPackageDishRow["DishZengSongNum"].ToString());
            // Scaling matches the ungrouped child writer: packageNum first, then LianTaiNum only
            // when showTaoCanDishTotalNum is also on.
            if (param.showTaoCanDishTotalNum)
            {
                dishNumAddZengSongNum = dishNumAddZengSongNum * packageNum;
            }
            if (param.showTaoCanDishTotalNum && param.showDishTotalNumForLianTai)
            {
                dishNumAddZengSongNum = dishNumAddZengSongNum * LianTaiNum;
            }
            var showDishBig = param.showBigFontPrint ? 3 : 1;
            //菜品名加数量很可能超长，放到第二行
            if (GetStrLength(dishName, showDishBig) <= 22)//数量打印最大长度
            {
                // The count follows an x, and UnitName is not appended after it, unlike the
                // ungrouped child line.
                var outString = FixStringLength(dishName, 22, showDishBig) + FixLeftStringLength("x" + GetUnitFormatter(dishNumAddZengSongNum, orderPackageDishRow["UnitName"].ToString()), 10, showDishBig);
              
                zongDanText.Append(DanJu.GetPrintLine(outString, TypeAlignDef.Align_Left, showDishBig));
            }
            else
            {
                zongDanText.Append(DanJu.GetPrintLine(dishName, TypeAlignDef.Align_Left, showDishBig));
                var outString = FixStringLength(" ", 22, showDishBig) + FixLeftStringLength("x" + GetUnitFormatter(dishNumAddZengSongNum, orderPackageDishRow["UnitName"].ToString()), 10, showDishBig);
                zongDanText.Append(DanJu.GetPrintLine(outString, TypeAlignDef.Align_Left, showDishBig));
            }
            #region 做法口味单独一行
            //做法和口味显示到单独一行
            if (param.showNewLineForKWZF)
            {
                var dishZFKW = string.Empty;
                // Collects the same three sources as the ungrouped child writer, joined by commas.
                if (!string.IsNullOrEmpty(orderPackageDishRow["ZuoFaNames"].ToString().Trim()) && orderPackageDishRow["ZuoFaNames"].ToString().Trim() != "无")
                {
                    dishZFKW = orderPackageDishRow["ZuoFaNames"].ToString().Trim();
                }
                if (!object.Equals(null, orderPackageDishRow["KouWeiNames"]) && !string.IsNullOrEmpty(orderPackageDishRow["KouWeiNames"].ToString().Trim()) && !object.Equals(orderPackageDishRow["KouWeiNames"].ToString().Trim(), "无"))
                {
                    dishZFKW += string.IsNullOrEmpty(dishZFKW) ? orderPackageDishRow["KouWeiNames"].ToString().Trim() : "," + orderPackageDishRow["KouWeiNames"].ToString().Trim();
                }
                if (orderPackageDishRow.ContainsKey("Memo6") && !object.Equals(orderPackageDishRow["Memo6"], null) && !string.IsNullOrEmpty(orderPackageDishRow["Memo6"].ToString().Trim()))
                {
                    dishZFKW += string.IsNullOrEmpty(dishZFKW) ? orderPackageDishRow["Memo6"].ToString().Trim() : "," + orderPackageDishRow["Memo6"].ToString().Trim();

                }
                // Appended even when empty, so it may print only showZFKWPrefix.
                zongDanText.Append(DanJu.GetPrintLine(param.showZFKWPrefix + dishZFKW, TypeAlignDef.Align_Left, showDishBig));
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSqlValue(string value)
        {
            // Doubles each single quote so the value stays within the quoted SQL literal, for
            // example a'b becomes a''b; a null value becomes an empty string.
            return value == null ? "" : value.Replace("'", "''");
        }
    }
}
