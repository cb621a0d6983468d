/*
 * Brings the live database schema up to a standard schema read from patches/StandardData.xml. The
 * live schema comes from the IDataComparison that ComparisonFactory picks from
 * DataManager.UsingSqlServer. Missing tables become CREATE TABLE statements and missing columns
 * become ADD COLUMN statements; on SQL Server, differing types, lengths and defaults also produce
 * ALTER statements. All statements run in one transaction under DataManager's shared lock, and any
 * failure rolls the whole batch back. Progress goes through OnParseProgress, and the factory cache
 * is cleared on every exit so the next run picks its builder again.
 */
using Com.Dalvedex.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;

namespace Com.Dalvedex.Business.Comparison
{
    public class DataComparison
    {
        /// <summary>
        /// Raised only when DataComparisonByTable is called with isShowMes true and a handler is
        /// attached.
        /// </summary>
        public event ParseProgress OnParseProgress;

        /// <summary>
        /// 根据xml文件获取标准表结构
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private Dictionary<string, List<DataColumns>> GetDataTablesByXml(string fileName)
        {
            // Expects a root Tables element whose children carry a name attribute and whose first
            // child holds column nodes with name, dataType, length, Scale, PrimaryKey, isnullable
            // and DefaultValue attributes. A missing attribute throws when its Value is read. A
            // duplicate trimmed table name makes Dictionary.Add throw.
            Dictionary<string, List<DataColumns>> dic = new Dictionary<string, List<DataColumns>>();
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities referenced by
                // the file.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(fileName);

                // Matches only a root element named Tables; any other root yields an empty
                // dictionary, so nothing is compared.
                var xnTables = xmlDoc.SelectSingleNode("Tables");
                if (xnTables != null)
                {
                    foreach (XmlNode item in xnTables.ChildNodes)
                    {
                        // Children with a blank name are skipped rather than added under an empty
                        // key.
                        if (!string.IsNullOrWhiteSpace(item.Attributes["name"].Value))
                        {
                            List<DataColumns> dt = new List<DataColumns>();
                            foreach (XmlNode columns in item.FirstChild.ChildNodes)
                            {
                                dt.Add(new DataColumns
                                {
                                    ColumnName = columns.Attributes["name"].Value,
                                    DataType = columns.Attributes["dataType"].Value,
                                    Length = columns.Attributes["length"].Value,
                                    Scale = columns.Attributes["Scale"].Value,
                                    PrimaryKey = columns.Attributes["PrimaryKey"].Value,
                                    IsNullable = columns.Attributes["isnullable"].Value,
                                    DefaultValue = columns.Attributes["DefaultValue"].Value
                                });
                            }
                            dic.Add(item.Attributes["name"].Value.Trim(), dt);
                        }
                    }
                }
                return dic;
            }
            catch (Exception ex)
            {
                Log.WriteLog($"读取标准数据库出错：{ex.Message}");
                // The error is logged here, then surfaces as the message returned by
                // DataComparisonByTable's outer catch.
                throw ex;
            }
            finally
            {
            }
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="path">相对路径</param>
        /// <param name="fileName">存储文件名称</param>
        /// <returns></returns>
        public void DownLoad(string path, string fileName)
        {
            // The base address comes from the local "defaulturl" setting, and path is appended to
            // it as plain text.
            string url = Settings.GetLocalSetting("defaulturl", "http://test.example");
            Stream streamResponse = null;
            try
            {
                WebRequest req = WebRequest.Create(url + path);
                WebResponse res = req.GetResponse();
                streamResponse = res.GetResponseStream();
                // A file is written only when the server reports a positive length, so a response
                // with no Content-Length (-1) or an empty one leaves no file. Errors are logged,
                // not thrown, so the caller cannot tell that the download failed.
                if ((int)res.ContentLength > 0)
                {
                    // Creates the target folder first so the FileStream can open the file.
                    Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                    FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);
                    streamResponse.CopyTo(fs);
                    fs.Close();
                    fs.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("DataComparison DownLoad():\r\n" + ex.ToString());
            }
            finally
            {
                // 关闭响应流，释放到服务器的连接
                streamResponse?.Close();
            }
        }

        /// <summary>
        /// A parameterless entry point suitable for a thread start; it turns progress on and
        /// discards the returned message.
        /// </summary>
        public void DataComparisonByTableAndThread()
        {
            DataComparisonByTable(true);
        }

        /// <summary>
        /// Returns an empty string when the schema already matches or the upgrade succeeds;
        /// otherwise it returns error text with one line per failure.
        /// </summary>
        public string DataComparisonByTable(bool isShowMes = false)
        {
            string mes = "";
            // Folding the handler check into the flag lets the later progress calls test isShowMes
            // alone.
            isShowMes = isShowMes && OnParseProgress != null;
            try
            {
                // Switches to forward slashes on Unix so the same relative location resolves on
                // both platforms.
                string filePath = Settings.ApplicationRootPath + "\\patches\\StandardData.xml";

                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    filePath = Settings.ApplicationRootPath + "/patches/StandardData.xml";
                }
                Dictionary<string, List<DataColumns>> dtINXml = GetDataTablesByXml(filePath);
                if (isShowMes && OnParseProgress != null)
                {
                    // The first report carries the number of standard tables as its total.
                    OnParseProgress(dtINXml.Count, 0, false, $"正在进行数据库比对中。。。");
                }
                IDataComparison comp;
                bool isSqlServer = DataManager.UsingSqlServer;
                if (isSqlServer)
                {
                    comp = ComparisonFactory.GetComparisonManager(E_DataSource.SQLSERVER);
                }
                else
                {
                    comp = ComparisonFactory.GetComparisonManager(E_DataSource.SQLITE);
                }
                // Table names are matched with the dictionary's default comparer and column names
                // with ==, both ordinal and case-sensitive, so a difference in case counts as a
                // missing table or column.
                var dtInDatabase = comp.GetTableInfo();
                List<string> lstSql = new List<string>();
                int total = dtINXml.Count;
                int current = 0;
                foreach (var item in dtINXml)
                {
                    string PrimaryKeyName = "";
                    if (dtInDatabase.ContainsKey(item.Key)) //有此表
                    {
                        foreach (var column in item.Value)
                        {
                            //比对列
                            if (dtInDatabase[item.Key].Any(x => x.ColumnName == column.ColumnName))
                            {
                                //有此列
                                var dr = dtInDatabase[item.Key].Where(x=>x.ColumnName == column.ColumnName).FirstOrDefault();

                                // For SQLite, only missing tables and columns are handled. Columns
                                // in the database that are absent from the XML are never dropped.
                                if (isSqlServer)
                                {
                                    // The type is compared case-insensitively, but the length is
                                    // compared as exact text. For example, XML length "50" against
                                    // catalog length "100" produces an ALTER COLUMN.
                                    if (!column.DataType.ToLower().Equals(dr.DataType.ToLower()) || !column.Length.Equals(dr.Length))//若数据类型或长度不一致则更改
                                    {
                                        lstSql.Add(comp.GetUpdateLenByColumn(item.Key, column, dr));
                                    }
                                    // Defaults are compared as exact text, so the XML must hold
                                    // the same text the catalog stores. The old constraint is
                                    // dropped by its DLName before the new one is added, because a
                                    // column can hold only one default constraint.
                                    if (!column.DefaultValue.Equals(dr.DefaultValue))
                                    {
                                        if (!string.IsNullOrWhiteSpace(dr.DefaultValue))
                                        {
                                            lstSql.Add(comp.GetDelConstraintByTable(item.Key, dr.DLName));
                                        }
                                        if (!string.IsNullOrWhiteSpace(column.DefaultValue))
                                        {
                                            lstSql.Add(comp.GetDefaultByColumn(item.Key, column.DefaultValue, dr.ColumnName));
                                        }
                                    }
                                }
                            }
                            else //无此列
                            {
                                lstSql.Add(comp.GetAddColumnByTable(item.Key, column));
                            }
                        }

                        if (!string.IsNullOrWhiteSpace(PrimaryKeyName))
                        {
                            lstSql.Add(comp.GetAddPrimaryKeyByTable(item.Key, PrimaryKeyName.Substring(0, PrimaryKeyName.Length - 1)));
                        }
                    }
                    else
                    {
                        // The builder's list puts CREATE TABLE first, followed by that table's
                        // default constraints.
                        lstSql.AddRange(comp.GetCreateTableSql(item.Key, item.Value));
                    }
                    current = current + 1;
                }
                
                if (isShowMes)
                {
                    // isFinish is true here only when there is nothing to run, so the caller can
                    // stop waiting at this point.
                    OnParseProgress(0, 0, lstSql.Count == 0, lstSql.Count == 0 ? $"数据库已是最新！" : "正在升级数据库。。。");
                }
                string strCol = "";
                if (lstSql.Count > 0)
                {
                    // From here on, progress totals count SQL statements instead of tables.
                    total = lstSql.Count;
                    // The shared DataManager lock keeps other transactional work off the
                    // connection while the batch runs.
                    lock (DataManager.GetLockedTransObject())
                    {
                        System.Data.IDbConnection idbConnection = null;
                        System.Data.IDbTransaction dbTransaction = null;
                        System.Data.IDbCommand cmd = null;
                        try
                        {
                            idbConnection = DataManager.Instance.GetConnection();
                            dbTransaction = idbConnection.BeginTransaction();
                            cmd = idbConnection.CreateCommand();
                            cmd.Transaction = dbTransaction;
                            // Statements run in list order, which keeps each DROP CONSTRAINT ahead
                            // of the ADD CONSTRAINT that replaces it.
                            for (int i = 0; i < lstSql.Count; i++)
                            {
                                // On a false result, the code rolls back, closes the connection
                                // and returns the failing statement as the message. The finally
                                // block still runs after the return; cmd was set to null so it is
                                // not disposed twice.
                                if (!DataManager.Instance.ExecuteNonQuery(cmd, lstSql[i]))
                                {
                                    if (!Equals(null, dbTransaction))
                                    {
                                        dbTransaction.Rollback();
                                    }
                                    if (!Equals(null, cmd))
                                    {
                                        cmd.Dispose();
                                        cmd = null;
                                    }
                                    DataManager.Instance.CloseConnection(idbConnection);
                                    ComparisonFactory.ClearInstance();
                                    mes = mes + "执行出错：" + lstSql[i] + "\r\n";
                                    if (isShowMes)
                                    {
                                        OnParseProgress(total, 0, false, $"执行出错：{lstSql[i]}");
                                    }
                                    return mes;
                                }
                                if (isShowMes)
                                {
                                    // Reports the zero-based index of the statement that just
                                    // succeeded.
                                    OnParseProgress(total, i, false, "");
                                }
                            }

                            if (!Equals(null, dbTransaction))
                            {
                                // The commit is reached only after every statement has returned
                                // true, so the schema changes all at once or not at all.
                                dbTransaction.Commit();
                            }
                            if (isShowMes)
                            {
                                OnParseProgress(total, 0, true, $"升级成功！");
                            }
                        }
                        catch (Exception ex)
                        {
                            // Exceptions from BeginTransaction, a statement or Commit also roll
                            // back and turn into an error message rather than propagating.
                            if (!Equals(null, dbTransaction))
                            {
                                dbTransaction.Rollback();
                            }
                            mes = mes + $"升级数据库出错：{ex.Message}" + "\r\n";
                            if (isShowMes)
                            {
                                OnParseProgress(total, 0, false, $"升级数据库出错：{ex.Message}");
                            }
                            Log.WriteLog("DataManager ExecuteNonQuery(IDbCommand cmd, string strSql, dynamic args):" + ex.ToString()
                                + "\r\n" + strCol);
                        }
                        finally
                        {
                            if (!Equals(null, cmd))
                            {
                                cmd.Dispose();
                            }
                            DataManager.Instance.CloseConnection(idbConnection);
                            ComparisonFactory.ClearInstance();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // This catch covers XML and catalog-query failures, so the method never throws and
                // reports through its return value instead.
                mes = mes + $"比对数据库出错：{ex.Message}" + "\r\n";
                if (isShowMes)
                {
                    OnParseProgress(0, 0, false, $"比对数据库出错：{ex.Message}");
                }
                Log.WriteLog($"比对数据库出错：{ex.ToString()}");
            }
            finally
            {
                // Runs on every path, including the early return, so the next call chooses its
                // builder afresh.
                ComparisonFactory.ClearInstance();
            }
            return mes;
        }

        /// <summary>
        /// nTotal and nCurrent are counts for a progress display, isFinish marks the end, and mess
        /// is the text to show.
        /// </summary>
        public delegate void ParseProgress(int nTotal, int nCurrent, bool isFinish = false, string mess = "");
    }
}
