/*
 * Records payments that arrive from a mobile client against an existing order, finishes orders,
 * and answers two status queries (a user's discount rights and whether an earlier shift is still
 * open). addJieSuan and AddMemberPay each build raw SQL that inserts rows into OrderJieSuan, with
 * a duplicate guard keyed on a client-supplied number, so a repeated call adds nothing. After a
 * successful write, each may finish the order when the system setting IsAutoFinishOrderWhenMobile
 * is "1". It then returns either a reconciliation document or a checkout document, or prints it.
 * finishOrder and finishOrderNew run the calculate, check and finish steps in that order and wrap
 * the outcome in a JSON HandleResult.
 */
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Print;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Com.Dalvedex.Service.Interface
{
    public partial class MobileInterface
    {
        /// <summary>
        /// 小程序使用，用于付款
        /// </summary>
        /// <returns></returns>
        public string addJieSuan(
            string orderID, string cwkmType, string tradeNo, string payMoney,
            string cardNum, string memberInfo, string shouDaoMoney)
        {
            /*
cwkmType：结算类型:0支付宝,1微信,2会员卡,3现金
tradeNo：对方平台交易订单号
payMoney：实际支付金额
cardNum：会员卡卡号
             */
            Dictionary<string, object> orderInfo = QianTai.GetOrderInfo(orderID);
            // An order ID that GetOrderInfo cannot resolve ends the call with an empty string
            // before any settlement lookup or write.
            if (object.Equals(null, orderInfo)) return "";
            // cwkm stays null for any type code other than "0" to "3", which falls through to the
            // final else and returns an empty string.
            BaseCaiWuKeMu cwkm = null;
            // object.Equals is used so a null cwkmType matches no branch instead of throwing.
            if (object.Equals(cwkmType, "0"))
            {
                // Each known type code maps to one settlement subject looked up by a fixed name;
                // when that subject is not configured, the desktop shows a toast and the caller
                // gets an empty string with nothing written.
                cwkm = BaseDataHandler.Instance.GetSpecialCaiWuKeMu("支付宝");
                if (object.Equals(null, cwkm))
                {
                    DesktopInterop.ShowToast("未找到结算方式'支付宝'");
                    return string.Empty;
                }
            }
            else if (object.Equals(cwkmType, "1"))
            {
                cwkm = BaseDataHandler.Instance.GetSpecialCaiWuKeMu("微支付");
                if (object.Equals(null, cwkm))
                {
                    DesktopInterop.ShowToast("未找到结算方式'微支付'");
                    return string.Empty;
                }
            }
            else if (object.Equals(cwkmType, "2"))
            {
                cwkm = BaseDataHandler.Instance.GetSpecialCaiWuKeMu("会员卡");
                if (object.Equals(null, cwkm))
                {
                    DesktopInterop.ShowToast("未找到结算方式'会员卡'");
                    return string.Empty;
                }
            }
            else if (object.Equals(cwkmType, "3"))
            {
                cwkm = BaseDataHandler.Instance.GetSpecialCaiWuKeMu("现金");
                if (object.Equals(null, cwkm))
                {
                    DesktopInterop.ShowToast("未找到结算方式'现金'");
                    return string.Empty;
                }
            }
            // Each recognised type has already returned if its lookup failed, so this test only
            // fails for an unrecognised type code.
            if (!object.Equals(null, cwkm))
            {
                // Text placed inside single-quoted SQL literals goes through EscapeSqlText first;
                // tradeNo is escaped where it is used, after Trim.
                string safeOrderID = EscapeSqlText(orderID);
                string safeCardNum = EscapeSqlText(cardNum);
                string safeMemberInfo = EscapeSqlText(memberInfo);
                string SQL = "";
                // Types "0" and "1" share one row shape: the trimmed trade number goes into Memo3
                // and JieSuanDesc holds 'FromAPP'.
                if (object.Equals(cwkmType, "0") || object.Equals(cwkmType, "1"))
                {
                    // SQL Server gets IF NOT EXISTS ... BEGIN INSERT ... END, while the other
                    // engine gets INSERT ... SELECT ... WHERE NOT EXISTS. Both insert nothing when
                    // a row with the same trade number already exists in the guarded column.
                    if (DataManager.UsingSqlServer)
                    {
                        // The duplicate key for these two types is Memo3, compared after a cast to
                        // varchar(255).
                        SQL = " if not exists(SELECT * FROM OrderJieSuan WHERE CAST(Memo3 AS varchar(255)) = '" + EscapeSqlText(tradeNo.Trim()) + "') ";
                        SQL += " begin ";
                        // ShouDaoMoney and ShiShouMoney both take payMoney, ZhaoLingMoney is 0,
                        // JieSuanType 0, JieSuanOrder 1 and IsValid 1. decimal.Parse throws on
                        // non-numeric payMoney, and nothing in this method catches that exception.
                        // Add and update times are local time in yyyy-MM-ddTHH:mm:ss form.
                        SQL += "INSERT INTO OrderJieSuan(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime) " +
                        " VALUES ('" + Guid.NewGuid().ToString("N") + "'," + cwkm.StoreID.ToString() + ",'" + safeOrderID + "','" + orderInfo["OrderCode"]?.ToString() + "','" + cwkm.UID + "','" + cwkm.CWKMName + "'" +
                        "," + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString() + ",0," + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString() + ",0,'FromAPP',1,1,'','','" + EscapeSqlText(tradeNo.Trim()) + "','" + UserManager.CurrentUserID + "'" +
                        ",'" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + UserManager.CurrentUserID + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "')";
                        SQL += "  end ";
                    }
                    else
                    {
                        // SQL is still empty here, so += acts as plain assignment.
                        SQL += "INSERT INTO OrderJieSuan(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime) " +
      " select '" + Guid.NewGuid().ToString("N") + "'," + cwkm.StoreID.ToString() + ",'" + safeOrderID + "','" + orderInfo["OrderCode"]?.ToString() + "','" + cwkm.UID + "','" + cwkm.CWKMName + "'" +
      "," + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString() + ",0," + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString() + ",0,'FromAPP',1,1,'','','" + EscapeSqlText(tradeNo.Trim()) + "','" + UserManager.CurrentUserID + "'" +
      ",'" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + UserManager.CurrentUserID + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "' ";
                        SQL += " where not exists (SELECT * FROM OrderJieSuan WHERE CAST(Memo3 AS varchar(255)) = '" + EscapeSqlText(tradeNo.Trim()) + "')";
                    }
                }
                else if (object.Equals(cwkmType, "2"))
                {
                    // For member-card payments the trade number moves to JieSuanDesc, which is
                    // also the duplicate key. Memo1 holds the card number, Memo2 'FromAPP' and
                    // Memo3 the member info text.
                    if (DataManager.UsingSqlServer)
                    {
                        SQL = " if not exists(SELECT * FROM OrderJieSuan WHERE JieSuanDesc = '" + EscapeSqlText(tradeNo.Trim()) + "') ";
                        SQL += " begin ";
                        SQL += "INSERT INTO OrderJieSuan(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime) " +
                        " VALUES ('" + Guid.NewGuid().ToString("N") + "'," + cwkm.StoreID.ToString() + ",'" + safeOrderID + "','" + orderInfo["OrderCode"]?.ToString() + "','" + cwkm.UID + "','" + cwkm.CWKMName + "'" +
                        "," + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString() + ",0," + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString() + ",0" +
                        ",'" + EscapeSqlText(tradeNo.Trim()) + "',1,1,'" + safeCardNum + "','FromAPP','" + safeMemberInfo + "','" + UserManager.CurrentUserID + "'" +
                        ",'" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + UserManager.CurrentUserID + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "')";
                        SQL += "  end ";
                    }
                    else
                    {
                        SQL += "INSERT INTO OrderJieSuan(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime) " +
      " select '" + Guid.NewGuid().ToString("N") + "'," + cwkm.StoreID.ToString() + ",'" + safeOrderID + "','" + orderInfo["OrderCode"]?.ToString() + "','" + cwkm.UID + "','" + cwkm.CWKMName + "'" +
      "," + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString() + ",0," + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString() + ",0" +
      ",'" + EscapeSqlText(tradeNo.Trim()) + "',1,1,'" + safeCardNum + "','FromAPP','" + safeMemberInfo + "','" + UserManager.CurrentUserID + "'" +
      ",'" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + UserManager.CurrentUserID + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "' ";
                        SQL += " where not exists (SELECT * FROM OrderJieSuan WHERE JieSuanDesc = '" + EscapeSqlText(tradeNo.Trim()) + "')";
                    }
                }
                else if (object.Equals(cwkmType, "3"))
                {
                    // Cash is the only type that uses shouDaoMoney: the change is received minus
                    // paid. For example, payMoney 85 and shouDaoMoney 100 give shishou 85, shoudao
                    // 100 and zhaoling 15.
                    decimal shishou = Formatter.GetMoneyFormatter(decimal.Parse(payMoney));
                    decimal shoudao = Formatter.GetMoneyFormatter(decimal.Parse(shouDaoMoney));
                    decimal zhaoling = Formatter.GetMoneyFormatter(shoudao - shishou);
                    if (DataManager.UsingSqlServer)
                    {
                        // For cash the trade number sits in Memo2 and the duplicate check is on
                        // Memo2; Memo1 and Memo3 hold the card number and member info.
                        SQL = " if not exists(SELECT * FROM OrderJieSuan WHERE Memo2 = '" + EscapeSqlText(tradeNo.Trim()) + "') ";
                        SQL += " begin ";
                        SQL += "INSERT INTO OrderJieSuan(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime) " +
                        " VALUES ('" + Guid.NewGuid().ToString("N") + "'," + cwkm.StoreID.ToString() + ",'" + safeOrderID + "','" + orderInfo["OrderCode"]?.ToString() + "','" + cwkm.UID + "','" + cwkm.CWKMName + "'" +
                        "," + shoudao.ToString() + "," + zhaoling.ToString() + "," + shishou.ToString() + ",0" +
                        ",'FromAPP',1,1,'" + safeCardNum + "','" + EscapeSqlText(tradeNo.Trim()) + "','" + safeMemberInfo + "','" + UserManager.CurrentUserID + "'" +
                        ",'" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + UserManager.CurrentUserID + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "')";
                        SQL += "  end ";
                    }
                    else
                    {
                        SQL += "INSERT INTO OrderJieSuan(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime) " +
  " select '" + Guid.NewGuid().ToString("N") + "'," + cwkm.StoreID.ToString() + ",'" + safeOrderID + "','" + orderInfo["OrderCode"]?.ToString() + "','" + cwkm.UID + "','" + cwkm.CWKMName + "'" +
  "," + shoudao.ToString() + "," + zhaoling.ToString() + "," + shishou.ToString() + ",0" +
  ",'FromAPP',1,1,'" + safeCardNum + "','" + EscapeSqlText(tradeNo.Trim()) + "','" + safeMemberInfo + "','" + UserManager.CurrentUserID + "'" +
  ",'" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + UserManager.CurrentUserID + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "' ";
                        SQL += " where not exists (SELECT * FROM OrderJieSuan WHERE Memo2 = '" + EscapeSqlText(tradeNo.Trim()) + "')";
                    }
                }
                if (string.IsNullOrEmpty(SQL))
                {
                    return "";
                }
                // The return value of ExecuteNonQuery decides the outcome: false gives the caller
                // an empty string and no document.
                if (DataManager.Instance.ExecuteNonQuery(SQL))
                {
                    bool isAutoJieZhang = false;
                    // Auto-finish needs the setting to be exactly "1" (the default is "0"),
                    // CheckJieSuan to pass and FinishOrderAndContinuation to succeed; if any step
                    // fails, the order stays open. This call passes no user ID, unlike the one in
                    // AddMemberPay.
                    if (Settings.GetSystemConfig("IsAutoFinishOrderWhenMobile", "0").Equals("1"))
                    {
                        if (QianTai.CheckJieSuan(orderID))
                        {
                            if (QianTai.FinishOrderAndContinuation(orderID))
                            {
                                isAutoJieZhang = true;
                            }
                        }
                    }
                    // An order left open returns the reconciliation document text, and a finished
                    // order returns the checkout document text; both use YM190 paper.
                    if (!isAutoJieZhang)
                    {
                        return new PrintMethod().GetDuiZhangDanJu(orderID, E_PAPER_TYPE.YM190);
                    }
                    else
                    {
                        return new PrintMethod().GetJieZhangDanJu(orderID, E_PAPER_TYPE.YM190);
                    }
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// 获取用户的优免权限
        /// </summary>
        /// <param name="userUID">用户的UID</param>
        /// <returns></returns>
        public string getUserYouMian(string userUID)
        {
            // Returns the YouMian, YouMianBiLi and IsManager columns of the SysGroupUser rows
            // whose UID matches, converted to JSON by DateTableToJson; an unknown UID matches no
            // rows.
            string sql = "select YouMian,YouMianBiLi,IsManager from SysGroupUser where UID='" + EscapeSqlText(userUID) + "'";
            return SqlLiteHelper.DateTableToJson(DataManager.Instance.ExecuteQueryReturnTable(sql), false);

        }
        /// <summary>
        /// 判断是否上交班
        /// </summary>
        /// <returns></returns>
        public bool getBanCiIfJieBan()
        {
            string sql;
            DataTable data;

            // nowDate supplies today's date part for the boundary used in the query below.
            string nowDate = DateTime.Now.ToString("yyyy-MM-dd");
            // The BaseCanBie row with SeqID '1' supplies the shift boundary. Only the time of day
            // of its StartTime is used. If that row is missing, the method returns false at the
            // end.
            sql = "select * from BaseCanBie where SeqID='1'";
            data = DataManager.Instance.ExecuteQueryReturnTable(sql);
            if (data.Rows.Count > 0)
            {

                DateTime dt = Convert.ToDateTime(data.Rows[0]["StartTime"]); // 班次开始时间
                string banCiStartTime = dt.ToString("HH:mm:ss");


                // Selects this user's shift records that are still open (IFJieBan='0') and began
                // before today's boundary, meaning today's date joined with the boundary time. The
                // comparison is on the text form of the date and time.
                sql = " select * from OrderBanCi where StartTime<'" + nowDate + "T" + banCiStartTime + "' and IFJieBan='0' and UserID='" + UserManager.CurrentUserID + "' ";
                DataTable banciData = DataManager.Instance.ExecuteQueryReturnTable(sql);
                // With no open earlier record, false is returned, which the inline comment treats
                // as free to clock off.
                if (banciData.Rows.Count == 0)
                {
                    return false;//如果没有就直接放过 返回可以下班
                }

                // 获取本班次开始时间
                string startTimeFormat = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");

                // 班次时间点 +24时
                string banCiRefEnd = DateTime.Now.ToString(DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd") + "T" + banCiStartTime);
                // banCiRefEnd is yesterday at the boundary time and banCiRefEndNext is today at
                // the boundary time, so the window is the 24 hours that end at today's boundary.
                // For example, a boundary of 06:00 gives a window from yesterday 06:00 to today
                // 06:00.
                string banCiRefEndNext = DateTime.Now.ToString(DateTime.Now.AddDays(0).ToString("yyyy-MM-dd") + "T" + banCiStartTime);

                // 如果存在班次类型
                bool checkBanCi = false;   // 默认没结束班
                // The result becomes true as soon as one record counts as an unfinished earlier
                // shift, and the loop then stops. A false assignment can only happen before any
                // true one. Every record from the query starts before today's boundary, so a
                // record outside the window started before yesterday's boundary.
                foreach (DataRow item in banciData.Rows)
                {
                    if (checkBanCi) break;
                    // 如果单据开始时间在这个【班次时间+24小时范围内】
                    if (DateTime.Parse(banCiRefEnd) < Convert.ToDateTime(item["StartTime"]) && Convert.ToDateTime(item["StartTime"]) < DateTime.Parse(banCiRefEndNext))
                    {
                        // 补充一下 如果现在时间还在这个班次里面就忽略
                        if (DateTime.Parse(banCiRefEnd) < DateTime.Parse(startTimeFormat) && DateTime.Parse(startTimeFormat) < DateTime.Parse(banCiRefEndNext))
                        {
                            // Both the record and the current time fall inside the same window, so
                            // the record belongs to the shift still running. For example, with a
                            // 06:00 boundary, a record from yesterday 22:00 gives false at 03:00
                            // but true at 10:00.
                            checkBanCi = false;
                        }
                        else
                        {
                            // 只要有个班次单据存在未结班，则判断未结班
                            checkBanCi = true;
                        }
                    }
                    else
                    {
                        // 如果这个单据不是本班的，就直接判定本班结班
                        checkBanCi = true;
                    }
                }
                // true means an open record from an earlier shift exists; false means none was
                // found.
                return checkBanCi; //获取是否可以下班
            }
            return false;//如果没有就直接放过 返回可以下班
        }

        // 结算 跟先前的结算没有区别
        public string finishOrder(string orderID, string printType)
        {
            // Same as finishOrderNew with an empty user ID passed to FinishOrderAndContinuation.
            return finishOrderNew(orderID, printType, "");
        }
        // 增加个userID 专门给小程序用的
        public string finishOrderNew(string orderID, string printType, string userID)
        {
            HandleResult finalResult = new HandleResult();
            string message = "";
            // The && chain runs these in order and stops at the first failure: recalculate the
            // order, check its settlements (which may fill message), then finish it.
            if (QianTai.CalculateOrder(orderID, false) && QianTai.CheckJieSuan(orderID, out message) && QianTai.FinishOrderAndContinuation(orderID, userID))
            {
                // ResultCode 0 marks success; the failure branch only sets Message.
                finalResult.ResultCode = 0;
                PrintMethod method = new PrintMethod();
                // 2是打印
                if (printType.Equals("2"))
                {
                    // printType "2" generates the checkout document, sends it to the printer and
                    // returns the marker text "printok". Any other value returns the document text
                    // in Data.
                    method.GenerateJieZhangDan(orderID);
                    method.PrintIt();
                    finalResult.Data = "printok"; // 2打印
                }
                else
                {
                    finalResult.Data = method.GetJieZhangDanJu(orderID, E_PAPER_TYPE.YM190);
                }
            }
            else
            {
                // Only CheckJieSuan writes message, so a failure in CalculateOrder or
                // FinishOrderAndContinuation falls back to the generic failure text.
                if (string.IsNullOrWhiteSpace(message))
                {
                    message = "结算失败";
                }
                finalResult.Message = message;
            }
            // Success and failure both come back as a serialized HandleResult.
            return JsonTool.Serialize(finalResult);
        }
        // 会员结算
        public string AddMemberPay(string orderID, string cwkmID, string payMoney, string memberInfo,
            string czMoney, string zsMoney, string userID, string avoidRepeatNum, string YouMianMoney, string printType)
        {
            // An unresolved order returns an empty string before anything is read or written.
            Dictionary<string, object> orderInfo = QianTai.GetOrderInfo(orderID);
            if (object.Equals(null, orderInfo)) return "";
            // payMoney：实际支付金额
            string sql = "select * from BaseCaiWuKeMu where UID='" + EscapeSqlText(cwkmID) + "'";
            DataTable cwkmData = JavaScriptInterop.Instance.executeQueryReturnTable(sql);
            if (cwkmData.Rows.Count <= 0) return "";
            // memberInfo below is Base64 text holding JSON; the cardNo key is read outside the try
            // block, so a missing key or bad Base64 there is not caught by this method.
            DataRow drCWKM = cwkmData.Rows[0];

            // memberInfo：{"cardNo":"卡号","memeberName":"持卡人","cardTypeName":"卡类型","cardLevel":"卡等级"}
            Dictionary<string, object> memberInfoObj = JsonTool.ToDictionary(EncryptorManager.DecodeBase64(memberInfo));
            // cardNum：会员卡卡号
            var cardNum = EscapeSqlText(memberInfoObj["cardNo"].ToString());

            // A related settlement subject, when one exists, switches to the two-row recharge
            // form: one row for the charged amount and one for the bonus. Without it a single
            // payment row is written.
            BaseCaiWuKeMu cztd = BaseDataHandler.Instance.GetRelatedCaiWuKeMu(cwkmID);

            string safeOrderID = EscapeSqlText(orderID);
            // The original Base64 member info, not the decoded JSON, is stored in Memo3.
            string safeMemberInfo = EscapeSqlText(memberInfo);
            // userID from the caller, not the current logged-in user, becomes AddUser and
            // UpdateUser on every row written here.
            string safeUserID = EscapeSqlText(userID);
            List<string> sqllist = new List<string>();
            // Only statement building is inside the try. A parse failure on a money value, StoreID
            // or cardLevel, or a missing member key, is logged and returns an empty string before
            // anything runs.
            try
            {
                if (object.Equals(null, cztd))
                {
                    string sql1 = "";
                    if (DataManager.UsingSqlServer)
                    {
                        // avoidRepeatNum, trimmed, is stored in JieSuanDesc and is the duplicate
                        // key for every row this method writes.
                        sql1 = " if not exists(SELECT * FROM OrderJieSuan WHERE JieSuanDesc = '" + EscapeSqlText(avoidRepeatNum.Trim()) + "') ";
                        sql1 += " begin ";
                        sql1 += "INSERT INTO OrderJieSuan(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime) " +
                        " VALUES ('" + Guid.NewGuid().ToString("N") + "'," + int.Parse(drCWKM["StoreID"].ToString()).ToString() + ",'" + safeOrderID + "','" + orderInfo["OrderCode"]?.ToString() + "','" + drCWKM["UID"]?.ToString() + "','" + drCWKM["CWKMName"]?.ToString() + "'" +
                        "," + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString() + ",0," + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString() + ",0,'" + EscapeSqlText(avoidRepeatNum.Trim()) + "',1,1,'" + cardNum + "','FromAPP','" + safeMemberInfo + "','" + safeUserID + "'" +
                        ",'" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + safeUserID + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "')";
                        sql1 += "  end ";
                    }
                    else
                    {
                        sql1 += "INSERT INTO OrderJieSuan(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime) " +
      " select '" + Guid.NewGuid().ToString("N") + "'," + int.Parse(drCWKM["StoreID"].ToString()).ToString() + ",'" + safeOrderID + "','" + orderInfo["OrderCode"]?.ToString() + "','" + drCWKM["UID"]?.ToString() + "','" + drCWKM["CWKMName"]?.ToString() + "'" +
      "," + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString() + ",0," + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString() + ",0,'" + EscapeSqlText(avoidRepeatNum.Trim()) + "',1,1,'" + cardNum + "','FromAPP','" + safeMemberInfo + "','" + safeUserID + "'" +
      ",'" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + safeUserID + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "' ";
                        sql1 += " where not exists (SELECT * FROM OrderJieSuan WHERE JieSuanDesc = '" + EscapeSqlText(avoidRepeatNum.Trim()) + "')";
                    }
                    sqllist.Add(sql1);
                }
                else
                {
                    // 充值的时候存的是充入账户的金额+赠送的金额  UID是相关账户的 Memo4是实际充值金额
                    string memo4 = Guid.NewGuid().ToString("N");
                    // memo4 is both the UID of the bonus row and the Related value of the charge
                    // row, which links the pair. Both rows store payMoney in Memo4. For example,
                    // czMoney 100, zsMoney 20 and payMoney 100 give a charge row of 100 and a
                    // bonus row of 20, each with Memo4 100.
                    if (DataManager.UsingSqlServer)
                    {
                        // Both inserts sit inside one IF NOT EXISTS block, so a repeated
                        // avoidRepeatNum skips the pair together.
                        string sql1 = " if not exists(SELECT * FROM OrderJieSuan WHERE JieSuanDesc = '" + EscapeSqlText(avoidRepeatNum.Trim()) + "') ";
                        sql1 += " begin ";
                        sql1 += " INSERT INTO OrderJieSuan(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime,Related,Memo4) " +
      " VALUES ('" + Guid.NewGuid().ToString("N") + "'," + int.Parse(drCWKM["StoreID"].ToString()).ToString() + ",'" + safeOrderID + "','" + orderInfo["OrderCode"]?.ToString() + "','" + drCWKM["UID"]?.ToString() + "','" + drCWKM["CWKMName"]?.ToString() + "'" +
      "," + Formatter.GetMoneyFormatter(decimal.Parse(czMoney)).ToString() + ",0," + Formatter.GetMoneyFormatter(decimal.Parse(czMoney)).ToString() + ",0,'" + EscapeSqlText(avoidRepeatNum.Trim()) + "',1,1,'" + cardNum + "','FromAPP','" + safeMemberInfo + "','" + safeUserID + "'" +
      ",'" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + safeUserID + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + memo4 + "','" + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString() + "') ";
                        // The bonus row uses the related subject's UID and name, JieSuanOrder 2,
                        // Memo2 '0' and an empty Memo3 and Related.
                        sql1 += " INSERT INTO OrderJieSuan(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime,Related,Memo4) " +
      " VALUES ('" + memo4 + "'," + int.Parse(drCWKM["StoreID"].ToString()).ToString() + ",'" + safeOrderID + "','" + orderInfo["OrderCode"]?.ToString() + "','" + cztd.UID + "','" + cztd.CWKMName + "'" +
      "," + Formatter.GetMoneyFormatter(decimal.Parse(zsMoney)).ToString() + ",0," + Formatter.GetMoneyFormatter(decimal.Parse(zsMoney)).ToString() + ",0,'" + EscapeSqlText(avoidRepeatNum.Trim()) + "',2,1,'" + cardNum + "','0','','" + safeUserID + "'" +
      ",'" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + safeUserID + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','','" + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString() + "') ";
                        sql1 += "  end ";
                        sqllist.Add(sql1);

                    }
                    else
                    {
                        // The charge row gets the known UID memo42 so the bonus insert can test
                        // for it. A NOT EXISTS on JieSuanDesc would see the charge row just
                        // written and skip the bonus row. sql11 must therefore run before sql12.
                        string memo42 = Guid.NewGuid().ToString("N");
                        string sql11 = "INSERT INTO OrderJieSuan(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime,Related,Memo4) " +
      " select '" + memo42 + "'," + int.Parse(drCWKM["StoreID"].ToString()).ToString() + ",'" + safeOrderID + "','" + orderInfo["OrderCode"]?.ToString() + "','" + drCWKM["UID"]?.ToString() + "','" + drCWKM["CWKMName"]?.ToString() + "'" +
      "," + Formatter.GetMoneyFormatter(decimal.Parse(czMoney)).ToString() + ",0," + Formatter.GetMoneyFormatter(decimal.Parse(czMoney)).ToString() + ",0,'" + EscapeSqlText(avoidRepeatNum.Trim()) + "',1,1,'" + cardNum + "','FromAPP','" + safeMemberInfo + "','" + safeUserID + "'" +
      ",'" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + safeUserID + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "' ,'" + memo4 + "','" + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString() + "'";
                        sql11 += " where not exists (SELECT * FROM OrderJieSuan WHERE JieSuanDesc = '" + EscapeSqlText(avoidRepeatNum.Trim()) + "')";
                        string sql12 = "INSERT INTO OrderJieSuan(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime,Related,Memo4) " +
      " select '" + memo4 + "'," + int.Parse(drCWKM["StoreID"].ToString()).ToString() + ",'" + safeOrderID + "','" + orderInfo["OrderCode"]?.ToString() + "','" + cztd.UID + "','" + cztd.CWKMName + "'" +
      "," + Formatter.GetMoneyFormatter(decimal.Parse(zsMoney)).ToString() + ",0," + Formatter.GetMoneyFormatter(decimal.Parse(zsMoney)).ToString() + ",0,'" + EscapeSqlText(avoidRepeatNum.Trim()) + "',2,1,'" + cardNum + "','0','','" + safeUserID + "'" +
      ",'" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + safeUserID + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "' ,'','" + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString() + "'";
                        // The bonus row is inserted only when the charge row with UID memo42
                        // exists, that is, only when the charge insert was not skipped as a
                        // repeat.
                        sql12 += " where exists (SELECT * FROM OrderJieSuan WHERE UID = '" + memo42 + "')";
                        sqllist.Add(sql11);
                        sqllist.Add(sql12);
                    }

                }
                // 修改账单优免金额
                string youMian = decimal.Parse(YouMianMoney).ToString();
                // The net amount is recomputed as original minus discount, rebate and
                // rounding-off. For example, 200 - 10 - 20 - 0.5 gives 169.5. youMian is inserted
                // unquoted, and decimal.Parse ensures it is numeric text.
                string sql2 = "UPDATE OrderInfo SET OrderYouMianMoney=" + youMian + ",OrderShiJiMoney=OrderYuanShiMoney-" + youMian + "-OrderZheKouMoney-OrderMoLingMoney  WHERE UID = '" + safeOrderID + "'";
                sqllist.Add(sql2);

                // 也要修改会员绑定数据
                string sql3 = string.Format("UPDATE OrderInfo SET IsMember=1,MemberID='{0}',MemberName='{1}',MemberLevel={2},BAK2='{3}' WHERE UID = '" + safeOrderID + "'", cardNum, EscapeSqlText(memberInfoObj["memeberName"].ToString()), decimal.Parse(memberInfoObj["cardLevel"].ToString()).ToString(), EscapeSqlText(memberInfoObj["memberUid"].ToString()));
                // Binds the order to the member: name, level (parsed as a number) and the member
                // UID in BAK2 come from the decoded JSON, and the card number goes to MemberID.
                sqllist.Add(sql3);

            }
            catch (Exception ex)
            {
                // The exception is written to the log and the caller gets an empty string; no
                // statement has been executed at this point.
                Log.WriteLog("MobileInterface AddMemberPay:" + ex.ToString());
                return "";
            }


            // All statements in sqllist run as one batch in list order: the settlement rows first,
            // then the discount update, then the member binding.
            if (DataManager.Instance.ExecuteBatch(sqllist.ToArray()))
            {
                bool isAutoJieZhang = false;
                // Same auto-finish rule as addJieSuan, but here the caller's userID is passed on
                // to FinishOrderAndContinuation.
                if (Settings.GetSystemConfig("IsAutoFinishOrderWhenMobile", "0").Equals("1"))
                {
                    if (QianTai.CheckJieSuan(orderID))
                    {
                        if (QianTai.FinishOrderAndContinuation(orderID, userID))
                        {
                            isAutoJieZhang = true;
                        }
                    }
                }
                if (!isAutoJieZhang)
                {
                    PrintMethod pt3 = new PrintMethod();
                    // For printing an open order, the reconciliation document is built from the
                    // order's first table. An order with no table returns an empty string even
                    // though the payment is already saved.
                    if (printType.Equals("2"))
                    {
                        var zhuotaimodels = QianTai.GetOrderZhuoTaiList(orderID);
                        if (zhuotaimodels.Count <= 0)
                        {
                            return "";
                        }
                        var zhuotaimodel = QianTai.GetOrderZhuoTaiBaseZhuoTaiID(zhuotaimodels[0].ZhuoTaiID);
                        // The document is generated for that table with arguments 1 and true, then
                        // printed, and the marker text "printok" is returned.
                        pt3.GenerateDuiZhangDan(zhuotaimodel, 1, true);
                        pt3.PrintIt();
                        return "printok";
                    }
                    else
                    {
                        // Without printing, the reconciliation document text for YM190 paper is
                        // returned.
                        return pt3.GetDuiZhangDanJu(orderID, E_PAPER_TYPE.YM190);
                    }

                }
                else
                {
                    // The order was finished, so printType "2" prints the checkout document and
                    // returns "printok"; any other value returns its text.
                    PrintMethod pt = new PrintMethod();
                    if (printType.Equals("2"))
                    {
                        pt.GenerateJieZhangDan(orderID);
                        pt.PrintIt();
                        return "printok";
                    }
                    else
                    {
                        return pt.GetJieZhangDanJu(orderID, E_PAPER_TYPE.YM190);
                    }
                }
            }
            else
            {
                // A failed batch gives the caller an empty string and skips finishing and
                // printing.
                return "";
            }
        }
    }
}
