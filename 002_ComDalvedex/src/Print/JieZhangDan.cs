/*
 * Builds receipt text for an order by appending formatted print lines to a StringBuilder: returned
 * and gifted dish rows, per-dish discounts, greetings, titles, invoice pickup vouchers, group-buy
 * codes and order-source banners. Print options live in a nested Param object that Init fills
 * during construction. Init either deserializes the string from GetDanJuParam, where '^' stands
 * for '"', or, when that string is empty or cannot be read, builds defaults and settings through
 * InitParam. The writers read param afterwards. GetJieZhangDan picks the concrete subclass by
 * paper width, and the writers branch on paperType to choose column widths. Most data is read
 * through ExecuteQuery, with string values passed through SqlEscape. Random greeting picks share
 * the instance's list of already used greeting UIDs across calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Newtonsoft.Json.Linq;

namespace Com.Dalvedex.Print
{
    /// <summary>
    /// 结账单基类
    /// </summary>
    public abstract class JieZhangDan : DanJu
    {
        /// <summary>
        /// Print options for this instance, set by Init in both constructors. IsHandleDishData
        /// tolerates a null value here, but the other writers dereference it directly.
        /// </summary>
        protected Param param;
        /// <summary>
        /// Read once from DataManager.UsingSqlServer when the instance is created, and handed to
        /// GetWelcome.QueryWelCome whenever a random greeting is picked.
        /// </summary>
        private readonly bool useSqlServer = DataManager.UsingSqlServer;

        /// <summary>
        /// UIDs of greeting rows already chosen by this instance. SetPositionWelcome passes the
        /// list to QueryWelCome and appends each pick, so the list grows over the instance's life
        /// and is shared by all three greeting slots.
        /// </summary>
        private List<string> list = new List<string>();

        /// <summary>
        /// Six settlement account names, in received/discount pairs for three group-buy channels.
        /// The field is public and mutable, so callers can read or change the list.
        /// </summary>
        public List<string> cwkmArrTmp = new List<string>()
            {"美团团购实收", "美团团购优惠", "抖音团购实收", "抖音团购优惠", "快手团购实收", "快手团购优惠"};

        /// <summary>
        /// Option bag filled either by Init's JSON deserialization or by InitParam, which starts
        /// from the initializers below. String fields that hold numbers are later parsed with
        /// Convert.ToInt32 or int.Parse, so they must contain integer text.
        /// </summary>
        protected internal class Param
        {
            /// <summary>
            /// 是否显示会员价
            /// </summary>
            public bool showHuiYuanJia;

            /// <summary>
            /// 是否显示会员折后省略的菜品折扣
            /// </summary>
            public bool showHuiYuanJiaZongJia;

            /// <summary>
            /// 是否显示单品折扣
            /// </summary>
            public bool showItemDiscount;

            /// <summary>
            /// 是否显示反结账记录
            /// </summary>
            public bool showFanPaidInfo;

            /// <summary>
            /// 是否打印第二条话
            /// </summary>
            public bool showWelcome2;

            /// <summary>
            /// 是否打印第三条话
            /// </summary>
            public bool showWelcome3;

            /// <summary>
            /// 是否随机话
            /// </summary>
            public bool showRandomWelcome;

            /// <summary>
            /// 是否随机话
            /// </summary>
            public bool showRandomWelcome2;

            /// <summary>
            /// 是否随机话
            /// </summary>
            public bool showRandomWelcome3;

            /// <summary>
            /// 是否打印Logo
            /// </summary>
            public bool showLogo;

            /// <summary>
            /// 显示卡号加密
            /// </summary>
            public bool showHYInfoCardJM;

            /// <summary>
            /// 显示会员赠送信息
            /// </summary>
            public bool showHuiYuanZengSongForDanJu;

            /// <summary>
            /// 显示菜品介绍
            /// </summary>
            public bool showIntroductionOfDishes;

            /// <summary>
            /// 打印套餐子菜品的数量是否乘以套餐数量
            /// </summary>
            public bool showTaoCanDishNum;

            /// <summary>
            /// 显示服务员
            /// </summary>
            public bool showWaiter;

            /// <summary>
            /// 是否显示菜品价格
            /// </summary>
            public bool showDishPrice;

            /// <summary>
            /// 统计相同的套餐菜品打印
            /// </summary>
            public bool showMergeSameTaoCan;

            /// <summary>
            /// 显示打印次数
            /// </summary>
            public bool showPrintCount;

            /// <summary>
            /// 订单号放大
            /// </summary>
            public bool showOrderCodeBigger;

            /// <summary>
            /// 显示消费总计
            /// </summary>
            public bool showConsumptionTotal;

            /// <summary>
            /// 显示原价
            /// </summary>
            public bool showYuanJia;

            /// <summary>
            /// 显示餐别
            /// </summary>
            public bool showCanBie;

            /// <summary>
            /// 显示折后价
            /// </summary>
            public bool showZheHouJia;

            /// <summary>
            /// 显示会员信息
            /// </summary>
            public bool showRelatedMemberInfo;

            /// <summary>
            /// 显示手机号
            /// </summary>
            public bool showPhone;

            /// <summary>
            /// 分类名称
            /// </summary>
            public bool showDishTypeName;

            /// <summary>
            /// 统计类型
            /// </summary>
            public bool showDishStatisticsTypeName;

            /// <summary>
            /// 加价做法放在菜品上面
            /// </summary>
            public bool showZuoFaAddPrice;

            /// <summary>
            /// 菜品自编码
            /// </summary>
            public bool showCallNumberCode;

            /// <summary>
            /// 会员名称加密
            /// </summary>
            public bool showHYNameJM;

            /// <summary>
            /// 显示结算时间
            /// </summary>
            public bool showJieSuanTime;

            /// <summary>
            /// 消费总计加赠送值
            /// </summary>
            public bool showConsumptionTotalAddZSMoney;

            /// <summary>
            /// 显示服务费
            /// </summary>
            public bool showServiceFee;

            /// <summary>
            /// 显示单据来源
            /// </summary>
            public bool showOrderSource;

            /// <summary>
            /// 显示菜品总数
            /// </summary>
            public bool showDishTotalNum;

            /// <summary>
            /// 显示套餐菜品
            /// </summary>
            public bool showTaoCanDish = true;

            /// <summary>
            /// 显示退菜信息
            /// </summary>
            public bool showTuiCai = true;

            /// <summary>
            /// 显示优惠信息
            /// </summary>
            public bool showYouHuiInfo = true;
            /// <summary>
            /// 是否显示优惠信息_明细
            /// </summary>
            public bool showYouHuiInfoDetail=true;

            /// <summary>
            /// 打印抹零金额
            /// </summary>
            public bool showMoLingMoney = true;

            /// <summary>
            /// 显示统计类型
            /// </summary>
            public bool showStatisticsType = true;

            /// <summary>
            /// 显示付款方式
            /// </summary>
            public bool showPayManner = true;

            /// <summary>
            /// 显示欢迎词
            /// </summary>
            public bool showWelcome = true;

            /// <summary>
            /// 显示二维码
            /// </summary>
            public bool showQrcode = true;

            /// <summary>
            /// 显示支付信息
            /// </summary>
            public bool showPaidInfo = true;

            /// <summary>
            /// 显示发票金额
            /// </summary>
            public bool showFPMoney = true;

            /// <summary>
            /// 字体   0水平 1垂直 2水平垂直
            /// </summary>
            public string titleFont = "1";

            /// <summary>
            ///  标题展示样式 0只展示商家名称，1只展示单据名称，2商家名称和单据名称
            /// </summary>
            public string titleShowMode = "0";

            /// <summary>
            /// 台号字体大小
            /// </summary>
            public string ztFont = "3";

            /// <summary>
            /// 显示会员信息
            /// </summary>
            public bool showHYInfo = true;

            /// <summary>
            /// 显示做法
            /// </summary>
            public bool showZuoFa = true;

            /// <summary>
            /// 显示口味
            /// </summary>
            public bool showKouWei = true;

            /// <summary>
            /// Font codes for the three greeting lines. WriteGreeting picks one according to the
            /// greeting key and converts it with Convert.ToInt32, so it must be integer text; a
            /// null value becomes 0.
            /// </summary>
            public string ShowWelcomeFont1 = "1";

            public string ShowWelcomeFont2 = "1";

            public string ShowWelcomeFont3 = "1";

            /// <summary>
            /// Alignment codes for the same three greetings. WriteGreeting converts them the same
            /// way, and a null value also becomes 0.
            /// </summary>
            public string ShowWelcomeAlign1 = "0";

            public string ShowWelcomeAlign2 = "0";

            public string ShowWelcomeAlign3 = "0";

            /// <summary>
            /// 添加Logo单独展示功能
            /// logo打印位置参数:1:头部Logo打印,2:尾部Logo打印,0:隐藏(不参与打印)
            /// </summary>
            public string showLogoPosition = "1";

            /// <summary>
            /// 欢迎语打印位置(0:隐藏;1:头部;2:尾部)
            /// </summary>
            public string welposition1 = "2";

            /// <summary>
            /// 欢迎语打印位置(0:隐藏;1:头部;2:尾部)
            /// </summary>
            public string welposition2 = "2";

            /// <summary>
            /// 欢迎语打印位置(0:隐藏;1:头部;2:尾部)
            /// </summary>
            public string welposition3 = "2";

            /// <summary>
            /// InitParam never assigns these header toggles, so they stay true unless the JSON read
            /// by Init supplies other values.
            /// </summary>
            public bool showZhangDanHao = true;
            public bool showCashier1 = true;
            public bool showPeople1 = true;
            public bool showKaiTaiTime1 = true;
            public bool showPrintTime1 = true;

            /// <summary>
            /// 菜品
            /// </summary>
            public string selDishFont = "0";
            /// <summary>
            /// InitParam does not assign showMergeSameDishPrint or selDishDisplay, so both keep
            /// these defaults unless Init's JSON overrides them.
            /// </summary>
            public bool showMergeSameDishPrint = true;
            public string selDishDisplay = "0";

            /// <summary>
            /// 备注
            /// </summary>
            public string selRemarkFont = "0";

            /// <summary>
            /// selWMTitleFont, selRemarkPosition and the flags on the next lines keep these
            /// initializers unless Init's JSON gives other values, because InitParam does not touch
            /// them.
            /// </summary>
            public string selWMTitleFont = "0";
            public bool showYHQType = true;
            public bool showMemberPoints = true;
            public string selRemarkPosition = "1";
            public bool showPrintThirdPartyVoucherCode = true;
            public bool showRemark = true;

            /// <summary>
            /// 台位费和点了菜品都存在就不统计金额
            /// 0:不展示菜价总计，有台位费就统计；1:统计两种金额相加；2:仅菜价统计，只用于展示
            /// </summary>
            public string selPrintOption = "0";
        }

        /// <summary>
        /// 具体PrintText的结账单实现
        /// </summary>
        public abstract string Generate(string orderid, bool isOpenQianXiang, bool isWeiXin, bool isWaiMai,
            bool isBuDa, bool isPrintFaPiao = false);

        /// <summary>
        /// Both constructors end by calling Init, so param is ready before any writer runs. Init
        /// calls the virtual GetDanJuParam, and the override executes before the subclass
        /// constructor body has run.
        /// </summary>
        public JieZhangDan()
        {
            Init();
        }

        /// <summary>
        /// Passes the command to DanJu first, then calls Init, so the base part is built before the
        /// options are loaded.
        /// </summary>
        public JieZhangDan(IDbCommand cmd)
            : base(cmd)
        {
            Init();
        }

        /// <summary>
        /// Controls whether each dish's Memo prints under returned and gifted dish rows. It is true
        /// only when param exists and showIntroductionOfDishes is set.
        /// </summary>
        protected override bool IsHandleDishData()
        {
            return !object.Equals(null, this.param) && !object.Equals(null, this.param.showIntroductionOfDishes) &&
                   this.param.showIntroductionOfDishes;
        }

        /// <summary>
        /// Only E_PAPER_TYPE.八十毫米 yields JieZhangDan80; every other value yields JieZhangDan58.
        /// </summary>
        public static JieZhangDan GetJieZhangDan(IDbCommand cmd, E_PAPER_TYPE type)
        {
            if (type == E_PAPER_TYPE.八十毫米)
                return new JieZhangDan80(cmd);
            else
                return new JieZhangDan58(cmd);
        }

        /// <summary>
        /// Makes the same width choice as the overload above, for instances built without a
        /// command.
        /// </summary>
        public static JieZhangDan GetJieZhangDan(E_PAPER_TYPE type)
        {
            if (type == E_PAPER_TYPE.八十毫米)
                return new JieZhangDan80();
            else
                return new JieZhangDan58();
        }

        /// <summary>
        /// Returns the slip text repeated once per copy wanted. A reprint (isBuDa) always gives one
        /// copy. Otherwise the count comes from JieZhangDanNumForMobile when isWeiXin is set, and
        /// from JieZhangDanNum when it is not.
        /// </summary>
        protected string PrintDanJuNum(string printText, bool isBuDa, bool isWeiXin)
        {
            int printcount = 1;
            if (!isBuDa)
            {
                // If the setting is not an integer, TryParse sets printcount to 0 and the method
                // returns an empty string; a count of 0 or less also yields nothing.
                if (isWeiXin)
                    int.TryParse(Settings.GetSystemConfig("JieZhangDanNumForMobile", "1"), out printcount);
                else
                    int.TryParse(Settings.GetSystemConfig("JieZhangDanNum", "1"), out printcount);
            }

            string tmp = "";
            // Copies are joined with nothing between them, so the separation between copies
            // depends on how printText ends. Example: a count of 2 on text T gives TT.
            for (int i = 0; i < printcount; i++)
                tmp += printText;

            return tmp;
        }

        /// <summary>
        /// 写退菜信息
        /// </summary>
        public bool WriteTuiCaiInfo(List<Dictionary<string, object>> orderZhuoTaiDishList,
            System.Text.StringBuilder jieZhangDanText)
        {
            // Returns true when at least one row had a positive DishTuiCaiNum; rows at zero or
            // below are skipped. Each row must supply DishTuiCaiNum, DishName and UnitName, plus
            // DishPrice on 80 mm paper. The numeric values must parse as decimal, or the method
            // throws.
            bool tuiCaiFlag = false;
            for (int i = 0; i < orderZhuoTaiDishList.Count; i++)
            {
                Dictionary<string, object> odd = orderZhuoTaiDishList[i];
                if (decimal.Parse(odd["DishTuiCaiNum"].ToString()) <= 0)
                {
                    continue;
                }

                tuiCaiFlag = true;

                // 58 mm layout. The name column is 16 wide, the quantity-with-unit column is 9 (or
                // 6 when isAiBaoPrinter is false), and the label field is 7. A full line therefore
                // spans 32 or 29, and this width has no price column.
                if (paperType == E_PAPER_TYPE.五十八毫米)
                {
                    int index = 9;
                    if (!isAiBaoPrinter)
                        index = 6;

                    // A name whose GetStrLength fits the 16-wide column shares one line with the
                    // quantity. A longer name prints alone, and the quantity line follows with an
                    // empty 16-wide first column so the columns still line up.
                    if (GetStrLength(odd["DishName"].ToString()) <= 16)
                    {
                        jieZhangDanText.Append(GetPrintLine(
                            FixStringLength(odd["DishName"].ToString(), 16)
                            + FixStringLength(Formatter.DecimalFormatter(decimal.Parse(odd["DishTuiCaiNum"].ToString()))
                                              + odd["UnitName"].ToString(), index)
                            + FixLeftStringLength("退菜", 7), Align.Left, Size.Normal));
                    }
                    else
                    {
                        jieZhangDanText.Append(GetPrintLine(odd["DishName"].ToString(), Align.Left, Size.Normal));
                        jieZhangDanText.Append(GetPrintLine(FixStringLength("", 16)
                                                            + FixStringLength(Formatter.DecimalFormatter(
                                                                                  decimal.Parse(odd["DishTuiCaiNum"]
                                                                                      .ToString()))
                                                                              + odd["UnitName"].ToString(),
                                                                index)
                                                            + FixLeftStringLength("退菜", 7), Align.Left, Size.Normal));
                    }

                    // The dish Memo prints only when IsHandleDishData allows it and the row has a
                    // non-blank Memo; rows without the key are skipped without error.
                    if (IsHandleDishData() && odd.ContainsKey("Memo") &&
                        !string.IsNullOrEmpty(odd["Memo"].ToString().Trim()))
                    {
                        jieZhangDanText.Append(GetPrintLine(odd["Memo"].ToString().Trim(), Align.Left, Size.Normal));
                    }
                }
                else
                {
                    // 80 mm layout. The widths for name, quantity, price and label default to 19,
                    // 9, 7 and 7 (42 in all) and change only when selPrintOption is "1".
                    int index = 19;
                    int firstIndex = 9;
                    int secondIndex = 7;
                    int thirdIndex = 7;
                    if (param.selPrintOption == "1")
                    {
                        // When PeiCaiPrintModelFor80ZhangDan is "1", the widths are 21/10/7/10 if
                        // both member-price flags are on, and 19/11/8/10 otherwise. Each of these
                        // sums to 48.
                        if (Equals(Settings.GetSystemConfig("PeiCaiPrintModelFor80ZhangDan", "0"), "1"))
                        {
                            if (param.showHuiYuanJia && param.showHuiYuanJiaZongJia)
                            {
                                index = 21;
                                firstIndex = 10;
                                secondIndex = 7;
                                thirdIndex = 10;
                            }
                            else
                            {
                                index = 19;
                                firstIndex = 11;
                                secondIndex = 8;
                                thirdIndex = 10;
                            }
                        }
                        else
                        {
                            // Without that setting, showHuiYuanJia alone gives 21/10/10/7, both
                            // flags give 21/10/7/10, and neither gives 19/11/8/10.
                            // WriteTuiCaiInfoForDetail and WriteZengSongInfo repeat the same
                            // table, so the three sections line up only while the tables match.
                            if (param.showHuiYuanJia)
                            {
                                if (param.showHuiYuanJiaZongJia)
                                {
                                    index = 21;
                                    firstIndex = 10;
                                    secondIndex = 7;
                                    thirdIndex = 10;
                                }
                                else
                                {
                                    index = 21;
                                    firstIndex = 10;
                                    secondIndex = 10;
                                    thirdIndex = 7;
                                }
                            }
                            else
                            {
                                index = 19;
                                firstIndex = 11;
                                secondIndex = 8;
                                thirdIndex = 10;
                            }
                        }
                    }

                    // The one-line test uses the name width chosen above. DishPrice fills the
                    // price column, and an unparsable price throws instead of printing a blank.
                    if (GetStrLength(odd["DishName"].ToString()) <= index)
                    {
                        string hang = FixStringLength(odd["DishName"].ToString(), index)
                                      + FixLeftStringLength(Formatter.DecimalFormatter(
                                                                decimal.Parse(odd["DishTuiCaiNum"].ToString()))
                                                            + odd["UnitName"].ToString(), firstIndex)
                                      + FixLeftStringLength(
                                          Formatter.DecimalFormatter(decimal.Parse(odd["DishPrice"].ToString())) ?? "",
                                          secondIndex)
                                      + FixLeftStringLength("退菜", thirdIndex);
                        // The 80 mm rows print at param.selDishFont, which int.Parse requires to
                        // be integer text.
                        jieZhangDanText.Append(GetPrintLine(hang, Align.Left, int.Parse(param.selDishFont)));
                    }
                    else
                    {
                        jieZhangDanText.Append(GetPrintLine(odd["DishName"].ToString(), Align.Left,
                            int.Parse(param.selDishFont)));
                        // FixStringLength(" ", index) fills the name column with blanks, so the
                        // quantity, price and label fall under the same columns as a one-line row.
                        string num = FixStringLength(" ", index)
                                     + FixLeftStringLength(Formatter.DecimalFormatter(
                                                               decimal.Parse(odd["DishTuiCaiNum"].ToString()))
                                                           + odd["UnitName"].ToString(), firstIndex)
                                     + FixLeftStringLength(
                                         Formatter.DecimalFormatter(decimal.Parse(odd["DishPrice"].ToString())) ?? "",
                                         secondIndex)
                                     + FixLeftStringLength("退菜", thirdIndex);
                        jieZhangDanText.Append(GetPrintLine(num, Align.Left, int.Parse(param.selDishFont)));
                    }

                    if (IsHandleDishData() && odd.ContainsKey("Memo") &&
                        !string.IsNullOrEmpty(odd["Memo"].ToString().Trim()))
                    {
                        jieZhangDanText.Append(GetPrintLine(odd["Memo"].ToString().Trim(), Align.Left, Size.Normal));
                    }
                }
            }

            // A false result means nothing was appended to jieZhangDanText.
            return tuiCaiFlag;
        }

        /// <summary>
        /// 直接读取菜品数据
        /// </summary>
        public bool WriteTuiCaiInfoForDetail(System.Text.StringBuilder jieZhangDanText, string orderId)
        {
            // Reads returned items inside packages. Detail rows are joined to their parent dish,
            // and to BaseDish for Memo, and filtered to this order, status 1 on both dish and
            // detail, and a positive DishTuiCaiNum. DishTuiCaiNumTotal scales the detail count by
            // the parent's ordered plus gifted count. Example: parent DishNum 2, DishZengSongNum 1
            // and detail DishTuiCaiNum 1 give 3.
            string sql =
                $" select detail.DishName,detail.DishTuiCaiNum,(dish.DishNum+dish.DishZengSongNum)* detail.DishTuiCaiNum as DishTuiCaiNumTotal,detail.UnitName,bd.Memo,detail.DishPrice  from HisOrderZhuoTaiDish dish "
                + $" inner join HisOrderPackageDishDetail detail on dish.UID = detail.OrderZhuoTaiDishID "
                + $" inner join BaseDish bd on detail.DishID = bd.UID "
                + $" where dish.OrderID = '{SqlEscape(orderId)}' and dish.DishStatusID = 1 and detail.DishStatusID = 1 and detail.DishTuiCaiNum > 0 ";

            var dicList = ExecuteQuery(sql, null).ToDictionaryList();
            bool tuiCaiFlag = false;
            for (var i = 0; i < dicList.Count; i++)
            {
                Dictionary<string, object> odd = dicList[i];
                // Repeats the SQL's DishTuiCaiNum > 0 filter, so every fetched row reaches the
                // printing code.
                if (decimal.Parse(odd["DishTuiCaiNum"].ToString()) <= 0)
                {
                    continue;
                }

                // The "(套)" prefix counts toward the name width, so a row fits one line only when
                // prefix and name together stay within 16 on 58 mm paper or within the 80 mm name
                // width.
                string dishName = "(套)" + odd["DishName"].ToString();
                // showTaoCanDishNum chooses the scaled total over the per-package count. Either
                // way the detail row's UnitName is appended.
                decimal value = param.showTaoCanDishNum
                    ? decimal.Parse(odd["DishTuiCaiNumTotal"].ToString())
                    : decimal.Parse(odd["DishTuiCaiNum"].ToString());

                tuiCaiFlag = true;

                // Both layouts reuse WriteTuiCaiInfo's widths, applied to the prefixed name and
                // the chosen quantity.
                if (paperType == E_PAPER_TYPE.五十八毫米)
                {
                    int index = 9;
                    if (!isAiBaoPrinter)
                        index = 6;

                    if (GetStrLength(dishName) <= 16)
                    {
                        jieZhangDanText.Append(GetPrintLine(
                            FixStringLength(dishName, 16)
                            + FixStringLength(
                                Formatter.DecimalFormatter(value)
                                + odd["UnitName"].ToString(), index)
                            + FixLeftStringLength("退菜", 7), Align.Left, Size.Normal));
                    }
                    else
                    {
                        jieZhangDanText.Append(GetPrintLine(dishName, Align.Left, Size.Normal));
                        jieZhangDanText.Append(GetPrintLine(FixStringLength("", 16)
                                                            + FixStringLength(Formatter.DecimalFormatter(value)
                                                                              + odd["UnitName"].ToString(), index)
                                                            + FixLeftStringLength("退菜", 7), Align.Left, Size.Normal));
                    }

                    if (IsHandleDishData() && odd.ContainsKey("Memo") &&
                        !string.IsNullOrEmpty(odd["Memo"].ToString().Trim()))
                    {
                        jieZhangDanText.Append(GetPrintLine(odd["Memo"].ToString().Trim(), Align.Left, Size.Normal));
                    }
                }
                else
                {
                    // The 80 mm width table matches the one in WriteTuiCaiInfo exactly: 42 by
                    // default, and 48 when selPrintOption is "1".
                    int index = 19;
                    int firstIndex = 9;
                    int secondIndex = 7;
                    int thirdIndex = 7;
                    if (param.selPrintOption == "1")
                    {
                        if (Equals(Settings.GetSystemConfig("PeiCaiPrintModelFor80ZhangDan", "0"), "1"))
                        {
                            if (param.showHuiYuanJia && param.showHuiYuanJiaZongJia)
                            {
                                index = 21;
                                firstIndex = 10;
                                secondIndex = 7;
                                thirdIndex = 10;
                            }
                            else
                            {
                                index = 19;
                                firstIndex = 11;
                                secondIndex = 8;
                                thirdIndex = 10;
                            }
                        }
                        else
                        {
                            if (param.showHuiYuanJia)
                            {
                                if (param.showHuiYuanJiaZongJia)
                                {
                                    index = 21;
                                    firstIndex = 10;
                                    secondIndex = 7;
                                    thirdIndex = 10;
                                }
                                else
                                {
                                    index = 21;
                                    firstIndex = 10;
                                    secondIndex = 10;
                                    thirdIndex = 7;
                                }
                            }
                            else
                            {
                                index = 19;
                                firstIndex = 11;
                                secondIndex = 8;
                                thirdIndex = 10;
                            }
                        }
                    }

                    if (GetStrLength(dishName) <= index)
                    {
                        string hang = FixStringLength(dishName, index)
                                      + FixLeftStringLength(
                                          Formatter.DecimalFormatter(value)
                                          + odd["UnitName"].ToString(), firstIndex)
                                      + FixLeftStringLength(
                                          Formatter.DecimalFormatter(decimal.Parse(odd["DishPrice"].ToString())) ?? "",
                                          secondIndex)
                                      + FixLeftStringLength("退菜", thirdIndex);
                        jieZhangDanText.Append(GetPrintLine(hang, Align.Left, int.Parse(param.selDishFont)));
                    }
                    else
                    {
                        jieZhangDanText.Append(GetPrintLine(dishName, Align.Left,
                            int.Parse(param.selDishFont)));
                        string num = FixStringLength(" ", index)
                                     + FixLeftStringLength(
                                         Formatter.DecimalFormatter(value)
                                         + odd["UnitName"].ToString(), firstIndex)
                                     + FixLeftStringLength(
                                         Formatter.DecimalFormatter(decimal.Parse(odd["DishPrice"].ToString())) ?? "",
                                         secondIndex)
                                     + FixLeftStringLength("退菜", thirdIndex);
                        jieZhangDanText.Append(GetPrintLine(num, Align.Left, int.Parse(param.selDishFont)));
                    }

                    if (IsHandleDishData() && odd.ContainsKey("Memo") &&
                        !string.IsNullOrEmpty(odd["Memo"].ToString().Trim()))
                    {
                        jieZhangDanText.Append(GetPrintLine(odd["Memo"].ToString().Trim(), Align.Left, Size.Normal));
                    }
                }
            }

            // True when at least one package item was printed.
            return tuiCaiFlag;
        }

        /// <summary>
        /// 写赠送信息
        /// </summary>
        public decimal WriteZengSongInfo(List<Dictionary<string, object>> orderZhuoTaiDishList,
            System.Text.StringBuilder jieZhangDanText)
        {
            // Prints gifted rows (DishZengSongNum > 0) labeled "赠送", using the returned-dish
            // column layout, and totals their value. Rows with a zero or negative gifted count add
            // nothing to the text or the total.
            bool zengSongFlag = false;
            decimal zengSongTotalMoney = 0;
            for (int i = 0; i < orderZhuoTaiDishList.Count; i++)
            {
                Dictionary<string, object> odd = orderZhuoTaiDishList[i];
                if (decimal.Parse(odd["DishZengSongNum"].ToString()) <= 0)
                {
                    continue;
                }

                zengSongFlag = true;

                if (paperType == E_PAPER_TYPE.五十八毫米)
                {
                    int index = 9;
                    if (!isAiBaoPrinter)
                        index = 6;

                    if (GetStrLength(odd["DishName"].ToString()) <= 16)
                    {
                        jieZhangDanText.Append(GetPrintLine(
                            FixStringLength(odd["DishName"].ToString(), 16)
                            + FixStringLength(Formatter.DecimalFormatter(decimal.Parse(odd["DishZengSongNum"].ToString()))
                                              + odd["UnitName"].ToString(), index)
                            + FixLeftStringLength("赠送", 7), Align.Left, Size.Normal));
                    }
                    else
                    {
                        jieZhangDanText.Append(GetPrintLine(odd["DishName"].ToString(), Align.Left, Size.Normal));
                        jieZhangDanText.Append(GetPrintLine(FixStringLength("", 16)
                                                            + FixStringLength(
                                                                Formatter.DecimalFormatter(
                                                                    decimal.Parse(odd["DishZengSongNum"].ToString()))
                                                                + odd["UnitName"].ToString(), index)
                                                            + FixLeftStringLength("赠送", 7), Align.Left, Size.Normal));
                    }

                    if (IsHandleDishData() && odd.ContainsKey("Memo") &&
                        !string.IsNullOrEmpty(odd["Memo"].ToString().Trim()))
                    {
                        jieZhangDanText.Append(GetPrintLine(odd["Memo"].ToString().Trim(), Align.Left, Size.Normal));
                    }
                }
                else
                {
                    // The same 80 mm width table as the returned-dish writers, so gifted rows line
                    // up with them.
                    int index = 19;
                    int firstIndex = 9;
                    int secondIndex = 7;
                    int thirdIndex = 7;
                    if (param.selPrintOption == "1")
                    {
                        if (Equals(Settings.GetSystemConfig("PeiCaiPrintModelFor80ZhangDan", "0"), "1"))
                        {
                            if (param.showHuiYuanJia && param.showHuiYuanJiaZongJia)
                            {
                                index = 21;
                                firstIndex = 10;
                                secondIndex = 7;
                                thirdIndex = 10;
                            }
                            else
                            {
                                index = 19;
                                firstIndex = 11;
                                secondIndex = 8;
                                thirdIndex = 10;
                            }
                        }
                        else
                        {
                            if (param.showHuiYuanJia)
                            {
                                if (param.showHuiYuanJiaZongJia)
                                {
                                    index = 21;
                                    firstIndex = 10;
                                    secondIndex = 7;
                                    thirdIndex = 10;
                                }
                                else
                                {
                                    index = 21;
                                    firstIndex = 10;
                                    secondIndex = 10;
                                    thirdIndex = 7;
                                }
                            }
                            else
                            {
                                index = 19;
                                firstIndex = 11;
                                secondIndex = 8;
                                thirdIndex = 10;
                            }
                        }
                    }

                    if (GetStrLength(odd["DishName"].ToString()) <= index)
                    {
                        string hang = FixStringLength(odd["DishName"].ToString(), index)
                                      + FixLeftStringLength(Formatter.DecimalFormatter(
                                                                decimal.Parse(odd["DishZengSongNum"].ToString()))
                                                            + odd["UnitName"].ToString(), firstIndex)
                                      + FixLeftStringLength(
                                          Formatter.DecimalFormatter(decimal.Parse(odd["DishPrice"].ToString())) ?? "",
                                          secondIndex)
                                      + FixLeftStringLength("赠送", thirdIndex);
                        // On 80 mm paper the one-line gifted row prints at Size.Normal. A long
                        // name prints at selDishFont, and its value line then prints at
                        // Size.Normal.
                        jieZhangDanText.Append(GetPrintLine(hang, Align.Left, Size.Normal));
                    }
                    else
                    {
                        jieZhangDanText.Append(GetPrintLine(odd["DishName"].ToString(), Align.Left,
                            int.Parse(param.selDishFont)));
                        string num = FixStringLength(" ", index)
                                     + FixLeftStringLength(Formatter.DecimalFormatter(
                                                               decimal.Parse(odd["DishZengSongNum"].ToString()))
                                                           + odd["UnitName"].ToString(), firstIndex)
                                     + FixLeftStringLength(
                                         Formatter.DecimalFormatter(decimal.Parse(odd["DishPrice"].ToString())) ?? "",
                                         secondIndex)
                                     + FixLeftStringLength("赠送", thirdIndex);
                        jieZhangDanText.Append(GetPrintLine(num, Align.Left, Size.Normal));
                    }

                    if (IsHandleDishData() && odd.ContainsKey("Memo") &&
                        !string.IsNullOrEmpty(odd["Memo"].ToString().Trim()))
                    {
                        jieZhangDanText.Append(GetPrintLine(odd["Memo"].ToString().Trim(), Align.Left, Size.Normal));
                    }
                }

                // Each row adds count times DishPrice. Example: 2 at 18.00 plus 1 at 30.00 gives
                // 66.00.
                zengSongTotalMoney += decimal.Parse(odd["DishZengSongNum"].ToString()) *
                                      decimal.Parse(odd["DishPrice"].ToString());
            }

            // The total line and separator appear only when something was gifted.
            // PrintSeparatedLineNew is used only when selPrintOption is "1"; any other value uses
            // PrintSeparatedLine.
            if (zengSongFlag)
            {
                jieZhangDanText.Append(GetPrintLine("赠送合计:" + FixLeftStringLength(
                    Formatter.DecimalMoneyFormatter(zengSongTotalMoney), 10), Align.Right, 1));
                if (param.selPrintOption == "1")
                {
                    jieZhangDanText.Append(PrintSeparatedLineNew(param.selPrintOption));
                }
                else
                {
                    jieZhangDanText.Append(PrintSeparatedLine());
                }
            }

            // Returns 0 when nothing was gifted.
            return zengSongTotalMoney;
        }

        /// <summary>
        /// Prints when the caller's flag or the IfPrintGreeting setting is on. paramGreet selects
        /// the alignment/font pair: "Greeting" uses the first, "Greeting2" the second, and any
        /// other key the third.
        /// </summary>
        protected void WriteGreeting(System.Text.StringBuilder jieZhangDanText, string paramGreet, bool paramisprintgreeting,string welcome)
        {
            if (paramisprintgreeting || Settings.GetSystemConfig("IfPrintGreeting", "0").Equals("1"))
            {
                string sh = welcome;
                int intAlign1 = 0;
                int intFont1 = 1;
                if (paramGreet.Equals("Greeting"))
                {
                    // Convert.ToInt32 throws on non-numeric text. A null option becomes 0 for both
                    // alignment and font, while the class defaults are alignment "0" and font "1".
                    intAlign1 = !Equals(param.ShowWelcomeAlign1, null)
                        ? Convert.ToInt32(param.ShowWelcomeAlign1)
                        : 0; //对齐1
                    intFont1 = !Equals(param.ShowWelcomeFont1, null) ? Convert.ToInt32(param.ShowWelcomeFont1) : 0; //字体1
                }
                else if (paramGreet.Equals("Greeting2"))
                {
                    intAlign1 = !Equals(param.ShowWelcomeAlign2, null)
                        ? Convert.ToInt32(param.ShowWelcomeAlign2)
                        : 0; //对齐2
                    intFont1 = !Equals(param.ShowWelcomeFont2, null) ? Convert.ToInt32(param.ShowWelcomeFont2) : 0; //字体2
                }
                else
                {
                    intAlign1 = !Equals(param.ShowWelcomeAlign3, null)
                        ? Convert.ToInt32(param.ShowWelcomeAlign3)
                        : 0; //对齐3
                    intFont1 = !Equals(param.ShowWelcomeFont3, null) ? Convert.ToInt32(param.ShowWelcomeFont3) : 0; //字体3
                }

                // Empty text prints nothing, not even the blank line. Otherwise a blank line comes
                // first, then each '^'-separated piece on its own line. Example: "A^B" prints A,
                // then B.
                if (!string.IsNullOrEmpty(sh))
                {
                    jieZhangDanText.Append(PrintBlank());
                    var ziArr = sh.Split('^');
                    for (int j = 0; j < ziArr.Count(); j++)
                    {
                        jieZhangDanText.Append(GetPrintLine(ziArr[j], intAlign1, intFont1));
                    }
                }
            }
        }

        /// <summary>
        /// Uses the passed Param, not the field. Mode "0" prints the header only. Mode "1" prints
        /// the store name, or the header when the store name is blank. Mode "2" prints the store
        /// name then the header, or the header alone when the store name is blank. Any other mode
        /// prints no title. Every title line is centered at titleFont, which must be integer text.
        /// </summary>
        protected void SetTitle(System.Text.StringBuilder jieZhangDanText, string header, Param param)
        {
            switch (param.titleShowMode)
            {
                case "0":
                    jieZhangDanText.Append(GetPrintLine(header, Align.Middle, Convert.ToInt32(param.titleFont)));
                    break;
                case "2":
                {
                    // StoreName is trimmed before the blank check, so a whitespace-only name
                    // counts as missing. It must not be null, because Trim is called on it.
                    var storeName = UserManager.StoreName.Trim();
                    if (!string.IsNullOrEmpty(storeName))
                    {
                        jieZhangDanText.Append(GetPrintLine(storeName, Align.Middle, Convert.ToInt32(param.titleFont)));
                        jieZhangDanText.Append(GetPrintLine(header, Align.Middle, Convert.ToInt32(param.titleFont)));
                    }
                    else
                    {
                        jieZhangDanText.Append(GetPrintLine(header, Align.Middle, Convert.ToInt32(param.titleFont)));
                    }
                }
                    break;
                case "1":
                {
                    var storeName = UserManager.StoreName.Trim();
                    if (!string.IsNullOrEmpty(storeName))
                    {
                        jieZhangDanText.Append(GetPrintLine(storeName, Align.Middle, Convert.ToInt32(param.titleFont)));
                    }
                    else
                    {
                        jieZhangDanText.Append(GetPrintLine(header, Align.Middle, Convert.ToInt32(param.titleFont)));
                    }
                }
                    break;
            }
        }

        /// <summary>
        /// Init calls this hook. An override returns the option JSON for its slip type, using '^'
        /// in place of each double quote. The base returns an empty string, which sends Init to
        /// InitParam.
        /// </summary>
        protected virtual string GetDanJuParam()
        {
            return "";
        }

        /// <summary>
        /// 初始化
        /// </summary>
        protected void Init()
        {
            // Any deserialization failure is caught and replaced by InitParam, so malformed option
            // text quietly yields setting-based defaults instead of an error.
            string danJuParam = GetDanJuParam();
            if (!string.IsNullOrEmpty(danJuParam))
            {
                try
                {
                    // Every '^' becomes '"' before parsing, so a literal '^' in any option value
                    // also turns into a quote.
                    this.param = (Param) JsonTool.Deserialize(danJuParam.Replace('^', '"'), typeof(Param));
                }
                catch
                {
                    this.InitParam();
                }
            }
            else
                this.InitParam();
        }

        /// <summary>
        /// Builds options from the initializers plus system settings. Setting "1" maps to title
        /// mode "2" (store name and header), "2" maps to mode "1" (store name only), and anything
        /// else gives header only.
        /// </summary>
        public void InitParam()
        {
            this.param = new Param();
            var value = Settings.GetSystemConfig("DanJuTitleMode", "0");
            switch (value)
            {
                case "1":
                    param.titleShowMode = "2";
                    break;
                case "2":
                    param.titleShowMode = "1";
                    break;
                default:
                    param.titleShowMode = "0";
                    break;
            }

            // Each flag assigned from a setting is true only when GetSystemConfig returns exactly
            // "1".
            this.param.showStatisticsType =
                Equals(Settings.GetSystemConfig("IsPrintStatisticsInfoForJieZhangDan", "1"), "1"); //是否打印统计类型
            this.param.showTaoCanDish =
                Equals(Settings.GetSystemConfig("IsPrintPackageDishForZhangDan", "1"), "1"); //是否打印套餐菜品
            this.param.showFanPaidInfo =
                Equals(Settings.GetSystemConfig("IsPrintFanJieSuanForJieZhangDan", "1"), "1"); //是否打印反结算
            this.param.showTuiCai = Equals(Settings.GetSystemConfig("IfShowTuiCaiForDanJu", "1"), "1"); //是否打印退菜
            this.param.showWelcome = Equals(Settings.GetSystemConfig("IfPrintGreeting", "0"), "1"); //是否打印欢迎词
            this.param.showQrcode = Equals(Settings.GetSystemConfig("IfPrintTDCode", "0"), "1"); //是否打印二维码
            this.param.showHuiYuanJia = Equals(Settings.GetSystemConfig("IsShowPriceForZheKou", "0"), "1"); //是否打印会员价
            // showZuoFa is forced on regardless of settings. Flags not assigned here keep their
            // initializers, so showHuiYuanJiaZongJia stays false and showPayManner stays true.
            this.param.showZuoFa = true;
            this.param.showKouWei = Equals(Settings.GetSystemConfig("IfShowKouWeiOnDanJu", "1"), "1");
            this.param.showIntroductionOfDishes =
                Equals(Settings.GetSystemConfig("IsShowIntroductionOfDishes", "0"), "1");
        }

        /// <summary>
        /// Prints each of the three greetings whose position equals welposition and whose own show
        /// flag is on. A null position is first reset to "2", so that greeting prints on the "2"
        /// call.
        /// </summary>
        protected void SetPositionWelcome(System.Text.StringBuilder jieZhangDanText, string welposition)
        {
            param.welposition1 = param.welposition1 == null ? "2" : param.welposition1;
            param.welposition2 = param.welposition2 == null ? "2" : param.welposition2;
            param.welposition3 = param.welposition3 == null ? "2" : param.welposition3;
            // The first greeting checks showWelcome, and the other two check showWelcome2 and
            // showWelcome3, so each slot is switched independently.
            if (param.showWelcome && param.welposition1.Equals(welposition))
            {
                string welcome = string.Empty;
                // A random greeting comes from QueryWelCome, which is given the UIDs already used.
                // When it returns null the text stays empty and WriteGreeting prints nothing. A
                // fixed greeting comes from the Greeting setting.
                if (param.showRandomWelcome)
                {
                    DataRow drWelCome = GetWelcome.QueryWelCome(useSqlServer, list);
                    if (drWelCome != null)
                    {
                        if (drWelCome["UID"] != null)
                        {
                            // Records the UID in the shared list, which later picks on this
                            // instance receive, including those for the second and third slots.
                            list.Add(drWelCome["UID"].ToString());
                        }

                        // A null Welcome column value gives empty text.
                        welcome = drWelCome["Welcome"] == null ? string.Empty : drWelCome["Welcome"].ToString();
                    }
                }
                else
                {
                    welcome = Settings.GetSystemConfig("Greeting", "");
                }

                // The show flag is passed as the force flag, so the greeting prints even when
                // IfPrintGreeting is off.
                WriteGreeting(jieZhangDanText, "Greeting", param.showWelcome, welcome);
                // Position "0" adds an extra blank line after the greeting.
                if (welposition.Equals("0"))
                {
                    jieZhangDanText.Append(PrintBlank());
                }
            }

            //
            //  第二条话
            //
            if (param.showWelcome2 && param.welposition2.Equals(welposition))
            {
                string welcome = string.Empty;
                if (param.showRandomWelcome2)
                {
                    DataRow drWelCome = GetWelcome.QueryWelCome(useSqlServer, list);
                    if (drWelCome != null)
                    {
                        if (drWelCome["UID"] != null)
                        {
                            list.Add(drWelCome["UID"].ToString());
                        }

                        welcome = drWelCome["Welcome"] == null ? string.Empty : drWelCome["Welcome"].ToString();
                    }
                }
                else
                {
                    // The second slot mirrors the first. It reads Greeting2 and its own random
                    // flag, and WriteGreeting applies the second alignment/font pair.
                    welcome = Settings.GetSystemConfig("Greeting2", "");
                }

                WriteGreeting(jieZhangDanText, "Greeting2", param.showWelcome2, welcome);

                if (welposition.Equals("0"))
                {
                    jieZhangDanText.Append(PrintBlank());
                }
            }

            //
            //  第三条话
            //
            if (param.showWelcome3 && param.welposition3.Equals(welposition))
            {
                string welcome = string.Empty;
                if (param.showRandomWelcome3)
                {
                    DataRow drWelCome = GetWelcome.QueryWelCome(useSqlServer, list);
                    if (drWelCome != null)
                    {
                        if (drWelCome["UID"] != null)
                        {
                            list.Add(drWelCome["UID"].ToString());
                        }

                        welcome = drWelCome["Welcome"] == null ? string.Empty : drWelCome["Welcome"].ToString();
                    }
                }
                else
                {
                    // The third slot reads Greeting3, and WriteGreeting maps its key to the third
                    // alignment/font pair.
                    welcome = Settings.GetSystemConfig("Greeting3", "");
                }

                WriteGreeting(jieZhangDanText, "Greeting3", param.showWelcome3, welcome);
                if (welposition.Equals("0"))
                {
                    jieZhangDanText.Append(PrintBlank());
                }
            }
        }

        /// <summary>
        /// 获取当前订单明细打折信息
        /// </summary>
        protected List<string> DanXiangZheKou(string orderid, int printType)
        {
            // Returns an empty list when no dish has ZheKouParam below 100. Otherwise element 0 is
            // the printable block and element 1 is the total discount as decimal.ToString text,
            // which callers must parse back.
            List<string> returnList = new List<string>();
            // Combines archived and live dish rows for the order, sorted by AddTime. IFNULL makes
            // a missing DishZheKouMoney count as 0 in the total.
            string yhsql =
                "select * from (select DishName,ZheKouParam,IFNULL(DishZheKouMoney,0) as DishZheKouMoney,AddTime from HisOrderZhuoTaiDish with(nolock)  where OrderID='" +
                SqlEscape(orderid) + "' and ZheKouParam<100   UNION  " +
                "select DishName,ZheKouParam,IFNULL(DishZheKouMoney,0) as DishZheKouMoney,AddTime from OrderZhuoTaiDish with(nolock)  where OrderID='" +
                SqlEscape(orderid) + "' and ZheKouParam<100 ) as t Order By t.AddTime asc ";
            DataTable dtYhDish = ExecuteQuery(yhsql, null);
            if (dtYhDish.Rows.Count > 0)
            {
                decimal yhprice = 0;
                string zkInfo = string.Empty;
                zkInfo += PrintSeparatedLine();
                zkInfo += GetPrintLine("单品折扣:");
                for (int j = 0; j < dtYhDish.Rows.Count; j++)
                {
                    yhprice += decimal.Parse(dtYhDish.Rows[j]["DishZheKouMoney"].ToString());
                    // Each line shows the percent off as 100 minus ZheKouParam, followed by the
                    // negated amount. Example: ZheKouParam 80 and DishZheKouMoney 6.00 print
                    // "(-20%):" and -6.00.
                    zkInfo += GetPrintLine(dtYhDish.Rows[j]["DishName"].ToString() + "(-" +
                                           Formatter.DecimalFormatter((100 -
                                                                       decimal.Parse(dtYhDish.Rows[j]["ZheKouParam"]
                                                                           .ToString()))) +
                                           "%):" + FixLeftStringLength(
                                               Formatter.DecimalMoneyFormatter(
                                                   -decimal.Parse(dtYhDish.Rows[j]["DishZheKouMoney"].ToString())),
                                               10), Align.Right, Size.Normal);
                }

                // The total line prints at font 1 with the sum negated. The same sum is returned
                // unnegated in element 1.
                zkInfo += GetPrintLine("合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-yhprice), 10),
                    Align.Right, 1);
                returnList.Add(zkInfo);
                returnList.Add(yhprice.ToString());
            }

            return returnList;
        }

        /// <summary>
        /// 获取时特价
        /// </summary>
        protected void ShiTeJiaZheKou(System.Text.StringBuilder jieZhangDanText, string orderid, int printType,
            bool flag)
        {
            // Sums DishZheKouMoney over archived and live dishes with a non-empty ShiTeJiaParam.
            // Nothing prints when no rows match or the sum is not positive.
            string yhsql =
                "select * from (select DishName,ShiTeJiaParam,IFNULL(DishZheKouMoney,0) as DishZheKouMoney,AddTime from HisOrderZhuoTaiDish with(nolock)  where OrderID='" +
                SqlEscape(orderid) + "' and IFNULL(ShiTeJiaParam,'') !=''   UNION  " +
                "select DishName,ShiTeJiaParam,IFNULL(DishZheKouMoney,0) as DishZheKouMoney,AddTime from OrderZhuoTaiDish with(nolock)  where OrderID='" +
                SqlEscape(orderid) + "' and IFNULL(ShiTeJiaParam,'') !='' ) as t Order By t.AddTime asc ";
            DataTable dtYhDish = ExecuteQuery(yhsql, null);
            if (dtYhDish.Rows.Count > 0)
            {
                decimal yhprice = 0;
                for (int j = 0; j < dtYhDish.Rows.Count; j++)
                {
                    yhprice += decimal.Parse(dtYhDish.Rows[j]["DishZheKouMoney"].ToString());
                }

                if (yhprice > 0)
                {
                    // flag picks the form: a parenthesized "(其中时特价:" line or a standalone "时特价:"
                    // line. Both print the negated sum.
                    if (flag)
                    {
                        jieZhangDanText.Append(GetPrintLine(
                            "(其中时特价:" + FixLeftStringLength(
                                Formatter.DecimalMoneyFormatter(-yhprice) + ")", 10), Align.Right, Size.Normal));
                    }
                    else
                    {
                        jieZhangDanText.Append(GetPrintLine(
                            "时特价:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(-yhprice), 10),
                            Align.Right, Size.Normal));
                    }
                }
            }
        }

        /// <summary>
        /// 结账单打印发票领取凭证
        /// </summary>
        protected void JieZhangDanAutoPrintFaPiaoVouchers(System.Text.StringBuilder jieZhangDanText, string orderid)
        {
            // The whole voucher is skipped unless IsStartGettingVouchers is "1".
            if (!Equals(Settings.GetSystemConfig("IsStartGettingVouchers", "0"), "1"))
            {
                return;
            }

            // Loads the order with the settling user's TrueName. Because of the inner join, an
            // order that is missing, or whose JieSuanUserID has no user row, produces nothing.
            string sql = "select HisOrderInfo.*,SysGroupUser.TrueName from HisOrderInfo with(nolock) inner join SysGroupUser with(nolock) on SysGroupUser.UID=HisOrderInfo.JieSuanUserID "
                         + $" where HisOrderInfo.UID='{SqlEscape(orderid)}'";
            DataTable dt = ExecuteQuery(sql, null);
            if (dt.Rows.Count <= 0)
            {
                return;
            }

            var drOrder = dt.Rows[0];
            decimal faPiaoMoney = decimal.Parse(drOrder["FaPiaoMoney"].ToString());
            // When FaPiaoMoney is zero or negative, the amount falls back to the summed
            // ShiShouMoney of valid settlement rows whose account has IfShiShou=1. No such rows,
            // or a sum of zero or less, ends the method. Example: FaPiaoMoney 0 with rows of 50.00
            // and 30.00 gives 80.00.
            if (faPiaoMoney <= 0)
            {
                string sqlCwkm = $"SELECT HisOrderJieSuan.*,BaseCaiWuKeMu.IfShiShou FROM HisOrderJieSuan with(nolock) INNER JOIN BaseCaiWuKeMu with(nolock) ON HisOrderJieSuan.CWKMID = BaseCaiWuKeMu.UID where HisOrderJieSuan.OrderID='{SqlEscape(drOrder["UID"].ToString())}' and HisOrderJieSuan.IsValid=1 and BaseCaiWuKeMu.IfShiShou=1";
                var dtCwkm = ExecuteQuery(sqlCwkm, null);
                if (dtCwkm.Rows.Count <= 0)
                {
                    return;
                }

                // DataTable.Compute returns DBNull when nothing is summable. faPiaoMoney then
                // keeps its non-positive value, and the next check returns.
                var sumObj = dtCwkm.Compute("sum(ShiShouMoney)", "");
                if (!Equals(sumObj, DBNull.Value))
                {
                    faPiaoMoney = Convert.ToDecimal(sumObj);
                }

                if (faPiaoMoney <= 0)
                {
                    return;
                }
            }

            // At least one table row is required; only the first row's ZhuoTaiName is printed.
            string zhuoTaiSql = $"select * from HisOrderZhuoTai with(nolock) where OrderID='{SqlEscape(drOrder["UID"].ToString())}'";
            DataTable dtTT = ExecuteQuery(zhuoTaiSql, null);
            if (dtTT.Rows.Count <= 0)
            {
                return;
            }

            // WXIsEnableInvoice decides between printing a pickup instruction line and printing a
            // generated picture.
            var isEnableInvoice = Equals(Settings.GetSystemConfig("WXIsEnableInvoice", "0"), "1");
            if (faPiaoMoney == 0)
            {
                isEnableInvoice = false;
            }

            string canBie = "";
            // The meal period is derived from the order's AddTime; a time with no matching period
            // leaves it blank.
            var currentCanBieModel =
                CanBieHandler.Instance.GetCurrentCanBieByTime(Convert.ToDateTime(drOrder["AddTime"]));
            if (!Equals(currentCanBieModel, null))
            {
                canBie = currentCanBieModel.CBName;
            }

            var storeName = UserManager.StoreName.Trim();
            var oper = UserManager.CurrentUser;

            //页脚
            var printPaperEnd = Settings.GetSystemConfig("FaPiaoVouchersSuffixes", "");

            // Layout: a blank line, then the store name and title centered at font 3. Next come
            // the table, people count, meal period, amount, cashier and order code, a separator,
            // the optional instruction, print time and operator. FaPiaoVouchersSuffixes prints
            // last as the footer.
            jieZhangDanText.Append(PrintBlank());
            if (!string.IsNullOrEmpty(storeName))
            {
                jieZhangDanText.Append(GetPrintLine(storeName, Align.Middle, 3));
            }

            jieZhangDanText.Append(GetPrintLine("发票领取凭证", Align.Middle, 3));
            jieZhangDanText.Append(PrintBlank());
            jieZhangDanText.Append(GetPrintLine("台号:" + dtTT.Rows[0]["ZhuoTaiName"].ToString()));
            jieZhangDanText.Append(GetPrintLine("人数:" + drOrder["TotalPeopleNum"].ToString()));
            jieZhangDanText.Append(GetPrintLine("餐别:" + canBie));
            jieZhangDanText.Append(GetPrintLine("发票金额:" + Formatter.DecimalMoneyFormatter(faPiaoMoney)));
            jieZhangDanText.Append(GetPrintLine("收银员:" + drOrder["TrueName"].ToString()));
            jieZhangDanText.Append(GetPrintLine("结账单号:" + drOrder["OrderCode"].ToString()));
            jieZhangDanText.Append(PrintSeparatedLine());
            if (!isEnableInvoice)
            {
                jieZhangDanText.Append(GetPrintLine("请持本小票到前台领取发票!"));
            }

            jieZhangDanText.Append(GetPrintLine("打印时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
            jieZhangDanText.Append(GetPrintLine("打印人:" + (Equals(oper, null) ? "" : oper.TrueName)));
            jieZhangDanText.Append(PrintSeparatedLine());
            jieZhangDanText.Append(GetPrintLine(printPaperEnd));

            if (isEnableInvoice)
            {
                try
                {
                    // The path passed to PrintPic is built here from today's date and the order
                    // UID; GenerateFPImage's result only has to be non-empty. Any exception is
                    // ignored, so the text voucher still prints without the picture.
                    var imgageString = GenerateFPImage(drOrder["UID"].ToString(), drOrder["OrderCode"].ToString(),
                        Formatter.DecimalMoneyFormatter(faPiaoMoney), UserManager.CurrentGroupID,
                        UserManager.CurrentStoreID);
                    if (!string.IsNullOrEmpty(imgageString))
                    {
                        jieZhangDanText.Append(PrintPic(DateTime.Now.ToString("yyyyMMdd") + "\\" + drOrder["UID"].ToString() + ".png"));
                    }
                }
                catch (Exception)
                {
                }
            }

            jieZhangDanText.Append(PrintBlank());
            // The voucher ends with a page cut, which separates it from any text the builder holds
            // after it.
            jieZhangDanText.Append(PrintCutPage());
        }

        /// <summary>
        /// 会员信息是否加密
        /// </summary>
        protected string HYCardIsEncrypt(string cardno)
        {
            // Masks the number only when showHYInfoCardJM is on; otherwise it is returned
            // unchanged. cardno must not be null while masking is on.
            if (param.showHYInfoCardJM)
            {
                string str = "";
                // Up to 2 characters become all stars: "12" gives "**", and "" stays "".
                if (cardno.Length >= 0 && cardno.Length <= 2)
                {
                    for (int j = 0; j < cardno.Length; j++)
                    {
                        str = str + "*";
                    }

                    return str;
                }

                // 3 to 5 characters keep the first and last: "12345" gives "1***5".
                if (cardno.Length > 2 && cardno.Length <= 5)
                {
                    for (int j = 0; j < cardno.Length - 2; j++)
                    {
                        str = str + "*";
                    }

                    return cardno.Substring(0, 1) + str + cardno.Substring(cardno.Length - 1, 1);
                }

                // 6 or more characters keep the first two and last two: "1234567890" gives
                // "12******90".
                for (int j = 0; j < cardno.Length - 4; j++)
                {
                    str = str + "*";
                }

                return cardno.Substring(0, 1) + cardno.Substring(1, 1) + str + cardno.Substring(cardno.Length - 2, 1) +
                       cardno.Substring(cardno.Length - 1, 1);
            }

            return cardno;
        }

        /// <summary>
        /// 获取餐别通过发生时间
        /// </summary>
        protected string GetCanBieByAddTime(string time)
        {
            // An empty or null time yields an empty string. Each 'T' is replaced with a space
            // before DateTime.Parse, which throws on text it cannot read. A time with no matching
            // meal period also yields an empty string.
            string canBie = "";
            if (!string.IsNullOrEmpty(time))
            {
                var currentCanBieModel =
                    CanBieHandler.Instance.GetCurrentCanBieByTime(DateTime.Parse(time.Replace("T", " ")));
                if (!Equals(currentCanBieModel, null))
                {
                    canBie = currentCanBieModel.CBName;
                }
            }

            return canBie;
        }

        protected void GetZaiHuiDiscountForJieZhangDan(System.Text.StringBuilder jieZhangDanText, string orderId,
            decimal orderYuanShiMoney)
        {
            try
            {
                // Does nothing unless one of the two version flags is on. When both are set the
                // old-version branch wins, and it queries a different set of settlement account
                // names.
                if (CommonTool.IsUseZaiHuiOldVersion || CommonTool.IsUseZaiHuiNewVersion)
                {
                    string zaiHuiHYSql = "";
                    if (CommonTool.IsUseZaiHuiOldVersion)
                    {
                        zaiHuiHYSql =
                            $" select * from HisOrderJieSuan with(nolock) where IsValid = 1 and( CWKMName = '再惠会员消费' or CWKMName = '再惠小程序') and OrderID = '{SqlEscape(orderId)}'  order by AddTime asc ";
                    }
                    else
                    {
                        zaiHuiHYSql =
                            $" select * from HisOrderJieSuan with(nolock) where IsValid = 1 and( CWKMName = '再惠积分消费' or CWKMName = '再惠储值消费'or CWKMName = '再惠优惠') and OrderID = '{SqlEscape(orderId)}'  order by AddTime asc ";
                    }

                    var zaiHuiTable = ExecuteQuery(zaiHuiHYSql, null);
                    decimal yhHYMoney = 0;
                    // The separator and heading are appended before the rows are examined, so they
                    // appear even when nothing matches.
                    jieZhangDanText.Append(PrintSeparatedLine());
                    jieZhangDanText.Append(GetPrintLine("参与优惠情况:"));
                    // With no matching rows, the participating amount is 0 and the
                    // non-participating amount equals orderYuanShiMoney.
                    if (zaiHuiTable.Rows.Count <= 0)
                    {
                        jieZhangDanText.Append(GetPrintLine(
                            "参与优惠金额:" + FixLeftStringLength(
                                Formatter.DecimalMoneyFormatter(yhHYMoney), 10), Align.Right, Size.Normal));
                        jieZhangDanText.Append(GetPrintLine(
                            "不参与优惠金额:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(orderYuanShiMoney), 10),
                            Align.Right, Size.Normal));
                    }
                    else
                    {
                        // Only the first row's Memo1 is used, split on ';'. Three or more parts
                        // print the participating amount, non-participating amount and member
                        // price; exactly two parts print the first two; anything else gets the
                        // no-row output. An empty part prints 0. Example: "100;20;88" gives 100,
                        // 20 and 88.
                        string requestMemo1 = zaiHuiTable.Rows[0]["Memo1"].ToString();
                        string[] memo1Array = requestMemo1.Split(';');
                        if (!string.IsNullOrEmpty(requestMemo1) && memo1Array.Count() >= 3)
                        {
                            jieZhangDanText.Append(GetPrintLine("参与优惠金额:" + FixLeftStringLength(
                                                                    string.IsNullOrEmpty(memo1Array[0])
                                                                        ? Formatter.DecimalMoneyFormatter(yhHYMoney)
                                                                        : Formatter.DecimalMoneyFormatter(
                                                                            Convert.ToDecimal(memo1Array[0])), 10),
                                Align.Right, Size.Normal));
                            jieZhangDanText.Append(GetPrintLine("不参与优惠金额:" + FixLeftStringLength(
                                                                    string.IsNullOrEmpty(memo1Array[1])
                                                                        ? Formatter.DecimalMoneyFormatter(yhHYMoney)
                                                                        : Formatter.DecimalMoneyFormatter(
                                                                            Convert.ToDecimal(memo1Array[1])), 10),
                                Align.Right, Size.Normal));
                            jieZhangDanText.Append(GetPrintLine("会员价:" + FixLeftStringLength(
                                                                    string.IsNullOrEmpty(memo1Array[2])
                                                                        ? Formatter.DecimalMoneyFormatter(yhHYMoney)
                                                                        : Formatter.DecimalMoneyFormatter(
                                                                            Convert.ToDecimal(memo1Array[2])), 10),
                                Align.Right, Size.Normal));
                        }
                        else if (!string.IsNullOrEmpty(requestMemo1) && memo1Array.Count() >= 2)
                        {
                            jieZhangDanText.Append(GetPrintLine("参与优惠金额:" + FixLeftStringLength(
                                                                    string.IsNullOrEmpty(memo1Array[0])
                                                                        ? Formatter.DecimalMoneyFormatter(yhHYMoney)
                                                                        : Formatter.DecimalMoneyFormatter(
                                                                            Convert.ToDecimal(memo1Array[0])), 10),
                                Align.Right, Size.Normal));
                            jieZhangDanText.Append(GetPrintLine("不参与优惠金额:" + FixLeftStringLength(
                                                                    string.IsNullOrEmpty(memo1Array[1])
                                                                        ? Formatter.DecimalMoneyFormatter(yhHYMoney)
                                                                        : Formatter.DecimalMoneyFormatter(
                                                                            Convert.ToDecimal(memo1Array[1])), 10),
                                Align.Right, Size.Normal));
                        }
                        else
                        {
                            jieZhangDanText.Append(GetPrintLine(
                                "参与优惠金额:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(yhHYMoney), 10),
                                Align.Right, Size.Normal));
                            jieZhangDanText.Append(GetPrintLine(
                                "不参与优惠金额:" + FixLeftStringLength(
                                    Formatter.DecimalMoneyFormatter(orderYuanShiMoney), 10), Align.Right,
                                Size.Normal));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a non-numeric Memo1 part, is logged with the order id, and
                // lines already appended stay in the text.
                Log.WriteLog("记账单参与优惠金额 GetZaiHuiDiscountForJieZhangDan orderId=" + orderId + ",错误原因:" + e);
            }
        }

        /// <summary>
        /// 计算会员价
        /// </summary>
        /// <param name="zkID">优惠方案ID</param>
        /// <param name="orderDishesList">订单菜品列表</param>
        protected List<Dictionary<string, object>> CalDishVipPrice(string zkID,
            List<Dictionary<string, object>> orderDishesList)
        {
            // Returns the list untouched when no template has UID zkID.
            string sql = "SELECT * FROM BaseZheKouTemplate WHERE UID='" + SqlEscape(zkID) + "'";
            var dt = ExecuteQuery(sql, null);
            DataRow drTemplate;
            if (dt.Rows.Count > 0)
            {
                drTemplate = dt.Rows[0];
            }
            else
            {
                return orderDishesList;
            }

            //获取当前折扣模板下所有的菜品折扣明细
            string strDetailSql = "SELECT * FROM BaseZheKouDetail WHERE TemplateID='" + SqlEscape(drTemplate["UID"].ToString()) +
                                  "'";
            DataTable dtDetail = ExecuteQuery(strDetailSql, null);

            // Detail rows keyed by XXID, which matches either a DishID or a DishTypeID.
            // Dictionary.Add throws if two rows share the same XXID.
            Dictionary<string, DataRow> dicDetail = new Dictionary<string, DataRow>();
            if (dtDetail.Rows.Count > 0)
            {
                for (int i = 0; i < dtDetail.Rows.Count; i++)
                {
                    dicDetail.Add(dtDetail.Rows[i]["XXID"].ToString(), dtDetail.Rows[i]);
                }
            }

            // Each dish's DishVIPPrice is overwritten in place as a string, so the caller's list
            // is both changed and returned.
            for (int i = 0; i < orderDishesList.Count; i++)
            {
                Dictionary<string, object> odd = orderDishesList[i];
                //获取菜品的会员原价;目前所有的会员菜品价格都通过此方法计算所得
                decimal huiYuanPrice = Convert.ToDecimal(odd["DishVIPPrice"].ToString());
                DataRow drDiscount;
                dicDetail.TryGetValue(odd["DishID"].ToString(), out drDiscount);
                {
                    // A dish-level entry (XXType "0") takes priority. With IsRefParameters true,
                    // the price is Parameters percent of DishPrice; otherwise it is the fixed
                    // DiscountPrice. Example: Parameters 90 on 50.00 gives 45.00.
                    if (!Equals(drDiscount, null) && drDiscount["XXType"].ToString().Equals("0")) //菜品价格模式
                    {
                        if (Convert.ToBoolean(drDiscount["IsRefParameters"])) //折扣比率
                        {
                            huiYuanPrice = Convert.ToDecimal(drDiscount["Parameters"].ToString()) *
                                           Convert.ToDecimal(odd["DishPrice"].ToString()) / 100;
                        }
                        else
                        {
                            huiYuanPrice = Convert.ToDecimal(drDiscount["DiscountPrice"].ToString());
                        }
                    }
                    else //菜品类别
                    {
                        // Reached when the dish has no detail entry or one whose XXType is not "0".
                        // The category entry is then looked up by DishTypeID, and it applies only
                        // when its XXType is "3". Otherwise the template-wide Parameters
                        // percentage is used. Example: Parameters 85 on a 40.00 dish gives 34.00.
                        dicDetail.TryGetValue(odd["DishTypeID"].ToString(), out drDiscount);
                        if (!Equals(drDiscount, null) && drDiscount["XXType"].ToString().Equals("3")) //菜品类别模式
                        {
                            huiYuanPrice = Convert.ToDecimal(drDiscount["Parameters"].ToString()) *
                                           Convert.ToDecimal(odd["DishPrice"].ToString()) / 100;
                        }
                        else
                        {
                            huiYuanPrice = Convert.ToDecimal(drTemplate["Parameters"].ToString()) *
                                           Convert.ToDecimal(odd["DishPrice"].ToString()) / 100;
                        }
                    }
                }

                odd["DishVIPPrice"] = huiYuanPrice.ToString();
            }

            return orderDishesList;
        }

        /// <summary>
        ///  计算结账单打印配菜总金额
        /// </summary>
        protected decimal GetPeiCaiMoneyForDuiZhangDan(Dictionary<string, object> drPeiCai)
        {
            //获取套餐子菜品
            string strTaoCanSql = "SELECT * FROM HisOrderZhuoTaiDish WHERE IFNULL(ParentID,'') = '" +
                                  SqlEscape(drPeiCai["UID"].ToString()) + "'";
            // Sums the child rows whose ParentID equals the given row's UID as DishPrice × DishNum
            // × |parent DishNum|. Example: children 12.00×1 and 8.00×2 with parent DishNum -2 give
            // 28.00 × 2 = 56.00. No children gives 0.
            DataTable dtTaoCan = ExecuteQuery(strTaoCanSql, null);
            decimal dec = 0;
            if (!Equals(dtTaoCan, null))
            {
                for (int i = 0; i < dtTaoCan.Rows.Count; i++)
                {
                    DataRow drTaoCan = dtTaoCan.Rows[i];
                    // Math.Abs keeps a negative parent count from flipping the sign, while a
                    // negative child DishNum still lowers the total.
                    dec += Convert.ToDecimal(drTaoCan["DishPrice"]) * Convert.ToDecimal(drTaoCan["DishNum"].ToString()) *
                           Math.Abs(Convert.ToDecimal(drPeiCai["DishNum"].ToString()));
                }
            }

            return dec;
        }

        /// <summary>
        /// 判断是否需要打印分类名称
        /// </summary>
        protected bool JudgeIfPrintTypeName(List<Dictionary<string, object>> orderZhuoTaiDishs, bool showServiceFee)
        {
            // countNum sums DishNum over rows not named "服务费", and countFeeNum sums every row. An
            // empty list leaves both at 0, and the method returns false.
            decimal countNum = 0;
            decimal countFeeNum = 0;

            if (orderZhuoTaiDishs.Count > 0)
            {
                countNum = orderZhuoTaiDishs.Where(p => p["DishName"].ToString() != "服务费")
                    .Sum(m => Convert.ToDecimal(m["DishNum"].ToString())); //不是服务费的数量
                countFeeNum = orderZhuoTaiDishs.Sum(n => Convert.ToDecimal(n["DishNum"].ToString())); //总数量
            }

            // With service fees hidden, any positive total is enough to print type names.
            if (!showServiceFee && countFeeNum > 0)
            {
                //如果不显示服务费，且总数量大于0
                return true;
            }

            //存在服务费，且还有其他菜品
            var dishs = orderZhuoTaiDishs.Where(p => p["DishName"].ToString().Equals("服务费")).ToList();
            // With fees shown, a fee row plus at least one other row and a positive non-fee total
            // returns true. Example: a single fee row on its own returns false.
            if (dishs.Count > 0 && orderZhuoTaiDishs.Count > 1 && countNum > 0)
            {
                return true;
            }

            //不存在服务费，且有菜品的结账单打印
            if (dishs.Count <= 0 && orderZhuoTaiDishs.Count > 0 && countFeeNum > 0)
            {
                // Reached when there is no fee row, at least one row, and a positive total.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Holds a settlement account name together with a received amount.
        /// </summary>
        public class CWKMGroupSumModel
        {
            public string CWKMName { get; set; }
            public decimal ShiShouMoney { get; set; }
        }

        /// <summary>
        /// 打印团购券码
        /// </summary>
        protected void PrintMeiTuanQuanMaForJieZhangDan(System.Text.StringBuilder jieZhangDanText, string orderId)
        {
            // Two independent try blocks: a failure while reading the first channel's codes is
            // logged and does not stop the second channel.
            try
            {
                string meiTuanActivatecodes = "";
                string meiTuanJieSuanSql = "select * from HisOrderJieSuan with(nolock) where OrderID='" + SqlEscape(orderId) +
                                           "' and CWKMName='美团团购实收' and IsValid=1 ";
                var meiTuanJieSuanTable = ExecuteQuery(meiTuanJieSuanSql, null);
                int ziZhuCount = 0;
                for (int i = 0; i < meiTuanJieSuanTable.Rows.Count; i++)
                {
                    var drTemp = meiTuanJieSuanTable.Rows[i];
                    // Rows with a blank Memo3 add nothing. Memo4 "1" marks a self-service
                    // verification, which is only counted. For other rows, Memo3 is Base64-decoded
                    // and parsed as JSON, and its ValidateCodes is appended.
                    if (drTemp["Memo3"] != null && drTemp["Memo3"].ToString().Trim() != "")
                    {
                        if (drTemp["Memo4"] != null && drTemp["Memo4"].ToString() == "1")
                        {
                            //小程序美团自助验券
                            ziZhuCount += 1;
                        }
                        else
                        {
                            var Memo3QueRen = JsonTool.ToDictionary(
                                EncryptorManager.DecodeBase64(drTemp["Memo3"].ToString().Trim()))["ValidateCodes"].ToString();
                            if (!string.IsNullOrEmpty(Memo3QueRen))
                            {
                                // A comma follows each code except on the last row, so codes from
                                // several rows form one comma-separated list.
                                meiTuanActivatecodes = (i == meiTuanJieSuanTable.Rows.Count - 1)
                                    ? meiTuanActivatecodes + Memo3QueRen
                                    : meiTuanActivatecodes + Memo3QueRen + ",";
                            }
                        }
                    }
                }

                // The self-service count is added as its own list item. Example: two such rows add
                // "小程序美团自助验券2张".
                if (ziZhuCount > 0)
                {
                    var activateMessage = "小程序美团自助验券" + ziZhuCount + "张";
                    meiTuanActivatecodes =
                        meiTuanActivatecodes == "" ? activateMessage : meiTuanActivatecodes + "," + activateMessage;
                }

                if (!string.IsNullOrEmpty(meiTuanActivatecodes))
                {
                    jieZhangDanText.Append(GetPrintLine("美团团购券码:" + meiTuanActivatecodes, Align.Left, 1));
                }
            }
            catch (Exception exp)
            {
                Log.WriteLog("结账单打印云端券码失败(printMeiTuanQuanMaForJieZhangDan:orderId=" + orderId + "),失败原因:" + exp);
            }
            #region 抖音券码

            try
            {
                string activateCodes = "";
                string jieSuanSql = "select * from HisOrderJieSuan with(nolock) where OrderID='" + SqlEscape(orderId) +
                                    "' and CWKMName='抖音团购实收' and IsValid=1 ";

                var jieSuanTable = ExecuteQuery(jieSuanSql, null);

                for (int i = 0; i < jieSuanTable.Rows.Count; i++)
                {
                    var drTemp = jieSuanTable.Rows[i];

                    // Uses the same decoding as above but through JObject, with no self-service
                    // branch. A missing ValidateCodes key throws, and the catch below logs it.
                    if (drTemp["Memo3"] != null && drTemp["Memo3"].ToString().Trim() != "")
                    {
                        var Memo3QueRen =
                            ((JObject) Newtonsoft.Json.JsonConvert.DeserializeObject(
                                EncryptorManager.DecodeBase64(drTemp["Memo3"].ToString().Trim())))[
                            "ValidateCodes"].ToString();
                        if (!string.IsNullOrEmpty(Memo3QueRen))
                        {
                            activateCodes = (i == jieSuanTable.Rows.Count - 1)
                                ? activateCodes + Memo3QueRen
                                : activateCodes + Memo3QueRen + ",";
                        }
                    }
                }

                // The codes line prints left-aligned at font 1, and only when at least one code
                // was found.
                if (!string.IsNullOrEmpty(activateCodes))
                {
                    jieZhangDanText.Append(GetPrintLine("抖音团购券码:" + activateCodes, Align.Left, 1));
                }
            }
            catch (Exception exp)
            {
                Log.WriteLog("结账单打印云端券码失败(printMeiTuanQuanMaForJieZhangDan:orderId=" + orderId + "),失败原因:" + exp);
            }

            #endregion
        }

        /// <summary>
        /// 打印单据来源信息
        /// </summary>
        protected void printOrderSourceForJieZhangDan(System.Text.StringBuilder jieZhangDanText, DataRow drOrderInfo)
        {
            try
            {
                bool isWaiMai = false;
                if (!Equals(drOrderInfo["IsWaiMai"], null))
                {
                    // IsWaiMai is read through its string form. Text that Convert.ToBoolean cannot
                    // read throws, and the catch logs it without printing a banner.
                    isWaiMai = Convert.ToBoolean(drOrderInfo["IsWaiMai"].ToString());
                }

                string orderDesc = "";
                if (!Equals(drOrderInfo["OrderDesc"], null) && !string.IsNullOrEmpty(drOrderInfo["OrderDesc"].ToString()))
                {
                    orderDesc = drOrderInfo["OrderDesc"].ToString();
                }

                // Delivery orders print "【自提】" when OrderDesc contains that tag, else "【外卖】".
                // Other orders print "【自提】" when "【打包】" appears with "预约时间", "【打包】" when the tag
                // appears alone, and "【堂食】" otherwise. Each banner is centered at font 3.
                if (isWaiMai)
                {
                    if (orderDesc.Contains("【自提】"))
                    {
                        jieZhangDanText.Append(GetPrintLine("【自提】", Align.Middle, 3));
                    }
                    else
                    {
                        jieZhangDanText.Append(GetPrintLine("【外卖】", Align.Middle, 3));
                    }
                }
                else
                {
                    if (orderDesc.Contains("【打包】") && orderDesc.Contains("预约时间"))
                    {
                        jieZhangDanText.Append(GetPrintLine("【自提】", Align.Middle, 3));
                    }
                    else if (orderDesc.Contains("【打包】"))
                    {
                        jieZhangDanText.Append(GetPrintLine("【打包】", Align.Middle, 3));
                    }
                    else
                    {
                        jieZhangDanText.Append(GetPrintLine("【堂食】", Align.Middle, 3));
                    }
                }
            }
            catch (Exception exp)
            {
                Log.WriteLog("结账单打印来源失败(printOrderSourceForJieZhangDan),失败原因:" + exp);
            }
        }

        /// <summary>
        /// 转义SQL字符串值中的单引号
        /// </summary>
        private static string SqlEscape(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal; for
            // example a'b becomes a''b. A null value stays null.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
