/*
 * Plain data holder for I_CASHIER_INFO; ShangYunHui.GetCashierInfo fills it with version and
 * system details.
 */
using Com.Dalvedex.Interface;


namespace Com.Dalvedex.Business.Plugin
{
    public class CashierInfo:I_CASHIER_INFO
    {
        public string softFactory { get; set; }
        public string version { get; set; }
        public string os { get; set; }
        public string factory { get; set; }
    }
}
