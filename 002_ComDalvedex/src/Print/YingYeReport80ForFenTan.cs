/*
 * Builds the text of an 80 mm 营业报表 from a YingYeData object by appending lines made by
 * DanJu.GetPrintLine to a StringBuilder. Generate is the entry point. It writes the header, sales
 * and 优惠 figures, statistics types, payment detail, deposits, discount detail and 会员统计 in that
 * order. Along the way it collects 实收 amounts per CWKM name into allPaymentTotalResult through
 * AddTongJiJieSuanList. Most sections read lists from YingYeData fields that pass through
 * EncryptorManager.DecodeBase64 and JsonTool.Deserialize. Generate then appends
 * GetYingYeDataForAllPaymentTotalText, which regroups every CWKM name into 实收 and 非实收 using the
 * rows from GetAllCWKM and JudgeCWKMIsShiShou.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Newtonsoft.Json;
using System.Collections;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using System.Data;
namespace Com.Dalvedex.Print
{
    /// <summary>
    /// 80mm小票营业报表
    /// </summary>
    public class YingYeReport80ForFenTan: YingYeReport
    {
        /// <summary>
        /// Sets only the paper type. No IDbCommand is handed to the base class on this path.
        /// </summary>
        public YingYeReport80ForFenTan()
        {
            paperType = E_PAPER_TYPE.八十毫米;
        }
        /// <summary>
        /// Passes cmd to the YingYeReport base constructor, then sets the same 八十毫米 paper type as
        /// the parameterless constructor.
        /// </summary>
        public YingYeReport80ForFenTan(IDbCommand cmd) : base(cmd)
        {
            paperType = E_PAPER_TYPE.八十毫米;
        }

        /// <summary>
        /// 小票打印使用的金额格式化办法-不修改宽度
        /// </summary>
        /// <param name="totalMoneyBaseJieSuanManner"></param>
        /// <returns></returns>
        public string DecimalFormatterFixLeftString(object totalMoneyBaseJieSuanManner)
        {
            // Converts the value with Convert.ToDecimal, formats it with
            // Formatter.DecimalMoneyFormatter, then pads it through FixLeftStringLength to width
            // 10 at normal font size. Every "name:amount" line in the report ends with this
            // output. A null argument converts to 0. A value that Convert.ToDecimal cannot parse
            // throws.
            return FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(totalMoneyBaseJieSuanManner)), 10, E_DANJU_FONT_SIZE.正常大小);
        }

        /// <summary>
        /// 小票打印使用的金额格式化办法-不修改宽度
        /// </summary>
        /// <param name="totalMoneyBaseJieSuanManner"></param>
        /// <returns></returns>
        public string DecimalFormatterFixString15(object totalMoneyBaseJieSuanManner)
        {
            // Same conversion and money formatting as DecimalFormatterFixLeftString, but sized
            // through FixStringLength to 15. Generate uses it for the first amount on two-value
            // lines such as 销售/营收 and 赠送/退菜, so the second label follows a field of that width.
            return FixStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(totalMoneyBaseJieSuanManner)), 15);
        }

        /// <summary>
        /// 添加统计值到结算列表
        /// </summary>
        /// <param name="jsList"></param>
        /// <param name="cwkmName"></param>
        /// <param name="money"></param>
        /// <returns></returns>
        public List<Dictionary<string, object>> AddTongJiJieSuanList(List<Dictionary<string, object>> jsList, string cwkmName, decimal money)
        {
            // Searches linearly for the first entry whose CWKMName equals cwkmName with ordinal
            // ==, so names that differ in case or spacing become separate entries. The list is
            // changed in place and the same reference is returned, so callers may ignore the
            // result or reassign it. Example: with [{CWKMName:"现金", TotalMoney:100}], a call with
            // ("现金", 20) makes TotalMoney 120 and the count stays 1. A call with ("X", -5) appends
            // {CWKMName:"X", TotalMoney:-5}. An entry without a CWKMName key throws
            // KeyNotFoundException.
            for (int i = 0; i < jsList.Count; i++)
            {
                Dictionary<string, object> item = jsList[i];
                if (item["CWKMName"].ToString() == cwkmName)
                {
                    // The stored value may be any boxed number, so it is converted with
                    // Convert.ToDecimal before adding. The sum is stored back as a decimal. A
                    // negative money value lowers the total.
                    item["TotalMoney"] = (Convert.ToDecimal(item["TotalMoney"]) + money);
                    return jsList;
                }
            }
            // No entry matched, so a new one is created. It uses the keys "CWKMName" and
            // "TotalMoney", which the summary loop in Generate reads back.
            Dictionary<string, object> dicTemp = new Dictionary<string, object>();
            dicTemp["CWKMName"] = cwkmName;
            dicTemp["TotalMoney"] = money;
            jsList.Add(dicTemp);
            return jsList;
        }

        /// <summary>
        /// 判断财务科目是否为实收
        /// </summary>
        /// <param name="cwkmname"></param>
        /// <returns></returns>
        public bool JudgeCWKMIsShiShou(List<CwkmInfo> cwkmSource, string cwkmname)
        {
            // A null source classifies every name as not 实收. GetYingYeDataForAllPaymentTotalText
            // then places that name in its 非实收 group.
            if (cwkmSource == null)
            {
                return false;
            }
            // Matching is exact string equality on CWKMName. If several rows share the name, only
            // the first row's IfShiShou counts. A name with no row also returns false.
            List<CwkmInfo> temp = cwkmSource.Where(r => r.CWKMName == cwkmname).ToList();
            if (temp.Count > 0)
            {
                return temp[0].IfShiShou;
            }
            return false;
        }

        /// <summary>
        /// Row shape filled by GetAllCWKM. The property names match the column aliases in its SQL,
        /// so the JSON round trip assigns each column to the property with the same name.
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
        /// 获取当前所有的财务科目
        /// </summary>
        /// <returns></returns>
        public List<CwkmInfo> GetAllCWKM()
        {
            // The left join keeps rows from BaseCaiWuKeMu that have no matching type row. IFNULL
            // turns their TypeUID and TypeName into empty strings instead of null.
            string sql = "select c.UID,IFNULL(ct.UID,'') as TypeUID,IFNULL(ct.Name,'') as TypeName,c.CWKMName,c.IfShiShou from BaseCaiWuKeMu c left join BaseCaiWuKeMuType ct on c.CWKMTypeID=ct.UID";
            // The result of ExecuteQuery is serialized to JSON and read back as List<CwkmInfo>.
            // Columns therefore map to properties by name, and no manual reading of rows is
            // needed.
            return JsonConvert.DeserializeObject<List<CwkmInfo>>(JsonConvert.SerializeObject(ExecuteQuery(sql, null)));
        }

        /// <summary>
        /// Works in two passes when showAllPaymentTotal is "1". The first pass gathers distinct
        /// CWKM names from showAllPaymentTotalJson and from the member lists. Each name goes into
        /// shiShouCWKM or fuShiShouCWKM by JudgeCWKMIsShiShou, and into wholeCWKM in the order
        /// first seen. The second pass walks wholeCWKM and sums every source's amounts for that
        /// name into its group. The 实收 lines print under their header, then the buffered 非实收 lines,
        /// and then the subtotals and 合计. Any exception is swallowed, and the text appended before
        /// it is still returned.
        /// </summary>
        public string GetYingYeDataForAllPaymentTotalText(YingYeData yingyeData)
        {
            StringBuilder printer = new StringBuilder();
            try
            {
                // Loaded once and reused for every JudgeCWKMIsShiShou call in both passes. A
                // failing query lands in the catch, and the method returns an empty string.
                var allCWKM = GetAllCWKM();
                // Only the exact value "1" turns this section on. Any other value, or a missing
                // setting with its default "0", returns an empty string.
                if (Settings.GetSystemConfig("showAllPaymentTotal", "0").Equals("1"))
                {
                    //所有付款方式合计
                    List<string> wholeCWKM = new List<string>();//汇总过的财务科目
                    ArrayList shiShouCWKM = new ArrayList();//是实收的财务科目
                    ArrayList fuShiShouCWKM = new ArrayList();//是非实收的财务科目
                    //结算部分
                    List<Dictionary<string, object>> allPaymentTotalResult = JsonTool.Deserialize<List<Dictionary<string, object>>>(EncryptorManager.DecodeBase64(yingyeData.showAllPaymentTotalJson));
                    // Payment rows are scanned first, so their names come before member-only names
                    // in the printed order. A row whose CWKMName is null throws on ToString and
                    // ends the section through the catch.
                    for (int i = 0; i < allPaymentTotalResult.Count; i++)
                    {
                        Dictionary<string, object> item = allPaymentTotalResult[i];
                        if (JudgeCWKMIsShiShou(allCWKM, item["CWKMName"].ToString()))
                        {
                            if (!shiShouCWKM.Contains(item["CWKMName"].ToString()))
                            {
                                shiShouCWKM.Add(item["CWKMName"].ToString());
                                wholeCWKM.Add(item["CWKMName"].ToString());
                            }
                        }
                        else
                        {
                            if (!fuShiShouCWKM.Contains(item["CWKMName"].ToString()))
                            {
                                fuShiShouCWKM.Add(item["CWKMName"].ToString());
                                wholeCWKM.Add(item["CWKMName"].ToString());
                            }
                        }
                    }

                    //会员统计部分
                    if (yingyeData.chongZhiInfo != null)
                    {
                        // Each member list below repeats the same classify-once pattern, so a name
                        // already seen in the payment rows is not added again. cwkm and
                        // signreplayinfo are iterated without a null check. A null list there
                        // throws, and the catch returns the text built so far, which is still
                        // empty at this point.
                        ChongZhiData chongZhiInfo = yingyeData.chongZhiInfo;
                        for (int i = 0; i < chongZhiInfo.cwkm.Count; i++)
                        {
                            caiwukemu item = chongZhiInfo.cwkm[i];//充值统计
                            if (JudgeCWKMIsShiShou(allCWKM, item.cwkmname))
                            {
                                if (!shiShouCWKM.Contains(item.cwkmname))
                                {
                                    shiShouCWKM.Add(item.cwkmname);
                                    wholeCWKM.Add(item.cwkmname);
                                }
                            }
                            else
                            {
                                if (!fuShiShouCWKM.Contains(item.cwkmname))
                                {
                                    fuShiShouCWKM.Add(item.cwkmname);
                                    wholeCWKM.Add(item.cwkmname);
                                }
                            }
                        }

                        // Refund names are gathered only when cardcancelmoney is non-null. The
                        // summing pass uses the same condition, so refund rows are never summed
                        // for a name collected under a different rule.
                        if (chongZhiInfo.cardcancelmoney != null)
                        {
                            // The null test sits in the loop condition, so a null cwkmtuika simply
                            // runs zero iterations.
                            for (int i = 0; chongZhiInfo.cwkmtuika != null && i < chongZhiInfo.cwkmtuika.Count; i++)//会员卡退卡
                            {
                                caiwukemu item = chongZhiInfo.cwkmtuika[i];
                                if (JudgeCWKMIsShiShou(allCWKM, item.cwkmname))
                                {
                                    if (!shiShouCWKM.Contains(item.cwkmname))
                                    {
                                        shiShouCWKM.Add(item.cwkmname);
                                        wholeCWKM.Add(item.cwkmname);
                                    }
                                }
                                else
                                {
                                    if (!fuShiShouCWKM.Contains(item.cwkmname))
                                    {
                                        fuShiShouCWKM.Add(item.cwkmname);
                                        wholeCWKM.Add(item.cwkmname);
                                    }
                                }
                            }
                        }

                        // Repayment rows carry their CWKM name in RepayCWKM rather than cwkmname.
                        for (int i = 0; i < chongZhiInfo.signreplayinfo.Count; i++)//签单还款
                        {
                            SignReplayInfo item = chongZhiInfo.signreplayinfo[i];
                            if (JudgeCWKMIsShiShou(allCWKM, item.RepayCWKM))
                            {
                                if (!shiShouCWKM.Contains(item.RepayCWKM))
                                {
                                    shiShouCWKM.Add(item.RepayCWKM);
                                    wholeCWKM.Add(item.RepayCWKM);
                                }
                            }
                            else
                            {
                                if (!fuShiShouCWKM.Contains(item.RepayCWKM))
                                {
                                    fuShiShouCWKM.Add(item.RepayCWKM);
                                    wholeCWKM.Add(item.RepayCWKM);
                                }
                            }
                        }

                        // Open-card and renewal histories use CWKMName, and each tolerates a null
                        // list through its loop condition.
                        for (int i = 0; chongZhiInfo.OpenTCardHis != null && i < chongZhiInfo.OpenTCardHis.Count; i++)//开卡金额
                        {
                            TimerCardHis item = chongZhiInfo.OpenTCardHis[i];
                            if (JudgeCWKMIsShiShou(allCWKM, item.CWKMName))
                            {
                                if (!shiShouCWKM.Contains(item.CWKMName))
                                {
                                    shiShouCWKM.Add(item.CWKMName);
                                    wholeCWKM.Add(item.CWKMName);
                                }
                            }
                            else
                            {
                                if (!fuShiShouCWKM.Contains(item.CWKMName))
                                {
                                    fuShiShouCWKM.Add(item.CWKMName);
                                    wholeCWKM.Add(item.CWKMName);
                                }
                            }
                        }

                        for (int i = 0; chongZhiInfo.RenewalTCardHis != null && i < chongZhiInfo.RenewalTCardHis.Count; i++)//续卡金额
                        {
                            TimerCardHis item = chongZhiInfo.RenewalTCardHis[i];
                            if (JudgeCWKMIsShiShou(allCWKM, item.CWKMName))
                            {
                                if (!shiShouCWKM.Contains(item.CWKMName))
                                {
                                    shiShouCWKM.Add(item.CWKMName);
                                    wholeCWKM.Add(item.CWKMName);
                                }
                            }
                            else
                            {
                                if (!fuShiShouCWKM.Contains(item.CWKMName))
                                {
                                    fuShiShouCWKM.Add(item.CWKMName);
                                    wholeCWKM.Add(item.CWKMName);
                                }
                            }
                        }
                    }

                    // These headers are appended only after both passes over the names have
                    // finished collecting. The earlier loops write nothing to the printer.
                    printer.Append(DanJu.GetPrintLine("所有付款方式合计：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    printer.Append(DanJu.GetPrintLine("实收", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    // Running group totals. They feed the two 小计 lines and the final 合计.
                    decimal totalZongHeShiShou = 0;
                    decimal totalZongHeFeiShiShou = 0;
                    // 非实收 lines are buffered because one loop computes both groups for each name,
                    // but they must print after the 实收 subtotal.
                    StringBuilder fuShiShouCWKMBuilder = new StringBuilder();
                    // Example: wholeCWKM is ["现金"] and 现金 is 实收. Payment rows hold 现金 100 and 50,
                    // cwkm holds 现金 with chongzhimoney 200 and kafei 10, and cardcancelmoney is
                    // non-null with a cwkmtuika 现金 row of 30 + 0. The total is 100 + 50 + 210 − 30
                    // = 330, printed as "现金:" plus 330, and totalZongHeShiShou grows by 330.
                    foreach (string item in wholeCWKM)
                    {
                        decimal totalMoneyShiShou = 0;
                        decimal totalMoneyFeiShiShou = 0;
                        //结算部分
                        foreach (var streamline in allPaymentTotalResult)
                        {
                            // Payment rows carry their amount under the key "totalMoney". Since
                            // each name sits in only one group, at most one branch applies to a
                            // row. Rows for other names fall through both branches.
                            if (streamline["CWKMName"].ToString() == item && shiShouCWKM.Contains(streamline["CWKMName"].ToString()))
                            {
                                totalMoneyShiShou += Convert.ToDecimal(streamline["totalMoney"]);
                            }
                            else if (streamline["CWKMName"].ToString() == item && fuShiShouCWKM.Contains(streamline["CWKMName"].ToString()))
                            {
                                totalMoneyFeiShiShou += Convert.ToDecimal(streamline["totalMoney"]);
                            }

                        }
                        // Member sources add to the per-subject totals only when member data
                        // exists.
                        if (yingyeData.chongZhiInfo != null)
                        {
                            ChongZhiData chongZhiInfo = yingyeData.chongZhiInfo;
                            //会员统计部分
                            foreach (var streamline in chongZhiInfo.cwkm) //充值统计
                            {
                                // A recharge counts as chongzhimoney plus kafei.
                                if (streamline.cwkmname == item && shiShouCWKM.Contains(streamline.cwkmname))
                                {
                                    totalMoneyShiShou += (streamline.chongzhimoney + streamline.kafei);
                                }
                                else if (streamline.cwkmname == item && fuShiShouCWKM.Contains(streamline.cwkmname))
                                {
                                    totalMoneyFeiShiShou += (streamline.chongzhimoney + streamline.kafei);
                                }
                            }

                            // Negative recharges are subtracted from their subjects.
                            if (chongZhiInfo.cwkm_fuchongzhi != null)
                            foreach (var streamline in chongZhiInfo.cwkm_fuchongzhi)//负充值统计
                            {
                                // Names are never gathered from cwkm_fuchongzhi in the first pass.
                                // A negative recharge therefore only changes a name already
                                // collected from another source.
                                if (streamline.cwkmname == item && shiShouCWKM.Contains(streamline.cwkmname))
                                {
                                    totalMoneyShiShou -= (streamline.chongzhimoney + streamline.kafei);
                                }
                                else if (streamline.cwkmname == item && fuShiShouCWKM.Contains(streamline.cwkmname))
                                {
                                    totalMoneyFeiShiShou -= (streamline.chongzhimoney + streamline.kafei);
                                }
                            }

                            // Repayments add RepayMoney as is.
                            foreach (var streamline in chongZhiInfo.signreplayinfo)//签单还款
                            {
                                if (streamline.RepayCWKM == item && shiShouCWKM.Contains(streamline.RepayCWKM))
                                {
                                    totalMoneyShiShou += streamline.RepayMoney;
                                }
                                else if (streamline.RepayCWKM == item && fuShiShouCWKM.Contains(streamline.RepayCWKM))
                                {
                                    totalMoneyFeiShiShou += streamline.RepayMoney;
                                }
                            }

                            // Open-card history adds HisMoney to the name's group.
                            if (chongZhiInfo.OpenTCardHis != null)
                            foreach (var streamline in chongZhiInfo.OpenTCardHis)//开卡金额
                            {
                                if (streamline.CWKMName == item && shiShouCWKM.Contains(streamline.CWKMName))
                                {
                                    totalMoneyShiShou += streamline.HisMoney;
                                }
                                else if (streamline.CWKMName == item && fuShiShouCWKM.Contains(streamline.CWKMName))
                                {
                                    totalMoneyFeiShiShou += streamline.HisMoney;
                                }
                            }

                            // Renewal history adds HisMoney in the same way as open-card history.
                            if (chongZhiInfo.RenewalTCardHis != null)
                            foreach (var streamline in chongZhiInfo.RenewalTCardHis)//续卡金额
                            {
                                if (streamline.CWKMName == item && shiShouCWKM.Contains(streamline.CWKMName))
                                {
                                    totalMoneyShiShou += streamline.HisMoney;
                                }
                                else if (streamline.CWKMName == item && fuShiShouCWKM.Contains(streamline.CWKMName))
                                {
                                    totalMoneyFeiShiShou += streamline.HisMoney;
                                }
                            }

                            // Refunds subtract chongzhimoney plus kafei, under the same
                            // cardcancelmoney condition used when collecting names.
                            if (chongZhiInfo.cardcancelmoney != null && chongZhiInfo.cwkmtuika != null)
                            foreach (var streamline in chongZhiInfo.cwkmtuika)//会员卡退卡
                            {
                                if (streamline.cwkmname == item && shiShouCWKM.Contains(streamline.cwkmname))
                                {
                                    totalMoneyShiShou -= (streamline.chongzhimoney + streamline.kafei);
                                }
                                else if (streamline.cwkmname == item && fuShiShouCWKM.Contains(streamline.cwkmname))
                                {
                                    totalMoneyFeiShiShou -= (streamline.chongzhimoney + streamline.kafei);
                                }
                            }
                        }

                        // A name whose amounts cancel to exactly 0 prints no line. It is still
                        // added to the subtotal, which leaves the subtotal unchanged.
                        if (totalMoneyShiShou != 0)
                        {
                            printer.Append(DanJu.GetPrintLine(item + ":" + DecimalFormatterFixLeftString(totalMoneyShiShou), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                        }
                        totalZongHeShiShou += totalMoneyShiShou;

                        // Non-zero 非实收 amounts go to the buffer, not the printer. They appear only
                        // after the 非实收 header below.
                        if (totalMoneyFeiShiShou != 0)
                        {
                            fuShiShouCWKMBuilder.Append(DanJu.GetPrintLine(item + ":" + DecimalFormatterFixLeftString(totalMoneyFeiShiShou), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                        }
                        totalZongHeFeiShiShou += totalMoneyFeiShiShou;
                    }
                    // The 实收 subtotal prints at double height, like the other 小计 and 合计 lines.
                    printer.Append(DanJu.GetPrintLine("小计:" + DecimalFormatterFixLeftString(totalZongHeShiShou), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));

                    printer.Append(DanJu.GetPrintLine("非实收", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    // The 非实收 subject lines collected above are printed between the 非实收 header
                    // and its subtotal.
                    printer.Append(fuShiShouCWKMBuilder.ToString());
                    printer.Append(DanJu.GetPrintLine("小计:" + DecimalFormatterFixLeftString(totalZongHeFeiShiShou), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));

                    // The grand total is simply the two group subtotals added together.
                    printer.Append(DanJu.GetPrintLine("合计：" + DecimalFormatterFixLeftString(totalZongHeShiShou + totalZongHeFeiShiShou), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    printer.Append(PrintBlank());
                }
            }
            catch (Exception)
            {
            }


            return printer.ToString();
        }

        /// <summary>
        /// 获取门店名称
        /// </summary>
        /// <returns></returns>
        public string GetStoreName()
        {
            // Returns "" when no SysStoreInfo entity comes back, and the trimmed StoreName
            // otherwise. Generate treats "" as "print no store line".
            string storeName = "";
            SysStoreInfo store = EntityTool.GetEntityUseCache<SysStoreInfo>("", "", "");
            if (!object.Equals(null, store))
            {
                storeName = store.StoreName.Trim();
            }
            return storeName;
        }

        /// <summary>
        /// Appends the sections in a fixed order and always ends with the all-payment summary and a
        /// page cut. jieSuanJson, statisticsTypeJson and zheKouJson are decoded outside any try
        /// block, so failures there propagate out of Generate. The 赠送 breakdown, the deposit
        /// section and the member section each have their own empty catch. Those catches keep the
        /// lines already appended and skip the rest of that section. allPaymentTotalResult is
        /// filled from 实收 payment rows and from member 实收 rows, and is printed only when
        /// IsShowAllMoneyDetailForYYBB is "1".
        /// </summary>
        public override string Generate(DateTime beginQueryDate,DateTime endQueryDate, YingYeData yingyeData)
        {
            StringBuilder printer = new StringBuilder();
            // The plain title is always printed first, whatever the title mode.
            printer.Append(DanJu.GetPrintLine("营业报表", E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍大小) + PrintBlank());
            // Mode "1" adds the store name and repeats the title, both in double width. Mode "2"
            // adds only the store name in double size. Any other mode, or an empty store name,
            // adds nothing.
            string DanJuTitleMode = Settings.GetSystemConfig("DanJuTitleMode", "0");
            if (DanJuTitleMode == "1")
            {
                string storeName = GetStoreName();
                if (storeName != "")
                {
                    printer.Append(DanJu.GetPrintLine(storeName, E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍宽));
                    printer.Append(DanJu.GetPrintLine("营业报表", E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍宽) + PrintBlank());
                }
            }
            if (DanJuTitleMode == "2")
            {
                string storeName = GetStoreName();
                if (storeName != "")
                {
                    printer.Append(DanJu.GetPrintLine(storeName, E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍大小) + PrintBlank());
                }
            }
            printer.Append(DanJu.GetPrintLine("起始时间：" + beginQueryDate.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            printer.Append(DanJu.GetPrintLine("截止时间：" + endQueryDate.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            // A null cb means no meal period was selected, and 全部餐别 is printed.
            printer.Append(DanJu.GetPrintLine("打印餐别：" + (yingyeData.cb == null ? "全部餐别" : yingyeData.cb), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            printer.Append(DanJu.GetPrintLine("打印时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            printer.Append(PrintSeparatedLine());
            // Counts and per-table and per-person averages. The averages go through
            // Convert.ToDecimal and are formatted to 2 places by Formatter.DecimalFormatter.
            printer.Append(DanJu.GetPrintLine("共有账单" + yingyeData.orderCount.ToString() + "张", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            printer.Append(DanJu.GetPrintLine("桌数：" + FixStringLength((yingyeData.sumZhuoTaiNum.ToString() ?? ""), 15) + "桌均消费：" + Formatter.DecimalFormatter(Convert.ToDecimal(yingyeData.zhuoJunXiaoFei), 2), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            printer.Append(DanJu.GetPrintLine("人数：" + FixStringLength((yingyeData.sumPeopleNum.ToString() ?? ""), 15) + "人均消费：" + Formatter.DecimalFormatter(Convert.ToDecimal(yingyeData.renJunXiaoFei), 2), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            printer.Append(PrintSeparatedLine());
            //销售与优惠部分
            List<Dictionary<string, object>> shiShouJieSuan = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> feiXiaoFeiYouHui = new List<Dictionary<string, object>>();
            Decimal totalSaleShouRu = 0;
            Decimal totalYouHui = 0;
            // A null result or a row missing IfShiShou or totalMoney throws here, and that throw
            // is not caught inside Generate.
            List<Dictionary<string, object>> jieSuanTemp = JsonTool.Deserialize<List<Dictionary<string, object>>>(EncryptorManager.DecodeBase64(yingyeData.jieSuanJson));
            for (int i = 0; i < jieSuanTemp.Count; i++)
            {
                Dictionary<string, object> item = jieSuanTemp[i];
                if (CommonTool.ConvertToBool(item["IfShiShou"]))//实收
                {
                    shiShouJieSuan.Add(item);
                    totalSaleShouRu += Convert.ToDecimal(item["totalMoney"]);
                }
                else
                {
                    feiXiaoFeiYouHui.Add(item);
                    totalYouHui += Convert.ToDecimal(item["totalMoney"]);
                }
            }
            // Counted only when IsZsAndPackageDifferenceShowAsYouHui is "1". The stored value is
            // the negation of packageDiscountAmount. Example: packageDiscountAmount −15 gives
            // totalPackageDiscountAmount 15. The 优惠 line then grows by 15, and the 优惠 合计 later
            // falls by 15.
            decimal totalPackageDiscountAmount = 0;
            if (Settings.GetSystemConfig("IsZsAndPackageDifferenceShowAsYouHui", "0") == "1")
            {
                if (yingyeData.packageDiscountAmount != 0)
                {
                    totalPackageDiscountAmount = -yingyeData.packageDiscountAmount;
                }

            }


            // 销售 adds the 赠送 amount back onto totalYingYe, while 营收 shows totalYingYe alone.
            printer.Append(DanJu.GetPrintLine("销售：" + DecimalFormatterFixString15(yingyeData.totalYingYe + yingyeData.orderZengSongMoney) + "营收：" + Formatter.DecimalFormatter(yingyeData.totalYingYe, 2), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            printer.Append(DanJu.GetPrintLine("赠送：" + DecimalFormatterFixString15(yingyeData.orderZengSongMoney) + "退菜：" + Formatter.DecimalFormatter(yingyeData.orderTuiCaiMoney, 2), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            // The 优惠 figure sums the non-实收 settlements, 优免, 抹零, 折扣 and the package amount. 营业合计
            // on the next line uses the same parts without the package amount. Example:
            // totalYingYe 1000, 赠送 50, totalYouHui 20, 优免 10, 抹零 2, 折扣 30 gives 营业合计 1112.
            printer.Append(DanJu.GetPrintLine("优惠：" + DecimalFormatterFixString15(totalYouHui + yingyeData.totalYouMian + yingyeData.totalMoLing + yingyeData.totalZheKou + totalPackageDiscountAmount) + "反结算：" + yingyeData.fanJieSuanNum.ToString() + "笔", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            printer.Append(DanJu.GetPrintLine("营业合计：" + Formatter.DecimalFormatter(yingyeData.totalYingYe + yingyeData.orderZengSongMoney + totalYouHui + yingyeData.totalYouMian + yingyeData.totalMoLing + yingyeData.totalZheKou, 2), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            printer.Append(PrintSeparatedLine());
            List<Dictionary<string, object>> statisticsTypeTemp = JsonTool.Deserialize<List<Dictionary<string, object>>>(EncryptorManager.DecodeBase64(yingyeData.statisticsTypeJson));
            printer.Append(DanJu.GetPrintLine("统计类型", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            decimal totalStatisticsTypeTemp = 0;
            // Each statistics type prints its DishTotalMoney, and the running sum becomes the 合计
            // line.
            for (int i = 0; i < statisticsTypeTemp.Count; i++)
            {
                Dictionary<string, object> item = statisticsTypeTemp[i];
                totalStatisticsTypeTemp += Convert.ToDecimal(item["DishTotalMoney"]);
                printer.Append(DanJu.GetPrintLine(item["StatisticsName"].ToString() + ":" + DecimalFormatterFixLeftString(item["DishTotalMoney"]), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            printer.Append(DanJu.GetPrintLine("合计:" + DecimalFormatterFixLeftString(totalStatisticsTypeTemp), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
            // Only the 赠送 breakdown is guarded here. A decode or key failure stops it, but the
            // rest of the report continues.
            try
            {
                bool ifInculdZengSong = false;//是否包含赠送
                // Setting YYBBDishTypePrintContainZS to "1" skips the separate 赠送 breakdown. Any
                // other value prints it.
                if (Settings.GetSystemConfig("YYBBDishTypePrintContainZS", "0") == "1")
                {
                    ifInculdZengSong = true;
                }
                if (!ifInculdZengSong)
                {
                    decimal totalStatisticsTypeZengSongTemp = 0;
                    List<Dictionary<string, object>> statisticsTypeZengSongTemp = JsonTool.Deserialize<List<Dictionary<string, object>>>(EncryptorManager.DecodeBase64(yingyeData.statisticsTypeZengSongJson));
                    printer.Append(DanJu.GetPrintLine("赠送", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    for (int i = 0; i < statisticsTypeZengSongTemp.Count; i++)
                    {
                        Dictionary<string, object> item = statisticsTypeZengSongTemp[i];
                        totalStatisticsTypeZengSongTemp += Convert.ToDecimal(item["DishTotalMoney"]);
                        // StatisticsName is read with ?. here, so a null name prints as an empty
                        // label instead of throwing.
                        printer.Append(DanJu.GetPrintLine(item["StatisticsName"]?.ToString() + ":" + DecimalFormatterFixLeftString(item["DishTotalMoney"]), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    }
                    printer.Append(DanJu.GetPrintLine("合计:" + DecimalFormatterFixLeftString(totalStatisticsTypeZengSongTemp), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                }
            }
            catch (Exception)
            {
            }

            printer.Append(PrintSeparatedLine());
            printer.Append(DanJu.GetPrintLine("营业明细", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            // Sums JSCount over the 实收 rows, giving the count shown in the 营业明细 合计.
            int totalCWKMCount = 0;
            //所有付款方式合计
            List<Dictionary<string, object>> allPaymentTotalResult = new List<Dictionary<string, object>>();

            for (int i = 0; i < shiShouJieSuan.Count; i++)
            {
                Dictionary<string, object> item = shiShouJieSuan[i];
                totalCWKMCount += Convert.ToInt32(item["JSCount"]);
                // The return value is ignored because AddTongJiJieSuanList changes this list in
                // place.
                AddTongJiJieSuanList(allPaymentTotalResult, item["CWKMName"].ToString(), Convert.ToDecimal(item["totalMoney"]));
                printer.Append(DanJu.GetPrintLine(item["CWKMName"].ToString() + "(" + (Convert.ToInt32(item["JSCount"])).ToString() + "笔):" + DecimalFormatterFixLeftString(item["totalMoney"]), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            printer.Append(DanJu.GetPrintLine("合计(" + totalCWKMCount.ToString() + "笔):" + DecimalFormatterFixLeftString(totalSaleShouRu), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
            printer.Append(PrintSeparatedLine());

            try
            {
                // Deposit rows whose CWKMName is exactly "现金" are summed into a single cash line.
                // Every other row prints as it is read. totalDeposit includes both. Example: 现金
                // 100, 现金 −40 and X 50 give a cash line of 60 and a 合计 of 110.
                List<Dictionary<string, object>> depositInfoResult = JsonTool.Deserialize<List<Dictionary<string, object>>>(EncryptorManager.DecodeBase64(yingyeData.DepositJson));
                decimal totalDeposit = 0;
                decimal totalDepositCash = 0;
                for (int i = 0; i < depositInfoResult.Count; i++)
                {
                    if (depositInfoResult[i]["CWKMName"].ToString() == "现金")
                    {
                        totalDepositCash += Convert.ToDecimal(depositInfoResult[i]["TotalMoney"]);
                    }
                    else
                    {
                        printer.Append(DanJu.GetPrintLine(depositInfoResult[i]["CWKMName"].ToString() + ":" + DecimalFormatterFixLeftString(depositInfoResult[i]["TotalMoney"]), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    }
                    totalDeposit += Convert.ToDecimal(depositInfoResult[i]["TotalMoney"]);
                }
                // The 押金净收入 header and 合计 appear only when the deposits do not net to 0. The cash
                // line also needs its own non-zero sum.
                if (totalDeposit != 0)
                {
                    printer.Append(DanJu.GetPrintLine("押金净收入：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    if (totalDepositCash!=0)
                    {
                        printer.Append(DanJu.GetPrintLine("现金:" + DecimalFormatterFixLeftString(totalDepositCash), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    }
                     printer.Append(DanJu.GetPrintLine("合计:" + DecimalFormatterFixLeftString(totalDeposit), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                }
            }
            catch(Exception)
            {
            }
            // Every amount in this block is printed negated, so reductions show as negative
            // figures.
            printer.Append(DanJu.GetPrintLine("优惠", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            for (int i = 0; i < feiXiaoFeiYouHui.Count; i++)
            {
                Dictionary<string, object> item = feiXiaoFeiYouHui[i];
                printer.Append(DanJu.GetPrintLine(item["CWKMName"].ToString() + "(" + (Convert.ToInt32(item["JSCount"])).ToString() + "笔):" + DecimalFormatterFixLeftString(-Convert.ToDecimal(item["totalMoney"])), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            // 单品折扣 (ZKMoney) shows as an "其中" note under a non-zero 折扣. It gets its own line only
            // when totalZheKou is 0.
            if (yingyeData.totalZheKou != 0)
            {
                printer.Append(DanJu.GetPrintLine("折扣:" + DecimalFormatterFixLeftString(-yingyeData.totalZheKou), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                if (yingyeData.ZKMoney > 0)
                {
                    printer.Append(DanJu.GetPrintLine("(其中单品折扣:" + DecimalFormatterFixLeftString(-yingyeData.ZKMoney) + ")", E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                }
            }
            else if (yingyeData.ZKMoney > 0)
            {
                printer.Append(DanJu.GetPrintLine("单品折扣:" + DecimalFormatterFixLeftString(-yingyeData.ZKMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            if (yingyeData.orderZengSongMoney != 0)
            {
                printer.Append(DanJu.GetPrintLine("赠送:" + DecimalFormatterFixLeftString(-yingyeData.orderZengSongMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            if (yingyeData.totalYouMian != 0)
            {
                printer.Append(DanJu.GetPrintLine("优免:" + DecimalFormatterFixLeftString(-yingyeData.totalYouMian), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            // A positive totalMoLing prints as 抹零 and a negative one as 四舍五入. At zero, neither
            // line prints.
            if (yingyeData.totalMoLing > 0)
            {
                printer.Append(DanJu.GetPrintLine("抹零:" + DecimalFormatterFixLeftString(-yingyeData.totalMoLing), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            else if (yingyeData.totalMoLing < 0)
            {
                printer.Append(DanJu.GetPrintLine("四舍五入:" + DecimalFormatterFixLeftString(-yingyeData.totalMoLing), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            // packageDiscountAmount equals −totalPackageDiscountAmount. Printing it directly
            // matches the negated form of the other lines.
            if (totalPackageDiscountAmount != 0)
            {
                printer.Append(DanJu.GetPrintLine("套餐优惠:" + DecimalFormatterFixLeftString(yingyeData.packageDiscountAmount), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            // The 合计 is the negation of every reduction listed above. It includes the package
            // amount only when that setting was on.
            printer.Append(DanJu.GetPrintLine("合计:" + DecimalFormatterFixLeftString(-totalYouHui - yingyeData.orderZengSongMoney - yingyeData.totalZheKou - yingyeData.totalYouMian - yingyeData.totalMoLing - totalPackageDiscountAmount), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
            // The 折扣明细 section appears only when zheKouJson has rows. Each row's totalMoney is
            // printed negated.
            List<Dictionary<string, object>> zheKouResult = JsonTool.Deserialize<List<Dictionary<string, object>>>(EncryptorManager.DecodeBase64(yingyeData.zheKouJson));
            if (zheKouResult.Count > 0)
            {
                printer.Append(PrintSeparatedLine());
                printer.Append(DanJu.GetPrintLine("折扣明细", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                decimal totalZK = 0;
                for (int i = 0; i < zheKouResult.Count; i++)
                {
                    Dictionary<string, object> item = zheKouResult[i];
                    totalZK += Convert.ToDecimal(item["totalMoney"]);
                    printer.Append(DanJu.GetPrintLine(item["ZKName"].ToString() + ":" + DecimalFormatterFixLeftString(-Convert.ToDecimal(item["totalMoney"])), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                }
                // With ZKMoney positive, 其它折扣 fills the gap so that the listed rows plus 其它折扣
                // equal 合计. Example: the rows sum to 30, and 赠送 50 + 折扣 40 + 优免 10 + 抹零 2 = 102.
                // That gives 其它折扣 −72 and 合计 −102.
                if (yingyeData.ZKMoney > 0)
                {
                    printer.Append(DanJu.GetPrintLine("其它折扣:" + DecimalFormatterFixLeftString(-(yingyeData.orderZengSongMoney + yingyeData.totalZheKou + yingyeData.totalYouMian + yingyeData.totalMoLing - totalZK)), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    printer.Append(DanJu.GetPrintLine("合计:" + DecimalFormatterFixLeftString(-yingyeData.orderZengSongMoney - yingyeData.totalZheKou - yingyeData.totalYouMian - yingyeData.totalMoLing), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                }
                else
                {
                    printer.Append(DanJu.GetPrintLine("合计:" + DecimalFormatterFixLeftString(-totalZK), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                }
            }
            printer.Append(PrintBlank());
            try
            {
                // The whole member section is skipped when chongZhiInfo is null. It is also cut
                // short by the empty catch if any list or key is missing.
                if (yingyeData.chongZhiInfo != null)
                {
                    ChongZhiData chongZhiInfo = yingyeData.chongZhiInfo;
                    printer.Append(DanJu.GetPrintLine("会员统计", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    printer.Append(DanJu.GetPrintLine("充值(" + chongZhiInfo.totalchongzhimoney_count.ToString() + "笔)：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    int genSongTotalMoneyTemp = 0;
                    for (int i = 0; i < chongZhiInfo.cwkm.Count; i++)
                    {
                        caiwukemu item = chongZhiInfo.cwkm[i];

                        // A null IfShiShou counts as 实收. Only 实收 rows enter allPaymentTotalResult,
                        // but every row is printed.
                        if ((item.IfShiShou == null ? true : (bool)item.IfShiShou))//实收
                        {
                            AddTongJiJieSuanList(allPaymentTotalResult, item.cwkmname, item.chongzhimoney + item.kafei);
                        }
                        printer.Append(DanJu.GetPrintLine(item.cwkmname + "：" + DecimalFormatterFixLeftString(item.chongzhimoney + item.kafei), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    }
                    // Example: totalchongzhimoney 500 and totalzengsongmoney 100 print 小计 400, 赠送
                    // 100 and 合计 500.
                    printer.Append(DanJu.GetPrintLine("小计：" + DecimalFormatterFixLeftString(chongZhiInfo.totalchongzhimoney - chongZhiInfo.totalzengsongmoney + genSongTotalMoneyTemp), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    if (chongZhiInfo.totalzengsongmoney != 0)
                    {
                        printer.Append(DanJu.GetPrintLine("赠送：" + DecimalFormatterFixLeftString(chongZhiInfo.totalzengsongmoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    }
                    printer.Append(DanJu.GetPrintLine("合计：" + DecimalFormatterFixLeftString(chongZhiInfo.totalchongzhimoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    // Open-card history prints each row and a 合计. It adds only 实收 rows to
                    // allPaymentTotalResult.
                    if (chongZhiInfo.OpenTCardHis != null)
                    {
                        printer.Append(DanJu.GetPrintLine("开卡金额：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        decimal totalOpenTCardHis = 0;
                        for (int i = 0; i < chongZhiInfo.OpenTCardHis.Count; i++)
                        {
                            TimerCardHis item = chongZhiInfo.OpenTCardHis[i];
                            totalOpenTCardHis += item.HisMoney;
                            if ((item.IfShiShou == null ? true : (bool)item.IfShiShou))//实收
                            {
                                AddTongJiJieSuanList(allPaymentTotalResult, item.CWKMName, item.HisMoney);
                            }
                            printer.Append(DanJu.GetPrintLine(item.CWKMName + "：" + DecimalFormatterFixLeftString(item.HisMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                        }

                        printer.Append(DanJu.GetPrintLine("合计：" + DecimalFormatterFixLeftString(totalOpenTCardHis), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));

                    }

                    // Renewal history follows the same rules as the open-card block above.
                    if (chongZhiInfo.RenewalTCardHis != null)
                    {
                        printer.Append(DanJu.GetPrintLine("续卡金额：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        decimal totalRenewalTCardHis = 0;
                        for (int i = 0; i < chongZhiInfo.RenewalTCardHis.Count; i++)
                        {
                            TimerCardHis item = chongZhiInfo.RenewalTCardHis[i];
                            totalRenewalTCardHis += item.HisMoney;
                            if ((item.IfShiShou == null ? true : (bool)item.IfShiShou))//实收
                            {
                                AddTongJiJieSuanList(allPaymentTotalResult, item.CWKMName, item.HisMoney);
                            }
                            printer.Append(DanJu.GetPrintLine(item.CWKMName + "：" + DecimalFormatterFixLeftString(item.HisMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                        }
                        printer.Append(DanJu.GetPrintLine("合计：" + DecimalFormatterFixLeftString(totalRenewalTCardHis), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    }

                    // A non-null fuchongzhimoney triggers this block, and the count appears in the
                    // header only when fuchongzhicount is non-null. Rows named 负赠送 print
                    // zengsongmoney, and other rows print chongzhimoney. None of them enter
                    // allPaymentTotalResult.
                    if (chongZhiInfo.fuchongzhimoney != null)
                    {
                        if (chongZhiInfo.fuchongzhicount != null)
                        {
                            printer.Append(DanJu.GetPrintLine("负充值(" + chongZhiInfo.fuchongzhicount + "次)：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        }
                        else
                        {
                            printer.Append(DanJu.GetPrintLine("负充值：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        }
                        for (int i = 0; i < chongZhiInfo.cwkm_fuchongzhi.Count; i++)
                        {
                            caiwukemu item = chongZhiInfo.cwkm_fuchongzhi[i];
                            if (item.cwkmname == "负赠送")
                            {
                                printer.Append(DanJu.GetPrintLine(item.cwkmname + "：" + DecimalFormatterFixLeftString(item.zengsongmoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                            }
                            else
                            {
                                printer.Append(DanJu.GetPrintLine(item.cwkmname + "：" + DecimalFormatterFixLeftString(item.chongzhimoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                            }
                        }
                        printer.Append(DanJu.GetPrintLine("合计：" + DecimalFormatterFixLeftString(chongZhiInfo.fuchongzhimoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    }

                    // Member settlements are split by IsValid. Valid rows with a non-empty Memo3
                    // count as 消费, valid rows with an empty Memo3 are ignored, and invalid rows
                    // count as 返值.
                    List<Dictionary<string, object>> jieSuansResult = JsonTool.Deserialize<List<Dictionary<string, object>>>(EncryptorManager.DecodeBase64(yingyeData.huiYuanJieSuansJson));
                    Decimal acc_total = 0, acc_count = 0;
                    Decimal sum_total = 0, sum_count = 0;
                    decimal userccmoney = 0, zsmoney = 0;
                    for (int i = 0; i < jieSuansResult.Count; i++)
                    {
                        Dictionary<string, object> item = (Dictionary<string, object>)jieSuansResult[i];

                        if (Convert.ToBoolean(item["IsValid"]) == true)
                        {
                            if (item["Memo3"].ToString() != "")
                            {
                                acc_total += Convert.ToDecimal(item["ShiShouMoney"]);
                                acc_count++;
                                // Memo3 holds Base64 JSON with payMoney and zsHisMoney. Example:
                                // payMoney 80 and zsHisMoney 20 add 60 to 充值消费 and 20 to 赠送消费, so
                                // the 合计 is 80.
                                Dictionary<string, object> account_data_list = JsonTool.Deserialize<Dictionary<string, object>>(EncryptorManager.DecodeBase64(item["Memo3"].ToString()));
                                if (account_data_list != null)
                                {
                                    userccmoney += Convert.ToDecimal(account_data_list["payMoney"]) - Convert.ToDecimal(account_data_list["zsHisMoney"]);
                                    zsmoney += Convert.ToDecimal(account_data_list["zsHisMoney"]);
                                }
                            }
                        }
                        else
                        {
                            sum_total += Convert.ToDecimal(item["ShiShouMoney"]);
                            sum_count++;
                        }
                    }
                    // The 消费 and 返值 counts are decimals, so they pass through
                    // Formatter.DecimalFormatter with 2 digits.
                    printer.Append(DanJu.GetPrintLine("消费(" + Formatter.DecimalFormatter(Convert.ToDecimal(acc_count), 2) + "次)：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    printer.Append(DanJu.GetPrintLine("充值消费：" + DecimalFormatterFixLeftString(userccmoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    printer.Append(DanJu.GetPrintLine("赠送消费：" + DecimalFormatterFixLeftString(zsmoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    printer.Append(DanJu.GetPrintLine("合计：" + DecimalFormatterFixLeftString(userccmoney + zsmoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));

                    printer.Append(DanJu.GetPrintLine("返值(" + Formatter.DecimalFormatter(Convert.ToDecimal(sum_count), 2) + "次)：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    printer.Append(DanJu.GetPrintLine("合计：" + DecimalFormatterFixLeftString(sum_total), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));

                    // Refunds print only when cardcancelmoney is non-null. Each row prints
                    // negated. 实收 rows subtract from allPaymentTotalResult, which creates a
                    // negative entry when the name is not there yet.
                    if (chongZhiInfo.cardcancelmoney != null)
                    {
                        if (chongZhiInfo.cardcancelcount != null)
                        {
                            printer.Append(DanJu.GetPrintLine("退卡金额(" + chongZhiInfo.cardcancelcount + "次)：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        }
                        else
                        {
                            printer.Append(DanJu.GetPrintLine("退卡金额：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        }
                        if (chongZhiInfo.cwkmtuika != null)
                        {
                            for (int i = 0; i < chongZhiInfo.cwkmtuika.Count; i++)
                            {
                                caiwukemu item = chongZhiInfo.cwkmtuika[i];
                                if ((item.IfShiShou == null ? true : (bool)item.IfShiShou))//实收
                                {
                                    allPaymentTotalResult = AddTongJiJieSuanList(allPaymentTotalResult, item.cwkmname, -(item.chongzhimoney + item.kafei));
                                }
                                printer.Append(DanJu.GetPrintLine(item.cwkmname + "：" + DecimalFormatterFixLeftString(-(item.chongzhimoney + item.kafei)), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                            }
                        }
                        printer.Append(DanJu.GetPrintLine("合计：" + DecimalFormatterFixLeftString(-chongZhiInfo.cardcancelmoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    }
                    printer.Append(PrintBlank());
                    // Repayments print only a count and a total. They are not added to
                    // allPaymentTotalResult.
                    printer.Append(DanJu.GetPrintLine("签单还款(" + Formatter.DecimalFormatter(Convert.ToDecimal(chongZhiInfo.totalrepay_count), 2) + "次)：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    printer.Append(DanJu.GetPrintLine("合计：" + DecimalFormatterFixLeftString(chongZhiInfo.totalrepaymoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    printer.Append(PrintBlank());
                }
            }
            catch (Exception)
            {
            }

            // Prints the per-name 实收 totals gathered from 营业明细 and the member section. If the
            // member section threw, only the entries added before the throw appear.
            if (Settings.GetSystemConfig("IsShowAllMoneyDetailForYYBB", "0") == "1")
            {
                printer.Append(DanJu.GetPrintLine("实收资金汇总统计", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                decimal totalMoney = 0;
                for (int i = 0; i < allPaymentTotalResult.Count; i++)
                {
                    Dictionary<string, object> item = allPaymentTotalResult[i];
                    totalMoney += Convert.ToDecimal(item["TotalMoney"]);
                    printer.Append(DanJu.GetPrintLine(item["CWKMName"]?.ToString() + "：" + DecimalFormatterFixLeftString(item["TotalMoney"]), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                }
                printer.Append(DanJu.GetPrintLine("合计：" + DecimalFormatterFixLeftString(totalMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                printer.Append(PrintBlank());
            }
            // The all-payment summary recomputes its totals from scratch and does not reuse
            // allPaymentTotalResult. It returns an empty string when its own setting is off.
            printer.Append(GetYingYeDataForAllPaymentTotalText(yingyeData));
            // The page cut is always the last thing appended.
            printer.Append(PrintCutPage());

            return printer.ToString();
        }



    }
}
