using System.Runtime.InteropServices;
using System.Text;

namespace Com.Dalvedex.Windows.Card
{
    /// <summary>
    /// 储值卡服务接口（YZFunction.dll）；返回 0 为成功，1 为网络超时，其余见 pszErrMsg
    /// </summary>
    public static class YZFunction
    {
        private const string DLL = "YZFunction.dll";

        [DllImport(DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int Login(string userName, string password, string reserved);

        [DllImport(DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetTrack2NoUI(StringBuilder pszCardNoList, StringBuilder pszTrack2, StringBuilder pszCardNo, StringBuilder pszErrMsg);

        [DllImport(DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int QueryBalanceEx(StringBuilder pszCardBalance, StringBuilder pszErrMsg, StringBuilder pszPan, StringBuilder pszStoreBalance,
            StringBuilder pszPointBalance, StringBuilder pszCreditBalance, StringBuilder pszTicketList, StringBuilder pszCardType, StringBuilder pszMobile,
            StringBuilder pszName, StringBuilder pszGender, StringBuilder pszBirthday, StringBuilder pszCardNo);

        [DllImport(DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int StandardSaleExNoUI(StringBuilder pszPan, StringBuilder pszErrMsg, StringBuilder pszTrace, StringBuilder pszCreditBonus,
            StringBuilder pszPointBonus, StringBuilder pszCreditBalance, StringBuilder pszOrderCode, StringBuilder pszCardNo, StringBuilder pszStoreMoney,
            StringBuilder pszCashMoney, StringBuilder pszPointMoney, StringBuilder pszTicketStr, StringBuilder pszDishList, StringBuilder pszStoreBalance,
            StringBuilder pszPointBalance, StringBuilder pszCardBalance, StringBuilder pszReserved, StringBuilder pszPayType, StringBuilder pszCardPwd);

        [DllImport(DLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int VoidSaleNoUI(StringBuilder pszRespCode, StringBuilder pszErrMsg, StringBuilder pszPan, StringBuilder pszTrace,
            StringBuilder pszRetrivRef, StringBuilder pszSerialOfPos, StringBuilder pszCardNo, StringBuilder pszPoint, StringBuilder pszStoreBalance,
            StringBuilder pszTicketList, StringBuilder pszPointBalance, StringBuilder pszStore, StringBuilder pszCreditBalance);
    }
}
