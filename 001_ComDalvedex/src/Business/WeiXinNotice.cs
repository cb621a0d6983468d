using Com.Dalvedex.Common;

namespace Com.Dalvedex.Business
{
    /// <summary>
    /// 发给微信服务端的通知内容（六项），序列化为 JSON 提交
    /// </summary>
    public class WeiXinNotice<T1, T2, T3, T4, T5, T6>
    {
        public T1 Item1 { get; set; }
        public T2 Item2 { get; set; }
        public T3 Item3 { get; set; }
        public T4 Item4 { get; set; }
        public T5 Item5 { get; set; }
        public T6 Item6 { get; set; }

        public WeiXinNotice(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
            Item4 = item4;
            Item5 = item5;
            Item6 = item6;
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
