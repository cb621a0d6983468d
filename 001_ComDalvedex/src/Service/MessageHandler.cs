/*
 * Receives messages from the listeners and drops repeats that arrive on another channel within
 * five seconds. It then routes each remaining text by its marker to the matching order, payment,
 * print, preorder, log or data-refresh handler. Text matching no marker is treated as a web order
 * and handed to WebOrderHandler. SetPushList and ClearPush share one queue of recently seen texts
 * under a static lock. Flow messages are executed through InvokeObj, and the result goes back over
 * the SignalR listener.
 */
using Com.Dalvedex.API;
using Com.Dalvedex.API.KouBei;
using Com.Dalvedex.API.ZaiHui;
using Com.Dalvedex.Business;
using Com.Dalvedex.Business.API.FeiMa;
using Com.Dalvedex.Business.API.QiMai;
using Com.Dalvedex.Business.API.XiJie;
using Com.Dalvedex.Business.WaiMai;
using Com.Dalvedex.Common;
using Com.Dalvedex.Print;
using Com.Dalvedex.Service.Interface;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Com.Dalvedex.Service
{
	/// <summary>
	/// 消息处理类
	/// </summary>
	public class MessageHandler : IMessageCallback
	{
		/// <summary>
		/// 初始化
		/// </summary>
		public void Init()
		{
			ClearPush();
		}

		/// <summary>
		/// 专用来操作推送消息入队/出队的锁
		/// </summary>
		private static object lockObject = new object();
		/// <summary>
		/// 推送消息处理队列
		/// </summary>
		private ConcurrentQueue<PushObj> pushList = new ConcurrentQueue<PushObj>();


		void IMessageCallback.HandleMessage(ReceivedMessage message, E_MESSAGE_LISTENER_TYPE type)
		{
			string receiveText = (message.Data as string).Trim();
			string listenerType = type.ToString();

			// Blank text is ignored before any de-duplication, so it never enters the queue.
			if (string.IsNullOrWhiteSpace(receiveText))
            {
				return;
            }

			//说明收到手机端返回给pc端的消息
			if (message.MessageType == 3)
			{
				// Backslashes are doubled before quotes are escaped so the newly added escape
				// characters are not doubled again; for example it's becomes it\'s inside the
				// single-quoted mqttReceive argument.
				string scriptText = receiveText.Replace("\\", "\\\\").Replace("'", "\\'");
				DesktopInterop.LoadUrlSpecialType(E_TAB_TYPE.Monitor, "javascript:mqttReceive('" + scriptText + "')");
				return;
			}

			//防止优先级高的通讯方式未处理完，优先级低的通讯方式继续处理相同的消息
			if (!SetPushList(type, message.MessageType+"_"+receiveText))
            {
				return;
            }

			//处理推送的微信订单消息
			if (receiveText.StartsWith("GETORDER:"))
			{
				// Replace removes every occurrence of the marker, not only the leading one; the
				// same holds for the other Replace calls below.
				WeiXinOrderHandler.Instance.UploadOrder(receiveText.Replace("GETORDER:", ""));
				return;
			}

			//桌边付
			if (receiveText.StartsWith("ADDJIESUAN:"))
			{
				Log.WriteLog(listenerType+"处理桌边付推送消息");
				WeiXinOrderHandler.Instance.AddJieSuan(receiveText.Replace("ADDJIESUAN:", ""));
				WeiXinOrderHandler.Instance.QueryHasPayOrder();
				return;
			}

            #region 外卖平台的推送
            // 饿了么 美团推送回来的订单
            if (receiveText.Contains("waimai"))
            {
				new WaiMaiOrderHandler().handleOrderData(receiveText);
				return;
            }
			#endregion


			#region 微信外带预定
			if (receiveText.Contains("GETRESERVE:"))
			{
				WeiXinOrderHandler.AddWeiXinPreordainOrder(receiveText.Replace("GETRESERVE:", ""));
				WeiXinOrderHandler.QueryWeiXinPreordainOrder();
				return;
			}
			if (receiveText.Contains("WxDishReserve:"))
			{
				WeiXinOrderHandler.AddWeiXinPreorderDish(receiveText.Replace("WxDishReserve:", ""));
				WeiXinOrderHandler.QueryWeiXinPreorderDish();
				return;
			}
			#endregion


			#region 导购
			// 说明：导购
			//Send:Content:标识+{'methodName':'','sendParams':[]}
			//methodName:方法名称；sendParams:参数列表【必须严格按照Flow方法参数个数及类型,否则无法正常执行】
			//参考FlowInterface
			if (receiveText.Contains("Flow:"))
			{
				// Contains rather than StartsWith is used, so a Flow: marker anywhere in the text
				// routes here; SendFlow catches and logs its own errors.
				SendFlow(receiveText);
				return;
			}
			#endregion


			#region 口碑外卖
			//2019-02-21 口碑外卖的未支付推送
			if (receiveText.Contains("KouBei:"))
			{
				// The KouBei_ markers below do not contain KouBei: because an underscore follows
				// the name, so this branch does not swallow them.
				new KouBeiOrderHandler().HandleOrderDataFromMq(receiveText.Replace("KouBei:", ""));
				return;
			}

			//2019-02-21 口碑外卖付款状态消息推送
			if (receiveText.Contains("KouBei_AfterPay:"))
			{
				WebOrderHandler.GetAndHandleOrderData(receiveText.Replace("KouBei_AfterPay:", ""), E_GETWEBORDER_MANNER.推送);
				return;
			}

			//2019-02-21 口碑外卖付款状态消息推送
			if (receiveText.Contains("KouBei_PayNotify:"))
			{
				KouBeiAfterPayHandler.Instance.QueryHasPayKouBeiOrder();
				return;
			}

			//2019-02-21 口碑外卖Token更新推送
			if (receiveText.Contains("KouBei_UpdateAppAuthToken:"))
			{
				// Stores the text after the marker as the local KouBeiToken setting and does
				// nothing else.
				Settings.SetLocalParam("KouBeiToken", receiveText.Replace("KouBei_UpdateAppAuthToken:", ""));
				return;
			}
			#endregion

			#region 飞马商业
			//2019-09-04 飞马商业的订单推送
			if (receiveText.Contains("FeiMa:"))
			{
				// FeiMaRefund: does not contain FeiMa:, so refund messages pass this branch and
				// reach the next one.
				new FeiMaOrderHandler().HandleOrderDataFromMq(receiveText.Replace("FeiMa:", ""));
				return;
			}
			if (receiveText.Contains("FeiMaRefund:"))
            {
				new FeiMaOrderHandler().HandleRefundOrderDataFromMq(receiveText.Replace("FeiMaRefund:", ""));
				return;
            }
			#endregion

			#region 会员充值小票
			if (receiveText.Contains("MemberPrint:"))
			{
				PrintMethod printMethod = new PrintMethod();
				printMethod.GenerateTongZhiDanForMember(receiveText.Replace("MemberPrint:", ""));
				printMethod.PrintIt();
				return;
			}
			#endregion

			#region 在线预定
			if (receiveText.Contains("PreOrderChanaged:"))
			{
				PreorderDataHandler.GetData(E_PREORDER_MANNER.推送);
				return;
			}

			if (receiveText.Contains("HisPreordainChanaged:"))
			{
				PreorderDataHandler.GetDataOnline(E_PREORDER_MANNER.推送);
				return;
			}
			#endregion

			#region 第三方外卖推送
			//2019-11-04 第三方外卖的订单推送
			if (receiveText.Contains("ShangYouNewWaiMai:"))
			{
				// These branches use the marker only as a trigger; the handler fetches its orders
				// itself, so the rest of the text is not read.
				ThirdOrderFactory.GetInstance(E_THIRD_DEVELOPER.商有).GetAndHandleOrderData(E_GET_ORDER_MANNER.推送);
				return;
			}

			if (receiveText.Contains("XianHeZhuangOrder:"))
			{
				ThirdOrderFactory.GetInstance(E_THIRD_DEVELOPER.贤合庄).GetAndHandleOrderData(E_GET_ORDER_MANNER.推送);
				return;
			}

			if (receiveText.Contains("ZaiHuiNewOrder:"))
			{
				ThirdOrderFactory.GetInstance(E_THIRD_DEVELOPER.再惠).GetAndHandleOrderData(E_GET_ORDER_MANNER.推送);
				return;
			}

			if (receiveText.Contains("ZaiHuiPay:"))
			{
				((ZaiHuiOrderHandler)ThirdOrderFactory.GetInstance(E_THIRD_DEVELOPER.再惠)).GetAndHandlePayData(E_GET_ORDER_MANNER.推送);
				return;
			}

			if (receiveText.Contains("ThirdWebOrder:"))
			{
				// Skips the 14 characters of ThirdWebOrder:, which assumes the marker starts the
				// text; e.g. ThirdWebOrder: qimai yields QIMAI after trimming and upper-casing.
				// Any other developer name is consumed without action.
				string developer = receiveText.Substring(14).Trim();
				if (string.Equals("QIMAI", developer.ToUpper()))
				{
					((QiMaiOrderHandler)ThirdOrderFactory.GetInstance(E_THIRD_DEVELOPER.企迈)).GetAndHandleOrderData(E_GET_ORDER_MANNER.推送);
					return;
				}
				else if (string.Equals("XIJIE", developer.ToUpper()))
				{
					((XiJieOrderHandler)ThirdOrderFactory.GetInstance(E_THIRD_DEVELOPER.喜姐)).GetAndHandleOrderData(E_GET_ORDER_MANNER.推送);
					return;
				}
				return;
			}
			#endregion

			#region 上传日志
			if (receiveText.Contains("UploadLog:"))
            {
				receiveText = receiveText.Replace("UploadLog:", "");

				// Text that does not parse as a date is dropped; a valid date starts the upload on
				// a pool thread so this handler returns at once.
				if (DateTime.TryParse(receiveText, out DateTime uploadTime))
                {
					ThreadPool.QueueUserWorkItem((o) =>
					{
						Common.Log.UploadLog(uploadTime);
					});
				}
				return;
            }
			#endregion

			#region 基础数据变动
			//2019-05-20  推送：DataChanged:
			if (receiveText.Contains("DataChanged:"))
            {
				receiveText = receiveText.Replace("DataChanged:", "");
				Common.Log.WriteLog(listenerType+"处理基础数据变动：" + receiveText);
				// The lambda captures receiveText after the marker was removed, so the worker sees
				// only the payload.
				ThreadPool.QueueUserWorkItem((o) =>
				{
					AutoUpdateChangedData.UpdateChangedData(receiveText);
				});
				return;
			}
			#endregion

			//2018-05-04:也可以推送消息下单,
			//如推送： Order_20180504135730_3_1_1  or Temp_0001_1_1

			//微信下单
			Log.WriteLog(listenerType + "处理微信下单推送消息：" + receiveText);
			// Any text that reached this point, including unknown markers, is treated as a web
			// order reference.
			WebOrderHandler.GetAndHandleOrderData(receiveText, E_GETWEBORDER_MANNER.推送);
		}

		/// <summary>
		/// 防止优先级高的通讯方式未处理完，优先级低的通讯方式继续处理相同的消息
		/// 返回相同的消息在规定的时间内是否应该跳过处理
		/// </summary>
		/// <param name="listenerType"></param>
		/// <param name="receiveText"></param>
		/// <returns></returns>
		private bool SetPushList(E_MESSAGE_LISTENER_TYPE listenerType, string receiveText)
        {
			// Trace: Mqtt text X at 0s is queued and handled; SignalR X at 2s returns false; Mqtt
			// X at 3s returns true because the channel matches; any X at 7s is over five seconds
			// after the stored 0s, so the stored time becomes 7s and it is handled.
			bool canInvoke = true;
			lock (lockObject)
			{
				PushObj pushObj = new PushObj(listenerType, receiveText, DateTime.Now);
				//队列中数据不存在，入队，处理数据
				if (!pushList.Contains(pushObj))
                {
					pushList.Enqueue(pushObj);
				}
                else
                {
					//取出队列中的数据
					PushObj thePushObj = pushList.Where(o => string.Equals(o.Content, receiveText)).First();
					//队列中的数据比较久远的，可以重新处理
					//首先判断下时间，两次推送的时间差少于五秒的数据，认为属于重复数据，不重复处理
					if (thePushObj != null && (pushObj.AddTime - thePushObj.AddTime).TotalSeconds > 5)
					{
						thePushObj.AddTime = pushObj.AddTime;
						canInvoke = true;
					}
					//如果时间比较近，那么判断下通讯方式
					//通讯方式不同，说明之前的通道已经收到过，跳过处理
					else if (thePushObj.ListenerType != pushObj.ListenerType)
                    {
						canInvoke = false;
                    }
				}

				//消息处理队列中大于200个消息
				if (pushList.Count >= 200)
				{
					//进行一百次出队操作
					Parallel.For(0, 100, (i) =>
					{
						// Each of the 100 parallel iterations removes one entry from the front,
						// where the oldest are, so a queue that reached 200 drops back to 100.
						PushObj temp;
						pushList.TryDequeue(out temp);
					});
				}

				return canInvoke;
			}
		}

		/// <summary>
		/// 清空
		/// </summary>
		public void ClearPush()
        {
			// Holding the shared lock keeps SetPushList from adding or trimming while the loop
			// dequeues as many entries as the queue held when it began.
			lock (lockObject)
			{
				//并行出队列
				Parallel.For(0, pushList.Count, (i) =>
				{
					PushObj mm;
					pushList.TryDequeue(out mm);
				});
			}
		}

		/// <summary>
		/// 执行导购方法，并将结果发送回去
		/// </summary>
		/// <param name="received"></param>
		private static void SendFlow(string received)
		{
			try
			{
				// The payload after Flow: is a SendContent whose Content holds InvokeObj JSON;
				// after the call Content is replaced by the result, so Mark, Event and Item go
				// back unchanged and let the sender match the reply.
				SendContent sendContent = JsonTool.Deserialize<SendContent>(received.Replace("Flow:", ""));
				string result = InvokeObj.ToObj(sendContent.Content).InvokeMethod();
				sendContent.Content = result;

				// The reply goes over the SignalR listener whichever channel delivered the
				// request; if the factory returns null the reply is dropped.
				IMessageListener listener = MessageListenerFactory.GetInstance(E_MESSAGE_LISTENER_TYPE.SiganlR);
				if (!object.Equals(null, listener))
				{
					listener.Send("Flow:" + JsonTool.Serialize(sendContent));
				}
			}
			catch (Exception ex)
			{
				Log.WriteLog("Message sendFlow():\r\n" + ex.ToString());
			}
		}

		/// <summary>
		/// 消息处理缓存
		/// </summary>
		private class PushObj
		{
			/// <summary>
			/// One remembered push: the content key, the channel, and the time it was last
			/// accepted, which SetPushList moves forward when a repeat arrives after five seconds.
			/// </summary>
			public PushObj(E_MESSAGE_LISTENER_TYPE listenerType, string content, DateTime addTime)
			{
				ListenerType = listenerType;
				Content = content;
				AddTime = addTime;
			}

			/// <summary>
			/// 实际推送的内容
			/// </summary>
			public string Content { get; set; }

			/// <summary>
			/// 添加时间
			/// </summary>
			public DateTime AddTime { get; set; }

			/// <summary>
			/// 监听器类型
			/// </summary>
			public E_MESSAGE_LISTENER_TYPE ListenerType { get; set; }

			/// <summary>
			/// 根据推送内容判断相等
			/// </summary>
			/// <param name="obj"></param>
			/// <returns></returns>
			public override bool Equals(object obj)
			{
				var pushObj = obj as PushObj;
				if (null == pushObj)
				{
					return false;
				}
				return string.Equals(Content, pushObj.Content);
			}
		}
	}
}
