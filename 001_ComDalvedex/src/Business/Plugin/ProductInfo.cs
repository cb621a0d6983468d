/*
 * Plain data holder for I_PRODUCT; ShangYunHui.GetProductList fills it from dish rows, with money
 * in hundredths as text.
 */
using Com.Dalvedex.Interface;


namespace Com.Dalvedex.Business.Plugin
{
    public class ProductInfo: I_PRODUCT
    {
        public string productid { get; set; }
        public string productName { get; set; }
        public string unitPrice { get; set; }
        public string count { get; set; }
        public string total { get; set; }
    }
}
