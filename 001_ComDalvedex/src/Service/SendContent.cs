using Newtonsoft.Json;

namespace Com.Dalvedex.Service
{
	/// <summary>
	/// 发送执行方法给JS后自动回传
	/// </summary>
	public class SendContent
	{
		/// <summary>
		/// 标识，如GetOpenDesk
		/// </summary>
		public string Mark { get; set; }

		/// <summary>
		/// 标识，如GetRoom
		/// </summary>
		public string Event { get; set; }
		
		/// <summary>
		/// 标识，如房间赠送（房间赠菜）
		/// </summary>
		public string Item { get; set; }

		/// <summary>
		/// 具体的值
		/// </summary>
		public string Content { get; set; }

		/// <summary>
		/// 生成Json文本
		/// </summary>
		/// <returns></returns>
		public string ToJSON()
		{
			return Newtonsoft.Json.JsonConvert.SerializeObject(this);
		}
	}
}
