using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using Com.Dalvedex.Common;
using Newtonsoft.Json.Linq;

namespace Com.Dalvedex.Business
{
    /// <summary>
    /// 微信账单处理：服务器上的微信点餐账单写入本地、桌边付结算、微信预订提醒
    /// 账单 XML 每个子节点名为表名（OrderInfo、OrderZhuoTai、OrderZhuoTaiDish、OrderPackageDishDetail、OrderJieSuan...），内容为该表行的 JSON 数组
    /// </summary>
    public class WeiXinOrderHandler : WebOrderHandler
    {
        public static WeiXinOrderHandler Instance { get; } = new WeiXinOrderHandler();

        /// <summary>
        /// 处理出错、待重试的账单（账单ID → 账单XML）
        /// </summary>
        private readonly ConcurrentDictionary<string, string> failedOrders = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// 收到桌边付结算、尚未结账的账单
        /// </summary>
        private static readonly ConcurrentDictionary<string, DateTime> paidOrders = new ConcurrentDictionary<string, DateTime>();

        protected WeiXinOrderHandler()
        {
        }

        /// <summary>
        /// 记录需店员确认的账单（HandlingWeiXinOrder），并通知服务器已收到
        /// </summary>
        public override void RecordNeedConfirmOrder(XmlNode root)
        {
            var orderKey = root.Name.Replace("WX", "").Replace("KB", "");
            var tables = ReadTables(root.ChildNodes);
            var orderInfo = FirstRow(tables, "OrderInfo");
            var orderZhuoTai = FirstRow(tables, "OrderZhuoTai") ?? new Dictionary<string, object>();
            var exist = DataManager.Instance.ExecuteQueryReturnTable("SELECT UID FROM HandlingWeiXinOrder WHERE OrderID = ?", new object[] { orderKey });
            if (exist != null && exist.Rows.Count <= 0)
            {
                var now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                var row = new Dictionary<string, object>
                {
                    ["UID"] = CommonTool.GetGuid(),
                    ["StoreID"] = UserManager.CurrentStoreID,
                    ["OrderID"] = orderKey,
                    ["OrderCode"] = Value(orderInfo, "OrderCode"),
                    ["TotalPeopleNum"] = Convert.ToInt32(Value(orderInfo, "TotalPeopleNum", 0)),
                    ["Status"] = 0,
                    ["ZhuoTaiID"] = GetZhuoTaiID(root.ChildNodes),
                    ["ZhuoTaiName"] = Value(orderZhuoTai, "ZhuoTaiName"),
                    ["OrderMoney"] = Convert.ToDecimal(Value(orderInfo, "OrderShiJiMoney", 0)),
                    ["MemberID"] = Value(orderInfo, "MemberID"),
                    ["MemberName"] = Value(orderInfo, "MemberName"),
                    ["OrderDetail"] = root.OuterXml,
                    ["AddTime"] = now,
                    ["AddUser"] = UserManager.CurrentUserID,
                    ["UpdateTime"] = now,
                    ["UpdateUser"] = UserManager.CurrentUserID
                };
                if (!DataManager.Instance.Insert("HandlingWeiXinOrder", new[] { JsonTool.Serialize(row) }))
                {
                    return;
                }
                DesktopInterop.ShowToast("您有新的微信账单待确认：" + row["ZhuoTaiName"]);
            }
            UpdateOrderFromServer(GetServerOrderKey(orderKey, root.ChildNodes));
        }

        /// <summary>
        /// 把服务器账单写入本地：桌台未开台时新建账单，已开台时菜品加到该桌账单；需要时送单、打印，已全额支付的账单直接结账
        /// </summary>
        public override bool HandleOrderData(string orderid, E_GETWEBORDER_MANNER manner, XmlNodeList nodes, bool needSongDan, bool isFromConfirmed)
        {
            var serverKey = GetServerOrderKey(orderid, nodes);
            try
            {
                if (JudgeWeiXinOrder(serverKey))
                {
                    UpdateOrderFromServer(serverKey);
                    return true;
                }

                var tables = ReadTables(nodes);
                var orderInfo = FirstRow(tables, "OrderInfo");
                var orderZhuoTai = FirstRow(tables, "OrderZhuoTai");
                var dishes = Rows(tables, "OrderZhuoTaiDish");
                var packageDishes = Rows(tables, "OrderPackageDishDetail");
                var jieSuans = Rows(tables, "OrderJieSuan");

                string errorMessage;
                if (!JudgePackageDish(dishes, packageDishes, out errorMessage) || !CheckGuQingDishes(nodes))
                {
                    errorMessage = string.IsNullOrEmpty(errorMessage) ? "菜品已售完" : errorMessage;
                    Log.WriteLog("WeiXinOrderHandler HandleOrderData():微信账单(" + orderid + ")接单失败，" + manner + "\r\n原因：" + errorMessage);
                    DesktopInterop.ShowMessage("微信账单(" + orderid + ")接单失败，\r\n原因：" + errorMessage);
                    return false;
                }

                var orderID = orderInfo["UID"].ToString();
                var orderZhuoTaiID = orderZhuoTai["UID"].ToString();
                // 桌台已有其他账单时，菜品加到该账单
                var opened = QianTai.GetOrderZhuoTaiBaseZhuoTaiID(GetZhuoTaiID(nodes));
                var isAdded = opened != null && !Equals(opened["OrderID"].ToString(), orderID);
                if (isAdded)
                {
                    orderID = opened["OrderID"].ToString();
                    orderZhuoTaiID = opened["UID"].ToString();
                }
                var columns = tables.Keys.ToDictionary(t => t, t => UpdateBaseData.GetLocalColumns(t));

                lock (DataManager.GetLockedTransObject())
                {
                    var conn = DataManager.Instance.GetConnection();
                    var trans = DataManager.Instance.BeginTrans(conn);
                    try
                    {
                        var cmd = conn.CreateCommand();
                        cmd.Transaction = trans;
                        if (isAdded)
                        {
                            var added = tables.Where(t => t.Key != "OrderInfo" && t.Key != "OrderZhuoTai" && columns[t.Key].Count > 0)
                                .ToDictionary(t => t.Key, t => (object)t.Value.Select(r => FilterRow(r, columns[t.Key])).ToList());
                            UpdateAddedDishForZhuoTai(cmd, orderID, added, orderZhuoTaiID);
                        }
                        else
                        {
                            foreach (var table in tables.Where(t => columns[t.Key].Count > 0))
                            {
                                foreach (var row in table.Value)
                                {
                                    DataManager.Instance.InsertSingleRecord(cmd, table.Key, JsonTool.Serialize(FilterRow(row, columns[table.Key])));
                                }
                            }
                        }
                        if (needSongDan)
                        {
                            QianTai.SongDanForWeiXin(cmd, dishes, packageDishes, "微信");
                        }
                        QianTai.CalculateOrder(cmd, orderID, false, true);
                        RecordWeiXinOrder(cmd, serverKey, isAdded ? orderID : "");
                        DataManager.Instance.CommitTrans(trans);
                    }
                    catch
                    {
                        DataManager.Instance.RollbackTrans(trans);
                        throw;
                    }
                    finally
                    {
                        DataManager.Instance.CloseConnection(conn);
                    }
                }

                failedOrders.TryRemove(orderid, out _);
                if (isFromConfirmed)
                {
                    DataManager.Instance.ExecuteNonQuery("UPDATE HandlingWeiXinOrder SET Status = ?, UpdateTime = ?, UpdateUser = ? WHERE OrderID = ?",
                        new object[] { isAdded ? 2 : 1, DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), UserManager.CurrentUserID, orderid });
                }
                UpdateOrderFromServer(serverKey);
                if (needSongDan)
                {
                    QianTai.PrintSongDanDanJu(orderID, orderZhuoTaiID, dishes, packageDishes, "微信");
                }
                // 微信上已全额支付的新账单直接结账
                if (!isAdded && jieSuans.Count > 0 && JudgeFinishOrder(orderInfo, jieSuans))
                {
                    QianTai.FinishOrderAndContinuation(orderID);
                }
                QianTai.OnOrderChanged(orderID, false);
                return true;
            }
            catch (Exception ex)
            {
                if (nodes.Count > 0)
                {
                    failedOrders[orderid] = nodes[0].ParentNode.OuterXml;
                }
                Log.WriteLog("WeiXinOrderHandler HandleOrderData():" + orderid + "," + manner + "\r\n" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 加菜：账单菜品、结算改到已开台的账单和桌台下写入
        /// </summary>
        protected override bool UpdateAddedDishForZhuoTai(IDbCommand cmd, string originOrderID, Dictionary<string, object> addedOrderInfo, string originOrderZhuoTaiID)
        {
            var originOrder = QianTai.GetOrderInfo(cmd, originOrderID);
            foreach (var table in addedOrderInfo)
            {
                foreach (var row in (List<Dictionary<string, object>>)table.Value)
                {
                    row["OrderID"] = originOrderID;
                    if (row.ContainsKey("OrderZhuoTaiID"))
                    {
                        row["OrderZhuoTaiID"] = originOrderZhuoTaiID;
                    }
                    if (row.ContainsKey("OrderCode") && originOrder != null)
                    {
                        row["OrderCode"] = originOrder["OrderCode"];
                    }
                    DataManager.Instance.InsertSingleRecord(cmd, table.Key, JsonTool.Serialize(row));
                }
            }
            return true;
        }

        /// <summary>
        /// 重新处理之前出错的账单
        /// </summary>
        public void RetryGetOrder()
        {
            foreach (var order in failedOrders.ToArray())
            {
                var doc = new XmlDocument();
                try
                {
                    doc.LoadXml(order.Value);
                }
                catch (Exception ex)
                {
                    failedOrders.TryRemove(order.Key, out _);
                    Log.WriteLog("WeiXinOrderHandler RetryGetOrder():" + order.Key + "\r\n" + ex.ToString());
                    continue;
                }
                lock (lockObj)
                {
                    HandleOrderData(order.Key, E_GETWEBORDER_MANNER.手动获取, doc.DocumentElement.ChildNodes, true);
                }
            }
        }

        /// <summary>
        /// 收到微信账单推送：取服务器上未处理的账单
        /// </summary>
        public void UploadOrder(string orderKey)
        {
            GetAndHandleOrderData(orderKey, E_GETWEBORDER_MANNER.推送);
        }

        /// <summary>
        /// 桌边付：写入推送来的结算记录（OrderJieSuan 行的 JSON），等待 QueryHasPayOrder 结账
        /// </summary>
        public void AddJieSuan(string data)
        {
            try
            {
                var columns = UpdateBaseData.GetLocalColumns("OrderJieSuan");
                foreach (var row in ToRows(data))
                {
                    var orderID = Value(row, "OrderID");
                    if (QianTai.GetOrderInfo(orderID) == null)
                    {
                        Log.WriteLog("WeiXinOrderHandler AddJieSuan():未找到账单" + orderID);
                        continue;
                    }
                    var exist = DataManager.Instance.ExecuteQueryReturnTable("SELECT UID FROM OrderJieSuan WHERE UID = ?", new object[] { Value(row, "UID") });
                    if ((exist == null || exist.Rows.Count <= 0)
                        && !DataManager.Instance.Insert("OrderJieSuan", new[] { JsonTool.Serialize(FilterRow(row, columns)) }))
                    {
                        continue;
                    }
                    paidOrders[orderID] = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("WeiXinOrderHandler AddJieSuan():" + data + "\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// 桌边付账单：付清的结账，并把结果通知微信端
        /// </summary>
        public void QueryHasPayOrder()
        {
            foreach (var orderID in paidOrders.Keys.ToArray())
            {
                try
                {
                    var orderInfo = QianTai.GetOrderInfo(orderID);
                    if (orderInfo == null)
                    {
                        // 已在收银端结账
                        paidOrders.TryRemove(orderID, out _);
                        continue;
                    }
                    var jieSuans = DataManager.Instance.ExecuteQueryReturnTable("SELECT ShiShouMoney FROM OrderJieSuan WHERE OrderID = ? AND IsValid = 1", new object[] { orderID }).ToDictionaryList();
                    var orderMoney = Formatter.GetMoneyFormatter(Convert.ToDecimal(orderInfo["OrderShiJiMoney"]));
                    var paidMoney = Formatter.GetMoneyFormatter(jieSuans.Sum(j => Convert.ToDecimal(j["ShiShouMoney"])));
                    var state = paidMoney < orderMoney ? E_ZHUOTAI_PAY_STATE.账单金额不足
                        : paidMoney > orderMoney ? E_ZHUOTAI_PAY_STATE.账单多付 : E_ZHUOTAI_PAY_STATE.账单完成;
                    if (state == E_ZHUOTAI_PAY_STATE.账单金额不足)
                    {
                        continue;
                    }
                    if (state == E_ZHUOTAI_PAY_STATE.账单完成 && !QianTai.FinishOrderAndContinuation(orderID))
                    {
                        state = E_ZHUOTAI_PAY_STATE.异常结算;
                    }
                    paidOrders.TryRemove(orderID, out _);
                    SendWXNotice((int)state, orderID);
                    QianTai.OnOrderChanged(orderID, state == E_ZHUOTAI_PAY_STATE.账单完成);
                }
                catch (Exception ex)
                {
                    Log.WriteLog("WeiXinOrderHandler QueryHasPayOrder():" + orderID + "\r\n" + ex.ToString());
                }
            }
        }

        /// <summary>
        /// 保存推送的微信预订单（HandlingWeiXinPreordainOrder 行的 JSON）
        /// </summary>
        public static void AddWeiXinPreordainOrder(string data)
        {
            SaveRows("HandlingWeiXinPreordainOrder", data);
        }

        /// <summary>
        /// 提醒未处理的微信预订单
        /// </summary>
        public static void QueryWeiXinPreordainOrder()
        {
            var count = Convert.ToInt32(DataManager.Instance.ExecuteScalar("SELECT COUNT(*) FROM HandlingWeiXinPreordainOrder WHERE IFNULL(DealStatus,0) = 0 AND IFNULL(IsEnable,1) = 1"));
            if (count > 0)
            {
                DesktopInterop.ShowToast("您有" + count + "笔微信预订尚未处理");
            }
        }

        /// <summary>
        /// 保存推送的微信预点菜品（PreordainDishTmp 行的 JSON）
        /// </summary>
        public static void AddWeiXinPreorderDish(string data)
        {
            SaveRows("PreordainDishTmp", data);
        }

        /// <summary>
        /// 提醒未确认的微信预点菜品
        /// </summary>
        public static void QueryWeiXinPreorderDish()
        {
            var count = Convert.ToInt32(DataManager.Instance.ExecuteScalar("SELECT COUNT(DISTINCT PreordainUID) FROM PreordainDishTmp WHERE Status = 0"));
            if (count > 0)
            {
                DesktopInterop.ShowToast("您有" + count + "笔微信预订的菜品尚未确认");
            }
        }

        /// <summary>
        /// 服务器上的账单键：口碑账单为 账单ID_批次号
        /// </summary>
        protected static string GetServerOrderKey(string orderKey, XmlNodeList nodes)
        {
            var batchNo = GetOrderBatchNo(nodes);
            return string.IsNullOrWhiteSpace(batchNo) ? orderKey : orderKey + "_" + batchNo;
        }

        /// <summary>
        /// 账单各节点：表名 → 行
        /// </summary>
        protected static Dictionary<string, List<Dictionary<string, object>>> ReadTables(XmlNodeList nodes)
        {
            var result = new Dictionary<string, List<Dictionary<string, object>>>();
            foreach (XmlNode node in nodes)
            {
                result[node.Name] = ToRows(node.InnerText);
            }
            return result;
        }

        protected static Dictionary<string, object> FirstRow(Dictionary<string, List<Dictionary<string, object>>> tables, string name)
        {
            return Rows(tables, name).FirstOrDefault();
        }

        private static List<Dictionary<string, object>> Rows(Dictionary<string, List<Dictionary<string, object>>> tables, string name)
        {
            return tables.ContainsKey(name) ? tables[name] : new List<Dictionary<string, object>>();
        }

        protected static string Value(Dictionary<string, object> row, string key, object defaultValue = null)
        {
            return row != null && row.ContainsKey(key) && row[key] != null ? row[key].ToString() : Convert.ToString(defaultValue ?? "");
        }

        /// <summary>
        /// JSON 对象或数组转为行
        /// </summary>
        private static List<Dictionary<string, object>> ToRows(string json)
        {
            var token = JToken.Parse(json);
            return token is JArray ? token.ToObject<List<Dictionary<string, object>>>() : new List<Dictionary<string, object>> { token.ToObject<Dictionary<string, object>>() };
        }

        /// <summary>
        /// 只保留本地表有的列
        /// </summary>
        private static Dictionary<string, object> FilterRow(Dictionary<string, object> row, List<string> columns)
        {
            return row.Where(p => columns.Contains(p.Key, StringComparer.OrdinalIgnoreCase)).ToDictionary(p => p.Key, p => p.Value);
        }

        /// <summary>
        /// 按 UID 替换写入推送的行
        /// </summary>
        private static void SaveRows(string tableName, string data)
        {
            try
            {
                var columns = UpdateBaseData.GetLocalColumns(tableName);
                foreach (var row in ToRows(data))
                {
                    DataManager.Instance.ExecuteNonQuery("DELETE FROM " + tableName + " WHERE UID = ?", new object[] { Value(row, "UID") });
                    DataManager.Instance.Insert(tableName, new[] { JsonTool.Serialize(FilterRow(row, columns)) });
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("WeiXinOrderHandler SaveRows():" + tableName + "\r\n" + data + "\r\n" + ex.ToString());
            }
        }
    }
}
