using Com.Dalvedex.Common;

namespace Com.Dalvedex.Business
{
    /// <summary>
    /// 发给本地消息中心的通知内容（两项），序列化为 JSON 提交
    /// </summary>
    public class MessageCenterNotice<T1, T2>
    {
        public T1 Item1 { get; set; }
        public T2 Item2 { get; set; }

        public MessageCenterNotice(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        /// <summary>
        /// 序列化为 JSON
        /// </summary>
        public string Serialize()
        {
            return JsonTool.Serialize(this);
        }
    }
}
