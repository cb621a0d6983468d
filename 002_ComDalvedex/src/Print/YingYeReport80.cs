/*
 * Builds the printable text of a sales report for a query period from one YingYeData object and
 * returns it as a single string. Generate writes the sections in a fixed order: header, bill
 * counts, sales totals, amounts per statistics type and per gift type, settlement lines split by
 * their IfShiShou flag, deposits, discounts, member activity, and two optional payment summaries.
 * Most list data arrives as Base64 text that EncryptorManager.DecodeBase64 decodes and
 * JsonTool.Deserialize turns into lists of string-keyed dictionaries. While it writes, Generate
 * fills the local list quanbuShishou through AddTongJiJieSuanList and prints it near the end.
 * GetYingYeDataForAllPaymentTotalText classifies payment names by reading the BaseCaiWuKeMu table
 * through GetAllCWKM and JudgeCWKMIsShiShou. Several Settings.GetSystemConfig switches decide
 * which sections appear and which amounts count toward the totals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Com.Dalvedex.Common;
using Newtonsoft.Json;

namespace Com.Dalvedex.Print
{
    /// <summary>
    /// Every report line is built by DanJu.GetPrintLine with an alignment and a font size; the
    /// inherited helpers add blank lines, separators and the final page cut.
    /// </summary>
    public class YingYeReport80 : YingYeReport
    {
        /// <summary>
        /// The base constructor runs first, so the paperType set here replaces any value the base
        /// constructor assigned.
        /// </summary>
        public YingYeReport80() : base()
        {
            this.paperType = E_PAPER_TYPE.八十毫米;
        }

        /// <summary>
        /// Does the same as the parameterless constructor, but hands cmd to the base constructor
        /// before paperType is set.
        /// </summary>
        public YingYeReport80(IDbCommand cmd) : base(cmd)
        {
            this.paperType = E_PAPER_TYPE.八十毫米;
        }

        /// <summary>
        /// Converts the value to decimal, formats it with Formatter.DecimalMoneyFormatter, and then
        /// passes it to FixLeftStringLength with width 10 at normal font size. This gives the money
        /// column used by most right-aligned lines. Convert.ToDecimal turns a null object into 0,
        /// so a missing amount prints as a zero value.
        /// </summary>
        public string DecimalFormatterFixLeftString(Object totalMoneyBaseJieSuanManner)
        {
            return FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(totalMoneyBaseJieSuanManner)), 10, E_DANJU_FONT_SIZE.正常大小);
        }

        /// <summary>
        /// Merges an amount into a running list of name/amount entries, keyed by the exact string
        /// in "CWKMName". It changes jsList in place and returns the same list. Example: starting
        /// from [{A, 100}], adding (A, 20) gives [{A, 120}], and then adding (B, 30) appends {B,
        /// 30}. Because every call merges into an existing entry when it can, a list built only
        /// through this method never holds two entries with the same name.
        /// </summary>
        public List<Dictionary<string, object>> AddTongJiJieSuanList(List<Dictionary<string, object>> jsList,string cwkmName,decimal money)
        {
            for (int i=0; i < jsList.Count; i++)
            {
                Dictionary<string, object> dic = jsList[i];

                // Each existing entry must have a non-null "CWKMName" and a "TotalMoney"
                // convertible to decimal. Otherwise this line or the addition below throws. The
                // comparison is ordinal and case-sensitive.
                if (dic["CWKMName"].ToString() == cwkmName)
                {
                    dic["TotalMoney"] = Convert.ToDecimal(dic["TotalMoney"]) + money;
                    // Returns at the first match, so the rest of the list is not scanned.
                    return jsList;
                }
            }
            // Unmatched names are appended at the end, so entries keep the order in which their
            // names first appeared.
            Dictionary<string, object> newDic = new Dictionary<string, object>();
            newDic["CWKMName"] = cwkmName;
            newDic["TotalMoney"] = money;
            jsList.Add(newDic);
            return jsList;
        }

        public override string Generate(DateTime beginQueryDate, DateTime endQueryDate, YingYeData yingyeData)
        {
            StringBuilder sBuilder = new StringBuilder();
            // "DanJuTitleMode" picks the title block. "1" prints the store name and the report
            // title, "2" prints only the store name in 两倍大小, and any other value prints only the
            // report title.
            string peitongPrintType = Settings.GetSystemConfig("DanJuTitleMode", "0");
            if (peitongPrintType == "1")
            {//包含门店名
                // In mode "1" the whole title block, report title included, is skipped when
                // StoreName equals the empty string.
                if (UserManager.StoreName != "")
                {
                    sBuilder.Append(DanJu.GetPrintLine(UserManager.StoreName, E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍宽));
                    sBuilder.Append(DanJu.GetPrintLine("营业报表", E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍宽));
                    sBuilder.Append(PrintBlank());
                }
            }
            else if (peitongPrintType == "2")
            {//两倍大小包含门店名
                // Mode "2" checks with IsNullOrWhiteSpace, so a blank or whitespace-only store
                // name also suppresses the title.
                if (!string.IsNullOrWhiteSpace(UserManager.StoreName))
                {
                    sBuilder.Append(DanJu.GetPrintLine(UserManager.StoreName, E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍大小));
                    sBuilder.Append(PrintBlank());
                }
            }
            else
            {//不包含门店名
                sBuilder.Append(DanJu.GetPrintLine("营业报表", E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍大小));
                sBuilder.Append(PrintBlank());
            }
            sBuilder.Append(DanJu.GetPrintLine("起始时间：" + beginQueryDate.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sBuilder.Append(DanJu.GetPrintLine("截止时间：" + endQueryDate.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            // A null or whitespace cb prints the literal "全部餐别" instead of a meal-period name.
            sBuilder.Append(DanJu.GetPrintLine("打印餐别：" + ((string.IsNullOrWhiteSpace(yingyeData.cb) ? "全部餐别" : yingyeData.cb)), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sBuilder.Append(DanJu.GetPrintLine("打印时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sBuilder.Append(PrintSeparatedLine());
            sBuilder.Append(DanJu.GetPrintLine("共有账单" + yingyeData.orderCount.ToString() + "张", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sBuilder.Append(DanJu.GetPrintLine("桌数：" + FixStringLength(yingyeData.sumZhuoTaiNum.ToString(), 15) + "桌均消费：" + Formatter.DecimalFormatter(Convert.ToDecimal(yingyeData.zhuoJunXiaoFei), 2), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sBuilder.Append(DanJu.GetPrintLine("人数：" + FixStringLength(yingyeData.sumPeopleNum.ToString(), 15) + "人均消费：" + Formatter.DecimalFormatter(Convert.ToDecimal(yingyeData.renJunXiaoFei), 2), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sBuilder.Append(PrintSeparatedLine());

            // The statistics-type list feeds both the gross sales figure below and the "统计类型"
            // section. This call is not inside a try block, so a failure here ends Generate with
            // an exception.
            var statisticsTypeList = JsonTool.Deserialize<List<Dictionary<string, object>>>(EncryptorManager.DecodeBase64(yingyeData.statisticsTypeJson));
            decimal ZengSongXiaoFei = 0;
            // When "IsZsAndPackageDifferenceShowAsYouHui" is "1", the package difference counts as
            // a discount. ZengSongXiaoFei stays 0 in every other case.
            if (Settings.GetSystemConfig("IsZsAndPackageDifferenceShowAsYouHui", "0") == "1")
            {//赠送与套餐差额费   显示为优惠        
                var ZsAndPackageDifferenceMoney = Formatter.GetMoneyFormatter(Convert.ToDecimal(yingyeData.packageDiscountAmount));//赠送与套餐差额费
                if (ZsAndPackageDifferenceMoney != 0)
                {
                    ZengSongXiaoFei = -ZsAndPackageDifferenceMoney;
                }
            }
            //状态为真,进行TONGJI合计统计
            bool tongJi = true;
            //如果为赠送与差额费优惠方式，或者分摊费实收则不进行统计
            if (Settings.GetSystemConfig("IsZsAndPackageDifferenceShowAsYouHui", "0") == "1" || Settings.GetSystemConfig("IsFenTanFeiShiShou", "0") == "1")
            {
                tongJi = false;
            }
            //是否统计份菜类赠送费
            bool containFenCaiZS = false;
            // With "YYBBDishTypePrintContainZS" set to "1", the gift statistics are neither added
            // into ALLMONEY nor printed as their own section.
            if (Settings.GetSystemConfig("YYBBDishTypePrintContainZS", "0") == "1")
            {
                containFenCaiZS = true;
            }
            decimal ALLMONEY = 0;
            for (int j = 0; j < statisticsTypeList.Count; j++)
            {
                Dictionary<string, object> dic = statisticsTypeList[j];
                // ALLMONEY is passed through Formatter.GetMoneyFormatter after every addition, not
                // once at the end.
                ALLMONEY = Formatter.GetMoneyFormatter(ALLMONEY + Convert.ToDecimal(dic["DishTotalMoney"]));
            }
            try
            {
                // Gift amounts join the gross total only when containFenCaiZS is false and tongJi
                // is true. Example: type totals of 100 and 50 with one gift row of 20 give 170. If
                // either switch blocks it, the result is 150.
                if (!containFenCaiZS)
                {
                    if (tongJi)
                    {
                        var statisticsTypeListZengSong = JsonTool.Deserialize<List<Dictionary<string, object>>>(EncryptorManager.DecodeBase64(yingyeData.statisticsTypeZengSongJson));
                        for (int j = 0; j < statisticsTypeListZengSong.Count; j++)
                        {
                            Dictionary<string, object> dic = statisticsTypeListZengSong[j];
                            ALLMONEY = Formatter.GetMoneyFormatter(ALLMONEY + Convert.ToDecimal(dic["DishTotalMoney"]));
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            // If reading the gift list throws, the empty catch keeps whatever was already added to
            // ALLMONEY and printing continues.
            sBuilder.Append(DanJu.GetPrintLine("销售毛额：" + Formatter.DecimalMoneyFormatter(ALLMONEY), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sBuilder.Append(DanJu.GetPrintLine("赠送：" + Formatter.DecimalMoneyFormatter(yingyeData.orderZengSongMoney), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            // The "优惠" figure is totalYouMian + totalMoLing + totalZheKou + ZengSongXiaoFei.
            // Example: 5 + 0.5 + 10 with a package difference of 8 gives 5 + 0.5 + 10 - 8 = 7.5.
            sBuilder.Append(DanJu.GetPrintLine("优惠：" + Formatter.DecimalMoneyFormatter(yingyeData.totalYouMian + yingyeData.totalMoLing + yingyeData.totalZheKou + ZengSongXiaoFei), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            // Revenue is printed directly from totalYingYe and is not derived from the figures
            // above.
            sBuilder.Append(DanJu.GetPrintLine("营收：" + Formatter.DecimalMoneyFormatter(yingyeData.totalYingYe), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sBuilder.Append(PrintSeparatedLine());

            // The refunded-dish amount is fitted into a width-15 field before the count of
            // reversed settlements and its "笔" suffix.
            sBuilder.Append(DanJu.GetPrintLine("退菜：" + FixStringLength(Formatter.DecimalMoneyFormatter(yingyeData.orderTuiCaiMoney), 15) + "反结算：" + yingyeData.fanJieSuanNum.ToString() + "笔", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sBuilder.Append(PrintSeparatedLine());

            sBuilder.Append(DanJu.GetPrintLine("统计类型", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            decimal typeMoney = 0;
            // typeMoney adds up only the non-gift type rows. It restarts from 0, so it does not
            // carry the GetMoneyFormatter steps used for ALLMONEY.
            for (int j = 0; j < statisticsTypeList.Count; j++)
            {
                Dictionary<string, object> dic = statisticsTypeList[j];
                typeMoney += Convert.ToDecimal(dic["DishTotalMoney"]);
                sBuilder.Append(DanJu.GetPrintLine(dic["StatisticsName"]?.ToString() + ":" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(dic["DishTotalMoney"])), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            sBuilder.Append(DanJu.GetPrintLine("合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(typeMoney), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));

            try
            {
                // The gift list is decoded again here rather than reused, because the earlier
                // decode only happens when tongJi is true.
                if (!containFenCaiZS)
                {
                    decimal TypeZengZengSongMoney = 0;
                    var statisticsTypeListZengSong = JsonTool.Deserialize<List<Dictionary<string, object>>>(EncryptorManager.DecodeBase64(yingyeData.statisticsTypeZengSongJson));
                    sBuilder.Append(DanJu.GetPrintLine("赠送", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    for (int j = 0; j < statisticsTypeListZengSong.Count; j++)
                    {
                        Dictionary<string, object> dic = statisticsTypeListZengSong[j];
                        TypeZengZengSongMoney += Convert.ToDecimal(dic["DishTotalMoney"]);
                        sBuilder.Append(DanJu.GetPrintLine(dic["StatisticsName"]?.ToString() + ":" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(dic["DishTotalMoney"])), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    }
                    sBuilder.Append(DanJu.GetPrintLine("合计:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(TypeZengZengSongMoney)), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    sBuilder.Append(DanJu.GetPrintLine("总营业额:" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(ALLMONEY), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                }
            }
            catch
            {

            }
            sBuilder.Append(PrintSeparatedLine());

            // Settlement rows use the lowercase key "totalMoney", while AddTongJiJieSuanList
            // entries use "TotalMoney". Dictionary keys are case-sensitive, so the two spellings
            // are not interchangeable.
            var jsList = JsonTool.Deserialize<List<Dictionary<string, object>>>(EncryptorManager.DecodeBase64(yingyeData.jieSuanJson));
            sBuilder.Append(DanJu.GetPrintLine("营业明细", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));


            decimal yingYeTotal = 0;
            //实收记录
            List<Dictionary<string, object>> shiShouJSList = new List<Dictionary<string, object>>();
            //非实收记录
            List<Dictionary<string, object>> notShiShouJSList = new List<Dictionary<string, object>>();

            // Each settlement row goes to exactly one of the two lists, according to
            // CommonTool.ConvertToBool of its "IfShiShou" value.
            for (var i = 0; i < jsList.Count; i++)
            {
                Dictionary<string, object> dic = jsList[i];
                yingYeTotal = yingYeTotal + Convert.ToDecimal(dic["totalMoney"]);
                if (CommonTool.ConvertToBool(dic["IfShiShou"]))
                {
                    shiShouJSList.Add(dic);
                }
                else
                {
                    notShiShouJSList.Add(dic);
                }
            }

            decimal shiShouTotal = 0;
            int shiShouCount = 0;
            List<Dictionary<string, object>> quanbuShishou = new List<Dictionary<string, object>>();//统计所有付款方式
            sBuilder.Append(DanJu.GetPrintLine("实收", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));

            for (var i = 0; i < shiShouJSList.Count; i++)
            {
                Dictionary<string, object> dic = shiShouJSList[i];
                shiShouTotal += Convert.ToDecimal(dic["totalMoney"]);
                shiShouCount += Convert.ToInt32(dic["JSCount"]);//按笔数求合计
                //累计实收记录
                quanbuShishou = AddTongJiJieSuanList(quanbuShishou, dic["CWKMName"].ToString(), Convert.ToDecimal(dic["totalMoney"]));
                sBuilder.Append(DanJu.GetPrintLine(dic["CWKMName"]?.ToString() + "(" + dic["JSCount"]?.ToString() + "笔):" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(dic["totalMoney"])), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            // The subtotal is printed in 两倍高 with the summed count in parentheses, for example
            // "小计(3笔):".
            sBuilder.Append(DanJu.GetPrintLine("小计(" + shiShouCount.ToString() + "笔):" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(shiShouTotal), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));

            decimal notShiShoutotal = 0;
            decimal notShiShoucount = 0;
            sBuilder.Append(DanJu.GetPrintLine("非实收", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            for (var i = 0; i < notShiShouJSList.Count; i++)
            {
                Dictionary<string, object> dic = notShiShouJSList[i];
                notShiShoutotal += Convert.ToDecimal(dic["totalMoney"]);
                notShiShoucount += Convert.ToDecimal(dic["JSCount"]);//按笔数求合计
                sBuilder.Append(DanJu.GetPrintLine(dic["CWKMName"]?.ToString() + "(" + dic["JSCount"]?.ToString() + "笔):" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(dic["totalMoney"])), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            sBuilder.Append(DanJu.GetPrintLine("小计(" + notShiShoucount.ToString() + "笔):" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(notShiShoutotal), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));

            // Adding the int count to the decimal count gives a decimal. The text therefore
            // follows decimal formatting of the converted "JSCount" values.
            sBuilder.Append(DanJu.GetPrintLine("合计(" + (shiShouCount + notShiShoucount).ToString() + "笔):" + FixLeftStringLength(Formatter.DecimalMoneyFormatter(yingYeTotal), 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));

            sBuilder.Append(PrintSeparatedLine());

            try
            {
                // Deposit rows whose "CWKMName" equals "现金" are not printed one by one but
                // gathered into totalxianjin. Every other row is printed at once, left-aligned. A
                // failure anywhere in this block drops the rest of the deposit section and
                // printing continues.
                var jiesuanList = JsonTool.Deserialize<List<Dictionary<string, object>>>(EncryptorManager.DecodeBase64(yingyeData.DepositJson));
                decimal totalyajin = 0;
                decimal totalxianjin = 0;
                for (int i = 0; i < jiesuanList.Count; i++)
                {
                    if (jiesuanList[i]["CWKMName"].ToString() == "现金")
                    {
                        totalxianjin += Convert.ToDecimal(jiesuanList[i]["TotalMoney"]);
                    }
                    else
                    {
                        sBuilder.Append(DanJu.GetPrintLine(jiesuanList[i]["CWKMName"]?.ToString() + ":" + DecimalFormatterFixLeftString(jiesuanList[i]["TotalMoney"]), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    }
                    totalyajin += Convert.ToDecimal(jiesuanList[i]["TotalMoney"]);
                }
                // The summary is skipped when deposits net to 0, but non-cash rows were already
                // printed above. Example: 现金 200 and one other method at 100 print that method's
                // row, then "现金" 200 and "合计" 300.
                if (totalyajin != 0)
                {
                    sBuilder.Append(DanJu.GetPrintLine("押金净收入：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    if (totalxianjin != 0)
                    {
                        sBuilder.Append(DanJu.GetPrintLine("现金:" + DecimalFormatterFixLeftString(totalxianjin), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    }
                    sBuilder.Append(DanJu.GetPrintLine("合计:" + DecimalFormatterFixLeftString(totalyajin), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                }
            }
            catch (Exception)
            {
            }

            sBuilder.Append(DanJu.GetPrintLine("优惠及赠送", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            // Discount amounts are printed negated, so a positive totalZheKou appears as a
            // deduction.
            if (yingyeData.totalZheKou != 0)
            {
                sBuilder.Append(DanJu.GetPrintLine("折扣:" + DecimalFormatterFixLeftString(-yingyeData.totalZheKou), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                if (yingyeData.ZKMoney > 0)
                {
                    // When an order-level discount exists, the single-item part ZKMoney is shown
                    // as a bracketed note. It goes through Formatter.DecimalFormatter rather than
                    // the money formatter, and the closing bracket is inside the width-10 field.
                    sBuilder.Append(DanJu.GetPrintLine("(其中单品折扣:" + FixLeftStringLength(Formatter.DecimalFormatter(Convert.ToDecimal(-yingyeData.ZKMoney)) + ")", 10, E_DANJU_FONT_SIZE.正常大小), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                }
            }
            else
            {
                // Without an order-level discount, a positive ZKMoney gets its own "单品折扣" line.
                if (yingyeData.ZKMoney > 0)
                {
                    sBuilder.Append(DanJu.GetPrintLine("单品折扣:" + DecimalFormatterFixLeftString(-yingyeData.ZKMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                }
            }
            if (yingyeData.orderZengSongMoney != 0)
            {
                sBuilder.Append(DanJu.GetPrintLine("赠送:" + DecimalFormatterFixLeftString(-yingyeData.orderZengSongMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            if (yingyeData.totalYouMian != 0)
            {
                sBuilder.Append(DanJu.GetPrintLine("优免:" + DecimalFormatterFixLeftString(-yingyeData.totalYouMian), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            // A positive totalMoLing prints under "抹零" and a negative one under "四舍五入". Both are
            // negated, and a value of 0 prints nothing.
            if (yingyeData.totalMoLing > 0)
            {
                sBuilder.Append(DanJu.GetPrintLine("抹零:" + DecimalFormatterFixLeftString(-yingyeData.totalMoLing), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            else if (yingyeData.totalMoLing < 0)
            {
                sBuilder.Append(DanJu.GetPrintLine("四舍五入:" + DecimalFormatterFixLeftString(-yingyeData.totalMoLing), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            // This line prints packageDiscountAmount as it stands. ZengSongXiaoFei, which only
            // decides whether the line appears, holds the negated formatted value.
            if (ZengSongXiaoFei != 0)
            {
                sBuilder.Append(DanJu.GetPrintLine("套餐优惠:" + DecimalFormatterFixLeftString(yingyeData.packageDiscountAmount), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            // The total is the negation of gifts + discount + exemption + rounding +
            // ZengSongXiaoFei. Example: 10 + 20 + 5 + 1 with ZengSongXiaoFei -8 gives -(36 - 8) =
            // -28.
            sBuilder.Append(DanJu.GetPrintLine("合计:" + DecimalFormatterFixLeftString(-yingyeData.orderZengSongMoney - yingyeData.totalZheKou - yingyeData.totalYouMian - yingyeData.totalMoLing - ZengSongXiaoFei), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
            // This decode is not wrapped in try, so a failure here ends Generate with an
            // exception. With an empty list, the discount-detail section is skipped entirely.
            var zheKouList = JsonTool.Deserialize<List<Dictionary<string, object>>>(EncryptorManager.DecodeBase64(yingyeData.zheKouJson));
            if (zheKouList.Count > 0)
            {
                sBuilder.Append(PrintSeparatedLine());
                sBuilder.Append(DanJu.GetPrintLine("折扣明细", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                // otherZeKouValue adds the named discount rows. They are printed negated but
                // summed as stored.
                decimal otherZeKouValue = 0;
                for (int i = 0; i < zheKouList.Count; i++)
                {
                    Dictionary<string, object> dic = zheKouList[i];
                    otherZeKouValue += Convert.ToDecimal(dic["totalMoney"]);
                    sBuilder.Append(DanJu.GetPrintLine(dic["ZKName"].ToString() + ":" + DecimalFormatterFixLeftString(-Convert.ToDecimal(dic["totalMoney"])), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                }
                if (yingyeData.ZKMoney > 0)
                {
                    sBuilder.Append(DanJu.GetPrintLine("其它折扣:" + DecimalFormatterFixLeftString(-(yingyeData.orderZengSongMoney + yingyeData.totalZheKou + yingyeData.totalYouMian + yingyeData.totalMoLing - otherZeKouValue)), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    sBuilder.Append(DanJu.GetPrintLine("合计:" + DecimalFormatterFixLeftString(-yingyeData.orderZengSongMoney - yingyeData.totalZheKou - yingyeData.totalYouMian - yingyeData.totalMoLing), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                }
                else
                {
                    // Without single-item discounts, the total covers only the named rows.
                    sBuilder.Append(DanJu.GetPrintLine("合计:" + DecimalFormatterFixLeftString(-otherZeKouValue), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                }
            }

            //绘制会员相关信息



            sBuilder.Append(PrintBlank());


            try
            {
                // The member section runs only when chongZhiInfo is not null. The catch that
                // closes it swallows any exception, which leaves the section cut short at that
                // point while the report continues.
                ChongZhiData czInfo = yingyeData.chongZhiInfo;
                if (czInfo != null)
                {
                    sBuilder.Append(DanJu.GetPrintLine("会员统计", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));

                    sBuilder.Append(DanJu.GetPrintLine("充值(" + czInfo.totalchongzhimoney_count.ToString() + "次)：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));

                    int czChangshi = 0;

                    for (int i = 0; i < czInfo.cwkm.Count; i++)
                    {
                        caiwukemu km = czInfo.cwkm[i];
                        // A null IfShiShou counts like true, so rows without the flag are merged
                        // into quanbuShishou. Each row's amount is chongzhimoney + kafei, both on
                        // the printed line and in the merge.
                        if (!km.IfShiShou.HasValue || km.IfShiShou.Value == true)
                        {
                            //其他实收
                            quanbuShishou = AddTongJiJieSuanList(quanbuShishou, km.cwkmname, (km.chongzhimoney + km.kafei));
                        }
                        sBuilder.Append(DanJu.GetPrintLine(km.cwkmname + "：" + DecimalFormatterFixLeftString((km.chongzhimoney + km.kafei)), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    }


                    sBuilder.Append(DanJu.GetPrintLine("小计：" + DecimalFormatterFixLeftString((czInfo.totalchongzhimoney - czInfo.totalzengsongmoney + czChangshi)), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    if (czInfo.totalzengsongmoney != 0)
                    {
                        sBuilder.Append(DanJu.GetPrintLine("赠送：" + DecimalFormatterFixLeftString(czInfo.totalzengsongmoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    }
                    sBuilder.Append(DanJu.GetPrintLine("合计：" + DecimalFormatterFixLeftString(czInfo.totalchongzhimoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));


                    //绘制开卡续卡信息       
                    if (czInfo.OpenTCardHis != null)
                    {
                        // Opening and renewal sections use the same pattern. Each sums HisMoney
                        // into its own total2 and merges rows whose IfShiShou is null or true into
                        // quanbuShishou.
                        sBuilder.Append(DanJu.GetPrintLine("开卡金额：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        decimal total2 = 0;
                        for (int i = 0; i < czInfo.OpenTCardHis.Count; i++)
                        {
                            TimerCardHis km = czInfo.OpenTCardHis[i];
                            total2 += km.HisMoney;
                            if (!km.IfShiShou.HasValue || km.IfShiShou.Value == true)
                            {
                                //其他实收
                                quanbuShishou = AddTongJiJieSuanList(quanbuShishou, km.CWKMName, km.HisMoney);
                            }
                            sBuilder.Append(DanJu.GetPrintLine(km.CWKMName + "：" + DecimalFormatterFixLeftString(km.HisMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                        }
                        sBuilder.Append(DanJu.GetPrintLine("合计：" + DecimalFormatterFixLeftString(total2), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    }
                    if (czInfo.RenewalTCardHis != null)
                    {
                        sBuilder.Append(DanJu.GetPrintLine("续卡金额：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        decimal total2 = 0;
                        for (int i = 0; i < czInfo.RenewalTCardHis.Count; i++)
                        {
                            TimerCardHis km = czInfo.RenewalTCardHis[i];
                            total2 += km.HisMoney;
                            if (!km.IfShiShou.HasValue || km.IfShiShou.Value == true)
                            {
                                //其他实收
                                quanbuShishou = AddTongJiJieSuanList(quanbuShishou, km.CWKMName, km.HisMoney);
                            }
                            sBuilder.Append(DanJu.GetPrintLine(km.CWKMName + "：" + DecimalFormatterFixLeftString(km.HisMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                        }
                        sBuilder.Append(DanJu.GetPrintLine("合计：" + DecimalFormatterFixLeftString(total2), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    }

                    // The negative-recharge block runs when fuchongzhimoney is not null. The count
                    // suffix is added only when fuchongzhicount is not null as well.
                    if (czInfo.fuchongzhimoney != null)
                    {
                        if (czInfo.fuchongzhicount != null)
                        {
                            sBuilder.Append(DanJu.GetPrintLine("负充值(" + czInfo.fuchongzhicount + "次)：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        }
                        else
                        {
                            sBuilder.Append(DanJu.GetPrintLine("负充值：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        }
                        for (int i = 0; i < czInfo.cwkm_fuchongzhi.Count; i++)
                        {
                            caiwukemu km = czInfo.cwkm_fuchongzhi[i];
                            // The row named "负赠送" shows its zengsongmoney, and every other row
                            // shows chongzhimoney. None of these rows are merged into
                            // quanbuShishou.
                            if (km.cwkmname == "负赠送")
                            {
                                sBuilder.Append(DanJu.GetPrintLine(km.cwkmname + "：" + DecimalFormatterFixLeftString(km.zengsongmoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                            }
                            else
                            {
                                sBuilder.Append(DanJu.GetPrintLine(km.cwkmname + "：" + DecimalFormatterFixLeftString(km.chongzhimoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                            }
                        }

                        sBuilder.Append(DanJu.GetPrintLine("合计：" + DecimalFormatterFixLeftString(czInfo.fuchongzhimoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    }
                    // The member settlement list splits rows by "IsValid". Valid rows count as
                    // consumption only when "Memo3" is non-blank after Trim.
                    var jiesuan = JsonTool.Deserialize<List<Dictionary<string, object>>>(EncryptorManager.DecodeBase64(yingyeData.huiYuanJieSuansJson));
                    decimal yongchongzhi = 0;
                    int yongchongzhicount = 0;
                    decimal fanchongzhi = 0;
                    int fanchongzhicount = 0;
                    decimal yongcz = 0;
                    decimal yongzeng = 0;
                    for (int i = 0; i < jiesuan.Count; i++)
                    {
                        Dictionary<string, object> dic = jiesuan[i];
                        // Convert.ToBoolean throws unless "IsValid" is a boolean or a string it
                        // can parse, such as "True" or "false".
                        if (Convert.ToBoolean(dic["IsValid"]))
                        {
                            if (dic["Memo3"].ToString().Trim() != "")
                            {
                                yongchongzhi += Convert.ToDecimal(dic["ShiShouMoney"]);
                                yongchongzhicount++;
                                // Memo3 is itself Base64 text holding a JSON object, read with the
                                // same decode and deserialize pair. It must carry "payMoney" and
                                // "zsHisMoney" when it parses to a non-null result.
                                var set = JsonTool.Deserialize<Dictionary<string, object>>(EncryptorManager.DecodeBase64(dic["Memo3"].ToString()));
                                if (set != null)
                                {
                                    // The recharge part is payMoney minus zsHisMoney, and the gift
                                    // part is zsHisMoney. Example: payMoney 100 and zsHisMoney 30
                                    // add 70 to yongcz and 30 to yongzeng.
                                    yongcz += Convert.ToDecimal(set["payMoney"]) - Convert.ToDecimal(set["zsHisMoney"]);
                                    yongzeng += Convert.ToDecimal(set["zsHisMoney"]);
                                }
                            }
                        }
                        else
                        {
                            // Invalid rows are all counted as "返值", whatever Memo3 holds.
                            fanchongzhi += Convert.ToDecimal(dic["ShiShouMoney"]);
                            fanchongzhicount++;
                        }
                    }

                    // Counts pass through Formatter.DecimalFormatter with 2 as the second
                    // argument, after conversion to decimal.
                    sBuilder.Append(DanJu.GetPrintLine("消费(" + Formatter.DecimalFormatter(Convert.ToDecimal(yongchongzhicount), 2) + "次)：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    sBuilder.Append(DanJu.GetPrintLine("充值消费：" + DecimalFormatterFixLeftString(yongcz), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    sBuilder.Append(DanJu.GetPrintLine("赠送消费：" + DecimalFormatterFixLeftString(yongzeng), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    sBuilder.Append(DanJu.GetPrintLine("合计：" + DecimalFormatterFixLeftString(yongcz + yongzeng), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    sBuilder.Append(DanJu.GetPrintLine("返值(" + Formatter.DecimalFormatter(Convert.ToDecimal(fanchongzhicount), 2) + "次)：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    sBuilder.Append(DanJu.GetPrintLine("合计：" + DecimalFormatterFixLeftString(fanchongzhi), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));

                    // Card-cancel amounts are negated both on the printed lines and in
                    // quanbuShishou, so they reduce that summary. The total prints
                    // -cardcancelmoney.
                    if (czInfo.cardcancelmoney != null)
                    {
                        if (czInfo.cardcancelcount != null)
                        {
                            sBuilder.Append(DanJu.GetPrintLine("退卡金额(" + czInfo.cardcancelcount + "次)：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        }
                        else
                        {
                            sBuilder.Append(DanJu.GetPrintLine("退卡金额：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        }
                        if (czInfo.cwkmtuika != null)
                        {
                            for (int i = 0; i < czInfo.cwkmtuika.Count; i++)
                            {
                                caiwukemu km = czInfo.cwkmtuika[i];
                                if (!km.IfShiShou.HasValue || km.IfShiShou.Value == true)
                                {
                                    //其他实收
                                    quanbuShishou = AddTongJiJieSuanList(quanbuShishou, km.cwkmname, -(km.chongzhimoney + km.kafei));
                                }
                                sBuilder.Append(DanJu.GetPrintLine(km.cwkmname + "：" + DecimalFormatterFixLeftString(-(km.chongzhimoney + km.kafei)), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                            }
                        }
                        sBuilder.Append(DanJu.GetPrintLine("合计：" + DecimalFormatterFixLeftString(-czInfo.cardcancelmoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    }
                    sBuilder.Append(PrintBlank());

                    // Sign-bill repayment prints only the count and the total; its rows are not
                    // merged into quanbuShishou.
                    sBuilder.Append(DanJu.GetPrintLine("签单还款(" + Formatter.DecimalFormatter(Convert.ToDecimal(czInfo.totalrepay_count), 2) + "次)：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    sBuilder.Append(DanJu.GetPrintLine("合计：" + DecimalFormatterFixLeftString(czInfo.totalrepaymoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    sBuilder.Append(PrintBlank());
                }
            }
            catch (Exception ex)
            {

            }


            // Printed only when "IsShowAllMoneyDetailForYYBB" is "1". The list holds, in order of
            // first appearance, the ShiShou bill rows, then member recharge, opening and renewal
            // rows, and negative card-cancel rows.
            if (Settings.GetSystemConfig("IsShowAllMoneyDetailForYYBB", "0").Equals("1"))
            {
                sBuilder.Append(DanJu.GetPrintLine("实收资金汇总统计", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                decimal quanbuShiShouTotal = 0;
                for (var i = 0; i < quanbuShishou.Count; i++)
                {
                    Dictionary<string, object> dic = quanbuShishou[i];
                    // Entries read "TotalMoney" in the capitalized form that AddTongJiJieSuanList
                    // writes.
                    quanbuShiShouTotal += Convert.ToDecimal(dic["TotalMoney"]);
                    sBuilder.Append(DanJu.GetPrintLine(dic["CWKMName"]?.ToString() + "：" + DecimalFormatterFixLeftString(dic["TotalMoney"]), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                }
                sBuilder.Append(DanJu.GetPrintLine("合计：" + DecimalFormatterFixLeftString(quanbuShiShouTotal), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                sBuilder.Append(PrintBlank());
            }


            // This summary reads its own settings and returns an empty string when it is switched
            // off or fails, so Generate goes on to the page cut either way.
            sBuilder.Append(GetYingYeDataForAllPaymentTotalText(yingyeData));
            // The page cut is the last thing appended, after every optional section.
            sBuilder.Append(PrintCutPage());
            return sBuilder.ToString();
        }

        /// <summary>
        /// 判断是否计入实收款
        /// </summary>
        /// <param name="cwkmSource"></param>
        /// <param name="cwkmname"></param>
        /// <returns></returns>
        public bool JudgeCWKMIsShiShou(List<CwkmInfo> cwkmSource, String cwkmname)
        {
            // A null source and a name with no matching row both return false. An unknown payment
            // name is therefore treated as not ShiShou.
            if (cwkmSource == null)
            {
                return false;
            }
            // Matching is exact and case-sensitive on CWKMName. When several rows share a name,
            // only the first one's IfShiShou decides.
            List<CwkmInfo> matchSource = cwkmSource.Where(r => r.CWKMName == cwkmname).ToList<CwkmInfo>();
            if (matchSource.Count <= 0)
            {
                return false;
            }
            return matchSource[0].IfShiShou;
        }

        public List<CwkmInfo> GetAllCWKM()
        {
            // The left join keeps names that have no type row, and IFNULL turns their missing type
            // fields into empty strings. The column aliases match the property names of CwkmInfo.
            string sql = "select c.UID,IFNULL(ct.UID,'') as TypeUID,IFNULL(ct.Name,'') as TypeName,c.CWKMName,c.IfShiShou from BaseCaiWuKeMu c left join BaseCaiWuKeMuType ct on c.CWKMTypeID=ct.UID";
            // The query result is serialized to JSON and read back with Newtonsoft.Json, which
            // maps columns to CwkmInfo properties by name.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<CwkmInfo>>(Newtonsoft.Json.JsonConvert.SerializeObject(ExecuteQuery(sql)));
        }
        public string GetYingYeDataForAllPaymentTotalText(YingYeData yingyeData)
        {
            StringBuilder sBuilder = new StringBuilder();
            try
            {
                // The table is read before the setting is checked, so a query runs on every call
                // even when the summary is off. The outer catch then returns whatever text was
                // built up to the point of failure.
                List<CwkmInfo> cwkmSource = GetAllCWKM();
                //判断配置规则

                if (Settings.GetSystemConfig("showAllPaymentTotal", "0").Equals("1"))
                {
                    // allPaymentTotal keeps each name once, in order of first appearance across
                    // bills and then member sources. ShiShouList and notShiShouList record which
                    // side each name is on.
                    List<string> allPaymentTotal = new List<string>();
                    ArrayList ShiShouList = new ArrayList();
                    ArrayList notShiShouList = new ArrayList();

                    List<Dictionary<string, object>> showAllPaymentTotalList = JsonTool.Deserialize<List<Dictionary<string, object>>>(EncryptorManager.DecodeBase64(yingyeData.showAllPaymentTotalJson));
                    for (int i = 0; i < showAllPaymentTotalList.Count; i++)
                    {
                        Dictionary<string, object> dic = showAllPaymentTotalList[i];
                        // cwkmSource does not change during the call, so a name always falls on
                        // the same side. As a result, no name can enter allPaymentTotal twice.
                        if (JudgeCWKMIsShiShou(cwkmSource, dic["CWKMName"].ToString()))
                        {
                            if (!ShiShouList.Contains(dic["CWKMName"].ToString()))
                            {
                                ShiShouList.Add(dic["CWKMName"].ToString());
                                allPaymentTotal.Add(dic["CWKMName"].ToString());
                            }
                        }
                        else
                        {
                            if (!notShiShouList.Contains(dic["CWKMName"].ToString()))
                            {
                                notShiShouList.Add(dic["CWKMName"].ToString());
                                allPaymentTotal.Add(dic["CWKMName"].ToString());
                            }
                        }

                    }

                    // Member sources supply only the names here. Their amounts are gathered in the
                    // second pass below.
                    if (yingyeData.chongZhiInfo != null)
                    {
                        ChongZhiData czInfo = yingyeData.chongZhiInfo; ;
                        for (int i = 0; i < czInfo.cwkm.Count; i++)
                        {
                            caiwukemu km = czInfo.cwkm[i];
                            if (JudgeCWKMIsShiShou(cwkmSource, km.cwkmname))
                            {
                                if (!ShiShouList.Contains(km.cwkmname))
                                {
                                    ShiShouList.Add(km.cwkmname);
                                    allPaymentTotal.Add(km.cwkmname);
                                }
                            }
                            else
                            {
                                if (!notShiShouList.Contains(km.cwkmname))
                                {
                                    notShiShouList.Add(km.cwkmname);
                                    allPaymentTotal.Add(km.cwkmname);
                                }
                            }
                        }

                        // Card-cancel names are taken only when cardcancelmoney is not null.
                        if (czInfo.cardcancelmoney != null)
                        {
                            for (int i = 0; i < czInfo.cwkmtuika.Count; i++)
                            {
                                caiwukemu km = czInfo.cwkmtuika[i];
                                if (JudgeCWKMIsShiShou(cwkmSource, km.cwkmname))
                                {
                                    if (!ShiShouList.Contains(km.cwkmname))
                                    {
                                        ShiShouList.Add(km.cwkmname);
                                        allPaymentTotal.Add(km.cwkmname);
                                    }
                                }
                                else
                                {
                                    if (!notShiShouList.Contains(km.cwkmname))
                                    {
                                        notShiShouList.Add(km.cwkmname);
                                        allPaymentTotal.Add(km.cwkmname);
                                    }
                                }
                            }
                        }
                        // signreplayinfo is read without a null check, unlike the opening and
                        // renewal lists that follow it.
                        for (int i = 0; i < czInfo.signreplayinfo.Count; i++)
                        {
                            SignReplayInfo km = czInfo.signreplayinfo[i];
                            if (JudgeCWKMIsShiShou(cwkmSource, km.RepayCWKM))
                            {
                                if (!ShiShouList.Contains(km.RepayCWKM))
                                {
                                    ShiShouList.Add(km.RepayCWKM);
                                    allPaymentTotal.Add(km.RepayCWKM);
                                }
                            }
                            else
                            {
                                if (!notShiShouList.Contains(km.RepayCWKM))
                                {
                                    notShiShouList.Add(km.RepayCWKM);
                                    allPaymentTotal.Add(km.RepayCWKM);
                                }
                            }
                        }
                        // The null test is part of the loop condition, so a null list simply runs
                        // no iterations.
                        for (int i = 0; czInfo.OpenTCardHis != null && i < czInfo.OpenTCardHis.Count; i++)
                        {
                            TimerCardHis km = czInfo.OpenTCardHis[i];
                            if (JudgeCWKMIsShiShou(cwkmSource, km.CWKMName))
                            {
                                if (!ShiShouList.Contains(km.CWKMName))
                                {
                                    ShiShouList.Add(km.CWKMName);
                                    allPaymentTotal.Add(km.CWKMName);
                                }
                            }
                            else
                            {
                                if (!notShiShouList.Contains(km.CWKMName))
                                {
                                    notShiShouList.Add(km.CWKMName);
                                    allPaymentTotal.Add(km.CWKMName);
                                }
                            }
                        }
                        for (int i = 0; czInfo.RenewalTCardHis != null && i < czInfo.RenewalTCardHis.Count; i++)
                        {
                            TimerCardHis km = czInfo.RenewalTCardHis[i];
                            if (JudgeCWKMIsShiShou(cwkmSource, km.CWKMName))
                            {
                                if (!ShiShouList.Contains(km.CWKMName))
                                {
                                    ShiShouList.Add(km.CWKMName);
                                    allPaymentTotal.Add(km.CWKMName);
                                }
                            }
                            else
                            {
                                if (!notShiShouList.Contains(km.CWKMName))
                                {
                                    notShiShouList.Add(km.CWKMName);
                                    allPaymentTotal.Add(km.CWKMName);
                                }
                            }
                        }
                    }

                    // Non-ShiShou lines are collected into NotShiShouMoneyText while the loop
                    // runs. They are appended only after the ShiShou subtotal, so each group
                    // prints under its own heading.
                    sBuilder.Append(DanJu.GetPrintLine("所有付款方式合计：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    sBuilder.Append(DanJu.GetPrintLine(("实收"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    decimal ShiShouAllPaymentTotal = 0;
                    decimal NotShiShouAllPaymentTotal = 0;
                    string NotShiShouMoneyText = "";
                    for (int j = 0; j < allPaymentTotal.Count; j++)
                    {
                        string tempcwkmName = allPaymentTotal[j];
                        decimal ShiShouMoneyTotal = 0;
                        decimal NotShiShouMoneyTotal = 0;

                        // For each name, the bill rows are summed by the lowercase "totalMoney"
                        // key into whichever side the name was placed on.
                        for (int i = 0; i < showAllPaymentTotalList.Count; i++)
                        {
                            Dictionary<string, object> dic = showAllPaymentTotalList[i];
                            if ((dic["CWKMName"].ToString() == tempcwkmName) && ShiShouList.Contains(dic["CWKMName"].ToString()))
                            {
                                ShiShouMoneyTotal += Convert.ToDecimal(dic["totalMoney"]);
                            }
                            else if ((dic["CWKMName"].ToString() == tempcwkmName) && notShiShouList.Contains(dic["CWKMName"].ToString()))
                            {
                                NotShiShouMoneyTotal += Convert.ToDecimal(dic["totalMoney"]);
                            }
                        }
                        // Member amounts are added only inside this check. Rows are printed and
                        // summed after it, so bill totals still show when chongZhiInfo is null.
                        if (yingyeData.chongZhiInfo != null)
                        {
                            ChongZhiData czInfo = yingyeData.chongZhiInfo; ;

                            for (int i = 0; i < czInfo.cwkm.Count; i++)
                            {
                                caiwukemu km = czInfo.cwkm[i];
                                if ((km.cwkmname == tempcwkmName) && ShiShouList.Contains(km.cwkmname))
                                {
                                    ShiShouMoneyTotal = ShiShouMoneyTotal + km.chongzhimoney + km.kafei;
                                }
                                else if ((km.cwkmname == tempcwkmName) && notShiShouList.Contains(km.cwkmname))
                                {
                                    NotShiShouMoneyTotal = NotShiShouMoneyTotal + km.chongzhimoney + km.kafei;
                                }
                            }

                            // Card-cancel rows subtract chongzhimoney + kafei. Example: bills of
                            // 500 and a cancel of 50 on the same name give 450.
                            for (int i = 0; czInfo.cwkmtuika != null && i < czInfo.cwkmtuika.Count; i++)
                            {
                                caiwukemu km = czInfo.cwkmtuika[i];
                                if ((km.cwkmname == tempcwkmName) && ShiShouList.Contains(km.cwkmname))
                                {
                                    ShiShouMoneyTotal = ShiShouMoneyTotal - km.chongzhimoney - km.kafei;
                                }
                                else if ((km.cwkmname == tempcwkmName) && notShiShouList.Contains(km.cwkmname))
                                {
                                    NotShiShouMoneyTotal = NotShiShouMoneyTotal - km.chongzhimoney - km.kafei;
                                }
                            }
                            // Repayments add RepayMoney under their RepayCWKM name. Opening and
                            // renewal rows then add HisMoney.
                            for (int i = 0; i < czInfo.signreplayinfo.Count; i++)
                            {
                                SignReplayInfo km = czInfo.signreplayinfo[i];
                                if ((km.RepayCWKM == tempcwkmName) && ShiShouList.Contains(km.RepayCWKM))
                                {
                                    ShiShouMoneyTotal = ShiShouMoneyTotal + km.RepayMoney;
                                }
                                else if ((km.RepayCWKM == tempcwkmName) && notShiShouList.Contains(km.RepayCWKM))
                                {
                                    NotShiShouMoneyTotal = NotShiShouMoneyTotal + km.RepayMoney;
                                }
                            }
                            for (int i = 0; czInfo.OpenTCardHis != null && i < czInfo.OpenTCardHis.Count; i++)
                            {
                                TimerCardHis km = czInfo.OpenTCardHis[i];
                                if ((km.CWKMName == tempcwkmName) && ShiShouList.Contains(km.CWKMName))
                                {
                                    ShiShouMoneyTotal = ShiShouMoneyTotal + km.HisMoney;
                                }
                                else if ((km.CWKMName == tempcwkmName) && notShiShouList.Contains(km.CWKMName))
                                {
                                    NotShiShouMoneyTotal = NotShiShouMoneyTotal + km.HisMoney;
                                }
                            }
                            for (int i = 0; czInfo.RenewalTCardHis != null && i < czInfo.RenewalTCardHis.Count; i++)
                            {
                                TimerCardHis km = czInfo.RenewalTCardHis[i];
                                if ((km.CWKMName == tempcwkmName) && ShiShouList.Contains(km.CWKMName))
                                {
                                    ShiShouMoneyTotal = ShiShouMoneyTotal + km.HisMoney;
                                }
                                else if ((km.CWKMName == tempcwkmName) && notShiShouList.Contains(km.CWKMName))
                                {
                                    NotShiShouMoneyTotal = NotShiShouMoneyTotal + km.HisMoney;
                                }
                            }
                        }
                            // A name whose total nets to 0 gets no line, but it still takes part
                            // in the subtotals.
                            if (ShiShouMoneyTotal != 0)
                            {
                                sBuilder.Append(DanJu.GetPrintLine(tempcwkmName + ":" + DecimalFormatterFixLeftString(ShiShouMoneyTotal), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                            }
                            ShiShouAllPaymentTotal += ShiShouMoneyTotal;
                            if (NotShiShouMoneyTotal != 0)
                            {
                                NotShiShouMoneyText += DanJu.GetPrintLine(tempcwkmName + ":" + DecimalFormatterFixLeftString(NotShiShouMoneyTotal), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小);
                            }
                            NotShiShouAllPaymentTotal += NotShiShouMoneyTotal;
                    }
                    // Each subtotal adds only its own side, and the final "合计" adds both sides
                    // together.
                    sBuilder.Append(DanJu.GetPrintLine("小计:" + DecimalFormatterFixLeftString(ShiShouAllPaymentTotal), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    sBuilder.Append(DanJu.GetPrintLine(("非实收"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    sBuilder.Append(NotShiShouMoneyText);
                    sBuilder.Append(DanJu.GetPrintLine("小计:" + DecimalFormatterFixLeftString(NotShiShouAllPaymentTotal), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    sBuilder.Append(DanJu.GetPrintLine("合计：" + DecimalFormatterFixLeftString(ShiShouAllPaymentTotal + NotShiShouAllPaymentTotal), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    sBuilder.Append(PrintBlank());

                }
            }
            catch (Exception ex)
            {


            }

            // The text is empty when "showAllPaymentTotal" is not "1", or when an exception occurs
            // before any line is appended.
            return sBuilder.ToString();
        }

        /// <summary>
        /// Each row returned by GetAllCWKM becomes one CwkmInfo. JudgeCWKMIsShiShou reads only
        /// CWKMName and IfShiShou.
        /// </summary>
        public class CwkmInfo
        {
            public string UID { get; set; }
            public string TypeUID { get; set; }
            public string TypeName { get; set; }
            public string CWKMName { get; set; }
            public bool IfShiShou { get; set; }
        }
    }
}
