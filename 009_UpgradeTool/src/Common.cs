/*
 * Supplies shared helpers for picking a server address, opening the local SQLite or configured SQL
 * Server database, running SQL against it, converting text to and from GB18030 Base64, and sending
 * HTTP GET requests. Every database choice goes through usingSqlServer, which rereads the
 * deviceactor setting on each access, so GetConnection, ChangeSql and CreateDataAdapter all follow
 * the same flag. A query flows from executeQueryReturnTable or GetDataSet to a connection from
 * GetConnection, through ChangeSql and placeholder binding in executeQuery, and into a DataSet
 * filled by CreateDataAdapter. The connection is then closed in a finally block. The query and
 * HTTP helpers log failures through Log.WriteLog and return null or false instead of throwing.
 */
using System;
using System.Text;
using System.Net;
using System.Windows.Forms;
using System.Configuration;
using System.Runtime.CompilerServices;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Data;
using System.Threading;

namespace UpgradeTool
{
    /// <summary>
    /// 公用类
    /// </summary>
    public class Common
    {
        /// <summary>
        /// v2加密配置
        /// </summary>
        const string v2Url = "B61EBD5F695B4BF7E9DF4596178449A3A4B6252ED1CF1D7C94987E7702A656E95F2967252B5D24C987F6C3F4D2221C168D3BED9BA7E7DFBCF83BCA61F57C2554FC52C2FB7C86BB98562FCBA7E90D2212C9EF4B38F1CCAB59EEF32711AB9272FFD0FDADC5750B00097D015415622A41B81C97EAA59AF4DF9250392CDE9801DA6E";
        /// <summary>
        /// v3加密配置
        /// </summary>
        const string v3Url = "41BC78868CDCB2DF634C420131CA32FDFDEC9386FDE63C91090DC04962934C8AF0382E31704AB6C98F4731459332597A1012752CA2708CF5D729BD8A695D49123987045F046CC136D9278C3A086B589E47F3176AFA33CEBE64A88E1B4FE80643FC5EEC28BDE1DBE0F724BDF0A6BCB215E2147879A97FD7E08D0E748E147B60C1";
        /// <summary>
        /// v5加密配置
        /// </summary>
        const string v5Url = "3BF2C06E6DDD2D69BA63DF46193CB58068549B863B2CADF754E2B811ADD169F0CAF5254B2D38D2A2A5947F4FF0176270C65B2851AEDC0EF01F693BF0D6CAB8452EA990BEF41080C69F79A376BDCDC95E2160B86CB99C49D918F311F15673ADB130192590156856F188E3E524D2105EC1EBA015EC493B394A934D135478AE0E15";
        /// <summary>
        /// testv2加密
        /// </summary>
        const string testv2Url = "1CA6D8120291761DA5F7D83AE9EB2307B8545D73D75B40CB53B40B2719F4827104130C6CA6E041DF6A97E8902F0F56168CADCFA26AD681FECDA471F40774A98D1DEAC585858641CFF5C85D6311462E9E9B75AE634E0DDA193013AB82323149A0CFEE45D6E0E269F4D4733BF99E22DE3A839AD1A5D8E990E47C234E0E40C5FEB4";
        /// <summary>
        /// demov2加密
        /// </summary>
        const string demov2Url = "2EA1C71575D484B022BB55F98D5CC059AB62076009311F4FF710A5C97076BAACCF2D4999590BD4045C883CC9BA84F24CF1FCF9B3D29B58CD344829DAD2DAF0A11C172AACE9F70D46CBC996C4FA4E77A38EF9D3549E0B306CA42E2927DECC99CB64B01591BCA3E601C5FB9EDFB93D0F64E3454330CC4EF22827927B647B7BF6B7";

        /// <summary>
        /// 获取默认服务器站点地址
        /// </summary>
        public static string DefaultUrl
        {
            // The setting is compared with five fixed hex constants. A match maps to a fixed
            // server address, and any other non-empty value is returned as it stands, so a full
            // address can also be written straight into the setting.
            get
            {
                // Trimming before the checks lets a value with stray spaces or a trailing newline
                // still match a constant, while the comparison itself stays case-sensitive.
                string defaultUrl = getLocalSettings("defaulturl", "");
                defaultUrl = defaultUrl.Trim();
                // An empty or missing setting falls back to the same address that the v2Url
                // constant maps to.
                if (string.IsNullOrEmpty(defaultUrl))
                {
                    return "https://v2.vendor.example";
                }
                else if (defaultUrl == v2Url)
                {
                    return "https://v2.vendor.example";
                }
                else if (defaultUrl == v3Url)
                {
                    return "https://v3.vendor.example";
                }
                else if (defaultUrl == v5Url)
                {
                    return "https://v5.vendor.example";
                }
                else if (defaultUrl == testv2Url)
                {
                    return "http://testv2.vendor.example";
                }
                else if (defaultUrl == demov2Url)
                {
                    return "http://demov2.vendor.example";
                }
                else
                {
                    return defaultUrl;
                }
            }
        }

        /// <summary>
        /// 获取本地配置值
        /// </summary>
        /// <param name="name">参数名</param>
        /// <param name="defaultValue">默认值</param>
        /// <returns></returns>
        public static string getLocalSettings(string name, string defaultValue)
        {
            // All local settings come from the "Setting" section through IniFile.Instance, and
            // defaultValue is handed through unchanged to GetIniValue.
            return IniFile.Instance.GetIniValue("Setting",name, defaultValue);
        }

        /// <summary>
        /// 获取SQLite数据库连接对象
        /// </summary>
        /// <returns></returns>
        public static SQLiteConnection GetSQLiteConnection()
        {
            // 定义数据库文件路径
            string databasePath = Application.StartupPath + "\\CanYin.db";

            // A missing CanYin.db beside the executable gives null instead of an empty new
            // database. GetDataSet checks for that null, while executeQueryReturnTable relies on
            // its catch block.
            if (!System.IO.File.Exists(databasePath))
            {
                return null;
            }
            // 创建一个新的SQLite数据库
            SQLiteConnection conn = new SQLiteConnection();
            // The builder produces the connection string with Journal Mode set to WAL, which lets
            // readers proceed while a writer is active.
            SQLiteConnectionStringBuilder sb = new SQLiteConnectionStringBuilder();
            // 设置数据库文件路径
            sb.DataSource = databasePath;
            //使用wal模式保证并发读写效率
            sb.JournalMode = SQLiteJournalModeEnum.Wal;
            conn.ConnectionString = sb.ToString();
            // The connection is returned already open, so the caller owns it and must close it, as
            // the query helpers here do in their finally blocks.
            conn.Open();
            return conn;
        }
        /// <summary>
        /// 获取SQLServer数据库连接对象
        /// </summary>
        /// <returns></returns>
        public static SqlConnection GetSQLServerConnection()
        {
            // The connection string comes verbatim from the dbconnection setting. An empty or
            // invalid string, or an unreachable server, makes the constructor or Open throw to the
            // caller.
            SqlConnection conn = new SqlConnection(getLocalSettings("dbconnection", ""));
            conn.Open();
            return conn;
        }

        /// <summary>
        /// 获取数据库连接
        /// </summary>
        /// <returns></returns>
        public static IDbConnection GetConnection()
        {
            //SQLite连接
            if (!usingSqlServer)
            {
                // Either branch returns an open connection, except for null when the SQLite file
                // is missing.
                return GetSQLiteConnection();
            }
            //SQLServer连接
            else
            {
                return GetSQLServerConnection();
            }
        }

        /// <summary>
        /// 当前是否是SQLServer数据库
        /// </summary>
        public static bool usingSqlServer
        {
            get
            {
                // Only the exact text "1" selects SQL Server; "0", any other value or an absent
                // key selects SQLite. The INI file is read on every access, so a changed setting
                // takes effect on the next call.
                if (getLocalSettings("deviceactor", "0").Equals("1"))
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// 把sql转换成服务器端可执行的SQL
        /// </summary>
        /// <param name="strSql"></param>
        public static void ChangeSql(ref string strSql)
        {
            // For SQL Server this rewrites SQLite function spellings, and for SQLite it strips
            // table hints. Matching is case-sensitive, so only the all-lower and all-upper
            // spellings are touched. Example: "select ifnull(a,0), count() from t" becomes "select
            // ISNULL(a,0), Count(*) from t".
            if (usingSqlServer)
            {
                //IFNULL  =》 ISNULL
                if (strSql.IndexOf("IFNULL") > -1)
                {
                    strSql = strSql.Replace("IFNULL", "ISNULL");
                }
                if (strSql.IndexOf("ifnull") > -1)
                {
                    strSql = strSql.Replace("ifnull", "ISNULL");
                }
                //Count() =》 Count(*)
                if (strSql.IndexOf("Count()") > -1 || strSql.IndexOf("count()") > -1)
                {
                    strSql = strSql.Replace("Count()", "Count(*)");
                    strSql = strSql.Replace("count()", "Count(*)");
                }
                //substr =》 SUBSTRING
                if (strSql.IndexOf("substr") > -1 || strSql.IndexOf("SUBSTR") > -1)
                {
                    // All substring spellings are first folded to SUBSTR, so the final
                    // SUBSTR-to-SUBSTRING pass cannot act on an existing "substring". Without this
                    // line, "substring(x,1,2)" would become "SUBSTRing" and then "SUBSTRINGing";
                    // with it, the result is "SUBSTRING(x,1,2)".
                    strSql = strSql.Replace("substring", "SUBSTR").Replace("SUBSTRING", "SUBSTR");
                    strSql = strSql.Replace("substr", "SUBSTR");
                    strSql = strSql.Replace("SUBSTR", "SUBSTRING");
                }
                //length =》 LEN
                if (strSql.IndexOf("length") > -1 || strSql.IndexOf("LENGTH") > -1)
                {
                    // Example: "where length(name) > 3" becomes "where LEN(name) > 3".
                    strSql = strSql.Replace("length", "LEN");
                    strSql = strSql.Replace("LENGTH", "LEN");
                }
            }
            else
            {
                // SQLite has no table hints, so "with(nolock)" is replaced by a single space. For
                // example, "from t with(nolock) where" becomes "from t   where".
                if (strSql.IndexOf("with(nolock)") > -1)
                {
                    strSql = strSql.Replace("with(nolock)", " ");
                }
                if (strSql.IndexOf("WITH(NOLOCK)") > -1)
                {
                    strSql = strSql.Replace("WITH(NOLOCK)", " ");
                }
            }
        }
        /// <summary>
        /// 创建数据库对象cmd
        /// </summary>
        /// <param name="cmd">IDbCommand</param>
        /// <param name="strSql">strSql</param>
        public static bool ExecuteNonQuery(IDbCommand cmd, string strSql)
        {
            try
            {
                // The caller supplies the command, so opening and closing its connection and any
                // transaction is left to the caller; this method only converts the text and runs
                // it.
                ChangeSql(ref strSql);
                cmd.CommandText = strSql;
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception ex)
            {
                // The logged SQL is the converted text, which is what was actually sent.
                Log.WriteLog("Common execute(IDbCommand cmd, string strSql):strSql:" + strSql + "\r\n" + ex.ToString());

                return false;
            }
        }

        /// <summary>
        /// 带参数的mssql命令
        /// </summary>
        /// <param name="strSql">strSql</param>
        /// <param name="args">可变数量参数</param>
        /// <returns></returns>
        public static DataTable executeQueryReturnTable(string strSql, dynamic args)
        {
            IDbConnection con = null;
            try
            {
                // If GetConnection returns null because the SQLite file is missing, CreateCommand
                // throws, and the catch logs it and returns null.
                con = Common.GetConnection();
                return executeQuery(con.CreateCommand(), strSql, args);
            }
            catch (Exception ex)
            {
                Log.WriteLog("DataManager executeQueryReturnTable(string strSql, dynamic args):strSql:" + strSql + "\r\n" + ex.ToString());
                return null;
            }
            finally
            {
                // This runs whether the query succeeded or not, so the connection is closed even
                // when null is returned.
                if (!Equals(con, null))
                {
                    con.Close();
                }
            }
        }

        /// <summary>
        /// 创建数据库对象cmd
        /// </summary>
        /// <param name="cmd">IDbConnection</param>
        /// <param name="strSql">strSql</param>
        /// <param name="args">array参数</param>
        public static DataTable executeQuery(IDbCommand cmd, string strSql, dynamic args)
        {
            try
            {
                ChangeSql(ref strSql);
                cmd.Parameters.Clear();
                // Placeholders are positional '?' marks, and each one is replaced by a named
                // parameter @P0, @P1 and so on.
                if (!Equals(args, null))
                {
                    // Example: "select * from t where a=? and b=?" with args {5, "x"} splits into
                    // three pieces. The first two pieces get "@P0" and "@P1" appended, and joining
                    // them with spaces gives "select * from t where a=@P0  and b=@P1 ".
                    string[] ret = strSql.Split('?');
                    // If the number of '?' marks differs from the number of args, the method
                    // returns null without logging. args is dynamic, so it must expose Length and
                    // an indexer, as an array does.
                    if (ret.Length != args.Length + 1)
                    {
                        return null;
                    }
                    for (int i = 0; i < args.Length; i++)
                    {
                        // The last piece never gets a name appended, because args.Length marks
                        // separate args.Length + 1 pieces.
                        ret[i] += "@P" + i;
                        IDbDataParameter param = cmd.CreateParameter();
                        param.ParameterName = "@P" + i;
                        param.Value = args[i];
                        cmd.Parameters.Add(param);
                    }
                    cmd.CommandText = string.Join(" ", ret);
                }
                else
                {
                    cmd.CommandText = strSql;
                }
                DataSet dataSet = new DataSet();
                // The adapter type must match the command's provider, and CreateDataAdapter
                // chooses it by the same usingSqlServer flag that chose the connection.
                CreateDataAdapter(cmd).Fill(dataSet);
                // Only the first result table is returned. A statement that yields no result set
                // leaves Tables empty, so this index throws and the catch returns null.
                return dataSet.Tables[0];
            }
            catch (Exception ex)
            {
                Log.WriteLog("Common executeQuery(IDbCommand cmd, string strSql, dynamic args):" + ex.ToString() + "\r\n" + strSql);
                return null;
            }
        }
        /// <summary>
        /// 获取数据库适配器对性
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public static IDataAdapter CreateDataAdapter(IDbCommand cmd)
        {
            //SQLite
            if (!usingSqlServer)
            {
                // The as cast yields null if the command is not a SQLiteCommand, so the command
                // must come from a connection of the flagged kind.
                return new SQLiteDataAdapter(cmd as SQLiteCommand);
            }
            //SQLServer
            else
            {
                return new SqlDataAdapter(cmd as SqlCommand);
            }
        }

        /// <summary>
        /// 获取DataSet
        /// </summary>
        /// <param name="strSql"></param>
        /// <returns></returns>
        public static DataSet GetDataSet(string strSql)
        {
            IDbConnection con = null;
            try
            {
                con = Common.GetConnection();
                // This guards the missing-SQLite-file case and returns null before any command is
                // created.
                if (Equals(null, con))
                {
                    return null;
                }
                IDbCommand cmd = con.CreateCommand();
                // The text is used as given, without ChangeSql, so it must already be valid for
                // whichever database is active.
                cmd.CommandText = strSql;
                DataSet ds = new DataSet();

                CreateDataAdapter(cmd).Fill(ds);
                return ds;
            }
            catch (Exception ex)
            {
                Log.WriteLog("Common GetDataSet():" + ex.ToString() + "\r\n" + strSql);
                return null;
            }
            finally
            {
                if (!Equals(con, null))
                {
                    con.Close();
                }
            }
        }

        /// <summary>
        /// GB18030转Base64
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static string encodeBase64(string code)
        {
            string encode = "";
            // GB18030 encodes ASCII characters as one byte and common Chinese characters as two,
            // so the Base64 result must be decoded with the same encoding, as decodeBase64 does.
            byte[] bytes = Encoding.GetEncoding("GB18030").GetBytes(code);
            try
            {
                encode = Convert.ToBase64String(bytes);
            }
            catch
            {
                encode = code;
            }
            return encode;
        }
        /// <summary>
        /// Base64转GB18030字符串
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static string decodeBase64(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                return "";
            }
            string decode = "";
            // Malformed Base64 makes FromBase64String throw a FormatException to the caller,
            // because this call sits before the try block.
            byte[] bytes = Convert.FromBase64String(code);
            try
            {
                decode = Encoding.GetEncoding("GB18030").GetString(bytes);
            }
            catch
            {
                decode = code;
            }
            return decode;
        }

        /// <summary>
        /// Get请求
        /// </summary>
        /// <param name="url">要请求的Url</param>
        /// <returns></returns>
        public static ResponsedResult GetHttp(string url)
        {
            ResponsedResult responstr = new ResponsedResult();

            try
            {
                // The url must be absolute. Create throws for a malformed one, and the general
                // catch turns that into errorInfo.
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
                request.ContentType = "application/json";
                request.Method = "GET";
                // Timeout is in milliseconds, so the request gives up after 20 seconds with a
                // WebException.
                request.Timeout = 20000;
                string responseText = string.Empty;

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // On 200 the body is read as UTF-8 and stored in value as a string. Any other
                    // status that reaches this check leaves value empty and puts the numeric code
                    // in errorInfo.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (System.IO.StreamReader stream = new System.IO.StreamReader(response.GetResponseStream(), Encoding.UTF8))
                        {
                            responseText = stream.ReadToEnd().ToString();
                        }
                        responstr.result = true;
                        responstr.value = responseText;
                    }
                    else
                    {
                        responstr.result = false;
                        responstr.errorInfo = "服务器响应状态码：" + (int)response.StatusCode;
                    }
                }
            }
            catch (WebException ex)
            {
                string responseText = "";
                // A WebException that carries a response, such as a 404 or 500, supplies the
                // server's body as errorInfo. Without one, as on a timeout or name-resolution
                // failure, errorInfo stays empty.
                if (!Equals(null, ex.Response))
                {
                    using (System.IO.StreamReader backchunk = new System.IO.StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8))
                    {
                        responseText = backchunk.ReadToEnd();
                    }
                }
                responstr.result = false;
                responstr.errorInfo = responseText;
                Log.WriteLog("Common DeleteHttp():\r\n" + ex.ToString());
            }
            catch (Exception ex)
            {
                // Any other failure is logged together with the url, and its message becomes
                // errorInfo.
                Log.WriteLog("Common GetHttp():\r\n" + ex.ToString() + "\r\nurl:" + url);
                responstr.result = false;
                responstr.errorInfo = ex.Message;
            }
            return responstr;
        }

    }
}
