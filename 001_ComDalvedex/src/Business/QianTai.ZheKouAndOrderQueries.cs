/*
 * Computes discounts on an order's dish rows and reads orders, tables, dishes, discount records
 * and payment items from the database. ApplyVirtualZheKou and GetZheKouMoney both hold the shared
 * data lock, load the same set of discountable dish rows, describe the discount in an OrderZheKou
 * and pass the rows to UpdateZheKouDishes on the same command. HandleZheKouLimit caps a computed
 * discount total and spreads the capped amount back over the dishes. CancelZheKou undoes an
 * applied discount with one batch of statements, and UpdateOrderInfo recomputes order totals. The
 * remaining methods are lookups that double single quotes in their arguments and return a row,
 * entity or dictionary, or null or an empty list when nothing matches.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Com.Dalvedex.Business
{
	public partial class QianTai
	{
		/// <summary>
		/// 应用虚拟折扣
		/// </summary>
		/// <param name="orderID"></param>
		/// <param name="zkID"></param>
		/// <param name="isHisData"></param>
		/// <returns></returns>
		public static List<Dictionary<string, object>> ApplyVirtualZheKou(string orderID, string zkID, bool isHisData = false)
		{
			// The lock is held from opening the connection until it is closed in finally, so the
			// query and the discount calculation run as one unit for any caller that locks the
			// same object.
			lock (DataManager.GetLockedDataObject())
			{
				// Declared outside try so the finally block can close whatever connection was
				// obtained.
				IDbConnection cn = null;
				try
				{
					cn = DataManager.Instance.GetConnection();
					IDbCommand cmd = cn.CreateCommand();

					// Type 0 with only ZKID set marks a virtual application; GetZheKouMoney uses 1
					// for an existing discount and 2 for a custom amount.
					OrderZheKou orderZheKou = new OrderZheKou();
					orderZheKou.ZKID = zkID;
					orderZheKou.ZheKouType = 0;

					SysGroupUser userInfo = UserManager.CurrentUser;
					// Selects the order's non-special-price rows with DishStatusID not 0, an empty
					// Memo7 (or the literal ('')) and a non-zero total, oldest first. sumNum
					// multiplies a row's DishNum by its parent row's DishNum through the ParentID
					// self-join, with 1 when there is no parent: a child with DishNum 2 under a
					// parent with DishNum 3 gives 6. The inner join on BaseDish drops rows without
					// a matching dish and supplies MinZheKou.
					string sql = $"SELECT a.*,IFNULL(c.DishNum, 1) * (a.DishNum) AS sumNum,b.MinZheKou FROM OrderZhuoTaiDish AS a LEFT OUTER JOIN OrderZhuoTaiDish AS c ON c.UID = a.ParentID INNER JOIN BaseDish AS b ON b.UID = a.DishID  WHERE a.IsTeJia = 0 AND a.DishStatusID <> 0 AND (IFNULL(a.Memo7,'') = '' OR IFNULL(a.Memo7,'') = '('''')') AND a.OrderID='{orderID?.Replace("'", "''")}' AND (a.DishTotalMoney <> 0) Order By a.AddTime";
					// With IsApplyZheKouToZuoFa set to "1", rows with Memo3 = '1' keep their own
					// DishNum as sumNum, and zero-total rows are kept when ParentID is not empty,
					// so child rows without their own price still reach the discount calculation.
					if (Settings.GetSystemConfig("IsApplyZheKouToZuoFa", "0") == "1")
					{
						sql = $"SELECT a.*,(case when a.Memo3 = '1' then a.DishNum else IFNULL(c.DishNum, 1) * (a.DishNum) end) AS sumNum,b.MinZheKou FROM OrderZhuoTaiDish AS a LEFT OUTER JOIN OrderZhuoTaiDish AS c ON c.UID = a.ParentID INNER JOIN BaseDish AS b ON b.UID = a.DishID  WHERE a.IsTeJia = 0 AND a.DishStatusID <> 0 AND (IFNULL(a.Memo7,'') = '' OR IFNULL(a.Memo7,'') = '('''')') AND a.OrderID='{orderID?.Replace("'", "''")}' AND (a.DishTotalMoney <> 0 OR a.ParentID <> '') Order By a.AddTime";
					}
					List<Dictionary<string, object>> dbList = EntityTool.ToDictionaryList(DataManager.Instance.ExecuteQuery(cmd, sql, null));

					// Runs on the same command, so the calculation stays inside this connection
					// and lock.
					return CalVirtualZheKou(cmd, dbList, orderZheKou);
				}
				catch (Exception ex)
				{
					// Any failure returns an empty list, the same result as an order with no
					// discountable dishes.
					Log.WriteLog("QianTai applyVirtualZheKou() : \r\n" + ex.ToString());
					return new List<Dictionary<string, object>>();
				}
				finally
				{
					DataManager.Instance.CloseConnection(cn);
				}
			}
		}

		/// <summary>
		/// Returns the list object it was given, so the caller sees the dictionaries as
		/// UpdateZheKouDishes left them; the discount total it reports through zkMoeny is not used
		/// here.
		/// </summary>
		public static List<Dictionary<string, object>> CalVirtualZheKou(IDbCommand cmd, List<Dictionary<string, object>> orderDishList, OrderZheKou orderZheKou)
		{
			// An empty list returns early without calling UpdateZheKouDishes.
			if (orderDishList.Count <= 0)
			{
				return new List<Dictionary<string, object>>();
			}

			decimal zkMoeny;
			// A false result means the discount could not be applied, and the caller gets an empty
			// list instead of the rows.
			if (!UpdateZheKouDishes(cmd, orderDishList, orderZheKou, false, out zkMoeny))
			{
				return new List<Dictionary<string, object>>();
			}

			return orderDishList;
		}

		/// <summary>
		/// 计算折扣金额
		/// </summary>
		/// <param name="orderID">账单编号</param>
		/// <param name="zhekouType">折扣类型 1-使用现有折扣 其他-自定义金额</param>
		/// <param name="zhekouValue">折扣值(折扣类型为1时则为折扣ID，否则为指定折扣金额)</param>
		/// <returns>成功返回折扣，失败返回-1</returns>
		public static decimal GetZheKouMoney(string orderID, int zhekouType, string zhekouValue)
		{
			lock (DataManager.GetLockedDataObject())
			{
				IDbConnection cn = null;
				try
				{
					cn = DataManager.Instance.GetConnection();
					IDbCommand cmd = cn.CreateCommand();

					var currentUser = UserManager.CurrentUser;
					// Same row selection as ApplyVirtualZheKou, including the IsApplyZheKouToZuoFa
					// variant below, so both methods discount the same dishes.
					string sql = $"SELECT a.*,IFNULL(c.DishNum, 1) * (a.DishNum) AS sumNum,b.MinZheKou FROM OrderZhuoTaiDish AS a LEFT OUTER JOIN OrderZhuoTaiDish AS c ON c.UID = a.ParentID INNER JOIN BaseDish AS b ON b.UID = a.DishID  WHERE a.IsTeJia = 0 AND a.DishStatusID <> 0 AND (IFNULL(a.Memo7,'') = '' OR IFNULL(a.Memo7,'') = '('''')') AND a.OrderID='{orderID?.Replace("'", "''")}' AND (a.DishTotalMoney <> 0) Order By a.AddTime";
					if (Settings.GetSystemConfig("IsApplyZheKouToZuoFa", "0") == "1")
					{
						sql = $"SELECT a.*,(case when a.Memo3 = '1' then a.DishNum else IFNULL(c.DishNum, 1) * (a.DishNum) end) AS sumNum,b.MinZheKou FROM OrderZhuoTaiDish AS a LEFT OUTER JOIN OrderZhuoTaiDish AS c ON c.UID = a.ParentID INNER JOIN BaseDish AS b ON b.UID = a.DishID  WHERE a.IsTeJia = 0 AND a.DishStatusID <> 0 AND (IFNULL(a.Memo7,'') = '' OR IFNULL(a.Memo7,'') = '('''')') AND a.OrderID='{orderID?.Replace("'", "''")}' AND (a.DishTotalMoney <> 0 OR a.ParentID <> '') Order By a.AddTime";
					}
					List<Dictionary<string, object>> dbList = EntityTool.ToDictionaryList(DataManager.Instance.ExecuteQuery(cmd, sql, null));

					// No discountable dishes gives 0, which is distinct from the -1 failure
					// result.
					if (dbList.Count <= 0)
					{
						return 0;
					}

					OrderZheKou orderZheKou = new OrderZheKou();
					// For type 1 the value is a discount ID; any other type treats it as a fixed
					// amount. Convert.ToDecimal returns 0 for a null string and throws on text
					// that is not a number, which the catch turns into -1.
					if (zhekouType == 1)
					{
						orderZheKou.ZKID = zhekouValue;
						orderZheKou.ZheKouType = 1;
					}
					else
					{
						orderZheKou.ZKZiDingYi = Convert.ToDecimal(zhekouValue);
						orderZheKou.ZheKouType = 2;

					}

					decimal zkMoeny;
					// The false argument matches the call in CalVirtualZheKou; zkMoeny receives
					// the total discount that is returned.
					if (!UpdateZheKouDishes(cmd, dbList, orderZheKou, false, out zkMoeny))
					{
						return -1;
					}

					return zkMoeny;
				}
				catch (Exception ex)
				{
					Log.WriteLog("QianTai GetZheKouMoney() : \r\n" + ex.ToString());
					return -1;
				}
				finally
				{
					DataManager.Instance.CloseConnection(cn);
				}
			}
		}

		/// <summary>
		/// Converts each DataRow to a dictionary and delegates. The dictionaries built here stay
		/// local, so only the returned amount reaches the caller; items that are not DataRow make
		/// the cast in the loop throw.
		/// </summary>
		protected static decimal HandleZheKouLimit(decimal sumZheKouMoney, decimal zheKouLimit, ArrayList zheKouDishes)
		{
			// A limit of 0 means no cap.
			if (zheKouLimit == 0)
			{
				return sumZheKouMoney;
			}

			List<Dictionary<string, object>> dicList = new List<Dictionary<string, object>>();
			foreach (DataRow dr in zheKouDishes)
			{
				dicList.Add((Dictionary<string, object>)EntityTool.ToDictionary(dr));
			}

			return HandleZheKouLimit(sumZheKouMoney, zheKouLimit, dicList);
		}

		/// <summary>
		/// Caps a total discount at zheKouLimit by rewriting each dish's DishZheKouMoney and
		/// DishVIPPrice in place, and returns the amount that now applies.
		/// </summary>
		protected static decimal HandleZheKouLimit(decimal sumZheKouMoney, decimal zheKouLimit, List<Dictionary<string, object>> zheKouDishes)
		{
			if (zheKouLimit == 0)
			{
				return sumZheKouMoney;
			}

			int precision = 0;
			int model = 0;
			// TryParse leaves 0 when the setting is missing or not a number.
			int.TryParse(Settings.GetSystemConfig("ZheKouPrecision", "0"), out precision);
			int.TryParse(Settings.GetSystemConfig("ZheKouMode", "0"), out model);

			// The total is passed through CommonTool.HandleNum with the configured precision and
			// mode before the comparison; dishes are rewritten only if that result is above the
			// limit.
			if (CommonTool.HandleNum(sumZheKouMoney, precision, model) <= zheKouLimit)
			{
				return sumZheKouMoney;
			}

			List<Dictionary<string, object>> backup = null;
			try
			{
				// A copy of every dictionary's entries is taken first, so a failure partway
				// through can put all dishes back as they were.
				backup = zheKouDishes.Select(d => new Dictionary<string, object>(d)).ToList();
				decimal dishTotalZKMoney = 0;
				// Each dish except the last gets its share of the limit in proportion to its own
				// discount, and the last gets whatever is left, so the shares add up to the limit
				// exactly. With limit 10, total 15 and dishes 5, 4 and 6, a two-decimal formatter
				// gives 3.33 and 2.67, the running total is 6.00, and the last dish gets 4.00.
				for (int i = 0; i < zheKouDishes.Count; i++)
				{
					Dictionary<string, object> zhekouDish = zheKouDishes[i];
					decimal dishZheKouMoney = decimal.Parse(zhekouDish["DishZheKouMoney"].ToString());
					if (i < zheKouDishes.Count - 1)
					{
						zhekouDish["DishZheKouMoney"] = Formatter.GetMoneyFormatter(dishZheKouMoney * zheKouLimit / sumZheKouMoney);
						dishTotalZKMoney = Formatter.GetMoneyFormatter(dishTotalZKMoney + decimal.Parse(zhekouDish["DishZheKouMoney"].ToString()));
					}
					else
					{
						zhekouDish["DishZheKouMoney"] = Formatter.GetMoneyFormatter(zheKouLimit - dishTotalZKMoney);
					}
					// Recomputes the per-unit price as (total - discount - DishZuoFaMoney) /
					// DishNum: total 30, discount 3.33, no ZuoFa money and DishNum 2 give 13.335
					// before formatting. A DishNum of 0 throws and is handled by the catch.
					zhekouDish["DishVIPPrice"] = Formatter.GetMoneyFormatter((decimal.Parse(zhekouDish["DishTotalMoney"].ToString()) - decimal.Parse(zhekouDish["DishZheKouMoney"].ToString()) - decimal.Parse(zhekouDish["DishZuoFaMoney"].ToString())) / decimal.Parse(zhekouDish["DishNum"].ToString()));
				}
				return zheKouLimit;
			}
			catch (Exception ex)
			{
				Log.WriteLog("QianTai HandleZheKouLimit():" + ex.ToString());
				// Clears every dictionary and refills it from its copy, including dishes already
				// rewritten, then returns the uncapped total.
				if (backup != null)
				{
					for (int i = 0; i < backup.Count; i++)
					{
						zheKouDishes[i].Clear();
						foreach (KeyValuePair<string, object> kv in backup[i])
						{
							zheKouDishes[i][kv.Key] = kv.Value;
						}
					}
				}
				return sumZheKouMoney;
			}

		}

		/// <summary>
		/// 取消折扣
		/// </summary>
		/// <param name="orderID"></param>
		/// <param name="errorMessage"></param>
		/// <returns></returns>
		public static bool CancelZheKou(string orderID, out string errorMessage)
		{
			bool result = false;
			errorMessage = "";
			// A missing orderID, a missing order and an order without active discount records each
			// return false with a message and change nothing.
			if (string.IsNullOrWhiteSpace(orderID))
			{
				errorMessage = "无效参数orderID";
				return result;
			}

			Dictionary<string, object> order = GetOrderInfo(orderID);
			if (object.Equals(null, order))
			{
				errorMessage = "未找到账单";
				return result;
			}

			// Only discount records whose BAK2 is not '0' count as applied.
			List<Dictionary<string, object>> zheKouList = GetOrderZheKouList(order["UID"].ToString());
			if (zheKouList.Count <= 0)
			{
				errorMessage = "未应用折扣";
				return false;
			}
			string updateTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
			List<string> sqlStr = new List<string>();
			// Resets every non-special-price dish of the order to its list price, with no discount
			// and the full total as the paid amount.
			sqlStr.Add($"UPDATE OrderZhuoTaiDish SET DishVIPPrice=DishPrice,DishZheKouMoney = 0,DishPaidMoney=DishTotalMoney,UpdateUser='{UserManager.CurrentUserID}',UpdateTime='{updateTime}' WHERE OrderID='{order["UID"].ToString()}' AND IsTeJia = 0");
			// The order's discount is re-summed from active top-level dishes; after the reset
			// above it comes from special-price rows only.
			sqlStr.Add($"UPDATE OrderInfo SET OrderZheKouMoney = (SELECT IFNULL(SUM(DishZheKouMoney),0) FROM OrderZhuoTaiDish WHERE OrderZhuoTaiDish.OrderID=OrderInfo.UID AND OrderZhuoTaiDish.DishStatusID <> 0  AND IFNULL(OrderZhuoTaiDish.ParentID,'') = '') WHERE UID='{order["UID"].ToString()}'");
			// Must run after the previous statement because it reads the freshly written
			// OrderZheKouMoney: payable = original - YouMian - ZheKou - MoLing - Member.
			sqlStr.Add($"UPDATE OrderInfo SET OrderShiJiMoney = OrderYuanShiMoney - OrderYouMianMoney - OrderZheKouMoney - OrderMoLingMoney - OrderMemberMoney,UpdateUser='{UserManager.CurrentUserID}',UpdateTime='{updateTime}' WHERE UID='{order["UID"].ToString()}'");

			// With no FanJieSuanNum count, all of the order's discount records are deleted.
			// Otherwise records with BAK2 "1" are set to '0', which keeps them but hides them from
			// GetOrderZheKouList, and the rest are deleted.
			if (Convert.ToInt32(order["FanJieSuanNum"]) <= 0)
			{
				sqlStr.Add($"DELETE FROM OrderZheKou WHERE OrderID = '{order["UID"].ToString()}'");
			}
			else
			{
				foreach (Dictionary<string, object> zheKou in zheKouList)
				{
					if (object.Equals(zheKou["BAK2"].ToString(), "1"))
					{
						sqlStr.Add($"UPDATE OrderZheKou SET BAK2 = '0',UpdateUser='{UserManager.CurrentUserID}',UpdateTime='{updateTime}' WHERE UID = '{zheKou["UID"]?.ToString()}'");
					}
					else
					{
						sqlStr.Add($"DELETE FROM OrderZheKou WHERE UID = '{zheKou["UID"]?.ToString()}'");

					}
				}
			}
			// All statements go to ExecuteBatch as one list, and its result decides success.
			if (DataManager.Instance.ExecuteBatch(sqlStr))
			{
				result = true;
			}
			else
			{
				errorMessage = "数据库错误";
			}

			return result;
		}

		/// <summary>
		/// 更新账单的菜式总额
		/// </summary>
		/// <returns></returns>
		public static bool UpdateOrderInfo(string orderid)
		{
			var sqlList = new ArrayList();
			// Original money and discount are summed over all rows with DishStatusID not 0,
			// including child rows, unlike the top-level-only sum in CancelZheKou.
			string sqlOrder = "UPDATE OrderInfo SET OrderYuanShiMoney=(SELECT IFNULL(SUM(DishTotalMoney),0) FROM OrderZhuoTaiDish WHERE OrderZhuoTaiDish.OrderID=OrderInfo.UID AND DishStatusID <> 0),"
							  + "OrderZheKouMoney=(SELECT IFNULL(SUM(DishZheKouMoney),0) FROM OrderZhuoTaiDish WHERE OrderZhuoTaiDish.OrderID=OrderInfo.UID AND DishStatusID <> 0) WHERE UID='" + orderid?.Replace("'", "''") + "'";
			// Listed second so the payable amount is computed from the totals the first statement
			// has just written.
			string sqlSJMoney = "UPDATE OrderInfo SET OrderShiJiMoney=OrderYuanShiMoney-OrderZheKouMoney-OrderYouMianMoney-OrderMoLingMoney-OrderMemberMoney WHERE UID='" + orderid?.Replace("'", "''") + "'";

			sqlList.Add(sqlOrder);
			sqlList.Add(sqlSJMoney);
			// The ArrayList is converted to string[] for ExecuteBatch.
			return DataManager.Instance.ExecuteBatch(sqlList.ToArray(typeof(string)) as string[]);
		}

		/// <summary>
		/// Same two updates, run through ExecuteBatch with the caller's command.
		/// </summary>
		public static bool UpdateOrderInfo(IDbCommand cmd, string orderid)
		{
			var sqlList = new ArrayList();
			string sqlOrder = "UPDATE OrderInfo SET OrderYuanShiMoney=(SELECT IFNULL(SUM(DishTotalMoney),0) FROM OrderZhuoTaiDish WHERE OrderZhuoTaiDish.OrderID=OrderInfo.UID AND DishStatusID <> 0),"
							  + "OrderZheKouMoney=(SELECT IFNULL(SUM(DishZheKouMoney),0) FROM OrderZhuoTaiDish WHERE OrderZhuoTaiDish.OrderID=OrderInfo.UID AND DishStatusID <> 0) WHERE UID='" + orderid?.Replace("'", "''") + "'";

			string sqlSJMoney = "UPDATE OrderInfo SET OrderShiJiMoney=OrderYuanShiMoney-OrderZheKouMoney-OrderYouMianMoney-OrderMoLingMoney-OrderMemberMoney WHERE UID='" + orderid?.Replace("'", "''") + "'";

			sqlList.Add(sqlOrder);
			sqlList.Add(sqlSJMoney);
			return DataManager.Instance.ExecuteBatch(cmd, sqlList.ToArray(typeof(string)) as string[]);
		}

		/// <summary>
		/// 获取特殊的财务科目
		/// </summary>
		/// <param name="cwkmName">财务科目名称</param>
		/// <param name="typeName">财务科目分类名称</param>
		/// <returns></returns>
		public static DataRow GetSpecialCWKM(IDbCommand cmd, string cwkmName, string typeName)
		{
			DataRow specialCWKM = null;
			// Matches enabled items by name whose type name equals typeName; IFNULL lets an empty
			// typeName match items without a type. A null name or typeName is inserted as empty
			// text, so null behaves like "".
			string sql = $"SELECT BaseCaiWuKeMu.* FROM BaseCaiWuKeMu with(nolock) LEFT JOIN BaseCaiWuKeMuType with(nolock) ON BaseCaiWuKeMu.CWKMTypeID = BaseCaiWuKeMuType.UID WHERE BaseCaiWuKeMu.IsEnable = 1 AND BaseCaiWuKeMu.CWKMName = '{cwkmName?.Replace("'", "''")}' AND (IFNULL(BaseCaiWuKeMuType.Name,'') = '{typeName?.Replace("'", "''")}')";
			DataTable dt = DataManager.Instance.ExecuteQuery(cmd, sql, null);
			if (!object.Equals(null, dt) && dt.Rows.Count > 0)
			{
				// Without ORDER BY, the first row is whichever the database returns first.
				specialCWKM = dt.Rows[0];
			}

			return specialCWKM;
		}

		/// <summary>
		/// 获取特殊的财务科目
		/// </summary>
		/// <param name="specialName">财务科目名称或财务科目分类名称</param>
		/// <returns></returns>
		public static DataRow GetSpecialQianTaiPayManner(string specialName)
		{
			// Opens its own connection under the shared lock and closes it after the command-based
			// overload returns.
			lock (DataManager.GetLockedDataObject())
			{
				IDbConnection cn = DataManager.Instance.GetConnection();
				IDbCommand cmd = cn.CreateCommand();
				try
				{
					return GetSpecialQianTaiPayManner(cmd, specialName);
				}
				finally
				{
					DataManager.Instance.CloseConnection(cn);
				}
			}
		}

		/// <summary>
		/// 获取特殊的财务科目
		/// </summary>
		/// <param name="specialName">财务科目名称或财务科目分类名称</param>
		/// <returns></returns>
		public static DataRow GetSpecialQianTaiPayManner(IDbCommand cmd, string specialName)
		{
			// Matches either untyped enabled items named specialName or any enabled item whose
			// type is named specialName.
			string sql = $"SELECT BaseCaiWuKeMu.* FROM BaseCaiWuKeMu with(nolock) LEFT JOIN BaseCaiWuKeMuType with(nolock) ON BaseCaiWuKeMu.CWKMTypeID = BaseCaiWuKeMuType.UID WHERE BaseCaiWuKeMu.IsEnable = 1 AND ((BaseCaiWuKeMu.CWKMName = '{specialName?.Replace("'", "''")}' AND BaseCaiWuKeMuType.UID IS NULL) OR BaseCaiWuKeMuType.Name = '{specialName?.Replace("'", "''")}') ";

			DataTable dt = DataManager.Instance.ExecuteQuery(cmd, sql, null);
			if (object.Equals(null, dt))
			{
				return null;
			}

			// An item flagged IfQianTai is preferred; otherwise the first match is returned, and
			// null when there is none.
			foreach (DataRow dr in dt.Rows)
			{
				if (CommonTool.ConvertToBool(dr["IfQianTai"]))
				{
					return dr;
				}
			}

			if (dt.Rows.Count > 0)
			{
				return dt.Rows[0];
			}

			return null;
		}

		/// <summary>
		/// 获取特殊的财务科目
		/// </summary>
		/// <param name="specialName">财务科目名称或财务科目分类名称</param>
		/// <returns></returns>
		public static BaseCaiWuKeMu GetQianTaiPayManner(string specialName)
		{
			// Same selection and preference as GetSpecialQianTaiPayManner, but mapped to
			// BaseCaiWuKeMu entities.
			List<BaseCaiWuKeMu> list = EntityTool.GetEntityListExtra<BaseCaiWuKeMu>($"SELECT BaseCaiWuKeMu.* FROM BaseCaiWuKeMu with(nolock) LEFT JOIN BaseCaiWuKeMuType with(nolock) ON BaseCaiWuKeMu.CWKMTypeID = BaseCaiWuKeMuType.UID WHERE BaseCaiWuKeMu.IsEnable = 1 AND ((BaseCaiWuKeMu.CWKMName = '{specialName?.Replace("'", "''")}' AND BaseCaiWuKeMuType.UID IS NULL) OR BaseCaiWuKeMuType.Name = '{specialName?.Replace("'", "''")}') ");

			if (object.Equals(null, list))
			{
				return null;
			}

			foreach (BaseCaiWuKeMu model in list)
			{
				if (model.IfQianTai)
				{
					return model;
				}
			}

			if (list.Count > 0)
			{
				return list[0];
			}

			return null;
		}

		/// <summary>
		/// 获取账单实体
		/// </summary>
		/// <returns></returns>
		public static OrderInfo GetOrderInfoEntity(string orderID)
		{
			// The argument is a filter condition on OrderInfo.
			return EntityTool.GetEntity<OrderInfo>($"UID ='{orderID?.Replace("'", "''")}'", "");
		}

		/// <summary>
		/// 获取账单实体
		/// </summary>
		/// <returns></returns>
		public static OrderInfo GetHisOrderInfoEntity(string orderID)
		{
			// The HisOrderInfo entity is returned through the OrderInfo return type.
			return EntityTool.GetEntity<HisOrderInfo>($"UID ='{orderID?.Replace("'", "''")}'", "");
		}

		/// <summary>
		/// 获取账单
		/// </summary>
		/// <returns></returns>
		public static Dictionary<string, object> GetOrderInfo(string orderID)
		{
			// Returns null when the order does not exist; CancelZheKou relies on this.
			string sql = $"SELECT * FROM OrderInfo WHERE UID ='{orderID?.Replace("'", "''")}'";
			DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
			if (!object.Equals(null, dt) && dt.Rows.Count > 0)
			{
				return EntityTool.ToDictionary(dt.Rows[0]);
			}
			return null;
		}

		/// <summary>
		/// 认账单编号在OrderInfo表获取账单
		/// </summary>
		/// <returns></returns>
		public static Dictionary<string, object> GetOrderInfoBaseCode(string orderCode)
		{
			// If several orders share a code, the first row returned is used.
			string sql = $"SELECT * FROM OrderInfo WHERE OrderCode ='{orderCode?.Replace("'", "''")}'";
			DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
			if (!object.Equals(null, dt) && dt.Rows.Count > 0)
			{
				return EntityTool.ToDictionary(dt.Rows[0]);
			}
			return null;
		}

		/// <summary>
		/// 从历史账单表中获取账单
		/// </summary>
		/// <returns></returns>
		public static Dictionary<string, object> GetHisOrderInfo(string orderID)
		{
			// Reads the history table, not OrderInfo.
			string sql = $"SELECT * FROM HisOrderInfo with(nolock) WHERE UID ='{orderID?.Replace("'", "''")}'";
			DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
			if (!object.Equals(null, dt) && dt.Rows.Count > 0)
			{
				return EntityTool.ToDictionary(dt.Rows[0]);
			}
			return null;
		}

		/// <summary>
		/// 获取账单
		/// </summary>
		/// <returns></returns>
		public static Dictionary<string, object> GetOrderInfo(IDbCommand cmd, string orderID)
		{
			// Same lookup as GetOrderInfo(string), run on the caller's command.
			string sql = $"SELECT * FROM OrderInfo WHERE UID ='{orderID?.Replace("'", "''")}'";
			DataTable dt = DataManager.Instance.ExecuteQuery(cmd, sql, null);
			if (!object.Equals(null, dt) && dt.Rows.Count > 0)
			{
				return EntityTool.ToDictionary(dt.Rows[0]);
			}
			return null;
		}

		public static Dictionary<string, object> GetHisOrderZhuoTai(string orderZhuoTaiID)
		{
			string sql = $"SELECT * FROM HisOrderZhuoTai with(nolock) WHERE UID ='{orderZhuoTaiID?.Replace("'", "''")}'";
			DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
			if (!object.Equals(null, dt) && dt.Rows.Count > 0)
			{
				return EntityTool.ToDictionary(dt.Rows[0]);
			}
			return null;
		}

		public static Dictionary<string, object> GetOrderZhuoTai(string orderZhuoTaiID)
		{
			string sql = $"SELECT * FROM OrderZhuoTai WHERE UID ='{orderZhuoTaiID?.Replace("'", "''")}'";
			DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
			if (!object.Equals(null, dt) && dt.Rows.Count > 0)
			{
				return EntityTool.ToDictionary(dt.Rows[0]);
			}
			return null;
		}

		public static List<OrderZhuoTai> GetOrderZhuoTaiList(string orderID)
		{
			// Returns OrderZhuoTai entities for every table row of the order.
			return EntityTool.GetEntityList<OrderZhuoTai>($"OrderID ='{orderID?.Replace("'", "''")}'");
		}

		public static List<Dictionary<string, object>> GetOrderZhuoTaiList(IDbCommand cmd, string orderID)
		{
			string sql = $"SELECT * FROM OrderZhuoTai WHERE OrderID ='{orderID?.Replace("'", "''")}'";
			DataTable dt = DataManager.Instance.ExecuteQuery(cmd, sql, null);
			if (!object.Equals(null, dt) && dt.Rows.Count > 0)
			{
				return EntityTool.ToDictionaryList(dt);
			}
			return new List<Dictionary<string, object>>();
		}

		public static string GetZhuoTaiNames(string orderID)
		{
			// Builds a comma-separated list of the order's table names in the order the rows come
			// back: "A1,A2", or "" when there are none.
			string sql = $"SELECT UID,ZhuoTaiName FROM OrderZhuoTai with(nolock) WHERE OrderID='{orderID?.Replace("'", "''")}'";
			DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
			string zhuoTaiNames = "";

			foreach (DataRow dr in dt.Rows)
			{
				if (zhuoTaiNames != "")
				{
					zhuoTaiNames += ",";
				}
				zhuoTaiNames += dr["ZhuoTaiName"].ToString();
			}

			return zhuoTaiNames;
		}

		public static OrderZheKou GetOrderZheKou(string orderID)
		{
			// Rows with BAK2 '0' are cancelled records kept by CancelZheKou; NULL BAK2 also fails
			// the SQL comparison and is excluded.
			return EntityTool.GetEntity<OrderZheKou>($"OrderID ='{orderID?.Replace("'", "''")}' AND BAK2 <> '0'", "");
		}

		public static List<Dictionary<string, object>> GetOrderZheKouList(string orderID)
		{
			// Same active-record filter as GetOrderZheKou, returning every match as a dictionary.
			string sql = $"SELECT * FROM OrderZheKou WHERE OrderID ='{orderID?.Replace("'", "''")}' AND BAK2 <> '0'";
			return EntityTool.ToDictionaryList(DataManager.Instance.ExecuteQueryReturnTable(sql, null));
		}

		/// <summary>
		/// 获取单张订单指定菜品的集合
		/// </summary>
		/// <returns></returns>
		public static List<Dictionary<string, object>> GetOrderDishSpecifyDish(string orderZhuoTaiID, string dishID, int dishStatusID)
		{
			// The status is an int and is inserted without quotes; matches come back oldest first.
			string sql = $"SELECT * FROM OrderZhuoTaiDish WHERE OrderZhuoTaiID = '{orderZhuoTaiID?.Replace("'", "''")}' AND DishID ='{dishID?.Replace("'", "''")}' AND DishStatusID = {dishStatusID} ORDER BY AddTime";
			DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
			if (!object.Equals(null, dt) && dt.Rows.Count > 0)
			{
				return EntityTool.ToDictionaryList(dt);
			}
			return new List<Dictionary<string, object>>();
		}

		/// <summary>
		/// 获取订菜主表实体
		/// </summary>
		/// <param name="orderZhuoTaiDishID"></param>
		/// <returns></returns>
		public static OrderZhuoTaiDish GetOrderZhuoTaiDish(string orderZhuoTaiDishID)
		{
			// A blank ID returns null without a query, so the Replace call below never sees null.
			if (string.IsNullOrWhiteSpace(orderZhuoTaiDishID))
			{
				return null;
			}
			return EntityTool.GetEntity<OrderZhuoTaiDish>($"UID ='{orderZhuoTaiDishID.Replace("'", "''")}'", "");
		}

		/// <summary>
		/// 获取订菜主表实体
		/// </summary>
		/// <param name="orderZhuoTaiDishID"></param>
		/// <returns></returns>
		public static HisOrderZhuoTaiDish GetHisOrderZhuoTaiDish(string orderZhuoTaiDishID)
		{
			// Same blank-ID check, against the history dish table.
			if (string.IsNullOrWhiteSpace(orderZhuoTaiDishID))
			{
				return null;
			}
			return EntityTool.GetEntity<HisOrderZhuoTaiDish>($"UID ='{orderZhuoTaiDishID.Replace("'", "''")}'", "");
		}

		/// <summary>
		/// 获取桌台上订单中的所有菜品
		/// </summary>
		/// <param name="orderZhuoTaiID"></param>
		/// <returns></returns>
		public static List<Dictionary<string, object>> GetOrderZhuoTaiDishList(string orderZhuoTaiID)
		{
			string sql = $"SELECT * FROM OrderZhuoTaiDish with(nolock) WHERE OrderZhuoTaiID ='{orderZhuoTaiID?.Replace("'", "''")}'";
			DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
			if (!object.Equals(null, dt) && dt.Rows.Count > 0)
			{
				return EntityTool.ToDictionaryList(dt);
			}
			return new List<Dictionary<string, object>>();
		}

		/// <summary>
		/// 获取账单下的所有菜品
		/// </summary>
		/// <param name="orderID"></param>
		/// <returns></returns>
		public static List<Dictionary<string, object>> GetOrderZhuoTaiDishListBaseOrderID(string orderID)
		{
			string sql = $"SELECT * FROM OrderZhuoTaiDish with(nolock) WHERE OrderID ='{orderID?.Replace("'", "''")}'";
			DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
			if (!object.Equals(null, dt) && dt.Rows.Count > 0)
			{
				return EntityTool.ToDictionaryList(dt);
			}
			return new List<Dictionary<string, object>>();
		}

		/// <summary>
		/// 获取桌台上订单中的所有菜品
		/// </summary>
		/// <param name="orderZhuoTaiID"></param>
		/// <param name="hasSongDan">是否包含正单菜品</param>
		/// <returns></returns>
		public static List<Dictionary<string, object>> GetOrderZhuoTaiDishList(string orderZhuoTaiID, bool hasSongDan)
		{
			// true returns only status-1 rows; false returns every other status, including 0.
			string sql = $"SELECT * FROM OrderZhuoTaiDish with(nolock) WHERE OrderZhuoTaiID ='{orderZhuoTaiID?.Replace("'", "''")}' {(hasSongDan ? " AND DishStatusID = 1" : " AND DishStatusID <> 1")}";
			DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
			if (!object.Equals(null, dt) && dt.Rows.Count > 0)
			{
				return EntityTool.ToDictionaryList(dt);
			}
			return new List<Dictionary<string, object>>();
		}

		/// <summary>
		/// 获取桌台上订单中的所有菜品
		/// </summary>
		/// <param name="orderZhuoTaiID"></param>
		/// <param name="hasSongDan">是否包含正单菜品</param>
		/// <returns></returns>
		public static List<Dictionary<string, object>> GetOrderZhuoTaiDishList(IDbCommand cmd, string orderZhuoTaiID, bool hasSongDan)
		{
			// Same status split as the overload above, run on the caller's command.
			string sql = $"SELECT * FROM OrderZhuoTaiDish with(nolock) WHERE OrderZhuoTaiID ='{orderZhuoTaiID?.Replace("'", "''")}' {(hasSongDan ? " AND DishStatusID = 1" : " AND DishStatusID <> 1")}";
			DataTable dt = DataManager.Instance.ExecuteQuery(cmd, sql, null);
			if (!object.Equals(null, dt) && dt.Rows.Count > 0)
			{
				return EntityTool.ToDictionaryList(dt);
			}
			return new List<Dictionary<string, object>>();
		}

		/// <summary>
		/// 获取账单下的所有菜品
		/// </summary>
		/// <param name="orderID"></param>
		/// <param name="userID"></param>
		/// <param name="hasSongDan">是否包含正单菜品</param>
		/// <returns></returns>
		public static List<Dictionary<string, object>> GetOrderZhuoTaiDishListBaseOrderID(IDbCommand cmd, string orderID, string userID, bool hasSongDan)
		{
			string sql = $"SELECT * FROM OrderZhuoTaiDish with(nolock) WHERE OrderID ='{orderID?.Replace("'", "''")}' {(hasSongDan ? " AND DishStatusID = 1" : " AND DishStatusID <> 1")}";
			// When IsDianCaiBaseLoginUserForDinner is "1" and a userID is given, only rows added
			// by that user are returned.
			if (object.Equals(Settings.GetSystemConfig("IsDianCaiBaseLoginUserForDinner", "0"), "1") && !string.IsNullOrWhiteSpace(userID))
			{
				sql = sql + $" AND AddUser = '{userID.Replace("'", "''")}'";
			}
			DataTable dt = DataManager.Instance.ExecuteQuery(cmd, sql, null);
			if (!object.Equals(null, dt) && dt.Rows.Count > 0)
			{
				return EntityTool.ToDictionaryList(dt);
			}
			return new List<Dictionary<string, object>>();
		}

		/// <summary>
		/// 获取退菜菜品
		/// </summary>
		/// <returns></returns>
		public static List<Dictionary<string, object>> GetOrderTuiCaiDishList(string orderZhuoTaiID)
		{
			// Reads the separate OrderTuiCaiDish table for the given table row, or an empty list.
			string sql = $"SELECT * FROM OrderTuiCaiDish with(nolock) WHERE OrderZhuoTaiID ='{orderZhuoTaiID?.Replace("'", "''")}'";
			DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
			if (!object.Equals(null, dt) && dt.Rows.Count > 0)
			{
				return EntityTool.ToDictionaryList(dt);
			}
			return new List<Dictionary<string, object>>();
		}

		/// <summary>
		/// 获取赠送菜品
		/// </summary>
		/// <returns></returns>
		public static List<Dictionary<string, object>> GetOrderZengSongDishList(string orderZhuoTaiID)
		{
			// Reads the separate OrderZengSongDish table for the given table row, or an empty
			// list.
			string sql = $"SELECT * FROM OrderZengSongDish with(nolock) WHERE OrderZhuoTaiID ='{orderZhuoTaiID?.Replace("'", "''")}'";
			DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(sql, null);
			if (!object.Equals(null, dt) && dt.Rows.Count > 0)
			{
				return EntityTool.ToDictionaryList(dt);
			}
			return new List<Dictionary<string, object>>();
		}


	}
}
