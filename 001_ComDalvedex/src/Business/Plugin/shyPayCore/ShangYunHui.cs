/*
 * Connects orders to a payment plugin loaded from plugins\syh\ShyPayCore.dll and builds the lists
 * that plugin's interface takes: an order's products, cashier software details, and payment
 * totals. Instance loads the assembly and creates ShyPayCore.ShyPay on first use, then caches it.
 * GetProductList reads dish rows through QianTai; GetPayOrderList queries settlement rows and sums
 * the paid money per payment type. All amounts are passed as formatted strings.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Interface;

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Com.Dalvedex.Business.Plugin.shyPayCore
{
    public class ShangYunHui
    {
        protected static I_SYH instance;
        public static I_SYH Instance
        {
            get
            {
                // The cached instance is reused. A missing file, or an object that is not I_SYH,
                // leaves the cache null, so the next access tries again.
                if (!object.Equals(null, instance))
                {
                    return instance;
                }
                string dllPath = Directory.GetCurrentDirectory() + "\\plugins\\syh\\ShyPayCore.dll";
                if (!File.Exists(dllPath))
                {
                    return null;
                }
                Assembly assembly = Assembly.LoadFrom(dllPath);
                instance = Activator.CreateInstance(assembly.GetType("ShyPayCore.ShyPay")) as I_SYH;
                return instance;
            }
        }

        /// <summary>
        /// Price and line total are multiplied by 100 before formatting, e.g. a DishPrice of 12.5
        /// becomes 1250; count is passed as stored. A missing key, a null value or a non-numeric
        /// price throws.
        /// </summary>
        public static List<I_PRODUCT> GetProductList(string orderID)
        {
            List<Dictionary<string, object>> orderList= QianTai.GetOrderZhuoTaiDishListBaseOrderID(orderID);
            List<I_PRODUCT> productList = new List<I_PRODUCT>();
            foreach(Dictionary<string,object> r in orderList)
            {
                productList.Add(new ProductInfo() { 
                    productid = r["UID"].ToString(),
                    productName = r["DishName"].ToString(),
                    unitPrice = Com.Dalvedex.Common.Formatter.DecimalFormatter(decimal.Parse(r["DishPrice"].ToString())*100),
                    count = r["DishNum"].ToString(),
                    total = Com.Dalvedex.Common.Formatter.DecimalFormatter(decimal.Parse(r["DishTotalMoney"].ToString()) * 100)
                });
            }
            return productList;
        }
        public static List<I_CASHIER_INFO> GetCashierInfo()
        {
            List<I_CASHIER_INFO> cashierInfos = new List<I_CASHIER_INFO>();
            // Only version and os are read at run time; factory and softFactory are fixed text.
            cashierInfos.Add(new CashierInfo() {
                //软件版本号
                version = Com.Dalvedex.Common.CommonTool.GetLocalVersion(),
                //操作系统版本（windows7）
                os = Com.Dalvedex.Common.WindowsVersionDetector.GetVersion(),
                factory = "示例软件",
                softFactory= "示例软件",
            });
            return cashierInfos;
        }
        public static List<I_PAY_ORDER> GetPayOrderList(string orderID)
        {
            List<I_PAY_ORDER> list = new List<I_PAY_ORDER>();
            // Only valid settlement rows of the order are read. Single quotes in orderID are
            // doubled so it stays one SQL string literal. The left joins keep rows that have no
            // account, giving them empty names.
            string strSql = "SELECT OrderJieSuan.*,IFNULL(BaseCaiWuKeMu.CWKMName,'') AS RealName,IFNULL(BaseCaiWuKeMuType.Name,'') AS TypeName FROM OrderJieSuan left join BaseCaiWuKeMu on OrderJieSuan.CWKMID = BaseCaiWuKeMu.UID left join BaseCaiWuKeMuType on  BaseCaiWuKeMu.CWKMTypeID = BaseCaiWuKeMuType.UID WHERE OrderJieSuan.OrderID ='" + (orderID ?? "").Replace("'", "''") + "' AND OrderJieSuan.IsValid = 1";
            System.Data.DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(strSql, null);
            if (object.Equals(dt, null))
            {
                return list;
            }
            // Keys are two-digit payment type codes, so rows of one type are merged and the output
            // is ordered by code.
            SortedList<string, decimal> sortList = new SortedList<string, decimal>();
            foreach(System.Data.DataRow dr in dt.Rows)
            {
                string mName = dr["RealName"].ToString();
                string typeName= dr["TypeName"].ToString();
                // A ShiShouMoney value that does not parse as a decimal makes the whole call
                // throw.
                decimal money = decimal.Parse(dr["ShiShouMoney"].ToString());
                E_SHANGYUNHUI_PAY_TRANS type = E_SHANGYUNHUI_PAY_TRANS.其它;
                // A row matches a type by its type name, or by its account name when the type name
                // is blank. The checks run in this order, and an unmatched row falls into 其它.
                if ((object.Equals(mName,"微支付") && string.IsNullOrWhiteSpace(typeName))|| object.Equals(typeName, "微支付"))
                {
                    type = E_SHANGYUNHUI_PAY_TRANS.微信;
                }
                else if ((object.Equals(mName, "支付宝") && string.IsNullOrWhiteSpace(typeName)) || object.Equals(typeName, "支付宝"))
                {
                    type = E_SHANGYUNHUI_PAY_TRANS.支付宝;
                }
                else if ((object.Equals(mName, "云闪付") && string.IsNullOrWhiteSpace(typeName)) || object.Equals(typeName, "云闪付"))
                {
                    type = E_SHANGYUNHUI_PAY_TRANS.云闪付;
                }
                else if ((object.Equals(mName, "银行卡") && string.IsNullOrWhiteSpace(typeName)) || object.Equals(typeName, "银行卡"))
                {
                    type = E_SHANGYUNHUI_PAY_TRANS.银行卡;
                }
                else if ((object.Equals(mName, "现金") && string.IsNullOrWhiteSpace(typeName)) || object.Equals(typeName, "现金"))
                {
                    type = E_SHANGYUNHUI_PAY_TRANS.现金;
                }
                // Padding keeps string order equal to numeric order for codes below 100, e.g. 3
                // becomes "03" and sorts before "10".
                string key = ((int)type).ToString().PadLeft(2, '0');
                if (sortList.ContainsKey(key))
                {
                    sortList[key] += money;
                }
                else
                {
                    sortList.Add(key, money);
                }
            }

            // One PayOrder is made per payment type, with channel, equipment and terminal fixed.
            // Unlike product prices, the amount is not multiplied by 100.
            foreach(string key in sortList.Keys)
            {
                list.Add(new PayOrder()
                {
                    amount =Formatter.DecimalFormatter(sortList[key]),
                    //多种支付方式进行汇总
                    trans = key,
                    //输入渠道 ICBC:工行 ABC：农行 BOC：中行 CCB：建行
                    channel = "ICBC",
                    //输入设备 扫描枪、自助点餐机、无卡终端、其它
                    equipment = "扫描枪",
                    //终端类型 APP、PC
                    tmlType = "PC"
                });
            }
            return list;
        }
    }
}
