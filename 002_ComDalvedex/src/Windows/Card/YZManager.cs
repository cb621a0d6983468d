/*
 * Runs membership-card operations (search, balance query, sale and void) through YZFunction calls
 * and returns each outcome as JSON. Every public operation first logs in with the current user's
 * secondary account and fills StringBuilder buffers for the native call. It then maps the return
 * code to a ReturnResult: 0 means success, 1 a network timeout, and any other value a failure.
 * Money crosses the boundary as strings in hundredths, multiplied by 100 going in and divided by
 * 100 coming back. Ticket lists use fixed 61-byte GB18030 records, built by getTicketStr and read
 * back by parseTicketList. A successful sale or void starts a background ThreadProc that reports
 * the amounts to the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Windows;
using System.IO.Ports;
using System.Threading;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Windows.Card
{
    /// <summary>
    /// All members are static and the class holds no state; each call reads the current user again
    /// through Login.
    /// </summary>
    public class YZManager
    {
        /// <summary>
        /// 登录
        /// </summary>
        /// <returns></returns>
        public static bool Login()
        {
            // True only when a user is signed in, that user's OtherAccountType is "1", and the
            // native login returns 0. Every operation below calls this before its native call.
            var user = UserManager.CurrentUser;
            return user == null ? false : user.OtherAccountType == "1" && YZFunction.Login(user.OtherUserName, user.OtherPassWord, "") == 0;
        }

        public static string getMemberCardInfo(string searchKey)
        {
            var r = searchCard(searchKey);
            // A failed search is returned unchanged, with its error text.
            if (!r.result)
            {
                return serializeData(r);
            }
            else
            {
                // Card numbers may be separated by an ASCII or a full-width comma. Exactly one
                // match goes straight to queryCard, e.g. "1001" returns that card's details.
                // "1001,1002" returns the search result with the list, so the caller can choose a
                // card.
                var arrayCards = r.value["pszCardNoList"].ToString().Split(new char[] { ',', '，' });
                if (arrayCards.Length == 1)
                {
                    return queryCard(arrayCards[0]);
                }
                else
                {
                    return serializeData(r);
                }
            }
        }

        /// <summary>
        /// 搜索卡
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static ReturnResult searchCard(string key)
        {
            var result = new ReturnResult();
            try
            {
                if (!Login())
                {
                    result.result = false;
                    result.errorInfo = "登录失败";
                    return result;
                }
                // Output buffer for the list of matching cards, with room reserved for 250
                // characters.
                StringBuilder pszCardNoList = new StringBuilder(250);
                StringBuilder pszTrack2 = null;
                StringBuilder pszCardNo = new StringBuilder();
                // The search key reaches the native call inside the pszErrMsg buffer.
                StringBuilder pszErrMsg = new StringBuilder(key);
                int r = YZFunction.GetTrack2NoUI(pszCardNoList, pszTrack2, pszCardNo, pszErrMsg);
                // The raw return code is logged before it is interpreted.
                Log.WriteLog(r + "");
                switch (r)
                {
                    case 0:
                        result.result = true;
                        result.value = new Dictionary<string, object> { { "pszCardNoList", pszCardNoList.ToString() } };
                        break;
                    case 1:
                        result.result = false;
                        result.errorInfo = "网络超时";
                        break;
                    // Code 2 and any unlisted code share this branch; the message is read from the
                    // pszCardNo buffer.
                    case 2:
                    default:
                        result.result = false;
                        result.errorInfo = pszCardNo.ToString();
                        break;
                }
            }
            catch (Exception e)
            {
                result.result = false;
                result.errorInfo = e.Message;
            }
            return result;
        }

        /// <summary>
        /// 查询卡
        /// </summary>
        /// <param name="cardNo"></param>
        /// <returns></returns>
        public static string queryCard(string cardNo)
        {
            // Unlike searchCard, this returns the JSON string directly, including for a login
            // failure or an exception.
            var result = new ReturnResult();
            try
            {
                var result_dict = new Dictionary<string, object>();
                if (!Login())
                {
                    result.result = false;
                    result.errorInfo = "登录失败";
                    return serializeData(result);
                }

                StringBuilder pszCardBalance = new StringBuilder();
                StringBuilder pszErrMsg = new StringBuilder();
                StringBuilder pszPan = new StringBuilder();
                StringBuilder pszStoreBalance = new StringBuilder();
                StringBuilder pszCreditBalance = new StringBuilder();
                StringBuilder pszPointBalance = new StringBuilder();
                // The ticket list gets a larger buffer, 1024 characters, than the other outputs.
                StringBuilder pszTicketList = new StringBuilder(1024);
                StringBuilder pszCardType = new StringBuilder();
                StringBuilder pszMobile = new StringBuilder();
                StringBuilder pszName = new StringBuilder();
                StringBuilder pszGender = new StringBuilder();
                StringBuilder pszBirthday = new StringBuilder();
                StringBuilder pszCardNo = new StringBuilder(cardNo);
                // The card number goes in through pszCardNo; all other buffers are read back after
                // the call.
                int r = YZFunction.QueryBalanceEx(pszCardBalance, pszErrMsg, pszPan, pszStoreBalance, pszPointBalance, pszCreditBalance, pszTicketList, pszCardType, pszMobile, pszName, pszGender, pszBirthday, pszCardNo);
                switch (r)
                {
                    case 0:
                        result.result = true;
                        result_dict.Add("pszPan", pszPan.ToString());
                        // Balances come back as text in hundredths, and getFormatMoney converts
                        // them, e.g. "000150" becomes 1.50 before formatting.
                        result_dict.Add("pszStoreBalance", getFormatMoney(pszStoreBalance.ToString().Trim()));
                        result_dict.Add("pszPointBalance", getFormatMoney(pszPointBalance.ToString().Trim()));
                        result_dict.Add("pszCardType", pszCardType.ToString());
                        result_dict.Add("pszMobile", pszMobile.ToString());
                        result_dict.Add("pszName", pszName.ToString());
                        result_dict.Add("pszGender", pszGender.ToString());
                        result_dict.Add("pszBirthday", pszBirthday.ToString());
                        result_dict.Add("pszTicketList", pszTicketList.ToString());
                        result.value = result_dict;
                        break;
                    // A timeout reports a fixed message; the native message is used only for the
                    // remaining codes.
                    case 1:
                        result.result = false;
                        result.errorInfo = "网络超时";
                        result.value = result_dict;
                        break;
                    case 2:
                    default:
                        result.result = false;
                        result.errorInfo = pszErrMsg.ToString();
                        result.value = result_dict;
                        break;
                }
            }
            catch (Exception e)
            {
                result.result = false;
                result.errorInfo = e.Message;
            }
            return serializeData(result);
        }

        /// <summary>
        /// 消费
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="orderCode"></param>
        /// <param name="cardNo"></param>
        /// <param name="storeMoney"></param>
        /// <param name="cashMoney"></param>
        /// <param name="pointMoney"></param>
        /// <param name="ticketList"></param>
        /// <param name="dishList"></param>
        /// <param name="cardPwd"></param>
        /// <returns></returns>
        public static string consume(string orderID, string orderCode, string cardNo, decimal storeMoney, decimal cashMoney, decimal pointMoney, string ticketList, string dishList, string cardPwd)
        {
            var result = new ReturnResult();
            try
            {
                var result_dict = new Dictionary<string, object>();
                if (!Login())
                {
                    result.result = false;
                    result.errorInfo = "登录失败";
                    return serializeData(result);
                }

                // getTicketStr returns an empty string when no tickets are given or on a parse
                // error. The length is counted in GB18030 bytes, the same encoding used to pad the
                // fields, because each record must be exactly 61 bytes.
                var pszTicketList = getTicketStr(ticketList);
                var strLength = System.Text.Encoding.GetEncoding("GB18030").GetBytes(pszTicketList).Length;
                // Tickets are checked only when some were supplied, so null, empty or "[]" skips
                // the check. Otherwise the converted text must be non-empty and a whole number of
                // 61-byte records, e.g. 122 bytes (two tickets) pass and 130 bytes fail.
                if (!string.IsNullOrEmpty(ticketList) && ticketList != "[]")
                {
                    if (string.IsNullOrEmpty(pszTicketList) || strLength % 61 != 0)
                    {
                        result.result = false;
                        result.errorInfo = "券转换错误";
                        return serializeData(result);
                    }
                }

                StringBuilder pszOrderCode = new StringBuilder(orderCode);
                StringBuilder pszCardNo = new StringBuilder(cardNo);
                // Amounts go to the native call in hundredths with the fraction dropped when it is
                // zero, e.g. storeMoney 12.5 gives 1250.0, sent as "1250".
                StringBuilder pszStoreMoney = new StringBuilder(decimalFormatter(storeMoney * 100));
                StringBuilder pszCashMoney = new StringBuilder(decimalFormatter(cashMoney * 100));
                StringBuilder pszPointMoney = new StringBuilder(decimalFormatter(pointMoney * 100));
                StringBuilder pszTicketStr = new StringBuilder(pszTicketList);
                StringBuilder pszDishList = new StringBuilder(dishList);
                StringBuilder pszCardPwd = new StringBuilder(cardPwd);
                StringBuilder pszErrMsg = new StringBuilder();
                StringBuilder pszTrace = new StringBuilder();
                StringBuilder pszStoreBalance = new StringBuilder();
                StringBuilder pszPointBalance = new StringBuilder();
                StringBuilder pszPointBonus = new StringBuilder();
                StringBuilder pszPan = new StringBuilder();
                StringBuilder pszCardBalance = new StringBuilder();
                StringBuilder pszCreditBalance = new StringBuilder();
                StringBuilder pszCreditBonus = new StringBuilder();
                StringBuilder pszReserved = new StringBuilder();
                // The payment type is sent as "02" on every sale.
                StringBuilder pszPayType = new StringBuilder("02");
                int r = YZFunction.StandardSaleExNoUI(pszPan, pszErrMsg, pszTrace, pszCreditBonus,
                    pszPointBonus, pszCreditBalance, pszOrderCode, pszCardNo, pszStoreMoney,
                    pszCashMoney, pszPointMoney, pszTicketStr, pszDishList, pszStoreBalance,
                    pszPointBalance, pszCardBalance, pszReserved, pszPayType,
                    pszCardPwd);
                switch (r)
                {
                    case 0:
                        result.result = true;
                        result_dict.Add("pszStoreBalance", getFormatMoney(pszStoreBalance.ToString().Trim()));
                        result_dict.Add("pszPointBalance", getFormatMoney(pszPointBalance.ToString().Trim()));
                        result_dict.Add("pszPointBonus", getFormatMoney(pszPointBonus.ToString().Trim()));
                        result_dict.Add("pszTrace", pszTrace.ToString().Trim());
                        result.value = result_dict;

                        // Record amounts are parsed back from the formatted output strings; the
                        // point bonus is passed as addPoint.
                        ThreadProc proc = new ThreadProc(orderID, cardNo, storeMoney, pointMoney, decimal.Parse(getFormatMoney(pszPointBonus.ToString().Trim())), decimal.Parse(getFormatMoney(pszStoreBalance.ToString().Trim())), decimal.Parse(getFormatMoney(pszPointBalance.ToString().Trim())));
                        // The server record is sent on a new thread, so this method returns
                        // without waiting for the request. The thread's outcome does not change
                        // this sale's result.
                        Thread t = new Thread(proc.recordYaZuoConsumeInfo);
                        t.Start();
                        break;
                    case 1:
                        result.result = false;
                        result.errorInfo = "网络超时";
                        result.value = result_dict;
                        break;
                    case 2:
                    default:
                        result.result = false;
                        result.errorInfo = pszErrMsg.ToString();
                        result.value = result_dict;
                        break;
                }
            }
            catch (Exception e)
            {
                result.result = false;
                result.errorInfo = e.Message;
            }
            return serializeData(result);
        }

        private static string getTicketStr(string pszTicketList)
        {
            // Builds one GB18030 record per ticket: the name in 30 bytes, the number in 15, the
            // money in 12 and the count in 4, each right-aligned. Padding is computed in bytes,
            // not characters, so a name of two double-byte characters (4 bytes) gets 26 spaces.
            var pszTicketStr = "";
            if (!string.IsNullOrEmpty(pszTicketList))
            {
                try
                {
                    var tickets = JsonTool.ToDictionaryList(pszTicketList);
                    foreach (Dictionary<string, object> ticket in tickets)
                    {
                        // A ticket with a null name, num, money or count is skipped. A missing key
                        // throws, and the catch below then returns an empty string.
                        if (ticket["name"] != null && ticket["num"] != null && ticket["money"] != null && ticket["count"] != null)
                        {
                            var ticketName = ticket["name"].ToString().Trim();
                            var l = System.Text.Encoding.GetEncoding("GB18030").GetBytes(ticketName).Length;
                            if (l < 30)
                            {
                                pszTicketStr += ticketName.PadLeft(ticketName.Length + 30 - l, ' ');
                            }
                            var ticketNum = ticket["num"].ToString().Trim();
                            l = System.Text.Encoding.GetEncoding("GB18030").GetBytes(ticketNum).Length;
                            if (l < 15)
                            {
                                pszTicketStr += ticketNum.PadLeft(ticketNum.Length + 15 - l, ' ');
                            }
                            // Money is converted to whole hundredths, e.g. "5.5" becomes "550",
                            // then padded to 12 bytes.
                            var ticketMoney = (decimal.Parse(ticket["money"].ToString().Trim()) * 100).ToString("F0");
                            l = System.Text.Encoding.GetEncoding("GB18030").GetBytes(ticketMoney).Length;
                            if (l < 12)
                            {
                                pszTicketStr += ticketMoney.PadLeft(ticketMoney.Length + 12 - l, ' ');
                            }
                            var ticketNumber = ticket["count"].ToString().Trim();
                            l = System.Text.Encoding.GetEncoding("GB18030").GetBytes(ticketNumber).Length;
                            if (l < 4)
                            {
                                // The count is padded with zeros instead of spaces, e.g. "1"
                                // becomes "0001".
                                pszTicketStr += ticketNumber.PadLeft(ticketNumber.Length + 4 - l, '0');
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Parse errors are logged and an empty string is returned, so consume rejects
                    // the sale instead of sending a partial ticket list.
                    Log.WriteLog("YaZuoPayHandler getTicketStr():\r\n" + e.ToString());
                    pszTicketStr = "";
                }
            }
            return pszTicketStr;
        }

        /// <summary>
        /// 金额格式化
        /// </summary>
        /// <param name="yzMoneyStr"></param>
        /// <returns></returns>
        public static string getFormatMoney(string yzMoneyStr)
        {
            // Converts a string in hundredths to a unit amount with getMoney, then formats it with
            // Formatter.DecimalFormatter.
            return Formatter.DecimalFormatter(getMoney(yzMoneyStr));
        }

        public static decimal getMoney(string yzMoneyStr)
        {
            // Leading zeros are stripped first, and an empty or all-zero string gives zero, e.g.
            // "000" gives 0 and "000150" gives 1.50.
            if (!string.IsNullOrEmpty(yzMoneyStr.ToString().TrimStart('0')))
            {
                return decimal.Parse(yzMoneyStr.TrimStart('0')) / 100;
            }
            else
            {
                return decimal.Zero;
            }
        }

        /// <summary>
        /// 小数点格式化，自动去除.00
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string decimalFormatter(double value)
        {
            // Formats to two decimals, then drops ".00" so whole amounts print without a fraction,
            // e.g. 1250 gives "1250" and 12.5 gives "12.50". If formatting yields "-0.00", the
            // replace leaves "-0", which is mapped to "0".
            var str = value.ToString("F2").Replace(".00", "");
            if (str == "-0")
            {
                str = "0";
            }
            return str;
        }

        public static string decimalFormatter(decimal value)
        {
            var str = value.ToString("F2").Replace(".00", "");
            if (str == "-0")
            {
                str = "0";
            }
            return str;
        }

        /// <summary>
        /// 金额格式化，保持2位小数
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string decimalMoneyFormatter(decimal value)
        {
            // Always keeps two decimals, e.g. 3 gives "3.00"; "-0.00" is normalised to "0.00".
            var valueStr = value.ToString("F2");
            if (valueStr == "-0.00") { valueStr = "0.00"; }
            return valueStr;
        }

        public static string decimalMoneyFormatter(float value)
        {
            var valueStr = value.ToString("F2");
            if (valueStr == "-0.00") { valueStr = "0.00"; }
            return valueStr;
        }

        /// <summary>
        /// 退货（撤销）
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="trace"></param>
        /// <param name="serial"></param>
        /// <param name="cardNo"></param>
        /// <param name="pointMoney"></param>
        /// <returns></returns>
        public static string voidSale(string orderID, string trace, string serial, string cardNo, decimal pointMoney)
        {
            var result = new ReturnResult();
            try
            {
                if (!Login())
                {
                    result.result = false;
                    result.errorInfo = "登录失败";
                    return serializeData(result);
                }

                var result_dict = new Dictionary<string, object>();

                StringBuilder pszErrMsg = new StringBuilder();
                StringBuilder pszRespCode = new StringBuilder();
                StringBuilder pszPan = new StringBuilder();
                StringBuilder pszTrace = new StringBuilder();
                StringBuilder pszRetrivRef = new StringBuilder();
                StringBuilder pszSerialOfPos = new StringBuilder();
                StringBuilder pszCardNo = new StringBuilder();
                StringBuilder pszPointBalance = new StringBuilder();
                StringBuilder pszStoreBalance = new StringBuilder();
                StringBuilder pszTicketList = new StringBuilder(1024);
                StringBuilder pszPoint = new StringBuilder();
                StringBuilder pszCreditBalance = new StringBuilder();
                StringBuilder pszStore = new StringBuilder();
                // Trace, POS serial and card number identify the sale to undo; the other buffers
                // are outputs read after the call.
                pszTrace.Append(trace);
                pszSerialOfPos.Append(serial);
                pszCardNo.Append(cardNo);
                int r = YZFunction.VoidSaleNoUI(pszRespCode, pszErrMsg, pszPan, pszTrace, pszRetrivRef, pszSerialOfPos, pszCardNo, pszPoint, pszStoreBalance, pszTicketList, pszPointBalance, pszStore, pszCreditBalance);
                switch (r)
                {
                    case 0:
                        result.result = true;
                        result_dict.Add("pszPoint", getFormatMoney(pszPoint.ToString().Trim()));
                        result_dict.Add("pszStoreBalance", getFormatMoney(pszStoreBalance.ToString().Trim()));
                        // The returned ticket text is decoded from 61-byte records into a list of
                        // dictionaries.
                        result_dict.Add("pszTicketList", parseTicketList(pszTicketList.ToString()));
                        result_dict.Add("pszPointBalance", getFormatMoney(pszPointBalance.ToString().Trim()));
                        result_dict.Add("pszStore", getFormatMoney(pszStore.ToString().Trim()));
                        result.value = result_dict;

                        // For a void, the record's storeMoney is the pszStore amount reported by
                        // the native call, not a caller value, and addPoint is pszPoint.
                        ThreadProc proc = new ThreadProc(orderID, cardNo, decimal.Parse(getFormatMoney(pszStore.ToString().Trim())), pointMoney, decimal.Parse(getFormatMoney(pszPoint.ToString().Trim())), decimal.Parse(getFormatMoney(pszStoreBalance.ToString().Trim())), decimal.Parse(getFormatMoney(pszPointBalance.ToString().Trim())));
                        Thread t = new Thread(proc.recordYaZuoVoidSale);
                        t.Start();
                        break;
                    // Unlike the other operations, a timeout here reports the native message.
                    case 1:
                        result.result = false;
                        result.errorInfo = pszErrMsg.ToString();
                        result.value = result_dict;
                        break;
                    case 2:
                    default:
                        result.result = false;
                        result.errorInfo = pszErrMsg.ToString();
                        result.value = result_dict;
                        break;
                }
            }
            catch (Exception e)
            {
                result.result = false;
                result.errorInfo = e.Message;
            }
            return serializeData(result);
        }

        protected static List<Dictionary<string, object>> parseTicketList(string ticketListStr)
        {
            var ticketList = new List<Dictionary<string, object>>();
            // Reverses getTicketStr. Integer division drops trailing bytes that do not fill a
            // record, e.g. 130 bytes give two tickets and 8 ignored bytes.
            if (string.IsNullOrEmpty(ticketListStr)) { return ticketList; }
            var arrayBytes = System.Text.Encoding.GetEncoding("GB18030").GetBytes(ticketListStr);
            var n = arrayBytes.Length / 61;
            for (int i = 0; i < n; i++)
            {
                var ticket = new Dictionary<string, object>();
                var byteOneTicket = arrayBytes.Skip(i * 61).Take(61).ToArray();
                // Fields start at bytes 0, 30, 45 and 57 with widths 30, 15, 12 and 4. Leading
                // zeros are trimmed from number, money and count, and money is converted from
                // hundredths, e.g. "000000000550" gives 5.50.
                ticket["name"] = System.Text.Encoding.GetEncoding("GB18030").GetString(byteOneTicket.Take(30).ToArray()).Trim();
                ticket["num"] = System.Text.Encoding.GetEncoding("GB18030").GetString(byteOneTicket.Skip(30).Take(15).ToArray()).TrimStart('0').Trim();
                ticket["money"] = getFormatMoney(System.Text.Encoding.GetEncoding("GB18030").GetString(byteOneTicket.Skip(45).Take(12).ToArray()).TrimStart('0').Trim());
                ticket["count"] = System.Text.Encoding.GetEncoding("GB18030").GetString(byteOneTicket.Skip(57).Take(4).ToArray()).TrimStart('0').Trim();
                ticketList.Add(ticket);
            }
            return ticketList;
        }

        /// <summary>
        /// Every JSON result passes through here, so callers always see the ReturnResult shape:
        /// result, errorInfo and value.
        /// </summary>
        protected static string serializeData(ReturnResult re)
        {
            return JsonTool.Serialize(re);
        }
    }

    public class ReturnResult
    {
        /// <summary>
        /// These defaults make a failure serialise with an empty error text and an empty value map
        /// instead of nulls.
        /// </summary>
        public ReturnResult()
        {
            this.result = false;
            this.errorInfo= "";
            this.value = new Dictionary<string, object>();
        }
        public bool result { get; set; }
        public string errorInfo { get; set; }
        public Dictionary<string, object> value { get; set; }
    }

    /// <summary>
    /// Carries the amounts of one finished sale or void to a background thread, which reports them
    /// to the server.
    /// </summary>
    public class ThreadProc
    {
        string orderID;
        string cardNo;
        decimal storeMoney, pointMoney, addPoint, storeBalance, pointBalance;
        bool result;
        public ThreadProc(string orderID, string cardNo, decimal storeMoney, decimal pointMoney, decimal addPoint, decimal storeBalance, decimal pointBalance)
        {
            this.orderID = orderID;
            this.cardNo = cardNo;
            this.storeMoney = storeMoney;
            this.pointMoney = pointMoney;
            this.addPoint = addPoint;
            this.storeBalance = storeBalance;
            this.pointBalance = pointBalance;
        }

        public void recordYaZuoConsumeInfo()
        {
            var param = new { orderID = orderID, cardNo = cardNo, storeMoney = storeMoney, pointMoney = pointMoney, addPoint = addPoint, storeBalance = storeBalance, pointBalance = pointBalance };
            // The parameters are serialised to JSON, passed through EncryptorManager.RSAEncrypt
            // and placed in the query string. The GET request carries the user's encrypted cookie.
            string url = Settings.ServerUrl + "/AjaxHandler.ashx?methodName=RecordYZPayConsumeInfoHandler&param=" + EncryptorManager.RSAEncrypt(JsonTool.Serialize(param));
            // Any exception, including the WebException that GetResponse throws for an error
            // status, is swallowed here, so a failed report leaves no trace.
            try
            {
                WebRequest req = WebRequest.Create(url);
                req.Method = "GET";
                req.Headers.Add("cookie", UserManager.EncryptedUserCookie);
                var resp = req.GetResponse() as HttpWebResponse;
                // result is true only for an HTTP 200 response.
                result = resp.StatusCode == HttpStatusCode.OK;
                resp.Close();
            }
            catch (Exception)
            {

            }
        }

        public void recordYaZuoVoidSale()
        {
            var param = new { orderID = orderID, cardNo = cardNo, storeMoney = storeMoney, pointMoney = pointMoney, addPoint = addPoint, storeBalance = storeBalance, pointBalance = pointBalance };
            // Same request as recordYaZuoConsumeInfo, sent to the void-sale handler instead.
            string url = Settings.ServerUrl + "/AjaxHandler.ashx?methodName=RecordYZPayVoidSaleInfoHandler&param=" + EncryptorManager.RSAEncrypt(JsonTool.Serialize(param));
            try
            {
                WebRequest req = WebRequest.Create(url);
                req.Method = "GET";
                req.Headers.Add("cookie", UserManager.EncryptedUserCookie);
                var resp = req.GetResponse() as HttpWebResponse;
                result = resp.StatusCode == HttpStatusCode.OK;
                resp.Close();
            }
            catch (Exception)
            {

            }
        }
    }
}
