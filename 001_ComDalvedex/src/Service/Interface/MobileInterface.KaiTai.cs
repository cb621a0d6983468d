/*
 * Opens dining tables from a mobile client. It builds a new order header (OrderInfo) and an
 * order-table record (OrderZhuoTai) for each table, then hands them to QianTai to save. The public
 * entry points are thin wrappers that fix the consumption and preordered-dish flags and then call
 * one of the protected ToTransfer methods, while KaiTaiByMobileNew does the whole job itself.
 * Every path first refuses once QianTai reports the daily balance as done, and then checks table
 * state and the operator before building anything. Store ID and the fallback operator come from
 * UserManager's current values, so every call depends on that session state. Results come back
 * either as a serialized HandleResult or, for the KaiTaiByMobile family, as a bare string.
 */
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Com.Dalvedex.Service.Interface
{
    public partial class MobileInterface
    {
        /// <summary>
        /// Opens one or more tables under a single order and returns a serialized HandleResult; the
        /// tables are given as a comma-separated ID list, an optional preordain UID is attached to
        /// the order, and isAutoAddConsume is passed through to QianTai.KaiTai. The checks run in
        /// this order: daily balance, any listed table already open, preordain existence, operator
        /// existence. The first check that fails sets Message and returns before any order is
        /// built.
        /// </summary>
        protected string KaiTaiNewToTransfer(string tmlcID, string zhuoTaiIDs, string totalPeopleNum, string operatorID, string hispreordainID, bool isAutoAddConsume)
        {
            HandleResult handleResult = new HandleResult();
            if (QianTai.IsFinishDailyBalance())
            {
                // Each early exit serializes the HandleResult with only Message set.
                handleResult.Message = "您今天已经完成日结操作";
                return JsonTool.Serialize(handleResult);
            }
            // When CheckExistKaiTai returns true the whole request stops, so no table in the list
            // is opened.
            if (CheckExistKaiTai(zhuoTaiIDs))
            {
                handleResult.Message = "有桌台已开台，刷新桌台状态后重新操作";
                return JsonTool.Serialize(handleResult);
            }
            //检查有没有指定的预定信息
            HisPreordain? hisPreordain = null;
            bool handlePreordain = false;
            if (!string.IsNullOrWhiteSpace(hispreordainID))
            {
                // Single quotes in the ID are doubled before it is placed inside the quoted
                // literal of the filter text, so a quote in the value stays part of the literal.
                hisPreordain = EntityTool.GetEntity<HisPreordain>("UID = '" + hispreordainID.Replace("'", "''") + "'", "");
                // A given UID that matches no preordain is an error, while an empty or blank
                // hispreordainID just means no preordain is linked.
                if (!object.Equals(null, hisPreordain))
                {
                    handlePreordain = true;
                }
                else
                {
                    handleResult.Message = "指定的预定信息不准确";
                    return JsonTool.Serialize(handleResult);
                }
            }
            //获取操作员信息
            SysGroupUser? user = EntityTool.GetEntity<SysGroupUser>("UID='" + (operatorID ?? "").Replace("'", "''") + "'", "");
            if (object.Equals(null, user))
            {
                handleResult.Message = "操作员信息不正确";
                return JsonTool.Serialize(handleResult);
            }
            // Everything from here on runs inside the try, including Convert.ToInt32 on
            // totalPeopleNum. A non-numeric people count therefore becomes an exception that is
            // logged and returned in Message rather than thrown to the caller.
            try
            {
                //生成订单主表
                DateTime currentTime = DateTime.Now;
                OrderInfo orderInfo = new OrderInfo();
                orderInfo.UID = CommonTool.GetGuid();
                orderInfo.StoreID = UserManager.CurrentStoreID;
                // GenOrderCode is called once; the same code is later written into the first table
                // record's Memo.
                orderInfo.OrderCode = QianTai.GenOrderCode();
                orderInfo.TMLCID = tmlcID;
                orderInfo.IsMember = false;
                orderInfo.IsFromWeb = false;
                orderInfo.PriceType = 1;
                orderInfo.TotalPeopleNum = Convert.ToInt32(totalPeopleNum);
                orderInfo.MemberID = "";
                orderInfo.MemberName = "";
                orderInfo.MemberLevel = 0;
                // A new order starts in the 已点单 status with every money total at zero and
                // BeginTime equal to EndTime.
                orderInfo.OrderStatus = (byte)OrderInfo.E_ORDER_STATUS.已点单;
                orderInfo.PreordainTypeID = "";
                // hisPreordain is non-null whenever handlePreordain is true, because the not-found
                // case has already returned.
                orderInfo.PreordainID = handlePreordain ? hisPreordain.UID : "";
                orderInfo.OrderYuanShiMoney = 0;
                orderInfo.OrderCostMoney = 0;
                orderInfo.OrderShiJiMoney = 0;
                orderInfo.OrderZheKouMoney = 0;
                orderInfo.OrderYouMianMoney = 0;
                orderInfo.OrderMoLingMoney = 0;
                orderInfo.OrderMemberMoney = 0;
                orderInfo.FaPiaoMoney = 0;
                orderInfo.OrderDesc = "";
                orderInfo.MergeTag = "";
                orderInfo.BeginTime = currentTime;
                orderInfo.EndTime = currentTime;
                orderInfo.FanJieSuanNum = 0;
                orderInfo.AddUser = operatorID;
                orderInfo.AddTime = currentTime;
                orderInfo.AddName = user.TrueName;
                orderInfo.UpdateUser = operatorID;
                orderInfo.UpdateTime = currentTime;
                orderInfo.Memo = "";
                orderInfo.TaiKaHao = "";
                orderInfo.JieSuanUserID = "";
                orderInfo.JieSuanUserName = "";
                orderInfo.BanCiHaoID = "";
                orderInfo.BAK1 = "";
                orderInfo.BAK2 = "";
                orderInfo.BAK3 = "";
                orderInfo.Source = 5;

                // Both the ASCII comma and the full-width comma separate IDs, and empty pieces are
                // dropped, so "A,,B，" yields two tables. A string made only of separators yields
                // none, and the loop below then adds no table records.
                string[] arrZhuoTaiIDs = zhuoTaiIDs.Split(new char[2] { ',', '，' }, StringSplitOptions.RemoveEmptyEntries);
                // Two or more tables make a merged order (IsMerge) that shares one LianTaiMark
                // generated by QianTai; a single table gets an empty mark.
                if (arrZhuoTaiIDs.Count() > 1)
                {
                    orderInfo.IsMerge = true;
                    orderInfo.LianTaiMark = QianTai.GenerateLianTaiMark();
                }
                else
                {
                    orderInfo.IsMerge = false;
                    orderInfo.LianTaiMark = "";
                }
                // index is 1-based and counts the tables processed so far. totalNum adds up the
                // people given to every table except the last, and isSetMinMoney records whether
                // any table has a minimum spend.
                int index = 1;
                int totalNum = 0;
                bool isSetMinMoney = false;
                //通过遍历桌台信息，生成订单桌台信息
                List<OrderZhuoTai> oztList = new List<OrderZhuoTai>();
                foreach (string item in arrZhuoTaiIDs)
                {
                    //先查BASEZHUOTAI中有无这个桌台
                    BaseZhuoTai baseZhuoTai = QianTai.GetBaseZhuoTai(item);
                    // A missing table aborts the whole request even if earlier tables were valid;
                    // nothing has been saved yet because KaiTai has not been called.
                    if (object.Equals(null, baseZhuoTai))
                    {
                        handleResult.Message = "未找到指定桌台";
                        return JsonTool.Serialize(handleResult);
                    }
                    int incPeopleNum = 0;
                    // People are split by integer division and the last table takes the remainder,
                    // so the parts always add up to the total. For example, 10 people over 3
                    // tables gives 3 and 3, then 10 - 6 = 4. With a single table, index 1 already
                    // equals Length, so that table gets the full count.
                    if (index >= arrZhuoTaiIDs.Length)
                    {
                        incPeopleNum = Convert.ToInt32(totalPeopleNum) - totalNum;
                    }
                    else
                    {
                        incPeopleNum = Convert.ToInt32(totalPeopleNum) / (arrZhuoTaiIDs.Length);
                        totalNum = totalNum + incPeopleNum;
                    }
                    OrderZhuoTai orderZhuoTai = new OrderZhuoTai();
                    orderZhuoTai.UID = CommonTool.GetGuid();
                    orderZhuoTai.StoreID = UserManager.CurrentStoreID;
                    orderZhuoTai.OrderID = orderInfo.UID;
                    orderZhuoTai.ZhuoTaiID = item;
                    orderZhuoTai.ZhuoTaiName = baseZhuoTai.ZTName;
                    orderZhuoTai.ZTPeopleNum = incPeopleNum;
                    orderZhuoTai.ZhuoTaiDishOrder = 0;
                    orderZhuoTai.WaiterID = operatorID;
                    orderZhuoTai.WaiterName = user.TrueName;
                    // Only the first table record, added while oztList is still empty, carries the
                    // order code in its Memo; every later record gets an empty Memo.
                    if (oztList.Count <= 0 && arrZhuoTaiIDs.Count() > 0)
                    {
                        orderZhuoTai.Memo = orderInfo.OrderCode; //将订单号写到第一个桌台备注里面用于标示
                    }
                    else
                    {
                        orderZhuoTai.Memo = "";
                    }
                    orderZhuoTai.AddUser = operatorID;
                    orderZhuoTai.AddTime = currentTime;
                    orderZhuoTai.UpdateUser = operatorID;
                    orderZhuoTai.UpdateTime = currentTime;
                    oztList.Add(orderZhuoTai);
                    // If any table has a minimum spend above zero, the order Memo is set to 最低消费
                    // once after the loop.
                    if (!isSetMinMoney && baseZhuoTai.MinMoney > 0)
                    {
                        isSetMinMoney = true;
                    }
                    ++index;
                }
                if (isSetMinMoney)
                {
                    orderInfo.Memo = "最低消费";
                }
                // QianTai.KaiTai receives the order, every table record and the operator; when it
                // returns false, its out message is passed back unchanged.
                if (QianTai.KaiTai(orderInfo, oztList, user, out string result, isAutoAddConsume))
                {
                    // ResultCode 0 marks success, and Data carries the new order UID back to the
                    // caller.
                    handleResult.ResultCode = 0;
                    handleResult.Data = orderInfo.UID;
                }
                else
                {
                    handleResult.Message = result;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged in full, while only its message text goes back to the
                // caller.
                Log.WriteLog("MobileInterface KaiTaiNew():\r\n" + ex.ToString());
                handleResult.Message = ex.Message;
            }
            return JsonTool.Serialize(handleResult);
        }

        /// <summary>
        /// 根据已有预定生成订单，从而实现开台，带预点菜恢复，不自动产生消费流水的开台
        /// </summary>
        public string KaiTaiForPreordainNoAutoConsume(string tmlcID, string zhuoTaiID, string totalPeopleNum, string operatorId, string hispreordainID)
        {
            // isAddPreordainDish keeps its default of true here, so this wrapper differs from
            // KaiTaiForPreordain only in the consumption flag.
            return KaiTaiForPreordainToTransfer(tmlcID, zhuoTaiID, totalPeopleNum, operatorId, hispreordainID, false);
        }

        /// <summary>
        /// 根据已有预定生成订单，从而实现开台，带预点菜恢复，有自动产生消费流水的开台
        /// </summary>
        public string KaiTaiForPreordain(string tmlcID, string zhuoTaiID, string totalPeopleNum, string operatorId, string hispreordainID)
        {
            return KaiTaiForPreordainToTransfer(tmlcID, zhuoTaiID, totalPeopleNum, operatorId, hispreordainID, true);
        }

        /// <summary>
        /// 开台时不产生消费流水，不带预点菜恢复
        /// </summary>
        public string KaiTaiForPreordainNoAutoConsumeNoDish(string tmlcID, string zhuoTaiID, string totalPeopleNum, string operatorId, string hispreordainID)
        {
            // Both flags are false: no automatic consumption and no restored preordered dishes.
            return KaiTaiForPreordainToTransfer(tmlcID, zhuoTaiID, totalPeopleNum, operatorId, hispreordainID, false, false);
        }

        /// <summary>
        /// 开台时产生消费流水，不带预点菜恢复
        /// </summary>
        public string KaiTaiForPreordainNoDish(string tmlcID, string zhuoTaiID, string totalPeopleNum, string operatorId, string hispreordainID)
        {
            return KaiTaiForPreordainToTransfer(tmlcID, zhuoTaiID, totalPeopleNum, operatorId, hispreordainID, true, false);
        }


        /// <summary>
        /// 根据已有预定生成订单，从而实现开台
        /// </summary>
        protected string KaiTaiForPreordainToTransfer(string tmlcID, string zhuoTaiID, string totalPeopleNum, string operatorId, string hispreordainID, bool isAutoAddConsume, bool isAddPreordainDish = true)
        {
            HandleResult handleResult = new HandleResult();
            if (QianTai.IsFinishDailyBalance())
            {
                handleResult.Message = "您今天已经完成日结操作";
                return JsonTool.Serialize(handleResult);
            }
            Dictionary<string, object>? predata = null;
            bool handlePreordain = false;
            // An empty hispreordainID is rejected outright. A non-empty ID for which the table has
            // no preordain leaves handlePreordain false, and that case is rejected further down.
            if (!string.IsNullOrWhiteSpace(hispreordainID))
            {
                predata = QianTai.GetPreordainInfo(zhuoTaiID);
                if (!object.Equals(null, predata))
                {
                    // A preordain whose ZhuoTaiUIDs is not exactly this one table ID after
                    // trimming covers several tables, and this path refuses to open it.
                    if (!object.Equals(zhuoTaiID.Trim(), predata["ZhuoTaiUIDs"].ToString().Trim()))
                    {
                        handleResult.Message = "开台失败:存在联台预定，请到前台客户端开台";
                        return JsonTool.Serialize(handleResult);
                    }

                    if (object.Equals(predata["UID"].ToString(), hispreordainID))
                    {
                        handlePreordain = true;
                    }
                    else
                    {
                        handleResult.Message = "指定的预定信息不准确";
                        return JsonTool.Serialize(handleResult);
                    }
                }
            }
            else
            {
                handleResult.Message = "未指定预定信息";
                return JsonTool.Serialize(handleResult);
            }
            // If the table already has an order, its OrderID is returned as a success, so calling
            // again for an open table yields the existing order instead of a second one. This
            // check runs before the handlePreordain check, so it applies even when no preordain
            // was found for the table.
            Dictionary<string, object>? orderZhuoTaiInfo = QianTai.GetOrderZhuoTaiBaseZhuoTaiID(zhuoTaiID);
            if (orderZhuoTaiInfo != null)
            {
                handleResult.ResultCode = 0;
                handleResult.Data = orderZhuoTaiInfo["OrderID"].ToString();
                return JsonTool.Serialize(handleResult);
            }
            if (!handlePreordain)
            {
                // Reached when an ID was given but GetPreordainInfo found no preordain for this
                // table.
                handleResult.Message = "指定的预定信息不准确";
                return JsonTool.Serialize(handleResult);
            }
            BaseZhuoTai? baseZhuoTai = QianTai.GetBaseZhuoTai(zhuoTaiID);
            if (object.Equals(null, baseZhuoTai))
            {
                handleResult.Message = "未找到指定桌台";
                return JsonTool.Serialize(handleResult);
            }
            // An unknown operator falls back to the session's current user for the name fields,
            // while AddUser, UpdateUser and WaiterID still record the operatorId that was passed
            // in.
            SysGroupUser user = QianTai.GetOperator(operatorId);
            if (user == null)
            {
                user = UserManager.CurrentUser;
            }

            try
            {
                string currentTime;
                // Times are stored as text in a sortable ISO-style format, and one value is shared
                // by the order and its table record.
                currentTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                Dictionary<string, object> orderInfoDic = new Dictionary<string, object>();
                orderInfoDic["UID"] = CommonTool.GetGuid();
                orderInfoDic["StoreID"] = UserManager.CurrentStoreID;
                orderInfoDic["OrderCode"] = QianTai.GenOrderCode();
                orderInfoDic["TMLCID"] = tmlcID;
                orderInfoDic["IsMember"] = false;
                orderInfoDic["IsFromWeb"] = false;
                orderInfoDic["PriceType"] = 1;
                // totalPeopleNum goes in as the raw string here, unlike KaiTaiNewToTransfer, which
                // converts it to an int first.
                orderInfoDic["TotalPeopleNum"] = totalPeopleNum;
                orderInfoDic["MemberID"] = "";
                orderInfoDic["MemberName"] = "";
                orderInfoDic["MemberLevel"] = 0;
                orderInfoDic["OrderStatus"] = (int)OrderInfo.E_ORDER_STATUS.已点单;
                orderInfoDic["PreordainTypeID"] = "";
                orderInfoDic["PreordainID"] = handlePreordain ? predata?["UID"] : "";
                orderInfoDic["OrderYuanShiMoney"] = 0;
                orderInfoDic["OrderCostMoney"] = 0;
                orderInfoDic["OrderShiJiMoney"] = 0;
                orderInfoDic["OrderZheKouMoney"] = 0;
                orderInfoDic["OrderYouMianMoney"] = 0;
                orderInfoDic["OrderMoLingMoney"] = 0;
                orderInfoDic["OrderMemberMoney"] = 0;
                orderInfoDic["FaPiaoMoney"] = 0;
                orderInfoDic["OrderDesc"] = "";
                orderInfoDic["IsMerge"] = false;
                orderInfoDic["MergeTag"] = "";
                orderInfoDic["BeginTime"] = currentTime;
                orderInfoDic["EndTime"] = currentTime;
                orderInfoDic["FanJieSuanNum"] = 0;
                orderInfoDic["AddUser"] = operatorId;
                orderInfoDic["AddTime"] = currentTime;
                orderInfoDic["AddName"] = user.TrueName;
                orderInfoDic["UpdateUser"] = operatorId;
                orderInfoDic["UpdateTime"] = currentTime;
                // The minimum-spend memo is decided from this one table only.
                orderInfoDic["Memo"] = baseZhuoTai.MinMoney > 0 ? "最低消费" : "";
                orderInfoDic["TaiKaHao"] = "";
                orderInfoDic["JieSuanUserID"] = "";
                orderInfoDic["JieSuanUserName"] = "";
                orderInfoDic["JieSuanTime"] = null;
                orderInfoDic["BanCiHaoID"] = "";
                orderInfoDic["BAK1"] = "";
                orderInfoDic["BAK2"] = "";
                orderInfoDic["BAK3"] = "";
                orderInfoDic["LianTaiMark"] = "";
                // For a member preordain, the member name and level are copied from the preordain,
                // MemberID stays blank, and the member UID is stored in BAK2 instead.
                if (handlePreordain && CommonTool.ConvertToBool(predata["IsMember"]))
                {
                    orderInfoDic["IsMember"] = true;
                    orderInfoDic["MemberName"] = predata["MemberName"];
                    orderInfoDic["MemberID"] = "";
                    orderInfoDic["MemberLevel"] = predata["MemberLevel"];
                    orderInfoDic["BAK2"] = predata["MemberUID"];
                    // The manager keys are added only when ManagerUID is present and not blank;
                    // otherwise they are absent from the dictionary.
                    if (!Equals(null, predata["ManagerUID"]) && !string.IsNullOrWhiteSpace(predata["ManagerUID"].ToString()))
                    {
                        orderInfoDic["ManagerID"] = predata["ManagerUID"];
                        orderInfoDic["ManagerName"] = predata["ManagerName"];
                    }
                }
                // The entity is built only after the member adjustments above, so those
                // adjustments are included in it.
                OrderInfo orderInfo = EntityTool.FromDictionary<OrderInfo>(orderInfoDic);

                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic["UID"] = CommonTool.GetGuid();
                dic["StoreID"] = UserManager.CurrentStoreID;
                dic["OrderID"] = orderInfoDic["UID"];
                dic["ZhuoTaiID"] = baseZhuoTai.UID;
                dic["ZhuoTaiName"] = baseZhuoTai.ZTName;
                // The single table receives the full people count.
                dic["ZTPeopleNum"] = totalPeopleNum;
                dic["ZhuoTaiDishOrder"] = 0;
                dic["WaiterID"] = operatorId;
                dic["WaiterName"] = user.TrueName;
                dic["Memo"] = "";
                dic["AddUser"] = operatorId;
                dic["AddTime"] = currentTime;
                dic["UpdateUser"] = operatorId;
                dic["UpdateTime"] = currentTime;

                OrderZhuoTai orderZhuoTai = EntityTool.FromDictionary<OrderZhuoTai>(dic);
                // handlePreordain is always true by this point, so the preordain UID is passed to
                // KaiTaiBase together with both flags.
                if (QianTai.KaiTaiBase(orderInfo, orderZhuoTai, out string errOrderZhuoTai, handlePreordain ? predata["UID"].ToString() : "", isAutoAddConsume, isAddPreordainDish))
                {
                    handleResult.ResultCode = 0;
                    // Data is the new order UID, read back from the table-record dictionary, where
                    // it equals orderInfoDic["UID"].
                    handleResult.Data = dic["OrderID"].ToString();
                }
                else
                {
                    handleResult.Message = errOrderZhuoTai;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("MobileInterface KaiTaiByMobile():\r\n" + ex.ToString());
                handleResult.Message = ex.Message;
            }
            return JsonTool.Serialize(handleResult);
        }

        /// <summary>
        /// 无预定开台，返回生成的订单UID，不自动产生消费流水。
        /// </summary>
        public string KaiTaiByMobileNoAutoConsume(string tmlcID, string zhuoTaiID, string totalPeopleNum, string operatorId)
        {
            return KaiTaiByMobileToTransfer(tmlcID, zhuoTaiID, totalPeopleNum, operatorId, false);
        }

        /// <summary>
        /// 无预定开台，返回生成的牌号主键（得到订单UID），会自动产生消费流水。
        /// </summary>
        public string KaiTaiByMobile(string tmlcID, string zhuoTaiID, string totalPeopleNum, string operatorId)
        {
            return KaiTaiByMobileToTransfer(tmlcID, zhuoTaiID, totalPeopleNum, operatorId, true);
        }

        /// <summary>
        /// Opens one table without a preordain and returns a bare string instead of JSON. On
        /// success that string is the new order UID, and for a table that is already open it is the
        /// existing OrderID. It is the daily-balance message once the daily balance is done, and an
        /// empty string when the table is unknown, KaiTai fails or an exception occurs. KaiTai's
        /// error text is dropped, so callers see only the empty string on failure.
        /// </summary>
        protected string KaiTaiByMobileToTransfer(string tmlcID, string zhuoTaiID, string totalPeopleNum, string operatorId, bool isAutoAddConsume)
        {
            if (QianTai.IsFinishDailyBalance())
            {
                return "您今天已经完成日结操作";
            }
            // An already open table returns its existing order UID, which has the same shape as a
            // fresh success.
            Dictionary<string, object>? orderZhuoTaiInfo = QianTai.GetOrderZhuoTaiBaseZhuoTaiID(zhuoTaiID);
            if (orderZhuoTaiInfo != null)
            {
                return orderZhuoTaiInfo["OrderID"].ToString();
            }
            BaseZhuoTai? baseZhuoTai = QianTai.GetBaseZhuoTai(zhuoTaiID);
            if (object.Equals(null, baseZhuoTai))
            {
                return "";
            }
            // As in the preordain path, an unknown operator falls back to UserManager.CurrentUser
            // for the name fields.
            SysGroupUser user = QianTai.GetOperator(operatorId);
            if (object.Equals(null, user))
            {
                user = UserManager.CurrentUser;
            }

            try
            {
                string currentTime;
                // A single text timestamp is shared by the order and its table record.
                currentTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                Dictionary<string, object> orderInfoDic = new Dictionary<string, object>();
                orderInfoDic["UID"] = CommonTool.GetGuid();
                orderInfoDic["StoreID"] = UserManager.CurrentStoreID;
                orderInfoDic["OrderCode"] = QianTai.GenOrderCode();
                orderInfoDic["TMLCID"] = tmlcID;
                orderInfoDic["IsMember"] = false;
                orderInfoDic["IsFromWeb"] = false;
                orderInfoDic["PriceType"] = 1;
                orderInfoDic["TotalPeopleNum"] = totalPeopleNum;
                orderInfoDic["MemberID"] = "";
                orderInfoDic["MemberName"] = "";
                orderInfoDic["MemberLevel"] = 0;
                orderInfoDic["OrderStatus"] = (int)OrderInfo.E_ORDER_STATUS.已点单;
                orderInfoDic["PreordainTypeID"] = "";
                orderInfoDic["PreordainID"] = "";
                orderInfoDic["OrderYuanShiMoney"] = 0;
                orderInfoDic["OrderCostMoney"] = 0;
                orderInfoDic["OrderShiJiMoney"] = 0;
                orderInfoDic["OrderZheKouMoney"] = 0;
                orderInfoDic["OrderYouMianMoney"] = 0;
                orderInfoDic["OrderMoLingMoney"] = 0;
                orderInfoDic["OrderMemberMoney"] = 0;
                orderInfoDic["FaPiaoMoney"] = 0;
                orderInfoDic["OrderDesc"] = "";
                orderInfoDic["IsMerge"] = false;
                orderInfoDic["MergeTag"] = "";
                orderInfoDic["BeginTime"] = currentTime;
                orderInfoDic["EndTime"] = currentTime;
                orderInfoDic["FanJieSuanNum"] = 0;
                orderInfoDic["AddUser"] = operatorId;
                orderInfoDic["AddTime"] = currentTime;
                orderInfoDic["AddName"] = user.TrueName;
                orderInfoDic["UpdateUser"] = operatorId;
                orderInfoDic["UpdateTime"] = currentTime;
                orderInfoDic["Memo"] = baseZhuoTai.MinMoney > 0 ? "最低消费" : "";
                orderInfoDic["TaiKaHao"] = "";
                orderInfoDic["JieSuanUserID"] = "";
                orderInfoDic["JieSuanUserName"] = "";
                orderInfoDic["JieSuanTime"] = null;
                orderInfoDic["BanCiHaoID"] = "";
                orderInfoDic["BAK1"] = "";
                orderInfoDic["BAK2"] = "";
                orderInfoDic["BAK3"] = "";
                orderInfoDic["Source"] = 5;
                orderInfoDic["LianTaiMark"] = "";
                OrderInfo orderInfo = EntityTool.FromDictionary<OrderInfo>(orderInfoDic);

                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic["UID"] = CommonTool.GetGuid();
                dic["StoreID"] = UserManager.CurrentStoreID;
                dic["OrderID"] = orderInfoDic["UID"];
                dic["ZhuoTaiID"] = baseZhuoTai.UID;
                dic["ZhuoTaiName"] = baseZhuoTai.ZTName;
                // The only table takes the whole people count, passed through as a string.
                dic["ZTPeopleNum"] = totalPeopleNum;
                dic["ZhuoTaiDishOrder"] = 0;
                dic["WaiterID"] = operatorId;
                dic["WaiterName"] = user.TrueName;
                dic["Memo"] = "";
                dic["AddUser"] = operatorId;
                dic["AddTime"] = currentTime;
                dic["UpdateUser"] = operatorId;
                dic["UpdateTime"] = currentTime;

                OrderZhuoTai orderZhuoTai = EntityTool.FromDictionary<OrderZhuoTai>(dic);
                // No preordain UID is passed, and the consumption flag comes from the wrapper that
                // called this method.
                if (QianTai.KaiTai(orderInfo, orderZhuoTai, out string errOrderZhuoTai, "", isAutoAddConsume))
                {
                    return orderInfoDic["UID"].ToString();
                }
                return "";
            }
            catch (Exception ex)
            {
                // Exceptions are logged and reduced to an empty string, the same value as an
                // ordinary failure.
                Log.WriteLog("MobileInterface KaiTaiByMobile():\r\n" + ex.ToString());
                return "";
            }

        }

        /// <summary>
        /// 开台，返回生成的牌号主键（得到订单UID），桌台已开台时返回-1
        /// </summary>
        public string KaiTaiByMobileNew(string tmlcID, string zhuoTaiID, string totalPeopleNum, string operatorId)
        {
            if (QianTai.IsFinishDailyBalance())
            {
                return "您今天已经完成日结操作";
            }
            Dictionary<string, object>? orderZhuoTaiInfo = QianTai.GetOrderZhuoTaiBaseZhuoTaiID(zhuoTaiID);
            // Any existing order on this table makes the call return "-1" before the table lookup
            // or any order building.
            if (orderZhuoTaiInfo != null)
            {
                return "-1";
            }
            BaseZhuoTai? baseZhuoTai = QianTai.GetBaseZhuoTai(zhuoTaiID);
            if (baseZhuoTai == null)
            {
                return "";
            }
            SysGroupUser? user = QianTai.GetOperator(operatorId);
            // The operator falls back to the current session user, so TrueName can still be read
            // below.
            if (user == null)
            {
                user = UserManager.CurrentUser;
            }

            try
            {
                string currentTime;
                // One text timestamp is reused for every time field on both records.
                currentTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                Dictionary<string, object> orderInfoDic = new Dictionary<string, object>();
                orderInfoDic["UID"] = CommonTool.GetGuid();
                orderInfoDic["StoreID"] = UserManager.CurrentStoreID;
                orderInfoDic["OrderCode"] = QianTai.GenOrderCode();
                orderInfoDic["TMLCID"] = tmlcID;
                orderInfoDic["IsMember"] = false;
                orderInfoDic["IsFromWeb"] = false;
                orderInfoDic["PriceType"] = 1;
                orderInfoDic["TotalPeopleNum"] = totalPeopleNum;
                orderInfoDic["MemberID"] = "";
                orderInfoDic["MemberName"] = "";
                orderInfoDic["MemberLevel"] = 0;
                orderInfoDic["OrderStatus"] = (int)OrderInfo.E_ORDER_STATUS.已点单;
                orderInfoDic["PreordainTypeID"] = "";
                orderInfoDic["PreordainID"] = "";
                orderInfoDic["OrderYuanShiMoney"] = 0;
                orderInfoDic["OrderCostMoney"] = 0;
                orderInfoDic["OrderShiJiMoney"] = 0;
                orderInfoDic["OrderZheKouMoney"] = 0;
                orderInfoDic["OrderYouMianMoney"] = 0;
                orderInfoDic["OrderMoLingMoney"] = 0;
                orderInfoDic["OrderMemberMoney"] = 0;
                orderInfoDic["FaPiaoMoney"] = 0;
                orderInfoDic["OrderDesc"] = "";
                orderInfoDic["IsMerge"] = false;
                orderInfoDic["MergeTag"] = "";
                orderInfoDic["BeginTime"] = currentTime;
                orderInfoDic["EndTime"] = currentTime;
                orderInfoDic["FanJieSuanNum"] = 0;
                orderInfoDic["AddUser"] = operatorId;
                orderInfoDic["AddTime"] = currentTime;
                orderInfoDic["AddName"] = user.TrueName;
                orderInfoDic["UpdateUser"] = operatorId;
                orderInfoDic["UpdateTime"] = currentTime;
                orderInfoDic["Memo"] = baseZhuoTai.MinMoney > 0 ? "最低消费" : "";
                orderInfoDic["TaiKaHao"] = "";
                orderInfoDic["JieSuanUserID"] = "";
                orderInfoDic["JieSuanUserName"] = "";
                orderInfoDic["JieSuanTime"] = null;
                orderInfoDic["BanCiHaoID"] = "";
                orderInfoDic["BAK1"] = "";
                orderInfoDic["BAK2"] = "";
                orderInfoDic["BAK3"] = "";
                orderInfoDic["LianTaiMark"] = "";
                OrderInfo orderInfo = EntityTool.FromDictionary<OrderInfo>(orderInfoDic);

                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic["UID"] = CommonTool.GetGuid();
                dic["StoreID"] = UserManager.CurrentStoreID;
                dic["OrderID"] = orderInfoDic["UID"];
                dic["ZhuoTaiID"] = baseZhuoTai.UID;
                dic["ZhuoTaiName"] = baseZhuoTai.ZTName;
                dic["ZTPeopleNum"] = totalPeopleNum;
                dic["ZhuoTaiDishOrder"] = 0;
                dic["WaiterID"] = operatorId;
                dic["WaiterName"] = user.TrueName;
                dic["Memo"] = "";
                dic["AddUser"] = operatorId;
                dic["AddTime"] = currentTime;
                dic["UpdateUser"] = operatorId;
                dic["UpdateTime"] = currentTime;

                OrderZhuoTai orderZhuoTai = EntityTool.FromDictionary<OrderZhuoTai>(dic);
                // Automatic consumption is always on here, and no preordain UID is passed.
                if (QianTai.KaiTai(orderInfo, orderZhuoTai, out string errOrderZhuoTai, "", true))
                {
                    return orderInfoDic["UID"].ToString();
                }
                return "";
            }
            catch (Exception ex)
            {
                // The exception is logged and the caller receives an empty string.
                Log.WriteLog("MobileInterface KaiTaiByMobile():\r\n" + ex.ToString());
                return "";
            }
        }
    }
}
