using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Com.Dalvedex.Browser;
using Com.Dalvedex.Common;
using Com.Dalvedex.Handlers;
using Com.Dalvedex.Service;
using Com.Dalvedex.Windows.Card;

namespace Com.Dalvedex.Windows.Forms
{
    /// <summary>
    /// 前台程序的JS交互类：重写需要主窗体或设备类的方法
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class JavaScriptInteropWithForm : JavaScriptInterop
    {
        private static readonly JavaScriptInteropWithForm instance = new JavaScriptInteropWithForm();

        /// <summary>
        /// 实例化类
        /// </summary>
        public static new JavaScriptInteropWithForm Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// 转换选项卡
        /// </summary>
        /// <param name="tabType"></param>
        public override void switchTab(int tabType)
        {
            DesktopInterop.SwitchTab((E_TAB_TYPE)tabType);
        }

        /// <summary>
        /// 设置当前用户，并共享给各浏览器
        /// </summary>
        /// <param name="userCookie"></param>
        public override void setCurrentUser(dynamic userCookie)
        {
            base.setCurrentUser((object)userCookie);
            string cookie = Convert.ToString((object)userCookie);
            BaseBrowser.SetSharedCookie(cookie);
        }

        public override void intLoginInfoInterface(string info)
        {
            DesktopInterop.ShowLoginData(info);
        }

        protected override void setLoginInfoInterface(string jsonUser)
        {
            DesktopInterop.SetLoginInfo(jsonUser);
        }

        /// <summary>
        /// 前台客户端重新启动（新进程带restart参数，由它关闭本程序）
        /// </summary>
        public override void restart()
        {
            Process.Start(Application.ExecutablePath, "restart");
        }

        /// <summary>
        /// 读取cvr身份证
        /// </summary>
        /// <returns></returns>
        public override string readCVRCard()
        {
            return CVRCardManager.ReadCVRCard();
        }

        /// <summary>
        /// 开始读取重量
        /// </summary>
        public override void startGetWeight()
        {
            WeightManager.GetInstance().Start();
        }

        /// <summary>
        /// 停止读取重量
        /// </summary>
        public override void stopGetWeight()
        {
            WeightManager.GetInstance().Stop();
        }

        /// <summary>
        /// 写客显菜品文件（C:\Caip.txt，复屏程序读取）
        /// </summary>
        /// <param name="orderID"></param>
        public override void writeKXDishFile(string orderID)
        {
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable("SELECT DishID, DishName, DishPrice, DishNum, DishTuiCaiNum, DishTotalMoney, DishPaidMoney, ZuoFaNames, DishZuoFaMoney FROM OrderZhuoTaiDish WHERE OrderID = ? ORDER BY AddTime", new object[] { orderID });
            List<string> lines = new List<string>();
            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    lines.Add("Name=" + KXText(row["DishName"]) + ",Price=" + KXNumber(row["DishPrice"])
                        + ",Qty=" + KXNumber(ToDecimal(row["DishNum"]) - ToDecimal(row["DishTuiCaiNum"]))
                        + ",Total=" + KXNumber(row["DishPaidMoney"]) + ",SubTotal=" + KXNumber(row["DishTotalMoney"])
                        + ",ID=" + KXText(row["DishID"]) + ",Camera=0,ZuoFa=" + KXText(row["ZuoFaNames"])
                        + ",ZuoFaMoney=" + KXNumber(row["DishZuoFaMoney"]));
                }
            }
            WriteKXFile(@"C:\Caip.txt", lines);
        }

        /// <summary>
        /// 写客显结算文件（C:\Cash.txt）
        /// </summary>
        /// <param name="orderID"></param>
        public override void writeKXJieSuanFile(string orderID)
        {
            WriteKXFile(@"C:\Cash.txt", GetKXJieSuanLines(orderID));
        }

        /// <summary>
        /// 写带二维码的客显结算文件
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="qrcode"></param>
        public override void writeKXJieSuanFileWithQR(string orderID, string qrcode)
        {
            List<string> lines = GetKXJieSuanLines(orderID);
            lines.Add("_QRCODE=" + qrcode);
            WriteKXFile(@"C:\Cash.txt", lines);
        }

        /// <summary>
        /// 写页面的操作日志（与库里的操作日志一样经 Log.WriteOperationLog 写入）
        /// </summary>
        /// <param name="message"></param>
        public override void writeOpLog(string message)
        {
            Log.WriteOperationLog(E_LOG_SOURCE.PC, message);
        }

        private static List<string> GetKXJieSuanLines(string orderID)
        {
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable("SELECT CWKMName, ShiShouMoney FROM OrderJieSuan WHERE OrderID = ? AND IsValid = 1 ORDER BY JieSuanOrder", new object[] { orderID });
            List<string> lines = new List<string>();
            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    lines.Add(KXText(row["CWKMName"]) + "=" + KXNumber(row["ShiShouMoney"]));
                }
            }
            return lines;
        }

        /// <summary>
        /// 客显文件中逗号、等号是分隔符，文本中的换成全角
        /// </summary>
        private static string KXText(object value)
        {
            return Convert.ToString(value).Replace(',', '，').Replace('=', '＝');
        }

        private static string KXNumber(object value)
        {
            return ToDecimal(value).ToString("0.##", CultureInfo.InvariantCulture);
        }

        private static decimal ToDecimal(object value)
        {
            return value == DBNull.Value ? 0 : Convert.ToDecimal(value);
        }

        private static void WriteKXFile(string fileName, List<string> lines)
        {
            File.WriteAllLines(Path.GetFullPath(fileName), lines, Encoding.GetEncoding("GB2312"));
        }
    }
}
