// Stands in for the FastReport .NET report engine (not served here): a plain report object that keeps the template, the registered data and the print settings it is given; printing, preview and design only record the action and print nothing.
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;

namespace FastReport
{
    /// <summary>
    /// 报表的数据源：只有启用状态
    /// </summary>
    public class DataSourceBase
    {
        public string Name { get; internal set; }
        public bool Enabled { get; set; }
        public DataTable Table { get; internal set; }
    }

    /// <summary>
    /// 打印设置
    /// </summary>
    public class PrintSettings
    {
        public bool ShowDialog { get; set; } = true;
        public string Printer { get; set; } = "";
    }

    /// <summary>
    /// 报表：载入 .frx 模板，注册数据后打印、预览或设计。
    /// 本环境没有报表引擎：只保存这些状态，打印/预览/设计只记下动作（LastAction）并写一行跟踪信息。
    /// </summary>
    public class Report : IDisposable
    {
        private readonly Dictionary<string, DataSourceBase> dataSources = new Dictionary<string, DataSourceBase>(StringComparer.OrdinalIgnoreCase);

        public string FileName { get; private set; }
        public PrintSettings PrintSettings { get; } = new PrintSettings();
        /// <summary>
        /// 最近一次动作：print / show / design
        /// </summary>
        public string LastAction { get; private set; }

        public void Load(string fileName)
        {
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("报表模板不存在", fileName);
            }
            FileName = fileName;
        }

        public void RegisterData(DataSet dataSet)
        {
            foreach (DataTable table in dataSet.Tables)
            {
                dataSources[table.TableName] = new DataSourceBase { Name = table.TableName, Table = table };
            }
        }

        public DataSourceBase GetDataSource(string name)
        {
            DataSourceBase source;
            return dataSources.TryGetValue(name, out source) ? source : null;
        }

        public void Print()
        {
            Record("print");
        }

        public void Show()
        {
            Record("show");
        }

        public void Design()
        {
            Record("design");
        }

        private void Record(string action)
        {
            LastAction = action;
            Trace.WriteLine("FastReport " + action + ": " + FileName + (action == "print" ? " -> " + PrintSettings.Printer : ""));
        }

        public void Dispose()
        {
            dataSources.Clear();
        }
    }
}
