/*
 * Builds the text of the 58 mm 营业报表 slip from one YingYeData object, appending lines through the
 * inherited GetPrintLine, PrintBlank and PrintSeparatedLine helpers and ending with PrintCutPage.
 * Generate writes the sections in a fixed order: header, order counts, sales figures, statistic
 * types, jieSuanJson rows split into 实收 and 非实收, deposits, reductions, the 会员统计 section and two
 * optional summaries. Most sections take a Base64 field of YingYeData, decode it with
 * EncryptorManager.DecodeBase64 and deserialize it into dictionaries keyed by column name.
 * Generate and AddTongJiJieSuanList share one running per-CWKM list across sections.
 * GetYingYeDataForAllPaymentTotalText sorts CWKM names into 实收 and 非实收 using the BaseCaiWuKeMu
 * rows read by GetAllCWKM.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;


namespace Com.Dalvedex.Print
{
    //58mm // 小票
    public class YingYeReport58 : YingYeReport
    {
        /// <summary>
        /// The constructors only set the paper type. The parameterless one relies on the base
        /// class's default constructor for everything else.
        /// </summary>
        public YingYeReport58()
        {
            paperType = E_PAPER_TYPE.五十八毫米;
        }
        /// <summary>
        /// Hands the command to the base constructor, then sets the same 58 mm paper type as the
        /// parameterless overload.
        /// </summary>
        public YingYeReport58(IDbCommand cmd) : base(cmd)
        {
            paperType = E_PAPER_TYPE.五十八毫米;
        }
        /// <summary>
        /// 使序列化的数据右对齐
        /// </summary>
        /// <param name="totalMoneyBaseJieSuanManner"></param>
        /// <returns></returns>
        public string DecimalFormatterFixLeftString(object totalMoneyBaseJieSuanManner)
        {
            // Convert.ToDecimal accepts any boxed number or numeric string, and a null object
            // yields 0. The value is formatted with DecimalMoneyFormatter and passed to
            // FixLeftStringLength with width 10 at normal font size, so every amount this class
            // prints goes through the same fixed width.
            return FixLeftStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(totalMoneyBaseJieSuanManner)), 10, E_DANJU_FONT_SIZE.正常大小);
        }
        /// <summary>
        /// Merges an amount into a list of {CWKMName, TotalMoney} rows and changes the list in
        /// place; the return value is the same list, so callers may ignore it. Example: [A:100]
        /// plus (A, 50) gives [A:150]; then (B, -30) appends a row, giving [A:150, B:-30]. Every
        /// existing row needs a non-null CWKMName, or the comparison throws.
        /// </summary>
        public List<Dictionary<string, object>> AddTongJiJieSuanList(List<Dictionary<string, object>> jsList, string cwkmName, decimal money)
        {
            for (int i = 0; i < jsList.Count; i++)
            {
                Dictionary<string, object> item = jsList[i];
                if (item["CWKMName"].ToString() == cwkmName)
                {
                    // Only the first exact name match is updated, and the method returns at once.
                    // A name therefore never gets a second row through this method.
                    item["TotalMoney"] = Convert.ToDecimal(item["TotalMoney"]) + money;
                    return jsList;
                }
            }
            Dictionary<string, object> newItem = new Dictionary<string, object>();
            newItem["CWKMName"] = cwkmName;
            newItem["TotalMoney"] = money;
            jsList.Add(newItem);
            return jsList;
        }
        /// <summary>
        /// 判断财务科目是否是实收
        /// </summary>
        /// <param name="cwkmSource"></param>
        /// <param name="cwkmname"></param>
        /// <returns></returns>
        public bool JudgeCWKMIsShiShou(List<CwkmInfo> cwkmSource, string cwkmname)
        {
            // A null table leaves every name unclassified, so each counts as non-实收.
            if (cwkmSource == null)
            {
                return false;
            }
            // The first row whose CWKMName equals the name exactly decides, and an unknown name
            // also yields false. The result depends only on the name, so the same name always
            // lands in the same bucket.
            List<CwkmInfo> cwkmList = cwkmSource.Where(r => r.CWKMName == cwkmname).ToList();
            if (cwkmList.Count > 0)
            {
                return cwkmList[0].IfShiShou;
            }
            return false;
        }
        /// <summary>
        /// Reads every BaseCaiWuKeMu row with its type. The left join keeps rows that have no
        /// matching type, and IFNULL turns their missing type columns into empty strings.
        /// </summary>
        public List<CwkmInfo> GetAllCWKM()
        {
            string sql = "select c.UID,IFNULL(ct.UID,'') as TypeUID,IFNULL(ct.Name,'') as TypeName,c.CWKMName,c.IfShiShou from BaseCaiWuKeMu c left join BaseCaiWuKeMuType ct on c.CWKMTypeID=ct.UID";

            // The ExecuteQuery result is serialized to JSON and read back as CwkmInfo, which maps
            // columns to properties by name. The SQL aliases must therefore keep matching the
            // CwkmInfo property names.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<CwkmInfo>>(Newtonsoft.Json.JsonConvert.SerializeObject(ExecuteQuery(sql)));
        }
        /// <summary>
        /// 获取所有付款方式合计
        /// </summary>
        /// <returns></returns>
        public string GetYingYeDataForAllPaymentTotalText(YingYeData yingyeData)
        {
            // Builds the optional 所有付款方式合计 block and returns an empty string unless config
            // showAllPaymentTotal is "1". The catch below swallows any exception and returns
            // whatever lines were already appended, so a bad payload shortens this block without
            // failing Generate.
            StringBuilder strBuilder = new StringBuilder();
            try
            {
                // The table is read before the config check, so this query runs even when the
                // block is switched off.
                List<CwkmInfo> cwkmList = GetAllCWKM();
                if (Settings.GetSystemConfig("showAllPaymentTotal", "0").Equals("1"))
                {
                    // allCWKM holds each distinct name once, in first-seen order, and that order
                    // is the print order. shiShuCWKM and notShiShouCWKM record which bucket each
                    // name joined. Because JudgeCWKMIsShiShou depends only on the name, a name
                    // sits in exactly one of the two.
                    List<string> allCWKM = new List<string>();
                    ArrayList shiShuCWKM = new ArrayList();
                    ArrayList notShiShouCWKM = new ArrayList();

                    // Rows come from the Base64 JSON in showAllPaymentTotalJson. Each row needs a
                    // CWKMName here, and its amount is read later under the key totalMoney.
                    List<Dictionary<string, object>> jsList = JsonTool.Deserialize<List<Dictionary<string, object>>>(EncryptorManager.DecodeBase64(yingyeData.showAllPaymentTotalJson));
                    // First pass: collect and classify names only, with no amounts. The same step
                    // repeats below for cwkm, cwkmtuika, signreplayinfo, OpenTCardHis and
                    // RenewalTCardHis, so a name that appears only in chongZhiInfo still gets a
                    // line.
                    for (int i = 0; i < jsList.Count; i++)
                    {
                        Dictionary<string, object> item = jsList[i];
                        // The Contains checks keep a name from being added twice when several rows
                        // or sources share it.
                        if (JudgeCWKMIsShiShou(cwkmList, item["CWKMName"].ToString()))
                        {
                            if (!shiShuCWKM.Contains(item["CWKMName"].ToString()))
                            {
                                shiShuCWKM.Add(item["CWKMName"].ToString());
                                allCWKM.Add(item["CWKMName"].ToString());
                            }
                        }
                        else
                        {
                            if (!notShiShouCWKM.Contains(item["CWKMName"].ToString()))
                            {
                                notShiShouCWKM.Add(item["CWKMName"].ToString());
                                allCWKM.Add(item["CWKMName"].ToString());
                            }
                        }

                    }
                    // Without chongZhiInfo, only names from showAllPaymentTotalJson are listed and
                    // summed.
                    if (yingyeData.chongZhiInfo != null)
                    {
                        ChongZhiData chognZhiData = yingyeData.chongZhiInfo;
                        for (int i = 0; i < chognZhiData.cwkm.Count; i++)
                        {
                            caiwukemu item = chognZhiData.cwkm[i];
                            if (JudgeCWKMIsShiShou(cwkmList, item.cwkmname))
                            {
                                if (!shiShuCWKM.Contains(item.cwkmname))
                                {
                                    shiShuCWKM.Add(item.cwkmname);
                                    allCWKM.Add(item.cwkmname);
                                }
                            }
                            else
                            {
                                if (!notShiShouCWKM.Contains(item.cwkmname))
                                {
                                    notShiShouCWKM.Add(item.cwkmname);
                                    allCWKM.Add(item.cwkmname);
                                }
                            }

                        }

                        /// 退充值
                        if (chognZhiData.cardcancelmoney != null)
                        {
                            // Names from cwkmtuika are collected only when cardcancelmoney is set,
                            // and in that case the cwkmtuika list itself must be non-null.
                            for (int i = 0; i < chognZhiData.cwkmtuika.Count; i++)
                            {
                                caiwukemu item = chognZhiData.cwkmtuika[i];
                                if (JudgeCWKMIsShiShou(cwkmList, item.cwkmname))
                                {
                                    if (!shiShuCWKM.Contains(item.cwkmname))
                                    {
                                        shiShuCWKM.Add(item.cwkmname);
                                        allCWKM.Add(item.cwkmname);
                                    }
                                }
                                else
                                {
                                    if (!notShiShouCWKM.Contains(item.cwkmname))
                                    {
                                        notShiShouCWKM.Add(item.cwkmname);
                                        allCWKM.Add(item.cwkmname);
                                    }
                                }

                            }

                        }
                        // signreplayinfo is read without a null check, so it has to be present
                        // whenever chongZhiInfo is.
                        for (int i = 0; i < chognZhiData.signreplayinfo.Count; i++)
                        {
                            SignReplayInfo item = chognZhiData.signreplayinfo[i];
                            if (JudgeCWKMIsShiShou(cwkmList, item.RepayCWKM))
                            {
                                if (!shiShuCWKM.Contains(item.RepayCWKM))
                                {
                                    shiShuCWKM.Add(item.RepayCWKM);
                                    allCWKM.Add(item.RepayCWKM);
                                }
                            }
                            else
                            {
                                if (!notShiShouCWKM.Contains(item.RepayCWKM))
                                {
                                    notShiShouCWKM.Add(item.RepayCWKM);
                                    allCWKM.Add(item.RepayCWKM);
                                }
                            }
                        }

                        /// 开卡金额
                        for (int i = 0; chognZhiData.OpenTCardHis != null && i < chognZhiData.OpenTCardHis.Count; i++)
                        {
                            // The enclosing loop condition tests OpenTCardHis for null before each
                            // index check, so a missing list runs zero iterations.
                            TimerCardHis item = chognZhiData.OpenTCardHis[i];
                            if (JudgeCWKMIsShiShou(cwkmList, item.CWKMName))
                            {
                                if (!shiShuCWKM.Contains(item.CWKMName))
                                {
                                    shiShuCWKM.Add(item.CWKMName);
                                    allCWKM.Add(item.CWKMName);
                                }
                            }
                            else
                            {
                                if (!notShiShouCWKM.Contains(item.CWKMName))
                                {
                                    notShiShouCWKM.Add(item.CWKMName);
                                    allCWKM.Add(item.CWKMName);
                                }
                            }
                        }


                        // Same null-guarded collection for RenewalTCardHis.
                        for (int i = 0; chognZhiData.RenewalTCardHis != null && i < chognZhiData.RenewalTCardHis.Count; i++)
                        {
                            TimerCardHis item = chognZhiData.RenewalTCardHis[i];
                            if (JudgeCWKMIsShiShou(cwkmList, item.CWKMName))
                            {
                                if (!shiShuCWKM.Contains(item.CWKMName))
                                {
                                    shiShuCWKM.Add(item.CWKMName);
                                    allCWKM.Add(item.CWKMName);
                                }
                            }
                            else
                            {
                                if (!notShiShouCWKM.Contains(item.CWKMName))
                                {
                                    notShiShouCWKM.Add(item.CWKMName);
                                    allCWKM.Add(item.CWKMName);
                                }
                            }
                        }

                    }
                    // Output order: block heading, 实收 heading, one line per 实收 name, 实收 subtotal,
                    // then the 非实收 heading, its buffered lines and subtotal, and last the grand
                    // total.
                    strBuilder.Append(GetPrintLine("所有付款方式合计：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    strBuilder.Append(GetPrintLine("实收", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));

                    decimal shiShouTotalMoney = 0;
                    decimal notShiShouTotalMoney = 0;

                    // 非实收 lines are gathered in this string while the loop runs, because they must
                    // print after the 实收 subtotal even though both buckets are filled in one pass.
                    string notShiShouCWKMHtml = "";
                    // Second pass: for each name in allCWKM, sum every source into the bucket that
                    // name joined. Example: name A is 实收 and has showAllPaymentTotalJson rows
                    // totalling 200. A cwkm row adds chongzhimoney 100 plus kafei 10, and a
                    // cwkmtuika row subtracts 40 plus 0, so A prints 270 and adds 270 to the 实收
                    // subtotal.
                    for (int i = 0; i < allCWKM.Count; i++)
                    {
                        string cwkm = allCWKM[i];
                        decimal shiShouItemMoney = 0;
                        decimal notShiShouItemMoney = 0;
                        foreach (Dictionary<string, object> item in jsList)
                        {
                            // The amount key here is totalMoney, while names are read under
                            // CWKMName. A row lacking that key throws, and the catch then ends the
                            // block.
                            if (item["CWKMName"].ToString() == cwkm && shiShuCWKM.Contains(item["CWKMName"].ToString()))
                            {
                                shiShouItemMoney += Convert.ToDecimal(item["totalMoney"]);
                            }
                            else if (item["CWKMName"].ToString() == cwkm && notShiShouCWKM.Contains(item["CWKMName"].ToString()))
                            {
                                notShiShouItemMoney += Convert.ToDecimal(item["totalMoney"]);
                            }
                        }
                        if (yingyeData.chongZhiInfo != null)
                        {
                            ChongZhiData chognZhiData = yingyeData.chongZhiInfo;
                            foreach (caiwukemu item in chognZhiData.cwkm)
                            {
                                if (item.cwkmname == cwkm && shiShuCWKM.Contains(item.cwkmname))
                                {
                                    // Each cwkm row contributes chongzhimoney plus kafei.
                                    shiShouItemMoney += item.chongzhimoney + item.kafei;
                                }
                                else if (item.cwkmname == cwkm && notShiShouCWKM.Contains(item.cwkmname))
                                {
                                    notShiShouItemMoney += item.chongzhimoney + item.kafei;
                                }
                            }
                            // cwkmtuika rows subtract the same two fields. The ?? makes a null
                            // list contribute nothing, and this subtraction does not depend on
                            // cardcancelmoney.
                            foreach (caiwukemu item in chognZhiData.cwkmtuika ?? Enumerable.Empty<caiwukemu>())
                            {
                                if (item.cwkmname == cwkm && shiShuCWKM.Contains(item.cwkmname))
                                {
                                    shiShouItemMoney -= item.chongzhimoney + item.kafei;
                                }
                                else if (item.cwkmname == cwkm && notShiShouCWKM.Contains(item.cwkmname))
                                {
                                    notShiShouItemMoney -= item.chongzhimoney + item.kafei;
                                }
                            }
                            // signreplayinfo rows add RepayMoney, and this loop also has no null
                            // guard.
                            foreach (SignReplayInfo item in chognZhiData.signreplayinfo)
                            {
                                if (item.RepayCWKM == cwkm && shiShuCWKM.Contains(item.RepayCWKM))
                                {
                                    shiShouItemMoney += item.RepayMoney;
                                }
                                else if (item.RepayCWKM == cwkm && notShiShouCWKM.Contains(item.RepayCWKM))
                                {
                                    notShiShouItemMoney += item.RepayMoney;
                                }
                            }
                            // OpenTCardHis and RenewalTCardHis rows add HisMoney, and the ??
                            // treats a null list as empty.
                            foreach (TimerCardHis item in chognZhiData.OpenTCardHis ?? Enumerable.Empty<TimerCardHis>())
                            {
                                if (item.CWKMName == cwkm && shiShuCWKM.Contains(item.CWKMName))
                                {
                                    shiShouItemMoney += item.HisMoney;
                                }
                                else if (item.CWKMName == cwkm && notShiShouCWKM.Contains(item.CWKMName))
                                {
                                    notShiShouItemMoney += item.HisMoney;
                                }
                            }
                            foreach (TimerCardHis item in chognZhiData.RenewalTCardHis ?? Enumerable.Empty<TimerCardHis>())
                            {
                                if (item.CWKMName == cwkm && shiShuCWKM.Contains(item.CWKMName))
                                {
                                    shiShouItemMoney += item.HisMoney;
                                }
                                else if (item.CWKMName == cwkm && notShiShouCWKM.Contains(item.CWKMName))
                                {
                                    notShiShouItemMoney += item.HisMoney;
                                }
                            }
                        }
                            // A name whose sum is exactly zero prints no line but still adds its
                            // zero to the subtotal, so amounts that cancel out leave no trace on
                            // the slip.
                            if (shiShouItemMoney != 0)
                            {
                                strBuilder.Append(GetPrintLine(cwkm + ":" + DecimalFormatterFixLeftString(shiShouItemMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                            }
                            shiShouTotalMoney += shiShouItemMoney;

                            if (notShiShouItemMoney != 0)
                            {
                                // Appended to the buffer, not to strBuilder, so this line waits
                                // until after the 实收 subtotal.
                                notShiShouCWKMHtml += GetPrintLine(cwkm + ":" + DecimalFormatterFixLeftString(notShiShouItemMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小);
                            }
                            notShiShouTotalMoney += notShiShouItemMoney;

                    }
                    // The 实收 subtotal is printed at double height before the buffered 非实收 lines
                    // are flushed.
                    strBuilder.Append(GetPrintLine("小计:" + DecimalFormatterFixLeftString(shiShouTotalMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));

                    strBuilder.Append(GetPrintLine("非实收", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    strBuilder.Append(notShiShouCWKMHtml);

                    strBuilder.Append(GetPrintLine("小计:" + DecimalFormatterFixLeftString(notShiShouTotalMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    // The grand total is the sum of both subtotals, which covers every amount from
                    // every source summed above.
                    strBuilder.Append(GetPrintLine("合计：" + DecimalFormatterFixLeftString(shiShouTotalMoney + notShiShouTotalMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    strBuilder.Append(PrintBlank());

                }
            }
            catch (Exception)
            {

            }

            return strBuilder.ToString();
        }
        /// <summary>
        /// Returns the trimmed StoreName of the cached SysStoreInfo entity, or an empty string when
        /// no entity comes back. Callers treat the empty string as "no store name" and print
        /// nothing.
        /// </summary>
        public string GetStoreName()
        {
            string StoreName = "";
            SysStoreInfo info = EntityTool.GetEntityUseCache<SysStoreInfo>("", "", "");
            if (!Equals(null, info))
            {
                StoreName = info.StoreName.Trim();
            }
            return StoreName;
        }
        /// <summary>
        /// 生成打印单据
        /// </summary>
        /// <returns></returns>
        public override string Generate(DateTime beginQueryDate, DateTime endQueryDate, YingYeData yingyeData)
        {
            // Builds the whole slip in a fixed section order. Sections that parse their payload
            // inside a try are dropped silently on error; the statisticsTypeJson, jieSuanJson and
            // zheKouJson parses sit outside any try, so a failure there escapes Generate.
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append(GetPrintLine("营业报表", E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍大小) + PrintBlank());
            // The title is always printed first. Mode "1" adds the store name and the title again,
            // both double width; mode "2" adds only the store name at double size; any other value
            // adds nothing. An empty store name suppresses both extra blocks.
            string DanJuTitleMode = Settings.GetSystemConfig("DanJuTitleMode", "0");

            if (DanJuTitleMode == "1")
            {
                string StoreName = GetStoreName();
                if (StoreName != "")
                {
                    strBuilder.Append(GetPrintLine(StoreName, E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍宽));
                    strBuilder.Append(GetPrintLine("营业报表", E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍宽) + PrintBlank());
                }
            }
            else if (DanJuTitleMode == "2")
            {
                string StoreName = GetStoreName();
                if (StoreName != "")
                {
                    strBuilder.Append(GetPrintLine(StoreName, E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍大小) + PrintBlank());
                }
            }
            //查询数据相关信息
            strBuilder.Append(GetPrintLine("起始时间：" + beginQueryDate.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            strBuilder.Append(GetPrintLine("截止时间：" + endQueryDate.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            // A null cb is shown as 全部餐别.
            strBuilder.Append(GetPrintLine("打印餐别：" + ((yingyeData.cb != null) ? (yingyeData.cb) : "全部餐别"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            strBuilder.Append(GetPrintLine("打印时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            strBuilder.Append(PrintSeparatedLine());
            //1营业统计
            strBuilder.Append(GetPrintLine("共有账单" + yingyeData.orderCount + "张", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            // The table count and guest count share their lines with zhuoJunXiaoFei and
            // renJunXiaoFei, each formatted to 2 decimals.
            strBuilder.Append(GetPrintLine("桌数：" + FixStringLength(yingyeData.sumZhuoTaiNum + "", 7) + "桌均消费：" + Formatter.DecimalFormatter(Convert.ToDecimal(yingyeData.zhuoJunXiaoFei), 2), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            strBuilder.Append(GetPrintLine("人数：" + FixStringLength(yingyeData.sumPeopleNum + "", 7) + "人均消费：" + Formatter.DecimalFormatter(Convert.ToDecimal(yingyeData.renJunXiaoFei), 2), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            strBuilder.Append(PrintSeparatedLine());

            // Rows of statisticsTypeJson carry StatisticsName and DishTotalMoney and feed both
            // statisticsSale and the 统计类型 section.
            List<Dictionary<string, object>> DishTypeAndDishList = JsonTool.Deserialize<List<Dictionary<string, object>>>(EncryptorManager.DecodeBase64(yingyeData.statisticsTypeJson));
            decimal DiscountAmount = 0;
            // With IsZsAndPackageDifferenceShowAsYouHui on and a nonzero packageDiscountAmount,
            // DiscountAmount holds its negation. Example: packageDiscountAmount 12 gives
            // DiscountAmount -12, which lowers the 优惠 figure by 12. It also raises the 优惠及赠送 合计 by
            // 12, because that total subtracts DiscountAmount.
            if (Settings.GetSystemConfig("IsZsAndPackageDifferenceShowAsYouHui", "0") == "1" && yingyeData.packageDiscountAmount != 0)
            {
                DiscountAmount = -yingyeData.packageDiscountAmount;
            }
            // The rows of statisticsTypeZengSongJson join statisticsSale only when neither
            // IsZsAndPackageDifferenceShowAsYouHui nor IsFenTanFeiShiShou is "1".
            bool isIncludeTC = true;
            if (Settings.GetSystemConfig("IsZsAndPackageDifferenceShowAsYouHui", "0") == "1" || Settings.GetSystemConfig("IsFenTanFeiShiShou", "0") == "1")
            {
                isIncludeTC = false;
            }

            #region 统计类型
            // YYBBDishTypePrintContainZS = "1" skips both the statisticsTypeZengSongJson add-on
            // below and the separate 赠送 block further down.
            bool isContainZS = false;
            if (Settings.GetSystemConfig("YYBBDishTypePrintContainZS", "0") == "1")
            {
                isContainZS = true;
            }
            // statisticsSale starts as the sum of the main rows and is printed twice, as 销售毛额 and
            // later as 总营业额. Example: main rows 1000 and statisticsTypeZengSongJson rows 80 give
            // 1080 when both flags allow the add-on, otherwise 1000.
            decimal statisticsSale = 0;
            for (int i = 0; i < DishTypeAndDishList.Count; i++)
            {
                Dictionary<string, object> item = DishTypeAndDishList[i];
                statisticsSale += Convert.ToDecimal(item["DishTotalMoney"]);
            }
            // If statisticsTypeZengSongJson fails to parse, statisticsSale keeps whatever it held
            // before the failure and the slip continues.
            try
            {
                if (!isContainZS)
                {
                    if (isIncludeTC)
                    {
                        List<Dictionary<string, object>> DishTypeAndDishList2 = JsonTool.Deserialize<List<Dictionary<string, object>>>(EncryptorManager.DecodeBase64(yingyeData.statisticsTypeZengSongJson));
                        for (int i = 0; i < DishTypeAndDishList2.Count; i++)
                        {
                            Dictionary<string, object> item = DishTypeAndDishList2[i];
                            statisticsSale += Convert.ToDecimal(item["DishTotalMoney"]);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }

            strBuilder.Append(GetPrintLine("销售毛额：" + Formatter.DecimalMoneyFormatter(Convert.ToDecimal(statisticsSale)), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            strBuilder.Append(GetPrintLine("赠送：" + Formatter.DecimalMoneyFormatter(Convert.ToDecimal(yingyeData.orderZengSongMoney)), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            // 优惠 adds totalYouMian, totalMoLing, totalZheKou and DiscountAmount as stored.
            // orderZengSongMoney has its own 赠送 line above.
            strBuilder.Append(GetPrintLine("优惠：" + Formatter.DecimalMoneyFormatter(Convert.ToDecimal(yingyeData.totalYouMian + yingyeData.totalMoLing + yingyeData.totalZheKou + DiscountAmount)), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            strBuilder.Append(GetPrintLine("营收：" + Formatter.DecimalMoneyFormatter(Convert.ToDecimal(yingyeData.totalYingYe)), E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            strBuilder.Append(PrintSeparatedLine());
            // orderTuiCaiMoney and fanJieSuanNum share one line.
            strBuilder.Append(GetPrintLine("退菜：" + FixStringLength(Formatter.DecimalMoneyFormatter(Convert.ToDecimal(yingyeData.orderTuiCaiMoney)) + "", 7) + "反结算：" + yingyeData.fanJieSuanNum + "笔", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            strBuilder.Append(PrintSeparatedLine());

            #region 统计类型

            strBuilder.Append(GetPrintLine("统计类型", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            // statisticsSale2 re-sums the main rows for this section's 合计. It equals
            // statisticsSale only when the statisticsTypeZengSongJson rows were not added.
            decimal statisticsSale2 = 0;
            foreach (Dictionary<string, object> item in DishTypeAndDishList)
            {
                statisticsSale2 += Convert.ToDecimal(item["DishTotalMoney"]);
                strBuilder.Append(GetPrintLine(item["StatisticsName"]?.ToString() + ":" + DecimalFormatterFixLeftString(item["DishTotalMoney"]), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));

            }
            strBuilder.Append(GetPrintLine("合计:" + DecimalFormatterFixLeftString(statisticsSale2), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));


            #endregion
            #region 赠送统计

            // This block prints whenever isContainZS is false, even when isIncludeTC kept its rows
            // out of statisticsSale. In that case 总营业额 shows the main-row sum, which excludes this
            // block's 合计.
            try
            {
                if (!isContainZS)
                {
                    List<Dictionary<string, object>> DishTypeAndDishList2 = JsonTool.Deserialize<List<Dictionary<string, object>>>(EncryptorManager.DecodeBase64(yingyeData.statisticsTypeZengSongJson));
                    decimal statisticsSale1 = 0;
                    strBuilder.Append(GetPrintLine("赠送", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    foreach (Dictionary<string, object> item in DishTypeAndDishList2)
                    {
                        statisticsSale1 += Convert.ToDecimal(item["DishTotalMoney"]);
                        strBuilder.Append(GetPrintLine(item["StatisticsName"]?.ToString() + ":" + DecimalFormatterFixLeftString(item["DishTotalMoney"]), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    }
                    strBuilder.Append(GetPrintLine("合计:" + DecimalFormatterFixLeftString(statisticsSale1), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    strBuilder.Append(GetPrintLine("总营业额:" + DecimalFormatterFixLeftString(statisticsSale), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                }
            }
            catch (Exception)
            {


            }
            #endregion
            strBuilder.Append(PrintSeparatedLine());

            #endregion
            //1.4.4营业明细
            List<Dictionary<string, object>> jiesuanJson = JsonTool.Deserialize<List<Dictionary<string, object>>>(EncryptorManager.DecodeBase64(yingyeData.jieSuanJson));
            strBuilder.Append(GetPrintLine("营业明细", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            decimal totalMoneyJieSuanManner = 0;
            List<Dictionary<string, object>> shiShouJiesuanJson = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> notShiShouJiesuanJson = new List<Dictionary<string, object>>();
            // One pass adds every jieSuanJson row to the grand total and splits the rows by
            // CommonTool.ConvertToBool on IfShiShou. Each row needs CWKMName, JSCount, totalMoney
            // and IfShiShou.
            for (int i = 0; i < jiesuanJson.Count; i++)
            {
                Dictionary<string, object> item = jiesuanJson[i];
                totalMoneyJieSuanManner += Convert.ToDecimal(item["totalMoney"]);
                if (CommonTool.ConvertToBool(item["IfShiShou"]))
                {
                    shiShouJiesuanJson.Add(item);
                }
                else
                {
                    notShiShouJiesuanJson.Add(item);
                }
            }
            decimal totalShiShouMoneyJieSuanManner = 0;
            int totalShiShouCount = 0;
            // tongJiJiesuanJson gathers per-CWKM 实收 money from this section and the 会员统计 section.
            // It is printed only when IsShowAllMoneyDetailForYYBB is "1".
            List<Dictionary<string, object>> tongJiJiesuanJson = new List<Dictionary<string, object>>();

            strBuilder.Append(GetPrintLine("实收", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            for (int i = 0; i < shiShouJiesuanJson.Count; i++)
            {
                Dictionary<string, object> item = shiShouJiesuanJson[i];
                totalShiShouMoneyJieSuanManner += Convert.ToDecimal(item["totalMoney"]);
                totalShiShouCount += Convert.ToInt32(item["JSCount"]);
                // Only 实收 rows seed tongJiJiesuanJson; 非实收 rows never enter it.
                AddTongJiJieSuanList(tongJiJiesuanJson, item["CWKMName"].ToString(), Convert.ToDecimal(item["totalMoney"]));

                strBuilder.Append(GetPrintLine(item["CWKMName"].ToString() + "(" + Convert.ToInt32(item["JSCount"]).ToString() + "笔):" + DecimalFormatterFixLeftString(item["totalMoney"]), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            // The subtotal line shows the summed JSCount together with the summed totalMoney.
            strBuilder.Append(GetPrintLine("小计(" + totalShiShouCount + "笔):" + DecimalFormatterFixLeftString(totalShiShouMoneyJieSuanManner), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
            decimal totalNotShiShouMoneyJieSuanManner = 0;
            int totalNotShiShouCount = 0;

            strBuilder.Append(GetPrintLine("非实收", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            for (int i = 0; i < notShiShouJiesuanJson.Count; i++)
            {
                Dictionary<string, object> item = notShiShouJiesuanJson[i];
                totalNotShiShouMoneyJieSuanManner += Convert.ToDecimal(item["totalMoney"]);
                totalNotShiShouCount += Convert.ToInt32(item["JSCount"]);
                strBuilder.Append(GetPrintLine(item["CWKMName"]?.ToString() + "(" + item["JSCount"]?.ToString() + "笔):" + DecimalFormatterFixLeftString(item["totalMoney"]), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            strBuilder.Append(GetPrintLine("小计(" + totalNotShiShouCount + "笔):" + DecimalFormatterFixLeftString(totalNotShiShouMoneyJieSuanManner), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
            // The count and money on this line are the sums of both subtotals. The money equals
            // totalMoneyJieSuanManner because every row went into exactly one list.
            strBuilder.Append(GetPrintLine("合计(" + (totalShiShouCount + totalNotShiShouCount) + "笔):" + DecimalFormatterFixLeftString(totalMoneyJieSuanManner), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));

            strBuilder.Append(PrintSeparatedLine());

            try
            {
                // In DepositJson, rows named 现金 are pooled and printed once under the header. Rows
                // with any other name are appended as they are read, so they come before the 押金净收入
                // header and print even when the net total is zero. An error drops the rest of
                // this section.
                List<Dictionary<string, object>> DepositJson = JsonTool.Deserialize<List<Dictionary<string, object>>>(EncryptorManager.DecodeBase64(yingyeData.DepositJson));
                decimal DepositTotalAmount = 0;
                decimal DepositTotalCashAmount = 0;
                for (int i = 0; i < DepositJson.Count; i++)
                {
                    if (DepositJson[i]["CWKMName"].ToString() == "现金")
                    {
                        DepositTotalCashAmount += Convert.ToDecimal(DepositJson[i]["TotalMoney"]);
                    }
                    else
                    {
                        strBuilder.Append(GetPrintLine(DepositJson[i]["CWKMName"].ToString() + ":" + DecimalFormatterFixLeftString(DepositJson[i]["TotalMoney"]), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    }
                    DepositTotalAmount += Convert.ToDecimal(DepositJson[i]["TotalMoney"]);
                }
                // The header, the pooled 现金 line and the 合计 appear only when the net sum of all
                // rows is nonzero.
                if (DepositTotalAmount != 0)
                {
                    strBuilder.Append(GetPrintLine("押金净收入：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    if (DepositTotalCashAmount != 0) strBuilder.Append(GetPrintLine("现金:" + DecimalFormatterFixLeftString(DepositTotalCashAmount), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    strBuilder.Append(GetPrintLine("合计:" + DecimalFormatterFixLeftString(DepositTotalAmount), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                }
            }
            catch (Exception)
            {

            }


            strBuilder.Append(GetPrintLine("优惠及赠送", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));

            // A nonzero totalZheKou prints negated, with ZKMoney as a bracketed sub-line when it
            // is positive. With totalZheKou at zero, a positive ZKMoney still gets its own line.
            if (yingyeData.totalZheKou != 0)
            {
                strBuilder.Append(GetPrintLine("折扣:" + DecimalFormatterFixLeftString(-yingyeData.totalZheKou), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                if (yingyeData.ZKMoney > 0)
                {
                    strBuilder.Append(GetPrintLine("(其中单品折扣:" + DecimalFormatterFixLeftString(-yingyeData.ZKMoney) + ")", E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                }
            }
            else if (yingyeData.ZKMoney > 0)
            {

                strBuilder.Append(GetPrintLine("单品折扣:" + DecimalFormatterFixLeftString(-yingyeData.ZKMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));

            }
            if (yingyeData.orderZengSongMoney != 0)
            {
                strBuilder.Append(GetPrintLine("赠送:" + DecimalFormatterFixLeftString(-yingyeData.orderZengSongMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            if (yingyeData.totalYouMian != 0)
            {
                strBuilder.Append(GetPrintLine("优免:" + DecimalFormatterFixLeftString(-yingyeData.totalYouMian), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            // The sign of totalMoLing picks the label: positive prints 抹零, negative prints 四舍五入,
            // and zero prints nothing. Both labels show the negated value, so -0.30 appears as
            // 0.30.
            if (yingyeData.totalMoLing > 0)
            {
                strBuilder.Append(GetPrintLine("抹零:" + DecimalFormatterFixLeftString(-yingyeData.totalMoLing), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            else if (yingyeData.totalMoLing < 0)
            {
                strBuilder.Append(GetPrintLine("四舍五入:" + DecimalFormatterFixLeftString(-yingyeData.totalMoLing), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            // This line shows packageDiscountAmount as stored, not DiscountAmount.
            if (DiscountAmount != 0)
            {
                strBuilder.Append(GetPrintLine("套餐优惠:" + DecimalFormatterFixLeftString(yingyeData.packageDiscountAmount), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
            }
            // Negated sum of the reductions above. Example: orderZengSongMoney 20, totalZheKou 50,
            // totalYouMian 10, totalMoLing 2 and DiscountAmount 0 give -82.
            strBuilder.Append(GetPrintLine("合计:" + DecimalFormatterFixLeftString(-yingyeData.orderZengSongMoney - yingyeData.totalZheKou - yingyeData.totalYouMian - yingyeData.totalMoLing - DiscountAmount), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));


            // zheKouJson rows carry ZKName and totalMoney, and an empty list skips the whole 折扣明细
            // block.
            List<Dictionary<string, object>> zheKouSource = JsonTool.Deserialize<List<Dictionary<string, object>>>(EncryptorManager.DecodeBase64(yingyeData.zheKouJson));
            if (zheKouSource.Count > 0)
            {
                strBuilder.Append(PrintSeparatedLine());
                strBuilder.Append(GetPrintLine("折扣明细", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                decimal zkItemMoney = 0;
                for (int i = 0; i < zheKouSource.Count; i++)
                {
                    Dictionary<string, object> item = zheKouSource[i];
                    zkItemMoney += Convert.ToDecimal(item["totalMoney"]);
                    strBuilder.Append(GetPrintLine(item["ZKName"].ToString() + ":" + DecimalFormatterFixLeftString(-Convert.ToDecimal(item["totalMoney"])), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                }
                // With a positive ZKMoney, 其它折扣 fills the gap between the named rows and all
                // reductions. Example: 20 + 50 + 10 + 0 with named rows totalling 30 gives -(80 -
                // 30) = -50 and a 合计 of -80. Without a positive ZKMoney, the 合计 is just the
                // negated sum of the named rows.
                if (yingyeData.ZKMoney > 0)
                {
                    decimal zkMoneyLast = -(yingyeData.orderZengSongMoney + yingyeData.totalZheKou + yingyeData.totalYouMian + yingyeData.totalMoLing - zkItemMoney);
                    strBuilder.Append(GetPrintLine("其它折扣:" + DecimalFormatterFixLeftString(zkMoneyLast), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    strBuilder.Append(GetPrintLine("合计:" + DecimalFormatterFixLeftString(-yingyeData.orderZengSongMoney - yingyeData.totalZheKou - yingyeData.totalYouMian - yingyeData.totalMoLing), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                }
                else
                {
                    strBuilder.Append(GetPrintLine("合计:" + DecimalFormatterFixLeftString(-zkItemMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                }
            }
            strBuilder.Append(PrintBlank());

            // The 会员统计 section runs only when chongZhiInfo is present. An exception anywhere
            // inside stops the section and leaves tongJiJiesuanJson with only what it had gained
            // so far, which the later summary then prints.
            try
            {
                if (yingyeData.chongZhiInfo != null)
                {
                    ChongZhiData chongZhiData = yingyeData.chongZhiInfo;

                    ///<summary>会员统计</summary>
                    strBuilder.Append(GetPrintLine("会员统计", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    strBuilder.Append(GetPrintLine("充值(" + chongZhiData.totalchongzhimoney_count + "笔)：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    decimal cardInTotal = 0;
                    // Every cwkm row is printed as chongzhimoney plus kafei.
                    for (int i = 0; i < chongZhiData.cwkm.Count; i++)
                    {
                        caiwukemu item = chongZhiData.cwkm[i];
                        // A null IfShiShou counts as true, so only rows explicitly marked false
                        // stay out of tongJiJiesuanJson.
                        if (item.IfShiShou == null || item.IfShiShou == true)
                        {
                            AddTongJiJieSuanList(tongJiJiesuanJson, item.cwkmname, item.chongzhimoney + item.kafei);
                        }
                        strBuilder.Append(GetPrintLine(item.cwkmname + "：" + DecimalFormatterFixLeftString(item.chongzhimoney + item.kafei), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    }
                    // The 小计 takes totalzengsongmoney out of totalchongzhimoney, and the 合计 below
                    // shows totalchongzhimoney in full. Example: 500 and 50 print 小计 450, 赠送 50,
                    // then 合计 500.
                    strBuilder.Append(GetPrintLine("小计：" + DecimalFormatterFixLeftString(chongZhiData.totalchongzhimoney - chongZhiData.totalzengsongmoney + cardInTotal), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    if (chongZhiData.totalzengsongmoney != 0)
                        strBuilder.Append(GetPrintLine("赠送：" + DecimalFormatterFixLeftString(chongZhiData.totalzengsongmoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    strBuilder.Append(GetPrintLine("合计：" + DecimalFormatterFixLeftString(chongZhiData.totalchongzhimoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));

                    // OpenTCardHis and RenewalTCardHis sections print only when their lists exist.
                    // Each row's HisMoney goes into the section 合计 and also into
                    // tongJiJiesuanJson, unless IfShiShou is false.
                    if (chongZhiData.OpenTCardHis != null)
                    {
                        strBuilder.Append(GetPrintLine("开卡金额：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        decimal OpenTCardTotal = 0;
                        for (int i = 0; i < chongZhiData.OpenTCardHis.Count; i++)
                        {
                            TimerCardHis item = chongZhiData.OpenTCardHis[i];
                            OpenTCardTotal += item.HisMoney;
                            if (item.IfShiShou == null || item.IfShiShou == true)
                            {
                                AddTongJiJieSuanList(tongJiJiesuanJson, item.CWKMName, item.HisMoney);
                            }
                            strBuilder.Append(GetPrintLine(item.CWKMName + "：" + DecimalFormatterFixLeftString(item.HisMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                        }
                        strBuilder.Append(GetPrintLine("合计：" + DecimalFormatterFixLeftString(OpenTCardTotal), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    }
                    if (chongZhiData.RenewalTCardHis != null)
                    {
                        strBuilder.Append(GetPrintLine("续卡金额：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        decimal ReneWalTotal = 0;
                        for (int i = 0; i < chongZhiData.RenewalTCardHis.Count; i++)
                        {
                            TimerCardHis item = chongZhiData.RenewalTCardHis[i];
                            ReneWalTotal += item.HisMoney;
                            if (item.IfShiShou == null || item.IfShiShou == true)
                            {
                                AddTongJiJieSuanList(tongJiJiesuanJson, item.CWKMName, item.HisMoney);
                            }
                            strBuilder.Append(GetPrintLine(item.CWKMName + "：" + DecimalFormatterFixLeftString(item.HisMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                        }
                        strBuilder.Append(GetPrintLine("合计：" + DecimalFormatterFixLeftString(ReneWalTotal), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    }
                    // cwkm_fuchongzhi rows print without touching tongJiJiesuanJson. The count
                    // appears in the heading only when fuchongzhicount is set.
                    if (chongZhiData.fuchongzhimoney != null)
                    {
                        if (chongZhiData.fuchongzhicount != null)
                        {
                            strBuilder.Append(GetPrintLine("负充值(" + chongZhiData.fuchongzhicount + "次)：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        }
                        else
                        {
                            strBuilder.Append(GetPrintLine("负充值：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        }

                        for (int i = 0; i < chongZhiData.cwkm_fuchongzhi.Count; i++)
                        {
                            caiwukemu item = chongZhiData.cwkm_fuchongzhi[i];
                            // Rows named 负赠送 show zengsongmoney; all other rows show
                            // chongzhimoney.
                            if (item.cwkmname == "负赠送")
                            {
                                strBuilder.Append(GetPrintLine(item.cwkmname + "：" + DecimalFormatterFixLeftString(item.zengsongmoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                            }
                            else
                            {
                                strBuilder.Append(GetPrintLine(item.cwkmname + "：" + DecimalFormatterFixLeftString(item.chongzhimoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                            }
                        }
                        strBuilder.Append(GetPrintLine("合计：" + DecimalFormatterFixLeftString(chongZhiData.fuchongzhimoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));

                    }



                    // In huiYuanJieSuansJson, a row with IsValid true and a non-blank Memo3 counts
                    // toward 消费. A row with IsValid false counts toward 返值 by its ShiShouMoney. A
                    // valid row with a blank Memo3 is counted nowhere.
                    List<Dictionary<string, object>> huiYuanJieSuanData = JsonTool.Deserialize<List<Dictionary<string, object>>>(EncryptorManager.DecodeBase64(yingyeData.huiYuanJieSuansJson));
                    decimal consumeMoney = 0;
                    int consumeCount = 0;
                    decimal fanZhiConsumeMoney = 0;
                    int fanZhiConsumeCount = 0;

                    decimal czXiaoFei = 0;
                    decimal zsXiaoFei = 0;
                    for (int i = 0; i < huiYuanJieSuanData.Count; i++)
                    {
                        Dictionary<string, object> item = huiYuanJieSuanData[i];
                        if (Convert.ToBoolean(item["IsValid"]))
                        {
                            if (item["Memo3"].ToString().Trim() != "")
                            {
                                consumeMoney += Convert.ToDecimal(item["ShiShouMoney"]);
                                consumeCount += 1;
                                // Memo3 is itself Base64 JSON. Its payMoney and zsHisMoney split
                                // the row: payMoney 100 and zsHisMoney 30 add 70 to 充值消费 and 30 to
                                // 赠送消费.
                                Dictionary<string, object> usrInfo = JsonTool.Deserialize<Dictionary<string, object>>(EncryptorManager.DecodeBase64(item["Memo3"].ToString()));
                                if (usrInfo != null)
                                {
                                    czXiaoFei += Convert.ToDecimal(usrInfo["payMoney"]) - Convert.ToDecimal(usrInfo["zsHisMoney"]);
                                    zsXiaoFei += Convert.ToDecimal(usrInfo["zsHisMoney"]);
                                }
                            }
                        }
                        else
                        {
                            // 返值 uses the row's own ShiShouMoney and does not read Memo3.
                            fanZhiConsumeMoney += Convert.ToDecimal(item["ShiShouMoney"]);
                            fanZhiConsumeCount += 1;
                        }
                    }
                    strBuilder.Append(GetPrintLine("消费(" + Formatter.DecimalFormatter(Convert.ToDecimal(consumeCount), 2) + "次)：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    strBuilder.Append(GetPrintLine("充值消费：" + DecimalFormatterFixLeftString(czXiaoFei), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    strBuilder.Append(GetPrintLine("赠送消费：" + DecimalFormatterFixLeftString(zsXiaoFei), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                    strBuilder.Append(GetPrintLine("合计：" + DecimalFormatterFixLeftString(czXiaoFei + zsXiaoFei), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    strBuilder.Append(GetPrintLine("返值(" + Formatter.DecimalFormatter(Convert.ToDecimal(fanZhiConsumeCount), 2) + "次)：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    strBuilder.Append(GetPrintLine("合计：" + DecimalFormatterFixLeftString(fanZhiConsumeMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));

                    // The 退卡金额 block prints only when cardcancelmoney is set, and its heading
                    // shows the count only when cardcancelcount is set.
                    if (chongZhiData.cardcancelmoney != null)
                    {
                        if (chongZhiData.cardcancelcount != null)
                        {
                            strBuilder.Append(GetPrintLine("退卡金额(" + chongZhiData.cardcancelcount + "次)：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        }
                        else
                        {
                            strBuilder.Append(GetPrintLine("退卡金额：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                        }
                        if (chongZhiData.cwkmtuika != null)
                        {
                            for (int i = 0; i < chongZhiData.cwkmtuika.Count; i++)
                            {
                                caiwukemu item = chongZhiData.cwkmtuika[i];
                                if (item.IfShiShou == null || item.IfShiShou == true)
                                {
                                    // Unless IfShiShou is false, the row reduces tongJiJiesuanJson
                                    // through a negative amount. Example: chongzhimoney 80 plus
                                    // kafei 20 subtracts 100 from that CWKM name.
                                    tongJiJiesuanJson = AddTongJiJieSuanList(tongJiJiesuanJson, item.cwkmname, -1 * (item.chongzhimoney + item.kafei));
                                }
                                strBuilder.Append(GetPrintLine(item.cwkmname + "：" + DecimalFormatterFixLeftString(-(item.chongzhimoney + item.kafei)), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                            }
                        }
                        strBuilder.Append(GetPrintLine("合计：" + DecimalFormatterFixLeftString(-chongZhiData.cardcancelmoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));

                    }
                    strBuilder.Append(PrintBlank());
                    // This section shows only totalrepay_count and totalrepaymoney; signreplayinfo
                    // money is not added to tongJiJiesuanJson.
                    strBuilder.Append(GetPrintLine("签单还款(" + Formatter.DecimalFormatter(Convert.ToDecimal(chongZhiData.totalrepay_count), 2) + "次)：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                    strBuilder.Append(GetPrintLine("合计：" + DecimalFormatterFixLeftString(chongZhiData.totalrepaymoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                    strBuilder.Append(PrintBlank());
                }
            }
            catch (Exception)
            {

            }

            // Prints tongJiJiesuanJson in first-seen name order. When the 会员统计 section completed,
            // its total is the 实收 jieSuanJson money plus cwkm, OpenTCardHis and RenewalTCardHis
            // amounts, minus cwkmtuika amounts, counting only rows not flagged false.
            if (Settings.GetSystemConfig("IsShowAllMoneyDetailForYYBB", "0") == "1")
            {
                strBuilder.Append(GetPrintLine("实收资金汇总统计", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
                decimal sunMoney = 0;
                for (int i = 0; i < tongJiJiesuanJson.Count; i++)
                {
                    Dictionary<string, object> item = tongJiJiesuanJson[i];
                    sunMoney += Convert.ToDecimal(item["TotalMoney"]);
                    strBuilder.Append(GetPrintLine(item["CWKMName"]?.ToString() + "：" + DecimalFormatterFixLeftString(item["TotalMoney"]), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.正常大小));
                }
                strBuilder.Append(GetPrintLine("合计：" + DecimalFormatterFixLeftString(sunMoney), E_DANJU_ALIGN.居右, E_DANJU_FONT_SIZE.两倍高));
                strBuilder.Append(PrintBlank());
            }


            // This block is appended last, just before the cut, and is empty unless
            // showAllPaymentTotal is "1".
            strBuilder.Append(GetYingYeDataForAllPaymentTotalText(yingyeData));


            // 单据结尾，
            strBuilder.Append(PrintCutPage());
            return strBuilder.ToString();
        }


        /// <summary>
        /// Row shape for GetAllCWKM. Each property is filled only if its name matches a column
        /// alias in that SQL during the JSON round trip.
        /// </summary>
        public class CwkmInfo
        {
            public string UID { get; set; }
            public string TypeUID { get; set; }
            public string TypeName { get; set; }
            public string CWKMName { get; set; }
            /// <summary>
            /// Read by JudgeCWKMIsShiShou, which decides the bucket a name joins in
            /// GetYingYeDataForAllPaymentTotalText.
            /// </summary>
            public bool IfShiShou { get; set; }

        }
    }
}
