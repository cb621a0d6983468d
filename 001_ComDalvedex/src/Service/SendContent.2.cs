/*
 * Carries the fields of one message sent to the server: connection ID, store ID, type, topic-named
 * content and trade code, with no behaviour of its own.
 */
using System;

namespace Com.Dalvedex.Service
{
    /// <summary>
    /// 发往服务端消息实体
    /// </summary>
    public class SendContent
    {
        public string ClientConnectionID;
        public int StoreID;
        public string Type;
        /// <summary>
        /// 消息主题
        /// 消息主题命名：点餐端(beginOrder);VIP卡端(vipcard);孔位设置端(board);msg(消息通知)
        /// pay（支付）print（打印）send（向订阅客户端发送消息）
        /// </summary>
        public string Content;
        public string TradeCode;
    }
}
