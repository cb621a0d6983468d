namespace Com.Dalvedex.Service
{
	public class ReceivedMessage
	{
		/// <summary>
		/// 消息类型
		/// 0.下单、后厨打印单等基础数据变动消息等
		/// 1.返回"Flow:"开头的消息，如反结账等
		/// 2.返回的是class InvokeObj序列化的json
		/// 3.手机端的返回给pc端
        /// 4.营销模块
        /// 5.后厨相关
        /// 6.会员秒赠优惠券完成后,推送文本赠券通知到收银端
        /// 7.交接班语音播报
        /// 8.外卖相关
		/// </summary>
		public int MessageType { get; set; }

        /// <summary>
        /// 接收到的数据
        /// </summary>
		public string Data { get; set; }
	}
}
