using System.Data;
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;
using Com.Dalvedex.Print;

namespace Com.Dalvedex.Service
{
    public partial class JavaScriptInterop
    {
        /// <summary>
        /// 执行查询，返回JSON字符串
        /// </summary>
        public string executeQuery(string strSql, dynamic args = null)
        {
            return DataManager.Instance.ExecuteQuery(strSql, args);
        }

        /// <summary>
        /// 执行查询，返回DataTable
        /// </summary>
        public DataTable executeQueryReturnTable(string strSql, dynamic args = null)
        {
            return DataManager.Instance.ExecuteQueryReturnTable(strSql, args);
        }

        /// <summary>
        /// DataTable转JSON字符串
        /// </summary>
        public string DateTableToJson(DataTable tb)
        {
            return DataManager.Instance.DateTableToJson(tb);
        }

        /// <summary>
        /// 生成划菜号，生成失败时为"0000"
        /// </summary>
        public string generateHuaCaiNum()
        {
            string huaCaiNum;
            string errorMessage;
            if (QianTai.GenerateHuaCaiNum(out huaCaiNum, out errorMessage))
            {
                return huaCaiNum;
            }
            Log.WriteLog("JavaScriptInterop generateHuaCaiNum():" + errorMessage);
            return "0000";
        }

        /// <summary>
        /// 取本机IP
        /// </summary>
        public string getLocalIP()
        {
            return CommonTool.GetLocalIP();
        }

        /// <summary>
        /// 写日志
        /// </summary>
        public void writeLog(string content)
        {
            Log.WriteLog(content);
        }

        /// <summary>
        /// 把打印内容加入指定打印机的打印队列
        /// </summary>
        /// <param name="printerID">打印机ID</param>
        /// <param name="printContents">打印内容列表（ArrayList 或 JS 数组）</param>
        public bool print(string printerID, object printContents)
        {
            return Printer.PrintContents(printerID, printContents);
        }

        /// <summary>
        /// 登录成功后解除营业界面的锁定（通知前台营业页）
        /// </summary>
        private void unLockYingYe()
        {
            DesktopInterop.LoadUrlSpecialType(E_TAB_TYPE.QianTai, "javascript:unLockYingYe()");
        }
    }
}
