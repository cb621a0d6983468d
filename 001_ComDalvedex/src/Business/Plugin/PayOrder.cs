/*
 * Plain data holder for I_PAY_ORDER; ShangYunHui.GetPayOrderList fills one per payment type, with
 * every value as text.
 */
using Com.Dalvedex.Interface;


namespace Com.Dalvedex.Business.Plugin
{
    public class PayOrder:I_PAY_ORDER
    {
        public string amount { get; set; }
        public string trans { get; set; }
        public string channel { get; set; }
        public string equipment { get; set; }
        public string tmlType { get; set; }
    }
}
