/*
 * Keeps a queue of desk-state changes and posts it to a web handler from thread-pool threads.
 * AddToUploadList queues an order's desk and optional dish details as 更新. AddToClearList,
 * UploadClearDesk and UploadClearOrder queue 清除 entries. Each queuing call then schedules Start.
 * Start first sends a one-time snapshot of all open desks, then repeatedly sends the pending 更新
 * and 清除 entries and drops those not queued again in the meantime. The queue keeps one entry per
 * desk ID, and Stop ends every loop through the shared isStop flag.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;

namespace Com.Dalvedex.Business
{
    /// <summary>
    /// 调动WebServices，上传桌台状态
    /// </summary>
    public class UploadDeskState
    {
        /// <summary>
        /// The single shared instance; GetInstance creates it on first use and Init replaces it.
        /// </summary>
        private static UploadDeskState instance;

        /// <summary>
        /// Creates the instance on the first call; the constructor also schedules a Start run on
        /// the thread pool.
        /// </summary>
        public static UploadDeskState GetInstance()
        {
            if (object.Equals(null, instance))
            {
                instance = new UploadDeskState();
            }
            return instance;
        }
        /// <summary>
        /// 初始化
        /// </summary>
        public static void Init()
        {
            // Setting isStop on the old instance makes its running loop and retry loops end before
            // their next attempt; that old instance's queue is no longer reachable through
            // GetInstance.
            if (!Equals(null, instance))
            {
                instance.Stop();
            }
            instance = null;
            // A new instance starts with isStop and isInit false, so its first online Start sends
            // the full desk snapshot again.
            GetInstance();
        }
        /// <summary>
        /// 停止上传
        /// </summary>
        public void Stop()
        {
            isStop = true;
        }

        /// <summary>
        /// Groups an order ID, its desk IDs and a target state; it only holds these values.
        /// </summary>
        public class UploadPackage
        {
            public UploadPackage(string orderid, object[] deskids, E_UPLOAD_DESK_STATE state)
            {
                orderID = orderid;
                deskIDs = deskids;
                this.state = state;
            }
            public string orderID
            {
                get;
                set;
            }
            public object[] deskIDs
            {
                get;
                set;
            }
            public E_UPLOAD_DESK_STATE state
            {
                get;
                set;
            }
        }

        /// <summary>
        /// One queue entry: the desk ID, the payload to serialise in param, and the kind of upload.
        /// UpdateTime is stamped at construction, which lets Start tell whether a desk was queued
        /// again while its earlier entry was being sent.
        /// </summary>
        public class ZhuoTaiParam
        {
            public ZhuoTaiParam(string deskID, object param, E_UPLOAD_DESK_STATE state)
            {
                this.deskID = deskID;
                this.param = param;
                this.state = state;
                this.UpdateTime = DateTime.Now;
            }
            public E_UPLOAD_DESK_STATE state
            {
                get;
                set;
            }
            public string deskID
            {
                get;
                set;
            }
            public object param;

            public DateTime UpdateTime
            {
                get;
                set;
            }
            /// <summary>
            /// Equality compares deskID only, so List.Contains and List.Remove match any entry for
            /// the same desk whatever its state or payload. The cast requires obj to be a
            /// ZhuoTaiParam.
            /// </summary>
            public override bool Equals(object obj)
            {
                return this.deskID.Equals(((ZhuoTaiParam)obj).deskID);
            }
        }

        /// <summary>
        /// 上传状态列表桌台信息
        /// </summary>
        List<ZhuoTaiParam> zhuoTaiList;

        /// <summary>
        /// True while a Start loop runs on this instance; it is checked and set under lockObj and
        /// cleared in Start's finally block.
        /// </summary>
        bool isUpload;

        /// <summary>
        /// Set once the server has accepted the full open-desk snapshot.
        /// </summary>
        bool isInit;
        /// <summary>
        /// Set by Stop; Start's loop and the retry loops of all three upload methods test it and
        /// give up.
        /// </summary>
        bool isStop;

        public UploadDeskState()
        {
            zhuoTaiList = new List<ZhuoTaiParam>();

            // Start runs off the caller's thread and returns at once if the user is not logged in
            // online.
            ThreadPool.QueueUserWorkItem(o =>
            {
                Start();
            });
        }



        /// <summary>
        /// This flag gates every queuing method and the initial snapshot. While it is false, those
        /// methods return without touching the queue.
        /// </summary>
        public static bool NeedUpload
        {
            get
            {
                return false;
            }
        }



        /// <summary>
        /// 添加到清除列表
        /// </summary>
        /// <param name="deskIDs"></param>
        public void AddToClearList(object[] deskIDs)
        {
            if (!NeedUpload)
            {
                return;
            }
            lock (zhuoTaiList)
            {
                // Each element is cast to string, so deskIDs must hold only strings; any other
                // element throws InvalidCastException.
                foreach (string item in deskIDs)
                {
                    ZhuoTaiParam z = new ZhuoTaiParam(item, new
                    {
                        ztid = item.ToString()
                    }, E_UPLOAD_DESK_STATE.清除);
                    // New entries replace old ones rather than being added alongside them. Because
                    // equality is by desk ID, any pending 更新 or 清除 for the same desk is removed,
                    // and the new 清除 goes to the end of the queue.
                    if (zhuoTaiList.Contains(z))
                    {
                        zhuoTaiList.Remove(z);
                    }
                    zhuoTaiList.Add(z);
                }
            }
            // If a loop is already running, this Start returns at once and the running loop picks
            // up the new entry on its next successful pass.
            ThreadPool.QueueUserWorkItem(o =>
            {
                Start();
            });
        }

        /// <summary>
        /// 添加到清除列表
        /// </summary>
        /// <param name="orderID"></param>
        public void AddToClearList(string orderID)
        {
            if (!NeedUpload)
            {
                return;
            }
            //根据订单号查询上传订单桌台状态，如果更新状态已添加，则不处理
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable("SELECT ZhuoTaiID FROM HisOrderZhuoTai WHERE OrderID = '" + EscapeSqlValue(orderID) + "'", null);

            List<string> deskIDs = new List<string>();

            foreach (DataRow dr in dt.Rows)
            {
                deskIDs.Add(dr["ZhuoTaiID"].ToString());
            }

            // An order with no HisOrderZhuoTai rows queues nothing and starts no upload.
            if (deskIDs.Count <= 0)
            {
                return;
            }

            // Uses the same replace-then-append rule as the array overload, here with IDs read as
            // text from the ZhuoTaiID column.
            lock (zhuoTaiList)
            {
                foreach (string item in deskIDs)
                {
                    ZhuoTaiParam z = new ZhuoTaiParam(item, new
                    {
                        ztid = item.ToString()
                    }, E_UPLOAD_DESK_STATE.清除);
                    if (zhuoTaiList.Contains(z))
                    {
                        zhuoTaiList.Remove(z);
                    }
                    zhuoTaiList.Add(z);
                }
            }
            ThreadPool.QueueUserWorkItem(o =>
            {
                Start();
            });
        }

        /// <summary>
        /// This lock is static, so the check-and-set of isUpload in Start is serialised across
        /// instances, although the flag itself belongs to each instance.
        /// </summary>
        private static object lockObj = new object();

        /// <summary>
        /// 添加到上传列表
        /// </summary>
        /// <param name="orderID"></param>
        public void AddToUploadList(string orderID)
        {
            if (!NeedUpload)
            {
                return;
            }

            // EscapeSqlValue doubles single quotes so the order ID can sit inside the quoted
            // literal.
            string sql = "SELECT * FROM OrderZhuoTai with(nolock) WHERE OrderID ='" + EscapeSqlValue(orderID) + "'";
            List<OrderZhuoTai> orderZhuoTaiList = EntityTool.GetEntityListExtra<OrderZhuoTai>(sql);

            // If the order has no desks, or no OrderInfo row is found below, nothing is queued and
            // no Start is scheduled.
            if (orderZhuoTaiList.Count <= 0)
            {
                return;
            }
            sql = "SELECT UID,BAK2,IsEnterPayQueue FROM OrderInfo with(nolock) WHERE UID ='" + EscapeSqlValue(orderID) + "'";
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
            if (dt.Rows.Count <= 0)
            {
                return;
            }
            // The order row's BAK2 is sent as posorderid, and IsEnterPayQueue becomes 1 or 0 in
            // each desk payload.
            string uploadOrderID = dt.Rows[0]["BAK2"].ToString();
            bool isEnterPayQueue = CommonTool.ConvertToBool(dt.Rows[0]["IsEnterPayQueue"].ToString());

            List<OrderZhuoTaiDish> orderZhuoTaiDishList = new List<OrderZhuoTaiDish>();
            // Dish lines are loaded only when system config IsUploadOrderDishes is "1" (the
            // default is "0"), and then only rows with DishStatusID = 1. Otherwise every desk's
            // QWList is empty.
            if (string.Equals(Settings.GetSystemConfig("IsUploadOrderDishes", "0"), "1"))
            {
                sql = "SELECT * FROM OrderZhuoTaiDish with(nolock) WHERE OrderID ='" + EscapeSqlValue(orderID) + "' AND DishStatusID = 1";
                orderZhuoTaiDishList = EntityTool.GetEntityListExtra<OrderZhuoTaiDish>(sql);
            }

            lock (zhuoTaiList)
            {
                foreach (OrderZhuoTai item in orderZhuoTaiList)
                {
                    // Payload for one desk. QWList holds the dishes whose OrderZhuoTaiID equals
                    // this desk row's UID, so an order spread over two desks splits its dishes
                    // between them. ToList builds the list now, not when the payload is
                    // serialised.
                    var zhuoTaiDesh = new
                    {
                        ztid = item.ZhuoTaiID,
                        ztname = item.ZhuoTaiName,
                        ztnum = item.ZTPeopleNum,
                        orderid = orderID,
                        posorderid = uploadOrderID,
                        IsEnterPayQueue = isEnterPayQueue ? 1 : 0,
                        QWList = orderZhuoTaiDishList.Where(o => string.Equals(o.OrderZhuoTaiID, item.UID)).Select(o => new
                        {
                            dishid = o.UID,
                            hisdishid = o.DishID,
                            name = o.DishName,
                            num = o.DishNum,
                            zengsongnum = o.DishZengSongNum,
                            tuicainum = o.DishTuiCaiNum,
                            unitname = o.UnitName,
                            zuofanames = o.ZuoFaNames,
                            kouweinames = o.KouWeiNames,
                            totalmoney = o.DishTotalMoney,
                            paidmoney = o.DishPaidMoney,
                            zhekoumoney = o.DishZheKouMoney,
                            isTeJia = o.IsTeJia,
                            isPackage = o.IsPackage,
                            dishStatus = o.DishStatusID,
                            dishSatusDesc = o.DishStatusDesc,
                            price = o.DishPrice,
                            batchid = o.BatchID,
                            addtime = o.AddTime,
                            typename = o.DishTypeName,
                            hitypeid = o.DishTypeID,
                            vipprice = o.DishVIPPrice,
                            dishzuofamoney = o.DishZuoFaMoney,
                            songdantime = o.SongDanTime,
                            songdanuser = o.SongDanUserName,
                            guige = o.Spec,
                            storeid = o.StoreID,
                            zhekou = o.ZheKouParam,
                            parentid = o.ParentID,
                            originalprice = o.OriginPrice,
                            dishDisplayOrder = o.DishDisplayOrder,
                            activityParam = o.ActivityParam
                        }).ToList()
                    };

                    // Queued as 更新; any earlier pending 清除 for the same desk is replaced by this
                    // update.
                    ZhuoTaiParam z = new ZhuoTaiParam(item.ZhuoTaiID, zhuoTaiDesh, E_UPLOAD_DESK_STATE.更新);
                    if (zhuoTaiList.Contains(z))
                    {
                        zhuoTaiList.Remove(z);
                    }
                    zhuoTaiList.Add(z);
                }
            }
            ThreadPool.QueueUserWorkItem(o =>
            {
                Start();
            });
        }

        /// <summary>
        /// 按状态取当前列表
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public List<ZhuoTaiParam> getZhuoTaiList(E_UPLOAD_DESK_STATE state)
        {
            // Returns a new list with the entries of the given state, in queue order. The entries
            // are the same objects that stay in the queue. Start calls this inside lock
            // (zhuoTaiList).
            List<ZhuoTaiParam> params1 = new List<ZhuoTaiParam>();
            if (zhuoTaiList.Count <= 0)
            {
                return params1;
            }

            foreach (var item in zhuoTaiList)
            {
                if (item.state == state)
                {
                    params1.Add(item);
                }
            }
            return params1;
        }

        /// <summary>
        /// 清除 entries are posted to ZhuoTaiDel and 更新 entries to ZhuoTaiUpdate.
        /// </summary>
        public enum E_UPLOAD_DESK_STATE
        {
            清除,
            更新
        }

        public void Start()
        {
            // Nothing is sent while offline; queued entries wait for a later Start that runs while
            // online.
            if (!UserManager.IsLoginOnLine)
            {
                return;
            }
            //初始化桌台状态
            if (!isInit && NeedUpload)
            {
                // A failed snapshot leaves isInit false and ends this run before the loop. Each
                // later Start therefore retries the snapshot first, and the queue is held back
                // until the snapshot succeeds.
                if (UploadInitKaiTaiStateToServer())
                {
                    isInit = true;
                }
                else
                {
                    return;
                }
            }
            // Only one loop runs per instance. A second Start that finds isUpload set returns and
            // leaves the work to the loop already running.
            lock (lockObj)
            {
                if (isUpload)
                {
                    return;
                }
                else
                {
                    isUpload = true;
                }
            }


            // result starts true so the first pass takes fresh lists from the queue.
            bool result = true;
            List<ZhuoTaiParam> updateList = new List<ZhuoTaiParam>();
            List<ZhuoTaiParam> deleteList = new List<ZhuoTaiParam>();
            try
            {
                while (zhuoTaiList.Count > 0 && !isStop)
                {
                    lock (zhuoTaiList)
                    {
                        // After a failed pass, the previous updateList and deleteList are kept and
                        // sent again unchanged. Entries queued in the meantime wait until a pass
                        // succeeds.
                        if (result)
                        {
                            updateList = getZhuoTaiList(E_UPLOAD_DESK_STATE.更新);
                            deleteList = getZhuoTaiList(E_UPLOAD_DESK_STATE.清除);
                        }
                    }


                    // && short-circuits: if the update post still fails after its three tries, the
                    // clear list is not sent on this pass.
                    result = (UploadZhuoTaiStateToServer(updateList)) && (uploadClearDeskStateToServer(deleteList));
                    if (!result)
                    {
                        // Waits one minute (60000 ms) before retrying. isStop is checked at the
                        // loop head and inside the upload methods after the wait.
                        Thread.Sleep(60000);
                        continue;
                    }
                    lock (zhuoTaiList)
                    {
                        foreach (var item in updateList)
                        {
                            // An entry is removed only if the queue's entry for that desk has an
                            // UpdateTime no later than the one sent. Example: an entry sent with
                            // stamp 10:00:00 for a desk queued again at 10:00:05 fails the test,
                            // so the newer entry stays for the next pass. A desk not queued again
                            // is removed by desk ID.
                            if (zhuoTaiList.Where(o => object.Equals(o.deskID, item.deskID) && !(o.UpdateTime.CompareTo(item.UpdateTime) > 0)).Count() > 0)
                            {
                                zhuoTaiList.Remove(item);
                            }
                        }
                        foreach (var item in deleteList)
                        {
                            if (zhuoTaiList.Where(o => object.Equals(o.deskID, item.deskID) && !(o.UpdateTime.CompareTo(item.UpdateTime) > 0)).Count() > 0)
                            {
                                zhuoTaiList.Remove(item);
                            }
                        }
                        updateList.Clear();
                        deleteList.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the loop and is logged; entries not yet removed stay queued
                // for the next Start.
                Log.WriteLog("UploadDeskState start():\r\n" + ex.ToString());
            }
            finally
            {
                // Cleared even after an exception so a later Start can run the loop again.
                isUpload = false;
            }
        }

        /// <summary>
        /// 上传清空桌台状态
        /// </summary>
        /// <param name="delList"></param>
        /// <returns></returns>
        public bool uploadClearDeskStateToServer(List<ZhuoTaiParam> delList)
        {
            // An empty list counts as success, so in Start an empty clear list never blocks a
            // pass.
            if (delList.Count <= 0)
            {
                return true;
            }
            bool result = false;
            int resultNum = 1;
            ArrayList ztList = new ArrayList();
            foreach (var item in delList)
            {
                ztList.Add(item.param);
            }
            string jsonZtList = JsonTool.Serialize(ztList);
            // Makes up to three posts (resultNum 1, 2, 3) and stops at the first one whose Result
            // is true. isStop aborts with false before any attempt.
            while (!result && resultNum <= 3)
            {
                if (isStop)
                {
                    return false;
                }
                // The current user's store and group IDs go in the query string, and the JSON
                // array of payloads is the body.
                ResponsedResult rr = WebTool.PostHttp(Settings.WeiXinUrl + "/AjaxHandler.ashx?methodName="
                    + "ZhuoTaiDel"
                    + "&StoreID=" + UserManager.CurrentStoreID.ToString()
                    + "&GroupID=" + UserManager.CurrentGroupID.ToString(), jsonZtList);
                result = rr.Result;
                Log.WriteLog("上传桌台清空状态，\r\n数据：" + JsonTool.Serialize(ztList) + "\r\n上传结果：" + JsonTool.Serialize(rr));
                resultNum++;
            }
            if (result)
            {
                Log.WriteLog("清台状态上传成功\r\n" + jsonZtList);
            }
            else
            {
                Log.WriteLog("清台状态上传不成功");
            }
            return result;
        }

        /// <summary>
        /// Uses the same three-try post as the clear upload but with methodName ZhuoTaiUpdate. The
        /// payloads are serialised again on each attempt, and only a per-attempt log line is
        /// written.
        /// </summary>
        public bool UploadZhuoTaiStateToServer(List<ZhuoTaiParam> updateList)
        {
            if (updateList.Count <= 0)
            {
                return true;
            }
            ArrayList ztList = new ArrayList();
            foreach (var item in updateList)
            {
                ztList.Add(item.param);
            }
            bool result = false;
            int resultNum = 1;
            while (!result && resultNum <= 3)
            {
                if (isStop)
                {
                    return false;
                }

                ResponsedResult rr = WebTool.PostHttp(Settings.WeiXinUrl + "/AjaxHandler.ashx?methodName="
                    + "ZhuoTaiUpdate"
                    + "&StoreID=" + UserManager.CurrentStoreID.ToString()
                    + "&GroupID=" + UserManager.CurrentGroupID.ToString(), JsonTool.Serialize(ztList));
                result = rr.Result;
                Log.WriteLog("上传桌台状态，\r\n数据：" + JsonTool.Serialize(ztList) + "\r\n上传结果：" + JsonTool.Serialize(rr));
                resultNum++;
            }
            return result;
        }

        /// <summary>
        /// 初始化桌台状态
        /// </summary>
        private bool UploadInitKaiTaiStateToServer()
        {
            //取得当前所有开台数据
            string sql = "SELECT OrderZhuoTai.UID,OrderZhuoTai.ZhuoTaiID,OrderZhuoTai.ZhuoTaiName,OrderZhuoTai.ZTPeopleNum,OrderZhuoTai.OrderID,OrderInfo.BAK2 FROM OrderZhuoTai INNER JOIN OrderInfo ON OrderInfo.UID = OrderZhuoTai.OrderID";
            // Loads every desk of every order in OrderZhuoTai joined to its OrderInfo row; a null
            // table fails the snapshot.
            DataTable dtKT = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
            if (Equals(null, dtKT))
            {
                return false;
            }

            List<OrderZhuoTaiDish> orderZhuoTaiDishList = new List<OrderZhuoTaiDish>();
            // Dish lines follow the same IsUploadOrderDishes rule as in AddToUploadList, here for
            // all orders at once.
            if (string.Equals(Settings.GetSystemConfig("IsUploadOrderDishes", "0"), "1"))
            {
                sql = "SELECT * FROM OrderZhuoTaiDish with(nolock)  WHERE DishStatusID = 1";
                orderZhuoTaiDishList = EntityTool.GetEntityListExtra<OrderZhuoTaiDish>(sql);
            }

            ArrayList zhuoTaiList = new ArrayList();
            foreach (DataRow dr in dtKT.Rows)
            {
                // Rows without a desk ID are left out of the snapshot.
                if (string.IsNullOrEmpty(dr["ZhuoTaiID"].ToString()))
                {
                    continue;
                }
                // int.Parse requires ZTPeopleNum to read as an integer. Unlike the AddToUploadList
                // payload, this one has no IsEnterPayQueue field.
                var zhuoTaiDesh = new
                {
                    ztid = dr["ZhuoTaiID"].ToString(),
                    ztname = dr["ZhuoTaiName"].ToString(),
                    ztnum = int.Parse(dr["ZTPeopleNum"].ToString()),
                    orderid = dr["OrderID"].ToString(),
                    posorderid = dr["BAK2"].ToString(),
                    QWList = orderZhuoTaiDishList.Where(o => string.Equals(o.OrderZhuoTaiID, dr["UID"].ToString())).Select(o => new
                    {
                        dishid = o.UID,
                        hisdishid = o.DishID,
                        name = o.DishName,
                        num = o.DishNum,
                        zengsongnum = o.DishZengSongNum,
                        tuicainum = o.DishTuiCaiNum,
                        unitname = o.UnitName,
                        zuofanames = o.ZuoFaNames,
                        kouweinames = o.KouWeiNames,
                        totalmoney = o.DishTotalMoney,
                        paidmoney = o.DishPaidMoney,
                        zhekoumoney = o.DishZheKouMoney,
                        isTeJia = o.IsTeJia,
                        isPackage = o.IsPackage,
                        dishStatus = o.DishStatusID,
                        dishSatusDesc = o.DishStatusDesc,
                        price = o.DishPrice,
                        batchid = o.BatchID,
                        addtime = o.AddTime,
                        typename = o.DishTypeName,
                        hitypeid = o.DishTypeID,
                        vipprice = o.DishVIPPrice,
                        dishzuofamoney = o.DishZuoFaMoney,
                        songdantime = o.SongDanTime,
                        songdanuser = o.SongDanUserName,
                        guige = o.Spec,
                        storeid = o.StoreID,
                        zhekou = o.ZheKouParam,
                        parentid = o.ParentID,
                        originalprice = o.OriginPrice,
                        dishDisplayOrder = o.DishDisplayOrder,
                        activityParam = o.ActivityParam
                    }).ToList()
                };
                zhuoTaiList.Add(zhuoTaiDesh);
            }

            bool result = false;
            int resultNum = 1;
            while (!result && resultNum <= 3)
            {
                if (isStop)
                {
                    return false;
                }

                // Makes three tries as in the other uploads. With no open desks the body is an
                // empty string, so ZhuoTaiInit is still sent and a success still marks the
                // snapshot done.
                ResponsedResult rr = WebTool.PostHttp(Settings.WeiXinUrl + "/AjaxHandler.ashx?methodName="
                    + "ZhuoTaiInit"
                    + "&StoreID=" + UserManager.CurrentStoreID.ToString()
                    + "&GroupID=" + UserManager.CurrentGroupID.ToString()
                    , zhuoTaiList.Count > 0 ? JsonTool.Serialize(zhuoTaiList) : "");

                result = rr.Result;
                Log.WriteLog("初始化桌台状态，\r\n数据：" + JsonTool.Serialize(zhuoTaiList) + "\r\n上传结果：" + JsonTool.Serialize(rr));
                resultNum++;
            }
            return result;
        }

        /// <summary>
        /// 上传清空桌位
        /// </summary>
        /// <param name="deskIDs"></param>
        public void UploadClearDesk(object deskIDs)
        {
            if (!NeedUpload)
            {
                return;
            }
            try
            {
                // The dynamic cast picks the overload at run time: an object[] goes to the desk-ID
                // overload and a string to the order-ID overload. Any other type throws, and the
                // exception is logged, not rethrown.
                this.AddToClearList((dynamic)deskIDs);
            }
            catch (Exception ex)
            {
                Log.WriteLog("JavaScriptInterop uploadClearDesk():\r\n" + ex.ToString());
            }
        }


        public void UploadClearOrder(string orderID)
        {
            if (!NeedUpload)
            {
                return;
            }
            try
            {
                // Exceptions from the query or the queue update are logged here instead of
                // reaching the caller.
                AddToClearList(orderID);
            }
            catch (Exception ex)
            {
                Log.WriteLog("JavaScriptInterop uploadClearOrder():\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Returns null for null input; otherwise it returns the value with each single quote
        /// doubled, for use inside a quoted SQL literal.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
