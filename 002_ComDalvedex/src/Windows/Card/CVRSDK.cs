using System.Runtime.InteropServices;

namespace Com.Dalvedex.Windows.Card
{
    /// <summary>
    /// 身份证阅读器 SDK（termb.dll）；返回 1 为成功
    /// </summary>
    public static class CVRSDK
    {
        private const string DLL = "termb.dll";

        /// <summary>
        /// 打开端口：1-16 串口，1001-1016 USB
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        public static extern int CVR_InitComm(int port);

        /// <summary>
        /// 卡认证
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        public static extern int CVR_Authenticate();

        /// <summary>
        /// 读卡内容
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        public static extern int CVR_Read_Content(int active);

        /// <summary>
        /// 关闭端口
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        public static extern int CVR_CloseComm();

        /// <summary>
        /// 安全模块号
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        public static extern int CVR_GetSAMID(ref byte samID);

        /// <summary>
        /// 照片数据（BMP）
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetBMPData(ref byte bmp, ref int length);

        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetPeopleName(ref byte text, ref int length);

        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetPeopleIDCode(ref byte text, ref int length);

        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetPeopleNation(ref byte text, ref int length);

        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetPeopleSex(ref byte text, ref int length);

        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetPeopleBirthday(ref byte text, ref int length);

        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetPeopleAddress(ref byte text, ref int length);

        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetDepartment(ref byte text, ref int length);

        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetStartDate(ref byte text, ref int length);

        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetEndDate(ref byte text, ref int length);
    }
}
