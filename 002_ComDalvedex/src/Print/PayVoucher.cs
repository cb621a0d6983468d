/*
 * Builds printer-ready receipt text for several kinds of transaction: mobile payments and refunds,
 * member card consumption and refunds, points spending and returns, signed-credit bills, and
 * invoice pickup vouchers. Each public method appends lines to a StringBuilder through the
 * inherited helpers GetPrintLine, PrintSeparatedLine, PrintBlank, PrintCutPage and PrintPic, and
 * returns the whole string without printing it. Headers, store name and card-number masking depend
 * on system settings and UserManager values, which are read again on every call. The card methods
 * take a member dictionary whose keys must already be present, and all share GetEncryptedCardNo
 * for masking. GenerateFaPiaoVouchers queries order, settlement and table rows before it builds
 * anything, and returns an empty string whenever a step finds no usable data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;

namespace Com.Dalvedex.Print
{
    /// <summary>
    /// 支付时打印的凭证类
    /// </summary>
    public class PayVoucher : DanJu
    {
        public PayVoucher(E_PAPER_TYPE type)
        {
        }

        public PayVoucher(IDbCommand cmd, E_PAPER_TYPE type) : base(cmd)
        {
        }

        /// <summary>
        /// 生成打印凭证字符串
        /// </summary>
        /// <returns></returns>
        public string Generate(E_MOBILE_PAY_TYPE payType, decimal totalMoney, decimal shiJiMoney, decimal youHuiMoney,
            string outTradeNo, string orderSN)
        {
            // Lays out a mobile payment voucher with every line at double height: optional store
            // name, title, amounts block, trade numbers block, print time, then a blank line and a
            // cut command.
            var sb = new StringBuilder();

            //先打印门店名称
            var stName = UserManager.StoreName.Trim();
            // The store name is trimmed first, so a name made only of spaces produces no header
            // line.
            if (!string.IsNullOrWhiteSpace(stName))
            {
                sb.Append(GetPrintLine(stName, E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍高));
            }

            sb.Append(GetPrintLine($"收款凭证", E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍高));
            sb.Append(PrintSeparatedLine());
            // payType.ToString() prints the enum member's name, not a number.
            sb.Append(GetPrintLine($"交易类型:{payType.ToString()}", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));
            // Decimals are interpolated without a money formatter, so 12.5m prints as "12.5元" and
            // 12.50m prints as "12.50元".
            sb.Append(GetPrintLine($"账单总金额:{totalMoney}元", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));
            sb.Append(GetPrintLine($"实际支付金额:{shiJiMoney}元", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));
            sb.Append(GetPrintLine($"优惠支付金额:{youHuiMoney}元", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));
            sb.Append(PrintSeparatedLine());
            sb.Append(GetPrintLine($"商户单号:{outTradeNo}", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));
            // The platform trade number is optional; when it is blank the merchant number is the
            // only reference printed.
            if (!string.IsNullOrWhiteSpace(orderSN))
            {
                sb.Append(GetPrintLine($"交易单号:{orderSN}", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));
            }

            sb.Append(GetPrintLine($"打印时间:{DateTime.Now:yyyy-MM-dd HH:mm:ss}", E_DANJU_ALIGN.居左,
                E_DANJU_FONT_SIZE.两倍高));
            // The blank line comes before the cut so the last text line clears the cutter.
            sb.Append(PrintBlank());
            sb.Append(PrintCutPage());
            return sb.ToString();
        }

        /// <summary>
        /// Refund counterpart of Generate, with the same header and footer but a single refund
        /// amount and no platform trade number.
        /// </summary>
        public string GenerateMobileRefundInfo(E_MOBILE_PAY_TYPE payType, decimal refundMoney, string outTradeNo)
        {
            var sb = new StringBuilder();
            //先打印门店名称
            var stName = UserManager.StoreName.Trim();
            if (!string.IsNullOrWhiteSpace(stName))
            {
                sb.Append(GetPrintLine(stName, E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍高));
            }

            sb.Append(GetPrintLine($"退款凭证", E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍高));
            sb.Append(PrintSeparatedLine());
            sb.Append(GetPrintLine($"交易类型:{payType.ToString()}", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));
            sb.Append(GetPrintLine($"退款金额:{refundMoney}元", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));
            sb.Append(PrintSeparatedLine());
            sb.Append(GetPrintLine($"商户单号:{outTradeNo}", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.两倍高));
            sb.Append(GetPrintLine($"打印时间:{DateTime.Now:yyyy-MM-dd HH:mm:ss}", E_DANJU_ALIGN.居左,
                E_DANJU_FONT_SIZE.两倍高));
            sb.Append(PrintBlank());
            sb.Append(PrintCutPage());
            return sb.ToString();
        }

        /// <summary>
        /// Builds the member consumption notice from huiYuanInfo. The keys cardNo, cardLevelName,
        /// memeberName, payMoney, afterMoney, cardprice and addUser are read with the indexer, so a
        /// missing key throws KeyNotFoundException. payManner is read only when cwkmName is blank.
        /// </summary>
        public string GenerateCardPayInfo(Dictionary<string, object> huiYuanInfo, string cwkmName)
        {
            // Both flags are read from settings on each call; the gift split is off unless
            // configured as "1", and the deposit line is on unless configured otherwise.
            var enableHuiYuanZengSong = "1".Equals(Settings.GetSystemConfig("IsShowHuiYuanZengSongForDanJu", "0")); //会员赠送

            var isShowYaJin = "1".Equals(Settings.GetSystemConfig("IsPrintShowYaJinTet", "1"));

            var sb = new StringBuilder();

            // cardNo is masked before any line uses it, so when masking is on the full number
            // never reaches the output.
            var cardNo = huiYuanInfo["cardNo"].ToString();

            if ("1".Equals(Settings.GetSystemConfig("IfCRMRechargeAndConsumeCardNoEncrypt", "0")))
            {
                cardNo = GetEncryptedCardNo(cardNo);
            }

            // Unlike Generate, this header depends on a setting, and the store name is printed
            // untrimmed.
            if ("1".Equals(Settings.GetSystemConfig("IsPrintShowStoreName", "0")))
            {
                sb.Append(GetPrintLine(UserManager.StoreName, E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍宽));
            }

            string cardStoreName = "";
            // cardStoreName is optional: a missing key or a null value raises inside the try, and
            // the line prints with an empty store.
            try
            {
                cardStoreName = huiYuanInfo["cardStoreName"].ToString();
            }
            catch (Exception ex)
            {
                cardStoreName = "";
            }

            sb.Append(GetPrintLine("会员消费通知", E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍宽));
            sb.Append(PrintBlank());
            sb.Append(GetPrintLine("卡号：" + cardNo, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sb.Append(GetPrintLine("创建门店：" + cardStoreName, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sb.Append(GetPrintLine("卡类型：" + huiYuanInfo["cardLevelName"].ToString(), E_DANJU_ALIGN.居左,
                E_DANJU_FONT_SIZE.正常大小));
            sb.Append(GetPrintLine("会员：" + huiYuanInfo["memeberName"].ToString(), E_DANJU_ALIGN.居左,
                E_DANJU_FONT_SIZE.正常大小));
            // The phone line appears only when the key exists and its text is non-blank.
            if (huiYuanInfo.ContainsKey("printPhoneNo") && !string.IsNullOrWhiteSpace(huiYuanInfo["printPhoneNo"].ToString()))
            {
                sb.Append(GetPrintLine("手机号：" + huiYuanInfo["printPhoneNo"]?.ToString(), E_DANJU_ALIGN.居左,
                    E_DANJU_FONT_SIZE.正常大小));
            }
            // Values are converted from their string form with Convert.ToDecimal, so the text must
            // parse under the current culture.
            var payMoney = Convert.ToDecimal(huiYuanInfo["payMoney"].ToString());
            var cardAfterMoney = Convert.ToDecimal(huiYuanInfo["afterMoney"].ToString());
            var cardCost = Convert.ToDecimal(huiYuanInfo["cardprice"].ToString());

            // Gift money used in this payment defaults to 0 when absent, and the split is then not
            // shown.
            var zsHisMoney = huiYuanInfo.ContainsKey("zsHisMoney")
                ? Convert.ToDecimal(huiYuanInfo["zsHisMoney"].ToString())
                : 0;

            // The previous balance is rebuilt from the net balance after payment plus what was
            // paid: payMoney 50, afterMoney 230, cardprice 30 gives 230 − 30 = 200 now and 200 +
            // 50 = 250 before.
            sb.Append(GetPrintLine("上次余额：" + Formatter.DecimalMoneyFormatter(payMoney + (cardAfterMoney - cardCost)),
                E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            // With the gift flag on and zsHisMoney above 0, the spent amount is split: payMoney 50
            // and zsHisMoney 10 prints recharge part 40 and gift part 10.
            sb.Append(GetPrintLine("消费金额：" + Formatter.DecimalMoneyFormatter(payMoney) + (enableHuiYuanZengSong && zsHisMoney > 0 ? "(充值部分:" + Formatter.DecimalFormatter((payMoney - zsHisMoney)) + "  赠送部分：" + Formatter.DecimalFormatter(zsHisMoney) + ")" : string.Empty),
                E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));

            // An explicit payment-account name from the caller takes precedence over the
            // dictionary's payManner.
            sb.Append(GetPrintLine("付款方式：" + (!string.IsNullOrWhiteSpace(cwkmName) ? cwkmName : huiYuanInfo["payManner"].ToString()),
                E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));

            // The deposit (cardprice) is subtracted here because afterMoney includes it; the
            // deposit is printed on its own line further down.
            sb.Append(GetPrintLine("账户余额：" + Formatter.DecimalMoneyFormatter(cardAfterMoney - cardCost),
                E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));

            // This block needs both the flag and a zsMoney key. Once inside, czMoney becomes
            // mandatory, and zsMoney is always present at that point.
            if (enableHuiYuanZengSong && huiYuanInfo.ContainsKey("zsMoney"))
            {
                var zsMoney = huiYuanInfo.ContainsKey("zsMoney")
                    ? Convert.ToDecimal(huiYuanInfo["zsMoney"].ToString())
                    : 0;

                var czMoney = Convert.ToDecimal(huiYuanInfo["czMoney"].ToString());
                sb.Append(GetPrintLine("充值余额：" + Formatter.DecimalMoneyFormatter(czMoney) + "  赠送余额：" +
                                       Formatter.DecimalMoneyFormatter(zsMoney),
                    E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            }

            // Controlled by IsPrintShowYaJinTet, which defaults to "1".
            if (isShowYaJin)
            {
                sb.Append(GetPrintLine("已收押金：" + Formatter.DecimalMoneyFormatter(cardCost), E_DANJU_ALIGN.居左,
                    E_DANJU_FONT_SIZE.正常大小));
            }

            // An addUser of exactly "FromWeiXin", or any trimmed value of length 32, prints as
            // "微信" instead of the operator name. This same rule is repeated in the refund and
            // points receipts.
            sb.Append(GetPrintLine("操作员：" + (
                    string.Equals(huiYuanInfo["addUser"].ToString().Trim(), "FromWeiXin") ||
                    huiYuanInfo["addUser"].ToString().Trim().Length == 32
                        ? "微信"
                        : huiYuanInfo["addUser"].ToString().Trim())
                , E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sb.Append(GetPrintLine($"打印时间：{DateTime.Now:yyyy-MM-dd HH:mm:ss}", E_DANJU_ALIGN.居左,
                E_DANJU_FONT_SIZE.正常大小));
            // The label is left empty so the customer can sign on the paper.
            sb.Append(GetPrintLine($"用户签字：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sb.Append(PrintBlank());
            sb.Append(PrintCutPage());

            return sb.ToString();
        }

        /// <summary>
        /// Card refund notice built from the same kind of dictionary as GenerateCardPayInfo. The
        /// card type is fixed text, and the deposit line is printed regardless of settings.
        /// </summary>
        public string GenerateCardRefundInfo(Dictionary<string, object> huiYuanInfo)
        {
            var sb = new StringBuilder();
            // Masking uses the same setting and helper as the consumption notice.
            var cardNo = huiYuanInfo["cardNo"].ToString();

            if ("1".Equals(Settings.GetSystemConfig("IfCRMRechargeAndConsumeCardNoEncrypt", "0")))
            {
                cardNo = GetEncryptedCardNo(cardNo);
            }

            if ("1".Equals(Settings.GetSystemConfig("IsPrintShowStoreName", "0")))
            {
                sb.Append(GetPrintLine(UserManager.StoreName, E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍宽));
            }

            sb.Append(GetPrintLine("会员返值通知", E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍宽));
            sb.Append(PrintBlank());
            sb.Append(GetPrintLine("卡号：" + cardNo, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sb.Append(GetPrintLine("卡类型：会员卡", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sb.Append(GetPrintLine("会员：" + huiYuanInfo["memeberName"].ToString(), E_DANJU_ALIGN.居左,
                E_DANJU_FONT_SIZE.正常大小));
            var payMoney = Convert.ToDecimal(huiYuanInfo["payMoney"].ToString());
            var cardAfterMoney = Convert.ToDecimal(huiYuanInfo["afterMoney"].ToString());
            var cardCost = Convert.ToDecimal(huiYuanInfo["cardprice"].ToString());
            if (huiYuanInfo.ContainsKey("zsHisMoney"))
            {
                var zsHisMoney = Convert.ToDecimal(huiYuanInfo["zsHisMoney"].ToString());
            }

            sb.Append(GetPrintLine("返值金额：" + Formatter.DecimalMoneyFormatter(payMoney), E_DANJU_ALIGN.居左,
                E_DANJU_FONT_SIZE.正常大小));
            // The null-conditional operator prints an empty payment method when the value is null,
            // but a missing key still throws.
            sb.Append(GetPrintLine("付款方式：" + (huiYuanInfo["payManner"]?.ToString()), E_DANJU_ALIGN.居左,
                E_DANJU_FONT_SIZE.正常大小));
            // The same deduction as in the consumption notice: afterMoney minus cardprice.
            sb.Append(GetPrintLine("账户余额：" + Formatter.DecimalMoneyFormatter(cardAfterMoney - cardCost),
                E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));

            sb.Append(GetPrintLine("已收押金：" + Formatter.DecimalMoneyFormatter(cardCost), E_DANJU_ALIGN.居左,
                E_DANJU_FONT_SIZE.正常大小));

            sb.Append(GetPrintLine("操作员：" +
                                   (string.Equals(huiYuanInfo["addUser"].ToString().Trim(), "FromWeiXin") ||
                                    huiYuanInfo["addUser"].ToString().Trim().Length == 32
                                       ? "微信"
                                       : huiYuanInfo["addUser"].ToString().Trim())
                , E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sb.Append(GetPrintLine($"打印时间：{DateTime.Now:yyyy-MM-dd HH:mm:ss}", E_DANJU_ALIGN.居左,
                E_DANJU_FONT_SIZE.正常大小));
            sb.Append(GetPrintLine($"用户签字：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sb.Append(PrintBlank());
            sb.Append(PrintCutPage());

            return sb.ToString();
        }

        /// <summary>
        /// Points consumption notice. It prints money paid, points used and points left, with the
        /// same masking, store-name and operator rules as the card receipts.
        /// </summary>
        public string GenerateJiFenPayInfo(Dictionary<string, object> huiYuanInfo)
        {
            var sb = new StringBuilder();
            var cardNo = huiYuanInfo["cardNo"].ToString();

            if ("1".Equals(Settings.GetSystemConfig("IfCRMRechargeAndConsumeCardNoEncrypt", "0")))
            {
                cardNo = GetEncryptedCardNo(cardNo);
            }

            if ("1".Equals(Settings.GetSystemConfig("IsPrintShowStoreName", "0")))
            {
                sb.Append(GetPrintLine(UserManager.StoreName, E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍宽));
            }

            sb.Append(GetPrintLine("会员积分消费通知", E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍宽));
            sb.Append(PrintBlank());
            sb.Append(GetPrintLine("卡号：" + cardNo, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sb.Append(GetPrintLine("卡类型：会员卡", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sb.Append(GetPrintLine("会员：" + huiYuanInfo["memeberName"].ToString(), E_DANJU_ALIGN.居左,
                E_DANJU_FONT_SIZE.正常大小));
            var payMoney = Convert.ToDecimal(huiYuanInfo["payMoney"].ToString());
            // Both points values are parsed as Int32 and then cast to decimal, so text such as
            // "12.5" throws FormatException, while "120" prints as "120".
            var curJiFen = (decimal)Convert.ToInt32(huiYuanInfo["hisJifen"].ToString());
            var cardAfterMoney = (decimal)Convert.ToInt32(huiYuanInfo["AfterJiFen"].ToString());
            sb.Append(GetPrintLine("返值金额：" + Formatter.DecimalMoneyFormatter(payMoney), E_DANJU_ALIGN.居左,
                E_DANJU_FONT_SIZE.正常大小));
            sb.Append(GetPrintLine("付款方式：" + (huiYuanInfo["payManner"]?.ToString()), E_DANJU_ALIGN.居左,
                E_DANJU_FONT_SIZE.正常大小));
            // The decimals are concatenated without a formatter, so whole values print with no
            // decimal places.
            sb.Append(GetPrintLine("抵用积分：" + curJiFen, E_DANJU_ALIGN.居左,
                E_DANJU_FONT_SIZE.正常大小));
            sb.Append(GetPrintLine("积分余额：" + cardAfterMoney, E_DANJU_ALIGN.居左,
                E_DANJU_FONT_SIZE.正常大小));
            sb.Append(GetPrintLine("操作员：" +
                                   (string.Equals(huiYuanInfo["addUser"].ToString().Trim(), "FromWeiXin") ||
                                    huiYuanInfo["addUser"].ToString().Trim().Length == 32
                                       ? "微信"
                                       : huiYuanInfo["addUser"].ToString().Trim())
                , E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sb.Append(GetPrintLine($"打印时间：{DateTime.Now:yyyy-MM-dd HH:mm:ss}", E_DANJU_ALIGN.居左,
                E_DANJU_FONT_SIZE.正常大小));
            sb.Append(GetPrintLine($"用户签字：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sb.Append(PrintBlank());
            sb.Append(PrintCutPage());
            return sb.ToString();
        }

        /// <summary>
        /// Points return notice. It has the same body as GenerateJiFenPayInfo with different
        /// labels, and it never prints a store-name header.
        /// </summary>
        public string GenerateJiFenReturnInfo(Dictionary<string, object> huiYuanInfo)
        {
            var sb = new StringBuilder();
            var cardNo = huiYuanInfo["cardNo"].ToString();

            if ("1".Equals(Settings.GetSystemConfig("IfCRMRechargeAndConsumeCardNoEncrypt", "0")))
            {
                cardNo = GetEncryptedCardNo(cardNo);
            }

            sb.Append(GetPrintLine("会员积分返值通知", E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍宽));
            sb.Append(PrintBlank());
            sb.Append(GetPrintLine("卡号：" + cardNo, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sb.Append(GetPrintLine("卡类型：会员卡", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sb.Append(GetPrintLine("会员：" + huiYuanInfo["memeberName"].ToString(), E_DANJU_ALIGN.居左,
                E_DANJU_FONT_SIZE.正常大小));
            var payMoney = Convert.ToDecimal(huiYuanInfo["payMoney"].ToString());
            var curJiFen = (decimal)Convert.ToInt32(huiYuanInfo["hisJifen"].ToString());
            var cardAfterMoney = (decimal)Convert.ToInt32(huiYuanInfo["AfterJiFen"].ToString());
            sb.Append(GetPrintLine("返值金额：" + Formatter.DecimalMoneyFormatter(payMoney), E_DANJU_ALIGN.居左,
                E_DANJU_FONT_SIZE.正常大小));
            sb.Append(GetPrintLine("付款方式：" + (huiYuanInfo["payManner"]?.ToString()), E_DANJU_ALIGN.居左,
                E_DANJU_FONT_SIZE.正常大小));
            sb.Append(GetPrintLine("返值积分：" + curJiFen, E_DANJU_ALIGN.居左,
                E_DANJU_FONT_SIZE.正常大小));
            sb.Append(GetPrintLine("积分余额：" + cardAfterMoney, E_DANJU_ALIGN.居左,
                E_DANJU_FONT_SIZE.正常大小));
            sb.Append(GetPrintLine("操作员：" +
                                   (string.Equals(huiYuanInfo["addUser"].ToString().Trim(), "FromWeiXin") ||
                                    huiYuanInfo["addUser"].ToString().Trim().Length == 32
                                       ? "微信"
                                       : huiYuanInfo["addUser"].ToString().Trim())
                , E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sb.Append(GetPrintLine($"打印时间：{DateTime.Now:yyyy-MM-dd HH:mm:ss}", E_DANJU_ALIGN.居左,
                E_DANJU_FONT_SIZE.正常大小));
            sb.Append(GetPrintLine($"用户签字：", E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sb.Append(PrintBlank());
            sb.Append(PrintCutPage());
            return sb.ToString();
        }

        /// <summary>
        /// Masks a card number by keeping its edges and replacing the middle with one asterisk per
        /// hidden character.
        /// </summary>
        private string GetEncryptedCardNo(string cardNo)
        {

            // For more than 4 characters, the first two and last two are kept: "12345678" becomes
            // "12****78", with 8 − 4 = 4 stars.
            if (cardNo.Length > 4)
            {

                var subNo = "";
                for (var i = 0; i < cardNo.Length - 4; i++)
                {
                    subNo += "*";
                }

                cardNo = cardNo.Substring(0, 2) + subNo + cardNo.Substring(cardNo.Length - 2, 2);
            }
            else if (cardNo.Length == 4)
            {
                // Four characters keep one at each end: "1234" becomes "1**4".
                cardNo = cardNo.Substring(0, 1) + "**" + cardNo.Substring(cardNo.Length - 1, 1);
            }
            else if (cardNo.Length == 3)
            {
                // Three characters: "123" becomes "1*3".
                cardNo = cardNo.Substring(0, 1) + "*" + cardNo.Substring(cardNo.Length - 1, 1);
            }
            else if (cardNo.Length == 2)
            {
                // Two characters keep only the first: "12" becomes "1*".
                cardNo = cardNo.Substring(0, 1) + "*";
            }

            // Numbers of length 0 or 1 fall through every branch and are returned unchanged.
            return cardNo;
        }

        /// <summary>
        /// Signed-credit notice from plain arguments. It reads no dictionary or settings; the
        /// operator is the currently logged-in user.
        /// </summary>
        public string GenerateQianDanPayInfo(string curQDPName, string curQDCName, decimal payMoney)
        {
            var sb = new StringBuilder();
            sb.Append(GetPrintLine("挂账客户通知单", E_DANJU_ALIGN.居中, E_DANJU_FONT_SIZE.两倍宽));
            sb.Append(PrintBlank());
            sb.Append(GetPrintLine("签单人：" + curQDPName, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sb.Append(GetPrintLine("签约单位：" + curQDCName, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            // payMoney is concatenated raw, so it keeps the scale it arrived with, for example
            // "100.50".
            sb.Append(GetPrintLine("挂账金额：" + payMoney, E_DANJU_ALIGN.居左, E_DANJU_FONT_SIZE.正常大小));
            sb.Append(GetPrintLine("操作员：" + UserManager.CurrentUserName, E_DANJU_ALIGN.居左,
                E_DANJU_FONT_SIZE.正常大小));
            sb.Append(GetPrintLine($"打印时间：{DateTime.Now:yyyy-MM-dd HH:mm:ss}", E_DANJU_ALIGN.居左,
                E_DANJU_FONT_SIZE.正常大小));
            sb.Append(PrintBlank());
            sb.Append(PrintCutPage());
            return sb.ToString();
        }

        /// <summary>
        /// Builds an invoice pickup voucher for one order. It returns an empty string when the
        /// feature is off, the order is not found, no positive invoice amount can be found, or the
        /// order has no table row.
        /// </summary>
        public string GenerateFaPiaoVouchers(string orderid)
        {
            // The comparison is by value, so only the exact string "1" enables the voucher.
            var isPrint = Settings.GetSystemConfig("IsStartGettingVouchers", "0"); //是否启用发票领取小票
            if (!Equals(isPrint, "1"))
            {
                return string.Empty;
            }

            // When WeChat invoicing is on, the "collect at the front desk" line is left out and an
            // invoice image is attempted instead.
            var needInvoice = Settings.GetSystemConfig("WXIsEnableInvoice", "0")
                .Equals("1"); //是否启用微信开票
            // Single quotes in orderid are doubled so that the id stays inside the SQL string
            // literal. The join adds the cashier's TrueName to the order row.
            var sql = @"select HisOrderInfo.*,SysGroupUser.TrueName from HisOrderInfo with(nolock) inner join SysGroupUser with(nolock) on SysGroupUser.UID=HisOrderInfo.JieSuanUserID  where HisOrderInfo.UID='" + orderid?.Replace("'", "''") + "'";
            var dtOrder = ExecuteQuery(sql);
            if (dtOrder.Rows.Count <= 0)
            {
                return string.Empty;
            }

            var drOrder = dtOrder.Rows[0];
            // decimal.Parse uses the current culture and throws on an empty or DBNull-derived
            // string.
            var invoiceMoney = decimal.Parse(drOrder["FaPiaoMoney"].ToString()); //订单发票金额

            // With no recorded invoice amount, the amount falls back to the sum of valid
            // settlement lines whose payment account is flagged as real income (IfShiShou=1).
            if (invoiceMoney <= 0)
            {
                //发票金额为零 则计算结账单付款项中可开发金额
                var sql2 = "SELECT HisOrderJieSuan.*,BaseCaiWuKeMu.IfShiShou " +
                           "FROM HisOrderJieSuan with(nolock) " +
                           "INNER JOIN BaseCaiWuKeMu with(nolock) " +
                           "ON HisOrderJieSuan.CWKMID = BaseCaiWuKeMu.UID where (" +
                           "HisOrderJieSuan.OrderID='" + drOrder["UID"].ToString() + "') and " +
                           "HisOrderJieSuan.IsValid=1 and BaseCaiWuKeMu.IfShiShou=1"; //查询所有是收入的支付项目
                var dtJieSuans = ExecuteQuery(sql2);
                if (dtJieSuans.Rows.Count <= 0)
                {
                    return string.Empty;
                }

                // DataTable.Compute returns DBNull when there is nothing to sum; the amount then
                // stays at its old non-positive value and the next check returns empty.
                var sumCompute = dtJieSuans.Compute("sum(ShiShouMoney)", "");
                if (!sumCompute.Equals(DBNull.Value))
                {
                    invoiceMoney = Convert.ToDecimal(sumCompute);
                }

                if (invoiceMoney <= 0)
                {
                    return string.Empty;
                }
            }

            // The table row supplies the table name; an order without one gets no voucher.
            var sql1 = @"select * from HisOrderZhuoTai with(nolock) where OrderID='" + drOrder["UID"].ToString() +
                       "'";
            var dtOrderZt = ExecuteQuery(sql1);
            if (dtOrderZt.Rows.Count <= 0)
            {
                return string.Empty;
            }

            if (invoiceMoney <= 0)
            {
                needInvoice = false;
            }

            var canBieName = ""; //时间对应的餐别
            // The meal period is chosen from the order's creation time, not the print time; if
            // none matches, the line prints with a blank name.
            var curCanbie = CanBieHandler.Instance.GetCurrentCanBieByTime(Convert.ToDateTime(drOrder["AddTime"]));
            if (!Equals(curCanbie, null))
            {
                canBieName = curCanbie.CBName;
            }


            var storeName = UserManager.StoreName.Trim();

            var currentUser = UserManager.CurrentUser;

            var suffixes = Settings.GetSystemConfig("FaPiaoVouchersSuffixes",
                ""); //发票开票小票最后一个部分为配置文件中的内容 支持换行如果未配置则不打印这一部分

            var sb = new StringBuilder();
            sb.Append(PrintBlank());
            if (!string.IsNullOrEmpty(storeName))
            {
                // This method uses the numeric overload of GetPrintLine instead of the alignment
                // and size enums used elsewhere in the class.
                sb.Append(GetPrintLine(storeName, 1, 3));
            }
            sb.Append(GetPrintLine("发票领取凭证", 1, 3));
            sb.Append(PrintBlank());

            // Only the first table row is printed, even if the order spans several tables.
            sb.Append(GetPrintLine("台号:" + dtOrderZt.Rows[0]["ZhuoTaiName"].ToString(), 0, 0));
            sb.Append(GetPrintLine("人数:" + drOrder["TotalPeopleNum"].ToString(), 0, 0));
            sb.Append(GetPrintLine("餐别:" + canBieName, 0, 0));
            sb.Append(GetPrintLine("发票金额:" + Formatter.DecimalMoneyFormatter(invoiceMoney), 0, 0));
            sb.Append(GetPrintLine("收银员:" + drOrder["TrueName"], 0, 0));
            sb.Append(GetPrintLine("结账单号:" + drOrder["OrderCode"], 0, 0));

            sb.Append(PrintSeparatedLine());
            if (!needInvoice)
            {
                sb.Append(GetPrintLine("请持本小票到前台领取发票!", 0, 0));
            }

            sb.Append(GetPrintLine("打印时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 0, 0));
            // If no user is logged in, the printer name is left blank.
            sb.Append(GetPrintLine("打印人:" + (Equals(currentUser, null) ? "" : currentUser.TrueName), 0, 0));
            sb.Append(PrintSeparatedLine());
            // The configured suffix text is appended as it stands after the second separator.
            sb.Append(GetPrintLine(suffixes, 0, 0));
            if (needInvoice)
            {
                try
                {
                    // The picture is added only when GenerateFPImage returns a non-empty string.
                    // Any exception here is caught, and the voucher is still returned without the
                    // image.
                    if (!string.IsNullOrEmpty(GenerateFPImage(drOrder["UID"].ToString(), drOrder["OrderCode"].ToString(),
                        Formatter.DecimalMoneyFormatter(invoiceMoney),
                        UserManager.CurrentGroupID,
                        UserManager.CurrentStoreID)))
                    {

                        // The image path is a folder named by today's date (yyyyMMdd) plus the
                        // order UID with a .png extension, for example 20240101\<UID>.png.
                        sb.Append(PrintPic(DateTime.Now.ToString("yyyyMMdd") + "\\" + drOrder["UID"] + ".png", 1));
                    }
                }
                catch (Exception ex)
                {
                }
            }
            sb.Append(PrintBlank());
            sb.Append(PrintCutPage());

            return sb.ToString();
        }
    }
}
