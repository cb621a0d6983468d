/*
 * Records a payment against an order from the mobile client and returns either a print
 * acknowledgement or receipt text. Both entry points load the order, read the chosen payment
 * account row from BaseCaiWuKeMu, and reduce it to a type code from 0 to 4. That code picks one
 * INSERT into OrderJieSuan, whose duplicate check matches the trimmed trade number in a column
 * that depends on the type. addNewJieSuan3 also rewrites the order's YouMian and actual amounts
 * and, for member-card payments, the order's member fields, all through one ExecuteBatch call;
 * addNewJieSuan2 runs the insert alone. After a successful write, either method may finish the
 * order, then prints or returns a bill; early exits return an empty string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Com.Dalvedex.Data;
using Com.Dalvedex.Common;
using System.Data;
using Com.Dalvedex.Business;
using Com.Dalvedex.Print;
namespace Com.Dalvedex.Service.Interface
{
   public partial class MobileInterface
    {
        /// <summary>
        /// Doubles every single quote so the value stays inside a quoted SQL literal, e.g. it's
        /// becomes it''s; null is returned as null, which the string concatenations below then
        /// render as nothing.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Writes one payment row, updates the order totals and, for member cards, the member
        /// fields, then prints or returns a bill. payMoney and shouDaoMoney go through
        /// decimal.Parse with the current culture, so a malformed or null amount throws rather than
        /// returning an empty string. YouMianMoney must parse with the invariant culture. The
        /// incoming cwkmType is only kept when neither the account name nor its type id matches one
        /// of the cases below.
        /// </summary>
        public string addNewJieSuan3(string orderID, string cwkmType, string tradeNo, string payMoney, string cardNum, string memberInfo, string shouDaoMoney, string cwkmID, string printType, string userID,string YouMianMoney){
            // The order must exist; its OrderCode is copied into the payment row, and a null
            // result ends the call with an empty string before anything is read or written.
            Dictionary<string, object> dic=  Com.Dalvedex.Business.QianTai.GetOrderInfo(orderID);
            if (object.Equals(null, dic))
            {
                return "";
            }
            else {
                DataRow cwData = null;
                // The account UID picks the payment method; only the first matching row is used.
                string sqlx = "select * from BaseCaiWuKeMu where UID='" + SqlText(cwkmID) + "'";
                DataTable dtx = DataManager.Instance.ExecuteQueryReturnTable(sqlx, null);
                // An unknown account id ends the call with an empty result and writes nothing.
                if (dtx.Rows.Count <= 0) {
                    return "";
                }
                else {
                    cwData = dtx.Rows[0];

                    // The account name is matched first; a name outside these five leaves cwkmType
                    // as the caller passed it.
                    switch (cwData["CWKMName"].ToString()) {
                        case "支付宝":
                            cwkmType = "0";
                            break;
                        case "微支付":
                            cwkmType = "1";
                            break;
                        case "会员卡":
                            cwkmType = "2";
                            break;
                        case "现金":
                            cwkmType = "3";
                            break;
                        case "银联商务":
                            cwkmType = "4";
                            break;
                    }
                    // A matching CWKMTypeID overrides the name-based code, e.g. an account named
                    // 现金 with type id 1006 ends as "0", not "3". Any exception while reading the
                    // column, such as a missing column, is swallowed, leaving the name-based
                    // result.
                    try
                    {
                        switch (cwData["CWKMTypeID"].ToString())
                        {
                            case "1006":
                                cwkmType = "0";
                                break;
                            case "1007":
                                cwkmType = "1";
                                break;
                            case "1009":
                                cwkmType = "2";
                                break;
                            case "1001":
                                cwkmType = "3";
                                break;
                            case "1018":
                                cwkmType = "4";
                                break;
                        }
                    }
                    catch (Exception ex) { }
                   
                    //cwkmType ==0支付宝 ==1微信
                    if (!object.Equals(null, cwData)) {
                        string sql = "";
                        // Codes 0, 1 and 4 share one row layout: collected and actual amounts both
                        // equal payMoney, change is 0, JieSuanDesc is the literal FromAPP, and the
                        // trade number goes into Memo3. That trade number is also the duplicate
                        // key, so a repeated callback with the same tradeNo inserts nothing.
                        if (object.Equals(cwkmType, "0") || object.Equals(cwkmType, "1") || object.Equals(cwkmType, "4"))
                        {
                            // SQL Server gets an IF NOT EXISTS ... BEGIN INSERT ... END block.
                            // Other engines get INSERT ... SELECT ... WHERE NOT EXISTS, which
                            // needs no procedural syntax. Both forms use the same duplicate test
                            // and values, so a change to one branch must be mirrored in the other.
                            if (DataManager.UsingSqlServer)
                            {
                                // Memo3 is cast to varchar(255) before comparing. Only the first
                                // 255 characters of a stored value take part in the match.
                                sql = " if not exists(SELECT * FROM OrderJieSuan WHERE CAST(Memo3 AS varchar(255)) = '" + SqlText(tradeNo.Trim()) + "') ";
                                sql += " begin ";
                                sql += "INSERT INTO OrderJieSuan"
                                + "(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime) "
                                + " VALUES ('" + Guid.NewGuid().ToString("N") + "'," + (int.Parse(cwData["StoreID"].ToString())).ToString() + ",'" + SqlText(orderID) + "','" + dic["OrderCode"] + "','" + cwData["UID"] + "','" + cwData["CWKMName"] + "'," + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString()
                                + ",0," + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString() + ",0,'FromAPP',1,1,'','','" + SqlText(tradeNo.Trim()) + "','" + SqlText(userID)
                                + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + SqlText(userID) + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "')";
                                sql += "  end ";
                            }
                            else {
                                sql += "INSERT INTO OrderJieSuan"
                                + "(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime) "
                                   //已得到线上支付的交班流水，跳过
                                + " select '" + Guid.NewGuid().ToString("N") + "'," + (int.Parse(cwData["StoreID"].ToString())).ToString() + ",'" + SqlText(orderID) + "','" + dic["OrderCode"] + "','" + cwData["UID"] + "','" + cwData["CWKMName"] + "'," + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString()
                                + ",0," + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString() + ",0,'FromAPP',1,1,'','','" + SqlText(tradeNo.Trim()) + "','" + SqlText(userID)
                                + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + SqlText(userID) + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "' "
                               + " where not exists (SELECT * FROM OrderJieSuan WHERE CAST(Memo3 AS varchar(255)) = '" + SqlText(tradeNo.Trim()) + "')";

                            }

                        }
                        else if (object.Equals(cwkmType, "2"))
                        {
                            // Member-card rows store the trade number in JieSuanDesc, the card
                            // number in Memo1, the literal FromAPP in Memo2 and the raw memberInfo
                            // in Memo3. The duplicate check therefore keys on JieSuanDesc.
                            if (DataManager.UsingSqlServer) {
                                sql = " if not exists(SELECT * FROM OrderJieSuan WHERE JieSuanDesc = '" + SqlText(tradeNo.Trim()) + "') ";
                                sql += " begin ";
                                sql += "INSERT INTO OrderJieSuan"
                                + "(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime) "
                                + " VALUES ('" + Guid.NewGuid().ToString("N") + "'," + (int.Parse(cwData["StoreID"].ToString())).ToString() + ",'" + SqlText(orderID) + "','" + dic["OrderCode"] + "','" + cwData["UID"] + "','" + cwData["CWKMName"] + "'," + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString()
                                + ",0," + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString() + ",0,'" + SqlText(tradeNo.Trim()) + "',1,1,'" + SqlText(cardNum) + "','FromAPP','" + SqlText(memberInfo) + "','" + SqlText(userID)
                                + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + SqlText(userID) + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "')";
                                sql += "  end ";
                            }
                            else { 
                                sql += "INSERT INTO OrderJieSuan"
                                + "(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime) "
                                   //已得到线上支付的交班流水，跳过
                                +" select '" + Guid.NewGuid().ToString("N") + "'," + (int.Parse(cwData["StoreID"].ToString())).ToString() + ",'" + SqlText(orderID) + "','" + dic["OrderCode"] + "','" + cwData["UID"] + "','" + cwData["CWKMName"] + "'," + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString()
                                + ",0," + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString() + ",0,'" + SqlText(tradeNo.Trim()) + "',1,1,'" + SqlText(cardNum) + "','FromAPP','" + SqlText(memberInfo) + "','" + SqlText(userID)
                                + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + SqlText(userID) + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "' "
                               + " where not exists (SELECT * FROM OrderJieSuan WHERE JieSuanDesc = '" + SqlText(tradeNo.Trim()) + "')";
                            
                            }

                        }
                        else if (object.Equals(cwkmType, "3"))
                        {
                            
                            // For cash, change is collected minus payable. For example, payMoney
                            // 85.5 and shouDaoMoney 100 give ZhaoLingMoney 14.5, before whatever
                            // rounding GetMoneyFormatter applies. A collected amount below the
                            // payable gives negative change, and nothing here rejects it.
                            decimal ssMoney =Formatter.GetMoneyFormatter(decimal.Parse(payMoney));
                            decimal shouDaoM = Formatter.GetMoneyFormatter(decimal.Parse(shouDaoMoney));
                            decimal zhaoLingM = Formatter.GetMoneyFormatter( shouDaoM - ssMoney);
                            if (DataManager.UsingSqlServer)
                            {
                                // Cash rows keep the trade number in Memo2 and use it as the
                                // duplicate key. Memo1 holds cardNum and Memo3 holds memberInfo.
                                sql = " if not exists(SELECT * FROM OrderJieSuan WHERE Memo2 = '" + SqlText(tradeNo.Trim()) + "') ";
                                sql += " begin ";
                                sql += "INSERT INTO OrderJieSuan"
                                + "(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime) "
                                + " VALUES ('" + Guid.NewGuid().ToString("N") + "'," + (int.Parse(cwData["StoreID"].ToString())).ToString() + ",'" + SqlText(orderID) + "','" + dic["OrderCode"] + "','" + cwData["UID"] + "','" + cwData["CWKMName"] + "'," + shouDaoM.ToString() + "," + zhaoLingM.ToString() + "," + ssMoney.ToString()
                                + ",0,'FromAPP',1,1,'" + SqlText(cardNum) + "','" + SqlText(tradeNo.Trim()) + "','" + SqlText(memberInfo) + "','" + SqlText(userID)
                                + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + SqlText(userID) + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "')";
                                sql += "  end ";
                            }
                            else {
                                sql += "INSERT INTO OrderJieSuan"
                                + "(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime) "
                                   //已得到线上支付的交班流水，跳过
                                +" select '" + Guid.NewGuid().ToString("N") + "'," + (int.Parse(cwData["StoreID"].ToString())).ToString() + ",'" + SqlText(orderID) + "','" + dic["OrderCode"] + "','" + cwData["UID"] + "','" + cwData["CWKMName"] + "'," + shouDaoM.ToString() + "," + zhaoLingM.ToString() + "," + ssMoney.ToString()
                                + ",0,'FromAPP',1,1,'" + SqlText(cardNum) + "','" + SqlText(tradeNo.Trim()) + "','" + SqlText(memberInfo) + "','" + SqlText(userID)
                                + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + SqlText(userID) + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "' "
                               + " where not exists (SELECT * FROM OrderJieSuan WHERE Memo2 = '" + SqlText(tradeNo.Trim()) + "')";
                            }
                        
                        }

                        // A type code outside 0 to 4 leaves the statement empty, so nothing is
                        // written and the caller gets an empty string.
                        if (string.IsNullOrEmpty(sql)) {
                            return "";
                        }
                        // The statements run in list order: the payment insert, then the order
                        // total update, then, for member cards, the member update.
                        List<string> andSql = new List<string>();
                        andSql.Add(sql);

                        decimal youMianValue;
                        // The discount amount is checked before anything executes. An unparsable
                        // value such as "abc" or a null returns an empty string with the payment
                        // row still unwritten.
                        if (!decimal.TryParse(YouMianMoney, NumberStyles.Number, CultureInfo.InvariantCulture, out youMianValue))
                        {
                            return "";
                        }
                        // Invariant formatting keeps a dot as the decimal separator in the SQL
                        // text, e.g. 10.5 stays "10.5" whatever the server culture is.
                        string youMianText = youMianValue.ToString(CultureInfo.InvariantCulture);
                        // The actual amount is recomputed from stored columns rather than
                        // adjusted. For example, OrderYuanShiMoney 200, YouMian 10,
                        // OrderZheKouMoney 20 and OrderMoLingMoney 0.5 give OrderShiJiMoney 169.5.
                        // Repeating the call with the same YouMian value gives the same result.
                        string sql2 = "UPDATE OrderInfo SET OrderYouMianMoney=" + youMianText + ",OrderShiJiMoney=OrderYuanShiMoney-(" + youMianText + ")-OrderZheKouMoney-OrderMoLingMoney "
                        +" WHERE UID = '" + SqlText(orderID) + "'";
                        andSql.Add(sql2);

                        //如果是会员支付 更新订单数据
                        if (object.Equals(cwkmType, "2"))
                        {

                            // memberInfo is Base64 text holding a JSON object. The keys cardLevel,
                            // cardNo, memeberName and memberUid are read as spelled. The
                            // Dictionary indexer throws KeyNotFoundException if any key is absent.
                            Dictionary<string, object> memberData = JsonTool.ToDictionary(EncryptorManager.DecodeBase64(memberInfo));
                            decimal memberLevel;
                            // A card level that is not a number returns an empty string before the
                            // batch runs, so neither the payment nor the totals are written.
                            if (!decimal.TryParse(memberData["cardLevel"].ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out memberLevel))
                            {
                                return "";
                            }
                            // The member UID is stored in BAK2, and MemberID holds the card
                            // number, not the UID.
                            string sql3 = string.Format("UPDATE OrderInfo SET IsMember=1,MemberID='{0}',MemberName='{1}',MemberLevel={2},BAK2='{3}' WHERE UID = '{4}'"
                                , SqlText(memberData["cardNo"].ToString()), SqlText(memberData["memeberName"].ToString()), memberLevel.ToString(CultureInfo.InvariantCulture), SqlText(memberData["memberUid"].ToString()), SqlText(orderID));
                            andSql.Add(sql3);
                        }
                        // A false result from the batch ends the call with an empty string and no
                        // printing.
                        if (DataManager.Instance.ExecuteBatch(andSql.ToArray()))
                        {

                            bool isJieZhang = false;
                            // The conditions short-circuit left to right, so the order is finished
                            // only when the setting is "1" and CheckJieSuan succeeds.
                            // FinishOrderAndContinuation is not called otherwise, and a false
                            // result from it leaves the order open.
                            if (Settings.GetSystemConfig("IsAutoFinishOrderWhenMobile", "0").Equals("1")
                                && QianTai.CheckJieSuan(orderID)
                                &&  QianTai.FinishOrderAndContinuation(orderID, userID, true)) {
                                isJieZhang = true;
                            }

                            // An open order gets a check bill (DuiZhangDan), and a finished order
                            // gets a settlement bill (JieZhangDan).
                            if (!isJieZhang)
                            {

                                PrintMethod p = new PrintMethod();
                                // printType "2" prints on the server and returns the fixed marker
                                // printok. Any other non-null value returns receipt text for the
                                // client to show or print, and a null printType throws here.
                                if (printType.Equals("2"))
                                {

                                    // Only the first table linked to the order is used to build
                                    // the check bill.
                                    List<OrderZhuoTai> zhuoTaiList = QianTai.GetOrderZhuoTaiList(orderID);
                                    if (zhuoTaiList.Count > 0)
                                    {
                                        Dictionary<string, object> zhuoTai = QianTai.GetOrderZhuoTaiBaseZhuoTaiID(zhuoTaiList[0].ZhuoTaiID);
                                        p.GenerateDuiZhangDan(zhuoTai, 1, true);
                                        p.PrintIt();
                                    }
                                    // printok is returned even when the order has no linked table
                                    // and nothing was printed.
                                    return "printok";

                                }
                                else
                                {
                                    // The receipt is rendered in the ORDERPAY paper layout.
                                    return p.GetDuiZhangDanJu(orderID, E_PAPER_TYPE.ORDERPAY);
                                }
                            }
                            else {
                                PrintMethod p2 = new PrintMethod();
                                if (printType.Equals("2"))
                                {

                                    // The five false flags are passed through unchanged to the
                                    // settlement bill generator.
                                    p2.GenerateJieZhangDan(orderID, false, false, false, false, false);
                                    p2.PrintIt();
                                    return "printok";

                                }
                                else
                                {

                                    return p2.GetJieZhangDanJu(orderID, E_PAPER_TYPE.ORDERPAY, false, false, false, false);
                                }
                            }

                        }
                        else
                        {

                            // The write reported failure, so the caller receives an empty string.
                            return "";
                        }

                    
                    }
                    else {
                        return "";
                    }
                }
            }

        }

        /// <summary>
        /// Same lookup, type mapping, duplicate-checked insert and print flow as addNewJieSuan3,
        /// but without a discount argument. It updates neither the order totals nor the member
        /// fields, and sends the single insert through ExecuteNonQuery.
        /// </summary>
        public string addNewJieSuan2(string orderID, string cwkmType, string tradeNo, string payMoney, string cardNum, string memberInfo, string shouDaoMoney, string cwkmID, string printType, string userID)
        {
            Dictionary<string, object> dic = Com.Dalvedex.Business.QianTai.GetOrderInfo(orderID);
            if (object.Equals(null, dic))
            {
                return "";
            }
            else
            {
                // An order with no payment account row ends here with an empty string; nothing is
                // written.
                DataRow cwData = null;
                string sqlx = "select * from BaseCaiWuKeMu where UID='" + SqlText(cwkmID) + "'";
                DataTable dtx = DataManager.Instance.ExecuteQueryReturnTable(sqlx, null);
                if (dtx.Rows.Count <= 0)
                {
                    return "";
                }
                    cwData = dtx.Rows[0];

                    // Name matching first, then the type id override in the try block, exactly as
                    // in addNewJieSuan3. If neither matches, the caller's cwkmType is kept.
                    switch (cwData["CWKMName"].ToString())
                    {
                        case "支付宝":
                            cwkmType = "0";
                            break;
                        case "微支付":
                            cwkmType = "1";
                            break;
                        case "会员卡":
                            cwkmType = "2";
                            break;
                        case "现金":
                            cwkmType = "3";
                            break;
                        case "银联商务":
                            cwkmType = "4";
                            break;
                    }
                    try
                    {
                        switch (cwData["CWKMTypeID"].ToString())
                        {
                            case "1006":
                                cwkmType = "0";
                                break;
                            case "1007":
                                cwkmType = "1";
                                break;
                            case "1009":
                                cwkmType = "2";
                                break;
                            case "1001":
                                cwkmType = "3";
                                break;
                            case "1018":
                                cwkmType = "4";
                                break;
                        }
                    }
                    catch (Exception ex) { }


                    //cwkmType ==0支付宝 ==1微信
                    if (!object.Equals(null, cwData))
                    {
                        string sql = "";
                        // The row layouts and duplicate keys match addNewJieSuan3: Memo3 for codes
                        // 0, 1 and 4, JieSuanDesc for code 2, and Memo2 for code 3.
                        if (object.Equals(cwkmType, "0") || object.Equals(cwkmType, "1") || object.Equals(cwkmType, "4"))
                        {
                            if (DataManager.UsingSqlServer)
                            {
                                // On SQL Server, an existing row with the same Memo3 skips the
                                // insert inside the IF block.
                                sql = " if not exists(SELECT * FROM OrderJieSuan WHERE CAST(Memo3 AS varchar(255)) = '" + SqlText(tradeNo.Trim()) + "') ";
                                sql += " begin ";
                                sql += "INSERT INTO OrderJieSuan"
                                + "(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime) "
                                + " VALUES ('" + Guid.NewGuid().ToString("N") + "'," + (int.Parse(cwData["StoreID"].ToString())).ToString() + ",'" + SqlText(orderID) + "','" + dic["OrderCode"] + "','" + cwData["UID"] + "','" + cwData["CWKMName"] + "'," + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString()
                                + ",0," + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString() + ",0,'FromAPP',1,1,'','','" + SqlText(tradeNo.Trim()) + "','" + SqlText(userID)
                                + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + SqlText(userID) + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "')";
                                sql += "  end ";
                            }
                            else
                            {
                                // On other engines, the NOT EXISTS filter makes the SELECT yield
                                // no row when the trade number is already present.
                                sql += "INSERT INTO OrderJieSuan"
                                + "(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime) "
                                   //已得到线上支付的交班流水，跳过
                                + " select '" + Guid.NewGuid().ToString("N") + "'," + (int.Parse(cwData["StoreID"].ToString())).ToString() + ",'" + SqlText(orderID) + "','" + dic["OrderCode"] + "','" + cwData["UID"] + "','" + cwData["CWKMName"] + "'," + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString()
                                + ",0," + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString() + ",0,'FromAPP',1,1,'','','" + SqlText(tradeNo.Trim()) + "','" + SqlText(userID)
                                + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + SqlText(userID) + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "' "
                               + " where not exists (SELECT * FROM OrderJieSuan WHERE CAST(Memo3 AS varchar(255)) = '" + SqlText(tradeNo.Trim()) + "')";

                            }

                        }
                        else if (object.Equals(cwkmType, "2"))
                        {
                            // For a member card, cardNum goes to Memo1 and the still-encoded
                            // memberInfo to Memo3; no member fields on the order are touched.
                            if (DataManager.UsingSqlServer)
                            {
                                sql = " if not exists(SELECT * FROM OrderJieSuan WHERE JieSuanDesc = '" + SqlText(tradeNo.Trim()) + "') ";
                                sql += " begin ";
                                sql += "INSERT INTO OrderJieSuan"
                                + "(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime) "
                                + " VALUES ('" + Guid.NewGuid().ToString("N") + "'," + (int.Parse(cwData["StoreID"].ToString())).ToString() + ",'" + SqlText(orderID) + "','" + dic["OrderCode"] + "','" + cwData["UID"] + "','" + cwData["CWKMName"] + "'," + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString()
                                + ",0," + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString() + ",0,'" + SqlText(tradeNo.Trim()) + "',1,1,'" + SqlText(cardNum) + "','FromAPP','" + SqlText(memberInfo) + "','" + SqlText(userID)
                                + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + SqlText(userID) + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "')";
                                sql += "  end ";
                            }
                            else
                            {
                                sql += "INSERT INTO OrderJieSuan"
                                + "(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime) "
                                   //已得到线上支付的交班流水，跳过
                                + " select '" + Guid.NewGuid().ToString("N") + "'," + (int.Parse(cwData["StoreID"].ToString())).ToString() + ",'" + SqlText(orderID) + "','" + dic["OrderCode"] + "','" + cwData["UID"] + "','" + cwData["CWKMName"] + "'," + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString()
                                + ",0," + Formatter.GetMoneyFormatter(decimal.Parse(payMoney)).ToString() + ",0,'" + SqlText(tradeNo.Trim()) + "',1,1,'" + SqlText(cardNum) + "','FromAPP','" + SqlText(memberInfo) + "','" + SqlText(userID)
                                + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + SqlText(userID) + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "' "
                               + " where not exists (SELECT * FROM OrderJieSuan WHERE JieSuanDesc = '" + SqlText(tradeNo.Trim()) + "')";

                            }

                        }
                        else if (object.Equals(cwkmType, "3"))
                        {

                            // Change is computed as in addNewJieSuan3, e.g. 50 collected against
                            // 42 payable stores 8.
                            decimal ssMoney = Formatter.GetMoneyFormatter(decimal.Parse(payMoney));
                            decimal shouDaoM = Formatter.GetMoneyFormatter(decimal.Parse(shouDaoMoney));
                            decimal zhaoLingM = Formatter.GetMoneyFormatter(shouDaoM - ssMoney);
                            if (DataManager.UsingSqlServer)
                            {
                                // Cash duplicates are detected through Memo2, which holds the
                                // trimmed trade number.
                                sql = " if not exists(SELECT * FROM OrderJieSuan WHERE Memo2 = '" + SqlText(tradeNo.Trim()) + "') ";
                                sql += " begin ";
                                sql += "INSERT INTO OrderJieSuan"
                                + "(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime) "
                                + " VALUES ('" + Guid.NewGuid().ToString("N") + "'," + (int.Parse(cwData["StoreID"].ToString())).ToString() + ",'" + SqlText(orderID) + "','" + dic["OrderCode"] + "','" + cwData["UID"] + "','" + cwData["CWKMName"] + "'," + shouDaoM.ToString() + "," + zhaoLingM.ToString() + "," + ssMoney.ToString()
                                + ",0,'FromAPP',1,1,'" + SqlText(cardNum) + "','" + SqlText(tradeNo.Trim()) + "','" + SqlText(memberInfo) + "','" + SqlText(userID)
                                + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + SqlText(userID) + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "')";
                                sql += "  end ";
                            }
                            else
                            {
                                sql += "INSERT INTO OrderJieSuan"
                                + "(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime) "
                                   //已得到线上支付的交班流水，跳过
                                + " select '" + Guid.NewGuid().ToString("N") + "'," + (int.Parse(cwData["StoreID"].ToString())).ToString() + ",'" + SqlText(orderID) + "','" + dic["OrderCode"] + "','" + cwData["UID"] + "','" + cwData["CWKMName"] + "'," + shouDaoM.ToString() + "," + zhaoLingM.ToString() + "," + ssMoney.ToString()
                                + ",0,'FromAPP',1,1,'" + SqlText(cardNum) + "','" + SqlText(tradeNo.Trim()) + "','" + SqlText(memberInfo) + "','" + SqlText(userID)
                                + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "','" + SqlText(userID) + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "' "
                               + " where not exists (SELECT * FROM OrderJieSuan WHERE Memo2 = '" + SqlText(tradeNo.Trim()) + "')";
                            }

                        }

                        // An unmatched type code leaves no statement to run, so the call returns
                        // an empty string.
                        if (string.IsNullOrEmpty(sql))
                        {
                            return "";
                        }
                        // Only this single statement runs. Whether a skipped duplicate counts as
                        // success depends on what ExecuteNonQuery reports.
                        if (DataManager.Instance.ExecuteNonQuery(sql))
                        {

                            // The auto-finish rule is the same short-circuit chain as in
                            // addNewJieSuan3.
                            bool isJieZhang = false;
                            if (Settings.GetSystemConfig("IsAutoFinishOrderWhenMobile", "0").Equals("1")
                                && QianTai.CheckJieSuan(orderID)
                                && QianTai.FinishOrderAndContinuation(orderID, userID, true))
                            {
                                isJieZhang = true;
                            }

                            // An open order gets the check bill and a finished order the
                            // settlement bill; printType "2" prints on the server and any other
                            // value returns receipt text.
                            if (!isJieZhang)
                            {

                                PrintMethod p = new PrintMethod();
                                if (printType.Equals("2"))
                                {

                                    // As in addNewJieSuan3, only the first linked table is
                                    // printed, and printok is returned even when the list is
                                    // empty.
                                    List<OrderZhuoTai> zhuoTaiList = QianTai.GetOrderZhuoTaiList(orderID);
                                    if (zhuoTaiList.Count > 0)
                                    {
                                        Dictionary<string, object> zhuoTai = QianTai.GetOrderZhuoTaiBaseZhuoTaiID(zhuoTaiList[0].ZhuoTaiID);
                                        p.GenerateDuiZhangDan(zhuoTai, 1, true);
                                        p.PrintIt();
                                    }
                                    return "printok";

                                }
                                else
                                {
                                    return p.GetDuiZhangDanJu(orderID, E_PAPER_TYPE.ORDERPAY);
                                }
                            }
                            else
                            {
                                // The settlement bill is built with the same flags as in
                                // addNewJieSuan3, so both methods produce identical output for a
                                // finished order.
                                PrintMethod p2 = new PrintMethod();
                                if (printType.Equals("2"))
                                {

                                    p2.GenerateJieZhangDan(orderID, false, false, false, false, false);
                                    p2.PrintIt();
                                    return "printok";

                                }
                                else
                                {

                                    return p2.GetJieZhangDanJu(orderID, E_PAPER_TYPE.ORDERPAY, false, false, false, false);
                                }
                            }

                        }
                        else
                        {

                            // A failed write returns an empty string and skips both finishing and
                            // printing.
                            return "";
                        }


                    }
                    else
                    {
                        return "";
                    }
                
            }

        }
    }
}
