using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using FastReport;
using Newtonsoft.Json;

namespace Com.Dalvedex.Print.Templete
{
    /// <summary>
    /// FastReport 模板打印：模板为程序目录 reports 下的 .frx 文件
    /// </summary>
    public partial class FastReportCommon : DanJu
    {
        private string basePath = Directory.GetCurrentDirectory();

        /// <summary>
        /// 载入模板并注册数据集后按 action 打印（print，默认）、设计（design）或预览（show）；
        /// options 中 printer 为打印机名，未给时用系统默认打印机。在界面线程执行
        /// </summary>
        protected void PrintForFastReport(string tmplName, DataSet dataSet, Dictionary<string, object> options)
        {
            try
            {
                DesktopInterop.FormInstance.BeginInvoke(new MethodInvoker(delegate
                {
                    string tmplPath = Path.Combine(basePath, "reports", tmplName + ".frx");
                    if (!File.Exists(tmplPath))
                    {
                        DesktopInterop.ShowMessage("打印失败！\r\n缺少打印模板文件：\r\n" + tmplPath);
                        return;
                    }
                    using (Report report = new Report())
                    {
                        report.Load(tmplPath);
                        report.RegisterData(dataSet);
                        foreach (DataTable table in dataSet.Tables)
                        {
                            if (report.GetDataSource(table.TableName) != null)
                            {
                                report.GetDataSource(table.TableName).Enabled = true;
                            }
                        }
                        string action = options != null && options.ContainsKey("action") && options["action"] != null ? options["action"].ToString() : "print";
                        if (action.Equals("design"))
                        {
                            report.Design();
                        }
                        else if (action.Equals("show"))
                        {
                            report.Show();
                        }
                        else
                        {
                            report.PrintSettings.ShowDialog = false;
                            if (options != null && options.ContainsKey("printer") && !string.IsNullOrEmpty(options["printer"] as string))
                            {
                                report.PrintSettings.Printer = options["printer"].ToString();
                            }
                            report.Print();
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                DesktopInterop.ShowMessage("打印失败");
                Log.WriteLog("", "PrintForFastReport 错误原因:" + ex.ToString());
            }
        }

        /// <summary>
        /// 打印选项：动作与打印机（系统打印机用 Memo1 中的驱动打印机名）
        /// </summary>
        private static Dictionary<string, object> GetPrintOptions(string printerID, string action)
        {
            Dictionary<string, object> options = new Dictionary<string, object> { { "action", action } };
            BasePrinter printer = string.IsNullOrEmpty(printerID) ? null : Com.Dalvedex.Print.Printer.GetPrinterData(printerID);
            if (printer != null && printer.PrinterType == (int)E_PRINTER_TYPE.系统打印机 && !string.IsNullOrWhiteSpace(printer.Memo1))
            {
                options.Add("printer", printer.Memo1.Trim());
            }
            return options;
        }

        /// <summary>
        /// JSON 对象（或对象数组）转为表，列为属性名，值为文本
        /// </summary>
        private static DataTable JsonToTable(string json, string tableName)
        {
            DataTable table = new DataTable(tableName);
            string text = (json ?? "").Trim();
            List<Dictionary<string, object>> rows = text.StartsWith("[")
                ? JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(text)
                : new List<Dictionary<string, object>> { JsonConvert.DeserializeObject<Dictionary<string, object>>(text) };
            foreach (Dictionary<string, object> item in rows)
            {
                foreach (string key in item.Keys)
                {
                    if (!table.Columns.Contains(key))
                    {
                        table.Columns.Add(key, typeof(string));
                    }
                }
            }
            foreach (Dictionary<string, object> item in rows)
            {
                DataRow row = table.NewRow();
                foreach (KeyValuePair<string, object> kv in item)
                {
                    row[kv.Key] = kv.Value == null ? "" : kv.Value.ToString();
                }
                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>
        /// 客用单模板打印：订单信息与该桌台的点菜明细
        /// </summary>
        public void KeYongDanFastReport(string orderInfoJson, string orderzhuotaiid, string type)
        {
            try
            {
                DataSet dataSet = new DataSet();
                dataSet.Tables.Add(JsonToTable(orderInfoJson, "orderInfo"));
                DataTable dishTable = ExecuteQuery("SELECT * FROM OrderZhuoTaiDish WHERE OrderZhuoTaiID = ? ORDER BY AddTime", new object[] { orderzhuotaiid }) ?? new DataTable();
                dishTable.TableName = "dishTable";
                dataSet.Tables.Add(dishTable);
                DataTable configTable = FastReportSettingUtil.GetReportSetting("keyongSettings");
                configTable.TableName = "configTable";
                dataSet.Tables.Add(configTable);
                PrintForFastReport("客用单", dataSet, new Dictionary<string, object> { { "action", type } });
            }
            catch (Exception ex)
            {
                Log.WriteLog("", "KeYongDanFastReport 错误原因:" + ex.ToString());
            }
        }

        /// <summary>
        /// 通知单模板打印：桌台、餐别与通知内容
        /// </summary>
        public void TongZhiDanFastReport(string printerID, string zhuoTaiName, string canBieName, string content)
        {
            try
            {
                DataTable baseInfo = new DataTable("baseInfo");
                baseInfo.Columns.Add("桌台", typeof(string));
                baseInfo.Columns.Add("餐别", typeof(string));
                baseInfo.Columns.Add("内容", typeof(string));
                baseInfo.Columns.Add("打印时间", typeof(string));
                baseInfo.Rows.Add(zhuoTaiName, canBieName, content, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                DataSet dataSet = new DataSet();
                dataSet.Tables.Add(baseInfo);
                PrintForFastReport("通知单", dataSet, GetPrintOptions(printerID, "print"));
            }
            catch (Exception ex)
            {
                Log.WriteLog("", "TongZhiDanFastReport 错误原因:" + ex.ToString());
            }
        }

        /// <summary>
        /// 制作单模板打印：菜品列表（JSON 数组，套餐子菜在 tcList）送到指定打印机
        /// </summary>
        public void ZhiZuoDanFastReportPrint(string printerID, string orderDishListJson)
        {
            try
            {
                DataTable dishTable = new DataTable("dishTable");
                DataTable packageTable = new DataTable("packageDishTable");
                foreach (Dictionary<string, object> dish in JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(orderDishListJson))
                {
                    object tcList = dish.ContainsKey("tcList") ? dish["tcList"] : null;
                    dish.Remove("tcList");
                    dishTable.Merge(JsonToTable(JsonConvert.SerializeObject(dish), "dishTable"));
                    if (tcList != null)
                    {
                        DataTable children = JsonToTable(JsonConvert.SerializeObject(tcList), "packageDishTable");
                        if (children.Columns.Count > 0)
                        {
                            packageTable.Merge(children);
                        }
                    }
                }
                DataSet dataSet = new DataSet();
                dataSet.Tables.Add(dishTable);
                dataSet.Tables.Add(packageTable);
                PrintForFastReport("制作单", dataSet, GetPrintOptions(printerID, "print"));
            }
            catch (Exception ex)
            {
                Log.WriteLog("", "ZhiZuoDanFastReportPrint 错误原因:" + ex.ToString());
            }
        }
    }
}
