/*
 * Keeps an MQTT connection for the current store through a managed client, subscribing and
 * publishing on the store's own topic and passing each decoded message to
 * MessageListenerFactory.HandleMessage. Build fetches and decrypts credentials from the server and
 * creates the client under a static lock. Start connects and subscribes, while Stop sets a flag
 * that ends the retry loop and the reconnect logic. The disconnect handler reconnects by itself
 * and periodically checks the binding, stopping all listeners if it differs.
 */
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;
using Com.Dalvedex.Print;
using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Extensions.ManagedClient;
using MQTTnet.Packets;
using MQTTnet.Protocol;
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Com.Dalvedex.Service
{
	/// <summary>
	/// Mqtt推送监听器
	/// </summary>
	public class MqttListenner : BaseMessageListener
	{
		#region 数据成员
		private IManagedMqttClient _mqttClient;
		private ManagedMqttClientOptions _mqttOption;
		private string Topic { get; set; }
		private UserAccount Account { get; set; }
		/// <summary>
		/// 专用来操作mqttclient生命周期的锁
		/// </summary>
		private static object lockObject = new object();
		private const int _port = 1883;
		private string _mqttHost;
		/// <summary>
		/// Set by Stop and cleared by Start; the constructor's retry loop, Build and the disconnect
		/// handler check it before connecting.
		/// </summary>
		private bool _connectStop;
		/// <summary>
		/// Counts disconnects since the last successful connect so only the first of a run is
		/// logged; _errorTime holds that first time and is pushed 100 years ahead once connected.
		/// </summary>
		private int _errorCount;
		private DateTime _errorTime;
		private bool _hasStartSignalR;
		//记录最近一次检测时间
		private DateTime comparedTime = DateTime.Now.AddMinutes(-2);
		#endregion

		public MqttListenner() : base()
		{
			ListenerType = E_MESSAGE_LISTENER_TYPE.Mqtt;
			_mqttHost = Settings.MqttAddress;
			// The topic is Dalvedex/ followed by the store id, e.g. Dalvedex/1024 for store 1024;
			// the same id serves as the MQTT client id.
			Topic = "Dalvedex/" + UserManager.CurrentStoreID.ToString();

			//开启子线程从云端获取Mqtt的用户信息，获取绑定信息，建立连接
			if (!Build())
			{
				// Runs only when the first Build fails: a pool thread retries every 10 seconds
				// until one succeeds and then calls Start itself, or quits once Stop has set the
				// flag. Start is not called here when the first Build succeeds.
				ThreadPool.QueueUserWorkItem((o) =>
				{
					while (true)
					{
						Thread.Sleep(10000);
						//如果已停止连接了，那么跳出这个死循环
						if (_connectStop)
						{
							break;
						}
						bool result = this.Build();
						if (!result)
						{
							continue;
						}
						else
						{
							Start(true);
							break;
						}
					}
				});
			}
		}

		#region MqttClient相关逻辑处理
		/// <summary>
		/// 建立client
		/// </summary>
		private bool Build()
		{
			//获取账户信息
			Account = GetMQTTAccount();

			// A null account from a failed request or an unparseable reply ends this attempt, so
			// the constructor's loop tries again.
			if (null == Account)
			{
				Dalvedex.Common.Log.WriteLog("未获取到Mqtt的用户名密码");
				return false;
			}

			//如果已停止连接，那么不必进行后续处理
			if (_connectStop)
			{
				return false;
			}

			//初始化client
			//修复2019-09-11
			//在主线程注销了client后，子线程的build推送网络事件仍然在运行会创建client
			//重新new一个ManageClient实例 需要a锁，避免重复赋值
			lock (lockObject)
			{
				// The lock serialises replacing the client with Start and Stop, which read it
				// under the same lock.
				_mqttClient = new MqttFactory().CreateManagedMqttClient();
				// The managed client retries on its own every 10 seconds, and clean session asks
				// the broker to keep no state for this client id between connections.
				_mqttOption = new ManagedMqttClientOptionsBuilder()
								   .WithAutoReconnectDelay(TimeSpan.FromSeconds(10))
								   .WithClientOptions(new MqttClientOptionsBuilder()
													   .WithClientId(UserManager.CurrentStoreID.ToString())
													   .WithCredentials(Account.UserName, Account.Password)
													   .WithTcpServer(_mqttHost, _port, AddressFamily.Unspecified)
													   .WithCleanSession(true)
													   .Build())
								   .Build();

				_mqttClient.ConnectedAsync += _mqttClient_ConnectedAsync;
				_mqttClient.ConnectionStateChangedAsync += _mqttClient_ConnectionStateChangedAsync;
				_mqttClient.DisconnectedAsync += _mqttClient_DisconnectedAsync;
				_mqttClient.ApplicationMessageReceivedAsync += _mqttClient_ApplicationMessageReceivedAsync;
			}

			return true;
		}

		/// <summary>
		/// 客户端网络连接状态发生变化
		/// </summary>
		/// <param name="arg"></param>
		/// <returns></returns>
		private Task _mqttClient_ConnectionStateChangedAsync(EventArgs arg)
		{
			Log.WriteLog("mqtt StateChanged:" + (_mqttClient.IsConnected ? "已连接" :  "未连接"));
			return Task.CompletedTask;
		}

		/// <summary>
		/// 客户端连接断开
		/// </summary>
		/// <param name="arg"></param>
		/// <returns></returns>
		private Task _mqttClient_DisconnectedAsync(MqttClientDisconnectedEventArgs arg)
		{
			Status = E_MESSAGE_CONNECT_STATE.Disconnected;
			// Counted up to the next Connected event, which resets it to 0.
			_errorCount++;
			if (_errorCount <= 1)
			{
				_errorTime = DateTime.Now;
				Log.WriteLog("mqtt Disconnected " + (arg.Exception != null ? arg.Exception.Message : "") + "  " + arg.Reason.ToString());
            }

			if (!_connectStop)
			{
				//如果是客户端主动的断开，那么2分钟效验一次绑定状态,是相同的绑定那么可以继续连接，是不同的绑定那么停止监听
				if (arg.Exception == null)
				{
                    // A disconnect without an exception is treated as deliberate, and the binding
                    // is then checked at most once every two minutes; comparedTime starts two
                    // minutes back, so the first such disconnect checks at once. A different
                    // binding stops every listener and skips the reconnect.
                    if (DateTime.Now.CompareTo(comparedTime.AddMinutes(2)) >= 0)
                    {
                        if (!Settings.IsSameBinding())
                        {
                            Log.WriteLog("MqttListenner 判断本客户端未被锁定，停止连接");
                            MessageListenerFactory.Stop();
                            return Task.CompletedTask;
                        }
                        comparedTime = DateTime.Now;
                    }
                }

				// Blocks the event's thread for five seconds, then reconnects only if the managed
				// client has not already reconnected.
				Thread.Sleep(5 * 1000);
				//2019-09-16：仅当未连接时才重新再连接，防止已连接，但是没有及时解除
				//导致的频繁重连
				if (_mqttClient.IsConnected)
				{
					return Task.CompletedTask;
				}
				if (_errorCount <= 1)
				{
					Log.WriteLog("mqtt Reconnect");
				}
				return _mqttClient.StartAsync(_mqttOption);
			}
			return Task.CompletedTask;
		}

		/// <summary>
		/// 客户端建立连接
		/// </summary>
		/// <param name="arg"></param>
		/// <returns></returns>
		private Task _mqttClient_ConnectedAsync(MqttClientConnectedEventArgs arg)
		{
			Status = E_MESSAGE_CONNECT_STATE.Connected;
			_errorCount = 0;
			// Pushing the time 100 years ahead marks that no failure run is in progress.
			_errorTime = DateTime.Now.AddYears(100);
			Log.WriteLog("mqtt Connected " + UserManager.CurrentStoreID.ToString() + " " + arg.ConnectResult.AssignedClientIdentifier);
			return Task.CompletedTask;
		}

		/// <summary>
		/// 客户端收到订阅的信息
		/// </summary>
		/// <param name="arg"></param>
		/// <returns></returns>
		private Task _mqttClient_ApplicationMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs arg)
		{
			// Only the store's own topic is handled, compared case-insensitively.
			if (string.Equals(arg.ApplicationMessage.Topic, Topic, StringComparison.CurrentCultureIgnoreCase))
			{
				//文本处理
				string data = Encoding.UTF8.GetString(arg.ApplicationMessage.PayloadSegment.Array);

				// The payload is JSON for ReceivedMessage; a null result with non-blank text is
				// logged and dropped.
				ReceivedMessage message = JsonTool.Deserialize<ReceivedMessage>(data);

				if (!object.Equals(null,message))
				{
					//消息的处理逻辑，将专门抽取出来进行处理
					MessageListenerFactory.HandleMessage(message, E_MESSAGE_LISTENER_TYPE.Mqtt);
				}
				else if (!string.IsNullOrWhiteSpace(data))
                {
					Log.WriteLog("MqttListnner 消息处理异常,原消息："+ data);
				}
			}

			return Task.CompletedTask;
		}
		#endregion

		#region BaseMessageListener抽象类的方法实现
		/// <summary>
		/// 发送消息
		/// </summary>
		/// <param name="data"></param>
		public override void Send(string data)
		{
			if (null == _mqttClient)
			{
				return;
			}

			// Publishes on the topic this listener subscribes to, with exactly-once delivery and
			// the retain flag, so the broker keeps the last message for later subscribers.
			MqttApplicationMessage message = new MqttApplicationMessageBuilder().WithTopic(Topic)
				.WithPayload(data)
				.WithQualityOfServiceLevel(MqttQualityOfServiceLevel.ExactlyOnce)
				.WithRetainFlag(true)
				.Build();

			// The enqueue runs on another task and is not awaited, so Send returns at once and its
			// errors are not reported here.
			Task.Factory.StartNew(() => _mqttClient.EnqueueAsync(message));
		}

		/// <summary>
		/// 开启监听器
		/// </summary>
		public override void Start(bool isForced)
		{
			// Clearing the flag first lets the disconnect handler reconnect again after an earlier
			// Stop.
			_connectStop = false;

			lock (lockObject)
			{
				//说明可能未登录
				if (object.Equals(null, _mqttClient))
				{
					return;
				}
			}

			Status = E_MESSAGE_CONNECT_STATE.Starting;

			try
			{
				// Both calls block until they finish; an exception from either is only logged.
				_mqttClient.StartAsync(_mqttOption).Wait();

				MqttTopicFilter[] mqttTopicFilters = new MqttTopicFilter[1];
				mqttTopicFilters[0] = new MqttTopicFilterBuilder().WithTopic(Topic).Build();
				_mqttClient.SubscribeAsync(mqttTopicFilters).Wait();
			}
			catch (Exception ex)
			{
				Log.WriteLog("MqttListener Start():\r\n" + ex.ToString());
			}
		}

		/// <summary>
		/// 关闭监听器
		/// </summary>
		public override void Stop()
		{
			// Set before stopping so the retry loop, Build and the disconnect handler do not
			// reconnect.
			_connectStop = true;
			lock (lockObject)
			{
				//说明可能未登录
				if (object.Equals(null, _mqttClient))
				{
					return;
				}
			}
			// The stop task is not awaited, so Stop returns before the client has disconnected.
			_mqttClient.StopAsync(true);
		}
		#endregion


		protected bool IsNetConnected()
		{
			return CommonTool.LocalConnectionStatus();
        }


		/// <summary>
		/// 获取mqtt的账户
		/// </summary>
		/// <returns></returns>
		private UserAccount GetMQTTAccount()
		{
			UserAccount account = null;
			// Requests the account from the server's GetMQTTAccount handler, passing true, 20000
			// and 3 as WebTool's further arguments.
			HandleResult<string> result = WebTool.TryGetHttpResult<string>(Settings.ServerUrl + "/AjaxHandler.ashx?MethodName=GetMQTTAccount", true, 20000, 3);
			if (result.CompleteSuccess)
			{
				// The server sends the user name and password encrypted; both are decrypted with
				// the public key before use.
				account = JsonTool.Deserialize<UserAccount>(result.Data.ToString());
				if (null != account)
				{
					//需要解密后才能使用
					account.UserName = RSAEncryptManager.DecryptStringUtf8(account.UserName, RSAEncryptManager.PublicKey);
					account.Password = RSAEncryptManager.DecryptStringUtf8(account.Password, RSAEncryptManager.PublicKey);
				}
			}
			return account;
		}

		private class UserAccount
		{
			public UserAccount(string userName, string password)
			{
				this.UserName = userName;
				this.Password = password;
			}
			public string UserName { get; set; }
			public string Password { get; set; }
		}
	}
}
