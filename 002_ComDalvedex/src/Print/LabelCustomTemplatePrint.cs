/*
 * Turns the dishes of one table order into label print text, all appended to one shared
 * StringBuilder. PrintBiaoQianContent loads the enabled rows of a label template and reads the
 * table order and its order, falling back to the history tables. It then drops package child rows,
 * can merge identical dishes, sorts by AddTime and counts the total pieces. For each dish it calls
 * one of two generators. GenerateSingleZhiZuoDishBiaoQianTextOneByOne writes one label per unit,
 * and GenerateSingleZhiZuoDishBiaoQianText writes one label per dish row. Both build a field
 * dictionary and pass it, with the template rows, to CreateBiaoQianMoBan.QueryBiaoQian, and the
 * order remark can be appended at the end.
 */
using Com.Dalvedex.Print.Templete;
using Com.Dalvedex.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;


namespace Com.Dalvedex.Print
{
    /// <summary>
    /// Label printing on top of DanJu, whose ExecuteQuery, GetPrintLine, GetStrLength and
    /// RemoveNewlineSymbol are used below; callers pass in the StringBuilder and read the result
    /// from it after the call.
    /// </summary>
    public class LabelCustomTemplatePrint : DanJu
    {
        #region 构造函数

        public LabelCustomTemplatePrint()
            : base()
        { }
        public LabelCustomTemplatePrint(IDbCommand cmd)
            : base(cmd)
        { }
        #endregion

        #region 制作单标签打印

        /// <summary>
        /// 制作单标签打印
        /// </summary>
        public void PrintBiaoQianContent(StringBuilder biaoQianDanText, string printUID, string mobanID, string orderzhuotaiid, List<Dictionary<string, object>> mainDishList, List<Dictionary<string, object>> orderPackageDishList, bool isMerge, bool showMemberMark, bool showDishSum, bool showDishYuanPrice, string selPrintBiaoQianMode, bool showRemark, bool isbuda)
        {
            // Any exception in the whole build is logged in the catch below and swallowed. The
            // caller then keeps whatever label text was appended before the failure.
            try
            {
                //打印区域划分
                string sql = "select SysBiaoQianDetail.*,SysBiaoQian.PaperType from SysBiaoQian inner join " +
                            " SysBiaoQianDetail on SysBiaoQian.UID=SysBiaoQianDetail.BiaoQianUID " +
                            " where SysBiaoQianDetail.IsEnable=1 and SysBiaoQianDetail.BiaoQianUID='" + EscapeSql(mobanID) + "'";
                // Each returned row is one enabled field placement of template mobanID, with the
                // header's PaperType joined onto every row. If there are no rows, the method
                // returns before anything is appended.
                DataTable dtQuyDetail = ExecuteQuery(sql);
                if (dtQuyDetail.Rows.Count <= 0)
                {
                    //没有打印分区数据
                    return;
                }
                // mobanSource is passed unchanged to every generator call, and its first row's
                // PaperType later picks the remark layout.
                List<SysBiaoQianDetail> mobanSource = Common.EntityTool.ToList<SysBiaoQianDetail>(dtQuyDetail);

                // The trimmed store name goes into the StoreName field of every label.
                string storeName = UserManager.StoreName.Trim();
                //查询台桌主单
                string strSql = "SELECT * FROM OrderZhuoTai WHERE UID='" + EscapeSql(orderzhuotaiid) + "'";
                // The table order is read from the current table first, then from HisOrderZhuoTai.
                // If neither has it, the method returns without appending text.
                DataTable dtOZT = ExecuteQuery(strSql);
                if (dtOZT.Rows.Count <= 0)
                {
                    strSql = "SELECT * FROM HisOrderZhuoTai WHERE UID='" + EscapeSql(orderzhuotaiid) + "'";
                    dtOZT = ExecuteQuery(strSql);
                    if (dtOZT.Rows.Count <= 0) { return; }
                }

                //查询总单
                strSql = "select * from OrderInfo where UID='" + dtOZT.Rows[0]["OrderID"].ToString() + "' ";
                // The order is found through the table order's OrderID, again falling back to the
                // history table. Its OrderDesc becomes the Remark field on every label.
                DataTable dtOrderInfo = ExecuteQuery(strSql);
                if (dtOrderInfo.Rows.Count <= 0) 
                { 
                    strSql = " select * from HisOrderInfo where UID='" + dtOZT.Rows[0]["OrderID"].ToString() + "'";
                    dtOrderInfo = ExecuteQuery(strSql);
                    if (dtOrderInfo.Rows.Count <= 0) { return; }
                }
                string orderDesc = dtOrderInfo.Rows[0]["OrderDesc"].ToString();

                // Only the first matching row is used; its ZhuoTaiName, UID and OrderID feed every
                // label.
                Dictionary<string, object> orderZhuoTai = Com.Dalvedex.Common.EntityTool.ToDictionary(dtOZT.Rows[0]);
                List<Dictionary<string, object>> mergeMainDishList = new List<Dictionary<string, object>>();
                //查询菜品信息
                // 去除聚合包的子菜品，
                List<Dictionary<string, object>> newmainDishList = new List<Dictionary<string, object>>();
                // Only rows whose ParentID is missing, null or blank are kept. Rows with a
                // ParentID are package children, which are printed later from orderPackageDishList
                // under their package row.
                for (int i = 0; i < mainDishList.Count; i++)
                {
                    Dictionary<string, object> mainDish = mainDishList[i];
                    if (!mainDish.ContainsKey("ParentID") ||
                    object.Equals(mainDish["ParentID"], null) ||
                    string.IsNullOrEmpty(mainDish["ParentID"].ToString().Trim()))
                    {
                        newmainDishList.Add(mainDish);
                    }
                }

                // If the filter keeps nothing, the original list is used unchanged, so rows that
                // all carry a ParentID are then printed as ordinary dishes.
                if (newmainDishList.Count > 0)
                {
                    mainDishList = newmainDishList;
                }

                // Without merging, mergeMainDishList is the same list object. The Sort below
                // therefore reorders it in place, and this is the caller's own list when the
                // filter above kept nothing.
                if (!isMerge)
                {
                    mergeMainDishList = mainDishList;
                }
                else
                {
                    // Ordinary dishes are grouped under the key
                    // "DishName,KouWeiNames,ZuoFaNames,Memo6", and packages under their UID so
                    // they are never merged. For example, two "Tea" rows with the same flavour,
                    // method and Memo6, each with DishNum 1, become one row with DishNum 2.
                    // SortedList.Add throws on a duplicate key, and that would be logged by the
                    // catch.
                    SortedList<string, Dictionary<string, object>> sortList = new SortedList<string, Dictionary<string, object>>();

                    for (int i = 0; i < mainDishList.Count; i++)
                    {
                        Dictionary<string, object> orderZhuoTaiDish = mainDishList[i];
                        if (CommonTool.ConvertToBool(orderZhuoTaiDish["IsPackage"]))
                        {
                            //套品不合并
                            sortList.Add(orderZhuoTaiDish["UID"].ToString(), orderZhuoTaiDish);
                        }
                        else
                        {
                            //是否是同一批次加入的
                            string telNum = "";
                            // Memo6 is part of the key, so rows that differ only in Memo6 stay
                            // separate labels.
                            if (orderZhuoTaiDish.ContainsKey("Memo6") && !object.Equals(orderZhuoTaiDish["Memo6"], null) && !string.IsNullOrEmpty(orderZhuoTaiDish["Memo6"].ToString().Trim()))
                            {
                                telNum = orderZhuoTaiDish["Memo6"].ToString().Trim();
                            }

                            // On a key hit, quantities and money are summed into the row already
                            // stored. The first row of each group is stored as the result of
                            // CommonTool.CloneObject, and later rows add into that stored
                            // dictionary.
                            if (sortList.ContainsKey(orderZhuoTaiDish["DishName"] + "," + orderZhuoTaiDish["KouWeiNames"] + "," + orderZhuoTaiDish["ZuoFaNames"] + "," + telNum))
                            {
                                //已有相同菜品，合并菜品数量
                                Dictionary<string, object> mergeOrderZTDish = sortList[orderZhuoTaiDish["DishName"] + "," + orderZhuoTaiDish["KouWeiNames"] + "," + orderZhuoTaiDish["ZuoFaNames"] + "," + telNum];
                                // Each value is parsed from its ToString text. A null value or
                                // non-numeric text throws, and the catch at the end logs it.
                                mergeOrderZTDish["DishNum"] = decimal.Parse(mergeOrderZTDish["DishNum"].ToString()) + decimal.Parse(orderZhuoTaiDish["DishNum"].ToString());
                                mergeOrderZTDish["DishZengSongNum"] = decimal.Parse(mergeOrderZTDish["DishZengSongNum"].ToString()) + decimal.Parse(orderZhuoTaiDish["DishZengSongNum"].ToString());
                                mergeOrderZTDish["DishPaidMoney"] = decimal.Parse(mergeOrderZTDish["DishPaidMoney"].ToString()) + decimal.Parse(orderZhuoTaiDish["DishPaidMoney"].ToString());
                                mergeOrderZTDish["DishTotalMoney"] = decimal.Parse(mergeOrderZTDish["DishTotalMoney"].ToString()) + decimal.Parse(orderZhuoTaiDish["DishTotalMoney"].ToString());
                            }
                            else
                            {
                                //新菜品
                                sortList.Add(orderZhuoTaiDish["DishName"] + "," + orderZhuoTaiDish["KouWeiNames"] + "," + orderZhuoTaiDish["ZuoFaNames"] + "," + telNum, CommonTool.CloneObject(orderZhuoTaiDish) as Dictionary<string, object>);
                            }
                        }
                    }

                    // The merged rows come out in key order, but the AddTime sort below sets the
                    // final print order.
                    foreach (Dictionary<string, object> dish in sortList.Values)
                    {
                        mergeMainDishList.Add(dish);
                    }
                }

                // Rows are compared by their AddTime text, so the order follows string comparison
                // of the stored values. List.Sort is not stable, so rows with equal AddTime may
                // swap.
                mergeMainDishList.Sort(new SortOrderDishComparer());

                // sumDishNum is the total piece count used for "n/total" numbering. Weighed items
                // are left out. A non-weighed package child counts its DishNum times the package's
                // DishNum plus DishZengSongNum, so a child with 2 in a package of 2 plus 1 free
                // adds 2 × 3 = 6.
                decimal sumDishNum = 0;
                #region 计算菜品总数
                foreach (Dictionary<string, object> orderZhuoTaiDish in mergeMainDishList)
                {
                    if (!CommonTool.ConvertToBool(orderZhuoTaiDish["IsPackage"]))
                    {
                        if (!CommonTool.IsWeightUnit(orderZhuoTaiDish["UnitName"].ToString()))
                        {
                            sumDishNum += decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()) + decimal.Parse(orderZhuoTaiDish["DishZengSongNum"].ToString());
                        }
                    }
                    else
                    {
                        //聚合包遍历子菜品
                        List<Dictionary<string, object>> packageDishList = new List<Dictionary<string, object>>();
                        // Children belong to a package when their OrderZhuoTaiDishID equals the
                        // package row's UID.
                        foreach (Dictionary<string, object> dish in orderPackageDishList)
                        {
                            if (dish["OrderZhuoTaiDishID"].ToString().Equals(orderZhuoTaiDish["UID"].ToString()))
                            {
                                packageDishList.Add(dish);
                            }
                        }

                        foreach (Dictionary<string, object> dish in packageDishList)
                        {
                            if (!CommonTool.IsWeightUnit(dish["UnitName"].ToString()))
                            {
                                sumDishNum += decimal.Parse(dish["DishNum"].ToString()) * (decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()) + decimal.Parse(orderZhuoTaiDish["DishZengSongNum"].ToString()));
                            }
                        }
                    }
                }
                #endregion

                // curDishNum counts the pieces already labelled. Passing curDishNum + 1 gives the
                // first number of the next run.
                decimal curDishNum = 0;
                foreach (Dictionary<string, object> orderZhuoTaiDish in mergeMainDishList)
                {
                    // Mode "1" prints one label per unit; any other value prints one label per
                    // dish row.
                    string ZhiZuoDanLabelPrintMode = selPrintBiaoQianMode;

                    if (!CommonTool.ConvertToBool(orderZhuoTaiDish["IsPackage"]))
                    {
                        if (ZhiZuoDanLabelPrintMode.Equals("1"))//按份分单打印
                        {
                            // Non-weighed dishes get one label per unit and advance the running
                            // number by DishNum plus DishZengSongNum. Weighed dishes get one label
                            // with their full quantity and do not advance it, just as they were
                            // left out of sumDishNum.
                            if (!CommonTool.IsWeightUnit(orderZhuoTaiDish["UnitName"].ToString()))//有称重菜不按份分单
                            {
                                //生成主菜品内容
                                GenerateSingleZhiZuoDishBiaoQianTextOneByOne(biaoQianDanText, orderZhuoTai, orderZhuoTaiDish, false, sumDishNum, curDishNum + 1, GetMemberMark(orderZhuoTaiDish["OrderID"].ToString(), showMemberMark), "", storeName, showDishSum, showDishYuanPrice, orderDesc, mobanSource, isbuda);
                                curDishNum += decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()) + decimal.Parse(orderZhuoTaiDish["DishZengSongNum"].ToString());
                            }
                            else//有称重菜不按份
                            {
                                GenerateSingleZhiZuoDishBiaoQianText(biaoQianDanText, orderZhuoTai, orderZhuoTaiDish, GetMemberMark(orderZhuoTaiDish["OrderID"].ToString(), showMemberMark), storeName, orderDesc, showDishYuanPrice, mobanSource, isbuda);
                            }
                        }
                        else
                        {
                            //按菜分单打印
                            //生成主菜品内容
                            GenerateSingleZhiZuoDishBiaoQianText(biaoQianDanText, orderZhuoTai, orderZhuoTaiDish, GetMemberMark(orderZhuoTaiDish["OrderID"].ToString(), showMemberMark), storeName, orderDesc, showDishYuanPrice, mobanSource, isbuda);
                        }
                    }
                    else
                    {
                        //聚合包遍历子菜品
                        List<Dictionary<string, object>> packageDishList = new List<Dictionary<string, object>>();
                        //遍历聚合包内子菜品
                        foreach (Dictionary<string, object> dish in orderPackageDishList)
                        {
                            // This builds the same child list as in the counting pass above, found
                            // by the same UID match.
                            if (dish["OrderZhuoTaiDishID"].ToString().Equals(orderZhuoTaiDish["UID"].ToString()))
                            {
                                packageDishList.Add(dish);
                            }
                        }

                        foreach (Dictionary<string, object> dish in packageDishList)
                        {
                            //套菜子菜品单价

                            Dictionary<string, object> packageDish = CommonTool.CloneObject(dish) as Dictionary<string, object>;

                            // The child's DishNum is the divisor for its unit price, with 1 used
                            // when DishNum is zero. For example, DishTotalMoney 12 with DishNum 2
                            // gives 6 before formatting. The price is taken before DishNum is
                            // scaled below.
                            decimal disCount = Convert.ToDecimal(packageDish["DishNum"].ToString()) == 0 ? 1 : Convert.ToDecimal(packageDish["DishNum"].ToString());


                            string dishTCPrice = showDishYuanPrice ? Formatter.DecimalFormatter(decimal.Parse(packageDish["DishTotalMoney"].ToString()) / disCount) : Formatter.DecimalFormatter(decimal.Parse(packageDish["DishPaidMoney"].ToString()) / disCount);
                            // For non-weighed children, the clone's quantity and gift quantity are
                            // multiplied by the package count (DishNum + DishZengSongNum). A child
                            // with 2 in a package count of 3 becomes 6, while weighed children
                            // keep their own quantity.
                            if (!CommonTool.IsWeightUnit(dish["UnitName"].ToString()))
                            {
                                packageDish["DishNum"] = decimal.Parse(dish["DishNum"].ToString()) * (decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()) + decimal.Parse(orderZhuoTaiDish["DishZengSongNum"].ToString()));
                                packageDish["DishZengSongNum"] = decimal.Parse(dish["DishZengSongNum"].ToString()) * (decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()) + decimal.Parse(orderZhuoTaiDish["DishZengSongNum"].ToString()));//子菜品赠送修改
                            }

                            // The mode rule for children matches the one for ordinary dishes,
                            // except that weighed children are repeated per package unit.
                            if (ZhiZuoDanLabelPrintMode == "1")
                            {
                                //按份分单打印
                                //初始化下级菜
                                if (!CommonTool.IsWeightUnit(dish["UnitName"].ToString()))
                                {
                                    //不称重，按份分单,套品的套菜要加上主菜数量
                                    //生成子菜品数据
                                    GenerateSingleZhiZuoDishBiaoQianTextOneByOne(biaoQianDanText, orderZhuoTai, packageDish, true, sumDishNum, curDishNum + 1, GetMemberMark(orderZhuoTaiDish["OrderID"].ToString(), showMemberMark), dishTCPrice, storeName, showDishSum, showDishYuanPrice, orderDesc, mobanSource, isbuda);
                                    curDishNum += decimal.Parse(packageDish["DishNum"].ToString()) + decimal.Parse(packageDish["DishZengSongNum"].ToString());
                                }
                                else
                                {
                                    // One whole-quantity label is written per package unit. The
                                    // bound is a decimal, so a package count of 1.5 runs for i = 0
                                    // and 1 and prints 2 labels.
                                    for (int i = 0; i < decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()) + decimal.Parse(orderZhuoTaiDish["DishZengSongNum"].ToString()); i++)
                                    {
                                        GenerateSingleZhiZuoDishBiaoQianText(biaoQianDanText, orderZhuoTai, packageDish, GetMemberMark(orderZhuoTaiDish["OrderID"].ToString(), showMemberMark), storeName, orderDesc, showDishYuanPrice, mobanSource, isbuda);
                                    }
                                }
                            }
                            else
                            {
                                //按菜分单打印
                                //生成子菜品数据
                                GenerateSingleZhiZuoDishBiaoQianText(biaoQianDanText, orderZhuoTai, packageDish, GetMemberMark(orderZhuoTaiDish["OrderID"].ToString(), showMemberMark), storeName, orderDesc, showDishYuanPrice, mobanSource, isbuda);
                            }
                        }
                    }
                }
                //订单备注是否打印到每一份标签上去
                if (showRemark && mergeMainDishList.Count > 0)
                {
                    //打印纸类型
                    int paperType = mobanSource[0].PaperType.Trim().Equals("40*30") ? 2 : 3;
                    // paperType is 2 for a "40*30" template and 3 otherwise. The remark is
                    // appended once, after all dish labels, using the OrderID of the first printed
                    // dish.
                    PrintBiaoQianOrderDesc(biaoQianDanText, orderZhuoTai["ZhuoTaiName"].ToString(), mergeMainDishList[0]["OrderID"].ToString(), paperType);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("PrintBiaoQianContent 错误信息:" + ex.ToString());
            }
        }
        /// <summary>
        /// 打印订单备注
        /// </summary>
        /// <param name="zhiZuoDanText"></param>
        /// <param name="ztname"></param>
        /// <param name="orderid"></param>
        /// <param name="papertype"></param>
        public void PrintBiaoQianOrderDesc(StringBuilder zhiZuoDanText, string ztname, string orderid, int papertype)
        {
            // PrintBiaoQianOrderDesc appends a table-name line and then the order remark, wrapped
            // into lines, ending with a "[label]" line. The order is read from the current table
            // first and then from the history table.
            string sql = "SELECT * FROM OrderInfo WHERE UID='" + EscapeSql(orderid) + "'";
            DataTable orderInfoDt = ExecuteQuery(sql);
            // The history table is tried when the first query returns null or no rows.
            if (null == orderInfoDt || orderInfoDt.Rows.Count <= 0)
            {
                sql = "SELECT * FROM HisOrderInfo WHERE UID='" + EscapeSql(orderid) + "'";
                orderInfoDt = ExecuteQuery(sql);
            }
            string OrderDesc = string.Empty;
            if (!object.Equals(null, orderInfoDt) && orderInfoDt.Rows.Count > 0)
            {
                OrderDesc = orderInfoDt.Rows[0]["OrderDesc"] == null ? "" : orderInfoDt.Rows[0]["OrderDesc"].ToString();
            }
            // With no remark, nothing is appended at all, not even the closing "[label]" line.
            if (string.IsNullOrEmpty(OrderDesc)) return;

            OrderDesc = "备注:" + RemoveNewlineSymbol(OrderDesc);
            // coordX starts at 20 and grows by lineStep after each printed line, so each line gets
            // its own coordinate.
            int coordX = 20;
            int lineStep = 30;
            // A line holds up to lineWordNum * 2 units as measured by GetStrLength. That is 28
            // units for the default layout and 34 for paper types 3 and 4.
            int lineWordNum = 14;

            int textSize = 25;
            // Paper types 3 and 4 get a larger text size and line step. PrintBiaoQianContent
            // passes either 2 or 3.
            if (papertype == 3 || papertype == 4)
            {
                lineStep = 35;
                lineWordNum = 17;
                textSize = 30;
            }


            // The table-name header is the only line with the bold flag set to true.
            zhiZuoDanText.Append(GetPrintLine("台卡号:" + ztname, 5, coordX, textSize, true));
            coordX += lineStep;
            int lenghth = 0;
            string lineText = "";
            // Characters are added while they fit in the budget. The line is flushed as soon as it
            // is exactly full or the next character would overflow. With a budget of 28 and
            // characters measuring 2 each, every line holds 14 characters, and the last character
            // always flushes what remains.
            for (int i = 0; i < OrderDesc.Length; i++)
            {
                int curCharLength = GetStrLength(OrderDesc.Substring(i, 1));

                if (lenghth + curCharLength <= lineWordNum * 2)
                {
                    lineText += OrderDesc.Substring(i, 1);
                    lenghth += curCharLength;
                }

                if (i < OrderDesc.Length - 1)
                {
                    int nextCharLength = GetStrLength(OrderDesc.Substring(i + 1, 1));
                    if (lenghth == lineWordNum * 2 || (lenghth + nextCharLength) > lineWordNum * 2)
                    {
                        zhiZuoDanText.Append(GetPrintLine(lineText, 5, coordX, textSize, false));
                        coordX += lineStep;
                        lineText = "";
                        lenghth = 0;
                    }
                }
                else if (i == OrderDesc.Length - 1)
                {
                    zhiZuoDanText.Append(GetPrintLine(lineText, 5, coordX, textSize, false));
                    coordX += lineStep;
                    lineText = "";
                    lenghth = 0;
                }
            }
            // "[label]\r\n" closes the remark label block in the output text.
            zhiZuoDanText.Append("[label]\r\n");
        }

        /// <summary>
        /// SQL 字符串值转义
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSql(string value)
        {
            // Single quotes are doubled for use inside the quoted SQL literals, and null becomes
            // "".
            return value == null ? "" : value.Replace("'", "''");
        }

/// <summary>
/// This orders dish rows by the text of their AddTime values; PrintBiaoQianContent uses it to sort
/// before printing.
/// </summary>
public class SortOrderDishComparer : IComparer<Dictionary<string, object>>
    {
        public int Compare(Dictionary<string, object> obj1, Dictionary<string, object> obj2)
        {
            return (obj1["AddTime"].ToString().CompareTo(obj2["AddTime"].ToString()));
        }
    }

    /// <summary>
    /// 获取会员标记
    /// </summary>
    /// <param name="orderID"></param>
    /// <param name="isPrintMemberMark"></param>
    /// <returns></returns>
    protected string GetMemberMark(string orderID, bool isPrintMemberMark)
    {
        // GetMemberMark returns "☆" when the order's IsMember is true, and otherwise "". No query
        // runs when isPrintMemberMark is false. The history table is checked when the current row
        // is missing or is not a member. The method runs for each label call, so each call queries
        // again.
        string memberMark = "";
        if (isPrintMemberMark)
        {
            string sql = "SELECT * FROM OrderInfo WHERE UID='" + EscapeSql(orderID) + "'";
            DataTable orderInfoDt = ExecuteQuery(sql);
            if (!object.Equals(null, orderInfoDt) && orderInfoDt.Rows.Count > 0 && CommonTool.ConvertToBool(orderInfoDt.Rows[0]["IsMember"]))
            {
                memberMark = "☆";
            }
            else
            {
                sql = "SELECT * FROM HisOrderInfo WHERE UID='" + EscapeSql(orderID) + "'";
                orderInfoDt = ExecuteQuery(sql);
                if (!object.Equals(null, orderInfoDt) && orderInfoDt.Rows.Count > 0 && CommonTool.ConvertToBool(orderInfoDt.Rows[0]["IsMember"]))
                {
                    memberMark = "☆";
                }
            }
        }
        return memberMark;
    }

    /// <summary>
    /// 获取欢迎词
    /// </summary>
    /// <param name="paramWelcome"></param>
    /// <param name="dishInstroduce"></param>
    /// <returns></returns>
    public string GetWelCome(string paramWelcome, string dishInstroduce)
    {
        // The store-name and phone placeholders are filled from the first SysStoreInfo row, when
        // one exists. The dish-introduction placeholder is always replaced with dishInstroduce,
        // which both generators pass as the Memo6 value.
        string sqlBiaoqianInfo = "SELECT * FROM SysStoreInfo";
        DataTable dtBiaoqianInfo = ExecuteQuery(sqlBiaoqianInfo);
        if (!object.Equals(null, dtBiaoqianInfo) && dtBiaoqianInfo.Rows.Count > 0)
        {
            paramWelcome = paramWelcome.Replace("{门店名称}", dtBiaoqianInfo.Rows[0]["StoreName"].ToString()).Replace("{联系电话}", dtBiaoqianInfo.Rows[0]["Telephone"].ToString());
        }

        return paramWelcome.Replace("{菜品简介}", dishInstroduce);
    }

    /// <summary>
    /// 数字补0不足
    /// </summary>
    /// <param name="preParam"></param>
    /// <param name="lastParam"></param>
    /// <returns></returns>
    protected string PadLeftByZero(string preParam, string lastParam)
    {
        // Both parts are left-padded with '0' to the length of lastParam, so ("3", "12") gives
        // "03/12". A longer preParam is not cut, so ("123", "12") gives "123/12".
        int totalLength = lastParam.Length;
        string strPre = preParam.PadLeft(totalLength, '0');
        string strLast = lastParam.PadLeft(totalLength, '0');
        return strPre + "/" + strLast;
    }

    /// <summary>
    /// 按份打印单份标签
    /// </summary>
    protected void GenerateSingleZhiZuoDishBiaoQianTextOneByOne(StringBuilder biaoQianDanText, Dictionary<string, object> orderZhuoTai, Dictionary<string, object> orderZhuoTaiDish, bool isPackage, decimal sumDishNum, decimal curDishNum, string memberMark, string dishTCPrice, string StoreName, bool showDishSum, bool showDishYuanPrice, string Remark, List<SysBiaoQianDetail> mobanSource, bool isbuda)
    {
        // Both greeting templates are read from settings on every call.
        string Welcome = Settings.GetSystemConfig("BiaoQianGreeting", "").Trim();
        string Welcome1 = Settings.GetSystemConfig("BiaoQianGreeting1", "").Trim();

        // The label count is the floor of DishNum plus DishZengSongNum, so 2.5 prints 2 labels and
        // 0 prints none. When it is 0 the loop never runs, so the price division by diskNum is
        // never reached.
        int diskNum = (int)Math.Floor((decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()) + decimal.Parse(orderZhuoTaiDish["DishZengSongNum"].ToString())));
        for (int i = 0; i < diskNum; i++)
        {
            Dictionary<string, string> lableContent = new Dictionary<string, string>();
            // The member mark is put in front of the dish name.
            string DishName = memberMark;
            if (!isPackage)
            {
                DishName += orderZhuoTaiDish["DishName"].ToString().Trim();
            }
            else
            {
                // The isPackage flag from the caller marks package children with a "(套)" prefix.
                DishName += "(套)" + orderZhuoTaiDish["DishName"].ToString().Trim() + "";
            }
            string ZuoFa = orderZhuoTaiDish["ZuoFaNames"] == null ? "" : orderZhuoTaiDish["ZuoFaNames"].ToString();
            string KouWei = orderZhuoTaiDish["KouWeiNames"] == null ? "" : orderZhuoTaiDish["KouWeiNames"].ToString();
            string ZTName = orderZhuoTai["ZhuoTaiName"] == null ? "" : orderZhuoTai["ZhuoTaiName"].ToString();
            string Unit = orderZhuoTaiDish["UnitName"] == null ? "" : orderZhuoTaiDish["UnitName"].ToString();
            // AddTime has 'T' replaced with a space; a null value falls back to the current time.
            string AddTime = orderZhuoTaiDish["AddTime"] == null ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") :
                orderZhuoTaiDish["AddTime"].ToString().Replace("T", " ");

            // An empty table name prints as "补". When isbuda is set, other names get the prefix "补
            // ".
            ZTName = string.IsNullOrEmpty(ZTName) ? "补" : ZTName;
            if (isbuda && !ZTName.Equals("补"))
            {
                ZTName = "补 " + ZTName;
            }

            string PL = string.Empty;
            if (orderZhuoTaiDish.ContainsKey("Memo6") && !object.Equals(orderZhuoTaiDish["Memo6"], null) && !string.IsNullOrEmpty(orderZhuoTaiDish["Memo6"].ToString().Trim()))
            {
                PL = orderZhuoTaiDish["Memo6"].ToString().Trim();
            }

            string Introduction = string.Empty;
            if (orderZhuoTaiDish.ContainsKey("Memo") && !object.Equals(orderZhuoTaiDish["Memo"], null) && !string.IsNullOrEmpty(orderZhuoTaiDish["Memo"].ToString().Trim()))
            {
                Introduction = orderZhuoTaiDish["Memo"].ToString().Trim();
            }

            // The per-label price is the row total divided by the label count, so 30 over 3 labels
            // gives 10. Package children use dishTCPrice instead, which was worked out from the
            // child's own quantity.
            string AfterDishStandardMoney = showDishYuanPrice ? Formatter.DecimalFormatter(decimal.Parse(orderZhuoTaiDish["DishTotalMoney"].ToString()) / diskNum) : Formatter.DecimalFormatter(decimal.Parse(orderZhuoTaiDish["DishPaidMoney"].ToString()) / diskNum);
            string Money = isPackage ? dishTCPrice : AfterDishStandardMoney;
            string DishNum = string.Empty;
            // Without showDishSum, numbers run within the dish, for example "2/3". With it, they
            // run across the whole order: curDishNum 4 and sumDishNum 10 give "04/10" for i = 0
            // and "05/10" for i = 1.
            if (!showDishSum)
            {
                DishNum = PadLeftByZero((i + 1).ToString().Trim(), diskNum.ToString().Trim());
            }
            else
            {
                DishNum = PadLeftByZero((i + (int)Math.Floor(curDishNum)).ToString().Trim(), ((int)Math.Floor(sumDishNum)).ToString().Trim());
            }

            lableContent.Add("StoreName", StoreName);
            lableContent.Add("DishName", DishName);
            lableContent.Add("ZuoFa", ZuoFa);
            lableContent.Add("KouWei", KouWei);

            lableContent.Add("PL", PL);
            lableContent.Add("Introduction", Introduction);
            lableContent.Add("WelCome1", GetWelCome(Welcome, PL));
            lableContent.Add("WelCome2", GetWelCome(Welcome1, PL));
            lableContent.Add("PrintTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            lableContent.Add("ZTName", ZTName);
            // Money must parse back into a decimal and is shown with one decimal place.
            lableContent.Add("Money", Convert.ToDecimal(Money).ToString("0.0"));
            lableContent.Add("DishNum", DishNum);
            lableContent.Add("Unit", Unit);
            lableContent.Add("Remark", Remark);
            //桌台菜品添加时间
            lableContent.Add("AddTime", AddTime);
            // Unlike the per-row generator, no OrderZhuoTaiDishID key is added here.
            lableContent.Add("OrderZhuoTaiID", orderZhuoTai["UID"].ToString());
            lableContent.Add("OrderID", orderZhuoTai["OrderID"].ToString());

            // A new template builder is made for each label. QueryBiaoQian appends that label to
            // the shared biaoQianDanText.
            CreateBiaoQianMoBan _biaoqianMoBan = new CreateBiaoQianMoBan();
            _biaoqianMoBan.QueryBiaoQian(biaoQianDanText, lableContent, mobanSource);
        }
    }

    /// <summary>
    /// 打印单份标签
    /// </summary>
    protected void GenerateSingleZhiZuoDishBiaoQianText(StringBuilder biaoQianDanText, Dictionary<string, object> orderZhuoTai, Dictionary<string, object> orderZhuoTaiDish, string memberMark, string StoreName, string Remark, bool showDishYuanPrice, List<SysBiaoQianDetail> mobanSource, bool isbuda)
    {
        // This is one label for the whole row. It is marked as a package with "(套)" unless Memo2
        // is non-null and is not "套", so a null Memo2 is also marked.
        string DishName = memberMark;
        if (orderZhuoTaiDish["Memo2"] != null && !orderZhuoTaiDish["Memo2"].ToString().Trim().Equals("套"))
        {
            DishName += orderZhuoTaiDish["DishName"].ToString().Trim();
        }
        else
        {
            DishName += "(套)" + orderZhuoTaiDish["DishName"].ToString().Trim() + "";
        }

        string ZuoFa = orderZhuoTaiDish["ZuoFaNames"] == null ? "" : orderZhuoTaiDish["ZuoFaNames"].ToString();
        string KouWei = orderZhuoTaiDish["KouWeiNames"] == null ? "" : orderZhuoTaiDish["KouWeiNames"].ToString();
        string ZTName = orderZhuoTai["ZhuoTaiName"] == null ? "" : orderZhuoTai["ZhuoTaiName"].ToString();
        string Unit = orderZhuoTaiDish["UnitName"] == null ? "" : orderZhuoTaiDish["UnitName"].ToString();
        ZTName = string.IsNullOrEmpty(ZTName) ? "补" : ZTName;
        if (isbuda && !ZTName.Equals("补"))
        {
            ZTName = "补 " + ZTName;
        }

        string PL = string.Empty;
        if (orderZhuoTaiDish.ContainsKey("Memo6") && !object.Equals(orderZhuoTaiDish["Memo6"], null) && !string.IsNullOrEmpty(orderZhuoTaiDish["Memo6"].ToString().Trim()))
        {
            PL = orderZhuoTaiDish["Memo6"].ToString().Trim();
        }

        string Introduction = string.Empty;
        if (orderZhuoTaiDish.ContainsKey("Memo") && !object.Equals(orderZhuoTaiDish["Memo"], null) && !string.IsNullOrEmpty(orderZhuoTaiDish["Memo"].ToString().Trim()))
        {
            Introduction = orderZhuoTaiDish["Memo"].ToString().Trim();
        }

        string Welcome = Settings.GetSystemConfig("BiaoQianGreeting", "").Trim();
        string Welcome1 = Settings.GetSystemConfig("BiaoQianGreeting1", "").Trim();

        string WelCome1 = GetWelCome(Welcome, PL);

        string WelCome2 = GetWelCome(Welcome1, PL);

        // The printed quantity is DishNum plus DishZengSongNum, formatted below with "0.###", so
        // 1.500 shows as "1.5".
        string DishNum = (decimal.Parse(orderZhuoTaiDish["DishNum"].ToString()) + decimal.Parse(orderZhuoTaiDish["DishZengSongNum"].ToString())).ToString();
        // The amount is the whole row's DishTotalMoney or DishPaidMoney, not a unit price, and is
        // shown below with one decimal place.
        string AfterDishStandardMoney1 = showDishYuanPrice ? Formatter.DecimalFormatter(decimal.Parse(orderZhuoTaiDish["DishTotalMoney"].ToString())) : Formatter.DecimalFormatter(decimal.Parse(orderZhuoTaiDish["DishPaidMoney"].ToString()));
        string Money = showDishYuanPrice ? AfterDishStandardMoney1 : AfterDishStandardMoney1;

        string AddTime = orderZhuoTaiDish["AddTime"] == null ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : orderZhuoTaiDish["AddTime"].ToString().Replace("T", " ");

        Dictionary<string, string> lableContent = new Dictionary<string, string>();
        lableContent.Add("StoreName", StoreName);
        lableContent.Add("DishName", DishName);
        lableContent.Add("ZuoFa", ZuoFa);
        lableContent.Add("KouWei", KouWei);
        lableContent.Add("PL", PL);
        lableContent.Add("Introduction", Introduction);
        lableContent.Add("WelCome1", WelCome1);
        lableContent.Add("WelCome2", WelCome2);
        lableContent.Add("PrintTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        lableContent.Add("ZTName", ZTName);
        lableContent.Add("Money", Convert.ToDecimal(Money).ToString("0.0"));
        lableContent.Add("DishNum", Convert.ToDecimal(DishNum).ToString("0.###"));
        lableContent.Add("Unit", Unit);
        lableContent.Add("Remark", Remark);
        //桌台菜品添加时间
        lableContent.Add("AddTime", AddTime);
        lableContent.Add("OrderZhuoTaiID", orderZhuoTai["UID"].ToString());

        lableContent.Add("OrderID", orderZhuoTai["OrderID"].ToString());
        // OrderZhuoTaiDishID is included only in these per-row labels.
        lableContent.Add("OrderZhuoTaiDishID", orderZhuoTaiDish["UID"].ToString());


        CreateBiaoQianMoBan _biaoqianMoBan = new CreateBiaoQianMoBan();
        _biaoqianMoBan.QueryBiaoQian(biaoQianDanText, lableContent, mobanSource);
    }
        /// <summary>
        /// One row of SysBiaoQianDetail holds one field placement of a label template. The
        /// properties are filled from the joined query columns by EntityTool.ToList. PaperType
        /// comes from the SysBiaoQian header, so it repeats on every row of a template.
        /// </summary>
        public class SysBiaoQianDetail
        {
            public string UID { get; set; }
            public string BiaoQianUID { get; set; }
            public int X { get; set; }
            public int Y { get; set; }
            public int FontSize { get; set; }
            public int Bold { get; set; }
            public int Width { get; set; }

            public string FiledName { get; set; }

            public int LineNum { get; set; }

            public bool ShowTitle { get; set; }
            public string ShowTitleName { get; set; }
            public string dateFormat { get; set; }
            public string Font { set; get; }
            public bool IsEnable { get; set; }
            public string AddUser { get; set; }
            public DateTime AddTime { get; set; }
            public string PaperType { set; get; }
        }
        #endregion
    }
}
