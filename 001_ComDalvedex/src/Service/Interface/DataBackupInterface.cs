/*
 * Backs up order data from the database to a file and deletes it, either for a given list of order
 * ids or, when the list is empty, for every order table. Each public path first turns the ids into
 * a quoted SQL IN list with DealWithSQLCondition. An empty list gives an empty string, which
 * generateBackupSQL and generateDeleteSQL read as "all rows of all tables". Backup runs one select
 * per table, gathers the results by table name, serialises them to JSON and writes the encoded
 * text under a bak folder in the current directory. BackupAndDeleteBusinessData runs the deletion
 * only after the backup reports success.
 */
namespace Com.Dalvedex.Service.Interface
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using Newtonsoft.Json;
	using Com.Dalvedex.Common;

	public class DataBackupInterface
	{
		/// <summary>
		/// Shared instance. The class holds no fields, so every call works only through DataManager
		/// and the file system.
		/// </summary>
		public static DataBackupInterface Instance = new DataBackupInterface();

		/// <summary>
		/// Returns true only when the file was written. Exceptions from the queries in the loop are
		/// not caught here; only the file write below is guarded.
		/// </summary>
		public bool BackupBusinessData(List<String> orderIds,string fileName) {
			//处理下orderIds拼接sql条件
			string condition = DealWithSQLCondition(orderIds);
			//获得拼接好的回收sql语句字典
			Dictionary<string, string> sqlDict = this.generateBackupSQL(condition);
			//遍历字典获得回收的数据表和对应的json化数据
			Dictionary <string,object> dict = new Dictionary<string, object>();
			foreach (string key in sqlDict.Keys)
			{
				string tableName = key;
				string backupsql = sqlDict[key];
				// The table name is the dictionary key, so each table appears at most once in the
				// saved file. Each query result is converted by JavaScriptInterop before it is
				// stored.
				dict.Add( tableName,JavaScriptInterop.Instance.DateTableToJson(DataManager.Instance.ExecuteQueryReturnTable(backupsql, null)));
			}
			//开始往文件保存数据
			//首先判断bak目录是否存在，不存在就创建
			string bakPath = "";
			// The folder is relative to the process's current directory, not to the executable, so
			// a different working directory puts backups somewhere else.
			bakPath = Directory.GetCurrentDirectory() + "\\bak\\";
			if (!Directory.Exists(bakPath))
				Directory.CreateDirectory(bakPath);
			// If the folder still does not exist after the create attempt, nothing is written and
			// false is returned.
			if (!Directory.Exists(bakPath))
				return false;
			//文件存在才往文件里写入数据
			string fileNamePath = bakPath + "\\" + (fileName.Equals("") ? DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + "backup" : fileName) + ".cmmdata";
			// An empty fileName yields a name built from the current time in "yyyy-MM-dd HH-mm-ss"
			// form followed by "backup". Hyphens stand in for colons because Windows file names
			// cannot contain colons.
			try
			{
				// The whole dictionary becomes one JSON text, which is passed through
				// EncryptorManager.EncodeBase64. WriteAllText replaces any existing file of the
				// same name.
				File.WriteAllText(fileNamePath, EncryptorManager.EncodeBase64(JsonTool.Serialize(dict)));
				return true;
			}
			catch (Exception e)
			{
				// Write failures are logged and turned into a false return rather than rethrown.
				Log.WriteLog("DataBackupInterface backupBusinessData():\r\n" + e.ToString());
			}
			return false;
		}
		/// <summary>
		/// An empty list deletes every row of all twenty-four current and history order tables. All
		/// statements go to ExecuteBatch together, and its result is returned as is.
		/// </summary>
		public bool DeleteBusinessData(List<String> orderIds)
		{
			//处理下orderIds拼接sql条件
			string condition = DealWithSQLCondition(orderIds);
			//生成删除结果集的sql语句放到集合里并执行
			return DataManager.Instance.ExecuteBatch(generateDeleteSQL(condition));
		}
		public bool BackupAndDeleteBusinessData(List<String> orderIds, string fileName)
		{
			// The && short-circuits, so rows are deleted only when the backup file was written. If
			// the delete then fails, the backup file is still kept.
			return BackupBusinessData(orderIds, fileName) && DeleteBusinessData(orderIds);
		}

		/// <summary>
		/// Builds the body of a SQL IN list from the ids, quoting each one and doubling any single
		/// quotes. For example, ["A1", "B'2", null] gives 'A1','B''2',''.
		/// </summary>
		private string DealWithSQLCondition(List<string> orderIds) {
			string condition = "";
			// An empty list returns "", which both SQL builders treat as "no filter".
			if (orderIds.Count > 0)
			{
				for (int i = 0; i < orderIds.Count; i++)
				{
					// The ?? turns a null id into an empty quoted value instead of throwing on
					// Replace.
					condition += ("'" + (orderIds[i] ?? "").Replace("'", "''") + "',");
				}
				// Drops the trailing comma left by the loop.
				condition = condition.Substring(0, condition.Length - 1);
			}
			return condition;
		}
		
		/// <summary>
		/// Maps each table name to the select statement used to back it up.
		/// </summary>
		private Dictionary<String,String> generateBackupSQL(string condition) {
			Dictionary<string, string> sqlDict = new Dictionary<string, string>();
			// Without ids, all twelve history tables and all twelve current tables are read in
			// full.
			if (condition.Equals(""))
			{
				sqlDict.Add("HisOrderBanCi", "select * from HisOrderBanCi");
				sqlDict.Add("HisOrderInfo", "select * from HisOrderInfo");
				sqlDict.Add("HisOrderJieSuan", "select * from HisOrderJieSuan");
				sqlDict.Add("HisOrderPackageDishDetail", "select * from HisOrderPackageDishDetail");
				sqlDict.Add("HisOrderTuiCaiDish", "select * from HisOrderTuiCaiDish");
				sqlDict.Add("HisOrderZengSongDish", "select * from HisOrderZengSongDish");
				sqlDict.Add("HisOrderZheKou", "select * from HisOrderZheKou");
				sqlDict.Add("HisOrderZhuoTai", "select * from HisOrderZhuoTai");
				sqlDict.Add("HisOrderZhuoTaiDish", "select * from HisOrderZhuoTaiDish");
				sqlDict.Add("HisOrderWaiMaiAddress", "select * from HisOrderWaiMaiAddress");
				sqlDict.Add("HisOrderShouQuanRecords", "select * from HisOrderShouQuanRecords");
				sqlDict.Add("HisOrderFanJieSuan", "select * from HisOrderFanJieSuan");
				sqlDict.Add("OrderBanCi", "select * from OrderBanCi");
				sqlDict.Add("OrderInfo", "select * from OrderInfo");
				sqlDict.Add("OrderJieSuan", "select * from OrderJieSuan");
				sqlDict.Add("OrderPackageDishDetail", "select * from OrderPackageDishDetail");
				sqlDict.Add("OrderTuiCaiDish", "select * from OrderTuiCaiDish");
				sqlDict.Add("OrderZengSongDish", "select * from OrderZengSongDish");
				sqlDict.Add("OrderZheKou", "select * from OrderZheKou");
				sqlDict.Add("OrderZhuoTai", "select * from OrderZhuoTai");
				sqlDict.Add("OrderZhuoTaiDish", "select * from OrderZhuoTaiDish");
				sqlDict.Add("OrderWaiMaiAddress", "select * from OrderWaiMaiAddress");
				sqlDict.Add("OrderShouQuanRecords", "select * from OrderShouQuanRecords");
				sqlDict.Add("OrderFanJieSuan", "select * from OrderFanJieSuan");
			}
			else
			{
				// With ids, eleven history tables are read. HisOrderInfo is matched on UID, the
				// address table on OrderId, and the rest on OrderID.
				sqlDict.Add("HisOrderInfo", "select * from HisOrderInfo where UID in (" + condition + ")");
				sqlDict.Add("HisOrderJieSuan", "select * from HisOrderJieSuan where OrderID in (" + condition + ")");
				sqlDict.Add("HisOrderPackageDishDetail", "select * from HisOrderPackageDishDetail where OrderID in (" + condition + ")");
				sqlDict.Add("HisOrderTuiCaiDish", "select * from HisOrderTuiCaiDish where OrderID in (" + condition + ")");
				sqlDict.Add("HisOrderZengSongDish", "select * from HisOrderZengSongDish where OrderID in (" + condition + ")");
				sqlDict.Add("HisOrderZheKou", "select * from HisOrderZheKou where OrderID in (" + condition + ")");
				sqlDict.Add("HisOrderZhuoTai", "select * from HisOrderZhuoTai where OrderID in (" + condition + ")");
				sqlDict.Add("HisOrderZhuoTaiDish", "select * from HisOrderZhuoTaiDish where OrderID in (" + condition + ")");
				sqlDict.Add("HisOrderWaiMaiAddress", "select * from HisOrderWaiMaiAddress where OrderId in (" + condition + ")");
				sqlDict.Add("HisOrderShouQuanRecords", "select * from HisOrderShouQuanRecords where OrderID in (" + condition + ")");
				sqlDict.Add("HisOrderFanJieSuan", "select * from HisOrderFanJieSuan where OrderID in (" + condition + ")");
			}
			return sqlDict;
		}
		/// <summary>
		/// condition为空串时 删除所有历史订单数据  反之则根据指定的orderids删除指定订单批次的订单数据
		/// </summary>
		/// <param name="condition"></param>
		/// <returns></returns>
		private List<String> generateDeleteSQL(string condition) {
			// Statements reach ExecuteBatch in list order: history tables first, then current
			// tables.
			List<string> sqlDict = new List<string>();
			if (condition.Equals(""))
			{
				//不存在指定orderid
				//历史订单表
				sqlDict.Add("delete from HisOrderBanCi");
				sqlDict.Add("delete from HisOrderInfo");
				sqlDict.Add("delete from HisOrderJieSuan");
				sqlDict.Add("delete from HisOrderPackageDishDetail");
				sqlDict.Add("delete from HisOrderTuiCaiDish");
				sqlDict.Add("delete from HisOrderZengSongDish");
				sqlDict.Add("delete from HisOrderZheKou");
				sqlDict.Add("delete from HisOrderZhuoTai");
				sqlDict.Add("delete from HisOrderZhuoTaiDish");
				sqlDict.Add("delete from HisOrderWaiMaiAddress");
				sqlDict.Add("delete from HisOrderShouQuanRecords");
				sqlDict.Add("delete from HisOrderFanJieSuan");
				//当前订单表
				sqlDict.Add("delete from OrderBanCi");
				sqlDict.Add("delete from OrderInfo");
				sqlDict.Add("delete from OrderJieSuan");
				sqlDict.Add("delete from OrderPackageDishDetail");
				sqlDict.Add("delete from OrderTuiCaiDish");
				sqlDict.Add("delete from OrderZengSongDish");
				sqlDict.Add("delete from OrderZheKou");
				sqlDict.Add("delete from OrderZhuoTai");
				sqlDict.Add("delete from OrderZhuoTaiDish");
				sqlDict.Add("delete from OrderWaiMaiAddress");
				sqlDict.Add("delete from OrderShouQuanRecords");
				sqlDict.Add("delete from OrderFanJieSuan");
			}
			else
			{
				//存在orderId
				//历史订单表
				sqlDict.Add("delete from HisOrderInfo where UID in (" + condition + ")");
				sqlDict.Add("delete from HisOrderJieSuan where OrderID in (" + condition + ")");
				sqlDict.Add("delete from HisOrderPackageDishDetail where OrderID in (" + condition + ")");
				sqlDict.Add("delete from HisOrderTuiCaiDish where OrderID in (" + condition + ")");
				sqlDict.Add("delete from HisOrderZengSongDish where OrderID in (" + condition + ")");
				sqlDict.Add("delete from HisOrderZheKou where OrderID in (" + condition + ")");
				sqlDict.Add("delete from HisOrderZhuoTai where OrderID in (" + condition + ")");
				sqlDict.Add("delete from HisOrderZhuoTaiDish where OrderID in (" + condition + ")");
				sqlDict.Add("delete from HisOrderWaiMaiAddress where OrderId in (" + condition + ")");
				sqlDict.Add("delete from HisOrderShouQuanRecords where OrderID in (" + condition + ")");
				sqlDict.Add("delete from HisOrderFanJieSuan where OrderID in (" + condition + ")");
				//当前订单表
				sqlDict.Add("delete from OrderInfo where UID in (" + condition + ")");
				sqlDict.Add("delete from OrderJieSuan where OrderID in (" + condition + ")");
				sqlDict.Add("delete from OrderPackageDishDetail where OrderID in (" + condition + ")");
				sqlDict.Add("delete from OrderTuiCaiDish where OrderID in (" + condition + ")");
				sqlDict.Add("delete from OrderZengSongDish where OrderID in (" + condition + ")");
				sqlDict.Add("delete from OrderZheKou where OrderID in (" + condition + ")");
				sqlDict.Add("delete from OrderZhuoTai where OrderID in (" + condition + ")");
				sqlDict.Add("delete from OrderZhuoTaiDish where OrderID in (" + condition + ")");
				sqlDict.Add("delete from OrderWaiMaiAddress where OrderId in (" + condition + ")");
				sqlDict.Add("delete from OrderShouQuanRecords where OrderID in (" + condition + ")");
				sqlDict.Add("delete from OrderFanJieSuan where OrderID in (" + condition + ")");
			}
			return sqlDict;
		}
	}
}
