// Stands in for the ReportMachine report engine (RMReportEngine / RM.Interop COM, not available here): a plain report object that keeps the template, variables, datasets and printer it is given; printing, preview and design only record the action and print nothing.
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace RM.Interop.ReportMachine
{
    /// <summary>
    /// 报表种类
    /// </summary>
    public enum TxRMReportType
    {
        Report
    }
}

namespace RMReportEngine
{
    /// <summary>
    /// 预览窗口选项
    /// </summary>
    public class RMPreviewOptions
    {
        public bool BtnDesignVisible { get; set; } = true;
    }

    /// <summary>
    /// 报表：载入 .rmf 模板，加入变量和数据集后打印、预览或设计。
    /// 本环境没有报表引擎：只保存这些状态，打印/预览/设计只记下动作（LastAction）并写一行跟踪信息。
    /// </summary>
    public class RMReport
    {
        public bool ModifyPrepared { get; set; }
        public bool ShowProgress { get; set; } = true;
        public bool ShowPrintDialog { get; set; } = true;
        public string PrinterName { get; set; } = "";
        public RMPreviewOptions PreviewOptions { get; } = new RMPreviewOptions();
        public Form Owner { get; private set; }
        public RM.Interop.ReportMachine.TxRMReportType ReportType { get; private set; }
        public string UserName { get; private set; }
        public string FileName { get; private set; }
        public Dictionary<string, object> Variables { get; } = new Dictionary<string, object>();
        public Dictionary<string, DataTable> DataSets { get; } = new Dictionary<string, DataTable>();
        /// <summary>
        /// 最近一次动作：print / show / design
        /// </summary>
        public string LastAction { get; private set; }

        public void Init(Form owner, RM.Interop.ReportMachine.TxRMReportType reportType)
        {
            Owner = owner;
            ReportType = reportType;
        }

        public void SetUserInfo(string userName, string licenseKey)
        {
            UserName = userName;
        }

        public void LoadFromFile(string fileName)
        {
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("报表模板不存在", fileName);
            }
            FileName = fileName;
        }

        public void AddVariable(string name, object value, bool isString)
        {
            Variables[name] = value;
        }

        public void AddDataSet(DataTable table, string name)
        {
            DataSets[name] = table;
        }

        public void PrintReport()
        {
            Record("print");
        }

        public void ShowReport()
        {
            Record("show");
        }

        public void DesignReport()
        {
            Record("design");
        }

        private void Record(string action)
        {
            LastAction = action;
            Trace.WriteLine("RMReport " + action + ": " + FileName + " printer=" + PrinterName + " variables=" + Variables.Count + " datasets=" + DataSets.Count + " (no report engine here)");
        }
    }
}
