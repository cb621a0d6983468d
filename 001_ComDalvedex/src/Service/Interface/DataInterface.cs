/*
 * Thin pass-through layer. Each method forwards its argument to DataManager or EncryptorManager
 * and returns that result unchanged, keeping no state of its own.
 */
namespace Com.Dalvedex.Service.Interface
{
	using Newtonsoft.Json;
	using Com.Dalvedex.Common;

	/// <summary>
	/// 强制对Android暴露的导出服务的DAL层接口
	/// </summary>
	public class DataInterface
	{
		public static DataInterface Instance = new DataInterface();

		public string executeQuery (string sql) {
			return DataManager.Instance.ExecuteQuery (sql, null);
		}
		public bool executeNonQuery (string sql) {
			return DataManager.Instance.ExecuteNonQuery (sql, null);
		}
		public string rsaEncrypt(string source) {
			return EncryptorManager.RSAEncrypt (source);
		}
		/// <summary>
		/// Reads DataManager's static flag rather than anything on the instance.
		/// </summary>
		public bool usingSqlServer() {
			return DataManager.UsingSqlServer;
		}
		public bool existTable (string tableName) {
			return DataManager.Instance.ExistTable (tableName);
		}
	}
}
