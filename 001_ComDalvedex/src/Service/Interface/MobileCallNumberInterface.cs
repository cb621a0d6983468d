/*
 * Serves the pickup call-number flow for the current store. It reads settled orders from the
 * history tables for one business window and returns them as JSON: a pending list, or the detail
 * of one order. It also records a call (JiaoHaoAll) or a pass (GuoHaoMethod) for an order in
 * JiaoHaoRecord. The two query methods share a window that runs from
 * WeiXinCallNum.GetStartTimeForCallNum to one second before a day later, and both skip orders that
 * already have a row in state 2 or 3. The two action methods write JiaoHaoRecord first and notify
 * only after that write succeeds: they push to CallNumServer or play a voice prompt, and queue the
 * WeiXin and mini-program notices on the thread pool. DeleteCallNumberData prunes old call rows by
 * UpdateTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Dalvedex.Common;
using Com.Dalvedex.Business;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Com.Dalvedex.Service.Interface;


namespace Com.Dalvedex.Service.Interface
{
    public class MobileCallNumberInterface
    {
        public static MobileCallNumberInterface Instance = new MobileCallNumberInterface();

        /// <summary>
        /// 获取所有订单
        /// </summary>
        /// <returns></returns>
        public static string GetAllOrderInfo()
        {
            // Builds the list of settled orders still waiting to be called. One query returns a
            // row per dish line, or per package member, and the rows are then folded into one JSON
            // object per order.
            try
            {
                DateTime startTime = WeiXinCallNum.GetStartTimeForCallNum();
                string startTimeStr = startTime.ToString("yyyy-MM-ddTHH:mm:ss");
                // The window ends one second before the same time a day later. For example, a
                // 06:00:00 start gives an end of 05:59:59 the next day.
                DateTime endTime = startTime.AddDays(1).AddSeconds(-1);
                string endTimeStr = endTime.ToString("yyyy-MM-ddTHH:mm:ss");

                // Package lines are left-joined to their members, so each member yields its own
                // row whose DishNum is the package count times the member count. A plain line
                // keeps DishNum plus DishZengSongNum. For example, a package ordered twice with
                // two members of quantity 1 gives two rows of 2, adding 4, while a plain dish of 2
                // plus 1 free adds 3. Orders in state 2 or 3 within the window are excluded, and
                // rows come back oldest settlement first.
                string sql = " select info.UID as OrderID,info.OrderCode,zt.ZhuoTaiName,info.JieSuanTime,dish.UID as DishUID,dish.DishID,dish.DishName,   " +
                 " case when dish.IsPackage=0 then (dish.DishNum+dish.DishZengSongNum) else  (dish.DishNum+dish.DishZengSongNum)* (detail.DishNum+detail.DishZengSongNum)  end as DishNum   " +
                 " from HisOrderInfo info  " +
                 " inner join HisOrderZhuoTai zt on info.UID = zt.OrderID  " +
                 " inner join HisOrderZhuoTaiDish dish on zt.UID = dish.OrderZhuoTaiID  " +
                 " left join HisOrderPackageDishDetail detail on dish.UID = detail.OrderZhuoTaiDishID  " +
                 " inner join BaseDish on BaseDish.UID=dish.DishID  " +
                 " inner join BaseDishType on BaseDishType.UID=BaseDish.TypeID  " +
                 " where info.StoreID = " + UserManager.CurrentStoreID +
                 " and info.UID NOT IN(SELECT OrderID FROM JiaoHaoRecord WHERE(IsCallNumber = 2 OR IsCallNumber = 3) and UpdateTime BETWEEN '" + startTimeStr + "' and '" + endTimeStr + "')  " +
                 " and info.JieSuanTime BETWEEN '" + startTimeStr + "' and '" + endTimeStr + "' and (dish.ParentID ='' or dish.ParentID is null)  " +
                WeiXinCallNum.GetDishTypeAndDishShowCondition() +
                 " and BaseDish.IsEnable=1 and BaseDishType.IsEnable=1 and (dish.ParentID = '' or dish.ParentID is null) and(detail.ParentID = '' or detail.ParentID is null)  " +
                 " order by info.JieSuanTime asc ";

                // All matching rows are loaded at once and grouped in memory below. Each order's
                // rows are found by a linear scan over the full list, so the work grows with
                // orders times rows.
                List<OrderInfoForCallNumber> ordaerInfoList = EntityTool.ToList<OrderInfoForCallNumber>(DataManager.Instance.ExecuteQueryReturnTable(sql, null));

                // Distinct keeps the first-seen order, so the output stays sorted by JieSuanTime.
                // No rows yields an empty JSON array, not an empty string.
                List<string> orderIdList = ordaerInfoList.Select(p => p.OrderID).Distinct().ToList();
                JArray reslut = new JArray();


                for (int i = 0; i < orderIdList.Count; i++)
                {
                    var dishList = ordaerInfoList.Where(p => p.OrderID.Equals(orderIdList[i])).ToList();
                    if (dishList.Count > 0)
                    {
                        JObject json = new JObject();
                        // Header fields come from the first row of the order because they repeat
                        // on every row of it.
                        json.Add("OrderID", dishList[0].OrderID);
                        json.Add("OrderCode", dishList[0].OrderCode);
                        json.Add("ZhuoTaiName", dishList[0].ZhuoTaiName);
                        // Only the hour and minute of settlement are sent.
                        json.Add("JieSuanTime", dishList[0].JieSuanTime.ToString("HH:mm"));
                        // Sums every row of the order, so an order holding both lines from the
                        // example above reports 7.
                        json.Add("DishNum", dishList.Sum(p => p.DishNum));

                        reslut.Add(json);
                    }
                }

                return reslut.ToString();
            }
            catch (Exception ex)
            {
                Log.WriteLog("MobileCallNumberInterface GetAllOrderInfo 系统错误，错误原因:" + ex.ToString());
                // An empty string, rather than an empty array, tells the caller that the query or
                // the grouping threw.
                return "";
            }
        }

        /// <summary>
        /// 获取菜品相关明细
        /// </summary>
        /// <param name="orderId">账单id</param>
        /// <returns></returns>
        public static string GetOrderDetail(string orderId)
        {
            // Returns one order's detail as JSON: its top-level dish lines, each package line with
            // its members, the member's phone and a total count. It returns an empty string when
            // the order is not pending in the window or when any step throws.
            try
            {
                DateTime startTime = WeiXinCallNum.GetStartTimeForCallNum();
                string startTimeStr = startTime.ToString("yyyy-MM-ddTHH:mm:ss");
                DateTime endTime = startTime.AddDays(1).AddSeconds(-1);
                string endTimeStr = endTime.ToString("yyyy-MM-ddTHH:mm:ss");

                List<orderDishForCallNumber> lst = new List<orderDishForCallNumber>();
                List<OrderDishDetailForCallNumber> orderDishDetailLst = new List<OrderDishDetailForCallNumber>();

                // Uses the same window and state 2/3 exclusion as GetAllOrderInfo, narrowed to one
                // order. The ParentID test drops child rows, so each row here is a top-level line,
                // sorted by SongDanTime. The orderId goes through EscapeSql before being embedded.
                string sql = " select info.UID as OrderID,info.OrderCode,info.IsMember,info.BAK2 as MemberID,zt.ZhuoTaiName,  " +
                " dish.UID as DishUID,dish.DishName,(dish.DishNum + dish.DishZengSongNum) as DishNum,dish.ZuoFaNames,dish.KouWeiNames,dish.Memo6 as pl,dish.IsPackage,info.MemberName,'' as IsCallNumner  " +
                " from HisOrderInfo info   " +
                " inner join HisOrderZhuoTai zt on info.UID=zt.OrderID " +
                " inner join HisOrderZhuoTaiDish dish on zt.UID = dish.OrderZhuoTaiID  " +
                " inner join BaseDish on BaseDish.UID = dish.DishID  " +
                " inner join BaseDishType on BaseDishType.UID = BaseDish.TypeID  " +
                " where BaseDish.IsEnable = 1 and BaseDishType.IsEnable = 1 and info.StoreID = " + UserManager.CurrentStoreID +
                " and info.UID NOT IN(SELECT OrderID FROM JiaoHaoRecord WHERE(IsCallNumber = 2 OR IsCallNumber = 3) and UpdateTime BETWEEN '" + startTimeStr + "' and '" + endTimeStr + "')  " +
                " and info.JieSuanTime BETWEEN '" + startTimeStr + "' and '" + endTimeStr + "' " +
                " and(dish.ParentID = '' or dish.ParentID is null)  " +
                WeiXinCallNum.GetDishTypeAndDishShowCondition() +
                " and info.UID='" + EscapeSql(orderId) + "'  " +
                " order by dish.SongDanTime asc ";
                lst = EntityTool.ToList<orderDishForCallNumber>(DataManager.Instance.ExecuteQueryReturnTable(sql, null));
                // No row means the order is unknown, outside the window, already in state 2 or 3,
                // or has no enabled dishes of a shown type; all of these return an empty string.
                if (lst.Count <= 0)
                {
                    return "";
                }

                // The second query fetches only the members of package lines (dish.IsPackage = 1)
                // for the same order. Each row carries OrderZhuoTaiDishID so it can be attached to
                // its parent line in the loop below.
                string detailSql = " select info.UID as OrderID, detail.UID as DishUID,detail.DishName,(detail.DishNum + detail.DishZengSongNum) as DishNum,detail.ZuoFaNames,detail.KouWeiNames,detail.Memo6 as pl,detail.OrderZhuoTaiDishID,(detail.DishNum + detail.DishZengSongNum)*(dish.DishNum + dish.DishZengSongNum) as DishPackageTotalNum,'' as IsCallNumner  " +
              " from HisOrderInfo info   " +
              " inner join HisOrderZhuoTaiDish dish on info.UID = dish.OrderID   " +
              " inner join HisOrderPackageDishDetail detail on dish.UID = detail.OrderZhuoTaiDishID  " +
              " inner join BaseDish on BaseDish.UID = detail.DishID  " +
              " inner join BaseDishType on BaseDishType.UID = BaseDish.TypeID  " +
              " where BaseDish.IsEnable = 1 and BaseDishType.IsEnable = 1 and info.StoreID =  " + UserManager.CurrentStoreID +
              " and info.UID NOT IN(SELECT OrderID FROM JiaoHaoRecord WHERE(IsCallNumber = 2 OR IsCallNumber = 3) and UpdateTime BETWEEN '" + startTimeStr + "' and '" + endTimeStr + "')  " +
              " and info.JieSuanTime BETWEEN '" + startTimeStr + "' and '" + endTimeStr + "' " +
              " and dish.IsPackage = 1  and(detail.ParentID = '' or detail.ParentID is null) " +
              WeiXinCallNum.GetDishTypeAndDishShowCondition() +
              " and info.UID='" + EscapeSql(orderId) + "'  " +
              " order by detail.SongDanTime asc";
                orderDishDetailLst = EntityTool.ToList<OrderDishDetailForCallNumber>(DataManager.Instance.ExecuteQueryReturnTable(detailSql, null));
                //获取手机
                string memberPhone = string.Empty;
                // Order-level fields are read from the first row. The phone lookup is a remote
                // call made only for members, and GetMemberPhone yields an empty string on any
                // failure.
                if (lst[0].IsMember == true)
                {
                    memberPhone = GetMemberPhone(lst[0].MemberID, lst[0].OrderCode);
                }
                //定义一个list订正保存菜品
                List<OrderDish> listOrderDish = new List<OrderDish>();
                for (int i = 0; i < lst.Count; i++)
                {
                    orderDishForCallNumber onlyForFindDish = lst[i];
                    List<OrderDishDetail> listOrderDishDetail = new List<OrderDishDetail>();
                    //是套餐，就添加菜品套餐详情
                    if (onlyForFindDish.IsPackage == true)
                    {
                        // Members are matched to their parent line through DishUID. Their DishNum
                        // is the member's own count, not multiplied by the parent's count.
                        listOrderDishDetail = (from detail in orderDishDetailLst
                                               where detail.OrderZhuoTaiDishID == onlyForFindDish.DishUID
                                               select new OrderDishDetail
                                               {
                                                   DishName = detail.DishName,
                                                   DishNum = detail.DishNum,
                                                   ZuoFaNames = detail.ZuoFaNames,
                                                   KouWeiNames = detail.KouWeiNames,
                                                   pl = detail.pl,
                                               }).ToList();
                    }
                    //然后添加点菜对象下面添加菜品详情集合
                    OrderDish itemOrderDish = new OrderDish();
                    itemOrderDish.DishName = onlyForFindDish.DishName;
                    itemOrderDish.DishNum = onlyForFindDish.DishNum;
                    itemOrderDish.ZuoFaNames = onlyForFindDish.ZuoFaNames;
                    itemOrderDish.KouWeiNames = onlyForFindDish.KouWeiNames;
                    itemOrderDish.pl = onlyForFindDish.pl;
                    itemOrderDish.IsPcakage = onlyForFindDish.IsPackage;
                    // Non-package lines get an empty list rather than null, so detail is never
                    // null on any line.
                    itemOrderDish.detail = listOrderDishDetail;

                    listOrderDish.Add(itemOrderDish);
                }

                //最后再把数据序列化为需要的json格式
                MobilePhoneDetailsDisplay mpDetailsDisplay = new MobilePhoneDetailsDisplay();
                mpDetailsDisplay.OrderID = lst[0].OrderID;
                mpDetailsDisplay.OrderCode = lst[0].OrderCode;
                mpDetailsDisplay.Name = lst[0].MemberName;
                mpDetailsDisplay.ZhuoTaiName = lst[0].ZhuoTaiName;
                mpDetailsDisplay.Phone = memberPhone;
                // The total counts only top-level lines, so a package ordered twice adds 2 here,
                // whereas GetAllOrderInfo multiplies it by its members' counts.
                mpDetailsDisplay.DishNum = lst.Sum(p => p.DishNum);
                mpDetailsDisplay.dish = listOrderDish;
                return JsonTool.Serialize(mpDetailsDisplay);

            }
            catch (Exception ex)
            {
                Log.WriteLog("MobileCallNumberInterface GetOrderDetail 系统错误，错误原因:" + ex.ToString());
                return "";
            }

        }


        /// <summary>
        /// Shape of one top-level dish line in the GetOrderDetail result; when the line is a
        /// package, its members are in detail.
        /// </summary>
        public class OrderDish
        {
            public string DishName { get; set; }

            public decimal DishNum { get; set; }

            public string ZuoFaNames { get; set; }

            public string KouWeiNames { get; set; }

            public string pl { get; set; }

            public bool IsPcakage { get; set; }

            public List<OrderDishDetail> detail { get; set; }


        }

        /// <summary>
        /// One package member attached to an OrderDish, holding the member's own count and options.
        /// </summary>
        public class OrderDishDetail
        {
            public string DishName { get; set; }

            public decimal DishNum { get; set; }

            public string ZuoFaNames { get; set; }

            public string KouWeiNames { get; set; }

            public string pl { get; set; }
        }

        /// <summary>
        /// Root object that GetOrderDetail serializes. Name is filled from MemberName, Phone from
        /// GetMemberPhone, and DishNum from the top-level total.
        /// </summary>
        public class MobilePhoneDetailsDisplay
        {
            public string OrderID { get; set; }

            public string OrderCode { get; set; }

            public string Name { get; set; }

            public string Phone { get; set; }

            public string ZhuoTaiName { get; set; }

            public decimal DishNum { get; set; }

            public List<OrderDish> dish { get; set; }
        }

        /// <summary>
        /// 叫号
        /// </summary>
        /// <param name="OrderID"></param>
        /// <param name="ZhuoTaiName"></param>
        /// <returns></returns>
        public static string JiaoHaoAll(string OrderID, string ZhuoTaiName)
        {
            // Calls an order for pickup. It refuses orders already in state 2 or 3; otherwise it
            // creates or bumps an order-level row in state 1, clears that order's machine channel
            // rows, then notifies. It returns a serialized HandleResult whose Data is a
            // JiaoHaoOrGuoHaoInfo with Type 1 on success, or ResultCode 1 with a message
            // otherwise.
            HandleResult dbResult = new HandleResult();
            try
            {
                // A missing table name is filled from the newest HisOrderZhuoTai row of the order;
                // if none is found it stays empty.
                if (string.IsNullOrEmpty(ZhuoTaiName))
                {
                    ZhuoTaiName = GetZhuoTaiNameByOrderID(OrderID);
                }
                // This check has no time window: a state 2 or 3 row for the order from any time
                // blocks another call, until DeleteCallNumberData removes it.
                string strSql = "  select * from JiaoHaoRecord where (IsCallNumber=3 or IsCallNumber=2) and OrderID='" + EscapeSql(OrderID) + "'";
                DataTable dt3 = DataManager.Instance.ExecuteQueryReturnTable(strSql, null);
                if (dt3.Rows.Count <= 0)
                {
                    //登帐时间
                    string now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                    //门店Id
                    int storeId = UserManager.CurrentStoreID;
                    string currentUser = UserManager.CurrentUserID;

                    //取出数据库中叫号记录，查询出来为空
                    string sql = "  select * from JiaoHaoRecord where OrderID='" + EscapeSql(OrderID) + "' and OrderZhuoTaiDishUID='' and IsCallNumber=1 ";
                    DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
                    string uid = "";
                    List<string> listSql = new List<string>();
                    //存在更新数据
                    if (dt.Rows.Count > 0)
                    {
                        uid = dt.Rows[0]["UID"].ToString();
                        // A repeat call increments Count, and InformJiaoHaoForWeiXin reads that
                        // sum so the customer notice goes out only on the first call.
                        listSql.Add(" Update JiaoHaoRecord set UpdateUser='" + currentUser + "',UpdateTime='" + now + "',Count=Count+1 where UID='" + uid + "'");

                    }
                    //否则我们新增
                    else
                    {
                        uid = Guid.NewGuid().ToString("N");
                        // A new record starts in state 1 with Count 1, and its UID is kept for the
                        // CallNumServer push below.
                        string insertSql = " INSERT INTO JiaoHaoRecord(UID,StoreID,OrderID,OrderZhuoTaiDishUID,ZTName,DishName,IsCallNumber,Count,Memo,AddUser,AddTime,UpdateUser,UpdateTime)  VALUES('" + uid + "', " + storeId.ToString() + ",'" + EscapeSql(OrderID) + "','','" + EscapeSql(ZhuoTaiName) + "','',  1,1,'','" + currentUser + "' ,'" + now + "','" + currentUser + "','" + now + "')";
                        listSql.Add(insertSql);
                    }

                    //把可能有的点菜通道号清空
                    listSql.Add(" delete From MachineJiaoHaoRecord where JiaoHaoRecordUID in(select UID from JiaoHaoRecord where OrderID='" + EscapeSql(OrderID) + "' and (OrderZhuoTaiDishUID is null or OrderZhuoTaiDishUID=''))");


                    // Notices go out only after the batch reports success, so a failed write gives
                    // ResultCode 1 and sends nothing.
                    if (DataManager.Instance.ExecuteBatch(listSql))
                    {

                        JiaoHaoOrGuoHaoInfo retValue = new JiaoHaoOrGuoHaoInfo();
                        retValue.OrderID = OrderID;
                        retValue.ZhuoTaiName = ZhuoTaiName;
                        retValue.Type = 1;
                        dbResult = new HandleResult() { ResultCode = 0, Message = "", Data = retValue };
                        //处理叫号通道逻辑
                        if (Settings.GetLocalSetting<string>("CallNumMode", "1") == "1")
                        {
                            CallNumServer.SendJiaoHaoRecord(uid);
                        }
                        else
                        {
                            System.Threading.ThreadPool.QueueUserWorkItem((o) =>
                            {
                                TTSManager.Instance.Play(ZhuoTaiName + "账单已准备好，请前来取餐！", true, 1);
                            });
                        }
                        //微信小程序端的逻辑处理
                        if (Settings.GetLocalParamValue("IsEnableMobileCallNumber", "0") == "1")
                        {
                            // The customer notice runs on a pool thread and cannot change the
                            // returned result. The lambda captures storeId, OrderID and
                            // ZhuoTaiName as they are at this point.
                            System.Threading.ThreadPool.QueueUserWorkItem((o) =>
                            {
                                InformJiaoHaoForWeiXin(storeId.ToString(), OrderID, ZhuoTaiName);
                            });
                        }
                        if (Settings.GetSystemConfig("IsUploadCallNumInfo", "0").Equals("1"))
                        {
                            System.Threading.ThreadPool.QueueUserWorkItem((o) =>
                            {
                                // The mini-program upload is likewise queued and does not delay
                                // the reply.
                                WeiXinCallNum.InformMiniProgram();
                            });
                        }


                    }
                    else
                    {
                        dbResult = new HandleResult() { ResultCode = 1, Message = "更新【账单号为:" + OrderID + "】的所有数据失败,请重新尝试!", Data = "" };
                    }

                }
                else
                {
                    // No batch runs in this case, and no notice is sent.
                    dbResult = new HandleResult() { ResultCode = 1, Message = "该账单已过号，不能重复处理!", Data = "" };
                }

            }
            catch (Exception ex)
            {
                Log.WriteLog("MobileCallNumberInterface JiaoHaoAll 系统错误，错误原因:" + ex.ToString());
                dbResult = new HandleResult() { ResultCode = 1, Message = "叫号失败!", Data = "" };
            }
            return JsonTool.Serialize(dbResult);
        }

        /// <summary>
        /// 过号方法
        /// </summary>
        /// <param name="OrderID"></param>
        /// <param name="ZhuoTaiName"></param>
        /// <returns></returns>
        public static string GuoHaoMethod(string OrderID, string ZhuoTaiName)
        {
            // Marks an order as passed. Existing non-final rows decide the new state: 3 if any of
            // them is in state 1, otherwise 2. The order-level row is then written with that state
            // and its Count is incremented. It returns a serialized HandleResult whose Data has
            // Type 2.
            HandleResult dbResult = new HandleResult();
            try
            {
                if (string.IsNullOrEmpty(ZhuoTaiName))
                {
                    ZhuoTaiName = GetZhuoTaiNameByOrderID(OrderID);
                }
                string uid = String.Empty;
                string now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                int storeId = UserManager.CurrentStoreID;
                string currentUser = UserManager.CurrentUserID;
                //取出叫号记录，查询出来不为空，且叫号记录（叫号状态 != 2,已过号）
                string sql = "  select * from JiaoHaoRecord where ((IsCallNumber !=2 and IsCallNumber !=3) or (IsCallNumber is NULL OR IsCallNumber='' )) and OrderID='" + EscapeSql(OrderID) + "'";
                DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
                //存在更新数据
                if (dt.Rows.Count > 0)
                {
                    //如果存在已叫号记录（叫号状态=1），修改叫号状态为3
                    //否则修改叫号状态为2
                    int state = dt.Select("IsCallNumber = 1", "").ToList().Count > 0 ? 3 : 2;
                    // The row changed below is the order-level one, in whatever state; dish-level
                    // rows keep their state.
                    string sqlSelect = " select * from JiaoHaoRecord where OrderID='" + EscapeSql(OrderID) + "' and (OrderZhuoTaiDishUID is Null or OrderZhuoTaiDishUID='') ";
                    DataTable dSelect = DataManager.Instance.ExecuteQueryReturnTable(sqlSelect, null);
                    List<string> listSql = new List<string>();

                    if(dSelect.Rows.Count <= 0)
                    {
                        uid = Guid.NewGuid().ToString("N");
                        // When no order-level row exists, one is inserted with Count 1, and the
                        // update in the same batch raises it to 2.
                        string insertSql = " INSERT INTO JiaoHaoRecord(UID,StoreID,OrderID,OrderZhuoTaiDishUID,IsCallNumber,ZTName,DishName,Count,Memo,AddUser,AddTime,UpdateUser,UpdateTime)  VALUES('" + uid + "', " + storeId.ToString() + ",'" + EscapeSql(OrderID) + "',''," + state.ToString() + ",'" + EscapeSql(ZhuoTaiName) + "','',  1,'','" + currentUser + "' ,'" + now + "','" + currentUser + "','" + now + "')";
                        listSql.Add(insertSql);
                    }
                    else
                    {
                        uid = dSelect.Rows[0]["UID"].ToString();
                    }

                    // Also rewrites ZTName, so a table name looked up above replaces the stored
                    // one.
                    listSql.Add(" Update JiaoHaoRecord set Count=Count+1,IsCallNumber=" + state.ToString() + ",ZTName='" + EscapeSql(ZhuoTaiName) + "',UpdateUser='" + UserManager.CurrentUserID + "',UpdateTime='" + now + "' where UID ='" + uid + "'");

                    if (DataManager.Instance.ExecuteBatch(listSql))
                    {

                        JiaoHaoOrGuoHaoInfo retValue = new JiaoHaoOrGuoHaoInfo();
                        retValue.OrderID = OrderID;
                        retValue.ZhuoTaiName = ZhuoTaiName;
                        retValue.Type = 2; //1表示叫号，2表示过号
                        dbResult = new HandleResult() { ResultCode = 0, Message = "", Data = retValue };
                        // There is no voice branch here; in other modes nothing is sent to the
                        // screen.
                        if (Settings.GetLocalSetting<string>("CallNumMode", "1") == "1")
                        {
                            CallNumServer.SendJiaoHaoRecord(uid);
                        }

                        if (Settings.GetLocalParamValue("IsEnableMobileCallNumber", "0") == "1")
                        {
                            // The pass notice is queued only when mobile call-number is enabled;
                            // its outcome is logged inside InformGuoHaoForWeiXin and never affects
                            // the reply.
                            System.Threading.ThreadPool.QueueUserWorkItem((o) =>
                            {
                                InformGuoHaoForWeiXin(storeId.ToString(), OrderID, ZhuoTaiName);
                            });

                        }

                        if (Settings.GetSystemConfig("IsUploadCallNumInfo", "0").Equals("1"))
                        {
                            System.Threading.ThreadPool.QueueUserWorkItem((o) =>
                            {
                                WeiXinCallNum.InformMiniProgram();
                            });
                        }

                    }
                    else
                    {
                        dbResult = new HandleResult() { ResultCode = 1, Message = "过号出错!", Data = "" };
                    }
                }
                else //过号的时候，如果原本没有数据，就是过号数据不一致的问题，但是新增过号表，改为叫号状态为2
                {
                    // Reached both when the order has no rows at all and when every row is already
                    // in state 2 or 3. In either case, a single statement writes a fresh
                    // order-level row in state 2 with Count 1, and the same notices follow.
                    uid = Guid.NewGuid().ToString("N");
                    string insertSql = " INSERT INTO JiaoHaoRecord(UID, StoreID,OrderID,OrderZhuoTaiDishUID,Count,IsCallNumber,ZTName,DishName,Memo,AddUser,AddTime,UpdateUser,UpdateTime)  VALUES('" + uid + "'," + storeId.ToString() + ",'" + EscapeSql(OrderID) + "','',  1,2,'" + EscapeSql(ZhuoTaiName) + "','','','" + currentUser + "' ,'" + now + "','" + currentUser + "','" + now + "')";
                    if (DataManager.Instance.ExecuteNonQuery(insertSql))
                    {
                        JiaoHaoOrGuoHaoInfo retValue = new JiaoHaoOrGuoHaoInfo();
                        retValue.OrderID = OrderID;
                        retValue.ZhuoTaiName = ZhuoTaiName;
                        retValue.Type = 2; //1表示叫号，2表示过号
                        dbResult = new HandleResult() { ResultCode = 0, Message = "", Data = retValue };
                        if (Settings.GetLocalSetting<string>("CallNumMode", "1") == "1")
                        {
                            CallNumServer.SendJiaoHaoRecord(uid);
                        }

                        if (Settings.GetLocalParamValue("IsEnableMobileCallNumber", "0") == "1")
                        {
                            System.Threading.ThreadPool.QueueUserWorkItem((o) =>
                            {
                                InformGuoHaoForWeiXin(storeId.ToString(), OrderID, ZhuoTaiName);
                            });

                        }
                        if (Settings.GetSystemConfig("IsUploadCallNumInfo", "0").Equals("1"))
                        {
                            System.Threading.ThreadPool.QueueUserWorkItem((o) =>
                            {
                                WeiXinCallNum.InformMiniProgram();
                            });
                        }
                    }
                    else
                    {
                        dbResult = new HandleResult() { ResultCode = 1, Message = "过号出错!", Data = "" };
                    }
                }


            }
            catch (Exception ex)
            {
                Log.WriteLog("MobileCallNumberInterface GuoHaoMethod 系统错误，错误原因:" + ex.ToString());
                dbResult = new HandleResult() { ResultCode = 1, Message = "过号失败!", Data = "" };
            }
            return JsonTool.Serialize(dbResult);
        }


        private static void InformJiaoHaoForWeiXin(string storeId, string OrderID, string ZhuoTaiName)
        {
            // Sends the customer pickup notice only when the summed Count over all of the order's
            // rows is below 2. After the first JiaoHaoAll, the order-level row has Count 1 and the
            // notice goes out; a second call raises it to 2 and nothing is sent. Null counts are
            // treated as 0, and an order with no rows sums to 0.
            try
            {
                string sql = "select IFNULL(SUM(IFNULL(Count,0)),0) as Count from JiaoHaoRecord where OrderID='" + EscapeSql(OrderID) + "'";
                DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
                if (dt.Rows.Count > 0 && Convert.ToInt32(dt.Rows[0]["Count"].ToString()) < 2)
                {
                    JObject jo = new JObject();
                    jo.Add("OrderID", OrderID);
                    // OrderID is sent both plain and RSA-encrypted by EncryptorManager.
                    jo.Add("OrderIDEnc", EncryptorManager.RSAEncrypt(OrderID));
                    jo.Add("StoreID", storeId);
                    jo.Add("Title", "取餐通知");
                    // The doubled backslash puts a backslash and an n into the text, not a line
                    // break.
                    jo.Add("Keyword1", "您的账单已准备好，请至取餐台取餐!\\n取餐号:" + ZhuoTaiName);
                    jo.Add("Remark", "");
                    string paraUrl = jo.ToString();
                    string url = Settings.WeiXinUrl + "/AjaxHandler.ashx?methodName=SendForZiTi";
                    ResponsedResult resOrder = WebTool.PostHttp(url, paraUrl);
                }
            }
            catch (Exception ex)
            {
                // The method runs on a pool thread, so logging is the only trace of a failure.
                Log.WriteLog("MobileCallNumberInterface InformJiaoHaoForWeiXin 系统错误，错误原因:" + ex.ToString());
            }
        }

        private static void InformGuoHaoForWeiXin(string storeId, string OrderID, string ZhuoTaiName)
        {

            try
            {
                // Asks the AfterNumber endpoint first and sends the pickup notice only when it
                // answers ResultCode 0; every other path logs and stops. CurrentGroupID is read on
                // the pool thread when this work runs.
                ResponsedResult resGetVerify = WebTool.GetHttp(Settings.WeiXinUrl + "/AjaxHandler.ashx?methodName=AfterNumber&StoreID=" + storeId + "&GroupID=" + UserManager.CurrentGroupID + "&OrderID=" + OrderID);
                if (resGetVerify.Result == true)
                {
                    // Value must hold a HandleResult in JSON. Invalid JSON makes Json.NET throw,
                    // which lands in the catch below.
                    HandleResult hrt = JsonConvert.DeserializeObject<HandleResult>(resGetVerify.Value.ToString());
                    if (hrt.ResultCode == 0)
                    {
                        JObject jo = new JObject();
                        jo.Add("OrderID", OrderID);
                        jo.Add("OrderIDEnc", EncryptorManager.RSAEncrypt(OrderID));
                        jo.Add("StoreID", storeId);
                        jo.Add("Title", "取餐成功");
                        jo.Add("Keyword1", "您的账单" + ZhuoTaiName + "已取走，祝您用餐愉快！");
                        jo.Add("Remark", "");
                        string paraUrl = jo.ToString();
                        string url = Settings.WeiXinUrl + "/AjaxHandler.ashx?methodName=SendForZiTi";
                        ResponsedResult resOrder = WebTool.PostHttp(url, paraUrl);
                        // Only a failed POST is logged; a successful one is silent.
                        if (resOrder.Result == false)
                        {
                            Log.WriteLog("MobileCallNumberInterface InformGuoHaoForWeiXin AfterNumber responsedResult【OrderID=" + OrderID + "】,错误原因:" + resOrder.ErrorInfo);
                        }
                    }
                    else
                    {
                        Log.WriteLog("MobileCallNumberInterface InformGuoHaoForWeiXin AfterNumber 解析错误，错误原因:" + hrt.Message);
                    }
                }
                else
                {
                    Log.WriteLog("MobileCallNumberInterface InformGuoHaoForWeiXin AfterNumber 请求错误，错误原因:" + resGetVerify.ErrorInfo);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("MobileCallNumberInterface InformGuoHaoForWeiXin 系统错误，错误原因:" + ex.ToString());
            }
        }

        /// <summary>
        /// 获取会员电话
        /// </summary>
        /// <param name="memberId">会员id</param>
        /// <param name="orderCode"></param>
        /// <returns></returns>
        private static string GetMemberPhone(string memberId, string orderCode)
        {
            // Returns the member's mobile phone, or an empty string in any of these cases:
            // memberId is empty, the request or the service reports failure, Data is empty or an
            // empty array, or anything throws.
            string memberPhone = string.Empty;
            try
            {
                if (!String.IsNullOrEmpty(memberId))
                {
                    string url = Settings.MemberUrl + "/AjaxHandler.ashx?methodName=GetMemberByMemberUID&GroupID="
                        + UserManager.CurrentGroupID + "&UID=" + memberId;
                    ResponsedResult resGetVerify = WebTool.GetHttp(url);
                    if (resGetVerify.Result == true)
                    {
                        HandleResult hrt = JsonConvert.DeserializeObject<HandleResult>(resGetVerify.Value.ToString());
                        if (hrt.ResultCode == 0)
                        {
                            //   如果有会员信息
                            if (!Object.Equals(hrt.Data, null) && !string.IsNullOrEmpty((String)hrt.Data.ToString()))
                            {
                                // Data must be a JSON array of members, and only the first entry's
                                // MobilePhone is used.
                                JArray jsonMemberInfo = JArray.Parse(hrt.Data.ToString());
                                if (jsonMemberInfo.Count > 0)
                                {
                                    memberPhone = jsonMemberInfo[0]["MobilePhone"].ToString();
                                }
                            }
                        }
                        else
                        {
                            Log.WriteLog("MobileCallNumberInterface GetOrderDetail 返回值出错, OrderCode="
                                + orderCode + ",memberId=" + memberId + " | " + hrt.Message);
                        }

                    }
                    else
                    {
                        Log.WriteLog("MobileCallNumberInterface GetOrderDetail 请求出错,OrderCode="
                            + orderCode + ",memberId=" + memberId + " | " + resGetVerify.ErrorInfo);
                    }

                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("MobileCallNumberInterface GetMemberPhone 系统错误,OrderCode=" + orderCode + ",MemberId ="
                    + memberId + ",错误原因:" + ex.ToString());
            }

            return memberPhone;
        }

        /// <summary>
        /// 根据账单id查询桌台名称
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        private static string GetZhuoTaiNameByOrderID(string orderId)
        {
            // Returns ZhuoTaiName from the most recent HisOrderZhuoTai row of the order by
            // addtime. It returns an empty string when no row exists or the query fails.
            string zhuoTaiName = string.Empty;
            try
            {

                string sql = "select UID,OrderID,ZhuoTaiName from HisOrderZhuoTai where OrderID='" + EscapeSql(orderId) + "' order by addtime desc";
                DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
                if (dt.Rows.Count > 0)
                {
                    zhuoTaiName = dt.Rows[0]["ZhuoTaiName"].ToString();
                }

            }
            catch (Exception ex)
            {
                Log.WriteLog("MobileCallNumberInterface GetZhuoTaiNameByOrderID 系统错误,【orderId=" + orderId + "】错误原因：" + ex.ToString());
                zhuoTaiName = "";
            }
            return zhuoTaiName;
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal; for
            // example, a'b becomes a''b. Null stays null, and string concatenation then renders it
            // as empty.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 删除叫号,码牌，过号数据
        /// </summary>
        public static void DeleteCallNumberData()
        {
            try
            {
                // Prunes call records by UpdateTime. The cutoff is the start plus one day minus
                // one second, then minus two days. With a 06:00:00 start, the cutoff is 05:59:59
                // on the previous day, so the current and the previous windows are kept.
                DateTime startTime = WeiXinCallNum.GetStartTimeForCallNum();
                startTime.ToString("yyyy-MM-ddTHH:mm:ss");
                DateTime endTime = startTime.AddDays(1).AddSeconds(-1);
                endTime = endTime.AddDays(-2);
                string endTimeStr = endTime.ToString("yyyy-MM-ddTHH:mm:ss");
                List<string> listSql = new List<string>();

                listSql.Add("DELETE FROM JiaoHaoRecord WHERE UpdateTime<'" + endTimeStr + "'");
                listSql.Add("DELETE FROM MachineJiaoHaoRecord WHERE UpdateTime<'" + endTimeStr + "'");

                // Both deletes run as one batch. A false result is logged together with the
                // statements and is not retried.
                if (!DataManager.Instance.ExecuteBatch(listSql))
                {
                    Log.WriteLog("MobileCallNumberInterface DeleteCallNumberData 失败!sqlList=" + string.Join(",", listSql));
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("MobileCallNumberInterface DeleteCallNumberData 系统错误,错误原因:" + ex.ToString());
            }
        }

        /// <summary>
        /// Data payload of a successful JiaoHaoAll or GuoHaoMethod result. Type is 1 for a call and
        /// 2 for a pass.
        /// </summary>
        public class JiaoHaoOrGuoHaoInfo
        {
            public string OrderID { get; set; }
            public string ZhuoTaiName { get; set; }
            public int Type { get; set; }
        }
    }
}
