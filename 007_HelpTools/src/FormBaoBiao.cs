/*
 * Lists historical orders for a chosen date range and deletes the ones the user keeps checked. The
 * "deviceactor" app setting picks the store: "0" uses the CanYin.db SQLite file beside the
 * executable and "1" uses the EasyDataDbContext model. Either way the first store record supplies
 * the group and store IDs, and the UIDs of local orders in the range are joined into one string.
 * Bind fetches the order list from the web handler at "defaulturl", keeps only rows whose UID
 * occurs in that string and shows them checked. The Setup button removes each checked order's rows
 * from seven history tables and then reruns the query.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using HelpTools.Manage;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Windows.Forms;

namespace HelpTools
{
    public partial class FormBaoBiao : Form
    {
        public FormBaoBiao()
        {
            InitializeComponent();
            init();
        }

        public void init()
        {
        }

        public void ShowMessage()
        {
            MessageBox.Show("调用我了");
        }

        private void btn_Query_Click(object sender, EventArgs e)
        {
            string device  = System.Configuration.ConfigurationManager.AppSettings["deviceactor"].ToString();
            // A picked day D becomes "D 00:00:00" and the end day E becomes "E 23:59:59", so both
            // whole days are covered even though the later comparisons are strict.
            string begintime = DateTime.Parse(dt_Begin.Text).ToString("yyyy-MM-dd")+" 00:00:00";
            string endtime= DateTime.Parse(dt_End.Text).ToString("yyyy-MM-dd") + " 23:59:59";
            string defaulturl = ConfigurationManager.AppSettings["defaulturl"].ToString();
            // Any value other than "0" or "1" only shows an error and queries nothing.
            if (device.Equals("0"))
            {
                initsqlite(begintime, endtime, defaulturl);
            }
            else if(device.Equals("1"))
            {
                Initsqlserver(begintime, endtime, defaulturl);
            }
            else
            {
                MessageBox.Show("参数设置有误");
            }
        }
        /// <summary>
        /// Runs two reads on separate connections: the store record first, then the orders whose
        /// AddTime lies strictly inside the range.
        /// </summary>
        public  void initsqlite(string begintime, string endtime,string defaulturl)
        {
            listOrder.Clear();
            String sql = "select * from SysStoreInfo";
            string path = Application.StartupPath + "\\CanYin.db";
            SQLiteConnection conn = new SQLiteConnection("Data Source=" + path + ";Version=3;");
            conn.Open();
            SQLiteCommand cmd = new SQLiteCommand(sql, conn);
            SQLiteDataReader sqlitereader = cmd.ExecuteReader();
            string groupid = "";
            string storeid = "";
            while (sqlitereader.Read())
            {
                groupid = sqlitereader["GroupID"].ToString();
                storeid = sqlitereader["UID"].ToString();
                // Only the first store row is used; a second row would be ignored.
                break;
            }
            sqlitereader.Dispose();
            cmd.Dispose();
            conn.Dispose();
            // storeid is still empty when SysStoreInfo has no rows, so the order query is skipped.
            if(storeid.Equals(""))
            {
                MessageBox.Show("当前没有门店信息！");
                return;
            }
            // The bounds are bound as text strings, so a row stamped exactly at the begin or end
            // time is excluded.
            String sql1 = "select * from HisOrderInfo where AddTime>@begintime and AddTime<@endtime";
            conn = new SQLiteConnection("Data Source=" + path + ";Version=3;");
            conn.Open();
            SQLiteCommand cmd1 = new SQLiteCommand(sql1, conn);
            cmd1.Parameters.AddWithValue("@begintime", begintime);
            cmd1.Parameters.AddWithValue("@endtime", endtime);
            sqlitereader = cmd1.ExecuteReader();

            // The result looks like "a,b,c," with a trailing comma; it stays empty when no order
            // is in range.
            string uids = "";
            while (sqlitereader.Read())
            {
                uids=uids+sqlitereader["UID"].ToString()+",";
            }
            sqlitereader.Dispose();
            cmd1.Dispose();
            conn.Dispose();
           
            Bind(defaulturl, uids, groupid, storeid);
        }
        /// <summary>
        /// Same flow as initsqlite, but the store record and orders come through the entity
        /// context, which is disposed at the end of the using block.
        /// </summary>
        public void Initsqlserver(string begintime, string endtime, string defaulturl)
        {
            listOrder.Clear();

            using (EasyDataDbContext db = new EasyDataDbContext())
            {
                var storeinfo = db.SysStoreInfo.FirstOrDefault();

                if (object.Equals(storeinfo, null))
                {
                    MessageBox.Show("当前没有门店信息！");
                    return;
                }


                // The query is only enumerated by the foreach below.
                var list = db.HisOrderInfo.Where(o => o.AddTime > DateTime.Parse(begintime) && o.AddTime < DateTime.Parse(endtime));
                string uids = "";
                foreach (var zTaiInfo in list)
                {
                    uids = uids + zTaiInfo.UID + ",";
                }

                Bind(defaulturl, uids, storeinfo.GroupID.ToString(), storeinfo.UID.ToString());
            }
        }

        /// <summary>
        /// The server list is the source of the rows; the local uids only decide which of them
        /// stay.
        /// </summary>
        public void Bind(String defaulturl,String uids,String groupid,String storeid)
        {
            // The request URL carries only the group and store IDs, not the dates, so the date
            // filter comes solely from uids.
            string orderstr = HttpHelper.GetResponseString(HttpHelper.CreateGetHttpResponse(defaulturl + "/QianTaiWeb/AjaxHandler.ashx?methodName=GetOrderDel&GroupID=" + groupid + "&StoreID=" + storeid + "&oldstring=1", 20000, System.String.Empty, null));
            System.Data.DataTable orderdt =ToDataTable(orderstr);
            listOrder.View = View.Details;
            listOrder.CheckBoxes = true;
            // 设置列表的各个列
            listOrder.Columns.Add("", 25, HorizontalAlignment.Left);
            // Width 0 hides this column; it holds the UID that the delete methods read back as
            // SubItems[1].
            listOrder.Columns.Add("ID", 0, HorizontalAlignment.Left);
            listOrder.Columns.Add("账单号", 150, HorizontalAlignment.Left);
            listOrder.Columns.Add("人数", 100, HorizontalAlignment.Left);
            listOrder.Columns.Add("应收", 80, HorizontalAlignment.Left);
            listOrder.Columns.Add("实收", 80, HorizontalAlignment.Left);
            listOrder.Columns.Add("结算时间", 120, HorizontalAlignment.Left);

            orderdt.Copy();
            // After RemoveAt the next row shifts into index i, so i is stepped back to check it
            // too.
            for (int i = 0; i < orderdt.Rows.Count; i++)
            {
                // This is a plain substring search in the comma-joined text, not a match against
                // whole entries.
                if (!uids.Contains(orderdt.Rows[i]["UID"].ToString()))
                {
                    orderdt.Rows.RemoveAt(i);
                    i--;
                }
            }
            orderdt.AcceptChanges();

            // 将列表绑定到数据源
            for (int i = 0; i < orderdt.Rows.Count; i++)
            {
                //添加数据
                ListViewItem listViewItem = new ListViewItem();
                // The item's own text is empty and fills SubItems[0] under the checkbox column, so
                // this UID lands at index 1 under "ID".
                listViewItem.SubItems.Add(orderdt.Rows[i]["UID"].ToString());
                listViewItem.SubItems.Add(orderdt.Rows[i]["OrderCode"].ToString());
                listViewItem.SubItems.Add(orderdt.Rows[i]["TotalPeopleNum"].ToString());
                // Both amounts must parse as decimals; for example 12.5 is shown as "12.50".
                listViewItem.SubItems.Add(decimal.Parse(orderdt.Rows[i]["OrderYuanShiMoney"].ToString()).ToString("0.00"));
                listViewItem.SubItems.Add(decimal.Parse(orderdt.Rows[i]["OrderShiJiMoney"].ToString()).ToString("0.00"));
                listViewItem.SubItems.Add(orderdt.Rows[i]["JieSuanTime"].ToString());
                // Every row starts checked, so Setup acts on all shown orders unless the user
                // unchecks some.
                listViewItem.Checked = true;
                listOrder.Items.Add(listViewItem);
            }
            listOrder.EndUpdate();
            if (orderdt.Rows.Count == 0)
            {
                MessageBox.Show("没有查询到任何数据");
            }
        }


        /// <summary>
        /// Uses the same "deviceactor" switch as the query.
        /// </summary>
        private void btn_Setup_Click(object sender, EventArgs e)
        {
            string device = System.Configuration.ConfigurationManager.AppSettings["deviceactor"].ToString();
            if (device.Equals("0"))
            {
                delsqlite();
            }
            else if (device.Equals("1"))
            {
                DelSqlServer();
            }
            else
            {
                MessageBox.Show("参数设置有误");
            }
        }

        /// <summary>
        /// Deletes each checked order by UID from HisOrderInfo and by OrderID from six child
        /// tables, all on one connection.
        /// </summary>
        public void delsqlite()
        {
            if (listOrder.CheckedItems.Count == 0)
            {
                MessageBox.Show("请选择需要上传的订单！");
                return;
            }
            string  path = Application.StartupPath + "\\CanYin.db";
            SQLiteConnection conn = new SQLiteConnection("Data Source=" + path + ";Version=3;");

            for (int i = 0; i < listOrder.CheckedItems.Count; i++)
            {
                // CheckedItems holds only checked items, so this test always passes here.
                if (listOrder.CheckedItems[i].Checked == true)
                {
                    string orderid = listOrder.CheckedItems[i].SubItems[1].Text;
                    string sql = "delete from HisOrderInfo where UID=@orderid";
                    // The connection is opened once, on the first order, and stays open for the
                    // remaining orders.
                    if(conn.State!=ConnectionState.Open)
                    {
                        conn.Open();
                    }
                    ExecuteWithOrderId(conn, sql, orderid);
                    ExecuteWithOrderId(conn, @"delete from HisOrderZhuoTai where OrderID=@orderid", orderid);
                    ExecuteWithOrderId(conn, @"delete from HisOrderZhuoTaiDish where OrderID=@orderid", orderid);
                    ExecuteWithOrderId(conn, @"delete from HisOrderTuiCaiDish where OrderID=@orderid", orderid);
                    ExecuteWithOrderId(conn, @"delete from HisOrderZengSongDish where OrderID=@orderid", orderid);
                    ExecuteWithOrderId(conn, @"delete from HisOrderJieSuan where OrderID=@orderid", orderid);
                    ExecuteWithOrderId(conn, @"delete from HisOrderZheKou where OrderID=@orderid", orderid);
                }
            }
            conn.Close();
            // Reloads the list with the current picker dates so the deleted orders disappear from
            // it.
            this.btn_Query_Click(null,null);
            MessageBox.Show("设置成功！");
        }

        private static void ExecuteWithOrderId(SQLiteConnection conn, string sql, string orderid)
        {
            SQLiteCommand cmd = new SQLiteCommand(sql, conn);
            cmd.Parameters.AddWithValue("@orderid", orderid);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Each checked order's rows in seven tables are only marked for removal inside the loop.
        /// </summary>
        public void DelSqlServer()
        {
            if (listOrder.CheckedItems.Count == 0)
            {
                MessageBox.Show("请选择需要上传的订单！");
                return;
            }

            using (EasyDataDbContext db = new EasyDataDbContext())
            {
                for (int i = 0; i < listOrder.CheckedItems.Count; i++)
                {
                    if (listOrder.CheckedItems[i].Checked == true)
                    {
                        string orderid = listOrder.CheckedItems[i].SubItems[1].Text;

                        var hisorderinfolist = db.HisOrderInfo.Where(o => o.UID.Equals(orderid));

                        db.HisOrderInfo.RemoveRange(hisorderinfolist);

                        var hisorderzhotailist = db.HisOrderZhuoTai.Where(o => o.OrderID.Equals(orderid));

                        db.HisOrderZhuoTai.RemoveRange(hisorderzhotailist);

                        var hisorderzhuotaidishlist = db.HisOrderZhuoTaiDish.Where(o => o.OrderID.Equals(orderid));

                        db.HisOrderZhuoTaiDish.RemoveRange(hisorderzhuotaidishlist);

                        var hisordertuicaidishlist = db.HisOrderTuiCaiDish.Where(o => o.OrderID.Equals(orderid));

                        db.HisOrderTuiCaiDish.RemoveRange(hisordertuicaidishlist);

                        var hisorderzengsongdishlist = db.HisOrderZengSongDish.Where(o => o.OrderID.Equals(orderid));

                        db.HisOrderZengSongDish.RemoveRange(hisorderzengsongdishlist);

                        var hisorderjiesuanlist = db.HisOrderJieSuan.Where(o => o.OrderID.Equals(orderid));

                        db.HisOrderJieSuan.RemoveRange(hisorderjiesuanlist);

                        var hisorderzhoukoulist = db.HisOrderZheKou.Where(o => o.OrderID.Equals(orderid));

                        db.HisOrderZheKou.RemoveRange(hisorderzhoukoulist);

                    }
                }

                // All marked rows for all checked orders are written in this one call.
                db.SaveChanges();
            }
            // The context is already disposed here; the refresh opens its own through the query
            // path.
            this.btn_Query_Click(null, null);
            MessageBox.Show("设置成功！");
        }

        /// <summary>
        /// 将JSON格式的字符串转为DataTable
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static DataTable ToDataTable(string json)
        {
            // Expects a JSON array of objects and makes one row per object.
            DataTable dataTable = new DataTable();  //实例化
            try
            {
                // A null result or any exception in the steps below lands in the empty catch,
                // which returns whatever table has been built so far, possibly with no columns.
                ArrayList arrayList = JsonTool.Deserialize<ArrayList>(json);
                if (arrayList.Count > 0)
                {
                    foreach (Dictionary<string, object> dictionary in arrayList)
                    {
                        // An object with no keys ends the conversion, dropping it and every later
                        // object.
                        if (dictionary.Keys.Count<string>() == 0)
                        {
                            return dataTable;
                        }
                        // Columns come only from the first object's keys, typed by its values; a
                        // null value there makes GetType throw, and a later object with an extra
                        // key throws in the loop below.
                        if (dataTable.Columns.Count == 0)
                        {
                            foreach (string current in dictionary.Keys)
                            {
                                dataTable.Columns.Add(current, dictionary[current].GetType());
                            }
                        }
                        DataRow dataRow = dataTable.NewRow();
                        foreach (string current in dictionary.Keys)
                        {
                            dataRow[current] = dictionary[current];
                        }
                        dataTable.Rows.Add(dataRow);
                    }
                }
            }
            catch
            {
            }
            return dataTable;
        }
    }
}
