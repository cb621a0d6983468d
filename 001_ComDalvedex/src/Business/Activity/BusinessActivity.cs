/*
 * Issues coupons to the member when a bill is settled. It asks every coupon-giving activity how
 * many coupons the order has earned, then writes one ActivityQuanList row per coupon type for each
 * activity. A spend-threshold activity (type 3) divides the order's paid amount by the activity
 * price. A purchase activity (type 5) divides the quantity bought of each listed dish by the
 * required count. After each activity's rows are written in one batch, the operation is logged and
 * coupon sending is started on a thread-pool thread.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Com.Dalvedex.Business.Activity
{
    /// <summary>
    /// 营销活动业务处理类
    /// </summary>
    public class BusinessActivity
    {
        /// <summary>
        /// 餐厅营销活动业务处理对象
        /// </summary>
        public static BusinessActivity Instance = new BusinessActivity();
        protected object lockRef = new object();
        /// <summary>
        /// 台位结账时，对符合条件的活动进行送券处理
        /// </summary>
        /// <param name="orderInfo"></param>
        public void ApplyZengQuanActivity(HisOrderInfo orderInfo)
        {
            // Computes all qualifying activities first and then writes them, so the SQL work
            // happens only for activities that produced coupons.
            var allZengQuanList = GetAllZengQuanList(orderInfo.UID);
            ApplyZengQuanActivity(allZengQuanList, orderInfo);
        }

        /// <summary>
        /// 台位结账时，对符合条件的活动进行送券处理
        /// 对活动循环处理，发起送券，改为一次性送券
        /// </summary>
        /// <param name="orderInfo"></param>
        private void ApplyZengQuanActivity(SortedList<string, ActivityQuan> allActivityZengQuanList, HisOrderInfo orderInfo)
        {
            foreach (ActivityQuan zengQuanList in allActivityZengQuanList.Values)
            {
                // One timestamp per activity, reused for AddTime and UpdateTime of every row in
                // that activity's batch.
                var addTimeAll = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                var logStr = "";
                foreach (QuanInfo quanInfo in zengQuanList.QuanList)
                {
                    if (logStr != "")
                        logStr += "、";

                    logStr += quanInfo.QuanName + "【" + quanInfo.Num + "】张";
                }
                // The log text joins each coupon as name and count with "、", e.g. two coupon types
                // give "A【2】张、B【1】张".
                logStr = "账单【" + orderInfo.OrderCode + "】活动【" + zengQuanList.Activity.ActivityName + "】,发起送券：" + logStr;
                List<string> sqlList = new List<string>();
                foreach (QuanInfo quanInfo in zengQuanList.QuanList)
                {
                    // Each row gets a fresh GUID, status 0 and the order's BAK2 value in the
                    // MemberID column. EscapeSql doubles single quotes, and a null value
                    // concatenates as an empty string.
                    var sql = @"INSERT INTO ActivityQuanList(UID, GroupID, StoreID, OrderID, ActivityID,ActivityName, MemberID, QuanID, Num, Status,StartTime,EndTime,AddTime, AddUser, UpdateTime, UpdateUser)  VALUES('" + CommonTool.GetGuid() + "'," + UserManager.CurrentGroupID +
                                                "," + UserManager.CurrentStoreID + ",'" + EscapeSql(orderInfo.UID) + "','" + EscapeSql(zengQuanList.Activity.UID) + "','" + EscapeSql(zengQuanList.Activity.ActivityName) + "','"
                    + EscapeSql(orderInfo.BAK2) + "','" + EscapeSql(quanInfo.QuanID) + "'," + quanInfo.Num + ",0,'" + quanInfo.StartTime.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + quanInfo.EndTime.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + addTimeAll + "','"
                                                + EscapeSql(UserManager.CurrentUserName) + "','" + addTimeAll + "','"
                                                + EscapeSql(UserManager.CurrentUserName) + "')";
                    sqlList.Add(sql);
                }

                // The && short-circuits, so an empty list never reaches ExecuteBatch. The log and
                // the send happen only when the batch reports success.
                if (sqlList.Count > 0 && DataManager.Instance.ExecuteBatch(sqlList))
                {
                    Log.WriteOperationLog(E_LOG_SOURCE.SERVICE, logStr, "", "");
                    // The coupon send is queued without waiting, so settlement returns before it
                    // finishes.
                    System.Threading.ThreadPool.QueueUserWorkItem(o => { AsynchronousOP.getInstance.SendCouponImmediately(); });//否则给会员送券不及时
                }
            }
        }

        /// <summary>
        /// 获取所有符合条件赠券的活动和可送的券数量
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        private SortedList<string, ActivityQuan> GetAllZengQuanList(string orderID)
        {
            SortedList<string, ActivityQuan> activityQuan = new SortedList<string, ActivityQuan>();
            var zengquanService = BaseDataHandler.Instance.GetZengQuanActivity();
            foreach (BaseActivity a in zengquanService)
            {
                List<QuanInfo> quanList = new List<QuanInfo>();
                // Only types 5 and 3 produce coupons; any other type is skipped by the final else.
                // An activity whose list comes back empty is also left out.
                if (a.ActivityType == 5)//购券
                {
                    quanList = GetGouPinQuanListForActivity(orderID, a);
                    if (quanList.Count <= 0) continue;
                }
                else if (a.ActivityType == 3)//满赠
                {
                    quanList = GetManZengQuanListForActivity(orderID, a);
                    if (quanList.Count <= 0) continue;
                }
                else continue;
                ActivityQuan actQuan = new ActivityQuan();
                actQuan.Activity = a;
                actQuan.QuanList = quanList;
                // A later activity with the same UID would replace the earlier entry.
                activityQuan[a.UID] = actQuan;//指定键，在遍历活动时，就可根据key赋值，不需维护遍历的索引值j
            }
            return activityQuan;
        }

        /// <summary>
        /// 获取订单赠券活动在订单中的赠券次数
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="activity"></param>
        /// <returns></returns>
        private int GetQuanNumForActivity(string orderID, BaseActivity activity)
        {
            string dishTypeIDs = EscapeSql(activity.DishTypeIDs);
            string dishIDs = EscapeSql(activity.DishIDs);
            string safeOrderID = EscapeSql(orderID);
            int quanNum = 0;
            // Only types 3 and 4 are counted here; any other type returns 0.
            if (activity.ActivityType == 3 || activity.ActivityType == 4)
            {
                string quanNumQuery = "";
                if (!DataManager.UsingSqlServer)
                {
                    // Sums DishPaidMoney of non-returned dishes (status 1) in the order. A dish
                    // counts when both its type ID and dish ID occur as substrings of the
                    // activity's lists, or when neither does. IFNULL turns an empty sum into 0.
                    quanNumQuery = "SELECT IFNULL(sum(DishPaidMoney),0) as sum FROM  HisOrderZhuoTaiDish  WHERE OrderID = '" + safeOrderID + "' AND DishStatusID = 1 AND (('" + dishTypeIDs + "' like '%'||DishTypeID||'%' AND '" + dishIDs + "' like '%'||DishID||'%') OR ('" + dishTypeIDs + "' not like '%'||DishTypeID||'%' AND '" + dishIDs + "' not like '%'||DishID||'%'))";
                }
                else
                {
                    quanNumQuery = "SELECT IFNULL(sum(DishPaidMoney),0) as sum FROM  HisOrderZhuoTaiDish  WHERE OrderID = '" + safeOrderID + "' AND DishStatusID = 1 " +
                        "AND ((CHARINDEX(DishTypeID,'" + dishTypeIDs + "') > 0 AND CHARINDEX(DishID,'" + dishIDs + "') > 0) OR (CHARINDEX(DishTypeID,'" + dishTypeIDs + "') <= 0 AND CHARINDEX(DishID,'" + dishIDs + "') <= 0))";
                }
                DataTable dtQuanNum = DataManager.Instance.ExecuteQueryReturnTable(quanNumQuery, null);
                if (dtQuanNum.Rows.Count > 0)
                {
                    // The floor of paid amount over ActivityPrice, e.g. 250 / 100 gives 2 coupon
                    // sets. A zero ActivityPrice makes this decimal division throw.
                    quanNum = (int)Math.Floor(Convert.ToDecimal(dtQuanNum.Rows[0]["sum"].ToString()) / activity.ActivityPrice);
                }
            }
            return quanNum;
        }

        /// <summary>
        /// 根据赠券活动，获取相关的送券列表
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="activity"></param>
        /// <returns></returns>
        private List<QuanInfo> GetManZengQuanListForActivity(string orderID, BaseActivity activity)
        {
            if (activity.ActivityType != 3) return new List<QuanInfo>();

            int quanNum = GetQuanNumForActivity(orderID, activity);
            // Without IsOverLay the activity grants at most one set, e.g. 2 becomes 1. A count of
            // 0 ends here with an empty list.
            if (quanNum > 1 && !activity.IsOverLay) quanNum = 1;
            if (quanNum == 0) return new List<QuanInfo>();

            var actDetails = BaseDataHandler.Instance.GetRelatedActivityDetails(activity.UID);
            if (actDetails.Count <= 0) return new List<QuanInfo>();
            List<QuanInfo> quanList = new List<QuanInfo>();
            for (var i = 0; i < actDetails.Count; i++)
            {
                BaseActivityDetail actdetail = actDetails[i];
                QuanInfo qinfo = new QuanInfo();
                qinfo.QuanID = actdetail.ActivityDishID2;
                // Each detail line gives ActivityNum2 coupons per earned set, e.g. 3 per set × 2
                // sets = 6.
                qinfo.Num = actdetail.ActivityNum2 * quanNum;
                qinfo.QuanName = actdetail.BAK1;
                // TimeType 1 means a relative validity window; any other value copies the fixed
                // dates from the detail.
                if (actdetail.TimeType == 1)
                {
                    // Starts at midnight LaterDay days from now and ends one second before
                    // EffectDay days later. For example, LaterDay 1 and EffectDay 7 from the 10th
                    // gives the 11th 00:00:00 to the 17th 23:59:59.
                    qinfo.StartTime = DateTime.Now.AddDays(actdetail.LaterDay).Date; ;
                    qinfo.EndTime = qinfo.StartTime.AddDays(actdetail.EffectDay).AddSeconds(-1);
                }
                else
                {
                    qinfo.StartTime = actdetail.StartTime;
                    qinfo.EndTime = actdetail.EndTime;
                }
                quanList.Add(qinfo);
            }
            return quanList;
        }

        private List<QuanInfo> GetGouPinQuanListForActivity(string orderID, BaseActivity activity)
        {
            if (activity.ActivityType != 5) return new List<QuanInfo>();
            // Quantities are grouped per DishID, leaving out returned dishes and dishes flagged
            // IsTeJia.
            string queryDish = @"SELECT  DishID,sum(DishNum) as sum  FROM HisOrderZhuoTaiDish with(nolock) WHERE DishStatusID = 1 AND IsTeJia = 0 AND OrderID = '" + EscapeSql(orderID) + "'  GROUP BY DishID";//剔除已退和特价的菜品
            var dishes = DataManager.Instance.ExecuteQueryReturnTable(queryDish, null).ToDictionaryList();
            var actDetails = BaseDataHandler.Instance.GetRelatedActivityDetails(activity.UID);
            SortedList<string, QuanInfo> quanInfoDict = new SortedList<string, QuanInfo>();
            for (var i = 0; i < dishes.Count; i++)
            {
                var orderDish = dishes[i];
                // Only detail lines whose ActivityDishID1 matches the ordered dish apply; one dish
                // can match several lines.
                foreach (BaseActivityDetail actdetail in actDetails.Where(o => o.ActivityDishID1 == orderDish["DishID"].ToString()))
                {
                    // The floor of quantity bought over the required count, e.g. 5 bought with
                    // ActivityNum1 2 gives 2.
                    var quanNum = (int)Math.Floor(Convert.ToDecimal(orderDish["sum"].ToString()) / actdetail.ActivityNum1);
                    if (quanNum > 1 && !activity.IsOverLay) quanNum = 1;
                    // Dishes bought below the required count earn nothing.
                    if (quanNum < 1) continue;

                    QuanInfo qinfo = new QuanInfo();
                    qinfo.QuanID = actdetail.ActivityDishID2;//角色活动明细的ActivityDishID2为礼券ID
                    qinfo.Num = actdetail.ActivityNum2 * quanNum;
                    qinfo.QuanName = actdetail.BAK1;
                    if (actdetail.TimeType == 1)
                    {
                        qinfo.StartTime = DateTime.Now.AddDays(actdetail.LaterDay).Date; ;
                        qinfo.EndTime = qinfo.StartTime.AddDays(actdetail.EffectDay).AddSeconds(-1);
                    }
                    else
                    {
                        qinfo.StartTime = actdetail.StartTime;
                        qinfo.EndTime = actdetail.EndTime;
                    }

                    // Coupons of the same QuanID from different dishes are merged by adding their
                    // counts. The first entry's name and validity dates are kept.
                    if (quanInfoDict.ContainsKey(qinfo.QuanID))
                    {
                        quanInfoDict[qinfo.QuanID].Num = quanInfoDict[qinfo.QuanID].Num + qinfo.Num;
                    }
                    else
                    {
                        quanInfoDict[qinfo.QuanID] = qinfo;
                    }
                }
            }
            var quanList = new List<QuanInfo>();
            // SortedList yields the coupons ordered by QuanID.
            foreach (QuanInfo q in quanInfoDict.Values)
            {
                quanList.Add(q);
            }
            return quanList;
        }

        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// One coupon type to issue: its ID, count, display name and validity window.
        /// </summary>
        public class QuanInfo
        {
            public string QuanID { get; set; }
            public int Num { get; set; }
            public string QuanName { get; set; }
            public DateTime StartTime { get; set; }
            public DateTime EndTime { get; set; }
        }
        /// <summary>
        /// Pairs an activity with the coupons it earned for the order.
        /// </summary>
        public class ActivityQuan
        {
            public BaseActivity Activity { get; set; }
            public List<QuanInfo> QuanList { get; set; }
        }
    }
}
