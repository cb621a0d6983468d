/*
 * Builds the text of a deposit receipt: store name, title, table name, transaction type and
 * amount, bill and transaction numbers, print time, an optional configured footer and a QR code of
 * the transaction number. The receipt is then repeated as many times as the PrintYaJinDanJuNum
 * setting asks. The factory methods only call the constructors.
 */
using System;
using System.Linq;
using System.Text;
using Com.Dalvedex.Data;
using Com.Dalvedex.Common;
using System.Data;


namespace Com.Dalvedex.Print
{
    /// <summary>
    /// 押金打印
    /// </summary>
    public class DepositDanJu : DanJu
    {
        /// <summary>
        /// The paper type passed here is not stored; Generate takes its own paperType argument for
        /// the separators.
        /// </summary>
        public DepositDanJu(E_PAPER_TYPE type)
        {

        }

        public DepositDanJu(IDbCommand cmd,E_PAPER_TYPE type)
            : base(cmd)
        {
           
        }

        #region 工厂

        /// <summary>
        /// 取子类实例
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static DepositDanJu GetDepositDanJu(IDbCommand cmd, E_PAPER_TYPE type)
        {
            return new DepositDanJu(cmd, type);
        }

        /// <summary>
        /// 取子类实例
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static DepositDanJu GetDepositDanJu(E_PAPER_TYPE type)
        {
            return new DepositDanJu(type);
        }

        #endregion

         

        /// <summary>
        /// 生成押金单据打印内容
        /// </summary>
        /// <returns></returns>
        public  string Generate(E_PAPER_TYPE paperType,string zhuoTaiName,string CWKMName,string payMoney,string orderCode,string depositID)
        {
            // The content is built once in sb and then copied for each requested print.
            StringBuilder sb = new StringBuilder();

            string storeName = UserManager.StoreName;
            // An empty store name is skipped, so the title becomes the first line.
            if (storeName != "")
            {
                sb.Append(GetPrintLine(storeName, 1, 2));
            }

            sb.Append(GetPrintLine("押金凭证", 1,2));
            sb.Append(PrintBlank());

            sb.Append(GetPrintLine(zhuoTaiName,1,1));

            sb.Append(PrintSeparatedLine(paperType));

            sb.Append(GetPrintLine("交易类型："+CWKMName,0,1));
            sb.Append(GetPrintLine("交易金额："+payMoney+"元",0,1));

            sb.Append(PrintSeparatedLine(paperType));

            sb.Append(GetPrintLine("账单号："+orderCode,0,1));
            sb.Append(GetPrintLine("交易号：" + depositID, 0, 1));
            sb.Append(GetPrintLine("打印时间：" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),0,1));

            sb.Append(PrintBlank());

            //输出押金小票页脚
            string bill2Memo = Settings.GetSystemConfig("YaJinBillMemo", "");

            // The YaJinBillMemo footer is printed only when it contains visible text.
            if (!string.IsNullOrWhiteSpace(bill2Memo))
            {
                sb.Append(GetPrintLine(bill2Memo, 1, 1));
            }

            sb.Append(PrintBlank());

            // The QR code carries depositID, the same value printed as the transaction number
            // above it.
            sb.Append(PrintQrCode(depositID,1));

            sb.Append(PrintBlank());

            //切纸
            sb.Append(PrintCutPage());

            // If the setting cannot be parsed as an int, printNum stays at 1.
            int printNum=1;

            try
            {
                printNum = int.Parse(Settings.GetSystemConfig("PrintYaJinDanJuNum", "1"));
            }
            catch (Exception ex)
            {

            }

            string tmpstr = "";

            // Every copy ends with its own cut command. For example, a setting of "2" returns the
            // receipt twice, so two slips are cut. A value of 0 or less returns an empty string.
            for (int i = 0; i < printNum; i++)
            {
                tmpstr+=sb.ToString();
            }

            return tmpstr;
        }
    }
}
