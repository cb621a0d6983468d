/*
 * Builds the 58 mm business report receipt as one printable string. Generate reads totals and JSON
 * lists decoded by EncryptorManager.DecodeBase64 from a YingYeData object. It appends sections in
 * a fixed order, from the header and sales totals through the settlement, deposit, discount and
 * member sections to two optional summaries. Helpers format amounts, read financial subjects from
 * the database, and build per-subject totals in a list that Generate fills from settlement rows
 * and member rows before printing it. Several sections discard their own exceptions, so a failure
 * there cuts short only that section.
 */
using System.Text;
using System;
using System.Collections;
using Com.Dalvedex.Common;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Newtonsoft.Json;
using Com.Dalvedex.Data;

namespace Com.Dalvedex.Print
{
    /// <summary>
    /// 营业账单打印58mm
    /// </summary>
    public class YingYeReport58ForFenTan : YingYeReport
    {
        /// <summary>
        /// Both constructors run the base constructor first and then fix the paper type to 58 mm.
        /// The IDbCommand overload hands the command to the base class.
        /// </summary>
        public YingYeReport58ForFenTan() : base()
        {
            paperType = E_PAPER_TYPE.五十八毫米;
        }
        public YingYeReport58ForFenTan(IDbCommand cmd) : base(cmd)
        {
            paperType = E_PAPER_TYPE.五十八毫米;
        }

        /// <summary>
        /// Converts the value with Convert.ToDecimal, which yields 0 for null and throws on text
        /// that is not a number. It formats the result as money and passes it to
        /// FixLeftStringLength with a width of 10 at normal font size.
        /// </summary>
        public string DecimalFormatterFixLeftString(object totalMoneyBaseJieSuanManner)
        {
            return FixLeftStringLength(Com.Dalvedex.Common.Formatter.DecimalMoneyFormatter(Convert.ToDecimal(totalMoneyBaseJieSuanManner)), 10, E_DANJU_FONT_SIZE.正常大小);
        }

        /// <summary>
        /// 按财务科目累加统计结算金额
        /// </summary>
        /// <param name="jsList"></param>
        /// <param name="cwkmName"></param>
        /// <param name="money"></param>
        /// <returns></returns>
        public List<Dictionary<string, object>> AddTongJiJieSuanList(List<Dictionary<string, object>> jsList, string cwkmName, decimal money)
        {
            // Linear scan for an entry with the same subject name. Names are compared by exact,
            // case-sensitive string equality, and an entry without a CWKMName key throws
            // KeyNotFoundException.
            for (int i = 0; i < jsList.Count; i++)
            {
                var dict = jsList[i];
                if (dict["CWKMName"].ToString() == cwkmName)
                {
                    // Adds to the first match in place and returns at once, so each name keeps one
                    // entry. Example: [{现金, 100}] plus (现金, 50) gives [{现金, 150}].
                    dict["TotalMoney"] = Convert.ToDecimal(dict["TotalMoney"]) + money;
                    return jsList;
                }
            }
            // No match, so a new entry is appended. Example: adding (微信, 20) to [{现金, 150}] gives
            // [{现金, 150}, {微信, 20}]. The keys are CWKMName and TotalMoney with a capital T, unlike
            // the totalMoney key of settlement rows. The list passed in is changed and also
            // returned, so Generate ignores the return value.
            var addDict = new Dictionary<string, object>();
            addDict["CWKMName"] = cwkmName;
            addDict["TotalMoney"] = money;
            jsList.Add(addDict);
            return jsList;
        }

        /// <summary>
        /// 判断财务科目是否为实收
        /// </summary>
        /// <param name="cwkmSource"></param>
        /// <param name="cwkmname"></param>
        /// <returns></returns>
        public bool JudgeCWKMIsShiShou(List<CwkmInfo> cwkmSource, string cwkmname)
        {
            // A null source and an unknown name both count as not 实收. Such a subject is therefore
            // reported under 非实收 in GetYingYeDataForAllPaymentTotalText.
            if (cwkmSource == null) return false;
            var cwkmList = cwkmSource.Where(r => r.CWKMName == cwkmname).ToList();
            if (cwkmList.Count <= 0) return false;
            // If the table holds the same name more than once, only the first row's IfShiShou flag
            // decides.
            return cwkmList[0].IfShiShou;
        }

        /// <summary>
        /// 获取所有财务科目
        /// </summary>
        /// <returns></returns>
        public List<CwkmInfo> GetAllCWKM()
        {
            // The left join keeps subjects that have no type, and IFNULL turns the missing type
            // UID and name into empty strings.
            string qryString = @"select c.UID,IFNULL(ct.UID,'') as TypeUID,IFNULL(ct.Name,'') as TypeName,
c.CWKMName,c.IfShiShou 
from BaseCaiWuKeMu c 
left join BaseCaiWuKeMuType ct on c.CWKMTypeID=ct.UID";
            DataTable dt = ExecuteQuery(qryString, null);
            // Serializing the DataTable to JSON and back maps each row to a CwkmInfo by column
            // name, so the aliases in the query must match the property names.
            return JsonConvert.DeserializeObject<List<CwkmInfo>>(JsonConvert.SerializeObject(dt));
        }

        /// <summary>
        /// 获取门店名称
        /// </summary>
        /// <returns></returns>
        public string GetStoreName()
        {
            string result = "";
            // Reads the store record through the entity cache. When none is found the result stays
            // empty, and Generate then prints no store name.
            var entity = EntityTool.GetEntityUseCache<SysStoreInfo>("", "", "");
            if (!object.Equals(null, entity))
            {
                result = entity.StoreName.Trim();
            }
            return result;
        }

            /// <summary>
            /// Row shape returned by GetAllCWKM: one financial subject with its optional type and
            /// the IfShiShou flag that JudgeCWKMIsShiShou reads.
            /// </summary>
            public class CwkmInfo
        {
            public string UID { get; set; }
            public string TypeUID { get; set; }
            public string TypeName { get; set; }
            public string CWKMName { get; set; }
            public bool IfShiShou { get; set; }
        }
        /// <summary>
        /// 获取全付款方式合计文本(打印充值等，与YingYeReport58中的方法不同)
        /// </summary>
        /// <param name="yingyeData"></param>
        /// <returns></returns>
        public string GetYingYeDataForAllPaymentTotalText(YingYeData yingyeData)
        {
            // Returns an empty string when the setting is off. On any exception it returns
            // whatever text was built so far, because the catch below discards the error.
            var result = new StringBuilder();
            try
            {
                // Subjects are loaded before the setting is checked, so the database query runs on
                // every call, even when the section is off.
                var cwkmSource = GetAllCWKM();
                // The whole section is produced only when showAllPaymentTotal is "1".
                if (Settings.GetSystemConfig("showAllPaymentTotal", "0").Equals("1"))//2017.5.12增加
                {
                    // cwkmNameList keeps subject names in first-seen order and fixes the print
                    // order. The two ArrayLists record which side each name belongs to. The side
                    // depends only on the name, so a name enters only one of them and appears once
                    // in cwkmNameList.
                    var cwkmNameList = new List<string>();

                    ArrayList cwkmNameShiShouList = new ArrayList();//收入

                    ArrayList cwkmNameshiShouListOt = new ArrayList();//消费
                    //收入
                    var jsList = JsonTool.Deserialize<List<Dictionary<string, object>>>(EncryptorManager.DecodeBase64(yingyeData.showAllPaymentTotalJson));
                    // First pass: collects names from the settlement totals and then from each
                    // member source. Each name is classified with JudgeCWKMIsShiShou against the
                    // subject table, not by any flag on the row.
                    for (var i = 0; i < jsList.Count; i++)
                    {
                        var js = jsList[i];
                        if (JudgeCWKMIsShiShou(cwkmSource, js["CWKMName"].ToString()))
                        {
                            if (!cwkmNameShiShouList.Contains(js["CWKMName"].ToString()))
                            {
                                cwkmNameShiShouList.Add(js["CWKMName"].ToString());
                                cwkmNameList.Add(js["CWKMName"].ToString());
                            }
                        }
                        else
                        {
                            if (!cwkmNameshiShouListOt.Contains(js["CWKMName"].ToString()))
                            {
                                cwkmNameshiShouListOt.Add(js["CWKMName"].ToString());
                                cwkmNameList.Add(js["CWKMName"].ToString());
                            }
                        }

                    }
                    //充值
                    var chongZhiInfo = yingyeData.chongZhiInfo;
                    if (chongZhiInfo != null)
                    {
                        for (var i = 0; i < chongZhiInfo.cwkm.Count; i++)
                        {
                            var cwk = chongZhiInfo.cwkm[i];
                            if (JudgeCWKMIsShiShou(cwkmSource, cwk.cwkmname))
                            {
                                if (!cwkmNameShiShouList.Contains(cwk.cwkmname))
                                {
                                    cwkmNameShiShouList.Add(cwk.cwkmname);
                                    cwkmNameList.Add(cwk.cwkmname);
                                }
                            }
                            else
                            {
                                if (!cwkmNameshiShouListOt.Contains(cwk.cwkmname))
                                {
                                    cwkmNameshiShouListOt.Add(cwk.cwkmname);
                                    cwkmNameList.Add(cwk.cwkmname);
                                }
                            }
                        }

                        // Card-refund names are collected only when a refund total is present.
                        if (chongZhiInfo.cardcancelmoney != null)
                        {
                            for (var i = 0; i < chongZhiInfo.cwkmtuika.Count; i++)
                            {
                                var cwk = chongZhiInfo.cwkmtuika[i];
                                if (JudgeCWKMIsShiShou(cwkmSource, cwk.cwkmname))
                                {
                                    if (!cwkmNameShiShouList.Contains(cwk.cwkmname))
                                    {
                                        cwkmNameShiShouList.Add(cwk.cwkmname);
                                        cwkmNameList.Add(cwk.cwkmname);
                                    }
                                }
                                else
                                {
                                    if (!cwkmNameshiShouListOt.Contains(cwk.cwkmname))
                                    {
                                        cwkmNameshiShouListOt.Add(cwk.cwkmname);
                                        cwkmNameList.Add(cwk.cwkmname);
                                    }
                                }
                            }
                        }

                        // Sign-bill repayments are named by RepayCWKM, while open-card and renewal
                        // entries are named by CWKMName.
                        for (var i = 0; i < chongZhiInfo.signreplayinfo.Count; i++)
                        {
                            var cwk = chongZhiInfo.signreplayinfo[i];
                            if (JudgeCWKMIsShiShou(cwkmSource, cwk.RepayCWKM))
                            {
                                if (!cwkmNameShiShouList.Contains(cwk.RepayCWKM))
                                {
                                    cwkmNameShiShouList.Add(cwk.RepayCWKM);
                                    cwkmNameList.Add(cwk.RepayCWKM);
                                }
                            }
                            else
                            {
                                if (!cwkmNameshiShouListOt.Contains(cwk.RepayCWKM))
                                {
                                    cwkmNameshiShouListOt.Add(cwk.RepayCWKM);
                                    cwkmNameList.Add(cwk.RepayCWKM);
                                }
                            }
                        }

                        for (var i = 0; i < chongZhiInfo.OpenTCardHis.Count; i++)
                        {
                            var cwk = chongZhiInfo.OpenTCardHis[i];
                            if (JudgeCWKMIsShiShou(cwkmSource, cwk.CWKMName))
                            {
                                if (!cwkmNameShiShouList.Contains(cwk.CWKMName))
                                {
                                    cwkmNameShiShouList.Add(cwk.CWKMName);
                                    cwkmNameList.Add(cwk.CWKMName);
                                }
                            }
                            else
                            {
                                if (!cwkmNameshiShouListOt.Contains(cwk.CWKMName))
                                {
                                    cwkmNameshiShouListOt.Add(cwk.CWKMName);
                                    cwkmNameList.Add(cwk.CWKMName);
                                }
                            }
                        }

                        for (var i = 0; i < chongZhiInfo.RenewalTCardHis.Count; i++)
                        {
                            var cwk = chongZhiInfo.RenewalTCardHis[i];
                            if (JudgeCWKMIsShiShou(cwkmSource, cwk.CWKMName))
                            {
                                if (!cwkmNameShiShouList.Contains(cwk.CWKMName))
                                {
                                    cwkmNameShiShouList.Add(cwk.CWKMName);
                                    cwkmNameList.Add(cwk.CWKMName);
                                }
                            }
                            else
                            {
                                if (!cwkmNameshiShouListOt.Contains(cwk.CWKMName))
                                {
                                    cwkmNameshiShouListOt.Add(cwk.CWKMName);
                                    cwkmNameList.Add(cwk.CWKMName);
                                }
                            }
                        }
                    }
                    // Output starts here. Lines under the 实收 heading are appended at once, while
                    // 非实收 lines wait in s.
                    result.Append(DanJu.GetPrintLine("所有付款方式合计：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    result.Append(DanJu.GetPrintLine("实收", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    decimal totalShiShouMoney = 0;
                    decimal totalNotShiShouMoney = 0;
                    var s = "";
                    // Second pass: for each name, sums its amounts from every source into money
                    // (实收) or addShiShouMoney (非实收). Example: settlement rows 现金 100 and 会员卡 30,
                    // where only 现金 is 实收, plus a recharge row 现金 with chongzhimoney 200 and kafei
                    // 10. 现金 gets money 310, 会员卡 gets addShiShouMoney 30, and the totals print as
                    // 310, 30 and 340.
                    for (var j = 0; j < cwkmNameList.Count; j++)
                    {
                        var name = cwkmNameList[j];
                        var money = 0M;
                        var addShiShouMoney = 0M;
                        foreach (var js in jsList)
                        {
                            // Only settlement rows with the current name count, and their amounts
                            // are read with the lower-case totalMoney key.
                            if (js["CWKMName"].ToString() == name && cwkmNameShiShouList.Contains(js["CWKMName"].ToString()))
                            {
                                money += Convert.ToDecimal(js["totalMoney"]);
                            }
                            else if (js["CWKMName"].ToString() == name && cwkmNameshiShouListOt.Contains(js["CWKMName"].ToString()))
                            {
                                addShiShouMoney += Convert.ToDecimal(js["totalMoney"]);
                            }
                        }
                        // Member amounts are added only inside this block, so when chongZhiInfo
                        // is null only the amounts from showAllPaymentTotalJson are printed.
                        if (yingyeData.chongZhiInfo != null)
                        {
                            // Recharge rows add chongzhimoney plus kafei.
                            foreach (var cwk in chongZhiInfo.cwkm)
                            {
                                if (cwk.cwkmname == name && cwkmNameShiShouList.Contains(cwk.cwkmname))
                                {
                                    money = money + cwk.chongzhimoney + cwk.kafei;
                                }
                                else if (cwk.cwkmname == name && cwkmNameshiShouListOt.Contains(cwk.cwkmname))
                                {
                                    addShiShouMoney = addShiShouMoney + cwk.chongzhimoney + cwk.kafei;
                                }
                            }

                            // Card-refund rows are subtracted, so refunds lower the subject's
                            // total and can make it negative.
                            if (chongZhiInfo.cwkmtuika != null)
                            {
                                foreach (var cwk in chongZhiInfo.cwkmtuika)
                                {
                                    if (cwk.cwkmname == name && cwkmNameShiShouList.Contains(cwk.cwkmname))
                                    {
                                        money = money - cwk.chongzhimoney - cwk.kafei;
                                    }
                                    else if (cwk.cwkmname == name && cwkmNameshiShouListOt.Contains(cwk.cwkmname))
                                    {
                                        addShiShouMoney = addShiShouMoney - cwk.chongzhimoney - cwk.kafei;
                                    }
                                }
                            }

                            // Repayments and open-card and renewal amounts add to the subject's
                            // total.
                            foreach (var cwk in chongZhiInfo.signreplayinfo)
                            {
                                if (cwk.RepayCWKM == name && cwkmNameShiShouList.Contains(cwk.RepayCWKM))
                                {
                                    money += cwk.RepayMoney;
                                }
                                else if (cwk.RepayCWKM == name && cwkmNameshiShouListOt.Contains(cwk.RepayCWKM))
                                {
                                    addShiShouMoney += cwk.RepayMoney;
                                }
                            }

                            foreach (var cwk in chongZhiInfo.OpenTCardHis)
                            {
                                if (cwk.CWKMName == name && cwkmNameShiShouList.Contains(cwk.CWKMName))
                                {
                                    money += cwk.HisMoney;
                                }
                                else if (cwk.CWKMName == name && cwkmNameshiShouListOt.Contains(cwk.CWKMName))
                                {
                                    addShiShouMoney += cwk.HisMoney;
                                }
                            }
                            foreach (var cwk in chongZhiInfo.RenewalTCardHis)
                            {
                                if (cwk.CWKMName == name && cwkmNameShiShouList.Contains(cwk.CWKMName))
                                {
                                    money += cwk.HisMoney;
                                }
                                else if (cwk.CWKMName == name && cwkmNameshiShouListOt.Contains(cwk.CWKMName))
                                {
                                    addShiShouMoney += cwk.HisMoney;
                                }
                            }

                        }

                            // A subject whose 实收 sum is zero prints no line; it still adds zero to
                            // the subtotal.
                            if (money != 0)
                            {
                                result.Append(DanJu.GetPrintLine(name + ":" + DecimalFormatterFixLeftString(money), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                            }

                            totalShiShouMoney += money;

                            if (addShiShouMoney != 0)
                            {
                                 // 非实收 lines are collected in s and printed under the 非实收
                                 // heading further down.
                                 s += DanJu.GetPrintLine(name + ":" + DecimalFormatterFixLeftString(addShiShouMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小);
                            }
                            // The subtotals and the grand total below sum over all names,
                            // including those whose lines were skipped as zero.
                            totalNotShiShouMoney += addShiShouMoney;

                    }
                    result.Append(DanJu.GetPrintLine("小计:" + DecimalFormatterFixLeftString(totalShiShouMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    result.Append(DanJu.GetPrintLine("非实收", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    result.Append(s);
                    result.Append(DanJu.GetPrintLine("小计:" + DecimalFormatterFixLeftString(totalNotShiShouMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    // 合计 is 实收 plus 非实收; with the example above, 310 + 30 = 340.
                    result.Append(DanJu.GetPrintLine("合计：" + DecimalFormatterFixLeftString(totalShiShouMoney + totalNotShiShouMoney),
                            E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    result.Append(PrintBlank());
                }
            }
            catch (Exception)
            {

            }
            return result.ToString();
        }

        /// <summary>
        /// 营业报表报表生成
        /// </summary>
        /// <param name="beginQueryDate"></param>
        /// <param name="endQueryDate"></param>
        /// <param name="yingyeData"></param>
        /// <returns></returns>
        public override string Generate(DateTime beginQueryDate, DateTime endQueryDate, YingYeData yingyeData)
        {
            // Builds the report from top to bottom, with every section appending to printContent1.
            // TongJiJieSuanList, created further down, is filled in two stages (settlement
            // details, then member records) before the optional summary prints it.
            StringBuilder printContent1 = new StringBuilder();//要打印的文档内容
            printContent1.Append(DanJu.GetPrintLine("营业报表", E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍大小) + PrintBlank());


            //判断标题模式
            string DanJuTitleMode = Settings.GetSystemConfig("DanJuTitleMode", "0");
            // Title mode 1 adds the store name and a second title line, both double width, under
            // the first title. Mode 2 adds only the store name in double size. Any other value, or
            // an empty store name, adds nothing.
            if (DanJuTitleMode == "1")
            {
                //获取门店名称
                string StoreName = GetStoreName();
                if (StoreName != "")
                {
                    printContent1.Append(DanJu.GetPrintLine(StoreName, E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍宽));
                    printContent1.Append(DanJu.GetPrintLine("营业报表", E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍宽) + PrintBlank());
                }
            }
            else if (DanJuTitleMode == "2")
            {
                //获取门店名称
                string StoreName = GetStoreName();
                if (StoreName != "")
                {
                    printContent1.Append(DanJu.GetPrintLine(StoreName, E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍大小) + PrintBlank());
                }
            }


            printContent1.Append(DanJu.GetPrintLine("起始时间：" + beginQueryDate.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            printContent1.Append(DanJu.GetPrintLine("截止时间：" + endQueryDate.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            // A null meal-period value prints as 全部餐别.
            printContent1.Append(DanJu.GetPrintLine("打印餐别：" + (yingyeData.cb != null ? yingyeData.cb : "全部餐别"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            printContent1.Append(DanJu.GetPrintLine("打印时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            printContent1.Append(PrintSeparatedLine());


            printContent1.Append(DanJu.GetPrintLine("共有账单" + yingyeData.orderCount.ToString() + "张", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            // Table and people counts are fixed to 7 characters, so the per-table and per-person
            // averages start at the same column.
            printContent1.Append(DanJu.GetPrintLine("桌数：" + FixStringLength(yingyeData.sumZhuoTaiNum.ToString() ?? "", 7) + "桌均消费："
                + Formatter.DecimalFormatter(Convert.ToDecimal(yingyeData.zhuoJunXiaoFei), 2), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            printContent1.Append(DanJu.GetPrintLine("人数：" + FixStringLength(yingyeData.sumPeopleNum.ToString() ?? "", 7) + "人均消费："
                + Formatter.DecimalFormatter(Convert.ToDecimal(yingyeData.renJunXiaoFei), 2), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            printContent1.Append(PrintSeparatedLine());



            List<Dictionary<string, object>> shiShou = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> youHui = new List<Dictionary<string, object>>();
            decimal shiShouTotal = 0;
            decimal totalOtherManner = 0;
            // Settlement rows are split by their own IfShiShou flag. 实收 rows feed shiShouTotal and
            // the 营业明细 section; the rest feed totalOtherManner and the 优惠 section. This
            // deserialization is outside any try, so a bad jieSuanJson makes Generate throw.
            var jsList = JsonTool.Deserialize<List<Dictionary<string, object>>>(EncryptorManager.DecodeBase64(yingyeData.jieSuanJson));
            for (var i = 0; i < jsList.Count; i++)
            {
                var js = jsList[i];
                if (CommonTool.ConvertToBool(js["IfShiShou"]))
                {
                    shiShou.Add(js);
                    shiShouTotal += Convert.ToDecimal(js["totalMoney"]);
                }
                else
                {
                    youHui.Add(js);
                    totalOtherManner += Convert.ToDecimal(js["totalMoney"]);
                }

            }

            var packageDishDifferenceAsYouHui = 0m;
            // When IsZsAndPackageDifferenceShowAsYouHui is "1" and the package amount is nonzero,
            // the negated packageDiscountAmount is treated as a discount. Example:
            // packageDiscountAmount -8 gives 8, which raises the 优惠 headline by 8 and lowers the
            // 优惠 section total by 8.
            if (Settings.GetSystemConfig("IsZsAndPackageDifferenceShowAsYouHui", "0") == "1" && yingyeData.packageDiscountAmount != 0)
            {
                packageDishDifferenceAsYouHui = -yingyeData.packageDiscountAmount;
            }


            // 销售 is revenue plus gifted amounts, and 营收 is revenue alone.
            printContent1.Append(DanJu.GetPrintLine("销售：" + Formatter.DecimalFormatter(yingyeData.totalYingYe + yingyeData.orderZengSongMoney, 2), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            printContent1.Append(DanJu.GetPrintLine("营收：" + Formatter.DecimalFormatter(yingyeData.totalYingYe, 2), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            printContent1.Append(DanJu.GetPrintLine("赠送：" + Formatter.DecimalFormatter(yingyeData.orderZengSongMoney, 2), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            printContent1.Append(DanJu.GetPrintLine("退菜：" + Formatter.DecimalFormatter(yingyeData.orderTuiCaiMoney, 2), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));

            // The 优惠 headline sums non-实收 settlements, 优免, 抹零, 折扣 and the package difference.
            // Gifts are not part of it, although the 优惠 section total further down does subtract
            // them.
            printContent1.Append(DanJu.GetPrintLine("优惠：" + Formatter.DecimalFormatter(totalOtherManner + yingyeData.totalYouMian + yingyeData.totalMoLing + yingyeData.totalZheKou + packageDishDifferenceAsYouHui, 2), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));

            printContent1.Append(DanJu.GetPrintLine("反结算：" + yingyeData.fanJieSuanNum.ToString() + "笔", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            // 营业合计 adds revenue, non-实收 settlements, gifts, 优免, 抹零 and 折扣 but not the package
            // difference. It is printed with decimal ToString rather than the money formatter.
            printContent1.Append(DanJu.GetPrintLine("营业合计：" + (yingyeData.totalYingYe + totalOtherManner + yingyeData.orderZengSongMoney
                + yingyeData.totalYouMian + yingyeData.totalMoLing + yingyeData.totalZheKou).ToString(), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            printContent1.Append(PrintSeparatedLine());

            //统计类型打印部分
            var statisTypeList = JsonTool.Deserialize<List<Dictionary<string, object>>>(EncryptorManager.DecodeBase64(yingyeData.statisticsTypeJson));
            printContent1.Append(DanJu.GetPrintLine("统计类型", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            decimal totalDishMoney = 0;
            // Each statistic type prints its dish total, and the running sum prints as 合计 in
            // double height.
            for (int i = 0; i < statisTypeList.Count; i++)
            {
                var statisTypeSItem = statisTypeList[i];
                totalDishMoney += Convert.ToDecimal(statisTypeSItem["DishTotalMoney"]);
                printContent1.Append(DanJu.GetPrintLine(statisTypeSItem["StatisticsName"].ToString() + ":"
                    + DecimalFormatterFixLeftString(statisTypeSItem["DishTotalMoney"]), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            printContent1.Append(DanJu.GetPrintLine("合计:" + DecimalFormatterFixLeftString(totalDishMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));


            //赠送
            try
            {
                //判断赠送统计类型的金额是否包含在菜品分类中
                bool IsCountContainZS = false;
                // When YYBBDishTypePrintContainZS is "1", gifted dishes count as already included
                // in the statistic types, so the separate 赠送 block is skipped.
                if (Settings.GetSystemConfig("YYBBDishTypePrintContainZS", "0") == "1")
                {
                    IsCountContainZS = true;
                }

                if (!IsCountContainZS)
                {
                    decimal totalDZSDishMoney = 0;
                    // A null StatisticsName prints as just the colon and the amount. Errors in
                    // this block are discarded by the catch, which leaves the section partly
                    // printed.
                    var statiztics_DZS = JsonTool.Deserialize<List<Dictionary<string, object>>>(EncryptorManager.DecodeBase64(yingyeData.statisticsTypeZengSongJson));
                    printContent1.Append(DanJu.GetPrintLine("赠送", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    for (int i = 0; i < statiztics_DZS.Count; i++)
                    {
                        var item = statiztics_DZS[i];
                        totalDZSDishMoney += Convert.ToDecimal(item["DishTotalMoney"]);
                        printContent1.Append(DanJu.GetPrintLine(item["StatisticsName"]?.ToString() + ":"
                            + DecimalFormatterFixLeftString(item["DishTotalMoney"]), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    }
                    printContent1.Append(DanJu.GetPrintLine("合计:" + DecimalFormatterFixLeftString(totalDZSDishMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                }
            }
            catch (Exception)
            {

            }

            printContent1.Append(PrintSeparatedLine());


            printContent1.Append(DanJu.GetPrintLine("营业明细", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            int SumShiShouManJi = 0;
            // TongJiJieSuanList starts with the 实收 settlement subjects, and the member section
            // later adds to the same list. The summary prints entries in the order they were first
            // added, so settlement subjects come first.
            var TongJiJieSuanList = new List<Dictionary<string, object>>();
            for (int i = 0; i < shiShou.Count; i++)
            {
                var item = shiShou[i];
                SumShiShouManJi = SumShiShouManJi + Convert.ToInt32(item["JSCount"]);
                // JSCount is summed as an int for the 合计 line, and amounts come from the
                // lower-case totalMoney key.
                AddTongJiJieSuanList(TongJiJieSuanList, item["CWKMName"].ToString(), Convert.ToDecimal(item["totalMoney"]));
                printContent1.Append(DanJu.GetPrintLine(item["CWKMName"].ToString() + "(" + Convert.ToInt32(item["JSCount"]).ToString() + "笔):" +
                    DecimalFormatterFixLeftString(item["totalMoney"]), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            // The 合计 uses shiShouTotal, computed earlier from the same rows, so it equals the sum
            // of the lines above.
            printContent1.Append(DanJu.GetPrintLine("合计(" + SumShiShouManJi.ToString() + "笔):" +
                DecimalFormatterFixLeftString(shiShouTotal), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
            printContent1.Append(PrintSeparatedLine());
            //押金收入
            try
            {
                // Deposit rows: 现金 is summed into xjtotal and printed after the heading. Other
                // subjects print during the loop, so they appear above the 押金净收入 heading, which is
                // written only when the net total is nonzero.
                var ListC = JsonTool.Deserialize<List<Dictionary<string, object>>>(EncryptorManager.DecodeBase64(yingyeData.DepositJson));
                decimal total = 0;
                decimal xjtotal = 0;
                for (int i = 0; i < ListC.Count; i++)
                {
                    if (ListC[i]["CWKMName"].ToString() == "现金")
                    {
                        xjtotal += Convert.ToDecimal(ListC[i]["TotalMoney"]);
                    }
                    else
                    {
                        printContent1.Append(DanJu.GetPrintLine(ListC[i]["CWKMName"].ToString() + ":" +
                        DecimalFormatterFixLeftString(ListC[i]["TotalMoney"]), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    }
                    total += Convert.ToDecimal(ListC[i]["TotalMoney"]);
                }
                // Example: 现金 50 and 微信 -20 give a total of 30, so the heading, 现金 50 and 合计 30
                // print. With 现金 20 and 微信 -20 the total is 0, and only the 微信 line appears.
                if (total != 0)
                {
                    printContent1.Append(DanJu.GetPrintLine("押金净收入：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    if (xjtotal != 0)
                    {
                        printContent1.Append(DanJu.GetPrintLine("现金:" + DecimalFormatterFixLeftString(xjtotal), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));

                    }
                    printContent1.Append(DanJu.GetPrintLine("合计:" + DecimalFormatterFixLeftString(total), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                }
            }
            catch (Exception)
            {

            }


            printContent1.Append(DanJu.GetPrintLine("优惠", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            for (int i = 0; i < youHui.Count; i++)
            {
                var item = youHui[i];
                // Discount amounts are printed negated, so a positive settlement value shows as a
                // deduction.
                printContent1.Append(DanJu.GetPrintLine(item["CWKMName"].ToString() + "(" + Convert.ToInt32(item["JSCount"]).ToString() + "笔):" +
                    DecimalFormatterFixLeftString(-Convert.ToDecimal(item["totalMoney"])), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            // 折扣 prints when the order discount is nonzero, with the 单品折扣 share as a sub-line when
            // ZKMoney is positive. Without an order discount, a positive ZKMoney gets a line of
            // its own.
            if (yingyeData.totalZheKou != 0)
            {
                printContent1.Append(DanJu.GetPrintLine("折扣:" +
                    DecimalFormatterFixLeftString(-yingyeData.totalZheKou), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                if (yingyeData.ZKMoney > 0)
                {
                    printContent1.Append(DanJu.GetPrintLine("(其中单品折扣:" + DecimalFormatterFixLeftString(-yingyeData.ZKMoney) + ")",
                     E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                }
            }
            else if (yingyeData.ZKMoney > 0)
            {
                printContent1.Append(DanJu.GetPrintLine("单品折扣:" + DecimalFormatterFixLeftString(-yingyeData.ZKMoney),
                     E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            if (yingyeData.orderZengSongMoney != 0)
            {
                printContent1.Append(DanJu.GetPrintLine("赠送:" +
                    DecimalFormatterFixLeftString(-yingyeData.orderZengSongMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            if (yingyeData.totalYouMian != 0)
            {
                printContent1.Append(DanJu.GetPrintLine("优免:" +
                    DecimalFormatterFixLeftString(-yingyeData.totalYouMian), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            // A positive 抹零 prints as 抹零 and a negative one as 四舍五入, both negated; zero prints
            // nothing.
            if (yingyeData.totalMoLing > 0)
            {
                printContent1.Append(DanJu.GetPrintLine("抹零:" +
                    DecimalFormatterFixLeftString(-yingyeData.totalMoLing), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            else if (yingyeData.totalMoLing < 0)
            {
                printContent1.Append(DanJu.GetPrintLine("四舍五入:" +
                   DecimalFormatterFixLeftString(-yingyeData.totalMoLing), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            if (packageDishDifferenceAsYouHui != 0)
            {
                // This line shows packageDiscountAmount itself, which is the negation of
                // packageDishDifferenceAsYouHui.
                printContent1.Append(DanJu.GetPrintLine("套餐优惠:" + DecimalFormatterFixLeftString(yingyeData.packageDiscountAmount),
                  E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));

            }
            // The section total is the negated sum of every item above, including gifts and the
            // package difference. Example: non-实收 settlements 5, gifts 10, 折扣 20, 优免 0, 抹零 2 and
            // no package difference print -37.
            printContent1.Append(DanJu.GetPrintLine("合计:" +
                    DecimalFormatterFixLeftString(-totalOtherManner - yingyeData.orderZengSongMoney - yingyeData.totalZheKou - yingyeData.totalYouMian - yingyeData.totalMoLing - packageDishDifferenceAsYouHui), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));


            //显示折扣明细，在前面合计的基础上添加优惠明细
            var zheKouMingXi = JsonTool.Deserialize<List<Dictionary<string, object>>>(EncryptorManager.DecodeBase64(yingyeData.zheKouJson));
            // The 折扣明细 block prints only when zheKouJson has entries. Its deserialization is
            // outside any try, so a failure there propagates out of Generate.
            if (zheKouMingXi.Count > 0)
            {
                printContent1.Append(PrintSeparatedLine());
                printContent1.Append(DanJu.GetPrintLine("折扣明细", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                decimal totalZSZK = 0;
                for (int i = 0; i < zheKouMingXi.Count; i++)
                {
                    var item = zheKouMingXi[i];
                    totalZSZK = totalZSZK + Convert.ToDecimal(item["totalMoney"]);
                    printContent1.Append(DanJu.GetPrintLine(item["ZKName"].ToString() + ":" +
                    DecimalFormatterFixLeftString(-Convert.ToDecimal(item["totalMoney"])), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                }

                // With a positive ZKMoney, an 其它折扣 line tops up the named discounts so that the
                // total matches gifts, 折扣, 优免 and 抹零. Example: gifts 10, 折扣 20, 优免 0, 抹零 2 and
                // named discounts 25 give 其它折扣 -7 and 合计 -32. Otherwise the total is just the
                // negated named sum.
                if (yingyeData.ZKMoney > 0)
                {
                    printContent1.Append(DanJu.GetPrintLine("其它折扣:" + DecimalFormatterFixLeftString(-(yingyeData.orderZengSongMoney + yingyeData.totalZheKou + yingyeData.totalYouMian + yingyeData.totalMoLing - totalZSZK)), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    printContent1.Append(DanJu.GetPrintLine("合计:" +
                   DecimalFormatterFixLeftString(-yingyeData.orderZengSongMoney - yingyeData.totalZheKou - yingyeData.totalYouMian - yingyeData.totalMoLing), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                }
                else
                {
                    printContent1.Append(DanJu.GetPrintLine("合计:" + DecimalFormatterFixLeftString(-totalZSZK), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                }
            }
            printContent1.Append(PrintBlank());



            //会员统计
            //添加会员统计部分 
            try
            {
                // The member section is skipped entirely when chongZhiInfo is null. Any exception
                // is discarded by the catch, which stops this section where it failed while the
                // rest of the report still prints.
                var chongZhiInfo = yingyeData.chongZhiInfo;
                if (chongZhiInfo != null)
                {
                    printContent1.Append(DanJu.GetPrintLine("会员统计", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    printContent1.Append(DanJu.GetPrintLine("充值(" + chongZhiInfo.totalchongzhimoney_count.ToString() + "笔)：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    int chongZhiCount = 0;
                    for (var i = 0; i < chongZhiInfo.cwkm.Count; i++)
                    {
                        var cwk = chongZhiInfo.cwkm[i];

                        // A recharge subject goes into the summary when its own IfShiShou flag is
                        // true or null. This uses the row's flag, not the subject table that
                        // GetYingYeDataForAllPaymentTotalText consults.
                        if (cwk.IfShiShou ?? true)
                        {
                            AddTongJiJieSuanList(TongJiJieSuanList, cwk.cwkmname, cwk.chongzhimoney + cwk.kafei);
                        }

                        printContent1.Append(DanJu.GetPrintLine(cwk.cwkmname + "：" + DecimalFormatterFixLeftString(cwk.chongzhimoney + cwk.kafei), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    }
                    // 小计 is total recharge minus the gifted amount, and 合计 adds the gift back.
                    // Example: totalchongzhimoney 1200 and totalzengsongmoney 200 print 小计 1000,
                    // 赠送 200 and 合计 1200.
                    printContent1.Append(DanJu.GetPrintLine("小计：" +
                        DecimalFormatterFixLeftString(chongZhiInfo.totalchongzhimoney - chongZhiInfo.totalzengsongmoney + chongZhiCount),
                        E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    if (chongZhiInfo.totalzengsongmoney != 0)
                    {
                        printContent1.Append(DanJu.GetPrintLine("赠送：" + DecimalFormatterFixLeftString(chongZhiInfo.totalzengsongmoney),
                       E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    }
                    printContent1.Append(DanJu.GetPrintLine("合计：" +
                       DecimalFormatterFixLeftString(chongZhiInfo.totalchongzhimoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));

                    // The open-card and renewal blocks print only when their lists are present.
                    // Each line's amount also goes into the summary under the same IfShiShou rule
                    // as recharges.
                    if (chongZhiInfo.OpenTCardHis != null)
                    {
                        printContent1.Append(DanJu.GetPrintLine("开卡金额：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        decimal totalOpenHisMoney = 0;
                        for (var i = 0; i < chongZhiInfo.OpenTCardHis.Count; i++)
                        {
                            var item = chongZhiInfo.OpenTCardHis[i];
                            totalOpenHisMoney = totalOpenHisMoney + item.HisMoney;

                            if (item.IfShiShou ?? true)
                            {
                                AddTongJiJieSuanList(TongJiJieSuanList, item.CWKMName, item.HisMoney);
                            }
                            printContent1.Append(DanJu.GetPrintLine(item.CWKMName + "：" + DecimalFormatterFixLeftString(item.HisMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                        }
                        printContent1.Append(DanJu.GetPrintLine("合计：" +
                                DecimalFormatterFixLeftString(totalOpenHisMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    }

                    if (chongZhiInfo.RenewalTCardHis != null)
                    {
                        printContent1.Append(DanJu.GetPrintLine("续卡金额：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        decimal totalRenewal = 0;
                        for (var i = 0; i < chongZhiInfo.RenewalTCardHis.Count; i++)
                        {
                            var item = chongZhiInfo.RenewalTCardHis[i];
                            totalRenewal = totalRenewal + item.HisMoney;

                            if (item.IfShiShou ?? true)
                            {
                                AddTongJiJieSuanList(TongJiJieSuanList, item.CWKMName, item.HisMoney);
                            }


                            printContent1.Append(DanJu.GetPrintLine(item.CWKMName + "：" + DecimalFormatterFixLeftString(item.HisMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                        }
                        printContent1.Append(DanJu.GetPrintLine("合计：" +
                                DecimalFormatterFixLeftString(totalRenewal), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    }


                    // 负充值 prints when its total is present, and the count is shown only when
                    // available. Lines named 负赠送 show zengsongmoney; all others show
                    // chongzhimoney.
                    if (chongZhiInfo.fuchongzhimoney != null)
                    {
                        if (chongZhiInfo.fuchongzhicount != null)
                        {
                            printContent1.Append(DanJu.GetPrintLine("负充值(" + chongZhiInfo.fuchongzhicount + "次)：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        }
                        else
                        {
                            printContent1.Append(DanJu.GetPrintLine("负充值：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        }
                        for (var i = 0; i < chongZhiInfo.cwkm_fuchongzhi.Count; i++)
                        {
                            var cwk = chongZhiInfo.cwkm_fuchongzhi[i];
                            if (cwk.cwkmname == "负赠送")
                            {
                                printContent1.Append(DanJu.GetPrintLine(cwk.cwkmname + "：" + DecimalFormatterFixLeftString(cwk.zengsongmoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                            }
                            else
                            {
                                printContent1.Append(DanJu.GetPrintLine(cwk.cwkmname + "：" + DecimalFormatterFixLeftString(cwk.chongzhimoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                            }
                        }
                        printContent1.Append(DanJu.GetPrintLine("合计：" +
                           DecimalFormatterFixLeftString(chongZhiInfo.fuchongzhimoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    }
                    decimal shiShouMoney = 0;
                    int shiShouCount = 0;
                    decimal tuiKa = 0;
                    int tuiKaCount = 0;
                    decimal totalRefillXFMoney = 0;//充值消费金额
                    decimal totalZSMoney = 0; //赠送消费金额
                    // Valid member settlement records with a non-empty Memo3 count as consumption.
                    // Invalid records count as 返值 regardless of Memo3.
                    var memberJieSuanList = JsonTool.Deserialize<List<Dictionary<string, object>>>(EncryptorManager.DecodeBase64(yingyeData.huiYuanJieSuansJson));
                    for (var i = 0; i < memberJieSuanList.Count; i++)
                    {
                        var jsmc = memberJieSuanList[i];
                        if (Convert.ToBoolean(jsmc["IsValid"]))
                        {
                            //会员充值消费统计
                            if (jsmc["Memo3"].ToString() != "")
                            {
                                // shiShouCount feeds the 消费 count line printed below.
                                shiShouMoney = shiShouMoney + Convert.ToDecimal(jsmc["ShiShouMoney"]);
                                shiShouCount = shiShouCount + 1;

                                // Memo3 is decoded with DecodeBase64 and parsed as JSON. payMoney
                                // minus zsHisMoney is the recharge part and zsHisMoney the gift
                                // part. Example: payMoney 100 and zsHisMoney 20 add 80 to 充值消费 and
                                // 20 to 赠送消费.
                                var currentHyJInfo = JsonTool.Deserialize<Dictionary<string, object>>(EncryptorManager.DecodeBase64(jsmc["Memo3"].ToString()));
                                if (currentHyJInfo != null)
                                {
                                    totalRefillXFMoney += Convert.ToDecimal(currentHyJInfo["payMoney"]) - Convert.ToDecimal(currentHyJInfo["zsHisMoney"]);
                                    totalZSMoney += Convert.ToDecimal(currentHyJInfo["zsHisMoney"]);
                                }
                            }
                        }
                        else
                        {
                            // Each invalid record adds its ShiShouMoney to 返值 and counts once.
                            tuiKa = tuiKa + Convert.ToDecimal(jsmc["ShiShouMoney"]);
                            tuiKaCount = tuiKaCount + 1;
                        }


                    }

                    // Counts pass through Formatter.DecimalFormatter with two places, the same as
                    // amounts.
                    printContent1.Append(DanJu.GetPrintLine("消费(" + Formatter.DecimalFormatter(Convert.ToDecimal(shiShouCount), 2) + "次)：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    printContent1.Append(DanJu.GetPrintLine("充值消费：" + DecimalFormatterFixLeftString(totalRefillXFMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    printContent1.Append(DanJu.GetPrintLine("赠送消费：" + DecimalFormatterFixLeftString(totalZSMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    printContent1.Append(DanJu.GetPrintLine("合计：" + DecimalFormatterFixLeftString(totalRefillXFMoney + totalZSMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    printContent1.Append(DanJu.GetPrintLine("返值(" + Formatter.DecimalFormatter(Convert.ToDecimal(tuiKaCount), 2) + "次)：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    printContent1.Append(DanJu.GetPrintLine("合计：" + DecimalFormatterFixLeftString(tuiKa), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    //结束会员结算统计

                    //退卡
                    if (chongZhiInfo.cardcancelmoney != null)
                    {
                        // The card-refund block prints when a refund total exists; the count is
                        // optional.
                        if (chongZhiInfo.cardcancelcount != null)
                        {
                            printContent1.Append(DanJu.GetPrintLine("退卡金额(" + chongZhiInfo.cardcancelcount + "次)：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        }
                        else
                        {
                            printContent1.Append(DanJu.GetPrintLine("退卡金额：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        }
                        if (chongZhiInfo.cwkmtuika != null)
                        {
                            for (var i = 0; i < chongZhiInfo.cwkmtuika.Count; i++)
                            {
                                var cwk = chongZhiInfo.cwkmtuika[i];

                                // Refund amounts are printed and added to the summary as
                                // negatives, which reduces the matching subject's total.
                                if (cwk.IfShiShou ?? true)
                                {
                                    AddTongJiJieSuanList(TongJiJieSuanList, cwk.cwkmname, -(cwk.chongzhimoney + cwk.kafei));
                                }


                                printContent1.Append(DanJu.GetPrintLine(cwk.cwkmname + "：" + DecimalFormatterFixLeftString(-(cwk.chongzhimoney + cwk.kafei)), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                            }
                        }
                        printContent1.Append(DanJu.GetPrintLine("合计：" +
                           DecimalFormatterFixLeftString(-chongZhiInfo.cardcancelmoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    }

                    printContent1.Append(PrintBlank());

                    //签单还款
                    printContent1.Append(DanJu.GetPrintLine("签单还款(" + Formatter.DecimalFormatter(Convert.ToDecimal(chongZhiInfo.totalrepay_count), 2) + "次)：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    // 签单还款 shows the repayment count and total. Repayments are not added to
                    // TongJiJieSuanList.
                    printContent1.Append(DanJu.GetPrintLine("合计：" +
                        DecimalFormatterFixLeftString(chongZhiInfo.totalrepaymoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    printContent1.Append(PrintBlank());
                }
            }
            catch (Exception)
            {

            }
            //添加实收资金统计
            //判断开关是否打开
            if (Settings.GetSystemConfig("IsShowAllMoneyDetailForYYBB", "0") == "1")
            {
                // Optional summary, enabled by IsShowAllMoneyDetailForYYBB, that prints
                // TongJiJieSuanList in first-added order. 营业明细 subjects therefore come before
                // subjects first seen in member records.
                printContent1.Append(DanJu.GetPrintLine("实收资金汇总统计", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                decimal ShiShouTotalMoney = 0;
                for (var i = 0; i < TongJiJieSuanList.Count; i++)
                {
                    var item = TongJiJieSuanList[i];
                    ShiShouTotalMoney += Convert.ToDecimal(item["TotalMoney"]);
                    printContent1.Append(DanJu.GetPrintLine(item["CWKMName"].ToString() +
                        "：" + DecimalFormatterFixLeftString(item["TotalMoney"]), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                }
                printContent1.Append(DanJu.GetPrintLine("合计：" +
                   DecimalFormatterFixLeftString(ShiShouTotalMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                printContent1.Append(PrintBlank());
            }

            //全付款方式合计
            printContent1.Append(GetYingYeDataForAllPaymentTotalText(yingyeData));
            // The all-payment summary, which is empty when its setting is off, goes last, followed
            // by the cut-page command.
            printContent1.Append(PrintCutPage());

            return printContent1.ToString();
        }


    }
}
