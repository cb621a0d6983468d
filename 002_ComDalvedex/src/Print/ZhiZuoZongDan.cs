/*
 * Builds the text of a printed summary ticket for an order's dishes: an abstract base whose two
 * subclasses, picked by paper width in the static factories, supply the dish lines and the overall
 * `Generate` output. Both constructors run `Init`, which fills the shared `param` style options
 * either from a JSON string returned by the virtual `GetDanJuParam` or, failing that, from system
 * configuration. The title, blank-line and print-count helpers read `param`, `Printer` and the
 * store name. The list helpers query the dish tables to attach sort keys or second names to the
 * order's dish dictionaries before subclasses print them. Because `Init` runs inside the base
 * constructor, an override of `GetDanJuParam` executes before any derived constructor body.
 */
using Com.Dalvedex.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Com.Dalvedex.Print
{
    public abstract class ZhiZuoZongDan : DanJu
    {
        /// <summary>
        /// Assigned in `Init`, either from deserialized JSON or by `InitParam`, and read by the
        /// title, blank-line and subclass printing code.
        /// </summary>
        protected Param param;

        /// <summary>
        /// Returns the complete ticket text for one order table, built from its plain dishes and
        /// package dishes.
        /// </summary>
        public abstract string Generate(string orderzhuotaiid, List<Dictionary<string, object>> orderDishList, List<Dictionary<string, object>> orderPackageDishList, string paramSerialNum);

        public ZhiZuoZongDan()
        {
            // Runs here so `param` and `LianTaiNum` are set before any printing method can read
            // them.
            Init();
        }

        /// <summary>
        /// The command is handed to the base class, which the query helpers below rely on through
        /// `ExecuteQuery`.
        /// </summary>
        public ZhiZuoZongDan(IDbCommand cmd) : base(cmd)
        {
            Init();
        }

        /// <summary>
        /// 是否为加菜总单
        /// </summary>
        public bool IsMultiSongDan { get; set; }
        /// <summary>
        /// 是否含有联台
        /// </summary>
        public int LianTaiNum { get; set; }

        /// <summary>
        /// Wraps the printer name in parentheses for appending to a title, and gives an empty
        /// string when there is no name, so titles never end in "()".
        /// </summary>
        protected string GeneratePrinterName() {
            if(!string.IsNullOrEmpty(GetPrinterName))
            {
                return "("+GetPrinterName+")";
            }
            return string.Empty;
        }

        /// <summary>
        /// 总单标题行打印
        /// </summary>
        /// <param name="zongDanText"></param>
        protected void GenerateDanJuTitleName(StringBuilder zongDanText)
        {
            // The add-dish mark is added only when the ticket is an added-dish ticket and the mark
            // option is on.
            var jiabiao = IsMultiSongDan && param.showAddDishMark ? "(加菜)" : "";
            // Big-font add-dish titles print the single character "加" through its own
            // `GetPrintLine` call with 0 and 9. The rest of the title goes through
            // `GetAnotherPrintCmd` at the configured title font.
            if (IsMultiSongDan && param.showAddDishMark && param.showAddDishBigFont)
            {
                // Mode "2" prints the store name with the printer name on one line, then the
                // ticket title with the mark on a second line.
                if (!object.Equals(param.titleShowMode, null) && "2".Equals(param.titleShowMode))
                {
                    // A blank or whitespace-only store name drops to the one-line title form
                    // below.
                    string storename = UserManager.StoreName.Trim();
                    if (!string.IsNullOrEmpty(storename))
                    {
                        zongDanText.Append(GetPrintLine("加" + GetAnotherPrintCmd(" " + storename + GeneratePrinterName(), 1, Convert.ToInt32(param.titleFont)), 0, 9));
                        zongDanText.Append(GetPrintLine("制作总单" + jiabiao, 1, Convert.ToInt32(param.titleFont)));
                      
                    }
                    else
                    {
                        zongDanText.Append(GetPrintLine("加" + GetAnotherPrintCmd(" 制作总单" + jiabiao + GeneratePrinterName(), 1, Convert.ToInt32(param.titleFont)), 0, 9));
                    }
                }
                else if (!object.Equals(param.titleShowMode, null) && "1".Equals(param.titleShowMode))
                {
                    string storename = UserManager.StoreName.Trim();
                    if (!string.IsNullOrEmpty(storename))
                    {
                        zongDanText.Append(GetPrintLine("加" + GetAnotherPrintCmd(" " + storename + GeneratePrinterName(), 1, Convert.ToInt32(param.titleFont)), 0, 9));
                       
                    }
                    else
                    {
                        zongDanText.Append(GetPrintLine("加" + GetAnotherPrintCmd(" 制作总单" + jiabiao + GeneratePrinterName(), 1, Convert.ToInt32(param.titleFont)), 0, 9));
                    }
                }
                else {
                    // Any other mode, including the default "0", prints the ticket title with mark
                    // and printer name on one line.
                    zongDanText.Append(GetPrintLine("加" + GetAnotherPrintCmd(" 制作总单" + jiabiao + GeneratePrinterName(), 1, Convert.ToInt32(param.titleFont)), 0, 9));
                }
            }
            else
            {
                // Without the big-font add-dish case, the same three modes are printed with plain
                // `GetPrintLine` calls at the title font.
                if (!object.Equals(param.titleShowMode, null) && "2".Equals(param.titleShowMode))
                {
                    string storename = UserManager.StoreName.Trim();
                    if (!string.IsNullOrEmpty(storename))
                    {
                        zongDanText.Append(GetPrintLine(storename + GeneratePrinterName(), 1, Convert.ToInt32(param.titleFont)));
                        zongDanText.Append(GetPrintLine("制作总单" + jiabiao, 1, Convert.ToInt32(param.titleFont)));
                       
                    }
                    else
                    {
                        zongDanText.Append(GetPrintLine("制作总单" + jiabiao + GeneratePrinterName(), 1, Convert.ToInt32(param.titleFont)));
                    }
                }
                else if (!object.Equals(param.titleShowMode, null) && "1".Equals(param.titleShowMode))
                {
                    string storename = UserManager.StoreName.Trim();
                    if (!string.IsNullOrEmpty(storename))
                    {
                        // Unlike the big-font branch, mode "1" here appends the mark text directly
                        // after the store name.
                        zongDanText.Append(GetPrintLine(storename + jiabiao + GeneratePrinterName(), 1, Convert.ToInt32(param.titleFont)));
                       
                    }
                    else
                    {
                        zongDanText.Append(GetPrintLine("制作总单" + jiabiao + GeneratePrinterName(), 1, Convert.ToInt32(param.titleFont)));
                    }
                }
                else
                {
                    // `titleFont` must parse as an integer in every branch; a non-numeric value
                    // throws `FormatException` out of this method.
                    zongDanText.Append(GetPrintLine("制作总单" + jiabiao + GeneratePrinterName(), 1, int.Parse(param.titleFont)));
                }
            }
        }
        /// <summary>
        /// Only `SIZE80` gets the 80 layout; every other paper type value falls through to the 58
        /// layout.
        /// </summary>
        public static ZhiZuoZongDan GetZhiZuoZongDan(IDbCommand cmd, E_PAPER_TYPE type)
        {
            switch (type)
            {
                case E_PAPER_TYPE.SIZE80:
                    return new ZhiZuoZongDan80(cmd);
                default:
                   return new ZhiZuoZongDan58(cmd);
            }
        }
        /// <summary>
        /// Same choice as the overload above, for instances built without a database command.
        /// </summary>
        public static ZhiZuoZongDan GetZhiZuoZongDan(E_PAPER_TYPE type)
        {
            switch (type)
            {
                case E_PAPER_TYPE.SIZE80:
                    return new ZhiZuoZongDan80();
                default:
                    return new ZhiZuoZongDan58();
            }
        }
        /// <summary>
        /// 总单菜品数量打印
        /// </summary>
        /// <param name="zongDanText"></param>
        /// <param name="orderZhuoTaiDishRow"></param>
        protected abstract void AddZongDanDishPrintText(StringBuilder zongDanText, Dictionary<string, object> orderZhuoTaiDishRow, int serialNum);

        /// <summary>
        /// Subclasses append one dish of a package, with `packageNum` giving the package count.
        /// </summary>
        protected abstract void AddZongDanPackageDishPrintText(StringBuilder zongDanText, Dictionary<string, object> orderPackageDishRow, decimal packageNum);
        /// <summary>
        /// 设置服务员是谁
        /// </summary>
        public string SongDanUser{get;set;}

        /// <summary>
        /// Reads how many copies to print from the printer's `Memo2` column. If there is no
        /// printer, the result stays 1. `TryParse` writes 0 on failure, so an unparsable value such
        /// as "" is reset to 1, while "3" gives 3 and "0" gives 0.
        /// </summary>
        protected int GetZongDanNum()
        {
            int printNum = 1;
            if (!object.Equals(this.Printer, null) && !int.TryParse(this.Printer["Memo2"].ToString(), out printNum))
            {
                printNum = 1;
            }
            return printNum;
        }
        /// <summary>
        /// The empty default makes `Init` fall back to system configuration; subclasses can return
        /// a stored JSON option string instead.
        /// </summary>
        protected virtual string GetDanJuParam() {
            return "";
        }
        protected void Init() {
            string param = GetDanJuParam();
            if (!string.IsNullOrEmpty(param))
            {
                try
                {
                    // The stored option string uses '^' in place of double quotes, so
                    // ^titleFont^:^1^ becomes "titleFont":"1" before parsing.
                    this.param = JsonTool.Deserialize<Param>(param.Replace('^', '"'));
                }
                catch (Exception) {
                    // Any parse failure falls back to configuration, so a malformed option string
                    // never stops construction.
                    this.InitParam();
                }
                
            }
            else {
                this.InitParam();
            }
            // Reset on every `Init`, so a new instance always starts with a count of 1.
            LianTaiNum = 1; 
        }
        public void InitParam()
        {
           
            // Only six flags are read from configuration here; every other option keeps the field
            // initializer default in `Param`.
            param = new Param();
            // A flag is true only when its configuration value is exactly "1"; a missing key
            // yields "0" and so false.
            param.showBigFontPrint = object.Equals("1", Settings.GetSystemConfig("UseBigFontForZongDan", "0"));
            param.showPrice = object.Equals("1", Settings.GetSystemConfig("ShowPriceForZongDan", "0"));
            param.showCaiPinKongHang = object.Equals("1", Settings.GetSystemConfig("ZongDanDishBlank", "0"));
            param.showCaiPinTypeSort = object.Equals("1", Settings.GetSystemConfig("ZongDanBaseType", "0"));
            param.showTaoCanDishTotalNum = object.Equals("1", Settings.GetSystemConfig("ShowSumPackageDishForZhiZuoZongDan", "0"));
            param.showSelectWaiterBeforeDiancai = object.Equals("1", Settings.GetSystemConfig("selectwaiterbeforediancai", "0"));
        }
        /// <summary>
        /// 根据BaseTypeNO
        /// </summary>
        /// <param name="orderDishList"></param>
        /// <returns></returns>
        protected List<Dictionary<string, object>> HandleOrderDishListBaseType(List<Dictionary<string, object>> orderDishList)
        {
            try
            {
                List<Dictionary<string, object>> newOrderDishList = new List<Dictionary<string, object>>();
                // Joins dish types to dishes so each dish row carries its type's `PrintOrder` and
                // its own `DisplayOrder`.
                string sqlBaseDish = "select BaseDishType.UID as TypeID,BaseDishType.PrintOrder,BaseDish.UID as DishID,BaseDish.DisplayOrder from BaseDishType with(nolock) inner join BaseDish with(nolock) on BaseDish.TypeID=BaseDishType.UID ";
                DataTable dtBase = ExecuteQuery(sqlBaseDish, null);
                if (!object.Equals(null, dtBase))
                {
                    for (int i = 0; i < orderDishList.Count; i++)
                    {
                        var dish = orderDishList[i];
                        for (int j = 0; j < dtBase.Rows.Count; j++)
                        {
                            // A dish is kept only when both its type ID and dish ID match a joined
                            // row as strings. Dishes without a match are left out of the result,
                            // and each further matching row would add the dish again.
                            if (dish["DishTypeID"].ToString().Equals(dtBase.Rows[j]["TypeID"].ToString())
                                && dish["DishID"].ToString().Equals(dtBase.Rows[j]["DishID"].ToString()))
                            {
                                // Writes into the caller's dictionaries, so these keys remain on
                                // them even when the method later falls back to the input list.
                                dish["PrintOrder"] = dtBase.Rows[j]["PrintOrder"].ToString();
                                dish["DisplayOrder"] = dtBase.Rows[j]["DisplayOrder"].ToString();
                                newOrderDishList.Add(dish);
                            }
                        }
                    }
                    // Sorts numerically by type print order, then by dish display order, so "2"
                    // comes before "10". A non-numeric value throws, which is caught below.
                    return newOrderDishList.OrderBy(p => Convert.ToInt32(p["PrintOrder"].ToString())).ThenBy(p => Convert.ToInt32(p["DisplayOrder"].ToString())).ToList();
                }
            }
            catch (Exception ex)
            {
                // On any error, and also when the query returns null, the input list is returned
                // in its original order.
                Log.WriteLog("DanJu handleOrderDishListBaseType 错误原因:" + ex.ToString());
            }
            return orderDishList;
        }
        /// <summary>
        /// 根据BaseTypeNO
        /// </summary>
        /// <param name="orderDishList"></param>
        /// <returns></returns>
        protected List<Dictionary<string, object>> handleOrderPackageDishListBaseType(List<Dictionary<string, object>> orderPackageDishList)
        {
            try
            {
                List<Dictionary<string, object>> newOrderPackageDishList = new List<Dictionary<string, object>>();
                string sqlBaseDish = "select BaseDishType.UID as TypeID,BaseDishType.PrintOrder,BaseDish.UID as DishID,BaseDish.DisplayOrder from BaseDishType with(nolock) inner join BaseDish with(nolock) on BaseDish.TypeID=BaseDishType.UID ";
                DataTable dtBase = ExecuteQuery(sqlBaseDish, null);
                if (!object.Equals(null, dtBase))
                {
                    for (int i = 0; i < orderPackageDishList.Count; i++)
                    {
                        var dish = orderPackageDishList[i];
                        for (int j = 0; j < dtBase.Rows.Count; j++)
                        {
                            if (dish["DishTypeID"].ToString().Equals(dtBase.Rows[j]["TypeID"].ToString())
                                && dish["DishID"].ToString().Equals(dtBase.Rows[j]["DishID"].ToString()))
                            {
                                // `Add` throws if a dictionary already has `PrintOrder` or
                                // `DisplayOrder`. The catch below then returns the input list
                                // unsorted, with entries added before the throw still present.
                                dish.Add("PrintOrder", dtBase.Rows[j]["PrintOrder"].ToString());
                                dish.Add("DisplayOrder", dtBase.Rows[j]["DisplayOrder"].ToString());
                                newOrderPackageDishList.Add(dish);
                            }
                        }
                    }
                    // Same numeric two-level ordering as for plain dishes.
                    return newOrderPackageDishList.OrderBy(p => Convert.ToInt32(p["PrintOrder"].ToString())).ThenBy(p => Convert.ToInt32(p["DisplayOrder"].ToString())).ToList();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("DanJu handleOrderDishListBaseType 错误原因:" + ex.ToString());
            }
            return orderPackageDishList;
        }

        /// <summary>
        /// 根据DishName2_总单专用
        /// </summary>
        /// <param name="orderDishList"></param>
        /// <returns></returns>
        protected List<Dictionary<string, object>> handleOrderDishName2(List<Dictionary<string, object>> orderDishList)
        {
            try
            {
                List<Dictionary<string, object>> newOrderDishList = new List<Dictionary<string, object>>();
                // Reads every dish row, then matches order dishes to them by dish UID only.
                string sqlBaseDish = "select * from BaseDish with(nolock) ";
                DataTable dtBase = ExecuteQuery(sqlBaseDish, null);
                if (!object.Equals(null, dtBase))
                {
                    for (int i = 0; i < orderDishList.Count; i++)
                    {
                        var dish = orderDishList[i];
                        for (int j = 0; j < dtBase.Rows.Count; j++)
                        {
                            if (dish["DishID"].ToString().Equals(dtBase.Rows[j]["UID"].ToString()))
                            {
                                // Stores the row's second name as a string on the caller's
                                // dictionary, with an empty string when the value is null.
                                dish["DishName2"] = object.Equals(dtBase.Rows[j]["DishName2"], null) ? "" : dtBase.Rows[j]["DishName2"].ToString();
                                newOrderDishList.Add(dish);
                            }
                        }
                    }
                    // Unlike the sort helpers, this keeps the input order; dishes with no matching
                    // row are dropped.
                    return newOrderDishList;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("DanJu handleOrderDishName2 错误原因:" + ex.ToString());
            }
            return orderDishList;
        }

        protected List<Dictionary<string, object>> GetDishInfoByTypeID(List<Dictionary<string, object>> orderDishList, string typeId)
        {
            // Every dish must carry a numeric `DisplayOrder`, such as one set by
            // `HandleOrderDishListBaseType`, otherwise this throws. The filtered result keeps the
            // sorted order.
            orderDishList = orderDishList.OrderBy(p => Convert.ToInt32(p["DisplayOrder"].ToString())).ToList();
            List<Dictionary<string, object>> newOrderDishList = new List<Dictionary<string, object>>();
            for (int i = 0; i < orderDishList.Count; i++)
            {
                Dictionary<string, object> dish = orderDishList[i];
                // `string.Equals(object)` matches only when the stored type ID is itself a string
                // with the same text; a non-string value never matches.
                if (typeId.Equals(dish["DishTypeID"]))
                {
                    newOrderDishList.Add(dish);
                }
            }
            return newOrderDishList;
        }
        /// <summary>
        /// 联台时，获取联台的所有桌台名称
        /// </summary>
        /// <param name="paramZTName"></param>
        /// <returns></returns>
        protected string GetAllZhuoTaiNameForLianTai(string orderid, bool isLianTai, string paramZTName)
        {
            string allname = "";
            if (isLianTai)
            {
                // Doubles single quotes so the order ID stays inside the SQL string literal.
                var sql = "select * from OrderZhuoTai with(nolock) where OrderID='" + (orderid ?? "").Replace("'", "''") + "'  ";
                DataTable dt = ExecuteQuery(sql, null);
                if (!object.Equals(null, dt))
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        var ztname = dt.Rows[i]["ZhuoTaiName"].ToString().Trim();
                        if (!string.IsNullOrEmpty(ztname))
                        {
                            // Names are comma-joined in row order, with no comma after the last
                            // row; for example, rows A, B, C give "A,B,C". Blank names are
                            // skipped.
                            allname += (i == dt.Rows.Count - 1) ? ztname : (ztname + ",");
                        }

                    }
                }
            }
            // When the order is not joined, or no names were found, the caller's table name is
            // returned unchanged.
            if (!string.IsNullOrEmpty(allname))
            {
                return allname;
            }
            return paramZTName;
        }
        /// <summary>
        /// 是否打印菜品之间的空行
        /// </summary>
        /// <param name="zongDanText"></param>
        protected void addDishBlank(StringBuilder zongDanText)
        {
            // A blank line is added only when the option is on and `PrintBlank` returns something
            // other than whitespace.
            var dishBlank = param.showCaiPinKongHang ? PrintBlank() : "";
            if (!string.IsNullOrEmpty(dishBlank.Trim()))
            {
                zongDanText.Append(dishBlank);
            }
        }
        /// <summary>
        /// 总单菜品打印(长度根据实际纸宽计算)
        /// </summary>
        /// <param name="zongDanText"></param>
        /// <param name="orderZhuoTaiDishRow"></param>
        protected abstract void AddZongDanDishPrintTextForZhaDai(StringBuilder zongDanText, Dictionary<string, object> orderZhuoTaiDishRow, int serialNum);

        /// <summary>
        /// Package-dish counterpart of the method above, taking the package count.
        /// </summary>
        protected abstract void AddZongDanPackageDishPrintTextForZhaDai(StringBuilder zongDanText, Dictionary<string, object> orderPackageDishRow, decimal packageNum);
        /// <summary>
        /// 总单样式参数
        /// </summary>
        protected class Param
        {
            /// <summary>
            /// These initializers are the values used whenever `InitParam` builds the options,
            /// apart from the six flags it reads from configuration. `GenerateDanJuTitleName`
            /// compares `titleShowMode` only with "1" and "2".
            /// </summary>
            public string titleShowMode = "0";//打印总单标题展示模式:0:默认大号加字体快餐店名称加单据名称加(打印机名称)，1:简易模式快餐店名称加(加菜)加(打印机名称),2:简易模式单据名称加(加菜)加(打印机名称)
            /// <summary>
            /// Converted to an integer font size by `GenerateDanJuTitleName`, so it must hold
            /// digits.
            /// </summary>
            public string titleFont = "2";//打印总单标题字号 2是较大  1是正常 DEFAULT 默认是较大
            public string ztFont = "3";//打印总单桌台字号:1是大，2是较大 0是正常
            public bool showBigFontPrint = false;//是否使用大字体打印
            public bool showPrice = false;//总单上是否显示价格
            public bool showCaiPinKongHang = false;//菜品间是否打印空行
            public bool showCaiPinTypeSort = false;//菜品类型排序，菜品类型BaseType排序
            public bool showTaoCanDishTotalNum = false;//是否显示套餐菜品总数量
            public bool showSelectWaiterBeforeDiancai = false;//点菜前选择服务员
            public bool showNewLineForKWZF = false;//口味做法另行显示
            public bool showJiForDish = false;//菜品显示份数拆分单品
            public bool showZengSongReson = false;//显示赠送原因
            public bool showSerialNumber = false;//是否显示序号
            public bool showBlankSpaceInstead = false;//赠送菜品使用空格代替星号||||
            public bool showAddDishMark = false;//加菜单标识
            public bool showDishTypeName = false;//显示菜品类型名称
            public bool showDishAlias = false;//菜品是否显示菜品助记码
            public bool showCallNumberCode = false;//显示取菜号和口令
            public bool showAddDishBigFont = false;//加菜标识大字号
            public bool showAllZhuoNameForLianTai = false;//联台打印所有联台桌台名称
            /// <summary>
            /// (显示底部桌台（当桌号过滤规则为:四角桌号接顺序二时，且原尾单有多个桌台名时,该开关有用，否则默认不显示)
            /// </summary>
            public bool showBottomZhuoTai = false;//总单底部添加当前联台所有桌台名称
            public bool showZhuoTaiForFourCorners = false;//根据四角桌号特殊打印（默认总单打印桌台名称）
            public bool showDishTotalNumForLianTai=false;//显示菜品总份数（一遍加菜时使用主要用于联台直接点菜时）showDishTotalForLianTai
            public bool showOrderCodeBigger = false;//打印总单订单号放大体现（根据打印提示文本GetOrderCodeForPrint方法控制，即原先的空格变成加字体放大控制）

            public bool showCashier = true;//显示收银员姓名  打印总单，打印账单
            public bool showZhangDanHao = true;//显示菜品折扣率
            public bool showPeople = true;//显示人数
            public bool showPrintTime = true;//显示打印时间  打印预结单
            public bool showHeJi = true;//显示合计折扣价,打印预结单，打印账单控制折扣价起作用
            public bool showDishTypeMoney = true;//显示菜品类型金额汇总
            public string selTableAlignment = "1";//桌台对齐方式
            public bool showZengSongNum = true;//显示赠送菜品数量
             public string showTimeFont = "0";//已增加：打印预结单和打印账单上打印时间的字号相对较大，目前仅支持1盒2（大）

            public string showZFKWPrefix = "";//显示口味螺丝头符号
        }
    }
}
