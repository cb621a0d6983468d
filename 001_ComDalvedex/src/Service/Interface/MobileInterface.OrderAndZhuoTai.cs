/*
 * Mobile-client endpoints for the front-desk order and table workflow. Each public method takes
 * string arguments from the device, reads or writes OrderInfo, OrderZhuoTai, OrderZhuoTaiDish and
 * table-state rows, and answers with a bool, a status message, a query-string fragment or JSON.
 * Reads go through QianTai helpers or raw SQL on DataManager.Instance. Writes build SQL text in
 * which every quoted value passes through EscapeSql and numbers are parsed first, so a malformed
 * number throws before anything is sent. Multi-statement changes go through ExecuteBatch, and most
 * methods catch exceptions, log them and return false or an empty string.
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
    /// <summary>
    /// 提供给移动客户端的接口类
    /// </summary>
    public partial class MobileInterface
    {
        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubling each single quote keeps a value inside its '...' SQL literal, so O'Neil
            // becomes O''Neil. A null passes through as null via ?., and string concatenation then
            // renders it as an empty literal.
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// 重印对账单
        /// </summary>
        /// <param name="zhuoTaiID"></param>
        public bool PrintDuiZhangDan(string zhuoTaiID, string printNum)
        {
            try
            {
	             // Looks up the open order-table record by the physical table ID. A null result
	             // means the table has no open order, so nothing is printed.
	             var dic = QianTai.GetOrderZhuoTaiBaseZhuoTaiID(zhuoTaiID);
	             if(dic==null)
	             {
		             return false;
	             }
                // When the IsAutoCalServiceFee setting is "1" (default "0"), the service fee is
                // added to the order before the statement is generated, so the printout includes
                // it. A failure logs the returned reason and aborts without printing.
                if(Settings.GetSystemConfig("IsAutoCalServiceFee", "0").Equals("1")) {
                    string res;
                    if(!QianTai.AutoAddServiceFee(dic["OrderID"].ToString(), out res)) {
                        Log.WriteLog("MobileInterface PrintDuiZhangDan():" + res);
                        return false;
                    }
                }
	             var print = new PrintMethod();
                // printNum is parsed with int.Parse, so a non-numeric value throws and is turned
                // into false by the catch below.
                print.GenerateDuiZhangDan(dic,int.Parse(printNum), true);
	             print.PrintIt();

                // The order account is closed only after printing has succeeded, and only when
                // PrintDuiZhangDanRelateCloseOrder is "1".
                if(Settings.GetSystemConfig("PrintDuiZhangDanRelateCloseOrder", "0").Equals("1")) {
                    QianTai.CloseOrderAccount(dic["OrderID"].ToString());
                }
                // The statement state is recorded last, so it is written only if printing and any
                // closing did not throw.
                QianTai.RecordDuiZhangDanState(dic["OrderID"].ToString());
                return true;
            }
            catch(Exception e)
            {
                Log.WriteLog("MobileInterface PrintDuiZhangDan() : \r\n" + e.ToString());
                return false;
            }
            
       }

        /// <summary>
        /// 修改就餐人数
        /// </summary>
        /// <param name="orderZhuoTaiID">订单桌台ID</param>
        /// <param name="peopleNum">就餐人数</param>
        /// <param name="opID">操作人的编号</param>
        /// <returns>boolean 修改成功与否 true 成功 false 失败</returns>
        public bool updateOrderZTPeopleNum(string orderZhuoTaiID, String peopleNum, String opID)
        {
            try
            {
                // Fetching the order-table row first both confirms it exists and supplies the
                // OrderID needed by the second statement.
                var dic = QianTai.GetOrderZhuoTai(orderZhuoTaiID);
                if(dic == null) {
                    return false;
                }

                // int.Parse runs while the SQL text is built, so a non-integer peopleNum throws
                // before any statement reaches the database.
                string sqlString = "UPDATE OrderZhuoTai SET ZTPeopleNum = " + int.Parse(peopleNum) + ",UpdateUser='" + EscapeSql(opID) + "',UpdateTime='" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "' WHERE UID='" + EscapeSql(orderZhuoTaiID) + "'";
                // The order's TotalPeopleNum is recomputed as the sum of ZTPeopleNum over all its
                // table rows, so tables with 4 and 3 people give 7. It runs after the first
                // statement in the same batch, so the sum already includes the new count.
                string sqlString2 = "UPDATE OrderInfo SET TotalPeopleNum =  (select sum(ZTPeopleNum) from OrderZhuoTai where OrderID = '" + EscapeSql(dic["OrderID"]?.ToString()) + "') ,UpdateUser='" + EscapeSql(opID) + "',UpdateTime='" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "' where UID = '" + EscapeSql(dic["OrderID"]?.ToString()) + "'";
                string[] strings = { sqlString, sqlString2 };



                // Both statements are handed to ExecuteBatch together, and its bool result becomes
                // the return value.
                if (DataManager.Instance.ExecuteBatch(strings))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch(Exception e)
            {
                Log.WriteLog("MobileInterface updateOrderZTPeopleNum() : \r\n" + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// 用于手机点击桌台图标后获取桌台上点餐的状态
        /// </summary>
        /// <param name="zhuoTaiID"></param>
        /// <returns></returns>
        public String GetOrderInfoByZT(string zhuoTaiID)
        {
            // p is returned after the catch, so an exception midway returns whatever fields were
            // already appended.
            String p = "";
            try
            {
                // Joins each order-table row on this physical table with its order. The SQL Server
                // with(nolock) hint reads without waiting on locks held by writers.
                var sql = "SELECT     OrderZhuoTai.*, OrderInfo.OrderCode, OrderInfo.OrderYuanShiMoney, OrderInfo.OrderShiJiMoney, OrderInfo.OrderZheKouMoney, OrderInfo.OrderYouMianMoney, OrderInfo.OrderMoLingMoney,OrderInfo.FaPiaoMoney, OrderInfo.OrderDesc,OrderInfo.MergeTag FROM OrderZhuoTai with(nolock) INNER JOIN  OrderInfo with(nolock) ON OrderZhuoTai.OrderID = OrderInfo.UID WHERE OrderZhuoTai.ZhuoTaiID = '"+ EscapeSql(zhuoTaiID) + "'";
              var tb = DataManager.Instance.ExecuteQueryReturnTable(sql);
                // No rows means the table is not open, and the empty string is the answer for that
                // case.
                if(tb.Rows.Count<=0) {
                    return "";
                }

               // Only the first joined row supplies the fields below.
               var bd= EntityTool.ToDictionary(tb.Rows[0]);
               // The reply is a string of &key=value pairs that starts with &, for example
               // "&ZhuoTai_Name=A1&NowTime=...".
               p += "&ZhuoTai_Name=" + bd["ZhuoTaiName"]?.ToString();
               p += "&NowTime=" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
               p += "&AddTime=" + Convert.ToDateTime(bd["AddTime"]).ToString("yyyy-MM-dd HH:mm:ss");
               p += "&OrderZhuoTai_ID=" + bd["UID"]?.ToString();
               // ZZFlavorTypeGuid is always sent empty, and OrderZTFJF_IDS is always sent as 0.
               p += "&ZZFlavorTypeGuid=";
               p += "&ZhuoTaiDishOrder=" + bd["ZhuoTaiDishOrder"]?.ToString();
              p += "&Order_Code=" + bd["OrderCode"]?.ToString();
               p += "&OrderZTFJF_IDS=" + 0;
               p += "&OrderMergeMark=" + bd["MergeTag"]?.ToString();

               // More than one order-table row on the same physical table adds IfBT=1 to the
               // reply.
               if(tb.Rows.Count>1) {
                   p += "&IfBT=1";
               }


            }
            catch(Exception e)
            {
                Log.WriteLog("MobileInterface GetOrderInfoByZT() : \r\n" + e.ToString());
            }
            
            return p;
        }
        
	    /// <summary>
	    /// 设置订单备注
	    /// </summary>
	    /// <param name="orderID">订单ID</param>
	    /// <param name="orderDesc">备注内容</param>
	    /// <returns></returns>
	    public bool SetOrderDesc(string orderID,string orderDesc)
	    {
		    // This method has no try/catch, so database exceptions propagate to the caller.
		    // Otherwise the result is ExecuteNonQuery's bool.
		    string sqlString = "UPDATE OrderInfo SET OrderDesc = '" + EscapeSql(orderDesc) + "' WHERE UID = '" + EscapeSql(orderID) + "'";
		    if(DataManager.Instance.ExecuteNonQuery(sqlString))
		    {
			    return true;
		    }
		    else
		    {
			    return false;
		    }
	    }

	    /// <summary>
	    /// 设置桌台备注
	    /// </summary>
	    /// <param name="zhuoTaiDesc">备注内容</param>
	    /// <returns></returns>
	    public bool SetZhuoTaiDesc(string orderZhuoTaiID,string zhuoTaiDesc)
	    {
		    // Same pattern as SetOrderDesc, applied to the OrderZhuoTai row identified by its UID;
		    // exceptions also propagate.
		    string sqlString = "UPDATE OrderZhuoTai SET ZhuoTaiDesc='"+EscapeSql(zhuoTaiDesc) +"' WHERE UID='"+EscapeSql(orderZhuoTaiID)+"'";
		    if(DataManager.Instance.ExecuteNonQuery(sqlString))
		    {
                return true;
		    }
		    else
		    {
			    return false;
		    }
	    }

        /// <summary>
        /// 换台
        /// </summary>
        /// <param name="originDeskID">当前桌台ID</param>
        /// <param name="targetDeskID">目标桌台ID</param>
        /// <param name="operatorID">操作员ID</param>
        /// <param name="lsh">当前流水号</param>
        /// <returns>"success" 只要返回值里包含success即可 否则返回非success</returns>
        public string HuanTai(string originDeskID, string targetDeskID, string operatorID, string lsh)
        {
            //检查请求是否因为网络原因而重复提交
            try
            {
                // lsh is a client serial number. If DataTool.ContainsLSH already knows it,
                // "success" is returned without moving anything; an empty lsh skips this check.
                if(!string.IsNullOrEmpty(lsh)) { 
	                var b = DataTool.ContainsLSH(lsh);
	                if(b)
		                return "success";
                }

                //检查操作员是否有操作权限
                if(!BaseDataHandler.Instance.HasRight(operatorID,E_SYSTEM_RIGHT.TABLE_CHANGE))
                {
                    return "您没有换台的权限";
                }

                // Checks run in a fixed order and the first failure's message is returned: source
                // table exists, operator exists, source has an open order, source is not locked,
                // its order is not in the pay queue, target exists, and target is not open.
                var ztBase = QianTai.GetBaseZhuoTai(originDeskID);
                if (object.Equals(ztBase, null))
                {
                    return "未找到需要换台的桌台";
                }
                var groupUser = BaseDataHandler.Instance.GetGroupUser(operatorID);
                if (object.Equals(null,groupUser))
                {
                    return "未找到操作员";
                }
                // Besides confirming the source is open, this query supplies OrderID for the later
                // upload and IsEnterPayQueue for the sealed-account check.
                var sql=  "SELECT OrderZhuoTai.*,OrderInfo.LianTaiMark,OrderInfo.IsEnterPayQueue FROM OrderZhuoTai INNER JOIN OrderInfo ON OrderZhuoTai.OrderID = OrderInfo.UID WHERE OrderZhuoTai.ZhuoTaiID = '" + EscapeSql(originDeskID) + "'";
                var tb = DataManager.Instance.ExecuteQueryReturnTable(sql);
                if(tb.Rows.Count <= 0) {
                    return "桌台【" + ztBase.ZTName + "】尚未开台";
                }
                var ztordrd = EntityTool.ToDictionary(tb.Rows[0]);

                if (QianTai.IsLockedZhuoTai(originDeskID))
                {
                    return "桌台【" + ztBase.ZTName + "】已被锁定";
                }

                // An order already marked as entered into the payment queue blocks the move.
                if (CommonTool.ConvertToBool(ztordrd["IsEnterPayQueue"]))
                {
                    return "桌台【" + ztBase.ZTName + "】已封账";
                }

                var targetBase = QianTai.GetBaseZhuoTai(targetDeskID);
                if (object.Equals(targetBase, null))
                {
                    return "未找到需要更换的目标桌台";
                }

                // A non-null open order on the target table rejects the move.
                if (!object.Equals(QianTai.GetOrderZhuoTaiBaseZhuoTaiID(targetDeskID), null))
                {
                    return "桌台【" + targetBase.ZTName + "】已经开台";
                }
                var strings = new List<string>();
                // Statement order matters. Any state row already on the target is deleted first,
                // then the source's state row is retargeted, so the target ends with only the
                // source's row. Last, every OrderZhuoTai row on the source gets the target's ID
                // and name.
                strings.Add("DELETE FROM SysTableState WHERE  TableID='"+EscapeSql(targetDeskID)+"'");
                strings.Add("UPDATE SysTableState SET TableID='"+EscapeSql(targetDeskID)+"',UpdateTime='"+ DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") +"'  WHERE TableID='"+EscapeSql(originDeskID)+ "'");
                strings.Add("UPDATE OrderZhuoTai SET ZhuoTaiID='"+ EscapeSql(targetDeskID)+"',ZhuoTaiName='"+EscapeSql(targetBase.ZTName)+ "',UpdateTime = '" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "'  WHERE ZhuoTaiID='"+EscapeSql(originDeskID)+ "'");
                // All three statements go to the database in one ExecuteBatch call.
                if (DataManager.Instance.ExecuteBatch(strings.ToArray()))
                {
                    // Post-move work sits in its own try, so a failure here after the database
                    // change still returns "success". The failure is logged and shown as a desktop
                    // toast.
                    try {
                        // The source table is queued for clearing and the order for upload through
                        // the UploadDeskState singleton.
                        UploadDeskState.GetInstance().AddToClearList(originDeskID);
                        UploadDeskState.GetInstance().AddToUploadList(ztordrd["OrderID"].ToString());
                        PrintMethod print = new PrintMethod();
                        // Prints a change notice naming both tables and the operator's TrueName.
                        print.GenerateTongZhiDan("换台通知单", "", "桌台【" + ztBase.ZTName + "】换到【" + targetBase.ZTName + "】",groupUser.TrueName);
                        print.PrintIt();
                    }
                    catch(Exception e) {
                        Log.WriteLog("MobileInterface HuanTai() : 换台通知单打印失败\r\n" + e.ToString());
			            DesktopInterop.ShowToast("换台通知单打印失败");

                    }
                    
                    return "success";
                }
                else
                {
                    return "换台操作不成功";
                }
            }
            catch(Exception e)
            {
                Log.WriteLog("MobileInterface HuanTai() : \r\n" + e.ToString());
                // Unexpected exceptions return a message that includes e.Message and never the
                // word "success".
                return "换台操作不成功，原因" + e.Message;
            }
        }

        /// <summary>
        /// 获取最新订单未打印部份
        /// md_id 手机设备编号
        ///  tableId 桌台ID
        ///  canbieId 餐别ID
        /// </summary>
        /// <param name="md_id"></param>
        /// <param name="tableId"></param>
        /// <param name="canbieId"></param>
        /// <returns></returns>
        public string GetPendingOrder(string md_id,string tableId,string canbieId)
        {
            try {
                var order = QianTai.GetOrderZhuoTaiBaseZhuoTaiID(tableId);
                if(Equals(order, null)) {
                    // With no open order, the message uses the base table name. ?. gives an empty
                    // name if the table itself is unknown.
                    return "桌台【"+ QianTai.GetBaseZhuoTai(tableId)?.ZTName + "】尚未开台";
                }

                // orderinfo supplies the order UID placed on each top-level dish entry.
                var orderinfo = QianTai.GetOrderInfo(order["OrderID"].ToString());

                var dishes = QianTai.GetOrderZhuoTaiDishList(order["UID"].ToString());
                // Each dish becomes one dictionary. A package head is followed directly by one
                // dictionary per package detail, so the list runs head, its details, then the next
                // dish.
                IList<Dictionary<string, object>> listDic = new List<Dictionary<string, object>>();
                //订单下的详细
                if (dishes.Count > 0)
                {
                    foreach (var item in dishes)
                    {
                        Dictionary<string, object> dicObj = new Dictionary<string, object>();
                        dicObj.Add("orderid", orderinfo["UID"]);//订单ID		
                        dicObj.Add("orderztid", item["OrderZhuoTaiID"]);//桌台订单ID		
                        dicObj.Add("orderztdishid", item["UID"]);//桌台订单详细ID		
                        dicObj.Add("orderscombdetailid", "");// 组合套菜明细ID		
                        dicObj.Add("dishID", item["DishID"]);//菜品ID		
                        dicObj.Add("lsdishName", item["DishName"]);//菜品名称		
                        dicObj.Add("dishprice", item["DishPrice"]);// 菜品原价
                        dicObj.Add("dealPrice", item["DishPrice"]); //交易价
                        dicObj.Add("tzs", item["DishTZS"]);//菜品条子数
                        dicObj.Add("dishnum", item["DishNum"]);//菜品数量
                        dicObj.Add("dishstatus", item["DishStatusID"]);//菜品状态		
                        dicObj.Add("DishTuiCaiNum", item["DishTuiCaiNum"]);//退菜数量		
                        dicObj.Add("DishZengSongNum", item["DishZengSongNum"]);//赠送数量		
                        dicObj.Add("IfScomb", CommonTool.ConvertToBool(item["IsPackage"]) ? "1" : "0");// 是否为组合菜		
                        dicObj.Add("DishTypeName", item["DishTypeName"]);// 菜品类型		
                        dicObj.Add("CaiWuLeiXingID", "");//菜品财务类型ID		
                        dicObj.Add("CaiWuLeiXingName", "");//菜品财务类型名称		
                        dicObj.Add("DishDesc", item["DishStatusDesc"]);//菜品做法描述		
                        dicObj.Add("HY_Guid", "");// 会员ID		
                        dicObj.Add("HY_Name", "");// 会员名字		
                        dicObj.Add("DishNumOK", CommonTool.ConvertToBool(item["DishNumOK"]) ? "1" : "0");//菜数确定		
                        dicObj.Add("DishUnit", item["UnitName"]);//菜品单位名称		
                        dicObj.Add("ifadddish", 0);// 是否是加菜		
                        dicObj.Add("adddishguid", "");//记录加菜菜品guid 用于显示小票		
                        // shangcaishijian is whole minutes since ShangCaiShiJian, so 12:00 to
                        // 12:25 gives "25". Convert.ToInt32 rounds fractional minutes to the
                        // nearest integer.
                        dicObj.Add("shangcaishijian", Convert.ToInt32(DateTime.Now.Subtract(Convert.ToDateTime(item["ShangCaiShiJian"])).TotalMinutes).ToString());//催菜时间
                        dicObj.Add("ParentID", !object.Equals(item["ParentID"], null) ? item["ParentID"] : "");//订单桌台菜品父ID，如果是组合菜，则表示为外部菜品，如果为普通菜，则表示组合菜
                        // A subtotal is computed only when ParentID is non-null and blank,
                        // otherwise 0. It is price × quantity + method charge + side-dish money
                        // from GetPeiCaiMoney, so 20 × 2 + 3 + 0 gives 43.
                        if (!object.Equals(item["ParentID"], null) && string.IsNullOrWhiteSpace(item["ParentID"].ToString()))  //计算小计的金额（如果是组合明细则不计算）
                        {
                            dicObj.Add("DishPaidMoney", Formatter.GetMoneyFormatter(decimal.Parse(item["DishPrice"].ToString())*decimal.Parse(item["DishNum"].ToString())+decimal.Parse(item["DishZuoFaMoney"].ToString())+ QianTai.GetPeiCaiMoney(item)));
                        }
                        else
                        {
                            dicObj.Add("DishPaidMoney",0);
                        }
                        // ToString is called directly on WaiterName, so a null value throws and
                        // the whole call returns "".
                        string waiterName = item["WaiterName"].ToString();
                        dicObj.Add("waitername", waiterName);//操作人用于服务员仪表盘统计

                        if (!CommonTool.ConvertToBool(item["IsPackage"]))//组合头下不存在做法，因为后续添加明细删除头，导致做法无法正常显示
                        {
                            // Leading and trailing commas are trimmed from the method ID and name
                            // lists, so ",a,b," becomes "a,b". Flavour fields in this branch are
                            // passed through untrimmed.
                            dicObj.Add("zuofaid", item["ZuoFaIDs"].ToString().Trim(','));//订单桌台菜品做法ID的json
                            dicObj.Add("zuofaname", item["ZuoFaNames"].ToString().Trim(',')); ;//订单桌台菜品做法名称
                            dicObj.Add("pricezuofa", item["DishZuoFaMoney"]);//做法金额
                            dicObj.Add("kouweiid", item["KouWeiIDS"]); //口味主键ID
                            dicObj.Add("kouweiname", item["KouWeiNames"]); //口味名称
                            listDic.Add(dicObj);
                        }
                        else //组合头菜品
                        {
                            dicObj.Add("zuofaid", "");//订单桌台菜品做法ID的json
                            dicObj.Add("zuofaname", ""); ;//订单桌台菜品做法名称
                            dicObj.Add("pricezuofa", 0);//做法金额
                            dicObj.Add("kouweiid", ""); //口味主键ID
                            dicObj.Add("kouweiname", ""); //口味名称
                            listDic.Add(dicObj);

                            // Details are fetched by the head's UID with an empty second argument.
                            // Each detail entry keeps the head's orderztdishid and carries its own
                            // UID in orderscombdetailid.
                            var details = QianTai.GetOrderPackageDishList(item["UID"].ToString(), "");//已点的组合明细
                            foreach (var d in details)
                            {
                                Dictionary<string, object> dicObj2 = new Dictionary<string, object>();
                                dicObj2.Add("orderid", item["OrderID"]);//订单ID		
                                dicObj2.Add("orderztid", item["OrderZhuoTaiID"]);//桌台订单ID		
                                dicObj2.Add("orderztdishid", item["UID"]);//桌台订单详细ID		
                                dicObj2.Add("orderscombdetailid", d["UID"]);// 组合套菜明细ID		
                                dicObj2.Add("dishID", d["DishID"]);//菜品ID		
                                dicObj2.Add("lsdishName", d["DishName"]);//菜品名称		
                                dicObj2.Add("dishprice", d["DishPrice"]);// 菜品原价		
                                dicObj2.Add("dealPrice", d["DishPrice"]); //交易价
                                dicObj2.Add("tzs", d["DishTZS"]);//菜品条子数
                                dicObj2.Add("dishnum", d["DishNum"]);//菜品数量
                                dicObj2.Add("dishstatus", d["DishStatusID"]);//菜品状态		
                                dicObj2.Add("DishTuiCaiNum", d["DishTuiCaiNum"]);//退菜数量		
                                dicObj2.Add("DishZengSongNum", d["DishZengSongNum"]);//赠送数量		
                                // Detail entries use boolean false for IfScomb and "" for
                                // ifadddish, while head entries use "0"/"1" strings and 0. Details
                                // also have no DishPaidMoney or ParentID key.
                                dicObj2.Add("IfScomb", false);// 是否为组合菜		
                                dicObj2.Add("DishTypeName", d["DishTypeName"]);// 菜品类型		
                                dicObj2.Add("CaiWuLeiXingID", "");//菜品财务类型ID		
                                dicObj2.Add("CaiWuLeiXingName", "");//菜品财务类型名称		
                                dicObj2.Add("DishDesc", d["DishStatusDesc"]);//菜品做法描述		
                                dicObj2.Add("HY_Guid", "");// 会员ID		
                                dicObj2.Add("HY_Name", "");// 会员名字		
                                dicObj2.Add("DishNumOK", CommonTool.ConvertToBool(d["DishNumOK"])?"1":"0");//菜数确定		
                                dicObj2.Add("DishUnit", d["UnitName"]);//菜品单位名称		
                                dicObj2.Add("ifadddish", "");// 是否是加菜		
                                dicObj2.Add("adddishguid", "");//记录加菜菜品guid 用于显示小票		
                                dicObj2.Add("shangcaishijian", Convert.ToInt32(DateTime.Now.Subtract(Convert.ToDateTime(d["ShangCaiShiJian"])).TotalMinutes).ToString());//催菜时间
                                waiterName = d["WaiterName"].ToString();
                                dicObj2.Add("waitername", waiterName);//操作人用于服务员仪表盘统计
                                
                                dicObj2.Add("zuofaid", d["ZuoFaIDs"].ToString().Trim(','));//订单桌台菜品做法ID的json
                                dicObj2.Add("zuofaname", d["ZuoFaNames"].ToString().Trim(','));//订单桌台菜品做法名称
                                // A detail's method charge is always sent as 0, even though its
                                // method IDs and names are sent.
                                dicObj2.Add("pricezuofa", 0);//做法金额
                                dicObj2.Add("kouweiid", d["KouWeiIDS"].ToString().Trim(','));  //口味主键ID
                                dicObj2.Add("kouweiname", d["KouWeiNames"].ToString().Trim(','));//口味名称
                                listDic.Add(dicObj2);
                            }

                        }

                    }
                }
                // The list is serialized even when empty, so a table with no dishes yields an
                // empty collection rather than "".
                return JsonTool.Serialize(listDic);
            }
            catch(Exception e) {
                Log.WriteLog("MobileInterface GetPendingOrder() : \r\n" + e.ToString());
                return "";
            }
            
        }

        /// <summary>
        /// 获取桌台中点菜的信息
        /// 该平台的订单和订单详细
        /// </summary>
        /// <returns></returns>
        public string ListAllOrderZhuoTai()
        {
            try
            {
                // Returns every open order-table row with its order's original and actual amounts
                // and its floor name. The inner joins drop rows whose table or floor record is
                // missing. Rows are ordered by floor AddTime, then table DisplayID, then table
                // name.
                var sql = "SELECT OrderZhuoTai.*,OrderInfo.OrderYuanShiMoney,OrderInfo.OrderShiJiMoney, BaseTingMianLouCeng.TMLCName FROM OrderZhuoTai INNER JOIN OrderInfo ON OrderZhuoTai.OrderID = OrderInfo.UID INNER JOIN BaseZhuoTai ON OrderZhuoTai.ZhuoTaiID = BaseZhuoTai.UID  INNER JOIN BaseTingMianLouCeng ON BaseZhuoTai.TMLCID = BaseTingMianLouCeng.UID ORDER BY BaseTingMianLouCeng.AddTime,BaseZhuoTai.DisplayID,BaseZhuoTai.ZTName";
                var tb=DataManager.Instance.ExecuteQueryReturnTable(sql);
                return SqlLiteHelper.DateTableToJson(tb);
            }
            catch(Exception e) {
                Log.WriteLog("MobileInterface ListAllOrderZhuoTai() : \r\n" + e.ToString());
                return "";
            }
            
        }

        /// <summary>
        /// 取当前有效的估清菜品
        /// </summary>
        /// <param name="cp_id"></param>
        /// <returns></returns>
        public String GetNowGuQingCaiPin(string cp_id)
        {
            try
            {
                // Query rows are projected onto a five-column table named DanDan before JSON
                // conversion. Only UID, DishID, DishNumber and UpdateUser are copied, and the
                // limit description is always empty.
                var table = new DataTable();
                table.TableName = "DanDan";
               table.Columns.Add("DishGQ_ID");
               table.Columns.Add("DishGQ_Dish_ID");
               table.Columns.Add("DishGQ_DishNum");
               table.Columns.Add("ModOperator_ID");
               table.Columns.Add("DishGQ_DishLimitDesc"); 
       
               string nowTime= DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
               // An entry is active when GQStartTime ≤ now ≤ GQEndTime, with now passed as
               // yyyy-MM-ddTHH:mm:ss text; the newest updates come first.
               string sql= "SELECT OrderGuQing.*,BaseDish.DishName,BaseDish.QuickCode1,BaseDish.DishCode FROM OrderGuQing INNER JOIN BaseDish ON OrderGuQing.DishID = BaseDish.UID WHERE GQStartTime <= '" + nowTime + "' AND GQEndTime >= '"+ nowTime + "'  ORDER BY OrderGuQing.UpdateTime DESC";
                var tb=DataManager.Instance.ExecuteQueryReturnTable(sql);
                foreach (DataRow item in tb.Rows)
                {
                    table.Rows.Add(item["UID"], item["DishID"], item["DishNumber"], item["UpdateUser"], "");
                }

                return SqlLiteHelper.DateTableToJson(table);
            }
            catch(Exception e)
            {
                Log.WriteLog("MobileInterface GetNowGuQingCaiPin() : \r\n" + e.ToString());
                return "";
            }
        }

        /// <summary>
        /// 修改点菜的数量
        /// </summary>
        /// <returns></returns>
        public bool UpdateDishNum(string orderZTDishID,string dishNum,string tzs)
        {
            try
            {
               var dish= QianTai.GetOrderZhuoTaiDish(orderZTDishID);
               // Once DishNumOK is set the quantity is fixed. A missing dish, or one already
               // confirmed, returns false.
               if(object.Equals(dish,null) || dish.DishNumOK) {
	               return false;
               }
               // Setting DishNumOK to 1 makes a second call on the same dish fail at the check
               // above. Only quantity and TZS change here; money fields are left as they were.
               string sql = "UPDATE OrderZhuoTaiDish SET DishNumOK = 1,DishNum = " + decimal.Parse(dishNum) + ",DishTZS=" + decimal.Parse(tzs) + " WHERE UID = '" + EscapeSql(orderZTDishID) + "'";
	           return DataManager.Instance.ExecuteNonQuery(sql);
            }
            catch (Exception e)
            {
                Log.WriteLog("MobileInterface UpdateDishNum() : \r\n" + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Confirms a dish quantity like UpdateDishNum, but also recomputes the line's money,
        /// records the waiter, and recalculates the whole order in one transaction.
        /// </summary>
        public bool UpdateDishNumAndPrice(string orderZTDishID, string dishNum, string tzs,string price,string waiterID)
        {
            try
            {
                var d = QianTai.GetOrderZhuoTaiDish(orderZTDishID);
                if(object.Equals(d,null) || d.DishNumOK) {
                    return false;
                }

                // user.UID and TrueName are read when building the SQL, so an unknown waiter
                // throws there and the method returns false.
                var user = QianTai.GetGroupUser(waiterID);
                d.DishNum = decimal.Parse(dishNum);
                // The method charge is recalculated for the new quantity from the dish's ZuoFaIDs.
                d.DishZuoFaMoney = QianTai.CalPriceBaseZuoFa(d, d.ZuoFaIDs);
                // The total is price × quantity + method charge + side-dish money, so 15 × 3 + 2 +
                // 5 gives 52, formatted as money. The paid amount is then set equal to the total.
                d.DishTotalMoney = Formatter.GetMoneyFormatter((d.DishPrice * d.DishNum) + d.DishZuoFaMoney+QianTai.GetPeiCaiMoney((Dictionary<string, object>)((Entity)d).ToDictionary()));
                d.DishPaidMoney = d.DishTotalMoney;
                string sql = "UPDATE OrderZhuoTaiDish SET DishNumOK = 1,DishNum = " + d.DishNum + ",DishTZS=" + decimal.Parse(tzs) + ",DishTotalMoney="+ d.DishTotalMoney + ",DishPaidMoney="+ d.DishPaidMoney + ",DishZuoFaMoney="+ d.DishZuoFaMoney +",WaiterID='"+EscapeSql(user.UID)+"',WaiterName='"+ EscapeSql(user.TrueName) + "'  WHERE UID = '" + EscapeSql(orderZTDishID) + "'";


                // The shared lock object from DataManager serializes this block with other code
                // holding the same lock. The dish update and CalculateOrder share one command and
                // transaction, so both commit or both roll back.
                lock (DataManager.GetLockedDataObject())
                {
                    var connection = DataManager.Instance.GetConnection();
                    var transaction = DataManager.Instance.BeginTrans(connection);

                    var command = connection.CreateCommand();
                    command.Transaction = transaction;
                    try
                    {
                        // ExecuteBatch runs first, so CalculateOrder sees the updated dish inside
                        // the same transaction.
                        if (DataManager.Instance.ExecuteBatch(command, sql) && QianTai.CalculateOrder(command, d.OrderID, false))
                        {
                            transaction.Commit();
                            return true;
                        }
                        else
                        {
                            transaction.Rollback();
                            return false;
                        }
                    }
                    catch (Exception e)
                    {
                        Log.WriteLog("QianTai tuiDan():\r\n" + e.ToString());
                        // The rollback here is wrapped so a failing rollback cannot escape. The
                        // finally disposes the transaction on every path.
                        try { transaction.Rollback(); } catch { }
                        return false;
                    }
                    finally
                    {
                        transaction.Dispose();
                    }
                }



            }
            catch (Exception e)
            {
                Log.WriteLog("MobileInterface UpdateDishNum() : \r\n" + e.ToString());
                return false;
            }
        }

    }

}
